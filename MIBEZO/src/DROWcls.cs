/*
 * Holds the view-side state and helpers that the plan, elevation and 3D renderers share, plus the
 * plan and elevation frame routines. The static level tables (AllLevels, levelValue, levelName)
 * map story indices to plan elevations. The plane coefficients VarA–VarD define the selected
 * elevation plane. The slice predicates use both to decide which joints, frames, shells and walls
 * belong to the current story or elevation cut. Render2d and Renderelev first prepare a bitmap
 * through PlaneAria2d or PlaneAriaelev, then run every Calculate step before the matching Draw
 * steps, and skip costly passes while the view is being panned.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using System;
using System.Drawing;
using System.Linq;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.PlanView;
using System.Windows.Forms;
using Tao.OpenGl;
 

namespace MIBEZO {
    partial class DROWcls
{

    /// <summary>
    /// Count of defined project levels; levelValue and levelName are read at indices 1..AllLevels,
    /// so slot 0 is never consulted by the lookups below.
    /// </summary>
    public static int AllLevels;
    /// <summary>
    /// Level elevations indexed by story number; TryGetSelectedStoryZ indexes it directly with
    /// Myglobals.SelectedStory.
    /// </summary>
    public static double[] levelValue;
    /// <summary>
    /// Level names parallel to levelValue; ResolveStoryPlanElevation matches them exactly against
    /// the model's story names.
    /// </summary>
    public static string[] levelName;
    int Beamtransparency;
    int Shelltransparency;
    Pen penBorder;
    /// <summary>
    /// Coefficients of the elevation plane A·x + B·y + C·z + D = 0, written by
    /// EnsureElevationPlaneCoefficients and read by ElevationPlaneDistance.
    /// </summary>
    public static double VarA;
    public static double VarB;
    public static double VarC;
    public static double VarD;

    /// <summary>±m along the elevation plane normal.</summary>
    public const double ElevationDiagramSliceHalfDepth = 0.01;

    /// <summary>±m vertical tolerance for joints on the selected story level.</summary>
    public const double StoryDiagramSliceHalfDepth = 0.01;

    /// <summary>When true, the 3D redraw skips the orbit pivot refresh (reduces lag on large models).</summary>
    public static bool DeferOrbitPivotUpdate;

    /// <summary>Distributed load arrow spacing along span (m).</summary>
    const double DistributedLoadArrowSpacingM = 0.4;
    const double DistLoadArrowHeadLen = 0.35;   // half-arrow head length (world)

    /// <summary>
    /// Half of the 2D arrowhead's width across the load direction, in world units.
    /// </summary>
    const double DistLoadArrowHeadHalfW = 0.1;

    // 3D arrowhead dims — slightly larger than the 2D ones so the model
    // arrowhead reads consistently with the plan view at the same world scale.
    const double DistLoadArrowHead3dAlong = 0.28;   // along-axis length of fill cone
    /// <summary>
    /// Half-width of the 3D arrowhead fill cone across its axis.
    /// </summary>
    const double DistLoadArrowHead3dSide = 0.12;

    static int[] _pfUnselH;
    static int[] _pfUnselV;
    static int[] _pfSelH;
    static int[] _pfSelV;
    static int[] _pfHoriz;
    static int[] _pfColDiag;
    static int[] _pfUnselCross;
    static int[] _pfSelCross;
    static int _nPfUnselH;
    static int _nPfUnselV;
    static int _nPfSelH;
    static int _nPfSelV;
    static int _nPfHoriz;
    static int _nPfColDiag;
    static int _nPfUnselCross;
    static int _nPfSelCross;
    int PointNumber2d;
    int AllLine;
    internal const int FootingModelingFoundation = 5;

    /// <summary>Story-level Z for plan/elevation: the defined level matching the story's name or Z, else the nearest defined level within tolerance, else the model's Z.</summary>
    public static double ResolveStoryPlanElevation(int storyIndex) {
        // Valid story indices run from 0 up to and including the story count; anything outside
        // yields 0 rather than the model Z.
        if (storyIndex < 0 || storyIndex > StructuralModelAnalysisBridge.GetStoryNumbers())
        {
            return 0d;
        }

        double modelZ = StructuralModelAnalysisBridge.GetStoryLevel(storyIndex);
        // With no level table the model's own story Z is used unchanged.
        if (levelValue == null || AllLevels < 1) return modelZ;

        string name = StructuralModelAnalysisBridge.GetStoryName(storyIndex);
        if (!string.IsNullOrEmpty(name) && levelName != null)
        {
            // First pass: an exact name match wins even if its elevation differs from the model Z.
            // Each bound guards against AllLevels exceeding either array.
            for (int L = 1; L <= AllLevels && L < levelName.Length && L < levelValue.Length; L++)
            {
                if (levelName[L] == name) return levelValue[L];
            }
        }

        // Second pass: a level within 1 mm of the model Z is returned as-is. The first such level
        // in index order wins.
        for (int L = 1; L <= AllLevels && L < levelValue.Length; L++)
        {
            if (Math.Abs(levelValue[L] - modelZ) <= 0.001) return levelValue[L];
        }

        // Third pass finds the nearest level. Strict < keeps the lowest index on ties, and bestL
        // stays 0 if no level is scanned. Example: levels 3.0 and 6.0, model Z 6.03 with no name
        // match, so the 1 mm pass fails, 6.0 is nearest at 0.03 ≤ 0.05 and is returned. A model Z
        // of 6.2 falls through and returns 6.2.
        int bestL = 0;
        double bestDist = double.MaxValue;
        for (int L = 1; L <= AllLevels && L < levelValue.Length; L++)
        {
            double d = Math.Abs(levelValue[L] - modelZ);
            if (d < bestDist)
            {
                bestDist = d;
                bestL = L;
            }
        }

        const double tolM = 0.05;
        if (bestL > 0 && bestDist <= tolM)
        {
            return levelValue[bestL];
        }

        // Unmatched: return the model's own Z.
        return modelZ;
    }

    /// <summary>AMS project levels: snap z to nearest defined level within tolerance; otherwise unchanged.</summary>
    public static double SnapZToNearestPlanElevation(double z , double tolerance = 0.05) {
        // Same nearest-level search as ResolveStoryPlanElevation's last pass, but with a
        // caller-chosen tolerance. Example: z = 2.96 with a level at 3.0 snaps to 3.0 at the
        // default 0.05, while z = 2.90 is returned unchanged.
        if (levelValue == null || AllLevels < 1) return z;
        int bestL = 0;
        double bestDist = double.MaxValue;
        for (int L = 1; L <= AllLevels && L < levelValue.Length; L++) {
            double d = Math.Abs(levelValue[L] - z);
            if (d < bestDist) {
                bestDist = d;
                bestL = L;
            }
        }
        if (bestL > 0 && bestDist <= tolerance)
            return levelValue[bestL];
        return z;
    }

    /// <summary>
    /// Returns the fill alpha for a face. When DrowRealShape is set, the caller's value is always
    /// used. Otherwise the per-category transparency setting equal to 1 selects the caller's value,
    /// and any other setting gives fully opaque 255. Unlisted face types fall into default with v =
    /// 1 and so stay transparent.
    /// </summary>
    static int FaceFillAlpha(int faceShellType, int transparentValue) {
        if (Myglobals.DrowRealShape != 0)
            return transparentValue;

        int v;
        switch (faceShellType)
        {
            case 0:
                v = Myglobals.TransparencyFrameObjects;
                break;
            case 1:
            case 2:
            case 4:
                v = Myglobals.TransparencyShellObjects;
                break;
            case 7:
                v = Myglobals.TransparencyStairObjects;
                break;
            case 8:
                v = Myglobals.TransparencyRoofObjects;
                break;
            case 10:
            case 20:
                v = Myglobals.TransparencyArchWallObjects;
                break;
            default:
                v = 1;
                break;
        }

        return v == 1 ? transparentValue : 255;
    }

    /// <summary>
    /// Maps a face type to its category's extrusion switch; types 1, 2 and 4 share the shell flag,
    /// and any unlisted type also follows the shell flag.
    /// </summary>
    static bool FaceTypeUsesExtrudedSolid(int faceShellType) {
        switch (faceShellType)
        {
            case 0:
                return Myglobals.ExtrudedFrame == 1;
            case 1:
            case 2:
            case 4:
                return Myglobals.ExtrudedShell == 1;
            case 7:
                return Myglobals.ExtrudedStair == 1;
            case 8:
                return Myglobals.ExtrudedRoof == 1;
            case 10:
            case 20:
                return Myglobals.ExtrudedArchWall == 1;
            default:
                return Myglobals.ExtrudedShell == 1;
        }
    }

    /// <summary>
    /// Called by Renderelev before the joint and surface projections, so that the plane
    /// coefficients are current for the slice tests they use.
    /// </summary>
    void GetElevationVariants() {
        EnsureElevationPlaneCoefficients();
    }

    /// <summary>Plane through the selected elevation line and a third point of that elevation.</summary>
    public static void EnsureElevationPlaneCoefficients() {
        // Leaves VarA–VarD as they were when no elevation is selected or the per-elevation point
        // arrays are missing, so the slice tests keep using the previous plane.
        if (Myglobals.Selectedelev < 1) return;
        if (Myglobals.elevPointNumbers == null || Myglobals.Selectedelev >= Myglobals.elevPointNumbers.Length)
        {
            return;
        }

        if (Myglobals.elevPointX == null || Myglobals.elevPointY == null || Myglobals.elevPointZ == null) return;

        // Points 1 and 2 of the selected elevation are the two ends of its defining line.
        double x1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
        double y1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
        double z1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
        double x2 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
        double y2 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
        double z2 = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];

        double x3 = 0;
        double y3 = 0;
        double z3 = 0;
        // Scans points 3 onward for a third point whose plan position differs from point 1. It
        // stops at the first one with all coordinates nonzero that lies at least 1 m (in plan)
        // from point 2. If none passes that test, the last differing point is kept; if no point
        // differs at all, the origin is used.
        for (int i = 3; i <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; i++)
        {
            if (Myglobals.elevPointX[Myglobals.Selectedelev, i] != x1 || Myglobals.elevPointY[Myglobals.Selectedelev, i] != y1)
            {
                x3 = Myglobals.elevPointX[Myglobals.Selectedelev, i];
                y3 = Myglobals.elevPointY[Myglobals.Selectedelev, i];
                z3 = Myglobals.elevPointZ[Myglobals.Selectedelev, i];
                // The non-short-circuit & evaluates every operand, which is harmless here because
                // none has side effects.
                if (x3 != 0 & y3 != 0 & z3 != 0 & Math.Sqrt(Math.Pow((x3 - x2), 2) + Math.Pow((y3 - y2), 2)) >= 1)
                {
                    break;
                }
            }
        }

        // The normal is the cross product of (P2 − P1) and (P3 − P1), and D makes P1 satisfy the
        // equation. Example: P1 = (1,1,0), P2 = (5,1,0), P3 = (2,1,3) gives a1 = 4, b1 = 1, f1 =
        // 3, so A = 0, B = −12, C = 0 and D = 12, which is the plane y = 1.
        double a1 = x2 - x1;
        double b1 = x3 - x1;
        double c1 = y2 - y1;
        double d1 = y3 - y1;
        double e1 = z2 - z1;
        double f1 = z3 - z1;
        VarA = c1 * f1 - e1 * d1;
        VarB = e1 * b1 - a1 * f1;
        VarC = a1 * d1 - c1 * b1;
        VarD = -VarA * x1 - VarB * y1 - VarC * z1;
    }

    /// <summary>
    /// The normal is not normalised, so the result is the signed distance multiplied by the length
    /// of (A, B, C). In the y = 1 example above, a point at y = 1.001 returns −0.012.
    /// </summary>
    public static double ElevationPlaneDistance(double x, double y, double z) {
        return VarA * x + VarB * y + VarC * z + VarD;
    }

    public static bool PointInElevationDiagramSlice(double x, double y, double z, double halfDepth = ElevationDiagramSliceHalfDepth) {
        // With no elevation selected, every point counts as inside, so callers draw everything.
        if (Myglobals.Selectedelev < 1) return true;
        // Recomputes the plane on each call, so every test follows the current elevation
        // selection.
        EnsureElevationPlaneCoefficients();
        return Math.Abs(ElevationPlaneDistance(x, y, z)) <= halfDepth;
    }

    public static bool SegmentOnElevationDiagramPlane(double x1, double y1, double z1, double x2, double y2, double z2, double halfDepth = ElevationDiagramSliceHalfDepth) {
        // Both ends must be inside the slice; a segment that only pierces the plane does not
        // count.
        return PointInElevationDiagramSlice(x1, y1, z1, halfDepth) && PointInElevationDiagramSlice(x2, y2, z2, halfDepth);
    }

    /// <summary>
    /// Despite the method name, a frame passes only when both of its end joints lie within the
    /// slice.
    /// </summary>
    public static bool FrameCrossesElevationDiagramSlice(int frameIndex, double halfDepth = ElevationDiagramSliceHalfDepth) {
        if (Myglobals.Selectedelev < 1) return true;
        EnsureElevationPlaneCoefficients();
        int n1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
        int n2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
        return PointInElevationDiagramSlice(StructuralModelAnalysisBridge.GetX(n1), StructuralModelAnalysisBridge.GetY(n1), StructuralModelAnalysisBridge.GetZ(n1), halfDepth) &&
               PointInElevationDiagramSlice(StructuralModelAnalysisBridge.GetX(n2), StructuralModelAnalysisBridge.GetY(n2), StructuralModelAnalysisBridge.GetZ(n2), halfDepth);
    }

    public static bool TryGetSelectedStoryZ(out double storyZ) {
        storyZ = 0;
        // Story 0, a missing table or an index past the end reports no selected story, and the
        // story predicates then accept everything.
        if (levelValue == null || Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length)
        {
            return false;
        }

        storyZ = levelValue[Myglobals.SelectedStory];
        return true;
    }

    public static bool PointInStoryDiagramSlice(double x, double y, double z, double halfDepth = StoryDiagramSliceHalfDepth) {
        double storyZ;
        // No valid story means no filtering, so the point is accepted.
        if (!TryGetSelectedStoryZ(out storyZ)) return true;
        return Math.Abs(z - storyZ) <= halfDepth;
    }

    public static bool SegmentOnStoryDiagramPlane(double x1, double y1, double z1, double x2, double y2, double z2, double halfDepth = StoryDiagramSliceHalfDepth) {
        return PointInStoryDiagramSlice(x1, y1, z1, halfDepth) && PointInStoryDiagramSlice(x2, y2, z2, halfDepth);
    }

    public static bool FrameOnStoryDiagramSlice(int frameIndex, double halfDepth = StoryDiagramSliceHalfDepth) {
        double storyZ;
        if (!TryGetSelectedStoryZ(out storyZ)) return true;

        int n1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
        int n2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
        double z1 = StructuralModelAnalysisBridge.GetZ(n1);
        double z2 = StructuralModelAnalysisBridge.GetZ(n2);
        int frameType = StructuralModelAnalysisBridge.GetFrameType(frameIndex);

        // Frame type 2 is matched by its upper end at the story level. On story 1 its lower end
        // may also match, which lets members starting at the base level appear there. Example: a
        // frame from z = 0 to z = 3 passes on a story at 3, and passes on story 1 when that story
        // is at 0.
        if (frameType == 2)
        {
            bool zoneA = Math.Abs(Math.Max(z1, z2) - storyZ) <= halfDepth;
            bool zoneB = Myglobals.SelectedStory == 1 && Math.Abs(Math.Min(z1, z2) - storyZ) <= halfDepth;
            return zoneA || zoneB;
        }

        // Every other frame type must have both ends on the story level, so only members lying in
        // the plan plane pass.
        return Math.Abs(z1 - storyZ) <= halfDepth && Math.Abs(z2 - storyZ) <= halfDepth;
    }

    /// <summary>How a vertical element is drawn on a horizontal (plan) story slice.</summary>
    public enum PlanColumnCut {
        /// <summary>No feature of the element lies in the selected story plane.</summary>
        None = 0,

        /// <summary>The story plane passes through the element's interior (vertical extent spans the story z).</summary>
        CrossesStory = 1,

        /// <summary>The story plane matches an end of the element.</summary>
        EndsAtStory = 2
    }

    /// <summary>
    /// Classifies how a vertical element (column / pier / brace) interacts with a horizontal story slice at <paramref name="storyZ"/> (m).
    /// <para>
    /// The lower and upper ends come from the given Z values, whatever their order. Uses story Z alignment with <paramref name="tolerance"/>.
    /// </para>
    /// </summary>
    public static PlanColumnCut ColumnPlanCut(double z1, double z2, double storyZ, double tolerance = 0.001) {
        // Only the upper end counts as ending at the story; a story at the lower end returns None.
        // Example: z from 0 to 3 gives EndsAtStory at storyZ 3, CrossesStory at 1.5, and None at
        // 0.
        double lo = z1 < z2 ? z1 : z2;
        double hi = z1 > z2 ? z1 : z2;
        if (Math.Abs(hi - storyZ) <= tolerance) return PlanColumnCut.EndsAtStory;
        // The story must sit strictly more than the tolerance inside both ends to count as a
        // crossing.
        if (storyZ > lo + tolerance && storyZ < hi - tolerance) return PlanColumnCut.CrossesStory;
        return PlanColumnCut.None;
    }

    /// <summary>True when the joint has any restrained degree of freedom or carries a spring — i.e. it's a real support node.</summary>
    public static bool JointHasRestraintOrSpring(int joint) {
        // Joint numbers below 1 are treated as having no support.
        if (joint <= 0) return false;
        if (StructuralModelAnalysisBridge.GetSpringIndex(joint) != 0) return true;
        return StructuralModelAnalysisBridge.GetFixX(joint) != 0
            || StructuralModelAnalysisBridge.GetFixY(joint) != 0
            || StructuralModelAnalysisBridge.GetFixZ(joint) != 0
            || StructuralModelAnalysisBridge.GetFixRx(joint) != 0
            || StructuralModelAnalysisBridge.GetFixRy(joint) != 0
            || StructuralModelAnalysisBridge.GetFixRz(joint) != 0;
    }

    /// <summary>Classifies the column from its two model joints. When the value-based test finds no cut, the column still
    /// counts as <see cref="PlanColumnCut.EndsAtStory"/> if its lower joint lies at the story elevation and is a support.</summary>
    public static PlanColumnCut ColumnPlanCut(int frameIndex, double storyZ, double tolerance = 0.001) {
        // Reads the frame's two joint elevations and defers to the value-based overload first.
        int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
        int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
        double z1 = StructuralModelAnalysisBridge.GetZ(joint1);
        double z2 = StructuralModelAnalysisBridge.GetZ(joint2);
        PlanColumnCut general = ColumnPlanCut(z1, z2, storyZ, tolerance);
        if (general != PlanColumnCut.None) return general;

        // Boundary fallback: the lower joint sits at the story elevation and is a true support
        // (restrained or attached to a spring), so the column really terminates here.
        int topJoint = z1 <= z2 ? joint1 : joint2;
        double topZ = z1 <= z2 ? z1 : z2;
        // An unrestrained lower end at the story level still yields None, so free-hanging members
        // are not drawn as ending there.
        if (Math.Abs(topZ - storyZ) <= tolerance && JointHasRestraintOrSpring(topJoint))
            return PlanColumnCut.EndsAtStory;

        return PlanColumnCut.None;
    }

    /// <summary>
    /// Visible on plan whenever the cut is CrossesStory or EndsAtStory.
    /// </summary>
    public static bool ColumnVisibleOnPlan(double z1, double z2, double storyZ, double tolerance = 0.001) {
        return ColumnPlanCut(z1, z2, storyZ, tolerance) != PlanColumnCut.None;
    }

    /// <summary>
    /// Same visibility rule, but includes the support fallback of the frame-based ColumnPlanCut.
    /// </summary>
    public static bool ColumnVisibleOnPlan(int frameIndex, double storyZ, double tolerance = 0.001) {
        return ColumnPlanCut(frameIndex, storyZ, tolerance) != PlanColumnCut.None;
    }

    public static bool ShellOnStoryDiagramSlice(int shellIndex, double halfDepth = StoryDiagramSliceHalfDepth) {
        double storyZ;
        // With no valid story selected, every shell is accepted.
        if (!TryGetSelectedStoryZ(out storyZ)) return true;

        int count = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
        // Shells with fewer than three points are rejected before the joint loop runs.
        if (count < 3) return false;

        // Shell points are numbered from 1. The shell passes only if every one of its joints lies
        // within the story slice.
        for (int p = 1; p <= count; p++)
        {
            int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, p);
            if (!PointInStoryDiagramSlice(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j), halfDepth))
            {
                return false;
            }
        }

        return true;
    }

    public static bool ArchWallOnStoryDiagramSlice(int wallIndex, double halfDepth = StoryDiagramSliceHalfDepth) {
        double storyZ;
        // With no valid story selected, every wall is accepted.
        if (!TryGetSelectedStoryZ(out storyZ)) return true;

        MIBEZO.Classes.StructuralShellArchElement shell;
        // A wall that cannot be fetched is treated as off the slice.
        if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out shell) || shell == null) return false;

        int count = shell.PointNumbers;
        if (count < 3) return false;

        for (int p = 1; p <= count; p++)
        {
            // Uses the wall's stored PointXReal/YReal/ZReal coordinates, 1-based, and requires all
            // of them to sit on the story level.
            if (!PointInStoryDiagramSlice(shell.PointXReal[p], shell.PointYReal[p], shell.PointZReal[p], halfDepth))
            {
                return false;
            }
        }

        return true;
    }
    public void PlaneAria2d()
    {
        try
        {
            // Sizes the plan bitmap to the client area plus a 50-pixel margin, but only when the
            // client area is at least 50×50. A smaller area keeps the previous bitmap size.
            PictureBox planeBase = ViewRenderTargets.PlanBaseOr(F);
            if (planeBase != null)
            {
                int w = planeBase.ClientSize.Width;
                int h = planeBase.ClientSize.Height;
                if (w >= 50 && h >= 50)
                {
                    // Bitmap is Width+50 x Height+50.
                    Myglobals.BitampWidth2d = w + 50;
                    Myglobals.BitampHight2d = h + 50;
                }
            }

            // Both branches clear and reuse the current image when its size still matches, whether
            // or not a pan is in progress. The plan style is configured before clearing so the
            // clear colour matches the plan theme.
            if (Myglobals.TahreekMaskat2d == 1 && planeBase.Image != null && planeBase.Image.Width == Myglobals.BitampWidth2d && planeBase.Image.Height == Myglobals.BitampHight2d)
            {
                using (Graphics gr = Graphics.FromImage(planeBase.Image))
                {
                    PlanVisualStyle.Configure(gr);
                    gr.Clear(PlanVisualStyle.ClearColor);
                }
            }
            else if (planeBase.Image != null && planeBase.Image.Width == Myglobals.BitampWidth2d && planeBase.Image.Height == Myglobals.BitampHight2d)
            {
                using (Graphics gr = Graphics.FromImage(planeBase.Image))
                {
                    PlanVisualStyle.Configure(gr);
                    gr.Clear(PlanVisualStyle.ClearColor);
                }
            }
            else
            {
                // When the size changed or there is no image, a new bitmap is created first. The
                // old image is then disposed and detached, so the picture box never holds a
                // disposed image.
                Bitmap image = new Bitmap(Myglobals.BitampWidth2d, Myglobals.BitampHight2d);
                if (planeBase.Image != null)
                {
                    planeBase.Image.Dispose();
                    planeBase.Image = null;
                }

                planeBase.Image = image;
            }
        }
        catch (OutOfMemoryException)
        {
            // Bitmap allocation failure is reported to the user; any other exception is swallowed,
            // leaving the view with whatever image it had.
            MessageBox.Show("Not enough memory to refresh the plan view. Try closing other applications or restarting AMS.", "AMS - Plan View", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        catch
        {
        }
    }

    public void PlaneAria3d()
    {
        try
        {
            // While the 3D view is being moved, or while the refresh is deferred, skip the
            // orbit pivot refresh; otherwise big models pay the bounds and projection cost
            // on every redraw and appear to lag.
            if (Myglobals.TahreekMaskat3d != 1 && !DeferOrbitPivotUpdate)
                UpdateOrbitPivot3d();

            // Unlike the plan view, the image is reused only during a 3D pan (TahreekMaskat3d ==
            // 1). In every other case a fresh bitmap is allocated even if the size matches.
            PictureBox view3dBase = ViewRenderTargets.View3DBaseOr(F);
            if (Myglobals.TahreekMaskat3d == 1 && view3dBase.Image != null && view3dBase.Image.Width == Myglobals.BitampWidth3d && view3dBase.Image.Height == Myglobals.BitampHight3d)
            {
                using (Graphics gr = Graphics.FromImage(view3dBase.Image))
                {
                    gr.Clear(Color.White);
                }
            }
            else
            {
                Bitmap image = new Bitmap(Myglobals.BitampWidth3d, Myglobals.BitampHight3d);
                if (view3dBase.Image != null)
                {
                    view3dBase.Image.Dispose();
                    view3dBase.Image = null;
                }

                view3dBase.Image = image;
            }
        }
        catch (OutOfMemoryException)
        {
            // Same error policy as the plan view: memory failures raise a warning and everything
            // else is ignored.
            MessageBox.Show("Not enough memory to refresh the 3D view.", "AMS - 3D View", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        catch
        {
        }
    }

    public void UpdateOrbitPivot3d()
    {
        // The pivot becomes the centre of the visible model's bounding box. Grid extents are added
        // only when the grid is shown and the bounds routine did not already include them; with no
        // bounds at all the pivot is left unchanged.
        bool hasBounds = View3DZoom.TryComputeOrbitPivotBounds(out double minX, out double minY, out double minZ, out double maxX, out double maxY, out double maxZ, out bool restoreGridContribution, false, false, false);
        if (!restoreGridContribution && Myglobals.ShowGrid == 1)
            View3DZoom.AccVisibleGridInto(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref hasBounds);
        if (!hasBounds)
            return;

        double cx = (maxX + minX) * 0.5;
        double cy = (maxY + minY) * 0.5;
        double cz = (maxZ + minZ) * 0.5;

        double oldPx = Myglobals.RotatePointX3d;
        double oldPy = Myglobals.RotatePointY3d;
        double oldPz = Myglobals.RotatePointZ3d;
        double dx = cx - oldPx;
        double dy = cy - oldPy;
        double dz = cz - oldPz;
        // Compensation is attempted only when the pivot actually moves by more than 1e-6 in world
        // units.
        bool hadOldPivot = dx * dx + dy * dy + dz * dz > 1e-12;
        float spxOld = 0;
        float spyOld = 0;
        if (hadOldPivot)
        {
            try
            {
                // Projects the old pivot with the camera as it was, to find its screen position
                // before the move. A failing projection simply disables compensation.
                ViewCamera3D.Shared.ApplyToAmsDraw();
                AmsDraw.Get3DCoordinateF(oldPx, oldPy, oldPz, out spxOld, out spyOld);
            }
            catch
            {
                hadOldPivot = false;
            }
        }

        // The new pivot is stored and pushed to the camera before the old pivot is projected
        // again.
        Myglobals.RotatePointX3d = cx;
        Myglobals.RotatePointY3d = cy;
        Myglobals.RotatePointZ3d = cz;
        try
        {
            ViewCamera3D.Shared.ApplyToAmsDraw();
        }
        catch {
        }

        if (!hadOldPivot)
        {
            return;
        }

        try
        {
            // Shifts the screen origin by the change in the old pivot's screen position, so the
            // view does not jump when the pivot moves. Example: the old pivot at (400, 300) before
            // and (380, 310) after moves startX3d by +20 and startY3d by −10, and the camera is
            // then reapplied.
            AmsDraw.Get3DCoordinateF(oldPx, oldPy, oldPz, out float newX, out float newY);
            Myglobals.startX3d += (int)Math.Round(spxOld - newX);
            Myglobals.startY3d += (int)Math.Round(spyOld - newY);
            ViewCamera3D.Shared.ApplyToAmsDraw();
        }
        catch {
        }
    }

    public void PlaneAriaelev() {
        try {
            PictureBox elevBase = ViewRenderTargets.ElevBaseOr(F);
            // Reuses and clears the elevation image only during an elevation pan with a matching
            // size; otherwise a new bitmap replaces the old one, which is disposed.
            if (Myglobals.TahreekMaskatelev == 1 && elevBase.Image != null && elevBase.Image.Width == Myglobals.BitampWidthelev && elevBase.Image.Height == Myglobals.BitampHightelev) {
                using (Graphics gr = ElevVisualStyle.FromElevImage(elevBase.Image)) {
                    gr.Clear(ElevVisualStyle.ClearColor);
                }
            }
            else {
                Bitmap image = new Bitmap(Myglobals.BitampWidthelev, Myglobals.BitampHightelev);
                if (elevBase.Image != null) {
                    elevBase.Image.Dispose();
                    elevBase.Image = null;
                }
                elevBase.Image = image;
            }
        }
        catch (OutOfMemoryException)
        {
            MessageBox.Show("Not enough memory to refresh the elevation view.", "AMS - Elevation View", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        catch {
        }
    }

    public  void Renderelev() {
        // When the redirect call returns true, rendering is left to the hosted document sessions
        // and this classic path draws nothing.
        if(MIBEZO.Classes.ViewHosting.DocumentViewService.TryRedirectClassicRenderToOwnedSessions(ViewKind.Elev)){
            return;
	    }


            // Steps run in a fixed order: the bitmap is prepared, then grid points, the plane
            // coefficients and joint and surface projections are computed, and only then do the
            // Draw calls paint on top of each other.
            if (Myglobals.ShowEleveWindow == 1) {
                StructuralModelMutationService.EnsureAligned();
                PlanDisplayStyle.Mode = (PlanDisplayMode)Myglobals.PlanDisplayMode;
                ElevVisualStyle.BeginFrame();
                PlaneAriaelev();
                CalculateGridPointelev();
                GetElevationVariants();
                CalculateJointelev();
                CalculateSurfacesPointELEV();
                CalculateSurfacesRoofPointELEV();
                CalculatStairPointselev();
                // Area detection runs only when analysis results are off.
                if (Myglobals.IfAnalysis == 0) FindAriasELEV();
                DrowGridelev();
                PowerScaleElevation();
                DrawStairselev();
                // With analysis on and diagram mode 3, the plain frame, cable, link, floor, roof
                // and surface pass is skipped. Surfaces are drawn only when no diagram is
                // selected.
                if (Myglobals.IfAnalysis == 0 || Myglobals.DrawDiagram != 3) {
                    DrawFrameelev();
                    // Cable and link drawing failures are swallowed so the rest of the elevation
                    // still renders.
                    try
                    {
                        CableElementDraw.PaintElev();
                        LinkElementDraw.PaintElev();
                    }
                    catch { }
                    DrawFloorELEV();
                    DrawRoofsElev();
                    if (Myglobals.DrawDiagram == 0) DrawSurfacesELEV();
                }
                RailingViewDraw.DrawElev();
                // Diagram modes 1, 2, 3 and 20 count as active only when analysis results exist.
                bool diagramActive = Myglobals.IfAnalysis == 1
                    && (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 2 || Myglobals.DrawDiagram == 3 || Myglobals.DrawDiagram == 20);
                if (diagramActive) {
                    // Full result diagrams are drawn only when the elevation is not being panned.
                    // During a pan, frames, cables, links and floors are redrawn instead as a
                    // lighter substitute.
                    if (Myglobals.TahreekMaskatelev == 0) {
                        AnalysisModel.DrawResultselev();
                    }
                    else {
                        DrawFrameelev();
                        try
                        {
                            CableElementDraw.PaintElev();
                            LinkElementDraw.PaintElev();
                        }
                        catch { }
                        DrawFloorELEV();
                    }
                }
                // Joints, local axes and mesh overlays are skipped while panning. The mesh joint
                // calculation runs for the label view or diagram mode 3, and the mesh and its
                // labels are drawn only when no diagram is shown.
                if (Myglobals.TahreekMaskatelev == 0) {
                    DrawJointelev();
                    DrawJointLocalAxesPropsElev();
                    if (Myglobals.ShllAnalysisMeshLabelVeiw == 1 ||  Myglobals.DrawDiagram == 3 )
                        CalculateMeshJointElev();
                    if (Myglobals.ShllAnalysisMeshVeiw == 1 & Myglobals.DrawDiagram == 0)
                        DrawMeshShellElev();
                    if (Myglobals.ShllAnalysisMeshLabelVeiw == 1 &  Myglobals.DrawDiagram == 0)
                        DrawJointMeshElev();
                }
                // All annotation objects are projected first and drawn afterwards, so every Draw
                // call uses positions computed for this frame.
                CalculateLineObjectelev();
                CalculateCircleObjectelev();
                CalculateTextObjectelev();
                CalculateArchObjectelev();
                CalculateSurfacesArchPointelev();
                CalculateDimensionObjectelev();
                CalculateEllipseObjectelev();
                CalculateArchEllipseObjectelev();
                DrawLineObjectelev();
                DrawCircleObjectelev();
                DrawArchObjectelev();
                DrawTextObjectelev();
                DrawSurfacesArchelev();
                DrawDimensionObjectelev();
                DrawEllipseObjectelev();
                DrawArchEllipseObjectelev();
                
                // These three passes draw only when the elevation is not being panned.
                if (Myglobals.TahreekMaskatelev == 0)
                    DrawJwaezelev();

                if (Myglobals.TahreekMaskatelev == 0)
                    DrawAamoodelev();

                if (Myglobals.TahreekMaskatelev == 0)
                    MIBEZO.ShearWallDesigner.PierGdi.DrawElev();

                // The picture box is refreshed only when F is a MainForm; the completion notice is
                // sent in either case.
                if (F is MainForm elevForm)
                    ViewRenderTargets.ElevBaseOr(elevForm).Refresh();
                DocumentViewService.OnClassicRenderCompleted(ViewKind.Elev);
            }
        
    }

    public void Render2d() {
        // When the redirect succeeds, the plan render is left to the hosted sessions.
        if(MIBEZO.Classes.ViewHosting.DocumentViewService.TryRedirectClassicRenderToOwnedSessions(ViewKind.Plan)){
            return;
        }
            if (Myglobals.ShowPlaneWindow == 1) {
                // Without at least one level beyond slot 0, the level table is rebuilt once
                // through CalculateGridPointReal. If it is still too short, nothing is drawn.
                if (levelValue == null || levelValue.Length < 2) {
                    try {
                        CalculateGridPointReal();
                    } catch {
                        // ignore
                    }
                }
                if (levelValue == null || levelValue.Length < 2) return;
                // Plan view needs a valid story level; fall back to the default plan story and only bail if that fails too.
                if (Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length) {
                    // An out-of-range story is replaced by the default plan story. If that index
                    // is also out of range, the render stops before touching the bitmap.
                    Myglobals.SelectedStory = DocumentViewService.ResolveDefaultPlanStoryIndex();
                    if (Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length) return;
                }
                // During a plan pan, model alignment, roof and arch-wall surface sync, roof
                // drawing, power scaling, labels, results and markers are all skipped to keep
                // redraws fast.
                bool planFastPan = Myglobals.TahreekMaskat2d == 1;
                if (!planFastPan)
                    StructuralModelMutationService.EnsureAligned();
                // Keep arch wall and roof surfaces in step with the model, except while panning.
                if (!planFastPan)
                {
                    // Arch wall surfaces are matched to roofs when arch walls exist and
                    // NotInVeiwAW is 0. Roof surfaces are generated only when roofs exist but none
                    // have been built yet.
                    if (Myglobals.NotInVeiwAW == 0 && ShellArch.Number > 0)
                        AmsDraw.EnsureArchWallSurfacesMatchRoofs();
                    if (Roof.Number > 0 && SurfaceRoof.Number == 0)
                        AmsDraw.MakeAllSurfaceRoofs();
                }
                PlaneAria2d();
                // Underlays — guarded so a failure does not stop the plan render.
                try { PlanUnderlayStore.Paint(); } catch { /* ignore */ }
                // Capture the viewport rect the plan draw will fill.
                if (!planFastPan) PlanViewportBounds.Capture(48);
                PlanDisplayStyle.Mode = (PlanDisplayMode)Myglobals.PlanDisplayMode;
                PlanVisualStyle.BeginFrame();
                if (!planFastPan)
                    PlanLabelDeclutter.BeginFrame(Myglobals.BitampWidth2d, Myglobals.BitampHight2d, 28);
                // Every plan object is projected before any Draw call, mirroring the elevation
                // order.
                CalculateGridPoint2d();
                CalculateGridLine2d();
                CalculateJoint2d();
                CalculateSurfacesPoint2d();
                CalculateSurfacesArchPoint2d();
                if (!planFastPan)
                    CalculateSurfacesRoofPoint2d();
                CalculateTextObject2d();
                CalculateLineObject2d();
                CalculateCircleObject2d();
                CalculateDimensionObject2d();
                CalculateArchObject2d();
                CalculateEllipseObject2d();
                CalculateArchEllipseObject2d();
                CalculatStairPoints2d();
                Calculatestrip2d();
                if (Myglobals.ShowNet == 1) DrowNet();

                DrowGrid2d();

                DrawStairs2d();

                DrawFloor2d();
                if (!planFastPan)
                    DrawRoofs2d();

                if (!planFastPan && (Frame.ShowPower == 1 || Joint.ShowPower != 0))
                    PowerScalePlan();

                // Diagram mode 3 hides the plain frame drawing, except during a pan, when frames
                // are drawn because result diagrams are skipped.
                if (!(Myglobals.DrawDiagram == 3) || planFastPan)
                    DrawFrame2d();

                // Show Frame Loads of a temperature load: a tick and the value at each frame.
                if (!planFastPan && Frame.WantsTemperatureLoads)
                    using (Graphics gTemperature = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image))
                    using (Font fontTemperature = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                        DrawFrameTemperatureLabelsPlan(gTemperature, fontTemperature, Brushes.Black);

                try
                {
                    // As in the elevation view, cable and link drawing errors do not stop the plan
                    // render.
                    CableElementDraw.PaintPlan();
                    LinkElementDraw.PaintPlan();
                }
                catch { }

                DrawJoint2d();
                DrawJointLocalAxesPropsPlan();

                DrawSurfaces2d();
                DrawSurfacesArch2d();

                RailingViewDraw.DrawPlan();
                DrawRailingPlanGrips();

                CalculateBarsJoint2d();
                DrowBarsShapes2D();

                DrawTextObject2d();
                DrawLineObject2d();

                DrawCircleObject2d();

                DrawDimensionObject2d();
                DrawArchObject2d();

                DrawEllipseObject2d();
                DrawArchEllipseObject2d();

                DrawStrip2d();

                // Result diagrams for modes 1 to 3 need analysis results and are never drawn
                // during a pan.
                if (Myglobals.IfAnalysis == 1 && !planFastPan && (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 2 || Myglobals.DrawDiagram == 3))
                    AnalysisModel.DrawResults2D();

                if (!planFastPan)
                    DrawJwaez2d();

                if (!planFastPan)
                    DrawAamood2d();

                if (!planFastPan)
                    MIBEZO.ShearWallDesigner.PierGdi.DrawPlan();

                if (!planFastPan && Myglobals.ShllAnalysisMeshVeiw == 1 )
                    DrawMeshShell2d();

                if (!planFastPan && Myglobals.ShllAnalysisMeshLabelVeiw==1 )
                    DrawJointMesh2d();

                if (!planFastPan)
                    DrawFootingText2D();
                // Pile foundations and opening symbols are drawn at the selected story's level, so
                // each call rechecks that the story index is valid.
                if (!planFastPan && levelValue != null && Myglobals.SelectedStory > 0 && Myglobals.SelectedStory < levelValue.Length)
                {
                    MIBEZO.Core.Model.PileFoundationDraw.DrawPlan(PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image), levelValue[Myglobals.SelectedStory]);
                }
                if (!planFastPan && ArchOpeningSupport.HasAnyInstances())
                {
                    if (levelValue != null && Myglobals.SelectedStory > 0 && Myglobals.SelectedStory < levelValue.Length)
                    {
                        Graphics gPlanSym = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
                        ArchOpeningSupport.DrawPlanSymbols(gPlanSym, levelValue[Myglobals.SelectedStory]);
                    }
                }

                // Refreshes the plan picture box only when F is a MainForm; the completion notice
                // is sent either way.
                if (F is MainForm planForm)
                    ViewRenderTargets.PlanBaseOr(planForm).Refresh();
                DocumentViewService.OnClassicRenderCompleted(ViewKind.Plan);
            }
        
    }
}


}
