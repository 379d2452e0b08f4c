/*
 * Keeps one process-wide, static list of rectangular wall openings and one list of hosts. Each
 * opening is a rectangle in 0..1 UV space on a 1-based shell index. Each host is a 3D quad with a
 * list of shell indices it spans. TryAdd and TryUpdate put corners in order, clamp them and check
 * the rectangle before storing it. ContainsUv, CollectStations and GeometryStamp serve meshing and
 * change detection. RemapAfterShellRemoved keeps indices consistent when a shell is deleted, and
 * Write/TryRead persist everything as one value per line under a marker that picks between two
 * layouts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class WallOpeningStore
    {
        /// <summary>
        /// Header of the layout without host data; TryRead matches the whole line exactly, so this
        /// and MarkerV2 are never confused despite the shared prefix.
        /// </summary>
        public const string Marker = "WALLOPENINGS";
        /// <summary>
        /// Header of the layout that adds each opening's HostId and a trailing block of hosts.
        /// </summary>
        public const string MarkerV2 = "WALLOPENINGS2";

        /// <summary>
        /// Shared by every method in the class; Items and Hosts hand these exact lists to callers.
        /// </summary>
        private static readonly List<WallOpening> _items = new List<WallOpening>();
        private static readonly List<WallHost> _hosts = new List<WallHost>();
        /// <summary>
        /// Used three ways: the whole-wall test, shrinking rectangles in ContainsUv, and merging
        /// near-equal stations in AddStation.
        /// </summary>
        private const double EdgeTol = 1.0e-4;
        /// <summary>
        /// Minimum width and height in UV after clamping; for example u 0.5 to 0.5005 gives 0.0005
        /// and is rejected.
        /// </summary>
        private const double MinSize = 1.0e-3;

        /// <summary>
        /// After TryAdd, TryUpdate or loading, U0 &lt;= U1 and V0 &lt;= V1. HostId 0 means no host,
        /// which is what RemoveHost writes, and RemapAfterShellRemoved relies on it.
        /// </summary>
        public sealed class WallOpening
        {
            public int Id;
            public int ShellIndex;
            public int HostId;
            public double U0;
            public double V0;
            public double U1;
            public double V1;
            public string Name;
            public bool Selected;
        }

        /// <summary>
        /// Corners are stored as twelve separate doubles. Pieces only ever receives positive shell
        /// indices, because SetHostPieces and TryReadV2 both filter out the rest.
        /// </summary>
        public sealed class WallHost
        {
            public int Id;
            public double X1, Y1, Z1;
            public double X2, Y2, Z2;
            public double X3, Y3, Z3;
            public double X4, Y4, Z4;
            public readonly List<int> Pieces = new List<int>();
        }

        /// <summary>
        /// Returns the live list, so changes made by callers go straight into the store.
        /// </summary>
        public static IList<WallOpening> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// After this both id counters start over, because TryAdd and UpsertHost hand out 1 when
        /// their list is empty.
        /// </summary>
        public static void Clear()
        {
            _items.Clear();
            _hosts.Clear();
        }

        public static IList<WallHost> Hosts { get { return _hosts; } }

        /// <summary>
        /// Linear scan; ids of zero or below are rejected at once, so the "no host" value 0 never
        /// matches.
        /// </summary>
        public static bool TryGetHost(int hostId, out WallHost host)
        {
            host = null;
            if (hostId <= 0) return false;
            for (int i = 0; i < _hosts.Count; i++)
            {
                if (_hosts[i].Id == hostId)
                {
                    host = _hosts[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy iterator: the filter runs while the caller enumerates, over the list as it is at
        /// that moment.
        /// </summary>
        public static IEnumerable<WallOpening> ForHost(int hostId)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].HostId == hostId)
                    yield return _items[i];
        }

        /// <summary>
        /// If existingId names a host, its corners are overwritten in place and its Pieces are
        /// kept. Otherwise a new host is created, and an unknown existingId is not reused as the
        /// id.
        /// </summary>
        public static int UpsertHost(int existingId,
                                     double x1, double y1, double z1,
                                     double x2, double y2, double z2,
                                     double x3, double y3, double z3,
                                     double x4, double y4, double z4)
        {
            WallHost host = null;
            if (existingId > 0) TryGetHost(existingId, out host);
            if (host == null)
            {
                // The new id is one above the largest existing id; for example ids 1 and 4 give 5.
                int id = 1;
                for (int i = 0; i < _hosts.Count; i++)
                    if (_hosts[i].Id >= id) id = _hosts[i].Id + 1;
                host = new WallHost { Id = id };
                _hosts.Add(host);
            }
            host.X1 = x1; host.Y1 = y1; host.Z1 = z1;
            host.X2 = x2; host.Y2 = y2; host.Z2 = z2;
            host.X3 = x3; host.Y3 = y3; host.Z3 = z3;
            host.X4 = x4; host.Y4 = y4; host.Z4 = z4;
            return host.Id;
        }

        /// <summary>
        /// Replaces the whole piece list. An unknown host is ignored, and null leaves the list
        /// empty. Values of zero or below are dropped, so [3, 0, -1, 5] becomes [3, 5].
        /// </summary>
        public static void SetHostPieces(int hostId, IList<int> pieces)
        {
            WallHost host;
            if (!TryGetHost(hostId, out host)) return;
            host.Pieces.Clear();
            if (pieces == null) return;
            for (int i = 0; i < pieces.Count; i++)
                if (pieces[i] > 0) host.Pieces.Add(pieces[i]);
        }

        /// <summary>
        /// Openings survive but lose their link (HostId 0); DropHostAndOpenings deletes them
        /// instead.
        /// </summary>
        public static void RemoveHost(int hostId)
        {
            _hosts.RemoveAll(delegate (WallHost h) { return h.Id == hostId; });
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].HostId == hostId) _items[i].HostId = 0;
        }

        public static IEnumerable<WallOpening> ForShell(int shellIndex)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].ShellIndex == shellIndex)
                    yield return _items[i];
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
        /// A found shell must be a wall. If the lookup fails, only indices below 1 are rejected, so
        /// a positive index with no shell is still accepted.
        /// </summary>
        public static bool TryAdd(int shellIndex, double u0, double v0, double u1, double v1,
                                  out string error, string name = null)
        {
            error = null;
            StructuralShellElement shell;
            if (ShellStoreAccess.TryGetShell(shellIndex, out shell) && shell != null)
            {
                if (shell.Type != ShellType.Wall)
                {
                    error = "Openings can only be added to wall shells.";
                    return false;
                }
            }
            else if (shellIndex < 1)
            {
                error = "Wall shell not found.";
                return false;
            }

            // Corners may arrive in any order; for example u0 = 0.8 and u1 = -0.2 give x0 = -0.2,
            // then 0 after clamping, and x1 = 0.8.
            double x0 = Math.Min(u0, u1);
            double x1 = Math.Max(u0, u1);
            double y0 = Math.Min(v0, v1);
            double y1 = Math.Max(v0, v1);

            x0 = Clamp01(x0);
            x1 = Clamp01(x1);
            y0 = Clamp01(y0);
            y1 = Clamp01(y1);

            // Checked after clamping, so a rectangle lying entirely outside, such as u 1.2 to 1.5,
            // clamps to 1..1 and fails here.
            if (x1 - x0 < MinSize || y1 - y0 < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }

            // Tolerance applies; 0.00005 to 0.99995 on both axes still counts as the whole wall.
            if (x0 <= EdgeTol && x1 >= 1 - EdgeTol && y0 <= EdgeTol && y1 >= 1 - EdgeTol)
            {
                error = "Opening covers the whole wall.";
                return false;
            }

            // The id comes from the last list entry plus one, not the largest id; with ids 1,2,3
            // and 3 removed, the next opening gets 3 again.
            int id = _items.Count == 0 ? 1 : _items[_items.Count - 1].Id + 1;
            // A blank or null name becomes "WO" plus the id, for example WO7; any other name is
            // trimmed.
            _items.Add(new WallOpening
            {
                Id = id,
                ShellIndex = shellIndex,
                U0 = x0,
                V0 = y0,
                U1 = x1,
                V1 = y1,
                Name = string.IsNullOrWhiteSpace(name) ? "WO" + id : name.Trim()
            });
            return true;
        }

        public static bool HasSelection()
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Selected) return true;
            return false;
        }

        /// <summary>Changes whenever openings could alter wall meshing or visibility.</summary>
        public static int GeometryStamp()
        {
            // Seeded with count × 397; each opening folds in id, shell, host and UV rounded to
            // thousandths using factor 31. Arithmetic wraps in the default unchecked context.
            // Selection and Name are left out, so selecting or renaming does not change the stamp.
            int h = _items.Count * 397;
            for (int i = 0; i < _items.Count; i++)
            {
                WallOpening o = _items[i];
                h = h * 31 + o.Id;
                h = h * 31 + o.ShellIndex;
                h = h * 31 + o.HostId;
                // Rounding means 0.2504 gives 250 and 0.2506 gives 251, so a shift below half a
                // thousandth may leave the stamp unchanged.
                h = h * 31 + (int)Math.Round(o.U0 * 1000.0);
                h = h * 31 + (int)Math.Round(o.V0 * 1000.0);
                h = h * 31 + (int)Math.Round(o.U1 * 1000.0);
                h = h * 31 + (int)Math.Round(o.V1 * 1000.0);
            }
            return h;
        }

        public static void ClearSelection()
        {
            for (int i = 0; i < _items.Count; i++)
                _items[i].Selected = false;
        }

        /// <summary>
        /// Returns the first selected opening in list order, even when several are selected.
        /// </summary>
        public static bool TryGetSelected(out WallOpening opening)
        {
            opening = null;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Selected)
                {
                    opening = _items[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every selected opening; true only if at least one went.
        /// </summary>
        public static bool DeleteSelected()
        {
            int removed = _items.RemoveAll(delegate (WallOpening o) { return o.Selected; });
            return removed > 0;
        }

        /// <summary>
        /// Looks up the first opening with this id, then applies the same ordering, clamping and
        /// checks as TryAdd. ShellIndex, HostId and Name are left as they were.
        /// </summary>
        public static bool TryUpdate(int id, double u0, double v0, double u1, double v1, out string error)
        {
            error = null;
            WallOpening target = null;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Id == id)
                {
                    target = _items[i];
                    break;
                }
            }

            if (target == null)
            {
                error = "Opening not found.";
                return false;
            }

            double x0 = Math.Min(u0, u1);
            double x1 = Math.Max(u0, u1);
            double y0 = Math.Min(v0, v1);
            double y1 = Math.Max(v0, v1);

            x0 = Clamp01(x0);
            x1 = Clamp01(x1);
            y0 = Clamp01(y0);
            y1 = Clamp01(y1);

            if (x1 - x0 < MinSize || y1 - y0 < MinSize)
            {
                error = "Opening is too small.";
                return false;
            }

            if (x0 <= EdgeTol && x1 >= 1 - EdgeTol && y0 <= EdgeTol && y1 >= 1 - EdgeTol)
            {
                error = "Opening covers the whole wall.";
                return false;
            }

            // The fields are written only after every check passes, so a rejected update leaves
            // the opening unchanged.
            target.U0 = x0;
            target.V0 = y0;
            target.U1 = x1;
            target.V1 = y1;
            return true;
        }

        public static bool Remove(int id)
        {
            // Removes every opening with this id, which matters if loading produced duplicates.
            int removed = _items.RemoveAll(delegate (WallOpening o) { return o.Id == id; });
            return removed > 0;
        }

        /// <summary>Moves openings owned by one shell index to another.</summary>
        public static void RemapShellIndex(int from, int to)
        {
            // Only openings move; host Pieces lists keep the old index.
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].ShellIndex == from)
                    _items[i].ShellIndex = to;
            }
        }

        public static void DropShell(int shellIndex)
        {
            // Removes the shell's openings whatever their HostId; host Pieces are left untouched.
            _items.RemoveAll(delegate (WallOpening o) { return o.ShellIndex == shellIndex; });
        }

        /// <summary>
        /// Call after an object-space wall shell at 1-based <paramref name="deletedIndex"/> is removed.
        /// Same semantics as RemapAfterShellRemoved.
        /// </summary>
        public static void ShiftIndicesAfterDelete(int deletedIndex)
        {
            // Plain forwarder, with identical effect.
            RemapAfterShellRemoved(deletedIndex);
        }

        /// <summary>
        /// Call after an object-space wall shell at 1-based <paramref name="deletedIndex"/> is removed.
        /// Opening <c>ShellIndex</c> values and grouped-wall <c>Pieces</c> above it shift down by one.
        /// </summary>
        public static void RemapAfterShellRemoved(int deletedIndex)
        {
            // Indices of zero or below are ignored, which also protects openings already parked at
            // ShellIndex 0.
            if (deletedIndex <= 0) return;

            // Runs backward so that RemoveAt does not skip the next item. An opening on the
            // deleted shell is kept at ShellIndex 0 if it has a host, and removed if not. Example
            // with 3 deleted: shells 2, 3 (no host) and 5 become 2, removed and 4.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                WallOpening o = _items[i];
                if (o.ShellIndex == deletedIndex)
                {
                    if (o.HostId != 0)
                        o.ShellIndex = 0;
                    else
                        _items.RemoveAt(i);
                    continue;
                }
                if (o.ShellIndex > deletedIndex)
                    o.ShellIndex -= 1;
            }

            // Hosts left without pieces are dropped.
            var emptyHosts = new List<int>();
            // Pieces equal to the deleted index are removed and larger ones drop by one; [2,3,5]
            // with 3 deleted becomes [2,4].
            for (int h = 0; h < _hosts.Count; h++)
            {
                List<int> pieces = _hosts[h].Pieces;
                bool touched = false;
                for (int p = pieces.Count - 1; p >= 0; p--)
                {
                    if (pieces[p] == deletedIndex)
                    {
                        pieces.RemoveAt(p);
                        touched = true;
                    }
                    else if (pieces[p] > deletedIndex)
                    {
                        pieces[p] -= 1;
                    }
                }
                // Only hosts emptied by this deletion are collected; a host that already had no
                // pieces is kept. Ids are gathered first because dropping inside the loop would
                // shift _hosts under the index h.
                if (touched && pieces.Count == 0)
                    emptyHosts.Add(_hosts[h].Id);
            }
            // This also removes any host-linked openings that were parked at ShellIndex 0 above.
            for (int i = 0; i < emptyHosts.Count; i++)
                DropHostAndOpenings(emptyHosts[i]);
        }

        public static void DropHostAndOpenings(int hostId)
        {
            // Guarding against 0 means unlinked openings can never be swept up here.
            if (hostId <= 0) return;
            _items.RemoveAll(delegate (WallOpening o) { return o.HostId == hostId; });
            _hosts.RemoveAll(delegate (WallHost h) { return h.Id == hostId; });
        }

        public static bool ContainsUv(int shellIndex, double u, double v)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                if (o.ShellIndex != shellIndex) continue;
                // Strict interior shrunk by EdgeTol, so a point on or within 1e-4 of an edge is
                // outside; with U0 = 0.2, u = 0.20005 is not contained.
                if (u > o.U0 + EdgeTol && u < o.U1 - EdgeTol &&
                    v > o.V0 + EdgeTol && v < o.V1 - EdgeTol)
                    return true;
            }
            return false;
        }

        /// <summary>UV coordinates at which a mesh should split so no triangle crosses an opening.</summary>
        public static void CollectStations(int shellIndex, List<double> uStations, List<double> vStations)
        {
            // Null lists are ignored. Stations are appended to what the lists already hold and
            // deduplicated against it.
            if (uStations == null || vStations == null) return;
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                if (o.ShellIndex != shellIndex) continue;
                AddStation(uStations, o.U0);
                AddStation(uStations, o.U1);
                AddStation(vStations, o.V0);
                AddStation(vStations, o.V1);
            }
        }

        private static void AddStation(List<double> list, double s)
        {
            // Clamped first, then skipped if within EdgeTol of any entry; with [0.5], adding
            // 0.50008 is skipped and 0.5002 is added.
            s = Clamp01(s);
            for (int i = 0; i < list.Count; i++)
                if (Math.Abs(list[i] - s) <= EdgeTol)
                    return;
            list.Add(s);
        }

        private static double Clamp01(double x)
        {
            if (x < 0.0) return 0.0;
            if (x > 1.0) return 1.0;
            return x;
        }

        /// <summary>
        /// Same output as Write.
        /// </summary>
        public static void WriteToProject(StreamWriter writer) => Write(writer);

        public static void TryReadFromProject(StreamReader reader)
        {
            if (reader == null) return;
            // The header line is consumed even when TryRead rejects it, and the result of TryRead
            // is discarded.
            string head = reader.ReadLine();
            TryRead(head, reader);
        }

        public static void Write(StreamWriter writer)
        {
            // Any host forces the V2 layout; the first layout has no HostId field.
            if (_hosts.Count > 0)
            {
                WriteV2(writer);
                return;
            }

            // Marker, count, then seven lines per opening: id, shell, U0, V0, U1, V1, name.
            // Doubles use the "R" round-trip format, and all numbers use invariant culture.
            writer.WriteLine(Marker);
            writer.WriteLine(_items.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                writer.WriteLine(o.Id.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(o.ShellIndex.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(o.U0.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.V0.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.U1.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.V1.ToString("R", CultureInfo.InvariantCulture));
                // Empty names are written as "-". On reading, "-" becomes "WO" plus the id, so a
                // name that is literally "-" comes back changed.
                writer.WriteLine(string.IsNullOrEmpty(o.Name) ? "-" : o.Name);
            }
        }

        /// <summary>
        /// A non-matching header returns false without touching state. A match clears both lists
        /// before loading. Missing lines count as "0", and unparsable numbers stay 0. Corners are
        /// put in order but not clamped or checked.
        /// </summary>
        public static bool TryRead(string line, StreamReader reader)
        {
            if (line == MarkerV2) return TryReadV2(reader);
            if (line != Marker) return false;

            _hosts.Clear();
            _items.Clear();
            int count = 0;
            // An unreadable count leaves 0, giving an empty store after the clear.
            int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out count);
            for (int i = 0; i < count; i++)
            {
                int id = 0, shell = 0;
                double a = 0, b = 0, c = 0, d = 0;
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out shell);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out a);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out b);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out c);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                string name = reader.ReadLine() ?? "-";
                if (name == "-") name = "WO" + id;
                _items.Add(new WallOpening
                {
                    Id = id,
                    ShellIndex = shell,
                    U0 = Math.Min(a, c),
                    V0 = Math.Min(b, d),
                    U1 = Math.Max(a, c),
                    V1 = Math.Max(b, d),
                    Name = name
                });
            }
            return true;
        }

        /// <summary>
        /// Each opening takes eight lines, with HostId second. Then come the host count and, per
        /// host, the id, twelve coordinates in corner order, the piece count and the pieces.
        /// </summary>
        private static void WriteV2(StreamWriter writer)
        {
            writer.WriteLine(MarkerV2);
            writer.WriteLine(_items.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < _items.Count; i++)
            {
                var o = _items[i];
                writer.WriteLine(o.Id.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(o.HostId.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(o.ShellIndex.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(o.U0.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.V0.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.U1.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(o.V1.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(string.IsNullOrEmpty(o.Name) ? "-" : o.Name);
            }
            writer.WriteLine(_hosts.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < _hosts.Count; i++)
            {
                var h = _hosts[i];
                writer.WriteLine(h.Id.ToString(CultureInfo.InvariantCulture));
                WriteD(writer, h.X1); WriteD(writer, h.Y1); WriteD(writer, h.Z1);
                WriteD(writer, h.X2); WriteD(writer, h.Y2); WriteD(writer, h.Z2);
                WriteD(writer, h.X3); WriteD(writer, h.Y3); WriteD(writer, h.Z3);
                WriteD(writer, h.X4); WriteD(writer, h.Y4); WriteD(writer, h.Z4);
                writer.WriteLine(h.Pieces.Count.ToString(CultureInfo.InvariantCulture));
                for (int p = 0; p < h.Pieces.Count; p++)
                    writer.WriteLine(h.Pieces[p].ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void WriteD(StreamWriter writer, double v)
        {
            writer.WriteLine(v.ToString("R", CultureInfo.InvariantCulture));
        }

        private static bool TryReadV2(StreamReader reader)
        {
            // Mirrors WriteV2 field for field; a misaligned line shifts every later value.
            _items.Clear();
            _hosts.Clear();
            int count = 0;
            int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out count);
            for (int i = 0; i < count; i++)
            {
                int id = 0, hostId = 0, shell = 0;
                double a = 0, b = 0, c = 0, d = 0;
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out hostId);
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out shell);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out a);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out b);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out c);
                double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                string name = reader.ReadLine() ?? "-";
                if (name == "-") name = "WO" + id;
                _items.Add(new WallOpening
                {
                    Id = id,
                    HostId = hostId,
                    ShellIndex = shell,
                    U0 = Math.Min(a, c),
                    V0 = Math.Min(b, d),
                    U1 = Math.Max(a, c),
                    V1 = Math.Max(b, d),
                    Name = name
                });
            }
            int hostCount = 0;
            int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out hostCount);
            for (int i = 0; i < hostCount; i++)
            {
                int id = 0;
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
                var h = new WallHost { Id = id };
                h.X1 = ReadD(reader); h.Y1 = ReadD(reader); h.Z1 = ReadD(reader);
                h.X2 = ReadD(reader); h.Y2 = ReadD(reader); h.Z2 = ReadD(reader);
                h.X3 = ReadD(reader); h.Y3 = ReadD(reader); h.Z3 = ReadD(reader);
                h.X4 = ReadD(reader); h.Y4 = ReadD(reader); h.Z4 = ReadD(reader);
                int pc = 0;
                int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out pc);
                for (int p = 0; p < pc; p++)
                {
                    int shellIx = 0;
                    int.TryParse(reader.ReadLine() ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out shellIx);
                    // Pieces of zero or below are skipped, keeping the same rule as SetHostPieces.
                    if (shellIx > 0) h.Pieces.Add(shellIx);
                }
                _hosts.Add(h);
            }
            return true;
        }

        /// <summary>
        /// A missing line or unparsable text yields 0.
        /// </summary>
        private static double ReadD(StreamReader reader)
        {
            double v = 0;
            double.TryParse(reader.ReadLine() ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out v);
            return v;
        }

    }
}
