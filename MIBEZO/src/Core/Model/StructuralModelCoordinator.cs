/*
 * Keeps two views of the structural model the same size: the collections of the
 * StructuralModelStore singleton and the static Number counters and allocators of the legacy
 * element classes. Most Ensure...Slots methods first clamp a negative count to zero. They then
 * resize the matching store collection through a private ReserveStore helper and set the legacy
 * counter to the same value, so both sides report one count before data is written into the slots.
 * Store collections are addressed from 1 here: helpers replace positions 1 to count and call
 * RemoveAt(Count) to drop the last entry. Whole-model copies in either direction go through
 * LegacyModelBridge.
 */
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Has no fields of its own. Every member is static and acts on the shared store instance and
    /// the legacy static counters, so calls from any caller change the same model.
    /// </summary>
    public static class StructuralModelCoordinator
    {
        /// <summary>
        /// Pushes store contents out to the legacy tables only when the store is flagged as the
        /// authoritative source. Otherwise it returns at once and changes neither side.
        /// </summary>
        public static void EnsureLegacySyncedFromStore()
        {
            if (!StructuralModelStore.Instance.UseAsAuthoritativeSource)
                return;

            LegacyModelBridge.ExportToLegacy();
        }

        public static void EnsureLegacyGraphicsSlots()
        {
            // Slot creation for graphics is left wholly to GraphicStoreAccess; this method adds no
            // counting or clamping of its own.
            GraphicStoreAccess.EnsureAllLegacySlots();
        }

        public static void EnsureLegacyElevationSlots()
        {
            // Same delegation as the graphics slots, applied to elevation storage through
            // ElevationStoreAccess.
            ElevationStoreAccess.EnsureLegacySlots();
        }

        /// <summary>
        /// Passes the polyline count and the elevation flag straight through. The flag defaults to
        /// false, so callers that omit it size the non-elevation polylines.
        /// </summary>
        public static void EnsureLegacyPolyLineSlots(int polyLineCount, bool elevation = false)
        {
            GraphicStoreAccess.EnsurePolyLineSlots(polyLineCount, elevation);
        }

        public static void EnsureLegacyBlockSlots(int blockCount)
        {
            GraphicStoreAccess.EnsureBlockSlots(blockCount);
        }

        public static void EnsureLegacyReinforcementLineSlots(int reinforcementLineCount)
        {
            GraphicStoreAccess.EnsureReinforcementLineSlots(reinforcementLineCount);
        }

        /// <summary>
        /// Copies the legacy tables into the store, then sets the model metadata dirty flag
        /// directly. The store counts as modified even though no ReserveStore helper, and so no
        /// MarkDirty call, ran here.
        /// </summary>
        public static void ImportLegacyIntoStore()
        {
            LegacyModelBridge.ImportFromLegacy();
            StructuralModelStore.Instance.Model.Metadata.IsDirty = true;
        }

        /// <summary>
        /// Forwards to LegacyJointAllocator and returns its success flag. showError defaults to
        /// true, so a failure to grow is reported unless the caller passes false.
        /// </summary>
        public static bool EnsureJointArrayCapacity(int requiredIndex, bool showError = true)
        {
            return LegacyJointAllocator.EnsureCapacity(requiredIndex, showError);
        }


        /// <summary>
        /// Computes the index one past the current joint count and makes room for it, but leaves
        /// Joint.Number unchanged. Example: with Joint.Number at 12, nextIndex is 13 and capacity
        /// is ensured for 13. Two calls in a row without the caller raising Joint.Number both yield
        /// 13. nextIndex is assigned before the capacity check, so it holds 13 even when false is
        /// returned.
        /// </summary>
        public static bool TryReserveNextJointIndex(out int nextIndex)
        {
            nextIndex = Joint.Number + 1;
            return LegacyJointAllocator.EnsureCapacity(nextIndex, showError: true);
        }

        /// <summary>
        /// Frame counterpart of TryReserveNextJointIndex. Example: with Frame.Number at 40,
        /// nextIndex is 41 and LegacyFrameAllocator is asked for room at 41, with errors shown.
        /// Frame.Number itself stays at 40.
        /// </summary>
        public static bool TryReserveNextFrameIndex(out int nextIndex)
        {
            nextIndex = Frame.Number + 1;
            return LegacyFrameAllocator.EnsureCapacity(nextIndex, showError: true);
        }

        /// <summary>
        /// Readies the model for a frame import. It resets the store, zeroes the joint count and
        /// sizes frame storage on both sides to frameCount. Unlike EnsureLegacyFrameSlots, the
        /// Reset call also affects every other store collection, and joints start again from zero.
        /// </summary>
        public static void PrepareLegacyFrameImport(int frameCount)
        {
            // Reset runs first, so the frame reservation below works on the reset collection
            // rather than on the frames of the previous model.
            StructuralModelStore.Instance.Reset();
            Joint.Number = 0;
            // A negative count is clamped: -3 gives 0, and 40 gives 40. The clamped value is used
            // for every later step.
            Frame.Number = frameCount < 0 ? 0 : frameCount;

            // The allocator is skipped for zero frames and otherwise called with showError false,
            // so a failed growth raises no message here.
            if (Frame.Number > 0)
                LegacyFrameAllocator.EnsureCapacity(Frame.Number, showError: false);

            // Leaves exactly Frame.Number blank frames in the store. With replaceExisting true,
            // any frames still present after the reset are overwritten as well.
            ReserveStoreFrames(Frame.Number, replaceExisting: true);
            ClearUnusedLegacyFrameSlots(Frame.Number);
        }

        /// <summary>
        /// Sizes frames as PrepareLegacyFrameImport does, but without Reset or the joint reset.
        /// Only the frame list, the frame allocator and Frame.Number change.
        /// </summary>
        public static void EnsureLegacyFrameSlots(int frameCount)
        {
            Frame.Number = frameCount < 0 ? 0 : frameCount;

            if (Frame.Number > 0)
                LegacyFrameAllocator.EnsureCapacity(Frame.Number, showError: false);

            ReserveStoreFrames(Frame.Number, replaceExisting: true);
            ClearUnusedLegacyFrameSlots(Frame.Number);
        }

        public static void EnsureLegacyShellSlots(int shellCount)
        {
            // The analysis bridge receives shellCount as passed. Only the store reservation below
            // clamps a negative value to zero, and no legacy Number field is written for shells
            // here.
            StructuralModelAnalysisBridge.SetShellCount(shellCount);
            ReserveStoreShells(shellCount < 0 ? 0 : shellCount, replaceExisting: true);
        }

        /// <summary>
        /// Blank-fills the store section list to the clamped count and sets Section.Number to
        /// match. Both branches below assign the value of safe, so the counter ends equal to it, 0
        /// included.
        /// </summary>
        public static void EnsureLegacySectionSlots(int sectionCount)
        {
            int safe = sectionCount < 0 ? 0 : sectionCount;

            ReserveStoreSections(safe, replaceExisting: true);

            if (safe == 0)
                Section.Number = 0;
            else
                Section.Number = safe;
        }

        /// <summary>
        /// Same pattern as sections. The material list becomes safe blank entries, and
        /// Material.Number ends equal to safe.
        /// </summary>
        public static void EnsureLegacyMaterialSlots(int materialCount)
        {
            int safe = materialCount < 0 ? 0 : materialCount;

            ReserveStoreMaterials(safe, replaceExisting: true);

            if (safe == 0)
                Material.Number = 0;
            else
                Material.Number = safe;
        }

        /// <summary>
        /// Load patterns follow the section pattern, with Loads.Number as the legacy counter.
        /// </summary>
        public static void EnsureLegacyLoadPatternSlots(int loadPatternCount)
        {
            int safe = loadPatternCount < 0 ? 0 : loadPatternCount;

            ReserveStoreLoadPatterns(safe, replaceExisting: true);

            if (safe == 0)
                Loads.Number = 0;
            else
                Loads.Number = safe;
        }

        /// <summary>
        /// Load cases follow the same pattern, with LoadsCase.Number kept equal to the clamped
        /// count.
        /// </summary>
        public static void EnsureLegacyLoadCaseSlots(int loadCaseCount)
        {
            int safe = loadCaseCount < 0 ? 0 : loadCaseCount;

            ReserveStoreLoadCases(safe, replaceExisting: true);

            if (safe == 0)
                LoadsCase.Number = 0;
            else
                LoadsCase.Number = safe;
        }

        /// <summary>
        /// Load combinations follow the same pattern, with LoadsCombination.Number kept equal to
        /// the clamped count.
        /// </summary>
        public static void EnsureLegacyLoadCombinationSlots(int loadCombinationCount)
        {
            int safe = loadCombinationCount < 0 ? 0 : loadCombinationCount;

            ReserveStoreLoadCombinations(safe, replaceExisting: true);

            if (safe == 0)
                LoadsCombination.Number = 0;
            else
                LoadsCombination.Number = safe;
        }

        /// <summary>
        /// No legacy Number counter is set for grid lines. Instead the store list is blank-filled
        /// first, then the legacy grid line allocator is grown with errors suppressed, and only
        /// when the clamped count is above zero.
        /// </summary>
        public static void EnsureLegacyGridLineSlots(int gridLineCount)
        {
            int safe = gridLineCount < 0 ? 0 : gridLineCount;

            ReserveStoreGridLines(safe, replaceExisting: true);
            if (safe > 0)
                LegacyGridLineAllocator.EnsureCapacity(safe, showError: false);
        }

        /// <summary>
        /// Grid points mirror grid lines: the store is blank-filled, then the legacy allocator is
        /// grown quietly only for a positive count.
        /// </summary>
        public static void EnsureLegacyGridPointSlots(int gridPointCount)
        {
            int safe = gridPointCount < 0 ? 0 : gridPointCount;

            ReserveStoreGridPoints(safe, replaceExisting: true);
            if (safe > 0)
                LegacyGridPointAllocator.EnsureCapacity(safe, showError: false);
        }

        /// <summary>
        /// Point, line and area springs each use the section pattern with their own Number counter.
        /// This is the point spring case.
        /// </summary>
        public static void EnsureLegacyPointSpringSlots(int pointSpringCount)
        {
            int safe = pointSpringCount < 0 ? 0 : pointSpringCount;

            ReserveStorePointSprings(safe, replaceExisting: true);

            if (safe == 0)
                PointSpring.Number = 0;
            else
                PointSpring.Number = safe;
        }

        public static void EnsureLegacyLineSpringSlots(int lineSpringCount)
        {
            int safe = lineSpringCount < 0 ? 0 : lineSpringCount;

            ReserveStoreLineSprings(safe, replaceExisting: true);

            if (safe == 0)
                LineSpring.Number = 0;
            else
                LineSpring.Number = safe;
        }

        public static void EnsureLegacyAreaSpringSlots(int areaSpringCount)
        {
            int safe = areaSpringCount < 0 ? 0 : areaSpringCount;

            ReserveStoreAreaSprings(safe, replaceExisting: true);

            if (safe == 0)
                AreaSpring.Number = 0;
            else
                AreaSpring.Number = safe;
        }

        /// <summary>
        /// Link property slots come back blank except for the damping factor that
        /// CreateEmptyStoreLinkProperty sets, and LinkProperty.Number matches the clamped count.
        /// </summary>
        public static void EnsureLegacyLinkPropertySlots(int linkPropertyCount)
        {
            int safe = linkPropertyCount < 0 ? 0 : linkPropertyCount;

            ReserveStoreLinkProperties(safe, replaceExisting: true);

            if (safe == 0)
                LinkProperty.Number = 0;
            else
                LinkProperty.Number = safe;
        }

        public static void EnsureLegacySoilSlots(int soilCount)
        {
            int safe = soilCount < 0 ? 0 : soilCount;

            ReserveStoreSoils(safe, replaceExisting: true);

            if (safe == 0)
                Soil.Number = 0;
            else
                Soil.Number = safe;
        }

        public static void EnsureLegacySlabSlots(int slabCount)
        {
            int safe = slabCount < 0 ? 0 : slabCount;

            ReserveStoreSlabs(safe, replaceExisting: true);

            if (safe == 0)
                Slab.Number = 0;
            else
                Slab.Number = safe;
        }

        public static void EnsureLegacyWallSlots(int wallCount)
        {
            int safe = wallCount < 0 ? 0 : wallCount;

            ReserveStoreWalls(safe, replaceExisting: true);

            if (safe == 0)
                Wall.Number = 0;
            else
                Wall.Number = safe;
        }

        /// <summary>
        /// Arch walls: blank-fills the store to the clamped count and sets ArchWallS.Number to
        /// match, so a zero count clears them like the other Ensure methods.
        /// </summary>
        public static void EnsureLegacyArchWallSlots(int archWallCount)
        {
            int safe = archWallCount < 0 ? 0 : archWallCount;
            // The store side here is the ArchWallSections collection, so this count sizes that
            // collection.
            ReserveStoreArchWalls(safe, replaceExisting: true);
            ArchWallS.Number = safe;
        }

        /// <summary>
        /// Shell arch slots follow the section pattern through ReserveStoreShellArch, with
        /// ShellArch.Number as the counter.
        /// </summary>
        public static void EnsureLegacyShellArchSlots(int shellArchCount)
        {
            int safe = shellArchCount < 0 ? 0 : shellArchCount;

            ReserveStoreShellArch(safe, replaceExisting: true);

            if (safe == 0)
                ShellArch.Number = 0;
            else
                ShellArch.Number = safe;
        }

        public static void EnsureLegacyFootingSlots(int footingCount)
        {
            int safe = footingCount < 0 ? 0 : footingCount;

            ReserveStoreFootings(safe, replaceExisting: true);

            if (safe == 0)
                Footing.Number = 0;
            else
                Footing.Number = safe;
        }

        /// <summary>
        /// Compact form of the same rule: the store Jaezes list holds safe blank entries and
        /// Jaez.Number equals safe.
        /// </summary>
        public static void EnsureLegacyJaezSlots(int jaezCount)
        {
            int safe = jaezCount < 0 ? 0 : jaezCount;
            ReserveStoreJaezes(safe, replaceExisting: true);
            if (safe == 0) Jaez.Number = 0; else Jaez.Number = safe;
        }

        public static void EnsureLegacyAamoodSlots(int aamoodCount)
        {
            int safe = aamoodCount < 0 ? 0 : aamoodCount;
            ReserveStoreAamoods(safe, replaceExisting: true);
            if (safe == 0) Aamood.Number = 0; else Aamood.Number = safe;
        }

        public static void EnsureLegacyStripSlots(int stripCount)
        {
            int safe = stripCount < 0 ? 0 : stripCount;
            ReserveStoreStrips(safe, replaceExisting: true);
            if (safe == 0) Strip.Number = 0; else Strip.Number = safe;
        }

        /// <summary>
        /// Unlike the ReserveStore-based methods, existing stair sections keep their data: the list
        /// is only trimmed from the end and extended, never blank-replaced. Example: 5 entries and
        /// a count of 3 drop entries 5 and 4 and leave 1 to 3 untouched. A count of 7 appends two
        /// new entries. No MarkDirty call follows here.
        /// </summary>
        public static void EnsureLegacyStairSectionSlots(int stairSectionCount)
        {
            int safe = stairSectionCount < 0 ? 0 : stairSectionCount;
            var sections = StructuralModelStore.Instance.Model.StairSections;
            while (sections.Count > safe) sections.RemoveAt(sections.Count);
            // This Add overload takes a factory. The new element's Index comes from the argument
            // the collection supplies, not from a counter kept by this method.
            while (sections.Count < safe)
                sections.Add(index => new StructuralStairSection { Index = index });
            StairSection.Number = safe;
        }

        /// <summary>
        /// Stairs use the same trim-and-append rule as stair sections, so existing stairs below the
        /// count survive, and Stair.Number ends equal to the clamped count.
        /// </summary>
        public static void EnsureLegacyStairSlots(int stairCount)
        {
            int safe = stairCount < 0 ? 0 : stairCount;
            var stairs = StructuralModelStore.Instance.Model.Stairs;
            while (stairs.Count > safe) stairs.RemoveAt(stairs.Count);
            while (stairs.Count < safe)
                stairs.Add(index => new StairElements { Index = index });
            Stair.Number = safe;
        }

        /// <summary>
        /// Groups use the trim-and-append rule as well, keeping existing groups below the count,
        /// with GroupsElements.Number as the counter.
        /// </summary>
        public static void EnsureLegacyGroupSlots(int groupCount)
        {
            int safe = groupCount < 0 ? 0 : groupCount;
            var groups = StructuralModelStore.Instance.Model.Groups;
            while (groups.Count > safe) groups.RemoveAt(groups.Count);
            while (groups.Count < safe)
                groups.Add(index => new StructuralGroup { Index = index });
            GroupsElements.Number = safe;
        }

        /// <summary>
        /// Layers use the trim-and-append rule, so surviving layers keep their contents, and
        /// LayerObject.Number is set to the clamped count.
        /// </summary>
        public static void EnsureLegacyLayerSlots(int layerCount)
        {
            int safe = layerCount < 0 ? 0 : layerCount;
            var layers = StructuralModelStore.Instance.Model.Layers;
            while (layers.Count > safe) layers.RemoveAt(layers.Count);
            while (layers.Count < safe)
                layers.Add(index => new StructuralLayer { Index = index });
            LayerObject.Number = safe;
        }

        /// <summary>
        /// Levels use the trim-and-append rule. Their legacy counter is Myglobals.LevelNumbers
        /// rather than a Number field on an element class.
        /// </summary>
        public static void EnsureLegacyLevelSlots(int levelCount)
        {
            int safe = levelCount < 0 ? 0 : levelCount;
            var levels = StructuralModelStore.Instance.Model.DisplayLevels;
            while (levels.Count > safe) levels.RemoveAt(levels.Count);
            while (levels.Count < safe)
                levels.Add(index => new StructuralDisplayLevel { Index = index });
            Myglobals.LevelNumbers = safe;
        }

        /// <summary>
        /// Textures and schemes also trim and append without replacing, and set Textures.Number and
        /// Schemes.Number to the clamped count.
        /// </summary>
        public static void EnsureLegacyTextureSlots(int textureCount)
        {
            int safe = textureCount < 0 ? 0 : textureCount;
            var textures = StructuralModelStore.Instance.Model.Textures;
            while (textures.Count > safe) textures.RemoveAt(textures.Count);
            while (textures.Count < safe) textures.Add(index => new StructuralTexture { Index = index });
            Textures.Number = safe;
        }

        public static void EnsureLegacySchemeSlots(int schemeCount)
        {
            int safe = schemeCount < 0 ? 0 : schemeCount;
            var schemes = StructuralModelStore.Instance.Model.Schemes;
            while (schemes.Count > safe) schemes.RemoveAt(schemes.Count);
            while (schemes.Count < safe) schemes.Add(index => new StructuralScheme { Index = index });
            Schemes.Number = safe;
        }

        /// <summary>
        /// Makes the store frame list hold exactly frameCount entries. It trims from the end,
        /// appends blanks for missing positions and, when replaceExisting is set, swaps each
        /// remaining position for a fresh blank. Example: 5 frames and frameCount 3 remove
        /// positions 5 and 4, then replace 1 to 3. 2 frames and frameCount 4 replace 1 and 2, then
        /// append 3 and 4. Every call in this class passes true.
        /// </summary>
        private static void ReserveStoreFrames(int frameCount, bool replaceExisting)
        {
            var elements = StructuralModelStore.Instance.Model.FrameElements;

            // RemoveAt(Count) drops the last entry, since positions run from 1. The loop stops
            // once Count is no longer above frameCount, so a count of 0 empties the list.
            while (elements.Count > frameCount)
                elements.RemoveAt(elements.Count);

            for (int i = 1; i <= frameCount; i++)
            {
                // Positions past the end are appended, not replaced, and continue skips the
                // replace step because the new entry is already blank. Appending in ascending i
                // makes Count reach i on each add, so each new entry's Index equals its position.
                if (i > elements.Count)
                {
                    elements.Add(CreateEmptyStoreFrame(i));
                    continue;
                }

                if (replaceExisting)
                    elements.Replace(i, CreateEmptyStoreFrame(i));
            }

            // Runs on every call, so the store is marked dirty even when nothing changed, for
            // example frameCount 0 on an already empty list.
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Same trim, append and blank-replace rule as ReserveStoreFrames, applied to shell
        /// elements.
        /// </summary>
        private static void ReserveStoreShells(int shellCount, bool replaceExisting)
        {
            var elements = StructuralModelStore.Instance.Model.ShellElements;

            while (elements.Count > shellCount)
                elements.RemoveAt(elements.Count);

            for (int i = 1; i <= shellCount; i++)
            {
                if (i > elements.Count)
                {
                    elements.Add(CreateEmptyStoreShell(i));
                    continue;
                }

                if (replaceExisting)
                    elements.Replace(i, CreateEmptyStoreShell(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Section list sizing, with the same trim, append and replace steps and the same final
        /// MarkDirty.
        /// </summary>
        private static void ReserveStoreSections(int sectionCount, bool replaceExisting)
        {
            var sections = StructuralModelStore.Instance.Model.Sections;

            while (sections.Count > sectionCount)
                sections.RemoveAt(sections.Count);

            for (int i = 1; i <= sectionCount; i++)
            {
                if (i > sections.Count)
                {
                    sections.Add(CreateEmptyStoreSection(i));
                    continue;
                }

                if (replaceExisting)
                    sections.Replace(i, CreateEmptyStoreSection(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Material list sizing follows the same rule, so with replaceExisting true no earlier
        /// material data survives.
        /// </summary>
        private static void ReserveStoreMaterials(int materialCount, bool replaceExisting)
        {
            var materials = StructuralModelStore.Instance.Model.Materials;

            while (materials.Count > materialCount)
                materials.RemoveAt(materials.Count);

            for (int i = 1; i <= materialCount; i++)
            {
                if (i > materials.Count)
                {
                    materials.Add(CreateEmptyStoreMaterial(i));
                    continue;
                }

                if (replaceExisting)
                    materials.Replace(i, CreateEmptyStoreMaterial(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Load patterns are resized by the same rule as frames.
        /// </summary>
        private static void ReserveStoreLoadPatterns(int loadPatternCount, bool replaceExisting)
        {
            var loadPatterns = StructuralModelStore.Instance.Model.LoadPatterns;

            while (loadPatterns.Count > loadPatternCount)
                loadPatterns.RemoveAt(loadPatterns.Count);

            for (int i = 1; i <= loadPatternCount; i++)
            {
                if (i > loadPatterns.Count)
                {
                    loadPatterns.Add(CreateEmptyStoreLoadPattern(i));
                    continue;
                }

                if (replaceExisting)
                    loadPatterns.Replace(i, CreateEmptyStoreLoadPattern(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Load cases are resized by the same rule as frames.
        /// </summary>
        private static void ReserveStoreLoadCases(int loadCaseCount, bool replaceExisting)
        {
            var loadCases = StructuralModelStore.Instance.Model.LoadCases;

            while (loadCases.Count > loadCaseCount)
                loadCases.RemoveAt(loadCases.Count);

            for (int i = 1; i <= loadCaseCount; i++)
            {
                if (i > loadCases.Count)
                {
                    loadCases.Add(CreateEmptyStoreLoadCase(i));
                    continue;
                }

                if (replaceExisting)
                    loadCases.Replace(i, CreateEmptyStoreLoadCase(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Load combinations are resized by the same rule as frames.
        /// </summary>
        private static void ReserveStoreLoadCombinations(int loadCombinationCount, bool replaceExisting)
        {
            var loadCombinations = StructuralModelStore.Instance.Model.LoadCombinations;

            while (loadCombinations.Count > loadCombinationCount)
                loadCombinations.RemoveAt(loadCombinations.Count);

            for (int i = 1; i <= loadCombinationCount; i++)
            {
                if (i > loadCombinations.Count)
                {
                    loadCombinations.Add(CreateEmptyStoreLoadCombination(i));
                    continue;
                }

                if (replaceExisting)
                    loadCombinations.Replace(i, CreateEmptyStoreLoadCombination(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Grid lines are resized by the same rule. The legacy allocator is handled by the caller,
        /// not here.
        /// </summary>
        private static void ReserveStoreGridLines(int gridLineCount, bool replaceExisting)
        {
            var gridLines = StructuralModelStore.Instance.Model.GridLines;

            while (gridLines.Count > gridLineCount)
                gridLines.RemoveAt(gridLines.Count);

            for (int i = 1; i <= gridLineCount; i++)
            {
                if (i > gridLines.Count)
                {
                    gridLines.Add(CreateEmptyStoreGridLine(i));
                    continue;
                }

                if (replaceExisting)
                    gridLines.Replace(i, CreateEmptyStoreGridLine(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Grid points are resized by the same rule. The legacy allocator is again grown by the
        /// caller.
        /// </summary>
        private static void ReserveStoreGridPoints(int gridPointCount, bool replaceExisting)
        {
            var gridPoints = StructuralModelStore.Instance.Model.GridPoints;

            while (gridPoints.Count > gridPointCount)
                gridPoints.RemoveAt(gridPoints.Count);

            for (int i = 1; i <= gridPointCount; i++)
            {
                if (i > gridPoints.Count)
                {
                    gridPoints.Add(CreateEmptyStoreGridPoint(i));
                    continue;
                }

                if (replaceExisting)
                    gridPoints.Replace(i, CreateEmptyStoreGridPoint(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Blank frame whose Index is its position. The InJaez and InAamood strings are set to
        /// empty strings instead of being left at the type's defaults.
        /// </summary>
        private static StructuralFrameElement CreateEmptyStoreFrame(int index)
        {
            return new StructuralFrameElement
            {
                Index = index,
                InJaez = string.Empty,
                InAamood = string.Empty
            };
        }

        /// <summary>
        /// The shell and remaining blank factories below set only Index, so every other property
        /// keeps the type's own initial value.
        /// </summary>
        private static StructuralShellElement CreateEmptyStoreShell(int index)
        {
            return new StructuralShellElement
            {
                Index = index
            };
        }

        private static StructuralSection CreateEmptyStoreSection(int index)
        {
            return new StructuralSection
            {
                Index = index
            };
        }

        private static StructuralMaterial CreateEmptyStoreMaterial(int index)
        {
            return new StructuralMaterial
            {
                Index = index
            };
        }

        private static StructuralLoadPattern CreateEmptyStoreLoadPattern(int index)
        {
            return new StructuralLoadPattern
            {
                Index = index
            };
        }

        private static StructuralLoadCase CreateEmptyStoreLoadCase(int index)
        {
            return new StructuralLoadCase
            {
                Index = index
            };
        }

        private static StructuralLoadCombination CreateEmptyStoreLoadCombination(int index)
        {
            return new StructuralLoadCombination
            {
                Index = index
            };
        }

        private static StructuralGridLine CreateEmptyStoreGridLine(int index)
        {
            return new StructuralGridLine
            {
                Index = index
            };
        }

        private static StructuralGridPoint CreateEmptyStoreGridPoint(int index)
        {
            return new StructuralGridPoint
            {
                Index = index
            };
        }

        /// <summary>
        /// Point springs are resized with the same trim, append and blank-replace steps as frames.
        /// </summary>
        private static void ReserveStorePointSprings(int pointSpringCount, bool replaceExisting)
        {
            var pointSprings = StructuralModelStore.Instance.Model.PointSprings;

            while (pointSprings.Count > pointSpringCount)
                pointSprings.RemoveAt(pointSprings.Count);

            for (int i = 1; i <= pointSpringCount; i++)
            {
                if (i > pointSprings.Count)
                {
                    pointSprings.Add(CreateEmptyStorePointSpring(i));
                    continue;
                }

                if (replaceExisting)
                    pointSprings.Replace(i, CreateEmptyStorePointSpring(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Line springs are resized with the same steps as frames.
        /// </summary>
        private static void ReserveStoreLineSprings(int lineSpringCount, bool replaceExisting)
        {
            var lineSprings = StructuralModelStore.Instance.Model.LineSprings;

            while (lineSprings.Count > lineSpringCount)
                lineSprings.RemoveAt(lineSprings.Count);

            for (int i = 1; i <= lineSpringCount; i++)
            {
                if (i > lineSprings.Count)
                {
                    lineSprings.Add(CreateEmptyStoreLineSpring(i));
                    continue;
                }

                if (replaceExisting)
                    lineSprings.Replace(i, CreateEmptyStoreLineSpring(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralPointSpring CreateEmptyStorePointSpring(int index)
        {
            return new StructuralPointSpring
            {
                Index = index
            };
        }

        private static StructuralLineSpring CreateEmptyStoreLineSpring(int index)
        {
            return new StructuralLineSpring
            {
                Index = index
            };
        }
        /// <summary>
        /// Area springs are resized with the same steps as frames.
        /// </summary>
        private static void ReserveStoreAreaSprings(int areaSpringCount, bool replaceExisting)
        {
            var areaSprings = StructuralModelStore.Instance.Model.AreaSprings;

            while (areaSprings.Count > areaSpringCount)
                areaSprings.RemoveAt(areaSprings.Count);

            for (int i = 1; i <= areaSpringCount; i++)
            {
                if (i > areaSprings.Count)
                {
                    areaSprings.Add(CreateEmptyStoreAreaSpring(i));
                    continue;
                }

                if (replaceExisting)
                    areaSprings.Replace(i, CreateEmptyStoreAreaSpring(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralAreaSpring CreateEmptyStoreAreaSpring(int index)
        {
            return new StructuralAreaSpring
            {
                Index = index
            };
        }

        /// <summary>
        /// Link properties are resized with the same steps, each blank coming from
        /// CreateEmptyStoreLinkProperty.
        /// </summary>
        private static void ReserveStoreLinkProperties(int linkPropertyCount, bool replaceExisting)
        {
            var linkProperties = StructuralModelStore.Instance.Model.LinkProperties;

            while (linkProperties.Count > linkPropertyCount)
                linkProperties.RemoveAt(linkProperties.Count);

            for (int i = 1; i <= linkPropertyCount; i++)
            {
                if (i > linkProperties.Count)
                {
                    linkProperties.Add(CreateEmptyStoreLinkProperty(i));
                    continue;
                }

                if (replaceExisting)
                    linkProperties.Replace(i, CreateEmptyStoreLinkProperty(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// A blank link property gets DampingModificationFactor 1 set explicitly, in addition to
        /// its Index.
        /// </summary>
        private static StructuralLinkProperty CreateEmptyStoreLinkProperty(int index)
        {
            return new StructuralLinkProperty
            {
                Index = index,
                DampingModificationFactor = 1d
            };
        }

        /// <summary>
        /// Soils are resized with the same trim, append and blank-replace steps as frames.
        /// </summary>
        private static void ReserveStoreSoils(int soilCount, bool replaceExisting)
        {
            var soils = StructuralModelStore.Instance.Model.Soils;

            while (soils.Count > soilCount)
                soils.RemoveAt(soils.Count);

            for (int i = 1; i <= soilCount; i++)
            {
                if (i > soils.Count)
                {
                    soils.Add(CreateEmptyStoreSoil(i));
                    continue;
                }

                if (replaceExisting)
                    soils.Replace(i, CreateEmptyStoreSoil(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralSoil CreateEmptyStoreSoil(int index)
        {
            return new StructuralSoil
            {
                Index = index
            };
        }

        /// <summary>
        /// Slabs are resized with the same steps as frames.
        /// </summary>
        private static void ReserveStoreSlabs(int slabCount, bool replaceExisting)
        {
            var slabs = StructuralModelStore.Instance.Model.Slabs;

            while (slabs.Count > slabCount)
                slabs.RemoveAt(slabs.Count);

            for (int i = 1; i <= slabCount; i++)
            {
                if (i > slabs.Count)
                {
                    slabs.Add(CreateEmptyStoreSlab(i));
                    continue;
                }

                if (replaceExisting)
                    slabs.Replace(i, CreateEmptyStoreSlab(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralSlab CreateEmptyStoreSlab(int index)
        {
            return new StructuralSlab
            {
                Index = index
            };
        }

        /// <summary>
        /// Walls are resized with the same steps as frames.
        /// </summary>
        private static void ReserveStoreWalls(int wallCount, bool replaceExisting)
        {
            var walls = StructuralModelStore.Instance.Model.Walls;

            while (walls.Count > wallCount)
                walls.RemoveAt(walls.Count);

            for (int i = 1; i <= wallCount; i++)
            {
                if (i > walls.Count)
                {
                    walls.Add(CreateEmptyStoreWall(i));
                    continue;
                }

                if (replaceExisting)
                    walls.Replace(i, CreateEmptyStoreWall(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralWall CreateEmptyStoreWall(int index)
        {
            return new StructuralWall
            {
                Index = index
            };
        }

        /// <summary>
        /// Appends here go through the factory overload of Add, while replacements build a new
        /// entry with Index i directly. The final length and the blanking of existing entries match
        /// ReserveStoreFrames.
        /// </summary>
        private static void ReserveStoreArchWalls(int count, bool replaceExisting)
        {
            var items = StructuralModelStore.Instance.Model.ArchWallSections;
            while (items.Count > count) items.RemoveAt(items.Count);
            for (int i = 1; i <= count; i++)
            {
                if (i > items.Count) items.Add(index => new StructuralArchWallSection { Index = index });
                else if (replaceExisting) items.Replace(i, new StructuralArchWallSection { Index = i });
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Same structure as ReserveStoreArchWalls, acting on the ShellArchElements collection.
        /// </summary>
        private static void ReserveStoreShellArch(int count, bool replaceExisting)
        {
            var items = StructuralModelStore.Instance.Model.ShellArchElements;
            while (items.Count > count) items.RemoveAt(items.Count);
            for (int i = 1; i <= count; i++)
            {
                if (i > items.Count) items.Add(index => new StructuralShellArchElement { Index = index });
                else if (replaceExisting) items.Replace(i, new StructuralShellArchElement { Index = i });
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Footings are resized with the same steps as frames.
        /// </summary>
        private static void ReserveStoreFootings(int footingCount, bool replaceExisting)
        {
            var footings = StructuralModelStore.Instance.Model.Footings;

            while (footings.Count > footingCount)
                footings.RemoveAt(footings.Count);

            for (int i = 1; i <= footingCount; i++)
            {
                if (i > footings.Count)
                {
                    footings.Add(CreateEmptyStoreFooting(i));
                    continue;
                }

                if (replaceExisting)
                    footings.Replace(i, CreateEmptyStoreFooting(i));
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        private static StructuralFooting CreateEmptyStoreFooting(int index)
        {
            return new StructuralFooting
            {
                Index = index
            };
        }

        /// <summary>
        /// Jaezes use a compact form of the same rule: append past the end, otherwise blank-replace
        /// when replaceExisting is set.
        /// </summary>
        private static void ReserveStoreJaezes(int jaezCount, bool replaceExisting)
        {
            var items = StructuralModelStore.Instance.Model.Jaezes;
            while (items.Count > jaezCount) items.RemoveAt(items.Count);

            for (int i = 1; i <= jaezCount; i++)
            {
                if (i > items.Count) items.Add(CreateEmptyStoreJaez(i));
                else if (replaceExisting) items.Replace(i, CreateEmptyStoreJaez(i));
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Aamoods use the same compact trim, append and replace rule as Jaezes.
        /// </summary>
        private static void ReserveStoreAamoods(int aamoodCount, bool replaceExisting)
        {
            var items = StructuralModelStore.Instance.Model.Aamoods;
            while (items.Count > aamoodCount) items.RemoveAt(items.Count);

            for (int i = 1; i <= aamoodCount; i++)
            {
                if (i > items.Count) items.Add(CreateEmptyStoreAamood(i));
                else if (replaceExisting) items.Replace(i, CreateEmptyStoreAamood(i));
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Builds a blank MIBEZO.JaezElements with only Index set. This is the element type held by
        /// the store's Jaezes list.
        /// </summary>
        private static MIBEZO.JaezElements CreateEmptyStoreJaez(int index)
        {
            return new MIBEZO.JaezElements { Index = index };
        }

        private static MIBEZO.AamoodElements CreateEmptyStoreAamood(int index)
        {
            return new MIBEZO.AamoodElements { Index = index };
        }

        /// <summary>
        /// Strips use the same compact rule, with blanks built by CreateEmptyStoreStrip.
        /// </summary>
        private static void ReserveStoreStrips(int stripCount, bool replaceExisting)
        {
            var items = StructuralModelStore.Instance.Model.Strips;
            while (items.Count > stripCount) items.RemoveAt(items.Count);

            for (int i = 1; i <= stripCount; i++)
            {
                if (i > items.Count) items.Add(CreateEmptyStoreStrip(i));
                else if (replaceExisting) items.Replace(i, CreateEmptyStoreStrip(i));
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        private static MIBEZO.StripElements CreateEmptyStoreStrip(int index)
        {
            return new MIBEZO.StripElements { Index = index };
        }

        private static void ClearUnusedLegacyFrameSlots(int frameCount)
        {
        }
    }
}
