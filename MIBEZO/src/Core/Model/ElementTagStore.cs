/*
 * Keeps free-text string tags for joints, frames and shells in memory. Each kind has its own map
 * from element index to an ordinal key-to-value map, and all of it is static state shared by every
 * caller. Set, Get, Remove and Find edit and query that state, Snapshot and Restore copy it out
 * and back in, and OnCompacted renumbers a kind after one of its elements is removed. Write and
 * TryRead move the same state to and from a text section that starts with FileTag. Esc and Unesc
 * stop tabs and line breaks inside keys and values from splitting that section's tab-separated
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO.Core.Model
{
    public static class ElementTagStore
    {
        public const string FileTag = "ELEMTAGS_V1";
        /// <summary>
        /// Kind numbers are also positions in byKind, so they must stay 0, 1 and 2 and match the
        /// range checks in K and TryRead.
        /// </summary>
        public const int KindJoint = 0, KindFrame = 1, KindShell = 2;

        /// <summary>
        /// When an element's map becomes empty, Remove drops that index, so an element does not
        /// linger after its last tag is removed.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<string, string>>[] byKind =
            new[] { new Dictionary<int, Dictionary<string, string>>(),
                    new Dictionary<int, Dictionary<string, string>>(),
                    new Dictionary<int, Dictionary<string, string>>() };

        /// <summary>
        /// Every public member that takes a kind goes through here, so a kind outside 0..2 throws
        /// ArgumentOutOfRangeException instead of indexing past the array.
        /// </summary>
        private static Dictionary<int, Dictionary<string, string>> K(int kind)
        {
            if (kind < 0 || kind > 2) throw new ArgumentOutOfRangeException("kind");
            return byKind[kind];
        }

        public static bool HasAny
        {
            get { foreach (var d in byKind) if (d.Count > 0) return true; return false; }
        }

        public static void Clear() { foreach (var d in byKind) d.Clear(); }

        /// <summary>
        /// Each inner map is copied, so later changes to the store leave the snapshot untouched.
        /// Entry order inside each list follows dictionary enumeration, not index order.
        /// </summary>
        public static List<KeyValuePair<int, Dictionary<string, string>>>[] Snapshot()
        {
            var s = new List<KeyValuePair<int, Dictionary<string, string>>>[byKind.Length];
            for (int i = 0; i < byKind.Length; i++)
            {
                s[i] = new List<KeyValuePair<int, Dictionary<string, string>>>();
                foreach (var kv in byKind[i])
                    s[i].Add(new KeyValuePair<int, Dictionary<string, string>>(kv.Key,
                        new Dictionary<string, string>(kv.Value)));
            }
            return s;
        }

        /// <summary>
        /// Clears first, so a null snapshot leaves the store empty. Inner maps from the snapshot
        /// are copied, so later Set calls do not change the snapshot.
        /// </summary>
        public static void Restore(List<KeyValuePair<int, Dictionary<string, string>>>[] snap)
        {
            Clear();
            if (snap == null) return;
            // Extra lists in a longer snapshot are ignored, and a shorter snapshot leaves the
            // missing kinds empty.
            for (int i = 0; i < byKind.Length && i < snap.Length; i++)
                foreach (var kv in snap[i]) byKind[i][kv.Key] = new Dictionary<string, string>(kv.Value, StringComparer.Ordinal);
        }

        /// <summary>
        /// A null value means delete, so Set(kind, i, key, null) acts like Remove, while an empty
        /// string is stored as a real value. The key check runs before K, so an empty key throws
        /// ArgumentException even when the kind is also bad.
        /// </summary>
        public static void Set(int kind, int index, string key, string value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("Tag key is empty.", "key");
            var map = K(kind);
            if (value == null) { Remove(kind, index, key); return; }
            Dictionary<string, string> elem;
            if (!map.TryGetValue(index, out elem))
                map[index] = elem = new Dictionary<string, string>(StringComparer.Ordinal);
            elem[key] = value;
        }

        /// <summary>
        /// Returns null for a null key, an untagged element or a missing key. Set does not store
        /// null values, so for tags written through Set a null result means the tag is absent.
        /// </summary>
        public static string Get(int kind, int index, string key)
        {
            Dictionary<string, string> elem;
            string val;
            if (key != null && K(kind).TryGetValue(index, out elem) && elem.TryGetValue(key, out val)) return val;
            return null;
        }

        /// <summary>
        /// Returns true only when a tag was actually removed. Removing an element's last tag also
        /// deletes that element's entry.
        /// </summary>
        public static bool Remove(int kind, int index, string key)
        {
            var map = K(kind);
            Dictionary<string, string> elem;
            if (key == null || !map.TryGetValue(index, out elem) || !elem.Remove(key)) return false;
            if (elem.Count == 0) map.Remove(index);
            return true;
        }

        /// <summary>
        /// Returns a copy, which is empty when the element has no tags, so callers may edit the
        /// result without touching the store.
        /// </summary>
        public static Dictionary<string, string> GetAll(int kind, int index)
        {
            Dictionary<string, string> elem;
            return K(kind).TryGetValue(index, out elem)
                ? new Dictionary<string, string>(elem, StringComparer.Ordinal)
                : new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public static void ClearElement(int kind, int index) { K(kind).Remove(index); }

        /// <summary>
        /// A null value matches every element that has the key at all; a non-null value must match
        /// exactly and case-sensitively. Indices come back ascending, so tags on elements 7 and 3
        /// return [3, 7].
        /// </summary>
        public static List<int> Find(int kind, string key, string value)
        {
            var result = new List<int>();
            foreach (var kv in K(kind))
            {
                string v;
                if (kv.Value.TryGetValue(key, out v) && (value == null || string.Equals(v, value, StringComparison.Ordinal)))
                    result.Add(kv.Key);
            }
            result.Sort();
            return result;
        }

        // Drops the tags of the removed element and shifts every later element down by one.
        public static void OnCompacted(int kind, int removedIndex)
        {
            var map = K(kind);
            if (map.Count == 0) return;
            // The pairs are copied first so the map can be cleared and refilled without being
            // changed during enumeration. Example: tagged indices 2, 5 and 7 with removedIndex 5
            // become 2 and 6, and the tags of 5 are gone.
            var old = new List<KeyValuePair<int, Dictionary<string, string>>>(map);
            map.Clear();
            foreach (var kv in old)
            {
                if (kv.Key == removedIndex) continue;
                map[kv.Key > removedIndex ? kv.Key - 1 : kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// Nothing is written when the store is empty, not even FileTag. The count line holds the
        /// total number of tags across all kinds, which is one per data line that follows and is
        /// the number of lines TryRead will consume.
        /// </summary>
        public static void Write(StreamWriter sw)
        {
            if (sw == null || !HasAny) return;
            int n = 0;
            foreach (var d in byKind) foreach (var kv in d) n += kv.Value.Count;
            sw.WriteLine(FileTag);
            sw.WriteLine(n.ToString(CultureInfo.InvariantCulture));
            // Kinds are written in order 0, 1, 2, with indices ascending within each kind. Each
            // line holds kind, index, escaped key and escaped value separated by tabs, so tag
            // group=A on frame 12 becomes 1, tab, 12, tab, group, tab, A.
            for (int kind = 0; kind < 3; kind++)
            {
                var idxs = new List<int>(byKind[kind].Keys);
                idxs.Sort();
                foreach (int idx in idxs)
                    foreach (var kv in byKind[kind][idx])
                        sw.WriteLine(kind.ToString(CultureInfo.InvariantCulture) + "\t" +
                            idx.ToString(CultureInfo.InvariantCulture) + "\t" +
                            Esc(kv.Key) + "\t" + Esc(kv.Value));
            }
        }

        /// <summary>
        /// The store is cleared before reading, so a bad header, a bad count or an exception leaves
        /// it empty rather than mixed with old tags. The count must be an integer from 0 to
        /// 10,000,000, or reading stops.
        /// </summary>
        public static void TryRead(StreamReader reader)
        {
            Clear();
            if (reader == null || reader.EndOfStream) return;
            try
            {
                if (!string.Equals(reader.ReadLine(), FileTag, StringComparison.Ordinal)) return;

                int n;
                if (!int.TryParse((reader.ReadLine() ?? "").Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out n) || n < 0 || n > 10000000) return;

                // The loop counts lines, not accepted tags. A malformed line is skipped but still
                // uses up one of the n lines, and if the stream ends early the loop stops and
                // keeps the tags read so far.
                for (int r = 0; r < n; r++)
                {
                    string line = reader.ReadLine();
                    if (line == null) break;
                    string[] f = line.Split('\t');
                    if (f.Length != 4) continue;
                    int kind, idx;
                    if (!int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out kind) || kind < 0 || kind > 2) continue;
                    // Indices below 1 are dropped here, so entries in the file are taken as
                    // 1-based.
                    if (!int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out idx) || idx < 1) continue;
                    string key = Unesc(f[2]);
                    // Set would throw on an empty key, so such a line is skipped instead. Unesc
                    // does not return null, so the value is stored rather than treated as a
                    // delete.
                    if (key.Length == 0) continue;
                    Set(kind, idx, key, Unesc(f[3]));
                }
            }
            catch { Clear(); }
        }

        // \ , TAB , newline and CR must be escaped: key and value are free text and can
        // contain any of them, and splitting a line on an unescaped TAB silently shifts every
        // later field.
        private static string Esc(string s)
        {
            // Each special character becomes a backslash plus a letter, so a value x, tab, y is
            // written as x, backslash, t, y and holds no raw tab. Null input is not handled here;
            // EscapeForFile maps null to an empty string first.
            var sb = new StringBuilder(s.Length);
            foreach (char ch in s)
            {
                if (ch == '\\') sb.Append("\\\\");
                else if (ch == '\t') sb.Append("\\t");
                else if (ch == '\n') sb.Append("\\n");
                else if (ch == '\r') sb.Append("\\r");
                else sb.Append(ch);
            }
            return sb.ToString();
        }
        /// <summary>
        /// These wrappers expose the same escaping to the rest of the assembly, and EscapeForFile
        /// turns null into an empty string.
        /// </summary>
        internal static string UnescapeForFile(string s) { return Unesc(s); }
        internal static string EscapeForFile(string s) { return Esc(s ?? string.Empty); }

        /// <summary>
        /// Reverses Esc. A backslash takes the next character: t, n and r become tab, newline and
        /// carriage return, and any other character, including a second backslash, stands for
        /// itself. A backslash that ends the string is kept as is, and null gives an empty string.
        /// </summary>
        private static string Unesc(string s)
        {
            if (s == null) return string.Empty;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
