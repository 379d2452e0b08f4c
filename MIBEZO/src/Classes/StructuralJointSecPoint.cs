/*
 * Plain point record with no behavior: an integer Frame field, double real-world coordinates,
 * integer 2d and 3d positions, and elevation positions held as float rather than int.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralJointSecPoint : IStructuralEntity
    {
        public int Index { get; set; }
        public int Frame { get; set; }
        public int X2d { get; set; }
        public int Y2d { get; set; }
        public int X3d { get; set; }
        public int Y3d { get; set; }
        public double XReal { get; set; }
        public double YReal { get; set; }
        public double ZReal { get; set; }
        public float Xelev { get; set; }
        public float Yelev { get; set; }
    }
}
