/*
 * Turns recovered wall-shell corner forces into pier section resultants (P, V2, V3, T, M2, M3)
 * along each pier's height. Build walks the 1-based shell mesh and keeps wall elements that have
 * at least four points, mostly vertical local 2 axes and a pier label. TrySample reduces each kept
 * element to a Sample with averaged forces, an F22 gradient and per-edge values. Integrate groups
 * a pier's samples into horizontal cuts, and IntegrateCut reduces each cut about its own centroid
 * into a Station. StoryLevelStations later re-cuts a finished Diagram at story elevations using
 * the samples it keeps. Stations are held top-down, with index 0 the highest.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Pier section forces integrated from the recovered corner forces of wall shells.
    /// Wall elements are grouped by pier label; each group is cut at its element levels
    /// and every cut is reduced to axial, shear, torsion and moment resultants about the
    /// cut's own centroid.
    /// </summary>
    public static class PierSectionForces
    {
        /// <summary>
        /// Resultants at one elevation; IsEnd marks copies made by CopyAt at the pier's extreme
        /// edges, which StoryLevelStations leaves out when it interpolates.
        /// </summary>
        public sealed class Station
        {
            public double Z, P, V2, V3, T, M2, M3;
            public bool IsEnd;
        }

        /// <summary>
        /// Upper is the section just above the level and Lower the one just below; Lower stays null
        /// at the pier's top or bottom, or when only one side yields a station.
        /// </summary>
        public sealed class StoryLevelStation
        {
            public double Z;
            public Station Upper;
            public Station Lower;
        }

        /// <summary>
        /// Cuts a pier diagram at the story levels that lie within its height. Where elements
        /// meet exactly at a level, their edge values are integrated on both sides of the cut;
        /// otherwise the nearest stations above and below are interpolated.
        /// </summary>
        /// <param name="d">Pier diagram, or null.</param>
        /// <param name="levels">Story elevations, in ETABS units.</param>
        public static List<StoryLevelStation> StoryLevelStations(Diagram d, IList<double> levels)
        {
            // An empty list comes back for a null diagram, fewer than two stations or no levels.
            var result = new List<StoryLevelStation>();
            if (d == null || d.Stations == null || d.Stations.Length < 2 || levels == null)
                return result;

            var stations = d.Stations;
            // Stations are sorted by descending Z, so the first is the top and the last is the
            // bottom.
            double zTop = stations[0].Z, zBot = stations[stations.Length - 1].Z;
            var target = new List<double>();
            for (int i = 0; i < levels.Count; i++)
            {
                double z = levels[i];
                // Levels up to 0.01 outside the pier are still kept; a level within 0.01 of one
                // already taken is dropped, so 3.0 then 3.005 keeps only 3.0.
                if (z < zBot - 0.01 || z > zTop + 0.01) continue;
                bool duplicate = false;
                for (int j = 0; j < target.Count; j++)
                    if (Math.Abs(target[j] - z) < 0.01) { duplicate = true; break; }
                if (!duplicate) target.Add(z);
            }
            // Descending order makes the result run top to bottom, like Stations.
            target.Sort((a, b) => b.CompareTo(a));

            for (int i = 0; i < target.Count; i++)
            {
                double zb = target[i];
                // A level at the pier's top or bottom takes that end station as Upper and has no
                // Lower.
                if (Math.Abs(zb - zTop) <= 0.01)
                    result.Add(new StoryLevelStation { Z = zTop, Upper = stations[0] });
                else if (Math.Abs(zb - zBot) <= 0.01)
                    result.Add(new StoryLevelStation { Z = zBot, Upper = stations[stations.Length - 1] });
                else
                {
                    // up gathers elements that start at this level (section above the cut); down
                    // gathers elements that end at it (section below).
                    Cut up = new Cut { Z = zb }, down = new Cut { Z = zb };

                    // Elements whose bottom or top edge lies on this level.
                    if (d.Samples != null)
                    {
                        for (int si = 0; si < d.Samples.Count; si++)
                        {
                            Sample s = d.Samples[si];
                            if (!s.HasEdges) continue;
                            // The 0.001 match is tighter than the 0.01 used for levels; AtEdge
                            // swaps in that edge's averaged corner values and sets the sample's Z
                            // to the level.
                            if (Math.Abs(s.ZLo - zb) < 0.001) up.Items.Add(AtEdge(s, false, zb));
                            else if (Math.Abs(s.ZHi - zb) < 0.001) down.Items.Add(AtEdge(s, true, zb));
                        }
                    }

                    // Both sides must have edge samples; a level that falls inside elements, or
                    // has edges on one side only, drops to the interpolation below.
                    if (up.Items.Count > 0 && down.Items.Count > 0)
                    {
                        // IntegrateCut sets Z to the length-weighted mean sample Z, so it is
                        // overwritten with the exact level.
                        var us = IntegrateCut(up, d.E2x, d.E2y, d.E3x, d.E3y); us.Z = zb;
                        var ls = IntegrateCut(down, d.E2x, d.E2y, d.E3x, d.E3y); ls.Z = zb;
                        result.Add(new StoryLevelStation { Z = zb, Upper = us, Lower = ls });
                        continue;
                    }

                    var above = new List<Station>();
                    var below = new List<Station>();
                    // Walking from the bottom of the descending array makes above[0] the nearest
                    // station above zb; the walk from the top makes below[0] the nearest below.
                    for (int j = stations.Length - 1; j >= 0; j--)
                        if (!stations[j].IsEnd && stations[j].Z > zb) above.Add(stations[j]);
                    for (int j = 0; j < stations.Length; j++)
                        if (!stations[j].IsEnd && stations[j].Z < zb) below.Add(stations[j]);
                    // With two stations on one side the line through them is extended to zb: above
                    // at Z 4 and 6 with zb 3 gives f = (3-4)/(6-4) = -0.5. A single station is
                    // used unchanged.
                    Station us2 = above.Count >= 2 ? LerpStation(above[0], above[1], zb) : (above.Count == 1 ? above[0] : null);
                    Station ls2 = below.Count >= 2 ? LerpStation(below[0], below[1], zb) : (below.Count == 1 ? below[0] : null);
                    // A level with no usable station on either side gives no entry.
                    if (us2 == null && ls2 == null) continue;
                    // When only one side exists, its station goes into Upper even if it came from
                    // below.
                    if (us2 == null) result.Add(new StoryLevelStation { Z = zb, Upper = ls2 });
                    else if (ls2 == null) result.Add(new StoryLevelStation { Z = zb, Upper = us2 });
                    else result.Add(new StoryLevelStation { Z = zb, Upper = us2, Lower = ls2 });
                }
            }
            return result;
        }

        /// <summary>
        /// Each component varies linearly with z; f is 0 when the two stations share a Z, returning
        /// a's values, and f outside 0..1 extends beyond them.
        /// </summary>
        private static Station LerpStation(Station a, Station b, double z)
        {
            double dz = b.Z - a.Z, f = Math.Abs(dz) < 1e-12 ? 0 : (z - a.Z) / dz;
            return new Station
            {
                Z = z,
                P = a.P + f * (b.P - a.P), V2 = a.V2 + f * (b.V2 - a.V2), V3 = a.V3 + f * (b.V3 - a.V3),
                T = a.T + f * (b.T - a.T), M2 = a.M2 + f * (b.M2 - a.M2), M3 = a.M3 + f * (b.M3- a.M3)
            };
        }

        /// <summary>
        /// One pier's integrated result, with the plan axes and geometry used to build its
        /// stations.
        /// </summary>
        public sealed class Diagram
        {
            public string Name;
            /// <summary>Length-weighted plan centroid of the pier's shell samples.</summary>
            public double Cx, Cy;
            /// <summary>Unit plan vector along the wall.</summary>
            public double E2x, E2y;
            /// <summary>Unit plan vector normal to the wall.</summary>
            public double E3x, E3y;
            /// <summary>
            /// Sorted by descending Z, including IsEnd copies at ZBot or ZTop when those lie more
            /// than 0.01 beyond the outer cuts.
            /// </summary>
            public Station[] Stations;
            /// <summary>
            /// The pier's samples in ascending Z, kept so StoryLevelStations can rebuild cuts at
            /// element edges.
            /// </summary>
            internal List<Sample> Samples;
            /// <summary>
            /// Plan extent along E2 covered by the samples, each widened by half its Ds on both
            /// sides.
            /// </summary>
            public double Lw;
            /// <summary>
            /// Thickness and MaterialIndex come from the first wall shell in the group whose
            /// properties could be read.
            /// </summary>
            public double Thickness;
            public int MaterialIndex;
            /// <summary>
            /// Lowest ZLo and highest ZHi over all samples.
            /// </summary>
            public double ZBot, ZTop;

            /// <summary>
            /// index selects a station in Stations; component uses the codes below.
            /// </summary>
            public double Value(int component, int index) { return ComponentValue(Stations[index], component); }
        }

        // Diagram component codes; 71 and 72 select the in-plane shear and moment.
        public const int CompAxial = 1, CompShear22 = 2, CompShear33 = 3, CompMoment22 = 4,
                         CompMoment33 = 5, CompTorsion = 6, CompInplaneShear = 71,
                         CompInplaneMoment = 72;

        /// <summary>
        /// Any nonzero value of the global pier flag counts as a request.
        /// </summary>
        public static bool DiagramsRequested() { return Myglobals.DiagramIncludePiers != 0; }

        /// <summary>Maps the selected diagram component to a pier force component.</summary>
        public static int FrameComponent() {
            // Codes 71 and 72 map to the V2 and M3 codes; any other value passes through
            // unchanged.
            int c = Myglobals.AnyDiagram;
            if (c == CompInplaneShear) return CompShear22;
            if (c == CompInplaneMoment) return CompMoment33;
            return c;
        }

        public static double ComponentValue(Station s, int component)
        {
            switch (component)
            {
                case CompAxial: return s.P;
                case CompShear22: return s.V2;
                case CompShear33: return s.V3;
                case CompMoment22: return s.M2;
                case CompMoment33: return s.M3;
                case CompTorsion: return s.T;
                case CompInplaneShear: return s.V2; // in-plane shear
                case CompInplaneMoment: return s.M3; // in-plane moment
                // Codes not listed here fall back to axial force.
                default: return s.P;
            }
        }

        /// <summary>
        /// Returns an empty list until shell forces are recovered or when the mesh has no elements;
        /// diagrams come back sorted by pier name, ignoring case.
        /// </summary>
        public static List<Diagram> Build()
        {
            var result = new List<Diagram>();
            if (!ShellForceRecovery.HasResults) return result;
            if (ShellMesh.Number <= 0) return result;

            // Case-insensitive keys merge labels such as "P1" and "p1" into one pier.
            var groups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
            for (int el = 1; el <= ShellMesh.Number; el++)
            {
                int sh = ShellMesh.InShell[el];
                // Elements with no owning shell are skipped, as are shells whose type is not 2.
                if (sh <= 0 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(sh) != 2) continue; // walls
                // TrySample reads four corner joints, so elements with fewer points are left out.
                if (ShellMesh.PointNumbers[el] < 4) continue;

                Sample sample;
                if (!TrySample(el, out sample)) continue;

                string pier = MIBEZO.Core.Model.PierLabelCatalog.Get(sh);
                if (string.IsNullOrEmpty(pier)) continue;

                Group g; if (!groups.TryGetValue(pier, out g)) { g = new Group { Name = pier }; groups[pier] = g; }
                double wT, wD, wTt; bool wAw;
                // Properties are read only while the group has no thickness yet, so later elements
                // of the same pier do not change them.
                if (g.Thickness <= 0 && ShellForceRecovery.TryGetWallProps(sh, out wT, out wD, out wTt, out wAw))
                {
                    g.Thickness = wTt;
                    g.MaterialIndex = WallMaterialIndex(sh);
                }
                g.Items.Add(sample);
            }

            // Integrate returns null for piers with zero total length or fewer than two stations,
            // and those piers are left out.
            foreach (var kv in groups)
            {
                Diagram d = Integrate(kv.Value.Name, kv.Value.Items);
                if (d != null)
                {
                    d.Thickness = kv.Value.Thickness;
                    d.MaterialIndex = kv.Value.MaterialIndex;
                    result.Add(d);
                }
            }
            result.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            return result;
        }

        private sealed class Group
        {
            public string Name;
            public readonly List<Sample> Items = new List<Sample>();
            public double Thickness;
            public int MaterialIndex;
        }

        /// <summary>
        /// The wall record's material is used first; the section's material only when the wall
        /// gives none (&lt;= 0); 0 when neither lookup succeeds.
        /// </summary>
        private static int WallMaterialIndex(int shellIndex)
        {
            int sec = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            StructuralWall wall;
            int material = 0;
            if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(sec, out wall) && wall != null) material = wall.MaterialIndex;
            StructuralSection section;
            if (material <= 0 && MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(sec, out section) && section != null)
                material = section.Material;
            return material;
        }

        /// <summary>
        /// One wall element: corner-mean centroid, plan length Ds, edge elevations, averaged
        /// forces, F22 gradient G22, and local axes. EdgeBot and EdgeTop hold {F22, F12, V23, M22,
        /// M12, G22}.
        /// </summary>
        internal sealed class Sample
        {
            public double Z, X, Y, Ds, ZLo, ZHi;
            public double F22, F12, V23, M22, M12, G22, Hx, Hy;
            public double[] EdgeBot, EdgeTop;
            public bool HasEdges;
            public double E1x, E1y, E1z;
            public double E2z, E3x, E3y, E3z;
        }

        /// <summary>
        /// Samples that share one elevation band; Z is the first sample's Z.
        /// </summary>
        internal sealed class Cut
        {
            public double Z;
            public readonly List<Sample> Items = new List<Sample>();
        }

        /// <summary>
        /// Fails on a missing joint, failed local axes, a local 2 axis less than 0.7 vertical, no
        /// recovered corner, or zero plan length.
        /// </summary>
        private static bool TrySample(int el, out Sample sample)
        {
            sample = null;
            int j1 = ShellMesh.JointNo[el, 1], j2 = ShellMesh.JointNo[el, 2];
            int j3 = ShellMesh.JointNo[el, 3], j4 = ShellMesh.JointNo[el, 4];
            if (j1 <= 0 || j2 <= 0 || j3 <= 0 || j4 <= 0) return false;

            double x1 = JointMesh.XReal[j1], y1 = JointMesh.YReal[j1], z1 = JointMesh.ZReal[j1];
            double x2 = JointMesh.XReal[j2], y2 = JointMesh.YReal[j2], z2 = JointMesh.ZReal[j2];
            double x3 = JointMesh.XReal[j3], y3 = JointMesh.YReal[j3], z3 = JointMesh.ZReal[j3];
            double x4 = JointMesh.XReal[j4], y4 = JointMesh.YReal[j4], z4 = JointMesh.ZReal[j4];
            double[] ax = new double[3], ay = new double[3], az = new double[3];
            // Local axes are built from corners 1, 2 and 4.
            if (!ShellForceKernel.LocalAxes(x1, y1, z1,
                    x2, y2, z2, x4, y4, z4, ax, ay, az)) return false;
            if (Math.Abs(ay[2]) < 0.7) return false;

            // Corner forces and their averages over the element.
            var tmp = new double[8];
            // Arrays are indexed 1..4 by corner; slot 0 is unused.
            var f22 = new double[5]; var f12 = new double[5]; var v23 = new double[5];
            var m22 = new double[5]; var m12 = new double[5]; var ok = new bool[5];
            double u = 0, v = 0, w = 0, th = 0, mth = 0; int filled = 0;
            for (int k = 1; k <= 4; k++)
            {
                // From each copied corner, indices 1, 2, 4, 5 and 7 are read as F22, F12, M22, M12
                // and V23; a corner that cannot be copied keeps ok false and stays out of every
                // average.
                if (ShellForceRecovery.TryCopyCornerBase(el, k, false, tmp))
                {
                    f12[k] = tmp[2]; v23[k] = tmp[7]; m22[k] = tmp[4]; m12[k] = tmp[5]; f22[k] = tmp[1]; ok[k] = true;
                    u += tmp[1]; v += tmp[2]; w += tmp[7]; th += tmp[4]; mth += tmp[5]; filled++;
                }
            }
            if (filled == 0) return false;
            // Averages divide by the corners actually found, so three corners divide by 3.
            double a = 1.0 / filled; u *= a; v *= a; w *= a; th *= a; mth *= a;

            // True arc-length coordinate s = Hx * X + Hy * Y
            double hx = ax[0], hy = ax[1];
            // The plan direction comes from local axis 1; a local 1 axis with no plan component
            // leaves nothing to measure along, and the element is rejected.
            double hLen = Math.Sqrt(hx * hx + hy * hy);
            if (hLen < 1e-8) return false;
            hx /= hLen; hy /= hLen;
            // Projecting corners on the unit plan direction gives each corner's position along the
            // wall; ds is the element's plan length.
            double s1 = x1 * hx + y1 * hy, s2 = x2 * hx + y2 * hy, s3 = x3 * hx + y3 * hy, s4 = x4 * hx + y4 * hy;
            double sMin = Math.Min(Math.Min(s1, s2), Math.Min(s3, s4)), sMax = Math.Max(Math.Max(s1, s2), Math.Max(s3, s4));
            double ds = sMax - sMin;
            if (ds < 1e-6) return false; // degenerate pier length

            double sum1 = 0, sum2 = 0; int nHitMin = 0, nHitMax = 0;
            double[] psd = new double[] { s1, s2, s3, s4 };
            for (int k = 1; k <= 4; k++)
            {
                if (!ok[k]) continue;
                double psk = psd[k - 1];
                // Corners within 1e-6 + 1e-4*ds of either end are averaged per end: F22 of 10 at
                // sMin and 14 at sMax with ds 2 gives G22 = (14-10)/2 = 2. G22 is 0 when either
                // end has no corner.
                if (Math.Abs(psk - sMin) < 1e-6 + 1e-4 * ds) { sum1 += f22[k]; nHitMin++; }
                else if (Math.Abs(psk - sMax) < 1e-6 + 1e-4 * ds) { sum2 += f22[k]; nHitMax++; }
            }
            double g22 = (nHitMin > 0 && nHitMax > 0) ? (sum2 / nHitMax - sum1 / nHitMin) / ds : 0;

            // Evaluate the bottom and top edges separately.
            double edgeLo = Math.Min(Math.Min(z1, z2), Math.Min(z3, z4));
            // EdgeValues matches corners to these elevations within 1e-6, so only corners lying
            // exactly on the lowest or highest z count for each edge.
            double edgeHi = Math.Max(Math.Max(z1, z2), Math.Max(z3, z4));
            double[] zs = new double[] { z1, z2, z3, z4 };
            double[] eb = EdgeValues(zs, psd, ok, f22, f12, v23, m22, m12,
                                     edgeLo, sMin, sMax, ds);
            double[] et = EdgeValues(zs, psd, ok, f22, f12, v23, m22, m12,
                                     edgeHi, sMin, sMax, ds);
            // Z, X and Y are plain means of the four corners; HasEdges needs at least one valid
            // corner on each edge.
            sample = new Sample
            {
                Z = 0.25 * (z1 + z2 + z3 + z4),
                X = 0.25 * (x1 + x2 + x3 + x4), Y = 0.25 * (y1 + y2 + y3 + y4),
                Ds = ds, ZLo = edgeLo, ZHi = edgeHi,
                F22 = u, G22 = g22, Hx = hx, Hy = hy,
                EdgeBot = eb, EdgeTop = et, HasEdges = eb != null && et != null,
                F12 = v, V23 = w, M22 = th, M12 = mth,
                E1x = ax[0], E1y = ax[1], E1z = ax[2],
                E2z = ay[2], E3x = az[0], E3y = az[1], E3z = az[2]
            };
            return true;
        }

        /// <summary>
        /// Averages the corner forces lying on one horizontal edge, plus the F22 gradient
        /// along the wall between that edge's two ends.
        /// </summary>
        private static double[] EdgeValues(double[] zc, double[] sc, bool[] ok,
            double[] f22, double[] f12, double[] v23, double[] m22, double[] m12,
            double zEdge, double sMin, double sMax, double ds)
        {
            // Returns {F22, F12, V23, M22, M12, G22} averaged over the valid corners on zEdge, or
            // null when none lie on it.
            double s1 = 0, s2 = 0, s3 = 0, s4 = 0, s5 = 0; int nh = 0;
            double g1 = 0, g2 = 0; int n1 = 0, n2 = 0;
            for (int k = 1; k <= 4; k++)
            {
                // Corners off this edge by more than 1e-6, or without forces, are skipped.
                if (!ok[k] || Math.Abs(zc[k - 1] - zEdge) > 1e-6) continue;
                s1 += f22[k]; s2 += f12[k]; s3 += v23[k]; s4 += m22[k]; s5 += m12[k]; nh++;
                if (Math.Abs(sc[k - 1] - sMin) < 1e-6 + 1e-4 * ds) { g1 += f22[k]; n1++; }
                else if (Math.Abs(sc[k - 1] - sMax) < 1e-6 + 1e-4 * ds) { g2 += f22[k]; n2++; }
            }
            if (nh == 0) return null;
            // The gradient uses only corners on this edge, so an edge with one valid end gets 0.
            double g22 = n1 > 0 && n2 > 0 ? (g2 / n2 - g1 / n1) / ds : 0;
            return new[] { s1 / nh, s2 / nh, s3 / nh, s4 / nh, s5 / nh, g22 };
        }

        /// <summary>
        /// StoryLevelStations calls this only for samples with HasEdges, so both edge arrays are
        /// present. The copy keeps the geometry, carries one edge's forces at elevation z, and has
        /// HasEdges false.
        /// </summary>
        private static Sample AtEdge(Sample s, bool top, double z)
        {
            double[] v = top ? s.EdgeTop : s.EdgeBot;
            return new Sample
            {
                Z = z, ZLo = s.ZLo, ZHi = s.ZHi,
                X = s.X, Y = s.Y, Ds = s.Ds,
                F22 = v[0], F12 = v[1], V23 = v[2], M22 = v[3], M12 = v[4], G22 = v[5],
                Hx = s.Hx, Hy = s.Hy, E1x = s.E1x, E1y = s.E1y, E1z = s.E1z,
                E2z = s.E2z, E3x = s.E3x, E3y = s.E3y, E3z = s.E3z,
                HasEdges = false
            };
        }

        /// <summary>
        /// Returns null for no samples, zero total length, or fewer than two stations.
        /// </summary>
        private static Diagram Integrate(string name, List<Sample> samples)
        {
            if (samples.Count == 0) return null;

            double tx = 0, ty = 0, w = 0, sx = 0, sy = 0;
            double zb = double.MaxValue, zt = double.MinValue;
            for (int i = 0; i < samples.Count; i++)
            {
                Sample s = samples[i];
                // Summing local 1 plan components weighted by length gives the mean wall
                // direction; elements whose axes point opposite ways cancel, and if the sum
                // vanishes e2 falls back to global X.
                tx += s.Ds * s.E1x; ty += s.Ds * s.E1y; w += s.Ds;
                sx += s.Ds * s.X; sy += s.Ds * s.Y;
                if (s.ZLo < zb) zb = s.ZLo;
                if (s.ZHi > zt) zt = s.ZHi;
            }
            if (w < 1e-9) return null;

            sx /= w; sy /= w;
            double mag = Math.Sqrt(tx * tx + ty * ty);
            double e2x, e2y;
            if (mag < 1e-9) { e2x = 1; e2y = 0; } else { e2x = tx / mag; e2y = ty / mag; }
            // e3 is e2 turned +90 degrees in plan.
            double e3x = -e2y, e3y = e2x;

            // Sorting reorders the caller's list. A new cut starts when a sample's Z is more than
            // 0.05 from the current cut's first sample, so Z values 1.00, 1.03 and 1.06 form cuts
            // {1.00, 1.03} and {1.06}.
            samples.Sort((a, b) => a.Z.CompareTo(b.Z));
            var cuts = new List<Cut>();
            for (int i = 0; i < samples.Count; i++)
            {
                Sample s = samples[i];
                if (cuts.Count == 0 || Math.Abs(s.Z - cuts[cuts.Count - 1].Z) > 0.05) cuts.Add(new Cut { Z = s.Z });
                cuts[cuts.Count - 1].Items.Add(s);
            }

            var stations = new List<Station>();
            for (int i = 0; i < cuts.Count; i++) stations.Add(IntegrateCut(cuts[i], e2x, e2y, e3x, e3y));
            if (stations.Count == 0) return null;
            // When the pier edge lies more than 0.01 beyond the outer cut, an end station is added
            // there. The bottom copy carries M3 down by V2: Z 1.5, M3 100, V2 10 moved to z 0
            // gives 100 - 10*(0-1.5) = 115.
            if (zb < stations[0].Z - 0.01) stations.Insert(0, CopyAt(stations[0], zb, true));
            if (zt > stations[stations.Count - 1].Z + 0.01) stations.Add(CopyAt(stations[stations.Count - 1], zt, false));
            // A single cut with no end stations added cannot form a diagram.
            if (stations.Count < 2) return null;
            stations.Sort((a, b) => b.Z.CompareTo(a.Z));

            double sMin = double.MaxValue, sMax = double.MinValue;
            for (int i = 0; i < samples.Count; i++)
            {
                // Each sample spans ±Ds/2 about its centre projected on e2; centres at 0 and 3
                // with Ds 2 give sMin -1, sMax 4 and Lw 5.
                double cs = samples[i].X * e2x + samples[i].Y * e2y;
                double halfDs = 0.5 * samples[i].Ds;
                if (cs - halfDs < sMin) sMin = cs - halfDs;
                if (cs + halfDs > sMax) sMax = cs + halfDs;
            }
            double lw = sMax - sMin;

            return new Diagram { Lw = lw, ZBot = zb, ZTop = zt, Samples = new List<Sample>(samples), 
                                 Name = name, Cx = sx, Cy = sy,
                                 E2x = e2x, E2y = e2y, E3x = e3x, E3y = e3y, Stations = stations.ToArray() };
        }

        /// <summary>End stations copy the nearest station; with transferMoment, M3 is carried by V2 to the new level.</summary>
        private static Station CopyAt(Station src, double z, bool transferMoment)
        {
            // Only M3 changes with elevation; every other component is copied.
            return new Station
            {
                Z = z, P = src.P, V2 = src.V2, V3 = src.V3, T = src.T,
                M2 = src.M2, M3 = transferMoment ? src.M3 - src.V2 * (z - src.Z) : src.M3,
                IsEnd = true
            };
        }

        /// <summary>
        /// Integrate one cut into resultants about the length-weighted centroid of its samples.
        /// </summary>
        private static Station IntegrateCut(Cut cut, double e2x, double e2y, double e3x, double e3y)
        {
            // Cut centroid weighted by length; total is forced to 1 when zero, which leaves the
            // centroid at the origin.
            double total = 0, cx = 0, cy = 0, cz = 0;
            for (int i = 0; i < cut.Items.Count; i++)
            {
                Sample s = cut.Items[i]; total += s.Ds; cx += s.Ds * s.X; cy += s.Ds * s.Y; cz += s.Ds * s.Z;
            }
            if (total < 1e-12) total = 1;
            cx /= total; cy /= total; cz /= total;

            double p = 0, v2 = 0, v3 = 0, t = 0, m2 = 0, m3 = 0;
            for (int i = 0; i < cut.Items.Count; i++)
            {
                Sample s = cut.Items[i]; double ds = s.Ds;
                // Forces are per unit length and multiplied by Ds; the vertical force is F22 times
                // the vertical part of local axis 2.
                double P = s.F22 * s.E2z;
                p += P * ds;
                // Plan shear combines F12 along local 1 and V23 along local 3, then is split onto
                // the pier's e2 and e3.
                double shearX = s.F12 * s.E1x + s.V23 * s.E3x;
                double shearY = s.F12 * s.E1y + s.V23 * s.E3y;
                v2 += (shearX * e2x + shearY * e2y) * ds;
                v3 += (shearX * e3x + shearY * e3y) * ds;

                double dx = s.X - cx, dy = s.Y - cy;
                // chordLocal is the sample's offset along the wall from the cut centroid.
                double chordLocal = dx * e2x + dy * e2y;
                // In-plane moment from the axial force's lever arm along the wall.
                m3 += -P * chordLocal * ds;
                // Out-of-plane moment from the offset normal to the wall.
                m2 += P * (dy * e2x - dx * e2y) * ds;

                // A linear F22 variation G22 over length ds adds a moment G22*ds^3/12 about the
                // sample centre: G22 2, E2z 1 and ds 2 give 16/12 ≈ 1.33. It is projected with the
                // same signs as the lever-arm terms.
                double bimoment = s.G22 * s.E2z * ds * ds * ds / 12.0;
                double stressX = bimoment * s.Hx, stressY = bimoment * s.Hy;
                m3 += -(stressX * e2x + stressY * e2y);
                m2 += (stressY * e2x - stressX * e2y);

                // Plate bending moment projected on the wall direction.
                m2 += s.M22 * (s.E1x * e2x + s.E1y * e2y + s.E1z * 0d) * ds;

                // Transport of in-plane shear forces around the pier centroid.
                double moment = dx * shearY - dy * shearX;
                // Torsion adds the plan shear's moment about the cut centroid to the plate
                // twisting term.
                t += moment * ds;
                // Twisting moment contribution.
                t += s.M12 * s.E2z * ds;
            }
            // Z is the length-weighted mean Z of the cut's samples.
            return new Station { Z = cz, P = p, V2 = v2, V3 = v3, T = t, M2 = m2, M3 = m3 };
        }
    }
}
