/*
 * Turns the text of an IFC STEP file into an IFCDataModel in fixed stages. Parse first cuts the
 * DATA section into records keyed by id. The argument text of each record is parsed only on
 * demand, into nested lists of references, enumerations, typed values, strings, numbers and nulls.
 * ReadUnits then sets the length unit globals, and every record is mapped by its entity type into
 * model objects that keep their links as record ids. Only after all records are read are mapped
 * representation items expanded and materials, layer thicknesses and mechanical properties
 * attached, because those steps look up objects made earlier. CountArchitecturalProducts reuses
 * the record splitter alone to count product types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Reader of IFC exchange files (STEP physical file, IFC2x3 and IFC4). It splits the DATA
    /// section into "#id = TYPE(args);" records and fills IFCDataModel with the entities the
    /// structural import uses: points, directions, placements, profiles, extrusions, breps,
    /// representations, storeys, materials and the beams, columns, members, slabs and walls the
    /// import options ask for. It also sets glob.L_unit (file length units per metre) and
    /// glob.Point_Unit (1 mm in file units, the joint matching step).
    /// </summary>
    public class IFCParser
    {
        /// <summary>
        /// Import switches, consulted only in ReadRecord; a null passed to the constructor is
        /// replaced by a fresh ImportOptions.
        /// </summary>
        private readonly ImportOptions _options;
        /// <summary>
        /// All records of the parsed file, by id. Unit lookup, profile curves, mapped items and
        /// material resolution all follow references back through this dictionary.
        /// </summary>
        private readonly Dictionary<int, Record> _records = new Dictionary<int, Record>();
        /// <summary>
        /// Invariant culture, so '.' is always the decimal separator and hex and number parsing
        /// does not depend on the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>One "#id = TYPE(args);" line; Args is parsed on first use.</summary>
        private sealed class Record
        {
            public int Id;
            /// <summary>
            /// Upper-cased entity name, so comparisons against the "IFC..." constants work for any
            /// casing in the file.
            /// </summary>
            public string Type;
            /// <summary>
            /// Argument text without the outer brackets, e.g. "(0.,1.,2.)" for
            /// "#5=IFCCARTESIANPOINT((0.,1.,2.));".
            /// </summary>
            public string Raw;
            private List<object> _args;
            /// <summary>
            /// Parsing is deferred to the first read and then cached. Records that are only
            /// counted, or never referenced, cost nothing beyond their raw text.
            /// </summary>
            public List<object> Args { get { return _args ?? (_args = ParseArgs(Raw)); } }
        }

        /// <summary>A reference to another record ("#12").</summary>
        private struct Ref
        {
            /// <summary>
            /// RefOf turns anything that is not a Ref into 0, and 0 acts as "no link" in every
            /// model field filled from references.
            /// </summary>
            public int Id;
        }

        /// <summary>An enumeration value (".T.", ".MILLI.").</summary>
        private sealed class EnumValue
        {
            /// <summary>
            /// Keeps the surrounding dots, so comparisons are written against ".LENGTHUNIT." rather
            /// than "LENGTHUNIT".
            /// </summary>
            public string Text;
        }

        /// <summary>A typed value such as IFCLENGTHMEASURE(0.3048).</summary>
        private sealed class Typed
        {
            public string Type;
            /// <summary>
            /// Parsed contents of the brackets; empty when the name is not followed by '('. Str and
            /// Num unwrap the first entry.
            /// </summary>
            public List<object> Args;
        }

        public IFCParser(ImportOptions options)
        {
            _options = options ?? new ImportOptions();
        }

        /// <summary>
        /// Reads the file into a data model. Throws IFCParseException when the file cannot be read
        /// or holds no DATA section.
        /// </summary>
        public IFCDataModel Parse(string filePath)
        {
            string text;
            try
            {
                // The whole file is read at once, because the record splitter works on one string.
                text = File.ReadAllText(filePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new IFCParseException("Cannot read the IFC file: " + ex.Message, ex);
            }
            // Fills _records; returns false only when no "DATA;" marker exists.
            if (!ReadRecords(text, _records))
                throw new IFCParseException("The file has no IFC DATA section.");

            var model = new IFCDataModel();
            // Units are read before any entity, so glob.L_unit and glob.Point_Unit are set
            // whatever the record order.
            ReadUnits(model);
            // Maps a mapped item id to the item ids of the representation it maps. It is filled
            // during the loop and used after it, since the representations it rewrites may come
            // later in the file.
            var mapped = new Dictionary<int, List<int>>();
            foreach (Record r in _records.Values)
            {
                try
                {
                    ReadRecord(r, model, mapped);
                }
                catch (Exception ex)
                {
                    // A malformed record is skipped; the rest of the file is still usable.
                    System.Diagnostics.Debug.WriteLine("IFC record #" + r.Id + " skipped: " + ex.Message);
                }
            }
            // Must run after every record has been read, because it rewrites the ItemsRef lists of
            // shape representations created by ReadRecord.
            ExpandMappedItems(model, mapped);
            // Runs last because it looks up, by id, the beams, columns, slabs, walls and materials
            // already placed in the model.
            AssignMaterials(model);
            return model;
        }

        /// <summary>
        /// Counts the beams, columns, members, walls and slabs of a file without building a model.
        /// </summary>
        public static IFCProductCounts CountArchitecturalProducts(string filePath)
        {
            var counts = new IFCProductCounts();
            var records = new Dictionary<int, Record>();
            string text;
            try
            {
                text = File.ReadAllText(filePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new IFCParseException("Cannot read the IFC file: " + ex.Message, ex);
            }
            // The return value is not checked. A file with no DATA section leaves the dictionary
            // empty, so every count stays 0. Only the types are used here; arguments are never
            // parsed.
            ReadRecords(text, records);
            foreach (Record r in records.Values)
            {
                // Standard-case and element-case subtypes count with their base type. IFCMEMBER is
                // counted apart from beams here, although Parse adds members to the beam list.
                switch (BaseType(r.Type))
                {
                    case "IFCCOLUMN": counts.Columns++; break;
                    case "IFCBEAM": counts.Beams++; break;
                    case "IFCMEMBER": counts.Members++; break;
                    case "IFCWALL": counts.Walls++; break;
                    case "IFCSLAB": counts.Slabs++; break;
                }
            }
            return counts;
        }

        /// <summary>IFC4 "...STANDARDCASE" subtypes count as their base type.</summary>
        private static string BaseType(string type)
        {
            // E.g. "IFCBEAMSTANDARDCASE" (19 characters) loses its last 12 and becomes "IFCBEAM";
            // "IFCWALLSTANDARDCASE" becomes "IFCWALL".
            if (type.EndsWith("STANDARDCASE", StringComparison.Ordinal))
                return type.Substring(0, type.Length - "STANDARDCASE".Length);
            if (type == "IFCWALLELEMENTEDCASE") return "IFCWALL";
            if (type == "IFCSLABELEMENTEDCASE") return "IFCSLAB";
            return type;
        }

        // ---- STEP records ---------------------------------------------------------------------

        /// <summary>
        /// Splits the DATA section into records. Semicolons inside strings do not end a record.
        /// </summary>
        private static bool ReadRecords(string text, Dictionary<int, Record> records)
        {
            // The scan starts after the first "DATA;" in the text, so the HEADER section before it
            // is never read.
            int start = text.IndexOf("DATA;", StringComparison.Ordinal);
            if (start < 0) return false;
            // Adding 5 skips the five characters of "DATA;".
            int i = start + 5;
            var sb = new StringBuilder();
            bool inString = false;
            for (; i < text.Length; i++)
            {
                char ch = text[i];
                // Inside a quoted string every character, including ';', '/' and line breaks, is
                // copied unchanged, so none of them ends a record or starts a comment.
                if (inString)
                {
                    sb.Append(ch);
                    if (ch == '\'')
                    {
                        // '' is an escaped quote inside a string.
                        if (i + 1 < text.Length && text[i + 1] == '\'') { sb.Append('\''); i++; }
                        else inString = false;
                    }
                    continue;
                }
                if (ch == '\'') { inString = true; sb.Append(ch); continue; }
                if (ch == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 1;
                    continue;
                }
                // A ';' outside strings ends a record; the buffer is trimmed and reset. "ENDSEC"
                // stops the scan, so nothing after the DATA section is read.
                if (ch == ';')
                {
                    string rec = sb.ToString().Trim();
                    sb.Clear();
                    if (rec == "ENDSEC") break;
                    AddRecord(rec, records);
                    continue;
                }
                // Line breaks outside strings are dropped, so a record written over several lines
                // is joined into one.
                if (ch != '\r' && ch != '\n') sb.Append(ch);
            }
            // Reached with or without ENDSEC, so a file cut short still yields the records
            // completed before the cut.
            return true;
        }

        private static void AddRecord(string rec, Dictionary<int, Record> records)
        {
            // Only text of the form "#id=TYPE(...)" is kept; shorter text, or text not starting
            // with '#', is ignored silently.
            if (rec.Length < 4 || rec[0] != '#') return;
            int eq = rec.IndexOf('=');
            if (eq < 0) return;
            int id;
            // A non-numeric id drops the record. E.g. "#12 = IFCDIRECTION((1.,0.,0.))" gives id 12
            // after trimming.
            if (!int.TryParse(rec.Substring(1, eq - 1).Trim(), NumberStyles.Integer, Inv, out id)) return;
            string body = rec.Substring(eq + 1).Trim();
            int open = body.IndexOf('(');
            // open <= 0 rejects a body with no type name before '('. A body not ending in ')' is
            // dropped too.
            if (open <= 0 || !body.EndsWith(")", StringComparison.Ordinal)) return;
            // A later record with the same id replaces an earlier one. Raw drops the first '(' and
            // the last ')': "IFCDIRECTION((1.,0.,0.))" gives Type "IFCDIRECTION" and Raw
            // "(1.,0.,0.)".
            records[id] = new Record
            {
                Id = id,
                Type = body.Substring(0, open).Trim().ToUpperInvariant(),
                Raw = body.Substring(open + 1, body.Length - open - 2)
            };
        }

        /// <summary>Parses a comma separated argument list (without the outer brackets).</summary>
        private static List<object> ParseArgs(string s)
        {
            int pos = 0;
            // The top-level call is not nested, so a stray ')' ends it without being consumed.
            return ParseList(s, ref pos, false);
        }

        /// <summary>
        /// Recursive descent over the argument text, advancing pos. Commas only separate, and
        /// values come from ParseValue. A nested call consumes its own closing ')', so the caller
        /// resumes after it. E.g. "(0.,1.),#3" gives [[0.0, 1.0], Ref 3].
        /// </summary>
        private static List<object> ParseList(string s, ref int pos, bool nested)
        {
            var list = new List<object>();
            while (pos < s.Length)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length) break;
                char ch = s[pos];
                if (ch == ')') { if (nested) pos++; break; }
                if (ch == ',') { pos++; continue; }
                list.Add(ParseValue(s, ref pos));
            }
            return list;
        }

        private static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        /// <summary>
        /// Picks the value kind from the first character: '(' a list, '#' a reference, a quote a
        /// string, '.' an enumeration, '$' or '*' null, a letter a typed value, anything else a
        /// number.
        /// </summary>
        private static object ParseValue(string s, ref int pos)
        {
            char ch = s[pos];
            if (ch == '(')
            {
                pos++;
                return ParseList(s, ref pos, true);
            }
            if (ch == '#')
            {
                int st = ++pos;
                while (pos < s.Length && char.IsDigit(s[pos])) pos++;
                int id;
                // No digits after '#' leaves id at 0, which the helpers treat as no link.
                int.TryParse(s.Substring(st, pos - st), NumberStyles.Integer, Inv, out id);
                return new Ref { Id = id };
            }
            // A doubled quote inside a string becomes one quote, and the closing quote is
            // consumed. Escapes are decoded only after the whole string has been collected.
            if (ch == '\'')
            {
                var sb = new StringBuilder();
                pos++;
                while (pos < s.Length)
                {
                    if (s[pos] == '\'')
                    {
                        if (pos + 1 < s.Length && s[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; }
                        pos++;
                        break;
                    }
                    sb.Append(s[pos++]);
                }
                return DecodeString(sb.ToString());
            }
            // The enumeration runs to the next dot and keeps both dots, e.g. ".MILLI.".
            if (ch == '.')
            {
                int end = s.IndexOf('.', pos + 1);
                if (end < 0) end = s.Length - 1;
                string t = s.Substring(pos, end - pos + 1);
                pos = end + 1;
                return new EnumValue { Text = t };
            }
            // '$' (unset) and '*' (derived) both become null. Arg also returns null for missing
            // positions, so callers see all three alike.
            if (ch == '$' || ch == '*')
            {
                pos++;
                return null;
            }
            // A name followed by brackets becomes a Typed value: IFCLENGTHMEASURE(0.3048) gives
            // Type "IFCLENGTHMEASURE" with Args [0.3048]. A bare name gets an empty Args list.
            if (char.IsLetter(ch))
            {
                int st = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_')) pos++;
                string type = s.Substring(st, pos - st).ToUpperInvariant();
                SkipSpace(s, ref pos);
                List<object> args = new List<object>();
                if (pos < s.Length && s[pos] == '(')
                {
                    pos++;
                    args = ParseList(s, ref pos, true);
                }
                return new Typed { Type = type, Args = args };
            }
            {
                // Anything else is read up to the next ',' or ')' as a number with the invariant
                // culture. "1.E-05" and "0." parse; text that does not parse becomes null.
                int st = pos;
                while (pos < s.Length && s[pos] != ',' && s[pos] != ')') pos++;
                double d;
                if (double.TryParse(s.Substring(st, pos - st).Trim(), NumberStyles.Float, Inv, out d)) return d;
                return null;
            }
        }

        /// <summary>Decodes the \X2\...\X0\ (UTF-16 hex) and \X\hh escapes of STEP strings.</summary>
        private static string DecodeString(string s)
        {
            // Without a backslash there are no escapes, and the string is returned as is.
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // \X2\ is followed by groups of four hex digits up to \X0\, each group one UTF-16
                // unit. E.g. \X2\00E9\X0\ appends the single unit 0x00E9. A trailing group shorter
                // than four digits is skipped.
                if (s[i] == '\\' && i + 3 < s.Length && s[i + 1] == 'X' && s[i + 2] == '2' && s[i + 3] == '\\')
                {
                    int end = s.IndexOf("\\X0\\", i + 4, StringComparison.Ordinal);
                    // Without a closing \X0\ the backslash falls through and is copied as plain
                    // text.
                    if (end > 0)
                    {
                        string hex = s.Substring(i + 4, end - i - 4);
                        for (int k = 0; k + 4 <= hex.Length; k += 4)
                        {
                            int code;
                            if (int.TryParse(hex.Substring(k, 4), NumberStyles.HexNumber, Inv, out code)) sb.Append((char)code);
                        }
                        // end + 3 is the last backslash of \X0\; the loop's i++ steps past it.
                        i = end + 3;
                        continue;
                    }
                }
                // \X\hh is one character given by two hex digits. i += 4 leaves i on the second
                // digit, and the loop's i++ moves on. If the hex fails to parse, the backslash is
                // copied.
                if (s[i] == '\\' && i + 4 < s.Length && s[i + 1] == 'X' && s[i + 2] == '\\')
                {
                    int code;
                    if (int.TryParse(s.Substring(i + 3, 2), NumberStyles.HexNumber, Inv, out code))
                    {
                        sb.Append((char)code);
                        i += 4;
                        continue;
                    }
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // ---- argument helpers ----------------------------------------------------------------

        private static object Arg(Record r, int i)
        {
            // Missing trailing arguments read as null, the same as '$', so optional attributes at
            // the end of a record need no count checks.
            var a = r.Args;
            return i < a.Count ? a[i] : null;
        }

        private static int RefOf(object o)
        {
            return o is Ref ? ((Ref)o).Id : 0;
        }

        private static string Str(object o)
        {
            // Strings pass through. A typed value such as IFCLABEL('B1') gives its first argument,
            // recursively. Anything else, including null, gives null.
            if (o is string) return (string)o;
            var t = o as Typed;
            if (t != null && t.Args.Count > 0) return Str(t.Args[0]);
            return null;
        }

        private static double Num(object o)
        {
            // Numbers pass through and typed measures are unwrapped: IFCPOSITIVELENGTHMEASURE(0.3)
            // gives 0.3. Null, references and enumerations give 0, so an unset value and a real
            // zero look the same.
            if (o is double) return (double)o;
            var t = o as Typed;
            if (t != null && t.Args.Count > 0) return Num(t.Args[0]);
            return 0;
        }

        /// <summary>
        /// A non-list argument gives an empty list. Entries that are not references are skipped
        /// rather than kept as 0.
        /// </summary>
        private static List<int> Refs(object o)
        {
            var result = new List<int>();
            var list = o as List<object>;
            if (list == null) return result;
            foreach (object x in list)
            {
                int id = RefOf(x);
                if (id > 0) result.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Unlike Refs, non-numeric entries are kept as 0, so positions in a coordinate list stay
        /// aligned.
        /// </summary>
        private static List<double> Nums(object o)
        {
            var result = new List<double>();
            var list = o as List<object>;
            if (list == null) return result;
            foreach (object x in list) result.Add(Num(x));
            return result;
        }

        private static string EnumText(object o)
        {
            var e = o as EnumValue;
            return e != null ? e.Text : null;
        }

        // ---- units ---------------------------------------------------------------------------

        /// <summary>
        /// Finds the length unit of the project (the one in the unit assignment when there is one)
        /// and sets glob.L_unit and glob.Point_Unit from it.
        /// </summary>
        private void ReadUnits(IFCDataModel model)
        {
            // Defaults used when no length unit is found: metres, giving glob.L_unit 1 and
            // glob.Point_Unit 0.001.
            double metresPerUnit = 1.0;
            string token = ".METRE.";
            Record lengthUnit = null;
            // The first unit assignment whose list (argument 0) includes a length unit wins.
            foreach (Record r in _records.Values)
            {
                if (r.Type != "IFCUNITASSIGNMENT") continue;
                foreach (int id in Refs(Arg(r, 0)))
                {
                    Record u;
                    if (_records.TryGetValue(id, out u) && IsLengthUnit(u)) { lengthUnit = u; break; }
                }
                if (lengthUnit != null) break;
            }
            // Fallback when no assignment names a length unit: the first length unit record found
            // anywhere in the file.
            if (lengthUnit == null)
                foreach (Record r in _records.Values)
                    if (IsLengthUnit(r)) { lengthUnit = r; break; }

            // For an SI unit, argument 2 is the prefix and argument 3 the name.
            // IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.) gives metresPerUnit 0.001 and token
            // ".MILLI.".
            if (lengthUnit != null && lengthUnit.Type == "IFCSIUNIT")
            {
                string prefix = EnumText(Arg(lengthUnit, 2));
                metresPerUnit = PrefixFactor(prefix);
                // The token is the prefix when there is one, otherwise the unit name.
                token = prefix ?? EnumText(Arg(lengthUnit, 3)) ?? ".METRE.";
            }
            else if (lengthUnit != null && lengthUnit.Type == "IFCCONVERSIONBASEDUNIT")
            {
                // The factor is a measure with unit: value × (its own unit in metres).
                Record measure;
                // Argument 3 references the measure-with-unit record: argument 0 is its value,
                // argument 1 the unit of that value. A foot given as 0.3048 of a plain metre gives
                // metresPerUnit 0.3048.
                if (_records.TryGetValue(RefOf(Arg(lengthUnit, 3)), out measure))
                {
                    double value = Num(Arg(measure, 0));
                    double baseFactor = 1.0;
                    Record baseUnit;
                    if (_records.TryGetValue(RefOf(Arg(measure, 1)), out baseUnit) && baseUnit.Type == "IFCSIUNIT")
                        baseFactor = PrefixFactor(EnumText(Arg(baseUnit, 2)));
                    // A zero, negative or missing value keeps metresPerUnit at 1.
                    if (value > 0) metresPerUnit = value * baseFactor;
                }
                // The token is built from the unit's name (argument 2), e.g. 'foot' becomes
                // ".FOOT.".
                token = "." + (Str(Arg(lengthUnit, 2)) ?? "METRE").ToUpperInvariant() + ".";
            }
            model.LengthUnit = token;
            // glob.L_unit is file units per metre: 0.001 m per unit gives 1000, and 0.3048 gives
            // about 3.2808.
            glob.L_unit = 1.0 / metresPerUnit;
            // 1 mm is 0.001 m, so glob.Point_Unit is 1.0 for millimetre files and 0.001 for metre
            // files.
            glob.Point_Unit = 0.001 * glob.L_unit;
        }

        private static bool IsLengthUnit(Record r)
        {
            if (r.Type != "IFCSIUNIT" && r.Type != "IFCCONVERSIONBASEDUNIT") return false;
            // Argument 1 is the unit type in both record kinds.
            return EnumText(Arg(r, 1)) == ".LENGTHUNIT.";
        }

        private static double PrefixFactor(string prefix)
        {
            // Only these four prefixes are recognised; any other, or null, gives factor 1.
            switch (prefix)
            {
                case ".MILLI.": return 0.001;
                case ".CENTI.": return 0.01;
                case ".DECI.": return 0.1;
                case ".KILO.": return 1000.0;
                default: return 1.0;
            }
        }

        // ---- entities ------------------------------------------------------------------------

        private void ReadRecord(Record r, IFCDataModel m, Dictionary<int, List<int>> mapped)
        {
            // Each recognised record becomes one model object that keeps its links as record ids.
            // Only arbitrary profiles and mapped items read other records here, straight from
            // _records. Unknown types are ignored.
            switch (BaseType(r.Type))
            {
                case "IFCCARTESIANPOINT":
                    {
                        // Missing coordinates become 0, so a 2D point (X,Y) gets Z = 0.
                        List<double> c = Nums(Arg(r, 0));
                        m.Points.Add(new IFCPoint
                        {
                            Id = r.Id,
                            X = c.Count > 0 ? c[0] : 0,
                            Y = c.Count > 1 ? c[1] : 0,
                            Z = c.Count > 2 ? c[2] : 0
                        });
                        break;
                    }
                case "IFCDIRECTION":
                    {
                        List<double> c = Nums(Arg(r, 0));
                        // Dimension keeps the coordinate count, so 2D and 3D directions can be
                        // told apart although both get three components.
                        m.Directions.Add(new IFCDirection
                        {
                            Id = r.Id,
                            X = c.Count > 0 ? c[0] : 0,
                            Y = c.Count > 1 ? c[1] : 0,
                            Z = c.Count > 2 ? c[2] : 0,
                            Dimension = c.Count
                        });
                        break;
                    }
                case "IFCAXIS2PLACEMENT3D":
                    // Arguments are the location point, the optional axis and the optional
                    // reference direction; unset ones become 0.
                    m.Placements.Add(new IFCAxis2Placement3D
                    {
                        Id = r.Id,
                        LocationRef = RefOf(Arg(r, 0)),
                        AxisRef = RefOf(Arg(r, 1)),
                        RefDirectionRef = RefOf(Arg(r, 2))
                    });
                    break;
                case "IFCLOCALPLACEMENT":
                    // PlacementRelTo is 0 for a placement with no parent ('$').
                    m.LocalPlacements.Add(new IFCLocalPlacement
                    {
                        Id = r.Id,
                        PlacementRelTo = RefOf(Arg(r, 0)),
                        RelativePlacementRef = RefOf(Arg(r, 1))
                    });
                    break;
                case "IFCBEAM":
                    // Each product kind is filtered by its own option flag; Element fills the
                    // shared fields.
                    if (_options.ImportBeams) m.Beams.Add(Element<IFCBeam>(r));
                    break;
                case "IFCMEMBER":
                    // Members (braces, purlins) are frames like beams; the builder orients them.
                    if (_options.ImportMembers) m.Beams.Add(Element<IFCBeam>(r));
                    break;
                case "IFCCOLUMN":
                    if (_options.ImportColumns) m.Columns.Add(Element<IFCColumn>(r));
                    break;
                case "IFCSLAB":
                    if (_options.ImportSlabs) m.Slabs.Add(Element<IFCSlab>(r));
                    break;
                case "IFCWALL":
                    if (_options.ImportWalls) m.Walls.Add(Element<IFCWall>(r));
                    break;
                case "IFCBUILDINGSTOREY":
                    // Argument 9 is the storey elevation in file units; an unset elevation reads
                    // as 0.
                    m.Stories.Add(new IFCBuildingStorey
                    {
                        Id = r.Id,
                        Name = Str(Arg(r, 2)) ?? ("Story " + r.Id),
                        Elevation = Num(Arg(r, 9))
                    });
                    break;
                case "IFCPRODUCTDEFINITIONSHAPE":
                    {
                        // Argument 2 lists the shape representations.
                        List<int> reps = Refs(Arg(r, 2));
                        // The single link is the extruded body where there is one, as walls and
                        // slabs are read from it; a body may be written as a brep first.
                        int swept = reps.Find(id => _records.ContainsKey(id) && Str(Arg(_records[id], 2)) == "SweptSolid");
                        // Find returns 0 when no representation has type "SweptSolid", and the
                        // first one is used instead; with no representations the link is 0.
                        m.ProductDefinitionShapes.Add(new IFCProductDefinitionShape
                        {
                            Id = r.Id,
                            RepresentationRefs = reps,
                            RepresentationRef = swept != 0 ? swept : reps.Count > 0 ? reps[0] : 0
                        });
                        break;
                    }
                case "IFCSHAPEREPRESENTATION":
                    // Argument 1 is the identifier (e.g. 'Body'), argument 2 the type (e.g.
                    // 'SweptSolid', 'Brep') and argument 3 the items. Mapped item ids in ItemsRef
                    // are replaced later by ExpandMappedItems.
                    m.ShapeRepresentations.Add(new IFCShapeRepresentation
                    {
                        Id = r.Id,
                        RepresentationIdentifier = Str(Arg(r, 1)),
                        RepresentationType = Str(Arg(r, 2)),
                        ItemsRef = Refs(Arg(r, 3))
                    });
                    break;
                case "IFCMAPPEDITEM":
                    {
                        // Mapped item -> representation map -> its representation's items.
                        Record map;
                        Record rep;
                        // Argument 0 of the mapped item is the representation map, whose argument
                        // 1 is the mapped representation; that record's argument 3 holds the
                        // items. An unresolved link leaves the item id in ItemsRef unchanged.
                        if (_records.TryGetValue(RefOf(Arg(r, 0)), out map)
                            && _records.TryGetValue(RefOf(Arg(map, 1)), out rep))
                            mapped[r.Id] = Refs(Arg(rep, 3));
                        break;
                    }
                case "IFCEXTRUDEDAREASOLID":
                    // Argument 2, the extrusion direction, is not read; Depth is argument 3, in
                    // file units.
                    m.ExtrudedAreaSolids.Add(new IFCExtrudedAreaSolid
                    {
                        Id = r.Id,
                        SweptAreaRef = RefOf(Arg(r, 0)),
                        PositionRef = RefOf(Arg(r, 1)),
                        Depth = Num(Arg(r, 3))
                    });
                    break;
                case "IFCFACETEDBREP":
                    // Argument 0 is the outer closed shell.
                    m.FacetedBreps.Add(new IFCFacetedBrep { Id = r.Id, OuterBoundRef = RefOf(Arg(r, 0)) });
                    break;
                case "IFCCLOSEDSHELL":
                    m.ClosedShells.Add(new IFCClosedShell { Id = r.Id, FaceRefs = Refs(Arg(r, 0)) });
                    break;
                case "IFCFACE":
                    {
                        List<int> bounds = Refs(Arg(r, 0));
                        // Only the first bound of a face is kept; any further bounds are dropped.
                        m.Faces.Add(new IFCFace { Id = r.Id, BoundRef = bounds.Count > 0 ? bounds[0] : 0 });
                        break;
                    }
                case "IFCFACEOUTERBOUND":
                // Inner bounds go into the same list and type as outer bounds.
                case "IFCFACEBOUND":
                    m.FaceOuterBounds.Add(new IFCFaceOuterBound { Id = r.Id, PolyLoopRef = RefOf(Arg(r, 0)) });
                    break;
                case "IFCPOLYLOOP":
                    m.PolyLoops.Add(new IFCPolyLoop { Id = r.Id, PointRefs = Refs(Arg(r, 0)) });
                    break;
                case "IFCPOLYLINE":
                    m.Polylines.Add(new IFCPolyline { Id = r.Id, PointRefs = Refs(Arg(r, 0)) });
                    break;
                case "IFCARBITRARYCLOSEDPROFILEDEF":
                    ReadArbitraryProfile(r, m);
                    break;
                case "IFCDERIVEDPROFILEDEF":
                    // Argument 2 is the parent profile; the name comes from argument 1, else from
                    // argument 4.
                    m.DerivedProfileDefs.Add(new IFCDerivedProfileDef
                    {
                        Id = r.Id,
                        ParentProfileRef = RefOf(Arg(r, 2)),
                        Name = Str(Arg(r, 1)) ?? Str(Arg(r, 4))
                    });
                    break;
                case "IFCISHAPEPROFILEDEF":
                case "IFCASYMMETRICISHAPEPROFILEDEF":
                case "IFCRECTANGLEPROFILEDEF":
                case "IFCRECTANGLEHOLLOWPROFILEDEF":
                case "IFCCIRCLEPROFILEDEF":
                case "IFCCIRCLEHOLLOWPROFILEDEF":
                case "IFCLSHAPEPROFILEDEF":
                case "IFCTSHAPEPROFILEDEF":
                case "IFCUSHAPEPROFILEDEF":
                case "IFCCSHAPEPROFILEDEF":
                    // All parametric profiles go through ReadProfile into the one section list.
                    m.Sections.Add(ReadProfile(r));
                    break;
                case "IFCMATERIAL":
                    m.Materials.Add(new IFCMaterial { Id = r.Id, Name = Str(Arg(r, 0)) ?? ("Material " + r.Id) });
                    break;
                case "IFCMATERIALLAYERSETUSAGE":
                    m.MaterialLayerSetUsages.Add(new IFCMaterialLayerSetUsage { Id = r.Id, MaterialLayerSetRef = RefOf(Arg(r, 0)) });
                    break;
                case "IFCMATERIALLAYERSET":
                    m.MaterialLayerSets.Add(new IFCMaterialLayerSet { Id = r.Id, MaterialLayerRefs = Refs(Arg(r, 0)) });
                    break;
                case "IFCMATERIALLAYER":
                    // Argument 0 is the material, argument 1 the layer thickness in file units.
                    m.MaterialLayers.Add(new IFCMaterialLayer { Id = r.Id, MaterialRef = RefOf(Arg(r, 0)), Thickness = Num(Arg(r, 1)) });
                    break;
            }
        }

        /// <summary>
        /// Shared product arguments: 0 GlobalId, 2 Name, 4 taken as the section name, 5 the
        /// placement and 6 the product shape. The placement and shape are kept as ids.
        /// </summary>
        private T Element<T>(Record r) where T : IFCStructuralElement, new()
        {
            return new T
            {
                Id = r.Id,
                GlobalId = Str(Arg(r, 0)),
                Name = Str(Arg(r, 2)),
                ObjectPlacementRef = RefOf(Arg(r, 5)),
                RepresentationRef = RefOf(Arg(r, 6)),
                SectionName = Str(Arg(r, 4))
            };
        }

        private void ReadArbitraryProfile(Record r, IFCDataModel m)
        {
            // Argument 1 names the profile, defaulting to "Profile " plus the id; argument 2 is
            // its outer curve.
            var sec = new IFCPolylineSection { Id = r.Id, Name = Str(Arg(r, 1)) ?? ("Profile " + r.Id) };
            Record curve;
            // Only a polyline outer curve gives points. Any other curve leaves the point list
            // empty, but the section is still added.
            if (_records.TryGetValue(RefOf(Arg(r, 2)), out curve) && curve.Type == "IFCPOLYLINE")
            {
                foreach (int pid in Refs(Arg(curve, 0)))
                {
                    Record p;
                    if (!_records.TryGetValue(pid, out p)) continue;
                    List<double> c = Nums(Arg(p, 0));
                    // Only X and Y are kept, as profile points lie in the profile plane.
                    sec.Points.Add(new IFCPoint { Id = pid, X = c.Count > 0 ? c[0] : 0, Y = c.Count > 1 ? c[1] : 0 });
                }
            }
            m.PolylineSections.Add(sec);
        }

        /// <summary>
        /// Parametric profile to a section with its dimensions (file units); area and second
        /// moments are worked out for rectangles, I shapes and circles.
        /// </summary>
        private IFCSection ReadProfile(Record r)
        {
            // Parametric profile dimensions start at argument 3, after type, name and position,
            // and stay in file units. Hollow rectangles and circles keep SectionType.General.
            var s = new IFCSection { Id = r.Id, Name = Str(Arg(r, 1)), Type = SectionType.General };
            switch (r.Type)
            {
                // Argument 3 is the X dimension (Width) and argument 4 the Y dimension (Depth).
                case "IFCRECTANGLEPROFILEDEF":
                    s.Type = SectionType.R;
                    s.Width = Num(Arg(r, 3));
                    s.Depth = Num(Arg(r, 4));
                    SetRectangle(s);
                    break;
                case "IFCRECTANGLEHOLLOWPROFILEDEF":
                    // One wall thickness (argument 5) fills both web and flange thicknesses. Area
                    // and moments are not computed for this shape.
                    s.Width = Num(Arg(r, 3));
                    s.Depth = Num(Arg(r, 4));
                    s.WebThickness = s.WebThicknessB = s.FlangeThickness = s.FlangeThicknessB = Num(Arg(r, 5));
                    s.FlangeWidth = s.FlangeWidthB = s.Width;
                    break;
                case "IFCISHAPEPROFILEDEF":
                    s.Type = SectionType.I;
                    // Arguments: 3 overall width, 4 overall depth, 5 web thickness, 6 flange
                    // thickness. Both flanges get the same values.
                    s.Width = s.FlangeWidth = s.FlangeWidthB = Num(Arg(r, 3));
                    s.Depth = Num(Arg(r, 4));
                    s.WebThickness = s.WebThicknessB = Num(Arg(r, 5));
                    s.FlangeThickness = s.FlangeThicknessB = Num(Arg(r, 6));
                    SetIShape(s);
                    break;
                case "IFCASYMMETRICISHAPEPROFILEDEF":
                    // Bottom flange: OverallWidth/FlangeThickness; top flange: TopFlangeWidth/Thickness.
                    s.Type = SectionType.I;
                    s.FlangeWidthB = Num(Arg(r, 3));
                    s.Depth = Num(Arg(r, 4));
                    s.WebThickness = s.WebThicknessB = Num(Arg(r, 5));
                    s.FlangeThicknessB = Num(Arg(r, 6));
                    s.FlangeWidth = Num(Arg(r, 8));
                    s.FlangeThickness = Num(Arg(r, 9));
                    // A top flange given as unset or zero takes the bottom flange values. Width is
                    // the wider flange, e.g. 300 and 200 give 300. No area or moments are computed
                    // for this shape.
                    if (s.FlangeWidth <= 0) s.FlangeWidth = s.FlangeWidthB;
                    if (s.FlangeThickness <= 0) s.FlangeThickness = s.FlangeThicknessB;
                    s.Width = Math.Max(s.FlangeWidth, s.FlangeWidthB);
                    break;
                case "IFCCIRCLEPROFILEDEF":
                case "IFCCIRCLEHOLLOWPROFILEDEF":
                    {
                        // Argument 3 is the radius; Width and Depth hold the diameter.
                        double rad = Num(Arg(r, 3));
                        s.Width = s.Depth = 2 * rad;
                        if (r.Type == "IFCCIRCLEHOLLOWPROFILEDEF")
                            s.WebThickness = s.FlangeThickness = Num(Arg(r, 4));
                        else
                        {
                            // Solid circle with r = 50: Area ≈ 7854, I = π·r⁴/4 ≈ 4.909e6 and J =
                            // 2I ≈ 9.817e6.
                            s.Area = Math.PI * rad * rad;
                            s.MomentOfInertia33 = s.MomentOfInertia22 = Math.PI * Math.Pow(rad, 4) / 4.0;
                            s.TorsionalConstant = Math.PI * Math.Pow(rad, 4) / 2.0;
                        }
                        break;
                    }
                case "IFCLSHAPEPROFILEDEF":
                    s.Type = SectionType.L1;
                    s.Depth = Num(Arg(r, 3));
                    // An unset width (argument 4) gives an equal-leg angle with Width = Depth.
                    s.Width = s.FlangeWidth = Num(Arg(r, 4)) > 0 ? Num(Arg(r, 4)) : s.Depth;
                    s.WebThickness = s.FlangeThickness = Num(Arg(r, 5));
                    break;
                case "IFCTSHAPEPROFILEDEF":
                    s.Type = SectionType.T1;
                    s.Depth = Num(Arg(r, 3));
                    // T shape: argument 4 is the flange width, 5 the web thickness and 6 the
                    // flange thickness.
                    s.Width = s.FlangeWidth = Num(Arg(r, 4));
                    s.WebThickness = Num(Arg(r, 5));
                    s.FlangeThickness = Num(Arg(r, 6));
                    break;
                case "IFCUSHAPEPROFILEDEF":
                    s.Type = SectionType.U;
                    s.Depth = Num(Arg(r, 3));
                    // U shape: the flange width is argument 4, and both flanges share thickness
                    // argument 6.
                    s.Width = s.FlangeWidth = s.FlangeWidthB = Num(Arg(r, 4));
                    s.WebThickness = Num(Arg(r, 5));
                    s.FlangeThickness = s.FlangeThicknessB = Num(Arg(r, 6));
                    break;
                case "IFCCSHAPEPROFILEDEF":
                    s.Type = SectionType.C;
                    s.Depth = Num(Arg(r, 3));
                    s.Width = s.FlangeWidth = s.FlangeWidthB = Num(Arg(r, 4));
                    // C shape: argument 5 is the single wall thickness used for web and flanges.
                    s.WebThickness = s.FlangeThickness = s.FlangeThicknessB = Num(Arg(r, 5));
                    break;
            }
            // Unnamed profiles get a name from type, depth and width with up to three decimals: a
            // rectangle 0.2 wide and 0.4 deep gives "R_0.4x0.2".
            if (string.IsNullOrEmpty(s.Name))
                s.Name = string.Format(Inv, "{0}_{1:0.###}x{2:0.###}", s.Type, s.Depth, s.Width);
            // Designation is always the same as Name.
            s.Designation = s.Name;
            return s;
        }

        private static void SetRectangle(IFCSection s)
        {
            // With b = 200 and h = 400: Area 80000, I33 = b·h³/12 ≈ 1.067e9, I22 ≈ 2.667e8, both
            // shear areas ≈ 66667 and S33 = I33/(h/2) ≈ 5.333e6. A zero width or depth gives zero
            // moduli instead of a division by zero.
            double b = s.Width, h = s.Depth;
            s.Area = b * h;
            s.MomentOfInertia33 = b * h * h * h / 12.0;
            s.MomentOfInertia22 = h * b * b * b / 12.0;
            s.ShearArea2 = s.ShearArea3 = s.Area * 5.0 / 6.0;
            s.SectionModulus33Pos = s.SectionModulus33Neg = h > 0 ? s.MomentOfInertia33 / (h / 2) : 0;
            s.SectionModulus22Pos = s.SectionModulus22Neg = b > 0 ? s.MomentOfInertia22 / (b / 2) : 0;
            // Torsion constant of a rectangle (long side a, short side c).
            double a = Math.Max(b, h), c = Math.Min(b, h);
            // With a = 400 and c = 200: c/a = 0.5 and the bracket is 1 − 1/192 ≈ 0.9948, so J =
            // 3.2e9·(0.3333 − 0.1045) ≈ 7.32e8.
            s.TorsionalConstant = a > 0 ? a * c * c * c * (1.0 / 3.0 - 0.21 * c / a * (1 - Math.Pow(c, 4) / (12 * Math.Pow(a, 4)))) : 0;
        }

        private static void SetIShape(IFCSection s)
        {
            double b = s.FlangeWidth, h = s.Depth, tw = s.WebThickness, tf = s.FlangeThickness;
            // Clear web height between the flanges, clamped at 0 when the flanges take more than
            // the full depth. With b = 200, h = 400, tw = 10 and tf = 15, hw = 370.
            double hw = Math.Max(0, h - 2 * tf);
            // Same example: Area = 2·200·15 + 370·10 = 9700.
            s.Area = 2 * b * tf + hw * tw;
            // Full b·h rectangle less the two voids beside the web: (200·400³ − 190·370³)/12 ≈
            // 2.647e8.
            s.MomentOfInertia33 = (b * h * h * h - (b - tw) * hw * hw * hw) / 12.0;
            s.MomentOfInertia22 = (2 * tf * b * b * b + hw * tw * tw * tw) / 12.0;
            // Shear along the web uses full depth times web thickness; across the section, 5/6 of
            // the two flange areas.
            s.ShearArea2 = h * tw;
            s.ShearArea3 = 2 * b * tf * 5.0 / 6.0;
            s.SectionModulus33Pos = s.SectionModulus33Neg = h > 0 ? s.MomentOfInertia33 / (h / 2) : 0;
            s.SectionModulus22Pos = s.SectionModulus22Neg = b > 0 ? s.MomentOfInertia22 / (b / 2) : 0;
            // Open thin-walled section: t³·length/3 summed over two flanges and a web of length h
            // − tf.
            s.TorsionalConstant = (2 * b * tf * tf * tf + (h - tf) * tw * tw * tw) / 3.0;
        }

        /// <summary>Representation items that are mapped items stand for the items they map.</summary>
        private static void ExpandMappedItems(IFCDataModel m, Dictionary<int, List<int>> mapped)
        {
            // Without mapped items the representations are left untouched.
            if (mapped.Count == 0) return;
            foreach (IFCShapeRepresentation rep in m.ShapeRepresentations)
            {
                var items = new List<int>();
                // Each mapped item is replaced in place by the items of its mapped representation:
                // items [#40, #50], with #50 mapping to [#60, #61], become [#40, #60, #61]. The
                // inserted ids are not looked up again.
                foreach (int id in rep.ItemsRef)
                {
                    List<int> inner;
                    if (mapped.TryGetValue(id, out inner)) items.AddRange(inner);
                    else items.Add(id);
                }
                rep.ItemsRef = items;
            }
        }

        /// <summary>
        /// Gives elements the name of their material (IfcRelAssociatesMaterial, through layer
        /// sets or material lists) and slabs/walls the total layer thickness; reads the
        /// mechanical material properties.
        /// </summary>
        private void AssignMaterials(IFCDataModel m)
        {
            // Only elements that the options let into the model are indexed; relations naming
            // other products are skipped.
            var elements = new Dictionary<int, IFCStructuralElement>();
            foreach (var e in m.Beams) elements[e.Id] = e;
            foreach (var e in m.Columns) elements[e.Id] = e;
            foreach (var e in m.Slabs) elements[e.Id] = e;
            foreach (var e in m.Walls) elements[e.Id] = e;
            var materials = new Dictionary<int, IFCMaterial>();
            foreach (var mat in m.Materials) materials[mat.Id] = mat;

            // Relations and property records are found by scanning all records, since no model
            // object points to them.
            foreach (Record r in _records.Values)
            {
                switch (r.Type)
                {
                    case "IFCRELASSOCIATESMATERIAL":
                        {
                            double thickness;
                            // Argument 5 is the material selection and argument 4 the related
                            // objects. Name and thickness are resolved once and applied to every
                            // listed element.
                            string name = MaterialName(RefOf(Arg(r, 5)), out thickness);
                            foreach (int id in Refs(Arg(r, 4)))
                            {
                                IFCStructuralElement e;
                                if (!elements.TryGetValue(id, out e)) continue;
                                // A selection that resolves to no name leaves an earlier name in
                                // place. When several relations name the same element, the one
                                // processed last wins.
                                if (name != null) e.MaterialName = name;
                                var slab = e as IFCSlab;
                                // Only slabs and walls take a thickness. A zero, as from a single
                                // material or a material list, leaves theirs unchanged.
                                if (slab != null && thickness > 0) slab.Thickness = thickness;
                                var wall = e as IFCWall;
                                if (wall != null && thickness > 0) wall.Thickness = thickness;
                            }
                            break;
                        }
                    case "IFCMECHANICALMATERIALPROPERTIES":
                    case "IFCMECHANICALSTEELMATERIALPROPERTIES":
                    case "IFCMECHANICALCONCRETEMATERIALPROPERTIES":
                        {
                            IFCMaterial mat;
                            // Argument 0 is the material; properties of materials not in the model
                            // are skipped.
                            if (!materials.TryGetValue(RefOf(Arg(r, 0)), out mat)) break;
                            // Each common value is set only when given, so a '$' keeps a value set
                            // by an earlier record. Argument 1 is not read.
                            if (Arg(r, 2) != null) mat.YoungModulus = Num(Arg(r, 2));
                            if (Arg(r, 3) != null) mat.ShearModulus = Num(Arg(r, 3));
                            if (Arg(r, 4) != null) mat.PoissonRatio = Num(Arg(r, 4));
                            if (Arg(r, 5) != null) mat.ThermalExpansionCoefficient = Num(Arg(r, 5));
                            // Steel adds yield (6) and ultimate (7) stress, concrete the
                            // compressive strength (6). Unlike the common values these are
                            // assigned unconditionally, so '$' gives 0.
                            if (r.Type == "IFCMECHANICALSTEELMATERIALPROPERTIES")
                            {
                                mat.YieldStress = Num(Arg(r, 6));
                                mat.UltimateStress = Num(Arg(r, 7));
                            }
                            else if (r.Type == "IFCMECHANICALCONCRETEMATERIALPROPERTIES")
                                mat.CompressiveStrength = Num(Arg(r, 6));
                            break;
                        }
                    case "IFCGENERALMATERIALPROPERTIES":
                        {
                            IFCMaterial mat;
                            // Argument 3 is the mass density.
                            if (materials.TryGetValue(RefOf(Arg(r, 0)), out mat) && Arg(r, 3) != null)
                                mat.MassDensity = Num(Arg(r, 3));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Name of a material selection (material, layer set (usage), material list, profile set):
        /// the first material found; thickness is the summed layer thickness, if any.
        /// </summary>
        private string MaterialName(int id, out double thickness)
        {
            // Recursive: usages delegate to their set, and sets and lists to their members.
            // Unknown ids or unlisted types give null with thickness 0.
            thickness = 0;
            Record r;
            if (!_records.TryGetValue(id, out r)) return null;
            switch (r.Type)
            {
                case "IFCMATERIAL":
                    return Str(Arg(r, 0));
                case "IFCMATERIALLAYERSETUSAGE":
                    // A layer set usage passes the layer set's summed thickness up to the caller.
                    return MaterialName(RefOf(Arg(r, 0)), out thickness);
                case "IFCMATERIALLAYERSET":
                    {
                        string first = null;
                        foreach (int lid in Refs(Arg(r, 0)))
                        {
                            Record layer;
                            if (!_records.TryGetValue(lid, out layer)) continue;
                            // Every found layer adds its thickness, and the name comes from the
                            // first layer whose material resolves. Layers of 0.2 and 0.05 give
                            // thickness 0.25.
                            thickness += Num(Arg(layer, 1));
                            if (first == null)
                            {
                                double t;
                                first = MaterialName(RefOf(Arg(layer, 0)), out t);
                            }
                        }
                        return first;
                    }
                case "IFCMATERIALLIST":
                    // A material list yields its first named material and leaves thickness at 0.
                    foreach (int mid in Refs(Arg(r, 0)))
                    {
                        double t;
                        string n = MaterialName(mid, out t);
                        if (n != null) return n;
                    }
                    return null;
                case "IFCMATERIALPROFILESETUSAGE":
                    // Profile sets give no thickness. Argument 2 of the set lists the material
                    // profiles, and argument 2 of each profile is its material.
                    return MaterialName(RefOf(Arg(r, 0)), out thickness);
                case "IFCMATERIALPROFILESET":
                    foreach (int pid in Refs(Arg(r, 2)))
                    {
                        Record prof;
                        double t;
                        if (_records.TryGetValue(pid, out prof))
                        {
                            string n = MaterialName(RefOf(Arg(prof, 2)), out t);
                            if (n != null) return n;
                        }
                    }
                    return null;
                default:
                    return null;
            }
        }
    }
}
