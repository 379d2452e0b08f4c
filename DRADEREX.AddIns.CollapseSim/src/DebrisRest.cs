using System;
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim {
    // Finds where damaged pieces come to rest. Pieces of role 0 settle by contact
    // against the role 2 members and the ground; a piece whose settled pose is not
    // finite or has drifted sideways is dropped onto the highest member top below it.
    public static class DebrisRest {
        // Grid of member tops: each cell keeps every top that covers it.
        sealed class Tops {
            /// <summary>
            /// Cell keys pack x into the high 32 bits and y into the low 32 bits.
            /// </summary>
            readonly double _cell;
            readonly Dictionary<long, List<double>> _z = new Dictionary<long, List<double>>();

            public Tops(double cell) {
                _cell = cell;
            }

            public void Add(double minX, double maxX, double minY, double maxY, double z) {
                // Floor, not a cast, so negative coordinates land in the correct cell.
                int x0 = (int)Math.Floor(minX / _cell), x1 = (int)Math.Floor(maxX / _cell);
                int y0 = (int)Math.Floor(minY / _cell), y1 = (int)Math.Floor(maxY / _cell);
                if (x1 < x0) {
                    int t = x0; x0 = x1; x1 = t;
                }
                if (y1 < y0) {
                    int t = y0; y0 = y1; y1 = t;
                }
                // A top wider than 80 cells, 36 m at 0.45 m cells, is left out and can never catch
                // a fallen piece.
                if (x1 - x0 > 80 || y1 - y0 > 80) {
                    return;    // too large to grid
                }
                for (int x = x0; x <= x1; x++) {
                    for (int y = y0; y <= y1; y++) {
                        // The uint cast stops a negative y from setting the high bits and clashing
                        // with x.
                        long key = ((long)x << 32) | (uint)y;
                        List<double> list;
                        if (!_z.TryGetValue(key, out list)) {
                            list = new List<double>(2);
                            _z[key] = list;
                        }
                        list.Add(z);
                    }
                }
            }

            // The highest top at or below the limit in this cell and its neighbours,
            // or the ground when there is none above it.
            public double At(double x, double y, double limit, double ground) {
                int cx = (int)Math.Floor(x / _cell), cy = (int)Math.Floor(y / _cell);
                double best = ground;
                // Neighbouring cells are searched too, so a point just past a top's edge still
                // finds it.
                for (int dx = -1; dx <= 1; dx++) {
                    for (int dy = -1; dy <= 1; dy++) {
                        List<double> list;
                        if (!_z.TryGetValue(Key(cx + dx, cy + dy), out list)) {
                            continue;
                        }
                        for (int i = 0; i < list.Count; i++) {
                            double z = list[i];
                            // Tops above the limit are ignored, so a piece never snaps up onto a
                            // member higher than itself.
                            if (z <= limit && z > best) {
                                best = z;
                            }
                        }
                    }
                }
                return best;
            }

            static long Key(int x, int y) {
                return ((long)x << 32) | (uint)y;
            }
        }

        // True when the chunk's box in its start pose lies within the radius of the point.
        public static bool HitsSphere(Chunk chunk, Vec3 point, double radius) {
            if (chunk == null || radius < 0) {
                return false;
            }
            // Puts the point into the chunk's box frame, where the box is axis-aligned about the
            // origin.
            Vec3 p = new Quat(chunk.StartRot.W, -chunk.StartRot.X, -chunk.StartRot.Y, -chunk.StartRot.Z).Rotate(point - chunk.StartPos);
            // Clamping negative parts to zero gives the distance from the box surface, zero
            // inside.
            double dx = Math.Abs(p.X) - chunk.Half.X, dy = Math.Abs(p.Y) - chunk.Half.Y, dz = Math.Abs(p.Z) - chunk.Half.Z;
            if (dx < 0) {
                dx = 0;
            }
            if (dy < 0) {
                dy = 0;
            }
            if (dz < 0) {
                dz = 0;
            }
            return dx * dx + dy * dy + dz * dz <= radius * radius;
        }

        // True when the point lies 0.2 to 4.5 m above the chunk's centre and within
        // the radius, at least 1.5 m, of it horizontally.
        public static bool UnderHole(Chunk chunk, Vec3 point, double radius) {
            if (chunk == null) {
                return false;
            }
            double dx = chunk.StartPos.X - point.X, dy = chunk.StartPos.Y - point.Y;
            double dz = point.Z - chunk.StartPos.Z;
            // Only chunk centres 0.2 to 4.5 m below the point count, roughly one storey under the
            // hit.
            if (dz < 0.2 || dz > 4.5) {
                return false;    // the hit is not level with this member at all
            }
            // Radius floored at 1.5 m so a small radius still takes in members directly below.
            double r = radius < 1.5 ? 1.5 : radius;
            return dx * dx + dy * dy <= r * r;
        }

        public static void Place(Simulation sim, DamageView damage) {
            if (sim == null || sim.Chunks == null || damage == null || damage.Role == null) {
                return;
            }
            int n = sim.Chunks.Length;
            // Arrays cover every chunk; entries for non-moving chunks stay default.
            damage.RestPos = new Vec3[n];
            damage.RestRot = new Quat[n];

            // Record the top of each role 2 member on the grid.
            Tops floors = new Tops(0.45);
            Vec3[] corners = new Vec3[8];
            for (int i = 0; i < n; i++) {
                Chunk a = sim.Chunks[i];
                if (a == null || i >= damage.Role.Length || damage.Role[i] != 2) {
                    continue;
                }
                CollapseEngine.WriteCorners(a.StartPos, a.StartRot, a.Half, corners);
                // The top is the highest corner, so a tilted member gives its upper edge.
                double top = corners[0].Z;
                for (int k = 1; k < 8; k++) {
                    if (corners[k].Z > top) {
                        top = corners[k].Z;
                    }
                }
                double minX, maxX, minY, maxY, minZ, maxZ;
                Bounds(corners, out minX, out maxX, out minY, out maxY, out minZ, out maxZ);
                floors.Add(minX, maxX, minY, maxY, top);
            }

            // Role 0 pieces move; role 2 members hold them.
            List<ContactSim.Body> bodies = new List<ContactSim.Body>();
            for (int i = 0; i < n; i++) {
                Chunk a = sim.Chunks[i];
                if (a == null || i >= damage.Role.Length) {
                    continue;
                }
                if (damage.Role[i] != 0 && damage.Role[i] != 2) {
                    continue;    // undamaged members keep their place
                }
                // Degenerate boxes are skipped; they would also make zero inertia before the
                // floors below.
                if (a.Half.X < 0.0001 || a.Half.Y < 0.0001 || a.Half.Z < 0.0001) {
                    continue;
                }
                bool dynamic = damage.Role[i] == 0;
                // Volume is 8 times the half sizes; 2400 kg per cubic metre. E.g. 0.2 by 0.2 by
                // 1.5 halves give 0.48 m3 and 1152 kg.
                double mass = 8 * a.Half.X * a.Half.Y * a.Half.Z * 2400.0;
                if (mass < 1.0) {
                    mass = 1.0;
                }
                ContactSim.Body body = new ContactSim.Body {
                    Index = i, Pos = a.StartPos, Half = a.Half, Rot = a.StartRot, Home = a.StartPos,
                    Dynamic = dynamic, InvMass = dynamic ? 1.0 / mass : 0.0,
                };
                // Cuboid inertia about its own axes: (m/3)(b*b + c*c) and friends.
                double ix = mass / 3.0 * (a.Half.Y * a.Half.Y + a.Half.Z * a.Half.Z);
                double iy = mass / 3.0 * (a.Half.X * a.Half.X + a.Half.Z * a.Half.Z);
                double iz = mass / 3.0 * (a.Half.X * a.Half.X + a.Half.Y * a.Half.Y);
                // Floors keep the inverse inertia finite for very thin boxes.
                if (ix < 1e-4) {
                    ix = 1e-4;
                }
                if (iy < 1e-4) {
                    iy = 1e-4;
                }
                if (iz < 1e-4) {
                    iz = 1e-4;
                }
                body.InvI = new Vec3(1.0 / ix, 1.0 / iy, 1.0 / iz);
                bodies.Add(body);
            }
            // Settles against the base level; the role 2 members act only as static boxes.
            ContactSim.Settle(bodies, sim.BaseZ);

            // A settled pose that is not finite or lies more than 0.6 m sideways from
            // the start is replaced by the start pose, dropped onto the highest top below.
            for (int b = 0; b < bodies.Count; b++) {
                ContactSim.Body body = bodies[b];
                if (!body.Dynamic || body.Index < 0 || body.Index >= n) {
                    continue;
                }
                Chunk chunk = sim.Chunks[body.Index];
                Vec3 rest = body.Pos;
                Quat restRot = body.Rot;
                double driftX = rest.X - chunk.StartPos.X;
                double driftY = rest.Y - chunk.StartPos.Y;
                bool strandedPose = !rest.Finite() || !Finite(restRot)
                    || driftX * driftX + driftY * driftY > 0.36;
                if (strandedPose) {
                    rest = chunk.StartPos;
                    restRot = chunk.StartRot;
                    // BottomZ writes into the shared corners array, so it must come before the
                    // WriteCorners call just after it.
                    double low = BottomZ(chunk, corners);
                    // Tops up to 0.2 m above the piece's bottom are allowed, so a piece resting
                    // level on a member can use that member.
                    double floorZ = floors.At(rest.X, rest.Y, low + 0.2, sim.BaseZ);
                    CollapseEngine.WriteCorners(rest, restRot, chunk.Half, corners);
                    double cornerLow = corners[0].Z;
                    for (int k = 1; k < 8; k++) {
                        if (corners[k].Z < cornerLow) {
                            cornerLow = corners[k].Z;
                        }
                    }
                    // Lifts or lowers the lowest corner to 2 cm above the found top, keeping the
                    // start rotation.
                    rest.Z += floorZ + 0.02 - cornerLow;
                }
                damage.RestPos[body.Index] = rest;
                damage.RestRot[body.Index] = restRot;
            }
        }

        static bool Finite(Quat q) {
            // Only NaN is tested here, so an infinite part counts as finite.
            return !double.IsNaN(q.W) && !double.IsNaN(q.X) && !double.IsNaN(q.Y) && !double.IsNaN(q.Z);
        }

        static double BottomZ(Chunk chunk, Vec3[] corners) {
            CollapseEngine.WriteCorners(chunk.StartPos, chunk.StartRot, chunk.Half, corners);
            double z = corners[0].Z;
            for (int k = 1; k < 8; k++) {
                if (corners[k].Z < z) {
                    z = corners[k].Z;
                }
            }
            return z;
        }

        static void Bounds(Vec3[] c, out double minX, out double maxX, out double minY, out double maxY, out double minZ, out double maxZ) {
            minX = maxX = c[0].X;
            minY = maxY = c[0].Y;
            minZ = maxZ = c[0].Z;
            for (int i = 1; i < c.Length; i++) {
                if (c[i].X < minX) { minX = c[i].X; }
                if (c[i].X > maxX) { maxX = c[i].X; }
                if (c[i].Y < minY) { minY = c[i].Y; }
                if (c[i].Y > maxY) { maxY = c[i].Y; }
                if (c[i].Z < minZ) { minZ = c[i].Z; }
                if (c[i].Z > maxZ) { maxZ = c[i].Z; }
            }
        }
    }
}
