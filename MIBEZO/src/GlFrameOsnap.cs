/*
 * Resolves the cursor to a world snap point for drawing in the OpenGL view and draws the guide
 * line for the polar ortho lock. TryResolve offers every enabled kind of candidate (grid points,
 * joints, frame and wall ends, polygon points, segment intersections, nearest points on segments,
 * stair guides and xy-line crossings) to one SnapClosestCollector. If the collector has a hit, its
 * best candidate is returned. Otherwise the cursor ray is hit against a work plane, and after that
 * a screen ortho snap is tried. The static fields hold a plane filter, a vertical xy-line filter,
 * an applied draw plane and the locked polar axis. The Set, Clear and TryApply methods change
 * these fields, and every later call to TryResolve, TryFreePick and the ortho helpers reads them.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// OpenGL OSNAP counterpart of <see cref="DROWcls"/> <c>set_Osnaps</c> (COM frame-section logic).
    /// </summary>
    internal static class GlFrameOsnap
    {
        /// <summary>Angle tolerance (degrees) for locking polar ortho to an axis.</summary>
        private const double OrthoAngleTolDeg = 1.0;

        /// <summary>Wider tolerance (degrees) that keeps the currently locked axis.</summary>
        private const double OrthoAngleLeaveDeg = 1.5;

        /// <summary>
        /// Values stored in _polarOrthoAxis. TryApplyPolarOrthoAssist writes it,
        /// DrawPolarOrthoGuide and HasPolarOrthoAssist read it, and the next
        /// TryApplyPolarOrthoAssist call uses the previous value to widen the tolerance for the
        /// same axis.
        /// </summary>
        private const int PolarOrthoNone = 0;
        private const int PolarOrthoAlongX = 1;
        private const int PolarOrthoAlongY = 2;

        /// <summary>
        /// TryApplyPolarOrthoAssist resets this to none at the start of every call.
        /// TryApplyDrawOrthoAssist also resets it for vertical draw planes, and
        /// ClearPolarOrthoAssist resets it too.
        /// </summary>
        private static int _polarOrthoAxis;
        private static double _polarOrthoOx;   // anchor for the active polar constraint
        private static double _polarOrthoOy;
        private static double _polarOrthoOz;
        /// <summary>
        /// Plane filter written by SetPlaneFilter: a point plus a unit normal. Because the normal
        /// is unit length, the dot products in PassesPlaneFilter and OnDrawPlane are signed
        /// distances in world units, and they are compared with _planeTol.
        /// </summary>
        private static bool _planeFilterActive;
        private static double _planePx, _planePy, _planePz;
        private static double _planeNx, _planeNy, _planeNz;
        private static double _planeTol = 0.02;
        /// <summary>
        /// Vertical line filter written by SetXyLineFilter: a plan point and a unit plan direction.
        /// PassesXyLineFilter, TryIntersectSegmentWithXyLine and OfferXyLineCrossings use them only
        /// while this flag is set.
        /// </summary>
        private static bool _xyLineFilterActive;
        private static double _xyLineX0, _xyLineY0;
        private static double _xyLineUx, _xyLineUy;
        private static double _xyLineTol = 0.05;
        /// <summary>
        /// Set only by TryApplyActiveDrawWorkPlane, after the plane filter has been taken from
        /// _drawPlane. While it is set, grid segments must lie on the plane and the plane's own
        /// grid intersections are offered. ClearPlaneFilter clears it.
        /// </summary>
        private static bool _drawPlaneActive;
        private static GlCubeFaceDrawPlane.DrawPlane _drawPlane;

        /// <summary>
        /// Polar outer test radius: twice <see cref="SnapMath.CapturePixels"/>, at least 10 px and at most 32 px.
        /// </summary>
        public static double DrawModeCapturePixels
        {
            // Example: a CapturePixels of 4 doubles to 8 and is raised to 10, a value of 8 gives
            // 16, and a value of 20 gives 40, which is capped at 32.
            get
            {
                double r = Math.Max(10.0, SnapMath.CapturePixels * 2.0);
                return r > 32.0 ? 32.0 : r;
            }
        }

        /// <summary>
        /// Snap pipeline: grid, joints, frame ends, polygon ends, intersections, nearest, plane/ray hit, ortho.
        /// </summary>
        public static bool TryResolve(int mouseX, int mouseY, int viewW, int viewH,
            double startX, double startY, double startZ, bool allowOrthoAssist, out Result result)
        {
            // Result starts cleared, so every false return carries Hit false. A view narrower or
            // shorter than 2 px, or an active analysis diagram, disables snapping completely.
            result = default(Result);
            if (viewW < 2 || viewH < 2)
                return false;
            if (GlAnalysisDiagram.IsActive)
                return false;

            // surroundPt gives grid intersections the larger of the grid capture radius and this
            // radius. nearCap equals capturePixels and is the radius passed for nearest-on-segment
            // candidates.
            double capturePixels = DrawModeCapturePixels;
            double surroundPt = Math.Max(SnapMath.GridIntersectionCapturePixels, capturePixels);
            double nearCap = capturePixels;
            // Every candidate below is offered to this one collector with its screen position and
            // its own capture radius. The result is read from collector.Best only after all
            // candidate groups have run.
            SnapClosestCollector collector = new SnapClosestCollector(mouseX, mouseY, capturePixels);
            // Holds world segments together with their projected screen ends. The intersection,
            // nearest, stair-guide and xy-line steps all read it, so it has to be filled before
            // them.
            List<FrameSeg> frameSegs = new List<FrameSeg>(64);

            // Grid intersections need the snap option, the GL grid snap display, and either
            // analysis off or diagram drawing off.
            if (Snap.GridIntersections == 1 && IsGridSnapDisplayOn() && (Myglobals.IfAnalysis == 0 || Myglobals.DrawDiagram == 0))
            {
                // While the story explorer slice is active and the camera pitch test passes, only
                // 3D grid points within 0.01 of that story's Z are offered. Otherwise points on
                // every level compete.
                bool preferStorySliceZ = PreferSelectedStoryGridSnap(out double storySliceZ);
                double gridZTol = 0.01;
                for (int i = 1; i <= GridPoint.Number3d; i++)
                {
                    StructuralGridPoint joint = GridStoreAccess.EnsureGridPoint(i);
                    if (preferStorySliceZ && Math.Abs(joint.ZReal - storySliceZ) > gridZTol)
                        continue;

                    // A point whose plan position is not on a visible grid line (tolerance 0.02)
                    // is skipped, so hidden grid lines contribute no intersections.
                    if (!IsWorldXyOnVisibleGridLine(joint.XReal, joint.YReal))
                        continue;
                    
                    OfferPoint(collector, joint.XReal, joint.YReal, joint.ZReal, SnapKind.Grid, "GridIntersections", i, surroundPt);
                }
            }

            // With a draw plane applied, the plane's own grid intersections arrive as flat x, y, z
            // triples. A failure while collecting them empties the list, so no partial set is
            // offered.
            if (_drawPlaneActive && Snap.GridIntersections == 1 && IsGridSnapDisplayOn() && (Myglobals.IfAnalysis == 0 || Myglobals.DrawDiagram == 0))
            {
                List<double> planeGridPts = new List<double>(96);
                try
                {
                    GlCubeFaceDrawPlane.CollectGridIntersectionPoints(_drawPlane, planeGridPts);
                }
                catch
                {
                    planeGridPts.Clear();
                }

                // The condition gi + 2 < Count keeps all three reads inside the list, so a
                // trailing incomplete triple is ignored. Entity 0 marks these points as not tied
                // to a stored grid point.
                for (int gi = 0; gi + 2 < planeGridPts.Count; gi += 3)
                {
                    OfferPoint(collector, planeGridPts[gi], planeGridPts[gi + 1], planeGridPts[gi + 2],
                        SnapKind.Grid, "GridIntersections", 0, surroundPt);
                }
            }

            bool offerEnds = Snap.LineEndsandMidpoints == 1;

            // Grid line segments are collected only while a slice plane filter or a draw plane is
            // in effect. They are added to frameSegs, so they take part in the intersection and
            // nearest snaps.
            if (IsGridSnapDisplayOn() && (GlExplorerSectionNav.ShouldFilterForSlicePlane || _drawPlaneActive))
            {
                CollectVisibleGridLineSegments(frameSegs, capturePixels, collector);
            }

            // Joints with a non-zero visibility flag are skipped. The rest are offered as joint
            // candidates with the normal capture radius.
            if (Snap.Joints == 1)
            {
                int n = StructuralModelAnalysisBridge.GetJointCount();
                for (int j = 1; j <= n; j++)
                {
                    if (StructuralModelAnalysisBridge.GetVisible(j) != 0)
                        continue;
                    OfferPoint(collector, StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j),
                        SnapKind.Joint, "Joints", j, capturePixels);
                }
            }

            // Segments are needed for nearest-on-line and intersection snaps even when endpoint
            // snapping is off. In that case the else branch below fills frameSegs without offering
            // any endpoints.
            bool needFrameSegs = Snap.LinesandFrames == 1 || Snap.Intersections == 1;

            // Endpoint mode offers both ends and the midpoint of each OSNAP-eligible frame. It
            // also records each frame in frameSegs itself, so CollectFrameSegments is not called
            // in this branch.
            if (offerEnds)
            {
                int fc = StructuralModelAnalysisBridge.GetFrameCount();
                for (int g = 1; g <= fc; g++)
                {
                    if (!GlVisibility.IsFrameOsnapEligible(g))
                        continue;

                    int ni = StructuralModelAnalysisBridge.GetFrameFirstJoint(g);
                    int nj = StructuralModelAnalysisBridge.GetFrameSecondJoint(g);

                    double X1 = StructuralModelAnalysisBridge.GetX(ni);
                    double Y1 = StructuralModelAnalysisBridge.GetY(ni);
                    double Z1 = StructuralModelAnalysisBridge.GetZ(ni);
                    double X2 = StructuralModelAnalysisBridge.GetX(nj);
                    double Y2 = StructuralModelAnalysisBridge.GetY(nj);
                    double Z2 = StructuralModelAnalysisBridge.GetZ(nj);

                    OfferPoint(collector, X1, Y1, Z1, SnapKind.EndPoint, "EndPoints", g, capturePixels);
                    OfferPoint(collector, X2, Y2, Z2, SnapKind.EndPoint, "EndPoints", g, capturePixels);
                    OfferMidpoint(collector, X1, Y1, Z1, X2, Y2, Z2, g, capturePixels);

                    float s1x, s1y, s2x, s2y;
                    // A frame becomes a segment only when both end projections succeed. Its
                    // endpoints may still have been offered above, because OfferPoint projects
                    // each point on its own.
                    if (GlPick.TryProjectDraderexToClient(X1, Y1, Z1, out s1x, out s1y) && GlPick.TryProjectDraderexToClient(X2, Y2, Z2, out s2x, out s2y))
                        frameSegs.Add(new FrameSeg { Entity = g, X1 = X1, Y1 = Y1, Z1 = Z1, X2 = X2, Y2 = Y2, Z2 = Z2, S1x = s1x, S1y = s1y, S2x = s2x, S2y = s2y });
                }

                // Arch walls are built as 3D shell triangles, not frames. Offer their corners as endpoints.
                if (Myglobals.NotInVeiwAW == 0)
                {
                    // Each eligible wall offers its stored corner points, indexed from 1 to
                    // PointNumbers, as endpoints. A wall that cannot be fetched, or that comes
                    // back null, is skipped.
                    for (int wi = 1; wi <= ShellArch.Number; wi++)
                    {
                        if (!GlVisibility.IsArchWallOsnapEligible(wi))
                            continue;
                        
                        StructuralShellArchElement ar;
                        if (!ShellArchStoreAccess.TryGetShellArch(wi, out ar) || ar == null)
                            continue;

                        for (int pp = 1; pp <= ar.PointNumbers; pp++)
                        {
                            OfferPoint(collector, ar.PointXReal[pp], ar.PointYReal[pp], ar.PointZReal[pp], SnapKind.EndPoint, "EndPoints", wi, capturePixels);
                        }
                    }
                }

                // Points of the polygon being drawn are offered as endpoints only in this endpoint
                // branch.
                CollectInProgressPolygonEndPoints(collector, capturePixels);
            }
            else if (needFrameSegs)
            {
                CollectFrameSegments(frameSegs);
            }

            if (Snap.Intersections == 1 && frameSegs.Count >= 2)
            {
                // Only segments whose screen distance from the cursor is within nearR are paired.
                // The pairwise test therefore grows with the number of nearby segments, not with
                // the size of the model.
                double nearR = Math.Max(capturePixels, nearCap);
                List<int> cand = QueryNearbySegmentIndices(mouseX, mouseY, frameSegs, nearR);
                // Each unordered pair is tested once, because b starts after a. Pairs with the
                // same Entity value are skipped. Grid lines and vertical grid segments carry
                // values offset by 200000 and 300000, so they never share a value with a frame of
                // the same number.
                for (int a = 0; a < cand.Count; a++)
                {
                    FrameSeg sa = frameSegs[cand[a]];
                    for (int b = a + 1; b < cand.Count; b++)
                    {
                        FrameSeg sb = frameSegs[cand[b]];

                        // Only intersections between different entities
                        if (sa.Entity != sb.Entity) {
                            // A pair counts only when the segments come within 0.05 world units of
                            // each other. The reported point is the midpoint of their closest
                            // points, and it carries the first segment's entity.
                            if (TryIntersectWorldSegments(sa.X1, sa.Y1, sa.Z1, sa.X2, sa.Y2, sa.Z2, sb.X1, sb.Y1, sb.Z1, sb.X2, sb.Y2, sb.Z2, out double ix, out double iy, out double iz))
                                OfferPoint(collector, ix, iy, iz, SnapKind.Intersection, "Intersections", sa.Entity, capturePixels);
                        }
                    }
                }
            }

            if (Snap.LinesandFrames == 1)
            {
                // Each collected segment, including grid segments, offers the point on it that
                // lies under the cursor on screen, using nearCap.
                for (int i = 0; i < frameSegs.Count; i++)
                    OfferSegmentNearest(collector, mouseX, mouseY, nearCap, frameSegs[i]);
            }

            // Stair guides offer their own points and append their segments to frameSegs. This
            // runs after the intersection pass, so stair segments are never paired for
            // intersections, but the xy-line crossings step still sees them.
            if (GlVisibility.Stairs)
                CollectStairGuideSegments(collector, frameSegs, mouseX, mouseY, capturePixels, nearCap);

            // Crossings with the vertical xy-line are checked on every segment collected so far,
            // with no screen proximity test before the offer.
            if (_xyLineFilterActive)
                OfferXyLineCrossings(collector, frameSegs, capturePixels);

            if (collector.HasHit)
            {
                // Any collected candidate wins over the work-plane and ortho paths. EntityIndex
                // comes from the candidate; the paths below leave it at 0.
                SnapHit h2 = collector.Best;
                result.Hit = true;
                result.X = h2.WorldX;
                result.Y = h2.WorldY;
                result.Z = h2.WorldZ;

                result.LegacyType = h2.LegacyType;
                result.EntityIndex = h2.EntityIndex;
                result.ScreenX = (float)h2.ScreenX;
                result.ScreenY = (float)h2.ScreenY;
                return true;
            }

            // With no candidate found, a work-plane ray pick follows. An active plane filter is
            // tried alone, and a miss falls through to ortho. Without a plane filter, the
            // elevation cut plane is tried first, then the nearest story plane in stair or railing
            // draw mode, or else the selected story's Z.
            if (Snap.WorkPlane == 1)
            {
                if (_planeFilterActive)
                {
                    if (GlPick.TryRayHitDraderexPlane(mouseX, mouseY, viewW, viewH, _planePx, _planePy, _planePz, _planeNx, _planeNy, _planeNz, out double hx, out double hy, out double hz))
                    {
                        result.Hit = true;
                        result.X = hx;
                        result.Y = hy;
                        result.Z = hz;
                        result.LegacyType = "WorkPlane";
                        GlPick.TryProjectDraderexToClient(hx, hy, hz, out result.ScreenX, out result.ScreenY);
                        return true;
                    }
                }
                else
                {
                    if (GlExplorerSectionNav.TryRayHitElevationCutPlane(mouseX, mouseY, viewW, viewH, out var ex, out var ey, out var ez))
                    {
                        result.Hit = true;
                        result.X = ex;
                        result.Y = ey;
                        result.Z = ez;
                        result.LegacyType = "WorkPlane";
                        GlPick.TryProjectDraderexToClient(ex, ey, ez, out result.ScreenX, out result.ScreenY);
                        return true;
                    }

                    bool planeHit;
                    double sx, sy, sz;
                    if (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode)
                    {
                        planeHit = GlPick.TryRayHitNearestStoryZPlane(mouseX, mouseY, viewW, viewH, out sx, out sy, out sz);
                    }
                    else
                    {
                        // StoryZ falls back to 0 when the selected story cannot be read, so the
                        // ray is then tested against Z = 0.
                        sz = StoryZ();
                        planeHit = GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, sz, out sx, out sy);
                    }

                    if (planeHit)
                    {
                        result.Hit = true;
                        result.X = sx;
                        result.Y = sy;
                        result.Z = sz;
                        result.LegacyType = "WorkPlane";
                        GlPick.TryProjectDraderexToClient(sx, sy, sz, out result.ScreenX, out result.ScreenY);
                        return true;
                    }
                }
            }

            // Ortho/parallel: cardinal lines from the anchor while the second click is pending
            if (allowOrthoAssist && Snap.Prallels == 1 && Myglobals.drowclick == 1 && Myglobals.LineMove3dVisible == 1
                && TryOrthoSnap(mouseX, mouseY, startX, startY, startZ, capturePixels, out result))
            {
                // An ortho point that is off the active plane or the xy-line, or that the
                // elevation or story filter rejects, is discarded. Result is reset so the false
                // return carries no partial data.
                if (PassesPlaneFilter(result.X, result.Y, result.Z))
                    return true;
                result = default(Result);
            }

            return false;
        }

        /// <summary>
        /// Clamps all subsequent OSnap results to the given world plane.
        /// Normal (nx, ny, nz) need not be unit length.
        /// </summary>
        public static void SetPlaneFilter(double px, double py, double pz, double nx, double ny, double nz, double tol = 0.02)
        {
            // A normal shorter than 1e-12 cannot define a plane, so the filter is cleared instead;
            // that clear also drops the draw plane flag. Example: a normal of (0, 0, 2) is stored
            // as (0, 0, 1), and a point 0.015 above the plane then passes the default 0.02
            // tolerance.
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (nl < 1e-12)
            {
                ClearPlaneFilter();
                return;
            }

            _planeFilterActive = true;
            _planePx = px;
            _planePy = py;
            _planePz = pz;
            _planeNx = nx / nl;
            _planeNy = ny / nl;
            _planeNz = nz / nl;
            // A tolerance of zero or less falls back to 0.02.
            _planeTol = tol > 0.0 ? tol : 0.02;
        }

        public static void ClearPlaneFilter()
        {
            // This also ends the draw plane, so OnDrawPlane accepts every point and the plane's
            // grid points stop being offered. The xy-line filter and the polar lock are left
            // unchanged.
            _planeFilterActive = false;
            _drawPlaneActive = false;
        }

        /// <summary>
        /// Applies the active <see cref="GlCubeFaceDrawPlane.DrawPlane"/> as plane filter and draw plane.
        /// </summary>
        public static bool TryApplyActiveDrawWorkPlane()
        {
            // The draw plane flag is dropped first, so any failed return leaves no draw plane
            // active. NoteAppliedPlane reports the outcome on every path.
            _drawPlaneActive = false;
            if (!GlCubeFaceDrawPlane.TryGetActivePlane(out var p))
            {
                GlCubeFaceDrawPlane.NoteAppliedPlane(false, p);
                return false;
            }
            SetPlaneFilter(p.Px, p.Py, p.Pz, p.Nx, p.Ny, p.Nz, p.Tolerance);
            // SetPlaneFilter clears the filter when the normal is near zero; checking the flag
            // here catches that case.
            if (!_planeFilterActive)
            {
                GlCubeFaceDrawPlane.NoteAppliedPlane(false, p);
                return false;
            }

            _drawPlane = p;
            _drawPlaneActive = true;
            GlCubeFaceDrawPlane.NoteAppliedPlane(true, p);
            return true;
        }

        /// <summary>
        /// Plane-local ortho after <see cref="TryApplyActiveDrawWorkPlane"/> for a vertical draw plane; otherwise polar ortho.
        /// </summary>
        public static bool TryApplyDrawOrthoAssist(double startX, double startY, double startZ, ref Result result)
        {
            // For a vertical plane the polar axis is reset first, so HasPolarOrthoAssist is false
            // and DrawPolarOrthoGuide draws nothing while the plane-local ortho is in use.
            if (GlCubeFaceDrawPlane.TryGetLastAppliedPlane(out var plane) && plane.IsVertical)
            {
                _polarOrthoAxis = PolarOrthoNone;
                int parallels = 0;
                // If reading the parallels setting throws, the setting counts as off.
                try { parallels = Snap.Prallels; } catch { }
                // Plane ortho applies only to a hit, with parallels on, while drowclick is 1. In
                // any other case the plane ortho state is cleared and result is left unchanged.
                if (!(result.Hit && parallels == 1) || Myglobals.drowclick != 1)
                {
                    GlCubeFaceDrawPlane.ClearPlaneOrtho();
                    return false;
                }
                // Copies of the coordinates are adjusted, so result keeps its original position
                // when TryApplyPlaneOrtho fails.
                double ox = result.X, oy = result.Y, oz = result.Z;
                if (!GlCubeFaceDrawPlane.TryApplyPlaneOrtho(plane, startX, startY, startZ, ref ox, ref oy, ref oz))
                    return false;
                result.X = ox;
                result.Y = oy;
                result.Z = oz;
                result.LegacyType = "Prallels";
                GlPick.TryProjectDraderexToClient(ox, oy, oz, out result.ScreenX, out result.ScreenY);
                return true;
            }

            // With no applied plane, or a plane that is not vertical, the plane ortho state is
            // cleared and the plan-axis polar lock decides.
            GlCubeFaceDrawPlane.ClearPlaneOrtho();
            return TryApplyPolarOrthoAssist(startX, startY, startZ, ref result, false);
        }

        private static bool OnDrawPlane(double wx, double wy, double wz)
        {
            // Without a draw plane every point counts as on it. With one, the point must be within
            // _planeTol of the plane along its unit normal.
            if (!_drawPlaneActive)
                return true;
            double s = _planeNx * (wx - _planePx) + _planeNy * (wy - _planePy) + _planeNz * (wz - _planePz);
            return Math.Abs(s) <= _planeTol;
        }

        /// <summary>
        /// Only OSnap points on a vertical line through (X0, Y0) along direction d (world plan);
        /// approximate height-line filter (same idea as <see cref="SetPlaneFilter"/> for cut planes).
        /// </summary>
        public static void SetXyLineFilter(double x0, double y0, double dx, double dy, double tol = 0.05)
        {
            // The direction is normalised, so the cross product in PassesXyLineFilter is a
            // distance in world units. For example, (3, 4) is stored as (0.6, 0.8). A zero
            // direction clears the filter. A tolerance of zero or less falls back to 0.05.
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-12)
            {
                ClearXyLineFilter();
                return;
            }
            _xyLineFilterActive = true;
            _xyLineX0 = x0;
            _xyLineY0 = y0;
            _xyLineUx = dx / len;
            _xyLineUy = dy / len;
            _xyLineTol = tol > 0.0 ? tol : 0.05;
        }

        public static void ClearXyLineFilter()
        {
            // Only the flag is cleared. The stored line values stay but are ignored until
            // SetXyLineFilter runs again.
            _xyLineFilterActive = false;
        }

        /// <summary>True while a vertical xy-line filter is set.</summary>
        public static bool HasXyLineFilter => _xyLineFilterActive;

        /// <summary>
        /// Locks the snapped point to the X or Y axis through the start point when the drawing angle is near a cardinal direction.
        /// The previously locked axis keeps a wider tolerance and wins when both axes qualify.
        /// </summary>
        public static bool TryApplyPolarOrthoAssist(double startX, double startY, double startZ, ref Result result,
            bool allowWithoutMidDraw = false)
        {
            // The previous axis is saved and the lock is cleared at once. Every early return below
            // therefore leaves HasPolarOrthoAssist false and no guide drawn.
            int axisBeforeStart = _polarOrthoAxis;
            _polarOrthoAxis = PolarOrthoNone;

            if (!result.Hit) return false;

            int parallels = 0;
            // If reading the parallels setting throws, the setting counts as off.
            try { parallels = Snap.Prallels; } catch { }
            if (parallels != 1) return false;
            // allowWithoutMidDraw lets a caller lock an axis while drowclick is not 1.
            if (Myglobals.drowclick != 1 && !allowWithoutMidDraw) return false;

            // The anchor is recorded before the angle test; DrawPolarOrthoGuide reads it only when
            // an axis ends up locked.
            _polarOrthoOx = startX;
            _polarOrthoOy = startY;
            _polarOrthoOz = startZ;

            double dx = result.X - startX, dy = result.Y - startY;
            // A cursor at the start point in plan gives no direction, so no axis is locked.
            if (Math.Abs(dx) < 1e-9 && Math.Abs(dy) < 1e-9) return false;

            // The angle is compared in degrees: 0, 180 and 360 count as the X axis, and 90 and 270
            // as the Y axis.
            double ang = AmsDraw.Angulo(startX, startY, result.X, result.Y);

            // The axis locked on the previous call gets 1.5 degrees instead of 1.0. Example: with
            // X locked before and an angle of 181.2, the difference of 1.2 is under 1.5, so X
            // stays locked. On a fresh call the difference would have to be under 1.0.
            double tolX = axisBeforeStart == PolarOrthoAlongX ? OrthoAngleLeaveDeg : OrthoAngleTolDeg;
            double tolY = axisBeforeStart == PolarOrthoAlongY ? OrthoAngleLeaveDeg : OrthoAngleTolDeg;
            bool nearY = PolarAngleNear(ang, 90.0, tolY) || PolarAngleNear(ang, 270.0, tolY);
            bool nearX = PolarAngleNear(ang, 0.0, tolX) || PolarAngleNear(ang, 180.0, tolX) || PolarAngleNear(ang, 360.0, tolX);

            if (!nearX && !nearY) return false;

            if (nearX && nearY)
            {
                if (axisBeforeStart == PolarOrthoAlongY) nearX = false;
                else nearY = false;
            }

            // Along the locked axis the point keeps the cursor's coordinate. The other plan
            // coordinate and Z are taken from the start point, so the point stays at start height.
            if (nearX)
            {
                result.Y = startY;
                result.Z = startZ;
                _polarOrthoAxis = PolarOrthoAlongX;
            }
            else
            {
                result.X = startX;
                result.Z = startZ;
                _polarOrthoAxis = PolarOrthoAlongY;
            }

            result.LegacyType = "Prallels";

            // The screen position is recomputed from the adjusted point, so the marker shows the
            // locked position.
            GlPick.TryProjectDraderexToClient(result.X, result.Y, result.Z, out result.ScreenX, out result.ScreenY);
            return true;
        }

        public static void ClearPolarOrthoAssist()
        {
            _polarOrthoAxis = PolarOrthoNone;
            GlCubeFaceDrawPlane.ClearPlaneOrtho();
        }

        public static bool HasPolarOrthoAssist => _polarOrthoAxis != PolarOrthoNone;

        /// <summary>Draws a guide line through the polar anchor along the locked axis (red for X, green for Y).</summary>
        public static void DrawPolarOrthoGuide()
        {
            if (_polarOrthoAxis == PolarOrthoNone) return;

            // The length of each half of the line scales with the camera eye offset. Example: an
            // offset sum of 100 gives 800, which is raised to 1000, and a sum of 200 gives 1600.
            // If reading the camera throws, the length stays 1000.
            float ext = 1000f;
            try
            {
                float scene = Math.Abs(Camara.eyex) + Math.Abs(Camara.eyey) + Math.Abs(Camara.eyez);
                if (scene > 20f) ext = Math.Max(1000f, scene * 8f);
            }
            catch { }

            double ax, ay, bx, by;

            if (_polarOrthoAxis == PolarOrthoAlongX)
            {
                ax = _polarOrthoOx - ext;
                ay = _polarOrthoOy;
                bx = _polarOrthoOx + ext;
                by = _polarOrthoOy;
                // The X lock draws in red and the Y lock in green, both slightly transparent.
                Tao.OpenGl.Gl.glColor4f(0.90f, 0.18f, 0.14f, 0.92f);
            }
            else
            {
                ax = _polarOrthoOx;
                ay = _polarOrthoOy - ext;
                bx = _polarOrthoOx;
                by = _polarOrthoOy + ext;
                Tao.OpenGl.Gl.glColor4f(0.16f, 0.70f, 0.28f, 0.92f);
            }

            // The attribute groups changed below are saved and restored, so depth, blend, lighting
            // and line state return to their earlier values afterwards. Depth test and depth
            // writes are off, so the guide is drawn over the model.
            Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_CURRENT_BIT | Tao.OpenGl.Gl.GL_LINE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT
                | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDepthMask(Tao.OpenGl.Gl.GL_FALSE);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LINE_STIPPLE);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LINE_SMOOTH);
            Tao.OpenGl.Gl.glHint(Tao.OpenGl.Gl.GL_LINE_SMOOTH_HINT, Tao.OpenGl.Gl.GL_NICEST);
            Tao.OpenGl.Gl.glLineWidth(1.0f);

            // World coordinates go to GL as (X, Z, -Y): height becomes the GL y value and plan Y
            // is negated into the GL z value.
            float wz = (float)_polarOrthoOz;
            // Line strip through the anchor along the locked axis
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINE_STRIP);
            // The line is drawn as 33 evenly spaced vertices from one end to the other.
            for (int i = 0; i <= 32; i++)
            {
                double t = i / 32.0;
                float sx = (float)(ax + t * (bx - ax));
                float sy = (float)(ay + t * (by - ay));
                Tao.OpenGl.Gl.glVertex3f(sx, wz, -sy);
            }
            Tao.OpenGl.Gl.glEnd();

            Tao.OpenGl.Gl.glDepthMask(Tao.OpenGl.Gl.GL_TRUE);
            Tao.OpenGl.Gl.glPopAttrib();
        }

        private static bool PolarAngleNear(double angDeg, double targetDeg, double tolDeg)
        {
            // The difference wraps around the circle. Example: an angle of 359.5 against a target
            // of 0 gives 359.5, which becomes 0.5, and that is inside a 1 degree tolerance.
            double d = Math.Abs(angDeg - targetDeg);
            if (d > 180.0) d = 360.0 - d;
            return d < tolDeg;
        }

        public static bool TryApplyElevationDrawWorkPlane()
        {
            // The plane comes from the elevation cut plane definition, with a tighter 0.01
            // tolerance. Unlike TryApplyActiveDrawWorkPlane, this does not set the draw plane
            // flag, so only the point filter changes.
            if (!GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out double px, out double py, out double pz,
                    out double nx, out double ny, out double nz))
                return false;
            SetPlaneFilter(px, py, pz, nx, ny, nz, 0.01);
            return true;
        }

        private static bool PassesPlaneFilter(double wx, double wy, double wz)
        {
            // A point must pass every active filter in turn: the plane filter, then the xy-line
            // filter, then the elevation and story checks.
            if (_planeFilterActive)
            {
                double s = _planeNx * (wx - _planePx) + _planeNy * (wy - _planePy) + _planeNz * (wz - _planePz);
                if (Math.Abs(s) > _planeTol) return false;
            }
            if (!PassesXyLineFilter(wx, wy)) return false;
            return PassesElevationOsnapFilter(wx, wy, wz);
        }

        private static bool PassesXyLineFilter(double wx, double wy)
        {
            if (!_xyLineFilterActive)
                return true;
            // The value is the point's perpendicular plan distance from the line. Example: for a
            // line through (0, 0) along (1, 0), the point (3, 0.04) gives |3·0 − 0.04·1| = 0.04,
            // which is within the default 0.05.
            double ex = wx - _xyLineX0;
            double ey = wy - _xyLineY0;
            double along = Math.Abs(ex * _xyLineUy - ey * _xyLineUx);
            return along <= _xyLineTol;
        }

        private static bool PassesElevationOsnapFilter(double wx, double wy, double wz)
        {
            // While the explorer elevation filter is on, points off that elevation plane are
            // rejected.
            if (GlExplorerSectionNav.ShouldFilterForElevationPlane
                && !GlExplorerSectionNav.PointOnExplorerElevationPlane(wx, wy, wz))
                return false;
            // In stair or railing draw mode, points at any story pass. Otherwise the story plane
            // filter decides.
            if (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode)
                return true;
            return GlExplorerSectionNav.PassesStoryPlanePointFilter(wx, wy, wz);
        }

        /// <summary>
        /// Visible grid lines on every level, and vertical grid-point segments between levels, as snap segments.
        /// </summary>
        private static void CollectVisibleGridLineSegments(
            List<FrameSeg> frameSegs,
            double pointCap,
            SnapClosestCollector collector)
        {
            if (!IsGridSnapDisplayOn())
                return;

            // When there are no levels or no level values, a single level at Z 0 is used.
            int levs = DROWcls.AllLevels;
            double[] zLv = DROWcls.levelValue;
            if (levs < 1 || zLv == null) { levs = 1; zLv = new double[2]; }

            // Grid lines along X, along Y and in the XY group are numbered in one sequence from 1
            // to the sum of their counts.
            int nLines = GridLine.OnX + GridLine.OnY + GridLine.OnXY;

            bool offerVertexSnaps = Snap.LineEndsandMidpoints == 1;

            for (int level = 1; level <= levs; level++)
            {
                // Level values are read by 1-based level number. A level past the end of the array
                // gets Z 0.
                double zLev = (level >= 0 && level < zLv.Length) ? zLv[level] : 0.0;

                for (int i = 1; i <= nLines; i++)
                {
                    StructuralGridLine gl;
                    try
                    {
                        // A grid line index that cannot be fetched is skipped, and the loop goes
                        // on with the next one.
                        gl = GridStoreAccess.EnsureGridLine(i);
                    }
                    catch
                    {
                        continue; // beyond array or stale bounds
                    }
                    // A non-zero Visible flag hides the line.
                    if (gl == null || gl.Visible != 0) continue;

                    double x1 = gl.X1Real, y1 = gl.Y1Real, x2 = gl.X2Real, y2 = gl.Y2Real;
                    // A line shorter than 1e-8 in plan, compared as a squared length, is skipped.
                    if ((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) < 1e-16) continue;
                    // The segment must pass the elevation plane segment filter. When a draw plane
                    // is active, both of its ends must also lie on that plane.
                    if (!GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(x1, y1, zLev, x2, y2, zLev))
                        continue;

                    if (!OnDrawPlane(x1, y1, zLev) || !OnDrawPlane(x2, y2, zLev))
                        continue;

                    float s1x, s1y, s2x, s2y;
                    if (!GlPick.TryProjectDraderexToClient(x1, y1, zLev, out s1x, out s1y) ||
                        !GlPick.TryProjectDraderexToClient(x2, y2, zLev, out s2x, out s2y))
                        continue;

                    // The entity value is offset by 200000 so the line never shares a value with a
                    // frame. The endpoints below use the raw index i.
                    frameSegs.Add(new FrameSeg
                    {
                        Entity = i + 200000,
                        X1 = x1,
                        Y1 = y1,
                        Z1 = zLev,
                        X2 = x2,
                        Y2 = y2,
                        Z2 = zLev,
                        S1x = s1x,
                        S1y = s1y,
                        S2x = s2x,
                        S2y = s2y
                    });

                    if (offerVertexSnaps)
                    {
                        OfferPoint(collector, x1, y1, zLev, SnapKind.EndPoint, "EndPoints", i, pointCap);
                        OfferPoint(collector, x2, y2, zLev, SnapKind.EndPoint, "EndPoints", i, pointCap);
                        OfferMidpoint(collector, x1, y1, zLev, x2, y2, zLev, i, pointCap);
                    }
                }
            }

            // Vertical segments between levels are added only when there are at least two levels.
            // They run through each 2D grid point that lies on a visible grid line.
            if (levs >= 2 && GridPoint.Number2d > 0)
            {
                for (int pi = 1; pi <= GridPoint.Number2d; pi++)
                {
                    StructuralGridPoint gp;
                    try
                    {
                        gp = GridStoreAccess.EnsureGridPoint(pi);
                    }
                    catch
                    {
                        continue;
                    }
                    if (gp == null)
                        continue;
                    if (!IsWorldXyOnVisibleGridLine(gp.XReal, gp.YReal))
                        continue;
                    double x = gp.XReal, y = gp.YReal;
                    // For N levels each point adds up to N−1 segments, from level sp to sp+1. A
                    // missing upper value gives a zero-length segment at za.
                    for (int sp = 1; sp < levs; sp++)
                    {
                        double za = (sp < zLv.Length) ? zLv[sp] : 0.0;
                        double zb = (sp + 1 < zLv.Length) ? zLv[sp + 1] : za;
                        if (!GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(x, y, za, x, y, zb))
                            continue;
                        if (!OnDrawPlane(x, y, za) || !OnDrawPlane(x, y, zb))
                            continue;

                        float s1x, s1y, s2x, s2y;
                        if (!GlPick.TryProjectDraderexToClient(x, y, za, out s1x, out s1y) ||
                            !GlPick.TryProjectDraderexToClient(x, y, zb, out s2x, out s2y))
                            continue;

                        // The entity value is offset by 300000 so it stays apart from frames and
                        // from the grid lines above.
                        frameSegs.Add(new FrameSeg
                        {
                            Entity = pi + 300000,
                            X1 = x,
                            Y1 = y,
                            Z1 = za,
                            X2 = x,
                            Y2 = y,
                            Z2 = zb,
                            S1x = s1x,
                            S1y = s1y,
                            S2x = s2x,
                            S2y = s2y
                        });

                        if (offerVertexSnaps)
                        {
                            OfferPoint(collector, x, y, za, SnapKind.EndPoint, "EndPoints", pi, pointCap);
                            OfferPoint(collector, x, y, zb, SnapKind.EndPoint, "EndPoints", pi, pointCap);
                        }
                    }
                }
            }
        }

        private static bool IsGridSnapDisplayOn()
        {
            return GlAxesAndGrid.IsGlGridSnapEnabled;
        }

        /// <summary>
        /// World XY on a visible grid line.
        /// </summary>
        private static bool IsWorldXyOnVisibleGridLine(double x, double y)
        {
            // A plan point counts as on a visible grid line within 0.02 world units.
            return GlAxesAndGrid.IsWorldXyOnVisibleGridLine(x, y, 0.02);
        }

        /// <summary>
        /// Free pick ray hit on the active plane filter, elevation cut plane, nearest story plane (stair/railing draw) or selected story.
        /// </summary>
        public static bool TryFreePick(int mouseX, int mouseY, int viewW, int viewH, out Result result)
        {
            // Unlike TryResolve, there is no candidate snapping here. An active plane filter that
            // the ray misses ends the pick with false, without falling back to the story planes.
            result = default(Result);
            if (viewW < 2 || viewH < 2)
                return false;

            if (_planeFilterActive)
            {
                if (!GlPick.TryRayHitDraderexPlane(mouseX, mouseY, viewW, viewH, _planePx, _planePy, _planePz, _planeNx, _planeNy, _planeNz, out double hx, out double hy, out double hz))
                    return false;
                result.Hit = true;
                result.X = hx;
                result.Y = hy;
                result.Z = hz;
                result.LegacyType = "WorkPlane";
                GlPick.TryProjectDraderexToClient(hx, hy, hz, out result.ScreenX, out result.ScreenY);
                return true;
            }

            if (GlExplorerSectionNav.TryRayHitElevationCutPlane(mouseX, mouseY, viewW, viewH, out var ex, out var ey, out var ez))
            {
                result.Hit = true;
                result.X = ex;
                result.Y = ey;
                result.Z = ez;
                result.LegacyType = "WorkPlane";
                GlPick.TryProjectDraderexToClient(ex, ey, ez, out result.ScreenX, out result.ScreenY);
                return true;
            }

            if (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode)
            {
                if (GlPick.TryRayHitNearestStoryZPlane(mouseX, mouseY, viewW, viewH, out var sx, out var sy, out var sz))
                {
                    result.Hit = true;
                    result.X = sx;
                    result.Y = sy;
                    result.Z = sz;
                    result.LegacyType = "WorkPlane";
                    GlPick.TryProjectDraderexToClient(sx, sy, sz, out result.ScreenX, out result.ScreenY);
                    return true;
                }
            }

            // The final fallback uses the selected story's Z, or 0 when it cannot be read.
            double z = StoryZ();
            if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, z, out double hx2, out double hy2))
                return false;
            result.Hit = true;
            result.X = hx2;
            result.Y = hy2;
            result.Z = z;
            result.LegacyType = "WorkPlane";
            GlPick.TryProjectDraderexToClient(hx2, hy2, z, out result.ScreenX, out result.ScreenY);
            return true;
        }

        private static void CollectFrameSegments(List<FrameSeg> frameSegs)
        {
            // Uses the same eligibility and projection rules as the endpoint branch of TryResolve,
            // but offers no points. Frames whose ends do not both project are left out.
            int fc = StructuralModelAnalysisBridge.GetFrameCount();
            for (int g = 1; g <= fc; g++)
            {
                if (!GlVisibility.IsFrameOsnapEligible(g))
                    continue;

                int ni = StructuralModelAnalysisBridge.GetFrameFirstJoint(g);
                int nj = StructuralModelAnalysisBridge.GetFrameSecondJoint(g);

                double X1 = StructuralModelAnalysisBridge.GetX(ni);
                double Y1 = StructuralModelAnalysisBridge.GetY(ni);
                double Z1 = StructuralModelAnalysisBridge.GetZ(ni);
                double X2 = StructuralModelAnalysisBridge.GetX(nj);
                double Y2 = StructuralModelAnalysisBridge.GetY(nj);
                double Z2 = StructuralModelAnalysisBridge.GetZ(nj);

                float s1x, s1y, s2x, s2y;
                if (!GlPick.TryProjectDraderexToClient(X1, Y1, Z1, out s1x, out s1y) ||
                    !GlPick.TryProjectDraderexToClient(X2, Y2, Z2, out s2x, out s2y))
                    continue;

                frameSegs.Add(new FrameSeg { Entity = g, X1 = X1, Y1 = Y1, Z1 = Z1, X2 = X2, Y2 = Y2, Z2 = Z2, S1x = s1x, S1y = s1y, S2x = s2x, S2y = s2y });
            }
        }

        private static void CollectStairGuideSegments(
            SnapClosestCollector collector,
            List<FrameSeg> frameSegs,
            int mouseX,
            int mouseY,
            double pointCap,
            double nearCap)
        {
            // With neither endpoint nor line snapping on, stairs contribute nothing.
            bool offerEnds = Snap.LineEndsandMidpoints == 1;
            bool offerNear = Snap.LinesandFrames == 1;
            if (!offerEnds && !offerNear) return;

            // The stair being edited through its path grip is skipped, so its own points are not
            // offered.
            int skipStair = GlStairPathGrip.EditingStairIndex;
            for (int n = 1; n <= Stair.Number; n++)
            {
                if (skipStair > 0 && n == skipStair) continue;
                if (!GlVisibility.IsStairOsnapEligible(n))
                    continue;
                if (!StairStoreAccess.TryGetStair(n, out StairElements st) || st == null)
                    continue;

                int np = st.PointNumbers;
                // A stair with fewer than two path points has no segments and is skipped.
                if (np < 2) continue;

                if (offerEnds)
                {
                    for (int p = 1; p <= np; p++)
                    {
                        OfferPoint(collector, st.PointXR[p], st.PointYR[p], st.PointZR[p], SnapKind.EndPoint, "EndPoints", n, pointCap);
                    }
                }

                // Segments between consecutive path points are sent to OfferStairGuideSegment only
                // when nearest snapping is on. Their endpoints have already been offered above.
                for (int p = 1; p < np; p++)
                {
                    if (offerNear)
                        OfferStairGuideSegment(
                            st.PointXR[p], st.PointYR[p], st.PointZR[p],
                            st.PointXR[p + 1], st.PointYR[p + 1], st.PointZR[p + 1],
                            n, collector, frameSegs, mouseX, mouseY, nearCap, offerEnds, pointCap, offerNear);

                    // Each path point has four corner points that form a closed loop. e2 wraps
                    // from 4 back to 1, giving the edges 1–2, 2–3, 3–4 and 4–1.
                    for (int e = 1; e <= 4; e++)
                    {
                        int e2 = (e == 4) ? 1 : e + 1;

                        OfferStairGuideSegment(
                            st.PointX3dsubR[p, e], st.PointY3dsubR[p, e], st.PointZ3dsubR[p, e],
                            st.PointX3dsubR[p, e2], st.PointY3dsubR[p, e2], st.PointZ3dsubR[p, e2],
                            n, collector, frameSegs, mouseX, mouseY, nearCap, offerEnds, pointCap, offerNear);
                    }
                }
            }
        }

        private static void OfferXyLineCrossings(SnapClosestCollector collector, List<FrameSeg> segs, double pointCap)
        {
            if (!_xyLineFilterActive || segs == null || segs.Count == 0)
                return;
            bool wantIx = Snap.Intersections == 1;
            bool wantMids = Snap.LinesandFrames == 1;
            if (!wantIx && !wantMids)
                return;

            // With intersections on, crossings are offered as intersections. With only line
            // snapping on, they are offered as the midpoint kind under the LinesandFrames name.
            SnapKind seedKind = wantIx ? SnapKind.Intersection : SnapKind.Midpoint;
            string seedLeg = wantIx ? "Intersections" : "LinesandFrames";

            for (int i = 0; i < segs.Count; i++)
            {
                FrameSeg s = segs[i];
                if (!TryIntersectSegmentWithXyLine(s.X1, s.Y1, s.Z1, s.X2, s.Y2, s.Z2,
                        out double ix, out double iy, out double iz))
                    continue;
                OfferPoint(collector, ix, iy, iz, seedKind, seedLeg, s.Entity, pointCap);
            }
        }

        /// <summary>Point where the segment p1→p2 (param t in [-0.02, 1.02]) crosses the vertical xy-line.</summary>
        private static bool TryIntersectSegmentWithXyLine(
            double x1, double y1, double z1, double x2, double y2, double z2,
            out double ix, out double iy, out double iz)
        {
            // cross is the plan cross product of the segment direction with the line's unit
            // direction. A value near zero means the segment runs parallel to the line in plan.
            ix = iy = iz = 0;
            double vx = x2 - x1, vy = y2 - y1, vz = z2 - z1;
            double cross = vx * _xyLineUy - vy * _xyLineUx;
            if (Math.Abs(cross) < 1e-12)
                return false;
            double px = x1 - _xyLineX0, py = y1 - _xyLineY0;
            // Example: a line through (0, 0) along (1, 0) and a segment from (0, −1, 0) to (0, 1,
            // 4) give cross = −2 and t = −(1)/−2 = 0.5, so the crossing is (0, 0, 2).
            double t = -(px * _xyLineUy - py * _xyLineUx) / cross;
            // A t slightly outside [0, 1], up to 0.02 of the segment length, is still accepted.
            // Crossings at an end therefore survive small rounding errors.
            if (t < -0.02 || t > 1.02)
                return false;
            ix = x1 + t * vx;
            iy = y1 + t * vy;
            iz = z1 + t * vz;
            return true;
        }

        private static void OfferPoint(SnapClosestCollector collector,
            double wx, double wy, double wz,
            SnapKind kind, string legacy, int entity, double captureOverride)
        {
            // The point must pass all active filters and project to the screen before the
            // collector sees it at the projected position.
            if (!PassesPlaneFilter(wx, wy, wz)) return;
            float fx, fy;
            if (!GlPick.TryProjectDraderexToClient(wx, wy, wz, out fx, out fy)) return;

            collector.Offer(fx, fy, kind, legacy, wx, wy, wz, entity, captureOverride);
        }

        private static void OfferMidpoint(SnapClosestCollector collector,
            double x1, double y1, double z1, double x2, double y2, double z2,
            int entity, double captureOverride)
        {
            // The world midpoint is filtered, but the screen position offered is the average of
            // the two projected ends, not a projection of the midpoint itself.
            double wx = 0.5 * (x1 + x2), wy = 0.5 * (y1 + y2), wz = 0.5 * (z1 + z2);
            if (!PassesPlaneFilter(wx, wy, wz)) return;

            float a1x, a1y, a2x, a2y;
            if (!GlPick.TryProjectDraderexToClient(x1, y1, z1, out a1x, out a1y) ||
                !GlPick.TryProjectDraderexToClient(x2, y2, z2, out a2x, out a2y)) return;

            double fx = (a1x + a2x) * 0.5, fy = (a1y + a2y) * 0.5;

            collector.Offer(fx, fy, SnapKind.Midpoint, "LineEndsandMidpoints", wx, wy, wz, entity, captureOverride);
        }

        private static void OfferSegmentNearest(SnapClosestCollector collector, int mouseX, int mouseY,
            double nearCap, FrameSeg s)
        {
            // The cursor is projected onto the segment's screen image. The screen parameter t is
            // then reused to interpolate the world point between the segment's world ends.
            ProjectPointOnSegment2d(mouseX, mouseY, s.S1x, s.S1y, s.S2x, s.S2y, out float fx, out float fy, out double t);
            const double eps = 0.0;
            if (t < -eps || t > 1.0 + eps)
                return;

            double wx = s.X1 + t * (s.X2 - s.X1);
            double wy = s.Y1 + t * (s.Y2 - s.Y1);
            double wz = s.Z1 + t * (s.Z2 - s.Z1);
            if (!PassesPlaneFilter(wx, wy, wz)) return;

            collector.Offer(fx, fy, SnapKind.Nearest, "LinesandFrames", wx, wy, wz, s.Entity, nearCap);
        }

        private static List<int> QueryNearbySegmentIndices(int mx, int my, List<FrameSeg> segs, double radius)
        {
            List<int> list = new List<int>();
            // Squared screen distances are compared with the squared radius, so no square root is
            // needed per segment.
            double r2 = radius * radius;
            for (int i = 0; i < segs.Count; i++)
            {
                FrameSeg s = segs[i];
                double d = SnapMath.DistSqPointToSegment(mx, my, s.S1x, s.S1y, s.S2x, s.S2y);
                if (d <= r2) list.Add(i);
            }
            return list;
        }

        private static bool TryIntersectWorldSegments(double ax1, double ay1, double az1, double ax2, double ay2, double az2, double bx1, double by1, double bz1, double bx2, double by2, double bz2, out double ix, out double iy, out double iz)
        {
            ix = iy = iz = 0;
            // Closest points between two 3D segments. a and e are the squared lengths, and a
            // segment shorter than 1e-8 is rejected. S and T are the parameters along A and B.
            double dx1 = ax2 - ax1, dy1 = ay2 - ay1, dz1 = az2 - az1;
            double dx2 = bx2 - bx1, dy2 = by2 - by1, dz2 = bz2 - bz1;
            double a = dx1 * dx1 + dy1 * dy1 + dz1 * dz1;
            double e = dx2 * dx2 + dy2 * dy2 + dz2 * dz2;
            if (a < 1e-16 || e < 1e-16) return false;
            double rx = ax1 - bx1, ry = ay1 - by1, rz = az1 - bz1;
            double f = e, g = dx2 * rx + dy2 * ry + dz2 * rz;
            double c = dx1 * rx + dy1 * ry + dz1 * rz;
            double bd = dx1 * dx2 + dy1 * dy2 + dz1 * dz2;
            // Example: A from (0,0,0) to (2,0,0) and B from (1,−1,0) to (1,1,0) give a = e = 4, bd
            // = 0, c = −2, g = 2 and detS = 16. That yields S = 0.5 and T = 0.5, and both closest
            // points are (1, 0, 0).
            double detS = a * f - bd * bd, S, T;
            // A near-zero determinant means the segments are parallel. S is fixed at A's start,
            // and T is that point's clamped projection onto B.
            if (detS < 1e-12) { S = 0.0; T = (g < 0.0) ? 0.0 : ((g > f) ? 1.0 : g / f); }
            else { S = (bd * g - c * f) / detS; T = (a * g - bd * c) / detS; }
            if (S < 0.0) S = 0.0; else if (S > 1.0) S = 1.0;
            if (T < 0.0) T = 0.0; else if (T > 1.0) T = 1.0;

            // When S was clamped to an end, T is recomputed as the closest point on B to that end
            // of A, and the reverse when T was clamped. This keeps the pair consistent after
            // clamping.
            if (S <= 0.0 || S >= 1.0)
            {
                // S at an end: closest point on B to that end
                double px = ax1 + S * dx1, py = ay1 + S * dy1, pz = az1 + S * dz1;
                T = (dx2 * (px - bx1) + dy2 * (py - by1) + dz2 * (pz - bz1)) / f;
                if (T < 0.0) T = 0.0; else if (T > 1.0) T = 1.0;
            }
            else if (T <= 0.0 || T >= 1.0)
            {
                // T at an end: closest point on A to that end
                double qx = bx1 + T * dx2, qy = by1 + T * dy2, qz = bz1 + T * dz2;
                S = (dx1 * (qx - ax1) + dy1 * (qy - ay1) + dz1 * (qz - az1)) / a;
                if (S < 0.0) S = 0.0; else if (S > 1.0) S = 1.0;
            }

            double zPx = ax1 + S * dx1, zPy = ay1 + S * dy1, zPz = az1 + S * dz1;
            double zQx = bx1 + T * dx2, zQy = by1 + T * dy2, zQz = bz1 + T * dz2;
            // Segments that pass more than 0.05 world units apart do not intersect. Otherwise the
            // midpoint of the two closest points is returned.
            double gap = Math.Sqrt((zPx - zQx) * (zPx - zQx) + (zPy - zQy) * (zPy - zQy) + (zPz - zQz) * (zPz - zQz));
            if (gap > 0.05) return false;
            ix = (zPx + zQx) * 0.5; iy = (zPy + zQy) * 0.5; iz = (zPz + zQz) * 0.5;
            return true;
        }

        private static double StoryZ()
        {
            try
            {
                // The level value at the selected story index is used when it is inside the array.
                // Any failure or an out-of-range index gives 0.
                int sel = Myglobals.SelectedStory;
                double[] lv = DROWcls.levelValue;
                if (lv != null && sel >= 0 && sel < lv.Length)
                    return lv[sel];
            }
            catch { }
            return 0.0;
        }

        /// <summary>
        /// Pick Z on the explorer story slice, but only when the camera looks from above.
        /// </summary>
        private static bool PreferSelectedStoryGridSnap(out double storyZ)
        {
            // Returns false in stair or railing draw mode, when no story explorer slice is active,
            // or when its Z cannot be read. Otherwise the camera pitch decides.
            storyZ = 0;
            if (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode)
                return false;
            if (!GlExplorerSectionNav.IsStoryExplorerSliceActive)
                return false;
            if (!GlExplorerSectionNav.TryGetExplorerStoryZ(out storyZ))
                return false;
            return IsCameraLookingFromAbove();
        }

        private static bool IsCameraLookingFromAbove()
        {
            try
            {
                // A pitch of at most 40 degrees passes. If reading the camera throws, the test
                // counts as failed.
                GlViewCube.GetCamaraYawPitch(out var yawD, out var pitchD);
                return pitchD <= 40.0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Display name of a grid intersection: its 3D name, else the 2D grid name plus the story name.
        /// Entity <c>k</c> belongs to floor <c>(k - 1) / Number2d + 1</c>; grid index inside that floor is <c>(k - 1) % Number2d + 1</c>.
        /// </summary>
        public static string GetGridIntersectionDisplayName(int entityIndex)
        {
            // Indices below 1, grid points that cannot be fetched and null points all give an
            // empty name. A non-blank 3D name is returned trimmed before any 2D lookup.
            if (entityIndex < 1)
                return string.Empty;

            StructuralGridPoint gp;
            try
            {
                gp = GridStoreAccess.EnsureGridPoint(entityIndex);
            }
            catch
            {
                return string.Empty;
            }
            if (gp == null)
                return string.Empty;
            if (!string.IsNullOrWhiteSpace(gp.Name3d))
                return gp.Name3d.Trim();

            // Example: with Number2d = 12, entity 27 gives a grid index of (26 % 12) + 1 = 3 and a
            // floor of 26 / 12 + 1 = 3. The name of grid point 3 is used, falling back to this
            // point's own 2D name, together with the name of level 3.
            int n = GridPoint.Number2d;
            if (n > 0 && entityIndex <= GridPoint.Number3d)
            {
                int gridIdx = ((entityIndex - 1) % n) + 1;
                int floor = ((entityIndex - 1) / n) + 1;

                string gridName = string.Empty;
                try
                {
                    StructuralGridPoint g0 = GridStoreAccess.EnsureGridPoint(gridIdx);
                    if (g0 != null) gridName = g0.Name2d ?? string.Empty;
                }
                catch { }
                if (string.IsNullOrWhiteSpace(gridName))
                    gridName = gp.Name2d ?? string.Empty;

                string storyLabel = string.Empty;
                try
                {
                    if (DROWcls.levelName != null && floor >= 1 && floor < DROWcls.levelName.Length)
                        storyLabel = DROWcls.levelName[floor] ?? string.Empty;
                }
                catch { }

                // Both parts are joined with two spaces. If only one part is non-blank, that part
                // is returned. Indices past Number3d fall through to the plain 2D name.
                if (!string.IsNullOrWhiteSpace(gridName) && !string.IsNullOrWhiteSpace(storyLabel))
                    return (gridName + "  " + storyLabel).Trim();
                if (!string.IsNullOrWhiteSpace(gridName))
                    return gridName.Trim();
                if (!string.IsNullOrWhiteSpace(storyLabel))
                    return storyLabel.Trim();
            }

            return (gp.Name2d ?? string.Empty).Trim();
        }

        private static void ProjectPointOnSegment2d(double px, double py, double ax, double ay, double bx, double by, out float fx, out float fy, out double t)
        {
            double vx = bx - ax, vy = by - ay;
            double l2 = vx * vx + vy * vy;
            // A screen segment shorter than 0.001 px returns its start point with t = 0.
            if (l2 < 1e-6) { fx = (float)ax; fy = (float)ay; t = 0; return; }
            // t is the cursor's projection parameter along the segment, clamped to [0, 1], so the
            // returned point never leaves the segment.
            t = ((px - ax) * vx + (py - ay) * vy) / l2;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            fx = (float)(ax + t * vx);
            fy = (float)(ay + t * vy);
        }

        /// <summary>
        /// Snaps along the world axis (X, Y or Z) whose screen direction best matches the anchor→cursor vector,
        /// when that vector is within the ortho tolerance of a screen cardinal direction.
        /// </summary>
        private static bool TryOrthoSnap(int cursorX, int cursorY, double ax, double ay, double az, double capturePixels, out Result result)
        {
            result = default(Result);
            float sx, sy;
            // The anchor must project to the screen. The ortho test works in screen space around
            // its projection.
            if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out sx, out sy)) return false;

            float tAngRaw = (float)AmsDraw.Angulo(sx, sy, cursorX, cursorY);

            // The screen angle from anchor to cursor must be within 1 degree of 0, 90, 180, 270 or
            // 360, compared without wrapping.
            bool withinBand = Math.Abs(tAngRaw - 90f) < OrthoAngleTolDeg
                || Math.Abs(tAngRaw - 270f) < OrthoAngleTolDeg
                || Math.Abs(tAngRaw - 180f) < OrthoAngleTolDeg
                || Math.Abs(tAngRaw) < OrthoAngleTolDeg
                || Math.Abs(tAngRaw - 360f) < OrthoAngleTolDeg;
            if (!withinBand) return false;

            float a100, b100, a010, b010, a001, b001;
            // One world unit along each axis is projected from the anchor. These screen vectors
            // give each axis's on-screen direction and its pixels per unit.
            GlPick.TryProjectDraderexToClient(ax + 1.0, ay, az, out a100, out b100);
            GlPick.TryProjectDraderexToClient(ax, ay + 1.0, az, out a010, out b010);
            GlPick.TryProjectDraderexToClient(ax, ay, az + 1.0, out a001, out b001);

            double ux = a100 - sx, uy = b100 - sy;
            double vx = a010 - sx, vy = b010 - sy;
            double wx = a001 - sx, wy = b001 - sy;

            double cx = cursorX - sx, cy = cursorY - sy;
            double absDotU = Math.Abs(cx * ux + cy * uy);
            double absDotV = Math.Abs(cx * vx + cy * vy);
            double absDotW = Math.Abs(cx * wx + cy * wy);

            int winningAxis = 0; // 0=X, 1=Y, 2=Z
            // The axis whose screen vector has the largest absolute dot product with the cursor
            // offset wins. A tie with X goes to Y, and a tie with Y goes to Z.
            if (absDotV >= absDotU && absDotV >= absDotW) winningAxis = 1;
            else if (absDotW >= absDotU && absDotW >= absDotV) winningAxis = 2;

            double axisDx = winningAxis == 0 ? ux : (winningAxis == 1 ? vx : wx);
            double axisDy = winningAxis == 0 ? uy : (winningAxis == 1 ? vy : wy);
            double axisLen = Math.Sqrt(axisDx * axisDx + axisDy * axisDy);
            if (axisLen < 1e-6) return false;

            // The cursor's screen distance is converted to world units along the winning axis.
            // Example: at 20 px per unit, a cursor 100 px away gives 5, made negative when the
            // cursor lies opposite the axis direction.
            double dist = Math.Sqrt(cx * cx + cy * cy) / axisLen;
            if (cx * axisDx + cy * axisDy < 0.0) dist = -dist;

            result.Hit = true;
            result.X = winningAxis == 0 ? ax + dist : ax;
            result.Y = winningAxis == 1 ? ay + dist : ay;
            result.Z = winningAxis == 2 ? az + dist : az;
            result.LegacyType = "Prallels";

            GlPick.TryProjectDraderexToClient(result.X, result.Y, result.Z, out result.ScreenX, out result.ScreenY);

            // A snapped point whose projection lands more than twice the capture radius from the
            // cursor is rejected, and result is reset.
            if (!SnapMath.Within(cursorX, cursorY, result.ScreenX, result.ScreenY, capturePixels * 2.0))
            {
                result = default(Result);
                return false;
            }

            return true;
        }

        /// <summary>Endpoints of the polygon currently being drawn.</summary>
        private static void CollectInProgressPolygonEndPoints(SnapClosestCollector collector, double pointCap)
        {
            // The temporary polygon arrays are read from index 1. Nothing is offered when the
            // count is zero or when either plan array is missing.
            int pn = Myglobals.PointNumbersTemp;
            if (pn <= 0 || Myglobals.PointXTemp == null || Myglobals.PointYTemp == null) return;

            // The loop stops at the smaller of the point count and the last index of each plan
            // array. Example: 5 points with arrays of length 4 give end = 3.
            int end = Math.Min(pn, Math.Min(Myglobals.PointXTemp.Length - 1, Myglobals.PointYTemp.Length - 1));
            for (int i = 1; i <= end; i++)
            {
                // A point with no stored Z takes the selected story's level value.
                double z = (Myglobals.PointZTemp != null && i < Myglobals.PointZTemp.Length)
                    ? Myglobals.PointZTemp[i]
                    : DROWcls.levelValue[Myglobals.SelectedStory];

                OfferPoint(collector, Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], z,
                    SnapKind.EndPoint, "EndPoints", i, pointCap);
            }
        }

        #region Stair Guide Segments
        private static void OfferStairGuideSegment(double x1, double y1, double z1, double x2, double y2, double z2,
            int entity, SnapClosestCollector collector, List<FrameSeg> frameSegs, int mouseX, int mouseY,
            double nearCap, bool offerEnds, double pointCap, bool offerNear)
        {
            // With endpoint snapping on, both ends and the midpoint of every guide segment are
            // offered, so shared corners are offered more than once.
            if (offerEnds)
            {
                OfferPoint(collector, x1, y1, z1, SnapKind.EndPoint, "EndPoints", entity, pointCap);
                OfferPoint(collector, x2, y2, z2, SnapKind.EndPoint, "EndPoints", entity, pointCap);
                OfferMidpoint(collector, x1, y1, z1, x2, y2, z2, entity, pointCap);
            }

            // Without nearest snapping the segment is neither stored nor offered, so it does not
            // take part in xy-line crossings.
            if (!offerNear) return;

            float s1x, s1y, s2x, s2y;
            if (!GlPick.TryProjectDraderexToClient(x1, y1, z1, out s1x, out s1y) ||
                !GlPick.TryProjectDraderexToClient(x2, y2, z2, out s2x, out s2y))
                return;

            FrameSeg seg = new FrameSeg
            {
                Entity = entity, X1 = x1, Y1 = y1, Z1 = z1, X2 = x2, Y2 = y2, Z2 = z2, S1x = s1x, S1y = s1y, S2x = s2x, S2y = s2y
            };
            frameSegs.Add(seg);
            OfferSegmentNearest(collector, mouseX, mouseY, nearCap, seg);
        }
        #endregion

        /// <summary>
        /// A snap segment: the world ends plus their screen projections at collection time, and an
        /// Entity value. Intersection tests compare Entity values to skip pairs from the same
        /// entity.
        /// </summary>
        private struct FrameSeg
        {
            public int Entity;
            public double X1;
            public double Y1;
            public double Z1;
            public double X2;
            public double Y2;
            public double Z2;
            public float S1x;
            public float S1y;
            public float S2x;
            public float S2y;
        }

        /// <summary>
        /// The snap outcome. X, Y and Z are world coordinates, and ScreenX and ScreenY are their
        /// client projection. LegacyType names the snap kind, and EntityIndex is set only for
        /// collector hits.
        /// </summary>
        public struct Result
        {
            public bool Hit;
            public double X;
            public double Y;
            public double Z;
            public string LegacyType;
            public int EntityIndex;
            public float ScreenX;
            public float ScreenY;
        }
    }
}
