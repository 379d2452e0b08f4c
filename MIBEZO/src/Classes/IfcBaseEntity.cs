/*
 * Holds an in-memory model of IFC building data as plain classes whose state is set through public
 * properties. Entities mostly refer to one another by integer Id values rather than object
 * references, so a point, placement, shape or material is reached by finding the matching Id in
 * the corresponding list of IFCDataModel. Chains such as local placement to axis placement to
 * point and directions, or brep to shell to face to bound to loop to points, are resolved in that
 * way. Nothing here checks that a referenced Id exists, is unique or points to the right kind of
 * entity. IFCBaseEntity instead keeps raw type and parameter text together with a dictionary of
 * referenced entities keyed by Id.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public class IFCDataModel
    {
        /// <summary>
        /// The default is written in the dotted enumeration form used in IFC STEP text.
        /// </summary>
        public string LengthUnit { get; set; } = ".METRE.";
        /// <summary>
        /// Every list starts empty rather than null, so a new model can be filled with Add straight
        /// away.
        /// </summary>
        public List<IFCMaterial> Materials { get; set; } = new List<IFCMaterial>();
        public List<IFCMaterialProperty> MaterialProperties { get; set; } = new List<IFCMaterialProperty>();
        public List<IFCPropertySet> PropertySets { get; set; } = new List<IFCPropertySet>();
        public List<IFCExtendedMaterialProperties> ExtendedMaterialProperties { get; set; } = new List<IFCExtendedMaterialProperties>();
        public List<IFCSection> Sections { get; set; } = new List<IFCSection>();
        /// <summary>
        /// Polylines keep point Ids that must be looked up in Points, while PolylineSections below
        /// carry their points as objects.
        /// </summary>
        public List<IFCPolyline> Polylines { get; set; } = new List<IFCPolyline>();
        public List<IFCPolylineSection> PolylineSections { get; set; } = new List<IFCPolylineSection>();
        public List<IFCPoint> Points { get; set; } = new List<IFCPoint>();
        public List<IFCDirection> Directions { get; set; } = new List<IFCDirection>();
        public List<IFCAxis2Placement3D> Placements { get; set; } = new List<IFCAxis2Placement3D>();
        public List<IFCLocalPlacement> LocalPlacements { get; set; } = new List<IFCLocalPlacement>();
        public List<IFCBeam> Beams { get; set; } = new List<IFCBeam>();
        public List<IFCColumn> Columns { get; set; } = new List<IFCColumn>();
        public List<IFCSlab> Slabs { get; set; } = new List<IFCSlab>();
        public List<IFCWall> Walls { get; set; } = new List<IFCWall>();
        public List<IFCFacetedBrep> FacetedBreps { get; set; } = new List<IFCFacetedBrep>();
        public List<IFCClosedShell> ClosedShells { get; set; } = new List<IFCClosedShell>();
        public List<IFCFace> Faces { get; set; } = new List<IFCFace>();
        public List<IFCFaceOuterBound> FaceOuterBounds { get; set; } = new List<IFCFaceOuterBound>();
        public List<IFCPolyLoop> PolyLoops { get; set; } = new List<IFCPolyLoop>();
        public List<IFCBuildingStorey> Stories { get; set; } = new List<IFCBuildingStorey>();
        public List<IFCDerivedProfileDef> DerivedProfileDefs { get; set; } = new List<IFCDerivedProfileDef>();
        public List<IFCProductDefinitionShape> ProductDefinitionShapes { get; set; } = new List<IFCProductDefinitionShape>();
        public List<IFCShapeRepresentation> ShapeRepresentations { get; set; } = new List<IFCShapeRepresentation>();
        public List<IFCExtrudedAreaSolid> ExtrudedAreaSolids { get; set; } = new List<IFCExtrudedAreaSolid>();
        
        /// <summary>
        /// Material layers form their own chain: a usage names a layer set, the set lists layers,
        /// and each layer names a material, all by Id.
        /// </summary>
        public List<IFCMaterialLayerSetUsage> MaterialLayerSetUsages { get; set; } = new List<IFCMaterialLayerSetUsage>();
        public List<IFCMaterialLayerSet> MaterialLayerSets { get; set; } = new List<IFCMaterialLayerSet>();
        public List<IFCMaterialLayer> MaterialLayers { get; set; } = new List<IFCMaterialLayer>();

    }
    public class IFCMaterialLayerSetUsage
    {
        public int Id { get; set; }
        public int MaterialLayerSetRef { get; set; }
    }

    public class IFCMaterialLayerSet
    {
        public int Id { get; set; }
        /// <summary>
        /// Ids are kept in list order, and nothing prevents the same layer Id appearing more than
        /// once.
        /// </summary>
        public List<int> MaterialLayerRefs { get; set; } = new List<int>();
    }

    public class IFCMaterialLayer
    {
        public int Id { get; set; }
        public int MaterialRef { get; set; }
        public double Thickness { get; set; }
    }
    public class IFCProductDefinitionShape
    {
        public int Id { get; set; }
        public int RepresentationRef { get; set; }
        /// <summary>
        /// This list and the single RepresentationRef above are separate properties, and nothing
        /// here keeps them consistent with each other.
        /// </summary>
        public List<int> RepresentationRefs { get; set; } = new List<int>();
    }

    public class IFCShapeRepresentation
    {
        public int Id { get; set; }
        public string RepresentationType { get; set; }
        public string RepresentationIdentifier { get; set; }
        /// <summary>
        /// Ids of the geometric items grouped by this representation; which model list holds each
        /// item depends on its kind.
        /// </summary>
        public List<int> ItemsRef { get; set; } = new List<int>();
    }

    public class IFCPolyline
    {
        public int Id { get; set; }
        /// <summary>
        /// The order of the Ids is the order in which the polyline visits its points.
        /// </summary>
        public List<int> PointRefs { get; set; } = new List<int>();
    }

    public class IFCPolylineSection
    {
        public int Id { get; set; }
        /// <summary>
        /// Points are held as IFCPoint objects, so this section can be read without looking
        /// anything up in IFCDataModel.Points.
        /// </summary>
        public List<IFCPoint> Points { get; set; } = new List<IFCPoint>();
        public double rotationAngle { get; set; }
        public string Name { get; set; }
    }

    public class IFCExtrudedAreaSolid
    {
        public int Id { get; set; }
        public int SweptAreaRef { get; set; }
        public int PositionRef { get; set; }
        public double Depth { get; set; }
        /// <summary>
        /// Both calculated points are null until some code assigns them.
        /// </summary>
        public IFCPoint StartPoint { get; set; } // Calculated
        public IFCPoint EndPoint { get; set; }   // Calculated
    }

    public class IFCBaseEntity
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Parameters { get; set; }
        /// <summary>
        /// Referenced entities are keyed by their Id, so one entity can appear only once here.
        /// </summary>
        public Dictionary<int, IFCBaseEntity> References { get; set; }

        /// <summary>
        /// The constructor always creates an empty References dictionary, so References is never
        /// null after construction.
        /// </summary>
        public IFCBaseEntity(int id, string type, string parameters)
        {
            Id = id;
            Type = type;
            Parameters = parameters;
            References = new Dictionary<int, IFCBaseEntity>();
        }

        public void ParseReferences(Dictionary<int, IFCBaseEntity> allEntities)
        {
        }
    }

    public class IFCMaterial
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Every numeric property defaults to 0, so a zero cannot be told apart from a value that
        /// was never set.
        /// </summary>
        public double YoungModulus { get; set; } = 0; // E (kPa)
        public double PoissonRatio { get; set; } = 0; // Nu
        public double MassDensity { get; set; } = 0; // Rho (kg/m3)
        public double CompressiveStrength { get; set; } = 0; // Fc (kPa)
        public double YieldStress { get; set; } = 0;
        public double UltimateStress { get; set; } = 0;
        public double ThermalExpansionCoefficient { get; set; } = 0;
        public double ShearModulus { get; set; } = 0;
    }

    public class IFCMaterialProperty
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The value is stored together with its Unit text and is not converted here.
        /// </summary>
        public double Value { get; set; }
        public string Unit { get; set; }
    }

    public class IFCExtendedMaterialProperties
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the IFCMaterial these properties extend; PropertyRefs lists the Ids of the
        /// individual properties.
        /// </summary>
        public int MaterialRef { get; set; }
        public string Name { get; set; }
        public List<int> PropertyRefs { get; set; } = new List<int>();
    }

    public class IFCPropertySet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> PropertyRefs { get; set; } = new List<int>();
    }

    public class IFCSection
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public SectionType Type { get; set; }
        public string Designation { get; set; }
        public double Width { get; set; }        // m
        public double Depth { get; set; }        // m (Height)
        public double WebThickness { get; set; } // m
        public double WebThicknessB { get; set; } // m
        public double FlangeThickness { get; set; } // m
        public double FlangeThicknessB { get; set; } // m
        public double FlangeWidth { get; set; }  // m
        public double FlangeWidthB { get; set; }  // m
        public double Area { get; set; }         // m2
        public double TorsionalConstant { get; set; } 
        public double MomentOfInertia33 { get; set; } // m4 (Ixx)
        public double MomentOfInertia22 { get; set; } // m4 (Iyy)
        public double ShearArea2 { get; set; }       // m2 (As2)
        public double ShearArea3 { get; set; }       // m2 (As3)
        public double SectionModulus33Pos { get; set; }
        public double SectionModulus33Neg { get; set; }
        public double SectionModulus22Pos { get; set; }
        public double SectionModulus22Neg { get; set; }
        public string MaterialName { get; set; }
        // Linking info
        public int ProfilePropertiesRef { get; set; } = 0; // Link to IfcProfileProperties
        /// <summary>
        /// Outline points of the section are held directly as objects, like those of
        /// IFCPolylineSection.
        /// </summary>
        public List<IFCPoint> Points { get; set; } = new List<IFCPoint>();
        public double rotationAngle { get; set; } = 0;
    }

    public class IFCPoint
    {
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class IFCDirection
    {
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        /// <summary>
        /// For a two-dimensional direction, Z is left at its default of 0 unless set.
        /// </summary>
        public int Dimension { get; set; } // 2 or 3
    }

    public class IFCLocalPlacement
    {
        public int Id { get; set; }
        /// <summary>
        /// Because this names another local placement, placements can form a chain that is followed
        /// Id by Id through LocalPlacements.
        /// </summary>
        public int PlacementRelTo { get; set; } // Ref to another placement
        public int RelativePlacementRef { get; set; } // Ref to Axis2Placement3D
    }

    public class IFCAxis2Placement3D
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the IFCPoint that gives the origin of this placement.
        /// </summary>
        public int LocationRef { get; set; }
        public int AxisRef { get; set; }        // Z axis
        public int RefDirectionRef { get; set; } // X axis
    }

    /// <summary>
    /// Shared base for beams, columns, slabs and walls; placement and representation are linked by
    /// Id, while section and material are linked by name.
    /// </summary>
    public class IFCStructuralElement
    {
        public int Id { get; set; }
        public string GlobalId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Id of an IFCLocalPlacement in the model's LocalPlacements list.
        /// </summary>
        public int ObjectPlacementRef { get; set; }
        public int RepresentationRef { get; set; }
        public string SectionName { get; set; }
        public string MaterialName { get; set; }
    }

    public class IFCBeam : IFCStructuralElement { }
    public class IFCColumn : IFCStructuralElement { }
    /// <summary>
    /// A slab adds only a thickness to the shared element properties.
    /// </summary>
    public class IFCSlab : IFCStructuralElement
    {
        public double Thickness { get; set; }
    }
    /// <summary>
    /// A wall adds a thickness and a height to the shared element properties.
    /// </summary>
    public class IFCWall : IFCStructuralElement
    {
        public double Thickness { get; set; }
        public double Height { get; set; }
    }

    public class IFCFacetedBrep
    {
        public int Id { get; set; }
        /// <summary>
        /// The first link of the brep geometry chain, which continues through closed shells, faces,
        /// outer bounds and poly loops down to point Ids.
        /// </summary>
        public int OuterBoundRef { get; set; }
    }

    public class IFCClosedShell
    {
        public int Id { get; set; }
        /// <summary>
        /// Ids of the IFCFace entries that make up this shell.
        /// </summary>
        public List<int> FaceRefs { get; set; } = new List<int>();
    }

    public class IFCFace
    {
        public int Id { get; set; }
        public int BoundRef { get; set; } // FaceOuterBound ref
    }

    public class IFCFaceOuterBound
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the IFCPolyLoop that traces the edge of the face.
        /// </summary>
        public int PolyLoopRef { get; set; }
    }

    public class IFCPolyLoop
    {
        public int Id { get; set; }
        /// <summary>
        /// The order of the point Ids gives the order of the loop's corners.
        /// </summary>
        public List<int> PointRefs { get; set; } = new List<int>();
    }

    public class IFCBuildingStorey
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Elevation is stored as given, with no unit conversion here.
        /// </summary>
        public double Elevation { get; set; }
    }

    public class IFCDerivedProfileDef
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the profile from which this one is derived.
        /// </summary>
        public int ParentProfileRef { get; set; }
        public string Name { get; set; }
    }
}
