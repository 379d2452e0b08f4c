/*
 * Fills the form's shared MSFlex1 grid with one results table at a time: internal forces along
 * columns, beams and braces, and per-story joint tables for velocities and accelerations. Each
 * method rebuilds the grid from scratch (selection mode, column count, non-sortable columns,
 * cleared rows, fixed widths, headers), so calling any of them replaces whatever table was shown
 * before. The three force methods first reload results when Myglobals.ItIsModalResaults is 1. They
 * then walk the stories from the top down, pick frames by type code and elevation, and expand each
 * non-modal load case into its directions through LoadsCaseorder and LoadsCaseDir, adding one row
 * per analysis station. The joint methods list the joints lying on each story level for
 * response-type load cases.
 */
using MIBEZO.Core.Model;

using System;
using System.Windows.Forms;

using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        /// <summary>
        /// Builds the column-force table. Frames with type code 2 are listed under story 1 up to
        /// the top story, and there is no story-0 pass. Each listed frame gets one block of rows
        /// per non-modal load case direction, and each block has one row per station from 0 to the
        /// frame's section count.
        /// </summary>
        private void Column_Forces()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            // Setting ColumnCount adds or removes grid columns to reach exactly ten. The header
            // and width code below indexes columns 0 to 9 and depends on that.
            MSFlex1.ColumnCount = 10;

            // Sorting is switched off so the rows keep the order in which they are added: story
            // from top down, then frame number, load case, direction and station.
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            // Every column gets the same fixed width of 90, including the text columns.
            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Column";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            // The unit columns get their header text from DisplayUnits.Head, which receives the
            // label, the quantity kind and a unit string. The row values below pass the same
            // quantity kinds to DisplayUnits.RoundLegacy, so each header and its column use one
            // kind.
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Station", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("P", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("V2", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("V3", DisplayQty.Force, "kN");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("T", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("M2", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("M3", DisplayQty.Moment, "kN-m");
            // The reload has to happen before the FrameResults arrays are read in the loops below.
            // Clearing the flag means later calls skip the reload until something sets the flag to
            // 1 again.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }


            double Station = 0;
            double dStation = 0;
            int iNMax = 0;
            double length = 0;
            int LoadCount = -1;
            // Stories are walked from the highest index down to 1, so Story - 1 is never below 0
            // when the lower level is fetched.
            for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 1; Story--)
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 2)
                    {
                        int Joint0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        int Joint1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i); ;
                        var Z0 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint0), 3);
                        var Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                        // Both end elevations must lie inside the band from the level below to
                        // this story's level, with both bounds inclusive. All values are rounded
                        // to 3 decimals before comparing. With levels 0, 3 and 6, a column from Z
                        // 3 to Z 6 matches only story 2. A frame whose two ends both sit exactly
                        // on level 3 would satisfy story 1 and story 2 alike. The
                        // non-short-circuit & evaluates every comparison.
                        if (Z0 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3) & Z0 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story - 1), 3)
                            & Z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3) & Z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story - 1), 3))
                        {
                            length = StructuralModelAnalysisBridge.GetFrameLength(i);
                            // The section count sets how many stations are listed: k runs from 0
                            // to iNMax inclusive, so a frame with 4 sections produces 5 rows for
                            // each load case direction.
                            iNMax = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                            dStation = length / iNMax;
                            LoadCount = -1;
                            for (int t = 1; t <= LoadsCase.Number; t++)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                                {
                                    LoadCount++;
                                    string Direction = "";

                                    // The result index for this load case comes from
                                    // LoadsCaseorder and is incremented once per direction before
                                    // use. With LoadsCaseorder[t] = 3 and LoadsCaseDir[t] = 2, the
                                    // two directions read load index 2 and then 3. When
                                    // LoadsCaseDir[t] is 0, the case adds no rows.
                                    LoadCount = LoadsCaseorder[t] - 2;
                                    for (int j = 1; j <= LoadsCaseDir[t]; j++)
                                    {
                                        LoadCount++;
                                        // A suffix is added to the case name only when the case
                                        // has more than one direction, giving names such as "EQ-1"
                                        // and "EQ-2". Single-direction cases keep their plain
                                        // name.
                                        if (LoadsCaseDir[t] > 1)
                                            Direction = "-" + j.ToString();
                                        for (int k = 0; k <= iNMax; k++)
                                        {
                                            Station = k * dStation;
                                            // Station positions come from ResultL for this frame
                                            // and station. The last station is then forced to the
                                            // frame's full length, so the final row always shows
                                            // the member end.
                                            Station = StructuralModelAnalysisBridge.FrameResults.ResultL[i, k];
                                            if (k == iNMax) Station = length;
                                            // The axial force and the two shears have their sign
                                            // flipped and the three moments do not. All six are
                                            // divided by 1000 before unit conversion. The result
                                            // arrays do not map to columns in order: V3 reads
                                            // ResultValue4, T reads ResultValue6, M2 reads
                                            // ResultValue5 and M3 reads ResultValue3. The story
                                            // name and load case are looked up again for every
                                            // row.
                                            MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                                                  i,
                                                                  LoadsStoreAccess.EnsureLoadCase(t).Name + Direction,
                                                                  DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Station, 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue4[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue6[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, LoadCount, k] / Convert.ToDouble(1000), 3)
                                                                  );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the beam-force table for frames with type code 1. Unlike the column and brace
        /// tables, it also includes story 0. It places each beam by the elevation of its first
        /// joint only. The grid setup, result reload, load case expansion and row layout match
        /// Column_Forces.
        /// </summary>
        private void Beam_Forces()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            MSFlex1.ColumnCount = 10;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            // Column 1 holds the frame number under a beam heading. The other headers and their
            // quantity kinds are the same as in the column table.
            MSFlex1.Columns[1].HeaderText = "Beam";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Station", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("P", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("V2", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("V3", DisplayQty.Force, "kN");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("T", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("M2", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("M3", DisplayQty.Moment, "kN-m");
            // This reload has to run before the loops read FrameResults, as in the other force
            // tables. It also clears the flag, so a later table does not repeat the reload.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }


            double Station, dStation;
            int iNMax, k, Joint0, Joint1;
            double length = 0;
            int LoadCount = -1;
            iNMax = 0;
            dStation = 0;
            Station = 0;

            int PramBeam = 0;
            // The loop runs down to 0 so that beams at the base level can be assigned to story 0.
            for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 0; Story--)
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                    {
                        Joint0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        Joint1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i); ;
                        var Z0 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint0), 3);
                        var Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                        // PramBeam is reset for every frame, so a match found for an earlier frame
                        // cannot carry over to this one.
                        PramBeam = 0;
                        // For stories above 0, the band includes the upper level and excludes the
                        // lower one, so with ascending levels each beam falls in at most one
                        // story. With levels 0, 3 and 6, a beam at Z0 = 3 goes to story 1 (3 <= 3
                        // and 3 > 0) and not to story 2 (3 > 3 fails). Z1 is not checked, so a
                        // sloped beam is placed by its first end.
                        if (Story > 0)
                            if (Z0 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3) & Z0 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story - 1), 3))
                                PramBeam = 1;

                        // Story 0 has no level below it, so only beams whose rounded first-joint
                        // elevation equals the rounded base level exactly are listed there.
                        if (Story == 0)
                            if (Z0 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3))
                                PramBeam = 1;

                        if (PramBeam == 1)
                        {
                            length = StructuralModelAnalysisBridge.GetFrameLength(i);
                            // The section count gives iNMax + 1 station rows for each direction of
                            // each load case. The loop variable k is declared at method scope
                            // here, unlike the other two force methods.
                            iNMax = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                            dStation = length / iNMax;
                            LoadCount = -1;

                            for (int t = 1; t <= LoadsCase.Number; t++)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                                {
                                    LoadCount++;
                                    string Direction = "";

                                    // The base index for this case is LoadsCaseorder[t] - 2, and
                                    // it is incremented before each direction is read. That makes
                                    // the first direction read index LoadsCaseorder[t] - 1, with
                                    // each further direction one index higher.
                                    LoadCount = LoadsCaseorder[t] - 2;
                                    for (int j = 1; j <= LoadsCaseDir[t]; j++)
                                    {
                                        LoadCount++;
                                        if (LoadsCaseDir[t] > 1)
                                            Direction = "-" + j.ToString();
                                        for (k = 0; k <= iNMax; k++)
                                        {
                                            Station = k * dStation;
                                            // The station comes from ResultL[i, k], and the last
                                            // station is overwritten with the frame length so the
                                            // final row ends exactly at the member end.
                                            Station = StructuralModelAnalysisBridge.FrameResults.ResultL[i, k];
                                            if (k == iNMax) Station = length;
                                            // Row values use the same sign rules and
                                            // array-to-column mapping as the column table. P, V2
                                            // and V3 are negated. T, M2 and M3 come from
                                            // ResultValue6, ResultValue5 and ResultValue3. Every
                                            // value is divided by 1000 and rounded through
                                            // DisplayUnits.RoundLegacy to 3 digits.
                                            MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                                                  i,
                                                                  LoadsStoreAccess.EnsureLoadCase(t).Name + Direction,
                                                                  DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Station, 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue4[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue6[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, LoadCount, k] / Convert.ToDouble(1000), 3)
                                                                  );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the brace-force table for frames with type code 3. It uses the same story band
        /// test as Column_Forces, so both ends of a brace must lie between the story's lower and
        /// upper levels. Only stories 1 and up are scanned.
        /// </summary>
        private void Brace_Forces()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 10;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Brace";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Station", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("P", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("V2", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("V3", DisplayQty.Force, "kN");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("T", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("M2", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("M3", DisplayQty.Moment, "kN-m");
            // The results are reloaded and the flag is cleared before FrameResults is read, in the
            // same order as the other force tables.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }


            double Station = 0;
            double dStation = 0;
            int iNMax = 0;
            double length = 0;
            int LoadCount = -1;
            // Story 0 is never visited, so a brace is listed only if both of its ends fall within
            // some band between two defined levels.
            for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 1; Story--)
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 3)
                    {
                        int Joint0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        int Joint1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i); ;
                        var Z0 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint0), 3);
                        var Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                        // Both bounds are inclusive, and all elevations are rounded to 3 decimals
                        // first. A brace from Z 0 to Z 3, with levels 0 and 3, matches story 1. A
                        // brace spanning two stories, for example from Z 0 to Z 6, matches no
                        // story and is left out of the table.
                        if (Z0 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3) & Z0 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story - 1), 3)
                            & Z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story), 3) & Z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(Story - 1), 3))
                        {
                            length = StructuralModelAnalysisBridge.GetFrameLength(i);
                            iNMax = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                            dStation = length / iNMax;
                            LoadCount = -1;
                            for (int t = 1; t <= LoadsCase.Number; t++)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                                {
                                    LoadCount++;
                                    string Direction = "";

                                    // The load index starts at LoadsCaseorder[t] - 2 and steps
                                    // once per direction, so every direction of a multi-direction
                                    // case reads its own slice of the result arrays.
                                    LoadCount = LoadsCaseorder[t] - 2;
                                    for (int j = 1; j <= LoadsCaseDir[t]; j++)
                                    {
                                        LoadCount++;
                                        if (LoadsCaseDir[t] > 1)
                                            Direction = "-" + j.ToString();
                                        for (int k = 0; k <= iNMax; k++)
                                        {
                                            Station = k * dStation;
                                            // Each station is read from ResultL and the final one
                                            // is pinned to the frame length. The rows therefore
                                            // run from the first stored station to the exact brace
                                            // end.
                                            Station = StructuralModelAnalysisBridge.FrameResults.ResultL[i, k];
                                            if (k == iNMax) Station = length;
                                            // Each row has the same ten-column layout as the other
                                            // force tables: story name, frame number, case name
                                            // with any direction suffix, station, then P, V2, V3,
                                            // T, M2 and M3 scaled by 1/1000.
                                            MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                                                  i,
                                                                  LoadsStoreAccess.EnsureLoadCase(t).Name + Direction,
                                                                  DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Station, 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Force, -StructuralModelAnalysisBridge.FrameResults.ResultValue4[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue6[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, LoadCount, k] / Convert.ToDouble(1000), 3),
                                                                  DisplayUnits.RoundLegacy(DisplayQty.Moment, StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, LoadCount, k] / Convert.ToDouble(1000), 3)
                                                                  );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out a nine-column joint table headed in mm/sec and rad/sec. It adds rows only for
        /// response-type load cases, listing every joint whose elevation lies on a story level,
        /// from the top story down to story 0.
        /// </summary>
        private void Joint_velocities_relative()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Nine columns are used here, not ten, because joints have no station column. The
            // ColumnCount change trims or adds grid columns to match whatever table was shown
            // before.
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            // These headers are fixed strings with a line break between the label and the unit,
            // and do not go through DisplayUnits.
            MSFlex1.Columns[3].HeaderText = "UX" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[4].HeaderText = "UY" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[5].HeaderText = "UZ" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[6].HeaderText = "RX" + Environment.NewLine + "rad/sec";
            MSFlex1.Columns[7].HeaderText = "RY" + Environment.NewLine + "rad/sec";
            MSFlex1.Columns[8].HeaderText = "RZ" + Environment.NewLine + "rad/sec";

            var LoadCount = -1;
            for (int t = 1; t <= LoadsCase.Number; t++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                    LoadCount++;
                // Only load cases of type Respons produce rows. Modal, static and any other types
                // add nothing to this table.
                if (LoadsStoreAccess.EnsureLoadCase(t).Type == LoadCaseType.Respons)
                {
                    LoadCount++;
                    // Stories run from the top down and include 0, so joints at the base level are
                    // listed as well.
                    for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 0; Story--)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                        {
                            // A joint belongs to a story when its elevation is within 0.001 of
                            // that level, with no rounding. Z = 3.0004 against a level of 3 is
                            // listed. A joint between levels is not listed under any story.
                            if (Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - StructuralModelAnalysisBridge.GetStoryLevel(Story)) <= 0.001)
                            {
                                MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                      i,
                                      LoadsStoreAccess.EnsureLoadCase(t).Name,
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3)
                                      );
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets up the same nine-column joint layout as Joint_velocities_relative, with the same
        /// velocity units. It adds rows for response-type load cases at joints lying on story
        /// levels, from the top story down to story 0.
        /// </summary>
        private void Joint_velocities_absolute()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            // The unit headers are fixed strings and do not depend on the display unit settings
            // used by the force tables.
            MSFlex1.Columns[3].HeaderText = "UX" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[4].HeaderText = "UY" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[5].HeaderText = "UZ" + Environment.NewLine + "mm/sec";
            MSFlex1.Columns[6].HeaderText = "RX" + Environment.NewLine + "rad/sec";
            MSFlex1.Columns[7].HeaderText = "RY" + Environment.NewLine + "rad/sec";
            MSFlex1.Columns[8].HeaderText = "RZ" + Environment.NewLine + "rad/sec";

            var LoadCount = -1;
            for (int t = 1; t <= LoadsCase.Number; t++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                    LoadCount++;
                // Rows are added only for Respons load cases. If the model has none, the grid is
                // left with headers and no rows.
                if (LoadsStoreAccess.EnsureLoadCase(t).Type == LoadCaseType.Respons)
                {
                    LoadCount++;
                    for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 0; Story--)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                        {
                            // The 0.001 absolute tolerance means a joint is listed under every
                            // story level within that distance. Levels closer than 0.002 apart
                            // could therefore list the same joint twice.
                            if (Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - StructuralModelAnalysisBridge.GetStoryLevel(Story)) <= 0.001)
                            {
                                MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                      i,
                                      LoadsStoreAccess.EnsureLoadCase(t).Name,
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3)
                                      );
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the nine-column joint acceleration table headed in mm/sec² and rad/sec², with the
        /// same story-by-story joint selection as the velocity tables. Rows are added only for
        /// response-type load cases.
        /// </summary>
        private void Joint_accelerations_relative()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            // The headers differ from the velocity tables only in the squared time unit. The
            // label/unit line break comes from Environment.NewLine.
            MSFlex1.Columns[3].HeaderText = "UX" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[4].HeaderText = "UY" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[5].HeaderText = "UZ" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[6].HeaderText = "RX" + Environment.NewLine + "rad/sec²";
            MSFlex1.Columns[7].HeaderText = "RY" + Environment.NewLine + "rad/sec²";
            MSFlex1.Columns[8].HeaderText = "RZ" + Environment.NewLine + "rad/sec²";

            var LoadCount = -1;
            for (int t = 1; t <= LoadsCase.Number; t++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                    LoadCount++;
                // Response-type cases are the only ones that produce rows, one block per case in
                // load case order.
                if (LoadsStoreAccess.EnsureLoadCase(t).Type == LoadCaseType.Respons)
                {
                    LoadCount++;
                    // Stories are visited from the top index down to 0, so rows are grouped by
                    // story from the highest level first, then by joint number.
                    for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 0; Story--)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                        {
                            // The joint elevation is compared with the story level within 0.001,
                            // unrounded, so only joints lying on a level are listed.
                            if (Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - StructuralModelAnalysisBridge.GetStoryLevel(Story)) <= 0.001)
                            {
                                MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                      i,
                                      LoadsStoreAccess.EnsureLoadCase(t).Name,
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3)
                                      );
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the joint acceleration table in the same nine-column layout and units as
        /// Joint_accelerations_relative. It uses the same rule of listing joints that lie on story
        /// levels, for response-type load cases only.
        /// </summary>
        private void Joint_accelerations_absolute()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;

            // The rows are cleared before the headers are rewritten, so no rows from a previously
            // shown table remain when this layout is applied.
            MSFlex1.Rows.Clear();

            for (int j = 0; j < MSFlex1.ColumnCount; j++)
                MSFlex1.Columns[j].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            MSFlex1.Columns[3].HeaderText = "UX" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[4].HeaderText = "UY" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[5].HeaderText = "UZ" + Environment.NewLine + "mm/sec²";
            MSFlex1.Columns[6].HeaderText = "RX" + Environment.NewLine + "rad/sec²";
            MSFlex1.Columns[7].HeaderText = "RY" + Environment.NewLine + "rad/sec²";
            MSFlex1.Columns[8].HeaderText = "RZ" + Environment.NewLine + "rad/sec²";

            var LoadCount = -1;
            for (int t = 1; t <= LoadsCase.Number; t++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(t).Type != LoadCaseType.Modal)
                    LoadCount++;
                // Only Respons load cases add rows. Each one repeats the full top-down story and
                // joint scan below.
                if (LoadsStoreAccess.EnsureLoadCase(t).Type == LoadCaseType.Respons)
                {
                    LoadCount++;
                    for (int Story = StructuralModelAnalysisBridge.GetStoryNumbers(); Story >= 0; Story--)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                        {
                            // A joint is listed when its elevation lies within 0.001 of a story
                            // level. Joint numbers are scanned from 1 to the joint count, so rows
                            // within a story appear in joint order.
                            if (Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - StructuralModelAnalysisBridge.GetStoryLevel(Story)) <= 0.001)
                            {
                                MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(Story),
                                      i,
                                      LoadsStoreAccess.EnsureLoadCase(t).Name,
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3),
                                     Math.Round(1.1, 3)
                                      );
                            }
                        }
                    }
                }
            }
        }
    }
}
