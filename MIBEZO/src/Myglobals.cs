using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using MIBEZO.Core.Model;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>
    /// Global state of the program: view scales and origins, the selected story, elevation and
    /// load case, the counters of the legacy element arrays, display switches, edit modes and the
    /// paths of the program data. Integer switches use 0 = off, 1 = on unless noted.
    /// </summary>
    public static class Myglobals
    {
        /// <summary>
        /// Language codes stored in TheLanguage (0 English, 1 Arabic, 2 Russian), as UiLang.T reads
        /// them.
        /// </summary>
        public static class Language
        {
            public const int English = (int)AmsLanguage.English;
            public const int Arabic = (int)AmsLanguage.Arabic;
            public const int Russian = (int)AmsLanguage.Russian;
        }

        /// <summary>Story slots of StoryLevel and StoryHight.</summary>
        private const int StorySlots = 1000;

        /// <summary>
        /// Point slots per elevation view. No caller grows the elevation arrays, so they are sized
        /// for large models up front.
        /// </summary>
        private const int ElevPointSlots = 1024;

        public static int AfterAnalyze;
        public static int AfterAnalyzeD;
        public static int AfterAnalyzeR;
        public static int All3DorPlan;
        public static string AMSregister = "";
        public static string AMSUserMail = "";
        public static string AMSUserName = "";
        public static int AnyDiagram;
        /// <summary>
        /// Eye distance of the 3D projection: a point is drawn at coordinate / Aperture * Zoom3d * 50
        /// pixels from the view origin.
        /// </summary>
        public static float Aperture = 1f;
        public static int ArchEllipseObjectNumber { get => StructuralModelStore.Instance.Model.GraphicArchEllipses.Count; set => GraphicStoreAccess.EnsureArchEllipseSlots(value, false); }
        public static int ArchEllipseObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicArchEllipsesE.Count; set => GraphicStoreAccess.EnsureArchEllipseSlots(value, true); }
        public static int ArchObjectNumber { get => StructuralModelStore.Instance.Model.GraphicArches.Count; set => GraphicStoreAccess.EnsureArchSlots(value, false); }
        public static int ArchObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicArchesE.Count; set => GraphicStoreAccess.EnsureArchSlots(value, true); }
        public static int AriaNo;
        public static int AriaNoELEV;
        /// <summary>Plan scratch grid; allocated by the plan drawing for each redraw.</summary>
        public static int[] AriaPointNo;
        public static int[] AriaPointNoELEV;
        public static int AriaSelected;
        public static int AriaSelectedELEV;
        public static int Autoreleasebeams;
        public static int AutoreleasebeamsT;
        public static int Autoreleasecolumns;
        public static int AutoreleasecolumnsT;
        public static int AutoreleasecolumnsZ;
        public static int BarsNumber;
        public static int BeamsGroupDesigner;
        public static int BitampHight2d;
        public static int BitampHight3d;
        public static int BitampHightelev;
        public static int BitampWidth2d;
        public static int BitampWidth3d;
        public static int BitampWidthelev;
        public static string BlockName = "";
        public static int CadAtElevation;
        public static int CadAtLevel;
        public static int CadElimentArcEllipse;
        public static int CadElimentEllipse;
        public static int CadLevelorElevation;
        public static int CheckerboardLive;
        public static int CircleBarsNumber;
        public static int CircleObjectNumber { get => StructuralModelStore.Instance.Model.GraphicCircles.Count; set => GraphicStoreAccess.EnsureCircleSlots(value, false); }
        public static int CircleObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicCirclesE.Count; set => GraphicStoreAccess.EnsureCircleSlots(value, true); }
        /// <summary>Points around a circular section; at most 18 fit the plan shape slots.</summary>
        public static int CirclePoints = 16;
        public static int CircleShapeNumber;
        public static int ClickOnPicture1ToEdit;
        public static int ColorbyGroups;
        public static int ColumnsGroupDesigner;
        public static double DeformationScale = 1.0;
        public static int DiagramFill;
        public static int DiagramIncludeFrames;
        public static int DiagramIncludePiers;
        public static int DiagramValue;
        public static int DimensionObjectNumber { get => StructuralModelStore.Instance.Model.GraphicDimensions.Count; set => GraphicStoreAccess.EnsureDimensionSlots(value, false); }
        public static int DimensionObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicDimensionsE.Count; set => GraphicStoreAccess.EnsureDimensionSlots(value, true); }
        public static int DoDesignPlease;
        public static int DrawArchDoorMode;
        public static int DrawArchOpeningMode;
        public static int DrawArchWindowMode;
        public static int DrawArcWall;
        public static int DrawDiagram;
        public static int DrawJointPlan;
        public static int DrawRailingActive;
        public static int DrawRoofActive;
        public static int DrawSlabOpeningMode;
        public static int DrawWallOpeningMode;
        public static int drowclick;
        public static int DrowRealShape;
        public static int EditArchOpeningOffset;
        public static int EditOrNew;
        /// <summary>Tolerance for two levels to count as the same elevation.</summary>
        public static double ElevationTollerance = 0.001;
        /// <summary>Visible grid line (1-based) of each elevation view.</summary>
        public static int[] elevGridLine = new int[ModelLimits.AbsoluteMaxElevations + 1];
        public static int elevNumbers;
        public static string[,] elevPointName = new string[ModelLimits.AbsoluteMaxElevations + 1, ElevPointSlots + 1];
        public static int[] elevPointNumbers = new int[ModelLimits.AbsoluteMaxElevations + 1];
        /// <summary>Points of each elevation view, [elevation, point].</summary>
        public static double[,] elevPointX = new double[ModelLimits.AbsoluteMaxElevations + 1, ElevPointSlots + 1];
        public static double[,] elevPointY = new double[ModelLimits.AbsoluteMaxElevations + 1, ElevPointSlots + 1];
        public static double[,] elevPointZ = new double[ModelLimits.AbsoluteMaxElevations + 1, ElevPointSlots + 1];
        public static int ElivationOrPlane;
        public static int EllipseObjectNumber { get => StructuralModelStore.Instance.Model.GraphicEllipses.Count; set => GraphicStoreAccess.EnsureEllipseSlots(value, false); }
        public static int EllipseObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicEllipsesE.Count; set => GraphicStoreAccess.EnsureEllipseSlots(value, true); }
        public static int ExtrudedArchWall;
        public static int ExtrudedFrame;
        public static int ExtrudedRoof;
        public static int ExtrudedShell;
        public static int ExtrudedStair;
        public static int ExtrudedViewOn;
        public static double EyeX;
        public static double EyeY;
        public static double EyeZ;
        public static int FlangedWallShapeNumber;
        public static double FootingLAngle;
        public static double FootingLX;
        public static double FootingLY;
        public static int forLoadnewStairForm;
        public static int GLopened;
        public static int GraphicalWindow;
        public static int GraphicAntiAlias;
        public static int Groupelements;
        public static int HoverHighlight3d;
        public static int HoverHighlightGraphic;
        public static int IfAnalysis;
        public static int IfAnalysisBeam;
        public static int IfDesign;
        public static int IsGroupAssign;
        public static int ItIsFootingAnalysisResaults;
        public static int ItIsModalResaults;
        public static int ItIsPushOverResaults;
        public static int ItIsStripDesigner;
        public static string[] LevelID = new string[ModelLimits.DisplayLevelCatalogSlots + 1];
        public static string[] LevelIDTemp = new string[ModelLimits.DisplayLevelCatalogSlots + 1];
        /// <summary>Display levels (1-based): elevation, name, visibility.</summary>
        public static double[] LevelLevel = new double[ModelLimits.DisplayLevelCatalogSlots + 1];
        /// <summary>Copy edited by the levels form before it is applied.</summary>
        public static double[] LevelLevelTemp = new double[ModelLimits.DisplayLevelCatalogSlots + 1];
        public static int LevelNumbers;
        public static int LevelNumbersTemp;
        public static int[] LevelVisible = new int[ModelLimits.DisplayLevelCatalogSlots + 1];
        public static int[] LevelVisibleTemp = new int[ModelLimits.DisplayLevelCatalogSlots + 1];
        public static int LineBarsNumber;
        public static int LineMove2dFVisible;
        public static int LineMove2dVisible;
        public static int LineMove3dVisible;
        public static int LineMoveelevFVisible;
        public static int LineMoveelevVisible;
        public static int LineObjectNumber { get => StructuralModelStore.Instance.Model.GraphicLines.Count; set => GraphicStoreAccess.EnsureLineSlots(value, false); }
        public static int LineObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicLinesE.Count; set => GraphicStoreAccess.EnsureLineSlots(value, true); }
        /// <summary>Dash patterns; sized by LegacyLineSaAllocator.</summary>
        public static int[] LineSa1;
        public static int[] LineSa2;
        public static int[] LineSa3;
        public static int[] LineSa4;
        public static int MaterialFormIsVisible;
        public static int MergeArchWallCorners;
        public static int MergeArchWallCorners3D;
        /// <summary>Maximum size of the automatic shell mesh.</summary>
        public static double MeshDictance = 1.0;
        /// <summary>Maximum length of the automatic frame mesh.</summary>
        public static double MeshDictanceF = 1.0;
        public static int MeshFramesbyLength;
        public static double MeshFrameslength = 1.0;
        public static int MeshFramesnumber = 2;
        public static int MeshType;
        public static int MeshType1F;
        public static int MeshType2F;
        public static int MeshTypeF;
        public static int MirrorElements;
        public static int MoveElements;
        public static int MoveVeiw;
        public static string Myregister = "";
        public static int NotInVeiwAW;
        public static int NotInVeiwBeam;
        public static int NotInVeiwBrace;
        public static int NotInVeiwColumn;
        public static int NotInVeiwFloor;
        public static int NotInVeiwFooting;
        public static int NotInVeiwST;
        public static int NotInVeiwStripA;
        public static int NotInVeiwStripB;
        public static int NotInVeiwStripO;
        public static int NotInVeiwWall;
        public static int NumberOfMeshLinesX;
        public static int NumberOfMeshLinesY;
        public static int OrderBeamsFirst;
        /// <summary>Corners 1..4 of the outer frame around the plan.</summary>
        public static double[] OutAriaX = new double[5];
        public static double[] OutAriaY = new double[5];
        public static int[] OutAriaZ = new int[5];
        public static double[,] p1X;
        /// <summary>Elevation scratch grid; sized by LegacyElevScratchAllocator.</summary>
        public static int[,] p1XELEV;
        public static double[,] p1XELEVR;
        public static double[,] p1Y;
        public static int[,] p1YELEV;
        public static double[,] p1YELEVR;
        public static double[,] p1ZELEVR;
        public static int PasteVariable;
        public static int PatternOrCompination;
        public static int PatternOrCompinationD;
        public static int PatternOrCompinationR;
        public static int PatternOrCompinationS;
        public static int PickNumber;
        public static int PlaceArchOpeningHostWall;
        public static int PlanDisplayMode;
        public static int PointNumbersTemp;
        /// <summary>Scratch polygon points; sized by LegacyPointTempAllocator.</summary>
        public static double[] PointXTemp;
        public static double[] PointYTemp;
        public static double[] PointZTemp;
        public static int PropertyGridchoice;
        public static int PropHighlightBlinkOn;
        public static int RecBarsNumber;
        public static int RecShapeNumber;
        public static int RegionObjectNumber { get => StructuralModelStore.Instance.Model.GraphicRegions.Count; set => GraphicStoreAccess.EnsureRegionSlots(value, false); }
        public static int RegionObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicRegionsE.Count; set => GraphicStoreAccess.EnsureRegionSlots(value, true); }
        public static int ReinforcementLineNumber;
        public static int ReleaseOnlySecondary1;
        public static int ReleaseOnlySecondary2;
        public static double RoofDrawLevelOffset;
        public static double RoofDrawOffset;
        public static int RoofDrawReferenceStory;
        public static double RoofDrawSlopeDegrees = 30.0;
        public static int Rotate3DVeiw;
        public static double RotateAngelDraw;
        public static double RotateAngelDrawS;
        public static int RotateElements;
        public static double RotatePointX3d;
        public static double RotatePointY3d;
        public static double RotatePointZ3d;
        /// <summary>Decimals of the coordinates compared for equality when beams are cut.</summary>
        public static int rounding = 4;
        /// <summary>
        /// Decimals for lengths, forces, displacements (mm) and rotations; the same as the factory
        /// decimals of DisplayUnits for those quantities.
        /// </summary>
        public static int RoundingL = 4;
        public static int RoundingP = 4;
        public static int RoundingR = 6;
        public static int RoundingU = 3;
        public static int ScaleElements;
        /// <summary>Colour given to new graphic entities; BYLAYER follows the layer.</summary>
        public static string SelectedColorToDraw = GraphicDrawStyle.ByLayerName;
        public static int Selectedelev;
        public static int SelectedelevN;
        /// <summary>Layer given to new graphic entities (1-based).</summary>
        public static int SelectedLayerToDraw = 1;
        public static int SelectedLinSToDraw = 0;
        public static int SelectedLoadCompination;
        public static int SelectedLoadCompinationD;
        public static int SelectedLoadCompinationDRES;
        public static int SelectedLoadCompinationR;
        public static int SelectedLoadCompinationRES;
        public static int SelectedLoadCompinationRRES;
        public static int SelectedLoadCompinationS;
        public static int SelectedLoadCompinationSRES;
        public static int SelectedLoadPattern;
        public static int SelectedLoadPattern1;
        public static int SelectedLoadPatternD;
        public static int SelectedLoadPatternD1;
        public static int SelectedLoadPatternDPush;
        public static int SelectedLoadPatternPush;
        public static int SelectedLoadPatternR;
        public static int SelectedLoadPatternR1;
        public static int SelectedLoadPatternS;
        public static int SelectedLoadPatternS1;
        public static int SelectedLoadPatterntoShow;
        public static string SelectedPlan = "";
        public static int SelectedStory;
        public static int selectedstrip;
        /// <summary>Result tables ticked for display (1 = shown) and their names.</summary>
        public static int[] SelectedTables = new int[ModelLimits.ResultsTableSelectionSlots + 1];
        public static int SelectedTablesN;
        public static string[] SelectedTablesS = new string[ModelLimits.ResultsTableSelectionSlots + 1];
        public static int SelectedWidthToDraw = 1;
        /// <summary>Drilling stiffness penalty added to shells; 0 leaves it off.</summary>
        public static double ShellDrillingPenalty = 0.0;
        public static bool ShellForceAverage = true;
        public static int ShellForceComponent;
        public static int ShellForceFace;
        public static double ShellForceMax;
        public static double ShellForceMin;
        public static bool ShellForceOnDeformed = false;
        public static int ShellForceOutputKind;
        public static bool ShellForceShowFill = true;
        public static bool ShellForceShowLines = false;
        public static bool ShellForceShowValues = false;
        public static double ShellForceTransparency = 0.0;
        public static int ShllAnalysisMeshLabelVeiw;
        public static int ShllAnalysisMeshVeiw;
        public static int Show3DWindow;
        public static int ShowDiapram;
        public static int ShowEleveWindow;
        public static int ShowFxReaction;
        public static int ShowFyReaction;
        public static int ShowFzReaction;
        public static int ShowGraphicInOpenGl;
        /// <summary>The plan, elevation and 3D views draw the defined grid lines while this is 1.</summary>
        public static int ShowGrid = 1;
        public static int ShowHorizon;
        public static int ShowJoints;
        public static int ShowMxReaction;
        public static int ShowMyReaction;
        public static int ShowMzReaction;
        public static int ShowNet;
        public static int ShowPlaneWindow;
        public static int SlabInternalRibs;
        public static int startX2d;
        public static int startX3d;
        public static int startXelev;
        public static int startY2d;
        public static int startY3d;
        public static int startYelev;
        public static int startZ3d;
        public static double[] StoryHight = new double[StorySlots + 2];
        /// <summary>Story levels and heights by story index.</summary>
        public static double[] StoryLevel = new double[StorySlots + 2];
        public static int StoryNumbers;
        public static int StripsName;
        public static int StripsWidth;
        public static int StructuralAntiAlias;
        public static int StructureIsBlocked;
        public static int Tadweer;
        public static int TahreekMaskat2d;
        public static double TahreekMaskat3d;
        public static int TahreekMaskatelev;
        public static int TeeShapeNumber;
        public static int TempFile;
        public static int TempFileArch;
        public static int TempFileArchE;
        /// <summary>Temporary file names; sized by LegacyTempFileNameAllocator.</summary>
        public static string[] TempFileName;
        public static string[] TempFileNameArch;
        public static string[] TempFileNameArchE;
        public static int TempSelectedFile;
        public static int TempSelectedFileArch;
        public static int TempSelectedFileArchE;
        public static int TextObjectNumber { get => StructuralModelStore.Instance.Model.GraphicTexts.Count; set => GraphicStoreAccess.EnsureTextSlots(value, false); }
        public static int TextObjectNumberE { get => StructuralModelStore.Instance.Model.GraphicTextsE.Count; set => GraphicStoreAccess.EnsureTextSlots(value, true); }
        /// <summary>Folder of the program data (Property Libraries, Blocks, TempFiles).</summary>
        public static string theApplicationData = ApplicationDataFolder();
        public static int TheFileIsChanged;
        /// <summary>Path of the open project file; "" while none is open.</summary>
        public static string TheFileName = "";
        /// <summary>Pixel size of the labels drawn in the views.</summary>
        public static int TheFontSize = 11;
        public static int TheLanguage;
        public static int TheX3d;
        public static int TheY3d;
        public static int ToExtendFactor;
        public static int ToOffsetFactor;
        public static int ToTrimFactor;
        public static double TransferSlabEdgeOverlapPercent = SlabLoadTransferEngine.DefaultEdgeOverlapPercent;
        public static int TransferSlabMethod;
        public static int TransparencyArchWallObjects;
        public static int transparencyDegreeF = 3;
        /// <summary>0..8: 10 + 30 * value is the alpha of transparent shells.</summary>
        public static int transparencyDegreeS = 3;
        public static int TransparencyFrameObjects;
        public static int TransparencyRoofObjects;
        public static int TransparencyShellObjects;
        public static int TransparencyStairObjects;
        public static float tXValue;
        public static float tYValue;
        public static float tZValue;
        public static int UndoType;
        public static double valDX;
        public static double valDY;
        public static int VeiwBlueLine;
        public static int View3dGlPerspective;
        public static int View3dGlRenderMode;
        public static int View3dPerspective;
        /// <summary>Plan view scale, pixels per model unit; a new plan opens at the view session's 10.</summary>
        public static double Zoom2d = 10.0;
        /// <summary>3D view scale.</summary>
        public static double Zoom3d = 1.0;
        /// <summary>Elevation view scale, pixels per model unit; a new elevation opens at the view session's 15.</summary>
        public static double Zoomelev = 15.0;

        /// <summary>
        /// Sets the story counter alone; the story store keeps the stories themselves.
        /// </summary>
        public static void SetStoryNumbersCounterOnly(int value)
        {
            StoryNumbers = value;
        }

        /// <summary>
        /// Sets the display level counter alone; the level store keeps the levels themselves.
        /// </summary>
        public static void SetLevelNumbersCounterOnly(int value)
        {
            LevelNumbers = value;
        }

        /// <summary>
        /// True while the frame chosen for the property panel is drawn with its highlight: the
        /// highlight blinks with PropHighlightBlinkOn.
        /// </summary>
        public static bool IsFramePropHighlightVisible(int frame)
        {
            return frame > 0 && frame == Frame.SelectedforProp && PropHighlightBlinkOn != 0;
        }

        /// <summary>Same as IsFramePropHighlightVisible, for the shell chosen for the property panel.</summary>
        public static bool IsShellPropHighlightVisible(int shell)
        {
            return shell > 0 && shell == Shell.SelectedforProp && PropHighlightBlinkOn != 0;
        }

        /// <summary>
        /// True in the off phase of the blink for the shell chosen for the property panel: its
        /// selection fill is then left out, so the highlight blinks.
        /// </summary>
        public static bool SuppressShellSelectionForPropBlink(int shell)
        {
            return shell > 0 && shell == Shell.SelectedforProp && PropHighlightBlinkOn == 0;
        }

        /// <summary>
        /// The program data folder: AMS_APPDATA when set, otherwise AMS under the user's
        /// application data.
        /// </summary>
        private static string ApplicationDataFolder()
        {
            string root = Environment.GetEnvironmentVariable("AMS_APPDATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AMS");
            return root;
        }

        /// <summary>The file the display options are kept in between runs.</summary>
        private static string OptionsPath()
        {
            return Path.Combine(theApplicationData, "Property Libraries", "Options.txt");
        }

        /// <summary>The display options SaveOptions keeps and LoadOptions reads back.</summary>
        private static readonly string[] OptionNames =
        {
            "TheLanguage", "ShowGraphicInOpenGl", "View3dGlPerspective", "View3dGlRenderMode", "View3dPerspective",
            "ColorbyGroups", "DrawJointPlan", "ShowJoints", "ShowNet", "ShowHorizon", "ShowDiapram", "ShowGrid",
            "GraphicalWindow", "HoverHighlight3d", "HoverHighlightGraphic", "VeiwBlueLine", "SlabInternalRibs",
            "StripsName", "StripsWidth", "ShllAnalysisMeshVeiw", "ShllAnalysisMeshLabelVeiw",
            "NotInVeiwBeam", "NotInVeiwColumn", "NotInVeiwBrace", "NotInVeiwFloor", "NotInVeiwWall", "NotInVeiwAW",
            "NotInVeiwFooting", "NotInVeiwST", "NotInVeiwStripA", "NotInVeiwStripB", "NotInVeiwStripO",
            "transparencyDegreeS", "transparencyDegreeF", "TheFontSize", "StructuralAntiAlias", "GraphicAntiAlias",
        };

        /// <summary>
        /// Writes the display options as "name=value" lines to Property Libraries/Options.txt in
        /// the program data folder.
        /// </summary>
        public static void SaveOptions()
        {
            string path = OptionsPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            List<string> lines = new List<string>();
            foreach (string name in OptionNames)
            {
                FieldInfo field = typeof(Myglobals).GetField(name, BindingFlags.Public | BindingFlags.Static);
                lines.Add(name + "=" + Convert.ToString(field.GetValue(null), CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Reads back the options SaveOptions wrote; names or values it does not know are skipped,
        /// and a missing file leaves the defaults.
        /// </summary>
        public static void LoadOptions()
        {
            string path = OptionsPath();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string name = line.Substring(0, eq).Trim();
                if (Array.IndexOf(OptionNames, name) < 0) continue;
                FieldInfo field = typeof(Myglobals).GetField(name, BindingFlags.Public | BindingFlags.Static);
                try
                {
                    field.SetValue(null, Convert.ChangeType(line.Substring(eq + 1).Trim(), field.FieldType, CultureInfo.InvariantCulture));
                }
                catch (FormatException) { }
                catch (OverflowException) { }
            }
        }

        /// <summary>The registration file ActivateForm installs: user name, e-mail, registration.</summary>
        private static string RegisterPath()
        {
            return Convert.ToString(Directory.GetParent(theApplicationData + "/Property Libraries/User_ACTIVE/"));
        }

        /// <summary>Myregister: the machine ID of this computer, as the licence tools show it.</summary>
        public static void GetMyregister()
        {
            Myregister = MachineFingerprint.Current().MachineId ?? "";
        }

        /// <summary>
        /// Reads the installed registration file into AMSUserName, AMSUserMail and AMSregister;
        /// without the file they are empty.
        /// </summary>
        public static void GetAMSregister()
        {
            AMSUserName = "";
            AMSUserMail = "";
            AMSregister = "";
            string path = RegisterPath();
            if (!File.Exists(path)) return;
            using (StreamReader reader = new StreamReader(path))
            {
                AMSUserName = reader.ReadLine() ?? "";
                AMSUserMail = reader.ReadLine() ?? "";
                AMSregister = reader.ReadLine() ?? "";
            }
        }
    }
}
