/*
 * Cuts planar building parts into oriented boxes and precomputes a repeatable collapse for all
 * boxes. SurfaceBuilder projects a polygon onto a 2D basis and divides its bounding rectangle into
 * a grid of at most 18 by 18 cells. It drops cells that a hole mostly covers or that are too small
 * after clipping, and adds one box per remaining cell. CollapseEngine.Build sums member volumes,
 * splits long boxes, and orders the pieces by kind phase and then by height. For each piece it
 * draws an end pose from a seeded Rng and drops the piece onto a floor chosen by its kind. It then
 * fills a sparse height field from the end poses to get pile volume and height, and frames a view
 * around both the start and end poses.
 */
using System;
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// 把有厚度的平面部件（墙、板等）按网格切成若干块 BoxSolid，供倒塌动画使用。
    /// </summary>
    public static class SurfaceBuilder
    {
        /// <summary>
        /// 把一个有厚度的平面面部件切成若干块 BoxSolid，塞进 <paramref name="dest"/>。
        /// 被洞口覆盖超过 40% 的格子跳过，每个方向最多 18 格。
        /// </summary>
        public static void Add(List<BoxSolid> dest, MemberKind kind,
                               IList<Vec3> points, double thickness, double cell,
                               IList<UvRect> holes, bool wallBasis)
        {
            // Fewer than three points cannot define a plane, so the part adds nothing.
            if (dest == null || points == null || points.Count < 3) return;
            // A thickness below 0.02 is treated as missing and becomes 0.15. A cell below 0.4 is
            // raised to 0.4, which limits how dense the grid can get.
            if (thickness < 0.02) thickness = 0.15;
            if (cell < 0.4) cell = 0.4;

            Vec3 p0, u, v, n;
            bool basisOk = false;
            // The wall basis is tried only when asked for. If it is not asked for or it fails,
            // TryPlaneBasis is used, and if that also fails the part adds no boxes.
            if (wallBasis)
                basisOk = Polygons.TryWallBasis(points, out p0, out u, out v, out n);
            else
                p0 = u = v = n = Vec3.Zero;
            if (!basisOk && !Polygons.TryPlaneBasis(points, out p0, out u, out v, out n))
                return;

            // Each vertex becomes (u, v) by taking dot products of its offset from p0 with u and
            // v. The loop also tracks the 2D bounding rectangle.
            var uv = new List<Vec2>(points.Count);
            double minU = double.MaxValue, maxU = double.MinValue;
            double minV = double.MaxValue, maxV = double.MinValue;
            for (int i = 0; i < points.Count; i++)
            {
                Vec3 d = points[i] - p0;
                double uu = Vec3.Dot(d, u), vv = Vec3.Dot(d, v);
                uv.Add(new Vec2(uu, vv));
                if (uu < minU) minU = uu;
                if (uu > maxU) maxU = uu;
                if (vv < minV) minV = vv;
                if (vv > maxV) maxV = vv;
            }
            // If either side of the rectangle is narrower than 0.05, the whole part is skipped.
            if (maxU - minU < 0.05 || maxV - minV < 0.05) return;

            // For example, a width of 5.0 with cell 0.4 gives ceil(12.5) = 13 columns. A width of
            // 9.0 gives 23, which is capped to 18, so each column is then 0.5 wide rather than
            // 0.4.
            int nu = (int)Math.Ceiling((maxU - minU) / cell);
            int nv = (int)Math.Ceiling((maxV - minV) / cell);
            if (nu < 1) nu = 1;
            if (nv < 1) nv = 1;
            if (nu > 18) nu = 18;
            if (nv > 18) nv = 18;

            // Cell sizes are recomputed from the counts so that the cells tile the bounding
            // rectangle exactly, even after capping.
            double du = (maxU - minU) / nu;
            double dv = (maxV - minV) / nv;
            // The thickness is split evenly on both sides of the polygon plane along n.
            double halfZ = thickness * 0.5;

            for (int i = 0; i < nu; i++)
            {
                for (int j = 0; j < nv; j++)
                {
                    double u0 = minU + i * du, u1 = u0 + du;
                    double v0 = minV + j * dv, v1 = v0 + dv;

                    // The hole test uses the full cell rectangle, so holes must be given in the
                    // same (u, v) frame as the projected points.
                    if (CoveredByHole(holes, u0, v0, u1, v1)) continue;

                    // Clipping to the cell keeps boxes inside outlines that are not rectangles.
                    // Cells whose clipped polygon gives Area2 below 0.03 are dropped.
                    List<Vec2> clipped = Polygons.ClipRect(uv, u0, v0, u1, v1);
                    if (Polygons.Area2(clipped) < 0.03) continue;

                    // The box fits the bounding rectangle of the clipped polygon, not the whole
                    // cell, so cells on the edge shrink toward the outline.
                    double lu = double.MaxValue, hu = double.MinValue;
                    double lv = double.MaxValue, hv = double.MinValue;
                    for (int k = 0; k < clipped.Count; k++)
                    {
                        if (clipped[k].X < lu) lu = clipped[k].X;
                        if (clipped[k].X > hu) hu = clipped[k].X;
                        if (clipped[k].Y < lv) lv = clipped[k].Y;
                        if (clipped[k].Y > hv) hv = clipped[k].Y;
                    }

                    double halfU = (hu - lu) * 0.5;
                    double halfV = (hv - lv) * 0.5;
                    // Pieces with an in-plane size below 0.04 are dropped.
                    if (halfU < 0.02 || halfV < 0.02) continue;

                    // The center is mapped back to 3D from p0 along u and v. SplitAlongLongest is
                    // false, so CollapseEngine.Split passes these boxes through whole.
                    dest.Add(new BoxSolid
                    {
                        Kind = kind,
                        Ax = u,
                        Ay = v,
                        Az = n,
                        Half = new Vec3(halfU, halfV, halfZ),
                        Center = p0 + u * ((lu + hu) * 0.5) + v * ((lv + hv) * 0.5),
                        SplitAlongLongest = false
                    });
                }
            }
        }

        /// <summary>
        /// A cell counts as covered only if one single hole overlaps more than 40% of it. Overlaps
        /// from several holes are not added together. For a 0.5 by 0.5 cell (area 0.25), a 0.4 by
        /// 0.3 overlap (0.12) is more than 0.10, so the cell is skipped.
        /// </summary>
        private static bool CoveredByHole(IList<UvRect> holes, double u0, double v0, double u1, double v1)
        {
            if (holes == null) return false;
            double area = (u1 - u0) * (v1 - v0);
            // A degenerate cell is never treated as covered.
            if (area < 1e-6) return false;
            for (int h = 0; h < holes.Count; h++)
            {
                UvRect r = holes[h];
                // Each overlap side is the smaller end minus the larger start. A value of zero or
                // below means the hole and the cell do not meet on that axis.
                double ow = Math.Min(r.U1, u1) - Math.Max(r.U0, u0);
                double oh = Math.Min(r.V1, v1) - Math.Max(r.V0, v0);
                if (ow > 0 && oh > 0 && ow * oh > area * 0.40) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 用固定随机种子算出每块积木的起止姿态，播放时只做插值，同一种子每次结果相同。
    /// </summary>
    public static class CollapseEngine
    {
        /// <summary>
        /// Returns an empty Simulation for null or empty input. Otherwise it fills volumes, chunks,
        /// the ground level, pile figures and the view. A seed of 0 is replaced by 1 before the Rng
        /// is made.
        /// </summary>
        public static Simulation Build(IList<MemberSolid> members, int seed)
        {
            var sim = new Simulation();
            if (members == null || members.Count == 0) return sim;

            // MemberCount includes null entries. Volumes skip null members and volumes that are
            // zero, negative or NaN. A per-kind total is added only when the kind's integer fits
            // VolumeByKind.
            sim.MemberCount = members.Count;
            for (int i = 0; i < members.Count; i++)
            {
                MemberSolid m = members[i];
                if (m == null || m.Volume <= 0 || double.IsNaN(m.Volume)) continue;
                int k = (int)m.Kind;
                if (k >= 0 && k < sim.VolumeByKind.Length) sim.VolumeByKind[k] += m.Volume;
                sim.SolidVolume += m.Volume;
            }

            int total = 0;
            // The number of boxes before splitting decides how coarse the splitting is.
            for (int i = 0; i < members.Count; i++) if (members[i] != null) total += members[i].Boxes.Count;

            // 块越多切得越粗，防止块数爆炸。
            int maxSplit = total > 1400 ? 2 : (total > 500 ? 3 : 4);
            // For example, 600 boxes give up to 3 pieces per box at a target length of 1.7. 1500
            // boxes give up to 2 pieces at 2.4. 200 boxes give up to 4 pieces at 1.7.
            double target = total > 1400 ? 2.4 : 1.7;

            var pieces = new List<BoxSolid>(total + 8);
            for (int i = 0; i < members.Count; i++)
            {
                MemberSolid m = members[i];
                if (m == null) continue;
                for (int b = 0; b < m.Boxes.Count; b++) Split(m.Boxes[b], target, maxSplit, pieces);
            }
            // With no pieces, only the volume fields and MemberCount are set.
            if (pieces.Count == 0) return sim;

            // ---- 几何中心 + 高度范围 ----
            double minZ = double.MaxValue, maxZ = double.MinValue;
            // The centroid averages the finite piece centers. The Z range of those centers later
            // sets each piece's delay and the height span.
            Vec3 centroid = Vec3.Zero;
            int counted = 0;
            for (int i = 0; i < pieces.Count; i++)
            {
                if (!pieces[i].Center.Finite()) continue; // 异常值：从计数里排除，不拖着整个中心跑
                centroid += pieces[i].Center;
                counted++;
                if (pieces[i].Center.Z < minZ) minZ = pieces[i].Center.Z;
                if (pieces[i].Center.Z > maxZ) maxZ = pieces[i].Center.Z;
            }
            if (counted == 0) return sim;
            centroid *= 1.0 / counted;

            var chunks = new List<Chunk>(pieces.Count);
            // Every rng.Range call below advances one shared sequence in sorted-piece order.
            // Adding, removing or reordering calls changes the poses of all later pieces for the
            // same seed.
            var rng = new Rng(seed == 0 ? 1 : seed);

            // 地面 = 所有块的最低点。
            double baseZ = double.MaxValue;
            // tmp is an eight-corner scratch array that WriteCorners, DropTo and CoverChunk reuse
            // for one box at a time.
            var tmp = new Vec3[8];
            // The ground level is the lowest corner of any piece in its start pose, not the lowest
            // center.
            for (int i = 0; i < pieces.Count; i++)
            {
                BoxSolid b = pieces[i];
                Quat q = Quat.FromAxes(b.Ax, b.Ay, b.Az);
                WriteCorners(b.Center, q, b.Half, tmp);
                for (int k = 0; k < 8; k++) if (tmp[k].Z < baseZ) baseZ = tmp[k].Z;
            }
            if (double.IsInfinity(baseZ) || double.IsNaN(baseZ)) baseZ = 0;

            // ---- 楼层标高（用来分板的塌落高度）----
            var levels = new List<double>();
            // Slab and roof centers snap to a 0.25 grid, and equal snapped values merge into one
            // level. For example, 3.05 and 3.12 both give 3.0, while 3.20 gives 3.25, which is a
            // separate level.
            for (int i = 0; i < pieces.Count; i++)
            {
                if (pieces[i].Kind != MemberKind.Slab && pieces[i].Kind != MemberKind.Roof) continue;
                double z = Math.Round(pieces[i].Center.Z / 0.25) * 0.25;
                bool dup = false;
                for (int j = 0; j < levels.Count; j++) if (Math.Abs(levels[j] - z) < 0.20) { dup = true; break; }
                if (!dup) levels.Add(z);
            }
            // Sorting puts the lowest level at index 0, so StoryIndex counts stories upward.
            levels.Sort();

            // Pieces are sorted by phase (columns and walls first, slabs and roofs last,
            // everything else in between) and then by ascending center Z. Chunks, colors and
            // random draws all follow this order.
            var order = new List<int>(pieces.Count);
            for (int i = 0; i < pieces.Count; i++) order.Add(i);
            order.Sort(delegate(int a, int b)
            {
                int pa = Phase(pieces[a].Kind), pb = Phase(pieces[b].Kind);
                if (pa != pb) return pa - pb;
                return pieces[a].Center.Z.CompareTo(pieces[b].Center.Z);
            });

            // The span has a minimum of 0.5, so flat models do not divide by a tiny height.
            double span = Math.Max(0.5, maxZ - minZ);
            for (int o = 0; o < order.Count; o++)
            {
                BoxSolid b = pieces[order[o]];
                // Degenerate or non-finite pieces are skipped before any random draw, so they use
                // no Rng values and produce no chunk.
                if (!b.Center.Finite() || b.Half.X < 1e-4 || b.Half.Y < 1e-4 || b.Half.Z < 1e-4) continue;

                Chunk c = new Chunk();
                c.Kind = b.Kind;
                c.SourceId = b.SourceId;
                c.Half = b.Half;
                c.StartRot = Quat.FromAxes(b.Ax, b.Ay, b.Az);
                c.StartPos = b.Center;
                // The colour variation depends on the piece's sorted position and the seed.
                c.Color = Vary(BaseColor(b.Kind), o + seed * 13);
                // The delay grows linearly from 0 at the lowest center to 0.45 at the highest.
                // With centers from 0 to 9, a center at 4.5 gets 0.225.
                c.Delay = 0.45 * Clamp01((b.Center.Z - minZ) / span);

                // PoseEnd sets the end rotation and position. After it, only the Z of the end
                // position is changed.
                PoseEnd(c, b, centroid, ref rng);

                // Slabs and roofs stack at 0.62 per story above the ground, plus up to 0.05 of
                // jitter, so the third level lands near baseZ + 1.24. Beams and stairs land up to
                // 0.28 above the ground. All other kinds land on the ground itself.
                double floor = baseZ;
                if (c.Kind == MemberKind.Slab || c.Kind == MemberKind.Roof)
                    floor = baseZ + StoryIndex(levels, b.Center.Z) * 0.62 + rng.Range(0, 0.05);
                else if (c.Kind == MemberKind.Beam || c.Kind == MemberKind.Stair)
                    floor = baseZ + rng.Range(0, 0.28);

                // The piece is shifted up or down so that its lowest end-pose corner sits exactly
                // on the floor.
                DropTo(c, floor, tmp);
                chunks.Add(c);
            }

            // ---- 塌后体积 ----
            var field = new HeightField(0.40);
            // Each chunk raises the 0.40 cells under its end pose to its top height above the
            // ground. Overlaps keep the maximum, so the volume is that of the pile's outer
            // envelope, including gaps underneath.
            for (int i = 0; i < chunks.Count; i++) CoverChunk(field, chunks[i], baseZ, tmp);

            sim.Chunks = chunks.ToArray();
            sim.BaseZ = baseZ;
            sim.PileVolume = field.Volume();
            sim.PileHeight = field.MaxHeight();
            // FrameView reads Chunks and BaseZ, so it must run after both are set.
            FrameView(sim);
            return sim;
        }

        /// <summary>
        /// The phase is the first sort key in Build. Any kind not named here gets 1.
        /// </summary>
        private static int Phase(MemberKind k)
        {
            if (k == MemberKind.Column || k == MemberKind.Wall || k == MemberKind.ArchWall) return 0;
            if (k == MemberKind.Slab || k == MemberKind.Roof) return 2;
            return 1;
        }

        // ================================================================
        // 切块：只切标了 SplitAlongLongest 且够长的件，其余原样放
        // ================================================================
        private static void Split(BoxSolid box, double target, int maxSplit, List<BoxSolid> dest)
        {
            // Non-finite boxes are dropped. Boxes not marked for splitting are added as the same
            // instance.
            if (box == null || !box.Center.Finite()) return;
            if (!box.SplitAlongLongest) { dest.Add(box); return; }

            // The longest full extent picks the split axis. On a tie, the earlier axis wins.
            double ex = box.Half.X * 2, ey = box.Half.Y * 2, ez = box.Half.Z * 2;
            int axis = 0;
            double longest = ex;
            if (ey > longest) { axis = 1; longest = ey; }
            if (ez > longest) { axis = 2; longest = ez; }

            // Math.Round rounds halves to even. With target 1.7, a length of 6.0 gives round(3.53)
            // = 4 before the cap. A length of 2.2 gives 1 and stays whole. A length of 2.6 gives
            // 2, and since 2.6 is at least 2.125 it is split.
            int n = (int)Math.Round(longest / target);
            if (n < 1) n = 1;
            if (n > maxSplit) n = maxSplit;   // 大模型防爆：再长也不切细
            if (n == 1 || longest < target * 1.25) { dest.Add(box); return; }

            Vec3 dir = axis == 0 ? box.Ax : (axis == 1 ? box.Ay : box.Az);
            double halfLen = longest * 0.5;
            // Pieces are equal and centered along the box's own axis. For 2.6 split into 2, each
            // piece is 1.3 long, with centers at -0.65 and +0.65.
            double seg = longest / n;
            for (int i = 0; i < n; i++)
            {
                BoxSolid s = new BoxSolid();
                s.Kind = box.Kind;
                s.SourceId = box.SourceId;
                s.Ax = box.Ax; s.Ay = box.Ay; s.Az = box.Az;
                s.Half = box.Half;
                if (axis == 0) s.Half.X = seg * 0.5;
                else if (axis == 1) s.Half.Y = seg * 0.5;
                else s.Half.Z = seg * 0.5;
                s.Center = box.Center + dir * (-halfLen + seg * (i + 0.5));
                // Pieces are marked so they are never split again.
                s.SplitAlongLongest = false;
                dest.Add(s);
            }
        }

        // ================================================================
        // 每种构件自己的倒塌姿态
        // ================================================================
        private static void PoseEnd(Chunk chunk, BoxSolid box, Vec3 centroid, ref Rng rng)
        {
            // The end pose starts as the start pose, and each branch below replaces it.
            chunk.EndRot = chunk.StartRot;
            chunk.EndPos = chunk.StartPos;

            // These are the box's local axes in world space, taken from its start rotation.
            Vec3 ax = chunk.StartRot.Rotate(Vec3.UnitX);
            Vec3 ay = chunk.StartRot.Rotate(Vec3.UnitY);
            Vec3 az = chunk.StartRot.Rotate(Vec3.UnitZ);

            if (chunk.Kind == MemberKind.Column)
            {
                // 柱：以底面中点为铰链向外翻倒
                Vec3 outward = new Vec3(box.Center.X - centroid.X, box.Center.Y - centroid.Y, 0);
                // A column falls horizontally away from the centroid. Within 0.3 of the centroid
                // (squared length 0.09), a random horizontal direction is used instead.
                if (outward.Length2 < 0.09) outward = new Vec3(rng.Range(-1, 1), rng.Range(-1, 1), 0);
                outward = outward.Normalized();
                // The tilt axis is horizontal and at right angles to the fall direction. The angle
                // of 1.22 to 1.52 rad turns about the center of the bottom face.
                Vec3 axisOfTilt = Vec3.Cross(Vec3.UnitZ, outward);
                if (axisOfTilt.Length2 < 1e-8) axisOfTilt = Vec3.UnitX;
                double tilt = rng.Range(1.22, 1.52); // rad
                Quat qT = Quat.FromAxisAngle(axisOfTilt, tilt);
                Vec3 pivot = Bottom(box.Center, ax, ay, az, box.Half);
                Apply(chunk, qT, pivot);
                // The sign of the rotation is not worked out ahead of time. The positive angle is
                // tried first, and if the top face moves against the fall direction, the negative
                // angle replaces it.
                if (!MovedToward(chunk, qT, pivot, outward, ax, ay, az, box.Half))
                    Apply(chunk, Quat.FromAxisAngle(axisOfTilt, -tilt), pivot);
            }
            else if (chunk.Kind == MemberKind.Wall || chunk.Kind == MemberKind.ArchWall)
            {
                // 墙：朝最薄的水平方向翻倒
                int thin = ThinnestHorizontal(ax, ay, az, box.Half);
                // A wall falls along its thinnest horizontal axis, flattened and flipped to point
                // away from the centroid.
                Vec3 dir = Axis(ax, ay, az, thin); dir.Z = 0;
                if (dir.Length2 < 1e-8) dir = new Vec3(1, 0, 0);
                dir = dir.Normalized();
                Vec3 toC = new Vec3(box.Center.X - centroid.X, box.Center.Y - centroid.Y, 0);
                if (Vec3.Dot(dir, toC) < 0) dir = -dir;

                // The tilt axis is the wall's other horizontal axis. If that axis is mostly
                // vertical (|Z| > 0.6), az is used instead, and a cross product is the fallback
                // when the flattened axis vanishes.
                int long_ = thin == 0 ? 1 : 0;
                if (Math.Abs(Axis(ax, ay, az, long_).Z) > 0.6) long_ = 2;
                Vec3 axisOfTilt = Axis(ax, ay, az, long_); axisOfTilt.Z = 0;
                if (axisOfTilt.Length2 < 1e-8) axisOfTilt = Vec3.Cross(Vec3.UnitZ, dir);
                // The range reaches 1.85 rad, so a wall can turn past flat.
                double tilt = rng.Range(1.35, 1.85); // rad

                Vec3 pivot = Bottom(box.Center, ax, ay, az, box.Half);
                Quat qT = Quat.FromAxisAngle(axisOfTilt, tilt);
                Apply(chunk, qT, pivot);
                if (!MovedToward(chunk, qT, pivot, dir, ax, ay, az, box.Half))
                    Apply(chunk, Quat.FromAxisAngle(axisOfTilt, -tilt), pivot);
            }
            else
            {
                // 板 / 梁：整块向下掉，略带倾斜
                Vec3 hs = new Vec3(rng.Range(-1, 1), rng.Range(-1, 1), 0).Normalized();
                // Every other kind drops about its own center with a small tilt about a random
                // horizontal axis. Slabs and roofs tilt 0.05 to 0.18 rad and the rest tilt 0.35 to
                // 0.85 rad.
                double laid = chunk.Kind == MemberKind.Slab || chunk.Kind == MemberKind.Roof
                              ? rng.Range(0.05, 0.18) : rng.Range(0.35, 0.85);
                Quat tilt = Quat.FromAxisAngle(hs, laid);
                Quat yaw = Quat.FromAxisAngle(Vec3.UnitZ, rng.Range(-0.35, 0.35));
                // The roll angle is drawn for every kind, but only beams and stairs use it.
                Quat roll = Quat.FromAxisAngle(ax.Length2 < 1e-8 ? Vec3.UnitX : ax, rng.Range(-0.4, 0.4));
                // The turns are combined as yaw × tilt × roll, with roll left out except for beams
                // and stairs.
                Quat all = Quat.Mul(yaw, Quat.Mul(tilt, (chunk.Kind == MemberKind.Beam || chunk.Kind == MemberKind.Stair) ? roll : Quat.Identity));
                Apply(chunk, all, box.Center);
                // The horizontal slide is up to 0.55 for beams and stairs and up to 0.28
                // otherwise. The vertical position is set later by DropTo.
                double slide = chunk.Kind == MemberKind.Beam || chunk.Kind == MemberKind.Stair ? 0.55 : 0.28;
                chunk.EndPos = chunk.EndPos + new Vec3(rng.Range(-slide, slide), rng.Range(-slide, slide), 0);
            }
        }

        /// <summary>
        /// The rotation always starts from the start pose, so a second call replaces the first
        /// instead of adding to it.
        /// </summary>
        private static void Apply(Chunk chunk, Quat q, Vec3 pivot)
        {
            chunk.EndRot = Quat.Mul(q, chunk.StartRot);
            chunk.EndPos = pivot + q.Rotate(chunk.StartPos - pivot);
        }

        /// <summary>转动之后，最上面那个面的中心有没有朝 dir 这边跑出去。</summary>
        private static bool MovedToward(Chunk chunk, Quat q, Vec3 pivot, Vec3 dir, Vec3 ax, Vec3 ay, Vec3 az, Vec3 half)
        {
            // The axis closest to vertical is turned to point upward, so lowCenter0 is the center
            // of the top face. The test returns true when that point's move has a component along
            // dir of zero or more.
            Vec3 an = ax; double l = half.X;
            if (Math.Abs(ay.Z) > Math.Abs(an.Z)) { an = ay; l = half.Y; }
            if (Math.Abs(az.Z) > Math.Abs(an.Z)) { an = az; l = half.Z; }
            if (Vec3.Dot(an, Vec3.UnitZ) < 0) an = -an;
            Vec3 lowCenter0 = chunk.StartPos + an * l;
            Vec3 lowCenter1 = pivot + q.Rotate(lowCenter0 - pivot);
            return Vec3.Dot(lowCenter1 - lowCenter0, dir) >= 0;
        }

        /// <summary>
        /// Uses the same most-vertical axis choice, with ties going to ax and then ay, and steps
        /// down to the center of the bottom face.
        /// </summary>
        private static Vec3 Bottom(Vec3 center, Vec3 ax, Vec3 ay, Vec3 az, Vec3 half)
        {
            Vec3 an = ax; double l = half.X;
            if (Math.Abs(ay.Z) > Math.Abs(an.Z)) { an = ay; l = half.Y; }
            if (Math.Abs(az.Z) > Math.Abs(an.Z)) { an = az; l = half.Z; }
            if (Vec3.Dot(an, Vec3.UnitZ) < 0) an = -an;
            return center - an * l;
        }

        /// <summary>
        /// Axes with |Z| above 0.65 count as vertical and are skipped. The smallest half-extent
        /// among the rest wins, and if every axis is skipped the result is 0.
        /// </summary>
        private static int ThinnestHorizontal(Vec3 ax, Vec3 ay, Vec3 az, Vec3 half)
        {
            int best = 0;
            double min = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                Vec3 axis = Axis(ax, ay, az, i);
                if (Math.Abs(axis.Z) > 0.65) continue;              // 竖着的那一向不算
                double L = (i == 0 ? half.X : (i == 1 ? half.Y : half.Z));
                if (L < min) { min = L; best = i; }
            }
            return best;
        }

        private static Vec3 Axis(Vec3 ax, Vec3 ay, Vec3 az, int i)
        {
            if (i == 0) return ax;
            if (i == 1) return ay;
            return az;
        }

        /// <summary>
        /// Returns the index of the nearest level. Ties keep the lower index, and an empty list
        /// gives 0.
        /// </summary>
        private static int StoryIndex(List<double> levels, double z)
        {
            if (levels == null || levels.Count == 0) return 0;
            int best = 0;
            double bd = double.MaxValue;
            for (int i = 0; i < levels.Count; i++)
            {
                double d = Math.Abs(levels[i] - z);
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        // ================================================================
        // 体积：高度场
        // ================================================================
        private static void CoverChunk(HeightField field, Chunk chunk, double baseZ, Vec3[] corners)
        {
            // The world bounds of the end pose choose which height cells to sample.
            WriteCorners(chunk.EndPos, chunk.EndRot, chunk.Half, corners);
            double minX, maxX, minY, maxY, minZ, maxZ;
            Bounds(corners, out minX, out maxX, out minY, out maxY, out minZ, out maxZ);

            Vec3 ax = chunk.EndRot.Rotate(Vec3.UnitX);
            Vec3 ay = chunk.EndRot.Rotate(Vec3.UnitY);
            Vec3 az = chunk.EndRot.Rotate(Vec3.UnitZ);

            double cell = field.Cell;
            int i0 = (int)Math.Floor(minX / cell), i1 = (int)Math.Floor(maxX / cell);
            int j0 = (int)Math.Floor(minY / cell), j1 = (int)Math.Floor(maxY / cell);
            // A chunk whose footprint spans more than 80 cell steps on an axis (about 32 at 0.40
            // per cell) adds nothing to the height field.
            if (i1 - i0 > 80 || j1 - j0 > 80) return;

            for (int i = i0; i <= i1; i++)
            {
                for (int j = j0; j <= j1; j++)
                {
                    // Each cell is sampled at its center. Passing px twice makes Raise touch only
                    // that one cell, and heights below the ground are clipped to 0 inside Raise.
                    double px = (i + 0.5) * cell, py = (j + 0.5) * cell;
                    double topZ;
                    if (!TryTop(chunk.EndPos, ax, ay, az, chunk.Half, px, py, out topZ)) continue;
                    field.Raise(px, px, py, py, topZ - baseZ);
                }
            }
        }

        /// <summary>
        /// Intersects the vertical line at (x, y) with the box's three slabs. The top of the
        /// resulting Z interval is the box surface above that point.
        /// </summary>
        private static bool TryTop(Vec3 center, Vec3 ax, Vec3 ay, Vec3 az, Vec3 half,
                                   double x, double y, out double topZ)
        {
            topZ = 0;
            double zLo = double.NegativeInfinity, zHi = double.PositiveInfinity;
            if (!Constrain(ax, half.X, center, x, y, ref zLo, ref zHi)) return false;
            if (!Constrain(ay, half.Y, center, x, y, ref zLo, ref zHi)) return false;
            if (!Constrain(az, half.Z, center, x, y, ref zLo, ref zHi)) return false;
            if (double.IsInfinity(zHi) || double.IsInfinity(zLo) || zLo > zHi) return false;
            topZ = zHi;
            return true;
        }

        /// <summary>
        /// The slab rule is |axis·(p − center)| ≤ half. This equals a·z + b with a = axis.Z, which
        /// is solved for z and swapped when a is negative. A horizontal axis gives no Z limit and
        /// only checks whether the line passes through the slab.
        /// </summary>
        private static bool Constrain(Vec3 axis, double half, Vec3 center, double x, double y, ref double zLo, ref double zHi)
        {
            double a = axis.Z;
            double b = axis.X * (x - center.X) + axis.Y * (y - center.Y) - axis.Z * center.Z;
            if (Math.Abs(a) < 1e-8) return Math.Abs(b) <= half + 1e-6;
            double p = (-half - b) / a, q = (half - b) / a;
            double lo = p < q ? p : q, hi = p < q ? q : p;
            if (lo > zLo) zLo = lo;
            if (hi < zHi) zHi = hi;
            return zLo <= zHi + 1e-6;
        }

        // ================================================================
        // 落地 + 角点 + 镜头
        // ================================================================
        private static void DropTo(Chunk chunk, double targetMinZ, Vec3[] corners)
        {
            // Only the vertical position changes, so the horizontal slide and the rotation from
            // PoseEnd stay as they are.
            WriteCorners(chunk.EndPos, chunk.EndRot, chunk.Half, corners);
            double m = corners[0].Z;
            for (int i = 1; i < corners.Length; i++) if (corners[i].Z < m) m = corners[i].Z;
            chunk.EndPos.Z += targetMinZ - m;
        }

        /// <summary>
        /// dest needs room for 8 entries. Bits i, j and k pick the sign of the X, Y and Z
        /// half-extents before rotation.
        /// </summary>
        public static void WriteCorners(Vec3 pos, Quat rot, Vec3 half, Vec3[] dest)
        {
            int n = 0;
            for (int i = 0; i < 2; i++) for (int j = 0; j < 2; j++) for (int k = 0; k < 2; k++)
            {
                Vec3 local = new Vec3(i == 0 ? -half.X : half.X, j == 0 ? -half.Y : half.Y, k == 0 ? -half.Z : half.Z);
                dest[n++] = pos + rot.Rotate(local);
            }
        }

        private static void Bounds(Vec3[] c, out double minX, out double maxX, out double minY, out double maxY, out double minZ, out double maxZ)
        {
            minX = maxX = c[0].X; minY = maxY = c[0].Y; minZ = maxZ = c[0].Z;
            for (int i = 1; i < c.Length; i++)
            {
                if (c[i].X < minX) minX = c[i].X; if (c[i].X > maxX) maxX = c[i].X;
                if (c[i].Y < minY) minY = c[i].Y; if (c[i].Y > maxY) maxY = c[i].Y;
                if (c[i].Z < minZ) minZ = c[i].Z; if (c[i].Z > maxZ) maxZ = c[i].Z;
            }
        }

        /// <summary>
        /// The bounds cover every chunk's start and end pose. The target sits at the horizontal
        /// middle, 35% of the height above the ground (using at least 0.5 for that height). The
        /// radius is half the diagonal, with a minimum of 2.
        /// </summary>
        private static void FrameView(Simulation sim)
        {
            if (sim.Chunks.Length == 0) return;
            Vec3[] corners = new Vec3[8];
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                Accumulate(c.StartPos, c.StartRot, c.Half, corners, ref minX, ref maxX, ref minY, ref maxY, ref minZ, ref maxZ);
                Accumulate(c.EndPos, c.EndRot, c.Half, corners, ref minX, ref maxX, ref minY, ref maxY, ref minZ, ref maxZ);
            }
            sim.ViewTarget = new Vec3((minX + maxX) * 0.5, (minY + maxY) * 0.5, sim.BaseZ + Math.Max(0.5, maxZ - sim.BaseZ) * 0.35);
            double dx = maxX - minX, dy = maxY - minY, dz = maxZ - minZ;
            sim.ViewRadius = 0.5 * Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (sim.ViewRadius < 2) sim.ViewRadius = 2;
        }

        private static void Accumulate(Vec3 pos, Quat rot, Vec3 half, Vec3[] corners,
                                       ref double minX, ref double maxX, ref double minY, ref double maxY, ref double minZ, ref double maxZ)
        {
            WriteCorners(pos, rot, half, corners);
            for (int i = 0; i < 8; i++)
            {
                if (corners[i].X < minX) minX = corners[i].X; if (corners[i].X > maxX) maxX = corners[i].X;
                if (corners[i].Y < minY) minY = corners[i].Y; if (corners[i].Y > maxY) maxY = corners[i].Y;
                if (corners[i].Z < minZ) minZ = corners[i].Z; if (corners[i].Z > maxZ) maxZ = corners[i].Z;
            }
        }

        private static double Clamp01(double v) { if (v < 0) return 0; if (v > 1) return 1; return v; }

        /// <summary>
        /// Colors are packed ARGB integers. unchecked is needed because the constants are larger
        /// than int.MaxValue.
        /// </summary>
        public static int BaseColor(MemberKind k)
        {
            switch (k)
            {
                case MemberKind.Column:  return unchecked((int)0xFFB0A89A);
                case MemberKind.Beam:    return unchecked((int)0xFF948470);
                case MemberKind.Slab:    return unchecked((int)0xFFC4BEB2);
                case MemberKind.Wall:    return unchecked((int)0xFF9E968C);
                case MemberKind.ArchWall:return unchecked((int)0xFFCEC4B0);
                case MemberKind.Stair:   return unchecked((int)0xFF847A70);
                default:                 return unchecked((int)0xFF7A6C62);
            }
        }

        /// <summary>
        /// For n ≥ 0, d lies in -15..15. For example, n = 0 gives -15, n = 1 gives 2 and n = 2
        /// gives -12. Red and green shift by d and blue by d / 2, truncated, each clamped to
        /// 0..255, and alpha is set to 0xFF.
        /// </summary>
        private static int Vary(int argb, int n)
        {
            int d = (n * 17) % 31 - 15;
            int r = Clamp8(((argb >> 16) & 0xFF) + d);
            int g = Clamp8(((argb >> 8) & 0xFF) + d);
            int b = Clamp8(((argb) & 0xFF) + d / 2);
            return unchecked((int)0xFF000000 | (r << 16) | (g << 8) | b);
        }

        private static int Clamp8(int v) { if (v < 0) return 0; if (v > 255) return 255; return v; }

        /// <summary>
        /// A sparse grid of column heights. Cells never raised count as zero.
        /// </summary>
        private sealed class HeightField
        {
            private readonly double _cell;
            private double _max;
            private readonly Dictionary<long, double> _h = new Dictionary<long, double>();

            public HeightField(double cell) { _cell = cell; }
            public double Cell { get { return _cell; } }

            /// <summary>
            /// Each cell keeps the highest top it has seen, and _max tracks the highest over all
            /// cells. A top of 0 on an untouched cell stores no entry.
            /// </summary>
            public void Raise(double minX, double maxX, double minY, double maxY, double top)
            {
                if (top < 0) top = 0;
                int i0, i1, j0, j1;
                if (!Range(minX, maxX, minY, maxY, out i0, out i1, out j0, out j1)) return;
                for (int i = i0; i <= i1; i++)
                {
                    for (int j = j0; j <= j1; j++)
                    {
                        long key = Key(i, j);
                        double prev;
                        _h.TryGetValue(key, out prev);
                        if (top > prev) _h[key] = top;
                        if (top > _max) _max = top;
                    }
                }
            }

            /// <summary>
            /// Adds up the heights and multiplies by the cell area. Heights 1.0, 0.5 and 0.5 at a
            /// cell size of 0.40 give 2.0 × 0.16 = 0.32.
            /// </summary>
            public double Volume()
            {
                double s = 0;
                foreach (double h in _h.Values) s += h;
                return s * _cell * _cell;
            }

            public double MaxHeight() { return _max; }

            /// <summary>
            /// Reversed bounds are swapped. Spans wider than 280 cells are rejected, and nothing is
            /// raised.
            /// </summary>
            private bool Range(double minX, double maxX, double minY, double maxY, out int i0, out int i1, out int j0, out int j1)
            {
                i0 = (int)Math.Floor(minX / _cell); i1 = (int)Math.Floor(maxX / _cell);
                j0 = (int)Math.Floor(minY / _cell); j1 = (int)Math.Floor(maxY / _cell);
                if (i1 < i0) { int t = i0; i0 = i1; i1 = t; }
                if (j1 < j0) { int t = j0; j0 = j1; j1 = t; }
                if (i1 - i0 > 280 || j1 - j0 > 280) return false;
                return true;
            }

            /// <summary>
            /// x goes in the high 32 bits and y, read as unsigned, in the low 32 bits. A negative y
            /// therefore cannot sign-extend over x, and different cells get different keys.
            /// </summary>
            private static long Key(int x, int y) { return ((long)x << 32) | (uint)y; }
        }
    }
}
