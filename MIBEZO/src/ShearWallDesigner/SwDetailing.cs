/*
 * Works out the reinforcement of one concrete wall story, checks it, lists its bars and builds 3D
 * bar centrelines. DesignStory drives the design: it gets the requirements once from
 * SwDesigner.Required, then on each attempt calls Propose (web bars through SpacingFor, boundary
 * zone through ProposeBoundary, cover through MinCover), then DesignTies and SwDesigner.Check.
 * After each failing attempt it raises the required amounts by 1 %, and it stops after 40
 * attempts. Propose writes Cover and Edge back into the geometry and DesignTies changes the tie
 * fields of the SwProvided it is given, so Quantities, Warnings and SwRebar3D.Story must run on
 * the geometry and bars that the design left behind. Design values are in millimetres and the 3D
 * paths are in metres. GlRebarGeometryBridge lets a host plug in bend smoothing and hoop shapes;
 * if none is set, plain polylines pass through unchanged.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>Detailing rules: layout, development, laps, tie dimensions, automatic design.</summary>
    public static class SwDetailing
    {
        /// <summary>
        /// Caps the boundary length in ProposeBoundary: for Lw = 3000 the cap is 0.35 × 3000 =
        /// 1050, floored to a 50 mm multiple, so 1050 mm.
        /// </summary>
        public const double MaxBeLenFactor = 0.35; // boundary length <= 0.35*Lw

        // distance from the wall end to the centreline of the outermost vertical bars
        public static double EdgeFor(SwProvided pv)
        {
            // A zone counts as tied only with both bars and a length; CheckTies, Quantities and
            // SwRebar3D.Story use the same test.
            bool tied = pv.BeBars > 0 && pv.BeLen > 0.0;
            // With ties the outermost layer is the larger of tie and horizontal bar, so cover 40,
            // tie 10, DiaH 12 and BeDia 20 give 40 + 12 + 10 = 62 mm.
            double tieDia = tied ? Math.Max(pv.TieDia, pv.DiaH) : pv.DiaH;
            double edgeBarDia = tied ? pv.BeDia : pv.DiaV;
            return pv.Cover + tieDia + edgeBarDia / 2.0;
        }

        // pitch of the distributed vertical bars
        public static double ActualVerticalPitch(SwGeometry g, SwProvided pv)
        {
            // Span between the outermost vertical bar centrelines; g.Edge must already hold the
            // value EdgeFor gives, as Propose sets it.
            double over = g.Lw - 2.0 * g.Edge;
            // The column count is rounded up so the pitch never exceeds SpV, with at least two
            // columns; the -1e-9 stops an exact multiple from adding a column. Over = 2876 and SpV
            // = 200 give ceil(14.38) + 1 = 16 columns and a pitch of 191.7.
            int nCols = Math.Max(2, (int)Math.Ceiling(over / Math.Max(pv.SpV, 1.0) - 1e-9) + 1);
            return over / (nCols - 1);
        }

        // confined core dimensions of the boundary zone measured to the hoop centreline
        public static void CoreDims(SwGeometry g, SwProvided pv,
                                    out double bcLen, out double bcThk, out double ach, out double ag)
        {
            // The length deducts cover only at the wall end, and the thickness deducts it on both
            // faces, each also less one tie diameter. Ach uses the dimensions inside the cover
            // without the tie. BeLen 600, T 300, cover 40 and tie 10 give 550, 210, 560 × 220 and
            // 600 × 300.
            bcLen = pv.BeLen - pv.Cover - pv.TieDia;
            bcThk = g.T - 2.0 * pv.Cover - pv.TieDia;
            ach = (pv.BeLen - pv.Cover) * (g.T - 2.0 * pv.Cover);
            ag = pv.BeLen * g.T;
        }

        // hoop checks
        public static SwTieCheck CheckTies(SwGeometry g, SwMaterial m, SwPrefs p, SwProvided pv)
        {
            SwTieCheck c = new SwTieCheck();
            c.Applies = pv.BeBars > 0 && pv.BeLen > 0.0;
            // Without a tied zone the check passes at once with Applies false, and none of the
            // fields below are filled.
            if (!c.Applies) { c.Ok = true; return c; }

            // Special mode switches both the spacing limit and the set of checks below.
            c.Special = p.Mode == SwDesignMode.SpecialCh18;

            double bcLen, bcThk, ach, ag;
            CoreDims(g, pv, out bcLen, out bcThk, out ach, out ag);
            c.BcLen = bcLen; c.BcThk = bcThk; c.Ach = ach; c.Ag = ag;

            double ab = SwProvided.BarArea(pv.TieDia);
            c.SpProv = pv.TieSp;

            int nb = SwSteel.BoundaryColumns(pv);
            // Centre pitch of the boundary bar columns, used only by the 150 mm cross-tie note.
            double bcSpacing = nb > 1 ? (pv.BeLen - 2.0 * g.Edge) / (nb - 1) : 0.0;
            // A closed hoop always gives two legs, so fewer stored legs still count as two.
            int legAlong = Math.Max(2, pv.TieLegsAlong);
            // Leg spacing along the zone length, clamped at zero for a negative core; 550 mm with
            // 3 legs gives 275 mm.
            c.Hx = legAlong > 1 ? Math.Max(bcLen, 0.0) / (legAlong - 1) : bcLen;

            if (c.Special)
            {
                // Required Ash/s is computed separately for each core dimension, each with the
                // same Ag and Ach.
                double ashSReqLen = SwCode.AshOverS(bcLen, ag, ach, m);
                double ashSReqThk = SwCode.AshOverS(bcThk, ag, ach, m);
                c.AshSReqLen = ashSReqLen; c.AshSReqThk = ashSReqThk;
                // The smaller section dimension passed on is the core length plus one tie
                // diameter, or the wall thickness if that is less.
                c.SpMax = SwCode.MaxTieSpacing(Math.Min(bcLen + pv.TieDia, g.T), pv.BeDia, c.Hx);
            }
            else
            {
                // Outside special mode the limit is the least of 16 bar diameters, 48 tie
                // diameters and the smaller of thickness and zone length: BeDia 20, tie 10, T 300
                // and BeLen 600 give min(320, 480, 300) = 300.
                c.SpMax = Math.Min(Math.Min(16.0 * pv.BeDia, 48.0 * pv.TieDia), Math.Min(g.T, pv.BeLen));
            }
            // Provided Ash/s is the leg count times one tie bar area, divided by the spacing; the
            // spacing is floored at 1 mm to avoid dividing by zero.
            c.AshSProvLen = legAlong * ab / Math.Max(pv.TieSp, 1.0);
            c.AshSProvThk = Math.Max(2, pv.TieLegsAcross) * ab / Math.Max(pv.TieSp, 1.0);

            // Each failed check below clears Ok and adds a note. The 150 mm note adds text without
            // clearing Ok, and Warnings copies tie notes only when Ok is false.
            c.Ok = true;
            // The 1e-9 tolerance lets a spacing equal to the limit pass despite rounding.
            if (pv.TieSp > c.SpMax + 1e-9)
            {
                c.Ok = false;
                c.Notes.Add("Tie spacing " + pv.TieSp.ToString("0") + " mm exceeds the limit " + c.SpMax.ToString("0")
                    + " mm (ACI 318-19 " + (c.Special ? "18.10.6.4(e)" : "25.7.2.1") + ").");
            }
            if (c.Special)
            {
                // Legs counted along the length are compared with the requirement from bcLen, and
                // legs across with the requirement from bcThk.
                if (c.AshSProvLen + 1e-9 < c.AshSReqLen)
                {
                    c.Ok = false;
                    c.Notes.Add("Ash/s (legs parallel to thickness) " + c.AshSProvLen.ToString("0.000")
                        + " < required " + c.AshSReqLen.ToString("0.000") + " mm2/mm (ACI 318-19 18.10.6.4(f) / Table 18.7.5.4).");
                }
                if (c.AshSProvThk + 1e-9 < c.AshSReqThk)
                {
                    c.Ok = false;
                    c.Notes.Add("Ash/s (legs parallel to length) " + c.AshSProvThk.ToString("0.000")
                        + " < required " + c.AshSReqThk.ToString("0.000") + " mm2/mm (ACI 318-19 18.10.6.4(f) / Table 18.7.5.4).");
                }
                if (c.Hx > 350.0 + 1e-9)
                {
                    c.Ok = false;
                    c.Notes.Add("hx = " + c.Hx.ToString("0") + " mm > 350 mm (ACI 318-19 18.7.5.2(f)).");
                }
            }
            else
            {
                // The minimum tie size applies only when the boundary bars are 32 mm or smaller.
                if (pv.BeDia <= 32.0 && pv.TieDia < 10.0)
                {
                    c.Ok = false;
                    c.Notes.Add("Tie diameter < 10 mm for bars up to 32 mm (ACI 318-19 25.7.2.2).");
                }
                // Clear spacing is the centre pitch less one bar diameter; it is checked only with
                // more than two columns.
                if (nb > 2 && (bcSpacing - pv.BeDia) * 1.0 > 150.0 + 1e-9)
                    c.Notes.Add("Clear bar spacing in the boundary zone may leave a bar more than 150 mm from a supported bar (ACI 318-19 25.7.2.3): add cross-ties.");
            }
            return c;
        }

        // increase the tie bar / spacing until the check passes
        public static SwTieCheck DesignTies(SwGeometry g, SwMaterial m, SwPrefs p, SwAutoPrefs a, SwProvided pv)
        {
            // Without a tied zone no tie sizing is done, and the trivial passing check comes back.
            if (pv.BeBars <= 0 || !(pv.BeLen > 0.0)) return CheckTies(g, m, p, pv);

            int nb = SwSteel.BoundaryColumns(pv);
            // Candidates rise in size and any below a.DiaTie are skipped; if a.DiaTie exceeds 20
            // none is tried and the method returns null.
            double[] dias = { 10, 12, 14, 16, 20 };
            SwTieCheck last = null;
            foreach (double d in dias)
            {
                if (d < a.DiaTie) continue;
                pv.TieDia = d;
                // Same core length as CoreDims, recomputed because it depends on the candidate tie
                // size.
                double bcLen = pv.BeLen - pv.Cover - pv.TieDia;
                // ACI 18.7.5.2(f): hx <= 350 mm along the boundary length, increase the legs parallel
                // to the length when they would exceed that
                int legAlong = Math.Max(2, (int)Math.Ceiling((nb - 1) / 2.0) + 1);
                while (bcLen / (legAlong - 1) > 350.0 && legAlong < 12) legAlong++;
                // About one leg per two boundary columns plus one, raised until the leg spacing is
                // at most 350 mm, up to 12 legs. nb = 5 gives 3 legs; a 800 mm core then gives 400
                // mm, so it grows to 4 legs at 266.7 mm.
                pv.TieLegsAlong = legAlong;
                // Across the thickness only the two hoop legs are provided at first, so no
                // cross-ties run along the length.
                pv.TieLegsAcross = 2;
                // Spacing falls from 150 mm towards 50 mm in TieStep steps, and the first passing
                // check is returned. pv keeps whatever was tried last, and if nothing passes the
                // final failing check is returned.
                for (double sp = 150.0; sp >= 50.0; sp -= a.TieStep)
                {
                    pv.TieSp = sp;
                    SwTieCheck tc = CheckTies(g, m, p, pv);
                    last = tc;
                    if (tc.Ok) return tc;
                }
            }
            return last;
        }

        // horizontal spacing floored to a step in mm
        static double Floor(double v, double step) { return Math.Floor(v / step + 1e-9) * step; }

        // can the mandatory horizontal steel be placed at this reinforcement ratio?
        public static bool Fits(double rho, int curtains, double dia, double t, double spMin)
        {
            // A zero ratio always fits. Otherwise the spacing curtains × area / (rho × t) must
            // reach spMin, so doubling t halves the spacing.
            return rho <= 1e-12 || (curtains * SwProvided.BarArea(dia) / (rho * t)) >= spMin - 1e-9;
        }

        // bar size + spacing for one direction: the spacing follows from curtains * area / (rho * t),
        // capped at the maximum spacing; while it falls below the lower spacing limit the next larger
        // bar size is tried, up to maxDia
        public static double SpacingFor(double rho, int curtains, ref double dia, double maxDia, double t, double sMax, double step, double spMin)
        {
            // The cap is floored to the step first so that the cap itself is a multiple of the
            // step.
            sMax = Floor(sMax, step);
            double sp;
            for (;;)
            {
                // With no required ratio the bars go at the maximum spacing.
                sp = rho > 1e-12 ? curtains * SwProvided.BarArea(dia) / (rho * t) : sMax;
                // The spacing is floored to the step and then capped: with a step of 25, 187.3
                // becomes 175.
                sp = Math.Min(Floor(sp, step), sMax);
                // Stops once the spacing is acceptable or the bar has reached maxDia, whichever
                // comes first.
                if (sp >= spMin || dia >= maxDia) break;
                int k = Array.IndexOf(SwCode.BarSizes, dia);
                // Steps to the next size in SwCode.BarSizes; a diameter not in that table grows by
                // 2 mm instead, so the loop still ends at maxDia.
                dia = (k >= 0 && k + 1 < SwCode.BarSizes.Length) ? SwCode.BarSizes[k + 1] : dia + 2.0;
            }
            // never below the lower spacing limit or the spacing step
            return Math.Max(sp, Math.Max(spMin, step));
        }

        public static SwProvided Propose(SwGeometry g, SwMaterial m, SwPrefs p, SwAutoPrefs a, SwStoryResult r)
        {
            SwProvided pv = new SwProvided();
            pv.Cover = a.Cover;
            pv.Curtains = SwCode.CurtainsRequired(g, m, p, r.VuMax);

            double db = a.DiaV;
            double dh = a.DiaH;
            double rhov = Math.Max(r.RhoVReq, r.RhoVMin);
            // These ratios feed the test below. It switches to two curtains when one curtain
            // cannot reach spMin even with the 25 mm vertical or 20 mm horizontal bar, the same
            // caps SpacingFor uses.
            double rhoh = Math.Max(r.RhoHReq, r.RhoHMin);

            // one curtain cannot place the required ratio even with the largest bar: use two curtains
            if (pv.Curtains < 2 && (!Fits(rhov, 1, 25.0, g.T, a.SpMin) || !Fits(rhoh, 1, 20.0, g.T, a.SpMin)))
                pv.Curtains = 2;

            // dia goes by ref, so any larger size SpacingFor picks is written back into DiaV.
            pv.SpV = SpacingFor(rhov, pv.Curtains, ref db, 25.0, g.T,
                                SwCode.MaxSpacingVertical(g.Lw, g.T), a.SpStep, a.SpMin);
            pv.DiaV = db;
            pv.SpH = SpacingFor(rhoh, pv.Curtains, ref dh, 20.0, g.T,
                                SwCode.MaxSpacingHorizontal(g.Lw, g.T), a.SpStep, a.SpMin);
            pv.DiaH = dh;
            // the user cover is a floor; raise it to the minimum for the chosen bars
            pv.Cover = Math.Max(a.Cover, MinCover(a.Exposed, pv));

            // ProposeBoundary reads pv.Cover and pv.DiaH, so it must run after both are set.
            ProposeBoundary(g, m, p, a, r, pv);
            // re-check the minimum cover now that the boundary ties are known
            pv.Cover = Math.Max(pv.Cover, MinCover(a.Exposed, pv));
            // Writing cover and edge into g makes later pitch, quantity and 3D calls use this
            // proposal.
            g.Cover = pv.Cover;
            g.Edge = EdgeFor(pv);
            return pv;
        }

        public static void ProposeBoundary(SwGeometry g, SwMaterial m, SwPrefs p, SwAutoPrefs a, SwStoryResult r, SwProvided pv)
        {
            // Clears the zone first so an early return leaves no boundary zone.
            pv.BeLen = 0.0;
            pv.BeBars = 0;
            pv.BeDia = a.DiaBe;
            bool need = r.BeAsReq > 0.0 || r.BoundaryRequired;
            if (!need) return;

            // The shortest zone is the required length, but at least the wall thickness, rounded
            // up to 50 mm: 430 with T = 250 gives 450.
            double minLen = Math.Ceiling(Math.Max(r.BeLenReq, g.T) / 50.0 - 1e-9) * 50.0;
            // The longest zone is 0.35 Lw floored to 50 mm, but never shorter than the shortest.
            double maxLen = Math.Max(minLen, Math.Floor(MaxBeLenFactor * g.Lw / 50.0) * 50.0);
            // Boundary bars go in one or two curtains even when more web curtains exist.
            int curtains = Math.Max(1, Math.Min(pv.Curtains, 2));
            double asNeed = Math.Max(r.BeAsReq, 0.0);

            // shortest length first; for each length the smallest bar size from DiaBe up whose
            // required number of bars fits in that length
            double fbLen = minLen, fbDia = a.DiaBe;
            int fbKcols = 2;
            for (double len = minLen; len <= maxLen + 1e-9; len += 50.0)
            {
                for (int bi = 0; bi < SwCode.BarSizes.Length; bi++)
                {
                    double dia = SwCode.BarSizes[bi];
                    if (dia < a.DiaBe) continue;
                    double area = SwProvided.BarArea(dia);
                    // Columns per curtain needed for the area, at least two; the -1e-9 keeps an
                    // exact quotient from rounding up.
                    int kcols = Math.Max(2, (int)Math.Ceiling(asNeed / (curtains * area) - 1e-9));
                    // End-to-centre distance as in EdgeFor, but it uses the preferred tie size,
                    // since the actual tie is not designed yet.
                    double cover = pv.Cover + Math.Max(a.DiaTie, pv.DiaH) + dia / 2.0;
                    // Centre pitch of one bar plus the larger of 40 mm and 1.5 bar diameters of
                    // clear space.
                    double clearMin = dia + Math.Max(40.0, 1.5 * dia);
                    // Columns that fit the length: 600 mm, an edge of 62 and a 20 mm bar (pitch
                    // 60) give floor(476 / 60) + 1 = 8.
                    int capacity = (int)Math.Floor((len - 2.0 * cover) / clearMin + 1e-9) + 1;
                    if (capacity >= kcols)
                    {
                        pv.BeLen = len;
                        pv.BeDia = dia;
                        pv.BeBars = curtains * kcols;
                        return;
                    }
                    // nothing fits: keep the full length with the largest bar at its capacity
                    if (len == maxLen && dia == SwCode.BarSizes[SwCode.BarSizes.Length - 1])
                    {
                        // The fallback is recorded only at the longest length with the largest
                        // table size, at its capacity but with at least two columns.
                        fbLen = len;
                        fbDia = dia;
                        fbKcols = Math.Max(2, capacity);
                    }
                }
            }
            // No fit: the fallback is used, or minLen with DiaBe and two columns if it was never
            // recorded.
            pv.BeLen = fbLen;
            pv.BeDia = fbDia;
            pv.BeBars = curtains * fbKcols;
        }

        // length of a straight run with standard 90-degree hooks: the straight part up to the bends,
        // the bend arcs and the hook extensions
        public static double LengthWith90Hooks(double run, double db, double cover, int hooks)
        {
            // Half the bend diameter is the inner bend radius.
            double half = SwCode.BendDia(db) / 2.0;
            // Each hook shortens the straight run by one bar diameter plus that radius.
            double hookIncrement = hooks * (db + half);
            double adjusted = run - hookIncrement;
            // It then adds a quarter arc on the bar centreline, radius half + db/2, plus the hook
            // extension.
            return adjusted + hooks * (Math.PI / 2.0 * (half + db / 2.0) + SwCode.Hook90Ext(db));
        }
        public static double HoopLength(double bcLen, double bcThk, double db)
        {
            // The core rectangle perimeter plus two 135-degree hook extensions, with nothing
            // deducted for the corner bends.
            return 2.0 * (bcLen + bcThk) + 2.0 * SwCode.Hook135Ext(db); // two 135-degree hooks
        }
        public static double CrossTieLength(double span, double db)
        {
            // The span plus one 135-degree and one 90-degree hook extension.
            return span + SwCode.Hook135Ext(db) + SwCode.Hook90Ext(db);
        }
        /// <summary>
        /// The result selects the lap length in SwCode.LapClassB for both web and boundary bars.
        /// </summary>
        public static bool GoodSpacing(double pitch, double db, double cover)
        {
            // clear spacing of at least 2 db and cover of at least db
            return (pitch - db) >= 2.0 * db && cover >= db;
        }

        public static SwStoryQuantity Quantities(SwGeometry g, SwMaterial m, SwPrefs p, SwProvided pv,
                                                 double storyH, bool first, bool top, string tag)
        {
            SwStoryQuantity q = new SwStoryQuantity();
            // Millimetre dimensions cubed times 1e-9 give cubic metres.
            q.Concrete = g.Lw * g.T * storyH * 1e-9;

            bool be = pv.BeBars > 0 && pv.BeLen > 0.0;
            // The pitch relies on g.Edge, which Propose set.
            double pitch = ActualVerticalPitch(g, pv);

            // vertical web bars: lap at the top unless top story, hooked into the base on the first story
            List<double> webYs = SwSteel.DistributedY(g, pv);
            double lapB = SwCode.LapClassB(pv.DiaV, m, GoodSpacing(pitch, pv.DiaV, pv.Cover));
            q.LapV = lapB;
            double ldhV = SwCode.Ldh(pv.DiaV, m);
            // First-story bars add the hooked development length and a 90-degree extension for
            // anchorage into the base.
            double hookV = first ? ldhV + SwCode.Hook90Ext(pv.DiaV) : 0.0;
            // With storyH 3000 and a 600 lap, not first and not top, the bar is 3600 mm.
            double lenV = storyH + (top ? 0.0 : lapB) + hookV;
            // Every distributed position carries one bar per curtain.
            int totalV = webYs.Count * pv.Curtains;
            if (totalV > 0) q.Items.Add(new SwBarItem { Mark = tag + "V", Desc = "vertical web bars",
                Shape = first ? "straight + 90 hook at base" : "straight", Dia = (int)pv.DiaV, Count = totalV, Length = lenV });

            // boundary vertical bars at both wall ends
            if (be)
            {
                List<double> bYs = SwSteel.BoundaryY(g, pv);
                int gcols = bYs.Count;
                // A single column gets a huge spacing so that GoodSpacing passes.
                double bSpacing = gcols > 1 ? (pv.BeLen - 2.0 * g.Edge) / (gcols - 1) : 1e9;
                double lapBe = SwCode.LapClassB(pv.BeDia, m, GoodSpacing(bSpacing, pv.BeDia, pv.Cover));
                q.LapBe = lapBe;
                double hookBe = first ? SwCode.Ldh(pv.BeDia, m) + SwCode.Hook90Ext(pv.BeDia) : 0.0;
                double lenBe = storyH + (top ? 0.0 : lapBe) + hookBe;
                // BeBars counts one zone, so it is doubled for the two wall ends.
                q.Items.Add(new SwBarItem { Mark = tag + "B", Desc = "boundary vertical bars (2 zones)",
                    Shape = first ? "straight + 90 hook at base" : "straight", Dia = (int)pv.BeDia, Count = 2 * pv.BeBars, Length = lenBe });
            }

            // horizontal web bars (full length + hooks)
            double cover = pv.Cover;
            // Bars fit over the height less cover top and bottom: 3000 with cover 40 and SpH 200
            // gives floor(14.6) + 1 = 15.
            int qtyH = Math.Max(1, (int)Math.Floor((storyH - 2.0 * cover) / Math.Max(pv.SpH, 1.0) + 1e-9) + 1);
            q.Ldh = SwCode.Ldh(pv.DiaH, m);
            q.HookH = SwCode.Hook90Ext(pv.DiaH);
            // The straight run is the wall length less cover at both ends, with a hook at each
            // end.
            double lenH = LengthWith90Hooks(g.Lw - 2.0 * pv.Cover, pv.DiaH, pv.Cover, 2);
            q.Items.Add(new SwBarItem { Mark = tag + "H", Desc = "horizontal web bars",
                Shape = "straight + 90 hooks both ends", Dia = (int)pv.DiaH, Count = qtyH * pv.Curtains, Length = lenH });

            // boundary hoops and cross-ties in both zones
            if (be)
            {
                double bcLen, bcThk, ach, ag;
                CoreDims(g, pv, out bcLen, out bcThk, out ach, out ag);
                // Hoops use the same count formula as the horizontal bars, but with the tie
                // spacing.
                int hoopsPerZone = Math.Max(1, (int)Math.Floor((storyH - 2.0 * cover) / Math.Max(pv.TieSp, 1.0) + 1e-9) + 1);
                q.Items.Add(new SwBarItem { Mark = tag + "T", Desc = "boundary hoops (2 zones)",
                    Shape = "closed hoop, 135 hooks", Dia = (int)pv.TieDia, Count = 2 * hoopsPerZone, Length = HoopLength(bcLen, bcThk, pv.TieDia) });
                // Legs beyond the two hoop legs in each direction become separate cross-ties.
                int crossAlong = Math.Max(0, pv.TieLegsAlong - 2);
                int crossAcross = Math.Max(0, pv.TieLegsAcross - 2);
                if (crossAlong > 0) q.Items.Add(new SwBarItem { Mark = tag + "X", Desc = "cross-ties across thickness",
                    Shape = "135/90 hooks", Dia = (int)pv.TieDia, Count = 2 * hoopsPerZone * crossAlong, Length = CrossTieLength(bcThk, pv.TieDia) });
                if (crossAcross > 0) q.Items.Add(new SwBarItem { Mark = tag + "Y", Desc = "cross-ties along length",
                    Shape = "135/90 hooks", Dia = (int)pv.TieDia, Count = 2 * hoopsPerZone * crossAcross, Length = CrossTieLength(bcLen, pv.TieDia) });
            }

            // Steel is the sum of each item's Weight, as SwBarItem computes it.
            foreach (SwBarItem it in q.Items) q.Steel += it.Weight;
            return q;
        }

        public static SwStoryDesign DesignStory(SwGeometry g0, SwMaterial m, SwPrefs p, SwAutoPrefs a, IList<SwDemand> dem)
        {
            SwStoryDesign d = new SwStoryDesign();

            // scale the requirements up until the capacity checks pass
            SwGeometry g = new SwGeometry();
            // A fresh geometry keeps g0 unchanged even though Propose writes Cover and Edge.
            g.Lw = g0.Lw; g.T = g0.T; g.Hw = g0.Hw; g.Hu = g0.Hu;
            g.Cover = a.Cover; g.Edge = g0.Edge;
            // Requirements are computed once; later attempts only scale them.
            SwStoryResult res = SwDesigner.Required(g, m, p, dem, a.DiaV);
            double scale = 1.0;
            SwProvided pv = null;
            SwTieCheck tc = null;
            // Notes that Check appends are trimmed at each attempt, so only the last attempt's
            // notes remain.
            int baseNotes = res.Notes.Count;
            for (int attempt = 0; attempt < 40; attempt++)
            {
                while (res.Notes.Count > baseNotes) res.Notes.RemoveAt(res.Notes.Count - 1);

                // The first attempt uses the unscaled result directly.
                SwStoryResult r = res;
                if (attempt > 0)
                {
                    // Later attempts scale only the ratios and the boundary area; lengths, minimum
                    // ratios and flags are copied unchanged.
                    r = new SwStoryResult();
                    r.RhoVReq = res.RhoVReq * scale; r.RhoHReq = res.RhoHReq * scale;
                    r.RhoVMin = res.RhoVMin; r.RhoHMin = res.RhoHMin;
                    r.BeAsReq = res.BeAsReq * scale; r.BeLenReq = res.BeLenReq;
                    r.BoundaryRequired = res.BoundaryRequired; r.VuMax = res.VuMax;
                }

                // Each attempt starts from the input edge distance, because Propose overwrote it
                // last time.
                g.Edge = g0.Edge;
                pv = Propose(g, m, p, a, r);
                // Ties are designed only when the proposal has boundary bars; otherwise tc stays
                // null.
                tc = pv.BeBars > 0 ? DesignTies(g, m, p, a, pv) : null;
                // Check writes its ratios into the unscaled res, which the stop test reads.
                SwDesigner.Check(g, m, p, pv, dem, res);
                if ((res.DcPm <= 1.0 && res.DcShear <= 1.0) || res.SectionInadequate) break;
                // Growth of 1 % per attempt, so the last of 40 attempts uses 1.01^39 ≈ 1.474; if
                // none passes, the last proposal is kept.
                scale *= 1.01;
            }

            d.Required = res;
            d.Provided = pv;
            d.Tie = tc;
            d.Geometry = g;
            d.Warnings = Warnings(g, m, p, a, pv, res, tc);
            return d;
        }

        // minimum cover by exposure and the controlling bar
        public static double MinCover(bool exposed, SwProvided pv)
        {
            // The controlling bar is the horizontal bar, or the larger of it and the tie when
            // boundary bars exist.
            double dv = pv.BeBars > 0 ? Math.Max(pv.DiaH, pv.TieDia) : pv.DiaH;
            // Exposed faces get 40 mm up to 16 mm bars and 50 mm above; interior faces get 20 mm
            // up to 36 mm bars and 40 mm above.
            return exposed ? (dv <= 16.0 ? 40.0 : 50.0) : (dv <= 36.0 ? 20.0 : 40.0);
        }

        public static List<string> Warnings(SwGeometry g, SwMaterial m, SwPrefs p, SwAutoPrefs a, SwProvided pv, SwStoryResult res, SwTieCheck tie)
        {
            List<string> w = new List<string>();
            double pitch = ActualVerticalPitch(g, pv);
            // Clear spacing is the actual centre pitch less one bar diameter.
            if (pitch - pv.DiaV < Math.Max(25.0, pv.DiaV)) w.Add("Clear spacing of vertical bars " + (pitch - pv.DiaV).ToString("0") + " mm < max(25, db) (ACI 318-19 25.2.1).");
            double clearH = pv.SpH - pv.DiaH;
            if (clearH < Math.Max(25.0, pv.DiaH)) w.Add("Clear spacing of horizontal bars " + clearH.ToString("0") + " mm < max(25, db) (ACI 318-19 25.2.1).");
            double minCover = MinCover(a.Exposed, pv);
            if (pv.Cover + 1e-9 < minCover) w.Add("Cover " + pv.Cover.ToString("0") + " mm < " + minCover.ToString("0") + " mm (ACI 318-19 Table 20.5.1.3.1" + (a.Exposed ? ", exposed" : ", interior") + ").");

            // The total provided vertical area is divided by g.Ag for the overall ratio.
            double asTotal = SwSteel.Total(SwSteel.Actual(g, pv));
            double rho = asTotal / g.Ag;
            if (rho > 0.08) w.Add("Total vertical steel ratio " + rho.ToString("0.000") + " > 0.08 (ACI 318-19 10.6.1.1).");
            // The web ratio comes from the curtains, bar area and spacing alone, with boundary
            // bars left out.
            double rhoV = pv.Curtains * SwProvided.BarArea(pv.DiaV) / (g.T * Math.Max(pv.SpV, 1.0));
            if (rhoV > 0.01 + 1e-9 && !(pv.BeBars > 0)) w.Add("Web vertical ratio " + rhoV.ToString("0.0000") + " > 0.01: vertical bars need lateral ties (ACI 318-19 11.7.4.1) - provide a boundary zone with ties.");
            if (g.T > 250.0 && pv.Curtains < 2) w.Add("Two curtains required for T > 250 mm (ACI 318-19 11.7.2.3).");
            if (pv.Curtains > 2) w.Add("More than two curtains: not modelled by the layout generator.");

            // Room between the two horizontal layers for a 90-degree hook turned inward.
            double wallCore = g.T - 2.0 * pv.Cover - 2.0 * pv.DiaH;
            if (pv.Curtains >= 2 && wallCore < SwCode.Hook90Ext(pv.DiaH)) w.Add("90 degree hook extension 12 db = " + SwCode.Hook90Ext(pv.DiaH).ToString("0") + " mm does not fit the thickness (" + wallCore.ToString("0") + " mm available, ACI 318-19 25.3.1).");

            if (pv.BeBars > 0 && pv.BeLen > 0.0)
            {
                double ldhH = SwCode.Ldh(pv.DiaH, m);
                // The core length from the wall end, deducting cover only.
                double coreLen = pv.BeLen - pv.Cover;
                if (coreLen < ldhH) w.Add("Horizontal bars: boundary core length " + coreLen.ToString("0") + " mm < ldh = " + ldhH.ToString("0") + " mm (ACI 318-19 25.4.3.1; web bars anchored in the confined core, 18.10.2.3).");
                // Tie notes are passed on only when the tie check failed.
                if (tie != null && !tie.Ok) w.AddRange(tie.Notes);
                int gcols = SwSteel.BoundaryColumns(pv);
                // The same boundary column pitch as in Quantities.
                double bSpacing = gcols > 1 ? (pv.BeLen - 2.0 * g.Edge) / (gcols - 1) : 1e9;
                if (gcols > 1 && bSpacing - pv.BeDia < Math.Max(40.0, 1.5 * pv.BeDia))
                    w.Add("Clear spacing of boundary bars " + (bSpacing - pv.BeDia).ToString("0") + " mm < max(40, 1.5 db) (ACI 318-19 25.2.3).");
            }
            else if (p.Mode == SwDesignMode.SpecialCh18 && res != null && res.BoundaryRequired)
                w.Add("A special boundary element is required here (ACI 318-19 18.10.6) but none is provided.");

            if (res != null)
            {
                // Story notes are appended without repeating a message already present.
                foreach (string note in res.Notes) if (!w.Contains(note)) w.Add(note);
            }
            return w;
        }
    }

    /// <summary>
    /// One bar centreline in metres, tagged with a SwRebar3D Kind value and its story number.
    /// </summary>
    public sealed class SwRebarPath
    {
        public int Kind;        // see Kind*
        /// <summary>
        /// The diameter is in metres, like the points.
        /// </summary>
        public double DiaM;
        public int Story;
        public List<double[]> Pts = new List<double[]>(); // m, wall frame (x = length, y = thickness, z = height)
    }

    /// <summary>Builds the 3D rebar centrelines for one story.</summary>
    public static class SwRebar3D
    {
        public const int KindWebV = 0;      // distributed vertical web bars
        public const int KindBndV = 1;      // boundary vertical bars
        public const int KindHoriz = 2;     // horizontal web bars (hooked both ends)
        public const int KindHoop = 3;      // outer hoop
        public const int KindCross = 4;     // cross-tie

        /// <summary>
        /// Builds one xyz point.
        /// </summary>
        static double[] P(double x, double y, double z) { return new[] { x, y, z }; }

        // one story's reinforcement from wall base (zLo) to wall top (zHi), both in m
        public static List<SwRebarPath> Story(SwGeometry g, SwMaterial m, SwProvided pv,
                                              double zLo, double zHi, bool first, bool top, int storyNo, bool showHooks)
        {
            List<SwRebarPath> list = new List<SwRebarPath>();
            // Millimetre inputs become metres for the 3D paths.
            double lw = g.Lw / 1000.0, thk = g.T / 1000.0;
            double cov = pv.Cover / 1000.0;
            bool be = pv.BeBars > 0 && pv.BeLen > 0.0;

            double dh = pv.DiaH / 1000.0, dv = pv.DiaV / 1000.0, dw = pv.TieDia / 1000.0, db = pv.BeDia / 1000.0;
            // bar centreline offsets from the wall mid-plane: horizontals outside, verticals inside them
            double yH = thk / 2.0 - cov - dh / 2.0 - (be ? Math.Max(0.0, dw - dh) : 0.0);
            // Vertical bars sit inside the horizontals, or inside the larger of tie and horizontal
            // when ties exist: thk 0.3, cov 0.04, dh 0.012 and dv 0.016 give yV = 0.09.
            double yV = thk / 2.0 - cov - (be ? Math.Max(dw, dh) : dh) - dv / 2.0;
            // Boundary bars are offset like the web verticals, but by their own diameter.
            double yB = thk / 2.0 - cov - (be ? Math.Max(dw, dh) : dh) - db / 2.0;
            // Boundary bars are drawn in at most two curtains.
            int curt = Math.Max(1, Math.Min(pv.Curtains, 2));

            double storyH = zHi - zLo;

            // distributed vertical web bars
            double lap = SwCode.LapClassB(pv.DiaV, m, SwDetailing.GoodSpacing(SwDetailing.ActualVerticalPitch(g, pv), pv.DiaV, pv.Cover)) / 1000.0;
            // Only first-story bars get an embedment below the base.
            double hook = first ? SwCode.Ldh(pv.DiaV, m) / 1000.0 : 0.0;
            double hookExt = SwCode.Hook90Ext(pv.DiaV) / 1000.0;
            // The bend radius is measured to the bar centreline.
            double rBend = (SwCode.BendDia(pv.DiaV) / 2.0 + pv.DiaV / 2.0) / 1000.0;

            foreach (double y in SwSteel.DistributedY(g, pv))
            {
                double yy = y / 1000.0;
                for (int kc = 0; kc < pv.Curtains; kc++)
                {
                    // The first curtain goes on the positive face and the others on the negative;
                    // a single curtain sits on the mid-plane.
                    double yOff = (kc == 0 ? 1 : -1) * yV;
                    if (pv.Curtains == 1) yOff = 0.0;
                    list.Add(VerticalBar(yy, yOff, zLo, zHi, first, top, hook, hookExt, rBend, lap, dv, lw, storyNo, KindWebV));
                }
            }

            // boundary vertical bars, mirrored at both wall ends
            if (be)
            {
                // The boundary lap is taken with the spacing flag fixed to true.
                double lapBe = SwCode.LapClassB(pv.BeDia, m, true) / 1000.0;
                double hookBe = first ? SwCode.Ldh(pv.BeDia, m) / 1000.0 : 0.0;
                double hookExtBe = SwCode.Hook90Ext(pv.BeDia) / 1000.0;
                double rBendBe = (SwCode.BendDia(pv.BeDia) / 2.0 + pv.BeDia / 2.0) / 1000.0;
                List<double> bYs = SwSteel.BoundaryY(g, pv);
                for (int li = 0; li < bYs.Count; li++)
                {
                    for (int end = 0; end < 2; end++)
                    {
                        // BoundaryY positions are measured from the wall end; the second end
                        // mirrors them as lw minus the position.
                        double x = end == 0 ? bYs[li] / 1000.0 : lw - bYs[li] / 1000.0;
                        for (int kc = 0; kc < curt; kc++)
                        {
                            double yOff = curt == 1 ? 0.0 : (kc == 0 ? yB : -yB);
                            list.Add(VerticalBar(x, yOff, zLo, zHi, first, top, hookBe, hookExtBe, rBendBe, lapBe, db, lw, storyNo, KindBndV));
                        }
                    }
                }
            }

            // horizontal web bars with 90-degree hooks at both ends, turned toward the wall core
            int qth = Math.Max(1, (int)Math.Floor((storyH * 1000.0 - 2.0 * pv.Cover) / Math.Max(pv.SpH, 1.0) + 1e-9) + 1);
            double bendR = (SwCode.BendDia(pv.DiaH) / 2.0 + pv.DiaH / 2.0) / 1000.0;
            double hoExt = SwCode.Hook90Ext(pv.DiaH) / 1000.0;
            for (int k = 0; k < qth; k++)
            {
                // The first bar is a cover plus half a bar above the base, and bars rise by SpH;
                // the break stops any bar past zHi - cov.
                double z = zLo + cov + dh / 2.0 + k * pv.SpH / 1000.0;
                if (z > zHi - cov) break;
                for (int kc = 0; kc < pv.Curtains; kc++)
                {
                    double yOff = (kc == 0 ? 1 : -1) * yH;
                    if (pv.Curtains == 1) yOff = 0.0;
                    // Each hook turns toward the opposite face, so a positive-face bar hooks
                    // toward -y; a single curtain hooks toward +y.
                    double hookDir = pv.Curtains == 1 ? 1.0 : (yOff > 0.0 ? -1.0 : 1.0);
                    double xStart = cov + dh / 2.0;
                    double xEnd = lw - cov - dh / 2.0;
                    List<double[]> pts = new List<double[]>();
                    // Hook tip, straight run and hook tip as four points; they are smoothed into
                    // bends only when showHooks is set.
                    pts.Add(P(xStart, yOff + hookDir * hoExt, z));
                    pts.Add(P(xStart, yOff, z));
                    pts.Add(P(xEnd, yOff, z));
                    pts.Add(P(xEnd, yOff + hookDir * hoExt, z));
                    SwRebarPath hp = new SwRebarPath { Kind = KindHoriz, DiaM = dh, Story = storyNo };
                    hp.Pts = showHooks ? GlRebarGeometryBridge.Smooth(pts, bendR, 5) : pts;
                    list.Add(hp);
                }
            }

            // boundary hoops and cross-ties at both wall ends
            if (be)
            {
                // The same core dimensions as CoreDims, converted to metres.
                double bcLen = (pv.BeLen - pv.Cover - pv.TieDia) / 1000.0;
                double bcThk = (g.T - 2.0 * pv.Cover - pv.TieDia) / 1000.0;
                int nHoops = Math.Max(1, (int)Math.Floor((storyH * 1000.0 - 2.0 * pv.Cover) / Math.Max(pv.TieSp, 1.0) + 1e-9) + 1);
                double halfThk = bcThk / 2.0;
                for (int kk = 0; kk < nHoops; kk++)
                {
                    // Hoops start a cover plus half a tie above the base and step by TieSp.
                    double z = zLo + cov + dw / 2.0 + kk * pv.TieSp / 1000.0;
                    if (z > zHi - cov) break;
                    for (int end = 0; end < 2; end++)
                    {
                        // The left zone starts a cover plus half a tie from x = 0; the right zone
                        // ends the same distance from lw.
                        double xa = end == 0 ? cov + dw / 2.0 : lw - cov - dw / 2.0 - bcLen;
                        double xb = xa + bcLen;
                        SwRebarPath hoop = new SwRebarPath { Kind = KindHoop, DiaM = dw, Story = storyNo };
                        // The hoop is centred on the wall mid-plane across the thickness.
                        hoop.Pts = GlRebarGeometryBridge.Hoop(xa, xb, -halfThk, halfThk, z, dw);
                        list.Add(hoop);
                        int crossAlong = Math.Max(0, pv.TieLegsAlong - 2);
                        for (int c = 1; c <= crossAlong; c++)
                        {
                            // Cross-ties divide the length evenly: one cross-tie in a 0.55 m core
                            // sits 0.275 m from xa.
                            double x = xa + bcLen * c / (crossAlong + 1);
                            SwRebarPath ct = new SwRebarPath { Kind = KindCross, DiaM = dw, Story = storyNo };
                            ct.Pts.Add(P(x, -halfThk, z));
                            ct.Pts.Add(P(x, halfThk, z));
                            list.Add(ct);
                        }
                        int crossAcross = Math.Max(0, pv.TieLegsAcross - 2);
                        for (int c = 1; c <= crossAcross; c++)
                        {
                            // Cross-ties along the length divide the core thickness evenly.
                            double y = -halfThk + 2.0 * halfThk * c / (crossAcross + 1);
                            SwRebarPath ct = new SwRebarPath { Kind = KindCross, DiaM = dw, Story = storyNo };
                            ct.Pts.Add(P(xa, y, z));
                            ct.Pts.Add(P(xb, y, z));
                            list.Add(ct);
                        }
                    }
                }
            }
            return list;
        }

        // one vertical bar polyline: hooked anchorage below the first story, otherwise a lap splice
        // cranked inward by one bar diameter at the base; extends by a lap above unless top story
        static SwRebarPath VerticalBar(double x, double y, double zLo, double zHi, bool first, bool top,
                                       double emb, double hook, double r, double lap, double dia, double wallL,
                                       int storyNo, int kind)
        {
            SwRebarPath pth = new SwRebarPath { Kind = kind, DiaM = dia, Story = storyNo };
            // The cranked arm moves one diameter toward the mid-plane; a bar on the mid-plane
            // stays put.
            double yArm = y > 0 ? y - dia : (y < 0 ? y + dia : y);
            double yEnd = first ? y : yArm;
            // First-story bars start below the base by the embedment length.
            double zStart = first ? zLo - emb : zLo;
            List<double[]> pts = new List<double[]>();
            if (first)
            {
                // The hook is placed first, then the bar corner, so the polyline runs from the
                // hook tip upward.
                double sgn = x < wallL / 2.0 ? 1.0 : -1.0; // hook points toward the wall centre
                pts.Add(P(x + sgn * hook, y, zStart));
                pts.Add(P(x, y, zStart));
            }
            else pts.Add(P(x, yEnd, zStart));
            if (!first)
            {
                // offset over the lap, then return to the bar line over six times the offset
                double jZ = zLo + lap;
                // The lapped bar runs on the offset line up to zLo + lap, then returns over six
                // offsets: 6 × 0.016 = 0.096 m for a 16 mm bar.
                pts.Add(P(x, yArm, jZ));
                double ddar = Math.Abs(y - yArm);
                pts.Add(P(x, y, jZ + 6.0 * ddar));
            }
            // Every story but the top extends one lap above zHi to splice with the next story.
            double zTop = top ? zHi : zHi + lap;
            pts.Add(P(x, y, zTop));
            // Only first-story bars have a hook to smooth.
            pth.Pts = first ? GlRebarGeometryBridge.Smooth(pts, r, 5) : pts;
            return pth;
        }
    }

    /// <summary>Optional geometry hooks for bend smoothing and hoops; plain polylines when unset.</summary>
    public static class GlRebarGeometryBridge
    {
        /// <summary>
        /// Static delegates shared by every caller; set them once before building paths.
        /// </summary>
        public static Func<List<double[]>, double, int, List<double[]>> SmoothFn;
        public static Func<double, double, double, double, double, double, List<double[]>> HoopFn;
        public static List<double[]> Smooth(List<double[]> pts, double radius, int arcSegs)
        {
            // Without a smoother the input list comes back unchanged.
            return SmoothFn != null ? SmoothFn(pts, radius, arcSegs) : pts;
        }
        public static List<double[]> Hoop(double xa, double xb, double ya, double yb, double z, double dia)
        {
            // A null hoop from the delegate falls back to the plain rectangle.
            if (HoopFn != null) { List<double[]> r = HoopFn(xa, xb, ya, yb, z, dia); if (r != null) return r; }
            List<double[]> hp = new List<double[]>();
            hp.Add(new double[] { xa, ya, z }); hp.Add(new double[] { xb, ya, z });
            hp.Add(new double[] { xb, yb, z }); hp.Add(new double[] { xa, yb, z });
            // Five points, the last repeating the first, give a closed outline.
            hp.Add(new double[] { xa, ya, z }); // closing leg back to the start
            return hp;
        }
    }


    /// <summary>Design state of one story.</summary>
    public sealed class SwStoryRecord
    {
        public int Story;
        public string Name = "";
        public double ZLo;
        public double ZHi;
        public bool First;
        public bool Top;
        public SwStoryDesign Design;
        public List<SwDemand> Demands = new List<SwDemand>();
        public SwProvided Provided;
        public bool Edited;
        public List<string> Warnings = new List<string>();
        public SwStoryResult Result;
        public SwTieCheck Tie;
        public SwStoryQuantity Qty;
        public SwGeometry Geo;
        /// <summary>
        /// The governing ratio is the larger of the axial-flexure and shear ratios, and 0 before
        /// any result exists.
        /// </summary>
        public double Dc { get { return Result == null ? 0.0 : Math.Max(Result.DcPm, Result.DcShear); } }
        public string Status
        {
            get
            {
                if (Result == null) return "-";
                // Failure outranks warnings; any warning alone gives WARN.
                if (Result.SectionInadequate || Dc > 1.0 + 1e-9) return "FAIL";
                if (Warnings.Count > 0) return "WARN";
                return "OK";
            }
        }
    }
}
