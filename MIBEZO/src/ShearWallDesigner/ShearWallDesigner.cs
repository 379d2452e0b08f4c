/*
 * Designs reinforced-concrete shear-wall piers from wall analysis forces and keeps the whole
 * session in static shared state. Run rebuilds the load menu and sets the shared load-selection
 * globals for each selected item, once per spectrum direction where needed. For each pass it
 * computes wall forces, integrates them into pier diagrams and sorts the stations into per-story
 * records, then restores the globals and designs each pier. Manual detail edits are kept by pier
 * name and story number, so DesignPier reapplies them after every rerun. WriteToProject and
 * TryReadFromProject store only the settings, the selection and the edits, in one fixed line
 * order. Report turns the current Piers and Log into plain text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MIBEZO.Analysis;
using MIBEZO.Classes;

namespace MIBEZO.ShearWallDesigner
{
    #region Engine - domain records

    //------------------------------------------------------------------ ETABS item
    public sealed class SwLoadItem
    {
        /// <summary>
        /// Sets both the "C"/"P" prefix of Key and which shared index global Run assigns for this
        /// item.
        /// </summary>
        public bool   IsCombo;
        /// <summary>
        /// Run subtracts one from this value before writing it to the zero-based selection globals.
        /// </summary>
        public int    Index;          // ETABS loads-combination number / load-case number (1-based)
        public string Name;
        /// <summary>
        /// Run makes two passes for such an item, with direction 1 labelled "(Max)" and direction 2
        /// labelled "(Min)".
        /// </summary>
        public bool   Spectrum;       // target on the analysed spectrum: run it as (Max) and (Min) - ETABS uses |max|
        public bool   Selected;
        /// <summary>
        /// Built from kind and name only, so a combination "D+L" gives "C:D+L" and a case gives
        /// "P:name". Selection is saved and matched through this text, so it still applies after
        /// items are renumbered, and items of one kind with one name share a key.
        /// </summary>
        public string Key { get { return (IsCombo ? "C" : "P") + ":" + Name; } }
    }

    //------------------------------------------------------------------ one line of the design
    public sealed class SwPierRecord
    {
        /// <summary>
        /// Matched case-insensitively by FindPier, and used as the first part of the Edits key.
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Readable text built by ResolveMaterials that records where each strength came from;
        /// Report prints it.
        /// </summary>
        public string Source = "";
        /// <summary>
        /// Millimetres, converted from the metre values of the first diagram seen for this pier.
        /// </summary>
        public double LwMm, TMm, HwMm;
        public double Fc, Fy, Fyt, Es;          // MPa actually used (resolved or overridden)
        public int    MaterialIndex;
        public double ZBot, ZTop;                // wall elevation range (m)
        /// <summary>
        /// Replaced by each later diagram of the same pier, so after Run it holds the last pass's
        /// diagram.
        /// </summary>
        public MIBEZO.Analysis.PierSectionForces.Diagram Diagram;
        /// <summary>
        /// Filled by Run in ascending story-number order, so the first entry is the lowest story.
        /// </summary>
        public List<SwStoryRecord> Stories = new List<SwStoryRecord>();
        public List<string>        Notes   = new List<string>();

        /// <summary>
        /// Stories without quantities (not designed or without demands) add nothing to the total.
        /// </summary>
        public double SteelKg    { get { double s = 0;    foreach (SwStoryRecord r in Stories) if (r.Qty != null) s += r.Qty.Steel;    return s; } }
        public double ConcreteM3 { get { double v = 0;    foreach (SwStoryRecord r in Stories) if (r.Qty != null) v += r.Qty.Concrete; return v; } }
        /// <summary>
        /// FAIL from any story wins at once, then WARN from any story. An empty story list reports
        /// OK.
        /// </summary>
        public string Status     { get { bool warn = false; foreach (SwStoryRecord r in Stories) { string s = r.Status; if (s == "FAIL") return "FAIL"; if (s == "WARN") warn = true; } return warn ? "WARN" : "OK"; } }
        /// <summary>
        /// Starts from zero, so a pier with no stories reports 0.
        /// </summary>
        public double MaxDc      { get { double d = 0;    foreach (SwStoryRecord r in Stories) d = Math.Max(d, r.Dc); return d; } }

        /// <summary>
        /// Builds a fresh object on each call, with Lambda read from the shared setting at that
        /// moment.
        /// </summary>
        public SwMaterial Material() { return new SwMaterial { Fc = Fc, Fy = Fy, Fyt = Fyt, Es = Es, Lambda = SwModel.Lambda }; }
    }

    //============================================================ the single model
    public static class SwModel
    {
        /// <summary>
        /// TryReadFromProject compares the first line it reads with this text and ignores the
        /// section on any mismatch.
        /// </summary>
        public const string Marker = "SHEARWALLDESIGN_V1";

        // load-case type codes
        private const int ModalCaseType = 1, SpectrumCaseType = 2;

        //---- session settings
        public static SwPrefs Prefs = new SwPrefs();
        /// <summary>
        /// Its Cover also serves as the pre-sizing cover in GeoFor.
        /// </summary>
        public static SwAutoPrefs Auto = new SwAutoPrefs();
        /// <summary>
        /// ResolveMaterials applies these, and it runs only when CollectDemands creates a pier
        /// record, so a changed override takes effect on the next Run and not on a redesign.
        /// </summary>
        public static double FcOverride = 0, FyOverride = 0; // 0 = derive from the model
        public static double Lambda = 1.0;                    // manual only: model data carries no lightweight-aggregate flag
        /// <summary>
        /// Cleared and rebuilt by RefreshItems at the start of every Run.
        /// </summary>
        public static readonly List<SwLoadItem> Items = new List<SwLoadItem>();   // the loads menu, in program order

        //---- results
        public static readonly List<SwPierRecord> Piers = new List<SwPierRecord>();
        /// <summary>
        /// Uses the default case-sensitive string comparer, whereas FindPier matches names
        /// regardless of case.
        /// </summary>
        public static readonly Dictionary<string, SwProvided> Edits = new Dictionary<string, SwProvided>(); // key Pier|story
        /// <summary>
        /// Cleared at the start of each Run and printed at the end of Report.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// MinValue means no run yet, and Report then prints "-".
        /// </summary>
        public static DateTime LastRun = DateTime.MinValue;
        // selection read from the project file; entries are matched once the model's items exist
        private static readonly HashSet<string> _savedSel = new HashSet<string>();

        /// <summary>
        /// Run raises this once, after the new piers are designed.
        /// </summary>
        public static event Action Changed;
        /// <summary>
        /// Copying the delegate first means an unsubscribe between the null test and the call
        /// cannot cause a null invocation.
        /// </summary>
        public static void RaiseChanged() { var h = Changed; if (h != null) h(); }

        /// <summary>
        /// Restores every setting and empties every collection, including the pending selection. It
        /// does not raise Changed.
        /// </summary>
        public static void Reset()
        {
            Prefs = new SwPrefs(); Auto = new SwAutoPrefs();
            FcOverride = FyOverride = 0; Lambda = 1.0;
            Items.Clear(); Piers.Clear(); Edits.Clear(); Log.Clear(); _savedSel.Clear();
            LastRun = DateTime.MinValue;
        }

        /// <summary>
        /// Linear search that ignores case. A null or empty name gives null without searching.
        /// </summary>
        public static SwPierRecord FindPier(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (SwPierRecord p in Piers) if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p;
            return null;
        }
        // makes sure a design has run for a given pier - runs one with the current selection when needed
        public static bool EnsureRun(string pierName)
        {
            // A missing pier starts a full Run with no progress callback, which rebuilds every
            // pier and clears Log. The method returns false if the pier still has no diagram, for
            // instance when no forces were found.
            if (FindPier(pierName) != null) return true;
            Run(null);
            return FindPier(pierName) != null;
        }

        //------------------------------------------------------------------ load items (the menu)
        public static void RefreshItems()
        {
            // Starts from the pending keys read from the project file, then lets the current menu
            // win: selected items add their key and deselected ones remove it. File keys with no
            // matching item stay pending in _savedSel.
            HashSet<string> old = new HashSet<string>(_savedSel);
            foreach (SwLoadItem x in Items) if (x.Selected) old.Add(x.Key); else old.Remove(x.Key);
            Items.Clear();

            int nCombo = 0, nCase = 0;
            // Any failure leaves both counts at zero, which gives an empty menu.
            try { nCombo = LoadsCombination.Number; nCase = LoadsCase.Number; } catch { }

            // Combinations are listed before cases, each in model number order.
            for (int i = 1; i <= nCombo; i++)
            {
                // The loop below matches each row's case name against every case (both arrays
                // one-based) and flags the item when a matching case has the spectrum type.
                var c = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i);
                var item = new SwLoadItem { IsCombo = true, Index = i, Name = c.Name };
                // a combination carrying a spectrum case is shown twice (Max and Min) because ETABS takes the larger
                // absolute value over both - one line would miss the governing demand
                for (int r = 1; r <= c.NumberRow; r++)
                    for (int j = 1; j <= nCase; j++)
                        if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Name == c.LoadName[r] &&
                            MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(j).Type == SpectrumCaseType)
                            item.Spectrum = true;
                Items.Add(item);
            }
            for (int i = 1; i <= nCase; i++)
            {
                var c = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i);
                // Modal cases never reach the menu, so they can never be selected.
                if (c.Type == ModalCaseType) continue;
                Items.Add(new SwLoadItem { IsCombo = false, Index = i, Name = c.Name, Spectrum = c.Type == SpectrumCaseType });
            }

            bool any = false;
            // Restores each item's selection from the merged key set and records whether any
            // matched.
            foreach (SwLoadItem x in Items) { x.Selected = old.Contains(x.Key); any |= x.Selected; }
            // The defaults apply only when no saved or current selection matched any item.
            if (!any)
            {
                // default = the design combinations of the model (else the combinations, else everything)
                int nd = 0;
                try { nd = FrameConcreteDesignModel.DesignLoadsCombinationNumber; } catch { }
                if (nd > 0)
                {
                    for (int k = 1; k <= nd; k++)
                    {
                        // The design list holds combination numbers, which are compared with the
                        // one-based Index. Numbers that match no menu item select nothing.
                        int idx = FrameConcreteDesignModel.DesignLoadsCombination[k];
                        foreach (SwLoadItem x in Items) if (x.IsCombo && x.Index == idx) { x.Selected = true; any = true; }
                    }
                }
                // With no design combinations, every combination is selected. With no combinations
                // at all, the next line selects every listed case.
                if (!any) foreach (SwLoadItem x in Items) if (x.IsCombo) { x.Selected = true; any = true; }
                if (!any) foreach (SwLoadItem x in Items) x.Selected = true;
            }
        }

        //------------------------------------------------------------------ material from the engine
        //
        // public material path: fc from the wall's material, fy/Es from the first steel material present in the file.
        private static void ResolveMaterials(SwPierRecord p)
        {
            // The defaults are set first, so a missing material or an f'c of 1 MPa or less keeps
            // 30, 420 and 200000.
            p.Fc = 30; p.Fy = 420; p.Es = 200000; p.Source = "defaults f'c 30 MPa, fy 420 MPa (no concrete material on this wall)";
            StructuralMaterial mat;
            if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(p.MaterialIndex, out mat) && mat != null && mat.fc > 1.0)
            {
                p.Fc = mat.fc; p.Source = "f'c from material '" + mat.Name + "'";
            }
            // Scans every material in number order, and the first steel with a yield above 1 MPa
            // sets fy for all walls. Es changes only when that steel's modulus exceeds 1000, so
            // otherwise it stays at 200000.
            int n = 0; try { n = Material.Number; } catch { }
            for (int i = 1; i <= n; i++)
            {
                StructuralMaterial m;
                if (!MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out m) || m == null) continue;
                if (m.Kind != MIBEZO.Classes.MaterialKind.Steel || m.MinYeildFy <= 1.0) continue;
                p.Fy = m.MinYeildFy; if (m.Elastisity > 1000) p.Es = m.Elastisity;
                p.Source += "; fy from steel material '" + m.Name + "'";
                break;
            }
            // The overrides are applied last, so they replace both the defaults and the model
            // values, and each adds a note to Source.
            if (FcOverride > 0) { p.Fc = FcOverride; p.Source += "; f'c overridden"; }
            if (FyOverride > 0) { p.Fy = FyOverride; p.Source += "; fy overridden"; }
            // The transverse steel always gets the same yield as the vertical steel.
            p.Fyt = p.Fy;
        }

        //------------------------------------------------------------------ run + collect pier demands
        private static List<double> StoryLevels(out List<string> names)
        {
            // The two lists are parallel, and story k is bounded by levels k-1 and k.
            List<double> lv = new List<double>();
            names = new List<string>();
            int top = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();   // stories 0..top, 0 = Base
            for (int i = 0; i <= top; i++) { lv.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i)); names.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(i)); }
            return lv;
        }

        //============================================================== run + collect
        private static SwDemand Demand(PierSectionForces.Station s, string combo)
        {
            // Report later prints Vu and Pu divided by 1000 as kN and Mu divided by 1e6 as kN.m.
            // Moment and shear are stored as magnitudes, so the sign of the section force is lost.
            return new SwDemand { Combo = combo, Z = s.Z,
                Pu = -s.P,                                    // DRADEREX compression negative -> ACI positive-compression Pu
                Mu = Math.Abs(s.M3) * 1000.0,                 // -> N.mm (magnitude, ETABS "|M|")
                Vu = Math.Abs(s.V2) };
        }

        /// <summary>
        /// Returns the number of piers found. The early returns below come before any shared global
        /// is touched, so they need no restore.
        /// </summary>
        public static int Run(Action<string> progress)
        {
            // RefreshItems runs first, so the menu and selection reflect the current model before
            // the selected items are gathered.
            Log.Clear(); RefreshItems();
            List<SwLoadItem> selected = new List<SwLoadItem>();
            foreach (SwLoadItem i in Items) if (i.Selected) selected.Add(i);
            if (selected.Count == 0) { Log.Add("No load case / combination selected."); return 0; }
            List<string> snames; List<double> levels;
            // Fewer than two levels means only Base exists and there is no story to fill.
            try { levels = StoryLevels(out snames); } catch (Exception ex) { Log.Add("Stories unavailable: " + ex.Message); return 0; }
            if (levels.Count < 2) { Log.Add("The model has no stories above Base."); return 0; }

            // CalculateShellForces works from these shared selection globals, so they are saved
            // here and put back in the finally block whatever happens.
            int savedP = Myglobals.PatternOrCompinationS, savedC = Myglobals.SelectedLoadPatternS,
                savedK = Myglobals.SelectedLoadCompinationS, savedS = Myglobals.SelectedLoadCompinationSRES,
                savedS1 = Myglobals.SelectedLoadPatternS1;
            // Forces are recomputed at the end only when results existed before this run.
            bool hadResults = ShellForceRecovery.HasResults;

            // one Diagram per pier per load item, collected over all items and - on an analysed-spectrum item -
            // over both spectrum directions, re-mapped onto the story split
            var acc = new Dictionary<string, PierAcc>();
            // Counts passes (item and direction) that produced pier diagrams; it goes into the
            // closing log line.
            int runs = 0;
            try
            {
                foreach (SwLoadItem it in selected)
                {
                    // A spectrum combination "EQ" gives two passes, labelled "EQ (Max)" with
                    // direction 1 and "EQ (Min)" with direction 2. Any other item gives one pass
                    // with direction 0.
                    int[] dirs = it.Spectrum ? new[] { 1, 2 } : new[] { 0 };        // 0 = no spectrum direction
                    foreach (int sres in dirs)
                    {
                        string label = it.Name + (it.Spectrum ? (sres == 1 ? " (Max)" : " (Min)") : "");
                        if (progress != null) progress(label);
                        // Mode 2 selects a combination and 1 a case. Only the index global of that
                        // kind is changed in this pass.
                        Myglobals.PatternOrCompinationS = it.IsCombo ? 2 : 1;
                        if (it.IsCombo) Myglobals.SelectedLoadCompinationS = it.Index - 1; else Myglobals.SelectedLoadPatternS = it.Index - 1;
                        Myglobals.SelectedLoadCompinationSRES = sres;
                        // Both this global and the first argument of the call below are 1 on every
                        // pass.
                        Myglobals.SelectedLoadPatternS1 = 1;
                        int nBase = 0;
                        // A thrown exception is logged and leaves nBase at zero, so the pass also
                        // logs the no-forces message and is skipped.
                        try { nBase = AnalysisModel.CalculateShellForces(1, sres); }
                        catch (Exception ex) { Log.Add(label + ": " + ex.Message); }
                        if (nBase <= 0) { Log.Add(label + ": no wall forces (analysis not run for this item?)"); continue; }
                        List<PierSectionForces.Diagram> built;
                        // Reached only after a pass produced wall forces. A failed integration
                        // skips the pass without counting it.
                        try { built = PierSectionForces.Build(); }
                        catch (Exception ex) { Log.Add(label + ": pier integration failed: " + ex.Message); continue; }
                        runs++;
                        // Every diagram merges into the accumulator under its pier name, so
                        // demands from all passes meet in the same story records.
                        foreach (PierSectionForces.Diagram d in built) CollectDemands(d, label, levels, snames, acc);
                    }
                }
            }
            finally
            {
                Myglobals.PatternOrCompinationS = savedP; Myglobals.SelectedLoadPatternS = savedC;
                Myglobals.SelectedLoadCompinationS = savedK; Myglobals.SelectedLoadCompinationSRES = savedS;
                Myglobals.SelectedLoadPatternS1 = savedS1;
                if (hadResults) { try { AnalysisModel.CalculateShellForces(savedS1, savedS); } catch { } }   // stack as found, for other forms
            }

            // The previous Piers remain until all passes have finished, and are then replaced as a
            // whole.
            Piers.Clear();
            List<string> names = new List<string>(acc.Keys);
            // Piers come out in name order, ignoring case, and stories in ascending number.
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string n in names)
            {
                SwPierRecord p = acc[n].Pier;
                List<int> keys = new List<int>(acc[n].ByStory.Keys); keys.Sort();
                foreach (int k in keys) p.Stories.Add(acc[n].ByStory[k]);
                if (p.Stories.Count > 0)
                {
                    // These flags mark the lowest and highest collected stories, and Quantities
                    // receives them.
                    p.Stories[0].First = true;
                    p.Stories[p.Stories.Count - 1].Top = true;
                }
                Piers.Add(p);
                // Designing right after collection also reapplies any stored manual edit for each
                // story.
                DesignPier(p);
            }
            LastRun = DateTime.Now;
            if (Piers.Count == 0)
                Log.Add("No piers found. Assign pier labels to the walls (Assign > Pier) and run the analysis.");
            Log.Add(runs.ToString() + " load item run(s), " + Piers.Count.ToString() + " pier(s).");
            RaiseChanged();
            return Piers.Count;
        }

        /// <summary>
        /// Holds one pier across all passes, with story records keyed by story number so repeated
        /// passes append to the same record.
        /// </summary>
        private sealed class PierAcc
        {
            public SwPierRecord Pier;
            public Dictionary<int, SwStoryRecord> ByStory = new Dictionary<int, SwStoryRecord>();
        }

        // Adds the stations of one pier diagram (one load item, one spectrum direction) to its story records.
        private static void CollectDemands(PierSectionForces.Diagram d, string label, List<double> levels, List<string> snames,
                                           Dictionary<string, PierAcc> acc)
        {
            // A diagram with fewer than two stations has nothing to split into stories and is
            // ignored.
            if (d == null || d.Stations == null || d.Stations.Length < 2) return;
            PierAcc a;
            // The record is created from the first diagram of this pier, so geometry and materials
            // come from that pass only.
            if (!acc.TryGetValue(d.Name, out a))
            {
                SwPierRecord rec = new SwPierRecord { Name = d.Name, LwMm = d.Lw * 1000.0, TMm = d.Thickness * 1000.0,
                                                      MaterialIndex = d.MaterialIndex, Diagram = d,
                                                      ZBot = d.ZBot, ZTop = d.ZTop };
                // Height in mm from the pier's elevation range, e.g. ZBot 0 and ZTop 9 give 9000.
                rec.HwMm = (d.ZTop - d.ZBot) * 1000.0;
                ResolveMaterials(rec);
                // DesignPier returns at once for such a pier, so its stories keep demands but no
                // design.
                if (rec.LwMm <= 0 || rec.TMm <= 0) rec.Notes.Add("Wall length or thickness unknown: not designed.");
                a = new PierAcc { Pier = rec };
                acc[d.Name] = a;
            }
            a.Pier.Diagram = d;                       // the latest load item's traced geometry

            // Levels [0,3,6,9] and a pier from 0 to 4.5 m give story 1 (0–3) and story 2 clipped
            // to 3–4.5, while story 3 is skipped because 6 ≥ 4.49. The 0.01 m tolerance stops a
            // pier that only touches a level from gaining that story.
            for (int k = 1; k < levels.Count; k++)
            {
                double zLo = levels[k - 1], zHi = levels[k];
                if (zHi <= d.ZBot + 0.01 || zLo >= d.ZTop - 0.01) continue;                 // story outside the pier
                SwStoryRecord sr;
                if (!a.ByStory.TryGetValue(k, out sr))
                {
                    // A story with an empty name gets "Story" plus its number, and the record's
                    // range is clipped to the pier.
                    sr = new SwStoryRecord { Story = k, Name = string.IsNullOrEmpty(snames[k]) ? "Story" + k.ToString() : snames[k],
                                             ZLo = Math.Max(zLo, d.ZBot), ZHi = Math.Min(zHi, d.ZTop) };
                    a.ByStory[k] = sr;
                }
                // At the bottom level the section just above is taken, and at the top level the
                // one just below (the upper side if there is none below), so both ends show forces
                // from inside the story.
                List<PierSectionForces.Station> picked = new List<PierSectionForces.Station>();
                foreach (PierSectionForces.StoryLevelStation pair in PierSectionForces.StoryLevelStations(d, new[] { zLo, zHi }))
                {
                    if (Math.Abs(pair.Z - zLo) < 0.01 && pair.Upper != null) picked.Add(pair.Upper);
                    if (Math.Abs(pair.Z - zHi) < 0.01) picked.Add(pair.Lower != null ? pair.Lower : pair.Upper);
                }
                // Only interior nodes more than 0.01 m from both levels are added, so the level
                // sections above are not counted twice.
                foreach (PierSectionForces.Station s in d.Stations)
                    if (!s.IsEnd && s.Z > zLo + 0.01 && s.Z < zHi - 0.01) picked.Add(s);        // diagram nodes strictly inside the story
                // The story record already exists here, so a story that never gets stations keeps
                // zero demands, and Report prints "NO FORCE SECTIONS" for it.
                if (picked.Count == 0) continue;
                // Each demand carries the pass label, so the (Max) and (Min) directions stay
                // apart.
                foreach (PierSectionForces.Station s in picked) sr.Demands.Add(Demand(s, label));
            }
        }

        //============================================================== design + check
        private static string EditKey(SwPierRecord p, SwStoryRecord r) { return p.Name + "|" + r.Story.ToString(); }

        /// <summary>
        /// Copies every field into a new object, so the stored edit and a record's provided detail
        /// never share one instance.
        /// </summary>
        public static SwProvided Clone(SwProvided a)
        {
            return new SwProvided { Curtains = a.Curtains, DiaV = a.DiaV, SpV = a.SpV, DiaH = a.DiaH, SpH = a.SpH,
                                    BeLen = a.BeLen, BeBars = a.BeBars, BeDia = a.BeDia, TieDia = a.TieDia,
                                    TieSp = a.TieSp, TieLegsAcross = a.TieLegsAcross, TieLegsAlong = a.TieLegsAlong, Cover = a.Cover };
        }

        /// <summary>
        /// Hw is never below 1% of Lw, so Lw 4000 mm with zero height gives Hw 40 mm. Hu is the
        /// clipped story height in mm.
        /// </summary>
        private static SwGeometry GeoFor(SwPierRecord p, SwStoryRecord r)
        {
            SwGeometry g = new SwGeometry();
            g.Lw = p.LwMm;  g.T = p.TMm;  g.Hw = Math.Max(p.HwMm, p.LwMm * 0.01);  g.Hu = (r.ZHi - r.ZLo) * 1000.0;
            g.Cover = Auto.Cover;  g.Edge = 60.0;            // pre-sizing only - the real value follows from the chosen bars
            return g;
        }

        // (re)designs the pier from its stored story records (demands untouched)
        public static void DesignPier(SwPierRecord p)
        {
            // No geometry means no design: Design, Result and Qty stay unset for every story.
            if (p.LwMm <= 0 || p.TMm <= 0) return;
            SwMaterial mat = p.Material();
            foreach (SwStoryRecord r in p.Stories)
            {
                // Stories without demands are left undesigned, so Status, SteelKg and Report skip
                // their results.
                if (r.Demands.Count == 0) continue;
                SwGeometry g = GeoFor(p, r);
                // The automatic design is redone on each call, while the stored demands stay
                // unchanged.
                r.Design = SwDetailing.DesignStory(g, mat, Prefs, Auto, r.Demands);
                // apply a saved manual edit if one exists for this key
                SwProvided pv;
                if (Edits.TryGetValue(EditKey(p, r), out pv)) { r.Provided = Clone(pv); r.Edited = true; }
                else { r.Provided = Clone(r.Design.Provided); r.Edited = false; }
                // The check runs on whichever detail was chosen, edited or automatic.
                Recheck(p, r);
            }
        }

        // checks the (possibly manually edited) provided detail against the stored demands
        public static void Recheck(SwPierRecord p, SwStoryRecord r)
        {
            // Nothing can be checked before DesignPier has produced an automatic design for this
            // story.
            if (r.Provided == null || r.Design == null) return;
            SwMaterial mat = p.Material();
            SwGeometry g = GeoFor(p, r);
            g.Cover = r.Provided.Cover;  g.Edge = SwDetailing.EdgeFor(r.Provided);   // the real edge distance follows from the provided bars
            r.Geo = g;
            // The required quantities and boundary data are copied from the automatic design
            // rather than recomputed for the provided detail. Check then fills a fresh result, so
            // the design's own Required object is not changed.
            SwStoryResult req = r.Design.Required;            // context from the auto design
            SwStoryResult res = new SwStoryResult();
            res.RhoVReq = req.RhoVReq; res.RhoHReq = req.RhoHReq; res.RhoVMin = req.RhoVMin; res.RhoHMin = req.RhoHMin;
            res.BeAsReq = req.BeAsReq; res.BeLenReq = req.BeLenReq; res.BoundaryRequired = req.BoundaryRequired;
            res.C_NeutralAxis = req.C_NeutralAxis; res.StressMax = req.StressMax; res.VuMax = req.VuMax;
            res.PuAtVu = req.PuAtVu; res.MuAtVu = req.MuAtVu; res.VnMax = req.VnMax;
            res.SectionInadequate = req.SectionInadequate; res.Vc = req.Vc;
            foreach (string n in req.Notes) res.Notes.Add(n);
            SwDesigner.Check(g, mat, Prefs, r.Provided, r.Demands, res);
            r.Result = res;
            // The tie check runs only when boundary bars exist. Otherwise it is null, and that
            // null is passed on to Warnings.
            r.Tie = r.Provided.BeBars > 0 ? SwDetailing.CheckTies(g, mat, Prefs, r.Provided) : null;
            r.Warnings = SwDetailing.Warnings(g, mat, Prefs, Auto, r.Provided, res, r.Tie);
            // Quantities receives the story height in mm, the first and top flags, and a mark
            // prefix "S" plus the story number.
            r.Qty = SwDetailing.Quantities(g, mat, Prefs, r.Provided, (r.ZHi - r.ZLo) * 1000.0, r.First, r.Top, "S" + r.Story.ToString());
        }

        //============================================================== manual edits (per story record)
        public static void SetEdit(SwPierRecord p, SwStoryRecord r, SwProvided pv)
        {
            // The record keeps the caller's own object while Edits stores a clone, so later
            // changes to pv alter this story until the next DesignPier but never the saved edit.
            r.Provided = pv; r.Edited = true;
            Edits[EditKey(p, r)] = Clone(pv);
            Recheck(p, r);
        }
        public static void ClearEdit(SwPierRecord p, SwStoryRecord r)
        {
            // A story with no design only loses its saved edit, and its current provided detail
            // stays in place.
            Edits.Remove(EditKey(p, r));
            if (r.Design != null) { r.Provided = Clone(r.Design.Provided); r.Edited = false; Recheck(p, r); }
        }

        //============================================================== save / restore (design session + edits only)
        private static string F(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Unparsable text reads as zero instead of throwing. Together with the round-trip
        /// invariant format of F, written doubles read back exactly, whatever the locale.
        /// </summary>
        private static double D(string s) { double v; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; }
        private static int    I(string s) { int v; return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }

        /// <summary>
        /// Line order: marker, 13 setting fields, 9 auto-sizing fields, a selection count and its
        /// keys, then an edit count and a key line plus a 13-field line per edit.
        /// TryReadFromProject reads the same order.
        /// </summary>
        public static void WriteToProject(StreamWriter sw)
        {
            // A null writer writes nothing, not even the marker.
            if (sw == null) return;
            sw.WriteLine(Marker);
            SwPrefs pr = Prefs;
            sw.WriteLine(string.Join("|", new string[] {
                ((int)pr.Mode).ToString(), F(pr.Phi_Shear), F(pr.Phi_Comp), F(pr.Phi_Tens), F(pr.DistRhoMax), F(pr.BeRatioMax),
                F(pr.BeLenFactor), F(pr.DriftRatio), F(pr.BoundaryStressLimit), F(pr.BoundaryStressOff),
                F(FcOverride), F(FyOverride), F(Lambda) }));
            SwAutoPrefs au = Auto;
            sw.WriteLine(string.Join("|", new string[] {
                F(au.Cover), F(au.DiaV), F(au.DiaH), F(au.DiaBe), F(au.DiaTie), F(au.SpStep), F(au.SpMin), F(au.TieStep),
                au.Exposed ? "1" : "0" }));
            // selection (stored by key; restored as a pending selection applied on the next refresh)
            List<string> sel = new List<string>();
            // Keeps the current selection plus pending file keys that match no current item, so a
            // selection aimed at items absent now is not lost.
            foreach (SwLoadItem i in Items) if (i.Selected) sel.Add(i.Key);
            foreach (string k in _savedSel) if (!sel.Contains(k) && !Items.Exists(x => x.Key == k)) sel.Add(k);
            sw.WriteLine(sel.Count.ToString());
            // Line breaks inside a name become spaces, because each key must take exactly one line
            // for the written count to hold.
            foreach (string k in sel) sw.WriteLine(k.Replace("\r", " ").Replace("\n", " "));
            // edits
            sw.WriteLine(Edits.Count.ToString());
            foreach (var kv in Edits)
            {
                SwProvided pv = kv.Value;
                // Same one-line rule for the edit key, which is followed by its 13 detail fields.
                sw.WriteLine(kv.Key.Replace("\r", " ").Replace("\n", " "));
                sw.WriteLine(string.Join("|", new string[] { pv.Curtains.ToString(), F(pv.DiaV), F(pv.SpV), F(pv.DiaH), F(pv.SpH),
                    F(pv.BeLen), pv.BeBars.ToString(), F(pv.BeDia), F(pv.TieDia), F(pv.TieSp), pv.TieLegsAcross.ToString(),
                    pv.TieLegsAlong.ToString(), F(pv.Cover) }));
            }
        }

        public static void TryReadFromProject(StreamReader sr)
        {
            // Resetting first means a missing or foreign section leaves the defaults in place.
            Reset();
            if (sr == null || sr.EndOfStream) return;
            string head = sr.ReadLine();
            if (head != Marker) return;
            try
            {
                // A missing line makes ReadLine return null, and the Split then throws into the
                // catch, which resets everything read so far.
                string[] t = sr.ReadLine().Split('|');
                // A line with too few fields leaves those defaults, and extra fields are ignored.
                if (t.Length >= 13)
                {
                    Prefs.Mode = (SwDesignMode)I(t[0]);
                    Prefs.Phi_Shear = D(t[1]); Prefs.Phi_Comp = D(t[2]); Prefs.Phi_Tens = D(t[3]);
                    Prefs.DistRhoMax = D(t[4]); Prefs.BeRatioMax = D(t[5]);
                    Prefs.BeLenFactor = D(t[6]); Prefs.DriftRatio = D(t[7]);
                    Prefs.BoundaryStressLimit = D(t[8]); Prefs.BoundaryStressOff = D(t[9]);
                    FcOverride = D(t[10]);  FyOverride = D(t[11]);  Lambda = D(t[12]);
                }
                t = sr.ReadLine().Split('|');
                if (t.Length >= 9)
                {
                    Auto.Cover = D(t[0]); Auto.DiaV = D(t[1]); Auto.DiaH = D(t[2]); Auto.DiaBe = D(t[3]); Auto.DiaTie = D(t[4]);
                    Auto.SpStep = D(t[5]); Auto.SpMin = D(t[6]); Auto.TieStep = D(t[7]);
                    Auto.Exposed = t[8] == "1";
                }
                int nSel = I(sr.ReadLine());
                // At most 10000 keys are read, and an early end throws, which resets the whole
                // section. The keys stay pending until the next RefreshItems.
                for (int i = 0; i < nSel && i < 10000; i++) { string k = sr.ReadLine(); if (k == null) throw new EndOfStreamException(); _savedSel.Add(k); }
                int nEdit = I(sr.ReadLine());
                // Reads at most 100000 edits. A short detail line is skipped after both of its
                // lines are read, so the following entries stay aligned.
                for (int i = 0; i < nEdit && i < 100000; i++)
                {
                    string key = sr.ReadLine();
                    t = sr.ReadLine().Split('|');
                    if (t.Length < 13) continue;
                    Edits[key] = new SwProvided { Curtains = I(t[0]), DiaV = D(t[1]), SpV = D(t[2]), DiaH = D(t[3]), SpH = D(t[4]),
                        BeLen = D(t[5]), BeBars = I(t[6]), BeDia = D(t[7]), TieDia = D(t[8]), TieSp = D(t[9]),
                        TieLegsAcross = I(t[10]), TieLegsAlong = I(t[11]), Cover = D(t[12]) };
                }
            }
            catch { Reset(); }
        }

        //============================================================== report (text export)
        public static string Report()
        {
            // Every number goes through the invariant culture, so the text is the same on any
            // locale.
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder b = new StringBuilder();
            b.AppendLine("DRADEREX SHEAR WALL DESIGNER - design report");
            b.AppendLine("Code: ACI 318-19 (SI, N/mm/MPa)  Mode: " + (Prefs.Mode == SwDesignMode.SpecialCh18 ? "Special structural wall (18.10)" : "Ordinary structural wall (Chapter 11)"));
            b.AppendLine("Run: " + (LastRun == DateTime.MinValue ? "-" : LastRun.ToString("yyyy-MM-dd HH:mm")));
            // Lists the items selected now, which are the ones used by the last Run unless the
            // menu has changed since.
            b.AppendLine("Load items: " + string.Join(", ", Items.FindAll(delegate(SwLoadItem x) { return x.Selected; }).ConvertAll<string>(delegate(SwLoadItem x) { return x.Name; })));
            b.AppendLine("phi: shear " + Prefs.Phi_Shear.ToString("0.00", ci) + ", compression-controlled " + Prefs.Phi_Comp.ToString("0.00", ci) +
                ", tension-controlled " + Prefs.Phi_Tens.ToString("0.00", ci) + " (Table 21.2.1/21.2.2)");
            b.AppendLine();
            foreach (SwPierRecord p in Piers)
            {
                // Pier heading with geometry, resolved strengths, their source text and the
                // combined status.
                b.AppendLine("==== PIER " + p.Name + "  Lw " + p.LwMm.ToString("0", ci) + " mm  t " + p.TMm.ToString("0", ci) + " mm  hw " + p.HwMm.ToString("0", ci) +
                    " mm  f'c " + p.Fc.ToString("0.#", ci) + "  fy " + p.Fy.ToString("0.#", ci) + " MPa  [" + p.Source + "]  status " + p.Status);
                foreach (string n in p.Notes) b.AppendLine("  NOTE: " + n);
                b.AppendLine(string.Format(ci, "  Pier geometry: z {0:0.00} to {1:0.00} m, {2} story record(s), diagram stations {3}",
                    p.ZBot, p.ZTop, p.Stories.Count, p.Diagram == null || p.Diagram.Stations == null ? 0 : p.Diagram.Stations.Length));
                foreach (SwStoryRecord r in p.Stories)
                {
                    // maxP and minP start at the extremes and are printed only when at least one
                    // demand exists.
                    double maxV = 0, maxM = 0, maxP = double.MinValue, minP = double.MaxValue;
                    foreach (SwDemand d in r.Demands) { maxV = Math.Max(maxV, d.Vu); maxM = Math.Max(maxM, d.Mu); maxP = Math.Max(maxP, d.Pu); minP = Math.Min(minP, d.Pu); }
                    if (r.Demands.Count == 0)
                        b.AppendLine("  " + r.Name + ": NO FORCE SECTIONS collected (z " + r.ZLo.ToString("0.00", ci) + "-" + r.ZHi.ToString("0.00", ci) + ")");
                    else
                        b.AppendLine("  " + string.Format(ci, "{0,-8} demands: {1} sections | Vu,max {2:0.0} kN | Mu,max {3:0.0} kN.m | Pu (compression +) {4:0.0} .. {5:0.0} kN",
                            r.Name, r.Demands.Count, maxV / 1000.0, maxM / 1.0e6, minP / 1000.0, maxP / 1000.0));
                }
                foreach (SwStoryRecord r in p.Stories)
                {
                    // Stories that were never designed have no result and are left out of the
                    // detail lines.
                    if (r.Result == null) continue;
                    SwProvided v = r.Provided; SwStoryResult o = r.Result;
                    // Only the along-wall tie leg count is printed in the legs column.
                    b.AppendLine("  " + string.Format(ci, "{0,-8} z {1:0.00}-{2:0.00} m | {3} curtain(s) V O{4}@{5:0} H O{6}@{7:0} | BE {8} x O{9} L={10:0} mm ties O{11}@{12:0} ({13} legs) | rho_v,req {14:0.0000} rho_h,req {15:0.0000} | DC P-M {16:0.000} ({17}) DC V {18:0.000} ({19}) | {20}{21}",
                        r.Name, r.ZLo, r.ZHi, v.Curtains, v.DiaV, v.SpV, v.DiaH, v.SpH, v.BeBars, v.BeDia, v.BeLen,
                        v.TieDia, v.TieSp, v.TieLegsAlong, o.RhoVReq, o.RhoHReq, o.DcPm, o.GovPm, o.DcShear, o.GovShear,
                        r.Status, r.Edited ? " (edited)" : ""));
                    foreach (string w in r.Warnings) b.AppendLine("      ! " + w);
                }
                b.AppendLine("  Bar schedule:");
                b.AppendLine("    Mark   Dia  Count   Length(mm)   Weight(kg)  Description");
                // Lists the bar items of every story that has quantities, tagged with the story
                // name.
                foreach (SwStoryRecord r in p.Stories)
                    if (r.Qty != null)
                        foreach (SwBarItem it in r.Qty.Items)
                            b.AppendLine(string.Format(ci, "    {0,-6} O{1,-3} {2,5} {3,12:0} {4,12:0.0}  {5} - {6} ({7})",
                                it.Mark, it.Dia, it.Count, it.Length, it.Weight, it.Desc, it.Shape, r.Name));
                // The kg per m3 ratio is 0 when there is no concrete, which avoids a division by
                // zero.
                b.AppendLine(string.Format(ci, "  Total steel {0:0.0} kg, concrete {1:0.000} m3, {2:0.0} kg/m3",
                    p.SteelKg, p.ConcreteM3, p.ConcreteM3 > 0 ? p.SteelKg / p.ConcreteM3 : 0.0));
                b.AppendLine();
            }
            // The run log comes last, one "LOG:" line per entry.
            foreach (string m in Log) b.AppendLine("LOG: " + m);
            return b.ToString();
        }
    }

    #endregion
}
