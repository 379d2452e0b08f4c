/*
 * Holds one whole structural model as a single object. Each kind of entity lives in its own
 * get-only IndexedEntityCollection, and each settings object lives in a settable property. Clear
 * resets the model to empty: it empties every collection, gives each settings object and the
 * metadata a new default instance, and clears the plan and elevation viewport caches.
 * ClearGeometryForTempOpen empties a narrower set of placed geometry and keeps definitions, loads,
 * graphics, settings and metadata. StructuralElevationView keeps its points in five parallel
 * arrays that EnsurePointCapacity grows together.
 */
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Root container for the model; one instance owns all entity collections and settings objects,
    /// and the two clear methods are the only reset paths defined here.
    /// </summary>
    public class StructuralModel
    {
        /// <summary>
        /// Each collection property is get-only and is created once with the model, so other code
        /// can keep a reference to it across resets; both clear methods empty these same instances
        /// in place instead of replacing them.
        /// </summary>
        public IndexedEntityCollection<StructuralMaterial> Materials { get; } = new IndexedEntityCollection<StructuralMaterial>();
        public IndexedEntityCollection<StructuralSection> Sections { get; } = new IndexedEntityCollection<StructuralSection>();
        public IndexedEntityCollection<StructuralJoint> Joints { get; } = new IndexedEntityCollection<StructuralJoint>();
        public IndexedEntityCollection<StructuralFrameElement> FrameElements { get; } = new IndexedEntityCollection<StructuralFrameElement>();
        public IndexedEntityCollection<StructuralShellElement> ShellElements { get; } = new IndexedEntityCollection<StructuralShellElement>();
        public IndexedEntityCollection<StructuralStory> Stories { get; } = new IndexedEntityCollection<StructuralStory>();
        public IndexedEntityCollection<StructuralGridLine> GridLines { get; } = new IndexedEntityCollection<StructuralGridLine>();
        public IndexedEntityCollection<StructuralGridPoint> GridPoints { get; } = new IndexedEntityCollection<StructuralGridPoint>();
        public IndexedEntityCollection<StructuralLoadPattern> LoadPatterns { get; } = new IndexedEntityCollection<StructuralLoadPattern>();
        public IndexedEntityCollection<StructuralLoadCase> LoadCases { get; } = new IndexedEntityCollection<StructuralLoadCase>();
        public IndexedEntityCollection<StructuralLoadCombination> LoadCombinations { get; } = new IndexedEntityCollection<StructuralLoadCombination>();
        public IndexedEntityCollection<StructuralGroup> Groups { get; } = new IndexedEntityCollection<StructuralGroup>();
        public IndexedEntityCollection<StructuralPointSpring> PointSprings { get; } = new IndexedEntityCollection<StructuralPointSpring>();
        public IndexedEntityCollection<StructuralLineSpring> LineSprings { get; } = new IndexedEntityCollection<StructuralLineSpring>();
        public IndexedEntityCollection<StructuralAreaSpring> AreaSprings { get; } = new IndexedEntityCollection<StructuralAreaSpring>();
        public IndexedEntityCollection<StructuralLinkProperty> LinkProperties { get; } = new IndexedEntityCollection<StructuralLinkProperty>();
        public IndexedEntityCollection<StructuralLinkElement> LinkElements { get; } = new IndexedEntityCollection<StructuralLinkElement>();
        public IndexedEntityCollection<StructuralCableDefinition> CableDefinitions { get; } = new IndexedEntityCollection<StructuralCableDefinition>();
        public IndexedEntityCollection<StructuralSoil> Soils { get; } = new IndexedEntityCollection<StructuralSoil>();
        public IndexedEntityCollection<StructuralSlab> Slabs { get; } = new IndexedEntityCollection<StructuralSlab>();
        public IndexedEntityCollection<StructuralWall> Walls { get; } = new IndexedEntityCollection<StructuralWall>();
        public IndexedEntityCollection<StructuralFooting> Footings { get; } = new IndexedEntityCollection<StructuralFooting>();
        public IndexedEntityCollection<StructuralPileFoundation> PileFoundations { get; } = new IndexedEntityCollection<StructuralPileFoundation>();
        public IndexedEntityCollection<StructuralArchWallSection> ArchWallSections { get; } = new IndexedEntityCollection<StructuralArchWallSection>();
        public IndexedEntityCollection<StructuralShellArchElement> ShellArchElements { get; } = new IndexedEntityCollection<StructuralShellArchElement>();
        public IndexedEntityCollection<StructuralArchDoorType> ArchDoorTypes { get; } = new IndexedEntityCollection<StructuralArchDoorType>();
        public IndexedEntityCollection<StructuralArchWindowType> ArchWindowTypes { get; } = new IndexedEntityCollection<StructuralArchWindowType>();
        public IndexedEntityCollection<StructuralArchOpeningType> ArchOpeningTypes { get; } = new IndexedEntityCollection<StructuralArchOpeningType>();
        public IndexedEntityCollection<StructuralShellArchDoor> ShellArchDoors { get; } = new IndexedEntityCollection<StructuralShellArchDoor>();
        public IndexedEntityCollection<StructuralShellArchWindow> ShellArchWindows { get; } = new IndexedEntityCollection<StructuralShellArchWindow>();
        public IndexedEntityCollection<StructuralShellArchOpening> ShellArchOpenings { get; } = new IndexedEntityCollection<StructuralShellArchOpening>();
        public IndexedEntityCollection<StructuralShellMeshElement> ShellMeshElements { get; } = new IndexedEntityCollection<StructuralShellMeshElement>();
        public IndexedEntityCollection<StructuralJointMeshNode> JointMeshNodes { get; } = new IndexedEntityCollection<StructuralJointMeshNode>();
        public IndexedEntityCollection<StructuralSurfaceShellFace> SurfaceShellFaces { get; } = new IndexedEntityCollection<StructuralSurfaceShellFace>();
        public IndexedEntityCollection<StructuralSurfaceFrameFace> SurfaceFrameFaces { get; } = new IndexedEntityCollection<StructuralSurfaceFrameFace>();
        public IndexedEntityCollection<StructuralSurfaceArchWallFace> SurfaceArchWallFaces { get; } = new IndexedEntityCollection<StructuralSurfaceArchWallFace>();
        public IndexedEntityCollection<StructuralSurfaceStairFace> SurfaceStairFaces { get; } = new IndexedEntityCollection<StructuralSurfaceStairFace>();
        public IndexedEntityCollection<StructuralJointPlanPoint> JointPlanPoints { get; } = new IndexedEntityCollection<StructuralJointPlanPoint>();
        public IndexedEntityCollection<StructuralJointSecPoint> JointSecPoints { get; } = new IndexedEntityCollection<StructuralJointSecPoint>();
        public IndexedEntityCollection<StructuralElevationView> ElevationViews { get; } = new IndexedEntityCollection<StructuralElevationView>();
        /// <summary>
        /// Jaezes, Aamoods and Strips are emptied by both Clear and ClearGeometryForTempOpen, so a
        /// temporary open drops them along with the rest of the placed geometry.
        /// </summary>
        public IndexedEntityCollection<StructuralJaezElement> Jaezes { get; } = new IndexedEntityCollection<StructuralJaezElement>();
        public IndexedEntityCollection<StructuralAamoodElement> Aamoods { get; } = new IndexedEntityCollection<StructuralAamoodElement>();
        public IndexedEntityCollection<StructuralStripElement> Strips { get; } = new IndexedEntityCollection<StructuralStripElement>();
        public IndexedEntityCollection<StructuralStairSection> StairSections { get; } = new IndexedEntityCollection<StructuralStairSection>();
        public IndexedEntityCollection<StructuralStairElement> Stairs { get; } = new IndexedEntityCollection<StructuralStairElement>();
        public IndexedEntityCollection<StructuralRoofSection> RoofSections { get; } = new IndexedEntityCollection<StructuralRoofSection>();
        public IndexedEntityCollection<StructuralRoofElement> RoofElements { get; } = new IndexedEntityCollection<StructuralRoofElement>();
        public IndexedEntityCollection<StructuralSurfaceRoofFace> SurfaceRoofFaces { get; } = new IndexedEntityCollection<StructuralSurfaceRoofFace>();
        public IndexedEntityCollection<StructuralRailingType> RailingTypes { get; } = new IndexedEntityCollection<StructuralRailingType>();
        public IndexedEntityCollection<StructuralRailingElement> Railings { get; } = new IndexedEntityCollection<StructuralRailingElement>();
        public IndexedEntityCollection<StructuralShearWallPier> ShearWallPiers { get; } = new IndexedEntityCollection<StructuralShearWallPier>();
        /// <summary>
        /// Unlike the collections, this settings object is settable; Clear swaps in a new instance,
        /// so any caller still holding the old object keeps reading its previous values.
        /// </summary>
        public StructuralShearWallDesignSettings ShearWallDesignSettings { get; set; } = new StructuralShearWallDesignSettings();
        public IndexedEntityCollection<StructuralLayer> Layers { get; } = new IndexedEntityCollection<StructuralLayer>();
        public IndexedEntityCollection<StructuralDisplayLevel> DisplayLevels { get; } = new IndexedEntityCollection<StructuralDisplayLevel>();
        public IndexedEntityCollection<StructuralTexture> Textures { get; } = new IndexedEntityCollection<StructuralTexture>();
        public IndexedEntityCollection<StructuralScheme> Schemes { get; } = new IndexedEntityCollection<StructuralScheme>();

        /// <summary>
        /// Most graphic types come in pairs, one collection plus a second with an E suffix; Clear
        /// empties both members of every pair, while ClearGeometryForTempOpen leaves all graphic
        /// collections untouched.
        /// </summary>
        public IndexedEntityCollection<Core.Model.StructuralGraphicLine>         GraphicLines         { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicLine>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicLine>         GraphicLinesE        { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicLine>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicCircle>       GraphicCircles       { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicCircle>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicCircle>       GraphicCirclesE      { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicCircle>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicArch>         GraphicArches        { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicArch>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicArch>         GraphicArchesE       { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicArch>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicEllipse>      GraphicEllipses      { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicEllipse>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicEllipse>      GraphicEllipsesE     { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicEllipse>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicArchEllipse>  GraphicArchEllipses  { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicArchEllipse>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicArchEllipse>  GraphicArchEllipsesE { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicArchEllipse>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicText>         GraphicTexts         { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicText>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicText>         GraphicTextsE        { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicText>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicDimension>    GraphicDimensions    { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicDimension>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicDimension>    GraphicDimensionsE   { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicDimension>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicRegion>       GraphicRegions       { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicRegion>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicRegion>       GraphicRegionsE      { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicRegion>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicPolyLine> GraphicPolyLines { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicPolyLine>();
        public IndexedEntityCollection<Core.Model.StructuralGraphicPolyLine> GraphicPolyLinesE { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicPolyLine>();
        /// <summary>
        /// GraphicBlocks, ReinforcementLinesG and DimensionStyles have no E-suffixed partner and
        /// are emptied by Clear only.
        /// </summary>
        public IndexedEntityCollection<Core.Model.StructuralGraphicBlock> GraphicBlocks { get; } = new IndexedEntityCollection<Core.Model.StructuralGraphicBlock>();
        public IndexedEntityCollection<Core.Model.StructuralReinforcementLineG> ReinforcementLinesG { get; } = new IndexedEntityCollection<Core.Model.StructuralReinforcementLineG>();
        public IndexedEntityCollection<Core.Model.StructuralDimensionStyle> DimensionStyles { get; } = new IndexedEntityCollection<Core.Model.StructuralDimensionStyle>();
        /// <summary>
        /// These settings objects are replaced with fresh defaults by Clear and kept as they are by
        /// ClearGeometryForTempOpen.
        /// </summary>
        public StructuralReducibleLoadFactors ReducibleLoadFactors { get; set; } = new StructuralReducibleLoadFactors();
        public StructuralMassSourceSettings MassSourceSettings { get; set; } = new StructuralMassSourceSettings();
        public StructuralPushOverSettings PushOverSettings { get; set; } = new StructuralPushOverSettings();
        public StructuralPDeltaSettings PDeltaSettings { get; set; } = new StructuralPDeltaSettings();
        public StructuralStairUiState StairUiState { get; set; } = new StructuralStairUiState();
        public StructuralResultsTableSelection ResultsTableSelection { get; set; } = new StructuralResultsTableSelection();
        /// <summary>
        /// Created with the model, so its LastModifiedUtc starts at construction time; Clear
        /// replaces it, which resets the file name, dirty flag and sync version and stamps the time
        /// of the reset.
        /// </summary>
        public StructuralModelMetadata Metadata { get; set; } = new StructuralModelMetadata();

        /// <summary>
        /// Returns the model to the same state as a newly constructed one for every collection and
        /// settings property declared here. Collections are emptied in place and settings objects
        /// are reassigned, so references to collections survive a reset while references to old
        /// settings objects go stale. The viewport caches are cleared too, so no view data from the
        /// previous model stays in them.
        /// </summary>
        public void Clear()
        {
            Materials.Clear(); Sections.Clear(); Joints.Clear(); FrameElements.Clear(); LinkElements.Clear(); ShellElements.Clear();
            Stories.Clear(); GridLines.Clear(); GridPoints.Clear();
            // Settings are reset by assigning new default objects, not by clearing fields, so all
            // of their properties return to their constructor defaults at once.
            LoadPatterns.Clear(); LoadCases.Clear(); LoadCombinations.Clear(); ReducibleLoadFactors = new StructuralReducibleLoadFactors();
            MassSourceSettings = new StructuralMassSourceSettings();
            PushOverSettings = new StructuralPushOverSettings();
            PDeltaSettings = new StructuralPDeltaSettings();
            StairUiState = new StructuralStairUiState();
            ResultsTableSelection = new StructuralResultsTableSelection();
            Groups.Clear(); PointSprings.Clear(); LineSprings.Clear(); AreaSprings.Clear(); LinkProperties.Clear();
            CableDefinitions.Clear(); Soils.Clear(); Slabs.Clear(); Walls.Clear(); Footings.Clear();
            PileFoundations.Clear();
            ArchWallSections.Clear(); ShellArchElements.Clear(); ArchDoorTypes.Clear(); ArchWindowTypes.Clear(); ArchOpeningTypes.Clear();
            ShellArchDoors.Clear(); ShellArchWindows.Clear(); ShellArchOpenings.Clear(); ShellMeshElements.Clear(); JointMeshNodes.Clear(); SurfaceShellFaces.Clear(); SurfaceFrameFaces.Clear(); SurfaceArchWallFaces.Clear(); SurfaceStairFaces.Clear(); JointPlanPoints.Clear(); JointSecPoints.Clear(); ElevationViews.Clear();
            // ShearWallDesignSettings is reset in the same pass as the pier collection, so piers
            // and their design settings never outlive each other after a Clear.
            Jaezes.Clear(); Aamoods.Clear(); Strips.Clear(); StairSections.Clear(); Stairs.Clear(); RoofSections.Clear(); RoofElements.Clear(); SurfaceRoofFaces.Clear(); RailingTypes.Clear(); Railings.Clear(); ShearWallPiers.Clear(); ShearWallDesignSettings = new StructuralShearWallDesignSettings();
            Layers.Clear(); DisplayLevels.Clear(); Textures.Clear(); Schemes.Clear();
            GraphicLines.Clear(); GraphicLinesE.Clear();
            GraphicCircles.Clear(); GraphicCirclesE.Clear();
            GraphicArches.Clear(); GraphicArchesE.Clear();
            GraphicEllipses.Clear(); GraphicEllipsesE.Clear();
            GraphicArchEllipses.Clear(); GraphicArchEllipsesE.Clear();
            GraphicTexts.Clear(); GraphicTextsE.Clear();
            GraphicDimensions.Clear(); GraphicDimensionsE.Clear();
            GraphicRegions.Clear(); GraphicRegionsE.Clear();
            GraphicPolyLines.Clear(); GraphicPolyLinesE.Clear();
            GraphicBlocks.Clear();
            ReinforcementLinesG.Clear();
            DimensionStyles.Clear();
            // The viewport caches are cleared in both reset paths, since cached views would
            // otherwise describe geometry that no longer exists.
            PlanViewportCache.Clear(); ElevViewportCache.Clear();
            // Replacing the metadata last leaves IsDirty false and FileName empty after the reset.
            Metadata = new StructuralModelMetadata();
        }

        /// <summary>Clears only geometry collections needed for temporary (TMP) loads, preserving materials, sections, patterns, and other settings.</summary>
        public void ClearGeometryForTempOpen()
        {
            // Only placed geometry is emptied here. Materials, sections, stories, load patterns,
            // cases and combinations, groups, springs, link properties, cable definitions, soils,
            // slabs, walls, footings, arch and stair and roof sections, door, window and opening
            // types, railing types, shear wall piers, layers, display levels, textures, schemes,
            // every graphic collection, every settings object and the metadata all stay as they
            // are.
            Joints.Clear(); FrameElements.Clear(); LinkElements.Clear(); ShellElements.Clear();
            ShellArchElements.Clear(); ShellArchDoors.Clear(); ShellArchWindows.Clear(); ShellArchOpenings.Clear(); ShellMeshElements.Clear();
            JointMeshNodes.Clear(); SurfaceShellFaces.Clear(); SurfaceFrameFaces.Clear(); SurfaceArchWallFaces.Clear(); SurfaceStairFaces.Clear();
            // Grid lines and grid points are cleared here even though stories are kept, so the
            // loaded geometry must supply its own grid.
            JointPlanPoints.Clear(); JointSecPoints.Clear(); ElevationViews.Clear(); GridLines.Clear(); GridPoints.Clear();
            Jaezes.Clear(); Aamoods.Clear(); Strips.Clear(); Stairs.Clear(); RoofElements.Clear(); SurfaceRoofFaces.Clear(); Railings.Clear();
            // PileFoundations is cleared here while Footings is kept; a temporary open leaves
            // existing footings in place.
            PileFoundations.Clear();
            PlanViewportCache.Clear(); ElevViewportCache.Clear();
        }
    }

    /// <summary>
    /// A view whose points are stored as parallel arrays indexed by point position: PointX, PointY,
    /// PointZ, PointReal and PointName share one length at all times, and PointNumbers and GridLine
    /// are plain integer fields beside them.
    /// </summary>
    public class StructuralElevationView : IStructuralEntity
    {
        public int Index { get; set; }
        /// <summary>
        /// Makes the point arrays long enough for the requested size, growing all five arrays
        /// together so they stay the same length. It returns at once when the current length
        /// already exceeds required. Otherwise it asks ModelLimits for a new capacity, capped at
        /// 10000, and for the array length that capacity needs, then resizes each array.
        /// Array.Resize keeps the existing elements up to the new length.
        /// </summary>
        public void EnsurePointCapacity(int required)
        {
            // Accepts 0 through 10000; anything outside that range throws before any array is
            // touched, so a bad request never leaves the arrays half-resized.
            if (required < 0 || required > 10000)
                throw new System.ArgumentOutOfRangeException(nameof(required));
            // The comparison is strict: with the initial length of 257, a request of 256 returns
            // here, but a request of exactly 257 goes on to grow the arrays.
            if (required < PointX.Length) return;
            // With the initial 257-element arrays this gives 256, which is passed as the old
            // capacity when computing the new one.
            int oldIndexCapacity = PointX.Length - 1;
            // Example: for required 300 on fresh arrays, the call is NextCapacity(300, 256,
            // 10000), and the result then passes through RequiredArrayLength to give the new
            // length shared by all five arrays.
            int newCapacity = ModelLimits.NextCapacity(required, oldIndexCapacity, 10000);
            int newLength = ModelLimits.RequiredArrayLength(newCapacity);
            // All five arrays are resized to the same newLength; code that indexes one array by a
            // point position relies on the others being at least as long.
            System.Array.Resize(ref PointX, newLength);
            System.Array.Resize(ref PointY, newLength);
            System.Array.Resize(ref PointZ, newLength);
            System.Array.Resize(ref PointReal, newLength);
            System.Array.Resize(ref PointName, newLength);
        }
        /// <summary>
        /// Public fields, not properties, so EnsurePointCapacity can pass them by ref to
        /// Array.Resize; every array starts at 257 elements.
        /// </summary>
        public double[] PointX = new double[257], PointY = new double[257], PointZ = new double[257], PointReal = new double[257];
        public string[] PointName = new string[257];
        /// <summary>
        /// Stored separately from the array lengths; nothing in this class keeps it in step with
        /// the capacity.
        /// </summary>
        public int PointNumbers;
        public int GridLine;
    }

    /// <summary>
    /// File-level state for the model, replaced as a whole by Clear and kept by
    /// ClearGeometryForTempOpen.
    /// </summary>
    public class StructuralModelMetadata
    {
        public string FileName { get; set; } = string.Empty;
        /// <summary>
        /// Initialised from DateTime.UtcNow when the instance is created, so a fresh or cleared
        /// model carries the creation time until something else sets it.
        /// </summary>
        public System.DateTime LastModifiedUtc { get; set; } = System.DateTime.UtcNow;
        /// <summary>
        /// Defaults to false, so a model that was just constructed or cleared starts out not dirty.
        /// </summary>
        public bool IsDirty { get; set; }
        public int LegacySyncVersion { get; set; }
    }
}
