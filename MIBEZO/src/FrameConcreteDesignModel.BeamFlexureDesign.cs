/*
 * Computes a concrete beam's flexural reinforcement areas and its shear and torsion steel. The
 * inputs are static fields of FrameConcreteDesignModel: the moment M30, the shear P and torsion
 * T30, the dimensions, the covers and the material IDs. Results are written back to static fields.
 * FindReinforcementBeams picks a path from Globals.codeNo and the section code. ACI goes through
 * ApplyAciSupportedFlexure, which drives FindReinforcementBeams00 or a circle design. SP 63 and
 * the other supported sections go through input and result objects to external helpers, and R and
 * T otherwise use the inline design. Every flexure path writes the top-face area to
 * ReinforcementAmount1 and the bottom-face area to ReinforcementAmount2; the R/T and SP 63 paths
 * mark a section that cannot be designed with -1 in both.
 */
using System;
using MIBEZO.Core.Model;


namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Dispatches one section's flexure design by design code and section code. isbeam is
        /// passed through to the minimum-steel rules, where the value 2 selects the 0.0018·b·h
        /// rule. A section code that is unsupported and is neither R nor T gets no amounts written.
        /// </summary>
        public static void FindReinforcementBeams(int isbeam, String sec)
        {
            // UI-selected design code gates the flexure path. ACI (Globals.codeNo == 0) and
            // SP 63 run on the supported section subset; other supported sections besides
            // R and T use the extended flexure, R and T use the default beam design below.
            ColumnDesignCodeKind designCode = ColumnDesignCodeKind.Syrian;
            // Any code other than Aci318 and Sp63, including the Syrian default, reaches the
            // extended or inline design below.
            try { designCode = (ColumnDesignCodeKind)Globals.codeNo; } catch { designCode = ColumnDesignCodeKind.Syrian; }

            // ACI and SP 63 apply only when AmsLiveBeamRc.IsFlexureSupported accepts the section.
            // An unsupported R or T under either code drops to the inline design in the else
            // block.
            if (designCode == ColumnDesignCodeKind.Aci318 && AmsLiveBeamRc.IsFlexureSupported(sec))
                ApplyAciSupportedFlexure(isbeam, sec);
            else if (designCode == ColumnDesignCodeKind.Sp63 && AmsLiveBeamRc.IsFlexureSupported(sec))
                ApplySp63UsualFlexure(sec);
            else if (sec != "R" && sec != "T" && AmsLiveBeamRc.IsFlexureSupported(sec))
                ApplyExtendedBeamFlexure(sec, isbeam);
            else {
// ===== Rectangular =====
if (sec == "R")
{
	// check halves the limiting depth ez to give ezm, and it also caps the compression area A_2 at
	// half of a1max. Changing it moves both limits at once.
	double check = 0.5;
	// System moment uses kN·m; beam flexure uses N·mm.
	double Mu = System.Math.Abs(M30) * 1000000.0;

	// A missing steel or concrete material leaves fy, es or fc at 0. The guard further down then
	// turns the result into -1.
	double fy = 0.0;
	Classes.StructuralMaterial S;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		fy = S.MinYeildFy;
	double es = 0.0;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		es = S.Elastisity;
	double fc = 0.0;
	Classes.StructuralMaterial concrete;
	if (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out concrete) && concrete != null)
		fc = concrete.fc;
	double h = HeightRec;
	double b = WidthRec;
	double clTop = 0.0;
	double clBottom = 0.0;

	// For positive M30 the covers swap, so clTop is the cover on the tension face and clBottom the
	// cover on the compression face. d is then measured to the tension steel.
	if (M30 > 0) {
		clTop = CoverBottom;
		clBottom = CoverTop;
	}
	else {
		clTop = CoverTop;
		clBottom = CoverBottom;
	}

	double d = h - clTop;

    // Example of the non-ACI minimum: fy = 400, b = 300, d = 450 gives 0.9/400·300·450 = 303.75
    // mm².
    double As_min = BeamAsMin(isbeam, fy, fc, b, d, h, false);
    
    // Trace with es = 200000 and fy = 400: esi = 500 and esm = 600, so ez = 500·d/1000 = 0.5·d.
    // For d = 450 this gives ez = 225 and ezm = 112.5.
    double esi = es * (0.005 / 2.0);
    double esm = es * 0.003;
    double ez = esi * d / (esm + fy); 
    double ezm = check * ez;
    // a1max is the tension area that balances a compression block ezm deep, and Mu2max is the
    // moment that block carries. With b = 300, fc = 25, fy = 400 and ezm = 112.5, a1max ≈ 1793 mm²
    // and Mu2max ≈ 2.54e8 N·mm.
    double a1max = 0.85 * fc * b * ezm / fy;
    double Mu2max = 0.765 * fc * ezm * b * (d - 0.5 * ezm);
    
    double Mu2 = Mu - Mu2max;
    double A_1 = 0.0;
    double A_2 = 0.0;
    
    // K and insq solve Mu = 0.765·fc·b·Z·(d − Z/2) for the block depth Z. A negative insq means no
    // real depth satisfies the equation. Widths, depths or strengths under 1 also yield -1.
    double K = b > 1.0 && fc > 1.0 ? Mu / (0.765 * fc * b) : 0.0;
    double insq = d * d - 2.0 * K;
    if (insq < 0 || b < 1 || d < 1 || fy < 1 || fc < 1)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        double ReqQai = System.Math.Sqrt(insq);
        double Z = d - ReqQai;
        // Example: M30 = −100 kN·m gives Mu = 1e8 N·mm. With b = 300, d = 450, fc = 25 and fy =
        // 400, this gives K ≈ 17429, insq ≈ 167642, Z ≈ 40.6 and A_1 ≈ 646 mm², which is above
        // As_min = 303.75.
        A_1 = 0.85 * fc * b * Z / fy;
        if (A_1 >= 0.0 && A_1 < As_min) A_1 = As_min;
        
        // Above Mu2max the excess Mu2 is carried by a steel couple over d − clBottom. A_2 becomes
        // the compression area, and A_1 is replaced by a1max plus that same extra tension A_2. In
        // the example Mu2 is negative, so this step is skipped.
        if (Mu2 > 0)
        {
            A_2 = Mu2 / (0.9 * fy * (d - clBottom));
            A_1 = a1max + A_2;
        }
        
        // A_2 is floored at As_min, so a section needing no compression steel still reports As_min
        // on that face (303.75 mm² in the example).
        if (A_2 >= 0 && A_2 < As_min) A_2 = As_min;
        // Compression steel above half of a1max rejects the section with -1 in both amounts. In
        // the example 303.75 < 896.5, so the design stands.
        if (A_2 > check * a1max)
        {
            A_1 = -1;
            A_2 = -1;
        }
    }
    
    // Negative M30 puts the tension area A_1 on the top face (ReinforcementAmount1), and positive
    // M30 puts it on the bottom face. The example ends with 646 mm² top and 303.75 mm² bottom.
    if (M30 <= 0)
    {
        ReinforcementAmount1 = A_1;
        ReinforcementAmount2 = A_2;
    }
    else
    {
        ReinforcementAmount1 = A_2;
        ReinforcementAmount2 = A_1;
    }
}


// ===== T =====
if (sec == "T")
{
	double check = 0.5;
	// System moment uses kN·m; beam flexure uses N·mm.
	double Mu = System.Math.Abs(M30) * 1000000.0;

	double fy = 0.0;
	Classes.StructuralMaterial S;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		fy = S.MinYeildFy;
	double es = 0.0;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		es = S.Elastisity;
	double fc = 0.0;
	Classes.StructuralMaterial concrete;
	if (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out concrete) && concrete != null)
		fc = concrete.fc;
	double h = HeightRec;
	double bf = BF;
	double tf = TF;
	// The web width is the average of TW and TWB; for example, 200 and 300 give bw = 250.
	double bw = (TW + TWB) / 2.0;
	double clTop = 0.0;
	double clBottom = 0.0;
    // isnegative is 1 exactly when M30 ≤ 0, which selects the web-only design further down.
    int isnegative = 0;

	if (M30 > 0) {
		clTop = CoverBottom;
		clBottom = CoverTop;
	}
	else {
		clTop = CoverTop;
		clBottom = CoverBottom;
        isnegative = 1;
	}

if (isnegative == 0) // Positive
{
	double d = h - clTop;

    double esi = es * (0.005 / 2.0);
    double esm = es * 0.003;
    double ez = esi * d / (esm + fy); 
    // areaLimit is the compression area of an ez-deep block over the web plus the whole flange
    // overhang, and areaMax is half of it. Comparing bf·tf with areaMax decides whether the
    // allowed compression zone fits inside the flange.
    double areaLimit = ez * bw + (bf - bw) * tf;
    double areaMax = 0.5 * areaLimit;
    double flangeArea = bf * tf;
    double A_1 = 0.0, A_2 = 0.0;
    
    if (flangeArea > areaMax)
    {
        // Inside the flange the section acts as a rectangle of width bf with block depth x =
        // areaMax/bf. Mu1 and A_s1 play the roles of Mu2max and a1max in the rectangular branch,
        // while As_min still uses the web width bw.
        double x = areaMax / bf;
        double Mu1 = 0.765 * fc * x * bf * (d - 0.5 * x);
        double A_s1 = 0.85 * fc * bf * x / fy;
        double AS_min = BeamAsMin(isbeam, fy, fc, bw, d, h, false);
        double Mu2 = Mu - Mu1;
        
        double K = bf > 1.0 && fc > 1.0 ? Mu / (0.765 * fc * bf) : 0.0;
        double insq = d * d - 2.0 * K;
        if (insq < 0 || bf < 1 || d < 1 || fy < 1 || fc < 1)
        {
            A_1 = -1;
            A_2 = -1;
        }
        else
        {
            double ReqQai = System.Math.Sqrt(insq);
            double Z = d - ReqQai;
            A_1 = 0.85 * fc * bf * Z / fy;
            if (A_1 >= 0.0 && A_1 < AS_min) A_1 = AS_min;
            
            if (Mu2 > 0)
            {
                A_2 = Mu2 / (0.9 * fy * (d - clBottom));
                A_1 = A_s1 + A_2;
            }
            
            if (A_2 >= 0 && A_2 < AS_min) A_2 = AS_min;
            if (A_2 > check * A_s1)
            {
                A_1 = -1;
                A_2 = -1;
            }
        }
    }
    else if (bw < 1 || d < 1 || fy < 1 || fc < 1)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        // Here the block spills into the web: x is the web depth left after the overhang area, and
        // A_s1 balances the whole of areaMax.
        double x = (areaMax - (bf - bw) * tf) / bw;
        double Mu1 = 0.765 * fc * (x * bw * (d - 0.5 * x) + (bf - bw) * tf * (d - 0.5 * tf));
        double A_s1 = 0.85 * fc * areaMax / fy;
        double AS_min = BeamAsMin(isbeam, fy, fc, bw, d, h, false);
        double Mu2 = Mu - Mu1;
        
        // The tension area is built in two parts. Mu2_1 is the moment of half the flange overhang
        // on lever arm d − tf/2, and the remainder of Mu is designed on the web as a rectangle
        // through the ratio ReQ_K. A negative temp means the web cannot carry that remainder, and
        // the result is -1.
        double Mu2_1 = 0.765 * fc * 0.5 * tf * (bf - bw) * (d - 0.5 * tf);
        double Mu2_remaining = Mu - Mu2_1;
        double K_remaining = 0.765 * fc * bw * d * d;
        double ReQ_K = K_remaining > 0 ? Mu2_remaining / K_remaining : 1.0;
        double temp = 1.0 - 2.0 * ReQ_K;
        
        if (temp < 0)
        {
            A_1 = -1;
            A_2 = -1;
        }
        else
        {
            double ReqQai = 1.0 - System.Math.Sqrt(temp);
            double ReQa = 1.0 - (ReqQai / 2.0);
            
            // Each part is converted with 0.9·fy over its own lever arm: d − tf/2 for the flange
            // part and ReQa·d for the web part, where ReQa = 1 − ReqQai/2.
            double Part1NewA = Mu2_1 / (0.9 * fy * (d - 0.5 * tf));
            double Part2NewA = Mu2_remaining / (0.9 * fy * d * ReQa);
            A_1 = Part1NewA + Part2NewA;
            
            if (A_1 >= 0.0 && A_1 < AS_min) A_1 = AS_min;
            
            // As in the rectangular branch, moment above Mu1 switches to a steel couple, and A_1
            // becomes A_s1 + A_2 instead of the two-part sum.
            if (Mu2 > 0)
            {
                A_2 = Mu2 / (0.9 * fy * (d - clBottom));
                A_1 = A_s1 + A_2;
            }
            
            if (A_2 >= 0 && A_2 < AS_min) A_2 = AS_min;
            if (A_2 > check * A_s1)
            {
                A_1 = -1;
                A_2 = -1;
            }
        }
    }
    
    // Here M30 is positive, so the tension area A_1 lands in ReinforcementAmount2, the bottom
    // face.
    if (M30 <= 0)
    {
        ReinforcementAmount1 = A_1;
        ReinforcementAmount2 = A_2;
    }
    else
    {
        ReinforcementAmount1 = A_2;
        ReinforcementAmount2 = A_1;
    }
}

// Under negative moment the T is designed as a rectangle of web width bw only, following the
// rectangular branch step for step.
if (isnegative == 1) // Negative
{
	double d = h - clTop;

    double As_min = BeamAsMin(isbeam, fy, fc, bw, d, h, false);
    
    double esi = es * (0.005 / 2.0);
    double esm = es * 0.003;
    double ez = esi * d / (esm + fy); 
    double ezm = check * ez;
    double a1max = 0.85 * fc * bw * ezm / fy;
    double Mu2max = 0.765 * fc * ezm * bw * (d - 0.5 * ezm);
    
    double Mu2 = Mu - Mu2max;
    double A_1 = 0.0, A_2 = 0.0;
    
    double K = bw > 1.0 && fc > 1.0 ? Mu / (0.765 * fc * bw) : 0.0;
    double insq = d * d - 2.0 * K;
    if (insq < 0 || bw < 1 || d < 1 || fy < 1 || fc < 1)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        double ReqQai = System.Math.Sqrt(insq);
        double Z = d - ReqQai;
        A_1 = 0.85 * fc * bw * Z / fy;
        if (A_1 >= 0.0 && A_1 < As_min) A_1 = As_min;
        
        if (Mu2 > 0)
        {
            A_2 = Mu2 / (0.9 * fy * (d - clBottom));
            A_1 = a1max + A_2;
        }
        
        if (A_2 >= 0 && A_2 < As_min) A_2 = As_min;
        if (A_2 > check * a1max)
        {
            A_1 = -1;
            A_2 = -1;
        }
    }
    // In this block M30 ≤ 0, so the tension area A_1 stays on the top face and A_2 on the bottom.
    ReinforcementAmount1 = A_1;
    ReinforcementAmount2 = A_2;
    
    if (M30 <= 0)
    {
        // keep untouched
    }
    else
    {
        double temp = ReinforcementAmount1;
        ReinforcementAmount1 = ReinforcementAmount2;
        ReinforcementAmount2 = temp;
    }
}
}
            }
		}
		
		
		  /// <summary>
		  /// Inline ACI flexure for R and T sections, called from ApplyAciSupportedFlexure. It uses
		  /// φ = 0.9, a 0.85·fc stress block and a block-depth limit from b1, and it keeps the same
		  /// top/bottom mapping and -1 marker as the default design. Any other section code leaves
		  /// the amounts unchanged.
		  /// </summary>
		  public static void FindReinforcementBeams00(int isbeam, String sec)
    {
// ===== Rectangular =====
if (sec == "R")
{
	// System moment uses kN·m; ACI beam flexure uses N·mm.
	double Mu = System.Math.Abs(M30) * 1000000.0;

	double fy = 0.0;
	Classes.StructuralMaterial S;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		fy = S.MinYeildFy;
	double es = 0.0;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		es = S.Elastisity;
	double fc = 0.0;
	Classes.StructuralMaterial concrete;
	if (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out concrete) && concrete != null)
		fc = concrete.fc;
	double h = HeightRec;
	double b = WidthRec;
	double clTop = 0.0;
	double clBottom = 0.0;

	if (M30 > 0) {
		clTop = CoverBottom;
		clBottom = CoverTop;
	}
	else {
		clTop = CoverTop;
		clBottom = CoverBottom;
	}

	double d = h - clTop;

    // Areas above 4% of b·d are rejected after flooring: for b = 300 and d = 450 the limit is 5400
    // mm².
    double As_min = BeamAsMin(isbeam, fy, fc, b, d, h, true);
    double As_max = 0.04 * b * d;

    double A_1 = 0.0;
    double A_2 = 0.0;
    double phi = 0.9;
    // temp is the discriminant of Mu = φ·0.85·fc·b·a·(d − a/2); zero or less means concrete alone
    // cannot reach Mu. For Mu = 1e8, b = 300, d = 450 and fc = 25, temp ≈ 167642 and a = ReqQai ≈
    // 40.6 mm.
    double temp = d * d - 2.0 * Mu / (0.85 * fc * phi * b);
    if (temp <= 0)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        // failed marks -1 results set inside the doubly reinforced step, so the As_min floor below
        // does not overwrite them.
        bool failed = false;
        double ReqQai = d - System.Math.Sqrt(temp);
        // c1 is used as the neutral-axis depth (ES below scales strain by it), and cmax = b1·c1 is
        // the matching block depth. b1 falls linearly with fc and is clamped to [0.65, 0.85]. fc =
        // 25 gives 0.869, clamped to 0.85, while fc = 35 gives about 0.796. For d = 450 and fc =
        // 25, c1 = 168.75 and cmax ≈ 143.4.
        double c1 = 0.375 * d;
        double b1 = 0.85 - 0.00727 * (fc - 27.58);
        if (b1 < 0.65) b1 = 0.65;
        if (b1 > 0.85) b1 = 0.85;
        double cmax = b1 * c1;
        // A block shallower than cmax needs tension steel only. In the example a ≈ 40.6 < 143.4,
        // so A_1 = 1e8/(0.9·400·429.7) ≈ 646 mm², and A_2 = 0 before the minimum is applied.
        if (ReqQai < cmax)
        {
            A_1 = Mu / (phi * fy * (d - ReqQai / 2.0));
            A_2 = 0.0;
        }
        else
        {
            // Otherwise the concrete is capped at a cmax-deep block carrying Mu1, and the
            // remainder Mu2 goes to compression bars. Their stress ES is 0.003 strain scaled to
            // the bar depth below c1, capped at fy, less 0.85·fc for the concrete the bars
            // displace. A non-positive result yields -1.
            double Cc1 = 0.85 * fc * b * cmax;
            double Mu1 = Cc1 * (d - cmax / 2.0) * phi;
            double Mu2 = Mu - Mu1;
            double ES = es * 0.003 * ((c1 - clBottom) / c1);
            if (ES > fy) ES = fy;
            temp = (ES - 0.85 * fc) * (d - clBottom) * phi;
            if (temp <= 0)
            {
                A_1 = -1;
                A_2 = -1;
                failed = true;
            }
            else
            {
                A_2 = Mu2 / temp;
                
                // A_1 sums the tension for the capped concrete couple (lever arm d − cmax/2) and
                // for the steel couple (lever arm d − clBottom).
                double Temp1 = Mu1 / (fy * (d - cmax / 2.0) * phi);
                double Temp2 = Mu2 / (fy * (d - clBottom) * phi);
                A_1 = Temp1 + Temp2;
            }
        }
        
        if (!failed)
        {
            // Both faces get at least As_min, so a singly reinforced result still reports As_min
            // as compression steel.
            if (A_1 < As_min) A_1 = As_min;
            if (A_2 < As_min) A_2 = As_min;
            if (A_2 > As_max || A_1 > As_max)
            {
                A_1 = -1;
                A_2 = -1;
            }
        }
    }
    
    if (M30 <= 0)
    {
        ReinforcementAmount1 = A_1;
        ReinforcementAmount2 = A_2;
    }
    else
    {
        ReinforcementAmount1 = A_2;
        ReinforcementAmount2 = A_1;
    }
}


// ===== T =====
if (sec == "T")
{
	// System moment uses kN·m; ACI beam flexure uses N·mm.
	double Mu = System.Math.Abs(M30) * 1000000.0;

	double fy = 0.0;
	Classes.StructuralMaterial S;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		fy = S.MinYeildFy;
	double es = 0.0;
	if (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out S) && S != null)
		es = S.Elastisity;
	double fc = 0.0;
	Classes.StructuralMaterial concrete;
	if (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out concrete) && concrete != null)
		fc = concrete.fc;
	double h = HeightRec;
	double bf = BF;
	double tf = TF;
	// The web width is averaged exactly as in the default T design.
	double bw = (TW + TWB) / 2.0;
	int isnegative = 0;
	double clTop = 0.0;
	double clBottom = 0.0;

	if (M30 > 0) {
		clTop = CoverBottom;
		clBottom = CoverTop;
	}
	else {
		clTop = CoverTop;
		clBottom = CoverBottom;
        isnegative = 1;
	}

if (isnegative == 0) // Positive
{
	double d = h - clTop;

    double As_min = BeamAsMin(isbeam, fy, fc, bw, d, h, true);
    double As_max = 0.04 * bw * d;

    double A_1 = 0.0;
    double A_2 = 0.0;
    double phi = 0.9;
    // Positive moment first assumes a rectangle of the full flange width bf. The flange-depth
    // check below then decides whether that assumption holds.
    double temp = d * d - 2.0 * Mu / (0.85 * fc * phi * bf);
    
    if (temp <= 0)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        bool failed = false;
        double ReqQai = d - System.Math.Sqrt(temp);
        double c1 = 0.375 * d;
        double b1 = 0.85 - 0.00727 * (fc - 27.58);
        if (b1 < 0.65) b1 = 0.65;
        if (b1 > 0.85) b1 = 0.85;
        double cmax = b1 * c1;
        
        // The overhang (bf − bw) over depth hf = min(cmax, tf) becomes a fixed compression force
        // Cc1 balanced by Asf. The leftover Mu2 is then designed on the web as a rectangle of
        // width bw, with the same cmax limit and compression-steel step as the rectangular branch.
        if (ReqQai > tf) // Compression block reaches the web
        {
            double hf = cmax;
            if (tf < hf) hf = tf;
            double Cc1 = 0.85 * fc * (bf - bw) * hf;
            double Asf = Cc1 / fy;
            double Mu1 = Cc1 * (d - hf / 2.0) * phi;
            double Mu2 = Mu - Mu1;
            double webTemp = d * d - 2.0 * Mu2 / (0.85 * fc * phi * bw);
            
            if (webTemp <= 0)
            {
                A_1 = -1;
                A_2 = -1;
                failed = true;
            }
            else
            {
                double ReqQaw = d - System.Math.Sqrt(webTemp);
                if (ReqQaw <= cmax)
                {
                    A_1 = Asf + Mu2 / (fy * phi * (d - ReqQaw / 2.0));
                }
                else
                {
                    double Cc2 = 0.85 * fc * bw * cmax;
                    double Mu3 = Cc2 * (d - cmax / 2.0) * phi;
                    double Mu4 = Mu2 - Mu3;
                    double ESval = es * 0.003 * ((c1 - clBottom) / c1);
                    if (ESval > fy) ESval = fy;
                    double Cval = (ESval - 0.85 * fc) * (d - clBottom) * phi;
                    if (Cval <= 0)
                    {
                        A_1 = -1;
                        A_2 = -1;
                        failed = true;
                    }
                    else
                    {
                        A_2 = Mu4 / Cval;
                        double Temp1 = Mu3 / (fy * phi * (d - cmax / 2.0));
                        double Temp2 = Mu4 / (fy * (d - clBottom) * phi);
                        // A_1 adds the overhang's Asf to the two web parts.
                        A_1 = Asf + Temp1 + Temp2;
                    }
                }
            }
        }
        else // Compression block within the flange, standard rect formula
        {
            // The block stays within the flange, so bf is used throughout, exactly as b is in the
            // rectangular section.
            if (ReqQai < cmax)
            {
                A_1 = Mu / (phi * fy * (d - ReqQai / 2.0));
                A_2 = 0.0;
            }
            else
            {
                double Cc1 = 0.85 * fc * bf * cmax;
                double Mu1 = Cc1 * (d - cmax / 2.0) * phi;
                double Mu2 = Mu - Mu1;
                double ES = es * 0.003 * ((c1 - clBottom) / c1);
                if (ES > fy) ES = fy;
                double Cval = (ES - 0.85 * fc) * (d - clBottom) * phi;
                if (Cval <= 0)
                {
                    A_1 = -1;
                    A_2 = -1;
                    failed = true;
                }
                else
                {
                    A_2 = Mu2 / Cval;
                    double Temp1 = Mu1 / (fy * (d - cmax / 2.0) * phi);
                    double Temp2 = Mu2 / (fy * (d - clBottom) * phi);
                    A_1 = Temp1 + Temp2;
                }
            }
        }
        
        // As_min and As_max both use the web width bw, even where the block was computed on bf.
        if (!failed)
        {
            if (A_1 < As_min) A_1 = As_min;
            if (A_2 < As_min) A_2 = As_min;
            if (A_2 > As_max || A_1 > As_max)
            {
                A_1 = -1;
                A_2 = -1;
            }
        }
    }
    
    if (M30 <= 0)
    {
        ReinforcementAmount1 = A_1;
        ReinforcementAmount2 = A_2;
    }
    else
    {
        ReinforcementAmount1 = A_2;
        ReinforcementAmount2 = A_1;
    }
}

if (isnegative == 1) // Negative
{
	// The negative-moment T is designed as a rectangle of width bw; akkv only carries that width
	// into BeamAsMin.
	double akkv = bw;

	double d = h - clTop;
    double As_min = BeamAsMin(isbeam, fy, fc, akkv, d, h, true);
    double As_max = 0.04 * bw * d;

    double A_1 = 0.0;
    double A_2 = 0.0;
    double phi = 0.9;
    double temp = d * d - 2.0 * Mu / (0.85 * fc * phi * bw);
    
    if (temp <= 0)
    {
        A_1 = -1;
        A_2 = -1;
    }
    else
    {
        bool failed = false;
        double ReqQai = d - System.Math.Sqrt(temp);
        double c1 = 0.375 * d;
        double b1 = 0.85 - 0.00727 * (fc - 27.58);
        if (b1 < 0.65) b1 = 0.65;
        if (b1 > 0.85) b1 = 0.85;
        double cmax = b1 * c1;
        
        if (ReqQai < cmax)
        {
            A_1 = Mu / (phi * fy * (d - ReqQai / 2.0));
            A_2 = 0.0;
        }
        else
        {
            double Cc1 = 0.85 * fc * bw * cmax;
            double Mu1 = Cc1 * (d - cmax / 2.0) * phi;
            double Mu2 = Mu - Mu1;
            double ES = es * 0.003 * ((c1 - clBottom) / c1);
            if (ES > fy) ES = fy;
            double Cval = (ES - 0.85 * fc) * (d - clBottom) * phi;
            if (Cval <= 0)
            {
                A_1 = -1;
                A_2 = -1;
                failed = true;
            }
            else
            {
                A_2 = Mu2 / Cval;
                double Temp1 = Mu1 / (fy * (d - cmax / 2.0) * phi);
                double Temp2 = Mu2 / (fy * (d - clBottom) * phi);
                A_1 = Temp1 + Temp2;
            }
        }
        
        if (!failed)
        {
            if (A_1 < As_min) A_1 = As_min;
            if (A_2 < As_min) A_2 = As_min;
            if (A_2 > As_max || A_1 > As_max)
            {
                A_1 = -1;
                A_2 = -1;
            }
        }
    }
    
    // In this block M30 ≤ 0, so tension A_1 goes to the top face.
    if (M30 <= 0)
    {
        ReinforcementAmount1 = A_1;
        ReinforcementAmount2 = A_2;
    }
    else
    {
        ReinforcementAmount1 = A_2;
        ReinforcementAmount2 = A_1;
    }
}
}

}
		
		/// <summary>Minimum tension reinforcement: 0.0018·b·h for joists/slabs
		/// (<paramref name="isbeam"/> == 2), the ACI limit max(3·sqrt(fc)/fy, 200/fy)·b·d
		/// when <paramref name="aci"/> is set and fy, fc and d are available, otherwise
		/// 0.9/fy·b·d.</summary>
		private static double BeamAsMin(int isbeam, double fy, double fc, double b, double d, double h, bool aci)
		{
			// A width under 1 returns 0, so callers see no minimum at all. With fy = 400, b = 300,
			// d = 450 and h = 500, isbeam 2 gives 0.0018·300·500 = 270 mm².
			if (b < 1)
				return 0.0;
			if (isbeam == 2)
				return 0.0018 * b * (h > 1.0 ? h : d);
			if (aci && fy > 1 && fc > 1 && d > 1)
			{
				// Both ratios are divided by fy, and the fc-based one exceeds the fixed one only
				// above roughly fc = 30.6.
				double aci1 = 3.0 * System.Math.Sqrt(fc * 145.4) / (fy * 145.4);
				double aci2 = 1.3755 / fy;
				return System.Math.Max(aci1, aci2) * b * d;
			}
			if (fy < 1 || d < 1)
				return 0.0;
			return 0.9 / fy * b * d;
		}

		/// <summary>Design the beam flexure on the ACI path. R and T sections use the ACI
		/// rectangular/T flexure directly, L sections use T or R depending on the flange data,
		/// CR/P sections use the circular design, and the remaining supported sections are
		/// mapped to an equivalent T or R section with the ACI minimum reinforcement.</summary>
		private static void ApplyAciSupportedFlexure(int isbeam, String sec)
		{
				if (sec == "R")
				{
					FindReinforcementBeams00(isbeam, "R");
					return;
				}
				if (sec == "T")
				{
					FindReinforcementBeams00(isbeam, "T");
					return;
				}
				// L beams use the T path when flange data is present, otherwise the rectangle.
				if (sec == "L")
				{
					FindReinforcementBeams00(isbeam, (BF >= 1.0 && TF >= 1.0) ? "T" : "R");
					return;
				}
				// CR/P circular beams use the ACI circle flexure.
				if (sec == "CR" || sec == "P")
				{
					ApplyAciCircleFlexure(sec);
					return;
				}
				// I, W, C, 2C, 2L, B: a negative moment swaps the compression face and
				// mirrors which reinforcement area is "top" vs "bottom".
				double savedM30 = M30;
				double savedBF = BF;
				double savedTF = TF;
				double savedTW = TW;
				double savedTWB = TWB;
				double savedCoverTop = CoverTop;
				double savedCoverBottom = CoverBottom;
				try
				{
					// The web width falls back to WidthRec when the average of TW and TWB is under
					// 1. Example for B: TW = TWB = 150 with WidthRec = 250 doubles to 300, which
					// exceeds 250, so 250 is used; 2L and 2C keep the doubled value.
					double webWidth = (TW + TWB) / 2.0;
					if (webWidth < 1)
						webWidth = WidthRec;
					// B, 2L and 2C sections use a doubled web, limited to WidthRec for B.
					if (sec == "B" || sec == "2L" || sec == "2C")
					{
						double rectWidth = 2.0 * webWidth;
						if (sec == "B" && WidthRec > 1 && rectWidth > WidthRec)
							webWidth = WidthRec;
						else
							webWidth = rectWidth;
					}
					// Setting TW and TWB both to the chosen width makes the averaging in
					// FindReinforcementBeams00 return it unchanged.
					TW = webWidth;
					TWB = webWidth;
					// 2L is not flipped, so a negative moment reaches FindReinforcementBeams00
					// unchanged and takes its negative-moment branch.
					bool isITee = sec == "I" || sec == "W" || sec == "C" || sec == "2C" || sec == "B";
					if (sec == "B")
						BF = WidthRec;
					// For the flipped sections a negative moment is designed as a positive one on
					// an upside-down section. The bottom flange becomes the flange, the covers
					// swap, and M30 becomes its absolute value.
					bool isNegative = isITee && M30 < 0;
					if (isNegative)
					{
						if (sec == "B")
							TF = TFB > 1 ? TFB : TF;
						else
						{
							// The flange width falls back in the order BFB, BF, WidthRec, taking
							// the first one over 1; B keeps BF = WidthRec and takes only TFB.
							BF = BFB > 1 ? BFB : (BF > 1 ? BF : WidthRec);
							TF = TFB > 1 ? TFB : TF;
						}
						double swap = CoverTop;
						CoverTop = CoverBottom;
						CoverBottom = swap;
						M30 = System.Math.Abs(M30);
					}
					FindReinforcementBeams00(isbeam, (BF > 1 && TF > 1) ? "T" : "R");
					// On the flipped section the positive-moment design puts the tension area in
					// ReinforcementAmount2. Swapping moves it to ReinforcementAmount1, the real
					// top face, which is in tension under the original negative moment.
					if (isNegative)
					{
						double swapped = ReinforcementAmount1;
						ReinforcementAmount1 = ReinforcementAmount2;
						ReinforcementAmount2 = swapped;
					}
				}
				finally
				{
					M30 = savedM30;
					BF = savedBF;
					TF = savedTF;
					TW = savedTW;
					TWB = savedTWB;
					CoverTop = savedCoverTop;
					CoverBottom = savedCoverBottom;
				}
		}

		/// <summary>ACI flexure for a CR/P circular cross-section. Results are stored into
		/// ReinforcementAmount1/2; when the circle design is not available the extended
		/// beam flexure is used instead.</summary>
		private static void ApplyAciCircleFlexure(String sec)
		{
			AmsLiveBeamFlexureInput input = new AmsLiveBeamFlexureInput
			{
				SectionType = sec,
				MomentKNm = M30,
				Fy = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var fySteel) && fySteel != null) ? fySteel.MinYeildFy : 0.0,
				Es = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var esSteel) && esSteel != null) ? esSteel.Elastisity : 0.0,
				Fc = (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var concMat) && concMat != null) ? concMat.fc : 0.0,
				HeightMm = HeightRec, WidthMm = WidthRec,
				CoverTopMm = CoverTop, CoverBottomMm = CoverBottom,
				TfMm = TF, TwMm = TW
			};
			AmsLiveBeamFlexureResult r;
			// When TryCircleFlexure fails, the section is redesigned through
			// ApplyExtendedBeamFlexure with member kind 1. If that also fails, the amounts keep
			// their previous values.
			if (!Aci318BeamStrength.TryCircleFlexure(input, out r))
			{
				ApplyExtendedBeamFlexure(sec, 1);
				return;
			}
			ReinforcementAmount1 = r.AsTop;
			ReinforcementAmount2 = r.AsBot;
		}

		/// <summary>SP 63 beam flexure. Sets both reinforcement amounts to -1 when the
		/// design is not possible for the section or material data.</summary>
		private static void ApplySp63UsualFlexure(String sec)
		{
			// A null or empty section code is designed as R.
			AmsLiveBeamFlexureInput input = new AmsLiveBeamFlexureInput
			{
				SectionType = String.IsNullOrEmpty(sec) ? "R" : sec,
				MomentKNm = M30,
				Fy = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var fySteel) && fySteel != null) ? fySteel.MinYeildFy : 0.0,
				Es = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var esSteel) && esSteel != null) ? esSteel.Elastisity : 0.0,
				Fc = (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var concMat) && concMat != null) ? concMat.fc : 0.0,
				HeightMm = HeightRec, WidthMm = WidthRec,
				CoverTopMm = CoverTop, CoverBottomMm = CoverBottom,
				BfMm = BF, TfMm = TF, TwMm = TW, TwbMm = TWB, BfbMm = BFB, TfbMm = TFB
			};
			AmsLiveBeamFlexureResult r;
			// Failure writes -1 to both amounts, whereas ApplyExtendedBeamFlexure leaves them
			// untouched.
			if (!BeamRcCodeBridge.TryFlexure(input, out r))
			{
				ReinforcementAmount1 = -1;
				ReinforcementAmount2 = -1;
				return;
			}
			ReinforcementAmount1 = r.AsTop;
			ReinforcementAmount2 = r.AsBot;
		}

		/// <summary>Direct beam flexure for the supported sections other than R and T.</summary>
		private static void ApplyExtendedBeamFlexure(String sec, int isbeam)
		{
			// MemberKind passes isbeam to the helper; the SP 63 and circle inputs do not carry it.
			AmsLiveBeamFlexureInput input = new AmsLiveBeamFlexureInput
			{
				SectionType = sec,
				MemberKind = isbeam,
				MomentKNm = M30,
				Fy = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var fySteel) && fySteel != null) ? fySteel.MinYeildFy : 0.0,
				Es = (MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var esSteel) && esSteel != null) ? esSteel.Elastisity : 0.0,
				Fc = (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var concMat) && concMat != null) ? concMat.fc : 0.0,
				HeightMm = HeightRec, WidthMm = WidthRec,
				CoverTopMm = CoverTop, CoverBottomMm = CoverBottom,
				BfMm = BF, TfMm = TF, TwMm = TW, TwbMm = TWB, BfbMm = BFB, TfbMm = TFB
			};
			AmsLiveBeamFlexureResult r;
			// On failure the method returns before writing, so ReinforcementAmount1 and
			// ReinforcementAmount2 keep whatever the previous design left there.
			if (!AmsLiveBeamRc.TryFlexure(input, out r))
				return;
			ReinforcementAmount1 = r.AsTop;
			ReinforcementAmount2 = r.AsBot;
		}

/// <summary>
/// Builds a shear and torsion input from the shared section fields, with shear from P, torsion from
/// T30 and spacing s in millimetres. It writes the result's AstTotal to ReinforcementAmount and its
/// Al to ReinforcementAmountAl.
/// </summary>
public static void FindReinforcementBeamsShear(double s)
{
    AmsLiveBeamShearInput input = new AmsLiveBeamShearInput();
    input.SectionType = SEC;
    input.ShearKN = P;
    input.SpacingMm = s;
    Classes.StructuralMaterial mat2;
    // The steel strength comes from SteelMaterial2ID, a different material from the flexure's
    // SteelMaterialID; a missing material gives 0.
    input.Fy = (MaterialStoreAccess.TryGetMaterial(SteelMaterial2ID, out mat2) && mat2 != null) ? mat2.MinYeildFy : 0.0;
    Classes.StructuralMaterial mat;
    input.Fc = (MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out mat) && mat != null) ? mat.fc : 0.0;
    input.HeightMm = HeightRec;
    input.WidthMm = WidthRec;
    input.CoverTopMm = CoverTop;
    input.CoverBottomMm = CoverBottom;
    // A zero or negative side cover falls back to CoverBottom, and a zero or negative
    // cover-to-tension falls back to CoverTop.
    input.CoverSideMm = CoverSide > 0 ? CoverSide : CoverBottom;
    input.TwMm = TW;
    input.TwbMm = TWB;
    input.BfMm = BF;
    input.TfMm = TF;
    input.BfbMm = BFB;
    input.TfbMm = TFB;
    input.TorsionKNm = T30;
    input.CoverToTensionMm = ShearCoverToTension > 0 ? ShearCoverToTension : CoverTop;
    // BentUpShearKN is consumed once. A negative value counts as 0, the value used is kept in
    // LastBentUpShearKN, and the field is reset to 0 so a later call without a fresh value designs
    // with no bent-up share.
    double bentUpShear = BentUpShearKN;
    if (bentUpShear < 0.0)
        bentUpShear = 0.0;
    LastBentUpShearKN = bentUpShear;
    BentUpShearKN = 0.0;
    AmsLiveBeamVTResult vt = BeamRcCodeBridge.ShearAndTorsion(input, bentUpShear);
    ReinforcementAmount = vt.AstTotal;
    ReinforcementAmountAl = vt.Al;
}
        /// <summary>
        /// Instance method that hands the section outline, bar and fiber arrays and axial load to
        /// MomentCurvatureEngine.Run; it keeps no state of its own.
        /// </summary>
        public void CalculateMomentCurvature(
            int pointNO1,
            double angle1,
            double Paxial,
            int confined,
            int BarsNumber,
            double[,] Coor1,
            int[] MaterialBar,
            double[] AreaBar,
            int FibersNumber,
            double[,] FIBERL,
            int secPointNo,
            double[,] secCoor0,
            int conc,
            int idialyzed)
        {
            MomentCurvatureEngine.Run(pointNO1, angle1, Paxial, confined, BarsNumber, Coor1, MaterialBar, AreaBar,
                FibersNumber, FIBERL, secPointNo, secCoor0, conc);
        }
    }
}
