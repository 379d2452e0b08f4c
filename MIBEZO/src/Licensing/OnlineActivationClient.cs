/*
 * Defines the activation outcome type and a client whose Activate returns a failed DISABLED result
 * without sending anything. Also provides a small parser that pulls the ok, code, message and
 * license fields out of a JSON response by plain string search, with no JSON library.
 */
using System;
using System.Text;

namespace MIBEZO.Licensing
{
    public sealed class OnlineActivationResult
    {
        public bool Ok;
        public string Code;
        public string Message;
        public string LicenseText;
    }

    public static class OnlineActivationClient
    {
        public static OnlineActivationResult Activate(string orderKey, string name, string email, string lang)
        {
            OnlineActivationResult off = new OnlineActivationResult { Ok = false, Code = "DISABLED", Message = "online activation is not enabled" };
            return off;
        }

        /// <summary>
        /// Wraps a value in double quotes, with null becoming an empty quoted string. Backslashes
        /// are escaped before quotes, so the backslashes added for quotes are not doubled.
        /// </summary>
        private static string Q(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Missing keys give Ok false, an empty Code and Message, and a null LicenseText.
        /// </summary>
        public static OnlineActivationResult Parse(string json)
        {
            OnlineActivationResult r = new OnlineActivationResult();
            r.Ok = ExtractBool(json, "ok");
            r.Code = ExtractString(json, "code") ?? "";
            r.Message = ExtractString(json, "message") ?? "";
            r.LicenseText = ExtractString(json, "license");
            return r;
        }

        private static bool ExtractBool(string j, string key)
        {
            // Matches the first occurrence of the quoted key, in any case, anywhere in the text,
            // then reads past the next colon; only a value starting with true (in any case) yields
            // true.
            int i = j.IndexOf("\"" + key + "\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return false;
            int c = j.IndexOf(':', i);
            if (c < 0) return false;
            string rest = j.Substring(c + 1).TrimStart();
            return rest.StartsWith("true", StringComparison.OrdinalIgnoreCase);
        }

        private static string ExtractString(string j, string key)
        {
            int i = j.IndexOf("\"" + key + "\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            int c = j.IndexOf(':', i);
            if (c < 0) return null;
            // Reads from the first quote after the colon up to the next unescaped quote, or to the
            // end of the text if none closes it.
            int q1 = j.IndexOf('"', c + 1);
            if (q1 < 0) return null;
            StringBuilder sb = new StringBuilder();
            int k = q1 + 1;
            while (k < j.Length)
            {
                char ch = j[k];
                // A backslash followed by n becomes a newline; any other escaped character is
                // taken literally, so \" gives a quote and \t gives the letter t.
                if (ch == '\\' && k + 1 < j.Length) { sb.Append(j[++k] == 'n' ? '\n' : j[k]); }
                else if (ch == '"') break;
                else sb.Append(ch);
                k++;
            }
            return sb.ToString();
        }
    }
}
