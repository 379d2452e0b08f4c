/*
 * Reads steel section library XML files into rows and serves them to three entry points: listing
 * every row, looking up one section's properties, and importing one section into the model.
 * ReadRows parses the whole file on every call, and FindRow scans its result for a label. Each row
 * gets properties computed from its dimensions, and any positive value written in the file
 * overrides the computed one. Length units come from CONTROL elements and apply to the rows that
 * follow them. An import writes the new section's draft at Section.Number + 1 and assigns the
 * first steel material.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Steel section libraries as the API reads them: one XML file per library in
    /// LibraryFolderForApi, each section an element under the root (STEEL_I_SECTION,
    /// STEEL_CHANNEL, STEEL_ANGLE, ...) whose child elements (LABEL, D, BF, TF, TW, A, I33, ...)
    /// hold the name, the dimensions and, when given, the properties.
    /// </summary>
    public partial class SectionsFrm
    {
        /// <summary>The Sections folder beside the program.</summary>
        public static string LibraryFolderForApi
        {
            // Resolved against the program's base directory, so the result does not depend on the
            // current working directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sections"); }
        }

        /// <summary>Every section row of one library file, in file order.</summary>
        public static List<LibrarySectionInfo> ReadAllLibraryRowsForApi(string file, string libraryName)
        {
            var rows = new List<LibrarySectionInfo>();
            // A missing file or an empty path yields no rows, so the list comes back empty rather
            // than throwing.
            foreach (LibraryRow r in ReadRows(file))
            {
                // Angles report their leg B as the width and other shapes report BF; thickness is
                // TF when positive, else TW, so a section with TF 0 and TW 12 reports 12.
                rows.Add(new LibrarySectionInfo
                {
                    Library = libraryName,
                    Name = r.Label,
                    TypeName = r.TypeName,
                    Area = r.Props.A,
                    Depth = r.D,
                    Width = r.Designation == "L" || r.Designation == "2L" ? r.B : r.BF,
                    Thickness = r.TF > 0 ? r.TF : r.TW,
                    R22 = r.Props.R22,
                    R33 = r.Props.R33,
                    UnitMass = r.UnitMass
                });
            }
            return rows;
        }

        /// <summary>
        /// Properties of one section of the library (name compared case-insensitively), or null
        /// when the library has no such section or its shape is not supported.
        /// </summary>
        public static SectionPropertiesInfo ReadLibraryRowForApi(string file, string sectionName)
        {
            LibraryRow r = FindRow(file, sectionName);
            // A null designation means DesignationOf did not recognise the element name, so the
            // row is readable but has no property set to offer.
            if (r == null || r.Designation == null) return null;
            SectionCalcResult p = r.Props;
            // The result is not tied to a model slot, so Index and MaterialIndex are 0 and all
            // eight modifiers are 1; OuterDiameter is filled only for pipes and rods.
            return new SectionPropertiesInfo
            {
                Index = 0,
                Name = r.Label,
                Designation = r.Designation,
                MaterialIndex = 0,
                Area = p.A,
                TorsionalConstant = p.J,
                I33 = p.I33,
                I22 = p.I22,
                ShearArea2 = p.AS2,
                ShearArea3 = p.AS3,
                S33Pos = p.S33Pos,
                S33Neg = p.S33Neg,
                S22Pos = p.S22Pos,
                S22Neg = p.S22Neg,
                Z33 = p.Z33,
                Z22 = p.Z22,
                R33 = p.R33,
                R22 = p.R22,
                Depth = r.D,
                Width = r.Designation == "L" || r.Designation == "2L" ? r.B : r.BF,
                FlangeWidth = r.BF,
                FlangeThickness = r.TF,
                FlangeWidthB = r.BFB,
                FlangeThicknessB = r.TFB,
                WebThickness = r.TW,
                OuterDiameter = r.Designation == "P" || r.Designation == "CR" ? r.D : 0.0,
                DesignThickness = r.TF,
                Height = r.D,
                Modifiers = new double[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 }
            };
        }

        /// <summary>
        /// Adds the named library section as a new section after the last one and returns its
        /// index. replaced is 0 on success, 1 when the name is not in the file and 2 when its
        /// shape cannot be imported (the return value is then 0 and nothing is added).
        /// </summary>
        public static int ImportFromLibraryForApi(string filePath, string label, out int replaced)
        {
            LibraryRow r = FindRow(filePath, label);
            // A missing label returns at once with replaced = 1, before any section is created.
            if (r == null) { replaced = 1; return 0; }
            // IsValid is checked only here, so the listing and lookup paths still return rows
            // whose computed properties are not valid.
            if (r.Designation == null || !r.Props.IsValid) { replaced = 2; return 0; }
            replaced = 0;

            // The new number is one past Section.Number, and this number is the value returned to
            // the caller.
            int sn = Section.Number + 1;
            StructuralSection st = SectionStoreAccess.EnsureSection(sn);
            StructuralSectionDraft T = st.Draft;
            SectionCalcResult p = r.Props;

            // All modifiers start at 1, so the imported section's computed stiffness, mass and
            // weight are used unscaled.
            T.ModifiersArea = 1.0;
            T.ModifiersShear2 = 1.0;
            T.ModifiersShear3 = 1.0;
            T.ModifiersTorsional = 1.0;
            T.ModifiersI2 = 1.0;
            T.ModifiersI3 = 1.0;
            T.ModifiersMass = 1.0;
            T.ModifiersWeight = 1.0;
            T.DesignType = 1;
            T.Rotated33 = 0;
            T.Rotated22 = 0;
            T.IsLoaded = 0;
            T.IncludeRigidZone = 0;

            T.Model = string.Empty;
            // The description is the library file name without extension; for example,
            // Sections/Steel.xml gives Steel.
            T.Description = Path.GetFileNameWithoutExtension(filePath);
            T.LengthUnits = r.LengthUnits ?? string.Empty;
            T.Label = r.Label;
            T.Designation = r.Designation;
            T.Depth = r.D;
            T.FlangeWidth = r.BF;
            T.FlangeThickness = r.TF;
            T.FlangeWidthB = r.BFB;
            T.FlangeThicknessB = r.TFB;
            T.WebThickness = r.TW;
            // LibraryRow carries only one web thickness, so both web slots receive TW.
            T.WebThicknessB = r.TW;
            T.Width = r.Designation == "L" || r.Designation == "2L" ? r.B : r.BF;
            T.Height = r.D;
            // Pipes and rods use D as the diameter; every other shape stores BF in this slot.
            T.OuterDiameter = r.Designation == "P" || r.Designation == "CR" ? r.D : r.BF;
            T.DesignThickness = r.TF;

            T.Area = p.A;
            T.ShearArea2 = p.AS2;
            T.ShearArea3 = p.AS3;
            T.MomentOfInertia33 = p.I33;
            T.MomentOfInertia22 = p.I22;
            T.SectionModulus33Pos = p.S33Pos;
            T.SectionModulus33Neg = p.S33Neg;
            T.SectionModulus22Pos = p.S22Pos;
            T.SectionModulus22Neg = p.S22Neg;
            T.RadiusGyration33 = p.R33;
            T.RadiusGyration22 = p.R22;
            T.PlasticModulus33 = p.Z33;
            T.PlasticModulus22 = p.Z22;
            T.TorsionalConstant = p.J;
            T.CentroidX = p.X;
            T.CentroidY = p.Y;
            // The material is chosen by scanning the materials as they are at import time; see
            // FirstSteelMaterial for the fallback.
            T.MaterialIndex = FirstSteelMaterial();
            return sn;
        }

        /// <summary>
        /// Holds one library element's raw dimensions, in the file's length units, together with
        /// the properties that ReadRows computed for it.
        /// </summary>
        private sealed class LibraryRow
        {
            public string TypeName;
            public string Label;
            public string Designation;
            public string LengthUnits;
            public double D, B, BF, TF, BFB, TFB, TW, UnitMass;
            public SectionCalcResult Props;
        }

        private static LibraryRow FindRow(string file, string sectionName)
        {
            // A null name becomes empty, and the search name is trimmed like the labels are, so "
            // W10 " matches W10. When labels repeat, the first one in the file wins.
            string name = (sectionName ?? string.Empty).Trim();
            foreach (LibraryRow r in ReadRows(file))
                if (string.Equals(r.Label, name, StringComparison.OrdinalIgnoreCase)) return r;
            return null;
        }

        private static List<LibraryRow> ReadRows(string file)
        {
            var rows = new List<LibraryRow>();
            // Malformed XML is not caught here, so XmlDocument.Load's exception reaches the
            // caller.
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return rows;
            // With DTDs ignored and no resolver on either object, the load fetches no external
            // entities or schemas.
            var doc = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            if (root == null) return rows;

            // Units carry forward through the file. A CONTROL element without LENGTH_UNITS keeps
            // the earlier value, and rows that come before the first CONTROL element get null.
            string units = null;
            foreach (XmlNode n in root.ChildNodes)
            {
                var e = n as XmlElement;
                if (e == null) continue;
                if (string.Equals(e.Name, "CONTROL", StringComparison.OrdinalIgnoreCase))
                {
                    units = Text(e, "LENGTH_UNITS") ?? units;
                    continue;
                }
                // Text also checks attributes, so the LABEL child or attribute is tried first and
                // NAME second. An empty LABEL child returns "", which stops the chain, and the row
                // is then skipped.
                string label = Text(e, "LABEL") ?? Text(e, "NAME") ?? e.GetAttribute("LABEL");
                if (string.IsNullOrWhiteSpace(label)) continue;

                var r = new LibraryRow { TypeName = e.Name, Label = label.Trim(), LengthUnits = units };
                r.Designation = DesignationOf(e.Name);
                // Each dimension takes the first alias that parses. A pipe written with OD 168.3
                // and no D gets D = 168.3. BF and B fall back to each other, so a file that gives
                // only B fills both.
                r.D = Num(e, "D", "HT", "OD", "T3");
                r.BF = Num(e, "BF", "B", "T2");
                r.B = Num(e, "B", "BF", "T2");
                // TF and TW share the TDES and T fallbacks, so a tube with a single wall thickness
                // gets it in both.
                r.TF = Num(e, "TF", "TDES", "T");
                r.TW = Num(e, "TW", "TDES", "T");
                r.BFB = Num(e, "BFB");
                r.TFB = Num(e, "TFB");
                double gap = Num(e, "DIS", "GAP");
                r.UnitMass = Num(e, "W");
                if (r.Designation == "I" || r.Designation == "W")
                {
                    if (r.BFB <= 0) r.BFB = r.BF;
                    if (r.TFB <= 0) r.TFB = r.TF;
                }
                else if (r.Designation == "2C" || r.Designation == "2L")
                {
                    // For the doubled shapes the BFB slot holds the gap between the members.
                    r.BFB = gap;
                    r.TFB = r.TF;
                }
                else
                {
                    // Single shapes mirror the top flange into the bottom slots; angles use their
                    // leg B.
                    r.BFB = r.Designation == "L" ? r.B : r.BF;
                    r.TFB = r.TF;
                }
                // For circular shapes every width equals the diameter before the properties are
                // calculated.
                if (r.Designation == "P" || r.Designation == "CR") r.BF = r.B = r.D;

                // Unrecognised shapes, and calculations that return null, both get a default
                // result, so r.Props is never null.
                SectionCalcResult calc = r.Designation == null ? new SectionCalcResult()
                    : Modify_Show_PropertyForm.CalculateForApi(r.Designation, r.D, r.B, r.BF, r.TF, r.BFB, r.TFB, r.TW, r.TW)
                      ?? new SectionCalcResult();
                // Values given in the file win over the computed ones.
                calc.A = Given(e, calc.A, "A");
                calc.AS2 = Given(e, calc.AS2, "AS2");
                calc.AS3 = Given(e, calc.AS3, "AS3");
                calc.I33 = Given(e, calc.I33, "I33");
                calc.I22 = Given(e, calc.I22, "I22");
                calc.S33Pos = Given(e, calc.S33Pos, "S33POS", "S33");
                calc.S33Neg = Given(e, calc.S33Neg, "S33NEG", "S33");
                calc.S22Pos = Given(e, calc.S22Pos, "S22POS", "S22");
                calc.S22Neg = Given(e, calc.S22Neg, "S22NEG", "S22");
                calc.R33 = Given(e, calc.R33, "R33");
                calc.R22 = Given(e, calc.R22, "R22");
                calc.Z33 = Given(e, calc.Z33, "Z33");
                calc.Z22 = Given(e, calc.Z22, "Z22");
                calc.J = Given(e, calc.J, "J");
                r.Props = calc;
                rows.Add(r);
            }
            return rows;
        }

        /// <summary>Designation code of a library element name, or null for a shape AMS does not import.</summary>
        private static string DesignationOf(string elementName)
        {
            // Order matters because of substring matching. STEEL_DOUBLE_ANGLE also contains ANGLE,
            // so the doubled shapes must be tested first or they would map to L.
            string n = elementName.ToUpperInvariant();
            if (n.Contains("DOUBLE_ANGLE")) return "2L";
            if (n.Contains("DOUBLE_CHANNEL")) return "2C";
            if (n.Contains("I_SECTION") || n.EndsWith("_I") || n.Contains("WIDE_FLANGE")) return "I";
            if (n.Contains("CHANNEL")) return "C";
            if (n.Contains("ANGLE")) return "L";
            if (n.Contains("TEE")) return "T";
            if (n.Contains("BOX") || n.Contains("TUBE")) return "B";
            if (n.Contains("PIPE")) return "P";
            if (n.Contains("ROD") || n.Contains("CIRCLE")) return "CR";
            if (n.Contains("RECT") || n.Contains("PLATE") || n.Contains("BAR")) return "R";
            return null;
        }

        /// <summary>
        /// A child element wins over an attribute of the same name, compared case-insensitively. An
        /// empty child element returns "", while an empty or absent attribute returns null.
        /// </summary>
        private static string Text(XmlElement e, string child)
        {
            foreach (XmlNode c in e.ChildNodes)
                if (c is XmlElement ce && string.Equals(ce.Name, child, StringComparison.OrdinalIgnoreCase))
                    return ce.InnerText;
            string a = e.GetAttribute(child);
            return string.IsNullOrEmpty(a) ? null : a;
        }

        /// <summary>First of the named values that is present and a number; 0 when none is.</summary>
        private static double Num(XmlElement e, params string[] names)
        {
            foreach (string n in names)
            {
                string t = Text(e, n);
                // Invariant culture means "12.5" parses under any locale. "12,5" fails, and the
                // next alias is tried.
                if (t != null && double.TryParse(t.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                    return v;
            }
            return 0.0;
        }

        private static double Given(XmlElement e, double computed, params string[] names)
        {
            double v = Num(e, names);
            // Zero or negative file values count as absent, so they cannot blank out a computed
            // property.
            return v > 0 ? v : computed;
        }

        private static int FirstSteelMaterial()
        {
            // Materials are numbered from 1. When no steel material exists, the result falls back
            // to 1.
            for (int i = 1; i <= Material.Number; i++)
                if (MaterialStoreAccess.TryGetMaterial(i, out StructuralMaterial m) && m != null && m.Kind == MaterialKind.Steel)
                    return i;
            return 1;
        }
    }
}
