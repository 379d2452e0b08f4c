/*
 * Keeps one static, shared list of openings cut into slab shells and a list of host records, each
 * holding four corner points and the shell indices of its pieces. Each opening lives in a
 * normalised u,v square. It is either an axis-aligned rectangle or a polygon whose bounding box is
 * also kept in U0..V1, and every add or update path clamps coordinates to [0,1] and rejects shapes
 * that are too small or cover the whole square. Callers must report a deleted shell through
 * RemapAfterShellRemoved, so that opening shell indices and host piece lists shift down together
 * and emptied hosts are dropped. WriteV2 saves the state as one value per line after a marker
 * line, and TryRead replaces all of it from such a block.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class SlabOpeningStore
    {
        /// <summary>
        /// First line of the block that TryRead accepts in the layout with no host ids and no host
        /// section.
        /// </summary>
        public const string Marker = "SLABOPENINGS";
        /// <summary>
        /// First line of the block that WriteV2 writes. TryRead sends it to TryReadV2, which also
        /// reads host ids and hosts.
        /// </summary>
        public const string MarkerV2 = "SLABOPENINGS2";
        /// <summary>
        /// Tolerance in u,v units. OpeningContains shrinks rectangles inward by it, AddStation
        /// treats stations closer than it as one, and the whole-slab checks count a coordinate at
        /// or below it as touching the 0 edge.
        /// </summary>
        private const double EdgeTol = 1e-4;
        /// <summary>
        /// Smallest width or height an opening may have in u or v. A span of 0.0005 is rejected and
        /// one of 0.002 passes.
        /// </summary>
        private const double MinSize = 1e-3;

        /// <summary>
        /// One opening. When HasPolygon is false, U0..V1 are the rectangle. When it is true,
        /// PolyU/PolyV define the shape and U0..V1 hold their bounding box.
        /// </summary>
        public sealed class SlabOpening
        {
            public int Id;
            public int ShellIndex;
            /// <summary>
            /// A value of 0 means the opening belongs to no host. RemoveHost resets hosted openings
            /// to 0.
            /// </summary>
            public int HostId;
            /// <summary>
            /// Normalised corners with U0 &lt;= U1 and V0 &lt;= V1. Every store path sorts them
            /// with Math.Min and Math.Max before assigning.
            /// </summary>
            public double U0, V0, U1, V1;
            /// <summary>
            /// Parallel coordinate arrays, where PolyU[i] and PolyV[i] form vertex i. Both are null
            /// for a rectangle opening.
            /// </summary>
            public double[] PolyU;
            public double[] PolyV;
            public string Name;
            public bool Selected;

            /// <summary>
            /// Arrays that are short, null or of unequal length make every caller treat the opening
            /// as a rectangle built from U0..V1.
            /// </summary>
            public bool HasPolygon => PolyU != null && PolyV != null && PolyU.Length >= 3 && PolyU.Length == PolyV.Length;
        }

        /// <summary>
        /// A host groups shell pieces under one outline given by four corner points. Pieces holds
        /// shell indices, and SetHostPieces and TryReadV2 keep only positive ones.
        /// </summary>
        public sealed class SlabHost
        {
            public int Id;
            public double X1, Y1, Z1;
            public double X2, Y2, Z2;
            public double X3, Y3, Z3;
            public double X4, Y4, Z4;
            /// <summary>
            /// RemapAfterShellRemoved edits this list in place when a shell is deleted.
            /// </summary>
            public readonly List<int> Pieces = new List<int>();
        }

        /// <summary>
        /// Openings are kept in insertion order, which NextId relies on.
        /// </summary>
        private static readonly List<SlabOpening> _items = new List<SlabOpening>();
        private static readonly List<SlabHost> _hosts = new List<SlabHost>();

        public static IList<SlabOpening> Items => _items;

        public static void Clear()
        {
            _items.Clear();
            _hosts.Clear();
        }

        public static IList<SlabHost> Hosts => _hosts;

        /// <summary>
        /// Ids of 0 or below never match and return false at once, so UpsertHost can pass 0 to mean
        /// "create a new host".
        /// </summary>
        public static bool TryGetHost(int hostId, out SlabHost host)
        {
            host = null;
            if (hostId <= 0) return false;
            for (int i = 0; i < _hosts.Count; i++)
                if (_hosts[i].Id == hostId) { host = _hosts[i]; return true; }
            return false;
        }

        /// <summary>
        /// With hostId 0 this yields every opening that has no host.
        /// </summary>
        public static IEnumerable<SlabOpening> ForHost(int hostId)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].HostId == hostId) yield return _items[i];
        }

        /// <summary>
        /// Updates the host with existingId, or creates one when that id is not found, including
        /// any id of 0 or below. All twelve coordinates are overwritten either way, and the host's
        /// id is returned.
        /// </summary>
        public static int UpsertHost(int existingId,
            double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3, double x4, double y4, double z4)
        {
            SlabHost host;
            if (!TryGetHost(existingId, out host))
            {
                int id = 1;
                // A new id is one above the largest existing id: hosts with ids 1 and 4 give 5,
                // and an empty list gives 1.
                for (int k = 0; k < _hosts.Count; k++) if (_hosts[k].Id >= id) id = _hosts[k].Id + 1;
                host = new SlabHost { Id = id };
                _hosts.Add(host);
            }
            host.X1 = x1; host.Y1 = y1; host.Z1 = z1;
            host.X2 = x2; host.Y2 = y2; host.Z2 = z2;
            host.X3 = x3; host.Y3 = y3; host.Z3 = z3;
            host.X4 = x4; host.Y4 = y4; host.Z4 = z4;
            return host.Id;
        }

        /// <summary>
        /// Replaces the piece list. Null clears it, and indices of 0 or below are skipped, so the
        /// pieces [3, 0, -1, 7] become [3, 7]. An unknown hostId leaves everything unchanged.
        /// </summary>
        public static void SetHostPieces(int hostId, IList<int> pieces)
        {
            SlabHost host;
            if (!TryGetHost(hostId, out host)) return;
            host.Pieces.Clear();
            if (pieces == null) return;
            for (int i = 0; i < pieces.Count; i++)
                if (pieces[i] > 0) host.Pieces.Add(pieces[i]);
        }

        /// <summary>
        /// Removes only the host record. Its openings stay in the store with HostId reset to 0,
        /// unlike DropHostAndOpenings, which deletes them.
        /// </summary>
        public static void RemoveHost(int hostId)
        {
            _hosts.RemoveAll(h => h.Id == hostId);
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].HostId == hostId) _items[i].HostId = 0;
        }

        /// <summary>
        /// Deletes the host and every opening that names it. Ids of 0 or below are ignored so that
        /// unhosted openings are not removed.
        /// </summary>
        public static void DropHostAndOpenings(int hostId)
        {
            if (hostId <= 0) return;
            _items.RemoveAll(o => o.HostId == hostId);
            _hosts.RemoveAll(h => h.Id == hostId);
        }

        /// <summary>
        /// A shell index of 0 also yields hosted openings whose slab was deleted, because
        /// RemapAfterShellRemoved sets their index to 0.
        /// </summary>
        public static IEnumerable<SlabOpening> ForShell(int shellIndex)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].ShellIndex == shellIndex) yield return _items[i];
        }

        public static bool HasAnyForShell(int shellIndex)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].ShellIndex == shellIndex) return true;
            return false;
        }

        public static bool HasAny()
        {
            return _items.Count > 0;
        }

        /// <summary>
        /// Fails with an error message when the shell is found but is not a slab. When the lookup
        /// fails, only an index below 1 is rejected, and any other index is accepted as is.
        /// </summary>
        private static bool EnsureSlabShell(int shellIndex, out string error)
        {
            error = null;
            StructuralShellElement shell;
            if (ShellStoreAccess.TryGetShell(shellIndex, out shell) && shell != null)
            {
                if (shell.Type != ShellType.Slab)
                {
                    error = "Openings can only be added to slab shells.";
                    return false;
                }
                return true;
            }
            if (shellIndex < 1)
            {
                error = "Slab shell not found.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Corners may be given in any order and outside [0,1]. They are sorted, clamped, checked
        /// for size and whole-slab coverage, and stored as a rectangle with a new id.
        /// </summary>
        public static bool TryAdd(int shellIndex, double u0, double v0, double u1, double v1, out string error, string name = null)
        {
            error = null;
            if (!EnsureSlabShell(shellIndex, out error)) return false;

            // Sorting first means (0.8, 0.2) and (0.2, 0.8) both give the range 0.2..0.8.
            double a0 = Math.Min(u0, u1), a1 = Math.Max(u0, u1);
            double b0 = Math.Min(v0, v1), b1 = Math.Max(v0, v1);
            a0 = Clamp01(a0); a1 = Clamp01(a1);
            b0 = Clamp01(b0); b1 = Clamp01(b1);
            // Clamping happens before this check, so a range of -0.5..0.0005 shrinks to 0..0.0005
            // and is rejected as too small.
            if (a1 - a0 < MinSize || b1 - b0 < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }
            // A rectangle counts as the whole slab when it reaches within EdgeTol of 0 and at
            // least 0.9999 on both axes, for example 0.00005..0.99995.
            if (a0 <= EdgeTol && a1 >= 0.9999 && b0 <= EdgeTol && b1 >= 0.9999)
            {
                error = "Opening covers the whole slab.";
                return false;
            }

            int id = NextId();
            // The id comes from NextId. A blank or whitespace-only name becomes "SO" plus the id,
            // for example "SO7", and other names are trimmed.
            _items.Add(new SlabOpening
            {
                Id = id,
                ShellIndex = shellIndex,
                U0 = a0, V0 = b0, U1 = a1, V1 = b1,
                PolyU = null, PolyV = null,
                Name = string.IsNullOrWhiteSpace(name) ? "SO" + id : name.Trim(),
            });
            return true;
        }

        /// <summary>
        /// Copies and clamps the vertices, checks the bounding box size, the area and whole-slab
        /// coverage, and then stores the polygon together with its bounding box.
        /// </summary>
        public static bool TryAddPolygon(int shellIndex, IList<double> us, IList<double> vs, out string error, string name = null)
        {
            error = null;
            if (!EnsureSlabShell(shellIndex, out error)) return false;
            if (us == null || vs == null || us.Count < 3 || us.Count != vs.Count)
            {
                error = "Opening needs at least 3 points.";
                return false;
            }
            int n = us.Count;
            double[] pu = new double[n];
            double[] pv = new double[n];
            // These start reversed (min at 1, max at 0), so the first clamped vertex sets both
            // ends of each range.
            double uMin = 1, uMax = 0, vMin = 1, vMax = 0;
            for (int i = 0; i < n; i++)
            {
                pu[i] = Clamp01(us[i]);
                pv[i] = Clamp01(vs[i]);
                if (pu[i] < uMin) uMin = pu[i];
                if (pu[i] > uMax) uMax = pu[i];
                if (pv[i] < vMin) vMin = pv[i];
                if (pv[i] > vMax) vMax = pv[i];
            }
            // Thin shapes fail here before the area test. The triangle
            // (0.1,0.1),(0.1005,0.5),(0.1,0.9) has a u span of 0.0005, so it is rejected.
            if (uMax - uMin < MinSize || vMax - vMin < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }
            // Shoelace2 returns twice the signed area, so this value is doubled. The full unit
            // square gives 2, so the 1e-6 limit means a true area below 5e-7, and the 1.96 limit
            // below means a true area above 0.98.
            double area = Math.Abs(Shoelace2(pu, pv));
            if (area < 1e-6)
            {
                error = "Opening is too small.";
                return false;
            }
            // A polygon only counts as covering the whole slab if its bounding box touches all
            // four edges and it also fills nearly all of the square. An L shape or a corner
            // triangle that reaches every edge can still pass.
            if (uMin <= EdgeTol && uMax >= 0.9999 && vMin <= EdgeTol && vMax >= 0.9999 && area > 1.96)
            {
                error = "Opening covers the whole slab.";
                return false;
            }
            int id = NextId();
            // The bounding box is stored in U0..V1 next to the polygon, so code that reads only
            // the rectangle fields still sees its extent.
            _items.Add(new SlabOpening
            {
                Id = id,
                ShellIndex = shellIndex,
                U0 = uMin, V0 = vMin, U1 = uMax, V1 = vMax,
                PolyU = pu, PolyV = pv,
                Name = string.IsNullOrWhiteSpace(name) ? "SO" + id : name.Trim(),
            });
            return true;
        }

        /// <summary>
        /// Takes the last opening's Id plus one, not the largest Id. Items with ids 1, 2, 5 in that
        /// order give 6, and an empty list gives 1.
        /// </summary>
        private static int NextId()
        {
            return _items.Count == 0 ? 1 : _items[_items.Count - 1].Id + 1;
        }

        /// <summary>
        /// Shoelace sum over the closed ring, with index j wrapping from the last vertex back to 0.
        /// The unit square traced counter-clockwise gives +2 and traced clockwise gives -2.
        /// </summary>
        private static double Shoelace2(double[] pu, double[] pv)
        {
            double acc = 0;
            int n = pu.Length;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                acc += pu[i] * pv[j] - pu[j] * pv[i];
            }
            return acc;
        }

        public static bool HasSelection()
        {
            for (int i = 0; i < _items.Count; i++) if (_items[i].Selected) return true;
            return false;
        }

        /// <summary>
        /// Builds an int fingerprint of every opening's id, shell, host and geometry. Comparing two
        /// stamps shows whether geometry changed, while Name and Selected are left out.
        /// </summary>
        public static int GeometryStamp()
        {
            // Seeding with the count makes an empty store give 0 and separates lists of different
            // lengths early.
            int h = _items.Count * 397;
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                h = unchecked(h * 31 + o.Id);
                h = unchecked(h * 31 + o.ShellIndex);
                h = unchecked(h * 31 + o.HostId);
                // Coordinates are rounded to thousandths, so 0.2 adds 200 and a change smaller
                // than about 0.0005 may not alter the stamp.
                h = unchecked(h * 31 + (int)Math.Round(o.U0 * 1000));
                h = unchecked(h * 31 + (int)Math.Round(o.V0 * 1000));
                h = unchecked(h * 31 + (int)Math.Round(o.U1 * 1000));
                h = unchecked(h * 31 + (int)Math.Round(o.V1 * 1000));
                if (o.HasPolygon)
                {
                    h = unchecked(h * 31 + o.PolyU.Length);
                    for (int p = 0; p < o.PolyU.Length; p++)
                    {
                        h = unchecked(h * 31 + (int)Math.Round(o.PolyU[p] * 1000));
                        h = unchecked(h * 31 + (int)Math.Round(o.PolyV[p] * 1000));
                    }
                }
            }
            return h;
        }

        public static void ClearSelection()
        {
            for (int i = 0; i < _items.Count; i++) _items[i].Selected = false;
        }

        /// <summary>
        /// Returns the first selected opening in list order, even when several are selected.
        /// </summary>
        public static bool TryGetSelected(out SlabOpening opening)
        {
            opening = null;
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Selected) { opening = _items[i]; return true; }
            return false;
        }

        /// <summary>
        /// Removes every selected opening and reports whether any were removed.
        /// </summary>
        public static bool DeleteSelected()
        {
            return _items.RemoveAll(o => o.Selected) > 0;
        }

        /// <summary>
        /// Looks up the opening by Id and applies the same sorting, clamping and checks as TryAdd.
        /// It does not check the shell type.
        /// </summary>
        public static bool TryUpdate(int id, double u0, double v0, double u1, double v1, out string error)
        {
            error = null;
            SlabOpening match = null;
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Id == id) { match = _items[i]; break; }
            if (match == null)
            {
                error = "Opening not found.";
                return false;
            }
            double a0 = Math.Min(u0, u1), a1 = Math.Max(u0, u1);
            double b0 = Math.Min(v0, v1), b1 = Math.Max(v0, v1);
            a0 = Clamp01(a0); a1 = Clamp01(a1);
            b0 = Clamp01(b0); b1 = Clamp01(b1);
            if (a1 - a0 < MinSize || b1 - b0 < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }
            if (a0 <= EdgeTol && a1 >= 0.9999 && b0 <= EdgeTol && b1 >= 0.9999)
            {
                error = "Opening covers the whole slab.";
                return false;
            }
            match.U0 = a0; match.V0 = b0; match.U1 = a1; match.V1 = b1;
            // A successful rectangle update also discards any polygon, so the opening becomes a
            // rectangle.
            match.PolyU = null; match.PolyV = null;
            return true;
        }

        /// <summary>
        /// Applies the same vertex checks as TryAddPolygon to an existing opening, found by Id. It
        /// does not check the shell type.
        /// </summary>
        public static bool TryUpdatePolygon(int id, IList<double> us, IList<double> vs, out string error)
        {
            error = null;
            SlabOpening match = null;
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Id == id) { match = _items[i]; break; }
            if (match == null)
            {
                error = "Opening not found.";
                return false;
            }
            if (us == null || vs == null || us.Count < 3 || us.Count != vs.Count)
            {
                error = "Opening needs at least 3 points.";
                return false;
            }
            int n = us.Count;
            double[] pu = new double[n];
            double[] pv = new double[n];
            double uMin = 1, uMax = 0, vMin = 1, vMax = 0;
            for (int i = 0; i < n; i++)
            {
                pu[i] = Clamp01(us[i]);
                pv[i] = Clamp01(vs[i]);
                if (pu[i] < uMin) uMin = pu[i];
                if (pu[i] > uMax) uMax = pu[i];
                if (pv[i] < vMin) vMin = pv[i];
                if (pv[i] > vMax) vMax = pv[i];
            }
            if (uMax - uMin < MinSize || vMax - vMin < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }
            double area = Math.Abs(Shoelace2(pu, pv));
            if (area < 1e-6)
            {
                error = "Opening is too small.";
                return false;
            }
            if (uMin <= EdgeTol && uMax >= 0.9999 && vMin <= EdgeTol && vMax >= 0.9999 && area > 1.96)
            {
                error = "Opening covers the whole slab.";
                return false;
            }
            // Nothing is assigned until every check passes, so a failed update leaves the opening
            // unchanged.
            match.U0 = uMin; match.V0 = vMin; match.U1 = uMax; match.V1 = vMax;
            match.PolyU = pu; match.PolyV = pv;
            return true;
        }

        public static bool Remove(int id)
        {
            return _items.RemoveAll(o => o.Id == id) > 0;
        }

        /// <summary>
        /// Moves openings from one shell index to another. Host piece lists are not changed here.
        /// </summary>
        public static void RemapShellIndex(int from, int to)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].ShellIndex == from) _items[i].ShellIndex = to;
        }

        /// <summary>
        /// Removes every opening on the shell, hosted or not, and leaves later indices unchanged.
        /// RemapAfterShellRemoved shifts indices instead.
        /// </summary>
        public static void DropShell(int shellIndex)
        {
            _items.RemoveAll(o => o.ShellIndex == shellIndex);
        }

        /// <summary>
        /// Forwards to RemapAfterShellRemoved.
        /// </summary>
        public static void ShiftIndicesAfterDelete(int deletedIndex)
        {
            RemapAfterShellRemoved(deletedIndex);
        }

        /// <summary>
        /// After shell deletedIndex is removed, this shifts every higher index down by one in
        /// openings and host pieces. Deleting 3 turns an opening on 5 into one on 4 and host pieces
        /// [2,3,5] into [2,4].
        /// </summary>
        public static void RemapAfterShellRemoved(int deletedIndex)
        {
            if (deletedIndex <= 0) return;
            // The loop runs backwards, so RemoveAt does not skip the element that slides into slot
            // i.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var o = _items[i];
                if (o.ShellIndex == deletedIndex)
                {
                    // Slab was deleted. A hosted opening only loses its shell
                    // index; an opening without a host is removed.
                    if (o.HostId != 0) o.ShellIndex = 0;
                    else _items.RemoveAt(i);
                }
                else if (o.ShellIndex > deletedIndex) o.ShellIndex--;
            }

            // A host whose pieces are all gone is retired along with its openings.
            var empty = new List<int>();
            // A host whose pieces do not include deletedIndex keeps touched false, so a host that
            // already had no pieces is not dropped here.
            for (int h = 0; h < _hosts.Count; h++)
            {
                var pieces = _hosts[h].Pieces;
                bool touched = false;
                for (int p = pieces.Count - 1; p >= 0; p--)
                {
                    if (pieces[p] == deletedIndex) { pieces.RemoveAt(p); touched = true; }
                    else if (pieces[p] > deletedIndex) pieces[p]--;
                }
                // Ids are collected first and dropped afterwards, because DropHostAndOpenings
                // removes entries from _hosts while this loop is still indexing it.
                if (touched && pieces.Count == 0) empty.Add(_hosts[h].Id);
            }
            // This also removes the hosted openings whose ShellIndex was set to 0 above, because
            // they still carry this HostId.
            for (int e = 0; e < empty.Count; e++) DropHostAndOpenings(empty[e]);
        }

        /// <summary>
        /// True when any opening on the shell contains the point according to OpeningContains.
        /// </summary>
        public static bool ContainsUv(int shellIndex, double u, double v)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                if (o.ShellIndex != shellIndex) continue;
                if (OpeningContains(o, u, v)) return true;
            }
            return false;
        }

        /// <summary>
        /// Rectangles exclude a band of width EdgeTol inside each edge, so a point on or very near
        /// an edge counts as outside. Polygons use PointInPolygon with no such band.
        /// </summary>
        public static bool OpeningContains(SlabOpening o, double u, double v)
        {
            if (o == null) return false;
            if (o.HasPolygon) return PointInPolygon(o.PolyU, o.PolyV, u, v);
            return u > o.U0 + EdgeTol && u < o.U1 - EdgeTol
                && v > o.V0 + EdgeTol && v < o.V1 - EdgeTol;
        }

        /// <summary>
        /// Even-odd ray cast towards +u, where each edge that spans v and meets the ray to the
        /// right of u flips inside. For the unit square at (0.5,0.5), only the edge at u=1 is
        /// crossed, so the result is true.
        /// </summary>
        public static bool PointInPolygon(double[] pu, double[] pv, double u, double v)
        {
            if (pu == null || pv == null || pu.Length < 3 || pu.Length != pv.Length) return false;
            bool inside = false;
            int n = pu.Length;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = pu[i], yi = pv[i], xj = pu[j], yj = pv[j];
                // The first test is false for a horizontal edge (yi == yj), and the && then skips
                // the division. The 1e-30 divisor therefore never takes effect.
                bool crossed = (yi > v) != (yj > v)
                    && u < (xj - xi) * (v - yi) / ((yj - yi) == 0 ? 1e-30 : (yj - yi)) + xi;
                if (crossed) inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Appends the distinct u and v coordinates of the shell's opening edges or vertices to the
        /// caller's lists. Values already in the lists count for de-duplication, and the lists are
        /// not sorted.
        /// </summary>
        public static void CollectStations(int shellIndex, List<double> uStations, List<double> vStations)
        {
            if (uStations == null || vStations == null) return;
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                if (o.ShellIndex != shellIndex) continue;
                if (o.HasPolygon)
                {
                    for (int p = 0; p < o.PolyU.Length; p++)
                    {
                        AddStation(uStations, o.PolyU[p]);
                        AddStation(vStations, o.PolyV[p]);
                    }
                }
                else
                {
                    AddStation(uStations, o.U0);
                    AddStation(uStations, o.U1);
                    AddStation(vStations, o.V0);
                    AddStation(vStations, o.V1);
                }
            }
        }

        /// <summary>
        /// Values within EdgeTol of an existing entry are skipped. With 0.25 already in the list,
        /// 0.25005 is dropped and 0.2502 is added.
        /// </summary>
        private static void AddStation(List<double> list, double s)
        {
            s = Clamp01(s);
            for (int i = 0; i < list.Count; i++)
                if (Math.Abs(list[i] - s) <= EdgeTol) return;
            list.Add(s);
        }

        /// <summary>
        /// Forces a value into [0,1]: -0.3 gives 0, 1.2 gives 1, and 0.4 is unchanged.
        /// </summary>
        private static double Clamp01(double x)
        {
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }

        /// <summary>
        /// Always writes the MarkerV2 layout.
        /// </summary>
        public static void WriteToProject(System.IO.StreamWriter writer)
        {
            Write(writer);
        }

        /// <summary>
        /// Reads the marker line itself and passes it on to TryRead. If the line is not a known
        /// marker, only that one line is consumed.
        /// </summary>
        public static void TryReadFromProject(System.IO.StreamReader reader)
        {
            if (reader == null) return;
            var line = reader.ReadLine();
            TryRead(line, reader);
        }

        /// <summary>
        /// Forwards to WriteV2, so the layout without hosts is never written.
        /// </summary>
        public static void Write(System.IO.StreamWriter writer)
        {
            WriteV2(writer);
        }

        /// <summary>
        /// Layout: marker, opening count, and for each opening its Id, HostId, ShellIndex, "P" plus
        /// a vertex count and u,v pairs or "R" plus U0 V0 U1 V1, and its name. Then the host count,
        /// and for each host its id, twelve coordinates, piece count and pieces.
        /// </summary>
        private static void WriteV2(System.IO.StreamWriter writer)
        {
            writer.WriteLine(MarkerV2);
            // Integers use the invariant culture and doubles use "R" with it, so values read back
            // identically whatever the machine's locale.
            writer.WriteLine(_items.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                writer.WriteLine(o.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine(o.HostId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteLine(o.ShellIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // An opening is written with "P" only when HasPolygon is true. Otherwise it is
                // saved as "R" from U0..V1.
                if (o.HasPolygon)
                {
                    writer.WriteLine("P");
                    writer.WriteLine(o.PolyU.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    for (int k = 0; k < o.PolyU.Length; k++)
                    {
                        writer.WriteLine(o.PolyU[k].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteLine(o.PolyV[k].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    writer.WriteLine("R");
                    writer.WriteLine(o.U0.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(o.V0.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(o.U1.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteLine(o.V1.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                }
                // An empty or null name is written as "-", and the readers turn "-" back into "SO"
                // plus the id.
                writer.WriteLine(string.IsNullOrEmpty(o.Name) ? "-" : o.Name);
            }

            // The host section follows straight after the last opening name, and TryReadV2 expects
            // it in this order.
            writer.WriteLine(_hosts.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            for (int i = 0; i < _hosts.Count; i++)
            {
                var h = _hosts[i];
                writer.WriteLine(h.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                WriteD(writer, h.X1); WriteD(writer, h.Y1); WriteD(writer, h.Z1);
                WriteD(writer, h.X2); WriteD(writer, h.Y2); WriteD(writer, h.Z2);
                WriteD(writer, h.X3); WriteD(writer, h.Y3); WriteD(writer, h.Z3);
                WriteD(writer, h.X4); WriteD(writer, h.Y4); WriteD(writer, h.Z4);
                writer.WriteLine(h.Pieces.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                for (int k = 0; k < h.Pieces.Count; k++)
                    writer.WriteLine(h.Pieces[k].ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private static void WriteD(System.IO.StreamWriter writer, double v)
        {
            writer.WriteLine(v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing line or text that fails to parse gives 0, because TryParse sets v to 0 on
        /// failure.
        /// </summary>
        private static double ReadD(System.IO.StreamReader reader)
        {
            double v = 0;
            double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v);
            return v;
        }

        /// <summary>
        /// line is the marker the caller has already read. Any other text returns false without
        /// clearing the store, and a recognised marker replaces all openings and hosts.
        /// </summary>
        public static bool TryRead(string line, System.IO.StreamReader reader)
        {
            if (line == MarkerV2) return TryReadV2(reader);
            // This layout has no HostId per opening and no host section, so every loaded opening
            // has HostId 0 and the host list stays empty.
            if (line != Marker) return false;
            _items.Clear();
            _hosts.Clear();
            int count = 0;
            int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out count);
            for (int i = 0; i < count; i++)
            {
                int id = 0, shellIndex = 0;
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out id);
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out shellIndex);
                // A missing line reads as "0", which matches neither "P" nor "R" and falls into
                // the untagged branch below.
                string kind = reader.ReadLine() ?? "0";
                double u0 = 0, v0 = 0, u1 = 0, v1 = 0;
                double[] pu = null;
                double[] pv = null;
                if (string.Equals(kind, "P", StringComparison.OrdinalIgnoreCase))
                {
                    int n = 0;
                    int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out n);
                    // A count below 3 reads no vertex lines and leaves the opening with null
                    // polygon arrays and a 0..0 box.
                    if (n < 3) n = 0;
                    if (n > 0)
                    {
                        pu = new double[n];
                        pv = new double[n];
                        double uMin = 1, uMax = 0, vMin = 1, vMax = 0;
                        for (int k = 0; k < n; k++)
                        {
                            double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out pu[k]);
                            double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out pv[k]);
                            pu[k] = Clamp01(pu[k]); pv[k] = Clamp01(pv[k]);
                            if (pu[k] < uMin) uMin = pu[k];
                            if (pu[k] > uMax) uMax = pu[k];
                            if (pv[k] < vMin) vMin = pv[k];
                            if (pv[k] > vMax) vMax = pv[k];
                        }
                        u0 = uMin; u1 = uMax; v0 = vMin; v1 = vMax;
                    }
                }
                else if (string.Equals(kind, "R", StringComparison.OrdinalIgnoreCase))
                {
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u1);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v1);
                }
                else
                {
                    // When the line is not a "P" or "R" tag, it is parsed as U0 itself and only
                    // three more values follow.
                    double.TryParse(kind, System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u1);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v1);
                }
                string name = reader.ReadLine() ?? "-";
                if (name == "-") name = "SO" + id;
                // Rectangle corners are sorted but not clamped here, unlike the polygon vertices
                // above.
                _items.Add(new SlabOpening
                {
                    Id = id,
                    ShellIndex = shellIndex,
                    U0 = Math.Min(u0, u1), V0 = Math.Min(v0, v1), U1 = Math.Max(u0, u1), V1 = Math.Max(v0, v1),
                    PolyU = pu,
                    PolyV = pv,
                    Name = name,
                });
            }
            return true;
        }

        /// <summary>
        /// Same per-opening reading as TryRead, plus a HostId line after each Id and a host section
        /// after the openings. Missing or unparseable lines read as 0.
        /// </summary>
        private static bool TryReadV2(System.IO.StreamReader reader)
        {
            _items.Clear();
            _hosts.Clear();
            int count = 0;
            int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out count);
            for (int i = 0; i < count; i++)
            {
                int id = 0, hostId = 0, shellIndex = 0;
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out id);
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out hostId);
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out shellIndex);
                // The "P", "R" and untagged branches below match the ones in TryRead line for
                // line.
                string kind = reader.ReadLine() ?? "0";
                double u0 = 0, v0 = 0, u1 = 0, v1 = 0;
                double[] pu = null;
                double[] pv = null;
                if (string.Equals(kind, "P", StringComparison.OrdinalIgnoreCase))
                {
                    int n = 0;
                    int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out n);
                    if (n < 3) n = 0;
                    if (n > 0)
                    {
                        pu = new double[n];
                        pv = new double[n];
                        double uMin = 1, uMax = 0, vMin = 1, vMax = 0;
                        for (int k = 0; k < n; k++)
                        {
                            double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out pu[k]);
                            double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out pv[k]);
                            pu[k] = Clamp01(pu[k]); pv[k] = Clamp01(pv[k]);
                            if (pu[k] < uMin) uMin = pu[k];
                            if (pu[k] > uMax) uMax = pu[k];
                            if (pv[k] < vMin) vMin = pv[k];
                            if (pv[k] > vMax) vMax = pv[k];
                        }
                        u0 = uMin; u1 = uMax; v0 = vMin; v1 = vMax;
                    }
                }
                else if (string.Equals(kind, "R", StringComparison.OrdinalIgnoreCase))
                {
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u1);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v1);
                }
                else
                {
                    double.TryParse(kind, System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v0);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out u1);
                    double.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out v1);
                }
                string name = reader.ReadLine() ?? "-";
                if (name == "-") name = "SO" + id;
                _items.Add(new SlabOpening
                {
                    Id = id,
                    HostId = hostId,
                    ShellIndex = shellIndex,
                    U0 = Math.Min(u0, u1), V0 = Math.Min(v0, v1), U1 = Math.Max(u0, u1), V1 = Math.Max(v0, v1),
                    PolyU = pu,
                    PolyV = pv,
                    Name = name,
                });
            }

            // Hosts are loaded without checking that their ids are unique or that openings refer
            // to existing hosts.
            int hostCount = 0;
            int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out hostCount);
            for (int i = 0; i < hostCount; i++)
            {
                int id = 0;
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out id);
                var h = new SlabHost { Id = id };
                h.X1 = ReadD(reader); h.Y1 = ReadD(reader); h.Z1 = ReadD(reader);
                h.X2 = ReadD(reader); h.Y2 = ReadD(reader); h.Z2 = ReadD(reader);
                h.X3 = ReadD(reader); h.Y3 = ReadD(reader); h.Z3 = ReadD(reader);
                h.X4 = ReadD(reader); h.Y4 = ReadD(reader); h.Z4 = ReadD(reader);
                int pc = 0;
                int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out pc);
                for (int k = 0; k < pc; k++)
                {
                    int p = 0;
                    int.TryParse(reader.ReadLine() ?? "0", System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out p);
                    // Pieces of 0 or below are dropped, just as SetHostPieces drops them, but they
                    // still count towards pc.
                    if (p > 0) h.Pieces.Add(p);
                }
                _hosts.Add(h);
            }
            return true;
        }
    }
}
