/*
 * Turns the in-memory structural model into the text of an ETABS .e2k file. The file can be
 * written from a save dialog, from a direct path, or by a headless run driven by an environment
 * variable. Build works in one forward pass. It first gives load patterns, materials, sections and
 * stories cleaned, case-insensitively unique names, and collapses joints into plan points plus
 * elevation levels. It then appends each $ section in a fixed order, reusing those name tables and
 * the point and level maps for assigns, loads, cases and combinations. What cannot be expressed
 * goes into the result's warning list and uncertain keyword layouts into its unverified list; the
 * $ LOG section repeats both. Every number passes through N, so the separator DecSep picks once
 * applies to the whole file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Writes the open model as an ETABS 18 text file (.e2k): stories, grids,
    /// rigid diaphragms, materials, frame sections, springs, points, lines and
    /// their assigns, joint and frame loads, load patterns, load cases,
    /// combinations, mass source, analysis options and P-Delta. What the file
    /// cannot carry is listed as a warning and keywords whose layout was not
    /// verified are tagged UNVERIFIED in the $ LOG section.
    /// </summary>
    internal static class E2kExporter
    {
        // Coordinate tolerance used to match points and levels.
        private const double PosTol = 1e-5;

        /// <summary>
        /// Native call used only by DecSep, with the LOCALE_SDECIMAL constant, to read the current
        /// user's decimal separator; its return value counts the characters written, including the
        /// terminating null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int GetLocaleInfoEx(string lpLocaleName, uint LCType,
            System.Text.StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Cache for DecSep. It stays null until the first read, then holds "." or "," for the rest
        /// of the process, so later changes to the environment variable or the regional setting are
        /// not seen.
        /// </summary>
        private static string _dec;

        /// <summary>
        /// Decimal separator for the whole file. AMS_E2K_DECIMAL = "." or ","
        /// forces it (export only); otherwise it follows the Windows regional
        /// setting, which on Slovak/French/German PCs makes ETABS write "2,5"
        /// and expect "2,5".
        /// </summary>
        internal static string DecSep
        {
            get
            {
                if (_dec != null) return _dec;
                string sep = ".";
                try
                {
                    // 1) AMS export knob: AMS_E2K_DECIMAL = "." or ","
                    string knob = Environment.GetEnvironmentVariable("AMS_E2K_DECIMAL");
                    // Only an exact "." or "," is accepted; any other value, including null when
                    // the variable is unset, falls through to the locale lookup.
                    if (knob == "." || knob == ",") sep = knob;
                    else
                    {
                        // 2) Kernel locale decimal (LOCALE_SDECIMAL).
                        var sb = new System.Text.StringBuilder(16);
                        // A return above 1 means at least one character plus the terminator was
                        // written. A locale separator other than comma or dot leaves the default
                        // ".".
                        if (GetLocaleInfoEx(null, 0x0000000Eu, sb, sb.Capacity) > 1 && (sb.ToString() == "," || sb.ToString() == "."))
                            sep = sb.ToString();
                    }
                }
                catch { }
                _dec = sep;
                return sep;
            }
        }

        /// <summary>
        /// Swaps every dot in the text for the target separator. It is applied to already formatted
        /// numbers and to the fixed literals of the header, mesh and grid lines, so it must only
        /// receive numeric text.
        /// </summary>
        private static string Loc(string s)
        {
            return DecSep == "." ? s : s.Replace(".", DecSep);
        }

        /// <summary>
        /// Numbers with up to 10 significant digits in the invariant style, then
        /// rewritten with the target separator. NaN, infinity and residues below
        /// 1e-12 are written as zero.
        /// </summary>
        private static string N(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v) || Math.Abs(v) < 1e-12) return "0";
            // Invariant "G10" guarantees a dot before Loc runs. For example 2.5 becomes "2.5",
            // then "2,5" under a comma separator; 1.23456789012 is cut to ten significant digits,
            // "1.23456789".
            return Loc(v.ToString("G10", IC));
        }

        /// <summary>
        /// Makes names fit inside a quoted ASCII field. The text is trimmed, each double quote
        /// becomes a single quote, and any character outside printable ASCII 32–126 becomes '_'.
        /// For example "Beam "A"" gives "Beam 'A'", and "Stütze" gives "St_tze". Null or whitespace
        /// gives an empty string, which callers replace with a numbered default.
        /// </summary>
        private static string Clean(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return string.Empty;
            var sb = new StringBuilder();
            foreach (char c in s.Trim())
            {
                if (c == '"') sb.Append('\'');
                else if (c >= 32 && c <= 126) sb.Append(c);
                else sb.Append('_');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps without escaping. Callers pass Clean output or digits, so no embedded double quote
        /// can end the field early.
        /// </summary>
        private static string Q(string s) { return "\"" + s + "\""; }

        /// <summary>
        /// Returns baseName, or baseName_2, _3 and so on, until the upper-cased form is new in
        /// used, then records that form. Names are thus unique regardless of case while keeping
        /// their own casing. For example, with "DEAD" already used, "Dead" becomes "Dead_2". An
        /// empty base becomes "X".
        /// </summary>
        private static string UniqueName(string baseName, HashSet<string> used)
        {
            string b = string.IsNullOrEmpty(baseName) ? "X" : baseName;
            string c = b;
            int k = 2;
            while (!used.Add(c.ToUpperInvariant()))
            {
                c = b + "_" + k;
                k++;
            }
            return c;
        }

        // A section dimension above 5 cannot be a length in metres, so it is
        // millimetres.
        private static double SecLen(double v) { return Math.Abs(v) > 5.0 ? v / 1000.0 : v; }

        /// <summary>
        /// Integer bucket for a coordinate in PosTol steps, used as a dictionary key for equality.
        /// For example 3.000004 gives Round(300000.4) = 300000, the same as 3.0. But 3.000006 gives
        /// 300001, so values near a half-step boundary can land in different buckets.
        /// </summary>
        private static long Key(double v) { return (long)Math.Round(v / PosTol); }

        /// <summary>
        /// All numeric formatting and parsing here uses the invariant culture; the target separator
        /// is applied afterwards by Loc only.
        /// </summary>
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// Maps the integer flags of the mass source to the file's "Yes"/"No": any nonzero value is
        /// "Yes".
        /// </summary>
        internal static string boa(int v) { return v != 0 ? "Yes" : "No"; }

        /// <summary>
        /// Builds the whole file text in memory from the global model stores and returns it with
        /// counters, warnings and unverified-keyword notes. The title is only cleaned into the
        /// header, TITLE2 and MODELNAME. Nothing is written to disk here; Save and
        /// RunHeadlessIfRequested do that.
        /// </summary>
        public static E2kExportResult Build(string title)
        {
            var res = new E2kExportResult();
            var warn = res.Warnings;
            var unver = res.Unverified;
            var sb = new StringBuilder();
            string L = "\r\n";

            // Joint and frame indices from the bridge are 1-based throughout. The arrays below are
            // sized count+1 so the index can be used directly.
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            int nLP = Loads.Number;

            // ---------------------------------------------------------------
            // load pattern names (unique ETABS names)
            // ---------------------------------------------------------------
            string[] lpName = new string[Math.Max(nLP, 0) + 1];
            HashSet<string> lpUsed = new HashSet<string>();
            string[] lpType = new string[Math.Max(nLP, 0) + 1];
            double[] lpSelf = new double[Math.Max(nLP, 0) + 1];
            // Pattern slots are 0-based (store index minus one), matching the 0-based pattern
            // argument of the joint-load getters and the pattern numbers stored on frame loads.
            for (int i = 0; i < nLP; i++)
            {
                var lp = LoadsStoreAccess.EnsureLoadPattern(i + 1);
                string nm = Clean(lp.Name);
                if (nm.Length == 0) nm = "LP" + (i + 1);
                lpName[i] = UniqueName(nm, lpUsed);
                lpType[i] = MapPatternType(lp.Type);
                lpSelf[i] = lp.SelfWeight;
                // A pattern whose auto-lateral setting is empty, "None" or "0" counts as having
                // none; any other value triggers a warning. The pattern itself is still written.
                if (!string.IsNullOrWhiteSpace(lp.AutoLateral) && lp.AutoLateral != "None" && lp.AutoLateral != "0")
                    warn.Add("Load pattern '" + lpName[i] + "' has an auto-lateral definition (" + lp.AutoLateral + "); exported as a user load pattern without loads.");
            }
            res.LoadPatterns = nLP;

            // ---------------------------------------------------------------
            // materials and frame sections (unique ETABS names)
            // ---------------------------------------------------------------
            var matName = new Dictionary<int, string>();
            var matUsed = new HashSet<string>();
            // Material indices with no stored material are left out of matName. Any section
            // pointing at such an index later falls back to another exported material and gets a
            // warning.
            for (int m = 1; m <= Material.Number; m++)
            {
                StructuralMaterial mat;
                if (!MaterialStoreAccess.TryGetMaterial(m, out mat) || mat == null) continue;
                string nm = Clean(mat.Name);
                if (nm.Length == 0) nm = "MAT" + m;
                matName[m] = UniqueName(nm, matUsed);
            }
            var secName = new Dictionary<int, string>();
            var secUsed = new HashSet<string>();
            for (int s = 1; s <= Section.Number; s++)
            {
                StructuralSection sec;
                if (!SectionStoreAccess.TryGetSection(s, out sec) || sec == null) continue;
                // Name priority is Label, then Name, then the draft's Label, then "SEC" plus the
                // index. The chosen name is then cleaned and made unique.
                string nm = !string.IsNullOrWhiteSpace(sec.Label) ? sec.Label : sec.Name;
                if (string.IsNullOrWhiteSpace(nm) && sec.Draft != null) nm = sec.Draft.Label;
                nm = Clean(nm);
                if (nm.Length == 0) nm = "SEC" + s;
                secName[s] = UniqueName(nm, secUsed);
            }

            // ---------------------------------------------------------------
            // points and levels (all joints sharing an X/Y ride one point at
            // varying levels)
            // ---------------------------------------------------------------
            double[] jx = new double[nJ + 1];
            // Coordinates are read once here; everything below uses these copies rather than
            // calling the bridge again.
            double[] jy = new double[nJ + 1];
            double[] jz = new double[nJ + 1];
            for (int i = 1; i <= nJ; i++)
            {
                jx[i] = StructuralModelAnalysisBridge.GetX(i);
                jy[i] = StructuralModelAnalysisBridge.GetY(i);
                jz[i] = StructuralModelAnalysisBridge.GetZ(i);
            }

            // Distinct elevations in ascending key order, so level 0 is always the lowest and
            // becomes Base. Each bucket keeps the exact z of the first joint that fell into it.
            var byZ = new SortedDictionary<long, double>();
            for (int i = 1; i <= nJ; i++)
            {
                long k = Key(jz[i]);
                if (!byZ.ContainsKey(k)) byZ[k] = jz[i];
            }
            if (byZ.Count == 0) { warn.Add("The model has no joints; nothing to export."); }
            var levelZ = byZ.Values.ToList();
            // Maps each real elevation bucket to its level index. A story added below for a flat
            // model gets no entry here.
            var levelIndexByKey = new Dictionary<long, int>();
            int ci = 0;
            foreach (var kv in byZ) { levelIndexByKey[kv.Key] = ci; ci++; }
            // Example: every joint at z = 0 gives levels 0 and 3. Base sits at 0, and Story1, with
            // height 3, holds no joints.
            if (levelZ.Count == 1)
            {
                levelZ.Add(levelZ[0] + 3.0);
                warn.Add("All joints are at one elevation: an empty 'Story1' 3 m above Base was added (ETABS needs at least one story above Base).");
            }
            int nLevels = levelZ.Count;

            // Index i of storyName names level i. BASE is reserved first so no upper story can
            // take that name.
            var storyName = new string[nLevels];
            var storyUsed = new HashSet<string>();
            storyName[0] = "Base";
            storyUsed.Add("BASE");
            var nameByLevel = new Dictionary<long, string>();
            try
            {
                int ns = StructuralModelAnalysisBridge.GetStoryNumbers();
                for (int i = 1; i <= ns; i++)
                {
                    double lvl = StructuralModelAnalysisBridge.GetStoryLevel(i);
                    // Story levels above 30 in magnitude are taken as millimetres: 3500 becomes
                    // 3.5. Values within ±30 are kept as metres.
                    if (Math.Abs(lvl) > 30.0) lvl /= 1000.0;
                    string nm = Clean(StructuralModelAnalysisBridge.GetStoryName(i));
                    // A model story named Base, or left unnamed, gives no name, so its level falls
                    // back to "Story" plus the level index.
                    if (nm.Length > 0 && !nm.Equals("Base", StringComparison.OrdinalIgnoreCase))
                        nameByLevel[Key(lvl)] = nm;
                }
            }
            catch { }
            // A level gets its model name only when its key matches a story level exactly.
            // Otherwise it is "Story" plus the level index, for example the third level above Base
            // is "Story3". Either way the name is made unique.
            for (int i = 1; i < nLevels; i++)
            {
                string nm;
                if (!nameByLevel.TryGetValue(Key(levelZ[i]), out nm)) nm = "Story" + i;
                storyName[i] = UniqueName(nm, storyUsed);
            }
            res.Stories = nLevels - 1;

            // Finds the level index for an elevation. The key lookup succeeds for every joint
            // elevation because all of them were bucketed above; the nearest-level scan is only a
            // fallback for other values.
            Func<double, int> LevelOf = z =>
            {
                int idx;
                if (levelIndexByKey.TryGetValue(Key(z), out idx)) return idx;
                int best = 0;
                double bestD = double.MaxValue;
                for (int i = 0; i < levelZ.Count; i++)
                {
                    double d = Math.Abs(levelZ[i] - z);
                    if (d < bestD) { bestD = d; best = i; }
                }
                return best;
            };

            // Joints sharing an X/Y bucket become one numbered plan point. Point ids start at 1 in
            // the order their first joint appears, and jPoint maps each joint to its point. A
            // joint's full position is therefore its point plus its level.
            var pointKey = new Dictionary<string, int>();
            var pointList = new List<double[]>();
            var jPoint = new int[nJ + 1];
            for (int i = 1; i <= nJ; i++)
            {
                string k = Key(jx[i]) + "|" + Key(jy[i]);
                int pid;
                if (!pointKey.TryGetValue(k, out pid))
                {
                    pid = pointList.Count + 1;
                    pointKey[k] = pid;
                    pointList.Add(new[] { jx[i], jy[i] });
                }
                jPoint[i] = pid;
            }
            res.Points = pointList.Count;

            // ---------------------------------------------------------------
            // header, controls, stories, grids
            // ---------------------------------------------------------------
            sb.Append("$ File ").Append(Clean(title)).Append(" saved ").Append(DateTime.Now.ToString("dd.MM.yyyy H:mm:ss", IC)).Append(L).Append(L);
            // The save time and file title go into the first comment line only; ETABS units are
            // fixed to kN, m and °C in CONTROLS.
            sb.Append("$ PROGRAM INFORMATION").Append(L);
            sb.Append("  PROGRAM  \"ETABS\"  VERSION \"18.0.2\"  ").Append(L).Append(L);
            sb.Append("$ CONTROLS").Append(L);
            sb.Append("  UNITS  \"KN\"  \"M\"  \"C\"  ").Append(L);
            sb.Append("  TITLE1  \"MIBEZO\"  ").Append(L);
            sb.Append("  TITLE2  ").Append(Q(Clean(Path.GetFileNameWithoutExtension(title)))).Append("  ").Append(L);
            sb.Append("  PREFERENCE  MERGETOL " + Loc("0.001")).Append(L).Append(L);

            sb.Append("$ STORIES - IN SEQUENCE FROM TOP").Append(L);
            // Stories are listed top-down. Each HEIGHT is the gap to the level below. For example
            // levels 0, 3 and 6.5 give Story2 HEIGHT 3.5, Story1 HEIGHT 3, then Base ELEV 0.
            for (int i = nLevels - 1; i >= 1; i--)
                sb.Append("  STORY ").Append(Q(storyName[i])).Append("  HEIGHT ")
                  .Append(N(levelZ[i] - levelZ[i - 1])).Append(" MASTERSTORY \"Yes\"  ").Append(L);
            sb.Append("  STORY \"Base\"  ELEV ").Append(N(levelZ[0])).Append(" ").Append(L).Append(L);

            sb.Append("$ GRIDS").Append(L);
            sb.Append("  GRIDSYSTEM \"G1\"  TYPE \"CARTESIAN\"  BUBBLESIZE " + Loc("1.25") + " ").Append(L);
            var gridLines = new List<string>();
            var gridLabels = new HashSet<string>();
            int gx = 0;
            int gy = 0;
            try
            {
                // The grid store is read as one run, X lines, then Y lines, then general lines.
                // EnsureGridLine is indexed by the running total. General lines are still counted,
                // so that indices stay aligned, even though they are skipped.
                int[] counts = { GridLine.OnX, GridLine.OnY, GridLine.OnXY };
                int total = 0;
                for (int c = 0; c < 3; c++)
                    for (int i = 1; i <= counts[c]; i++)
                    {
                        total++;
                        var g = GridStoreAccess.EnsureGridLine(total);
                        if (c == 2) { warn.Add("General (inclined) grid line '" + g.Name + "' skipped."); continue; }
                        string label = Clean(g.Name);
                        // An unnamed grid line gets "X" or "Y" plus its position within its
                        // direction. Labels share one uniqueness set across both directions.
                        label = UniqueName(label.Length > 0 ? label : (c == 0 ? "X" : "Y") + i, gridLabels);
                        // X lines take their coordinate from X1Real and Y lines from Y1Real; the
                        // second endpoint is not read.
                        double coord = c == 0 ? g.X1Real : g.Y1Real;
                        gridLines.Add("  GRID \"G1\"  LABEL " + Q(label) + "  DIR \"" + (c == 0 ? "X" : "Y")
                            + "\"  COORD " + N(coord) + " VISIBLE \"Yes\"  BUBBLELOC \"" + (c == 0 ? "End" : "Start") + "\"  ");
                        if (c == 0) gx++; else gy++;
                    }
            }
            catch (Exception gx_e) { warn.Add("Grid lines could not be read: " + gx_e.Message); }
            if (gridLines.Count == 0)
            {
                var xs = new SortedDictionary<long, double>();
                var ys = new SortedDictionary<long, double>();
                // Within each bucket the last point's coordinate overwrites earlier ones; ordering
                // follows the key.
                foreach (var p in pointList) { xs[Key(p[0])] = p[0]; ys[Key(p[1])] = p[1]; }
                int idx = 0;
                foreach (double x in xs.Values)
                { gridLines.Add("  GRID \"G1\"  LABEL " + Q(AlphaLabel(idx)) + "  DIR \"X\"  COORD " + N(x) + " VISIBLE \"Yes\"  BUBBLELOC \"End\"  "); idx++; }
                idx = 1;
                foreach (double y in ys.Values)
                { gridLines.Add("  GRID \"G1\"  LABEL " + Q(idx.ToString(IC)) + "  DIR \"Y\"  COORD " + N(y) + " VISIBLE \"Yes\"  BUBBLELOC \"Start\"  "); idx++; }
            }
            foreach (string gl in gridLines) sb.Append(gl).Append(L);
            sb.Append(L);

            // ---------------------------------------------------------------
            // rigid diaphragms and per-joint assignment
            // ---------------------------------------------------------------
            var diaNames = new SortedDictionary<int, string>();
            var diaOfJoint = new string[nJ + 1];
            try
            {
                for (int i = 1; i <= nJ; i++)
                {
                    // Diaphragm index 0 means the joint has no diaphragm. Names are collected per
                    // distinct index and sorted by index for output.
                    int d = StructuralModelAnalysisBridge.GetDiaphragmIndex(i);
                    if (d != 0)
                    {
                        string nm = Clean(Diaphragms.Name[d]);
                        if (nm.Length == 0) nm = "D" + d;
                        diaNames[d] = nm;
                        diaOfJoint[i] = nm;
                    }
                }
            }
            catch (Exception de) { warn.Add("Diaphragms could not be read: " + de.Message); }

            sb.Append("$ DIAPHRAGM NAMES").Append(L);
            // With no diaphragms in the model, a single rigid "D1" is still declared; no point is
            // assigned to it.
            if (diaNames.Count == 0) sb.Append("  DIAPHRAGM \"D1\"    TYPE RIGID").Append(L);
            else foreach (var kv in diaNames) sb.Append("  DIAPHRAGM ").Append(Q(kv.Value)).Append("    TYPE RIGID").Append(L);
            sb.Append(L);

            // ---------------------------------------------------------------
            // material properties (kN and m)
            // ---------------------------------------------------------------
            sb.Append("$ MATERIAL PROPERTIES").Append(L);
            // Only materials that got a name above are written, so the count and order follow the
            // store indices.
            for (int m = 1; m <= Material.Number; m++)
            {
                if (!matName.ContainsKey(m)) continue;
                StructuralMaterial mat;
                MaterialStoreAccess.TryGetMaterial(m, out mat);
                string nm = Q(matName[m]);
                // Elastic modulus and the yield, ultimate and fc strengths are multiplied by 1000
                // before writing. Weight per volume, Poisson's ratio and thermal expansion pass
                // through unchanged.
                double e = mat.Elastisity * 1000.0;
                double u = mat.PoissonRatio;
                double a = mat.ThermalExpansion;
                double w = mat.WperV;
                // MType 0 is written as uniaxial rebar and 2 as isotropic steel, both with FY and
                // FU. Every other type takes the concrete branch.
                if (mat.MType == 0)
                {
                    sb.Append("  MATERIAL  ").Append(nm).Append("    TYPE \"Rebar\"    WEIGHTPERVOLUME ").Append(N(w)).Append(L);
                    sb.Append("  MATERIAL  ").Append(nm).Append("    SYMTYPE \"Uniaxial\"  E ").Append(N(e)).Append("  A ").Append(N(a)).Append(L);
                    sb.Append("  MATERIAL  ").Append(nm).Append("  FY ").Append(N(mat.MinYeildFy * 1000.0)).Append("  FU ").Append(N(mat.UltimateStress * 1000.0)).Append(L);
                }
                else if (mat.MType == 2)
                {
                    sb.Append("  MATERIAL  ").Append(nm).Append("    TYPE \"Steel\"    WEIGHTPERVOLUME ").Append(N(w)).Append(L);
                    sb.Append("  MATERIAL  ").Append(nm).Append("    SYMTYPE \"Isotropic\"  E ").Append(N(e)).Append("  U ").Append(N(u)).Append("  A ").Append(N(a)).Append(L);
                    sb.Append("  MATERIAL  ").Append(nm).Append("  FY ").Append(N(mat.MinYeildFy * 1000.0)).Append("  FU ").Append(N(mat.UltimateStress * 1000.0)).Append(L);
                }
                else
                {
                    sb.Append("  MATERIAL  ").Append(nm).Append("    TYPE \"Concrete\"    WEIGHTPERVOLUME ").Append(N(w)).Append(L);
                    if (e > 0.0) sb.Append("  MATERIAL  ").Append(nm).Append("    SYMTYPE \"Isotropic\"  E ").Append(N(e)).Append("  U ").Append(N(u)).Append("  A ").Append(N(a)).Append(L);
                    // E is written only when positive, and FC only for type 1 with a positive fc.
                    // Type 3 is written in the concrete form with a warning.
                    if (mat.MType == 1 && mat.fc > 0.0) sb.Append("  MATERIAL  ").Append(nm).Append("    FC ").Append(N(mat.fc * 1000.0)).Append(L);
                    if (mat.MType == 3) warn.Add("Material '" + matName[m] + "' (type 'other') exported as a concrete-type material.");
                }
                res.Materials++;
            }
            sb.Append(L);

            // ---------------------------------------------------------------
            // frame sections (metres; shapes whose value keys were assumed are
            // tagged below)
            // ---------------------------------------------------------------
            sb.Append("$ FRAME SECTIONS").Append(L);
            for (int s = 1; s <= Section.Number; s++)
            {
                if (!secName.ContainsKey(s)) continue;
                StructuralSection sec;
                SectionStoreAccess.TryGetSection(s, out sec);
                // A material set on the section wins; otherwise the draft's material index is
                // used; 0 means none found.
                int matIdx = sec.Material > 0 ? sec.Material : (sec.Draft != null ? sec.Draft.MaterialIndex : 0);
                string mat;
                if (!matName.TryGetValue(matIdx, out mat))
                {
                    // Falls back to a name taken from matName, or "MAT1" if no material was
                    // exported, so every section line still names a material.
                    mat = matName.Values.FirstOrDefault() ?? "MAT1";
                    warn.Add("Section '" + secName[s] + "': material index " + matIdx + " not found; first material used.");
                }

                // Each dimension uses the section's own value when positive, else the draft's,
                // else 0.
                double D = sec.D > 0 ? sec.D : (sec.Draft != null ? sec.Draft.Depth : 0);
                double B = sec.B > 0 ? sec.B : (sec.Draft != null ? sec.Draft.Width : 0);
                double BF = sec.BF > 0 ? sec.BF : (sec.Draft != null ? sec.Draft.FlangeWidth : 0);
                double TF = sec.TF > 0 ? sec.TF : (sec.Draft != null ? sec.Draft.FlangeThickness : 0);
                double TW = sec.TW > 0 ? sec.TW : (sec.Draft != null ? sec.Draft.WebThickness : 0);
                double TWB = sec.TWB > 0 ? sec.TWB : (sec.Draft != null ? sec.Draft.WebThicknessB : 0);
                double BFB = sec.BFB > 0 ? sec.BFB : (sec.Draft != null ? sec.Draft.FlangeWidthB : 0);
                double TFB = sec.TFB > 0 ? sec.TFB : (sec.Draft != null ? sec.Draft.FlangeThicknessB : 0);

                // SecLen turns millimetre-sized values into metres: 400 becomes 0.4, while 0.4
                // stays 0.4.
                double d = SecLen(D), bb = SecLen(B), bf = SecLen(BF), tf = SecLen(TF);
                double tw = SecLen(TW), twb = SecLen(TWB), bfb = SecLen(BFB), tfb = SecLen(TFB);
                // Width and flange width stand in for each other when one is missing, so
                // rectangles and flanged shapes still get a width.
                if (bb <= 0) bb = bf;
                if (bf <= 0) bf = bb;
                // Depth falls back to a height value, then to an outer diameter, each taken from
                // the section first and then the draft.
                if (d <= 0) d = SecLen(sec.HT > 0 ? sec.HT : (sec.Draft != null ? sec.Draft.Height : 0));
                if (d <= 0) d = SecLen(sec.OD > 0 ? sec.OD : (sec.Draft != null ? sec.Draft.OuterDiameter : 0));

                string des = sec.Designation ?? string.Empty;
                if (string.IsNullOrWhiteSpace(des) && sec.Draft != null) des = sec.Draft.Designation ?? string.Empty;

                string head = "  FRAMESECTION  " + Q(secName[s]) + "  MATERIAL " + Q(mat) + "  SHAPE ";
                string line;
                if (des == "T")
                    line = head + "\"Concrete Tee\"  D " + N(d) + " B " + N(bf) + " TF " + N(tf) + " TW " + N(tw) + " TWB " + N(twb > 0 ? twb : tw);
                else if (des == "L")
                    line = head + "\"Concrete L\"  D " + N(d) + " B " + N(bb) + " TF " + N(tf) + " TW " + N(tw) + " TWB " + N(twb > 0 ? twb : tw);
                else if (des == "CR")
                    line = head + "\"Concrete Circle\"  D " + N(d);
                else if (des == "B")
                {
                    line = head + "\"Concrete Box\"  D " + N(d) + " B " + N(bb) + " TF " + N(tf) + " TW " + N(tw);
                    unver.Add("FRAMESECTION \"Concrete Box\" value keys (D B TF TW) assumed by analogy");
                }
                else if (des == "P")
                {
                    // A pipe's wall thickness takes the flange thickness when positive, otherwise
                    // the web thickness.
                    line = head + "\"Concrete Pipe\"  D " + N(d) + " TW " + N(tf > 0 ? tf : tw);
                    unver.Add("FRAMESECTION \"Concrete Pipe\" value keys (D TW) assumed by analogy");
                }
                else if (des == "I" || des == "W")
                {
                    line = head + "\"Steel I/Wide Flange\"  D " + N(d) + " B " + N(bf > 0 ? bf : bb) + " TF " + N(tf) + " TW " + N(tw);
                    double b1 = bfb > 0 ? bfb : (bf > 0 ? bf : bb);
                    double t1 = tfb > 0 ? tfb : tf;
                    if (Math.Abs(b1 - (bf > 0 ? bf : bb)) > 1e-9 || Math.Abs(t1 - tf) > 1e-9)
                    { line += " BFB " + N(b1) + " TFB " + N(t1); unver.Add("FRAMESECTION Steel I/Wide Flange BFB/TFB (unequal flanges) keys assumed"); }
                }
                else if (des == "C")
                {
                    line = head + "\"Steel Channel\"  D " + N(d) + " B " + N(bf > 0 ? bf : bb) + " TF " + N(tf) + " TW " + N(tw);
                    unver.Add("FRAMESECTION \"Steel Channel\" value keys (D B TF TW) assumed by analogy");
                }
                else
                {
                    // Empty and "R" designations become rectangles silently; any other unknown
                    // code also becomes a rectangle but adds a warning.
                    if (des.Length > 0 && des != "R") warn.Add("Section '" + secName[s] + "': designation '" + des + "' has no e2k mapping; exported as a rectangle D x B.");
                    line = head + "\"Concrete Rectangular\"  D " + N(d) + " B " + N(bb > 0 ? bb : bf);
                }
                sb.Append(line).Append(L);
                res.Sections++;
            }
            sb.Append(L);

            // ---------------------------------------------------------------
            // point springs and line springs
            // ---------------------------------------------------------------
            var pointSpringName = new SortedDictionary<int, string>();
            // Point springs are named once per distinct spring index used by some joint. Indices
            // whose spring record is missing are dropped, and those joints later get no
            // SPRINGPROP.
            for (int i = 1; i <= nJ; i++)
            {
                int sp = StructuralModelAnalysisBridge.GetSpringIndex(i);
                if (sp == 0 || pointSpringName.ContainsKey(sp)) continue;
                StructuralPointSpring psr;
                if (SpringStoreAccess.TryGetPointSpring(sp, out psr) && psr != null)
                    pointSpringName[sp] = Clean(psr.Name).Length > 0 ? Clean(psr.Name) : "PSpr" + sp;
            }
            sb.Append("$ POINT SPRING PROPERTIES").Append(L);
            // When no joint uses a spring, a placeholder "PSpr1" is still declared.
            if (pointSpringName.Count == 0) sb.Append("  POINTSPRING  \"PSpr1\"  STIFFNESSOPTION  \"USERDEFINED\"  ").Append(L);
            foreach (var kv in pointSpringName)
            {
                StructuralPointSpring psr;
                SpringStoreAccess.TryGetPointSpring(kv.Key, out psr);
                sb.Append("  POINTSPRING  ").Append(Q(kv.Value)).Append("  STIFFNESSOPTION  \"USERDEFINED\"  ").Append(L);
                var parts = new List<string>();
                // Each stiffness is divided by 1000, and components equal to zero are omitted. A
                // spring with all six at zero gets only its declaration line.
                if (psr.TranslationX != 0.0) parts.Add("UX " + N(psr.TranslationX / 1000.0));
                if (psr.TranslationY != 0.0) parts.Add("UY " + N(psr.TranslationY / 1000.0));
                if (psr.TranslationZ != 0.0) parts.Add("UZ " + N(psr.TranslationZ / 1000.0));
                if (psr.RotationX != 0.0) parts.Add("RX " + N(psr.RotationX / 1000.0));
                if (psr.RotationY != 0.0) parts.Add("RY " + N(psr.RotationY / 1000.0));
                if (psr.RotationZ != 0.0) parts.Add("RZ " + N(psr.RotationZ / 1000.0));
                if (parts.Count > 0) sb.Append("  POINTSPRING  ").Append(Q(kv.Value)).Append("  ")
                    .Append(string.Join(" ", parts)).Append("  ").Append(L);
            }
            if (pointSpringName.Count > 0) unver.Add("POINTSPRING \"name\" UX/UY/UZ/RX/RY/RZ <value> line layout (the keywords exist in ETABS; a populated example was not seen)");
            sb.Append(L);

            var lineSpringName = new SortedDictionary<int, string>();
            // Line springs are gathered the same way from frame spring indices.
            for (int i = 1; i <= nF; i++)
            {
                int sp = StructuralModelAnalysisBridge.GetFrameSpring(i);
                if (sp == 0 || lineSpringName.ContainsKey(sp)) continue;
                StructuralLineSpring lsr;
                if (SpringStoreAccess.TryGetLineSpring(sp, out lsr) && lsr != null)
                    lineSpringName[sp] = Clean(lsr.Name).Length > 0 ? Clean(lsr.Name) : "LSpr" + sp;
            }
            sb.Append("$ LINE SPRING PROPERTIES").Append(L);
            foreach (var kv in lineSpringName)
            {
                StructuralLineSpring lsr;
                SpringStoreAccess.TryGetLineSpring(kv.Key, out lsr);
                // Only U1, U2, U3 and R1 are written. A missing record writes zeros.
                sb.Append("  LINESPRING  ").Append(Q(kv.Value)).Append("  U1 ").Append(N((lsr != null ? lsr.Translation1 : 0.0) / 1000.0))
                    .Append("  U2 ").Append(N((lsr != null ? lsr.Translation2 : 0.0) / 1000.0))
                    .Append("  U3 ").Append(N((lsr != null ? lsr.Translation3 : 0.0) / 1000.0))
                    .Append("  R1 ").Append(N((lsr != null ? lsr.Rotation1 : 0.0) / 1000.0))
                    .Append("  ").Append(L);
            }
            // With no line springs, the section header is followed by a blank indented line.
            if (lineSpringName.Count == 0) sb.Append("  ").Append(L);
            sb.Append(L);

            // ---------------------------------------------------------------
            // points, lines connectivity
            // ---------------------------------------------------------------
            sb.Append("$ POINT COORDINATES").Append(L);
            // POINT ids are the 1-based plan-point numbers; elevation is carried per line and
            // assign through the story name.
            for (int i = 0; i < pointList.Count; i++)
                sb.Append("  POINT ").Append(Q((i + 1).ToString(IC)))
                  .Append("  ").Append(N(pointList[i][0])).Append(" ").Append(N(pointList[i][1])).Append(" ").Append(L);
            sb.Append(L);

            // Per-frame data indexed by frame number, read by the assigns and load sections. lType
            // stays 0 for skipped frames, and those sections check it to skip the same frames.
            string[] lineName = new string[nF + 1];
            string[] lineStory = new string[nF + 1];
            bool[] flipped = new bool[nF + 1];
            int[] lType = new int[nF + 1];          // 0 skip, 1 column, 2 beam, 3 brace
            int[] iyPt = new int[nF + 1];            // point at I end
            int[] jyPt = new int[nF + 1];            // point at J end
            int[] nStories = new int[nF + 1];

            var usedLabels = new HashSet<string>();
            var cols = new StringBuilder();
            for (int f = 1; f <= nF; f++)
            {
                // Both joint indices must lie in 1..nJ; otherwise the frame is skipped before any
                // array is indexed.
                int ji = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int jj = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                if (ji < 1 || jj < 1 || ji > nJ || jj > nJ) { warn.Add("Frame " + f + " has invalid joints; skipped."); continue; }

                // Same plan point with different levels makes a column. Different points on one
                // level make a beam. Different points across levels make a brace. Same point and
                // same level is treated as zero length.
                bool zSame = jPoint[ji] == jPoint[jj];
                int li = LevelOf(jz[ji]);
                int lj = LevelOf(jz[jj]);
                if (zSame && li == lj) { warn.Add("Frame " + f + " has zero length; skipped."); continue; }

                // Columns and braces keep the I point at the lower end; a
                // reversed member is swapped here and its releases, end
                // offsets and loads are mirrored below.
                int itsType; string pre;
                int pI = ji, pJ = jj;
                if (zSame) { itsType = 1; pre = "C"; }
                else if (li == lj) { itsType = 2; pre = "B"; }
                else { itsType = 3; pre = "D"; }
                if ((itsType == 1 || itsType == 3) && li > lj)
                {
                    pI = jj; pJ = ji;
                    flipped[f] = true;
                    warn.Add("Frame " + f + ": I end is above J end; ends were swapped for ETABS (I-end = lower end).");
                }

                int lvI = LevelOf(jz[pI]);
                int lvJ = LevelOf(jz[pJ]);
                string nm = UniqueName(pre + f, usedLabels);
                lineName[f] = nm;
                lType[f] = itsType;
                iyPt[f] = jPoint[pI];
                jyPt[f] = jPoint[pJ];
                if (itsType == 2)
                {
                    nStories[f] = 0;
                    lineStory[f] = storyName[Math.Max(li, 0)];
                }
                else
                {
                    nStories[f] = Math.Abs(lvJ - lvI);
                    lineStory[f] = storyName[lvJ];
                }

                // LINE names are the type prefix plus the frame number, for example C12 or B5; the
                // same names tie assigns and loads to the line.
                string pt = itsType == 1 ? "COLUMN" : itsType == 2 ? "BEAM" : "BRACE";
                cols.Append("  LINE  ").Append(Q(nm)).Append("  ").Append(pt)
                    .Append("  ").Append(Q(iyPt[f].ToString(IC))).Append("  ").Append(Q(jyPt[f].ToString(IC)))
                    .Append("  ").Append(nStories[f]).Append(L);
                if (itsType == 1) res.Columns++;
                else if (itsType == 2) res.Beams++;
                else res.Braces++;
            }
            if (res.Braces > 0) unver.Add("LINE ... BRACE connectivity (I-point at the lower story, span in stories) - not seen in a real ETABS file here");
            sb.Append("$ LINE CONNECTIVITIES").Append(L).Append(cols.ToString()).Append(L);

            // ---------------------------------------------------------------
            // point assigns: restraint, diaphragm, spring
            // ---------------------------------------------------------------
            sb.Append("$ POINT ASSIGNS").Append(L);
            // Point assigns go joint by joint, but ETABS keys them by point and story. This set
            // tracks which pairs were written.
            var assignedPoint = new HashSet<string>();
            for (int i = 1; i <= nJ; i++)
            {
                var parts = new List<string>();
                bool ux = StructuralModelAnalysisBridge.GetFixX(i) != 0;
                bool uy = StructuralModelAnalysisBridge.GetFixY(i) != 0;
                bool uz = StructuralModelAnalysisBridge.GetFixZ(i) != 0;
                bool rx = StructuralModelAnalysisBridge.GetFixRx(i) != 0;
                bool ry = StructuralModelAnalysisBridge.GetFixRy(i) != 0;
                bool rz = StructuralModelAnalysisBridge.GetFixRz(i) != 0;
                var fx = new List<string>();
                // Any nonzero fixity code counts as restrained; the fixed DOFs are joined into one
                // quoted RESTRAINT list.
                if (ux) fx.Add("UX"); if (uy) fx.Add("UY"); if (uz) fx.Add("UZ");
                if (rx) fx.Add("RX"); if (ry) fx.Add("RY"); if (rz) fx.Add("RZ");
                if (fx.Count > 0) parts.Add("RESTRAINT " + Q(string.Join(" ", fx)));
                if (diaOfJoint[i] != null) parts.Add("DIAPH " + Q(diaOfJoint[i]));
                int jsp = StructuralModelAnalysisBridge.GetSpringIndex(i);
                if (jsp != 0 && pointSpringName.ContainsKey(jsp)) parts.Add("SPRINGPROP " + Q(pointSpringName[jsp]));
                if (parts.Count == 0) continue;
                // Only joints that have something to assign claim their point-and-level pair. A
                // second joint at the same place is then dropped with a warning, while its loads
                // are still summed below.
                string key = jPoint[i] + "|" + LevelOf(jz[i]);
                if (!assignedPoint.Add(key))
                { warn.Add("Joint " + i + " coincides with another joint (same point/story); its assignment was skipped."); continue; }
                sb.Append("  POINTASSIGN  ").Append(Q(jPoint[i].ToString(IC))).Append("  ").Append(Q(storyName[LevelOf(jz[i])]))
                    .Append("  ").Append(string.Join("  ", parts)).Append("  ").Append(L);
            }
            sb.Append(L);

            // ---------------------------------------------------------------
            // line assigns: section, end releases, end lengths, self weight,
            // line spring
            // ---------------------------------------------------------------
            sb.Append("$ LINE ASSIGNS").Append(L);
            bool anyMod = false, anyDelta = false, anyPartial = false;
            for (int f = 1; f <= nF; f++)
            {
                if (lType[f] == 0) continue;
                // An unknown section index falls back to a name taken from secName, or "SEC1",
                // with a warning, so every line still gets a section.
                int sec = StructuralModelAnalysisBridge.GetFrameSection(f);
                string secNm;
                if (!secName.TryGetValue(sec, out secNm))
                { secNm = secName.Values.FirstOrDefault() ?? "SEC1"; warn.Add("Frame " + f + ": section index " + sec + " not found; first section used."); }

                var line = new StringBuilder();
                line.Append("  LINEASSIGN  ").Append(Q(lineName[f])).Append("  ").Append(Q(lineStory[f]))
                    .Append("  SECTION ").Append(Q(secNm));

                // releases at the I and J ends
                double[] ri = {
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialI(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear2I(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear3I(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(f) };
                double[] rj = {
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear2J(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear3J(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(f),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(f) };
                // For a swapped member, the model's I-end values belong to the written J end. The
                // whole arrays are exchanged before the keywords are built.
                if (flipped[f]) { var t = ri; ri = rj; rj = t; }
                string[] idof = { "PI", "V2I", "V3I", "TI", "M2I", "M3I" };
                string[] jdof = { "PJ", "V2J", "V3J", "TJ", "M2J", "M3J" };
                var rel = new List<string>();
                var fix = new List<string>();
                string[] pfI = { "PARFIXPI", "PARFIXV2I", "PARFIXV3I", "PARFIXTI", "PARFIXM2I", "PARFIXM3I" };
                string[] pfJ = { "PARFIXPJ", "PARFIXV2J", "PARFIXV3J", "PARFIXTJ", "PARFIXM2J", "PARFIXM3J" };
                // A negative value keeps the DOF fixed. Zero releases it fully. A positive value
                // releases it and adds a partial-fixity stiffness divided by 1000. For example -1
                // on M3I writes nothing, 0 writes M3I, and 2000 writes M3I plus PARFIXM3I 2.
                for (int k = 0; k < 6; k++) { if (IsReleased(ri[k])) { rel.Add(idof[k]); if (ri[k] > 0) { fix.Add(pfI[k] + " " + N(ri[k] / 1000.0)); anyPartial = true; } } }
                for (int k = 0; k < 6; k++) { if (IsReleased(rj[k])) { rel.Add(jdof[k]); if (rj[k] > 0) { fix.Add(pfJ[k] + " " + N(rj[k] / 1000.0)); anyPartial = true; } } }
                if (rel.Count > 0) line.Append("  RELEASE ").Append(Q(string.Join(" ", rel)));
                if (fix.Count > 0) line.Append(" ").Append(string.Join(" ", fix));

                // End offsets are divided by 1000 and swapped for flipped members like the
                // releases. RIGIDZONE is added only if either offset is positive.
                double oi = StructuralModelAnalysisBridge.GetFrameEndOffsetI(f) / 1000.0;
                double oj = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(f) / 1000.0;
                if (flipped[f]) { double t = oi; oi = oj; oj = t; }
                double rz = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(f);
                line.Append("  LENGTHOFFI ").Append(N(oi)).Append(" LENGTHOFFJ ").Append(N(oj));
                if (oi > 0 || oj > 0) line.Append(" RIGIDZONE ").Append(N(rz));

                // Option 0, or a failed lookup, writes no SELFWEIGHTOPTION.
                int selfW = 0;
                try
                {
                    StructuralFrameElement fe;
                    selfW = StructuralModelAnalysisBridge.TryGetFrame(f, out fe) && fe != null ? fe.SelfWeightOption : 0;
                }
                catch { }
                if (selfW == 1) line.Append(" SELFWEIGHTOPTION \"Full Length\"");
                else if (selfW == 2) line.Append(" SELFWEIGHTOPTION \"Clear Length\"");

                bool isBeam = lType[f] == 2;
                // CARDINALPT 8 is written only for beams of frame type 1.
                if (StructuralModelAnalysisBridge.GetFrameType(f) == 1 && isBeam) line.Append(" CARDINALPT 8 ");
                else line.Append(" ");
                // The rotation angle is written only when it is not essentially zero.
                double cpt = StructuralModelAnalysisBridge.GetFrameRotateAngle(f);
                if (Math.Abs(cpt) > 1e-9) line.Append(" ANG ").Append(N(cpt)).Append(" ");
                int ist = 0, imn = 0;
                double imx = 0.0;
                // If any station getter throws, the defaults remaining at that point decide the
                // station form below.
                try { ist = StructuralModelAnalysisBridge.GetFrameStationsType(f); imx = StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(f) / 1000.0; imn = StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(f); }
                catch { }
                // Example: a beam with station type 0 and no spacing writes MAXSTASPC 0.5. A
                // column with the same settings writes MINNUMSTA 3. Type 1 always uses the
                // minimum-count form, with 3 when no count is set.
                bool minForm = ist == 1 || (ist != 0 && imn > 0) || (!isBeam && ist == 0 && imx <= 0);
                if (minForm) line.Append("MINNUMSTA ").Append(imn > 0 ? imn : 3).Append(" ");
                else line.Append("MAXSTASPC ").Append(N(imx > 0 ? imx : 0.5)).Append(" ");
                line.Append("AUTOMESH \"YES\"  MESHATINTERSECTIONS \"YES\"  ");
                int fsp = StructuralModelAnalysisBridge.GetFrameSpring(f);
                // SPRINGPROP is added only when the frame's spring index received a name above.
                if (fsp != 0 && lineSpringName.ContainsKey(fsp)) line.Append("SPRINGPROP ").Append(Q(lineSpringName[fsp])).Append("  ");
                sb.Append(line.ToString()).Append(L);

                // Property modifiers differing from 1 are not written; the warning is raised once,
                // for the first frame found.
                if (!anyMod && (Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersArea(f) - 1) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersI2(f) - 1) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersI3(f) - 1) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersShear2(f) - 1) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersShear3(f) - 1) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameModifiersTorsional(f) - 1) > 1e-9))
                { warn.Add("Frame property modifiers exist (first on frame " + f + ") and were NOT exported."); anyMod = true; }
                // Insertion-point offsets are likewise only reported once, on the first frame with
                // any nonzero component.
                if (!anyDelta && (Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaX1(f)) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaY1(f)) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaZ1(f)) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaX2(f)) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaY2(f)) > 1e-9
                    || Math.Abs(StructuralModelAnalysisBridge.GetFrameDeltaZ2(f)) > 1e-9))
                { warn.Add("Frame insertion-point offsets exist (first on frame " + f + ") and were NOT exported."); anyDelta = true; }
            }
            if (anyPartial) unver.Add("Partial-fixity releases: RELEASE \"<dof>\" + PARFIX<dof> <spring stiffness, kN.m/rad or kN/m> - the PARFIX keywords exist in ETABS 18 but a populated example was not seen");
            sb.Append(L);

            // Scans the text built so far; the note is added when any line got a RELEASE list.
            if (sb.ToString().Contains(" RELEASE \""))
                unver.Add("RELEASE values PI V2I V3I TI M2I M3I PJ V2J V3J TJ M2J M3J (keywords present in ETABS 18; only \"M2I M3I\" and \"PINNED\" seen in a saved file)");

            // ---------------------------------------------------------------
            // load patterns
            // ---------------------------------------------------------------
            sb.Append("$ LOAD PATTERNS").Append(L);
            // Each pattern is declared with its mapped type and self-weight multiplier; the names
            // are the unique ones built at the start.
            for (int i = 0; i < nLP; i++)
                sb.Append("  LOADPATTERN ").Append(Q(lpName[i])).Append("  TYPE  ").Append(Q(lpType[i])).Append("  SELFWEIGHT  ").Append(N(lpSelf[i])).Append(L);
            sb.Append(L);

            // ---------------------------------------------------------------
            // loads: joint loads (summed per point, story and pattern), frame
            // distributed and frame point loads
            // ---------------------------------------------------------------
            sb.Append("$ POINT OBJECT LOADS").Append(L);
            // Joint loads are summed per point, level and pattern, since several joints can map to
            // one ETABS point. Output follows first-seen order from pointOrder, not the dictionary
            // order.
            var pointLoadAgg = new SortedDictionary<string, double[]>(StringComparer.Ordinal);
            var pointOrder = new List<string>();
            bool pwarn = false, mwarn = false;
            for (int p = 1; p <= nJ; p++)
            {
                for (int c = 0; c < nLP; c++)
                {
                    // Forces and moments are divided by 1000, the same scale used for the other
                    // loads and stiffnesses here.
                    double fe1 = StructuralModelAnalysisBridge.GetPowerX(p, c) / 1000.0;
                    double fe2 = StructuralModelAnalysisBridge.GetPowerY(p, c) / 1000.0;
                    double fe3 = StructuralModelAnalysisBridge.GetPowerZ(p, c) / 1000.0;
                    double me1 = StructuralModelAnalysisBridge.GetMomentXx(p, c) / 1000.0;
                    double me2 = StructuralModelAnalysisBridge.GetMomentYy(p, c) / 1000.0;
                    double me3 = StructuralModelAnalysisBridge.GetMomentZz(p, c) / 1000.0;
                    var vals = new[] { fe1, fe2, fe3, me1, me2, me3 };
                    bool anyLoad = false;
                    for (int k = 0; k < 6; k++) if (vals[k] != 0.0) anyLoad = true;
                    if (anyLoad)
                    {
                        // The key is zero-padded so it splits and parses back exactly. For example
                        // point 12, level 3 and pattern 0 give "00000012|00003|00000".
                        string key = jPoint[p].ToString("D8", IC) + "|" + LevelOf(jz[p]).ToString("D5", IC) + "|" + c.ToString("D5", IC);
                        double[] acc;
                        // The first vals array is stored directly and later hits add into it in
                        // place, so the stored array holds the running sum.
                        if (!pointLoadAgg.TryGetValue(key, out acc)) { pointLoadAgg[key] = vals; pointOrder.Add(key); }
                        else for (int k = 0; k < 6; k++) acc[k] += vals[k];
                    }
                    // joint displacement loads are not exported
                    if (!pwarn)
                    {
                        // Joint displacement loads are summed as absolute values only to detect
                        // them; the warning fires once, then the check stops.
                        double dxx = Math.Abs(StructuralModelAnalysisBridge.GetTranslationX(p, c)) + Math.Abs(StructuralModelAnalysisBridge.GetTranslationY(p, c))
                            + Math.Abs(StructuralModelAnalysisBridge.GetTranslationZ(p, c)) + Math.Abs(StructuralModelAnalysisBridge.GetRotationX(p, c))
                            + Math.Abs(StructuralModelAnalysisBridge.GetRotationY(p, c)) + Math.Abs(StructuralModelAnalysisBridge.GetRotationZ(p, c));
                        if (dxx > 0) { warn.Add("Joint displacement loads exist (first on joint " + p + ") and were NOT exported."); pwarn = true; }
                    }
                }
                // The six nodal mass components are checked per joint until the first nonzero one;
                // the warning is raised once.
                if (!mwarn)
                    for (int k = 0; k < 6; k++) if (Math.Abs(StructuralModelAnalysisBridge.GetMassNode(p, k)) > 0) { warn.Add("Joint masses exist (first on joint " + p + ") and were NOT exported."); mwarn = true; break; }
            }
            string[] jointLoadNames = { "FX", "FY", "FZ", "MX", "MY", "MZ" };
            // Each aggregated key becomes one POINTLOAD line. Components whose sum is exactly zero
            // are left out.
            foreach (string key in pointOrder)
            {
                string[] k3 = key.Split('|');
                int p = int.Parse(k3[0], IC), lv = int.Parse(k3[1], IC), c = int.Parse(k3[2], IC);
                var vals = pointLoadAgg[key];
                var ln = new StringBuilder();
                ln.Append("  POINTLOAD  ").Append(Q(p.ToString(IC))).Append("  ")
                    .Append(Q(storyName[lv])).Append("  TYPE \"FORCE\"  LC ").Append(Q(lpName[c]));
                for (int k = 0; k < 6; k++) if (vals[k] != 0.0) ln.Append("  ").Append(jointLoadNames[k]).Append(" ").Append(N(vals[k]));
                sb.Append(ln.ToString()).Append(L);
                res.PointLoads++;
            }
            sb.Append(L);

            sb.Append("$ FRAME OBJECT LOADS").Append(L);
            bool momentWarn = false;
            bool dirGuessed = false;
            for (int f = 1; f <= nF; f++)
            {
                if (lType[f] == 0) continue;
                // Distributed loads are indexed from 1 per frame; their pattern numbers are
                // 0-based and must lie in 0..nLP-1.
                int nD = StructuralModelAnalysisBridge.GetFrameLoadDNumber(f);
                for (int k = 1; k <= nD; k++)
                {
                    int pat = StructuralModelAnalysisBridge.GetFrameLoadDPattern(f, k);
                    if (pat < 0 || pat >= nLP) continue;
                    // Only load type 1 is written. Any other type is skipped, and the shared
                    // moment warning fires once for distributed and point loads together.
                    if (StructuralModelAnalysisBridge.GetFrameLoadDType(f, k) != 1) { if (!momentWarn) { warn.Add("Distributed frame MOMENT loads exist (first on frame " + f + ") and were NOT exported."); momentWarn = true; } continue; }
                    int dir = StructuralModelAnalysisBridge.GetFrameLoadDDirection(f, k);
                    string e3 = DirName(dir, ref dirGuessed);
                    // Directions 0–2 map to local axes 1–3. Swapping a member's ends reverses its
                    // local axes, so those values are negated. Global and gravity directions keep
                    // their sign.
                    double sgn = flipped[f] ? -1 : 1;
                    double f1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(f, k) / 1000.0;
                    double f2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(f, k) / 1000.0;
                    double a = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(f, k);
                    double b = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(f, k);
                    double uve = StructuralModelAnalysisBridge.GetFrameLoadDUniform(f, k) / 1000.0;
                    if (flipped[f] && dir <= 2) { f1 *= sgn; f2 *= sgn; uve *= sgn; }

                    string head = "  LINELOAD  " + Q(lineName[f]) + "  " + Q(lineStory[f]);
                    if (f1 != 0 || f2 != 0)
                    {
                        // Relative distances are mirrored across the span and the end values
                        // swapped. Example on a flipped member: a 0.2, b 0.6, values 2 to 4 in a
                        // local direction first become -2 to -4, then -4 to -2, with a 0.4 and b
                        // 0.8.
                        if (flipped[f]) { double ta = a; a = 1 - b; b = 1 - ta; double tf = f1; f1 = f2; f2 = tf; }
                        // Equal end values over the full 0 to 1 span are written as UNIFF;
                        // anything else is TRAPF with relative start and end distances.
                        if (Math.Abs(f1 - f2) < 1e-12 && Math.Abs(a) < 1e-9 && Math.Abs(b - 1) < 1e-9)
                            sb.Append(head).Append("  TYPE \"UNIFF\"  DIR ").Append(Q(e3)).Append("  LC ").Append(Q(lpName[pat])).Append("  FVAL ").Append(N(f1)).Append(L);
                        else
                            sb.Append(head).Append("  TYPE \"TRAPF\"  DIR ").Append(Q(e3)).Append("  LC ").Append(Q(lpName[pat])).Append("  FSTART ").Append(N(f1)).Append("  FEND ").Append(N(f2)).Append("  RDSTART ").Append(N(a)).Append("  RDEND ").Append(N(b)).Append(L);
                        res.FrameLoads++;
                    }
                    // The uniform component is written as its own UNIFF line, in addition to any
                    // varying part above.
                    if (uve != 0)
                    {
                        sb.Append(head).Append("  TYPE \"UNIFF\"  DIR ").Append(Q(e3)).Append("  LC ").Append(Q(lpName[pat])).Append("  FVAL ").Append(N(uve)).Append(L);
                        res.FrameLoads++;
                    }
                }
                // Point loads on frames follow the same pattern and type rules. For a flipped
                // member, the relative distance becomes 1 - a and local values change sign; zero
                // values are skipped.
                int nP = StructuralModelAnalysisBridge.GetFrameLoadPNumber(f);
                for (int k = 1; k <= nP; k++)
                {
                    int pat = StructuralModelAnalysisBridge.GetFrameLoadPPattern(f, k);
                    if (pat < 0 || pat >= nLP) continue;
                    if (StructuralModelAnalysisBridge.GetFrameLoadPType(f, k) != 1) { if (!momentWarn) { warn.Add("Frame point MOMENT loads exist (first on frame " + f + ") and were NOT exported."); momentWarn = true; } continue; }
                    int dir = StructuralModelAnalysisBridge.GetFrameLoadPDirection(f, k);
                    string e3 = DirName(dir, ref dirGuessed);
                    double v = StructuralModelAnalysisBridge.GetFrameLoadPValue(f, k) / 1000.0;
                    double a = StructuralModelAnalysisBridge.GetFrameLoadPDistance(f, k);
                    if (flipped[f]) { a = 1 - a; if (dir <= 2) v = -v; }
                    if (v == 0) continue;
                    sb.Append("  LINELOAD  ").Append(Q(lineName[f])).Append("  ").Append(Q(lineStory[f])).Append("  TYPE \"POINTF\"  DIR ").Append(Q(e3)).Append("  LC ").Append(Q(lpName[pat])).Append("  FVAL ").Append(N(v)).Append("  RDIST ").Append(N(a)).Append(L);
                    res.FrameLoads++;
                }
            }
            // Set whenever DirName met any direction other than 5, including unknown codes that
            // fall back to GRAV.
            if (dirGuessed) unver.Add("LINELOAD DIR values for global X/Y and local 1/2/3 (written \"X\" \"Y\" \"1\" \"2\" \"3\"); only \"GRAV\" was seen in a saved file (XPROJ YPROJ GRAV GRAVPROJ exist in ETABS 18)");
            sb.Append(L);

            // ---------------------------------------------------------------
            // load cases: each static case loads its load pattern with SF 1;
            // only the first modal case is written, with default settings
            // ---------------------------------------------------------------
            var caseList = new List<string>();
            // Case lines are collected here and written after the mass source. Their names share
            // caseUsed with combinations, so cases and combinations cannot collide.
            var caseFirstLines = new StringBuilder();
            var caseUsed = new HashSet<string>();
            var patToCase = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var caseByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int nLC = LoadsCase.Number;
            bool foundModal = false;
            for (int i = 1; i <= nLC; i++)
            {
                var lcase = LoadsStoreAccess.EnsureLoadCase(i);
                string nm = Clean(lcase.Name);
                if (nm.Length == 0) nm = "LC" + i;
                // Type 0 is a static case tied to one load pattern, matched by cleaned name and
                // ignoring case. The first matching pattern gives the exported pattern name.
                if (lcase.Type == 0)
                {
                    string patNm = Clean(lcase.AnyLoadPattern);
                    string onlyPat = null;
                    for (int pi = 0; pi < nLP; pi++)
                        if (string.Equals(Clean(LoadsStoreAccess.EnsureLoadPattern(pi + 1).Name), patNm, StringComparison.OrdinalIgnoreCase)) { onlyPat = lpName[pi]; break; }
                    if (onlyPat == null)
                        warn.Add("Static load case '" + nm + "' refers to an unknown load pattern '" + patNm + "'; skipped.");
                    else
                    {
                        string cn = UniqueName(nm, caseUsed);
                        caseByName[nm] = cn;
                        // A pattern is mapped to the first case that loads it. caseByName is keyed
                        // by the case's cleaned model name, so P-Delta rows and combinations can
                        // refer to it as the model does.
                        if (!patToCase.ContainsKey(onlyPat)) patToCase[onlyPat] = cn;
                        caseList.Add(cn);
                        // INITCOND is ZERO when the case's P-Delta flag is 0 and PRESET otherwise;
                        // the log text explains this.
                        caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  TYPE  \"Linear Static\"  INITCOND  \"").Append(lcase.UsePDelta == 0 ? "ZERO" : "PRESET").Append("\"  ").Append(L);
                        caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  LOADPAT  ").Append(Q(onlyPat)).Append("  SF  1 ").Append(L);
                    }
                }
                else if (lcase.Type == 1 && !foundModal)
                {
                    // Only the first type-1 case is written. Later modal cases fall to the final
                    // else branch and are reported as not exported.
                    string cn = UniqueName(nm, caseUsed);
                    caseList.Add(cn);
                    foundModal = true;
                    caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  TYPE  \"Modal - Eigen\"  INITCOND  \"")
                        .Append(lcase.UsePDelta == 0 ? "ZERO" : "PRESET").Append("\"  ").Append(L);
                    caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  MAXMODES  12 MINMODES  1 EIGENSHIFTFREQ  0 EIGENCUTOFF  0 EIGENTOL  1E-09 ").Append(L);
                    warn.Add("Modal case '" + nm + "' exported with default settings (12 modes).");
                }
                else if (lcase.Type == 2) warn.Add("Response-spectrum case '" + nm + "' was NOT exported.");
                else warn.Add("Load case '" + nm + "' (type " + lcase.Type + ") was NOT exported.");
            }
            // Load patterns no exported case references become their own
            // case.
            for (int pi = 0; pi < nLP; pi++)
            {
                // Patterns not loaded by any exported static case each get a PRESET linear static
                // case with the pattern's own name and scale 1. A pattern whose name is already
                // taken by a case gets none.
                if (patToCase.ContainsKey(lpName[pi])) continue;
                if (caseUsed.Contains(lpName[pi].ToUpperInvariant())) continue; // identical name collision
                string cn = UniqueName(lpName[pi], caseUsed);
                patToCase[lpName[pi]] = cn;
                caseList.Add(cn);
                caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  TYPE  \"Linear Static\"  INITCOND  \"PRESET\"  ").Append(L);
                caseFirstLines.Append("  LOADCASE ").Append(Q(cn)).Append("  LOADPAT  ").Append(Q(lpName[pi])).Append("  SF  1 ").Append(L);
            }
            res.LoadCases = caseList.Count;
            sb.Append("$ ANALYSIS OPTIONS").Append(L);
            sb.Append("  ACTIVEDOF \"UX UY UZ RX RY RZ\"  ").Append(L);
            sb.Append("  MODELHINGESINLINKS \"Yes\"  HINGEDAMPINGOPTION \"KT\"  ").Append(L);

            // The global P-Delta mode: 2 with rows is iterative, 1 is non-iterative, and anything
            // else, or a failed read, is NONE.
            int pd = 0;
            try { pd = Pdelta.Do; } catch { }
            if (pd == 2 && Pdelta.NumberRow > 0)
            {
                double tol = Pdelta.Tolerance;
                // A tolerance that is not positive, including NaN, becomes 0.0001.
                if (!(tol > 0)) tol = 0.0001;
                sb.Append("  PDELTA  METHOD \"ITERATIVE\"  TOL ").Append(N(tol)).Append(L);
                for (int r = 1; r <= Pdelta.NumberRow; r++)
                {
                    string ln = Clean(Pdelta.LoadName[r]);
                    string exported;
                    // Each row's load name resolves first against exported case names, then
                    // against pattern-derived cases; rows resolving to neither are skipped with a
                    // warning.
                    if (!caseByName.TryGetValue(ln, out exported) && !patToCase.TryGetValue(ln, out exported))
                    { warn.Add("P-Delta load '" + ln + "' matches no exported load case/pattern; row skipped."); continue; }
                    sb.Append("  PDELTA  LOAD ").Append(Q(exported)).Append("  FACTOR ").Append(N(Pdelta.ScaleFactor[r])).Append(L);
                }
            }
            else if (pd == 1)
            {
                sb.Append("  PDELTA  METHOD \"NONITERATIVE\"  ").Append(L);
            }
            else
                sb.Append("  PDELTA  METHOD \"NONE\"  ").Append(L);

            sb.Append("  AUTORECTMESH  LOCALIZEDFLOORMESHING  \"Yes\"  FLOORMESHMERGEJOINTS  \"Yes\"  FLOORMESHMAXSIZE  " + Loc("1.25") + " WALLMESHMAXSIZE  " + Loc("1.25") + " ").Append(L);
            sb.Append(L);

            // ---------------------------------------------------------------
            // mass source
            // ---------------------------------------------------------------
            sb.Append("$ MASS SOURCE").Append(L);
            // Each mass-source flag is written as Yes or No through boa. Moving loads are always
            // "No", and the source is always the default one, "MsSrc1".
            try
            {
                sb.Append("  MASSSOURCE  \"MsSrc1\"    INCLUDEELEMENTS ").Append(Q(boa(MassSource.ElementSelfMass)))
                    .Append("    INCLUDEADDEDMASS ").Append(Q(boa(MassSource.AdditionalMass)))
                    .Append("    INCLUDELOADS ").Append(Q(boa(MassSource.SpecifiedLoadPatterns)))
                    .Append("    INCLUDEMOVE \"No\"    INCLUDELATERALMASS ").Append(Q(boa(MassSource.IncludeLateral)))
                    .Append("    INCLUDEVERTICALMASS ").Append(Q(boa(MassSource.IncludeVertical)))
                    .Append("    LUMPATSTORIES ").Append(Q(boa(MassSource.LumpLateral)))
                    .Append("    ISDEFAULT \"Yes\"  ").Append(L);
                // Pattern rows are written only when loads are included. A row is kept only if its
                // cleaned name equals an exported pattern name, ignoring case. Unique naming
                // leaves at most one match.
                if (MassSource.SpecifiedLoadPatterns == 1)
                    for (int k = 1; k <= MassSource.PatternsNumber; k++)
                    {
                        string nm = Clean(MassSource.LoadName[k]);
                        string mapped = null;
                        for (int pi = 0; pi < nLP; pi++) if (string.Equals(lpName[pi], nm, StringComparison.OrdinalIgnoreCase)) mapped = lpName[pi];
                        if (mapped != null)
                            sb.Append("  MASSSOURCELOAD  \"MsSrc1\"  ").Append(Q(mapped)).Append("  ").Append(N(MassSource.ScaleFactor[k])).Append(" ").Append(L);
                    }
            }
            catch (Exception ms)
            {
                // If reading the mass source fails after its first line was already appended, this
                // default line follows it, so the file then holds two MASSSOURCE lines.
                warn.Add("Mass source could not be read (" + ms.Message + "); default mass source written.");
                sb.Append("  MASSSOURCE  \"MsSrc1\"    INCLUDEELEMENTS \"Yes\"    INCLUDEADDEDMASS \"Yes\"    INCLUDELOADS \"No\"    INCLUDEMOVE \"No\"    INCLUDELATERALMASS \"Yes\"    INCLUDEVERTICALMASS \"No\"    LUMPATSTORIES \"Yes\"    ISDEFAULT \"Yes\"  ").Append(L);
            }
            sb.Append(L);

            // ---------------------------------------------------------------
            // load cases
            // ---------------------------------------------------------------
            sb.Append("$ LOAD CASES").Append(L).Append(caseFirstLines.ToString()).Append(L);

            // ---------------------------------------------------------------
            // combinations (rows resolved by case name first, then by pattern)
            // ---------------------------------------------------------------
            sb.Append("$ LOAD COMBINATIONS").Append(L);
            // Each combination becomes a Linear Add combo whose rows point at exported case names.
            for (int i = 1; i <= LoadsCombination.Number; i++)
            {
                var lc = LoadsStoreAccess.EnsureLoadCombination(i);
                string nm = Clean(lc.Name);
                if (nm.Length == 0) nm = "COMB" + i;
                // Combo names are made unique against the case names as well as each other.
                string cnm = UniqueName(nm, caseUsed);
                var rows = new List<string>();
                for (int r = 1; r <= lc.NumberRow; r++)
                {
                    string row = Clean(lc.LoadName[r]);
                    string mapped;
                    // A row resolves by case name first, then through the pattern-to-case map.
                    // Unresolved rows are dropped with a warning, and a combo left with no rows is
                    // not written.
                    if (!caseByName.TryGetValue(row, out mapped) && !patToCase.TryGetValue(row, out mapped)) { warn.Add("Combination '" + nm + "': case '" + row + "' not exported; row skipped."); continue; }
                    rows.Add("  COMBO " + Q(cnm) + "  LOADCASE " + Q(mapped) + "  SF " + N(lc.ScaleFactor[r]) + " ");
                }
                if (rows.Count == 0) continue;
                sb.Append("  COMBO ").Append(Q(cnm)).Append("  TYPE \"Linear Add\"  ").Append(L);
                foreach (string r in rows) sb.Append(r).Append(L);
                res.Combos++;
            }
            sb.Append(L);

            // ---------------------------------------------------------------
            // elements the frame e2k carries no counterpart for
            // ---------------------------------------------------------------
            try
            {
                int shells = 0;
                // Only the number of shell elements is read, to report that they were left out; a
                // failed read counts as none.
                try { shells = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellElements.Count; }
                catch { }
                if (shells > 0)
                    warn.Add(shells + " shell/slab/wall element(s) exist and were NOT exported (frame model only).");
            }
            catch { }

            // ---------------------------------------------------------------
            // footer
            // ---------------------------------------------------------------
            sb.Append("$ PROJECT INFORMATION").Append(L);
            sb.Append("  PROJECTINFO    COMPANYNAME \"MIBEZO\"    MODELNAME ").Append(Q(Clean(Path.GetFileNameWithoutExtension(title)))).Append("  ").Append(L).Append(L);
            sb.Append("$ LOG").Append(L);
            sb.Append("  STARTCOMMENTS  ").Append(L).Append(L);
            sb.Append("Exported by MIBEZO (File > Export > ETABS .e2k Text File) ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm", IC)).Append(L);
            // Records which separator was applied, so a reader can tell comma-formatted numbers
            // from a broken file.
            sb.Append("Decimal separator used for numbers: ").Append(DecSep == "," ? "comma (Windows regional setting; matches what ETABS writes/reads on this PC)" : "dot").Append(L);

            // The P-Delta note is added whenever the global option is nonzero.
            int pdReport = 0;
            try { pdReport = Pdelta.Do; } catch { }
            if (pdReport != 0)
                sb.Append("P-Delta: global PDELTA option. Each linear/modal case with Apply P-Delta checked is INITCOND PRESET; a case with it cleared is INITCOND ZERO (first-order).").Append(L);

            // Repeated warnings, such as per-frame messages with identical text, are listed once
            // each.
            foreach (string w in warn.Distinct())
            {
                sb.Append("WARNING: ").Append(w).Append(L);
            }
            foreach (string w in unver.Distinct())
            {
                sb.Append("UNVERIFIED KEYWORD: ").Append(w).Append(L);
            }
            sb.Append("  ENDCOMMENTS  ").Append(L).Append(L);
            // END closes the model data, followed by the closing comment line.
            sb.Append("  END").Append(L).Append("$ END OF MODEL FILE").Append(L);

            res.Text = sb.ToString();
            return res;
        }

        /// <summary>
        /// Any value that is not negative counts as released; positive values also carry a
        /// partial-fixity stiffness in Build.
        /// </summary>
        private static bool IsReleased(double v) { return !(v < 0.0); }

        /// <summary>
        /// Maps the model's load direction codes to ETABS DIR values: 0–2 are local 1–3, 3 and 4
        /// are global X and Y, 5 is gravity, and 6–8 are projected. Every code except 5 sets
        /// guessed, and unknown codes also return GRAV.
        /// </summary>
        private static string DirName(int dir, ref bool guessed)
        {
            switch (dir)
            {
                case 5: return "GRAV";
                case 6: guessed = true; return "XPROJ";
                case 7: guessed = true; return "YPROJ";
                case 8: guessed = true; return "GRAVPROJ";
                case 3: guessed = true; return "X";
                case 4: guessed = true; return "Y";
                case 0: guessed = true; return "1";
                case 1: guessed = true; return "2";
                case 2: guessed = true; return "3";
                default: guessed = true; return "GRAV";
            }
        }

        /// <summary>
        /// Trimmed, case-insensitive match of the model's pattern type to an ETABS type; empty or
        /// unrecognised types become "Other".
        /// </summary>
        private static string MapPatternType(string t)
        {
            if (string.IsNullOrWhiteSpace(t)) return "Other";
            t = t.Trim();
            switch (t.ToLowerInvariant())
            {
                case "dead": return "Dead";
                case "superdead": case "super dead": return "Super Dead";
                case "live": return "Live";
                case "reducible live": case "reducelive": return "Reducible Live";
                case "seismic": case "quake": case "earthquake": return "Seismic";
                case "wind": return "Wind";
                case "snow": return "Snow";
                default: return "Other";
            }
        }

        /// <summary>
        /// Bijective base-26 labels: 0 gives A, 25 gives Z, 26 gives AA. Trace for 26: i becomes
        /// 27, (27-1)%26 = 0 gives 'A' and i becomes 1, then 0 gives 'A' again, so the result is
        /// "AA".
        /// </summary>
        private static string AlphaLabel(int i)
        {
            string s = string.Empty;
            i = i + 1;
            while (i > 0)
            {
                int m = (i - 1) % 26;
                s = ((char)('A' + m)).ToString() + s;
                i = (i - 1) / 26;
            }
            return s;
        }

        /// <summary>
        /// Write the .e2k. Requires a license that allows saving and export;
        /// throws <see cref="InvalidOperationException"/> without one.
        /// </summary>
        public static E2kExportResult Save(string path)
        {
            if (!MIBEZO.License.CanSaveOrExport())
                throw new InvalidOperationException("Export requires a license.");
            // Readies the model for saving first; a failure there is ignored and the export goes
            // ahead with the model as it stands.
            try { Form1Modules.PrepareModelForPersistence(); } catch { }
            E2kExportResult res = Build(path);
            // ASCII encoding fits the output, since Clean has already turned names outside
            // printable ASCII into '_'.
            File.WriteAllText(path, res.Text, Encoding.ASCII);
            return res;
        }

        /// <summary>
        /// Interactive export: checks the license and that frames exist, asks for a path, saves,
        /// then shows a summary. Any exception from the save is shown as an error box instead of
        /// propagating.
        /// </summary>
        public static void ExportWithDialog(IWin32Window owner)
        {
            try
            {
                // A blocked license shows its own message and returns before any dialog appears.
                if (!MIBEZO.License.CanSaveOrExport()) { MIBEZO.License.ShowExportBlocked(owner); return; }
                if (StructuralModelAnalysisBridge.GetFrameCount() <= 0)
                {
                    MessageBox.Show(owner, "The model has no frame elements to export.", "Export ETABS .e2k", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                string cur = Myglobals.TheFileName;
                // The default file name comes from the current model file; without one it is
                // "AMSModel".
                string defName = string.IsNullOrEmpty(cur) ? "AMSModel" : Path.GetFileNameWithoutExtension(cur);
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Title = "Export ETABS .e2k Text File";
                    dlg.Filter = "ETABS text file (*.e2k)|*.e2k|All files (*.*)|*.*";
                    dlg.DefaultExt = "e2k";
                    dlg.AddExtension = true;
                    dlg.OverwritePrompt = true;
                    dlg.FileName = defName + ".e2k";
                    // The dialog opens in the model file's folder when that folder still exists;
                    // any path error is ignored.
                    try { if (!string.IsNullOrEmpty(cur) && Directory.Exists(Path.GetDirectoryName(cur))) dlg.InitialDirectory = Path.GetDirectoryName(cur); } catch { }
                    if (dlg.ShowDialog(owner) != DialogResult.OK) return;

                    E2kExportResult res = Save(dlg.FileName);
                    StringBuilder msg = new StringBuilder();
                    msg.AppendLine("Saved: " + dlg.FileName);
                    msg.AppendLine(res.Summary());
                    // The message box lists at most 12 distinct warnings; the rest are only
                    // counted, and the full list stays in the $ LOG section.
                    var warn = res.Warnings.Distinct().ToList();
                    if (warn.Count > 0)
                    {
                        msg.AppendLine().AppendLine("Warnings:");
                        foreach (string w in warn.Take(12)) msg.AppendLine(" - " + w);
                        if (warn.Count > 12) msg.AppendLine(" ... (" + (warn.Count - 12) + " more, listed in the $ LOG section of the file)");
                    }
                    var unver = res.Unverified.Distinct().ToList();
                    if (unver.Count > 0)
                        msg.AppendLine().AppendLine("Some keywords could not be verified (listed in the $ LOG section of the file).");
                    MessageBox.Show(owner, msg.ToString(), "Export ETABS .e2k", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, "The .e2k export failed:" + Environment.NewLine + ex.Message, "Export ETABS .e2k", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Headless export run when AMS_EXPORT_E2K holds an output path. It writes the .e2k plus a
        /// .summary.txt listing warnings and unverified keywords. Failures go to a .error.txt
        /// beside that path instead of being thrown.
        /// </summary>
        public static void RunHeadlessIfRequested()
        {
            string path = Environment.GetEnvironmentVariable("AMS_EXPORT_E2K");
            if (string.IsNullOrWhiteSpace(path)) return;
            // Without a license, the refusal goes to standard error and to path.error.txt, and no
            // model file is written.
            if (!License.CanSaveOrExport())
            {
                try { Console.Error.WriteLine(License.HeadlessRefusedMessage()); } catch { }
                try { File.WriteAllText(path + ".error.txt", "LICENSE_HEADLESS_REFUSED" + Environment.NewLine + License.HeadlessRefusedMessage() + Environment.NewLine); } catch { }
                return;
            }
            try
            {
                // The model's file name is used as the title when set; otherwise the output path
                // is.
                string title = string.IsNullOrEmpty(Myglobals.TheFileName) ? path : Myglobals.TheFileName;
                E2kExportResult res = Build(title);
                File.WriteAllText(path, res.Text, Encoding.ASCII);
                File.WriteAllText(path + ".summary.txt",
                    res.Summary() + Environment.NewLine
                    + string.Join(Environment.NewLine, res.Warnings.Distinct().Select(w => "WARNING: " + w)) + Environment.NewLine
                    + string.Join(Environment.NewLine, res.Unverified.Distinct().Select(w => "UNVERIFIED: " + w)) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // The exception text, including its stack trace, is written to path.error.txt; a
                // failure to write that file is ignored.
                try { File.WriteAllText(path + ".error.txt", ex.ToString()); } catch { }
            }
        }
    }
}
