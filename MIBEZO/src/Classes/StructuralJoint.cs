/*
 * Models one joint of the structure: its position, restraints, mass, display data, local axes, the
 * frames and shells connected to it, and per-pattern loads, displacements and temperatures. The
 * six Fix properties read and write through the Restraints object, so both views always hold the
 * same values. Mass and Display are separate objects created with the joint. Per-pattern data
 * lives in dictionaries keyed by an integer.
 */
using MIBEZO.Core.Model;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public class StructuralJoint : IStructuralEntity
    {
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public int SpringIndex { get; set; }
        public int DiaphragmIndex { get; set; }
        public int MassSourceIndex { get; set; }
        public int Visible { get; set; }
        public int Order { get; set; }
        public int Selected { get; set; }
        public int SelectedPrevious { get; set; }
        /// <summary>
        /// These delegate to Restraints. Assigning a new StructuralRestraints object changes what
        /// all six Fix properties return, and setting Restraints to null makes them throw
        /// NullReferenceException.
        /// </summary>
        public int FixX { get => Restraints.FixX; set => Restraints.FixX = value; }
        public int FixY { get => Restraints.FixY; set => Restraints.FixY = value; }
        public int FixZ { get => Restraints.FixZ; set => Restraints.FixZ = value; }
        public int FixRX { get => Restraints.FixRX; set => Restraints.FixRX = value; }
        public int FixRY { get => Restraints.FixRY; set => Restraints.FixRY = value; }
        public int FixRZ { get => Restraints.FixRZ; set => Restraints.FixRZ = value; }
        public StructuralRestraints Restraints { get; set; } = new StructuralRestraints();
        public StructuralJointMass Mass { get; set; } = new StructuralJointMass();
        public StructuralJointDisplay Display { get; set; } = new StructuralJointDisplay();
        public int LocalAxesMode { get; set; } = 0;
        public double LocalAngleX { get; set; } = 0;
        public double LocalAngleY { get; set; } = 0;
        public double LocalAngleZ { get; set; } = 0;
        /// <summary>
        /// These are plain integer lists. Nothing here prevents duplicates or checks that an index
        /// refers to an existing frame or shell.
        /// </summary>
        public List<int> ConnectedFrameIndices { get; set; } = new List<int>();
        public List<int> ConnectedShellIndices { get; set; } = new List<int>();
        /// <summary>
        /// Each integer key holds one entry. Assigning through the indexer replaces an existing
        /// entry, but reading a key that was never added throws KeyNotFoundException, so use
        /// TryGetValue or ContainsKey when a pattern may be absent.
        /// </summary>
        public Dictionary<int, StructuralJointLoadValues> LoadsByPattern { get; set; } = new Dictionary<int, StructuralJointLoadValues>();
        public Dictionary<int, StructuralJointDisplacement> DisplacementsByPattern { get; set; } = new Dictionary<int, StructuralJointDisplacement>();
        public Dictionary<int, double> TemperatureByPattern { get; set; } = new Dictionary<int, double>();
    }

    public class StructuralRestraints
    {
        public int FixX { get; set; } 
        public int FixY { get; set; }

        public int FixZ { get; set; } 

        public int FixRX { get; set; } 

        public int FixRY { get; set; } 

        public int FixRZ { get; set; } 
    }
    public class StructuralJointMass
    {
        /// <summary>
        /// Translational mass is split into one combined XY value and a separate Z value, beside
        /// three rotational values.
        /// </summary>
        public double MassXY { get; set; }
        public double MassZ { get; set; }
        public double MassRX { get; set; }
        public double MassRY { get; set; }
        public double MassRZ { get; set; }

        /// <summary>
        /// Each list is handed to its own facade with the same second argument, 6, and is reachable
        /// only through that facade.
        /// </summary>
        private readonly List<double> _dofValues = new List<double>();
        private readonly List<double> _dofValuesReduced = new List<double>();

        public StructuralLegacyDouble0DFacade DofValues { get; }
        public StructuralLegacyDouble0DFacade DofValuesReduced { get; }

        public StructuralJointMass()
        {
            DofValues = new StructuralLegacyDouble0DFacade(_dofValues, 6);
            DofValuesReduced = new StructuralLegacyDouble0DFacade(_dofValuesReduced, 6);
        }
    }
    public class StructuralJointDisplay
    {
        public int X2d { get; set; }
        public int Y2d { get; set; }
        public int X3d { get; set; }
        public int Y3d { get; set; }
        public float Xelev { get; set; }
        public float Yelev { get; set; }
        /// <summary>
        /// The three names start as empty strings, not null.
        /// </summary>
        public string Name2d { get; set; } = string.Empty;
        public string Name3d { get; set; } = string.Empty;
        public string NameElev { get; set; } = string.Empty;
}

    public class StructuralJointLoadValues
    {
        public int CoordinateSystem { get; set; } = 0;
        public double ForceX { get; set; }
        public double ForceY { get; set; }
        public double ForceZ { get; set; }
        public double MomentXX { get; set; }
        public double MomentYY { get; set; }
        public double MomentZZ { get; set; }
        public double ForceZs { get; set; }
    }

    public class StructuralJointDisplacement
    {
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double TranslationZ { get; set; }
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
    }
}
