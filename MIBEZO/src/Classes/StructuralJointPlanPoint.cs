/*
 * Plain plan-point record with no behavior, pairing integer X2d/Y2d positions with double
 * real-world coordinates.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralJointPlanPoint : IStructuralEntity
    {
        public int Index { get; set; }
        public int X2d { get; set; }
        public int Y2d { get; set; }
        public double XReal { get; set; }
        public double YReal { get; set; }
        public double ZReal { get; set; }
    }
}
