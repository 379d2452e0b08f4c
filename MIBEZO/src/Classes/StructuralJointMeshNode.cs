/*
 * Plain mesh-node record with no behavior: real-world positions are stored as doubles, the paired
 * positions for the 2d, 3d and elev views as integers, and InShell, InGlobal and ID are integer
 * fields.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralJointMeshNode : IStructuralEntity
    {
        public int Index { get; set; }
        public int ID { get; set; }
        public double XReal { get; set; }
        public double YReal { get; set; }
        public double ZReal { get; set; }
        public int InShell { get; set; }
        public int InGlobal { get; set; }    /// Reference to the model node joint
        public int X3d { get; set; }
        public int Y3d { get; set; }
        public int X2d { get; set; }
        public int Y2d { get; set; }
        public int Xelev { get; set; }
        public int Yelev { get; set; }
    }
}
