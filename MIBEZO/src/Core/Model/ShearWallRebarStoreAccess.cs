/*
 * Exposes the model store's shear-wall pier list with 1-based access and moves rebar data between
 * it and the designer session held in SwModel. SyncFromDesignerSession rebuilds the store from the
 * session's named piers. It copies the design settings, renumbers the piers one after another,
 * copies each story's provided rebar and bar schedule, and tries to generate 3D rebar paths.
 * PushProvidedToDesignerEdits goes the other way: it copies the settings back and writes each
 * stored story's provided rebar into SwModel.Edits. The two settings copiers mirror each other
 * field by field, so a new setting has to be added to both.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.ShearWallDesigner;

namespace MIBEZO.Core.Model
{
    public static class ShearWallRebarStoreAccess
    {
        /// <summary>
        /// The number of stored piers, which is also the highest valid 1-based index.
        /// </summary>
        public static int Count => StructuralModelStore.Instance.Model.ShearWallPiers.Count;

        public static StructuralShearWallDesignSettings Settings
        {
            // Creates and stores default settings on first read, so callers never get null. The
            // getter does not mark the store dirty. The setter does, and assigning null stores
            // fresh defaults.
            get
            {
                var m = StructuralModelStore.Instance.Model;
                if (m.ShearWallDesignSettings == null) m.ShearWallDesignSettings = new StructuralShearWallDesignSettings();
                return m.ShearWallDesignSettings;
            }
            set
            {
                StructuralModelStore.Instance.Model.ShearWallDesignSettings = value ?? new StructuralShearWallDesignSettings();
                MarkDirty();
            }
        }

        /// <summary>
        /// An index of 0 or below returns false with a null pier and does not touch the store.
        /// </summary>
        public static bool TryGet(int oneBasedIndex, out StructuralShearWallPier pier)
        {
            pier = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.ShearWallPiers.TryGet(oneBasedIndex, out pier);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var raw = StructuralModelStore.Instance.Model.ShearWallPiers;
            while (raw.Count < count) raw.Add(index => new StructuralShearWallPier { Index = index });
        }

        /// <summary>
        /// Grows the list with default piers up to the index and returns the stored entry. For
        /// example, Ensure(3) on an empty list creates piers 1 to 3 and returns the third. It does
        /// not mark the store dirty.
        /// </summary>
        public static StructuralShearWallPier Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ShearWallPiers[oneBasedIndex];
        }

        /// <summary>
        /// Indices past the end are ignored and the store is not marked dirty, while an index of 0
        /// or below throws.
        /// </summary>
        public static void RemoveAt(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            var raw = StructuralModelStore.Instance.Model.ShearWallPiers;
            if (oneBasedIndex > raw.Count) return;
            raw.RemoveAt(oneBasedIndex);
            MarkDirty();
        }

        public static void Clear()
        {
            StructuralModelStore.Instance.Model.ShearWallPiers.Clear();
            MarkDirty();
        }

        public static void MarkDirty() { StructuralModelStore.Instance.MarkDirty(); }

        // ------------------------------------------------------------
        // Designer -> Store bridge (Edit Rebar writes to SwModel; MIBEZO reads ShearWallPiers)
        // ------------------------------------------------------------

        public static void SyncFromDesignerSession()
        {
            // Returns early unless the session has at least one named pier, so an empty session
            // never clears the stored piers.
            var have = false;
            if (SwModel.Piers != null)
            {
                foreach (var p in SwModel.Piers) { if (p != null && !string.IsNullOrEmpty(p.Name)) { have = true; break; } }
            }
            if (!have) return;

            var raw = StructuralModelStore.Instance.Model.ShearWallPiers;
            // Because the list is cleared first, each Ensure(ri) below appends exactly one fresh
            // pier.
            raw.Clear();

            CopySettingsFromSession();

            // ri counts only named, non-null piers, so stored indices run without gaps. For
            // example, session piers [A, unnamed, B] become 1 = A and 2 = B.
            int ri = 0;
            foreach (var p in SwModel.Piers)
            {
                if (p == null || string.IsNullOrEmpty(p.Name)) continue;
                ri++;
                var pier = Ensure(ri);
                pier.Index = ri;
                pier.Name = p.Name;
                pier.LwMm = p.LwMm;
                pier.TMm = p.TMm;
                pier.HwMm = p.HwMm;
                pier.Fc = p.Fc;
                pier.Fy = p.Fy;
                pier.Fyt = p.Fyt;
                pier.Es = p.Es;
                pier.MaterialIndex = p.MaterialIndex;
                pier.Source = p.Source ?? "";
                pier.ZBot = p.ZBot;
                pier.ZTop = p.ZTop;
                // Stories are rebuilt from scratch rather than merged with the ones already
                // stored.
                pier.Stories.Clear();

                foreach (var sr in p.Stories)
                {
                    if (sr == null) continue;
                    var st = new StructuralShearWallStory
                    {
                        Story = sr.Story,
                        Name = sr.Name ?? "",
                        ZLo = sr.ZLo,
                        ZHi = sr.ZHi,
                        First = sr.First,
                        Top = sr.Top,
                        Edited = sr.Edited
                    };

                    // Uses the story's own provided rebar, or else the design result's. A story
                    // with neither keeps the values a new story starts with.
                    var pv = sr.Provided ?? (sr.Design != null ? sr.Design.Provided : null);
                    if (pv != null)
                        CopyProvided(pv, st);

                    // Schedule rows map Length to LengthMm and null text fields to empty strings.
                    // Null items are skipped.
                    if (sr.Qty != null && sr.Qty.Items != null)
                    {
                        foreach (var it in sr.Qty.Items)
                        {
                            if (it == null) continue;
                            st.Schedule.Add(new StructuralShearWallBarItem
                            {
                                Mark = it.Mark ?? "",
                                Desc = it.Desc ?? "",
                                Shape = it.Shape ?? "",
                                Dia = it.Dia,
                                Count = it.Count,
                                LengthMm = it.Length
                            });
                        }
                    }

                    // Paths are generated only when the session story has its own Provided set.
                    // Rebar taken only from Design.Provided leaves Paths empty.
                    TryFillPaths(p, sr, st);
                    pier.Stories.Add(st);
                }
            }

            // The store is marked dirty once, at the end. The early return above leaves the dirty
            // flag unchanged.
            MarkDirty();
        }

        /// <summary>
        /// Each stored story overwrites any session edit with the same key. Session edits with
        /// other keys stay in place.
        /// </summary>
        public static void PushProvidedToDesignerEdits()
        {
            CopySettingsToSession();

            foreach (var pier in StructuralModelStore.Instance.Model.ShearWallPiers)
            {
                if (pier == null || string.IsNullOrEmpty(pier.Name)) continue;
                foreach (var st in pier.Stories)
                {
                    if (st == null) continue;
                    // The key is the pier name and story number joined by a bar; for example, pier
                    // "P1" at story 3 gives "P1|3".
                    var k = pier.Name + "|" + st.Story.ToString();
                    SwModel.Edits[k] = ToProvided(st);
                }
            }
        }

        /// <summary>
        /// Copies the shared rebar fields one to one. ToProvided below is its exact inverse, so the
        /// two must change together.
        /// </summary>
        private static void CopyProvided(SwProvided pv, StructuralShearWallStory st)
        {
            st.Curtains = pv.Curtains;
            st.DiaV = pv.DiaV; st.SpV = pv.SpV; st.DiaH = pv.DiaH; st.SpH = pv.SpH;
            st.BeLen = pv.BeLen; st.BeBars = pv.BeBars; st.BeDia = pv.BeDia;
            st.TieDia = pv.TieDia; st.TieSp = pv.TieSp; st.TieLegsAcross = pv.TieLegsAcross; st.TieLegsAlong = pv.TieLegsAlong;
            st.Cover = pv.Cover;
        }

        private static SwProvided ToProvided(StructuralShearWallStory st)
        {
            return new SwProvided
            {
                Curtains = st.Curtains,
                DiaV = st.DiaV, SpV = st.SpV, DiaH = st.DiaH, SpH = st.SpH,
                BeLen = st.BeLen, BeBars = st.BeBars, BeDia = st.BeDia,
                TieDia = st.TieDia, TieSp = st.TieSp, TieLegsAcross = st.TieLegsAcross, TieLegsAlong = st.TieLegsAlong,
                Cover = st.Cover
            };
        }

        /// <summary>
        /// Skips stories without their own Provided, and piers whose LwMm or TMm is 0 or below.
        /// </summary>
        private static void TryFillPaths(SwPierRecord p, SwStoryRecord r, StructuralShearWallStory st)
        {
            if (r.Provided == null || p.LwMm <= 0 || p.TMm <= 0) return;
            try
            {
                var g = r.Geo;
                // With no stored geometry, one is built from the pier. Hw is at least 1% of Lw,
                // and Hu is the story's Z span times 1000 with a minimum of 1. For example, ZLo
                // 3.0 and ZHi 6.2 give Hu 3200.
                if (g == null)
                {
                    g = new SwGeometry
                    {
                        Lw = p.LwMm,
                        T = p.TMm,
                        Hw = Math.Max(p.HwMm, p.LwMm * 0.01),
                        Hu = Math.Max(1.0, (r.ZHi - r.ZLo) * 1000.0),
                        Cover = r.Provided.Cover,
                        Edge = 60
                    };
                }

                var mat = p.Material();
                var paths = SwRebar3D.Story(g, mat, r.Provided, r.ZLo, r.ZHi, r.First, r.Top, r.Story, true);
                // Old paths are cleared before new ones are generated, so an exception partway
                // through keeps only the paths added up to that point.
                st.Paths.Clear();
                foreach (var rp in paths)
                {
                    if (rp == null) continue;
                    var sp = new StructuralShearWallRebarPath { Kind = rp.Kind, DiaM = rp.DiaM, Story = rp.Story };
                    // Each point keeps its first three values, and points with fewer than three
                    // values are dropped.
                    if (rp.Pts != null)
                    {
                        foreach (var q in rp.Pts)
                            if (q != null && q.Length >= 3) sp.Points.Add(new[] { q[0], q[1], q[2] });
                    }
                    st.Paths.Add(sp);
                }
            }
            catch
            {
                // Geometry bridge is best-effort; schedule-only rows remain usable.
            }
        }

        /// <summary>
        /// Mode is stored as an int and cast back to SwDesignMode in CopySettingsToSession. The Fc,
        /// Fy and Lambda overrides are read from SwModel itself rather than from Prefs.
        /// </summary>
        private static void CopySettingsFromSession()
        {
            var s = Settings;
            var pr = SwModel.Prefs;
            s.Mode = (int)pr.Mode;
            s.Phi_Shear = pr.Phi_Shear; s.Phi_Comp = pr.Phi_Comp; s.Phi_Tens = pr.Phi_Tens;
            s.DistRhoMax = pr.DistRhoMax; s.BeRatioMax = pr.BeRatioMax; s.BeLenFactor = pr.BeLenFactor;
            s.DriftRatio = pr.DriftRatio; s.BoundaryStressLimit = pr.BoundaryStressLimit; s.BoundaryStressOff = pr.BoundaryStressOff;
            s.FcOverride = SwModel.FcOverride; s.FyOverride = SwModel.FyOverride; s.Lambda = SwModel.Lambda;

            var a = SwModel.Auto;
            s.AutoCover = a.Cover; s.AutoDiaV = a.DiaV; s.AutoDiaH = a.DiaH;
            s.AutoDiaBe = a.DiaBe; s.AutoDiaTie = a.DiaTie;
            s.AutoSpStep = a.SpStep; s.AutoSpMin = a.SpMin; s.AutoTieStep = a.TieStep; s.AutoExposed = a.Exposed;
        }

        /// <summary>
        /// Writes the stored settings into the session's Prefs and Auto objects and SwModel's
        /// overrides, replacing what the designer had.
        /// </summary>
        private static void CopySettingsToSession()
        {
            var s = Settings;
            var pr = SwModel.Prefs;
            pr.Mode = (SwDesignMode)s.Mode;
            pr.Phi_Shear = s.Phi_Shear; pr.Phi_Comp = s.Phi_Comp; pr.Phi_Tens = s.Phi_Tens;
            pr.DistRhoMax = s.DistRhoMax; pr.BeRatioMax = s.BeRatioMax; pr.BeLenFactor = s.BeLenFactor;
            pr.DriftRatio = s.DriftRatio; pr.BoundaryStressLimit = s.BoundaryStressLimit; pr.BoundaryStressOff = s.BoundaryStressOff;
            SwModel.FcOverride = s.FcOverride; SwModel.FyOverride = s.FyOverride; SwModel.Lambda = s.Lambda;

            var a = SwModel.Auto;
            a.Cover = s.AutoCover; a.DiaV = s.AutoDiaV; a.DiaH = s.AutoDiaH;
            a.DiaBe = s.AutoDiaBe; a.DiaTie = s.AutoDiaTie;
            a.SpStep = s.AutoSpStep; a.SpMin = s.AutoSpMin; a.TieStep = s.AutoTieStep; a.Exposed = s.AutoExposed;
        }
    }
}
