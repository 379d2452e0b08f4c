/*
 * Data holders for print sheets: project title-block text, viewports that place a model view on
 * the paper at a scale with per-category visibility switches, and free 2D graphics that include
 * tables. Each class has a Clone that builds a new instance field by field. SheetGraphic copies
 * its arrays element by element, and SheetViewport gives each copy its own identity.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Title-block text for a project; every field defaults to empty except Revision, which starts
    /// as "A".
    /// </summary>
    public sealed class ProjectInformation
    {
        public string ProjectName = "";
        public string ProjectNumber = "";
        public string ClientName = "";
        public string Address = "";
        public string CompanyName = "";
        public string DrawnBy = "";
        public string CheckedBy = "";
        public string ApprovedBy = "";
        public string DateText = "";
        public string Revision = "A";
        public string Notes = "";

        /// <summary>
        /// Strings are immutable, so copying the references yields a copy whose fields can be
        /// reassigned without touching the source.
        /// </summary>
        public ProjectInformation Clone()
        {
            return new ProjectInformation
            {
                ProjectName = ProjectName,
                ProjectNumber = ProjectNumber,
                ClientName = ClientName,
                Address = Address,
                CompanyName = CompanyName,
                DrawnBy = DrawnBy,
                CheckedBy = CheckedBy,
                ApprovedBy = ApprovedBy,
                DateText = DateText,
                Revision = Revision,
                Notes = Notes
            };
        }
    }

    /// <summary>یک نمای فنی روی برگ چاپ — کلید فیزیکی مشترک با مدل: StoryIndex، گریدلاین طبقه، ElevIndex، JaezIndex.</summary>
    public sealed class SheetViewport
    {
        /// <summary>
        /// Each viewport gets a new Guid on creation, and Clone assigns another, so a copy never
        /// shares an Id with its source.
        /// </summary>
        public Guid Id = Guid.NewGuid();
        public SheetViewportKind Kind = SheetViewportKind.Plan;
        public string Title = "";
        /// <summary>
        /// The drawing scale is 1:ScaleDenominator; ScaleLabel treats 0 or a negative value as 100.
        /// </summary>
        public double ScaleDenominator = 100;
        public double PaperX;
        public double PaperY;
        public double PaperWidth = 180;
        public double PaperHeight = 140;
        public int StoryIndex = 1;
        public int ElevIndex = 1;
        /// <summary>نمایه هندسه گریدلاین راست-راست برای برش برگ (region_elev).</summary>
        public int ElevGridLineId;
        public int JaezIndex;
        public double OrbitYaw = 35;
        public double OrbitPitch = 50;

        public bool ShowTitle = true;
        public bool ShowScale = true;
        /// <summary>نمایش نرمال لایهٔ گرافیک ویرایش‌شدنی (متن/مستطیل/دایره) — مثل نم‌ها که با عنوان جدا خاموش می‌شوند.</summary>
        public bool ShowGraphics = true;
        /// <summary>نمایش نماهای مدل سازه‌ای (تیر/ستون/بند/دیوار و…) روی این نما — یک نما می‌تواند فقط سازه داشته باشد بدون گرافیک آزاد.</summary>
        public bool ShowStructural = true;
        public bool ShowBeams = true;
        public bool ShowColumns = true;
        public bool ShowBraces = true;
        public bool ShowWalls = true;
        public bool ShowSlabs = true;
        public bool ShowFootings = true;
        public bool ShowGrids = true;
        public bool ShowSolid;
        public bool Monochrome;
        public bool TransparentFill = true;
        public bool ShowCrop = true;
        public bool ThinLines;
        /// <summary>آفست قطعات نمای تیر پویا روی PaperSpace؛ تهی = چینش پیش‌فرض.</summary>
        public List<SheetBeamPartOffset> BeamPartOffsets = new List<SheetBeamPartOffset>();
        public bool BeamShowElevation = true;
        public bool BeamShowSections = true;
        public bool BeamShowBarSchedule = true;
        public bool BeamShowStirrupSchedule = true;
        public bool BeamShowTitleBlock = true;
        public bool BeamShowNotes = true;
        public bool BeamShowQuantities = true;

        /// <summary>
        /// Copies every setting but gives the copy a fresh Id; the beam part offsets are passed
        /// through SheetBeamPartLayout.CloneOffsets instead of being assigned directly.
        /// </summary>
        public SheetViewport Clone()
        {
            return new SheetViewport
            {
                Id = Guid.NewGuid(),
                Kind = Kind,
                Title = Title,
                ScaleDenominator = ScaleDenominator,
                PaperX = PaperX,
                PaperY = PaperY,
                PaperWidth = PaperWidth,
                PaperHeight = PaperHeight,
                StoryIndex = StoryIndex,
                ElevIndex = ElevIndex,
                ElevGridLineId = ElevGridLineId,
                JaezIndex = JaezIndex,
                OrbitYaw = OrbitYaw,
                OrbitPitch = OrbitPitch,
                ShowTitle = ShowTitle,
                ShowScale = ShowScale,
                ShowSolid = ShowSolid,
                ShowGraphics = ShowGraphics,
                ShowStructural = ShowStructural,
                Monochrome = Monochrome,
                ShowBeams = ShowBeams,
                ShowColumns = ShowColumns,
                ShowBraces = ShowBraces,
                ShowWalls = ShowWalls,
                ShowSlabs = ShowSlabs,
                ShowFootings = ShowFootings,
                ShowGrids = ShowGrids,
                TransparentFill = TransparentFill,
                ShowCrop = ShowCrop,
                ThinLines = ThinLines,                BeamPartOffsets = SheetBeamPartLayout.CloneOffsets(BeamPartOffsets),
                BeamShowElevation = BeamShowElevation,
                BeamShowSections = BeamShowSections,
                BeamShowBarSchedule = BeamShowBarSchedule,
                BeamShowStirrupSchedule = BeamShowStirrupSchedule,
                BeamShowTitleBlock = BeamShowTitleBlock,
                BeamShowNotes = BeamShowNotes,
                BeamShowQuantities = BeamShowQuantities
            };
        }

        /// <summary>
        /// Text form of the scale. A whole denominator prints as an integer, so 100 gives "1:100".
        /// Otherwise up to two decimals are shown, so 12.5 gives "1:12.5" and 33.333 gives
        /// "1:33.33", using the current culture's decimal separator. A value within 1e-6 of a whole
        /// number counts as whole.
        /// </summary>
        public string ScaleLabel
        {
            get
            {
                double n = ScaleDenominator <= 0 ? 100 : ScaleDenominator;
                if (Math.Abs(n - Math.Round(n)) < 1e-6) return "1:" + ((int)Math.Round(n)).ToString();
                return "1:" + n.ToString("0.##");
            }
        }
    }

    /// <summary>یک شکل دو بعدی داخل برگ (جدا از چینش نماهای مدل سه بعدی — فقط PaperSpace، در سیو JSON).</summary>
    public sealed class SheetGraphic
    {
        public SheetGraphicKind Kind;
        /// <summary>
        /// X and Y are parallel arrays giving the contour points by index.
        /// </summary>
        public double[] X; // contour world coordinates
        public double[] Y;
        public double Radius;
        public string Text = "";
        public double TextHeight = 3.5;
        public int Color = 7;
        /// <summary>ماتریس واقعی جدول وردپرسی: تعداد سطر و ستون.</summary>
        public int TableRows;
        public int TableCols;
        /// <summary>نخستین سطرها به‌عنوان هدر بزرگ (مثل عنوان «لیست آرماتورهای طولی» که span کل جدول را می‌گیرد).</summary>
        public int TableHeaderRows;
        /// <summary>عرض هر ستون به سانتی‌متر کاغذ.</summary>
        public double[] ColWidths;
        /// <summary>ارتفاع هر سطر به سانتی‌متر کاغذ.</summary>
        public double[] RowHeights;
        /// <summary>تراز متن داخل سلول: 0 چپ، 1 وسط، 2 راست.</summary>
        public int TableHAlign = 1;
        /// <summary>تراز عمودی متن داخل سلول: 0 بالا، 1 وسط، 2 پایین.</summary>
        public int TableVAlign = 1;
        public string TableFontName = "Tahoma";
        public string[] Cells;
        public bool Selected;
        public int TableSelRow = -1;
        public int TableSelCol = -1;

        /// <summary>
        /// Copies content and table layout. Each non-null array gets a new array of the same length
        /// with its elements copied, and null arrays stay null. Selected, TableSelRow and
        /// TableSelCol are not copied, so the copy starts with Selected false and both selection
        /// indices at -1.
        /// </summary>
        public SheetGraphic Clone()
        {
            var g = new SheetGraphic
            {
                Kind = Kind,
                Radius = Radius,
                Text = Text,
                TextHeight = TextHeight,
                Color = Color,
                TableRows = TableRows,
                TableCols = TableCols,
                TableHeaderRows = TableHeaderRows,
                TableHAlign = TableHAlign,
                TableVAlign = TableVAlign,
                TableFontName = TableFontName
            };
            // Array.Copy of doubles and string references gives arrays whose elements can be
            // changed without reaching the source.
            if (X != null) { g.X = new double[X.Length]; Array.Copy(X, g.X, X.Length); }
            if (Y != null) { g.Y = new double[Y.Length]; Array.Copy(Y, g.Y, Y.Length); }
            if (ColWidths != null) { g.ColWidths = new double[ColWidths.Length]; Array.Copy(ColWidths, g.ColWidths, ColWidths.Length); }
            if (RowHeights != null) { g.RowHeights = new double[RowHeights.Length]; Array.Copy(RowHeights, g.RowHeights, RowHeights.Length); }
            if (Cells != null) { g.Cells = new string[Cells.Length]; Array.Copy(Cells, g.Cells, Cells.Length); }
            return g;
        }
    }
}
