/*
 * Implements the story, section-profile, frame-section, library-import and material parts of the
 * AMSAPI facade. Every model read and write runs inside an Invoke delegate, so the shared stores
 * (StructuralModelStore, SectionStoreAccess, MaterialStoreAccess) and the counters Section.Number
 * and Material.Number are touched in one place. Editing methods call InvalidateAnalysisForEdit
 * first and check arguments before Invoke. Inside Invoke they mark the touched store dirty, and
 * the section methods call RefreshView after Invoke returns. TryGetSectionProfile turns a stored
 * section into an outline in meters. When no stored polygon exists, it falls back to
 * BuildParametricPolygon, which picks a shape from a normalized designation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi,
                          IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi,
                          IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2,
                          IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2,
                          IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi,
                          IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3,
                          IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi,
                          IAMSCableCheckApi, IAMSCableDefinitionApi,
                          IAMSShellResultsApi,
                          IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi,
                          IAMSFoundationQueryApi,
                          IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi,
                          IAMSFrameEditApi, IAMSReinforcementApi,
                          IAMSArchitectureApi
    {
        /// <summary>
        /// Copies each non-null story into a new StoryInfo inside Invoke, so the caller gets a list
        /// apart from the model's own collection. Index is shifted down by one: a story whose
        /// s.Index is 3 is reported with Index 2.
        /// </summary>
        public IReadOnlyList<StoryInfo> GetStories()
        {
            return Invoke(() =>
            {
                List<StoryInfo> list = new List<StoryInfo>();
                foreach (StructuralStory s in StructuralModelStore.Instance.Model.Stories)
                {
                    // Null entries are skipped, so the list can be shorter than the collection and
                    // the reported Index values can have gaps.
                    if (s == null) continue;
                    list.Add(new StoryInfo
                    {
                        Index = s.Index - 1,
                        Name = s.Name ?? string.Empty,
                        Height = s.Height,
                        Elevation = s.Elevation
                    });
                }
                return (IReadOnlyList<StoryInfo>)list;
            });
        }

        /// <summary>
        /// Rebuilds the story stack. Legacy index 0 becomes the Base story at baseElevation with
        /// zero height, and definition i (0-based) fills legacy index i+1, stacked on the record
        /// below it. A bad definition throws before Invoke, so the story records are not touched.
        /// </summary>
        public void SetStories(double baseElevation, IReadOnlyList<StoryDefinition> stories)
        {
            InvalidateAnalysisForEdit();
            RequireFinite(baseElevation, nameof(baseElevation));
            if (stories == null) throw new ArgumentNullException(nameof(stories));
            // The input is copied once, so the delegate works on exactly the items that were
            // validated, even if the caller's list changes later.
            List<StoryDefinition> copy = new List<StoryDefinition>(stories);
            // Each definition must be non-null with a finite, strictly positive height. A null
            // name is allowed and becomes an empty string below.
            foreach (StoryDefinition story in copy)
            {
                if (story == null) throw new ArgumentException("A story definition is null.", nameof(stories));
                RequireFinite(story.Height, nameof(story.Height));
                if (story.Height <= 0.0) throw new ArgumentOutOfRangeException(nameof(stories), "Story heights must be positive.");
            }

            Invoke(() =>
            {
                // StoryNumbers counts only the defined stories, not the base record.
                Myglobals.StoryNumbers = copy.Count;
                // Index 0 is set up before the loop so that story 1 has a lower record whose
                // elevation it can build on.
                StructuralStory baseRecord = StoryStoreAccess.EnsureStoryByLegacyIndex(0);
                baseRecord.Name = "Base";
                baseRecord.Elevation = baseElevation;
                baseRecord.Height = 0.0;
                baseRecord.IsBase = true;
                // Only legacy indices 1..copy.Count are written; records above copy.Count are not
                // modified by this loop.
                for (int i = 1; i <= copy.Count; i++)
                {
                    StructuralStory story = StoryStoreAccess.EnsureStoryByLegacyIndex(i);
                    StructuralStory lower = StoryStoreAccess.EnsureStoryByLegacyIndex(i - 1);
                    story.Name = copy[i - 1].Name ?? string.Empty;
                    story.Height = copy[i - 1].Height;
                    // Elevations accumulate from the base. With base 0.0 and heights 3.0 and 3.5,
                    // story 1 sits at 3.0 and story 2 at 6.5.
                    story.Elevation = lower.Elevation + story.Height;
                }
                StoryStoreAccess.MarkDirty();
                // These refreshes run once, after the loop, so each of them sees the full and
                // final set of elevations.
                MIBEZO.Classes.ArchWallLevelBinding.RefreshAll();
                new DROWcls().CalculateGridPointReal();
            });
        }

        /// <summary>
        /// Returns false with a null profile when the index is outside 1..section count or no
        /// section is stored there. Otherwise it builds a profile in meters and returns true only
        /// if the outline has at least three points. The result goes through the captured local
        /// because a C# lambda cannot assign an out parameter.
        /// </summary>
        public bool TryGetSectionProfile(int sectionIndex, out SectionProfileInfo profile)
        {
            SectionProfileInfo local = null;
            bool ok = Invoke(() =>
            {
                local = null;
                if (sectionIndex < 1
                    || sectionIndex > StructuralModelAnalysisBridge.GetSectionCount()) return false;
                if (!SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection s) || s == null) return false;

                // Each dimension prefers the long field and falls back to the short one when the
                // first is not positive. For example, Depth 0 and D 300 gives ToMeters(300) = 0.3.
                // Name falls back to Label, and a blank Designation falls back to the type name.
                local = new SectionProfileInfo
                {
                    Index = sectionIndex,
                    Name = s.Name ?? s.Label ?? string.Empty,
                    Designation = string.IsNullOrWhiteSpace(s.Designation) ? s.Type.ToString() : s.Designation.Trim(),
                    TypeName = s.Type.ToString(),
                    Depth = ToMeters(s.Depth > 0.0 ? s.Depth : s.D),
                    Width = ToMeters(s.Width > 0.0 ? s.Width : (s.BF > 0.0 ? s.BF : s.FlangeWidth)),
                    Tw = ToMeters(s.WebThickness > 0.0 ? s.WebThickness : s.TW),
                    Tf = ToMeters(s.FlangeThickness > 0.0 ? s.FlangeThickness : s.TF),
                    TwB = ToMeters(s.WebThicknessB),
                    TfB = ToMeters(s.FlangeThicknessB > 0.0 ? s.FlangeThicknessB : s.TFB),
                    BfB = ToMeters(s.FlangeWidthB > 0.0 ? s.FlangeWidthB : s.BFB),
                    OuterDiameter = ToMeters(s.OuterDiameter)
                };

                // A stored outline is used only when it has at least three entries. Null points
                // are skipped, so fewer may be added, and the final count check catches that case.
                if (s.PolygonPoints != null && s.PolygonPoints.Count >= 3)
                {
                    local.FromStoredPolygon = true;
                    foreach (StructuralSectionPolygonPoint p in s.PolygonPoints)
                    {
                        if (p == null) continue;
                        local.OuterPolygon.Add(new SectionPoint2D(ToMeters(p.X), ToMeters(p.Y)));
                    }
                }
                else
                {
                    // Without a usable stored outline, the shape is built from the already
                    // converted dimensions.
                    BuildParametricPolygon(local);
                }

                // When this is false, local has already been assigned, so profile can be non-null
                // even though the method reports failure.
                return local.OuterPolygon.Count >= 3;
            });
            profile = local;
            return ok;
        }

        /// <summary>
        /// NaN, infinities and zero map to 0.0, which the later "&gt; 1e-6" checks treat as not
        /// given. Any magnitude above 5.0 is divided by 1000, so 300 becomes 0.3 while 4.5 stays
        /// 4.5.
        /// </summary>
        private static double ToMeters(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v) || v == 0.0) return 0.0;
            // Large magnitude heuristic: treat as millimeters.
            return Math.Abs(v) > 5.0 ? v / 1000.0 : v;
        }

        /// <summary>
        /// Appends a closed outline, without repeating the first point, to p.OuterPolygon. The
        /// shape is tested in this order: angle, pipe, rectangle/box, tee, channel, otherwise an I.
        /// The order matters because the prefix tests overlap: "CR" and "ROUND" would pass the
        /// R-prefix test, but the pipe test runs first and claims them. Any dimension at or below
        /// 1e-6 is replaced by a default in meters.
        /// </summary>
        private static void BuildParametricPolygon(SectionProfileInfo p)
        {
            string d = NormalizeDesignation(p.Designation, p.TypeName);

            // Angles are tested first, so a code such as "L100X8" never reaches the pipe test,
            // even when an outer diameter is stored.
            if (IsAngleDesignation(d))
            {
                double b = (p.Width > 1e-6) ? p.Width : 0.08;
                double h = (p.Depth > 1e-6) ? p.Depth : 0.08;
                // Leg thickness takes Tf, then Tw, then 0.008.
                double t = (p.Tf > 1e-6) ? p.Tf : (p.Tw > 1e-6 ? p.Tw : 0.008);
                // L shape: bottom leg b x t, vertical leg h x t
                p.OuterPolygon.Add(new SectionPoint2D(0.0, 0.0));
                p.OuterPolygon.Add(new SectionPoint2D(b, 0.0));
                p.OuterPolygon.Add(new SectionPoint2D(b, t));
                // Vertices run counter-clockwise from the heel. With b = h = 0.08 and t = 0.008,
                // the inner corner is at (0.008, 0.008).
                p.OuterPolygon.Add(new SectionPoint2D(t, t));
                p.OuterPolygon.Add(new SectionPoint2D(t, h));
                p.OuterPolygon.Add(new SectionPoint2D(0.0, h));
                // The L is built with its corner at the origin, so it is shifted afterwards; its
                // vertex mean in that example is about (0.0293, 0.0293).
                CenterPolygon(p);
                return;
            }

            if (IsPipeDesignation(d, p.OuterDiameter, p.Width, p.Depth))
            {
                // The diameter falls back to the larger of depth and width, then to 0.10.
                double od = (p.OuterDiameter > 1e-6) ? p.OuterDiameter : Math.Max(p.Depth, p.Width);
                if (od < 1e-6) od = 0.10;
                // Twenty-four segments put a vertex every 15 degrees around the origin, so no
                // recentering is needed.
                int segs = 24;
                for (int i = 0; i < segs; i++)
                {
                    double a = (2.0 * Math.PI) * i / segs;
                    p.OuterPolygon.Add(new SectionPoint2D(0.5 * od * Math.Cos(a), 0.5 * od * Math.Sin(a)));
                }
                return;
            }

            // Any code starting with R lands here, for example "RHS" or "RECT". Only the outer
            // rectangle is produced.
            if (d == "B" || d == "R" || d == "BOX" || d.StartsWith("R", StringComparison.Ordinal))
            {
                Rect(p, (p.Width > 1e-6) ? p.Width : 0.10, (p.Depth > 1e-6) ? p.Depth : 0.10);
                return;
            }

            // Any code starting with T is a tee: the flange is on top at +d/2 and the web runs
            // down to -d/2, symmetric about the vertical axis. A missing flange thickness falls
            // back to DefaultJointTolerance rather than to a fixed number.
            if (d == "T" || d.StartsWith("T", StringComparison.Ordinal))
            {
                double bf = (p.Width > 1e-6) ? p.Width : 0.15;
                double d2 = (p.Depth > 1e-6) ? p.Depth : 0.15;
                double tfv = (p.Tf > 1e-6) ? p.Tf : DefaultJointTolerance;
                double tww = (p.Tw > 1e-6) ? p.Tw : 0.008;
                double hw = tww * 0.5;
                p.OuterPolygon.Add(new SectionPoint2D(-bf * 0.5, d2 * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(bf * 0.5, d2 * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(bf * 0.5, d2 * 0.5 - tfv));
                p.OuterPolygon.Add(new SectionPoint2D(hw, d2 * 0.5 - tfv));
                p.OuterPolygon.Add(new SectionPoint2D(hw, -d2 * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(-hw, -d2 * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(-hw, d2 * 0.5 - tfv));
                p.OuterPolygon.Add(new SectionPoint2D(-bf * 0.5, d2 * 0.5 - tfv));
                return;
            }

            // Channels open toward +x: the web covers x 0..tw and the flanges reach bx. "CR" is
            // excluded here, although the pipe test has already taken it. "2C" gets the same
            // single-channel outline as "C".
            if (d == "C" || d == "U" || d == "2C" || (d.StartsWith("C", StringComparison.Ordinal) && !d.StartsWith("CR")))
            {
                double bx = (p.Width > 1e-6) ? p.Width : 0.10;
                double dy = (p.Depth > 1e-6) ? p.Depth : 0.20;
                double tf = (p.Tf > 1e-6) ? p.Tf : DefaultJointTolerance;
                double tw = (p.Tw > 1e-6) ? p.Tw : 0.008;
                p.OuterPolygon.Add(new SectionPoint2D(0.0, -dy * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(bx, -dy * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(bx, -dy * 0.5 + tf));
                p.OuterPolygon.Add(new SectionPoint2D(tw, -dy * 0.5 + tf));
                p.OuterPolygon.Add(new SectionPoint2D(tw, dy * 0.5 - tf));
                p.OuterPolygon.Add(new SectionPoint2D(bx, dy * 0.5 - tf));
                p.OuterPolygon.Add(new SectionPoint2D(bx, dy * 0.5));
                p.OuterPolygon.Add(new SectionPoint2D(0.0, dy * 0.5));
                // Recentering is needed because the built outline spans x 0..bx.
                CenterPolygon(p);
                return;
            }

            // Default: I section
            double bImport = (p.Width > 1e-6) ? p.Width : 0.15;
            double hImport = (p.Depth > 1e-6) ? p.Depth : 0.30;
            // Anything unmatched becomes a doubly symmetric I, and missing thicknesses scale with
            // size. Depth 0.30 gives tf = max(0.008, 0.018) = 0.018, and width 0.15 gives tw =
            // max(0.006, 0.009) = 0.009.
            double tfImport = (p.Tf > 1e-6) ? p.Tf : Math.Max(0.008, hImport * 0.06);
            double twImport = (p.Tw > 1e-6) ? p.Tw : Math.Max(0.006, bImport * 0.06);
            double hwTwo = twImport * 0.5;
            p.OuterPolygon.Add(new SectionPoint2D(-bImport * 0.5, -hImport * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(bImport * 0.5, -hImport * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(bImport * 0.5, -hImport * 0.5 + tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(hwTwo, -hImport * 0.5 + tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(hwTwo, hImport * 0.5 - tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(bImport * 0.5, hImport * 0.5 - tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(bImport * 0.5, hImport * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(-bImport * 0.5, hImport * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(-bImport * 0.5, hImport * 0.5 - tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(-hwTwo, hImport * 0.5 - tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(-hwTwo, -hImport * 0.5 + tfImport));
            p.OuterPolygon.Add(new SectionPoint2D(-bImport * 0.5, -hImport * 0.5 + tfImport));
        }

        /// <summary>
        /// Trims and upper-cases the designation. An empty or "GENERAL" designation is replaced by
        /// the trimmed, upper-cased type name, so (" ", "Pipe") yields "PIPE".
        /// </summary>
        private static string NormalizeDesignation(string designation, string typeName)
        {
            string d = (designation ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(d) || d == "GENERAL") d = (typeName ?? "").Trim().ToUpperInvariant();
            return d;
        }

        /// <summary>
        /// Normalizes its own input, so callers may pass raw text. It accepts the exact codes on
        /// the next line, an L followed by a digit, an X or either of the two listed non-ASCII
        /// characters, and names containing the listed words. For example, "L50X5" matches but
        /// "LIP" does not.
        /// </summary>
        public static bool IsAngleDesignation(string d)
        {
            if (string.IsNullOrEmpty(d)) return false;
            d = d.Trim().ToUpperInvariant();
            if (d == "L" || d == "2L" || d == "ANGLE" || d == "UA") return true;
            if (d.StartsWith("L1") || d.StartsWith("L2") || d.StartsWith("L3") || d.StartsWith("L4")) return true;
            if (d.Length >= 2 && d[0] == 'L' && (char.IsDigit(d[1]) || d[1] == 'X' || d[1] == '\u00D7' || d[1] == '\u0425'))
            {
                // Another mark like "L3X" for angles
                return true;
            }
            if (d.Contains("ANGLE") || d.Contains("UGOL")) return true;
            if (d.IndexOf("УГОЛ", StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Angle codes are rejected first, then exact pipe codes or words match. Only when the code
        /// is empty or "GENERAL" does geometry decide: a stored diameter counts as a pipe when it
        /// is within 15% of the larger of width and depth. With width = depth = 0.10, od 0.11 gives
        /// 0.1 &lt; 0.15 (a pipe), while od 0.12 gives 0.2 (not a pipe).
        /// </summary>
        public static bool IsPipeDesignation(string d, double od, double width, double depth)
        {
            if (string.IsNullOrEmpty(d)) d = "";
            d = d.Trim().ToUpperInvariant();
            if (IsAngleDesignation(d)) return false; // explicit angle/section code wins over stored outer-diameter defaults
            if (d == "P" || d == "CR" || d == "PIPE" || d == "CHS" || d == "O") return true;
            if (d.Contains("PIPE") || d.Contains("ROUND") || d.Contains("CIRC")) return true;
            if (od > 1e-6 && (d.Length == 0 || d == "GENERAL"))
            {
                double mx = Math.Max(width, depth);
                // Guards the division below. When width and depth are both under
                // GraphicDegenerateEps, a stored diameter alone is enough.
                if (mx < GraphicDegenerateEps) return true;
                return Math.Abs(od - mx) / mx < 0.15;
            }
            return false;
        }

        /// <summary>
        /// Adds an axis-aligned w-by-h rectangle centered on the origin, counter-clockwise from the
        /// bottom-left corner.
        /// </summary>
        private static void Rect(SectionProfileInfo p, double w, double h)
        {
            p.OuterPolygon.Add(new SectionPoint2D(-w * 0.5, -h * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(w * 0.5, -h * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(w * 0.5, h * 0.5));
            p.OuterPolygon.Add(new SectionPoint2D(-w * 0.5, h * 0.5));
        }

        /// <summary>
        /// Shifts every vertex in place by the mean of all vertex coordinates. This is the vertex
        /// average, not the area centroid. An empty outline is left as it is.
        /// </summary>
        private static void CenterPolygon(SectionProfileInfo p)
        {
            if (p.OuterPolygon.Count == 0) return;
            double cy = 0.0, cz = 0.0;
            foreach (SectionPoint2D q in p.OuterPolygon) { cy += q.Y; cz += q.Z; }
            cy /= p.OuterPolygon.Count;
            cz /= p.OuterPolygon.Count;
            foreach (SectionPoint2D q in p.OuterPolygon)
            {
                q.Y -= cy;
                q.Z -= cz;
            }
        }

        // ------------------------------------------------------------
        public int EnsureFrameSection(string name, FrameSectionShape shape, FrameSectionDimensions dims, int materialId)
        {
            InvalidateAnalysisForEdit();
            // Forwards with FrameSectionMirror.None; the five-argument overload does all the
            // validation and creation.
            return EnsureFrameSection(name, shape, dims, materialId, FrameSectionMirror.None);
        }

        /// <summary>
        /// If a section with this name exists, its index is returned without comparing shape,
        /// dimensions or material. Otherwise the material is checked, properties are computed, and
        /// the section is created. The name, dims and mirror are checked before Invoke. The
        /// material is checked only when a new section is needed, so an existing name is returned
        /// even with an unknown materialId.
        /// </summary>
        public int EnsureFrameSection(string name, FrameSectionShape shape, FrameSectionDimensions dims,
            int materialId, FrameSectionMirror mirror)
        {
            InvalidateAnalysisForEdit();
            string label = RequireName(name, nameof(name));
            if (dims == null)
                throw SecErr(SectionEditErrorCode.InvalidDimension, "dims",
                    "Section dimensions are missing.",
                    "أبعاد المقطع غير موجودة.",
                    "Не заданы размеры сечения.");
            // Only None and ReflectAbout2 pass. An undefined int cast to the enum is caught here.
            if (mirror != FrameSectionMirror.None && mirror != FrameSectionMirror.ReflectAbout2)
                throw SecErr(SectionEditErrorCode.UnsupportedShape, "mirror",
                    "Unknown FrameSectionMirror value " + ((int)mirror) + ".",
                    "قيمة FrameSectionMirror " + ((int)mirror) + " غير معروفة.",
                    "Неизвестное значение FrameSectionMirror " + ((int)mirror) + ".");
            // ReflectAbout2 is rejected for every other shape, so ApplyUnequalAngleReflectAbout2
            // below only ever receives unequal-angle input.
            if (mirror == FrameSectionMirror.ReflectAbout2 && shape != FrameSectionShape.UnequalAngle)
                throw SecErr(SectionEditErrorCode.UnsupportedShape, "mirror",
                    "Geometric mirror (ReflectAbout2) is only supported for UnequalAngle.",
                    "الانعكاس الهندسي (ReflectAbout2) مدعوم فقط لـ UnequalAngle.",
                    "Геометрическое отражение (ReflectAbout2) поддерживается только для UnequalAngle.");

            int index = Invoke(() =>
            {
                // Looking up the name first makes repeated calls with the same name return the
                // same index.
                int existing = FindSectionByName(label);
                if (existing > 0) return existing;
                RequireMaterial(materialId);
                SectionShapeInput input = BuildShapeInput(shape, dims);
                // Compute the section properties BEFORE touching any live model id, so
                // a bad dimension set cannot shift Section.Number or consume an index
                // (and the invariant-culture scope guards the decimal parse).
                SectionCalcResult calc;
                using (InvariantScope()) // culture-deterministic designation + property parse
                    calc = Modify_Show_PropertyForm.CalculateForApi(input.Designation, input.D, input.B,
                        input.BF, input.TF, input.BFB, input.TFB, input.TW, input.TWB);
                // A null or invalid result throws before CreateParametricSection runs, so no
                // section slot is used.
                if (calc == null || !calc.IsValid)
                    throw SecErr(SectionEditErrorCode.CalculationFailed, "dims",
                        "The section properties of '" + label + "' could not be calculated from these dimensions.",
                        "تعذّر حساب خصائص المقطع '" + label + "' من هذه الأبعاد.",
                        "Не удалось вычислить характеристики сечения '" + label + "' по этим размерам.");

                int sectionIndex = CreateParametricSection(label, input, calc, materialId);
                // The mirror comes after creation because it rewrites the outline and centroid of
                // the section that was just created.
                if (mirror == FrameSectionMirror.ReflectAbout2)
                    ApplyUnequalAngleReflectAbout2(sectionIndex, input);
                return sectionIndex;
            });
            // Runs outside Invoke once the model change is complete. It also runs when an existing
            // index was returned.
            RefreshView();
            return index;
        }

        public int ImportSectionFromLibrary(string libraryName, string sectionName)
        {
            InvalidateAnalysisForEdit();
            // Passing 0 makes ImportSectionCore skip both the material check and the material
            // assignment.
            return ImportSectionCore(libraryName, sectionName, 0);
        }

        /// <summary>
        /// Overload that imports a library section and assigns it the material
        /// <paramref name="materialId"/> in the same step.
        /// </summary>
        public int ImportSectionFromLibrary(string libraryName, string sectionName, int materialId)
        {
            InvalidateAnalysisForEdit();
            // Non-positive ids are rejected here; a positive id is checked against the store
            // inside ImportSectionCore.
            if (materialId < 1) throw MaterialNotFound(materialId);
            return ImportSectionCore(libraryName, sectionName, materialId);
        }

        /// <summary>
        /// Library names are the XML file names in the top level of the library folder, without
        /// extension, sorted case-insensitively. A missing folder yields an empty list instead of
        /// an error. ResolveLibraryFile matches against the same names.
        /// </summary>
        public IReadOnlyList<string> GetSectionLibraries()
        {
            return Invoke(() =>
            {
                List<string> names = new List<string>();
                string folder = SectionsFrm.LibraryFolderForApi;
                if (!Directory.Exists(folder)) return names;
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    names.Add(Path.GetFileNameWithoutExtension(file));
                }
                names.Sort(StringComparer.OrdinalIgnoreCase);
                return names;
            });
        }

        // ----------------------------------------------------------------
        //                          المواد (الحديد / الخرسانة / غير ذلك)
        // ----------------------------------------------------------------
        public IReadOnlyList<MaterialInfo> GetMaterials()
        {
            // Walks indices 1..Material.Number and skips empty slots, so Index is the store index
            // and can have gaps. IsSteel is true only for MaterialKind.Steel.
            return Invoke(() =>
            {
                List<MaterialInfo> list = new List<MaterialInfo>();
                int total = Material.Number;
                for (int i = 1; i <= total; i++)
                {
                    if (!MaterialStoreAccess.TryGetMaterial(i, out StructuralMaterial m) || m == null) continue;
                    list.Add(new MaterialInfo
                    {
                        Index = i,
                        Name = m.Name ?? string.Empty,
                        IsSteel = (m.Kind == MaterialKind.Steel),
                        E = m.YoungModulus,
                        Nu = m.PoissonRatio,
                        G = m.ShearModulus,
                        Density = m.MassPerVolume,
                        UnitWeight = m.WeightPerVolume,
                        Fy = m.YieldStress,
                        Fu = m.UltimateStress,
                        Fc = m.CompressiveStrength
                    });
                }
                return (IReadOnlyList<MaterialInfo>)list;
            });
        }

        /// <summary>
        /// Validates every input before Invoke. It then returns an existing material of that name
        /// unchanged, or appends a new steel material. Display and stress-strain settings come from
        /// the first steel material found, and G, unit weight and effective stresses are derived
        /// from the arguments.
        /// </summary>
        public int EnsureMaterial(string name, double e, double nu, double density, double fy, double fu)
        {
            InvalidateAnalysisForEdit();
            string matName = RequireName(name, nameof(name));
            if (!IsFinite(e) || e <= 0.0)
                throw SecErr(SectionEditErrorCode.InvalidMaterialProperty, nameof(e),
                    "The modulus of elasticity E must be greater than 0.",
                    "يجب أن يكون معامل المرونة E أكبر من 0.",
                    "Модуль упругости E должен быть больше 0.");
            // Poisson's ratio must lie in [0, 0.5) so that G = E/(2(1+nu)) stays
            // positive. Checked BEFORE Invoke(), alongside the other guards.
            if (!IsFinite(nu) || nu < 0.0 || nu >= 0.5)
                throw SecErr(SectionEditErrorCode.InvalidMaterialProperty, nameof(nu),
                    "Poisson's ratio must be between 0 and 0.5.",
                    "يجب أن يكون معامل بواسون بين 0 و 0.5.",
                    "Коэффициент Пуассона должен быть от 0 до 0,5.");
            if (!IsFinite(density) || density < 0.0)
                throw SecErr(SectionEditErrorCode.InvalidMaterialProperty, nameof(density),
                    "The density must not be negative.",
                    "يجب ألا تكون الكثافة سالبة.",
                    "Плотность не может быть отрицательной.");
            // A zero Fy or Fu skips the order check. Fy 250 with Fu 400 passes, Fy 250 with Fu 200
            // throws, and Fy 0 with any non-negative Fu passes.
            if (!IsFinite(fy) || fy < 0.0 || !IsFinite(fu) || fu < 0.0 || (fy > 0.0 && fu > 0.0 && fu < fy))
                throw SecErr(SectionEditErrorCode.InvalidMaterialProperty, nameof(fu),
                    "Fy and Fu must not be negative, and Fu must not be smaller than Fy.",
                    "يجب ألا تكون Fy و Fu سالبة، وألا تكون Fu أصغر من Fy.",
                    "Fy и Fu не могут быть отрицательными, и Fu не может быть меньше Fy.");

            return Invoke(() =>
            {
                // An existing name wins even when its stored properties differ from the arguments,
                // which are then ignored.
                int existing = FindMaterialByName(matName);
                if (existing > 0) return existing;

                // Template from an existing steel material so a newly created one looks like real steel.
                StructuralMaterial template = null;
                int total = Material.Number;
                // Stops at the first steel material in index order; materials of any other kind
                // are never used as the template.
                for (int i = 1; i <= total && template == null; i++)
                {
                    if (MaterialStoreAccess.TryGetMaterial(i, out StructuralMaterial x)
                        && x != null && x.Kind == MaterialKind.Steel) template = x;
                }

                // The new slot is always one past Material.Number, even if lower slots are empty.
                int index = total + 1;
                StructuralMaterial m = MaterialStoreAccess.EnsureMaterial(index);
                if (template != null)
                {
                    m.ColorR = template.ColorR;
                    m.ColorG = template.ColorG;
                    m.ColorB = template.ColorB;
                    m.Transparency = template.Transparency;
                    m.Texture = template.Texture;
                    m.SymmetryType = template.SymmetryType;
                    m.ThermalExpansion = template.ThermalExpansion;
                    m.StressStrainOption = template.StressStrainOption;
                    m.StrainAtHardening = template.StrainAtHardening;
                    m.StrainAtMaximumStress = template.StrainAtMaximumStress;
                    m.StrainAtRapture = template.StrainAtRapture;
                    m.FinalSlope = template.FinalSlope;
                }
                else
                {
                    // No steel template exists yet (a project with no materials):
                    // use the usual steel thermal expansion coefficient instead
                    // of leaving the new material with 0 expansion.
                    m.ThermalExpansion = 1.17e-5;
                }

                // Unit weight per volume derived from density (gravity assumed 9.81 if no template).
                double gravity = 9.81;
                // Gravity is taken from the template's own weight-to-mass ratio so that the two
                // stay in the same units. For example, 76.97 / 7.849 gives about 9.806.
                if (template != null && template.MassPerVolume > 0.0 && template.WeightPerVolume > 0.0)
                    gravity = template.WeightPerVolume / template.MassPerVolume;

                m.Name = matName;
                m.Kind = MaterialKind.Steel;
                m.YoungModulus = e;
                m.PoissonRatio = nu;
                // With E = 200000 and nu = 0.3, G = 200000 / 2.6, about 76923. The earlier nu
                // check keeps the divisor positive.
                m.ShearModulus = e / (2.0 * (1.0 + nu));
                m.MassPerVolume = density;
                m.WeightPerVolume = density * gravity;
                m.YieldStress = fy;
                m.UltimateStress = fu;
                // Effective stresses keep the template's effective / nominal ratio (1.1 without a template).
                m.EffectiveYieldStress = (template != null && template.YieldStress > 0.0 && template.EffectiveYieldStress > 0.0)
                    ? fy * template.EffectiveYieldStress / template.YieldStress
                    : 1.1 * fy;
                // Keeps the template's ratio. A template with Fy 250 and effective Fy 275 gives a
                // new fy of 355 an effective value of 355 × 275 / 250 = 390.5.
                m.EffectiveUltimateStress = (template != null && template.UltimateStress > 0.0 && template.EffectiveUltimateStress > 0.0)
                    ? fu * template.EffectiveUltimateStress / template.UltimateStress
                    : 1.1 * fu;

                // Copies the live values into the draft so both copies agree before the record is
                // tracked for undo.
                m.CopyLiveToDraft();

                // Numberd is set to the current Number after the new record exists and before undo
                // tracking, as ImportSectionCore does for sections.
                Material.Numberd = Material.Number;
                SectionEditUndoTracker.TrackMaterial(index, m);
                MaterialStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return index;
            });
        }

        /// <summary>
        /// Resolves the library file, checks the material, then imports through SectionsFrm. The
        /// out value replaced decides the error: 1 means the name is not in the file, and any other
        /// non-zero value or an index below 1 means an unsupported shape. On success the material
        /// is set on the draft, the draft is copied to live, and the import is tracked for undo.
        /// </summary>
        private int ImportSectionCore(string libraryName, string sectionName, int materialId)
        {
            string lib = RequireName(libraryName, nameof(libraryName));
            string label = RequireName(sectionName, nameof(sectionName));
            int index = Invoke(() =>
            {
                string filePath = ResolveLibraryFile(lib);
                // The duplicate-name shortcut applies only when the library resolves, so an
                // unknown library throws even if a section with that name already exists.
                if (filePath != null)
                {
                    int existing = FindSectionByName(label);
                    if (existing > 0) return existing;
                }
                // The material is checked before the library-not-found error, so a bad materialId
                // is reported first.
                if (materialId > 0) RequireMaterial(materialId);

                if (filePath == null)
                    throw SecErr(SectionEditErrorCode.LibraryNotFound, "libraryName",
                        "Section library '" + lib + "' was not found in " + SectionsFrm.LibraryFolderForApi + ".",
                        "لم يتم العثور على مكتبة المقاطع '" + lib + "'.",
                        "Библиотека сечений '" + lib + "' не найдена.");

                // ImportFromLibrary adds the section to the next Section index slot, so
                // call it BEFORE SectionStoreAccess.EnsureSection.
                Section.Numberd = Section.Number;
                int sectionIndex;
                int replaced;
                using (InvariantScope()) // keep library XML parsing culture-deterministic
                    sectionIndex = SectionsFrm.ImportFromLibraryForApi(filePath, label, out replaced);
                // Value 1 is tested before the general test below so that a missing name gets its
                // own error code.
                if (replaced == 1)
                    throw SecErr(SectionEditErrorCode.SectionNotInLibrary, nameof(sectionName),
                        "Section '" + label + "' does not exist in library '" + lib + "'.",
                        "المقطع '" + label + "' غير موجود في المكتبة '" + lib + "'.",
                        "Сечение '" + label + "' отсутствует в библиотеке '" + lib + "'.");
                if (replaced != 0 || sectionIndex < 1)
                    throw SecErr(SectionEditErrorCode.UnsupportedLibrarySection, nameof(sectionName),
                        "Section '" + label + "' of library '" + lib + "' has a shape that AMS cannot import.",
                        "المقطع '" + label + "' في المكتبة '" + lib + "' له شكل لا يمكن لبرنامج AMS استيراده.",
                        "Сечение '" + label + "' из библиотеки '" + lib + "' имеет форму, которую AMS не может импортировать.");

                StructuralSection record = SectionStoreAccess.EnsureSection(sectionIndex);
                // The material is set on the draft and reaches the live record through
                // CopyDraftToLive, the opposite direction to EnsureMaterial.
                if (materialId > 0) record.Draft.MaterialIndex = materialId;
                record.CopyDraftToLive();
                // Track the imported section under undo so Ctrl+Z reverts the import.
                Section.Numberd = Section.Number;
                SectionEditUndoTracker.TrackSection(sectionIndex, record);
                SectionStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return sectionIndex;
            });
            RefreshView();
            return index;
        }

        // Resolve a library name to its discovered XML file (case-insensitive, .xml
        // suffix optional). Returns null when the library does not exist, so callers
        // keep their "library not found" semantics.
        private static string ResolveLibraryFile(string lib)
        {
            string folder = SectionsFrm.LibraryFolderForApi;
            if (!Directory.Exists(folder)) return null;
            // Strips one ".xml" suffix case-insensitively, so "Steel.XML" and "steel" both match
            // Steel.xml. The first matching file found is returned.
            string bare = lib.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? lib.Substring(0, lib.Length - 4) : lib;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), bare, StringComparison.OrdinalIgnoreCase)) return file;
            }
            return null;
        }

        // Replaces the stored outline of an unequal angle with its mirror about the
        // local 2 axis (X negated, then centered) and flips the stored centroid X.
        private static void ApplyUnequalAngleReflectAbout2(int sectionIndex, SectionShapeInput s)
        {
            // Returns without changes when no section is stored at this index.
            if (!SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection live) || live == null) return;

            double width = s.B;
            double depth = s.D;
            // Thickness takes TF, then TW. The dimensions are the raw input values and are not
            // passed through ToMeters.
            double thickness = s.TF > 0.0 ? s.TF : s.TW;

            List<StructuralSectionPolygonPoint> poly = new List<StructuralSectionPolygonPoint>(6);
            // The same six-vertex L as the profile preview: the corner is at the origin, the
            // horizontal leg runs along +X for width, and the vertical leg runs along +Y for
            // depth.
            poly.Add(new StructuralSectionPolygonPoint { X = 0.0, Y = 0.0 });
            poly.Add(new StructuralSectionPolygonPoint { X = width, Y = 0.0 });
            poly.Add(new StructuralSectionPolygonPoint { X = width, Y = thickness });
            poly.Add(new StructuralSectionPolygonPoint { X = thickness, Y = thickness });
            poly.Add(new StructuralSectionPolygonPoint { X = thickness, Y = depth });
            poly.Add(new StructuralSectionPolygonPoint { X = 0.0, Y = depth });

            // Negating X mirrors the shape and turns the counter-clockwise winding into clockwise.
            for (int i = 0; i < poly.Count; i++)
                poly[i].X = -poly[i].X;

            // Recenters on the vertex mean, like CenterPolygon. Width 0.1, depth 0.15 and
            // thickness 0.01 give a mean X of -0.22/6, about -0.0367, before the shift.
            double cx = 0.0, cy = 0.0;
            for (int i = 0; i < poly.Count; i++)
            {
                cx += poly[i].X;
                cy += poly[i].Y;
            }
            cx /= poly.Count;
            cy /= poly.Count;
            for (int i = 0; i < poly.Count; i++)
            {
                poly[i].X -= cx;
                poly[i].Y -= cy;
            }

            // The outline list is replaced in place, and PointCount is kept equal to its size.
            live.PolygonPoints.Clear();
            for (int i = 0; i < poly.Count; i++)
                live.PolygonPoints.Add(poly[i]);
            live.PointCount = live.PolygonPoints.Count;
            // The stored centroid X is negated rather than recomputed, and the draft copy is kept
            // in step when a draft exists.
            live.CentroidX = -live.CentroidX;
            if (live.Draft != null) live.Draft.CentroidX = live.CentroidX;
            SectionStoreAccess.MarkDirty();
        }
    }
}
