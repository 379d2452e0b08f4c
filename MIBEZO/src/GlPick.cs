/*
 * Picks model elements under the mouse in the OpenGL viewport, and selects them with a rubber-band
 * rectangle. TryHit builds one world pick ray, from the current GL matrices or else from the
 * Camara fields. It then runs a chain of testers over the same Hit: ray tests against drawn faces,
 * the enhanced mesh, openings and railings, and screen-space distance tests against projected
 * frame, link, cable and shell-edge lines and joints. Model (DRADEREX) points always enter GL as
 * (X, Z, -Y), and every ray, projection and bounds step depends on that mapping. The plane helpers
 * turn a cursor position back into DRADEREX coordinates. All methods read the GL matrices of the
 * current context, so they must run with the viewport's context current and its view set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;
using ShadowEngine;

namespace MIBEZO
{
    /// <summary>
    /// Compatibility hit-testing matching PlotPoint_Joint / PlotPoint_Frame / PlotShell / PlotArchEntity (FillPolygon).
    /// </summary>
    public static class GlPick
    {
        /// <summary>
        /// Scratch set of enhanced-mesh owners whose bounds the ray crosses.
        /// TryHitEnhancedArchitecture clears and refills it for each material and reads it only
        /// inside that loop. Because the set is static and shared, two pick calls must not run at
        /// the same time.
        /// </summary>
        private static readonly HashSet<int> _pickOwnersHit = new HashSet<int>();

        /// <summary>
        /// Element category of a pick; None means nothing was picked and is what TryHit's return
        /// value tests.
        /// </summary>
        public enum Kind
        {
            None = 0,
            Frame = 1,
            Shell = 2,
            ArchWall = 3,
            Door = 4,
            Window = 5,
            Opening = 6,
            Stair = 7,
            Roof = 8,
            Joint = 9,
            Railing = 10,
            Link = 11,
            Cable = 12
        }

        /// <summary>
        /// Result of one pick. Kind and Index identify the element. Dist is only comparable between
        /// candidates that went through Consider, because some paths store pixel distances or fixed
        /// values in it.
        /// </summary>
        public struct Hit
        {
            public Kind Kind;
            /// <summary>
            /// 1-based element number in the store for the Kind. For Door, Window and Opening it is
            /// the opening instance index.
            /// </summary>
            public int Index;
            /// <summary>
            /// For depth-ordered hits this is the distance along the normalized ray. A link or
            /// cable preference stores a pixel distance here, joints store 0, and an edge-only
            /// shell hit stores 0.05.
            /// </summary>
            public float Dist;
            /// <summary>World-space hit point.</summary>
            public float GlX;
            /// <summary>
            /// Vertical GL axis, which holds the DRADEREX height; GlZ holds the negated DRADEREX Y.
            /// Only Consider and the overlay centerline path write these three. The link, cable and
            /// shell-edge paths leave them as they were, and a joint hit replaces the whole struct,
            /// so its coordinates are zero.
            /// </summary>
            public float GlY;
            public float GlZ;
            /// <summary>1-based shell edge when Kind==Shell (INFORMAÇÕESSHELL EdgeNumber).</summary>
            public int EdgeIndex;
        }

        /// <summary>
        /// Tests depth-ordered candidates first and screen-space preferences after them, then lets
        /// a joint override the result. The order of the steps decides priority: moving a tester
        /// earlier or later changes which element wins when several lie under the cursor. Returns
        /// true when any kind was found.
        /// </summary>
        public static bool TryHit(int mouseX, int mouseY, int viewW, int viewH, out Hit hit)
        {
            // Dist starts at float.MaxValue so that the first candidate Consider accepts always
            // wins.
            hit = new Hit { Kind = Kind.None, Dist = float.MaxValue };
            // A viewport narrower or shorter than 2 pixels cannot map the cursor, so nothing is
            // picked.
            if (viewW < 2 || viewH < 2) return false;

            float ox, oy, oz, dx, dy, dz;
            // The ray read from the current GL matrices is tried first. BuildRay reconstructs a
            // ray from the camera fields only when reading or unprojecting those matrices fails.
            if (!BuildRayFromGl(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);

            // Joints first (POINT clicks at node)
            Hit jh;
            // Joints are measured here but applied at the very end of both branches. A joint
            // within 7 pixels therefore beats every surface, frame, link or cable hit, whatever
            // its depth.
            bool hitJ = TryHitJointScreen(mouseX, mouseY, out jh);

            // Structural line diagrams use the centerline pick path.
            if (GlAnalysisDiagram.IsActive || GlLoads.IsActive)
            {
                // Frames use displaced joint positions only when an analysis diagram is active and
                // DrawDiagram is 3, the same rule the joint test uses.
                bool diagramFrameGlClient = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
                // With overlayLines true, a frame within 6 pixels overwrites hit outright instead
                // of competing by depth. The shell, edge, link and cable steps that follow can
                // still replace it.
                TryHitFrameCenterlinesScreen(mouseX, mouseY, ox, oy, oz, dx, dy, dz, diagramFrameGlClient, 6f, true, ref hit);
                TryHitDiagramShells(ox, oy, oz, dx, dy, dz, ref hit);
                TryHitShellEdges(mouseX, mouseY, ref hit);
                TryPreferLinkCenterline(mouseX, mouseY, ref hit);
                TryPreferCableCenterline(mouseX, mouseY, ref hit);
                // In diagram mode this is the last step, so a nearby joint replaces whatever the
                // other testers chose.
                if (hitJ) hit = jh;
                return hit.Kind != Kind.None;
            }

            // Enhanced mesh selection when soup architecture is skipped.
            bool skipSoupPick = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.SkipSoupArchitecture;
            MIBEZO.OpenGL.Enhanced.EnhancedArchMesh enhancedMeshForFrameSkip = null;
            // When soup architecture is skipped, the enhanced mesh triangles are tested here, and
            // the soup wall, stair and roof loops below are turned off through soupFrameRender.
            if (skipSoupPick)
            {
                // The cached mesh is kept so the slab check below can ask whether slabs are drawn
                // from it.
                enhancedMeshForFrameSkip = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryGet();
                TryHitEnhancedArchitecture(ox, oy, oz, dx, dy, dz, ref hit);
            }

            // Railings and wall openings are tested in every non-diagram mode, regardless of
            // preview scope or soup setting.
            TryHitRailings(ox, oy, oz, dx, dy, dz, ref hit);
            TryHitOpenings(ox, oy, oz, dx, dy, dz, ref hit);
            // True when soup architecture is not skipped. It gates the soup wall, stair and roof
            // loops as well as being named for frames.
            bool soupFrameRender = !skipSoupPick;
            // False only when four things hold: soup is skipped, frames and slabs do not use soup,
            // the enhanced mesh exists, and it has slab triangles. In that case the shell loop
            // skips faces that the enhanced slabs already cover.
            bool soupSlabRender = !(skipSoupPick && !MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup
                                && enhancedMeshForFrameSkip != null
                                && enhancedMeshForFrameSkip.HasTriangles(
                                    MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab));

            // Soup walls, shells, stairs and roofs are ray-tested only in full preview. Outside
            // it, only railings, openings, frames, shell edges, links, cables and joints take
            // part.
            if (GlPreviewScope.IsFull)
            {
                if (soupFrameRender)
                {
                    for (int i = 1; i <= SurfaceArchWall.Number; i++)
                    {
                        // A nonzero Visible marks a hidden face. In every surface loop of this
                        // class, only faces with Visible 0 are tested.
                        if (SurfaceArchWall.Visible[i] != 0) continue;
                        int ty = SurfaceArchWall.Texture[i];
                        if (ty == 1 || ty == 2) continue; // Door / Window — handled in TryHitOpenings

                        float tHit;
                        if (!RayHitPoly(i, SurfaceArchWall.PointNumbers[i],
                            SurfaceArchWall.XReal, SurfaceArchWall.YReal, SurfaceArchWall.ZReal,
                            ox, oy, oz, dx, dy, dz, out tHit))
                            continue;

                        // The face's owning arch wall. Faces without a positive owner are ignored,
                        // and a hit is reported against the wall number, not the face number.
                        int arch = SurfaceArchWall.InShellArch[i];
                        if (arch <= 0) continue;
                        if (!GlVisibility.IsArchWallPickable(arch)) continue;
                        if (!PassesSectionBoxElementFilter(Kind.ArchWall, arch)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(arch)) continue;

                        Consider(ref hit, Kind.ArchWall, arch, tHit, ox, oy, oz, dx, dy, dz);
                    }
                }

                // Shell faces are tested whatever the soup setting, subject to the slab exclusion
                // below. The reported index is the owning shell from InShell.
                for (int i = 1; i <= SurfaceShell.Number; i++)
                {
                    if (SurfaceShell.Visible[i] != 0) continue;
                    int shell = SurfaceShell.InShell[i];
                    if (!GlVisibility.IsShellPickable(shell)) continue;
                    if (!PassesSectionBoxElementFilter(Kind.Shell, shell)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shell)) continue;

                    if (!soupSlabRender)
                    {
                        // Face type codes: 1 and 4 are skipped as openings. Type 2 is skipped only
                        // when the enhanced Slab submesh has owner bounds for this shell, because
                        // TryHitEnhancedArchitecture already tested those triangles.
                        int st = SurfaceShell.Type[i];
                        if (st == 1 || st == 4) continue; // openings
                        if (st == 2)
                        {
                            // The cache is queried per face. A null mesh or a missing Slab submesh
                            // leaves the face pickable.
                            var em = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryGet();
                            if (em != null && em.Submeshes.TryGetValue(
                                    MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab, out var sub) &&
                                sub != null && sub.OwnerBounds != null && sub.OwnerBounds.ContainsKey(shell))
                                continue;
                        }
                    }

                    float tHit;
                    if (!RayHitPoly(i, SurfaceShell.PointNumbers[i],
                        SurfaceShell.XReal, SurfaceShell.YReal, SurfaceShell.ZReal,
                        ox, oy, oz, dx, dy, dz, out tHit))
                        continue;

                    Consider(ref hit, Kind.Shell, shell, tHit, ox, oy, oz, dx, dy, dz);
                }

                if (soupFrameRender)
                {
                    for (int i = 1; i <= SurfaceStair.Number; i++)
                    {
                        if (SurfaceStair.Visible[i] != 0) continue;
                        int st = SurfaceStair.InStair[i];
                        // InStair must be a valid 1-based stair number. Owners out of range are
                        // skipped before the filters, which look the stair up by that number.
                        if (st <= 0 || st > Stair.Number) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Stair, st)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(st)) continue;
                        if (!GlVisibility.IsStairPickable(st)) continue;

                        float tHit;
                        if (!RayHitPoly(i, SurfaceStair.PointNumbers[i],
                            SurfaceStair.XReal, SurfaceStair.YReal, SurfaceStair.ZReal,
                            ox, oy, oz, dx, dy, dz, out tHit))
                            continue;

                        Consider(ref hit, Kind.Stair, st, tHit, ox, oy, oz, dx, dy, dz);
                    }
                }

                if (soupFrameRender)
                {
                    for (int i = 1; i <= SurfaceRoof.Number; i++)
                    {
                        if (SurfaceRoof.Visible[i] != 0) continue;
                        int ro = SurfaceRoof.InRoof[i];
                        // Same range rule for roofs: the owner must lie in 1..Roof.Number.
                        if (ro <= 0 || ro > Roof.Number) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Roof, ro)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneRoofFilter(ro)) continue;
                        if (!GlVisibility.IsRoofPickable(ro)) continue;

                        float tHit;
                        if (!RayHitPoly(i, SurfaceRoof.PointNumbers[i],
                            SurfaceRoof.XReal, SurfaceRoof.YReal, SurfaceRoof.ZReal,
                            ox, oy, oz, dx, dy, dz, out tHit))
                            continue;

                        Consider(ref hit, Kind.Roof, ro, tHit, ox, oy, oz, dx, dy, dz);
                    }
                }
            }

            // Schematic frame lines: centerlines only. Otherwise drawn sections
            // (SurfaceFrame path) + centerline fallback in screen space.
            if (GlSchematicView.UseFrameLines)
            {
                // With overlayLines true and a 6-pixel capture, a frame centerline near the cursor
                // overwrites any wall, shell, stair, roof, opening or railing hit gathered above,
                // whatever its depth.
                TryHitFrameCenterlinesScreen(mouseX, mouseY, ox, oy, oz, dx, dy, dz, false, 6f, true, ref hit);
            }
            else
            {
                // Drawn frame section faces. The reported index is the frame number from InFrame,
                // so all faces of one frame compete as the same element.
                for (int i = 1; i <= SurfaceFrame.Number; i++)
                {
                    if (SurfaceFrame.Visible[i] != 0) continue;
                    int frIdx = SurfaceFrame.InFrame[i];
                    if (!GlVisibility.IsFramePickable(frIdx)) continue;
                    if (!PassesSectionBoxElementFilter(Kind.Frame, frIdx)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(frIdx)) continue;
                    // Framing drawn by the enhanced mesh: skip the drawn-section pick and let
                    // the centerline fallback below claim the click.
                    if (skipSoupPick && !MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
                    {
                        // The mesh is fetched per face. When it is missing or has no
                        // StructuralFrame triangles, the drawn face is still tested.
                        var em = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryGet();
                        if (em != null && em.HasTriangles(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame))
                            continue;
                    }

                    float fr;
                    // Shape-aware test that returns the nearest ray distance over the quads built
                    // for this face.
                    if (!TryHitDrawnFrameFace(i, frIdx, ox, oy, oz, dx, dy, dz, out fr))
                        continue;

                    // Consider orders by depth, so the nearest drawn face among frames and the
                    // surfaces above wins. When no frame face won, the 4-pixel centerline fallback
                    // competes through Consider by ray distance instead of overwriting.
                    Consider(ref hit, Kind.Frame, frIdx, fr, ox, oy, oz, dx, dy, dz);
                }

                // Centerline fallback only when the drawn section did not hit.
                if (hit.Kind != Kind.Frame)
                    TryHitFrameCenterlinesScreen(mouseX, mouseY, ox, oy, oz, dx, dy, dz, false, 4f, false, ref hit);
            }

            // Shell edge hints (INFORMAÇÕESSHELL EdgeNumber) — before centerline preference
            TryHitShellEdges(mouseX, mouseY, ref hit);

            // Links are preferred first, then cables. The cable step also accepts a Link result,
            // so a cable within 6 pixels replaces a link chosen just before it.
            TryPreferLinkCenterline(mouseX, mouseY, ref hit);
            TryPreferCableCenterline(mouseX, mouseY, ref hit);

            // A joint within 7 pixels wins over everything, with Dist 0 and zero GL coordinates.
            if (hitJ)
                hit = jh;

            return hit.Kind != Kind.None;
        }

        /// <summary>
        /// LINEOFLINK selects the link even when its endpoint joint nodes overlap
        /// another link or a pinned frame at the same screen position. Only explicit link centerlines may
        /// claim this preference; ordinary frame edits keep the normal nearest-hit ordering.
        /// </summary>
        private static void TryPreferLinkCenterline(int mouseX, int mouseY, ref Hit hit)
        {
            // Only an empty or Frame result may be replaced. Walls, shells, openings and other
            // kinds found by depth keep priority over links.
            if (hit.Kind != Kind.None && hit.Kind != Kind.Frame) return;
            if (LinkElementStoreAccess.Count <= 0) return;

            double[] model, proj;
            int[] viewport;
            if (!GetGlMatrices(out model, out proj, out viewport)) return;

            // Capture radius in client pixels. The <= test below lets a later link at exactly the
            // same distance replace an earlier one.
            const float pickPx = 6f;
            float bestDist = pickPx;
            int bestIndex = 0;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
            {
                StructuralLinkElement e;
                // Missing entries and links with nonzero Visible are skipped, like hidden faces
                // elsewhere.
                if (!LinkElementStoreAccess.TryGet(i, out e) || e == null || e.Visible != 0)
                    continue;
                int ji = e.JointI;
                int jj = e.JointJ;
                // Both end joints must be valid 1-based joint numbers and distinct; a link with ji
                // == jj has no centerline to measure.
                if (ji < 1 || jj < 1 || ji > nJ || jj > nJ || ji == jj) continue;
                if (!PassesSectionBoxElementFilter(Kind.Link, i)) continue;

                float sx, sy, ex, ey;
                // If either endpoint fails to project, for example because it lies outside the
                // depth range, the whole link is dropped from this test.
                if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(ji),
                        StructuralModelAnalysisBridge.GetY(ji), StructuralModelAnalysisBridge.GetZ(ji), model, proj, viewport, out sx, out sy)) continue;
                if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(jj),
                        StructuralModelAnalysisBridge.GetY(jj), StructuralModelAnalysisBridge.GetZ(jj), model, proj, viewport, out ex, out ey)) continue;

                float d = DistPointToSegment2d(mouseX, mouseY, sx, sy, ex, ey);
                if (d <= bestDist)
                {
                    bestDist = d;
                    bestIndex = i;
                }
            }

            // With no link within 6 pixels, the earlier result stands. Otherwise Dist becomes the
            // pixel distance, and GlX/GlY/GlZ keep whatever the previous hit wrote.
            if (bestIndex <= 0) return;
            hit.Kind = Kind.Link;
            hit.Index = bestIndex;
            hit.Dist = bestDist;
            hit.EdgeIndex = 0;
        }

        /// <summary>
        /// CABLE selects the cable even when a beam, column, or link at the same
        /// endpoint nodes is closer. Only explicit cable centerlines may claim this preference — ordinary
        /// frame/link priority ordering is unchanged.
        /// </summary>
        private static void TryPreferCableCenterline(int mouseX, int mouseY, ref Hit hit)
        {
            // Cables may replace an empty, Frame or Link result, which is one kind more than links
            // accept.
            if (hit.Kind != Kind.None && hit.Kind != Kind.Frame && hit.Kind != Kind.Link) return;
            if (!CableStore.Any()) return;

            double[] model, proj;
            int[] viewport;
            if (!GetGlMatrices(out model, out proj, out viewport)) return;

            const float pickPx = 6f;
            float bestDist = pickPx;
            int bestIndex = 0;
            // CableStore.All() is zero-based while cable numbers are 1-based, hence all[i - 1] and
            // the section filter called with i.
            var all = CableStore.All();
            for (int i = 1; i <= all.Count; i++)
            {
                var c = all[i - 1];
                int ji = c.JointI;
                int jj = c.JointJ;
                int nJ = StructuralModelAnalysisBridge.GetJointCount();
                if (ji < 1 || jj < 1 || ji > nJ || jj > nJ || ji == jj) continue;
                if (!PassesSectionBoxElementFilter(Kind.Cable, i)) continue;

                float sx, sy, ex, ey;
                if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(ji),
                        StructuralModelAnalysisBridge.GetY(ji), StructuralModelAnalysisBridge.GetZ(ji),
                        model, proj, viewport, out sx, out sy)) continue;
                if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(jj),
                        StructuralModelAnalysisBridge.GetY(jj), StructuralModelAnalysisBridge.GetZ(jj),
                        model, proj, viewport, out ex, out ey)) continue;

                float d = DistPointToSegment2d(mouseX, mouseY, sx, sy, ex, ey);
                if (d <= bestDist)
                {
                    bestDist = d;
                    bestIndex = i;
                }
            }

            // As with links, a chosen cable stores its pixel distance as Dist and clears
            // EdgeIndex.
            if (bestIndex <= 0) return;
            hit.Kind = Kind.Cable;
            hit.Index = bestIndex;
            hit.Dist = bestDist;
            hit.EdgeIndex = 0;
        }

        /// <summary>
        /// Finds the shell edge nearest the cursor on screen, within 8 pixels, and tags the result
        /// with that 1-based edge number. It acts only when nothing or a shell has been hit. A
        /// shell found by depth can therefore be re-targeted to a different shell whose edge is
        /// nearer the cursor.
        /// </summary>
        private static void TryHitShellEdges(int mouseX, int mouseY, ref Hit hit)
        {
            if (hit.Kind != Kind.None && hit.Kind != Kind.Shell) return;

            double[] model, proj;
            int[] viewport;
            if (!GetGlMatrices(out model, out proj, out viewport)) return;

            const float pickPx = 8f;
            float bestDist = pickPx;
            int bestShell = 0;
            int bestEdge = 0;

            // Shells are enumerated from the analysis bridge, not from soup faces, so edges come
            // from each shell's joint list.
            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int shellIdx = 1; shellIdx <= nShell; shellIdx++)
            {
                if (!GlVisibility.IsShellPickable(shellIdx)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Shell, shellIdx)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shellIdx)) continue;
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIdx);
                // A shell with fewer than two points has no edge.
                if (n < 2) continue;

                for (int e = 1; e <= n; e++)
                {
                    int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIdx, e);
                    // Edge e joins point e to point e + 1, and the last edge wraps to point 1. For
                    // n = 4 the edges are 1-2, 2-3, 3-4 and 4-1.
                    int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shellIdx, e == n ? 1 : e + 1);
                    // Edges with an unassigned joint (number 0 or less) are skipped.
                    if (j1 <= 0 || j2 <= 0) continue;

                    double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1), z1 = StructuralModelAnalysisBridge.GetZ(j1);
                    double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2), z2 = StructuralModelAnalysisBridge.GetZ(j2);

                    float sx1, sy1, sx2, sy2;
                    if (!ProjectDraderexToClient(x1, y1, z1, model, proj, viewport, out sx1, out sy1)) continue;
                    if (!ProjectDraderexToClient(x2, y2, z2, model, proj, viewport, out sx2, out sy2)) continue;

                    float d = DistPointToSegment2d(mouseX, mouseY, sx1, sy1, sx2, sy2);
                    // The strict < keeps the first edge found when two edges lie at the same
                    // distance.
                    if (d < bestDist)
                    {
                        bestDist = d;
                        bestShell = shellIdx;
                        bestEdge = e;
                    }
                }
            }

            if (bestShell == 0) return;
            hit.Kind = Kind.Shell;
            hit.Index = bestShell;
            hit.EdgeIndex = bestEdge;
            // When no face set Dist it still holds the float.MaxValue sentinel, which becomes 0.05
            // here. A ray distance from an earlier face hit is kept unchanged.
            if (hit.Dist >= float.MaxValue * 0.5f) hit.Dist = 0.05f;
        }

        /// <summary>
        /// Screen distance from a point to a segment. The point is projected onto the segment's
        /// line, the parameter is clamped to [0, 1], and the distance is measured to that closest
        /// point. Example: P(5,5), A(0,0), B(10,0) gives len2 100, t 0.5, closest point (5,0) and
        /// distance 5. P(15,0) clamps t from 1.5 to 1 and also gives 5.
        /// </summary>
        private static float DistPointToSegment2d(float px, float py, float ax, float ay, float bx, float by)
        {
            float ex = bx - ax, ey = by - ay;
            float len2 = ex * ex + ey * ey;
            // A segment shorter than 1e-4 pixels (len2 < 1e-8) is treated as a single point, which
            // avoids dividing by nearly zero.
            if (len2 < 1e-8f)
            {
                float dx = px - ax, dy = py - ay;
                return (float)Math.Sqrt(dx * dx + dy * dy);
            }
            float t = ((px - ax) * ex + (py - ay) * ey) / len2;
            t = Math.Max(0f, Math.Min(1f, t));
            float cx = ax + t * ex, cy = ay + t * ey;
            float dx2 = px - cx, dy2 = py - cy;
            return (float)Math.Sqrt(dx2 * dx2 + dy2 * dy2);
        }

        /// <summary>
        /// Point count of a drawn frame face, without a closing point that repeats the first.
        /// </summary>
        private static int SurfaceFramePickPointCount(int face)
        {
            // Faces with fewer than three points are returned as they are. Example: five stored
            // points whose fifth lies within 1e-8 of the first gives a count of 4.
            int n = SurfaceFrame.PointNumbers[face];
            if (n < 3) return n;
            double dx = SurfaceFrame.XReal[face, n] - SurfaceFrame.XReal[face, 1];
            double dy = SurfaceFrame.YReal[face, n] - SurfaceFrame.YReal[face, 1];
            double dz = SurfaceFrame.ZReal[face, n] - SurfaceFrame.ZReal[face, 1];
            if (dx * dx + dy * dy + dz * dz < 1e-16)
                return n - 1;
            return n;
        }

        /// <summary>
        /// Chooses the frame whose projected centerline is nearest the cursor within capturePx
        /// pixels, breaking near-ties by depth, and turns the cursor's position along that line
        /// into a world point. With overlayLines it writes hit directly, bypassing Consider's
        /// visibility, section-box point and distance rules. Without it, it hands the ray distance
        /// to Consider. deformed switches to displaced joint positions.
        /// </summary>
        private static void TryHitFrameCenterlinesScreen(
            int mouseX, int mouseY,
            float ox, float oy, float oz, float dx, float dy, float dz,
            bool deformed, float capturePx, bool overlayLines, ref Hit hit)
        {
            double[] model, proj;
            int[] viewport;
            if (!GetGlMatrices(out model, out proj, out viewport)) return;

            double visScale = Myglobals.DeformationScale;
            // The elevation diagram slice applies only while an analysis diagram or loads are
            // shown.
            bool useAnalysisDims = GlAnalysisDiagram.IsActive || GlLoads.IsActive;
            int nFrames = StructuralModelAnalysisBridge.GetFrameCount();

            float bestCapture = capturePx;
            float bestRay = float.MaxValue;
            int bestFrame = 0;
            float bestHitX = 0f, bestHitY = 0f, bestHitZ = 0f;

            for (int i = 1; i <= nFrames; i++)
            {
                if (!GlVisibility.IsFramePickable(i)) continue;
                // Frame types hidden by the analysis diagram are skipped in every mode, not only
                // while a diagram is active.
                if (!GlAnalysisDiagram.IsFrameTypeVisible(i)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Frame, i)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i)) continue;
                if (useAnalysisDims && !GlAnalysisDiagram.PassesElevationDiagramSlice(i)) continue;

                double ax, ay, az, bx, by, bz;
                // Undeformed ends come from the diagram helper in every mode. The deformed branch
                // then replaces them with displaced joint positions.
                GlAnalysisDiagram.GetFrameWorldEnds(i, out ax, out ay, out az, out bx, out by, out bz);
                if (deformed)
                {
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                    GlAnalysisDiagram.GetJointWorldPosition(j1, true, visScale, out ax, out ay, out az);
                    GlAnalysisDiagram.GetJointWorldPosition(j2, true, visScale, out bx, out by, out bz);
                }

                float sx1, sy1, sx2, sy2;
                if (!ProjectDraderexToClient(ax, ay, az, model, proj, viewport, out sx1, out sy1)) continue;
                if (!ProjectDraderexToClient(bx, by, bz, model, proj, viewport, out sx2, out sy2)) continue;

                float sd = DistPointToSegment2d(mouseX, mouseY, sx1, sy1, sx2, sy2);
                // Only frames within capturePx of the cursor compete, and the initial bestCapture
                // equals capturePx.
                if (sd > capturePx) continue;

                // tMid is the cursor's clamped parameter along the projected segment, and the same
                // parameter is then applied to the model-space ends. A segment shorter than about
                // 1e-3 pixels uses its first end.
                float edX = sx2 - sx1;
                float edY = sy2 - sy1;
                float edLen2 = edX * edX + edY * edY;
                float tMid = edLen2 < 1e-6f
                    ? 0f
                    : ((mouseX - sx1) * edX + (mouseY - sy1) * edY) / edLen2;
                if (tMid < 0f) tMid = 0f;
                else if (tMid > 1f) tMid = 1f;
                // Model to GL: X stays, the model height becomes GL y (hitZ), and the model Y is
                // negated into GL z (hitGlZ).
                float hitX = (float)(ax + tMid * (bx - ax));
                float hitZ = (float)(az + tMid * (bz - az));
                float hitGlZ = -(float)(ay + tMid * (by - ay));

                // Skip centerline points behind or at the ray origin.
                float rayDist = (hitX - ox) * dx + (hitZ - oy) * dy + (hitGlZ - oz) * dz;
                // Both ray builders normalize the direction, so rayDist is the distance along the
                // ray to the point's foot. Points less than 0.05 ahead are dropped, the same
                // cutoff Consider uses.
                if (rayDist < 0.05f)
                    continue;
                float rayDistEff = rayDist;

                // A frame wins if it is more than 0.75 pixels closer on screen, or within 0.75
                // pixels of the best and nearer along the ray. Example: against the initial 6 px,
                // a 5.5 px frame is within 0.75 and wins on depth. A later 5.0 px frame is then
                // within 0.75 of 5.5 and must also be nearer in depth.
                bool betterCapture = sd < bestCapture - 0.75f;
                bool equalCapture = Math.Abs(sd - bestCapture) <= 0.75f;
                if (!(betterCapture || (equalCapture && rayDistEff < bestRay)))
                    continue;

                // bestCapture takes the candidate's pixel distance even when the candidate won on
                // depth, so the tie window moves with each accepted frame.
                bestCapture = sd;
                bestRay = rayDistEff;
                bestFrame = i;
                bestHitX = hitX;
                // GL y is the DRADEREX height, held in hitZ.
                bestHitY = hitZ;
                bestHitZ = hitGlZ;
            }

            if (bestFrame == 0) return;

            // An overlay result carries the ray distance as Dist and the centerline point as its
            // GL position, with EdgeIndex cleared.
            if (overlayLines)
            {
                hit.Kind = Kind.Frame;
                hit.Index = bestFrame;
                hit.Dist = bestRay;
                hit.EdgeIndex = 0;
                hit.GlX = bestHitX;
                hit.GlY = bestHitY;
                hit.GlZ = bestHitZ;
                return;
            }

            // Consider recomputes the GL point from the ray at bestRay rather than using the
            // centerline point. It rejects the candidate if it is hidden, outside the section box
            // or not nearer than the current hit.
            Consider(ref hit, Kind.Frame, bestFrame, bestRay, ox, oy, oz, dx, dy, dz);
        }

        /// <summary>
        /// 3D hit-test on a drawn frame section face. GL Y is the DRADEREX height, GL Z is the
        /// negated DRADEREX Y. The face is tested as quads chosen by the section shape.
        /// </summary>
        private static bool TryHitDrawnFrameFace(
            int face, int frameIndex,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            tHit = float.MaxValue;
            // Only section types 0 and 5 use the shape-specific quad layouts. Other face types
            // fall to the generic quad walk unless the designation is CR.
            int stype = SurfaceFrame.Type[face];
            bool isFrameGeom = (stype == 0 || stype == 5);
            // A missing section yields an empty designation, which also leads to the generic walk.
            string designation = FrameSectionDesignation(frameIndex);
            bool any = false;
            float best = float.MaxValue;

            // CR faces are tested as one polygon, tessellated when it has more than four points,
            // after a closing point that repeats the first is dropped.
            if (designation == "CR")
            {
                int crN = SurfaceFramePickPointCount(face);
                return RayHitPoly(face, crN,
                    SurfaceFrame.XReal, SurfaceFrame.YReal, SurfaceFrame.ZReal,
                    ox, oy, oz, dx, dy, dz, out tHit);
            }

            if (isFrameGeom && designation == "T")
            {
                // T layout: two quads over vertices 1-2-3-8 and 7-4-5-6 of the drawn outline.
                AcceptQuad(face, 1, 2, 3, 8, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptQuad(face, 7, 4, 5, 6, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
            else if (isFrameGeom && (designation == "L" || designation == "2L"))
            {
                AcceptLEnd(face, frameIndex, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
            else if (isFrameGeom && (designation == "I" || designation == "W"))
            {
                // I/W layout: three quads over a 12-point outline, 1-2-3-12, 4-5-10-11 and
                // 6-7-8-9.
                AcceptQuad(face, 1, 2, 3, 12, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptQuad(face, 4, 5, 10, 11, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptQuad(face, 6, 7, 8, 9, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
            else if (isFrameGeom && (designation == "C" || designation == "2C"))
            {
                AcceptCEnd(face, frameIndex, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
            else
            {
                // Generic 4-vertex quad walk; quads with unset points are skipped.
                int n = SurfaceFrame.PointNumbers[face];
                // A closing point equal to point 1 is dropped, then consecutive groups of four are
                // tested. Example: 9 points with the last repeating the first give n = 8 and quads
                // 1-4 and 5-8. Ten distinct points also test 1-4 and 5-8, and points 9 and 10 are
                // ignored.
                if (n >= 2 && FramePointsCoincide(face, n, face, 1)) n--;
                for (int j = 1; j + 3 <= n; j += 4)
                {
                    if (IsUnsetFramePoint(face, j) || IsUnsetFramePoint(face, j + 1)
                        || IsUnsetFramePoint(face, j + 2) || IsUnsetFramePoint(face, j + 3))
                        continue;
                    AcceptQuad(face, j, j + 1, j + 2, j + 3, ox, oy, oz, dx, dy, dz, ref any, ref best);
                }
            }

            // tHit is set only when at least one quad was hit; otherwise it stays float.MaxValue.
            if (any) tHit = best;
            return any;
        }

        /// <summary>L/2L section: two leg quads meeting at the inner corner on edge 1-6.</summary>
        private static void AcceptLEnd(
            int face, int frameIndex,
            float ox, float oy, float oz, float dx, float dy, float dz,
            ref bool any, ref float best)
        {
            double d, tf;
            // d and tf come from the frame's section, and both are 0 when the section is missing.
            FrameSectionDims(frameIndex, out d, out tf);
            double outerLeg = d;
            double innerLeg = d - tf;
            // With no usable leg length the layout falls back to triangles 1-2-3 and 4-5-6. The
            // repeated index makes each quad's second triangle degenerate, and RayHitTriangle
            // rejects degenerate triangles.
            if (outerLeg <= 1e-12)
            {
                AcceptQuad(face, 1, 2, 3, 3, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptQuad(face, 4, 5, 6, 6, ox, oy, oz, dx, dy, dz, ref any, ref best);
                return;
            }

            double Px, Py, Pz;
            FramePt(face, 1, out Px, out Py, out Pz);
            double PxMax, PyMax, PzMax;
            FramePt(face, 6, out PxMax, out PyMax, out PzMax);
            // The inner corner lies on segment 1-6 at fraction innerLeg / outerLeg from point 1.
            // Example: d 0.10 and tf 0.01 give 0.9, so the corner lies 90% of the way from point 1
            // to point 6.
            double PxInner = Px - (innerLeg / outerLeg) * (Px - PxMax);
            double PyInner = Py - (innerLeg / outerLeg) * (Py - PyMax);
            double PzInner = Pz - (innerLeg / outerLeg) * (Pz - PzMax);

            double P2x, P2y, P2z;
            FramePt(face, 2, out P2x, out P2y, out P2z);
            double P3x, P3y, P3z;
            FramePt(face, 3, out P3x, out P3y, out P3z);
            // First leg: points 1, 2 and 3 closed by the inner corner.
            AcceptDraderexQuad(Px, Py, Pz, P2x, P2y, P2z, P3x, P3y, P3z,
                PxInner, PyInner, PzInner, ox, oy, oz, dx, dy, dz, ref any, ref best);

            double P4x, P4y, P4z;
            FramePt(face, 4, out P4x, out P4y, out P4z);
            double P5x, P5y, P5z;
            FramePt(face, 5, out P5x, out P5y, out P5z);
            double PxOuter, PyOuter, PzOuter;
            FramePt(face, 6, out PxOuter, out PyOuter, out PzOuter);
            // Second leg: points 4, 5 and 6 (read again as PxOuter) closed by the same inner
            // corner.
            AcceptDraderexQuad(P4x, P4y, P4z, P5x, P5y, P5z,
                PxOuter, PyOuter, PzOuter, PxInner, PyInner, PzInner,
                ox, oy, oz, dx, dy, dz, ref any, ref best);
        }

        /// <summary>C/2C section: flange and web quads split at tw and d - tw along edge 1-8.</summary>
        private static void AcceptCEnd(
            int face, int frameIndex,
            float ox, float oy, float oz, float dx, float dy, float dz,
            ref bool any, ref float best)
        {
            double d, tw;
            // The second output is the section's TF value, used here as tw.
            FrameSectionDims(frameIndex, out d, out tw);
            double spineLeg = d;
            if (spineLeg <= 1e-12)
            {
                AcceptQuad(face, 1, 2, 3, 4, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
            else
            {
                // Two split points on edge 1-8, at fractions tw / d and (d - tw) / d from point 1.
                // Example: d 0.20 and tw 0.01 give 0.05 and 0.95.
                double transverseMove = tw;
                double inward = d - tw;
                double P1x, P1y, P1z;
                FramePt(face, 1, out P1x, out P1y, out P1z);
                double P8x, P8y, P8z;
                FramePt(face, 8, out P8x, out P8y, out P8z);
                double P1Inner_x = P1x - (transverseMove / spineLeg) * (P1x - P8x);
                double P1Inner_y = P1y - (transverseMove / spineLeg) * (P1y - P8y);
                double P1Inner_z = P1z - (transverseMove / spineLeg) * (P1z - P8z);
                double P1Innerinward_x = P1x - (inward / spineLeg) * (P1x - P8x);
                double P1Innerinward_y = P1y - (inward / spineLeg) * (P1y - P8y);
                double P1Innerinward_z = P1z - (inward / spineLeg) * (P1z - P8z);

                double P2x, P2y, P2z;
                FramePt(face, 2, out P2x, out P2y, out P2z);
                double P3x, P3y, P3z;
                FramePt(face, 3, out P3x, out P3y, out P3z);
                double P4x, P4y, P4z;
                FramePt(face, 4, out P4x, out P4y, out P4z);
                double P5x, P5y, P5z;
                FramePt(face, 5, out P5x, out P5y, out P5z);
                double P6x, P6y, P6z;
                FramePt(face, 6, out P6x, out P6y, out P6z);
                double P7x, P7y, P7z;
                FramePt(face, 7, out P7x, out P7y, out P7z);
                // Three quads: 1-2-3 with the first split point, 6-7-8 with the second split
                // point, and a middle quad from the first split point through 4 and 5 to the
                // second.
                AcceptDraderexQuad(P1x, P1y, P1z, P2x, P2y, P2z, P3x, P3y, P3z,
                    P1Inner_x, P1Inner_y, P1Inner_z, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptDraderexQuad(P6x, P6y, P6z, P7x, P7y, P7z, P8x, P8y, P8z,
                    P1Innerinward_x, P1Innerinward_y, P1Innerinward_z, ox, oy, oz, dx, dy, dz, ref any, ref best);
                AcceptDraderexQuad(P1Inner_x, P1Inner_y, P1Inner_z, P4x, P4y, P4z, P5x, P5y, P5z,
                    P1Innerinward_x, P1Innerinward_y, P1Innerinward_z, ox, oy, oz, dx, dy, dz, ref any, ref best);
            }
        }

        /// <summary>
        /// Reads four vertices of a drawn frame face and ray-tests them as a quad in GL space. If
        /// any of the four is still at the origin, the quad is skipped.
        /// </summary>
        private static void AcceptQuad(int face, int a, int b, int c, int d,
            float ox, float oy, float oz, float dx, float dy, float dz,
            ref bool any, ref float best)
        {
            if (IsUnsetFramePoint(face, a) || IsUnsetFramePoint(face, b)
                || IsUnsetFramePoint(face, c) || IsUnsetFramePoint(face, d)) return;
            double Px, Py, Pz, Qx, Qy, Qz, Rx, Ry, Rz, Sx, Sy, Sz;
            FramePt(face, a, out Px, out Py, out Pz);
            FramePt(face, b, out Qx, out Qy, out Qz);
            FramePt(face, c, out Rx, out Ry, out Rz);
            FramePt(face, d, out Sx, out Sy, out Sz);
            AcceptDraderexQuad(Px, Py, Pz, Qx, Qy, Qz, Rx, Ry, Rz, Sx, Sy, Sz,
                ox, oy, oz, dx, dy, dz, ref any, ref best);
        }

        /// <summary>
        /// Map DRADEREX points to the GL space used for drawing:
        /// vertex(DRADEREX X, DRADEREX Z, -DRADEREX Y). The world ray already comes from the same
        /// GL matrices, so no image flip belongs here.
        /// </summary>
        private static void AcceptDraderexQuad(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz,
            double dxv, double dyv, double dzv,
            float ox, float oy, float oz,
            float rdx, float rdy, float rdz,
            ref bool any, ref float best)
        {
            float tHit;
            if (!RayHitQuad(
                    (float)ax, (float)az, -(float)ay,
                    (float)bx, (float)bz, -(float)by,
                    (float)cx, (float)cz, -(float)cy,
                    (float)dxv, (float)dzv, -(float)dyv,
                    ox, oy, oz, rdx, rdy, rdz, out tHit))
                return;
            // Keeps the smallest ray distance over all quads of one face; any records that at
            // least one quad was hit.
            if (!any || tHit < best) { best = tHit; any = true; }
        }

        /// <summary>
        /// Returns the frame's section designation, or an empty string when the lookup fails or the
        /// designation is null. Callers compare the result against fixed codes.
        /// </summary>
        private static string FrameSectionDesignation(int frameIndex)
        {
            int sec = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            StructuralSection s;
            if (!SectionStoreAccess.TryGetSection(sec, out s) || s == null)
                return string.Empty;
            return s.Designation ?? string.Empty;
        }

        /// <summary>
        /// Outputs the section's D and TF, or zeros when the section is missing. The L and C
        /// layouts treat a d near zero as their fallback case.
        /// </summary>
        private static void FrameSectionDims(int frameIndex, out double d, out double tf)
        {
            d = 0; tf = 0;
            int sec = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            StructuralSection s;
            if (!SectionStoreAccess.TryGetSection(sec, out s) || s == null) return;
            d = s.D;
            tf = s.TF;
        }

        private static void FramePt(int face, int j, out double x, out double y, out double z)
        {
            x = SurfaceFrame.XReal[face, j];
            y = SurfaceFrame.YReal[face, j];
            z = SurfaceFrame.ZReal[face, j];
        }

        /// <summary>
        /// A vertex exactly at (0, 0, 0) counts as unset, so any vertex lying at the origin is
        /// treated the same way.
        /// </summary>
        private static bool IsUnsetFramePoint(int face, int j)
        {
            return SurfaceFrame.XReal[face, j] == 0.0 && SurfaceFrame.YReal[face, j] == 0.0 && SurfaceFrame.ZReal[face, j] == 0.0;
        }

        /// <summary>
        /// Points closer than 1e-8 units (squared distance below 1e-16) count as the same point.
        /// </summary>
        private static bool FramePointsCoincide(int faceA, int ja, int faceB, int jb)
        {
            double dx = SurfaceFrame.XReal[faceA, ja] - SurfaceFrame.XReal[faceB, jb];
            double dy = SurfaceFrame.YReal[faceA, ja] - SurfaceFrame.YReal[faceB, jb];
            double dz = SurfaceFrame.ZReal[faceA, ja] - SurfaceFrame.ZReal[faceB, jb];
            return dx * dx + dy * dy + dz * dz < 1e-16;
        }

        /// <summary>
        /// Picks the joint whose projected position is nearest the cursor within 7 pixels.
        /// Distances are compared squared against 49, and the strict &lt; keeps the lower joint
        /// number on ties. The result has Dist 0, so it is not depth-ordered; TryHit applies it
        /// last.
        /// </summary>
        private static bool TryHitJointScreen(int mouseX, int mouseY, out Hit hit)
        {
            hit = new Hit { Kind = Kind.None, Dist = float.MaxValue };
            const double pickPx = 7.0;
            double best = pickPx * pickPx;
            int bestJ = 0;

            // Displaced positions are used under the same condition as the frame centerlines: an
            // active diagram with DrawDiagram 3.
            bool useAnalysis = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
            double visScale = Myglobals.DeformationScale;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nJ; j++)
            {
                if (!GlVisibility.IsJointPickable(j)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Joint, j)) continue;
                double jx = StructuralModelAnalysisBridge.GetX(j);
                double jy = StructuralModelAnalysisBridge.GetY(j);
                double jz = StructuralModelAnalysisBridge.GetZ(j);
                if (useAnalysis)
                    GlAnalysisDiagram.GetJointWorldPosition(j, true, visScale, out jx, out jy, out jz);

                // The elevation plane filter tests the displayed position, which is the deformed
                // one when deformation applies.
                if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                    continue;

                float sx, sy;
                // This overload re-reads the GL matrices for every joint.
                if (!TryProjectDraderexToClient(jx, jy, jz, out sx, out sy))
                    continue;

                double dx = sx - mouseX;
                double dy = sy - mouseY;
                double d2 = dx * dx + dy * dy;
                if (d2 < best)
                {
                    best = d2;
                    bestJ = j;
                }
            }

            if (bestJ == 0) return false;
            hit.Kind = Kind.Joint;
            hit.Index = bestJ;
            hit.Dist = 0f;
            return true;
        }

        /// <summary>
        /// Ray-tests analysis shells by their joint coordinates plus the shell's DX/DY/DZ offsets,
        /// not by soup faces. Only shell types 1 to 4 take part. Types 1, 2 and 4 also need AmsDraw
        /// to report the shell as shown, while type 3 only has to pass the pickable and section
        /// filters.
        /// </summary>
        private static void TryHitDiagramShells(float ox, float oy, float oz, float dx, float dy, float dz, ref Hit hit)
        {
            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int si = 1; si <= nShell; si++)
            {
                if (!GlVisibility.IsShellPickable(si)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Shell, si)) continue;
                int t = StructuralModelAnalysisBridge.GetShellType(si);
                if (t != 1 && t != 2 && t != 3 && t != 4) continue;
                if ((t == 1 || t == 2 || t == 4) && !AmsDraw.IsShellEffectivelyShown(si)) continue;

                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(si);
                if (n < 3) continue;

                double odx = StructuralModelAnalysisBridge.GetShellDX(si);
                double ody = StructuralModelAnalysisBridge.GetShellDY(si);
                double odz = StructuralModelAnalysisBridge.GetShellDZ(si);

                // Every corner must reference a joint; a single missing joint skips the shell.
                bool ok = true;
                for (int j = 1; j <= n; j++)
                {
                    if (StructuralModelAnalysisBridge.GetShellJointNo(si, j) <= 0) { ok = false; break; }
                }
                if (!ok) continue;

                float tHit;
                // The lambdas map the offset model points to GL (X, Z, -Y), using 1-based corner
                // indices.
                if (!RayHitPlanarPoly(
                    n,
                    j => StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(si, j)) + odx,
                    j => StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(si, j)) + odz,
                    j => -(StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(si, j)) + ody),
                    ox, oy, oz, dx, dy, dz, out tHit))
                    continue;

                Consider(ref hit, Kind.Shell, si, tHit, ox, oy, oz, dx, dy, dz);
            }
        }

        /// <summary>
        /// Finds the closest approach between the pick ray and a segment, using closest-point
        /// formulas with the segment parameter clamped to [0, 1]. It succeeds when that point on
        /// the ray is ahead of the origin and the gap is at most pickRadius, and it returns the ray
        /// parameter.
        /// </summary>
        private static bool TryRayPickSegment(
            float ox, float oy, float oz, float dx, float dy, float dz,
            float ax, float ay, float az, float bx, float by, float bz,
            float pickRadius, out float rayT)
        {
            rayT = 0f;
            float ex = bx - ax, ey = by - ay, ez = bz - az;
            float egx = ox - ax, egy = oy - ay, egz = oz - az;
            float a = dx * dx + dy * dy + dz * dz;
            if (a < 1e-12f) return false;
            float b = dx * ex + dy * ey + dz * ez;
            float c = ex * ex + ey * ey + ez * ez;
            float d = dx * egx + dy * egy + dz * egz;
            float e = ex * egx + ey * egy + ez * egz;
            // A denominator near zero means the ray and segment are parallel; the segment start
            // (sc 0) is used.
            float denom = a * c - b * b;
            float sc;
            if (denom < 1e-8f) sc = 0f;
            else sc = (a * e - b * d) / denom;
            if (sc < 0f) sc = 0f;
            else if (sc > 1f) sc = 1f;
            // Example: origin (0,0,-5), direction (0,0,1), segment (-1,0.1,0) to (1,0.1,0). This
            // gives a 1, b 0, c 4, d -5, e 2, denom 4, sc 0.5 and tc 5. The gap is (0,-0.1,0) of
            // length 0.1, within a 0.12 radius, so rayT is 5.
            float tc = (b * sc - d) / a;
            // A closest point behind the origin is a miss; tc itself is never clamped.
            if (tc < 0f) return false;
            float qx = egx + tc * dx - sc * ex;
            float qy = egy + tc * dy - sc * ey;
            float qz = egz + tc * dz - sc * ez;
            float r2 = qx * qx + qy * qy + qz * qz;
            if (r2 > pickRadius * pickRadius) return false;
            rayT = tc;
            return true;
        }

        /// <summary>
        /// Ray-tests the cached enhanced mesh one material at a time and one triangle at a time.
        /// Work is cut early through the mesh bounds, each submesh's bounds, per-owner bounds and
        /// per-triangle boxes. Triangle owners carry the element number, and
        /// KindForEnhancedMaterial turns the material into the Kind.
        /// </summary>
        private static void TryHitEnhancedArchitecture(
            float ox, float oy, float oz, float dx, float dy, float dz, ref Hit hit)
        {
            MIBEZO.OpenGL.Enhanced.EnhancedArchMesh mesh = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryGet();
            if (mesh == null || mesh.Vertices.Count == 0) return;

            if (!mesh.Bounds.RayHits(ox, oy, oz, dx, dy, dz)) return;

            // Consider replaces a hit only when the new distance is smaller by more than 0.0001,
            // so this order matters only for near-equal hits. In that case the earlier material
            // wins, for example a door leaf over the wall behind it.
            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial[] pickOrder =
            {
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.DoorLeaf,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Frame,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Glass,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Railing,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Roof,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair,
                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame
            };

            foreach (var material in pickOrder)
            {
                if (GlVisibility.ShouldSkipEnhancedMaterial(material)) continue;
                MIBEZO.OpenGL.Enhanced.EnhancedArchSubmesh sub;
                if (!mesh.Submeshes.TryGetValue(material, out sub) || sub.TriangleOwners.Count == 0)
                    continue;
                if (!sub.Bounds.RayHits(ox, oy, oz, dx, dy, dz)) continue;

                HashSet<int> ownersHit = null;
                // With per-owner bounds, owners whose box the ray misses are excluded, and if no
                // owner is hit the whole material is skipped. Without owner bounds ownersHit stays
                // null and every owner is tested.
                if (sub.OwnerBounds.Count > 0)
                {
                    _pickOwnersHit.Clear();
                    foreach (var kv in sub.OwnerBounds)
                    {
                        if (kv.Value.RayHits(ox, oy, oz, dx, dy, dz))
                            _pickOwnersHit.Add(kv.Key);
                    }
                    if (_pickOwnersHit.Count == 0) continue;
                    ownersHit = _pickOwnersHit;
                }

                for (int t = 0; t < sub.TriangleOwners.Count; t++)
                {
                    int owner = sub.TriangleOwners[t];
                    // An owner of 0 or below marks triangles that belong to no element.
                    if (owner <= 0) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material, owner)) continue;
                    if (!GlVisibility.IsEnhancedOwnerPickable(material, owner)) continue;
                    if (!PassesSectionBoxElementFilter(KindForEnhancedMaterial(material, owner), owner)) continue;
                    if (ownersHit != null && !ownersHit.Contains(owner)) continue;

                    // Triangle t uses indices 3t, 3t + 1 and 3t + 2. If the index list runs short,
                    // the rest of the submesh is abandoned.
                    int ii = t * 3;
                    if (ii + 2 >= sub.Indices.Count) break;
                    var va = mesh.Vertices[sub.Indices[ii]];
                    var vb = mesh.Vertices[sub.Indices[ii + 1]];
                    var vc = mesh.Vertices[sub.Indices[ii + 2]];

                    // A per-triangle axis-aligned box rejects most triangles before the exact
                    // triangle test.
                    float minX = Math.Min(va.X, Math.Min(vb.X, vc.X));
                    float maxX = Math.Max(va.X, Math.Max(vb.X, vc.X));
                    float minY = Math.Min(va.Y, Math.Min(vb.Y, vc.Y));
                    float maxY = Math.Max(va.Y, Math.Max(vb.Y, vc.Y));
                    float minZ = Math.Min(va.Z, Math.Min(vb.Z, vc.Z));
                    float maxZ = Math.Max(va.Z, Math.Max(vb.Z, vc.Z));
                    if (!RayHitsAabb(ox, oy, oz, dx, dy, dz,
                            minX, minY, minZ, maxX, maxY, maxZ))
                        continue;

                    float tHit;
                    if (!RayHitTriangle(
                            va.X, va.Y, va.Z, vb.X, vb.Y, vb.Z, vc.X, vc.Y, vc.Z,
                            ox, oy, oz, dx, dy, dz, out tHit))
                        continue;

                    Kind kind = KindForEnhancedMaterial(material, owner);
                    Consider(ref hit, kind, owner, tHit, ox, oy, oz, dx, dy, dz);
                }
            }
        }

        /// <summary>
        /// Wraps an ad-hoc box in EnhancedArchBounds so the bounds type's own RayHits test can be
        /// used for single triangles.
        /// </summary>
        private static bool RayHitsAabb(
            float ox, float oy, float oz, float dx, float dy, float dz,
            float minx, float miny, float minz, float maxx, float maxy, float maxz)
        {
            var box = new MIBEZO.OpenGL.Enhanced.EnhancedArchBounds
            {
                MinX = minx, MinY = miny, MinZ = minz,
                MaxX = maxx, MaxY = maxy, MaxZ = maxz,
                Valid = true
            };
            return box.RayHits(ox, oy, oz, dx, dy, dz);
        }

        /// <summary>
        /// Each railing segment between consecutive points is tested as three horizontal rails, at
        /// the base, at mid-height and at the top, each with a 0.12 pick radius. Example: height
        /// 0.9 gives rails at z, z + 0.45 and z + 0.9. A height of 0.1 or less is replaced by 1.0.
        /// </summary>
        private static void TryHitRailings(
            float ox, float oy, float oz, float dx, float dy, float dz, ref Hit hit)
        {
            // Railings are skipped entirely while the global railing display is off.
            if (!GlVisibility.Railings) return;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                if (!GlVisibility.IsRailingPickable(i)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Railing, i)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneRailingFilter(i)) continue;
                int n = r.PointNumbers;
                if (n < 2) continue;

                double heightD = r.Height > 0.1 ? r.Height : 1.0;
                double midAboveM = heightD * 0.5;
                for (int k = 1; k < n; k++)
                {
                    float px = (float)r.PointX[k];
                    float py = (float)r.PointY[k];
                    float pz = (float)r.PointZ[k];
                    float qx = (float)r.PointX[k + 1];
                    float qy = (float)r.PointY[k + 1];
                    float qz = (float)r.PointZ[k + 1];
                    // Segment ends are passed in GL order: X, height, -Y.
                    TryRailingSeg(ox, oy, oz, dx, dy, dz, 0.12f, i, px, pz, -py, qx, qz, -qy, ref hit);
                    TryRailingSeg(ox, oy, oz, dx, dy, dz, 0.12f, i, px, pz + (float)midAboveM, -py, qx, qz + (float)midAboveM, -qy, ref hit);
                    TryRailingSeg(ox, oy, oz, dx, dy, dz, 0.12f, i, px, pz + (float)heightD, -py, qx, qz + (float)heightD, -qy, ref hit);
                }
            }
        }

        /// <summary>
        /// Hits go to Consider as Kind.Railing, where they get the 0.35 depth preference.
        /// </summary>
        private static void TryRailingSeg(
            float ox, float oy, float oz, float dx, float dy, float dz, float pickRadius,
            int index, float ax, float ay, float az, float bx, float by, float bz, ref Hit hit)
        {
            float tHit;
            if (!TryRayPickSegment(ox, oy, oz, dx, dy, dz, ax, ay, az, bx, by, bz, pickRadius, out tHit))
                return;
            Consider(ref hit, Kind.Railing, index, tHit, ox, oy, oz, dx, dy, dz);
        }

        /// <summary>
        /// Maps an enhanced material to a pick kind. Materials not listed, such as the opening
        /// Frame material, are resolved by looking the owner up as a visible door, window and
        /// opening. A visible opening that is neither door nor window gives Opening, a door that is
        /// not also a window gives Door, and everything else, including no match, gives Window.
        /// </summary>
        private static Kind KindForEnhancedMaterial(
            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, int owner)
        {
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall) return Kind.ArchWall;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Roof) return Kind.Roof;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab) return Kind.Shell;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair) return Kind.Stair;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Railing) return Kind.Railing;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.DoorLeaf) return Kind.Door;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Glass) return Kind.Window;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame) return Kind.Frame;

            bool isDoor = ArchOpeningStoreAccess.TryGetDoor(owner, out StructuralShellArchDoor d) && d != null && d.Visible == 0;
            bool isWin = ArchOpeningStoreAccess.TryGetWindow(owner, out StructuralShellArchWindow w) && w != null && w.Visible == 0;
            bool isVoid = ArchOpeningStoreAccess.TryGetOpening(owner, out StructuralShellArchOpening o) && o != null && o.Visible == 0;
            if (isVoid && !isDoor && !isWin) return Kind.Opening;
            if (isDoor && !isWin) return Kind.Door;
            return Kind.Window;
        }

        /// <summary>
        /// Tests each door, window and opening of every arch wall as a flat quad on the wall's
        /// reference line, and each door also as an open leaf panel. Positions come from S0/S1
        /// along the wall's first edge and from the Z0/Z1 heights, so only edge 1-2 defines the
        /// wall direction.
        /// </summary>
        private static void TryHitOpenings(
            float ox, float oy, float oz, float dx, float dy, float dz, ref Hit hit)
        {
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!GlVisibility.IsArchWallPickable(i)) continue;
                if (!PassesSectionBoxElementFilter(Kind.ArchWall, i)) continue;
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(i, out wall) || wall == null) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(i)) continue;
                // A wall with fewer than four points is skipped.
                if (wall.PointNumbers < 4) continue;

                var openings = ArchOpeningSupport.CollectOpenings(i);
                if (openings.Count == 0) continue;

                double L = ArchOpeningSupport.WallLength(wall);
                if (L < 1e-9) continue;

                // Unit plan direction of edge 1-2, and its left-hand normal (-uy, ux).
                double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / L;
                double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / L;
                double nx = -uy, ny = ux;
                // Half wall thickness: 0.05 by default, and at least 0.02 when the section
                // provides one.
                double halfT = 0.05;
                int secIdx = wall.SectionIndex;
                if (ArchWallStoreAccess.IsValidSection(secIdx))
                    halfT = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(secIdx));

                foreach (var op in openings)
                {
                    if (!GlVisibility.IsOpeningOperationPickable(op.IsDoor, op.IsVoid, op.InstanceIndex))
                        continue;

                    float ax, ay, az, bx, by, bz, cx, cy, cz, dxv, dyv, dzv;
                    // A faceOff of 0 puts the opening quad on the wall's reference line, between
                    // the two faces.
                    EmitOpeningQuad(wall, ux, uy, op.S0, op.S1, op.Z0, op.Z1, 0.0,
                        out ax, out ay, out az, out bx, out by, out bz, out cx, out cy, out cz, out dxv, out dyv, out dzv);

                    float tHit;
                    if (RayHitQuad(ax, ay, az, bx, by, bz, cx, cy, cz, dxv, dyv, dzv, ox, oy, oz, dx, dy, dz, out tHit))
                    {
                        // A void takes precedence over a door, and a door over a window, when the
                        // operation is classified.
                        Kind k = op.IsVoid ? Kind.Opening : op.IsDoor ? Kind.Door : Kind.Window;
                        Consider(ref hit, k, op.InstanceIndex, tHit, ox, oy, oz, dx, dy, dz);
                    }

                    if (!op.IsDoor) continue;

                    // Leaf panel (approx 70° open)
                    double hingS = op.SwingSide == 0 ? op.S0 : op.S1;
                    // The hinge is at S0 for SwingSide 0 and at S1 otherwise. The leaf is as wide
                    // as the opening, but at least 0.05.
                    double wo = Math.Max(0.05, op.S1 - op.S0);
                    // The swing angle is 80% of SwingDegrees, with 90 used when that is unset.
                    // Example: 90 gives 72 degrees, and 120 gives 96.
                    double ang = (op.SwingDegrees <= 0 ? 90.0 : op.SwingDegrees) * Math.PI / 180.0 * 0.8;
                    double leafX = ux, leafY = uy;
                    // A hinge at S1 opens back along -u, so the leaf turns over the opening rather
                    // than away from it.
                    if (op.SwingSide == 1) { leafX = -ux; leafY = -uy; }
                    double nfx = nx, nfy = ny;
                    // SwingOut 0 turns the leaf toward the -normal side.
                    if (op.SwingOut == 0) { nfx = -nx; nfy = -ny; }
                    double ca = Math.Cos(ang), sa = Math.Sin(ang);
                    // Leaf direction: the along-wall direction rotated by ang toward the chosen
                    // normal side.
                    double wx = leafX * ca + nfx * sa;
                    double wy = leafY * ca + nfy * sa;
                    // The hinge sits on the wall face on the swing side, offset from the reference
                    // line by the half thickness.
                    double offm = op.SwingOut == 0 ? -halfT : halfT;
                    double hxm = wall.PointXReal[1] + ux * hingS + nx * offm;
                    double hym = wall.PointYReal[1] + uy * hingS + ny * offm;
                    double ex2 = hxm + wx * wo;
                    double ey2 = hym + wy * wo;
                    // Leaf quad corners in GL: hinge edge and free edge, each from Z0 to Z1.
                    float lax = (float)hxm, lay = (float)op.Z0, laz = (float)-hym;
                    float lbx = (float)ex2, lby = (float)op.Z0, lbz = (float)-ey2;
                    float lcx = (float)ex2, lcy = (float)op.Z1, lcz = (float)-ey2;
                    float ldx = (float)hxm, ldy = (float)op.Z1, ldz = (float)-hym;
                    if (RayHitQuad(lax, lay, laz, lbx, lby, lbz, lcx, lcy, lcz, ldx, ldy, ldz, ox, oy, oz, dx, dy, dz, out tHit))
                        Consider(ref hit, Kind.Door, op.InstanceIndex, tHit, ox, oy, oz, dx, dy, dz);
                }
            }
        }

        /// <summary>
        /// Builds an opening rectangle from s0 to s1 along the wall from point 1, shifted by
        /// faceOff along the normal and spanning heights z0 to z1, and outputs it in GL order.
        /// Example: point 1 at (0,0), u (1,0), s0 1, s1 2, z0 0 and z1 2.1 give GL corners (1,0,0),
        /// (2,0,0), (2,2.1,0) and (1,2.1,0).
        /// </summary>
        private static void EmitOpeningQuad(
            StructuralShellArchElement wall, double ux, double uy,
            double s0, double s1, double z0, double z1, double faceOff,
            out float ax, out float ay, out float az,
            out float bx, out float by, out float bz,
            out float cx, out float cy, out float cz,
            out float dx, out float dy, out float dz)
        {
            double nx = -uy;
            double ny = ux;
            double px = wall.PointXReal[1] + ux * s0 + nx * faceOff;
            double py = wall.PointYReal[1] + uy * s0 + ny * faceOff;
            double qx = wall.PointXReal[1] + ux * s1 + nx * faceOff;
            double qy = wall.PointYReal[1] + uy * s1 + ny * faceOff;
            ax = (float)px; ay = (float)z0; az = (float)-py;
            bx = (float)qx; by = (float)z0; bz = (float)-qy;
            cx = (float)qx; cy = (float)z1; cz = (float)-qy;
            dx = (float)px; dy = (float)z1; dz = (float)-py;
        }

        /// <summary>
        /// Single gate for depth-ordered candidates. It applies visibility and the section-box
        /// element filter, drops hits closer than 0.05, checks the hit point itself against the
        /// section box, and then keeps the candidate if it ranks nearer than the current hit.
        /// </summary>
        private static void Consider(ref Hit hit, Kind kind, int index, float dist, float ox, float oy, float oz, float rdx, float rdy, float rdz)
        {
            if (!GlVisibility.IsHitPickable(kind, index))
                return;
            if (!PassesSectionBoxElementFilter(kind, index))
                return;
            // Hits within 0.05 of the ray origin are ignored.
            if (dist < 0.05f)
                return;
            // The world hit point is the ray origin plus dist times the normalized direction.
            float phx = ox + rdx * dist, phy = oy + rdy * dist, phz = oz + rdz * dist;
            if (!GlSectionBox.ContainsPointForPick(phx, phy, phz))
                return;
            // Railings get a 0.35 head start either way. Example: a railing at 10.3 ranks 9.95 and
            // beats a wall at 10.0. With a railing held at 10.0, a wall at 9.7 ranks 10.05 and
            // does not replace it, so a wall must be more than 0.35 nearer.
            float rank = dist;
            if (kind == Kind.Railing) rank = dist - 0.35f;
            else if (hit.Kind == Kind.Railing) rank = dist + 0.35f;
            // The 0.0001 margin keeps the earlier candidate on exact ties. The stored Dist is the
            // unbiased distance.
            if (rank + 0.0001f < hit.Dist)
            {
                hit.Kind = kind;
                hit.Index = index;
                hit.Dist = dist;
                hit.EdgeIndex = 0;
                hit.GlX = phx;
                hit.GlY = phy;
                hit.GlZ = phz;
            }
        }

        /// <summary>Ray vs horizontal DRADEREX Z plane (no structural geometry).</summary>
        public static bool TryRayHitDraderexZPlane(int mouseX, int mouseY, int viewW, int viewH, double draderexZ, out double draderexX, out double draderexY)
        {
            draderexX = draderexY = 0;
            float ox, oy, oz, dx, dy, dz;
            if (!BuildRayFromGl(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);

            // A ray parallel to the horizontal plane never reaches it.
            if (Math.Abs(dy) < 1e-8f) return false;
            // GL y is the model height, so t = (Z - oy) / dy. Example: oy 10, dy -0.5 and Z 0 give
            // t 20.
            float t = (float)((draderexZ - oy) / dy);
            // Intersections behind the origin or closer than 0.02 are rejected.
            if (t < 0.02f) return false;
            // Back to model axes: X is GL x, and Y is the negated GL z.
            draderexX = ox + t * dx;
            draderexY = -(oz + t * dz);
            return true;
        }

        /// <summary>
        /// Cursor ray vs the horizontal GL planes of the story levels (DROWcls levelValue[], or the
        /// model's story levels); returns the nearest hit in front of the camera.
        /// </summary>
        public static bool TryRayHitNearestStoryZPlane(int mouseX, int mouseY, int viewW, int viewH, out double draderexX, out double draderexY, out double draderexZ)
        {
            draderexX = draderexY = draderexZ = 0;
            float ox, oy, oz, dx, dy, dz;
            if (!BuildRayFromGl(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);
            if (Math.Abs(dy) < 1e-8f) return false;

            double[] levels = null;
            int nLev = 0;
            try
            {
                // DROWcls levels are used when present. Entries 0..AllLevels are read, limited to
                // the array length, and any exception while reading leaves levels null.
                if (DROWcls.levelValue != null && DROWcls.AllLevels >= 1)
                {
                    levels = DROWcls.levelValue;
                    nLev = Math.Min(DROWcls.AllLevels + 1, levels.Length);
                }
            }
            catch { }

            // Fallback to the model's story levels 0..GetStoryNumbers(); a failure here returns
            // false.
            if (levels == null)
            {
                try
                {
                    int nw = StructuralModelAnalysisBridge.GetStoryNumbers();
                    levels = new double[nw + 1];
                    for (int i = 0; i <= nw; i++)
                        levels[i] = StructuralModelAnalysisBridge.GetStoryLevel(i);
                    nLev = levels.Length;
                }
                catch { return false; }
            }

            bool found = false;
            float bestT = float.MaxValue;
            // The smallest t of at least 0.02 wins. Example: origin height 10, dy -1 and levels 0,
            // 3 and 6 give t 10, 7 and 4, so level 6 is returned.
            for (int i = 0; i < nLev; i++)
            {
                float t = (float)((levels[i] - oy) / dy);
                if (t < 0.02f || t >= bestT) continue;
                bestT = t;
                draderexX = ox + t * dx;
                draderexY = -(oz + t * dz);
                draderexZ = levels[i];
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Ray vs an arbitrary plane given by an DRADEREX point and normal.
        /// Solves for the intersection along the screen pick ray and returns DRADEREX coordinates.
        /// </summary>
        public static bool TryRayHitDraderexPlane(int mouseX, int mouseY, int viewW, int viewH,
            double px, double py, double pz, double nx, double ny, double nz,
            out double draderexX, out double draderexY, out double draderexZ)
        {
            draderexX = draderexY = draderexZ = 0;
            float ox, oy, oz, dx, dy, dz;
            if (!BuildRayFromGl(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);

            double ox64 = ox, oy64 = oy, oz64 = oz;
            double dx64 = dx, dy64 = dy, dz64 = dz;
            // The plane point and normal are mapped to GL (X, Z, -Y) to match the ray.
            double pxx = px, pyy = pz, pzz = -py;
            double nxx = nx, nyy = nz, nzz = -ny;

            // Ray-plane intersection with t = ((P - O) · N) / (D · N). A near-zero denominator
            // means the ray runs parallel to the plane.
            double denom = nxx * dx64 + nyy * dy64 + nzz * dz64;
            if (Math.Abs(denom) < 1e-10) return false;
            double t = ((pxx - ox64) * nxx + (pyy - oy64) * nyy + (pzz - oz64) * nzz) / denom;
            // Intersections behind the origin or closer than 0.02 are rejected, as in the other
            // plane helpers.
            if (t < 0.02) return false;

            double gx = ox64 + t * dx64;
            double gy = oy64 + t * dy64;
            double gz = oz64 + t * dz64;
            // Converted back: GL (x, y, z) becomes DRADEREX (x, -z, y).
            draderexX = gx;
            draderexY = -gz;
            draderexZ = gy;
            return true;
        }

        /// <summary>Project an DRADEREX world point to screen using the GL modelview/projection.</summary>
        public static bool TryProjectDraderexToClient(double ax, double ay, double az, out float sx, out float sy)
        {
            sx = sy = 0;
            double[] model, proj;
            int[] viewport;
            // The matrices are read on every call; the loops in this class read them once and call
            // ProjectDraderexToClient instead.
            if (!GetGlMatrices(out model, out proj, out viewport)) return false;
            return ProjectDraderexToClient(ax, ay, az, model, proj, viewport, out sx, out sy);
        }

        /// <summary>
        /// Pick ray from the GL matrices via gluUnProject, with client Y flipped for OpenGL bottom-left.
        /// </summary>
        public static bool BuildRayFromGl(int mouseX, int mouseY, int viewW, int viewH,
            out float ox, out float oy, out float oz, out float dx, out float dy, out float dz)
        {
            // If the method fails, the outputs stay at a ray from the origin pointing down -z.
            dx = dy = 0;
            dz = -1;
            oz = oy = ox = 0;
            try
            {
                double[] model = new double[16];
                double[] proj = new double[16];
                int[] viewport = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
                // The GL viewport defines the pixel mapping. Below 2 pixels in either direction,
                // no ray is built.
                if (viewport[2] < 2 || viewport[3] < 2)
                    return false;

                double wx = mouseX - viewport[0];
                // Client Y points down and GL window Y points up. The -1 maps row 0 to the top
                // pixel. ProjectDraderexToClient applies the exact inverse.
                double wy = viewport[3] - (mouseY - viewport[1]) - 1.0;
                // A cursor outside the viewport is clamped to its edge pixels rather than
                // rejected. Example: with viewport (0, 0, 800, 600), client row 0 maps to GL row
                // 599, and row 700 clamps to 0.
                if (wx < 0.0 || wy < 0.0 || wx >= viewport[2] || wy >= viewport[3])
                {
                    if (wx < 0.0) wx = 0.0;
                    if (wy < 0.0) wy = 0.0;
                    if (wx >= viewport[2]) wx = viewport[2] - 1;
                    if (wy >= viewport[3]) wy = viewport[3] - 1;
                }

                double ray0x, ray0y, ray0z;
                // Unprojecting at depths 0 and 1 gives points on the near and far planes, so the
                // ray starts on the near plane, not at the eye.
                if (Glu.gluUnProject(wx, wy, 0.0, model, proj, viewport, out ray0x, out ray0y, out ray0z) == 0)
                    return false;
                double ray1x, ray1y, ray1z;
                if (Glu.gluUnProject(wx, wy, 1.0, model, proj, viewport, out ray1x, out ray1y, out ray1z) == 0)
                    return false;
                // Near-to-far direction: depth 0 is the near plane, depth 1 the far plane.
                ox = (float)ray0x;
                oy = (float)ray0y;
                oz = (float)ray0z;
                dx = (float)(ray1x - ray0x);
                dy = (float)(ray1y - ray0y);
                dz = (float)(ray1z - ray0z);
                Normalize(ref dx, ref dy, ref dz);
                return true;
            }
            catch
            {
                // Any failure while reading or unprojecting makes the caller fall back to
                // BuildRay.
                return false;
            }
        }

        /// <summary>
        /// Reconstructs a pick ray from the Camara fields, with a fixed 25-degree vertical
        /// half-angle and the viewW/viewH aspect ratio. There are two camera modes: an orbit camera
        /// whose eye is offset from an orbit center, and an angle camera at the negated eye vector
        /// with yaw angleY and pitch angleX.
        /// </summary>
        public static void BuildRay(int mouseX, int mouseY, int viewW, int viewH, out float ox, out float oy, out float oz, out float dx, out float dy, out float dz)
        {
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                ox = Camara.OrbitCenterX + Camara.eyex;
                oy = Camara.OrbitCenterY + Camara.eyey;
                oz = Camara.OrbitCenterZ + Camara.eyez;
                // Basis from the eye offset to the orbit center.
                float len = (float)System.Math.Sqrt(Camara.eyex * Camara.eyex + Camara.eyey * Camara.eyey + Camara.eyez * Camara.eyez);
                // A zero eye offset would give no forward direction; setting len to 1 keeps the
                // division finite.
                if (len < 0.0001f) len = 1f;
                float forwardX = -Camara.eyex / len, forwardY = -Camara.eyey / len, forwardZ = -Camara.eyez / len;
                // Right is the horizontal perpendicular of the eye offset, (eyez, 0, -eyex).
                // Looking straight up or down falls back to +x.
                float rightX = Camara.eyez, rightZ = -Camara.eyex;
                float rightLen = (float)System.Math.Sqrt(rightX * rightX + rightZ * rightZ);
                if (rightLen < 0.0001f) { rightX = 1f; rightZ = 0f; rightLen = 1f; }
                rightX /= rightLen;
                rightZ /= rightLen;
                float rightY = 0f;
                // Up is right × forward, written out with rightY equal to 0.
                float upX = -rightZ * forwardY, upY = rightZ * forwardX - rightX * forwardZ, upZ = rightX * forwardY;
                Normalize(ref upX, ref upY, ref upZ);
                float nx = viewW / (float)System.Math.Max(viewH, 1);
                float scale = (float)System.Math.Tan(Helper.DegreeToRad(25d));
                // Cursor to image-plane coordinates scaled by tan 25° and the aspect ratio.
                // Example: at 800×600 with the cursor at the right edge, x is 1 × 1.333 × 0.466 ≈
                // 0.622. The centre gives 0, which is straight forward.
                float x = (2f * mouseX / viewW - 1f) * nx * scale;
                float y = (1f - 2f * mouseY / viewH) * scale;
                dx = forwardX + rightX * x + upX * y;
                dy = forwardY + rightY * x + upY * y;
                dz = forwardZ + rightZ * x + upZ * y;
                Normalize(ref dx, ref dy, ref dz);
            }
            else
            {
                // Angle camera: the origin is the negated eye vector.
                ox = -Camara.eyex;
                oy = -Camara.eyey;
                oz = -Camara.eyez;
                double yaw = Helper.DegreeToRad(Camara.angleY);
                double pitch = Helper.DegreeToRad(Camara.angleX);
                // Forward from yaw and pitch. Yaw 0 and pitch 0 give forward (0, 0, -1), right (1,
                // 0, 0) and up (0, 1, 0).
                float fx = (float)(System.Math.Sin(yaw) * System.Math.Cos(pitch));
                float fy = (float)-System.Math.Sin(pitch);
                float fz = (float)(-System.Math.Cos(yaw) * System.Math.Cos(pitch));
                Normalize(ref fx, ref fy, ref fz);
                float rightX = -fz;
                float rightY = 0f;
                float rightZ = fx;
                Normalize(ref rightX, ref rightY, ref rightZ);
                float upX = rightY * fz - rightZ * fy;
                float upY = rightZ * fx - rightX * fz;
                float upZ = rightX * fy - rightY * fx;
                Normalize(ref upX, ref upY, ref upZ);
                float nx = viewW / (float)System.Math.Max(viewH, 1);
                float scale = (float)System.Math.Tan(Helper.DegreeToRad(25d));
                float x = (2f * mouseX / viewW - 1f) * nx * scale;
                float y = (1f - 2f * mouseY / viewH) * scale;
                dx = fx + rightX * x + upX * y;
                dy = fy + rightY * x + upY * y;
                dz = fz + rightZ * x + upZ * y;
                Normalize(ref dx, ref dy, ref dz);
            }
        }

        /// <summary>
        /// Each RayHitPoly overload reads face i of one surface store's coordinate arrays and maps
        /// its 1-based points to GL (X, Z, -Y) before the planar polygon test. The overloads differ
        /// only in array type.
        /// </summary>
        private static bool RayHitPoly(int i, int nPoints,
            MIBEZO.Core.Model.SurfaceArchWallDouble2D x, MIBEZO.Core.Model.SurfaceArchWallDouble2D y, MIBEZO.Core.Model.SurfaceArchWallDouble2D z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            return RayHitPlanarPoly(nPoints,
                j => x[i, j], j => z[i, j], j => -y[i, j],
                ox, oy, oz, dx, dy, dz, out tHit);
        }

        private static bool RayHitPoly(int i, int nPoints,
            MIBEZO.Core.Model.SurfaceShellDouble2D x, MIBEZO.Core.Model.SurfaceShellDouble2D y, MIBEZO.Core.Model.SurfaceShellDouble2D z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            return RayHitPlanarPoly(nPoints,
                j => x[i, j], j => z[i, j], j => -y[i, j],
                ox, oy, oz, dx, dy, dz, out tHit);
        }

        private static bool RayHitPoly(int i, int nPoints,
            MIBEZO.Core.Model.SurfaceFrameDouble2D x, MIBEZO.Core.Model.SurfaceFrameDouble2D y, MIBEZO.Core.Model.SurfaceFrameDouble2D z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            return RayHitPlanarPoly(nPoints,
                j => x[i, j], j => z[i, j], j => -y[i, j],
                ox, oy, oz, dx, dy, dz, out tHit);
        }

        private static bool RayHitPoly(int i, int nPoints,
            MIBEZO.Core.Model.SurfaceStairDouble2D x, MIBEZO.Core.Model.SurfaceStairDouble2D y, MIBEZO.Core.Model.SurfaceStairDouble2D z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            return RayHitPlanarPoly(nPoints,
                j => x[i, j], j => z[i, j], j => -y[i, j],
                ox, oy, oz, dx, dy, dz, out tHit);
        }

        private static bool RayHitPoly(int i, int nPoints,
            MIBEZO.Core.Model.SurfaceRoofDouble2D x, MIBEZO.Core.Model.SurfaceRoofDouble2D y, MIBEZO.Core.Model.SurfaceRoofDouble2D z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            return RayHitPlanarPoly(nPoints,
                j => x[i, j], j => z[i, j], j => -y[i, j],
                ox, oy, oz, dx, dy, dz, out tHit);
        }

        /// <summary>
        /// Ray-tests a polygon given by 1-based accessors in GL coordinates and returns the nearest
        /// hit distance. Three points form a triangle and four form a quad split along the 1-3
        /// diagonal. Larger polygons are triangulated by PlanarTessellator, and every triangle is
        /// tested.
        /// </summary>
        private static bool RayHitPlanarPoly(int nPoints, Func<int, double> x, Func<int, double> y, Func<int, double> z,
            float ox, float oy, float oz, float dx, float dy, float dz,
            out float tHit)
        {
            tHit = float.MaxValue;
            if (nPoints < 3) return false;
            if (nPoints == 3)
            {
                return RayHitTriangle(
                    (float)x(1), (float)y(1), (float)z(1),
                    (float)x(2), (float)y(2), (float)z(2),
                    (float)x(3), (float)y(3), (float)z(3),
                    ox, oy, oz, dx, dy, dz, out tHit);
            }

            if (nPoints == 4)
            {
                return RayHitQuad(
                    (float)x(1), (float)y(1), (float)z(1),
                    (float)x(2), (float)y(2), (float)z(2),
                    (float)x(3), (float)y(3), (float)z(3),
                    (float)x(4), (float)y(4), (float)z(4),
                    ox, oy, oz, dx, dy, dz, out tHit);
            }

            // Polygons with more than four corners: test every tessellated triangle.
            var polygon = new List<MIBEZO.GeometryCore.GeometryPoint3>(nPoints);
            for (int i = 1; i <= nPoints; i++)
                polygon.Add(new MIBEZO.GeometryCore.GeometryPoint3(x(i), y(i), z(i)));
            bool any = false;
            float best = float.MaxValue;
            foreach (MIBEZO.GeometryCore.GeometryTriangle triangle in MIBEZO.GeometryCore.PlanarTessellator.Tessellate(polygon))
            {
                MIBEZO.GeometryCore.GeometryTriangle local = triangle;
                float candidate;
                if (RayHitTriangle(
                        (float)local.A.X, (float)local.A.Y, (float)local.A.Z,
                        (float)local.B.X, (float)local.B.Y, (float)local.B.Z,
                        (float)local.C.X, (float)local.C.Y, (float)local.C.Z,
                        ox, oy, oz, dx, dy, dz, out candidate) &&
                    candidate < best)
                {
                    best = candidate;
                    any = true;
                }
            }
            if (any) tHit = best;
            return any;
        }

        /// <summary>
        /// Tests triangles ABC and ACD and returns the nearer hit, so a non-planar quad is tested
        /// as two flat halves along diagonal A-C.
        /// </summary>
        private static bool RayHitQuad(
            float ax, float ay, float az,
            float bx, float by, float bz,
            float cx, float cy, float cz,
            float dxv, float dyv, float dzv,
            float ox, float oy, float oz,
            float rdx, float rdy, float rdz,
            out float t)
        {
            t = float.MaxValue;
            float t1, t2;
            bool h1 = RayHitTriangle(ax, ay, az, bx, by, bz, cx, cy, cz, ox, oy, oz, rdx, rdy, rdz, out t1);
            bool h2 = RayHitTriangle(ax, ay, az, cx, cy, cz, dxv, dyv, dzv, ox, oy, oz, rdx, rdy, rdz, out t2);
            if (!h1 && !h2) return false;
            t = h1 && h2 ? Math.Min(t1, t2) : (h1 ? t1 : t2);
            return true;
        }

        /// <summary>
        /// Barycentric ray-triangle test (Möller-Trumbore) that solves for u and v on the triangle
        /// and t along the ray. Both windings count, because only a det near 0 is rejected. A hit
        /// must lie more than 1e-7 ahead of the origin. t is in units of the direction vector,
        /// which callers pass normalized.
        /// </summary>
        private static bool RayHitTriangle(
            float ax, float ay, float az,
            float bx, float by, float bz,
            float cx, float cy, float cz,
            float ox, float oy, float oz,
            float dx, float dy, float dz,
            out float t)
        {
            t = 0;
            float e1x = bx - ax, e1y = by - ay, e1z = bz - az;
            float e2x = cx - ax, e2y = cy - ay, e2z = cz - az;
            float px = dy * e2z - dz * e2y;
            float py = dz * e2x - dx * e2z;
            float pz = dx * e2y - dy * e2x;
            float det = e1x * px + e1y * py + e1z * pz;
            // A det near zero means the ray is parallel to the triangle's plane.
            if (det > -1e-7f && det < 1e-7f)
                return false;

            float inv = 1f / det;
            float tx = ox - ax, ty = oy - ay, tz = oz - az;
            float u = (tx * px + ty * py + tz * pz) * inv;
            if (u < 0f || u > 1f)
                return false;

            float qx = ty * e1z - tz * e1y;
            float qy = tz * e1x - tx * e1z;
            float qz = tx * e1y - ty * e1x;
            float v = (dx * qx + dy * qy + dz * qz) * inv;
            if (v < 0f || u + v > 1f)
                return false;

            t = (e2x * qx + e2y * qy + e2z * qz) * inv;
            return t > 1e-7f;
        }

        /// <summary>
        /// Normalizes in place. A near-zero vector becomes (0, 0, -1), the same fallback direction
        /// BuildRayFromGl starts with.
        /// </summary>
        private static void Normalize(ref float x, ref float y, ref float z)
        {
            float len = (float)System.Math.Sqrt(x * x + y * y + z * z);
            if (len < 1e-8f) { x = 0; y = 0; z = -1; return; }
            x /= len; y /= len; z /= len;
        }

        /// <summary>
        /// Projects an DRADEREX point to client pixels through GL (X, Z, -Y). Fails when projection
        /// fails or the depth is outside [0, 1], that is, the point is in front of the near plane
        /// or beyond the far plane.
        /// </summary>
        public static bool ProjectDraderexToClient(
            double ax, double ay, double az,
            double[] model, double[] proj, int[] viewport,
            out float sx, out float sy)
        {
            sx = sy = 0;
            double sxp, syp, syz;
            // gluProject receives (X, Z, -Y), so the point is projected in GL axes.
            if (Glu.gluProject(ax, az, -ay, model, proj, viewport, out sxp, out syp, out syz) == 0)
                return false;
            if (syz < 0.0 || syz > 1.0)
                return false;
            // Example: with viewport (0, 0, 800, 600), a window y of 599 gives client y 0, the top
            // row.
            sx = (float)(sxp + viewport[0]);
            // Flip to client Y-down; the inverse of BuildRayFromGl.
            sy = (float)(viewport[1] + (viewport[3] - syp - 1.0));
            return true;
        }

        /// <summary>
        /// Reads the current modelview, projection and viewport into new arrays. It fails on an
        /// exception or on a viewport under 2 pixels. Callers read these once per pass and reuse
        /// them for every projection.
        /// </summary>
        private static bool GetGlMatrices(out double[] model, out double[] proj, out int[] viewport)
        {
            model = new double[16];
            proj = new double[16];
            viewport = new int[4];
            try
            {
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
                return viewport[2] >= 2 && viewport[3] >= 2;
            }
            catch { return false; }
        }

        private static void AccumulateSurfaceScreenPts(
            int surfaceIndex, int nPts,
            Func<int, int, double> getX, Func<int, int, double> getY, Func<int, int, double> getZ,
            double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOnly = false)
        {
            for (int j = 1; j <= nPts; j++)
            {
                double ax = getX(surfaceIndex, j), ay = getY(surfaceIndex, j), az = getZ(surfaceIndex, j);
                if (sectionOnly && !DraderexPointInSection(ax, ay, az)) continue;
                float sx, sy;
                if (ProjectDraderexToClient(ax, ay, az, model, proj, viewport, out sx, out sy))
                {
                    px.Add(sx);
                    py.Add(sy);
                }
            }
        }

        /// <summary>
        /// Section-box containment in model coordinates; the rectangle selection uses it to drop
        /// points outside the box.
        /// </summary>
        private static bool DraderexPointInSection(double ax, double ay, double az)
        {
            return GlSectionBox.ContainsDraderexPoint(ax, ay, az);
        }

        /// <summary>Section-box filter applied to every pick kind, not to drawn faces only.</summary>
        internal static bool PassesSectionBoxElementFilter(Kind kind, int index)
        {
            // When filtering is inactive, or the index is 0 or below, everything passes, so
            // callers can apply this filter unconditionally.
            if (!GlSectionBox.IsPickFilteringActive || index <= 0)
                return true;

            switch (kind)
            {
                case Kind.Joint:
                    return GlSectionBox.ContainsDraderexPoint(
                        StructuralModelAnalysisBridge.GetX(index),
                        StructuralModelAnalysisBridge.GetY(index),
                        StructuralModelAnalysisBridge.GetZ(index));

                // Links and cables pass when their joint-to-joint segment, converted to GL (X, Z,
                // -Y), meets the pick volume. Missing entries or invalid joint numbers fail.
                case Kind.Link:
                {
                    StructuralLinkElement e;
                    if (!LinkElementStoreAccess.TryGet(index, out e) || e == null) return false;
                    int ji = e.JointI;
                    int jj = e.JointJ;
                    int nJ = StructuralModelAnalysisBridge.GetJointCount();
                    if (ji < 1 || jj < 1 || ji > nJ || jj > nJ) return false;
                    float ax = (float)StructuralModelAnalysisBridge.GetX(ji);
                    float az = (float)StructuralModelAnalysisBridge.GetZ(ji);
                    float ay = -(float)StructuralModelAnalysisBridge.GetY(ji);
                    float bx = (float)StructuralModelAnalysisBridge.GetX(jj);
                    float bz = (float)StructuralModelAnalysisBridge.GetZ(jj);
                    float by = -(float)StructuralModelAnalysisBridge.GetY(jj);
                    return GlSectionBox.GlSegmentIntersectsPickVolume(ax, az, ay, bx, bz, by);
                }

                case Kind.Cable:
                {
                    if (!CableStore.Any() || index < 1 || index > CableStore.Count) return false;
                    CableDef c = CableStore.Get(index);
                    int ji = c.JointI;
                    int jj = c.JointJ;
                    int nJ = StructuralModelAnalysisBridge.GetJointCount();
                    if (ji < 1 || jj < 1 || ji > nJ || jj > nJ) return false;
                    float ax = (float)StructuralModelAnalysisBridge.GetX(ji);
                    float az = (float)StructuralModelAnalysisBridge.GetZ(ji);
                    float ay = -(float)StructuralModelAnalysisBridge.GetY(ji);
                    float bx = (float)StructuralModelAnalysisBridge.GetX(jj);
                    float bz = (float)StructuralModelAnalysisBridge.GetZ(jj);
                    float by = -(float)StructuralModelAnalysisBridge.GetY(jj);
                    return GlSectionBox.GlSegmentIntersectsPickVolume(ax, az, ay, bx, bz, by);
                }

                // Frames pass when the segment between their first and second joints meets the
                // pick volume.
                case Kind.Frame:
                {
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(index);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(index);
                    float ax = (float)StructuralModelAnalysisBridge.GetX(j1);
                    float az = (float)StructuralModelAnalysisBridge.GetZ(j1);
                    float ay = -(float)StructuralModelAnalysisBridge.GetY(j1);
                    float bx = (float)StructuralModelAnalysisBridge.GetX(j2);
                    float bz = (float)StructuralModelAnalysisBridge.GetZ(j2);
                    float by = -(float)StructuralModelAnalysisBridge.GetY(j2);
                    return GlSectionBox.GlSegmentIntersectsPickVolume(ax, az, ay, bx, bz, by);
                }

                case Kind.Shell:
                    return ShellIntersectsSectionBox(index);

                case Kind.ArchWall:
                    return ArchWallIntersectsSectionBox(index);

                case Kind.Stair:
                    return StairIntersectsSectionBox(index);

                case Kind.Railing:
                    return RailingIntersectsSectionBox(index);

                case Kind.Roof:
                    return RoofIntersectsSectionBox(index);

                // Doors, windows and openings are judged by their host wall.
                case Kind.Door:
                case Kind.Window:
                case Kind.Opening:
                    return OpeningIntersectsSectionBox(index);

                // Kind.None and any other unlisted kind pass.
                default:
                    return true;
            }
        }

        /// <summary>
        /// A shell passes when any corner joint lies inside the section box, or when its GL
        /// bounding box meets the pick volume. A shell with no points fails.
        /// </summary>
        private static bool ShellIntersectsSectionBox(int shellIndex)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 1) return false;
            float minx = float.MaxValue, miny = float.MaxValue, minz = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue, maxz = float.MinValue;
            bool anyPoint = false;
            for (int j = 1; j <= n; j++)
            {
                int js = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                double x = StructuralModelAnalysisBridge.GetX(js);
                double y = StructuralModelAnalysisBridge.GetY(js);
                double z = StructuralModelAnalysisBridge.GetZ(js);
                if (GlSectionBox.ContainsDraderexPoint(x, y, z)) anyPoint = true;
                float gx = (float)x;
                float gz = (float)z;
                float gy = -(float)y;
                if (gx < minx) minx = gx;
                // The bounds are kept in GL axes: miny and maxy hold the DRADEREX Z range, and minz
                // and maxz hold -Y.
                if (gz < miny) miny = gz;
                if (gy < minz) minz = gy;
                if (gx > maxx) maxx = gx;
                if (gz > maxy) maxy = gz;
                if (gy > maxz) maxz = gy;
            }
            return anyPoint || GlSectionBox.WorldAabbIntersectsPickVolume(minx, miny, minz, maxx, maxy, maxz);
        }

        /// <summary>
        /// Same point-or-bounds rule over the wall's stored outline points; a missing wall fails.
        /// </summary>
        private static bool ArchWallIntersectsSectionBox(int wallIndex)
        {
            StructuralShellArchElement wall;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null) return false;
            int n = wall.PointNumbers;
            if (n < 1) return false;
            float minx = float.MaxValue, miny = float.MaxValue, minz = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue, maxz = float.MinValue;
            bool anyPoint = false;
            for (int j = 1; j <= n; j++)
            {
                double x = wall.PointXReal[j];
                double y = wall.PointYReal[j];
                double z = wall.PointZReal[j];
                if (GlSectionBox.ContainsDraderexPoint(x, y, z)) anyPoint = true;
                float gx = (float)x;
                float gz = (float)z;
                float gy = -(float)y;
                if (gx < minx) minx = gx;
                if (gz < miny) miny = gz;
                if (gy < minz) minz = gy;
                if (gx > maxx) maxx = gx;
                if (gz > maxy) maxy = gz;
                if (gy > maxz) maxz = gy;
            }
            return anyPoint || GlSectionBox.WorldAabbIntersectsPickVolume(minx, miny, minz, maxx, maxy, maxz);
        }

        /// <summary>
        /// Gathers every visible soup face of this stair. A stair with no such face fails;
        /// otherwise the point-or-bounds rule is applied over all of their points.
        /// </summary>
        private static bool StairIntersectsSectionBox(int stairIndex)
        {
            bool anyPoint = false;
            float minx = float.MaxValue, miny = float.MaxValue, minz = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue, maxz = float.MinValue;
            bool hasFace = false;
            for (int i = 1; i <= SurfaceStair.Number; i++)
            {
                if (SurfaceStair.Visible[i] != 0 || SurfaceStair.InStair[i] != stairIndex) continue;
                hasFace = true;
                int n = SurfaceStair.PointNumbers[i];
                for (int j = 1; j <= n; j++)
                {
                    double x = SurfaceStair.XReal[i, j];
                    double y = SurfaceStair.YReal[i, j];
                    double z = SurfaceStair.ZReal[i, j];
                    if (GlSectionBox.ContainsDraderexPoint(x, y, z)) anyPoint = true;
                    float gx = (float)x;
                    float gz = (float)z;
                    float gy = -(float)y;
                    if (gx < minx) minx = gx;
                    if (gz < miny) miny = gz;
                    if (gy < minz) minz = gy;
                    if (gx > maxx) maxx = gx;
                    if (gz > maxy) maxy = gz;
                    if (gy > maxz) maxz = gy;
                }
            }
            if (!hasFace) return false;
            return anyPoint || GlSectionBox.WorldAabbIntersectsPickVolume(minx, miny, minz, maxx, maxy, maxz);
        }

        /// <summary>
        /// Each point is included at its base and at railing height (1.0 when Height is 0.1 or
        /// less), so a box cutting only the top rail still passes.
        /// </summary>
        private static bool RailingIntersectsSectionBox(int railingIndex)
        {
            StructuralRailingElement rail;
            if (!RailingStoreAccess.TryGet(railingIndex, out rail) || rail == null) return false;
            int n = rail.PointNumbers;
            if (n < 1) return false;
            bool anyPoint = false;
            float minx = float.MaxValue, miny = float.MaxValue, minz = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue, maxz = float.MinValue;
            double heightD = rail.Height > 0.1 ? rail.Height : 1.0;
            for (int j = 1; j <= n; j++)
            {
                double x = rail.PointX[j];
                double y = rail.PointY[j];
                double z = rail.PointZ[j];
                if (GlSectionBox.ContainsDraderexPoint(x, y, z)) anyPoint = true;
                if (GlSectionBox.ContainsDraderexPoint(x, y, z + heightD)) anyPoint = true;
                AccGlAabb(x, y, z, ref minx, ref miny, ref minz, ref maxx, ref maxy, ref maxz);
                AccGlAabb(x, y, z + heightD, ref minx, ref miny, ref minz, ref maxx, ref maxy, ref maxz);
            }
            return anyPoint || GlSectionBox.WorldAabbIntersectsPickVolume(
                minx, miny, minz, maxx, maxy, maxz);
        }

        /// <summary>
        /// Extends a GL bounding box by an DRADEREX point mapped to (X, Z, -Y).
        /// </summary>
        private static void AccGlAabb(
            double ax, double ay, double az,
            ref float minx, ref float miny, ref float minz,
            ref float maxx, ref float maxy, ref float maxz)
        {
            // The bounds are kept in GL axes: the y pair receives the model Z and the z pair the
            // negated model Y.
            float gx = (float)ax;
            float gz = (float)az;
            float gy = -(float)ay;
            if (gx < minx) minx = gx;
            if (gz < miny) miny = gz;
            if (gy < minz) minz = gy;
            if (gx > maxx) maxx = gx;
            if (gz > maxy) maxy = gz;
            if (gy > maxz) maxz = gy;
        }

        /// <summary>
        /// Roofs follow the stair rule: visible soup faces of this roof only, failing when there
        /// are none.
        /// </summary>
        private static bool RoofIntersectsSectionBox(int roofIndex)
        {
            bool anyPoint = false;
            float minx = float.MaxValue, miny = float.MaxValue, minz = float.MaxValue;
            float maxx = float.MinValue, maxy = float.MinValue, maxz = float.MinValue;
            bool hasFace = false;
            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                if (SurfaceRoof.Visible[i] != 0 || SurfaceRoof.InRoof[i] != roofIndex) continue;
                hasFace = true;
                int n = SurfaceRoof.PointNumbers[i];
                for (int j = 1; j <= n; j++)
                {
                    double x = SurfaceRoof.XReal[i, j];
                    double y = SurfaceRoof.YReal[i, j];
                    double z = SurfaceRoof.ZReal[i, j];
                    if (GlSectionBox.ContainsDraderexPoint(x, y, z)) anyPoint = true;
                    float gx = (float)x;
                    float gz = (float)z;
                    float gy = -(float)y;
                    if (gx < minx) minx = gx;
                    if (gz < miny) miny = gz;
                    if (gy < minz) minz = gy;
                    if (gx > maxx) maxx = gx;
                    if (gz > maxy) maxy = gz;
                    if (gy > maxz) maxz = gy;
                }
            }
            if (!hasFace) return false;
            return anyPoint || GlSectionBox.WorldAabbIntersectsPickVolume(minx, miny, minz, maxx, maxy, maxz);
        }

        /// <summary>
        /// Looks the index up as a door, then as a window, then as an opening, and tests the first
        /// match's host wall. When no store has the index, the test fails.
        /// </summary>
        private static bool OpeningIntersectsSectionBox(int openingIndex)
        {
            StructuralShellArchDoor d;
            if (ArchOpeningStoreAccess.TryGetDoor(openingIndex, out d) && d != null)
                return ArchWallIntersectsSectionBox(d.ShellArchIndex);
            StructuralShellArchWindow w;
            if (ArchOpeningStoreAccess.TryGetWindow(openingIndex, out w) && w != null)
                return ArchWallIntersectsSectionBox(w.ShellArchIndex);
            StructuralShellArchOpening o;
            if (ArchOpeningStoreAccess.TryGetOpening(openingIndex, out o) && o != null)
                return ArchWallIntersectsSectionBox(o.ShellArchIndex);
            return false;
        }

        private static bool ScreenPtsHaveSectionWorld(
            int surfaceIndex, int nPts,
            Func<int, int, double> getX, Func<int, int, double> getY, Func<int, int, double> getZ)
        {
            if (!GlSectionBox.Enabled || !GlSectionBox.HasValidBox()) return true;
            for (int j = 1; j <= nPts; j++)
            {
                if (DraderexPointInSection(getX(surfaceIndex, j), getY(surfaceIndex, j), getZ(surfaceIndex, j)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Treats the projected points, in the order they were added, as a polygon. Window mode
        /// requires it fully inside the rectangle, crossing mode any overlap, and an empty list
        /// never matches.
        /// </summary>
        private static bool PolyMatchesRect(
            List<float> px, List<float> py, bool window,
            int minX, int maxX, int minY, int maxY)
        {
            int n = px.Count;
            if (n < 1) return false;
            float[] pxa = px.ToArray();
            float[] pya = py.ToArray();
            return window
                ? MIBEZO.Classes.PlanView.PlanSelectionRect.PolygonFullyInside(pxa, pya, n, minX, maxX, minY, maxY)
                : MIBEZO.Classes.PlanView.PlanSelectionRect.PolygonCrosses(pxa, pya, n, minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Rubber-band selection: window = fully inside, crossing = intersects.
        /// Clears the prior selection unless additive (shift).
        /// </summary>
        public static int SelectInScreenRect(int x0, int y0, int xb, int yb, bool additive)
        {
            // Rubber-band selection. Joints and frames are always tested; shells are tested while
            // analysis diagrams or loads are shown; otherwise, in full preview, walls, openings,
            // shells, stairs, roofs, railings, links and cables are tested. Each element is
            // projected with one set of matrices and matched by polygon or segment tests, and
            // matches set selection flags and are counted. Frames and shells are then expanded to
            // linked groups and piers, which the count does not include.
            MIBEZO.Classes.PlanView.PlanSelectionRect.Mode mode =
                MIBEZO.Classes.PlanView.PlanSelectionRect.Classify(x0, y0, xb, yb);
            // A rectangle classified as None changes nothing, not even the existing selection.
            if (mode == MIBEZO.Classes.PlanView.PlanSelectionRect.Mode.None)
                return 0;

            bool windowMode = mode == MIBEZO.Classes.PlanView.PlanSelectionRect.Mode.Window;
            int minX, maxX, minY, maxY;
            MIBEZO.Classes.PlanView.PlanSelectionRect.Normalize(x0, y0, xb, yb, out minX, out maxX, out minY, out maxY);

            double[] model, proj;
            int[] viewport;
            if (!GetGlMatrices(out model, out proj, out viewport))
                return 0;

            // The selection is cleared after the matrices are read and before any matching, so a
            // non-additive drag that catches nothing still empties it.
            if (!additive) GlSelection.ClearAll();

            int picked = 0;
            var pxl = new List<float>(32);
            var pyl = new List<float>(32);

            bool useSection = GlSectionBox.Enabled && GlSectionBox.HasValidBox();
            bool useAnalysis = GlAnalysisDiagram.IsActive || GlLoads.IsActive;
            bool diagramMode = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
            double visScale = Myglobals.DeformationScale;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            // Joints match on their single projected point, including points on the rectangle
            // edges, and use displaced positions in diagram mode.
            for (int j = 1; j <= nJ; j++)
            {
                if (!GlVisibility.IsJointPickable(j)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Joint, j)) continue;
                double jx = StructuralModelAnalysisBridge.GetX(j);
                double jy = StructuralModelAnalysisBridge.GetY(j);
                double jz = StructuralModelAnalysisBridge.GetZ(j);
                if (diagramMode)
                    GlAnalysisDiagram.GetJointWorldPosition(j, true, visScale, out jx, out jy, out jz);
                if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                    continue;

                float sx, sy;
                if (!ProjectDraderexToClient(jx, jy, jz, model, proj, viewport, out sx, out sy))
                    continue;
                if (sx < minX || sx > maxX || sy < minY || sy > maxY)
                    continue;
                StructuralModelAnalysisBridge.SetSelected(j, 1);
                picked++;
            }

            int nFrames = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nFrames; i++)
            {
                if (!GlVisibility.IsFramePickable(i)) continue;
                if (useAnalysis && !GlAnalysisDiagram.IsFrameTypeVisible(i)) continue;
                if (!PassesSectionBoxElementFilter(Kind.Frame, i)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i)) continue;
                if (useAnalysis && !GlAnalysisDiagram.PassesElevationDiagramSlice(i)) continue;

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double x1 = StructuralModelAnalysisBridge.GetX(j1);
                double y1 = StructuralModelAnalysisBridge.GetY(j1);
                double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double x2 = StructuralModelAnalysisBridge.GetX(j2);
                double y2 = StructuralModelAnalysisBridge.GetY(j2);
                double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                if (diagramMode)
                {
                    GlAnalysisDiagram.GetJointWorldPosition(j1, true, visScale, out x1, out y1, out z1);
                    GlAnalysisDiagram.GetJointWorldPosition(j2, true, visScale, out x2, out y2, out z2);
                }

                pxl.Clear();
                pyl.Clear();
                float sx1, sy1, sx2, sy2;
                // A frame endpoint outside the section box is dropped before projection, so a
                // frame cut by the box is matched on its remaining end only.
                if (DraderexPointInSection(x1, y1, z1) &&
                    ProjectDraderexToClient(x1, y1, z1, model, proj, viewport, out sx1, out sy1))
                { pxl.Add(sx1); pyl.Add(sy1); }
                if (DraderexPointInSection(x2, y2, z2) &&
                    ProjectDraderexToClient(x2, y2, z2, model, proj, viewport, out sx2, out sy2))
                { pxl.Add(sx2); pyl.Add(sy2); }

                if (useAnalysis)
                {
                    // Analysis diagrams: the member midpoint also takes part in the rectangle test.
                    double mx = (x1 + x2) * 0.5, my = (y1 + y2) * 0.5, mz = (z1 + z2) * 0.5;
                    float sxm, sym;
                    // The midpoint is not section-filtered, so it can be the only point when both
                    // ends lie outside the box.
                    if (ProjectDraderexToClient(mx, my, mz, model, proj, viewport, out sxm, out sym))
                    { pxl.Add(sxm); pyl.Add(sym); }
                }
                else
                {
                    bool handled = false;
                    // Outside analysis, a frame with two projected ends is matched as a segment.
                    // If that fails or an end was dropped, the corners of the frame's
                    // enhanced-mesh bounding box are tried instead.
                    if (pxl.Count >= 2)
                        handled = windowMode
                            ? MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentFullyInside(pxl[0], pyl[0], pxl[1], pyl[1], minX, maxX, minY, maxY)
                            : MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentCrosses(pxl[0], pyl[0], pxl[1], pyl[1], minX, maxX, minY, maxY);
                    if (!handled)
                    {
                        pxl.Clear();
                        pyl.Clear();
                        AccumulateEnhancedOwnerScreenPts(
                            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame, i,
                            model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count > 0)
                            handled = PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY);
                    }
                    if (!handled) continue;
                    StructuralModelAnalysisBridge.SetFrameSelected(i, 1);
                    picked++;
                    continue;
                }

                // Analysis path: the endpoints and the midpoint are matched as a polygon.
                if (pxl.Count == 0) continue;
                if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY))
                    continue;

                StructuralModelAnalysisBridge.SetFrameSelected(i, 1);
                picked++;
            }

            // Analysis diagrams: only shells besides joints and frames.
            if (useAnalysis)
            {
                int nSh = StructuralModelAnalysisBridge.GetShellCount();
                for (int si = 1; si <= nSh; si++)
                {
                    if (!GlVisibility.IsShellPickable(si)) continue;
                    if (!PassesSectionBoxElementFilter(Kind.Shell, si)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(si)) continue;
                    int st = StructuralModelAnalysisBridge.GetShellType(si);
                    if (st != 1 && st != 2 && st != 3 && st != 4) continue;
                    if ((st == 1 || st == 2 || st == 4) && !AmsDraw.IsShellEffectivelyShown(si)) continue;

                    pxl.Clear();
                    pyl.Clear();
                    AccumulateShellAuthoringScreenPts(si, model, proj, viewport, pxl, pyl, useSection);
                    if (pxl.Count == 0) continue;
                    if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;

                    StructuralModelAnalysisBridge.SetShellSelected(si, 1);
                    // Selecting a shell also marks each of its edges as selected.
                    int n = StructuralModelAnalysisBridge.GetShellPointNumbers(si);
                    for (int j = 1; j <= n; j++)
                        StructuralModelAnalysisBridge.SetShellSelectedLine(si, j, 1);
                    picked++;
                }

                // Expansion also runs before this early return, and picked does not count the
                // expanded members.
                GlSelection.ExpandSelectedFramesByLinkedGroups();
                MIBEZO.ShearWallDesigner.PierViewOptions.ExpandSelectedShellsByPier();
                return picked;
            }

            // Full preview: walls, openings, shells, stairs, roofs, railings, links and cables.
            if (GlPreviewScope.IsFull)
            {
                // Walls match on an eight-corner box around their first edge. The enhanced Wall
                // bounds are the fallback when no corner projects.
                for (int i = 1; i <= ShellArch.Number; i++)
                {
                    if (!GlVisibility.IsArchWallPickable(i)) continue;
                    if (!PassesSectionBoxElementFilter(Kind.ArchWall, i)) continue;
                    StructuralShellArchElement wall;
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out wall) || wall == null) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(i)) continue;

                    pxl.Clear();
                    pyl.Clear();
                    AccumulateArchWallAuthoringScreenPts(wall, model, proj, viewport, pxl, pyl, useSection);
                    if (pxl.Count == 0)
                        AccumulateEnhancedOwnerScreenPts(
                            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall, i,
                            model, proj, viewport, pxl, pyl, useSection);
                    if (pxl.Count == 0) continue;
                    if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;
                    wall.Selected = 1;
                    picked++;
                }

                // Openings are matched in a separate pass by the four corners of their quad on the
                // wall line. Each opening goes through the section filter for its own kind, which
                // resolves to its host wall.
                for (int i = 1; i <= ShellArch.Number; i++)
                {
                    if (!GlVisibility.IsArchWallPickable(i)) continue;
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out StructuralShellArchElement armWall) || armWall == null) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(i)) continue;
                    var ops = ArchOpeningSupport.CollectOpenings(i);
                    if (ops.Count == 0) continue;
                    double Lw = ArchOpeningSupport.WallLength(armWall);
                    if (Lw < 1e-9) continue;
                    double ux = (armWall.PointXReal[2] - armWall.PointXReal[1]) / Lw;
                    double uy = (armWall.PointYReal[2] - armWall.PointYReal[1]) / Lw;

                    foreach (var op in ops)
                    {
                        if (!GlVisibility.IsOpeningOperationPickable(op.IsDoor, op.IsVoid, op.InstanceIndex))
                            continue;
                        GlPick.Kind opKind = op.IsVoid ? Kind.Opening : op.IsDoor ? Kind.Door : Kind.Window;
                        if (!PassesSectionBoxElementFilter(opKind, op.InstanceIndex)) continue;
                        pxl.Clear();
                        pyl.Clear();
                        double px0 = armWall.PointXReal[1] + ux * op.S0;
                        double py0 = armWall.PointYReal[1] + uy * op.S0;
                        double px1 = armWall.PointXReal[1] + ux * op.S1;
                        double py1 = armWall.PointYReal[1] + uy * op.S1;
                        TryAddProj(px0, py0, op.Z0, model, proj, viewport, pxl, pyl, useSection);
                        TryAddProj(px1, py1, op.Z0, model, proj, viewport, pxl, pyl, useSection);
                        TryAddProj(px1, py1, op.Z1, model, proj, viewport, pxl, pyl, useSection);
                        TryAddProj(px0, py0, op.Z1, model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0) continue;
                        if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;
                        if (op.IsDoor)
                        {
                            StructuralShellArchDoor dRef;
                            if (ArchOpeningStoreAccess.TryGetDoor(op.InstanceIndex, out dRef) && dRef != null)
                            {
                                dRef.Selected = 1;
                                // Opening selection flags are written on the store objects, and
                                // the store is marked dirty after each one.
                                ArchOpeningStoreAccess.MarkDirty();
                                picked++;
                            }
                        }
                        else if (op.IsVoid)
                        {
                            StructuralShellArchOpening oref;
                            if (ArchOpeningStoreAccess.TryGetOpening(op.InstanceIndex, out oref) && oref != null)
                            {
                                oref.Selected = 1;
                                ArchOpeningStoreAccess.MarkDirty();
                                picked++;
                            }
                        }
                        else
                        {
                            StructuralShellArchWindow wref;
                            if (ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out wref) && wref != null)
                            {
                                wref.Selected = 1;
                                ArchOpeningStoreAccess.MarkDirty();
                                picked++;
                            }
                        }
                    }
                }

                // This path checks neither shell type nor AmsDraw visibility, unlike the analysis
                // path. The enhanced Slab bounds are the fallback.
                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= shellCount; i++)
                {
                    if (!GlVisibility.IsShellPickable(i)) continue;
                    if (!PassesSectionBoxElementFilter(Kind.Shell, i)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(i)) continue;
                    pxl.Clear();
                    pyl.Clear();
                    AccumulateShellAuthoringScreenPts(i, model, proj, viewport, pxl, pyl, useSection);
                    if (pxl.Count == 0)
                        AccumulateEnhancedOwnerScreenPts(
                            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab, i,
                            model, proj, viewport, pxl, pyl, useSection);
                    if (pxl.Count == 0) continue;
                    if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;

                    StructuralModelAnalysisBridge.SetShellSelected(i, 1);
                    int n = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    for (int j = 1; j <= n; j++)
                        StructuralModelAnalysisBridge.SetShellSelectedLine(i, j, 1);
                    picked++;
                }

                // Stairs, roofs and railings are considered only while their global display
                // toggles are on.
                if (GlVisibility.Stairs)
                {
                    for (int i = 1; i <= Stair.Number; i++)
                    {
                        if (!GlVisibility.IsStairPickable(i)) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Stair, i)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(i)) continue;
                        pxl.Clear();
                        pyl.Clear();
                        // Matches the stair's path points from the stair store, falling back to
                        // the enhanced Stair bounds.
                        AccumulateStairPathScreenPts(i, model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0)
                            AccumulateEnhancedOwnerScreenPts(
                                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair, i,
                                model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0) continue;
                        if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;
                        StairElements stRef;
                        if (MIBEZO.Core.Model.StairStoreAccess.TryGetStair(i, out stRef) && stRef != null)
                        {
                            stRef.Selected = 1;
                            picked++;
                        }
                    }
                }

                if (GlVisibility.Roofs)
                {
                    for (int i = 1; i <= Roof.Number; i++)
                    {
                        StructuralRoofElement roofR;
                        if (!RoofStoreAccess.TryGet(i, out roofR) || roofR == null) continue;
                        if (!GlVisibility.IsRoofPickable(i)) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Roof, i)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneRoofFilter(i)) continue;
                        pxl.Clear();
                        pyl.Clear();
                        int n = roofR.PointNumbers;
                        // Roofs match on their stored outline points, falling back to the enhanced
                        // Roof bounds.
                        for (int j = 1; j <= n; j++)
                            TryAddProj(roofR.PointX[j], roofR.PointY[j], roofR.PointZ[j], model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0)
                            AccumulateEnhancedOwnerScreenPts(
                                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Roof, i,
                                model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0) continue;
                        if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;
                        roofR.Selected = 1;
                        picked++;
                    }
                }

                if (GlVisibility.Railings)
                {
                    for (int i = 1; i <= Railing.Number; i++)
                    {
                        StructuralRailingElement railR;
                        if (!RailingStoreAccess.TryGet(i, out railR) || railR == null) continue;
                        if (!GlVisibility.IsRailingPickable(i)) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Railing, i)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneRailingFilter(i)) continue;
                        pxl.Clear();
                        pyl.Clear();
                        int n = railR.PointNumbers;
                        double heightD = railR.Height > 0.1 ? railR.Height : 1.0;
                        // Base points forward and then top points backward trace one closed
                        // outline: for three points this is B1, B2, B3, T3, T2, T1.
                        for (int j = 1; j <= n; j++)
                            TryAddProj(railR.PointX[j], railR.PointY[j], railR.PointZ[j], model, proj, viewport, pxl, pyl, useSection);
                        for (int j = n; j >= 1; j--)
                            TryAddProj(railR.PointX[j], railR.PointY[j], railR.PointZ[j] + heightD, model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0)
                            AccumulateEnhancedOwnerScreenPts(
                                MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Railing, i,
                                model, proj, viewport, pxl, pyl, useSection);
                        if (pxl.Count == 0) continue;
                        if (!PolyMatchesRect(pxl, pyl, windowMode, minX, maxX, minY, maxY)) continue;
                        railR.Selected = 1;
                        picked++;
                    }
                }

                int nJLink = StructuralModelAnalysisBridge.GetJointCount();
                // Links and cables match as single segments between their projected joints. If
                // either end fails to project, the element is skipped.
                for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
                {
                    StructuralLinkElement e;
                    if (!LinkElementStoreAccess.TryGet(i, out e) || e == null) continue;
                    if (e.Visible != 0) continue;
                    if (!PassesSectionBoxElementFilter(Kind.Link, i)) continue;
                    int ji = e.JointI;
                    int jj = e.JointJ;
                    if (ji < 1 || jj < 1 || ji > nJLink || jj > nJLink || ji == jj) continue;

                    float p1x, p1y, p2x, p2y;
                    if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(ji),
                            StructuralModelAnalysisBridge.GetY(ji), StructuralModelAnalysisBridge.GetZ(ji), model, proj, viewport, out p1x, out p1y))
                        continue;
                    if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(jj),
                            StructuralModelAnalysisBridge.GetY(jj), StructuralModelAnalysisBridge.GetZ(jj), model, proj, viewport, out p2x, out p2y))
                        continue;
                    bool handled = windowMode
                        ? MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentFullyInside(p1x, p1y, p2x, p2y, minX, maxX, minY, maxY)
                        : MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentCrosses(p1x, p1y, p2x, p2y, minX, maxX, minY, maxY);
                    if (!handled) continue;
                    e.Selected = 1;
                    picked++;
                }

                if (CableStore.Any())
                {
                    var cables = CableStore.All();
                    int nJCab = StructuralModelAnalysisBridge.GetJointCount();
                    for (int i = 1; i <= cables.Count; i++)
                    {
                        CableDef c = cables[i - 1];
                        int ji = c.JointI;
                        int jj = c.JointJ;
                        if (ji < 1 || jj < 1 || ji > nJCab || jj > nJCab || ji == jj) continue;
                        if (!PassesSectionBoxElementFilter(Kind.Cable, i)) continue;

                        float p1x, p1y, p2x, p2y;
                        if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(ji),
                                StructuralModelAnalysisBridge.GetY(ji), StructuralModelAnalysisBridge.GetZ(ji),
                                model, proj, viewport, out p1x, out p1y))
                            continue;
                        if (!ProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(jj),
                                StructuralModelAnalysisBridge.GetY(jj), StructuralModelAnalysisBridge.GetZ(jj),
                                model, proj, viewport, out p2x, out p2y))
                            continue;
                        bool handled = windowMode
                            ? MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentFullyInside(p1x, p1y, p2x, p2y, minX, maxX, minY, maxY)
                            : MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentCrosses(p1x, p1y, p2x, p2y, minX, maxX, minY, maxY);
                        if (!handled) continue;
                        // Cable selection goes through CableUi with the 1-based cable number.
                        CableUi.SetSelected(i, true);
                        picked++;
                    }
                }
            }
            // Expansion runs even when nothing was picked.
            GlSelection.ExpandSelectedFramesByLinkedGroups();
            MIBEZO.ShearWallDesigner.PierViewOptions.ExpandSelectedShellsByPier();
            return picked;
        }

        /// <summary>
        /// Projects a shell's corner joints plus its DX/DY/DZ offset and skips unassigned joints. A
        /// shell with fewer than two points adds nothing.
        /// </summary>
        private static void AccumulateShellAuthoringScreenPts(
            int shellIndex, double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOn)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 2) return;
            double dx = StructuralModelAnalysisBridge.GetShellDX(shellIndex);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shellIndex);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shellIndex);
            for (int j = 1; j <= n; j++)
            {
                int js = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                if (js <= 0) continue;
                TryAddProj(
                    StructuralModelAnalysisBridge.GetX(js) + dx,
                    StructuralModelAnalysisBridge.GetY(js) + dy,
                    StructuralModelAnalysisBridge.GetZ(js) + dz,
                    model, proj, viewport, px, py, sectionOn);
            }
        }

        /// <summary>
        /// Builds an eight-corner box around the wall's first edge: both end points shifted by
        /// ±halfT along the plan normal, at the lowest and highest Z of all wall points. Example:
        /// points (0,0) and (4,0) with halfT 0.1 give corners at y ±0.1 over x 0 and 4.
        /// </summary>
        private static void AccumulateArchWallAuthoringScreenPts(
            StructuralShellArchElement wall, double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOn)
        {
            if (wall == null || wall.PointNumbers < 2) return;
            double ux1 = wall.PointXReal[1];
            double uy1 = wall.PointYReal[1];
            double ux2 = wall.PointXReal[2];
            double uy2 = wall.PointYReal[2];
            double ux = ux2 - ux1, uy = uy2 - uy1;
            double ulen = Math.Sqrt(ux * ux + uy * uy);
            if (ulen < 1e-9) return;
            double ax = ux / ulen, ay = uy / ulen;
            double nx = -ay, ny = ax;
            double halfT = 0.05;
            if (ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                halfT = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));

            double z0 = wall.PointZReal[1];
            double z1 = wall.PointZReal[1];
            for (int i = 1; i <= wall.PointNumbers; i++)
            {
                double z = wall.PointZReal[i];
                if (z < z0) z0 = z;
                if (z > z1) z1 = z;
            }
            // With roof clipping set, the top is raised to cover both clip heights.
            if (wall.RoofClipHasIntent == 1)
            {
                z1 = Math.Max(z1, wall.RoofClipTopZ1);
                z1 = Math.Max(z1, wall.RoofClipTopZ2);
            }
            // A flat wall is given a nominal height of 0.1 so the box is not degenerate.
            if (z1 < z0 + 1e-6) z1 = z0 + 0.1;

            double[] qx = {
                ux1 + nx * halfT, ux1 - nx * halfT,
                ux2 + nx * halfT, ux2 - nx * halfT
            };
            double[] qy = {
                uy1 + ny * halfT, uy1 - ny * halfT,
                uy2 + ny * halfT, uy2 - ny * halfT
            };
            double[] qz = { z0, z1 };
            for (int q = 0; q < 4; q++)
                for (int zj = 0; zj < 2; zj++)
                    TryAddProj(qx[q], qy[q], qz[zj], model, proj, viewport, px, py, sectionOn);
        }

        /// <summary>
        /// Projects the stair's stored path points in order; a missing stair or an empty path adds
        /// nothing.
        /// </summary>
        private static void AccumulateStairPathScreenPts(
            int stairIndex, double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOn)
        {
            StairElements e;
            if (!StairStoreAccess.TryGetStair(stairIndex, out e) || e == null) return;
            int n = e.PointNumbers;
            if (n < 1) return;
            for (int i = 1; i <= n; i++)
                TryAddProj(e.PointXR[i], e.PointYR[i], e.PointZR[i], model, proj, viewport, px, py, sectionOn);
        }

        /// <summary>
        /// Projects the 8 corners of the owner's mesh bounding box. The bounds are in GL axes and
        /// are mapped back to DRADEREX before projection.
        /// </summary>
        private static void AccumulateEnhancedOwnerScreenPts(
            MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, int owner,
            double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOn)
        {
            // An owner of 0 or below, a failed cache lookup, a missing submesh or invalid owner
            // bounds all add no points.
            if (owner <= 0) return;
            MIBEZO.OpenGL.Enhanced.EnhancedArchMesh mesh = null;
            try { mesh = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryGet(); }
            catch { }
            if (mesh == null) return;
            MIBEZO.OpenGL.Enhanced.EnhancedArchSubmesh sub;
            if (!mesh.Submeshes.TryGetValue(material, out sub) || sub == null) return;
            MIBEZO.OpenGL.Enhanced.EnhancedArchBounds b;
            if (!sub.OwnerBounds.TryGetValue(owner, out b) || !b.Valid) return;
            float[] xs = { b.MinX, b.MaxX };
            float[] ys = { b.MinY, b.MaxY };
            float[] zs = { b.MinZ, b.MaxZ };
            for (int ix = 0; ix < 2; ix++)
                for (int iy = 0; iy < 2; iy++)
                    for (int iz = 0; iz < 2; iz++)
                    {
                        double ax = xs[ix];
                        double ay = ys[iy];
                        // GL z is -Y, so DRADEREX Y = -z. The call passes (x, Y, height) in DRADEREX
                        // order, which is why az and ay swap places.
                        double az = -zs[iz];
                        TryAddProj(ax, az, ay, model, proj, viewport, px, py, sectionOn);
                    }
        }

        /// <summary>
        /// Projects one DRADEREX point and appends it. With sectionOnly set, points outside the
        /// section box are dropped first.
        /// </summary>
        private static void TryAddProj(
            double ax, double ay, double az,
            double[] model, double[] proj, int[] viewport,
            List<float> px, List<float> py, bool sectionOnly = false)
        {
            // Points that fail to project are dropped silently, so an outline can end up with
            // fewer points than the element has.
            if (sectionOnly && !DraderexPointInSection(ax, ay, az)) return;
            float sx, sy;
            if (ProjectDraderexToClient(ax, ay, az, model, proj, viewport, out sx, out sy))
            {
                px.Add(sx);
                py.Add(sy);
            }
        }
    }
}
