using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Frame hinge behaviors, stored as int in StructuralFrameHingeProperty.Behavior. The order is
    /// fixed: single DOF 0-5, interacting 6-9, parametric P-M2-M3 10/11, fiber 12/13.
    /// </summary>
    public enum HingeBehavior
    {
        P,
        V2,
        V3,
        T,
        M2,
        M3,
        InteractingM2M3,
        InteractingPM2,
        InteractingPM3,
        InteractingPM2M3,
        PmmConcrete,
        PmmSteel,
        FiberPM3,
        FiberPM2M3
    }

    /// <summary>
    /// Interacting hinge data (behaviors 6-9): the axial force levels and curve angles of the
    /// moment-rotation surface, the rotation scale factor (RotationSfMode 0 = user value
    /// UserRotationSf, otherwise from the code tables), extra B-C / C-D points and the symmetry.
    /// </summary>
    public class HingeInteractingData
    {
        public int RotationSfMode { get; set; }
        public double UserRotationSf { get; set; } = 1.0;
        public bool ExtraPointsBC { get; set; }
        public bool ExtraPointsCD { get; set; }
        public HingeInteractionSymmetry Symmetry { get; set; } = HingeInteractionSymmetry.None;
        public List<HingeAxialForceLevel> AxialForces { get; set; } = new List<HingeAxialForceLevel>();
        public List<HingeCurveAngle> Angles { get; set; } = new List<HingeCurveAngle>();

        /// <summary>
        /// Defaults for a behavior: M2-M3 (6) has no axial levels and circular dependence, P-M2 and
        /// P-M3 (7, 8) are symmetric, P-M2-M3 (9) is circular; every type with axial force starts
        /// with the single level P = 0, and every type with one curve at angle 0.
        /// </summary>
        public static HingeInteractingData CreateDefaultForBehavior(int behavior)
        {
            var d = new HingeInteractingData();
            d.Symmetry = behavior == (int)HingeBehavior.InteractingPM2 || behavior == (int)HingeBehavior.InteractingPM3
                ? HingeInteractionSymmetry.Symmetric
                : HingeInteractionSymmetry.Circular;
            if (behavior != (int)HingeBehavior.InteractingM2M3)
                d.AxialForces.Add(new HingeAxialForceLevel { P = 0.0 });
            d.Angles.Add(new HingeCurveAngle { AngleDeg = 0.0 });
            return d;
        }

        public HingeInteractingData Clone()
        {
            var c = (HingeInteractingData)MemberwiseClone();
            c.AxialForces = new List<HingeAxialForceLevel>();
            if (AxialForces != null) foreach (var a in AxialForces) c.AxialForces.Add(a != null ? a.Clone() : null);
            c.Angles = new List<HingeCurveAngle>();
            if (Angles != null) foreach (var a in Angles) c.Angles.Add(a != null ? a.Clone() : null);
            return c;
        }
    }

    /// <summary>
    /// Parametric concrete / steel P-M2-M3 hinge data (behaviors 10/11): whether the yield forces
    /// and deformations are used, and the force (Sf*) and deformation (DefSf*) scale factors for
    /// tension, compression and bending about 2 and 3.
    /// </summary>
    public class HingeParametricData
    {
        public bool UseYieldForces { get; set; } = true;
        public bool UseYieldDeformations { get; set; } = true;
        public double SfTension { get; set; } = 1.0;
        public double SfCompression { get; set; } = 1.0;
        public double SfBend2 { get; set; } = 1.0;
        public double SfBend3 { get; set; } = 1.0;
        public double DefSfTension { get; set; } = 1.0;
        public double DefSfCompression { get; set; } = 1.0;
        public double DefSfBend2 { get; set; } = 1.0;
        public double DefSfBend3 { get; set; } = 1.0;

        public static HingeParametricData CreateDefaultConcrete()
        {
            return new HingeParametricData();
        }

        public static HingeParametricData CreateDefaultSteel()
        {
            return new HingeParametricData();
        }

        public HingeParametricData Clone()
        {
            return (HingeParametricData)MemberwiseClone();
        }
    }

    /// <summary>One fiber of a fiber hinge: area (cm²), position (mm) and material / stress-strain curve.</summary>
    public class HingeFiberRow
    {
        public double AreaCm2 { get; set; }
        public double Coord2Mm { get; set; }
        public double Coord3Mm { get; set; }
        public string MaterialName { get; set; } = "";
        public string StressStrainCurve { get; set; } = "";

        public HingeFiberRow Clone()
        {
            return (HingeFiberRow)MemberwiseClone();
        }
    }

    /// <summary>
    /// Fiber hinge data (behaviors 12/13): FiberSource 0 takes the fibers from the section, 1 uses
    /// the user rows in Fibers; the hinge length (relative to the frame length when
    /// RelativeLength); and the plot overlay options of the fiber dialog.
    /// </summary>
    public class HingeFiberData
    {
        public int FiberSource { get; set; }
        public bool RelativeLength { get; set; } = true;
        public double HingeLength { get; set; } = 0.1;
        public bool OverlayUserWall { get; set; }
        public double OverlayLengthMm { get; set; }
        public double OverlayThicknessMm { get; set; }
        public bool MakeAllFibersGray { get; set; }
        public List<HingeFiberRow> Fibers { get; set; } = new List<HingeFiberRow>();

        public static HingeFiberData CreateDefaultPm3()
        {
            var d = new HingeFiberData();
            d.Fibers.Add(new HingeFiberRow());
            return d;
        }

        public static HingeFiberData CreateDefaultPm23()
        {
            var d = new HingeFiberData();
            d.Fibers.Add(new HingeFiberRow());
            return d;
        }

        public HingeFiberData Clone()
        {
            var c = (HingeFiberData)MemberwiseClone();
            c.Fibers = new List<HingeFiberRow>();
            if (Fibers != null) foreach (var r in Fibers) c.Fibers.Add(r != null ? r.Clone() : null);
            return c;
        }
    }
}
