/*
 * Builds a table view of a structural model. A combo box lists the tables chosen in Myglobals, and
 * picking one rebuilds the single DataGridView MSFlex1 with that table's columns and rows. When
 * the form's load handler runs, it first fills the load-case ordering arrays, then fills the combo
 * box and selects its first entry, which builds the first table at once. The three
 * shell-assignment tables share one scheme: walk the stories from top to bottom and assign each
 * shell to a story by its joint elevations, rounded to three decimals. Shells lying at
 * DROWcls.levelValue[1] are then appended at the end. The grid and the 1-based load-case arrays
 * are the state shared between methods.
 */
using System;
using MIBEZO.Classes;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        /// <summary>
        /// Per load case, 1-based with index 0 unused: the first slot number given to the case in
        /// the combined ordering built by setLoadPatternsOrder. Cases of a type other than 0 or 2
        /// keep the default 0.
        /// </summary>
        private int[] LoadsCaseorder;
        /// <summary>
        /// Per load case: the 1-based index of the first load pattern whose Name equals the case's
        /// AnyLoadPattern, or 0 when no pattern name matches.
        /// </summary>
        private int[] LoadsCasePat;
        /// <summary>
        /// Per load case: how many consecutive slots the case takes, starting at its LoadsCaseorder
        /// value. This is 1 for non-seismic cases and the pattern's Asce.DirNum for seismic ones.
        /// </summary>
        private int[] LoadsCaseDir;
        /// <summary>
        /// The one grid that every table builder redraws. Each builder resets the column count,
        /// widths, headers and rows, so nothing from the previous table carries over.
        /// </summary>
        private DataGridView MSFlex1;
        private ComboBox comboBox2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private Label label1;
        private int ModalNo = 0;
        private int ModeNo = 0;
        private int theselectedRSLC = 0;
        private Form F = Application.OpenForms["MainForm"];
        private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// InitializeComponent creates the grid, combo box and label. The load-case arrays stay null
    /// until setLoadPatternsOrder runs from the load handler.
    /// </summary>
    public ResultsTablesForm()
    {
            InitializeComponent();
        }
        /// <summary>
        /// Gives each load case a slot range in one combined ordering, in four passes. The first
        /// pass maps each case to its pattern. Then come non-seismic type-0 cases, then seismic
        /// type-0 cases (each reserving DirNum slots), then type-2 cases. Example: case 1 static,
        /// case 2 seismic with DirNum 2, case 3 static, case 4 of type 2. The results are order 1,
        /// 3, 2, 5 with Dir 1, 2, 1, 1. Slot 4 is taken by case 2's second direction.
        /// </summary>
        void setLoadPatternsOrder()
        {
            // Arrays are sized Number + 1 so cases can be indexed from 1 to Number directly. Index
            // 0 is never written.
            LoadsCaseorder = new int[LoadsCase.Number + 1];
            LoadsCasePat = new int[LoadsCase.Number + 1];
            LoadsCaseDir = new int[LoadsCase.Number + 1];
            int kz;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // The case names its pattern by string, so the pattern index has to be found by a
                // name search.
                string MyStr = LoadsStoreAccess.EnsureLoadCase(i).AnyLoadPattern;
                int TheN = 0;
                // Linear search over all patterns. With duplicate names the lowest index wins, and
                // TheN stays 0 when nothing matches.
                for (int J1 = 1; J1 <= Loads.Number; J1++)
                {
                    if (MyStr == LoadsStoreAccess.EnsureLoadPattern(J1).Name)
                    {
                        TheN = J1;
                        break;
                    }
                }
                LoadsCasePat[i] = TheN;
            }
            // kz holds the last slot handed out. Each pass continues from where the previous one
            // stopped, so the pass order fixes the slot order.
            kz = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // Only type-0 cases get slots in this pass. Among them, seismic patterns are held
                // back so that every non-seismic case numbers ahead of them.
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 0)
                {
                    int TheN = LoadsCasePat[i];
                    if (LoadsStoreAccess.EnsureLoadPattern(TheN).Type != "Seismic")
                    {
                        kz++;
                        LoadsCaseorder[i] = kz;
                        LoadsCaseDir[i] = 1;
                    }
                }
            }
            // Second pass over the same type-0 cases, this time taking only the seismic ones, so
            // they follow all non-seismic slots.
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 0)
                {
                    int TheN = LoadsCasePat[i];
                    if (LoadsStoreAccess.EnsureLoadPattern(TheN).Type == "Seismic")
                    {
                        kz++;
                        LoadsCaseorder[i] = kz;
                        // Advances kz by DirNum - 1 more, so the case covers DirNum consecutive
                        // slots and the next case starts after them. With kz = 2 and DirNum = 3,
                        // the case gets slot 3 and kz ends at 5.
                        kz = kz + LoadsStoreAccess.EnsureLoadPattern(TheN).Asce.DirNum - 1;
                        LoadsCaseDir[i] = LoadsStoreAccess.EnsureLoadPattern(TheN).Asce.DirNum;
                    }
                }
            }
            // Type-2 cases come last, with one slot each, regardless of their pattern.
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2)
                {
                    kz++;
                    LoadsCaseorder[i] = kz;
                    LoadsCaseDir[i] = 1;
                }
            }
        }

        /// <summary>
        /// Sets up the form when it opens. It computes the load-case ordering, fills the table list
        /// and localizes the title and label.
        /// </summary>
        void ModalResultsForm_Load(object sender, EventArgs e)
        {
            // Runs before the combo box gets a selection, because setting SelectedIndex below
            // builds a table at once.
            setLoadPatternsOrder();
            int Myflag = 0;
            // SelectedTables, SelectedTablesS and SelectedTablesN are read 1-based. Only entries
            // flagged 1 are listed, in their stored order.
            for (int i = 1; i <= Myglobals.SelectedTablesN; i++)
            {
                if (Myglobals.SelectedTables[i] == 1)
                {
                    Myflag = 1;
                    comboBox2.Items.Add(Myglobals.SelectedTablesS[i]);
                }
            }
            // Setting SelectedIndex from -1 to 0 raises SelectedIndexChanged, so the first listed
            // table is drawn without user action. When no table is flagged, the grid stays empty.
            if (Myflag == 1)
                comboBox2.SelectedIndex = 0;
            // Language codes 1 and 2 replace the designer's title and label text. Any other value
            // keeps the designer text.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "الجداول";
                label1.Text = "اسم الجدول";
            }
            if (Myglobals.TheLanguage == 2)
            {
                Text = "Таблицы";
                label1.Text = "Имя таблицы";
            }
        }

        /// <summary>
        /// Picks the table builder whose name exactly equals the combo box text. Case and spacing
        /// must match the SelectedTablesS entries. Text that matches none of these leaves the grid
        /// as it was. The tests are independent ifs, but at most one can be true because the
        /// strings differ.
        /// </summary>
        void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox2.Text == "Modal Periods and Frequencies") Modal_Period_and_Frequencies();
            if (comboBox2.Text == "Modal Participation Factors") Modal_Participating_Factors();
            if (comboBox2.Text == "Modal Participating Mass Ratios") Modal_Participating_Mass_Ratios();
            if (comboBox2.Text == "Modal Direction Factors") Modal_Direction_Factors();
            if (comboBox2.Text == "Modal Load Participation Ratios") Modal_Load_Participation_Ratios();
            if (comboBox2.Text == "Modal Joint Displacements") Modal_Joint_Displacements();
            if (comboBox2.Text == "Modal Mode Shapes") Modal_Mode_Shapes();
            if (comboBox2.Text == "Modal Joint Masses") Modal_Joint_Masses();
            if (comboBox2.Text == "Centers of Mass and Rigidity") Centers_of_Mass_and_Rigidity();
            if (comboBox2.Text == "Story Stiffness") Story_Stiffness();
            if (comboBox2.Text == "Story Drifts") Story_Drifts();
            if (comboBox2.Text == "Joint Displacements") Joint_Displacements();
            if (comboBox2.Text == "Joint Masses") Joint_Masses();
            if (comboBox2.Text == "Response Spectrum Modal Information") Response_Spectrum_Modal_Information();
            if (comboBox2.Text == "Story Forces") Story_Forces();
            if (comboBox2.Text == "Story Max/Avg Displacements") Story_Max_Avg_Displacements();
            if (comboBox2.Text == "Joint Drifts") Joint_Drifts();
            if (comboBox2.Text == "Story Max/Avg Drifts") Story_Max_Avg_Drifts();
            if (comboBox2.Text == "Base Reactions") Base_Reactions();
            if (comboBox2.Text == "Joint Reactions") Joint_Reactions();
            if (comboBox2.Text == "Joint velocities - relative") Joint_velocities_relative();
            if (comboBox2.Text == "Joint velocities - absolute") Joint_velocities_absolute();
            if (comboBox2.Text == "Joint accelerations - relative") Joint_accelerations_relative();
            if (comboBox2.Text == "Column Forces") Column_Forces();           
            if (comboBox2.Text == "Beam Forces") Beam_Forces();            
            if (comboBox2.Text == "Brace Forces") Brace_Forces();            
            if (comboBox2.Text == "Load Combinations") Load_Combinations();            
            if (comboBox2.Text == "Load Cases - Summary") Load_Cases_Summary();
            if (comboBox2.Text == "Load Cases - Static - Linear") Load_Cases_Static_Linear();
            if (comboBox2.Text == "Load Cases - Modal - Ritz") Load_Cases_Modal_Ritz();
            if (comboBox2.Text == "Load Cases - Modal - Eigen") Load_Cases_Modal_Eigen();
            if (comboBox2.Text == "Load Cases - Response Spectrum") Load_Cases_Response_Spectrum();
            if (comboBox2.Text == "Response Spectrum Functions - User Define") Response_Spectrum_Functions_User_Define();
            if (comboBox2.Text == "Response Spectrum Functions - UBC 97") Response_Spectrum_Functions_UBC_97();
            if (comboBox2.Text == "Response Spectrum Functions - ASCE 7-10") Response_Spectrum_Functions_ASCE_7_10();
            if (comboBox2.Text == "P-delta Options") P_delta_Options();
            if (comboBox2.Text == "Mass Source") Mass_Source();
            if (comboBox2.Text == "Story Data") Story_Data();
            if (comboBox2.Text == "Grid Lines") Grid_Lines();
            if (comboBox2.Text == "Joint Coordinates") Joint_Coordinates();
            if (comboBox2.Text == "Joint Coordinates Data") Joint_Coordinates_Data();
            if (comboBox2.Text == "Column Connectivity") Column_Connectivity();
            if (comboBox2.Text == "Column Connectivity Data") Column_Connectivity_Data();
            if (comboBox2.Text == "Beam Connectivity") Beam_Connectivity();
            if (comboBox2.Text == "Beam Connectivity Data") Beam_Connectivity_Data();
            if (comboBox2.Text == "Brace Connectivity") Brace_Connectivity();
            if (comboBox2.Text == "Brace Connectivity Data") Brace_Connectivity_Data();
            if (comboBox2.Text == "Frame Sections - Summary") Frame_Sections_Summary();
            if (comboBox2.Text == "Frame Sections") Frame_Sections();
            if (comboBox2.Text == "Concrete Beam Rebar Data") Concrete_Beam_Rebar_Data();
            if (comboBox2.Text == "Concrete Column Rebar Data") Concrete_Column_Rebar_Data();
            if (comboBox2.Text == "Material Properties - Summary") Material_Properties_Summary();
            if (comboBox2.Text == "Material Properties - Steel") Material_Properties_Steel();
            if (comboBox2.Text == "Material Properties - Concrete") Material_Properties_Concrete();
            if (comboBox2.Text == "Shell Sections - Summary") Shell_Sections_Summary();
            if (comboBox2.Text == "Shell Sections - Slab") Shell_Sections_Slab();
            if (comboBox2.Text == "Shell Sections - Wall") Shell_Sections_Wall();
            if (comboBox2.Text == "Shell Sections - Footing") Shell_Sections_Footing();
            if (comboBox2.Text == "Diaphragms") DiaphragmsOR();
            if (comboBox2.Text == "Spring Properties - Point") Spring_Properties_Point();
            if (comboBox2.Text == "Spring Properties - Line") Spring_Properties_Line();
            if (comboBox2.Text == "Load Patterns") Load_Patterns();
            if (comboBox2.Text == "Frame Loads - Distributed") Frame_Loads_Distributed();
            if (comboBox2.Text == "Frame Loads - Point") Frame_Loads_Point();
            if (comboBox2.Text == "Frame Loads - Temperature") Frame_Loads_Temperature();
            if (comboBox2.Text == "Shell Loads - Uniform") Shell_Loads_Uniform();
            if (comboBox2.Text == "Joint Loads - Force") Joint_Loads_Force();
            if (comboBox2.Text == "Joint Loads - Displacement") Joint_Loads_Displacement();
            if (comboBox2.Text == "Joint Assignments - Summary") Joint_Assignments_Summary();
            if (comboBox2.Text == "Joint Assignments - Restraints") Joint_Assignments_Restraints();
            if (comboBox2.Text == "Joint Assignments - Springs") Joint_Assignments_Springs();
            if (comboBox2.Text == "Joint Assignments - Diaphragms") Joint_Assignments_Diaphragms();
            if (comboBox2.Text == "Frame Assignments - Summary") Frame_Assignments_Summary();
            if (comboBox2.Text == "Frame Assignments - Sections") Frame_Assignments_Sections();
            if (comboBox2.Text == "Frame Assignments - Local Axes") Frame_Assignments_Local_Axes();
            if (comboBox2.Text == "Frame Assignments - Property Modifiers") Frame_Assignments_Property_Modifiers();
            if (comboBox2.Text == "Frame Assignments - Releases") Frame_Assignments_Releases();
            if (comboBox2.Text == "Frame Assignments - Springs") Frame_Assignments_Springs();
            if (comboBox2.Text == "Frame Assignments - End Points Offsets") Frame_Assignments_End_Points_Offsets();
            if (comboBox2.Text == "Frame Assignments - Output Stations") Frame_Assignments_Output_Stations();
            if (comboBox2.Text == "Frame Assignments - Mesh Options") Frame_Assignments_Mesh_Options();
            if (comboBox2.Text == "Shell Assignments - Summary") Shell_Assignments_Summary();
            if (comboBox2.Text == "Shell Assignments - Sections") Shell_Assignments_Sections();
            if (comboBox2.Text == "Shell Assignments - Local Axes") Shell_Assignments_Local_Axes();
            if (comboBox2.Text == "Shell Assignments - Property Modifiers") Shell_Assignments_Property_Modifiers();
            if (comboBox2.Text == "Shell Assignments - Mesh Options") Shell_Assignments_Mesh_Options();
        }

        /// <summary>
        /// Lists every shell with its story, number, type, section name and local axis angle. Rows
        /// are grouped by story from the top story down to the base, then the shells at
        /// DROWcls.levelValue[1] are appended.
        /// </summary>
        void Shell_Assignments_Summary()
        {
            // Grid setup: the column count is set before the columns are configured, then old rows
            // are cleared. Sorting is disabled so the top-down story grouping of the rows cannot
            // be reordered by clicking a header.
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 5;
            string[] ShellTypeName;
            int Myflag, SectionNo;
            string SectionName;
            foreach (DataGridViewColumn c in MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 120;
            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Type";
            MSFlex1.Columns[3].HeaderText = "Section";
            // The header includes a line break, so the unit shows on a second header line.
            MSFlex1.Columns[4].HeaderText = "Axis Angle" + Environment.NewLine + "deg";
            // Maps shell type codes to labels. Codes 1, 2 and 4 are used, so the array needs
            // length 5. Codes 0 and 3 read null and show as a blank Type cell.
            ShellTypeName = new string[5];
            ShellTypeName[1] = "Slab";
            ShellTypeName[2] = "Wall";
            ShellTypeName[4] = "Footing";
            Myflag = 0;
            SectionName = "";
            // Counts down from the top story index to 0, so the highest story's shells are listed
            // first. Story 0 is the base level.
            for (int St = StructuralModelAnalysisBridge.GetStoryNumbers(); St >= 0; St--)
            {
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
                {
                    int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                    // Walls are placed by the range between the story level and the level below.
                    // At story 0 there is no level below (St - 1 would be -1), so walls are
                    // skipped there.
                    if (TheType == 2 && St == 0)
                        continue;
                    int PointsN = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                    int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                    int Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, 2);
                    // Elevations are rounded to three decimals before the exact comparisons below,
                    // so tiny floating-point differences between a joint and a story level do not
                    // change which story a shell falls in.
                    double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                    double Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                    if (TheType == 2)
                    {
                        // For a wall, Z2 becomes the elevation of the first joint, from joint 2
                        // on, that differs from joint 1, which gives the wall's vertical extent.
                        // If every joint has the same elevation, Z2 ends equal to Z1.
                        for (int t = 2; t <= PointsN; t++)
                        {
                            Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, t);
                            Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                            if (Z2 != Z1)
                                break;
                        }
                    }
                    Myflag = 0;
                    if (TheType != 2)
                    {
                        // A non-wall shell belongs to story St when joint 1 is above the level
                        // below and at or below this story's level. With levels 0, 3, 6, a slab at
                        // z = 3 fits story 1 (3 <= 3 and 3 > 0) but not story 2 (3 > 3 fails).
                        if (St > 0)
                            if (Z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3) && Z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3))
                                Myflag = 1;
                        // At the base, the range test cannot be used, so a non-wall shell is
                        // listed only when joint 1 is exactly at the base level.
                        if (St == 0)
                            if (Z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3))
                                Myflag = 1;
                    }
                    else
                    {
                        // Both wall elevations must lie within the story's band, with both ends
                        // included. With levels 0, 3, 6, a wall from z = 0 to z = 3 matches story
                        // 1 (both within [0, 3]). It does not match story 2, since 0 < 3.
                        double TopLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3);
                        double BotLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3);
                        if (Z1 <= TopLevel && Z1 >= BotLevel && Z2 <= TopLevel && Z2 >= BotLevel)
                            Myflag = 1;
                    }
                    if (Myflag == 1)
                    {
                        // Looks up the section name in the store for the shell's type: slabs for
                        // type 1, walls for type 2, footings for type 4. Each store is keyed by
                        // the section number from GetShellSection.
                        SectionNo = StructuralModelAnalysisBridge.GetShellSection(k);
                        if (TheType == 1 && SlabStoreAccess.TryGetSlab(SectionNo, out StructuralSlab TheSlab) && TheSlab != null)
                            SectionName = TheSlab.Name;
                        if (TheType == 2 && WallStoreAccess.TryGetWall(SectionNo, out StructuralWall TheWall) && TheWall != null)
                            SectionName = TheWall.Name;
                        if (TheType == 4 && FootingStoreAccess.TryGetFooting(SectionNo, out StructuralFooting TheFooting) && TheFooting != null)
                            SectionName = TheFooting.Name;
                        // Each row is story name, shell number, type label, section name and the
                        // shell's rotate angle, in header order.
                        MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(St), k, ShellTypeName[TheType], SectionName, StructuralModelAnalysisBridge.GetShellRotateAngle(k) });
                    }
                }
            }
            // After all story rows, non-wall shells whose joint 1 lies at DROWcls.levelValue[1]
            // are appended with DROWcls.levelName[1] as their story label. Walls are excluded
            // here.
            for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
            {
                int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                if (TheType == 2)
                    continue;
                int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                // Uses the same three-decimal rounding on both sides, so the exact equality test
                // matches the story loop's.
                if (Z1 == Math.Round(DROWcls.levelValue[1], 3))
                {
                    SectionNo = StructuralModelAnalysisBridge.GetShellSection(k);
                    if (TheType == 1 && SlabStoreAccess.TryGetSlab(SectionNo, out StructuralSlab TheSlab) && TheSlab != null)
                        SectionName = TheSlab.Name;
                    if (TheType == 4 && FootingStoreAccess.TryGetFooting(SectionNo, out StructuralFooting TheFooting) && TheFooting != null)
                        SectionName = TheFooting.Name;
                    // This row uses the same five-column layout as the story loop.
                    MSFlex1.Rows.Add(new object[] { DROWcls.levelName[1], k, ShellTypeName[TheType], SectionName, StructuralModelAnalysisBridge.GetShellRotateAngle(k) });
                }
            }
        }

        /// <summary>
        /// Same story assignment and row order as Shell_Assignments_Summary, but with four columns.
        /// The axis angle column is not included.
        /// </summary>
        void Shell_Assignments_Sections()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Four columns: lowering ColumnCount from a wider table removes the extra columns
            // before headers are set.
            MSFlex1.ColumnCount = 4;
            string[] ShellTypeName;
            int Myflag, SectionNo;
            string SectionName;
            foreach (DataGridViewColumn c in MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 120;
            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Type";
            MSFlex1.Columns[3].HeaderText = "Section";
            ShellTypeName = new string[5];
            ShellTypeName[1] = "Slab";
            ShellTypeName[2] = "Wall";
            ShellTypeName[4] = "Footing";
            Myflag = 0;
            SectionName = "";
            // The top-down story walk, base skip for walls, and elevation tests are the same as in
            // the summary, so a shell lands in the same story group in both tables.
            for (int St = StructuralModelAnalysisBridge.GetStoryNumbers(); St >= 0; St--)
            {
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
                {
                    int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                    if (TheType == 2 && St == 0)
                        continue;
                    int PointsN = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                    int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                    int Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, 2);
                    double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                    double Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                    // Same search as in the summary: the first joint whose rounded elevation
                    // differs from joint 1 sets the wall's second elevation.
                    if (TheType == 2)
                    {
                        for (int t = 2; t <= PointsN; t++)
                        {
                            Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, t);
                            Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                            if (Z2 != Z1)
                                break;
                        }
                    }
                    Myflag = 0;
                    if (TheType != 2)
                    {
                        if (St > 0)
                            if (Z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3) && Z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3))
                                Myflag = 1;
                        if (St == 0)
                            if (Z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3))
                                Myflag = 1;
                    }
                    else
                    {
                        double TopLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3);
                        double BotLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3);
                        // Wall band test with both ends included, the same as in the summary.
                        if (Z1 <= TopLevel && Z1 >= BotLevel && Z2 <= TopLevel && Z2 >= BotLevel)
                            Myflag = 1;
                    }
                    if (Myflag == 1)
                    {
                        SectionNo = StructuralModelAnalysisBridge.GetShellSection(k);
                        if (TheType == 1 && SlabStoreAccess.TryGetSlab(SectionNo, out StructuralSlab TheSlab) && TheSlab != null)
                            SectionName = TheSlab.Name;
                        if (TheType == 2 && WallStoreAccess.TryGetWall(SectionNo, out StructuralWall TheWall) && TheWall != null)
                            SectionName = TheWall.Name;
                        if (TheType == 4 && FootingStoreAccess.TryGetFooting(SectionNo, out StructuralFooting TheFooting) && TheFooting != null)
                            SectionName = TheFooting.Name;
                        // Row without the angle value, matching the four headers set above.
                        MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(St), k, ShellTypeName[TheType], SectionName });
                    }
                }
            }
            // Appends the non-wall shells at DROWcls.levelValue[1] after the story groups, as the
            // summary does.
            for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
            {
                int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                if (TheType == 2)
                    continue;
                int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                if (Z1 == Math.Round(DROWcls.levelValue[1], 3))
                {
                    SectionNo = StructuralModelAnalysisBridge.GetShellSection(k);
                    if (TheType == 1 && SlabStoreAccess.TryGetSlab(SectionNo, out StructuralSlab TheSlab) && TheSlab != null)
                        SectionName = TheSlab.Name;
                    if (TheType == 4 && FootingStoreAccess.TryGetFooting(SectionNo, out StructuralFooting TheFooting) && TheFooting != null)
                        SectionName = TheFooting.Name;
                    MSFlex1.Rows.Add(new object[] { DROWcls.levelName[1], k, ShellTypeName[TheType], SectionName });
                }
            }
        }

        /// <summary>
        /// Lists the shells in the same story grouping as the other shell tables. The Mesh Option
        /// cell is written as an empty string for every row, and no section lookup is done.
        /// </summary>
        void Shell_Assignments_Mesh_Options()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // Four columns: story, shell number, type label and mesh option.
            MSFlex1.ColumnCount = 4;
            string[] ShellTypeName;
            int Myflag;
            foreach (DataGridViewColumn c in MSFlex1.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 120;
            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Name";
            MSFlex1.Columns[2].HeaderText = "Type";
            MSFlex1.Columns[3].HeaderText = "Mesh Option";
            // Same type-code-to-label mapping as the other shell tables. Codes without a label
            // give a blank Type cell.
            ShellTypeName = new string[5];
            ShellTypeName[1] = "Slab";
            ShellTypeName[2] = "Wall";
            ShellTypeName[4] = "Footing";
            Myflag = 0;
            // Top-down story walk with the same per-shell elevation tests as the other shell
            // tables.
            for (int St = StructuralModelAnalysisBridge.GetStoryNumbers(); St >= 0; St--)
            {
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
                {
                    int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                    // Walls are skipped at the base story, since their band test needs the level
                    // below.
                    if (TheType == 2 && St == 0)
                        continue;
                    int PointsN = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                    int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                    int Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, 2);
                    double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                    double Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                    if (TheType == 2)
                    {
                        for (int t = 2; t <= PointsN; t++)
                        {
                            Joint2 = StructuralModelAnalysisBridge.GetShellJointNo(k, t);
                            Z2 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint2), 3);
                            if (Z2 != Z1)
                                break;
                        }
                    }
                    Myflag = 0;
                    // Non-wall shells are tested on joint 1 alone. Walls use both Z1 and Z2
                    // against the band between the two levels.
                    if (TheType != 2)
                    {
                        if (St > 0)
                            if (Z1 <= Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3) && Z1 > Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3))
                                Myflag = 1;
                        if (St == 0)
                            if (Z1 == Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3))
                                Myflag = 1;
                    }
                    else
                    {
                        double TopLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St), 3);
                        double BotLevel = Math.Round(StructuralModelAnalysisBridge.GetStoryLevel(St - 1), 3);
                        if (Z1 <= TopLevel && Z1 >= BotLevel && Z2 <= TopLevel && Z2 >= BotLevel)
                            Myflag = 1;
                    }
                    // Adds a row only when a story match was found. The mesh option column is
                    // written as an empty string.
                    if (Myflag == 1)
                        MSFlex1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(St), k, ShellTypeName[TheType], "" });
                }
            }
            // Final pass for non-wall shells at DROWcls.levelValue[1], added after all story rows,
            // with an empty mesh option cell.
            for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
            {
                int TheType = StructuralModelAnalysisBridge.GetShellType(k);
                if (TheType == 2)
                    continue;
                int Joint1 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                double Z1 = Math.Round(StructuralModelAnalysisBridge.GetZ(Joint1), 3);
                if (Z1 == Math.Round(DROWcls.levelValue[1], 3))
                    MSFlex1.Rows.Add(new object[] { DROWcls.levelName[1], k, ShellTypeName[TheType], "" });
            }
        }
    }
}
