/*
 * Builds, repairs, edits, hit-tests and draws table graphics on a sheet, all through the fields of
 * SheetGraphic. Ensure is the central step, and nearly every public method calls it first.
 * Afterwards the counts are at least one and the size and cell arrays match them. The corners are
 * also ordered with X[0] ≤ X[1] and Y[0] ≥ Y[1], and the sizes add up to the corner box. Insert
 * and delete change sizes, cells and the bottom-right corner together so that this still holds,
 * and grips map drag positions back onto the same fields.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Geometry and editing of table graphics on a sheet (paper mm, Y up). X[0], Y[0] is the
    /// top-left corner and X[1], Y[1] the bottom-right one; ColWidths and RowHeights (mm) split
    /// that box, row 0 at the top. The first TableHeaderRows rows are title rows spanning the whole
    /// width; their text is kept in column 0. Cells hold TableRows × TableCols texts, row by row.
    /// Grips: 0 the top-left corner (moves the table), 1 the bottom-right corner (resizes it), then
    /// one per inner column line and one per inner row line.
    /// </summary>
    public static class SheetTableGeom
    {
        /// <summary>
        /// Width used for new columns when no valid width is known, and for tables created by a
        /// short drag.
        /// </summary>
        private const double DefaultColWidth = 25.0;
        /// <summary>
        /// Smallest cell width or height in mm. It limits grip drags and detects a corner box too
        /// small for its cells.
        /// </summary>
        private const double MinCellSize = 2.0;
        private const string Layer = "GRAPHICS";

        public static bool IsTable(SheetGraphic g)
        {
            return g != null && g.Kind == SheetGraphicKind.Table;
        }

        /// <summary>
        /// A table filling the dragged box; a drag smaller than a few millimetres gets default cell
        /// sizes from the top-left click.
        /// </summary>
        public static SheetGraphic Create(double x1, double y1, double x2, double y2,
            int rows, int cols, int headerRows, double textHeight)
        {
            if (rows < 1) rows = 1;
            if (cols < 1) cols = 1;
            // Text heights of 0.4 mm or less fall back to 3 mm. Rows default to 2.2 × the text
            // height, at least 2 mm, so 3 mm text gives 6.6 mm rows.
            if (textHeight <= 0.4) textHeight = 3.0;
            double left = Math.Min(x1, x2), right = Math.Max(x1, x2);
            double top = Math.Max(y1, y2), bottom = Math.Min(y1, y2);
            double rowH = Math.Max(textHeight * 2.2, MinCellSize);
            // A drag under 5 mm wide keeps x1 as the left edge and gives each column 25 mm, so 4
            // columns make a 100 mm table; a short vertical drag likewise hangs the rows below y1.
            if (right - left < 5.0) { left = x1; right = left + cols * DefaultColWidth; }
            if (top - bottom < 5.0) { top = y1; bottom = top - rows * rowH; }
            var g = new SheetGraphic
            {
                Kind = SheetGraphicKind.Table,
                X = new[] { left, right },
                Y = new[] { top, bottom },
                TextHeight = textHeight,
                TableRows = rows,
                TableCols = cols,
                TableHeaderRows = Math.Max(0, Math.Min(headerRows, rows)),
                ColWidths = Fill(cols, (right - left) / cols),
                RowHeights = Fill(rows, (top - bottom) / rows),
                Cells = new string[rows * cols]
            };
            // Cells start as empty strings, so no cell is ever null.
            for (int i = 0; i < g.Cells.Length; i++) g.Cells[i] = "";
            return g;
        }

        private static double[] Fill(int n, double v)
        {
            var a = new double[n];
            for (int i = 0; i < n; i++) a[i] = v;
            return a;
        }

        /// <summary>
        /// Makes a table consistent: at least one row and column, arrays of the right length,
        /// positive sizes, corners ordered, and sizes scaled to fill the corner box (so an edited
        /// corner resizes the cells).
        /// </summary>
        public static void Ensure(SheetGraphic g)
        {
            if (!IsTable(g)) return;
            // The counts are fixed first because the array lengths below depend on them; title
            // rows are clamped to between 0 and the row count.
            if (g.TableRows < 1) g.TableRows = 1;
            if (g.TableCols < 1) g.TableCols = 1;
            if (g.TableHeaderRows < 0) g.TableHeaderRows = 0;
            if (g.TableHeaderRows > g.TableRows) g.TableHeaderRows = g.TableRows;
            if (g.TextHeight <= 0.4) g.TextHeight = 3.0;
            double rowDefault = Math.Max(g.TextHeight * 2.2, MinCellSize);

            // Missing, non-positive or NaN sizes take the average of the valid ones.
            g.ColWidths = Resize(g.ColWidths, g.TableCols, DefaultColWidth);
            g.RowHeights = Resize(g.RowHeights, g.TableRows, rowDefault);
            // When the length is wrong, texts are kept by flat index, not by row and column;
            // ResizeGrid remaps them itself before this runs.
            int cn = g.TableRows * g.TableCols;
            if (g.Cells == null || g.Cells.Length != cn)
            {
                var cells = new string[cn];
                for (int i = 0; i < cn; i++)
                    cells[i] = g.Cells != null && i < g.Cells.Length && g.Cells[i] != null ? g.Cells[i] : "";
                g.Cells = cells;
            }
            // Null entries in an array of the right length become empty strings.
            for (int i = 0; i < g.Cells.Length; i++) if (g.Cells[i] == null) g.Cells[i] = "";

            double sumW = Sum(g.ColWidths), sumH = Sum(g.RowHeights);
            // Without two corners, the box is rebuilt from the sizes, hanging down and right from
            // the first corner or the origin. The method returns without scaling, since box and
            // sizes already agree.
            if (g.X == null || g.Y == null || g.X.Length < 2 || g.Y.Length < 2)
            {
                double x0 = g.X != null && g.X.Length > 0 ? g.X[0] : 0;
                double y0 = g.Y != null && g.Y.Length > 0 ? g.Y[0] : 0;
                g.X = new[] { x0, x0 + sumW };
                g.Y = new[] { y0, y0 - sumH };
                return;
            }
            // An edit may have swapped the corners; ordering them here lets all later code treat
            // X[0] as left and Y[0] as top.
            double left = Math.Min(g.X[0], g.X[1]), right = Math.Max(g.X[0], g.X[1]);
            double top = Math.Max(g.Y[0], g.Y[1]), bottom = Math.Min(g.Y[0], g.Y[1]);
            // A box narrower than 2 mm per column is ignored and its width is taken from the
            // sizes; the same applies to the height.
            if (right - left < g.TableCols * MinCellSize) right = left + sumW;
            if (top - bottom < g.TableRows * MinCellSize) bottom = top - sumH;
            // Scaling makes the sizes fill the box while keeping their proportions: widths 20 and
            // 30 (sum 50) in a 100 mm box become 40 and 60.
            Scale(g.ColWidths, (right - left) / sumW);
            Scale(g.RowHeights, (top - bottom) / sumH);
            g.X[0] = left; g.X[1] = right;
            g.Y[0] = top; g.Y[1] = bottom;
            // Selection indices are clamped only from above, so negative values stay as they are.
            if (g.TableSelRow >= g.TableRows) g.TableSelRow = g.TableRows - 1;
            if (g.TableSelCol >= g.TableCols) g.TableSelCol = g.TableCols - 1;
        }

        private static double[] Resize(double[] a, int n, double fallback)
        {
            var r = new double[n];
            double avg = 0;
            int cnt = 0;
            if (a != null)
                foreach (double v in a) if (v > 0 && !double.IsNaN(v)) { avg += v; cnt++; }
            // For example, [10, 0, 20] resized to 4 entries averages the valid 10 and 20 to 15,
            // giving [10, 15, 20, 15]; with no valid entry every slot gets the fallback.
            avg = cnt > 0 ? avg / cnt : fallback;
            for (int i = 0; i < n; i++)
                r[i] = a != null && i < a.Length && a[i] > 0 && !double.IsNaN(a[i]) ? a[i] : avg;
            return r;
        }

        private static double Sum(double[] a)
        {
            double s = 0;
            foreach (double v in a) s += v;
            // A zero or empty sum returns 1, so callers dividing by it never divide by zero.
            return s > 1e-9 ? s : 1.0;
        }

        private static void Scale(double[] a, double f)
        {
            // A non-positive or NaN factor leaves the sizes unchanged.
            if (double.IsNaN(f) || f <= 0) return;
            for (int i = 0; i < a.Length; i++) a[i] *= f;
        }

        /// <summary>Changes the row and column counts; cells keep their texts and the table its size.</summary>
        public static void ResizeGrid(SheetGraphic g, int rows, int cols)
        {
            if (!IsTable(g)) return;
            // Ensure runs first so that Cells matches TableRows × TableCols before any text is
            // copied.
            Ensure(g);
            if (rows < 1) rows = 1;
            if (cols < 1) cols = 1;
            var cells = new string[rows * cols];
            // Texts are copied by row and column because the flat index depends on the column
            // count: cell (1, 0) is entry 3 with three columns but entry 2 with two. Cells outside
            // the old grid start empty.
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    cells[r * cols + c] = r < g.TableRows && c < g.TableCols ? g.Cells[r * g.TableCols + c] : "";
            // New rows and columns take the average of the existing sizes before the scaling
            // below.
            g.ColWidths = Resize(g.ColWidths, cols, DefaultColWidth);
            g.RowHeights = Resize(g.RowHeights, rows, g.TextHeight * 2.2);
            g.TableRows = rows;
            g.TableCols = cols;
            g.Cells = cells;
            // The box stays, so the new cell sizes are scaled into it.
            Ensure(g);
        }

        public static string GetCell(SheetGraphic g, int row, int col)
        {
            // Reads without calling Ensure, so it also works on a table not yet repaired, and
            // returns "" for any index outside the grid or the array.
            if (!IsTable(g) || g.Cells == null || row < 0 || col < 0 || row >= g.TableRows || col >= g.TableCols) return "";
            int i = row * g.TableCols + col;
            return i < g.Cells.Length ? g.Cells[i] ?? "" : "";
        }

        public static void SetCell(SheetGraphic g, int row, int col, string text)
        {
            if (!IsTable(g)) return;
            // Ensure first, so the array is long enough for the write.
            Ensure(g);
            if (row < 0 || col < 0 || row >= g.TableRows || col >= g.TableCols) return;
            // Title rows keep their text in column 0.
            if (row < g.TableHeaderRows) col = 0;
            g.Cells[row * g.TableCols + col] = text ?? "";
        }

        /// <summary>Cell box: left, top, right, bottom. Title rows span the whole width.</summary>
        public static bool TryCellRect(SheetGraphic g, int row, int col, out double x0, out double topY, out double x1, out double bottomY)
        {
            x0 = topY = x1 = bottomY = 0;
            if (!IsTable(g)) return false;
            Ensure(g);
            if (row < 0 || col < 0 || row >= g.TableRows || col >= g.TableCols) return false;
            // The cell's top is found by walking down from the top edge through the heights of the
            // rows above it.
            topY = g.Y[0];
            for (int r = 0; r < row; r++) topY -= g.RowHeights[r];
            bottomY = topY - g.RowHeights[row];
            if (row < g.TableHeaderRows)
            {
                x0 = g.X[0];
                x1 = g.X[1];
                return true;
            }
            x0 = g.X[0];
            for (int c = 0; c < col; c++) x0 += g.ColWidths[c];
            x1 = x0 + g.ColWidths[col];
            return true;
        }

        public static bool TryHitCell(SheetGraphic g, double x, double y, out int row, out int col)
        {
            row = col = -1;
            if (!IsTable(g)) return false;
            Ensure(g);
            // Points outside the box return false; this test relies on Ensure having ordered the
            // corners.
            if (x < g.X[0] || x > g.X[1] || y > g.Y[0] || y < g.Y[1]) return false;
            double yy = g.Y[0];
            for (int r = 0; r < g.TableRows; r++)
            {
                yy -= g.RowHeights[r];
                // Takes the first row whose bottom line is at or below y, so a point exactly on a
                // row line goes to the upper row; the last row catches anything left over from
                // rounding.
                if (y >= yy || r == g.TableRows - 1) { row = r; break; }
            }
            if (row < g.TableHeaderRows)
            {
                col = 0;
                return true;
            }
            double xx = g.X[0];
            for (int c = 0; c < g.TableCols; c++)
            {
                xx += g.ColWidths[c];
                // Likewise, a point on a column line belongs to the column on its left.
                if (x <= xx || c == g.TableCols - 1) { col = c; break; }
            }
            return true;
        }

        /// <summary>
        /// The cell reached from the selected one by a step: columns wrap to the next or previous
        /// row, rows stop at the table ends; title rows count as one cell.
        /// </summary>
        public static void StepCell(SheetGraphic g, int dRow, int dCol, out int row, out int col)
        {
            row = col = 0;
            if (!IsTable(g)) return;
            Ensure(g);
            row = Math.Max(0, Math.Min(g.TableRows - 1, g.TableSelRow));
            col = Math.Max(0, Math.Min(g.TableCols - 1, g.TableSelCol));
            // Column steps run first, then row steps, and both may apply in one call.
            if (dCol != 0)
            {
                int width = row < g.TableHeaderRows ? 1 : g.TableCols;
                col += dCol;
                // For example, with three columns and no title rows, a selection at row 0, column
                // 2 stepped by dCol +1 reaches column 3, which wraps to row 1, column 0. A title
                // row has width 1, so one step crosses it. On the last row nothing wraps, and the
                // clamp below holds the last column.
                while (col >= width && row < g.TableRows - 1) { col -= width; row++; width = row < g.TableHeaderRows ? 1 : g.TableCols; }
                while (col < 0 && row > 0) { row--; width = row < g.TableHeaderRows ? 1 : g.TableCols; col += width; }
                col = Math.Max(0, Math.Min(width - 1, col));
            }
            // Row steps stop at the first and last row without wrapping.
            if (dRow != 0) row = Math.Max(0, Math.Min(g.TableRows - 1, row + dRow));
            // Landing on a title row always selects its single cell.
            if (row < g.TableHeaderRows) col = 0;
        }

        public static void Move(SheetGraphic g, double dx, double dy)
        {
            // Moves both corners and leaves the sizes alone, so the whole grid travels with the
            // box.
            if (!IsTable(g) || g.X == null || g.Y == null) return;
            for (int i = 0; i < g.X.Length; i++) g.X[i] += dx;
            for (int i = 0; i < g.Y.Length; i++) g.Y[i] += dy;
        }

        /// <summary>Adds a row like row r before or after it; the table grows downward.</summary>
        public static void InsertRow(SheetGraphic g, int r, bool after)
        {
            if (!IsTable(g)) return;
            Ensure(g);
            r = Math.Max(0, Math.Min(g.TableRows - 1, r));
            int at = after ? r + 1 : r;
            // The new row copies the height of row r.
            double h = g.RowHeights[r];
            var heights = new List<double>(g.RowHeights);
            heights.Insert(at, h);
            var cells = new List<string>(g.Cells);
            // Inserting cols blanks at the same index places a whole empty row at row at and
            // pushes later rows down.
            for (int c = 0; c < g.TableCols; c++) cells.Insert(at * g.TableCols, "");
            // A row inserted within or above the title rows joins them, so existing titles stay
            // titles.
            if (at < g.TableHeaderRows) g.TableHeaderRows++;
            g.TableRows++;
            g.RowHeights = heights.ToArray();
            g.Cells = cells.ToArray();
            // Lowering the bottom corner by exactly the new height keeps the sizes summing to the
            // box, so no rescale is needed.
            g.Y[1] -= h;
            g.TableSelRow = at;
        }

        /// <summary>Adds a column like column c before or after it; the table grows to the right.</summary>
        public static void InsertCol(SheetGraphic g, int c, bool after)
        {
            if (!IsTable(g)) return;
            Ensure(g);
            c = Math.Max(0, Math.Min(g.TableCols - 1, c));
            int at = after ? c + 1 : c;
            double w = g.ColWidths[c];
            var widths = new List<double>(g.ColWidths);
            widths.Insert(at, w);
            int cols = g.TableCols + 1;
            var cells = new string[g.TableRows * cols];
            // Each new column k reads old column k left of the insert point and old column k − 1
            // right of it, with column at left empty; inserting at 1 into A B gives A, "", B.
            for (int r = 0; r < g.TableRows; r++)
                for (int k = 0; k < cols; k++)
                    cells[r * cols + k] = k == at ? "" : g.Cells[r * g.TableCols + (k < at ? k : k - 1)];
            g.TableCols = cols;
            g.ColWidths = widths.ToArray();
            g.Cells = cells;
            // The right edge grows by the copied width, so the sizes still fill the box.
            g.X[1] += w;
            g.TableSelCol = at;
        }

        /// <summary>Removes row r (never the last one left); the table shrinks.</summary>
        public static void DeleteRow(SheetGraphic g, int r)
        {
            if (!IsTable(g)) return;
            Ensure(g);
            // The last remaining row is never deleted, and an out-of-range index does nothing.
            if (g.TableRows <= 1 || r < 0 || r >= g.TableRows) return;
            double h = g.RowHeights[r];
            var heights = new List<double>(g.RowHeights);
            heights.RemoveAt(r);
            var cells = new List<string>(g.Cells);
            // Row r's texts are the cols consecutive entries starting at r × cols.
            cells.RemoveRange(r * g.TableCols, g.TableCols);
            // Deleting a title row reduces the title count.
            if (r < g.TableHeaderRows) g.TableHeaderRows--;
            g.TableRows--;
            g.RowHeights = heights.ToArray();
            g.Cells = cells.ToArray();
            // The bottom edge rises by the removed height, keeping sizes and box in step.
            g.Y[1] += h;
            if (g.TableSelRow >= g.TableRows) g.TableSelRow = g.TableRows - 1;
        }

        /// <summary>Removes column c (never the last one left); the table shrinks.</summary>
        public static void DeleteCol(SheetGraphic g, int c)
        {
            if (!IsTable(g)) return;
            Ensure(g);
            if (g.TableCols <= 1 || c < 0 || c >= g.TableCols) return;
            double w = g.ColWidths[c];
            var widths = new List<double>(g.ColWidths);
            widths.RemoveAt(c);
            int cols = g.TableCols - 1;
            var cells = new string[g.TableRows * cols];
            // Each new column k reads old column k before c and old column k + 1 after it.
            for (int r = 0; r < g.TableRows; r++)
                for (int k = 0; k < cols; k++)
                    cells[r * cols + k] = g.Cells[r * g.TableCols + (k < c ? k : k + 1)];
            // Title text lives in column 0; removing it moves the next column's text there.
            g.TableCols = cols;
            g.ColWidths = widths.ToArray();
            g.Cells = cells;
            g.X[1] -= w;
            if (g.TableSelCol >= g.TableCols) g.TableSelCol = g.TableCols - 1;
        }

        /// <summary>
        /// Grid lines, the texts, and for a selected table its selected cell drawn dashed.
        /// </summary>
        public static void Draw(ISheetCanvas c, SheetGraphic g, bool selected)
        {
            if (c == null || !IsTable(g)) return;
            Ensure(g);
            // Ink 5 for a selected table, else the graphic's colour, or 7 when it has none. Texts
            // follow the same colour rule but never use the selection ink.
            int ink = selected ? 5 : (g.Color > 0 ? g.Color : 7);
            double left = g.X[0], right = g.X[1], top = g.Y[0], bottom = g.Y[1];

            c.Line(left, top, right, top, ink, Layer);
            c.Line(left, bottom, right, bottom, ink, Layer);
            c.Line(left, top, left, bottom, ink, Layer);
            c.Line(right, top, right, bottom, ink, Layer);

            // Row lines across the whole width.
            double y = top;
            // Only the inner row lines are drawn here, since the outline already gave the top and
            // bottom.
            for (int r = 0; r < g.TableRows - 1; r++)
            {
                y -= g.RowHeights[r];
                c.Line(left, y, right, y, ink, Layer);
            }
            // Column lines only below the title rows.
            double bodyTop = top;
            // bodyTop is the bottom of the title rows, so column lines start there and never cut a
            // title; when every row is a title, no column lines are drawn.
            for (int r = 0; r < g.TableHeaderRows; r++) bodyTop -= g.RowHeights[r];
            if (g.TableHeaderRows < g.TableRows)
            {
                double x = left;
                for (int k = 0; k < g.TableCols - 1; k++)
                {
                    x += g.ColWidths[k];
                    c.Line(x, bodyTop, x, bottom, ink, Layer);
                }
            }

            string font = string.IsNullOrWhiteSpace(g.TableFontName) ? "Tahoma" : g.TableFontName;
            int textInk = g.Color > 0 ? g.Color : 7;
            for (int r = 0; r < g.TableRows; r++)
            {
                bool title = r < g.TableHeaderRows;
                // Title rows draw only column 0, whose box from TryCellRect spans the full width.
                int cols = title ? 1 : g.TableCols;
                for (int k = 0; k < cols; k++)
                {
                    string text = GetCell(g, r, k);
                    if (string.IsNullOrEmpty(text)) continue;
                    double x0, ty, x1, by;
                    // The box is handed to TextInBox as left, bottom, right, top, a different
                    // order from TryCellRect's left, top, right, bottom.
                    if (!TryCellRect(g, r, k, out x0, out ty, out x1, out by)) continue;
                    // Title rows are centred and a little larger.
                    c.TextInBox(text, x0, by, x1, ty, title ? g.TextHeight * 1.15 : g.TextHeight, textInk, Layer, font,
                        title ? 1 : g.TableHAlign, g.TableVAlign);
                }
            }

            // A title row's selection box spans the full width, because TryCellRect returns the
            // whole row for it.
            if (selected && g.TableSelRow >= 0 && g.TableSelCol >= 0)
            {
                double x0, ty, x1, by;
                if (TryCellRect(g, g.TableSelRow, g.TableSelCol, out x0, out ty, out x1, out by))
                {
                    c.Line(x0, ty, x1, ty, 5, Layer, true);
                    c.Line(x1, ty, x1, by, 5, Layer, true);
                    c.Line(x1, by, x0, by, 5, Layer, true);
                    c.Line(x0, by, x0, ty, 5, Layer, true);
                }
            }
        }

        /// <summary>Corners and the ends of the inner grid lines.</summary>
        public static void CollectSnap(SheetGraphic g, List<double> xs, List<double> ys)
        {
            // Snap points are the four corners, then both ends of each inner line; column lines
            // end at the top edge even where title rows hide them.
            if (!IsTable(g) || xs == null || ys == null) return;
            Ensure(g);
            double left = g.X[0], right = g.X[1], top = g.Y[0], bottom = g.Y[1];
            xs.Add(left); ys.Add(top);
            xs.Add(right); ys.Add(top);
            xs.Add(right); ys.Add(bottom);
            xs.Add(left); ys.Add(bottom);
            double y = top;
            for (int r = 0; r < g.TableRows - 1; r++)
            {
                y -= g.RowHeights[r];
                xs.Add(left); ys.Add(y);
                xs.Add(right); ys.Add(y);
            }
            double x = left;
            for (int k = 0; k < g.TableCols - 1; k++)
            {
                x += g.ColWidths[k];
                xs.Add(x); ys.Add(top);
                xs.Add(x); ys.Add(bottom);
            }
        }

        public static bool FullyInside(SheetGraphic g, double minX, double maxX, double minY, double maxY)
        {
            if (!IsTable(g)) return false;
            Ensure(g);
            // These comparisons rely on Ensure's corner order, with X[0] as left and Y[0] as top.
            return g.X[0] >= minX && g.X[1] <= maxX && g.Y[1] >= minY && g.Y[0] <= maxY;
        }

        public static bool Crosses(SheetGraphic g, double minX, double maxX, double minY, double maxY)
        {
            if (!IsTable(g)) return false;
            Ensure(g);
            // Box overlap test that also counts a rectangle merely touching an edge.
            return g.X[1] >= minX && g.X[0] <= maxX && g.Y[0] >= minY && g.Y[1] <= maxY;
        }

        /// <summary>0 inside the table, else the distance to its outline.</summary>
        public static double Distance(SheetGraphic g, double x, double y)
        {
            // A non-table gets a very large distance.
            if (!IsTable(g)) return 1e9;
            Ensure(g);
            // The gap outside the box on each axis, 0 within its range; a point 3 mm to the right
            // and 4 mm above gives 5.
            double dx = Math.Max(0, Math.Max(g.X[0] - x, x - g.X[1]));
            double dy = Math.Max(0, Math.Max(g.Y[1] - y, y - g.Y[0]));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static int GripCount(SheetGraphic g)
        {
            if (!IsTable(g)) return 0;
            Ensure(g);
            // For example, 3 rows and 4 columns give 2 + 3 + 2 = 7 grips: 0 and 1 are the corners,
            // 2 to 4 the column lines and 5 to 6 the row lines.
            return 2 + (g.TableCols - 1) + (g.TableRows - 1);
        }

        public static bool TryGrip(SheetGraphic g, int index, out double x, out double y)
        {
            x = y = 0;
            if (!IsTable(g)) return false;
            Ensure(g);
            if (index == 0) { x = g.X[0]; y = g.Y[0]; return true; }
            if (index == 1) { x = g.X[1]; y = g.Y[1]; return true; }
            int k = index - 2;
            // Column grips sit where their line meets the top edge, and row grips, handled below,
            // where theirs meets the left edge.
            if (k < g.TableCols - 1)
            {
                x = g.X[0];
                for (int c = 0; c <= k; c++) x += g.ColWidths[c];
                y = g.Y[0];
                return true;
            }
            k -= g.TableCols - 1;
            if (k < g.TableRows - 1)
            {
                y = g.Y[0];
                for (int r = 0; r <= k; r++) y -= g.RowHeights[r];
                x = g.X[0];
                return true;
            }
            // An index past the last grip yields nothing.
            return false;
        }

        /// <summary>
        /// Drags grip index to (x, y): the top-left corner moves the table, the bottom-right corner
        /// scales all cells, an inner line moves between its two neighbours.
        /// </summary>
        public static void ApplyGrip(SheetGraphic g, int index, double x, double y)
        {
            if (!IsTable(g)) return;
            Ensure(g);
            if (index == 0)
            {
                // Moves the whole table so its top-left corner lands on the point.
                Move(g, x - g.X[0], y - g.Y[0]);
                return;
            }
            if (index == 1)
            {
                // Every cell keeps at least 2 mm; the corner then defines the box that Ensure
                // scales all sizes into.
                g.X[1] = Math.Max(x, g.X[0] + g.TableCols * MinCellSize);
                g.Y[1] = Math.Min(y, g.Y[0] - g.TableRows * MinCellSize);
                Ensure(g);
                return;
            }
            int k = index - 2;
            if (k < g.TableCols - 1)
            {
                double start = g.X[0];
                for (int c = 0; c < k; c++) start += g.ColWidths[c];
                double pair = g.ColWidths[k] + g.ColWidths[k + 1];
                // Only the two cells beside the line change, so the table size stays the same. For
                // example, widths 20 and 30 starting at 0 and dragged to x 45 give 45 and 5, while
                // x 49 is held at 48 and 2.
                double w = Math.Max(MinCellSize, Math.Min(pair - MinCellSize, x - start));
                g.ColWidths[k] = w;
                g.ColWidths[k + 1] = pair - w;
                return;
            }
            k -= g.TableCols - 1;
            if (k < g.TableRows - 1)
            {
                double start = g.Y[0];
                for (int r = 0; r < k; r++) start -= g.RowHeights[r];
                double pair = g.RowHeights[k] + g.RowHeights[k + 1];
                // Y falls downward, so the new height is start − y, clamped in the same way.
                double h = Math.Max(MinCellSize, Math.Min(pair - MinCellSize, start - y));
                g.RowHeights[k] = h;
                g.RowHeights[k + 1] = pair - h;
            }
        }
    }
}
