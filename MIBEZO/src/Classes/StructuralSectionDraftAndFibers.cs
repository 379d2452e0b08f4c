/*
 * Data holders for frame cross-sections. The draft groups dimensions, computed section properties,
 * reinforcement details and eight modifiers. Alongside it are polygon points, single fibers, and a
 * results object with moment and Fai pairs grouped by suffix, plus a standalone modifier set. The
 * results object owns one fiber list and exposes it twice: directly, and through a matrix facade
 * built over that same list instance. None of these classes computes anything; their values are
 * filled and read elsewhere.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralSectionDraft 
    {
        /// <summary>
        /// IsSectionDesigner is a bool, while IsLoaded, the two rotation flags and IncludeRigidZone
        /// are ints and can hold any integer.
        /// </summary>
        public bool IsSectionDesigner { get; set; }
        public int IsLoaded { get; set; }
        public int Rotated33 { get; set; }
        public int Rotated22 { get; set; }
        public int IncludeRigidZone { get; set; }

        public double Depth { get; set; }
        public double FlangeWidth { get; set; }
        public double FlangeThickness { get; set; }
        public double FlangeWidthB { get; set; }
        public double FlangeThicknessB { get; set; }
        public double WebThickness { get; set; }
        public double WebThicknessB { get; set; }
        public double Area { get; set; }
        public double MomentOfInertia33 { get; set; }
        public double PlasticModulus33 { get; set; }
        public double ShearArea3 { get; set; }
        public double MomentOfInertia22 { get; set; }
        public double PlasticModulus22 { get; set; }
        public double ShearArea2 { get; set; }
        public double TorsionalConstant { get; set; }
        public double CentroidX { get; set; }
        public double CentroidY { get; set; }
        public double SectionModulus33Pos { get; set; }
        public double SectionModulus33Neg { get; set; }
        public double SectionModulus22Pos { get; set; }
        public double SectionModulus22Neg { get; set; }
        public double RadiusGyration33 { get; set; }
        public double RadiusGyration22 { get; set; }
        /// <summary>
        /// All string properties start as string.Empty, so they are never null unless a caller
        /// assigns null.
        /// </summary>
        public string Description { get; set; } = string.Empty;
        public string LengthUnits { get; set; } = string.Empty;

        public string Model { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public string EdiStd { get; set; } = string.Empty;
        public string Designation { get; set; } = string.Empty;
        public double Width { get; set; }
        public double Height { get; set; }

        public double OuterDiameter { get; set; }
        public double DesignThickness { get; set; }

        public int MaterialIndex { get; set; }
        public int DesignType { get; set; }
        public int RebarMaterial1 { get; set; }
        public int RebarMaterial2 { get; set; }
        public double CoverTop { get; set; }
        public double CoverBottom { get; set; }
        public double ReinTopI { get; set; }
        public double ReinTopJ { get; set; }
        public double ReinBottomI { get; set; }
        public double ReinBottomJ { get; set; }
        public int ReinforcementToBeChecked { get; set; }

        public int ReinforcementConfiguration { get; set; }
        public int TiesReinforcement { get; set; }
        public double ClearCover { get; set; }
        public int NumberOfLongitudinalBars2 { get; set; }
        public int NumberOfLongitudinalBars3 { get; set; }
        public int LongitudinalBarSize { get; set; }
        public int CornerBarSize { get; set; }
        public int ConfinementBarSize { get; set; }
        public double ConfinementBarSpacing { get; set; }
        public int NumberConfinementBars2 { get; set; }
        public int NumberConfinementBars3 { get; set; }

        /// <summary>
        /// These eight share the names and 1.0 defaults of StructuralSectionModifiers but are
        /// stored inline, so copying between the two forms must be done field by field.
        /// </summary>
        public double ModifiersArea { get; set; } = 1.0;
        public double ModifiersShear2 { get; set; } = 1.0;
        public double ModifiersShear3 { get; set; } = 1.0;
        public double ModifiersTorsional { get; set; } = 1.0;
        public double ModifiersI2 { get; set; } = 1.0;
        public double ModifiersI3 { get; set; } = 1.0;
        public double ModifiersMass { get; set; } = 1.0;
        public double ModifiersWeight { get; set; } = 1.0;
    }

    public class StructuralSectionPolygonPoint 
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StructuralSectionFiber 
    {
        public double Area { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public int Type { get; set; }
    }

    public class StructuralSectionFiberResults 
    {
        /// <summary>
        /// This is set independently of FiberItems. Nothing here keeps it equal to
        /// FiberItems.Count, so code that fills the fibers must update both.
        /// </summary>
        public int FibersNumber { get; set; }

        /// <summary>
        /// Get-only, so the list instance is fixed for the object's lifetime, though its contents
        /// can change.
        /// </summary>
        public List<StructuralSectionFiber> FiberItems { get; } = new List<StructuralSectionFiber>();
        public SectionFiberMatrixFacade Fiber { get; }

        /// <summary>
        /// Property initializers run before this constructor body, so FiberItems is already a list
        /// when it is passed to the facade. Both properties therefore start from the same list
        /// object.
        /// </summary>
        public StructuralSectionFiberResults()
        {
            Fiber = new SectionFiberMatrixFacade(FiberItems);
        }
        public double ConcreteMoment { get; set; }
        public double ConcreteFai { get; set; }
        public double SteelMoment { get; set; }
        public double SteelFai { get; set; }
        public double YeildMoment { get; set; }
        public double YeildFai { get; set; }
        /// <summary>
        /// The ten unsuffixed values, the ten Neg values, and the six 22 and six 22Neg values each
        /// form a block. The two 22 blocks hold only the Yeild, P and Max pairs, with no concrete
        /// or steel entries.
        /// </summary>
        public double MomP { get; set; }
        public double FAIP { get; set; }
        public double MomMax { get; set; }
        public double FAIMax { get; set; }
        
        public double ConcreteMomentNeg { get; set; }
        public double ConcreteFaiNeg { get; set; }
        public double SteelMomentNeg { get; set; }
        public double SteelFaiNeg { get; set; }
        public double YeildMomentNeg { get; set; }
        public double YeildFaiNeg { get; set; }
        public double MomPNeg { get; set; }
        public double FAIPNeg { get; set; }
        public double MomMaxNeg { get; set; }
        public double FAIMaxNeg { get; set; }

        public double YeildMoment22 { get; set; }
        public double YeildFai22 { get; set; }
        public double MomP22 { get; set; }
        public double FAIP22 { get; set; }
        public double MomMax22 { get; set; }
        public double FAIMax22 { get; set; }

        public double YeildMoment22Neg { get; set; }
        public double YeildFai22Neg { get; set; }
        public double MomP22Neg { get; set; }
        public double FAIP22Neg { get; set; }
        public double MomMax22Neg { get; set; }
        public double FAIMax22Neg { get; set; }
    }

    /// <summary>
    /// A standalone set of eight section modifiers, each starting at 1.0. StructuralFrameModifiers
    /// has identical names and defaults but is a distinct type, so one cannot be assigned to the
    /// other.
    /// </summary>
    public class StructuralSectionModifiers
    {
        public double Area { get; set; } = 1.0;
        public double Shear2 { get; set; } = 1.0;
        public double Shear3 { get; set; } = 1.0;
        public double Torsional { get; set; } = 1.0;
        public double I2 { get; set; } = 1.0;
        public double I3 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }
}
