/*
 * Saves and loads the pile foundations as plain text, one value per line, written in invariant
 * culture. Write emits the tag, the count, then 29 lines per foundation. ReadBody starts at the
 * count line, so the caller must already have consumed the tag. ReadOne reads the same fields in
 * the same order as WriteOne, so a field added to one must be added to the other at the same
 * place. A successful read replaces the whole store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    // Tagged line format: a format tag, the count, then every foundation as an ordered run of
    // lines. Unreadable numbers read as zero and fall back to defaults where one is needed.
    public static class PileFoundationFile
    {
        public const string FileTag = "PILEFND_V1";

        public static void Write(StreamWriter sw)
        {
            if (sw == null) return;
            IndexedEntityCollection<StructuralPileFoundation> items = StructuralModelStore.Instance.Model.PileFoundations;
            sw.WriteLine(FileTag);
            sw.WriteLine(items.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 1; i <= items.Count; i++) WriteOne(sw, items[i]);
        }

        /// <summary>
        /// An unparsable count, or one outside 0..1,000,000, returns without touching the store. A
        /// null line reads as empty, so its fields become zero.
        /// </summary>
        public static void ReadBody(Func<string> readLine)
        {
            if (readLine == null) return;
            int count;
            if (!int.TryParse((readLine() ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out count)) return;
            if (count < 0 || count > 1000000) return;
            List<StructuralPileFoundation> items = new List<StructuralPileFoundation>(count);
            for (int i = 0; i < count; i++) items.Add(ReadOne(readLine));
            PileFoundationStoreAccess.ReplaceAll(items);
        }

        static void WriteOne(StreamWriter sw, StructuralPileFoundation item)
        {
            // A null entry is written as a default foundation so each entry still takes exactly 29
            // lines.
            if (item == null) item = new StructuralPileFoundation();
            // Line breaks in the name become spaces, or the name would shift every later field.
            sw.WriteLine(OneLine(item.Name));
            sw.WriteLine(item.Layout.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(item.PileShape.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(Inv(item.PileSize));
            sw.WriteLine(Inv(item.PileLength));
            sw.WriteLine(Inv(item.CapLength));
            sw.WriteLine(Inv(item.CapWidth));
            sw.WriteLine(Inv(item.CapThickness));
            sw.WriteLine(item.CapMaterialIndex.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(Inv(item.EdgeDistance));
            sw.WriteLine(item.Nx.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(item.Ny.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(Inv(item.Sx));
            sw.WriteLine(Inv(item.Sy));
            sw.WriteLine(Inv(item.AngleDeg));
            sw.WriteLine(item.JointIndex.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(item.ShellIndex.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(item.FootingSectionIndex.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(Inv(item.OriginX));
            sw.WriteLine(Inv(item.OriginY));
            sw.WriteLine(Inv(item.OriginZ));
            sw.WriteLine(Inv(item.Qp));
            sw.WriteLine(Inv(item.Fs));
            sw.WriteLine(Inv(item.FrictionLength));
            sw.WriteLine(Inv(item.SteelRatio));
            sw.WriteLine(Inv(item.Fy));
            sw.WriteLine(Inv(item.Fc));
            sw.WriteLine(Inv(item.Cover));
            sw.WriteLine(Inv(item.BarDiameterMm));
        }

        static StructuralPileFoundation ReadOne(Func<string> readLine)
        {
            StructuralPileFoundation item = new StructuralPileFoundation();
            item.Name = readLine() ?? "";
            item.Layout = Int(readLine());
            item.PileShape = Int(readLine());
            item.PileSize = D(readLine()); item.PileLength = D(readLine());
            item.CapLength = D(readLine()); item.CapWidth = D(readLine()); item.CapThickness = D(readLine());
            item.CapMaterialIndex = Int(readLine());
            item.EdgeDistance = D(readLine());
            item.Nx = Int(readLine()); item.Ny = Int(readLine());
            item.Sx = D(readLine()); item.Sy = D(readLine()); item.AngleDeg = D(readLine());
            item.JointIndex = Int(readLine()); item.ShellIndex = Int(readLine()); item.FootingSectionIndex = Int(readLine());
            item.OriginX = D(readLine()); item.OriginY = D(readLine()); item.OriginZ = D(readLine());
            item.Qp = D(readLine()); item.Fs = D(readLine()); item.FrictionLength = D(readLine());
            item.SteelRatio = D(readLine()); item.Fy = D(readLine()); item.Fc = D(readLine());
            item.Cover = D(readLine()); item.BarDiameterMm = D(readLine());
            // Only these four fields get defaults (0.6 m, 1.0 m, 0.5 %, 16 mm). Any other zero
            // stays zero.
            if (item.PileSize <= 0) item.PileSize = 0.6;
            if (item.PileLength <= 0) item.PileLength = 1.0;
            if (item.SteelRatio <= 0) item.SteelRatio = 0.005;
            if (item.BarDiameterMm <= 0) item.BarDiameterMm = 16;
            return item;
        }

        static string OneLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return text.Replace("\r", " ").Replace("\n", " ");
        }
        static string Inv(double value)
        {
            // Round-trip format, so a value reads back to the same double.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
        static int Int(string raw)
        {
            int v;
            return int.TryParse((raw ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }
        static double D(string raw)
        {
            double v;
            string t = (raw ?? "").Trim();
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
            // The second try accepts a line like "0,6" under a comma-decimal culture. The
            // invariant parse rejects it because thousands separators are not allowed.
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return v;
            return 0.0;
        }
    }
}
