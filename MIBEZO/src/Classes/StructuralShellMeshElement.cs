/*
 * Mesh-element record with no methods: a fixed 20-entry JointNo array alongside the PointNumbers
 * and InShell integers.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralShellMeshElement : IStructuralEntity
    {
        public int Index { get; set; }
        public int PointNumbers { get; set; }
        public int[] JointNo { get; set; } = new int[20]; /// List of nodes/joints references
        public int InShell { get; set; }
    }
}
