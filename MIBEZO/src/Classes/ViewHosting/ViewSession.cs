/*
 * Keeps the display state of one view in a session object, so that several views can take turns
 * using the one set of static display values held in Myglobals, Frame, Joint and Shell.
 * CaptureFromMyglobals copies those globals into the session, and ApplyToMyglobals writes them
 * back. Which parts are copied depends on Kind: the scroll and zoom values for Plan, Elev or
 * View3D, plus the diagram and load-display selections where ViewKindUtil allows them.
 * CreateDefault builds a new session from the current globals. Titles come from DefaultTitle plus
 * two suffix builders that look up load cases, combinations, patterns and modal periods. Title
 * changes only when RefreshTitle runs.
 */
using System;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>
    /// Snapshot of one view.
    /// </summary>
    public sealed class ViewSession
    {
        /// <summary>
        /// Set once per instance from a new Guid. Capture and apply never touch it, so it
        /// identifies the session whatever its kind or title.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        /// <summary>
        /// Chooses which switch branch capture and apply follow. Changing it after a capture
        /// changes which fields later calls copy.
        /// </summary>
        public ViewKind Kind { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Read only for Sheet views. Guid.Empty skips the sheet lookup and gives the generic sheet
        /// title.
        /// </summary>
        public System.Guid SheetId { get; set; }
        /// <summary>
        /// DefaultTitle uses this as an index into DROWcls.levelName and levelValue. It must
        /// satisfy 1 &lt;= index &lt; both lengths, or the title drops to plain "Plan View".
        /// </summary>
        public int SelectedStory { get; set; } = 2;
        public int StartX2d { get; set; } = 100;
        public int StartY2d { get; set; }
        /// <summary>
        /// This default of 10 also acts as the fallback when a capture finds a global zoom of 0.01
        /// or less.
        /// </summary>
        public double Zoom2d { get; set; } = 10;
        /// <summary>
        /// Stays 0 until captured. ApplyToMyglobals skips sizes that are not positive, so an
        /// uncaptured session leaves the global bitmap sizes as they are.
        /// </summary>
        public int BitampWidth2d { get; set; }
        public int BitampHight2d { get; set; }

        /// <summary>
        /// SelectedElev indexes Myglobals.elevGridLine, and SelectedElevN holds a grid id. The
        /// elevation title uses SelectedElevN first and reads elevGridLine[SelectedElev] only when
        /// SelectedElevN is 0 or less.
        /// </summary>
        public int SelectedElev { get; set; } = 1;
        public int SelectedElevN { get; set; } = 1;
        public int StartXElev { get; set; } = 100;
        public int StartYElev { get; set; }
        /// <summary>
        /// Fallback zoom for elevation captures, as Zoom2d is for plans.
        /// </summary>
        public double ZoomElev { get; set; } = 15;
        public int BitampWidthElev { get; set; }
        public int BitampHightElev { get; set; }

        public int StartX3d { get; set; } = 300;
        public int StartY3d { get; set; }
        public int StartZ3d { get; set; }
        public float TXValue { get; set; }
        public float TYValue { get; set; }
        public float TZValue { get; set; }
        public double EyeX { get; set; }
        public double EyeY { get; set; }
        public double EyeZ { get; set; }
        public double RotatePointX3d { get; set; }
        public double RotatePointY3d { get; set; }
        public double RotatePointZ3d { get; set; }
        /// <summary>
        /// Map to Myglobals.valDX and valDY. The yaw also feeds SectorForYaw whenever Tadweer is
        /// out of range.
        /// </summary>
        public double OrbitYaw { get; set; }
        public double OrbitPitch { get; set; }
        /// <summary>
        /// Only 1 to 4 are kept. Capture and apply both replace any other value with
        /// View3DOrbitCamera.SectorForYaw(OrbitYaw).
        /// </summary>
        public int Tadweer { get; set; }
        /// <summary>
        /// Fallback zoom for 3D captures.
        /// </summary>
        public double Zoom3d { get; set; } = 20;
        public int BitampWidth3d { get; set; }
        public int BitampHight3d { get; set; }

        /// <summary>
        /// 0 means no diagram. DiagramTitleSuffix recognises 1 (member forces), 2 (restraint
        /// reactions), 3 (displacements) and 20 (shell forces). Any other value gives no diagram
        /// suffix.
        /// </summary>
        public int DrawDiagram { get; set; }
        /// <summary>
        /// In the DrawDiagram 1 title, values 1 to 6 pick the force label, so the default 5 gives "
        /// - Moment 3-3 Diagram". A value outside 1 to 6 leaves only the case part.
        /// </summary>
        public int AnyDiagram { get; set; } = 5;
        public int DiagramValue { get; set; } = 1;
        public int DiagramIncludeFrames { get; set; } = 1;
        public int DiagramFill { get; set; }
        public int DiagramIncludePiers { get; set; }
        /// <summary>
        /// A nonzero value makes the DrawDiagram 1 and 3 titles show "PushOver Diagram n" instead
        /// of a load case name.
        /// </summary>
        public int ItIsPushOverResaults { get; set; }
        /// <summary>
        /// Zero-based: the title code adds 1 before calling EnsureLoadCase. The matching "1" field,
        /// which defaults to 1, holds a one-based mode number or seismic step.
        /// </summary>
        public int SelectedLoadPattern { get; set; }
        public int SelectedLoadPattern1 { get; set; } = 1;
        public int SelectedLoadPatternPush { get; set; }
        public int SelectedLoadCompination { get; set; }
        public int SelectedLoadCompinationRES { get; set; }
        /// <summary>
        /// 1 selects a load case and any other value selects a combination. The R, D and S groups
        /// below repeat this scheme for DrawDiagram 2, 3 and 20.
        /// </summary>
        public int PatternOrCompination { get; set; } = 1;
        public int SelectedLoadPatternR { get; set; }
        public int SelectedLoadPatternR1 { get; set; } = 1;
        public int SelectedLoadCompinationR { get; set; }
        public int SelectedLoadCompinationRRES { get; set; }
        public int PatternOrCompinationR { get; set; } = 1;
        public int SelectedLoadPatternD { get; set; }
        public int SelectedLoadPatternD1 { get; set; } = 1;
        public int SelectedLoadPatternDPush { get; set; }
        public int SelectedLoadCompinationD { get; set; }
        public int SelectedLoadCompinationDRES { get; set; }
        public int PatternOrCompinationD { get; set; } = 1;
        public int SelectedLoadPatternS { get; set; }
        public int SelectedLoadPatternS1 { get; set; } = 1;
        public int SelectedLoadCompinationS { get; set; }
        public int SelectedLoadCompinationSRES { get; set; }
        public int PatternOrCompinationS { get; set; } = 1;
        /// <summary>
        /// Index into ShellForceRecovery.ComponentNames. An index out of range gives an empty
        /// component name in the shell force title.
        /// </summary>
        public int ShellForceComponent { get; set; }

        /// <summary>
        /// Designer-specific state follows. A non-empty tab title takes the place of the default
        /// designer title.
        /// </summary>
        public bool BeamDetailingOnly { get; set; }

        public bool BeamIsStrip { get; set; }

        public int BeamJaezId { get; set; }

        public string BeamTabTitle { get; set; }

        public bool ColumnDetailingOnly { get; set; }

        public int ColumnAamoodId { get; set; }

        public string ColumnTabTitle { get; set; }

        public int StairIndex { get; set; }

        public string StairTabTitle { get; set; }

        public int FootingShellIndex { get; set; }

        public int FootingListIndex { get; set; }

        public string FoundationTabTitle { get; set; }

        /// <summary>
        /// When ShearWallTabTitle is empty, a non-empty pier name becomes a prefix such as "P1 - "
        /// before the wall word.
        /// </summary>
        public string ShearWallPier { get; set; }

        public string ShearWallTabTitle { get; set; }

        /// <summary>
        /// In BuildLoadDisplayTitleSuffix only the value 1 counts as active for frames, while
        /// joints and shells count any nonzero value.
        /// </summary>
        public int FrameShowPower { get; set; }
        public int FrameShowPowerValue { get; set; } = 1;

        public int FrameLoadDisplayMode { get; set; }

        public int JointShowPower { get; set; }
        public int JointShowPowerValue { get; set; } = 1;

        public int ShellShowPower { get; set; }

        public int ShellLoadDisplayMode { get; set; }

        /// <summary>
        /// Defaults here reach the Shell statics on apply unless a capture has replaced them.
        /// </summary>
        public int ShellLoadDisplayDirection { get; set; } = 5;

        public int ShellLoadDisplayIncludeUniform { get; set; } = 1;
        public int ShellLoadDisplayIncludeNonUniform { get; set; } = 1;

        public int ShellLoadDisplayAs3DShape { get; set; }

        /// <summary>
        /// Zero-based pattern index. The load-display suffix adds 1 and accepts the result only
        /// when it is between 1 and Loads.Number.
        /// </summary>
        public int SelectedLoadPatterntoShow { get; set; }

        /// <summary>
        /// Builds a session of the given kind from the current globals and sets its title last,
        /// because the title reads the captured story, elevation and diagram state.
        /// </summary>
        public static ViewSession CreateDefault(ViewKind kind)
        {
            var session = new ViewSession { Kind = kind };

            // Embedded tool views get no geometry capture. Among them, only View3DRendered also
            // takes the diagram and load-display state.
            bool embeddedToolView = MIBEZO.Classes.ViewHosting.ViewKindUtil.IsEmbeddedTool(kind);
            if (embeddedToolView)
            {
                if (kind == ViewKind.View3DRendered)
                {
                    session.CaptureDiagramStateFromMyglobals();
                    session.CaptureLoadDisplayStateFromMyglobals();
                }

                session.RefreshTitle();
                return session;
            }

            // New views created from a drawing become independent session states.
            session.CaptureFromMyglobals(includeIndependentFloor: true, includeDiagramState: true, includeLoadDisplayState: true);
            // In the code shown, capture reads Kind but does not change it, so this keeps the kind
            // given to the constructor.
            session.Kind = kind;
            session.RefreshTitle();
            return session;
        }

        /// <summary>
        /// Most branches check s for null. DiagramTitleSuffix and LoadDisplayTitleSuffix return
        /// empty for a null session, so with no diagram or loads shown the base text stands alone.
        /// </summary>
        public static string DefaultTitle(ViewKind kind, ViewSession s)
        {
            switch (kind)
            {
                case ViewKind.Plan:
                {
                    // Example: SelectedStory 2 with both arrays of length 3 gives "Plan View - " +
                    // levelName[2] + " - Z= " + levelValue[2] + " (m)", plus any suffixes.
                    if (DROWcls.levelName != null && DROWcls.levelValue != null &&
                        s.SelectedStory >= 1 &&
                        s.SelectedStory < DROWcls.levelName.Length &&
                        s.SelectedStory < DROWcls.levelValue.Length)
                    {
                        return "Plan View - " + DROWcls.levelName[s.SelectedStory] +
                               " - Z= " + DROWcls.levelValue[s.SelectedStory].ToString() + " (m)" +
                               DiagramTitleSuffix(s) + LoadDisplayTitleSuffix(s);
                    }

                    return "Plan View" + DiagramTitleSuffix(s) + LoadDisplayTitleSuffix(s);
                }
                case ViewKind.Elev:
                {
                    string nm = string.Empty;
                    // The elevation id wins when it is positive. Otherwise the index is turned
                    // into a grid id through elevGridLine.
                    int gid = s.SelectedElevN;
                    if (gid <= 0 && s.SelectedElev >= 1 && Myglobals.elevGridLine != null &&
                        s.SelectedElev < Myglobals.elevGridLine.Length)
                        gid = Myglobals.elevGridLine[s.SelectedElev];

                    MIBEZO.Classes.StructuralGridLine grid;
                    // An unresolved grid leaves nm empty, so the title keeps its "Elevation View -
                    // " prefix with no name after it.
                    if (gid > 0 && MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(gid, out grid) && grid != null)
                        nm = grid.Name ?? string.Empty;

                    return "Elevation View - " + nm + DiagramTitleSuffix(s) + LoadDisplayTitleSuffix(s);
                }
                case ViewKind.SectionDesigner:
                    // TheLanguage 1 and 2 pick the two localized strings. Any other value falls
                    // through to English.
                    if (Myglobals.TheLanguage == 1) return "مصمم المقاطع";
                    if (Myglobals.TheLanguage == 2) return "Конструктор сечений";
                    return "Section Designer";
                case ViewKind.BeamDesigner:
                    if (s != null && !string.IsNullOrEmpty(s.BeamTabTitle)) return s.BeamTabTitle;
                    if (Myglobals.TheLanguage == 1) return "مصمم الجوائز";
                    if (Myglobals.TheLanguage == 2) return "Конструктор балок";
                    return "Beam Designer";
                case ViewKind.ColumnDesigner:
                    if (s != null && !string.IsNullOrEmpty(s.ColumnTabTitle)) return s.ColumnTabTitle;
                    if (Myglobals.TheLanguage == 1) return "مصمم الأعمدة";
                    if (Myglobals.TheLanguage == 2) return "Конструктор колонн";
                    return "Column Designer";
                case ViewKind.StairDesigner:
                    if (s != null && !string.IsNullOrEmpty(s.StairTabTitle)) return s.StairTabTitle;
                    if (Myglobals.TheLanguage == 1) return "مصمم الدرج";
                    if (Myglobals.TheLanguage == 2) return "Конструктор лестниц";
                    return "Stair Designer";
                case ViewKind.FoundationDesigner:
                    if (s != null && !string.IsNullOrEmpty(s.FoundationTabTitle)) return s.FoundationTabTitle;
                    if (Myglobals.TheLanguage == 1) return "مصمم الأساسات";
                    if (Myglobals.TheLanguage == 2) return "Проектирование фундаментов";
                    return "Footing Designer";
                case ViewKind.ShearWallPier:
                    if (s != null && !string.IsNullOrEmpty(s.ShearWallTabTitle)) return s.ShearWallTabTitle;

                    // Example: ShearWallPier "P1" gives "P1 - " followed by the UiLang.T wall
                    // word. An empty pier name gives just that word.
                    return (s != null && !string.IsNullOrEmpty(s.ShearWallPier)
                        ? s.ShearWallPier + " - "
                        : "") + UiLang.T("Wall", "جدار", "Стена");

                case ViewKind.ShearWallDesigner:
                    if (s != null && !string.IsNullOrEmpty(s.ShearWallTabTitle)) return s.ShearWallTabTitle;
                    return UiLang.T("Shear Wall Designer", "مصمم جدران القص", "Расчёт сдвиговых стен");
                case ViewKind.View3DRendered:
                    return "3d View rendered" + DiagramTitleSuffix(s) + LoadDisplayTitleSuffix(s);
                case ViewKind.Sheet:
                {
                    // The sheet store is searched only when a non-empty id is set. A missing sheet
                    // gives the generic sheet title.
                    var sheet = (s != null && s.SheetId != System.Guid.Empty) ? DrawingSheetStore.Find(s.SheetId) : null;
                    if (sheet != null) return sheet.DisplayTitle;
                    return UiLang.T("Drawing Sheet", "لوحة الرسم", "Чертёжный лист");
                }
                default:
                    // Covers View3D and every kind not listed above.
                    return "3D View" + DiagramTitleSuffix(s) + LoadDisplayTitleSuffix(s);
            }
        }

        /// <summary>
        /// Gives " - Mode n" and adds the period from Modals.Tsec[anyModal, n-1] when it can be
        /// read. Example: anyModal 0, n 2 and Tsec[0,1] = 0.4567 give " - Mode 2 - Period 0.457". A
        /// mode below 1 gives an empty string.
        /// </summary>
        public static string ModalModePeriodSuffix(int anyModal, int mode1Based)
        {
            if (mode1Based < 1) return string.Empty;

            string baseSuffix = " - Mode " + mode1Based.ToString();
            try
            {
                if (Modals.Tsec == null) return baseSuffix;
                // A null table, an index out of range or an exception all give the bare mode
                // suffix. An index error never reaches the caller.
                if (anyModal < 0 || anyModal >= Modals.Tsec.GetLength(0)) return baseSuffix;
                if (mode1Based - 1 >= Modals.Tsec.GetLength(1)) return baseSuffix;

                double period = Modals.Tsec[anyModal, mode1Based - 1];
                // A period that is NaN, infinite, zero or negative is not shown.
                if (double.IsNaN(period) || double.IsInfinity(period) || period <= 0) return baseSuffix;

                return baseSuffix + " - Period " + Math.Round(period, 3).ToString();
            }
            catch { return baseSuffix; }
        }

        /// <summary>
        /// Counts the entries of a.Dir equal to 1 among the first six and returns the label of the
        /// step1Based-th one. Example: Dir {1,0,0,1,0,0} gives "X" for step 1, "Y" for step 2 and
        /// "" for step 3.
        /// </summary>
        private static string SeismicDirectionCaption(StructuralQuakeAsce a, int step1Based)
        {
            if (a == null || a.Dir == null || step1Based < 1) return "";
            string[] labels = { "X", "X+Ecc", "X-Ecc", "Y", "Y+Ecc", "Y-Ecc" };
            int seen = 0;
            for (int d = 0; d <= 5 && d < a.Dir.Length; d++)
            {
                if (a.Dir[d] != 1) continue;
                seen++;
                if (seen == step1Based)
                    return d < labels.Length ? labels[d] : "";
            }
            return "";
        }

        /// <summary>
        /// Finds the first seismic load pattern whose name matches and describes the step.
        /// Examples: direction "Y" at step 2 of 2 gives " Y (2/2)". No direction at step 3 of 4
        /// gives " Step 3/4". A single step with no direction, no match, or an exception gives an
        /// empty string.
        /// </summary>
        private static string SeismicStepSuffix(string anyLoadPatternName, int step1Based)
        {
            if (string.IsNullOrEmpty(anyLoadPatternName) || step1Based < 1) return string.Empty;
            try
            {
                // Pattern ids are one-based and run up to Loads.Number.
                for (int p = 1; p <= Loads.Number; p++)
                {
                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(p).Type != "Seismic") continue;
                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(p).Name != anyLoadPatternName) continue;

                    int total = AnalysisModel.SeismicStepCount(p);
                    // A count below 1 is treated as a single step, so the divisor shown is never
                    // 0.
                    if (total < 1) total = 1;

                    string direction = SeismicDirectionCaption(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(p).Asce, step1Based);
                    if (total <= 1 && direction.Length == 0) return string.Empty;

                    if (direction.Length == 0) return " Step " + step1Based.ToString() + "/" + total.ToString();
                    return " " + direction + " (" + step1Based.ToString() + "/" + total.ToString() + ")";
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Returns empty unless a diagram is on and Myglobals.IfAnalysis is nonzero. IfAnalysis is
        /// read from the globals, not from the session. Each DrawDiagram value has its own branch,
        /// and the load case or combination is looked up at the stored zero-based index plus 1.
        /// </summary>
        public static string DiagramTitleSuffix(ViewSession s)
        {
            if (s == null || s.DrawDiagram == 0 || Myglobals.IfAnalysis == 0) return string.Empty;

            string diagramPart = "";
            string casePart = "";
            string modeSuffix = "";
            try
            {
                if (s.DrawDiagram == 1)
                {
                    if (s.AnyDiagram == 1) diagramPart = " - Axial Force Diagram";
                    else if (s.AnyDiagram == 2) diagramPart = " - Shear Force 2-2 Diagram";
                    else if (s.AnyDiagram == 3) diagramPart = " - Shear Force 3-3 Diagram";
                    else if (s.AnyDiagram == 4) diagramPart = " - Moment 2-2 Diagram";
                    else if (s.AnyDiagram == 5) diagramPart = " - Moment 3-3 Diagram";
                    else if (s.AnyDiagram == 6) diagramPart = " - Torsion";

                    if (s.ItIsPushOverResaults == 0)
                    {
                        if (s.PatternOrCompination == 1)
                        {
                            // Example: SelectedLoadPattern 0 with a case named DEAD that is not of
                            // type 1 or 0, and AnyDiagram 5, gives " - Moment 3-3 Diagram -
                            // (DEAD)".
                            var lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(s.SelectedLoadPattern + 1);
                            casePart = lc.Name;
                            // Type 1 cases get a mode-and-period suffix. Type 0 cases get a
                            // seismic step suffix for their AnyLoadPattern name.
                            if (lc.Type == 1)
                            {
                                diagramPart += " - Mode Shape";
                                modeSuffix = ModalModePeriodSuffix(lc.IsAnyModal, s.SelectedLoadPattern1);
                            }
                            else if (lc.Type == 0)
                                modeSuffix = SeismicStepSuffix(lc.AnyLoadPattern, s.SelectedLoadPattern1);
                        }
                        else
                            casePart = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(s.SelectedLoadCompination + 1).Name;
                    }
                    else
                        casePart = "PushOver Diagram " + s.SelectedLoadPatternPush.ToString();

                    return diagramPart + " - (" + casePart + ")" + modeSuffix;
                }

                if (s.DrawDiagram == 2)
                {
                    if (s.PatternOrCompinationR == 1)
                    {
                        var lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(s.SelectedLoadPatternR + 1);
                        casePart = lc.Name;
                        // For reactions, a type 1 case replaces the whole suffix with " Mode Shape
                        // (name)" and its period. This form has no leading dash, unlike the
                        // DrawDiagram 1 form.
                        if (lc.Type == 1)
                            return " Mode Shape (" + casePart + ")" + ModalModePeriodSuffix(lc.IsAnyModal, s.SelectedLoadPatternR1);

                        diagramPart = " - Restraint Reactions";
                        if (lc.Type == 0)
                            modeSuffix = SeismicStepSuffix(lc.AnyLoadPattern, s.SelectedLoadPatternR1);
                    }
                    else
                    {
                        diagramPart = " - Restraint Reactions";
                        casePart = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(s.SelectedLoadCompinationR + 1).Name;
                    }

                    return diagramPart + " - (" + casePart + ")" + modeSuffix;
                }

                if (s.DrawDiagram == 3)
                {
                    // Same structure as reactions, with a separate pushover path that uses
                    // SelectedLoadPatternDPush.
                    if (s.ItIsPushOverResaults == 0)
                    {
                        if (s.PatternOrCompinationD == 1)
                        {
                            var lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(s.SelectedLoadPatternD + 1);
                            casePart = lc.Name;
                            if (lc.Type == 1)
                            {
                                return " Mode Shape (" + casePart + ")" + ModalModePeriodSuffix(lc.IsAnyModal, s.SelectedLoadPatternD1);
                            }

                            diagramPart = " - Displacements";
                            if (lc.Type == 0)
                                modeSuffix = SeismicStepSuffix(lc.AnyLoadPattern, s.SelectedLoadPatternD1);
                        }
                        else
                        {
                            diagramPart = " - Displacements";
                            casePart = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(s.SelectedLoadCompinationD + 1).Name;
                        }
                    }
                    else
                    {
                        diagramPart = " - Displacements";
                        casePart = "PushOver Diagram " + s.SelectedLoadPatternDPush.ToString();
                    }

                    return diagramPart + " - (" + casePart + ")" + modeSuffix;
                }

                // Shell force titles never carry a mode or step suffix, even for modal or seismic
                // cases.
                if (s.DrawDiagram == 20)
                {
                    int fi = s.ShellForceComponent;
                    string[] fnames = MIBEZO.Analysis.ShellForceRecovery.ComponentNames;
                    string compName = (fi >= 0 && fi < fnames.Length) ? fnames[fi] : "";
                    diagramPart = " - Shell Forces " + compName;
                    if (s.PatternOrCompinationS == 1)
                        casePart = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(s.SelectedLoadPatternS + 1).Name;
                    else
                        casePart = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(s.SelectedLoadCompinationS + 1).Name;
                    return diagramPart + " - (" + casePart + ")";
                }
            }
            catch { }

            // Reached for any DrawDiagram value not handled above, or after an exception in a
            // lookup.
            return string.Empty;
        }

        /// <summary>
        /// Returns empty while a diagram is drawn. Because DefaultTitle appends both suffixes, at
        /// most one of them is ever non-empty.
        /// </summary>
        public static string LoadDisplayTitleSuffix(ViewSession s)
        {
            if (s == null || s.DrawDiagram != 0) return string.Empty;

            return BuildLoadDisplayTitleSuffix(s.FrameShowPower, s.JointShowPower, s.ShellShowPower, s.SelectedLoadPatterntoShow);
        }

        /// <summary>
        /// Same rule as LoadDisplayTitleSuffix, applied to the live globals rather than to a
        /// session.
        /// </summary>
        public static string LoadDisplayTitleSuffixFromMyglobals()
        {
            if (Myglobals.DrawDiagram != 0) return string.Empty;

            return BuildLoadDisplayTitleSuffix(Frame.ShowPower, Joint.ShowPower, Core.Model.StructuralModelAnalysisBridge.GetShellShowPower(), Myglobals.SelectedLoadPatterntoShow);
        }

        /// <summary>
        /// Active when the frame flag equals 1 or the joint or shell flag is nonzero. Example:
        /// patternIndex 0 with a pattern named LIVE gives " - " + marker + " - (LIVE)". An index
        /// out of range, an empty name or a failed lookup gives only the marker.
        /// </summary>
        public static string BuildLoadDisplayTitleSuffix(int frameShowPower, int jointShowPower, int shellShowPower, int patternIndex)
        {
            bool activeLoadPower = frameShowPower == 1 || jointShowPower != 0 || shellShowPower != 0;
            if (!activeLoadPower) return string.Empty;

            string marker = UiLang.T("Assigned Loads", "الحمولات المسندة", "Назначенные нагрузки");
            string pattern = "";
            try
            {
                int patternNumber = patternIndex + 1;
                if (patternNumber >= 1 && patternNumber <= Loads.Number)
                    pattern = Core.Model.LoadsStoreAccess.EnsureLoadPattern(patternNumber).Name ?? "";
            }
            catch { }

            if (!string.IsNullOrEmpty(pattern)) return " - " + marker + " - (" + pattern + ")";
            return " - " + marker;
        }

        /// <summary>
        /// The flags default to false, so a plain call copies only the view geometry and keeps the
        /// session's own story or elevation and display selections. Kinds other than Plan, Elev and
        /// View3D copy no geometry.
        /// </summary>
        public void CaptureFromMyglobals(bool includeIndependentFloor = false, bool includeDiagramState = false, bool includeLoadDisplayState = false)
        {
            switch (Kind)
            {
                case ViewKind.Plan:
                    // Without includeIndependentFloor, the session keeps its own story even when
                    // the globals have moved to another one.
                    if (includeIndependentFloor) SelectedStory = Myglobals.SelectedStory;
                    StartX2d = Myglobals.startX2d;
                    StartY2d = Myglobals.startY2d;
                    // Uses the global zoom if it is above 0.01, then the session's own zoom if
                    // that is above 0.01, then 10. Example: a global of 0 with a session value of
                    // 10 keeps 10.
                    Zoom2d = Myglobals.Zoom2d > 0.01 ? Myglobals.Zoom2d : (Zoom2d > 0.01 ? Zoom2d : 10.0);
                    BitampWidth2d = Myglobals.BitampWidth2d;
                    BitampHight2d = Myglobals.BitampHight2d;
                    break;
                case ViewKind.Elev:
                    // While no elevation was chosen yet (Selectedelev 0) the session keeps its
                    // first elevation.
                    if (includeIndependentFloor && Myglobals.Selectedelev >= 1)
                    {
                        SelectedElev = Myglobals.Selectedelev;
                        SelectedElevN = Myglobals.SelectedelevN;
                    }
                    StartXElev = Myglobals.startXelev;
                    StartYElev = Myglobals.startYelev;
                    ZoomElev = Myglobals.Zoomelev > 0.01 ? Myglobals.Zoomelev : (ZoomElev > 0.01 ? ZoomElev : 15.0);
                    BitampWidthElev = Myglobals.BitampWidthelev;
                    BitampHightElev = Myglobals.BitampHightelev;
                    break;
                case ViewKind.View3D:
                    StartX3d = Myglobals.startX3d;
                    StartY3d = Myglobals.startY3d;
                    StartZ3d = Myglobals.startZ3d;
                    Zoom3d = Myglobals.Zoom3d > 0.01 ? Myglobals.Zoom3d : (Zoom3d > 0.01 ? Zoom3d : 20.0);
                    TXValue = Myglobals.tXValue;
                    TYValue = Myglobals.tYValue;
                    TZValue = Myglobals.tZValue;
                    EyeX = Myglobals.EyeX;
                    EyeY = Myglobals.EyeY;
                    EyeZ = Myglobals.EyeZ;
                    RotatePointX3d = Myglobals.RotatePointX3d;
                    RotatePointY3d = Myglobals.RotatePointY3d;
                    RotatePointZ3d = Myglobals.RotatePointZ3d;
                    OrbitYaw = Myglobals.valDX;
                    OrbitPitch = Myglobals.valDY;
                    // An out-of-range global sector is replaced by the one derived from the global
                    // yaw.
                    Tadweer = (Myglobals.Tadweer >= 1 && Myglobals.Tadweer <= 4)
                        ? Myglobals.Tadweer
                        : MIBEZO.Classes.View3D.View3DOrbitCamera.SectorForYaw(Myglobals.valDX);
                    BitampWidth3d = Myglobals.BitampWidth3d;
                    BitampHight3d = Myglobals.BitampHight3d;
                    break;
            }

            // Embedded tools return early, so their state flags are honoured only for
            // View3DRendered.
            if (Classes.ViewHosting.ViewKindUtil.IsEmbeddedTool(Kind))
            {
                if (Kind == ViewKind.View3DRendered)
                {
                    if (includeDiagramState) CaptureDiagramStateFromMyglobals();
                    if (includeLoadDisplayState) CaptureLoadDisplayStateFromMyglobals();
                }
                return;
            }

            if (includeDiagramState) CaptureDiagramStateFromMyglobals();

            if (includeLoadDisplayState) CaptureLoadDisplayStateFromMyglobals();
        }

        /// <summary>
        /// Copies every diagram field without conditions. ApplyDiagramStateToMyglobals writes the
        /// selections back only when DrawDiagram is nonzero, and only there are values clamped.
        /// </summary>
        public void CaptureDiagramStateFromMyglobals()
        {
            DrawDiagram = Myglobals.DrawDiagram;
            AnyDiagram = Myglobals.AnyDiagram;
            DiagramValue = Myglobals.DiagramValue;
            DiagramFill = Myglobals.DiagramFill;
            DiagramIncludeFrames = Myglobals.DiagramIncludeFrames;
            DiagramIncludePiers = Myglobals.DiagramIncludePiers;
            ItIsPushOverResaults = Myglobals.ItIsPushOverResaults;
            SelectedLoadPattern = Myglobals.SelectedLoadPattern;
            SelectedLoadPattern1 = Myglobals.SelectedLoadPattern1;
            SelectedLoadPatternPush = Myglobals.SelectedLoadPatternPush;
            SelectedLoadCompination = Myglobals.SelectedLoadCompination;
            SelectedLoadCompinationRES = Myglobals.SelectedLoadCompinationRES;
            PatternOrCompination = Myglobals.PatternOrCompination;
            SelectedLoadPatternR = Myglobals.SelectedLoadPatternR;
            SelectedLoadPatternR1 = Myglobals.SelectedLoadPatternR1;
            SelectedLoadCompinationR = Myglobals.SelectedLoadCompinationR;
            SelectedLoadCompinationRRES = Myglobals.SelectedLoadCompinationRRES;
            PatternOrCompinationR = Myglobals.PatternOrCompinationR;
            SelectedLoadPatternD = Myglobals.SelectedLoadPatternD;
            SelectedLoadPatternD1 = Myglobals.SelectedLoadPatternD1;
            SelectedLoadPatternDPush = Myglobals.SelectedLoadPatternDPush;
            SelectedLoadCompinationD = Myglobals.SelectedLoadCompinationD;
            SelectedLoadCompinationDRES = Myglobals.SelectedLoadCompinationDRES;
            PatternOrCompinationD = Myglobals.PatternOrCompinationD;
            SelectedLoadPatternS = Myglobals.SelectedLoadPatternS;
            SelectedLoadPatternS1 = Myglobals.SelectedLoadPatternS1;
            SelectedLoadCompinationS = Myglobals.SelectedLoadCompinationS;
            SelectedLoadCompinationSRES = Myglobals.SelectedLoadCompinationSRES;
            PatternOrCompinationS = Myglobals.PatternOrCompinationS;
            ShellForceComponent = Myglobals.ShellForceComponent;
        }

        /// <summary>
        /// Mirrors ApplyLoadDisplayStateToMyglobals field for field. The shell flag goes through
        /// the bridge getter rather than a Shell static.
        /// </summary>
        public void CaptureLoadDisplayStateFromMyglobals()
        {
            FrameShowPower = Frame.ShowPower;
            FrameShowPowerValue = Frame.ShowPowerValue;
            FrameLoadDisplayMode = Frame.LoadDisplayMode;
            JointShowPower = Joint.ShowPower;
            JointShowPowerValue = Joint.ShowPowerValue;
            ShellShowPower = Core.Model.StructuralModelAnalysisBridge.GetShellShowPower();
            ShellLoadDisplayMode = Shell.LoadDisplayMode;
            ShellLoadDisplayDirection = Shell.LoadDisplayDirection;
            ShellLoadDisplayIncludeUniform = Shell.LoadDisplayIncludeUniform;
            ShellLoadDisplayIncludeNonUniform = Shell.LoadDisplayIncludeNonUniform;
            ShellLoadDisplayAs3DShape = Shell.LoadDisplayAs3DShape;
            SelectedLoadPatterntoShow = Myglobals.SelectedLoadPatterntoShow;
        }

        public void ClearDiagramState()
        {
            // Only the switch is reset. The stored selections stay, but apply does not copy them
            // while DrawDiagram is 0.
            DrawDiagram = 0;
        }

        /// <summary>
        /// Zeroing these flags makes BuildLoadDisplayTitleSuffix return empty. Display modes,
        /// directions and values are kept for later use.
        /// </summary>
        public void ClearLoadDisplayState()
        {
            FrameShowPower = 0;
            JointShowPower = 0;
            ShellShowPower = 0;
            ShellLoadDisplayAs3DShape = 0;
        }

        /// <summary>
        /// Writes the geometry for Plan, Elev or View3D, sets that kind's window flag and
        /// SelectedPlan text, and then copies display state for the kinds that own it. Other kinds
        /// skip the switch.
        /// </summary>
        public void ApplyToMyglobals()
        {
            switch (Kind)
            {
                case ViewKind.Plan:
                    // Keep the backward-compatible global geometry variable in sync as well.
                    Myglobals.SelectedStory = SelectedStory;
                    Myglobals.startX2d = StartX2d;
                    Myglobals.startY2d = StartY2d;
                    // Plan zoom is written only when above 0.01 and is capped at 800. Elevation
                    // and 3D zoom are written as stored.
                    if (Zoom2d > 0.01) {
                        double p = Zoom2d;
                        if (p > 800.0) p = 800.0;
                        Myglobals.Zoom2d = p;
                    }
                    if (BitampWidth2d > 0) Myglobals.BitampWidth2d = BitampWidth2d;
                    if (BitampHight2d > 0) Myglobals.BitampHight2d = BitampHight2d;
                    Myglobals.ShowPlaneWindow = 1;
                    Myglobals.SelectedPlan = "Plan";
                    break;
                case ViewKind.Elev:
                    Myglobals.Selectedelev = SelectedElev;
                    Myglobals.SelectedelevN = SelectedElevN;
                    Myglobals.startXelev = StartXElev;
                    Myglobals.startYelev = StartYElev;
                    Myglobals.Zoomelev = ZoomElev;
                    if (BitampWidthElev > 0) Myglobals.BitampWidthelev = BitampWidthElev;
                    if (BitampHightElev > 0) Myglobals.BitampHightelev = BitampHightElev;
                    Myglobals.ShowEleveWindow = 1;
                    Myglobals.SelectedPlan = "ELEV";
                    break;
                case ViewKind.View3D:
                    Myglobals.startX3d = StartX3d;
                    Myglobals.startY3d = StartY3d;
                    Myglobals.startZ3d = StartZ3d;
                    Myglobals.Zoom3d = Zoom3d;
                    Myglobals.tXValue = TXValue;
                    Myglobals.tYValue = TYValue;
                    Myglobals.tZValue = TZValue;
                    Myglobals.EyeX = EyeX;
                    Myglobals.EyeY = EyeY;
                    Myglobals.EyeZ = EyeZ;
                    Myglobals.RotatePointX3d = RotatePointX3d;
                    Myglobals.RotatePointY3d = RotatePointY3d;
                    Myglobals.RotatePointZ3d = RotatePointZ3d;
                    Myglobals.valDX = OrbitYaw;
                    Myglobals.valDY = OrbitPitch;
                    // An invalid stored sector is derived from OrbitYaw before being written.
                    int ms = Tadweer;
                    if (ms < 1 || ms > 4)
                        ms = MIBEZO.Classes.View3D.View3DOrbitCamera.SectorForYaw(OrbitYaw);

                    Myglobals.Tadweer = ms;
                    if (BitampWidth3d > 0) Myglobals.BitampWidth3d = BitampWidth3d;
                    if (BitampHight3d > 0) Myglobals.BitampHight3d = BitampHight3d;
                    Myglobals.Show3DWindow = 1;
                    Myglobals.SelectedPlan = "3D";
                    break;
            }

            // Views that do not own independent display state leave the diagram and load globals
            // as the previous view set them.
            if (MIBEZO.Classes.ViewHosting.ViewKindUtil.OwnsIndependentDisplayState(Kind))
            {
                ApplyDiagramStateToMyglobals();
                ApplyLoadDisplayStateToMyglobals();
            }
        }

        /// <summary>Apply only the session-owned analytical diagram/deformation display state to globals.</summary>
        public void ApplyDiagramStateToMyglobals()
        {
            // These display settings are written even when DrawDiagram is 0, so turning a diagram
            // off also carries over the fill and include flags.
            Myglobals.DrawDiagram = DrawDiagram;
            Myglobals.AnyDiagram = AnyDiagram;
            Myglobals.DiagramValue = DiagramValue;
            Myglobals.DiagramFill = DiagramFill;
            Myglobals.DiagramIncludeFrames = DiagramIncludeFrames;
            Myglobals.DiagramIncludePiers = DiagramIncludePiers;
            Myglobals.ItIsPushOverResaults = ItIsPushOverResaults;

            // Only replace pattern/combination selection in views that persisted an analytical
            // diagram state.
            if (DrawDiagram == 0) return;

            Myglobals.SelectedLoadPattern = SelectedLoadPattern;
            // Clamping keeps one-based mode and step numbers at least 1, and turns a
            // pattern-or-combination flag below 1 into 1, the load-case choice. Example: 0 becomes
            // 1 in both cases.
            Myglobals.SelectedLoadPattern1 = Math.Max(1, SelectedLoadPattern1);
            Myglobals.SelectedLoadPatternPush = SelectedLoadPatternPush;
            Myglobals.SelectedLoadCompination = SelectedLoadCompination;
            Myglobals.SelectedLoadCompinationRES = SelectedLoadCompinationRES;
            Myglobals.PatternOrCompination = PatternOrCompination < 1 ? 1 : PatternOrCompination;
            Myglobals.SelectedLoadPatternR = SelectedLoadPatternR;
            Myglobals.SelectedLoadPatternR1 = Math.Max(1, SelectedLoadPatternR1);
            Myglobals.SelectedLoadCompinationR = SelectedLoadCompinationR;
            Myglobals.SelectedLoadCompinationRRES = SelectedLoadCompinationRRES;
            Myglobals.PatternOrCompinationR = PatternOrCompinationR < 1 ? 1 : PatternOrCompinationR;
            Myglobals.SelectedLoadPatternD = SelectedLoadPatternD;
            Myglobals.SelectedLoadPatternD1 = Math.Max(1, SelectedLoadPatternD1);
            Myglobals.SelectedLoadPatternDPush = SelectedLoadPatternDPush;
            Myglobals.SelectedLoadCompinationD = SelectedLoadCompinationD;
            Myglobals.SelectedLoadCompinationDRES = SelectedLoadCompinationDRES;
            Myglobals.PatternOrCompinationD = PatternOrCompinationD < 1 ? 1 : PatternOrCompinationD;
            Myglobals.SelectedLoadPatternS = SelectedLoadPatternS;
            Myglobals.SelectedLoadPatternS1 = Math.Max(1, SelectedLoadPatternS1);
            Myglobals.SelectedLoadCompinationS = SelectedLoadCompinationS;
            Myglobals.SelectedLoadCompinationSRES = SelectedLoadCompinationSRES;
            Myglobals.PatternOrCompinationS = PatternOrCompinationS < 1 ? 1 : PatternOrCompinationS;
            Myglobals.ShellForceComponent = ShellForceComponent;
        }

        /// <summary>
        /// The shell flag goes through the bridge setter. Every other value is assigned straight to
        /// its static.
        /// </summary>
        public void ApplyLoadDisplayStateToMyglobals()
        {
            Frame.ShowPower = FrameShowPower;
            Frame.ShowPowerValue = FrameShowPowerValue;
            Frame.LoadDisplayMode = FrameLoadDisplayMode;
            Joint.ShowPower = JointShowPower;
            Joint.ShowPowerValue = JointShowPowerValue;
            Core.Model.StructuralModelAnalysisBridge.SetShellShowPower(ShellShowPower);
            Shell.LoadDisplayMode = ShellLoadDisplayMode;
            Shell.LoadDisplayDirection = ShellLoadDisplayDirection;
            Shell.LoadDisplayIncludeUniform = ShellLoadDisplayIncludeUniform;
            Shell.LoadDisplayIncludeNonUniform = ShellLoadDisplayIncludeNonUniform;
            Shell.LoadDisplayAs3DShape = ShellLoadDisplayAs3DShape;
            Myglobals.SelectedLoadPatterntoShow = SelectedLoadPatterntoShow;
        }

        /// <summary>
        /// Title is a plain property, so changing a story, elevation or diagram leaves it stale
        /// until this runs.
        /// </summary>
        public void RefreshTitle()
        {
            Title = DefaultTitle(Kind, this);
        }
    }
}
