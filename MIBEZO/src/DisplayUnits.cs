using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO
{
    /// <summary>
    /// One display unit per quantity kind, applied in one place on the way to
    /// the grids and back. Stored values are NEVER changed: changing a unit
    /// here only changes how a stored value is read and shown. Decimals and
    /// the significance floor are per quantity.
    /// </summary>
    public static class DisplayUnits
    {
        /// <summary>How a quantity's two unit identifiers combine into a size in
        /// "one base each" terms (metre, kilonewton).</summary>
        private enum Kind
        {
            Length,            // length^1
            Force,             // force^1
            PerLength,         // force / length            (distributed load)
            PerArea,           // force / length^2
            Moment,            // force * length
            MomentPerLength,   // force * length / length
            Stress,            // force / length^2, with SI names where one fits
            StiffnessRot,      // force * length / rad      (kN.m/rad)
            Acceleration,      // length / time^2           (mm/sec2)
            PerVolume,         // force / length^3
            MassDensity,       // mass / length^3
            Explicit           // one unit, no two-unit composition (rad, deg, kg, t, sec, mm/mm, 1/C)
        }

        /// <summary>
        /// This must equal the number of rows built in BuildFactory.
        /// </summary>
        public const int Count = 18;

        public static void EnsureLoaded()
        {
            // Load sets _loaded as well, so calling Load directly also stops any later reload from
            // here.
            if (_loaded) return;
            // Set BEFORE Load(): Load rebuilds the table through Set, which
            // calls back here.
            _loaded = true;
            // Load calls Set, and Set calls EnsureLoaded. With _loaded already true that inner
            // call returns at once instead of recursing.
            Load();
        }
        private static bool _loaded = false;

        // ------------------------------------------------------------------
        // The table
        // ------------------------------------------------------------------
        private sealed class Spec
        {
            public DisplayQty Id;
            public string     Group;
            public string     Name;
            public Kind       Kind;
            public string LengthUnit;        // "" when the kind does not use a length unit
            /// <summary>
            /// For Kind.MassDensity this field holds the mass unit, "kg" or "t", and Scale reads it
            /// that way.
            /// </summary>
            public string ForceUnit;         // also carries "kg"/"t" for MassPerVolume
            public string ExplicitUnit;      // only Kind.Explicit reads this
            public int    Decimals;
            public int    MinSig;
            public double ZeroTol;
            // The factory values are set at construction and never rewritten.
            public string FactoryLength;
            public string FactoryForce;
            public string FactoryExplicit;
            public int    FactoryDecimals;
            public int    FactoryMinSig;
            public double FactoryZeroTol;
        }

        // One row per DisplayQty, in the enum's order: Row indexes by its value.
        private static readonly Spec[] _rows = BuildFactory();

        private static Spec[] BuildFactory()
        {
            return new Spec[]
            {
                Make(DisplayQty.StructureLength, "Structure Dimensions", "Absolute Distance", Kind.Length,   "m",   "",   "",          4, 1, 5.0E-07),
                Make(DisplayQty.TransDispl,      "Displacements",         "Translational Displ", Kind.Length,   "mm",  "",   "",          3, 1, 1.0E-12),
                Make(DisplayQty.RotDispl,        "Displacements",         "Rotational Displ",    Kind.Explicit, "",    "",   "rad",       6, 1, 1.0E-12),
                Make(DisplayQty.Force,           "Forces",                "Force",               Kind.Force,    "",    "kN", "",          4, 1, 5.0E-07),
                Make(DisplayQty.ForcePerLength,  "Forces",                "Force/Length",        Kind.PerLength,"m",   "kN", "",          3, 1, 5.0E-06),
                Make(DisplayQty.ForcePerArea,    "Forces",                "Force/Area",          Kind.PerArea,  "m",   "kN", "",          3, 1, 5.0E-07),
                Make(DisplayQty.Moment,          "Forces",                "Moment",              Kind.Moment,   "m",   "kN", "",          4, 1, 5.0E-07),
                Make(DisplayQty.MomentPerLength, "Forces",                "Moment/Length",       Kind.MomentPerLength, "m", "kN", "",       3, 1, 5.0E-06),
                Make(DisplayQty.Stress,          "Stresses",              "Stress",              Kind.Stress,   "mm",  "N",  "",          2, 1, 5.0E-05),
                Make(DisplayQty.Strain,          "Stresses",              "Strain",              Kind.Explicit, "",    "",   "mm/mm",     6, 1, 5.0E-09),
                Make(DisplayQty.TransStiffness,  "Stiffness",             "Translational Stiffness", Kind.PerLength, "m", "kN", "",      3, 1, 5.0E-06),
                Make(DisplayQty.RotStiffness,    "Stiffness",             "Rotational Stiffness", Kind.StiffnessRot, "m", "kN", "",       4, 1, 5.0E-07),
                Make(DisplayQty.Mass,            "Mass and Weight",       "Mass",                Kind.Explicit, "",    "",   "kg",        2, 1, 5.0E-05),
                Make(DisplayQty.Period,          "Time Related",          "Period",              Kind.Explicit, "",    "",   "sec",       3, 1, 5.0E-06),
                Make(DisplayQty.Acceleration,    "Time Related",          "Acceleration",        Kind.Acceleration, "mm","",  "",          2, 1, 5.0E-05),
                Make(DisplayQty.WeightPerVolume, "Mass and Weight",       "Weight/Volume",       Kind.PerVolume,"m",   "kN", "",          4, 1, 5.0E-07),
                Make(DisplayQty.MassPerVolume,   "Mass and Weight",       "Mass/Volume",         Kind.MassDensity, "m","kg", "",          3, 1, 5.0E-06),
                Make(DisplayQty.ThermalCoeff,    "Miscellaneous",         "Thermal Coefficient", Kind.Explicit, "",    "",   "1/C",       8, 1, 5.0E-11)
            };
        }

        private static Spec Make(DisplayQty id, string group, string name, Kind kind,
                                 string length, string force, string explicitUnit,
                                 int decimals, int minSig, double zeroTol)
        {
            return new Spec
            {
                Id = id, Group = group, Name = name, Kind = kind,
                LengthUnit = length, ForceUnit = force, ExplicitUnit = explicitUnit,
                Decimals = decimals, MinSig = minSig, ZeroTol = zeroTol,
                FactoryLength = length, FactoryForce = force, FactoryExplicit = explicitUnit,
                FactoryDecimals = decimals, FactoryMinSig = minSig, FactoryZeroTol = zeroTol
            };
        }

        private static Spec Row(DisplayQty q)
        {
            int i = Convert.ToInt32(q);
            // An out-of-range value falls back to row 0 (StructureLength) rather than throwing.
            // This relies on _rows being in DisplayQty order, one row per value.
            if (i < 0 || i >= _rows.Length) i = 0;
            return _rows[i];
        }

        // ------------------------------------------------------------------
        // Labels and the grid axes
        // ------------------------------------------------------------------
        public static string Group(DisplayQty q) { return Row(q).Group; }
        public static string Name(DisplayQty q)  { return Row(q).Name;  }

        /// <summary>True when the quantity has a length unit.</summary>
        public static bool UsesLength(DisplayQty q)
        {
            Kind k = Row(q).Kind;
            // Force is the only composed kind without a length. Acceleration and MassDensity do
            // use one.
            return k != Kind.Explicit && k != Kind.Force;
        }

        public static bool UsesForce(DisplayQty q)
        {
            switch (Row(q).Kind)
            {
                // Acceleration and MassDensity have a length unit but no force unit. MassDensity's
                // second column is mass, which UsesMass reports.
                case Kind.Explicit: case Kind.Length: case Kind.Acceleration: case Kind.MassDensity: return false;
                default: return true;
            }
        }

        public static bool UsesMass(DisplayQty q) { return Row(q).Kind == Kind.MassDensity; }

        /// <summary>The second unit column of the quantity: the mass
        /// unit where the composition has one, the force unit where it has a
        /// force, and nothing otherwise.</summary>
        public static string[] Column2Choices(DisplayQty q)
        {
            // The mass density row offers mass units in the force column, because Scale reads that
            // column as kg or t.
            if (UsesMass(q)) return new string[] { "kg", "t" };
            if (UsesForce(q)) return ForceChoices();
            return new string[0];
        }

        public static bool IsExplicit(DisplayQty q) { return Row(q).Kind == Kind.Explicit; }

        public static string LengthUnit(DisplayQty q)   { return Row(q).LengthUnit   ?? ""; }
        public static string ForceUnit(DisplayQty q)    { return Row(q).ForceUnit    ?? ""; }
        public static string ExplicitUnit(DisplayQty q) { return Row(q).ExplicitUnit ?? ""; }
        public static int    Decimals(DisplayQty q)     { return Row(q).Decimals; }
        public static int    MinSig(DisplayQty q)       { return Row(q).MinSig; }
        public static double ZeroTol(DisplayQty q)      { return Row(q).ZeroTol; }

        /// <summary>True while the quantity shows its factory units, decimals,
        /// significance floor and zero tolerance.</summary>
        public static bool IsFactory(DisplayQty q)
        {
            EnsureLoaded();
            Spec r = Row(q);
            // Every unit and setting must match exactly. Any single change, including ZeroTol,
            // switches the row onto the converted and rounded paths.
            return r.LengthUnit == r.FactoryLength && r.ForceUnit == r.FactoryForce
                && r.ExplicitUnit == r.FactoryExplicit
                && r.Decimals == r.FactoryDecimals && r.MinSig == r.FactoryMinSig
                && r.ZeroTol == r.FactoryZeroTol;
        }

        /// <summary>The current units as text: <c>m</c>, <c>kN/m</c>,
        /// <c>kN&#183;m/rad</c>, <c>1/C</c>. <c>&#183;</c> is U+00B7, the
        /// multiplication sign.</summary>
        public static string Label(DisplayQty q)
        {
            EnsureLoaded();
            return Compose(Row(q));
        }

        /// <summary>The name and unit on two lines, for the diagram heads.
        /// <paramref name="factoryUnit"/> is the caller's own unit text, used
        /// verbatim while nothing is customised.</summary>
        public static string Head(string name, DisplayQty q, string factoryUnit)
        {
            // While a row is at factory values the caller's own wording is kept, so untouched
            // installs show the same heads as before.
            string u = IsFactory(q) ? factoryUnit : Label(q);
            return name + Environment.NewLine + u;
        }

        // ------------------------------------------------------------------
        // The single conversion
        // ------------------------------------------------------------------
        /// <summary>Stored value in the factory unit to the number shown in
        /// the grid.</summary>
        public static double FromBaseline(DisplayQty q, double baseline)
        {
            EnsureLoaded();
            // The factory shortcut returns the stored number bit for bit, with no multiply and
            // divide that could disturb the last digit.
            if (IsFactory(q)) return baseline;

            Spec r = Row(q);
            double factorySize = Scale(r, r.FactoryLength, r.FactoryForce, r.FactoryExplicit);
            double shownSize   = Scale(r, r.LengthUnit,    r.ForceUnit,    r.ExplicitUnit);
            // Unit sizes are ratios in metre and kilonewton terms, so only the ratio matters. For
            // Force shown in N, factorySize is 1 and shownSize is 0.001, so a stored 5 kN shows as
            // 5 × 1 / 0.001 = 5000.
            if (shownSize == 0.0) return baseline;     // defensive; no shipped unit has size 0
            return baseline * factorySize / shownSize;
        }

        /// <summary>The inverse: a number parsed out of a grid, back to the
        /// stored value. This must be fed whatever
        /// <see cref="Label"/> was showing at the time it was read, never a
        /// newer Label, or a value typed just before a unit change lands in
        /// the wrong unit.</summary>
        public static double ToBaseline(DisplayQty q, double display)
        {
            EnsureLoaded();
            if (IsFactory(q)) return display;

            Spec r = Row(q);
            double factorySize = Scale(r, r.FactoryLength, r.FactoryForce, r.FactoryExplicit);
            double shownSize   = Scale(r, r.LengthUnit,    r.ForceUnit,    r.ExplicitUnit);
            if (factorySize == 0.0) return display;    // defensive; no shipped unit has size 0
            // This is the exact inverse of FromBaseline. For Stress shown in kPa (kN, m),
            // shownSize is 1 and the factory N/mm² has size 0.001 / 0.001² = 1000, so a typed 2500
            // kPa stores as 2500 × 1 / 1000 = 2.5.
            return display * shownSize / factorySize;
        }

        // ------------------------------------------------------------------
        // Rounding and formatting
        // ------------------------------------------------------------------
        /// <summary>At the factory it rounds to the caller's own
        /// <paramref name="legacyDecimals"/>, so an untouched install's values
        /// do not move. Once customised it is <see cref="RoundDisplay"/>.</summary>
        public static double RoundLegacy(DisplayQty q, double baseline, int legacyDecimals)
        {
            // A negative legacy count is clamped to 0, because Math.Round throws for negative
            // digits.
            if (IsFactory(q)) return Math.Round(baseline, legacyDecimals < 0 ? 0 : legacyDecimals);
            return RoundDisplay(q, baseline);
        }

        /// <summary>Convert to the shown unit and round to the per-quantity
        /// precision, with the ZeroTol floor applied first: a value whose
        /// rounded fixed form would be zero but which is not below the floor
        /// keeps as many significant digits as the row's MinSig asks for.</summary>
        public static double RoundDisplay(DisplayQty q, double baseline)
        {
            double shown = FromBaseline(q, baseline);
            Spec r = Row(q);
            // The floor is compared in the shown unit, not the stored one. A unit change therefore
            // moves which stored values count as zero.
            if (Math.Abs(shown) < r.ZeroTol) return 0.0;

            int dec = r.Decimals < 0 ? 0 : r.Decimals;
            double rounded = Math.Round(shown, dec);
            // This runs only after the ZeroTol test, so a value below the floor is already zero
            // and never reaches the significant-digit path.
            if (rounded == 0.0 && shown != 0.0 && r.MinSig > 1)
            {
                // Number of decimals that keeps MinSig significant digits for
                // a value this small, kept below 12.
                int needed = (int)Math.Ceiling(-Math.Log10(Math.Abs(shown))) + r.MinSig - 1;
                // The value is only ever given more decimals than the row asks for, never fewer,
                // and never 12 or more.
                if (needed > dec && needed < 12) rounded = Math.Round(shown, needed);
            }
            return rounded;
        }

        /// <summary>Format a value that has ALREADY been passed through
        /// <see cref="RoundDisplay"/>: the row's fixed decimal places, or
        /// MinSig significant digits where the fixed form would show zero,
        /// in the current culture.</summary>
        public static string FormatAlready(DisplayQty q, double displayValue)
        {
            EnsureLoaded();
            Spec r = Row(q);
            double v = displayValue;
            // This repeats the ZeroTol floor because callers may pass a value that did not come
            // through RoundDisplay.
            if (Math.Abs(v) < r.ZeroTol) v = 0.0;

            int dec = r.Decimals < 0 ? 0 : r.Decimals;
            if (v != 0.0 && r.MinSig > 1)
            {
                double probe = Math.Round(v, dec);
                // "G" keeps MinSig significant digits. It is used only where the fixed "F" form
                // would print zero for a non-zero value, so the text matches what RoundDisplay
                // kept.
                if (probe == 0.0) return v.ToString("G" + r.MinSig.ToString(), CultureInfo.CurrentCulture);
            }
            return Math.Round(v, dec).ToString("F" + dec.ToString(), CultureInfo.CurrentCulture);
        }

        /// <summary>The value for a numeric grid cell: the converted number
        /// while a quantity is customised, and the stored value unchanged
        /// while it sits at its factory combination.</summary>
        public static object Show(DisplayQty q, double baseline)
        {
            // At factory values the stored double goes to the grid as is. Only customised rows are
            // converted.
            if (IsFactory(q)) return baseline;
            return FromBaseline(q, baseline);
        }

        /// <summary>A plan elevation in metres as text in the structure
        /// length unit.</summary>
        public static string PlanZ(double meters)
        {
            if (IsFactory(DisplayQty.StructureLength))
                return meters.ToString() + " m";
            return FromBaseline(DisplayQty.StructureLength, meters).ToString() + " "
                 + Label(DisplayQty.StructureLength);
        }

        /// <summary>A length in metres to the shown structure length unit.</summary>
        public static double LengthScreen(double meters)
        {
            if (IsFactory(DisplayQty.StructureLength)) return meters;
            return FromBaseline(DisplayQty.StructureLength, meters);
        }

        /// <summary>Inverse of <see cref="LengthScreen"/>, into metres.</summary>
        public static double LengthModel(double screen)
        {
            return ToBaseline(DisplayQty.StructureLength, screen);
        }

        /// <summary>A length in metres, given as text: convert and format it
        /// in the shown structure length unit. At the factory, or when the
        /// text is not a number, this is exactly <c>r + " m"</c>.</summary>
        public static string LengthText(string roundedMeters)
        {
            if (IsFactory(DisplayQty.StructureLength)) return roundedMeters + " m";

            double meters;
            // The current culture is tried first, then the invariant culture, so text such as
            // "1.5" still parses under a comma-decimal culture.
            if (!double.TryParse(roundedMeters, NumberStyles.Float, CultureInfo.CurrentCulture, out meters)
                && !double.TryParse(roundedMeters, NumberStyles.Float, CultureInfo.InvariantCulture, out meters))
                return roundedMeters + " m";
            return FormatAlready(DisplayQty.StructureLength, FromBaseline(DisplayQty.StructureLength, meters))
                 + " " + Label(DisplayQty.StructureLength);
        }

        /// <summary>A stored newton-based value to the shown unit of the
        /// quantity.</summary>
        public static double FromNewton(DisplayQty q, double stored)
        {
            // Stored newton values are divided by 1000 to get kN (or kN·m), the factory base,
            // before the unit ratio is applied. ToNewton multiplies back by 1000 after the
            // inverse.
            return FromBaseline(q, stored / 1000.0);
        }

        /// <summary>Inverse of <see cref="FromNewton"/>: a typed value
        /// back to newtons.</summary>
        public static double ToNewton(DisplayQty q, double screen)
        {
            return ToBaseline(q, screen) * 1000.0;
        }

        /// <summary>The quantity for a frame member's load component:
        /// distributed versus point, force versus moment.</summary>
        public static DisplayQty FrameLoadQuantity(bool distributed, bool moment)
        {
            if (distributed) return moment ? DisplayQty.MomentPerLength : DisplayQty.ForcePerLength;
            return moment ? DisplayQty.Moment : DisplayQty.Force;
        }

        /// <summary>True when a frame member's diagram component is a moment
        /// component.</summary>
        public static bool DiagramComponentIsMoment(int component)
        {
            return component == 4 || component == 5
                || component == 6 || component == 72;
        }

        /// <summary>The solver's newton / newton-metre value in kilonewtons,
        /// rounded through <see cref="RoundLegacy"/>. <paramref name="moment"/>
        /// selects the moment quantity instead of the force quantity.</summary>
        public static double RoundSolver(double rawNewtonOrNewtonMeter, bool moment, int legacyDecimals)
        {
            // Dividing by 1000 turns solver N or N·m into the kN or kN·m that the Force and Moment
            // rows store.
            return RoundLegacy(moment ? DisplayQty.Moment : DisplayQty.Force,
                               rawNewtonOrNewtonMeter / 1000.0, legacyDecimals);
        }

        /// <summary>The solver's newton / newton-metre value to the shown
        /// force or moment unit. At the factory this is
        /// <c>raw / 1000.0</c> exactly.</summary>
        public static double ConvertSolver(double rawNewtonOrNewtonMeter, bool moment)
        {
            return FromBaseline(moment ? DisplayQty.Moment : DisplayQty.Force, rawNewtonOrNewtonMeter / 1000.0);
        }

        /// <summary>A spring's stored newton-based stiffness to the text of
        /// its widget. Factory rows return the stored number unchanged
        /// through <c>Convert.ToString(double)</c>.</summary>
        public static string SpringText(double storedNewton, DisplayQty q)
        {
            // The factory path shows the stored newton figure, not kN. The customised path
            // converts from kN. These two paths show different scales for the same value.
            if (IsFactory(q)) return Convert.ToString(storedNewton);
            return FromBaseline(q, storedNewton / 1000.0).ToString();
        }

        /// <summary>Inverse of <see cref="SpringText"/>: a typed value back to
        /// the stored newton-based figure.</summary>
        public static double SpringStored(double typed, DisplayQty q)
        {
            // This mirrors SpringText: at the factory the typed value is the stored figure as is.
            if (IsFactory(q)) return typed;
            return ToBaseline(q, typed) * 1000.0;
        }

        /// <summary>Set a row. Units are only taken for the kind that uses
        /// them. Decimals, floor and zero tolerance are clamped rather than
        /// trusted so a hand-edited file cannot produce a value that never
        /// rounds or rounds the whole structure away.</summary>
        public static void Set(DisplayQty q, string lengthUnit, string forceUnit,
                               string explicitUnit, int decimals, int minSig, double zeroTol)
        {
            EnsureLoaded();
            Spec r = Row(q);
            if (UsesLength(q) && !string.IsNullOrEmpty(lengthUnit)) r.LengthUnit = lengthUnit;
            // The mass unit of MassPerVolume travels in ForceUnit, so both cases write the same
            // field.
            if ((UsesForce(q) || UsesMass(q)) && !string.IsNullOrEmpty(forceUnit)) r.ForceUnit = forceUnit;
            if (IsExplicit(q) && !string.IsNullOrEmpty(explicitUnit)) r.ExplicitUnit = explicitUnit;
            if (decimals < 0) decimals = 0;
            if (decimals > 12) decimals = 12;
            if (minSig < 1) minSig = 1;
            if (minSig > 8) minSig = 8;
            // These values are clamped before they are stored: 12 decimals is the most Math.Round
            // accepts for a double, and MinSig stays within 1..8.
            r.Decimals = decimals;
            r.MinSig = minSig;
            // A zero floor turns off the ZeroTol test, so only exact zeros read as zero.
            r.ZeroTol = zeroTol < 0.0 ? 0.0 : zeroTol;
        }

        /// <summary>Back to the factory values, in memory only.</summary>
        public static void ResetFactory()
        {
            // This touches only the in-memory rows. The file keeps its contents until Save runs.
            for (int i = 0; i < _rows.Length; i++)
            {
                Spec r = _rows[i];
                r.LengthUnit   = r.FactoryLength;
                r.ForceUnit    = r.FactoryForce;
                r.ExplicitUnit = r.FactoryExplicit;
                r.Decimals     = r.FactoryDecimals;
                r.MinSig       = r.FactoryMinSig;
                r.ZeroTol      = r.FactoryZeroTol;
            }
        }

        public static string[] LengthChoices() { return new string[] { "mm", "cm", "m" }; }
        public static string[] ForceChoices()  { return new string[] { "N", "kN", "MN", "kgf", "tonf" }; }

        /// <summary>Units for the single part of an explicit-unit kind.
        /// Quantities with one unit get a single choice; others get none.</summary>
        public static string[] ExplicitChoices(DisplayQty q)
        {
            switch (q)
            {
                case DisplayQty.RotDispl: return new string[] { "rad", "deg" };
                case DisplayQty.Mass:     return new string[] { "kg", "t" };
                case DisplayQty.Period:   return new string[] { "sec" };
                case DisplayQty.Strain:   return new string[] { "mm/mm" };
                case DisplayQty.ThermalCoeff: return new string[] { "1/C", "1/F" };
                default:                  return new string[0];
            }
        }

        // ------------------------------------------------------------------
        // Settings file
        // ------------------------------------------------------------------
        /// <summary>Read the saved rows, one tab-separated line per quantity:
        /// id, length, force, explicit unit, decimals, floor, zero tolerance.
        /// Lines that do not parse are skipped.</summary>
        public static void Load()
        {
            // This is set before reading so the Set calls below do not re-enter Load through
            // EnsureLoaded.
            _loaded = true;
            try
            {
                string path = FilePath();
                if (!File.Exists(path)) return;
                string[] lines = File.ReadAllLines(path);
                for (int n = 0; n < lines.Length; n++)
                {
                    string line = lines[n];
                    // Lines starting with "#" are comments, such as the header Save writes.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;

                    string[] cells = line.Split('\t');
                    // Fewer than seven cells means the line is skipped. Extra cells are ignored.
                    if (cells.Length < 7) continue;

                    DisplayQty q;
                    // Ids are matched by enum name, as Save writes them. Enum.TryParse also
                    // accepts a number, and Row maps an out-of-range value to row 0.
                    if (!Enum.TryParse<DisplayQty>(cells[0], out q)) continue;
                    int decimals;
                    if (!int.TryParse(cells[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals)) continue;
                    int minSig;
                    if (!int.TryParse(cells[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out minSig)) continue;
                    double zeroTol;
                    if (!double.TryParse(cells[6], NumberStyles.Float, CultureInfo.InvariantCulture, out zeroTol)) continue;

                    // Set clamps decimals to 0..12, MinSig to 1..8, and a negative ZeroTol to 0.
                    // It ignores a unit the row's kind does not use, and an empty unit cell leaves
                    // the current unit in place.
                    Set(q, cells[1], cells[2], cells[3], decimals, minSig, zeroTol);
                }
            }
            catch
            {
                // An unreadable file leaves the current rows in place.
            }
        }

        /// <summary>Write every row to the settings file.</summary>
        public static void Save()
        {
            try
            {
                string path = FilePath();
                string folder = Path.GetDirectoryName(path);
                // GetDirectoryName can return null or empty for a bare name, so folder creation is
                // skipped in that case.
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("# AMS display units. Analysis storage is not changed.");
                for (int i = 0; i < _rows.Length; i++)
                {
                    Spec r = _rows[i];
                    sb.Append(r.Id);
                    sb.Append('\t');
                    sb.Append(r.LengthUnit ?? "");
                    sb.Append('\t');
                    sb.Append(r.ForceUnit ?? "");
                    sb.Append('\t');
                    sb.Append(r.ExplicitUnit ?? "");
                    sb.Append('\t');
                    sb.Append(r.Decimals.ToString(CultureInfo.InvariantCulture));
                    sb.Append('\t');
                    sb.Append(r.MinSig.ToString(CultureInfo.InvariantCulture));
                    sb.Append('\t');
                    // This format keeps up to six significant digits in invariant exponent form,
                    // for example 5E-7, which the InvariantCulture parse in Load reads back.
                    sb.Append(r.ZeroTol.ToString("0.#####E+0", CultureInfo.InvariantCulture));
                    sb.AppendLine();
                }
                File.WriteAllText(path, sb.ToString());
            }
            catch
            {
                // A failed write keeps the live units.
            }
        }

        private static string FilePath()
        {
            return Path.Combine(Myglobals.theApplicationData, "Property Libraries", "DisplayUnits.txt");
        }

        // ------------------------------------------------------------------
        // Conversion factors
        // ------------------------------------------------------------------
        /// <summary>kN equivalent of the shown force unit.</summary>
        private static double ForceKn(string u)
        {
            switch (u)
            {
                case "N":    return 0.001;
                case "kN":   return 1.0;
                case "MN":   return 1000.0;
                case "kgf":  return 0.00980665;
                case "tonf": return 9.80665;
                // An unknown force name counts as kN, so a hand-edited unit converts 1:1 instead
                // of failing. The same holds in LengthM for an unknown length name, which counts
                // as metres.
                default:     return 1.0;
            }
        }

        private static double LengthM(string u)
        {
            switch (u)
            {
                case "mm": return 0.001;
                case "cm": return 0.01;
                case "m":  return 1.0;
                default:   return 1.0;
            }
        }

        private static double ExplicitSize(DisplayQty id, string unit)
        {
            switch (id)
            {
                // One degree is π/180 rad, so 0.01 rad shows as about 0.573 deg.
                case DisplayQty.RotDispl: return unit == "deg" ? (Math.PI / 180.0) : 1.0;
                case DisplayQty.Mass:     return unit == "t" ? 1000.0 : 1.0;
                // A per-°C coefficient of 1.2e-5 shows as 1.2e-5 × 9/5 = 2.16e-5 per °F after the
                // ratio in FromBaseline, because a Fahrenheit degree is 5/9 of a Celsius degree.
                case DisplayQty.ThermalCoeff: return unit == "1/F" ? (9.0 / 5.0) : 1.0;
                default:                  return 1.0;
            }
        }

        /// <summary>Size of a unit combination in base units (metre,
        /// kilonewton, kilogram); the stored value is never touched, only its
        /// reading.</summary>
        private static double Scale(Spec s, string lengthUnit, string forceUnit, string explicitUnit)
        {
            // Mass per volume is handled apart from Powers because its numerator is a mass. For
            // example, t/cm³ gives 1000 / 0.01³ = 1e9 kg/m³.
            if (s.Kind == Kind.MassDensity)
            {
                // Mass per volume: kg or t over length cubed.
                double m = forceUnit == "t" ? 1000.0 : 1.0;     // kilograms per mass unit
                double L = LengthM(lengthUnit);
                return m / (L * L * L);                          // base units: kg/m3
            }
            // Explicit units have no length or force part. ExplicitSize gives a size only for
            // RotDispl, Mass and ThermalCoeff, and every other explicit row converts 1:1.
            if (s.Kind == Kind.Explicit) return ExplicitSize(s.Id, explicitUnit);

            int lp, fp;
            Powers(s.Kind, out lp, out fp);
            double kn = 1.0, l = 1.0;
            // Math.Pow with a negative power divides. For example, N/mm² gives 0.001 × 0.001⁻² =
            // 1000 kN/m².
            if (fp != 0) kn *= Math.Pow(ForceKn(forceUnit), fp);
            if (lp != 0) l  *= Math.Pow(LengthM(lengthUnit), lp);
            return kn * l;
        }

        private static void Powers(Kind kind, out int lengthPower, out int forcePower)
        {
            lengthPower = 0; forcePower = 0;
            switch (kind)
            {
                // Acceleration scales only with its length unit; the time unit is always seconds.
                case Kind.Length: case Kind.Acceleration: lengthPower = 1; break;
                // In moment per length the length powers cancel, leaving force only. That is why
                // kN·m/m and kN·mm/mm have the same size.
                case Kind.Force: case Kind.MomentPerLength: forcePower = 1; break;
                case Kind.PerLength: forcePower = 1; lengthPower = -1; break;
                case Kind.PerArea:  case Kind.Stress: forcePower = 1; lengthPower = -2; break;
                case Kind.PerVolume: forcePower = 1; lengthPower = -3; break;
                // Radians carry no size, so rotational stiffness scales like a moment.
                case Kind.Moment: case Kind.StiffnessRot: forcePower = 1; lengthPower = 1; break;
            }
        }

        // ------------------------------------------------------------------
        // Label composition. '·' is U+00B7 throughout.
        // ------------------------------------------------------------------
        private static string Compose(Spec s)
        {
            if (s.Kind == Kind.Explicit) return string.IsNullOrEmpty(s.ExplicitUnit) ? "" : s.ExplicitUnit;

            string f = s.ForceUnit;
            string l = s.LengthUnit;

            // These names follow from N/mm² = MPa, kN/mm² = GPa, N/m² = Pa, kN/m² = kPa and MN/m²
            // = MPa.
            if (s.Kind == Kind.Stress)
            {
                // The stress quantity shows its SI name where one fits; kgf
                // and tonf fall back to the composed form.
                if (f == "N"  && l == "mm") return "MPa";
                if (f == "kN" && l == "mm") return "GPa";
                if (f == "N"  && l == "m")  return "Pa";
                if (f == "kN" && l == "m")  return "kPa";
                if (f == "MN" && l == "m")  return "MPa";
                return f + "/" + l + "²";
            }

            switch (s.Kind)
            {
                case Kind.Length:           return l;
                case Kind.Force:            return f;
                case Kind.PerLength:        return f + "/" + l;
                case Kind.PerArea:          return f + "/" + l + "²";
                case Kind.Moment:           return f + "·" + l;
                // The length is repeated on purpose so the label shows per-length, for example
                // kN·m/m, even though the size cancels.
                case Kind.MomentPerLength:  return f + "·" + l + "/" + l;
                case Kind.StiffnessRot:     return f + "·" + l + "/rad";
                case Kind.Acceleration:     return l + "/sec²";
                case Kind.PerVolume:        return f + "/" + l + "³";
                case Kind.MassDensity:      return f + "/" + l + "³";   // here f is the mass unit
            }
            return f;
        }
    }
}
