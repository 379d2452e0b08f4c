using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>
    /// New, open and save of the .Amsf project file.
    ///
    /// The file is text, one value per line. It starts with the header line AMSF_PROJECT, the
    /// format version and the program version, then holds named blocks, each written as
    /// "BLOCK:name", the number of lines of the block and those lines, and ends with END. Every
    /// block keeps the line format of the helper that writes it (AmsProjectFileIO, the roof,
    /// railing, opening, sheet, time-history, shear-wall and footing helpers, PileFoundationFile,
    /// ...), and on open each block is handed to its reader on its own, so a reader that stops
    /// early or a block unknown to this version never shifts the blocks after it.
    /// The MODEL block holds every collection and setting of the structural model (the graphics,
    /// jaez, aamood, stair and strip lists behind this form's arrays included); SECTIONG holds the
    /// section-designer arrays of this form, GLOBALS the project data kept in Myglobals
    /// (ProjectGlobals) and GRIDS the counts of the grid lines and points kept in the model;
    /// SPECTRA and DIAPHRAGMS the response spectrum functions and the diaphragms, and TAIL ends
    /// with the plan underlays (PLANBG_V1). Blocks written by the dedicated helpers are read after
    /// MODEL, so their data wins where both hold the same item.
    /// </summary>
    public partial class MainForm
    {
        private const string ProjectFileHeader = "AMSF_PROJECT";
        private const int ProjectFileFormatVersion = 1;
        private const string ProjectFileFilter = "AMS project (*.Amsf)|*.Amsf|All files (*.*)|*.*";

        /// <summary>
        /// Project data that is kept in Myglobals rather than in the model store: reference
        /// levels, elevation definitions, stories, areas, meshing and release options and the
        /// roof drawing defaults. Names Myglobals does not have are skipped.
        /// </summary>
        private static readonly string[] ProjectGlobals =
        {
            "LevelNumbers", "LevelID", "LevelLevel", "LevelVisible",
            "elevNumbers", "elevGridLine", "elevPointNumbers", "elevPointName", "elevPointX", "elevPointY", "elevPointZ",
            "StoryNumbers", "StoryLevel", "StoryHight",
            "AriaNo", "AriaPointNo", "p1X", "p1Y", "AriaNoELEV", "AriaPointNoELEV", "p1XELEV", "p1YELEV", "p1XELEVR", "p1YELEVR", "p1ZELEVR",
            "MeshDictance", "MeshDictanceF", "MeshFramesbyLength", "MeshFrameslength", "MeshFramesnumber",
            "MeshType", "MeshTypeF", "MeshType1F", "MeshType2F", "NumberOfMeshLinesX", "NumberOfMeshLinesY", "ShellDrillingPenalty",
            "Autoreleasebeams", "AutoreleasebeamsT", "Autoreleasecolumns", "AutoreleasecolumnsT", "AutoreleasecolumnsZ",
            "ReleaseOnlySecondary1", "ReleaseOnlySecondary2", "SlabInternalRibs", "OrderBeamsFirst",
            "MergeArchWallCorners", "MergeArchWallCorners3D", "ElevationTollerance",
            "RoofDrawLevelOffset", "RoofDrawOffset", "RoofDrawReferenceStory", "RoofDrawSlopeDegrees",
            "StripsName", "StripsWidth"
        };

        /// <summary>
        /// Opens the project given on the command line, if any. Call once the window is created.
        /// </summary>
        public void OpenStartupProject()
        {
            if (string.IsNullOrEmpty(startupProjectPath)) return;
            bool headless = Program.HeadlessAnalyze || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AMS_EXPORT_E2K"));
            OpenProjectFile(headless ? 1 : 2, startupProjectPath);
        }

        /// <summary>
        /// Opens a project. hala 0 is the interactive File > Open: unsaved changes are offered for
        /// saving first, and an empty name asks for a file. Any other hala opens the named file
        /// without questions (start-up, headless and add-in use); hala 2 (the start-up project
        /// outside the headless modes) reports a file that can't be read as File > Open does.
        /// </summary>
        public void OpenProjectFile(int hala, string theFileName)
        {
            if (hala == 0)
            {
                if (!AskToSaveChanges()) return;
                if (string.IsNullOrEmpty(theFileName))
                {
                    using (var dlg = new OpenFileDialog())
                    {
                        dlg.Filter = ProjectFileFilter;
                        dlg.Title = "Open";
                        if (dlg.ShowDialog(this) != DialogResult.OK) return;
                        theFileName = dlg.FileName;
                    }
                }
            }
            if (string.IsNullOrEmpty(theFileName) || !File.Exists(theFileName))
            {
                if (hala == 0) MessageBox.Show(this, "The file was not found:\n" + theFileName, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            byte[] content;
            try
            {
                // A session copy sealed for analysis is unsealed with this session's key; a
                // session file from another session cannot be opened.
                if (SessionProjectStore.IsSessionFile(theFileName))
                {
                    content = SessionProjectStore.TryUnseal(theFileName);
                    if (content == null) throw new InvalidDataException("The session file cannot be opened in this session.");
                }
                else content = File.ReadAllBytes(theFileName);
            }
            catch (Exception ex)
            {
                if (hala != 1) MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A file that is not a project is refused before the open model is cleared.
            using (var head = new StreamReader(new MemoryStream(content), Encoding.UTF8))
                if (head.ReadLine() != ProjectFileHeader)
                {
                    if (hala != 1) MessageBox.Show(this, "The project could not be read:\nThis is not an AMS project file.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else Console.Error.WriteLine("AMS: project could not be read: This is not an AMS project file.");
                    return;
                }

            ClearModel();
            try
            {
                using (var sr = new StreamReader(new MemoryStream(content), Encoding.UTF8))
                    ReadProject(sr);
            }
            catch (Exception ex)
            {
                ClearModel();
                Myglobals.TheFileName = "";
                if (hala != 1) MessageBox.Show(this, "The project could not be read:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else Console.Error.WriteLine("AMS: project could not be read: " + ex.Message);
                return;
            }

            Myglobals.TheFileName = theFileName;
            Myglobals.TheFileIsChanged = 0;
            StructuralModelStore.Instance.Model.Metadata.FileName = theFileName;
            try { CableResults.LoadCompanion(theFileName); } catch { }
            UpdateProjectTitle();
            RefreshAfterProjectChange(true);
        }

        /// <summary>
        /// Writes the model to Myglobals.TheFileName. hala 1 is Save As and always asks for a
        /// name; hala 0 asks only when the project has no name yet. theSaveIsDone is 1 when the
        /// file was written completely. This is the save itself: the licence check belongs to
        /// the commands in front of it (SaveReal), the sealed analysis copy comes through here too.
        /// </summary>
        public void SaveProjectFile(int hala)
        {
            theSaveIsDone = 0;
            string fileName = Myglobals.TheFileName;
            if (hala == 1 || string.IsNullOrEmpty(fileName))
            {
                if (Program.HeadlessAnalyze) return;
                using (var dlg = new SaveFileDialog())
                {
                    dlg.Filter = ProjectFileFilter;
                    dlg.DefaultExt = "Amsf";
                    dlg.Title = hala == 1 ? "Save As" : "Save";
                    if (!string.IsNullOrEmpty(fileName)) dlg.FileName = Path.GetFileName(fileName);
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    fileName = dlg.FileName;
                }
            }

            // The file is written next to the target first and moved over it at the end, so a
            // failed save leaves the previous file as it was.
            string tempName = fileName + ".saving";
            try
            {
                StructuralModelStore.Instance.Model.Metadata.FileName = fileName;
                using (var sw = new StreamWriter(tempName, false, new UTF8Encoding(false)))
                    WriteProject(sw);
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                File.Move(tempName, fileName);
            }
            catch (Exception ex)
            {
                try { if (File.Exists(tempName)) File.Delete(tempName); } catch { }
                if (!Program.HeadlessAnalyze && !SessionProjectStore.IsInternalSave)
                    MessageBox.Show(this, "The project could not be saved:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Myglobals.TheFileName = fileName;
            theSaveIsDone = 1;
            // The sealed analysis copy is not the user's project, so it leaves the changed flag
            // and the title alone.
            if (SessionProjectStore.IsInternalSave) return;
            Myglobals.TheFileIsChanged = 0;
            try { CableResults.SaveCompanion(fileName); } catch { }
            UpdateProjectTitle();
        }

        /// <summary>
        /// File > Save (hala 0) and File > Save As (hala 1). Saving needs the licensed state;
        /// without it the save is refused with the licence message and theSaveIsDone stays 0.
        /// </summary>
        public void SaveReal(int hala)
        {
            theSaveIsDone = 0;
            if (!License.CanSaveOrExport())
            {
                License.ShowSaveBlocked(this);
                return;
            }
            // A sealed session copy is never the target of a user save; it gets a real name.
            if (SessionProjectStore.IsSessionPath(Myglobals.TheFileName)) hala = 1;
            SaveProjectFile(hala);
        }

        /// <summary>
        /// hala 0 starts a new empty project, hala 1 closes the project. Unsaved changes are
        /// offered for saving first; Cancel keeps the current project.
        /// </summary>
        public void MakeNewFile(int hala)
        {
            if (!AskToSaveChanges()) return;
            ClearModel();
            Myglobals.TheFileName = "";
            Myglobals.TheFileIsChanged = 0;
            UpdateProjectTitle();
            RefreshAfterProjectChange(hala == 0);
            // A new model opens on its default plan story, whatever story was shown before.
            Classes.ViewHosting.DocumentViewService.ApplyNewModelPlanAndCameraDefaults();
        }

        /// <summary>
        /// After a project was opened, started or closed: rebuilds the id lists and the plan's
        /// levels (and the plan tabs' titles that name them), enables the editing commands when
        /// a model is open, rebuilds the project explorer and redraws the open views.
        /// </summary>
        private void RefreshAfterProjectChange(bool modelOpen)
        {
            SetIDValues();
            SetIDValuesE();
            new DROWcls().CalculateGridPointReal();
            Classes.ViewHosting.DocumentViewService.RefreshTitlesOfKind(Classes.ViewHosting.ViewKind.Plan);
            EnableDisable(modelOpen);
            projectExplorer?.RefreshExplorer();
            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            RenderForm.ScheduleDeferredGdiViewsRefreshOnly();
        }

        /// <summary>
        /// Asks to save a changed project. False when the user cancels or the save did not
        /// happen.
        /// </summary>
        private bool AskToSaveChanges()
        {
            if (Myglobals.TheFileIsChanged != 1 || Program.HeadlessAnalyze) return true;
            var answer = MessageBox.Show(this, "Save changes to the current project?", Text,
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel) return false;
            if (answer == DialogResult.No) return true;
            SaveReal(0);
            return theSaveIsDone == 1;
        }

        private void UpdateProjectTitle()
        {
            string name = Myglobals.TheFileName;
            Text = string.IsNullOrEmpty(name) || SessionProjectStore.IsSessionPath(name)
                ? "MIBEZO" : "MIBEZO - " + Path.GetFileName(name);
        }

        /// <summary>Empties the model, this form's arrays and the side stores, and zeroes the counts.</summary>
        internal void ClearModel()
        {
            StructuralModelStore.Instance.Reset();
            LineObject.Reset(); CircleObject.Reset(); ArchObject.Reset(); EllipseObject.Reset();
            ArchEllipseObject.Reset(); TextObject.Reset(); DimensionObject.Reset(); RegionObject.Reset();
            LineObjectE.Reset(); CircleObjectE.Reset(); ArchObjectE.Reset(); EllipseObjectE.Reset();
            ArchEllipseObjectE.Reset(); TextObjectE.Reset(); DimensionObjectE.Reset(); RegionObjectE.Reset();
            // The story and elevation graphics kept aside for the closed project, and their cache files.
            ForSchemes.DiscardTransientGraphicSession();
            JaezElement.Reset(); AamoodElement.Reset(); StairElement.Reset(); StripElement.Reset(); ReinforcementLineG.Reset();
            // The plan's bar-group queries read slot 0 too, so it holds an empty bar.
            Array.Clear(BarG, 0, BarG.Length);
            BarG[0] = new BarsG();
            Array.Clear(MultiLineBarsG, 0, MultiLineBarsG.Length);
            Array.Clear(LineBarG, 0, LineBarG.Length);
            Array.Clear(RecShapeG, 0, RecShapeG.Length);
            Array.Clear(TeeShapeG, 0, TeeShapeG.Length);
            Array.Clear(FlangedWallShapeG, 0, FlangedWallShapeG.Length);
            Array.Clear(CircleShapeG, 0, CircleShapeG.Length);
            Array.Clear(CircleLineBarG, 0, CircleLineBarG.Length);
            Myglobals.BarsNumber = 0; Myglobals.RecBarsNumber = 0; Myglobals.LineBarsNumber = 0;
            Myglobals.RecShapeNumber = 0; Myglobals.TeeShapeNumber = 0; Myglobals.FlangedWallShapeNumber = 0;
            Myglobals.CircleShapeNumber = 0; Myglobals.CircleBarsNumber = 0;
            // Reference levels, elevation definitions, the chosen elevation and areas kept in
            // Myglobals and the grid counts belong to the project too.
            Myglobals.LevelNumbers = 0; Myglobals.elevNumbers = 0; Myglobals.AriaNo = 0; Myglobals.AriaNoELEV = 0;
            Myglobals.Selectedelev = 0; Myglobals.SelectedelevN = 0;
            GridLine.OnX = 0; GridLine.OnY = 0; GridLine.OnXY = 0; GridPoint.Number2d = 0; GridPoint.Number3d = 0;
            Spectrum.Number = 0; Diaphragms.Number = 0;
            // The optional tail stores (link elements, tags, piles, survey points, add-in data,
            // plan underlays) are reset by their reader when it gets no stream.
            AmsProjectFileIO.TryReadOptionalTailBlocks(null);
            SlabOpeningStore.Clear(); WallOpeningStore.Clear();
            ClearIdLists();
            // The counters of materials, sections, load patterns, wall and slab sections, ...
            // follow the emptied store too.
            LegacyModelBridge.AlignAllLegacyCountersFromStore();
            SyncModelCounts();
            // The sheets after the counters: their reset rebuilds the explorer, which lists by them.
            DrawingSheetStore.Reset();
            theSaveIsDone = 0;
            SelectedFlangedWallShape = 0; SelectedRecBar = 0; SelectedRecBar1 = 0; SelectedRecBar2 = 0; SelectedRecBar3 = 0;
            // The section the frame tool and the Section Designer take belongs to the old model,
            // and so do the combinations picked for the frame design.
            Section.SelectedToDraw = 0;
            FrameConcreteDesignModel.DesignLoadsCombinationNumber = 0;
            // So do the analysis, its diagrams, the shown loads and the lock on editing.
            DropAnalysis();
        }

        /// <summary>
        /// Sets the legacy counters that are plain numbers from the collections they count.
        /// </summary>
        private void SyncModelCounts()
        {
            var m = StructuralModelStore.Instance.Model;
            Joint.Number = m.Joints.Count;
            Frame.Number = m.FrameElements.Count;
            Jaez.Number = m.Jaezes.Count;
            Aamood.Number = m.Aamoods.Count;
            Strip.Number = m.Strips.Count;
            SurfaceShell.Number = m.SurfaceShellFaces.Count;
            SurfaceFrame.Number = m.SurfaceFrameFaces.Count;
            SurfaceArchWall.Number = m.SurfaceArchWallFaces.Count;
            SurfaceStair.Number = m.SurfaceStairFaces.Count;
            SurfaceRoof.Number = m.SurfaceRoofFaces.Count;
            ShellMesh.Number = m.ShellMeshElements.Count;
            JointMesh.Number = m.JointMeshNodes.Count;
            JointPlan.Number = m.JointPlanPoints.Count;
            JointSEC.Number = m.JointSecPoints.Count;
            Myglobals.LineObjectNumber = m.GraphicLines.Count;
            Myglobals.CircleObjectNumber = m.GraphicCircles.Count;
            Myglobals.ArchObjectNumber = m.GraphicArches.Count;
            Myglobals.EllipseObjectNumber = m.GraphicEllipses.Count;
            Myglobals.ArchEllipseObjectNumber = m.GraphicArchEllipses.Count;
            Myglobals.TextObjectNumber = m.GraphicTexts.Count;
            Myglobals.DimensionObjectNumber = m.GraphicDimensions.Count;
            Myglobals.RegionObjectNumber = m.GraphicRegions.Count;
            Myglobals.LineObjectNumberE = m.GraphicLinesE.Count;
            Myglobals.CircleObjectNumberE = m.GraphicCirclesE.Count;
            Myglobals.ArchObjectNumberE = m.GraphicArchesE.Count;
            Myglobals.EllipseObjectNumberE = m.GraphicEllipsesE.Count;
            Myglobals.ArchEllipseObjectNumberE = m.GraphicArchEllipsesE.Count;
            Myglobals.TextObjectNumberE = m.GraphicTextsE.Count;
            Myglobals.DimensionObjectNumberE = m.GraphicDimensionsE.Count;
            Myglobals.RegionObjectNumberE = m.GraphicRegionsE.Count;
            Myglobals.ReinforcementLineNumber = m.ReinforcementLinesG.Count;
        }

        // ------------------------------------------------------------------------------------
        //  Writing
        // ------------------------------------------------------------------------------------

        private void WriteProject(StreamWriter sw)
        {
            sw.WriteLine(ProjectFileHeader);
            sw.WriteLine(ProjectFileFormatVersion.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine(thisVersion ?? "");

            WriteBlock(sw, "MODEL", w => ProjectObjectText.WriteModel(w, StructuralModelStore.Instance.Model));
            WriteBlock(sw, "SECTIONG", WriteSectionDesignerArrays);
            WriteBlock(sw, "GLOBALS", w => ProjectObjectText.WriteStatics(w, typeof(Myglobals), ProjectGlobals));
            WriteBlock(sw, "GRIDS", w =>
            {
                ProjectObjectText.WriteStatics(w, typeof(GridLine), new[] { "OnX", "OnY", "OnXY" });
                ProjectObjectText.WriteStatics(w, typeof(GridPoint), new[] { "Number2d", "Number3d" });
            });
            // Area springs, link properties and cable definitions, followed by the mass source
            // name, in the order ReadAreaSpringBlockThenMassSourceName takes them.
            WriteBlock(sw, "SPRINGS_LINKS_CABLES", w =>
            {
                AmsProjectFileIO.WriteAreaSpringBlock(w);
                AmsProjectFileIO.WriteLinkPropertyBlock(w);
                AmsProjectFileIO.WriteCableDefinitionBlock(w);
                w.WriteLine(StructuralModelStore.Instance.Model.MassSourceSettings.Name ?? "");
            });
            WriteBlock(sw, "FRAMEHINGES", AmsProjectFileIO.WriteFrameHingePropertyBlock);
            WriteBlock(sw, "ROOF", RoofProjectFileIo.WriteToProject);
            WriteBlock(sw, "RAILING", RailingProjectFileIo.WriteToProject);
            WriteBlock(sw, "ARCHOPENING", ArchOpeningSupport.WriteToProject);
            int walls = StructuralModelStore.Instance.Model.ShellArchElements.Count;
            WriteBlock(sw, "ARCHWALLLEVELS", w =>
            {
                w.WriteLine(walls.ToString(CultureInfo.InvariantCulture));
                ArchWallLevelBinding.WriteBlock(w, walls);
            });
            WriteBlock(sw, "WALLOPENING", WallOpeningStore.WriteToProject);
            WriteBlock(sw, "SLABOPENING", SlabOpeningStore.WriteToProject);
            WriteBlock(sw, "TRANSFERSLAB", SlabLoadTransferEngine.WriteTransferSlabMethod);
            WriteBlock(sw, "TIMEHISTORY", TimeHistory.WriteBlock);
            WriteBlock(sw, "SPECTRA", Spectrum.WriteBlock);
            WriteBlock(sw, "DIAPHRAGMS", Diaphragms.WriteBlock);
            WriteBlock(sw, "SHEETS", DrawingSheetProjectFileIo.WriteToProject);
            WriteBlock(sw, "SHEARWALLDESIGN", global::MIBEZO.ShearWallDesigner.ShearWallDesignProjectFileIo.WriteToProject);
            WriteBlock(sw, "SHEARWALLREBAR", ShearWallRebarProjectFileIo.WriteToProject);
            WriteBlock(sw, "FOOTINGSETTLEMENT", FootingSettlementProjectFileIo.WriteToProject);
            // The optional tail blocks, in the tagged form TryReadOptionalTailBlocks reads.
            WriteBlock(sw, "TAIL", w =>
            {
                AmsProjectFileIO.WriteLinkElementBlock(w);
                ElementTagStore.Write(w);
                PileFoundationFile.Write(w);
                CheckerboardLiveLoad.WriteOption(w);
                SurveyPointStore.Write(w);
                AddInDataStore.Write(w);
                MIBEZO.Classes.PlanView.PlanUnderlayStore.Write(w);
            });
            sw.WriteLine("END");
        }

        /// <summary>Runs a block writer into memory and writes its name, line count and lines.</summary>
        private static void WriteBlock(StreamWriter sw, string name, Action<StreamWriter> writer)
        {
            var ms = new MemoryStream();
            using (var inner = new StreamWriter(ms, new UTF8Encoding(false)))
                writer(inner);
            var lines = new List<string>();
            using (var sr = new StreamReader(new MemoryStream(ms.ToArray()), Encoding.UTF8))
            {
                string line;
                while ((line = sr.ReadLine()) != null) lines.Add(line);
            }
            sw.WriteLine("BLOCK:" + name);
            sw.WriteLine(lines.Count.ToString(CultureInfo.InvariantCulture));
            foreach (string line in lines) sw.WriteLine(line);
        }

        private void WriteSectionDesignerArrays(StreamWriter w)
        {
            WriteArrayPart(w, BarG, Myglobals.BarsNumber);
            WriteArrayPart(w, MultiLineBarsG, Myglobals.RecBarsNumber);
            WriteArrayPart(w, LineBarG, Myglobals.LineBarsNumber);
            WriteArrayPart(w, RecShapeG, Myglobals.RecShapeNumber);
            WriteArrayPart(w, TeeShapeG, Myglobals.TeeShapeNumber);
            WriteArrayPart(w, FlangedWallShapeG, Myglobals.FlangedWallShapeNumber);
            WriteArrayPart(w, CircleShapeG, Myglobals.CircleShapeNumber);
            WriteArrayPart(w, CircleLineBarG, Myglobals.CircleBarsNumber);
            // The sections' circles, flanged walls and tees with their outline points, which the
            // MODEL block leaves out and the designer draws from.
            StructuralSectionDesigner.WriteOptionalExtendedBlock(w, Section.Number);
        }

        /// <summary>Writes the count and slots 1..count of one section-designer array.</summary>
        private static void WriteArrayPart<T>(StreamWriter w, T[] items, int count) where T : class
        {
            if (count < 0) count = 0;
            if (count > items.Length - 1) count = items.Length - 1;
            w.WriteLine(count.ToString(CultureInfo.InvariantCulture));
            for (int i = 1; i <= count; i++) ProjectObjectText.WriteValue(w, items[i], typeof(T), 0);
        }

        // ------------------------------------------------------------------------------------
        //  Reading
        // ------------------------------------------------------------------------------------

        private void ReadProject(StreamReader sr)
        {
            if (sr.ReadLine() != ProjectFileHeader)
                throw new InvalidDataException("This is not an AMS project file.");
            int version;
            if (!int.TryParse(sr.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out version) || version < 1)
                throw new InvalidDataException("The project file version is not valid.");
            if (version > ProjectFileFormatVersion)
                throw new InvalidDataException("The project was saved by a newer version of the program.");
            sr.ReadLine(); // program version that wrote the file

            var blocks = new Dictionary<string, string[]>(StringComparer.Ordinal);
            while (true)
            {
                string head = sr.ReadLine();
                if (head == null || head == "END") break;
                if (!head.StartsWith("BLOCK:", StringComparison.Ordinal))
                    throw new InvalidDataException("Unexpected line in the project file: " + head);
                int n;
                if (!int.TryParse(sr.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) || n < 0)
                    throw new InvalidDataException("Bad line count in block " + head.Substring(6) + ".");
                var lines = new string[n];
                for (int i = 0; i < n; i++)
                {
                    lines[i] = sr.ReadLine();
                    if (lines[i] == null) throw new InvalidDataException("The project file ends inside block " + head.Substring(6) + ".");
                }
                blocks[head.Substring(6)] = lines;
            }

            // The model comes first: the blocks after it refer to its walls, joints and stories.
            ReadBlock(blocks, "MODEL", r => ProjectObjectText.ReadModel(r, StructuralModelStore.Instance.Model));
            LegacyModelBridge.AlignAllLegacyCountersFromStore();
            SyncModelCounts();
            ReadBlock(blocks, "SECTIONG", ReadSectionDesignerArrays);
            ReadBlock(blocks, "GLOBALS", r => ProjectObjectText.ReadStatics(r, typeof(Myglobals)));
            ReadBlock(blocks, "GRIDS", r =>
            {
                ProjectObjectText.ReadStatics(r, typeof(GridLine));
                ProjectObjectText.ReadStatics(r, typeof(GridPoint));
            });
            ReadBlock(blocks, "SPRINGS_LINKS_CABLES", r =>
            {
                string massSourceName = AmsProjectFileIO.ReadAreaSpringBlockThenMassSourceName(new AmsProjectFileIO.PushbackLineReader(r));
                if (massSourceName != null) StructuralModelStore.Instance.Model.MassSourceSettings.Name = massSourceName;
            });
            ReadBlock(blocks, "FRAMEHINGES", AmsProjectFileIO.ReadFrameHingePropertyBlock);
            ReadBlock(blocks, "ROOF", RoofProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "RAILING", RailingProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "ARCHOPENING", ArchOpeningSupport.TryReadFromProject);
            ReadBlock(blocks, "ARCHWALLLEVELS", r =>
            {
                int walls;
                if (int.TryParse(r.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out walls) && walls > 0)
                    ArchWallLevelBinding.ReadBlock(r, walls);
            });
            ReadBlock(blocks, "WALLOPENING", WallOpeningStore.TryReadFromProject);
            ReadBlock(blocks, "SLABOPENING", SlabOpeningStore.TryReadFromProject);
            ReadBlock(blocks, "TRANSFERSLAB", SlabLoadTransferEngine.TryReadTransferSlabMethod);
            ReadBlock(blocks, "TIMEHISTORY", TimeHistory.ReadBlock);
            ReadBlock(blocks, "SPECTRA", Spectrum.ReadBlock);
            ReadBlock(blocks, "DIAPHRAGMS", Diaphragms.ReadBlock);
            ReadBlock(blocks, "SHEETS", DrawingSheetProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "SHEARWALLDESIGN", global::MIBEZO.ShearWallDesigner.ShearWallDesignProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "SHEARWALLREBAR", ShearWallRebarProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "FOOTINGSETTLEMENT", FootingSettlementProjectFileIo.TryReadFromProject);
            ReadBlock(blocks, "TAIL", AmsProjectFileIO.TryReadOptionalTailBlocks);
            SyncModelCounts();
            ClearIdLists();
        }

        /// <summary>
        /// Hands one block to its reader over a stream of only its lines. A missing block leaves
        /// the cleared state; the MODEL block must read, the others fail on their own.
        /// </summary>
        private static void ReadBlock(Dictionary<string, string[]> blocks, string name, Action<StreamReader> reader)
        {
            string[] lines;
            if (!blocks.TryGetValue(name, out lines)) return;
            var text = new StringBuilder();
            foreach (string line in lines) text.Append(line).Append('\n');
            using (var sr = new StreamReader(new MemoryStream(new UTF8Encoding(false).GetBytes(text.ToString())), Encoding.UTF8))
            {
                if (name == "MODEL") { reader(sr); return; }
                try { reader(sr); }
                catch (Exception ex) { Console.Error.WriteLine("AMS: project block " + name + " skipped: " + ex.Message); }
            }
        }

        private void ReadSectionDesignerArrays(StreamReader r)
        {
            Myglobals.BarsNumber = ReadArrayPart(r, BarG);
            Myglobals.RecBarsNumber = ReadArrayPart(r, MultiLineBarsG);
            Myglobals.LineBarsNumber = ReadArrayPart(r, LineBarG);
            Myglobals.RecShapeNumber = ReadArrayPart(r, RecShapeG);
            Myglobals.TeeShapeNumber = ReadArrayPart(r, TeeShapeG);
            Myglobals.FlangedWallShapeNumber = ReadArrayPart(r, FlangedWallShapeG);
            Myglobals.CircleShapeNumber = ReadArrayPart(r, CircleShapeG);
            Myglobals.CircleBarsNumber = ReadArrayPart(r, CircleLineBarG);
            StructuralSectionDesigner.ReadOptionalExtendedBlockThenNextLine(new AmsProjectFileIO.PushbackLineReader(r), Section.Number);
            // The designer opens a section from its draft.
            for (int i = 1; i <= Section.Number; i++) SectionStoreAccess.EnsureSection(i).DraftDesigner.CopyExtendedShapesFrom(SectionStoreAccess.EnsureSection(i).Designer);
        }

        private static int ReadArrayPart<T>(StreamReader r, T[] items) where T : class
        {
            int count;
            if (!int.TryParse(r.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count < 0) return 0;
            for (int i = 1; i <= count; i++)
            {
                var item = ProjectObjectText.ReadValue(r, typeof(T), null, 0) as T;
                if (i < items.Length) items[i] = item;
            }
            return Math.Min(count, items.Length - 1);
        }

        /// <summary>
        /// Self-describing line form of object graphs, used for the MODEL and SECTIONG blocks.
        /// Each value starts with a kind letter: N null, V scalar text, A list or one-dimensional
        /// array with its count, M multi-dimensional array with its lengths, D dictionary with its
        /// count, O object with its type name and member count, followed by member name and value
        /// pairs. Members are the public fields and the public read/write properties; get-only
        /// list properties are refilled in place. Names that a later version does not know are
        /// skipped, members missing from an older file keep their defaults.
        /// </summary>
        private static class ProjectObjectText
        {
            private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
            private const int MaxDepth = 16;
            private static readonly Dictionary<Type, List<MemberInfo>> MembersCache = new Dictionary<Type, List<MemberInfo>>();
            private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

            /// <summary>
            /// Writes each entity collection and each settings object of the model under its
            /// property name.
            /// </summary>
            public static void WriteModel(TextWriter w, StructuralModel model)
            {
                var props = typeof(StructuralModel).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                    .OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
                w.WriteLine(props.Count.ToString(Inv));
                foreach (var p in props)
                {
                    w.WriteLine(p.Name);
                    WriteValue(w, p.GetValue(model, null), p.PropertyType, 0);
                }
            }

            /// <summary>Writes the named public static fields of a class, under their names.</summary>
            public static void WriteStatics(TextWriter w, Type owner, IEnumerable<string> names)
            {
                var fields = names.Select(n => owner.GetField(n, BindingFlags.Public | BindingFlags.Static))
                    .Where(f => f != null && !f.IsLiteral && !f.IsInitOnly).ToList();
                w.WriteLine(fields.Count.ToString(Inv));
                foreach (var f in fields)
                {
                    w.WriteLine(f.Name);
                    WriteValue(w, f.GetValue(null), f.FieldType, 0);
                }
            }

            public static void ReadStatics(TextReader r, Type owner)
            {
                int n = ReadCount(r.ReadLine(), 'C');
                for (int i = 0; i < n; i++)
                {
                    var f = owner.GetField(r.ReadLine() ?? "", BindingFlags.Public | BindingFlags.Static);
                    if (f == null || f.IsLiteral || f.IsInitOnly) { SkipValue(r); continue; }
                    object v = ReadValue(r, f.FieldType, null, 0);
                    if (v != null || !f.FieldType.IsValueType) f.SetValue(null, v);
                }
            }

            public static void ReadModel(TextReader r, StructuralModel model)
            {
                int n = ReadCount(r.ReadLine(), 'C');
                for (int i = 0; i < n; i++)
                {
                    string name = r.ReadLine();
                    var p = typeof(StructuralModel).GetProperty(name ?? "", BindingFlags.Public | BindingFlags.Instance);
                    if (p == null || p.GetIndexParameters().Length != 0) { SkipValue(r); continue; }
                    object existing = p.GetValue(model, null);
                    object value = ReadValue(r, p.PropertyType, existing, 0);
                    if (p.CanWrite && p.GetSetMethod() != null && !ReferenceEquals(value, existing) && value != null)
                        p.SetValue(model, value, null);
                }
            }

            private static int ReadCount(string line, char kind)
            {
                string t = line ?? "";
                if (kind != 'C')
                {
                    if (t.Length == 0 || t[0] != kind) throw new InvalidDataException("Expected '" + kind + "' in the project file, found: " + t);
                    t = t.Substring(1);
                }
                int n;
                if (!int.TryParse(t, NumberStyles.Integer, Inv, out n) || n < 0)
                    throw new InvalidDataException("Bad count in the project file: " + line);
                return n;
            }

            public static void WriteValue(TextWriter w, object value, Type declared, int depth)
            {
                if (value == null || depth > MaxDepth) { w.WriteLine("N"); return; }
                Type t = value.GetType();
                if (IsScalar(t)) { w.WriteLine("V" + ScalarToText(value)); return; }
                if (t.IsArray)
                {
                    var arr = (Array)value;
                    Type et = t.GetElementType();
                    if (arr.Rank == 1)
                    {
                        w.WriteLine("A" + arr.Length.ToString(Inv));
                        foreach (object item in arr) WriteValue(w, item, et, depth + 1);
                    }
                    else
                    {
                        var lengths = new string[arr.Rank];
                        for (int d = 0; d < arr.Rank; d++) lengths[d] = arr.GetLength(d).ToString(Inv);
                        w.WriteLine("M" + string.Join(",", lengths));
                        // Array enumeration runs in row-major order, the order Fill reads back.
                        foreach (object item in arr) WriteValue(w, item, et, depth + 1);
                    }
                    return;
                }
                if (value is IDictionary dict)
                {
                    Type[] kv = DictionaryTypes(t);
                    w.WriteLine("D" + dict.Count.ToString(Inv));
                    foreach (DictionaryEntry e in dict)
                    {
                        WriteValue(w, e.Key, kv[0], depth + 1);
                        WriteValue(w, e.Value, kv[1], depth + 1);
                    }
                    return;
                }
                Type itemType = CollectionItemType(t);
                if (itemType != null)
                {
                    var items = ((IEnumerable)value).Cast<object>().ToList();
                    w.WriteLine("A" + items.Count.ToString(Inv));
                    foreach (object item in items) WriteValue(w, item, itemType, depth + 1);
                    return;
                }
                var members = MembersOf(t);
                w.WriteLine("O" + t.FullName + "|" + members.Count.ToString(Inv));
                foreach (var m in members)
                {
                    object mv;
                    try { mv = GetMember(m, value); }
                    catch { mv = null; }
                    w.WriteLine(m.Name);
                    WriteValue(w, mv, MemberType(m), depth + 1);
                }
            }

            /// <summary>
            /// Reads one value of the declared type. A list or object already held by the owner
            /// (existing) is filled in place and returned, so get-only members keep their instance.
            /// </summary>
            public static object ReadValue(TextReader r, Type declared, object existing, int depth)
            {
                string head = r.ReadLine();
                if (head == null) throw new InvalidDataException("The project file ends inside a value.");
                if (head.Length == 0) throw new InvalidDataException("Empty value line in the project file.");
                switch (head[0])
                {
                    case 'N':
                        return null;
                    case 'V':
                        return TextToScalar(head.Substring(1), declared);
                    case 'A':
                        return ReadList(r, ReadCount(head, 'A'), declared, existing, depth);
                    case 'M':
                        return ReadMultiArray(r, head.Substring(1), declared, depth);
                    case 'D':
                        return ReadDictionary(r, ReadCount(head, 'D'), declared, existing, depth);
                    case 'O':
                        return ReadObject(r, head.Substring(1), declared, existing, depth);
                }
                throw new InvalidDataException("Unknown value in the project file: " + head);
            }

            /// <summary>Consumes one value without keeping it.</summary>
            private static void SkipValue(TextReader r)
            {
                string head = r.ReadLine() ?? throw new InvalidDataException("The project file ends inside a value.");
                if (head.Length == 0) return;
                switch (head[0])
                {
                    case 'A':
                        for (int i = ReadCount(head, 'A'); i > 0; i--) SkipValue(r);
                        break;
                    case 'M':
                        long total = 1;
                        foreach (string s in head.Substring(1).Split(',')) total *= int.Parse(s, Inv);
                        for (long i = 0; i < total; i++) SkipValue(r);
                        break;
                    case 'D':
                        for (int i = ReadCount(head, 'D') * 2; i > 0; i--) SkipValue(r);
                        break;
                    case 'O':
                        int bar = head.LastIndexOf('|');
                        int n = int.Parse(head.Substring(bar + 1), Inv);
                        for (int i = 0; i < n; i++) { r.ReadLine(); SkipValue(r); }
                        break;
                }
            }

            private static object ReadList(TextReader r, int count, Type declared, object existing, int depth)
            {
                if (declared.IsArray && declared.GetArrayRank() == 1)
                {
                    Type et = declared.GetElementType();
                    var arr = Array.CreateInstance(et, count);
                    for (int i = 0; i < count; i++)
                    {
                        object v = ReadValue(r, et, null, depth + 1);
                        if (v != null || !et.IsValueType) arr.SetValue(v, i);
                    }
                    return arr;
                }
                Type itemType = CollectionItemType(declared) ?? CollectionItemType(existing?.GetType() ?? typeof(object)) ?? typeof(object);
                object target = existing;
                if (target == null)
                {
                    Type concrete = declared;
                    if (declared.IsInterface || declared.IsAbstract) concrete = typeof(List<>).MakeGenericType(itemType);
                    target = Activator.CreateInstance(concrete);
                }
                MethodInfo clear = target.GetType().GetMethod("Clear", Type.EmptyTypes);
                MethodInfo add = target.GetType().GetMethod("Add", new[] { itemType });
                clear?.Invoke(target, null);
                for (int i = 0; i < count; i++)
                {
                    object v = ReadValue(r, itemType, null, depth + 1);
                    // The model collections do not take null; an empty item keeps the numbering.
                    if (v == null && typeof(IStructuralEntity).IsAssignableFrom(itemType)) v = TryCreate(itemType);
                    if (v is IStructuralEntity entity) entity.Index = 0;
                    if (add != null && (v != null || !itemType.IsValueType)) add.Invoke(target, new[] { v });
                }
                return target;
            }

            private static object ReadMultiArray(TextReader r, string lengthsText, Type declared, int depth)
            {
                int[] lengths = lengthsText.Split(',').Select(s => int.Parse(s, Inv)).ToArray();
                Type et = declared.IsArray ? declared.GetElementType() : typeof(object);
                Array arr = declared.IsArray && declared.GetArrayRank() == lengths.Length
                    ? Array.CreateInstance(et, lengths) : null;
                long total = 1;
                foreach (int l in lengths) total *= l;
                var index = new int[lengths.Length];
                for (long i = 0; i < total; i++)
                {
                    object v = ReadValue(r, et, null, depth + 1);
                    if (arr != null && (v != null || !et.IsValueType)) arr.SetValue(v, index);
                    // Row-major step: the last index runs fastest.
                    for (int d = lengths.Length - 1; d >= 0; d--)
                    {
                        if (++index[d] < lengths[d]) break;
                        index[d] = 0;
                    }
                }
                return arr;
            }

            private static object ReadDictionary(TextReader r, int count, Type declared, object existing, int depth)
            {
                Type concrete = existing?.GetType() ?? declared;
                Type[] kv = DictionaryTypes(concrete);
                if (existing == null && (concrete.IsInterface || concrete.IsAbstract))
                    concrete = typeof(Dictionary<,>).MakeGenericType(kv);
                var dict = (IDictionary)(existing ?? Activator.CreateInstance(concrete));
                dict.Clear();
                for (int i = 0; i < count; i++)
                {
                    object k = ReadValue(r, kv[0], null, depth + 1);
                    object v = ReadValue(r, kv[1], null, depth + 1);
                    if (k != null) dict[k] = v;
                }
                return dict;
            }

            private static object ReadObject(TextReader r, string head, Type declared, object existing, int depth)
            {
                int bar = head.LastIndexOf('|');
                if (bar < 0) throw new InvalidDataException("Bad object line in the project file: " + head);
                string typeName = head.Substring(0, bar);
                int n = int.Parse(head.Substring(bar + 1), Inv);
                Type t = ResolveType(typeName);
                object target = null;
                if (t != null && declared.IsAssignableFrom(t))
                    target = existing != null && existing.GetType() == t ? existing : TryCreate(t);
                if (target == null)
                {
                    for (int i = 0; i < n; i++) { r.ReadLine(); SkipValue(r); }
                    return existing;
                }
                var byName = MembersOf(t).ToDictionary(m => m.Name, StringComparer.Ordinal);
                for (int i = 0; i < n; i++)
                {
                    string name = r.ReadLine();
                    MemberInfo m;
                    if (name == null || !byName.TryGetValue(name, out m)) { SkipValue(r); continue; }
                    object current = null;
                    Type mt = MemberType(m);
                    if (!IsScalar(mt)) { try { current = GetMember(m, target); } catch { current = null; } }
                    object v = ReadValue(r, mt, current, depth + 1);
                    // A list or object filled in place is already in the owner; a struct came back
                    // as a copy and is set below.
                    if (ReferenceEquals(v, current) && current != null && !mt.IsValueType) continue;
                    if (!CanSet(m)) continue;
                    if (v == null && mt.IsValueType && Nullable.GetUnderlyingType(mt) == null) continue;
                    try { SetMember(m, target, v); } catch { }
                }
                return target;
            }

            private static object TryCreate(Type t)
            {
                try { return Activator.CreateInstance(t, true); }
                catch { return null; }
            }

            private static Type ResolveType(string name)
            {
                Type t;
                if (TypeCache.TryGetValue(name, out t)) return t;
                t = typeof(MainForm).Assembly.GetType(name, false) ?? Type.GetType(name, false);
                if (t == null)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        if ((t = asm.GetType(name, false)) != null) break;
                TypeCache[name] = t;
                return t;
            }

            private static bool IsScalar(Type t)
            {
                t = Nullable.GetUnderlyingType(t) ?? t;
                return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                    || t == typeof(Guid) || t == typeof(TimeSpan) || t == typeof(System.Drawing.Color);
            }

            private static string ScalarToText(object v)
            {
                switch (v)
                {
                    case string s: return Escape(s);
                    case double d: return d.ToString("R", Inv);
                    case float f: return f.ToString("R", Inv);
                    case DateTime dt: return dt.ToString("o", Inv);
                    case System.Drawing.Color c: return c.ToArgb().ToString(Inv);
                    case char ch: return ((int)ch).ToString(Inv);
                    case IFormattable fm: return fm.ToString(null, Inv);
                }
                return Convert.ToString(v, Inv);
            }

            private static object TextToScalar(string text, Type declared)
            {
                Type t = Nullable.GetUnderlyingType(declared) ?? declared;
                try
                {
                    if (t == typeof(string) || t == typeof(object)) return Unescape(text);
                    if (t.IsEnum) return Enum.Parse(t, text);
                    if (t == typeof(bool)) return bool.Parse(text);
                    if (t == typeof(char)) return (char)int.Parse(text, Inv);
                    if (t == typeof(DateTime)) return DateTime.Parse(text, Inv, DateTimeStyles.RoundtripKind);
                    if (t == typeof(Guid)) return Guid.Parse(text);
                    if (t == typeof(TimeSpan)) return TimeSpan.Parse(text, Inv);
                    if (t == typeof(System.Drawing.Color)) return System.Drawing.Color.FromArgb(int.Parse(text, Inv));
                    if (t == typeof(double)) return double.Parse(text, NumberStyles.Float, Inv);
                    if (t == typeof(float)) return float.Parse(text, NumberStyles.Float, Inv);
                    return Convert.ChangeType(text, t, Inv);
                }
                catch (Exception) when (t.IsValueType)
                {
                    // A value this version cannot parse (an enum name that no longer exists, say)
                    // leaves the member at its default.
                    return null;
                }
            }

            private static string Escape(string s)
            {
                return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
            }

            private static string Unescape(string s)
            {
                if (s.IndexOf('\\') < 0) return s;
                var b = new StringBuilder(s.Length);
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    if (c == '\\' && i + 1 < s.Length)
                    {
                        char e = s[++i];
                        b.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e);
                    }
                    else b.Append(c);
                }
                return b.ToString();
            }

            private static Type[] DictionaryTypes(Type t)
            {
                foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                        return i.GetGenericArguments();
                return new[] { typeof(object), typeof(object) };
            }

            /// <summary>
            /// Item type of a list-like type: an IList&lt;T&gt;, ICollection&lt;T&gt; or any
            /// IEnumerable&lt;T&gt; with public Clear() and Add(T), like the model's indexed
            /// entity collections. Null for anything else.
            /// </summary>
            private static Type CollectionItemType(Type t)
            {
                if (t == typeof(string) || t.IsArray || typeof(IDictionary).IsAssignableFrom(t)) return null;
                foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
                {
                    if (!i.IsGenericType || i.GetGenericTypeDefinition() != typeof(IEnumerable<>)) continue;
                    Type item = i.GetGenericArguments()[0];
                    if (t.IsInterface) return item;
                    if (t.GetMethod("Clear", Type.EmptyTypes) != null && t.GetMethod("Add", new[] { item }) != null) return item;
                }
                return null;
            }

            private static List<MemberInfo> MembersOf(Type t)
            {
                List<MemberInfo> list;
                lock (MembersCache)
                {
                    if (MembersCache.TryGetValue(t, out list)) return list;
                    var byName = new Dictionary<string, MemberInfo>(StringComparer.Ordinal);
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                        if (!f.IsLiteral && IsStorable(f.FieldType) && !f.IsDefined(typeof(NonSerializedAttribute), true))
                            KeepMostDerived(byName, f);
                    foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (p.GetIndexParameters().Length != 0 || p.GetGetMethod() == null || !IsStorable(p.PropertyType)) continue;
                        bool settable = p.GetSetMethod() != null;
                        // A get-only list is kept when it can be refilled in place.
                        bool fillable = !settable && !IsScalar(p.PropertyType) && !p.PropertyType.IsArray
                            && (CollectionItemType(p.PropertyType) != null || typeof(IDictionary).IsAssignableFrom(p.PropertyType));
                        if (settable || fillable) KeepMostDerived(byName, p);
                    }
                    list = byName.Values.ToList();
                    list.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
                    MembersCache[t] = list;
                }
                return list;
            }

            /// <summary>A member hidden with 'new' in a derived class gives way to the derived one.</summary>
            private static void KeepMostDerived(Dictionary<string, MemberInfo> byName, MemberInfo m)
            {
                MemberInfo old;
                if (byName.TryGetValue(m.Name, out old) && !old.DeclaringType.IsAssignableFrom(m.DeclaringType)) return;
                byName[m.Name] = m;
            }

            /// <summary>Types that are state, not wiring: no delegates, handles, UI objects or bare object.</summary>
            private static bool IsStorable(Type t)
            {
                if (t == typeof(object) || t == typeof(Type) || t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsPointer) return false;
                if (typeof(Delegate).IsAssignableFrom(t)) return false;
                if (typeof(System.ComponentModel.Component).IsAssignableFrom(t) || typeof(IDisposable).IsAssignableFrom(t) && !IsScalar(t)) return false;
                if (typeof(System.Drawing.Image).IsAssignableFrom(t)) return false;
                return true;
            }

            private static Type MemberType(MemberInfo m)
            {
                return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
            }

            private static bool CanSet(MemberInfo m)
            {
                return m is FieldInfo || ((PropertyInfo)m).GetSetMethod() != null;
            }

            private static object GetMember(MemberInfo m, object target)
            {
                return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target, null);
            }

            private static void SetMember(MemberInfo m, object target, object value)
            {
                if (m is FieldInfo f) f.SetValue(target, value);
                else ((PropertyInfo)m).SetValue(target, value, null);
            }
        }
    }
}
