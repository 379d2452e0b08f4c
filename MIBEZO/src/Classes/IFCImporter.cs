/*
 * Imports a building model file into the program's numbered stores and redraws the views. Import
 * checks the path, settles unsaved work, parses the file with IFCParser and hands the parsed data
 * to StructuralModelBuilder. It then clears the current project and lets converToAMS write
 * materials, sections, frames, shells, slab and wall sets and storeys into the slots by number.
 * CalcSections fills section properties the file left at zero, and CleanAllJoints then
 * FixClosePoints tidy joint coordinates before local axes and surfaces are built. All of this
 * works through shared globals and store singletons, so the call order matters; Scan alone touches
 * none of it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Turns a parsed building model file into the program's numbered stores: materials, frame
    /// sections, frames, shells, slab and wall properties, and storeys. An instance holds the
    /// parsed data and the built model from its last Import call. The mainForm and language
    /// arguments must not be null.
    /// </summary>
    public class IFCImporter
    {
        /// <summary>
        /// Used to clear the old project, save unsaved work, reset the undo and tool controls,
        /// write temp files and recentre the views. The constructor guarantees it is never null.
        /// </summary>
        private readonly MainForm _mainForm;
        /// <summary>
        /// Supplies the localized text for validation errors, the save prompt, the save failure and
        /// the error box title. The constructor guarantees it is never null.
        /// </summary>
        private readonly LanguageSettings _language;
        /// <summary>
        /// Passed unchanged to both the parser and the model builder, so both see the same settings
        /// for one import.
        /// </summary>
        private readonly ImportOptions _options;
        /// <summary>
        /// Parsed data from the most recent Import that got past parsing. It stays on the instance
        /// after Import returns.
        /// </summary>
        private IFCDataModel _ifcData;
        /// <summary>
        /// The built model that converToAMS reads and UpdateUI checks. converToAMS rewrites frame
        /// SectionIndex values inside it, so one model object must not be converted twice.
        /// </summary>
        private StructuralModel _structuralModel;
        private System.Windows.Forms.Form F=MainForm.TryGetMainForm();

        /// <summary>
        /// A null form or language throws ArgumentNullException here rather than failing midway
        /// through an import. Null options fall back to a fresh ImportOptions, so callers may leave
        /// the argument out.
        /// </summary>
        public IFCImporter(MainForm mainForm, LanguageSettings language, ImportOptions options = null)
        {
            _mainForm = mainForm ?? throw new ArgumentNullException(nameof(mainForm));
            _language = language ?? throw new ArgumentNullException(nameof(language));
            _options = options ?? new ImportOptions();
        }

        /// <summary>
        /// Steps run in a fixed order: validate the path, settle unsaved changes, reset the UI
        /// state, parse, build, clear the current project, convert into the stores, sync the store,
        /// then redraw. Any step that fails stops the rest. File read errors and other errors each
        /// show a message box and return Failure. Cancelling the save prompt returns Cancelled
        /// before the current model is touched.
        /// </summary>
        public ImportResult Import(string filePath)
        {
            // The joint merge tolerance is reset on every import. converToAMS reads it for joint
            // matching, shell closing, wall detection and FixClosePoints. A value left over from
            // an earlier session therefore never changes how this file is merged.
            glob.amstolerance = 0.01;
            // An exception from any later step leaves in place whatever the earlier steps already
            // changed. For example, a failure inside converToAMS comes after ClearModel, so the
            // old project is already gone when the error box appears.
            try
            {
                string validationMessage;
                // Validation runs before any UI or project state is touched. A bad path therefore
                // changes nothing apart from the tolerance reset above.
                if (!ValidateInput(filePath, out validationMessage))
                {
                    ShowErrorMessage(validationMessage);
                    return ImportResult.Failure(validationMessage);
                }

                // This must come before InitializeStructuralModel and converToAMS. Both change
                // global state, and converToAMS empties the model store, so unsaved work has to be
                // saved or dropped first.
                if (!HandleCurrentFileChanges())
                {
                    return ImportResult.Cancelled();
                }

                // Runs before parsing, so the tool and undo state is reset even if parsing then
                // fails.
                InitializeStructuralModel();

                // A file the parser cannot read raises IFCParseException, which the first catch
                // below handles with its own message.
                _ifcData = ParseIFCFile(filePath);
                // The builder works only on the parsed data and the options. Nothing in the
                // program's stores changes until ClearModel below.
                _structuralModel = BuildStructuralModel(_ifcData);
                
                // The file replaces the project, so the old project's analysis, groups and side
                // stores go as in File > New.
                _mainForm.ClearModel();
                // Reads _structuralModel, so it must follow the build. It also resets the model
                // store again before writing.
                converToAMS();

                // Runs only after converToAMS has filled the legacy numbered slots, so the store
                // picks up the imported frames, shells and storeys.
                MIBEZO.Core.Model.StructuralModelCoordinator.ImportLegacyIntoStore();
                // Redraws from the stores that were just filled and recentres the windows that are
                // open.
                UpdateUI();

                return ImportResult.Success();
            }
            catch (IFCParseException ex)
            {
                // This catch must stay above the general one. C# rejects a catch for a derived
                // exception placed after a catch of its base type.
                ShowErrorMessage($"خطأ في قراءة ملف IFC: {ex.Message}");
                return ImportResult.Failure(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception ends here, including ones from ClearModel or converToAMS.
                // The stores may already be partly filled at that point.
                ShowErrorMessage($"خطأ غير متوقع: {ex.Message}");
                return ImportResult.Failure(ex.Message);
            }
        }


        private void converToAMS0()
        {
            double L_unit = glob.L_unit;
            double Point_Unit = glob.Point_Unit;
            double currentTolerance = glob.amstolerance;

            MIBEZO.Core.Model.StructuralModelStore.Instance.Reset(); Joint.Number = 0;
            int i = 0;
            double m_x = 0, m_y = 0, m_z = 0, m_x1st = 0, m_y1st = 0, m_z1st = 0;
            int number = 0, number1 = 0, number2 = 0;
            double m_x1 = 0, m_y1 = 0, m_z1 = 0, m_x1st1 = 0, m_y1st1 = 0, m_z1st1 = 0;
            int tmp = 0, nameMatched = 0, nextnumber = 0;
            i = 0;
            foreach (StructuralMaterial mat in _structuralModel.Materials)
            {
                nameMatched = 0;
                for (int k = 1; k <= Material.Number; k++)
                {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == mat.Name)
                    {
                        nextnumber = k;
                        nameMatched = 1; break;
                    }
                }
                if (nameMatched == 0)
                {
                    tmp = tmp + 1;
                    nextnumber = tmp + Material.Number;
                }
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Name = mat.Name;
                if (mat.CompressiveStrength != 0)
                {
                    MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Concrete;

                    {
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).fc = mat.CompressiveStrength;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).IsLightweightConcrete = false;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MinYeildFy = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc1) ? cvConc1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc1c) ? cvConc1c : null).MinYeildFy : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).UltimateStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc2) ? cvConc2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc2c) ? cvConc2c : null).UltimateStress : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveYieldStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc3) ? cvConc3 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc3c) ? cvConc3c : null).EffectiveYieldStress : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveUltimateStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc4) ? cvConc4 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc4c) ? cvConc4c : null).EffectiveUltimateStress : 0;
                    }
                }
                else
                {
                    MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Steel;

                    {
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).fc = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel1) ? cvSteel1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel1c) ? cvSteel1c : null).fc : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).IsLightweightConcrete = Convert.ToInt32((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel2) ? cvSteel2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel2c) ? cvSteel2c : null).LweightCon : 0) != 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Steel;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MinYeildFy = mat.YieldStress;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).UltimateStress = mat.UltimateStress;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveYieldStress = mat.YieldStress * 1.1;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveUltimateStress = mat.UltimateStress * 1.1;

                    }
                }

                double L_Unit = 1E+10;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).WperV = mat.MassDensity * 0.981 * L_Unit;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MassPerVolume = mat.MassDensity * 100 * L_Unit;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Elastisity = mat.YoungModulus;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).PoissonRatio = mat.PoissonRatio;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).ThermalExpansion = mat.ThermalExpansionCoefficient;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).ShearModulus = mat.ShearModulus;

                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Summetry = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv1) ? cv1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv1c) ? cv1c : null).Summetry : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtHardining = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv2) ? cv2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv2c) ? cv2c : null).StrainAtHardining : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtMaximumStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv3) ? cv3 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv3c) ? cv3c : null).StrainAtMaximumStress : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtRapture = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv4) ? cv4 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv4c) ? cv4c : null).StrainAtRapture : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).FinalSlope = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv5) ? cv5 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv5c) ? cv5c : null).FinalSlope : 0;

                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtFC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv6) ? cv6 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv6c) ? cv6c : null).StrainAtFC : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainUltimateC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv7) ? cv7 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv7c) ? cv7c : null).StrainUltimateC : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).FinalSlopeC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv8) ? cv8 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv8c) ? cv8c : null).FinalSlopeC : 0;
            }
            Material.Number = Material.Number + tmp;
            int st_num = 0;
            string SectionType = "";
            foreach (StructuralSection thesection in _structuralModel.Sections)
            {
                bool asUse = _structuralModel.FrameElements.Any(f => f.SectionIndex == thesection.Index);
                if (asUse)
                {
                    st_num = st_num + 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).IsLoaded = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Description = "IFCFILE";
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).LengthUnits = "IFCFILE";
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Model = "IFCFILE";
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).EdiStd = "IFCFILE";
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).rotationAngle = thesection.rotationAngle;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).PointCount = thesection.Points.Count;
                    int counter = 0;
                    foreach (IFCPoint pt in thesection.Points)
                    {
                        counter = counter + 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Px[counter] = pt.X;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Py[counter] = pt.Y;
                    }

                    SectionType = thesection.Type.ToString();
                    if (!string.IsNullOrEmpty(thesection.Designation))
                        SectionType = thesection.Designation;

                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = SectionType;
                    if (SectionType == "II") MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "I";
                    if (SectionType == "L1") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                    if (SectionType == "L2") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                    if (SectionType == "L3") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 1; }
                    if (SectionType == "L4") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 1; }
                    if (SectionType == "T1") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "T"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                    if (SectionType == "T2") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "T"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Label = thesection.Name;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).D = Math.Round((thesection.Depth / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).B = Math.Round((thesection.Width / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).X = Math.Round((thesection.Width / L_unit / 2), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TF = Math.Round((thesection.FlangeThickness / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TFB = Math.Round((thesection.FlangeThicknessB / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BF = Math.Round((thesection.FlangeWidth / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = Math.Round((thesection.FlangeWidthB / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TW = Math.Round((thesection.WebThickness / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = Math.Round((thesection.WebThicknessB / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).HT = Math.Round((thesection.Depth / L_unit), 3);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Y = Math.Round((thesection.Depth / L_unit / 2), 3);
                    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "R")
                    {
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BF = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s1) ? s1 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s1c) ? s1c : null).B : 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s2) ? s2 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s2c) ? s2c : null).B : 0;
                    }
                    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "T")
                    {
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s3) ? s3 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s3c) ? s3c : null).BF : 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s4) ? s4 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s4c) ? s4c : null).TF : 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s5) ? s5 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s5c) ? s5c : null).TW : 0;
                    }
                    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "L")
                    {
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s6) ? s6 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s6c) ? s6c : null).TW : 0;
                    }
                    int tmpmat = 1;
                    for (int k = 1; k <= Material.Number; k++)
                    {
                        if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == thesection.MaterialName) { tmpmat = k; break; }
                    }
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Material = tmpmat;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).A = thesection.Area / (L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).J = thesection.TorsionalConstant / (L_unit * L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).I33 = thesection.MomentOfInertia33 / (L_unit * L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).I22 = thesection.MomentOfInertia22 / (L_unit * L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).AS2 = thesection.ShearArea2 / (L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).AS3 = thesection.ShearArea3 / (L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S33POS = thesection.SectionModulus33Pos / (L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S33NEG = thesection.SectionModulus33Neg / (L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S22POS = thesection.SectionModulus22Pos / (L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S22NEG = thesection.SectionModulus22Neg / (L_unit * L_unit * L_unit);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Z33 = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Z22 = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R33 = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R22 = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R33 = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).OD = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TDES = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Area = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Shear2 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Shear3 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Torsional = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.I2 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.I3 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Mass = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Weight = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).DesignType = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).RebarMaterial1 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).RebarMaterial2 = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CoverTop = 30;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CoverBottom = 30;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinTopI = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinTopJ = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinBottomI = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinBottomJ = 0;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinforcementToBeChecked = 2;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinforcementConfiguration = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TiesReinforcement = 1;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ClearCover = 40;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberOfLongitudinalBars2 = 3;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberOfLongitudinalBars3 = 3;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).LongitudinalBarSize = 20;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CornerBarSize = 20;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ConfinementBarSize = 10;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ConfinementBarSpacing = 150;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberConfinementBars2 = 3;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberConfinementBars3 = 3;
                }
            }
            if (st_num == 0) st_num = 1;
            Section.Number = st_num;
            CalcSections();
            MIBEZO.Core.Model.StructuralModelCoordinator.EnsureLegacyFrameSlots(_structuralModel.FrameElements.Count);
            double sectionangle = 0;
            i = 0;
            foreach (StructuralFrameElement Fr in _structuralModel.FrameElements)
            {
                i++;
                var startJoint = _structuralModel.Joints.FirstOrDefault(j => j.Index == Fr.StartJointIndex);
                var endJoint = _structuralModel.Joints.FirstOrDefault(j => j.Index == Fr.EndJointIndex);

                if (startJoint == null || endJoint == null)
                {
                    continue;
                }
                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(startJoint.X / L_unit, startJoint.Y / L_unit, startJoint.Z / L_unit, out number1, out _, out m_x1st, out m_y1st, out m_z1st, null, currentTolerance))
                {
                    continue;
                }

                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(endJoint.X / L_unit, endJoint.Y / L_unit, endJoint.Z / L_unit, out number2, out _, out m_x1st1, out m_y1st1, out m_z1st1, null, currentTolerance))
                {
                    continue;
                }

                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(i, number1); MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(number1, i);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(i, number2); MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(number2, i);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLength(i, Fr.Length / L_unit);
                int ty = MIBEZO.Core.Model.StructuralModelAnalysisBridge.InferFrameTypeFromJoints(i, currentTolerance);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameType(i, ty);
                int sec;
                sec = 1;
                if (Fr.SectionIndex != 0) sec = Fr.SectionIndex;
                sectionangle = Fr.RotationAngle;
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyImportedFrameSectionAndDefaults(i, sec, sectionangle - (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sec, out var baseSection) && baseSection != null ? baseSection.rotationAngle : 0));
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyFrameStationsDefaultsForType(i, ty);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(i);
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellCount(_structuralModel.ShellElements.Count);
            i = 0;
            int shelltype = 0;
            int slabs = 0;
            int walls = 0;
            double slabthick = 0;
            foreach (StructuralShellElement Sh in _structuralModel.ShellElements)
            {
                i++;
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellPointNumbers(i, Sh.JointIndices.Count - 1);
                shelltype = 1;
                for (int jj = 1; jj <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i); jj++)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelectedLine(i, jj, 0);
                    var startJoint = _structuralModel.Joints.FirstOrDefault(x => x.Index == Sh.JointIndices[jj - 1]);
                    m_x = startJoint.X / L_unit;
                    m_y = startJoint.Y / L_unit;
                    m_z = startJoint.Z / L_unit;
                    if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(m_x, m_y, m_z, out number, out _, out m_x1st, out m_y1st, out m_z1st, null, currentTolerance))
                    {
                        continue;
                    }

                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellJointNo(i, jj, number);
                    if (jj > 1 && Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(number) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, jj - 1))) > currentTolerance)
                        shelltype = 2;
                    MIBEZO.Core.Model.StructuralModelMutationService.RegisterShellConnection(number, i);
                }
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellType(i, shelltype); int tmpmat = 1;
                slabthick = Sh.Thickness / 1000;
                for (int k = 1; k <= Material.Number; k++)
                {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == Sh.MaterialName) { tmpmat = k; break; }
                }
                if (shelltype == 1)
                {
                    bool found = false;
                    for (int dd = 1; dd <= slabs; dd++)
                    {
                        if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(dd, out var sBase) && sBase != null)
                        {
                            if (sBase.MaterialIndex == tmpmat && sBase.Thickness == slabthick)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, dd);
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        slabs = slabs + 1;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, slabs);
                        Slab.Number = slabs;
                        StructuralSlab s = MIBEZO.Core.Model.SlabStoreAccess.EnsureSlab(slabs);
                        s.Name = "Slab" + slabs.ToString();
                        s.MaterialIndex = tmpmat;
                        s.Thickness = slabthick;
                        s.SlabThickness = slabthick;
                        s.MType = 0;
                        s.OneWay = 0;
                        s.ProType = 0;
                        s.OverallDepth = 0;
                        s.StemWidthatTop = 0;
                        s.StemWidthatBottom = 0;
                        s.RibSpacing = 0;
                        s.RibDirection = 0;
                        s.RibSpacing1 = 0;
                        s.RibSpacing2 = 0;
                    }
                }
                if (shelltype == 2)
                {
                    bool found = false;
                    for (int dd = 1; dd <= walls; dd++)
                    {
                        if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(dd, out var wBase) && wBase != null)
                        {
                            if (wBase.MaterialIndex == tmpmat && wBase.Thickness == slabthick)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, dd);
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        walls = walls + 1;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, walls);
                        Wall.Number = walls;
                        StructuralWall w = MIBEZO.Core.Model.WallStoreAccess.EnsureWall(walls);
                        w.Name = "Wall" + walls.ToString();
                        w.MaterialIndex = tmpmat;
                        w.Thickness = slabthick;
                        w.MType = 0;
                        w.ProType = 0;
                    }
                }
                MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(i);
            }
            CleanAllJoints();
            FixClosePoints(currentTolerance);
            i = 1;
            for (; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++) AmsDraw.CalculateFrameLocalAxis(i, 0);
            i = 1;
            for (; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++) AmsDraw.CalculatePropertiesShell(i);
            AmsDraw.MakeAllSurfaceFrames();
            AmsDraw.MakeAllSurfaceShells();
            Myglobals.SelectedStory = 1;
            Myglobals.StoryNumbers = _structuralModel.Stories.Count - 1;
            i = 0;
            foreach (StructuralStory st in _structuralModel.Stories)
            {
                StructuralStory story = MIBEZO.Core.Model.StoryStoreAccess.EnsureStoryByLegacyIndex(i);
                story.Elevation = st.Elevation / L_unit;
                story.Height = st.Height / L_unit;
                story.Name = st.Name;
                if (i == 0) story.IsBase = true;
                i++;
            }

            MIBEZO.Core.Model.StoryStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Fills the numbered stores from _structuralModel. The model store and joint counter are
        /// cleared first, so the import replaces the current model and is not merged into it.
        /// Materials are the only exception: existing ones are matched by name. The order matters.
        /// Sections must exist before frames refer to them. Joints are cleaned and snapped before
        /// local axes and surfaces are built from their coordinates. Storeys come last.
        /// </summary>
        private void converToAMS()
        {
            // File lengths are divided by glob.L_unit throughout. For example, with L_unit 1000 a
            // joint at X 6000 lands at 6.
            double L_unit = glob.L_unit;
            double Point_Unit = glob.Point_Unit;
            double currentTolerance = glob.amstolerance;

            // After this reset, the tolerance matching below compares only against joints created
            // during this call.
            MIBEZO.Core.Model.StructuralModelStore.Instance.Reset(); Joint.Number = 0;
            int i = 0;
            double m_x = 0, m_y = 0, m_z = 0, m_x1st = 0, m_y1st = 0, m_z1st = 0;
            int number = 0, number1 = 0, number2 = 0;
            double m_x1 = 0, m_y1 = 0, m_z1 = 0, m_x1st1 = 0, m_y1st1 = 0, m_z1st1 = 0;
            int tmp = 0, nextnumber = 0;
            int maincount = 0;
            i = 0;
            // Materials are matched by exact name against slots 1..Material.Number as they were
            // before this loop. Material.Number is raised only after the loop, so two file
            // materials with the same name both take new slots. For example, with 2 existing
            // materials and 3 new names, the new ones go to slots 3, 4 and 5, and Material.Number
            // ends at 5.
            foreach (StructuralMaterial mat in _structuralModel.Materials)
            {
                // Set to 1 when the current file material's name already exists in the store. It
                // is reset for each material.
                maincount = 0;
                // Linear search by exact name. When several slots share a name, the first one
                // wins.
                for (int k = 1; k <= Material.Number; k++)
                {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == mat.Name)
                    {
                        nextnumber = k;
                        maincount = 1;
                        break;
                    }
                }
                if (maincount == 0)
                {
                    tmp = tmp + 1;
                    nextnumber = tmp + Material.Number;
                }
                // On a name match, every property written below overwrites the existing material
                // in that slot. Only the slot number is kept.
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Name = mat.Name;
                // A nonzero compressive strength is the only test for concrete. Every other
                // material, including one with all-zero strengths, is stored as steel.
                if (mat.CompressiveStrength != 0)
                {
                    MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Concrete;

                    {
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).fc = mat.CompressiveStrength;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).IsLightweightConcrete = false;
                        // Properties the file does not carry are copied from material slot 1 when
                        // it exists, or set to 0 otherwise.
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MinYeildFy = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc1) ? cvConc1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc1c) ? cvConc1c : null).MinYeildFy : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).UltimateStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc2) ? cvConc2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc2c) ? cvConc2c : null).UltimateStress : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveYieldStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc3) ? cvConc3 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc3c) ? cvConc3c : null).EffectiveYieldStress : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveUltimateStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc4) ? cvConc4 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cvConc4c) ? cvConc4c : null).EffectiveUltimateStress : 0;
                    }
                }
                else
                {
                    MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Steel;

                    {
                        // For steel, fc and the lightweight flag are copied from material slot 2
                        // when it exists, or set to 0/false otherwise.
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).fc = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel1) ? cvSteel1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel1c) ? cvSteel1c : null).fc : 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).IsLightweightConcrete = Convert.ToInt32((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel2) ? cvSteel2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cvSteel2c) ? cvSteel2c : null).LweightCon : 0) != 0;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Kind = MaterialKind.Steel;
                        // Steel takes its nominal stresses straight from the file. The concrete
                        // branch above copies them from slot 1 instead.
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MinYeildFy = mat.YieldStress;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).UltimateStress = mat.UltimateStress;
                        // Effective stresses are 1.1 times the nominal ones. For example, a yield
                        // of 250 gives 275 and an ultimate of 400 gives 440.
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveYieldStress = mat.YieldStress * 1.1;
                        MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).EffectiveUltimateStress = mat.UltimateStress * 1.1;

                    }
                }


                // This local scale is separate from glob.L_unit and is used only for the two mass
                // values below. For example, a MassDensity of 2.5e-9 gives WperV 2.5e-9 × 0.981 ×
                // 1e10 = 24.525 and MassPerVolume 2.5e-9 × 100 × 1e10 = 2500.
                double L_Unit = 1E+10;
                
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).WperV = mat.MassDensity * 0.981 * L_Unit;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).MassPerVolume = mat.MassDensity * 100 * L_Unit;
                // These four values are copied as given, with no unit scaling, unlike the lengths
                // and the two mass values.
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Elastisity = mat.YoungModulus;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).PoissonRatio = mat.PoissonRatio;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).ThermalExpansion = mat.ThermalExpansionCoefficient;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).ShearModulus = mat.ShearModulus;

                // The stress-strain curve parameters come from material slot 1 (steel curve) and
                // slot 2 (concrete curve) whatever kind this material is. They fall back to 0 when
                // the slot does not exist.
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).Summetry = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv1) ? cv1 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv1c) ? cv1c : null).Summetry : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtHardining = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv2) ? cv2 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv2c) ? cv2c : null).StrainAtHardining : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtMaximumStress = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv3) ? cv3 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv3c) ? cv3c : null).StrainAtMaximumStress : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtRapture = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv4) ? cv4 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv4c) ? cv4c : null).StrainAtRapture : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).FinalSlope = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv5) ? cv5 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(1, out var cv5c) ? cv5c : null).FinalSlope : 0;

                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainAtFC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv6) ? cv6 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv6c) ? cv6c : null).StrainAtFC : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).StrainUltimateC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv7) ? cv7 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv7c) ? cv7c : null).StrainUltimateC : 0;
                MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(nextnumber).FinalSlopeC = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv8) ? cv8 : null) != null ? (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(2, out var cv8c) ? cv8c : null).FinalSlopeC : 0;


            }
            Material.Number = Material.Number + tmp;
            int st_num = 0;
            string SectionType = "";
            // Only sections used by at least one frame are stored. They are numbered 1, 2, 3… in
            // file order. Each user frame's SectionIndex is rewritten to the new slot number, so
            // the frame loop below reads store slot numbers, not file indices. Because of this
            // rewrite, the loop must not run twice on the same _structuralModel.
            foreach (StructuralSection thesection in _structuralModel.Sections)
            {
                List<StructuralFrameElement> sectionframes = _structuralModel.FrameElements.Where(f => f.SectionIndex == thesection.Index).ToList();
                if (sectionframes.Count > 0)
                {

                    {
                        st_num = st_num + 1;
                        // Every frame that used this file index now points at slot st_num.
                        foreach (StructuralFrameElement s in sectionframes)
                        {
                            s.SectionIndex = st_num;
                        }
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).IsLoaded = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Description = "IFCFILE";
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).LengthUnits = "IFCFILE";
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Model = "IFCFILE";
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).EdiStd = "IFCFILE";
                        // The section's own rotation is kept so that the frame loop can subtract
                        // it from each frame's angle.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).rotationAngle = thesection.rotationAngle;
                        // PointCount matches the outline size, and the loop below fills Px and Py
                        // at 1..PointCount.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).PointCount = thesection.Points.Count;
                        int counter = 0;
                        foreach (IFCPoint pt in thesection.Points)
                        {
                            counter = counter + 1;
                            // Outline points are stored from index 1, matching the store's 1-based
                            // numbering.
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Px[counter] = pt.X;
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Py[counter] = pt.Y;
                        }

                        // An explicit Designation takes priority over the type name. The codes
                        // below are then reduced to the base shapes that CalcSections knows. The
                        // digit after L or T only chooses the Rotated33/Rotated22 flags.
                        SectionType = thesection.Type.ToString();
                        if (!string.IsNullOrEmpty(thesection.Designation))
                            SectionType = thesection.Designation;

                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = SectionType;
                        if (SectionType == "II") MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "I";
                        if (SectionType == "L1") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                        if (SectionType == "L2") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                        if (SectionType == "L3") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 1; }
                        if (SectionType == "L4") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "L"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 1; }
                        if (SectionType == "T1") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "T"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 0; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                        if (SectionType == "T2") { MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation = "T"; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated33 = 1; MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Rotated22 = 0; }
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Label = thesection.Name;
                        // Lengths are divided by glob.L_unit and rounded to 3 decimals. For
                        // example, with L_unit 1000, a depth of 457 becomes 0.457 and its
                        // half-depth Y becomes 0.229.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).D = Math.Round((thesection.Depth / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).B = Math.Round((thesection.Width / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).X = Math.Round((thesection.Width / L_unit / 2), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TF = Math.Round((thesection.FlangeThickness / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TFB = Math.Round((thesection.FlangeThicknessB / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BF = Math.Round((thesection.FlangeWidth / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = Math.Round((thesection.FlangeWidthB / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TW = Math.Round((thesection.WebThickness / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = Math.Round((thesection.WebThicknessB / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).HT = Math.Round((thesection.Depth / L_unit), 3);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Y = Math.Round((thesection.Depth / L_unit / 2), 3);
                        // Rectangles fill both flange widths with B, so the stored fields stay
                        // consistent with the flanged shapes.
                        if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "R")
                        {
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BF = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s1) ? s1 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s1c) ? s1c : null).B : 0;
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s2) ? s2 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s2c) ? s2c : null).B : 0;
                        }
                        // A tee has one flange. The bottom flange and bottom web fields copy the
                        // top ones so the later formulas never read unset bottom values.
                        if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "T")
                        {
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s3) ? s3 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s3c) ? s3c : null).BF : 0;
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s4) ? s4 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s4c) ? s4c : null).TF : 0;
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s5) ? s5 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s5c) ? s5c : null).TW : 0;
                        }
                        // An angle with no bottom web thickness gets a uniform leg, because
                        // CalcSections treats the leg as tapering from TW to TWB.
                        if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Designation == "L")
                        {
                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TWB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s6) ? s6 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(st_num, out var s6c) ? s6c : null).TW : 0;
                        }
                        // When the section's material name is not found, the section falls back to
                        // material 1.
                        int tmpmat = 1;
                        // Uses the same first-match-by-name search as the shells. Material.Number
                        // already includes the materials added above.
                        for (int k = 1; k <= Material.Number; k++)
                        {
                            if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == thesection.MaterialName) { tmpmat = k; break; }
                        }
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Material = tmpmat;
                        // Area scales with L_unit², moduli with L_unit³, and inertias and torsion
                        // constant with L_unit⁴. For example, with L_unit 1000, an area of 1e5
                        // becomes 0.1 and an I33 of 1e9 becomes 0.001. A value left at 0 here is
                        // later filled by CalcSections.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).A = thesection.Area / (L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).J = thesection.TorsionalConstant / (L_unit * L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).I33 = thesection.MomentOfInertia33 / (L_unit * L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).I22 = thesection.MomentOfInertia22 / (L_unit * L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).AS2 = thesection.ShearArea2 / (L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).AS3 = thesection.ShearArea3 / (L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S33POS = thesection.SectionModulus33Pos / (L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S33NEG = thesection.SectionModulus33Neg / (L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S22POS = thesection.SectionModulus22Pos / (L_unit * L_unit * L_unit);
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).S22NEG = thesection.SectionModulus22Neg / (L_unit * L_unit * L_unit);
                        // Plastic moduli, radii of gyration, OD and TDES start at 0. CalcSections
                        // later overwrites Z33, Z22, R33 and R22 and sets OD and TDES to 0 again.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Z33 = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Z22 = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R33 = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R22 = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).R33 = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).OD = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TDES = 0;
                        // Every property modifier starts at 1, so the imported and computed
                        // properties are used unscaled.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Area = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Shear2 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Shear3 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Torsional = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.I2 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.I3 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Mass = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).Modifiers.Weight = 1;
                        // The design and reinforcement fields get fixed starting values. They are
                        // not read from the file.
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).DesignType = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).RebarMaterial1 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).RebarMaterial2 = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CoverTop = 30;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CoverBottom = 30;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinTopI = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinTopJ = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinBottomI = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinBottomJ = 0;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinforcementToBeChecked = 2;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ReinforcementConfiguration = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).TiesReinforcement = 1;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ClearCover = 40;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberOfLongitudinalBars2 = 3;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberOfLongitudinalBars3 = 3;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).LongitudinalBarSize = 20;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).CornerBarSize = 20;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ConfinementBarSize = 10;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).ConfinementBarSpacing = 150;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberConfinementBars2 = 3;
                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(st_num).NumberConfinementBars3 = 3;

                    }
                }
            }
            // Section.Number is at least 1 even when no frame uses any section. The frame loop's
            // default section 1 then stays within the count.
            if (st_num == 0) st_num = 1;
            Section.Number = st_num;
            // Must run after every section is written and Section.Number is set. It loops over
            // 1..Section.Number and fills zero properties from the stored dimensions.
            CalcSections();
            // Frame slots are sized to the full element count before the loop. Frame i always
            // matches the i-th file element, even when some are skipped.
            MIBEZO.Core.Model.StructuralModelCoordinator.EnsureLegacyFrameSlots(_structuralModel.FrameElements.Count);
            double sectionangle = 0;
            i = 0;
            foreach (StructuralFrameElement Fr in _structuralModel.FrameElements)
            {
                // i is advanced before any skip, so a frame with a missing joint leaves its slot
                // unfilled and does not shift the numbers of later frames.
                i++;
                // Joints are found by their file Index with a linear search, not by list position,
                // so each lookup scans the whole joint list.
                var startJoint = _structuralModel.Joints.FirstOrDefault(j => j.Index == Fr.StartJointIndex);
                var endJoint = _structuralModel.Joints.FirstOrDefault(j => j.Index == Fr.EndJointIndex);

                if (startJoint == null || endJoint == null)
                {
                    continue;
                }
                // Coordinates within currentTolerance of an existing joint reuse that joint.
                // Frames and shells that meet at the same point therefore share one joint number.
                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(startJoint.X / L_unit, startJoint.Y / L_unit, startJoint.Z / L_unit, out number1, out _, out m_x1st, out m_y1st, out m_z1st, null, currentTolerance))
                {
                    continue;
                }

                if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(endJoint.X / L_unit, endJoint.Y / L_unit, endJoint.Z / L_unit, out number2, out _, out m_x1st1, out m_y1st1, out m_z1st1, null, currentTolerance))
                {
                    continue;
                }

                // Both end joints record frame i as a connection, so each joint knows which frames
                // meet at it.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(i, number1); MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(number1, i);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(i, number2); MIBEZO.Core.Model.StructuralModelMutationService.RegisterFrameConnection(number2, i);
                // The length comes from the file's own Length divided by L_unit, not from the
                // distance between the matched joints.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLength(i, Fr.Length / L_unit);
                // The type is inferred from the two stored joints using the same tolerance as
                // joint matching. The station defaults below use this same value ty.
                int ty = MIBEZO.Core.Model.StructuralModelAnalysisBridge.InferFrameTypeFromJoints(i, currentTolerance);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameType(i, ty);
                int sec;
                sec = 1;
                // A SectionIndex of 0 falls back to section 1. Any other value is the slot number
                // assigned in the section loop above.
                if (Fr.SectionIndex != 0) sec = Fr.SectionIndex;
                sectionangle = Fr.RotationAngle;
                // The frame's rotation is stored relative to its section's own rotationAngle. For
                // example, a frame at 90 on a section stored at 90 gets 0, and a frame at 30 on a
                // section at 0 keeps 30.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyImportedFrameSectionAndDefaults(i, sec, sectionangle - (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sec, out var baseSection) && baseSection != null ? baseSection.rotationAngle : 0));
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyFrameStationsDefaultsForType(i, ty);
                // Reached only when both ends were found or created. A skipped frame is never
                // committed.
                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(i);
            }
            // The shell slots are made in the store before the loop, as for frames, because shells
            // are written into slots 1..count by position.
            MIBEZO.Core.Model.StructuralModelCoordinator.EnsureLegacyShellSlots(_structuralModel.ShellElements.Count);
            i = 0;
            int shelltype;
            int slabs = 0;
            int walls = 0;
            double slabthick = 0;
            foreach (StructuralShellElement Sh in _structuralModel.ShellElements)
            {
                i++;
                // Dereferences the first and last joints without a null check, so every shell
                // needs at least one joint index, and both indices must exist in Joints.
                var startJoint = _structuralModel.Joints.FirstOrDefault(jj => jj.Index == Sh.JointIndices[0]);
                var endJoint = _structuralModel.Joints.FirstOrDefault(jj => jj.Index == Sh.JointIndices[Sh.JointIndices.Count - 1]);
                // m_x1..m_z1 hold the first point and m_x1st..m_z1st the last point, both in
                // program units. The m_x1st values are reused later as out-arguments.
                m_x1 = startJoint.X / L_unit;
                m_y1 = startJoint.Y / L_unit;
                m_z1 = startJoint.Z / L_unit;
                m_x1st = endJoint.X / L_unit;
                m_y1st = endJoint.Y / L_unit;
                m_z1st = endJoint.Z / L_unit;
                int pointCount = Sh.JointIndices.Count;
                // A closed outline that repeats its first point at the end loses the repeat. For
                // example, 5 indices whose last point lies within 0.01 of the first become a
                // 4-point shell. An open outline keeps every point.
                if (Math.Abs(m_x1st - m_x1) <= currentTolerance &&
                    Math.Abs(m_y1st - m_y1) <= currentTolerance &&
                    Math.Abs(m_z1st - m_z1) <= currentTolerance)
                {
                    pointCount--;
                }
                    // The count is set before the corner loop because the loop's upper bound is
                    // read back from it.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellPointNumbers(i, pointCount);
                shelltype = 1;
                // The shell starts flat (type 1). It becomes a wall (type 2) as soon as two
                // consecutive corners differ in Z by more than the tolerance. Joints that fail to
                // be created are skipped and leave their corner unset.
                for (int jj = 1; jj <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i); jj++)
                {
                    // Each corner's selected-line flag starts cleared.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelectedLine(i, jj, 0);
                    // Index jj-1 maps the 1-based corner number onto the 0-based JointIndices
                    // list. With a closed outline, the repeated last index is never reached.
                    startJoint = _structuralModel.Joints.FirstOrDefault(x => x.Index == Sh.JointIndices[jj-1]);
                    m_x = startJoint.X / L_unit;
                    m_y = startJoint.Y / L_unit;
                    m_z = startJoint.Z / L_unit;
                    if (!MIBEZO.Core.Model.StructuralModelMutationService.FindOrCreateJoint(m_x, m_y, m_z, out number, out _, out m_x1st, out m_y1st, out m_z1st, null, currentTolerance))
                    {
                        continue;
                    }

                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellJointNo(i, jj, number);
                    // Z is read back from the store by joint number, so the test uses the matched
                    // joint's coordinates, not the raw file values.
                    if (jj > 1 && Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(number) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, jj - 1))) > currentTolerance)
                        shelltype = 2;
                    MIBEZO.Core.Model.StructuralModelMutationService.RegisterShellConnection(number, i);
                }
                // tmpmat stays 1 when the shell's material name matches no slot.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellType(i, shelltype);int tmpmat = 1;
                // Thickness is divided by a fixed 1000, not by L_unit. For example, 200 becomes
                // 0.2.
                slabthick = Sh.Thickness / 1000;
                for (int k = 1; k <= Material.Number; k++)
                {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(k).Name == Sh.MaterialName) { tmpmat = k; break; }
                }
                // Slabs and walls are numbered separately. SetShellSection therefore points into
                // the slab store for type 1 and into the wall store for type 2. A property set is
                // shared only when both the material index and the thickness match exactly.
                // Otherwise a new one named Slab<n> or Wall<n> is added.
                if (shelltype == 1)
                {
                    bool found = false;
                    for (int dd = 1; dd <= slabs; dd++)
                    {
                        if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(dd, out var sBase) && sBase != null)
                        {
                            if (sBase.MaterialIndex == tmpmat && sBase.Thickness == slabthick)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, dd);
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        // New slab numbers run 1, 2, 3… in the order they are first needed. For
                        // example, shells of 200, 150 and 200 thickness in one material give Slab1
                        // and Slab2, and the third shell reuses Slab1.
                        slabs = slabs + 1;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, slabs);
                        // Slab.Number tracks how many slab sets this call has written so far.
                        Slab.Number = slabs;
                        StructuralSlab s = MIBEZO.Core.Model.SlabStoreAccess.EnsureSlab(slabs);
                        s.Name = "Slab" + slabs.ToString();
                        s.MaterialIndex = tmpmat;
                        s.Thickness = slabthick;
                        s.SlabThickness = slabthick;
                        // All type and rib fields start at 0. Only the name, the material and the
                        // two thickness fields carry imported data.
                        s.MType = 0;
                        s.OneWay = 0;
                        s.ProType = 0;
                        s.OverallDepth = 0;
                        s.StemWidthatTop = 0;
                        s.StemWidthatBottom = 0;
                        s.RibSpacing = 0;
                        s.RibDirection = 0;
                        s.RibSpacing1 = 0;
                        s.RibSpacing2 = 0;
                    }
                }
                if (shelltype == 2)
                {
                    bool found = false;
                    // walls counts only the wall sets made in this call, so the search covers
                    // exactly those.
                    for (int dd = 1; dd <= walls; dd++)
                    {
                        if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(dd, out var wBase) && wBase != null)
                        {
                            if (wBase.MaterialIndex == tmpmat && wBase.Thickness == slabthick)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, dd);
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        walls = walls + 1;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(i, walls);
                        Wall.Number = walls;
                        StructuralWall w = MIBEZO.Core.Model.WallStoreAccess.EnsureWall(walls);
                        w.Name = "Wall" + walls.ToString();
                        w.MaterialIndex = tmpmat;
                        // A wall sets one thickness field, while a slab sets both Thickness and
                        // SlabThickness.
                        w.Thickness = slabthick;
                        w.MType = 0;
                        w.ProType = 0;
                    }
                }
                // Runs for every shell, including one whose corner was skipped because joint
                // creation failed.
                MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(i);
            }
            // Cleaning comes first so that FixClosePoints compares already-rounded coordinates.
            // Both must run before the local axis and surface steps below, because those read the
            // final coordinates.
            CleanAllJoints();
            // Gets the import tolerance, normally 0.01 after the reset in Import, not the method's
            // default of 1e-3.
            FixClosePoints(currentTolerance);
            i = 1;
            // Frame and shell numbers are 1-based here, matching the slots filled above.
            for (; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++) AmsDraw.CalculateFrameLocalAxis(i, 0);
            i = 1;
            for (; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++) AmsDraw.CalculatePropertiesShell(i);
            // The surface passes run after the per-element axis and property passes above.
            AmsDraw.MakeAllSurfaceFrames();
            AmsDraw.MakeAllSurfaceShells();
            // The first storey above the base is selected after import.
            Myglobals.SelectedStory = 1;
            // The file's first storey is the base, so StoryNumbers counts only the storeys above
            // it. For example, 4 storeys in the file give StoryNumbers 3.
            Myglobals.StoryNumbers = _structuralModel.Stories.Count - 1;
            i = 0;
            foreach (StructuralStory st in _structuralModel.Stories)
            {
                // Storeys are written by position from legacy index 0. Only index 0 is marked as
                // the base.
                StructuralStory story = MIBEZO.Core.Model.StoryStoreAccess.EnsureStoryByLegacyIndex(i);
                // Elevation and height use the same L_unit division as joint coordinates, so
                // storey levels line up with the joints.
                story.Elevation = st.Elevation / L_unit;
                story.Height = st.Height / L_unit;
                story.Name = st.Name;
                if (i == 0) story.IsBase = true;
                i++;
            }

            // Called once after every storey is written, not once per storey.
            MIBEZO.Core.Model.StoryStoreAccess.MarkDirty();


        }

        /// <summary>
        /// Compares every pair of joints in plan (X and Y only; Z is kept) and snaps pairs closer
        /// than the tolerance on both axes to one shared position. On each axis the two points'
        /// midpoint is rounded to 2 decimals, and the original value nearer to that rounded
        /// midpoint is kept. For example, X values 2.003 and 2.006 have midpoint 2.0045, which
        /// rounds to 2.00, so both become 2.003. The pass is quadratic in the joint count.
        /// </summary>
        private void FixClosePoints(double tolerance = 1e-3)
        {
            // x and y hold the chosen values for the current pair only.
            double x = 0.0, y = 0.0;
            // The midpoint is always rounded to 2 decimals, whatever the tolerance.
            int digits = 2;


            // The joint count is read again on every iteration. Pairs are visited in order, so a
            // joint already moved can be moved again by a later pair.
            for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                // Starting at i+1 checks each unordered pair once.
                for (int j = i + 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                {
                    // Both joints are read again for every pair, so a move made by an earlier pair
                    // is seen by later comparisons.
                    var x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i);
                    var y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i);

                    var x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j);
                    var y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j);

                    double dx = Math.Abs(x1 - x2);
                    double dy = Math.Abs(y1 - y2);

                    // The test is strict on both axes, so a pair exactly one tolerance apart is
                    // left alone. For example, with tolerance 0.01, X values 1.00 and 1.02 differ
                    // by 0.02 and stay apart.
                    if (dx < tolerance && dy < tolerance)
                    {
                        // The rounded midpoint only decides which original value to keep. It is
                        // never stored itself.
                        x = Math.Round((x1 + x2) / 2, digits);
                        y = Math.Round((y1 + y2) / 2, digits);

                        // اختيار النقطة الأقرب إلى القيمة المحسوبة
                        if (Math.Abs(x1 - x) < Math.Abs(x2 - x))
                            x = x1;
                        else
                            x = x2;

                        // On a tie, the second joint's value is kept, here and for X above.
                        if (Math.Abs(y1 - y) < Math.Abs(y2 - y))
                            y = y1;
                        else
                            y = y2;
                        // تحديث القيم
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(i, x, y, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i));
                        // Both joints get the same X and Y and keep their own Z. Joints stacked
                        // vertically at nearly the same plan spot therefore end up exactly aligned
                        // in plan.
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(j, x, y, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j));
                    }

                }
            }
        }

        /// <summary>
        /// Rounds every joint's coordinates in place so that small floating noise left by unit
        /// division does not split joints or tilt members.
        /// </summary>
        private void CleanAllJoints()
        {
            // Z is cleaned here as well. FixClosePoints, which runs next, changes only X and Y.
            for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                var x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i);
                var y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i);
                var z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i);
                CleanPoint(ref x, ref y, ref z);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(i, x, y, z);

            }
        }
        /// <summary>
        /// Each axis is handled the same way. Values smaller than 1e-10 become exactly 0. Values
        /// within 1e-10 of a whole number snap to it. Everything else is rounded to 6 decimals. For
        /// example, 3.99999999999 becomes 4 and 1.23456789 becomes 1.234568.
        /// </summary>
        private void CleanPoint(ref double x, ref double y, ref double z)
        {
            // One threshold serves both the near-zero test and the near-whole-number test.
            // Math.Round's default rounds exact halfway cases to the even digit.
            double a1 = 0.0000000001;
            // X
            if (Math.Abs(x) < a1)
                x = 0.0;
            else if (Math.Abs(Math.Round(x) - x) < a1)
                x = Math.Round(x);
            else
                x = Math.Round(x, 6);

            // Y
            if (Math.Abs(y) < a1)
                y = 0.0;
            else if (Math.Abs(Math.Round(y) - y) < a1)
                y = Math.Round(y);
            else
                y = Math.Round(y, 6);

            // Z
            if (Math.Abs(z) < a1)
                z = 0.0;
            else if (Math.Abs(Math.Round(z) - z) < a1)
                z = Math.Round(z);
            else
                z = Math.Round(z, 6);
        }

        /// <summary>
        /// Computes section properties from the stored dimensions for each designation. It then
        /// fills A, J, I33, I22, AS2, AS3 and the S values only where the stored value is 0, so
        /// values read from the file win. Z33, Z22, R33, R22 and the centroid X and Y are always
        /// overwritten. The working variables are reset for each section; a designation with no
        /// formula keeps its stored X and Y and gets 0 for the computed values.
        /// </summary>
        private void CalcSections()
        {
            // These working values are declared once, outside the section loop.
            double Area = 0.0;
            double i33 = 0.0;
            double i22 = 0.0;
            double Ybar = 0.0;
            double Zbar = 0.0;

            double AS2 = 0, AS3 = 0, J = 0, S33POS = 0, S33NEG = 0, S22POS = 0, S22NEG = 0, Z33 = 0, Z22 = 0, R22 = 0, R33 = 0;
            double D = 0, B = 0, TF = 0, BF = 0, TW = 0, TFB = 0, BFB = 0, TWB = 0;
            double Atop = 0, Aweb = 0, Abot = 0;
            double Ytop = 0, Yweb = 0, Ybot = 0;
            double Xtop = 0, Xweb = 0, Xbot = 0;
            double Izz_top = 0, Izz_web = 0, Izz_bot = 0;
            double Iyy_top = 0, Iyy_web = 0, Iyy_bot = 0;

            // Section.Number must already hold the final count. converToAMS sets it just before
            // calling.
            for (int i = 1; i <= Section.Number; i++)
            {
                // Each dimension reads as 0 when the slot does not exist.
                D = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss1) ? ss1 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss1c) ? ss1c : null).D : 0;
                BF = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss2) ? ss2 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss2c) ? ss2c : null).BF : 0;
                TF = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss3) ? ss3 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss3c) ? ss3c : null).TF : 0;

                BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss4) ? ss4 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss4c) ? ss4c : null).BFB : 0;
                TFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss5) ? ss5 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss5c) ? ss5c : null).TFB : 0;
                TW = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss6) ? ss6 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss6c) ? ss6c : null).TW : 0;
                B = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss7) ? ss7 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss7c) ? ss7c : null).B : 0;
                TWB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss8) ? ss8 : null) != null ? (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var ss8c) ? ss8c : null).TWB : 0;
                // Only the results are zeroed for each section. The part values (Atop, Ytop and so
                // on) are not, but every branch that reads them assigns them first.
                Area = 0; i33 = 0; i22 = 0; AS2 = 0; AS3 = 0; J = 0; S33POS = 0; S33NEG = 0; S22POS = 0; S22NEG = 0; Z33 = 0; Z22 = 0; R22 = 0; R33 = 0;
                Ybar = MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).X;
                Zbar = MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Y;
                // Solid rectangle. For example, D 0.5 and B 0.3 give Area 0.15 and I33 0.5³ × 0.3
                // / 12 = 0.003125.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "R")
                {
                    Area = D * B;
                    i33 = Math.Pow(D, 3) * B / 12;
                    i22 = Math.Pow(B, 3) * D / 12;
                    Ybar = B / 2;
                    Zbar = D / 2;
                    FrameSectionEffectiveShear.Rectangle(D, B, out AS2, out AS3);
                    // Elastic moduli are D²B/6 and B²D/6. With D 0.5 and B 0.3, S33 is 0.25 × 0.3
                    // / 6 = 0.0125.
                    S33POS = Math.Pow(D, 2) * B / 6;
                    S33NEG = Math.Pow(D, 2) * B / 6;
                    S22POS = Math.Pow(B, 2) * D / 6;
                    S22NEG = Math.Pow(B, 2) * D / 6;
                    // R33 = √((D/2)²/3), which equals D/√12. With D 0.5 it is about 0.1443.
                    R33 = Math.Sqrt(Math.Pow(D / 2, 2) / 3);
                    R22 = Math.Sqrt(Math.Pow(B / 2, 2) / 3);
                    // Plastic moduli are D²B/4 and B²D/4. With D 0.5 and B 0.3, Z33 is 0.01875.
                    Z33 = Math.Pow(D, 2) * B / 4;
                    Z22 = Math.Pow(B, 2) * D / 4;
                    double tx = Math.Pow(D, 4);
                    double ty = Math.Pow(B, 4);
                    double a3 = Math.Pow(D, 3);
                    double aa3 = Math.Pow(B, 3);

                    double ratio1 = ty / (12.0 * tx);   // (B/D)^4/12
                    double ratio2 = tx / (12.0 * ty);   // (D/B)^4/12

                    const double C = 1.0 / 3.0;

                    // The torsion constant uses the longer side as the length and the shorter one
                    // cubed. For example, D 0.5 and B 0.3 give J ≈ 0.5 × 0.027 × (0.3333 − 0.21 ×
                    // 0.6 × 0.9892) ≈ 0.00282.
                    if (D >= B)
                    {
                        J = D * aa3 * (C - 0.21 * (B / D) * (1 - ratio1));
                    }
                    else
                    {
                        J = B * a3 * (C - 0.21 * (D / B) * (1 - ratio2));
                    }
                }
                // Tee. The web is a trapezoid tapering from TW at the flange to TWB at the tip.
                // Height is measured up from the web tip, so the flange centroid lies at D − TF/2.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "T")
                {
                    // For example, D 0.4, BF 0.3, TF 0.02 and TW = TWB = 0.01 give Atop 0.006,
                    // Aweb 0.38 × 0.01 = 0.0038 and Area 0.0098.
                    Atop = BF * TF;
                    Aweb = (D - TF) * (TW + TWB) / 2;
                    Area = Atop + Aweb;
                    Ytop = D - (TF / 2);
                    // Trapezoid centroid height above the tip. With equal thicknesses it reduces
                    // to (D−TF)/2, which is 0.19 in the example above.
                    Yweb = (D - TF) * ((2 * TW + TWB) / (TW + TWB)) / 3;
                    // For the same example, Zbar = (0.39 × 0.006 + 0.19 × 0.0038) / 0.0098 ≈
                    // 0.3124.
                    Zbar = ((Ytop * Atop) + (Yweb * Aweb)) / Area;
                    Ybar = BF / 2;
                    Izz_top = (Math.Pow(TF, 3) * BF / 12) + (Atop * Math.Pow(Ytop - Zbar, 2));
                    // The web term is the trapezoid's own inertia h³(a²+4ab+b²)/(36(a+b)) plus its
                    // parallel-axis term. With equal thicknesses it reduces to h³t/12.
                    Izz_web = (D - TF) * (D - TF) * (D - TF) * (TW * TW + 4 * TW * TWB + TWB * TWB) / (36 * (TW + TWB)) + (Aweb * Math.Pow(Yweb - Zbar, 2));
                    i33 = Izz_top + Izz_web;
                    Iyy_top = Math.Pow(BF, 3) * TF / 12;
                    // Web weak-axis term (D−TF)(TW+TWB)(TW²+TWB²)/48. With equal thicknesses it
                    // becomes (D−TF)·TW³/12.
                    Iyy_web = (D - TF) * (TW + TWB) * (TW * TW + TWB * TWB) / 48;
                    i22 = Iyy_top + Iyy_web;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    FrameSectionEffectiveShear.Tee(D, BF, TF, TW, TWB,
                                                   i33, i22,
                                                   Ybar, Zbar,
                                                   out AS2, out AS3);
                    // S33POS uses the distance from the centroid up to the flange top (D − Zbar),
                    // and S33NEG the distance down to the web tip (Zbar).
                    S33POS = i33 / (D - Zbar);
                    S33NEG = i33 / Zbar;
                    // 2·I22/BF divides by half the flange width, the farthest fibre on the weak
                    // axis.
                    S22POS = 2 * i22 / BF;
                    S22NEG = 2 * i22 / BF;
                    double H = D - TF;
                    // From here on, TW holds the mean web thickness for the plastic modulus and
                    // torsion formulas. The effective shear call above still got both thicknesses.
                    TW = (TW + TWB) / 2;
                    // Chooses the plastic neutral axis case: within the flange when the flange
                    // thickness is no more than half the area divided by the flange width, within
                    // the web otherwise.
                    if (TF <= Area / (2 * BF))
                    {
                        Z33 = (TW * H * H / 4) + (BF * D * TF / 2) - (BF * BF * TF * TF / (4 * TW));
                    }
                    else
                    {
                        Z33 = (TW * D * D / 2) + (BF * TF * TF / 4) - (D * TF * TW / 2) - (H * H * TW * TW / (4 * BF));
                    }
                    // Flange and web each count as a rectangle bent about its own centre line:
                    // BF²TF/4 + TW²H/4.
                    Z22 = (BF * BF * TF / 4) + (TW * TW * H / 4);
                    // Two open-rectangle torsion terms. The flange uses factor 0.21 with 12 in its
                    // end correction, and the web uses 0.105 with 192.
                    J = (BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF))))
                      + (H * TW * TW * TW * (0.3333333333333333 - 0.105 * TW / H * (1 - TW * TW * TW * TW / (192 * H * H * H * H))));
                    // tx takes the thinner of TF and TW, and ty and y1 the thicker. For example,
                    // TF 0.02 and TW 0.01 give ratio 0.5, factor 0.075 and a junction term of
                    // 0.075 × 0.02⁴ = 1.2e-8.
                    double tx = TF;
                    double ty = TW;
                    double y1 = TW;
                    if (TF > TW)
                    {
                        tx = TW;
                        ty = TF;
                        y1 = TF;
                    }
                    double ratio = tx / ty;
                    double factor = ratio * 0.15;
                    // Adds a junction term for the flange-web meeting point, based on the
                    // thinner-to-thicker plate ratio and the thicker plate.
                    J = J + (factor * y1 * y1 * y1 * y1);
                }
                // I-shape, or W, with possibly unequal flanges. The elastic centroid comes from
                // the area-weighted heights. Ybar is half the wider flange, so the 22 section
                // moduli use the wider edge.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "I" ||
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "W")
                {
                    // The wider flange sets Ybar. For example, BF 0.2 and BFB 0.25 give 0.25, so
                    // Ybar is 0.125.
                    double widemaxflange = BF;
                    if (BFB > BF) widemaxflange = BFB;
                    Atop = BF * TF;
                    // The web height is the clear depth between the flanges, D − TF − TFB.
                    Aweb = (D - (TF + TFB)) * TW;
                    Abot = BFB * TFB;
                    Area = Atop + Aweb + Abot;
                    Ytop = D - (TF / 2);
                    // Heights are measured up from the bottom face. For example, D 0.4 and TF =
                    // TFB = 0.02 put the bottom flange at 0.01, the web centre at 0.2 and the top
                    // flange at 0.39.
                    Yweb = (D - (TF + TFB)) / 2 + TFB;
                    Ybot = TFB / 2;
                    // With identical flanges, Zbar ends at D/2, which is 0.2 in that example.
                    Zbar = ((Ytop * Atop) + (Yweb * Aweb) + (Ybot * Abot)) / Area;
                    Ybar = widemaxflange / 2;
                    Izz_top = (Math.Pow(TF, 3) * BF / 12) + (Atop * Math.Pow(Ytop - Zbar, 2));
                    Izz_web = (Math.Pow(D - (TF + TFB), 3) * TW / 12) + (Aweb * Math.Pow(Yweb - Zbar, 2));
                    Izz_bot = (Math.Pow(TFB, 3) * BFB / 12) + (Abot * Math.Pow(Ybot - Zbar, 2));
                    i33 = Izz_top + Izz_web + Izz_bot;
                    Iyy_top = (Math.Pow(BF, 3) * TF / 12);
                    Iyy_web = (Math.Pow(TW, 3) * (D - (TF + TFB)) / 12);
                    Iyy_bot = (Math.Pow(BFB, 3) * TFB / 12);
                    i22 = Iyy_top + Iyy_web + Iyy_bot;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    FrameSectionEffectiveShear.WideFlange(D, BF, TF, TW, BFB, TFB, out AS2, out AS3);
                    // S33POS divides by the distance up to the top face, and S33NEG by the
                    // distance down to the bottom face.
                    S33POS = i33 / (D - Zbar);
                    S33NEG = i33 / Zbar;
                    S22POS = i22 / Ybar;
                    S22NEG = i22 / Ybar;
                    double H = D - TF - TFB;
                    // C1 is the distance from the centroid to the top face. For example, D 0.4, BF
                    // 0.2, TF 0.02, TW 0.01 and Zbar 0.2 give 0.2×0.02×0.19 + 0.01×0.18²/2 =
                    // 0.000922, so Z33 is 0.001844.
                    double C1 = D - Zbar;
                    Z33 = BF * TF * (C1 - TF / 2);
                    Z33 += TW * (C1 - TF) * (C1 - TF) / 2;
                    // The plastic modulus doubles the first moment of the part above the elastic
                    // centroid.
                    double Ztop = Z33;
                    Z33 = Ztop + Ztop;
                    // Each flange and the web count as rectangles bent about their own centre
                    // lines.
                    Z22 = (BF * BF * TF / 4) + (BFB * BFB * TFB / 4) + (TW * TW * H / 4);
                    // Three open-rectangle terms, one each for the top flange, the bottom flange
                    // and the web. All use the 0.21 factor, and no junction term is added.
                    J = (BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF))))
                           + (BFB * TFB * TFB * TFB * (0.3333333333333333 - 0.21 * TFB / BFB * (1 - TFB * TFB * TFB * TFB / (12 * BFB * BFB * BFB * BFB))))
                           + (H * TW * TW * TW * (0.3333333333333333 - 0.21 * TW / H * (1 - TW * TW * TW * TW / (12 * H * H * H * H))));
                }
                // Angle. B is the horizontal leg width and the vertical leg tapers from TW to TWB.
                // Heights are measured down from the top flange, and the centroid is found on both
                // axes.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "L")
                {
                    // The horizontal leg width comes from B. This overrides the BF read from the
                    // store, for this section only.
                    BF = B;
                    Atop = BF * TF;
                    Aweb = (D - TF) * (TW + TWB) / 2;
                    Area = Atop + Aweb;
                    // The web centroid is measured down from the top face: D minus the trapezoid's
                    // centroid height above the tip. With equal thicknesses, D 0.1 and TF 0.01,
                    // Yweb is 0.1 − 0.045 = 0.055.
                    Ytop = TF / 2;
                    Yweb = D - ((D - TF) * ((2 * TW + TWB) / (TW + TWB)) / 3);
                    Zbar = ((Ytop * Atop) + (Yweb * Aweb)) / Area;
                    Xtop = BF / 2;
                    // Horizontal centroid of the tapered leg, (TW²+TW·TWB+TWB²)/(3(TW+TWB)). With
                    // TW = TWB = 0.01 it is 0.005, half the thickness.
                    Xweb = (TW * TW + TW * TWB + TWB * TWB) / (3 * (TW + TWB));
                    // Ybar is measured from the back of the vertical leg.
                    Ybar = ((Xtop * Atop) + (Xweb * Aweb)) / Area;
                    Izz_top = Math.Pow(TF, 3) * BF / 12 + (Atop * Math.Pow(Ytop - Zbar, 2));
                    Izz_web = (D - TF) * (D - TF) * (D - TF) * (TW * TW + 4 * TW * TWB + TWB * TWB) / (36 * (TW + TWB)) + (Aweb * Math.Pow(Yweb - Zbar, 2));
                    i33 = Izz_top + Izz_web;
                    Iyy_top = Math.Pow(BF, 3) * TF / 12 + (Atop * Math.Pow(Xtop - Ybar, 2));
                    // With equal thicknesses, the leg's own term reduces to (D−TF)·TW³/12.
                    Iyy_web = (D - TF) * (Math.Pow(TW, 4) + Math.Pow(TWB, 4) + 2 * TWB * Math.Pow(TW, 3) + 2 * TW * Math.Pow(TWB, 3)) / (36 * (TW + TWB)) + (Aweb * Math.Pow(Xweb - Ybar, 2));
                    i22 = Iyy_top + Iyy_web;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    FrameSectionEffectiveShear.Angle(D, BF, TF, TW, TWB, i33, i22, Ybar, Zbar, out AS2, out AS3);
                    // Heights run down from the top face here, so S33POS uses Zbar and S33NEG uses
                    // D − Zbar, the reverse of the tee.
                    S33NEG = i33 / (D - Zbar);
                    S33POS = i33 / Zbar;
                    // S22POS divides by the distance from the centroid to the horizontal leg's
                    // free tip, BF − Ybar.
                    S22POS = i22 / (BF - Ybar);
                    S22NEG = i22 / Ybar;
                    // From here on, TW is the mean leg thickness. The torsion branch below chooses
                    // which leg is treated as the long one by comparing the two thicknesses.
                    TW = (TW + TWB) / 2;
                    double H = D - TF;
                    // L2 is the horizontal leg's length beyond the vertical leg, BF minus the mean
                    // leg thickness.
                    double L2 = BF - TW;
                    // The same flange-or-web test as the tee, now using the mean leg thickness.
                    if (TF <= Area / (2 * BF))
                    {
                        Z33 = (TW * H * H / 4) + (BF * D * TF / 2) - (BF * BF * TF * TF / (4 * TW));
                    }
                    else
                    {
                        Z33 = (TW * D * D / 2) + (BF * TF * TF / 4) - (D * TF * TW / 2) - (H * H * TW * TW / (4 * BF));
                    }
                    // The same two-case choice for Z22, with the legs swapped: TW is compared with
                    // half the area over D.
                    if (TW <= Area / (2 * D))
                    {
                        Z22 = (TF * L2 * L2 / 4) + (BF * D * TW / 2) - (D * D * TW * TW / (4 * TF));
                    }
                    else
                    {
                        Z22 = (TF * BF * BF / 2) + (D * TW * TW / 4) - (BF * TF * TW / 2) - (L2 * L2 * TF * TF / (4 * D));
                    }
                    double tx = 0;
                    // When TW ≤ TF, the horizontal leg takes the full width and the 0.21 factor,
                    // and the vertical leg uses the 0.105 form. Otherwise the vertical leg takes
                    // full depth D and the horizontal leg uses L2. Either way, a junction term of
                    // 0.07 × thinner/thicker × thicker⁴ is added.
                    if (TW <= TF)
                    {
                        J = BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF)));
                        J = J + (H * TW * TW * TW * (0.3333333333333333 - 0.105 * TW / H * (1 - TW * TW * TW * TW / (192 * H * H * H * H))));
                        tx = TW / TF * 0.07;
                        J = J + (tx * TF * TF * TF * TF);
                    }
                    else
                    {
                        J = D * TW * TW * TW * (0.3333333333333333 - 0.21 * TW / D * (1 - TW * TW * TW * TW / (12 * D * D * D * D)));
                        J = J + (L2 * TF * TF * TF * (0.3333333333333333 - 0.105 * TF / L2 * (1 - TF * TF * TF * TF / (192 * L2 * L2 * L2 * L2))));
                        tx = TF / TW * 0.07;
                        J = J + (tx * TW * TW * TW * TW);
                    }
                }
                // Channel with equal flanges. The bottom flange copies the top one before the area
                // and inertia sums.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "C")
                {
                    TFB = TF;
                    BFB = BF;
                    Atop = BF * TF;
                    Aweb = (D - (TF + TF)) * TW;
                    Abot = Atop;
                    Area = Atop + Aweb + Abot;
                    Ytop = D - (TF / 2);
                    Yweb = (D - (TF + TF)) / 2 + TF;
                    Ybot = TF / 2;
                    Zbar = ((Ytop * Atop) + (Yweb * Aweb) + (Ybot * Abot)) / Area;
                    Xtop = BF / 2;
                    Xweb = TW / 2;
                    Xbot = BF / 2;
                    // Ybar is measured from the back of the web. For D 0.2, BF 0.1, TF 0.01 and TW
                    // 0.006, it is (0.05 × 0.002 + 0.003 × 0.00108) / 0.00308 ≈ 0.0335.
                    Ybar = ((Xtop * Atop) + (Xweb * Aweb) + (Xbot * Abot)) / Area;
                    Izz_top = (Math.Pow(TF, 3) * BF / 12) + (Atop * Math.Pow(Ytop - Zbar, 2));
                    Izz_web = (Math.Pow(D - (TF + TFB), 3) * TW / 12) + (Aweb * Math.Pow(Yweb - Zbar, 2));
                    Izz_bot = (Math.Pow(TFB, 3) * BFB / 12) + (Abot * Math.Pow(Ybot - Zbar, 2));
                    i33 = Izz_top + Izz_web + Izz_bot;
                    Iyy_top = (Math.Pow(BF, 3) * TF / 12) + (Atop * Math.Pow(Xtop - Ybar, 2));
                    Iyy_web = (Math.Pow(TW, 3) * (D - (TF + TF)) / 12) + (Aweb * Math.Pow(Xweb - Ybar, 2));
                    Iyy_bot = (Math.Pow(BF, 3) * TF / 12) + (Abot * Math.Pow(Xbot - Ybar, 2));
                    i22 = Iyy_top + Iyy_web + Iyy_bot;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    FrameSectionEffectiveShear.Channel(D, BF, TF, TW, i33, i22, Ybar, Zbar, out AS2, out AS3);
                    // S33POS divides by Zbar and S33NEG by D − Zbar. With equal flanges, Zbar is
                    // D/2 and the two values match.
                    S33POS = i33 / Zbar;
                    S33NEG = i33 / (D - Zbar);
                    // S22POS uses the distance to the flange tips, BF − Ybar, and S22NEG the
                    // distance to the web back, Ybar.
                    S22POS = i22 / (BF - Ybar);
                    S22NEG = i22 / Ybar;
                    // The plastic modulus uses the same first-moment-above-the-centroid formula as
                    // the I-shape.
                    double C1 = D - Zbar;
                    Z33 = BF * TF * (C1 - TF / 2);
                    Z33 += TW * (C1 - TF) * (C1 - TF) / 2;
                    double Ztop = Z33;
                    Z33 = Ztop + Ztop;
                    // Z22 sums the flange strips on each side of Ybar and the web's moment about
                    // Ybar.
                    Z22 = TF * (BF - Ybar) * (BF - Ybar) + TF * Ybar * Ybar + (D - 2 * TF) * TW * (Ybar - TW / 2);
                    // D is halved for the torsion constant, which is worked out on half the
                    // channel and then doubled below.
                    D = D / 2;
                    double H = D - TF;
                    double L2 = BF - TW;
                    // The torsion branches match the single angle's, worked on the halved depth.
                    double tx = 0;
                    if (TW <= TF)
                    {
                        J = BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF)));
                        J = J + (H * TW * TW * TW * (0.3333333333333333 - 0.105 * TW / H * (1 - TW * TW * TW * TW / (192 * H * H * H * H))));
                        tx = TW / TF * 0.07;
                        J = J + (tx * TF * TF * TF * TF);
                    }
                    else
                    {
                        J = D * TW * TW * TW * (0.3333333333333333 - 0.21 * TW / D * (1 - TW * TW * TW * TW / (12 * D * D * D * D)));
                        J = J + (L2 * TF * TF * TF * (0.3333333333333333 - 0.105 * TF / L2 * (1 - TF * TF * TF * TF / (192 * L2 * L2 * L2 * L2))));
                        tx = TF / TW * 0.07;
                        J = J + (tx * TW * TW * TW * TW);
                    }
                    J = 2 * J;
                }
                // Solid circle, with D as the diameter. For example, D 0.4 gives Area ≈ 0.1257 and
                // R33 0.1.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "CR")
                {
                    Area = Math.PI * Math.Pow(D, 2) / 4;
                    i33 = Math.PI * Math.Pow(D, 4) / 64;
                    i22 = Math.PI * Math.Pow(D, 4) / 64;
                    Ybar = D / 2;
                    Zbar = D / 2;
                    FrameSectionEffectiveShear.SolidCircle(Area, out AS2, out AS3);
                    // Elastic modulus πD³/32. For D 0.4 it is about 0.006283.
                    S33POS = Math.PI * Math.Pow(D, 3) / 32;
                    S33NEG = Math.PI * Math.Pow(D, 3) / 32;
                    S22POS = Math.PI * Math.Pow(D, 3) / 32;
                    S22NEG = Math.PI * Math.Pow(D, 3) / 32;
                    R33 = D / 4;
                    R22 = D / 4;
                    // Plastic modulus 4r³/3 with r = D/2. For D 0.4 it is 4 × 0.008 / 3 ≈ 0.01067.
                    Z33 = 4 * Math.Pow(D / 2, 3) / 3;
                    Z22 = 4 * Math.Pow(D / 2, 3) / 3;
                    // The polar moment πD⁴/32 serves as the torsion constant.
                    J = Math.PI * Math.Pow(D, 4) / 32;
                }
                // Rectangular hollow box with wall thicknesses TF (top and bottom) and TW (sides).
                // The centroid lies at mid-depth and mid-width.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "B")
                {
                    // Atop is one flange and Aweb one side wall, and the area doubles their sum.
                    // For D 0.3, BF 0.2 and TF = TW = 0.01, Atop is 0.002, Aweb 0.0028 and Area
                    // 0.0096.
                    Atop = BF * TF;
                    Aweb = (D - 2 * TF) * TW;
                    Area = 2 * (Atop + Aweb);
                    // Ytop and Xweb are the distances from the centroid to the centres of a flange
                    // and a side wall. They feed the parallel-axis terms.
                    Ytop = (D - TF) / 2;
                    Xweb = (BF - TW) / 2;
                    i33 = 2 * (Math.Pow(D - 2 * TF, 3) * TW / 12) +
                          2 * (Math.Pow(TF, 3) * BF / 12 + Atop * Ytop * Ytop);
                    i22 = 2 * (Math.Pow(TW, 3) * (D - 2 * TF) / 12 + Aweb * Xweb * Xweb) +
                          2 * (Math.Pow(BF, 3) * TF / 12);
                    Ybar = BF / 2;
                    Zbar = D / 2;
                    FrameSectionEffectiveShear.Box(D, BF, TF, TW, out AS2, out AS3);
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    S33NEG = i33 / (D - Zbar);
                    S33POS = i33 / Zbar;
                    S22NEG = i22 / (BF - Ybar);
                    S22POS = i22 / Ybar;
                    // Plastic moduli sum the side walls over the full half-depth plus the flange
                    // parts between the side walls.
                    Z33 = 4 * (TW * (D / 2) * (D / 2) / 2) + 2 * ((BF - 2 * TW) * TF * (D / 2 - TF / 2));
                    Z22 = 4 * (TF * (BF / 2) * (BF / 2) / 2) + 2 * ((D - 2 * TF) * TW * (BF / 2 - TW / 2));
                    // The closed-section torsion constant uses centreline dimensions. For example,
                    // D 0.3, BF 0.2 and TF = TW = 0.01 give J = 2 × 0.19² × 0.29² / (19 + 29) ≈
                    // 0.000127.
                    double YY = D - TF;
                    double XX = BF - TW;
                    J = 2 * XX * XX * YY * YY / (XX / TF + YY / TW);
                }
                // Pipe, with TF as the wall thickness and A1 as the inner diameter.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "P")
                {
                    double A1 = D - 2 * TF;
                    Area = Math.PI * Math.Pow(D, 2) / 4 - Math.PI * Math.Pow(A1, 2) / 4;
                    // The inner hole is subtracted. For D 0.2 and TF 0.01, A1 is 0.18 and Area is
                    // π(0.04 − 0.0324)/4 ≈ 0.005969.
                    i33 = Math.PI * Math.Pow(D, 4) / 64 - Math.PI * Math.Pow(A1, 4) / 64;
                    i22 = i33;
                    Ybar = D / 2;
                    Zbar = D / 2;
                    // r is the inner-to-outer diameter ratio, and m is fixed at 0.1 in both shear
                    // factor forms.
                    double r = A1 / D;
                    double m = 0.1;
                    // The shear area factor depends only on the inner-to-outer diameter ratio and
                    // is clamped to 0.5–0.75. For example, D 0.2 and TF 0.01 give 2 × 1.1 / 4.3 ≈
                    // 0.512.
                    double Dcir = 2 * (1 + m) / (4 + 3 * m);
                    double Db = 6 * (1 + m) * (1 + r * r) * (1 + r * r) / ((7 + 6 * m) * (1 + r * r) * (1 + r * r) + (20 + 12 * m) * r * r);
                    // The second form replaces the first only when TF/D is at least 0.35.
                    if (TF / D >= 0.35)
                        Dcir = Db;
                    if (Dcir < 0.5)
                        Dcir = 0.5;
                    if (Dcir > 0.75)
                        Dcir = 0.75;
                    AS3 = Dcir * Area;
                    AS2 = AS3;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = R33;
                    S33POS = i33 / Zbar;
                    S33NEG = S33POS;
                    S22POS = S33POS;
                    S22NEG = S33POS;
                    // The plastic modulus is the solid 4r³/3 less the hole's, and the torsion
                    // constant likewise subtracts the hole's polar moment.
                    Z33 = 4 * Math.Pow(D / 2, 3) / 3 - 4 * Math.Pow(A1 / 2, 3) / 3;
                    Z22 = Z33;
                    J = Math.PI * Math.Pow(D, 4) / 32 - Math.PI * Math.Pow(A1, 4) / 32;
                }
                // Double angle. BFB is the gap between the two backs, and the 22 axis sits at the
                // gap centre (Ybar 0). One angle is solved first, then area, inertias, shear areas
                // and moduli are doubled.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2L")
                {
                    BF = B;
                    Atop = BF * TF;
                    // Each leg is a rectangle of uniform thickness here. TWB is not read in this
                    // branch.
                    Aweb = (D - TF) * TW;
                    Area = Atop + Aweb;
                    Ytop = TF / 2;
                    Yweb = D - (D - TF) / 2;
                    Zbar = (Ytop * Atop + Yweb * Aweb) / Area;
                    double X_leg_h = BF / 2;
                    double X_leg_w = TW / 2;
                    // X1 is one angle's centroid measured from its leg back. It is used only in
                    // the shear helper call.
                    double X1 = (X_leg_h * Atop + X_leg_w * Aweb) / Area;
                    double Izz1 = Math.Pow(TF, 3) * BF / 12 + Atop * Math.Pow(Ytop - Zbar, 2) + Math.Pow(D - TF, 3) * TW / 12 + Aweb * Math.Pow(Yweb - Zbar, 2);
                    double Iyy1 = Math.Pow(BF, 3) * TF / 12 + Atop * Math.Pow(X_leg_h - X1, 2) + Math.Pow(TW, 3) * (D - TF) / 12 + Aweb * Math.Pow(X_leg_w - X1, 2);
                    FrameSectionEffectiveShear.Angle(D, BF, TF, TW, TW, Izz1, Iyy1, X1, Zbar, out AS2, out AS3);
                    // The single-angle shear areas are doubled for the pair.
                    AS2 = AS2 * 2;
                    AS3 = AS3 * 2;
                    // Distances are measured from the gap centre: each part's own offset plus half
                    // the gap. For BF 0.1, TW 0.01 and BFB 0.01, Xtop is 0.055 and Xweb 0.01.
                    Xtop = BF / 2 + BFB / 2;
                    Xweb = TW / 2 + BFB / 2;
                    Ybar = 0;
                    Izz_top = Math.Pow(TF, 3) * BF / 12 + Atop * Math.Pow(Ytop - Zbar, 2);
                    Izz_web = Math.Pow(D - TF, 3) * TW / 12 + Aweb * Math.Pow(Yweb - Zbar, 2);
                    i33 = Izz_top + Izz_web;
                    Iyy_top = Math.Pow(BF, 3) * TF / 12 + Atop * Math.Pow(Xtop - Ybar, 2);
                    Iyy_web = Math.Pow(TW, 3) * (D - TF) / 12 + Aweb * Math.Pow(Xweb - Ybar, 2);
                    i22 = Iyy_top + Iyy_web;
                    i33 = 2 * i33;
                    i22 = 2 * i22;
                    Area = 2 * Area;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    S33NEG = i33 / (D - Zbar);
                    S33POS = i33 / Zbar;
                    S22NEG = i22 / (BF + BFB);
                    S22POS = S22NEG;
                    double H = D - TF;
                    double L2 = BF - TW;
                    if (TF <= Area / (2 * BF))
                    {
                        Z33 = (TW * H * H / 4) + (BF * D * TF / 2) - (BF * BF * TF * TF / (4 * TW));
                    }
                    else
                    {
                        Z33 = (TW * D * D / 2) + (BF * TF * TF / 4) - (D * TF * TW / 2) - (H * H * TW * TW / (4 * BF));
                    }
                    // The single-angle plastic modulus is doubled for the pair.
                    Z33 = Z33 * 2;
                    // The horizontal legs span the full outer width 2BF+BFB and the vertical legs
                    // 2TW+BFB, with the gap's share taken off.
                    Z22 = (2 * BF + BFB) * (2 * BF + BFB) * TF / 4 + (2 * TW + BFB) * (2 * TW + BFB) * H / 4 - BFB * BFB * H / 4;
                    // The torsion branches repeat the single angle's, and the result is doubled
                    // for the pair.
                    double tx = 0;
                    if (TW <= TF)
                    {
                        J = BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF)));
                        J = J + (H * TW * TW * TW * (0.3333333333333333 - 0.105 * TW / H * (1 - TW * TW * TW * TW / (192 * H * H * H * H))));
                        tx = TW / TF * 0.07;
                        J = J + (tx * TF * TF * TF * TF);
                    }
                    else
                    {
                        J = D * TW * TW * TW * (0.3333333333333333 - 0.21 * TW / D * (1 - TW * TW * TW * TW / (12 * D * D * D * D)));
                        J = J + (L2 * TF * TF * TF * (0.3333333333333333 - 0.105 * TF / L2 * (1 - TF * TF * TF * TF / (192 * L2 * L2 * L2 * L2))));
                        tx = TF / TW * 0.07;
                        J = J + (tx * TW * TW * TW * TW);
                    }
                    J = 2 * J;
                }
                // Double channel, with BFB as the gap between the backs and the 22 axis at the gap
                // centre. The single-channel sums are doubled afterwards.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2C")
                {
                    Atop = BF * TF;
                    Aweb = (D - (TF + TF)) * TW;
                    Abot = Atop;
                    Area = Atop + Aweb + Abot;
                    Ytop = D - (TF / 2);
                    Yweb = (D - (TF + TF)) / 2 + TF;
                    Ybot = TF / 2;
                    Zbar = ((Ytop * Atop) + (Yweb * Aweb) + (Ybot * Abot)) / Area;
                    Xtop = BF / 2 + BFB / 2;
                    Xweb = TW / 2 + BFB / 2;
                    Xbot = BF / 2 + BFB / 2;
                    Ybar = 0;
                    Izz_top = (Math.Pow(TF, 3) * BF / 12) + (Atop * Math.Pow(Ytop - Zbar, 2));
                    Izz_web = (Math.Pow(D - (TF + TF), 3) * TW / 12) + (Aweb * Math.Pow(Yweb - Zbar, 2));
                    // Because the flanges are equal, the bottom flange reuses the top flange's
                    // inertia.
                    Izz_bot = Izz_top;
                    i33 = Izz_top + Izz_web + Izz_bot;
                    Iyy_top = (Math.Pow(BF, 3) * TF / 12) + (Atop * Math.Pow(Xtop - Ybar, 2));
                    Iyy_web = (Math.Pow(TW, 3) * (D - (TF + TF)) / 12) + (Aweb * Math.Pow(Xweb - Ybar, 2));
                    Iyy_bot = (Math.Pow(BF, 3) * TF / 12) + (Abot * Math.Pow(Xbot - Ybar, 2));
                    i22 = Iyy_top + Iyy_web + Iyy_bot;
                    i33 = 2 * i33;
                    i22 = 2 * i22;
                    Area = 2 * Area;
                    R33 = Math.Sqrt(i33 / Area);
                    R22 = Math.Sqrt(i22 / Area);
                    // Shear areas come directly from plate areas: AS2 is twice the full-depth web,
                    // AS3 twice both flanges. For D 0.2, TW 0.006, BF 0.1 and TF 0.01, these give
                    // 0.0024 and 0.004.
                    AS2 = 2 * (D * TW);
                    AS3 = 2 * (BF * TF + BF * TF);
                    S33POS = i33 / Zbar;
                    S33NEG = i33 / (D - Zbar);
                    // Both S22 values divide by BF + BFB/2, the distance from the gap centre to a
                    // flange tip.
                    S22NEG = i22 / (BF + BFB / 2);
                    S22POS = i22 / (BF + BFB / 2);
                    double H = D - TF - TF;
                    double C1 = D - Zbar;
                    Z33 = BF * TF * (C1 - TF / 2);
                    Z33 = Z33 + (TW * (C1 - TF) * (C1 - TF) / 2);
                    // Z33 is doubled once for the two halves about the centroid and once more for
                    // the pair of channels.
                    double ztop = Z33;
                    Z33 = ztop + ztop;
                    Z33 = 2 * Z33;
                    Z22 = 2 * ((2 * BF + BFB) * (2 * BF + BFB) * TF) / 4 + (2 * TW + BFB) * (2 * TW + BFB) * H / 4 - BFB * BFB * H / 4;
                    // As in the single channel, torsion is worked on half the depth. The result is
                    // then doubled for the halves and again for the pair.
                    D = D / 2;
                    H = D - TF;
                    double L2 = BF - TW;
                    double tx = 0;
                    if (TW <= TF)
                    {
                        J = BF * TF * TF * TF * (0.3333333333333333 - 0.21 * TF / BF * (1 - TF * TF * TF * TF / (12 * BF * BF * BF * BF)));
                        J = J + (H * TW * TW * TW * (0.3333333333333333 - 0.105 * TW / H * (1 - TW * TW * TW * TW / (192 * H * H * H * H))));
                        tx = TW / TF * 0.07;
                        J = J + (tx * TF * TF * TF * TF);
                    }
                    else
                    {
                        J = D * TW * TW * TW * (0.3333333333333333 - 0.21 * TW / D * (1 - TW * TW * TW * TW / (12 * D * D * D * D)));
                        J = J + (L2 * TF * TF * TF * (0.3333333333333333 - 0.105 * TF / L2 * (1 - TF * TF * TF * TF / (192 * L2 * L2 * L2 * L2))));
                        tx = TF / TW * 0.07;
                        J = J + (tx * TW * TW * TW * TW);
                    }
                    J = 2 * J;
                    J = 2 * J;
                }
                // The store's X and Y take the computed centroid offsets, replacing the half-width
                // and half-depth set during import.
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).X = Ybar;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Y = Zbar;
                // A stored value counts as missing only when it is exactly 0. For example, an
                // imported A of 0.1 stays even if the formula gives 0.0998.
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).A == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).A = Area;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).J == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).J = J;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I33 == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I33 = i33;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I22 == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I22 = i22;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS2 == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS2 = AS2;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS3 == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS3 = AS3;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33POS == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33POS = S33POS;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33NEG == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33NEG = S33NEG;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22POS == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22POS = S22POS;
                if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22NEG == 0) MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22NEG = S22NEG;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Z33 = Z33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Z22 = Z22;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).R33 = R33;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).R22 = R22;
                // OD and TDES are set to 0 for every designation.
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).OD = 0;
                MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).TDES = 0;
            }
        }

        /// <summary>
        /// Accepts only an existing file with an .ifc, .ifcxml or .ifczip extension, compared
        /// case-insensitively.
        /// </summary>
        private bool ValidateInput(string filePath, out string errorMessage)
        {
            // errorMessage stays null when the path is accepted.
            errorMessage = null;

            if (string.IsNullOrWhiteSpace(filePath))
            {
                errorMessage = GetLocalizedString("FileNotSpecified");
                return false;
            }

            // File.Exists also returns false for a directory or a path that cannot be accessed, so
            // those cases report FileNotExists too.
            if (!File.Exists(filePath))
            {
                errorMessage = GetLocalizedString("FileNotExists");
                return false;
            }

            // Only the last extension counts. For example, MODEL.IFC is accepted and model.ifc.bak
            // is rejected.
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".ifc" && extension != ".ifcxml" && extension != ".ifczip")
            {
                errorMessage = GetLocalizedString("InvalidFileFormat");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the import may go ahead. Unchanged files pass without a prompt. Yes
        /// passes only if the save reports it finished. No discards the changes. Cancel or closing
        /// the box stops the import.
        /// </summary>
        private bool HandleCurrentFileChanges()
        {
            // Only the value 1 means there are unsaved changes. Any other value skips the prompt.
            if (Myglobals.TheFileIsChanged != 1)
                return true;

            var result = ShowSaveChangesDialog();

            switch (result)
            {
                case DialogResult.Yes:
                    return SaveCurrentFile();
                case DialogResult.No:
                    return true;
                // Closing a Yes/No/Cancel box returns Cancel, so it also stops the import.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the raw button result for HandleCurrentFileChanges to interpret.
        /// </summary>
        private DialogResult ShowSaveChangesDialog()
        {
            string message = GetLocalizedString("SaveChangesQuestion");
            string title = GetLocalizedString("ApplicationTitle");

            return MessageBox.Show(message, title, MessageBoxButtons.YesNoCancel);
        }

        /// <summary>
        /// Any exception from saving is shown and counted as a failed save, which stops the import.
        /// </summary>
        private bool SaveCurrentFile()
        {
            try
            {
                // SaveReal reports completion through theSaveIsDone, not through a return value.
                _mainForm.SaveReal(0);
                return _mainForm.theSaveIsDone == 1;
            }
            catch
            {
                // The exception itself is discarded, and only the localized SaveFailed text is
                // shown.
                ShowErrorMessage(GetLocalizedString("SaveFailed"));
                return false;
            }
        }

        /// <summary>
        /// A new parser is made for each call with the shared options. Parse errors propagate to
        /// the catch blocks in Import.
        /// </summary>
        private IFCDataModel ParseIFCFile(string filePath)
        {
            var parser = new IFCParser(_options);
            return parser.Parse(filePath);
        }

        /// <summary>
        /// Counts products without building a model or touching any application state, so it can
        /// run before an import.
        /// </summary>
        public static IFCProductCounts Scan(string filePath)
        {
            // Static, so no importer instance, form or language settings are needed.
            return IFCParser.CountArchitecturalProducts(filePath);
        }

        /// <summary>
        /// Resets the undo mode and tool selection so that the imported model starts from a neutral
        /// editing state.
        /// </summary>
        private void InitializeStructuralModel()
        {
            // The global undo type and the form's combo box are both set to 0 so that they agree.
            Myglobals.UndoType = 0;
            _mainForm.UndoTypeCmb.SelectedIndex = 0;
            _mainForm.UnCheckAll();
            // After every tool is cleared, toolStripButton1 is checked as the active one.
            _mainForm.toolStripButton1.Checked = true;
        }

        /// <summary>
        /// A new builder is made for each call with the same options as the parser. Its result is
        /// the model that converToAMS reads.
        /// </summary>
        private StructuralModel BuildStructuralModel(IFCDataModel ifcData)
        {
            var builder = new StructuralModelBuilder(ifcData, _options);
            return builder.Build();
        }

        /// <summary>
        /// Redraws the plan, 3D and elevation views and writes the temp files. It then recentres
        /// only the windows that are shown. If nothing was built, nothing is redrawn.
        /// </summary>
        private void UpdateUI()
        {
            if (_structuralModel == null)
                return;


            DROWcls drow = new DROWcls();
            // The plan's levels, and the plan tabs' titles that name them, follow the imported
            // storeys.
            drow.CalculateGridPointReal();
            ViewHosting.DocumentViewService.RefreshTitlesOfKind(ViewHosting.ViewKind.Plan);
            // Plan, 3D and elevation are rendered in that order, after the grid points are
            // computed.
            drow.Render2d();
            drow.Render3d();
            drow.Renderelev();

            _mainForm.MakeTempFiles(true);

            // Each view is recentred only when its window flag is 1. The numbers 1, 2 and 3 passed
            // here go with the plan, 3D and elevation flags.
            if (Myglobals.ShowPlaneWindow == 1) _mainForm.MakeViewAtCenter(1);
            if (Myglobals.Show3DWindow == 1) _mainForm.MakeViewAtCenter(2);
            if (Myglobals.ShowEleveWindow == 1) _mainForm.MakeViewAtCenter(3);
        }

        /// <summary>
        /// Every lookup goes through the language settings given to the constructor.
        /// </summary>
        private string GetLocalizedString(string key)
        {
            return _language.GetString(key);
        }

        /// <summary>
        /// The box is modal and blocks until it is dismissed, so Import returns only after the user
        /// closes it.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            MessageBox.Show(
                message,
                GetLocalizedString("ErrorTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
    }
}
