/*
 * Runs wall drawing in the GL view on one story plane. Each mouse move goes through
 * TryUpdateHover, which picks a hover point from the rubber band, a wall edge snap, an object snap
 * pick or the plane snap, in that order, and hands it to the main form. TryHandleLeftClick
 * refreshes the hover first, then either begins a point or commits a segment, depending on
 * Myglobals.drowclick. The static hover and snap fields are shared by hover updates, clicks,
 * TryGetSnapOverlay and DrawSnapMarkers. CancelDraw resets this state together with the grip
 * segment and the plane guides.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Wall-draw mode on GL base support editor — XY plane only (fixed Z).</summary>
    internal static class GlArchWallDraw
    {
        /// <summary>
        /// True only while _hoverX/_hoverY/_hoverZ hold a usable point; ClearHoverPreview resets
        /// this flag but leaves the coordinates as they were.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the hover came from a wall edge snap, or from a pick whose type is neither
        /// empty nor "WorkPlane"; DrawSnapMarkers draws nothing without it.
        /// </summary>
        private static bool _geomSnap;
        /// <summary>
        /// World coordinates of the current hover; TryUpdateHover compares them with a 1e-6
        /// tolerance to decide whether anything changed.
        /// </summary>
        private static double _hoverX;
        private static double _hoverY;
        private static double _hoverZ;
        /// <summary>
        /// Entity index from the last pick; wall edge snaps and plane snaps set it to 0.
        /// </summary>
        private static int _snapEntity;
        /// <summary>
        /// Client-space marker position; it is only rewritten when projection succeeds, so a failed
        /// projection keeps the previous values.
        /// </summary>
        private static float _snapScreenX;
        private static float _snapScreenY;

        public static bool IsDrawMode
        {
            // An active analysis diagram turns draw mode off no matter what the form reports;
            // otherwise a live, undisposed main form must report wall drawing as active.
            get
            {
                /// <summary>Section wizard draws on its own plan — Geometry selection must not activate.</summary>
                if (GlAnalysisDiagram.IsActive)
                    return false;
                MainForm mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsGlArchWallDrawActive();
            }
        }

        /// <summary>
        /// Stays true during a segment drag even when _hasHover is false.
        /// </summary>
        public static bool HasHover => IsDrawMode && (GlArchWallBaseGrip.IsDrawSegmentActive || _hasHover);

        /// <summary>
        /// The out values are filled from the stored snap before any check, so a false result
        /// outside a drag still carries the last stored values; during a drag they are zeroed and
        /// the result is false.
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;

            /// <summary>Free second-point drag: no snap type / graph marker (Python keeps sel 6..8).</summary>
            if (GlArchWallBaseGrip.IsDrawSegmentActive)
            {
                legacyType = string.Empty;
                entityIndex = 0;
                screenX = screenY = 0;
                return false;
            }

            // Needs both a hover and a non-empty snap type; plane-only hovers set "WorkPlane", so
            // they count.
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0;
        }

        /// <summary>
        /// Clears the preview and ends the grip segment and guides first; if the form is gone, the
        /// globals are reset directly instead of through the form.
        /// </summary>
        public static void CancelDraw()
        {
            ClearHoverPreview();
            GlArchWallBaseGrip.EndDrawSegment();
            GlArchWallBaseGrip.EndDrawPlaneGuides();
            MainForm mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed)
            {
                mf.GlArchWallDrawReset();
                Myglobals.DrawArcWall = 0;
                mf.ActivateSelectTool();
            }
            else
            {
                Myglobals.drowclick = 0;
                Myglobals.DrawArcWall = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        /// <summary>
        /// Returns false outside draw mode so the caller can handle Escape in some other way.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode)
                return false;
            CancelDraw();
            return true;
        }

        /// <summary>Support baseline planning: fixed elevation from <see cref="Myglobals.SelectedStory"/> (matches wall rubber band).</summary>
        private static bool TryResolveDrawPlaneZ(out double planeZ)
        {
            // Tries DROWcls.levelValue first, bounds-checked by story index, then the analysis
            // bridge, and swallows errors from both. For example, SelectedStory 2 with a
            // three-element array uses levelValue[2]; with a two-element array it falls through to
            // GetStoryLevel(2). The result is false only if both sources throw.
            planeZ = 0;
            try
            {
                if (DROWcls.levelValue != null && Myglobals.SelectedStory >= 0 &&
                    Myglobals.SelectedStory < DROWcls.levelValue.Length)
                {
                    planeZ = DROWcls.levelValue[Myglobals.SelectedStory];
                    return true;
                }
            }
            catch
            {
            }

            try
            {
                planeZ = StructuralModelAnalysisBridge.GetStoryLevel(Myglobals.SelectedStory);
                return true;
            }
            catch
            {
            }

            return false;
        }

        private static void EnsurePlaneGuides()
        {
            // Without a resolvable Z no guides are started, and existing guides stay as they were.
            if (!TryResolveDrawPlaneZ(out double planeZ))
                return;
            GlArchWallBaseGrip.BeginDrawPlaneGuides(planeZ);
        }

        /// <summary>
        /// The result means that the preview changed and a repaint is needed.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                // Outside draw mode, reports true once if anything was showing, so the caller
                // repaints to erase it.
                bool hadPreview = _hasHover || GlArchWallBaseGrip.IsDrawSegmentActive ||
                                  GlArchWallBaseGrip.IsDrawPlaneGuidesActive;
                ClearHoverPreview();
                GlArchWallBaseGrip.EndDrawPlaneGuides();
                return hadPreview;
            }

            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null)
                return false;

            EnsurePlaneGuides();

            /// <summary>Rubber band from first pick — plan XY only (Python <c>mouse_move</c> ~1113).</summary>
            if (Myglobals.drowclick == 1 && GlArchWallBaseGrip.IsDrawSegmentActive)
            {
                // During the drag the snap fields are emptied, so neither the overlay nor the
                // markers show a snap.
                ClearFirstClickSnapUi();
                bool dragChanged = GlArchWallBaseGrip.TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                if (GlArchWallBaseGrip.TryGetDrawSegmentEnd(out double sex, out double sey, out double sez))
                {
                    mf.GlArchWallDrawSetHover(sex, sey, sez);
                    _hasHover = true;
                    _hoverX = sex;
                    _hoverY = sey;
                    _hoverZ = sez;
                }

                // Returns true on every move while an end point exists, even if it did not move.
                return dragChanged || _hasHover;
            }

            // If no story level resolves, the plane snap works at Z = 0.
            if (!TryResolveDrawPlaneZ(out double planeZ))
                planeZ = 0;

            /// <summary>Python sel 6..8 — baseline support works on one user story until edges are set.</summary>
            bool drewPlaneSnap = GlArchWallBaseGrip.TryUpdateDrawPlaneSnap(
                mouseX, mouseY, viewW, viewH, planeZ,
                out double pgx, out double pgy, out double pgz, out bool usePlaneGuide);

            GlFrameOsnap.Result pick = default;
            bool pickHit = false;
            /// <summary>Clear BeginPlanSnap lock for free elevation pick; clear again after.</summary>
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.TryApplyElevationDrawWorkPlane();
            try
            {
                pickHit = GlFrameOsnap.TryResolve(
                    mouseX, mouseY, viewW, viewH,
                    0, 0, 0, false,
                    out pick);
                // When the object snap finds nothing, a free pick on the work plane is tried
                // instead.
                if (!pickHit)
                    pickHit = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out pick);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // A wall edge snap takes priority over the pick, but only when the plane snap
            // succeeded and asked for the plane guide.
            if (drewPlaneSnap && usePlaneGuide &&
                GlArchWallBaseGrip.TryGetActiveWallEdgeSnap(
                    out double wex, out double wey, out double wez, out int wk))
            {
                string wt = LegacyFromWallSnapKind(wk);
                // Counts as a change only beyond 1e-6 per axis or when the snap type differs; a
                // drift of 5e-7 in X alone reports no change.
                bool changed = !_hasHover || !_geomSnap ||
                               Math.Abs(_hoverX - wex) > 1e-6 ||
                               Math.Abs(_hoverY - wey) > 1e-6 ||
                               Math.Abs(_hoverZ - wez) > 1e-6 ||
                               _snapType != wt;
                _hasHover = true;
                _geomSnap = true;
                _hoverX = wex;
                _hoverY = wey;
                _hoverZ = wez;
                _snapType = wt;
                _snapEntity = 0;
                // If projection fails, the marker keeps its last screen position.
                if (GlPick.TryProjectDraderexToClient(wex, wey, wez, out float wsx, out float wsy))
                {
                    _snapScreenX = wsx;
                    _snapScreenY = wsy;
                }

                mf.GlArchWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                return changed;
            }

            if (pickHit)
            {
                // A pick of type "WorkPlane" or with an empty type is stored as non-geometric, so
                // no marker is drawn for it.
                bool geom = IsGeomSnap(pick.LegacyType);
                string pt = pick.LegacyType ?? string.Empty;
                bool changedPick = !_hasHover ||
                                   _geomSnap != geom ||
                                   Math.Abs(_hoverX - pick.X) > 1e-6 ||
                                   Math.Abs(_hoverY - pick.Y) > 1e-6 ||
                                   Math.Abs(_hoverZ - pick.Z) > 1e-6 ||
                                   _snapType != pt ||
                                   _snapEntity != pick.EntityIndex;
                _hasHover = true;
                _geomSnap = geom;
                _hoverX = pick.X;
                _hoverY = pick.Y;
                _hoverZ = pick.Z;
                _snapType = pt;
                _snapEntity = pick.EntityIndex;
                _snapScreenX = pick.ScreenX;
                _snapScreenY = pick.ScreenY;
                mf.GlArchWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                return changedPick;
            }

            // The plane snap is the last resort; its "WorkPlane" type keeps _geomSnap false.
            if (drewPlaneSnap)
            {
                bool changed = !_hasHover ||
                               Math.Abs(_hoverX - pgx) > 1e-6 ||
                               Math.Abs(_hoverY - pgy) > 1e-6 ||
                               Math.Abs(_hoverZ - pgz) > 1e-6;
                _hasHover = true;
                _geomSnap = false;
                _hoverX = pgx;
                _hoverY = pgy;
                _hoverZ = pgz;
                _snapType = "WorkPlane";
                _snapEntity = 0;
                if (GlPick.TryProjectDraderexToClient(pgx, pgy, pgz, out float wsx, out float wsy))
                {
                    _snapScreenX = wsx;
                    _snapScreenY = wsy;
                }

                mf.GlArchWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                return changed;
            }

            // Nothing was found: the preview is cleared, and true is reported only if a hover was
            // showing.
            bool had = _hasHover;
            ClearHoverPreview();
            return had;
        }

        /// <summary>
        /// Kind 5 and any unlisted kind map to "EndPoints", the same as kind 1.
        /// </summary>
        private static string LegacyFromWallSnapKind(int kind)
        {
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

        /// <summary>First click: surface snaps use plane Z (Python <c>mause_press</c> ~1819), no mid-span / snap-flag UI.</summary>
        private static void ClearFirstClickSnapUi()
        {
            // Keeps the hover point and _hasHover, and only removes the snap display state.
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0;
        }

        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>First Python sel 5 click — free cursor XY on current story work plane (not waiting for an nld).</summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // The result tells whether the click was consumed; false is returned only outside draw
            // mode.
            if (!IsDrawMode)
                return false;

            MainForm mf = MainForm.TryGetMainForm();
            // With no usable form the click is still consumed, so it does not fall through to
            // selection.
            if (mf == null || mf.IsDisposed)
                return true;

            // Refreshes the hover from this click position, so both branches below use the current
            // cursor.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);

            // A drowclick of 0 means no start point yet; any other value takes the segment-commit
            // path.
            if (Myglobals.drowclick == 0)
            {
                // If hover found nothing, the plane snap is retried and then a free pick. If the
                // free pick also fails, the click is consumed without starting a point.
                if (!_hasHover)
                {
                    EnsurePlaneGuides();
                    if (!TryResolveDrawPlaneZ(out double planeZ))
                        planeZ = 0;
                    if (GlArchWallBaseGrip.TryUpdateDrawPlaneSnap(
                            mouseX, mouseY, viewW, viewH, planeZ,
                            out double pgx, out double pgy, out double pgz, out _))
                    {
                        _hasHover = true;
                        _hoverX = pgx;
                        _hoverY = pgy;
                        _hoverZ = pgz;
                        mf.GlArchWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                    }
                    else
                    {
                        GlFrameOsnap.ClearPlaneFilter();
                        GlFrameOsnap.TryApplyElevationDrawWorkPlane();
                        try
                        {
                            if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out GlFrameOsnap.Result free))
                                return true;
                            _hasHover = true;
                            _geomSnap = false;
                            _hoverX = free.X;
                            _hoverY = free.Y;
                            _hoverZ = free.Z;
                            _snapType = free.LegacyType ?? string.Empty;
                            _snapEntity = free.EntityIndex;
                            _snapScreenX = free.ScreenX;
                            _snapScreenY = free.ScreenY;
                            mf.GlArchWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                        }
                        finally
                        {
                            GlFrameOsnap.ClearPlaneFilter();
                        }
                    }
                }

                // Starts the wall at the hover coordinates. If the plane snap here returned false,
                // these are whatever the fields held before.
                mf.GlArchWallDrawBeginPoint(_hoverX, _hoverY, _hoverZ);
                ClearFirstClickSnapUi();
                return true;
            }

            // The second point always comes from the grip's rubber band end; without one the click
            // is ignored.
            if (!GlArchWallBaseGrip.TryGetDrawSegmentEnd(out double x, out double y, out double z))
                return true;

            mf.GlArchWallDrawGetStart(out double sx, out double sy, out double sz);
            // Rejects very short segments: a start at (0,0,0) and an end at (0.005,0.005,0) give
            // about 0.007, so nothing is committed.
            if (AmsDraw.Length3D(sx, sy, sz, x, y, z) <= 0.01)
                return true;

            // After the commit the preview is cleared and the GDI views are scheduled to refresh.
            mf.GlArchWallDrawCommitSegment(x, y, z);
            ClearHoverPreview();
            RefreshAfterCommit();
            return true;
        }

        /// <summary>World rubber-band is drawn in <see cref="GlArchWallBaseGrip"/> like Python <c>Draw_add_bars</c> ~3354.</summary>
        public static void Draw()
        {
        }

        /// <summary>Python <c>snap_event</c> shapes — must run after <see cref="GlArchSketchEditor.DrawWallColumnMemberOverlay"/> in GL pass 3.</summary>
        public static void DrawSnapMarkers()
        {
            // No markers during a drag, without a geometric hover, or while a wall edge snap is
            // active.
            if (!IsDrawMode || GlArchWallBaseGrip.IsDrawSegmentActive)
                return;
            if (!_hasHover || !_geomSnap)
                return;
            if (GlArchWallBaseGrip.TryGetActiveWallEdgeSnap(out _, out _, out _, out _))
                return;

            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        private static void RefreshAfterCommit()
        {
            try
            {
                // Errors from scheduling the refresh are swallowed, so a segment that is already
                // committed is not disturbed.
                RenderForm.ScheduleDeferredGdiViewsRefresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts empty, and every assignment uses a literal or ?? string.Empty, so it is never
        /// null.
        /// </summary>
        private static string _snapType = string.Empty;
    }
}
