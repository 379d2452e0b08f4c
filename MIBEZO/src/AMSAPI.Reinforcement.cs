/*
 * Exposes the model to outside callers for reading and writing frame end offsets, beam, column and
 * stair rebar records (including JSON import and export), and architectural wall sections, walls,
 * door, window and opening types, and the doors, windows and openings hosted on walls. Every model
 * access runs inside an Invoke lambda, whose result the public method returns. Most writes follow
 * one pattern: take a positive index or append at Count + 1, Ensure the element at that slot, copy
 * the fields, stamp its Index, raise the matching static Number counter if it is lower, then
 * MarkDirty. Each delete checks the 1-based range, removes the element and resets Number to the
 * remaining count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI
    {
        /// <summary>
        /// Throwing form of TryGetFrameEndpointOffsets. An out-of-range index and a frame that
        /// TryGetFrame cannot return both produce the same IndexOutOfRangeException.
        /// </summary>
        public FrameEndpointOffsets GetFrameEndpointOffsets(int frameIndex)
        {
            FrameEndpointOffsets offsets;
            if (!TryGetFrameEndpointOffsets(frameIndex, out offsets))
                throw new IndexOutOfRangeException("Frame " + frameIndex + " does not exist.");
            return offsets;
        }

        /// <summary>
        /// The whole lookup runs in one Invoke, so the range check, the frame lookup and the six
        /// delta reads all happen inside the same call. A null from the lambda means "no such
        /// frame".
        /// </summary>
        public bool TryGetFrameEndpointOffsets(int frameIndex, out FrameEndpointOffsets offsets)
        {
            var value = Invoke(() =>
            {
                // Frames are numbered from 1 to GetFrameCount. With 10 frames, index 0 and index
                // 11 both return null here, before TryGetFrame is asked.
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    return null;

                StructuralFrameElement frame;
                if (!StructuralModelAnalysisBridge.TryGetFrame(frameIndex, out frame))
                    return null;

                // Start offsets (X1, Y1, Z1) and end offsets (X2, Y2, Z2) are each read separately
                // from the bridge by frame index.
                return new FrameEndpointOffsets
                {
                    FrameIndex = frameIndex,
                    DeltaX1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(frameIndex),
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(frameIndex),
                    DeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(frameIndex),
                    DeltaX2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(frameIndex),
                    DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(frameIndex),
                    DeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(frameIndex),
                };
            });
            // The out value is assigned even on failure, where it is null. The bool result comes
            // only from that null test.
            offsets = value;
            return value != null;
        }

        public void SetFrameEndpointOffsets(int frameIndex, double deltaX1, double deltaY1, double deltaZ1, double deltaX2, double deltaY2, double deltaZ2)
        {
            // Analysis results are invalidated first. Every value is then checked to be finite
            // before Invoke runs, so a NaN or infinite delta is rejected before any setter touches
            // the frame.
            InvalidateAnalysisForEdit();
            RequireFinite(deltaX1, "deltaX1"); RequireFinite(deltaY1, "deltaY1"); RequireFinite(deltaZ1, "deltaZ1");
            RequireFinite(deltaX2, "deltaX2"); RequireFinite(deltaY2, "deltaY2"); RequireFinite(deltaZ2, "deltaZ2");

            Invoke(() =>
            {
                // The range check runs before the six setters. A bad index therefore throws with
                // none of the deltas written.
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    throw new IndexOutOfRangeException("Frame " + frameIndex + " does not exist.");

                StructuralModelAnalysisBridge.SetFrameDeltaX1(frameIndex, deltaX1);
                StructuralModelAnalysisBridge.SetFrameDeltaY1(frameIndex, deltaY1);
                StructuralModelAnalysisBridge.SetFrameDeltaZ1(frameIndex, deltaZ1);
                StructuralModelAnalysisBridge.SetFrameDeltaX2(frameIndex, deltaX2);
                StructuralModelAnalysisBridge.SetFrameDeltaY2(frameIndex, deltaY2);
                StructuralModelAnalysisBridge.SetFrameDeltaZ2(frameIndex, deltaZ2);
                // CommitFrame comes after all six setters, so it sees the complete set of offsets.
                // Marking the file changed and rebuilding the surface frames follow inside the
                // same Invoke.
                StructuralModelMutationService.CommitFrame(frameIndex);
                Myglobals.TheFileIsChanged = 1;
                AmsDraw.MakeAllSurfaceFrames();
            });
            // The view refresh runs outside Invoke, after the lambda has finished writing.
            RefreshView();
        }

        #region IAMSReinforcementApi implementation
        /// <summary>
        /// Counts are the sizes of the model's Jaezes and Aamoods collections, read through Invoke.
        /// </summary>
        public int BeamRebarCount { get { return Invoke(() => StructuralModelStore.Instance.Model.Jaezes.Count); } }
        public int ColumnRebarCount { get { return Invoke(() => StructuralModelStore.Instance.Model.Aamoods.Count); } }

        /// <summary>
        /// Returns null instead of throwing when the slot is missing or holds null. The export
        /// methods turn that null into an exception.
        /// </summary>
        public BeamRebarData GetBeamRebar(int index)
        {
            return Invoke(() =>
            {
                StructuralJaezElement jaez;
                return StructuralModelStore.Instance.Model.Jaezes.TryGet(index, out jaez) && jaez != null
                    ? AmsExchangeMapping.FromJaez(jaez)
                    : null;
            });
        }

        /// <summary>
        /// A positive data.Index overwrites or creates that slot. Zero or a negative value appends.
        /// For example, Index -3 becomes 0, and WriteBeam then uses Count + 1. Returns the slot
        /// actually written.
        /// </summary>
        public int SetBeamRebar(BeamRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return Invoke(() => WriteBeam(data, data.Index > 0 ? data.Index : 0));
        }

        /// <summary>
        /// Ignores data.Index and always appends, even when the record carries a positive index.
        /// </summary>
        public int AddBeamRebar(BeamRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return Invoke(() => WriteBeam(data, 0));
        }

        public void DeleteBeamRebar(int index)
        {
            Invoke(() =>
            {
                var jaezes = StructuralModelStore.Instance.Model.Jaezes;
                // Valid indices are 1 to Count. For example, with 5 records, 0 and 6 throw, while
                // 1 through 5 are removed.
                if (index <= 0 || index > jaezes.Count)
                    throw new IndexOutOfRangeException("Beam rebar index " + index + " does not exist.");
                jaezes.RemoveAt(index);
                // Number follows the shrinking collection. Deleting one of 5 records leaves Number
                // at 4, even if a higher index had been written earlier.
                Jaez.Number = jaezes.Count;
                JaezAamoodStoreAccess.MarkDirty();
            });
        }

        /// <summary>
        /// Mirrors GetBeamRebar for the Aamoods collection. A missing or null entry yields null.
        /// </summary>
        public ColumnRebarData GetColumnRebar(int index)
        {
            return Invoke(() =>
            {
                StructuralAamoodElement aamood;
                return StructuralModelStore.Instance.Model.Aamoods.TryGet(index, out aamood) && aamood != null
                    ? AmsExchangeMapping.FromAamood(aamood)
                    : null;
            });
        }

        /// <summary>
        /// Same slot rule as SetBeamRebar: a positive data.Index targets that slot, and anything
        /// else appends.
        /// </summary>
        public int SetColumnRebar(ColumnRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return Invoke(() => WriteColumn(data, data.Index > 0 ? data.Index : 0));
        }

        public int AddColumnRebar(ColumnRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return Invoke(() => WriteColumn(data, 0));
        }

        /// <summary>
        /// Same range check and counter reset as DeleteBeamRebar, applied to Aamoods and
        /// Aamood.Number.
        /// </summary>
        public void DeleteColumnRebar(int index)
        {
            Invoke(() =>
            {
                var aamoods = StructuralModelStore.Instance.Model.Aamoods;
                if (index <= 0 || index > aamoods.Count)
                    throw new IndexOutOfRangeException("Column rebar index " + index + " does not exist.");
                aamoods.RemoveAt(index);
                Aamood.Number = aamoods.Count;
                JaezAamoodStoreAccess.MarkDirty();
            });
        }

        /// <summary>
        /// Returns null when StairStoreAccess has no stair at that index or holds null there.
        /// </summary>
        public StairRebarData GetStairRebar(int stairIndex)
        {
            return Invoke(() =>
            {
                StairElements stair;
                return StairStoreAccess.TryGetStair(stairIndex, out stair) && stair != null
                    ? AmsExchangeMapping.FromStair(stair)
                    : null;
            });
        }

        /// <summary>
        /// No range check is made here. EnsureStair is asked for data.StairIndex directly, and the
        /// dirty flag is raised on StructuralModelStore.Instance rather than on
        /// JaezAamoodStoreAccess.
        /// </summary>
        public void SetStairRebar(StairRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            Invoke(() =>
            {
                var stair = StairStoreAccess.EnsureStair(data.StairIndex);
                AmsExchangeMapping.ApplyToStair(data, stair);
                StructuralModelStore.Instance.MarkDirty();
            });
        }

        public string ExportBeamRebarJson(int index)
        {
            // The license check runs before the lookup. Without export rights, even a bad index
            // reports InvalidOperationException rather than IndexOutOfRangeException.
            if (!License.CanSaveOrExport())
                throw new InvalidOperationException("Export requires a license.");
            // GetBeamRebar performs its own Invoke. Only the mapping to JSON runs outside it.
            var data = GetBeamRebar(index);
            if (data == null) throw new IndexOutOfRangeException("Beam rebar index " + index + " does not exist.");
            return AmsExchangeMapping.ToJson(data);
        }

        public string ExportColumnRebarJson(int index)
        {
            if (!License.CanSaveOrExport())
                throw new InvalidOperationException("Export requires a license.");
            var data = GetColumnRebar(index);
            if (data == null) throw new IndexOutOfRangeException("Column rebar index " + index + " does not exist.");
            return AmsExchangeMapping.ToJson(data);
        }

        public int ImportBeamRebarJson(string json, int index = 0)
        {
            // Null, empty or whitespace-only JSON is rejected before deserialization is attempted.
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON is empty.", "json");
            var data = AmsExchangeMapping.FromJson<BeamRebarData>(json);
            if (data == null) throw new ArgumentException("JSON is not a BeamRebarData object.", "json");
            // A positive index argument overrides whatever Index the JSON carried. With the
            // default 0, the JSON's own Index decides, through SetBeamRebar, whether to overwrite
            // a slot or append.
            if (index > 0) data.Index = index;
            return SetBeamRebar(data);
        }

        public int ImportColumnRebarJson(string json, int index = 0)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON is empty.", "json");
            var data = AmsExchangeMapping.FromJson<ColumnRebarData>(json);
            if (data == null) throw new ArgumentException("JSON is not a ColumnRebarData object.", "json");
            // Same override rule as the beam import. For example, importing with index 4 always
            // writes slot 4, whatever the JSON says.
            if (index > 0) data.Index = index;
            return SetColumnRebar(data);
        }

        /// <summary>
        /// Called only from inside Invoke by SetBeamRebar and AddBeamRebar. An index of 0 or less
        /// means append at Count + 1. EnsureJaez supplies the element at that slot.
        /// </summary>
        private int WriteBeam(BeamRebarData data, int index)
        {
            var jaezes = StructuralModelStore.Instance.Model.Jaezes;
            if (index <= 0) index = jaezes.Count + 1;
            var jaez = JaezAamoodStoreAccess.EnsureJaez(index);
            AmsExchangeMapping.ApplyToJaez(data, jaez);
            // Assigning Index after ApplyToJaez keeps the stored Index equal to the slot chosen
            // here, whatever the mapping wrote.
            jaez.Index = index;
            // Number is only ever raised here. Writing slot 7 while Number is 4 sets it to 7.
            // Writing slot 2 while Number is 7 leaves it at 7.
            if (Jaez.Number < index) Jaez.Number = index;
            JaezAamoodStoreAccess.MarkDirty();
            return index;
        }

        /// <summary>
        /// Column counterpart of WriteBeam, with the same append rule, Index stamping and
        /// raise-only Aamood.Number update.
        /// </summary>
        private int WriteColumn(ColumnRebarData data, int index)
        {
            var aamoods = StructuralModelStore.Instance.Model.Aamoods;
            if (index <= 0) index = aamoods.Count + 1;
            var aamood = JaezAamoodStoreAccess.EnsureAamood(index);
            AmsExchangeMapping.ApplyToAamood(data, aamood);
            aamood.Index = index;
            if (Aamood.Number < index) Aamood.Number = index;
            JaezAamoodStoreAccess.MarkDirty();
            return index;
        }
        #endregion

        #region IAMSArchitectureApi implementation
        /// <summary>
        /// Counts read through Invoke from the model's architecture collections and from Stairs.
        /// </summary>
        public int ArchWallSectionCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ArchWallSections.Count); } }
        public int ArchWallCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ShellArchElements.Count); } }
        public int DoorTypeCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ArchDoorTypes.Count); } }
        public int WindowTypeCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ArchWindowTypes.Count); } }
        public int OpeningTypeCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ArchOpeningTypes.Count); } }
        public int DoorCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ShellArchDoors.Count); } }
        public int WindowCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ShellArchWindows.Count); } }
        public int OpeningCount { get { return Invoke(() => StructuralModelStore.Instance.Model.ShellArchOpenings.Count); } }
        public int RoofSectionCount { get { return Invoke(() => StructuralModelStore.Instance.Model.RoofSections.Count); } }
        public int RoofCount { get { return Invoke(() => StructuralModelStore.Instance.Model.RoofElements.Count); } }
        public int StairCount { get { return Invoke(() => StructuralModelStore.Instance.Model.Stairs.Count); } }

        /// <summary>
        /// Null entries are skipped. The list can therefore be shorter than ArchWallSectionCount,
        /// and a list position need not equal a stored index.
        /// </summary>
        public IReadOnlyList<ArchWallSectionInfo> GetArchWallSections()
        {
            return Invoke(() =>
            {
                var result = new List<ArchWallSectionInfo>();
                foreach (var section in StructuralModelStore.Instance.Model.ArchWallSections)
                    if (section != null) result.Add(AmsExchangeMapping.FromArchWallSection(section));
                return result;
            });
        }

        public int SetArchWallSection(ArchWallSectionInfo section)
        {
            if (section == null) throw new ArgumentNullException("section");
            return Invoke(() =>
            {
                // A positive section.Index targets that slot, and otherwise the section is
                // appended. Unlike the other Set methods here, no Number counter is raised.
                int index = section.Index > 0 ? section.Index : StructuralModelStore.Instance.Model.ArchWallSections.Count + 1;
                var core = ArchWallStoreAccess.EnsureArchWall(index);
                AmsExchangeMapping.ApplyArchWallSection(section, core);
                core.Index = index;
                ArchWallStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Returns null when ShellArchStoreAccess has no wall at that index or holds null there.
        /// </summary>
        public ArchWallInfo GetArchWall(int index)
        {
            return Invoke(() =>
            {
                StructuralShellArchElement core;
                return ShellArchStoreAccess.TryGetShellArch(index, out core) && core != null
                    ? AmsExchangeMapping.FromShellArch(core)
                    : null;
            });
        }

        /// <summary>
        /// Null walls are skipped, as in GetArchWallSections.
        /// </summary>
        public IReadOnlyList<ArchWallInfo> GetArchWalls()
        {
            return Invoke(() =>
            {
                var result = new List<ArchWallInfo>();
                foreach (var wall in StructuralModelStore.Instance.Model.ShellArchElements)
                    if (wall != null) result.Add(AmsExchangeMapping.FromShellArch(wall));
                return result;
            });
        }

        public int AddArchWall(IReadOnlyList<ArchPoint3D> points, int sectionIndex, int inversed = 0)
        {
            // At least two points are required, checked before Invoke. For example, a single-point
            // list throws ArgumentException.
            if (points == null || points.Count < 2) throw new ArgumentException("An architectural wall needs at least 2 points.", "points");
            return Invoke(() =>
            {
                // Always appends. The sectionIndex is stored as given and is not checked against
                // the existing sections.
                int index = StructuralModelStore.Instance.Model.ShellArchElements.Count + 1;
                var core = ShellArchStoreAccess.EnsureShellArch(index);
                // The new wall starts with Visible 0. Its points are copied into a fresh
                // ArchWallInfo, which ApplyShellArch then maps onto the stored element.
                var data = new ArchWallInfo { Index = index, SectionIndex = sectionIndex, Inversed = inversed, Visible = 0 };
                foreach (var point in points) data.Points.Add(point);
                AmsExchangeMapping.ApplyShellArch(data, core);
                core.Index = index;
                if (ShellArch.Number < index) ShellArch.Number = index;
                ShellArchStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Writes to the slot named by wall.Index through EnsureShellArch. No Index stamping and no
        /// ShellArch.Number update happen here, unlike AddArchWall.
        /// </summary>
        public void UpdateArchWall(ArchWallInfo wall)
        {
            if (wall == null) throw new ArgumentNullException("wall");
            Invoke(() =>
            {
                var core = ShellArchStoreAccess.EnsureShellArch(wall.Index);
                AmsExchangeMapping.ApplyShellArch(wall, core);
                ShellArchStoreAccess.MarkDirty();
            });
        }

        public void DeleteArchWall(int index)
        {
            Invoke(() =>
            {
                var walls = StructuralModelStore.Instance.Model.ShellArchElements;
                // Same 1..Count rule as the rebar deletes. After removal, ShellArch.Number equals
                // the remaining wall count.
                if (index <= 0 || index > walls.Count) throw new IndexOutOfRangeException("Arch wall index " + index + " does not exist.");
                walls.RemoveAt(index);
                ShellArch.Number = walls.Count;
                ShellArchStoreAccess.MarkDirty();
            });
        }

        public IReadOnlyList<ArchDoorTypeInfo> GetDoorTypes()
        {
            return Invoke(() => { var result = new List<ArchDoorTypeInfo>(); foreach (var t in StructuralModelStore.Instance.Model.ArchDoorTypes) if (t != null) result.Add(ToDoorType(t)); return result; });
        }
        public IReadOnlyList<ArchWindowTypeInfo> GetWindowTypes()
        {
            return Invoke(() => { var result = new List<ArchWindowTypeInfo>(); foreach (var t in StructuralModelStore.Instance.Model.ArchWindowTypes) if (t != null) result.Add(ToWindowType(t)); return result; });
        }
        public IReadOnlyList<ArchOpeningTypeInfo> GetOpeningTypes()
        {
            return Invoke(() => { var result = new List<ArchOpeningTypeInfo>(); foreach (var t in StructuralModelStore.Instance.Model.ArchOpeningTypes) if (t != null) result.Add(ToOpeningType(t)); return result; });
        }

        /// <summary>
        /// A positive type.Index overwrites that slot, and otherwise the type is appended. A null
        /// Name is stored as an empty string. ArchDoorS.Number is only raised.
        /// </summary>
        public int SetDoorType(ArchDoorTypeInfo type)
        {
            if (type == null) throw new ArgumentNullException("type");
            return Invoke(() =>
            {
                int index = type.Index > 0 ? type.Index : StructuralModelStore.Instance.Model.ArchDoorTypes.Count + 1;
                var t = ArchOpeningStoreAccess.EnsureDoorType(index);
                t.Name = type.Name ?? string.Empty; t.Width = type.Width; t.Height = type.Height; t.Thickness = type.Thickness;
                t.Depth = type.Depth; t.SwingDegrees = type.SwingDegrees; t.LeafCount = type.LeafCount; t.Index = index;
                if (ArchDoorS.Number < index) ArchDoorS.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Same pattern as SetDoorType. Windows carry SillHeight and Shape in place of the door's
        /// swing and leaf fields.
        /// </summary>
        public int SetWindowType(ArchWindowTypeInfo type)
        {
            if (type == null) throw new ArgumentNullException("type");
            return Invoke(() =>
            {
                int index = type.Index > 0 ? type.Index : StructuralModelStore.Instance.Model.ArchWindowTypes.Count + 1;
                var t = ArchOpeningStoreAccess.EnsureWindowType(index);
                t.Name = type.Name ?? string.Empty; t.Width = type.Width; t.Height = type.Height; t.Thickness = type.Thickness;
                t.Depth = type.Depth; t.SillHeight = type.SillHeight; t.Shape = type.Shape; t.Index = index;
                if (ArchWindowS.Number < index) ArchWindowS.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Same pattern again. Opening types copy no Thickness, only name, width, height, sill
        /// height and depth.
        /// </summary>
        public int SetOpeningType(ArchOpeningTypeInfo type)
        {
            if (type == null) throw new ArgumentNullException("type");
            return Invoke(() =>
            {
                int index = type.Index > 0 ? type.Index : StructuralModelStore.Instance.Model.ArchOpeningTypes.Count + 1;
                var t = ArchOpeningStoreAccess.EnsureOpeningType(index);
                t.Name = type.Name ?? string.Empty; t.Width = type.Width; t.Height = type.Height;
                t.SillHeight = type.SillHeight; t.Depth = type.Depth; t.Index = index;
                if (ArchOpeningS.Number < index) ArchOpeningS.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        public ArchHostedOpeningInfo GetDoor(int index)
        {
            // Returns null when no door exists at that index. Otherwise the door's fields,
            // including its swing settings, are packed into an ArchHostedOpeningInfo by ToHosted.
            return Invoke(() => { StructuralShellArchDoor d; return ArchOpeningStoreAccess.TryGetDoor(index, out d) && d != null ? ToHosted(d.Index, d.DoorTypeIndex, d.ShellArchIndex, d.OffsetAlong, d.SillHeight, d.SwingSide, d.SwingOut, d.Visible) : null; });
        }
        public ArchHostedOpeningInfo GetWindow(int index)
        {
            // Windows have no swing, so ToHosted receives 0 for both swing side and swing out.
            return Invoke(() => { StructuralShellArchWindow w; return ArchOpeningStoreAccess.TryGetWindow(index, out w) && w != null ? ToHosted(w.Index, w.WindowTypeIndex, w.ShellArchIndex, w.OffsetAlong, w.SillHeight, 0, 0, w.Visible) : null; });
        }
        public ArchHostedOpeningInfo GetOpening(int index)
        {
            // Openings likewise pass 0 for both swing values.
            return Invoke(() => { StructuralShellArchOpening o; return ArchOpeningStoreAccess.TryGetOpening(index, out o) && o != null ? ToHosted(o.Index, o.OpeningTypeIndex, o.ShellArchIndex, o.OffsetAlong, o.SillHeight, 0, 0, o.Visible) : null; });
        }

        public int AddDoor(int wallIndex, int typeIndex, double offsetAlong, double sillHeight = 0, int swingSide = 0, int swingOut = 0)
        {
            return Invoke(() =>
            {
                StructuralShellArchElement wall;
                // The host wall must already exist, otherwise the call throws before anything is
                // created.
                if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall)) throw new IndexOutOfRangeException("Arch wall " + wallIndex + " does not exist.");
                // The type index is clamped to at least 1, and EnsureDoorType supplies the type at
                // that slot. For example, typeIndex 0 or -2 both use type 1. The stored
                // DoorTypeIndex is then taken from t.Index.
                var t = ArchOpeningStoreAccess.EnsureDoorType(Math.Max(1, typeIndex));
                // New doors are always appended at Count + 1 and start with Visible 0.
                int index = StructuralModelStore.Instance.Model.ShellArchDoors.Count + 1;
                var d = ArchOpeningStoreAccess.EnsureDoor(index);
                d.DoorTypeIndex = t.Index; d.ShellArchIndex = wallIndex; d.OffsetAlong = offsetAlong; d.SillHeight = sillHeight;
                d.SwingSide = swingSide; d.SwingOut = swingOut; d.Visible = 0; d.Index = index;
                if (ShellArchDoor.Number < index) ShellArchDoor.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// The default sillHeight of -1 falls back to the type's sill height.
        /// </summary>
        public int AddWindow(int wallIndex, int typeIndex, double offsetAlong, double sillHeight = -1)
        {
            return Invoke(() =>
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall)) throw new IndexOutOfRangeException("Arch wall " + wallIndex + " does not exist.");
                var t = ArchOpeningStoreAccess.EnsureWindowType(Math.Max(1, typeIndex));
                int index = StructuralModelStore.Instance.Model.ShellArchWindows.Count + 1;
                var w = ArchOpeningStoreAccess.EnsureWindow(index);
                // Any negative sill height uses t.SillHeight. For example, with a type sill of
                // 0.9, a call with -1 stores 0.9, while an explicit 0 stores 0.
                w.WindowTypeIndex = t.Index; w.ShellArchIndex = wallIndex; w.OffsetAlong = offsetAlong; w.SillHeight = sillHeight >= 0 ? sillHeight : t.SillHeight;
                w.Visible = 0; w.Index = index;
                if (ShellArchWindow.Number < index) ShellArchWindow.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Same flow as AddWindow: the wall must exist, the type index is clamped to at least 1,
        /// the opening is appended, and a negative sill height falls back to the type's.
        /// </summary>
        public int AddOpening(int wallIndex, int typeIndex, double offsetAlong, double sillHeight = -1)
        {
            return Invoke(() =>
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall)) throw new IndexOutOfRangeException("Arch wall " + wallIndex + " does not exist.");
                var t = ArchOpeningStoreAccess.EnsureOpeningType(Math.Max(1, typeIndex));
                int index = StructuralModelStore.Instance.Model.ShellArchOpenings.Count + 1;
                var o = ArchOpeningStoreAccess.EnsureOpening(index);
                o.OpeningTypeIndex = t.Index; o.ShellArchIndex = wallIndex; o.OffsetAlong = offsetAlong; o.SillHeight = sillHeight >= 0 ? sillHeight : t.SillHeight;
                o.Visible = 0; o.Index = index;
                if (ShellArchOpening.Number < index) ShellArchOpening.Number = index;
                ArchOpeningStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Writes every field, including Visible, into the slot at door.Index. Unlike AddDoor, the
        /// wall and type indices are stored without checking that they exist.
        /// </summary>
        public void UpdateDoor(ArchHostedOpeningInfo door)
        {
            if (door == null) throw new ArgumentNullException("door");
            Invoke(() => { var d = ArchOpeningStoreAccess.EnsureDoor(door.Index); d.DoorTypeIndex = door.TypeIndex; d.ShellArchIndex = door.WallIndex; d.OffsetAlong = door.OffsetAlong; d.SillHeight = door.SillHeight; d.SwingSide = door.SwingSide; d.SwingOut = door.SwingOut; d.Visible = door.Visible; ArchOpeningStoreAccess.MarkDirty(); });
        }
        /// <summary>
        /// Same overwrite as UpdateDoor, minus the swing fields that windows do not have.
        /// </summary>
        public void UpdateWindow(ArchHostedOpeningInfo window)
        {
            if (window == null) throw new ArgumentNullException("window");
            Invoke(() => { var w = ArchOpeningStoreAccess.EnsureWindow(window.Index); w.WindowTypeIndex = window.TypeIndex; w.ShellArchIndex = window.WallIndex; w.OffsetAlong = window.OffsetAlong; w.SillHeight = window.SillHeight; w.Visible = window.Visible; ArchOpeningStoreAccess.MarkDirty(); });
        }
        /// <summary>
        /// Same overwrite for openings. The type, wall, offset, sill and visibility values are
        /// taken as given.
        /// </summary>
        public void UpdateOpening(ArchHostedOpeningInfo opening)
        {
            if (opening == null) throw new ArgumentNullException("opening");
            Invoke(() => { var o = ArchOpeningStoreAccess.EnsureOpening(opening.Index); o.OpeningTypeIndex = opening.TypeIndex; o.ShellArchIndex = opening.WallIndex; o.OffsetAlong = opening.OffsetAlong; o.SillHeight = opening.SillHeight; o.Visible = opening.Visible; ArchOpeningStoreAccess.MarkDirty(); });
        }
        #endregion
    }
}
