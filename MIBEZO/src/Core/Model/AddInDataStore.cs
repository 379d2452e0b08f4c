using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Per-add-in document data bags. Each add-in gets an isolated key/value
    /// bag stored in the workspace file, so it travels with the document like
    /// every other store. Values are text (UTF-8) or raw bytes; per-entry,
    /// per-add-in and per-file limits keep the file size bounded.
    /// </summary>
    internal static class AddInDataStore
    {
        public const string FileTag = "ADDINDATA_V1";
        public const int MaxIdLength = 128;
        public const int MaxKeyLength = 128;
        public const long MaxValueBytes = 1048576L;    // 1 MiB per entry
        public const long MaxBytesPerAddIn = 8388608L; // 8 MiB per add-in
        public const long MaxBytesPerFile = 33554432L; // 32 MiB per file

        /// <summary>
        /// Bags are keyed by normalized add-in id. A bag exists only while it has at least one key,
        /// which Delete enforces.
        /// </summary>
        private static readonly SortedDictionary<string, SortedDictionary<string, Entry>> Data =
            new SortedDictionary<string, SortedDictionary<string, Entry>>(StringComparer.Ordinal);
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, false);
        /// <summary>
        /// Running total of every entry's Size across all bags. It must always equal the sum, so
        /// Set, Delete and DeleteAll each adjust it by exactly what they add or remove.
        /// </summary>
        private static long _fileBytes;

        private sealed class Entry
        {
            public bool IsBytes;
            public string Text;
            public byte[] Bytes;
            public long Size;
        }

        private sealed class Saved
        {
            public KeyValuePair<string, SortedDictionary<string, Entry>>[] Bags;
            public long FileBytes;
        }

        public static bool HasAny { get { return Data.Count > 0; } }
        public static long FileBytes { get { return _fileBytes; } }

        public static void Clear()
        {
            Data.Clear();
            _fileBytes = 0;
        }

        // ---------- transaction snapshot ----------
        public static object Snapshot()
        {
            return new Saved
            {
                Bags = Data.Select(kv => new KeyValuePair<string, SortedDictionary<string, Entry>>(
                    kv.Key, new SortedDictionary<string, Entry>(kv.Value, StringComparer.Ordinal))).ToArray(),
                FileBytes = FileBytes
            };
        }

        public static void Restore(object snapshot)
        {
            Clear();
            Saved s = snapshot as Saved;
            if (s == null) return;
            foreach (KeyValuePair<string, SortedDictionary<string, Entry>> bag in s.Bags)
                Data[bag.Key] = new SortedDictionary<string, Entry>(bag.Value, StringComparer.Ordinal);
            _fileBytes = s.FileBytes;
        }

        // ---------- addressing ----------
        /// <summary>Normalises an add-in id (AddInSettingsStore.SanitizeAddInId
        /// rules) and rejects empty or overlong ids.</summary>
        public static string NormalizeId(string addInId)
        {
            if (string.IsNullOrWhiteSpace(addInId))
                throw new AddInDataException(AddInDataErrorCode.InvalidId,
                    "Add-in id must not be empty.");
            string clean = AddInSettingsStore.SanitizeAddInId(addInId);
            if (clean.Length < 1 || clean.Length > MaxIdLength)
                throw new AddInDataException(AddInDataErrorCode.InvalidId,
                    "Add-in id must be 1.." + MaxIdLength.ToString() + " characters.");
            return clean;
        }

        private static bool KeyOk(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length > MaxKeyLength) return false;
            foreach (char c in key)
            {
                if (!(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' || c == '/'))
                    return false;
            }
            return true;
        }

        // File-loaded ids must already be canonical. Re-sanitizing a corrupt
        // value could otherwise dissolve an entire bag into its empty-id slot.
        private static bool StoredIdOk(string id)
        {
            if (string.IsNullOrWhiteSpace(id) || id.Length > MaxIdLength) return false;
            return string.Equals(
                id, AddInSettingsStore.SanitizeAddInId(id), StringComparison.Ordinal);
        }

        public static void CheckKey(string key)
        {
            if (!KeyOk(key))
                throw new AddInDataException(AddInDataErrorCode.InvalidKey,
                    "Key must be 1.." + MaxKeyLength.ToString() +
                    " characters of letters, digits, '.', '-', '_', '/'.");
        }

        private static Entry Find(string id, string key)
        {
            SortedDictionary<string, Entry> bag;
            Entry e;
            return Data.TryGetValue(id, out bag) && bag.TryGetValue(key, out e) ? e : null;
        }

        /// <summary>Keys of one add-in's bag (empty list when it has none).</summary>
        public static IReadOnlyList<string> GetKeys(string id)
        {
            SortedDictionary<string, Entry> bag;
            return Data.TryGetValue(id, out bag) ? bag.Keys.ToList() : new List<string>();
        }

        /// <summary>Text value; null when the key is absent or holds bytes.</summary>
        public static string GetString(string id, string key)
        {
            Entry e = Find(id, key);
            return e != null && !e.IsBytes ? e.Text : null;
        }

        /// <summary>Byte value (defensive copy); null when absent or text.</summary>
        public static byte[] GetBytes(string id, string key)
        {
            Entry e = Find(id, key);
            return e != null && e.IsBytes ? (byte[])e.Bytes.Clone() : null;
        }

        /// <summary>Payload bytes currently used by one add-in (0 when unknown).</summary>
        public static long GetUsedBytes(string id)
        {
            SortedDictionary<string, Entry> bag;
            return Data.TryGetValue(id, out bag)
                ? bag.Values.Sum(v => v.Size) : 0;
        }

        /// <summary>Sets a text value (pass text, bytes null) or a byte value
        /// (pass bytes, text null); both null deletes the key. Enforces the
        /// per-entry, per-add-in and per-file limits.</summary>
        public static void Set(string id, string key, string text, byte[] bytes)
        {
            if (text == null && bytes == null)
            {
                Delete(id, key);
                return;
            }
            long size = bytes != null ? bytes.Length : Utf8.GetByteCount(text);
            if (size > MaxValueBytes)
                throw new AddInDataException(AddInDataErrorCode.TooLarge,
                    "One value is limited to 1 MiB.");
            // One entry's real file cost: its UTF-8 key bytes plus its payload.
            long cost = Utf8.GetByteCount(key) + size;
            // Replacing a key credits back its old cost, so overwriting a large value with one of
            // the same size is allowed even at a limit.
            Entry old = Find(id, key);
            long oldCost = old != null ? old.Size : 0;
            if (GetUsedBytes(id) + cost - oldCost > MaxBytesPerAddIn)
                throw new AddInDataException(AddInDataErrorCode.TooLarge,
                    "Data of one add-in is limited to 8 MiB per file.");
            if (_fileBytes + cost - oldCost > MaxBytesPerFile)
                throw new AddInDataException(AddInDataErrorCode.TooLarge,
                    "Add-in data is limited to 32 MiB per file.");

            Put(id, key, new Entry
            {
                IsBytes = bytes != null,
                Text = bytes != null ? null : text,
                Bytes = bytes != null ? (byte[])bytes.Clone() : null,
                Size = cost
            }, cost - oldCost);
        }

        private static void Put(string id, string key, Entry e, long delta)
        {
            SortedDictionary<string, Entry> bag;
            if (!Data.TryGetValue(id, out bag))
            {
                bag = new SortedDictionary<string, Entry>(StringComparer.Ordinal);
                Data[id] = bag;
            }
            bag[key] = e;
            _fileBytes += delta;
        }

        /// <summary>Removes one key; true when it existed.</summary>
        public static bool Delete(string id, string key)
        {
            SortedDictionary<string, Entry> bag;
            Entry e;
            if (!Data.TryGetValue(id, out bag) || !bag.TryGetValue(key, out e)) return false;
            bag.Remove(key);
            // An emptied bag is removed so that HasAny and Write see no add-in data.
            if (bag.Count == 0) Data.Remove(id);
            _fileBytes -= e.Size;
            return true;
        }

        /// <summary>Removes the whole bag; returns the number of keys dropped.</summary>
        public static int DeleteAll(string id)
        {
            SortedDictionary<string, Entry> bag;
            if (!Data.TryGetValue(id, out bag)) return 0;
            int count = bag.Count;
            _fileBytes -= bag.Values.Sum(v => v.Size);
            Data.Remove(id);
            return count;
        }

        // ---------- file persistence ----------
        /// <summary>Writes the data section (body tab-separated, one entry per
        /// line); key order is deterministic (ordinal sort).</summary>
        public static void Write(StreamWriter sw)
        {
            if (sw == null) return;
            if (Data.Count == 0) return;   // no bags, nothing to write
            int total = Data.Values.Sum(b => b.Count);
            sw.WriteLine(FileTag);
            sw.WriteLine(total.ToString(CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, SortedDictionary<string, Entry>> bag in Data)
            {
                foreach (KeyValuePair<string, Entry> kv in bag.Value)
                {
                    Entry e = kv.Value;
                    sw.WriteLine(ElementTagStore.EscapeForFile(bag.Key) + "\t"
                        + ElementTagStore.EscapeForFile(kv.Key) + "\t"
                        + (e.IsBytes
                            ? "b\t" + Convert.ToBase64String(e.Bytes)
                            : "s\t" + ElementTagStore.EscapeForFile(e.Text)));
                }
            }
        }

        /// <summary>Restores the data section; malformed entries are skipped and a
        /// failed restore leaves the store empty.</summary>
        public static void ReadBody(Func<string> readLine)
        {
            Clear();
            try
            {
                int count;
                if (!int.TryParse((readLine() ?? string.Empty).Trim(),
                        NumberStyles.Integer, CultureInfo.InvariantCulture, out count)
                    || count < 0 || count > 10000000) return;
                for (int i = 0; i < count; i++)
                {
                    string line = readLine();
                    if (line == null) break;
                    string[] f = line.Split('\t');
                    if (f.Length < 4) continue;
                    string id = ElementTagStore.UnescapeForFile(f[0]);
                    string key = ElementTagStore.UnescapeForFile(f[1]);
                    if (!StoredIdOk(id) || !KeyOk(key)) continue;
                    string text = null;
                    byte[] bytes = null;
                    if (f[2] == "s") text = ElementTagStore.UnescapeForFile(f[3]);
                    else if (f[2] == "b")
                    {
                        // Text is unescaped; bytes are Base64, and invalid Base64 skips just that
                        // line.
                        try { bytes = Convert.FromBase64String(f[3]); }
                        catch (FormatException) { continue; }
                    }
                    else continue;
                    try { Set(id, key, text, bytes); }
                    catch (AddInDataException) { }  // corrupt oversize entry: skip
                }
            }
            catch
            {
                Clear();
            }
        }
    }
}
