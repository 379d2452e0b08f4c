/*
 * Buffers drawing entities in memory and writes them out as an ASCII DXF file in the R12 (AC1009)
 * format. Each Add method first validates its numbers and silently drops the entity if any
 * coordinate is NaN or infinite. Otherwise it appends group-code/value line pairs to a shared
 * buffer and bumps EntityCount. Save later wraps that buffer in a HEADER section and an ENTITIES
 * section, and refuses to write when nothing was added. Layer names and text are reduced to ASCII
 * so the file can be written with an ASCII encoding.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO
{
    /// <summary>
    /// Writes AutoCAD ASCII DXF (AC1009 / R12).
    /// </summary>
    public sealed class BeamDxfDocument : IBeamShopDraw
    {
        /// <summary>
        /// Counts entities appended; a polyline with all its vertices counts once, a filled disk
        /// counts once per sector plus its outline circle.
        /// </summary>
        public int EntityCount { get; private set; }
        /// <summary>
        /// When true, non-ASCII text is written as \U+XXXX escapes; when false it becomes '?'.
        /// </summary>
        public bool UnicodeText { get; set; }
        /// <summary>
        /// Holds only the ENTITIES body; Save can be called repeatedly and writes the same content
        /// each time.
        /// </summary>
        private readonly StringBuilder _ents = new StringBuilder();
        /// <summary>
        /// Written as $INSUNITS; the default 6 is the DXF code for metres.
        /// </summary>
        public int InsUnits { get; set; } = 6;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public void SetPart(SheetBeamPart part, int index = 0)
        {
        }

        public void AddLine(string layer, int aciColor, double x1, double y1, double x2, double y2)
        {
            // A rejected line is not written and not counted, so callers get no signal that it was
            // dropped.
            if (IsBad(x1) || IsBad(y1) || IsBad(x2) || IsBad(y2)) return;
            _ents.AppendLine("0");
            _ents.AppendLine("LINE");
            WriteLayerColor(layer, aciColor);
            WriteXYZ(10, 20, 30, x1, y1);
            WriteXYZ(11, 21, 31, x2, y2);
            EntityCount++;
        }

        public void AddCircle(string layer, int aciColor, double x, double y, double radius)
        {
            // Zero, negative or near-zero radii are dropped as well as non-finite values.
            if (radius <= 1e-12 || IsBad(x) || IsBad(y) || IsBad(radius)) return;
            _ents.AppendLine("0");
            _ents.AppendLine("CIRCLE");
            WriteLayerColor(layer, aciColor);
            WriteXYZ(10, 20, 30, x, y);
            _ents.AppendLine("40");
            _ents.AppendLine(F(radius));
            EntityCount++;
        }

        public void AddFilledDisk(string layer, int aciColor, double x, double y, double radius, int sectors = 16)
        {
            if (radius <= 1e-12 || IsBad(x) || IsBad(y) || IsBad(radius)) return;
            // Sector count is clamped to 12..32; with the default 16 each wedge spans 22.5
            // degrees, giving 16 solids plus 1 circle.
            if (sectors < 12) sectors = 12;
            if (sectors > 32) sectors = 32;
            for (int i = 0; i < sectors; i++)
            {
                double a0 = 2 * Math.PI * i / sectors;
                double a1 = 2 * Math.PI * (i + 1) / sectors;
                // Each wedge is a SOLID whose fourth corner repeats the third, which DXF draws as
                // a triangle from the centre to two rim points.
                AddSolid(layer, aciColor,
                    x, y,
                    x + radius * Math.Cos(a0), y + radius * Math.Sin(a0),
                    x + radius * Math.Cos(a1), y + radius * Math.Sin(a1),
                    x + radius * Math.Cos(a1), y + radius * Math.Sin(a1));
            }
            // The circle outlines the disk so the faceted edge of the triangles is covered by a
            // true arc.
            AddCircle(layer, aciColor, x, y, radius);
        }

        public void AddSolid(string layer, int aciColor, double x1, double y1, double x2, double y2,
            double x3, double y3, double x4, double y4)
        {
            if (IsBad(x1) || IsBad(y1) || IsBad(x2) || IsBad(y2) || IsBad(x3) || IsBad(y3) || IsBad(x4) || IsBad(y4)) return;
            _ents.AppendLine("0");
            _ents.AppendLine("SOLID");
            WriteLayerColor(layer, aciColor);
            WriteXYZ(10, 20, 30, x1, y1);
            WriteXYZ(11, 21, 31, x2, y2);
            WriteXYZ(12, 22, 32, x3, y3);
            WriteXYZ(13, 23, 33, x4, y4);
            EntityCount++;
        }

        public void AddText(string layer, int aciColor, string text, double x, double y, double height)
        {
            AddText(layer, aciColor, text, x, y, height, 0);
        }

        public void AddText(string layer, int aciColor, string text, double x, double y, double height,
            double rotationDeg)
        {
            AddText(layer, aciColor, text, x, y, height, rotationDeg, 0, 0);
        }

        public void AddText(string layer, int aciColor, string text, double x, double y, double height,
            double rotationDeg, int horizJustify, int vertJustify)
        {
            // Null or empty text, a non-positive height or a non-finite position drops the text
            // entity entirely.
            if (string.IsNullOrEmpty(text) || height <= 1e-12 || IsBad(x) || IsBad(y) || IsBad(height)) return;
            if (horizJustify < 0) horizJustify = 0;
            if (horizJustify > 2) horizJustify = 2;
            if (vertJustify < 0) vertJustify = 0;
            if (vertJustify > 3) vertJustify = 3;
            // Horizontal justification is clamped to 0..2 and vertical to 0..3; any non-zero value
            // needs the extra alignment point.
            bool aligned = horizJustify != 0 || vertJustify != 0;
            _ents.AppendLine("0");
            _ents.AppendLine("TEXT");
            WriteLayerColor(layer, aciColor);
            WriteXYZ(10, 20, 30, x, y);
            _ents.AppendLine("40");
            _ents.AppendLine(F(height));
            // Rotation under 1e-6 degrees is omitted, so default text carries no group 50.
            if (Math.Abs(rotationDeg) > 1e-6)
            {
                _ents.AppendLine("50");
                _ents.AppendLine(F(rotationDeg));
            }
            _ents.AppendLine("1");
            _ents.AppendLine(SanitizeText(text, UnicodeText));
            if (aligned)
            {
                _ents.AppendLine("72");
                _ents.AppendLine(horizJustify.ToString());
                // For justified text the alignment point is set equal to the insertion point, so
                // x,y is where the justified anchor lands.
                WriteXYZ(11, 21, 31, x, y);
                _ents.AppendLine("73");
                _ents.AppendLine(vertJustify.ToString());
            }
            EntityCount++;
        }

        public void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed)
        {
            AddLwPolyline(layer, aciColor, xyFlat, closed, null);
        }

        public void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed, double[] bulges)
        {
            // Fewer than two vertices (under four numbers) is ignored; an odd trailing number is
            // dropped by the integer halving below.
            if (xyFlat == null || xyFlat.Length < 4) return;
            int n = xyFlat.Length / 2;
            for (int i = 0; i < n; i++)
            {
                // One non-finite coordinate rejects the whole polyline before anything is written,
                // so no half-written POLYLINE is left in the buffer.
                if (IsBad(xyFlat[i * 2]) || IsBad(xyFlat[i * 2 + 1])) return;
            }
            string safeLayer = SanitizeLayer(layer);
            _ents.AppendLine("0");
            _ents.AppendLine("POLYLINE");
            _ents.AppendLine("8");
            _ents.AppendLine(safeLayer);
            if (aciColor > 0)
            {
                _ents.AppendLine("62");
                _ents.AppendLine(aciColor.ToString(Inv));
            }
            // Writes a classic POLYLINE followed by VERTEX records and a SEQEND; group 66 = 1 says
            // vertices follow, and flag 70 = 1 closes it.
            _ents.AppendLine("66");
            _ents.AppendLine("1");
            _ents.AppendLine("70");
            _ents.AppendLine(closed ? "1" : "0");
            for (int i = 0; i < n; i++)
            {
                double vx = xyFlat[i * 2];
                double vy = xyFlat[i * 2 + 1];
                _ents.AppendLine("0");
                _ents.AppendLine("VERTEX");
                _ents.AppendLine("8");
                _ents.AppendLine(safeLayer);
                WriteXYZ(10, 20, 30, vx, vy);
                // Bulge i applies to the segment leaving vertex i; a missing or near-zero entry
                // means a straight segment, so a short bulges array is allowed.
                if (bulges != null && i < bulges.Length && Math.Abs(bulges[i]) > 1e-12)
                {
                    _ents.AppendLine("42");
                    _ents.AppendLine(F(bulges[i]));
                }
            }
            _ents.AppendLine("0");
            _ents.AppendLine("SEQEND");
            _ents.AppendLine("8");
            _ents.AppendLine(safeLayer);
            EntityCount++;
        }

        /// <summary>
        /// The target directory is created before the empty check, so saving an empty document can
        /// still leave a new folder behind.
        /// </summary>
        public void Save(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("path");
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            if (EntityCount < 1) throw new InvalidOperationException("DXF has no entities to save.");
            using (var w = new StreamWriter(path, false, Encoding.ASCII))
            {
                w.WriteLine("0");
                w.WriteLine("SECTION");
                w.WriteLine("2");
                w.WriteLine("HEADER");
                w.WriteLine("9");
                w.WriteLine("$ACADVER");
                w.WriteLine("1");
                w.WriteLine("AC1009");
                w.WriteLine("9");
                w.WriteLine("$INSUNITS");
                w.WriteLine("70");
                w.WriteLine(InsUnits.ToString(Inv));
                w.WriteLine("0");
                w.WriteLine("ENDSEC");
                w.WriteLine("0");
                w.WriteLine("SECTION");
                w.WriteLine("2");
                w.WriteLine("ENTITIES");
                // The buffered entities go between the ENTITIES header and ENDSEC exactly as
                // appended; the file is overwritten, not appended to.
                w.Write(_ents.ToString());
                w.WriteLine("0");
                w.WriteLine("ENDSEC");
                w.WriteLine("0");
                w.WriteLine("EOF");
            }
        }

        private void WriteLayerColor(string layer, int aciColor)
        {
            _ents.AppendLine("8");
            _ents.AppendLine(SanitizeLayer(layer));
            if (aciColor > 0)
            {
                _ents.AppendLine("62");
                _ents.AppendLine(aciColor.ToString(Inv));
            }
        }

        /// <summary>
        /// Writes X and Y under the given codes and always a Z of 0, so every entity lies in the XY
        /// plane.
        /// </summary>
        private void WriteXYZ(int gx, int gy, int gz, double x, double y)
        {
            _ents.AppendLine(gx.ToString(Inv));
            _ents.AppendLine(F(x));
            _ents.AppendLine(gy.ToString(Inv));
            _ents.AppendLine(F(y));
            _ents.AppendLine(gz.ToString(Inv));
            _ents.AppendLine("0.0");
        }

        private static bool IsBad(double v)
        {
            return double.IsNaN(v) || double.IsInfinity(v);
        }

        private static string F(double v)
        {
            // Up to six decimals with invariant '.' separators and no trailing zeros, e.g.
            // 12.3456789 gives "12.345679" and 5.0 gives "5".
            return v.ToString("0.######", Inv);
        }

        /// <summary>
        /// Keeps ASCII letters, digits, '_' and '-', turns spaces into '_' and drops all else; e.g.
        /// "Main Bars/T" becomes "Main_BarsT", and an empty result falls back to layer "0".
        /// </summary>
        private static string SanitizeLayer(string layer)
        {
            if (string.IsNullOrEmpty(layer)) return "0";
            var sb = new StringBuilder(layer.Length);
            for (int i = 0; i < layer.Length; i++)
            {
                char c = layer[i];
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_' || c == '-')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('_');
            }
            return sb.Length > 0 ? sb.ToString() : "0";
        }

        /// <summary>
        /// Only reached with non-empty text, since AddText returns early on null or empty.
        /// </summary>
        private static string SanitizeText(string text, bool unicode)
        {
            var sb = new StringBuilder(text.Length * 2);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Line breaks and '^' become spaces so the value stays on its single DXF line.
                if (c == '\r' || c == '\n' || c == '^')
                {
                    sb.Append(' ');
                    continue;
                }
                // Printable ASCII passes through; in Unicode mode a backslash is doubled so it is
                // not taken as the start of an escape.
                if (c >= ' ' && c <= '~')
                {
                    if (c == '\\' && unicode) sb.Append('\\');
                    sb.Append(c);
                    continue;
                }
                // Without Unicode every other character, including tabs and accented letters,
                // becomes '?'; e.g. 'é' gives "?" here but "\U+00E9" below.
                if (!unicode)
                {
                    sb.Append('?');
                    continue;
                }
                // A surrogate pair is consumed as one character; its code point is above 0xFFFF,
                // so it is written as a single '?'.
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    int code = char.ConvertToUtf32(c, text[i + 1]);
                    i++;
                    if (code <= 0xFFFF)
                        sb.Append("\\U+").Append(code.ToString("X4", Inv));
                    else
                        sb.Append('?');
                    continue;
                }
                // Lone surrogates are dropped; other non-ASCII characters become four-hex-digit
                // escapes, keeping the output pure ASCII for the ASCII writer.
                if (!char.IsSurrogate(c))
                    sb.Append("\\U+").Append(((int)c).ToString("X4", Inv));
            }
            return sb.ToString();
        }

        /// <summary>AutoCAD Color Index helpers.</summary>
        public static int ColorWhite { get { return 7; } }
        public static int ColorYellow { get { return 2; } }
        public static int ColorGreen { get { return 3; } }
        public static int ColorCyan { get { return 4; } }
        public static int ColorMagenta { get { return 6; } }
        public static int ColorRed { get { return 1; } }

        /// <summary>
        /// Kind 2 maps to green (3), kind 3 to cyan (4), and any other kind to magenta (6).
        /// </summary>
        public static int ColorForLongBarKind(int kind)
        {
            switch (kind)
            {
                case 2: return ColorGreen;
                case 3: return ColorCyan;
                default: return ColorMagenta;
            }
        }
    }
}
