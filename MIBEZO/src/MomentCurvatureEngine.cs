/*
 * Computes a moment–curvature curve for a fiber section under a fixed axial load and writes the
 * results into static arrays and scalars on FrameConcreteDesignModel. Run creates a fresh instance
 * for each call, so rotated geometry, cached material laws and strain limits live for one analysis
 * only. Execute rotates the section by the given angle, loads the concrete and steel laws, and
 * estimates a failure curvature. It then steps curvature from zero up to that estimate, and at
 * each step TrySolve searches for the reference strain eps0 whose summed axial force matches the
 * target. Finish then derives the peak, crushing, steel-limit, yield, ultimate and plastic points
 * and a cracked inertia from the solved points.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    // =================================================================
    //  Moment-Eğrilik Analizi (Fiber Section)
    // =================================================================
    internal sealed class MomentCurvatureEngine
    {
        // ---------- sabitler ----------
        private const double ResidualRatio = 0.80;

        /// <summary>
        /// These are default strain limits; LoadConcrete replaces them only with material values
        /// above 1e-6.
        /// </summary>
        private double epsCu = 0.0035;   // unconfined crush limit (-)
        private double epsC0 = 0.0020;   // concrete elastic limit (-)

        /// <summary>
        /// When 1, ConcreteStress uses the confined core law for core fibers and for bars inherited
        /// as core.
        /// </summary>
        private int confined;
        /// <summary>
        /// Axial force that TrySolve matches. Compression is positive here, because concrete stress
        /// and steel stress share the sign of the strain.
        /// </summary>
        private double targetP;

        // section geometry in rotated frame
        private double yTop, yBot;

        /// <summary>
        /// Bar and fiber data are parallel arrays, indexed by bar number and fiber number.
        /// </summary>
        private int bars, fibers;
        private double[] barY, barA;
        private int[] barMat;
        private bool[] barCore;
        private double[] fibA, fibY;
        private bool[] fibCore;

        /// <summary>
        /// Set when any fiber is flagged as core; it is one of the conditions for the core crush
        /// limit to govern.
        /// </summary>
        private bool anyCore;            // cover/core ayrımı için
        private double epsCuc = 0.0;     // core crush limit

        /// <summary>
        /// conc is the unconfined law and core is the confined law. steel caches one law per
        /// material id.
        /// </summary>
        private Law conc = new Law();
        private Law core = new Law();
        private readonly System.Collections.Generic.Dictionary<int, Law> steel =
            new System.Collections.Generic.Dictionary<int, Law>();
        /// <summary>
        /// Elastic modulus of the concrete material. It is used only in linear mode and for the
        /// cracked inertia; when it stays at 0, linear concrete stress is zero.
        /// </summary>
        private double ec;

        // =================================================================
        public static void Run(
            int pointNO1, double angle1, double pAxial, int confinedFlag,
            int barsNumber, double[,] barCoor, int[] barMaterial, double[] barArea,
            int fibersNumber, double[,] fiberL, int secPointNo, double[,] secCoor0,
            int concMaterial)
        {
            // Each call uses a new instance, so field state such as anyCore and the steel cache
            // never carries over between sections.
            new MomentCurvatureEngine().Execute(
                pointNO1, angle1, pAxial, confinedFlag,
                barsNumber, barCoor, barMaterial, barArea,
                fibersNumber, fiberL, secPointNo, secCoor0, concMaterial);
        }

        // =================================================================
        private void Execute(
            int pointNO1, double angle1, double pAxial, int confinedFlag,
            int barsNumber, double[,] barCoor, int[] barMaterial, double[] barArea,
            int fibersNumber, double[,] fiberL, int secPointNo, double[,] secCoor0,
            int concMaterial)
        {
            // --- tüm çıktı alanları başlangıçta temizlenir ---
            ClearOutputs(pointNO1);

            // ClearOutputs has already run, so this early return, like the later ones, leaves
            // zeroed outputs and McSolvedPoints = 0.
            if (pointNO1 < 2) return;

            // Any flag value other than 1 is treated as unconfined.
            confined = confinedFlag == 1 ? 1 : 0;
            targetP = pAxial;
            bars = barsNumber < 0 ? 0 : barsNumber;
            fibers = fibersNumber < 0 ? 0 : fibersNumber;
            // Returns only when the polygon, the fibers and the bars are all empty.
            if (secPointNo < 1 && fibers < 1 && bars < 1) return;

            // The angle is in degrees. The rotated coordinate y' = −x·sinθ + y·cosθ is the axis
            // along which curvature varies strain.
            double cph = Math.Cos(Math.PI * angle1 / 180.0);
            double sph = Math.Sin(Math.PI * angle1 / 180.0);

            // =============================================================
            // 1) Geometri + rotasyon → yTop/yBot
            // =============================================================
            yTop = double.NegativeInfinity;
            yBot = double.PositiveInfinity;

            // poligon sınır noktaları
            if (secCoor0 != null)
            {
                for (int k = 0; k < secPointNo; k++)
                {
                    // Polygon coordinates are multiplied by 1000 before they enter the height
                    // extremes; fiber and bar coordinates are not.
                    double yRot = (-secCoor0[k, 0] * sph + secCoor0[k, 1] * cph) * 1000.0;
                    if (yRot > yTop) yTop = yRot;
                    if (yRot < yBot) yBot = yRot;
                }
            }

            fibA = new double[fibers];
            fibY = new double[fibers];
            fibCore = new bool[fibers];
            double[] fibXRot = new double[fibers];
            for (int f = 0; f < fibers; f++)
            {
                double dx = fiberL[f, 1], dy = fiberL[f, 2];
                fibXRot[f] = dx * cph + dy * sph;
                fibY[f] = -dx * sph + dy * cph;
                fibA[f] = fiberL[f, 0];
                // fiberL columns are area, x, y and a flag. A flag within 0.5 of 1 marks a core
                // fiber, so 1.2 counts as core and 0.4 does not.
                fibCore[f] = Math.Abs(fiberL[f, 3] - 1.0) < 0.5;
                if (fibCore[f]) anyCore = true;
                if (fibY[f] > yTop) yTop = fibY[f];
                if (fibY[f] < yBot) yBot = fibY[f];
            }

            barY = new double[bars];
            barA = new double[bars];
            barMat = new int[bars];
            barCore = new bool[bars];
            double[] barXRot = new double[bars];
            for (int b = 0; b < bars; b++)
            {
                double dx = barCoor[b, 0], dy = barCoor[b, 1];
                barXRot[b] = dx * cph + dy * sph;
                barY[b] = -dx * sph + dy * cph;
                barA[b] = barArea[b];
                barMat[b] = barMaterial[b];
                if (barY[b] > yTop) yTop = barY[b];
                if (barY[b] < yBot) yBot = barY[b];
            }

            // An infinite bound remains only when no point at all was visited.
            if (double.IsNegativeInfinity(yTop) || double.IsPositiveInfinity(yBot)) return;
            // A section less than 1 unit deep in the rotated direction is not analysed.
            if (yTop - yBot < 1.0) return;

            // her çelik bar için core/cover flag: en yakın fiber
            for (int b = 0; b < bars; b++)
            {
                // Each bar takes the core flag of its nearest fiber, by squared distance in the
                // rotated plane. With no fibers, nearest stays −1 and every bar counts as cover.
                int nearest = -1; double best = double.MaxValue;
                for (int f = 0; f < fibers; f++)
                {
                    double d = (fibXRot[f] - barXRot[b]) * (fibXRot[f] - barXRot[b])
                             + (fibY[f] - barY[b]) * (fibY[f] - barY[b]);
                    if (d < best) { best = d; nearest = f; }
                }
                barCore[b] = nearest >= 0 && fibCore[nearest];
            }

            // =============================================================
            // 2) Malzeme eğrileri
            // =============================================================
            LoadConcrete(concMaterial);
            // The steel strain cap starts at 0.01 and rises to the largest ultimate strain among
            // the bar materials; it feeds the failure-curvature estimate.
            double epsSteelMax = 0.01;
            for (int b = 0; b < bars; b++)
            {
                Law s = SteelLaw(barMat[b]);
                if (s.Esu > epsSteelMax) epsSteelMax = s.Esu;
            }
            // The core governs only when the section is confined, has a core fiber, has a positive
            // core crush strain, and has a core curve of at least two points. Finish repeats the
            // same test.
            bool coreGoverns = confined == 1 && anyCore && epsCuc > 1.0e-6 && core.N >= 2;
            double failureFai = FindFailureCurvature(yTop - yBot, epsSteelMax, coreGoverns);
            // A near-zero failure curvature leaves the outputs cleared.
            if (failureFai < 1.0e-8) return;

            // =============================================================
            // 3) Çözüm — hedef eksenel P'yi taşıyan şekil değiştirmeyi bul
            // =============================================================
            var yieldR = new double[pointNO1];
            var steelR = new double[pointNO1];
            var coreE = new double[pointNO1];
            int solved = 0;

            for (int i = 0; i < pointNO1; i++)
            {
                // Curvatures are evenly spaced from 0 to failureFai. Example: failureFai = 0.01
                // with 5 points gives 0, 0.0025, 0.005, 0.0075 and 0.01.
                double phi = pointNO1 == 1 ? 0.0 : failureFai * i / (pointNO1 - 1.0);
                Sample smp;
                if (!TrySolve(phi, false, out smp))
                {
                    // Stops at the first curvature that cannot be solved. Later entries stay zero,
                    // so the solved points are always a contiguous prefix.
                    break;
                }
                FrameConcreteDesignModel.Mom[i] = smp.Moment;
                FrameConcreteDesignModel.Fai[i] = phi;
                // Cs is the neutral-axis position, where eps0 + φ·y = 0, so y = −eps0/φ. It is set
                // to 0 at zero curvature.
                FrameConcreteDesignModel.Cs[i] = Math.Abs(phi) > 1e-15 ? -smp.Eps0 / phi : 0.0;
                FrameConcreteDesignModel.Concretestrain[i] = smp.EpsConc;
                FrameConcreteDesignModel.Steelstrain[i] = smp.EpsSteel;
                FrameConcreteDesignModel.concreteforce[i] = smp.Conc;
                FrameConcreteDesignModel.SteelCompression[i] = smp.SteelC;
                FrameConcreteDesignModel.Steeltension[i] = smp.SteelT;
                FrameConcreteDesignModel.netf[i] = smp.Axial;
                yieldR[i] = smp.YieldRatio;
                steelR[i] = smp.SteelRatio;
                coreE[i] = smp.EpsCore;
                solved = i + 1;
            }

            FrameConcreteDesignModel.McSolvedPoints = solved;
            if (solved < 1) return;

            Finish(solved, yieldR, steelR, coreE);
        }

        // ================================================================
        // ÇIKTI alanlarını başlangıçta temizler
        // =================================================================
        private void ClearOutputs(int n)
        {
            // Arrays have at least one element, so readers can always index [0].
            if (n < 1) n = 1;
            FrameConcreteDesignModel.Mom = new double[n];
            FrameConcreteDesignModel.Fai = new double[n];
            FrameConcreteDesignModel.Cs = new double[n];
            FrameConcreteDesignModel.Concretestrain = new double[n];
            FrameConcreteDesignModel.Steelstrain = new double[n];
            FrameConcreteDesignModel.concreteforce = new double[n];
            FrameConcreteDesignModel.SteelCompression = new double[n];
            FrameConcreteDesignModel.Steeltension = new double[n];
            FrameConcreteDesignModel.netf = new double[n];
            FrameConcreteDesignModel.ConcreteMoment = 0.0;
            FrameConcreteDesignModel.ConcreteFai = 0.0;
            FrameConcreteDesignModel.SteelMoment = 0.0;
            FrameConcreteDesignModel.SteelFai = 0.0;
            FrameConcreteDesignModel.YeildMoment = 0.0;
            FrameConcreteDesignModel.YeildFai = 0.0;
            FrameConcreteDesignModel.MomP = 0.0;
            FrameConcreteDesignModel.FAIP = 0.0;
            FrameConcreteDesignModel.maxMoment = 0.0;
            FrameConcreteDesignModel.maxMomentFai = 0.0;
            FrameConcreteDesignModel.ICrack = 0.0;
            // Starts at the requested point count; Finish lowers it once the ultimate curvature is
            // known.
            FrameConcreteDesignModel.LastPointOnModified = n;
            FrameConcreteDesignModel.McSolvedPoints = 0;
        }

        // ------------------------- malzeme yükle
        private void LoadConcrete(int id)
        {
            StructuralMaterial mat;
            // When the material is missing, conc and core keep N = 0. Interp then returns 0, and
            // nonlinear concrete carries no stress.
            if (!MaterialStoreAccess.TryGetMaterial(id, out mat) || mat == null) return;

            int last = Globals.StressStrainPointsConcrete;
            // Falls back to 20 when the global point count is below 2.
            if (last < 2) last = 20;

            // The unconfined curve is read up to index last + 4 and the core curve up to last + 3.
            // Fill caps either at 80.
            Fill(conc, mat.Curves.StrainV, mat.Curves.StressV, last + 4, false, mat);

            Fill(core, mat.Curves.StrainVc, mat.Curves.StressVc, last + 3, false, mat);

            if (mat.StrainUltimateC > 1e-6) epsCu = mat.StrainUltimateC;
            if (mat.StrainAtFC > 1e-6) epsC0 = mat.StrainAtFC;
            if (mat.StrainUltimateCC > 1e-6) epsCuc = mat.StrainUltimateCC;

            if (mat.Elastisity > 1.0) ec = mat.Elastisity;
        }

        private Law SteelLaw(int id)
        {
            Law L;
            // Laws are cached per material id, so each steel material is read once per analysis. A
            // missing material caches a default Law with N = 0, Esu 0.05 and Modulus 200000.
            if (steel.TryGetValue(id, out L)) return L;
            L = new Law();
            StructuralMaterial mat;
            if (MaterialStoreAccess.TryGetMaterial(id, out mat) && mat != null)
            {
                int pts = Globals.StressStrainPointsSteel;
                if (pts < 2) pts = 20;
                Fill(L, mat.Curves.StrainVs, mat.Curves.StressVs, pts + 3, true, mat);
            }
            steel[id] = L;
            return L;
        }

        private static void Fill(Law law, MIBEZO.Core.Model.MaterialCurveStrainFacade strain,
                          MIBEZO.Core.Model.MaterialCurveStressFacade stress,
                          int last, bool isSteel, StructuralMaterial mat)
        {
            // Caps the highest index read at 80, so at most 81 curve points are used.
            if (last > 80) last = 80;

            var eps = new double[last + 1];
            var sig = new double[last + 1];
            int n = 0;
            for (int j = 0; j <= last; j++)
            {
                double e = strain[j];
                double s = stress[j];
                // Reading stops at the first strain that drops by more than 1e-10, so only the
                // leading non-decreasing part of the curve is kept.
                if (n > 0 && e < eps[n - 1] - 1e-10)
                {
                    break;
                }
                // A repeated strain overwrites the stress of the last kept point. Example: strains
                // 0, 0.002, 0.002, 0.01 keep three points, and the stress at 0.002 comes from the
                // second 0.002 entry.
                if (n > 0 && Math.Abs(e - eps[n - 1]) < 1e-12)
                {
                    sig[n - 1] = s;
                    continue;
                }
                eps[n] = e; sig[n] = s; n++;
            }

            law.E = eps;
            law.S = sig;
            law.N = n;

            // Concrete laws end here; only steel laws go on to get a modulus, a yield strain and
            // an ultimate strain.
            if (!isSteel || mat == null) return;

            if (mat.Elastisity > 1.0) law.Modulus = mat.Elastisity;

            // The yield strain is taken as the second curve point when it is positive. Otherwise
            // it is Fy / E, when Ey is still unset and both values are positive.
            if (n > 1 && eps[1] > 1e-8) law.Ey = eps[1];
            else if (law.Ey <= 0.0 && law.Modulus > 1.0 && mat.MinYeildFy > 0.0)
                law.Ey = mat.MinYeildFy / law.Modulus;

            double maxS = 0.0;
            for (int j = 0; j < n; j++) if (sig[j] > maxS) maxS = sig[j];
            // Esu becomes the strain of the last point whose stress is within 1e-6 of the maximum,
            // so a flat top resolves to its far end.
            for (int j = 0; j < n; j++) if (maxS > 0.0 && sig[j] >= maxS - 1e-6) law.Esu = eps[j];
            if (law.Esu <= law.Ey && mat.StrainAtMaximumStress > law.Ey) law.Esu = mat.StrainAtMaximumStress;
            // A final fallback of 0.05 keeps Esu positive, so steel ratios can always be formed.
            if (law.Esu <= 0.0) law.Esu = 0.05;
        }

        // Doğrusal interpolasyon:
        //   - N<2 / strainAbs <= E[0] → S[0]
        //   - strainAbs >= E[N-1]   → S[N-1]
        //   - aksi halde doğrusal enterpolasyon.
        private static double Interp(Law law, double strainAbs)
        {
            int n = law.N;
            if (n <= 0) return 0.0;
            if (strainAbs <= law.E[0]) return law.S[0];
            if (strainAbs >= law.E[n - 1]) return law.S[n - 1];
            // Linear scan that finds the first segment whose upper strain reaches the value.
            for (int i = 1; i < n; i++)
            {
                if (strainAbs <= law.E[i])
                {
                    double rng = law.E[i] - law.E[i - 1];
                    // A zero-length segment returns its end stress rather than dividing by zero.
                    if (Math.Abs(rng) < 1e-14) return law.S[i];
                    double fi = (strainAbs - law.E[i - 1]) / rng;
                    return law.S[i - 1] + fi * (law.S[i] - law.S[i - 1]);
                }
            }
            return law.S[n - 1];
        }

        // Basınç pozitif. Linear modda sargı etkisi yok.
        private double ConcreteStress(double eps, bool inCore, bool linear)
        {
            // Concrete carries no tension; zero and negative strains give zero stress.
            if (eps <= 0.0) return 0.0;
            if (linear) return ec > 0.0 ? ec * eps : 0.0;
            if (inCore && confined == 1 && core.N >= 2) return Interp(core, eps);
            return Interp(conc, eps);
        }

        // =================================================================
        //  FIBER TOPLAMI
        // =================================================================
        private Sample Evaluate(double phi, double eps0, bool linear)
        {
            var smp = new Sample();
            smp.Eps0 = eps0;

            double conc = 0.0, steelPart = 0.0, moment = 0.0;
            double steelC = 0.0, steelT = 0.0;
            double maxConcEps = 0.0, maxCoreEps = 0.0;

            // The edge strains at yTop and yBot count toward the maximum concrete strain even when
            // no fiber lies exactly at an edge.
            double epsConc = eps0 + phi * yTop;
            double epsBot = eps0 + phi * yBot;
            if (epsConc > maxConcEps) maxConcEps = epsConc;
            if (epsBot > maxConcEps) maxConcEps = epsBot;

            for (int f = 0; f < fibers; f++)
            {
                double e = eps0 + phi * fibY[f];
                double s = ConcreteStress(e, fibCore[f], linear);
                double force = s * fibA[f];
                conc += force;
                moment += force * fibY[f];
                if (e > maxConcEps) maxConcEps = e;
                if (fibCore[f] && e > maxCoreEps) maxCoreEps = e;
            }
            smp.EpsConc = maxConcEps;
            smp.EpsCore = maxCoreEps;

            double maxRatioYield = 0.0, maxRatioSteel = 0.0, maxAbsEps = 0.0;

            for (int b = 0; b < bars; b++)
            {
                // Bars with zero area contribute nothing and are skipped.
                if (barA[b] == 0.0) continue;
                Law S = SteelLaw(barMat[b]);
                double e = eps0 + phi * barY[b];

                double stress;
                if (linear) stress = S.Modulus * e;
                else if (S.N >= 2 && e != 0.0) stress = (e > 0.0 ? 1 : -1) * Interp(S, Math.Abs(e));
                else stress = 0.0;

                // Concrete stress at the bar's level over the bar's area is removed from the
                // concrete force (steelPart) and from the moment, so the area the bar occupies is
                // not counted twice.
                double cStress = ConcreteStress(e, barCore[b], linear);

                double force = stress * barA[b];
                steelPart += cStress * barA[b];

                // Positive forces add to steel compression and negative forces add to steel
                // tension.
                if (force >= 0) steelC += force; else steelT += force;

                moment += (stress - cStress) * barA[b] * barY[b];

                double absE = Math.Abs(e);
                if (absE > maxAbsEps) maxAbsEps = absE;

                // Yield and ultimate ratios are tracked only in nonlinear mode. A ratio of 1 means
                // the most strained bar has reached that limit.
                if (!linear && S.Ey > 0.0)
                {
                    double r = absE / S.Ey;
                    if (r > maxRatioYield) maxRatioYield = r;
                }
                if (!linear && S.Esu > 0.0)
                {
                    double rs = absE / S.Esu;
                    if (rs > maxRatioSteel) maxRatioSteel = rs;
                }
            }

            smp.Conc = conc - steelPart;
            smp.SteelC = steelC;
            smp.SteelT = steelT;
            // Net axial force is the concrete force, less the concrete displaced by the bars, plus
            // both steel totals; TrySolve drives this value to targetP.
            smp.Axial = smp.Conc + steelC + steelT;
            smp.Moment = moment;
            smp.EpsSteel = maxAbsEps;
            smp.YieldRatio = maxRatioYield;
            smp.SteelRatio = maxRatioSteel;

            return smp;
        }

        // =================================================================
        private double FindFailureCurvature(
            double height, double epsSteel, bool coreGoverns)
        {
            double h = Math.Max(height, 1.0);
            double ultimateStrain = coreGoverns ? epsCuc : epsCu;
            if (ultimateStrain < 1.0e-6) ultimateStrain = 3.5e-3;
            // Initial upper estimate: twice the governing strain over 15% of the depth. Example: h
            // = 500 and a strain of 0.01 give 2·0.01/75 ≈ 2.67e-4.
            double fai = 2.0 * Math.Max(ultimateStrain, epsSteel) / (0.15 * h);
            if (fai < 1.0e-6) fai = 1.0e-6;
            Sample previous = new Sample();
            double previousFai = 0.0;
            bool havePrevious = false;

            // Scans 65 curvatures from 0 to fai in steps of fai/64 and interpolates linearly
            // inside the first step where a failure criterion is crossed.
            for (int attempt = 0; attempt <= 64; attempt++)
            {
                double total = fai * attempt / 64.0;
                Sample current;
                if (!TrySolve(total, false, out current))
                    return havePrevious ? previousFai : fai;
                double t;
                if (havePrevious && FailureBetween(
                    previous, current, coreGoverns, out t))
                    return previousFai + t * (total - previousFai);

                previous = current; previousFai = total;
                havePrevious = true;
            }
            // If no failure occurs up to the estimate, the estimate itself is returned.
            return fai;
        }

        private bool FailureBetween(
            Sample a, Sample b, bool coreGoverns, out double t)
        {
            // A value of 2 means no criterion was met. Otherwise t becomes the earliest fraction
            // of the step at which concrete crushing or the steel ultimate ratio is reached.
            t = 2.0;
            double current;
            double ultimateStrain = coreGoverns ? epsCuc : epsCu;
            double sectionEps0 = coreGoverns ? a.EpsCore : a.EpsConc;
            double sectionEps1 = coreGoverns ? b.EpsCore : b.EpsConc;
            if (Fraction(sectionEps0, sectionEps1, ultimateStrain, out current)
                && current < t) t = current;
            if (Fraction(a.SteelRatio, b.SteelRatio, 1.0, out current)
                && current < t) t = current;
            if (t > 1.0) return false;
            return true;
        }

        private static bool Fraction(double a0, double a1, double level, out double t)
        {
            t = 1.0;
            if (level <= 0.0) return false;
            // A series that is already at or past the level at the step's start gives t = 0.
            if (a0 >= level) { t = 0.0; return true; }
            if (a1 < level) return false;
            double span = a1 - a0;
            // Example: a0 = 0.002, a1 = 0.004 and level = 0.0035 give t = 0.75.
            t = Math.Abs(span) < 1e-14 ? 1.0 : (level - a0) / span;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            return true;
        }

        // Verilen eğrilik için eksenel kuvveti hedef P'ye eşitleyen eps0'ı bulur.
        private bool TrySolve(double phi, bool linear, out Sample sm)
        {
            // For non-negative φ, lo puts the top strain at or below −0.01, and hi puts the bottom
            // strain at or above 0.03. The bracket therefore starts with the section wholly in
            // tension and ends wholly in compression.
            double lo = Math.Min(-0.05, -phi * yTop - 0.01);
            double hi = Math.Max(+0.06, -phi * yBot + 0.03);

            // Two passes are made; the second uses bounds widened by 0.08 on whichever side the
            // target was not reached.
            for (int pass = 0; pass < 2; pass++)
            {
                int m = 80;
                var xs = new double[m];
                var ps = new double[m];
                double pAtLo = 0.0, pAtHi = 0.0;
                for (int k = 0; k < m; k++)
                {
                    xs[k] = lo + (hi - lo) * k / (m - 1.0);
                    ps[k] = Evaluate(phi, xs[k], linear).Axial;
                    if (k == 0) pAtLo = ps[k];
                    pAtHi = ps[k];
                }

                int bracket = -1;
                for (int k = 0; k < m - 1; k++)
                {
                    double g0 = ps[k] - targetP;
                    double g1 = ps[k + 1] - targetP;
                    // Takes the first interval whose ends straddle the target, or the first sample
                    // that hits it exactly.
                    if (g0 == 0.0 || g0 * g1 < 0.0) { bracket = k; break; }
                }

                if (bracket >= 0)
                {
                    double a = xs[bracket], b = xs[bracket + 1];
                    double ga = ps[bracket] - targetP;
                    // 36 halvings shrink the bracket by a factor of about 6.9e10.
                    for (int it = 0; it < 36; it++)            // bisect
                    {
                        double c = 0.5 * (a + b);
                        double gc = Evaluate(phi, c, linear).Axial - targetP;
                        // Keeps the half whose ends still differ in sign relative to the target.
                        if (ga * gc <= 0.0) b = c; else { a = c; ga = gc; }
                    }
                    sm = Evaluate(phi, 0.5 * (a + b), linear);
                    return true;
                }

                // hedef aralık içinde değil — tolerans içindeki en yakın nokta kabul edilir, yoksa aralık genişletilir.
                double scale = Math.Max(1.0, Math.Max(Math.Abs(targetP),
                    Math.Max(Math.Abs(pAtLo), Math.Abs(pAtHi))));
                // Tolerance is 0.8% of the largest magnitude involved, but never less than 150.
                // Example: a scale of 1e5 gives a tolerance of 800.
                double tol = Math.Max(0.008 * scale, 150.0);
                int best = 0;
                double bestD = Math.Abs(ps[0] - targetP);
                for (int k = 1; k < m; k++) { double d = Math.Abs(ps[k] - targetP); if (d < bestD) { bestD = d; best = k; } }
                if (bestD <= tol) { sm = Evaluate(phi, xs[best], linear); return true; }
                if (pAtLo > targetP) lo -= 0.08;
                if (pAtHi < targetP) hi += 0.08;
            }
            // After two passes with neither a bracket nor a near match, the curvature is reported
            // as unsolvable.
            sm = new Sample(); return false;
        }

        // ======================================================================
        //  SONUÇ DOLDURMA
        // ======================================================================
        private void Finish(int solved,
                            double[] yieldR, double[] steelR, double[] coreE)
        {
            double[] Mom = FrameConcreteDesignModel.Mom;
            double[] Fai = FrameConcreteDesignModel.Fai;
            double[] Strain = FrameConcreteDesignModel.Concretestrain;

            // --- tepe M ---
            double peakMoment = Mom[0];
            // The peak moment is taken over all solved points, regardless of any later limit.
            for (int i = 1; i < solved; i++) if (Mom[i] > peakMoment) peakMoment = Mom[i];
            FrameConcreteDesignModel.maxMoment = peakMoment;

            bool coreGoverns = confined == 1 && anyCore && epsCuc > 1.0e-6 && core.N >= 2;
            double crushLimit = epsCu > 1.0e-6 ? epsCu : 3.5e-3;
            double concFai = 0.0, concMom = 0.0;
            bool concFound = false;
            // The concrete point is where the extreme concrete strain first reaches the unconfined
            // crush strain.
            if (Cross(Fai, Mom, Strain, solved, crushLimit, out concFai, out concMom))
                concFound = true;
            // concregFai is the concrete curvature that later caps the valid range; when the core
            // governs, the core crossing replaces it.
            double concregFai = concFound && !coreGoverns ? concFai : 0.0;
            if (coreGoverns)
            {
                double coreFai, coreMom;
                if (Cross(Fai, Mom, coreE, solved, epsCuc, out coreFai, out coreMom))
                {
                    concregFai = coreFai;
                    // The reported concrete point is the earlier of the unconfined and core
                    // crossings.
                    if (!concFound || coreFai < concFai)
                    {
                        concFai = coreFai; concMom = coreMom; concFound = true;
                    }
                }
            }
            // A maximum within 2% of the limit that never reaches it is treated as reached at the
            // last solved point.
            if (!concFound && NearLimit(Strain, solved, crushLimit))
            {
                concFai = Fai[solved - 1];
                concMom = Mom[solved - 1];
                concFound = true;
                if (!coreGoverns) concregFai = concFai;
            }
            if (concFound)
            {
                FrameConcreteDesignModel.ConcreteFai = concFai;
                FrameConcreteDesignModel.ConcreteMoment = concMom;
            }

            double steelFai = 0.0, steelMom = 0.0;
            // The steel point is where the ultimate-strain ratio reaches 1.
            bool steelFound = Cross(Fai, Mom, steelR, solved, 1.0, out steelFai, out steelMom);
            if (!steelFound && NearLimit(steelR, solved, 1.0))
            {
                steelFai = Fai[solved - 1]; steelMom = Mom[solved - 1]; steelFound = true;
            }
            if (steelFound)
            {
                FrameConcreteDesignModel.SteelFai = steelFai;
                FrameConcreteDesignModel.SteelMoment = steelMom;
            }

            double yieldFai = 0.0, yieldMom = 0.0;
            bool yieldfound = Cross(Fai, Mom, yieldR, solved, 1.0, out yieldFai, out yieldMom);
            // If no bar yields, the yield point falls back to the extreme concrete strain reaching
            // epsC0.
            if (!yieldfound) yieldfound = Cross(Fai, Mom, Strain, solved, epsC0, out yieldFai, out yieldMom);
            if (yieldfound)
            {
                FrameConcreteDesignModel.YeildFai = yieldFai;
                FrameConcreteDesignModel.YeildMoment = yieldMom;
            }

            // --- sınır: min(son φ, beton, çelik) ---
            double validFai = Fai[solved - 1];
            if (concregFai > 1e-15 && concregFai < validFai) validFai = concregFai;
            if (FrameConcreteDesignModel.SteelFai > 1e-15 && FrameConcreteDesignModel.SteelFai < validFai)
                validFai = FrameConcreteDesignModel.SteelFai;

            int peakIdx = 0;
            double effM = Mom[0], effFai = Fai[0];
            for (int i = 1; i < solved; i++)
            {
                if (Fai[i] > validFai + 1e-15) break;
                // Using >= lets a later equal moment move the peak forward.
                if (Mom[i] >= effM) { effM = Mom[i]; effFai = Fai[i]; peakIdx = i; }
            }
            double interpM = MomentAt(Fai, Mom, solved, validFai);
            // The moment interpolated at validFai can exceed every sampled moment below it, and in
            // that case it becomes the effective peak.
            if (interpM > effM) { effM = interpM; effFai = validFai; }

            double residualFai = 0.0;
            // The residual point is the first drop below 80% of the effective peak after the peak
            // index. Example: effM = 100 gives a target of 80; moments 85 at 0.010 and 75 at 0.012
            // give a residual curvature of 0.011.
            double target = ResidualRatio * effM;
            if (effM > 0.0)
            {
                for (int i = peakIdx; i < solved - 1; i++)
                {
                    if (Mom[i] >= target && Mom[i + 1] < target)
                    {
                        double d = Mom[i + 1] - Mom[i];
                        double fi = Math.Abs(d) < 1e-12 ? 0.0 : (target - Mom[i]) / d;
                        residualFai = Fai[i] + fi * (Fai[i + 1] - Fai[i]);
                        break;
                    }
                }
            }

            // The ultimate curvature is the smaller of validFai and any residual curvature.
            double ultimateFai = validFai;
            if (residualFai > 1e-15 && residualFai < ultimateFai) ultimateFai = residualFai;
            FrameConcreteDesignModel.maxMomentFai = ultimateFai;
            double ultimateM = effM;
            if (effFai > ultimateFai + 1e-15)
                ultimateM = MomentAt(Fai, Mom, solved, ultimateFai);
            if (ultimateM < 0.0) ultimateM = 0.0;
            double steelM = FrameConcreteDesignModel.YeildMoment;
            double steelF = FrameConcreteDesignModel.YeildFai;
            // A yield curvature beyond the ultimate is pulled back to the ultimate, and its moment
            // is re-read there.
            if (steelF > ultimateFai && ultimateFai > 0.0)
            {
                steelF = ultimateFai;
                steelM = MomentAt(Fai, Mom, solved, ultimateFai);
                FrameConcreteDesignModel.YeildFai = steelF;
                FrameConcreteDesignModel.YeildMoment = steelM;
            }

            if (steelM > 1e-6 && steelF > 0.0)
            {
                if (ultimateM < steelM) ultimateM = steelM;
                FrameConcreteDesignModel.MomP = ultimateM;
                // FAIP extends the yield secant to the ultimate moment. Example: yield at 80 and
                // 0.002 with an ultimate of 100 gives FAIP = 0.0025.
                FrameConcreteDesignModel.FAIP = steelF * ultimateM / steelM;
            }
            else
            {
                // Without a yield point, the plastic moment is the peak moment, or the ultimate
                // moment when the peak is not positive.
                FrameConcreteDesignModel.MomP = peakMoment > 0.0 ? peakMoment : ultimateM;
                FrameConcreteDesignModel.FAIP = ultimateFai;
            }

            int lastIdx = solved;
            // lastIdx counts the points up to and including the first one at or beyond the
            // ultimate curvature. It is kept at 2 or more when at least two points were solved.
            for (int i = 0; i < solved; i++)
            {
                if (Fai[i] >= ultimateFai - 1e-18) { lastIdx = i + 1; break; }
            }
            if (lastIdx < 2 && solved >= 2) lastIdx = 2;
            FrameConcreteDesignModel.LastPointOnModified = lastIdx;

            // ============================================================
            //  ICRACK
            // ============================================================
            if (ec > 1.0)
            {
                // The cracking curvature starts from the yield strain of the first bar material
                // that has one, or 0.002 otherwise. It is then scaled by 0.2 over the section
                // depth.
                double phiCrack = 0.0020;
                for (int b = 0; b < bars; b++)
                {
                    Law SL = SteelLaw(barMat[b]);
                    if (SL.Ey > 1.0e-6) { phiCrack = SL.Ey; break; }
                }
                double phiICT = 0.2 * phiCrack / Math.Max(yTop - yBot, 1.0);
                Sample smp;
                // Cracked inertia is |M| / (φ·ec), divided by the fixed 1e12 factor and rounded to
                // six decimals. If the linear solve fails or gives zero moment, the yield-point
                // secant is used instead.
                if (TrySolve(phiICT, true, out smp) && Math.Abs(smp.Moment) > 0.0)
                    FrameConcreteDesignModel.ICrack =
                        Math.Round(Math.Abs(smp.Moment / (phiICT * ec * 1e12)), 6);
                else if (steelF > 0.0)
                    FrameConcreteDesignModel.ICrack =
                        Math.Round(Math.Abs(steelM / (steelF * ec * 1e12)), 6);
            }
        }

        // ---- verilen φ'deki M ----
        private static double MomentAt(double[] fai, double[] mom, int n, double phi)
        {
            // Outside the solved curvature range, the end moments are returned unchanged.
            if (n <= 1) return mom[0];
            if (phi <= fai[0]) return mom[0];
            if (phi >= fai[n - 1]) return mom[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                if (phi <= fai[i + 1])
                {
                    double d = fai[i + 1] - fai[i];
                    double f = Math.Abs(d) < 1e-18 ? 0.0 : (phi - fai[i]) / d;
                    return mom[i] + f * (mom[i + 1] - mom[i]);
                }
            }
            return mom[n - 1];
        }

        // max ≥ 0.98·level ama level'e erişmiyorsa true.
        private static bool NearLimit(double[] series, int n, double level)
        {
            if (series == null || n < 1 || level <= 0.0) return false;
            double max = series[0];
            for (int i = 1; i < n; i++) if (series[i] > max) max = series[i];
            return max >= 0.98 * level && max < level;
        }

        // Serinin level'i ilk geçtiği noktadaki φ ve M.
        private static bool Cross(double[] fai, double[] mom, double[] series,
                                  int n, double level,
                                  out double phi, out double moment)
        {
            phi = 0.0; moment = 0.0;
            if (n < 2 || level <= 0.0 || series == null) return false;
            // A series that already meets the level at the first point returns that first point.
            if (series[0] >= level) { phi = fai[0]; moment = mom[0]; return true; }

            for (int i = 0; i < n - 1; i++)
            {
                if (!(series[i] < level && series[i + 1] >= level)) continue;

                double d = series[i + 1] - series[i];
                double f = Math.Abs(d) < 1e-14 ? 0.0 : (level - series[i]) / d;
                // Clamping f to [0, 1] keeps the interpolated point inside the crossing interval.
                if (f < 0) f = 0; if (f > 1) f = 1;

                phi = fai[i] + f * (fai[i + 1] - fai[i]);
                moment = mom[i] + f * (mom[i + 1] - mom[i]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// N is the number of valid points in E and S; entries beyond N are ignored. The defaults
        /// apply when a material or its curve is missing.
        /// </summary>
        private sealed class Law
        {
            public int N;
            public double Ey;
            public double[] E = new double[1];
            public double[] S = new double[1];
            public double Esu = 0.05;
            public double Modulus = 200000.0;
        }

        /// <summary>
        /// Holds one Evaluate result: the forces and moment for a given curvature and eps0, plus
        /// the peak strains and steel ratios used for failure detection.
        /// </summary>
        private struct Sample
        {
            public double Eps0;
            public double Axial;
            public double Moment;
            public double Conc;
            public double SteelC;
            public double SteelT;
            public double EpsConc;
            public double EpsCore;
            public double EpsSteel;
            public double YieldRatio;
            public double SteelRatio;
        }
    }
}
