/*
 * Lets the user draw stair flights in the 3D OpenGL view and previews them live. Each mouse move
 * resolves a hover point by object snap, or by a free pick on a plane when no snap is found. The
 * point is then adjusted by the dz elevation offset, kept on the first leg's direction, and
 * checked against the rules on vertical slopes and on legs after a sloping one. Clicks pass the
 * hover point through the main form into the shared 1-based temp arrays in Myglobals. There,
 * PointNumbersTemp counts the points and drowclick is 1 while a flight is open; Escape commits the
 * stair or cancels it. The hover fields are static and shared by every call, so TryUpdateHover or
 * TryHandleLeftClick must refresh them before Draw and the overlays read them. DrawSolidFromPath
 * builds the tread and stringer solid for both the live preview and committed stairs.
 */
using System;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>Interactive stair flight drawing in OpenGL — dashed guide + solid preview.</summary>
    internal static class GlStairDraw
    {
        /// <summary>
        /// Shared RGB edge colour for the dashed path, the committed-stair guides and every preview
        /// outline.
        /// </summary>
        private const float EdgeR = 0.55f, EdgeG = 0.35f, EdgeB = 0.15f;
        /// <summary>Elevation differences at or below this count as level.</summary>
        private const double SlopeZTol = 0.05;
        /// <summary>
        /// Smallest plan distance a leg may have while it also changes elevation by more than
        /// SlopeZTol; any shorter leg with a rise counts as vertical.
        /// </summary>
        private const double MinHorizontalRun = 0.05;

        /// <summary>
        /// True while the last pick produced a usable hover point; ClearHoverPreview resets it.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the hover came from a geometric snap, meaning any non-empty snap type other
        /// than "WorkPlane"; the hover then keeps the snapped Z unless dz was typed.
        /// </summary>
        private static bool _geomSnap;
        /// <summary>
        /// World coordinates of the current hover point, which is the live end of the flight.
        /// </summary>
        private static double _hoverX, _hoverY, _hoverZ;
        /// <summary>
        /// Snap type of the last pick; while it is empty, TryGetSnapOverlay reports no marker.
        /// </summary>
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        /// <summary>
        /// Client-pixel position of the hover; it is re-projected each time hover X, Y or Z
        /// changes.
        /// </summary>
        private static float _snapScreenX, _snapScreenY;
        /// <summary>
        /// Offset added to the last committed point's Z to get the hover Z for free picks or typed
        /// input.
        /// </summary>
        private static double _relativeDz;
        /// <summary>
        /// Set when the user typed dz or when the slope lock forced dz to 0; while set, hover snaps
        /// no longer recompute dz.
        /// </summary>
        private static bool _dzUserEdited;

        /// <summary>Elevation offset (dz) above last flight point; only dz is surfaced in the UI.</summary>
        public static double RelativeDz => _relativeDz;

        /// <summary>True when the user typed dz — mouse hover must not overwrite until a snap or new point.</summary>
        public static bool DzUserEdited => _dzUserEdited;

        /// <summary>Once a flight has a sloping leg (any edge with |dz| above tolerance), dz stays 0.00 forever.</summary>
        public static bool IsDzLockedToZero => HasCommittedSlopingFlight();

        /// <summary>
        /// Checks each committed leg from point i to i+1, for i from 1 to n-1 in the 1-based
        /// arrays, and returns true on the first leg whose rise exceeds SlopeZTol and whose plan
        /// run is at least MinHorizontalRun. Example: points (0,0,0) and (3,0,1.5) give a rise of
        /// 1.5 and a run of 3, so the result is true. A leg rising 1 over a run of 0.01 does not
        /// count.
        /// </summary>
        public static bool HasCommittedSlopingFlight()
        {
            int n = Myglobals.PointNumbersTemp;
            // With fewer than two committed points there is no leg to test.
            if (n < 2)
                return false;

            for (int i = 1; i < n; i++)
            {
                if (Math.Abs(Myglobals.PointZTemp[i] - Myglobals.PointZTemp[i + 1]) <= SlopeZTol)
                    continue;
                double dx = Myglobals.PointXTemp[i] - Myglobals.PointXTemp[i + 1];
                double dy = Myglobals.PointYTemp[i] - Myglobals.PointYTemp[i + 1];
                if (Math.Sqrt(dx * dx + dy * dy) >= MinHorizontalRun)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a new dz. Once a sloping leg exists, any input becomes 0 and is marked as
        /// user-edited, so later hover updates cannot derive a nonzero dz. NaN or infinite input
        /// becomes 0. When fromUser is false, the user-edited flag keeps its current value.
        /// </summary>
        public static void SetRelativeDz(double dz, bool fromUser)
        {
            if (HasCommittedSlopingFlight())
            {
                _relativeDz = 0.0;
                _dzUserEdited = true;
                return;
            }

            if (double.IsNaN(dz) || double.IsInfinity(dz))
                dz = 0.0;
            _relativeDz = dz;
            if (fromUser)
                _dzUserEdited = true;
        }

        /// <summary>
        /// Zeroes dz and releases the user lock, then sets the lock again if a sloping leg exists,
        /// so the zero lock outlasts the reset.
        /// </summary>
        public static void ClearRelativeDzUserLock()
        {
            _relativeDz = 0.0;
            _dzUserEdited = false;
            LockDzToZeroIfFlightExists();
        }

        /// <summary>
        /// Does the same as ClearRelativeDzUserLock; it runs after each committed click and when
        /// drawing is cancelled.
        /// </summary>
        public static void ResetRelativeDz()
        {
            _relativeDz = 0.0;
            _dzUserEdited = false;
            LockDzToZeroIfFlightExists();
        }

        /// <summary>
        /// Forces dz to 0 and marks it user-edited, so TryUpdateHover does not derive dz from
        /// snapped geometry.
        /// </summary>
        private static void LockDzToZeroIfFlightExists()
        {
            if (!HasCommittedSlopingFlight())
                return;
            _relativeDz = 0.0;
            _dzUserEdited = true;
        }

        /// <summary>Partition-wall style: every flight vertex shares one elevation (plus optional dz on next point).</summary>
        private static void EnforceSingleFlightHoverZ()
        {
            // Applies only after a sloping leg exists. The hover Z is pinned to the last point's
            // elevation and dz is forced to 0, so every later leg stays level. The screen position
            // is re-projected because Z may have changed.
            if (!HasCommittedSlopingFlight() || Myglobals.PointNumbersTemp < 1)
                return;
            _relativeDz = 0.0;
            _dzUserEdited = true;
            _hoverZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
            GlPick.TryProjectDraderexToClient(_hoverX, _hoverY, _hoverZ, out _snapScreenX, out _snapScreenY);
        }

        /// <summary>Never allow dr≈0 with dz≠0 (vertical slope).</summary>
        private static void EnforceNonVerticalSlopingHover()
        {
            // Vertical-slope guard. If the hover differs from the last point in Z by more than
            // SlopeZTol but lies less than MinHorizontalRun away in plan, its Z is flattened to
            // the last point's Z. Example: last point (0,0,0) and hover (0.01,0,1) give dr 0.01 <
            // 0.05 and |dz| 1 > 0.05, so hoverZ becomes 0.
            if (Myglobals.PointNumbersTemp < 1)
                return;

            int n = Myglobals.PointNumbersTemp;
            double lx = Myglobals.PointXTemp[n];
            double ly = Myglobals.PointYTemp[n];
            double lz = Myglobals.PointZTemp[n];
            double dr = Math.Sqrt((_hoverX - lx) * (_hoverX - lx) + (_hoverY - ly) * (_hoverY - ly));

            if (Math.Abs(_hoverZ - lz) <= SlopeZTol)
                return;

            if (dr >= MinHorizontalRun)
                return;

            _hoverZ = lz;
            GlPick.TryProjectDraderexToClient(_hoverX, _hoverY, _hoverZ, out _snapScreenX, out _snapScreenY);
        }

        /// <summary>
        /// Runs the same test as EnforceNonVerticalSlopingHover but only reports the result and
        /// leaves the candidate unchanged; TryHandleLeftClick uses it to refuse the click.
        /// </summary>
        private static bool WouldCreateVerticalSlope(double x, double y, double z)
        {
            if (Myglobals.PointNumbersTemp < 1)
                return false;
            int n = Myglobals.PointNumbersTemp;
            double lz = Myglobals.PointZTemp[n];
            if (Math.Abs(z - lz) <= SlopeZTol)
                return false;
            double dr = Math.Sqrt((x - Myglobals.PointXTemp[n]) * (x - Myglobals.PointXTemp[n])
                                + (y - Myglobals.PointYTemp[n]) * (y - Myglobals.PointYTemp[n]));
            return dr < MinHorizontalRun;
        }

        /// <summary>
        /// Draw mode requires that the analysis diagram is inactive and that the main form exists,
        /// is not disposed and has its stair tool active.
        /// </summary>
        public static bool IsDrawMode
        {
            get
            {
                if (GlAnalysisDiagram.IsActive)
                    return false;

                MainForm mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsGlStairDrawActive();
            }
        }

        /// <summary>
        /// Hover data counts only inside draw mode, so a hover left over from an earlier session is
        /// hidden.
        /// </summary>
        public static bool HasHover => IsDrawMode && _hasHover;

        /// <summary>dz entry applies while sketching the second+ flight point (first point uses osnap Z).</summary>
        public static bool IsDzOverlayActive()
        {
            // dz entry needs an open flight with at least one committed point, a live hover and a
            // rendered 3D view active; the length overlay below uses the same conditions.
            if (!IsDrawMode || !IsOpenGlDocumentActive())
                return false;
            return Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 1 && _hasHover;
        }

        public static bool IsLengthOverlayActive()
        {
            if (!IsDrawMode)
                return false;
            if (!IsOpenGlDocumentActive())
                return false;
            return Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 1 && _hasHover;
        }

        /// <summary>
        /// Uses the active view session's kind when there is one, otherwise the last activated
        /// document view. Any exception while querying counts as not active.
        /// </summary>
        private static bool IsOpenGlDocumentActive()
        {
            try
            {
                var session = Classes.ViewHosting.ViewSessionManager.Shared.ActiveSession;
                if (session != null)
                    return session.Kind == Classes.ViewHosting.ViewKind.View3DRendered;
                var v = Classes.ViewHosting.DocumentViewService.LastActivated;
                return v != null &&
                       v.Session != null &&
                       v.Session.Kind == Classes.ViewHosting.ViewKind.View3DRendered;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the live segment from the last committed point to the hover point. When it
        /// returns false, all outputs are 0.
        /// </summary>
        public static bool TryGetLiveEdge(out double x1, out double y1, out double z1,
                                          out double x2, out double y2, out double z2)
        {
            x1 = y1 = z1 = x2 = y2 = z2 = 0.0;
            if (!(IsDrawMode && Myglobals.drowclick == 1) || !_hasHover)
                return false;

            int n = Myglobals.PointNumbersTemp;
            if (n < 1)
                return false;

            x1 = Myglobals.PointXTemp[n];
            y1 = Myglobals.PointYTemp[n];
            z1 = Myglobals.PointZTemp[n];
            x2 = _hoverX;
            y2 = _hoverY;
            z2 = _hoverZ;
            return true;
        }

        /// <summary>Draws the horizontal plan length of the live edge.</summary>
        public static void DrawLengthOverlay(int vw, int vh)
        {
            // Skips viewports narrower or shorter than 2 pixels.
            if (vw < 2 || vh < 2 || !IsLengthOverlayActive())
                return;

            double x1, y1, z1, x2, y2, z2;
            if (!TryGetLiveEdge(out x1, out y1, out z1, out x2, out y2, out z2))
                return;

            // The overlay helper draws the horizontal plan length of the live segment at its world
            // position.
            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(x1, y1, z1, x2, y2, z2, vw, vh);
        }

        /// <summary>
        /// Places the length entry box at the layout the angle-overlay helper computes for the live
        /// edge, together with the measured length. If that fails, the box is centred above the
        /// last point's screen position and length is 0.
        /// </summary>
        public static bool TryGetLengthInputLayout(int vw, int vh, int boxW, int boxH,
                                                   out int left, out int top, out double length)
        {
            left = top = 0;
            length = 0.0;
            double x1, y1, z1, x2, y2, z2;
            int n;
            float sx, sy;
            if (!IsLengthOverlayActive())
                return false;

            if (TryGetLiveEdge(out x1, out y1, out z1, out x2, out y2, out z2)
                && GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(x1, y1, z1, x2, y2, z2,
                       vw, vh, boxW, boxH, out left, out top, out length))
                return true;

            n = Myglobals.PointNumbersTemp;
            if (n < 1)
                return false;
            if (!GlPick.TryProjectDraderexToClient(Myglobals.PointXTemp[n], Myglobals.PointYTemp[n],
                    Myglobals.PointZTemp[n], out sx, out sy))
                return false;

            // Centres the box horizontally and puts its bottom 10 px above the point. Example:
            // sx=100, sy=50, boxW=80 and boxH=20 give left=60 and top=20.
            left = (int)Math.Round(sx - boxW * 0.5);
            top = (int)Math.Round(sy - boxH - 10.0);
            // Clamps the box to a 4 px margin; when the box is wider or taller than the viewport,
            // Math.Max keeps it at the 4 px edge.
            if (left < 4)
                left = 4;
            if (top < 4)
                top = 4;
            if (left + boxW > vw - 4)
                left = Math.Max(4, vw - boxW - 4);
            if (top + boxH > vh - 4)
                top = Math.Max(4, vh - boxH - 4);
            length = 0.0;
            return true;
        }

        /// <summary>
        /// The dz box is pinned to the top-left corner at (4,4); dz returns the current value even
        /// when the method returns false.
        /// </summary>
        public static bool TryGetDzInputLayout(int vw, int vh, int boxW, int boxH,
                                                out int left, out int top, out double dz)
        {
            left = top = 0;
            dz = _relativeDz;
            if (!IsDzOverlayActive() || vw < 2 || vh < 2)
                return false;

            left = 4;
            top = 4;
            return true;
        }

        /// <summary>Applies the typed length / angle constraint through the main form to the hover point.</summary>
        public static void ApplyConstraintFromLengthCell()
        {
            // Order matters. The main form first applies the typed length and angle to its own
            // hover, which is read back here. Then dz is applied with force, the collinear
            // constraint runs, the single-flight Z and vertical guard run, and the result is
            // written back to the form. TryUpdateHover calls this last, so typed constraints
            // override the raw mouse position.
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return;
            if (!IsLengthOverlayActive())
                return;

            mf.ApplyDrawLengthAngleConstraintGl();
            mf.GlStairDrawGetHover(out _hoverX, out _hoverY, out _hoverZ);
            // force=true applies dz even when the hover came from a geometric snap.
            ApplyRelativeDzToHover(true);

            // The hover is wrapped in a Result because the collinear routine takes a ref Result.
            var flightSnap = new GlFrameOsnap.Result
            {
                X = _hoverX,
                Y = _hoverY,
                Z = _hoverZ
            };
            ApplyFlightCollinearConstraint(ref flightSnap);
            _hoverX = flightSnap.X;
            _hoverY = flightSnap.Y;
            _hoverZ = flightSnap.Z;
            EnforceSingleFlightHoverZ();
            EnforceNonVerticalSlopingHover();
            mf.GlStairDrawSetHover(_hoverX, _hoverY, _hoverZ);
            _hasHover = true;
        }

        /// <summary>
        /// Sets hover Z to the last point's Z plus dz; for example, a last Z of 2.0 and a dz of 0.5
        /// give 2.5. This needs an open flight with a point. Without force it is skipped for
        /// geometric snaps unless dz was typed.
        /// </summary>
        private static void ApplyRelativeDzToHover(bool force)
        {
            if (Myglobals.drowclick != 1 || Myglobals.PointNumbersTemp < 1)
                return;
            if (_geomSnap && !_dzUserEdited && !force)
                return;
            double baseZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
            _hoverZ = baseZ + _relativeDz;
            GlPick.TryProjectDraderexToClient(_hoverX, _hoverY, _hoverZ, out _snapScreenX, out _snapScreenY);
        }

        /// <summary>
        /// The outputs are always filled; the result is true only while a draw-mode hover exists
        /// with a non-empty snap type.
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex,
                                            out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        /// <summary>
        /// Clears hover and snap data and the osnap assist filters.
        /// </summary>
        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
            // A typed dz survives the cursor leaving the view; an automatic dz is reset.
            if (!_dzUserEdited)
                _relativeDz = 0.0;
            GlFrameOsnap.ClearPolarOrthoAssist();
            GlFrameOsnap.ClearXyLineFilter();
        }

        /// <summary>Cancel the current multi-click polyline (stair Escape).</summary>
        public static void CancelDraw()
        {
            // Clears hover state and dz. If the main form is alive, it resets its stair drawing
            // and switches to the select tool. Otherwise the shared globals are cleared directly,
            // so the next click starts a new flight.
            ClearHoverPreview();
            ResetRelativeDz();
            MainForm mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed)
            {
                mf.GlStairDrawReset();
                mf.ActivateSelectTool();
            }
            else
            {
                Myglobals.drowclick = 0;
                Myglobals.PointNumbersTemp = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        /// <summary>
        /// Escape: commits the stair from the clicked points when possible, otherwise cancels the drawing.
        /// </summary>
        public static bool TryFinishOrCancelOnEscape()
        {
            // Returns false only outside draw mode; in draw mode Escape is always consumed,
            // whether the stair commits or is cancelled.
            if (!IsDrawMode)
                return false;

            MainForm mf = MainForm.TryGetMainForm();
            // A commit from the temp points is tried first. On success, the same clearing as a
            // cancel runs, plus a view refresh.
            if (mf != null && !mf.IsDisposed && mf.TryCommitGlStairFromTempPoints())
            {
                ClearHoverPreview();
                ResetRelativeDz();
                mf.GlStairDrawReset();
                mf.ActivateSelectTool();
                try
                {
                    // An exception from the refresh is ignored, so the committed stair stays and
                    // the tool still exits.
                    Classes.ViewHosting.DocumentViewService.RefreshAfterModelChange();
                }
                catch
                {
                }
                return true;
            }

            CancelDraw();
            return true;
        }

        public static bool TryCancelDrawOnEscape()
        {
            // Escape follows the same commit-or-cancel path as TryFinishOrCancelOnEscape.
            return TryFinishOrCancelOnEscape();
        }

        /// <summary>
        /// Runs the hover pipeline. It returns true when a new hover was set, or when a previously
        /// shown hover had to be cleared, which tells the caller to redraw.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null)
                return false;

            // An open flight with no committed points still counts as the first point, so it gets
            // no anchor values.
            bool hasAnchor = Myglobals.drowclick == 1;
            bool firstPoint = Myglobals.drowclick != 1 || Myglobals.PointNumbersTemp < 1;
            double lastX = 0.0, lastY = 0.0, lastZ = 0.0;
            if (!firstPoint)
            {
                lastX = Myglobals.PointXTemp[Myglobals.PointNumbersTemp];
                lastY = Myglobals.PointYTemp[Myglobals.PointNumbersTemp];
                lastZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
            }

            // Clears filters left by earlier calls before this pick sets its own.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.ClearXyLineFilter();
            bool elevClickActive = false;
            // For the first point, if an elevation section cut is defined, picks are limited to
            // that cut plane with a 0.02 tolerance.
            if (firstPoint && GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out double ecx, out double ecy, out double ecz,
                    out double enx, out double eny, out double enz))
            {
                GlFrameOsnap.SetPlaneFilter(ecx, ecy, ecz, enx, eny, enz, 0.02);
                elevClickActive = true;
            }

            GlFrameOsnap.Result snap;
            bool ok;
            try
            {
                // Object snap is tried first, with the last point as anchor once a flight is open.
                ok = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH,
                                             lastX, lastY, lastZ, hasAnchor, out snap);
                if (!ok)
                {
                    // Free-pick fallback. Later points are picked on the horizontal plane at the
                    // last Z plus dz. The first point keeps the elevation-cut plane only if one
                    // was set.
                    if (!firstPoint)
                        GlFrameOsnap.SetPlaneFilter(0.0, 0.0, lastZ + _relativeDz, 0.0, 0.0, 1.0, 0.02);
                    else if (!elevClickActive)
                        GlFrameOsnap.ClearPlaneFilter();
                    ok = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap);
                }
            }
            finally
            {
                // The finally block clears the filters even on an exception, so they do not carry
                // over to other picking.
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.ClearXyLineFilter();
            }
            if (ok)
            {
                // Polar and ortho assist applies only to empty or "WorkPlane" snaps whose Z lies
                // within 0.05 of the target elevation, so real geometry snaps are never moved.
                // Example: last Z 1.0 with dz 0 accepts a snap Z of 1.03.
                if (hasAnchor && AllowsPolarOrthoAssist(snap.LegacyType)
                    && Math.Abs(snap.Z - (lastZ + _relativeDz)) <= 0.05)
                    GlFrameOsnap.TryApplyPolarOrthoAssist(lastX, lastY, lastZ, ref snap, false);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                // From the third point on, the plan position is forced onto the first leg's line
                // before it is stored.
                ApplyFlightCollinearConstraint(ref snap);

                bool geomSnap = IsGeomSnap(snap.LegacyType);
                string legacyType = snap.LegacyType ?? string.Empty;

                _hasHover = true;
                _geomSnap = geomSnap;
                _hoverX = snap.X;
                _hoverY = snap.Y;
                _hoverZ = snap.Z;
                _snapType = legacyType;
                _snapEntity = snap.EntityIndex;
                _snapScreenX = snap.ScreenX;
                _snapScreenY = snap.ScreenY;

                // If dz was not typed, a geometric snap sets dz from the snapped Z; for example, a
                // snap at 3.2 over a last Z of 3.0 gives 0.2. A free pick resets dz to 0.
                if (!_dzUserEdited && Myglobals.PointNumbersTemp >= 1)
                {
                    if (geomSnap)
                        _relativeDz = _hoverZ - Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
                    else
                        _relativeDz = 0.0;
                }

                // Free picks and typed dz take last Z plus dz; a geometric snap keeps its own Z.
                if (!geomSnap || _dzUserEdited)
                    ApplyRelativeDzToHover(true);
                // The slope lock and the vertical guard run after dz, so they have the final say
                // on Z.
                EnforceSingleFlightHoverZ();
                EnforceNonVerticalSlopingHover();
                mf.GlStairDrawSetHover(_hoverX, _hoverY, _hoverZ);

                // Reapplies any typed length or angle, which repeats the adjustments above and
                // pushes the hover to the main form.
                ApplyConstraintFromLengthCell();
                return true;
            }

            // No pick: the hover is cleared, and a redraw is reported only if one had been shown.
            bool hadPrev = _hasHover;
            ClearHoverPreview();
            return hadPrev;
        }

        /// <summary>
        /// Once two points exist, the hover's XY is projected onto the line through points 1 and 2,
        /// so every later leg continues in the first leg's direction; Z is left alone. Example:
        /// points (0,0) and (4,0) with hover (6,1.5) give t = 24/16 = 1.5, projected to (6,0).
        /// </summary>
        private static void ApplyFlightCollinearConstraint(ref GlFrameOsnap.Result snap)
        {
            int n = Myglobals.PointNumbersTemp;
            if (n < 2)
                return;

            double ax = Myglobals.PointXTemp[1];
            double ay = Myglobals.PointYTemp[1];
            double bx = Myglobals.PointXTemp[2];
            double by = Myglobals.PointYTemp[2];
            double ox = bx - ax;
            double oy = by - ay;
            double ol2 = ox * ox + oy * oy;
            // Skips the constraint when points 1 and 2 coincide in plan, because there is then no
            // direction.
            if (ol2 < 1e-10)
                return;

            double t = ((snap.X - ax) * ox + (snap.Y - ay) * oy) / ol2;
            snap.X = ax + t * ox;
            snap.Y = ay + t * oy;

            double sx = Myglobals.PointXTemp[n];
            double sy = Myglobals.PointYTemp[n];
            // A negative dot product means the projected point lies behind the last point along
            // the flight, so it is pulled back to the last point's XY.
            double fwd = (snap.X - sx) * ox + (snap.Y - sy) * oy;
            if (fwd < 0.0)
            {
                snap.X = sx;
                snap.Y = sy;
            }

            // XY may have changed, so the screen position is re-projected.
            GlPick.TryProjectDraderexToClient(snap.X, snap.Y, snap.Z, out snap.ScreenX, out snap.ScreenY);
        }

        /// <summary>
        /// A geometric snap is any non-empty snap type other than "WorkPlane".
        /// </summary>
        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>
        /// Assist is allowed exactly where IsGeomSnap is false: for an empty type or "WorkPlane".
        /// </summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return true;
            return legacyType == "WorkPlane";
        }

        /// <summary>
        /// Handles a left click. It returns true in draw mode even when the main form is gone or
        /// the pick fails, so the click never reaches other tools. The hover is refreshed, and if
        /// that fails a free pick is repeated here. The first click begins the flight; later clicks
        /// are appended unless they are duplicates or vertical.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;

            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return true;

            TryUpdateHover(mouseX, mouseY, viewW, viewH);

            // This fallback mirrors the free-pick branch of TryUpdateHover but skips the osnap
            // attempt and the typed length constraint.
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                try
                {
                    // Same first-point test as in TryUpdateHover.
                    bool firstClick = Myglobals.drowclick != 1 || Myglobals.PointNumbersTemp < 1;
                    if (!firstClick)
                    {
                        // Later points are picked on the horizontal plane at the last Z plus dz,
                        // with a 0.02 tolerance.
                        double lastZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp] + _relativeDz;
                        GlFrameOsnap.SetPlaneFilter(0.0, 0.0, lastZ, 0.0, 0.0, 1.0, 0.02);
                    }
                    else if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                                 out double efx, out double efy, out double efz,
                                 out double enx, out double eny, out double enz))
                    {
                        GlFrameOsnap.SetPlaneFilter(efx, efy, efz, enx, eny, enz, 0.02);
                    }

                    // If even the free pick fails, the click is consumed without adding a point.
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out GlFrameOsnap.Result snap))
                        return true;

                    // Polar assist applies only when the picked Z is within 0.05 of the target
                    // elevation.
                    if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp > 0)
                    {
                        double lx = Myglobals.PointXTemp[Myglobals.PointNumbersTemp];
                        double ly = Myglobals.PointYTemp[Myglobals.PointNumbersTemp];
                        double lz = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
                        if (Math.Abs(snap.Z - (lz + _relativeDz)) <= 0.05)
                            GlFrameOsnap.TryApplyPolarOrthoAssist(lx, ly, lz, ref snap, false);
                    }

                    ApplyFlightCollinearConstraint(ref snap);

                    _hasHover = true;
                    _geomSnap = IsGeomSnap(snap.LegacyType ?? string.Empty);
                    _hoverX = snap.X;
                    _hoverY = snap.Y;
                    _hoverZ = snap.Z;
                    _snapType = snap.LegacyType ?? string.Empty;
                    _snapEntity = snap.EntityIndex;
                    _snapScreenX = snap.ScreenX;
                    _snapScreenY = snap.ScreenY;
                    // dz is derived exactly as in TryUpdateHover: from the snapped Z, or 0 for
                    // free picks, unless dz was typed.
                    if (!_dzUserEdited && Myglobals.PointNumbersTemp >= 1)
                    {
                        if (_geomSnap)
                            _relativeDz = _hoverZ - Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
                        else
                            _relativeDz = 0.0;
                    }
                    if (!_geomSnap || _dzUserEdited)
                        ApplyRelativeDzToHover(true);
                    EnforceSingleFlightHoverZ();
                    EnforceNonVerticalSlopingHover();
                    mf.GlStairDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }

            // With no open flight, the click starts one at the hover point and dz is reset for the
            // first leg.
            if (Myglobals.drowclick == 0)
            {
                mf.GlStairDrawBeginPoint(_hoverX, _hoverY, _hoverZ);
                ResetRelativeDz();
                return true;
            }

            // Reapplied because the hover may have been set by an earlier move before the lock or
            // guard applied.
            EnforceSingleFlightHoverZ();
            EnforceNonVerticalSlopingHover();
            mf.GlStairDrawSetHover(_hoverX, _hoverY, _hoverZ);

            // A point within 0.001 on every axis of any committed point is ignored, which stops
            // zero-length legs.
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                if (IsSamePoint(_hoverX, _hoverY, _hoverZ, i))
                    return true;
            }

            // A click that would make a vertical leg is refused without a message.
            if (WouldCreateVerticalSlope(_hoverX, _hoverY, _hoverZ))
                return true;

            // After the append, dz is reset, and the lock is set again if the flight now slopes.
            mf.GlStairDrawAppendPoint(_hoverX, _hoverY, _hoverZ);
            ResetRelativeDz();
            return true;
        }

        /// <summary>
        /// Compares each axis separately against 0.001, which is a small box around the point and
        /// not a distance.
        /// </summary>
        private static bool IsSamePoint(double x, double y, double z, int index)
        {
            return Math.Abs(x - Myglobals.PointXTemp[index]) <= 0.001
                && Math.Abs(y - Myglobals.PointYTemp[index]) <= 0.001
                && Math.Abs(z - Myglobals.PointZTemp[index]) <= 0.001;
        }

        /// <summary>
        /// Draws the stair preview. The open flight's dashed path, width ribbon and live solid draw
        /// inside pushed GL state that is restored afterwards. Committed-stair guides and the polar
        /// guide draw whenever draw mode is on.
        /// </summary>
        public static void Draw()
        {
            if (!IsDrawMode)
                return;

            int n = Myglobals.PointNumbersTemp;

            if (Myglobals.drowclick == 1 && n >= 1)
            {
                // Saves colour, enable, depth and line state so the changes below do not leak into
                // later scene drawing.
                Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(1);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, unchecked(0x00FF));
                Gl.glLineWidth(2.2f);
                Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int i = 1; i <= n; i++)
                {
                    Vertex(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]);
                }
                // Adds the hover vertex so the dashed strip reaches the cursor.
                if (_hasHover)
                    Vertex(_hoverX, _hoverY, _hoverZ);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_LINE_STIPPLE);

                // The ribbon shows only the live leg from the last point to the hover.
                if (_hasHover)
                    DrawWidthRibbon(n);

                DrawLiveStairSolid(n);

                Gl.glPopAttrib();
            }

            DrawExistingStairEdgeGuides();
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        /// <summary>Dashed outline loops for visible committed stairs.</summary>
        public static void DrawExistingStairEdgeGuides(int skipStairIndex = 0)
        {
            // Runs only while stairs are visible. Depth testing and depth writes are off, so the
            // guides show through other geometry and do not hide anything drawn later. Only stairs
            // whose Visible field is 0 are outlined. skipStairIndex excludes one 1-based stair
            // index, and 0 excludes none. Each leg i of a stair with n points gets a closed
            // four-corner loop from its 3D sub arrays.
            if (!GlVisibility.Stairs)
                return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(0);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked(0x0F0F));
            Gl.glLineWidth(1.6f);
            Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);

            // Stair indices run from 1 to Stair.Number inclusive.
            for (int s = 1; s <= Stair.Number; s++)
            {
                if (skipStairIndex > 0 && s == skipStairIndex)
                    continue;
                if (!StairStoreAccess.TryGetStair(s, out StairElements stair) || stair == null)
                    continue;
                if (stair.Visible != 0)
                    continue;

                int n = stair.PointNumbers;
                if (n < 2)
                    continue;

                for (int i = 1; i < n; i++)
                {
                    Gl.glBegin(Gl.GL_LINE_LOOP);
                    for (int k = 1; k <= 4; k++)
                        Vertex(stair.PointX3dsubR[i, k], stair.PointY3dsubR[i, k], stair.PointZ3dsubR[i, k]);
                    Gl.glEnd();
                }
            }

            Gl.glDepthMask(1);
            Gl.glPopAttrib();
        }

        /// <summary>Live stair solid — same tread/stringer builder as committed stairs.</summary>
        private static void DrawLiveStairSolid(int nClick)
        {
            // The preview point count is the clicked points plus the hover. The arrays get one
            // extra slot so the 1-based indexing matches the temp arrays, with slot 0 unused.
            int previewTotal = nClick + (_hasHover ? 1 : 0);
            if (previewTotal < 2)
                return;

            double[] px = new double[previewTotal + 1];
            double[] py = new double[previewTotal + 1];
            double[] pz = new double[previewTotal + 1];
            for (int i = 1; i <= nClick; i++)
            {
                px[i] = Myglobals.PointXTemp[i];
                py[i] = Myglobals.PointYTemp[i];
                pz[i] = Myglobals.PointZTemp[i];
            }

            if (_hasHover)
            {
                px[previewTotal] = _hoverX;
                py[previewTotal] = _hoverY;
                pz[previewTotal] = _hoverZ;
            }

            // Steps are kept at least 1 and the width at least 0.05; the slab thickness comes from
            // the section selected for drawing.
            int steps = StairSection.StepNumberToDraw;
            if (steps < 1)
                steps = 1;
            double width = StairSection.WidthToDraw;
            if (width < 0.05)
                width = 0.05;
            int pick = StairSection.PickPointToDraw;
            double slab = GetPreviewSlabThickness();

            DrawSolidFromPath(px, py, pz, previewTotal, steps, width, pick, slab);
        }

        /// <summary>Committed-stair solid from exploded R arrays.</summary>
        public static void DrawSolidFromElement(StairElements stair)
        {
            // For a committed stair, steps and width are clamped as in the live preview. The slab
            // is the stair section's D when that exceeds 0.0001, otherwise 0.15, and any value
            // under 0.02 reverts to 0.15.
            if (stair == null)
                return;

            int steps = stair.StepsNumber;
            if (steps < 1)
                steps = 1;
            double width = stair.Width;
            if (width < 0.05)
                width = 0.05;
            double slab = 0.15;
            if (StairSectionStoreAccess.TryGet(stair.Section, out Classes.StructuralStairSection sec)
                && sec != null && sec.D > 0.0001)
                slab = sec.D;
            if (slab < 0.02)
                slab = 0.15;

            DrawSolidFromElement(stair, steps, width, slab);
        }

        public static void DrawSolidFromElement(StairElements stair, int steps, double width, double thick)
        {
            // Committed stairs write depth, so they hide geometry behind them.
            DrawSolidFromElement(stair, steps, width, thick, writeDepth: true);
        }

        /// <summary>Drag/move ghost: lighter overlay without writing depth.</summary>
        public static void DrawSolidFromElement(StairElements stair, int steps, double width, double thick,
                                                bool writeDepth)
        {
            // Copies the stair's exploded R point arrays into 1-based arrays for the shared path
            // builder.
            if (stair == null)
                return;

            int total = stair.PointNumbers;
            if (total < 2)
                return;

            double[] px = new double[total + 1];
            double[] py = new double[total + 1];
            double[] pz = new double[total + 1];
            for (int i = 1; i <= total; i++)
            {
                px[i] = stair.PointXR[i];
                py[i] = stair.PointYR[i];
                pz[i] = stair.PointZR[i];
            }

            if (steps < 1)
                steps = 1;
            if (width < 0.05)
                width = 0.05;
            // A thickness under 0.02 is replaced by 0.15, not raised to 0.02.
            if (thick < 0.02)
                thick = 0.15;

            int pick = stair.PickPoint;
            DrawSolidFromPath(px, py, pz, total, steps, width, pick, thick, writeDepth);
        }

        /// <summary>
        /// Legacy OpenGL matrix convention: input (x,y,z) maps to draw (x,z,-y), elevation up.
        /// </summary>
        private static void DrawSolidFromPath(double[] px, double[] py, double[] pz, int total,
                                              int steps, double width, int pick, double slabThick)
        {
            // Defaults to writing depth, as for a normal solid.
            DrawSolidFromPath(px, py, pz, total, steps, width, pick, slabThick, writeDepth: true);
        }

        private static void DrawSolidFromPath(double[] px, double[] py, double[] pz, int total,
                                              int steps, double width, int pick, double slabThick,
                                              bool writeDepth)
        {
            // Each leg from point f to f+1 becomes one flight. Legs with both run and rise under
            // 0.0001 are skipped. Level legs with a rise of 0.02 or less become a slab box. Sloped
            // legs become risers, treads, a sloping soffit and stringer sides. GetWidthExtents
            // splits the width into the two side offsets according to the pick point.
            if (px == null || py == null || pz == null || total < 2)
                return;

            if (steps < 1)
                steps = 1;
            if (width < 0.05)
                width = 0.05;
            if (slabThick < 0.02)
                slabThick = 0.15;

            // A ghost (writeDepth false) uses much lower alphas, so it reads as an overlay.
            float topAlpha = writeDepth ? 0.72f : 0.28f;
            float stepAlpha = writeDepth ? 0.70f : 0.24f;
            float stairAlpha = writeDepth ? 0.75f : 0.30f;
            float railAlpha = writeDepth ? 0.75f : 0.26f;

            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_ENABLE_BIT
                            | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(writeDepth ? (byte)1 : (byte)0);
            // Polygon offset pushes the fills back in depth, so the edge loops drawn on them in
            // EmitPreviewQuad are not hidden by the fills.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(1.0f, 1.0f);

            for (int flight = 1; flight < total; flight++)
            {
                double x0 = px[flight];
                double y0 = py[flight];
                double z0 = pz[flight];
                double x3 = px[flight + 1];
                double y3 = py[flight + 1];
                double z3 = pz[flight + 1];

                double wholeDx = x3 - x0;
                double wholeDy = y3 - y0;
                double run = Math.Sqrt(wholeDx * wholeDx + wholeDy * wholeDy);
                double elevSpan = z3 - z0;
                if (run < 0.0001 && Math.Abs(elevSpan) < 0.0001)
                    continue;

                // theta is 90° minus the heading, so (cosθ, −sinθ) equals (sin a, −cos a), the
                // unit vector to the right of travel. Example: travel along +X with widthA 0.6
                // moves the A side to y − 0.6, and widthB moves the other side toward +y.
                double angleRad = Math.Atan2(wholeDy, wholeDx);
                double theta = Math.PI / 2.0 - angleRad;

                StairSection.GetWidthExtents(width, pick, out double widthA, out double widthB);
                double cosTheta = Math.Cos(theta);
                double sinTheta = Math.Sin(theta);

                // Level leg: a box with its top at z0 and its bottom slabThick lower. Corners a
                // and b lie on the A side, c and d on the B side. The top, bottom and four side
                // faces are emitted.
                if (Math.Abs(elevSpan) <= 0.02)
                {
                    double pax = x0 + widthA * cosTheta;
                    double pay = y0 - widthA * sinTheta;
                    double pbx = x3 + widthA * cosTheta;
                    double pby = y3 - widthA * sinTheta;
                    double pcx = x3 - widthB * cosTheta;
                    double pcy = y3 + widthB * sinTheta;
                    double pdx = x0 - widthB * cosTheta;
                    double pdy = y0 + widthB * sinTheta;
                    double slabZ = z0;
                    double floorZ = slabZ - slabThick;

                    EmitPreviewQuad(pax, pay, slabZ, pbx, pby, slabZ, pcx, pcy, slabZ, pdx, pdy, slabZ,
                                    0.82f, 0.78f, 0.62f, topAlpha);
                    EmitPreviewQuad(pdx, pdy, floorZ, pcx, pcy, floorZ, pbx, pby, floorZ, pax, pay, floorZ,
                                    0.70f, 0.66f, 0.52f, stepAlpha);
                    EmitPreviewQuad(pax, pay, floorZ, pbx, pby, floorZ, pbx, pby, slabZ, pax, pay, slabZ,
                                    0.55f, 0.55f, 0.55f, stepAlpha);
                    EmitPreviewQuad(pbx, pby, floorZ, pcx, pcy, floorZ, pcx, pcy, slabZ, pbx, pby, slabZ,
                                    0.55f, 0.55f, 0.55f, stepAlpha);
                    EmitPreviewQuad(pcx, pcy, floorZ, pdx, pdy, floorZ, pdx, pdy, slabZ, pcx, pcy, slabZ,
                                    0.55f, 0.55f, 0.55f, stepAlpha);
                    EmitPreviewQuad(pdx, pdy, floorZ, pax, pay, floorZ, pax, pay, slabZ, pdx, pdy, slabZ,
                                    0.55f, 0.55f, 0.55f, stepAlpha);
                    continue;
                }

                // A leg that only rises, with no run, has no direction and is skipped.
                if (run < 0.0001)
                    continue;

                // Splits the flight evenly. Example: run 3, rise 1.5 and 10 steps give 0.15 rise
                // and 0.3 run per step.
                double rise = elevSpan / steps;
                double runPerStep = run / steps;
                double dxv = runPerStep * Math.Cos(angleRad);
                double dyv = runPerStep * Math.Sin(angleRad);

                // Corners of the A and B sides at the foot of the flight.
                double x1 = x0 + widthA * cosTheta;
                double y1 = y0 - widthA * sinTheta;
                double x2 = x0 - widthB * cosTheta;
                double y2 = y0 + widthB * sinTheta;

                // The soffit runs parallel to the pitch line, slabThick below it, from the foot
                // (prev) to the far end (cur).
                double prevBaseOffset = -slabThick;
                double prevTx = x1;
                double prevTy = y1;
                double prevBz = z0 + prevBaseOffset;
                double prevBx = x2;
                double prevBy = y2;

                double curTx = x1 + dxv * steps;
                double curTy = y1 + dyv * steps;
                double curBz = z0 + rise * steps + prevBaseOffset;
                double curBx = x2 + dxv * steps;
                double curBy = y2 + dyv * steps;

                // The underside quad of the flight.
                EmitPreviewQuad(prevTx, prevTy, prevBz, curTx, curTy, curBz,
                                curBx, curBy, curBz, prevBx, prevBy, prevBz,
                                0.70f, 0.66f, 0.52f, stepAlpha);

                // A-side stringer face between the soffit edge and the pitch line from the foot to
                // the top.
                EmitPreviewQuad(prevTx, prevTy, prevBz, curTx, curTy, curBz,
                                x1 + dxv * steps, y1 + dyv * steps, z0 + rise * steps,
                                x1, y1, z0, 0.55f, 0.55f, 0.55f, stepAlpha);
                // B-side stringer face, built the same way from the B corners.
                EmitPreviewQuad(prevBx, prevBy, prevBz, curBx, curBy, curBz,
                                x2 + dxv * steps, y2 + dyv * steps, z0 + rise * steps,
                                x2, y2, z0, 0.55f, 0.55f, 0.55f, stepAlpha);

                double stairFloorAtStep = z0 - slabThick;
                double botStep = z0 + rise * steps - slabThick;
                if (prevBz < stairFloorAtStep - 0.0001)
                {
                    EmitPreviewQuad(x1, y1, stairFloorAtStep,
                                    x2, y2, stairFloorAtStep,
                                    prevBx, prevBy, prevBz,
                                    prevTx, prevTy, prevBz,
                                    0.55f, 0.55f, 0.55f,
                                    stepAlpha);
                }
                if (curBz < botStep - 0.0001)
                {
                    double botTx = x1 + dxv * steps;
                    double botTy = y1 + dyv * steps;
                    double botBx = x2 + dxv * steps;
                    double botBy = y2 + dyv * steps;
                    EmitPreviewQuad(botTx, botTy, botStep,
                                    curTx, curTy, curBz,
                                    curBx, curBy, curBz,
                                    botBx, botBy, botStep,
                                    0.55f, 0.55f, 0.55f,
                                    stepAlpha);
                }

                // For each step, a riser goes up by rise at the step's start, then a tread extends
                // one run along the heading at the new height. Example with rise 0.15 and run 0.3:
                // step 0 has its riser from z0 to z0 + 0.15 and its tread at z0 + 0.15, reaching
                // 0.3 along the flight.
                for (int step = 0; step < steps; step++)
                {
                    double d0x = x1 + dxv * step, d0y = y1 + dyv * step, d0z = z0 + rise * step;
                    double d1x = d0x, d1y = d0y, d1z = d0z + rise;
                    double d2x = x2 + dxv * step, d2y = y2 + dyv * step, d2z = d1z;
                    double d3x = d2x, d3y = d2y, d3z = d0z;

                    EmitPreviewQuad(d0x, d0y, d0z, d1x, d1y, d1z, d2x, d2y, d2z, d3x, d3y, d3z,
                                    0.60f, 0.58f, EdgeR, railAlpha);
                    // Keeps the riser's lower corners before d is moved onto the tread.
                    double p0x = d0x, p0y = d0y, p0z = d0z;
                    double p3x = d3x, p3y = d3y, p3z = d3z;
                    d0x = d1x; d0y = d1y; d0z = d1z;
                    d3x = d2x; d3y = d2y; d3z = d2z;
                    d1x = d0x + dxv; d1y = d0y + dyv; d1z = d0z;
                    d2x = d3x + dxv; d2y = d3y + dyv; d2z = d3z;

                    EmitPreviewQuad(d0x, d0y, d0z, d1x, d1y, d1z, d2x, d2y, d2z, d3x, d3y, d3z,
                                    0.82f, 0.78f, 0.62f, stairAlpha);
                    // These side triangles (riser bottom, riser top, tread end) close the stringer
                    // face beneath each step's nosing on both sides.
                    EmitPreviewTri(p0x, p0y, p0z, d0x, d0y, d0z, d1x, d1y, d1z,
                                   0.55f, 0.55f, 0.55f, stepAlpha);
                    EmitPreviewTri(p3x, p3y, p3z, d3x, d3y, d3z, d2x, d2y, d2z,
                                   0.55f, 0.55f, 0.55f, stepAlpha);
                }
            }

            // Turned off explicitly, although the attribute pop also restores it.
            Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPopAttrib();
        }

        private static double GetPreviewSlabThickness()
        {
            // 0.15 is used when no section is selected (id 0 or less), when the lookup fails or
            // throws, or when D is not positive; values under 0.02 also revert to 0.15.
            double slab = 0.15;
            try
            {
                int secId = StairSection.SelectedToDraw;
                if (secId > 0 && StairSectionStoreAccess.TryGet(secId, out Classes.StructuralStairSection sec)
                    && sec != null && sec.D > 0.0001)
                    slab = sec.D;
            }
            catch
            {
                // keep default stair thickness
            }
            if (slab < 0.02)
                slab = 0.15;
            return slab;
        }

        private static void EmitThickenedPreviewQuad(
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4,
            double ox, double oy, double oz,
            float r, float g, float b, float a)
        {
            // Draws the face itself, then a copy moved by (ox,oy,oz) with reversed vertex order
            // and darker colour, then four grey side quads that join matching edges into a thick
            // plate.
            EmitPreviewQuad(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, r, g, b, a);
            EmitPreviewQuad(x1 + ox, y1 + oy, z1 + oz,
                            x4 + ox, y4 + oy, z4 + oz,
                            x3 + ox, y3 + oy, z3 + oz,
                            x2 + ox, y2 + oy, z2 + oz,
                            r * 0.82f, g * 0.82f, b * 0.82f, a * 0.9f);
            EmitPreviewQuad(x1, y1, z1, x2, y2, z2, x2 + ox, y2 + oy, z2 + oz, x1 + ox, y1 + oy, z1 + oz,
                            0.52f, 0.52f, 0.52f, 0.5f);
            EmitPreviewQuad(x2, y2, z2, x3, y3, z3, x3 + ox, y3 + oy, z3 + oz, x2 + ox, y2 + oy, z2 + oz,
                            0.52f, 0.52f, 0.52f, 0.5f);
            EmitPreviewQuad(x3, y3, z3, x4, y4, z4, x4 + ox, y4 + oy, z4 + oz, x3 + ox, y3 + oy, z3 + oz,
                            0.52f, 0.52f, 0.52f, 0.5f);
            EmitPreviewQuad(x4, y4, z4, x1, y1, z1, x1 + ox, y1 + oy, z1 + oz, x4 + ox, y4 + oy, z4 + oz,
                            0.52f, 0.52f, 0.52f, 0.5f);
        }

        private static void EmitPreviewQuad(
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4,
            float r, float g, float b, float a)
        {
            // Fills the quad in the given colour and then outlines it in the edge colour. The
            // outline's line width stays set within the caller's pushed state.
            Gl.glColor4f(r, g, b, a);
            Gl.glBegin(Gl.GL_QUADS);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x3, y3, z3);
            Vertex(x4, y4, z4);
            Gl.glEnd();

            Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.85f);
            Gl.glLineWidth(1.2f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x3, y3, z3);
            Vertex(x4, y4, z4);
            Gl.glEnd();
        }

        private static void EmitPreviewTri(
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, float r, float g, float b, float a)
        {
            // Fill only; triangles get no outline.
            Gl.glColor4f(r, g, b, a);
            Gl.glBegin(Gl.GL_TRIANGLES);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x3, y3, z3);
            Gl.glEnd();
        }

        /// <summary>Translucent fill between left and right walk edges.</summary>
        private static void DrawWidthRibbon(int n)
        {
            // The ribbon runs from the last committed point to the hover.
            double ax = Myglobals.PointXTemp[n];
            double ay = Myglobals.PointYTemp[n];
            double az = Myglobals.PointZTemp[n];
            double bx = _hoverX;
            double by = _hoverY;
            double bz = _hoverZ;

            double dx = bx - ax;
            double dy = by - ay;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // When the hover is above the last point in plan there is no direction, so nothing is
            // drawn.
            if (len < 1e-6)
                return;

            double ux = dx / len;
            double uy = dy / len;
            // (uy, −ux) is the right-hand perpendicular of the plan direction; widthA offsets to
            // that side and widthB to the opposite side. Example: last (0,0) and hover (0,5) give
            // u=(0,1) and p=(1,0), so widthA 0.5 puts p0 at (0.5,0).
            double px = uy;
            double py = -ux;

            StairSection.GetWidthExtents(StairSection.WidthToDraw, StairSection.PickPointToDraw,
                                         out double widthA, out double widthB);

            double p0x = ax + px * widthA, p0y = ay + py * widthA;
            double p1x = ax - px * widthB, p1y = ay - py * widthB;
            double p2x = bx + px * widthA, p2y = by + py * widthA;
            double p3x = bx - px * widthB, p3y = by - py * widthB;

            Gl.glColor4f(0.75f, 0.45f, 0.20f, 0.35f);
            Gl.glBegin(Gl.GL_QUADS);
            // The start edge uses the last point's Z and the end edge uses the hover Z, so the
            // ribbon follows the slope.
            Vertex(p0x, p0y, az);
            Vertex(p1x, p1y, az);
            Vertex(p3x, p3y, bz);
            Vertex(p2x, p2y, bz);
            Gl.glEnd();

            Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.85f);
            Gl.glLineWidth(1.4f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Vertex(p0x, p0y, az);
            Vertex(p1x, p1y, az);
            Vertex(p3x, p3y, bz);
            Vertex(p2x, p2y, bz);
            Gl.glEnd();
        }

        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode)
                return;

            int n = Myglobals.PointNumbersTemp;
            // Every committed point of the open flight gets an endpoint marker.
            if (Myglobals.drowclick == 1 && n >= 1)
            {
                for (int i = 1; i <= n; i++)
                    GlSnapMarkers.Draw(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i],
                        "EndPoints", true);
            }

            // The hover marker shows its snap type and whether it is a geometric snap.
            if (_hasHover)
                GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        private static void Vertex(double x, double y, double z)
        {
            // Maps world (x,y,z) to GL (x,z,−y), so elevation is GL up, and narrows the values to
            // float.
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
