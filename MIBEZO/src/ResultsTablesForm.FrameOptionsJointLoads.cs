/*
 * Fills the shared grid MSFlex1 with read-only tables of frame assignments, load patterns and
 * joint loads, taking every value from StructuralModelAnalysisBridge, the section, spring and load
 * stores, and global settings. Each method first rebuilds the grid's columns and clears its rows,
 * so whichever method ran last decides what is shown. All but Load_Patterns walk stories from the
 * top index down to 0 and then frames or joints by 1-based index, adding a row only for items that
 * pass a story-elevation test. The frame tables share one story rule, and the joint tables put the
 * load-pattern loop outermost, so their rows group by pattern first, then by story from the top
 * down.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ResultsTablesForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Lists frames that have a line spring, with one row for each story the frame matches,
        /// showing its section label and spring name.
        /// </summary>
        private void Frame_Assignments_Springs()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;
            // Sorting is turned off so rows stay in the order the loops add them (top story first,
            // then frame index), and rows from whatever table was shown before are removed.
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Section";
            MSFlex1.Columns[4].HeaderText = "Spring";

            // Frame type codes 1 to 3 index this array directly; slot 0 is left null.
            string[] frType = new string[4];
            frType[1] = "Beam";
            frType[2] = "Column";
            frType[3] = "Brace";

            int isOK = 0;
            // Story index i runs from GetStoryNumbers() down to 0, so the top story is listed
            // first and story 0 is the base level.
            for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(j);
                    // Columns and braces are skipped at story 0 because their test below reads
                    // GetStoryLevel(i - 1), which would be level -1 there; only beams can belong
                    // to the base level.
                    if (frameType != 1 && i == 0) continue;
                    int p1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int p2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    // Joint elevations and story levels are all rounded to 3 decimals before
                    // comparing, so a Z of 3.0000001 counts as 3.0 and matches a level of 3.0.
                    double count1 = Math.Round(StructuralModelAnalysisBridge.GetZ(p1), 3);
                    double count2 = Math.Round(StructuralModelAnalysisBridge.GetZ(p2), 3);
                    // Reset for each frame so a match from the previous frame does not carry over.
                    isOK = 0;
                    if (frameType == 1)
                    {
                        // A beam belongs to story i (i > 0) when its first joint's Z lies in the
                        // half-open range (level i-1, level i]; only the first joint is checked.
                        // With levels 0, 3 and 6, a beam at Z 3 matches story 1, but not story 2,
                        // because 3 > 3 is false.
                        if (i > 0) if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)) isOK = 1;
                        // At story 0 a beam must sit exactly on the base level after rounding.
                        if (i == 0) if (count1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3)) isOK = 1;
                    }
                    else
                    {
                        // A column or brace belongs to story i when both joint elevations lie in
                        // the closed range [level i-1, level i]. With levels 0, 3 and 6, a column
                        // from Z 0 to 3 matches story 1 only. A column from 0 to 6 matches no
                        // story and gets no row. A brace with both ends at Z 3 matches stories 2
                        // and 1 and gets two rows.
                        if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3) & (count2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)))
                            isOK = 1;

                    }

                    if (isOK == 1)
                    {
                        // Frames whose spring id is 0 are left out of this table.
                        if (StructuralModelAnalysisBridge.GetFrameSpring(j) != 0)
                        {
                            int frameSec = StructuralModelAnalysisBridge.GetFrameSection(j);
                            StructuralSection section;
                            // If the section is not in the store, or the stored entry is null, the
                            // Section cell is left empty instead of throwing.
                            string secLabel = SectionStoreAccess.TryGetSection(frameSec, out section) && section != null ? section.Label : string.Empty;
                            int springId = StructuralModelAnalysisBridge.GetFrameSpring(j);
                            StructuralLineSpring spring;
                            // A spring id that the line-spring store cannot resolve gives an empty
                            // Spring cell.
                            string springName = SpringStoreAccess.TryGetLineSpring(springId, out spring) ? spring.Name : string.Empty;
                            // The Name column shows the frame's 1-based index j, not a stored
                            // label.
                            MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        frType[frameType],
                                        secLabel,
                                        springName
                                    });
                        }
                    }
                }
            }

        }
        private void Frame_Assignments_End_Points_Offsets()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Delta X I";
            MSFlex1.Columns[4].HeaderText = "Delta Y I";
            MSFlex1.Columns[5].HeaderText = "Delta Z I";
            MSFlex1.Columns[6].HeaderText = "Delta X J";
            MSFlex1.Columns[7].HeaderText = "Delta Y J";
            MSFlex1.Columns[8].HeaderText = "Delta Z J";

            // Frame type codes 1 to 3 index this array directly, as in the spring table.
            string[] frType = new string[4];
            frType[1] = "Beam";
            frType[2] = "Column";
            frType[3] = "Brace";

            int isOK = 0;
            // Stories are walked top-down and frames by 1-based index, so rows come out top story
            // first.
            for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(j);
                    // Only beams are tested against the base level, because the other test needs
                    // level i-1.
                    if (frameType != 1 && i == 0) continue;
                    int p1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int p2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    double count1 = Math.Round(StructuralModelAnalysisBridge.GetZ(p1), 3);
                    double count2 = Math.Round(StructuralModelAnalysisBridge.GetZ(p2), 3);
                    isOK = 0;
                    if (frameType == 1)
                    {
                        // Beam rule: first-joint Z in (level i-1, level i] for i > 0.
                        if (i > 0) if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)) isOK = 1;
                        // Beam rule at the base: first-joint Z equal to level 0 after rounding.
                        if (i == 0) if (count1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3)) isOK = 1;
                    }
                    else
                    {
                        // Column and brace rule: both ends within [level i-1, level i], so a frame
                        // spanning more than one story gets no row.
                        if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3) & (count2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)))
                            isOK = 1;

                    }

                    if (isOK == 1)
                    {
                        // A row is added when at least one of the six offset components is
                        // nonzero. A frame with all six at exactly 0 is left out. The offsets go
                        // into the row unrounded and without unit conversion.
                        if (StructuralModelAnalysisBridge.GetFrameDeltaX1(j) != 0 || StructuralModelAnalysisBridge.GetFrameDeltaY1(j) != 0 || StructuralModelAnalysisBridge.GetFrameDeltaZ1(j) != 0 || StructuralModelAnalysisBridge.GetFrameDeltaX2(j) != 0 || StructuralModelAnalysisBridge.GetFrameDeltaY2(j) != 0 || StructuralModelAnalysisBridge.GetFrameDeltaZ2(j) != 0)
                        {
                            int frameSec = StructuralModelAnalysisBridge.GetFrameSection(j);
                            MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        frType[frameType],
                                        StructuralModelAnalysisBridge.GetFrameDeltaX1(j),
                                        StructuralModelAnalysisBridge.GetFrameDeltaY1(j),
                                        StructuralModelAnalysisBridge.GetFrameDeltaZ1(j),
                                        StructuralModelAnalysisBridge.GetFrameDeltaX2(j),
                                        StructuralModelAnalysisBridge.GetFrameDeltaY2(j),
                                        StructuralModelAnalysisBridge.GetFrameDeltaZ2(j)
                                    });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every frame that matches a story, with no further filter. Each row has the frame
        /// length rounded to 3 decimals, the station spacing and the station count.
        /// </summary>
        private void Frame_Assignments_Output_Stations()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 6;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            // Environment.NewLine puts the unit on a second header line under the quantity name.
            MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";
            MSFlex1.Columns[4].HeaderText = "Max Spacing" + Environment.NewLine + "m";
            MSFlex1.Columns[5].HeaderText = "Stations";

            string[] frType = new string[4];
            frType[1] = "Beam";
            frType[2] = "Column";
            frType[3] = "Brace";

            int isOK = 0;
            // Same top-down story walk, so each story-matched frame gets exactly one row per story
            // it matches.
            for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(j);
                    // Non-beam frames are skipped at story 0, as in the other frame tables.
                    if (frameType != 1 && i == 0) continue;
                    int p1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int p2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    double count1 = Math.Round(StructuralModelAnalysisBridge.GetZ(p1), 3);
                    double count2 = Math.Round(StructuralModelAnalysisBridge.GetZ(p2), 3);
                    isOK = 0;
                    if (frameType == 1)
                    {
                        // Beam rule: first-joint Z in (level i-1, level i] above the base.
                        if (i > 0) if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)) isOK = 1;
                        if (i == 0) if (count1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3)) isOK = 1;
                    }
                    else
                    {
                        // Column and brace rule: both ends within [level i-1, level i].
                        if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3) & (count2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)))
                            isOK = 1;

                    }

                    if (isOK == 1)
                    {
                        // The spacing cell reads the static Frame.AnalisesSecDis, so every row
                        // shows the same value. The station count is read per frame from the
                        // bridge.
                        MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        frType[frameType],
                                        Math.Round(StructuralModelAnalysisBridge.GetFrameLength(j), 3),
                                        Frame.AnalisesSecDis,
                                        StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j)
                                    });
                    }
                }
            }
        }
        /// <summary>
        /// Lists each story-matched frame with the frame-mesh setting. The setting is global, so
        /// every row carries the same option and value.
        /// </summary>
        private void Frame_Assignments_Mesh_Options()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Mesh Option";
            MSFlex1.Columns[4].HeaderText = "Mesh Value";

            string[] frType = new string[4];
            frType[1] = "Beam";
            frType[2] = "Column";
            frType[3] = "Brace";

            // Both cells default to empty strings and keep them unless one of the two recognised
            // option codes is set.
            string meshOp = "";
            string meshVal = "";
            // Code 1 shows the mesh length and code 2 shows the number of segments. Any other
            // value of MeshFramesbyLength leaves both cells empty.
            if (Myglobals.MeshFramesbyLength == 1)
            {
                meshOp = "By Length";
                meshVal = Myglobals.MeshFrameslength.ToString();
            }
            if (Myglobals.MeshFramesbyLength == 2)
            {
                meshOp = "By Number";
                meshVal = Myglobals.MeshFramesnumber.ToString();
            }


            int isOK = 0;
            // Same top-down story walk and frame loop as the other frame tables.
            for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(j);
                    // Columns and braces cannot belong to the base level, because their test reads
                    // level i-1.
                    if (frameType != 1 && i == 0) continue;
                    int p1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int p2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    double count1 = Math.Round(StructuralModelAnalysisBridge.GetZ(p1), 3);
                    double count2 = Math.Round(StructuralModelAnalysisBridge.GetZ(p2), 3);
                    isOK = 0;
                    if (frameType == 1)
                    {
                        // Beam rule: first-joint Z in (level i-1, level i], or equal to the base
                        // level at story 0.
                        if (i > 0) if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)) isOK = 1;
                        if (i == 0) if (count1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3)) isOK = 1;
                    }
                    else
                    {
                        // Column and brace rule: both joint elevations within [level i-1, level
                        // i].
                        if (count1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3) & (count2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & count2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3)))
                            isOK = 1;

                    }

                    if (isOK == 1)
                    {
                        // The mesh values are the same strings computed once before the loops.
                        MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        frType[frameType],
                                        meshOp,
                                        meshVal
                                    });
                    }
                }
            }
        }
        /// <summary>
        /// Lists load patterns by 1-based index from 1 to Loads.Number, one row each. When
        /// Loads.Number is 0 or less, the grid shows headers and no rows. Columns are narrower here
        /// (80) than in the frame tables.
        /// </summary>
        private void Load_Patterns()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 3;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Rows from the previous table are cleared after the column count is set, so only
            // pattern rows remain.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Type";
            MSFlex1.Columns[2].HeaderText = "Self Weight Multiplier";
            // This table reads patterns by 1-based index. The joint-load tables below loop over a
            // 0-based k and call EnsureLoadPattern(k + 1), so both tables name the same pattern.
            for (int i = 1; i <= Loads.Number; i++)
            {
                // EnsureLoadPattern is called three times with the same index, once for each cell
                // of the row.
                MSFlex1.Rows.Add(new object[] { LoadsStoreAccess.EnsureLoadPattern(i).Name,
                                                LoadsStoreAccess.EnsureLoadPattern(i).Type,
                                                LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight
                                    });
            }
        }
        /// <summary>
        /// Lists joint forces and moments for each load pattern, with one row per loaded joint on a
        /// story level. The column headers come from DisplayUnits.Head with kN and kN-m as the
        /// passed units.
        /// </summary>
        private void Joint_Loads_Force()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Load Pattern";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("FX", DisplayQty.Force, "kN");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("FY", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("FZ", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("MX", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("MY", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("MZ", DisplayQty.Moment, "kN-m");

            // k is the 0-based pattern index passed to the bridge's load getters. Because it is
            // the outer loop, rows are grouped by pattern, then by story from the top down.
            for (int k = 0; k < Loads.Number; k++)
            {
                for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
                {
                    // Joints are indexed from 1 to GetJointCount().
                    for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        // A joint is listed under story i only when its rounded Z equals the
                        // rounded level exactly. Joints lying between levels never appear, and
                        // each joint matches at most one story unless two levels round to the same
                        // value.
                        if (Math.Round(StructuralModelAnalysisBridge.GetZ(j), 3) == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3))
                        {
                            // Only joints with at least one nonzero force or moment component in
                            // pattern k get a row.
                            if (StructuralModelAnalysisBridge.GetPowerX(j, k) != 0 || StructuralModelAnalysisBridge.GetPowerY(j, k) != 0 || StructuralModelAnalysisBridge.GetPowerZ(j, k) != 0 || StructuralModelAnalysisBridge.GetMomentXx(j, k) != 0 || StructuralModelAnalysisBridge.GetMomentYy(j, k) != 0 || StructuralModelAnalysisBridge.GetMomentZz(j, k) != 0)
                            {
                                // Each stored force and moment is divided by 1000 and then passed
                                // to DisplayUnits.RoundLegacy with its quantity kind and 3 digits.
                                // For example, a stored 25000 becomes 25 before that call. The
                                // pattern name uses k + 1 to match the 1-based pattern store.
                                MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        LoadsStoreAccess.EnsureLoadPattern(k+1).Name,
                                        DisplayUnits.RoundLegacy(DisplayQty.Force,StructuralModelAnalysisBridge.GetPowerX(j, k) / 1000, 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.Force,StructuralModelAnalysisBridge.GetPowerY(j, k) / 1000, 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.Force,StructuralModelAnalysisBridge.GetPowerZ(j, k) / 1000, 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.Moment,StructuralModelAnalysisBridge.GetMomentXx(j, k) / 1000, 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.Moment,StructuralModelAnalysisBridge.GetMomentYy(j, k) / 1000, 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.Moment,StructuralModelAnalysisBridge.GetMomentZz(j, k) / 1000, 3)
                                    });
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Lists imposed joint translations and rotations for each load pattern. It uses the same
        /// pattern, story and joint loops and the same exact-level test as the force table.
        /// </summary>
        private void Joint_Loads_Displacement()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable; MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++) MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Load Pattern";
            // Translations are headed with mm and rotations with rad as the units passed to
            // DisplayUnits.Head.
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("UX", DisplayQty.TransDispl, "mm");

            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("UY", DisplayQty.TransDispl, "mm");

            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("UZ", DisplayQty.TransDispl, "mm");

            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("RX", DisplayQty.RotDispl, "rad");

            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("RY", DisplayQty.RotDispl, "rad");

            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("RZ", DisplayQty.RotDispl, "rad");

            // The pattern loop is outermost, so rows group by pattern and then by story from the
            // top down.
            for (int k = 0; k < Loads.Number; k++)
            {
                for (int i = StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
                {
                    for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        // A joint must sit exactly on a story level after rounding to 3 decimals
                        // to be listed.
                        if (Math.Round(StructuralModelAnalysisBridge.GetZ(j), 3) == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(i), 3))
                        {
                            // A row is added when any of the six displacement components is
                            // nonzero for pattern k.
                            if (StructuralModelAnalysisBridge.GetTranslationX(j, k) != 0 || StructuralModelAnalysisBridge.GetTranslationY(j, k) != 0 || StructuralModelAnalysisBridge.GetTranslationZ(j, k) != 0 || StructuralModelAnalysisBridge.GetRotationX(j, k) != 0 || StructuralModelAnalysisBridge.GetRotationY(j, k) != 0 || StructuralModelAnalysisBridge.GetRotationZ(j, k) != 0)
                            {
                                // Unlike the force table, the stored values go to
                                // DisplayUnits.RoundLegacy without dividing by 1000, each with its
                                // translation or rotation kind and 3 digits.
                                MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(i),
                                        j,
                                        LoadsStoreAccess.EnsureLoadPattern(k+1).Name,
                                        DisplayUnits.RoundLegacy(DisplayQty.TransDispl,StructuralModelAnalysisBridge.GetTranslationX(j, k), 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.TransDispl,StructuralModelAnalysisBridge.GetTranslationY(j, k), 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.TransDispl,StructuralModelAnalysisBridge.GetTranslationZ(j, k), 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.RotDispl, StructuralModelAnalysisBridge.GetRotationX(j, k), 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.RotDispl, StructuralModelAnalysisBridge.GetRotationY(j, k), 3),
                                        DisplayUnits.RoundLegacy(DisplayQty.RotDispl, StructuralModelAnalysisBridge.GetRotationZ(j, k), 3)
                                    });
                            }
                        }
                    }
                }
            }

        }

    }
}
