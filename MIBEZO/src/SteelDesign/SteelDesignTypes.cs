using System;
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    #region Geometry

    /// <summary>
    /// Section constants in SI units. <see cref="MajorIs33"/> carries the major/minor axis choice
    /// for the flexural checks.
    /// </summary>
    public sealed class SteelSectionProfile
    {
        public SteelShapeKind Kind;
        public string Name = "";
        public string Reason = "";

        public double Ag;
        public double Fy, Fu, E;

        public double I33, I22;
        public double S33, S22;
        public double Z33, Z22;
        public double R33, R22;
        public double J;                    // torsional constant
        public double Cw;                   // warping constant
        public double G;

        public double Depth;      // W/channel depth d
        public double FlangeWidth;
        public double Tf, Tw;
        public double Ho;
        public double Hc;
        public double BoxBreadth, BoxDepth, BoxTf, BoxTw;
        public bool BoxUniform;
        public double PipeDiameter, PipeThickness;
        public double LegDepth, LegWidth;
        public double Gap;         // double angle/channel pair
        /// <summary>
        /// True when the symmetry axis is 3-3.
        /// </summary>
        public bool SymmetryIs33 = true;
        public bool MajorIs33 = true;
        public double CentroidX;
        public double CentroidY;
        /// <summary>
        /// Rz is the minor principal radius of gyration used for angle slenderness.
        /// </summary>
        public double Rz, Rw, Ixy, PrincipalAngle;
        /// <summary>
        /// When true, rz must not be recomputed; the self-checks require library values to survive
        /// Prepare unchanged.
        /// </summary>
        public bool RzFromLibrary;         // rz taken from the section library
        /// <summary>
        /// Radius of one component alone, used as ri in the connector-spacing ratio a/ri.
        /// </summary>
        public double ComponentRi;         // one component of a built-up pair
        public bool EqualLegs;             // equal-leg angle

        public double LoadEccentricity;
        public bool EccentricMomentIs33;
        public bool EstimatedZ, EstimatedCw, EstimatedJ, EstimatedS;
    }

    /// <summary>
    /// Force and moment functions sampled over output stations from End-I to End-J.
    /// </summary>
    public sealed class SteelStationDemand
    {
        public double X;                                    // station position along the member
        /// <summary>
        /// Tension is positive, matching SteelAxialConvention.
        /// </summary>
        public double P;                                    // axial, tension positive
        public double V2, V3;                               // transverse forces
        public double M22, M33;                             // moments
        public double T;                                    // torsion
        public double U2, U3;                               // displacements
    }

    /// <summary>All station results from one load combination.</summary>
    public sealed class SteelComboDemand
    {
        public string Name = "";
        public List<SteelStationDemand> Stations = new List<SteelStationDemand>();
    }

    #endregion

    #region Inputs and results

    /// <summary>
    /// Everything a code engine needs besides section properties and the forces. Engines whose procedure uses
    /// only a subset may ignore the rest.
    /// </summary>
    public sealed class SteelDesignInput
    {
        public SteelSectionProfile Section;
        public double Length;            // span, m

        public double Lb;                // unbraced length, m
        public double K22 = 1.0;         // effective length factor, 2-2 axis
        public double K33 = 1.0;         // effective length factor, 3-3 axis
        public double LcrY;              // 2-2 axis critical length, m
        /// <summary>
        /// When true, the critical length is a K factor applied to the span rather than an absolute
        /// length in metres.
        /// </summary>
        public bool LcrYIsFactor;
        public double LcrZ;              // 3-3 axis critical length, m
        public bool LcrZIsFactor;
        /// <summary>
        /// Source strings such as "tag" or "ui" record where each value came from.
        /// </summary>
        public string LcrYFrom = "";     // provenance for report display
        public string LcrZFrom = "";
        public string LbFrom = "";
        public bool CalculateCb = true;
        public double Cb = 1.0;
        public bool CheckSlenderness;

        public bool CheckDeflection;
        public double DeflectionLimit = 360.0;        // span/limit, i.e. 360 gives L/360

        public bool HasGapOverride;
        public double GapOverride;              // back-to-back gap, m
        /// <summary>
        /// Zero means not given; the engine then assumes a spacing and adds the SPACING_ASSUMED
        /// note.
        /// </summary>
        public double ConnectorSpacing;         // E6 connector spacing, m
        public bool SnugTight;                  // E6 snug versus welded pair
        public AngleConnectionKind Connection = AngleConnectionKind.OneLegPlanar;
        public AngleLegKind ConnectedLeg = AngleLegKind.Longer;

        public bool HasConnection;
        public int ConnHoles;                   // holes along the connection
        public double ConnHoleDia;              // nominal hole diameter, m
        public double ConnLength;               // connection length along member, m
        public double GammaC;
        public string ConnType = "";
        public string ConnLeg = "";
        public string Role = "";
        public string Manufacture = "";

        public List<SteelComboDemand> Combos = new List<SteelComboDemand>();
    }

    /// <summary>One checked limit with its demand, capacity and ratio.</summary>
    public sealed class SteelLimitLine
    {
        public string Clause;
        public double Demand;
        public double Capacity;
        public double Ratio;
        public bool Moment;
    }

    public sealed class SteelDesignResult
    {
        public SteelCheckStatus Status;
        public bool Passed;

        // Governing utilisation and the load at which it occurred.
        public double Ratio;
        public int Station;
        public double StationX;
        /// <summary>
        /// DemandIsMoment tells whether Demand is in N or N·m; Demand and Capacity share units so
        /// Ratio needs no conversion.
        /// </summary>
        public double Demand;               // N or Nm, per DemandIsMoment
        public double Capacity;             // N or Nm
        public bool DemandIsMoment;
        public string Clause = "";          // e.g. E3, F2, H1-1a
        public string Combo = "";

        // Clauses of the component checks.
        public string CompressionClause = "", FlexureMajorClause = "", FlexureMinorClause = "";
        public string ShearMajorClause = "", ShearMinorClause = "";

        public List<SteelLimitLine> Limits = new List<SteelLimitLine>();
        public double PhiCompression;       // N
        public double PhiTension;           // N
        public double PhiMnMajor, PhiMnMinor, PhiVnMajor, PhiVnMinor;

        public double LbUsed, Kl22, Kl33;
        public double K22Used, K33Used;
        public double LcrY;
        public bool LcrYIsFactor;
        public double LcrZ;
        public bool LcrZIsFactor;
        public double RzUsed;
        public bool RzFromLibrary;
        /// <summary>
        /// Zero means no slenderness was checked, and the report then leaves out the KL/r row.
        /// </summary>
        public double GoverningSlenderness; // KL/r, 0 when not checked
        public double GapUsed;
        public double ConnectorSpacingUsed;
        public bool SpacingAssumed;
        public bool BuiltUp;
        public SteelGoverningCheck GoverningCheck;
        public bool GovernedBySpacing;
        public bool RuptureChecked;
        public double PhiRupture;
        public double RuptureAn;
        public double RuptureU;
        public string RuptureBasis = "";
        public double CbUsed = 1.0;
        public string LbFrom = "";
        public string LcrYFrom = "";
        public string LcrZFrom = "";
        public bool CbCalculated;
        public string ConnectionUsed = "";
        public List<string> NoteKeys = new List<string>();

        // Envelope forces at the governing station.
        public double GovP;                 // N, tension positive
        public double GovM22, GovM33;       // Nm
        public double GovV2, GovV3;         // N
        public bool GoverningAxialIsTension;

        public bool DeflectionChecked;
        public bool DeflectionExceeded;
        public double DeflectionUtilization;
        public double DeflectionLoverDelta;
    }

    /// <summary>Design result for one frame.</summary>
    public sealed class SteelFrameResult
    {
        public int FrameIndex;
        public string FrameName = "";
        public int SectionIndex;
        public string SectionName = "";
        public string PreviousSection = "";
        public bool AutoSelected;
        public SteelDesignResult Design;
        public string Role = "";
        public string Group = "";
        public string Source = "";
        public string InputSummary = "";
        public string CodeId = "";
    }

    #endregion

    #region Settings

    /// <summary>A candidate stock section considered during selection.</summary>
    public sealed class SteelCandidate
    {
        public int Index;                   // section index
        public string Name = "";
        public double Area;
        public double Depth, Thickness;
        public string Designation = "";
        public SteelSectionProfile Profile;
    }

    public sealed class SteelDesignSettings
    {
        public double Lb;
        public double K22 = 1.0, K33 = 1.0; // separate major/minor effective length factors
        public bool FullLengthLb = true;
        public bool CalculateCb = true;
        public double Cb = 1.0;
        public int ConnectedLeg;
        public double ConnectorSpacing;
        public bool SnugTight;

        public bool CheckSlenderness;
        public bool CheckDeflection = true;
        public double DeflectionLimit = 360.0;

        /// <summary>Design code id.</summary>
        public string CodeId = "AISC360-16";
        /// <summary>
        /// Holds the angle connection kind as an integer code.
        /// </summary>
        public int AngleConnection = 1;
        public string ConnType = "";
        public string ConnLeg = "";

        public bool HasConnection;
        public int ConnHoles;
        public double ConnHoleDia;
        public double ConnLength;
    }

    /// <summary>Per-frame overrides of the design settings.</summary>
    public sealed class SteelMemberOverride
    {
        public double K22, K33;
        /// <summary>
        /// Each Has flag decides whether its paired value replaces the setting; the value is
        /// ignored when the flag is false.
        /// </summary>
        public bool HasK22, HasK33;
        public bool HasLb;
        public double Lb;
        public string Role = "";
        public string Group = "";
        public bool HasRole, HasGroup;
        public bool HasAngle;
        public int AngleConnection = 1;
        public int ConnectedLeg;
        public bool HasSpacing;
        public double ConnectorSpacing;
        public bool HasSnug;
        public bool SnugTight;
    }

    /// <summary>
    /// Axial sign convention: tension positive. The diagram axial from end displacements
    /// along local 1 is <c>-(E*A/L)*(Ui-Uj)</c>.
    /// </summary>
    public static class SteelAxialConvention
    {
        /// <summary>
        /// The name records the sign convention so stored results can state which one they use.
        /// </summary>
        public const string Name = "TensionPositive";
        /// <summary>
        /// Zero is neither tension nor compression under these two tests.
        /// </summary>
        public static bool IsTension(double diagramAxial) { return diagramAxial > 0; }
        public static bool IsCompression(double diagramAxial) { return diagramAxial < 0; }

        public static double DiagramAxial(double e, double area, double length,
            double uAxialI, double uAxialJ)
        {
            // Zero, NaN or infinite length returns 0 instead of a division result, and the NaN
            // test catches lengths that a plain != 0 check lets through.
            if (!(length != 0 && !double.IsNaN(length)) || double.IsInfinity(length))
                return 0;
            double ef = e * area / length * (uAxialI - uAxialJ);
            // Negated so that stretching is positive; for example Ui = 0, Uj = 0.001, EA/L = 1e8
            // gives +1e5 N of tension.
            return -ef;
        }
    }
    #endregion
}
