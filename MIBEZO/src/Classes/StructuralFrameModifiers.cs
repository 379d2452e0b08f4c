namespace MIBEZO.Classes
{
    public class StructuralFrameModifiers
    {
        /// <summary>
        /// All eight start at 1.0 rather than zero, so a new instance holds one for every factor.
        /// </summary>
        public double Area { get; set; } = 1.0;
        public double Shear2 { get; set; } = 1.0;
        public double Shear3 { get; set; } = 1.0;
        public double Torsional { get; set; } = 1.0;
        public double I2 { get; set; } = 1.0;
        public double I3 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }

    public class StructuralFrameEndReleases
    {
        public double AxialI { get; set; }
        public double Shear2I { get; set; }
        public double Shear3I { get; set; }
        public double TorsionI { get; set; }
        public double Moment22I { get; set; }
        public double Moment33I { get; set; }
        public double AxialJ { get; set; }
        public double Shear2J { get; set; }
        public double Shear3J { get; set; }
        public double TorsionJ { get; set; }
        public double Moment22J { get; set; }
        public double Moment33J { get; set; }
    }

    public class StructuralFrameHingeAssignment
    {
        public double RelativeDistance { get; set; }
        public int Dof { get; set; } = 1;
        public int AutoTable { get; set; } = 1;
        public int DropAfterE { get; set; } = 1;
        public string PropertyName { get; set; } = "Auto M3";

        /// <summary>
        /// A RelativeDistance of 0.03 makes IsEndI true and IsEndJ false. A value of 0.5 makes both
        /// false, so a mid-span hinge counts as neither end.
        /// </summary>
        public bool IsEndI => RelativeDistance <= 0.05;
        public bool IsEndJ => RelativeDistance >= 0.95;
        /// <summary>
        /// Dof 1 means M3, 0 means M2, and any other value is neither. The default Dof of 1 makes a
        /// new assignment M3, matching the default PropertyName "Auto M3".
        /// </summary>
        public bool IsM3 => Dof == 1;
        public bool IsM2 => Dof == 0;
    }

    public class StructuralFrameEndOffsets
    {
        public int Mode { get; set; }
        public double OffsetI { get; set; }
        public double OffsetJ { get; set; }
        public double DeltaX1 { get; set; }
        public double DeltaY1 { get; set; }
        public double DeltaZ1 { get; set; }
        public double DeltaX2 { get; set; }
        public double DeltaY2 { get; set; }
        public double DeltaZ2 { get; set; }
        /// <summary>
        /// This defaults to 1.0, while every other offset value starts at zero.
        /// </summary>
        public double RigidZoneFactor { get; set; } = 1.0;
    }
}
