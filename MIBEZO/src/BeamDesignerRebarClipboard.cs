/*
 * Keeps one rebar snapshot in static memory so it can be pasted into any designer window of the
 * process, and writes or reads the same snapshot, with its span count, length and name, to a
 * .bdrebar file. Set copies the caller's array in and TryGet copies it back out, so neither side
 * shares the stored array; Clear resets every field. The file methods are independent of the
 * in-memory slot: SaveToFile and TryLoadFromFile pass everything through parameters and never
 * touch the stored payload.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO
{
    /// <summary>
    /// Cross-instance rebar template bridge for the standalone beam designer.
    /// The payload is a byte-for-byte clone of the binary snapshot used by
    /// copy/paste, so callers cannot mutate the stored payload.
    /// </summary>
    public static class BeamDesignerRebarClipboard
    {
        /// <summary>
        /// Written with BinaryWriter.Write(string), so on disk it is a one-byte length prefix
        /// followed by the characters, not raw bytes; TryLoadFromFile reads it back with ReadString
        /// and compares.
        /// </summary>
        public const string FileMagic = "BDREBAR1";
        public const string FileFilter =
            "Beam rebar template (*.bdrebar)|*.bdrebar|All files (*.*)|*.*";

        /// <summary>
        /// Null until the first Set and again after Clear; HasData treats an empty array like null,
        /// and Set rejects empty input anyway.
        /// </summary>
        private static byte[] _payload;
        public static bool HasData
        {
            get { return _payload != null && _payload.Length > 0; }
        }

        public static int SourceSpans { get; private set; }
        public static double SourceLengthM { get; private set; }
        public static string SourceName { get; private set; }

        public static void Set(byte[] snapshot, int spans, double lengthM, string name)
        {
            if (snapshot == null || snapshot.Length == 0) throw new ArgumentException("snapshot");
            // Cloning here keeps later edits to the caller's array from reaching the stored
            // template.
            _payload = (byte[])snapshot.Clone();
            SourceSpans = spans;
            SourceLengthM = lengthM;
            SourceName = name ?? "";
        }

        public static bool TryGet(out byte[] snapshot, out int spans, out double lengthM, out string name)
        {
            snapshot = null; spans = 0; lengthM = 0; name = "";
            if (!HasData) return false;
            // A fresh copy each call, so a paste target may modify what it receives.
            snapshot = (byte[])_payload.Clone();
            spans = SourceSpans;
            lengthM = SourceLengthM;
            name = SourceName ?? "";
            return true;
        }

        public static void Clear()
        {
            _payload = null;
            SourceSpans = 0;
            SourceLengthM = 0;
            SourceName = "";
        }

        public static void SaveToFile(string path, byte[] snapshot,
            int spans, double lengthM, string name)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            if (snapshot == null) throw new ArgumentNullException("snapshot");
            // FileMode.Create truncates an existing file. The write order must match the read
            // order in TryLoadFromFile: magic, Int32 spans, Double length, length-prefixed name,
            // Int32 byte count, raw bytes.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var bw = new BinaryWriter(fs, Encoding.UTF8))
            {
                bw.Write(FileMagic);
                bw.Write(spans);
                bw.Write(lengthM);
                bw.Write(name ?? "");
                bw.Write(snapshot.Length);
                bw.Write(snapshot);
            }
        }

        public static bool TryLoadFromFile(string path, out byte[] snapshot,
            out int spans, out double lengthM, out string name)
        {
            snapshot = null; spans = 0; lengthM = 0; name = "";
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs, Encoding.UTF8))
            {
                string magic = br.ReadString();
                if (magic != FileMagic) return false;
                spans = br.ReadInt32();
                lengthM = br.ReadDouble();
                name = br.ReadString();
                int n = br.ReadInt32();
                // Rejects empty payloads and counts above 50 MiB (52,428,800 bytes) before
                // reading, so a corrupt length cannot request a huge allocation.
                if (n < 1 || n > 50 * 1024 * 1024) return false;
                snapshot = br.ReadBytes(n);
                // ReadBytes returns fewer bytes at end of stream, so a cut-off file yields false,
                // though the out values read so far stay filled.
                if (snapshot.Length != n) return false;
            }
            return true;
        }

        public static string FormatSummary()
        {
            // Example: no name, 3 spans, 12.5 m gives "clipboard | spans=3 | L=12.5 m"; 0.###
            // keeps at most three decimals.
            if (!HasData) return "";
            return string.Format(CultureInfo.InvariantCulture,
                "{0} | spans={1} | L={2:0.###} m",
                string.IsNullOrEmpty(SourceName) ? "clipboard" : SourceName,
                SourceSpans, SourceLengthM);
        }
    }
}
