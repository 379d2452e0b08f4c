/*
 * Models plan sheets in millimetre paper space and keeps them in one shared, static store. It also
 * writes the store to a project file as plain text lines, reads it back, and keeps undo copies.
 * DrawingSheetStore holds the project information and the sheet list, and raises Changed after it
 * adds, removes, resets or loads sheets. DrawingSheetProjectFileIo writes a version marker line
 * and then every field in a fixed order; on reading, the marker selects which fields are present,
 * so writer and reader must change in step. DrawingSheetSnapshot copies sheets with their ids
 * kept, for a capped undo stack, while SheetPoly, SheetCircle and SheetText carry drawing
 * primitives tagged with colour, layer and beam part.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// One plan sheet: title block + paper size + zero or more viewports.
    /// Everything stored here is in mm (print space).
    /// </summary>
    public sealed class DrawingSheet
    {
        /// <summary>
        /// A fresh Guid is made per instance; Clone replaces it, ClonePreserveId keeps it, and
        /// ReadSheet overwrites it only when the stored line parses as a Guid.
        /// </summary>
        public Guid Id = Guid.NewGuid();
        /// <summary>
        /// These defaults apply to any sheet built with a plain constructor; AddDefaultSheet
        /// overrides Number with the next count-based number.
        /// </summary>
        public string Number = "A-101";
        public string Name = "Floor Plan";
        public SheetPaperKind Paper = SheetPaperKind.A1;
        /// <summary>True = wide (long-ish) orientation.</summary>
        public bool Landscape = true;
        /// <summary>Only used when <see cref="Paper"/> is <see cref="SheetPaperKind.Custom"/>.</summary>
        public double CustomWidthMm = 841;
        /// <summary>
        /// GetPaperSizeMm treats custom sizes of 20 mm or less as unset and falls back to 841 ×
        /// 594, before any orientation swap.
        /// </summary>
        public double CustomHeightMm = 594;
        /// <summary>Right-hand width reserved for the title block (mm).</summary>
        public double TitleStripMm = 80;
        /// <summary>
        /// Clone, WriteSheet and ReadSheet walk this list without a null check, so it is expected
        /// to stay non-null.
        /// </summary>
        public List<SheetViewport> Viewports = new List<SheetViewport>();
        /// <summary>Freehand vector drawings (lines, circles, text …) in paper space, mm.</summary>
        public List<SheetGraphic> Graphics = new List<SheetGraphic>();
        /// <summary>"Drawn by" for this sheet.</summary>
        public string DrawnBy = "";
        /// <summary>Sheet date override.</summary>
        public string DateOverride = "";
        /// <summary>e.g. "1:100".</summary>
        public string ScaleOverride = "";
        public string Notes = "";

        /// <summary>
        /// Looks the paper size up in portrait form (width smaller than height), then swaps the two
        /// values so the result matches Landscape. The swap also applies to custom sizes, so a
        /// custom 300 × 500 sheet with Landscape set comes out as 500 × 300.
        /// </summary>
        public void GetPaperSizeMm(out double width, out double height)
        {
            SheetPaperKind k = Paper;
            double w, h;
            switch (k)
            {
                // Each ISO entry is stored as width < height; only the swap below produces
                // landscape.
                case SheetPaperKind.A4: w = 210; h = 297; break;
                case SheetPaperKind.A3: w = 297; h = 420; break;
                case SheetPaperKind.A2: w = 420; h = 594; break;
                case SheetPaperKind.A1: w = 594; h = 841; break;
                case SheetPaperKind.A0: w = 841; h = 1189; break;
                // US/imperial sizes, expressed in mm (1 inch = 25.4 mm).
                case SheetPaperKind.ArchD: w = 609.6; h = 914.4; break;   // 24" × 36"
                case SheetPaperKind.ArchE: w = 914.4; h = 1219.2; break;  // 36" × 48"
                // Covers Custom and also any enum value not listed above, such as an out-of-range
                // number cast from a project file.
                default:
                    w = CustomWidthMm > 20 ? CustomWidthMm : 841;
                    h = CustomHeightMm > 20 ? CustomHeightMm : 594;
                    break;
            }
            // Example: A1 gives 594 × 841; with Landscape true and 594 < 841 the values swap to
            // 841 × 594. If the sizes already match the orientation, neither branch runs.
            if (Landscape && w < h)
            {
                double t = w;
                w = h;
                h = t;
            }
            else if (!Landscape && w > h)
            {
                double t = w;
                w = h;
                h = t;
            }
            width = w;
            height = h;
        }

        /// <summary>Drawing area inside a 10 mm margin, left of the title strip (mm).</summary>
        public void GetDrawingAreaMm(out double x, out double y, out double w, out double h)
        {
            double pw, ph;
            GetPaperSizeMm(out pw, out ph);
            const double margin = 10;
            // A title strip of 20 mm or less is treated as unset and replaced by 80 mm, the same
            // fallback rule used for custom paper sizes.
            double ts = TitleStripMm > 20 ? TitleStripMm : 80;
            x = margin;
            y = margin;
            // Worked example for A1 landscape: 841 − 10 − 80 − 10 = 741 mm wide, and 594 − 20 =
            // 574 mm high. Both results are floored at 20 mm so very small paper never yields a
            // zero or negative area.
            w = Math.Max(20, pw - margin - ts - margin);
            h = Math.Max(20, ph - 2 * margin);
        }

        /// <summary>
        /// Example: Number " A-101 " and Name "Floor Plan" give "A-101  Floor Plan", with two
        /// spaces. A blank Number shows as "—", and a blank Name leaves only the number.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                string n = string.IsNullOrWhiteSpace(Number) ? "—" : Number.Trim();
                string nm = string.IsNullOrWhiteSpace(Name) ? "" : Name.Trim();
                return string.IsNullOrEmpty(nm) ? n : n + "  " + nm;
            }
        }

        /// <summary>
        /// Copies every field but gives the copy a new Id and appends " copy" to its Name, so it
        /// can sit next to the original in the store. DrawingSheetSnapshot.ClonePreserveId is the
        /// variant that keeps both the Id and the Name unchanged.
        /// </summary>
        public DrawingSheet Clone()
        {
            DrawingSheet s = new DrawingSheet
            {
                Id = Guid.NewGuid(),
                Number = Number,
                Name = Name + " copy",
                Paper = Paper,
                Landscape = Landscape,
                CustomWidthMm = CustomWidthMm,
                CustomHeightMm = CustomHeightMm,
                TitleStripMm = TitleStripMm,
                DrawnBy = DrawnBy,
                DateOverride = DateOverride,
                ScaleOverride = ScaleOverride,
                Notes = Notes
            };
            // Each viewport and graphic is copied through its own Clone, so the copy does not
            // share these list objects with the source.
            for (int i = 0; i < Viewports.Count; i++)
                s.Viewports.Add(Viewports[i].Clone());
            if (Graphics != null)
            {
                for (int i = 0; i < Graphics.Count; i++)
                {
                    if (Graphics[i] != null)
                        s.Graphics.Add(Graphics[i].Clone());
                }
            }
            return s;
        }
    }

    /// <summary>Paper size names and common scales.</summary>
    public static class SheetPaperCatalog
    {
        public static string[] Names()
        {
            return new[] { "A4", "A3", "A2", "A1", "A0", "Arch D (24x36)", "Arch E (36x48)" };
        }

        /// <summary>
        /// Casts the index straight to the enum, so the order in Names must line up with the enum
        /// values 0–6. Any index outside 0–6, including one for Custom, falls back to A1.
        /// </summary>
        public static SheetPaperKind FromIndex(int i)
        {
            if (i < 0 || i > 6)
                return SheetPaperKind.A1;
            return (SheetPaperKind)i;
        }

        public static double[] CommonScales()
        {
            return new double[] { 20, 25, 50, 75, 100, 150, 200, 250, 500, 1000 };
        }

        /// <summary>
        /// Formats a scale denominator as a ratio. Example: 100 gives "1:100", 62.5 gives "1:62.5",
        /// and 0 or a negative value is treated as 100.
        /// </summary>
        public static string ScaleText(double denom)
        {
            if (denom <= 0)
                denom = 100;
            // Values within 1e-6 of a whole number are printed as integers, so 99.9999999 prints
            // as "1:100" rather than showing decimals.
            if (Math.Abs(denom - Math.Round(denom)) < 1e-6)
                return "1:" + ((int)Math.Round(denom)).ToString();
            return "1:" + denom.ToString("0.##");
        }
    }

    /// <summary>
    /// Project-wide drawing sheets.
    /// </summary>
    public static class DrawingSheetStore
    {
        /// <summary>
        /// Both fields are readonly, so the Info object and the list object are never replaced;
        /// Reset and TryReadFromProject clear and refill them in place, and existing references to
        /// them stay valid.
        /// </summary>
        public static readonly ProjectInformation Info = new ProjectInformation();
        public static readonly List<DrawingSheet> Sheets = new List<DrawingSheet>();

        /// <summary>
        /// Blanks every project-information field except Revision, which returns to "A". It then
        /// empties the sheet list and the two viewport caches and notifies listeners.
        /// </summary>
        public static void Reset()
        {
            Info.ProjectName = "";
            Info.ProjectNumber = "";
            Info.ClientName = "";
            Info.Address = "";
            Info.CompanyName = "";
            Info.DrawnBy = "";
            Info.CheckedBy = "";
            Info.ApprovedBy = "";
            Info.DateText = "";
            Info.Revision = "A";
            Info.Notes = "";
            Sheets.Clear();
            SheetViewGeomCache.Clear();
            SheetViewportPlanSnap.Clear();
            RaiseChanged();
        }

        /// <summary>
        /// Raises Changed with a null sender because the store is static; any exception a handler
        /// throws is swallowed, so a failing listener cannot abort a load, add or remove.
        /// </summary>
        public static void RaiseChanged()
        {
            try
            {
                if (Changed != null)
                    Changed(null, EventArgs.Empty);
            }
            catch { }
        }

        public static event EventHandler Changed;

        public static DrawingSheet Find(Guid id)
        {
            for (int i = 0; i < Sheets.Count; i++)
            {
                if (Sheets[i].Id == id)
                    return Sheets[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first sheet, creating and registering a default one (which raises Changed)
        /// only when the list is empty.
        /// </summary>
        public static DrawingSheet EnsureAtLeastOne()
        {
            if (Sheets.Count > 0)
                return Sheets[0];
            return AddDefaultSheet();
        }

        /// <summary>
        /// Builds an A1 landscape sheet and passes an English name plus two alternatives to
        /// UiLang.T; the new sheet is appended and listeners are notified before it is returned.
        /// </summary>
        public static DrawingSheet AddDefaultSheet()
        {
            DrawingSheet s = new DrawingSheet
            {
                Number = NextSheetNumber(),
                Name = UiLang.T("Floor Plan", "مسقط طابق", "План этажа"),
                Paper = SheetPaperKind.A1,
                Landscape = true
            };
            Sheets.Add(s);
            RaiseChanged();
            return s;
        }

        /// <summary>
        /// The number comes from the current count alone, not from the numbers already in use.
        /// Example: with two sheets, n = 3 and the result is "A-103"; the "000" format only matters
        /// below 100, which 100 + n never reaches.
        /// </summary>
        public static string NextSheetNumber()
        {
            int n = Sheets.Count + 1;
            return "A-" + (100 + n).ToString("000", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes only the first sheet with a matching Id and raises Changed only when something
        /// was removed; an unknown id returns false with no event.
        /// </summary>
        public static bool Remove(Guid id)
        {
            for (int i = 0; i < Sheets.Count; i++)
            {
                if (Sheets[i].Id != id)
                    continue;
                Sheets.RemoveAt(i);
                RaiseChanged();
                return true;
            }
            return false;
        }
    }

    /// <summary>Stores sheets inside the project file (line-oriented).</summary>
    public static class DrawingSheetProjectFileIo
    {
        /// <summary>
        /// The reader maps each marker to a version from 1 to 12, and the writer always emits the
        /// newest marker together with the full newest field layout.
        /// </summary>
        public const string ProjectMarker = "SHEETS_V12";
        public const string ProjectMarkerV11 = "SHEETS_V11";
        public const string ProjectMarkerV10 = "SHEETS_V10";
        public const string ProjectMarkerV9 = "SHEETS_V9";
        public const string ProjectMarkerV8 = "SHEETS_V8";
        public const string ProjectMarkerV7 = "SHEETS_V7";
        public const string ProjectMarkerV6 = "SHEETS_V6";
        public const string ProjectMarkerV5 = "SHEETS_V5";
        public const string ProjectMarkerV4 = "SHEETS_V4";
        public const string ProjectMarkerV3 = "SHEETS_V3";
        public const string ProjectMarkerV2 = "SHEETS_V2";
        public const string ProjectMarkerV1 = "SHEETS_V1";

        /// <summary>
        /// Layout: the marker, 11 information lines, the sheet count, then each sheet record. A
        /// null writer writes nothing.
        /// </summary>
        public static void WriteToProject(System.IO.StreamWriter sw)
        {
            if (sw == null)
                return;
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            sw.WriteLine(ProjectMarker);
            WriteInfo(sw, DrawingSheetStore.Info);
            // The count line lets the reader know how many sheet records follow, since records
            // have no end marker.
            sw.WriteLine(DrawingSheetStore.Sheets.Count.ToString(inv));
            for (int i = 0; i < DrawingSheetStore.Sheets.Count; i++)
                WriteSheet(sw, DrawingSheetStore.Sheets[i], inv);
        }

        /// <summary>
        /// Restores the store from the reader's current position. A null reader, an empty stream or
        /// an unknown marker all reset the store instead. Any exception during the read also resets
        /// the store, so a partly read file never leaves half-loaded sheets behind.
        /// </summary>
        public static void TryReadFromProject(System.IO.StreamReader sr)
        {
            if (sr == null)
            {
                DrawingSheetStore.Reset();
                return;
            }
            if (sr.EndOfStream)
            {
                DrawingSheetStore.Reset();
                return;
            }
            // The header line is consumed even when it is not recognised, so in that case the
            // reader has moved past it.
            string head = sr.ReadLine();
            int ver = 0;
            if (head == ProjectMarker)
                ver = 12;
            else if (head == ProjectMarkerV11)
                ver = 11;
            else if (head == ProjectMarkerV10)
                ver = 10;
            else if (head == ProjectMarkerV9)
                ver = 9;
            else if (head == ProjectMarkerV8)
                ver = 8;
            else if (head == ProjectMarkerV7)
                ver = 7;
            else if (head == ProjectMarkerV6)
                ver = 6;
            else if (head == ProjectMarkerV5)
                ver = 5;
            else if (head == ProjectMarkerV4)
                ver = 4;
            else if (head == ProjectMarkerV3)
                ver = 3;
            else if (head == ProjectMarkerV2)
                ver = 2;
            else if (head == ProjectMarkerV1)
                ver = 1;
            if (ver == 0)
            {
                DrawingSheetStore.Reset();
                return;
            }
            try
            {
                // Sheets are cleared before reading, but Info is overwritten field by field inside
                // ReadInfo.
                DrawingSheetStore.Sheets.Clear();
                ReadInfo(sr, DrawingSheetStore.Info);
                int n = ParseInt(sr.ReadLine());
                if (n < 0) n = 0;
                // The sheet count is clamped to 0–500, so a corrupt count cannot cause an
                // unbounded read loop.
                if (n > 500) n = 500;
                for (int i = 0; i < n; i++)
                    DrawingSheetStore.Sheets.Add(ReadSheet(sr, ver));
                DrawingSheetStore.RaiseChanged();
            }
            catch
            {
                DrawingSheetStore.Reset();
            }
        }

        /// <summary>Lines written: ProjectName, ProjectNumber, Client, Address, Company, DrawnBy, CheckedBy, ApprovedBy, Date, Revision, Notes (11).</summary>
        private static void WriteInfo(System.IO.StreamWriter sw, ProjectInformation info)
        {
            // The order of these 11 lines is the file contract and must match ReadInfo exactly;
            // Esc keeps each value on a single line.
            sw.WriteLine(Esc(info.ProjectName));
            sw.WriteLine(Esc(info.ProjectNumber));
            sw.WriteLine(Esc(info.ClientName));
            sw.WriteLine(Esc(info.Address));
            sw.WriteLine(Esc(info.CompanyName));
            sw.WriteLine(Esc(info.DrawnBy));
            sw.WriteLine(Esc(info.CheckedBy));
            sw.WriteLine(Esc(info.ApprovedBy));
            sw.WriteLine(Esc(info.DateText));
            sw.WriteLine(Esc(info.Revision));
            sw.WriteLine(Esc(info.Notes));
        }

        /// <summary>
        /// A missing line at end of stream comes back from ReadLine as null, and Unesc turns it
        /// into "", so a short file leaves blank fields rather than throwing.
        /// </summary>
        private static void ReadInfo(System.IO.StreamReader sr, ProjectInformation info)
        {
            info.ProjectName = Unesc(sr.ReadLine());
            info.ProjectNumber = Unesc(sr.ReadLine());
            info.ClientName = Unesc(sr.ReadLine());
            info.Address = Unesc(sr.ReadLine());
            info.CompanyName = Unesc(sr.ReadLine());
            info.DrawnBy = Unesc(sr.ReadLine());
            info.CheckedBy = Unesc(sr.ReadLine());
            info.ApprovedBy = Unesc(sr.ReadLine());
            info.DateText = Unesc(sr.ReadLine());
            info.Revision = Unesc(sr.ReadLine());
            info.Notes = Unesc(sr.ReadLine());
        }

        /// <summary>
        /// Writes a sheet's fixed fields, then a counted block of viewports, then a counted block
        /// of graphics. Doubles use the "R" format with the invariant culture so they read back to
        /// the same value.
        /// </summary>
        private static void WriteSheet(System.IO.StreamWriter sw, DrawingSheet s, System.Globalization.CultureInfo inv)
        {
            sw.WriteLine(s.Id.ToString("N"));
            sw.WriteLine(Esc(s.Number));
            sw.WriteLine(Esc(s.Name));
            sw.WriteLine(((int)s.Paper).ToString(inv));
            sw.WriteLine(s.Landscape ? "1" : "0");
            sw.WriteLine(s.CustomWidthMm.ToString("R", inv));
            sw.WriteLine(s.CustomHeightMm.ToString("R", inv));
            sw.WriteLine(s.TitleStripMm.ToString("R", inv));
            sw.WriteLine(Esc(s.DrawnBy));
            sw.WriteLine(Esc(s.DateOverride));
            sw.WriteLine(Esc(s.ScaleOverride));
            sw.WriteLine(Esc(s.Notes));
            sw.WriteLine(s.Viewports.Count.ToString(inv));
            for (int i = 0; i < s.Viewports.Count; i++)
                WriteViewport(sw, s.Viewports[i], inv);
            // A null Graphics list is written as a count of 0, so the reader still finds the count
            // line it expects.
            int gc = s.Graphics != null ? s.Graphics.Count : 0;
            sw.WriteLine(gc.ToString(inv));
            if (s.Graphics != null)
            {
                for (int i = 0; i < s.Graphics.Count; i++)
                    WriteGraphic(sw, s.Graphics[i], inv);
            }
        }

        /// <summary>
        /// Reads the fields in the same order WriteSheet writes them. The graphics block exists
        /// only from version 6; older files end the sheet record after the viewports.
        /// </summary>
        private static DrawingSheet ReadSheet(System.IO.StreamReader sr, int ver)
        {
            DrawingSheet s = new DrawingSheet();
            Guid gid;
            if (Guid.TryParse(sr.ReadLine(), out gid))
                s.Id = gid;
            s.Number = Unesc(sr.ReadLine());
            s.Name = Unesc(sr.ReadLine());
            // The paper number is cast without a range check; a value not listed in GetPaperSizeMm
            // falls to that method's custom-size branch.
            s.Paper = (SheetPaperKind)ParseInt(sr.ReadLine());
            s.Landscape = ParseInt(sr.ReadLine()) != 0;
            s.CustomWidthMm = ParseDbl(sr.ReadLine());
            s.CustomHeightMm = ParseDbl(sr.ReadLine());
            s.TitleStripMm = ParseDbl(sr.ReadLine());
            s.DrawnBy = Unesc(sr.ReadLine());
            s.DateOverride = Unesc(sr.ReadLine());
            s.ScaleOverride = Unesc(sr.ReadLine());
            s.Notes = Unesc(sr.ReadLine());
            // The viewport count is clamped to 0–80 before the loop.
            int vc = ParseInt(sr.ReadLine());
            if (vc < 0) vc = 0;
            if (vc > 80) vc = 80;
            for (int i = 0; i < vc; i++)
                s.Viewports.Add(ReadViewport(sr, ver));
            // The graphics count is clamped to 0–4000, and null results from ReadGraphic are
            // skipped.
            if (ver >= 6)
            {
                int gn = ParseInt(sr.ReadLine());
                if (gn < 0) gn = 0;
                if (gn > 4000) gn = 4000;
                for (int i = 0; i < gn; i++)
                {
                    SheetGraphic g = ReadGraphic(sr, ver);
                    if (g != null)
                        s.Graphics.Add(g);
                }
            }
            return s;
        }

        /// <summary>
        /// Writes every viewport field in the newest layout. ReadViewport reads them back in this
        /// same order but skips the groups that older versions lack, so any new field must be
        /// appended at the end here and read under a new version check there.
        /// </summary>
        private static void WriteViewport(System.IO.StreamWriter sw, SheetViewport v, System.Globalization.CultureInfo inv)
        {
            sw.WriteLine(v.Id.ToString("N"));
            sw.WriteLine(((int)v.Kind).ToString(inv));
            sw.WriteLine(Esc(v.Title));
            sw.WriteLine(v.ScaleDenominator.ToString("R", inv));
            sw.WriteLine(v.PaperX.ToString("R", inv));
            sw.WriteLine(v.PaperY.ToString("R", inv));
            sw.WriteLine(v.PaperWidth.ToString("R", inv));
            sw.WriteLine(v.PaperHeight.ToString("R", inv));
            sw.WriteLine(v.StoryIndex.ToString(inv));
            sw.WriteLine(v.ElevIndex.ToString(inv));
            sw.WriteLine(v.ElevGridLineId.ToString(inv));
            sw.WriteLine(v.OrbitYaw.ToString("R", inv));
            sw.WriteLine(v.OrbitPitch.ToString("R", inv));
            sw.WriteLine(v.ShowTitle ? "1" : "0");
            sw.WriteLine(v.ShowScale ? "1" : "0");
            sw.WriteLine(v.ShowSolid ? "1" : "0");
            sw.WriteLine(v.ShowGraphics ? "1" : "0");
            sw.WriteLine(v.ShowStructural ? "1" : "0");
            sw.WriteLine(v.Monochrome ? "1" : "0");
            sw.WriteLine(v.ShowBeams ? "1" : "0");
            sw.WriteLine(v.ShowColumns ? "1" : "0");
            sw.WriteLine(v.ShowBraces ? "1" : "0");
            sw.WriteLine(v.ShowWalls ? "1" : "0");
            sw.WriteLine(v.ShowSlabs ? "1" : "0");
            sw.WriteLine(v.ShowFootings ? "1" : "0");
            sw.WriteLine(v.ShowGrids ? "1" : "0");
            sw.WriteLine(v.TransparentFill ? "1" : "0");
            sw.WriteLine(v.ShowCrop ? "1" : "0");
            sw.WriteLine(v.JaezIndex.ToString(inv));
            sw.WriteLine(v.ThinLines ? "1" : "0");
            // A null offset list is written as a count of 0; each offset then takes four lines:
            // part, index, dx and dy.
            int bn = v.BeamPartOffsets != null ? v.BeamPartOffsets.Count : 0;
            sw.WriteLine(bn.ToString(inv));
            for (int i = 0; i < bn; i++)
            {
                SheetBeamPartOffset o = v.BeamPartOffsets[i];
                sw.WriteLine(((int)o.Part).ToString(inv));
                sw.WriteLine(o.Index.ToString(inv));
                sw.WriteLine(o.DxMm.ToString("R", inv));
                sw.WriteLine(o.DyMm.ToString("R", inv));
            }
            sw.WriteLine(v.BeamShowElevation ? "1" : "0");
            sw.WriteLine(v.BeamShowSections ? "1" : "0");
            sw.WriteLine(v.BeamShowBarSchedule ? "1" : "0");
            sw.WriteLine(v.BeamShowStirrupSchedule ? "1" : "0");
            sw.WriteLine(v.BeamShowTitleBlock ? "1" : "0");
            sw.WriteLine(v.BeamShowNotes ? "1" : "0");
            sw.WriteLine(v.BeamShowQuantities ? "1" : "0");
        }

        /// <summary>
        /// Any field group absent from an older version keeps the value the SheetViewport
        /// constructor gives it, except where explicit defaults are set below.
        /// </summary>
        private static SheetViewport ReadViewport(System.IO.StreamReader sr, int ver)
        {
            SheetViewport v = new SheetViewport();
            Guid g;
            if (Guid.TryParse(sr.ReadLine(), out g))
                v.Id = g;
            v.Kind = (SheetViewportKind)ParseInt(sr.ReadLine());
            v.Title = Unesc(sr.ReadLine());
            v.ScaleDenominator = ParseDbl(sr.ReadLine());
            v.PaperX = ParseDbl(sr.ReadLine());
            v.PaperY = ParseDbl(sr.ReadLine());
            v.PaperWidth = ParseDbl(sr.ReadLine());
            v.PaperHeight = ParseDbl(sr.ReadLine());
            v.StoryIndex = ParseInt(sr.ReadLine());
            v.ElevIndex = ParseInt(sr.ReadLine());
            v.ElevGridLineId = ParseInt(sr.ReadLine());
            v.OrbitYaw = ParseDbl(sr.ReadLine());
            v.OrbitPitch = ParseDbl(sr.ReadLine());
            v.ShowTitle = ParseInt(sr.ReadLine()) != 0;
            v.ShowScale = ParseInt(sr.ReadLine()) != 0;
            // Version 1 files lack these three flags, so they get solid off and graphics and
            // structure on.
            if (ver >= 2)
            {
                v.ShowSolid = ParseInt(sr.ReadLine()) != 0;
                v.ShowGraphics = ParseInt(sr.ReadLine()) != 0;
                v.ShowStructural = ParseInt(sr.ReadLine()) != 0;
            }
            else
            {
                v.ShowSolid = false;
                v.ShowGraphics = true;
                v.ShowStructural = true;
            }
            if (ver >= 3)
            {
                v.Monochrome = ParseInt(sr.ReadLine()) != 0;
                v.ShowBeams = ParseInt(sr.ReadLine()) != 0;
                v.ShowColumns = ParseInt(sr.ReadLine()) != 0;
                v.ShowBraces = ParseInt(sr.ReadLine()) != 0;
                v.ShowWalls = ParseInt(sr.ReadLine()) != 0;
                v.ShowSlabs = ParseInt(sr.ReadLine()) != 0;
                v.ShowFootings = ParseInt(sr.ReadLine()) != 0;
                v.ShowGrids = ParseInt(sr.ReadLine()) != 0;
            }
            if (ver >= 4)
                v.TransparentFill = ParseInt(sr.ReadLine()) != 0;
            // Files before version 5 have no crop flag, and ShowCrop is forced to true for them.
            if (ver >= 5)
                v.ShowCrop = ParseInt(sr.ReadLine()) != 0;
            else
                v.ShowCrop = true;
            if (ver >= 7)
                v.JaezIndex = ParseInt(sr.ReadLine());
            if (ver >= 8)
                v.ThinLines = ParseInt(sr.ReadLine()) != 0;
            // The offset count is clamped to 0–500. An existing list is cleared rather than
            // replaced, and a null list is created.
            if (ver >= 9)
            {
                int bn = ParseInt(sr.ReadLine());
                if (bn < 0) bn = 0;
                if (bn > 500) bn = 500;
                if (v.BeamPartOffsets == null) v.BeamPartOffsets = new List<SheetBeamPartOffset>();
                else v.BeamPartOffsets.Clear();
                for (int i = 0; i < bn; i++)
                {
                    var o = new SheetBeamPartOffset();
                    o.Part = (SheetBeamPart)ParseInt(sr.ReadLine());
                    o.Index = ParseInt(sr.ReadLine());
                    o.DxMm = ParseDbl(sr.ReadLine());
                    o.DyMm = ParseDbl(sr.ReadLine());
                    v.BeamPartOffsets.Add(o);
                }
            }
            // The seven beam display flags exist only in version 10 and later files.
            if (ver >= 10)
            {
                v.BeamShowElevation = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowSections = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowBarSchedule = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowStirrupSchedule = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowTitleBlock = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowNotes = ParseInt(sr.ReadLine()) != 0;
                v.BeamShowQuantities = ParseInt(sr.ReadLine()) != 0;
            }
            return v;
        }

        /// <summary>
        /// Writes kind, a counted list of points, radius, text, text height and colour, then a
        /// table block only for Table graphics.
        /// </summary>
        private static void WriteGraphic(System.IO.StreamWriter sw, SheetGraphic g, System.Globalization.CultureInfo inv)
        {
            // A null graphic still writes a full six-line record (kind 0, no points, radius 0,
            // empty text, height 3.5, colour 7), so the graphics count already written stays
            // consistent with the records that follow.
            if (g == null)
            {
                sw.WriteLine("0");
                sw.WriteLine("0");
                sw.WriteLine("0");
                sw.WriteLine("");
                sw.WriteLine("3.5");
                sw.WriteLine("7");
                return;
            }
            sw.WriteLine(((int)g.Kind).ToString(inv));
            int n = 0;
            // Only as many points as both arrays hold are written, capped at 500; the reader
            // applies the same 500 cap.
            if (g.X != null && g.Y != null)
                n = Math.Min(g.X.Length, g.Y.Length);
            if (n > 500) n = 500;
            sw.WriteLine(n.ToString(inv));
            for (int i = 0; i < n; i++)
            {
                sw.WriteLine(g.X[i].ToString("R", inv));
                sw.WriteLine(g.Y[i].ToString("R", inv));
            }
            sw.WriteLine(g.Radius.ToString("R", inv));
            sw.WriteLine(Esc(g.Text));
            sw.WriteLine(g.TextHeight.ToString("R", inv));
            sw.WriteLine(g.Color.ToString(inv));
            // SheetTableGeom.Ensure runs before ColWidths, RowHeights and Cells are indexed by
            // TableCols and TableRows.
            if (g.Kind == SheetGraphicKind.Table)
            {
                SheetTableGeom.Ensure(g);
                sw.WriteLine(g.TableRows.ToString(inv));
                sw.WriteLine(g.TableCols.ToString(inv));
                sw.WriteLine(g.TableHeaderRows.ToString(inv));
                for (int c = 0; c < g.TableCols; c++)
                    sw.WriteLine(g.ColWidths[c].ToString("R", inv));
                for (int r = 0; r < g.TableRows; r++)
                    sw.WriteLine(g.RowHeights[r].ToString("R", inv));
                // Cells are stored row by row as one flat list of rows × cols entries, and any
                // cell past the end of the array is written as "".
                int cn = g.TableRows * g.TableCols;
                for (int i = 0; i < cn; i++)
                    sw.WriteLine(Esc(i < g.Cells.Length ? g.Cells[i] : ""));
                sw.WriteLine(Esc(string.IsNullOrWhiteSpace(g.TableFontName) ? "Tahoma" : g.TableFontName));
                sw.WriteLine(g.TableHAlign.ToString(inv));
                sw.WriteLine(g.TableVAlign.ToString(inv));
            }
        }

        /// <summary>
        /// Reads a graphic in WriteGraphic's order and sanitises some values. The table block is
        /// read only from version 11, and the font and alignment lines only from version 12.
        /// </summary>
        private static SheetGraphic ReadGraphic(System.IO.StreamReader sr, int ver)
        {
            SheetGraphic g = new SheetGraphic();
            g.Kind = (SheetGraphicKind)ParseInt(sr.ReadLine());
            int n = ParseInt(sr.ReadLine());
            if (n < 0) n = 0;
            if (n > 500) n = 500;
            g.X = new double[n];
            g.Y = new double[n];
            for (int i = 0; i < n; i++)
            {
                g.X[i] = ParseDbl(sr.ReadLine());
                g.Y[i] = ParseDbl(sr.ReadLine());
            }
            g.Radius = ParseDbl(sr.ReadLine());
            g.Text = Unesc(sr.ReadLine());
            g.TextHeight = ParseDbl(sr.ReadLine());
            // A text height below 0.4 mm, including the 0 that a blank or unreadable line
            // produces, becomes 3.5; likewise a colour below 1 becomes 7.
            if (g.TextHeight < 0.4) g.TextHeight = 3.5;
            g.Color = ParseInt(sr.ReadLine());
            if (g.Color < 1) g.Color = 7;
            if (ver >= 11 && g.Kind == SheetGraphicKind.Table)
            {
                int rows = ParseInt(sr.ReadLine());
                int cols = ParseInt(sr.ReadLine());
                // Rows are clamped to 1–40 and columns to 1–20 before the widths, heights and rows
                // × cols cells are read. TableHeaderRows is taken as read.
                if (rows < 1) rows = 1;
                if (cols < 1) cols = 1;
                if (rows > 40) rows = 40;
                if (cols > 20) cols = 20;
                g.TableRows = rows;
                g.TableCols = cols;
                g.TableHeaderRows = ParseInt(sr.ReadLine());
                g.ColWidths = new double[cols];
                for (int c = 0; c < cols; c++)
                    g.ColWidths[c] = ParseDbl(sr.ReadLine());
                g.RowHeights = new double[rows];
                for (int r = 0; r < rows; r++)
                    g.RowHeights[r] = ParseDbl(sr.ReadLine());
                int cn = rows * cols;
                g.Cells = new string[cn];
                for (int i = 0; i < cn; i++)
                    g.Cells[i] = Unesc(sr.ReadLine());
                // Version 11 tables have no font or alignment lines, so they get "Tahoma" and
                // alignment 1 on both axes.
                if (ver >= 12)
                {
                    g.TableFontName = Unesc(sr.ReadLine());
                    g.TableHAlign = ParseInt(sr.ReadLine());
                    g.TableVAlign = ParseInt(sr.ReadLine());
                }
                else
                {
                    g.TableFontName = "Tahoma";
                    g.TableHAlign = 1;
                    g.TableVAlign = 1;
                }
                SheetTableGeom.Ensure(g);
            }
            return g;
        }

        /// <summary>
        /// Doubles each backslash first, so the "\n" escapes added afterwards are not doubled
        /// again. Carriage returns become spaces and line feeds become backslash-n. Example: a\b
        /// followed by a newline and c is written as a\\b\nc. Null and empty strings give "".
        /// </summary>
        private static string Esc(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            return s.Replace("\\", "\\\\").Replace("\r", " ").Replace("\n", "\\n");
        }

        /// <summary>
        /// Reverses Esc by scanning left to right and consuming escapes in pairs. A backslash
        /// followed by n becomes a line feed, a doubled backslash becomes one backslash, and any
        /// other backslash, including a trailing one, is kept as is. Carriage returns that Esc
        /// turned into spaces do not come back.
        /// </summary>
        private static string Unesc(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Pairs are consumed together, so literal text backslash-n, which Esc writes as
                // three characters, comes back as backslash and n, not as a line feed.
                if (c == '\\' && i + 1 < s.Length)
                {
                    char next = s[i + 1];
                    if (next == 'n') { sb.Append('\n'); i++; continue; }
                    if (next == '\\') { sb.Append('\\'); i++; continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses with the invariant culture; a null line at end of stream or unreadable text
        /// yields 0 instead of throwing.
        /// </summary>
        private static int ParseInt(string s)
        {
            int v;
            return int.TryParse(s, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out v)
                ? v : 0;
        }

        /// <summary>
        /// Uses the invariant culture to match the "R" formatting used when writing; a null or
        /// unreadable line yields 0.
        /// </summary>
        private static double ParseDbl(string s)
        {
            double v;
            return double.TryParse(s, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v)
                ? v : 0;
        }
    }

    /// <summary>Undo stack for <see cref="DrawingSheet"/> model edits.</summary>
    public static class DrawingSheetSnapshot
    {
        /// <summary>
        /// Push discards the oldest entries once a stack holds more than this many.
        /// </summary>
        private const int MaxStack = 20;

        /// <summary>
        /// Makes an undo copy that keeps the sheet Id, the Name and every viewport Id, unlike
        /// DrawingSheet.Clone. Null viewport and graphic entries are dropped from the copy.
        /// </summary>
        public static DrawingSheet ClonePreserveId(DrawingSheet src)
        {
            if (src == null)
                return null;
            var dup = new DrawingSheet
            {
                Id = src.Id,
                Number = src.Number,
                Name = src.Name,
                Paper = src.Paper,
                Landscape = src.Landscape,
                CustomWidthMm = src.CustomWidthMm,
                CustomHeightMm = src.CustomHeightMm,
                TitleStripMm = src.TitleStripMm,
                DrawnBy = src.DrawnBy,
                DateOverride = src.DateOverride,
                ScaleOverride = src.ScaleOverride,
                Notes = src.Notes
            };
            if (src.Viewports != null)
            {
                for (int i = 0; i < src.Viewports.Count; i++)
                {
                    if (src.Viewports[i] != null)
                        dup.Viewports.Add(CloneViewportPreserveId(src.Viewports[i]));
                }
            }
            if (src.Graphics != null)
            {
                for (int i = 0; i < src.Graphics.Count; i++)
                {
                    if (src.Graphics[i] != null)
                        dup.Graphics.Add(src.Graphics[i].Clone());
                }
            }
            return dup;
        }

        /// <summary>
        /// Copies each field by hand, so a field added to SheetViewport must also be added here;
        /// otherwise undo would reset it to its default. The beam offsets are copied through
        /// SheetBeamPartLayout.CloneOffsets.
        /// </summary>
        public static SheetViewport CloneViewportPreserveId(SheetViewport src)
        {
            if (src == null)
                return null;
            return new SheetViewport
            {
                Id = src.Id,
                Kind = src.Kind,
                Title = src.Title,
                ScaleDenominator = src.ScaleDenominator,
                PaperX = src.PaperX,
                PaperY = src.PaperY,
                PaperWidth = src.PaperWidth,
                PaperHeight = src.PaperHeight,
                StoryIndex = src.StoryIndex,
                ElevIndex = src.ElevIndex,
                ElevGridLineId = src.ElevGridLineId,
                JaezIndex = src.JaezIndex,
                OrbitYaw = src.OrbitYaw,
                OrbitPitch = src.OrbitPitch,
                ShowTitle = src.ShowTitle,
                ShowScale = src.ShowScale,
                ShowSolid = src.ShowSolid,
                ShowGraphics = src.ShowGraphics,
                ShowStructural = src.ShowStructural,
                Monochrome = src.Monochrome,
                ShowBeams = src.ShowBeams,
                ShowColumns = src.ShowColumns,
                ShowBraces = src.ShowBraces,
                ShowWalls = src.ShowWalls,
                ShowSlabs = src.ShowSlabs,
                ShowFootings = src.ShowFootings,
                ShowGrids = src.ShowGrids,
                TransparentFill = src.TransparentFill,
                ShowCrop = src.ShowCrop,
                ThinLines = src.ThinLines,
                BeamPartOffsets = SheetBeamPartLayout.CloneOffsets(src.BeamPartOffsets),
                BeamShowElevation = src.BeamShowElevation,
                BeamShowSections = src.BeamShowSections,
                BeamShowBarSchedule = src.BeamShowBarSchedule,
                BeamShowStirrupSchedule = src.BeamShowStirrupSchedule,
                BeamShowTitleBlock = src.BeamShowTitleBlock,
                BeamShowNotes = src.BeamShowNotes,
                BeamShowQuantities = src.BeamShowQuantities
            };
        }

        /// <summary>
        /// Restores a snapshot into an existing sheet without replacing the object or its Id, so
        /// references to dst held elsewhere stay valid. Viewports and graphics are rebuilt from
        /// copies rather than shared with src.
        /// </summary>
        public static void CopyInto(DrawingSheet src, DrawingSheet dst)
        {
            if (src == null || dst == null)
                return;
            dst.Number = src.Number;
            dst.Name = src.Name;
            dst.Paper = src.Paper;
            dst.Landscape = src.Landscape;
            dst.CustomWidthMm = src.CustomWidthMm;
            dst.CustomHeightMm = src.CustomHeightMm;
            dst.TitleStripMm = src.TitleStripMm;
            dst.DrawnBy = src.DrawnBy;
            dst.DateOverride = src.DateOverride;
            dst.ScaleOverride = src.ScaleOverride;
            dst.Notes = src.Notes;
            dst.Viewports.Clear();
            if (src.Viewports != null)
            {
                for (int i = 0; i < src.Viewports.Count; i++)
                {
                    if (src.Viewports[i] != null)
                        dst.Viewports.Add(CloneViewportPreserveId(src.Viewports[i]));
                }
            }
            dst.Graphics.Clear();
            if (src.Graphics != null)
            {
                for (int i = 0; i < src.Graphics.Count; i++)
                {
                    if (src.Graphics[i] != null)
                        dst.Graphics.Add(src.Graphics[i].Clone());
                }
            }
        }

        /// <summary>
        /// Appends to the end of the list, which is the top of the stack. Example: adding a 21st
        /// state removes index 0, the oldest state, leaving 20.
        /// </summary>
        public static void Push(List<DrawingSheet> stack, DrawingSheet state)
        {
            if (stack == null || state == null)
                return;
            stack.Add(state);
            while (stack.Count > MaxStack)
                stack.RemoveAt(0);
        }

        /// <summary>
        /// Takes from the end, the most recent Push, and returns null when the stack is null or
        /// empty.
        /// </summary>
        public static DrawingSheet Pop(List<DrawingSheet> stack)
        {
            if (stack == null || stack.Count < 1)
                return null;
            int last = stack.Count - 1;
            DrawingSheet s = stack[last];
            stack.RemoveAt(last);
            return s;
        }
    }

    /// <summary>Closed screen polygon in one color, filled or outlined.</summary>
    public sealed class SheetPoly
    {
        /// <summary>
        /// X and Y are read in pairs by index as the polygon's vertices.
        /// </summary>
        public double[] X;
        public double[] Y;
        /// <summary>Optional arc bulge per segment; same length as X/Y (DXF polyline bulge convention).</summary>
        public double[] Bulges;
        public int Color;
        public string Layer;
        /// <summary>True = solid-fill polygon; false = outline.</summary>
        public bool Fill;
        /// <summary>
        /// Stroke and Closed start true, so a new polygon is outlined and closed unless a caller
        /// turns these off.
        /// </summary>
        public bool Stroke = true;
        public bool Closed = true;
        public double Depth;
        public SheetBeamPart Part;
        public int PartIndex;
    }

    /// <summary>Circle on a sheet.</summary>
    public sealed class SheetCircle
    {
        /// <summary>
        /// Centre coordinates and radius of the circle.
        /// </summary>
        public double Cx;
        public double Cy;
        public double Radius;
        public int Color;
        public string Layer;
        public bool Fill;
        public SheetBeamPart Part;
        public int PartIndex;
    }

    /// <summary>Text on a sheet.</summary>
    public sealed class SheetText
    {
        /// <summary>
        /// Anchor point and height of the text; Center and Middle are separate flags for its
        /// horizontal and vertical alignment.
        /// </summary>
        public double X;
        public double Y;
        public double Height;
        /// <summary>Degrees CCW (+X toward +Y).</summary>
        public double AngleDeg;
        public string Text;
        public int Color;
        public string Layer;
        public bool Center;
        public bool Middle;
        public SheetBeamPart Part;
        public int PartIndex;
    }
}
