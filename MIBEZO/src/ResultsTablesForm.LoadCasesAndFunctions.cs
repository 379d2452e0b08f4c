/*
 * Fills the form's one results grid, MSFlex1, with one model-input table at a time: brace
 * connectivity, P-delta options, mass source, response spectrum functions, load cases and load
 * combinations. Each method runs the same steps in the same order: set row-header selection, set
 * the column count, turn off sorting, clear the rows, set widths and headers, then add rows read
 * from shared static model data, either directly or through StructuralModelAnalysisBridge and
 * LoadsStoreAccess. Because each method rebuilds the columns and rows itself, calling one replaces
 * the table shown before, and the methods need no particular call order. Records that span several
 * rows write their shared fields only on the first row of the group and leave those cells empty on
 * the rows after it, so the meaning of the table depends on row order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        #region Methods

        /// <summary>
        /// Lists frames with type code 3 under each story whose height band contains both of the
        /// frame's joints, working from the top story down.
        /// </summary>
        private void Brace_Connectivity()
        {
            // Row-header selection lets a click on a row header select the whole row, while a
            // click on a cell still selects just that cell.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            // The column count is set before the headers are assigned by index 0 to 3, so it must
            // be at least as large as the highest index used below.
            MSFlex1.ColumnCount = 4;
            // Sorting is turned off so a header click can't reorder rows; the story groups here,
            // and the first-row-only cells in the later tables, depend on the order in which rows
            // are added.
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            // The same grid is reused by every table builder in this file, so the previous table's
            // rows are removed before new ones are added.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Points";
            // The line break puts the unit on a second header line under the column name.
            MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";

            // These working values are declared outside the loops and are overwritten for each
            // frame that matches.
            string pointPair = "";
            double length = 0.0;
            int joint1 = 0, joint2 = 0;
            double z, between;

            // Story numbers run from GetStoryNumbers() down to 1, so the highest story appears
            // first in the table.
            for (int storyNo = StructuralModelAnalysisBridge.GetStoryNumbers(); storyNo >= 1; storyNo--)
            {
                z = StructuralModelAnalysisBridge.GetStoryLevel(storyNo);
                // A story's band runs from the level of the story below up to its own level; for
                // story 1 the level of story 0 is requested as the lower bound.
                between = StructuralModelAnalysisBridge.GetStoryLevel(storyNo - 1);

                // Every story scans all frames from 1 to GetFrameCount(), so a single frame can be
                // listed under more than one story.
                for (int frameNo = 1; frameNo <= StructuralModelAnalysisBridge.GetFrameCount(); frameNo++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(frameNo) == 3)
                    {
                        joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameNo);
                        joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameNo);
                        // Example: with levels 0, 3.2 and 6.4, story 2 has the band [3.2, 6.4], so
                        // joints at 3.2 and 6.4 match while a joint at 0 does not. Both bounds are
                        // inclusive, so a frame whose two joints both sit at 3.2 matches story 2
                        // and story 1 and is listed twice. Only the joint heights are rounded to
                        // three decimals, not the levels. The non-short-circuit & evaluates all
                        // four GetZ calls.
                        if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint1), 3) <= z &
                            Math.Round(StructuralModelAnalysisBridge.GetZ(joint1), 3) >= between &
                            Math.Round(StructuralModelAnalysisBridge.GetZ(joint2), 3) <= z &
                            Math.Round(StructuralModelAnalysisBridge.GetZ(joint2), 3) >= between)
                        {
                            // Example: joints 12 and 15 produce the text "12; 15".
                            pointPair = joint1 + "; " + joint2;
                            // The frame length is rounded to three decimals for the metre column.
                            length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameNo), 3);
                            MSFlex1.Rows.Add(new object[]
                            {
                                StructuralModelAnalysisBridge.GetStoryName(storyNo),
                                frameNo,
                                pointPair,
                                length
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists each type-3 frame once, in frame number order, with its two end joints in separate
        /// columns; no story band test is applied, so no frame is repeated or left out because of
        /// its height.
        /// </summary>
        private void Brace_Connectivity_Data()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Brace";
            MSFlex1.Columns[1].HeaderText = "I-End Point";
            MSFlex1.Columns[2].HeaderText = "J-End Point";
            MSFlex1.Columns[3].HeaderText = "Length" + Environment.NewLine + "m";

            double length = 0.0;
            int joint1 = 0, joint2 = 0;

            for (int frameNo = 1; frameNo <= StructuralModelAnalysisBridge.GetFrameCount(); frameNo++)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(frameNo) == 3)
                {
                    joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameNo);
                    joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameNo);
                    // Rounded to three decimals, the same as in the story-based connectivity
                    // table.
                    length = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameNo), 3);
                    MSFlex1.Rows.Add(new object[]
                    {
                        frameNo,
                        joint1,
                        joint2,
                        length
                    });
                }
            }
        }

        /// <summary>
        /// The layout depends on Pdelta.Do: 0 or 1 gives a single column naming the method, and 2
        /// gives four columns with one row per load pattern. For any other Do value neither branch
        /// runs, so only the selection mode changes and the grid keeps the columns and rows it
        /// already had.
        /// </summary>
        private void P_delta_Options()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            if (Pdelta.Do == 0 || Pdelta.Do == 1)
            {
                MSFlex1.ColumnCount = 1;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;

                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Automation Method";

                // Do 0 and Do 1 each add exactly one row holding the method text.
                if (Pdelta.Do == 0)
                    MSFlex1.Rows.Add(new object[] { "None" });

                if (Pdelta.Do == 1)
                    MSFlex1.Rows.Add(new object[] { "Non-iterative - Mass" });
            }

            if (Pdelta.Do == 2)
            {
                // In the iterative case the method and tolerance belong to the whole setting,
                // while the pattern name and scale factor vary per row.
                MSFlex1.ColumnCount = 4;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;

                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Automation Method";
                MSFlex1.Columns[1].HeaderText = "Load Pattern";
                MSFlex1.Columns[2].HeaderText = "Scale Factor";
                MSFlex1.Columns[3].HeaderText = "Convergance Tolerance";

                // The Pdelta pattern arrays are read from index 1 up to NumberRow; when NumberRow
                // is 0, only the headers are shown.
                for (int i = 1; i <= Pdelta.NumberRow; i++)
                {
                    // Example with two patterns: the first row is "Iterative - Loads", the first
                    // name, the first factor and the tolerance; the second row is "", the second
                    // name, the second factor and "".
                    if (i == 1)
                    {
                        MSFlex1.Rows.Add(new object[]
                        {
                            "Iterative - Loads",
                            Pdelta.LoadName[i],
                            Pdelta.ScaleFactor[i],
                            Pdelta.Tolerance
                        });
                    }
                    else
                    {
                        MSFlex1.Rows.Add(new object[]
                        {
                            "",
                            Pdelta.LoadName[i],
                            Pdelta.ScaleFactor[i],
                            ""
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per mass-source load pattern, and each row repeats the source name and
        /// all six include flags; when PatternsNumber is 0, no rows are added and the flags are not
        /// shown at all.
        /// </summary>
        private void Mass_Source()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Include Elements";
            MSFlex1.Columns[2].HeaderText = "Include Added Mass";
            MSFlex1.Columns[3].HeaderText = "Include Loads";
            MSFlex1.Columns[4].HeaderText = "Include Lateral";
            MSFlex1.Columns[5].HeaderText = "Include Vertical";
            MSFlex1.Columns[6].HeaderText = "Lump at Stories";
            MSFlex1.Columns[7].HeaderText = "Load Pattern";
            MSFlex1.Columns[8].HeaderText = "Multiplier";

            // Every flag shows "No" unless its stored value is exactly 1, so any other value, such
            // as 0, 2 or -1, also reads "No".
            string elementsIncludeA = "No";
            string elementsIncludeB = "No";
            string elementsIncludeC = "No";
            string elementsIncludeD = "No";
            string elementsIncludeE = "No";
            string elementsIncludeF = "No";

            if (MassSource.ElementSelfMass == 1) elementsIncludeA = "Yes";
            if (MassSource.AdditionalMass == 1) elementsIncludeB = "Yes";
            if (MassSource.SpecifiedLoadPatterns == 1) elementsIncludeC = "Yes";
            if (MassSource.IncludeLateral == 1) elementsIncludeD = "Yes";
            if (MassSource.IncludeVertical == 1) elementsIncludeE = "Yes";
            if (MassSource.LumpLateral == 1) elementsIncludeF = "Yes";

            // LoadName and ScaleFactor are read with 1-based indexes from 1 to PatternsNumber.
            for (int i = 1; i <= MassSource.PatternsNumber; i++)
            {
                MSFlex1.Rows.Add(new object[]
                {
                    MassSource.Name,
                    elementsIncludeA,
                    elementsIncludeB,
                    elementsIncludeC,
                    elementsIncludeD,
                    elementsIncludeE,
                    elementsIncludeF,
                    MassSource.LoadName[i],
                    MassSource.ScaleFactor[i]
                });
            }
        }

        /// <summary>
        /// Shows only the spectrum functions with type code 0, one row per period–acceleration
        /// pair.
        /// </summary>
        private void Response_Spectrum_Functions_User_Define()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Period" + Environment.NewLine + "sec";
            MSFlex1.Columns[2].HeaderText = "Acceleration";
            MSFlex1.Columns[3].HeaderText = "Damping";

            // Functions are indexed from 1 to Spectrum.Number, while the coordinate pairs inside a
            // function are indexed from 0 to CoorNo[i] - 1.
            for (int i = 1; i <= Spectrum.Number; i++)
            {
                if (Spectrum.Type[i] == 0)
                {
                    for (int j = 0; j < Spectrum.CoorNo[i]; j++)
                    {
                        // The damping ratio is written only on a function's first row; later rows
                        // pass three values, which leaves the damping cell empty, but they still
                        // repeat the function name.
                        if (j == 0)
                        {
                            // Period and acceleration are rounded to three decimals, so 0.12345 is
                            // shown as 0.123; the damping ratio is shown unrounded.
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3),
                                Spectrum.DampingRatio[i]
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3)
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as the type-0 table, but for functions with type code 2, with Ca and Cv
        /// added to the first row of each function.
        /// </summary>
        private void Response_Spectrum_Functions_UBC_97()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 6;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Period" + Environment.NewLine + "sec";
            MSFlex1.Columns[2].HeaderText = "Acceleration";
            MSFlex1.Columns[3].HeaderText = "Damping";
            MSFlex1.Columns[4].HeaderText = "Ca";
            MSFlex1.Columns[5].HeaderText = "Cv";

            for (int i = 1; i <= Spectrum.Number; i++)
            {
                if (Spectrum.Type[i] == 2)
                {
                    for (int j = 0; j < Spectrum.CoorNo[i]; j++)
                    {
                        if (j == 0)
                        {
                            // Ca and Cv are stored once per function, so like damping they appear
                            // only on the first coordinate row.
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3),
                                Spectrum.DampingRatio[i],
                                Spectrum.Ca[i],
                                Spectrum.Cv[i]
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3)
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same layout again, for functions with type code 3; the first row of each function also
        /// carries eight per-function parameters, from Ss through SD1, in the header order.
        /// </summary>
        private void Response_Spectrum_Functions_ASCE_7_10()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 12;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Period" + Environment.NewLine + "sec";
            MSFlex1.Columns[2].HeaderText = "Acceleration";
            MSFlex1.Columns[3].HeaderText = "Damping";
            MSFlex1.Columns[4].HeaderText = "Ss";
            MSFlex1.Columns[5].HeaderText = "S1";
            MSFlex1.Columns[6].HeaderText = "TL" + Environment.NewLine + "sec";
            MSFlex1.Columns[7].HeaderText = "Site Class";
            MSFlex1.Columns[8].HeaderText = "Fa";
            MSFlex1.Columns[9].HeaderText = "Fv";
            MSFlex1.Columns[10].HeaderText = "SDS";
            MSFlex1.Columns[11].HeaderText = "SD1";

            for (int i = 1; i <= Spectrum.Number; i++)
            {
                if (Spectrum.Type[i] == 3)
                {
                    for (int j = 0; j < Spectrum.CoorNo[i]; j++)
                    {
                        if (j == 0)
                        {
                            // Later rows leave all nine per-function cells empty, so each
                            // function's parameters appear once, above its list of coordinate
                            // pairs.
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3),
                                Spectrum.DampingRatio[i],
                                Spectrum.Ss[i],
                                Spectrum.S1[i],
                                Spectrum.TL[i],
                                Spectrum.Siteclass[i],
                                Spectrum.Fa[i],
                                Spectrum.Fv[i],
                                Spectrum.SDS[i],
                                Spectrum.SD1[i]
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                Spectrum.Name[i],
                                Math.Round(Spectrum.Coor1[i, j], 3),
                                Math.Round(Spectrum.Coor2[i, j], 3)
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists every load case from 1 to LoadsCase.Number with a text label for its type code.
        /// </summary>
        private void Load_Cases_Summary()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 2;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Type";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // The label is reset for each case, so a type code other than 0, 1 or 2 leaves the
                // Type cell empty instead of repeating the previous case's label.
                string type = "";

                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 0)
                    type = "Linear Static";
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1)
                    type = "Modal";
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2)
                    type = "Response Spectrum";

                MSFlex1.Rows.Add(new object[]
                {
                    LoadsStoreAccess.EnsureLoadCase(i).Name,
                    type
                });
            }
        }

        /// <summary>
        /// Shows one row per load case with type code 0; the load type is always written as "Load
        /// Pattern" and the scale factor as the text "1", and only the pattern name comes from the
        /// case itself.
        /// </summary>
        private void Load_Cases_Static_Linear()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Load Type";
            MSFlex1.Columns[2].HeaderText = "Load Name";
            MSFlex1.Columns[3].HeaderText = "Scale Factor";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 0)
                {
                    MSFlex1.Rows.Add(new object[]
                    {
                        LoadsStoreAccess.EnsureLoadCase(i).Name,
                        "Load Pattern",
                        LoadsStoreAccess.EnsureLoadCase(i).AnyLoadPattern,
                        "1"
                    });
                }
            }
        }

        /// <summary>
        /// Writes one row per entry of each combination, with entries indexed from 1 to NumberRow;
        /// unlike the other grouped tables, the combination name and type are repeated on every
        /// entry row.
        /// </summary>
        private void Load_Combinations()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Scale Factor";
            MSFlex1.Columns[3].HeaderText = "Type";

            for (int i = 1; i <= LoadsCombination.Number; i++)
            {
                for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCombination(i).NumberRow; j++)
                {
                    MSFlex1.Rows.Add(new object[]
                    {
                        LoadsStoreAccess.EnsureLoadCombination(i).Name,
                        LoadsStoreAccess.EnsureLoadCombination(i).LoadName[j],
                        LoadsStoreAccess.EnsureLoadCombination(i).ScaleFactor[j],
                        LoadsStoreAccess.EnsureLoadCombination(i).Type
                    });
                }
            }
        }

        /// <summary>
        /// Shows modal cases, type code 1, that use method code 1, with one row for each applied
        /// load from 1 to LoadsAppliedN.
        /// </summary>
        private void Load_Cases_Modal_Ritz()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 5;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Load Type";
            MSFlex1.Columns[2].HeaderText = "Load Name";
            MSFlex1.Columns[3].HeaderText = "Max Number Modes";
            MSFlex1.Columns[4].HeaderText = "Min Number Modes";

            // Declared outside all loops, so these values carry over: an applied load whose
            // LoadType is neither 1 nor 2, whose acceleration code is outside 1 to 6, or whose
            // pattern position matches nothing keeps the texts left by the previous load, which
            // are "Acceleration" and "" before the first one.
            string modType1 = "Acceleration";
            string modType2 = "";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // The non-short-circuit & evaluates both lookups even when the type test already
                // fails.
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1 & LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 1)
                {
                    for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCase(i).LoadsAppliedN; j++)
                    {
                        // Acceleration codes 1 to 6 map to UX, UY, UZ, RX, RY and RZ in that
                        // order; for example, code 5 shows RY.
                        if (LoadsStoreAccess.EnsureLoadCase(i).LoadType[j] == 1)
                        {
                            modType1 = "Acceleration";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 1) modType2 = "UX";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 2) modType2 = "UY";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 3) modType2 = "UZ";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 4) modType2 = "RX";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 5) modType2 = "RY";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 6) modType2 = "RZ";
                        }

                        if (LoadsStoreAccess.EnsureLoadCase(i).LoadType[j] == 2)
                        {
                            modType1 = "Load Pattern";
                            // For pattern loads, LoadName is a 1-based position among only the
                            // Dead and Live patterns, in pattern order, as the load case form
                            // stores it. For example, with patterns Dead, Wind, Live, the value 2
                            // picks Live.
                            int count = 0;
                            // Pattern types are compared exactly with "Dead" and "Live", so any
                            // other spelling or casing is skipped and does not advance the count;
                            // break stops at the first match.
                            for (int k = 1; k <= Loads.Number; k++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(k).Type == "Dead" ||
                                    LoadsStoreAccess.EnsureLoadPattern(k).Type == "Live")
                                {
                                    count++;
                                    if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == count)
                                    {
                                        modType2 = LoadsStoreAccess.EnsureLoadPattern(k).Name;
                                        break;
                                    }
                                }
                            }
                        }

                        // The mode limits belong to the case, so they appear only on the row for
                        // its first applied load.
                        if (j == 1)
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2,
                                LoadsStoreAccess.EnsureLoadCase(i).ModMax,
                                LoadsStoreAccess.EnsureLoadCase(i).ModMin
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the Ritz table, but for modal cases with method code 0, plus a static-correction
        /// column for each applied load.
        /// </summary>
        private void Load_Cases_Modal_Eigen()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 6;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Load Type";
            MSFlex1.Columns[2].HeaderText = "Load Name";
            MSFlex1.Columns[3].HeaderText = "Static Correction";
            MSFlex1.Columns[4].HeaderText = "Max Number Modes";
            MSFlex1.Columns[5].HeaderText = "Min Number Modes";

            // These values carry over between applied loads for the same reasons as in the Ritz
            // table.
            string modType1 = "Acceleration";
            string modType2 = "";
            string modType3 = "";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1 & LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 0)
                {
                    for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCase(i).LoadsAppliedN; j++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(i).LoadType[j] == 1)
                        {
                            modType1 = "Acceleration";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 1) modType2 = "UX";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 2) modType2 = "UY";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 3) modType2 = "UZ";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 4) modType2 = "RX";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 5) modType2 = "RY";
                            if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == 6) modType2 = "RZ";
                        }

                        if (LoadsStoreAccess.EnsureLoadCase(i).LoadType[j] == 2)
                        {
                            modType1 = "Load Pattern";
                            // Same 1-based position among the Dead and Live patterns as in the
                            // Ritz table.
                            int count = 0;
                            for (int k = 1; k <= Loads.Number; k++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(k).Type == "Dead" ||
                                    LoadsStoreAccess.EnsureLoadPattern(k).Type == "Live")
                                {
                                    count++;
                                    if (LoadsStoreAccess.EnsureLoadCase(i).LoadName[j] == count)
                                    {
                                        modType2 = LoadsStoreAccess.EnsureLoadPattern(k).Name;
                                        break;
                                    }
                                }
                            }
                        }

                        // Unlike the load texts, the static-correction text is reset for every
                        // applied load, so it never carries over; it shows "Yes" only when the
                        // stored value is exactly 1.
                        modType3 = "No";
                        if (LoadsStoreAccess.EnsureLoadCase(i).StaticCorrection[j] == 1) modType3 = "Yes";

                        // The first row of a case also carries the maximum and minimum mode
                        // counts; later rows pass four values and leave those cells empty.
                        if (j == 1)
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2,
                                modType3,
                                LoadsStoreAccess.EnsureLoadCase(i).ModMax,
                                LoadsStoreAccess.EnsureLoadCase(i).ModMin
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2,
                                modType3
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows load cases with type code 2, with one row per direction entry from 1 to DofNo.
        /// </summary>
        private void Load_Cases_Response_Spectrum()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 8;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Load Type";
            MSFlex1.Columns[2].HeaderText = "Load Name";
            MSFlex1.Columns[3].HeaderText = "Function";
            MSFlex1.Columns[4].HeaderText = "Scale Factor";
            MSFlex1.Columns[5].HeaderText = "Modal Case";
            MSFlex1.Columns[6].HeaderText = "Modal Combination Method";
            MSFlex1.Columns[7].HeaderText = "Directional Combination Method";

            // modType1 is never reassigned, so every row shows "Acceleration". modType4 is set
            // only for directional codes 0 to 2, so any other code keeps the text from the
            // previous case.
            string modType1 = "Acceleration";
            string modType2 = "";
            string modType3 = "";
            string modType4 = "";
            string modType5 = "";
            string modType6 = "";
            double modType7 = 0.0;

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2)
                {
                    // EqCombination is shown as the stored text under the modal combination
                    // column, while the numeric EqCombinationD is mapped to a name for the
                    // directional column.
                    modType3 = LoadsStoreAccess.EnsureLoadCase(i).EqCombination;
                    if (LoadsStoreAccess.EnsureLoadCase(i).EqCombinationD == 0) modType4 = "CQC3";
                    if (LoadsStoreAccess.EnsureLoadCase(i).EqCombinationD == 1) modType4 = "SRSS";
                    if (LoadsStoreAccess.EnsureLoadCase(i).EqCombinationD == 2) modType4 = "Absolute";
                    // The raw modal-case number is kept as text, so it is what the cell shows when
                    // no modal case matches the lookup below.
                    modType5 = LoadsStoreAccess.EnsureLoadCase(i).ModalCase.ToString();
                    // ModalCase is a 0-based position among only the type-1 cases, which is why
                    // the count starts at -1. Example: if cases 2 and 4 are modal, a ModalCase of
                    // 1 picks case 4's name, while a ModalCase of 5 finds no match and the cell
                    // shows "5".
                    int count = -1;
                    for (int k = 1; k <= LoadsCase.Number; k++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(k).Type == 1)
                        {
                            count++;
                            if (count == LoadsStoreAccess.EnsureLoadCase(i).ModalCase)
                            {
                                modType5 = LoadsStoreAccess.EnsureLoadCase(k).Name;
                                break;
                            }
                        }
                    }

                    // DOF, Spectrum and Scale are read with 0-based indexes, hence j - 1; j itself
                    // starts at 1 so the first-row test below can compare with 1.
                    for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCase(i).DofNo; j++)
                    {
                        modType2 = LoadsStoreAccess.EnsureLoadCase(i).DOF[j - 1];
                        modType6 = LoadsStoreAccess.EnsureLoadCase(i).Spectrum[j - 1];
                        modType7 = LoadsStoreAccess.EnsureLoadCase(i).Scale[j - 1];

                        // The modal case and both combination methods belong to the whole case, so
                        // they appear only on its first direction row; later rows pass five values
                        // and leave those three cells empty.
                        if (j == 1)
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2,
                                modType6,
                                modType7,
                                modType5,
                                modType3,
                                modType4
                            });
                        }
                        else
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                LoadsStoreAccess.EnsureLoadCase(i).Name,
                                modType1,
                                modType2,
                                modType6,
                                modType7
                            });
                        }
                    }
                }
            }
        }

        #endregion
    }
}
