#pragma warning disable CS1591
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO
{
    internal partial class ETABSAPI
    {
        /// <summary>
        /// Every API status code is written into ReturnValue and overwritten by the next call, so
        /// by the closing check it holds the code from RefreshView, the last call assigned.
        /// </summary>
        public async Task ETABSRun()
        {
            // Frm is used only in the two stair sections, where it is cast to MainForm to read its
            // StairElement array.
            System.Windows.Forms.Form Frm = MainForm.TryGetMainForm();
            // With this set to false, the else branch below runs: it creates a Helper and starts a
            // new ETABS instance instead of attaching to one.
            var AttachToInstance = false;

            // specify a path for saving the model
            var ModelPath = @"C:\CSi_ETABS_API_Example";
            try
            {
                // CreateDirectory does nothing when the folder already exists; if it fails, a
                // message is shown and the run continues.
                System.IO.Directory.CreateDirectory(ModelPath);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Could not create directory: " + ModelPath);
            }

            var ModelName = "ETABS_API_Example.edb";
            // The full path joins folder and file name with the platform separator.
            var ModelFull = ModelPath + System.IO.Path.DirectorySeparatorChar + ModelName;

            cOAPI EtabsObject = null;
            Helper MyHelper = null;
            var ReturnValue = 0;

            if (AttachToInstance == true)
            {
                //attach to a running instance of ETABS
                try
                {
                    //get the active ETABS object
                    EtabsObject = (cOAPI)Marshal.GetActiveObject("CSI.ETABS.API.ETABSObject");
                }
                catch (Exception)
                {
                    // Failing to attach ends the run before any model is touched.
                    System.Windows.Forms.MessageBox.Show(
                        "No running instance of the program found or failed to attach.");
                    return;
                }
            }
            else
            {
                //create API helper object
                try
                {
                    // The Helper is needed only to create the ETABS object in the new-instance
                    // branch.
                    MyHelper = new Helper();
                }
                catch (Exception)
                {
                    // Without a Helper no ETABS object can be created, so the run stops here.
                    System.Windows.Forms.MessageBox.Show("Cannot create an instance of the Helper object");
                    return;
                }

                //create ETABS object
                try
                {
                    // The ProgID names the ETABS API object; the ETABS process is started by
                    // ApplicationStart after this call succeeds.
                    EtabsObject = MyHelper.CreateObjectProgID("CSI.ETABS.API.ETABSObject");
                }
                catch (Exception ex)
                {
                    // The exception text is appended to the message so the cause of the start
                    // failure is visible.
                    System.Windows.Forms.MessageBox.Show("Cannot start a new instance of the program.\n" + ex.Message);
                    return;
                }

                //start ETABS application
                ReturnValue = EtabsObject.ApplicationStart();

                // The helper reference is dropped once the application has started, since only
                // EtabsObject is used after this.
                MyHelper = null;
            }

            //get the SapModel object
            cSapModel SapModel = null;
            // SapModel is the interface through which every definition and object below is
            // written.
            SapModel = EtabsObject.SapModel;

            //initialize model
            ReturnValue = SapModel.InitializeNewModel(eUnits.kN_m_C);

            // NewBlank after InitializeNewModel gives the empty model in kN-m-C units into which
            // every section below writes.
            ReturnValue = SapModel.File.NewBlank();

            // gridLineArr holds the field names of whichever table is being built, not only grid
            // lines; each table block reassigns it.
            string[] gridLineArr;
            // First is passed to ApplyEditedTables as its first argument, so every table apply is
            // called with true.
            var First = true;
            // The same variable i receives all four message counts from each ApplyEditedTables
            // call.
            var i = 0;
            var FieldsArray = "";
            string tableKey = "";
            // tableVersion is passed by ref to SetTableForEditingArray and is reset to 0 before
            // each table.
            var tableVersion = 0;
            var numberRecords = 0;
            // tableData is a flat row-major array: record r occupies the slots from r times the
            // field count up to the next record's start.
            string[] tableData = null;
            // offset points at the first slot of the record being written and advances by the
            // table's field count after each record.
            var offset = 0;

            // The local function captures the shared variables, so it sends the values they hold
            // when it is called; a block that forgets to reset one sends the previous table's
            // value.
            void ApplyTableEdits()
            {
                // Stages the table: the key, the field names, the record count and the flat data,
                // whose length is expected to be field count times record count.
                ReturnValue = SapModel.DatabaseTables.SetTableForEditingArray(tableKey, ref tableVersion, ref gridLineArr, numberRecords, ref tableData);
                // Applies every staged table; the four counts all land in i and the import log
                // text in FieldsArray.
                ReturnValue = SapModel.DatabaseTables.ApplyEditedTables(First, ref i, ref i, ref i, ref i, ref FieldsArray);
            }

            // Maps a numeric flag to table text: 0 gives "No", 1 gives "Yes", any other value such
            // as 0.5 gives null.
            string YesNo(double flag) => flag == 0d ? "No" : flag == 1d ? "Yes" : null;

            // Returns the stored material's name, or an empty string when the index has no
            // material or a null entry, e.g. index 0 from a missing section.
            string MaterialName(int materialIndex) =>
                MaterialStoreAccess.TryGetMaterial(materialIndex, out var namedMaterial) && namedMaterial != null ? namedMaterial.Name : string.Empty;

            // Converts a modeling type code 1 to 4 to the ETABS text; any other code gives null,
            // leaving that cell empty.
            string ShellModelingType(double modelingType)
            {
                if (modelingType == 1) return "Shell-Thin";
                if (modelingType == 2) return "Shell-Thick";
                if (modelingType == 3) return "Membrane";
                if (modelingType == 4) return "Layered";
                return null;
            }

            // Converts an acceleration code 1 to 6 to the ETABS load name, UX, UY, UZ, RX, RY, RZ
            // in that order; any other code gives null.
            string AccelerationName(double accelerationIndex)
            {
                if (accelerationIndex == 1) return "Accel UX";
                if (accelerationIndex == 2) return "Accel UY";
                if (accelerationIndex == 3) return "Accel UZ";
                if (accelerationIndex == 4) return "Accel RX";
                if (accelerationIndex == 5) return "Accel RY";
                if (accelerationIndex == 6) return "Accel RZ";
                return null;
            }

            // A load-pattern entry stores its pattern as a 1-based ordinal among the Dead and
            // Live patterns, in pattern order. An ordinal out of range gives null.
            string DeadLivePatternName(double ordinal)
            {
                // The double is cast to int by truncation, e.g. 2.0 gives 2; a result of 0 or less
                // gives null.
                int p = AnalysisModel.ResolveDeadLivePatternIndex((int)ordinal);
                return p > 0 ? LoadsStoreAccess.EnsureLoadPattern(p).Name : null;
            }

            // grid lines
            gridLineArr = new[] { "Name", "Grid Line Type", "ID", "Ordinate", "Angle", "X1", "Y1", "X2", "Y2", "Bubble Location", "Visible" };
            // One record per grid line; e.g. 3 X, 2 Y and 1 general line give 6 records and 66
            // strings.
            numberRecords = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            tableData = new string[11 * numberRecords];
            // gridIndex runs on across the three loops, so the store must hold the X lines first,
            // then the Y lines, then the general lines.
            var gridIndex = 0;
            offset = 0;
            for (int n = 1; n <= GridLine.OnX; n++)
            {
                gridIndex++;
                var gridLine = GridStoreAccess.EnsureGridLine(gridIndex);
                // Every grid line goes into the grid system named G1.
                tableData[offset] = "G1";
                tableData[1 + offset] = "X (Cartesian)";
                tableData[2 + offset] = gridLine.Name;
                // An X line stores only its ordinate, taken from X1Real; columns 4 to 8 (angle and
                // end points) stay empty.
                tableData[3 + offset] = gridLine.X1Real.ToString();
                for (int c = 4; c <= 8; c++) tableData[c + offset] = "";
                tableData[9 + offset] = "Start";
                tableData[10 + offset] = "Yes";
                offset += 11;
            }

            for (int n = 1; n <= GridLine.OnY; n++)
            {
                gridIndex++;
                var gridLine = GridStoreAccess.EnsureGridLine(gridIndex);
                tableData[offset] = "G1";
                tableData[1 + offset] = "Y (Cartesian)";
                tableData[2 + offset] = gridLine.Name;
                // A Y line takes its ordinate from Y1Real instead.
                tableData[3 + offset] = gridLine.Y1Real.ToString();
                for (int c = 4; c <= 8; c++) tableData[c + offset] = "";
                tableData[9 + offset] = "Start";
                tableData[10 + offset] = "Yes";
                offset += 11;
            }

            for (int n = 1; n <= GridLine.OnXY; n++)
            {
                gridIndex++;
                var gridLine = GridStoreAccess.EnsureGridLine(gridIndex);
                tableData[offset] = "G1";
                tableData[1 + offset] = "General (Cartesian)";
                tableData[2 + offset] = gridLine.Name;
                // A general line has no ordinate or angle; it is placed by its two end points X1,
                // Y1 and X2, Y2 in columns 5 to 8.
                tableData[3 + offset] = "";
                tableData[4 + offset] = "";
                tableData[5 + offset] = gridLine.X1Real.ToString();
                tableData[6 + offset] = gridLine.Y1Real.ToString();
                tableData[7 + offset] = gridLine.X2Real.ToString();
                tableData[8 + offset] = gridLine.Y2Real.ToString();
                tableData[9 + offset] = "Start";
                tableData[10 + offset] = "Yes";
                offset += 11;
            }

            // The key is set after the data is filled, which works because ApplyTableEdits reads
            // the shared variables only when it runs.
            tableKey = "Grid Definitions - Grid Lines";
            tableVersion = 0;
            ApplyTableEdits();

            // Stories are written right after the grids and before any object that needs a story
            // elevation.
            ExportEtabsStories(SapModel);

            // materials
            for (int n = 1; n <= Material.Number; n++)
            {
                // MType is read through EnsureMaterial, while the values come from TryGetMaterial;
                // a missing material still yields a definition with an empty name and zero values.
                var materialType = MaterialStoreAccess.EnsureMaterial(n).MType;
                var material = MaterialStoreAccess.TryGetMaterial(n, out var storedMaterial) ? storedMaterial : null;
                var materialName = material != null ? material.Name : string.Empty;

                // Codes 1, 0 and 2 select concrete, rebar and steel; a material with any other
                // type code is not sent.
                if (materialType == 1)
                {
                    // The material must be created with SetMaterial before its stress-strain,
                    // weight and elastic properties can be set by name.
                    ReturnValue = SapModel.PropMaterial.SetMaterial(materialName, eMatType.Concrete, -1, "", "");
                    // Strengths are scaled by 1000 for the kN-m units, e.g. an fc of 30 becomes
                    // 30000.
                    ReturnValue = SapModel.PropMaterial.SetOConcrete_1(
                        materialName,
                        (material != null ? material.fc : 0d) * 1000d,
                        false, 0d, 1, 2,
                        material != null ? material.StrainAtFC : 0d,
                        material != null ? material.StrainUltimateC : 0d,
                        material != null ? material.FinalSlope : 0d,
                        0d, 0d, 0d);
                    ReturnValue = SapModel.PropMaterial.SetWeightAndMass(materialName, 1, material != null ? material.WperV : 0d, 0d);
                    // Concrete and steel get isotropic elastic properties: modulus times 1000,
                    // Poisson ratio and thermal expansion.
                    ReturnValue = SapModel.PropMaterial.SetMPIsotropic(
                        materialName,
                        (material != null ? material.Elastisity : 0d) * 1000d,
                        material != null ? material.PoissonRatio : 0d,
                        material != null ? material.ThermalExpansion : 0d,
                        0d);
                }

                if (materialType == 0)
                {
                    ReturnValue = SapModel.PropMaterial.SetMaterial(materialName, eMatType.Rebar, -1, "", "");
                    ReturnValue = SapModel.PropMaterial.SetORebar_1(
                        materialName,
                        (material != null ? material.MinYeildFy : 0d) * 1000d,
                        (material != null ? material.UltimateStress : 0d) * 1000d,
                        material != null ? material.EffectiveYieldStress : 0d,
                        material != null ? material.EffectiveUltimateStress : 0d,
                        2, 2,
                        material != null ? material.StrainAtHardining : 0d,
                        material != null ? material.StrainAtMaximumStress : 0d,
                        material != null ? material.FinalSlope : 0d,
                        false, 0d);
                    ReturnValue = SapModel.PropMaterial.SetWeightAndMass(materialName, 1, material != null ? material.WperV : 0d, 0d);
                    // Rebar gets uniaxial properties, so it takes only the modulus and thermal
                    // expansion, with no Poisson ratio.
                    ReturnValue = SapModel.PropMaterial.SetMPUniaxial(
                        materialName,
                        (material != null ? material.Elastisity : 0d) * 1000d,
                        material != null ? material.ThermalExpansion : 0d,
                        0d);
                }

                if (materialType == 2)
                {
                    ReturnValue = SapModel.PropMaterial.SetMaterial(materialName, eMatType.Steel, -1, "", "");
                    ReturnValue = SapModel.PropMaterial.SetOSteel_1(
                        materialName,
                        (material != null ? material.MinYeildFy : 0d) * 1000d,
                        (material != null ? material.UltimateStress : 0d) * 1000d,
                        material != null ? material.EffectiveYieldStress : 0d,
                        material != null ? material.EffectiveUltimateStress : 0d,
                        1, 2,
                        material != null ? material.StrainAtHardining : 0d,
                        material != null ? material.StrainAtMaximumStress : 0d,
                        material != null ? material.StrainAtRapture : 0d,
                        material != null ? material.FinalSlope : 0d,
                        0d);
                    ReturnValue = SapModel.PropMaterial.SetWeightAndMass(materialName, 1, material != null ? material.WperV : 0d, 0d);
                    ReturnValue = SapModel.PropMaterial.SetMPIsotropic(
                        materialName,
                        (material != null ? material.Elastisity : 0d) * 1000d,
                        material != null ? material.PoissonRatio : 0d,
                        material != null ? material.ThermalExpansion : 0d,
                        0d);
                }
            }

            // remove the default load cases and patterns
            ReturnValue = SapModel.LoadCases.Delete("Modal");
            // The blank model's default Modal, Dead and Live cases and Dead and Live patterns are
            // deleted, so the patterns and cases below come only from the store.
            ReturnValue = SapModel.LoadCases.Delete("Dead");
            ReturnValue = SapModel.LoadCases.Delete("Live");
            ReturnValue = SapModel.LoadPatterns.Delete("Dead");
            ReturnValue = SapModel.LoadPatterns.Delete("Live");

            // load patterns
            tableKey = "Load Pattern Definitions";
            // Six fields per pattern; Is Auto Load is always "No" and the auto lateral type is
            // written from the stored AutoLateral text.
            gridLineArr = new[] { "Name", "Is Auto Load", "Type", "Self Weight Multiplier", "Auto Load", "GUID" };
            tableVersion = 0;
            numberRecords = Loads.Number;
            tableData = new string[6 * numberRecords];
            offset = 0;
            for (int n = 1; n <= Loads.Number; n++)
            {
                var pattern = LoadsStoreAccess.EnsureLoadPattern(n);
                tableData[offset] = pattern.Name;
                tableData[1 + offset] = "No";
                tableData[2 + offset] = pattern.Type;
                tableData[3 + offset] = pattern.SelfWeight.ToString();
                tableData[4 + offset] = pattern.AutoLateral;
                // The GUID is built from the pattern index, e.g. pattern 3 gets "GUIDlp3".
                tableData[5 + offset] = "GUIDlp" + n;
                offset += 6;
            }

            ApplyTableEdits();

            // automatic seismic loads
            var asce716Count = 0;
            var asce710Count = 0;
            var eurocodeCount = 0;
            var userCoefficientCount = 0;
            // Counts the seismic patterns for each auto lateral code; each count sizes its table
            // exactly, so the strings here must match the ones in the export filters below.
            for (int n = 1; n <= Loads.Number; n++)
            {
                var pattern = LoadsStoreAccess.EnsureLoadPattern(n);
                if (pattern.Type == "Seismic")
                {
                    if (pattern.AutoLateral == "ASCE 7-16") asce716Count++;
                    if (pattern.AutoLateral == "ASCE 7-10") asce710Count++;
                    if (pattern.AutoLateral == "EUROCODE8 2004") eurocodeCount++;
                    if (pattern.AutoLateral == "User Coefficient") userCoefficientCount++;
                }
            }

            // The eleven columns shared by every auto seismic table; each code's table appends its
            // own columns after these.
            var seismicBaseFields = new[] { "Name", "Is Auto Load", "X Dir?", "X Dir Plus Ecc?", "X Dir Minus Ecc?", "Y Dir?", "Y Dir Plus Ecc?", "Y Dir Minus Ecc?", "Ecc Ratio", "Top Story", "Bottom Story" };

            // Writes columns 0 to 10 at the current offset; direction flags, eccentricity and
            // stories come from the pattern's Asce settings for every code, including Eurocode and
            // user coefficient rows.
            void WriteSeismicCommonColumns(int patternIndex)
            {
                var seismicPattern = LoadsStoreAccess.EnsureLoadPattern(patternIndex);
                tableData[offset] = seismicPattern.Name;
                tableData[1 + offset] = "No";
                // Dir entries 0 to 5 go to columns 2 to 7, X, X plus eccentricity, X minus
                // eccentricity, then the same three for Y.
                for (int d = 0; d < 6; d++) tableData[2 + d + offset] = YesNo(seismicPattern.Asce.Dir[d]);
                // Only Ecc[1] is written, as one eccentricity ratio for the pattern.
                tableData[8 + offset] = seismicPattern.Asce.Ecc[1].ToString();
                tableData[9 + offset] = StructuralModelAnalysisBridge.GetStoryName(seismicPattern.Asce.TStory);
                tableData[10 + offset] = StructuralModelAnalysisBridge.GetStoryName(seismicPattern.Asce.BStory);
            }

            // Writes Period Type and User T into columns 11 and 12; a period code other than 1, 2
            // or 3 leaves column 11 null.
            void WriteSeismicPeriodColumns(int patternIndex)
            {
                var periodSettings = LoadsStoreAccess.EnsureLoadPattern(patternIndex).Asce;
                if (periodSettings.TheselectedPeriod == 1) tableData[11 + offset] = "Approximate";
                if (periodSettings.TheselectedPeriod == 2) tableData[11 + offset] = "Program Calculated";
                if (periodSettings.TheselectedPeriod == 3) tableData[11 + offset] = "User Defined";
                tableData[12 + offset] = periodSettings.TA.ToString();
            }

            // Builds and applies the ASCE table for one code edition; both editions share this
            // layout and differ only in the table key and filter text.
            void ExportAsceSeismicTable(string autoLateral, int patternCount)
            {
                tableKey = "Load Pattern Definitions - Auto Seismic - " + autoLateral;
                // 11 base columns plus 15 ASCE columns give the 26 fields used for the array size
                // and offset step.
                gridLineArr = seismicBaseFields.Concat(new[] { "Period Type", "User T", "Ct and X", "Ss", "S1", "TL", "Site Class", "Fa", "Fv", "SDS", "SD1", "R", "Omega", "Cd", "I" }).ToArray();
                tableVersion = 0;
                numberRecords = patternCount;
                tableData = new string[26 * numberRecords];
                offset = 0;
                // Scans all patterns again and writes only those matching the edition, so the rows
                // fill exactly patternCount records.
                for (int n = 1; n <= Loads.Number; n++)
                {
                    var ascePattern = LoadsStoreAccess.EnsureLoadPattern(n);
                    if (ascePattern.Type == "Seismic" && ascePattern.AutoLateral == autoLateral)
                    {
                        WriteSeismicCommonColumns(n);
                        WriteSeismicPeriodColumns(n);
                        var asce = ascePattern.Asce;
                        // The Ct and x pair is chosen by code 1 to 4; any other code leaves column
                        // 13 null.
                        if (asce.TheselectedCt1 == 1) tableData[13 + offset] = "0.028; 0.8";
                        if (asce.TheselectedCt1 == 2) tableData[13 + offset] = "0.016; 0.9";
                        if (asce.TheselectedCt1 == 3) tableData[13 + offset] = "0.03; 0.75";
                        if (asce.TheselectedCt1 == 4) tableData[13 + offset] = "0.02; 0.75";
                        tableData[14 + offset] = asce.Ss.ToString();
                        tableData[15 + offset] = asce.S1.ToString();
                        tableData[16 + offset] = asce.TL.ToString();
                        tableData[17 + offset] = asce.Siteclass;
                        tableData[18 + offset] = asce.Fa.ToString();
                        tableData[19 + offset] = asce.Fv.ToString();
                        tableData[20 + offset] = asce.SDS.ToString();
                        tableData[21 + offset] = asce.SD1.ToString();
                        tableData[22 + offset] = asce.R.ToString();
                        tableData[23 + offset] = asce.O.ToString();
                        tableData[24 + offset] = asce.cd.ToString();
                        tableData[25 + offset] = asce.I.ToString();
                        offset += 26;
                    }
                }

                ApplyTableEdits();
            }

            // A table is sent only when at least one pattern uses that edition.
            if (asce716Count != 0) ExportAsceSeismicTable("ASCE 7-16", asce716Count);
            if (asce710Count != 0) ExportAsceSeismicTable("ASCE 7-10", asce710Count);

            if (eurocodeCount != 0)
            {
                tableKey = "Load Pattern Definitions - Auto Seismic - Eurocode8 2004";
                // 11 base plus 13 Eurocode columns make 24 fields per record.
                gridLineArr = seismicBaseFields.Concat(new[] { "Period Type", "User T", "Country", "Ag", "Spectrum Type", "Ground Type", "S", "Tb", "Tc", "Td", "Beta", "q", "Lambda" }).ToArray();
                tableVersion = 0;
                numberRecords = eurocodeCount;
                tableData = new string[24 * numberRecords];
                offset = 0;
                for (int n = 1; n <= Loads.Number; n++)
                {
                    var pattern = LoadsStoreAccess.EnsureLoadPattern(n);
                    // The match uses "EUROCODE8 2004", while the table key above spells the code
                    // differently.
                    if (pattern.Type == "Seismic" && pattern.AutoLateral == "EUROCODE8 2004")
                    {
                        WriteSeismicCommonColumns(n);
                        WriteSeismicPeriodColumns(n);
                        var euro = pattern.Euro;
                        tableData[13 + offset] = euro.Country;
                        tableData[14 + offset] = euro.GroundAcc.ToString();
                        tableData[15 + offset] = euro.SpectrumType.ToString();
                        tableData[16 + offset] = euro.GroundType;
                        tableData[17 + offset] = euro.SoilFactor.ToString();
                        tableData[18 + offset] = euro.SpectrumTb.ToString();
                        tableData[19 + offset] = euro.SpectrumTc.ToString();
                        tableData[20 + offset] = euro.SpectrumTd.ToString();
                        tableData[21 + offset] = euro.Beta.ToString();
                        tableData[22 + offset] = euro.q.ToString();
                        tableData[23 + offset] = euro.Lambda.ToString();
                        offset += 24;
                    }
                }

                ApplyTableEdits();
            }

            if (userCoefficientCount != 0)
            {
                tableKey = "Load Pattern Definitions - Auto Seismic - User Coefficient";
                // The user coefficient table adds only C and K, giving 13 fields, and has no
                // period columns.
                gridLineArr = seismicBaseFields.Concat(new[] { "C", "K" }).ToArray();
                tableVersion = 0;
                numberRecords = userCoefficientCount;
                tableData = new string[13 * numberRecords];
                offset = 0;
                for (int n = 1; n <= Loads.Number; n++)
                {
                    var pattern = LoadsStoreAccess.EnsureLoadPattern(n);
                    if (pattern.Type == "Seismic" && pattern.AutoLateral == "User Coefficient")
                    {
                        WriteSeismicCommonColumns(n);
                        tableData[11 + offset] = pattern.UserCoeff.C.ToString();
                        tableData[12 + offset] = pattern.UserCoeff.K.ToString();
                        offset += 13;
                    }
                }

                ApplyTableEdits();
            }

            // linear static load cases
            numberRecords = 0;
            // Load case type 0 marks a linear static case; the count sizes the table, and the fill
            // loop below applies the same test.
            for (int n = 1; n <= LoadsCase.Number; n++)
                if (LoadsStoreAccess.EnsureLoadCase(n).Type == 0) numberRecords++;

            if (numberRecords != 0)
            {
                gridLineArr = new[] { "Name", "Exclude Group", "Mass Source", "Stiffness Type", "Nonlinear Case", "Load Type", "Load Name", "Load SF", "Design Type", "GUID", "Notes" };
                tableKey = "Load Case Definitions - Linear Static";
                tableVersion = 0;
                tableData = new string[numberRecords * 11];
                offset = 0;
                for (int n = 1; n <= LoadsCase.Number; n++)
                {
                    var loadCase = LoadsStoreAccess.EnsureLoadCase(n);
                    if (loadCase.Type == 0)
                    {
                        tableData[offset] = loadCase.Name;
                        tableData[1 + offset] = "None";
                        // Every linear static case uses the single mass source by name.
                        tableData[2 + offset] = MassSource.Name;
                        tableData[3 + offset] = "Nonlinear Case";
                        tableData[4 + offset] = "None";
                        tableData[5 + offset] = "Load";
                        // Each case gets one row, loading its AnyLoadPattern with scale factor 1.
                        tableData[6 + offset] = loadCase.AnyLoadPattern;
                        tableData[7 + offset] = "1";
                        tableData[8 + offset] = "Program Determined";
                        // GUID from the case index, e.g. case 4 gives "GUIDR1234".
                        tableData[9 + offset] = "GUIDR123" + n;
                        tableData[10 + offset] = "";
                        offset += 11;
                    }
                }

                ApplyTableEdits();
            }

            // modal load cases
            var modalCaseName = "";
            // Each modal case, type 1, is sent as its own table and applied before the next one.
            for (int n = 1; n <= LoadsCase.Number; n++)
            {
                var loadCase = LoadsStoreAccess.EnsureLoadCase(n);
                if (loadCase.Type != 1) continue;

                // modalCaseName keeps the name of the last modal case found; the response spectrum
                // cases below all reference it.
                modalCaseName = loadCase.Name;

                // ModMethod 0 sends an Eigen definition, 1 a Ritz definition; other values send
                // nothing.
                if (loadCase.ModMethod == 0)
                {
                    gridLineArr = new[] { "Name", "Exclude Group", "Mass Source", "Stiffness Type", "Nonlinear Case", "Load Type", "Load Name", "Target Ratio", "Static Correction?", "Max Modes", "Min Modes", "Freq Shift cyc/sec", "Cutoff Freq cyc/sec", "Convergence Tol", "Auto Shift?", "Design Type", "GUID", "Notes" };
                    numberRecords = 1;
                    tableKey = "Modal Case Definitions - Eigen";
                    tableVersion = 0;
                    var appliedLoads = loadCase.LoadsAppliedN;
                    // numberRecords falls back to 1 when LoadsAppliedN is 0, and tableData is
                    // sized from numberRecords, so the record count matches the array length.
                    if (appliedLoads > 1) numberRecords = appliedLoads;
                    tableData = new string[18 * numberRecords];
                    offset = 0;
                    // One row per applied load; e.g. LoadsAppliedN of 3 gives rows k = 1, 2, 3 and
                    // 54 strings. With 0 applied loads the single row leaves columns 5 to 8 null.
                    for (int k = 1; k <= numberRecords; k++)
                    {
                        tableData[offset] = loadCase.Name;
                        // Case-level fields appear only on the first row; continuation rows leave
                        // them empty so ETABS reads them as one case.
                        if (k == 1)
                        {
                            tableData[1 + offset] = "None";
                            tableData[2 + offset] = MassSource.Name;
                            tableData[3 + offset] = "Nonlinear Case";
                            tableData[4 + offset] = "None";
                        }
                        else
                        {
                            for (int c = 1; c <= 4; c++) tableData[c + offset] = "";
                        }

                        // The k <= appliedLoads guard keeps LoadType from being read when the
                        // fallback single row has no applied load.
                        if (k <= appliedLoads && loadCase.LoadType[k] == 1)
                        {
                            tableData[5 + offset] = "Accel";
                            tableData[6 + offset] = AccelerationName(loadCase.LoadName[k]);
                            tableData[7 + offset] = "99";
                            tableData[8 + offset] = YesNo(loadCase.StaticCorrection[k]);
                        }

                        if (k <= appliedLoads && loadCase.LoadType[k] == 2)
                        {
                            tableData[5 + offset] = "Load";
                            // This takes the Dead/Live pattern named by entry k.
                            tableData[6 + offset] = DeadLivePatternName(loadCase.LoadName[k]);
                            tableData[7 + offset] = "99";
                            tableData[8 + offset] = YesNo(loadCase.StaticCorrection[k]);
                        }

                        // Mode counts and the remaining case settings are also written only on the
                        // first row.
                        if (k == 1)
                        {
                            tableData[9 + offset] = loadCase.ModMax.ToString();
                            tableData[10 + offset] = loadCase.ModMin.ToString();
                            tableData[11 + offset] = "0";
                            tableData[12 + offset] = "0";
                            tableData[13 + offset] = "0";
                            tableData[14 + offset] = "No";
                            tableData[15 + offset] = "Program Determined";
                            // k is 1 here, so this always writes "GUID1231".
                            tableData[16 + offset] = "GUID123" + k;
                            tableData[17 + offset] = "";
                        }
                        else
                        {
                            for (int c = 9; c <= 17; c++) tableData[c + offset] = "";
                        }

                        offset += 18;
                    }

                    ApplyTableEdits();
                }

                if (loadCase.ModMethod == 1)
                {
                    gridLineArr = new[] { "Name", "Exclude Group", "Mass Source", "Stiffness Type", "Nonlinear Case", "Load Type", "Load Name", "Max Cycles", "Target Ratio", "Max Modes", "Min Modes", "Design Type", "GUID", "Notes" };
                    numberRecords = 1;
                    tableKey = "Modal Case Definitions - Ritz";
                    tableVersion = 0;
                    var appliedLoads = loadCase.LoadsAppliedN;
                    if (appliedLoads > 1) numberRecords = appliedLoads;
                    // The Ritz array is sized from appliedLoads, so unlike the Eigen block it has
                    // no one-row fallback; 2 applied loads give 28 strings.
                    tableData = new string[14 * appliedLoads];
                    offset = 0;
                    for (int k = 1; k <= appliedLoads; k++)
                    {
                        tableData[offset] = loadCase.Name;
                        if (k == 1)
                        {
                            tableData[1 + offset] = "None";
                            tableData[2 + offset] = MassSource.Name;
                            tableData[3 + offset] = "Nonlinear Case";
                            tableData[4 + offset] = "None";
                        }
                        else
                        {
                            for (int c = 1; c <= 4; c++) tableData[c + offset] = "";
                        }

                        // Ritz rows write Max Cycles 0 and Target Ratio 99 for each applied load,
                        // in column order 7 then 8.
                        if (loadCase.LoadType[k] == 1)
                        {
                            tableData[5 + offset] = "Accel";
                            tableData[6 + offset] = AccelerationName(loadCase.LoadName[k]);
                            tableData[7 + offset] = "0";
                            tableData[8 + offset] = "99";
                        }

                        if (loadCase.LoadType[k] == 2)
                        {
                            tableData[5 + offset] = "Load";
                            tableData[6 + offset] = DeadLivePatternName(loadCase.LoadName[k]);
                            tableData[7 + offset] = "0";
                            tableData[8 + offset] = "99";
                        }

                        if (k == 1)
                        {
                            tableData[9 + offset] = loadCase.ModMax.ToString();
                            tableData[10 + offset] = loadCase.ModMin.ToString();
                            tableData[11 + offset] = "Program Determined";
                            tableData[12 + offset] = "GUID123" + k;
                            tableData[13 + offset] = "";
                        }
                        else
                        {
                            for (int c = 9; c <= 13; c++) tableData[c + offset] = "";
                        }

                        offset += 14;
                    }

                    ApplyTableEdits();
                }
            }

            // response spectrum functions
            var asceSpectrumCount = 0;
            var asceSpectrumPoints = 0;
            var userSpectrumCount = 0;
            var userSpectrumPoints = 0;
            // Spectrum types 0 to 2 are sent as user-defined functions and type 3 as ASCE 7-10;
            // counts are in points, since each point is one table row.
            for (int n = 1; n <= Spectrum.Number; n++)
            {
                if (Spectrum.Type[n] <= 2)
                {
                    userSpectrumCount++;
                    userSpectrumPoints += Spectrum.CoorNo[n];
                }

                if (Spectrum.Type[n] == 3)
                {
                    asceSpectrumCount++;
                    asceSpectrumPoints += Spectrum.CoorNo[n];
                }
            }

            if (asceSpectrumCount > 0)
            {
                tableKey = "Functions - Response Spectrum - ASCE7-10";
                gridLineArr = new[] { "Name", "Period", "Value", "Ss And S1 From", "Ss", "S1", "TL", "Site Class", "Fa", "Fv", "SDS", "SD1", "Damping Ratio", "GUID" };
                tableVersion = 0;
                numberRecords = asceSpectrumPoints;
                tableData = new string[14 * asceSpectrumPoints];
                offset = 0;
                for (int n = 1; n <= Spectrum.Number; n++)
                {
                    if (Spectrum.Type[n] != 3) continue;

                    // Points are 0-based in Coor1 and Coor2, so k runs from 0 to CoorNo minus 1.
                    for (int k = 0; k < Spectrum.CoorNo[n]; k++)
                    {
                        tableData[offset] = Spectrum.Name[n];
                        tableData[1 + offset] = Spectrum.Coor1[n, k].ToString();
                        tableData[2 + offset] = Spectrum.Coor2[n, k].ToString();
                        // The ASCE parameters and GUID go on the first point row of each function;
                        // later rows carry only name, period and value.
                        if (k == 0)
                        {
                            tableData[3 + offset] = "User Defined";
                            tableData[4 + offset] = Spectrum.Ss[n].ToString();
                            tableData[5 + offset] = Spectrum.S1[n].ToString();
                            tableData[6 + offset] = Spectrum.TL[n].ToString();
                            tableData[7 + offset] = Spectrum.Siteclass[n].ToString();
                            tableData[8 + offset] = Spectrum.Fa[n].ToString();
                            tableData[9 + offset] = Spectrum.Fv[n].ToString();
                            tableData[10 + offset] = Spectrum.SDS[n].ToString();
                            tableData[11 + offset] = Spectrum.SD1[n].ToString();
                            tableData[12 + offset] = Spectrum.DampingRatio[n].ToString();
                            // The GUID joins n and k as text, e.g. function 2 gives "GUIDr20".
                            tableData[13 + offset] = "GUIDr" + n + k;
                        }

                        offset += 14;
                    }
                }

                ApplyTableEdits();
            }

            if (userSpectrumCount > 0)
            {
                tableKey = "Functions - Response Spectrum - User Defined";
                gridLineArr = new[] { "Name", "Period", "Value", "Damping Ratio", "GUID" };
                tableVersion = 0;
                numberRecords = userSpectrumPoints;
                tableData = new string[5 * userSpectrumPoints];
                offset = 0;
                for (int n = 1; n <= Spectrum.Number; n++)
                {
                    // The filter is the reverse of the ASCE one, so every spectrum type falls into
                    // exactly one of the two tables.
                    if (Spectrum.Type[n] > 2) continue;

                    for (int k = 0; k < Spectrum.CoorNo[n]; k++)
                    {
                        tableData[offset] = Spectrum.Name[n];
                        tableData[1 + offset] = Spectrum.Coor1[n, k].ToString();
                        tableData[2 + offset] = Spectrum.Coor2[n, k].ToString();
                        if (k == 0)
                        {
                            tableData[3 + offset] = Spectrum.DampingRatio[n].ToString();
                            tableData[4 + offset] = "GUIDr" + n + k;
                        }

                        offset += 5;
                    }
                }

                ApplyTableEdits();
            }

            // response spectrum load cases
            var responseSpectrumCaseCount = 0;
            var responseSpectrumRowCount = 0;
            // Type 2 marks a response spectrum case; each needs one row per direction, DofNo, so
            // rows are counted separately from cases.
            for (int n = 1; n <= LoadsCase.Number; n++)
            {
                var loadCase = LoadsStoreAccess.EnsureLoadCase(n);
                if (loadCase.Type == 2)
                {
                    responseSpectrumCaseCount++;
                    responseSpectrumRowCount += loadCase.DofNo;
                }
            }

            if (responseSpectrumCaseCount > 0)
            {
                tableKey = "Load Case Definitions - Response Spectrum";
                tableVersion = 0;
                gridLineArr = new[] { "Name", "Mass Source", "Load Name", "Function", "Trans Accel SF", "Coordinate System", "Angle", "Modal Case", "Modal Combo Method", "Rigid Response?", "Directional Combo Type", "Eccentricity Ratio", "Design Type", "GUID", "Notes" };
                numberRecords = responseSpectrumRowCount;
                tableData = new string[15 * responseSpectrumRowCount];
                offset = 0;
                for (int n = 1; n <= LoadsCase.Number; n++)
                {
                    var loadCase = LoadsStoreAccess.EnsureLoadCase(n);
                    if (loadCase.Type != 2) continue;

                    // The DOF, Spectrum and Scale arrays are 0-based, hence the k - 1.
                    for (int k = 1; k <= loadCase.DofNo; k++)
                    {
                        tableData[offset] = loadCase.Name;
                        // Only the first row names the mass source, shown as "Previous (name)".
                        tableData[1 + offset] = k == 1 ? "Previous (" + MassSource.Name + ")" : "";
                        tableData[2 + offset] = loadCase.DOF[k - 1];
                        tableData[3 + offset] = loadCase.Spectrum[k - 1];
                        tableData[4 + offset] = loadCase.Scale[k - 1].ToString();
                        tableData[5 + offset] = "Global";
                        tableData[6 + offset] = "0";
                        if (k == 1)
                        {
                            // Every response spectrum case points at the same modal case, the last
                            // one found in the modal loop.
                            tableData[7 + offset] = modalCaseName;
                            tableData[8 + offset] = loadCase.EqCombination;
                            tableData[9 + offset] = "No";
                            // Directional combination codes 0, 1, 2 give CQC3, SRSS and Absolute;
                            // any other code leaves the cell null.
                            if (loadCase.EqCombinationD == 0) tableData[10 + offset] = "CQC3";
                            if (loadCase.EqCombinationD == 1) tableData[10 + offset] = "SRSS";
                            if (loadCase.EqCombinationD == 2) tableData[10 + offset] = "Absolute";
                            tableData[11 + offset] = "0";
                            tableData[12 + offset] = "Program Determined";
                            tableData[13 + offset] = "GUIDrc" + n + k;
                            tableData[14 + offset] = "";
                        }
                        else
                        {
                            for (int c = 7; c <= 14; c++) tableData[c + offset] = "";
                        }

                        offset += 15;
                    }
                }

                ApplyTableEdits();
            }

            // load combinations
            var comboCaseType = eCNameType.LoadCase;
            // Combinations are added directly, not through tables; each is created with type 0 and
            // then filled row by row.
            for (int n = 1; n <= LoadsCombination.Number; n++)
            {
                var combination = LoadsStoreAccess.EnsureLoadCombination(n);
                ReturnValue = SapModel.RespCombo.Add(combination.Name, 0);
                for (int k = 1; k <= combination.NumberRow; k++)
                {
                    // Each row adds a load case by name with its scale factor; rows are 1-based up
                    // to NumberRow.
                    ReturnValue = SapModel.RespCombo.SetCaseList(combination.Name, ref comboCaseType, combination.LoadName[k], combination.ScaleFactor[k]);
                }
            }

            // mass source
            tableKey = "Mass Source Definition";
            gridLineArr = new[] { "Name", "Is Default", "Include Lateral Mass?", "Include Vertical Mass?", "Lump Mass?", "Source Self Mass?", "Source Added Mass?", "Source Load Patterns?", "Move Mass Centroid?", "Load Pattern", "Multiplier", "GUID" };
            tableVersion = 0;
            numberRecords = 1;
            // One record per mass source pattern, but at least one so the source itself is
            // defined; e.g. 0 patterns still give 12 strings.
            if (MassSource.PatternsNumber > 0) numberRecords = MassSource.PatternsNumber;
            tableData = new string[12 * numberRecords];
            offset = 0;
            // The switches and flags go on the first row; later rows add only a pattern name and
            // multiplier.
            for (int k = 1; k <= numberRecords; k++)
            {
                tableData[offset] = MassSource.Name;
                if (k == 1)
                {
                    tableData[1 + offset] = "Yes";
                    tableData[2 + offset] = YesNo(MassSource.IncludeLateral);
                    tableData[3 + offset] = YesNo(MassSource.IncludeVertical);
                    tableData[4 + offset] = YesNo(MassSource.LumpLateral);
                    tableData[5 + offset] = YesNo(MassSource.ElementSelfMass);
                    tableData[6 + offset] = YesNo(MassSource.AdditionalMass);
                    tableData[7 + offset] = YesNo(MassSource.SpecifiedLoadPatterns);
                    tableData[8 + offset] = "No";
                }

                // Pattern names and multipliers are written only when SpecifiedLoadPatterns is 1;
                // otherwise both cells are empty on every row.
                if (MassSource.SpecifiedLoadPatterns == 1)
                {
                    tableData[9 + offset] = MassSource.LoadName[k];
                    tableData[10 + offset] = MassSource.ScaleFactor[k].ToString();
                }
                else
                {
                    tableData[9 + offset] = "";
                    tableData[10 + offset] = "";
                }

                if (k == 1) tableData[11 + offset] = "GUIDM";
                offset += 12;
            }

            ApplyTableEdits();

            // Buffers below are reused for each joint and frame; every value is overwritten before
            // each API call that reads it.
            var pointName = "";
            var jointLoads = new double[6];
            var restraints = new bool[6];
            var frameName = "";
            var jointI = 0;
            var jointJ = 0;
            var releaseI = new bool[6];
            var releaseJ = new bool[6];
            var startFixity = new double[6];
            var endFixity = new double[6];
            var startValue = 0d;
            var endValue = 0d;
            var uniformValue = 0d;
            var distance1 = 0d;
            var distance2 = 0d;
            var direction = 0;
            var patternName = "";
            var frameModifiers = new double[8];
            var jointMass = new double[6];
            var springStiffness = new double[6];

            // diaphragms
            for (int n = 1; n <= Diaphragms.Number; n++)
            {
                // Each diaphragm is defined by name with the semi-rigid argument false; joints are
                // assigned to them below.
                ReturnValue = SapModel.Diaphragm.SetDiaphragm(Diaphragms.Name[n], false);
            }

            // point springs
            for (int n = 1; n <= PointSpring.Number; n++)
            {
                // Indices with no stored spring are skipped.
                if (!SpringStoreAccess.TryGetPointSpring(n, out var pointSpring)) continue;

                // Stiffnesses are divided by 1000 into the array that SetPointSpringProp takes by
                // ref, e.g. 50000 becomes 50.
                springStiffness[0] = pointSpring.TranslationX / 1000d;
                springStiffness[1] = pointSpring.TranslationY / 1000d;
                springStiffness[2] = pointSpring.TranslationZ / 1000d;
                springStiffness[3] = pointSpring.RotationX / 1000d;
                springStiffness[4] = pointSpring.RotationY / 1000d;
                springStiffness[5] = pointSpring.RotationZ / 1000d;
                ReturnValue = SapModel.PropPointSpring.SetPointSpringProp(pointSpring.Name, 1, ref springStiffness, "", "", "", 0d, 0, "", "");
            }

            // line springs
            for (int n = 1; n <= LineSpring.Number; n++)
            {
                if (!SpringStoreAccess.TryGetLineSpring(n, out var lineSpring)) continue;

                // A line spring takes three translational values and one rotational value, each
                // divided by 1000.
                ReturnValue = SapModel.PropLineSpring.SetLineSpringProp(lineSpring.Name, lineSpring.Translation1 / 1000d, lineSpring.Translation2 / 1000d, lineSpring.Translation3 / 1000d, lineSpring.Rotation1 / 1000d, 0, 0, 0, "", "");
            }

            // joints
            for (int n = 1; n <= StructuralModelAnalysisBridge.GetJointCount(); n++)
            {
                // Each joint is named by its index as text; frames, shells, loads and restraints
                // below refer to joints by these names.
                ReturnValue = SapModel.PointObj.AddCartesian(StructuralModelAnalysisBridge.GetX(n), StructuralModelAnalysisBridge.GetY(n), StructuralModelAnalysisBridge.GetZ(n), ref pointName, n.ToString(), "Global", false, 0);

                // Pattern indices here are 0-based, 0 to Loads.Number minus 1, and are converted
                // to an ETABS pattern name before use.
                for (int p = 0; p < Loads.Number; p++)
                {
                    jointLoads[0] = StructuralModelAnalysisBridge.GetPowerX(n, p) / 1000d;
                    jointLoads[1] = StructuralModelAnalysisBridge.GetPowerY(n, p) / 1000d;
                    jointLoads[2] = StructuralModelAnalysisBridge.GetPowerZ(n, p) / 1000d;
                    jointLoads[3] = StructuralModelAnalysisBridge.GetMomentXx(n, p) / 1000d;
                    jointLoads[4] = StructuralModelAnalysisBridge.GetMomentYy(n, p) / 1000d;
                    jointLoads[5] = StructuralModelAnalysisBridge.GetMomentZz(n, p) / 1000d;
                    // A force is sent only when at least one of its six components is non-zero,
                    // and only when the pattern resolves to a name.
                    if (jointLoads.Any(value => value != 0d))
                    {
                        patternName = GetEtabsLoadPatternName(p);
                        // Forces are applied in the Global system with replace false, so several
                        // patterns on one joint all remain.
                        if (!string.IsNullOrEmpty(patternName)) ReturnValue = SapModel.PointObj.SetLoadForce(n.ToString(), patternName, ref jointLoads, false, "Global", eItemType.Objects);
                    }

                    jointLoads[0] = StructuralModelAnalysisBridge.GetTranslationX(n, p) / 1000d;
                    jointLoads[1] = StructuralModelAnalysisBridge.GetTranslationY(n, p) / 1000d;
                    jointLoads[2] = StructuralModelAnalysisBridge.GetTranslationZ(n, p) / 1000d;
                    // Imposed translations are divided by 1000 but rotations are passed unchanged;
                    // displacements use the Local system.
                    jointLoads[3] = StructuralModelAnalysisBridge.GetRotationX(n, p);
                    jointLoads[4] = StructuralModelAnalysisBridge.GetRotationY(n, p);
                    jointLoads[5] = StructuralModelAnalysisBridge.GetRotationZ(n, p);
                    if (jointLoads.Any(value => value != 0d))
                    {
                        patternName = GetEtabsLoadPatternName(p);
                        if (!string.IsNullOrEmpty(patternName)) ReturnValue = SapModel.PointObj.SetLoadDispl(n.ToString(), patternName, ref jointLoads, false, "Local", eItemType.Objects);
                    }
                }

                // Any non-zero fix code restrains that degree of freedom.
                restraints[0] = StructuralModelAnalysisBridge.GetFixX(n) != 0;
                restraints[1] = StructuralModelAnalysisBridge.GetFixY(n) != 0;
                restraints[2] = StructuralModelAnalysisBridge.GetFixZ(n) != 0;
                restraints[3] = StructuralModelAnalysisBridge.GetFixRx(n) != 0;
                restraints[4] = StructuralModelAnalysisBridge.GetFixRy(n) != 0;
                restraints[5] = StructuralModelAnalysisBridge.GetFixRz(n) != 0;
                ReturnValue = SapModel.PointObj.SetRestraint(n.ToString(), ref restraints, eItemType.Objects);

                // Diaphragm index 0 means no diaphragm; otherwise the index selects the name from
                // Diaphragms.Name.
                if (StructuralModelAnalysisBridge.GetDiaphragmIndex(n) != 0)
                {
                    ReturnValue = SapModel.PointObj.SetDiaphragm(n.ToString(), eDiaphragmOption.DefinedDiaphragm, Diaphragms.Name[StructuralModelAnalysisBridge.GetDiaphragmIndex(n)]);
                }

                // Six mass components, each divided by 1000, are sent with replace true.
                for (int d = 0; d < 6; d++) jointMass[d] = StructuralModelAnalysisBridge.GetMassNode(n, d) / 1000d;
                ReturnValue = SapModel.PointObj.SetMass(n.ToString(), ref jointMass, eItemType.Objects, true, false);

                var springIndex = StructuralModelAnalysisBridge.GetSpringIndex(n);
                // The spring is assigned only when the joint has a non-zero spring index that
                // exists in the store.
                if (springIndex != 0 && SpringStoreAccess.TryGetPointSpring(springIndex, out var jointSpring))
                    ReturnValue = SapModel.PointObj.SetSpringAssignment(n.ToString(), jointSpring.Name, eItemType.Objects);
            }

            // frame sections
            var checkReinforcement = false;
            // The section properties must exist before their modifiers and rebar are set by label
            // below, and before frames are added with them.
            ExportEtabsFrameSectionProperties(SapModel);
            for (int n = 1; n <= Section.Number; n++)
            {
                var section = SectionStoreAccess.TryGetSection(n, out var storedSection) ? storedSection : null;
                // Eight modifiers in ETABS order: area, shear 2, shear 3, torsion, I2, I3, mass,
                // weight; a missing section sends zeros under an empty label.
                frameModifiers[0] = section != null ? section.Modifiers.Area : 0d;
                frameModifiers[1] = section != null ? section.Modifiers.Shear2 : 0d;
                frameModifiers[2] = section != null ? section.Modifiers.Shear3 : 0d;
                frameModifiers[3] = section != null ? section.Modifiers.Torsional : 0d;
                frameModifiers[4] = section != null ? section.Modifiers.I2 : 0d;
                frameModifiers[5] = section != null ? section.Modifiers.I3 : 0d;
                frameModifiers[6] = section != null ? section.Modifiers.Mass : 0d;
                frameModifiers[7] = section != null ? section.Modifiers.Weight : 0d;
                ReturnValue = SapModel.PropFrame.SetModifiers(section != null ? section.Label : string.Empty, ref frameModifiers);

                var designType = SectionStoreAccess.EnsureSection(n).DesignType;
                var rebarSection = SectionStoreAccess.TryGetSection(n, out var storedRebarSection) ? storedRebarSection : null;

                // DesignType 2 sends beam rebar; every other design type sends column rebar.
                if (designType == 2)
                {
                    // The two top and two bottom rebar areas are divided by 1e6, from mm2 to m2.
                    // The last argument is the J-end bottom area.
                    ReturnValue = SapModel.PropFrame.SetRebarBeam(
                        rebarSection != null ? rebarSection.Label : string.Empty,
                        MaterialName(rebarSection != null ? rebarSection.RebarMaterial1 : 0),
                        MaterialName(rebarSection != null ? rebarSection.RebarMaterial2 : 0),
                        (rebarSection != null ? rebarSection.CoverTop : 0d) / 1000d,
                        (rebarSection != null ? rebarSection.CoverBottom : 0d) / 1000d,
                        (rebarSection != null ? rebarSection.ReinTopI : 0d) / 1e6,
                        (rebarSection != null ? rebarSection.ReinTopJ : 0d) / 1e6,
                        (rebarSection != null ? rebarSection.ReinBottomI : 0d) / 1e6,
                        (rebarSection != null ? rebarSection.ReinBottomJ : 0d) / 1e6);
                }
                else
                {
                    // Reset for each section so a previous section's flag does not carry over.
                    checkReinforcement = false;
                    // A ReinforcementToBeChecked code of 2 makes the column rebar be checked
                    // rather than designed.
                    if (SectionStoreAccess.EnsureSection(n).ReinforcementToBeChecked == 2) checkReinforcement = true;

                    var columnSection = SectionStoreAccess.TryGetSection(n, out var storedColumnSection) ? storedColumnSection : null;
                    // Cover and tie spacing are divided by 1000, e.g. 40 becomes 0.04; bar sizes
                    // are passed as the text of their numbers.
                    ReturnValue = SapModel.PropFrame.SetRebarColumn(
                        columnSection != null ? columnSection.Label : string.Empty,
                        MaterialName(columnSection != null ? columnSection.RebarMaterial1 : 0),
                        MaterialName(columnSection != null ? columnSection.RebarMaterial2 : 0),
                        1,
                        columnSection != null ? columnSection.TiesReinforcement : 0,
                        (columnSection != null ? columnSection.ClearCover : 0d) / 1000d,
                        10,
                        columnSection != null ? columnSection.NumberOfLongitudinalBars3 : 0,
                        columnSection != null ? columnSection.NumberOfLongitudinalBars2 : 0,
                        (columnSection != null ? columnSection.LongitudinalBarSize : 0).ToString(),
                        (columnSection != null ? columnSection.ConfinementBarSize : 0).ToString(),
                        (columnSection != null ? columnSection.ConfinementBarSpacing : 0d) / 1000d,
                        columnSection != null ? columnSection.NumberConfinementBars2 : 0,
                        columnSection != null ? columnSection.NumberConfinementBars3 : 0,
                        checkReinforcement);
                }
            }

            // frames
            var insertionOffsetI = new double[3];
            var insertionOffsetJ = new double[3];
            // Frames are added after joints and sections, since they are placed by joint names and
            // assigned a section.
            for (int n = 1; n <= StructuralModelAnalysisBridge.GetFrameCount(); n++)
            {
                jointI = StructuralModelAnalysisBridge.GetFrameFirstJoint(n);
                jointJ = StructuralModelAnalysisBridge.GetFrameSecondJoint(n);
                // The helper returns the ETABS frame name through frameName; every call below for
                // this frame uses that name.
                ReturnValue = AddEtabsFrameWithSection(SapModel, n, jointI, jointJ, ref frameName);
                ReturnValue = SapModel.FrameObj.SetLocalAxes(frameName, StructuralModelAnalysisBridge.GetFrameRotateAngle(n), eItemType.Objects);

                // Frame modifiers use the same eight-value order as section modifiers and override
                // them for this frame.
                frameModifiers[0] = StructuralModelAnalysisBridge.GetFrameModifiersArea(n);
                frameModifiers[1] = StructuralModelAnalysisBridge.GetFrameModifiersShear2(n);
                frameModifiers[2] = StructuralModelAnalysisBridge.GetFrameModifiersShear3(n);
                frameModifiers[3] = StructuralModelAnalysisBridge.GetFrameModifiersTorsional(n);
                frameModifiers[4] = StructuralModelAnalysisBridge.GetFrameModifiersI2(n);
                frameModifiers[5] = StructuralModelAnalysisBridge.GetFrameModifiersI3(n);
                frameModifiers[6] = StructuralModelAnalysisBridge.GetFrameModifiersMass(n);
                frameModifiers[7] = StructuralModelAnalysisBridge.GetFrameModifiersWeight(n);
                ReturnValue = SapModel.FrameObj.SetModifiers(frameName, ref frameModifiers, eItemType.Objects);
                // End length offsets are cleared to zero for each frame.
                ReturnValue = SapModel.FrameObj.SetEndLengthOffset(frameName, false, 0d, 0d, 0d, eItemType.Objects);

                for (int d = 0; d <= 5; d++)
                {
                    switch (d)
                    {
                        case 0:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseAxialI(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(n);
                            break;
                        case 1:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseShear2I(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseShear2J(n);
                            break;
                        case 2:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseShear3I(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseShear3J(n);
                            break;
                        case 3:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(n);
                            break;
                        case 4:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(n);
                            break;
                        case 5:
                            startValue = StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(n);
                            endValue = StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(n);
                            break;
                    }

                    // An end counts as released for any value other than -1; e.g. 0 gives a
                    // release with zero fixity, 5000 a release with fixity 5.
                    releaseI[d] = startValue != -1d;
                    // A non-zero value is also stored as partial fixity, divided by 1000. Zero
                    // clears the value in the reused array.
                    startFixity[d] = startValue != 0d ? startValue / 1000d : 0d;

                    releaseJ[d] = endValue != -1d;
                    endFixity[d] = endValue != 0d ? endValue / 1000d : 0d;
                }

                ReturnValue = SapModel.FrameObj.SetReleases(frameName, ref releaseI, ref releaseJ, ref startFixity, ref endFixity, eItemType.Objects);

                // Distributed loads are 1-based per frame; values are divided by 1000 and
                // distances passed as stored.
                var distributedLoadCount = StructuralModelAnalysisBridge.GetFrameLoadDNumber(n);
                for (int k = 1; k <= distributedLoadCount; k++)
                {
                    direction = FrameLoadDirections.ToCsiApiDirection(StructuralModelAnalysisBridge.GetFrameLoadDDirection(n, k));
                    startValue = StructuralModelAnalysisBridge.GetFrameLoadDValue1(n, k) / 1000d;
                    endValue = StructuralModelAnalysisBridge.GetFrameLoadDValue2(n, k) / 1000d;
                    distance1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(n, k);
                    distance2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(n, k);
                    uniformValue = StructuralModelAnalysisBridge.GetFrameLoadDUniform(n, k) / 1000d;
                    // When the converted direction is 6, all three values are negated, e.g. 10
                    // becomes -10.
                    if (direction == 6)
                    {
                        startValue = -startValue;
                        endValue = -endValue;
                        uniformValue = -uniformValue;
                    }

                    patternName = GetEtabsLoadPatternName(StructuralModelAnalysisBridge.GetFrameLoadDPattern(n, k));
                    // A load whose pattern does not resolve to a name is skipped before anything
                    // is sent.
                    if (string.IsNullOrEmpty(patternName)) continue;

                    var distributedLoadType = StructuralModelAnalysisBridge.GetFrameLoadDType(n, k);
                    // Distances are relative (RelDist true) and replace is false, so every load on
                    // the frame accumulates.
                    ReturnValue = SapModel.FrameObj.SetLoadDistributed(frameName, patternName, distributedLoadType, direction, distance1, distance2, startValue, endValue, "Global", true, false, eItemType.Objects);
                    // A non-zero uniform part is added as a second load over the whole length,
                    // relative 0 to 1.
                    if (uniformValue != 0d)
                    {
                        ReturnValue = SapModel.FrameObj.SetLoadDistributed(frameName, patternName, distributedLoadType, direction, 0d, 1d, uniformValue, uniformValue, "Global", true, false, eItemType.Objects);
                    }
                }

                var pointLoadCount = StructuralModelAnalysisBridge.GetFrameLoadPNumber(n);
                for (int k = 1; k <= pointLoadCount; k++)
                {
                    direction = FrameLoadDirections.ToCsiApiDirection(StructuralModelAnalysisBridge.GetFrameLoadPDirection(n, k));
                    startValue = StructuralModelAnalysisBridge.GetFrameLoadPValue(n, k) / 1000d;
                    distance1 = StructuralModelAnalysisBridge.GetFrameLoadPDistance(n, k);
                    // Point loads follow the same rule: a converted direction of 6 negates the
                    // value.
                    if (direction == 6) startValue = -startValue;

                    patternName = GetEtabsLoadPatternName(StructuralModelAnalysisBridge.GetFrameLoadPPattern(n, k));
                    if (!string.IsNullOrEmpty(patternName))
                        ReturnValue = SapModel.FrameObj.SetLoadPoint(frameName, patternName, StructuralModelAnalysisBridge.GetFrameLoadPType(n, k), direction, distance1, startValue, "Global", true, false, eItemType.Objects);
                }

                var frameSpringIndex = StructuralModelAnalysisBridge.GetFrameSpring(n);
                // A line spring is assigned only for a non-zero index that exists in the store.
                if (frameSpringIndex != 0 && SpringStoreAccess.TryGetLineSpring(frameSpringIndex, out var frameSpring))
                    ReturnValue = SapModel.FrameObj.SetSpringAssignment(frameName, frameSpring.Name, eItemType.Objects);

                insertionOffsetI[0] = StructuralModelAnalysisBridge.GetFrameDeltaX1(n);
                insertionOffsetI[1] = StructuralModelAnalysisBridge.GetFrameDeltaY1(n);
                insertionOffsetI[2] = StructuralModelAnalysisBridge.GetFrameDeltaZ1(n);
                insertionOffsetJ[0] = StructuralModelAnalysisBridge.GetFrameDeltaX2(n);
                insertionOffsetJ[1] = StructuralModelAnalysisBridge.GetFrameDeltaY2(n);
                insertionOffsetJ[2] = StructuralModelAnalysisBridge.GetFrameDeltaZ2(n);
                ReturnValue = SapModel.FrameObj.SetInsertionPoint(frameName, 10, false, false, ref insertionOffsetI, ref insertionOffsetJ, "Global", eItemType.Objects);
            }

            // Runs after every frame exists, since it assigns sections to frames already in the
            // model.
            AssignEtabsFrameSectionsByJoints(SapModel);

            // slab, stair and footing properties
            tableKey = "Slab Property Definitions";
            gridLineArr = new[] { "Name", "Modeling Type", "Property Type", "Material", "Overall Depth", "Slab Thickness", "Rib Width at Top", "Rib Width at Bottom", "Rib Spacing 1", "Rib Spacing 2", "One Way Load Distribution?", "National Size Type", "National Auto Factor", "f11 Modifier", "f22 Modifier", "f12 Modifier", "m11 Modifier", "m22 Modifier", "m12 Modifier", "v13 Modifier", "v23 Modifier", "Mass Modifier", "Weight Modifier" };
            tableVersion = 0;
            offset = 0;
            // Slabs, stair sections and footings share one slab property table, written in that
            // order, with 23 fields per record.
            numberRecords = Slab.Number + StairSection.Number + Footing.Number;
            tableData = new string[23 * numberRecords];

            for (int n = 1; n <= Slab.Number; n++)
            {
                // Missing or null entries are skipped; the loop index still advances while offset
                // does not.
                if (!SlabStoreAccess.TryGetSlab(n, out var slab) || slab == null) continue;

                tableData[offset] = slab.Name.ToString();
                tableData[1 + offset] = ShellModelingType(slab.MType);
                // Property codes 1 to 4 give Slab, Drop, Ribbed and Waffle; overall depth and rib
                // widths are written only for ribbed and waffle.
                if (slab.ProType == 1) tableData[2 + offset] = "Slab";
                if (slab.ProType == 2) tableData[2 + offset] = "Drop";
                if (slab.ProType == 3) tableData[2 + offset] = "Ribbed";
                if (slab.ProType == 4) tableData[2 + offset] = "Waffle";
                tableData[3 + offset] = MaterialName(slab.MaterialIndex);
                tableData[4 + offset] = "";
                if (slab.ProType == 3 || slab.ProType == 4) tableData[4 + offset] = (slab.OverallDepth * 1d).ToString();
                tableData[5 + offset] = (slab.Thickness * 1d).ToString();
                tableData[6 + offset] = "";
                tableData[7 + offset] = "";
                if (slab.ProType == 3 || slab.ProType == 4)
                {
                    tableData[6 + offset] = (slab.StemWidthatTop * 1d).ToString();
                    tableData[7 + offset] = (slab.StemWidthatBottom * 1d).ToString();
                }

                tableData[8 + offset] = "";
                tableData[9 + offset] = "";
                // A ribbed slab has one spacing, put in column 8 or 9 by RibDirection 1 or 2; a
                // waffle slab fills both.
                if (slab.ProType == 3)
                {
                    if (slab.RibDirection == 1) tableData[8 + offset] = (slab.RibSpacing * 1d).ToString();
                    if (slab.RibDirection == 2) tableData[9 + offset] = (slab.RibSpacing * 1d).ToString();
                }

                if (slab.ProType == 4)
                {
                    tableData[8 + offset] = (slab.RibSpacing1 * 1d).ToString();
                    tableData[9 + offset] = (slab.RibSpacing2 * 1d).ToString();
                }

                tableData[10 + offset] = "";
                // The one-way flag is written only for modeling type 3, a membrane.
                if (slab.MType == 3)
                {
                    if (slab.OneWay == 0) tableData[10 + offset] = "No";
                    if (slab.OneWay == 1) tableData[10 + offset] = "Yes";
                }

                tableData[11 + offset] = "Auto";
                // Columns 12 to 22 hold the national factor and the ten stiffness, mass and weight
                // modifiers, all set to 1.
                for (int c = 12; c <= 22; c++) tableData[c + offset] = "1";
                offset += 23;
            }

            // Each stair section is written as a membrane slab with one-way distribution, named by
            // its LABEL.
            for (int n = 1; n <= StairSection.Number; n++)
            {
                if (!StairSectionStoreAccess.TryGet(n, out var stairSection) || stairSection == null) continue;

                tableData[offset] = stairSection.LABEL.ToString();
                tableData[1 + offset] = "Membrane";
                tableData[2 + offset] = "Slab";
                tableData[3 + offset] = MaterialName(stairSection.Material);
                tableData[4 + offset] = "";
                tableData[5 + offset] = (stairSection.D * 1d).ToString();
                for (int c = 6; c <= 9; c++) tableData[c + offset] = "";
                tableData[10 + offset] = "Yes";
                tableData[11 + offset] = "Auto";
                for (int c = 12; c <= 22; c++) tableData[c + offset] = "1";
                offset += 23;
            }

            // Footings are written as thin-shell slabs with one-way distribution "Yes".
            for (int n = 1; n <= Footing.Number; n++)
            {
                if (!FootingStoreAccess.TryGetFooting(n, out var footing) || footing == null) continue;

                tableData[offset] = footing.Name.ToString();
                tableData[1 + offset] = "Shell-Thin";
                tableData[2 + offset] = "Slab";
                tableData[3 + offset] = MaterialName(footing.MaterialIndex);
                tableData[4 + offset] = "";
                tableData[5 + offset] = (footing.Thickness * 1d).ToString();
                for (int c = 6; c <= 9; c++) tableData[c + offset] = "";
                tableData[10 + offset] = "Yes";
                tableData[11 + offset] = "Auto";
                for (int c = 12; c <= 22; c++) tableData[c + offset] = "1";
                offset += 23;
            }

            ApplyTableEdits();

            // wall properties
            tableKey = "Wall Property Definitions - Specified";
            gridLineArr = new[] { "Name", "Modeling Type", "Material", "Wall Thickness", "Include Auto Rigid Zone?", "National Size Type", "National Auto Factor", "f11 Modifier", "f22 Modifier", "f12 Modifier", "m11 Modifier", "m22 Modifier", "m12 Modifier", "v13 Modifier", "v23 Modifier", "Mass Modifier", "Weight Modifier" };
            tableVersion = 0;
            offset = 0;
            // Walls get their own 17-field table; the auto rigid zone is always "No" and all
            // modifiers 1.
            numberRecords = Wall.Number;
            tableData = new string[17 * numberRecords];
            for (int n = 1; n <= Wall.Number; n++)
            {
                if (!WallStoreAccess.TryGetWall(n, out var wall) || wall == null) continue;

                tableData[offset] = wall.Name.ToString();
                tableData[1 + offset] = ShellModelingType(wall.MType);
                tableData[2 + offset] = MaterialName(wall.MaterialIndex);
                tableData[3 + offset] = (wall.Thickness * 1d).ToString();
                tableData[4 + offset] = "No";
                tableData[5 + offset] = "Auto";
                for (int c = 6; c <= 16; c++) tableData[c + offset] = "1";
                offset += 17;
            }

            ApplyTableEdits();

            // shells
            var areaName = "";
            string[] areaPoints;
            // Each shell is added under its index as its name, with corners given by the joint
            // names assigned above.
            for (int n = 1; n <= StructuralModelAnalysisBridge.GetShellCount(); n++)
            {
                areaName = n.ToString();
                // The corner array is sized to the shell's point count, and points 1..N are copied
                // into slots 0..N-1.
                areaPoints = new string[StructuralModelAnalysisBridge.GetShellPointNumbers(n)];
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellPointNumbers(n); k++)
                {
                    areaPoints[k - 1] = StructuralModelAnalysisBridge.GetShellJointNo(n, k).ToString();
                }

                // Shell types 1, 2 and 4 take their property from slabs, walls and footings; a
                // shell of any other type is not added.
                if (StructuralModelAnalysisBridge.GetShellType(n) == 1)
                {
                    var slabName = string.Empty;
                    if (SlabStoreAccess.TryGetSlab(StructuralModelAnalysisBridge.GetShellSection(n), out var shellSlab) && shellSlab != null) slabName = shellSlab.Name;
                    ReturnValue = SapModel.AreaObj.AddByPoint(StructuralModelAnalysisBridge.GetShellPointNumbers(n), ref areaPoints, ref areaName, slabName, "");
                }

                if (StructuralModelAnalysisBridge.GetShellType(n) == 2)
                {
                    var wallName = string.Empty;
                    if (WallStoreAccess.TryGetWall(StructuralModelAnalysisBridge.GetShellSection(n), out var shellWall) && shellWall != null) wallName = shellWall.Name;
                    ReturnValue = SapModel.AreaObj.AddByPoint(StructuralModelAnalysisBridge.GetShellPointNumbers(n), ref areaPoints, ref areaName, wallName, "");
                }

                if (StructuralModelAnalysisBridge.GetShellType(n) == 4)
                {
                    var footingName = string.Empty;
                    if (FootingStoreAccess.TryGetFooting(StructuralModelAnalysisBridge.GetShellSection(n), out var shellFooting) && shellFooting != null) footingName = shellFooting.Name;
                    ReturnValue = SapModel.AreaObj.AddByPoint(StructuralModelAnalysisBridge.GetShellPointNumbers(n), ref areaPoints, ref areaName, footingName, "");
                }
            }

            // stairs
            areaPoints = new string[4];
            var stairX = new double[4];
            var stairY = new double[4];
            var stairZ = new double[4];
            // Stair panels are numbered on from the shell count, so their names follow the last
            // shell's.
            var areaCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int n = 1; n <= Stair.Number; n++)
            {
                var stairElement = ((MainForm)Frm).StairElement[n];
                // A stair element with N points yields N - 1 four-corner panels; e.g. 10 shells
                // and a 4-point stair give panels 11, 12 and 13.
                for (int k = 1; k < stairElement.PointNumbers; k++)
                {
                    areaCount++;
                    areaName = areaCount.ToString();
                    // Corner c of panel k comes from the stored coordinates at [k, c], for c from
                    // 1 to 4.
                    for (int c = 1; c <= 4; c++)
                    {
                        stairX[c - 1] = stairElement.PointX3dsubR[k, c];
                        stairY[c - 1] = stairElement.PointY3dsubR[k, c];
                        stairZ[c - 1] = stairElement.PointZ3dsubR[k, c];
                    }

                    var stairSectionName = StairSectionStoreAccess.TryGet(stairElement.Section, out var stairAreaSection) && stairAreaSection != null ? stairAreaSection.LABEL : string.Empty;
                    // Panels are added by coordinates rather than by joints, with the stair
                    // section's label or an empty name.
                    ReturnValue = SapModel.AreaObj.AddByCoord(4, ref stairX, ref stairY, ref stairZ, ref areaName, stairSectionName, "", "Global");
                }
            }

            // area local axes
            tableKey = "Area Assignments - Local Axes";
            gridLineArr = new[] { "UniqueName", "Angle" };
            tableVersion = 0;
            offset = 0;
            // The record count already includes the stair panels, since areaCount was advanced in
            // the loop above.
            numberRecords = areaCount;
            tableData = new string[2 * numberRecords];
            // Shell rows come first, in index order, with their rotation angles.
            for (int n = 1; n <= StructuralModelAnalysisBridge.GetShellCount(); n++)
            {
                tableData[offset] = n.ToString();
                tableData[1 + offset] = StructuralModelAnalysisBridge.GetShellRotateAngle(n).ToString();
                offset += 2;
            }

            // areaCount is reset so the panel names here repeat the numbering used when the panels
            // were added.
            areaCount = StructuralModelAnalysisBridge.GetShellCount();
            var stairAngle = 0d;
            var stairStartX = 0d;
            var stairStartY = 0d;
            var stairStartZ = 0d;
            var stairEndX = 0d;
            var stairEndY = 0d;
            var stairEndZ = 0d;
            for (int n = 1; n <= Stair.Number; n++)
            {
                var stairElement = ((MainForm)Frm).StairElement[n];
                for (int k = 1; k < stairElement.PointNumbers; k++)
                {
                    // The plan direction uses points 1 and 2 for every panel; only the Z values
                    // change with k.
                    stairStartX = stairElement.PointXR[1];
                    stairStartY = stairElement.PointYR[1];
                    stairStartZ = stairElement.PointZR[k];
                    stairEndX = stairElement.PointXR[2];
                    stairEndY = stairElement.PointYR[2];
                    stairEndZ = stairElement.PointZR[k + 1];
                    // A flat panel gets its plan angle in degrees rounded to 2 places, e.g. from
                    // (0,0) to (3,3) gives 45; a sloped one gets 90.
                    if (stairStartZ == stairEndZ)
                    {
                        stairAngle = Math.Round(Math.Atan2(stairEndY - stairStartY, stairEndX - stairStartX) * 180d / Math.PI, 2);
                    }
                    else
                    {
                        stairAngle = 90d;
                    }

                    areaCount++;
                    tableData[offset] = areaCount.ToString();
                    tableData[1 + offset] = stairAngle.ToString();
                    offset += 2;
                }
            }

            // Applies the local axes table after every area exists, since the rows refer to areas
            // by name.
            ApplyTableEdits();

            // Redraws the ETABS view; its status code is the one the closing message checks.
            ReturnValue = SapModel.View.RefreshView(0, false);

            // Both COM references are dropped before the message is shown.
            SapModel = null;
            EtabsObject = null;

            // 0 is the API's success code; any other value reports failure.
            if (ReturnValue == 0) MessageBox.Show("API script completed successfully."); else MessageBox.Show("API script FAILED to complete.");
        }
    }
}
