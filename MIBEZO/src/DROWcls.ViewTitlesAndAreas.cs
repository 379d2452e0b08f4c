/*
 * Builds the captions of the elevation and 3D view tabs from the analysis and diagram selection
 * held in Myglobals, and computes region outlines for the plan grid and for the selected
 * elevation, along with an eye-to-centroid distance. RenameElevation and Rename3D branch on
 * DrawDiagram (1 member force diagrams, 2 restraint reactions, 3 displacements, 0 plain). They
 * look up case or combination names through LoadsStoreAccess and write the tab text. On a MainForm
 * they then append a session suffix and notify DocumentViewService. FindAriasGridLines nodes the
 * grid lines with NetTopologySuite and polygonizes them into Myglobals.p1X/p1Y. FindAriasELEV
 * sorts and de-duplicates elevation coordinates into closed rectangular cells, and both
 * CalculateSurfaceDistance overloads leave their result in the shared Distance field.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIBEZO
{
    partial class DROWcls
    {
        //دالة منشغلة بالرسم
        //************************
        public void RenameElevation()
        {
            //
            //  Rename of Elevation Title
            //
            if (Myglobals.IfAnalysis == 1)
            {
            // Force-diagram branch. The caption is assembled as Title + " - (" + case or
            // combination name + ")" + optional mode or step suffix.
            if (Myglobals.DrawDiagram == 1)
            {
                // The caption starts with the name of the selected elevation grid line. When
                // TryGetGridLine fails or yields null, the name part is empty and the text ends in
                // "Elevation View - ".
                string Title = "Elevation View - " + (GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out MIBEZO.Classes.StructuralGridLine elev) && elev != null ? elev.Name : string.Empty);
                string PatternOrComp = "";
                string PatternOrComp1 = "";

                // AnyDiagram picks the diagram label. A value outside 1..6 leaves Title with only
                // the elevation name.
                if (Myglobals.AnyDiagram == 1) Title = Title + " - Axial Force Diagram";
                if (Myglobals.AnyDiagram == 2) Title = Title + " - Shear Force 2-2 Diagram";
                if (Myglobals.AnyDiagram == 3) Title = Title + " - Shear Force 3-3 Diagram";
                if (Myglobals.AnyDiagram == 4) Title = Title + " - Moment 2-2 Diagram";
                if (Myglobals.AnyDiagram == 5) Title = Title + " - Moment 3-3 Diagram";
                if (Myglobals.AnyDiagram == 6) Title = Title + " - Torsion";

                // Case and combination names are only resolved for ordinary (non-pushover)
                // results. The pushover check further down replaces PatternOrComp on its own.
                if (Myglobals.ItIsPushOverResaults == 0)
                {
                    // PatternOrCompination == 1 selects a load case, and any other value selects a
                    // combination. The selected indices are zero-based while the store is
                    // one-based, hence the + 1.
                    if (Myglobals.PatternOrCompination == 1)
                    {
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Name;

                        // Type 1 cases are labelled as mode shapes with a mode number and period.
                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 1)//**** اس kind of load is response spectrum
                        {
                            // IsAnyModal gives the row in Modals.Tsec, and the one-based mode
                            // number minus one gives the column. For example, mode 3 with Tsec[r,
                            // 2] = 0.4567 produces " - Mode 3 - Period 0.457" after rounding to
                            // three decimals.
                            int RedMode = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).IsAnyModal;
                            Title = Title + " - Mode Shape";
                            PatternOrComp1 = " - Mode " + Myglobals.SelectedLoadPattern1.ToString() + " - Period " + Math.Round(Modals.Tsec[RedMode, Myglobals.SelectedLoadPattern1 - 1], 3);
                        }
                        // Type 0 cases look for the Seismic load pattern they reference and show
                        // the current step against Asce.DirNum as the total.
                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 0)//**** IS kind of load is nonlinear load
                        {
                            // Patterns are scanned from 1 to Loads.Number, and the first Seismic
                            // pattern whose Name equals the case's AnyLoadPattern wins. With step
                            // 2 and DirNum 5 the suffix is " Step 2/5". If no pattern matches,
                            // PatternOrComp1 stays empty.
                            for (int i = 1; i <= Loads.Number; i++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                                {
                                    if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).AnyLoadPattern ==
                                        LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                    {
                                        int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                        PatternOrComp1 = " Step " + Myglobals.SelectedLoadPattern1.ToString() + "/" + Steps.ToString();
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // For a combination, only its name goes inside the parentheses and no
                        // suffix is added.
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompination + 1).Name;

                    }
                }
                // This check runs after the block above, so a pushover result always shows
                // "PushOver Diagram n" inside the parentheses.
                if (Myglobals.ItIsPushOverResaults == 1)
                    PatternOrComp = ("PushOver Diagram " + Myglobals.SelectedLoadPatternPush.ToString());


                    // A sample result is "Elevation View - A - Moment 3-3 Diagram - (DEAD)". Any
                    // mode or step suffix follows the closing parenthesis.
                    F.tabPageELEV.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;



            }
            // The reactions branch reads the R-suffixed selection globals. It has no pushover
            // test, so a case or combination name is always shown.
            if (Myglobals.DrawDiagram == 2)
            {
                string Title = "Elevation View - " + (GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out MIBEZO.Classes.StructuralGridLine elev) && elev != null ? elev.Name : string.Empty) + " - Restraint Reactions";
                string PatternOrComp = "";
                string PatternOrComp1 = "";

                if (Myglobals.PatternOrCompinationR == 1)
                {
                    // Same lookup as in the force-diagram branch, but indexed by
                    // SelectedLoadPatternR.
                    PatternOrComp = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Name;

                    if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 1)//**** اس kind of load is response spectrum
                    {
                        int RedMode = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).IsAnyModal;
                        Title = Title + " - Mode Shape";
                        // The mode number comes from SelectedLoadPatternR1, so the reactions view
                        // can show a different mode than the force diagrams.
                        PatternOrComp1 = " - Mode " + Myglobals.SelectedLoadPatternR1.ToString() + " - Period " + Math.Round(Modals.Tsec[RedMode, Myglobals.SelectedLoadPatternR1 - 1], 3);
                    }
                    if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 0)//**** IS kind of load is nonlinear load
                    {
                        for (int i = 1; i <= Loads.Number; i++)
                        {
                            if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).AnyLoadPattern ==
                                    LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                {
                                    int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                    PatternOrComp1 = " Step " + Myglobals.SelectedLoadPatternR1.ToString() + "/" + Steps.ToString();
                                    break;
                                }
                            }
                        }

                    }
                }
                else
                {
                    // The combination index here is SelectedLoadCompinationR, independent of the
                    // diagram selection.
                    PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationR + 1).Name;

                }

                    F.tabPageELEV.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;


            }
            // The displacements branch reads the D-suffixed globals, and SelectedLoadPatternDPush
            // for pushover results.
            if (Myglobals.DrawDiagram == 3)
            {
                string Title = "Elevation View - " + (GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out MIBEZO.Classes.StructuralGridLine elev) && elev != null ? elev.Name : string.Empty) + " - Displacements";
                string PatternOrComp = "";
                string PatternOrComp1 = "";

                if (Myglobals.ItIsPushOverResaults == 0)
                {
                    if (Myglobals.PatternOrCompinationD == 1)
                    {
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).Name;

                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).Type == 1)//**** اس kind of load is response spectrum
                        {
                            int RedMode = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).IsAnyModal;
                            Title = Title + " - Mode Shape";
                            // Period lookup as before, with SelectedLoadPatternD1 as the one-based
                            // mode number.
                            PatternOrComp1 = " - Mode " + Myglobals.SelectedLoadPatternD1.ToString() + " - Period " + Math.Round(Modals.Tsec[RedMode, Myglobals.SelectedLoadPatternD1 - 1], 3);
                        }
                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).Type == 0)//**** IS kind of load is nonlinear load
                        {
                            for (int i = 1; i <= Loads.Number; i++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                                {
                                    if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).AnyLoadPattern ==
                                        LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                    {
                                        int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                        PatternOrComp1 = " Step " + Myglobals.SelectedLoadPatternD1.ToString() + "/" + Steps.ToString();
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // The displacement combination comes from SelectedLoadCompinationD.
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).Name;

                    }
                }
                // For pushover displacements the DPush index replaces the case or combination
                // name.
                if (Myglobals.ItIsPushOverResaults == 1)
                    PatternOrComp = ("PushOver Diagram " + Myglobals.SelectedLoadPatternDPush.ToString());


                    F.tabPageELEV.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;

            }
            // With analysis results but no diagram chosen, only the elevation name is shown.
            if (Myglobals.DrawDiagram == 0)
                    F.tabPageELEV.Text = "Elevation View - "+(GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out MIBEZO.Classes.StructuralGridLine elev) && elev != null ? elev.Name : string.Empty);
              
            }
            else
            {

                // Without analysis results the caption is only the elevation name, whatever
                // DrawDiagram holds.
                F.tabPageELEV.Text = "Elevation View - " + (GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out MIBEZO.Classes.StructuralGridLine elev) && elev != null ? elev.Name : string.Empty);
            }
            // Only a MainForm host gets the suffix and the sync. The suffix is appended before
            // SyncElevStoryAndTitles so that the synced text includes it.
            if (F is MainForm mf)
            {
                // The suffix text comes from ViewSession and is based on the current Myglobals
                // state.
                mf.tabPageELEV.Text += ViewSession.LoadDisplayTitleSuffixFromMyglobals();
                DocumentViewService.SyncElevStoryAndTitles(mf.tabPageELEV.Text);
            }
        }
        //===========================================================
        public void Rename3D()
        {
            //
            //  Rename of 3D View Title Title
            //
            if (Myglobals.IfAnalysis == 1)
            {
                // Same branch structure as RenameElevation, but it writes tabPage3D and has no
                // grid line name. Diagram labels have no leading " - " because Title already ends
                // with "3D View - ".
                if (Myglobals.DrawDiagram == 1)
                {
                    string Title = "3D View - ";
                    string PatternOrComp = "";
                    string PatternOrComp1 = "";

                    // For example, AnyDiagram = 2 gives "3D View - Shear Force 2-2 Diagram".
                    if (Myglobals.AnyDiagram == 1) Title = Title + "Axial Force Diagram";
                    if (Myglobals.AnyDiagram == 2) Title = Title + "Shear Force 2-2 Diagram";
                    if (Myglobals.AnyDiagram == 3) Title = Title + "Shear Force 3-3 Diagram";
                    if (Myglobals.AnyDiagram == 4) Title = Title + "Moment 2-2 Diagram";
                    if (Myglobals.AnyDiagram == 5) Title = Title + "Moment 3-3 Diagram";
                    if (Myglobals.AnyDiagram == 6) Title = Title + "Torsion";

                    // Pushover results skip the case lookup, and their name is set at the check
                    // below.
                    if (Myglobals.ItIsPushOverResaults == 0)
                    {
                        if (Myglobals.PatternOrCompination == 1)
                        {
                            PatternOrComp = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Name;

                            if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 1)//**** اس kind of load is response spectrum
                            {
                                int RedMode = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).IsAnyModal;
                                // Type 1 cases add " - Mode Shape" after the diagram label, as in
                                // the elevation caption.
                                Title = Title + " - Mode Shape";
                                PatternOrComp1 = " - Mode " + Myglobals.SelectedLoadPattern1.ToString() + " - Period " + Math.Round(Modals.Tsec[RedMode, Myglobals.SelectedLoadPattern1 - 1], 3);
                            }
                            if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 0)//**** IS kind of load is nonlinear load
                            {
                                for (int i = 1; i <= Loads.Number; i++)
                                {
                                    if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                                    {
                                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).AnyLoadPattern ==
                                            LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                        {
                                            int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                            // Step suffix format matches the elevation caption,
                                            // for example " Step 1/4".
                                            PatternOrComp1 = " Step " + Myglobals.SelectedLoadPattern1.ToString() + "/" + Steps.ToString();
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompination + 1).Name;

                        }
                    }
                    // Pushover results override whatever name was resolved, using
                    // SelectedLoadPatternPush.
                    if (Myglobals.ItIsPushOverResaults == 1)
                        PatternOrComp = ("PushOver Diagram " + Myglobals.SelectedLoadPatternPush.ToString());


                    // A sample caption is "3D View - Axial Force Diagram - (LIVE)".
                    F.tabPage3D.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;

                }
                // Reaction captions follow the R-suffixed selection, and no pushover variant
                // exists here.
                if (Myglobals.DrawDiagram == 2)
                {
                    string Title = "3D View - Restraint Reactions";
                    string PatternOrComp = "";
                    string PatternOrComp1 = "";

                    if (Myglobals.PatternOrCompinationR == 1)
                    {
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Name;

                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 1)//**** اس kind of load is response spectrum
                        {
                            int RedMode = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).IsAnyModal;
                            Title = Title + " - Mode Shape";
                            // Mode and period come from the reaction selection globals, in the
                            // same way as the elevation branch.
                            PatternOrComp1 = " - Mode " + Myglobals.SelectedLoadPatternR1.ToString() + " - Period " + Math.Round(Modals.Tsec[RedMode, Myglobals.SelectedLoadPatternR1 - 1], 3);
                        }
                        if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 0)//**** IS kind of load is nonlinear load
                        {
                            for (int i = 1; i <= Loads.Number; i++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                                {
                                    if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).AnyLoadPattern ==
                                        LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                    {
                                        int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                        PatternOrComp1 = " Step " + Myglobals.SelectedLoadPatternR1.ToString() + "/" + Steps.ToString();
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationR + 1).Name;

                    }

                    // A sample caption is "3D View - Restraint Reactions - (COMB1)".
                    F.tabPage3D.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;


                }
                // In the displacements branch, mode-shape cases get their own caption format
                // instead of the shared one.
                if (Myglobals.DrawDiagram == 3)
                {
                    string Title = "3D View - Displacements";
                    string PatternOrComp = "";
                    string PatternOrComp1 = "";
                    // This flag stops the generic caption further down from overwriting the
                    // mode-shape caption written inside the Type 1 block.
                    bool modeShapeTitleSet = false;

                    if (Myglobals.ItIsPushOverResaults == 0)
                    {
                        if (Myglobals.PatternOrCompinationD == 1)
                        {
                            // The case is fetched once and reused for its name, type, modal row
                            // and referenced pattern.
                            var lc = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1);
                            PatternOrComp = lc.Name;
                            if (lc.Type == 1)
                            {
                                // The title is replaced, not extended. This caption uses " ("
                                // rather than " - (", and its mode and period text comes from
                                // ViewSession.ModalModePeriodSuffix.
                                Title = "3D View Mode Shape";
                                // The modal row and the one-based mode number are passed, so the
                                // suffix is built outside this method.
                                PatternOrComp1 = ViewSession.ModalModePeriodSuffix(lc.IsAnyModal, Myglobals.SelectedLoadPatternD1);
                                F.tabPage3D.Text = Title + " (" + PatternOrComp + ")" + PatternOrComp1;
                                modeShapeTitleSet = true;
                            }
                            // Nonlinear cases reuse the Seismic-pattern step search, comparing
                            // against lc.AnyLoadPattern.
                            if (lc.Type == 0)
                            {
                                for (int i = 1; i <= Loads.Number; i++)
                                {
                                    if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                                    {
                                        if (lc.AnyLoadPattern ==
                                            LoadsStoreAccess.EnsureLoadPattern(i).Name)
                                        {
                                            int Steps = LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                            PatternOrComp1 = " Step " + Myglobals.SelectedLoadPatternD1.ToString() + "/" + Steps.ToString();
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // The displacement combination name is taken from
                            // SelectedLoadCompinationD.
                            PatternOrComp = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).Name;

                        }
                    }
                    // The flag can only be set for non-pushover results, so pushover displacements
                    // always reach this caption.
                    if (!modeShapeTitleSet)
                    {
                        // Pushover displacements show the DPush index in place of a case name.
                        if (Myglobals.ItIsPushOverResaults == 1)
                            PatternOrComp = ("PushOver Diagram " + Myglobals.SelectedLoadPatternDPush.ToString());


                        F.tabPage3D.Text = Title + " - (" + PatternOrComp + ")" + PatternOrComp1;
                    }
                }
                // With analysis results but no diagram chosen, the caption is the bare "3D View".
                if (Myglobals.DrawDiagram == 0)
                    F.tabPage3D.Text = "3D View";
            }
            else
            {

                // Without analysis results the caption ignores DrawDiagram entirely.
                F.tabPage3D.Text = "3D View ";
            }
            // On a MainForm the suffix is appended first, and then every View3D document title is
            // refreshed. Unlike the elevation path, no text is passed to DocumentViewService here.
            if (F is MainForm mf)
            {
                mf.tabPage3D.Text += ViewSession.LoadDisplayTitleSuffixFromMyglobals();
                MIBEZO.Classes.ViewHosting.DocumentViewService.RefreshTitlesOfKind(MIBEZO.Classes.ViewHosting.ViewKind.View3D);
            }
        }

        //===========================================================
        private void FindAriasGridLines()
        {
            // The whole computation is guarded. Any exception is written to the debug output, and
            // the catch leaves both area counters at 0.
            try
            {
                // Segments whose endpoints are closer than this distance are discarded as
                // degenerate.
                const double epsilon = 1e-3; // حساسية الاقتراب (يمكن تعديلها)

                // 1) تهيئة وإعداد
                AriaNo = 0;
                // The count is reset before any work, so an early return or a zero-polygon result
                // leaves Myglobals.AriaNo at 0.
                Myglobals.AriaNo = AriaNo;

                // The total includes X, Y and diagonal lines. The buffers are sized AllLine + 1
                // because grid lines are addressed from 1.
                AllLine = GridLine.OnX + GridLine.OnY + GridLine.OnXY;

                // ابدأ الفهرس من 1
                LineX1Real = new double[AllLine + 1];
                // These coordinate and visibility buffers are class fields, refilled from the grid
                // store on every call.
                LineY1Real = new double[AllLine + 1];
                LineX2Real = new double[AllLine + 1];
                LineY2Real = new double[AllLine + 1];
                LineVisible = new int[AllLine + 1];
                // Grid line i in the store maps to slot i in each buffer.
                for (int i = 1; i <= AllLine; i++)
                {
                    var gl = GridStoreAccess.EnsureGridLine(i);
                    LineVisible[i] = gl.Visible;
                    LineX1Real[i] = gl.X1Real;
                    LineY1Real[i] = gl.Y1Real;
                    LineX2Real[i] = gl.X2Real;
                    LineY2Real[i] = gl.Y2Real;
                }
                // With no grid lines the buffers are left empty-sized, and the method returns with
                // AriaNo = 0.
                if (AllLine <= 0)
                    return;
                // 2) تحويل الخطوط إلى شكل هندسي (LineString) فقط إذا كانت مرئية
                List<Geometry> allLines = new List<Geometry>();
                // Builds a list of NetTopologySuite segments from the grid line buffers.
                for (int i = 1; i <= AllLine; i++)
                {
                    // Only grid lines whose Visible flag is 0 become segments.
                    if (LineVisible[i] == 0)
                    {
                        var c1 = new Coordinate(LineX1Real[i], LineY1Real[i]);
                        var c2 = new Coordinate(LineX2Real[i], LineY2Real[i]);

                        // For example, a line from (0,0) to (0,0.0005) is shorter than epsilon and
                        // is dropped.
                        if (c1.Distance(c2) > epsilon)
                        {
                            // Each accepted grid line becomes a two-point LineString in plan
                            // coordinates.
                            var ls = new LineString(new Coordinate[] { c1, c2 });
                            allLines.Add(ls);
                        }
                    }
                }

                // 3) دمج الخطوط باستخدام union
                Geometry unioned = allLines[0];
                // Folding Union over the segments nodes them, splitting each line wherever another
                // crosses it. Polygonizer only forms faces from noded edges, so this step must
                // come before polygonizing. When no segment was accepted, allLines[0] throws and
                // the catch reports zero areas.
                for (int i = 1; i < allLines.Count; i++)
                {
                    unioned = unioned.Union(allLines[i]);
                }

                // 4) استخراج أجزاء الحدود من الشبكة
                var chunks = new List<Geometry>();
                // The union is usually a MultiLineString, and each component is added separately
                // as a noded edge.
                for (int i = 0; i < unioned.NumGeometries; i++)
                {
                    chunks.Add(unioned.GetGeometryN(i));
                }

                // 5) تشغيل Polygonize لبناء المضلعات
                Polygonizer polygonizer = new Polygonizer();
                // Polygonizer takes all noded edges together before any result is read.
                polygonizer.Add(chunks);
                // Each minimal closed face becomes one polygon. For example, three X lines
                // crossing three Y lines form a 2×2 grid and yield 4 polygons.
                var polygons = polygonizer.GetPolygons();

                // 6) استخلاص النتائج
                if (polygons.Count > 0)
                {
                    // Rows are sized AriaNo + 2 and columns GridPoint.Number2d + 2, so polygon k
                    // and its points can be addressed from 1.
                    AriaNo = polygons.Count;
                    Myglobals.AriaNo = AriaNo;
                    Myglobals.AriaPointNo = new int[AriaNo + 2];
                    Myglobals.p1X = new double[AriaNo + 2, GridPoint.Number2d + 2];
                    Myglobals.p1Y = new double[AriaNo + 2, GridPoint.Number2d + 2];

                    // idx numbers polygons from 1 in the order Polygonizer returns them.
                    int idx = 1;
                    foreach (var poly in polygons)
                    {
                        // For a polygon without holes, Coordinates is its closed shell. The first
                        // point is repeated at the end, so a rectangle gives n = 5.
                        var coords = poly.Coordinates;
                        int n = coords.Length;
                        // AriaPointNo stores the ring length, including the closing point.
                        Myglobals.AriaPointNo[idx] = n;

                        // ابدأ من 1 لتفادي الفهرس 0
                        for (int i = 0; i < n; i++)
                        {
                            // Point i of the ring goes into column i + 1.
                            Myglobals.p1X[idx, i + 1] = coords[i].X;
                            Myglobals.p1Y[idx, i + 1] = coords[i].Y;
                        }
                        idx++;
                    }
                }
                else
                {
                    // التحقق من embedded geometry
                    var danglingLines = polygonizer.GetDangles();
                    // هنا يمكنك تتبع تلك الخطوط العالقة للتحقق من أسباب عدم بناء المضلع
                    System.Diagnostics.Debug.WriteLine($"Dangles count: {danglingLines.Count}");
                }



            }
            catch (Exception ex)
            {
                // Any failure is logged and the area count is forced to zero, so callers see no
                // regions.
                System.Diagnostics.Debug.WriteLine("خطأ: " + ex.Message);
                AriaNo = 0;
                Myglobals.AriaNo = 0;
            }
        }
        //********

        public void FindAriasELEV()
        {
            // The selected elevation's point count bounds every loop below. Points 1..pointN_k are
            // read from the grid store through their integer Xelev and Yelev.
            int pointN_k = Myglobals.elevPointNumbers[Myglobals.Selectedelev];
            int Xc = 0;
            int[] a = new int[pointN_k + 1];
            int[] b = new int[pointN_k + 1];
            int[] c = new int[pointN_k + 1];
            int tt1 = 0;
            int k1 = pointN_k;
            int k2 = pointN_k;
            // This scratch array has a fixed capacity of 5000 and is used from index 1.
            int[] xtemp = new int[5000];
            for (int i = 1; i <= k1; i++)
            {
                var gp = GridStoreAccess.EnsureGridPoint(i);
                xtemp[i] = gp.Xelev;
            }
            // 1000000 serves as the starting minimum, so coordinates are expected to lie below it.
            int tt = 1000000;
            for (int i = 1; i <= k1; i++)
            {
                a[i] = xtemp[i];
                b[i] = i;
            }
            // Selection sort: each pass finds the smallest value still in a[1..k2], and because of
            // >= a tie takes the later position. That value goes into c[i], and the tail of a
            // shifts left over it. For example, a = {30,10,20} gives c = {10,20,30}.
            for (int i = 1; i <= k1; i++)
            {
                tt = 1000000;
                for (int j = 1; j <= k2; j++)
                {
                    if (tt >= a[j])
                    {
                        tt = a[j];
                        tt1 = b[j];
                    }
                }
                c[i] = tt;
                k2 = k2 - 1;
                // Shifting closes the gap at tt1. Resetting b[j] = j keeps b equal to the current
                // positions, so tt1 always indexes a.
                for (int j = tt1; j <= k2; j++)
                {
                    a[j] = a[j + 1];
                    b[j] = j;
                }
            }
            // xtemp now holds the Xelev values in ascending order.
            for (int i = 1; i <= k1; i++)
                xtemp[i] = c[i];
            int k = 0;
            // De-duplication keeps a value only when the next one differs, so each run collapses
            // to one entry. For example, {0,0,300,300,600} becomes {0,300,600} and Xc = 3.
            for (int i = 1; i <= k1; i++)
            {
                if (xtemp[i] != xtemp[i + 1])
                {
                    k = k + 1;
                    c[k] = xtemp[i];
                }
            }
            for (int i = 1; i <= k; i++)
                xtemp[i] = c[i];
            Xc = k;
            // The same sort and de-duplication are repeated for Yelev values to get the distinct
            // rows.
            int Yc = 0;
            a = new int[pointN_k + 1];
            b = new int[pointN_k + 1];
            c = new int[pointN_k + 1];
            tt1 = 0;
            k1 = pointN_k;
            k2 = pointN_k;
            int[] ytemp = new int[5000];
            for (int i = 1; i <= k1; i++)
            {
                var gp = GridStoreAccess.EnsureGridPoint(i);
                ytemp[i] = gp.Yelev;
            }
            // Same starting minimum as for the X pass, with the same expected coordinate range.
            tt = 1000000;
            for (int i = 1; i <= k1; i++)
            {
                a[i] = ytemp[i];
                b[i] = i;
            }
            // Same selection sort as for X, now over the Yelev values.
            for (int i = 1; i <= k1; i++)
            {
                tt = 1000000;
                for (int j = 1; j <= k2; j++)
                {
                    if (tt >= a[j])
                    {
                        tt = a[j];
                        tt1 = b[j];
                    }
                }
                c[i] = tt;
                k2 = k2 - 1;
                for (int j = tt1; j <= k2; j++)
                {
                    a[j] = a[j + 1];
                    b[j] = j;
                }
            }
            for (int i = 1; i <= k1; i++)
                ytemp[i] = c[i];
            k = 0;
            // Distinct Y values are collected in ascending order, and Yc ends as their count.
            for (int i = 1; i <= k1; i++)
            {
                if (ytemp[i] != ytemp[i + 1])
                {
                    k = k + 1;
                    c[k] = ytemp[i];
                }
            }
            for (int i = 1; i <= k; i++)
                ytemp[i] = c[i];
            Yc = k;
            // The scratch allocator is reset before the cell count is zeroed and the ELEV arrays
            // are written.
            MIBEZO.Core.Model.LegacyElevScratchAllocator.ResetAndAllocateInitial(256);
            Myglobals.AriaNoELEV = 0;
            // One cell is made per pair of adjacent distinct X values and adjacent distinct Y
            // values, giving (Xc − 1)·(Yc − 1) cells. For example, Xc = 3 and Yc = 4 give 6 cells.
            for (int i = 1; i < Xc; i++)
            {
                for (int j = 1; j < Yc; j++)
                {
                    Myglobals.AriaNoELEV = Myglobals.AriaNoELEV + 1;
                    // Each cell has five points: four corners and a repeat of the first to close
                    // the outline.
                    Myglobals.AriaPointNoELEV[Myglobals.AriaNoELEV] = 5;
                    // Corners go in the order (x_i, y_j), (x_i+1, y_j), (x_i+1, y_j+1), (x_i,
                    // y_j+1).
                    Myglobals.p1XELEV[Myglobals.AriaNoELEV, 1] = xtemp[i];
                    Myglobals.p1YELEV[Myglobals.AriaNoELEV, 1] = ytemp[j];
                    // The first grid point whose Xelev and Yelev equal this corner supplies the
                    // real X, Y and Z from the selected elevation's point arrays. When nothing
                    // matches, the R entries for this corner are not written.
                    for (int z = 1; z < pointN_k + 1; z++)
                    {
                        var gp = GridStoreAccess.EnsureGridPoint(z);
                        if (gp.Xelev == Myglobals.p1XELEV[Myglobals.AriaNoELEV, 1] &
                            gp.Yelev == Myglobals.p1YELEV[Myglobals.AriaNoELEV, 1])
                        {
                            Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 1] = Myglobals.elevPointX[Myglobals.Selectedelev, z];
                            Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 1] = Myglobals.elevPointY[Myglobals.Selectedelev, z];
                            Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 1] = Myglobals.elevPointZ[Myglobals.Selectedelev, z];
                            break;
                        }
                    }


                    // Second corner: next X value, same Y row.
                    Myglobals.p1XELEV[Myglobals.AriaNoELEV, 2] = xtemp[i + 1];
                    Myglobals.p1YELEV[Myglobals.AriaNoELEV, 2] = ytemp[j];
                    // Same first-match lookup for the second corner.
                    for (int z = 1; z < pointN_k + 1; z++)
                    {
                        var gp = GridStoreAccess.EnsureGridPoint(z);
                        if (gp.Xelev == Myglobals.p1XELEV[Myglobals.AriaNoELEV, 2] &
                            gp.Yelev == Myglobals.p1YELEV[Myglobals.AriaNoELEV, 2])
                        {
                            Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 2] = Myglobals.elevPointX[Myglobals.Selectedelev, z];
                            Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 2] = Myglobals.elevPointY[Myglobals.Selectedelev, z];
                            Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 2] = Myglobals.elevPointZ[Myglobals.Selectedelev, z];
                            break;
                        }
                    }

                    // Third corner: next X value and next Y row, diagonally opposite the first.
                    Myglobals.p1XELEV[Myglobals.AriaNoELEV, 3] = xtemp[i + 1];
                    Myglobals.p1YELEV[Myglobals.AriaNoELEV, 3] = ytemp[j + 1];
                    // Same first-match lookup for the third corner.
                    for (int z = 1; z < pointN_k + 1; z++)
                    {
                        var gp = GridStoreAccess.EnsureGridPoint(z);
                        if (gp.Xelev == Myglobals.p1XELEV[Myglobals.AriaNoELEV, 3] &
                            gp.Yelev == Myglobals.p1YELEV[Myglobals.AriaNoELEV, 3])
                        {
                            Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 3] = Myglobals.elevPointX[Myglobals.Selectedelev, z];
                            Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 3] = Myglobals.elevPointY[Myglobals.Selectedelev, z];
                            Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 3] = Myglobals.elevPointZ[Myglobals.Selectedelev, z];
                            break;
                        }
                    }

                    // Fourth corner: original X value, next Y row.
                    Myglobals.p1XELEV[Myglobals.AriaNoELEV, 4] = xtemp[i];
                    Myglobals.p1YELEV[Myglobals.AriaNoELEV, 4] = ytemp[j + 1];
                    // Same first-match lookup for the fourth corner.
                    for (int z = 1; z < pointN_k + 1; z++)
                    {
                        var gp = GridStoreAccess.EnsureGridPoint(z);
                        if (gp.Xelev == Myglobals.p1XELEV[Myglobals.AriaNoELEV, 4] &
                            gp.Yelev == Myglobals.p1YELEV[Myglobals.AriaNoELEV, 4])
                        {
                            Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 4] = Myglobals.elevPointX[Myglobals.Selectedelev, z];
                            Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 4] = Myglobals.elevPointY[Myglobals.Selectedelev, z];
                            Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 4] = Myglobals.elevPointZ[Myglobals.Selectedelev, z];
                            break;
                        }
                    }



                    // The closing point copies corner 1 in both elevation and real coordinates, so
                    // the outline is closed in both systems.
                    Myglobals.p1XELEV[Myglobals.AriaNoELEV, 5] = Myglobals.p1XELEV[Myglobals.AriaNoELEV, 1];
                    Myglobals.p1YELEV[Myglobals.AriaNoELEV, 5] = Myglobals.p1YELEV[Myglobals.AriaNoELEV, 1];
                    Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 5] = Myglobals.p1XELEVR[Myglobals.AriaNoELEV, 1];
                    Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 5] = Myglobals.p1YELEVR[Myglobals.AriaNoELEV, 1];
                    Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 5] = Myglobals.p1ZELEVR[Myglobals.AriaNoELEV, 1];
                }
            }
        }
        //**** Calculate Distance From a Plane to EyeLevel
        private void CalculateSurfaceDistance(double tx1D, double ty1D, double tz1D,
                                              double tx2D, double ty2D, double tz2D,
                                              double tx3D, double ty3D, double tz3D,
                                              double tx4D, double ty4D, double tz4D)
        {
            // Distance is the Euclidean distance from the eye position to the mean of the four
            // corners. For example, a unit square at z = 0 with the eye at (0.5, 0.5, 2) gives
            // Distance = 2.
            double X = Myglobals.EyeX;
            double Y = Myglobals.EyeY;
            double Z = Myglobals.EyeZ;
            // The mean of the four corners is the plain average of the vertices. It is not
            // area-weighted.
            double CenterX = (tx1D + tx2D + tx3D + tx4D) / 4;
            double CenterY = (ty1D + ty2D + ty3D + ty4D) / 4;
            double CenterZ = (tz1D + tz2D + tz3D + tz4D) / 4;
            // The result overwrites the shared Distance field instead of being returned.
            Distance = Math.Sqrt(Math.Pow((CenterX - X), 2) + Math.Pow((CenterY - Y), 2) + Math.Pow((CenterZ - Z), 2));
        }
        //*********
        private void CalculateSurfaceDistance(double[] tx, double[] ty, double[] tz, int N, int j)
        {
            // Same distance as the four-corner overload, but over N points taken from arrays
            // shared by several shapes.
            double X = Myglobals.EyeX;
            double Y = Myglobals.EyeY;
            double Z = Myglobals.EyeZ;
            double sumX = 0, sumY = 0, sumZ = 0;

            // j is an offset, so entries j + 1 through j + N are averaged. For example, j = 4 and
            // N = 5 read indices 5..9.
            for (int i = 1 + j; i <= N + j; i++)
            {
                sumX += tx[i];
                sumY += ty[i];
                sumZ += tz[i];
            }

            // N must be positive. With N = 0 each sum is 0/0, which is NaN, and Distance becomes
            // NaN.
            double CenterX = sumX / N;
            double CenterY = sumY / N;
            double CenterZ = sumZ / N;

            // The result overwrites Distance, the same field written by the four-corner overload.
            Distance = Math.Sqrt(Math.Pow((CenterX - X), 2) + Math.Pow((CenterY - Y), 2) + Math.Pow((CenterZ - Z), 2));
        }
    }
}
