using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO
{
    /// <summary>
    /// Reader of ASCII DXF files. It reads the file as group-code/value pairs, builds the entity
    /// tree (sections, tables, blocks, entities) and lets the caller walk the ENTITIES section,
    /// with inserts walking their blocks. Every entity reads its own codes through ReadProperty
    /// while FCode/FValue hold the current pair.
    /// </summary>
    public class CADImage
    {
        /// <summary>Group code of the current pair.</summary>
        public int FCode;
        /// <summary>Value of the current pair, trimmed.</summary>
        public string FValue;
        /// <summary>DXF numbers always use a point as decimal separator.</summary>
        public NumberFormatInfo N = NumberFormatInfo.InvariantInfo;
        /// <summary>Walk state of the insert currently being walked (Insert is null at top level).</summary>
        public CADIterate FParams;
        public DXFSection FBlocks;
        public DXFSection FEntities;
        /// <summary>The LAYER table, once read.</summary>
        public DXFTable layers;
        /// <summary>Root holding the sections of the file.</summary>
        public DXFGroup Main = new DXFGroup();

        private TextReader reader;
        private readonly List<DXFLayer> extraLayers = new List<DXFLayer>();
        private static Color[] palette;

        public CADImage()
        {
            DXFEntity.Converter = this;
        }

        /// <summary>
        /// Value of the current pair as a number, e.g. "  12.5" gives 12.5.
        /// </summary>
        public float FloatValue()
        {
            return Convert.ToSingle(FValue, N);
        }

        public void LoadFromFile(string FileName)
        {
            using (StreamReader r = new StreamReader(FileName, Encoding.Default))
            {
                LoadFromStream(r);
            }
        }

        /// <summary>
        /// Reads the whole file. Pairs outside any entity are skipped; reading stops at EOF.
        /// </summary>
        public void LoadFromStream(TextReader Reader)
        {
            DXFEntity.Converter = this;
            reader = Reader;
            Main = new DXFGroup();
            FBlocks = null;
            FEntities = null;
            layers = null;
            extraLayers.Clear();
            FParams = new CADIterate();
            bool more = Next();
            while (more)
            {
                if (FCode == 0 && FValue == "EOF") break;
                if (FCode == 0) more = ReadEntity(Main);
                else more = Next();
            }
            reader = null;
        }

        /// <summary>
        /// Walks the ENTITIES section: Proc gets every entity, and every entity of the block an
        /// insert places (with FParams set to that insert meanwhile).
        /// </summary>
        public void Iterate(CADEntityProc Proc)
        {
            if (FEntities == null) return;
            DXFEntity.Converter = this;
            CADIterate p = new CADIterate();
            p.matrix = new DXFMatrix();
            p.Scale = new SFPoint(1, 1, 1);
            p.Insert = null;
            FParams = p;
            FEntities.Iterate(Proc, p);
        }

        /// <summary>
        /// Adds the entities of the file to the model (each entity kind decides what it adds).
        /// </summary>
        public void InsertValues()
        {
            Iterate(InsertEntity);
        }

        private static void InsertEntity(DXFEntity E)
        {
            E.InsertValues();
        }

        /// <summary>
        /// Block of that name from the BLOCKS section (names compare case-insensitively), or null.
        /// </summary>
        public DXFBlock FindBlock(string Name)
        {
            if (FBlocks == null || Name == null) return null;
            foreach (object o in FBlocks.Entities)
            {
                DXFBlock b = o as DXFBlock;
                if (b != null && string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase)) return b;
            }
            return null;
        }

        /// <summary>
        /// Layer of that name from the LAYER table. A name the table lacks gets a new layer with
        /// default colour and flags, kept for later look-ups (it is not added to the model).
        /// </summary>
        public DXFLayer LayerByName(string Name)
        {
            if (Name == null) Name = "";
            if (layers != null)
            {
                foreach (object o in layers.Entities)
                {
                    DXFLayer l = o as DXFLayer;
                    if (l != null && string.Equals(l.name, Name, StringComparison.OrdinalIgnoreCase)) return l;
                }
            }
            foreach (DXFLayer l in extraLayers)
            {
                if (string.Equals(l.name, Name, StringComparison.OrdinalIgnoreCase)) return l;
            }
            DXFLayer layer = new DXFLayer();
            layer.name = Name;
            extraLayers.Add(layer);
            return layer;
        }

        /// <summary>
        /// Colour of an AutoCAD colour index: 0 is ByBlock, 256 ByLayer, 1..255 the standard
        /// palette given as the nearest named colour (the model stores colours by name). A negative
        /// index (layer switched off) uses its absolute value; 7 is drawn black.
        /// </summary>
        public static Color IntToColor(int Index)
        {
            if (Index < 0) Index = -Index;
            if (Index == 0) return DXFConst.clByBlock;
            if (Index == 256) return DXFConst.clByLayer;
            if (Index > 256) return DXFConst.clNone;
            if (palette == null) palette = BuildPalette();
            return palette[Index];
        }

        /// <summary>
        /// Reads the next pair into FCode/FValue; false at the end of the file.
        /// </summary>
        private bool Next()
        {
            string codeLine = reader.ReadLine();
            while (codeLine != null && codeLine.Trim().Length == 0) codeLine = reader.ReadLine();
            if (codeLine == null) return false;
            string valueLine = reader.ReadLine();
            if (valueLine == null) return false;
            int code;
            if (!int.TryParse(codeLine.Trim(), NumberStyles.Integer, N, out code))
                throw new FormatException("Invalid DXF group code: " + codeLine.Trim());
            FCode = code;
            FValue = valueLine.Trim();
            return true;
        }

        /// <summary>
        /// Reads the entity whose (0, name) pair is current, its pairs and, for a group, its
        /// children up to the end marker; then adds it to Parent. Returns false at end of file.
        /// </summary>
        private bool ReadEntity(DXFEntity Parent)
        {
            string kind = FValue;
            DXFEntity E = CreateEntity(kind);
            bool more = Next();
            while (more && FCode != 0)
            {
                E.ReadProperty();
                more = Next();
            }
            if (E.Complex)
            {
                string endName = EndMarker(kind);
                while (more && !(FCode == 0 && (FValue == endName || FValue == "EOF")))
                {
                    if (FCode == 0) more = ReadEntity(E);
                    else more = Next();
                }
                if (more && FValue == endName)
                {
                    // The pairs of the end marker itself (handle, layer) are skipped.
                    more = Next();
                    while (more && FCode != 0) more = Next();
                }
            }
            E.Loaded();
            Parent.AddEntity(E);
            return more;
        }

        private static DXFEntity CreateEntity(string Kind)
        {
            switch (Kind)
            {
                case "SECTION": return new DXFSection();
                case "TABLE": return new DXFTable();
                case "BLOCK": return new DXFBlock();
                case "LAYER": return new DXFLayer();
                case "LINE": return new DXFLine();
                case "ARC": return new DXFArc();
                case "CIRCLE": return new DXFCircle();
                case "ELLIPSE": return new DXFEllipse();
                case "INSERT": return new DXFInsert();
                case "VERTEX": return new DXFCustomVertex();
                default: return new Nothing();
            }
        }

        private static string EndMarker(string Kind)
        {
            switch (Kind)
            {
                case "SECTION": return "ENDSEC";
                case "TABLE": return "ENDTAB";
                case "BLOCK": return "ENDBLK";
                default: return "SEQEND";
            }
        }

        /// <summary>
        /// The 255 palette colours: 1..9 fixed, 10..249 hue steps of 15 degrees at five
        /// brightnesses, each full and half saturated, 250..255 greys.
        /// </summary>
        private static Color[] BuildPalette()
        {
            Color[] result = new Color[256];
            int[][] fixedColors =
            {
                new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 },
                new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 0, 0, 0 },
                new[] { 128, 128, 128 }, new[] { 192, 192, 192 }
            };
            int[] levels = { 255, 165, 127, 76, 38 };
            int[] greys = { 51, 80, 105, 130, 190, 255 };
            for (int i = 1; i <= 255; i++)
            {
                int r, g, b;
                if (i <= 9)
                {
                    r = fixedColors[i][0]; g = fixedColors[i][1]; b = fixedColors[i][2];
                }
                else if (i >= 250)
                {
                    r = g = b = greys[i - 250];
                }
                else
                {
                    double hue = (i / 10 - 1) * 15.0;
                    double max = levels[(i % 10) / 2];
                    double min = (i % 2 == 1) ? max / 2.0 : 0.0;
                    HueToRgb(hue, max, min, out r, out g, out b);
                }
                result[i] = NearestNamedColor(r, g, b);
            }
            return result;
        }

        private static void HueToRgb(double hue, double max, double min, out int r, out int g, out int b)
        {
            double h = hue / 60.0;
            int sector = (int)Math.Floor(h) % 6;
            double f = h - Math.Floor(h);
            double rise = min + (max - min) * f;
            double fall = max - (max - min) * f;
            double rr, gg, bb;
            switch (sector)
            {
                case 0: rr = max; gg = rise; bb = min; break;
                case 1: rr = fall; gg = max; bb = min; break;
                case 2: rr = min; gg = max; bb = rise; break;
                case 3: rr = min; gg = fall; bb = max; break;
                case 4: rr = rise; gg = min; bb = max; break;
                default: rr = max; gg = min; bb = fall; break;
            }
            r = (int)Math.Round(rr);
            g = (int)Math.Round(gg);
            b = (int)Math.Round(bb);
        }

        private static Color NearestNamedColor(int r, int g, int b)
        {
            Color best = Color.Black;
            int bestDist = int.MaxValue;
            foreach (KnownColor k in Enum.GetValues(typeof(KnownColor)))
            {
                Color c = Color.FromKnownColor(k);
                if (c.IsSystemColor || c.A != 255) continue;
                int dr = c.R - r, dg = c.G - g, db = c.B - b;
                int d = dr * dr + dg * dg + db * db;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = c;
                }
            }
            return best;
        }
    }
}
