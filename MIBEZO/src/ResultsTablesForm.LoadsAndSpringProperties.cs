/*
 * Fills the form's shared grid MSFlex1 with one model input table at a time, covering frame and
 * shell loads, diaphragms, springs and shell sections. Each method rebuilds the grid from scratch
 * before adding rows: it sets the column count, turns sorting off, clears rows, sets widths and
 * writes headers. Calling one method after another therefore replaces the shown table instead of
 * appending to it. The load tables read the model through Core.Model.StructuralModelAnalysisBridge
 * in nested loops: load pattern first, then story from the top down to the base, then element
 * number. Numbers are rounded through DisplayUnits, whose header and value helpers take a display
 * quantity, or through Math.Round with a fixed unit written into the header.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        /// <summary>
        /// Lists distributed frame loads. Rows appear for each pattern in turn, stories from
        /// GetStoryNumbers() down to 0, frames in number order, and each frame's loads in stored
        /// order. A load is written only during its own pattern's pass. Each row shows relative
        /// start and end positions, the same positions times the frame length, and start, end and
        /// uniform values divided by 1000 and rounded in display units.
        /// </summary>
        private void Frame_Loads_Distributed()
        {
            // Row-header selection picks whole rows. Together with the unsortable columns below,
            // the user sees rows in the order the loops produce.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Thirteen columns. The Rows.Add call further down must give its values in exactly
            // this count and order.
            MSFlex1.ColumnCount = 13;

            // Sorting is disabled on each column, so a header click cannot regroup rows away from
            // the pattern, story and frame order.
            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            // Rows from whatever table was shown last are dropped here, since every table method
            // in this class reuses the same grid.
            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Load Pattern";
            MSFlex1.Columns[4].HeaderText = "Load Type";
            MSFlex1.Columns[5].HeaderText = "Direction";
            MSFlex1.Columns[6].HeaderText = "Relative Distance Start";
            MSFlex1.Columns[7].HeaderText = "Relative Distance End";
            // Both distance headers go through DisplayUnits.Head with the title, the
            // StructureLength quantity and "m" as the default unit text, matching the values
            // rounded with that quantity below.
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("Absolute Distance Start", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("Absolute Distance End", DisplayQty.StructureLength, "m");
            // One column holds forces or moments depending on each load's type. If both units are
            // factory settings, the header reads kN; otherwise it shows both labels as force /
            // moment, since a single label could not cover both kinds of row.
            MSFlex1.Columns[10].HeaderText = (DisplayUnits.IsFactory(DisplayQty.Force) && DisplayUnits.IsFactory(DisplayQty.Moment))
                ? "Force at Start" + Environment.NewLine + "kN"
                : "Force at Start" + Environment.NewLine + DisplayUnits.Label(DisplayQty.Force) + " / " + DisplayUnits.Label(DisplayQty.Moment);
            MSFlex1.Columns[11].HeaderText = (DisplayUnits.IsFactory(DisplayQty.Force) && DisplayUnits.IsFactory(DisplayQty.Moment))
                ? "Force at End" + Environment.NewLine + "kN"
                : "Force at End" + Environment.NewLine + DisplayUnits.Label(DisplayQty.Force) + " / " + DisplayUnits.Label(DisplayQty.Moment);
            // Same rule for the uniform value using the per-length quantities: kN/m when both are
            // factory settings, otherwise the two labels separated by a slash.
            MSFlex1.Columns[12].HeaderText = (DisplayUnits.IsFactory(DisplayQty.ForcePerLength) && DisplayUnits.IsFactory(DisplayQty.MomentPerLength))
                ? "Uniform Load" + Environment.NewLine + "kN/m"
                : "Uniform Load" + Environment.NewLine + DisplayUnits.Label(DisplayQty.ForcePerLength) + " / " + DisplayUnits.Label(DisplayQty.MomentPerLength);

            // Lookup tables read by stored codes: direction codes 0 to 8 index LoadType, type
            // codes 1 (Force) and 2 (Moment) index MType, and frame type codes 1 to 3 index
            // VConnect. Index 0 of MType and VConnect is an empty entry.
            string[] LoadType = { "Local - 1", "Local - 2", "Local - 3", "Global - X", "Global - Y", "Gravity", "Global-X Proj", "Global-Y Proj", "Gravity Proj" };
            string[] MType = { "", "Force", "Moment" };
            string[] VConnect = { "", "Beam", "Column", "Brace" };
            // Set to 1 when the current frame belongs to the current story; it is reset to 0 for
            // every frame.
            int inStory;

            // Iterate over each load (this is an outer loop)
            for (int loadIndex = 1; loadIndex <= Loads.Number; loadIndex++)
            {
                // Iterate over each story
                for (int storyIndex = Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
                    storyIndex >= 0;
                    storyIndex--)
                {
                    // Iterate over each frame
                    for (int rpi = 1; rpi <= Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); rpi++)
                    {
                        // VConnect maps type 1 to Beam. Type-1 frames are placed in a story by
                        // their first joint only, while other types need both joints inside the
                        // story band.
                        int vConnectType = Core.Model.StructuralModelAnalysisBridge.GetFrameType(rpi);
                        // At story 0 only type-1 frames are tested, so frames of other types are
                        // never listed under the base story.
                        if (!(vConnectType == 1) && (storyIndex == 0)) continue;

                        // From and To are the frame's end joints. x1 and z1 both hold Z
                        // coordinates, of From and of To, rounded to 3 decimals so they compare
                        // exactly with story levels rounded the same way.
                        int From = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(rpi);
                        int To = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(rpi);
                        double x1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(From), 3);
                        double z1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(To), 3);

                        inStory = 0;
                        if (vConnectType == 1)
                        {
                            if (storyIndex > 0)
                            {
                                // For story s above the base, a type-1 frame matches when x1 lies
                                // in (level[s-1], level[s]]. With levels 0, 3 and 6, a frame at Z
                                // 3.000 falls in story 1, not story 2, because the lower bound is
                                // exclusive.
                                if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                    && x1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                    inStory = 1;
                            }
                            if (storyIndex == 0)
                            {
                                // At the base there is no lower level, so a type-1 frame matches
                                // story 0 only when x1 equals GetStoryLevel(0) after rounding.
                                if (x1 == Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3))
                                    inStory = 1;
                            }
                        }
                        else
                        {
                            // Other types need both ends inside [level[s-1], level[s]] with
                            // inclusive bounds. With levels 0, 3 and 6, a column from Z 0 to 3
                            // matches story 1. storyIndex is at least 1 here because story 0 was
                            // skipped above, so storyIndex - 1 is not negative.
                            if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && x1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3)
                                && z1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && z1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                inStory = 1;
                        }

                        if (inStory != 1) continue;

                        // Frame length, used to turn relative positions into absolute ones. For
                        // example, relative 0.25 on a frame of length 6 gives 1.5.
                        double damageDistance = Core.Model.StructuralModelAnalysisBridge.GetFrameLength(rpi);
                        // Number of distributed loads on this frame. They are read with 1-based
                        // indices from 1 to frDLCount, so a count of 0 adds no rows.
                        int frDLCount = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(rpi);

                        for (int loadNo = 1; loadNo <= frDLCount; loadNo++)
                        {
                            int LPatternNo = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(rpi, loadNo);
                            // Stored pattern numbers start at 0 while loadIndex starts at 1, so a
                            // load with pattern 0 is written in the first pass. Loads of any other
                            // pattern are skipped until their own pass.
                            if ((LPatternNo + 1) == loadIndex)
                            {
                                // dist1 and dist2 are relative positions along the frame. They are
                                // shown rounded as stored and again multiplied by the length.
                                double dist1 = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(rpi, loadNo);
                                double dist2 = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(rpi, loadNo);
                                bool typ = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(rpi, loadNo) == 2;
                                // Type code 2 marks a moment load and selects Moment and
                                // MomentPerLength for rounding; any other code selects Force and
                                // ForcePerLength. Values are divided by 1000 first, so a stored
                                // start value of 12500 goes to RoundLegacy as 12.5.
                                DisplayQty fQty = typ ? DisplayQty.Moment : DisplayQty.Force;
                                DisplayQty pQty = typ ? DisplayQty.MomentPerLength : DisplayQty.ForcePerLength;

                                // The cell values must follow the column order set above. The
                                // pattern cell names the load's own pattern, loadIndex
                                // (LPatternNo + 1). LoadType, MType and VConnect are indexed
                                // directly, so a stored code outside their range throws.
                                MSFlex1.Rows.Add(new object[] { Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                    rpi, VConnect[vConnectType],
                                    Core.Model.LoadsStoreAccess.EnsureLoadPattern(loadIndex).Name,
                                    MType[Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(rpi, loadNo)],
                                    LoadType[Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(rpi, loadNo)],
                                    Math.Round(dist1, 3), Math.Round(dist2, 3),
                                    DisplayUnits.RoundLegacy(DisplayQty.StructureLength, dist1 * damageDistance, 3),
                                    DisplayUnits.RoundLegacy(DisplayQty.StructureLength, dist2 * damageDistance, 3),
                                    DisplayUnits.RoundLegacy(fQty, Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(rpi, loadNo) / 1000d, 3),
                                    DisplayUnits.RoundLegacy(fQty, Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(rpi, loadNo) / 1000d, 3),
                                    DisplayUnits.RoundLegacy(pQty, Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(rpi, loadNo) / 1000d, 3) });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists frame temperature loads, using the same pattern, story and frame loops and the
        /// same story test as the distributed table. It writes one row for each temperature load
        /// whose pattern matches the current pass.
        /// </summary>
        private void Frame_Loads_Temperature()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Six columns, which the Rows.Add call below fills in the same order.
            MSFlex1.ColumnCount = 6;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 100;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Load Pattern";
            // The unit is written into the header as C, and the value below is only rounded,
            // without passing through DisplayUnits.
            MSFlex1.Columns[4].HeaderText = "Uniform Temp" + Environment.NewLine + "C";
            MSFlex1.Columns[5].HeaderText = "Include Joint Temp";

            string[] VConnect = { "", "Beam", "Column", "Brace" };
            int inStory;

            // One pass per load pattern. Rows are grouped by pattern first, then by story, then by
            // frame.
            for (int loadIndex = 1; loadIndex <= Loads.Number; loadIndex++)
            {
                // Stories are visited from the highest index down to 0, so upper stories appear
                // first within each pattern.
                for (int storyIndex = Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
                    storyIndex >= 0;
                    storyIndex--)
                {
                    for (int rpi = 1; rpi <= Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); rpi++)
                    {
                        int vConnectType = Core.Model.StructuralModelAnalysisBridge.GetFrameType(rpi);
                        // As in the distributed table, story 0 takes only type-1 frames.
                        if (!(vConnectType == 1) && (storyIndex == 0)) continue;

                        int From = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(rpi);
                        int To = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(rpi);
                        double x1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(From), 3);
                        double z1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(To), 3);

                        inStory = 0;
                        // Same membership rule as the distributed table. Type-1 frames test x1
                        // against (level[s-1], level[s]], or equality with the base level at story
                        // 0. Other types need both ends inside the inclusive band.
                        if (vConnectType == 1)
                        {
                            if (storyIndex > 0)
                            {
                                if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                    && x1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                    inStory = 1;
                            }
                            if (storyIndex == 0)
                            {
                                if (x1 == Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3))
                                    inStory = 1;
                            }
                        }
                        else
                        {
                            if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && x1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3)
                                && z1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && z1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                inStory = 1;
                        }

                        if (inStory != 1) continue;

                        // Number of temperature loads on this frame, read with indices from 1 to
                        // frTLCount.
                        int frTLCount = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTNumber(rpi);

                        for (int i = 1; i <= frTLCount; i++)
                        {
                            int LPatternNo = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTPattern(rpi, i);
                            // The stored pattern is 0-based, so it matches when one more than it
                            // equals the 1-based loadIndex.
                            if ((LPatternNo + 1) == loadIndex)
                            {
                                // As in the other frame tables, the pattern name comes from the
                                // pattern itself, found by the 1-based loadIndex.
                                string lpName = Core.Model.LoadsStoreAccess.EnsureLoadPattern(loadIndex).Name;
                                // Uniform temperature is rounded to 3 decimals. The include-joint
                                // flag shows Yes only for code 1; every other value shows No.
                                MSFlex1.Rows.Add(new object[] { Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                    rpi, VConnect[vConnectType], lpName,
                                    Math.Round(Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTUniform(rpi, i), 3),
                                    Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTIncludeJointTemperatures(rpi, i) == 1 ? "Yes" : "No" });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists point loads on frames with the same loops and story test as the distributed table.
        /// Each row shows one relative position, that position times the frame length, and the
        /// value divided by 1000. Here the units are fixed in the headers and numbers use
        /// Math.Round directly, without DisplayUnits conversion.
        /// </summary>
        private void Frame_Loads_Point()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Load Pattern";
            MSFlex1.Columns[4].HeaderText = "Load Type";
            MSFlex1.Columns[5].HeaderText = "Direction";
            MSFlex1.Columns[6].HeaderText = "Relative Distance";
            // These headers are fixed as m and kN, unlike the distributed table, whose headers
            // come from DisplayUnits.
            MSFlex1.Columns[7].HeaderText = "Absolute Distance" + Environment.NewLine + "m";
            MSFlex1.Columns[8].HeaderText = "Force" + Environment.NewLine + "kN";

            string[] LoadType = { "Local - 1", "Local - 2", "Local - 3", "Global - X", "Global - Y", "Gravity", "Global-X Proj", "Global-Y Proj", "Gravity Proj" };
            string[] MType = { "", "Force", "Moment" };
            string[] VConnect = { "", "Beam", "Column", "Brace" };
            int inStory;

            for (int loadIndex = 1; loadIndex <= Loads.Number; loadIndex++)
            {
                for (int storyIndex = Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
                    storyIndex >= 0;
                    storyIndex--)
                {
                    for (int rpi = 1; rpi <= Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); rpi++)
                    {
                        int vConnectType = Core.Model.StructuralModelAnalysisBridge.GetFrameType(rpi);
                        if (!(vConnectType == 1) && (storyIndex == 0)) continue;

                        int From = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(rpi);
                        int To = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(rpi);
                        double x1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(From), 3);
                        double z1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(To), 3);

                        inStory = 0;
                        // Same membership test: type-1 frames use the half-open band on the first
                        // joint, other types use the inclusive band on both joints.
                        if (vConnectType == 1)
                        {
                            if (storyIndex > 0)
                            {
                                if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                    && x1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                    inStory = 1;
                            }
                            if (storyIndex == 0)
                            {
                                if (x1 == Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3))
                                    inStory = 1;
                            }
                        }
                        else
                        {
                            if (x1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && x1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3)
                                && z1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && z1 >= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                inStory = 1;
                        }

                        if (inStory != 1) continue;

                        // Frame length times the relative distance gives the absolute distance.
                        // For example, 0.5 on a frame of length 4 gives 2.
                        double damageDistance = Core.Model.StructuralModelAnalysisBridge.GetFrameLength(rpi);
                        // Number of point loads on this frame, read from 1 to frPLCount.
                        int frPLCount = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(rpi);

                        for (int loadNo = 1; loadNo <= frPLCount; loadNo++)
                        {
                            int LPatternNo = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(rpi, loadNo);
                            // Matches the 0-based stored pattern to the 1-based pass index.
                            if ((LPatternNo + 1) == loadIndex)
                            {
                                double dist = Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(rpi, loadNo);

                                // The value is divided by 1000 and rounded to 3 decimals, so 2500
                                // shows as 2.5. The Load Type cell still names Force or Moment
                                // from the stored type code.
                                MSFlex1.Rows.Add(new object[] { Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                    rpi, VConnect[vConnectType],
                                    Core.Model.LoadsStoreAccess.EnsureLoadPattern(loadIndex).Name,
                                    MType[Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(rpi, loadNo)],
                                    LoadType[Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(rpi, loadNo)],
                                    Math.Round(dist, 3),
                                    Math.Round(dist * damageDistance, 3),
                                    Math.Round(Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(rpi, loadNo) / 1000d, 3) });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists uniform shell loads by pattern, story and shell. Story membership uses only the
        /// shell's first joint, with the same half-open band as type-1 frames. The loads come from
        /// the shell object in Core.Model.ShellStoreAccess rather than from bridge getters.
        /// </summary>
        private void Shell_Loads_Uniform()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Load Pattern";
            MSFlex1.Columns[3].HeaderText = "Direction";
            // Load header from DisplayUnits.Head with ForcePerArea and "kN/m²" as the default unit
            // text.
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("Load", DisplayQty.ForcePerArea, "kN/m²");

            string[] LoadType = { "Local - 1", "Local - 2", "Local - 3", "Global - X", "Global - Y", "Gravity", "Global-X Proj", "Global-Y Proj", "Gravity Proj" };

            for (int loadIndex = 1; loadIndex <= Loads.Number; loadIndex++)
            {
                for (int storyIndex = Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
                    storyIndex >= 0;
                    storyIndex--)
                {
                    for (int i = 1; i <= Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                    {
                        // Shells of type 4 are skipped before any story test, so they never appear
                        // in this table.
                        if (Core.Model.StructuralModelAnalysisBridge.GetShellType(i) == 4) continue;

                        // Joint number 1 is the shell's first joint; its Z alone decides the
                        // story.
                        int PIndex = Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, 1);
                        double Z1 = Math.Round(Core.Model.StructuralModelAnalysisBridge.GetZ(PIndex), 3);

                        int inStory = 0;
                        // Above the base, a shell matches when Z1 is in (level[s-1], level[s]].
                        // For example, with levels 0 and 3, a shell at Z 3 is in story 1. At the
                        // base, Z1 must equal GetStoryLevel(0).
                        if (storyIndex > 0)
                        {
                            if (Z1 <= Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3)
                                && Z1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex - 1)), 3))
                                inStory = 1;
                        }
                        if (storyIndex == 0)
                        {
                            if (Z1 == Math.Round(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel((storyIndex)), 3))
                                inStory = 1;
                        }

                        if (inStory == 1)
                        {
                            // A shell that the store cannot return, or returns as null, gives no
                            // rows even when it passes the story test.
                            if (!Core.Model.ShellStoreAccess.TryGetShell(i, out var shell)
                                || shell == null) continue;

                            // A null Loads list counts as zero loads, so the loop below does not
                            // run.
                            int shLCount = shell.Loads?.Count ?? 0;
                            for (int loadNo = 1; loadNo <= shLCount; loadNo++)
                            {

                                // loadNo runs from 1, while the list is indexed from 0, hence
                                // loadNo - 1.
                                MIBEZO.Classes.StructuralShellLoad ShL = shell.Loads[loadNo - 1];
                                int LPatternNo = ShL.PatternIndex;
                                // The load's 0-based PatternIndex is matched against the 1-based
                                // pass index.
                                if ((LPatternNo + 1) == loadIndex)
                                {
                                    // The direction code indexes LoadType. The uniform value goes
                                    // to RoundLegacy with ForcePerArea without the division by
                                    // 1000 that the frame tables apply.
                                    MSFlex1.Rows.Add(new object[] { Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyIndex),
                                        i,
                                        Core.Model.LoadsStoreAccess.EnsureLoadPattern(loadIndex).Name,
                                        LoadType[ShL.Direction],
                                        DisplayUnits.RoundLegacy(DisplayQty.ForcePerArea, ShL.Uniform, 3) });
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Lists diaphragms by name and type, one row per index from 1 to Diaphragms.Number. Rigid
        /// code 1 shows as Rigid and code 2 as Semi Rigid.
        /// </summary>
        private void DiaphragmsOR()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 2;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Type";

            string type2;
            type2 = "";
            // Name and Rigid are read with indices starting at 1; index 0 is not read.
            for (int rpi = 1; rpi <= Diaphragms.Number; rpi++)
            {
                if (Diaphragms.Rigid[rpi] == 1) type2 = "Rigid";
                if (Diaphragms.Rigid[rpi] == 2) type2 = "Semi Rigid";
                MSFlex1.Rows.Add(new object[] { Diaphragms.Name[rpi],
                    type2 });
            }
        }

        /// <summary>
        /// Lists point springs in index order. An index whose store lookup fails is skipped, so the
        /// grid can hold fewer rows than PointSpring.Number. The six stiffnesses are divided by
        /// 1000 and rounded in display units.
        /// </summary>
        private void Spring_Properties_Point()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 7;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            // Translational columns use TransStiffness with a default of kN/m; rotational columns
            // use RotStiffness with a default of kN-m/rad. The quantities match those passed to
            // RoundLegacy in the row.
            MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("UX", DisplayQty.TransStiffness, "kN/m");
            MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("UY", DisplayQty.TransStiffness, "kN/m");
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("UZ", DisplayQty.TransStiffness, "kN/m");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("RX", DisplayQty.RotStiffness, "kN-m/rad");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("RY", DisplayQty.RotStiffness, "kN-m/rad");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("RZ", DisplayQty.RotStiffness, "kN-m/rad");

            for (int rpi = 1; rpi <= PointSpring.Number; rpi++)
            {
                // A spring the store does not return adds no row, and the loop moves to the next
                // index.
                if (!Core.Model.SpringStoreAccess.TryGetPointSpring(rpi, out var spring))
                    continue;

                // Each stiffness is divided by 1000 before rounding, so a TranslationX of 25000
                // reaches RoundLegacy as 25.
                MSFlex1.Rows.Add(new object[] { spring.Name,
                    DisplayUnits.RoundLegacy(DisplayQty.TransStiffness, spring.TranslationX / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.TransStiffness, spring.TranslationY / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.TransStiffness, spring.TranslationZ / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.RotStiffness, spring.RotationX / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.RotStiffness, spring.RotationY / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.RotStiffness, spring.RotationZ / 1000.0, 3) });
            }
        }

        /// <summary>
        /// Lists line springs in index order, skipping indices the store does not return. The three
        /// translational values are divided by 1000 and rounded through DisplayUnits with the
        /// ForcePerArea quantity. The rotational value is divided by 1000 and rounded with
        /// Math.Round under a fixed header.
        /// </summary>
        private void Spring_Properties_Line()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            // The U headers use the ForcePerArea quantity with "kN/m/m" as the default text, the
            // same quantity used to round their values.
            MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("U1", DisplayQty.ForcePerArea, "kN/m/m");
            MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("U2", DisplayQty.ForcePerArea, "kN/m/m");
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("U3", DisplayQty.ForcePerArea, "kN/m/m");
            // The R1 unit is fixed as kN/rad, and its value below is not converted by
            // DisplayUnits.
            MSFlex1.Columns[4].HeaderText = "R1" + Environment.NewLine + "kN/rad";

            for (int rpi = 1; rpi <= LineSpring.Number; rpi++)
            {
                // A missing spring adds no row.
                if (!Core.Model.SpringStoreAccess.TryGetLineSpring(rpi, out var spring))
                    continue;

                // All four values are divided by 1000, so a Translation1 of 5000 shows as 5 before
                // display conversion.
                MSFlex1.Rows.Add(new object[] { spring.Name,
                    DisplayUnits.RoundLegacy(DisplayQty.ForcePerArea, spring.Translation1 / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.ForcePerArea, spring.Translation2 / 1000.0, 3),
                    DisplayUnits.RoundLegacy(DisplayQty.ForcePerArea, spring.Translation3 / 1000.0, 3),
                    Math.Round(spring.Rotation1 / 1000.0, 3) });
            }
        }

        /// <summary>
        /// Lists shell sections: all slabs first, then all walls, one row for each section the
        /// stores return. Each row shows a literal design type, an element type from the MType
        /// code, the material name looked up by index, and the thickness rounded to 3 decimals.
        /// </summary>
        private void Shell_Sections_Summary()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;

            foreach (DataGridViewColumn C in MSFlex1.Columns)
                C.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int rpi = 0; rpi < MSFlex1.ColumnCount; rpi++)
                MSFlex1.Columns[rpi].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Design Type";
            MSFlex1.Columns[2].HeaderText = "Element Type";
            MSFlex1.Columns[3].HeaderText = "Material";
            // Thickness is shown with a fixed m header and Math.Round, without DisplayUnits.
            MSFlex1.Columns[4].HeaderText = "Total Thickness" + Environment.NewLine + "m";

            string material, type2;
            material = "";
            type2 = "";
            for (int rpi = 1; rpi <= Slab.Number; rpi++)
            {
                // Slabs missing from the store or stored as null are skipped.
                if (!Core.Model.SlabStoreAccess.TryGetSlab(rpi, out var slab) || slab == null)
                    continue;
                // If the material lookup fails or returns null, the material cell is empty but the
                // row is still added.
                if (Core.Model.MaterialStoreAccess.TryGetMaterial(slab.MaterialIndex, out var slabMat) && slabMat != null) material = slabMat.Name; else material = string.Empty;
                // MType code 1 shows as Shell Thin, 2 as Shell Thick, 3 as Membrane and 4 as
                // Layered.
                if (slab.MType == 1) type2 = "Shell Thin";
                if (slab.MType == 2) type2 = "Shell Thick";
                if (slab.MType == 3) type2 = "Membrane";
                if (slab.MType == 4) type2 = "Layered";
                MSFlex1.Rows.Add(new object[] { slab.Name,
                    "Slab",
                    type2,
                    material,
                    Math.Round(slab.Thickness, 3) });
            }

            // Walls are appended after every slab, with no clearing in between, so both kinds
            // share one table.
            for (int rpi = 1; rpi <= Wall.Number; rpi++)
            {
                // Walls missing from the store or stored as null are skipped.
                if (!Core.Model.WallStoreAccess.TryGetWall(rpi, out var wall) || wall == null)
                    continue;
                // Same material fallback as for slabs: an empty name when the lookup fails or
                // returns null.
                if (Core.Model.MaterialStoreAccess.TryGetMaterial(wall.MaterialIndex, out var wallMat) && wallMat != null) material = wallMat.Name; else material = string.Empty;
                if (wall.MType == 1) type2 = "Shell Thin";
                if (wall.MType == 2) type2 = "Shell Thick";
                if (wall.MType == 3) type2 = "Membrane";
                if (wall.MType == 4) type2 = "Layered";
                // The literal "Wall" in the design type column separates these rows from the
                // "Slab" rows above.
                MSFlex1.Rows.Add(new object[] { wall.Name,
                    "Wall",
                    type2,
                    material,
                    Math.Round(wall.Thickness, 3) });
            }
        }
    }
}
