/*
 * Turns the main levels into a lattice tower in two passes over shared state. GenerateTower sorts
 * the levels and clears everything. BuildSection and BuildLevelPlan then record members through
 * AddMember, chord break elevations in _chordBreaks, and the points on each horizontal face where
 * members attach in _rings. Only after every break and split is known do BuildChords and
 * BuildRings cut the corner chords and ring faces into pieces between those points. CreateFrames
 * then sends each collected member to AmsDraw.addbeams and notes the new frame numbers.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Builds a square lattice tower in the model from its main levels. Each main level is a
    /// square of side Width at elevation Height, centred on the origin; four chords run up the
    /// corners. Between two neighbouring levels the section is split into SubDivisionsPerSection
    /// panels whose faces are braced by BracingTypesPerSection (X, V, A, Z), with horizontals at
    /// the panel boundaries. A level can add a ring beam and plan bracing (cross, diamond, plus)
    /// at Height + ConnectionHeight, corner triangles at the given relative heights of the section
    /// above it, and additional levels at relative heights of that section. A section number of 0
    /// in a level override means the general section applies.
    /// </summary>
    public class TowerGenerator
    {
        /// <summary>
        /// Section overrides of 0 or less fall back to the general sections of TowerParameters. The
        /// top level has no section above it, so its ConnectionHeight, triangle settings and chord
        /// override are not read.
        /// </summary>
        public class MainLevel
        {
            public double Height { get; set; }
            public double Width { get; set; }
            public bool AddRingBeam { get; set; }
            public bool AddCrossBracing { get; set; }
            public bool AddDiamondBracing { get; set; }
            public bool AddPlusBracing { get; set; }
            public bool AddTriangleStiffening { get; set; }
            public double ConnectionHeight { get; set; }
            /// <summary>
            /// Fractions 0..1 of the height of the section above; values outside that range are
            /// skipped, and both ends are allowed.
            /// </summary>
            public List<double> TriangleStiffeningHeights { get; set; } = new List<double>();
            public int SectionMainChordOverride { get; set; }
            public int SectionBracingOverride { get; set; }
            public int SectionRingBeamOverride { get; set; }
            public int SectionCrossBracingOverride { get; set; }
            public int SectionDiamondBracingOverride { get; set; }
            public int SectionPlusBracingOverride { get; set; }
            public int SectionTriangleStiffeningOverride { get; set; }
        }

        /// <summary>
        /// RelativeHeight must lie strictly between 0 and 1 of its section, and null entries are
        /// skipped; overrides fall back to SectionAdditional.
        /// </summary>
        public class AdditionalLevel
        {
            public double RelativeHeight { get; set; }
            public bool AddRingBeam { get; set; }
            public bool AddCrossBracing { get; set; }
            public bool AddDiamondBracing { get; set; }
            public bool AddPlusBracing { get; set; }
            public int SectionRingBeamOverride { get; set; }
            public int SectionCrossBracingOverride { get; set; }
            public int SectionDiamondBracingOverride { get; set; }
            public int SectionPlusBracingOverride { get; set; }
        }

        public class TowerParameters
        {
            public List<MainLevel> MainLevels { get; set; } = new List<MainLevel>();
            public List<int> SubDivisionsPerSection { get; set; } = new List<int>();
            public List<string> BracingTypesPerSection { get; set; } = new List<string>();
            /// <summary>
            /// These per-section lists are indexed by section in height order after sorting, not by
            /// row order. A missing entry means 1 panel, X bracing and no additional levels.
            /// </summary>
            public List<List<AdditionalLevel>> AdditionalLevels { get; set; } = new List<List<AdditionalLevel>>();
            public int SectionMainChord { get; set; }
            public int SectionBracing { get; set; }
            public int SectionHorizontal { get; set; }
            public int SectionAdditional { get; set; }
        }

        // A horizontal square at one elevation: ring section (0 = no ring) and the points on each
        // face (parameter 0..1 from corner f to corner f+1) where other members attach.
        private class Ring
        {
            public double Z;
            public int Section;
            /// <summary>
            /// Each set starts with 0 and 1, so BuildRings always has at least the whole face to
            /// draw.
            /// </summary>
            public readonly SortedSet<double>[] Splits = new SortedSet<double>[4];

            public Ring()
            {
                for (int f = 0; f < 4; f++) Splits[f] = new SortedSet<double> { 0.0, 1.0 };
            }
        }

        private struct Member
        {
            public double X1, Y1, Z1, X2, Y2, Z2;
            public int Section;
        }

        /// <summary>
        /// Also the unit of the elevation keys: z = 3.5 gives key 3500000, so elevations that round
        /// to the same key share one ring and one chord break.
        /// </summary>
        private const double Tol = 1e-6;

        private List<MainLevel> _levels;
        /// <summary>
        /// Sorted by key, so rings are visited from bottom to top.
        /// </summary>
        private readonly SortedDictionary<long, Ring> _rings = new SortedDictionary<long, Ring>();
        private readonly SortedSet<long> _chordBreaks = new SortedSet<long>();
        private readonly List<Member> _members = new List<Member>();
        /// <summary>
        /// Holds one key per segment, whichever way its endpoints are given, so an edge produced
        /// twice becomes a single member.
        /// </summary>
        private readonly HashSet<string> _memberKeys = new HashSet<string>();

        /// <summary>Frame numbers of the members created by the last GenerateTower.</summary>
        public List<int> Elements { get; } = new List<int>();

        public void GenerateTower(TowerParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");
            // The copy keeps the sort below from reordering the caller's list; a null list becomes
            // empty and fails the count check.
            _levels = new List<MainLevel>(parameters.MainLevels ?? new List<MainLevel>());
            // Levels are taken bottom to top whatever their row order.
            _levels.Sort((a, b) => a.Height.CompareTo(b.Height));
            if (_levels.Count < 2) throw new ArgumentException("At least two main levels are required.");
            _rings.Clear();
            _chordBreaks.Clear();
            _members.Clear();
            _memberKeys.Clear();
            Elements.Clear();

            for (int s = 0; s < _levels.Count - 1; s++)
                BuildSection(parameters, s);
            // The top level has no section, so its plan sits at its own Height instead of Height +
            // ConnectionHeight.
            BuildLevelPlan(parameters, _levels.Count - 1, _levels[_levels.Count - 1].Height);

            // Must follow all section and plan work, because chords and rings are split at every
            // break and split point recorded so far.
            BuildChords(parameters);
            BuildRings();
            CreateFrames();
        }

        private void BuildSection(TowerParameters p, int s)
        {
            MainLevel lo = _levels[s], hi = _levels[s + 1];
            double z0 = lo.Height, z1 = hi.Height, h = z1 - z0;
            // A missing count, or one below 1, means a single panel.
            int n = s < p.SubDivisionsPerSection.Count ? Math.Max(1, p.SubDivisionsPerSection[s]) : 1;
            // A missing entry or any unknown letter falls to the default case, which is X bracing.
            string type = s < p.BracingTypesPerSection.Count && p.BracingTypesPerSection[s] != null
                ? p.BracingTypesPerSection[s].Trim().ToUpperInvariant() : "X";
            int chordSec = lo.SectionMainChordOverride > 0 ? lo.SectionMainChordOverride : p.SectionMainChord;
            int braceSec = lo.SectionBracingOverride > 0 ? lo.SectionBracingOverride : p.SectionBracing;

            // Panel boundaries: horizontals inside the section, the main level itself only through its ring.
            for (int k = 0; k <= n; k++)
            {
                // Example: z0 = 0, h = 6, n = 3 gives breaks at 0, 2, 4 and 6, and horizontals
                // only at 2 and 4.
                double z = z0 + h * k / n;
                AddBreak(z);
                if (k > 0 && k < n) RingAt(z, p.SectionHorizontal);
            }

            for (int k = 0; k < n; k++)
            {
                double za = z0 + h * k / n, zb = z0 + h * (k + 1) / n;
                for (int f = 0; f < 4; f++)
                {
                    switch (type)
                    {
                        case "V":
                            // Both diagonals meet at the middle of the panel's bottom edge, which needs a horizontal there.
                            AddMember(FacePoint(f, 0.0, zb), FacePoint(f, 0.5, za), braceSec);
                            AddMember(FacePoint(f, 1.0, zb), FacePoint(f, 0.5, za), braceSec);
                            // For the first panel za is the main level, so this also creates a
                            // horizontal ring there with SectionHorizontal.
                            RingAt(za, p.SectionHorizontal).Splits[f].Add(0.5);
                            break;
                        case "A":
                            // Inverted V: the diagonals meet at the middle of the top edge.
                            AddMember(FacePoint(f, 0.0, za), FacePoint(f, 0.5, zb), braceSec);
                            AddMember(FacePoint(f, 1.0, za), FacePoint(f, 0.5, zb), braceSec);
                            RingAt(zb, p.SectionHorizontal).Splits[f].Add(0.5);
                            break;
                        case "Z":
                        case "N":
                        case "D":
                            // One diagonal per panel, alternating direction from panel to panel.
                            if (k % 2 == 0) AddMember(FacePoint(f, 0.0, za), FacePoint(f, 1.0, zb), braceSec);
                            else AddMember(FacePoint(f, 1.0, za), FacePoint(f, 0.0, zb), braceSec);
                            break;
                        default:
                            AddMember(FacePoint(f, 0.0, za), FacePoint(f, 1.0, zb), braceSec);
                            AddMember(FacePoint(f, 1.0, za), FacePoint(f, 0.0, zb), braceSec);
                            break;
                    }
                }
            }

            // Negative connection heights count as 0, and the result is capped at the next level.
            // Example: z0 = 10, z1 = 16 and ConnectionHeight 8 give 16.
            BuildLevelPlan(p, s, Math.Min(z0 + Math.Max(0.0, lo.ConnectionHeight), z1));

            if (lo.AddTriangleStiffening && lo.TriangleStiffeningHeights != null)
            {
                int triSec = lo.SectionTriangleStiffeningOverride > 0 ? lo.SectionTriangleStiffeningOverride : p.SectionBracing;
                foreach (double rel in lo.TriangleStiffeningHeights)
                {
                    if (rel < 0.0 || rel > 1.0) continue;
                    double z = z0 + rel * h;
                    AddBreak(z);
                    Ring r = RingAt(z, p.SectionHorizontal);
                    // Each corner is cut off by a brace between the quarter points of its two faces.
                    for (int f = 0; f < 4; f++)
                    {
                        r.Splits[f].Add(0.25);
                        r.Splits[f].Add(0.75);
                        int prev = (f + 3) % 4;
                        // Face prev ends at corner f, so its 0.75 point and face f's 0.25 point
                        // both lie a quarter side from corner f, cutting off that corner.
                        AddMember(FacePoint(f, 0.25, z), FacePoint(prev, 0.75, z), triSec);
                    }
                }
            }

            List<AdditionalLevel> adds = s < p.AdditionalLevels.Count ? p.AdditionalLevels[s] : null;
            if (adds == null) return;
            foreach (AdditionalLevel a in adds)
            {
                if (a == null || a.RelativeHeight <= 0.0 || a.RelativeHeight >= 1.0) continue;
                double z = z0 + a.RelativeHeight * h;
                AddBreak(z);
                // The break is already recorded, so the chords are split here even when none of
                // the four parts is enabled.
                PlanBracing(z,
                    a.AddRingBeam ? (a.SectionRingBeamOverride > 0 ? a.SectionRingBeamOverride : p.SectionAdditional) : 0,
                    a.AddCrossBracing ? (a.SectionCrossBracingOverride > 0 ? a.SectionCrossBracingOverride : p.SectionAdditional) : 0,
                    a.AddDiamondBracing ? (a.SectionDiamondBracingOverride > 0 ? a.SectionDiamondBracingOverride : p.SectionAdditional) : 0,
                    a.AddPlusBracing ? (a.SectionPlusBracingOverride > 0 ? a.SectionPlusBracingOverride : p.SectionAdditional) : 0);
            }
        }

        private void BuildLevelPlan(TowerParameters p, int i, double z)
        {
            MainLevel l = _levels[i];
            AddBreak(z);
            // Main level plans fall back to SectionHorizontal for the ring and SectionBracing for
            // the plan braces, unlike additional levels.
            PlanBracing(z,
                l.AddRingBeam ? (l.SectionRingBeamOverride > 0 ? l.SectionRingBeamOverride : p.SectionHorizontal) : 0,
                l.AddCrossBracing ? (l.SectionCrossBracingOverride > 0 ? l.SectionCrossBracingOverride : p.SectionBracing) : 0,
                l.AddDiamondBracing ? (l.SectionDiamondBracingOverride > 0 ? l.SectionDiamondBracingOverride : p.SectionBracing) : 0,
                l.AddPlusBracing ? (l.SectionPlusBracingOverride > 0 ? l.SectionPlusBracingOverride : p.SectionBracing) : 0);
        }

        // Ring, plan cross (corner to corner through the centre), diamond (face middles) and plus
        // (face middles through the centre) at one elevation; a section of 0 skips the part.
        private void PlanBracing(double z, int ringSec, int crossSec, int diamondSec, int plusSec)
        {
            // Returning here keeps a fully disabled plan from creating a ring.
            if (ringSec <= 0 && crossSec <= 0 && diamondSec <= 0 && plusSec <= 0) return;
            // With ringSec 0 the ring can still exist without a section; the splits added below
            // then only matter if another call gives it a section.
            Ring r = RingAt(z, ringSec);
            double[] c = { 0.0, 0.0, z };
            if (crossSec > 0)
                for (int f = 0; f < 4; f++) AddMember(FacePoint(f, 0.0, z), c, crossSec);
            if (diamondSec > 0 || plusSec > 0)
                for (int f = 0; f < 4; f++) r.Splits[f].Add(0.5);
            if (diamondSec > 0)
                for (int f = 0; f < 4; f++) AddMember(FacePoint(f, 0.5, z), FacePoint((f + 1) % 4, 0.5, z), diamondSec);
            if (plusSec > 0)
                for (int f = 0; f < 4; f++) AddMember(FacePoint(f, 0.5, z), c, plusSec);
        }

        private void BuildChords(TowerParameters p)
        {
            // The breaks come out in ascending order, so each consecutive pair bounds one chord
            // segment.
            var zs = new List<long>(_chordBreaks);
            for (int i = 0; i + 1 < zs.Count; i++)
            {
                double za = zs[i] * Tol, zb = zs[i + 1] * Tol;
                // The segment midpoint picks the section. With levels at 0, 10 and 20, the segment
                // 9..10 uses level 0's override and 10..12 uses level 1's.
                int s = SectionIndexAt(0.5 * (za + zb));
                int sec = _levels[s].SectionMainChordOverride > 0 ? _levels[s].SectionMainChordOverride : p.SectionMainChord;
                for (int f = 0; f < 4; f++) AddMember(FacePoint(f, 0.0, za), FacePoint(f, 0.0, zb), sec);
            }
        }

        private void BuildRings()
        {
            foreach (Ring r in _rings.Values)
            {
                // A ring with no positive section draws nothing, even when splits were recorded on
                // it.
                if (r.Section <= 0) continue;
                for (int f = 0; f < 4; f++)
                {
                    double prev = -1.0;
                    foreach (double t in r.Splits[f])
                    {
                        // The -1 sentinel skips the first value. Splits {0, 0.25, 0.75, 1} give
                        // three pieces: 0-0.25, 0.25-0.75 and 0.75-1.
                        if (prev >= 0.0) AddMember(FacePoint(f, prev, r.Z), FacePoint(f, t, r.Z), r.Section);
                        prev = t;
                    }
                }
            }
        }

        private void CreateFrames()
        {
            foreach (Member m in _members)
            {
                // Only a call that raises the frame count records anything. The count after the
                // call is stored as the number of the new frame.
                int before = StructuralModelAnalysisBridge.GetFrameCount();
                AmsDraw.addbeams(1, 0, m.X1, m.Y1, m.Z1, m.X2, m.Y2, m.Z2, m.Section, 0.0, 0);
                int after = StructuralModelAnalysisBridge.GetFrameCount();
                if (after > before) Elements.Add(after);
            }
        }

        private int SectionIndexAt(double z)
        {
            for (int s = 0; s < _levels.Count - 1; s++)
                if (z <= _levels[s + 1].Height + Tol) return s;
            return _levels.Count - 2;
        }

        // Side of the square at elevation z, linear between the main levels.
        private double WidthAt(double z)
        {
            if (z <= _levels[0].Height) return _levels[0].Width;
            for (int s = 0; s < _levels.Count - 1; s++)
            {
                MainLevel a = _levels[s], b = _levels[s + 1];
                if (z <= b.Height + Tol)
                {
                    double h = b.Height - a.Height;
                    // A zero-height section, from two levels at the same height, takes the upper
                    // width. Example: widths 6 at 0 and 2 at 10 give 4 at z = 5.
                    double t = h > Tol ? (z - a.Height) / h : 1.0;
                    return a.Width + t * (b.Width - a.Width);
                }
            }
            return _levels[_levels.Count - 1].Width;
        }

        // Point at parameter t along face f (corner f to corner f+1) at elevation z.
        private double[] FacePoint(int f, double t, double z)
        {
            double h = 0.5 * WidthAt(z);
            // The corners run counter-clockwise from (-h, -h), so face f goes from corner f to
            // corner f+1 and t = 0 is corner f.
            double[] cx = { -h, h, h, -h };
            double[] cy = { -h, -h, h, h };
            int g = (f + 1) % 4;
            return new[] { cx[f] + t * (cx[g] - cx[f]), cy[f] + t * (cy[g] - cy[f]), z };
        }

        private static long Key(double z)
        {
            return (long)Math.Round(z / Tol);
        }

        private void AddBreak(double z)
        {
            _chordBreaks.Add(Key(z));
        }

        private Ring RingAt(double z, int section)
        {
            long k = Key(z);
            Ring r;
            if (!_rings.TryGetValue(k, out r))
            {
                r = new Ring { Z = z };
                _rings.Add(k, r);
            }
            // The first positive section sticks, and later calls at the same elevation cannot
            // change it. Which section a shared ring gets therefore depends on call order.
            if (r.Section <= 0 && section > 0) r.Section = section;
            // Every ring elevation also becomes a chord break, so chords always meet the rings.
            AddBreak(z);
            return r;
        }

        private void AddMember(double[] a, double[] b, int section)
        {
            if (section <= 0) return;
            // Endpoints are compared after rounding to 4 decimals, so zero-length members are
            // dropped.
            string ka = Math.Round(a[0], 4) + "," + Math.Round(a[1], 4) + "," + Math.Round(a[2], 4);
            string kb = Math.Round(b[0], 4) + "," + Math.Round(b[1], 4) + "," + Math.Round(b[2], 4);
            if (ka == kb) return;
            // Ordering the two keys ordinally makes a-b and b-a produce the same key.
            string key = string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka;
            if (!_memberKeys.Add(key)) return;
            _members.Add(new Member { X1 = a[0], Y1 = a[1], Z1 = a[2], X2 = b[0], Y2 = b[1], Z2 = b[2], Section = section });
        }
    }
}
