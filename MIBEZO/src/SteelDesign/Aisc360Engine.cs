/*
 * Computes design strengths for steel members following the clause labels of AISC 360 (E3, E4, E7,
 * F2 to F8, G2 to G6, H1-1). It handles wide-flange, box and pipe sections here, and passes angle
 * sections to Aisc360Angles. Prepare must run on a SteelSectionProfile first. It fills in missing
 * geometric properties and derived fields such as Hc, Ho, J, Cw, BoxUniform and MajorIs33, and the
 * strength routines read these fields. Compression, MajorFlexure, MinorFlexure, ShearMajor and
 * ShearMinor dispatch on Kind and return an Available that holds the strength and the clause that
 * governed. A Kind that no branch handles, including one set to Unsupported by Prepare, gets an
 * empty Available with Value 0.
 */
using System;

namespace MIBEZO.SteelDesign
{
    public static class Aisc360Engine
    {
        public const double PhiTensionYield = 0.90;
        public const double PhiCompression = 0.90;
        public const double PhiFlexure = 0.90;
        public const double PhiShear = 0.90;
        public const double PhiShearRolledWeb = 1.00;
        /// <summary>
        /// Relative tolerance. PrepareBox treats the two box wall thicknesses as uniform when they
        /// differ by no more than this fraction of the thicker wall.
        /// </summary>
        public const double TorsionFlag = 0.05;

        /// <summary>
        /// Result carrier for one strength check. Value stays 0 and Clause stays empty when a
        /// routine exits early on invalid input. Callers should therefore read a zero Value as "no
        /// strength computed", not as a real capacity.
        /// </summary>
        public sealed class Available
        {
            public double Value;
            public string Clause = "";
            /// <summary>
            /// Set by Compression for pipes whose D/t exceeds the range the slender-element
            /// reduction covers. In that case Value is left at 0 and Clause is "E7".
            /// </summary>
            public bool BeyondScope;
            public double Slenderness;
            public double DetailDemand;
            public double DetailCapacity;
            public string DetailClause = "";
        }

        /// <summary>
        /// Critical buckling stress from the elastic stress Fe. When Fy/Fe ≤ 2.25, it uses the
        /// inelastic curve 0.658^(Fy/Fe)·Fy. Otherwise it uses 0.877·Fe. Example: Fy=50, Fe=40
        /// gives ratio 1.25 and about 0.593×50 ≈ 29.6; Fe=20 gives ratio 2.5 and 0.877×20 = 17.5.
        /// It returns 0 for non-positive input, and callers use that 0 to mean "mode not
        /// applicable".
        /// </summary>
        public static double FcrFromFe(double fy, double fe)
        {
            if (fy <= 0 || fe <= 0) return 0;
            double r = fy / fe;
            if (r <= 2.25) return Math.Pow(0.658, r) * fy;
            return 0.877 * fe;
        }

        public static double FlexuralBucklingPhiPn(double ag, double fy, double e, double klOverR)
        {
            if (ag <= 0 || fy <= 0 || e <= 0) return 0;
            // A zero slenderness means no buckling, so the full squash load φ·Fy·Ag is returned.
            // This also avoids dividing by zero in the Euler term below.
            if (klOverR < 1e-9) return PhiCompression * fy * ag;
            double fe = Math.PI * Math.PI * e / (klOverR * klOverR);
            double fcr = FcrFromFe(fy, fe);
            return PhiCompression * fcr * ag;
        }

        /// <summary>
        /// Flange width-to-thickness classification for flexure. The limits are 0.38√(E/Fy) and
        /// 1.0√(E/Fy). For E=29000 and Fy=50, √(E/Fy)≈24.08, so the limits are about 9.15 and 24.1.
        /// </summary>
        public static AiscSlenderness FlangeFlexureClass(double lambda, double e, double fy)
        {
            double rt = Math.Sqrt(e / fy);
            double lp = 0.38 * rt;
            double lr = 1.0 * rt;
            if (lambda <= lp) return AiscSlenderness.Compact;
            if (lambda <= lr) return AiscSlenderness.Noncompact;
            return AiscSlenderness.Slender;
        }

        /// <summary>
        /// Web h/tw classification for doubly symmetric I-shapes, with limits 3.76√(E/Fy) and
        /// 5.7√(E/Fy). For E/Fy=580 these are about 90.6 and 137.3. MajorFlexureI uses the result
        /// to choose F2/F3, F4 or F5.
        /// </summary>
        public static AiscSlenderness WebFlexureClassI(double hOverTw, double e, double fy)
        {
            double rt = Math.Sqrt(e / fy);
            double lp = 3.76 * rt;
            double lr = 5.7 * rt;
            if (hOverTw <= lp) return AiscSlenderness.Compact;
            if (hOverTw <= lr) return AiscSlenderness.Noncompact;
            return AiscSlenderness.Slender;
        }

        /// <summary>
        /// Lateral-torsional buckling moment for compact-web I-shapes. It is plastic up to Lp,
        /// linear between Lp and Lr, and elastic beyond Lr, and the result is always capped at Mp
        /// and floored at 0. Missing Zx falls back to Sx, Cb is raised to at least 1, and a
        /// negative Lb is treated as 0.
        /// </summary>
        public static double MajorAxisFlexureF2(double fy, double e, double sx, double zx,
            double ry, double rts, double j, double ho, double lb, double cb)
        {
            if (fy <= 0 || e <= 0 || sx <= 0 || ry <= 0 || rts <= 0 || ho <= 0) return 0;
            if (zx <= 0) zx = sx;
            if (cb < 1.0) cb = 1.0;
            if (lb < 0) lb = 0;

            // Mp is capped at 1.6·Fy·Sx, so an overstated Z cannot give more than that.
            double mp = Math.Min(fy * zx, 1.6 * fy * sx);
            // Example: ry=2 with E/Fy=580 gives Lp = 1.76×2×24.08 ≈ 84.8 (length units of ry).
            double lp = 1.76 * ry * Math.Sqrt(e / fy);
            if (lb <= lp) return mp;

            // The torsion term c = J/(Sx·ho) uses a shape factor of 1.0, which corresponds to a
            // doubly symmetric I. Negative values are clipped so the square roots below stay real.
            double c = j * 1.0 / (sx * ho);
            if (c < 0) c = 0;
            double root = c + Math.Sqrt(c * c + 6.76 * Math.Pow(0.7 * fy / e, 2));
            double lr = 1.95 * rts * (e / (0.7 * fy)) * Math.Sqrt(Math.Max(root, 0));
            // Lr is kept at or above Lp so that the interpolation denominator (lr − lp) is never
            // negative. Because Lb > Lp is already known here, an lr equal to lp sends the code
            // into the elastic branch and avoids a division by zero.
            if (lr <= lp) lr = lp;

            double mn;
            if (lb <= lr)
            {
                // Linear interpolation between Mp at Lp and 0.7·Fy·Sx at Lr, scaled by Cb. The
                // later cap keeps the result from exceeding Mp when Cb > 1.
                mn = cb * (mp - (mp - 0.7 * fy * sx) * ((lb - lp) / (lr - lp)));
            }
            else
            {
                double r = lb / rts;
                double fcr = cb * Math.PI * Math.PI * e / (r * r) * Math.Sqrt(1 + 0.078 * c * r * r);
                mn = fcr * sx;
            }
            if (mn > mp) mn = mp;
            if (mn < 0) mn = 0;
            return mn;
        }

        /// <summary>
        /// Unity check for combined axial force and biaxial bending. Negative demands are clipped
        /// to 0. A zero or negative capacity with positive demand gives a ratio of 1e6, which
        /// forces failure. Example: Pr/Pc=0.3 and Mrx/Mcx=0.5 gives 0.3 + (8/9)(0.5) ≈ 0.744;
        /// Pr/Pc=0.1 and the same moment gives 0.05 + 0.5 = 0.55.
        /// </summary>
        public static double InteractionH1(double pr, double pc, double mrx, double mcx, double mry, double mcy)
        {
            if (pr < 0) pr = 0;
            if (mrx < 0) mrx = 0;
            if (mry < 0) mry = 0;
            double pRatio = pc > 0 ? pr / pc : (pr > 0 ? 1e6 : 0);
            double mxRatio = mcx > 0 ? mrx / mcx : (mrx > 0 ? 1e6 : 0);
            double myRatio = mcy > 0 ? mry / mcy : (mry > 0 ? 1e6 : 0);
            if (pRatio >= 0.2)
                return pRatio + (8.0 / 9.0) * (mxRatio + myRatio);
            return pRatio / 2.0 + (mxRatio + myRatio);
        }

        /// <summary>
        /// Returns the label of the equation InteractionH1 would use, with the same 0.2 threshold.
        /// Here a zero capacity maps to ratio 1, which still selects H1-1a.
        /// </summary>
        public static string InteractionClause(double pr, double pc)
        {
            double pRatio = pc > 0 ? pr / pc : (pr > 0 ? 1 : 0);
            return pRatio >= 0.2 ? "H1-1a" : "H1-1b";
        }

        /// <summary>
        /// Completes a section in place. It defaults G, fills shape-specific properties, clamps
        /// inertias to be non-negative, and decides which local axis is the major one. A shape
        /// routine may change Kind to Unsupported with Reason "SIZE" when the dimensions are
        /// impossible, and every strength routine then returns an empty result for it.
        /// </summary>
        public static void Prepare(SteelSectionProfile s)
        {
            if (s == null) return;
            // E/2.6 equals E/(2(1+ν)) with ν=0.3. Any supplied positive G is kept.
            if (s.E > 0 && s.G <= 0) s.G = s.E / 2.6;

            if (s.Kind == SteelShapeKind.WideFlange) PrepareWideFlange(s);
            else if (s.Kind == SteelShapeKind.Box) PrepareBox(s);
            else if (s.Kind == SteelShapeKind.Pipe) PreparePipe(s);
            else if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) Aisc360Angles.Prepare(s);

            if (s.I33 < 0) s.I33 = 0;
            if (s.I22 < 0) s.I22 = 0;
            // The 1e-18 tolerance makes equal inertias (for example square boxes or pipes) choose
            // axis 33 as the major axis. For double angles this flag is left as the angle
            // preparation sets it.
            if (s.Kind != SteelShapeKind.DoubleAngle) s.MajorIs33 = s.I33 + 1e-18 >= s.I22;
        }

        /// <summary>
        /// Computes I-shape properties from the plate dimensions, but only for fields that are
        /// still ≤ 0, so tabulated values always take priority. The Estimated* flags record which
        /// section moduli and torsion constants were derived.
        /// </summary>
        static void PrepareWideFlange(SteelSectionProfile s)
        {
            double d = s.Depth, bf = s.FlangeWidth, tf = s.Tf, tw = s.Tw;
            // The depth must exceed both flange thicknesses, otherwise the clear web height Hc
            // would be zero or negative.
            if (d <= 0 || bf <= 0 || tf <= 0 || tw <= 0 || d <= 2 * tf)
            {
                s.Kind = SteelShapeKind.Unsupported; s.Reason = "SIZE"; return;
            }
            // Example: d=20 and tf=1 give Hc=18, the web height between flanges, and Ho=19, the
            // distance between flange centroids.
            double hc = d - 2 * tf;
            s.Hc = hc;
            s.Ho = d - tf;
            if (s.Ag <= 0) s.Ag = 2 * bf * tf + hc * tw;

            // Strong-axis inertia is two flanges (their own inertia plus the parallel-axis term at
            // (d−tf)/2) plus the web. Weak-axis inertia is the two flanges about their own
            // centerline plus the thin web.
            double iIn = 2 * (bf * tf * tf * tf / 12.0 + bf * tf * Math.Pow((d - tf) / 2.0, 2)) + tw * hc * hc * hc / 12.0;
            double iOut = 2 * (tf * bf * bf * bf / 12.0) + hc * tw * tw * tw / 12.0;
            // Each inertia is replaced only when missing. A supplied I33 with a missing I22 keeps
            // the supplied value and computes only the other one.
            if (s.I33 <= 0 && s.I22 <= 0) { s.I33 = iIn; s.I22 = iOut; }
            else if (s.I33 <= 0) s.I33 = iIn;
            else if (s.I22 <= 0) s.I22 = iOut;

            if (s.S33 <= 0) { s.S33 = s.I33 / (d / 2.0); s.EstimatedS = true; }
            if (s.S22 <= 0) { s.S22 = s.I22 / (bf / 2.0); s.EstimatedS = true; }
            if (s.Z33 <= 0) { s.Z33 = bf * tf * (d - tf) + tw * hc * hc / 4.0; s.EstimatedZ = true; }
            if (s.Z22 <= 0) { s.Z22 = tf * bf * bf / 2.0 + hc * tw * tw / 4.0; s.EstimatedZ = true; }

            if (s.Ag > 0)
            {
                if (s.R33 <= 0) s.R33 = Math.Sqrt(Math.Max(s.I33, 0) / s.Ag);
                if (s.R22 <= 0) s.R22 = Math.Sqrt(Math.Max(s.I22, 0) / s.Ag);
            }
            // Thin-plate open-section torsion constant Σ b·t³/3 over both flanges and the web. The
            // warping constant that follows, tf·bf³·ho²/24, is the standard value for a doubly
            // symmetric I.
            if (s.J <= 0) { s.J = (2 * bf * tf * tf * tf + hc * tw * tw * tw) / 3.0; s.EstimatedJ = true; }
            if (s.Cw <= 0) { s.Cw = tf * bf * bf * bf * s.Ho * s.Ho / 24.0; s.EstimatedCw = true; }
        }

        /// <summary>
        /// Rectangular hollow section properties from the outer breadth B, depth H, flange
        /// thickness BoxTf and web thickness BoxTw. Inner dimensions remove two webs from the
        /// breadth and two flanges from the depth.
        /// </summary>
        static void PrepareBox(SteelSectionProfile s)
        {
            double B = s.BoxBreadth, H = s.BoxDepth, tf = s.BoxTf, tw = s.BoxTw;
            if (B <= 0 || H <= 0 || tf <= 0 || tw <= 0 || B <= 2 * tw || H <= 2 * tf)
            {
                s.Kind = SteelShapeKind.Unsupported; s.Reason = "SIZE"; return;
            }
            // Example: tf=0.50 and tw=0.48 differ by 0.02, which is within 0.05×0.50=0.025, so the
            // box counts as uniform. Uniform boxes later use the average thickness and a flat
            // width of outside minus three walls.
            s.BoxUniform = Math.Abs(tf - tw) <= TorsionFlag * Math.Max(tf, tw);
            double bi = B - 2 * tw, hi = H - 2 * tf;
            if (s.Ag <= 0) s.Ag = B * H - bi * hi;
            double iFlange = (B * H * H * H - bi * hi * hi * hi) / 12.0;
            double iWeb = (H * B * B * B - hi * bi * bi * bi) / 12.0;
            if (s.I33 <= 0 && s.I22 <= 0) { s.I33 = iFlange; s.I22 = iWeb; }
            else if (s.I33 <= 0) s.I33 = iFlange;
            else if (s.I22 <= 0) s.I22 = iWeb;
            if (s.S33 <= 0) { s.S33 = s.I33 / (H / 2.0); s.EstimatedS = true; }
            if (s.S22 <= 0) { s.S22 = s.I22 / (B / 2.0); s.EstimatedS = true; }
            if (s.Z33 <= 0) { s.Z33 = B * H * H / 4.0 - bi * hi * hi / 4.0; s.EstimatedZ = true; }
            if (s.Z22 <= 0) { s.Z22 = H * B * B / 4.0 - hi * bi * bi / 4.0; s.EstimatedZ = true; }
            if (s.Ag > 0)
            {
                if (s.R33 <= 0) s.R33 = Math.Sqrt(Math.Max(s.I33, 0) / s.Ag);
                if (s.R22 <= 0) s.R22 = Math.Sqrt(Math.Max(s.I22, 0) / s.Ag);
            }
            // Closed-section torsion constant 4·Am²·t/p, using the enclosed area am and perimeter
            // pm of a midline rectangle and the average wall thickness. The 1e-6 floor keeps pm
            // positive.
            if (s.J <= 0)
            {
                double ai = Math.Max(B - tf, 1e-6), hip = Math.Max(H - tw, 1e-6);
                double am = ai * hip, t = 0.5 * (tf + tw), pm = 2 * (ai + hip);
                s.J = 4 * am * am * t / pm;
                s.EstimatedJ = true;
            }
            // Cw is forced to 0 for boxes, even when one was supplied, so TorsionalFe reduces to
            // G·J/(I33+I22) for this shape.
            s.Cw = 0;
        }

        /// <summary>
        /// Circular hollow section properties. The wall must be thinner than the radius. Both axes
        /// receive the same inertia, section modulus and plastic modulus.
        /// </summary>
        static void PreparePipe(SteelSectionProfile s)
        {
            double D = s.PipeDiameter, t = s.PipeThickness;
            if (D <= 0 || t <= 0 || t >= D / 2.0)
            {
                s.Kind = SteelShapeKind.Unsupported; s.Reason = "SIZE"; return;
            }
            double di = D - 2 * t;
            if (s.Ag <= 0) s.Ag = Math.PI / 4.0 * (D * D - di * di);
            double i = Math.PI / 64.0 * (Math.Pow(D, 4) - Math.Pow(di, 4));
            if (s.I33 <= 0) s.I33 = i;
            if (s.I22 <= 0) s.I22 = i;
            double sx = i / (D / 2.0);
            if (s.S33 <= 0) { s.S33 = sx; s.EstimatedS = true; }
            if (s.S22 <= 0) s.S22 = s.S33;
            // Plastic modulus of a tube, (D³ − di³)/6.
            double zx = (Math.Pow(D, 3) - Math.Pow(di, 3)) / 6.0;
            if (s.Z33 <= 0) { s.Z33 = zx; s.EstimatedZ = true; }
            if (s.Z22 <= 0) s.Z22 = s.Z33;
            if (s.Ag > 0)
            {
                double r = Math.Sqrt(Math.Max(s.I33, 0) / s.Ag);
                if (s.R33 <= 0) s.R33 = r;
                if (s.R22 <= 0) s.R22 = s.R33 > 0 ? s.R33 : r;
            }
            // For a circular tube the torsion constant equals the polar moment I33 + I22.
            if (s.J <= 0) { s.J = s.I33 + s.I22; s.EstimatedJ = true; }
            s.Cw = 0;
        }

        /// <summary>
        /// Axial compression strength. First the elastic buckling stresses about each axis and in
        /// torsion are found. Their lowest Fcr (at the full Fy) is used to size the slender-element
        /// reduction Q. The buckling stresses are then recomputed with Q·Fy, and the lowest one
        /// governs. K factors that are zero or negative default to 1. Each K is paired with the
        /// radius of gyration of the same axis.
        /// </summary>
        public static Available Compression(SteelSectionProfile s, double length, double k22, double k33)
        {
            var o = new Available();
            if (s == null || s.Ag <= 0 || s.Fy <= 0 || s.E <= 0 || length <= 0) return o;
            if (k22 <= 0) k22 = 1; if (k33 <= 0) k33 = 1;
            double feY = FlexuralFe(s.E, k33 * length, s.R33);
            double feX = FlexuralFe(s.E, k22 * length, s.R22);
            double feZ = TorsionalFe(s, length);
            // A zero elastic stress (a mode that cannot be computed) is ignored by MinPositive
            // instead of being taken as the minimum.
            double qFlex = MinPositive(FcrFromFe(s.Fy, feY), FcrFromFe(s.Fy, feX), feZ > 0 ? FcrFromFe(s.Fy, feZ) : 0);
            double q = 1.0;
            bool beyond = false;
            if (s.Kind == SteelShapeKind.WideFlange) q = SlenderReductionI(s, qFlex);
            else if (s.Kind == SteelShapeKind.Box) q = SlenderReductionBox(s, qFlex);
            else if (s.Kind == SteelShapeKind.Pipe) { q = SlenderReductionPipe(s, out beyond); feZ = 0; }
            if (beyond) { o.BeyondScope = true; o.Clause = "E7"; return o; }
            if (q < 0) q = 0;
            if (q > 1) q = 1;
            double fEff = q * s.Fy;
            double feyE = FcrFromFe(fEff, feY);
            double fexE = FcrFromFe(fEff, feX);
            double fezE = feZ > 0 ? FcrFromFe(fEff, feZ) : 0;
            double fcr = feyE;
            // Any Q below 0.999 labels the result E7 whichever mode governs. Otherwise flexural
            // buckling reports E3 and torsional buckling reports E4.
            string clause = q < 0.999 ? "E7" : "E3";
            if (fexE > 0 && fexE < fcr) fcr = fexE;
            // Torsional buckling takes over only when it is lower by more than 1.0 in stress
            // units. Near-ties therefore stay with flexural buckling and clause E3.
            if (fezE > 0 && fezE < fcr - 1.0) { fcr = fezE; clause = q < 0.999 ? "E7" : "E4"; }
            o.Value = PhiCompression * fcr * s.Ag;
            o.Clause = clause;
            return o;
        }

        static double FlexuralFe(double e, double kl, double r)
        {
            if (e <= 0 || kl <= 0 || r <= 0) return 0;
            double lr = kl / r;
            return Math.PI * Math.PI * e / (lr * lr);
        }

        /// <summary>
        /// Elastic torsional buckling stress (π²·E·Cw/(K·L)² + G·J)/(I33+I22). K is fixed at 1 and
        /// the polar moment is taken about the centroid. It returns 0 when J or the polar inertia
        /// is missing, and Compression then drops this mode.
        /// </summary>
        static double TorsionalFe(SteelSectionProfile s, double length)
        {
            if (s.J <= 0 || length <= 0) return 0;
            double polar = s.I33 + s.I22;
            if (polar <= 0) return 0;
            double k = 1.0;
            double ecw = 0;
            if (s.Cw > 0) ecw = Math.PI * Math.PI * s.E * s.Cw / (k * k * length * length);
            double g = s.G > 0 ? s.G : s.E / 2.6;
            return (ecw + g * s.J) / polar;
        }

        /// <summary>
        /// Q for I-shapes is Qs·Qa. Qs comes from the flange b/2tf. Qa is the ratio of effective to
        /// gross area once the web height is reduced by the effective-width expression, evaluated
        /// at the buckling stress f but never above Fy.
        /// </summary>
        static double SlenderReductionI(SteelSectionProfile s, double fcrQ1)
        {
            double lambdaFlange = s.FlangeWidth / (2.0 * s.Tf);
            double qs = QsRolledFlange(lambdaFlange, s.E, s.Fy);
            double qa = 1.0;
            double h = s.Hc;
            double lamWeb = h / s.Tw;
            double r1 = 1.49 * Math.Sqrt(s.E / s.Fy);
            if (lamWeb > r1 && fcrQ1 > 0 && s.Tw > 0)
            {
                double f = fcrQ1 > s.Fy ? s.Fy : fcrQ1;
                double lamRatio = h / s.Tw * Math.Sqrt(f / s.E);
                double hEff = h;
                if (lamRatio > 1e-9)
                {
                    hEff = 1.92 * s.Tw * Math.Sqrt(s.E / f) * (1.0 - 0.34 / lamRatio);
                    if (hEff > h) hEff = h;
                    if (hEff < 0) hEff = 0;
                }
                // Only the lost web strip (h − hEff)·tw is removed from the gross area. Example:
                // Ag=20, h=30, hEff=24, tw=0.3 gives aEff = 20 − 1.8 = 18.2 and Qa = 0.91.
                double aEff = s.Ag - (h - hEff) * s.Tw;
                if (aEff < 0) aEff = 0;
                qa = s.Ag > 0 ? aEff / s.Ag : 0;
            }
            return qs * qa;
        }

        /// <summary>
        /// Unstiffened flange reduction. It returns 1 up to 0.56√(E/Fy), follows a linear formula
        /// up to 1.03√(E/Fy), and uses the elastic 0.69E/(Fy·λ²) beyond that. For E/Fy=580 these
        /// limits are about 13.5 and 24.8.
        /// </summary>
        static double QsRolledFlange(double lambda, double e, double fy)
        {
            double r = Math.Sqrt(e / fy);
            double lr = 0.56 * r;
            double lrp = 1.03 * r;
            if (lambda <= lr) return 1.0;
            if (lambda < lrp) return 1.415 - 0.74 * lambda * Math.Sqrt(fy / e);
            double q = 0.69 * e / (fy * lambda * lambda);
            if (q < 0) q = 0;
            if (q > 1) q = 1;
            return q;
        }

        /// <summary>
        /// Q for boxes. Each wall pair is reduced by the stiffened-element effective-width ratio.
        /// The lost width times thickness is removed twice per pair, once for each wall, and the
        /// result is capped at 1.
        /// </summary>
        static double SlenderReductionBox(SteelSectionProfile s, double fcrQ1)
        {
            double t = 0.5 * (s.BoxTf + s.BoxTw);
            if (t <= 0) return 1.0;
            double bf = FlatWidth(s.BoxBreadth, s.BoxTw, s.BoxUniform, true);
            double hf = FlatWidth(s.BoxDepth, s.BoxTf, s.BoxUniform, false);
            double q1 = QaStiffened(bf, t, s.E, s.Fy, fcrQ1, true);
            double q2 = QaStiffened(hf, t, s.E, s.Fy, fcrQ1, true);
            double aEff = s.Ag;
            if (q1 < 1.0 && bf > 0) aEff -= (1.0 - q1) * bf * t * 2.0;
            if (q2 < 1.0 && hf > 0) aEff -= (1.0 - q2) * hf * t * 2.0;
            if (aEff < 0) aEff = 0;
            return s.Ag > 0 ? Math.Min(1.0, aEff / s.Ag) : 0;
        }

        /// <summary>
        /// Effective-width ratio be/flat for a stiffened element, and 1 when flat/t ≤ 1.4√(E/Fy).
        /// The stress f defaults to Fy and is capped at Fy. With hss true, k2 is 0.38, otherwise
        /// 0.34.
        /// </summary>
        static double QaStiffened(double flat, double t, double e, double fy, double f, bool hss)
        {
            if (flat <= 0 || t <= 0 || fy <= 0) return 1.0;
            double lam = flat / t;
            double r1 = 1.4 * Math.Sqrt(e / fy);
            if (lam <= r1) return 1.0;
            if (f <= 0) f = fy;
            if (f > fy) f = fy;
            double l = lam * Math.Sqrt(f / e);
            if (l < 1e-9) return 1.0;
            double k2 = hss ? 0.38 : 0.34;
            double be = 1.92 * t * Math.Sqrt(e / f) * (1.0 - k2 / l);
            if (be > flat) be = flat;
            if (be < 0) be = 0;
            return be / flat;
        }

        /// <summary>
        /// Pipe Q. It is 1 up to D/t = 0.11E/Fy and 0.038E/(Fy·D/t) + 2/3 up to 0.45E/Fy. Beyond
        /// that the beyond flag is raised. Example: E=29000, Fy=50, D/t=100 gives 1102/5000 + 0.667
        /// ≈ 0.887.
        /// </summary>
        static double SlenderReductionPipe(SteelSectionProfile s, out bool beyond)
        {
            beyond = false;
            double r = s.PipeDiameter / s.PipeThickness;
            double r14 = 0.11 * s.E / s.Fy;
            double r21 = 0.45 * s.E / s.Fy;
            if (r <= r14) return 1.0;
            if (r > r21) { beyond = true; return 0.0; }
            return (0.038 * s.E) / (s.Fy * r) + 2.0 / 3.0;
        }

        /// <summary>
        /// Major-axis flexure dispatch. The result already includes PhiFlexure for the shapes
        /// handled in this file.
        /// </summary>
        public static Available MajorFlexure(SteelSectionProfile s, double lb, double cb)
        {
            if (s.Kind == SteelShapeKind.WideFlange) return MajorFlexureI(s, lb, cb);
            if (s.Kind == SteelShapeKind.Box) return FlexureBox(s, lb, cb, major: true);
            if (s.Kind == SteelShapeKind.Pipe) return FlexurePipe(s, true);
            if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) return Aisc360Angles.FlexureMajor(s, lb, cb);
            return new Available();
        }

        public static Available MinorFlexure(SteelSectionProfile s)
        {
            if (s.Kind == SteelShapeKind.WideFlange) return MinorFlexureI(s);
            if (s.Kind == SteelShapeKind.Box) return FlexureBox(s, 0, 1.0, major: false);
            if (s.Kind == SteelShapeKind.Pipe) return FlexurePipe(s, false);
            if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) return Aisc360Angles.FlexureMinor(s);
            return new Available();
        }

        /// <summary>
        /// I-shape major-axis flexure. The web class picks the formulas: a slender web uses F5, a
        /// noncompact web uses F4, and otherwise F2 applies. F2 is reduced further by flange local
        /// buckling (F3) when the flange is not compact. MajorIs33 maps "major" to the 33 or 22
        /// properties.
        /// </summary>
        static Available MajorFlexureI(SteelSectionProfile s, double lb, double cb)
        {
            var o = new Available();
            double sx = s.MajorIs33 ? s.S33 : s.S22;
            double zx = s.MajorIs33 ? s.Z33 : s.Z22;
            double iy = s.MajorIs33 ? s.I22 : s.I33;
            double ry = s.MajorIs33 ? s.R22 : s.R33;
            if (sx <= 0 || s.Fy <= 0 || s.E <= 0) return o;
            if (cb < 1.0) cb = 1.0;

            double lambdaF = s.FlangeWidth / (2.0 * s.Tf);
            double lambdaW = s.Hc / s.Tw;
            var cf = FlangeFlexureClass(lambdaF, s.E, s.Fy);
            var cw = WebFlexureClassI(lambdaW, s.E, s.Fy);
            // rts comes from the section's Iy, Cw and Sx when these are available. Otherwise Rts
            // falls back to the plate-geometry approximation.
            double rts = Rts(iy, s.Cw, sx, s.FlangeWidth, s.Hc, s.Tf, s.Tw);

            double mn;
            string clause;
            if (cw == AiscSlenderness.Slender)
            {
                mn = NominalF5(s, sx, ry, rts, lb, cb);
                clause = "F5";
            }
            else if (cw == AiscSlenderness.Noncompact)
            {
                mn = NominalF4(s, sx, zx, rts, lb, cb);
                clause = "F4";
            }
            else
            {
                mn = MajorAxisFlexureF2(s.Fy, s.E, sx, zx, ry, rts, s.J, s.Ho, lb, cb);
                if (cf == AiscSlenderness.Compact)
                    clause = "F2";
                else
                {
                    double fl = FlangeLocalF3(s, sx, zx, lambdaF, cf);
                    if (fl < mn) mn = fl;
                    clause = "F3";
                }
            }
            o.Value = PhiFlexure * mn;
            o.Clause = clause;
            return o;
        }

        /// <summary>
        /// Returns √(√(Iy·Cw)/Sx). If that cannot be formed, it returns bf/√(12(1 +
        /// h·tw/(6·bf·tf))), which depends only on the flange and web plates.
        /// </summary>
        static double Rts(double iy, double cw, double sx, double bf, double hc, double tf, double tw)
        {
            if (iy > 0 && cw > 0 && sx > 0)
            {
                double v = Math.Sqrt(iy * cw) / sx;
                if (v > 0) return Math.Sqrt(v);
            }
            if (bf <= 0 || tf <= 0 || tw <= 0) return 0;
            double ac = hc * tw / (bf * tf);
            double d = 12.0 * (1.0 + ac / 6.0);
            if (d <= 0) return 0;
            return bf / Math.Sqrt(d);
        }

        /// <summary>
        /// Flange local buckling moment. A noncompact flange interpolates from Mp down to 0.7·Fy·Sx
        /// between λp and λr. A slender flange uses the elastic 0.9·E·kc·Sx/λ². A compact flange is
        /// not expected here because the caller returns F2 first.
        /// </summary>
        static double FlangeLocalF3(SteelSectionProfile s, double sx, double zx, double lambda, AiscSlenderness flange)
        {
            double mp = Math.Min(s.Fy * Math.Max(zx, sx), 1.6 * s.Fy * sx);
            double rt = Math.Sqrt(s.E / s.Fy);
            double lp = 0.38 * rt;
            double lr = 1.0 * rt;
            if (flange == AiscSlenderness.Noncompact && lr > lp)
                return mp - (mp - 0.7 * s.Fy * sx) * ((lambda - lp) / (lr - lp));
            double kc = Kc(s.Hc, s.Tw);
            if (lambda <= 0) return 0;
            return 0.9 * s.E * kc * sx / (lambda * lambda);
        }

        /// <summary>
        /// kc = 4/√(h/tw), limited to 0.35..0.76. Example: h/tw=49 gives 4/7 ≈ 0.571. Missing
        /// dimensions return the upper bound 0.76.
        /// </summary>
        static double Kc(double h, double tw)
        {
            if (h <= 0 || tw <= 0) return 0.76;
            return Clamp(4.0 / Math.Sqrt(h / tw), 0.35, 0.76);
        }

        /// <summary>
        /// Noncompact-web I-shape. Here mp is the yield moment Fy·Sx and mpPrime is the capped
        /// plastic moment. lambdaPrime is a plastification factor that falls linearly from
        /// mpPrime/mp at the compact web limit to 1 at the noncompact limit. The result is the
        /// least of lateral-torsional buckling, flange local buckling and lambdaPrime·Fy·Sx, and
        /// never below 0.
        /// </summary>
        static double NominalF4(SteelSectionProfile s, double sx, double zx, double rt, double lb, double cb)
        {
            double mp = s.Fy * sx;
            double mpPrime = Math.Min(s.Fy * Math.Max(zx, sx), 1.6 * s.Fy * sx);
            double lambdaW = s.Hc / s.Tw;
            double rt2 = Math.Sqrt(s.E / s.Fy);
            double lw1 = 3.76 * rt2;
            double lw2 = 5.7 * rt2;
            double lambdaPrime = mpPrime / mp;
            if (lambdaW > lw1 && lw2 > lw1)
            {
                lambdaPrime = mpPrime / mp - (mpPrime / mp - 1.0) * ((lambdaW - lw1) / (lw2 - lw1));
                if (lambdaPrime > mpPrime / mp) lambdaPrime = mpPrime / mp;
                if (lambdaPrime < 0) lambdaPrime = 0;
            }
            double fl = 0.7 * s.Fy;
            double mrCap = lambdaPrime * mp;
            // Here rt is the radius passed in by the caller, and rt2 is √(E/Fy).
            double lp = 1.1 * rt * rt2;
            double c = s.J / (sx * s.Ho);
            if (c < 0) c = 0;
            double root = c + Math.Sqrt(c * c + 6.76 * Math.Pow(fl / s.E, 2));
            double lr = 1.95 * rt * (s.E / fl) * Math.Sqrt(Math.Max(root, 0));
            double mn = mrCap;
            // Lb ≤ Lp leaves mn at the plastification cap. Beyond Lp the moment follows the same
            // interpolation and elastic forms as F2, with 0.7Fy used as FL.
            if (lb > lp && rt > 0)
            {
                if (lb <= lr && lr > lp)
                    mn = cb * (lambdaPrime * mp - (lambdaPrime * mp - fl * sx) * ((lb - lp) / (lr - lp)));
                else if (lb > lr)
                {
                    double r = lb / rt;
                    double fcr = cb * Math.PI * Math.PI * s.E / (r * r) * Math.Sqrt(1 + 0.078 * c * r * r);
                    mn = fcr * sx;
                }
                if (mn > mrCap) mn = mrCap;
            }
            double lambda = s.FlangeWidth / (2.0 * s.Tf);
            double l1 = 0.38 * rt2;
            double l2 = 1.0 * rt2;
            double mFlange = mrCap;
            if (lambda > l1)
            {
                if (lambda <= l2 && l2 > l1)
                    mFlange = lambdaPrime * mp - (lambdaPrime * mp - fl * sx) * ((lambda - l1) / (l2 - l1));
                else
                {
                    double kc = Kc(s.Hc, s.Tw);
                    mFlange = 0.9 * s.E * kc * sx / (lambda * lambda);
                }
            }
            return Math.Max(0, Math.Min(mrCap, Math.Min(mn, mFlange)));
        }

        /// <summary>
        /// Slender-web I-shape. The bending-strength reduction rpg uses the web-to-flange area
        /// ratio (capped at 10). It multiplies the lower of the lateral-torsional and flange-local
        /// critical stresses times Sx. The result is also capped at Fy·Z about the major axis.
        /// </summary>
        static double NominalF5(SteelSectionProfile s, double sx, double ry, double rt, double lb, double cb)
        {
            double ac = 0;
            if (s.FlangeWidth > 0 && s.Tf > 0) ac = s.Hc * s.Tw / (s.FlangeWidth * s.Tf);
            if (ac > 10) ac = 10;
            if (ac < 0) ac = 0;
            double rpg = 1.0 - ac / (1200.0 + 300.0 * ac) * (s.Hc / s.Tw - 5.7 * Math.Sqrt(s.E / s.Fy));
            if (rpg > 1.0) rpg = 1.0;
            if (rpg < 0) rpg = 0;
            double rt2 = Math.Sqrt(s.E / s.Fy);
            double lp = 1.1 * rt * rt2;
            double lr = Math.PI * rt * Math.Sqrt(s.E / (0.7 * s.Fy));
            double fcrLtb = s.Fy;
            if (rt > 0 && lb > lp)
            {
                double fcr;
                if (lb <= lr && lr > lp)
                    fcr = cb * (s.Fy - 0.3 * s.Fy * ((lb - lp) / (lr - lp)));
                else
                {
                    double r = lb / rt;
                    fcr = cb * Math.PI * Math.PI * s.E / (r * r);
                }
                if (fcr < fcrLtb) fcrLtb = fcr;
            }
            double lambda = s.FlangeWidth / (2.0 * s.Tf);
            double l1 = 0.38 * rt2;
            double kc = Kc(s.Hc, s.Tw);
            // The slender-flange limit depends on kc, so webs that are more slender, which give a
            // smaller kc, classify the flange as slender sooner.
            double l2 = 0.95 * Math.Sqrt(kc * s.E / (0.7 * s.Fy));
            if (lambda > l1)
            {
                double fcrComp;
                if (lambda <= l2 && l2 > l1)
                    fcrComp = s.Fy - 0.3 * s.Fy * ((lambda - l1) / (l2 - l1));
                else
                    fcrComp = 0.9 * s.E * kc / (lambda * lambda);
                if (fcrComp < fcrLtb) fcrLtb = fcrComp;
            }
            if (fcrLtb < 0) fcrLtb = 0;
            double mn = rpg * fcrLtb * sx;
            double mp = s.Fy * (s.MajorIs33 ? s.Z33 : s.Z22);
            if (mp > 0 && mn > mp) mn = mp;
            return mn;
        }

        /// <summary>
        /// Minor-axis flexure of I-shapes. Only flange local buckling reduces Mp here. A noncompact
        /// flange interpolates to 0.7·Fy·Sy, and a slender flange uses 0.69·E·Sy/λ². Mp is limited
        /// to 1.6·Fy·Sy.
        /// </summary>
        static Available MinorFlexureI(SteelSectionProfile s)
        {
            var o = new Available { Clause = "F6" };
            double sy = s.MajorIs33 ? s.S22 : s.S33;
            double zy = s.MajorIs33 ? s.Z22 : s.Z33;
            if (sy <= 0 || s.Fy <= 0) return o;
            if (zy <= 0) zy = sy;
            double mp = Math.Min(s.Fy * zy, 1.6 * s.Fy * sy);
            double lambda = s.FlangeWidth / (2.0 * s.Tf);
            double rt = Math.Sqrt(s.E / s.Fy);
            double lp = 0.38 * rt;
            double lr = 1.0 * rt;
            double mn = mp;
            if (lambda > lp)
            {
                if (lambda <= lr && lr > lp)
                    mn = mp - (mp - 0.7 * s.Fy * sy) * ((lambda - lp) / (lr - lp));
                else
                    mn = 0.69 * s.E * sy / (lambda * lambda);
            }
            if (mn > mp) mn = mp;
            if (mn < 0) mn = 0;
            o.Value = PhiFlexure * mn;
            return o;
        }

        /// <summary>
        /// Box flexure. It starts from Fy·Z and takes the minimum over flange local buckling, web
        /// local buckling and, for major-axis bending of non-square boxes, lateral-torsional
        /// buckling. useStrong decides which outside dimension acts as the compression flange width
        /// b and which as the web depth h.
        /// </summary>
        static Available FlexureBox(SteelSectionProfile s, double lb, double cb, bool major)
        {
            var o = new Available { Clause = "F7" };
            bool axisIsStrong = s.BoxDepth + 1e-12 >= s.BoxBreadth;
            // Boxes whose sides are within 1% of each other always use the strong-axis dimensions,
            // so both axes give the same result for square tubes.
            bool useStrong = major == axisIsStrong || Math.Abs(s.BoxDepth - s.BoxBreadth) <= 0.01 * Math.Max(s.BoxDepth, s.BoxBreadth);
            double b = useStrong ? s.BoxBreadth : s.BoxDepth;
            double h = useStrong ? s.BoxDepth : s.BoxBreadth;
            double tf = useStrong ? s.BoxTf : s.BoxTw;
            double tw = useStrong ? s.BoxTw : s.BoxTf;
            if (!s.BoxUniform)
            {
                tf = useStrong ? s.BoxTf : s.BoxTw;
                tw = useStrong ? s.BoxTw : s.BoxTf;
            }
            double tAvg = s.BoxUniform ? 0.5 * (s.BoxTf + s.BoxTw) : tf;
            if (tAvg <= 0) tAvg = Math.Max(s.BoxTf, s.BoxTw);
            double bFlat = FlatWidth(b, s.BoxUniform ? tAvg : tw, s.BoxUniform, true);
            double hFlat = FlatWidth(h, s.BoxUniform ? tAvg : tf, s.BoxUniform, false);
            double sx = major ? (s.MajorIs33 ? s.S33 : s.S22) : (s.MajorIs33 ? s.S22 : s.S33);
            double zx = major ? (s.MajorIs33 ? s.Z33 : s.Z22) : (s.MajorIs33 ? s.Z22 : s.Z33);
            if (sx <= 0 || s.Fy <= 0 || s.E <= 0) return o;
            if (zx <= 0) zx = sx;
            double mp = s.Fy * zx;
            double rt = Math.Sqrt(s.E / s.Fy);
            double mn = mp;
            if (bFlat > 0 && tAvg > 0)
            {
                double wf = bFlat / tAvg;
                double lp = 1.12 * rt;
                double lr = 1.4 * rt;
                if (wf > lr)
                {
                    // A slender flange replaces Z with an effective elastic modulus from
                    // BoxEffectiveS, so the strength becomes Fy·Se.
                    double se = BoxEffectiveS(s, bFlat, hFlat, tAvg, slenderFlange: true, slenderWeb: false, strongGeom: useStrong);
                    double mne = s.Fy * se;
                    if (mne < mn) mn = mne;
                }
                else if (wf > lp && lr > lp)
                {
                    // Noncompact flange reduction. The factor (3.57·b/t·√(Fy/E) − 4.0) is 0 at b/t
                    // = 1.12√(E/Fy) and 1 at 1.4√(E/Fy), so the moment moves from Mp down to
                    // Fy·Sx.
                    double mne = mp - (mp - s.Fy * sx) * (3.57 * wf * Math.Sqrt(s.Fy / s.E) - 4.0);
                    if (mne < mn) mn = mne;
                }
            }
            double tWeb = s.BoxUniform ? tAvg : tw;
            if (hFlat > 0 && tWeb > 0)
            {
                double wf = hFlat / tWeb;
                double lp = 2.42 * rt;
                double lr = 5.7 * rt;
                if (wf > lr)
                {
                    double se = BoxEffectiveS(s, bFlat, hFlat, tAvg, slenderFlange: false, slenderWeb: true, strongGeom: useStrong);
                    double mne = s.Fy * se;
                    if (mne < mn) mn = mne;
                }
                else if (wf > lp && lr > lp)
                {
                    // Noncompact web reduction. The factor (0.305·h/t·√(Fy/E) − 0.738) is about 0
                    // at 2.42√(E/Fy) and 1 at 5.7√(E/Fy).
                    double mne = mp - (mp - s.Fy * sx) * (0.305 * wf * Math.Sqrt(s.Fy / s.E) - 0.738);
                    if (mne < mn) mn = mne;
                }
            }
            bool majorIsStrong = Math.Abs(s.BoxBreadth - s.BoxDepth) <= 0.01 * Math.Max(s.BoxBreadth, s.BoxDepth);
            if (major && !majorIsStrong && lb > 0 && s.J > 0 && s.Ag > 0)
            {
                // The smaller of the two radii of gyration is used. A missing radius is replaced
                // by the sentinel 1e9, and the 1e8 test below skips this check when both radii are
                // missing.
                double ryMin = Math.Min(s.R33 > 0 ? s.R33 : 1e9, s.R22 > 0 ? s.R22 : 1e9);
                if (ryMin < 1e8 && ryMin > 0)
                {
                    // Lp and Lr for box lateral-torsional buckling both scale with E·r·√(J·A). Lr
                    // uses the 0.7·Fy·Sx moment.
                    double lp = 0.13 * s.E * ryMin * Math.Sqrt(s.J * s.Ag) / mp;
                    double lr = 2.0 * s.E * ryMin * Math.Sqrt(s.J * s.Ag) / (0.7 * s.Fy * sx);
                    double mne = mp;
                    if (cb < 1.0) cb = 1.0;
                    if (lb > lp && lp > 0)
                    {
                        if (lb <= lr && lr > lp)
                            mne = cb * (mp - (mp - 0.7 * s.Fy * sx) * ((lb - lp) / (lr - lp)));
                        else
                        {
                            double fcr = 2.0 * s.E * cb * Math.Sqrt(s.J * s.Ag) / (sx * (lb / ryMin));
                            mne = fcr * sx;
                        }
                    }
                    if (mne < mn) mn = mne;
                }
            }
            if (mn > mp) mn = mp;
            if (mn < 0) mn = 0;
            o.Value = PhiFlexure * mn;
            return o;
        }

        /// <summary>
        /// Flat element width. For uniform boxes it subtracts three wall thicknesses and otherwise
        /// two. The result is never negative, and 0 also means the width could not be computed.
        /// </summary>
        static double FlatWidth(double outside, double wall, bool uniform, bool flange)
        {
            if (outside <= 0 || wall <= 0) return 0;
            if (uniform) return Math.Max(0, outside - 3.0 * wall);
            return Math.Max(0, outside - 2.0 * wall);
        }

        /// <summary>
        /// Effective elastic section modulus for a box with a slender compression flange or webs.
        /// The effective widths use the stiffened-element expression with 0.38 for the flange and
        /// 0.34 for the web. The routine assembles a reduced flange area, a web term and a reduced
        /// web strip, locates their centroid ybar and sums the parallel-axis terms. It returns
        /// ieff/(ybar + t/2) and gives 0 when no area is left.
        /// </summary>
        static double BoxEffectiveS(SteelSectionProfile s, double bFlat, double hFlat, double t,
            bool slenderFlange, bool slenderWeb, bool strongGeom)
        {
            double B = strongGeom ? s.BoxBreadth : s.BoxDepth;
            double H = strongGeom ? s.BoxDepth : s.BoxBreadth;
            double aiGross = Math.Max(B - t, t);
            double hipGross = Math.Max(H - t, t);
            double be = bFlat;
            if (slenderFlange && bFlat > 0)
            {
                double ratio = bFlat / t * Math.Sqrt(s.Fy / s.E);
                if (ratio > 1e-9)
                {
                    be = 1.92 * t * Math.Sqrt(s.E / s.Fy) * (1.0 - 0.38 / ratio);
                    if (be > bFlat) be = bFlat;
                    if (be < 0) be = 0;
                }
            }
            double hfS = hFlat;
            if (slenderWeb && hFlat > 0)
            {
                double ratio = hFlat / t * Math.Sqrt(s.Fy / s.E);
                if (ratio > 1e-9)
                {
                    hfS = 1.92 * t * Math.Sqrt(s.E / s.Fy) * (1.0 - 0.34 / ratio);
                    if (hfS > hFlat) hfS = hFlat;
                    if (hfS < 0) hfS = 0;
                }
            }
            double aiFlat = aiGross;
            if (slenderFlange && bFlat > be)
                aiFlat = Math.Max(t, aiGross - (bFlat - be));
            double hip = slenderWeb && hFlat > hfS ? hFlat - hfS : 0;
            if (hip > hipGross) hip = hipGross;
            double hft = Math.Max(0, hipGross - hip);
            double aFlange = aiFlat * t;
            double aWebNet = aiGross * t;
            double aWebDed = 2.0 * hft * t;
            double area = aFlange + aWebNet + aWebDed;
            if (area <= 0) return 0;
            double yWeb = hip + hft / 2.0;
            double ybar = (aWebDed * yWeb + aWebNet * hipGross) / area;
            double ieff = aFlange * ybar * ybar + aWebNet * (hipGross - ybar) * (hipGross - ybar);
            if (hft > 0)
                ieff += 2.0 * (t * Math.Pow(hft, 3) / 12.0) + aWebDed * (yWeb - ybar) * (yWeb - ybar);
            double c = ybar + t / 2.0;
            if (c <= 0) return 0;
            return ieff / c;
        }

        /// <summary>
        /// Round HSS flexure by D/t. Up to 0.07E/Fy the moment is Mp. Up to 0.31E/Fy it is
        /// (0.021E/(D/t) + Fy)·S. Beyond that it is 0.33E/(D/t)·S. For E/Fy=580 the limits are
        /// about 40.6 and 179.8. When the requested axis has no modulus, the code uses whichever
        /// axis has one.
        /// </summary>
        static Available FlexurePipe(SteelSectionProfile s, bool major)
        {
            var o = new Available { Clause = "F8" };
            double sx = major ? (s.MajorIs33 ? s.S33 : s.S22) : (s.MajorIs33 ? s.S22 : s.S33);
            double zx = major ? (s.MajorIs33 ? s.Z33 : s.Z22) : (s.MajorIs33 ? s.Z22 : s.Z33);
            if (sx <= 0) sx = s.S33 > 0 ? s.S33 : s.S22;
            if (zx <= 0) zx = s.Z33 > 0 ? s.Z33 : s.Z22;
            if (sx <= 0 || s.Fy <= 0 || s.PipeThickness <= 0) return o;
            if (zx <= 0) zx = sx;
            double mp = s.Fy * zx;
            double ratio = s.PipeDiameter / s.PipeThickness;
            double lp = 0.07 * s.E / s.Fy;
            double lr = 0.31 * s.E / s.Fy;
            double mn;
            if (ratio <= lp)
                mn = mp;
            else if (ratio <= lr)
                mn = (0.021 * s.E / ratio + s.Fy) * sx;
            else
                mn = 0.33 * s.E / ratio * sx;
            if (mn > mp) mn = mp;
            if (mn < 0) mn = 0;
            o.Value = PhiFlexure * mn;
            return o;
        }

        /// <summary>
        /// Shear dispatch along the major axis. Pipes ignore the axis and use the member length for
        /// their buckling check.
        /// </summary>
        public static Available ShearMajor(SteelSectionProfile s, double length)
        {
            if (s.Kind == SteelShapeKind.WideFlange) return ShearWebI(s);
            if (s.Kind == SteelShapeKind.Box) return ShearBox(s, major: true);
            if (s.Kind == SteelShapeKind.Pipe) return ShearPipe(s, length);
            if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) return Aisc360Angles.Shear(s, true);
            return new Available();
        }

        public static Available ShearMinor(SteelSectionProfile s, double length)
        {
            if (s.Kind == SteelShapeKind.WideFlange) return ShearWeakI(s);
            if (s.Kind == SteelShapeKind.Box) return ShearBox(s, major: false);
            if (s.Kind == SteelShapeKind.Pipe) return ShearPipe(s, length);
            if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) return Aisc360Angles.Shear(s, false);
            return new Available();
        }

        /// <summary>
        /// Web shear for I-shapes, with Aw = d·tw and kv = 5.34. When h/tw ≤ 2.24√(E/Fy), both
        /// coefficients stay 1. Above it cv1 becomes 0.9, and cv2 drops to lim2/(h/tw) once h/tw
        /// exceeds 1.10√(kv·E/Fy). The returned value is cv1·0.6·Fy·Aw·cv2.
        /// </summary>
        static Available ShearWebI(SteelSectionProfile s)
        {
            var o = new Available { Clause = "G2.1" };
            double aw = s.Depth * s.Tw;
            if (aw <= 0 || s.Fy <= 0) return o;
            double lim = 2.24 * Math.Sqrt(s.E / s.Fy);
            double ratio = s.Hc / s.Tw;
            double kv = 5.34;
            double cv1 = 1.0;
            double cv2 = 1.0;
            if (ratio > lim)
            {
                cv1 = 0.9;
                double lim2 = 1.10 * Math.Sqrt(kv * s.E / s.Fy);
                if (ratio > lim2) cv2 = lim2 / ratio;
            }
            o.Value = cv1 * 0.6 * s.Fy * aw * cv2;
            return o;
        }

        /// <summary>
        /// Weak-axis shear for I-shapes, resisted by the two flanges. The factor 0.54 equals 0.9 ×
        /// 0.6.
        /// </summary>
        static Available ShearWeakI(SteelSectionProfile s)
        {
            var o = new Available { Clause = "G6" };
            double af = 2.0 * s.FlangeWidth * s.Tf;
            if (af <= 0 || s.Fy <= 0) return o;
            o.Value = 0.54 * s.Fy * af;
            return o;
        }

        /// <summary>
        /// Box shear using the two webs parallel to the load, each of flat height h and thickness
        /// t. The constant E33 (5.0) enters as the buckling coefficient in both limits. cv2 is 1 up
        /// to 1.1√(5E/Fy), then cv2Lim/(h/t), and past 1.37√(5E/Fy) the elastic
        /// 1.51·5·E/((h/t)²·Fy). It is then clamped to 0..1.
        /// </summary>
        static Available ShearBox(SteelSectionProfile s, bool major)
        {
            var o = new Available { Clause = "G4" };
            bool axisIsStrong = s.BoxDepth + 1e-12 >= s.BoxBreadth;
            bool useStrong = major == axisIsStrong || Math.Abs(s.BoxDepth - s.BoxBreadth) <= 0.01 * Math.Max(s.BoxDepth, s.BoxBreadth);
            double h = useStrong ? s.BoxDepth : s.BoxBreadth;
            double tw = s.BoxUniform ? 0.5 * (s.BoxTf + s.BoxTw) : (useStrong ? s.BoxTw : s.BoxTf);
            if (tw <= 0) tw = Math.Max(s.BoxTf, s.BoxTw);
            double hFlat = FlatWidth(h, tw, s.BoxUniform, false);
            if (hFlat <= 0 || tw <= 0 || s.Fy <= 0) return o;
            double aw = 2.0 * hFlat * tw;
            const double E33 = 5.0;
            double ratio = hFlat / tw;
            double cv2Lim = 1.1 * Math.Sqrt(E33 * s.E / s.Fy);
            double cv3Lim = 1.37 * Math.Sqrt(E33 * s.E / s.Fy);
            double cv2 = 1.0;
            if (ratio > cv3Lim)
                cv2 = 1.51 * E33 * s.E / (ratio * ratio * s.Fy);
            else if (ratio > cv2Lim)
                cv2 = cv2Lim / ratio;
            if (cv2 > 1.0) cv2 = 1.0;
            if (cv2 < 0) cv2 = 0;
            o.Value = 0.54 * s.Fy * aw * cv2;
            return o;
        }

        /// <summary>
        /// Round HSS shear. The buckling stress is the larger of the length-dependent and
        /// length-independent expressions, capped at 0.6Fy. Half the gross area is taken as
        /// effective in shear. A non-positive length falls back to the diameter.
        /// </summary>
        static Available ShearPipe(SteelSectionProfile s, double length)
        {
            var o = new Available { Clause = "G5" };
            if (s.Ag <= 0 || s.PipeDiameter <= 0 || s.PipeThickness <= 0 || s.Fy <= 0) return o;
            double l = length > 0 ? length : s.PipeDiameter;
            double ratio = s.PipeDiameter / s.PipeThickness;
            double c1 = 1.6 * s.E / (Math.Sqrt(l / s.PipeDiameter) * Math.Pow(ratio, 1.25));
            double c3 = 0.78 * s.E / Math.Pow(ratio, 1.5);
            double fcr = Math.Max(c1, c3);
            double caf = 0.6 * s.Fy;
            if (fcr > caf) fcr = caf;
            o.Value = PhiShear * fcr * s.Ag / 2.0;
            return o;
        }

        /// <summary>
        /// Torsional yield moment 0.6·Fy·J/t, using the thickest element of the section. It returns
        /// 0 for null sections, missing J or Fy, and any Kind with no thickness branch.
        /// </summary>
        public static double TorsionYield(SteelSectionProfile s)
        {
            if (s == null || s.J <= 0 || s.Fy <= 0) return 0;
            double t = 0;
            if (s.Kind == SteelShapeKind.WideFlange) t = Math.Max(s.Tf, s.Tw);
            else if (s.Kind == SteelShapeKind.Box) t = Math.Max(s.BoxTf, s.BoxTw);
            else if (s.Kind == SteelShapeKind.Pipe) t = s.PipeThickness;
            else if (s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle) t = Math.Max(s.Tf, s.Tw);
            if (t <= 0) return 0;
            return 0.6 * s.Fy * s.J / t;
        }

        /// <summary>
        /// Moment gradient factor from the maximum and the quarter-, mid- and three-quarter-span
        /// moments, which the caller is expected to pass as magnitudes. It never returns less than
        /// 1. Example: 100, 75, 50, 25 gives 1250/750 ≈ 1.67; a uniform 100 everywhere gives
        /// exactly 1.0.
        /// </summary>
        public static double Cb(double mMax, double ma, double mb, double mc)
        {
            if (mMax <= 1e-6) return 1.0;
            double denom = 2.5 * mMax + 3.0 * ma + 4.0 * mb + 3.0 * mc;
            if (denom <= 1e-9) return 1.0;
            double cb = 12.5 * mMax / denom;
            if (cb < 1.0) cb = 1.0;
            return cb;
        }

        /// <summary>
        /// Smallest of the positive arguments, where zero or negative values count as "not
        /// available". It returns 0 only when none is positive.
        /// </summary>
        static double MinPositive(double a, double b, double c)
        {
            double m = 0;
            if (a > 0) m = a;
            if (b > 0 && (m == 0 || b < m)) m = b;
            if (c > 0 && (m == 0 || c < m)) m = c;
            return m;
        }

        static double Clamp(double v, double lo, double hi)
        {
            if (v < lo) return lo;
            if (v > hi) return hi;
            return v;
        }
    }
}
