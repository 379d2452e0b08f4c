using System;
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// Pure geometry behind the damaged pile. No UI, no solver and no MIBEZO
    /// call, so every rule here is testable on its own.
    /// </summary>
    public static class DebrisRest
    {
        /// <summary>
        /// Rubble waits on what carries it. The tops of the zone members are
        /// recorded first; each dropped piece then takes a tilted pose and is
        /// lowered onto the highest recorded top below its reach, or onto the
        /// ground, and its own top is recorded for the pieces that follow.
        /// </summary>
        public static void Place(Simulation sim, DamageView damage)
        {
            // A null input leaves RestPos and RestRot untouched, so they may still hold the poses
            // from an earlier call.
            if (sim == null || sim.Chunks == null || damage == null || damage.Role == null)
                return;
            int count = sim.Chunks.Length;
            // These arrays are indexed by chunk. Entries for chunks that are not dropped keep the
            // default zero vector and zero quaternion.
            damage.RestPos = new Vec3[count];
            damage.RestRot = new Quat[count];

            // The grid cells are 0.45 m. A 2 m wide footprint covers about 5 cells per axis.
            Tops above = new Tops(0.45);
            Vec3[] c = new Vec3[8];
            for (int i = 0; i < count; i++)
            {
                Chunk ch = sim.Chunks[i];
                // Only zone members start as surfaces. Their tops come from the start pose, before
                // anything moves.
                if (ch == null || i >= damage.Role.Length || damage.Role[i] != DropRole.Zone) continue;
                CollapseEngine.WriteCorners(ch.StartPos, ch.StartRot, ch.Half, c);
                double top = c[0].Z;
                for (int k = 1; k < 8; k++) if (c[k].Z > top) top = c[k].Z;
                double minX, maxX, minY, maxY, minZ, maxZ;
                Bounds(c, out minX, out maxX, out minY, out maxY, out minZ, out maxZ);
                above.Add(minX, maxX, minY, maxY, top);
            }

            // Lowest first, so a piece can land on those already placed.
            List<int> order = new List<int>();
            for (int i = 0; i < count; i++)
                if (sim.Chunks[i] != null && i < damage.Role.Length && damage.Role[i] == DropRole.Drop)
                    order.Add(i);
            // BottomZ writes into the shared corner buffer c. That is fine here because nothing
            // else reads c while the sort runs.
            order.Sort(delegate(int a, int b)
            {
                return BottomZ(sim.Chunks[a], c).CompareTo(BottomZ(sim.Chunks[b], c));
            });

            for (int n = 0; n < order.Count; n++)
            {
                int id = order[n];
                Chunk ch = sim.Chunks[id];
                // A piece may only land on tops up to 0.35 m above its own starting bottom.
                // Anything higher counts as overhead, not as support.
                double limit = BottomZ(ch, c) + 0.35;
                Quat q = Lay(ch, id);
                Vec3 p = ch.StartPos;
                // The footprint is taken after the tilt, so a slab turned a quarter shows a narrow
                // footprint in plan.
                CollapseEngine.WriteCorners(p, q, ch.Half, c);
                double minX, maxX, minY, maxY, minZ, maxZ;
                Bounds(c, out minX, out maxX, out minY, out maxY, out minZ, out maxZ);
                double rest = above.Highest(minX, maxX, minY, maxY, limit, sim.BaseZ);
                // The 0.02 m gap keeps the resting bottom just above the support, so the two do
                // not touch exactly.
                p.Z += (rest + 0.02) - minZ;

                damage.RestPos[id] = p;
                damage.RestRot[id] = q;

                // The corners are written again at the lowered pose, so the top recorded for later
                // pieces is where this piece actually rests.
                CollapseEngine.WriteCorners(p, q, ch.Half, c);
                Bounds(c, out minX, out maxX, out minY, out maxY, out minZ, out maxZ);
                above.Add(minX, maxX, minY, maxY, maxZ);
            }
        }

        private static double BottomZ(Chunk chunk, Vec3[] corners)
        {
            CollapseEngine.WriteCorners(chunk.StartPos, chunk.StartRot, chunk.Half, corners);
            double bottom = corners[0].Z;
            for (int k = 1; k < 8; k++) if (corners[k].Z < bottom) bottom = corners[k].Z;
            return bottom;
        }

        /// <summary>
        /// Tilts the chunk about a horizontal axis at right angles to its longest half-axis. The
        /// angle depends on the kind, and the sign depends on the parity of index+SourceId.
        /// </summary>
        private static Quat Lay(Chunk chunk, int index)
        {
            Vec3 ax = chunk.StartRot.Rotate(Vec3.UnitX);
            Vec3 ay = chunk.StartRot.Rotate(Vec3.UnitY);
            Vec3 az = chunk.StartRot.Rotate(Vec3.UnitZ);

            int axis = 0;
            double longest = chunk.Half.X;
            if (chunk.Half.Y > longest) { axis = 1; longest = chunk.Half.Y; }
            if (chunk.Half.Z > longest) { axis = 2; longest = chunk.Half.Z; }
            Vec3 anchor = axis == 1 ? ay : axis == 2 ? az : ax;
            // The anchor is flipped to point upward, so the axis built from it keeps the same
            // sense for either sign of the member axis.
            Vec3 lift = anchor.Z < 0 ? -anchor : anchor;
            Vec3 along = Vec3.Cross(Vec3.UnitZ, lift);
            // A member whose longest axis is vertical has no horizontal perpendicular, so it falls
            // back to tilting about world X.
            if (along.Length2 < 1e-8) along = Vec3.UnitX;

            // Plates and walls turn a quarter about their length, beams and
            // stairs turn part way, anything else leans a little.
            double angle = 0.06;
            if (chunk.Kind == MemberKind.Slab || chunk.Kind == MemberKind.Wall || chunk.Kind == MemberKind.ArchWall)
                angle = 1.5708;
            else if (chunk.Kind == MemberKind.Beam || chunk.Kind == MemberKind.Stair)
                angle = 0.45;
            // Alternating the sign makes neighbouring pieces lean in opposite directions, while
            // the same inputs always give the same pose.
            if (((index + chunk.SourceId) & 1) == 1) angle = -angle;

            return Quat.Mul(Quat.FromAxisAngle(along, angle), chunk.StartRot);
        }

        private static void Bounds(Vec3[] c, out double minX, out double maxX,
                                   out double minY, out double maxY,
                                   out double minZ, out double maxZ)
        {
            minX = maxX = c[0].X; minY = maxY = c[0].Y; minZ = maxZ = c[0].Z;
            for (int k = 1; k < c.Length; k++)
            {
                if (c[k].X < minX) minX = c[k].X; if (c[k].X > maxX) maxX = c[k].X;
                if (c[k].Y < minY) minY = c[k].Y; if (c[k].Y > maxY) maxY = c[k].Y;
                if (c[k].Z < minZ) minZ = c[k].Z; if (c[k].Z > maxZ) maxZ = c[k].Z;
            }
        }

        /// <summary>
        /// Tops already placed, kept on a coarse XY grid. A footprint wider
        /// than 80 cells is not recorded.
        /// </summary>
        private sealed class Tops
        {
            private readonly double _cell;
            private readonly Dictionary<long, List<double>> _z = new Dictionary<long, List<double>>();

            public Tops(double cell) { _cell = cell; }

            public void Add(double minX, double maxX, double minY, double maxY, double z)
            {
                // Floor, not a cast, so negative coordinates go to the correct cells. −0.1/0.45
                // goes to cell −1, not 0.
                int x0 = (int)Math.Floor(minX / _cell), x1 = (int)Math.Floor(maxX / _cell);
                int y0 = (int)Math.Floor(minY / _cell), y1 = (int)Math.Floor(maxY / _cell);
                if (x1 < x0) { int t = x0; x0 = x1; x1 = t; }
                if (y1 < y0) { int t = y0; y0 = y1; y1 = t; }
                // A footprint spanning more than 80 cells (about 36 m) is skipped, so it can never
                // act as support.
                if (x1 - x0 > 80 || y1 - y0 > 80) return;
                for (int ix = x0; ix <= x1; ix++)
                    for (int iy = y0; iy <= y1; iy++)
                    {
                        // The X cell goes in the high 32 bits and the Y cell in the low 32 bits.
                        // The uint cast stops a negative iy from filling the high bits with sign
                        // bits.
                        long key = ((long)ix << 32) | (uint)iy;
                        List<double> list;
                        if (!_z.TryGetValue(key, out list))
                        {
                            list = new List<double>(2);
                            _z[key] = list;
                        }
                        list.Add(z);
                    }
            }

            /// <summary>
            /// Highest recorded top under the footprint that does not exceed
            /// the limit, or the ground when there is none. A footprint wider
            /// than 80 cells is searched over its middle 80.
            /// </summary>
            public double Highest(double minX, double maxX, double minY, double maxY,
                                  double limit, double ground)
            {
                int x0 = (int)Math.Floor(minX / _cell), x1 = (int)Math.Floor(maxX / _cell);
                int y0 = (int)Math.Floor(minY / _cell), y1 = (int)Math.Floor(maxY / _cell);
                if (x1 < x0) { int t = x0; x0 = x1; x1 = t; }
                if (y1 < y0) { int t = y0; y0 = y1; y1 = t; }
                // Cutting the search down to 81 cells per axis limits the cost of very long
                // pieces.
                if (x1 - x0 > 80) { int m = (x0 + x1) / 2; x0 = m - 40; x1 = m + 40; }
                if (y1 - y0 > 80) { int m = (y0 + y1) / 2; y0 = m - 40; y1 = m + 40; }
                // When nothing is recorded below the limit, the ground is the result.
                double best = ground;
                for (int ix = x0; ix <= x1; ix++)
                    for (int iy = y0; iy <= y1; iy++)
                    {
                        long key = ((long)ix << 32) | (uint)iy;
                        List<double> list;
                        if (!_z.TryGetValue(key, out list)) continue;
                        for (int n = 0; n < list.Count; n++)
                        {
                            double z = list[n];
                            if (z > limit) continue;
                            if (z > best) best = z;
                        }
                    }
                return best;
            }
        }
    }
}
