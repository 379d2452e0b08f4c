/*
 * Computes, for one trial neutral-axis depth, the factored axial force and two moments of a
 * concrete section with bars, and builds and stores a default rectangular or box bar layout for a
 * section. CalculateFactoredForces clips the section polygon in the static secCoor1 against a cut
 * line to get the compressed concrete block, then adds the bar forces. All its inputs and scratch
 * values travel in an InteractionState passed by ref, so the caller must fill the section, bar and
 * factor fields first. InsertSectionDefaultReinforcement reads the section's draft settings and
 * places side and corner bars using the static EDBarsNumbers and EDCoverR arrays. It then copies
 * the results into the section's DraftDesigner arrays, which are indexed from 1.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Looked up by name among the open forms each time an instance of this class is
        /// constructed.
        /// </summary>
        Form Fm = System.Windows.Forms.Application.OpenForms["MainForm"];

        public static int[] DesignLoadsCombination = new int[100];
        /// <summary>
        /// Section polygon vertices, one row per vertex, with column 0 as x and column 1 as y.
        /// CalculateFactoredForces reads only those two columns, so it handles at most 20 vertices.
        /// </summary>
        public static double[,] secCoor1 = new double[20, 20];
        /// <summary>
        /// Cover for each of the four sides, indexed 1 to 4 with slot 0 unused.
        /// </summary>
        public static double[] EDCoverR = new double[5];
        public static double[] EDX1R = new double[5];
        public static double[] EDY1R = new double[5];       
        /// <summary>
        /// Intermediate bars per side, not counting the corner bars, indexed 1 to 4 like EDCoverR.
        /// </summary>
        public static int[] EDBarsNumbers = new int[5];



        public static double[] PaLAngle = new double[40];
        public static double[] MomAngle = new double[40];
        public static double[] Mom2Angle = new double[40];
        public static double[] Mom3Angle = new double[40];
        public static double ass = 0;
        public static double ass1 = 0;

        /// <summary>
        /// All three outputs stay zero unless a compressed block of nonzero area is found. The
        /// block depth is CsDepth times beta, measured from yExt in the frame rotated by sina and
        /// cosa. The concrete force is the net block area times concMPa and acts at the block
        /// centroid. Each bar force is its elastic stress, capped at plus or minus FyBar, times its
        /// area. The total and its moments are scaled by phi, which can depend on the largest
        /// negative bar strain.
        /// </summary>
        private static void CalculateFactoredForces(double CsDepth, out double factoredP, out double factoredM2, out double factoredM3, ref InteractionState state)
        {
            factoredP = 0;
            factoredM2 = 0;
            factoredM3 = 0;
            // Guards the division by CsDepth in the bar strain step, so depths at or near zero
            // give a zero result.
            if (CsDepth < 0.000001) return;


            // Reset here because they are accumulated with += below, and state arrives by ref and
            // may still hold values from an earlier call.
            state.Fss = 0;
            state.FssM2 = 0;
            state.FssM3 = 0;
            state.ycg = 0;
            state.xcg = 0;



            // Depth of the compression block as a fraction beta of the neutral-axis depth; for
            // example, CsDepth 200 and beta 0.85 give 170.
            state.axb = CsDepth * state.beta;


            // Two points 1000 units either side along the direction (cosa, sina), offset by yExt -
            // axb along the normal (-sina, cosa), define the cut line in the frame of secCoor1.
            // The 1000 only fixes the direction, since the intersection formula below treats the
            // line as unbounded.
            state.xxj = -(state.yExt - state.axb) * state.sina + 1000 * state.cosa;
            state.yyj = (state.yExt - state.axb) * state.cosa + 1000 * state.sina;

            state.xxi = -(state.yExt - state.axb) * state.sina - 1000 * state.cosa;
            state.yyi = (state.yExt - state.axb) * state.cosa - 1000 * state.sina;

            // Rotating the points back gives xj = 1000 and xi = -1000, with yj = yi = yExt - axb,
            // so in the rotated frame the cut line is horizontal at that height.
            state.xj = state.xxj * state.cosa + state.yyj * state.sina;
            state.yj = -state.xxj * state.sina + state.yyj * state.cosa;

            state.xi = state.xxi * state.cosa + state.yyi * state.sina;
            state.yi = -state.xxi * state.sina + state.yyi * state.cosa;



            // h is the index of the last point written into secCoor2vct, so -1 means empty and h +
            // 1 is the point count.
            int h = -1;
            int i = 0;
            double d = 0;
            // Each vertex adds at most one point and each edge adds at most one crossing, so 2 *
            // secPointNo rows always suffice.
            double[,] secCoor2vct = new double[2 * state.secPointNo, 2];
            double k;
            double l;
            double dd;
            double xm;
            double ym;
            double dm;




            // Walks the polygon in order, appending each kept vertex and then the crossing on the
            // edge leaving it. The clipped polygon therefore comes out in the same winding order
            // as the section.
            for (i = 0; i < state.secPointNo; i++)
            {
                // The keep test compares secCoor2's second column with the cut height, while the
                // stored coordinates come from secCoor1. A vertex exactly at the cut height is not
                // kept here, but it can still be picked up as an edge crossing.
                if (state.secCoor2[i, 1] > state.yj && state.secCoor2[i, 1] > state.yi)
                {
                    h = h + 1;
                    secCoor2vct[h, 0] = secCoor1[i, 0];
                    secCoor2vct[h, 1] = secCoor1[i, 1];
                }
                // The closing edge from the last vertex back to the first is handled after the
                // loop.
                if (i != (state.secPointNo - 1))
                {
                    state.x1 = secCoor1[i, 0];
                    state.y1 = secCoor1[i, 1];
                    state.x2 = secCoor1[i + 1, 0];
                    state.y2 = secCoor1[i + 1, 1];

                    // Denominator of the two-line intersection. Zero means the edge is parallel to
                    // the cut line and has no single crossing, so the edge is skipped.
                    d = (state.x1 - state.x2) * (state.yyi - state.yyj) - (state.y1 - state.y2) * (state.xxi - state.xxj);
                    if (d == 0) goto LineLine1;

                    // Standard intersection of the line through (x1,y1),(x2,y2) with the line
                    // through (xxi,yyi),(xxj,yyj), in the secCoor1 frame.
                    state.xs = ((state.x1 * state.y2 - state.y1 * state.x2) * (state.xxi - state.xxj) - (state.x1 - state.x2) * (state.xxi * state.yyj - state.yyi * state.xxj)) / d;
                    state.ys = ((state.x1 * state.y2 - state.y1 * state.x2) * (state.yyi - state.yyj) - (state.y1 - state.y2) * (state.xxi * state.yyj - state.yyi * state.xxj)) / d;



                    // The crossing lies on the edge's line, so it is on the segment when its
                    // distance from the edge midpoint is at most half the edge length plus tol.
                    // For an edge from (0,0) to (10,0), k is 10 and the midpoint is (5,0). A
                    // crossing at (12,0) gives dm 7, and 7 - 5 = 2 exceeds a small tol, so it is
                    // dropped.
                    k = Math.Sqrt(Math.Pow(state.x1 - state.x2, 2) + Math.Pow(state.y1 - state.y2, 2));
                    l = (state.x1 + state.x2) / 2;
                    dd = (state.y1 + state.y2) / 2;
                    dm = Math.Sqrt(Math.Pow(l - state.xs, 2) + Math.Pow(dd - state.ys, 2));
                    if (dm - k / 2 <= state.tol)
                    {
                        h = h + 1;
                        secCoor2vct[h, 0] = state.xs;
                        secCoor2vct[h, 1] = state.ys;
                    }
                }
            LineLine1:;
            }



            // After the loop i equals secPointNo, so this selects the last vertex for the closing
            // edge back to vertex 0.
            i = i - 1;
            state.x1 = secCoor1[i, 0];
            state.y1 = secCoor1[i, 1];
            state.x2 = secCoor1[0, 0];
            state.y2 = secCoor1[0, 1];

            d = (state.x1 - state.x2) * (state.yyi - state.yyj) - (state.y1 - state.y2) * (state.xxi - state.xxj);
            if (d == 0) goto LineLine2;
            state.xs = ((state.x1 * state.y2 - state.y1 * state.x2) * (state.xxi - state.xxj) - (state.x1 - state.x2) * (state.xxi * state.yyj - state.yyi * state.xxj)) / d;
            state.ys = ((state.x1 * state.y2 - state.y1 * state.x2) * (state.yyi - state.yyj) - (state.y1 - state.y2) * (state.xxi * state.yyj - state.yyi * state.xxj)) / d;

            k = Math.Sqrt(Math.Pow(state.x1 - state.x2, 2) + Math.Pow(state.y1 - state.y2, 2));
            l = (state.x1 + state.x2) / 2;
            dd = (state.y1 + state.y2) / 2;
            dm = Math.Sqrt(Math.Pow(l - state.xs, 2) + Math.Pow(dd - state.ys, 2));
            if (dm - k / 2 <= state.tol)
            {
                h = h + 1;
                secCoor2vct[h, 0] = state.xs;
                secCoor2vct[h, 1] = state.ys;
            }

        LineLine2:;
            // Fewer than two points cannot enclose an area, so the outputs stay zero.
            if (h < 1) return;
            double areabvct = 0;


            // Shoelace sums over consecutive point pairs, walked backwards. xm, the cross product
            // of each pair, adds twice the signed area and weights both centroid sums. A crossing
            // found twice at a shared vertex sits in consecutive rows and adds a zero term.
            for (i = h; i > 0; i--)
            {
                xm = secCoor2vct[i, 0] * secCoor2vct[i - 1, 1] - secCoor2vct[i - 1, 0] * secCoor2vct[i, 1];
                areabvct = areabvct + xm / 2;
                state.xcg = state.xcg + (secCoor2vct[i, 0] + secCoor2vct[i - 1, 0]) * xm;
                state.ycg = state.ycg + (secCoor2vct[i, 1] + secCoor2vct[i - 1, 1]) * xm;
            }
            // Closes the loop with the pair joining the first point and the last one.
            ym = secCoor2vct[0, 0] * secCoor2vct[h, 1] - secCoor2vct[h, 0] * secCoor2vct[0, 1];
            areabvct = areabvct + ym / 2;
            state.xcg = state.xcg + (secCoor2vct[h, 0] + secCoor2vct[0, 0]) * ym;
            state.ycg = state.ycg + (secCoor2vct[0, 1] + secCoor2vct[h, 1]) * ym;


            // A degenerate block would divide by zero in the centroid step. The outputs stay zero,
            // but state.xcg and state.ycg keep their partial sums.
            if (Math.Abs(areabvct) < 0.000000000001) return;

            // The stored area is positive whichever way the polygon winds.
            state.areab = Math.Abs(areabvct);

            // Dividing by six times the signed area, not the absolute one, cancels the sign of the
            // sums, so the centroid is correct for either winding.
            state.xcg /= (6 * areabvct);
            state.ycg /= (6 * areabvct);



            // strainBarLimit ends as the yield strain of the bar with the largest negative strain,
            // and strainBarLimitMin as that strain's magnitude. With no negative strains they stay
            // at strainSy and 0.
            double strainBarLimit = state.strainSy;
            double strainBarLimitMin = 0;
            for (i = 0; i < state.SectionBarsNumber; i++)
            {
                // Linear strain profile: strainC at depth 0, zero at CsDepth, negative beyond it.
                // With strainC 0.003, CsDepth 200 and ds 500, the strain is 0.003 * (200 - 500) /
                // 200 = -0.0045.
                state.strainS[i] = state.strainC * (CsDepth - state.ds[i]) / CsDepth;
                double strainBarLimitI = state.strainSy;
                // A bar's own yield strain FyBar / EBar replaces strainSy only when EBar exceeds 1
                // and FyBar is positive.
                if (state.EBar[i] > 1 && state.FyBar[i] > 0) strainBarLimitI = state.FyBar[i] / state.EBar[i];
                double stressBarI = state.EBar[i] * state.strainS[i];
                // The stress is capped at plus or minus FyBar. For example, EBar 200000 and strain
                // -0.0045 give -900, which becomes -420 when FyBar is 420.
                if (stressBarI > state.FyBar[i]) stressBarI = state.FyBar[i];
                if (stressBarI < -state.FyBar[i]) stressBarI = -state.FyBar[i];
                state.Fsi[i] = stressBarI * state.AriaBar[i];
                state.Fss += state.Fsi[i];
                // Bar moments use the Coor1 x coordinate for M2 and the y coordinate for M3.
                state.FssM2 += state.Fsi[i] * state.Coor1[i, 0];
                state.FssM3 += state.Fsi[i] * state.Coor1[i, 1];
                // Uses >=, so when two magnitudes are equal the later bar's yield strain wins.
                if (state.strainS[i] < 0 && Math.Abs(state.strainS[i]) >= strainBarLimitMin)
                {
                    strainBarLimitMin = Math.Abs(state.strainS[i]);
                    strainBarLimit = strainBarLimitI;
                }
            }

            // Sums the area of bars with positive strain, which by the strain formula are those
            // with ds below CsDepth.
            double AreaBarInTension = 0;
            for (i = 0; i < state.SectionBarsNumber; i++)
            {
                if (state.strainS[i] > 0) AreaBarInTension += state.AriaBar[i];
            }

            // Concrete force is the block area less the area of the bars counted above, times
            // concMPa times 1,000,000. The bar areas are divided by 1,000,000 before the
            // subtraction.
            double Fsc = (state.areab - AreaBarInTension / 1000000) * state.concMPa * 1000000;


            // Unless WithtPhi is 1, phi stays at phic here.
            state.phi = state.phic;
            if (WithtPhi == 1)
            {
                // Linear transition from phic to phit across a strain span of strainC, starting at
                // the governing bar's yield strain. With strainBarLimit 0.002, strainC 0.003, phic
                // 0.65 and phit 0.9, a strain of 0.0035 gives 0.65 + 0.25 * 0.0015 / 0.003 =
                // 0.775. A strain of 0.002 or less gives 0.65, and 0.005 or more gives 0.9.
                double strainCompLimit = strainBarLimit + state.strainC;
                if (strainBarLimitMin <= strainBarLimit) state.phi = state.phic;
                else if (strainBarLimitMin < strainCompLimit) state.phi = state.phic + (state.phit - state.phic) * (strainBarLimitMin - strainBarLimit) / state.strainC;
                else state.phi = state.phit;
                // The clamps assume phic <= phit; if phic were larger, phi would always end at
                // phit.
                if (state.phi < state.phic) state.phi = state.phic;
                if (state.phi > state.phit) state.phi = state.phit;
            }


            // A negative net force, where bar tension outweighs compression, takes phit whatever
            // the WithtPhi setting.
            double p = state.Fss + Fsc;
            if (p < 0) state.phi = state.phit;

            factoredP = state.phi * p;
            // The concrete force acts at the block centroid, whose coordinates are multiplied by
            // 1000 before the bar moments FssM2 and FssM3 are added.
            factoredM2 = state.phi * (Fsc * state.xcg * 1000 + state.FssM2);
            factoredM3 = state.phi * (Fsc * state.ycg * 1000 + state.FssM3);

            return;
        }

        /// <summary>
        /// Inputs, scratch values and results for CalculateFactoredForces, passed by ref so
        /// intermediate values written there are visible to the caller afterwards. The array fields
        /// are references, so strains and forces written into strainS and Fsi land in the caller's
        /// arrays.
        /// </summary>
        private struct InteractionState
        {
            public double Fss;
            public double FssM2;
            public double FssM3;
            public double ycg;
            public double xcg;
            /// <summary>
            /// Block depth, equal to CsDepth * beta.
            /// </summary>
            public double axb;
            public double beta;
            public double xxj;
            /// <summary>
            /// Level in the rotated frame from which axb is subtracted to give the cut height.
            /// </summary>
            public double yExt;
            /// <summary>
            /// Sine and cosine of the rotation between the secCoor1 frame and the frame of
            /// secCoor2.
            /// </summary>
            public double sina;
            public double cosa;
            public double yyj;
            public double xxi;
            public double yyi;
            public double xj;
            public double yj;
            public double xi;
            public double yi;
            /// <summary>
            /// Number of vertices used from secCoor1 and secCoor2.
            /// </summary>
            public int secPointNo;
            public double[,] secCoor2;
            public double x1;
            public double y1;
            public double x2;
            public double y2;
            public double xs;
            public double ys;
            /// <summary>
            /// Allowance for accepting a crossing slightly past an edge end.
            /// </summary>
            public double tol;
            public double areab;
            public double strainSy;
            /// <summary>
            /// Per-bar strain from the linear profile, positive for ds less than CsDepth.
            /// </summary>
            public double[] strainS;
            public double strainC;
            public double[] ds;
            public double[] EBar;
            public double[] FyBar;
            /// <summary>
            /// Per-bar force, equal to capped stress times AriaBar.
            /// </summary>
            public double[] Fsi;
            public double[] AriaBar;
            public double[,] Coor1;
            public int SectionBarsNumber;
            public double concMPa;
            /// <summary>
            /// Resulting strength factor, bounded by phic below and phit above when the
            /// interpolation runs.
            /// </summary>
            public double phi;
            public double phic;
            public double phit;
        }

        /// <summary>
        /// Builds one rectangular outer shape, one inner bar line inset by the covers, intermediate
        /// bars along each side and one bar per corner. Sides are numbered 1 top, 2 right, 3 bottom
        /// and 4 left, each running clockwise from its first point. Width and Height are multiplied
        /// by 1000 before use, while covers and bar sizes are used as given. Results go to the
        /// section's DraftDesigner arrays: the shape and line at index 1, the bars at 1 to
        /// TotBarsNumber.
        /// </summary>
        public void InsertSectionDefaultReinforcement(int theSection, double Width, double Height)
        {
            // Sign table per side or corner, with rows 1 to 4, column 1 for x and column 2 for y;
            // row and column 0 are unused. For a side it gives the step direction along it and the
            // inward direction; for a corner it points inward. Side 1 has +1 in x and -1 in y, so
            // its bars step right and sit below the top edge.
            int[,] TypeEDxy = new int[5, 5];
            TypeEDxy[1, 1] = 1;
            TypeEDxy[1, 2] = -1;
            TypeEDxy[2, 1] = -1;
            TypeEDxy[2, 2] = -1;
            TypeEDxy[3, 1] = -1;
            TypeEDxy[3, 2] = 1;
            TypeEDxy[4, 1] = 1;
            TypeEDxy[4, 2] = 1;

            // The shape is centred on the origin.
            CenterX = 0;
            CenterY = 0;

            //DATOS GENERALES DEL ARMADO
            ConcreteMaterial = SectionStoreAccess.EnsureSection(theSection).Draft.MaterialIndex;
            // RebarMaterial1 and RebarMaterial2 are 1-based positions among materials with MType
            // 0, counted in material order; for example, 2 picks the second such material. If no
            // position matches, the steel IDs are not assigned here.
            int MatCount = 0;
            for (int n = 1; n <= Material.Number; n++)
            {
                if (MaterialStoreAccess.EnsureMaterial(n).MType == 0)
                {
                    MatCount = MatCount + 1;
                    if (MatCount == SectionStoreAccess.EnsureSection(theSection).Draft.RebarMaterial1) SteelMaterialID = n;
                    if (MatCount == SectionStoreAccess.EnsureSection(theSection).Draft.RebarMaterial2) SteelMaterial2ID = n;
                }
            }

            TIEDR = SectionStoreAccess.EnsureSection(theSection).Draft.ConfinementBarSize;
            double TIESh = SectionStoreAccess.EnsureSection(theSection).Draft.ConfinementBarSpacing;
            int designType = SectionStoreAccess.EnsureSection(theSection).Draft.DesignType;
            // Sides 1 and 3 run along the width and get their count from
            // NumberOfLongitudinalBars3; sides 2 and 4 use NumberOfLongitudinalBars2.
            if (designType == 1) //RECTANGULAR
            {
                //..DEFINIENDO RECUBRIMIENTO SI ES RECTANGULAR
                double ClearCoverFromUI = SectionStoreAccess.EnsureSection(theSection).Draft.ClearCover;

                BarDR = SectionStoreAccess.EnsureSection(theSection).Draft.LongitudinalBarSize;
                BarDRCorner = SectionStoreAccess.EnsureSection(theSection).Draft.CornerBarSize;

                int NB2Top = SectionStoreAccess.EnsureSection(theSection).Draft.NumberOfLongitudinalBars2;
                int NB3Left = SectionStoreAccess.EnsureSection(theSection).Draft.NumberOfLongitudinalBars3;

                // Two fewer per side because the ends of each side are the corner bars, placed by
                // a separate loop below; a count of 4 leaves 2 between the corners.
                EDBarsNumbers[1] = NB3Left - 2;
                EDBarsNumbers[3] = NB3Left - 2;
                EDBarsNumbers[2] = NB2Top - 2;
                EDBarsNumbers[4] = NB2Top - 2;

                for (int i = 1; i <= 4; i++) EDCoverR[i] = ClearCoverFromUI;
            }



            double BDTop = 0;
            double BDInf = 0;
            //  DATOS PARA  PUENTE
            if (designType == 2)  //CAJON (Solo aplica a Puente)
            {
                BarDR = 0;          //No aplica para el caso "CAJON"
                BarDRCorner = 0;    //No aplica para el caso "CAJON"
                double CoverTopFromUI = SectionStoreAccess.EnsureSection(theSection).Draft.CoverTop;
                double CoverBottomFromUI = SectionStoreAccess.EnsureSection(theSection).Draft.CoverBottom;

                // Sides 2 and 4 take the larger of the top and bottom covers.
                double hcomp = CoverTopFromUI; if (hcomp < CoverBottomFromUI) { hcomp = CoverBottomFromUI; }
                BDTop = SectionStoreAccess.EnsureSection(theSection).Draft.LongitudinalBarSize;
                BDInf = SectionStoreAccess.EnsureSection(theSection).Draft.CornerBarSize;

                int NB2Inf = SectionStoreAccess.EnsureSection(theSection).Draft.NumberOfLongitudinalBars3;
                int NB3Lat = SectionStoreAccess.EnsureSection(theSection).Draft.NumberOfLongitudinalBars2;

                // Only sides 1 and 3 get intermediate bars in this case; BDTop and BDInf hold the
                // top and bottom bar sizes.
                EDBarsNumbers[1] = NB2Inf - 2;
                EDBarsNumbers[2] = 0;
                EDBarsNumbers[3] = NB3Lat - 2;
                EDBarsNumbers[4] = 0;

                EDCoverR[1] = CoverTopFromUI;
                EDCoverR[2] = hcomp;
                EDCoverR[3] = CoverBottomFromUI;
                EDCoverR[4] = hcomp;
            }

            //CALCULANDO DATOS SECUNDARIOS
            //PARA DIBUJO: Asignando el Width a WidthRec y HeightRec
            WidthRec = Width * 1000;
            // For a designType other than 1 or 2, EDCoverR, EDBarsNumbers, BarDR and BarDRCorner
            // are not written here, so the values they already hold are used.
            HeightRec = Height * 1000;


            // Bars are stored from index 1, so at most 199 side and corner bars fit.
            Bars[] tmpBar = new Bars[200];
            var objRecs = new RecShapes();

            objRecs.Width = WidthRec;
            objRecs.Height = HeightRec;
            objRecs.CenterX = CenterX;
            objRecs.CenterY = CenterY;

            //.RECUBRIMIENTO
            objRecs.EDCoverR[1] = EDCoverR[1];
            objRecs.EDCoverR[2] = EDCoverR[2];
            objRecs.EDCoverR[3] = EDCoverR[3];
            objRecs.EDCoverR[4] = EDCoverR[4];

            objRecs.HasReinforcment = 1;


            //CALCULANDO P1 - P2 - P3 - P4 
            objRecs.EDX1R[1] = objRecs.CenterX - objRecs.Width / 2;
            // End points of each side, clockwise from the top-left corner: top, right, bottom,
            // left.
            objRecs.EDY1R[1] = objRecs.CenterY + objRecs.Height / 2;
            objRecs.EDX2R[1] = objRecs.CenterX + objRecs.Width / 2;
            objRecs.EDY2R[1] = objRecs.CenterY + objRecs.Height / 2;

            objRecs.EDX1R[2] = objRecs.CenterX + objRecs.Width / 2;
            objRecs.EDY1R[2] = objRecs.CenterY + objRecs.Height / 2;
            objRecs.EDX2R[2] = objRecs.CenterX + objRecs.Width / 2;
            objRecs.EDY2R[2] = objRecs.CenterY - objRecs.Height / 2;

            objRecs.EDX1R[3] = objRecs.CenterX + objRecs.Width / 2;
            objRecs.EDY1R[3] = objRecs.CenterY - objRecs.Height / 2;
            objRecs.EDX2R[3] = objRecs.CenterX - objRecs.Width / 2;
            objRecs.EDY2R[3] = objRecs.CenterY - objRecs.Height / 2;

            objRecs.EDX1R[4] = objRecs.CenterX - objRecs.Width / 2;
            objRecs.EDY1R[4] = objRecs.CenterY - objRecs.Height / 2;
            objRecs.EDX2R[4] = objRecs.CenterX - objRecs.Width / 2;
            objRecs.EDY2R[4] = objRecs.CenterY + objRecs.Height / 2;


            //CALCULANDO LOS ED
            int TotBarsNumber = 0;

            int RecBarsNumber = 1;

            int RecShapesNumber = 1;
            double CoordenadaX = 0;
            double CoordenadaY = 0;
            int NumeroDeBarras = 0;
            int TieRadio = (int)TIEDR;
            int RebarDR = (int)BarDR;
            double DistanciaEntreBarras = 0;

            int ind = RecBarsNumber;
            int recShapeIndex = RecShapesNumber;
            var objRecLB = new RecLineBars();
            objRecLB.InRecShape = recShapeIndex;
            // Bar line rectangle: the outer rectangle less the side covers, with its centre placed
            // from the top-left corner so unequal covers shift it. For 300 by 500 with 40 cover
            // everywhere, it is 220 by 420 and centred at the origin.
            objRecLB.Width = WidthRec - objRecs.EDCoverR[2] - objRecs.EDCoverR[4];
            objRecLB.Height = HeightRec - objRecs.EDCoverR[1] - objRecs.EDCoverR[3];
            objRecLB.CenterX = objRecs.EDX1R[1] + objRecs.EDCoverR[4] + objRecLB.Width / 2;
            objRecLB.CenterY = objRecs.EDY1R[1] - objRecs.EDCoverR[1] - objRecLB.Height / 2;
            objRecLB.TIEDR = (int)TIEDR;
            objRecLB.TIESh = TIESh;
            // The bar line records SteelMaterial2ID, while each bar below records SteelMaterialID.
            objRecLB.Material = SteelMaterial2ID;
            objRecLB.CORDR[1] = (int)BarDRCorner;
            objRecLB.CORDR[2] = (int)BarDRCorner;
            objRecLB.CORDR[3] = (int)BarDRCorner;
            objRecLB.CORDR[4] = (int)BarDRCorner;

            //PARA CAJON (PUENTE)     
            if (designType == 2)
            {
                // Top corners use BDTop and bottom corners use BDInf.
                objRecLB.CORDR[1] = (int)BDTop;
                objRecLB.CORDR[2] = (int)BDTop;
                objRecLB.CORDR[3] = (int)BDInf;
                objRecLB.CORDR[4] = (int)BDInf;
            }


            double WidthRecTmp = 0;
            double distTmp1 = 0;
            double distTmp2 = 0;
            double distTmp3 = 0;
            double distTmp4 = 0;
            int EDBarsNumber = 0;
            int EDBarsNumber2 = 0;
            int EDBarsNumber3 = 0;
            int EDBarsNumber4 = 0;


            // Spacing per side is the bar line length less one tie size at each end, split into
            // bar count + 1 gaps and rounded to 3 decimals. For a 220 side, tie size 10 and 2
            // bars, the spacing is (220 - 20) / 3 = 66.667.
            for (int i = 1; i <= 4; i++)
            {
                if (i == 1)
                {
                    WidthRecTmp = objRecLB.Width;
                    EDBarsNumber = EDBarsNumbers[i];
                    distTmp1 = System.Math.Round((WidthRecTmp - 2 * TieRadio) / (EDBarsNumber + 1), 3);
                }
                if (i == 2)
                {
                    WidthRecTmp = objRecLB.Height;
                    EDBarsNumber2 = EDBarsNumbers[i];
                    distTmp2 = System.Math.Round((WidthRecTmp - 2 * TieRadio) / (EDBarsNumber2 + 1), 3);
                }
                if (i == 3)
                {
                    WidthRecTmp = objRecLB.Width;
                    EDBarsNumber3 = EDBarsNumbers[i];
                    distTmp3 = System.Math.Round((WidthRecTmp - 2 * TieRadio) / (EDBarsNumber3 + 1), 3);
                }
                if (i == 4)
                {
                    WidthRecTmp = objRecLB.Height;
                    EDBarsNumber4 = EDBarsNumbers[i];
                    distTmp4 = System.Math.Round((WidthRecTmp - 2 * TieRadio) / (EDBarsNumber4 + 1), 3);
                }
            }

            // RebarDR comes from BarDR; in the box case BarDR was set to 0 and these sizes are
            // replaced just below.
            objRecLB.EDDR[1] = RebarDR;
            objRecLB.EDDistance[1] = distTmp1;
            objRecLB.EDBarsNumbers[1] = EDBarsNumber;

            objRecLB.EDDR[2] = RebarDR;
            objRecLB.EDDistance[2] = distTmp2;
            objRecLB.EDBarsNumbers[2] = EDBarsNumber2;

            objRecLB.EDDR[3] = RebarDR;
            objRecLB.EDDistance[3] = distTmp3;
            objRecLB.EDBarsNumbers[3] = EDBarsNumber3;

            objRecLB.EDDR[4] = RebarDR;
            objRecLB.EDDistance[4] = distTmp4;
            objRecLB.EDBarsNumbers[4] = EDBarsNumber4;

            //PARA CAJON (PUENTE) 
            if (designType == 2)
            {
                objRecLB.EDDR[1] = (int)BDTop;
                objRecLB.EDDR[2] = (int)BDInf;
                objRecLB.EDDR[3] = (int)BDInf;
                objRecLB.EDDR[4] = (int)BDInf;
            }

            // Same end-point layout as the outer shape, but on the inset rectangle, so bars along
            // a side are measured from the bar line rather than the concrete edge.
            objRecLB.EDX1R[1] = objRecLB.CenterX - objRecLB.Width / 2;
            objRecLB.EDY1R[1] = objRecLB.CenterY + objRecLB.Height / 2;
            objRecLB.EDX2R[1] = objRecLB.CenterX + objRecLB.Width / 2;
            objRecLB.EDY2R[1] = objRecLB.CenterY + objRecLB.Height / 2;

            objRecLB.EDX1R[2] = objRecLB.CenterX + objRecLB.Width / 2;
            objRecLB.EDY1R[2] = objRecLB.CenterY + objRecLB.Height / 2;
            objRecLB.EDX2R[2] = objRecLB.CenterX + objRecLB.Width / 2;
            objRecLB.EDY2R[2] = objRecLB.CenterY - objRecLB.Height / 2;

            objRecLB.EDX1R[3] = objRecLB.CenterX + objRecLB.Width / 2;
            objRecLB.EDY1R[3] = objRecLB.CenterY - objRecLB.Height / 2;
            objRecLB.EDX2R[3] = objRecLB.CenterX - objRecLB.Width / 2;
            objRecLB.EDY2R[3] = objRecLB.CenterY - objRecLB.Height / 2;

            objRecLB.EDX1R[4] = objRecLB.CenterX - objRecLB.Width / 2;
            objRecLB.EDY1R[4] = objRecLB.CenterY - objRecLB.Height / 2;
            objRecLB.EDX2R[4] = objRecLB.CenterX - objRecLB.Width / 2;
            objRecLB.EDY2R[4] = objRecLB.CenterY + objRecLB.Height / 2;

            // v1 and v2 select whether a side steps along x (sides 1 and 3) or along y (sides 2
            // and 4).
            for (int i = 1; i < 5; i++)
            {
                int v1 = 0;
                int v2 = 0;
                if (i == 1 || i == 3)
                {
                    WidthRecTmp = objRecLB.Width;
                    v1 = 1; v2 = 0;
                }
                if (i == 2 || i == 4)
                {
                    WidthRecTmp = objRecLB.Height;
                    v1 = 0; v2 = 1;
                }

                NumeroDeBarras = objRecLB.EDBarsNumbers[i];
                RebarDR = objRecLB.EDDR[i];
                // Recomputed from the same inputs as the EDDistance values stored above.
                DistanciaEntreBarras = System.Math.Round((WidthRecTmp - 2 * TieRadio) / (NumeroDeBarras + 1), 3);
                CoordenadaX = objRecLB.EDX1R[i];
                CoordenadaY = objRecLB.EDY1R[i];
                for (int L = 1; L <= NumeroDeBarras; L++)
                {
                    TotBarsNumber = TotBarsNumber + 1;
                    Bars tmpBar1 = new Bars();
                    // Bar L sits L spacings plus one tie size along the side from its first point,
                    // and one tie size plus half the bar size inward. For side 1 in the example, X
                    // = -110 + 10 + 66.667 * L and Y = 210 - 10 - DR / 2.
                    tmpBar1.XR = System.Math.Round(CoordenadaX + v1 * TypeEDxy[i, 1] * (L * DistanciaEntreBarras) + TypeEDxy[i, 1] * TieRadio + v2 * TypeEDxy[i, 2] * (RebarDR / 2), 3);
                    tmpBar1.YR = System.Math.Round(CoordenadaY + v2 * TypeEDxy[i, 2] * (L * DistanciaEntreBarras) + TypeEDxy[i, 2] * TieRadio + v1 * TypeEDxy[i, 2] * (RebarDR / 2), 3);
                    tmpBar1.DR = RebarDR;
                    tmpBar1.Material = SteelMaterialID;
                    tmpBar1.Selected = 0;
                    tmpBar1.InLine = 0;
                    // Type 3 marks a side bar, with its side in InED; corner bars below use Type 4
                    // with their corner in Corner.
                    tmpBar1.Type = 3;
                    tmpBar1.InED = i;
                    tmpBar1.InREC = RecBarsNumber;
                    tmpBar1.Corner = 0;
                    tmpBar1.InCircle = 0;
                    tmpBar[TotBarsNumber] = tmpBar1;
                }
            }



            //........Esquinas
            for (int i = 1; i <= 4; i++)
            {
                // Corner bars are placed from the outer shape's corners, stepping inward by the
                // two adjacent covers, a tie size and half the bar size. Corner 1 is top-left, and
                // the rest follow clockwise.
                TotBarsNumber = TotBarsNumber + 1;
                Bars tmpBar1 = new Bars();

                RebarDR = objRecLB.CORDR[i];

                if (i == 1)
                {
                    // With the 300 by 500 example, 40 cover and tie size 10, corner 1 is at X =
                    // -150 + DR / 2 + 10 + 40 and Y = 250 - DR / 2 - 10 - 40.
                    tmpBar1.XR = System.Math.Round(objRecs.EDX1R[1] + TypeEDxy[i, 1] * (RebarDR / 2) + TypeEDxy[i, 1] * TieRadio + TypeEDxy[i, 1] * objRecs.EDCoverR[4], 3);
                    tmpBar1.YR = System.Math.Round(objRecs.EDY1R[1] + TypeEDxy[i, 2] * (RebarDR / 2) + TypeEDxy[i, 2] * TieRadio + TypeEDxy[i, 2] * objRecs.EDCoverR[1], 3);
                }
                if (i == 2)
                {
                    tmpBar1.XR = System.Math.Round(objRecs.EDX2R[1] + TypeEDxy[i, 1] * (RebarDR / 2) + TypeEDxy[i, 1] * TieRadio + TypeEDxy[i, 1] * objRecs.EDCoverR[2], 3);
                    tmpBar1.YR = System.Math.Round(objRecs.EDY2R[1] + TypeEDxy[i, 2] * (RebarDR / 2) + TypeEDxy[i, 2] * TieRadio + TypeEDxy[i, 2] * objRecs.EDCoverR[1], 3);
                }
                if (i == 3)
                {
                    tmpBar1.XR = System.Math.Round(objRecs.EDX1R[3] + TypeEDxy[i, 1] * (RebarDR / 2) + TypeEDxy[i, 1] * TieRadio + TypeEDxy[i, 1] * objRecs.EDCoverR[2], 3);
                    tmpBar1.YR = System.Math.Round(objRecs.EDY1R[3] + TypeEDxy[i, 2] * (RebarDR / 2) + TypeEDxy[i, 2] * TieRadio + TypeEDxy[i, 2] * objRecs.EDCoverR[3], 3);
                }
                if (i == 4)
                {
                    tmpBar1.XR = System.Math.Round(objRecs.EDX2R[3] + TypeEDxy[i, 1] * (RebarDR / 2) + TypeEDxy[i, 1] * TieRadio + TypeEDxy[i, 1] * objRecs.EDCoverR[4], 3);
                    tmpBar1.YR = System.Math.Round(objRecs.EDY2R[3] + TypeEDxy[i, 2] * (RebarDR / 2) + TypeEDxy[i, 2] * TieRadio + TypeEDxy[i, 2] * objRecs.EDCoverR[3], 3);
                }

                tmpBar1.DR = RebarDR;
                tmpBar1.Material = SteelMaterialID;
                tmpBar1.Selected = 0;
                tmpBar1.InLine = 0;
                tmpBar1.Type = 4;
                tmpBar1.InED = 0;
                tmpBar1.InCircle = 0;
                tmpBar1.Corner = i;
                tmpBar1.InREC = RecBarsNumber;
                tmpBar[TotBarsNumber] = tmpBar1;
            }


            objRecs.ApplyedToRecBars = ind;
            objRecs.ConcreteMaterial = ConcreteMaterial;
            objRecs.SteelMaterial = SteelMaterialID;
            objRecs.SteelMaterial2 = SteelMaterial2ID;

            //..ASIGNANDO OBJETOS AL ARREGLO
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsNumber = TotBarsNumber;
            // Copies the bars from index 1, matching how tmpBar was filled.
            for (int i = 1; i <= TotBarsNumber; i++)
            {
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsXR[i] = tmpBar[i].XR;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsYR[i] = tmpBar[i].YR;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsDR[i] = tmpBar[i].DR;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsInLine[i] = tmpBar[i].InLine;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsInED[i] = tmpBar[i].InED;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsInREC[i] = tmpBar[i].InREC;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsInCircle[i] = tmpBar[i].InCircle;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsType[i] = tmpBar[i].Type;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsCorner[i] = tmpBar[i].Corner;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.BarsMaterial[i] = tmpBar[i].Material;
            }


            //..RecLineBars
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecBarsNumber = RecBarsNumber;
            for (int i = 1; i <= TotBarsNumber; i++)
            {
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsInRecShape[i] = objRecLB.InRecShape;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsInFlangedWallShape[i] = objRecLB.InFlangedWallShape;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsInTeeShape[i] = objRecLB.InTeeShape;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsWidth[i] = objRecLB.Width;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsHeight[i] = objRecLB.Height;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsCenterX[i] = objRecLB.CenterX;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsCenterY[i] = objRecLB.CenterY;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsTIEDR[i] = objRecLB.TIEDR;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsTIESh[i] = objRecLB.TIESh;
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsMaterial[i] = objRecLB.Material;


                for (int j = 1; j <= 4; j++)
                {
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDX1R[i, j] = objRecLB.EDX1R[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDY1R[i, j] = objRecLB.EDY1R[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDX2R[i, j] = objRecLB.EDX2R[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDY2R[i, j] = objRecLB.EDY2R[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDBarsNumbers[i, j] = objRecLB.EDBarsNumbers[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDDR[i, j] = objRecLB.EDDR[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsEDDistance[i, j] = objRecLB.EDDistance[j];
                    SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecLineBarsCORDR[i, j] = objRecLB.CORDR[j];
                }

            }




            //..RecShape
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapeNumber = RecShapesNumber;
            // One shape is written, at index 1, with its four sides in columns 1 to 4 below.
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesApplyedToRecBars[1] = objRecs.ApplyedToRecBars;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesHasReinforcment[1] = objRecs.HasReinforcment;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesWidth[1] = objRecs.Width;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesHeight[1] = objRecs.Height;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesCenterX[1] = objRecs.CenterX;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesCenterY[1] = objRecs.CenterY;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesConcreteMaterial[1] = objRecs.ConcreteMaterial;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesSteelMaterial[1] = objRecs.SteelMaterial;
            SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesSteelMaterial2[1] = objRecs.SteelMaterial2;
            for (int j = 1; j <= 4; j++)
            {
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesEDX1R[1, j] = objRecs.EDX1R[j];
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesEDY1R[1, j] = objRecs.EDY1R[j];
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesEDX2R[1, j] = objRecs.EDX2R[j];
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesEDY2R[1, j] = objRecs.EDY2R[j];
                SectionStoreAccess.EnsureSection(theSection).DraftDesigner.RecShapesEDCoverR[1, j] = objRecs.EDCoverR[j];

            }
        }
    }
}
