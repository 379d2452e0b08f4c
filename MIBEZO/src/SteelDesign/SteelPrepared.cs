using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// One frame made ready for steel design: its design input, where the role and the length
    /// factors came from ("ui", "tag" or "default"), and the reason it is skipped, if any.
    /// </summary>
    public sealed class SteelPrepared
    {
        public int FrameIndex;
        public string Name = "";
        public int SectionIndex;
        public string SectionName = "";
        public double Area;
        public double Depth;
        public string Role = "";
        public string Group = "";
        /// <summary>
        /// The strongest origin of the member's inputs: "ui" when any override applied, else "tag"
        /// when any tag did, else "default".
        /// </summary>
        public string Source = "";
        public string RoleFrom = "";
        public string K22From = "";
        public string K33From = "";
        public string LbFrom = "";
        public string InputSummary = "";
        /// <summary>
        /// Empty when the member is designed; otherwise a note key such as SIZE or NOT_STEEL.
        /// </summary>
        public string Skip = "";
        /// <summary>
        /// Set when the demands came from an envelope output instead of separate combinations.
        /// </summary>
        public bool Envelope;
        public SteelDesignInput Input = new SteelDesignInput();
    }

    /// <summary>
    /// Member roles used by steel design: beam, column, brace, chord and web.
    /// </summary>
    public static class SteelRoles
    {
        /// <summary>
        /// Lower-cased role id; a few other spellings map onto the listed ids and an unknown role
        /// comes back trimmed and lower-cased.
        /// </summary>
        public static string Canonical(string role)
        {
            string r = (role ?? "").Trim().ToLowerInvariant();
            switch (r)
            {
                case "b": case "beams": case "girder": return "beam";
                case "c": case "col": case "columns": return "column";
                case "bracing": case "braces": return "brace";
                case "chords": case "top chord": case "bottom chord": return "chord";
                case "webs": case "diagonal": case "vertical": return "web";
            }
            return r;
        }

        public static bool IsWeb(string role) { return Canonical(role) == "web"; }

        public static bool IsChord(string role) { return Canonical(role) == "chord"; }

        /// <summary>
        /// Role from the frame's legacy type: 1 beam, 2 column, 3 brace; any other type is a beam
        /// when level and a column when it has a vertical rise.
        /// </summary>
        public static string FromLegacyType(int legacyType, double dz)
        {
            if (legacyType == 1) return "beam";
            if (legacyType == 2) return "column";
            if (legacyType == 3) return "brace";
            return Math.Abs(dz) > 1e-6 ? "column" : "beam";
        }
    }

    /// <summary>
    /// Builds a member's design input from the design settings, the frame's UI override and its
    /// element tags. A UI override wins over a tag, and a tag over the settings.
    /// </summary>
    public static class SteelMemberInputs
    {
        /// <summary>
        /// Fills <paramref name="p"/>'s Input (a new one each call), role, group and origins.
        /// Lengths are in metres. "AMS.Lcr.Y"/"AMS.Lcr.Z" tags give critical lengths, and
        /// "AMS.Mu.Y"/"AMS.Mu.Z" tags give K factors.
        /// </summary>
        public static void Apply(SteelPrepared p, double length, int legacyType, double dz,
            SteelDesignSettings settings, SteelMemberOverride ov, Dictionary<string, string> tags)
        {
            if (p == null) return;
            if (settings == null) settings = new SteelDesignSettings();
            if (tags == null) tags = new Dictionary<string, string>();
            bool anyUi = false, anyTag = false;

            SteelDesignInput input = new SteelDesignInput();
            input.Section = p.Input != null ? p.Input.Section : null;
            input.Length = length;

            // Role and group
            p.Role = SteelRoles.FromLegacyType(legacyType, dz); p.RoleFrom = "default";
            if (ov != null && ov.HasRole && !string.IsNullOrEmpty(ov.Role)) { p.Role = SteelRoles.Canonical(ov.Role); p.RoleFrom = "ui"; anyUi = true; }
            p.Group = "";
            if (ov != null && ov.HasGroup) { p.Group = ov.Group ?? ""; anyUi = true; }
            input.Role = p.Role;

            // Effective length factors and critical lengths
            string from;
            bool isFactor;
            double lcr;
            input.K22 = Factor(settings.K22, ov != null && ov.HasK22, ov != null ? ov.K22 : 0, tags, "Y", length, out from, out isFactor, out lcr);
            p.K22From = from; input.LcrY = lcr; input.LcrYIsFactor = isFactor; input.LcrYFrom = from;
            anyUi |= from == "ui"; anyTag |= from == "tag";
            input.K33 = Factor(settings.K33, ov != null && ov.HasK33, ov != null ? ov.K33 : 0, tags, "Z", length, out from, out isFactor, out lcr);
            p.K33From = from; input.LcrZ = lcr; input.LcrZIsFactor = isFactor; input.LcrZFrom = from;
            anyUi |= from == "ui"; anyTag |= from == "tag";

            // Unbraced length
            input.Lb = settings.FullLengthLb || settings.Lb <= 0 ? length : settings.Lb;
            p.LbFrom = "default";
            if (ov != null && ov.HasLb && ov.Lb > 0) { input.Lb = ov.Lb; p.LbFrom = "ui"; anyUi = true; }
            input.LbFrom = p.LbFrom;

            input.CalculateCb = settings.CalculateCb;
            input.Cb = settings.Cb > 0 ? settings.Cb : 1.0;
            input.CheckSlenderness = settings.CheckSlenderness;
            input.CheckDeflection = settings.CheckDeflection;
            input.DeflectionLimit = settings.DeflectionLimit > 0 ? settings.DeflectionLimit : 360.0;

            // Angles: connection kind, connected leg, connector spacing, gap, snug-tight pairs
            int conn = settings.AngleConnection;
            int leg = settings.ConnectedLeg;
            if (ov != null && ov.HasAngle) { conn = ov.AngleConnection; leg = ov.ConnectedLeg; anyUi = true; }
            input.Connection = conn >= 0 && conn <= 2 ? (AngleConnectionKind)conn : AngleConnectionKind.OneLegPlanar;
            string text;
            if (!(ov != null && ov.HasAngle) && tags.TryGetValue("AMS.Angle.ConnectedLeg", out text) && !string.IsNullOrWhiteSpace(text))
            {
                leg = text.Trim().StartsWith("s", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                anyTag = true;
            }
            input.ConnectedLeg = leg == 1 ? AngleLegKind.Shorter : AngleLegKind.Longer;

            double value;
            input.ConnectorSpacing = settings.ConnectorSpacing;
            if (ov != null && ov.HasSpacing) { input.ConnectorSpacing = ov.ConnectorSpacing; anyUi = true; }
            else if (TagNum(tags, "AMS.Angle.ConnectorSpacing", out value) && value >= 0) { input.ConnectorSpacing = value; anyTag = true; }
            if (TagNum(tags, "AMS.Angle.Gap", out value) && value >= 0) { input.HasGapOverride = true; input.GapOverride = value; anyTag = true; }
            input.SnugTight = settings.SnugTight;
            if (ov != null && ov.HasSnug) { input.SnugTight = ov.SnugTight; anyUi = true; }

            // End connection (net section / block shear data)
            input.HasConnection = settings.HasConnection;
            input.ConnType = settings.ConnType ?? "";
            input.ConnLeg = settings.ConnLeg ?? "";
            input.ConnHoles = settings.ConnHoles;
            input.ConnHoleDia = settings.ConnHoleDia;
            input.ConnLength = settings.ConnLength;
            if (tags.TryGetValue("AMS.Conn.Type", out text) && !string.IsNullOrWhiteSpace(text)) { input.ConnType = text.Trim(); input.HasConnection = true; anyTag = true; }
            if (TagNum(tags, "AMS.Conn.Holes", out value) && value >= 0) { input.ConnHoles = (int)Math.Round(value); input.HasConnection = true; anyTag = true; }
            if (TagNum(tags, "AMS.Conn.HoleDia", out value) && value >= 0) { input.ConnHoleDia = value; input.HasConnection = true; anyTag = true; }
            if (TagNum(tags, "AMS.Conn.Length", out value) && value >= 0) { input.ConnLength = value; input.HasConnection = true; anyTag = true; }

            p.Input = input;
            p.Source = anyUi ? "ui" : (anyTag ? "tag" : "default");
            CultureInfo ic = CultureInfo.InvariantCulture;
            p.InputSummary = "K22=" + input.K22.ToString("0.###", ic) + " (" + p.K22From + "); K33=" + input.K33.ToString("0.###", ic) + " (" + p.K33From
                + "); Lb=" + input.Lb.ToString("0.###", ic) + " m (" + p.LbFrom + ")";
        }

        /// <summary>
        /// K factor of one axis: UI override, else the "AMS.Lcr.axis" length tag (K = Lcr / L), else
        /// the "AMS.Mu.axis" factor tag, else the setting. lcr is the critical length for a length
        /// tag and the member length otherwise.
        /// </summary>
        private static double Factor(double setting, bool hasUi, double ui, Dictionary<string, string> tags, string axis,
            double length, out string from, out bool isFactor, out double lcr)
        {
            isFactor = false;
            lcr = length;
            double value;
            if (hasUi && ui > 0) { from = "ui"; return ui; }
            if (TagNum(tags, "AMS.Lcr." + axis, out value) && value > 0 && length > 0)
            {
                from = "tag"; lcr = value;
                return value / length;
            }
            if (TagNum(tags, "AMS.Mu." + axis, out value) && value > 0)
            {
                from = "tag"; isFactor = true;
                return value;
            }
            from = "default";
            return setting > 0 ? setting : 1.0;
        }

        private static bool TagNum(Dictionary<string, string> tags, string key, out double value)
        {
            value = 0;
            string text;
            return tags != null && tags.TryGetValue(key, out text) && TryNum(text, out value);
        }

        /// <summary>
        /// Reads a number written with either a point or a comma as the decimal sign.
        /// </summary>
        public static bool TryNum(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            string t = text.Trim().Replace(',', '.');
            return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value);
        }
    }

    /// <summary>
    /// Steel design state: the settings (kept in the program data folder), the per-frame UI
    /// overrides (kept with the project as frame tags), and the last design run with the stamp
    /// that tells whether it is still current.
    /// </summary>
    public static class SteelDesignStore
    {
        private const string OverrideTag = "AMS.SteelDesign.Override";

        public static SteelDesignSettings Settings = new SteelDesignSettings();
        public static Dictionary<int, SteelMemberOverride> Overrides = new Dictionary<int, SteelMemberOverride>();
        public static List<SteelFrameResult> LastRun;
        public static string CurrencyStamp = "";

        private static string SettingsPath()
        {
            string root = Environment.GetEnvironmentVariable("AMS_APPDATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AMS");
            return Path.Combine(root, "Property Libraries", "SteelDesign.txt");
        }

        /// <summary>
        /// Reads the settings file; a missing or unreadable file gives the default settings.
        /// </summary>
        public static void LoadSettings()
        {
            SteelDesignSettings s = new SteelDesignSettings();
            try
            {
                string path = SettingsPath();
                if (File.Exists(path)) Read(s, File.ReadAllLines(path, Encoding.UTF8));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            Settings = s;
        }

        public static void SaveSettings()
        {
            try
            {
                string path = SettingsPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, Write(Settings ?? new SteelDesignSettings()), Encoding.UTF8);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Rebuilds the override table from the frames' override tags.
        /// </summary>
        public static void LoadOverrides()
        {
            Dictionary<int, SteelMemberOverride> map = new Dictionary<int, SteelMemberOverride>();
            foreach (int frame in MIBEZO.Core.Model.ElementTagStore.Find(MIBEZO.Core.Model.ElementTagStore.KindFrame, OverrideTag, null))
            {
                string text = MIBEZO.Core.Model.ElementTagStore.Get(MIBEZO.Core.Model.ElementTagStore.KindFrame, frame, OverrideTag);
                if (string.IsNullOrEmpty(text)) continue;
                SteelMemberOverride ov = new SteelMemberOverride();
                Read(ov, text.Split('\u001f'));
                map[frame] = ov;
            }
            Overrides = map;
        }

        /// <summary>
        /// Writes the override table to the frames' override tags; frames without an entry lose
        /// their tag.
        /// </summary>
        public static void SaveOverrides()
        {
            int kind = MIBEZO.Core.Model.ElementTagStore.KindFrame;
            foreach (int frame in MIBEZO.Core.Model.ElementTagStore.Find(kind, OverrideTag, null))
                if (!Overrides.ContainsKey(frame)) MIBEZO.Core.Model.ElementTagStore.Remove(kind, frame, OverrideTag);
            foreach (KeyValuePair<int, SteelMemberOverride> e in Overrides)
            {
                if (e.Value == null) { MIBEZO.Core.Model.ElementTagStore.Remove(kind, e.Key, OverrideTag); continue; }
                MIBEZO.Core.Model.ElementTagStore.Set(kind, e.Key, OverrideTag, string.Join("\u001f", Write(e.Value)));
            }
        }

        // Public fields are written as "name=value" lines in invariant culture.
        private static List<string> Write(object o)
        {
            List<string> lines = new List<string>();
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(o);
                lines.Add(f.Name + "=" + Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            return lines;
        }

        private static void Read(object o, IEnumerable<string> lines)
        {
            Type t = o.GetType();
            foreach (string line in lines)
            {
                int eq = line == null ? -1 : line.IndexOf('=');
                if (eq <= 0) continue;
                FieldInfo f = t.GetField(line.Substring(0, eq).Trim(), BindingFlags.Public | BindingFlags.Instance);
                if (f == null) continue;
                string text = line.Substring(eq + 1);
                try
                {
                    if (f.FieldType == typeof(string)) f.SetValue(o, text);
                    else if (f.FieldType == typeof(bool)) f.SetValue(o, string.Equals(text.Trim(), "True", StringComparison.OrdinalIgnoreCase));
                    else f.SetValue(o, Convert.ChangeType(text.Trim(), f.FieldType, CultureInfo.InvariantCulture));
                }
                catch (FormatException) { }
                catch (InvalidCastException) { }
                catch (OverflowException) { }
            }
        }
    }
}
