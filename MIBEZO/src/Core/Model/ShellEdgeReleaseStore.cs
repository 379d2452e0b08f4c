/*
 * Reads and writes per-edge release records kept in each shell's EdgeReleases list, addressed by
 * one-based edge index. The list may be shorter than the shell's edge count or hold null slots, so
 * lookups treat a missing or null slot as no release. EnsureRelease grows the list on demand, and
 * SetRelease either copies fields into the record it returns or clears the edge when nothing is
 * released. Write saves only the edges that have a release. TryRead clears every shell first and
 * then loads those records, skipping any that do not fit the current shells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Shell kenar bırakmaları API'si.
    /// Edge indeksi 1..PointNumber arası shell kenarını işaret eder (kenar i = [P_i -- P_i+1]).
    /// </summary>
    public static class ShellEdgeReleaseStore
    {
        public const string Marker = "SHELLEDGERELEASES";

        public static void ClearAll()
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int sno = 1; sno <= n; sno++)
                ClearShell(sno);
        }

        /// <summary>
        /// The list is emptied rather than set to null, so later EnsureRelease calls reuse it.
        /// </summary>
        public static void ClearShell(int shellIndex)
        {
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return;
            if (s.EdgeReleases != null)
                s.EdgeReleases.Clear();
        }

        public static void ClearEdge(int shellIndex, int edgeIndex)
        {
            // The record stays in its slot and only has Clear called on it; edges with no record
            // are left alone.
            if (!TryGetRelease(shellIndex, edgeIndex, out var r) || r == null) return;
            r.Clear();
        }

        public static bool HasEdgeRelease(int shellIndex, int edgeIndex)
        {
            // This is false for a missing shell, an out-of-range edge, a null slot, or a record
            // whose HasAnyRelease is false.
            return TryGetRelease(shellIndex, edgeIndex, out var r) && r != null && r.HasAnyRelease;
        }

        public static bool ShellHasAnyRelease(int shellIndex)
        {
            return CountReleasedEdges(shellIndex) > 0;
        }

        public static int CountReleasedEdges(int shellIndex)
        {
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return 0;
            if (s.EdgeReleases == null) return 0;
            int cnt = 0;
            // Null slots and records without any release are not counted; ShellHasAnyRelease
            // relies on this count.
            for (int i = 0; i < s.EdgeReleases.Count; i++)
            {
                var r = s.EdgeReleases[i];
                if (r != null && r.HasAnyRelease) cnt++;
            }
            return cnt;
        }

        public static bool TryGetRelease(int shellIndex, int edgeIndex, out StructuralShellEdgeRelease release)
        {
            release = null;
            if (edgeIndex < 1) return false;
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return false;
            if (s.EdgeReleases == null || edgeIndex > s.EdgeReleases.Count) return false;
            // Edge 1 maps to slot 0. With two slots, edge 3 fails the check above and returns
            // false.
            release = s.EdgeReleases[edgeIndex - 1];
            return release != null;
        }

        public static StructuralShellEdgeRelease EnsureRelease(int shellIndex, int edgeIndex)
        {
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return null;
            if (edgeIndex < 1) return null;
            if (s.EdgeReleases == null)
                s.EdgeReleases = new List<StructuralShellEdgeRelease>();
            // The list is padded with null slots up to the requested edge. For example, a list of
            // 1 with edgeIndex 4 gets three nulls, and slot 3 then receives a new Connected()
            // record. The index is not checked against the shell's point count.
            while (s.EdgeReleases.Count < edgeIndex)
                s.EdgeReleases.Add(null);
            // An existing record is returned unchanged, so repeated calls give the same object.
            if (s.EdgeReleases[edgeIndex - 1] == null)
                s.EdgeReleases[edgeIndex - 1] = StructuralShellEdgeRelease.Connected();
            return s.EdgeReleases[edgeIndex - 1];
        }

        public static void SetRelease(int shellIndex, int edgeIndex, StructuralShellEdgeRelease value)
        {
            // A null or fully connected value clears the edge instead of creating slots, and the
            // value object itself is never stored, so the caller may reuse it.
            if (value == null || !value.HasAnyRelease)
            {
                ClearEdge(shellIndex, edgeIndex);
                return;
            }
            var target = EnsureRelease(shellIndex, edgeIndex);
            if (target == null) return;
            // Field-level copy so downstream cached references (if any) keep aliasing.
            target.V1 = value.V1;
            target.F2 = value.F2;
            target.V3 = value.V3;
            target.M1 = value.M1;
            target.M2 = value.M2;
        }

        public static List<StructuralShellEdgeRelease> CloneList(List<StructuralShellEdgeRelease> source)
        {
            // A null source yields an empty list. Null slots are kept as null so that edge
            // positions stay aligned.
            if (source == null) return new List<StructuralShellEdgeRelease>();
            var res = new List<StructuralShellEdgeRelease>(source.Count);
            for (int i = 0; i < source.Count; i++)
                res.Add(source[i] == null ? null : source[i].Clone());
            return res;
        }

        public static void Write(StreamWriter writer)
        {
            // Layout: the marker, the shell count, and then for each shell the number of released
            // edges followed by six lines per edge: the edge index, V1, F2, V3, M1, M2.
            writer.WriteLine(Marker);
            int n = StructuralModelAnalysisBridge.GetShellCount();
            writer.WriteLine(n.ToString(CultureInfo.InvariantCulture));
            for (int sno = 1; sno <= n; sno++)
            {
                // Her shell için yalnızca release olan kenarlar yazılır.
                var nzIndices = new List<int>();
                // The edge count is taken as the shell's point count, because edge i runs from
                // point i to the next point.
                int nEdges = StructuralModelAnalysisBridge.GetShellPointNumbers(sno);
                for (int e = 1; e <= nEdges; e++)
                {
                    if (HasEdgeRelease(sno, e))
                        nzIndices.Add(e);
                }
                writer.WriteLine(nzIndices.Count.ToString(CultureInfo.InvariantCulture));
                for (int q = 0; q < nzIndices.Count; q++)
                {
                    int ei = nzIndices[q];
                    // r is not null here because HasEdgeRelease has just confirmed this edge.
                    TryGetRelease(sno, ei, out var r);
                    writer.WriteLine(ei.ToString(CultureInfo.InvariantCulture));
                    writer.WriteLine(Fmt(r.V1));
                    writer.WriteLine(Fmt(r.F2));
                    writer.WriteLine(Fmt(r.V3));
                    writer.WriteLine(Fmt(r.M1));
                    writer.WriteLine(Fmt(r.M2));
                }
            }
        }

        public static bool TryRead(string line, StreamReader reader)
        {
            if (line != Marker) return false;
            // Clearing first means shells with no records in the file end up with no releases.
            ClearAll();
            int shellN = int.Parse(reader.ReadLine() ?? "0", CultureInfo.InvariantCulture);
            int expected = StructuralModelAnalysisBridge.GetShellCount();
            for (int sno = 1; sno <= shellN; sno++)
            {
                int cnt = int.Parse(reader.ReadLine() ?? "0", CultureInfo.InvariantCulture);
                for (int q = 0; q < cnt; q++)
                {
                    int ei = int.Parse(reader.ReadLine() ?? "0", CultureInfo.InvariantCulture);
                    // All six lines of a record are read before any check, so a skipped record
                    // never puts the stream out of step.
                    double v1 = Parse(reader.ReadLine());
                    double f2 = Parse(reader.ReadLine());
                    double v3 = Parse(reader.ReadLine());
                    double m1 = Parse(reader.ReadLine());
                    double m2 = Parse(reader.ReadLine());
                    // Records for shells beyond the current shell count, or for edges outside 1 to
                    // the shell's point count, are dropped.
                    if (sno > expected || ei < 1) continue;
                    if (ei > StructuralModelAnalysisBridge.GetShellPointNumbers(sno)) continue;
                    var target = new StructuralShellEdgeRelease
                    {
                        V1 = v1,
                        F2 = f2,
                        V3 = v3,
                        M1 = m1,
                        M2 = m2
                    };
                    // Records whose values amount to no release end up clearing the edge inside
                    // SetRelease.
                    SetRelease(sno, ei, target);
                }
            }
            return true;
        }

        /// <summary>
        /// The "R" format with the invariant culture lets Parse recover the same double value.
        /// </summary>
        private static string Fmt(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        private static double Parse(string s)
        {
            // A missing or unparseable value becomes -1.
            if (string.IsNullOrEmpty(s)) return -1;
            double r;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : -1;
        }
    }
}
