/*
 * Reads, writes and checks license records stored as key=value lines followed by a signature
 * marker and a Base64 signature. Canonical builds the exact UTF-8 bytes that get signed and
 * verified. Parse turns text back into a LicenseData after checking keys, version, dates and type,
 * and ToAmslic and Parse round-trip through the same escaping. ToTextKey packs the canonical bytes
 * and the signature into a dashed Base32 string. FromTextKey unpacks that string and sends the
 * rebuilt text through Parse, so both forms get the same validation.
 */
using System;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace MIBEZO.Licensing
{
    /// <summary>A parsed .amslic file (key=value, one per line).</summary>
    public sealed class LicenseData
    {
        /// <summary>
        /// Raw field values keyed by field name; Parse only admits names from KeysV2 and rejects a
        /// key that appears twice.
        /// </summary>
        public readonly Dictionary<string, string> F = new Dictionary<string, string>();
        public byte[] Signature;

        public const string TypePerpetual = "Perpetual";
        public const string TypeTerm = "Term";

        // v1 keys (no licenseType/expiresAt); v2 adds them.
        public static readonly string[] Keys = { "v", "kid", "licenseId", "name", "email", "fp", "edition", "issueDate", "updatesUntil", "seats" };
        public static readonly string[] KeysV2 = { "v", "kid", "licenseId", "name", "email", "fp", "edition", "issueDate", "updatesUntil", "seats", "licenseType", "expiresAt" };

        /// <summary>
        /// Any version other than "2", including an empty one, selects the v1 key list; Parse has
        /// already rejected versions other than 1 and 2.
        /// </summary>
        public static string[] KeysFor(string v) { return v == "2" ? KeysV2 : Keys; }

        public string LicenseType
        {
            get
            {
                string t = Get("licenseType");
                // Anything other than Term in any letter case, including the missing field of a v1
                // file, reads as Perpetual.
                return string.Equals(t, TypeTerm, StringComparison.OrdinalIgnoreCase) ? TypeTerm : TypePerpetual;
            }
        }
        public bool IsTerm { get { return LicenseType == TypeTerm; } }
        public DateTime? ExpiresAt
        {
            get
            {
                string s = Get("expiresAt");
                if (string.IsNullOrEmpty(s)) return null;
                return LicenseFile.ParseDate(s);
            }
        }

        /// <summary>
        /// A missing key reads as an empty string, never null.
        /// </summary>
        public string Get(string k) { string v; return F.TryGetValue(k, out v) ? v : ""; }
        public string LicenseId { get { return Get("licenseId"); } }
        public string Name { get { return Get("name"); } }
        public string Email { get { return Get("email"); } }
        public string Fp { get { return Get("fp"); } }
        public string Edition { get { return Get("edition"); } }
        public string Kid { get { return Get("kid"); } }
        /// <summary>
        /// Throws FormatException if the field is missing or malformed, since ParseDate rejects an
        /// empty string.
        /// </summary>
        public DateTime IssueDate { get { return LicenseFile.ParseDate(Get("issueDate")); } }
        public DateTime UpdatesUntil { get { return LicenseFile.ParseDate(Get("updatesUntil")); } }
    }

    public static class LicenseFile
    {
        /// <summary>
        /// Separates the canonical body from the Base64 signature; the marker starts with a newline
        /// because the canonical text never ends with one.
        /// </summary>
        public const string SigMarker = "\n--SIG--\n";

        public static DateTime ParseDate(string s)
        {
            // Accepts exactly yyyy-MM-dd as a UTC date, and .Date drops any time part, so results
            // compare by calendar day.
            return DateTime.ParseExact(s ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).Date;
        }

        private static string Esc(string v)
        {
            // Carriage returns are dropped and text is NFC-normalized, so a name typed with
            // composed or decomposed characters yields the same signed bytes.
            v = (v ?? "").Replace("\r", "").Normalize(NormalizationForm.FormC);
            // Backslash is escaped first so that the backslashes added for newline and '=' are not
            // doubled again; the value x=1 becomes x\=1.
            return v.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("=", "\\=");
        }

        private static string Unesc(string v)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < v.Length; i++)
            {
                char c = v[i];
                // A backslash takes the next character literally, except 'n', which becomes a
                // newline, so x\=1 becomes x=1; a backslash as the last character is kept.
                if (c == '\\' && i + 1 < v.Length)
                {
                    char n = v[++i];
                    sb.Append(n == 'n' ? '\n' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Canonical UTF-8 bytes; v2 adds licenseType + expiresAt.</summary>
        public static byte[] Canonical(LicenseData d)
        {
            var sb = new StringBuilder();
            // Key order comes from the version's fixed list, not from the file, and a key with no
            // value is still written as key= with an empty value.
            string[] keys = LicenseData.KeysFor(d.Get("v"));
            for (int i = 0; i < keys.Length; i++)
            {
                // Lines are joined with a bare newline and there is no trailing newline, so signer
                // and verifier hash exactly the same bytes.
                if (i > 0) sb.Append('\n');
                sb.Append(keys[i]).Append('=').Append(Esc(d.Get(keys[i])));
            }
            // UTF-8 without a byte order mark, so no preamble enters the signed bytes.
            return new UTF8Encoding(false).GetBytes(sb.ToString());
        }

        public static string ToAmslic(LicenseData d)
        {
            return new UTF8Encoding(false).GetString(Canonical(d)) + SigMarker
                   + Convert.ToBase64String(d.Signature);
        }

        public static LicenseData Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) throw new FormatException("empty");
            // Strips a leading byte order mark, turns CRLF and lone CR into LF and trims the whole
            // text, so SigMarker is found whatever line endings the file uses.
            text = text.TrimStart('\uFEFF').Replace("\r\n", "\n").Replace("\r", "\n").Trim();
            int i = text.IndexOf(SigMarker, StringComparison.Ordinal);
            if (i < 0) throw new FormatException("no signature");
            string body = text.Substring(0, i);
            string sig = text.Substring(i + SigMarker.Length).Trim();

            var d = new LicenseData();
            foreach (string line in body.Split('\n'))
            {
                // Trailing spaces and tabs are cut before splitting, so they never reach a value.
                string l = line.TrimEnd(' ', '\t');
                if (l.Length == 0) continue;
                int eq = l.IndexOf('=');
                if (eq <= 0) throw new FormatException("bad line");
                string k = l.Substring(0, eq);
                // The key ends at the first '=', and any later '=' stays in the value; an unknown
                // key or a repeated key fails here, before the version is known.
                if (Array.IndexOf(LicenseData.KeysV2, k) < 0 || d.F.ContainsKey(k)) throw new FormatException("bad key " + k);
                d.F[k] = Unesc(l.Substring(eq + 1));
            }
            string v = d.Get("v");
            // The version is checked only after all lines are read, because v may appear on any
            // line.
            if (v != "1" && v != "2") throw new FormatException("version");
            string[] need = LicenseData.KeysFor(v);
            // The second pass narrows the keys to the version's list, so a v1 file carrying
            // licenseType or expiresAt fails here.
            foreach (string k in d.F.Keys) if (Array.IndexOf(need, k) < 0) throw new FormatException("bad key " + k);
            foreach (string k in need) if (!d.F.ContainsKey(k)) throw new FormatException("missing " + k);
            // Throws FormatException on invalid Base64.
            d.Signature = Convert.FromBase64String(sig);
            // Called only so that a malformed date throws FormatException; the parsed value is
            // discarded.
            ParseDate(d.Get("issueDate"));
            ParseDate(d.Get("updatesUntil"));
            if (v == "2")
            {
                string ltype = d.Get("licenseType");
                // This type comparison is case-sensitive, unlike the LicenseType property, so
                // "term" fails as an unknown type.
                if (ltype == LicenseData.TypeTerm)
                    ParseDate(d.Get("expiresAt"));
                else if (ltype == LicenseData.TypePerpetual)
                {
                    // For v2 the expiresAt key must be present but stay empty on a Perpetual
                    // license.
                    if (d.Get("expiresAt").Length != 0) throw new FormatException("perpetual with expiresAt");
                }
                else throw new FormatException("licenseType");
            }
            return d;
        }

        public static LicenseData Load(string path)
        {
            return Parse(System.IO.File.ReadAllText(path, Encoding.UTF8));
        }

        public static string ToTextKey(LicenseData d)
        {
            byte[] can = Canonical(d);
            // Record layout: one version byte, a two-byte big-endian length of the canonical text,
            // the canonical bytes, then the signature to the end.
            byte[] rec = new byte[3 + can.Length + d.Signature.Length];
            rec[0] = 1; // key version 1
            // For 300 canonical bytes (0x012C) this stores 0x01 and 0x2C; the field can hold
            // lengths up to 65535.
            rec[1] = (byte)(can.Length >> 8);
            rec[2] = (byte)can.Length;
            Buffer.BlockCopy(can, 0, rec, 3, can.Length);
            Buffer.BlockCopy(d.Signature, 0, rec, 3 + can.Length, d.Signature.Length);
            string b32 = Base32(rec);
            var sb = new StringBuilder();
            for (int i = 0; i < b32.Length; i++)
            {
                // Inserts a dash before every fifth character after the first, so ABCDEFGHIJK
                // becomes ABCDE-FGHIJ-K.
                if (i > 0 && i % 5 == 0) sb.Append('-');
                sb.Append(b32[i]);
            }
            return sb.ToString();
        }

        public static LicenseData FromTextKey(string key)
        {
            byte[] rec = Base32Decode(key);
            // Needs the three header bytes plus at least one more, and version byte 1 as ToTextKey
            // writes it.
            if (rec.Length < 4 || rec[0] != 1) throw new FormatException("key version");
            int n = (rec[1] << 8) | rec[2];
            // A length that points past the end of the record is rejected; every byte after the
            // text is taken as the signature.
            if (3 + n > rec.Length) throw new FormatException("key length");
            // The throwing UTF-8 decoder rejects invalid byte sequences instead of substituting
            // replacement characters.
            string can = new UTF8Encoding(false, true).GetString(rec, 3, n);
            byte[] sig = new byte[rec.Length - 3 - n];
            Buffer.BlockCopy(rec, 3 + n, sig, 0, sig.Length);
            // Rebuilding the .amslic text lets Parse apply every key, version, date and type
            // check.
            return Parse(can + SigMarker + Convert.ToBase64String(sig));
        }

        public static bool LooksLikeAmslic(string s)
        {
            // Carriage returns are removed first, so a CRLF file still contains the LF-only
            // marker.
            return s != null && s.Replace("\r", "").Contains(SigMarker);
        }

        private const string B32 = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

        /// <summary>
        /// Emits five bits at a time, most significant first, with no padding characters: one byte
        /// gives one symbol from its top five bits, then its last three bits shifted left by two
        /// make a second symbol.
        /// </summary>
        public static string Base32(byte[] data)
        {
            var sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                // Older bits shift out of the int and are lost, which is harmless because only the
                // lowest pending bits are ever read through the 0x1F mask.
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(B32[(buffer >> (bits - 5)) & 0x1F]);
                    bits -= 5;
                }
            }
            if (bits > 0) sb.Append(B32[(buffer << (5 - bits)) & 0x1F]);
            return sb.ToString();
        }

        public static byte[] Base32Decode(string s)
        {
            var outBytes = new List<byte>();
            int buffer = 0, bits = 0;
            // Input is case-insensitive and dashes and whitespace are skipped, so a hand-typed key
            // with spaces decodes the same.
            string u = (s ?? "").ToUpperInvariant();
            for (int i = 0; i < u.Length; i++)
            {
                char c = u[i];
                if (c == '-' || char.IsWhiteSpace(c)) continue;
                char cc = c == 'I' || c == 'L' ? '1' : (c == 'O' ? '0' : c);
                int v = B32.IndexOf(cc);
                if (v < 0) throw new FormatException("invalid character '" + c + "'");
                buffer = (buffer << 5) | v;
                bits += 5;
                // Each symbol completes at most one byte, and fewer than eight leftover bits are
                // dropped at the end, so the two symbols of a one-byte encoding give back exactly
                // that byte.
                if (bits >= 8)
                {
                    outBytes.Add((byte)((buffer >> (bits - 8)) & 0xFF));
                    bits -= 8;
                }
            }
            return outBytes.ToArray();
        }
    }
}
