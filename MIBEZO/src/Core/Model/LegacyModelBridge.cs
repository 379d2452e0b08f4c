/*
 * Rebuilds the singleton structural model store from the static counters of the older element
 * classes, and also works the other way, pushing store counts back into those counters.
 * ImportFromLegacy first detaches the entity lists it decides to keep and snapshots tag,
 * survey-point and add-in data, then resets the store. It then goes through the entity kinds in a
 * fixed order: each kind either gets its kept list appended back or gets blank slots sized by its
 * static counter, and the surface-face collections are probed after every step. The store, the
 * static Number counters and a per-thread trail of probe results are the state these members
 * share. The Align and Export methods write store counts into counters and allocator capacities,
 * while the per-index Import, Compact and Export methods add, replace or remove one joint, frame
 * or shell and shift index references by a single compaction rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Holds no instance state. Everything it reads or writes lives in
    /// StructuralModelStore.Instance, in the static counter classes, or in the per-thread face-step
    /// dictionary below, so calls made from different paths see and change the same values.
    /// </summary>
    public static class LegacyModelBridge
    {
        /// <summary>
        /// The order of the steps matters. Every kept list is captured before store.Reset, and the
        /// side stores are restored right after it. The restore or import steps then run in a fixed
        /// sequence: materials and sections before joints and frames, load patterns before cases
        /// and combinations, stories and elevations near the end, and used faces last. Most restore
        /// steps append the kept entities and then set their static counter from the new count, so
        /// later readers see counters that match the store.
        /// </summary>
        public static void ImportFromLegacy()
        {
            StructuralModelStore store = StructuralModelStore.Instance;
            // Runs before anything is detached, so load entities beyond the static counters are
            // dropped first. For example, with Loads.Number at 3 and five patterns in the store,
            // patterns 5 and 4 are removed and only three can be preserved.
            TrimUnreservedLoadEntities(store.Model);
            // Frames have no import fallback. When this stays null, the Frames step below adds
            // nothing and the frame collection keeps whatever the reset left in it.
            List<StructuralFrameElement> preservedFrames = ShouldPreserveAuthoritativeFrames(store) ? DetachFrames(store.Model) : null;
            List<StructuralJoint> preservedJoints = ShouldPreserveJointAuthoring(store) ? DetachJoints(store.Model) : null;
            List<StructuralShellElement> preservedShells = ShouldPreserveAuthoritativeShells(store) ? DetachShells(store.Model) : null;
            // Sections and materials are kept whenever the store holds any, without checking
            // UseAsAuthoritativeSource. A non-authoritative store therefore still carries them
            // across the reset instead of getting blank slots.
            List<StructuralSection> preservedSections = ShouldPreserveAuthoritativeSections(store) ? DetachSections(store.Model) : null;
            List<StructuralMaterial> preservedMaterials = ShouldPreserveAuthoritativeMaterials(store) ? DetachMaterials(store.Model) : null;
            List<StructuralLoadPattern> preservedLoadPatterns = ShouldPreserveAuthoritativeLoadPatterns(store) ? DetachLoadPatterns(store.Model) : null;
            List<StructuralLoadCase> preservedLoadCases = ShouldPreserveAuthoritativeLoadCases(store) ? DetachLoadCases(store.Model) : null;
            List<StructuralLoadCombination> preservedLoadCombinations = ShouldPreserveAuthoritativeLoadCombinations(store) ? DetachLoadCombinations(store.Model) : null;
            // Reducible load factors are cloned rather than detached. The predicate needs only the
            // authoritative flag, so an authoritative store keeps its factors whatever their
            // values. A null source yields a fresh default object.
            StructuralReducibleLoadFactors preservedReducibleLoadFactors = ShouldPreserveReducibleLoadFactors(store) ? CloneReducibleLoadFactors(store.Model.ReducibleLoadFactors) : null;
            StructuralMassSourceSettings preservedMassSourceSettings = null;
            StructuralPushOverSettings preservedPushOverSettings = null;
            StructuralPDeltaSettings preservedPDeltaSettings = null;

            // The three analysis settings share one predicate. When the store is not
            // authoritative, all three stay null, and because none of them has an import fallback,
            // the model keeps whatever settings the reset produced.
            if (ShouldPreserveAnalysisSettings(store))
            {
                preservedMassSourceSettings = AnalysisSettingsStoreAccess.CloneMassSourceSettings(store.Model.MassSourceSettings);
                preservedPushOverSettings = AnalysisSettingsStoreAccess.ClonePushOverSettings(store.Model.PushOverSettings);
                preservedPDeltaSettings = AnalysisSettingsStoreAccess.ClonePDeltaSettings(store.Model.PDeltaSettings);
            }
            List<StructuralGridLine> preservedGridLines = ShouldPreserveAuthoritativeGridLines(store) ? DetachGridLines(store.Model) : null;
            List<StructuralGridPoint> preservedGridPoints = ShouldPreserveAuthoritativeGridPoints(store) ? DetachGridPoints(store.Model) : null;
            List<StructuralPointSpring> preservedPointSprings = ShouldPreserveAuthoritativePointSprings(store) ? DetachPointSprings(store.Model) : null;
            List<StructuralLineSpring> preservedLineSprings = ShouldPreserveAuthoritativeLineSprings(store) ? DetachLineSprings(store.Model) : null;
            List<StructuralAreaSpring> preservedAreaSprings = ShouldPreserveAuthoritativeAreaSprings(store) ? DetachAreaSprings(store.Model) : null;
            List<StructuralSoil> preservedSoils = ShouldPreserveAuthoritativeSoils(store) ? DetachSoils(store.Model) : null;
            List<StructuralSlab> preservedSlabs = ShouldPreserveAuthoritativeSlabs(store) ? DetachSlabs(store.Model) : null;
            List<StructuralWall> preservedWalls = ShouldPreserveAuthoritativeWalls(store) ? DetachWalls(store.Model) : null;
            List<StructuralFooting> preservedFootings = ShouldPreserveAuthoritativeFootings(store) ? DetachFootings(store.Model) : null;
            List<StructuralJaezElement> preservedJaezes = null;
            // The count check happens before compaction. If CompactEmptyJaezes leaves no entries,
            // an empty list is still preserved, and that non-null list makes the Jaezes step
            // restore nothing instead of calling ImportJaezes.
            if (ShouldPreserveAuthoritativeJaezes(store))
            {
                JaezAamoodStoreAccess.CompactEmptyJaezes();
                preservedJaezes = DetachJaezes(store.Model);
            }
            List<StructuralAamoodElement> preservedAamoods = null;
            // Same arrangement as for jaezes: compact first, then detach. A non-null but empty
            // result suppresses ImportAamoods.
            if (ShouldPreserveAuthoritativeAamoods(store))
            {
                JaezAamoodStoreAccess.CompactEmptyAamoods();
                preservedAamoods = DetachAamoods(store.Model);
            }
            List<StructuralStripElement> preservedStrips = ShouldPreserveAuthoritativeStrips(store) ? DetachStrips(store.Model) : null;
            List<StructuralStairSection> preservedStairSections = ShouldPreserveAuthoritativeStairSections(store) ? DetachStairSections(store.Model) : null;
            List<StructuralStairElement> preservedStairs = ShouldPreserveAuthoritativeStairs(store) ? DetachStairs(store.Model) : null;
            List<StructuralRoofSection> preservedRoofSections = ShouldPreserveAuthoritativeRoofSections(store) ? DetachRoofSections(store.Model) : null;
            List<StructuralRoofElement> preservedRoofs = ShouldPreserveAuthoritativeRoofs(store) ? DetachRoofs(store.Model) : null;
            List<StructuralRailingType> preservedRailingTypes = ShouldPreserveAuthoritativeRailingTypes(store) ? DetachRailingTypes(store.Model) : null;
            List<StructuralRailingElement> preservedRailings = ShouldPreserveAuthoritativeRailings(store) ? DetachRailings(store.Model) : null;
            List<StructuralLinkProperty> preservedLinkProperties = ShouldPreserveAuthoritativeLinkProperties(store) ? DetachLinkProperties(store.Model) : null;
            List<StructuralLinkElement> preservedLinkElements = ShouldPreserveAuthoritativeLinkElements(store) ? DetachLinkElements(store.Model) : null;
            List<StructuralCableDefinition> preservedCableDefinitions = ShouldPreserveAuthoritativeCableDefinitions(store) ? DetachCableDefinitions(store.Model) : null;
            List<StructuralPileFoundation> preservedPileFoundations = ShouldPreserveAuthoritativePileFoundations(store) ? DetachPileFoundations(store.Model) : null;
            List<StructuralShearWallPier> preservedPiers = null;
            StructuralShearWallDesignSettings preservedShearWallDesignSettings = null;
            if (ShouldPreserveAuthoritativeShearWallPiers(store))
            {
                preservedPiers = DetachShearWallPiers(store.Model);
                // The design settings are taken by reference, not cloned, and only together with
                // the piers. Without piers to preserve, they are not carried across.
                preservedShearWallDesignSettings = store.Model.ShearWallDesignSettings;
            }
            List<StructuralGroup> preservedGroups = ShouldPreserveAuthoritativeGroups(store) ? DetachGroups(store.Model) : null;
            List<StructuralLayer> preservedLayers = ShouldPreserveAuthoritativeLayers(store) ? DetachLayers(store.Model) : null;
            List<StructuralDisplayLevel> preservedDisplayLevels = ShouldPreserveAuthoritativeDisplayLevels(store) ? DetachDisplayLevels(store.Model) : null;
            List<StructuralTexture> preservedTextures = ShouldPreserveAuthoritativeTextures(store) ? DetachTextures(store.Model) : null;
            List<StructuralScheme> preservedSchemes = ShouldPreserveAuthoritativeSchemes(store) ? DetachSchemes(store.Model) : null;
            // Graphics depend only on the authoritative flag, with no count check. They are
            // captured as one snapshot holding every graphic collection, the dimension styles and
            // the reinforcement lines.
            GraphicsSnapshot preservedGraphics = store.UseAsAuthoritativeSource
                ? DetachGraphics(store.Model) : null;
            List<StructuralArchWallSection> preservedArchWalls = ShouldPreserveAuthoritativeArchWalls(store) ? DetachArchWalls(store.Model) : null;
            List<StructuralShellArchElement> preservedShellArch = ShouldPreserveAuthoritativeShellArch(store) ? DetachShellArch(store.Model) : null;
            List<StructuralArchDoorType> preservedArchDoorTypes = null;
            List<StructuralArchWindowType> preservedArchWindowTypes = null;
            List<StructuralArchOpeningType> preservedArchOpeningTypes = null;
            List<StructuralShellArchDoor> preservedShellArchDoors = null;
            List<StructuralShellArchWindow> preservedShellArchWindows = null;
            List<StructuralShellArchOpening> preservedShellArchOpenings = null;
            // The six door, window and opening collections are preserved as a unit. If any one of
            // them has entries, all six are detached, including the empty ones.
            if (ShouldPreserveAuthoritativeArchOpenings(store))
            {
                preservedArchDoorTypes = DetachArchDoorTypes(store.Model);
                preservedArchWindowTypes = DetachArchWindowTypes(store.Model);
                preservedArchOpeningTypes = DetachArchOpeningTypes(store.Model);
                preservedShellArchDoors = DetachShellArchDoors(store.Model);
                preservedShellArchWindows = DetachShellArchWindows(store.Model);
                preservedShellArchOpenings = DetachShellArchOpenings(store.Model);
            }
            List<StructuralStory> preservedStories = ShouldPreserveAuthoritativeStories(store) ? DetachStories(store.Model) : null;
            // Elevation views are copied straight into a new list instead of going through a
            // Detach helper, so null slots are not filtered out here. They are appended back one
            // by one after the stories.
            List<StructuralElevationView> preservedElevations = ShouldPreserveAuthoritativeElevations(store) ? new List<StructuralElevationView>(store.Model.ElevationViews.AsReadOnly()) : null;
            // Used faces are captured whatever the authoritative flag says, limited to the first
            // SurfaceFrame.Number entries. With SurfaceFrame.Number at 4 and six faces stored,
            // faces 1 to 4 are kept. A Number of zero or less yields null, which leaves the
            // collection alone on restore.
            List<StructuralSurfaceFrameFace> preservedFrameFaces = DetachUsedFaces(
                store.Model.SurfaceFrameFaces, SurfaceFrame.Number);
            List<StructuralSurfaceShellFace> preservedShellFaces = DetachUsedFaces(
                store.Model.SurfaceShellFaces, SurfaceShell.Number);
            List<StructuralSurfaceArchWallFace> preservedArchWallFaces = DetachUsedFaces(
                store.Model.SurfaceArchWallFaces, SurfaceArchWall.Number);
            List<StructuralSurfaceStairFace> preservedStairFaces = DetachUsedFaces(
                store.Model.SurfaceStairFaces, SurfaceStair.Number);
            List<StructuralSurfaceRoofFace> preservedRoofFaces = DetachUsedFaces(
                store.Model.SurfaceRoofFaces, SurfaceRoof.Number);
            // A null step clears the trail of first-filled steps, so the warnings in
            // RestoreUsedFaces only report what happened during this run.
            FaceStepProbe(store.Model, null);
            // Tags, survey points and add-in data are carried across the reset as snapshots.
            var preservedTags = ElementTagStore.Snapshot();
            var preservedSurveyPoints = SurveyPointStore.Snapshot();
            var preservedAddInData = AddInDataStore.Snapshot();
            // Everything the rebuild needs from the old store must be captured above this call.
            // After it, only the preserved locals and the static counters are read.
            store.Reset();
            // The side stores are restored immediately after the reset, before any entity is
            // appended.
            ElementTagStore.Restore(preservedTags);
            SurveyPointStore.Restore(preservedSurveyPoints);
            AddInDataStore.Restore(preservedAddInData);
            // Records any face collection that already holds entries straight after the reset,
            // labelled "Reset", before any import step can fill it.
            FaceStepProbe(store.Model, "Reset");
            // Each step follows the same pattern: a kept list is appended back, otherwise an
            // Import method reserves blank slots sized by the static counter as it stands at that
            // moment. Materials and sections go first so that later entity steps find them in
            // place.
            if (preservedMaterials != null)
                RestorePreservedMaterials(store.Model, preservedMaterials);
            else
                ImportMaterials(store.Model);
            FaceStepProbe(store.Model, "Materials");
            if (preservedSections != null)
                RestorePreservedSections(store.Model, preservedSections);
            else
                ImportSections(store.Model);
            FaceStepProbe(store.Model, "Sections");
            if (preservedJoints != null)
                RestorePreservedJoints(store.Model, preservedJoints);
            else
                ImportJoints(store.Model);
            FaceStepProbe(store.Model, "Joints");
            // No else branch here: when frames were not preserved, nothing is imported for them.
            if (preservedFrames != null)
                RestorePreservedFrames(store.Model, preservedFrames);
            FaceStepProbe(store.Model, "Frames");
            if (preservedShells != null)
                RestorePreservedShells(store.Model, preservedShells);
            else
                ImportShells(store.Model);
            FaceStepProbe(store.Model, "Shells");
            if (preservedLoadPatterns != null)
                RestorePreservedLoadPatterns(store.Model, preservedLoadPatterns);
            else
                ImportLoadPatterns(store.Model);
            FaceStepProbe(store.Model, "LoadPatterns");
            if (preservedLoadCases != null)
                RestorePreservedLoadCases(store.Model, preservedLoadCases);
            else
                ImportLoadCases(store.Model);
            FaceStepProbe(store.Model, "LoadCases");
            if (preservedLoadCombinations != null)
                RestorePreservedLoadCombinations(store.Model, preservedLoadCombinations);
            else
                ImportLoadCombinations(store.Model);
            FaceStepProbe(store.Model, "LoadCombinations");
            // The clone is assigned as it is. Otherwise a fresh default object replaces whatever
            // the reset left.
            if (preservedReducibleLoadFactors != null)
                store.Model.ReducibleLoadFactors = preservedReducibleLoadFactors;
            else
                ImportReducibleLoadFactors(store.Model);
            FaceStepProbe(store.Model, "ReducibleLoadFactors");
            // These three settings are only ever written back from the clones; when there is no
            // clone, no assignment happens.
            if (preservedMassSourceSettings != null)
                store.Model.MassSourceSettings = preservedMassSourceSettings;
            FaceStepProbe(store.Model, "MassSourceSettings");
            if (preservedPushOverSettings != null)
                store.Model.PushOverSettings = preservedPushOverSettings;
            FaceStepProbe(store.Model, "PushOverSettings");
            if (preservedPDeltaSettings != null)
                store.Model.PDeltaSettings = preservedPDeltaSettings;
            FaceStepProbe(store.Model, "PDeltaSettings");
            // Grid lines and grid points also raise the matching allocator capacity when restored.
            // Their fallback sizes come from LegacyGridLineSlotCount and LegacyGridPointSlotCount.
            if (preservedGridLines != null)
                RestorePreservedGridLines(store.Model, preservedGridLines);
            else
                ImportGridLines(store.Model);
            FaceStepProbe(store.Model, "GridLines");
            if (preservedGridPoints != null)
                RestorePreservedGridPoints(store.Model, preservedGridPoints);
            else
                ImportGridPoints(store.Model);
            FaceStepProbe(store.Model, "GridPoints");
            if (preservedPointSprings != null)
                RestorePreservedPointSprings(store.Model, preservedPointSprings);
            else
                ImportPointSprings(store.Model);
            FaceStepProbe(store.Model, "PointSprings");
            if (preservedLineSprings != null)
                RestorePreservedLineSprings(store.Model, preservedLineSprings);
            else
                ImportLineSprings(store.Model);
            FaceStepProbe(store.Model, "LineSprings");
            if (preservedAreaSprings != null)
                RestorePreservedAreaSprings(store.Model, preservedAreaSprings);
            else
                ImportAreaSprings(store.Model);
            FaceStepProbe(store.Model, "AreaSprings");
            if (preservedSoils != null)
                RestorePreservedSoils(store.Model, preservedSoils);
            else
                ImportSoils(store.Model);
            FaceStepProbe(store.Model, "Soils");
            if (preservedSlabs != null)
                RestorePreservedSlabs(store.Model, preservedSlabs);
            else
                ImportSlabs(store.Model);
            FaceStepProbe(store.Model, "Slabs");
            if (preservedWalls != null)
                RestorePreservedWalls(store.Model, preservedWalls);
            else
                ImportWalls(store.Model);
            FaceStepProbe(store.Model, "Walls");
            if (preservedFootings != null)
                RestorePreservedFootings(store.Model, preservedFootings);
            else
                ImportFootings(store.Model);
            FaceStepProbe(store.Model, "Footings");
            if (preservedJaezes != null)
                RestorePreservedJaezes(store.Model, preservedJaezes);
            else
                ImportJaezes(store.Model);
            FaceStepProbe(store.Model, "Jaezes");
            if (preservedAamoods != null)
                RestorePreservedAamoods(store.Model, preservedAamoods);
            else
                ImportAamoods(store.Model);
            FaceStepProbe(store.Model, "Aamoods");
            if (preservedStrips != null)
                RestorePreservedStrips(store.Model, preservedStrips);
            else
                ImportStrips(store.Model);
            FaceStepProbe(store.Model, "Strips");
            if (preservedStairSections != null)
                RestorePreservedStairSections(store.Model, preservedStairSections);
            else
                ImportStairSections(store.Model);
            FaceStepProbe(store.Model, "StairSections");
            if (preservedStairs != null)
                RestorePreservedStairs(store.Model, preservedStairs);
            else
                ImportStairs(store.Model);
            FaceStepProbe(store.Model, "Stairs");
            // From roof sections through pile foundations there is no import fallback, so a kind
            // that was not preserved adds nothing during this run.
            if (preservedRoofSections != null)
                RestorePreservedRoofSections(store.Model, preservedRoofSections);
            FaceStepProbe(store.Model, "RoofSections");
            if (preservedRoofs != null)
                RestorePreservedRoofs(store.Model, preservedRoofs);
            FaceStepProbe(store.Model, "Roofs");
            if (preservedRailingTypes != null)
                RestorePreservedRailingTypes(store.Model, preservedRailingTypes);
            FaceStepProbe(store.Model, "RailingTypes");
            if (preservedRailings != null)
                RestorePreservedRailings(store.Model, preservedRailings);
            FaceStepProbe(store.Model, "Railings");
            if (preservedLinkProperties != null)
                RestorePreservedLinkProperties(store.Model, preservedLinkProperties);
            FaceStepProbe(store.Model, "LinkProperties");
            if (preservedLinkElements != null)
                RestorePreservedLinkElements(store.Model, preservedLinkElements);
            FaceStepProbe(store.Model, "LinkElements");
            if (preservedCableDefinitions != null)
                RestorePreservedCableDefinitions(store.Model, preservedCableDefinitions);
            FaceStepProbe(store.Model, "CableDefinitions");
            if (preservedPileFoundations != null)
                RestorePreservedPileFoundations(store.Model, preservedPileFoundations);
            FaceStepProbe(store.Model, "PileFoundations");
            // The design settings are written back only when piers were restored and a non-null
            // value was captured with them.
            if (preservedPiers != null)
            {
                RestorePreservedShearWallPiers(store.Model, preservedPiers);
                if (preservedShearWallDesignSettings != null)
                    store.Model.ShearWallDesignSettings = preservedShearWallDesignSettings;
            }
            FaceStepProbe(store.Model, "ShearWallPiers");
            if (preservedGroups != null)
                RestorePreservedGroups(store.Model, preservedGroups);
            else
                ImportGroups(store.Model);
            FaceStepProbe(store.Model, "Groups");
            if (preservedLayers != null)
                RestorePreservedLayers(store.Model, preservedLayers);
            else
                ImportLayers(store.Model);
            FaceStepProbe(store.Model, "Layers");
            if (preservedDisplayLevels != null)
                RestorePreservedDisplayLevels(store.Model, preservedDisplayLevels);
            else
                ImportDisplayLevels(store.Model);
            FaceStepProbe(store.Model, "DisplayLevels");
            if (preservedTextures != null)
                RestorePreservedTextures(store.Model, preservedTextures);
            else
                ImportTextures(store.Model);
            FaceStepProbe(store.Model, "Textures");
            if (preservedSchemes != null)
                RestorePreservedSchemes(store.Model, preservedSchemes);
            else
                ImportSchemes(store.Model);
            FaceStepProbe(store.Model, "Schemes");
            // Graphic collections get no counter update here. Their static counters are written
            // only by AlignAllLegacyCountersFromStore.
            if (preservedGraphics != null)
                RestoreGraphics(store.Model, preservedGraphics);
            FaceStepProbe(store.Model, "Graphics");
            if (preservedArchWalls != null)
                RestorePreservedArchWalls(store.Model, preservedArchWalls);
            FaceStepProbe(store.Model, "ArchWalls");
            if (preservedShellArch != null)
                RestorePreservedShellArch(store.Model, preservedShellArch);
            FaceStepProbe(store.Model, "ShellArch");
            if (preservedArchDoorTypes != null)
                RestorePreservedArchDoorTypes(store.Model, preservedArchDoorTypes);
            FaceStepProbe(store.Model, "ArchDoorTypes");
            if (preservedArchWindowTypes != null)
                RestorePreservedArchWindowTypes(store.Model, preservedArchWindowTypes);
            FaceStepProbe(store.Model, "ArchWindowTypes");
            if (preservedArchOpeningTypes != null)
                RestorePreservedArchOpeningTypes(store.Model, preservedArchOpeningTypes);
            FaceStepProbe(store.Model, "ArchOpeningTypes");
            if (preservedShellArchDoors != null)
                RestorePreservedShellArchDoors(store.Model, preservedShellArchDoors);
            FaceStepProbe(store.Model, "ShellArchDoors");
            if (preservedShellArchWindows != null)
                RestorePreservedShellArchWindows(store.Model, preservedShellArchWindows);
            FaceStepProbe(store.Model, "ShellArchWindows");
            if (preservedShellArchOpenings != null)
                RestorePreservedShellArchOpenings(store.Model, preservedShellArchOpenings);
            FaceStepProbe(store.Model, "ShellArchOpenings");
            // Stories come after all element steps. The fallback sizes story capacity from
            // Myglobals.StoryNumbers instead of adding blank entries itself.
            if (preservedStories != null)
                RestorePreservedStories(store.Model, preservedStories);
            else
                ImportStories(store.Model);
            FaceStepProbe(store.Model, "Stories");
            // Elevations are appended directly, and nothing here updates Myglobals.elevNumbers;
            // AlignAllLegacyCountersFromStore sets it from the store count.
            if (preservedElevations != null)
            {
                foreach (StructuralElevationView elevation in preservedElevations)
                    store.Model.ElevationViews.Add(elevation);
            }
            FaceStepProbe(store.Model, "Elevations");
            // Used faces are put back last, so every earlier probe step is already in the trail
            // when RestoreUsedFaces warns about a collection that was filled. Each lambda writes
            // the resulting count into the matching SurfaceX.Number counter.
            RestoreUsedFaces(store.Model.SurfaceFrameFaces, preservedFrameFaces, (int n) => { SurfaceFrame.Number = n; });
            RestoreUsedFaces(store.Model.SurfaceShellFaces, preservedShellFaces, (int n) => { SurfaceShell.Number = n; });
            RestoreUsedFaces(store.Model.SurfaceArchWallFaces, preservedArchWallFaces, (int n) => { SurfaceArchWall.Number = n; });
            RestoreUsedFaces(store.Model.SurfaceStairFaces, preservedStairFaces, (int n) => { SurfaceStair.Number = n; });
            RestoreUsedFaces(store.Model.SurfaceRoofFaces, preservedRoofFaces, (int n) => { SurfaceRoof.Number = n; });
            // Incremented once per completed import. ExportToLegacy bumps the same value, so
            // readers can tell that a new synchronisation happened.
            store.Model.Metadata.LegacySyncVersion++;
        }

        /// <summary>
        /// All the predicates below return false for a null store. Most also require
        /// UseAsAuthoritativeSource and a non-empty collection, so an empty collection is not
        /// preserved.
        /// </summary>
        private static bool ShouldPreserveAuthoritativeFrames(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.FrameElements.Count > 0;
        private static bool ShouldPreserveAuthoritativeShells(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.ShellElements.Count > 0;
        /// <summary>
        /// Sections, materials and stories skip the authoritative check; only a null store or an
        /// empty collection stops them.
        /// </summary>
        private static bool ShouldPreserveAuthoritativeSections(StructuralModelStore store) => store != null && store.Model.Sections.Count > 0;
        private static bool ShouldPreserveAuthoritativeMaterials(StructuralModelStore store) => store != null && store.Model.Materials.Count > 0;
        private static bool ShouldPreserveAuthoritativeLoadPatterns(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LoadPatterns.Count > 0;
        private static bool ShouldPreserveAuthoritativeLoadCases(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LoadCases.Count > 0;
        private static bool ShouldPreserveAuthoritativeLoadCombinations(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LoadCombinations.Count > 0;
        /// <summary>
        /// No count check: an authoritative store keeps its factors whatever they hold.
        /// </summary>
        private static bool ShouldPreserveReducibleLoadFactors(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource;

        private static bool ShouldPreserveAnalysisSettings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource;

        private static bool ShouldPreserveAuthoritativeGridLines(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.GridLines.Count > 0;
        private static bool ShouldPreserveAuthoritativeGridPoints(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.GridPoints.Count > 0;
        private static bool ShouldPreserveAuthoritativePointSprings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.PointSprings.Count > 0;
        private static bool ShouldPreserveAuthoritativeLineSprings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LineSprings.Count > 0;
        private static bool ShouldPreserveAuthoritativeAreaSprings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.AreaSprings.Count > 0;
        private static bool ShouldPreserveAuthoritativeSoils(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Soils.Count > 0;
        private static bool ShouldPreserveAuthoritativeSlabs(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Slabs.Count > 0;
        private static bool ShouldPreserveAuthoritativeWalls(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Walls.Count > 0;
        private static bool ShouldPreserveAuthoritativeFootings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Footings.Count > 0;
        private static bool ShouldPreserveAuthoritativeJaezes(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Jaezes.Count > 0;
        private static bool ShouldPreserveAuthoritativeAamoods(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Aamoods.Count > 0;
        private static bool ShouldPreserveAuthoritativeStrips(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Strips.Count > 0;
        private static bool ShouldPreserveAuthoritativeStairSections(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.StairSections.Count > 0;
        private static bool ShouldPreserveAuthoritativeStairs(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Stairs.Count > 0;
        private static bool ShouldPreserveAuthoritativeRoofSections(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.RoofSections.Count > 0;
        private static bool ShouldPreserveAuthoritativeRoofs(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.RoofElements.Count > 0;
        private static bool ShouldPreserveAuthoritativeRailingTypes(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.RailingTypes.Count > 0;
        private static bool ShouldPreserveAuthoritativeRailings(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Railings.Count > 0;
        private static bool ShouldPreserveAuthoritativeLinkProperties(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LinkProperties.Count > 0;
        private static bool ShouldPreserveAuthoritativeCableDefinitions(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.CableDefinitions.Count > 0;
        private static bool ShouldPreserveAuthoritativePileFoundations(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.PileFoundations.Count > 0;
        private static bool ShouldPreserveAuthoritativeLinkElements(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.LinkElements.Count > 0;
        private static bool ShouldPreserveAuthoritativeShearWallPiers(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.ShearWallPiers.Count > 0;
        private static bool ShouldPreserveAuthoritativeElevations(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.ElevationViews.Count > 0;
        private static bool ShouldPreserveAuthoritativeGroups(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Groups.Count > 0;
        private static bool ShouldPreserveAuthoritativeLayers(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Layers.Count > 0;
        private static bool ShouldPreserveAuthoritativeDisplayLevels(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.DisplayLevels.Count > 0;
        private static bool ShouldPreserveAuthoritativeTextures(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Textures.Count > 0;
        private static bool ShouldPreserveAuthoritativeSchemes(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.Schemes.Count > 0;
        private static bool ShouldPreserveAuthoritativeArchWalls(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.ArchWallSections.Count > 0;
        private static bool ShouldPreserveAuthoritativeShellArch(StructuralModelStore store) => store != null && store.UseAsAuthoritativeSource && store.Model.ShellArchElements.Count > 0;
        /// <summary>
        /// Returns true when any of the six collections has entries, and ImportFromLegacy then
        /// detaches all six together.
        /// </summary>
        private static bool ShouldPreserveAuthoritativeArchOpenings(StructuralModelStore store)
        {
            if (store == null || !store.UseAsAuthoritativeSource) return false;
            StructuralModel model = store.Model;
            return model.ArchDoorTypes.Count > 0 || model.ArchWindowTypes.Count > 0 ||
                   model.ArchOpeningTypes.Count > 0 || model.ShellArchDoors.Count > 0 ||
                   model.ShellArchWindows.Count > 0 || model.ShellArchOpenings.Count > 0;
        }
        private static bool ShouldPreserveAuthoritativeStories(StructuralModelStore store) => store != null && store.Model.Stories.Count > 0;

        /// <summary>
        /// Walks slots 1 to Count with TryGet and skips slots that are missing or null, so the list
        /// can be shorter than Count. The entries are the same object references as in the store,
        /// not copies. The same pattern repeats in every Detach method below.
        /// </summary>
        private static List<StructuralMaterial> DetachMaterials(StructuralModel model)
        {
            List<StructuralMaterial> materials = new List<StructuralMaterial>(model.Materials.Count);
            for (int index = 1; index <= model.Materials.Count; index++)
            {
                StructuralMaterial material;
                if (model.Materials.TryGet(index, out material) && material != null)
                    materials.Add(material);
            }
            return materials;
        }

        /// <summary>
        /// Appends in list order without touching Index. Material.Number is then set from the whole
        /// collection count, which includes anything present before the append.
        /// </summary>
        private static void RestorePreservedMaterials(StructuralModel model, List<StructuralMaterial> materials)
        {
            foreach (StructuralMaterial material in materials)
                model.Materials.Add(material);
            Material.Number = model.Materials.Count;
        }

        private static List<StructuralSection> DetachSections(StructuralModel model)
        {
            List<StructuralSection> sections = new List<StructuralSection>(model.Sections.Count);
            for (int index = 1; index <= model.Sections.Count; index++)
            {
                StructuralSection section;
                if (model.Sections.TryGet(index, out section) && section != null)
                    sections.Add(section);
            }
            return sections;
        }

        /// <summary>
        /// Same as materials: append in order, no renumbering, then Section.Number from the count.
        /// </summary>
        private static void RestorePreservedSections(StructuralModel model, List<StructuralSection> sections)
        {
            foreach (StructuralSection section in sections)
                model.Sections.Add(section);
            Section.Number = model.Sections.Count;
        }

        private static bool ShouldPreserveJointAuthoring(StructuralModelStore store)
        {
            return store != null && store.UseAsAuthoritativeSource && store.Model.Joints.Count > 0;
        }

        private static List<StructuralJoint> DetachJoints(StructuralModel model)
        {
            List<StructuralJoint> joints = new List<StructuralJoint>(model.Joints.Count);
            for (int index = 1; index <= model.Joints.Count; index++)
            {
                StructuralJoint joint;
                if (model.Joints.TryGet(index, out joint) && joint != null)
                    joints.Add(joint);
            }
            return joints;
        }

        /// <summary>
        /// Unlike most restores, joints are renumbered from 1 in list order, skipping nulls.
        /// Detached joints whose Index values were 2, 5 and 9 come back as 1, 2 and 3, and
        /// Joint.Number becomes the store count.
        /// </summary>
        private static void RestorePreservedJoints(StructuralModel model, List<StructuralJoint> joints)
        {
            int nextIndex = 1;
            foreach (StructuralJoint joint in joints)
            {
                if (joint == null)
                    continue;

                joint.Index = nextIndex++;
                model.Joints.Add(joint);
            }
            Joint.Number = model.Joints.Count;
        }

        /// <summary>
        /// Returns null rather than an empty list whenever nothing usable is found: a null source,
        /// a used count of zero or less, or no non-null face in range. RestoreUsedFaces treats null
        /// as "leave the collection unchanged".
        /// </summary>
        private static List<T> DetachUsedFaces<T>(IndexedEntityCollection<T> source, int usedNumber)
            where T : class, IStructuralEntity
        {
            if (source == null || usedNumber <= 0) return null;
            // Clamp to the used range so a stale tail never survives the detach. TryGet is 1-based and skips empty slots.
            int take = Math.Min(usedNumber, source.Count);
            if (take <= 0) return null;
            List<T> faces = new List<T>(take);
            // For usedNumber 3 over a collection of five with slot 2 empty, this yields the faces
            // from slots 1 and 3; slots 4 and 5 are dropped.
            for (int i = 1; i <= take; i++)
                if (source.TryGet(i, out T f) && f != null) faces.Add(f);
            return faces.Count == 0 ? null : faces;
        }

        // Logs face collections that were already filled before the restore, so unexpected content
        // is visible before the write.
        private static readonly object _restoreUsedFacesLogLock = new object();

        /// <summary>
        /// Appends one line per call to _restoreusedfaces.log under a root folder found at run
        /// time. The lock serialises appends from threads in this process. The outer catch swallows
        /// every exception, so a missing folder or a locked file does not interrupt the import that
        /// called it.
        /// </summary>
        private static void WriteRestoreUsedFacesLog(
            string type, int count, int preserved, string step, string msg)
        {
            try
            {
                // AMS_ROOT is used when it is set and names an existing folder; otherwise the
                // search below runs.
                string amsRoot = Environment.GetEnvironmentVariable("AMS_ROOT");
                if (string.IsNullOrEmpty(amsRoot) || !Directory.Exists(amsRoot))
                {
                    // Fall back to walking up from the application folder for the project file.
                    amsRoot = null;
                    // Walks up from the application folder to the first ancestor that holds
                    // MIBEZO\MIBEZO.csproj. If none is found, the log goes in the application
                    // folder itself.
                    for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                        if (File.Exists(Path.Combine(d.FullName, "MIBEZO", "MIBEZO.csproj")))
                        {
                            amsRoot = d.FullName;
                            break;
                        }
                    if (amsRoot == null) amsRoot = AppDomain.CurrentDomain.BaseDirectory;
                }
                string fileName = null;
                // Read inside its own try, so a failure fetching the file name only makes the line
                // say "(unknown)" instead of dropping the whole entry.
                try
                {
                    fileName = Myglobals.TheFileName;
                }
                catch { }
                // Produces one pipe-separated line such as "... | type=StructuralSurfaceShellFace
                // | count=2 | preserved=null | step=Shells (count=2) | message". A preserved value
                // below zero is printed as null, matching the -1 that callers pass when nothing
                // was preserved.
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz") +
                              " | file=" + (fileName ?? "(unknown)") +
                              " | type=" + type +
                              " | count=" + count +
                              " | preserved=" + (preserved < 0 ? "null" : preserved.ToString()) +
                              " | step=" + step +
                              " | " + msg + Environment.NewLine;
                lock (_restoreUsedFacesLogLock)
                {
                    // UTF8Encoding(true) requests a byte order mark, which is written only when
                    // appending to an empty or new file.
                    File.AppendAllText(Path.Combine(amsRoot, "_restoreusedfaces.log"), line, new UTF8Encoding(true));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts the captured used faces back into a collection after the rebuild. If the
        /// destination already has entries, a warning naming the first probe step that filled it
        /// goes to three places: the project-file guard log, Trace and the local log file. A null
        /// preserved list then leaves the destination alone. Otherwise the destination is cleared,
        /// refilled with indices renumbered from 1, and the used counter is set to the new count.
        /// </summary>
        private static void RestoreUsedFaces<T>(
            IndexedEntityCollection<T> dest,
            List<T> preserved,
            Action<int> setUsedNumber)
            where T : class, IStructuralEntity
        {
            if (dest == null) return;
            if (dest.Count > 0)
            {
                string gotStep;
                // A type missing from the trail means no probe saw the collection filled during
                // this run, so the warning says that instead of naming a step.
                if (!_faceStepFirstFilled.TryGetValue(typeof(T).Name, out gotStep))
                    gotStep = "(unknown: not seen by the step probe)";
                // For three entries and no preserved list, the message ends "destination already
                // had 3 entries before the restore (first filled after step 'Shells (count=3)');
                // preserved=null; left unchanged."
                string msg = "LegacyModelBridge.RestoreUsedFaces: " + typeof(T).Name +
                             " destination already had " + dest.Count + " entr" +
                             (dest.Count == 1 ? "y" : "ies") +
                             " before the restore (first filled after step '" + gotStep + "'); preserved=" +
                             (preserved == null ? "null" : preserved.Count.ToString()) +
                             (preserved == null ? "; left unchanged." : "; replaced.");
                AmsProjectFileGuard.Log(msg);
                Trace.TraceWarning(msg);
                WriteRestoreUsedFacesLog(typeof(T).Name, dest.Count, preserved == null ? -1 : preserved.Count,
                    gotStep, msg);
            }
            if (preserved == null) return;
            // Clearing first means only the preserved faces survive. For example, four faces left
            // by an import step are discarded before the two preserved ones are added.
            dest.Clear();
            int nextIndex = 1;
            foreach (T face in preserved)
            {
                if (face == null) continue;
                face.Index = nextIndex++;
                dest.Add(face);
            }
            // With preserved faces at Index 3 and 7, the collection ends up holding them as 1 and
            // 2, and the lambda sets SurfaceX.Number to 2.
            if (setUsedNumber != null) setUsedNumber(dest.Count);
        }

        // Per face type, the first import step after which the collection held entries.
        [ThreadStatic] private static Dictionary<string, string> _faceStepFirstFilledTs;

        /// <summary>
        /// The backing field is ThreadStatic, and a field initialiser would run on only one thread,
        /// so this property creates the dictionary lazily on first use in each thread. The trail of
        /// one import run is therefore not seen by an import running on another thread.
        /// </summary>
        private static Dictionary<string, string> _faceStepFirstFilled
            => _faceStepFirstFilledTs ?? (_faceStepFirstFilledTs = new Dictionary<string, string>());

        // Wipes the trail at the start of each ImportFromLegacy and records, after every import step,
        // the first step after which each face collection already has entries.
        private static void FaceStepProbe(StructuralModel m, string step)
        {
            // A null step is the reset signal sent at the start of ImportFromLegacy. Any non-null
            // step is noted for all five surface-face collections.
            if (step == null) { _faceStepFirstFilled.Clear(); return; }
            FaceStepNote(m.SurfaceFrameFaces, step);
            FaceStepNote(m.SurfaceShellFaces, step);
            FaceStepNote(m.SurfaceArchWallFaces, step);
            FaceStepNote(m.SurfaceStairFaces, step);
            FaceStepNote(m.SurfaceRoofFaces, step);
        }

        private static void FaceStepNote<T>(IndexedEntityCollection<T> c, string step)
            where T : class, IStructuralEntity
        {
            // Only the first step is stored per type name; later steps with more entries do not
            // overwrite it. A stored value reads like "Shells (count=12)".
            if (c != null && c.Count > 0 && !_faceStepFirstFilled.ContainsKey(typeof(T).Name))
                _faceStepFirstFilled[typeof(T).Name] = step + " (count=" + c.Count + ")";
        }

        /// <summary>
        /// Frames are detached like materials, but their restore below renumbers them.
        /// </summary>
        private static List<StructuralFrameElement> DetachFrames(StructuralModel model)
        {
            List<StructuralFrameElement> frames = new List<StructuralFrameElement>(model.FrameElements.Count);
            for (int index = 1; index <= model.FrameElements.Count; index++)
            {
                StructuralFrameElement frame;
                if (model.FrameElements.TryGet(index, out frame) && frame != null)
                    frames.Add(frame);
            }
            return frames;
        }

        /// <summary>
        /// Renumbers Index from 1 in list order, skipping nulls, then sets Frame.Number. A list
        /// with Index values 4 and 6 comes back as 1 and 2.
        /// </summary>
        private static void RestorePreservedFrames(StructuralModel model, List<StructuralFrameElement> frames)
        {
            int nextIndex = 1;
            foreach (StructuralFrameElement frame in frames)
            {
                if (frame == null)
                    continue;
                frame.Index = nextIndex++;
                model.FrameElements.Add(frame);
            }
            Frame.Number = model.FrameElements.Count;
        }

        private static List<StructuralShellElement> DetachShells(StructuralModel model)
        {
            List<StructuralShellElement> shells = new List<StructuralShellElement>(model.ShellElements.Count);
            for (int index = 1; index <= model.ShellElements.Count; index++)
            {
                StructuralShellElement shell;
                if (model.ShellElements.TryGet(index, out shell) && shell != null)
                    shells.Add(shell);
            }
            return shells;
        }

        /// <summary>
        /// Same renumbering as frames, with Shell.Number set from the store count.
        /// </summary>
        private static void RestorePreservedShells(StructuralModel model, List<StructuralShellElement> shells)
        {
            int nextIndex = 1;
            foreach (StructuralShellElement shell in shells)
            {
                if (shell == null)
                    continue;
                shell.Index = nextIndex++;
                model.ShellElements.Add(shell);
            }
            Shell.Number = model.ShellElements.Count;
        }

        /// <summary>
        /// Removes entries from the end while a collection holds more than its static counter
        /// allows; RemoveAt(Count) removes the last 1-based slot. With LoadsCase.Number at 2 and
        /// four cases, case 4 and then case 3 are removed.
        /// </summary>
        private static void TrimUnreservedLoadEntities(StructuralModel model)
        {
            while (model.LoadPatterns.Count > Loads.Number)
                model.LoadPatterns.RemoveAt(model.LoadPatterns.Count);
            while (model.LoadCases.Count > LoadsCase.Number)
                model.LoadCases.RemoveAt(model.LoadCases.Count);
            while (model.LoadCombinations.Count > LoadsCombination.Number)
                model.LoadCombinations.RemoveAt(model.LoadCombinations.Count);
        }

        private static List<StructuralLoadPattern> DetachLoadPatterns(StructuralModel model)
        {
            List<StructuralLoadPattern> patterns = new List<StructuralLoadPattern>(model.LoadPatterns.Count);
            for (int index = 1; index <= model.LoadPatterns.Count; index++)
            {
                StructuralLoadPattern pattern;
                if (model.LoadPatterns.TryGet(index, out pattern) && pattern != null)
                    patterns.Add(pattern);
            }
            return patterns;
        }

        /// <summary>
        /// Appends without renumbering. Loads.Number then follows the store count, so the counter
        /// that TrimUnreservedLoadEntities compares against matches on the next run.
        /// </summary>
        private static void RestorePreservedLoadPatterns(StructuralModel model, List<StructuralLoadPattern> patterns)
        {
            foreach (StructuralLoadPattern pattern in patterns)
                model.LoadPatterns.Add(pattern);
            Loads.Number = model.LoadPatterns.Count;
        }

        private static List<StructuralLoadCase> DetachLoadCases(StructuralModel model)
        {
            List<StructuralLoadCase> cases = new List<StructuralLoadCase>(model.LoadCases.Count);
            for (int index = 1; index <= model.LoadCases.Count; index++)
            {
                StructuralLoadCase loadCase;
                if (model.LoadCases.TryGet(index, out loadCase) && loadCase != null)
                    cases.Add(loadCase);
            }
            return cases;
        }

        /// <summary>
        /// Same as load patterns, writing LoadsCase.Number.
        /// </summary>
        private static void RestorePreservedLoadCases(StructuralModel model, List<StructuralLoadCase> cases)
        {
            foreach (StructuralLoadCase loadCase in cases)
                model.LoadCases.Add(loadCase);
            LoadsCase.Number = model.LoadCases.Count;
        }

        private static List<StructuralLoadCombination> DetachLoadCombinations(StructuralModel model)
        {
            List<StructuralLoadCombination> combinations = new List<StructuralLoadCombination>(model.LoadCombinations.Count);
            for (int index = 1; index <= model.LoadCombinations.Count; index++)
            {
                StructuralLoadCombination combination;
                if (model.LoadCombinations.TryGet(index, out combination) && combination != null)
                    combinations.Add(combination);
            }
            return combinations;
        }

        /// <summary>
        /// Same again, writing LoadsCombination.Number.
        /// </summary>
        private static void RestorePreservedLoadCombinations(StructuralModel model, List<StructuralLoadCombination> combinations)
        {
            foreach (StructuralLoadCombination combination in combinations)
                model.LoadCombinations.Add(combination);
            LoadsCombination.Number = model.LoadCombinations.Count;
        }

        /// <summary>
        /// Copies Reducible, AxialOnly and FactoredNumbers by assignment and the two arrays slot by
        /// slot into a new object. A null source gives a fresh default object instead.
        /// </summary>
        private static StructuralReducibleLoadFactors CloneReducibleLoadFactors(StructuralReducibleLoadFactors source)
        {
            if (source == null)
                return new StructuralReducibleLoadFactors();

            StructuralReducibleLoadFactors clone = new StructuralReducibleLoadFactors
            {
                Reducible = source.Reducible,
                AxialOnly = source.AxialOnly,
                FactoredNumbers = source.FactoredNumbers
            };
            // Covers indices 0 through 100, which is 101 slots of Factor and StoryIn, so both
            // arrays on the source and on the new object need at least 101 elements.
            for (int index = 0; index <= 100; index++)
            {
                clone.Factor[index] = source.Factor[index];
                clone.StoryIn[index] = source.StoryIn[index];
            }
            return clone;
        }

        // ---------- Point springs / line springs / area springs ----------

        private static List<StructuralPointSpring> DetachPointSprings(StructuralModel model)
        {
            // Same walk as the other Detach methods: slots 1 to Count, skipping missing or null
            // entries.
            List<StructuralPointSpring> springs = new List<StructuralPointSpring>(model.PointSprings.Count);
            for (int index = 1; index <= model.PointSprings.Count; index++)
            {
                StructuralPointSpring spring;
                if (model.PointSprings.TryGet(index, out spring) && spring != null)
                    springs.Add(spring);
            }
            return springs;
        }

        /// <summary>
        /// Point, line and area springs are appended without renumbering, and each restore writes
        /// its own counter from the count.
        /// </summary>
        private static void RestorePreservedPointSprings(StructuralModel model, List<StructuralPointSpring> springs)
        {
            foreach (StructuralPointSpring spring in springs)
                model.PointSprings.Add(spring);
            PointSpring.Number = model.PointSprings.Count;
        }

        private static List<StructuralLineSpring> DetachLineSprings(StructuralModel model)
        {
            List<StructuralLineSpring> springs = new List<StructuralLineSpring>(model.LineSprings.Count);
            for (int index = 1; index <= model.LineSprings.Count; index++)
            {
                StructuralLineSpring spring;
                if (model.LineSprings.TryGet(index, out spring) && spring != null)
                    springs.Add(spring);
            }
            return springs;
        }

        private static void RestorePreservedLineSprings(StructuralModel model, List<StructuralLineSpring> springs)
        {
            foreach (StructuralLineSpring spring in springs)
                model.LineSprings.Add(spring);
            LineSpring.Number = model.LineSprings.Count;
        }

        private static List<StructuralAreaSpring> DetachAreaSprings(StructuralModel model)
        {
            List<StructuralAreaSpring> springs = new List<StructuralAreaSpring>(model.AreaSprings.Count);
            for (int index = 1; index <= model.AreaSprings.Count; index++)
            {
                StructuralAreaSpring spring;
                if (model.AreaSprings.TryGet(index, out spring) && spring != null)
                    springs.Add(spring);
            }
            return springs;
        }

        private static void RestorePreservedAreaSprings(StructuralModel model, List<StructuralAreaSpring> springs)
        {
            foreach (StructuralAreaSpring spring in springs)
                model.AreaSprings.Add(spring);
            AreaSpring.Number = model.AreaSprings.Count;
        }

        // ---------- Soils ----------

        private static List<StructuralSoil> DetachSoils(StructuralModel model)
        {
            // Soils follow the plain pattern: detach by TryGet, append back, then set Soil.Number
            // from the count.
            List<StructuralSoil> soils = new List<StructuralSoil>(model.Soils.Count);
            for (int index = 1; index <= model.Soils.Count; index++)
            {
                StructuralSoil soil;
                if (model.Soils.TryGet(index, out soil) && soil != null)
                    soils.Add(soil);
            }
            return soils;
        }

        private static void RestorePreservedSoils(StructuralModel model, List<StructuralSoil> soils)
        {
            foreach (StructuralSoil soil in soils)
                model.Soils.Add(soil);
            Soil.Number = model.Soils.Count;
        }

        // ---------- Slabs / walls ----------

        private static List<StructuralSlab> DetachSlabs(StructuralModel model)
        {
            // Slabs and walls use the plain pattern. Their import fallbacks reserve Slab.Number
            // and Wall.Number blank slots.
            List<StructuralSlab> slabs = new List<StructuralSlab>(model.Slabs.Count);
            for (int index = 1; index <= model.Slabs.Count; index++)
            {
                StructuralSlab slab;
                if (model.Slabs.TryGet(index, out slab) && slab != null)
                    slabs.Add(slab);
            }
            return slabs;
        }

        private static void RestorePreservedSlabs(StructuralModel model, List<StructuralSlab> slabs)
        {
            foreach (StructuralSlab slab in slabs)
                model.Slabs.Add(slab);
            Slab.Number = model.Slabs.Count;
        }

        private static List<StructuralWall> DetachWalls(StructuralModel model)
        {
            List<StructuralWall> walls = new List<StructuralWall>(model.Walls.Count);
            for (int index = 1; index <= model.Walls.Count; index++)
            {
                StructuralWall wall;
                if (model.Walls.TryGet(index, out wall) && wall != null)
                    walls.Add(wall);
            }
            return walls;
        }

        private static void RestorePreservedWalls(StructuralModel model, List<StructuralWall> walls)
        {
            foreach (StructuralWall wall in walls)
                model.Walls.Add(wall);
            Wall.Number = model.Walls.Count;
        }

        // ---------- Footings / jaezes / aamoods / strips ----------

        private static List<StructuralFooting> DetachFootings(StructuralModel model)
        {
            // Footings, jaezes and strips use the plain pattern; RestorePreservedFootings writes
            // Footing.Number.
            List<StructuralFooting> footings = new List<StructuralFooting>(model.Footings.Count);
            for (int index = 1; index <= model.Footings.Count; index++)
            {
                StructuralFooting footing;
                if (model.Footings.TryGet(index, out footing) && footing != null)
                    footings.Add(footing);
            }
            return footings;
        }

        private static void RestorePreservedFootings(StructuralModel model, List<StructuralFooting> footings)
        {
            foreach (StructuralFooting footing in footings)
                model.Footings.Add(footing);
            Footing.Number = model.Footings.Count;
        }

        private static List<StructuralJaezElement> DetachJaezes(StructuralModel model)
        {
            List<StructuralJaezElement> jaezes = new List<StructuralJaezElement>(model.Jaezes.Count);
            for (int index = 1; index <= model.Jaezes.Count; index++)
            {
                StructuralJaezElement jaez;
                if (model.Jaezes.TryGet(index, out jaez) && jaez != null)
                    jaezes.Add(jaez);
            }
            return jaezes;
        }

        private static void RestorePreservedJaezes(StructuralModel model, List<StructuralJaezElement> jaezes)
        {
            foreach (StructuralJaezElement jaez in jaezes)
                model.Jaezes.Add(jaez);
            // Jaez.Number reflects the list that was detached after CompactEmptyJaezes ran.
            Jaez.Number = model.Jaezes.Count;
        }

        private static List<StructuralStripElement> DetachStrips(StructuralModel model)
        {
            List<StructuralStripElement> strips = new List<StructuralStripElement>(model.Strips.Count);
            for (int index = 1; index <= model.Strips.Count; index++)
            {
                StructuralStripElement strip;
                if (model.Strips.TryGet(index, out strip) && strip != null)
                    strips.Add(strip);
            }
            return strips;
        }

        private static void RestorePreservedStrips(StructuralModel model, List<StructuralStripElement> strips)
        {
            foreach (StructuralStripElement strip in strips)
                model.Strips.Add(strip);
            Strip.Number = model.Strips.Count;
        }

        // ---------- Stairs / roofs / railings / link properties / cables ----------

        private static List<StructuralStairSection> DetachStairSections(StructuralModel model)
        {
            // Stair sections and stairs use the plain pattern, with StairSection.Number and
            // Stair.Number set from the counts.
            List<StructuralStairSection> sections = new List<StructuralStairSection>(model.StairSections.Count);
            for (int index = 1; index <= model.StairSections.Count; index++)
            {
                StructuralStairSection section;
                if (model.StairSections.TryGet(index, out section) && section != null)
                    sections.Add(section);
            }
            return sections;
        }

        private static void RestorePreservedStairSections(StructuralModel model, List<StructuralStairSection> sections)
        {
            foreach (StructuralStairSection section in sections)
                model.StairSections.Add(section);
            StairSection.Number = model.StairSections.Count;
        }

        private static List<StructuralStairElement> DetachStairs(StructuralModel model)
        {
            List<StructuralStairElement> stairs = new List<StructuralStairElement>(model.Stairs.Count);
            for (int index = 1; index <= model.Stairs.Count; index++)
            {
                StructuralStairElement stair;
                if (model.Stairs.TryGet(index, out stair) && stair != null)
                    stairs.Add(stair);
            }
            return stairs;
        }

        private static void RestorePreservedStairs(StructuralModel model, List<StructuralStairElement> stairs)
        {
            foreach (StructuralStairElement stair in stairs)
                model.Stairs.Add(stair);
            Stair.Number = model.Stairs.Count;
        }

        private static List<StructuralRoofSection> DetachRoofSections(StructuralModel model)
        {
            List<StructuralRoofSection> sections = new List<StructuralRoofSection>(model.RoofSections.Count);
            for (int index = 1; index <= model.RoofSections.Count; index++)
            {
                StructuralRoofSection section;
                if (model.RoofSections.TryGet(index, out section) && section != null)
                    sections.Add(section);
            }
            return sections;
        }

        private static void RestorePreservedRoofSections(StructuralModel model, List<StructuralRoofSection> sections)
        {
            foreach (StructuralRoofSection section in sections)
                model.RoofSections.Add(section);
            // RoofS.Number follows the count of roof sections. Neither roof sections nor roofs
            // have an import fallback.
            RoofS.Number = model.RoofSections.Count;
        }

        private static List<StructuralRoofElement> DetachRoofs(StructuralModel model)
        {
            List<StructuralRoofElement> roofs = new List<StructuralRoofElement>(model.RoofElements.Count);
            for (int index = 1; index <= model.RoofElements.Count; index++)
            {
                StructuralRoofElement roof;
                if (model.RoofElements.TryGet(index, out roof) && roof != null)
                    roofs.Add(roof);
            }
            return roofs;
        }

        private static void RestorePreservedRoofs(StructuralModel model, List<StructuralRoofElement> roofs)
        {
            foreach (StructuralRoofElement roof in roofs)
                model.RoofElements.Add(roof);
            Roof.Number = model.RoofElements.Count;
        }

        private static List<StructuralRailingType> DetachRailingTypes(StructuralModel model)
        {
            List<StructuralRailingType> types = new List<StructuralRailingType>(model.RailingTypes.Count);
            for (int index = 1; index <= model.RailingTypes.Count; index++)
            {
                StructuralRailingType type;
                if (model.RailingTypes.TryGet(index, out type) && type != null)
                    types.Add(type);
            }
            return types;
        }

        private static void RestorePreservedRailingTypes(StructuralModel model, List<StructuralRailingType> types)
        {
            foreach (StructuralRailingType type in types)
                model.RailingTypes.Add(type);
            // RailingS.Number takes the railing type count; the railings below write
            // Railing.Number.
            RailingS.Number = model.RailingTypes.Count;
        }

        private static List<StructuralRailingElement> DetachRailings(StructuralModel model)
        {
            List<StructuralRailingElement> railings = new List<StructuralRailingElement>(model.Railings.Count);
            for (int index = 1; index <= model.Railings.Count; index++)
            {
                StructuralRailingElement railing;
                if (model.Railings.TryGet(index, out railing) && railing != null)
                    railings.Add(railing);
            }
            return railings;
        }

        private static void RestorePreservedRailings(StructuralModel model, List<StructuralRailingElement> railings)
        {
            foreach (StructuralRailingElement railing in railings)
                model.Railings.Add(railing);
            Railing.Number = model.Railings.Count;
        }

        private static List<StructuralLinkProperty> DetachLinkProperties(StructuralModel model)
        {
            List<StructuralLinkProperty> properties = new List<StructuralLinkProperty>(model.LinkProperties.Count);
            for (int index = 1; index <= model.LinkProperties.Count; index++)
            {
                StructuralLinkProperty property;
                if (model.LinkProperties.TryGet(index, out property) && property != null)
                    properties.Add(property);
            }
            return properties;
        }

        private static void RestorePreservedLinkProperties(StructuralModel model, List<StructuralLinkProperty> properties)
        {
            // Renumbered like frames and shells.
            int nextIndex = 1;
            foreach (StructuralLinkProperty property in properties)
            {
                if (property == null)
                    continue;
                property.Index = nextIndex++;
                model.LinkProperties.Add(property);
            }
            LinkProperty.Number = model.LinkProperties.Count;
        }

        private static List<StructuralCableDefinition> DetachCableDefinitions(StructuralModel model)
        {
            List<StructuralCableDefinition> definitions = new List<StructuralCableDefinition>(model.CableDefinitions.Count);
            for (int index = 1; index <= model.CableDefinitions.Count; index++)
            {
                StructuralCableDefinition definition;
                if (model.CableDefinitions.TryGet(index, out definition) && definition != null)
                    definitions.Add(definition);
            }
            return definitions;
        }

        private static void RestorePreservedCableDefinitions(StructuralModel model, List<StructuralCableDefinition> definitions)
        {
            // Cable definitions are renumbered from 1 like frames, skipping nulls, before
            // CableDefinition.Number is set.
            int nextIndex = 1;
            foreach (StructuralCableDefinition definition in definitions)
            {
                if (definition == null)
                    continue;
                definition.Index = nextIndex++;
                model.CableDefinitions.Add(definition);
            }
            // After renumbering, the two selection values are pulled back into range. With Number
            // at 3, a SelectedToDraw of 5 becomes 1, and a Selected of 0 then becomes 1 too. With
            // no definitions, SelectedToDraw becomes 0 and Selected follows it.
            CableDefinition.Number = model.CableDefinitions.Count;
            if (CableDefinition.SelectedToDraw < 1 || CableDefinition.SelectedToDraw > CableDefinition.Number)
                CableDefinition.SelectedToDraw = CableDefinition.Number > 0 ? 1 : 0;
            if (CableDefinition.Selected < 1 || CableDefinition.Selected > CableDefinition.Number)
                CableDefinition.Selected = CableDefinition.SelectedToDraw;
        }

        private static List<StructuralPileFoundation> DetachPileFoundations(StructuralModel model)
        {
            List<StructuralPileFoundation> items = new List<StructuralPileFoundation>(model.PileFoundations.Count);
            for (int index = 1; index <= model.PileFoundations.Count; index++)
            {
                StructuralPileFoundation item;
                if (model.PileFoundations.TryGet(index, out item) && item != null)
                    items.Add(item);
            }
            return items;
        }

        private static void RestorePreservedPileFoundations(StructuralModel model, List<StructuralPileFoundation> items)
        {
            // The selected definition is read before anything is appended so it can be checked
            // against the restored list. After renumbering, the saved value is kept if it still
            // points to an entry with IsDefinition set. Otherwise the first definition is chosen,
            // or 0 when there is none.
            int savedDefinitionToPlace = PileFoundationStoreAccess.DefinitionToPlace;

            int nextIndex = 1;
            foreach (StructuralPileFoundation item in items)
            {
                if (item == null)
                    continue;
                item.Index = nextIndex++;
                model.PileFoundations.Add(item);
            }

            int firstDefinition = 0;
            // Scans every slot but records only the first definition found. With definitions at 2
            // and 5 and a saved value of 4 that points to a non-definition, DefinitionToPlace
            // becomes 2.
            for (int index = 1; index <= model.PileFoundations.Count; index++)
            {
                StructuralPileFoundation item = model.PileFoundations[index];
                if (item == null || !item.IsDefinition)
                    continue;
                if (firstDefinition == 0)
                    firstDefinition = index;
            }

            if (savedDefinitionToPlace >= 1 && savedDefinitionToPlace <= model.PileFoundations.Count &&
                model.PileFoundations[savedDefinitionToPlace] != null &&
                model.PileFoundations[savedDefinitionToPlace].IsDefinition)
                PileFoundationStoreAccess.DefinitionToPlace = savedDefinitionToPlace;
            else
                PileFoundationStoreAccess.DefinitionToPlace = firstDefinition;
        }

        private static List<StructuralLinkElement> DetachLinkElements(StructuralModel model)
        {
            List<StructuralLinkElement> links = new List<StructuralLinkElement>(model.LinkElements.Count);
            for (int index = 1; index <= model.LinkElements.Count; index++)
            {
                StructuralLinkElement link;
                if (model.LinkElements.TryGet(index, out link) && link != null)
                    links.Add(link);
            }
            return links;
        }

        private static void RestorePreservedLinkElements(StructuralModel model, List<StructuralLinkElement> links)
        {
            // Link elements are renumbered from 1 like frames; this method writes no static
            // counter.
            int nextIndex = 1;
            foreach (StructuralLinkElement link in links)
            {
                if (link == null)
                    continue;
                link.Index = nextIndex++;
                model.LinkElements.Add(link);
            }
        }

        // ---------- Shear-wall piers ----------

        private static List<StructuralShearWallPier> DetachShearWallPiers(StructuralModel model)
        {
            List<StructuralShearWallPier> piers = new List<StructuralShearWallPier>(model.ShearWallPiers.Count);
            for (int index = 1; index <= model.ShearWallPiers.Count; index++)
            {
                StructuralShearWallPier pier;
                if (model.ShearWallPiers.TryGet(index, out pier) && pier != null)
                    piers.Add(pier);
            }
            return piers;
        }

        private static void RestorePreservedShearWallPiers(StructuralModel model, List<StructuralShearWallPier> piers)
        {
            // Piers are appended as they were detached, without renumbering or a counter update.
            foreach (StructuralShearWallPier pier in piers)
                model.ShearWallPiers.Add(pier);
        }

        private static List<StructuralAamoodElement> DetachAamoods(StructuralModel model)
        {
            List<StructuralAamoodElement> aamoods = new List<StructuralAamoodElement>(model.Aamoods.Count);
            // ImportFromLegacy detaches these only after CompactEmptyAamoods has run;
            // Aamood.Number then follows the restored count.
            for (int index = 1; index <= model.Aamoods.Count; index++)
            {
                StructuralAamoodElement aamood;
                if (model.Aamoods.TryGet(index, out aamood) && aamood != null)
                    aamoods.Add(aamood);
            }
            return aamoods;
        }

        private static void RestorePreservedAamoods(StructuralModel model, List<StructuralAamoodElement> aamoods)
        {
            foreach (StructuralAamoodElement aamood in aamoods)
                model.Aamoods.Add(aamood);
            Aamood.Number = model.Aamoods.Count;
        }

        private static List<StructuralArchWallSection> DetachArchWalls(StructuralModel model)
        {
            List<StructuralArchWallSection> walls = new List<StructuralArchWallSection>(model.ArchWallSections.Count);
            for (int index = 1; index <= model.ArchWallSections.Count; index++)
            {
                StructuralArchWallSection wall;
                if (model.ArchWallSections.TryGet(index, out wall) && wall != null)
                    walls.Add(wall);
            }
            return walls;
        }

        private static void RestorePreservedArchWalls(StructuralModel model, List<StructuralArchWallSection> walls)
        {
            // ArchWallS.Number and ShellArch.Number take the counts of their collections after the
            // append.
            foreach (StructuralArchWallSection wall in walls)
                model.ArchWallSections.Add(wall);
            ArchWallS.Number = model.ArchWallSections.Count;
        }

        private static List<StructuralShellArchElement> DetachShellArch(StructuralModel model)
        {
            List<StructuralShellArchElement> shells = new List<StructuralShellArchElement>(model.ShellArchElements.Count);
            for (int index = 1; index <= model.ShellArchElements.Count; index++)
            {
                StructuralShellArchElement shell;
                if (model.ShellArchElements.TryGet(index, out shell) && shell != null)
                    shells.Add(shell);
            }
            return shells;
        }

        private static void RestorePreservedShellArch(StructuralModel model, List<StructuralShellArchElement> shells)
        {
            foreach (StructuralShellArchElement shell in shells)
                model.ShellArchElements.Add(shell);
            ShellArch.Number = model.ShellArchElements.Count;
        }

        private static List<StructuralArchDoorType> DetachArchDoorTypes(StructuralModel model)
        {
            // The six door, window and opening Detach methods share one shape: TryGet over slots 1
            // to Count, keeping the non-null entries.
            List<StructuralArchDoorType> items = new List<StructuralArchDoorType>(model.ArchDoorTypes.Count);
            for (int index = 1; index <= model.ArchDoorTypes.Count; index++)
            {
                StructuralArchDoorType item;
                if (model.ArchDoorTypes.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static List<StructuralArchWindowType> DetachArchWindowTypes(StructuralModel model)
        {
            List<StructuralArchWindowType> items = new List<StructuralArchWindowType>(model.ArchWindowTypes.Count);
            for (int index = 1; index <= model.ArchWindowTypes.Count; index++)
            {
                StructuralArchWindowType item;
                if (model.ArchWindowTypes.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static List<StructuralArchOpeningType> DetachArchOpeningTypes(StructuralModel model)
        {
            List<StructuralArchOpeningType> items = new List<StructuralArchOpeningType>(model.ArchOpeningTypes.Count);
            for (int index = 1; index <= model.ArchOpeningTypes.Count; index++)
            {
                StructuralArchOpeningType item;
                if (model.ArchOpeningTypes.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static List<StructuralShellArchDoor> DetachShellArchDoors(StructuralModel model)
        {
            List<StructuralShellArchDoor> items = new List<StructuralShellArchDoor>(model.ShellArchDoors.Count);
            for (int index = 1; index <= model.ShellArchDoors.Count; index++)
            {
                StructuralShellArchDoor item;
                if (model.ShellArchDoors.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static List<StructuralShellArchWindow> DetachShellArchWindows(StructuralModel model)
        {
            List<StructuralShellArchWindow> items = new List<StructuralShellArchWindow>(model.ShellArchWindows.Count);
            for (int index = 1; index <= model.ShellArchWindows.Count; index++)
            {
                StructuralShellArchWindow item;
                if (model.ShellArchWindows.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static List<StructuralShellArchOpening> DetachShellArchOpenings(StructuralModel model)
        {
            List<StructuralShellArchOpening> items = new List<StructuralShellArchOpening>(model.ShellArchOpenings.Count);
            for (int index = 1; index <= model.ShellArchOpenings.Count; index++)
            {
                StructuralShellArchOpening item;
                if (model.ShellArchOpenings.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static void RestorePreservedArchDoorTypes(StructuralModel model, List<StructuralArchDoorType> items)
        {
            // The matching restores append in order and set ArchDoorS, ArchWindowS, ArchOpeningS
            // and the three ShellArch counters from the counts.
            foreach (StructuralArchDoorType item in items) model.ArchDoorTypes.Add(item);
            ArchDoorS.Number = model.ArchDoorTypes.Count;
        }

        private static void RestorePreservedArchWindowTypes(StructuralModel model, List<StructuralArchWindowType> items)
        {
            foreach (StructuralArchWindowType item in items) model.ArchWindowTypes.Add(item);
            ArchWindowS.Number = model.ArchWindowTypes.Count;
        }

        private static void RestorePreservedArchOpeningTypes(StructuralModel model, List<StructuralArchOpeningType> items)
        {
            foreach (StructuralArchOpeningType item in items) model.ArchOpeningTypes.Add(item);
            ArchOpeningS.Number = model.ArchOpeningTypes.Count;
        }

        private static void RestorePreservedShellArchDoors(StructuralModel model, List<StructuralShellArchDoor> items)
        {
            foreach (StructuralShellArchDoor item in items) model.ShellArchDoors.Add(item);
            ShellArchDoor.Number = model.ShellArchDoors.Count;
        }

        private static void RestorePreservedShellArchWindows(StructuralModel model, List<StructuralShellArchWindow> items)
        {
            foreach (StructuralShellArchWindow item in items) model.ShellArchWindows.Add(item);
            ShellArchWindow.Number = model.ShellArchWindows.Count;
        }

        private static void RestorePreservedShellArchOpenings(StructuralModel model, List<StructuralShellArchOpening> items)
        {
            foreach (StructuralShellArchOpening item in items) model.ShellArchOpenings.Add(item);
            ShellArchOpening.Number = model.ShellArchOpenings.Count;
        }

        private static List<StructuralStory> DetachStories(StructuralModel model)
        {
            List<StructuralStory> stories = new List<StructuralStory>(model.Stories.Count);
            for (int index = 1; index <= model.Stories.Count; index++)
            {
                StructuralStory story;
                if (model.Stories.TryGet(index, out story) && story != null)
                    stories.Add(story);
            }
            return stories;
        }

        private static void RestorePreservedStories(StructuralModel model, List<StructuralStory> stories)
        {
            foreach (StructuralStory story in stories)
                model.Stories.Add(story);
            // Story counters are aligned from the store by StoryStoreAccess instead of being set
            // here.
            StoryStoreAccess.AlignStoryNumbersCounterFromStore();
        }

        /// <summary>
        /// Reserves as many blank grid lines as LegacyGridLineSlotCount returns, which is the
        /// largest of the plan total and the other two grid line counters.
        /// </summary>
        private static void ImportGridLines(StructuralModel model)
            => ReserveSlots(model.GridLines, LegacyGridLineSlotCount(), index => new StructuralGridLine());

        private static void ImportGridPoints(StructuralModel model)
            => ReserveSlots(model.GridPoints, LegacyGridPointSlotCount(), index => new StructuralGridPoint());

        /// <summary>
        /// The spring, soil, slab, wall, footing, strip and stair imports all reserve blank entries
        /// equal to their static counter; no data is copied from the counter classes.
        /// </summary>
        private static void ImportPointSprings(StructuralModel model)
            => ReserveSlots(model.PointSprings, PointSpring.Number, index => new StructuralPointSpring());

        private static void ImportLineSprings(StructuralModel model)
            => ReserveSlots(model.LineSprings, LineSpring.Number, index => new StructuralLineSpring());

        private static void ImportAreaSprings(StructuralModel model)
            => ReserveSlots(model.AreaSprings, AreaSpring.Number, index => new StructuralAreaSpring());

        private static void ImportSoils(StructuralModel model)
            => ReserveSlots(model.Soils, Soil.Number, index => new StructuralSoil());

        private static void ImportSlabs(StructuralModel model)
            => ReserveSlots(model.Slabs, Slab.Number, index => new StructuralSlab());

        private static void ImportWalls(StructuralModel model)
            => ReserveSlots(model.Walls, Wall.Number, index => new StructuralWall());

        private static void ImportFootings(StructuralModel model)
            => ReserveSlots(model.Footings, Footing.Number, index => new StructuralFooting());

        private static void ImportJaezes(StructuralModel model)
            => ReserveSlots(model.Jaezes, Jaez.Number, index => new JaezElements());

        private static void ImportAamoods(StructuralModel model)
            => ReserveSlots(model.Aamoods, Aamood.Number, index => new AamoodElements());

        private static void ImportStrips(StructuralModel model)
            => ReserveSlots(model.Strips, Strip.Number, index => new StripElements());

        private static void ImportStairSections(StructuralModel model)
            => ReserveSlots(model.StairSections, StairSection.Number, index => new StructuralStairSection());

        private static void ImportStairs(StructuralModel model)
            => ReserveSlots(model.Stairs, Stair.Number, index => new StairElements());

        /// <summary>
        /// Unlike the slot-reserving imports, groups are built with data: name and colour come from
        /// the static arrays at indices 1 to GroupsElements.Number, and each group's Index is set
        /// to that position.
        /// </summary>
        private static void ImportGroups(StructuralModel model)
        {
            for (int index = 1; index <= GroupsElements.Number; index++)
            {
                model.Groups.Add(new StructuralGroup
                {
                    Index = index,
                    Name = GroupsElements.Name[index],
                    ColorR = GroupsElements.ColorR[index],
                    ColorG = GroupsElements.ColorG[index],
                    ColorB = GroupsElements.ColorB[index]
                });
            }
        }

        private static List<StructuralGroup> DetachGroups(StructuralModel model)
        {
            List<StructuralGroup> groups = new List<StructuralGroup>(model.Groups.Count);
            for (int index = 1; index <= model.Groups.Count; index++)
            {
                StructuralGroup group;
                if (model.Groups.TryGet(index, out group) && group != null)
                    groups.Add(group);
            }
            return groups;
        }

        private static void RestorePreservedGroups(StructuralModel model, List<StructuralGroup> groups)
        {
            foreach (StructuralGroup group in groups)
                model.Groups.Add(group);
            // GroupsElements.Number follows the restored count, which matches the range
            // ImportGroups reads the next time it runs.
            GroupsElements.Number = model.Groups.Count;
        }

        private static List<StructuralLayer> DetachLayers(StructuralModel model)
        {
            List<StructuralLayer> layers = new List<StructuralLayer>(model.Layers.Count);
            for (int index = 1; index <= model.Layers.Count; index++)
            {
                StructuralLayer layer;
                if (model.Layers.TryGet(index, out layer) && layer != null)
                    layers.Add(layer);
            }
            return layers;
        }

        private static void RestorePreservedLayers(StructuralModel model, List<StructuralLayer> layers)
        {
            foreach (StructuralLayer layer in layers)
                model.Layers.Add(layer);
            LayerObject.Number = model.Layers.Count;
        }

        private static void ImportLayers(StructuralModel model)
        {
            // Reads slots 1 to LayerObject.Number from each layer array, so every array must hold
            // at least that many entries.
            for (int index = 1; index <= LayerObject.Number; index++)
            {
                model.Layers.Add(new StructuralLayer
                {
                    Index = index,
                    Name = LayerObject.Name[index],
                    ColorR = LayerObject.ColorR[index],
                    ColorG = LayerObject.ColorG[index],
                    ColorB = LayerObject.ColorB[index],
                    ColorName = LayerObject.ColorName[index],
                    Transparency = LayerObject.Transparency[index],
                    Visible = LayerObject.Visible[index],
                    Enabled = LayerObject.Enabled[index]
                });
            }
        }

        private static List<StructuralDisplayLevel> DetachDisplayLevels(StructuralModel model)
        {
            List<StructuralDisplayLevel> levels = new List<StructuralDisplayLevel>(model.DisplayLevels.Count);
            for (int index = 1; index <= model.DisplayLevels.Count; index++)
            {
                StructuralDisplayLevel level;
                if (model.DisplayLevels.TryGet(index, out level) && level != null)
                    levels.Add(level);
            }
            return levels;
        }

        private static void RestorePreservedDisplayLevels(StructuralModel model, List<StructuralDisplayLevel> levels)
        {
            foreach (StructuralDisplayLevel level in levels)
                model.DisplayLevels.Add(level);
            // Display level counters are aligned by LevelStoreAccess rather than assigned here.
            LevelStoreAccess.AlignLevelNumbersCounterFromStore();
        }

        private static void ImportDisplayLevels(StructuralModel model)
        {
            // Copies name, level and visibility for indices 1 to Myglobals.LevelNumbers.
            for (int index = 1; index <= Myglobals.LevelNumbers; index++)
            {
                model.DisplayLevels.Add(new StructuralDisplayLevel
                {
                    Index = index,
                    Name = Myglobals.LevelID[index],
                    Level = Myglobals.LevelLevel[index],
                    Visible = Myglobals.LevelVisible[index]
                });
            }
        }

        private static List<StructuralTexture> DetachTextures(StructuralModel model)
        {
            List<StructuralTexture> textures = new List<StructuralTexture>(model.Textures.Count);
            for (int index = 1; index <= model.Textures.Count; index++)
            {
                StructuralTexture texture;
                if (model.Textures.TryGet(index, out texture) && texture != null)
                    textures.Add(texture);
            }
            return textures;
        }

        private static void RestorePreservedTextures(StructuralModel model, List<StructuralTexture> textures)
        {
            foreach (StructuralTexture texture in textures)
                model.Textures.Add(texture);
            // Textures.Number follows the restored count.
            Textures.Number = model.Textures.Count;
        }

        private static void ImportTextures(StructuralModel model)
        {
            // Copies each texture's name, source, physical size and pixel size from indices 1 to
            // Textures.Number.
            for (int index = 1; index <= Textures.Number; index++)
            {
                model.Textures.Add(new StructuralTexture
                {
                    Index = index,
                    Name = Textures.Name[index],
                    Source = Textures.Source[index],
                    Width = Textures.Width[index],
                    Height = Textures.Height[index],
                    WidthPix = Textures.WidthPix[index],
                    HeightPix = Textures.HeightPix[index]
                });
            }
        }

        private static List<StructuralScheme> DetachSchemes(StructuralModel model)
        {
            List<StructuralScheme> schemes = new List<StructuralScheme>(model.Schemes.Count);
            for (int index = 1; index <= model.Schemes.Count; index++)
            {
                StructuralScheme scheme;
                if (model.Schemes.TryGet(index, out scheme) && scheme != null)
                    schemes.Add(scheme);
            }
            return schemes;
        }

        /// <summary>
        /// Generic form of the Detach pattern, used for the graphics snapshot.
        /// </summary>
        private static List<T> DetachEntities<T>(IndexedEntityCollection<T> entities) where T : class, IStructuralEntity
        {
            List<T> items = new List<T>(entities.Count);
            for (int index = 1; index <= entities.Count; index++)
            {
                T item;
                if (entities.TryGet(index, out item) && item != null) items.Add(item);
            }
            return items;
        }

        private static void RestoreEntities<T>(IndexedEntityCollection<T> entities, List<T> items) where T : class, IStructuralEntity
        {
            // Appends without renumbering or touching any counter.
            foreach (T item in items) entities.Add(item);
        }

        /// <summary>
        /// Each collection is detached into one field of the snapshot. Every field receives a list,
        /// possibly empty, so RestoreGraphics can append from each field without null checks.
        /// </summary>
        private static GraphicsSnapshot DetachGraphics(StructuralModel m) => new GraphicsSnapshot
        {
            Lines = DetachEntities(m.GraphicLines), LinesE = DetachEntities(m.GraphicLinesE),
            Circles = DetachEntities(m.GraphicCircles), CirclesE = DetachEntities(m.GraphicCirclesE),
            Arches = DetachEntities(m.GraphicArches), ArchesE = DetachEntities(m.GraphicArchesE),
            Ellipses = DetachEntities(m.GraphicEllipses), EllipsesE = DetachEntities(m.GraphicEllipsesE),
            ArchEllipses = DetachEntities(m.GraphicArchEllipses), ArchEllipsesE = DetachEntities(m.GraphicArchEllipsesE),
            Texts = DetachEntities(m.GraphicTexts), TextsE = DetachEntities(m.GraphicTextsE),
            Dimensions = DetachEntities(m.GraphicDimensions), DimensionsE = DetachEntities(m.GraphicDimensionsE),
            Regions = DetachEntities(m.GraphicRegions), RegionsE = DetachEntities(m.GraphicRegionsE),
            Styles = DetachEntities(m.DimensionStyles), PolyLines = DetachEntities(m.GraphicPolyLines),
            PolyLinesE = DetachEntities(m.GraphicPolyLinesE), Blocks = DetachEntities(m.GraphicBlocks),
            ReinforcementLines = DetachEntities(m.ReinforcementLinesG)
        };

        private static void RestoreGraphics(StructuralModel m, GraphicsSnapshot x)
        {
            // Restores each collection from its matching snapshot field, grouped as in
            // DetachGraphics; the pairing of model property and field must stay in step between
            // the two methods.
            RestoreEntities(m.GraphicLines, x.Lines); RestoreEntities(m.GraphicLinesE, x.LinesE);
            RestoreEntities(m.GraphicCircles, x.Circles); RestoreEntities(m.GraphicCirclesE, x.CirclesE);
            RestoreEntities(m.GraphicArches, x.Arches); RestoreEntities(m.GraphicArchesE, x.ArchesE);
            RestoreEntities(m.GraphicEllipses, x.Ellipses); RestoreEntities(m.GraphicEllipsesE, x.EllipsesE);
            RestoreEntities(m.GraphicArchEllipses, x.ArchEllipses); RestoreEntities(m.GraphicArchEllipsesE, x.ArchEllipsesE);
            RestoreEntities(m.GraphicTexts, x.Texts); RestoreEntities(m.GraphicTextsE, x.TextsE);
            RestoreEntities(m.GraphicDimensions, x.Dimensions); RestoreEntities(m.GraphicDimensionsE, x.DimensionsE);
            RestoreEntities(m.GraphicRegions, x.Regions); RestoreEntities(m.GraphicRegionsE, x.RegionsE);
            RestoreEntities(m.DimensionStyles, x.Styles);
            RestoreEntities(m.GraphicPolyLines, x.PolyLines); RestoreEntities(m.GraphicPolyLinesE, x.PolyLinesE);
            RestoreEntities(m.GraphicBlocks, x.Blocks); RestoreEntities(m.ReinforcementLinesG, x.ReinforcementLines);
        }

        /// <summary>
        /// Plain holder for the graphic lists carried across store.Reset. Each field is paired with
        /// one model collection in DetachGraphics and RestoreGraphics.
        /// </summary>
        private sealed class GraphicsSnapshot
        {
            public List<StructuralGraphicLine> Lines, LinesE;
            public List<StructuralGraphicCircle> Circles, CirclesE;
            public List<StructuralGraphicArch> Arches, ArchesE;
            public List<StructuralGraphicEllipse> Ellipses, EllipsesE;
            public List<StructuralGraphicArchEllipse> ArchEllipses, ArchEllipsesE;
            public List<StructuralGraphicText> Texts, TextsE;
            public List<StructuralGraphicDimension> Dimensions, DimensionsE;
            public List<StructuralGraphicRegion> Regions, RegionsE;
            public List<StructuralGraphicPolyLine> PolyLines, PolyLinesE;
            public List<StructuralGraphicBlock> Blocks;
            public List<StructuralReinforcementLineG> ReinforcementLines;
            public List<StructuralDimensionStyle> Styles;
        }

        private static void RestorePreservedSchemes(StructuralModel model, List<StructuralScheme> schemes)
        {
            foreach (StructuralScheme scheme in schemes)
                model.Schemes.Add(scheme);
            // Both Schemes.Number and Schemes.Numberd are set to the restored count.
            Schemes.Number = model.Schemes.Count;
            Schemes.Numberd = model.Schemes.Count;
        }

        private static void ImportSchemes(StructuralModel model)
        {
            // Copies name, type, level value, style and both direction values for indices 1 to
            // Schemes.Number.
            for (int index = 1; index <= Schemes.Number; index++)
            {
                model.Schemes.Add(new StructuralScheme
                {
                    Index = index,
                    Name = Schemes.Name[index],
                    Type = Schemes.Type[index],
                    ZorLevelValue = Schemes.ZorLevelValue[index],
                    Style = Schemes.Style[index],
                    Direction = Schemes.Direction[index],
                    DirectionReal = Schemes.DirectionReal[index]
                });
            }
        }

        private static int LegacyGridLineSlotCount()
        {
            // Plan lines are counted as the sum of the three orientation counters, and that sum is
            // compared with the 3d and elevation counters. With OnX 5, OnY 4, OnXY 0, Number3d 12
            // and Numberelev 7, the result is 12.
            int planCount = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            return Math.Max(planCount, Math.Max(GridLine.Number3d, GridLine.Numberelev));
        }

        private static int LegacyGridPointSlotCount()
        {
            // Largest of the three grid point counters; with Number2d 6, Number3d 3 and Numberelev
            // 0, the result is 6.
            return Math.Max(GridPoint.Number2d, Math.Max(GridPoint.Number3d, GridPoint.Numberelev));
        }

        private static void AlignLegacyGridLineCapacityFromStore(int count)
        {
            // Only positive counts request capacity.
            if (count > 0)
                LegacyGridLineAllocator.EnsureCapacity(count, false);
        }

        private static void AlignLegacyGridPointCapacityFromStore(int count)
        {
            if (count > 0)
                LegacyGridPointAllocator.EnsureCapacity(count, false);
        }

        /// <summary>
        /// Align the legacy counters and capacities with the structural store.
        /// Does not re-run <see cref="ImportFromLegacy"/>.
        /// </summary>
        public static void AlignAllLegacyCountersFromStore()
        {
            // Writes the static counters from the current store counts and raises allocator
            // capacities where needed. No entity data is copied.
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;

            Material.Number = m.Materials.Count;
            Section.Number = m.Sections.Count;

            // Joints, frames and shells go through helpers because those also manage allocator
            // capacity; the joint helper resets its allocator when the store has no joints.
            AlignLegacyJointCounterFromStore();
            AlignLegacyFrameCounterFromStore();
            AlignLegacyShellCounterFromStore();

            Loads.Number = m.LoadPatterns.Count;
            LoadsCase.Number = m.LoadCases.Count;
            LoadsCombination.Number = m.LoadCombinations.Count;
            PointSpring.Number = m.PointSprings.Count;
            LineSpring.Number = m.LineSprings.Count;
            AreaSpring.Number = m.AreaSprings.Count;
            Soil.Number = m.Soils.Count;
            Slab.Number = m.Slabs.Count;
            Wall.Number = m.Walls.Count;
            Footing.Number = m.Footings.Count;
            // Compaction runs before the counts are read, so Jaez.Number and Aamood.Number
            // describe the compacted collections.
            JaezAamoodStoreAccess.CompactEmptyJaezes();
            JaezAamoodStoreAccess.CompactEmptyAamoods();
            Jaez.Number = m.Jaezes.Count;
            Aamood.Number = m.Aamoods.Count;
            Strip.Number = m.Strips.Count;
            StairSection.Number = m.StairSections.Count;
            Stair.Number = m.Stairs.Count;
            RoofS.Number = m.RoofSections.Count;
            Roof.Number = m.RoofElements.Count;

            GroupsElements.Number = m.Groups.Count;
            LayerObject.Number = m.Layers.Count;
            LevelStoreAccess.AlignLevelNumbersCounterFromStore();
            Textures.Number = m.Textures.Count;
            Schemes.Number = m.Schemes.Count;

            // Graphic object counters live in Myglobals and in per-type classes, and each one is
            // set directly from its matching collection count.
            Myglobals.elevNumbers = m.ElevationViews.Count;
            Myglobals.LineObjectNumber = m.GraphicLines.Count;
            Myglobals.LineObjectNumberE = m.GraphicLinesE.Count;
            Myglobals.CircleObjectNumber = m.GraphicCircles.Count;
            Myglobals.CircleObjectNumberE = m.GraphicCirclesE.Count;
            Myglobals.ArchObjectNumber = m.GraphicArches.Count;
            Myglobals.ArchObjectNumberE = m.GraphicArchesE.Count;
            Myglobals.EllipseObjectNumber = m.GraphicEllipses.Count;
            Myglobals.EllipseObjectNumberE = m.GraphicEllipsesE.Count;
            Myglobals.ArchEllipseObjectNumber = m.GraphicArchEllipses.Count;
            Myglobals.ArchEllipseObjectNumberE = m.GraphicArchEllipsesE.Count;
            Myglobals.TextObjectNumber = m.GraphicTexts.Count;
            Myglobals.TextObjectNumberE = m.GraphicTextsE.Count;
            Myglobals.DimensionObjectNumber = m.GraphicDimensions.Count;
            Myglobals.DimensionObjectNumberE = m.GraphicDimensionsE.Count;
            Myglobals.RegionObjectNumber = m.GraphicRegions.Count;
            Myglobals.RegionObjectNumberE = m.GraphicRegionsE.Count;

            PolyLineObject.Number = m.GraphicPolyLines.Count;
            PolyLineObjectE.Number = m.GraphicPolyLinesE.Count;
            BlockObject.Number = m.GraphicBlocks.Count;
            Myglobals.ReinforcementLineNumber = m.ReinforcementLinesG.Count;
            DimentionStyle.Number = m.DimensionStyles.Count;

            // Capacity is requested for the larger of the counter-derived slot count and the store
            // count. With a LegacyGridLineSlotCount of 9 and 14 grid lines in the store, capacity
            // for 14 is ensured.
            int gridLineSlots = Math.Max(LegacyGridLineSlotCount(), m.GridLines.Count);
            if (gridLineSlots > 0)
                LegacyGridLineAllocator.EnsureCapacity(gridLineSlots, false);
            int gridPointSlots = Math.Max(LegacyGridPointSlotCount(), m.GridPoints.Count);
            if (gridPointSlots > 0)
                LegacyGridPointAllocator.EnsureCapacity(gridPointSlots, false);

            StoryStoreAccess.AlignStoryNumbersCounterFromStore();
        }

        private static void AlignLegacyFrameCounterFromStore()
        {
            // Frame.Number follows the store, and capacity is ensured only when there is at least
            // one frame.
            int fc = StructuralModelStore.Instance.Model.FrameElements.Count;
            Frame.Number = fc;
            if (fc > 0)
                LegacyFrameAllocator.EnsureCapacity(fc, false);
        }

        private static void AlignLegacyJointCounterFromStore()
        {
            int jc = StructuralModelStore.Instance.Model.Joints.Count;
            // An empty store resets the joint allocator with an initial size of 10000 and zeroes
            // the counter, instead of ensuring capacity.
            if (jc == 0)
            {
                Joint.Number = 0;
                LegacyJointAllocator.ResetAndAllocateInitial(10000);
                return;
            }

            // Capacity is ensured before Joint.Number is raised to the store count.
            LegacyJointAllocator.EnsureCapacity(jc, false);
            Joint.Number = jc;
        }

        private static void AlignLegacyShellCounterFromStore()
        {
            int sc = StructuralModelStore.Instance.Model.ShellElements.Count;
            // The shell count is written through StructuralModelAnalysisBridge.SetShellCount
            // rather than to Shell.Number directly. Capacity is ensured only for a positive count.
            StructuralModelAnalysisBridge.SetShellCount(sc);
            if (sc > 0)
                LegacyShellAllocator.EnsureCapacity(sc, false);
        }

        /// <summary>Same as <see cref="ExportToLegacy"/>; use when writing structural store back for ETABS sync.</summary>
        public static void SyncLegacyFromStore() => ExportToLegacy();

        /// <summary>
        /// Calls Add once per requested slot, passing the factory. A count of zero or less, such as
        /// a negative static counter, adds nothing.
        /// </summary>
        private static void ReserveSlots<T>(IndexedEntityCollection<T> collection, int count, Func<int, T> factory) where T : class, IStructuralEntity
        {
            if (count <= 0)
                return;

            for (int index = 0; index < count; index++)
                collection.Add(factory);
        }

        public static void ExportToLegacy()
        {
            // Counters are realigned before the sync version is bumped; SyncLegacyFromStore
            // forwards to this method.
            AlignAllLegacyCountersFromStore();
            StructuralModelStore.Instance.Model.Metadata.LegacySyncVersion++;
        }

        private static void ImportMaterials(StructuralModel model)
            => ReserveSlots(model.Materials, Material.Number, index => new StructuralMaterial());

        private static void ImportSections(StructuralModel model)
            => ReserveSlots(model.Sections, Section.Number, index => new StructuralSection());

        /// <summary>
        /// Each reserved joint starts with new display and restraint objects rather than nulls.
        /// </summary>
        private static void ImportJoints(StructuralModel model)
            => ReserveSlots(model.Joints, Joint.Number, index => new StructuralJoint
            {
                Display = new StructuralJointDisplay(),
                Restraints = new StructuralRestraints()
            });

        /// <summary>Register a single legacy joint into the unified structural store without wiping siblings.</summary>
        public static void ImportJointFromLegacy(int oneBasedIndex)
        {
            // Indices outside 1 to Joint.Number are ignored.
            if (oneBasedIndex <= 0 || oneBasedIndex > Joint.Number) return;
            StructuralModel model = StructuralModelStore.Instance.Model;

            IndexedEntityCollection<StructuralJoint> list = model.Joints;

            // When the store is authoritative, an existing domain joint is kept as it is.
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource &&
                list.TryGet(oneBasedIndex, out _))
            {
                return;
            }

            StructuralJoint joint = new StructuralJoint
            {
                Display = new StructuralJointDisplay(),
                Restraints = new StructuralRestraints()
            };

            joint.Index = oneBasedIndex;
            // Three cases, with 10 joints in the collection: index 7 replaces slot 7, index 11
            // appends as slot 11, and index 13 does nothing because slot 12 does not exist yet.
            if (list.TryGet(oneBasedIndex, out _))
                list.Replace(oneBasedIndex, joint); // keyed slot already exists: refresh in place.
            else if (oneBasedIndex == list.Count + 1)
                list.Add(joint); // append the next slot (keyed count tracks Joint.Number).
            // else: never pad the keyed store with structural null slots; callers must not import past next append.
        }

        private static void ImportShells(StructuralModel model)
        {
            // A negative Shell.Number is treated as zero.
            int count = Shell.Number < 0 ? 0 : Shell.Number;
            ReserveSlots(model.ShellElements, count, index => new StructuralShellElement());
        }

        /// <summary>Hook target for per-index shell importers; performs no work.</summary>
        public static void ImportShellComputedFromLegacy(int oneBasedIndex)
        {
        }
        /// <summary>
        /// Incrementally import a single shell at the given 1-based legacy index: an existing slot is
        /// replaced, the next slot is appended, and nothing is padded beyond it.
        /// </summary>
        public static void ImportShellFromLegacy(int oneBasedIndex)
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            // Indices outside 1 to Shell.Number are ignored.
            if (oneBasedIndex <= 0 || oneBasedIndex > Shell.Number)
                return;

            // When the store is authoritative, an existing domain shell is kept as it is.
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource &&
                model.ShellElements.TryGet(oneBasedIndex, out _))
            {
                return;
            }

            StructuralShellElement shell = new StructuralShellElement();
            shell.Index = oneBasedIndex;

            // With eight shells stored, index 5 replaces slot 5, index 9 appends, and index 10 is
            // skipped.
            if (model.ShellElements.TryGet(oneBasedIndex, out _))
                model.ShellElements.Replace(oneBasedIndex, shell);
            else if (oneBasedIndex == model.ShellElements.Count + 1)
                model.ShellElements.Add(shell);
            // else: skip — out-of-order append; do not pad the domain.
        }

        /// <summary>
        /// Rebuild every shell slot in the structural store from the current legacy counter.
        /// </summary>
        public static void ReimportShellsFromLegacy()
        {
            StructuralModel model = StructuralModelStore.Instance.Model;

            // When the data store is authoritative, keep its shells and just realign the legacy counter.
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource && model.ShellElements.Count > 0)
            {
                AlignLegacyShellCounterFromStore();
                StructuralModelStore.Instance.MarkDirty();
                return;
            }

            // Clears the collection and then reserves Shell.Number blank slots, so data in the
            // previous shells is not carried over.
            model.ShellElements.Clear();
            ImportShells(model);
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Compact a single abandoned shell slot from the structural store without wiping
        /// sibling shells.
        /// </summary>
        public static void CompactShellAt(int oneBasedIndex)
        {
            // The tag store is notified for any positive index, even one past the shell count,
            // where the method then returns without removing anything.
            if (oneBasedIndex > 0)
                ElementTagStore.OnCompacted(2, oneBasedIndex);
            if (oneBasedIndex <= 0)
                return;

            IndexedEntityCollection<StructuralShellElement> shells = StructuralModelStore.Instance.Model.ShellElements;
            if (oneBasedIndex > shells.Count)
                return;

            // References are remapped before RemoveAt so they are adjusted against the numbering
            // that existed before the slot disappears. The counter and capacity are then realigned
            // from the new count.
            RemapShellIndexPointers(oneBasedIndex);
            shells.RemoveAt(oneBasedIndex);
            AlignLegacyShellCounterFromStore();
            StructuralModelStore.Instance.MarkDirty();
        }

        private static void RemapShellIndexPointers(int deletedIndex)
        {
            if (deletedIndex <= 0)
                return;

            // SurfaceShell, JointMesh and ShellMesh are each walked from 1 to their own counter,
            // and every stored shell index is shifted by the compaction rule.
            for (int i = 1; i <= SurfaceShell.Number; i++)
                SurfaceShell.InShell[i] = RemapShellIndex(SurfaceShell.InShell[i], deletedIndex);

            for (int i = 1; i <= JointMesh.Number; i++)
                JointMesh.InShell[i] = RemapShellIndex(JointMesh.InShell[i], deletedIndex);

            for (int i = 1; i <= ShellMesh.Number; i++)
                ShellMesh.InShell[i] = RemapShellIndex(ShellMesh.InShell[i], deletedIndex);

            for (int i = 1; i <= Strip.Number; i++)
            {
                // The part count is clamped before the inner loop: a PartN below 1, or of 20 and
                // above, is treated as 19. PartN 0 and PartN 25 both remap 19 parts, while PartN 7
                // remaps 7.
                int partCount = Strip.PartN[i];
                if (partCount < 1) partCount = 19;
                if (partCount >= 20) partCount = 19;
                for (int p = 1; p <= partCount; p++)
                    Strip.PartSL[i, p] = RemapShellIndex(Strip.PartSL[i, p], deletedIndex);
            }

            // The footing array may be null or shorter than the footing counter. The loop stops at
            // whichever is smaller, the counter or the last index the array holds.
            int footingCount = forFootingDesigner.FootingNumber;
            if (footingCount > 0 && forFootingDesigner.FootingInShell != null)
            {
                // With FootingNumber 10 and an array of length 8, slots 1 to 7 are remapped.
                int maxIndex = Math.Min(footingCount, forFootingDesigner.FootingInShell.Length - 1);
                for (int i = 1; i <= maxIndex; i++)
                    forFootingDesigner.FootingInShell[i] = RemapShellIndex(forFootingDesigner.FootingInShell[i], deletedIndex);
            }
        }

        private static int RemapShellIndex(int value, int deletedIndex)
        {
            // Same compaction rule for every element kind: < removed slot stays, > slot shifts down, = cleared.
            return RemapCompactedIndex(value, deletedIndex);
        }

        /// <summary>
        /// Compaction rule for a removed 1-based slot: the removed index becomes 0, higher indices
        /// drop by one, and lower ones stay. With slot 4 removed, 2 stays 2, 4 becomes 0 and 7
        /// becomes 6; a 0 stays 0.
        /// </summary>
        private static int RemapCompactedIndex(int value, int deletedIndex)
        {
            if (value == deletedIndex)
                return 0;
            if (value > deletedIndex)
                return value - 1;
            return value;
        }

        private static void ImportStories(StructuralModel model)
        {
            // Reserve Myglobals.StoryNumbers + 1 slots when positive. Otherwise, for an empty story
            // collection, reserve a single slot and reset the counter to 0.
            int target = Myglobals.StoryNumbers + 1;
            // With StoryNumbers 3 the target is 4. Only a StoryNumbers of -1 or below reaches the
            // else branch, and even then only when the story collection is empty.
            if (target > 0)
            {
                StoryStoreAccess.EnsureStoryCapacity(target);
            }
            else if (model.Stories.Count == 0)
            {
                StoryStoreAccess.EnsureStoryCapacity(1);
                Myglobals.SetStoryNumbersCounterOnly(0);
            }
        }

        /// <summary>
        /// The load pattern, case and combination fallbacks reserve blank entries equal to their
        /// counters, the same counters TrimUnreservedLoadEntities compares against.
        /// </summary>
        private static void ImportLoadPatterns(StructuralModel model)
            => ReserveSlots(model.LoadPatterns, Loads.Number, _ => new StructuralLoadPattern());

        private static void ImportLoadCases(StructuralModel model)
            => ReserveSlots(model.LoadCases, LoadsCase.Number, _ => new StructuralLoadCase());

        private static void ImportLoadCombinations(StructuralModel model)
            => ReserveSlots(model.LoadCombinations, LoadsCombination.Number, _ => new StructuralLoadCombination());

        private static void ImportReducibleLoadFactors(StructuralModel model)
        {
            // No static source is read; the fallback is a fresh default object.
            model.ReducibleLoadFactors = new StructuralReducibleLoadFactors();
        }

        private static List<StructuralGridLine> DetachGridLines(StructuralModel model)
        {
            List<StructuralGridLine> lines = new List<StructuralGridLine>(model.GridLines.Count);
            for (int index = 1; index <= model.GridLines.Count; index++)
            {
                StructuralGridLine line;
                if (model.GridLines.TryGet(index, out line) && line != null)
                    lines.Add(line);
            }
            return lines;
        }

        private static void RestorePreservedGridLines(StructuralModel model, List<StructuralGridLine> gridLines)
        {
            // Grid lines are appended without renumbering, and the grid line allocator is then
            // grown to at least the restored count.
            foreach (StructuralGridLine gridLine in gridLines)
                model.GridLines.Add(gridLine);
            AlignLegacyGridLineCapacityFromStore(model.GridLines.Count);
        }

        private static List<StructuralGridPoint> DetachGridPoints(StructuralModel model)
        {
            List<StructuralGridPoint> gridPoints = new List<StructuralGridPoint>(model.GridPoints.Count);
            for (int index = 1; index <= model.GridPoints.Count; index++)
            {
                StructuralGridPoint gridPoint;
                if (model.GridPoints.TryGet(index, out gridPoint) && gridPoint != null)
                    gridPoints.Add(gridPoint);
            }
            return gridPoints;
        }

        private static void RestorePreservedGridPoints(StructuralModel model, List<StructuralGridPoint> gridPoints)
        {
            // Same for grid points, using the grid point allocator.
            foreach (StructuralGridPoint gridPoint in gridPoints)
                model.GridPoints.Add(gridPoint);
            AlignLegacyGridPointCapacityFromStore(model.GridPoints.Count);
        }
        /// <summary>
        /// Shell-only partial export: realigns the legacy shell counter and capacity with the store.
        /// </summary>
        public static void ExportShellsOnly()
        {
            // Only the shell counter and allocator are touched; every other counter stays as it
            // is.
            AlignLegacyShellCounterFromStore();
        }

        /// <summary>
        /// Makes sure the legacy joint slot at <paramref name="oneBasedIndex"/> exists for a joint the store holds,
        /// raising <c>Joint.Number</c> when needed. Returns false when the store has no such joint or the
        /// legacy capacity cannot be ensured.
        /// </summary>
        public static bool ExportJoint(int oneBasedIndex)
        {
            // Fails early when the store has no joint at this index or when capacity cannot be
            // ensured. Joint.Number is only ever raised: with Joint.Number 8, exporting joint 10
            // sets it to 10, while exporting joint 5 leaves it at 8.
            if (!StructuralModelStore.Instance.Model.Joints.TryGet(oneBasedIndex, out _))
                return false;
            if (!LegacyJointAllocator.EnsureCapacity(oneBasedIndex, false))
                return false;
            if (Joint.Number < oneBasedIndex)
                Joint.Number = oneBasedIndex;
            return true;
        }


        /// <summary>
        /// Removes one frame slot and shifts the numbering of what follows. The tag store is told
        /// about any positive index before the bounds are checked. Remapping comes before RemoveAt,
        /// and Frame.Number is then set straight from the new count without touching allocator
        /// capacity.
        /// </summary>
        public static void CompactFrameAt(int oneBasedIndex)
        {
            if (oneBasedIndex > 0)
                ElementTagStore.OnCompacted(1, oneBasedIndex);
            if (oneBasedIndex <= 0)
                return;

            IndexedEntityCollection<StructuralFrameElement> frames = StructuralModelStore.Instance.Model.FrameElements;
            if (oneBasedIndex > frames.Count)
                return;

            RemapFrameIndexPointers(oneBasedIndex);
            frames.RemoveAt(oneBasedIndex);
            Frame.Number = frames.Count;
            StructuralModelStore.Instance.MarkDirty();
        }

        private static void RemapFrameIndexPointers(int deletedIndex)
        {
            if (deletedIndex <= 0)
                return;

            // Walks SurfaceFrame.InFrame and JointSEC.Frame up to their counters, applying the
            // same compaction rule used for shells and joints.
            for (int i = 1; i <= SurfaceFrame.Number; i++)
                SurfaceFrame.InFrame[i] = RemapCompactedIndex(SurfaceFrame.InFrame[i], deletedIndex);

            for (int i = 1; i <= JointSEC.Number; i++)
                JointSEC.Frame[i] = RemapCompactedIndex(JointSEC.Frame[i], deletedIndex);

            // Span beam lists hold frame indices; remap them too.
            RemapSpanBeamList(StructuralModelStore.Instance.Model.Jaezes, deletedIndex);
            RemapSpanBeamList(StructuralModelStore.Instance.Model.Aamoods, deletedIndex);
        }

        /// <summary>
        /// Visits every span of every jaez and remaps each beam index in place; missing entries,
        /// null span lists and null spans are skipped.
        /// </summary>
        private static void RemapSpanBeamList(IndexedEntityCollection<StructuralJaezElement> jaezes, int deletedIndex)
        {
            if (jaezes == null)
                return;
            for (int i = 1; i <= jaezes.Count; i++)
            {
                if (!jaezes.TryGet(i, out StructuralJaezElement jaez) || jaez?.Spans == null)
                    continue;
                foreach (StructuralJaezSpan span in jaez.Spans)
                    RemapBeamSlotList(span?.Beams, deletedIndex);
            }
        }

        /// <summary>
        /// Same walk for aamood spans; the two overloads differ only in element and span types.
        /// </summary>
        private static void RemapSpanBeamList(IndexedEntityCollection<StructuralAamoodElement> aamoods, int deletedIndex)
        {
            if (aamoods == null)
                return;
            for (int i = 1; i <= aamoods.Count; i++)
            {
                if (!aamoods.TryGet(i, out StructuralAamoodElement aamood) || aamood?.Spans == null)
                    continue;
                foreach (StructuralAamoodSpan span in aamood.Spans)
                    RemapBeamSlotList(span?.Beams, deletedIndex);
            }
        }

        private static void RemapBeamSlotList(List<int> beams, int deletedIndex)
        {
            // Null lists are skipped. The list is 0-based but holds 1-based frame indices, which
            // RemapCompactedIndex shifts in place.
            if (beams == null)
                return;
            for (int b = 0; b < beams.Count; b++)
                beams[b] = RemapCompactedIndex(beams[b], deletedIndex);
        }
        /// <summary>
        /// Removes the joint at <paramref name="oneBasedIndex"/> from the structural store, remaps every
        /// joint reference held by frames, shells, links, cables and footings, then realigns the legacy
        /// joint and shell counters.
        /// </summary>
        public static void CompactJointAt(int oneBasedIndex)
        {
            // The tag store is told about any positive index before the bounds check below, even
            // when no joint is removed.
            if (oneBasedIndex > 0)
                ElementTagStore.OnCompacted(0, oneBasedIndex);

            StructuralModel model = StructuralModelStore.Instance.Model;
            if (oneBasedIndex <= 0 || oneBasedIndex > model.Joints.Count)
                return;

            // Every joint reference is remapped before the joint is removed: frame start and end
            // joints first, then shell joint lists, link ends, cables and footings.
            int frameCount = model.FrameElements.Count;
            for (int i = 1; i <= frameCount; i++)
            {
                StructuralFrameElement frame = model.FrameElements[i];
                if (frame == null)
                    continue;
                frame.StartJointIndex = RemapCompactedIndex(frame.StartJointIndex, oneBasedIndex);
                frame.EndJointIndex = RemapCompactedIndex(frame.EndJointIndex, oneBasedIndex);
            }

            int shellCount = model.ShellElements.Count;
            for (int s = 1; s <= shellCount; s++)
            {
                StructuralShellElement shell = model.ShellElements[s];
                if (shell?.JointIndices == null)
                    continue;
                // JointIndices is walked 0-based, but the values it holds are 1-based joint
                // indices.
                for (int t = 0; t < shell.JointIndices.Count; t++)
                    shell.JointIndices[t] = RemapCompactedIndex(shell.JointIndices[t], oneBasedIndex);
            }

            int linkCount = model.LinkElements.Count;
            for (int i = 1; i <= linkCount; i++)
            {
                StructuralLinkElement link = model.LinkElements[i];
                if (link == null)
                    continue;
                link.JointI = RemapCompactedIndex(link.JointI, oneBasedIndex);
                link.JointJ = RemapCompactedIndex(link.JointJ, oneBasedIndex);
            }

            // A failure in the cable remap does not stop the compaction.
            try { CableStore.RemapJointsAfterCompact(oneBasedIndex); }
            catch { }

            int footingCount = forFootingDesigner.FootingNumber;
            if (footingCount > 0 && forFootingDesigner.JointInFooting != null)
            {
                // Limited to the smaller of the footing counter and the array's last index, as in
                // the shell remap.
                int maxFooting = Math.Min(footingCount, forFootingDesigner.JointInFooting.Length - 1);
                for (int f = 1; f <= maxFooting; f++)
                    forFootingDesigner.JointInFooting[f] = RemapCompactedIndex(forFootingDesigner.JointInFooting[f], oneBasedIndex);
            }

            // Removal comes last so that every reference above was adjusted against the old
            // numbering. After it, the counter is set, joint connections are rebuilt from the
            // store, and the joint and shell counters and their allocators are realigned before
            // the store is marked dirty.
            model.Joints.RemoveAt(oneBasedIndex);
            Joint.Number = model.Joints.Count;
            StructuralModelMutationService.RebuildJointConnectionsFromDomain();
            ExportJoints();
            ExportShells();
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Private aliases that realign the joint and shell counters; CompactJointAt calls both
        /// after removing a joint.
        /// </summary>
        private static void ExportJoints() => AlignLegacyJointCounterFromStore();

        private static void ExportShells() => AlignLegacyShellCounterFromStore();
    }
}
