/*
 * Chooses how many equal main bars to place on a ring inside a circular column and checks an axial
 * force with biaxial moments against the resulting interaction curves. FindReinforcement loads the
 * section, materials and loads into the static FrameConcreteDesignModel fields and prepares the
 * Globals curve buffers and the outline. It then tries ring layouts of growing size. For each
 * trial the bars go into Globals.SectionBar, the model is recomputed, and DemandSatisfied tests
 * the demand against Globals.PaL, Mom2 and Mom3.
 */
using System;
using System.Drawing;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Circular RC column reinforcement and axial–biaxial interaction check.
    /// Output arrays use 1-based indexing.
    /// </summary>
    public static class ColumnCircularDesign
    {
        /// <summary>
        /// Returns true when the stored section or its Draft is designated CR, or when B equals D
        /// within a relative 1e-6 and the designation contains CIRC. Case is ignored, and a missing
        /// section gives false.
        /// </summary>
        public static bool IsCircularSection(int sectionId)
        {
            if (!Core.Model.SectionStoreAccess.TryGetSection(sectionId, out var st) || st == null)
                return false;
            string des = st.Designation ?? "";
            if (string.Equals(des, "CR", StringComparison.OrdinalIgnoreCase)) return true;
            if (st.Draft != null &&
                string.Equals(st.Draft.Designation, "CR", StringComparison.OrdinalIgnoreCase))
                return true;
            if (st.B > 1e-6 && Math.Abs(st.B - st.D) < 1e-6 * Math.Max(st.B, st.D) &&
                des.IndexOf("CIRC", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// The column reaches the shared model as a square of side diameterMm, with one bar size
        /// and the same cover on all four sides. Results are left in FrameConcreteDesignModel
        /// rather than returned: ReinforcementAmount holds the first passing steel area, or -1 when
        /// no layout passes.
        /// </summary>
        public static void FindReinforcement(double diameterMm, double coverMm,
            int barDr, int tieDr, int concreteMaterial, int steelMaterialId,
            double P_kN, double M2_kNm, double M3_kNm, double ke)
        {
            FrameConcreteDesignModel.WidthRec = diameterMm;
            FrameConcreteDesignModel.HeightRec = diameterMm;
            FrameConcreteDesignModel.BarDR = barDr;
            FrameConcreteDesignModel.BarDRCorner = barDr;
            FrameConcreteDesignModel.TIEDR = tieDr;
            FrameConcreteDesignModel.ConcreteMaterial = concreteMaterial;
            FrameConcreteDesignModel.SteelMaterialID = steelMaterialId;
            FrameConcreteDesignModel.SteelMaterial2ID = steelMaterialId;
            FrameConcreteDesignModel.P = P_kN;
            FrameConcreteDesignModel.M20 = M2_kNm;
            FrameConcreteDesignModel.M30 = M3_kNm;
            FrameConcreteDesignModel.Ke = ke;
            FrameConcreteDesignModel.WithtPhi = 1;

            for (int k = 1; k <= 4; k++)
                FrameConcreteDesignModel.EDCoverR[k] = coverMm;

            double aBar = ColumnCircularRing.BarAreaMm2(barDr);
            double maxAst = Globals.MaximumRatioOfReinforcing *
                            ColumnCircularRing.GrossAreaMm2(diameterMm);
            ColumnCircularRing.GetBarCountBounds(diameterMm, barDr,
                Globals.MinimumRatioOfReinforcing, Globals.MaximumRatioOfReinforcing,
                out int nMin, out int nMax);
            double clearR = ColumnCircularRing.ClearRadiusMm(diameterMm, coverMm, tieDr, barDr);

            EnsureCurveBuffers();
            SetCircleOutline(diameterMm);

            // If the steel material cannot be read, the bars carry fy = 0 and Es = 200000.
            double fyMain = 0, esMain = 200000;
            if (Core.Model.MaterialStoreAccess.TryGetMaterial(steelMaterialId, out StructuralMaterial mat) && mat != null)
            {
                fyMain = mat.MinYeildFy;
                esMain = mat.Elastisity;
            }

            bool ok = false;
            int bestN = nMin;
            // Counts rise in steps of 2 from nMin, so the first pass is the smallest count tried.
            // For example, nMin = 6 and nMax = 11 try 6, 8 and 10.
            for (int n = nMin; n <= nMax; n += 2)
            {
                PlaceRingBars(n, clearR, barDr, steelMaterialId, fyMain, esMain);
                double astCur = n * aBar;
                if (astCur > maxAst + 1e-6) break;

                // DemandSatisfied reads the Globals curve arrays, so they must be recomputed for
                // this layout before the check.
                FrameConcreteDesignModel.CalculateValues();
                if (DemandSatisfied(P_kN, M2_kNm, M3_kNm))
                {
                    ok = true;
                    bestN = n;
                    FrameConcreteDesignModel.ReinforcementAmount = astCur;
                    FrameConcreteDesignModel.BarsNumberGet = n;
                    // Spacing is the arc length between bars on the clear-radius circle. For
                    // example, clearR = 200 and n = 8 give 2π·200/8 ≈ 157.1 mm.
                    FrameConcreteDesignModel.BarsDistance = 2 * Math.PI * clearR / n;
                    CopyBarsToGet(n, clearR, barDr, steelMaterialId);
                    break;
                }
            }

            // When no layout passes, the largest count is still placed, analysed and copied so
            // that results and drawings exist. The -1 amount marks the failure.
            if (!ok)
            {
                PlaceRingBars(nMax, clearR, barDr, steelMaterialId, fyMain, esMain);
                FrameConcreteDesignModel.CalculateValues();
                FrameConcreteDesignModel.ReinforcementAmount = -1;
                FrameConcreteDesignModel.BarsNumberGet = nMax;
                FrameConcreteDesignModel.BarsDistance = 0;
                CopyBarsToGet(nMax, clearR, barDr, steelMaterialId);
            }
        }

        /// <summary>
        /// Point counts below 1 fall back to the defaults, with at least 24 curves and 10 points.
        /// The arrays are reallocated only when they are missing or have too few curves.
        /// </summary>
        private static void EnsureCurveBuffers()
        {
            if (Globals.InteractionCurveNO < 1)
                Globals.InteractionCurveNO = Math.Max(Globals.InteractionCurveNOd, 24);
            if (Globals.InteractionPointNO < 1)
                Globals.InteractionPointNO = Math.Max(Globals.InteractionPointNOd, 10);
            if (Globals.angle == null || Globals.angle.Length < Globals.InteractionCurveNO)
                Globals.angle = new double[Globals.InteractionCurveNO];
            if (Globals.PaL == null || Globals.PaL.GetLength(0) < Globals.InteractionCurveNO)
            {
                Globals.PaL = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom2 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom3 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            }
        }

        public static void SetCircleOutline(double diameterMm)
        {
            FrameConcreteDesignModel.secCoor1 = new double[32, 2];
            ColumnCircularRing.FillOutlineMetres(diameterMm, FrameConcreteDesignModel.secCoor1);
            Globals.secType = 2;
        }

        /// <summary>
        /// Fills a 0-based n×7 table whose columns are index, diameter, x, y, area, fy and Es. The
        /// coordinate helper fills 1-based arrays, hence x[i + 1].
        /// </summary>
        private static void PlaceRingBars(int n, double clearR_mm, int barDr, int steelId, double fy, double es)
        {
            Globals.secType = 2;
            Globals.SectionBarsNumber = n;
            Globals.SectionBar = new double[n, 7];

            double[] x = new double[n + 1];
            double[] y = new double[n + 1];
            ColumnCircularRing.FillBarCoordinatesMm(n, clearR_mm, x, y);

            double a = ColumnCircularRing.BarAreaMm2(barDr);
            for (int i = 0; i < n; i++)
            {
                Globals.SectionBar[i, 0] = i;
                Globals.SectionBar[i, 1] = barDr;
                Globals.SectionBar[i, 2] = x[i + 1];
                Globals.SectionBar[i, 3] = y[i + 1];
                Globals.SectionBar[i, 4] = a;
                Globals.SectionBar[i, 5] = fy;
                Globals.SectionBar[i, 6] = es;
            }
        }

        /// <summary>
        /// Element 0 of each array stays unused. Every bar gets the same diameter and material,
        /// with an ED flag of 1.
        /// </summary>
        private static void CopyBarsToGet(int n, double clearR_mm, int barDr, int steelId)
        {
            double[] x = new double[n + 1];
            double[] y = new double[n + 1];
            int[] di = new int[n + 1];
            int[] mat = new int[n + 1];
            int[] ed = new int[n + 1];
            ColumnCircularRing.FillBarCoordinatesMm(n, clearR_mm, x, y);
            for (int i = 1; i <= n; i++)
            {
                di[i] = barDr;
                mat[i] = steelId;
                ed[i] = 1;
            }
            FrameConcreteDesignModel.BarXRget = x;
            FrameConcreteDesignModel.BarYRget = y;
            FrameConcreteDesignModel.BarDiRget = di;
            FrameConcreteDesignModel.BarMaterialget = mat;
            FrameConcreteDesignModel.BarEDget = ed;
            FrameConcreteDesignModel.BarsNumberGet = n;
        }

        /// <summary>
        /// The scaling compares kN loads with PaL values multiplied by 1e3 and kN·m moments with
        /// curve moments divided by 1e6. P must lie between the first and last axial values of
        /// curve 0.
        /// </summary>
        public static bool DemandSatisfied(double P_kN, double M2_kNm, double M3_kNm)
        {
            if (Globals.PaL == null) return false;

            double aCap = Math.Round(Globals.PaL[0, 0] / 1e3, 2);
            double bCap = Math.Round(Globals.PaL[0, Globals.InteractionPointNO - 1] / 1e3, 2);
            if (P_kN > aCap || P_kN < bCap) return false;

            double m2 = M2_kNm;
            double m3 = M3_kNm;
            // With P in range and both moments essentially zero, the demand passes without
            // building the polygon.
            if (Math.Abs(m2) < 1e-9 && Math.Abs(m3) < 1e-9) return true;

            // Each curve gives one vertex at this P, stored from pts[1]. pts[0] is unused and
            // pts[sides] repeats pts[1].
            int sides = Globals.InteractionCurveNO + 1;
            PointF[] pts = new PointF[sides + 1];
            for (int n = 0; n < Globals.InteractionCurveNO; n++)
            {
                double m2Interp = 0, m3Interp = 0;
                for (int i = 0; i < Globals.InteractionPointNO - 1; i++)
                {
                    // Looks for the first segment whose axial value steps from at or above P to at
                    // or below it. If there is none, the vertex stays at (0, 0).
                    if (Globals.PaL[n, i] >= P_kN * 1e3 && Globals.PaL[n, i + 1] <= P_kN * 1e3)
                    {
                        double diff = Globals.PaL[n, i] - Globals.PaL[n, i + 1];
                        // With 1000e3 and 600e3 bracketing P = 800 kN, c = 200e3/400e3 = 0.5,
                        // which puts the moments midway between the two points. Equal ends give c
                        // = 0 instead of dividing by zero.
                        double c = Math.Abs(diff) < 1e-12 ? 0.0
                            : (P_kN * 1e3 - Globals.PaL[n, i + 1]) / diff;
                        m2Interp = Globals.Mom2[n, i + 1] + (Globals.Mom2[n, i] - Globals.Mom2[n, i + 1]) * c;
                        m3Interp = Globals.Mom3[n, i + 1] + (Globals.Mom3[n, i] - Globals.Mom3[n, i + 1]) * c;
                        break;
                    }
                }
                pts[n + 1].X = (float)Math.Round(m2Interp / 1e6, 2);
                pts[n + 1].Y = (float)Math.Round(m3Interp / 1e6, 2);
            }
            pts[sides] = pts[1];

            double px = m2, py = m3;
            bool inside = false;
            int np = sides;
            // This is ray casting: each edge crossed by a ray going toward +M2 from (M2, M3) flips
            // inside. j starts at the last vertex, so the edge back to pts[1] is included.
            for (int i = 1, j = np - 1; i < np; j = i++)
            {
                float xi = pts[i].X, yi = pts[i].Y;
                float xj = pts[j].X, yj = pts[j].Y;
                if (((yi > py) != (yj > py)) &&
                    (px < (xj - xi) * (py - yi) / (yj - yi) + xi))
                    inside = !inside;
            }
            return inside;
        }
    }
}
