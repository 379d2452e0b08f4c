/*
 * Data holders for the shear wall designer: material strengths, wall geometry, design preferences,
 * one load demand, the reinforcement provided, an interaction diagram and per-story results. Only
 * SwMaterial, SwGeometry and SwProvided compute anything, through small derived properties and
 * BarArea; the other types are fields with defaults.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.ShearWallDesigner
{
    public sealed class SwMaterial
    {
        public double Fc = 30.0;
        public double Fy = 420.0;
        public double Fyt = 420.0;
        public double Es = 200000.0;

        /// <summary>
        /// Multiplies the square-root-of-Fc terms in SwCode's shear and development formulas; 1.0
        /// leaves them unchanged.
        /// </summary>
        public double Lambda = 1.0;

        public double Beta1
        {
            get
            {
                // Falls linearly from 0.85 at Fc 28 by 0.05 per 7, bounded at 0.65 from Fc 55; for
                // example, Fc 35 gives 0.80.
                if (Fc <= 28.0) return 0.85;
                if (Fc >= 55.0) return 0.65;
                return 0.85 - 0.05 * (Fc - 28.0) / 7.0;
            }
        }

        /// <summary>
        /// Yield strain; the defaults give 420 / 200000 = 0.0021.
        /// </summary>
        public double EpsYield { get { return Fy / Es; } }
    }

    public sealed class SwGeometry
    {
        public double Lw = 3000.0;
        public double T = 250.0;
        public double Hw = 12000.0;
        public double Hu = 3000.0;
        public double Cover = 40.0;
        /// <summary>
        /// Distance from each wall end to the outermost bar positions placed by SwSteel.
        /// </summary>
        public double Edge = 60.0;

        public double Ag { get { return Lw * T; } }
    }

    public sealed class SwPrefs
    {
        public SwDesignMode Mode = SwDesignMode.OrdinaryCh11;

        /// <summary>
        /// SwCode applies Phi_Shear to both the shear capacity and the required shear steel.
        /// </summary>
        public double Phi_Shear = 0.75;
        public double Phi_Comp = 0.65;
        public double Phi_Tens = 0.90;

        public double DistRhoMax = 0.01;
        public double BeRatioMax = 0.04;
        public double BeLenFactor = 0.15;

        public double DriftRatio = 0.0;
        public double BoundaryStressLimit = 0.20;
        public double BoundaryStressOff = 0.15;
    }

    public sealed class SwDemand
    {
        public double Z;
        public double Pu;
        public double Mu;
        public double Vu;
        public string Combo = "";
    }

    public sealed class SwProvided
    {
        /// <summary>
        /// Multiplies the distributed bar area in SwSteel.Actual, and is clamped to 1 or 2 when
        /// counting boundary columns.
        /// </summary>
        public int Curtains = 2;

        public double DiaV = 12.0;
        public double SpV = 200.0;

        public double DiaH = 10.0;
        public double SpH = 200.0;

        /// <summary>
        /// Boundary bars are placed only when both BeLen and BeBars are positive.
        /// </summary>
        public double BeLen = 0.0;
        public int BeBars = 0;
        public double BeDia = 16.0;

        public double TieDia = 10.0;
        public double TieSp = 100.0;
        public int TieLegsAcross = 2;
        public int TieLegsAlong = 2;

        public double Cover = 40.0;

        public static double BarArea(double d)
        {
            // Area of a round bar of diameter d; for example, d 16 gives about 201.1.
            return Math.PI * d * d / 4.0;
        }
    }

    public sealed class SwInteraction
    {
        public List<double[]> Polygon = new List<double[]>();
        public List<SwPoint> Curve = new List<SwPoint>();
        public double PhiPnMax;
        public double PhiPtMax;
        public double Ast;
        public double P0;
    }

    public sealed class SwStoryResult
    {
        public double RhoVReq;
        public double RhoHReq;
        public double BeAsReq;
        public double BeLenReq;
        public bool BoundaryRequired;
        public double C_NeutralAxis;
        public double StressMax;
        public double DcPm;
        public string GovPm = "";

        public double DcShear;
        public double PhiVn;
        public double Vc;
        public double VnMax;
        public double VuMax;
        public double PuAtVu;
        public double MuAtVu;
        public string GovShear = "";

        public double RhoVMin;
        public double RhoHMin;

        public bool SectionInadequate;

        public List<string> Notes = new List<string>();
    }
}
