using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using static MIBEZO.Core.Model.WallOpeningStore;

namespace MIBEZO.Analysis
{
#region WallOpeningSplit.cs
    /// <summary>
    /// <para>
    /// Wall-opening write path. Given a host wall and its openings in the host's
    /// normalised (u,v) frame, it enumerates the SOLID sub-rectangles of the uv
    /// grid and creates one wall shell per solid rectangle, carrying the host's
    /// properties, then removes the original shell.
    /// </para>
    /// <para>
    /// A sub-rectangle with an edge shorter than the minimum is skipped (never
    /// create a degenerate wall), and a piece whose corners do not resolve to four
    /// distinct joints aborts the split, removing the pieces already created.
    /// </para>
    /// </summary>
    public static class WallOpeningSplit
    {
        private const double StationTol = 1e-6;
        private const double InsideTol = 1e-4;
        /// <summary>Minimum child edge length. Below this the piece is skipped.</summary>
        private const double MinEdge = 0.02;

        /// <summary>
        /// A solid grid rectangle: its uv bounds.
        /// </summary>
        public struct UvRect
        {
            public double U0, V0, U1, V1;
        }

        /// <summary>
        /// <para>
        /// The solid rectangles of the partition induced by the openings' edges.
        /// Each grid cell is tested by its centre; a cell outside every opening is
        /// solid. Within each column, consecutive solid cells are merged into one
        /// rectangle that ends at the next cell inside an opening.
        /// </para>
        /// </summary>
        public static List<UvRect> CollectSolidRectangles(IList<WallOpening> openings)
        {
            // Both axes always include the wall's own edges at 0 and 1. With no openings the
            // result is a single rectangle covering the whole wall.
            var cols = new List<double> { 0.0, 1.0 };
            var rows = new List<double> { 0.0, 1.0 };
            if (openings != null)
            {
                for (int i = 0; i < openings.Count; i++)
                {
                    var w = openings[i];
                    // Min and Max make an opening entered with reversed corners give the same
                    // stations.
                    AddStation(cols, Math.Min(w.U0, w.U1));
                    AddStation(cols, Math.Max(w.U0, w.U1));
                    AddStation(rows, Math.Min(w.V0, w.V1));
                    AddStation(rows, Math.Max(w.V0, w.V1));
                }
            }
            cols.Sort();
            rows.Sort();
            // Dedup relies on the list being sorted, because it only compares neighbours.
            Dedup(cols);
            Dedup(rows);

            var result = new List<UvRect>();
            for (int c = 0; c < cols.Count - 1; c++)
            {
                double u0 = cols[c], u1 = cols[c + 1];
                // Adjacent stations closer than the tolerance give a zero-width column and are
                // skipped. Dedup should already have removed them, so this is a second guard.
                if (u1 - u0 < StationTol) continue;
                double uc = 0.5 * (u0 + u1);

                // Runs merge only vertically. Columns are never merged, so a wall with one window
                // always yields at least its left and right columns as separate pieces.
                double runTop = -1.0;
                for (int r = 0; r < rows.Count - 1; r++)
                {
                    double v0 = rows[r], v1 = rows[r + 1];
                    if (v1 - v0 < StationTol) continue;
                    double vc = 0.5 * (v0 + v1);

                    // The cell is tested at its centre because every station comes from an opening
                    // edge. A cell is therefore either wholly inside an opening or wholly outside
                    // all of them, and the centre decides which.
                    if (!Inside(openings, uc, vc))
                    {
                        // Remember where the current run of solid cells starts. The -1 sentinel is
                        // safe because every station is clamped to 0..1.
                        if (runTop < 0) runTop = v0;
                        continue;
                    }
                    if (runTop >= 0)
                    {
                        // The run ends at the bottom of the cell that lies inside an opening, so
                        // the piece never overlaps the opening. For example, with an opening over
                        // v 0.3..0.7, a column gives two pieces: 0..0.3 and 0.7..1.
                        result.Add(new UvRect { U0 = u0, V0 = runTop, U1 = u1, V1 = v0 });
                        runTop = -1.0;
                    }
                }
                if (runTop >= 0)
                {
                    // A run still open after the last row reaches the top station, which is always
                    // 1.0 because rows starts with 0.0 and 1.0 and every station is clamped to
                    // 0..1.
                    result.Add(new UvRect { U0 = u0, V0 = runTop, U1 = u1, V1 = rows[rows.Count - 1] });
                }
            }
            return result;
        }

        /// <summary>
        /// <para>Split every wall that has openings. Called once before save.</para>
        /// </summary>
        public static int SplitAll()
        {
            var shells = new List<int>();
            int count = StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= count; shell++)
            {
                int type = StructuralModelAnalysisBridge.GetShellType(shell);
                // Only shell types 2 and 3 are split. The same pair is kept for the children and
                // checked again in FirstLivePiece.
                if (type != 2 && type != 3) continue;
                if (!WallOpeningStore.HasAnyForShell(shell)) continue;
                shells.Add(shell);
            }

            // Descending so removing a split shell never shifts the id of a
            // shell still to be processed.
            shells.Sort();
            shells.Reverse();

            int changed = 0;
            var splitHosts = new List<int>();
            for (int i = 0; i < shells.Count; i++)
            {
                // Each SplitOne removes one shell and appends its pieces. The appended pieces have
                // higher ids and are not in this list, so they are never split again.
                int made = SplitOne(shells[i]);
                if (made == 0) continue;
                changed += made;
                // Pieces recorded for hosts split earlier move down past the removed shell.
                for (int h = 0; h < splitHosts.Count; h++) ShiftPieces(splitHosts[h], shells[i]);
                foreach (var w in WallOpeningStore.ForShell(shells[i]))
                    if (w.HostId != 0 && !splitHosts.Contains(w.HostId)) splitHosts.Add(w.HostId);
            }

            if (changed > 0)
            {
                // Rebuild the joint-shell connections so the new wall pieces show as connected.
                try { StructuralModelMutationService.RebuildJointShellConnections(); } catch { }
                // Failures here are ignored so that a split that already succeeded is not undone
                // by a refresh error.
                try { Form1Modules.GetJointsConnectionsShells(); } catch { }
            }
            return changed;
        }

        /// <summary>
        /// <para>
        /// Split one wall shell into its solid pieces, record the host's corners and
        /// pieces, and remove the original shell. Returns the number of pieces created,
        /// or 0 when nothing was split.
        /// </para>
        /// </summary>
        private static int SplitOne(int shell)
        {
            double wx1, wy1, wz1, wx2, wy2, wz2, wx3, wy3, wz3, wx4, wy4, wz4;
            if (!WallOpeningGeometry.TryGetWallCorners(shell,
                out wx1, out wy1, out wz1, out wx2, out wy2, out wz2,
                out wx3, out wy3, out wz3, out wx4, out wy4, out wz4)) return 0;

            var openings = new List<WallOpening>();
            foreach (var w in WallOpeningStore.ForShell(shell)) openings.Add(w);
            if (openings.Count == 0) return 0;

            var rects = CollectSolidRectangles(openings);
            if (rects.Count == 0) return 0;
            // A single rectangle spanning the whole wall means no opening cut anything, for
            // example an opening of zero size. Nothing is split in that case.
            if (rects.Count == 1 && CoversAll(rects[0])) return 0;

            // Edge pins are captured before any child is created, while the host's four corner
            // joints are still the originals.
            var edges = CaptureEdgeShares(shell);
            var created = new List<int>();
            for (int i = 0; i < rects.Count; i++)
            {
                int child;
                if (!TryCreatePiece(shell, rects[i], edges, out child))
                {
                    AbortCreated(created);
                    return 0;
                }
                // A piece too small to create returns true with child 0. It is skipped, not
                // treated as a failure.
                if (child > 0) created.Add(child);
            }
            // When every piece was too small, the host is left untouched and not removed.
            if (created.Count == 0) return 0;

            // An existing host id is reused, so a re-split updates the same host record instead of
            // creating a new one.
            int hostId = 0;
            for (int i = 0; i < openings.Count; i++)
            {
                if (openings[i].HostId != 0)
                {
                    hostId = openings[i].HostId;
                    break;
                }
            }

            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            // The corners are read from the shell's current joints, not from the uv mapping. These
            // become the restore target for MergeHost and ResplitHost.
            if (!TryReadShellCorners(shell,
                out x1, out y1, out z1, out x2, out y2, out z2,
                out x3, out y3, out z3, out x4, out y4, out z4))
            {
                AbortCreated(created);
                return 0;
            }

            int host = WallOpeningStore.UpsertHost(hostId, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);
            for (int i = 0; i < WallOpeningStore.Items.Count; i++)
            {
                var w = WallOpeningStore.Items[i];
                // Openings on this shell are moved to the host, so later edits are found by host
                // id after the shell itself is gone.
                if (w.ShellIndex == shell || w.HostId == host) w.HostId = host;
            }

            // The host shell is removed only after all pieces exist. If removal fails, the pieces
            // are discarded and the original wall stays as it was.
            try { StructuralModelMutationService.RemoveShell(shell); }
            catch
            {
                AbortCreated(created);
                return 0;
            }

            // Pieces above the removed shell move down by one id.
            var pieces = new List<int>(created.Count);
            for (int i = 0; i < created.Count; i++)
                pieces.Add(created[i] > shell ? created[i] - 1 : created[i]);
            WallOpeningStore.SetHostPieces(host, pieces);
            return created.Count;
        }

        /// <summary>
        /// <para>
        /// Re-split one host after an opening changed. Removes the host's current
        /// split pieces, restores the first live piece to the full host rectangle,
        /// and splits it again. A host with no openings left collapses back to a
        /// single whole wall.
        /// </para>
        /// </summary>
        public static int ResplitHost(int hostId)
        {
            WallHost host;
            if (!WallOpeningStore.TryGetHost(hostId, out host)) return 0;

            var openings = new List<WallOpening>();
            foreach (var w in WallOpeningStore.ForHost(hostId)) openings.Add(w);
            if (openings.Count == 0)
            {
                MergeHost(hostId);
                RebuildLinks();
                return 0;
            }

            int parent = FirstLivePiece(host);
            if (parent < 1) return 0;

            // The parent is restored to the full wall before the others are removed, so SplitOne
            // sees a whole-wall shell with the host's original corners.
            if (!RetargetFullWall(parent, host)) return 0;

            // Every other piece of the host is a child and is recreated by SplitOne.
            foreach (var w in openings) w.ShellIndex = parent;

            var children = new List<int>();
            for (int i = 0; i < host.Pieces.Count; i++)
            {
                int p = host.Pieces[i];
                if (p == parent) continue;
                children.Add(p);
            }
            children.Sort();
            // Removal goes in descending order. The parent id is adjusted each time a
            // lower-numbered piece is removed below it.
            children.Reverse();
            for (int i = 0; i < children.Count; i++)
            {
                int p = children[i];
                if (p == parent) continue;
                try { StructuralModelMutationService.RemoveShell(p); }
                catch { return 0; }
                if (parent > p) parent--;
            }
            foreach (var w in openings) w.ShellIndex = parent;
            // The old piece list is cleared before SplitOne, which records the new pieces through
            // SetHostPieces.
            host.Pieces.Clear();

            int made = SplitOne(parent);
            RebuildLinks();
            // Prune the joints that no element references any more.
            try { StructuralModelMutationService.RemoveUnconnectedJoints(); } catch { }
            return made;
        }

        /// <summary>
        /// <para>
        /// Delete the selected openings. Affected hosts are re-solved so deleting
        /// the last opening puts the parent layout back to one ordinary wall piece.
        /// </para>
        /// </summary>
        public static bool DeleteSelectedOpenings()
        {
            var selected = new List<WallOpening>();
            for (int i = 0; i < WallOpeningStore.Items.Count; i++)
                if (WallOpeningStore.Items[i].Selected) selected.Add(WallOpeningStore.Items[i]);
            if (selected.Count == 0) return false;

            var hosts = new List<int>();
            for (int i = 0; i < selected.Count; i++)
            {
                WallOpeningStore.Remove(selected[i].Id);
                int host = selected[i].HostId;
                if (host != 0 && !hosts.Contains(host)) hosts.Add(host);
            }

            for (int h = 0; h < hosts.Count; h++)
            {
                bool any = false;
                foreach (var w in WallOpeningStore.ForHost(hosts[h])) { any = true; break; }
                if (!any) MergeHost(hosts[h]);
                else ResplitHost(hosts[h]);
            }
            RebuildLinks();
            return true;
        }

        /// <summary>
        /// <para>
        /// Undo a split for a host whose openings are all gone: remove the extra
        /// piece shells, point the first back at the host's original four corners,
        /// and forget the host.
        /// </para>
        /// </summary>
        public static bool MergeHost(int hostId)
        {
            WallHost host;
            if (!WallOpeningStore.TryGetHost(hostId, out host)) return false;

            int shell = FirstLivePiece(host);
            // If no piece is left alive, there is no shell to restore.
            if (shell < 1)
            {
                // The pieces were deleted already; just forget the record.
                WallOpeningStore.RemoveHost(hostId);
                return false;
            }

            if (!RetargetFullWall(shell, host)) return false;

            // Descending, so removing an extra shell never shifts the id of the next
            // one still to go.
            var extras = new List<int>();
            for (int i = 0; i < host.Pieces.Count; i++)
                if (host.Pieces[i] != shell) extras.Add(host.Pieces[i]);
            extras.Sort();
            extras.Reverse();
            for (int i = 0; i < extras.Count; i++)
            {
                int p = extras[i];
                try { StructuralModelMutationService.RemoveShell(p); }
                catch { return false; }
                // Each removal below the kept shell lowers its id by one. The shell id is not used
                // after this loop, but the count stays correct.
                if (shell > p) shell--;
            }

            WallOpeningStore.RemoveHost(hostId);
            RebuildLinks();
            try { StructuralModelMutationService.RemoveUnconnectedJoints(); } catch { }
            return true;
        }

        private static void ShiftPieces(int hostId, int removed)
        {
            WallHost host;
            if (!WallOpeningStore.TryGetHost(hostId, out host) || host == null) return;
            var pieces = new List<int>(host.Pieces.Count);
            for (int i = 0; i < host.Pieces.Count; i++)
            {
                int p = host.Pieces[i];
                pieces.Add(p > removed ? p - 1 : p);
            }
            WallOpeningStore.SetHostPieces(hostId, pieces);
        }

        private static void RebuildLinks()
        {
            try { StructuralModelMutationService.RebuildJointShellConnections(); } catch { }
            try { Form1Modules.GetJointsConnectionsShells(); } catch { }
        }

        private static int FirstLivePiece(WallHost host)
        {
            if (host == null) return 0;
            for (int i = 0; i < host.Pieces.Count; i++)
            {
                int p = host.Pieces[i];
                int t = StructuralModelAnalysisBridge.GetShellType(p);
                // A piece id that no longer names a wall shell is skipped. For example, a piece
                // deleted elsewhere can leave its stale id in the list.
                if (p > 0 && (t == 2 || t == 3)) return p;
            }
            return 0;
        }

        /// <summary>
        /// <para>
        /// Point a shell back at joints on the host quad's own corners: wires the
        /// four corners, recalculates the shell's properties and commits it. Used
        /// both to restore the parent before a host is re-split and to collapse a
        /// host back to one shell when its last opening is removed.
        /// </para>
        /// </summary>
        private static bool RetargetFullWall(int shell, WallHost host)
        {
            int j1 = EnsureJoint(host.X1, host.Y1, host.Z1);
            int j2 = EnsureJoint(host.X2, host.Y2, host.Z2);
            int j3 = EnsureJoint(host.X3, host.Y3, host.Z3);
            int j4 = EnsureJoint(host.X4, host.Y4, host.Z4);
            // A restore is refused when two corners snap to the same joint, because that would
            // collapse the quad.
            if (!(j1 >= 1 && j2 >= 1 && j3 >= 1 && j4 >= 1) ||
                !Distinct(j1, j2, j3, j4)) return false;

            StructuralModelAnalysisBridge.SetShellPointNumbers(shell, 4);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 1, j1);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 2, j2);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 3, j3);
            StructuralModelAnalysisBridge.SetShellJointNo(shell, 4, j4);
            try { AmsDraw.CalculatePropertiesShell(shell); } catch { }
            StructuralModelMutationService.CommitShell(shell);
            return true;
        }

        private static bool TryReadShellCorners(int shell,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2,
            out double x3, out double y3, out double z3,
            out double x4, out double y4, out double z4)
        {
            z4 = y4 = x4 = z3 = y3 = x3 = z2 = y2 = x2 = z1 = y1 = x1 = 0.0;

            int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
            int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
            int j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
            int j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);
            if (!(j1 >= 1 && j2 >= 1 && j3 >= 1 && j4 >= 1)) return false;

            x1 = StructuralModelAnalysisBridge.GetX(j1); y1 = StructuralModelAnalysisBridge.GetY(j1); z1 = StructuralModelAnalysisBridge.GetZ(j1);
            x2 = StructuralModelAnalysisBridge.GetX(j2); y2 = StructuralModelAnalysisBridge.GetY(j2); z2 = StructuralModelAnalysisBridge.GetZ(j2);
            x3 = StructuralModelAnalysisBridge.GetX(j3); y3 = StructuralModelAnalysisBridge.GetY(j3); z3 = StructuralModelAnalysisBridge.GetZ(j3);
            x4 = StructuralModelAnalysisBridge.GetX(j4); y4 = StructuralModelAnalysisBridge.GetY(j4); z4 = StructuralModelAnalysisBridge.GetZ(j4);
            return true;
        }

        /// <summary>
        /// <para>
        /// Create one child piece in rectangle (u0..u1, v0..v1): geometry drawn from
        /// <see cref="WallOpeningGeometry.CornerAms"/>, assignments and loads copied
        /// from the source via <see cref="CopyAssignments"/>. Returns true with no
        /// child for a piece too small to create, and false (child destroyed) when
        /// its corners do not resolve to four distinct joints.
        /// </para>
        /// </summary>
        private static bool TryCreatePiece(int source, UvRect rect, EdgeShare[] edges, out int child)
        {
            child = 0;
            double u0 = rect.U0, u1 = rect.U1, v0 = rect.V0, v1 = rect.V1;
            // Degenerate uv spans are treated as "too small", not as failures. The caller then
            // skips them without aborting the split.
            if (u1 - u0 < StationTol || v1 - v0 < StationTol) return true;

            double ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz;
            // The corners are taken in the order (u0,v1), (u0,v0), (u1,v0), (u1,v1). They are
            // wired as joints 1..4 in this order, so the winding follows this sequence.
            WallOpeningGeometry.CornerAms(source, u0, v1, out ax, out ay, out az);
            WallOpeningGeometry.CornerAms(source, u0, v0, out bx, out by, out bz);
            WallOpeningGeometry.CornerAms(source, u1, v0, out cx, out cy, out cz);
            WallOpeningGeometry.CornerAms(source, u1, v1, out dx, out dy, out dz);

            // Edge lengths are checked in model units after mapping. A thin uv strip on a large
            // wall can still pass, while one on a small wall is skipped.
            if (Dist(bx, by, bz, cx, cy, cz) < MinEdge) return true;
            if (Dist(bx, by, bz, ax, ay, az) < MinEdge) return true;

            // From here on, any failure must abort the child so that no half-built shell remains.
            if (!StructuralModelMutationService.TryBeginShell(out child)) return false;
            try
            {
                // Assignments are copied first. The type, point count and joints that follow then
                // override whatever the copy set.
                CopyAssignments(source, child);
                StructuralModelAnalysisBridge.SetShellType(child, StructuralModelAnalysisBridge.GetShellType(source) == 3 ? 3 : 2);
                StructuralModelAnalysisBridge.SetShellPointNumbers(child, 4);
                StructuralModelAnalysisBridge.SetShellVisible(child, 0);
                StructuralModelAnalysisBridge.SetShellSelected(child, 0);

                int j1 = EnsureJoint(ax, ay, az, edges);
                int j2 = EnsureJoint(bx, by, bz, edges);
                int j3 = EnsureJoint(cx, cy, cz, edges);
                int j4 = EnsureJoint(dx, dy, dz, edges);
                if (!(j1 >= 1 && j2 >= 1 && j3 >= 1 && j4 >= 1) ||
                    !Distinct(j1, j2, j3, j4))
                {
                    StructuralModelMutationService.AbortShell(child);
                    child = 0;
                    return false;
                }
                StructuralModelAnalysisBridge.SetShellJointNo(child, 1, j1);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 2, j2);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 3, j3);
                StructuralModelAnalysisBridge.SetShellJointNo(child, 4, j4);
                for (int e = 1; e <= 4; e++) StructuralModelAnalysisBridge.SetShellSelectedLine(child, e, 0);

                // Register the connections directly so the child's joints tie to it
                // without waiting for the next analysis run.
                StructuralModelMutationService.RegisterShellConnection(j1, child);
                StructuralModelMutationService.RegisterShellConnection(j2, child);
                StructuralModelMutationService.RegisterShellConnection(j3, child);
                StructuralModelMutationService.RegisterShellConnection(j4, child);

                // Recalculate once its corners are in place.
                try { AmsDraw.CalculatePropertiesShell(child); } catch { }

                StructuralModelMutationService.CommitShell(child);
                return true;
            }
            catch
            {
                try { StructuralModelMutationService.AbortShell(child); } catch { }
                child = 0;
                return false;
            }
        }

        /// <summary>
        /// <para>
        /// Copy the source wall's assignments onto the child: name, material,
        /// section, thickness, local-axis angle, pier label, edge releases, group,
        /// dimensions, ribs, mesh, modifiers, and every load row for row.
        /// </para>
        /// </summary>
        private static void CopyAssignments(int source, int dest)
        {
            StructuralShellElement src;
            if (!ShellStoreAccess.TryGetShell(source, out src) || src == null) return;
            StructuralShellElement dst;
            if (!ShellStoreAccess.TryGetShell(dest, out dst) || dst == null) return;

            dst.Name = src.Name ?? string.Empty;
            dst.SectionIndex = src.SectionIndex;
            dst.MaterialIndex = src.MaterialIndex;
            dst.MaterialName = src.MaterialName ?? string.Empty;
            dst.Thickness = src.Thickness;
            dst.RotationAngle = src.RotationAngle;
            dst.PierLabel = src.PierLabel ?? string.Empty;
            // The edge releases are cloned, not shared, so editing one piece's releases does not
            // change its siblings.
            dst.EdgeReleases = ShellEdgeReleaseStore.CloneList(src.EdgeReleases);
            dst.GroupIndex = src.GroupIndex;

            dst.DX = src.DX;
            dst.DY = src.DY;
            dst.DZ = src.DZ;
            dst.RibsD1 = src.RibsD1;
            dst.RibsD2 = src.RibsD2;
            dst.GroupInIndices = src.GroupInIndices == null
                ? new List<int>() : new List<int>(src.GroupInIndices);
            dst.LegacyType = src.LegacyType == 3 ? 3 : 2;
            dst.Type = ShellType.Wall;

            if (src.Mesh != null)
            {
                dst.Mesh = new StructuralShellMeshOptions
                {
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
                    NumberOfMeshLinesY = src.Mesh.NumberOfMeshLinesY
                };
            }
            if (src.Modifiers != null)
            {
                dst.Modifiers = new StructuralShellModifiers
                {
                    F11 = src.Modifiers.F11,
                    F22 = src.Modifiers.F22,
                    F12 = src.Modifiers.F12,
                    M11 = src.Modifiers.M11,
                    M22 = src.Modifiers.M22,
                    M12 = src.Modifiers.M12,
                    V13 = src.Modifiers.V13,
                    V23 = src.Modifiers.V23,
                    Mass = src.Modifiers.Mass,
                    Weight = src.Modifiers.Weight
                };
            }
            // The load list is always replaced, so a child never keeps loads from its own
            // creation. Null rows in the source are dropped.
            dst.Loads = new List<StructuralShellLoad>();
            if (src.Loads != null)
            {
                for (int i = 0; i < src.Loads.Count; i++)
                {
                    var l = src.Loads[i];
                    if (l == null) continue;
                    dst.Loads.Add(new StructuralShellLoad
                    {
                        PatternIndex = l.PatternIndex,
                        LoadType = l.LoadType,
                        Direction = l.Direction,
                        Uniform = l.Uniform,
                        A = l.A, B = l.B, C = l.C, D = l.D,
                        Restriction = l.Restriction
                    });
                }
            }
        }

        private static int EnsureJoint(double x, double y, double z, EdgeShare[] edges = null)
        {
            int jointNo;
            bool created;
            double oX, oY, oZ;
            // The 0.01 snap tolerance lets neighbouring pieces reuse the same joint at shared
            // corners, which keeps the pieces connected.
            if (!StructuralModelMutationService.FindOrCreateJoint(x, y, z, out jointNo, out created, out oX, out oY, out oZ, null, 0.01))
                return 0;
            // Defaults and edge pins are applied only to newly created joints. An existing joint
            // keeps its own loads and restraints.
            if (created)
            {
                try { StructuralModelAnalysisBridge.ClearAllJointLoads(jointNo); } catch { }
                try { StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(jointNo, z, 1, 1, 1, 0, 0, 0); } catch { }
                ApplyEdgeShare(jointNo, x, y, z, edges);
                try { StructuralModelMutationService.NotifyLegacyJointCreated(jointNo); } catch { }
            }
            return jointNo;
        }

        private static void AbortCreated(List<int> created)
        {
            // Pieces are aborted newest first, the reverse of their creation order.
            for (int i = created.Count - 1; i >= 0; i--)
                try { StructuralModelMutationService.AbortShell(created[i]); } catch { }
            created.Clear();
        }

        private static bool CoversAll(UvRect r)
        {
            return r.U0 <= StationTol && r.V0 <= StationTol &&
                   r.U1 >= 1.0 - StationTol && r.V1 >= 1.0 - StationTol;
        }

        private static bool Distinct(int a, int b, int c, int d)
        {
            return a != b && a != c && a != d && b != c && b != d && c != d;
        }

        private static double Dist(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static bool Inside(IList<WallOpening> openings, double u, double v)
        {
            if (openings == null) return false;
            for (int i = 0; i < openings.Count; i++)
            {
                var w = openings[i];
                double wU0 = Math.Min(w.U0, w.U1), wU1 = Math.Max(w.U0, w.U1);
                double wV0 = Math.Min(w.V0, w.V1), wV1 = Math.Max(w.V0, w.V1);
                // The bounds are shrunk by InsideTol, so a cell centre lying exactly on an opening
                // edge counts as solid, not inside.
                if (u > wU0 + InsideTol && u < wU1 - InsideTol &&
                    v > wV0 + InsideTol && v < wV1 - InsideTol) return true;
            }
            return false;
        }

        private static void AddStation(List<double> list, double s)
        {
            // Openings that extend past the wall are clamped to the wall edge, so no station ever
            // falls outside 0..1.
            if (s < 0.0) s = 0.0;
            if (s > 1.0) s = 1.0;
            // Values within StationTol of an existing station are dropped. Near-equal edges from
            // two openings therefore share one grid line.
            for (int i = 0; i < list.Count; i++) if (Math.Abs(list[i] - s) <= StationTol) return;
            list.Add(s);
        }

        private static void Dedup(List<double> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
                if (list[i] - list[i - 1] <= StationTol) list.RemoveAt(i);
        }

        private sealed class EdgeShare
        {
            public double Ax, Ay, Az, Bx, By, Bz;
            public int X, Y, Z, Rx, Ry, Rz;
        }

        /// <summary>
        /// <para>
        /// For every edge whose two endpoint joints BOTH sit in local axes mode 0,
        /// capture which directions both endpoints pin, so that
        /// <see cref="ApplyEdgeShare"/> can restore those pins to new child joints
        /// lying on that edge. Returns null when the wall has no mesh edge
        /// restraint or no edge pins anything.
        /// </para>
        /// </summary>
        private static EdgeShare[] CaptureEdgeShares(int shell)
        {
            // Edge pins are copied only when the wall has mesh edge restraint enabled. Otherwise
            // new joints get just the story default restraints.
            if (StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(shell) == 0) return null;

            var pt = new int[5];
            for (int p = 1; p <= 4; p++) pt[p] = StructuralModelAnalysisBridge.GetShellJointNo(shell, p);
            var ring = new[,] { { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 1 } };

            var list = new List<EdgeShare>();
            for (int e = 0; e < 4; e++)
            {
                int a = pt[ring[e, 0]], b = pt[ring[e, 1]];
                if (a < 1 || b < 1) continue;
                if (StructuralModelAnalysisBridge.GetLocalAxesMode(a) != 0 ||
                    StructuralModelAnalysisBridge.GetLocalAxesMode(b) != 0) continue;

                int x = Shared(StructuralModelAnalysisBridge.GetFixX(a), StructuralModelAnalysisBridge.GetFixX(b));
                int y = Shared(StructuralModelAnalysisBridge.GetFixY(a), StructuralModelAnalysisBridge.GetFixY(b));
                int z = Shared(StructuralModelAnalysisBridge.GetFixZ(a), StructuralModelAnalysisBridge.GetFixZ(b));
                int rx = Shared(StructuralModelAnalysisBridge.GetFixRx(a), StructuralModelAnalysisBridge.GetFixRx(b));
                int ry = Shared(StructuralModelAnalysisBridge.GetFixRy(a), StructuralModelAnalysisBridge.GetFixRy(b));
                int rz = Shared(StructuralModelAnalysisBridge.GetFixRz(a), StructuralModelAnalysisBridge.GetFixRz(b));
                // An edge where the two ends share no pinned direction adds nothing and is left
                // out.
                if (x + y + z + rx + ry + rz == 0) continue;

                list.Add(new EdgeShare
                {
                    Ax = StructuralModelAnalysisBridge.GetX(a), Ay = StructuralModelAnalysisBridge.GetY(a), Az = StructuralModelAnalysisBridge.GetZ(a),
                    Bx = StructuralModelAnalysisBridge.GetX(b), By = StructuralModelAnalysisBridge.GetY(b), Bz = StructuralModelAnalysisBridge.GetZ(b),
                    X = x, Y = y, Z = z, Rx = rx, Ry = ry, Rz = rz
                });
            }
            return list.Count == 0 ? null : list.ToArray();
        }

        private static int Shared(int a, int b)
        {
            // A direction counts only when both ends pin it. For example, an edge with one fixed
            // end and one free end passes no pin to the joints between them.
            return (a == 1 && b == 1) ? 1 : 0;
        }

        /// <summary>
        /// <para>
        /// Mirror the shared edge's pins onto a newly created child joint that
        /// sits on that edge. Skipped for a joint in any non-zero local axes mode,
        /// where setting the flags would pin the wrong direction.
        /// </para>
        /// </summary>
        private static void ApplyEdgeShare(int joint, double x, double y, double z, EdgeShare[] edges)
        {
            if (joint < 1 || edges == null) return;
            if (StructuralModelAnalysisBridge.GetLocalAxesMode(joint) != 0) return;
            for (int i = 0; i < edges.Length; i++)
            {
                EdgeShare s = edges[i];
                // A joint near several edges, such as a host corner, takes the union of the pins
                // from every edge it lies on.
                if (!PointOnSegment(x, y, z, s.Ax, s.Ay, s.Az, s.Bx, s.By, s.Bz, 0.01)) continue;
                if (s.X == 1) StructuralModelAnalysisBridge.SetFixX(joint, 1);
                if (s.Y == 1) StructuralModelAnalysisBridge.SetFixY(joint, 1);
                if (s.Z == 1) StructuralModelAnalysisBridge.SetFixZ(joint, 1);
                if (s.Rx == 1) StructuralModelAnalysisBridge.SetFixRx(joint, 1);
                if (s.Ry == 1) StructuralModelAnalysisBridge.SetFixRy(joint, 1);
                if (s.Rz == 1) StructuralModelAnalysisBridge.SetFixRz(joint, 1);
            }
        }

        /// <summary>
        /// <para>True when (x,y,z) lies on the segment within <paramref name="tol"/>.</para>
        /// </summary>
        private static bool PointOnSegment(double x, double y, double z,
            double ax, double ay, double az, double bx, double by, double bz, double tol)
        {
            double sx = bx - ax, sy = by - ay, sz = bz - az;
            double len2 = sx * sx + sy * sy + sz * sz;
            // An edge whose ends coincide has no direction, so it is ignored instead of dividing
            // by zero.
            if (len2 < 1e-18) return false;
            double t = ((x - ax) * sx + (y - ay) * sy + (z - az) * sz) / len2;
            // The projection is clamped to the segment, so points beyond either end are measured
            // to the nearest endpoint.
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            double px = ax + t * sx, py = ay + t * sy, pz = az + t * sz;
            double ex = x - px, ey = y - py, ez = z - pz;
            return ex * ex + ey * ey + ez * ez <= tol * tol;
        }
    }
#endregion
}
