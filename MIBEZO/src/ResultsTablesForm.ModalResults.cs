/*
 * Builds the modal-analysis result tables shown in the form's MSFlex1 grid, one table per method.
 * Each method resets the grid's columns, headers and rows, then walks load cases 1 through
 * LoadsCase.Number, keeps only those of type Modal, and adds rows from the matching slice of the
 * Modals arrays. The class members ModalNo and ModeNo are overwritten for each modal case, so
 * after a call they hold the values of the last modal case. The joint displacement and mode shape
 * tables read Globals.UDispAllPattern and first load modal results through
 * AnalysisModel.LoadResaultsModal when Myglobals.ItIsModalResaults is 0. The joint mass table
 * reads per-node masses from StructuralModelAnalysisBridge instead of the Modals arrays.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
 
        /// <summary>
        /// Fills an 11-column table of per-mode participation factors for every modal load case:
        /// case name, 1-based mode number, period, six directional factors, and a modal mass and
        /// stiffness pair.
        /// </summary>
        void Modal_Participating_Factors()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // ColumnCount is set before the sorting loop and the width loop so that both cover all
            // eleven columns; on a grid reused from another table this adds or drops trailing
            // columns.
            MSFlex1.ColumnCount = 11;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            // Removes rows left from whichever table the grid showed before, so the new rows start
            // at index 0.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Case";
            MSFlex1.Columns[1].HeaderText = "Mode";
            MSFlex1.Columns[2].HeaderText = "Period" + System.Environment.NewLine + "sec";
            MSFlex1.Columns[3].HeaderText = "UX";
            MSFlex1.Columns[4].HeaderText = "UY";
            MSFlex1.Columns[5].HeaderText = "UZ";
            MSFlex1.Columns[6].HeaderText = "RX";
            MSFlex1.Columns[7].HeaderText = "RY";
            MSFlex1.Columns[8].HeaderText = "RZ";
            MSFlex1.Columns[9].HeaderText = "Modal Mass";
            MSFlex1.Columns[10].HeaderText = "Modal Stiffness";
            // Columns 3 to 10 are widened to 100 after the uniform pass of 75, while Case, Mode
            // and Period keep 75.
            for (int j = 3; j <= 10; j++)
            {
                MSFlex1.Columns[j].Width = 100;
            }

    

            // IsAnyModal of a modal case gives the first index into the Modals arrays, and
            // Modals.ModesN at that index gives how many mode rows the case produces.
            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];

                    for (int i = 0; i < ModeNo; i++)
                    {
                        double omg2;
                        // ω squared for this mode, for example Womega = 10 rad/s gives omg2 = 100.
                        omg2 = Modals.Womega[ModalNo, i] * Modals.Womega[ModalNo, i];

                        
                        // Translational factors (third index 0 to 2) are divided by 1e6 and
                        // rotational ones (3 to 5) by 1000 before FormatModalFactor; every mode
                        // gets 1e-6 as modal mass and omg2 × 1e-6 as stiffness, so with omg2 = 100
                        // the stiffness passed is 1e-4 and stiffness over mass equals ω squared.
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    i+1,//Mode
                    Math.Round(Modals.Tsec[ModalNo, i], 4),
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 0] / 1e6),//UX
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 1] / 1e6),//UY
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 2] / 1e6),//UZ
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 3] / 1000),//RX
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 4] / 1000),//RY
                    FormatModalFactor(Modals.ModalL[ModalNo, i, 5] / 1000),//RZ
                    FormatModalFactor(1e-6),//Modal Mass
                    FormatModalFactor(omg2 * 1e-6)//Modal Stiffness
             });

                    }
                }
            }

        }
      

        /// <summary>
        /// Fills a 15-column table of modal participating mass ratios: for each mode of each modal
        /// case, the per-mode ratio and the running sum for each of the six directions.
        /// </summary>
        void Modal_Participating_Mass_Ratios()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 15;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Case";
            MSFlex1.Columns[1].HeaderText = "Mode";
            MSFlex1.Columns[2].HeaderText = "Period" + System.Environment.NewLine + "sec";
            // Columns are grouped as three translational ratios, their three sums, then three
            // rotational ratios and their three sums, which is the order the row arrays below must
            // follow.
            MSFlex1.Columns[3].HeaderText = "UX";
            MSFlex1.Columns[4].HeaderText = "UY";
            MSFlex1.Columns[5].HeaderText = "UZ";
            MSFlex1.Columns[6].HeaderText = "Sum UX";
            MSFlex1.Columns[7].HeaderText = "Sum UY";
            MSFlex1.Columns[8].HeaderText = "Sum UZ";
            MSFlex1.Columns[9].HeaderText = "RX";
            MSFlex1.Columns[10].HeaderText = "RY";
            MSFlex1.Columns[11].HeaderText = "RZ";
            MSFlex1.Columns[12].HeaderText = "Sum RX";
            MSFlex1.Columns[13].HeaderText = "Sum RY";
            MSFlex1.Columns[14].HeaderText = "Sum RZ";

            
            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];

                    for (int i = 0; i < ModeNo; i++)
                    {
                  

                        // ModalRMass holds the ratio of this mode alone and SumModalRatio the
                        // value accumulated through this mode, both with third index 0 to 5 for
                        // UX, UY, UZ, RX, RY, RZ; the period here is rounded to 3 decimals, not
                        // the 4 used by the other tables.
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    i+1,//Mode
                    Math.Round(Modals.Tsec[ModalNo,i], 3),//Per
                    Math.Round(Modals.ModalRMass[ModalNo,i,0], 4),//UX
                    Math.Round(Modals.ModalRMass[ModalNo,i,1], 4),//UY
                    Math.Round(Modals.ModalRMass[ModalNo,i,2], 4),//UZ
                    Math.Round(Modals.SumModalRatio[ModalNo,i,0], 4),
                    Math.Round(Modals.SumModalRatio[ModalNo,i,1], 4),
                    Math.Round(Modals.SumModalRatio[ModalNo,i,2], 4),
                    Math.Round(Modals.ModalRMass[ModalNo,i,3], 4),//RX
                    Math.Round(Modals.ModalRMass[ModalNo,i,4], 4),
                    Math.Round(Modals.ModalRMass[ModalNo,i,5], 4),
                    Math.Round(Modals.SumModalRatio[ModalNo,i,3], 4),
                    Math.Round(Modals.SumModalRatio[ModalNo,i,4], 4),
                    Math.Round(Modals.SumModalRatio[ModalNo,i,5], 4)
             });

                    }

                }
            }
        } 



        /// <summary>
        /// Fills a 6-column table giving, for each mode of each modal case, the period, cyclic
        /// frequency, circular frequency and eigenvalue.
        /// </summary>
        void Modal_Period_and_Frequencies()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 6;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Case";
            MSFlex1.Columns[1].HeaderText = "Mode";
            MSFlex1.Columns[2].HeaderText = "Period" + System.Environment.NewLine + "sec";
            MSFlex1.Columns[3].HeaderText = "Frequency" + System.Environment.NewLine + "cyc/sec";
            MSFlex1.Columns[4].HeaderText = "ω Circular Frequency" + System.Environment.NewLine + "rad/sec";
            MSFlex1.Columns[5].HeaderText = "Eigenvalue" + System.Environment.NewLine + "rad2/sec2"; 
          


            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];

                    for (int i = 0; i < ModeNo; i++)
                    {
                        

                        // The eigenvalue is not stored; it is computed as Womega squared and then
                        // rounded, so ω = 6.2832 rad/s gives about 39.48 rad²/s².
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    i+1,//Mode
                    Math.Round(Modals.Tsec[ModalNo, i], 4),
                    Math.Round(Modals.FHertz[ModalNo, i], 4),
                    Math.Round(Modals.Womega[ModalNo, i], 4),
                    Math.Round((Modals.Womega[ModalNo, i] * Modals.Womega[ModalNo, i]), 4)
             });

                    }
                }
            }
        }


      

        /// <summary>
        /// Fills a 9-column table with the six direction factors of each mode of each modal case,
        /// next to its period.
        /// </summary>
        void Modal_Direction_Factors()
        {

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Case";
            MSFlex1.Columns[1].HeaderText = "Mode";
            MSFlex1.Columns[2].HeaderText = "Period" + System.Environment.NewLine + "sec";
            MSFlex1.Columns[3].HeaderText = "UX";
            MSFlex1.Columns[4].HeaderText = "UY";
            MSFlex1.Columns[5].HeaderText = "UZ";
            MSFlex1.Columns[6].HeaderText = "RX";
            MSFlex1.Columns[7].HeaderText = "RY";
            MSFlex1.Columns[8].HeaderText = "RZ";          

            
            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];

                    for (int i = 0; i < ModeNo; i++)
                    {


                        // DirectionFactor uses the same third-index order as the other tables: 0
                        // to 2 translations UX, UY, UZ and 3 to 5 rotations RX, RY, RZ.
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    i+1,//Mode
                    Math.Round(Modals.Tsec[ModalNo,i], 4),//Per
                    Math.Round(Modals.DirectionFactor[ModalNo,i,0], 4),//UX
                    Math.Round(Modals.DirectionFactor[ModalNo,i,1], 4),//UY
                    Math.Round(Modals.DirectionFactor[ModalNo,i,2], 4),//UZ
                    Math.Round(Modals.DirectionFactor[ModalNo,i,3], 4),//RX
                    Math.Round(Modals.DirectionFactor[ModalNo,i,4], 4),//RY
                    Math.Round(Modals.DirectionFactor[ModalNo,i,5], 4)//RZ
       
             });

                    }

                }
            }
        }
      

        /// <summary>
        /// Fills a 5-column table of static and dynamic load participation percentages, with one
        /// row per translational acceleration direction for each modal case.
        /// </summary>
        void Modal_Load_Participation_Ratios()
        {

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }


            MSFlex1.Columns[0].HeaderText = "Case";
            MSFlex1.Columns[1].HeaderText = "Item Type";
            MSFlex1.Columns[2].HeaderText = "Item";
            MSFlex1.Columns[3].HeaderText = "Static" + System.Environment.NewLine + "%";
            MSFlex1.Columns[4].HeaderText = "Dynamic" + System.Environment.NewLine + "%";



            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];
                    // The ratios are stored per modal case rather than per mode, so each modal
                    // case yields exactly three rows however many modes it has; values are rounded
                    // to 2 decimals, for example 91.2345 becomes 91.23.
                    double x, y, z, a, b, c;
                    
                        x = Math.Round(Modals.staticPratioX[ModalNo], 2);
                        y = Math.Round(Modals.staticPratioY[ModalNo], 2);
                        z = Math.Round(Modals.staticPratioZ[ModalNo], 2);

                        a = Math.Round(Modals.dynamicPratioX[ModalNo], 2);
                        b = Math.Round(Modals.dynamicPratioY[ModalNo], 2);
                        c = Math.Round(Modals.dynamicPratioZ[ModalNo], 2);


                        // The three rows are added in UX, UY, UZ order, each with the static
                        // percentage in column 3 and the dynamic one in column 4.
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    "Acceleration",
                    "UX",
                    x,
                    a
                    });
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    "Acceleration",
                    "UY",
                    y,
                    b
                    });
                        MSFlex1.Rows.Add(new object[] {
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//Case
                    "Acceleration",
                    "UZ",
                    z,
                    c
                    });


                    }

                }

        }


        //==========================
        void Modal_Joint_Displacements()
        {

            // Fills an 11-column table of joint displacements for every joint, modal case and
            // mode, read from Globals.UDispAllPattern with its first index as the DOF, its second
            // as a mode counted across all modal cases, and its third as the 0-based joint.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 11;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Node";
            MSFlex1.Columns[1].HeaderText = "OutputCase";
            MSFlex1.Columns[2].HeaderText = "CaseType Text";
            MSFlex1.Columns[3].HeaderText = "StepType Text";
            MSFlex1.Columns[4].HeaderText = "StepNum";
            // Headers come from DisplayUnits.Head with mm and rad as the given units, and the
            // translational values below are multiplied by 1000 before RoundLegacy to match.
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("UX", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("UY", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("UZ", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("RX", DisplayQty.RotDispl, "rad");
            MSFlex1.Columns[9].HeaderText = DisplayUnits.Head("RY", DisplayQty.RotDispl, "rad");
            MSFlex1.Columns[10].HeaderText = DisplayUnits.Head("RZ", DisplayQty.RotDispl, "rad");


            // Joints form the outer loop, so rows are grouped by node, then by modal case in load
            // case order, then by mode.
            for (int j = 0; j < StructuralModelAnalysisBridge.GetJointCount(); j++)
            {
                // xx is reset for each joint and then increases across all modal cases; with two
                // modal cases of 3 and 2 modes, the first uses pattern indices 0 to 2 and the
                // second 3 to 4, for every joint.
                int xx = 0;
                for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
                {
                    if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                    {                                                 
                        string myCaseType = "LinModal";
                        string myStepType = "Mode";

                        // The modal results are loaded only once: the flag is 0 before the first
                        // load and set to 1 afterwards, so later joints and cases skip the load.
                        if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal & Myglobals.ItIsModalResaults == 0)
                        {
                            AnalysisModel.LoadResaultsModal();
                            Myglobals.ItIsModalResaults = 1;
                        }

                        ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                        ModeNo = Modals.ModesN[ModalNo];


                        for (int i = 0; i < ModeNo; i++)
                        {
                            // Node and StepNum are shown 1-based (j+1, i+1), while the pattern
                            // array is read with the 0-based joint j; translations are rounded to
                            // 3 decimals and rotations to 6.
                            MSFlex1.Rows.Add(new object[] {
                    j+1,//Node
                    LoadsStoreAccess.EnsureLoadCase(loadcase).Name,//OutputCase
                   myCaseType,//CaseType Text
                    myStepType,//StepType Text
                    i+1,//StepNum

                    DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAllPattern[0, xx, j]*1000, 3),//UX
                    DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAllPattern[1, xx, j]*1000, 3),//UY
                    DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAllPattern[2, xx, j]*1000, 3),//UZ
                    DisplayUnits.RoundLegacy(DisplayQty.RotDispl, Globals.UDispAllPattern[3, xx, j], 6),//RX
                    DisplayUnits.RoundLegacy(DisplayQty.RotDispl, Globals.UDispAllPattern[4, xx, j], 6),//RY
                    DisplayUnits.RoundLegacy(DisplayQty.RotDispl, Globals.UDispAllPattern[5, xx, j], 6)//RZ
             });
                            // Moves to the next mode slot in the pattern array; this must stay in
                            // step with the mode loop, or rows would read another case's modes.
                            xx++;
                        }
                    }

                }
            }

        }
        //==========================
        void Modal_Mode_Shapes()
        {
            // jmax becomes the largest mode count among all modal cases, since every case shares
            // one column per mode; for example, cases with 5 and 12 modes give jmax = 12.
            int jmax = 0;
            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {
                    if (Modals.ModesN[LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal] > jmax)
                        jmax = Modals.ModesN[LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal];
                }

            }

            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Four fixed columns plus one per mode, so jmax = 12 gives 16 columns; with no modal
            // cases only the four fixed columns exist.
            MSFlex1.ColumnCount = jmax + 4;


            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }
            MSFlex1.Columns[0].HeaderText = "Node";
            MSFlex1.Columns[1].HeaderText = "OutputCase";
            MSFlex1.Columns[2].HeaderText = "DOF";
            MSFlex1.Columns[3].HeaderText = "DOF N";
            // Mode columns start at index 4, so column 4 is headed Mode1 and column 15 Mode12 when
            // jmax = 12.
            for (int i = 4; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].HeaderText = "Mode" + (i - 3).ToString() + System.Environment.NewLine + "U (mm)" + System.Environment.NewLine + "R (rad)"; 
            }

            // Labels indexed by the first dimension of UDispAllPattern: 0 to 2 translations, 3 to
            // 5 rotations.
            string[] UDOF = new string[6];
            UDOF[0] = "UX";
            UDOF[1] = "UY";
            UDOF[2] = "UZ";
            UDOF[3] = "RX";
            UDOF[4] = "RY";
            UDOF[5] = "RZ";

            
            // Nrows is the index of the next row to fill and keeps growing across cases; mycount
            // is how many pattern slots the earlier modal cases used.
            int Nrows = 0;
            double U;
            int div;
            int mycount = 0;

            for (int loadcase = 1; loadcase <= LoadsCase.Number; loadcase++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal)
                {

                    // Same lazy load as the displacement table: results are loaded once and the
                    // flag set to 1 stops repeat loads.
                    if (LoadsStoreAccess.EnsureLoadCase(loadcase).Type == LoadsCaseType.Modal & Myglobals.ItIsModalResaults == 0)
                    {
                        AnalysisModel.LoadResaultsModal();
                        Myglobals.ItIsModalResaults = 1;
                    }

                    ModalNo = LoadsStoreAccess.EnsureLoadCase(loadcase).IsAnyModal;
                    ModeNo = Modals.ModesN[ModalNo];
                    // xx restarts for each modal case, so the DOF numbers run from 1 to 6 × joint
                    // count within every case.
                    int xx = 0;


                    for (int j = 0; j < StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            xx++;
                            // Rows are added one at a time and filled through Nrows, which matches
                            // the new row only because the grid was cleared above.
                            MSFlex1.Rows.Add();
                            MSFlex1.Rows[Nrows].Cells[0].Value = j + 1;
                            MSFlex1.Rows[Nrows].Cells[1].Value = LoadsStoreAccess.EnsureLoadCase(loadcase).Name;
                            // Column 2 receives the running DOF number and column 3 the DOF label
                            // from UDOF.
                            MSFlex1.Rows[Nrows].Cells[2].Value = xx;
                            MSFlex1.Rows[Nrows].Cells[3].Value = UDOF[i];

                            for (int mycol = 0; mycol < ModeNo; mycol++)
                            {
                                // mycount + mycol selects this case's mode in the shared pattern
                                // index; for a second modal case after one with 5 modes, its first
                                // mode reads slot 5.
                                U = Globals.UDispAllPattern[i, mycount + mycol, j];
                                // Translations (i < 3) are multiplied by 1000 before rounding;
                                // both branches round to 10 decimals.
                                div = 10;
                                if (i < 3)
                                {
                                    U = U * 1000;
                                    div = 10;
                                }
                                // A case with fewer modes than jmax leaves its trailing mode cells
                                // empty.
                                MSFlex1.Rows[Nrows].Cells[4 + mycol].Value = Math.Round(U, div);
                            }
                            Nrows++;
                        }

                    }

                    // Moves the pattern offset past this case's modes so the next modal case reads
                    // its own slots.
                    mycount = mycount + ModeNo;
                }
            
            }

        }// Modal_Mode_Shapes




        //==========================
        void Modal_Joint_Masses()
        {
            // Fills a 6-column table with the additional, calculated and total mass of each DOF of
            // every joint from StructuralModelAnalysisBridge, followed by six rows of totals, one
            // per DOF.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 6;
        

            //Disable sorting on all columns:
            foreach (DataGridViewColumn c in this.MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;


            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
            {
                MSFlex1.Columns[i].Width = 75;
            }

            // Running sums per DOF: the plain names collect GetMassNode (additional mass) and the
            // n-suffixed ones collect GetMassNodeR (total mass).
            double SUMAccelMassUX=0, SUMAccelMassUY=0, SUMAccelMassUZ=0, SUMAccelMassRX=0, SUMAccelMassRY=0, SUMAccelMassRZ=0; 
            double SUMAccelMassUXn=0, SUMAccelMassUYn=0, SUMAccelMassUZn=0, SUMAccelMassRXn=0, SUMAccelMassRYn=0, SUMAccelMassRZn=0;
            int j;

            // Six rows per joint plus six summary rows, set all at once so the cells below can be
            // written by index; for example 2 joints give 18 rows, with the totals in rows 12 to
            // 17.
            MSFlex1.RowCount = StructuralModelAnalysisBridge.GetJointCount()*6+6;
            MSFlex1.Columns[0].HeaderText = "Node";
             MSFlex1.Columns[1].HeaderText = "DOF";
             MSFlex1.Columns[2].HeaderText = "DOF N";
             MSFlex1.Columns[3].HeaderText = "Additional" + System.Environment.NewLine + "Mass"+ System.Environment.NewLine + "U (kg)" + System.Environment.NewLine + "R (ton-m2)";
             MSFlex1.Columns[4].HeaderText = "Calculated " + System.Environment.NewLine + " Mass" + System.Environment.NewLine + "U (kg)" + System.Environment.NewLine + "R (ton-m2)";
             MSFlex1.Columns[5].HeaderText = "Total" + System.Environment.NewLine + "Mass" + System.Environment.NewLine + "U (kg)" + System.Environment.NewLine + "R (ton-m2)";


            // Each joint's block of six rows starts at i × 6, and the DOF label goes in column 2
            // in UX, UY, UZ, RX, RY, RZ order.
            for (int i = 0; i < StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                MSFlex1.Rows[ i*6 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 ].Cells[2].Value = "UX";
                
                MSFlex1.Rows[ i*6 +1 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 +1 ].Cells[2].Value = "UY";

                MSFlex1.Rows[ i*6 +2 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 +2 ].Cells[2].Value = "UZ";

                MSFlex1.Rows[ i*6 +3 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 +3 ].Cells[2].Value = "RX";

                MSFlex1.Rows[ i*6 +4 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 +4 ].Cells[2].Value = "RY";

                MSFlex1.Rows[ i*6 +5 ].Cells[0].Value = i + 1;
                MSFlex1.Rows[ i*6 +5 ].Cells[2].Value = "RZ";
            }



            // Column 1 gets a running DOF number over all joint rows, 1 to 6 × joint count,
            // leaving the summary rows blank.
            for (int i = 0; i < StructuralModelAnalysisBridge.GetJointCount()*6; i++)
            {
                MSFlex1.Rows[ i ].Cells[1].Value = i+1;
            }


             // j is the first row of the current joint's block and advances by 6 per joint.
             j = 0;
             for (int i=0; i < StructuralModelAnalysisBridge.GetJointCount(); i++) 
               {
				    // GetMassNode and GetMassNodeR take the 1-based node number and a DOF index
				    // from 0 to 5.
				    MSFlex1.Rows[  j  ].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,0); 
				    MSFlex1.Rows[  (j +1)].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,1); 
				    MSFlex1.Rows[  (j +2)].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,2); 
				    MSFlex1.Rows[  (j +3)].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,3); 
				    MSFlex1.Rows[  (j +4)].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,4); 
				    MSFlex1.Rows[  (j +5)].Cells[3].Value =  StructuralModelAnalysisBridge.GetMassNode(i+1,5); 

				    // The calculated mass is not read directly; it is total minus additional, so a
				    // total of 1200 with 200 additional shows 1000.
				    MSFlex1.Rows[  j ].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,0) - StructuralModelAnalysisBridge.GetMassNode(i+1,0); 
				    MSFlex1.Rows[  (j +1)].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,1) - StructuralModelAnalysisBridge.GetMassNode(i+1,1); 
				    MSFlex1.Rows[  (j +2)].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,2) - StructuralModelAnalysisBridge.GetMassNode(i+1,2); 
				    MSFlex1.Rows[  (j +3)].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,3) - StructuralModelAnalysisBridge.GetMassNode(i+1,3); 
				    MSFlex1.Rows[  (j +4)].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,4) - StructuralModelAnalysisBridge.GetMassNode(i+1,4); 
				    MSFlex1.Rows[  (j +5)].Cells[4].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,5) - StructuralModelAnalysisBridge.GetMassNode(i+1,5); 
				
				    MSFlex1.Rows[  j ].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,0); 
				    MSFlex1.Rows[  (j +1)].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,1); 
				    MSFlex1.Rows[  (j +2)].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,2); 
				    MSFlex1.Rows[  (j +3)].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,3); 
				    MSFlex1.Rows[  (j +4)].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,4); 
				    MSFlex1.Rows[  (j +5)].Cells[5].Value =  StructuralModelAnalysisBridge.GetMassNodeR(i+1,5); 

				    // Moves j to the next joint's block; after the loop j equals 6 × joint count,
				    // the first summary row.
				    j =j+6; 


				    // Totals are built from the same calls as the cells, so each summary value is
				    // the sum of its DOF's column entries.
				    SUMAccelMassUX =	SUMAccelMassUX+StructuralModelAnalysisBridge.GetMassNode(i+1,0); 
				    SUMAccelMassUY =	SUMAccelMassUY+StructuralModelAnalysisBridge.GetMassNode(i+1,1); 
				    SUMAccelMassUZ =	SUMAccelMassUZ+StructuralModelAnalysisBridge.GetMassNode(i+1,2); 
				    SUMAccelMassRX =	SUMAccelMassRX+StructuralModelAnalysisBridge.GetMassNode(i+1,3); 
				    SUMAccelMassRY =	SUMAccelMassRY+StructuralModelAnalysisBridge.GetMassNode(i+1,4); 
				    SUMAccelMassRZ =	SUMAccelMassRZ+StructuralModelAnalysisBridge.GetMassNode(i+1,5); 

				    SUMAccelMassUXn =	SUMAccelMassUXn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,0); 
				    SUMAccelMassUYn =	SUMAccelMassUYn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,1); 
				    SUMAccelMassUZn =	SUMAccelMassUZn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,2); 
				    SUMAccelMassRXn =	SUMAccelMassRXn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,3); 
				    SUMAccelMassRYn =	SUMAccelMassRYn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,4); 
				    SUMAccelMassRZn =	SUMAccelMassRZn+StructuralModelAnalysisBridge.GetMassNodeR(i+1,5); 
				
				}


			    // The six summary rows are labelled in column 0 in the same DOF order as each
			    // joint block; with no joints, j is 0 and only these rows exist, with sums of
			    // zero.
			    MSFlex1.Rows[  j ].Cells[0].Value =  "SumAccelUX"; 
			    MSFlex1.Rows[  (j +1)].Cells[0].Value =  "SumAccelUY"; 
			    MSFlex1.Rows[  (j +2)].Cells[0].Value =  "SumAccelUZ"; 
			    MSFlex1.Rows[  (j +3)].Cells[0].Value =  "SumAccelRX"; 
			    MSFlex1.Rows[  (j +4)].Cells[0].Value =  "SumAccelRY"; 
			    MSFlex1.Rows[  (j +5)].Cells[0].Value =  "SumAccelRZ";
			
			    MSFlex1.Rows[  j ].Cells[3].Value =  SUMAccelMassUX; 
			    MSFlex1.Rows[  (j +1)].Cells[3].Value =  SUMAccelMassUY; 
			    MSFlex1.Rows[  (j +2)].Cells[3].Value =  SUMAccelMassUZ; 
			    MSFlex1.Rows[  (j +3)].Cells[3].Value =  SUMAccelMassRX; 
			    MSFlex1.Rows[  (j +4)].Cells[3].Value =  SUMAccelMassRY; 
			    MSFlex1.Rows[  (j +5)].Cells[3].Value =  SUMAccelMassRZ;  

			    // As in each joint row, the calculated total is the total mass sum minus the
			    // additional mass sum.
			    MSFlex1.Rows[  j ].Cells[4].Value =  SUMAccelMassUXn-SUMAccelMassUX; 
			    MSFlex1.Rows[  (j +1)].Cells[4].Value =  SUMAccelMassUYn-SUMAccelMassUY; 
			    MSFlex1.Rows[  (j +2)].Cells[4].Value =  SUMAccelMassUZn-SUMAccelMassUZ; 
			    MSFlex1.Rows[  (j +3)].Cells[4].Value =  SUMAccelMassRXn-SUMAccelMassRX; 
			    MSFlex1.Rows[  (j +4)].Cells[4].Value =  SUMAccelMassRYn-SUMAccelMassRY; 
			    MSFlex1.Rows[  (j +5)].Cells[4].Value =  SUMAccelMassRZn-SUMAccelMassRZ;

			    MSFlex1.Rows[  j ].Cells[5].Value =  SUMAccelMassUXn; 
			    MSFlex1.Rows[  (j +1)].Cells[5].Value =  SUMAccelMassUYn; 
			    MSFlex1.Rows[  (j +2)].Cells[5].Value =  SUMAccelMassUZn; 
			    MSFlex1.Rows[  (j +3)].Cells[5].Value =  SUMAccelMassRXn; 
			    MSFlex1.Rows[  (j +4)].Cells[5].Value =  SUMAccelMassRYn; 
			    MSFlex1.Rows[  (j +5)].Cells[5].Value =  SUMAccelMassRZn;
	
        }


     

    }
}
