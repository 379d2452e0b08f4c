/*
 * Holds float X and Y values plus seven lists grouped by element type: SubX/SubY as int,
 * SubXf/SubYf as float, and SubXR/SubYR/SubZR as double.
 */
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public class StructuralStairDisplayPoint
    {
        public float X { get; set; }      // Real world coordinate (m)
        public float Y { get; set; }      // Real world coordinate (m)
        /// <summary>
        /// Every list is get-only and created with the object, so it is never null and changes only
        /// by adding or clearing in place; nothing here keeps the list lengths in step.
        /// </summary>
        public System.Collections.Generic.List<int> SubX { get; } = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<int> SubY { get; } = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<float> SubXf { get; } = new System.Collections.Generic.List<float>();
        public System.Collections.Generic.List<float> SubYf { get; } = new System.Collections.Generic.List<float>();
        public System.Collections.Generic.List<double> SubXR { get; } = new System.Collections.Generic.List<double>();
        public System.Collections.Generic.List<double> SubYR { get; } = new System.Collections.Generic.List<double>();
        public System.Collections.Generic.List<double> SubZR { get; } = new System.Collections.Generic.List<double>();
    }
}
