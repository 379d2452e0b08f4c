/*
 * Fills the shared grid MSFlex1 with tables of shell, joint and frame assignments read from
 * StructuralModelAnalysisBridge, one table per method. Each method first resets the grid's column
 * count, sorting, widths, headers and rows. It then walks stories from the highest index down to 0
 * and, inside each story, walks elements in ascending number, adding a row when the element's
 * rounded elevation places it on that story. Most methods then make a second pass over all
 * elements and append rows for those whose elevation matches DROWcls.levelValue[1], labelled with
 * DROWcls.levelName[1]. Every method rewrites the same grid, so only the table built last stays on
 * screen.
 */
using MIBEZO.Core.Model;
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        /// <summary>
        /// Lists shells whose local-axis rotation angle is not zero, one row per shell per matching
        /// story, with columns story name, shell number, type label and angle in degrees.
        /// </summary>
        private void Shell_Assignments_Local_Axes()
        {
            // Each table method repeats this reset block in the same order: setting ColumnCount
            // adds or removes columns so the grid fits this table, which lets the SortMode loop
            // reach the new columns. Sorting is turned off so rows keep their story-by-story
            // order.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Rows from the previously shown table are dropped before any new row is added;
            // Rows.Add below relies on the column count set above.
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Type";
            // The header carries a line break, so the unit appears on a second header line under
            // the word Angle.
            MSFlex1.Columns[3].HeaderText = "Angle" + Environment.NewLine + "deg";

            // Indexed directly by the shell type code: codes 1, 2 and 4 get the labels Slab, Wall
            // and Footing, and codes 0 and 3 map to empty text. A code outside 0..4 would throw
            // IndexOutOfRangeException when the row is built.
            string[] shellTypeNames = { "", "Slab", "Wall", "", "Footing" };
            // Shared flag meaning "add a row for this shell on this story". It is reset for every
            // shell before the tests, so a result from an earlier shell never carries over.
            int includeRow = 0;
            // Stories run from the top index down to 0, so the finished table reads from the
            // highest story to the lowest. Each shell is tested once against every story.
            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
                {
                    int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                    double angle = StructuralModelAnalysisBridge.GetShellRotateAngle(shell);
                    // Only rotated shells are listed; an exact 0.0 angle skips the shell for every
                    // story.
                    if (angle == 0.0)
                        continue;
                    // Walls (type 2) are never placed on story 0, because the wall test below
                    // reads the level of story - 1. This skip keeps that index at 0 or above.
                    if (shellType == 2 && story == 0)
                        continue;
                    // The first two joints give the starting elevations. For walls, z2 is replaced
                    // below by the first joint whose elevation differs from z1.
                    int pointNums = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                    int jointA = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
                    int jointB = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
                    // Elevations are rounded to three decimals before every comparison. For
                    // example, 2.9996 and 3.0004 both become 3.0 and compare equal to a story
                    // level of 3.0.
                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointA), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointB), 3);
                    if (shellType == 2)
                    {
                        // Walks the wall's joints from the second one and stops at the first joint
                        // whose rounded elevation differs from z1, giving the wall's other height.
                        // If every joint has the same elevation, z2 ends as the last joint's
                        // value, equal to z1. If pointNums is below 2, the loop does not run and
                        // z2 keeps joint 2's value.
                        for (int jii = 2; jii <= pointNums; jii++)
                        {
                            jointB = StructuralModelAnalysisBridge.GetShellJointNo(shell, jii);
                            z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointB), 3);
                            if (z2 != z1) break;
                        }
                    }
                    includeRow = 0;
                    // Non-wall shells are placed by their first joint only. Above story 0, the
                    // range is lower level exclusive to upper level inclusive: with levels 0.0 and
                    // 3.0, a slab at z1 = 3.0 belongs to story 1, while one at z1 = 0.0 fails the
                    // strict > test there.
                    if (shellType != 2)
                    {
                        if (story > 0)
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                                z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                                includeRow = 1;
                        // On story 0, a non-wall shell matches only when its first joint sits
                        // exactly at that story's rounded level. This is where a slab at z1 = 0.0
                        // from the example above is picked up.
                        if (story == 0)
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                                includeRow = 1;
                    }
                    else
                    {
                        // A wall must have both its first joint and its found second elevation
                        // inside the closed range from the level below to this story's level. With
                        // levels 3.0 and 6.0, a wall spanning 3.0 to 6.0 matches story 2. Because
                        // both ends are inclusive, a wall whose ends both sit exactly on a shared
                        // level can also match the adjacent story.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) &&
                            z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                            includeRow = 1;
                    }
                    // The story column shows the story's name, not its index. The values are
                    // passed in the column order set above.
                    if (includeRow == 1)
                        MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), shell,
                            shellTypeNames[shellType], angle);
                }
            }

            // A second pass, after all story rows, for non-wall rotated shells whose first joint
            // lies exactly at DROWcls.levelValue[1]. These rows are appended at the end under
            // DROWcls.levelName[1], whatever matched in the story loop. Walls are left out of this
            // pass.
            for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                double angle = StructuralModelAnalysisBridge.GetShellRotateAngle(shell);
                if (angle == 0.0)
                    continue;
                if (shellType != 2)
                {
                    int jointA = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
                    double zt = Math.Round(StructuralModelAnalysisBridge.GetZ(jointA), 3);
                    if (zt == Math.Round(DROWcls.levelValue[1], 3))
                        MSFlex1.Rows.Add(DROWcls.levelName[1], shell, shellTypeNames[shellType], angle);
                }
            }
        }

        /// <summary>
        /// Lists shell stiffness and mass modifiers, one row per shell per matching story. It uses
        /// the same placement rules as the local-axes table but without the nonzero-angle filter,
        /// so every placed shell appears whatever its rotation.
        /// </summary>
        private void Shell_Assignments_Property_Modifiers()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Thirteen columns: story, name and type, then ten modifier values in the order f11,
            // f22, f12, m11, m22, m12, v13, v23, Mass and Weight. Rows.Add below must keep exactly
            // this order.
            MSFlex1.ColumnCount = 13;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Type";
            MSFlex1.Columns[3].HeaderText = "f11";
            MSFlex1.Columns[4].HeaderText = "f22";
            MSFlex1.Columns[5].HeaderText = "f12";
            MSFlex1.Columns[6].HeaderText = "m11";
            MSFlex1.Columns[7].HeaderText = "m22";
            MSFlex1.Columns[8].HeaderText = "m12";
            MSFlex1.Columns[9].HeaderText = "v13";
            MSFlex1.Columns[10].HeaderText = "v23";
            MSFlex1.Columns[11].HeaderText = "Mass";
            MSFlex1.Columns[12].HeaderText = "Weight";

            // Same type-code lookup as in the local-axes table: codes 1, 2 and 4 are labelled and
            // codes outside 0..4 would throw.
            string[] shellTypeNames = { "", "Slab", "Wall", "", "Footing" };
            int includeRow = 0;
            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
                {
                    int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                    // Walls are skipped on story 0 so that the wall range test can read the level
                    // of story - 1 without going below index 0.
                    if (shellType == 2 && story == 0)
                        continue;
                    int pointNums = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                    int jointA = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
                    int jointB = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointA), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointB), 3);
                    if (shellType == 2)
                    {
                        // Finds the wall's second elevation as the first joint from index 2 onward
                        // whose rounded z differs from z1. It falls back to the last joint's z
                        // when all joints match.
                        for (int jii = 2; jii <= pointNums; jii++)
                        {
                            jointB = StructuralModelAnalysisBridge.GetShellJointNo(shell, jii);
                            z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointB), 3);
                            if (z2 != z1) break;
                        }
                    }
                    includeRow = 0;
                    // Non-wall shells use the first joint only: half-open range (lower level
                    // exclusive, upper inclusive) above story 0, and an exact level match on story
                    // 0.
                    if (shellType != 2)
                    {
                        if (story > 0)
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                                z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                                includeRow = 1;
                        if (story == 0)
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                                includeRow = 1;
                    }
                    else
                    {
                        // Walls need both found elevations inside the closed range between the
                        // level below and this story's level.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) &&
                            z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                            includeRow = 1;
                    }
                    // Each modifier is fetched from the bridge only when a row is actually added,
                    // in the same order as the column headers.
                    if (includeRow == 1)
                        MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), shell,
                            shellTypeNames[shellType],
                            StructuralModelAnalysisBridge.GetShellModifiersF11(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersF22(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersF12(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM11(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM22(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM12(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersV13(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersV23(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersMass(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersWeight(shell));
                }
            }

            // Appends rows, after all story rows, for non-wall shells whose first joint is exactly
            // at DROWcls.levelValue[1], labelled with DROWcls.levelName[1]. Unlike the local-axes
            // table, there is no angle filter here.
            for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                if (shellType != 2)
                {
                    int jointA = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
                    double zt = Math.Round(StructuralModelAnalysisBridge.GetZ(jointA), 3);
                    if (zt == Math.Round(DROWcls.levelValue[1], 3))
                        MSFlex1.Rows.Add(DROWcls.levelName[1], shell,
                            shellTypeNames[shellType],
                            StructuralModelAnalysisBridge.GetShellModifiersF11(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersF22(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersF12(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM11(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM22(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersM12(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersV13(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersV23(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersMass(shell),
                            StructuralModelAnalysisBridge.GetShellModifiersWeight(shell));
                }
            }
        }

        /// <summary>
        /// Summarises each joint that sits exactly on a story level: its diaphragm, a combined
        /// restraint string and its point spring name.
        /// </summary>
        private void Joint_Assignments_Summary()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;
            // These strings are reused for every joint; the six direction parts are reset to empty
            // before each joint is tested, so flags never leak from one joint to the next.
            string strX, strY, strZ, strRX, strRY, strRZ, eRestraint, sSpring, lDiaph;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Diaphragm";
            MSFlex1.Columns[3].HeaderText = "Restraints";
            MSFlex1.Columns[4].HeaderText = "Spring";

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                // A joint belongs to a story only when its rounded z equals the story's rounded
                // level exactly; joints between levels produce no row in this loop.
                for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) ==
                        Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                    {
                        strX = "";
                        strY = "";
                        strZ = "";
                        strRX = "";
                        strRY = "";
                        strRZ = "";
                        // A flag value of 1 adds that direction's code followed by "; ". Any other
                        // value leaves the part empty.
                        if (StructuralModelAnalysisBridge.GetFixX(joint) == 1) strX = "UX; ";
                        if (StructuralModelAnalysisBridge.GetFixY(joint) == 1) strY = "UY; ";
                        if (StructuralModelAnalysisBridge.GetFixZ(joint) == 1) strZ = "UZ; ";
                        if (StructuralModelAnalysisBridge.GetFixRx(joint) == 1) strRX = "RX; ";
                        if (StructuralModelAnalysisBridge.GetFixRy(joint) == 1) strRY = "RY; ";
                        if (StructuralModelAnalysisBridge.GetFixRz(joint) == 1) strRZ = "RZ; ";
                        // The parts are joined in a fixed UX, UY, UZ, RX, RY, RZ order. For
                        // example, fixed X and Z with rotation about Z gives "UX; UZ; RZ; ", and
                        // an unrestrained joint gives an empty cell.
                        eRestraint = strX + strY + strZ + strRX + strRY + strRZ;

                        int springIdx = StructuralModelAnalysisBridge.GetSpringIndex(joint);
                        // Looks the spring up by the joint's spring index; when TryGetPointSpring
                        // returns false, the cell is left empty.
                        sSpring = MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(springIdx, out var springEntry) ? springEntry.Name : string.Empty;

                        int diaphIdx = StructuralModelAnalysisBridge.GetDiaphragmIndex(joint);
                        // Diaphragms.Name is read at the joint's index before the zero check, so
                        // the array must cover index 0. Index 0 is then shown with the fixed label
                        // written on the next line instead of the stored name.
                        lDiaph = Diaphragms.Name[diaphIdx];
                        if (diaphIdx == 0) lDiaph = "Diconnected";
                        MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), joint, lDiaph, eRestraint, sSpring);
                    }
                }
            }

            // Second pass over all joints: those lying exactly at DROWcls.levelValue[1] are
            // appended after the story rows under DROWcls.levelName[1], built with the same
            // restraint, spring and diaphragm logic.
            for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) == Math.Round(DROWcls.levelValue[1], 3))
                {
                    strX = "";
                    strY = "";
                    strZ = "";
                    strRX = "";
                    strRY = "";
                    strRZ = "";
                    if (StructuralModelAnalysisBridge.GetFixX(joint) == 1) strX = "UX; ";
                    if (StructuralModelAnalysisBridge.GetFixY(joint) == 1) strY = "UY; ";
                    if (StructuralModelAnalysisBridge.GetFixZ(joint) == 1) strZ = "UZ; ";
                    if (StructuralModelAnalysisBridge.GetFixRx(joint) == 1) strRX = "RX; ";
                    if (StructuralModelAnalysisBridge.GetFixRy(joint) == 1) strRY = "RY; ";
                    if (StructuralModelAnalysisBridge.GetFixRz(joint) == 1) strRZ = "RZ; ";
                    eRestraint = strX + strY + strZ + strRX + strRY + strRZ;

                    int springIdx = StructuralModelAnalysisBridge.GetSpringIndex(joint);
                    sSpring = MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(springIdx, out var springEntry) ? springEntry.Name : string.Empty;

                    int diaphIdx = StructuralModelAnalysisBridge.GetDiaphragmIndex(joint);
                    lDiaph = Diaphragms.Name[diaphIdx];
                    if (diaphIdx == 0) lDiaph = "Diconnected";
                    MSFlex1.Rows.Add(DROWcls.levelName[1], joint, lDiaph, eRestraint, sSpring);
                }
            }
        }

        /// <summary>
        /// Lists, per story, only the joints that have at least one fixed degree of freedom, with
        /// one Yes or No column per direction.
        /// </summary>
        private void Joint_Assignments_Restraints()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 8;
            string strX, strY, strZ, strRX, strRY, strRZ;
            int includeRow;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "UX";
            MSFlex1.Columns[3].HeaderText = "UY";
            MSFlex1.Columns[4].HeaderText = "UZ";
            MSFlex1.Columns[5].HeaderText = "RX";
            MSFlex1.Columns[6].HeaderText = "RY";
            MSFlex1.Columns[7].HeaderText = "RZ";

            // includeRow is set again for each matching joint below; it becomes 1 as soon as any
            // direction is fixed.
            includeRow = 0;
            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) ==
                        Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                    {
                        includeRow = 0;
                        // Every direction starts as "No", and each flag equal to 1 flips its
                        // column to "Yes" and marks the row for output. A joint with all six flags
                        // not equal to 1 is left out of the table.
                        strX = "No"; strY = "No"; strZ = "No";
                        strRX = "No"; strRY = "No"; strRZ = "No";

                        if (StructuralModelAnalysisBridge.GetFixX(joint) == 1) { strX = "Yes"; includeRow = 1; }
                        if (StructuralModelAnalysisBridge.GetFixY(joint) == 1) { strY = "Yes"; includeRow = 1; }
                        if (StructuralModelAnalysisBridge.GetFixZ(joint) == 1) { strZ = "Yes"; includeRow = 1; }
                        if (StructuralModelAnalysisBridge.GetFixRx(joint) == 1) { strRX = "Yes"; includeRow = 1; }
                        if (StructuralModelAnalysisBridge.GetFixRy(joint) == 1) { strRY = "Yes"; includeRow = 1; }
                        if (StructuralModelAnalysisBridge.GetFixRz(joint) == 1) { strRZ = "Yes"; includeRow = 1; }

                        // Story rows come first, from the top story down, with joints in ascending
                        // number within each story.
                        if (includeRow == 1)
                            MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), joint, strX, strY, strZ, strRX, strRY, strRZ);
                    }
                }
            }

            // Appends restrained joints lying exactly at DROWcls.levelValue[1] after all story
            // rows, under DROWcls.levelName[1]. It uses the same all-"No" start and the same
            // include rule.
            for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) == Math.Round(DROWcls.levelValue[1], 3))
                {
                    includeRow = 0;
                    strX = "No"; strY = "No"; strZ = "No";
                    strRX = "No"; strRY = "No"; strRZ = "No";

                    if (StructuralModelAnalysisBridge.GetFixX(joint) == 1) { strX = "Yes"; includeRow = 1; }
                    if (StructuralModelAnalysisBridge.GetFixY(joint) == 1) { strY = "Yes"; includeRow = 1; }
                    if (StructuralModelAnalysisBridge.GetFixZ(joint) == 1) { strZ = "Yes"; includeRow = 1; }
                    if (StructuralModelAnalysisBridge.GetFixRx(joint) == 1) { strRX = "Yes"; includeRow = 1; }
                    if (StructuralModelAnalysisBridge.GetFixRy(joint) == 1) { strRY = "Yes"; includeRow = 1; }
                    if (StructuralModelAnalysisBridge.GetFixRz(joint) == 1) { strRZ = "Yes"; includeRow = 1; }

                    if (includeRow == 1)
                        MSFlex1.Rows.Add(DROWcls.levelName[1], joint, strX, strY, strZ, strRX, strRY, strRZ);
                }
            }
        }

        /// <summary>
        /// Lists joints on story levels that have a nonzero spring index, with the spring's name.
        /// </summary>
        private void Joint_Assignments_Springs()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 3;
            string pointSpringLabel;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Spring";

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) ==
                        Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                    {
                        // A zero spring index skips the joint, so only joints with a spring
                        // assigned appear.
                        if (StructuralModelAnalysisBridge.GetSpringIndex(joint) != 0)
                        {
                            int springIdx = StructuralModelAnalysisBridge.GetSpringIndex(joint);
                            // When TryGetPointSpring fails for a nonzero index, the row is still
                            // added with an empty spring name.
                            pointSpringLabel = MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(springIdx, out var springEntry) ? springEntry.Name : string.Empty;
                            MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), joint, pointSpringLabel);
                        }
                    }
                }
            }

            // Appends spring-carrying joints at DROWcls.levelValue[1] after the story rows,
            // labelled with DROWcls.levelName[1].
            for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) == Math.Round(DROWcls.levelValue[1], 3))
                {
                    if (StructuralModelAnalysisBridge.GetSpringIndex(joint) != 0)
                    {
                        int springIdx = StructuralModelAnalysisBridge.GetSpringIndex(joint);
                        pointSpringLabel = MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(springIdx, out var springEntry) ? springEntry.Name : string.Empty;
                        MSFlex1.Rows.Add(DROWcls.levelName[1], joint, pointSpringLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Lists every joint that lies exactly on a story level, with its diaphragm name. Joints
        /// whose diaphragm index is 0 get a fixed label.
        /// </summary>
        private void Joint_Assignments_Diaphragms()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 3;
            string diaphLabel;

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Diaphragm";

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) ==
                        Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                    {
                        int diaphIdx = StructuralModelAnalysisBridge.GetDiaphragmIndex(joint);
                        // The name array is indexed before the zero test, so Diaphragms.Name must
                        // have an entry at index 0 even though that entry is always replaced.
                        diaphLabel = Diaphragms.Name[diaphIdx];
                        if (diaphIdx == 0) diaphLabel = "Diconnected";
                        MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), joint, diaphLabel);
                    }
                }
            }

            // Appends joints at DROWcls.levelValue[1] after the story rows, with the same
            // diaphragm labelling.
            for (int joint = 1; joint <= StructuralModelAnalysisBridge.GetJointCount(); joint++)
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(joint), 3) == Math.Round(DROWcls.levelValue[1], 3))
                {
                    int diaphIdx = StructuralModelAnalysisBridge.GetDiaphragmIndex(joint);
                    diaphLabel = Diaphragms.Name[diaphIdx];
                    if (diaphIdx == 0) diaphLabel = "Diconnected";
                    MSFlex1.Rows.Add(DROWcls.levelName[1], joint, diaphLabel);
                }
            }
        }

        /// <summary>
        /// Summarises frames per story with design type, section label, length, and line spring
        /// name. Frames are placed on stories only in this loop, with no extra level pass at the
        /// end.
        /// </summary>
        private void Frame_Assignments_Summary()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 8;
            // Indexed by the frame type code: 1 is Beam, 2 is Column and 3 is Brace, and 0 maps to
            // empty text. A code outside 0..3 would throw when the row is built.
            string[] frameTypeNames = { "", "Beam", "Column", "Brace" };
            int includeRow;
            int sectionIdx;
            string sSection, sSpring;
            string frameReleaseFlags = "";
            string sFrameModifiersStatus = "";

            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int col = 0; col < MSFlex1.ColumnCount; col++)
                MSFlex1.Columns[col].Width = 120;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Section";
            MSFlex1.Columns[4].HeaderText = "Length";
            MSFlex1.Columns[5].HeaderText = "Releases";
            MSFlex1.Columns[6].HeaderText = "Spring";
            MSFlex1.Columns[7].HeaderText = "Modifiers";

            includeRow = 0;
            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                {
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(frame);
                    // On story 0 only beams (type 1) are considered, which keeps the range test
                    // for other types from reading the level of story - 1 at index -1.
                    if (frameType != 1 && story == 0)
                        continue;
                    int jointA = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                    int jointB = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointA), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(jointB), 3);
                    includeRow = 0;
                    // Beams are placed by their first joint: lower level exclusive and upper level
                    // inclusive above story 0, and an exact match on story 0. For example, with
                    // levels 0.0 and 3.5, a beam at z1 = 3.5 lands on story 1.
                    if (frameType == 1)
                    {
                        if (story > 0)
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                                z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                                includeRow = 1;
                        if (story == 0)
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3))
                                includeRow = 1;
                    }
                    else
                    {
                        // Columns and braces need both end elevations within the closed range
                        // between the level below and this story's level. With levels 0.0 and 3.5,
                        // a column from 0.0 to 3.5 matches story 1.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) &&
                            z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) &&
                            z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))
                            includeRow = 1;
                    }
                    if (includeRow == 1)
                    {
                        // The section and spring are looked up only for frames that get a row. A
                        // failed lookup or a null section leaves the section cell empty; a failed
                        // line-spring lookup leaves the spring cell empty.
                        sectionIdx = StructuralModelAnalysisBridge.GetFrameSection(frame);
                        sSection = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sectionIdx, out var section) && section != null ? section.Label : string.Empty;
                        int springIdx = StructuralModelAnalysisBridge.GetFrameSpring(frame);
                        sSpring = MIBEZO.Core.Model.SpringStoreAccess.TryGetLineSpring(springIdx, out var springEntry) ? springEntry.Name : string.Empty;
                        // The frame length from the bridge goes through DisplayUnits.RoundLegacy
                        // with the structure-length quantity and 3 as its last argument before
                        // display.
                        MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(story), frame,
                            frameTypeNames[frameType], sSection,
                            DisplayUnits.RoundLegacy(DisplayQty.StructureLength, StructuralModelAnalysisBridge.GetFrameLength(frame), 3), frameReleaseFlags, sSpring,
                            sFrameModifiersStatus);
                    }
                }
            }
        }
    }
}
