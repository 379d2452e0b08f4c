/*
 * Decides, for each element category of the 3D model, whether an element is drawn, can be picked,
 * or can be offered to object snap. Twelve static flags hold the on/off state per category.
 * SyncFromGlobals refreshes eight of them from Myglobals, and Stamp packs all twelve into one bit
 * mask. The pick checks reject cheaply first: the index must be positive, the element's own
 * Visible value must be zero, and its category flag must be on. Only then does the element go to
 * the elevation-plane filters in GlExplorerSectionNav. IsHitPickable and IsEnhancedOwnerPickable
 * route a hit kind or material to the matching check.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO
{
    /// <summary>
    /// Ribbon visibility flags vs globals.
    /// </summary>
    internal static class GlVisibility
    {
        /// <summary>
        /// A flag set to true means its category is shown. Every flag starts true. Doors, Windows,
        /// Roofs and Railings are never set by SyncFromGlobals, so they keep whatever value other
        /// code gives them.
        /// </summary>
        public static bool Beams = true;
        public static bool Columns = true;
        public static bool Braces = true;
        public static bool Floors = true;
        public static bool ShearWalls = true;
        public static bool Footings = true;
        public static bool ArchWalls = true;
        public static bool Doors = true;
        public static bool Windows = true;
        public static bool Stairs = true;
        public static bool Roofs = true;
        public static bool Railings = true;

        /// <summary>
        /// Each flag owns one bit, from 1 for Beams up to 2048 for Railings. For example, if only
        /// Beams and Floors are on, the result is 1 | 8 = 9, and if all flags are on it is 4095.
        /// Any change to a single flag gives a different value, so two stamps are equal only when
        /// all twelve flags match.
        /// </summary>
        public static int Stamp
        {
            get
            {
                int s = 0;
                if (Beams) s |= 1;
                if (Columns) s |= 2;
                if (Braces) s |= 4;
                if (Floors) s |= 8;
                if (ShearWalls) s |= 16;
                if (Footings) s |= 32;
                if (ArchWalls) s |= 64;
                if (Doors) s |= 128;
                if (Windows) s |= 256;
                if (Stairs) s |= 512;
                if (Roofs) s |= 1024;
                if (Railings) s |= 2048;
                return s;
            }
        }

        /// <summary>
        /// A Myglobals NotInVeiw value of zero means the category is visible, and any nonzero value
        /// hides it. Doors, Windows, Roofs and Railings are left unchanged here.
        /// </summary>
        public static void SyncFromGlobals()
        {
            Beams = Myglobals.NotInVeiwBeam == 0;
            Columns = Myglobals.NotInVeiwColumn == 0;
            Braces = Myglobals.NotInVeiwBrace == 0;
            Floors = Myglobals.NotInVeiwFloor == 0;
            ShearWalls = Myglobals.NotInVeiwWall == 0;
            Footings = Myglobals.NotInVeiwFooting == 0;
            ArchWalls = Myglobals.NotInVeiwAW == 0;
            Stairs = Myglobals.NotInVeiwST == 0;
        }

        /// <summary>
        /// Frame type codes 1, 2 and 3 map to the beam, column and brace flags. Any other code
        /// counts as visible, so those frames can never be hidden by these flags.
        /// </summary>
        public static bool IsFrameTypeVisible(int frameType)
        {
            switch (frameType)
            {
                case 1:
                    return Beams;
                case 2:
                    return Columns;
                case 3:
                    return Braces;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Zero and negative indices are rejected before the bridge is asked for the frame type.
        /// </summary>
        public static bool IsFrameIndexVisible(int frameIndex)
        {
            if (frameIndex <= 0)
                return false;

            return IsFrameTypeVisible(StructuralModelAnalysisBridge.GetFrameType(frameIndex));
        }

        /// <summary>
        /// Shell type codes 1, 2 and 4 map to the floor, shear wall and footing flags. Code 3 and
        /// any other value fall through to the default and count as visible.
        /// </summary>
        public static bool IsShellTypeVisible(int shellType)
        {
            switch (shellType)
            {
                case 1:
                    return Floors;
                case 2:
                    return ShearWalls;
                case 4:
                    return Footings;
                default:
                    return true;
            }
        }

        public static bool IsShellIndexVisible(int shellIndex)
        {
            if (shellIndex <= 0)
                return false;

            return IsShellTypeVisible(StructuralModelAnalysisBridge.GetShellType(shellIndex));
        }

        /// <summary>
        /// Returns true only when some, but not all, of the three frame flags are on. For example,
        /// Beams and Columns on with Braces off gives n = 2, so the result is true. With n = 0 or n
        /// = 3 the result is false, because beams, columns and braces then all get the same answer.
        /// </summary>
        public static bool NeedsPartialStructuralFrameFilter()
        {
            int n = 0;
            if (Beams) n++;
            if (Columns) n++;
            if (Braces) n++;
            return n > 0 && n < 3;
        }

        /// <summary>
        /// Works the same way as the frame check, using the floor, shear wall and footing flags.
        /// For example, Floors alone gives n = 1, so the result is true.
        /// </summary>
        public static bool NeedsPartialSlabFilter()
        {
            int n = 0;
            if (Floors) n++;
            if (ShearWalls) n++;
            if (Footings) n++;
            return n > 0 && n < 3;
        }

        /// <summary>
        /// Returns true when the material should be skipped. A material owned by the soup mesh
        /// cache is skipped whatever the flags say. Door leaves, window frames and glass are
        /// skipped when their own flag or ArchWalls is off. StructuralFrame and Slab are skipped
        /// only when all three flags of their group are off, so a group that is partly visible is
        /// not settled by this method.
        /// </summary>
        public static bool ShouldSkipEnhancedMaterial(EnhancedArchMaterial material)
        {
            if (EnhancedArchMeshCache.SoupOwnsEnhancedMaterial(material))
                return true;

            switch (material)
            {
                case EnhancedArchMaterial.Wall:
                    return !ArchWalls;
                case EnhancedArchMaterial.DoorLeaf:
                    return !Doors || !ArchWalls;
                case EnhancedArchMaterial.Frame:
                case EnhancedArchMaterial.Glass:
                    return !Windows || !ArchWalls;
                case EnhancedArchMaterial.Roof:
                    return !Roofs;
                case EnhancedArchMaterial.Stair:
                    return !Stairs;
                case EnhancedArchMaterial.Railing:
                    return !Railings;
                case EnhancedArchMaterial.StructuralFrame:
                    return !(Beams || Columns || Braces);
                case EnhancedArchMaterial.Slab:
                    return !(Floors || ShearWalls || Footings);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A nonzero GetVisible value marks a hidden joint.
        /// </summary>
        public static bool IsJointPickable(int jointIndex)
        {
            if (jointIndex <= 0)
                return false;
            if (StructuralModelAnalysisBridge.GetVisible(jointIndex) != 0)
                return false;
            // Joints cannot be picked when extruded frames are drawn without a diagram, unless an
            // analysis diagram, loads display or transparency blend is active.
            if (!GlAnalysisDiagram.IsActive && !GlLoads.IsActive
                && Myglobals.ExtrudedFrame != 0 && Myglobals.DrawDiagram == 0 && !MainClass.NeedsTransparencyBlend)
                return false;
            // In every other case, the joint's coordinates must pass the elevation-plane point
            // filter.
            return GlExplorerSectionNav.PassesElevationPlanePointFilter(
                StructuralModelAnalysisBridge.GetX(jointIndex),
                StructuralModelAnalysisBridge.GetY(jointIndex),
                StructuralModelAnalysisBridge.GetZ(jointIndex));
        }

        /// <summary>
        /// Runs the checks in this order: preview scope, the frame's hidden state, the category
        /// flag by frame type, and finally the elevation-plane filter.
        /// </summary>
        public static bool IsFramePickable(int frameIndex)
        {
            if (frameIndex <= 0)
                return false;
            if (!GlPreviewScope.IsFrameAllowed(frameIndex))
                return false;
            if (StructuralModelAnalysisBridge.GetFrameVisible(frameIndex) != 0)
                return false;
            if (!IsFrameIndexVisible(frameIndex))
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneFrameFilter(frameIndex);
        }

        /// <summary>
        /// OSNAP eligibility aligned with element picking (section box + hidden-element rules).
        /// </summary>
        public static bool IsFrameOsnapEligible(int frameIndex)
        {
            if (frameIndex <= 0)
                return false;
            if (!GlPreviewScope.IsFrameAllowed(frameIndex))
                return false;
            if (StructuralModelAnalysisBridge.GetFrameVisible(frameIndex) != 0)
                return false;
            if (!IsFrameIndexVisible(frameIndex))
                return false;
            // In stair draw mode, this replaces the usual elevation filter. Any frame passes when
            // no elevation filtering is active. Otherwise the frame must lie on the explorer
            // elevation plane.
            if (GlStairDraw.IsDrawMode)
            {
                if (!GlExplorerSectionNav.ShouldFilterForElevationPlane)
                    return true;
                return GlExplorerSectionNav.FrameOnExplorerElevationPlane(frameIndex);
            }

            return GlExplorerSectionNav.PassesElevationPlaneFrameFilter(frameIndex);
        }

        /// <summary>
        /// OSNAP counterpart to <see cref="IsArchWallPickable"/>: Visible + view filter +
        /// elevation/section-box.
        /// </summary>
        public static bool IsArchWallOsnapEligible(int wallIndex)
        {
            if (wallIndex <= 0 || !ArchWalls)
                return false;
            StructuralShellArchElement w;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out w) || w == null || w.Visible != 0)
                return false;
            // While drawing stairs or railings, a wall qualifies only if every one of its points
            // lies on the elevation plane. A wall with fewer than three points is rejected.
            if (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode)
            {
                if (!GlExplorerSectionNav.ShouldFilterForElevationPlane)
                    return true;
                int n = w.PointNumbers;
                if (n < 3) return false;
                // The point arrays are read from index 1 through PointNumbers inclusive.
                for (int i = 1; i <= n; i++)
                {
                    if (!GlExplorerSectionNav.PointOnExplorerElevationPlane(
                            w.PointXReal[i], w.PointYReal[i], w.PointZReal[i]))
                        return false;
                }
                return true;
            }

            return GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(wallIndex);
        }

        public static bool IsStairOsnapEligible(int stairIndex)
        {
            if (stairIndex <= 0 || !Stairs)
                return false;
            StairElements st;
            if (!StairStoreAccess.TryGetStair(stairIndex, out st) || st == null || st.Visible != 0)
                return false;
            // The elevation-plane filter is skipped only when no elevation filtering is active and
            // a stair draw, railing draw or point-picking mode is on. In all other cases the rule
            // matches IsStairPickable.
            if (!GlExplorerSectionNav.ShouldFilterForElevationPlane
                && (GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode || GlElementMove.IsPickingPoints))
                return true;
            return GlExplorerSectionNav.PassesElevationPlaneStairFilter(stairIndex);
        }

        /// <summary>
        /// Runs the same order of checks as frames: the shell's hidden state, the category flag by
        /// shell type, then the elevation-plane shell filter.
        /// </summary>
        public static bool IsShellPickable(int shellIndex)
        {
            if (shellIndex <= 0)
                return false;
            if (StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0)
                return false;
            if (!IsShellIndexVisible(shellIndex))
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneShellFilter(shellIndex);
        }

        public static bool IsArchWallPickable(int wallIndex)
        {
            // Architectural walls are filtered by their own flag and Visible value before the
            // elevation-plane wall filter is applied.
            if (wallIndex <= 0 || !ArchWalls)
                return false;
            StructuralShellArchElement aw;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out aw) || aw == null || aw.Visible != 0)
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(wallIndex);
        }

        /// <summary>
        /// A door needs both the Doors flag and the ArchWalls flag on. Unlike walls, doors get no
        /// elevation-plane filter, only a store lookup and a Visible check.
        /// </summary>
        public static bool IsDoorPickable(int doorIndex)
        {
            if (doorIndex <= 0 || !Doors || !ArchWalls)
                return false;
            StructuralShellArchDoor o;
            return ArchOpeningStoreAccess.TryGetDoor(doorIndex, out o) && o != null && o.Visible == 0;
        }

        /// <summary>
        /// A window needs both the Windows flag and the ArchWalls flag on. It gets only a store
        /// lookup and a Visible check, with no elevation filter.
        /// </summary>
        public static bool IsWindowPickable(int windowIndex)
        {
            if (windowIndex <= 0 || !Windows || !ArchWalls)
                return false;
            StructuralShellArchWindow o;
            return ArchOpeningStoreAccess.TryGetWindow(windowIndex, out o) && o != null && o.Visible == 0;
        }

        /// <summary>
        /// Openings have no flag of their own, so only the ArchWalls flag gates them.
        /// </summary>
        public static bool IsOpeningPickable(int openingIndex)
        {
            if (openingIndex <= 0 || !ArchWalls)
                return false;
            StructuralShellArchOpening o;
            return ArchOpeningStoreAccess.TryGetOpening(openingIndex, out o) && o != null && o.Visible == 0;
        }

        public static bool IsStairPickable(int stairIndex)
        {
            if (stairIndex <= 0 || !Stairs)
                return false;
            StairElements st;
            if (!StairStoreAccess.TryGetStair(stairIndex, out st) || st == null || st.Visible != 0)
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneStairFilter(stairIndex);
        }

        /// <summary>
        /// Roofs and railings follow the same pattern: index, flag, store lookup, Visible value,
        /// then their own elevation-plane filter.
        /// </summary>
        public static bool IsRoofPickable(int roofIndex)
        {
            if (roofIndex <= 0 || !Roofs)
                return false;
            StructuralRoofElement ro;
            if (!RoofStoreAccess.TryGet(roofIndex, out ro) || ro == null || ro.Visible != 0)
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneRoofFilter(roofIndex);
        }

        public static bool IsRailingPickable(int railingIndex)
        {
            if (railingIndex <= 0 || !Railings)
                return false;
            StructuralRailingElement ro;
            if (!RailingStoreAccess.TryGet(railingIndex, out ro) || ro == null || ro.Visible != 0)
                return false;
            return GlExplorerSectionNav.PassesElevationPlaneRailingFilter(railingIndex);
        }

        /// <summary>Section box + hidden-element rules for enhanced items by owner.</summary>
        public static bool IsEnhancedOwnerPickable(EnhancedArchMaterial material, int ownerIndex)
        {
            // Maps an enhanced material to the pick check of the element that owns it. Frame and
            // Glass both resolve to the window check. Any unlisted material is treated as
            // pickable.
            switch (material)
            {
                case EnhancedArchMaterial.StructuralFrame:
                    return IsFramePickable(ownerIndex);
                case EnhancedArchMaterial.Slab:
                    return IsShellPickable(ownerIndex);
                case EnhancedArchMaterial.Wall:
                    return IsArchWallPickable(ownerIndex);
                case EnhancedArchMaterial.Roof:
                    return IsRoofPickable(ownerIndex);
                case EnhancedArchMaterial.Stair:
                    return IsStairPickable(ownerIndex);
                case EnhancedArchMaterial.Railing:
                    return IsRailingPickable(ownerIndex);
                case EnhancedArchMaterial.DoorLeaf:
                    return IsDoorPickable(ownerIndex);
                case EnhancedArchMaterial.Frame:
                case EnhancedArchMaterial.Glass:
                    return IsWindowPickable(ownerIndex);
                default:
                    return true;
            }
        }

        /// <summary>Pick door/window/void (instanceIndex = door/window/opening slot).</summary>
        public static bool IsOpeningOperationPickable(bool isDoor, bool isVoid, int instanceIndex)
        {
            // A void takes precedence over the door flag. If neither flag is set, the instance is
            // treated as a window.
            if (isVoid) return IsOpeningPickable(instanceIndex);
            if (isDoor) return IsDoorPickable(instanceIndex);
            return IsWindowPickable(instanceIndex);
        }

        /// <summary>
        /// View + section-box eligibility for a hit.
        /// </summary>
        public static bool IsHitPickable(GlPick.Kind kind, int index)
        {
            // The section-box filter runs first for every kind. A hit that fails it never reaches
            // its kind-specific check.
            if (!GlPick.PassesSectionBoxElementFilter(kind, index))
                return false;

            switch (kind)
            {
                case GlPick.Kind.Joint:
                    return IsJointPickable(index);
                case GlPick.Kind.Frame:
                    return IsFramePickable(index);
                case GlPick.Kind.Shell:
                    return IsShellPickable(index);
                case GlPick.Kind.ArchWall:
                    return IsArchWallPickable(index);
                case GlPick.Kind.Door:
                    return IsDoorPickable(index);
                case GlPick.Kind.Window:
                    return IsWindowPickable(index);
                case GlPick.Kind.Opening:
                    return IsOpeningPickable(index);
                case GlPick.Kind.Stair:
                    return IsStairPickable(index);
                case GlPick.Kind.Roof:
                    return IsRoofPickable(index);
                case GlPick.Kind.Railing:
                    return IsRailingPickable(index);
                // Links are tested only through a store lookup and their Visible value. No
                // category flag or elevation filter applies to them.
                case GlPick.Kind.Link:
                    {
                        StructuralLinkElement le;
                        return LinkElementStoreAccess.TryGet(index, out le) && le != null && le.Visible == 0;
                    }
                case GlPick.Kind.Cable:
                    // A cable index is valid from 1 through CableStore.Count when the store has
                    // any entries. Any exception thrown while reading the store makes the hit
                    // unpickable.
                    try
                    {
                        return CableStore.Any() && index >= 1 && index <= CableStore.Count;
                    }
                    catch { return false; }
                // Hit kinds not listed here can never be picked.
                default:
                    return false;
            }
        }
    }
}
