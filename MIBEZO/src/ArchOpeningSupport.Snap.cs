/*
 * Finds which window or void a plan point falls on, collects snap points and snap segments around
 * wall openings in plan and elevation views, and writes and reads the door, window and opening
 * block of a wall copy. Plan collectors walk walls 1..ShellArch.Number, build each wall's unit
 * axis and normal with TryGetPlanWallAxis, and place each opening's S0/S1 span along that axis.
 * Elevation collectors use TryGetElevWall and PointOnWallCenter to place the S/Z rectangle. The
 * copy writer and reader share one line-by-line layout: door, window and opening sections, each a
 * type list followed by instances that refer to those types and to walls by local 1-based numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Returns 0 when (x, y) lies in the window's cut footprint and 1e9 otherwise, so callers
        /// get a hit flag rather than a true distance. The span is the cut width centred on
        /// OffsetAlong and clamped to the wall: with a wall of length 5, offset 0.3 and cut width
        /// 1.0, s0 = max(0, -0.2) = 0 and s1 = 0.8. A wall shorter than 1e-9 can never be hit.
        /// </summary>
        private static double DistanceToWindowHit(StructuralShellArchElement wall, StructuralShellArchWindow w, StructuralArchWindowType t, double x, double y)
        {
            double wallLen = WallLength(wall);
            if (wallLen < 1e-9) return 1e9;
            double cutWidth, cutHeight;
            ArchWindowTypeSketch.GetCutSize(t, out cutWidth, out cutHeight);
            double half = cutWidth * 0.5;
            double s0 = Math.Max(0.0, w.OffsetAlong - half);
            double s1 = Math.Min(wallLen, w.OffsetAlong + half);
            return PointInOpeningFootprint(wall, s0, s1, x, y) ? 0.0 : 1e9;
        }

        /// <summary>
        /// Same hit test as DistanceToWindowHit, except the span width comes from the opening
        /// type's Width instead of a window cut size; it is clamped to [0, wall length] in the same
        /// way and also returns 0 or 1e9.
        /// </summary>
        private static double DistanceToVoidHit(StructuralShellArchElement wall, StructuralShellArchOpening o, StructuralArchOpeningType t, double x, double y)
        {
            double wallLen = WallLength(wall);
            if (wallLen < 1e-9) return 1e9;
            double half = t.Width * 0.5;
            double s0 = Math.Max(0.0, o.OffsetAlong - half);
            double s1 = Math.Min(wallLen, o.OffsetAlong + half);
            return PointInOpeningFootprint(wall, s0, s1, x, y) ? 0.0 : 1e9;
        }

        /// <summary>
        /// Picks the store by the rectangle's kind: doors first, then voids, and any other
        /// rectangle is treated as a window. It is true only when the instance exists, is not null
        /// and has Selected equal to 1, so an index that is missing from the store counts as not
        /// selected.
        /// </summary>
        private static bool OpeningIsSelected(OpeningRect op)
        {
            if (op.IsDoor)
            {
                StructuralShellArchDoor door;
                return ArchOpeningStoreAccess.TryGetDoor(op.InstanceIndex, out door) && door != null && door.Selected == 1;
            }
            if (op.IsVoid)
            {
                StructuralShellArchOpening opening;
                return ArchOpeningStoreAccess.TryGetOpening(op.InstanceIndex, out opening) && opening != null && opening.Selected == 1;
            }
            StructuralShellArchWindow window;
            return ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out window) && window != null && window.Selected == 1;
        }

        /// <summary>
        /// Projects the point onto the segment and clamps the parameter t to [0, 1], so the result
        /// is the distance to the nearest point of the finite segment. For (0,0)-(10,0) and point
        /// (12,3), t = 1.2 clamps to 1, the closest point is (10,0), and the distance is sqrt(4 +
        /// 9), about 3.606. A segment shorter than 1e-9 falls back to the distance from the first
        /// endpoint, which avoids dividing by zero.
        /// </summary>
        private static double DistanceToSegment(double x1, double y1, double x2, double y2, double px, double py)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double lenSq = dx * dx + dy * dy;
            if (lenSq < 1e-18)
                return Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1));
            double t = ((px - x1) * dx + (py - y1) * dy) / lenSq;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            double cx = x1 + t * dx;
            double cy = y1 + t * dy;
            return Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
        }

        /// <summary>
        /// A null list is ignored, so collectors can pass their list through without checking it.
        /// Each point is tagged with the wall index it came from.
        /// </summary>
        private static void AddSnapPoint(List<OpeningSnapPoint> pts, double x, double y, double z, int wallIndex)
        {
            if (pts == null) return;
            pts.Add(new OpeningSnapPoint { X = x, Y = y, Z = z, WallIndex = wallIndex });
        }

        /// <summary>
        /// Segment counterpart of AddSnapPoint: a null list is ignored and the wall index is stored
        /// with both endpoints.
        /// </summary>
        private static void AddSnapSeg(List<OpeningSnapSegment> segs, double x1, double y1, double z1, double x2, double y2, double z2, int wallIndex)
        {
            if (segs == null) return;
            segs.Add(new OpeningSnapSegment { X1 = x1, Y1 = y1, Z1 = z1, X2 = x2, Y2 = y2, Z2 = z2, WallIndex = wallIndex });
        }

        /// <summary>
        /// For each wall on the given story, emits the two axis points of every opening at S0 and
        /// S1, measured from the wall's first point along the unit axis, all at storyZ. Doors then
        /// add their leaf hinge and tip points. Windows and voids add the four corners of the
        /// opening offset by half the wall thickness to each side along the normal.
        /// </summary>
        public static void CollectPlanOpeningEndPoints(int story, double storyZ, List<OpeningSnapPoint> pts)
        {
            if (pts == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, ux, uy, nx, ny;
                if (!TryGetPlanWallAxis(wi, story, out wall, out len, out ux, out uy, out nx, out ny)) continue;
                // Half thickness is held to at least EndMargin; with a zero-thickness section the
                // side corners would otherwise land on the axis points already added.
                double halfThick = Math.Max(EndMargin, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    double ax = wall.PointXReal[1] + op.S0 * ux;
                    double ay = wall.PointYReal[1] + op.S0 * uy;
                    double bx = wall.PointXReal[1] + op.S1 * ux;
                    double by = wall.PointYReal[1] + op.S1 * uy;
                    AddSnapPoint(pts, ax, ay, storyZ, wi);
                    AddSnapPoint(pts, bx, by, storyZ, wi);
                    if (op.IsDoor)
                    {
                        CollectPlanDoorLeafEnds(pts, wall, op, ux, uy, nx, ny, storyZ, wi);
                    }
                    else
                    {
                        // Corners go +normal at A, +normal at B, -normal at B, -normal at A, which
                        // walks once around the opening's rectangle.
                        AddSnapPoint(pts, ax + nx * halfThick, ay + ny * halfThick, storyZ, wi);
                        AddSnapPoint(pts, bx + nx * halfThick, by + ny * halfThick, storyZ, wi);
                        AddSnapPoint(pts, bx - nx * halfThick, by - ny * halfThick, storyZ, wi);
                        AddSnapPoint(pts, ax - nx * halfThick, ay - ny * halfThick, storyZ, wi);
                    }
                }
            }
        }

        /// <summary>
        /// Emits one point per opening at the centre of its S0..S1 span on the wall axis. Doors
        /// also get the midpoint of the leaf chosen by GetPlanDoorLeafEnds.
        /// </summary>
        public static void CollectPlanOpeningMidPoints(int story, double storyZ, List<OpeningSnapPoint> pts)
        {
            if (pts == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, ux, uy, nx, ny;
                if (!TryGetPlanWallAxis(wi, story, out wall, out len, out ux, out uy, out nx, out ny)) continue;
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    double mx = wall.PointXReal[1] + (op.S0 + op.S1) * 0.5 * ux;
                    double my = wall.PointYReal[1] + (op.S0 + op.S1) * 0.5 * uy;
                    AddSnapPoint(pts, mx, my, storyZ, wi);
                    if (op.IsDoor) CollectPlanDoorLeafMid(pts, wall, op, ux, uy, nx, ny, storyZ, wi);
                }
            }
        }

        /// <summary>
        /// Segment version of the plan end-point collector. Each opening gets its axis segment from
        /// S0 to S1, then either the chosen door leaf as one segment or, for windows and voids, the
        /// closed outline p1-p2-p3-p4-p1 offset by half the wall thickness (at least EndMargin).
        /// </summary>
        public static void CollectPlanOpeningSegments(int story, double storyZ, List<OpeningSnapSegment> segs)
        {
            if (segs == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, ux, uy, nx, ny;
                if (!TryGetPlanWallAxis(wi, story, out wall, out len, out ux, out uy, out nx, out ny)) continue;
                double halfThick = Math.Max(EndMargin, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    double ax = wall.PointXReal[1] + op.S0 * ux;
                    double ay = wall.PointYReal[1] + op.S0 * uy;
                    double bx = wall.PointXReal[1] + op.S1 * ux;
                    double by = wall.PointYReal[1] + op.S1 * uy;
                    AddSnapSeg(segs, ax, ay, storyZ, bx, by, storyZ, wi);
                    if (op.IsDoor)
                    {
                        CollectPlanDoorLeafSeg(segs, wall, op, ux, uy, nx, ny, storyZ, wi);
                    }
                    else
                    {
                        double p1x = ax + nx * halfThick;
                        double p1y = ay + ny * halfThick;
                        double p2x = bx + nx * halfThick;
                        double p2y = by + ny * halfThick;
                        double p3x = bx - nx * halfThick;
                        double p3y = by - ny * halfThick;
                        double p4x = ax - nx * halfThick;
                        double p4y = ay - ny * halfThick;
                        AddSnapSeg(segs, p1x, p1y, storyZ, p2x, p2y, storyZ, wi);
                        AddSnapSeg(segs, p2x, p2y, storyZ, p3x, p3y, storyZ, wi);
                        AddSnapSeg(segs, p3x, p3y, storyZ, p4x, p4y, storyZ, wi);
                        AddSnapSeg(segs, p4x, p4y, storyZ, p1x, p1y, storyZ, wi);
                    }
                }
            }
        }

        /// <summary>
        /// For every wall shown in elevation, regardless of story, emits the four corners of each
        /// opening's rectangle. The corners are (S0,Z0), (S1,Z0), (S1,Z1) and (S0,Z1), in that
        /// order around the rectangle, placed in 3D on the wall centre by PointOnWallCenter.
        /// </summary>
        public static void CollectElevOpeningEndPoints(List<OpeningSnapPoint> pts)
        {
            if (pts == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, zBase, zTop;
                if (!TryGetElevWall(wi, out wall, out len, out zBase, out zTop)) continue;
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    Point3 p0 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z0);
                    Point3 p1 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z0);
                    Point3 p2 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z1);
                    Point3 p3 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z1);
                    AddSnapPoint(pts, p0.X, p0.Y, p0.Z, wi);
                    AddSnapPoint(pts, p1.X, p1.Y, p1.Z, wi);
                    AddSnapPoint(pts, p2.X, p2.Y, p2.Z, wi);
                    AddSnapPoint(pts, p3.X, p3.Y, p3.Z, wi);
                }
            }
        }

        /// <summary>
        /// Emits the midpoints of the four rectangle edges: bottom, far side, top and near side.
        /// For example, p0 = (0,0,0) and p1 = (2,0,0) give a bottom midpoint of (1,0,0).
        /// </summary>
        public static void CollectElevOpeningMidPoints(List<OpeningSnapPoint> pts)
        {
            if (pts == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, zBase, zTop;
                if (!TryGetElevWall(wi, out wall, out len, out zBase, out zTop)) continue;
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    Point3 p0 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z0);
                    Point3 p1 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z0);
                    Point3 p2 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z1);
                    Point3 p3 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z1);
                    AddSnapPoint(pts, (p0.X + p1.X) * 0.5, (p0.Y + p1.Y) * 0.5, (p0.Z + p1.Z) * 0.5, wi);
                    AddSnapPoint(pts, (p1.X + p2.X) * 0.5, (p1.Y + p2.Y) * 0.5, (p1.Z + p2.Z) * 0.5, wi);
                    AddSnapPoint(pts, (p2.X + p3.X) * 0.5, (p2.Y + p3.Y) * 0.5, (p2.Z + p3.Z) * 0.5, wi);
                    AddSnapPoint(pts, (p3.X + p0.X) * 0.5, (p3.Y + p0.Y) * 0.5, (p3.Z + p0.Z) * 0.5, wi);
                }
            }
        }

        /// <summary>
        /// Emits the four edges of each opening rectangle as segments, with the last edge going
        /// from p3 back to p0 so the outline is closed.
        /// </summary>
        public static void CollectElevOpeningSegments(List<OpeningSnapSegment> segs)
        {
            if (segs == null) return;
            for (int wi = 1; wi <= ShellArch.Number; wi++)
            {
                StructuralShellArchElement wall;
                double len, zBase, zTop;
                if (!TryGetElevWall(wi, out wall, out len, out zBase, out zTop)) continue;
                foreach (OpeningRect op in CollectOpenings(wi))
                {
                    Point3 p0 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z0);
                    Point3 p1 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z0);
                    Point3 p2 = PointOnWallCenter(wall, len, zBase, zTop, op.S1, op.Z1);
                    Point3 p3 = PointOnWallCenter(wall, len, zBase, zTop, op.S0, op.Z1);
                    AddSnapSeg(segs, p0.X, p0.Y, p0.Z, p1.X, p1.Y, p1.Z, wi);
                    AddSnapSeg(segs, p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, wi);
                    AddSnapSeg(segs, p2.X, p2.Y, p2.Z, p3.X, p3.Y, p3.Z, wi);
                    AddSnapSeg(segs, p3.X, p3.Y, p3.Z, p0.X, p0.Y, p0.Z, wi);
                }
            }
        }

        /// <summary>
        /// Succeeds only for a wall that exists and is not null, has Visible equal to 0, has In2d
        /// equal to the requested story, has at least 2 points and is at least 1e-9 long. The axis
        /// runs from point 1 to point 2, and the normal is that axis turned +90 degrees. For a wall
        /// from (0,0) to (4,0): len = 4, (ux, uy) = (1, 0) and (nx, ny) = (0, 1). On failure every
        /// output is zero and wall may be null.
        /// </summary>
        private static bool TryGetPlanWallAxis(int wallIndex, int story, out StructuralShellArchElement wall, out double len, out double ux, out double uy, out double nx, out double ny)
        {
            wall = null;
            len = ux = uy = nx = ny = 0.0;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null) return false;
            if (!(wall.Visible == 0 && wall.In2d == story) || wall.PointNumbers < 2) return false;
            len = WallLength(wall);
            if (len < 1e-9) return false;
            ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            nx = -uy;
            ny = ux;
            return true;
        }

        /// <summary>
        /// Elevation walls need Visible equal to 0, a non-zero InElev, at least 4 points and a
        /// length of at least 1e-9. zBase and zTop are the lowest and highest Z over all points
        /// 1..PointNumbers; starting from points 1 and 2 only seeds the loop, which then scans
        /// every point.
        /// </summary>
        private static bool TryGetElevWall(int wallIndex, out StructuralShellArchElement wall, out double len, out double zBase, out double zTop)
        {
            wall = null;
            len = zBase = zTop = 0.0;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null) return false;
            if (!(wall.Visible == 0 && wall.InElev != 0) || wall.PointNumbers < 4) return false;
            len = WallLength(wall);
            if (len < 1e-9) return false;
            zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
            zTop = zBase;
            for (int k = 1; k <= wall.PointNumbers; k++)
            {
                if (wall.PointZReal[k] < zBase) zBase = wall.PointZReal[k];
                if (wall.PointZReal[k] > zTop) zTop = wall.PointZReal[k];
            }
            return true;
        }

        /// <summary>
        /// Returns one hinge/tip pair for the door. A single leaf spans S0..S1 with the door's own
        /// SwingSide. Any normalized leaf count above one is split at the span midpoint, with side
        /// 0 for the S0 half and side 1 for the S1 half. Of the two leaves, the one whose
        /// hinge-to-tip length is larger, measured as |dx| + |dy|, is returned; on a tie the S0
        /// leaf is kept.
        /// </summary>
        private static void GetPlanDoorLeafEnds(StructuralShellArchElement wall, OpeningRect op, double ux, double uy, double nx, double ny, out double hx, out double hy, out double tipX, out double tipY)
        {
            int leafCount = ArchDoorTypeSketch.NormalizedLeafCount(op.DoorLeafCount);
            if (leafCount <= 1)
            {
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], op.S0, op.S1, ux, uy, nx, ny, op.SwingSide, op.SwingOut, op.SwingDegrees, out hx, out hy, out tipX, out tipY);
                return;
            }
            double mid = 0.5 * (op.S0 + op.S1);
            double h1x, h1y, t1x, t1y, h2x, h2y, t2x, t2y;
            ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], op.S0, mid, ux, uy, nx, ny, 0, op.SwingOut, op.SwingDegrees, out h1x, out h1y, out t1x, out t1y);
            ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], mid, op.S1, ux, uy, nx, ny, 1, op.SwingOut, op.SwingDegrees, out h2x, out h2y, out t2x, out t2y);
            hx = h1x;
            hy = h1y;
            tipX = t1x;
            tipY = t1y;
            if (Math.Abs(t2x - h2x) + Math.Abs(t2y - h2y) > Math.Abs(tipX - hx) + Math.Abs(tipY - hy))
            {
                hx = h2x;
                hy = h2y;
                tipX = t2x;
                tipY = t2y;
            }
        }

        /// <summary>
        /// A single leaf gives its hinge and tip. For more than one leaf both halves are computed
        /// here directly, because GetPlanDoorLeafEnds reports only one leaf. This adds four points:
        /// hinge and tip of the S0 half, then hinge and tip of the S1 half, using the same split
        /// and sides as GetPlanDoorLeafEnds.
        /// </summary>
        private static void CollectPlanDoorLeafEnds(List<OpeningSnapPoint> pts, StructuralShellArchElement wall, OpeningRect op, double ux, double uy, double nx, double ny, double storyZ, int wallIndex)
        {
            int leafCount = ArchDoorTypeSketch.NormalizedLeafCount(op.DoorLeafCount);
            if (leafCount <= 1)
            {
                double hx, hy, tipX, tipY;
                GetPlanDoorLeafEnds(wall, op, ux, uy, nx, ny, out hx, out hy, out tipX, out tipY);
                AddSnapPoint(pts, hx, hy, storyZ, wallIndex);
                AddSnapPoint(pts, tipX, tipY, storyZ, wallIndex);
            }
            else
            {
                double mid = 0.5 * (op.S0 + op.S1);
                double h1x, h1y, t1x, t1y, h2x, h2y, t2x, t2y;
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], op.S0, mid, ux, uy, nx, ny, 0, op.SwingOut, op.SwingDegrees, out h1x, out h1y, out t1x, out t1y);
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], mid, op.S1, ux, uy, nx, ny, 1, op.SwingOut, op.SwingDegrees, out h2x, out h2y, out t2x, out t2y);
                AddSnapPoint(pts, h1x, h1y, storyZ, wallIndex);
                AddSnapPoint(pts, t1x, t1y, storyZ, wallIndex);
                AddSnapPoint(pts, h2x, h2y, storyZ, wallIndex);
                AddSnapPoint(pts, t2x, t2y, storyZ, wallIndex);
            }
        }

        /// <summary>
        /// Adds the midpoint of only the leaf chosen by GetPlanDoorLeafEnds, so a multi-leaf door
        /// contributes one leaf midpoint here, not two.
        /// </summary>
        private static void CollectPlanDoorLeafMid(List<OpeningSnapPoint> pts, StructuralShellArchElement wall, OpeningRect op, double ux, double uy, double nx, double ny, double storyZ, int wallIndex)
        {
            double hx, hy, tipX, tipY;
            GetPlanDoorLeafEnds(wall, op, ux, uy, nx, ny, out hx, out hy, out tipX, out tipY);
            AddSnapPoint(pts, (hx + tipX) * 0.5, (hy + tipY) * 0.5, storyZ, wallIndex);
        }

        /// <summary>
        /// Adds the hinge-to-tip segment of only the leaf chosen by GetPlanDoorLeafEnds.
        /// </summary>
        private static void CollectPlanDoorLeafSeg(List<OpeningSnapSegment> segs, StructuralShellArchElement wall, OpeningRect op, double ux, double uy, double nx, double ny, double storyZ, int wallIndex)
        {
            double hx, hy, tipX, tipY;
            GetPlanDoorLeafEnds(wall, op, ux, uy, nx, ny, out hx, out hy, out tipX, out tipY);
            AddSnapSeg(segs, hx, hy, storyZ, tipX, tipY, storyZ, wallIndex);
        }

        /// <summary>
        /// Writes the openings that sit on the copied walls, one value per line after the marker.
        /// There are three sections in the order doors, windows, openings. Each section has a type
        /// count and the type records, then an instance count and the instance records. Types and
        /// walls are renumbered to local 1-based numbers, so the block holds no global indices. For
        /// example, with wallGlobalIds[1] = 17 and [2] = 42, a door on wall 42 whose type 5 is seen
        /// first is written with type ref 1 and wall ref 2. TryReadCopyBlockForWalls reads the
        /// fields in exactly this order.
        /// </summary>
        public static void WriteCopyBlockForWalls(StreamWriter sw, int[] wallGlobalIds, int wallCount)
        {
            // The marker comes first so the reader can tell whether an openings block follows and
            // stop otherwise.
            sw.WriteLine(CopyBlockOpeningsMarker);

            // 전역 벽 번호 -> 복사 블록 내 벽 번호
            Dictionary<int, int> wallMap = new Dictionary<int, int>();
            if (wallGlobalIds != null)
            {
                // wallGlobalIds is read from index 1 to wallCount, and index 0 is not used. If an
                // id appears twice, its last position wins. A null array leaves the map empty, so
                // each section is written with zero counts.
                for (int k = 1; k <= wallCount; k++) wallMap[wallGlobalIds[k]] = k;
            }

            // 문
            Dictionary<int, int> doorTypeMap = new Dictionary<int, int>();
            List<int> doorTypes = new List<int>();
            List<int> doors = new List<int>();
            for (int n = 1; n <= ShellArchDoor.Number; n++)
            {
                StructuralShellArchDoor door;
                if (!ArchOpeningStoreAccess.TryGetDoor(n, out door) || door == null) continue;
                if (!wallMap.ContainsKey(door.ShellArchIndex)) continue;
                // Each distinct global type gets the next local number in the order it is first
                // met, so only the types the copied doors use are written, and each is written
                // once.
                if (!doorTypeMap.ContainsKey(door.DoorTypeIndex))
                {
                    doorTypeMap[door.DoorTypeIndex] = doorTypes.Count + 1;
                    doorTypes.Add(door.DoorTypeIndex);
                }
                doors.Add(n);
            }
            // Counts come before their records so the reader knows how many lines to consume and
            // can size its type-map arrays.
            sw.WriteLine(doorTypes.Count);
            for (int k = 0; k < doorTypes.Count; k++)
            {
                StructuralArchDoorType dt = ArchOpeningStoreAccess.EnsureDoorType(doorTypes[k]);
                sw.WriteLine(dt.Name ?? "");
                sw.WriteLine(dt.Width);
                sw.WriteLine(dt.Height);
                sw.WriteLine(dt.Thickness);
                sw.WriteLine(dt.Depth);
                sw.WriteLine(dt.SwingDegrees);
                // The leaf count is normalized before writing, and ReadMergeDoorType normalizes
                // again on read.
                sw.WriteLine(ArchDoorTypeSketch.NormalizedLeafCount(dt.LeafCount));
            }
            sw.WriteLine(doors.Count);
            for (int k = 0; k < doors.Count; k++)
            {
                StructuralShellArchDoor door = ArchOpeningStoreAccess.EnsureDoor(doors[k]);
                // Per door: local type ref, local wall ref, offset along the wall, sill height,
                // swing side and swing out. Swing degrees travel with the type, not the door.
                sw.WriteLine(doorTypeMap[door.DoorTypeIndex]);
                sw.WriteLine(wallMap[door.ShellArchIndex]);
                sw.WriteLine(door.OffsetAlong);
                sw.WriteLine(door.SillHeight);
                sw.WriteLine(door.SwingSide);
                sw.WriteLine(door.SwingOut);
            }

            // 창
            Dictionary<int, int> windowTypeMap = new Dictionary<int, int>();
            List<int> windowTypes = new List<int>();
            List<int> windows = new List<int>();
            for (int n = 1; n <= ShellArchWindow.Number; n++)
            {
                StructuralShellArchWindow window;
                if (!ArchOpeningStoreAccess.TryGetWindow(n, out window) || window == null) continue;
                if (!wallMap.ContainsKey(window.ShellArchIndex)) continue;
                if (!windowTypeMap.ContainsKey(window.WindowTypeIndex))
                {
                    windowTypeMap[window.WindowTypeIndex] = windowTypes.Count + 1;
                    windowTypes.Add(window.WindowTypeIndex);
                }
                windows.Add(n);
            }
            sw.WriteLine(windowTypes.Count);
            for (int k = 0; k < windowTypes.Count; k++)
            {
                StructuralArchWindowType wt = ArchOpeningStoreAccess.EnsureWindowType(windowTypes[k]);
                // EnsureSegs runs on the type before any of its fields, bars or segments are
                // written.
                ArchWindowTypeSketch.EnsureSegs(wt);
                sw.WriteLine(wt.Name ?? "");
                sw.WriteLine(wt.Width);
                sw.WriteLine(wt.Height);
                sw.WriteLine(wt.Thickness);
                sw.WriteLine(wt.Depth);
                sw.WriteLine(wt.SillHeight);
                sw.WriteLine(wt.Shape);
                sw.WriteLine(wt.Diameter);
                sw.WriteLine(wt.ArchRise);
                sw.WriteLine(wt.ArchRadius);
                sw.WriteLine(wt.MuntinCols);
                sw.WriteLine(wt.MuntinRows);
                sw.WriteLine(wt.DivideArch);
                sw.WriteLine(wt.MuntinThickness);
                // After the scalar fields come the vertical bar list, the horizontal bar list and
                // the segment list, in that order; any reader of this block must consume them in
                // the same order.
                WriteBarList(sw, wt.MuntinV);
                WriteBarList(sw, wt.MuntinH);
                WriteSegList(sw, wt.MuntinSegs);
            }
            // Window instances carry only type ref, wall ref, offset and sill height.
            sw.WriteLine(windows.Count);
            for (int k = 0; k < windows.Count; k++)
            {
                StructuralShellArchWindow window = ArchOpeningStoreAccess.EnsureWindow(windows[k]);
                sw.WriteLine(windowTypeMap[window.WindowTypeIndex]);
                sw.WriteLine(wallMap[window.ShellArchIndex]);
                sw.WriteLine(window.OffsetAlong);
                sw.WriteLine(window.SillHeight);
            }

            // 개구부
            Dictionary<int, int> openingTypeMap = new Dictionary<int, int>();
            List<int> openingTypes = new List<int>();
            List<int> openings = new List<int>();
            for (int n = 1; n <= ShellArchOpening.Number; n++)
            {
                StructuralShellArchOpening opening;
                if (!ArchOpeningStoreAccess.TryGetOpening(n, out opening) || opening == null) continue;
                if (!wallMap.ContainsKey(opening.ShellArchIndex)) continue;
                if (!openingTypeMap.ContainsKey(opening.OpeningTypeIndex))
                {
                    openingTypeMap[opening.OpeningTypeIndex] = openingTypes.Count + 1;
                    openingTypes.Add(opening.OpeningTypeIndex);
                }
                openings.Add(n);
            }
            // Opening types carry name, width, height, thickness, depth and sill height, with no
            // shape or leaf data.
            sw.WriteLine(openingTypes.Count);
            for (int k = 0; k < openingTypes.Count; k++)
            {
                StructuralArchOpeningType ot = ArchOpeningStoreAccess.EnsureOpeningType(openingTypes[k]);
                sw.WriteLine(ot.Name ?? "");
                sw.WriteLine(ot.Width);
                sw.WriteLine(ot.Height);
                sw.WriteLine(ot.Thickness);
                sw.WriteLine(ot.Depth);
                sw.WriteLine(ot.SillHeight);
            }
            sw.WriteLine(openings.Count);
            for (int k = 0; k < openings.Count; k++)
            {
                StructuralShellArchOpening opening = ArchOpeningStoreAccess.EnsureOpening(openings[k]);
                sw.WriteLine(openingTypeMap[opening.OpeningTypeIndex]);
                sw.WriteLine(wallMap[opening.ShellArchIndex]);
                sw.WriteLine(opening.OffsetAlong);
                sw.WriteLine(opening.SillHeight);
            }
        }

        /// <summary>
        /// Reads the block written by WriteCopyBlockForWalls and appends its doors, windows and
        /// openings to the model, attached to the pasted walls. It returns without change at end of
        /// stream or when the next line is not the marker; that line is still consumed. Local type
        /// refs are resolved through ReadMerge* calls that reuse or create global types, and local
        /// wall refs through pastedWalls. Numbers are parsed with Convert, which uses the current
        /// culture, as does StreamWriter by default when writing them.
        /// </summary>
        public static void TryReadCopyBlockForWalls(StreamReader sw, int[] pastedWalls, int wallCount)
        {
            if (sw.EndOfStream) return;
            string marker = sw.ReadLine();
            if (marker != CopyBlockOpeningsMarker) return;

            // 문
            int doorTypeCount = Convert.ToInt32(sw.ReadLine());
            // Sized count + 1 so the 1-based type refs index it directly; element 0 stays unused.
            int[] doorTypeMap = new int[doorTypeCount + 1];
            for (int k = 1; k <= doorTypeCount; k++) doorTypeMap[k] = ReadMergeDoorType(sw);
            int doorCount = Convert.ToInt32(sw.ReadLine());
            for (int k = 1; k <= doorCount; k++)
            {
                int typeRef = Convert.ToInt32(sw.ReadLine());
                int wallRef = Convert.ToInt32(sw.ReadLine());
                double offsetAlong = Convert.ToDouble(sw.ReadLine());
                double sillHeight = Convert.ToDouble(sw.ReadLine());
                int swingSide = Convert.ToInt32(sw.ReadLine());
                int swingOut = Convert.ToInt32(sw.ReadLine());
                // All six fields are read before this check, so a skipped door still leaves the
                // reader aligned on the next record. A wall ref outside 1..wallCount, or a null
                // pastedWalls, drops the door.
                if (!(wallRef >= 1 && wallRef <= wallCount) || pastedWalls == null) continue;
                // The global count is raised first, so EnsureDoor is given the new last index and
                // the door is appended after the existing ones.
                ShellArchDoor.Number++;
                StructuralShellArchDoor door = ArchOpeningStoreAccess.EnsureDoor(ShellArchDoor.Number);
                door.DoorTypeIndex = doorTypeMap[typeRef];
                door.ShellArchIndex = pastedWalls[wallRef];
                door.OffsetAlong = offsetAlong;
                door.SillHeight = sillHeight;
                door.SwingSide = swingSide;
                door.SwingOut = swingOut;
                // Pasted items start with Visible 0 and not selected, whatever state the source
                // items had.
                door.Visible = 0;
                door.Selected = 0;
            }

            // 창
            int windowTypeCount = Convert.ToInt32(sw.ReadLine());
            int[] windowTypeMap = new int[windowTypeCount + 1];
            for (int k = 1; k <= windowTypeCount; k++) windowTypeMap[k] = ReadMergeWindowType(sw);
            int windowCount = Convert.ToInt32(sw.ReadLine());
            for (int k = 1; k <= windowCount; k++)
            {
                int typeRef = Convert.ToInt32(sw.ReadLine());
                int wallRef = Convert.ToInt32(sw.ReadLine());
                double offsetAlong = Convert.ToDouble(sw.ReadLine());
                double sillHeight = Convert.ToDouble(sw.ReadLine());
                // Same skip rule as for doors, applied after the window's four fields have been
                // read.
                if (!(wallRef >= 1 && wallRef <= wallCount) || pastedWalls == null) continue;
                ShellArchWindow.Number++;
                StructuralShellArchWindow window = ArchOpeningStoreAccess.EnsureWindow(ShellArchWindow.Number);
                window.WindowTypeIndex = windowTypeMap[typeRef];
                window.ShellArchIndex = pastedWalls[wallRef];
                window.OffsetAlong = offsetAlong;
                window.SillHeight = sillHeight;
                window.Visible = 0;
                window.Selected = 0;
            }

            // 개구부
            int openingTypeCount = Convert.ToInt32(sw.ReadLine());
            int[] openingTypeMap = new int[openingTypeCount + 1];
            for (int k = 1; k <= openingTypeCount; k++) openingTypeMap[k] = ReadMergeOpeningType(sw);
            int openingCount = Convert.ToInt32(sw.ReadLine());
            for (int k = 1; k <= openingCount; k++)
            {
                int typeRef = Convert.ToInt32(sw.ReadLine());
                int wallRef = Convert.ToInt32(sw.ReadLine());
                double offsetAlong = Convert.ToDouble(sw.ReadLine());
                double sillHeight = Convert.ToDouble(sw.ReadLine());
                // Same skip rule, applied after the opening's four fields have been read.
                if (!(wallRef >= 1 && wallRef <= wallCount) || pastedWalls == null) continue;
                ShellArchOpening.Number++;
                StructuralShellArchOpening opening = ArchOpeningStoreAccess.EnsureOpening(ShellArchOpening.Number);
                opening.OpeningTypeIndex = openingTypeMap[typeRef];
                opening.ShellArchIndex = pastedWalls[wallRef];
                opening.OffsetAlong = offsetAlong;
                opening.SillHeight = sillHeight;
                opening.Visible = 0;
                opening.Selected = 0;
            }

            // Marks the store dirty when any section declared at least one instance. The test uses
            // the counts read from the stream, so it fires even if every instance was skipped.
            if (doorCount > 0 || windowCount > 0 || openingCount > 0) ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Reads the seven door-type lines in writer order and returns a global door-type index. It
        /// reuses the first existing type, scanning 1..ArchDoorS.Number, whose name matches exactly
        /// and whose width, height, thickness and depth are each within 1e-6, with an equal
        /// normalized leaf count. Swing degrees are not compared, so a reused type keeps its own
        /// swing. For example, an incoming type with the same name and sizes as existing type 3
        /// returns 3 and adds nothing.
        /// </summary>
        private static int ReadMergeDoorType(StreamReader sw)
        {
            string name = sw.ReadLine() ?? "";
            double width = Convert.ToDouble(sw.ReadLine());
            double height = Convert.ToDouble(sw.ReadLine());
            double thickness = Convert.ToDouble(sw.ReadLine());
            double depth = Convert.ToDouble(sw.ReadLine());
            double swingDegrees = Convert.ToDouble(sw.ReadLine());
            int leafCount = ArchDoorTypeSketch.NormalizedLeafCount(Convert.ToInt32(sw.ReadLine()));

            // 같은 이름/치수의 기존 타입이 있으면 재사용
            for (int k = 1; k <= ArchDoorS.Number; k++)
            {
                StructuralArchDoorType existing = ArchOpeningStoreAccess.EnsureDoorType(k);
                if (existing.Name == name
                    && Math.Abs(existing.Width - width) < 1e-6
                    && Math.Abs(existing.Height - height) < 1e-6
                    && Math.Abs(existing.Thickness - thickness) < 1e-6
                    && Math.Abs(existing.Depth - depth) < 1e-6
                    && ArchDoorTypeSketch.NormalizedLeafCount(existing.LeafCount) == leafCount)
                    return k;
            }

            // With no match, a new type is appended at the end, its name is passed through
            // UniqueDoorTypeName, and the incoming values, including swing degrees, are stored.
            ArchDoorS.Number++;
            StructuralArchDoorType dt = ArchOpeningStoreAccess.EnsureDoorType(ArchDoorS.Number);
            dt.Name = UniqueDoorTypeName(name);
            dt.Width = width;
            dt.Height = height;
            dt.Thickness = thickness;
            dt.Depth = depth;
            dt.SwingDegrees = swingDegrees;
            dt.LeafCount = leafCount;
            return ArchDoorS.Number;
        }
    }
}
