/*
 * Backs a property grid for the graphics selected on a drawing sheet and writes each edit straight
 * into those SheetGraphic objects. Load records the selected positions, copies the first graphic's
 * values into local fields and sets the show flags from the mix of kinds. Setters change the local
 * field and then go through ForEach or WriteXY. Both of these bracket the change with the editor's
 * BeginGraphicPropGesture and, through Notify, CommitGraphicPropGesture, then redraw. The
 * ShouldSerialize methods report true only for properties that fit the current selection.
 * SheetTableAlignNames and the two converters map table alignment codes 0–2 to localized names and
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace MIBEZO
{
    /// <summary>
    /// عارض خصائص في شريط الأدوات الجانبي لعنصر الرسم المحدّد.
    /// يعكس التعديل مباشرةً على<c> SheetGraphic</c> ثم يستدعي
    /// <see cref="SheetEditorForm.InvalidateCanvas"/>.
    /// </summary>
    public sealed class SheetGraphicProperties
    {
        /// <summary>
        /// Positions in sheet.Graphics of the graphics that were selected at the last Load. They
        /// are rechecked against the list bounds at every write, because the list can change
        /// afterwards.
        /// </summary>
        private readonly List<int> indices = new List<int>();
        private DrawingSheet sheet;
        private SheetEditorForm editor;
        /// <summary>
        /// True while Load is filling fields, so any setter call made then returns without touching
        /// the sheet. It is cleared in a finally block, so an exception during Load cannot leave it
        /// set.
        /// </summary>
        private bool loading;

        /// <summary>
        /// ACI colour code kept as a string. 7 is the fallback for any missing or invalid value.
        /// </summary>
        private string color = "7";
        private string text = "";
        private double textHeight = 3.5;
        private double radius;
        private double x1;
        private double y1;
        private double x2;
        private double y2;
        private bool showText;
        private bool showRadius;
        private bool showLine;
        private bool showTable;
        private int tableRows = 3;
        private int tableCols = 3;
        private int tableHeaderRows;
        private string tableFont = "Tahoma";
        private string tableHAlign;
        private string tableVAlign;

        /// <summary>
        /// Load must run before any setter has an effect, since setters act only on the indices and
        /// sheet it stores. Calling it with nothing selected leaves all show flags false.
        /// </summary>
        public void Load(DrawingSheet s, SheetEditorForm host)
        {
            sheet = s;
            editor = host;
            indices.Clear();
            // The flags are reset before the early returns, so flags from a previous selection
            // never survive an empty or null sheet.
            showText = showRadius = showLine = showTable = false;
            if (s == null || s.Graphics == null) return;
            for (int i = 0; i < s.Graphics.Count; i++)
            {
                if (s.Graphics[i] != null && s.Graphics[i].Selected)
                    indices.Add(i);
            }
            if (indices.Count == 0) return;

            loading = true;
            try
            {
                SheetGraphic first = s.Graphics[indices[0]];
                // Any colour below 1 is shown as 7.
                color = (first.Color < 1 ? 7 : first.Color)
                    .ToString(CultureInfo.InvariantCulture);
                text = first.Text ?? "";
                textHeight = first.TextHeight > 0.4 ? first.TextHeight : 3.5;
                radius = first.Radius;
                ReadXY(first, out x1, out y1, out x2, out y2);

                // هل كل المحدّد من نفس النوع؟ لو خلط أنواع فلا نعرض الخصائص المتخصّصة.
                bool sameKind = true;
                // Sets a flag for every kind present and notes whether any selected graphic
                // differs in kind from the first.
                for (int k = 0; k < indices.Count; k++)
                {
                    SheetGraphic e = s.Graphics[indices[k]];
                    if (e.Kind != first.Kind) sameKind = false;
                    if (e.Kind == SheetGraphicKind.Text) showText = true;
                    if (e.Kind == SheetGraphicKind.Circle) showRadius = true;
                    if (e.Kind == SheetGraphicKind.Line || e.Kind == SheetGraphicKind.Rectangle) showLine = true;
                    if (e.Kind == SheetGraphicKind.Table) showTable = true;
                }
                // A mixed selection keeps only the text and radius flags, so line, point-end and
                // table properties stay off. The Text and Radius setters still touch only the
                // graphics of the matching kind.
                if (!sameKind)
                {
                    showText = showRadius = showLine = showTable = false;
                    for (int k = 0; k < indices.Count; k++)
                    {
                        SheetGraphic e = s.Graphics[indices[k]];
                        if (e.Kind == SheetGraphicKind.Text) showText = true;
                        if (e.Kind == SheetGraphicKind.Circle) showRadius = true;
                    }
                }
                else if (first.Kind == SheetGraphicKind.Polyline)
                {
                    // polyline متعدد النقاط — نُخفي بدايته/نهايته لأن تعديلهما يكسر الشكل.
                    showLine = false;
                }
                else if (first.Kind == SheetGraphicKind.Table)
                {
                    // Ensure runs before the table fields are read, so the row, column and header
                    // values come from the graphic after Ensure.
                    SheetTableGeom.Ensure(first);
                    tableRows = first.TableRows;
                    tableCols = first.TableCols;
                    tableHeaderRows = first.TableHeaderRows;
                    tableFont = string.IsNullOrWhiteSpace(first.TableFontName) ? "Tahoma" : first.TableFontName;
                    tableHAlign = SheetTableAlignNames.H(first.TableHAlign);
                    tableVAlign = SheetTableAlignNames.V(first.TableVAlign);
                    showText = true;
                    showLine = true;
                }
            }
            finally { loading = false; }
        }

        public bool HasSelection { get { return indices.Count > 0; } }

        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Count", "العدد", "Количество")]
        public int Count { get { return indices.Count; } }

        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Color (ACI)", "اللون", "Цвет")]
        public string Color
        {
            get { return color; }
            set
            {
                if (loading) return;
                int aci;
                // Text that is not an integer, or any value below 1, is stored as 7. For example,
                // "abc" and "0" both become 7, and the value is written to every selected graphic.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out aci) || aci < 1)
                    aci = 7;
                color = aci.ToString(CultureInfo.InvariantCulture);
                ForEach(g => g.Color = aci);
            }
        }

        [LangCategory("Geometry", "هندسة", "Геометрия")]
        [LangDisplayName("X1", "X1", "X1")]
        public double X1
        {
            get { return x1; }
            // This field changes even with several graphics selected, but WriteXY writes only when
            // exactly one graphic is selected.
            set { if (loading) return; x1 = value; WriteXY(); }
        }

        [LangCategory("Geometry", "هندسة", "Геометрия")]
        [LangDisplayName("Y1", "Y1", "Y1")]
        public double Y1
        {
            get { return y1; }
            set { if (loading) return; y1 = value; WriteXY(); }
        }

        [LangCategory("Geometry", "هندسة", "Геометрия")]
        [LangDisplayName("X2", "X2", "X2")]
        public double X2
        {
            get { return x2; }
            set { if (loading) return; x2 = value; WriteXY(); }
        }

        [LangCategory("Geometry", "هندسة", "Геометрия")]
        [LangDisplayName("Y2", "Y2", "Y2")]
        public double Y2
        {
            get { return y2; }
            set { if (loading) return; y2 = value; WriteXY(); }
        }

        [LangCategory("Circle", "دائرة", "Окружность")]
        [LangDisplayName("Radius", "نصف القطر", "Радиус")]
        public double Radius
        {
            get { return radius; }
            set
            {
                if (loading || !showRadius) return;
                // Ignored unless the selection holds a circle. Values below 0.2 become 0.2 and
                // apply only to Circle graphics.
                if (value < 0.2) value = 0.2;
                radius = value;
                ForEach(g => { if (g.Kind == SheetGraphicKind.Circle) g.Radius = value; });
            }
        }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Text", "النص", "Текст")]
        public string Text
        {
            get { return text; }
            set
            {
                if (loading || !showText) return;
                // A null value becomes an empty string. Only Text-kind graphics get it, even when
                // tables are selected as well.
                text = value ?? "";
                ForEach(g => { if (g.Kind == SheetGraphicKind.Text) g.Text = text; });
            }
        }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Height", "الارتفاع", "Высота")]
        public double TextHeight
        {
            get { return textHeight; }
            set
            {
                if (loading || !showText) return;
                // The minimum is 0.5, which is applied to both Text and Table graphics. Load uses
                // a different threshold: it shows 3.5 for stored heights of 0.4 or less.
                if (value < 0.5) value = 0.5;
                textHeight = value;
                ForEach(g =>
                {
                    if (g.Kind == SheetGraphicKind.Text || g.Kind == SheetGraphicKind.Table)
                        g.TextHeight = value;
                });
            }
        }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Font", "الخط", "Шрифт")]
        [TypeConverter(typeof(GraphicFontNameConverter))]
        public string Font
        {
            get { return tableFont; }
            set
            {
                if (loading || !showTable) return;
                // A blank name is ignored. Otherwise the trimmed name goes to every selected
                // table.
                if (string.IsNullOrWhiteSpace(value)) return;
                tableFont = value.Trim();
                ForEach(g => { if (g.Kind == SheetGraphicKind.Table) g.TableFontName = tableFont; });
            }
        }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Horizontal align", "محاذاة أفقية", "Горизонталь")]
        [TypeConverter(typeof(SheetTableHAlignConverter))]
        public string HorizontalAlign
        {
            get { return tableHAlign; }
            set
            {
                if (loading || !showTable) return;
                // The entered text is parsed to a code and then turned back into its display name,
                // so unrecognised input is stored as Center (1).
                int v = SheetTableAlignNames.ParseH(value);
                tableHAlign = SheetTableAlignNames.H(v);
                ForEach(g => { if (g.Kind == SheetGraphicKind.Table) g.TableHAlign = v; });
            }
        }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Vertical align", "محاذاة رأسية", "Вертикаль")]
        [TypeConverter(typeof(SheetTableVAlignConverter))]
        public string VerticalAlign
        {
            get { return tableVAlign; }
            set
            {
                if (loading || !showTable) return;
                int v = SheetTableAlignNames.ParseV(value);
                tableVAlign = SheetTableAlignNames.V(v);
                ForEach(g => { if (g.Kind == SheetGraphicKind.Table) g.TableVAlign = v; });
            }
        }

        [LangCategory("Table", "جدول", "Таблица")]
        [LangDisplayName("Rows", "الصفوف", "Строки")]
        public int Rows
        {
            get { return tableRows; }
            set
            {
                if (loading || !showTable) return;
                // Clamped to 1–40 rows. Each table keeps its own column count.
                if (value < 1) value = 1;
                if (value > 40) value = 40;
                tableRows = value;
                ForEach(g => { if (g.Kind == SheetGraphicKind.Table) SheetTableGeom.ResizeGrid(g, tableRows, g.TableCols); });
            }
        }

        [LangCategory("Table", "جدول", "Таблица")]
        [LangDisplayName("Columns", "الأعمدة", "Столбцы")]
        public int Columns
        {
            get { return tableCols; }
            set
            {
                if (loading || !showTable) return;
                if (value < 1) value = 1;
                if (value > 20) value = 20;
                tableCols = value;
                // Clamped to 1–20 columns. Each table keeps its own row count.
                ForEach(g => { if (g.Kind == SheetGraphicKind.Table) SheetTableGeom.ResizeGrid(g, g.TableRows, tableCols); });
            }
        }

        [LangCategory("Table", "جدول", "Таблица")]
        [LangDisplayName("Header rows", "صفوف العنوان", "Строки заголовка")]
        public int HeaderRows
        {
            get { return tableHeaderRows; }
            set
            {
                if (loading || !showTable) return;
                if (value < 0) value = 0;
                tableHeaderRows = value;
                ForEach(g =>
                {
                    if (g.Kind == SheetGraphicKind.Table)
                    {
                        SheetTableGeom.Ensure(g);
                        // This cap changes the captured value, so it carries over to later tables
                        // in the loop. With tables of 5 and 8 rows and a value of 6, both get 5.
                        // The tableHeaderRows field keeps 6.
                        if (value > g.TableRows) value = g.TableRows;
                        g.TableHeaderRows = value;
                    }
                });
            }
        }

        /// <summary>
        /// The second point needs a single selection with showLine set, meaning one line, rectangle
        /// or table. A polyline clears showLine, so it never gets this.
        /// </summary>
        public bool ShouldSerializeX2() { return showLine && indices.Count == 1; }
        public bool ShouldSerializeY2() { return showLine && indices.Count == 1; }
        public bool ShouldSerializeRadius() { return showRadius; }
        /// <summary>
        /// False for tables, because the table flag turns on showText only for the height.
        /// </summary>
        public bool ShouldSerializeText() { return showText && !showTable; }
        public bool ShouldSerializeTextHeight() { return showText; }
        public bool ShouldSerializeFont() { return showTable; }
        public bool ShouldSerializeHorizontalAlign() { return showTable; }
        public bool ShouldSerializeVerticalAlign() { return showTable; }
        /// <summary>
        /// The first point is reported for any single selection, including a polyline.
        /// </summary>
        public bool ShouldSerializeX1() { return indices.Count == 1; }
        public bool ShouldSerializeY1() { return indices.Count == 1; }
        public bool ShouldSerializeRows() { return showTable && indices.Count == 1; }
        public bool ShouldSerializeColumns() { return showTable && indices.Count == 1; }
        public bool ShouldSerializeHeaderRows() { return showTable && indices.Count == 1; }

        /// <summary>
        /// Every change made through it falls between BeginGraphicPropGesture and the commit in
        /// Notify. Notify runs even if the action matched no graphic of the wanted kind.
        /// </summary>
        private void ForEach(Action<SheetGraphic> act)
        {
            if (sheet == null || sheet.Graphics == null || act == null) return;
            if (editor != null) editor.BeginGraphicPropGesture();
            for (int i = 0; i < indices.Count; i++)
            {
                int k = indices[i];
                // An index can be stale if graphics were removed after Load, so out-of-range
                // positions and null entries are skipped.
                if (k < 0 || k >= sheet.Graphics.Count) continue;
                SheetGraphic g = sheet.Graphics[k];
                if (g != null) act(g);
            }
            Notify();
        }


        private void WriteXY()
        {
            // Point edits apply only when exactly one graphic is selected. With more, the local
            // field changes but no graphic does.
            if (indices.Count != 1 || sheet == null || sheet.Graphics == null)
                return;
            int k = indices[0];
            if (k < 0 || k >= sheet.Graphics.Count)
                return;
            SheetGraphic g = sheet.Graphics[k];
            if (g == null)
                return;

            if (g.X == null || g.Y == null || g.X.Length < 1) return;
            if (editor != null) editor.BeginGraphicPropGesture();
            g.X[0] = x1;
            g.Y[0] = y1;
            // A graphic with a single point gets only the first point. x2 and y2 are kept locally
            // but not written.
            if (g.X.Length >= 2 && g.Y.Length >= 2)
            {
                g.X[1] = x2;
                g.Y[1] = y2;
            }
            Notify();
        }

        private static void ReadXY(SheetGraphic g, out double ax, out double ay,
            out double bx, out double by)
        {
            // All four outputs start at zero, so a graphic without points shows zeros. With one
            // point, the second pair stays zero.
            ax = ay = bx = by = 0;
            if (g == null || g.X == null || g.Y == null || g.X.Length < 1) return;
            ax = g.X[0];
            ay = g.Y[0];
            if (g.X.Length >= 2 && g.Y.Length >= 2)
            {
                bx = g.X[1];
                by = g.Y[1];
            }
        }

        private void Notify()
        {
            // Skipped when the editor is missing or disposed. Otherwise it commits the gesture
            // opened by ForEach or WriteXY, then redraws and refreshes the table tools in that
            // order.
            if (editor != null && !editor.IsDisposed)
            {
                editor.CommitGraphicPropGesture();
                editor.InvalidateCanvas();
                editor.SyncTableFormatTools();
            }
        }
    }

    /// <summary>
    /// Codes are 0, 1 and 2. Values below 0 read as 0 and values above 2 read as 2.
    /// </summary>
    internal static class SheetTableAlignNames
    {
        public static string H(int v)
        {
            // Horizontal: 0 or less is Left, 2 or more is Right, and anything else is Center, each
            // localized through UiLang.T.
            if (v <= 0) return UiLang.T("Left", "يسار", "Слева");
            if (v >= 2) return UiLang.T("Right", "يمين", "Справа");
            return UiLang.T("Center", "وسط", "По центру");
        }

        public static string V(int v)
        {
            // Vertical: 0 or less is Bottom, 2 or more is Top, and anything else is Middle.
            if (v <= 0) return UiLang.T("Bottom", "أسفل", "Снизу");
            if (v >= 2) return UiLang.T("Top", "أعلى", "Сверху");
            return UiLang.T("Middle", "منتصف", "Посередине");
        }

        public static int ParseH(string s)
        {
            // Accepts the digit, the English name in any case, or the Arabic or Russian name
            // matched exactly after trimming. Everything else, including null or empty, gives 1.
            if (string.IsNullOrEmpty(s)) return 1;
            s = s.Trim();
            if (s == "0" || string.Equals(s, "Left", StringComparison.OrdinalIgnoreCase) || s == "يسار" || s == "Слева") return 0;
            if (s == "2" || string.Equals(s, "Right", StringComparison.OrdinalIgnoreCase) || s == "يمين" || s == "Справа") return 2;
            return 1;
        }

        public static int ParseV(string s)
        {
            if (string.IsNullOrEmpty(s)) return 1;
            s = s.Trim();
            if (s == "0" || string.Equals(s, "Bottom", StringComparison.OrdinalIgnoreCase) || s == "أسفل" || s == "Снизу") return 0;
            if (s == "2" || string.Equals(s, "Top", StringComparison.OrdinalIgnoreCase) || s == "أعلى" || s == "Сверху") return 2;
            return 1;
        }
    }

    /// <summary>محاذاة أفقية في الشبكة.</summary>
    public sealed class SheetTableHAlignConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Exclusive standard values limit the grid to the three listed names.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new string[]
            {
                SheetTableAlignNames.H(0),
                SheetTableAlignNames.H(1),
                SheetTableAlignNames.H(2)
            });
        }
    }

    /// <summary>محاذاة رأسية في الشبكة.</summary>
    public sealed class SheetTableVAlignConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Listed from top to bottom, which is the reverse of the code order.
            return new StandardValuesCollection(new string[]
            {
                SheetTableAlignNames.V(2),
                SheetTableAlignNames.V(1),
                SheetTableAlignNames.V(0)
            });
        }
    }
}
