/*
 * Holds the scene state for the OpenGL view of a building model. Static flags choose transparency,
 * reinforcement, sky and sun, while each instance keeps the building mesh, a camera, a sky box and
 * an array of reinforcement bar meshes. CrearObjects rebuilds the building and, when
 * DrawReinforcement is 2, turns the reinforcement data of Aamood and Jaez elements on the main
 * form into BarGL segments in GL axes: model x stays x, model height becomes GL y and negated
 * model y becomes GL z. DibujarScene then draws the sky, the building, the overlays and the tools
 * in a fixed order, with the section clip planes on only around the model geometry. The
 * transparency helpers share TransparencyDrawPass: RunTransparencyPasses sets it around each pass
 * of a draw callback, SkipTransparencyPass reads it to separate opaque objects from ghost ones,
 * and AlphaForMaterial supplies the ghost alpha.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ShadowEngine;
using Tao.OpenGl;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;
namespace MIBEZO
{
    /// <summary>
    /// The building is null until CrearObjects runs, and DibujarScene and the invalidate and warm
    /// methods simply skip it until then.
    /// </summary>
    public class MainClass
    {
        /// <summary>
        /// Replaced by a new instance on every CrearObjects call.
        /// </summary>
        private Building building;
        /// <summary>
        /// Bar meshes are stored from index 1, so slot 0 is never filled and slots past the last
        /// AddBar stay null. The array is null whenever reinforcement is off, nothing was counted,
        /// or building the bars threw.
        /// </summary>
        private BarGL[] barGL;
        /// <summary>
        /// Estimated capacity of barGL, excluding the unused slot 0, fixed before any bar is made;
        /// DibujarScene loops from 1 to allBars over it.
        /// </summary>
        private int allBars;

        /// <summary>
        /// 0 hides bars. Any value above 0 makes AlphaForMaterial return 0.38 and forces both
        /// transparency properties on. Only the value 2 makes CrearObjects build, and DibujarScene
        /// draw, the bar meshes.
        /// </summary>
        public static int DrawReinforcement =0;
        /// <summary>
        /// Counts as on only when exactly 1. It makes every material category transparent in
        /// AlphaForMaterial and, in real-shape mode, gives them a fixed alpha of 0.5.
        /// </summary>
        public static int  IsTransparency = 0;
        public static int drawlines = 1;
        /// <summary>
        /// Compared with 1; only then does DibujarScene draw the sky box first.
        /// </summary>
        public static int IsSky = 0;
        public static int IsSun = 1;
        public static float BaseLevel = 0.0f;
        public static int IsShadow = 0;
        public static bool LitSurfaces = false;
        public static int mouseX;
        public static int mouseY;
        /// <summary>True during interactive preview — skips the reinforcement bars and the sprite pass.</summary>
        public static bool InteractivePreview;

        /// <summary>
        /// Semi-transparent concrete (crystal preview). Disabled in real-shape preview unless
        /// <see cref="IsTransparency"/> is on or reinforcement is drawn.
        /// </summary>
        public static bool GhostConcrete
        {
            // Reinforcement display or global transparency forces ghosting. Otherwise real-shape
            // mode turns it off, and outside real-shape mode all five category flags must be 1, so
            // one opaque category keeps the concrete solid.
            get
            {
                if (DrawReinforcement > 0 || IsTransparency == 1) return true;
                if (Myglobals.DrowRealShape != 0) return false;
                return Myglobals.TransparencyFrameObjects == 1
                    && Myglobals.TransparencyShellObjects == 1
                    && Myglobals.TransparencyArchWallObjects == 1
                    && Myglobals.TransparencyRoofObjects == 1
                    && Myglobals.TransparencyStairObjects == 1;
            }
        }

        /// <summary>True when any building material uses two-pass ghost/solid transparency (crystal preview).</summary>
        public static bool NeedsTransparencyBlend
        {
            // Same precedence as GhostConcrete, but the categories are joined with OR, so one
            // transparent category outside real-shape mode is enough to need the blended second
            // pass.
            get
            {
                if (DrawReinforcement > 0) return true;
                if (IsTransparency == 1) return true;
                if (Myglobals.DrowRealShape != 0) return false;
                return Myglobals.TransparencyFrameObjects == 1
                    || Myglobals.TransparencyShellObjects == 1
                    || Myglobals.TransparencyArchWallObjects == 1
                    || Myglobals.TransparencyRoofObjects == 1
                    || Myglobals.TransparencyStairObjects == 1;
            }
        }

        /// <summary>
        /// Any alpha below 0.999 counts as ghost, so 1f and values like 0.9995 are treated as
        /// solid. The largest ghost value AlphaForMaterial gives from a degree, 220/255 ≈ 0.863,
        /// stays well under the cut.
        /// </summary>
        internal static bool IsGhostAlpha(float alpha)
        {
            return alpha < 0.999f;
        }

        /// <summary>
        /// In a blend pass, skip per-object ghost vs solid mismatches.
        /// </summary>
        internal static bool SkipTransparencyPass(float alpha)
        {
            // Outside RunTransparencyPasses (pass -1) nothing is skipped. In pass 0 ghost objects
            // are skipped, so only solids draw with depth writes; in pass 1 solids are skipped, so
            // only ghosts blend over them. Example: alpha 0.5 in pass 0 returns true, so that
            // object waits for pass 1.
            if (TransparencyDrawPass < 0)
                return false;
            bool ghost = IsGhostAlpha(alpha);
            return TransparencyDrawPass == 0 ? ghost : !ghost;
        }

        /// <summary>
        /// Two-pass render: solid objects first, then ghost objects blended without depth writes.
        /// </summary>
        internal static void RunTransparencyPasses(Action drawSolids)
        {
            // A null callback is ignored, leaving GL state and TransparencyDrawPass untouched.
            if (drawSolids == null)
                return;
            try
            {
                // With no transparent material, a single pass with blending off and depth writes
                // on draws everything. The pass stays -1, so SkipTransparencyPass lets every
                // object through.
                if (!NeedsTransparencyBlend)
                {
                    TransparencyDrawPass = -1;
                    Gl.glDisable(Gl.GL_BLEND);
                    Gl.glDepthMask(Gl.GL_TRUE);
                    drawSolids();
                    return;
                }

                // First pass: opaque objects fill the depth buffer so the ghost pass can be
                // depth-tested against them.
                TransparencyDrawPass = 0;
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);
                drawSolids();

                // Second pass with the same callback: ghosts are alpha-blended and still tested
                // against the solids' depth, but they write none, so one ghost does not hide
                // another drawn after it.
                TransparencyDrawPass = 1;
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
                drawSolids();
            }
            finally
            {
                // Runs even when the callback throws. It restores pass -1, turns depth writes back
                // on and disables blending, so later drawing starts from a known state.
                TransparencyDrawPass = -1;
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glDisable(Gl.GL_BLEND);
            }
        }

        /// <summary>
        /// Returns an alpha in (0,1]: 0.38 for reinforcement display, 1 for opaque, 0.5 for global
        /// transparency in real-shape mode, and otherwise a value derived from the category's
        /// degree.
        /// </summary>
        internal static float AlphaForMaterial(EnhancedArchMaterial material)
        {
            if (DrawReinforcement > 0)
                return 0.38f;
            // Real-shape mode with global transparency off is fully opaque, whatever the category
            // flags say.
            if (Myglobals.DrowRealShape != 0 && IsTransparency == 0)
                return 1f;

            bool transparent;
            int degree;
            switch (material)
            {
                // Each category reads its own flag, and global transparency turns any of them on.
                // Only structural frames take transparencyDegreeF; every other case uses
                // transparencyDegreeS.
                case EnhancedArchMaterial.StructuralFrame:
                    transparent = Myglobals.TransparencyFrameObjects == 1 || IsTransparency == 1;
                    degree = Myglobals.transparencyDegreeF;
                    break;
                case EnhancedArchMaterial.Slab:
                    transparent = Myglobals.TransparencyShellObjects == 1 || IsTransparency == 1;
                    degree = Myglobals.transparencyDegreeS;
                    break;
                case EnhancedArchMaterial.Wall:
                case EnhancedArchMaterial.DoorLeaf:
                case EnhancedArchMaterial.Frame:
                case EnhancedArchMaterial.Glass:
                    transparent = Myglobals.TransparencyArchWallObjects == 1 || IsTransparency == 1;
                    degree = Myglobals.transparencyDegreeS;
                    break;
                case EnhancedArchMaterial.Roof:
                    transparent = Myglobals.TransparencyRoofObjects == 1 || IsTransparency == 1;
                    degree = Myglobals.transparencyDegreeS;
                    break;
                case EnhancedArchMaterial.Stair:
                    transparent = Myglobals.TransparencyStairObjects == 1 || IsTransparency == 1;
                    degree = Myglobals.transparencyDegreeS;
                    break;
                // Railing and unlisted materials have no category flag. They follow global
                // transparency and are always transparent outside real-shape mode; inside
                // real-shape mode, the earlier return leaves only the global-transparency route.
                case EnhancedArchMaterial.Railing:
                    transparent = IsTransparency == 1 || Myglobals.DrowRealShape == 0;
                    degree = Myglobals.transparencyDegreeS;
                    break;
                default:
                    transparent = IsTransparency == 1 || Myglobals.DrowRealShape == 0;
                    degree = Myglobals.transparencyDegreeS;
                    break;
            }

            if (!transparent)
                return 1f;
            // Global transparency in real-shape mode uses a fixed half alpha and ignores the
            // degree.
            if (IsTransparency == 1 && Myglobals.DrowRealShape != 0)
                return 0.5f;

            // The degree maps to an alpha byte clamped to 70..220. Degree 3 gives 10+90=100, alpha
            // 100/255 ≈ 0.392; degree 0 gives 10, raised to 70 (≈0.275); degree 8 gives 250,
            // lowered to 220 (≈0.863). The clamp keeps ghosts visible and below the 0.999 ghost
            // cut.
            int alphaByte = 10 + 30 * degree;
            if (alphaByte < 70) alphaByte = 70;
            if (alphaByte > 220) alphaByte = 220;
            return alphaByte / 255f;
        }

        /// <summary>
        /// Releases each bar's GL display list, skipping null slots, then clears the array and the
        /// count, so DibujarScene draws no bars until CrearObjects builds new ones.
        /// </summary>
        private void DisposeBars()
        {
            if (barGL == null) return;
            for (int i = 0; i < barGL.Length; i++)
            {
                if (barGL[i] != null)
                    barGL[i].DisposeList();
            }
            barGL = null;
            allBars = 0;
        }

        /// <summary>
        /// Stores one straight segment, already in GL axes, in the next slot. The index is advanced
        /// before the capacity check, so slots start at 1. Once allBars is passed, further segments
        /// are dropped without error while m keeps counting.
        /// </summary>
        private void AddBar(ref int m,
            float x1, float y1, float z1,
            float x2, float y2, float z2,
            double diamM, BarGL.Kind kind)
        {
            m++;
            if (m > allBars) return;
            BarGL b = BarGL.FromEndpoints(x1, y1, z1, x2, y2, z2, diamM, kind);
            b.Create();
            barGL[m] = b;
        }

        /// <summary>Converts a local JAEZ anchored straight bar into world GL.</summary>
        private void AddJaezDesignSegment(ref int m, ref GlJaezRebarMap.FrameBasis basis,
            double[] a, double[] b, double diamM, BarGL.Kind kind)
        {
            // A missing endpoint draws nothing and uses no slot.
            if (a == null || b == null)
                return;
            double wax, way, waz, wbx, wby, wbz;
            // Both ends go from the element's local frame through the anchor basis into model
            // coordinates. The model y is then negated and passed as GL z, with model z as GL y,
            // the same axis swap used for Aamood bars.
            GlJaezRebarMap.ToWorld(ref basis, a[0], a[1], a[2], out wax, out way, out waz);
            GlJaezRebarMap.ToWorld(ref basis, b[0], b[1], b[2], out wbx, out wby, out wbz);
            way = -way;
            wby = -wby;
            AddBar(ref m,
                (float)wax, (float)waz, (float)way,
                (float)wbx, (float)wbz, (float)wby,
                diamM, kind);
        }

        /// <summary>
        /// Rebuilds all drawable objects. The building is always recreated, while old bars are
        /// always freed and new ones are built only when a main form exists and DrawReinforcement
        /// is 2.
        /// </summary>
        public void CrearObjects()
        {
            building = new Building(new Vector3(0f, 0f, 0.0f));
            building.Create();
            try
            {
                // Sprite setup errors are swallowed so the building is still shown.
                Sprite.Create();
            }
            catch
            {
            }
            // Bars are freed before any early return, so an earlier reinforcement set never
            // outlives a mode change.
            DisposeBars();
            try
            {
                // The form captured at construction may be null. It is looked up again here, and
                // bars are skipped if it is still unavailable.
                if (F == null) F = MainForm.TryGetMainForm();
                if (F == null)
                    return;

                // Any other mode leaves barGL null.
                if (DrawReinforcement != 2)
                    return;

                int Jem, j, m, r, l, h, o;

                // Sizing pass only. Each included element reserves 80 slots per longitudinal bar
                // and 100 per stirrup, since a bar or stirrup can become several segments; for
                // example, 4 bars and 10 stirrups reserve 320+1000=1320 slots. An element is
                // included when it is non-null, allowed by GlPreviewScope and its first span frame
                // reports visibility 0. The build passes below repeat the same tests, so the
                // reserved space matches.
                for (Jem = 1; Jem <= Aamood.Number; Jem++)
                {
                    if (F.AamoodElement == null || F.AamoodElement[Jem] == null) continue;
                    if (!GlPreviewScope.IsAamoodAllowed(Jem)) continue;
                    j = F.AamoodElement[Jem].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(j) == 0)
                    {
                        allBars += F.AamoodElement[Jem].ReinforcementBarNumberD * 80;
                        allBars += F.AamoodElement[Jem].stirrupsNumber * 100;
                    }
                }

                for (Jem = 1; Jem <= Jaez.Number; Jem++)
                {
                    if (F.JaezElement == null || F.JaezElement[Jem] == null) continue;
                    if (!GlPreviewScope.IsJaezAllowed(Jem)) continue;
                    l = F.JaezElement[Jem].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(l) == 0)
                    {
                        allBars += F.JaezElement[Jem].ReinforcementBarNumberD * 80;
                        allBars += F.JaezElement[Jem].stirrupsNumber * 100;
                    }
                }

                // With nothing counted, barGL stays null and DibujarScene draws no bars.
                if (allBars <= 0) return;

                // One extra slot because bars are stored from index 1.
                barGL = new BarGL[allBars + 1];
                // One running slot index shared by every AddBar call for both element kinds.
                int m_idx = 0;

                for (Jem = 1; Jem <= Aamood.Number; Jem++)
                {
                    if (F.AamoodElement == null || F.AamoodElement[Jem] == null) continue;
                    if (!GlPreviewScope.IsAamoodAllowed(Jem)) continue;
                    j = F.AamoodElement[Jem].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(j) == 0)
                    {
                        int s = F.AamoodElement[Jem].SpanNumber;
                        int ModS = F.AamoodElement[Jem].ReinforcementBarNumberD;

                        for (m = 1; m <= ModS; m++)
                        {
                            // The stored group number counts spans from the far end: with
                            // SpanNumber 3, group 1 picks SpanBeams[3,1] and group 3 picks
                            // SpanBeams[1,1].
                            int rs = F.AamoodElement[Jem].ReinforcementInGroupD[m];
                            rs = F.AamoodElement[Jem].SpanBeams[s - rs + 1, 1];

                            int rob1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(rs);
                            int rob2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(rs);

                            // The bar is placed from the span frame's second joint plus that end's
                            // offset, then shifted by the bar's own offsets within the section.
                            double xx1 = StructuralModelAnalysisBridge.GetX(rob2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(rs);
                            double yy1 = StructuralModelAnalysisBridge.GetY(rob2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(rs);

                            double xx2 = xx1 + F.AamoodElement[Jem].ReinforcementPointXRD[m, 1];
                            double yy2 = yy1 + F.AamoodElement[Jem].ReinforcementPointYRD[m, 1];

                            // Start and end share one plan point, so each longitudinal bar here
                            // runs straight along model z, from ReinforcementPointZRD[m,1] to
                            // [m,2]; y is negated for GL.
                            double xxx1 = xx2;
                            double yyy1 = yy2;
                            yy2 = -yy2;
                            yyy1 = -yyy1;

                            double xxxx1 = F.AamoodElement[Jem].ReinforcementPointZRD[m, 1];
                            double xxxx2 = F.AamoodElement[Jem].ReinforcementPointZRD[m, 2];

                            // The diameter is scaled by 1/1000 (16 becomes 0.016) before going to
                            // BarGL.
                            double d = F.AamoodElement[Jem].ReinforcementDiameterD[m] / 1000d;
                            AddBar(ref m_idx, (float)xx2, (float)xxxx1, (float)yy2, (float)xxx1, (float)xxxx2, (float)yyy1, d, BarGL.Kind.Longitudinal);
                        }

                        for (m = 1; m <= F.AamoodElement[Jem].stirrupsNumber; m++)
                        {
                            // Stirrups pick their span with the same reversed indexing and are
                            // placed relative to that span's second joint.
                            int rs = F.AamoodElement[Jem].stirrupInSpan[m];
                            rs = F.AamoodElement[Jem].SpanBeams[s - rs + 1, 1];

                            int rob2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(rs);
                            double xx1 = StructuralModelAnalysisBridge.GetX(rob2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(rs);
                            double yy1 = StructuralModelAnalysisBridge.GetY(rob2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(rs);

                            double d = F.AamoodElement[Jem].stirrupDiameter[m] / 1000d;
                            int n = F.AamoodElement[Jem].stirrupPointNumbers[m];

                            // With at least four points, the stirrup is drawn as a rounded loop
                            // through the first four corners. The helper returns points as
                            // [height, x offset, y offset], which are shifted to the joint and
                            // swapped into GL axes.
                            if (n >= 4)
                            {
                                double twx1 = F.AamoodElement[Jem].stirrupPointXR[m, 1];
                                double twx2 = F.AamoodElement[Jem].stirrupPointXR[m, 2];
                                double twx3 = F.AamoodElement[Jem].stirrupPointXR[m, 3];
                                double twx4 = F.AamoodElement[Jem].stirrupPointXR[m, 4];

                                double twy1 = F.AamoodElement[Jem].stirrupPointYR[m, 1];
                                double twy2 = F.AamoodElement[Jem].stirrupPointYR[m, 2];
                                double twy3 = F.AamoodElement[Jem].stirrupPointYR[m, 3];
                                double twy4 = F.AamoodElement[Jem].stirrupPointYR[m, 4];

                                double twz1 = F.AamoodElement[Jem].stirrupPointZR[m, 1];

                                List<double[]> streamPoints = GlRebarGeometry.BuildRoundedStirrupPolyline(
                                    twz1, twx1, twx2, twx3, twx4, twy1, twy2, twy3, twy4, d);
                                if (streamPoints != null && streamPoints.Count >= 2)
                                {
                                    for (int seg = 0; seg < streamPoints.Count - 1; seg++)
                                    {
                                        double ax = xx1 + streamPoints[seg][1];
                                        double ay = yy1 + streamPoints[seg][2];
                                        double bx = xx1 + streamPoints[seg + 1][1];
                                        double by = yy1 + streamPoints[seg + 1][2];
                                        double azz = streamPoints[seg][0];
                                        double bzz = streamPoints[seg + 1][0];
                                        AddBar(ref m_idx, (float)ax, (float)azz, (float)(-ay), (float)bx, (float)bzz, (float)(-by), d, BarGL.Kind.Stirrup);
                                    }

                                    // Closing hooks add two more segments when the helper can
                                    // build them; otherwise the rounded loop alone is kept.
                                    double[] h1;
                                    double[] h2;
                                    double[] h3;
                                    double[] h4;
                                    if (GlRebarGeometry.TryBuildStirrupClosingHooks(
                                        twz1, twx1, twx2, twx3, twx4, twy1, twy2, twy3, twy4, d,
                                        out h1, out h2, out h3, out h4))
                                    {
                                        AddBar(ref m_idx,
                                            (float)(xx1 + h1[1]), (float)h1[0], (float)(-(yy1 + h1[2])),
                                            (float)(xx1 + h2[1]), (float)h2[0], (float)(-(yy1 + h2[2])), d, BarGL.Kind.Stirrup);
                                        AddBar(ref m_idx,
                                            (float)(xx1 + h3[1]), (float)h3[0], (float)(-(yy1 + h3[2])),
                                            (float)(xx1 + h4[1]), (float)h4[0], (float)(-(yy1 + h4[2])), d, BarGL.Kind.Stirrup);
                                    }

                                    // Skips the straight-edge fallback, which runs only for fewer
                                    // than four points or when the rounded loop could not be
                                    // built.
                                    continue;
                                }
                            }

                            // Straight-edge fallback: it joins point h to h+1 and the last point
                            // back to the first, so n=4 gives edges 1-2, 2-3, 3-4 and 4-1, and n=0
                            // draws nothing.
                            for (h = 1; h <= n; h++)
                            {
                                double X1 = F.AamoodElement[Jem].stirrupPointXR[m, h];
                                double XX1 = xx1 + X1;

                                double Y1 = F.AamoodElement[Jem].stirrupPointYR[m, h];
                                double Z1 = F.AamoodElement[Jem].stirrupPointZR[m, h];

                                double YYY1 = yy1 + Y1;

                                double X2;
                                double XXX1;

                                double Y2;
                                double Z2;

                                double YYY2;

                                if (h != n)
                                {
                                    X2 = F.AamoodElement[Jem].stirrupPointXR[m, h + 1];
                                    XXX1 = xx1 + X2;

                                    Y2 = F.AamoodElement[Jem].stirrupPointYR[m, h + 1];
                                    Z2 = F.AamoodElement[Jem].stirrupPointZR[m, h + 1];

                                    YYY2 = yy1 + Y2;
                                }

                                else
                                {
                                    X2 = F.AamoodElement[Jem].stirrupPointXR[m, 1];
                                    XXX1 = xx1 + X2;

                                    YYY2 = F.AamoodElement[Jem].stirrupPointYR[m, 1];
                                    Z2 = F.AamoodElement[Jem].stirrupPointZR[m, 1];

                                    YYY2 = yy1 + YYY2;
                                }

                                // Model y is negated only after the joint offset is added, then
                                // used as GL z.
                                YYY1 = -YYY1; YYY2 = -YYY2;

                                AddBar(ref m_idx, (float)XX1, (float)Z1, (float)YYY1, (float)XXX1, (float)Z2, (float)YYY2, d, BarGL.Kind.Stirrup);
                            }
                        }
                    }
                }

                // Build pass for Jaez elements, using the same inclusion tests as the sizing pass.
                for (o = 1; o <= Jaez.Number; o++)
                {
                    if (F.JaezElement == null || F.JaezElement[o] == null) continue;
                    if (!GlPreviewScope.IsJaezAllowed(o)) continue;
                    int ro = F.JaezElement[o].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(ro) == 0)
                    {
                        int rb = F.JaezElement[o].SpanBeams[1, 1];

                        // One local-to-world basis for the whole element, built from its first
                        // span frame and anystart[1]. Every longitudinal bar and stirrup of the
                        // element is mapped through it.
                        GlJaezRebarMap.FrameBasis jaezAnchor = GlJaezRebarMap.Build(rb,
                            F.JaezElement[o].anystart[1]);

                        for (r = 1; r <= F.JaezElement[o].ReinforcementBarNumberD; r++)
                        {
                            double dJ = F.JaezElement[o].ReinforcementDiameterD[r] / 1000d;
                            // At least two points are always read, so a bar stored with fewer
                            // still yields one segment.
                            int nP = F.JaezElement[o].ReinforcementPointNumbersD[r];
                            if (nP < 2) nP = 2;

                            var jaezPts = new List<double[]>(nP);
                            for (int jp = 1; jp <= nP; jp++)
                            {
                                jaezPts.Add(new[]
                                {
                                    F.JaezElement[o].ReinforcementPointXRD[r, jp],
                                    F.JaezElement[o].ReinforcementPointYRD[r, jp],
                                    F.JaezElement[o].ReinforcementPointZRD[r, jp]
                                });
                            }

                            // The corner radius is twice the diameter but never under 0.012: a
                            // 0.02 bar gets 0.04, and a 0.005 bar gets 0.012. If smoothing yields
                            // fewer than two points, the raw points are drawn as straight
                            // segments.
                            double jaezRadius = System.Math.Max(2.0 * dJ, 0.012);
                            List<double[]> jaezSmoothed = GlRebarGeometry.SmoothPolylineCorners(jaezPts, jaezRadius, 10);
                            if (jaezSmoothed == null || jaezSmoothed.Count < 2)
                                jaezSmoothed = jaezPts;

                            // Each consecutive pair becomes one longitudinal segment after mapping
                            // to world and swapping into GL axes.
                            for (int js = 0; js < jaezSmoothed.Count - 1; js++)
                            {
                                double axw, ayw, azw, bxw, byw, bzw;
                                GlJaezRebarMap.ToWorld(ref jaezAnchor, jaezSmoothed[js][0], jaezSmoothed[js][1], jaezSmoothed[js][2],
                                    out axw, out ayw, out azw);
                                GlJaezRebarMap.ToWorld(ref jaezAnchor, jaezSmoothed[js + 1][0], jaezSmoothed[js + 1][1], jaezSmoothed[js + 1][2],
                                    out bxw, out byw, out bzw);
                                ayw = -ayw;
                                byw = -byw;
                                AddBar(ref m_idx, (float)axw, (float)azw, (float)ayw,
                                    (float)bxw, (float)bzw, (float)byw, dJ, BarGL.Kind.Longitudinal);
                            }
                        }

                        for (r = 1; r <= F.JaezElement[o].stirrupsNumber; r++)
                        {
                            double dS = F.JaezElement[o].stirrupDiameter[r] / 1000d;
                            int n = F.JaezElement[o].stirrupPointNumbers[r];

                            // Unlike Aamood stirrups, the corners vary in y and z around the first
                            // point's x. The helper is therefore called with x first, and its
                            // points are local (x, y, z) triples passed straight to
                            // AddJaezDesignSegment.
                            if (n >= 4)
                            {
                                double twx1 = F.JaezElement[o].stirrupPointXR[r, 1];

                                double twy1 = F.JaezElement[o].stirrupPointYR[r, 1];
                                double twy2 = F.JaezElement[o].stirrupPointYR[r, 2];
                                double twy3 = F.JaezElement[o].stirrupPointYR[r, 3];
                                double twy4 = F.JaezElement[o].stirrupPointYR[r, 4];

                                double twz1 = F.JaezElement[o].stirrupPointZR[r, 1];
                                double twz2 = F.JaezElement[o].stirrupPointZR[r, 2];
                                double twz3 = F.JaezElement[o].stirrupPointZR[r, 3];
                                double twz4 = F.JaezElement[o].stirrupPointZR[r, 4];

                                List<double[]> sPts = GlRebarGeometry.BuildRoundedStirrupPolyline(
                                    twx1, twy1, twy2, twy3, twy4, twz1, twz2, twz3, twz4, dS);
                                if (sPts != null && sPts.Count >= 2)
                                {
                                    for (int seg = 0; seg < sPts.Count - 1; seg++)
                                        AddJaezDesignSegment(ref m_idx, ref jaezAnchor, sPts[seg], sPts[seg + 1], dS, BarGL.Kind.Stirrup);

                                    double[] hc1;
                                    double[] hc2;
                                    double[] hc3;
                                    double[] hc4;
                                    if (GlRebarGeometry.TryBuildStirrupClosingHooks(
                                        twx1, twy1, twy2, twy3, twy4, twz1, twz2, twz3, twz4, dS,
                                        out hc1, out hc2, out hc3, out hc4))
                                    {
                                        AddJaezDesignSegment(ref m_idx, ref jaezAnchor, hc1, hc2, dS, BarGL.Kind.Stirrup);
                                        AddJaezDesignSegment(ref m_idx, ref jaezAnchor, hc3, hc4, dS, BarGL.Kind.Stirrup);
                                    }

                                    // Skips the straight-edge fallback below, as for Aamood
                                    // stirrups.
                                    continue;
                                }
                            }

                            // Fallback closed polygon in local coordinates, with the last point
                            // joined back to the first; each edge is mapped through the anchor
                            // basis.
                            for (m = 1; m <= n; m++)
                            {
                                double xa = F.JaezElement[o].stirrupPointXR[r, m];
                                double ya = F.JaezElement[o].stirrupPointYR[r, m];
                                double za = F.JaezElement[o].stirrupPointZR[r, m];

                                double xb;
                                double yb;
                                double zb;
                                if (m != n)
                                {
                                    xb = F.JaezElement[o].stirrupPointXR[r, m + 1];
                                    yb = F.JaezElement[o].stirrupPointYR[r, m + 1];
                                    zb = F.JaezElement[o].stirrupPointZR[r, m + 1];
                                }
                                else
                                {
                                    xb = F.JaezElement[o].stirrupPointXR[r, 1];
                                    yb = F.JaezElement[o].stirrupPointYR[r, 1];
                                    zb = F.JaezElement[o].stirrupPointZR[r, 1];
                                }

                                double xxa, yya, zza;
                                GlJaezRebarMap.ToWorld(ref jaezAnchor, xa, ya, za, out xxa, out yya, out zza);
                                double xxb, yyb, zzb;
                                GlJaezRebarMap.ToWorld(ref jaezAnchor, xb, yb, zb, out xxb, out yyb, out zzb);
                                yya = -yya;
                                yyb = -yyb;
                                AddBar(ref m_idx, (float)xxa, (float)zza, (float)yya,
                                    (float)xxb, (float)zzb, (float)yyb, dS, BarGL.Kind.Stirrup);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure while reading element data or building meshes frees the partial set,
                // so no half-built reinforcement is left to draw.
                DisposeBars();
            }
        }

        public Camara Camara
        {
            get { return camara; }
        }

        /// <summary>
        /// Errors from the section-cap reset are ignored, so invalidating the building itself is
        /// not affected.
        /// </summary>
        public void InvalidateBuilding()
        {
            if (building != null)
                building.InvalidateDisplayList();
            try { GlSectionCaps.Invalidate(); } catch { }
        }

        public void WarmEnhancedGpu()
        {
            if (building != null)
                building.WarmEnhancedGpu();
        }

        /// <summary>
        /// Static entry point that reaches every open view's building through RenderForm, not only
        /// this instance.
        /// </summary>
        public static void InvalidateAllBuildingDisplayLists()
        {
            RenderForm.InvalidateAllOpenBuildingLists();
        }

        public void DibujarScene()
        {
            // Read once, so the whole frame uses one preview state even if the flag changes during
            // drawing.
            bool hubInteractive = InteractivePreview;
            if (IsSky == 1)
                skyBox.Draw();

            // Section and elevation-slice clip planes go on before the building and overlays so
            // those are cut too. Every exit below turns the planes off again.
            try { GlSectionBox.ApplyClipPlanes(); } catch { }
            try { GlExplorerSectionNav.ApplyElevationSliceClipPlanesForPreview(); } catch { }

            if (building != null)
                building.Draw();

            try { GlLocalAxes.Draw(); } catch { }
            try { GlEndReleases.Draw(); } catch { }
            try { GlDiaphragms.Draw(); } catch { }
            try { GlRestraints.Draw(); } catch { }
            try { GlShellMesh.Draw(); } catch { }
            try { GlWallOpenings.Draw(); } catch { }
            try { GlSlabOpenings.Draw(); } catch { }
            try { GlWallOpeningGrip.Draw(); } catch { }
            try { GlSlabOpeningGrip.Draw(); } catch { }
            try { GlWallOpeningPlace.Draw(); } catch { }
            try { GlSlabOpeningPlace.Draw(); } catch { }
            try { GlLoads.Draw(); } catch { }

            // With an analysis diagram or the load display active, drawing stops after the grid.
            // Bars, section caps, grips, drawing tools and sprites are skipped, but the clip
            // planes are still disabled first.
            if (GlAnalysisDiagram.IsActive)
            {
                try { GlAxesAndGrid.Draw(); } catch { }
                try { GlExplorerSectionNav.DisableElevationSliceClipPlanesForPreview(); } catch { }
                try { GlSectionBox.DisableClipPlanes(); } catch { }
                return;
            }

            if (GlLoads.IsActive)
            {
                try { GlAxesAndGrid.Draw(); } catch { }
                try { GlExplorerSectionNav.DisableElevationSliceClipPlanesForPreview(); } catch { }
                try { GlSectionBox.DisableClipPlanes(); } catch { }
                return;
            }

            // Bars draw only in reinforcement mode 2 outside interactive preview: untextured,
            // unblended and depth-written, lit by the sun light, which is switched off again
            // afterwards. Null slots are skipped.
            if (!hubInteractive && DrawReinforcement == 2 && barGL != null)
            {
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                GlSceneLighting.EnableSunLight();
                for (int m = 1; m <= allBars; m++)
                {
                    if (barGL[m] != null)
                        barGL[m].Draw();
                }
                GlSceneLighting.DisableSunLight();
            }

            // The grid is drawn before the clip planes are removed, so it is clipped as well;
            // section caps and the section box come after and are not.
            try { GlAxesAndGrid.Draw(); } catch { }
            try { GlExplorerSectionNav.DisableElevationSliceClipPlanesForPreview(); } catch { }
            try { GlSectionBox.DisableClipPlanes(); } catch { }
            try { GlSectionCaps.Draw(); } catch { }
            try { GlSectionBox.Draw(); } catch { }
            try
            {
                // The base grip draws in three cases. First, when no draw mode or grip edit is
                // active, where arch-wall drawing blocks it only while no segment is in progress
                // and plane guides are hidden. Second, when roof or arch-wall drawing shows plane
                // guides with no active segment or edit. Third, while an arch-wall segment is
                // being drawn.
                if (!GlElementMove.SuppressGrips)
                {
                    if (!GlWallOpeningPlace.IsDrawMode && !GlSlabOpeningPlace.IsDrawMode && !GlArchOpeningPlace.IsDrawMode
                        && !GlFrameDraw.IsDrawMode && !GlShearWallDraw.IsDrawMode && !GlShellDraw.IsDrawMode && !GlStairDraw.IsDrawMode
                        && !GlRailingDraw.IsDrawMode && !GlRoofDraw.IsDrawMode
                        && !GlArchOpeningGrip.IsEditing
                        && !GlRoofFootprintGrip.IsEditing && !GlSlabFootprintGrip.IsEditing
                        && !GlStairPathGrip.IsEditing && !GlRailingPathGrip.IsEditing
                        && (!(GlArchWallDraw.IsDrawMode && !GlArchWallBaseGrip.IsDrawSegmentActive) || GlArchWallBaseGrip.IsDrawPlaneGuidesActive))
                        GlArchWallBaseGrip.Draw();
                    else if ((GlRoofDraw.IsDrawMode || GlArchWallDraw.IsDrawMode)
                        && GlArchWallBaseGrip.IsDrawPlaneGuidesActive
                        && !GlArchWallBaseGrip.IsDrawSegmentActive
                        && !GlArchWallBaseGrip.IsEditing)
                        GlArchWallBaseGrip.Draw();
                    else if (GlArchWallDraw.IsDrawMode && GlArchWallBaseGrip.IsDrawSegmentActive)
                        GlArchWallBaseGrip.Draw();
                }
            }
            catch { }
            // Footprint, path and opening grips are hidden along with the base grip while element
            // moving suppresses grips.
            if (!GlElementMove.SuppressGrips)
            {
                try { GlRoofFootprintGrip.Draw(); } catch { }
                try { GlSlabFootprintGrip.Draw(); } catch { }
                try { GlStairPathGrip.Draw(); } catch { }
                try { GlRailingPathGrip.Draw(); } catch { }
                try { GlArchOpeningGrip.Draw(); } catch { }
            }
            // Each tool preview is wrapped separately, so an exception in one does not stop the
            // others or the sprite pass.
            try { GlArchOpeningPlace.Draw(); } catch { }
            try { GlCopyPaste.Draw(); } catch { }
            try { GlElementMove.Draw(); } catch { }
            try { GlFrameDraw.Draw(); } catch { }
            try { GlLinkDraw.Draw(); } catch { }
            try { GlCableDraw.Draw(); } catch { }
            try { GlPointPick.Draw(); } catch { }
            try { GlShearWallDraw.Draw(); } catch { }
            try { GlShellDraw.Draw(); } catch { }
            try { GlStairDraw.Draw(); } catch { }
            try { GlRailingDraw.Draw(); } catch { }
            try { GlRoofDraw.Draw(); } catch { }
            try { GlArchWallDraw.Draw(); } catch { }
            try { GlCubeFaceDrawPlane.Draw(); } catch { }
            try { GlWorkPlan.Draw(); } catch { }
            try { GlSnapOverlay.Draw(); } catch { }

            // The sprite pass runs only outside interactive preview.
            if (!hubInteractive)
            {
                Sprite.Begin();
                Sprite.End();
            }
        }

        /// <summary>
        /// Camera and sky box are created with the instance and never reassigned here.
        /// </summary>
        private Camara camara = new Camara();
        private SkyBox skyBox = new SkyBox();

        public MainClass()
        {
        }
        public static GlRenderMode RenderMode = GlRenderMode.Enhanced;

        /// <summary>Sun azimuth in degrees.</summary>
        public static float SunAzimuth = 45f;
        /// <summary>Sun elevation above horizon (degrees).</summary>
        public static float SunElevation = 55f;
        /// <summary>
        /// -1 outside RunTransparencyPasses, 0 during its solid pass and 1 during its ghost pass;
        /// SkipTransparencyPass reads it.
        /// </summary>
        internal static int TransparencyDrawPass = -1;
        /// <summary>
        /// Captured when the instance is created; CrearObjects looks it up again if it was null
        /// then.
        /// </summary>
        MainForm F = MainForm.TryGetMainForm();

    }


}
