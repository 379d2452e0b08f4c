/*
 * Fills the form's shared DataGridView MSFlex1 with one analysis result table at a time: base and
 * joint reactions, response spectrum modal data, joint drifts, story forces, and story
 * displacements, drifts and stiffness. Every table method first resets the grid's column count,
 * sort mode, rows, widths and headers, so whichever method runs last decides what the grid shows.
 * Rows are built by walking load cases from LoadsStoreAccess and stories and joints from
 * StructuralModelAnalysisBridge, then reading result arrays already held in Globals and Modals.
 * Most tables skip cases of Type 1, and each case's result slots come from LoadsCaseorder and
 * LoadsCaseDir. The two reaction tables reload results first when Myglobals.ItIsModalResaults is
 * 1, and a static helper turns a double into compact invariant-culture text.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        // -- 0 -- Base Reactions ---------------------------------------------
        private void Base_Reactions()
        {
            // Setting ColumnCount first adds or removes columns until there are exactly ten, so
            // the sort loop below reaches every column of this table, including any left over from
            // the previous table.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 10;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            // Rows from the previously shown table are removed before refilling; Rows.Add below
            // passes exactly ten values, one per column, in header order.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            // Column 0 holds the case name with its direction suffix. Columns 1-9 get headers
            // built by DisplayUnits.Head from a label, a DisplayQty and a default unit, and
            // RoundLegacy below is given the same DisplayQty for each column's values.
            MSFlex1.Columns[0].HeaderText = "Load Case";
            MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("FX", DisplayQty.Force, "kN");
            MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("FY", DisplayQty.Force, "kN");
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("FZ", DisplayQty.Force, "kN");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("MX", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("MY", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("MZ", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("X", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("Y", DisplayQty.StructureLength, "m");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("Z", DisplayQty.StructureLength, "m");

            // Results are reloaded through AnalysisModel.LoadResaults only while this flag is 1.
            // Resetting it to 0 makes later calls skip the reload until something sets the flag to
            // 1 again.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }

            // Xj, Yj and Zj feed the X, Y and Z columns; they are set to 0.0 here and not changed
            // in this method, so every row passes 0.0 to RoundLegacy for those columns.
            int index1 = 0;
            double Xj, Yj, Zj;
            Xj = 0.0;
            Yj = 0.0;
            Zj = 0.0;

            // Load cases are numbered from 1 to LoadsCase.Number inclusive; a case of Type 1 is
            // passed over and produces no row.
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    // A case owns LoadsCaseDir[i] consecutive result slots starting at
                    // LoadsCaseorder[i] - 1. index1 starts one below that and is raised before
                    // each use. Example: LoadsCaseorder[i] = 3 and LoadsCaseDir[i] = 2 give slots
                    // 2 and 3, shown as "Name-1" and "Name-2".
                    index1 = LoadsCaseorder[i] - 2;
                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        // The if governs only the suffix assignment; the braced block after it is
                        // a plain block that runs for every direction. With a single direction sss
                        // stays empty and the bare case name is shown.
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();
                        {
                            // jj is fixed at 1, so the base row reads the bottom-of-story arrays
                            // at story 1. FX maps to Vx, FY to Vy, FZ to P, MX to Mx, MY to My and
                            // MZ to T. Each value is divided by 1000 and rounded to 3 places, in
                            // line with the kN and kN-m defaults in the headers.
                            int jj = 1;
                            MSFlex1.Rows.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss,
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VxStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VyStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MxStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MyStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.TStoryForcesB[index1, jj] / 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Xj, 4),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Yj, 4),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.StructureLength, Zj, 4));
                        }
                    }
                }
            }
        }
        // -- 1 -- Joint Reactions --------------------------------------------
        private void Joint_Reactions()
        {
            // Same grid reset as the other tables, here with nine columns: story, joint number,
            // case name and six reaction components.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("FX", DisplayQty.Force, "kN");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("FY", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("FZ", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("MX", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("MY", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("MZ", DisplayQty.Moment, "kN-m");

            // Same one-time reload as in Base_Reactions: it runs only while the flag is 1, then
            // clears the flag.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }

            // Stories run from the top index down to 0 inclusive, so level 0 is listed last;
            // joints are numbered 1 to GetJointCount(). Rows are grouped by story, then joint,
            // then case and direction.
            for (int i = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 0; i--)
            {
                for (int ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); ii++)
                {
                    // A joint is listed only if at least one of its six GetFix values equals 1; a
                    // joint with none at 1 never appears, whatever its level.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(ii) == 1 ||
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(ii) == 1 ||
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(ii) == 1 ||
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(ii) == 1 ||
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(ii) == 1 ||
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(ii) == 1)
                    {
                        // The joint belongs to story i when its Z differs from that story's level
                        // by at most 0.001; for example, Z = 3.0005 matches a level of 3.0.
                        if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(ii) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i)) <= 0.001)
                        {
                            int index1 = -1;
                            for (int j = 1; j <= LoadsCase.Number; j++)
                            {
                                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Type != 1)
                                {
                                    index1 = index1 + 1;
                                    string sss = "";
                                    // Result slots follow the same scheme as in Base_Reactions:
                                    // they start at LoadsCaseorder[j] - 1 and go up by one for
                                    // each direction of the case.
                                    index1 = LoadsCaseorder[j] - 2;
                                    for (int k = 1; k <= LoadsCaseDir[j]; k++)
                                    {
                                        index1 = index1 + 1;
                                        if (LoadsCaseDir[j] > 1)
                                            sss = "-" + k.ToString();
                                        {
                                            // PNodeReactions is indexed [component, slot, joint -
                                            // 1]. Components 0-2 are forces and 3-5 are moments.
                                            // The joint number is lowered by one because joints
                                            // count from 1 while the array's last index starts at
                                            // 0. Values are divided by 1000 and rounded to 3
                                            // places.
                                            MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(i), ii,
                                                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Name + sss,
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PNodeReactions[0, index1, ii - 1] / 1000), 3),
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PNodeReactions[1, index1, ii - 1] / 1000), 3),
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PNodeReactions[2, index1, ii - 1] / 1000), 3),
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.PNodeReactions[3, index1, ii - 1] / 1000), 3),
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.PNodeReactions[4, index1, ii - 1] / 1000), 3),
                                                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.PNodeReactions[5, index1, ii - 1] / 1000), 3));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // -- 11 -- Response Spectrum Modal Information -----------------------
        private void Response_Spectrum_Modal_Information()
        {
            // Same grid reset, with eleven columns: spectrum case, its modal case, mode number,
            // period, damping, three accelerations and three amplitudes.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 11;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Sesponse" + Environment.NewLine + "Spectrum Case";
            MSFlex1.Columns[1].HeaderText = "Modal Case";
            MSFlex1.Columns[2].HeaderText = "Mode";
            MSFlex1.Columns[3].HeaderText = "Period" + Environment.NewLine + "sec";
            MSFlex1.Columns[4].HeaderText = "Damping Ratio";
            MSFlex1.Columns[5].HeaderText = "U1 Acceleration" + Environment.NewLine + "mm/sec2";
            MSFlex1.Columns[6].HeaderText = "U2 Acceleration" + Environment.NewLine + "mm/sec2";
            MSFlex1.Columns[7].HeaderText = "U3 Acceleration" + Environment.NewLine + "mm/sec2";
            MSFlex1.Columns[8].HeaderText = "U1 Amplitude" + Environment.NewLine + "mm";
            MSFlex1.Columns[9].HeaderText = "U2 Amplitude" + Environment.NewLine + "mm";
            MSFlex1.Columns[10].HeaderText = "U3 Amplitude" + Environment.NewLine + "mm";

            // index1 counts only Type 2 cases, starting at 0 and following load case order, and it
            // is the second index into the Modals spectrum arrays. Example: with case types 0, 1,
            // 2, 1, 2, case 3 uses index1 0 and case 5 uses index1 1.
            int index1 = -1;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type == 2) //ito Response spectrum
                {
                    index1 = index1 + 1;
                    int index2 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).ModalCase;// ito modal case number
                    string LoadtypeName1 = "";
                    // ModalCase is read as a zero-based position among Type 1 cases: the loop
                    // counts Type 1 cases from 0 in index3 and takes the name of the one whose
                    // count equals index2. Example: with types 0, 1, 2, 1, 2 and ModalCase 1, the
                    // name of case 4 is taken. If no case matches, the modal case column is an
                    // empty string.
                    int index3 = -1;
                    for (int j = 1; j <= LoadsCase.Number; j++)
                    {
                        if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Type == 1)// modal case
                        {
                            index3 += 1;
                            if (index3 == index2)
                            {
                                LoadtypeName1 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Name;
                                break;
                            }
                        }
                    }// for (int j = 1; j <= LoadsCase.Number; j++)

                    // ModeNo is not declared in this method, so the mode count of this modal case
                    // remains in it after the method returns. One row is added per mode.
                    ModeNo = Modals.ModesN[index2];
                    for (int j = 0; j < ModeNo; j++)
                    {
                        // Mode numbers are shown from 1 while the arrays use j from 0, and the
                        // damping column is always 0. Accelerations are multiplied by 1000 and
                        // rounded to 2 places for the mm/sec2 headers, while amplitudes are
                        // rounded to 4 places without scaling. All six arrays are indexed [modal
                        // case, spectrum case, mode].
                        MSFlex1.Rows.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name, LoadtypeName1, j + 1, Math.Round(Modals.Tsec[index2, j], 4), 0,
                                                           Math.Round(Modals.SaX[index2, index1, j] * 1000, 2),
                                                           Math.Round(Modals.SaY[index2, index1, j] * 1000, 2),
                                                           Math.Round(Modals.SaZ[index2, index1, j] * 1000, 2),
                                                           Math.Round(Modals.AmpX[index2, index1, j], 4),
                                                           Math.Round(Modals.AmpY[index2, index1, j], 4),
                                                           Math.Round(Modals.AmpZ[index2, index1, j], 4));

                    }//for (int j = 0; j < ModeNo; j++)
                }// if (LoadsCase.Case[i].Type == 2)    apo to Response Spectrum
            }// for (int i = 1; i <= LoadsCase.Number; i++)    apo to loadcase
        }
        // -- 3 -- Joint Drifts -----------------------------------------------
        private void Joint_Drifts()
        {
            // Same grid reset, with seven columns: story, case, joint, and the X and Y
            // displacement and drift.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 7;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Node";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("Displacement X", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("Displacement Y", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[5].HeaderText = "Drift X";
            MSFlex1.Columns[6].HeaderText = "Drift Y";

            int index1 = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    index1 = LoadsCaseorder[i] - 2;
                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();
                        // Stories run from the top down to 1, so level 0 is not listed here,
                        // unlike in Joint_Reactions. Every joint whose Z lies within 0.001 of the
                        // level is listed, with no GetFix test. Rows are grouped by case,
                        // direction, story, then joint.
                        for (int jj = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); jj >= 1; jj--)
                        {
                            for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                            {
                                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(jj)) <= 0.001)
                                {
                                    // UDispAllPattern and UDriftAllPattern are indexed [direction,
                                    // slot, joint - 1], with 0 for X and 1 for Y. Displacements
                                    // are multiplied by 1000 and rounded to 3 places for the mm
                                    // default in the headers; drifts are shown as stored, rounded
                                    // to 6 places.
                                    MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(jj),
                                                                       MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss, k,
                                                                       DisplayUnits.RoundLegacy(DisplayQty.TransDispl, (Globals.UDispAllPattern[0, index1, k - 1] * 1000), 3),
                                                                       DisplayUnits.RoundLegacy(DisplayQty.TransDispl, (Globals.UDispAllPattern[1, index1, k - 1] * 1000), 3),
                                                                       Math.Round(Globals.UDriftAllPattern[0, index1, k - 1], 6),
                                                                       Math.Round(Globals.UDriftAllPattern[1, index1, k - 1], 6));
                                }
                            }
                        }
                    }
                }
            }
        }
        // -- 4 -- Story Forces -----------------------------------------------
        private void Story_Forces()
        {
            // Same grid reset, with nine columns: story, case, location and six story resultants.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Location";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("P", DisplayQty.Force, "kN");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("VX", DisplayQty.Force, "kN");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("VY", DisplayQty.Force, "kN");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("T", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("MX", DisplayQty.Moment, "kN-m");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("MY", DisplayQty.Moment, "kN-m");

            int index1 = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    index1 = LoadsCaseorder[i] - 2;

                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();

                        // Each story from the top down to 1 yields two rows, Top then Bottom. For
                        // example, 3 stories and a case with 2 directions add 3 × 2 × 2 = 12 rows
                        // for that case.
                        for (int k = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); k >= 1; k--)
                        {
                            // The Top row reads the StoryForcesT arrays and the Bottom row the
                            // StoryForcesB arrays, both indexed [slot, story]. Columns here run P,
                            // VX, VY, T, MX, MY, in a different order from Base_Reactions, and
                            // each value is divided by 1000 and rounded to 3 places.
                            MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(k),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss, "Top",
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PStoryForcesT[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VxStoryForcesT[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VyStoryForcesT[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.TStoryForcesT[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MxStoryForcesT[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MyStoryForcesT[index1, k] / 1000), 3));

                            MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(k),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss, "Bottom",
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.PStoryForcesB[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VxStoryForcesB[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Force, (Globals.VyStoryForcesB[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.TStoryForcesB[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MxStoryForcesB[index1, k] / 1000), 3),
                                                               DisplayUnits.RoundLegacy(DisplayQty.Moment, (Globals.MyStoryForcesB[index1, k] / 1000), 3));
                        }
                    }
                }
            }
        }
        // -- 5 -- Story Deflections ------------------------------------------
        private void Story_Max_Avg_Displacements()
        {
            // Same grid reset, with seven columns: story, case, direction, maximum, the joint of
            // the maximum, average, and their ratio.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 7;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Direction";
            MSFlex1.Columns[3].HeaderText = "Maximum" + Environment.NewLine + "mm";
            MSFlex1.Columns[4].HeaderText = "Node";
            MSFlex1.Columns[5].HeaderText = "Average" + Environment.NewLine + "mm";
            MSFlex1.Columns[6].HeaderText = "Ratio";

            int index1 = 0;
            double Dmax, Daverage, ratio2;
            Dmax = 0.0; Daverage = 0.0; ratio2 = 0.0;
            string Directionp = "";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    index1 = LoadsCaseorder[i] - 2;
                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();
                        // Stories run from the top down to 0 inclusive, and each story gets six
                        // rows, one per component. For example, story indices 3 down to 0 give 4 ×
                        // 6 = 24 rows per case direction.
                        for (int k = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); k >= 0; k--)
                        {
                            for (int m = 0; m < 6; m++)
                            {
                                // m picks the label and is also the third index into StoryMaxDis,
                                // StoryAvgDis and StoryMaxDisN: values 0-2 are translations X, Y,
                                // Z and values 3-5 are rotations RX, RY, RZ.
                                if (m == 0) Directionp = "X";
                                if (m == 1) Directionp = "Y";
                                if (m == 2) Directionp = "Z";
                                if (m == 3) Directionp = "RX";
                                if (m == 4) Directionp = "RY";
                                if (m == 5) Directionp = "RZ";

                                if (m < 3)//for X,Y,Z displacement
                                {
                                    // Translations are multiplied by 1000 and rounded to 3 places,
                                    // matching the mm in the headers.
                                    Dmax = Math.Round(Globals.StoryMaxDis[index1, k, m] * 1000, 3);
                                    Daverage = Math.Round(Globals.StoryAvgDis[index1, k, m] * 1000, 3);
                                }
                                else//for x.y.Rz rotation
                                {
                                    // Rotations are shown with their sign flipped, without
                                    // scaling, rounded to 6 places.
                                    Dmax = Math.Round(-Globals.StoryMaxDis[index1, k, m], 6);
                                    Daverage = Math.Round(-Globals.StoryAvgDis[index1, k, m], 6);
                                }

                                // The ratio is reset for every row and is computed only when the
                                // rounded average is non-zero. A tiny average such as 0.0000004
                                // becomes 0.0004 after scaling and 0 after rounding, so the ratio
                                // stays 0. The division uses the raw stored values, so the sign
                                // flip on rotations cancels out; for example, max 0.006 and
                                // average 0.004 give 1.5.
                                ratio2 = 0;
                                if (Daverage != 0)
                                    ratio2 = Math.Round(Globals.StoryMaxDis[index1, k, m] / Globals.StoryAvgDis[index1, k, m], 2);

                                // The node column shows StoryMaxDisN as stored, for the same slot,
                                // story and component.
                                MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(k),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss,
                                                               Directionp, Dmax,
                                                               Globals.StoryMaxDisN[index1, k, m],
                                                               Daverage,
                                                               ratio2);
                            }
                        }
                    }
                }
            }
        }
        // -- 6 -- Story Drifts -----------------------------------------------
        private void Story_Max_Avg_Drifts()
        {
            // Same grid reset, with seven columns, holding the X and Y drift of each story.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 7;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Direction";
            MSFlex1.Columns[3].HeaderText = "Max Drift" + Environment.NewLine + "mm";
            MSFlex1.Columns[4].HeaderText = "Node";
            MSFlex1.Columns[5].HeaderText = "Avg Drift" + Environment.NewLine + "mm";
            MSFlex1.Columns[6].HeaderText = "Ratio";

            int index1 = 0;
            double Dmax, Daverage, ratio2, Heightp;
            Dmax = 0.0; Daverage = 0.0; ratio2 = 0.0; Heightp = 0.0;
            string Directionp = "";

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    index1 = LoadsCaseorder[i] - 2;
                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();
                        // Stories run from the top down to 1, and each story gets an X row and a Y
                        // row.
                        for (int jj = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); jj >= 1; jj--)
                        {
                            // The story height turns the stored drift into a length: value ×
                            // height × 1000, rounded to 3 places.
                            Heightp = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(jj);
                            for (int k = 0; k < 2; k++)
                            {
                                if (k == 0) Directionp = "X";
                                if (k == 1) Directionp = "Y";
                                // Example: a drift of 0.002 on a story of height 3 gives 0.002 × 3
                                // × 1000 = 6 in the Max Drift column.
                                Dmax = Math.Round(Globals.StoryDrift[index1, jj, k] * Heightp * 1000, 3);
                                Daverage = Math.Round(Globals.StoryAvgDrift[index1, jj, k] * Heightp * 1000, 3);
                                // The ratio has no zero test. When the stored average is 0, double
                                // division yields NaN or an infinity instead of throwing, and
                                // Math.Round passes that value on to the grid.
                                ratio2 = Math.Round(Globals.StoryDrift[index1, jj, k] / Globals.StoryAvgDrift[index1, jj, k], 2);

                                MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(jj),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss,
                                                               Directionp, Dmax,
                                                               Globals.StoryDriftN[index1, jj, k],
        							   Daverage, ratio2);
                            }
                        }
                    }
                }
            }
        }
        // -- 7 -- Story Stiffness --------------------------------------------
        private void Story_Stiffness()
        {
            // Same grid reset, with eight columns: story, case, and the shear, drift and stiffness
            // in X and in Y.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 8;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Shear X" + Environment.NewLine + "kN";
            MSFlex1.Columns[3].HeaderText = "Drift X" + Environment.NewLine + "mm";
            MSFlex1.Columns[4].HeaderText = "Stiffness X" + Environment.NewLine + "kN/m";
            MSFlex1.Columns[5].HeaderText = "Shear Y" + Environment.NewLine + "kN";
            MSFlex1.Columns[6].HeaderText = "Drift Y" + Environment.NewLine + "mm";
            MSFlex1.Columns[7].HeaderText = "Stiffness Y" + Environment.NewLine + "kN/m";

            // index1 is taken from LoadsCaseorder for every non-modal case, but rows are
            // produced only for response spectrum cases (Type 2).
            int index1 = -1;
            // Sheight1 holds the height of the story whose row is being built.
            double Sheight1 = 0.0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // The slot is set before the Type 2 test so that a spectrum case uses its own
                // first result slot, LoadsCaseorder[i] - 1, as in the other tables.
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                    index1 = LoadsCaseorder[i] - 1;
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type == 2)//Response Spectrum
                {
                    // Each story from the top down to 1 gives one row per case, with no direction
                    // suffix, because only one slot per case is read.
                    for (int j = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); j >= 1; j--)
                    {
                        Sheight1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(j);
                        // Shear is the bottom-of-story force divided by 1000, drift is average
                        // drift × height × 1000, and stiffness is shear / (average drift × height)
                        // / 1000. Example: VxStoryForcesB 500000, average drift 0.002 and height 3
                        // give shear 500, drift 6 and stiffness 500000 / 0.006 / 1000 = 83333.333.
                        // A zero average drift gives an infinity or NaN, not an exception.
                        MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(j),
                                                           MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name,
                                                           Math.Round(Globals.VxStoryForcesB[index1, j] / 1000, 3),
                                                           Math.Round(Globals.StoryAvgDrift[index1, j, 0] * Sheight1 * 1000, 3),
                                                           Math.Round(Globals.VxStoryForcesB[index1, j] / (Globals.StoryAvgDrift[index1, j, 0] * Sheight1) / 1000, 3),
                                                           Math.Round(Globals.VyStoryForcesB[index1, j] / 1000, 3),
                                                           Math.Round(Globals.StoryAvgDrift[index1, j, 1] * Sheight1 * 1000, 3),
                                                           Math.Round(Globals.VyStoryForcesB[index1, j] / (Globals.StoryAvgDrift[index1, j, 1] * Sheight1) / 1000, 3));
                    }

                }
            }
        }
        // -- 10 -- Story Drifts ----------------------------------------------
        private void Story_Drifts()
        {
            // Same grid reset, with eight columns: story, case, direction, drift, the joint the
            // drift is read from, and that joint's coordinates.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 8;

            // disable the automatic column sorting ability
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;

            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Load Case";
            MSFlex1.Columns[2].HeaderText = "Direction";
            MSFlex1.Columns[3].HeaderText = "Drift";
            MSFlex1.Columns[4].HeaderText = "Node";
            MSFlex1.Columns[5].HeaderText = "X" + Environment.NewLine + "m";
            MSFlex1.Columns[6].HeaderText = "Y" + Environment.NewLine + "m";
            MSFlex1.Columns[7].HeaderText = "Z" + Environment.NewLine + "m";

            int index1, xDriftNode, yDriftNode;
            index1 = 0;
            xDriftNode = 0; yDriftNode = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type != 1)
                {
                    string sss = "";
                    index1 = LoadsCaseorder[i] - 2;
                    for (int j = 1; j <= LoadsCaseDir[i]; j++)
                    {
                        index1 = index1 + 1;
                        if (LoadsCaseDir[i] > 1)
                            sss = "-" + j.ToString();
                        // Each story from the top down to 1 gives an X row and a Y row for every
                        // case direction.
                        for (int jj = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); jj >= 1; jj--)
                        {
                            // Joint numbers come from StoryDriftN for this slot and story, index 0
                            // for X and 1 for Y. They are passed to GetX, GetY and GetZ to show
                            // that joint's coordinates, rounded to 3 places, and the drift itself
                            // is rounded to 6 places.
                            xDriftNode = Globals.StoryDriftN[index1, jj, 0];
                            yDriftNode = Globals.StoryDriftN[index1, jj, 1];
                            MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(jj),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss, "X",
                                                               Math.Round(Globals.StoryDrift[index1, jj, 0], 6), xDriftNode,
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(xDriftNode), 3),
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(xDriftNode), 3),
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(xDriftNode), 3));
                            MSFlex1.Rows.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(jj),
                                                               MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name + sss, "Y",
                                                               Math.Round(Globals.StoryDrift[index1, jj, 1], 6), yDriftNode,
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(yDriftNode), 3),
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(yDriftNode), 3),
                                                               Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(yDriftNode), 3));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a double into short invariant-culture text: "0" for NaN, infinite or negligible
        /// values, plain decimals from 1e-3 upward, and scientific notation for magnitudes in
        /// between.
        /// </summary>
        private static string FormatModalFactor(double v)
        {
            // NaN, either infinity and any magnitude below 1e-8 all print as "0"; for example,
            // 5e-9 becomes "0" rather than a tiny exponent.
            if (double.IsNaN(v) || double.IsInfinity(v) || Math.Abs(v) < 1e-8)
                return "0";
            // From 1e-3 upward the value is rounded to 6 decimals with halves away from zero, and
            // "0.######" drops trailing zeros: 0.5 prints "0.5", 0.0123456789 prints "0.012346"
            // and 2 prints "2".
            if (Math.Abs(v) >= 1e-3)
                return Math.Round(v, 6, MidpointRounding.AwayFromZero).ToString("0.######",
                    System.Globalization.CultureInfo.InvariantCulture);
            // Values between 1e-8 and 1e-3 use scientific form with three decimals; for example,
            // 0.0005 gives "5.000E-04" and -0.0005 gives "-5.000E-04".
            string s = v.ToString("0.000E+00", System.Globalization.CultureInfo.InvariantCulture);
            // If no 'E' is found, or the exponent text does not parse, the formatted string is
            // returned unchanged.
            int ei = s.IndexOf('E');
            if (ei < 0) return s;
            if (!int.TryParse(s.Substring(ei + 1), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out int ex)) return s;
            // The string is rebuilt as the mantissa, "E", an explicit sign, and the exponent's
            // absolute value padded to at least two digits; for 0.0005 the exponent -4 gives back
            // "5.000E-04".
            return s.Substring(0, ei) + "E" + (ex < 0 ? "-" : "+") + Math.Abs(ex).ToString("00",
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
