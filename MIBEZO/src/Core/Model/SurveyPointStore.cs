/*
 * Keeps survey points in static in-memory state: ById holds records in id order and ByName maps
 * each trimmed name to its id. AddRange, Update, Delete, Restore and ReadBody keep both maps in
 * step, and _nextId supplies ids for new points. AddRange validates a whole batch before storing
 * any of it, so a thrown error leaves the store unchanged. Snapshot and Restore copy records for
 * transactions. Write emits a tagged section, and ReadBody rebuilds the store from one, skipping
 * lines it cannot use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Survey points — guide markers placed from survey data. They are not
    /// model objects; a point only marks where something was surveyed.
    ///
    /// Body lines are tab-separated:
    ///   <id> <x> <y> <z> <escaped name> <escaped owner> <escaped description>
    /// under the <c>SURVEYPT_V1</c> header; a survey section is optional and
    /// absent from files without survey points. Owner stamps the add-in that
    /// created a point.
    /// </summary>
    internal static class SurveyPointStore
    {
        /// <summary>
        /// Write emits this header line, but ReadBody starts at the count line after it, so the
        /// caller must read the tag first.
        /// </summary>
        public const string FileTag = "SURVEYPT_V1";
        /// <summary>
        /// Caps AddRange and the count that ReadBody accepts from a file.
        /// </summary>
        public const int MaxPoints = 100000;
        public const int MaxNameLength = 64;
        public const int MaxDescriptionLength = 1024;
        public const int MaxOwnerLength = 128;
        /// <summary>
        /// CheckCoordinates rejects any axis whose absolute value exceeds this; for example,
        /// 1000000.5 fails.
        /// </summary>
        public const double MaxAbsCoordinate = 1e6;   // metres

        /// <summary>
        /// Sorted by id, so GetAll, Markers and Write list points in ascending id order.
        /// </summary>
        private static readonly SortedDictionary<int, Rec> ById =
            new SortedDictionary<int, Rec>();
        /// <summary>
        /// Ordinal comparison makes names case-sensitive: "sp1" and "SP1" can both exist.
        /// </summary>
        private static readonly Dictionary<string, int> ByName =
            new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Delete never lowers this, so AddRange does not reuse a deleted id until Clear or a load
        /// resets it.
        /// </summary>
        private static int _nextId = 1;
        public static bool Show = true;

        /// <summary>
        /// Mutable record; Update changes it in place, which is why snapshots copy records instead
        /// of sharing them.
        /// </summary>
        private sealed class Rec
        {
            public int Id;
            public string Name;
            public double X, Y, Z;
            public string Description;
            public string Owner;
        }

        private sealed class Saved
        {
            public Rec[] Recs;
            public int NextId;
        }

        public static int Count { get { return ById.Count; } }
        public static bool HasAny { get { return ById.Count > 0; } }

        /// <summary>
        /// Also resets the id counter, so the next AddRange after Clear starts again at 1.
        /// </summary>
        public static void Clear()
        {
            ById.Clear();
            ByName.Clear();
            _nextId = 1;
        }

        // ---------- transaction snapshot (internal records) ----------
        private static Rec CopyRec(Rec r)
        {
            // Field-by-field copy, so a later in-place Update cannot alter a record already held
            // in a snapshot.
            return new Rec
            {
                Id = r.Id, Name = r.Name,
                X = r.X, Y = r.Y, Z = r.Z,
                Description = r.Description, Owner = r.Owner
            };
        }

        /// <summary>
        /// Returns an opaque object that only Restore understands.
        /// </summary>
        public static object Snapshot()
        {
            return new Saved
            {
                Recs = ById.Values.Select(CopyRec).ToArray(),
                NextId = _nextId
            };
        }

        public static void Restore(object snapshot)
        {
            // Clearing first means a null or foreign snapshot leaves the store empty rather than
            // half-restored.
            Clear();
            Saved s = snapshot as Saved;
            if (s == null) return;
            foreach (Rec saved in s.Recs)
            {
                // Copies again, so the same snapshot can be restored more than once.
                Rec r = CopyRec(saved);
                ById[r.Id] = r;
                ByName[r.Name] = r.Id;
            }
            _nextId = s.NextId;
        }

        // ---------- POCO conversion ----------
        private static SurveyPointData ToData(Rec r)
        {
            // Builds a new SurveyPointData on each call, so callers cannot change stored records
            // through it.
            return new SurveyPointData
            {
                Id = r.Id, Name = r.Name,
                X = r.X, Y = r.Y, Z = r.Z,
                Description = r.Description,
                OwnerAddInId = r.Owner
            };
        }

        public static IReadOnlyList<SurveyPointData> GetAll()
        {
            return ById.Values.Select(ToData).ToList();
        }

        public static bool TryGet(int id, out SurveyPointData point)
        {
            Rec r;
            point = ById.TryGetValue(id, out r) ? ToData(r) : null;
            return point != null;
        }

        /// <summary>Exact, case-sensitive lookup by (trimmed) Name; null point
        /// when not found.</summary>
        public static bool TryFind(string name, out SurveyPointData point)
        {
            point = null;
            if (name == null) return false;
            int id;
            // Trims the query to match the trimmed names CheckName stores; " SP3 " finds "SP3".
            return ByName.TryGetValue(name.Trim(), out id) && TryGet(id, out point);
        }

        /// <summary>(name, [x, y, z]) markers for rendering.</summary>
        public static List<KeyValuePair<string, double[]>> Markers()
        {
            List<KeyValuePair<string, double[]>> markers =
                new List<KeyValuePair<string, double[]>>(ById.Count);
            foreach (Rec r in ById.Values)
                markers.Add(new KeyValuePair<string, double[]>(
                    r.Name, new[] { r.X, r.Y, r.Z }));
            return markers;
        }

        private static SurveyPointException Fail(SurveyPointErrorCode code, string message)
        {
            return new SurveyPointException(code, message);
        }

        private static void CheckCoordinates(double x, double y, double z)
        {
            // NaN, either infinity, or a magnitude above 1e6 on any axis throws
            // InvalidCoordinates.
            foreach (double v in new[] { x, y, z })
                if (double.IsNaN(v) || double.IsInfinity(v)
                    || Math.Abs(v) > MaxAbsCoordinate)
                    throw Fail(SurveyPointErrorCode.InvalidCoordinates,
                        "Survey point coordinates must be finite and |v| <= " +
                        "1e6 m.");
        }

        // No control characters in a name: safe for tables and rendered labels.
        private static string CheckName(string name)
        {
            // Trimming happens before the length check, so surrounding spaces do not count toward
            // the 64-character limit.
            string n = name.Trim();
            if (n.Length < 1 || n.Length > MaxNameLength)
                throw Fail(SurveyPointErrorCode.InvalidText,
                    "Survey point name must be 1.." +
                    MaxNameLength.ToString() + " characters.");
            foreach (char c in n)
                if (char.IsControl(c))
                    throw Fail(SurveyPointErrorCode.InvalidText,
                        "Survey point name must not contain control characters.");
            return n;
        }

        private static string CheckDescription(string d)
        {
            // A null description is stored as an empty string.
            d = d ?? string.Empty;
            if (d.Length > MaxDescriptionLength)
                throw Fail(SurveyPointErrorCode.InvalidText,
                    "Survey point description must be 0.." +
                    MaxDescriptionLength.ToString() + " characters.");
            return d;
        }

        private static string Owner(string owner)
        {
            // A blank owner is stored as an empty string; otherwise the length limit applies to
            // the sanitized id, not the input.
            if (string.IsNullOrWhiteSpace(owner)) return string.Empty;
            string clean = AddInSettingsStore.SanitizeAddInId(owner);
            if (clean.Length > MaxOwnerLength)
                throw Fail(SurveyPointErrorCode.InvalidText,
                    "Owner add-in id must be 1.." +
                    MaxOwnerLength.ToString() + " characters.");
            return clean;
        }

        /// <summary>"SP" + id; an existing user name with that value gets a
        /// numeric suffix so auto names never collide.</summary>
        private static string DefaultName(int id, ICollection<string> taken)
        {
            // Example: for id 7 with "SP7" already taken by a user-named point, this tries
            // "SP7_1", then "SP7_2", and so on, returning the first free name.
            string baseName = "SP" + id.ToString(CultureInfo.InvariantCulture);
            if (!taken.Contains(baseName)) return baseName;
            int k = 1;
            while (taken.Contains(baseName + "_" +
                k.ToString(CultureInfo.InvariantCulture)))
                k++;
            return baseName + "_" + k.ToString(CultureInfo.InvariantCulture);
        }

        public static List<int> AddRange(IList<SurveyPointData> points)
        {
            if (points == null) throw new ArgumentNullException("points");
            // Checks capacity for the whole batch up front; 99,999 stored points plus a batch of 2
            // rejects the entire batch.
            if (ById.Count + points.Count > MaxPoints)
                throw Fail(SurveyPointErrorCode.CapacityExceeded,
                    "A file holds at most " + MaxPoints.ToString() +
                    " survey points.");

            List<Rec> prepared = new List<Rec>(points.Count);
            // Starts from the existing names and gains each name assigned in this batch, so
            // duplicates inside the batch are also rejected.
            HashSet<string> taken = new HashSet<string>(ByName.Keys, StringComparer.Ordinal);
            // Ids are assigned consecutively from _nextId but committed only after every point has
            // passed validation.
            int id = _nextId;
            foreach (SurveyPointData p in points)
            {
                if (p == null)
                    throw new ArgumentNullException("points", "A survey point is null.");
                CheckCoordinates(p.X, p.Y, p.Z);

                string name = string.IsNullOrWhiteSpace(p.Name) ? null
                    : CheckName(p.Name);
                if (name != null && taken.Contains(name))
                    throw Fail(SurveyPointErrorCode.DuplicateName,
                        "Survey point name '" + name + "' already exists.");
                // The default name is built from the id this point is about to receive.
                if (name == null) name = DefaultName(id, taken);
                taken.Add(name);

                prepared.Add(new Rec
                {
                    Id = id,
                    Name = name,
                    X = p.X, Y = p.Y, Z = p.Z,
                    Description = CheckDescription(p.Description),
                    Owner = Owner(p.OwnerAddInId)
                });
                id++;
            }

            // Commit phase: nothing is written to ById or ByName until every point has been
            // validated.
            foreach (Rec r in prepared)
            {
                ById[r.Id] = r;
                ByName[r.Name] = r.Id;
            }
            _nextId = id;
            // Ids are returned in input order, one per point.
            return prepared.Select(r => r.Id).ToList();
        }

        /// <summary>Updates Name (only when changed and free), Coordinates and
        /// Description by Id. Null/blank Name keeps the current name.</summary>
        public static void Update(SurveyPointData p)
        {
            if (p == null) throw new ArgumentNullException("p");
            Rec existing;
            if (!ById.TryGetValue(p.Id, out existing))
                throw Fail(SurveyPointErrorCode.InvalidId,
                    "No survey point has Id " + p.Id.ToString() + ".");
            CheckCoordinates(p.X, p.Y, p.Z);

            // A blank name keeps the current one; otherwise CheckName trims and validates it.
            string name = string.IsNullOrWhiteSpace(p.Name) ? existing.Name
                : CheckName(p.Name);
            int owner;
            // A name held by this same point passes, so re-sending an unchanged name is not
            // treated as a duplicate.
            if (ByName.TryGetValue(name, out owner) && owner != existing.Id)
                throw Fail(SurveyPointErrorCode.DuplicateName,
                    "Survey point name '" + name + "' already exists.");
            // All validation finishes before any mutation, so a throw leaves the record untouched;
            // a null description clears the old one. The owner is never changed here.
            string description = CheckDescription(p.Description);

            // On rename, the old index entry is removed before the new one is added, so the maps
            // still agree afterward.
            if (!string.Equals(name, existing.Name, StringComparison.Ordinal))
            {
                ByName.Remove(existing.Name);
                ByName[name] = existing.Id;
                existing.Name = name;
            }
            existing.X = p.X; existing.Y = p.Y; existing.Z = p.Z;
            existing.Description = description;
        }

        public static bool Delete(int id)
        {
            Rec r;
            if (!ById.TryGetValue(id, out r)) return false;
            ById.Remove(id);
            // Removes the point from both maps; _nextId is left unchanged.
            ByName.Remove(r.Name);
            return true;
        }

        // ---------- file persistence ----------
        public static void Write(StreamWriter sw)
        {
            if (sw == null) return;
            // With no points, nothing is written, so the file has no survey section.
            if (ById.Count == 0) return;
            CultureInfo inv = CultureInfo.InvariantCulture;
            sw.WriteLine(FileTag);
            // Count line: point count, a tab, then _nextId, so ids are not reused after reload.
            sw.WriteLine(ById.Count.ToString(inv) + "\t" + _nextId.ToString(inv));
            // The "R" format with the invariant culture writes doubles that parse back to the same
            // value.
            foreach (Rec r in ById.Values)
                sw.WriteLine(r.Id.ToString(inv) + "\t"
                    + r.X.ToString("R", inv) + "\t" + r.Y.ToString("R", inv)
                    + "\t" + r.Z.ToString("R", inv) + "\t"
                    + ElementTagStore.EscapeForFile(r.Name) + "\t"
                    + ElementTagStore.EscapeForFile(r.Owner) + "\t"
                    + ElementTagStore.EscapeForFile(r.Description));
        }

        public static void ReadBody(Func<string> readLine)
        {
            // Starts from an empty store; the catch below clears again so an exception never
            // leaves a partial load.
            Clear();
            try
            {
                CultureInfo inv = CultureInfo.InvariantCulture;
                string[] head = (readLine() ?? string.Empty).Split('\t');
                int count;
                int nextId = 1;
                if (head.Length < 1
                    || !int.TryParse(head[0].Trim(), NumberStyles.Integer, inv, out count)
                    || count < 0 || count > MaxPoints) return;
                // nextId is optional; a failed parse sets it to 0, which the final Math.Max
                // corrects.
                if (head.Length > 1)
                    int.TryParse(head[1].Trim(), NumberStyles.Integer, inv, out nextId);

                int maxId = 0;
                for (int i = 0; i < count; i++)
                {
                    string line = readLine();
                    // A file that ends early stops the loop, keeping the points read so far.
                    if (line == null) break;
                    string[] f = line.Split('\t');
                    // Lines with fewer than seven fields are skipped; any extra fields are
                    // ignored.
                    if (f.Length < 7) continue;
                    int sid;
                    // Ids must be positive, and the first line with a given id wins; later repeats
                    // are skipped.
                    if (!int.TryParse(f[0], NumberStyles.Integer, inv, out sid)
                        || sid < 1 || ById.ContainsKey(sid)) continue;

                    double x, y, z;
                    if (!double.TryParse(f[1], NumberStyles.Float, inv, out x)
                        || !double.TryParse(f[2], NumberStyles.Float, inv, out y)
                        || !double.TryParse(f[3], NumberStyles.Float, inv, out z))
                        continue;

                    // Names are trimmed and must be 1..64 characters and unique, or the line is
                    // skipped.
                    string name = ElementTagStore.UnescapeForFile(f[4]).Trim();
                    if (name.Length < 1 || name.Length > MaxNameLength
                        || ByName.ContainsKey(name)) continue;
                    try { CheckCoordinates(x, y, z); }
                    catch (SurveyPointException) { continue; }

                    string desc = ElementTagStore.UnescapeForFile(f[6]);
                    // An overlong description is cut to 1024 characters rather than dropping the
                    // point.
                    if (desc.Length > MaxDescriptionLength)
                        desc = desc.Substring(0, MaxDescriptionLength);

                    ById[sid] = new Rec
                    {
                        Id = sid, Name = name,
                        X = x, Y = y, Z = z,
                        Owner = ElementTagStore.UnescapeForFile(f[5]),
                        Description = desc
                    };
                    ByName[name] = sid;
                    if (sid > maxId) maxId = sid;
                }

                // Example: header nextId 5 with a highest loaded id of 9 gives 10; header nextId
                // 20 gives 20. Loaded ids are never handed out again.
                _nextId = Math.Max(Math.Max(nextId, maxId + 1), 1);
            }
            catch
            {
                Clear();
            }
        }
    }
}
