using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.Analysis {
    /// <summary>
    /// Subdivide a slab (Area Section, any corner count) into separate SHELL
    /// objects based on its openings. The solid part of the slab outline
    /// (outline minus all opening rings) becomes one new slab shell per
    /// contour; the parent shell is removed afterwards and the pieces are
    /// recorded under a host so the slab can be re-split or merged later.
    /// </summary>
    public static class SlabOpeningSplit {
        private const double StationTol = 1e-6;
        private const double InsideTol  = 1e-4;
        private const double MinEdge    = 0.02;

        public struct UvRect {
            public double U0, V0, U1, V1;
        }

        /// <summary>
        /// Partition the parent (u,v) domain along all opening edges, classify
        /// each sub-cell as hole or solid, and return the solid rectangles
        /// merged along v. Input is canonicalized (U0 ≤ U1, V0 ≤ V1) and
        /// clamped to [0, 1]. Zero-width cells are ignored.
        /// </summary>
        public static List<UvRect> CollectSolidRectangles(IList<SlabOpeningStore.SlabOpening> openings) {
            // The u and v stations always include the domain ends 0 and 1, so the grid covers the
            // whole parent even with no openings. With no openings the result is the single
            // rectangle [0,1]×[0,1].
            var stations = new List<double> { 0.0, 1.0 };
            var stationsV = new List<double> { 0.0, 1.0 };
            if (openings != null) {
                for (var i = 0; i < openings.Count; i++) {
                    var o = openings[i];
                    AddStation(stations,  Math.Min(o.U0, o.U1));
                    AddStation(stations,  Math.Max(o.U0, o.U1));
                    AddStation(stationsV, Math.Min(o.V0, o.V1));
                    AddStation(stationsV, Math.Max(o.V0, o.V1));
                    if (o.HasPolygon) {
                        // Add the polygon vertices as stations so the grid also
                        // follows the polygon outline, not only its bounding box.
                        for (var k = 0; k < o.PolyU.Length; k++) {
                            AddStation(stations,  o.PolyU[k]);
                            AddStation(stationsV, o.PolyV[k]);
                        }
                    }
                }
            }
            // Sorting alone is not enough, because a clamped 0 or 1 from an opening can sit within
            // StationTol of a neighbour. Dedup removes those near-duplicates after sorting.
            stations.Sort(); stationsV.Sort();
            Dedup(stations); Dedup(stationsV);

            var result = new List<UvRect>();
            for (var ui = 0; ui < stations.Count - 1; ui++) {
                var u0 = stations[ui];
                var u1 = stations[ui + 1];
                // Stations closer than StationTol make zero-width columns, which are skipped.
                if (u1 - u0 < StationTol) continue;
                // Each cell is classified by its centre only. This is exact for rectangle
                // openings, because their edges are stations. For a polygon opening, a cell
                // crossed by a slanted edge is classified as a whole.
                var uc = 0.5 * (u0 + u1);

                var runStart = -1.0;
                for (var vi = 0; vi < stationsV.Count - 1; vi++) {
                    var v0 = stationsV[vi];
                    var v1 = stationsV[vi + 1];
                    if (v1 - v0 < StationTol) continue;
                    var vc = 0.5 * (v0 + v1);

                    var hole = Inside(openings, uc, vc);
                    if (!hole) {
                        // A run of solid cells is joined along v into one rectangle until a hole
                        // cell, or the end of the column, closes it.
                        if (runStart < 0) runStart = v0;
                    } else if (runStart >= 0) {
                        result.Add(new UvRect { U0 = u0, V0 = runStart, U1 = u1, V1 = v0 });
                        runStart = -1.0;
                    }
                }
                // A solid run still open at the top of the column ends at the last v station,
                // which is 1.
                if (runStart >= 0)
                    result.Add(new UvRect { U0 = u0, V0 = runStart, U1 = u1, V1 = stationsV[stationsV.Count - 1] });
            }
            return result;
        }

        /// <summary>Split every slab shell that has openings. Returns shells touched.</summary>
        public static int SplitAll() {
            var ids = new List<int>();
            var n = StructuralModelAnalysisBridge.GetShellCount();
            for (var id = 1; id <= n; id++) {
                var t = StructuralModelAnalysisBridge.GetShellType(id);
                // Shell type 1 is an Area Section slab. Other shell types are never split.
                if (t != 1) continue;                 // area sections only
                if (!SlabOpeningStore.HasAnyForShell(id)) continue;
                ids.Add(id);
            }
            ids.Sort();
            // Shells are split from the highest index down. Each split removes its parent, which
            // lowers the indices above it, so a descending order keeps the ids still waiting in
            // the list valid.
            ids.Reverse();

            var touched = 0;
            for (var k = 0; k < ids.Count; k++) touched += SplitOne(ids[k]);

            // Rebuild joint↔shell links (floor diaphragm, mass, restraint queries)
            // against the final shell set.
            if (touched > 0) {
                // Each step is best-effort. A failure to rebuild the links does not undo shells
                // that were already split.
                try { StructuralModelMutationService.RebuildJointShellConnections(); } catch { }
                // Compose the relationship cache once so the Analysis Report has
                // joint↔shell links even if the user's next step isn't to load
                // joint designs. Best-effort.
                try { Form1Modules.GetJointsConnectionsShells(); } catch { }
            }
            return touched;
        }

        /// <summary>
        /// Split one parent slab. Subtracts all opening rings from the slab
        /// outline via <see cref="SlabOpeningCut.SolidContours"/> and creates one
        /// child slab per resulting solid contour.
        /// </summary>
        private static int SplitOne(int shell) {
            double ox0, oy0, oz0, ox1, oy1, oz1, ox2, oy2, oz2;
            double ox3, oy3, oz3;
            if (!SlabOpeningGeometry.TryGetSlabCorners(shell,
                    out ox0, out oy0, out oz0, out ox1, out oy1, out oz1,
                    out ox2, out oy2, out oz2, out ox3, out oy3, out oz3)) return 0;

            var openings = new List<SlabOpeningStore.SlabOpening>();
            foreach (var cur in SlabOpeningStore.ForShell(shell)) openings.Add(cur);
            if (openings.Count == 0) return 0;

            List<OutlinePt> outline;
            if (!TryReadOutline(shell, out outline)) return 0;
            var outer = new List<GeometryPoint2>(outline.Count);
            for (var i = 0; i < outline.Count; i++) outer.Add(new GeometryPoint2(outline[i].X, outline[i].Y));
            var holes = new List<IList<GeometryPoint2>>();
            for (var i = 0; i < openings.Count; i++) {
                var ring = OpeningRing(shell, openings[i]);
                if (ring != null && ring.Count >= 3) holes.Add(ring);
            }
            if (holes.Count == 0) return 0;

            var contours = SlabOpeningCut.SolidContours(outer, holes);
            if (contours == null || contours.Count == 0) return 0;

            // No-op safeguard: if the cut returns the unchanged slab (no
            // opening truly intersects the slab interior), don't churn the
            // mesh — return without creating or replacing shells.
            double shellArea = Math.Abs(SlabOpeningCut.SignedArea(outer));
            double pieceArea = 0;
            for (var i = 0; i < contours.Count; i++) pieceArea += Math.Abs(SlabOpeningCut.SignedArea(contours[i]));
            // Allows 2% of slack for round-off. If the pieces add up to more area than the slab,
            // the cut result is rejected and nothing is changed.
            if (shellArea > 0 && pieceArea > shellArea * 1.02) return 0;          // nonsense: splitting cannot grow area
            // A single contour whose area matches the outline within max(1e-4, area·1e-6) means no
            // opening cut the slab, so the mesh is left alone. Example: area 50 gives a tolerance
            // of 1e-4.
            if (contours.Count == 1 && Math.Abs(pieceArea - shellArea) <= Math.Max(InsideTol, shellArea * StationTol))
                return 0;                                                         // unchanged slab
            // Edge restraints shared by both end joints of a parent outline edge
            // are re-applied to new joints created on that edge.
            var edges = CaptureEdgeShares(shell);
            var createdShells = new List<int>();
            for (var n = 0; n < contours.Count; n++) {
                int child;
                // One failed child aborts every child already made and leaves the parent whole, so
                // a slab is never left half split. A degenerate contour returns true with child 0
                // and is skipped instead.
                if (!TryCreateRing(shell, contours[n], outline, edges, out child)) {
                    AbortCreated(createdShells);
                    return 0;
                }
                if (child > 0) createdShells.Add(child);
            }
            // When every contour was degenerate there is nothing to replace the parent with, so it
            // is kept.
            if (createdShells.Count == 0) return 0;

            // All replacement slab shells were created successfully. Record the
            // host, remove the parent slab last, then store the piece indices as
            // they are after the removal.
            var hostId = 0;
            for (var i = 0; i < openings.Count; i++)
                if (openings[i].HostId != 0) { hostId = openings[i].HostId; break; }

            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            // The host keeps the parent's first four joints as its full rectangle. A parent whose
            // first four joint slots are not all valid is not split, and the children already
            // created are aborted.
            if (!TryReadShellCorners(shell, out x1, out y1, out z1, out x2, out y2, out z2, out x3, out y3, out z3, out x4, out y4, out z4)) {
                AbortCreated(createdShells);
                return 0;
            }

            var hid = SlabOpeningStore.UpsertHost(hostId, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);

            for (var i = 0; i < SlabOpeningStore.Items.Count; i++) {
                var cur = SlabOpeningStore.Items[i];
                // Openings already on this host, or still pointing at the parent shell, are moved
                // onto the host id that UpsertHost returned, which may differ from the id passed
                // in.
                if (cur.ShellIndex != shell && cur.HostId != hid) continue;
                cur.HostId = hid;
            }

            // The parent is removed only after every child was created and the host was recorded.
            // If the removal throws, the children are aborted and the parent is left as it was.
            try {
                StructuralModelMutationService.RemoveShell(shell);
            } catch {
                AbortCreated(createdShells);
                return 0;
            }

            ShiftHostPieces(shell);
            var finalIds = new List<int>(createdShells.Count);
            // Removing the parent shifts every shell index above it down by one, so children
            // created after the parent are stored one lower. Example: parent 7 with children 12
            // and 13 are stored as 11 and 12.
            for (var n = 0; n < createdShells.Count; n++) finalIds.Add(createdShells[n] > shell ? createdShells[n] - 1 : createdShells[n]);
            SlabOpeningStore.SetHostPieces(hid, finalIds);
            return createdShells.Count;
        }

        /// <summary>
        /// Re-split a host from its CURRENT store of openings. Retargets the first
        /// live piece to the full host rectangle, removes the other pieces, then
        /// runs <see cref="SplitOne"/> on the retargeted shell. Used after an
        /// opening is added, removed, or resized.
        /// </summary>
        public static int ResplitHost(int hostId) {
            SlabOpeningStore.SlabHost host;
            if (!SlabOpeningStore.TryGetHost(hostId, out host)) return 0;

            var ops = new List<SlabOpeningStore.SlabOpening>();
            foreach (var cur in SlabOpeningStore.ForHost(hostId)) ops.Add(cur);

            // When the last opening is gone, the host is merged back into one full slab instead of
            // being split.
            if (ops.Count == 0) {
                // No openings left — restore the host as a simple full slab, no split needed.
                MergeHost(hostId);
                RebuildLinks();
                return 0;
            }

            var keep = FirstLivePiece(host);
            // With no live piece there is no shell to rebuild, so the host is left unchanged.
            if (keep < 1) return 0;
            // The kept piece is turned back into the full rectangle before the others are removed,
            // so the slab area is never missing.
            if (!RetargetFullWall(keep, host)) return 0;

            var others = new List<int>();
            for (var i = 0; i < host.Pieces.Count; i++) if (host.Pieces[i] != keep) others.Add(host.Pieces[i]);
            // Pieces are removed from the highest index down so that earlier removals never
            // renumber a piece still waiting in the list.
            others.Sort(); others.Reverse();
            for (var i = 0; i < others.Count; i++) {
                var sh = others[i];
                if (sh == keep) continue;
                try { StructuralModelMutationService.RemoveShell(sh); } catch { return 0; }
                ShiftHostPieces(sh);
                // A removal below the kept shell shifts it down by one. Example: keep 5, remove 3,
                // and the kept shell becomes 4.
                if (keep > sh) keep--;
            }
            host.Pieces.Clear();

            // The openings now point at the surviving shell index, so SplitOne finds them through
            // ForShell.
            for (var i = 0; i < ops.Count; i++) ops[i].ShellIndex = keep;

            var split = SplitOne(keep);
            RebuildLinks();
            try { StructuralModelMutationService.RemoveUnconnectedJoints(); } catch { }
            return split;
        }

        /// <summary>
        /// Delete all selected openings and re-materialize the affected hosts
        /// (partial hosts regenerate, now-empty hosts restore as full slabs).
        /// Returns true when at least one opening was removed.
        /// </summary>
        public static bool DeleteSelectedOpenings() {
            var selected = new List<SlabOpeningStore.SlabOpening>();
            for (var i = 0; i < SlabOpeningStore.Items.Count; i++)
                if (SlabOpeningStore.Items[i].Selected) selected.Add(SlabOpeningStore.Items[i]);
            if (selected.Count == 0) return false;

            var hosts = new List<int>();
            for (var i = 0; i < selected.Count; i++) {
                SlabOpeningStore.Remove(selected[i].Id);
                var h = selected[i].HostId;
                if (h != 0 && !hosts.Contains(h)) hosts.Add(h);
            }

            for (var i = 0; i < hosts.Count; i++) {
                var hasAny = false;
                // The check runs after all selected openings were removed, so a host losing
                // several openings is rebuilt once.
                foreach (var _ in SlabOpeningStore.ForHost(hosts[i])) { hasAny = true; break; }
                if (!hasAny) MergeHost(hosts[i]);
                else ResplitHost(hosts[i]);
            }

            RebuildLinks();
            return true;
        }

        /// <summary>
        /// Restore a simple full slab: retarget the first live piece to the
        /// full host rectangle, remove the other split pieces and drop the host.
        /// No-op when nothing is live (host dropped in that case).
        /// </summary>
        public static bool MergeHost(int hostId) {
            SlabOpeningStore.SlabHost host;
            if (!SlabOpeningStore.TryGetHost(hostId, out host)) return false;

            var keep = FirstLivePiece(host);
            // With no live piece the host record is dropped, because nothing is left to restore.
            if (keep < 1) { SlabOpeningStore.RemoveHost(hostId); return false; }
            if (!RetargetFullWall(keep, host)) return false;

            var others = new List<int>();
            for (var i = 0; i < host.Pieces.Count; i++) if (host.Pieces[i] != keep) others.Add(host.Pieces[i]);
            others.Sort(); others.Reverse();
            for (var i = 0; i < others.Count; i++) {
                var sh = others[i];
                try { StructuralModelMutationService.RemoveShell(sh); } catch { return false; }
                ShiftHostPieces(sh);
                // Removing a piece with a lower index shifts the kept shell down by one, the same
                // as in ResplitHost.
                if (keep > sh) keep--;
            }

            SlabOpeningStore.RemoveHost(hostId);
            RebuildLinks();
            try { StructuralModelMutationService.RemoveUnconnectedJoints(); } catch { }
            return true;
        }

        /// <summary>Lower every stored host piece above a removed shell index by one.</summary>
        private static void ShiftHostPieces(int removed) {
            var hosts = SlabOpeningStore.Hosts;
            for (var h = 0; h < hosts.Count; h++) {
                var pieces = hosts[h].Pieces;
                for (var i = 0; i < pieces.Count; i++) if (pieces[i] > removed) pieces[i] = pieces[i] - 1;
            }
        }

        private static void RebuildLinks() {
            try { StructuralModelMutationService.RebuildJointShellConnections(); } catch { }
            try { Form1Modules.GetJointsConnectionsShells(); } catch { }
        }

        /// <summary>Public lookup: first stack piece that's still a live slab.</summary>
        public static int LivePiece(int hostId) {
            SlabOpeningStore.SlabHost host;
            if (!SlabOpeningStore.TryGetHost(hostId, out host)) return 0;
            return FirstLivePiece(host);
        }

        /// <summary>True when <paramref name="shell"/> is one of the stacked pieces of some host.</summary>
        public static bool IsHostPiece(int shell) {
            if (shell < 1) return false;
            var hosts = SlabOpeningStore.Hosts;
            for (var h = 0; h < hosts.Count; h++) {
                var pieces = hosts[h].Pieces;
                for (var i = 0; i < pieces.Count; i++) if (pieces[i] == shell) return true;
            }
            return false;
        }

        private static int FirstLivePiece(SlabOpeningStore.SlabHost host) {
            if (host == null) return 0;
            for (var i = 0; i < host.Pieces.Count; i++) {
                var id = host.Pieces[i];
                var t = StructuralModelAnalysisBridge.GetShellType(id);
                // A stored piece index can be stale or point at a shell of another type. Only a
                // positive index whose shell is still type 1 counts as live.
                if (id > 0 && t == 1) return id;
            }
            return 0;
        }

        /// <summary>Retarget one shell back to the stored full host rectangle.</summary>
        private static bool RetargetFullWall(int shell, SlabOpeningStore.SlabHost host) {
            var a = EnsureJoint(host.X1, host.Y1, host.Z1);
            var b = EnsureJoint(host.X2, host.Y2, host.Z2);
            var c = EnsureJoint(host.X3, host.Y3, host.Z3);
            var d = EnsureJoint(host.X4, host.Y4, host.Z4);
            // Four distinct valid joints are required. Coincident host corners would collapse the
            // slab, so the shell is left as it was.
            if (a < 1 || b < 1 || c < 1 || d < 1 || !Distinct(a, b, c, d)) return false;
            StructuralModelAnalysisBridge.SetShellPointNumbers(shell, 4);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 1, a);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 2, b);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 3, c);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 4, d);
            try { AmsDraw.CalculatePropertiesShell(shell); } catch { }
            StructuralModelMutationService.CommitShell(shell);
            return true;
        }

        private static bool TryReadShellCorners(int shell,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2,
            out double x3, out double y3, out double z3,
            out double x4, out double y4, out double z4) {
            x1 = y1 = z1 = x2 = y2 = z2 = x3 = y3 = z3 = x4 = y4 = z4 = 0;
            var j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
            var j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
            var j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
            var j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);
            if (j1 < 1 || j2 < 1 || j3 < 1 || j4 < 1) return false;
            x1 = StructuralModelAnalysisBridge.GetX(j1); y1 = StructuralModelAnalysisBridge.GetY(j1); z1 = StructuralModelAnalysisBridge.GetZ(j1);
            x2 = StructuralModelAnalysisBridge.GetX(j2); y2 = StructuralModelAnalysisBridge.GetY(j2); z2 = StructuralModelAnalysisBridge.GetZ(j2);
            x3 = StructuralModelAnalysisBridge.GetX(j3); y3 = StructuralModelAnalysisBridge.GetY(j3); z3 = StructuralModelAnalysisBridge.GetZ(j3);
            x4 = StructuralModelAnalysisBridge.GetX(j4); y4 = StructuralModelAnalysisBridge.GetY(j4); z4 = StructuralModelAnalysisBridge.GetZ(j4);
            return true;
        }

        private sealed class OutlinePt {
            public double X, Y, Z;
        }

        /// <summary>Live ordered outline of <paramref name="shell"/>.</summary>
        private static bool TryReadOutline(int shell, out List<OutlinePt> outline) {
            outline = new List<OutlinePt>();
            var n = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (n < 3) return false;
            for (var i = 1; i <= n; i++) {
                var j = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                if (j < 1) return false;
                outline.Add(new OutlinePt {
                    X = StructuralModelAnalysisBridge.GetX(j),
                    Y = StructuralModelAnalysisBridge.GetY(j),
                    Z = StructuralModelAnalysisBridge.GetZ(j),
                });
            }
            return outline.Count >= 3;
        }

        /// <summary>
        /// The closed opening footprint in plan (model X,Y), mapped from the
        /// opening's (u,v) coordinates on the slab. Null when the opening is null.
        /// </summary>
        private static List<GeometryPoint2> OpeningRing(int shell, SlabOpeningStore.SlabOpening opening) {
            if (opening == null) return null;
            // Every footprint uses the same (u,v) → model map (CornerAms) so the
            // model cut and the plan preview cannot diverge.
            var list = new List<GeometryPoint2>();
            if (opening.HasPolygon) {
                for (var k = 0; k < opening.PolyU.Length; k++) {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(shell, opening.PolyU[k], opening.PolyV[k], out x, out y, out z);
                    list.Add(new GeometryPoint2(x, y));
                }
            } else {
                double u0 = opening.U0, u1 = opening.U1, v0 = opening.V0, v1 = opening.V1;
                var corners = new double[,] { { u0, v0 }, { u1, v0 }, { u1, v1 }, { u0, v1 } };
                for (var k = 0; k < 4; k++) {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(shell, corners[k, 0], corners[k, 1], out x, out y, out z);
                    list.Add(new GeometryPoint2(x, y));
                }
            }
            return list;
        }

        /// <summary>
        /// Create one child slab from a cut contour. Contour vertices that
        /// coincide in plan with an outline vertex snap to that vertex (and take
        /// its z); all other vertices take their z from the parent plane.
        /// Shells are created non-destructively; nothing existing is modified.
        /// </summary>
        private static bool TryCreateRing(int source, List<GeometryPoint2> ring, List<OutlinePt> outline, EdgeShare[] edges, out int child) {
            child = 0;
            var pts = new List<OutlinePt>();
            if (ring == null) { return true; }
            for (var k = 0; k < ring.Count; k++) {
                var cx = ring[k].X;
                var cy = ring[k].Y;
                double cz;
                // A point near an outline vertex takes that vertex's exact coordinates and its z,
                // so child corners reuse the parent joints. Other points are projected onto the
                // parent plane.
                if (!TrySnapOutline(outline, ref cx, ref cy, out cz))
                    cz = PlaneZ(outline, cx, cy);
                // Consecutive points closer than InsideTol are merged, so a snapped vertex does
                // not form a zero-length edge.
                if (pts.Count > 0 && Dist(pts[pts.Count - 1].X, pts[pts.Count - 1].Y, pts[pts.Count - 1].Z, cx, cy, cz) < InsideTol) continue;
                pts.Add(new OutlinePt { X = cx, Y = cy, Z = cz });
            }
            // A closing point that repeats the first point is dropped, because the ring is closed
            // implicitly.
            if (pts.Count >= 2
                && Dist(pts[0].X, pts[0].Y, pts[0].Z, pts[pts.Count - 1].X, pts[pts.Count - 1].Y, pts[pts.Count - 1].Z) < InsideTol)
                pts.RemoveAt(pts.Count - 1);
            // A contour with fewer than 3 points, or with a plan area under StationTol, yields no
            // shell. It still returns true so the split goes on.
            if (pts.Count < 3) return true;
            if (Math.Abs(Shoelace(pts)) < StationTol) return true;

            // A false return here fails the whole split, unlike the skipped degenerate cases
            // above.
            if (!StructuralModelMutationService.TryBeginShell(out child)) return false;
            try {
                CopyAssignments(source, child);
                StructuralModelAnalysisBridge.SetShellType(child, 1);
                StructuralModelAnalysisBridge.SetShellPointNumbers(child, pts.Count);
                StructuralModelAnalysisBridge.SetShellVisible(child, 0);
                StructuralModelAnalysisBridge.SetShellSelected(child, 0);
                var contourIds = new int[pts.Count];
                for (var k = 0; k < pts.Count; k++) {
                    contourIds[k] = EnsureJoint(pts[k].X, pts[k].Y, pts[k].Z, edges);
                    if (contourIds[k] < 1) {
                        StructuralModelMutationService.AbortShell(child);
                        child = 0;
                        return false;
                    }
                }
                var distinctIds = new HashSet<int>();
                for (var k = 0; k < contourIds.Length; k++) distinctIds.Add(contourIds[k]);
                // Joint lookup with its 0.01 tolerance can merge nearby points. Fewer than 3
                // distinct joints cannot form a slab, so the child is aborted and skipped without
                // failing.
                if (distinctIds.Count < 3) {
                    StructuralModelMutationService.AbortShell(child);
                    child = 0;
                    return true;
                }
                for (var k = 0; k < contourIds.Length; k++) {
                    StructuralModelAnalysisBridge.SetShellJointNo(child, k + 1, contourIds[k]);
                    StructuralModelAnalysisBridge.SetShellSelectedLine(child, k + 1, 0);
                    StructuralModelMutationService.RegisterShellConnection(contourIds[k], child);
                }
                try { AmsDraw.CalculatePropertiesShell(child); } catch { }
                StructuralModelMutationService.CommitShell(child);
                return true;
            } catch {
                try { StructuralModelMutationService.AbortShell(child); } catch { }
                child = 0;
                return false;
            }
        }

        /// <summary>
        /// True when <paramref name="x"/>,<paramref name="y"/> coincides in plan
        /// with an outline vertex. Moves x,y onto that vertex and writes the
        /// outline vertex's own z.
        /// </summary>
        private static bool TrySnapOutline(List<OutlinePt> outline, ref double x, ref double y, out double z) {
            z = 0;
            if (outline == null) return false;
            for (var i = 0; i < outline.Count; i++) {
                var dx = outline[i].X - x;
                var dy = outline[i].Y - y;
                // 2.5e-5 is the squared plan distance, so the snap radius is 0.005.
                if (dx * dx + dy * dy <= 2.5e-5) {
                    x = outline[i].X; y = outline[i].Y; z = outline[i].Z;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Z for point x,y on the supporting plane of the closed outline, using
        /// Newell's normal. Falls back to the first outline z for vertical planes.
        /// </summary>
        private static double PlaneZ(List<OutlinePt> outline, double x, double y) {
            if (outline == null || outline.Count == 0) return 0;
            double nx, ny, nz;
            Newell(outline, out nx, out ny, out nz);
            // A vertical outline has no unique z for a given x,y, so the first vertex's z is used.
            if (Math.Abs(nz) < 1e-9) return outline[0].Z;
            // This solves n·(p − p0) = 0 for z. Example: normal (0, 0, 1) with z0 = 3 gives z = 3
            // anywhere.
            return outline[0].Z - (nx * (x - outline[0].X) + ny * (y - outline[0].Y)) / nz;
        }

        /// <summary>Plane normal (not normalized) of a closed polyline, Newell's method.</summary>
        private static void Newell(List<OutlinePt> outline, out double nx, out double ny, out double nz) {
            nx = ny = nz = 0;
            var n = outline.Count;
            for (var i = 0; i < n; i++) {
                var p = outline[i];
                var q = outline[(i + 1) % n];
                // Newell's sums stay correct for a non-planar or concave polygon. Each component
                // is twice the projected area on that plane.
                nx += (p.Y - q.Y) * (p.Z + q.Z);
                ny += (p.Z - q.Z) * (p.X + q.X);
                nz += (p.X - q.X) * (p.Y + q.Y);
            }
        }

        /// <summary>
        /// Signed plan area (shoelace). Positive when the contour runs
        /// COUNTER-CLOCKWISE in plan, negative when CW.
        /// </summary>
        private static double Shoelace(List<OutlinePt> pts) {
            var a = 0.0;
            var n = pts.Count;
            for (var i = 0; i < n; i++) {
                var p = pts[i];
                var q = pts[(i + 1) % n];
                // A closed ring is assumed, so the last point pairs with the first.
                a += p.X * q.Y - q.X * p.Y;
            }
            return 0.5 * a;
        }

        /// <summary>
        /// Build one 4-node child SHELL for a solid (u,v) rectangle of the parent.
        /// Joints are found or created at the four corners; newly created joints
        /// on a captured parent edge get that edge's shared restraints.
        /// </summary>
        private static bool TryCreatePiece(int source, UvRect rect, EdgeShare[] edges, out int child) {
            child = 0;
            var u0 = rect.U0; var u1 = rect.U1;
            var v0 = rect.V0; var v1 = rect.V1;
            // A rectangle thinner than StationTol in u or v is skipped without failure.
            if (u1 - u0 < StationTol || v1 - v0 < StationTol) return true;

            double aox, aoy, aoz, box, boy, boz, cox, coy, coz, dox, doy, doz;
            // Joints are ordered A, B, C, D, which matches the top-left, bottom-left,
            // bottom-right, top-right corner order used for the shell.
            SlabOpeningGeometry.CornerAms(source, u0, v1, out aox, out aoy, out aoz); // A top-left
            SlabOpeningGeometry.CornerAms(source, u0, v0, out box, out boy, out boz); // B bottom-left
            SlabOpeningGeometry.CornerAms(source, u1, v0, out cox, out coy, out coz); // C bottom-right
            SlabOpeningGeometry.CornerAms(source, u1, v1, out dox, out doy, out doz); // D top-right

            // Pieces with an edge shorter than MinEdge (0.02 model units) are skipped.
            if (Dist(box, boy, boz, cox, coy, coz) < MinEdge) return true;
            if (Dist(box, boy, boz, aox, aoy, aoz) < MinEdge) return true;

            if (!StructuralModelMutationService.TryBeginShell(out child)) return false;
            try {
                CopyAssignments(source, child);

                StructuralModelAnalysisBridge.SetShellType(child, 1);
                StructuralModelAnalysisBridge.SetShellPointNumbers(child, 4);
                StructuralModelAnalysisBridge.SetShellVisible(child, 0);
                StructuralModelAnalysisBridge.SetShellSelected(child, 0);

                var jA = EnsureJoint(aox, aoy, aoz, edges);
                var jB = EnsureJoint(box, boy, boz, edges);
                var jC = EnsureJoint(cox, coy, coz, edges);
                var jD = EnsureJoint(dox, doy, doz, edges);
                if (jA < 1 || jB < 1 || jC < 1 || jD < 1 || !Distinct(jA, jB, jC, jD)) {
                    StructuralModelMutationService.AbortShell(child);
                    child = 0;
                    return false;
                }

                StructuralModelAnalysisBridge.SetShellJointNo(child, 1, jA);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 2, jB);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 3, jC);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 4, jD);
                for (var i = 1; i <= 4; i++) StructuralModelAnalysisBridge.SetShellSelectedLine(child, i, 0);

                StructuralModelMutationService.RegisterShellConnection(jA, child);
                StructuralModelMutationService.RegisterShellConnection(jB, child);
                StructuralModelMutationService.RegisterShellConnection(jC, child);
                StructuralModelMutationService.RegisterShellConnection(jD, child);

                try { AmsDraw.CalculatePropertiesShell(child); } catch { }
                StructuralModelMutationService.CommitShell(child);
                return true;
            } catch {
                try { StructuralModelMutationService.AbortShell(child); } catch { }
                child = 0; return false;
            }
        }

        /// <summary>
        /// Copy the parent's engineering assignments (section, material,
        /// thickness, rotation, pier label, edge releases, diaphragm group,
        /// offsets, ribs, groups, mesh options, modifiers and loads) to the
        /// child. The child is always an Area Section slab; corners derive from
        /// the new child geometry.
        /// </summary>
        private static void CopyAssignments(int source, int dest) {
            // When either shell cannot be found, nothing is copied and the child keeps its
            // defaults.
            StructuralShellElement src; if (!ShellStoreAccess.TryGetShell(source, out src) || src == null) return;
            StructuralShellElement dst; if (!ShellStoreAccess.TryGetShell(dest, out dst) || dst == null) return;

            dst.Name = src.Name ?? string.Empty;
            dst.SectionIndex = src.SectionIndex;
            dst.MaterialIndex = src.MaterialIndex;
            dst.MaterialName = src.MaterialName ?? string.Empty;
            dst.Thickness = src.Thickness;
            dst.RotationAngle = src.RotationAngle;
            dst.PierLabel = src.PierLabel ?? string.Empty;
            // Edge releases, groups, mesh options, modifiers and loads are copied into new
            // objects, so editing a child later does not change the parent's lists.
            dst.EdgeReleases = ShellEdgeReleaseStore.CloneList(src.EdgeReleases);
            dst.GroupIndex = src.GroupIndex;   // diaphragm — same floor
            dst.DX = src.DX; dst.DY = src.DY; dst.DZ = src.DZ;
            dst.RibsD1 = src.RibsD1; dst.RibsD2 = src.RibsD2;
            dst.GroupInIndices = src.GroupInIndices == null ? new List<int>() : new List<int>(src.GroupInIndices);
            dst.LegacyType = 1;                // slab (Area Section)
            dst.Type = ShellType.Slab;

            if (src.Mesh != null) {
                dst.Mesh = new StructuralShellMeshOptions {
                    MeshType = src.Mesh.MeshType,
                    MeshAtBeams = src.Mesh.MeshAtBeams,
                    MeshAtWallEdges = src.Mesh.MeshAtWallEdges,
                    MeshAtGrids = src.Mesh.MeshAtGrids,
                    FurtherMesh = src.Mesh.FurtherMesh,
                    FurtherMeshValue = src.Mesh.FurtherMeshValue,
                    MeshDistance = src.Mesh.MeshDistance,
                    MeshEdgeRestraint = src.Mesh.MeshEdgeRestraint,
                    AutoEdgeConstraints = src.Mesh.AutoEdgeConstraints,
                    NumberOfMeshLinesX = src.Mesh.NumberOfMeshLinesX,
                    NumberOfMeshLinesY = src.Mesh.NumberOfMeshLinesY,
                };
            }
            if (src.Modifiers != null) {
                dst.Modifiers = new StructuralShellModifiers {
                    F11 = src.Modifiers.F11, F22 = src.Modifiers.F22, F12 = src.Modifiers.F12,
                    M11 = src.Modifiers.M11, M22 = src.Modifiers.M22, M12 = src.Modifiers.M12,
                    V13 = src.Modifiers.V13, V23 = src.Modifiers.V23,
                    Mass = src.Modifiers.Mass, Weight = src.Modifiers.Weight,
                };
            }

            // The child gets its own load list even when the parent has none. Null load entries
            // are dropped.
            dst.Loads = new List<StructuralShellLoad>();
            if (src.Loads != null) for (var li = 0; li < src.Loads.Count; li++) {
                var sl = src.Loads[li];
                if (sl == null) continue;
                dst.Loads.Add(new StructuralShellLoad {
                    PatternIndex = sl.PatternIndex,
                    LoadType = sl.LoadType,
                    Direction = sl.Direction,
                    Uniform = sl.Uniform,
                    A = sl.A, B = sl.B, C = sl.C, D = sl.D,
                    Restriction = sl.Restriction,
                });
            }
        }

        /// <summary>
        /// One parent outer-outline edge (end points A, B) with the restraints
        /// that both of its end joints share. These are re-applied to new child
        /// joints that lie on the edge; the parent is never touched.
        /// </summary>
        private sealed class EdgeShare {
            public double Ax, Ay, Az, Bx, By, Bz;
            public int X, Y, Z, Rx, Ry, Rz;
        }

        private static EdgeShare[] CaptureEdgeShares(int shell) {
            var n = StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(shell);
            // An edge-restraint setting of 0 means no outer restraint, so no edges are captured
            // and new joints only get the story defaults.
            if (n == 0) return null; // Outer None: no boundary shares to preserve.

            // Parent outer outline corners.
            var cnt = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            var o = new int[Math.Max(cnt, 0) + 1];
            // Every outline joint is read, so edges of an outline with any corner count are
            // captured.
            for (var k = 1; k <= cnt; k++) o[k] = StructuralModelAnalysisBridge.GetShellJointNo(shell, k);
            // Outer outline lines of the parent (1-2, 2-3, ..., n-1).

            var list = new List<EdgeShare>();
            for (var p = 1; p <= cnt; p++) {
                var ja = o[p];
                var jb = o[p % cnt + 1];
                if (ja < 1 || jb < 1) continue;
                // Only where both end joints record the restraint.
                var ax1 = StructuralModelAnalysisBridge.GetFixX(ja);
                var ax2 = StructuralModelAnalysisBridge.GetFixX(jb);
                var ay1 = StructuralModelAnalysisBridge.GetFixY(ja);
                var ay2 = StructuralModelAnalysisBridge.GetFixY(jb);
                var az1 = StructuralModelAnalysisBridge.GetFixZ(ja);
                var az2 = StructuralModelAnalysisBridge.GetFixZ(jb);
                var rx1 = StructuralModelAnalysisBridge.GetFixRx(ja);
                var rx2 = StructuralModelAnalysisBridge.GetFixRx(jb);
                var ry1 = StructuralModelAnalysisBridge.GetFixRy(ja);
                var ry2 = StructuralModelAnalysisBridge.GetFixRy(jb);
                var rz1 = StructuralModelAnalysisBridge.GetFixRz(ja);
                var rz2 = StructuralModelAnalysisBridge.GetFixRz(jb);
                var x = Shared(ax1, ax2);
                var y = Shared(ay1, ay2);
                var z = Shared(az1, az2);
                var rx = Shared(rx1, rx2);
                var ry = Shared(ry1, ry2);
                var rz = Shared(rz1, rz2);
                // Edges whose end joints share no restraint are not captured.
                if (x + y + z + rx + ry + rz == 0) continue;

                // Edges touching a joint with local axes are skipped, because restraint flags
                // there are not in global directions.
                if (StructuralModelAnalysisBridge.GetLocalAxesMode(ja) != 0 || StructuralModelAnalysisBridge.GetLocalAxesMode(jb) != 0) continue;

                list.Add(new EdgeShare {
                    Ax = StructuralModelAnalysisBridge.GetX(ja), Ay = StructuralModelAnalysisBridge.GetY(ja), Az = StructuralModelAnalysisBridge.GetZ(ja),
                    Bx = StructuralModelAnalysisBridge.GetX(jb), By = StructuralModelAnalysisBridge.GetY(jb), Bz = StructuralModelAnalysisBridge.GetZ(jb),
                    X = x, Y = y, Z = z, Rx = rx, Ry = ry, Rz = rz,
                });
            }
            if (list.Count == 0) return null;
            return list.ToArray();
        }

        /// <summary>
        /// A restraint is shared only when both ends record 1. Any other value counts as free.
        /// </summary>
        private static int Shared(int a, int b) { return (a == 1 && b == 1) ? 1 : 0; }

        /// <summary>
        /// Find-or-create a joint. A newly CREATED joint has its loads cleared,
        /// gets the story default restraints and any captured edge restraints,
        /// and is announced to the legacy joint store. Pre-existing joints are
        /// left untouched.
        /// </summary>
        private static int EnsureJoint(double x, double y, double z, EdgeShare[] edges = null) {
            int j;
            bool created;
            double ox, oy, oz;
            if (!StructuralModelMutationService.FindOrCreateJoint(x, y, z, out j, out created,
                    out ox, out oy, out oz, null, 0.01)) return 0;
            // An existing joint keeps its loads and restraints, because the parent and its
            // neighbours may still use it.
            if (!created) return j;

            try { StructuralModelAnalysisBridge.ClearAllJointLoads(j); } catch { }
            // A new joint gets the story default restraints first. Edge restraints are added
            // after, so they can only set more flags, never clear any.
            try { StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(j, z, 1, 1, 1, 0, 0, 0); } catch { }
            ApplyEdgeShare(j, x, y, z, edges);
            try { StructuralModelMutationService.NotifyLegacyJointCreated(j); } catch { }
            return j;
        }

        /// <summary>
        /// Re-apply captured edge restraints at a child joint that lies on one of
        /// the captured parent outer-outline segments. Joints with explicit
        /// local axes are left alone.
        /// </summary>
        private static void ApplyEdgeShare(int joint, double x, double y, double z, EdgeShare[] edges) {
            if (joint < 1 || edges == null) return;
            if (StructuralModelAnalysisBridge.GetLocalAxesMode(joint) != 0) return; // Never overwrite explicit local axes.
            for (var i = 0; i < edges.Length; i++) {
                var s = edges[i];
                // The projection is clamped to the segment, so a joint beyond an end is tested
                // against the nearest endpoint within 0.01.
                if (!PointOnSegment(x, y, z, s.Ax, s.Ay, s.Az, s.Bx, s.By, s.Bz, 0.01)) continue;
                if (s.X == 1) StructuralModelAnalysisBridge.SetFixX(joint, 1);
                if (s.Y == 1) StructuralModelAnalysisBridge.SetFixY(joint, 1);
                if (s.Z == 1) StructuralModelAnalysisBridge.SetFixZ(joint, 1);
                if (s.Rx == 1) StructuralModelAnalysisBridge.SetFixRx(joint, 1);
                if (s.Ry == 1) StructuralModelAnalysisBridge.SetFixRy(joint, 1);
                if (s.Rz == 1) StructuralModelAnalysisBridge.SetFixRz(joint, 1);
            }
        }

        /// <summary>True when the joint lies on the finite parent outline segment.</summary>
        private static bool PointOnSegment(double x, double y, double z, double ax, double ay, double az, double bx, double by, double bz, double tol) {
            var wx = bx - ax;
            var wy = by - ay;
            var wz = bz - az;
            var len2 = wx * wx + wy * wy + wz * wz;
            // A zero-length edge has no direction, so no joint lies on it.
            if (len2 < 1e-18) return false;
            var t = ((x - ax) * wx + (y - ay) * wy + (z - az) * wz) / len2;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            var px = ax + t * wx;
            var py = ay + t * wy;
            var pz = az + t * wz;
            var dx = x - px;
            var dy = y - py;
            var dz = z - pz;
            return dx * dx + dy * dy + dz * dz <= tol * tol;
        }

        private static void AbortCreated(List<int> created) {
            // Shells are aborted newest first, and one failing abort does not stop the others.
            for (var i = created.Count - 1; i >= 0; i--) {
                try { StructuralModelMutationService.AbortShell(created[i]); } catch { }
            }
            created.Clear();
        }

        private static bool CoversAll(UvRect r) {
            return r.U0 <= StationTol && r.V0 <= StationTol
                && r.U1 >= 1.0 - StationTol && r.V1 >= 1.0 - StationTol;
        }

        private static bool Distinct(int a, int b, int c, int d) {
            return a != b && a != c && a != d && b != c && b != d && c != d;
        }

        private static double Dist(double x1, double y1, double z1, double x2, double y2, double z2) {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static bool Inside(IList<SlabOpeningStore.SlabOpening> openings, double u, double v) {
            if (openings == null) return false;
            for (var i = 0; i < openings.Count; i++) {
                if (SlabOpeningStore.OpeningContains(openings[i], u, v)) return true;
            }
            return false;
        }

        private static void AddStation(List<double> list, double s) {
            // Values are clamped to [0, 1] so that an opening reaching past the slab edge adds its
            // stations at the edge.
            if (s < 0) s = 0;
            if (s > 1) s = 1;
            // A value within StationTol of an existing station is dropped, so the first value kept
            // wins.
            for (var i = 0; i < list.Count; i++) if (Math.Abs(list[i] - s) <= StationTol) return;
            list.Add(s);
        }

        private static void Dedup(List<double> list) {
            // The walk runs backwards so that RemoveAt does not shift entries still to be checked.
            for (var i = list.Count - 1; i > 0; i--)
                if (list[i] - list[i - 1] <= StationTol) list.RemoveAt(i);
        }
    }
}
