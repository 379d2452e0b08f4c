/*
 * Holds the eleven layer names used by the beam AutoCAD export, each starting at a fixed default,
 * and turns them into the exporter's LayerSet. Normalized and ToLayerSet pass every name through
 * Clean, using the matching default as its fallback. UnitScale maps a drawing unit choice to its
 * numeric factor.
 */
using System.Text;

namespace MIBEZO
{
    /// <summary>
    /// User-editable AutoCAD layer names for the beam AutoCAD export (Layers tab in the export
    /// dialog). All fields are sanitized before export (AutoCAD-illegal characters and length)
    /// and never left empty.
    /// </summary>
    public sealed class BeamAutocadLayerNames
    {
        public string Borders { get; set; } = "Borders";
        public string Labels { get; set; } = "Labels";
        public string Dimensions { get; set; } = "Dimensions";
        public string Longitudinal { get; set; } = "Longitudinal Reinforcement";
        public string LongitudinalStrip { get; set; } = "Longitudinal Sub Reinforcement";
        public string Shear { get; set; } = "Shear Reinforcement";
        public string ShearZones { get; set; } = "Shear Sub Reinforcement";
        public string Sections { get; set; } = "AMS_Sections";
        public string Title { get; set; } = "AMS_Title";
        public string Notes { get; set; } = "AMS_Notes";
        public string LongBarPrefix { get; set; } = "AMS_Long";

        public static BeamAutocadLayerNames CreateDefault()
        {
            return new BeamAutocadLayerNames();
        }

        /// <summary>
        /// Copies the names exactly as they are, without cleaning; because strings are immutable,
        /// the copy can be edited without affecting this instance.
        /// </summary>
        public BeamAutocadLayerNames Clone()
        {
            return new BeamAutocadLayerNames
            {
                Borders = Borders,
                Labels = Labels,
                Dimensions = Dimensions,
                Longitudinal = Longitudinal,
                LongitudinalStrip = LongitudinalStrip,
                Shear = Shear,
                ShearZones = ShearZones,
                Sections = Sections,
                Title = Title,
                Notes = Notes,
                LongBarPrefix = LongBarPrefix
            };
        }

        /// <summary>Copy with every name sanitized (fallback to default when empty/invalid).</summary>
        public BeamAutocadLayerNames Normalized()
        {
            // A fresh default instance supplies the fallback for each field. The result is a new
            // object, and this instance is left unchanged.
            BeamAutocadLayerNames d = CreateDefault();
            return new BeamAutocadLayerNames
            {
                Borders = Clean(Borders, d.Borders),
                Labels = Clean(Labels, d.Labels),
                Dimensions = Clean(Dimensions, d.Dimensions),
                Longitudinal = Clean(Longitudinal, d.Longitudinal),
                LongitudinalStrip = Clean(LongitudinalStrip, d.LongitudinalStrip),
                Shear = Clean(Shear, d.Shear),
                ShearZones = Clean(ShearZones, d.ShearZones),
                Sections = Clean(Sections, d.Sections),
                Title = Clean(Title, d.Title),
                Notes = Clean(Notes, d.Notes),
                LongBarPrefix = Clean(LongBarPrefix, d.LongBarPrefix)
            };
        }

        public BeamAutocadExporter.LayerSet ToLayerSet()
        {
            // Normalizes first, so raw user text never reaches the exporter's layer set.
            BeamAutocadLayerNames n = Normalized();
            return new BeamAutocadExporter.LayerSet
            {
                Borders = n.Borders,
                Labels = n.Labels,
                Dimensions = n.Dimensions,
                Longitudinal = n.Longitudinal,
                LongitudinalStrip = n.LongitudinalStrip,
                Shear = n.Shear,
                ShearZones = n.ShearZones,
                Sections = n.Sections,
                Title = n.Title,
                Notes = n.Notes,
                LongBarPrefix = n.LongBarPrefix
            };
        }

        /// <summary>
        /// Millimeters gives 1000 and Centimeters gives 100; Meters and any other enum value give
        /// 1.
        /// </summary>
        public static double UnitScale(BeamAutocadDrawingUnits units)
        {
            switch (units)
            {
                case BeamAutocadDrawingUnits.Millimeters:
                    return 1000.0;
                case BeamAutocadDrawingUnits.Centimeters:
                    return 100.0;
                default:
                    return 1.0;
            }
        }

        /// <summary>Drop control characters, replace AutoCAD-illegal layer-name characters (" * / : ; &lt; = &gt; ? \ ` |) with '_' and cap length at 255.</summary>
        public static string Clean(string name, string fallback)
        {
            // A blank name returns the fallback as given, without cleaning it, and a null fallback
            // becomes "0".
            if (string.IsNullOrWhiteSpace(name))
                return fallback ?? "0";
            var sb = new StringBuilder(name.Length);
            foreach (char c in name.Trim())
            {
                // Control characters below code 32 are dropped rather than replaced, so for
                // example a tab inside a name disappears.
                if (c < 32)
                    continue;
                switch (c)
                {
                    case '"':
                    case '*':
                    case '/':
                    case ':':
                    case ';':
                    case '<':
                    case '=':
                    case '>':
                    case '?':
                    case '\\':
                    case '`':
                    case '|':
                        // Each listed character becomes '_', so "A/B:C" turns into "A_B_C".
                        sb.Append('_');
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            string s = sb.ToString().Trim();
            if (string.IsNullOrEmpty(s))
                return fallback ?? "0";
            // Names longer than 255 characters keep only their first 255.
            if (s.Length > 255)
                s = s.Substring(0, 255);
            return s;
        }
    }
}
