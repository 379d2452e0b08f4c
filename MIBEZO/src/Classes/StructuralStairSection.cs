using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Stair section properties kept as public fields, with a matching set suffixed "d" that holds
    /// the draft values.
    /// </summary>
    public class StructuralStairSection : IStructuralEntity
    {
        public int Index { get; set; }
        /// <summary>
        /// Field, not property; the live and draft fields are separate copies that code must keep
        /// paired.
        /// </summary>
        public string LABEL = string.Empty;            // Stair Label
        public double D;                   // Total Depth
        public double B;                   // Width
        public double A;                   // Area
        public double I33;                 // Moment of inertia
        public double Z33;                 // Z-axis moment of inertia
        public double AS3;                 // Shear area
        public double I22;                 // Moment of inertia
        public double Z22;                 // Z-axis moment of inertia
        public double AS2;                 // Shear area
        public double J;                   // Moment of inertia
        public double X;                   // Mass center x
        public double Y;                   // Mass center y
        public double S33POS;              // Positive bending modulus
        public double S33NEG;              // Negative bending modulus
        public double S22POS;              // Positive bending modulus
        public double S22NEG;              // Negative bending modulus
        public double R33;                 // Radius of gyration
        public double R22;                 // Radius of gyration
        /// <summary>
        /// Holds an integer index, not a name.
        /// </summary>
        public int Material;               // Material name
        /// <summary>
        /// From here, each "d" field is the draft copy of the live field with the same name.
        /// </summary>
        public double Dd;                  // Total Depth for draft
        public double Bd;                  // Width for draft
        public double Ad;                  // Area for draft
        public double I33d;                // Moment of inertia for draft
        public double Z33d;                // Z-axis moment of inertia for draft
        public double AS3d;                // Shear area for draft
        public double I22d;                // Moment of inertia for draft
        public double Z22d;                // Z-axis moment of inertia for draft
        public double AS2d;                // Shear area for draft
        public double Jd;                  // Torsional stiffness for draft
        public double Xd;                  // Mass center x for draft
        public double Yd;                  // Mass center y for draft
        public double S33POSd;             // Positive bending modulus for draft
        public double S33NEGd;             // Negative bending modulus for draft
        public double S22POSd;             // Positive bending modulus for draft
        public double S22NEGd;             // Negative bending modulus for draft
        public double R33d;                // Radius of gyration for draft
        public double R22d;                // Radius of gyration for draft
        public int Materiald;              // Material name for draft
        public string LABELd = string.Empty;           // Stair Label for draft
        /// <summary>
        /// Property modifiers applied to the stair section, live first and draft second.
        /// </summary>
        public double ModifiersArea;       // Property modifier for stair section
        public double ModifiersShear2;     // Property modifier for stair section
        public double ModifiersShear3;     // Property modifier for stair section
        public double ModifiersTorsional;  // Property modifier for stair section
        public double ModifiersI2;         // Property modifier for stair section
        public double ModifiersI3;         // Property modifier for stair section
        public double ModifiersMass;       // Property modifier for stair section
        public double ModifiersWeight;     // Property modifier for stair section
        public double ModifiersAread;      // Property modifier for stair section for draft
        public double ModifiersShear2d;    // Property modifier for stair section for draft
        public double ModifiersShear3d;    // Property modifier for stair section for draft
        public double ModifiersTorsionald; // Property modifier for stair section for draft
        public double ModifiersI2d;        // Property modifier for stair section for draft
        public double ModifiersI3d;        // Property modifier for stair section for draft
        public double ModifiersMassd;      // Property modifier for stair section for draft
        public double ModifiersWeightd;    // Property modifier for stair section for draft
        /// <summary>
        /// Rebar materials and covers, each with a draft copy suffixed "d".
        /// </summary>
        public int RebarMaterial1;
        public int RebarMaterial2;
        public int RebarMaterial1d;
        public int RebarMaterial2d;
        public double CoverTop;
        public double CoverBottom;
        public double CoverTopd;
        public double CoverBottomd;
    }
}
