/*
 * Draws the structural frames that touch a stair as translucent concrete boxes with dark edges in
 * a legacy OpenGL scene, and passes the rebar of the members those frames belong to out through a
 * segment callback. Both public entry points first call Collect, which reads frames from the
 * analysis bridge, keeps those that pass StairTouches, and adds columns that meet the kept beams'
 * stair-side joints. DrawConcrete then fills faces and draws edges in two passes while growing a
 * bounding box. DrawRebar maps each member's local bar points to world positions and emits only
 * the segments near a collected frame.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>سازه زیر راه‌پله — رندر OpenGL نمای سه‌بعدی مدل (همان چارچوب صحنه).</summary>
    internal static class StairSupportGl
    {
        /// <summary>
        /// One frame chosen for drawing: its frame number, whether it is treated as a column, the
        /// owning Jaez or Aamood index (0 when no entry maps the frame), its offset end points,
        /// section width B and depth D, and its two joint numbers.
        /// </summary>
        private struct Hit
        {
            public int Frame;
            public bool Column;
            public int Jaez;
            public int Aamood;
            public double X1, Y1, Z1, X2, Y2, Z2;
            public double B, D;
            public int J1, J2;
        }

        /// <summary>
        /// Callback that receives one rebar segment in model coordinates, with its diameter already
        /// divided by 1000, the bar kind and an RGB colour array.
        /// </summary>
        public delegate void SegHandler(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double diamM, BarGL.Kind kind, float[] rgb);

        /// <summary>
        /// Returns true only when at least one box was drawn. The out bounds start inverted (min at
        /// MaxValue, max at MinValue), so minX &lt; maxX holds only after Grow has taken in some
        /// corners.
        /// </summary>
        public static bool DrawConcrete(
            MainForm main, StairElements stair,
            double stairWidth, double stairThick,
            bool showColumns, bool showBeams,
            out double minX, out double minY, out double minZ,
            out double maxX, out double maxY, out double maxZ)
        {
            minX = minY = minZ = double.MaxValue;
            maxX = maxY = maxZ = double.MinValue;

            if (!showColumns && !showBeams)
                return false;

            // Collect is run again on each call, so the set of boxes follows the current model and
            // the current stair points.
            var hits = Collect(main, stair, stairWidth, stairThick);
            if (hits.Count == 0)
                return false;

            // Faces are drawn first with alpha 0.22 so the stair and rebar stay visible through
            // them. Blending is not switched on here, so it depends on the caller's GL state.
            for (int h = 0; h < hits.Count; h++)
            {
                var hit = hits[h];
                if (hit.Column && !showColumns) continue;
                if (!hit.Column && !showBeams) continue;

                if (hit.Column)
                {
                    // Columns are grey-blue and beams warm grey; both use the same low alpha.
                    Tao.OpenGl.Gl.glColor4f(0.45f, 0.5f, 0.56f, 0.22f);
                    DrawColumnBox(hit, ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ);
                }
                else
                {
                    Tao.OpenGl.Gl.glColor4f(0.58f, 0.52f, 0.46f, 0.22f);
                    DrawBeamBox(hit, ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ);
                }
            }

            // Second pass draws every box outline opaque and dark on top of the faces. It uses the
            // same show filters as the face pass, so the edges match the faces.
            Tao.OpenGl.Gl.glColor4f(0.22f, 0.2f, 0.18f, 1f);
            Tao.OpenGl.Gl.glLineWidth(1.4f);
            for (int h = 0; h < hits.Count; h++)
            {
                var hit = hits[h];
                if (hit.Column && !showColumns) continue;
                if (!hit.Column && !showBeams) continue;
                if (hit.Column)
                    DrawColumnBoxEdges(hit);
                else
                    DrawBeamBoxEdges(hit);
            }
            // The line width is put back to 1 so later line drawing in the scene is not drawn
            // thick.
            Tao.OpenGl.Gl.glLineWidth(1f);
            return minX < maxX;
        }

        /// <summary>
        /// Sends rebar for every distinct Jaez and Aamood index that appears among the collected
        /// hits. Nothing is drawn here; each segment goes to emit, which decides how to render it.
        /// </summary>
        public static void DrawRebar(
            MainForm main, StairElements stair,
            double stairWidth, double stairThick,
            bool showColumnRebar, bool showBeamRebar,
            SegHandler emit)
        {
            if (emit == null || main == null) return;
            if (!showColumnRebar && !showBeamRebar) return;

            var hits = Collect(main, stair, stairWidth, stairThick);
            if (hits.Count == 0) return;

            // Several hits can share one member index, for example a beam split into several
            // frames. These sets make sure each member's bars are emitted only once; HashSet.Add
            // returns false for an index already seen.
            var donePair = new HashSet<int>();
            var doneCol = new HashSet<int>();

            for (int h = 0; h < hits.Count; h++)
            {
                // Index 0 means the frame is not listed in any Jaez span, so there are no bars to
                // look up.
                if (showBeamRebar && hits[h].Jaez > 0 && donePair.Add(hits[h].Jaez))
                    EmitJaezRebar(main, hits[h].Jaez, hits, emit);

                if (showColumnRebar && hits[h].Aamood > 0 && doneCol.Add(hits[h].Aamood))
                    EmitAamoodRebar(main, hits[h].Aamood, hits, emit);
            }
        }

        /// <summary>
        /// Builds the hit list in two steps: frames that pass StairTouches, then columns attached
        /// at stair-side beam joints. Frames are numbered from 1, and any frame whose bridge calls
        /// throw is skipped.
        /// </summary>
        private static List<Hit> Collect(MainForm main, StairElements stair, double stairWidth, double stairThick)
        {
            var list = new List<Hit>();
            if (main == null || stair == null) return list;

            // Fewer than two stair points yields an empty list, so both public methods return
            // early.
            int nPts = stair.PointNumbers;
            if (nPts < 2) return list;

            int count;
            // If the bridge cannot report a frame count, nothing is drawn instead of the exception
            // reaching the render loop.
            try { count = StructuralModelAnalysisBridge.GetFrameCount(); }
            catch { return list; }
            if (count < 1) return list;

            // Both maps are built once per Collect, before the frame loop, so each frame lookup is
            // a dictionary read.
            var framePair = MapFramesToJaez(main);
            var frameCol = MapFramesToAamood(main);
            // Frames already added are recorded here so AddColumnsAtBeamJoints does not add the
            // same column twice.
            var used = new HashSet<int>();

            for (int f = 1; f <= count; f++)
            {
                try
                {
                    // A frame is kept only when GetFrameVisible returns 0; any other value skips
                    // it.
                    if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0) continue;
                    int ft = StructuralModelAnalysisBridge.GetFrameType(f);
                    // Frame type 2 is handled as a column; every other type goes through the beam
                    // tests and beam box shape.
                    bool column = ft == 2;

                    int j1, j2;
                    double x1, y1, z1, x2, y2, z2;
                    // Frames with a missing joint or with ends closer than 0.1 apart are skipped.
                    if (!TryFrameEnds(f, out j1, out j2, out x1, out y1, out z1, out x2, out y2, out z2)) continue;

                    double b, d;
                    // SectionSize always fills b and d, falling back to 0.30 by 0.40, so the
                    // tolerance checks below always have a size.
                    SectionSize(f, out b, out d);

                    if (!StairTouches(stair, nPts, stairWidth, stairThick, column, b, d, x1, y1, z1, x2, y2, z2))
                        continue;

                    // A beam looks only in the Jaez map and a column only in the Aamood map; the
                    // other index stays 0.
                    int jz = 0, ca = 0;
                    if (!column) framePair.TryGetValue(f, out jz);
                    else frameCol.TryGetValue(f, out ca);

                    list.Add(new Hit
                    {
                        Frame = f,
                        Column = column,
                        Jaez = jz,
                        Aamood = ca,
                        X1 = x1, Y1 = y1, Z1 = z1,
                        X2 = x2, Y2 = y2, Z2 = z2,
                        B = b, D = d,
                        J1 = j1, J2 = j2
                    });
                    used.Add(f);
                }
                catch { }
            }

            // This runs after the main pass because it needs the beam hits' joints to find
            // columns.
            AddColumnsAtBeamJoints(stair, nPts, stairWidth, count, frameCol, list, used);
            return list;
        }

        /// <summary>
        /// Adds visible type-2 frames that StairTouches did not pick, when one of their joints is a
        /// beam-end joint near the stair and their upper end is at that joint's height.
        /// </summary>
        private static void AddColumnsAtBeamJoints(
            StairElements stair, int nPts, double stairWidth, int frameCount,
            Dictionary<int, int> frameToAamood,
            List<Hit> hits, HashSet<int> used)
        {
            // Gathers the end joints of beam hits that lie near a stair point; column hits are
            // ignored as sources.
            var jointNearStair = new HashSet<int>();
            for (int i = 0; i < hits.Count; i++)
            {
                if (hits[i].Column) continue;
                if (hits[i].J1 > 0 && JointNearStair(hits[i].J1, stair, nPts, stairWidth))
                    jointNearStair.Add(hits[i].J1);
                if (hits[i].J2 > 0 && JointNearStair(hits[i].J2, stair, nPts, stairWidth))
                    jointNearStair.Add(hits[i].J2);
            }
            // With no stair-side beam joints there is nothing to attach, so the frame scan is
            // skipped.
            if (jointNearStair.Count == 0) return;

            for (int f = 1; f <= frameCount; f++)
            {
                try
                {
                    if (used.Contains(f)) continue;
                    if (StructuralModelAnalysisBridge.GetFrameType(f) != 2) continue;
                    if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0) continue;

                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);

                    // The first joint is checked before the second; attach stays 0 when neither is
                    // a stair-side beam joint.
                    int attach = 0;
                    if (jointNearStair.Contains(j1)) attach = j1;
                    else if (jointNearStair.Contains(j2)) attach = j2;
                    if (attach == 0) continue;

                    double x1, y1, z1, x2, y2, z2;
                    // This call overwrites j1 and j2 with the same joint numbers and also fills in
                    // the offset end coordinates.
                    if (!TryFrameEnds(f, out j1, out j2, out x1, out y1, out z1, out x2, out y2, out z2))
                        continue;

                    // The column's upper end must lie within 0.35 of the joint's height. Example:
                    // joint at z 3.00 and column from 0.00 to 3.20 gives 0.20, so it is kept; a
                    // column that only starts at that joint and rises to 6.00 gives 3.00 and is
                    // rejected.
                    double topZ = Math.Max(z1, z2);
                    double jointZ = StructuralModelAnalysisBridge.GetZ(attach);
                    if (Math.Abs(topZ - jointZ) > 0.35) continue;

                    double b, d;
                    SectionSize(f, out b, out d);
                    int ca = 0;
                    frameToAamood.TryGetValue(f, out ca);

                    hits.Add(new Hit
                    {
                        Frame = f,
                        Column = true,
                        Aamood = ca,
                        X1 = x1, Y1 = y1, Z1 = z1,
                        X2 = x2, Y2 = y2, Z2 = z2,
                        B = b, D = d,
                        J1 = j1, J2 = j2
                    });
                    used.Add(f);
                }
                catch { }
            }
        }

        /// <summary>
        /// True when any stair point is within a plan radius of half the stair width plus 0.55 and
        /// within 0.85 in height. Example: width 1.2 gives radius 1.15, compared squared (1.3225)
        /// so no square root is needed.
        /// </summary>
        private static bool JointNearStair(int joint, StairElements stair, int nPts, double stairWidth)
        {
            double jx = StructuralModelAnalysisBridge.GetX(joint);
            double jy = StructuralModelAnalysisBridge.GetY(joint);
            double jz = StructuralModelAnalysisBridge.GetZ(joint);
            double hw = 0.5 * stairWidth + 0.55;

            // Stair point arrays are read from index 1 to nPts inclusive, so they are 1-based.
            for (int i = 1; i <= nPts; i++)
            {
                double dx = stair.PointXR[i] - jx, dy = stair.PointYR[i] - jy, dz = stair.PointZR[i] - jz;
                if (dx * dx + dy * dy <= hw * hw && Math.Abs(dz) <= 0.85)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests every stair point against the frame's segment with separate tolerances for columns
        /// and beams, and returns on the first point that passes.
        /// </summary>
        private static bool StairTouches(StairElements stair, int nPts, double stairWidth, double stairThick,
            bool column, double b, double d,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Column plan tolerance is half the larger section side plus 0.35. Example: 0.3 by 0.5
            // gives 0.60. Beam plan tolerance is half the stair width plus half the beam width
            // plus 0.1. Example: width 1.2 and b 0.3 give 0.85.
            double planTol = column
                ? 0.5 * Math.Max(b, d) + 0.35
                : 0.5 * stairWidth + 0.5 * b + 0.1;
            // Beam height tolerance is half depth plus stair thickness plus 0.15. Example: d 0.5
            // and thickness 0.15 give 0.55. Columns use the larger section side here, but the
            // column branch below does not read zTol.
            double zTol = column ? Math.Max(b, d) : 0.5 * d + stairThick + 0.15;

            // A column's height range is widened by 0.2 at each end, so stair points just above or
            // below the column ends still count.
            double loZ = Math.Min(z1, z2) - (column ? 0.2 : 0);
            double hiZ = Math.Max(z1, z2) + (column ? 0.2 : 0);

            for (int i = 1; i <= nPts; i++)
            {
                double px = stair.PointXR[i], py = stair.PointYR[i], pz = stair.PointZR[i];
                double qx, qy, qz, t;
                // q is the closest point on the frame segment to the stair point; the plan and
                // height gaps below are measured from q.
                DistPointSeg(px, py, pz, x1, y1, z1, x2, y2, z2, out qx, out qy, out qz, out t);
                if (t < -0.02 || t > 1.02) continue;

                double plan = Math.Sqrt((px - qx) * (px - qx) + (py - qy) * (py - qy));
                double zd = Math.Abs(pz - qz);

                // Columns are tested in plan only, as long as the stair point lies within the
                // widened height range.
                if (column)
                {
                    if (pz < loZ || pz > hiZ) continue;
                    if (plan <= planTol) return true;
                }
                else
                {
                    // Beams whose ends differ by less than 0.2 in height need both the plan and
                    // the height gap inside their own limits. Sloped beams use the full 3D
                    // distance against the larger of the two limits. Example: 0.85 and 0.55 give a
                    // 0.85 radius.
                    bool horizontal = Math.Abs(z2 - z1) < 0.2;
                    if (horizontal)
                    {
                        if (plan <= planTol && zd <= zTol) return true;
                    }
                    else if (Math.Sqrt(plan * plan + zd * zd) <= Math.Max(planTol, zTol))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Emits longitudinal bars and stirrups of one Jaez entry. All local points are mapped to
        /// world coordinates through one basis built from the entry's first span and first frame,
        /// and each segment is kept only when it passes within 0.85 of a hit with the same Jaez
        /// index.
        /// </summary>
        private static void EmitJaezRebar(MainForm main, int jaezIndex, List<Hit> hits, SegHandler emit)
        {
            // The index must be at least 1 and below the array length, so element 0 is never read
            // and the indexing cannot go past the end.
            if (main.JaezElement == null || jaezIndex < 1 || jaezIndex >= main.JaezElement.Length) return;
            var j = main.JaezElement[jaezIndex];
            if (j == null || j.SpanNumber < 1 || j.SpanBeams == null || j.SpanBeamsNumber == null) return;
            if (j.SpanBeamsNumber[1] < 1) return;

            int frame = j.SpanBeams[1, 1];
            if (frame < 1) return;

            int anystart = 0;
            // anystart is optional; when the array is missing or cannot be read, 0 is passed to
            // the basis builder.
            try { if (j.anystart != null) anystart = j.anystart[1]; } catch { }
            var basis = GlJaezRebarMap.Build(frame, anystart);

            // Longitudinal bars are orange-red and stirrups a darker shade of the same colour.
            float[] mainRgb = { 0.75f, 0.32f, 0.14f };
            float[] stir = { 0.55f, 0.24f, 0.12f };

            int barCount = j.ReinforcementBarNumberD;
            for (int bar = 1; bar <= barCount; bar++)
            {
                try
                {
                    int np = 2;
                    // A bar is a polyline with at least two points; counts of 2 or less, or a
                    // failed read, fall back to a straight two-point bar.
                    try { if (j.ReinforcementPointNumbersD != null && j.ReinforcementPointNumbersD[bar] > 2) np = j.ReinforcementPointNumbersD[bar]; }
                    catch { np = 2; }
                    // Diameters are divided by 1000, so 16 becomes 0.016. Anything under 0.004,
                    // including 0 or a missing value, is replaced by 0.012 so the bar is still
                    // visible.
                    double diamM = j.ReinforcementDiameterD[bar] / 1000.0;
                    if (diamM < 0.004) diamM = 0.012;

                    // A polyline of np points gives np − 1 segments, from p to p + 1.
                    for (int p = 1; p < np; p++)
                    {
                        double x1, y1, z1, x2, y2, z2;
                        GlJaezRebarMap.ToWorld(ref basis, j.ReinforcementPointXRD[bar, p], j.ReinforcementPointYRD[bar, p], j.ReinforcementPointZRD[bar, p], out x1, out y1, out z1);
                        GlJaezRebarMap.ToWorld(ref basis, j.ReinforcementPointXRD[bar, p + 1], j.ReinforcementPointYRD[bar, p + 1], j.ReinforcementPointZRD[bar, p + 1], out x2, out y2, out z2);
                        // Each segment is filtered on its own, so a long bar is cut back to the
                        // parts near the collected frames of this entry.
                        if (!NearHits(hits, jaezIndex, true, x1, y1, z1, x2, y2, z2, 0.85))
                            continue;
                        emit(x1, y1, z1, x2, y2, z2, diamM, BarGL.Kind.Longitudinal, mainRgb);
                    }
                }
                catch { }
            }

            int stirN = j.stirrupsNumber;
            for (int s = 1; s <= stirN; s++)
            {
                try
                {
                    int np = j.stirrupPointNumbers[s];
                    if (np < 2) continue;
                    double diamM = j.stirrupDiameter[s] / 1000.0;
                    if (diamM < 0.004) diamM = 0.008;

                    // Stirrups are closed loops: the last point joins back to point 1, so np
                    // points give np segments. Undersized stirrup diameters fall back to 0.008.
                    for (int p = 1; p <= np; p++)
                    {
                        int p2 = p < np ? p + 1 : 1;
                        double x1, y1, z1, x2, y2, z2;
                        GlJaezRebarMap.ToWorld(ref basis, j.stirrupPointXR[s, p], j.stirrupPointYR[s, p], j.stirrupPointZR[s, p], out x1, out y1, out z1);
                        GlJaezRebarMap.ToWorld(ref basis, j.stirrupPointXR[s, p2], j.stirrupPointYR[s, p2], j.stirrupPointZR[s, p2], out x2, out y2, out z2);
                        if (!NearHits(hits, jaezIndex, true, x1, y1, z1, x2, y2, z2, 0.85))
                            continue;
                        emit(x1, y1, z1, x2, y2, z2, diamM, BarGL.Kind.Stirrup, stir);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Emits vertical bars and stirrups of one Aamood entry. Each bar's plan position is taken
        /// relative to the offset second-joint position of the first frame in its span, and it is
        /// emitted only when its height range overlaps a collected column hit with the same Aamood
        /// index.
        /// </summary>
        private static void EmitAamoodRebar(MainForm main, int aamoodIndex, List<Hit> hits, SegHandler emit)
        {
            if (main.AamoodElement == null || aamoodIndex < 1 || aamoodIndex >= main.AamoodElement.Length) return;
            var a = main.AamoodElement[aamoodIndex];
            if (a == null || a.SpanNumber < 1 || a.SpanBeams == null) return;

            float[] mainRgb = { 0.9f, 0.62f, 0.16f };
            float[] stir = { 0.68f, 0.42f, 0.14f };
            int spanN = a.SpanNumber;

            int barCount = a.ReinforcementBarNumberD;
            for (int bar = 1; bar <= barCount; bar++)
            {
                try
                {
                    int grp = a.ReinforcementInGroupD[bar];
                    // Group numbers count spans in reverse order. Example: spanN 3 and grp 1 give
                    // span 3, and grp 3 gives span 1. Values outside 1..spanN are skipped.
                    int spanInBeam = spanN - grp + 1;
                    if (spanInBeam < 1 || spanInBeam > spanN) continue;
                    int beamFrame = a.SpanBeams[spanInBeam, 1];
                    if (beamFrame < 1) continue;

                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                    // The plan origin is the second joint of that span's frame plus its end-2
                    // offset; bar X and Y are added to it, while bar Z values are used as absolute
                    // heights.
                    double jx = StructuralModelAnalysisBridge.GetX(j2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(beamFrame);
                    double jy = StructuralModelAnalysisBridge.GetY(j2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(beamFrame);

                    double x1 = jx + a.ReinforcementPointXRD[bar, 1];
                    double y1 = jy + a.ReinforcementPointYRD[bar, 1];
                    double z1 = a.ReinforcementPointZRD[bar, 1];
                    double z2 = a.ReinforcementPointZRD[bar, 2];
                    // Only the first two Z values of a bar are read, so each column bar is emitted
                    // as one straight vertical segment from z1 to z2.
                    if (!ColumnZOverlaps(hits, aamoodIndex, z1, z2))
                        continue;

                    double diamM = a.ReinforcementDiameterD[bar] / 1000.0;
                    if (diamM < 0.004) diamM = 0.012;
                    emit(x1, y1, z1, x1, y1, z2, diamM, BarGL.Kind.Longitudinal, mainRgb);
                }
                catch { }
            }

            int stirN = a.stirrupsNumber;
            for (int s = 1; s <= stirN; s++)
            {
                try
                {
                    int np = a.stirrupPointNumbers[s];
                    if (np < 2) continue;
                    // Stirrups store their span index the same reversed way as bar groups, and are
                    // placed relative to the same second-joint origin.
                    int spanInBeam = a.stirrupInSpan[s];
                    int spanIdx = spanN - spanInBeam + 1;
                    if (spanIdx < 1 || spanIdx > spanN) continue;
                    int beamFrame = a.SpanBeams[spanIdx, 1];
                    if (beamFrame < 1) continue;

                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                    double jx = StructuralModelAnalysisBridge.GetX(j2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(beamFrame);
                    double jy = StructuralModelAnalysisBridge.GetY(j2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(beamFrame);

                    double z1 = a.stirrupPointZR[s, 1];
                    // A stirrup is tested by its first point's height alone, as a zero-length
                    // range; the whole loop is then emitted without any per-segment distance
                    // filter.
                    if (!ColumnZOverlaps(hits, aamoodIndex, z1, z1))
                        continue;

                    double diamM = a.stirrupDiameter[s] / 1000.0;
                    if (diamM < 0.004) diamM = 0.008;

                    for (int p = 1; p <= np; p++)
                    {
                        int p2 = p < np ? p + 1 : 1;
                        emit(
                            jx + a.stirrupPointXR[s, p], jy + a.stirrupPointYR[s, p], a.stirrupPointZR[s, p],
                            jx + a.stirrupPointXR[s, p2], jy + a.stirrupPointYR[s, p2], a.stirrupPointZR[s, p2],
                            diamM, BarGL.Kind.Stirrup, stir);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Overlap test of the interval [z1, z2] against each column hit of this Aamood, with the
        /// column widened by 0.35 at both ends. Example: column 0.0–3.0 becomes −0.35–3.35, so a
        /// bar spanning 3.2–6.0 passes.
        /// </summary>
        private static bool ColumnZOverlaps(List<Hit> hits, int aamood, double z1, double z2)
        {
            double loB = Math.Min(z1, z2), hiB = Math.Max(z1, z2);
            for (int i = 0; i < hits.Count; i++)
            {
                if (!hits[i].Column || hits[i].Aamood != aamood) continue;
                double loC = Math.Min(hits[i].Z1, hits[i].Z2) - 0.35;
                double hiC = Math.Max(hits[i].Z1, hits[i].Z2) + 0.35;
                if (hiB >= loC && loB <= hiC) return true;
            }
            return false;
        }

        /// <summary>
        /// With jaez true, only beam hits with Jaez equal to member are compared; with false, only
        /// column hits with Aamood equal to member. Returns on the first hit within tol.
        /// </summary>
        private static bool NearHits(List<Hit> hits, int member, bool jaez,
            double x1, double y1, double z1, double x2, double y2, double z2, double tol)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                if (jaez && (hits[i].Column || hits[i].Jaez != member)) continue;
                if (!jaez && (!hits[i].Column || hits[i].Aamood != member)) continue;
                double d = SegSegDist(x1, y1, z1, x2, y2, z2, hits[i].X1, hits[i].Y1, hits[i].Z1, hits[i].X2, hits[i].Y2, hits[i].Z2);
                if (d <= tol) return true;
            }
            return false;
        }

        /// <summary>
        /// Shortest distance between segment AB and segment CD. s is the parameter along AB and t
        /// along CD, both kept in [0, 1]. Example: (0,0,0)-(1,0,0) against (0,1,0)-(1,1,0) is
        /// parallel, so den is 0, s = 0 and t = E / C = 0, giving distance 1.
        /// </summary>
        private static double SegSegDist(
            double ax, double ay, double az, double bx, double by, double bz,
            double cx, double cy, double cz, double dx, double dy, double dz)
        {
            double ux = bx - ax, uy = by - ay, uz = bz - az;
            double vx = dx - cx, vy = dy - cy, vz = dz - cz;
            double wx = ax - cx, wy = ay - cy, wz = az - cz;
            double A = ux * ux + uy * uy + uz * uz;
            double B = ux * vx + uy * vy + uz * vz;
            double C = vx * vx + vy * vy + vz * vz;
            double D = ux * wx + uy * wy + uz * wz;
            double E = vx * wx + vy * wy + vz * wz;
            double den = A * C - B * B;
            double s, t;
            // Segments shorter than about 1e-6 are treated as points, so A or C is never used as a
            // divisor when it is near zero.
            if (A < 1e-12 && C < 1e-12) { s = 0; t = 0; }
            else if (A < 1e-12) { s = 0; t = Clamp01(E / C); }
            else if (C < 1e-12) { t = 0; s = Clamp01(-D / A); }
            else
            {
                // Nearly parallel segments (den ≤ 1e-10) fix s at 0 and solve for t only, avoiding
                // division by a near-zero determinant.
                s = den > 1e-10 ? Clamp01((B * E - C * D) / den) : 0;
                t = (B * s + E) / C;
                // When t falls outside CD it is clamped to that end, and s is solved again for the
                // closest point on AB to that endpoint.
                if (t < 0)
                {
                    t = 0;
                    s = Clamp01(-D / A);
                }
                else if (t > 1)
                {
                    t = 1;
                    s = Clamp01((B - D) / A);
                }
            }
            double px = ax + s * ux - (cx + t * vx);
            double py = ay + s * uy - (cy + t * vy);
            double pz = az + s * uz - (cz + t * vz);
            return Math.Sqrt(px * px + py * py + pz * pz);
        }

        private static double Clamp01(double v) { return v < 0 ? 0 : (v > 1 ? 1 : v); }

        /// <summary>
        /// Maps each frame number to the first Jaez index whose spans list it. Later entries that
        /// list the same frame do not replace it. Indices run from 1 and stop at both Jaez.Number
        /// and the array length.
        /// </summary>
        private static Dictionary<int, int> MapFramesToJaez(MainForm main)
        {
            var map = new Dictionary<int, int>();
            if (main.JaezElement == null) return map;

            int maxJ = Jaez.Number;
            for (int jIdx = 1; jIdx <= maxJ && jIdx < main.JaezElement.Length; jIdx++)
            {
                var j = main.JaezElement[jIdx];
                if (j == null || j.SpanNumber < 1 || j.SpanBeams == null || j.SpanBeamsNumber == null) continue;
                for (int sp = 1; sp <= j.SpanNumber; sp++)
                {
                    int fc = 0;
                    // A span whose frame count cannot be read is skipped instead of ending the
                    // whole entry.
                    try { fc = j.SpanBeamsNumber[sp]; } catch { continue; }
                    for (int fr = 1; fr <= fc; fr++)
                    {
                        try
                        {
                            int f = j.SpanBeams[sp, fr];
                            if (f > 0 && !map.ContainsKey(f)) map[f] = jIdx;
                        }
                        catch { }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Same mapping as MapFramesToJaez, for Aamood entries, so a column frame resolves to the
        /// first entry that lists it.
        /// </summary>
        private static Dictionary<int, int> MapFramesToAamood(MainForm main)
        {
            var map = new Dictionary<int, int>();
            if (main.AamoodElement == null) return map;

            int maxA = Aamood.Number;
            for (int aIdx = 1; aIdx <= maxA && aIdx < main.AamoodElement.Length; aIdx++)
            {
                var a = main.AamoodElement[aIdx];
                if (a == null || a.SpanNumber < 1 || a.SpanBeams == null || a.SpanBeamsNumber == null) continue;
                for (int sp = 1; sp <= a.SpanNumber; sp++)
                {
                    int fc = 0;
                    try { fc = a.SpanBeamsNumber[sp]; } catch { continue; }
                    for (int fr = 1; fr <= fc; fr++)
                    {
                        try
                        {
                            int f = a.SpanBeams[sp, fr];
                            if (f > 0 && !map.ContainsKey(f)) map[f] = aIdx;
                        }
                        catch { }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Returns the frame's end points as joint coordinates plus the frame's per-end offsets.
        /// Returns false when either joint number is below 1, or when the ends are no more than 0.1
        /// apart, compared squared against 0.01.
        /// </summary>
        private static bool TryFrameEnds(int frame,
            out int j1, out int j2,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2)
        {
            j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
            j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
            x1 = y1 = z1 = x2 = y2 = z2 = 0;
            if (j1 < 1 || j2 < 1) return false;

            x1 = StructuralModelAnalysisBridge.GetX(j1) + StructuralModelAnalysisBridge.GetFrameDeltaX1(frame);
            y1 = StructuralModelAnalysisBridge.GetY(j1) + StructuralModelAnalysisBridge.GetFrameDeltaY1(frame);
            z1 = StructuralModelAnalysisBridge.GetZ(j1) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(frame);
            x2 = StructuralModelAnalysisBridge.GetX(j2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(frame);
            y2 = StructuralModelAnalysisBridge.GetY(j2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(frame);
            z2 = StructuralModelAnalysisBridge.GetZ(j2) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(frame);

            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return dx * dx + dy * dy + dz * dz > 0.01;
        }

        /// <summary>
        /// Width starts at 0.30 and depth at 0.40. Each is replaced only by a section value of at
        /// least 0.05 after DimM. Width tries B, then BF. Depth tries Depth, Height, D, then HT in
        /// that order.
        /// </summary>
        private static void SectionSize(int frame, out double b, out double d)
        {
            b = 0.30;
            d = 0.40;
            try
            {
                int secId = StructuralModelAnalysisBridge.GetFrameSection(frame);
                StructuralSection sec;
                // A section id with no stored section leaves the defaults unchanged.
                if (!SectionStoreAccess.TryGetSection(secId, out sec) || sec == null) return;
                double bb = DimM(sec.B);
                if (bb < 0.05) bb = DimM(sec.BF);
                double dd = DimM(sec.Depth);
                if (dd < 0.05) dd = DimM(sec.Height);
                if (dd < 0.05) dd = DimM(sec.D);
                if (dd < 0.05) dd = DimM(sec.HT);
                if (bb >= 0.05) b = bb;
                if (dd >= 0.05) d = dd;
            }
            catch { }
        }

        /// <summary>
        /// Values above 5 are divided by 1000, so 300 becomes 0.3 while 0.3 stays 0.3. Negative
        /// values become 0, which the callers then reject against 0.05.
        /// </summary>
        private static double DimM(double v)
        {
            if (v > 5) return v / 1000.0;
            return v < 0 ? 0 : v;
        }

        /// <summary>
        /// Fills one beam box and grows the bounds by its eight corners.
        /// </summary>
        private static void DrawBeamBox(Hit h, ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ)
        {
            double[] xs, ys, zs;
            BeamCorners(h, out xs, out ys, out zs);
            Grow(xs, ys, zs, ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ);
            Quads(xs, ys, zs);
        }

        private static void DrawColumnBox(Hit h, ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ)
        {
            double[] xs, ys, zs;
            ColumnCorners(h, out xs, out ys, out zs);
            Grow(xs, ys, zs, ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ);
            Quads(xs, ys, zs);
        }

        private static void DrawBeamBoxEdges(Hit h)
        {
            double[] xs, ys, zs;
            BeamCorners(h, out xs, out ys, out zs);
            Wire(xs, ys, zs);
        }

        private static void DrawColumnBoxEdges(Hit h)
        {
            double[] xs, ys, zs;
            ColumnCorners(h, out xs, out ys, out zs);
            Wire(xs, ys, zs);
        }

        /// <summary>
        /// Builds eight corners, four at each end. The width direction is the plan normal (−dy,
        /// dx)/len; when the frame has no plan length it falls back to the X axis.
        /// </summary>
        private static void BeamCorners(Hit h, out double[] xs, out double[] ys, out double[] zs)
        {
            double dx = h.X2 - h.X1, dy = h.Y2 - h.Y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            double px = 1, py = 0;
            if (len > 1e-6) { px = -dy / len; py = dx / len; }

            // For a level beam the frame line is the top face. For a sloped one it is mid-depth.
            // Example: z 3.0 and D 0.5 give top 3.0 and bottom 2.5 when level, and top 3.25 and
            // bottom 2.75 when sloped.
            bool horiz = Math.Abs(h.Z2 - h.Z1) < 0.05;
            double z1 = horiz ? h.Z1 : h.Z1 + h.D * 0.5;
            double z2 = horiz ? h.Z2 : h.Z2 + h.D * 0.5;
            double hb = h.B * 0.5;

            xs = new double[8]; ys = new double[8]; zs = new double[8];
            EndSection(h.X1, h.Y1, z1, px, py, hb, h.D, xs, ys, zs, 0);
            EndSection(h.X2, h.Y2, z2, px, py, hb, h.D, xs, ys, zs, 4);
        }

        /// <summary>
        /// Writes one end's rectangle at offset o: plus-side top, minus-side top, minus-side
        /// bottom, plus-side bottom. Quads and Wire depend on this corner order.
        /// </summary>
        private static void EndSection(double x, double y, double zTop, double px, double py, double hb, double d,
            double[] xs, double[] ys, double[] zs, int o)
        {
            xs[o] = x + px * hb; ys[o] = y + py * hb; zs[o] = zTop;
            xs[o + 1] = x - px * hb; ys[o + 1] = y - py * hb; zs[o + 1] = zTop;
            xs[o + 2] = x - px * hb; ys[o + 2] = y - py * hb; zs[o + 2] = zTop - d;
            xs[o + 3] = x + px * hb; ys[o + 3] = y + py * hb; zs[o + 3] = zTop - d;
        }

        /// <summary>
        /// The column box is centred on the midpoint in plan of its two ends and extends from its
        /// lower to its upper end. Its rectangle is turned by the frame's rotate angle, converted
        /// from degrees to radians; if that call throws, the angle is 0.
        /// </summary>
        private static void ColumnCorners(Hit h, out double[] xs, out double[] ys, out double[] zs)
        {
            double ang = 0;
            try { ang = StructuralModelAnalysisBridge.GetFrameRotateAngle(h.Frame) * Math.PI / 180.0; }
            catch { }
            double cos = Math.Cos(ang), sin = Math.Sin(ang);
            // u runs along the B side and v along the D side, so hb and hd are half-widths in
            // those rotated directions.
            double ux = cos, uy = sin;
            double vx = -sin, vy = cos;

            double cx = 0.5 * (h.X1 + h.X2), cy = 0.5 * (h.Y1 + h.Y2);
            double zLo = Math.Min(h.Z1, h.Z2), zHi = Math.Max(h.Z1, h.Z2);
            double hb = h.B * 0.5, hd = h.D * 0.5;

            xs = new double[8]; ys = new double[8]; zs = new double[8];
            // Corners 0–3 form the top ring and 4–7 the bottom ring, in the same order, so corner
            // i sits directly above corner i + 4.
            PlanSection(cx, cy, zHi, ux, uy, vx, vy, hb, hd, xs, ys, zs, 0);
            PlanSection(cx, cy, zLo, ux, uy, vx, vy, hb, hd, xs, ys, zs, 4);
        }

        private static void PlanSection(double cx, double cy, double z, double ux, double uy,
            double vx, double vy, double hb, double hd,
            double[] xs, double[] ys, double[] zs, int o)
        {
            xs[o] = cx + ux * hb + vx * hd; ys[o] = cy + uy * hb + vy * hd; zs[o] = z;
            xs[o + 1] = cx - ux * hb + vx * hd; ys[o + 1] = cy - uy * hb + vy * hd; zs[o + 1] = z;
            xs[o + 2] = cx - ux * hb - vx * hd; ys[o + 2] = cy - uy * hb - vy * hd; zs[o + 2] = z;
            xs[o + 3] = cx + ux * hb - vx * hd; ys[o + 3] = cy + uy * hb - vy * hd; zs[o + 3] = z;
        }

        /// <summary>
        /// Draws six faces: the first ring, the second ring with its order reversed (4,7,6,5), and
        /// four sides that each join ring edge i, i+1 to i+4, i+5.
        /// </summary>
        private static void Quads(double[] xs, double[] ys, double[] zs)
        {
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Quad(xs, ys, zs, 0, 1, 2, 3);
            Quad(xs, ys, zs, 4, 7, 6, 5);
            Quad(xs, ys, zs, 0, 4, 5, 1);
            Quad(xs, ys, zs, 1, 5, 6, 2);
            Quad(xs, ys, zs, 2, 6, 7, 3);
            Quad(xs, ys, zs, 3, 7, 4, 0);
            Tao.OpenGl.Gl.glEnd();
        }

        private static void Quad(double[] xs, double[] ys, double[] zs, int a, int b, int c, int d)
        {
            Vertex(xs[a], ys[a], zs[a]);
            Vertex(xs[b], ys[b], zs[b]);
            Vertex(xs[c], ys[c], zs[c]);
            Vertex(xs[d], ys[d], zs[d]);
        }

        /// <summary>
        /// Draws the twelve box edges: for each of the four ring edges, its edge on the first ring,
        /// its edge on the second ring, and the link between the two rings.
        /// </summary>
        private static void Wire(double[] xs, double[] ys, double[] zs)
        {
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINES);
            for (int e = 0; e < 4; e++)
            {
                int e2 = (e + 1) % 4;
                Vertex(xs[e], ys[e], zs[e]); Vertex(xs[e2], ys[e2], zs[e2]);
                Vertex(xs[e + 4], ys[e + 4], zs[e + 4]); Vertex(xs[e2 + 4], ys[e2 + 4], zs[e2 + 4]);
                Vertex(xs[e], ys[e], zs[e]); Vertex(xs[e + 4], ys[e + 4], zs[e + 4]);
            }
            Tao.OpenGl.Gl.glEnd();
        }

        /// <summary>
        /// The model is drawn Z-up, but the GL scene is Y-up: model Z goes to GL Y, and model Y is
        /// negated into GL Z. Values are narrowed to float.
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            Tao.OpenGl.Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }

        /// <summary>
        /// Widens the running min/max bounds, which are kept in model axes and not GL axes, by
        /// every given corner.
        /// </summary>
        private static void Grow(double[] xs, double[] ys, double[] zs,
            ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ)
        {
            for (int i = 0; i < xs.Length; i++)
            {
                if (xs[i] < minX) minX = xs[i];
                if (ys[i] < minY) minY = ys[i];
                if (zs[i] < minZ) minZ = zs[i];
                if (xs[i] > maxX) maxX = xs[i];
                if (ys[i] > maxY) maxY = ys[i];
                if (zs[i] > maxZ) maxZ = zs[i];
            }
        }

        /// <summary>
        /// Projects the point onto the segment with the parameter t clamped to [0, 1], and returns
        /// the distance and the closest point q. Example: point (0.5, 1, 0) against (0,0,0)-(1,0,0)
        /// gives t 0.5, q (0.5, 0, 0) and distance 1. A near-zero-length segment returns its first
        /// end.
        /// </summary>
        private static double DistPointSeg(double px, double py, double pz,
            double x1, double y1, double z1, double x2, double y2, double z2,
            out double qx, out double qy, out double qz, out double t)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            double len2 = dx * dx + dy * dy + dz * dz;
            if (len2 < 1e-12) { t = 0; qx = x1; qy = y1; qz = z1; }
            else
            {
                t = ((px - x1) * dx + (py - y1) * dy + (pz - z1) * dz) / len2;
                if (t < 0) t = 0; else if (t > 1) t = 1;
                qx = x1 + t * dx; qy = y1 + t * dy; qz = z1 + t * dz;
            }
            double ex = px - qx, ey = py - qy, ez = pz - qz;
            return Math.Sqrt(ex * ex + ey * ey + ez * ez);
        }
    }
}
