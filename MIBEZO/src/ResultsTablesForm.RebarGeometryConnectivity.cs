/*
 * Fills one shared DataGridView, MSFlex1, with one of several read-only tables built from the
 * model: beam and column rebar data, stories, grid lines, joint coordinates and beam or column
 * connectivity. Every method first resets the grid in the same order: selection mode, column
 * count, non-sortable columns, cleared rows, 80-pixel widths, then headers. Only after that does
 * it add rows, so each call fully replaces whatever table was shown before. The rebar tables read
 * sections and materials through the store access classes. The other tables read stories, joints
 * and frames through StructuralModelAnalysisBridge or grid lines through GridStoreAccess. The
 * story-grouped tables walk story indices from the top down and match Z values against story
 * levels.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {

        private void Concrete_Beam_Rebar_Data()
        {
            // With RowHeaderSelect, clicking a row header selects the whole row, while clicking a
            // cell selects only that cell.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Setting ColumnCount rebuilds the column set. Sort modes and widths are applied after
            // it so they reach every column.
            this.MSFlex1.ColumnCount = 10;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Rows are cleared before the headers are set, so switching between tables never mixes
            // old rows into the new layout.
            this.MSFlex1.Rows.Clear();
            // Every column gets the same fixed width of 80 pixels, whatever its header length.
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            // Headers are assigned by position, so the value order passed to Rows.Add further down
            // must match this column order.
            this.MSFlex1.Columns[0].HeaderText = "Frame Property";
            this.MSFlex1.Columns[1].HeaderText = "Long. Rebar Material";
            this.MSFlex1.Columns[2].HeaderText = "Tran. Rebar Material";
            this.MSFlex1.Columns[3].HeaderText = "Long. Configuration";
            // The unit is placed on a second line of the header text through Environment.NewLine.
            this.MSFlex1.Columns[4].HeaderText = "Top Cover" + Environment.NewLine + "mm";
            this.MSFlex1.Columns[5].HeaderText = "Bottom Cover" + Environment.NewLine + "mm";
            this.MSFlex1.Columns[6].HeaderText = "Top Area I-end" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[7].HeaderText = "Top Area J-end" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[8].HeaderText = "Bottom Area I-end" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[9].HeaderText = "Bottom Area J-end" + Environment.NewLine + "mm²";
            // Declared once, outside the section loop, so its value survives from one listed
            // section to the next.
            string configuration = "";
            // Counts only materials whose MType is 0, and so gives the next free slot in
            // materialNames. For example, if materials 1 to 4 have MType 0, 1, 0, 0, their names
            // land in slots 1, 2 and 3, and slot 4 stays null.
            int materialCount = 0;
            // The array is indexed from 1 by the count of materials whose MType is 0, not by the
            // material index. A rebar material number is therefore looked up by its position among
            // those materials, and slot 0 stays null.
            string[] materialNames = new string[Material.Number + 1];
            for (int materialIndex = 1; materialIndex <= Material.Number; ++materialIndex)
            {
                // The type check goes through EnsureMaterial, while the name is read through a
                // separate TryGetMaterial call.
                if (MaterialStoreAccess.EnsureMaterial(materialIndex).MType == 0)
                {
                    ++materialCount;
                    // A material that passes the type check but cannot be fetched still takes a
                    // slot, stored as an empty string. This keeps the positions of later materials
                    // unchanged.
                    materialNames[materialCount] = MaterialStoreAccess.TryGetMaterial(materialIndex, out var material) && material != null
                        ? material.Name
                        : string.Empty;
                }
            }
            // Sections are numbered from 1 to Section.Number inclusive, and every one is checked
            // against the beam design type.
            for (int sectionIndex = 1; sectionIndex <= Section.Number; ++sectionIndex)
            {
                // Only sections with DesignType 2 are listed as beams. Sections with DesignType 1
                // go to the column table.
                if (SectionStoreAccess.EnsureSection(sectionIndex).DesignType == 2)
                {
                    // The configuration is set by a chain of independent checks with no reset per
                    // section. A designation that matches none of them keeps the text from the
                    // previous listed section, or stays empty for the first one.
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "R")
                        configuration = "Rectangular";
                    // Designation is compared with the string == operator, which is an exact,
                    // case-sensitive match, so a lowercase code matches none of these checks.
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "T")
                        configuration = "Tee Section";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "L")
                        configuration = "L Section";
                    // Two designation codes, "W" and "I", both produce the same "I" text.
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "W" || SectionStoreAccess.EnsureSection(sectionIndex).Designation == "I")
                        configuration = "I";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "CR")
                        configuration = "Circle";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "C")
                        configuration = "Channel";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "B")
                        configuration = "Box";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "P")
                        configuration = "Pipe";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "2L")
                        configuration = "Double L Section";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "2C")
                        configuration = "Double Channel";
                    // Each fetch has a 0 fallback, so a section that fails lookup still yields a
                    // row with zeros rather than throwing.
                    double reinTopI = !SectionStoreAccess.TryGetSection(sectionIndex, out var section1) || section1 == null
                        ? 0.0
                        : section1.ReinTopI;
                    // Each of these values comes from its own TryGetSection call, and each falls
                    // back to 0.0 on its own.
                    double reinTopJ = !SectionStoreAccess.TryGetSection(sectionIndex, out var section2) || section2 == null
                        ? 0.0
                        : section2.ReinTopJ;
                    double reinBottomI = !SectionStoreAccess.TryGetSection(sectionIndex, out var section3) || section3 == null
                        ? 0.0
                        : section3.ReinBottomI;
                    double reinBottomJ = !SectionStoreAccess.TryGetSection(sectionIndex, out var section4) || section4 == null
                        ? 0.0
                        : section4.ReinBottomJ;
                    // Values are passed in header order: label, two material names, configuration,
                    // two covers, then the four areas. A failed lookup gives an empty label.
                    this.MSFlex1.Rows.Add(
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section5) || section5 == null
                            ? string.Empty
                            : section5.Label,
                        materialNames[
                            !SectionStoreAccess.TryGetSection(sectionIndex, out var section6) || section6 == null
                                ? 0
                                : section6.RebarMaterial1],
                        materialNames[
                            !SectionStoreAccess.TryGetSection(sectionIndex, out var section7) || section7 == null
                                ? 0
                                : section7.RebarMaterial2],
                        configuration,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section8) || section8 == null
                            ? 0.0
                            : section8.CoverTop,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section9) || section9 == null
                            ? 0.0
                            : section9.CoverBottom,
                        reinTopI,
                        reinTopJ,
                        reinBottomI,
                        reinBottomJ);
                }
            }
        }

        /// <summary>
        /// Fills the grid with one row per column design section (DesignType 1). Bar counts, tie
        /// data and the design or check flag appear in 15 columns.
        /// </summary>
        private void Concrete_Column_Rebar_Data()
        {
            // Same grid reset as the beam table: row-header selection, fixed column count,
            // non-sortable columns, cleared rows and 80-pixel widths, in that order.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 15;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Frame Property";
            this.MSFlex1.Columns[1].HeaderText = "Long. Rebar Material";
            this.MSFlex1.Columns[2].HeaderText = "Tran. Rebar Material";
            this.MSFlex1.Columns[3].HeaderText = "Long. Configuration";
            // Bar counts along the 3-axis and 2-axis take their own columns. The tie count columns
            // further on use the opposite axis order.
            this.MSFlex1.Columns[4].HeaderText = "# Long. Bars 3-axis";
            this.MSFlex1.Columns[5].HeaderText = "# Long. Bars 2-axis";
            this.MSFlex1.Columns[6].HeaderText = "Tran. Rebar Type";
            this.MSFlex1.Columns[7].HeaderText = "Cover" + Environment.NewLine + "mm";
            this.MSFlex1.Columns[8].HeaderText = "Long. Rebar Area" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[9].HeaderText = "Corner Bar Area" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[10].HeaderText = "Tran. Rebar Area" + Environment.NewLine + "mm²";
            this.MSFlex1.Columns[11].HeaderText = "Tran. Rebar Spacing" + Environment.NewLine + "mm";
            this.MSFlex1.Columns[12].HeaderText = "# Tran. Bars 2-axis";
            this.MSFlex1.Columns[13].HeaderText = " # Tran. Bars 3-axis";
            this.MSFlex1.Columns[14].HeaderText = "Design or Check";
            // Both texts are declared before the section loop, so they carry across listed
            // sections.
            string configuration = "";
            string designOrCheck = "";
            int materialCount = 0;
            // The material name table is rebuilt on every call in the same way as for beams:
            // filled from slot 1, counting only MType 0 materials.
            string[] materialNames = new string[Material.Number + 1];
            for (int materialIndex = 1; materialIndex <= Material.Number; ++materialIndex)
            {
                if (MaterialStoreAccess.EnsureMaterial(materialIndex).MType == 0)
                {
                    ++materialCount;
                    materialNames[materialCount] = MaterialStoreAccess.TryGetMaterial(materialIndex, out var material) && material != null
                        ? material.Name
                        : string.Empty;
                }
            }
            for (int sectionIndex = 1; sectionIndex <= Section.Number; ++sectionIndex)
            {
                // Only column design sections are listed here. Sections with DesignType 2 appear
                // in the beam table instead.
                if (SectionStoreAccess.EnsureSection(sectionIndex).DesignType == 1)
                {
                    // Same designation-to-text mapping as the beam table, with the same exact
                    // string matches.
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "R")
                        configuration = "Rectangular";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "T")
                        configuration = "Tee Section";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "L")
                        configuration = "L Section";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "W" || SectionStoreAccess.EnsureSection(sectionIndex).Designation == "I")
                        configuration = "I";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "CR")
                        configuration = "Circle";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "C")
                        configuration = "Channel";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "B")
                        configuration = "Box";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "P")
                        configuration = "Pipe";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "2L")
                        configuration = "Double L Section";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).Designation == "2C")
                        configuration = "Double Channel";
                    // Only values 1 and 2 set the text. Any other value keeps the text from the
                    // previous listed section, like the configuration.
                    if (SectionStoreAccess.EnsureSection(sectionIndex).ReinforcementToBeChecked == 1)
                        designOrCheck = "Check";
                    if (SectionStoreAccess.EnsureSection(sectionIndex).ReinforcementToBeChecked == 2)
                        designOrCheck = "Design";
                    // The three bar sizes are read with a 0.0 fallback each, so a failed lookup
                    // turns into a zero area below.
                    double longitudinalBarSize = !SectionStoreAccess.TryGetSection(sectionIndex, out var section1) || section1 == null
                        ? 0.0
                        : section1.LongitudinalBarSize;
                    double cornerBarSize = !SectionStoreAccess.TryGetSection(sectionIndex, out var section2) || section2 == null
                        ? 0.0
                        : section2.CornerBarSize;
                    double confinementBarSize = !SectionStoreAccess.TryGetSection(sectionIndex, out var section3) || section3 == null
                        ? 0.0
                        : section3.ConfinementBarSize;
                    // Bar sizes are treated as diameters and turned into circle areas rounded to
                    // whole mm². For example, a 20 mm bar gives π·20²/4 ≈ 314.16, shown as 314. A
                    // size of 0 from a failed lookup gives 0.
                    double longitudinalBarArea = Math.Round(Math.PI * longitudinalBarSize * longitudinalBarSize / 4.0, 0);
                    // Corner and tie bar areas use the same diameter-to-area formula and rounding
                    // as the longitudinal bar.
                    double cornerBarArea = Math.Round(Math.PI * cornerBarSize * cornerBarSize / 4.0, 0);
                    double confinementBarArea = Math.Round(Math.PI * confinementBarSize * confinementBarSize / 4.0, 0);
                    // Values go in the same order as the fifteen headers. Label and material
                    // lookups fall back the same way as in the beam table.
                    this.MSFlex1.Rows.Add(
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section4) || section4 == null
                            ? string.Empty
                            : section4.Label,
                        materialNames[
                            !SectionStoreAccess.TryGetSection(sectionIndex, out var section5) || section5 == null
                                ? 0
                                : section5.RebarMaterial1],
                        materialNames[
                            !SectionStoreAccess.TryGetSection(sectionIndex, out var section6) || section6 == null
                                ? 0
                                : section6.RebarMaterial2],
                        configuration,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section7) || section7 == null
                            ? 0
                            : section7.NumberOfLongitudinalBars3,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section8) || section8 == null
                            ? 0
                            : section8.NumberOfLongitudinalBars2,
                        "Ties",
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section9) || section9 == null
                            ? 0.0
                            : section9.ClearCover,
                        longitudinalBarArea,
                        cornerBarArea,
                        confinementBarArea,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section10) || section10 == null
                            ? 0.0
                            : section10.ConfinementBarSpacing,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section11) || section11 == null
                            ? 0
                            : section11.NumberConfinementBars2,
                        !SectionStoreAccess.TryGetSection(sectionIndex, out var section12) || section12 == null
                            ? 0
                            : section12.NumberConfinementBars3,
                        designOrCheck);
                }
            }
        }

        /// <summary>
        /// Lists stories from the highest index down to index 0, so the top story comes first and
        /// the base at index 0 comes last. GetStoryNumbers is used as the top index, not as a
        /// count.
        /// </summary>
        private void Story_Data()
        {
            // Same grid reset as the other tables, here with three columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 3;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Name";
            // Height and elevation headers and values both go through DisplayUnits, so they follow
            // the chosen length unit. The "m" argument is the base unit passed in.
            this.MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("Height", DisplayQty.StructureLength, "m");
            this.MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("Elevation", DisplayQty.StructureLength, "m");
            // The loop runs one more time than the top index. For example, if GetStoryNumbers
            // returns 3, it visits 3, 2, 1 and 0, giving four rows. A negative value gives no
            // rows.
            for (int storyIndex = StructuralModelAnalysisBridge.GetStoryNumbers(); storyIndex >= 0; --storyIndex)
            {
                // Each row reads name, height and level for the same story index. Height and level
                // are converted by DisplayUnits.Show.
                this.MSFlex1.Rows.Add(
                    StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                    DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetStoryHeight(storyIndex)),
                    DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetStoryLevel(storyIndex)));
            }
        }

        /// <summary>
        /// Grid lines are stored in one range: X lines first, then Y lines, then general lines. For
        /// example, with 3 X, 2 Y and 1 general line, the indices are 1–3, 4–5 and 6.
        /// </summary>
        private void Grid_Lines()
        {
            // Same grid reset as the other tables. The column count depends on whether general
            // lines exist.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // The four endpoint columns are created only when general lines exist. Rows for X and
            // Y lines fill just the first four cells.
            if (GridLine.OnXY == 0)
            {
                // Without general lines only direction, ID, visibility and ordinate are needed.
                this.MSFlex1.ColumnCount = 4;
            }
            else
            {
                // With general lines, four more columns hold the X1, Y1, X2 and Y2 endpoints.
                this.MSFlex1.ColumnCount = 8;
            }
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Grid Direction";
            this.MSFlex1.Columns[1].HeaderText = "Grid ID";
            this.MSFlex1.Columns[2].HeaderText = "Visible";
            this.MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Ordinate", DisplayQty.StructureLength, "m");
            // Endpoint headers are set only in the eight-column layout. In the four-column layout,
            // indices 4 to 7 do not exist.
            if (GridLine.OnXY != 0)
            {
                this.MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("X1", DisplayQty.StructureLength, "m");
                this.MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("Y1", DisplayQty.StructureLength, "m");
                this.MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("X2", DisplayQty.StructureLength, "m");
                this.MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("Y2", DisplayQty.StructureLength, "m");
            }
            // X lines occupy indices 1 to OnX. An OnX of 0 skips this loop.
            for (int index = 1; index <= GridLine.OnX; ++index)
            {
                // Each grid line is fetched by its position in the combined range, not by a
                // per-direction index.
                StructuralGridLine structuralGridLine = GridStoreAccess.EnsureGridLine(index);
                // A Visible value of 0 is shown as "Yes" and any other value as "No".
                if (structuralGridLine.Visible == 0)
                {
                    // For an X line the ordinate column shows X1Real, converted to the display
                    // length unit.
                    this.MSFlex1.Rows.Add(
                        "X",
                        structuralGridLine.Name,
                        "Yes",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X1Real));
                }
                else
                {
                    // This branch differs from the one above only in the "No" text.
                    this.MSFlex1.Rows.Add(
                        "X",
                        structuralGridLine.Name,
                        "No",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X1Real));
                }
            }
            // Y lines start right after the last X line. Their ordinate comes from Y1Real instead
            // of X1Real.
            for (int index = GridLine.OnX + 1; index <= GridLine.OnX + GridLine.OnY; ++index)
            {
                StructuralGridLine structuralGridLine = GridStoreAccess.EnsureGridLine(index);
                if (structuralGridLine.Visible == 0)
                {
                    this.MSFlex1.Rows.Add(
                        "Y",
                        structuralGridLine.Name,
                        "Yes",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y1Real));
                }
                else
                {
                    this.MSFlex1.Rows.Add(
                        "Y",
                        structuralGridLine.Name,
                        "No",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y1Real));
                }
            }
            // General lines follow after all X and Y lines. This loop runs only when OnXY is above
            // 0, which is also the case that creates the eight columns.
            for (int index = GridLine.OnX + GridLine.OnY + 1; index <= GridLine.OnX + GridLine.OnY + GridLine.OnXY; ++index)
            {
                StructuralGridLine structuralGridLine = GridStoreAccess.EnsureGridLine(index);
                if (structuralGridLine.Visible == 0)
                {
                    // The empty string fills the ordinate cell, so the four endpoint values land
                    // in the X1, Y1, X2 and Y2 columns.
                    this.MSFlex1.Rows.Add(
                        "General",
                        structuralGridLine.Name,
                        "Yes",
                        "",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X1Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y1Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X2Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y2Real));
                }
                else
                {
                    // Same row as above apart from the "No" visibility text.
                    this.MSFlex1.Rows.Add(
                        "General",
                        structuralGridLine.Name,
                        "No",
                        "",
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X1Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y1Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.X2Real),
                        DisplayUnits.Show(DisplayQty.StructureLength, structuralGridLine.Y2Real));
                }
            }
        }

        /// <summary>
        /// Groups joints under stories, from the top story down. A joint is listed under a story
        /// when its Z is within 0.001 of that story's level, in model units before display
        /// conversion.
        /// </summary>
        private void Joint_Coordinates()
        {
            // Same grid reset as the other tables, with five columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 5;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Story";
            this.MSFlex1.Columns[1].HeaderText = "Name";
            this.MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("X", DisplayQty.StructureLength, "m");
            this.MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Y", DisplayQty.StructureLength, "m");
            this.MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("Z", DisplayQty.StructureLength, "m");
            // Stories are visited from the top index down to 0, so joints are grouped top story
            // first and the base level last.
            for (int storyIndex = StructuralModelAnalysisBridge.GetStoryNumbers(); storyIndex >= 0; --storyIndex)
            {
                // The level is read once per story, and every joint is then compared against it.
                double storyLevel = StructuralModelAnalysisBridge.GetStoryLevel(storyIndex);
                // The joint count is read again on every pass of the loop. Joints are numbered
                // from 1, and the number itself is shown as the name.
                for (int jointIndex = 1; jointIndex <= StructuralModelAnalysisBridge.GetJointCount(); ++jointIndex)
                {
                    // A joint whose Z matches no story level within the tolerance appears in no
                    // row. A joint within tolerance of two levels appears under both.
                    if (Math.Abs(StructuralModelAnalysisBridge.GetZ(jointIndex) - storyLevel) <= 0.001)
                    {
                        // The Z column shows the joint's own Z, not the story level it matched.
                        // The name cell is the joint index as an integer.
                        this.MSFlex1.Rows.Add(
                            StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                            jointIndex,
                            DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetX(jointIndex)),
                            DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetY(jointIndex)),
                            DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetZ(jointIndex)));
                    }
                }
            }
        }

        /// <summary>
        /// Lists every joint once, in index order, without grouping by story.
        /// </summary>
        private void Joint_Coordinates_Data()
        {
            // Same grid reset as the other tables, with four columns and no story column.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Name";
            this.MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("X", DisplayQty.StructureLength, "m");
            this.MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("Y", DisplayQty.StructureLength, "m");
            this.MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Z", DisplayQty.StructureLength, "m");
            // Joints are numbered from 1 to GetJointCount inclusive. A count of 0 gives an empty
            // table.
            for (int jointIndex = 1; jointIndex <= StructuralModelAnalysisBridge.GetJointCount(); ++jointIndex)
            {
                // Coordinates pass through DisplayUnits.Show, so they follow the chosen length
                // unit like their headers.
                this.MSFlex1.Rows.Add(
                    jointIndex,
                    DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetX(jointIndex)),
                    DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetY(jointIndex)),
                    DisplayUnits.Show(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetZ(jointIndex)));
            }
        }

        /// <summary>
        /// Beams (frame type 1) are grouped by story using only the Z of the first joint against
        /// the story level, within 0.001. The second joint is not checked.
        /// </summary>
        private void Beam_Connectivity()
        {
            // Same grid reset as the other tables, with four columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Story";
            this.MSFlex1.Columns[1].HeaderText = "Name";
            this.MSFlex1.Columns[2].HeaderText = "Points";
            // Unlike the story and joint tables, the length header is fixed to "m". The value is
            // the raw frame length rounded to 3 decimals, not passed through DisplayUnits.
            this.MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";
            // These working variables are declared outside both loops and are overwritten for each
            // beam that matches.
            string points = "";
            double length = 0.0;
            int jointIndex1 = 0;
            int jointIndex2 = 0;
            // Stories run from the top index down to 0, so beams resting on the base level are
            // listed last.
            for (int storyIndex = StructuralModelAnalysisBridge.GetStoryNumbers(); storyIndex >= 0; --storyIndex)
            {
                double storyLevel = StructuralModelAnalysisBridge.GetStoryLevel(storyIndex);
                // The whole frame list is scanned once per story, so the work grows with stories
                // times frames.
                for (int frameIndex = 1; frameIndex <= StructuralModelAnalysisBridge.GetFrameCount(); ++frameIndex)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(frameIndex) == 1)
                    {
                        // Both joint indices are read before the level check, but only the first
                        // takes part in it.
                        jointIndex1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                        jointIndex2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                        if (Math.Abs(StructuralModelAnalysisBridge.GetZ(jointIndex1) - storyLevel) <= 0.001)
                        {
                            // Points are shown as "first; second", for example "12; 15".
                            points = jointIndex1.ToString() + "; " + jointIndex2.ToString();
                            // Math.Round to 3 decimals, for example 4.56789 becomes 4.568. Exact
                            // midpoints round to the even digit by default.
                            length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameIndex), 3);
                            // The frame index itself is shown in the Name column.
                            this.MSFlex1.Rows.Add(
                                StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                frameIndex,
                                points,
                                length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every beam frame (frame type 1) once, in frame order and without story grouping.
        /// The I-end and J-end joints go in separate columns instead of one "first; second" text.
        /// </summary>
        private void Beam_Connectivity_Data()
        {
            // Same grid reset as the other tables, with four columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Beam";
            this.MSFlex1.Columns[1].HeaderText = "I-End Point";
            this.MSFlex1.Columns[2].HeaderText = "J-End Point";
            // The length header is fixed to "m" here too, and the values are not converted through
            // DisplayUnits.
            this.MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";
            double length = 0.0;
            int firstJoint = 0;
            int secondJoint = 0;
            // Frames are numbered from 1 to GetFrameCount inclusive, and the count is read again
            // on each pass.
            for (int frameIndex = 1; frameIndex <= StructuralModelAnalysisBridge.GetFrameCount(); ++frameIndex)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(frameIndex) == 1)
                {
                    firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                    secondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                    // Length is rounded to 3 decimals, the same way as in the grouped beam table.
                    length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameIndex), 3);
                    // The first joint fills the I-End column and the second joint fills the J-End
                    // column.
                    this.MSFlex1.Rows.Add(frameIndex, firstJoint, secondJoint, length);
                }
            }
        }

        /// <summary>
        /// Columns (frame type 2) are grouped by the story band between a level and the level
        /// below. That is why the loop stops at 1: index 0 has no story beneath it.
        /// </summary>
        private void Column_Connectivity()
        {
            // Same grid reset as the other tables, with four columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Story";
            this.MSFlex1.Columns[1].HeaderText = "Name";
            this.MSFlex1.Columns[2].HeaderText = "Points";
            this.MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";
            string points = "";
            double length = 0.0;
            int jointIndex1 = 0;
            int jointIndex2 = 0;
            // Both band limits are declared outside the loop and are set fresh for each story.
            double topLevel = 0.0;
            double bottomLevel = 0.0;
            // If GetStoryNumbers returns 0 or less, the loop does not run and the table stays
            // empty.
            for (int storyIndex = StructuralModelAnalysisBridge.GetStoryNumbers(); storyIndex >= 1; --storyIndex)
            {
                topLevel = StructuralModelAnalysisBridge.GetStoryLevel(storyIndex);
                // For example, with levels 0, 3.2 and 6.4, story 2 covers 3.2 to 6.4 and story 1
                // covers 0 to 3.2.
                bottomLevel = StructuralModelAnalysisBridge.GetStoryLevel(storyIndex - 1);
                // Every frame is scanned again for each story band.
                for (int frameIndex = 1; frameIndex <= StructuralModelAnalysisBridge.GetFrameCount(); ++frameIndex)
                {
                    // Only column frames are considered. Beams (type 1) never appear in this
                    // table.
                    if (StructuralModelAnalysisBridge.GetFrameType(frameIndex) == 2)
                    {
                        jointIndex1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                        jointIndex2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                        // Both end Z values are rounded to 3 decimals and must lie within [bottom,
                        // top], inclusive. A column fully between two levels passes. A column
                        // whose ends sit on a shared level can match two adjacent bands. The
                        // non-short-circuit & evaluates every comparison.
                        if (Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex1), 3) <= topLevel & Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex1), 3) >= bottomLevel & Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex2), 3) <= topLevel & Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex2), 3) >= bottomLevel)
                        {
                            // Points are shown as "first; second", the same format as in the
                            // grouped beam table.
                            points = jointIndex1.ToString() + "; " + jointIndex2.ToString();
                            length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameIndex), 3);
                            // The row is labelled with the upper story of the band, the one at
                            // storyIndex, not the one below it.
                            this.MSFlex1.Rows.Add(
                                StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                frameIndex,
                                points,
                                length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every column frame once, in frame order, with the same layout and fixed "m" length
        /// as the beam data table.
        /// </summary>
        private void Column_Connectivity_Data()
        {
            // Same grid reset as the other tables, with four columns.
            this.MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            this.MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn dataGridViewColumn in this.MSFlex1.Columns)
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.MSFlex1.Rows.Clear();
            for (int index = 0; index < this.MSFlex1.ColumnCount; ++index)
                this.MSFlex1.Columns[index].Width = 80;
            this.MSFlex1.Columns[0].HeaderText = "Column";
            this.MSFlex1.Columns[1].HeaderText = "I-End Point";
            this.MSFlex1.Columns[2].HeaderText = "J-End Point";
            this.MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";
            double length = 0.0;
            int firstJoint = 0;
            int secondJoint = 0;
            // Frames are numbered from 1 to GetFrameCount inclusive, and the count is read again
            // on each pass.
            for (int frameIndex = 1; frameIndex <= StructuralModelAnalysisBridge.GetFrameCount(); ++frameIndex)
            {
                // Only column frames (type 2) produce rows. All other frame types are skipped.
                if (StructuralModelAnalysisBridge.GetFrameType(frameIndex) == 2)
                {
                    firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                    secondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                    // Length is rounded to 3 decimals, the same way as in the grouped column
                    // table.
                    length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameIndex), 3);
                    // The frame index goes in the Column column, followed by its first and second
                    // joints.
                    this.MSFlex1.Rows.Add(frameIndex, firstJoint, secondJoint, length);
                }
            }
        }
    }
}
