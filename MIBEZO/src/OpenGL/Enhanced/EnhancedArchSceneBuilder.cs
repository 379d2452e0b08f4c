/*
 * Builds the architectural mesh for walls, openings, roofs, stairs and railings from the
 * shell-wall and SurfaceRoof stores, and can also rebuild a subset of walls inside an existing
 * mesh. Each wall becomes a Plan (axis, thickness, profile), is split at full crossings, mitred at
 * shared endpoints or clipped to a host face, then emitted as a solid while many passes mark or
 * suppress feature edges. Plans carry shared mutable state (corner points, clip flags, face gaps,
 * T-join stations) that the corner and gap passes write and the emit and marking passes read, so
 * the order BuildPlans, ExpandFullCrossingSplits, MergePlanCorners, EnsureSameTopIntersectionGaps,
 * then emission must be kept. Feature edges are addressed by vertex index pairs that mesh.Vertex
 * returns for coordinates recomputed with the same V and VertexAtOffset helpers used for emission.
 * Mesh vertices hold plan x in X, elevation in Y and negated plan y in Z, so predicates convert
 * them back as (X, -Z, Y).
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    internal static class EnhancedArchSceneBuilder
    {
        /// <summary>
        /// Shared length tolerance in model units: below it a length, station span or height counts
        /// as zero, two sorted stations count as the same, and a station counts as lying on a wall
        /// end.
        /// </summary>
        private const double Eps = .0001;

        /// <summary>
        /// Scans the TriangleOwners list of the material's submesh for an entry equal to owner; a
        /// null mesh, a non-positive owner or a material without a submesh all answer false, so
        /// false simply means no triangle of that owner was found.
        /// </summary>
        private static bool MeshHasOwnerTriangles(EnhancedArchMesh mesh, EnhancedArchMaterial material, int owner)
        {
            if (mesh == null || owner <= 0) return false;
            EnhancedArchSubmesh s;
            if (!mesh.Submeshes.TryGetValue(material, out s) || s == null) return false;
            for (int k = 0; k < s.TriangleOwners.Count; k++)
                if (s.TriangleOwners[k] == owner) return true;
            return false;
        }

        /// <summary>
        /// Replaces the geometry of the given walls in an existing mesh and returns true only when
        /// wall geometry was emitted and every requested visible wall still owns Wall triangles.
        /// The set is widened to crossing, stacked, joint and T-join partners because their mitres,
        /// clips and face gaps depend on each other. Each widening round builds plans again, so the
        /// plans always reflect the wall store after the latest roof clipping.
        /// </summary>
        internal static bool RebuildWalls(EnhancedArchMesh mesh, HashSet<int> wallIds)
        {
            if (mesh == null || wallIds == null || wallIds.Count == 0) return false;
            // The untouched copy is what the final completeness check walks; neighbours pulled in
            // by the expansions are rebuilt but are not required to produce triangles.
            var requestedWallIds = new HashSet<int>(wallIds);
            // This copy grows through the crossing, stacked, joint and T-join expansions and then
            // drives stripping, emission and every edge pass.
            var rebuildWallIds = new HashSet<int>(wallIds);
            ExpandCrossingPartnerWalls(rebuildWallIds);
            ArchOpeningSupport.ExpandStackedPlanPartners(rebuildWallIds);
            // When roofs exist but no SurfaceRoof faces have been generated yet, they are
            // generated first so the roof clipping and crease steps have faces to read; an
            // exception there is swallowed and the rebuild continues.
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
            {
                try { AmsDraw.MakeAllSurfaceRoofs(false); }
                catch { }
            }
            // This first plan pass only serves to discover joints for the expansion; the plans are
            // discarded once roof clipping has run.
            List<Plan> plans = BuildPlans();
            if (plans == null || plans.Count == 0) return false;
            ExpandFullCrossingSplits(plans);
            List<List<Endpoint>> joints;
            // MergePlanCorners mutates the plans and fills joints; the joints are used here to
            // pull every wall that shares a corner with a selected wall into the rebuild set.
            MergePlanCorners(plans, out joints);
            ExpandJointPartnerWalls(joints, rebuildWallIds);
            // Roof clipping runs on the widened set before plans are built again, so the second
            // BuildPlans reads the store after clipping.
            Classes.RoofWallClip.ClipArchWallsToRoofs(rebuildWallIds);
            plans = BuildPlans();
            if (plans == null || plans.Count == 0) return false;
            ExpandFullCrossingSplits(plans);
            // The second merge result is stored on the mesh as the count of endpoints whose mitre
            // could not be solved; the T-join round below overwrites it if it runs.
            mesh.UnmatchedSharedCornerVertexCount = MergePlanCorners(plans, out joints);
            // Face gaps must be registered before EmitWall, because CollectWallAuthored and
            // ApplyHostFaceOutlineGaps read FaceOutlineGaps and FaceTJoinStations from these
            // plans.
            EnsureSameTopIntersectionGaps(plans);
            // The size before T-join expansion tells whether new walls were added; only then is
            // another round of clipping, plan building and corner merging run.
            int expBefore = rebuildWallIds.Count;
            ExpandTJoinPartnerWalls(plans, rebuildWallIds);
            if (rebuildWallIds.Count > expBefore)
            {
                // Walls added by the T-join pass are clipped to roofs and the plans are built
                // again, so the emitted plans include the clipped state of the newcomers as well.
                Classes.RoofWallClip.ClipArchWallsToRoofs(rebuildWallIds);
                plans = BuildPlans();
                if (plans == null || plans.Count == 0) return false;
                ExpandFullCrossingSplits(plans);
                mesh.UnmatchedSharedCornerVertexCount = MergePlanCorners(plans, out joints);
                EnsureSameTopIntersectionGaps(plans);
                ExpandJointPartnerWalls(joints, rebuildWallIds);
                ExpandTJoinPartnerWalls(plans, rebuildWallIds);
            }
            // Door leaves, window frames and glass are emitted by EmitWall with the opening's
            // InstanceIndex as owner, so the owners hosted on rebuilt walls are collected here and
            // stripped together with the wall triangles before re-emission.
            var openDoors = new HashSet<int>();
            var openWindows = new HashSet<int>();
            CollectOpeningOwnersOnWalls(rebuildWallIds, openDoors, openWindows);
            // Wall-material geometry is stripped by owner for every wall in the rebuild set; other
            // walls and other materials stay in the mesh.
            mesh.StripOwnersNoRemap(EnhancedArchMaterial.Wall, rebuildWallIds, true);
            if (openDoors.Count > 0) mesh.StripOwnersNoRemap(EnhancedArchMaterial.DoorLeaf, openDoors, true);
            if (openWindows.Count > 0)
            {
                mesh.StripOwnersNoRemap(EnhancedArchMaterial.Frame, openWindows, true);
                mesh.StripOwnersNoRemap(EnhancedArchMaterial.Glass, openWindows, true);
            }
            // The triangle key set is rebuilt and stale feature-edge marks pruned once every strip
            // is done and before any new triangle is added.
            mesh.RebuildTriangleKeySetPublic();
            mesh.PruneStaleFeatureEdgeMarksPublic();
            bool emitted1 = false;
            // Only plans of walls in the rebuild set are emitted, but EmitWall still receives the
            // full plan list because its stacked-seam and face-gap lookups look at neighbouring
            // walls.
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || !rebuildWallIds.Contains(p.Wall)) continue;
                EmitWall(mesh, p, plans);
                emitted1 = true;
            }
            // No plan of the rebuild set reached EmitWall, so the call reports failure.
            if (!emitted1) return false;
            // A targeted rebuild must not replace the complete mesh with half a building
            // merely because one requested wall no longer produces geometry.
            foreach (int expectedWall in requestedWallIds)
            {
                if (expectedWall <= 0) continue;
                StructuralShellArchElement el;
                if (!ShellArchStoreAccess.TryGetShellArch(expectedWall, out el) || el == null) continue;
                if (el.Visible != 0 || el.PointNumbers < 3) continue;
                if (!MeshHasOwnerTriangles(mesh, EnhancedArchMaterial.Wall, expectedWall))
                    return false;
            }
            // The joint-based passes below use only joints that include at least one rebuilt wall;
            // the list holds the same joint objects, not copies.
            List<List<Endpoint>> filteredJoints = FilterJointsTouchingWalls(joints, rebuildWallIds);
            // Join cores are emitted only for joints touching the rebuild set.
            EmitJoinCores(mesh, filteredJoints);
            // First round of boundary marking for the rebuilt walls, followed by the collinear,
            // branch-break, stacked-storey and roof-wall suppression passes; the same mark passes
            // are repeated afterwards because those suppress passes can reach the same vertex
            // pairs.
            MarkJoinedWallBoundaries(mesh, filteredJoints, plans);
            MarkClippedTJoinBoundaries(mesh, plans, rebuildWallIds);
            MarkCrossingWallBoundaries(mesh, plans, rebuildWallIds);
            SuppressCollinearAbutmentSeams(mesh, plans, rebuildWallIds);
            MarkBranchBreakLinesAtJoints(mesh, filteredJoints);
            SuppressAllStackedStoreySeams(mesh, plans, rebuildWallIds);
            ApplyRoofWallIntersectionFinish(mesh, plans, rebuildWallIds);
            MarkJoinedWallBoundaries(mesh, filteredJoints, plans);
            MarkClippedTJoinBoundaries(mesh, plans, rebuildWallIds);
            MarkCrossingWallBoundaries(mesh, plans, rebuildWallIds);
            MarkBranchBreakLinesAtJoints(mesh, filteredJoints);
            // Only edges not incident to walls are tested; each endpoint is converted back to plan
            // coordinates (X, -Z, Y) and the edge is suppressed when both ends lie on one wall's
            // solid.
            mesh.SuppressNonWallIncidentIf((ia, ib) =>
            {
                EnhancedArchVertex va = mesh.Vertices[ia], vb = mesh.Vertices[ib];
                return RoofSegmentGhostsOnWallFace(plans, va.X, -va.Z, va.Y, vb.X, -vb.Z, vb.Y);
            });
            // Opening box depth creases are suppressed again after the broad passes above, using
            // the same box sizes EmitWall produced.
            ResuppressOpeningBoxDepthCreases(mesh, plans, rebuildWallIds);
            // Roof creases are re-marked from RoofOutlineSupport segments after the suppress
            // passes, with the same offsets EmitRoofs uses.
            RemarqueAllRoofCreases(mesh, plans);
            MarkJoinedWallBoundaries(mesh, filteredJoints, plans);
            MarkClippedTJoinBoundaries(mesh, plans, rebuildWallIds);
            MarkCrossingWallBoundaries(mesh, plans, rebuildWallIds);
            MarkBranchBreakLinesAtJoints(mesh, filteredJoints);
            // From here the passes run over all plans and the unfiltered joints, so walls outside
            // the rebuild set also get their T-join, collinear, branch-break and stacked-seam
            // strokes reapplied.
            MarkClippedTJoinBoundaries(mesh, plans);
            RemarqueStackedStepThicknessShorts(mesh, plans, rebuildWallIds);
            SuppressCollinearAbutmentSeams(mesh, plans);
            MarkBranchBreakLinesAtJoints(mesh, joints);
            SuppressAllStackedStoreySeams(mesh, plans);
            // After all passes, edges exempt from wall-ghost suppression are unsuppressed, then
            // every material's submesh is finalised, including materials this method did not emit
            // into.
            mesh.UnsuppressWallGhostExemptEdges();
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Wall);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.DoorLeaf);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Frame);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Glass);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Roof);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.StructuralFrame);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Slab);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Stair);
            // A rebuild touching twelve or more walls is reported as a full GPU mutation; smaller
            // ones report only the wall family.
            if (rebuildWallIds.Count >= 12)
                mesh.NoteFullGpuMutationPublic();
            else
                mesh.NoteWallFamilyGpuMutationPublic();
            return true;
        }

        /// <summary>
        /// Suppresses and removes boundary edges on rebuilt walls' faces that
        /// IsUnauthorizedWallFaceStroke classes as strokes outside the authored outline. Authored
        /// outlines are built only for rebuilt plans, while the full plan list stays available for
        /// the roof-ghost test.
        /// </summary>
        private static void ApplyRoofWallIntersectionFinish(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> rebuildWalls)
        {
            if (mesh == null || plans == null || rebuildWalls == null || rebuildWalls.Count == 0) return;
            var rebuildPlans = new List<Plan>();
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p != null && rebuildWalls.Contains(p.Wall)) rebuildPlans.Add(p);
            }
            if (rebuildPlans.Count == 0) return;
            List<WallAuthored> authored = CollectAllWallAuthored(rebuildPlans);
            // Unlike in Build, the predicate first requires the edge to be wall-incident, so roof
            // and other non-wall edges are left to the separate SuppressNonWallIncidentIf pass.
            Func<int, int, bool> unauthorized = (ia, ib) =>
            {
                if (!mesh.IsWallIncident(ia, ib)) return false;
                return IsUnauthorizedWallFaceStroke(authored, plans, mesh, ia, ib);
            };
            mesh.SuppressEdgesIf(unauthorized);
            mesh.RemoveBoundaryEdgesIf(unauthorized);
        }

        /// <summary>
        /// Suppresses the depth edges of every door leaf box and rectangular window box on rebuilt
        /// walls, recomputing each box with the same numbers EmitWall and EmitWindow use so the
        /// vertex lookups land on the emitted corners.
        /// </summary>
        private static void ResuppressOpeningBoxDepthCreases(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> rebuildWalls)
        {
            if (mesh == null || plans == null || rebuildWalls == null) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || !rebuildWalls.Contains(p.Wall)) continue;
                var openings = ArchOpeningSupport.CollectOpenings(p.Wall);
                for (int o = 0; o < openings.Count; o++)
                {
                    ArchOpeningSupport.OpeningRect op = openings[o];
                    if (op.IsVoid) continue;
                    // Door leaf box: inset .025 from each jamb, half depth capped at one and a
                    // half wall half-thicknesses, matching the door box emitted in EmitWall.
                    if (op.IsDoor)
                    {
                        SuppressBoxDepthCreases(
                            mesh,
                            p,
                            op.S0 + .025,
                            op.S1 - .025,
                            op.Z0,
                            op.Z1,
                            System.Math.Min(op.LeafThickness, p.Half * 1.5));
                        continue;
                    }
                    if (op.WindowShape == 1 || op.WindowShape == 2)
                    {
                        // Shaped windows keep their loop seams.
                        continue;
                    }
                    // Frame width as in EmitWindow: 20 percent of the opening width capped by
                    // FrameThickness, raised to at least .025; a 1.0 wide opening with
                    // FrameThickness .06 gives .06, a .1 wide one gives .02 raised to .025.
                    double frame = Math.Max(.025, Math.Min(op.FrameThickness, (op.S1 - op.S0) * .20));
                    // Glass pane first, then both jambs, then sill and head rails only where the
                    // opening is closed, in the sizes EmitWindow uses.
                    SuppressBoxDepthCreases(mesh, p, op.S0, op.S1, op.Z0, op.Z1, .004);
                    SuppressBoxDepthCreases(mesh, p, op.S0, op.S0 + frame, op.Z0, op.Z1, p.Half * .75);
                    SuppressBoxDepthCreases(mesh, p, op.S1 - frame, op.S1, op.Z0, op.Z1, p.Half * .75);
                    if (!op.OpenBottom)
                        SuppressBoxDepthCreases(mesh, p, op.S0 + frame, op.S1 - frame, op.Z0, op.Z0 + frame, p.Half * .75);
                    if (!op.OpenTop)
                        SuppressBoxDepthCreases(mesh, p, op.S0 + frame, op.S1 - frame, op.Z1 - frame, op.Z1, p.Half * .75);
                }
            }
        }

        /// <summary>
        /// Looks up the eight corners of a box over stations s0..s1 and heights z0..z1 whose two
        /// faces lie halfDepth from the wall axis, and suppresses the four edges joining each left
        /// corner to its right twin; nothing happens when either span is under Eps.
        /// </summary>
        private static void SuppressBoxDepthCreases(
            EnhancedArchMesh mesh,
            Plan p,
            double s0,
            double s1,
            double z0,
            double z1,
            double halfDepth)
        {
            if (mesh == null || p == null || s1 - s0 < Eps || z1 - z0 < Eps) return;
            int[] v = new int[8];
            for (int side = 0; side < 2; side++)
            {
                bool left = side == 0;
                // VertexAtOffset measures from the face, so halfDepth - Half puts the box face at
                // halfDepth from the axis; with Half .1 and halfDepth .004 the offset is -.096.
                double offset = halfDepth - p.Half;
                v[side * 4] = VertexAtOffset(mesh, p, s0, z0, left, offset);
                v[side * 4 + 1] = VertexAtOffset(mesh, p, s1, z0, left, offset);
                v[side * 4 + 2] = VertexAtOffset(mesh, p, s1, z1, left, offset);
                v[side * 4 + 3] = VertexAtOffset(mesh, p, s0, z1, left, offset);
            }
            for (int i = 0; i < 4; i++)
                mesh.SuppressFeatureEdge(v[i], v[i + 4]);
        }

        /// <summary>
        /// Re-marks top and bottom roof crease segments, lifted .003 above or dropped .003 below
        /// the crease exactly as EmitRoofs does, skipping segments that would ghost on a wall face.
        /// </summary>
        private static void RemarqueAllRoofCreases(EnhancedArchMesh mesh, List<Plan> plans)
        {
            if (mesh == null) return;
            foreach (RoofOutlineSupport.Segment seg in RoofOutlineSupport.TopCreaseSegments())
            {
                if (RoofSegmentGhostsOnWallFace(plans, seg.Ax, seg.Ay, seg.Az, seg.Bx, seg.By, seg.Bz))
                    continue;
                int a = mesh.Vertex(seg.Ax, seg.Ay, seg.Az + .003);
                int b = mesh.Vertex(seg.Bx, seg.By, seg.Bz + .003);
                // When both shifted ends resolve to the same vertex index there is no edge to
                // mark.
                if (a != b) mesh.MarkFeatureEdge(a, b);
            }
            foreach (RoofOutlineSupport.Segment seg in RoofOutlineSupport.BottomCreaseSegments())
            {
                if (RoofSegmentGhostsOnWallFace(plans, seg.Ax, seg.Ay, seg.Az, seg.Bx, seg.By, seg.Bz))
                    continue;
                int a = mesh.Vertex(seg.Ax, seg.Ay, seg.Az - .003);
                int b = mesh.Vertex(seg.Bx, seg.By, seg.Bz - .003);
                if (a != b) mesh.MarkFeatureEdge(a, b);
            }
        }

        /// <summary>
        /// Wall delete can affect neighbours sharing corners, crossings and T-joins; widen the
        /// set so the whole junction is rebuilt.
        /// </summary>
        internal static void ExpandNeighborsForWallDelete(HashSet<int> wallIds)
        {
            // Runs the same expansion sequence as the first round of RebuildWalls but without roof
            // clipping; the plans built here only serve to find partners and are then dropped.
            if (wallIds == null || wallIds.Count == 0) return;
            ExpandCrossingPartnerWalls(wallIds);
            ArchOpeningSupport.ExpandStackedPlanPartners(wallIds);
            List<Plan> plans = BuildPlans();
            if (plans == null || plans.Count == 0) return;
            ExpandFullCrossingSplits(plans);
            List<List<Endpoint>> joints;
            MergePlanCorners(plans, out joints);
            ExpandJointPartnerWalls(joints, wallIds);
            EnsureSameTopIntersectionGaps(plans);
            ExpandTJoinPartnerWalls(plans, wallIds);
        }

        /// <summary>
        /// Sorts non-void openings with a positive InstanceIndex on the given walls into door
        /// owners and window owners; every non-door opening counts as a window.
        /// </summary>
        private static void CollectOpeningOwnersOnWalls(
            HashSet<int> wallIds,
            HashSet<int> doorOwners,
            HashSet<int> windowOwners)
        {
            if (wallIds == null || wallIds.Count == 0) return;
            foreach (int wall in wallIds)
            {
                if (wall <= 0) continue;
                List<ArchOpeningSupport.OpeningRect> openings = ArchOpeningSupport.CollectOpenings(wall);
                for (int i = 0; i < openings.Count; i++)
                {
                    ArchOpeningSupport.OpeningRect o = openings[i];
                    if (o.InstanceIndex <= 0 || o.IsVoid) continue;
                    if (o.IsDoor) doorOwners.Add(o.InstanceIndex);
                    else windowOwners.Add(o.InstanceIndex);
                }
            }
        }

        private static void ExpandCrossingPartnerWalls(HashSet<int> wallIds)
        {
            // Each CollectFullCrossingCuts tuple carries the crossing wall id first and two cut
            // stations; only the id is used here. The second loop scans every wall id up to
            // ShellArch.Number. The snapshot keeps partners added in this call from being expanded
            // further: with 3 crossing 5 and 5 crossing 8, selecting 3 adds 5 but not 8.
            if (wallIds == null || wallIds.Count == 0) return;
            // Crossings are symmetric: add the cut partners of the selected walls, then any
            // other wall whose cuts name a selected wall.
            var before = new HashSet<int>(wallIds);
            var cuts = new List<ValueTuple<int, double, double>>();
            foreach (int id in before)
            {
                cuts.Clear();
                WallCornerMerge.CollectFullCrossingCuts(id, cuts);
                for (int c = 0; c < cuts.Count; c++)
                    if (cuts[c].Item1 > 0) wallIds.Add(cuts[c].Item1);
            }
            for (int id = 1; id <= ShellArch.Number; id++)
            {
                if (before.Contains(id)) continue;
                cuts.Clear();
                WallCornerMerge.CollectFullCrossingCuts(id, cuts);
                for (int c = 0; c < cuts.Count; c++)
                {
                    if (cuts[c].Item1 > 0 && before.Contains(cuts[c].Item1))
                    { wallIds.Add(id); break; }
                }
            }
        }

        /// <summary>All wall members of each join (corner/T) so one strip delete remeshes the whole junction.</summary>
        private static void ExpandJointPartnerWalls(List<List<Endpoint>> joints, HashSet<int> wallIds)
        {
            // The snapshot keeps the closure one step deep: a joint is taken when it contains a
            // wall selected before the call, and all its member walls are added; a joint reached
            // only through a newly added wall is not followed. For a corner of walls 2 and 4 with
            // wall 2 selected, wall 4 is added.
            if (joints == null || wallIds == null || wallIds.Count == 0) return;
            var selected = new HashSet<int>(wallIds);
            for (int ji = 0; ji < joints.Count; ji++)
            {
                List<Endpoint> joint = joints[ji];
                if (joint == null || joint.Count == 0) continue;
                bool touch = false;
                for (int k = 0; k < joint.Count; k++)
                {
                    if (joint[k]?.Plan != null && selected.Contains(joint[k].Plan.Wall)) { touch = true; break; }
                }
                if (!touch) continue;
                for (int k = 0; k < joint.Count; k++)
                {
                    Plan p = joint[k]?.Plan;
                    if (p == null || p.Wall <= 0) continue;
                    wallIds.Add(p.Wall);
                }
            }
        }

        /// <summary>
        /// T-join closure: a clipped branch and its host are rebuilt together, and any wall whose
        /// end lies inside the mid-span of a selected wall on the same level is added.
        /// </summary>
        private static void ExpandTJoinPartnerWalls(List<Plan> plans, HashSet<int> wallIds)
        {
            // Phase one pairs clipped branches with their hosts in both directions. Phase two
            // takes a fresh snapshot including those additions and adds any same-level wall with
            // an endpoint strictly inside a selected wall's mid-span; walls added in phase two are
            // not expanded again.
            if (plans == null || wallIds == null || wallIds.Count == 0) return;
            HashSet<int> selected = new HashSet<int>(wallIds);
            for (int k = 0; k < plans.Count; k++)
            {
                Plan p = plans[k];
                if (p == null || p.Wall <= 0) continue;
                if (p.StartClipped && p.StartClipHostWall > 0)
                {
                    if (selected.Contains(p.Wall)) wallIds.Add(p.StartClipHostWall);
                    if (selected.Contains(p.StartClipHostWall)) wallIds.Add(p.Wall);
                }
                if (p.EndClipped && p.EndClipHostWall > 0)
                {
                    if (selected.Contains(p.Wall)) wallIds.Add(p.EndClipHostWall);
                    if (selected.Contains(p.EndClipHostWall)) wallIds.Add(p.Wall);
                }
            }
            selected = new HashSet<int>(wallIds);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || p.Wall <= 0 || p.Length < Eps) continue;
                if (!selected.Contains(p.Wall)) continue;
                // zMinP is the lower of the wall's first two point elevations and sets the level
                // of the mid-span test; it stays 0 when the wall cannot be read from the store.
                double zMinP = 0;
                StructuralShellArchElement ss;
                if (ShellArchStoreAccess.TryGetShellArch(p.Wall, out ss) && ss != null)
                    zMinP = Math.Min(ss.PointZReal[1], ss.PointZReal[2]);
                for (int j = 0; j < plans.Count; j++)
                {
                    Plan q = plans[j];
                    if (q == null || q.Wall <= 0 || q.Wall == p.Wall) continue;
                    if (selected.Contains(q.Wall)) continue;
                    if (!WallCornerMerge.WallsOnSameLevel(p.Wall, q.Wall)) continue;
                    if (WallCornerMerge.PointStrictlyInsideWallMidSpan(q.X1, q.Y1, p.Wall, zMinP)
                        || WallCornerMerge.PointStrictlyInsideWallMidSpan(q.X2, q.Y2, p.Wall, zMinP))
                        wallIds.Add(q.Wall);
                }
            }
        }

        private static List<List<Endpoint>> FilterJointsTouchingWalls(
            List<List<Endpoint>> joints,
            HashSet<int> wallIds)
        {
            // Returns the joints containing at least one endpoint of a listed wall; the same list
            // objects are returned, so later passes see the plans' current corner state.
            var result = new List<List<Endpoint>>();
            if (joints == null || wallIds == null) return result;
            for (int i = 0; i < joints.Count; i++)
            {
                List<Endpoint> joint = joints[i];
                if (joint == null) continue;
                for (int k = 0; k < joint.Count; k++)
                {
                    Plan p = joint[k]?.Plan;
                    if (p != null && wallIds.Contains(p.Wall))
                    {
                        result.Add(joint);
                        break;
                    }
                }
            }
            return result;
        }

        internal static EnhancedArchMesh Build()
        {
            // Builds a complete mesh from scratch in the order the plan state requires: plans,
            // crossing splits, corner merge, same-top gaps, then walls, boundary marks, join
            // cores, roofs, stairs and railings, followed by the seam and ghost passes. The
            // unauthorized-stroke predicate is applied once here and also stored in
            // StripBeforeDraw, and ApplyPendingBoundaryStrip runs after Finish.
            EnhancedArchMesh mesh = new EnhancedArchMesh();
            List<Plan> plans = BuildPlans();
            ExpandFullCrossingSplits(plans);
            List<List<Endpoint>> joints;
            mesh.UnmatchedSharedCornerVertexCount = MergePlanCorners(plans, out joints);
            // Gaps must be registered before EmitWall, because CollectWallAuthored turns
            // FaceOutlineGaps and FaceTJoinStations into outline break stations.
            EnsureSameTopIntersectionGaps(plans);
            foreach (Plan p in plans) EmitWall(mesh, p, plans);
            MarkJoinedWallBoundaries(mesh, joints, plans);
            MarkClippedTJoinBoundaries(mesh, plans);
            MarkCrossingWallBoundaries(mesh, plans);
            EmitJoinCores(mesh, joints);
            // Roofs receive the plans so that side-loop edges and creases lying on a wall solid
            // are left unmarked.
            EmitRoofs(mesh, plans);
            EmitStairs(mesh);
            EmitRailings(mesh);
            SuppressCollinearAbutmentSeams(mesh, plans);
            MarkBranchBreakLinesAtJoints(mesh, joints);
            SuppressAllStackedStoreySeams(mesh, plans);
            mesh.SuppressNonWallIncidentIf((ia, ib) =>
            {
                EnhancedArchVertex va = mesh.Vertices[ia], vb = mesh.Vertices[ib];
                return RoofSegmentGhostsOnWallFace(plans, va.X, -va.Z, va.Y, vb.X, -vb.Z, vb.Y);
            });
            // Authored outlines for all plans feed IsUnauthorizedWallFaceStroke; here the
            // predicate is not gated on wall incidence, so it also catches non-wall edges lying on
            // a wall solid.
            List<WallAuthored> authored = CollectAllWallAuthored(plans);
            Func<int, int, bool> unauthorized = (ia, ib) =>
                IsUnauthorizedWallFaceStroke(authored, plans, mesh, ia, ib);
            mesh.StripBeforeDraw = unauthorized;
            mesh.SuppressEdgesIf(unauthorized);
            mesh.UnsuppressWallGhostExemptEdges();
            mesh.Finish();
            mesh.ApplyPendingBoundaryStrip();
            return mesh;
        }

        /// <summary>
        /// Two full-crossing walls on the same level with the same top: register the host face
        /// gaps where the branch passes through, and the branch top gaps over the host.
        /// </summary>
        private static void EnsureSameTopIntersectionGaps(List<Plan> plans)
        {
            if (plans == null || plans.Count < 2) return;
            // Distinct wall ids in plan order, so a wall split into several pieces appears once;
            // the pair loop then visits every unordered pair once.
            List<int> walls = new List<int>();
            for (int i = 0; i < plans.Count; i++)
            {
                int w = plans[i].Wall;
                if (!walls.Contains(w)) walls.Add(w);
            }
            for (int i = 0; i < walls.Count; i++)
                for (int j = i + 1; j < walls.Count; j++)
                {
                    int wi = walls[i], wj = walls[j];
                    if (!WallCornerMerge.WallsOnSameLevel(wi, wj)) continue;
                    if (!WallCornerMerge.WallsSameTop(wi, wj)) continue;
                    // The lower id plays host and the higher id branch, giving each pair one fixed
                    // role; TryGetWallAxis prefers the store, which gives the unsplit axis even
                    // after ExpandFullCrossingSplits.
                    int hostId = Math.Min(wi, wj);
                    int branchId = Math.Max(wi, wj);
                    double hx1, hy1, hx2, hy2, hHalf;
                    double bx1, by1, bx2, by2, bHalf, bLen;
                    if (!TryGetWallAxis(plans, branchId, out bx1, out by1, out bx2, out by2, out bHalf, out bLen))
                        continue;
                    if (!TryGetWallAxis(plans, hostId, out hx1, out hy1, out hx2, out hy2, out hHalf, out _))
                        continue;
                    double cutS0, cutS1;
                    // Cut stations are measured along the branch axis; a pair that is not a full
                    // crossing is skipped.
                    if (!WallCornerMerge.TryGetFullCrossingCutStations(
                            bx1, by1, bx2, by2,
                            hx1, hy1, hx2, hy2, hHalf,
                            out cutS0, out cutS1))
                        continue;
                    // Host gaps are registered on both host faces; the branch's own top gaps are
                    // added only when one branch piece runs through the crossing band.
                    RegisterXHostGapsOnBothFaces(plans, hostId, branchId, bx1, by1, bx2, by2, bHalf,
                        hx1, hy1, hx2, hy2, hHalf);
                    if (BranchPlanSpansThrough(plans, branchId, bx1, by1, bLen, cutS0, cutS1))
                        AddBranchThroughHostTopGaps(plans, branchId, bx1, by1, bx2, by2, bLen,
                            cutS0, cutS1);
                }
        }

        private static void RegisterXHostGapsOnBothFaces(
            List<Plan> plans,
            int hostId,
            int branchId,
            double bx1,
            double by1,
            double bx2,
            double by2,
            double bHalf,
            double hx1,
            double hy1,
            double hx2,
            double hy2,
            double hHalf)
        {
            // A branch through a host covers the host's side-face outline on both host faces.
            Plan anyBranch = FindAnyPlan(plans, branchId);
            // bi takes -1 and then 1; each value asks TryBranchSidesOnHostFace for the two branch
            // side points on one host face, and RegisterSameTopHostFaceGap assigns the gap to the
            // face the midpoint lies on.
            for (int bi = -1; bi <= 1; bi += 2)
            {
                double sLx, sLy, sRx, sRy;
                if (!WallCornerMerge.TryBranchSidesOnHostFace(
                        bx1,
                        by1,
                        bx2,
                        by2,
                        bHalf,
                        hx1,
                        hy1,
                        hx2,
                        hy2,
                        hHalf,
                        bi,
                        out sLx,
                        out sLy,
                        out sRx,
                        out sRy)) continue;
                RegisterSameTopHostFaceGap(plans, hostId, anyBranch, sLx, sLy, sRx, sRy);
            }
        }

        /// <summary>
        /// True when the middle of the crossing band lies strictly inside one of the branch's plan pieces.
        /// </summary>
        private static bool BranchPlanSpansThrough(
            List<Plan> plans,
            int branchId,
            double bx1,
            double by1,
            double bLen,
            double s0,
            double s1)
        {
            if (plans == null || bLen < Eps) return false;
            // want is the band middle on the branch axis, and each piece covers [a0, a0 + Length]
            // where a0 projects its start. With a band of 3.0–3.2 (want 3.1), a piece from 0 to 5
            // qualifies, while pieces ending at 3.0 or starting at 3.2 do not because of the .001
            // strict margin.
            double want = .5 * (s0 + s1);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p.Wall != branchId || p.Length < Eps) continue;
                double ux = (p.X2 - p.X1) / p.Length, uy = (p.Y2 - p.Y1) / p.Length;
                double a0 = (p.X1 - bx1) * ux + (p.Y1 - by1) * uy;
                double a1 = a0 + p.Length;
                if (want > a0 + .001 && want < a1 - .001) return true;
            }
            return false;
        }

        private static Plan FindAnyPlan(List<Plan> plans, int wallId)
        {
            // Returns the first plan of the wall in list order, or null; after splitting a wall
            // has several plans and this picks the earliest.
            if (plans == null) return null;
            for (int i = 0; i < plans.Count; i++)
                if (plans[i].Wall == wallId) return plans[i];
            return null;
        }

        private static bool TryGetWallAxis(
            List<Plan> plans,
            int wallId,
            out double x1,
            out double y1,
            out double x2,
            out double y2,
            out double half,
            out double length)
        {
            // Reads the unsplit axis from store points 1 and 2 and the section's half thickness
            // when the wall has Visible 0 and a valid section; otherwise falls back to the first
            // plan of the wall. Both paths need positive half thickness and length above Eps.
            // plans may be null, which leaves only the store path.
            x1 = y1 = x2 = y2 = half = length = 0;
            StructuralShellArchElement el;
            if (ShellArchStoreAccess.TryGetShellArch(wallId, out el) && el != null && el.Visible == 0)
            {
                int section = el.SectionIndex;
                if (ArchWallStoreAccess.IsValidSection(section))
                {
                    half = ArchWallStoreAccess.GetHalfThickness(section);
                    x1 = el.PointXReal[1]; y1 = el.PointYReal[1];
                    x2 = el.PointXReal[2]; y2 = el.PointYReal[2];
                    double dx = x2 - x1, dy = y2 - y1;
                    length = Math.Sqrt(dx * dx + dy * dy);
                    if (half > 0 && length > Eps) return true;
                }
            }
            Plan p = FindAnyPlan(plans, wallId);
            if (p == null) return false;
            x1 = p.X1; y1 = p.Y1; x2 = p.X2; y2 = p.Y2;
            half = p.Half; length = p.Length;
            return half > 0 && length > Eps;
        }

        private static void AddBranchThroughHostTopGaps(
            List<Plan> plans,
            int branchId,
            double bx1,
            double by1,
            double bx2,
            double by2,
            double bLen,
            double s0,
            double s1)
        {
            // For every piece of the branch, converts the crossing band from branch-axis stations
            // into the piece's own stations and records it as a gap on both faces. A band shorter
            // than a quarter of the half thickness (at least .001) is dropped. Example: a piece
            // starting at axis station 2 with length 4 and a band of 3.0–3.2 gives local 1.0–1.2,
            // kept on both faces.
            if (plans == null || bLen < Eps) return;
            double ux = (bx2 - bx1) / bLen, uy = (by2 - by1) / bLen;
            for (int k = 0; k < plans.Count; k++)
            {
                Plan p = plans[k];
                if (p.Wall != branchId || p.Length < Eps) continue;
                double a0 = (p.X1 - bx1) * ux + (p.Y1 - by1) * uy;
                double ga = s0 - a0, gb = s1 - a0;
                // The swap keeps ga at or below gb before clamping to the piece.
                if (ga > gb) { double t = ga; ga = gb; gb = t; }
                double g0 = Math.Max(0.0, ga);
                double g1 = Math.Min(p.Length, gb);
                if (g1 - g0 < Math.Max(.001, p.Half * .25)) continue;
                // A gap touching only one end of this piece is skipped; a gap over the whole piece is kept.
                if (g0 <= Eps && g1 >= p.Length - Eps) { /* full local stretch */ }
                else if (g0 <= Eps || g1 >= p.Length - Eps) continue;
                if (p.FaceOutlineGaps == null) p.FaceOutlineGaps = new List<ValueTuple<bool, double, double>>();
                p.FaceOutlineGaps.Add(new ValueTuple<bool, double, double>(true, g0, g1));
                p.FaceOutlineGaps.Add(new ValueTuple<bool, double, double>(false, g0, g1));
            }
        }

        private static void MarkClippedTJoinBoundaries(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> onlyWalls = null)
        {
            // Marks end verticals of clipped wall ends and host face verticals at T-joins. With
            // onlyWalls given, a branch is visited when it or one of its clip hosts is in the set,
            // so rebuilding a host also refreshes the branches clipped against it.
            if (mesh == null || plans == null) return;
            foreach (Plan p in plans)
            {
                bool visit = onlyWalls == null || onlyWalls.Contains(p.Wall);
                if (!visit && onlyWalls != null)
                {
                    if (p.StartClipped && p.StartClipHostWall > 0 && onlyWalls.Contains(p.StartClipHostWall))
                        visit = true;
                    else if (p.EndClipped && p.EndClipHostWall > 0 && onlyWalls.Contains(p.EndClipHostWall))
                        visit = true;
                }
                if (!visit) continue;
                if (p.StartClipped) MarkClippedEndBoundaries(mesh, plans, p, true);
                if (p.EndClipped) MarkClippedEndBoundaries(mesh, plans, p, false);
            }
            // Host face verticals where a clipped branch meets it.
            MarkHostTJoinCornerVerticals(mesh, plans, onlyWalls);
        }

        private static void MarkHostTJoinCornerVerticals(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> onlyWalls = null)
        {
            // Marks a vertical at both ends of each face outline gap on the host, on the gap's
            // face; with onlyWalls only hosts in the set are visited.
            if (mesh == null || plans == null) return;
            foreach (Plan host in plans)
            {
                if (onlyWalls != null && !onlyWalls.Contains(host.Wall)) continue;
                if (host == null || host.Length < Eps) continue;
                if (host.FaceOutlineGaps == null) continue;
                foreach (ValueTuple<bool, double, double> g in host.FaceOutlineGaps)
                {
                    MarkHostFaceVertical(mesh, host, g.Item2, g.Item1);
                    MarkHostFaceVertical(mesh, host, g.Item3, g.Item1);
                }
            }
        }

        private static void MarkHostFaceVertical(EnhancedArchMesh mesh, Plan host, double station, bool leftFace)
        {
            // Stations up to Eps outside the host are clamped; the vertical runs from base to top
            // at that station through V, so on roof-clipped walls its top follows the roof
            // underside.
            if (station < -.0001 || station > host.Length + Eps) return;
            double s = Math.Max(0.0, Math.Min(host.Length, station));
            double b = host.BaseAt(s), t = host.TopAt(s);
            if (t < b) { double tmp = b; b = t; t = tmp; }
            if (t - b <= Eps) return;
            mesh.MarkFeatureEdge(
                V(mesh, host, s, b, leftFace),
                V(mesh, host, s, t, leftFace));
        }

        private static void MarkClippedEndBoundaries(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            Plan p,
            bool atStart)
        {
            // Marks the left and right vertical corner edges of a clipped end; that happens
            // whether or not the end's thickness lines are suppressed first.
            double s = atStart ? 0 : p.Length;
            double bottom = p.BaseAt(s), top = p.TopAt(s);
            if (top < bottom) { double t = bottom; bottom = top; top = t; }
            if (top - bottom <= Eps) return;
            int lb = V(mesh, p, s, bottom, true);
            int lt = V(mesh, p, s, top, true);
            int rb = V(mesh, p, s, bottom, false);
            int rt = V(mesh, p, s, top, false);
            if (ClippedEndSameTopAsHost(plans, p, atStart))
            {
                // Same top as the host: the end face lies inside the host, so its
                // thickness lines are hidden along the whole height.
                mesh.SuppressFeatureEdge(lt, rt);
                mesh.SuppressFeatureEdge(lb, rb);
                // Samples every max(.05, height/20): a 3.0 high end steps by .15 and visits 21
                // heights, a .6 high end steps by .05; the last sample is clamped to the top.
                double sampleSpacing = Math.Max(.05, (top - bottom) / 20.0);
                for (double z = bottom; z <= top + Eps; z += sampleSpacing)
                {
                    double zz = Math.Min(top, z);
                    mesh.SuppressFeatureEdge(
                        V(mesh, p, s, zz, true),
                        V(mesh, p, s, zz, false));
                }
            }
            mesh.MarkFeatureEdge(lb, lt);
            mesh.MarkFeatureEdge(rb, rt);
        }

        /// <summary>
        /// True when the host (or a stacked partner of it) near the branch tip has the same top as the branch.
        /// </summary>
        private static bool ClippedEndSameTopAsHost(List<Plan> plans, Plan branch, bool atStart)
        {
            // The tip top is the branch's intent top rather than its possibly roof-clipped
            // profile. Candidates are the host's own pieces and pieces stacked on it; the tip is
            // projected onto each, accepted within two half-thicknesses beyond its ends and
            // clamped, and the higher of intent and profile top must match within .05.
            int hostId = atStart ? branch.StartClipHostWall : branch.EndClipHostWall;
            if (hostId < 1 || plans == null) return false;
            double tipS = atStart ? 0 : branch.Length;
            double tipTop = branch.IntentTopAt(tipS);
            double tipX = atStart ? branch.X1 : branch.X2;
            double tipY = atStart ? branch.Y1 : branch.Y2;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || p.Length < Eps) continue;
                if (p.Wall != hostId && !IsStackedPartnerOfWall(plans, p, hostId)) continue;
                double s = (tipX - p.X1) * p.Ux + (tipY - p.Y1) * p.Uy;
                if (s < -p.Half * 2 || s > p.Length + p.Half * 2) continue;
                if (s < 0) s = 0;
                if (s > p.Length) s = p.Length;
                double ht = Math.Max(p.IntentTopAt(s), p.TopAt(s));
                if (Math.Abs(ht - tipTop) <= .05) return true;
            }
            return false;
        }

        /// <summary>Collinear same-thickness wall stacked directly above or below the host.</summary>
        private static bool IsStackedPartnerOfWall(List<Plan> plans, Plan cand, int hostId)
        {
            // Checks every piece of the host: same thickness, collinear overlap of at least .05 on
            // cand's line, then at the overlap middle compares cand's top with the host base (cand
            // directly below) and cand's base with the host top (cand directly above), each within
            // .05.
            if (plans == null || cand == null || hostId < 1) return false;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan host = plans[i];
                if (host == null || host.Wall != hostId || host.Length < Eps) continue;
                if (!PlansSameThickness(cand, host)) continue;
                double o0, o1;
                if (!TryGetCollinearOverlapOnP(cand, host, .05, out o0, out o1)) continue;
                if (o1 - o0 < .05) continue;
                double s = .5 * (o0 + o1);
                double zc = cand.TopAt(s), bc = cand.BaseAt(s);
                double hx = cand.X1 + cand.Ux * s, hy = cand.Y1 + cand.Uy * s;
                double hs = (hx - host.X1) * host.Ux + (hy - host.Y1) * host.Uy;
                if (hs < 0) hs = 0;
                if (hs > host.Length) hs = host.Length;
                double zh = host.TopAt(hs), bh = host.BaseAt(hs);
                if (Math.Abs(zc - bh) <= .05) return true;
                if (Math.Abs(bc - zh) <= .05) return true;
            }
            return false;
        }

        private static void EmitSlabs(EnhancedArchMesh mesh)
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= shellCount; i++)
                EnhancedSlabSolidBuilder.Emit(mesh, i);
            EnhancedShearWallSolidBuilder.EmitAll(mesh);
        }

        private static void EmitStairs(EnhancedArchMesh mesh)
        {
            // Stairs are emitted by their own builder without access to wall plans.
            EnhancedStairSolidBuilder.EmitAll(mesh);
        }

        private static void EmitRailings(EnhancedArchMesh mesh)
        {
            // Railings are emitted by their own builder without access to wall plans.
            EnhancedRailingSolidBuilder.EmitAll(mesh);
        }

        private static void EmitStructuralFrames(EnhancedArchMesh mesh)
        {
            EnhancedFrameSolidBuilder.EmitAll(mesh);
        }

        private static void EmitRoofs(EnhancedArchMesh mesh, List<Plan> plans)
        {
            // Emits every SurfaceRoof face whose Visible value is 0 and that has at least three
            // points: type 10 goes through EmitRoofSideLoop, type 9 is emitted facing down and any
            // other type facing up, with InRoof as triangle owner. The crease loops then mark top
            // and bottom creases, shifted .003 up or down, unless they lie on a wall solid.
            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                if (SurfaceRoof.Visible[i] != 0) continue;
                int n = SurfaceRoof.PointNumbers[i];
                if (n < 3) continue;
                int type = SurfaceRoof.Type[i];
                int owner = SurfaceRoof.InRoof[i];
                if (type == 10) EmitRoofSideLoop(mesh, i, n, owner, plans);
                else EmitRoofLoop(mesh, i, n, type != 9, owner);
            }
            foreach (RoofOutlineSupport.Segment seg in RoofOutlineSupport.TopCreaseSegments())
            {
                if (RoofSegmentGhostsOnWallFace(plans, seg.Ax, seg.Ay, seg.Az, seg.Bx, seg.By, seg.Bz))
                    continue;
                int a = mesh.Vertex(seg.Ax, seg.Ay, seg.Az + .003);
                int b = mesh.Vertex(seg.Bx, seg.By, seg.Bz + .003);
                if (a != b) mesh.MarkFeatureEdge(a, b);
            }
            foreach (RoofOutlineSupport.Segment seg in RoofOutlineSupport.BottomCreaseSegments())
            {
                if (RoofSegmentGhostsOnWallFace(plans, seg.Ax, seg.Ay, seg.Az, seg.Bx, seg.By, seg.Bz))
                    continue;
                int a = mesh.Vertex(seg.Ax, seg.Ay, seg.Az - .003);
                int b = mesh.Vertex(seg.Bx, seg.By, seg.Bz - .003);
                if (a != b) mesh.MarkFeatureEdge(a, b);
            }
        }

        /// <summary>
        /// True when both endpoints of a segment lie on the same wall's solid (within its
        /// thickness and height band), so the segment would show as a ghost on the wall face.
        /// </summary>
        private static bool RoofSegmentGhostsOnWallFace(
            List<Plan> plans,
            double ax,
            double ay,
            double az,
            double bx,
            double by,
            double bz)
        {
            if (plans == null) return false;
            // The segment ghosts only when one single plan contains both endpoints; endpoints on
            // two different walls do not count.
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (!RoofPointOnWallPlane(p, ax, ay, az) || !RoofPointOnWallPlane(p, bx, by, bz))
                    continue;
                return true;
            }
            return false;
        }

        private static bool RoofPointOnWallPlane(Plan p, double x, double y, double z)
        {
            // A point belongs to the plan's solid when its station lies within .08 beyond either
            // end, its distance from the axis at the clamped station is at most Half + .03, and
            // its height is between base - .03 and the solid top + .04, where the solid top
            // includes the roof underside on both faces.
            if (p == null || p.Length < Eps) return false;
            double s = (x - p.X1) * p.Ux + (y - p.Y1) * p.Uy;
            if (s < -.08 || s > p.Length + .08) return false;
            double si = s;
            if (si < 0) si = 0;
            if (si > p.Length) si = p.Length;
            double bx = p.X1 + p.Ux * si, by = p.Y1 + p.Uy * si;
            double n = Math.Abs((x - bx) * p.Nx + (y - by) * p.Ny);
            if (n > p.Half + .03) return false;
            double zMax = WallSolidTop(p, si);
            double zMin = p.BaseAt(si);
            return z <= zMax + .04 && z >= zMin - .03;
        }

        private static bool TryWallStation(
            Plan p,
            EnhancedArchVertex v,
            out double s,
            out double signed,
            out double z)
        {
            // Same containment test as RoofPointOnWallPlane, applied to a mesh vertex converted to
            // plan (X, -Z) with Y as height; it also returns the unclamped station and the signed
            // offset from the axis, positive on the left face because Nx, Ny point left.
            s = signed = z = 0;
            if (p == null || p.Length < Eps) return false;
            double wx = v.X, wy = -v.Z;
            z = v.Y;
            s = (wx - p.X1) * p.Ux + (wy - p.Y1) * p.Uy;
            if (s < -.08 || s > p.Length + .08) return false;
            double si = s;
            if (si < 0) si = 0;
            if (si > p.Length) si = p.Length;
            double bx = p.X1 + p.Ux * si, by = p.Y1 + p.Uy * si;
            signed = (wx - bx) * p.Nx + (wy - by) * p.Ny;
            if (Math.Abs(signed) > p.Half + .03) return false;
            double zMax = WallSolidTop(p, si);
            double zMin = p.BaseAt(si);
            return z <= zMax + .04 && z >= zMin - .03;
        }

        /// <summary>
        /// Top Z of the wall's side faces at station s, including the roof underside on either face.
        /// </summary>
        private static double WallSolidTop(Plan p, double s)
        {
            // On roof-clipped walls the result is the highest of the profile top and the two
            // face-top elevations, so a roof underside rising above the profile still counts as
            // wall.
            double top = p.TopAt(s);
            if (p == null || !p.RoofClipEligible) return top;
            double zHi = FaceTopElevation(p, s, true);
            double zLo = FaceTopElevation(p, s, false);
            if (zHi > top) top = zHi;
            if (zLo > top) top = zLo;
            return top;
        }

        /// <summary>
        /// True for an edge that lies on a wall face without belonging to the authored wall outline.
        /// </summary>
        private static bool IsUnauthorizedWallFaceStroke(
            List<WallAuthored> authored,
            List<Plan> plans,
            EnhancedArchMesh mesh,
            int ia,
            int ib)
        {
            // Out-of-range indices, structural frame edges and slab edges are never classed as
            // unauthorized.
            if (mesh == null || ia < 0 || ib < 0 || ia >= mesh.Vertices.Count || ib >= mesh.Vertices.Count)
                return false;
            if (mesh.IsStructuralFrameEdge(ia, ib) || mesh.IsSlabEdge(ia, ib)) return false;
            EnhancedArchVertex va = mesh.Vertices[ia], vb = mesh.Vertices[ib];
            // A non-wall edge lying entirely on one wall's solid is a ghost and is unauthorized
            // without further checks.
            if (!mesh.IsWallIncident(ia, ib)
                && RoofSegmentGhostsOnWallFace(plans, va.X, -va.Z, va.Y, vb.X, -vb.Z, vb.Y))
                return true;
            if (authored == null) return false;
            // membership counts authored walls whose solid contains both endpoints; the two flags
            // record whether the edge looked like an inset thickness stroke or an interior face
            // stroke on some wall.
            int membership = 0;
            bool thickFaceDepth = false;
            bool thinFaceDepth = false;
            for (int k = 0; k < authored.Count; k++)
            {
                WallAuthored a = authored[k];
                Plan p = a.Plan;
                double sa, nsA, za;
                if (!TryWallStation(p, va, out sa, out nsA, out za)) continue;
                double sb, nsB, zb;
                if (!TryWallStation(p, vb, out sb, out nsB, out zb)) continue;
                ++membership;
                // Ends on opposite faces more than Half apart cross the wall thickness, so the
                // edge is kept.
                if (nsA * nsB < 0 && Math.Abs(nsA - nsB) > p.Half) return false;
                double zMaxA = WallSolidTop(p, sa), zMaxB = WallSolidTop(p, sb);
                double zMinA = p.BaseAt(sa), zMinB = p.BaseAt(sb);
                // Both ends within .05 of the same wall end form an end-face edge, and an edge at
                // one station spanning base to top is a full-height vertical; both kinds are kept
                // at once.
                bool bottomRun = (Math.Abs(sa) <= .05 && Math.Abs(sb) <= .05)
                    || Math.Abs(sa - p.Length) <= .05 && Math.Abs(sb - p.Length) <= .05;
                bool verticalRun = Math.Abs(sa - sb) <= .04
                    && Math.Min(za, zb) <= Math.Min(zMinA, zMinB) + .05
                    && Math.Max(za, zb) >= Math.Max(zMaxA, zMaxB) - .05;
                if (bottomRun || verticalRun) return false;
                // thicknessA means both ends on the top line, thicknessB both on the base line,
                // each within .04.
                bool thicknessA = Math.Abs(za - zMaxA) <= .04 && Math.Abs(zb - zMaxB) <= .04;
                bool thicknessB = Math.Abs(za - zMinA) <= .04 && Math.Abs(zb - zMinB) <= .04;
                // Edges on the skin of the thickness band stay; short inset strokes across it are
                // flagged and the next wall is tried.
                if ((thicknessA || thicknessB) && WallFaceBoundary.OnThicknessBandSkin(
                        nsA, nsB, p.Half, .03))
                    return false;

                if ((thicknessA || thicknessB) && WallFaceBoundary.IsShortInsetThicknessBandStroke(
                        sa, sb, nsA, nsB, p.Half, p.Length, .015))
                {
                    thickFaceDepth = true;
                    continue;
                }

                // Remaining edges are tested in face coordinates (station, height) against the
                // skin outline of the first endpoint's face, then against the plain outline; lying
                // outside either one keeps the edge.
                GeometryPoint2 fa = new GeometryPoint2(sa, za), fb = new GeometryPoint2(sb, zb);
                List<GeometryPoint2> face = nsA >= 0 ? a.OuterLeft : a.OuterRight;
                if (!WallFaceBoundary.IsInteriorFaceStroke(face ?? a.Outer, a.Openings, fa, fb, .015))
                    return false;
                if (face != null && !ReferenceEquals(face, a.Outer)
                    && !WallFaceBoundary.IsInteriorFaceStroke(a.Outer, a.Openings, fa, fb, .015))
                    return false;
                thinFaceDepth = true;
            }
            // Edges inside two or more walls' solids are kept, as are edges that matched no
            // authored wall. An inset thickness stroke on any wall is unauthorized; an interior
            // face stroke is unauthorized only when it lies on exactly one wall.
            if (membership >= 2) return false;
            if (thickFaceDepth) return true;
            if (thinFaceDepth && membership == 1) return true;
            return false;
        }

        private static void EmitRoofLoop(EnhancedArchMesh mesh, int face, int n, bool upward, int owner)
        {
            // Reads points 1..n of the face from SurfaceRoof, tessellates them and adds each
            // triangle through AddOrientedRoofTriangle so its plan-view winding follows upward.
            List<GeometryPoint3> pts = new List<GeometryPoint3>(n);
            for (int j = 1; j <= n; j++) pts.Add(new GeometryPoint3(
                SurfaceRoof.XReal[face, j], SurfaceRoof.YReal[face, j], SurfaceRoof.ZReal[face, j]));
            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(pts);
            foreach (GeometryTriangle tri in tris)
            {
                GeometryTriangle t = tri;
                int a = mesh.Vertex(t.A.X, t.A.Y, t.A.Z);
                int b = mesh.Vertex(t.B.X, t.B.Y, t.B.Z);
                int c = mesh.Vertex(t.C.X, t.C.Y, t.C.Z);
                AddOrientedRoofTriangle(mesh, a, b, c, upward, owner);
            }
        }

        /// <summary>
        /// Side-strip roof surface (type 10): a quad is split into two triangles, larger loops are
        /// tessellated; loop edges that do not ghost on a wall face are marked.
        /// </summary>
        private static void EmitRoofSideLoop(EnhancedArchMesh mesh, int face, int n,
            int owner, List<Plan> plans)
        {
            // A four-point loop is split along the diagonal from the first to the third corner
            // without orientation correction; its four sides are marked unless they ghost on a
            // wall face.
            if (n == 4)
            {
                int v0 = mesh.Vertex(SurfaceRoof.XReal[face, 1], SurfaceRoof.YReal[face, 1], SurfaceRoof.ZReal[face, 1]);
                int v1 = mesh.Vertex(SurfaceRoof.XReal[face, 2], SurfaceRoof.YReal[face, 2], SurfaceRoof.ZReal[face, 2]);
                int v2 = mesh.Vertex(SurfaceRoof.XReal[face, 3], SurfaceRoof.YReal[face, 3], SurfaceRoof.ZReal[face, 3]);
                int v3 = mesh.Vertex(SurfaceRoof.XReal[face, 4], SurfaceRoof.YReal[face, 4], SurfaceRoof.ZReal[face, 4]);
                mesh.Triangle(EnhancedArchMaterial.Roof, v0, v1, v2, owner);
                mesh.Triangle(EnhancedArchMaterial.Roof, v0, v2, v3, owner);
                int[] corners = { v0, v1, v2, v3 };
                for (int i = 0; i < 4; i++)
                {
                    int ia = corners[i], ib = corners[(i + 1) % 4];
                    if (ia == ib) continue;
                    EnhancedArchVertex va = mesh.Vertices[ia], vb = mesh.Vertices[ib];
                    if (RoofSegmentGhostsOnWallFace(plans, va.X, -va.Z, va.Y, vb.X, -vb.Z, vb.Y))
                        continue;
                    mesh.MarkFeatureEdge(ia, ib);
                }
                return;
            }
            // Larger loops are tessellated from the positions as stored in the mesh, converted
            // back to plan coordinates, so each triangle corner handed to mesh.Vertex carries the
            // same stored single-precision values as the loop vertex.
            var pts = new List<GeometryPoint3>(n);
            var loop = new List<int>(n);
            for (int j = 1; j <= n; j++)
            {
                double x = SurfaceRoof.XReal[face, j];
                double y = SurfaceRoof.YReal[face, j];
                double z = SurfaceRoof.ZReal[face, j];
                int vi = mesh.Vertex(x, y, z);
                loop.Add(vi);
                EnhancedArchVertex v = mesh.Vertices[vi];
                pts.Add(new GeometryPoint3(v.X, -v.Z, v.Y));
            }

            foreach (GeometryTriangle tri in PlanarTessellator.Tessellate(pts))
            {
                int a = mesh.Vertex(tri.A.X, tri.A.Y, tri.A.Z);
                int b = mesh.Vertex(tri.B.X, tri.B.Y, tri.B.Z);
                int c = mesh.Vertex(tri.C.X, tri.C.Y, tri.C.Z);
                mesh.Triangle(EnhancedArchMaterial.Roof, a, b, c, owner);
            }
            for (int i = 0; i < loop.Count; i++)
            {
                int ia = loop[i], ib = loop[(i + 1) % loop.Count];
                if (ia == ib) continue;
                EnhancedArchVertex va = mesh.Vertices[ia], vb = mesh.Vertices[ib];
                if (RoofSegmentGhostsOnWallFace(plans, va.X, -va.Z, va.Y, vb.X, -vb.Z, vb.Y))
                    continue;
                mesh.MarkFeatureEdge(ia, ib);
            }
        }

        private static void AddOrientedRoofTriangle(EnhancedArchMesh mesh, int a, int b, int c, bool upward, int owner,
            EnhancedArchMaterial material = EnhancedArchMaterial.Roof)
        {
            // With Z holding negated plan y, nz equals the plan cross product of AB and AC,
            // positive for counter-clockwise order in plan. Example: A (0,0), B (1,0), C (0,1) in
            // plan give nz = 1, so with upward the order A, B, C is kept; otherwise B and C are
            // swapped.
            EnhancedArchVertex va = mesh.Vertices[a], vb = mesh.Vertices[b], vc = mesh.Vertices[c];
            float ux = vb.X - va.X, uy = vb.Z - va.Z, vx = vc.X - va.X, vy = vc.Z - va.Z;
            float nz = uy * vx - ux * vy;

            // Flip the winding so the triangle faces up (or down when not upward).
            if (nz >= 0 == upward) mesh.Triangle(material, a, b, c, owner);
            else mesh.Triangle(material, a, c, b, owner);
        }

        private static double RoofLoopArea(int face, int n)
        {
            double sum = 0;
            for (int i = 1; i <= n; i++)
            {
                int j = i == n ? 1 : i + 1;
                sum += SurfaceRoof.XReal[face, i] * SurfaceRoof.YReal[face, j] - SurfaceRoof.XReal[face, j] * SurfaceRoof.YReal[face, i];
            }
            return sum;
        }

        private static bool IsRoofEar(EnhancedArchMesh mesh, List<int> loop, int a, int b, int c, bool ccw)
        {
            EnhancedArchVertex va = mesh.Vertices[a], vb = mesh.Vertices[b], vc = mesh.Vertices[c];
            float cross = (vb.X - va.X) * (vc.Z - va.Z) - (vb.Z - va.Z) * (vc.X - va.X);
            if (ccw ? cross <= 1e-6f : cross >= -1e-6f) return false;
            for (int i = 0; i < loop.Count; i++)
            {
                int p = loop[i];
                if (p == a || p == b || p == c) continue;
                EnhancedArchVertex vp = mesh.Vertices[p];
                if (PointInRoofTriangle(vp, va, vb, vc)) return false;
            }
            return true;
        }

        private static bool PointInRoofTriangle(EnhancedArchVertex p, EnhancedArchVertex a, EnhancedArchVertex b, EnhancedArchVertex c)
        {
            float c1 = Cross2(a, b, p), c2 = Cross2(b, c, p), c3 = Cross2(c, a, p);
            return (c1 >= -1e-6f && c2 >= -1e-6f && c3 >= -1e-6f) || (c1 <= 1e-6f && c2 <= 1e-6f && c3 <= 1e-6f);
        }

        private static float Cross2(EnhancedArchVertex a, EnhancedArchVertex b, EnhancedArchVertex p)
        {
            return (b.X - a.X) * (p.Z - a.Z) - (b.Z - a.Z) * (p.X - a.X);
        }

        private static List<Plan> BuildPlans()
        {
            // One plan per wall id with Visible 0, at least four store points and a display
            // profile of at least four points from RoofWallClip. Profile arrays are 1-based:
            // points 1 and 2 are the base ends that define the axis, points 3 and up form the top.
            // Walls whose base ends are closer than Eps are skipped.
            List<Plan> plans = new List<Plan>();
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement e;
                if (!(ShellArchStoreAccess.TryGetShellArch(i, out e) && e != null && e.Visible == 0) || e.PointNumbers < 4) continue;

                double[] px, py, pz;
                int pc;
                if (!Classes.RoofWallClip.TryBuildDisplayProfile(e, out px, out py, out pz, out pc) || pc < 4)
                    continue;
                double dx = px[2] - px[1], dy = py[2] - py[1];
                double span = Math.Sqrt(dx * dx + dy * dy);
                if (span < Eps) continue;
                // Half thickness never drops below .005, so a zero section still gives a wall with
                // two distinct faces.
                double half = Math.Max(.005, ArchWallStoreAccess.GetHalfThickness(e.SectionIndex));
                // A wall with no roof owners gets RoofClipEligible false, which turns off every
                // roof-underside lookup in V, FaceTopElevation and CrossingTopAt.
                HashSet<int> clipOwners = Classes.RoofWallClip.GetClipRoofOwners(e);
                double intentZ1, intentZ2;
                Classes.RoofWallClip.TryGetIntentTops(e, out intentZ1, out intentZ2);
                Plan plan = new Plan
                {
                    Wall = i,
                    X1 = px[1],
                    Y1 = py[1],
                    X2 = px[2],
                    Y2 = py[2],
                    Ux = dx / span,
                    Uy = dy / span,
                    Length = span,
                    Px = px,
                    Py = py,
                    Pz = pz,
                    Count = pc,
                    Half = half,
                    RoofClipEligible = clipOwners.Count > 0,
                    RoofClipOwners = clipOwners,
                    IntentZ1 = intentZ1,
                    IntentZ2 = intentZ2
                };
                // The normal is the direction turned a quarter turn left and the four corners
                // start square; MergePlanCorners and the clip steps overwrite them. Example: axis
                // (0,0) to (4,0) with half .1 gives N (0,1), start corners (0,.1) left and (0,-.1)
                // right, end corners (4,.1) and (4,-.1).
                plan.Nx = -plan.Uy;
                plan.Ny = plan.Ux;
                plan.SxL = plan.X1 + plan.Nx * half;
                plan.SyL = plan.Y1 + plan.Ny * half;
                plan.SxR = plan.X1 - plan.Nx * half;
                plan.SyR = plan.Y1 - plan.Ny * half;
                plan.ExL = plan.X2 + plan.Nx * half;
                plan.EyL = plan.Y2 + plan.Ny * half;
                plan.ExR = plan.X2 - plan.Nx * half;
                plan.EyR = plan.Y2 - plan.Ny * half;
                plans.Add(plan);
            }
            return plans;
        }

        private static void ExpandFullCrossingSplits(List<Plan> plans)
        {
            // Cuts are consumed in list order while current moves forward, so they are taken to be
            // in ascending station order. Host lookups in ApplyHostFaceFlush still see the unsplit
            // list until it is swapped in at the end. Example: a wall of length 10 cut by wall 7
            // over 4.0–4.3 becomes pieces 0–4.0, its end flushed to wall 7, and 4.3–10, its start
            // flushed to wall 7.
            if (plans == null || plans.Count < 2) return;
            List<Plan> expanded = new List<Plan>(plans.Count + 4);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                // Split the wall at every full-crossing cut interval; each piece's ends are
                // flushed to the face of the crossing host.
                List<ValueTuple<int, double, double>> cuts = new List<ValueTuple<int, double, double>>();
                WallCornerMerge.CollectFullCrossingCuts(p.Wall, cuts);
                if (cuts.Count == 0) { expanded.Add(p); continue; }

                double current = 0;
                int hostId = 0;
                for (int c = 0; c < cuts.Count; c++)
                {
                    double s0 = cuts[c].Item2, s1 = cuts[c].Item3;
                    // A piece shorter than Eps before a cut is dropped, but current and hostId
                    // still advance, so the next piece's start is flushed to this cut's host.
                    if (s0 - current > Eps)
                    {
                        Plan seg = ClonePlanSegment(p, current, s0);
                        if (hostId > 0) ApplyHostFaceFlush(plans, seg, true, hostId);
                        ApplyHostFaceFlush(plans, seg, false, cuts[c].Item1);
                        expanded.Add(seg);
                    }
                    current = s1;
                    hostId = cuts[c].Item1;
                }
                if (p.Length - current > Eps)
                {
                    Plan seg = ClonePlanSegment(p, current, p.Length);
                    if (hostId > 0) ApplyHostFaceFlush(plans, seg, true, hostId);
                    expanded.Add(seg);
                }
            }
            plans.Clear();
            plans.AddRange(expanded);
        }

        /// <summary>
        /// Flush a split piece's end to the near face of the host wall it meets.
        /// </summary>
        private static void ApplyHostFaceFlush(List<Plan> plans, Plan p, bool atStart, int hostId)
        {
            // Ends already mitred or clipped are left alone; fresh pieces from ClonePlanSegment
            // have neither flag. Near-face clipping with .05 tolerance is tried first, then
            // TryFlushBranchEndToHostFace; when both fail the end stays as cut.
            if (p == null || hostId < 1) return;
            if (atStart && (p.StartJoined || p.StartClipped)) return;
            if (!atStart && (p.EndJoined || p.EndClipped)) return;
            double hx1, hy1, hx2, hy2, hh;
            if (!TryGetHostPlanBody(plans, hostId, out hx1, out hy1, out hx2, out hy2, out hh)) return;
            double lx, ly, rx, ry, station;
            bool flush = WallCornerMerge.TryClipEndToHostNearFace(
                p.X1, p.Y1, p.X2, p.Y2, p.Half,
                atStart,
                hx1, hy1, hx2, hy2, hh, .05,
                out lx, out ly, out rx, out ry, out _, out station);
            if (!flush)
            {
                if (!WallCornerMerge.TryFlushBranchEndToHostFace(
                        p.X1,
                        p.Y1,
                        p.X2,
                        p.Y2,
                        p.Half,
                        atStart,
                        hx1,
                        hy1,
                        hx2,
                        hy2,
                        hh,
                        out lx,
                        out ly,
                        out rx,
                        out ry,
                        out station)) return;
            }
            // A station strictly inside the piece moves the endpoint; at the start it also shifts
            // OpeningStationShift, because openings are stored in whole-wall stations and must be
            // mapped into the piece. Corner points and clip flags are set even when the station
            // lies at the end.
            if (atStart)
            {
                if (station > Eps && station < p.Length - Eps)
                {
                    p.X1 = p.X1 + p.Ux * station;
                    p.Y1 = p.Y1 + p.Uy * station;
                    p.Length -= station;
                    p.OpeningStationShift += station;
                }
                p.SxL = lx; p.SyL = ly; p.SxR = rx; p.SyR = ry;
                p.StartClipped = true;
                p.StartClipHostWall = hostId;
            }
            else
            {
                if (station > Eps && station < p.Length - Eps)
                {
                    p.X2 = p.X1 + p.Ux * station;
                    p.Y2 = p.Y1 + p.Uy * station;
                    p.Length = station;
                }
                p.ExL = lx; p.EyL = ly; p.ExR = rx; p.EyR = ry;
                p.EndClipped = true;
                p.EndClipHostWall = hostId;
            }
            // Same-top full crossings already get their face gaps from EnsureSameTopIntersectionGaps.
            if (WallCornerMerge.WallsSameTop(p.Wall, hostId)
                && IsFullCrossingPair(p.Wall, hostId))
                return;
            RegisterSameTopHostFaceGap(plans, hostId, p, lx, ly, rx, ry);
        }

        private static bool IsFullCrossingPair(int wallA, int wallB)
        {
            // Takes the lower id as host and the higher as branch, reads both axes only from the
            // store by passing no plans, and asks WallCornerMerge whether the branch fully crosses
            // the host; a host id below 1 or branch id below 2 gives false.
            int hostId = Math.Min(wallA, wallB);
            int branchId = Math.Max(wallA, wallB);
            if (branchId < 2 || hostId < 1) return false;
            double bx1, by1, bx2, by2, bh, bLen;
            double hx1, hy1, hx2, hy2, hh;
            double c0, c1;
            if (!TryGetWallAxis(null, branchId, out bx1, out by1, out bx2, out by2, out bh, out bLen)) return false;
            if (!TryGetWallAxis(null, hostId, out hx1, out hy1, out hx2, out hy2, out hh, out bLen)) return false;
            return WallCornerMerge.TryGetFullCrossingCutStations(
                bx1, by1, bx2, by2, hx1, hy1, hx2, hy2, hh, out c0, out c1);
        }

        private static bool TryGetHostPlanBody(
            List<Plan> plans,
            int hostId,
            out double hx1,
            out double hy1,
            out double hx2,
            out double hy2,
            out double hh)
        {
            // Prefers the first plan of the host in the list and answers whether its half
            // thickness is positive; only when no plan exists are the store axis and section half
            // thickness used.
            hx1 = hy1 = hx2 = hy2 = hh = 0;
            if (plans != null)
                for (int i = 0; i < plans.Count; i++)
                {
                    if (plans[i].Wall != hostId) continue;
                    hx1 = plans[i].X1; hy1 = plans[i].Y1;
                    hx2 = plans[i].X2; hy2 = plans[i].Y2;
                    hh = plans[i].Half;
                    return hh > 0;
                }
            StructuralShellArchElement el;
            if (!ShellArchStoreAccess.TryGetShellArch(hostId, out el) || el == null) return false;
            int section = el.SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(section)) return false;
            hh = ArchWallStoreAccess.GetHalfThickness(section);
            if (hh <= 0) return false;
            hx1 = el.PointXReal[1]; hy1 = el.PointYReal[1];
            hx2 = el.PointXReal[2]; hy2 = el.PointYReal[2];
            return true;
        }

        private static Plan ClonePlanSegment(Plan src, double sA, double sB)
        {
            // Builds the piece over sA..sB with a four-point profile: base at both ends, then top
            // at sB and top at sA, so any top break between them becomes a straight line. Index 0
            // of the arrays is unused. Wall id, direction, thickness and roof owners are kept;
            // joined, clipped and gap state start empty, and OpeningStationShift grows by sA.
            if (sB < sA) { double t = sA; sA = sB; sB = t; }
            double len = sB - sA;
            double x1 = src.X1 + src.Ux * sA, y1 = src.Y1 + src.Uy * sA;
            double x2 = src.X1 + src.Ux * sB, y2 = src.Y1 + src.Uy * sB;
            double half = src.Half;
            double[] px = new double[5], py = new double[5], pz = new double[5];
            px[1] = x1; py[1] = y1; pz[1] = src.BaseAt(sA);
            px[2] = x2; py[2] = y2; pz[2] = src.BaseAt(sB);
            px[3] = x2; py[3] = y2; pz[3] = src.TopAt(sB);
            px[4] = x1; py[4] = y1; pz[4] = src.TopAt(sA);
            var sub = new Plan
            {
                Wall = src.Wall,
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Ux = src.Ux, Uy = src.Uy, Nx = src.Nx, Ny = src.Ny,
                Length = len, Half = half,
                Px = px, Py = py, Pz = pz, Count = 4,
                RoofClipEligible = src.RoofClipEligible,
                RoofClipOwners = src.RoofClipOwners,
                IntentZ1 = src.IntentTopAt(sA), IntentZ2 = src.IntentTopAt(sB),
                OpeningStationShift = src.OpeningStationShift + sA
            };
            sub.SxL = x1 + sub.Nx * half; sub.SyL = y1 + sub.Ny * half;
            sub.SxR = x1 - sub.Nx * half; sub.SyR = y1 - sub.Ny * half;
            sub.ExL = x2 + sub.Nx * half; sub.EyL = y2 + sub.Ny * half;
            sub.ExR = x2 - sub.Nx * half; sub.EyR = y2 - sub.Ny * half;
            return sub;
        }

        private static int MergePlanCorners(List<Plan> plans, out List<List<Endpoint>> joints)
        {
            // Builds joints of coincident endpoints and mitres each endpoint against the spokes
            // meeting there; ends left unmitred are then clipped to a host face. The return value
            // adds two for every endpoint whose mitre failed or was rejected. When the global
            // MergeArchWallCorners3D flag is not 1, no joints are built and only host clipping
            // runs.
            joints = new List<List<Endpoint>>();
            if (plans == null) return 0;
            if (Myglobals.MergeArchWallCorners3D != 1)
            {
                // Corner merging is off: only clip ends to host faces.
                foreach (Plan p in plans)
                {
                    if (!p.StartJoined && !p.StartClipped) TryClipPlanEndToHost(plans, p, true);
                    if (!p.EndJoined && !p.EndClipped) TryClipPlanEndToHost(plans, p, false);
                }
                return 0;
            }
            int unmatched = 0;
            foreach (Plan p in plans)
            {
                // Every endpoint joins a bucket of endpoints within .005 that may corner-join and
                // share thickness; AbsorbNearbyEndpoints then gathers stragglers near each
                // bucket's centroid.
                AddEndpoint(joints, p, true);
                AddEndpoint(joints, p, false);
            }
            AbsorbNearbyEndpoints(plans, joints);
            foreach (List<Endpoint> joint in joints)
            {
                if (joint == null || joint.Count < 1) continue;
                // Distinct plans are counted by reference; a joint holding only one plan's ends is
                // not mitred.
                int distinctPlans = 0;
                for (int a = 0; a < joint.Count; a++)
                {
                    bool dup = false;
                    for (int b = 0; b < a; b++) if (ReferenceEquals(joint[b].Plan, joint[a].Plan)) { dup = true; break; }
                    if (!dup) ++distinctPlans;
                }
                if (distinctPlans < 2) continue;
                // The joint point is the mean of its endpoint positions.
                double jx = 0, jy = 0;
                foreach (Endpoint e in joint)
                {
                    jx += e.Start ? e.Plan.X1 : e.Plan.X2;
                    jy += e.Start ? e.Plan.Y1 : e.Plan.Y2;
                }
                jx /= joint.Count; jy /= joint.Count;
                // A joint inside another same-level wall's mid-span is left for the host clipping
                // at the end of this method.
                if (JointLiesInsideForeignHost(plans, jx, jy, joint))
                    continue;

                // Spokes are the outward directions of the joint's endpoints plus those of
                // compatible plans whose endpoints lie within .005 without being members; fewer
                // than two spokes leave the ends square.
                List<WallCornerMerge.Spoke> spokes = CollectUniqueSpokes(joint);
                AppendNeighborPlanSpokes(plans, jx, jy, spokes, joint);
                if (spokes.Count < 2) continue; // floating endpoint: leave flat end

                foreach (Endpoint e in joint)
                {
                    Plan p = e.Plan;
                    // dir points away from the joint along the plan and (-dirY, dirX) is its left;
                    // at an end endpoint dir is -U, so the mitre's left point lies on the plan's
                    // right face, which is why ExR takes lx below.
                    double dirX = e.Start ? p.Ux : -p.Ux;
                    double dirY = e.Start ? p.Uy : -p.Uy;
                    double lx, ly, rx, ry;
                    if (!WallCornerMerge.TryMiterFromSpokes(jx, jy, dirX, dirY, -dirY, dirX, spokes,
                        out lx, out ly, out rx, out ry))
                    {
                        unmatched += 2;
                        continue;
                    }
                    // Reject miters that land far from the joint.
                    double expectL = Distance(jx, jy, lx, ly), expectR = Distance(jx, jy, rx, ry);
                    double maxMiter = Math.Max(p.Half * 50.0, 1.0);
                    if (expectL > maxMiter || expectR > maxMiter)
                    {
                        unmatched += 2;
                        continue;
                    }
                    if (e.Start)
                    {
                        p.SxL = lx; p.SyL = ly; p.SxR = rx; p.SyR = ry;
                        p.StartJoined = true;
                    }
                    else
                    {
                        p.ExR = lx; p.EyR = ly; p.ExL = rx; p.EyL = ry;
                        p.EndJoined = true;
                    }
                }
            }
            // Ends neither mitred nor clipped, including ends at rejected or skipped joints, are
            // clipped to a host face when one is found.
            foreach (Plan p in plans)
            {
                if (!p.StartJoined && !p.StartClipped) TryClipPlanEndToHost(plans, p, true);
                if (!p.EndJoined && !p.EndClipped) TryClipPlanEndToHost(plans, p, false);
            }
            return unmatched;
        }

        /// <summary>
        /// True when the joint point lies strictly inside the mid-span of another wall on the
        /// same level; such joints are left to the host clip instead of a miter.
        /// </summary>
        private static bool JointLiesInsideForeignHost(
            List<Plan> plans,
            double x,
            double y,
            List<Endpoint> atJoint)
        {
            if (plans == null || atJoint == null || atJoint.Count < 1) return false;
            // Level comes from the first member's wall base; joint members are skipped by
            // reference, and the same-level test is skipped when either id is below 1.
            double zMin = 0;
            int wallBranchId = atJoint[0].Plan.Wall;
            StructuralShellArchElement el;
            if (ShellArchStoreAccess.TryGetShellArch(wallBranchId, out el) && el != null)
                zMin = Math.Min(el.PointZReal[1], el.PointZReal[2]);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan host = plans[i];
                bool atJ = false;
                foreach (Endpoint e in atJoint) if (ReferenceEquals(e.Plan, host)) { atJ = true; break; }
                if (atJ) continue;
                if (host.Wall >= 1 && wallBranchId >= 1
                    && !WallCornerMerge.WallsOnSameLevel(wallBranchId, host.Wall)) continue;
                if (!WallCornerMerge.PointStrictlyInsideWallMidSpan(
                        x, y, host.Wall, zMin)) continue;
                return true;
            }
            return false;
        }

        private static void TryClipPlanEndToHost(List<Plan> plans, Plan p, bool atStart)
        {
            // Picks the primary host near this endpoint within .05 at the wall's base level, then
            // prefers that host's plan axis from the list, giving up when that plan is on a
            // different level. A clip station inside the plan shortens it, one outside by more
            // than a tolerance aborts, and one at the end keeps the length but still takes the
            // clipped corners. The host face gap is registered last.
            if (plans == null || p == null) return;
            double px = atStart ? p.X1 : p.X2;
            double py = atStart ? p.Y1 : p.Y2;
            double zMin = 0;
            StructuralShellArchElement el;
            if (ShellArchStoreAccess.TryGetShellArch(p.Wall, out el) && el != null)
                zMin = Math.Min(el.PointZReal[1], el.PointZReal[2]);
            int host;
            double hx1, hy1, hx2, hy2, hHalf;
            if (!WallCornerMerge.TryPickPrimaryClipHost(
                    px, py, zMin, .05, p.Wall,
                    out host, out hx1, out hy1, out hx2, out hy2, out hHalf))
                return;
            // Prefer the host's current plan axis when it is already in `plans`.
            for (int i = 0; i < plans.Count; i++)
            {
                if (plans[i].Wall != host) continue;
                if (!WallCornerMerge.WallsOnSameLevel(p.Wall, host)) return;
                hx1 = plans[i].X1; hy1 = plans[i].Y1;
                hx2 = plans[i].X2; hy2 = plans[i].Y2;
                hHalf = plans[i].Half;
                break;
            }
            double lx, ly, rx, ry, station;
            if (!WallCornerMerge.TryClipEndToHostNearFace(
                    p.X1, p.Y1, p.X2, p.Y2, p.Half,
                    atStart,
                    hx1, hy1, hx2, hy2, hHalf, .05,
                    out lx, out ly, out rx, out ry, out _, out station))
                return;
            if (atStart)
            {
                if (station > Eps && station < p.Length - Eps)
                {
                    p.X1 = p.X1 + p.Ux * station;
                    p.Y1 = p.Y1 + p.Uy * station;
                    p.Length -= station;
                    p.OpeningStationShift += station;
                }
                else if (station < -.0001 || station > p.Length + Eps)
                    return;
                p.SxL = lx; p.SyL = ly; p.SxR = rx; p.SyR = ry;
                p.StartClipped = true;
                p.StartClipHostWall = host;
            }
            else
            {
                if (station > Eps && station < p.Length - Eps)
                {
                    p.X2 = p.X1 + p.Ux * station;
                    p.Y2 = p.Y1 + p.Uy * station;
                    p.Length = station;
                }
                else if (station < -.0001 || station > p.Length + Eps)
                    return;
                p.ExL = lx; p.EyL = ly; p.ExR = rx; p.EyR = ry;
                p.EndClipped = true;
                p.EndClipHostWall = host;
            }
            RegisterSameTopHostFaceGap(plans, host, p, lx, ly, rx, ry);
        }

        private static void RegisterSameTopHostFaceGap(
            List<Plan> plans,
            int hostId,
            Plan branch,
            double lx,
            double ly,
            double rx,
            double ry)
        {
            // Records where a branch meets a host face. The host piece is the first plan of hostId
            // whose range, widened by two half-thicknesses, contains the gap middle, else its
            // first plan. The branch corners project to gap stations clamped to the host, and the
            // face follows the sign of the middle's normal offset. Example: host (0,0)-(6,0) with
            // corners (2.9,.1) and (3.1,.1) gives left stations 2.9 and 3.1.
            if (plans == null || hostId < 1 || branch == null) return;
            double midX = .5 * (lx + rx), midY = .5 * (ly + ry);
            Plan host = null;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p.Wall != hostId || p.Length < Eps) continue;
                double s = (midX - p.X1) * p.Ux + (midY - p.Y1) * p.Uy;
                if (s < -p.Half * 2 || s > p.Length + p.Half * 2) continue;
                host = p;
                break;
            }
            if (host == null)
            {
                for (int i = 0; i < plans.Count; i++)
                    if (plans[i].Wall == hostId) { host = plans[i]; break; }
            }
            if (host == null || host.Length < Eps) return;

            double t0 = (lx - host.X1) * host.Ux + (ly - host.Y1) * host.Uy;
            double t1 = (rx - host.X1) * host.Ux + (ry - host.Y1) * host.Uy;
            double gs0 = Math.Min(t0, t1), gs1 = Math.Max(t0, t1);
            if (gs0 < 0) gs0 = 0;
            if (gs1 > host.Length) gs1 = host.Length;
            if (gs1 - gs0 < Eps) return;
            double nm = (midX - host.X1) * host.Nx + (midY - host.Y1) * host.Ny;
            bool leftFace = nm >= 0;
            // T-join stations are recorded for every branch; the outline gap is added only when
            // the tops match directly or through a stacked partner.
            if (host.FaceTJoinStations == null) host.FaceTJoinStations = new List<ValueTuple<bool, double>>();
            host.FaceTJoinStations.Add(new ValueTuple<bool, double>(leftFace, gs0));
            host.FaceTJoinStations.Add(new ValueTuple<bool, double>(leftFace, gs1));
            if (!WallCornerMerge.WallsSameTop(hostId, branch.Wall) && !BranchMatchesStackedHostCrown(plans, hostId, branch))
                return;
            if (host.FaceOutlineGaps == null) host.FaceOutlineGaps = new List<ValueTuple<bool, double, double>>();
            host.FaceOutlineGaps.Add(new ValueTuple<bool, double, double>(leftFace, gs0, gs1));
        }

        /// <summary>
        /// True when the host, or a wall stacked on it, has the branch's top at mid-span.
        /// </summary>
        private static bool BranchMatchesStackedHostCrown(List<Plan> plans, int hostId, Plan branch)
        {
            // Compares the branch's intent top at its middle with the intent top and the profile
            // top at the middle of each host piece or piece stacked on the host, within .05 each.
            if (plans == null || branch == null || hostId < 1) return false;
            double bs = .5 * branch.Length;
            double bt = branch.IntentTopAt(bs);
            for (int h = 0; h < plans.Count; h++)
            {
                Plan host = plans[h];
                if (host == null || host.Length < Eps) continue;
                if (host.Wall != hostId && !IsStackedPartnerOfWall(plans, host, hostId)) continue;
                double hs = .5 * host.Length;
                if (Math.Abs(host.IntentTopAt(hs) - bt) <= .05) return true;
                if (Math.Abs(host.TopAt(hs) - bt) <= .05) return true;
            }
            return false;
        }

        private static void AbsorbNearbyEndpoints(List<Plan> plans, List<List<Endpoint>> joints)
        {
            // First, every plan endpoint within .005 of a bucket's centroid moves into that bucket
            // when it may corner-join and shares thickness with the bucket's first member; then
            // buckets whose first endpoints lie within .005 and are compatible are merged. Moving
            // endpoints can leave empty buckets, which later loops skip through their Count
            // checks.
            if (plans == null || joints == null) return;
            for (int k = 0; k < joints.Count; k++)
            {
                List<Endpoint> bucket = joints[k];
                if (bucket == null || bucket.Count < 1) continue;
                double jx = 0, jy = 0;
                foreach (Endpoint e in bucket)
                {
                    jx += e.Start ? e.Plan.X1 : e.Plan.X2;
                    jy += e.Start ? e.Plan.Y1 : e.Plan.Y2;
                }
                jx /= bucket.Count; jy /= bucket.Count;
                for (int pi = 0; pi < plans.Count; pi++)
                {
                    Plan p = plans[pi];
                    bool atJ = false;
                    foreach (Endpoint e in bucket) if (ReferenceEquals(e.Plan, p)) { atJ = true; break; }
                    if (atJ) continue;
                    if (!PlansMayCornerJoin(bucket[0].Plan, p)) continue;
                    if (!PlansSameThickness(bucket[0].Plan, p)) continue;
                    if (Distance(jx, jy, p.X1, p.Y1) <= .005) TryAbsorbEndpoint(joints, bucket, p, true);
                    if (Distance(jx, jy, p.X2, p.Y2) <= .005) TryAbsorbEndpoint(joints, bucket, p, false);
                }
            }
            // After absorb, merge buckets that now name the same point.
            for (int i = 0; i < joints.Count; i++)
            {
                if (joints[i] == null || joints[i].Count < 1) continue;
                double ix = joints[i][0].Start ? joints[i][0].Plan.X1 : joints[i][0].Plan.X2;
                double iy = joints[i][0].Start ? joints[i][0].Plan.Y1 : joints[i][0].Plan.Y2;
                for (int j = i + 1; j < joints.Count; j++)
                {
                    if (joints[j] == null || joints[j].Count < 1) continue;
                    double jx = joints[j][0].Start ? joints[j][0].Plan.X1 : joints[j][0].Plan.X2;
                    double jy = joints[j][0].Start ? joints[j][0].Plan.Y1 : joints[j][0].Plan.Y2;
                    if (Distance(ix, iy, jx, jy) > .005) continue;
                    if (!PlansMayCornerJoin(joints[i][0].Plan, joints[j][0].Plan)) continue;
                    if (!PlansSameThickness(joints[i][0].Plan, joints[j][0].Plan)) continue;
                    joints[i].AddRange(joints[j]);
                    joints.RemoveAt(j);
                    // j steps back after RemoveAt so the bucket that slid into slot j is checked
                    // too.
                    j--;
                }
            }
        }

        private static void TryAbsorbEndpoint(
            List<List<Endpoint>> joints,
            List<Endpoint> target,
            Plan plan,
            bool start)
        {
            // Adds the plan end to target unless already there, after removing that same plan end
            // from every other bucket, so the endpoint is not left in two buckets.
            foreach (Endpoint e in target)
                if (ReferenceEquals(e.Plan, plan) && e.Start == start) return;
            for (int k = 0; k < joints.Count; k++)
            {
                List<Endpoint> other = joints[k];
                if (other == null || ReferenceEquals(other, target)) continue;
                for (int e = other.Count - 1; e >= 0; e--)
                    if (ReferenceEquals(other[e].Plan, plan) && other[e].Start == start)
                        other.RemoveAt(e);
            }
            target.Add(new Endpoint { Plan = plan, Start = start });
        }

        private static void AppendNeighborPlanSpokes(
            List<Plan> plans,
            double x,
            double y,
            List<WallCornerMerge.Spoke> spokes,
            List<Endpoint> atJoint)
        {
            // Adds spokes for compatible plans that are not joint members but have an endpoint
            // within .005 of the joint point; a start end gives +U, an end end gives -U, and when
            // both ends are close only the start is taken.
            if (plans == null || spokes == null) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                bool alreadyAtJoint = false;
                if (atJoint != null)
                    foreach (Endpoint e in atJoint) if (ReferenceEquals(e.Plan, p)) { alreadyAtJoint = true; break; }
                if (alreadyAtJoint) continue;
                if (atJoint != null && atJoint.Count > 0 && !PlansMayCornerJoin(atJoint[0].Plan, p)) continue;
                if (atJoint != null && atJoint.Count > 0 && !PlansSameThickness(atJoint[0].Plan, p)) continue;
                if (Distance(x, y, p.X1, p.Y1) <= .005)
                    AddEnhancedSpokeUnique(spokes, p.Ux, p.Uy, p.Half);
                else if (Distance(x, y, p.X2, p.Y2) <= .005)
                    AddEnhancedSpokeUnique(spokes, -p.Ux, -p.Uy, p.Half);
            }
        }

        private static void AddEnhancedSpokeUnique(
            List<WallCornerMerge.Spoke> spokes,
            double ux,
            double uy,
            double half)
        {
            // Directions match when both components agree within .00001; a match only widens the
            // stored spoke to the larger half thickness, copying the element out, changing it and
            // writing it back. A new direction gets its angle from Atan2.
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ux) < .00001 && Math.Abs(spokes[i].Uy - uy) < .00001)
                {
                    if (half > spokes[i].Half)
                    {
                        WallCornerMerge.Spoke s = spokes[i];
                        s.Half = half;
                        spokes[i] = s;
                    }
                    return;
                }
            }
            spokes.Add(new WallCornerMerge.Spoke
            {
                Ux = ux,
                Uy = uy,
                Half = half,
                Angle = Math.Atan2(uy, ux)
            });
        }

        private static List<WallCornerMerge.Spoke> CollectUniqueSpokes(List<Endpoint> endpoints)
        {
            // One spoke per outward ray: start ends point along U, end ends against it. Rays
            // closer than about 0.8 degrees (cos above .9999 and |sin| under .01) are merged,
            // keeping the larger half thickness; two walls meeting head-on give opposite rays and
            // so two spokes.
            List<WallCornerMerge.Spoke> spokes = new List<WallCornerMerge.Spoke>();
            if (endpoints == null) return spokes;
            foreach (Endpoint e in endpoints)
            {
                Plan p = e.Plan;
                double ux = e.Start ? p.Ux : -p.Ux;
                double uy = e.Start ? p.Uy : -p.Uy;
                // Merge spokes only when they point along the same outward ray.
                int existing = -1;
                for (int i = 0; i < spokes.Count; i++)
                {
                    double cos = spokes[i].Ux * ux + spokes[i].Uy * uy;
                    double sin = spokes[i].Ux * uy - spokes[i].Uy * ux;
                    if (cos > .9999 && Math.Abs(sin) < .01) { existing = i; break; }
                }
                if (existing >= 0)
                {
                    WallCornerMerge.Spoke s = spokes[existing];
                    if (p.Half > s.Half) { s.Half = p.Half; spokes[existing] = s; }
                }
                else spokes.Add(new WallCornerMerge.Spoke
                {
                    Ux = ux, Uy = uy, Half = p.Half,
                    Angle = Math.Atan2(uy, ux)
                });
            }
            return spokes;
        }

        private static void MarkBranchBreakLinesAtJoints(
            EnhancedArchMesh mesh,
            List<List<Endpoint>> joints)
        {
            // For joints with at least two spokes, marks each member end's vertical corner lines:
            // only the corners not flush with the square end when a collinear same-thickness
            // partner continues the wall, both corners otherwise.
            if (mesh == null || joints == null) return;
            foreach (List<Endpoint> joint in joints)
            {
                if (joint == null) continue;
                List<WallCornerMerge.Spoke> spokes = CollectUniqueSpokes(joint);
                if (spokes.Count < 2) continue;

                foreach (Endpoint e in joint)
                {
                    Plan p = e.Plan;
                    if (p == null || p.Length < Eps) continue;
                    double s = e.Start ? 0 : p.Length;
                    double bottom = p.BaseAt(s), top = p.TopAt(s);
                    if (top < bottom) { double t = bottom; bottom = top; top = t; }
                    if (top - bottom <= Eps) continue;
                    Endpoint partner;
                    if (TryGetCollinearSameThicknessPartner(joint, e, out partner))
                        MarkUnsharedMiterCornerVerticals(mesh, p, e.Start,
                            partner.Plan, partner.Start, bottom, top);
                    else
                        MarkMiterCornerVerticals(mesh, p, e.Start, bottom, top);
                }
            }
        }

        private static void MarkJoinedWallBoundaries(
            EnhancedArchMesh mesh,
            List<List<Endpoint>> joints,
            List<Plan> plans)
        {
            // For joints with at least two spokes: a member with a collinear partner gets the
            // abutment seam, plus unshared corner verticals when three or more spokes meet; other
            // members get both corner verticals, with the top thickness line suppressed when all
            // members share the intent top or the end lies in a stacked top seam, and the base
            // line when it lies in a stacked base seam.
            if (mesh == null || joints == null) return;
            foreach (List<Endpoint> joint in joints)
            {
                if (joint == null) continue;
                if (CollectUniqueSpokes(joint).Count < 2) continue;
                bool sameTopJoint = JointMembersSameTop(joint);
                int jointSpokeCount = CollectUniqueSpokes(joint).Count;
                foreach (Endpoint e in joint)
                {
                    Plan p = e.Plan;
                    double s = e.Start ? 0 : p.Length;
                    double bottom = p.BaseAt(s), top = p.TopAt(s);
                    if (top < bottom) { double t = bottom; bottom = top; top = t; }
                    if (top - bottom <= Eps) continue;
                    Endpoint partner;
                    if (TryGetCollinearSameThicknessPartner(joint, e, out partner))
                    {
                        ApplyCollinearAbutmentSeam(mesh, p, s, partner.Plan,
                            partner.Start ? 0 : partner.Plan.Length);
                        if (jointSpokeCount >= 3)
                            MarkUnsharedMiterCornerVerticals(mesh, p, e.Start,
                                partner.Plan, partner.Start, bottom, top);
                        continue;
                    }
                    MarkMiterCornerVerticals(mesh, p, e.Start, bottom, top);
                    if (sameTopJoint)
                    {
                        mesh.SuppressFeatureEdge(
                            V(mesh, p, s, top, true), V(mesh, p, s, top, false));
                    }
                    List<ValueTuple<double, double>> topSeams, baseSeams;
                    CollectStackedSeamIntervals(plans, p, out topSeams, out baseSeams);
                    if (StationInStackedSeam(plans, p, topSeams, s, true, true))
                    {
                        mesh.SuppressFeatureEdge(
                            V(mesh, p, s, top, true), V(mesh, p, s, top, false));
                    }
                    if (StationInStackedSeam(plans, p, baseSeams, s, false, true))
                    {
                        mesh.SuppressFeatureEdge(
                            V(mesh, p, s, bottom, true), V(mesh, p, s, bottom, false));
                    }
                }
            }
        }

        private static void MarkMiterCornerVerticals(
            EnhancedArchMesh mesh,
            Plan p,
            bool atStart,
            double bottom,
            double top)
        {
            // Marks full-height verticals at both corners of an end; at stations 0 and Length V
            // uses the mitred or clipped corner points.
            if (mesh == null || p == null || top - bottom <= Eps) return;
            double s = atStart ? 0 : p.Length;
            mesh.MarkFeatureEdge(V(mesh, p, s, bottom, true), V(mesh, p, s, top, true));
            mesh.MarkFeatureEdge(V(mesh, p, s, bottom, false), V(mesh, p, s, top, false));
        }

        /// <summary>
        /// At a collinear abutment only the corners that are not flush with the square end get a vertical.
        /// </summary>
        private static void MarkUnsharedMiterCornerVerticals(
            EnhancedArchMesh mesh,
            Plan p,
            bool pStart,
            Plan partner,
            bool partnerStart,
            double bottom,
            double top)
        {
            if (mesh == null || p == null) return;
            // Each corner is marked only when it lies more than .025 from both square-end corner
            // positions.
            double s = pStart ? 0 : p.Length;
            double jx, jy, rx, ry;
            GetPlanEndCorners(p, pStart, out jx, out jy, out rx, out ry);
            if (!IsFlushSquareEndCorner(p, pStart, jx, jy))
                mesh.MarkFeatureEdge(V(mesh, p, s, bottom, true), V(mesh, p, s, top, true));
            if (!IsFlushSquareEndCorner(p, pStart, rx, ry))
                mesh.MarkFeatureEdge(V(mesh, p, s, bottom, false), V(mesh, p, s, top, false));
        }

        private static bool IsFlushSquareEndCorner(Plan p, bool atStart, double x, double y)
        {
            // The square-end corners are the endpoint offset by Half along the left and right
            // normal; a point within .025 of either counts as flush.
            if (p == null) return false;
            double sx = atStart ? p.X1 : p.X2, sy = atStart ? p.Y1 : p.Y2;
            double jxL = sx + p.Nx * p.Half, jyL = sy + p.Ny * p.Half;
            double jxR = sx - p.Nx * p.Half, jyR = sy - p.Ny * p.Half;
            return Distance(x, y, jxL, jyL) <= .025 || Distance(x, y, jxR, jyR) <= .025;
        }

        private static void GetPlanEndCorners(Plan p, bool atStart, out double lx, out double ly, out double rx, out double ry)
        {
            // Returns the end's current left and right corner points, mitred or clipped if earlier
            // steps set them.
            if (atStart) { lx = p.SxL; ly = p.SyL; rx = p.SxR; ry = p.SyR; }
            else { lx = p.ExL; ly = p.EyL; rx = p.ExR; ry = p.EyR; }
        }

        /// <summary>
        /// A different wall at this endpoint whose line continues the same way and whose
        /// thickness matches and height range overlaps.
        /// </summary>
        private static bool TryGetCollinearSameThicknessPartner(
            List<Endpoint> joint,
            Endpoint me,
            out Endpoint partner)
        {
            partner = null;
            if (joint == null || me == null || me.Plan == null) return false;
            Plan p = me.Plan;
            // ap_o is this end's outward direction and zA..zB its height range at the end station
            // held in zH; a candidate must be another wall with matching thickness, a collinear
            // outward direction and a height overlap above Eps, and the first one found wins.
            double ap_ox = me.Start ? p.Ux : -p.Ux;
            double ap_oy = me.Start ? p.Uy : -p.Uy;
            double zH = me.Start ? 0 : p.Length;
            double zA = p.BaseAt(zH), zB = p.TopAt(zH);
            if (zB < zA) { double t = zA; zA = zB; zB = t; }

            for (int i = 0; i < joint.Count; i++)
            {
                Endpoint o = joint[i];
                if (o == null || o.Plan == null) continue;
                if (ReferenceEquals(o.Plan, p)) continue;
                if (o.Plan.Wall == p.Wall) continue;
                if (!PlansSameThickness(p, o.Plan)) continue;
                double bp_ox = o.Start ? o.Plan.Ux : -o.Plan.Ux;
                double bp_oy = o.Start ? o.Plan.Uy : -o.Plan.Uy;
                if (!WallCornerMerge.AreCollinearDirections(ap_ox, ap_oy, bp_ox, bp_oy)) continue;
                double zHb = o.Start ? 0 : o.Plan.Length;
                double zC = o.Plan.BaseAt(zHb), zD = o.Plan.TopAt(zHb);
                if (zD < zC) { double t = zC; zC = zD; zD = t; }
                double lo = Math.Max(zA, zC), hi = Math.Min(zB, zD);
                if (hi - lo <= Eps) continue;
                partner = o;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the end face outline of a wall where a collinear partner abuts it over a shared
        /// height range; the parts above or below the shared range stay marked.
        /// </summary>
        private static void ApplyCollinearAbutmentSeam(
            EnhancedArchMesh mesh,
            Plan p,
            double station,
            Plan partner,
            double partnerStation)
        {
            if (mesh == null || p == null || partner == null) return;
            double bottom = p.BaseAt(station), top = p.TopAt(station);
            double partnerBottom = partner.BaseAt(partnerStation), partnerTop = partner.TopAt(partnerStation);
            if (top < bottom) { double t = bottom; bottom = top; top = t; }
            if (partnerTop < partnerBottom) { double t = partnerBottom; partnerBottom = partnerTop; partnerTop = t; }
            double lo = Math.Max(bottom, partnerBottom), hi = Math.Min(top, partnerTop);
            if (hi - lo <= Eps) return;
            // Example: p from 0 to 3 and partner 0 to 2.5 give a shared range 0–2.5 with sameBase
            // true and sameTop false; the full-height verticals are suppressed, the end cap is
            // suppressed from 0 to 2.5 keeping the thickness line at 2.5, the verticals from 2.5
            // to 3 are marked again and the thickness line at 2.5 is marked.
            bool sameTop = Math.Abs(top - partnerTop) <= .05;
            bool sameBase = Math.Abs(bottom - partnerBottom) <= .05;
            mesh.SuppressFeatureEdge(V(mesh, p, station, bottom, true), V(mesh, p, station, top, true));
            mesh.SuppressFeatureEdge(V(mesh, p, station, bottom, false), V(mesh, p, station, top, false));
            SuppressEndCapVerticalRange(mesh, p, station, lo, hi, sameBase, sameTop);
            if (bottom < lo - Eps) MarkEndCapVerticalRange(mesh, p, station, bottom, Math.Min(top, lo));
            if (top > hi + Eps) MarkEndCapVerticalRange(mesh, p, station, Math.Max(bottom, hi), top);
            if (!sameTop)
                mesh.MarkFeatureEdge(V(mesh, p, station, hi, true), V(mesh, p, station, hi, false));
            if (!sameBase)
                mesh.MarkFeatureEdge(V(mesh, p, station, lo, true), V(mesh, p, station, lo, false));
        }

        private static void SuppressEndCapVerticalRange(
            EnhancedArchMesh mesh,
            Plan p,
            double station,
            double z0,
            double z1,
            bool suppressThicknessAtLo = true,
            bool suppressThicknessAtHi = true)
        {
            // Suppresses the end-face outline between z0 and z1: both vertical corner lines, the
            // thickness lines at the limits unless excluded, and at sample heights every max(.05,
            // height/20) the thickness line plus the vertical pieces between samples on both
            // faces. A range of 2.5 steps by .125 over 21 samples; excluded limits are also left
            // alone by the sampling.
            if (mesh == null || p == null || z1 - z0 <= Eps) return;
            mesh.SuppressFeatureEdge(V(mesh, p, station, z0, true), V(mesh, p, station, z1, true));
            mesh.SuppressFeatureEdge(V(mesh, p, station, z0, false), V(mesh, p, station, z1, false));
            if (suppressThicknessAtLo)
                mesh.SuppressFeatureEdge(V(mesh, p, station, z0, true), V(mesh, p, station, z0, false));
            if (suppressThicknessAtHi)
                mesh.SuppressFeatureEdge(V(mesh, p, station, z1, true), V(mesh, p, station, z1, false));
            double step = Math.Max(.05, (z1 - z0) / 20.0);
            for (double z = z0; z <= z1 + Eps; z += step)
            {
                double zz = Math.Min(z1, z);
                int l = V(mesh, p, station, zz, true);
                int r = V(mesh, p, station, zz, false);
                bool atLo = Math.Abs(zz - z0) <= Eps;
                bool atHi = Math.Abs(zz - z1) <= Eps;
                if (!(atLo && !suppressThicknessAtLo) && !(atHi && !suppressThicknessAtHi))
                    mesh.SuppressFeatureEdge(l, r);
                if (zz > z0 + Eps)
                {
                    double prev = Math.Max(z0, zz - step);
                    mesh.SuppressFeatureEdge(V(mesh, p, station, prev, true), l);
                    mesh.SuppressFeatureEdge(V(mesh, p, station, prev, false), r);
                }
            }
        }

        private static void MarkEndCapVerticalRange(
            EnhancedArchMesh mesh,
            Plan p,
            double station,
            double z0,
            double z1)
        {
            // Marks the vertical corner lines of the end face between z0 and z1 on both faces.
            if (mesh == null || p == null || z1 - z0 <= Eps) return;
            mesh.MarkFeatureEdge(V(mesh, p, station, z0, true), V(mesh, p, station, z1, true));
            mesh.MarkFeatureEdge(V(mesh, p, station, z0, false), V(mesh, p, station, z1, false));
        }

        private static void SuppressEndCapOutline(
            EnhancedArchMesh mesh,
            Plan p,
            double station,
            double bottom,
            double top)
        {
            SuppressEndCapVerticalRange(mesh, p, station, bottom, top, true, true);
        }

        /// <summary>
        /// Hide the abutment seams between collinear, same-thickness walls whose ends meet.
        /// </summary>
        private static void SuppressCollinearAbutmentSeams(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> onlyWalls = null)
        {
            // Pairs of different walls, at least one in onlyWalls when given, with matching
            // thickness, collinear direction and b's start within .05 of a's line, have every pair
            // of ends within .05 treated as an abutment.
            if (mesh == null || plans == null) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan a = plans[i];
                if (a == null || a.Length < Eps) continue;
                for (int j = i + 1; j < plans.Count; j++)
                {
                    Plan b = plans[j];
                    if (b == null || b.Length < Eps) continue;
                    if (a.Wall == b.Wall) continue;
                    if (onlyWalls != null
                        && !onlyWalls.Contains(a.Wall)
                        && !onlyWalls.Contains(b.Wall))
                        continue;
                    if (!PlansSameThickness(a, b)) continue;
                    if (!WallCornerMerge.AreCollinearDirections(a.Ux, a.Uy, b.Ux, b.Uy)) continue;
                    double perp = (b.X1 - a.X1) * a.Nx + (b.Y1 - a.Y1) * a.Ny;
                    if (Math.Abs(perp) > Math.Max(.05, .02)) continue;
                    TrySuppressCollinearEndPair(mesh, a, true, b, true, .05);
                    TrySuppressCollinearEndPair(mesh, a, true, b, false, .05);
                    TrySuppressCollinearEndPair(mesh, a, false, b, true, .05);
                    TrySuppressCollinearEndPair(mesh, a, false, b, false, .05);
                }
            }
        }

        private static void TrySuppressCollinearEndPair(
            EnhancedArchMesh mesh,
            Plan a,
            bool aStart,
            Plan b,
            bool bStart,
            double tol)
        {
            double ax = aStart ? a.X1 : a.X2, ay = aStart ? a.Y1 : a.Y2;
            double bx = bStart ? b.X1 : b.X2, by = bStart ? b.Y1 : b.Y2;
            if (Distance(ax, ay, bx, by) > tol) return;
            double sa = aStart ? 0 : a.Length;
            double sb = bStart ? 0 : b.Length;
            // The seam is applied from both sides so each wall hides its own end-face outline over
            // the shared height.
            ApplyCollinearAbutmentSeam(mesh, a, sa, b, sb);
            ApplyCollinearAbutmentSeam(mesh, b, sb, a, sa);
        }

        private static bool JointMembersSameTop(List<Endpoint> joint)
        {
            // True when the intent top at every member's end matches the first within .05; fewer
            // than two endpoints give false.
            if (joint == null || joint.Count < 2) return false;
            double first = double.NaN;
            foreach (Endpoint e in joint)
            {
                if (e == null || e.Plan == null) continue;
                double s = e.Start ? 0 : e.Plan.Length;
                double top = e.Plan.IntentTopAt(s);
                if (double.IsNaN(first)) { first = top; continue; }
                if (Math.Abs(top - first) > .05) return false;
            }
            return !double.IsNaN(first);
        }

        private static void MarkCrossingWallBoundaries(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> onlyIfTouchesWalls = null)
        {
            // Marks verticals where two different walls cross in their interiors with different
            // tops; endpoint junctions and same-top crossings are left to other passes. The axes
            // are intersected with Cramer's rule on a.X1 + sa·Ua = b.X1 + sb·Ub. Example: a from
            // (0,0) along (1,0) and b from (2,-1) along (0,1) give det 1, sa 2 and sb 1, the point
            // (2,0).
            if (mesh == null || plans == null) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan a = plans[i];
                for (int j = i + 1; j < plans.Count; j++)
                {
                    Plan b = plans[j];
                    if (a.Wall == b.Wall) continue;
                    if (onlyIfTouchesWalls != null
                        && !onlyIfTouchesWalls.Contains(a.Wall)
                        && !onlyIfTouchesWalls.Contains(b.Wall))
                        continue;
                    double det = a.Ux * b.Uy - a.Uy * b.Ux;
                    if (Math.Abs(det) < .000001) continue;
                    double rx = b.X1 - a.X1, ry = b.Y1 - a.Y1;
                    double sa = (rx * b.Uy - ry * b.Ux) / det;
                    double sb = (rx * a.Uy - ry * a.Ux) / det;
                    if (sa < -.001 || sa > a.Length + .001 || sb < -.001 || sb > b.Length + .001) continue;
                    // Endpoint junctions are handled by the joint and T-join passes.
                    bool atEndA = sa <= .001 || sa >= a.Length - .001;
                    bool atEndB = sb <= .001 || sb >= b.Length - .001;
                    if (atEndA || atEndB) continue;
                    if (WallCornerMerge.WallsSameTop(a.Wall, b.Wall)) continue;
                    // Mark the vertical at each of the four face-line intersections.
                    for (int fa = -1; fa <= 1; fa += 2)
                    for (int fb = -1; fb <= 1; fb += 2)
                    {
                        double ix, iy;
                        if (!WallCornerMerge.TryIntersectLines(
                                a.X1 + a.Nx * a.Half * fa, a.Y1 + a.Ny * a.Half * fa, a.Ux, a.Uy,
                                b.X1 + b.Nx * b.Half * fb, b.Y1 + b.Ny * b.Half * fb, b.Ux, b.Uy,
                                out ix, out iy))
                            continue;
                        // Each face-line intersection is projected back onto both axes and
                        // clamped; the vertical runs from the higher base to the lower top, each
                        // top cut by its roof underside at that point.
                        double s = ClampStation((ix - a.X1) * a.Ux + (iy - a.Y1) * a.Uy, a.Length);
                        double t = ClampStation((ix - b.X1) * b.Ux + (iy - b.Y1) * b.Uy, b.Length);
                        double bottom = Math.Max(a.BaseAt(s), b.BaseAt(t));
                        double top = CrossingTopAt(a, s, ix, iy);
                        double topB = CrossingTopAt(b, t, ix, iy);
                        top = Math.Min(top, topB);
                        if (top - bottom <= Eps) continue;
                        MarkCrossingIntervals(mesh, ix, iy, bottom, top, a, s, b, t);
                    }
                }
            }
        }

        private static double CrossingTopAt(Plan plan, double station, double x, double y)
        {
            // On roof-clipped walls the profile top is lowered to the roof underside at (x, y)
            // when one is found there.
            double top = plan.TopAt(station);
            double roofZ;
            if (plan.RoofClipEligible && Classes.RoofWallClip.TryGetUndersideZForOwners(x, y, plan.RoofClipOwners, out roofZ))
                top = Math.Min(top, roofZ);
            return top;
        }

        private static double ClampStation(double station, double length)
        {
            if (station < 0) return 0;
            if (station > length) return length;
            return station;
        }

        private static void MarkCrossingIntervals(
            EnhancedArchMesh mesh,
            double x,
            double y,
            double bottom,
            double top,
            Plan a,
            double stationA,
            Plan b,
            double stationB)
        {
            // Marks the vertical at (x, y) from bottom to top, split into intervals that avoid
            // openings of either wall at the station; vertices use the raw point rather than V.
            List<Tuple<double, double>> intervals = new List<Tuple<double, double>> { Tuple.Create(bottom, top) };
            SubtractOpeningIntervals(intervals, a.Wall, stationA);
            SubtractOpeningIntervals(intervals, b.Wall, stationB);
            foreach (Tuple<double, double> interval in intervals)
            {
                if (interval.Item2 - interval.Item1 <= Eps) continue;
                int vb = mesh.Vertex(x, y, interval.Item1);
                int vt = mesh.Vertex(x, y, interval.Item2);
                mesh.MarkFeatureEdge(vb, vt);
            }
        }

        private static void SubtractOpeningIntervals(List<Tuple<double, double>> intervals, int wall, double station)
        {
            // For each opening whose station range contains station, every interval overlapping
            // its height band by more than Eps is replaced by the parts below and above. Example:
            // [0,3] with an opening from .9 to 2.1 leaves [2.1,3] and [0,.9]. Walking backwards
            // keeps pieces inserted at the current index from being revisited for the same
            // opening.
            List<ArchOpeningSupport.OpeningRect> openings = ArchOpeningSupport.CollectOpenings(wall);
            foreach (ArchOpeningSupport.OpeningRect o in openings)
            {
                if (station < o.S0 - Eps || station > o.S1 + Eps) continue;
                for (int i = intervals.Count - 1; i >= 0; i--)
                {
                    double a = intervals[i].Item1, b = intervals[i].Item2;
                    double s0 = Math.Max(a, o.Z0), s1 = Math.Min(b, o.Z1);
                    if (s1 - s0 <= Eps) continue;
                    intervals.RemoveAt(i);
                    if (s0 - a > Eps) intervals.Insert(i, Tuple.Create(a, s0));
                    if (b - s1 > Eps) intervals.Insert(i, Tuple.Create(s1, b));
                }
            }
        }

        private static void EmitJoinCores(EnhancedArchMesh mesh, List<List<Endpoint>> joints)
        {
            // For joints where at least three spokes meet, fills the hole between the mitred ends
            // with a prism owned by the first member's wall: ring points are the end corners,
            // ordered by angle around their centroid, tessellated into a top cap facing up and a
            // bottom cap facing down, and joined by side quads between each point's base and top.
            if (joints == null) return;
            foreach (List<Endpoint> joint in joints)
            {
                if (joint == null) continue;
                if (CollectUniqueSpokes(joint).Count < 3) continue;
                List<JointPoint> ring = new List<JointPoint>();
                double cx = 0, cy = 0;
                foreach (Endpoint e in joint)
                {
                    Plan p = e.Plan;
                    double bA = p.BaseAt(e.Start ? 0 : p.Length), tA = p.TopAt(e.Start ? 0 : p.Length);
                    AddJointPoint(ring, e.Start ? p.SxL : p.ExL, e.Start ? p.SyL : p.EyL,
                        bA, tA, p.RoofClipOwners);
                    AddJointPoint(ring, e.Start ? p.SxR : p.ExR, e.Start ? p.SyR : p.EyR,
                        bA, tA, p.RoofClipOwners);
                }
                if (ring.Count < 3) continue;
                foreach (JointPoint p in ring) { cx += p.X; cy += p.Y; }
                cx /= ring.Count; cy /= ring.Count;
                ring.Sort((a, b) => Math.Atan2(a.Y - cy, a.X - cx).CompareTo(Math.Atan2(b.Y - cy, b.X - cx)));
                var tessPts = new List<GeometryPoint3>(ring.Count);
                foreach (JointPoint p in ring) tessPts.Add(new GeometryPoint3(p.X, p.Y, 0));
                int wallJoin = joint[0].Plan.Wall;
                List<GeometryTriangle> cap = PlanarTessellator.Tessellate(tessPts);
                foreach (GeometryTriangle tri in cap)
                {
                    GeometryTriangle t = tri;
                    // Cap heights come from the nearest ring point, so each tessellated corner
                    // takes that point's roof-clipped top and its base.
                    double topA = JointTop(ring, t.A.X, t.A.Y);
                    double topB = JointTop(ring, t.B.X, t.B.Y);
                    double topC = JointTop(ring, t.C.X, t.C.Y);
                    double baseA = JointBase(ring, t.A.X, t.A.Y);
                    double baseB = JointBase(ring, t.B.X, t.B.Y);
                    double baseC = JointBase(ring, t.C.X, t.C.Y);
                    int a = mesh.Vertex(t.A.X, t.A.Y, topA);
                    int b = mesh.Vertex(t.B.X, t.B.Y, topB);
                    int c = mesh.Vertex(t.C.X, t.C.Y, topC);
                    AddOrientedRoofTriangle(mesh, a, b, c, true, wallJoin, EnhancedArchMaterial.Wall);
                    a = mesh.Vertex(t.A.X, t.A.Y, baseA);
                    b = mesh.Vertex(t.B.X, t.B.Y, baseB);
                    c = mesh.Vertex(t.C.X, t.C.Y, baseC);
                    AddOrientedRoofTriangle(mesh, a, b, c, false, wallJoin, EnhancedArchMaterial.Wall);
                }
                for (int i = 0; i < ring.Count; i++)
                {
                    JointPoint r0 = ring[i], r1 = ring[(i + 1) % ring.Count];
                    int a0 = mesh.Vertex(r0.X, r0.Y, r0.Base), a1 = mesh.Vertex(r1.X, r1.Y, r1.Base);
                    int b1 = mesh.Vertex(r1.X, r1.Y, r1.Top), b0 = mesh.Vertex(r0.X, r0.Y, r0.Top);
                    mesh.Triangle(EnhancedArchMaterial.Wall, a0, a1, b1, wallJoin);
                    mesh.Triangle(EnhancedArchMaterial.Wall, a0, b1, b0, wallJoin);
                }
            }
        }

        private static void AddJointPoint(List<JointPoint> ring, double x, double y, double baseZ, double topZ,
            HashSet<int> roofClipOwners)
        {
            // Ring points closer than Eps merge, keeping the lower base, the higher top and the
            // union of roof owners. A new point's top is cut by its owners' roof underside;
            // JointTop cuts again on use, which also covers tops raised by later merges.
            foreach (JointPoint p in ring)
            {
                if (Distance(p.X, p.Y, x, y) > Eps) continue;
                p.Base = Math.Min(p.Base, baseZ);
                p.Top = Math.Max(p.Top, topZ);
                if (roofClipOwners != null) p.RoofClipOwners.UnionWith(roofClipOwners);
                return;
            }
            HashSet<int> owners = roofClipOwners == null ? new HashSet<int>() : new HashSet<int>(roofClipOwners);
            double roofZ;
            if (owners.Count > 0 && Classes.RoofWallClip.TryGetUndersideZForOwners(x, y, owners, out roofZ))
                topZ = Math.Min(topZ, roofZ);
            ring.Add(new JointPoint { X = x, Y = y, Base = baseZ, Top = topZ, RoofClipOwners = owners });
        }

        private static double JointTop(List<JointPoint> ring, double x, double y)
        {
            // Top of the nearest ring point, cut by its owners' roof underside and never below its
            // base.
            JointPoint p = NearestJointPoint(ring, x, y);
            double top = p.Top;
            double roofZ;
            if (p.RoofClipOwners.Count > 0 && Classes.RoofWallClip.TryGetUndersideZForOwners(x, y, p.RoofClipOwners, out roofZ))
                top = Math.Min(top, roofZ);
            return Math.Max(p.Base, top);
        }

        private static double JointBase(List<JointPoint> ring, double x, double y)
        {
            return NearestJointPoint(ring, x, y).Base;
        }

        private static JointPoint NearestJointPoint(List<JointPoint> ring, double x, double y)
        {
            // Nearest by squared distance; the ring must hold at least one point, which
            // EmitJoinCores guarantees by requiring three.
            JointPoint best = ring[0];
            double bd = double.MaxValue;
            foreach (JointPoint p in ring)
            {
                double dx = p.X - x, dy = p.Y - y;
                double d = dx * dx + dy * dy;
                if (d >= bd) continue;
                bd = d;
                best = p;
            }
            return best;
        }

        private static void AddEndpoint(List<List<Endpoint>> joints, Plan plan, bool start)
        {
            // Finds every existing bucket whose first endpoint lies within .005 and is compatible;
            // with no match a new bucket starts, otherwise the endpoint joins the first match and
            // all other matches are merged into it, so one endpoint can join buckets that were
            // created apart.
            double x = start ? plan.X1 : plan.X2, y = start ? plan.Y1 : plan.Y2;
            Endpoint endpoint = new Endpoint { Plan = plan, Start = start };
            List<List<Endpoint>> matches = new List<List<Endpoint>>();
            foreach (List<Endpoint> joint in joints)
            {
                Endpoint other = joint[0];
                double ox = other.Start ? other.Plan.X1 : other.Plan.X2;
                double oy = other.Start ? other.Plan.Y1 : other.Plan.Y2;
                if (Distance(x, y, ox, oy) > .005) continue;
                if (!PlansMayCornerJoin(plan, other.Plan)) continue;
                if (!PlansSameThickness(plan, other.Plan)) continue;
                matches.Add(joint);
            }
            if (matches.Count == 0)
            {
                List<Endpoint> created = new List<Endpoint> { endpoint };
                joints.Add(created);
                return;
            }
            List<Endpoint> target = matches[0];
            target.Add(endpoint);
            for (int i = 1; i < matches.Count; i++)
            {
                target.AddRange(matches[i]);
                joints.Remove(matches[i]);
            }
        }

        private static bool PlansSameLevel(Plan a, Plan b)
        {
            // Same level means the lower base ends of the two profiles differ by at most .05.
            if (a == null || b == null || a.Pz == null || b.Pz == null) return false;
            double za = Math.Min(a.Pz[1], a.Pz[2]), zb = Math.Min(b.Pz[1], b.Pz[2]);
            return Math.Abs(za - zb) <= .05;
        }

        /// <summary>
        /// Corner/T candidate check; plans without a wall id fall back to comparing plan base Z.
        /// </summary>
        private static bool PlansMayCornerJoin(Plan a, Plan b)
        {
            if (a == null || b == null) return false;
            if (a.Wall >= 1 && b.Wall >= 1)
                return WallCornerMerge.WallsMayCornerJoin(a.Wall, b.Wall);
            return PlansSameLevel(a, b);
        }

        /// <summary>
        /// Tolerant half-thickness match for corner merging.
        /// </summary>
        private static bool PlansSameThickness(Plan a, Plan b)
        {
            if (a == null || b == null) return false;
            // Half thicknesses must agree within .001.
            return WallCornerMerge.SameHalfThickness(a.Half, b.Half, .001);
        }

        private static List<WallAuthored> CollectAllWallAuthored(List<Plan> plans)
        {
            // One authored record per plan, so a split wall has one per piece, each outline in
            // that piece's stations.
            List<WallAuthored> authored = new List<WallAuthored>();
            if (plans == null) return authored;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                List<GeometryPoint2> outer;
                List<IList<GeometryPoint2>> openings;
                CollectWallAuthored(p, out outer, out openings);
                authored.Add(new WallAuthored
                {
                    Plan = p,
                    Outer = outer,
                    OuterLeft = SkinTopOuter(p, outer, true),
                    OuterRight = SkinTopOuter(p, outer, false),
                    Openings = openings
                });
            }
            return authored;
        }

        /// <summary>
        /// Copy of the outer profile whose top points are moved to the face top (roof underside) on one side.
        /// </summary>
        private static List<GeometryPoint2> SkinTopOuter(Plan p, List<GeometryPoint2> outer, bool left)
        {
            // Outline points within .05 of the profile top at their station move to that face's
            // top elevation; base points and others are kept, and a null p or outer returns outer
            // itself.
            if (p == null || outer == null) return outer;
            List<GeometryPoint2> skin = new List<GeometryPoint2>(outer.Count);
            for (int i = 0; i < outer.Count; i++)
            {
                GeometryPoint2 o = outer[i];
                double dz = p.TopAt(o.X);
                if (Math.Abs(o.Y - dz) <= .05)
                    o = new GeometryPoint2(o.X, FaceTopElevation(p, o.X, left));
                skin.Add(o);
            }
            return skin;
        }

        private static double FaceTopElevation(Plan p, double s, bool left)
        {
            // On roof-clipped walls, where the roof underside above the face point lies more than
            // .002 above the base, the face top is the lower of intent top and underside;
            // otherwise the profile top. V applies the same rule to vertex heights.
            double dz = p.TopAt(s);
            if (p == null || !p.RoofClipEligible) return dz;
            double wx, wy;
            p.At(s, left, out wx, out wy);
            double roofZ;
            if (Classes.RoofWallClip.TryGetUndersideZForOwners(wx, wy, p.RoofClipOwners, out roofZ) && roofZ > p.BaseAt(s) + .002)
                return Math.Min(p.IntentTopAt(s), roofZ);
            return dz;
        }

        private static void CollectWallAuthored(
            Plan p,
            out List<GeometryPoint2> outer,
            out List<IList<GeometryPoint2>> openings)
        {
            List<double> breaks;
            // The break stations are discarded here.
            CollectWallAuthored(p, out outer, out openings, out breaks);
        }

        /// <summary>
        /// Builds the wall's elevation outline (base line plus profile top through every break
        /// station) and the cut contours of its openings. `breaks` returns the sorted stations.
        /// </summary>
        private static void CollectWallAuthored(
            Plan p,
            out List<GeometryPoint2> outer,
            out List<IList<GeometryPoint2>> openings,
            out List<double> breaks)
        {
            outer = new List<GeometryPoint2>();
            openings = new List<IList<GeometryPoint2>>();
            breaks = new List<double>();
            if (p == null || p.Length < Eps) return;

            // Openings come in whole-wall stations and are shifted into this piece by
            // OpeningStationShift; openings outside the piece or with a sill at or above the lower
            // top at their edges are dropped, the rest are clamped to the piece with their head
            // capped at that top, and each changed element is written back.
            List<ArchOpeningSupport.OpeningRect> authoredOpenings = ArchOpeningSupport.CollectOpenings(p.Wall);
            for (int i = authoredOpenings.Count - 1; i >= 0; i--)
            {
                ArchOpeningSupport.OpeningRect op = authoredOpenings[i];
                if (p.OpeningStationShift != 0)
                {
                    op.S0 -= p.OpeningStationShift;
                    op.S1 -= p.OpeningStationShift;
                }
                if (op.S1 <= Eps || op.S0 >= p.Length - Eps)
                {
                    authoredOpenings.RemoveAt(i);
                    continue;
                }
                if (op.S0 < 0) op.S0 = 0;
                if (op.S1 > p.Length) op.S1 = p.Length;
                double minProfileAtOpening = Math.Min(p.TopAt(op.S0), p.TopAt(op.S1));
                if (op.Z0 >= minProfileAtOpening - Eps)
                {
                    authoredOpenings.RemoveAt(i);
                    continue;
                }
                // An opening cannot reach above a trimmed wall top.
                op.Z1 = Math.Min(op.Z1, minProfileAtOpening);
                authoredOpenings[i] = op;
            }

            // Breaks are the two ends, every profile top point strictly inside the piece, the
            // edges of openings that reach the profile, and the stations of face gaps and T-joins,
            // sorted and deduplicated within Eps.
            breaks = new List<double> { 0.0, p.Length };
            for (int i = 3; i <= p.Count; i++)
            {
                double s = (p.Px[i] - p.X1) * p.Ux + (p.Py[i] - p.Y1) * p.Uy;
                if (s > Eps && s < p.Length - Eps) breaks.Add(s);
            }
            foreach (ArchOpeningSupport.OpeningRect opening in authoredOpenings)
            {
                if (!OpeningReachesProfile(p, opening)) continue;
                breaks.Add(opening.S0);
                breaks.Add(opening.S1);
            }
            if (p.FaceOutlineGaps != null)
            {
                foreach (ValueTuple<bool, double, double> gap in p.FaceOutlineGaps)
                {
                    if (gap.Item2 > Eps && gap.Item2 < p.Length - Eps) breaks.Add(gap.Item2);
                    if (gap.Item3 > Eps && gap.Item3 < p.Length - Eps) breaks.Add(gap.Item3);
                }
            }
            if (p.FaceTJoinStations != null)
            {
                foreach (ValueTuple<bool, double> tj in p.FaceTJoinStations)
                {
                    if (tj.Item2 > Eps && tj.Item2 < p.Length - Eps) breaks.Add(tj.Item2);
                }
            }
            breaks.Sort();
            RemoveNearDuplicates(breaks);
            // Outline order is base at start, base at end, then top points from end back to start.
            // Example: length 4 with breaks 0, 1.5 and 4 gives (0,b0), (4,b4), (4,t4), (1.5,t1.5),
            // (0,t0).
            outer = new List<GeometryPoint2>(breaks.Count + 2);
            outer.Add(new GeometryPoint2(0, p.BaseAt(0)));
            outer.Add(new GeometryPoint2(p.Length, p.BaseAt(p.Length)));
            // Top points run backwards so the outline closes as a loop.
            for (int i = breaks.Count - 1; i >= 0; i--) outer.Add(new GeometryPoint2(breaks[i], p.TopAt(breaks[i])));

            openings = new List<IList<GeometryPoint2>>(authoredOpenings.Count);
            foreach (ArchOpeningSupport.OpeningRect opening in authoredOpenings)
                openings.Add(OpeningCutContour(p, opening));
        }

        private static void EmitWall(EnhancedArchMesh mesh, Plan p, List<Plan> plans)
        {
            // Emits one wall piece: the solid from its outline and opening cuts via
            // EnhancedWallSolidBuilder, then strokes for host face gaps and stacked seams, then
            // door leaves and windows. Openings are filtered again with the same rules as in
            // CollectWallAuthored because emission needs the full OpeningRect fields, not only
            // their contours.
            List<GeometryPoint2> outer;
            List<IList<GeometryPoint2>> openings;
            List<double> breaks;
            CollectWallAuthored(p, out outer, out openings, out breaks);
            if (outer == null || outer.Count < 3) return;

            List<ArchOpeningSupport.OpeningRect> emitOpenings = ArchOpeningSupport.CollectOpenings(p.Wall);
            for (int i = emitOpenings.Count - 1; i >= 0; i--)
            {
                ArchOpeningSupport.OpeningRect op = emitOpenings[i];
                if (p.OpeningStationShift != 0)
                {
                    op.S0 -= p.OpeningStationShift;
                    op.S1 -= p.OpeningStationShift;
                }
                if (op.S1 <= Eps || op.S0 >= p.Length - Eps) { emitOpenings.RemoveAt(i); continue; }
                if (op.S0 < 0) op.S0 = 0;
                if (op.S1 > p.Length) op.S1 = p.Length;
                double minProfileAtOpening = Math.Min(p.TopAt(op.S0), p.TopAt(op.S1));
                if (op.Z0 >= minProfileAtOpening - Eps) { emitOpenings.RemoveAt(i); continue; }
                op.Z1 = Math.Min(op.Z1, minProfileAtOpening);
                emitOpenings[i] = op;
            }

            List<ValueTuple<double, double>> stackedTopSeams;
            List<ValueTuple<double, double>> stackedBaseSeams;
            CollectStackedSeamIntervals(plans, p, out stackedTopSeams, out stackedBaseSeams);
            // The vertex callback routes every solid vertex through V, so ends use the mitred or
            // clipped corners and top vertices follow the roof underside.
            EnhancedWallSolidBuilder.Build(
                mesh,
                p.Wall,
                p.Length,
                outer,
                openings,
                false,
                false,
                (s, z, left) => V(mesh, p, s, z, left),
                stackedTopSeams,
                stackedBaseSeams);
            ApplyHostFaceOutlineGaps(mesh, plans, p, breaks);
            if (stackedTopSeams != null && stackedTopSeams.Count > 0)
                SuppressHorizontalFaceOutline(mesh, plans, p, breaks, true, stackedTopSeams);
            if (stackedBaseSeams != null && stackedBaseSeams.Count > 0)
                SuppressHorizontalFaceOutline(mesh, plans, p, breaks, false, stackedBaseSeams);
            // Door leaves are boxes inset .025 from each jamb with half depth at most one and a
            // half wall half-thicknesses; void openings get no fill.
            foreach (ArchOpeningSupport.OpeningRect o in emitOpenings)
            {
                if (o.IsDoor)
                    EmitBox(mesh, p, o.S0 + .025, o.S1 - .025, o.Z0, o.Z1,
                        Math.Min(o.LeafThickness, p.Half * 1.5), EnhancedArchMaterial.DoorLeaf, o.InstanceIndex);
                else if (!o.IsVoid)
                    EmitWindow(mesh, p, o);
            }
        }

        private static void CollectStackedSeamIntervals(
            List<Plan> plans,
            Plan p,
            out List<ValueTuple<double, double>> topSeams,
            out List<ValueTuple<double, double>> baseSeams)
        {
            // Finds pieces of other walls lying along p's line and stacked directly on it. An
            // overlap must reach .05 and a quarter of the shorter length, never under .1: lengths
            // 4 and 6 need 1.0. topC holds p's base and topT its top at mid-length; p's top
            // meeting q's base gives a top seam, p's base meeting q's top a base seam, each within
            // .05.
            topSeams = new List<ValueTuple<double, double>>();
            baseSeams = new List<ValueTuple<double, double>>();
            if (plans == null || p == null || p.Length < Eps) return;
            double mid = .5 * p.Length;
            double topC = p.BaseAt(mid), topT = p.TopAt(mid);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan q = plans[i];
                if (q == null || ReferenceEquals(q, p) || q.Wall == p.Wall) continue;
                double tol = Math.Max(.05, Math.Max(p.Half, q.Half) + .02);
                double s0, s1;
                if (!TryGetCollinearOverlapOnP(p, q, tol, out s0, out s1)) continue;
                double ov = s1 - s0;
                if (ov < .05) continue;
                double minLen = Math.Min(p.Length, q.Length) * .25;
                if (minLen < .1) minLen = .1;
                if (ov < minLen) continue;
                double overlapMid = .5 * (s0 + s1);
                double gx = p.X1 + p.Ux * overlapMid, gy = p.Y1 + p.Uy * overlapMid;
                double hs = (gx - q.X1) * q.Ux + (gy - q.Y1) * q.Uy;
                if (hs < 0) hs = 0;
                if (hs > q.Length) hs = q.Length;
                double zH = q.TopAt(hs), bH = q.BaseAt(hs);
                if (Math.Abs(topT - bH) <= .05) topSeams.Add(new ValueTuple<double, double>(s0, s1));
                if (Math.Abs(topC - zH) <= .05) baseSeams.Add(new ValueTuple<double, double>(s0, s1));
            }
            MergeStationIntervals(topSeams);
            MergeStationIntervals(baseSeams);
        }

        /// <summary>
        /// Overlap of b's plan line on a's base line when the two are nearly parallel and close.
        /// </summary>
        private static bool TryGetCollinearOverlapOnP(
            Plan a,
            Plan b,
            double tol,
            out double s0,
            out double s1)
        {
            s0 = s1 = 0;
            if (a == null || b == null || a.Length < Eps || b.Length < Eps) return false;
            // Directions must be within about 4.6 degrees (|cross| up to .08) and b's start within
            // max(tol, .02) of a's line; b's ends are projected onto a and clamped to a's span,
            // and the overlap must reach .05.
            double cross = a.Ux * b.Uy - a.Uy * b.Ux;
            if (Math.Abs(cross) > .08) return false;
            double perp = (b.X1 - a.X1) * a.Nx + (b.Y1 - a.Y1) * a.Ny;
            if (Math.Abs(perp) > Math.Max(tol, .02)) return false;
            double t1 = (b.X1 - a.X1) * a.Ux + (b.Y1 - a.Y1) * a.Uy;
            double t2 = (b.X2 - a.X1) * a.Ux + (b.Y2 - a.Y1) * a.Uy;
            if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
            s0 = Math.Max(0.0, t1);
            s1 = Math.Min(a.Length, t2);
            return s1 - s0 >= .05;
        }

        private static bool StationInStackedSeam(
            List<Plan> plans,
            Plan p,
            List<ValueTuple<double, double>> intervals,
            double s,
            bool atTop,
            bool thicknessAtEnd)
        {
            // Tells whether s lies in one of the intervals. With thicknessAtEnd set and s at a
            // wall end, the end counts as in the seam only when the interval reaches that end and
            // no stacked partner runs past it.
            if (p == null || intervals == null || intervals.Count == 0) return false;
            bool atEnd = s <= Eps || s >= p.Length - Eps;
            for (int i = 0; i < intervals.Count; i++)
            {
                double lo = intervals[i].Item1, hi = intervals[i].Item2;
                if (hi < lo) { double t = lo; lo = hi; hi = t; }
                if (s < lo - Eps || s > hi + Eps) continue;
                if (!thicknessAtEnd || !atEnd) return true;
                bool startSide = s <= Eps;
                // A stacked partner running past this end keeps the end thickness line.
                if (StackedPartnerExtendsPastEnd(plans, p, startSide, atTop))
                    return false;
                if (startSide && lo <= Eps) return true;
                if (!startSide && hi >= p.Length - Eps) return true;
            }
            return false;
        }

        private static bool StackedPartnerExtendsPastEnd(
            List<Plan> plans,
            Plan p,
            bool atStart,
            bool topSeam)
        {
            // A partner has the same thickness, direction within the .08 tolerance and its start
            // within .05 of p's line, and sits on p (top seam) or under it (base seam) within .05
            // at their overlap middle; it extends past an end when its projected span goes more
            // than .05 beyond it.
            if (plans == null || p == null) return false;
            double mid = .5 * p.Length;
            double topC = p.BaseAt(mid), topT = p.TopAt(mid);
            for (int i = 0; i < plans.Count; i++)
            {
                Plan q = plans[i];
                if (q == null || ReferenceEquals(q, p) || q.Wall == p.Wall) continue;
                if (!PlansSameThickness(p, q)) continue;
                double cross = p.Ux * q.Uy - p.Uy * q.Ux;
                if (Math.Abs(cross) > .08) continue;
                double perp = (q.X1 - p.X1) * p.Nx + (q.Y1 - p.Y1) * p.Ny;
                if (Math.Abs(perp) > Math.Max(.05, .02)) continue;
                double t1 = (q.X1 - p.X1) * p.Ux + (q.Y1 - p.Y1) * p.Uy;
                double t2 = (q.X2 - p.X1) * p.Ux + (q.Y2 - p.Y1) * p.Uy;
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
                double s0 = Math.Max(0.0, t1), s1 = Math.Min(p.Length, t2);
                double mS = .5 * (s0 + s1);
                double qs = (p.X1 + p.Ux * mS - q.X1) * q.Ux + (p.Y1 + p.Uy * mS - q.Y1) * q.Uy;
                if (qs < 0) qs = 0;
                if (qs > q.Length) qs = q.Length;
                double qB = q.BaseAt(qs), qT = q.TopAt(qs);
                if (topSeam)
                {
                    if (Math.Abs(topT - qB) > .05) continue;
                }
                else
                {
                    if (Math.Abs(topC - qT) > .05) continue;
                }
                if (atStart && t1 < -.05) return true;
                if (!atStart && t2 > p.Length + .05) return true;
            }
            return false;
        }

        private static bool PlansCollinearOverlap(Plan a, Plan b, double tol)
        {
            double s0, s1;
            return TryGetCollinearOverlapOnP(a, b, tol, out s0, out s1);
        }

        /// <summary>
        /// For every wall with stacked storey seams, hide the seam outline along the shared
        /// interval and keep the outline elsewhere.
        /// </summary>
        private static void SuppressAllStackedStoreySeams(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> onlyWalls = null)
        {
            // For each wall with stacked seams, gathers break stations much as CollectWallAuthored
            // does, adds the seam ends and hands them to SuppressHorizontalFaceOutline, so the
            // seam edits hit the vertices of the emitted top and base lines.
            if (mesh == null || plans == null) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || p.Length < Eps) continue;
                if (onlyWalls != null && !onlyWalls.Contains(p.Wall)) continue;
                List<ValueTuple<double, double>> topSeams, baseSeams;
                CollectStackedSeamIntervals(plans, p, out topSeams, out baseSeams);
                if ((topSeams == null || topSeams.Count == 0)
                    && (baseSeams == null || baseSeams.Count == 0))
                    continue;

                List<double> breaks = new List<double> { 0, p.Length };
                for (int k = 3; k <= p.Count; k++)
                {
                    double s = (p.Px[k] - p.X1) * p.Ux + (p.Py[k] - p.Y1) * p.Uy;
                    if (s > Eps && s < p.Length - Eps) breaks.Add(s);
                }
                if (p.FaceOutlineGaps != null)
                {
                    foreach (ValueTuple<bool, double, double> g in p.FaceOutlineGaps)
                    {
                        if (g.Item2 > Eps && g.Item2 < p.Length - Eps) breaks.Add(g.Item2);
                        if (g.Item3 > Eps && g.Item3 < p.Length - Eps) breaks.Add(g.Item3);
                    }
                }
                if (p.FaceTJoinStations != null)
                {
                    foreach (ValueTuple<bool, double> tj in p.FaceTJoinStations)
                    {
                        if (tj.Item2 > Eps && tj.Item2 < p.Length - Eps) breaks.Add(tj.Item2);
                    }
                }
                foreach (ValueTuple<double, double> iv in topSeams) { breaks.Add(iv.Item1); breaks.Add(iv.Item2); }
                foreach (ValueTuple<double, double> iv in baseSeams) { breaks.Add(iv.Item1); breaks.Add(iv.Item2); }
                List<ArchOpeningSupport.OpeningRect> opens = ArchOpeningSupport.CollectOpenings(p.Wall);
                foreach (ArchOpeningSupport.OpeningRect o in opens)
                {
                    if (!OpeningReachesProfile(p, o)) continue;
                    if (o.S0 > Eps && o.S0 < p.Length - Eps) breaks.Add(o.S0);
                    if (o.S1 > Eps && o.S1 < p.Length - Eps) breaks.Add(o.S1);
                }
                breaks.Sort();
                RemoveNearDuplicates(breaks);

                if (topSeams.Count > 0)
                    SuppressHorizontalFaceOutline(mesh, plans, p, breaks, true, topSeams);
                if (baseSeams.Count > 0)
                    SuppressHorizontalFaceOutline(mesh, plans, p, breaks, false, baseSeams);
            }
        }

        /// <summary>
        /// Suppress the horizontal top/base outline inside stacked seam intervals and mark it
        /// elsewhere; thickness lines are marked at seam steps and wall ends.
        /// </summary>
        private static void SuppressHorizontalFaceOutline(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            Plan p,
            List<double> breaks,
            bool atTop,
            List<ValueTuple<double, double>> seamIntervals)
        {
            // Stations are the breaks, the seam ends and coarse samples every max(.05, min(.2,
            // length/40)): a 4.0 wall samples every .1, a 20.0 wall every .2. At each station the
            // thickness line is marked at a seam step, suppressed inside a seam and marked at a
            // ledge; then the face lines between stations are suppressed when their middle lies in
            // a seam and marked otherwise, on both faces.
            if (mesh == null || p == null || p.Length < Eps) return;
            if (seamIntervals == null || seamIntervals.Count == 0) return;
            List<double> all = new List<double>();
            if (breaks != null && breaks.Count >= 2) all.AddRange(breaks);
            else { all.Add(0); all.Add(p.Length); }
            foreach (ValueTuple<double, double> iv in seamIntervals) { all.Add(iv.Item1); all.Add(iv.Item2); }
            double coarse = Math.Max(.05, Math.Min(.2, p.Length / 40.0));
            for (double s = 0; s <= p.Length + Eps; s += coarse) all.Add(Math.Min(p.Length, s));
            all.Add(p.Length);
            all.Sort();
            RemoveNearDuplicates(all);
            if (all.Count < 2) return;

            for (int i = 0; i < all.Count; i++)
            {
                double s = all[i];
                double z = atTop ? p.TopAt(s) : p.BaseAt(s);
                int v0 = V(mesh, p, s, z, true), v1 = V(mesh, p, s, z, false);
                if (IsStackedStepThicknessStation(s, p.Length, seamIntervals))
                    mesh.MarkFeatureEdge(v0, v1);
                else if (StationInStackedSeam(plans, p, seamIntervals, s, atTop, true))
                    mesh.SuppressFeatureEdge(v0, v1);
                else if (IsLedgeThicknessStation(s, p.Length, seamIntervals))
                    mesh.MarkFeatureEdge(v0, v1);
            }
            for (int pass = 0; pass < 2; pass++)
            {
                bool left = pass == 0;
                for (int i = 0; i < all.Count - 1; i++)
                {
                    double s0 = all[i], s1 = all[i + 1];
                    if (s1 - s0 < Eps) continue;
                    double mid = .5 * (s0 + s1);
                    double z0 = atTop ? p.TopAt(s0) : p.BaseAt(s0);
                    double z1 = atTop ? p.TopAt(s1) : p.BaseAt(s1);
                    int v0 = V(mesh, p, s0, z0, left), v1 = V(mesh, p, s1, z1, left);
                    if (StationInStackedSeam(plans, p, seamIntervals, mid, atTop, false))
                        mesh.SuppressFeatureEdge(v0, v1);
                    else
                        mesh.MarkFeatureEdge(v0, v1);
                }
            }
        }

        private static bool IsStackedStepThicknessStation(
            double s,
            double length,
            List<ValueTuple<double, double>> seamIntervals)
        {
            // Only interior stations within .02 of a seam end are steps; wall ends never are.
            if (seamIntervals == null || seamIntervals.Count == 0) return false;
            if (s <= Eps || s >= length - Eps) return false;
            for (int i = 0; i < seamIntervals.Count; i++)
            {
                double lo = seamIntervals[i].Item1, hi = seamIntervals[i].Item2;
                if (Math.Abs(s - lo) <= .02 || Math.Abs(s - hi) <= .02) return true;
            }
            return false;
        }

        /// <summary>
        /// Re-mark the thickness lines at stacked seam ends for rebuilt walls and walls stacked on them.
        /// </summary>
        private static void RemarqueStackedStepThicknessShorts(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            HashSet<int> rebuildWalls)
        {
            // For each plan with seams that is rebuilt or in stacked contact with a rebuilt plan,
            // the thickness lines at every seam end are marked again after the suppress passes.
            if (mesh == null || plans == null || rebuildWalls == null || rebuildWalls.Count == 0) return;
            for (int i = 0; i < plans.Count; i++)
            {
                Plan p = plans[i];
                if (p == null || p.Length < Eps) continue;
                List<ValueTuple<double, double>> topSeams, baseSeams;
                CollectStackedSeamIntervals(plans, p, out topSeams, out baseSeams);
                if ((topSeams == null || topSeams.Count == 0)
                    && (baseSeams == null || baseSeams.Count == 0))
                    continue;
                bool touched = rebuildWalls.Contains(p.Wall);
                if (!touched)
                {
                    for (int j = 0; j < plans.Count && !touched; j++)
                    {
                        Plan q = plans[j];
                        if (q == null || !rebuildWalls.Contains(q.Wall)) continue;
                        if (PlansHaveStackedContact(p, q)) touched = true;
                    }
                }
                if (!touched) continue;
                MarkStackedSeamStepShorts(mesh, p, topSeams, true);
                MarkStackedSeamStepShorts(mesh, p, baseSeams, false);
            }
        }

        private static bool PlansHaveStackedContact(Plan a, Plan b)
        {
            // Stacked contact means a collinear overlap of at least .05 within max(.05, larger
            // half + .02), with a's top on b's base or a's base on b's top within .05 at the
            // overlap middle.
            if (a == null || b == null) return false;
            double tol = Math.Max(.05, Math.Max(a.Half, b.Half) + .02);
            double s0, s1;
            if (!TryGetCollinearOverlapOnP(a, b, tol, out s0, out s1)) return false;
            if (s1 - s0 < .05) return false;
            double mid = .5 * (s0 + s1);
            double gx = a.X1 + a.Ux * mid, gy = a.Y1 + a.Uy * mid;
            double hs = (gx - b.X1) * b.Ux + (gy - b.Y1) * b.Uy;
            if (hs < 0) hs = 0;
            if (hs > b.Length) hs = b.Length;
            double zTop = a.TopAt(mid), zBase = a.BaseAt(mid);
            double hiZ = b.TopAt(hs), loZ = b.BaseAt(hs);
            return Math.Abs(zTop - loZ) <= .05 || Math.Abs(zBase - hiZ) <= .05;
        }

        private static void MarkStackedSeamStepShorts(
            EnhancedArchMesh mesh,
            Plan p,
            List<ValueTuple<double, double>> seams,
            bool atTop)
        {
            if (mesh == null || p == null || seams == null || seams.Count == 0) return;
            for (int i = 0; i < seams.Count; i++)
            {
                double a = seams[i].Item1, b = seams[i].Item2;
                MarkOneStackedThicknessStation(mesh, p, a, atTop);
                MarkOneStackedThicknessStation(mesh, p, b, atTop);
            }
        }

        private static void MarkOneStackedThicknessStation(
            EnhancedArchMesh mesh,
            Plan p,
            double s,
            bool atTop)
        {
            // Stations up to Eps outside the wall are clamped, and the thickness line is marked at
            // the top or base height there.
            if (s < -.0001 || s > p.Length + Eps) return;
            s = Math.Max(0.0, Math.Min(p.Length, s));
            double z = atTop ? p.TopAt(s) : p.BaseAt(s);
            mesh.MarkFeatureEdge(V(mesh, p, s, z, true), V(mesh, p, s, z, false));
        }

        private static bool IsLedgeThicknessStation(
            double s,
            double length,
            List<ValueTuple<double, double>> seamIntervals)
        {
            // Wall ends always count, and interior stations within .02 of a seam end count as
            // well.
            if (s <= Eps || s >= length - Eps) return true;
            for (int k = 0; k < seamIntervals.Count; k++)
            {
                double lo = seamIntervals[k].Item1, hi = seamIntervals[k].Item2;
                if (Math.Abs(s - lo) <= .02 || Math.Abs(s - hi) <= .02) return true;
            }
            return false;
        }

        private static void ApplyHostFaceOutlineGaps(
            EnhancedArchMesh mesh,
            List<Plan> plans,
            Plan p,
            List<double> breaks)
        {
            // For each face with outline gaps, rewrites the top outline: stations are the breaks,
            // gap ends and top seam ends; any direct edge from the first station to the last is
            // suppressed, then each segment is suppressed when its middle lies strictly inside a
            // gap or in a top seam and marked otherwise.
            if (mesh == null || p == null || p.FaceOutlineGaps == null
                || p.FaceOutlineGaps.Count == 0) return;
            List<ValueTuple<double, double>> topSeams, baseSeams;
            CollectStackedSeamIntervals(plans, p, out topSeams, out baseSeams);
            for (int pass = 0; pass < 2; pass++)
            {
                bool left = pass == 0;
                List<ValueTuple<double, double>> mine = new List<ValueTuple<double, double>>();
                foreach (ValueTuple<bool, double, double> g in p.FaceOutlineGaps)
                {
                    if (g.Item1 != left) continue;
                    double a = g.Item2, b = g.Item3;
                    if (b < a) { double t = a; a = b; b = t; }
                    if (b - a < Eps) continue;
                    mine.Add(new ValueTuple<double, double>(a, b));
                }
                if (mine.Count == 0) continue;
                MergeStationIntervals(mine);
                // Split the top outline at the gap edges and the stacked seam stations.
                List<double> all = new List<double>();
                if (breaks != null) all.AddRange(breaks);
                else { all.Add(0); all.Add(p.Length); }
                foreach (ValueTuple<double, double> iv in mine)
                {
                    all.Add(iv.Item1);
                    all.Add(iv.Item2);
                }
                if (topSeams != null) foreach (ValueTuple<double, double> iv in topSeams) { all.Add(iv.Item1); all.Add(iv.Item2); }
                all.Sort();
                RemoveNearDuplicates(all);
                if (all.Count < 2) continue;
                mesh.SuppressFeatureEdge(V(mesh, p, all[0], p.TopAt(all[0]), left),
                    V(mesh, p, all[all.Count - 1], p.TopAt(all[all.Count - 1]), left));
                for (int i = 0; i < all.Count - 1; i++)
                {
                    double a = all[i], b = all[i + 1];
                    if (b - a < Eps) continue;
                    int v0 = V(mesh, p, a, p.TopAt(a), left), v1 = V(mesh, p, b, p.TopAt(b), left);
                    double mid = .5 * (a + b);
                    bool inGap = false;
                    for (int k = 0; k < mine.Count; k++)
                        if (mid > mine[k].Item1 + Eps && mid < mine[k].Item2 - Eps) { inGap = true; break; }
                    bool inSeam = StationInStackedSeam(plans, p, topSeams, mid, true, false);
                    if (inGap || inSeam) mesh.SuppressFeatureEdge(v0, v1);
                    else mesh.MarkFeatureEdge(v0, v1);
                }
            }
        }

        private static void MergeStationIntervals(List<ValueTuple<double, double>> intervals)
        {
            // Sorts by start and merges in place intervals that overlap or touch within Eps, then
            // trims the tail. Example: (0,1), (.9,2), (3,4) become (0,2), (3,4).
            if (intervals == null || intervals.Count < 2) return;
            intervals.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            int write = 0;
            for (int i = 1; i < intervals.Count; i++)
            {
                if (intervals[i].Item1 <= intervals[write].Item2 + Eps)
                {
                    intervals[write] = new ValueTuple<double, double>(
                        intervals[write].Item1, Math.Max(intervals[write].Item2, intervals[i].Item2));
                    continue;
                }
                write++;
                intervals[write] = intervals[i];
            }
            if (write + 1 < intervals.Count) intervals.RemoveRange(write + 1, intervals.Count - write - 1);
        }

        private static void AddOpeningRoofCrossings(
            Plan p,
            List<double> breaks,
            List<ArchOpeningSupport.OpeningRect> openings)
        {
            if (breaks.Count < 2 || openings.Count == 0) return;
            List<double> crossings = new List<double>();
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double s0 = breaks[i], s1 = breaks[i + 1];
                double top0 = p.TopAt(s0), top1 = p.TopAt(s1);
                if (Math.Abs(top1 - top0) < Eps) continue;
                foreach (ArchOpeningSupport.OpeningRect o in openings)
                {
                    AddHeightCrossing(s0, s1, top0, top1, o.Z0, crossings);
                    AddHeightCrossing(s0, s1, top0, top1, o.Z1, crossings);
                }
            }
            breaks.AddRange(crossings);
            breaks.Sort();
            RemoveNearDuplicates(breaks);
        }

        private static void AddHeightCrossing(double s0, double s1, double top0, double top1, double z, List<double> crossings)
        {
            double d0 = top0 - z, d1 = top1 - z;
            if (d0 * d1 >= -1e-8) return;
            double u = (z - top0) / (top1 - top0);
            if (u <= Eps || u >= .9999) return;
            crossings.Add(s0 + u * (s1 - s0));
        }

        private static void EmitWallStrip(EnhancedArchMesh mesh, Plan p, double s0, double s1, List<ArchOpeningSupport.OpeningRect> openings)
        {
            double l0 = p.BaseAt(s0), l1 = p.BaseAt(s1), h0 = p.TopAt(s0), h1 = p.TopAt(s1);
            List<double> zs = new List<double> { Math.Min(l0, l1), Math.Max(h0, h1) };
            foreach (ArchOpeningSupport.OpeningRect o in openings) { zs.Add(o.Z0); zs.Add(o.Z1); }
            zs.Sort(); RemoveNearDuplicates(zs);
            for (int i = 0; i + 1 < zs.Count; i++)
            {
                double b0 = zs[i], b1 = zs[i + 1], mid = (b0 + b1) * .5;
                bool opening = false;
                foreach (ArchOpeningSupport.OpeningRect o in openings)
                    if (s0 >= o.S0 - Eps && s1 <= o.S1 + Eps && mid > o.Z0 + Eps && mid < o.Z1 - Eps) { opening = true; break; }
                if (opening) continue;
                double lo0 = Math.Max(b0, l0), lo1 = Math.Max(b0, l1);
                double hi0 = Math.Min(b1, h0), hi1 = Math.Min(b1, h1);
                if (hi0 < lo0) hi0 = lo0;
                if (hi1 < lo1) hi1 = lo1;
                if (hi0 - lo0 < Eps && hi1 - lo1 < Eps) continue;
                EmitFacePair(mesh, p, s0, s1, lo0, lo1, hi0, hi1, EnhancedArchMaterial.Wall);
            }
        }

        private static bool OpeningReachesProfile(Plan p, ArchOpeningSupport.OpeningRect o)
        {
            // An opening splits the outline when it is open at top or bottom, when its head is
            // within .005 of the lower top at its edges, or when its sill is within .005 of the
            // higher base.
            if (p == null) return false;
            if (o.OpenTop || o.OpenBottom) return true;
            double minTop = Math.Min(p.TopAt(o.S0), p.TopAt(o.S1));
            double maxBase = Math.Max(p.BaseAt(o.S0), p.BaseAt(o.S1));
            if (o.Z1 >= minTop - .005) return true;
            if (o.Z0 <= maxBase + .005) return true;
            return false;
        }

        private static List<GeometryPoint2> OpeningCutContour(Plan p, ArchOpeningSupport.OpeningRect o)
        {
            // Windows use their shape and every other opening shape 0; when sampling yields fewer
            // than three points the plain rectangle is used, and open edges are notched
            // afterwards.
            int shape = o.IsWindow ? o.WindowShape : 0;
            List<ArchWindowTypeSketch.CutLoopPoint> pts = new List<ArchWindowTypeSketch.CutLoopPoint>(36);
            ArchWindowTypeSketch.SampleCutLoopForSlice(shape, o.S0, o.S1, o.Z0, o.Z1, o.FullZ0, o.FullZ1, o.ArchRise, o.ArchRadius, pts);
            List<GeometryPoint2> outer = new List<GeometryPoint2>(pts.Count);
            for (int i = 0; i < pts.Count; i++) outer.Add(new GeometryPoint2(pts[i].S, pts[i].Z));
            if (outer.Count < 3)
            {
                outer.Clear();
                outer.Add(new GeometryPoint2(o.S0, o.Z0));
                outer.Add(new GeometryPoint2(o.S1, o.Z0));
                outer.Add(new GeometryPoint2(o.S1, o.Z1));
                outer.Add(new GeometryPoint2(o.S0, o.Z1));
            }
            return NotchCutLoopToWallSeam(p, o, outer);
        }

        /// <summary>
        /// For openings open at the top or bottom, move the cut loop's top/bottom points just past
        /// the wall profile so the hole meets the wall edge.
        /// </summary>
        private static List<GeometryPoint2> NotchCutLoopToWallSeam(Plan p, ArchOpeningSupport.OpeningRect o,
            List<GeometryPoint2> loop)
        {
            if (p == null || loop == null || loop.Count < 3) return loop;
            if (!o.OpenTop && !o.OpenBottom) return loop;
            // Points within .002 of the head move to the profile top plus Eps at their station and
            // points at the sill to the base minus Eps, so the cut passes just beyond the wall
            // edge.
            List<GeometryPoint2> notched = new List<GeometryPoint2>(loop.Count);
            for (int i = 0; i < loop.Count; i++)
            {
                GeometryPoint2 q = loop[i];
                if (o.OpenTop && Math.Abs(q.Y - o.Z1) <= .002)
                    q = new GeometryPoint2(q.X, p.TopAt(q.X) + Eps);
                else if (o.OpenBottom && Math.Abs(q.Y - o.Z0) <= .002)
                    q = new GeometryPoint2(q.X, p.BaseAt(q.X) - Eps);
                notched.Add(q);
            }
            return notched;
        }

        private static void EmitFacePair(EnhancedArchMesh mesh, Plan p, double s0, double s1, double l0, double l1, double h0, double h1, EnhancedArchMaterial material)
        {
            int a = V(mesh, p, s0, l0, true), b = V(mesh, p, s1, l1, true), c = V(mesh, p, s1, h1, true), d = V(mesh, p, s0, h0, true);
            mesh.Triangle(material, a, b, c, 0); mesh.Triangle(material, a, c, d, 0);
            int e = V(mesh, p, s0, l0, false), f = V(mesh, p, s0, h0, false), g = V(mesh, p, s1, h1, false), h = V(mesh, p, s1, l1, false);
            mesh.Triangle(material, e, f, g, 0); mesh.Triangle(material, e, g, h, 0);
        }

        private static void EmitOpeningReveal(EnhancedArchMesh mesh, Plan p, ArchOpeningSupport.OpeningRect o)
        {
            EmitThicknessQuad(mesh, p, o.S0, o.S0, o.Z0, o.Z1, EnhancedArchMaterial.Wall);
            EmitThicknessQuad(mesh, p, o.S1, o.S1, o.Z0, o.Z1, EnhancedArchMaterial.Wall);
            if (!o.OpenBottom) EmitThicknessQuad(mesh, p, o.S0, o.S1, o.Z0, o.Z0, EnhancedArchMaterial.Wall);
            if (!o.OpenTop) EmitThicknessQuad(mesh, p, o.S0, o.S1, o.Z1, o.Z1, EnhancedArchMaterial.Wall);
        }

        private static void EmitThicknessQuad(EnhancedArchMesh mesh, Plan p, double s0, double s1, double z0, double z1, EnhancedArchMaterial material)
        {
            int a = V(mesh, p, s0, z0, true), b = V(mesh, p, s1, z1, true), c = V(mesh, p, s1, z1, false), d = V(mesh, p, s0, z0, false);
            if (Math.Abs(s1 - s0) < Eps && Math.Abs(z1 - z0) > Eps)
            {
                a = V(mesh, p, s0, z0, true); b = V(mesh, p, s0, z1, true); c = V(mesh, p, s0, z1, false); d = V(mesh, p, s0, z0, false);
            }
            mesh.Triangle(material, a, b, c, 0); mesh.Triangle(material, a, c, d, 0);
        }

        private static void EmitEndCap(EnhancedArchMesh mesh, Plan p, double s)
        {
            double bottom = p.BaseAt(s), top = p.TopAt(s);
            int lb = V(mesh, p, s, bottom, true), lt = V(mesh, p, s, top, true), rt = V(mesh, p, s, top, false), rb = V(mesh, p, s, bottom, false);
            mesh.Triangle(EnhancedArchMaterial.Wall, lb, lt, rt, 0);
            mesh.Triangle(EnhancedArchMaterial.Wall, lb, rt, rb, 0);
        }

        private static void EmitWindow(EnhancedArchMesh mesh, Plan p, ArchOpeningSupport.OpeningRect o)
        {
            // Shaped windows go to EmitShapedWindow. Otherwise jambs cover the full height, sill
            // and head rails sit between the jambs, all with half depth .75 of the wall half
            // thickness, and the glass lies .004 either side of the axis.
            if (o.WindowShape == 1 || o.WindowShape == 2)
            {
                EmitShapedWindow(mesh, p, o);
                return;
            }
            // Glass pane, two jamb frames, sill and head rails, then glazing bars.
            EmitBox(mesh, p, o.S0, o.S1, o.Z0, o.Z1, 0.004, EnhancedArchMaterial.Glass, o.InstanceIndex);
            double f = Math.Max(.025, Math.Min(o.FrameThickness, (o.S1 - o.S0) * .20));
            EmitBox(mesh, p, o.S0, o.S0 + f, o.Z0, o.Z1, p.Half * .75, EnhancedArchMaterial.Frame, o.InstanceIndex);
            EmitBox(mesh, p, o.S1 - f, o.S1, o.Z0, o.Z1, p.Half * .75, EnhancedArchMaterial.Frame, o.InstanceIndex);
            if (!o.OpenBottom)
                EmitBox(mesh, p, o.S0 + f, o.S1 - f, o.Z0, o.Z0 + f, p.Half * .75, EnhancedArchMaterial.Frame, o.InstanceIndex);
            if (!o.OpenTop)
                EmitBox(mesh, p, o.S0 + f, o.S1 - f, o.Z1 - f, o.Z1, p.Half * .75, EnhancedArchMaterial.Frame, o.InstanceIndex);
            EmitWindowMuntins(mesh, p, o, f);
        }

        /// <summary>
        /// Shaped (oval/arched) window: inset glass slab, frame band between two inset loops,
        /// and glazing bars.
        /// </summary>
        private static void EmitShapedWindow(EnhancedArchMesh mesh, Plan p, ArchOpeningSupport.OpeningRect o)
        {
            // The loop is sampled over the full height so the shape is whole, then clipped to the
            // visible band. f is 12 percent of the span capped by FrameThickness (or .04 when that
            // is 0), at least .018. Glass is inset by max(.012, .45 f); the frame band lies
            // between insets .008 and .008 + f at half depth .55 of the wall half thickness, and
            // is emitted only when both clipped loops keep the same point count.
            List<ArchWindowTypeSketch.CutLoopPoint> cut = new List<ArchWindowTypeSketch.CutLoopPoint>(36);
            ArchWindowTypeSketch.SampleCutLoop(o.WindowShape, o.S0, o.S1, o.FullZ0, o.FullZ1,
                o.ArchRise, o.ArchRadius, cut);
            if (cut.Count < 3) return;
            double span = o.S1 - o.S0;
            double f = Math.Max(.018, Math.Min(o.FrameThickness > 0 ? o.FrameThickness : .04, span * .12));
            List<ArchWindowTypeSketch.CutLoopPoint> center = InsetCutLoop(cut, Math.Max(.012, f * .45));
            List<ArchWindowTypeSketch.CutLoopPoint> c = ClipLoop(center, o);
            if (c.Count >= 3)
                EmitLoopSlab(mesh, p, c, 0.004, EnhancedArchMaterial.Glass, o.InstanceIndex, o);
            List<ArchWindowTypeSketch.CutLoopPoint> fOuter = InsetCutLoop(cut, .008);
            List<ArchWindowTypeSketch.CutLoopPoint> fInner = InsetCutLoop(cut, .008 + f);
            List<ArchWindowTypeSketch.CutLoopPoint> fo = ClipLoop(fOuter, o);
            List<ArchWindowTypeSketch.CutLoopPoint> fi = ClipLoop(fInner, o);
            if (fo.Count >= 3 && fi.Count == fo.Count)
                EmitLoopBand(mesh, p, fo, fi, p.Half * .55, EnhancedArchMaterial.Frame, o.InstanceIndex, o);
            EmitWindowMuntins(mesh, p, o, f);
        }

        /// <summary>
        /// Clip a loop to the opening's visible height band; returns an empty list for fewer than 3 points.
        /// </summary>
        private static List<ArchWindowTypeSketch.CutLoopPoint> ClipLoop(
            List<ArchWindowTypeSketch.CutLoopPoint> src,
            ArchOpeningSupport.OpeningRect o)
        {
            List<ArchWindowTypeSketch.CutLoopPoint> clip =
                new List<ArchWindowTypeSketch.CutLoopPoint>(
                    src == null ? 0 : src.Count + 4);
            if (src == null || src.Count < 3)
            {
                return clip;
            }
            // A copy is returned without clipping when the full and visible height ranges agree
            // within 1e-7.
            if (Math.Abs(o.FullZ0 - o.Z0) < 1e-7 && Math.Abs(o.FullZ1 - o.Z1) < 1e-7)
            {
                for (int i = 0; i < src.Count; i++) clip.Add(src[i]);
                return clip;
            }
            ArchWindowTypeSketch.ClipLoopToBand(src, o.S0, o.S1, o.Z0, o.Z1, clip);
            return clip;
        }

        private static List<ArchWindowTypeSketch.CutLoopPoint> InsetCutLoop(
            List<ArchWindowTypeSketch.CutLoopPoint> src,
            double dist)
        {
            List<ArchWindowTypeSketch.CutLoopPoint> loop = new List<ArchWindowTypeSketch.CutLoopPoint>(src.Count);
            if (src == null || src.Count < 3 || dist <= .000001) return loop;
            // Moves each point toward the centroid by dist along its radius: a point .5 from the
            // centroid with dist .1 is scaled by .8. It stops at the first point no farther than
            // dist from the centroid and returns the points built so far.
            double cs = 0, cz = 0;
            for (int i = 0; i < src.Count; i++) { cs += src[i].S; cz += src[i].Z; }
            cs /= src.Count; cz /= src.Count;
            for (int i = 0; i < src.Count; i++)
            {
                double ds = src[i].S - cs, dz = src[i].Z - cz;
                double len = Math.Sqrt(ds * ds + dz * dz);
                if (len < dist + .000001) return loop;
                double k = (len - dist) / len;
                loop.Add(new ArchWindowTypeSketch.CutLoopPoint(cs + ds * k, cz + dz * k));
            }
            return loop;
        }

        private static void EmitLoopSlab(EnhancedArchMesh mesh, Plan p,
            List<ArchWindowTypeSketch.CutLoopPoint> loop, double halfDepth,
            EnhancedArchMaterial material, int owner,
            ArchOpeningSupport.OpeningRect o = default(ArchOpeningSupport.OpeningRect))
        {
            // Fans each face of the slab from the loop centroid at halfDepth from the axis,
            // winding the two faces in opposite order, and adds rim quads between the faces except
            // along open seam edges.
            int n = loop.Count;
            if (n < 3) return;
            double cs = 0, cz = 0;
            for (int i = 0; i < n; i++) { cs += loop[i].S; cz += loop[i].Z; }
            cs /= n; cz /= n;
            int cl = VertexAtOffset(mesh, p, cs, cz, true, halfDepth - p.Half);
            int cr = VertexAtOffset(mesh, p, cs, cz, false, halfDepth - p.Half);
            int[] oL = new int[n], oR = new int[n];
            for (int i = 0; i < n; i++)
            {
                oL[i] = VertexAtOffset(mesh, p, loop[i].S, loop[i].Z, true, halfDepth - p.Half);
                oR[i] = VertexAtOffset(mesh, p, loop[i].S, loop[i].Z, false, halfDepth - p.Half);
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                mesh.Triangle(material, cl, oL[i], oL[j], owner);
                mesh.Triangle(material, cr, oR[j], oR[i], owner);
                if (o.IsOpenSeamEdge(loop[i].Z, loop[j].Z)) continue;
                Quad(mesh, material, oL[i], oL[j], oR[j], oR[i], owner);
            }
        }

        private static void EmitLoopBand(EnhancedArchMesh mesh, Plan p,
            List<ArchWindowTypeSketch.CutLoopPoint> outer,
            List<ArchWindowTypeSketch.CutLoopPoint> inner, double halfDepth,
            EnhancedArchMaterial material, int owner,
            ArchOpeningSupport.OpeningRect o = default(ArchOpeningSupport.OpeningRect))
        {
            // Needs equal point counts; each segment gets front and back band quads plus quads on
            // its outer and inner rims, except where either loop runs along an open seam edge.
            int n = outer.Count;
            if (n < 3 || inner.Count != n) return;
            double off = halfDepth - p.Half;
            int[] oo = new int[n], oi = new int[n], io = new int[n], ii = new int[n];
            for (int i = 0; i < n; i++)
            {
                oo[i] = VertexAtOffset(mesh, p, outer[i].S, outer[i].Z, true, off);
                oi[i] = VertexAtOffset(mesh, p, inner[i].S, inner[i].Z, true, off);
                io[i] = VertexAtOffset(mesh, p, outer[i].S, outer[i].Z, false, off);
                ii[i] = VertexAtOffset(mesh, p, inner[i].S, inner[i].Z, false, off);
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // No band segment along an open seam edge.
                if (o.IsOpenSeamEdge(outer[i].Z, outer[j].Z) || o.IsOpenSeamEdge(inner[i].Z, inner[j].Z)) continue;
                Quad(mesh, material, oo[i], oo[j], oi[j], oi[i], owner);
                Quad(mesh, material, io[j], io[i], ii[i], ii[j], owner);
                Quad(mesh, material, oo[i], io[i], io[j], oo[j], owner);
                Quad(mesh, material, oi[j], ii[j], ii[i], oi[i], owner);
            }
        }

        /// <summary>Glazing bars (muntins), clipped to the opening's shape and height band.</summary>
        private static void EmitWindowMuntins(
            EnhancedArchMesh mesh,
            Plan p,
            ArchOpeningSupport.OpeningRect o,
            double f)
        {
            // Bars come from MuntinSegs when present, else from MuntinV and MuntinH or equal
            // divisions of the column and row counts spanning the whole opening. U places a bar
            // and A..B bound its extent, all as fractions of the width or of the full glass
            // height.
            StructuralArchMuntinSeg[] segs = o.MuntinSegs;
            if (segs == null || segs.Length == 0)
            {
                double[] vBars = o.MuntinV ?? EqualBarUs(o.MuntinCols);
                double[] hBars = o.MuntinH ?? EqualBarUs(o.MuntinRows);
                if (vBars.Length == 0 && hBars.Length == 0) return;
                segs = FullSpanSegs(vBars, hBars, o);
            }
            if (segs == null || segs.Length == 0) return;

            double fullZ0 = o.FullZ0, fullZ1 = o.FullZ1;
            double width = o.S1 - o.S0;
            double glassH = fullZ1 - fullZ0;
            if (width < 0.02 || glassH < 0.02) return;
            // Bar width is MuntinThickness when above .005, else 55 percent of f kept within
            // .012–.04, then capped at 20 percent of the width (at least .008).
            double bar = o.MuntinThickness > 0.005 ? o.MuntinThickness : Math.Max(.012, Math.Min(f * .55, .04));
            bar = Math.Min(bar, Math.Max(0.008, width * 0.2));
            double halfD = p.Half * .55;
            // Arched shape 2 without divided arch: bars stop at the springing line.
            double splitZ = fullZ1;
            // With ArchRise .4 over a full range of 1.0–2.5, splitZ is 2.1 and splitU about .73.
            if (o.WindowShape == 2 && o.DivideArch == 0 && o.ArchRise > .02)
                splitZ = Math.Max(fullZ0 + .05, fullZ1 - o.ArchRise);
            double splitU = (splitZ - fullZ0) / glassH;

            if (o.WindowShape == 1)
            {
                // Oval window: bars are clipped to the ellipse inside the frame.
                double cx = .5 * (o.S0 + o.S1), cz = .5 * (fullZ0 + fullZ1);
                double hw = .5 * width, hh = .5 * glassH;
                if (hw < .03 || hh < .03) return;
                // Bars stop optimalBar short of the ellipse. For a vertical bar at normalised
                // offset t the half chord is hh·√(1 − t²): with hh .6 and t 0 that is .6 minus
                // optimalBar; a remaining half length under .02 skips the bar.
                double optimalBar = Math.Max(f, bar);
                for (int s = 0; s < segs.Length; ++s)
                {
                    StructuralArchMuntinSeg g = segs[s];
                    if (g == null) continue;
                    if (g.Vertical == 1)
                    {
                        double s1 = o.S0 + width * g.U;
                        double t = (s1 - cx) / hw;
                        double d = 1 - t * t;
                        if (d <= 0) continue;
                        double rise = hh * Math.Sqrt(d) - optimalBar;
                        if (rise < .02) continue;
                        double z0 = Math.Max(fullZ0 + glassH * g.A, cz - rise);
                        double z1 = Math.Min(fullZ0 + glassH * g.B, cz + rise);
                        if (!ClampMuntinZ(ref z0, ref z1, o.Z0, o.Z1)) continue;
                        EmitBox(mesh, p, s1 - bar * .5, s1 + bar * .5, z0, z1, halfD,
                            EnhancedArchMaterial.Frame, o.InstanceIndex);
                    }
                    else
                    {
                        // Horizontal bars more than a bar width outside the visible band, or on an
                        // open seam, are skipped.
                        double z1 = fullZ0 + glassH * g.U;
                        if (z1 < o.Z0 - bar || z1 > o.Z1 + bar) continue;
                        if (o.IsOpenSeamZ(z1, bar)) continue;
                        double t = (z1 - cz) / hh;
                        double d = 1 - t * t;
                        if (d <= 0) continue;
                        double rise = hw * Math.Sqrt(d) - optimalBar;
                        if (rise < .02) continue;
                        double s0 = Math.Max(o.S0 + width * g.A, cx - rise);
                        double s1 = Math.Min(o.S0 + width * g.B, cx + rise);
                        EmitBox(mesh, p, s0, s1, z1 - bar * .5, z1 + bar * .5, halfD,
                            EnhancedArchMaterial.Frame, o.InstanceIndex);
                    }
                }
            }
            else
            {
                for (int s = 0; s < segs.Length; ++s)
                {
                    StructuralArchMuntinSeg g = segs[s];
                    if (g == null) continue;
                    if (g.Vertical == 1)
                    {
                        double x = o.S0 + width * g.U;
                        double zA = fullZ0 + glassH * g.A;
                        double zB = Math.Min(fullZ0 + glassH * g.B, splitZ);
                        // Bars starting near the sill begin above the frame, and bars reaching the
                        // split are shortened by the frame unless the top is open.
                        if (g.A < .03) zA = fullZ0 + f;
                        if (g.B > splitU - .03) zB -= o.OpenTop ? 0 : f;
                        if (!ClampMuntinZ(ref zA, ref zB, o.Z0, o.Z1)) continue;
                        EmitBox(mesh, p, x - bar * .5, x + bar * .5, zA, zB, halfD,
                            EnhancedArchMaterial.Frame, o.InstanceIndex);
                    }
                    else
                    {
                        double z = fullZ0 + glassH * g.U;
                        if (z > splitZ + .01) continue;
                        if (z < o.Z0 - bar || z > o.Z1 + bar) continue;
                        if (o.IsOpenSeamZ(z, bar)) continue;
                        double sA = o.S0 + width * g.A;
                        double sB = o.S0 + width * g.B;
                        // Horizontal bars reaching within .03 of either side run only to the inner
                        // edge of the jamb frame.
                        if (g.A < .03) sA = o.S0 + f;
                        if (g.B > .97) sB = o.S1 - f;
                        EmitBox(mesh, p, sA, sB, z - bar * .5, z + bar * .5, halfD,
                            EnhancedArchMaterial.Frame, o.InstanceIndex);
                    }
                }
            }
        }

        private static bool ClampMuntinZ(ref double zA, ref double zB, double z0, double z1)
        {
            // Orders the pair, clamps it to the visible band and requires at least .02 of length.
            if (zA > zB) { double t = zA; zA = zB; zB = t; }
            if (zA < z0) zA = z0;
            if (zB > z1) zB = z1;
            return zB - zA >= .02;
        }

        private static StructuralArchMuntinSeg[] FullSpanSegs(
            double[] vBars, double[] hBars, ArchOpeningSupport.OpeningRect o)
        {
            // Vertical bars run from 0 to the sash fraction, which stops at the springing line for
            // undivided arches; horizontal bars more than .02 above it are dropped and the array
            // is trimmed. Example: full range 1.0–2.5 with rise .4 gives sash about .733, so a bar
            // at .8 is dropped.
            double sash = 1;
            double gh = o.FullZ1 - o.FullZ0;
            if (gh > 1e-6 && o.WindowShape == 2 && o.DivideArch == 0 && o.ArchRise > .02)
            {
                // Vertical bars end at the springing line of the arch.
                double split = Math.Max(o.FullZ0 + .05, o.FullZ1 - o.ArchRise);
                sash = (split - o.FullZ0) / gh;
            }
            int n = (vBars == null ? 0 : vBars.Length) + (hBars == null ? 0 : hBars.Length);
            StructuralArchMuntinSeg[] all = new StructuralArchMuntinSeg[n];
            int k = 0;
            if (vBars != null)
                for (int i = 0; i < vBars.Length; ++i)
                    all[k++] = new StructuralArchMuntinSeg { Vertical = 1, U = vBars[i], A = 0, B = sash };
            if (hBars != null)
                for (int i = 0; i < hBars.Length; ++i)
                {
                    if (hBars[i] > sash + .02) continue;
                    all[k++] = new StructuralArchMuntinSeg { Vertical = 0, U = hBars[i], A = 0, B = 1 };
                }
            if (k == n) return all;
            StructuralArchMuntinSeg[] trimmed = new StructuralArchMuntinSeg[k];
            Array.Copy(all, trimmed, k);
            return trimmed;
        }

        private static double[] EqualBarUs(int panes)
        {
            // Interior divisions for a pane count: 3 panes give 1/3 and 2/3, one pane or fewer
            // gives none.
            int n = panes < 1 ? 1 : panes;
            if (n <= 1) return new double[0];
            double[] us = new double[n - 1];
            for (int i = 1; i < n; ++i) us[i - 1] = (double)i / n;
            return us;
        }

        private static void EmitBox(EnhancedArchMesh mesh, Plan p, double s0, double s1, double z0, double z1,
            double halfDepth, EnhancedArchMaterial material, int owner)
        {
            // Emits a closed box over s0..s1 and z0..z1 with faces halfDepth either side of the
            // axis, then suppresses its four depth edges so only the face outlines show; spans
            // under Eps emit nothing.
            if (s1 - s0 < Eps || z1 - z0 < Eps) return;
            int[] v = new int[8];
            for (int side = 0; side < 2; side++)
            {
                bool left = side == 0;
                double offset = halfDepth - p.Half;
                v[side * 4] = VertexAtOffset(mesh, p, s0, z0, left, offset);
                v[side * 4 + 1] = VertexAtOffset(mesh, p, s1, z0, left, offset);
                v[side * 4 + 2] = VertexAtOffset(mesh, p, s1, z1, left, offset);
                v[side * 4 + 3] = VertexAtOffset(mesh, p, s0, z1, left, offset);
            }
            Quad(mesh, material, v[0], v[1], v[2], v[3], owner);
            Quad(mesh, material, v[7], v[6], v[5], v[4], owner);
            Quad(mesh, material, v[0], v[4], v[5], v[1], owner);
            Quad(mesh, material, v[3], v[2], v[6], v[7], owner);
            Quad(mesh, material, v[1], v[5], v[6], v[2], owner);
            Quad(mesh, material, v[0], v[3], v[7], v[4], owner);
            for (int i = 0; i < 4; i++) mesh.SuppressFeatureEdge(v[i], v[i + 4]);
        }

        private static int VertexAtOffset(EnhancedArchMesh mesh, Plan p, double s, double z, bool left, double offset)
        {
            // Point at distance Half + offset from the axis on the chosen side; unlike V it
            // ignores mitred corners and the roof underside.
            double x = p.X1 + p.Ux * s + (left ? p.Nx : -p.Nx) * (p.Half + offset);
            double y = p.Y1 + p.Uy * s + (left ? p.Ny : -p.Ny) * (p.Half + offset);
            return mesh.Vertex(x, y, z);
        }

        private static int V(EnhancedArchMesh mesh, Plan p, double s, double z, bool left)
        {
            // At gives the mitred or clipped corners at the ends. On roof-clipped walls a height
            // within .025 of the profile top becomes the lower of intent top and roof underside
            // when the underside lies more than .002 above the base. Example: top 3.0, z 2.99,
            // underside 2.7 and intent top 3.0 give 2.7.
            double x, y;
            p.At(s, left, out x, out y);
            double top = p.TopAt(s);
            if (p.RoofClipEligible && z >= top - .025)
            {
                double roofZ;
                if (Classes.RoofWallClip.TryGetUndersideZForOwners(x, y, p.RoofClipOwners, out roofZ) && roofZ > p.BaseAt(s) + .002)
                    z = Math.Min(p.IntentTopAt(s), roofZ);
            }
            return mesh.Vertex(x, y, z);
        }

        private static void Quad(EnhancedArchMesh mesh, EnhancedArchMaterial material, int a, int b, int c, int d, int owner)
        {
            // Splits the quad along a–c, keeping the given winding for both triangles.
            mesh.Triangle(material, a, b, c, owner);
            mesh.Triangle(material, a, c, d, owner);
        }

        private static void RemoveNearDuplicates(List<double> values)
        {
            // Expects a sorted list; walking backwards removes the later of any neighbours closer
            // than Eps, so 1.0 and 1.00005 keep 1.0.
            for (int i = values.Count - 1; i > 0; i--)
                if (Math.Abs(values[i] - values[i - 1]) < Eps) values.RemoveAt(i);
        }

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// One wall or wall piece: axis ends, unit direction U, left normal N, length and half
        /// thickness; S/E corner fields per face; a 1-based profile of Count points; joined and
        /// clipped flags with clip hosts; roof owners; intent tops at both ends; and the shift that
        /// maps whole-wall opening stations into this piece.
        /// </summary>
        private sealed class Plan
        {
            internal int Wall;
            internal double X1, Y1, X2, Y2, Ux, Uy, Nx, Ny, Length, Half;
            internal double SxL, SyL, SxR, SyR, ExL, EyL, ExR, EyR;
            internal double[] Px, Py, Pz;
            internal int Count;
            internal bool StartJoined, EndJoined, StartClipped, EndClipped;
            internal int StartClipHostWall, EndClipHostWall;
            internal bool RoofClipEligible;
            internal HashSet<int> RoofClipOwners;
            internal double IntentZ1, IntentZ2;
            internal double OpeningStationShift;
            /// <summary>
            /// Stations on this wall's left (true) or right face where a branch wall meets it.
            /// </summary>
            internal List<ValueTuple<bool, double>> FaceTJoinStations;
            /// <summary>
            /// Station intervals on the left (true) or right face where the side-face outline is hidden.
            /// </summary>
            internal List<ValueTuple<bool, double, double>> FaceOutlineGaps;

            internal void At(double s, bool left, out double x, out double y)
            {
                // Within Eps of an end the stored corner point is returned, mitred or clipped if
                // set; elsewhere the square face point at Half from the axis.
                if (s <= Eps) { x = left ? SxL : SxR; y = left ? SyL : SyR; return; }
                if (s >= Length - Eps) { x = left ? ExL : ExR; y = left ? EyL : EyR; return; }
                x = X1 + Ux * s + (left ? Nx : -Nx) * Half;
                y = Y1 + Uy * s + (left ? Ny : -Ny) * Half;
            }

            internal double BaseAt(double s)
            {
                // Linear between the base ends Pz[1] and Pz[2] by s/Length; s is not clamped.
                double u = Length < Eps ? 0 : s / Length;
                return Pz[1] + (Pz[2] - Pz[1]) * u;
            }

            internal double TopAt(double s)
            {
                // Walk the top profile from the last point back and interpolate on the
                // first edge that reaches station s.
                double nearestTop = 0, nearestZ = Pz[Count];
                double prevS = 0, prevZ = Pz[Count];
                for (int i = Count; i >= 3; i--)
                {
                    double si = (Px[i] - X1) * Ux + (Py[i] - Y1) * Uy;
                    if (si < 0) si = 0;
                    if (si > Length) si = Length;
                    if (s <= si + Eps)
                    {
                        double d = si - prevS;
                        if (Math.Abs(d) < Eps) return Pz[i];
                        double u = (s - prevS) / d;
                        return prevZ + (Pz[i] - prevZ) * u;
                    }
                    prevS = si; prevZ = Pz[i];
                    nearestTop = si; nearestZ = Pz[i];
                }
                return nearestTop > 0 ? nearestZ : Pz[3];
            }

            internal double IntentTopAt(double s)
            {
                // Linear between IntentZ1 at the start and IntentZ2 at the end, clamped to the
                // wall.
                double u = Length < Eps ? 0 : s / Length;
                if (u < 0) u = 0;
                if (u > 1) u = 1;
                return IntentZ1 + (IntentZ2 - IntentZ1) * u;
            }
        }

        /// <summary>
        /// One end of a plan at a joint; Start is true for the X1, Y1 end.
        /// </summary>
        private sealed class Endpoint
        {
            internal Plan Plan;
            internal bool Start;
        }

        /// <summary>
        /// Corner of a join core ring with its merged base, top and roof owners.
        /// </summary>
        private sealed class JointPoint
        {
            internal double X, Y, Base, Top;
            internal HashSet<int> RoofClipOwners;
        }

        /// <summary>
        /// Authored elevation outline of one plan in (station, height): the plain outline, one skin
        /// per face with tops at the face top, and the opening cut contours.
        /// </summary>
        private sealed class WallAuthored
        {
            internal Plan Plan;
            internal List<GeometryPoint2> Outer;
            internal List<GeometryPoint2> OuterLeft;
            internal List<GeometryPoint2> OuterRight;
            internal List<IList<GeometryPoint2>> Openings;
        }
    }
}
