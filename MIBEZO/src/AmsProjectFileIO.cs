/*
 * Reads and writes the tagged sections of a line-based project text file: frame hinge properties,
 * area springs, link properties, cable definitions, link elements and a set of optional tail
 * blocks. Each writer emits a tag line, a count and then a fixed number of lines per item, with
 * doubles in round-trip invariant form. Each reader checks the tag and reads the same layout back
 * into the static catalogs and model stores. The area-spring, link-property and cable readers form
 * a chain: each consumes its block if present and passes on, so the caller gets back the first
 * line after the last recognised block. A small pushback reader lets readers look ahead and return
 * lines they did not consume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public static class AmsProjectFileIO
    {
        /// <summary>
        /// Block tag lines. Readers compare them ordinally, so case and spacing must match exactly.
        /// The V2 link-property layout adds two lines per property: line-spring length and
        /// area-spring area.
        /// </summary>
        private const string AreaSpringFileTag = "AREASPRING_V1";
        private const string LinkPropertyFileTag = "LINKPROP_V1";
        private const string LinkPropertyFileTagV2 = "LINKPROP_V2";
        private const string LinkElementFileTag = "LINKELM_V1";
        private const string CableDefinitionFileTag = "CABLEDEF_V1";

        /// <summary>
        /// Delegates entirely to the form. This class keeps no open-file state of its own.
        /// </summary>
        public static void Open(MainForm form, int hala, string theFileName)
        {
            form.OpenProjectFile(hala, theFileName);
        }

        public static void Save(MainForm form, int hala)
        {
            form.SaveProjectFile(hala);
        }

        /// <summary>
        /// Lenient flag parse that never throws. It accepts 0/1, true/false in any case, any
        /// integer (nonzero means true) or a bool string. Null, blank or unparsable text gives
        /// false. For example, " 2 " gives true and "yes" gives false.
        /// </summary>
        internal static bool ReadBool01(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return false;
            raw = raw.Trim();
            if (raw == "1" || raw.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (raw == "0" || raw.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            int i; if (int.TryParse(raw, out i)) return i != 0;
            bool b; if (bool.TryParse(raw, out b)) return b;
            return false;
        }

        /// <summary>
        /// Tries the current culture first, then the invariant culture. This way both
        /// invariant-written values and values written with a local decimal separator load. For
        /// example, under a culture whose decimal separator is a comma, "2.5" fails the first parse
        /// (NumberStyles.Float allows no thousands separators) and the invariant fallback returns
        /// 2.5. Blank input sets 0 and returns false.
        /// </summary>
        internal static bool TryParseFileDouble(string raw, out double value)
        {
            if (string.IsNullOrWhiteSpace(raw)) { value = 0d; return false; }
            raw = raw.Trim();
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true;
            return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// True only for a trimmed "0" or "1". The area-spring reader uses it to tell when lines
        /// that parsed as numbers look like 0/1 flag lines rather than spring values.
        /// </summary>
        internal static bool IsBinaryFlagLine(string raw)
        {
            if (raw == null) return false;
            raw = raw.Trim();
            return raw == "0" || raw == "1";
        }

        /// <summary>
        /// Always consumes exactly one line. It returns the fallback when the line is null or not
        /// an integer.
        /// </summary>
        internal static int ReadInt32Line(PushbackLineReader reader, int fallback = 0)
        {
            string line = reader.ReadLine();
            int v; return int.TryParse(line?.Trim(), out v) ? v : fallback;
        }
        /// <summary>
        /// Writes nothing when the catalog is empty, and that also suppresses the FHADV block.
        /// Otherwise it writes FHPROP, the count, and then 35 lines per hinge. Those are 17 scalar
        /// lines, followed by nine moment/rotation pairs interleaved as m0, r0, m1, r1 and so on.
        /// Catalog positions run from 1 to Number.
        /// </summary>
        internal static void WriteFrameHingePropertyBlock(System.IO.StreamWriter sw)
        {
            int n = FrameHingePropertyCatalog.Number;
            if (n < 1) return;
            sw.WriteLine("FHPROP");
            sw.WriteLine(n);
            for (int i = 1; i <= n; i++)
            {
                // An empty catalog slot is written as a default moment hinge. This keeps the slot
                // at 35 lines so the reader's count stays aligned.
                StructuralFrameHingeProperty p = FrameHingePropertyCatalog.Get(i) ?? StructuralFrameHingeProperty.CreateDefaultMomentM3("FH" + i);
                sw.WriteLine(p.Name ?? ("FH" + i));
                sw.WriteLine(p.HingeType);
                sw.WriteLine(p.Behavior);
                sw.WriteLine(p.CurveType);
                sw.WriteLine(p.Symmetric ? 1 : 0);
                sw.WriteLine(p.UseYieldMoment ? 1 : 0);
                sw.WriteLine(p.UseYieldRotation ? 1 : 0);
                sw.WriteLine(p.ShowAcceptanceOnPlot ? 1 : 0);
                sw.WriteLine(p.MomentSfPos.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.MomentSfNeg.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.RotationSfPos.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.RotationSfNeg.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.AcceptanceIO.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.AcceptanceLS.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.AcceptanceCP.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(p.DropAfterE);
                sw.WriteLine(p.HysteresisType);
                // The reader expects exactly nine interleaved pairs. Null arrays are replaced by
                // the default curves.
                double[] m = p.MomentOverSf ?? StructuralFrameHingeProperty.DefaultMomentOverSf();
                double[] r = p.RotationOverSf ?? StructuralFrameHingeProperty.DefaultRotationOverSf();
                for (int j = 0; j < 9; j++)
                {
                    sw.WriteLine(m[j].ToString(CultureInfo.InvariantCulture));
                    sw.WriteLine(r[j].ToString(CultureInfo.InvariantCulture));
                }
            }

            // The advanced block always follows FHPROP here. The reading side therefore checks the
            // next line with TryReadFrameHingeAdvancedOrNext.
            WriteFrameHingePropertyAdvancedBlock(sw);
        }

        /// <summary>
        /// Writes one entry per catalog position, in the same order as FHPROP, so entry i belongs
        /// to hinge i. Each entry is a tag line (INTER, PARAM, FIBER or NONE) followed by that
        /// kind's fields. Interacting data takes precedence over parametric, and parametric over
        /// fiber. A hinge with more than one kind writes only the first.
        /// </summary>
        private static void WriteFrameHingePropertyAdvancedBlock(System.IO.StreamWriter sw)
        {
            int n = FrameHingePropertyCatalog.Number;
            sw.WriteLine("FHADV");
            sw.WriteLine(n);
            CultureInfo inv = CultureInfo.InvariantCulture;
            for (int i = 1; i <= n; i++)
            {
                StructuralFrameHingeProperty p = FrameHingePropertyCatalog.Get(i);
                // A missing hinge still takes one line, so later entries keep their positions.
                if (p == null) { sw.WriteLine("NONE"); continue; }
                p.EnsureAdvancedDefaults();
                if (p.IsInteracting && p.Interacting != null)
                {
                    HingeInteractingData it = p.Interacting;
                    sw.WriteLine("INTER");
                    sw.WriteLine(it.RotationSfMode);
                    sw.WriteLine(it.UserRotationSf.ToString(inv));
                    sw.WriteLine(it.ExtraPointsBC ? 1 : 0);
                    sw.WriteLine(it.ExtraPointsCD ? 1 : 0);
                    // The symmetry enum is stored as its integer value, and the reader casts it
                    // back.
                    sw.WriteLine((int)it.Symmetry);
                    // Each list is written as a count followed by one value per line. A null list
                    // writes a count of 0.
                    int af = it.AxialForces != null ? it.AxialForces.Count : 0;
                    sw.WriteLine(af);
                    for (int a = 0; a < af; a++) sw.WriteLine(it.AxialForces[a].P.ToString(inv));
                    int ang = it.Angles != null ? it.Angles.Count : 0;
                    sw.WriteLine(ang);
                    for (int g = 0; g < ang; g++) sw.WriteLine(it.Angles[g].AngleDeg.ToString(inv));
                }
                else if (p.IsParametric && p.Parametric != null)
                {
                    HingeParametricData pa = p.Parametric;
                    sw.WriteLine("PARAM");
                    sw.WriteLine(pa.UseYieldForces ? 1 : 0);
                    sw.WriteLine(pa.UseYieldDeformations ? 1 : 0);
                    sw.WriteLine(pa.SfTension.ToString(inv));
                    sw.WriteLine(pa.SfCompression.ToString(inv));
                    sw.WriteLine(pa.SfBend2.ToString(inv));
                    sw.WriteLine(pa.SfBend3.ToString(inv));
                    sw.WriteLine(pa.DefSfTension.ToString(inv));
                    sw.WriteLine(pa.DefSfCompression.ToString(inv));
                    sw.WriteLine(pa.DefSfBend2.ToString(inv));
                    sw.WriteLine(pa.DefSfBend3.ToString(inv));
                }
                else if (p.IsFiber && p.Fiber != null)
                {
                    HingeFiberData fd = p.Fiber;
                    sw.WriteLine("FIBER");
                    sw.WriteLine(fd.FiberSource);
                    sw.WriteLine(fd.RelativeLength ? 1 : 0);
                    sw.WriteLine(fd.HingeLength.ToString(inv));
                    sw.WriteLine(fd.OverlayUserWall ? 1 : 0);
                    sw.WriteLine(fd.OverlayLengthMm.ToString(inv));
                    sw.WriteLine(fd.OverlayThicknessMm.ToString(inv));
                    sw.WriteLine(fd.MakeAllFibersGray ? 1 : 0);
                    int rows = fd.Fibers != null ? fd.Fibers.Count : 0;
                    sw.WriteLine(rows);
                    // Each fiber row is exactly five lines. Null names are written as empty lines
                    // so the row length never changes.
                    for (int r = 0; r < rows; r++)
                    {
                        HingeFiberRow row = fd.Fibers[r];
                        sw.WriteLine(row.AreaCm2.ToString(inv));
                        sw.WriteLine(row.Coord2Mm.ToString(inv));
                        sw.WriteLine(row.Coord3Mm.ToString(inv));
                        sw.WriteLine(row.MaterialName ?? "");
                        sw.WriteLine(row.StressStrainCurve ?? "");
                    }
                }
                else
                    sw.WriteLine("NONE");
            }
        }

        /// <summary>
        /// Expects the FHPROP tag to have been consumed already: the first line it reads is the
        /// count. It clears the catalog and then mirrors the writer line for line. Convert returns
        /// 0 for a null line (end of stream) but throws FormatException on non-numeric text.
        /// </summary>
        internal static void ReadFrameHingePropertyBlock(System.IO.StreamReader sw)
        {
            FrameHingePropertyCatalog.Clear();
            int n = Convert.ToInt32(sw.ReadLine());
            // A negative count is treated as an empty catalog.
            if (n < 0) n = 0;
            CultureInfo inv = CultureInfo.InvariantCulture;
            for (int i = 1; i <= n; i++)
            {
                StructuralFrameHingeProperty p = new StructuralFrameHingeProperty();
                p.Name = Convert.ToString(sw.ReadLine());
                p.HingeType = Convert.ToInt32(sw.ReadLine());
                p.Behavior = Convert.ToInt32(sw.ReadLine());
                p.CurveType = Convert.ToInt32(sw.ReadLine());
                p.Symmetric = Convert.ToInt32(sw.ReadLine()) != 0;
                p.UseYieldMoment = Convert.ToInt32(sw.ReadLine()) != 0;
                p.UseYieldRotation = Convert.ToInt32(sw.ReadLine()) != 0;
                p.ShowAcceptanceOnPlot = Convert.ToInt32(sw.ReadLine()) != 0;
                p.MomentSfPos = Convert.ToDouble(sw.ReadLine(), inv);
                p.MomentSfNeg = Convert.ToDouble(sw.ReadLine(), inv);
                p.RotationSfPos = Convert.ToDouble(sw.ReadLine(), inv);
                p.RotationSfNeg = Convert.ToDouble(sw.ReadLine(), inv);
                p.AcceptanceIO = Convert.ToDouble(sw.ReadLine(), inv);
                p.AcceptanceLS = Convert.ToDouble(sw.ReadLine(), inv);
                p.AcceptanceCP = Convert.ToDouble(sw.ReadLine(), inv);
                p.DropAfterE = Convert.ToInt32(sw.ReadLine());
                p.HysteresisType = Convert.ToInt32(sw.ReadLine());
                // Fresh nine-element arrays are filled in the same interleaved moment/rotation
                // order the writer uses.
                p.MomentOverSf = new double[9];
                p.RotationOverSf = new double[9];
                for (int j = 0; j < 9; j++)
                {
                    p.MomentOverSf[j] = Convert.ToDouble(sw.ReadLine(), inv);
                    p.RotationOverSf[j] = Convert.ToDouble(sw.ReadLine(), inv);
                }
                // The advanced reader later looks hinges up by position, so entries are added in
                // file order.
                FrameHingePropertyCatalog.Add(p);
            }
        }

        /// <summary>
        /// Receives the line already read after the FHPROP block. If that line is not FHADV, it is
        /// returned unchanged so the caller can treat it as the next block's head. Otherwise each
        /// entry's tag selects which fields to read; a NONE tag carries no further lines. The
        /// method returns the line after the block, or null at end of stream.
        /// </summary>
        internal static string TryReadFrameHingeAdvancedOrNext(System.IO.StreamReader sw, string firstLine)
        {
            if (firstLine != "FHADV") return firstLine;
            int n = Convert.ToInt32(sw.ReadLine());
            CultureInfo inv = CultureInfo.InvariantCulture;
            int catalog = FrameHingePropertyCatalog.Number;
            for (int i = 1; i <= n; i++)
            {
                string tag = Convert.ToString(sw.ReadLine());
                // Entry i attaches to catalog hinge i. This relies on ReadFrameHingePropertyBlock
                // having filled the catalog first.
                StructuralFrameHingeProperty p = i <= catalog ? FrameHingePropertyCatalog.Get(i) : null;
                if (tag == "INTER" && p != null)
                {
                    HingeInteractingData it = new HingeInteractingData();
                    it.RotationSfMode = Convert.ToInt32(sw.ReadLine());
                    it.UserRotationSf = Convert.ToDouble(sw.ReadLine(), inv);
                    it.ExtraPointsBC = Convert.ToInt32(sw.ReadLine()) != 0;
                    it.ExtraPointsCD = Convert.ToInt32(sw.ReadLine()) != 0;
                    it.Symmetry = (HingeInteractionSymmetry)Convert.ToInt32(sw.ReadLine());
                    int af = Convert.ToInt32(sw.ReadLine());
                    it.AxialForces = new List<HingeAxialForceLevel>();
                    for (int a = 0; a < af; a++) it.AxialForces.Add(new HingeAxialForceLevel { P = Convert.ToDouble(sw.ReadLine(), inv) });
                    int na = Convert.ToInt32(sw.ReadLine());
                    it.Angles = new List<HingeCurveAngle>();
                    for (int a = 0; a < na; a++) it.Angles.Add(new HingeCurveAngle { AngleDeg = Convert.ToDouble(sw.ReadLine(), inv) });
                    p.Interacting = it;
                }
                else if (tag == "PARAM" && p != null)
                {
                    HingeParametricData pa = new HingeParametricData();
                    pa.UseYieldForces = Convert.ToInt32(sw.ReadLine()) != 0;
                    pa.UseYieldDeformations = Convert.ToInt32(sw.ReadLine()) != 0;
                    pa.SfTension = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.SfCompression = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.SfBend2 = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.SfBend3 = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.DefSfTension = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.DefSfCompression = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.DefSfBend2 = Convert.ToDouble(sw.ReadLine(), inv);
                    pa.DefSfBend3 = Convert.ToDouble(sw.ReadLine(), inv);
                    p.Parametric = pa;
                }
                else if (tag == "FIBER" && p != null)
                {
                    HingeFiberData fd = new HingeFiberData();
                    fd.FiberSource = Convert.ToInt32(sw.ReadLine());
                    fd.RelativeLength = Convert.ToInt32(sw.ReadLine()) != 0;
                    fd.HingeLength = Convert.ToDouble(sw.ReadLine(), inv);
                    fd.OverlayUserWall = Convert.ToInt32(sw.ReadLine()) != 0;
                    fd.OverlayLengthMm = Convert.ToDouble(sw.ReadLine(), inv);
                    fd.OverlayThicknessMm = Convert.ToDouble(sw.ReadLine(), inv);
                    fd.MakeAllFibersGray = Convert.ToInt32(sw.ReadLine()) != 0;
                    int rows = Convert.ToInt32(sw.ReadLine());
                    fd.Fibers = new List<HingeFiberRow>();
                    for (int r = 0; r < rows; r++)
                    {
                        fd.Fibers.Add(new HingeFiberRow
                        {
                            AreaCm2 = Convert.ToDouble(sw.ReadLine(), inv),
                            Coord2Mm = Convert.ToDouble(sw.ReadLine(), inv),
                            Coord3Mm = Convert.ToDouble(sw.ReadLine(), inv),
                            MaterialName = Convert.ToString(sw.ReadLine()),
                            StressStrainCurve = Convert.ToString(sw.ReadLine())
                        });
                    }
                    p.Fiber = fd;
                }
            }
            // Convert.ToString passes the string through, so end of stream yields null here.
            return Convert.ToString(sw.ReadLine());
        }
        /// <summary>
        /// Syncs the static AreaSpring.Number to the model store's count before writing. Unlike the
        /// link-property and cable writers, it always writes the tag and count, even when the count
        /// is zero. Each spring takes four lines: a name ("ASpr" plus the index when empty) and
        /// three translation values in round-trip invariant form.
        /// </summary>
        internal static void WriteAreaSpringBlock(System.IO.StreamWriter sw)
        {
            int n = StructuralModelStore.Instance.Model.AreaSprings.Count;
            if (AreaSpring.Number != n)
                AreaSpring.Number = n;

            sw.WriteLine(AreaSpringFileTag);
            sw.WriteLine(n);
            for (int i = 1; i <= n; i++)
            {
                var s = SpringStoreAccess.EnsureAreaSpring(i);
                sw.WriteLine(string.IsNullOrEmpty(s.Name) ? "ASpr" + i : s.Name);
                sw.WriteLine(Inv(s.Translation1));
                sw.WriteLine(Inv(s.Translation2));
                sw.WriteLine(Inv(s.Translation3));
            }
        }

        /// <summary>
        /// Wraps a StreamReader with a LIFO stack of returned lines. To restore several lines in
        /// their original order, a caller must push them last line first.
        /// </summary>
        internal sealed class PushbackLineReader
        {
            private readonly System.IO.StreamReader _inner;
            private readonly Stack<string> _unread = new Stack<string>();

            public PushbackLineReader(System.IO.StreamReader inner)
            {
                _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            }

            /// <summary>
            /// Lines that were pushed back are served before anything new is read from the stream.
            /// </summary>
            public string ReadLine() => _unread.Count > 0 ? _unread.Pop() : _inner.ReadLine();

            public void Unread(string line)
            {
                // A null (end of stream) is not pushed, so the next read goes back to the stream,
                // which reports end again.
                if (line != null) _unread.Push(line);
            }
        }

        /// <summary>
        /// If the next block is the area-spring store, replaces the store and returns the following line
        /// (mass source from the key/value config). Otherwise returns the line as read.
        /// </summary>
        internal static string ReadAreaSpringBlockThenMassSourceName(PushbackLineReader reader)
        {
            // The link-property block is only looked for after an area-spring tag. Without the
            // tag, both legacy slot helpers are called with zero and the line is returned as the
            // next field.
            string head = Convert.ToString(reader.ReadLine());
            if (!string.Equals(head, AreaSpringFileTag, StringComparison.Ordinal))
            {
                StructuralModelCoordinator.EnsureLegacyAreaSpringSlots(0);
                StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(0);
                return head;
            }

            string line = reader.ReadLine();
            // An unreadable or negative count line is itself returned as the next field.
            if (!int.TryParse(line?.Trim(), out int n) || n < 0)
            {
                StructuralModelCoordinator.EnsureLegacyAreaSpringSlots(0);
                StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(0);
                return line;
            }
            // An empty spring block can still be followed by link properties or cables.
            if (n == 0)
            {
                StructuralModelCoordinator.EnsureLegacyAreaSpringSlots(0);
                return ReadOptionalLinkPropertiesThenMassSourceName(reader);
            }

            StructuralModelCoordinator.EnsureLegacyAreaSpringSlots(0);
            int loaded = 0;
            // Each candidate reads five lines: the name, three values and one lookahead line. A
            // candidate is rejected if any value fails to parse, or if all three values and the
            // lookahead are bare 0 or 1. For example, "S","0","1","0","1" is rejected. On
            // rejection all five lines are pushed back last-first and loading stops, so the next
            // reader sees them untouched.
            for (int i = 1; i <= n; i++)
            {
                string name = reader.ReadLine();
                string sTxt = reader.ReadLine();
                string sTxt2 = reader.ReadLine();
                string sTxt3 = reader.ReadLine();
                string afterDof = reader.ReadLine();

                double v1 = 0d, v2 = 0d, v3 = 0d;
                bool haveThree = TryParseFileDouble(sTxt, out v1) && TryParseFileDouble(sTxt2, out v2) && TryParseFileDouble(sTxt3, out v3);
                bool afterIsDofFlag = haveThree && IsBinaryFlagLine(sTxt) && IsBinaryFlagLine(sTxt2) && IsBinaryFlagLine(sTxt3) && IsBinaryFlagLine(afterDof);

                if (!haveThree || afterIsDofFlag)
                {
                    reader.Unread(afterDof);
                    reader.Unread(sTxt3);
                    reader.Unread(sTxt2);
                    reader.Unread(sTxt);
                    reader.Unread(name);
                    break;
                }

                // Only the lookahead is returned, so it becomes the next spring's name or the
                // following block's head.
                reader.Unread(afterDof);
                // Accepted springs fill slots 1..loaded with no gaps. If n is 3 and the second
                // candidate is rejected, Number ends at 1 and the remaining lines go to the
                // link-property reader.
                loaded++;
                var s = SpringStoreAccess.EnsureAreaSpring(loaded);
                s.Name = Convert.ToString(name);
                s.Translation1 = v1;
                s.Translation2 = v2;
                s.Translation3 = v3;
            }

            AreaSpring.Number = loaded;
            return ReadOptionalLinkPropertiesThenMassSourceName(reader);
        }

        /// <summary>
        /// Syncs LinkProperty.Number to the store, then always writes the V2 layout: 35 lines per
        /// property. Those are the name, type, notes, eight doubles and six DOF groups of active,
        /// fixed, stiffness and damping. Name and notes are flattened with OneLine because every
        /// field must fit on one line.
        /// </summary>
        internal static void WriteLinkPropertyBlock(System.IO.StreamWriter sw)
        {
            int n = StructuralModelStore.Instance.Model.LinkProperties.Count;
            if (LinkProperty.Number != n)
                LinkProperty.Number = n;

            // Keep files from older/empty builds unchanged when there are no link properties.
            if (n <= 0)
                return;

            sw.WriteLine(LinkPropertyFileTagV2);
            sw.WriteLine(n);
            for (int i = 1; i <= n; i++)
            {
                var p = LinkStoreAccess.EnsureLinkProperty(i);
                sw.WriteLine(OneLine(string.IsNullOrEmpty(p.Name) ? "Link" + i : p.Name));
                sw.WriteLine(p.Type);
                sw.WriteLine(OneLine(p.Notes));
                sw.WriteLine(Inv(p.Mass));
                sw.WriteLine(Inv(p.Weight));
                sw.WriteLine(Inv(p.RotationalInertia1));
                sw.WriteLine(Inv(p.RotationalInertia2));
                sw.WriteLine(Inv(p.RotationalInertia3));
                sw.WriteLine(Inv(p.DampingModificationFactor));
                sw.WriteLine(Inv(p.LineSpringLength));
                sw.WriteLine(Inv(p.AreaSpringArea));
                for (int dof = 0; dof < 6; dof++)
                {
                    // FlagAt and ValueAt write false or 0 for null or short arrays, so each DOF
                    // still takes exactly four lines.
                    sw.WriteLine(FlagAt(p.Active, dof) ? 1 : 0);
                    sw.WriteLine(FlagAt(p.Fixed, dof) ? 1 : 0);
                    sw.WriteLine(Inv(ValueAt(p.Stiffness, dof)));
                    sw.WriteLine(Inv(ValueAt(p.Damping, dof)));
                }
            }
        }

        /// <summary>
        /// Accepts the V1 or V2 tag; only V2 carries the length and area lines. If the head is the
        /// cable tag, it is pushed back and cables are read directly, so cables can follow springs
        /// without a link block. Any other head is returned as the next field.
        /// </summary>
        private static string ReadOptionalLinkPropertiesThenMassSourceName(PushbackLineReader reader)
        {
            string head = Convert.ToString(reader.ReadLine());
            bool haveLength = string.Equals(head, LinkPropertyFileTagV2, StringComparison.Ordinal);
            if (!string.Equals(head, LinkPropertyFileTag, StringComparison.Ordinal) && !haveLength)
            {
                if (string.Equals(head, CableDefinitionFileTag, StringComparison.Ordinal))
                {
                    StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(0);
                    reader.Unread(head);
                    return ReadOptionalCableDefinitionsThenMassSourceName(reader);
                }
                StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(0);
                return head;
            }

            string line = reader.ReadLine();
            if (!int.TryParse(line?.Trim(), out int n) || n < 0)
            {
                StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(0);
                return line;
            }

            StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(n);
            for (int i = 1; i <= n; i++)
            {
                var p = LinkStoreAccess.EnsureLinkProperty(i);
                p.Name = Convert.ToString(reader.ReadLine());
                // The ReadRequired helpers throw InvalidDataException on a malformed value, so one
                // bad link property aborts the whole read. This differs from the area-spring
                // reader, which just stops.
                p.Type = ReadRequiredInt(reader, "link type " + i);
                p.Notes = Convert.ToString(reader.ReadLine());
                p.Mass = ReadRequiredDouble(reader, "link mass " + i);
                p.Weight = ReadRequiredDouble(reader, "link weight " + i);
                p.RotationalInertia1 = ReadRequiredDouble(reader, "link inertia 1 " + i);
                p.RotationalInertia2 = ReadRequiredDouble(reader, "link inertia 2 " + i);
                p.RotationalInertia3 = ReadRequiredDouble(reader, "link inertia 3 " + i);
                p.DampingModificationFactor = ReadRequiredDouble(reader, "link damping factor " + i);
                if (haveLength)
                {
                    p.LineSpringLength = ReadRequiredDouble(reader, "link line length " + i);
                    p.AreaSpringArea = ReadRequiredDouble(reader, "link area " + i);
                }
                else
                {
                    // V1 files carry no length or area lines, so both default to 1.
                    p.LineSpringLength = 1d;
                    p.AreaSpringArea = 1d;
                }
                for (int dof = 0; dof < 6; dof++)
                {
                    // Flags use the lenient ReadBool01, so a garbled flag reads as false instead
                    // of throwing.
                    p.Active[dof] = ReadBool01(reader.ReadLine());
                    p.Fixed[dof] = ReadBool01(reader.ReadLine());
                    p.Stiffness[dof] = ReadRequiredDouble(reader, "link stiffness " + i + " " + StructuralLinkProperty.DofNames[dof]);
                    p.Damping[dof] = ReadRequiredDouble(reader, "link damping " + i + " " + StructuralLinkProperty.DofNames[dof]);
                }
            }

            return ReadOptionalCableDefinitionsThenMassSourceName(reader);
        }

        /// <summary>
        /// Writes nothing when there are no definitions or only the seeded default. Files without
        /// user cables therefore stay free of the block. CableDefinition.Number is only raised,
        /// never lowered. Each definition takes five lines: name, section name, mode line, value
        /// and end.
        /// </summary>
        internal static void WriteCableDefinitionBlock(System.IO.StreamWriter sw)
        {
            int n = StructuralModelStore.Instance.Model.CableDefinitions.Count;
            if (n <= 0) return;
            if (IsOnlySeededDefaultCableDefinition(n)) return;
            if (CableDefinition.Number < n)
                CableDefinition.Number = n;

            sw.WriteLine(CableDefinitionFileTag);
            sw.WriteLine(n);
            for (int i = 1; i <= n; i++)
            {
                var def = CableDefinitionStoreAccess.Ensure(i);
                sw.WriteLine(OneLine(string.IsNullOrEmpty(def.Name) ? "Cable" + i : def.Name));
                sw.WriteLine(OneLine(def.SectionName ?? ""));
                sw.WriteLine(CableModeLine(def));
                sw.WriteLine(Inv(def.Value));
                sw.WriteLine(def.End);
            }
        }

        /// <summary>True when the store holds exactly one all-default cable definition and no cables exist.</summary>
        private static bool IsOnlySeededDefaultCableDefinition(int storeCount)
        {
            if (storeCount != 1) return false;
            // Any exception from CableStore.Any counts as "not the seeded default", so the block
            // is written.
            try { if (CableStore.Any()) return false; } catch { return false; }
            StructuralCableDefinition def;
            if (!CableDefinitionStoreAccess.TryGet(1, out def) || def == null) return false;
            return (string.IsNullOrEmpty(def.Name) || def.Name == "Cable1")
                   && string.IsNullOrEmpty(def.SectionName)
                   && def.Mode == 'L'
                   && def.Value == 0 && def.End == 0
                   && def.BreakingStrength == 0 && def.SafetyFactor == 2;
        }

        /// <summary>
        /// The breaking strength and safety factor are appended only when they differ from 0 and 2.
        /// For example, mode 'T' with 0 and 2 gives "T", while 500 and 2.5 gives "T;B=500;F=2.5".
        /// </summary>
        private static string CableModeLine(StructuralCableDefinition def)
        {
            if (def.BreakingStrength == 0 && def.SafetyFactor == 2) return def.Mode.ToString();
            return def.Mode + ";B=" + Inv(def.BreakingStrength) + ";F=" + Inv(def.SafetyFactor);
        }

        /// <summary>
        /// The first character is the mode, and the rest is split on ';'. For "T;B=500;F=2.5" the
        /// tokens are "", "B=500" and "F=2.5"; the empty token has no '=' and is skipped. NaN,
        /// infinity, negative B, non-positive F and unknown keys are ignored, leaving the defaults
        /// 0 and 2. An empty line gives mode 'L'.
        /// </summary>
        private static void ParseCableModeLine(string modeLine, StructuralCableDefinition def)
        {
            def.Mode = string.IsNullOrEmpty(modeLine) ? 'L' : modeLine[0];
            def.BreakingStrength = 0;
            def.SafetyFactor = 2;
            if (string.IsNullOrEmpty(modeLine) || modeLine.Length < 2) return;
            foreach (string tok in modeLine.Substring(1).Split(';'))
            {
                int eq = tok.IndexOf('=');
                if (eq <= 0) continue;
                if (!TryParseFileDouble(tok.Substring(eq + 1), out double v) || double.IsNaN(v) || double.IsInfinity(v)) continue;
                string key = tok.Substring(0, eq);
                if (key == "B" && v >= 0) def.BreakingStrength = v;
                else if (key == "F" && v > 0) def.SafetyFactor = v;
            }
        }

        /// <summary>
        /// Same layout as the cable writer. A non-cable head or a bad count line is returned as the
        /// next field. A zero count returns the line after it.
        /// </summary>
        private static string ReadOptionalCableDefinitionsThenMassSourceName(PushbackLineReader reader)
        {
            string head = Convert.ToString(reader.ReadLine());
            if (!string.Equals(head, CableDefinitionFileTag, StringComparison.Ordinal))
            {
                return head;
            }

            string line = reader.ReadLine();
            if (!int.TryParse(line?.Trim(), out int n) || n < 0)
            {
                return line;
            }
            if (n == 0) return Convert.ToString(reader.ReadLine());

            // Store slots beyond n are trimmed before slots 1..n are filled.
            CableDefinitionStoreAccess.TrimTo(n);
            for (int i = 1; i <= n; i++)
            {
                var def = CableDefinitionStoreAccess.Ensure(i);
                def.Name = Convert.ToString(reader.ReadLine());
                def.SectionName = Convert.ToString(reader.ReadLine()) ?? "";
                string modeLine = Convert.ToString(reader.ReadLine());
                ParseCableModeLine(modeLine, def);
                def.Value = ReadRequiredDouble(reader, "cable def value " + i);
                def.End = ReadRequiredInt(reader, "cable def end " + i);
            }

            // The draw selection is checked against Number after loading. If it falls outside
            // 1..Number, it falls back to the first definition, or to 0 when there are none.
            if (CableDefinition.SelectedToDraw < 1 || CableDefinition.SelectedToDraw > CableDefinition.Number)
                CableDefinition.SelectedToDraw = CableDefinition.Number > 0 ? 1 : 0;

            return Convert.ToString(reader.ReadLine());
        }

        /// <summary>Optional tail after every other block. Missing sections = older .ams.</summary>
        internal static void TryReadOptionalTailBlocks(System.IO.StreamReader sw)
        {
            LinkElementStoreAccess.Clear();
            ElementTagStore.Clear();
            Myglobals.CheckerboardLive = 0;
            SurveyPointStore.Clear();
            AddInDataStore.Clear();
            PlanUnderlayStore.ClearImagesKeepCache();
            if (sw == null || sw.EndOfStream) return;

            var reader = new PushbackLineReader(sw);
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null) return;
                if (string.Equals(line, LinkElementFileTag, StringComparison.Ordinal))
                {
                    TryReadLinkElementBody(reader);
                    continue;
                }
                if (string.Equals(line, "ELEMTAGS_V1", StringComparison.Ordinal))
                {
                    TryReadElementTagBody(reader);
                    continue;
                }
                if (string.Equals(line, CableDefinitionFileTag, StringComparison.Ordinal))
                {
                    TryReadCableDefinitionBody(reader);
                    continue;
                }
                if (string.Equals(line, "PILEFND_V1", StringComparison.Ordinal))
                {
                    // A failure in the pile-foundation or plan-underlay body resets only that
                    // store. The loop then continues from wherever the reader stopped. The
                    // survey-point and add-in bodies are not wrapped, so their exceptions leave
                    // this method.
                    try { PileFoundationFile.ReadBody(reader.ReadLine); }
                    catch { PileFoundationStoreAccess.ReplaceAll(null); }
                    continue;
                }
                if (string.Equals(line, "AMS_CHECKERBOARD_LIVE_V1", StringComparison.Ordinal))
                {
                    // The checkerboard option is a single line.
                    CheckerboardLiveLoad.ReadOptionValue(reader.ReadLine());
                    continue;
                }
                if (string.Equals(line, "PLANBG_V1", StringComparison.Ordinal))
                {
                    try { PlanUnderlayStore.ReadBody(reader.ReadLine); }
                    catch { PlanUnderlayStore.ClearImagesKeepCache(); }
                    continue;
                }
                if (string.Equals(line, "SURVEYPT_V1", StringComparison.Ordinal))
                {
                    SurveyPointStore.ReadBody(reader.ReadLine);
                    continue;
                }
                if (string.Equals(line, "ADDINDATA_V1", StringComparison.Ordinal))
                {
                    AddInDataStore.ReadBody(reader.ReadLine);
                    continue;
                }
                reader.Unread(line);
                break;
            }
        }

        /// <summary>
        /// The count must be between 0 and 1,000,000. Each element takes five lines: property
        /// index, joint I, joint J, axis angle and visibility. Non-integers read as 0, and a bad,
        /// NaN or infinite angle reads as 0. An element with equal joints is skipped only after all
        /// its lines are consumed, so alignment holds. A property index below 1 becomes 1. Any
        /// exception empties the whole store.
        /// </summary>
        private static void TryReadLinkElementBody(PushbackLineReader reader)
        {
            try
            {
                if (!int.TryParse((reader.ReadLine() ?? "").Trim(), out int cnt) || cnt < 0 || cnt > 1000000)
                    return;

                for (int i = 1; i <= cnt; i++)
                {
                    int pidx = ReadElementInt(reader);
                    int jI = ReadElementInt(reader);
                    int jJ = ReadElementInt(reader);
                    string angLine = reader.ReadLine();
                    if (!TryParseFileDouble(angLine, out double ang) || double.IsNaN(ang) || double.IsInfinity(ang))
                        ang = 0d;
                    int vis = ReadElementInt(reader);

                    if (jI == jJ) continue;
                    var el = LinkElementStoreAccess.Add(pidx < 1 ? 1 : pidx, jI, jJ, ang);
                    el.Visible = vis;
                    el.Selected = 0;
                }
            }
            catch { LinkElementStoreAccess.Clear(); }
        }

        /// <summary>
        /// The count is parsed invariantly and must be between 0 and 10,000,000. Each row has four
        /// tab-separated fields: category (0 to 2), key (at least 1), tag and value. The tag and
        /// value are decoded with UnescapeForFile. For example, "1\t12\tA\tB" sets category 1, key
        /// 12. Rows that fail a check or have an empty tag are skipped, and a null row stops
        /// reading.
        /// </summary>
        private static void TryReadElementTagBody(PushbackLineReader reader)
        {
            try
            {
                if (!int.TryParse((reader.ReadLine() ?? "").Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out int cnt) || cnt < 0 || cnt > 10000000)
                    return;
                for (int i = 0; i < cnt; i++)
                {
                    string row = reader.ReadLine();
                    if (row == null) break;
                    string[] p = row.Split('\t');
                    if (p.Length != 4) continue;
                    if (!int.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int cat) || cat < 0 || cat > 2) continue;
                    if (!int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int key) || key < 1) continue;
                    string tag = ElementTagStore.UnescapeForFile(p[2]);
                    if (tag.Length == 0) continue;
                    ElementTagStore.Set(cat, key, tag, ElementTagStore.UnescapeForFile(p[3]));
                }
            }
            catch { ElementTagStore.Clear(); }
        }

        /// <summary>
        /// Reads the same body as the chain's cable reader, but it returns nothing and also clamps
        /// Selected to the draw selection. It is not wrapped in a try, so a ReadRequired exception
        /// propagates to the caller.
        /// </summary>
        private static void TryReadCableDefinitionBody(PushbackLineReader reader)
        {
            string nLine = reader.ReadLine();
            if (!int.TryParse(nLine?.Trim(), out int n) || n < 0) return;
            if (n == 0) return;

            CableDefinitionStoreAccess.TrimTo(n);
            for (int i = 1; i <= n; i++)
            {
                var def = CableDefinitionStoreAccess.Ensure(i);
                def.Name = Convert.ToString(reader.ReadLine());
                def.SectionName = Convert.ToString(reader.ReadLine()) ?? "";
                string modeLine = Convert.ToString(reader.ReadLine());
                ParseCableModeLine(modeLine, def);
                def.Value = ReadRequiredDouble(reader, "cable def value " + i);
                def.End = ReadRequiredInt(reader, "cable def end " + i);
            }
            if (CableDefinition.SelectedToDraw < 1 || CableDefinition.SelectedToDraw > CableDefinition.Number)
                CableDefinition.SelectedToDraw = CableDefinition.Number > 0 ? 1 : 0;
            if (CableDefinition.Selected < 1 || CableDefinition.Selected > CableDefinition.Number)
                CableDefinition.Selected = CableDefinition.SelectedToDraw;
        }

        /// <summary>
        /// CR and LF each become a space, so "a\r\nb" becomes "a  b" with two spaces. Null gives an
        /// empty string.
        /// </summary>
        private static string OneLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// The "R" format with invariant culture writes a '.' decimal and a value that parses back
        /// to the same double.
        /// </summary>
        private static string Inv(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An index beyond the array gives false, and ValueAt below likewise gives 0.
        /// </summary>
        private static bool FlagAt(bool[] values, int index)
        {
            return values != null && index < values.Length && values[index];
        }

        private static double ValueAt(double[] values, int index)
        {
            return values != null && index < values.Length ? values[index] : 0d;
        }

        /// <summary>
        /// Also throws at end of stream, because a null line does not parse. The what label names
        /// the field in the message.
        /// </summary>
        private static int ReadRequiredInt(PushbackLineReader reader, string what)
        {
            string s = reader.ReadLine();
            if (!int.TryParse(s?.Trim(), out int v))
                throw new System.IO.InvalidDataException("LINKPROP_V1: expected an integer for " + what + ".");
            return v;
        }

        private static double ReadRequiredDouble(PushbackLineReader reader, string what)
        {
            string s = reader.ReadLine();
            if (!TryParseFileDouble(s, out double v))
                throw new System.IO.InvalidDataException("LINKPROP_V1: expected a number for " + what + ".");
            return v;
        }

        /// <summary>
        /// When element tags exist, the tag and count are written even with zero elements. The tags
        /// themselves are not written here. Each element takes five lines in the order
        /// TryReadLinkElementBody reads them, and the elements are indexed from 1 to Count.
        /// </summary>
        internal static void WriteLinkElementBlock(System.IO.StreamWriter sw)
        {
            if (sw == null) return;
            int n = StructuralModelStore.Instance.Model.LinkElements.Count;
            if (n <= 0 && !ElementTagStore.HasAny)
                return;

            sw.WriteLine(LinkElementFileTag);
            sw.WriteLine(n);
            for (int i = 1; i <= n; i++)
            {
                var el = StructuralModelStore.Instance.Model.LinkElements[i];
                sw.WriteLine(el.PropertyIndex);
                sw.WriteLine(el.JointI);
                sw.WriteLine(el.JointJ);
                sw.WriteLine(Inv(el.LocalAxisAngle));
                sw.WriteLine(el.Visible);
            }
        }

        /// <summary>
        /// Uses the same element layout and limits as TryReadLinkElementBody, but reads straight
        /// from the stream. The store is cleared before anything is read.
        /// </summary>
        internal static void TryReadLinkElementBlock(System.IO.StreamReader reader)
        {
            LinkElementStoreAccess.Clear();
            if (reader == null || reader.EndOfStream) return;
            string head = reader.ReadLine();
            if (!string.Equals(head, LinkElementFileTag, StringComparison.Ordinal)) return;

            try
            {
                if (!int.TryParse((reader.ReadLine() ?? "").Trim(), out int cnt) || cnt < 0 || cnt > 1000000)
                    return;

                for (int i = 1; i <= cnt; i++)
                {
                    int pidx = ReadElementInt(reader);
                    int jI = ReadElementInt(reader);
                    int jJ = ReadElementInt(reader);
                    string angLine = reader.ReadLine();
                    if (!TryParseFileDouble(angLine, out double ang) || double.IsNaN(ang) || double.IsInfinity(ang))
                        ang = 0d;
                    int vis = ReadElementInt(reader);

                    if (jI == jJ) continue;
                    var el = LinkElementStoreAccess.Add(pidx < 1 ? 1 : pidx, jI, jJ, ang);
                    el.Visible = vis;
                    el.Selected = 0;
                }
            }
            catch
            {
                LinkElementStoreAccess.Clear();
            }
        }

        /// <summary>
        /// Lenient integer read: a null or unparsable line gives 0. The two overloads cover the
        /// plain stream and the pushback reader.
        /// </summary>
        private static int ReadElementInt(System.IO.StreamReader reader)
        {
            if (!int.TryParse((reader.ReadLine() ?? "").Trim(), out int v)) return 0;
            return v;
        }

        private static int ReadElementInt(PushbackLineReader reader)
        {
            if (!int.TryParse((reader.ReadLine() ?? "").Trim(), out int v)) return 0;
            return v;
        }
    }
}
