/*
 * Rebuilds the form's shared grid MSFlex1 as one of four frame-assignment tables: sections,
 * local-axis angles, property modifiers or end releases. Each method resets the grid's columns and
 * rows, then walks story indices from GetStoryNumbers() down to 0 and, inside each story, frame
 * indices from 1 to GetFrameCount(). For each frame it reads the type, the two joint tags and
 * their Z values from StructuralModelAnalysisBridge and decides whether the frame belongs to that
 * story; only matching frames add a row. Section labels come from SectionStoreAccess. All four
 * methods share MSFlex1, so each call replaces the table the previous one built.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Windows.Forms;
using ETABSv1;


namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
         /// <summary>
         /// Lists every frame under the story it is placed in, with its type label, section label
         /// and a readable section shape name taken from the section's designation code. Rows come
         /// out top story first and, within a story, in ascending frame index, because of the loop
         /// order below.
         /// </summary>
         private void Frame_Assignments_Sections()
        {
            
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

            // Setting ColumnCount adds or drops columns on the shared grid, so the header, width
            // and sort settings that follow apply to exactly these five columns whatever table was
            // shown before.
            MSFlex1.ColumnCount = 5;
            //Headers
            foreach (DataGridViewColumn column in MSFlex1.Columns)
            {
                // Turning sorting off keeps the story-then-frame order produced by the loops;
                // clicking a header cannot reorder the rows.
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // Clearing is needed because the grid may still hold rows from another table; without
            // it the new rows would be appended below them.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 120;
            }

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Section";
            MSFlex1.Columns[4].HeaderText = "Section Type";

            int k;

            // Maps the frame type number from GetFrameType to its label: 1 is Beam, 2 Column, 3
            // Brace; slot 0 is not filled.
            string[] m_LongArray = new string[4];
            m_LongArray[1] = "Beam";
            m_LongArray[2] = "Column";
            m_LongArray[3] = "Brace";

            int x;
            x = 0;

            String SectionType;
            SectionType = "";

            // Story indices run downward from the top index to 0, so the table reads from the
            // highest story to the base.
            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                // Frame indices start at 1 and run through GetFrameCount() inclusive; the count is
                // re-read on each pass of the condition.
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {                    

                    int _designtype = StructuralModelAnalysisBridge.GetFrameType(j);

                    // At story 0 only type 1 frames are tested; all others are skipped, which also
                    // keeps the later GetStoryLevel(story - 1) call from being made with index -1.
                    if (_designtype != 1 && story == 0) continue;

                    int index1Tag = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int index2Tag = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    
                    // Both joint heights are rounded to three decimals, as are the story levels
                    // they are compared with, so values such as 2.9999999 and 3.0 compare as
                    // equal.
                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(index1Tag), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(index2Tag), 3);
                                                
                    // The match flag is cleared for every frame; otherwise a match from the
                    // previous frame would carry over and add a row for a frame that does not
                    // belong here.
                    x = 0;

                    if (_designtype == 1)
                    {
                        if (story > 0)
                        {
                            // For a type 1 frame only the first joint is checked, against a range
                            // open at the bottom and closed at the top. With levels 0, 3 and 6, a
                            // frame at z1 = 3.0 matches story 1 (3 <= 3 and 3 > 0) but not story 2
                            // (3 > 3 fails).
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3)) x = 1;
                        }

                        if (story == 0)
                        {
                            // At story 0 a type 1 frame matches only if its first joint sits
                            // exactly at the rounded base level.
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3)) x = 1;
                        }
                    }

                    else
                    {
                        // For types other than 1, both joints must lie within the closed range
                        // between the level below and this level. With levels 0 and 3, a frame
                        // running from z = 0 to z = 3 matches story 1.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) && (z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))) x = 1;
                    }


                    if (x == 1)
                    {
                        k = StructuralModelAnalysisBridge.GetFrameSection(j);
                        // The label is empty when the store has no section for index k or holds a
                        // null entry.
                        string sectionName = SectionStoreAccess.TryGetSection(k, out var s) && s != null ? s.Label : string.Empty;

                        // Each designation code is compared by exact, case-sensitive string
                        // equality; "W" and "I" both give "I", and the ten codes shown are the
                        // only ones that set a name.
                        if (SectionStoreAccess.EnsureSection(k).Designation == "R") SectionType = "Rectangular";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "T") SectionType = "Tee Section";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "L") SectionType = "L Section";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "W" || SectionStoreAccess.EnsureSection(k).Designation == "I") SectionType = "I";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "CR") SectionType = "Circle";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "C") SectionType = "Channel";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "B") SectionType = "Box";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "P") SectionType = "Pipe";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "2L") SectionType = "Double L Section";
                        if (SectionStoreAccess.EnsureSection(k).Designation == "2C") SectionType = "Double Channel";

                        // Cell order follows the five headers set above: story name, frame index,
                        // type label, section label, shape name.
                        MSFlex1.Rows.Add(new object[]
                        {
                            StructuralModelAnalysisBridge.GetStoryName(story),
                            j,
                            m_LongArray[_designtype],
                            sectionName,
                            SectionType                            
                        });
                    }
                }

            }
        }             
        /// <summary>
        /// Lists frames whose local axes are rotated, giving story, frame index, type label and the
        /// rotation angle. Story placement uses the same rule as the section table, so a frame
        /// appears under the same story in both.
        /// </summary>
        private void Frame_Assignments_Local_Axes()
        {

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Four columns replace whatever the grid held; the rows are cleared below before any
            // are added.
            MSFlex1.ColumnCount = 4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 120;
            }

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type";
            MSFlex1.Columns[3].HeaderText = "Angle deg";
           
            string[] m_LongArray = new string[4];
            m_LongArray[1] = "Beam";
            m_LongArray[2] = "Column";
            m_LongArray[3] = "Brace";

            int x;
            x = 0;

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int _designtype = StructuralModelAnalysisBridge.GetFrameType(j);

                    // Same story filter as the section table: only type 1 frames are tested at
                    // story 0, which avoids asking for level -1.
                    if (_designtype != 1 && story == 0) continue;

                    int index1Tag = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int index2Tag = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);

                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(index1Tag), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(index2Tag), 3);

                    // Cleared per frame so a match from an earlier frame cannot add a row here.
                    x = 0;

                    if (_designtype == 1)
                    {
                        if (story > 0)
                        {
                            // Type 1 frames match on the first joint only, in the range above the
                            // level below up to and including this level.
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3)) x = 1;
                        }

                        if (story == 0)
                        {
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3)) x = 1;
                        }
                    }

                    else
                    {
                        // Other frame types need both joint heights inside the closed range
                        // between the two levels.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) && (z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))) x = 1;
                    }


                    if (x == 1)
                    {
                        // Frames with an angle of exactly 0 are left out, so the table lists only
                        // rotated frames; the angle is read again for the cell.
                        if (StructuralModelAnalysisBridge.GetFrameRotateAngle(j) != 0)
                        {
                            MSFlex1.Rows.Add(new object[]
                            {
                                StructuralModelAnalysisBridge.GetStoryName(story),
                                j,
                                m_LongArray[_designtype],
                                StructuralModelAnalysisBridge.GetFrameRotateAngle(j),
                            });
                        }
                    }
                }

            }
        }   
        /// <summary>
        /// Lists each frame's eight property modifiers (area, two shear areas, torsion, two bending
        /// inertias, mass, weight) next to its story, index, type and section label. Story
        /// placement follows the same rule as the other tables in this form.
        /// </summary>
        private void Frame_Assignments_Property_Modifiers()
        {

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Twelve columns at 80 pixels each: four identifying columns, then the eight modifiers
            // in the order they are added to each row.
            MSFlex1.ColumnCount = 12;
            //Headers
            foreach (DataGridViewColumn column in MSFlex1.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 80;
            }
            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type"; 
            MSFlex1.Columns[3].HeaderText = "Section";
            MSFlex1.Columns[4].HeaderText = "A Modifier";
            MSFlex1.Columns[5].HeaderText = "AS2 Modifier";
            MSFlex1.Columns[6].HeaderText = "AS3 Modifier";

            MSFlex1.Columns[7].HeaderText = "J Modifier";
            MSFlex1.Columns[8].HeaderText = "I22 Modifier";
            MSFlex1.Columns[9].HeaderText = "I33 Modifier";

            MSFlex1.Columns[10].HeaderText = "Mass Modifier";
            MSFlex1.Columns[11].HeaderText = "Weight Modifier";

            // These hold the ToString() text of each modifier; all eight are set again for each
            // matching frame before the row is added.
            string propertyModifiersA;
            string propertyModifiersAS2;
            string propertyModifiersAS3;
            string J;
            string I2;
            string I3;
            string PM;
            string PW;

            propertyModifiersA = "";
            propertyModifiersAS2 = "";
            propertyModifiersAS3 = "";
            J = "";
            I2 = "";
            I3 = "";
            PM = "";
            PW = "";

            int k;

            string[] m_LongArray = new string[4];
            m_LongArray[1] = "Beam";
            m_LongArray[2] = "Column";
            m_LongArray[3] = "Brace";

            int x;
            x = 0;

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int _designtype = StructuralModelAnalysisBridge.GetFrameType(j);

                    // Same story filter as the other tables: non-type-1 frames are skipped at
                    // story 0, so story - 1 is never -1 when the level below is read.
                    if (_designtype != 1 && story == 0) continue;

                    int index1Tag = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int index2Tag = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                   
                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(index1Tag), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(index2Tag), 3);

                    // Cleared per frame so only the current frame's heights decide whether it is
                    // listed.
                    x = 0;

                    if (_designtype == 1)
                    {
                        if (story > 0)
                        {
                            // Type 1 frames match on the first joint in the range above the lower
                            // level up to and including this level.
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3)) x = 1;
                        }

                        if (story == 0)
                        {
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3)) x = 1;
                        }
                    }

                    else
                    {
                        // Other types require both ends within the closed range between the level
                        // below and this one.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) && (z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))) x = 1;
                    }


                    if (x == 1)
                    {
                        k = StructuralModelAnalysisBridge.GetFrameSection(j);
                        // Empty label when no section is stored for index k or the stored entry is
                        // null.
                        string sectionName = SectionStoreAccess.TryGetSection(k, out var s) && s != null ? s.Label : string.Empty;

                        // Each modifier is fetched by frame index and turned into text with the
                        // default ToString() formatting, so the cells show the values as returned.
                        propertyModifiersA = StructuralModelAnalysisBridge.GetFrameModifiersArea(j).ToString();
                        propertyModifiersAS2 = StructuralModelAnalysisBridge.GetFrameModifiersShear2(j).ToString();
                        propertyModifiersAS3 = StructuralModelAnalysisBridge.GetFrameModifiersShear3(j).ToString();

                        J = StructuralModelAnalysisBridge.GetFrameModifiersTorsional(j).ToString();
                        I2 = StructuralModelAnalysisBridge.GetFrameModifiersI2(j).ToString();
                        I3 = StructuralModelAnalysisBridge.GetFrameModifiersI3(j).ToString();

                        PM = StructuralModelAnalysisBridge.GetFrameModifiersMass(j).ToString();
                        PW = StructuralModelAnalysisBridge.GetFrameModifiersWeight(j).ToString();

                        // Cell order matches the twelve headers: story, frame, type, section, then
                        // A, AS2, AS3, J, I22, I33, mass and weight modifiers.
                        MSFlex1.Rows.Add(new object[]
                        {
                            StructuralModelAnalysisBridge.GetStoryName(story),
                            j,
                            m_LongArray[_designtype],
                            sectionName,
                            propertyModifiersA,
                            propertyModifiersAS2,
                            propertyModifiersAS3,
                            J,
                            I2,
                            I3,
                            PM,
                            PW
                        });
                    }
                }

            }


        }
        private void Frame_Assignments_Releases()
        {

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Twenty-two columns: four identifying columns, six release summaries, six I-end
            // partial values and six J-end partial values, in the order used when rows are added.
            MSFlex1.ColumnCount = 22;
            //Headers
            foreach (DataGridViewColumn column in MSFlex1.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 80;
            }
            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Design Type"; 
            MSFlex1.Columns[3].HeaderText = "Section";
            MSFlex1.Columns[4].HeaderText = "P";
            MSFlex1.Columns[5].HeaderText = "V2";
            MSFlex1.Columns[6].HeaderText = "V3";
            MSFlex1.Columns[7].HeaderText = "T";
            MSFlex1.Columns[8].HeaderText = "M2";
            MSFlex1.Columns[9].HeaderText = "M3";
            MSFlex1.Columns[10].HeaderText = "Partial P I-End";
            MSFlex1.Columns[11].HeaderText = "Partial V2 I-End";
            MSFlex1.Columns[12].HeaderText = "Partial V3 I-End";
            MSFlex1.Columns[13].HeaderText = "Partial T I-End";
            MSFlex1.Columns[14].HeaderText = "Partial M2 I-End";
            MSFlex1.Columns[15].HeaderText = "Partial M3 I-End";

            MSFlex1.Columns[16].HeaderText = "Partial P J-End";
            MSFlex1.Columns[17].HeaderText = "Partial V2 J-End";
            MSFlex1.Columns[18].HeaderText = "Partial V3 J-End";
            MSFlex1.Columns[19].HeaderText = "Partial T J-End";
            MSFlex1.Columns[20].HeaderText = "Partial M2 J-End";
            MSFlex1.Columns[21].HeaderText = "Partial M3 J-End";

            // Summary text per action, one of None, End I, End J or Both; the four tests below
            // cover every combination, so each is set again for every listed frame.
            string rLS;
            string SuppV2;
            string SuppV3;
            string T;
            string M2;
            string M3;

            rLS = "";
            SuppV2 = "";
            SuppV3 = "";
            T = "";
            M2 = "";
            M3 = "";

            // Partial release values per action and end; each stays empty unless that end's value
            // is not -1.
            string PI;
            string V2I;
            string V3I;
            string TI;
            string M2I;
            string M3I;
            string PJ;
            string V2J;
            string V3J;
            string TJ;
            string M2J;
            string M3J;

            PI = "";
            V2I = "";
            V3I = "";
            TI = "";
            M2I = "";
            M3I = "";
            PJ = "";
            V2J = "";
            V3J = "";
            TJ = "";
            M2J = "";
            M3J = "";

            int k;

            string[] m_LongArray = new string[4];
            m_LongArray[1] = "Beam";
            m_LongArray[2] = "Column";
            m_LongArray[3] = "Brace";

            int x;
            x = 0;

            for (int story = StructuralModelAnalysisBridge.GetStoryNumbers(); story >= 0; story--)
            {
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    int _designtype = StructuralModelAnalysisBridge.GetFrameType(j);

                    // Same story filter as the other tables: only type 1 frames are tested at
                    // story 0.
                    if (_designtype != 1 && story == 0) continue;

                    int index1Tag = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                    int index2Tag = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);

                    double z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(index1Tag), 3);
                    double z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(index2Tag), 3);

                    // Cleared per frame so only this frame's joint heights decide whether it gets
                    // a row.
                    x = 0;

                    if (_designtype == 1)
                    {
                        if (story > 0)
                        {
                            // Type 1 frames match on the first joint in the range above the level
                            // below up to and including this level.
                            if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3)) x = 1;
                        }

                        if (story == 0)
                        {
                            if (z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3)) x = 1;
                        }
                    }

                    else
                    {
                        // Other types need both joint heights within the closed range between the
                        // level below and this level.
                        if (z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z1 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3) && (z2 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story), 3) && z2 >= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(story - 1), 3))) x = 1;
                    }


                    if (x == 1)
                    {
                        k = StructuralModelAnalysisBridge.GetFrameSection(j);
                        string sectionName = SectionStoreAccess.TryGetSection(k, out var s) && s != null ? s.Label : string.Empty;

                        // The four tests are mutually exclusive, keyed on whether each end returns
                        // -1. For example, AxialI = -1 and AxialJ = 0.5 fail the first, second and
                        // fourth tests and give "End J".
                        if (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j) is -1) rLS = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j) is -1) rLS = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j) is -1)) rLS = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j) is -1)) rLS = "Both";

                        // Same four-way rule for shear along axis 2.
                        if (StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j) is -1) SuppV2 = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j) is -1) SuppV2 = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j) is -1)) SuppV2 = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j) is -1)) SuppV2 = "Both";

                        // Same four-way rule for shear along axis 3.
                        if (StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j) is -1) SuppV3 = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j) is -1) SuppV3 = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j) is -1)) SuppV3 = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j) is -1)) SuppV3 = "Both";

                        // Same four-way rule for torsion.
                        if (StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j) is -1) T = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j) is -1) T = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j) is -1)) T = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j) is -1)) T = "Both";

                        // Same four-way rule for moment about axis 2.
                        if (StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j) is -1) M2 = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j) is -1) M2 = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j) is -1)) M2 = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j) is -1)) M2 = "Both";

                        // Same four-way rule for moment about axis 3.
                        if (StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j) is -1 && StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j) is -1) M3 = "None";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j) is -1) && StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j) is -1) M3 = "End I";
                        if (StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j) is -1 && !(StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j) is -1)) M3 = "End J";
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j) is -1) && !(StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j) is -1)) M3 = "Both";

                        // The partial values are set only when a release exists, so they must be
                        // emptied for each frame; without this a frame with no release would show
                        // the previous frame's numbers.
                        PI = "";
                        V2I = "";
                        V3I = "";
                        TI = "";
                        M2I = "";
                        M3I = "";
                        PJ = "";
                        V2J = "";
                        V3J = "";
                        TJ = "";
                        M2J = "";
                        M3J = "";

                        // I-end value text is filled only for released actions; with AxialI = -1
                        // the P I-End cell stays empty.
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j) is -1)) PI = StructuralModelAnalysisBridge.GetFrameReleaseAxialI(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j) is -1)) V2I = StructuralModelAnalysisBridge.GetFrameReleaseShear2I(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j) is -1)) V3I = StructuralModelAnalysisBridge.GetFrameReleaseShear3I(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j) is -1)) TI = StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j) is -1)) M2I = StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j) is -1)) M3I = StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(j).ToString();

                        // J-end values follow the same rule; with AxialJ = 0.5 the P J-End cell
                        // shows "0.5".
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j) is -1)) PJ = StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j) is -1)) V2J = StructuralModelAnalysisBridge.GetFrameReleaseShear2J(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j) is -1)) V3J = StructuralModelAnalysisBridge.GetFrameReleaseShear3J(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j) is -1)) TJ = StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j) is -1)) M2J = StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(j).ToString();
                        if (!(StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j) is -1)) M3J = StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(j).ToString();

                        // Cell order matches the 22 headers: identifiers, six summaries, six I-end
                        // values, then six J-end values.
                        MSFlex1.Rows.Add(new object[]
                        {
                            StructuralModelAnalysisBridge.GetStoryName(story),
                            j,
                            m_LongArray[_designtype],
                            sectionName,
                            rLS,
                            SuppV2,
                            SuppV3,
                            T,
                            M2,
                            M3,
                            PI,
                            V2I,
                            V3I,
                            TI,
                            M2I,
                            M3I,
                            PJ,
                            V2J,
                            V3J,
                            TJ,
                            M2J,
                            M3J
                        });
                    }
                }
            }

        }
    }
}
