/*
 * Exposes the architecture and shear-wall rebar parts of the add-in API: roof sections, roofs,
 * stairs, railings and their types, shell doors, windows and openings, and shear-wall pier rebar
 * with its design settings. Every public member wraps its work in Invoke and reads or writes the
 * shared StructuralModelStore.Instance.Model, with AmsExchangeMapping converting between stored
 * elements and the exchange objects callers see. Writes follow one pattern: choose a 1-based index
 * (the caller's, or Count + 1 to append), Ensure that slot, apply the data, stamp Index, then mark
 * the store dirty. The nested helpers end batched updates, hold rollback snapshots, report
 * progress with Escape cancellation, and pin the invariant culture. An Evaluator computes lower
 * and upper bounds for load cases, patterns and combinations by recursion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO
{
    /// <summary>
    /// The public entry point of the AMS add-in.
    /// </summary>
    public partial class AMSAPI : IAMSApi,
        IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi,
        IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2,
        IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi,
        IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3,
        IAMSFrameNonlinearApi,IAMSCableApi,IAMSCableBatchApi,
        IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi,
        IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi,
        IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
    {
        /// <summary>
        /// API version this build speaks.
        /// </summary>
        public static readonly Version CurrentApiVersion = ParseApiVersionOrThrow("2.29");

        /// <summary>
        /// Unit labels, all built from metres, newtons, kilograms, seconds, radians and degrees
        /// Celsius; their order in the array is the only order the labels have here.
        /// </summary>
        private static readonly string[] ApiUnits = new string[]
        {
            "m", "m", "rad", "N", "N/m", "N/m2", "N.m", "N.m/m", "N/m2", "-", "N/m", "N.m/rad", "kg", "s", "m/s2",
            "N/m3", "kg/m3", "1/degC"
        };

        #region Architecture / geometric shell openings (doors, windows, holes)

        /// <summary>
        /// Removes the door at a 1-based index through RemoveAt, which then sets
        /// ShellArchDoor.Number to the new count, so deleting one of 5 doors leaves Number at 4.
        /// </summary>
        public void DeleteDoor(int index)
        {
            Invoke(() => RemoveAt(StructuralModelStore.Instance.Model.ShellArchDoors, index,
                n => ShellArchDoor.Number = n));
        }

        /// <summary>
        /// Same flow as DeleteDoor, keeping ShellArchWindow.Number equal to the window count after
        /// removal.
        /// </summary>
        public void DeleteWindow(int index)
        {
            Invoke(() => RemoveAt(StructuralModelStore.Instance.Model.ShellArchWindows, index,
                n => ShellArchWindow.Number = n));
        }

        /// <summary>
        /// Same flow as DeleteDoor, keeping ShellArchOpening.Number equal to the opening count
        /// after removal.
        /// </summary>
        public void DeleteOpening(int index)
        {
            Invoke(() => RemoveAt(StructuralModelStore.Instance.Model.ShellArchOpenings, index,
                n => ShellArchOpening.Number = n));
        }

        // ---- Architecture / typed hosted openings + roof sections ----

        public IReadOnlyList<RoofSectionInfo> GetRoofSections()
        {
            // Builds a fresh list on each call, so callers can change the result without touching
            // the store.
            return Invoke<IReadOnlyList<RoofSectionInfo>>(() =>
            {
                var list = new List<RoofSectionInfo>();
                foreach (var r in StructuralModelStore.Instance.Model.RoofSections)
                {
                    // Null slots in the store are skipped, so the result can hold fewer entries
                    // than RoofSections.Count and a position in it need not match Index.
                    if (r == null) continue;
                    // A non-positive TotalThickness falls back to AllThickness; for example
                    // TotalThickness 0 with AllThickness 0.25 reports 0.25.
                    var info = new RoofSectionInfo
                    {
                        Index = r.Index,
                        Name = r.Name ?? string.Empty,
                        TotalThickness = r.TotalThickness > 0 ? r.TotalThickness : r.AllThickness
                    };
                    foreach (var l in r.Layers)
                    {
                        // Null layers are left out, so LayersNumber on the stored section can be
                        // larger than the reported layer count.
                        if (l == null) continue;
                        info.Layers.Add(new ArchLayerInfo
                        {
                            Function = l.Function ?? string.Empty,
                            MaterialIndex = l.MaterialIndex,
                            Thickness = l.Thickness,
                            Structural = l.Structural
                        });
                    }
                    list.Add(info);
                }
                return list;
            });
        }

        public int SetRoofSection(RoofSectionInfo section)
        {
            if (section == null) throw new ArgumentNullException("section");
            return Invoke<int>(() =>
            {
                // A positive Index overwrites that section; otherwise the section is appended, so
                // with 3 sections and Index 0 the new section becomes 4.
                int n = section.Index > 0 ? section.Index : StructuralModelStore.Instance.Model.RoofSections.Count + 1;
                var r = RoofSectionStoreAccess.Ensure(n);
                r.Name = section.Name ?? string.Empty;
                // Layers are replaced as a whole rather than merged; a null Layers list leaves the
                // section with no layers.
                r.Layers.Clear();
                double sum = 0;
                if (section.Layers != null)
                    foreach (var l in section.Layers)
                    {
                        r.Layers.Add(new StructuralRoofLayer
                        {
                            Function = l.Function ?? string.Empty,
                            MaterialIndex = l.MaterialIndex,
                            Thickness = l.Thickness,
                            Structural = l.Structural
                        });
                        // The running sum is the thickness used when the caller gives no total.
                        sum += l.Thickness;
                    }
                r.LayersNumber = r.Layers.Count;
                // An explicit positive total wins over the layer sum; layers of 0.1 and 0.05 with
                // TotalThickness 0 store 0.15, and both thickness fields are kept equal.
                r.AllThickness = section.TotalThickness > 0 ? section.TotalThickness : sum;
                r.TotalThickness = r.AllThickness;
                // Index is stamped after Ensure so the stored section carries the number that is
                // returned.
                r.Index = n;
                StructuralModelStore.Instance.MarkDirty();
                return n;
            });
        }

        public RoofInfo GetRoof(int index)
        {
            return Invoke<RoofInfo>(() =>
            {
                StructuralRoofElement r;
                // A missing or null roof gives null rather than an exception.
                if (!RoofStoreAccess.TryGet(index, out r) || r == null) return null;
                return AmsExchangeMapping.FromRoof(r);
            });
        }

        public IReadOnlyList<RoofInfo> GetRoofs()
        {
            return Invoke<IReadOnlyList<RoofInfo>>(() =>
            {
                var list = new List<RoofInfo>();
                // Null roof slots are skipped, so list positions need not match roof indexes.
                foreach (var r in StructuralModelStore.Instance.Model.RoofElements)
                {
                    if (r == null) continue;
                    list.Add(AmsExchangeMapping.FromRoof(r));
                }
                return list;
            });
        }

        public int AddRoof(RoofInfo roof)
        {
            if (roof == null) throw new ArgumentNullException("roof");
            return Invoke<int>(() =>
            {
                // AddRoof always appends at Count + 1 and ignores any Index the caller set.
                int index = StructuralModelStore.Instance.Model.RoofElements.Count + 1;
                var el = RoofStoreAccess.Ensure(index);
                // The index is written back into the caller's object before mapping, so ApplyRoof
                // and the caller both see the new number.
                roof.Index = index;
                AmsExchangeMapping.ApplyRoof(roof, el);
                // Index is set again after ApplyRoof so the element ends with the returned index
                // whatever the mapping wrote.
                el.Index = index;
                StructuralModelStore.Instance.MarkDirty();
                return index;
            });
        }

        public void UpdateRoof(RoofInfo roof)
        {
            if (roof == null) throw new ArgumentNullException("roof");
            Invoke(() =>
            {
                // Unlike AddRoof, the target slot comes from the caller's Index and goes through
                // Ensure, and Index is not re-stamped after mapping.
                var el = RoofStoreAccess.Ensure(roof.Index);
                AmsExchangeMapping.ApplyRoof(roof, el);
                StructuralModelStore.Instance.MarkDirty();
            });
        }

        public void DeleteRoof(int index)
        {
            // This method does no range check and no MarkDirty call of its own; both are left to
            // RoofStoreAccess.RemoveAt.
            Invoke(() => { RoofStoreAccess.RemoveAt(index); });
        }

        public StairInfo GetStair(int index)
        {
            return Invoke<StairInfo>(() =>
            {
                StairElements s;
                // A missing or null stair gives null rather than an exception.
                if (!StairStoreAccess.TryGetStair(index, out s) || s == null) return null;
                return AmsExchangeMapping.FromStairGeometry(s);
            });
        }

        public IReadOnlyList<StairInfo> GetStairs()
        {
            return Invoke<IReadOnlyList<StairInfo>>(() =>
            {
                var list = new List<StairInfo>();
                // Null stair slots are skipped, so list positions need not match stair indexes.
                foreach (var s in StructuralModelStore.Instance.Model.Stairs)
                {
                    if (s == null) continue;
                    list.Add(AmsExchangeMapping.FromStairGeometry(s));
                }
                return list;
            });
        }

        public int AddStair(StairInfo stair)
        {
            if (stair == null) throw new ArgumentNullException("stair");
            return Invoke<int>(() =>
            {
                // Always appends at Count + 1; the caller's Index is overwritten with the new
                // number before the geometry is applied.
                int index = StructuralModelStore.Instance.Model.Stairs.Count + 1;
                var s = StairStoreAccess.EnsureStair(index);
                stair.Index = index;
                AmsExchangeMapping.ApplyStairGeometry(stair, s);
                // Re-stamped after mapping so the stored stair matches the returned index.
                s.Index = index;
                StructuralModelStore.Instance.MarkDirty();
                return index;
            });
        }

        public void UpdateStair(StairInfo stair)
        {
            if (stair == null) throw new ArgumentNullException("stair");
            Invoke(() =>
            {
                // The target slot is the caller's Index; nothing is appended when that index
                // already exists.
                var s = StairStoreAccess.EnsureStair(stair.Index);
                AmsExchangeMapping.ApplyStairGeometry(stair, s);
                StructuralModelStore.Instance.MarkDirty();
            });
        }

        public void DeleteStair(int index)
        {
            // Range checking, if any, is left to StairStoreAccess.RemoveStairAt; this method adds
            // none.
            Invoke(() => StairStoreAccess.RemoveStairAt(index));
        }

        #endregion

        #region Railings — types (layout/finish only) and members (location)

        public int RailingTypeCount
        {
            // Reads the raw count without seeding the default types that GetRailingTypes adds, so
            // it can be 0 before the first GetRailingTypes or AddRailing call.
            get { return Invoke<int>(() => StructuralModelStore.Instance.Model.RailingTypes.Count); }
        }

        public int RailingCount
        {
            get { return Invoke<int>(() => StructuralModelStore.Instance.Model.Railings.Count); }
        }

        public IReadOnlyList<RailingTypeInfo> GetRailingTypes()
        {
            return Invoke<IReadOnlyList<RailingTypeInfo>>(() =>
            {
                // Default types are seeded first, so the list reflects them even on a model that
                // has never defined a railing type.
                RailingStoreAccess.EnsureDefaultTypes();
                var list = new List<RailingTypeInfo>();
                foreach (var t in StructuralModelStore.Instance.Model.RailingTypes)
                {
                    if (t != null) list.Add(AmsExchangeMapping.FromRailingType(t));
                }
                return list;
            });
        }

        public RailingTypeInfo GetRailingType(int index)
        {
            return Invoke<RailingTypeInfo>(() =>
            {
                StructuralRailingType t;
                // A missing or null type gives null.
                return RailingStoreAccess.TryGetType(index, out t) && t != null ? AmsExchangeMapping.FromRailingType(t) : null;
            });
        }

        public int SetRailingType(RailingTypeInfo type)
        {
            if (type == null) throw new ArgumentNullException("type");
            return Invoke<int>(() =>
            {
                // A positive Index overwrites that type; otherwise the type is appended at Count +
                // 1.
                int index = type.Index > 0 ? type.Index : StructuralModelStore.Instance.Model.RailingTypes.Count + 1;
                var t = RailingStoreAccess.EnsureType(index);
                AmsExchangeMapping.ApplyRailingType(type, t);
                t.Index = index;
                // RailingS.Number is only ever raised here: with Number 2, writing type 5 sets it
                // to 5, and writing type 3 later leaves it at 5.
                if (global::MIBEZO.RailingS.Number < index) global::MIBEZO.RailingS.Number = index;
                // Railing writes are marked dirty through RailingStoreAccess rather than directly
                // on StructuralModelStore.
                RailingStoreAccess.MarkDirty();
                return index;
            });
        }

        public RailingInfo GetRailing(int index)
        {
            return Invoke<RailingInfo>(() =>
            {
                StructuralRailingElement r;
                // A missing or null railing gives null.
                return RailingStoreAccess.TryGet(index, out r) && r != null ? AmsExchangeMapping.FromRailing(r) : null;
            });
        }

        public IReadOnlyList<RailingInfo> GetRailings()
        {
            return Invoke<IReadOnlyList<RailingInfo>>(() =>
            {
                var list = new List<RailingInfo>();
                foreach (var r in StructuralModelStore.Instance.Model.Railings)
                {
                    // Null railing slots are skipped, so list positions need not match railing
                    // indexes.
                    if (r != null) list.Add(AmsExchangeMapping.FromRailing(r));
                }
                return list;
            });
        }

        public int AddRailing(RailingInfo railing)
        {
            if (railing == null) throw new ArgumentNullException("railing");
            return Invoke<int>(() =>
            {
                // Default types are seeded before the new member is typed.
                RailingStoreAccess.EnsureDefaultTypes();
                // Always appends at Count + 1, writing the new number back into the caller's
                // object.
                int index = StructuralModelStore.Instance.Model.Railings.Count + 1;
                var member = RailingStoreAccess.Ensure(index);
                railing.Index = index;
                // A TypeIndex below 1 is coerced to 1 on the caller's object before mapping, so
                // the member always names a positive type index.
                if (railing.TypeIndex < 1) railing.TypeIndex = 1;
                AmsExchangeMapping.ApplyRailing(railing, member);
                member.Index = index;
                StructuralRailingType t;
                // When the type exists, its layout and finish are copied onto the member after
                // mapping; when it does not, the member keeps only the mapped values.
                if (RailingStoreAccess.TryGetType(member.TypeIndex, out t) && t != null)
                    RailingStoreAccess.ApplyTypeToElement(member, t);
                RailingStoreAccess.MarkDirty();
                return index;
            });
        }

        public void UpdateRailing(RailingInfo railing)
        {
            if (railing == null) throw new ArgumentNullException("railing");
            Invoke(() =>
            {
                // Update maps the caller's data but does not reapply the railing type the way
                // AddRailing does.
                var member = RailingStoreAccess.Ensure(railing.Index);
                AmsExchangeMapping.ApplyRailing(railing, member);
                RailingStoreAccess.MarkDirty();
            });
        }

        public void DeleteRailing(int index)
        {
            Invoke(() =>
            {
                // Indexes are 1-based: 0, negatives and anything past Count throw before the store
                // is touched.
                if (index <= 0 || index > RailingStoreAccess.Count)
                    throw new IndexOutOfRangeException("Railing index " + index + " does not exist.");
                RailingStoreAccess.RemoveAt(index);
            });
        }

        /// <summary>
        /// Shared delete for indexed collections: it checks the 1-based range, removes the entry,
        /// then hands the new count to syncNumber.
        /// </summary>
        private static void RemoveAt<T>(IndexedEntityCollection<T> c, int index, Action<int> syncNumber)
            where T : class, IStructuralEntity
        {
            if (index <= 0 || index > c.Count)
                throw new IndexOutOfRangeException("Index " + index + " does not exist.");
            c.RemoveAt(index);
            // The counter is synced after removal so it receives the post-delete count; with 4
            // items, deleting one passes 3.
            syncNumber(c.Count);
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Copies a stored door type into its exchange form, turning a null Name into an empty
        /// string.
        /// </summary>
        private static ArchDoorTypeInfo ToDoorType(StructuralArchDoorType t)
        {
            return new ArchDoorTypeInfo
            {
                Index = t.Index, Name = t.Name ?? string.Empty, Width = t.Width, Height = t.Height,
                Thickness = t.Thickness, Depth = t.Depth, SwingDegrees = t.SwingDegrees, LeafCount = t.LeafCount
            };
        }

        /// <summary>
        /// Copies a stored window type into its exchange form, turning a null Name into an empty
        /// string.
        /// </summary>
        private static ArchWindowTypeInfo ToWindowType(StructuralArchWindowType t)
        {
            return new ArchWindowTypeInfo
            {
                Index = t.Index, Name = t.Name ?? string.Empty, Width = t.Width, Height = t.Height,
                Thickness = t.Thickness, Depth = t.Depth, SillHeight = t.SillHeight, Shape = t.Shape
            };
        }

        /// <summary>
        /// Copies a stored opening type into its exchange form, turning a null Name into an empty
        /// string.
        /// </summary>
        private static ArchOpeningTypeInfo ToOpeningType(StructuralArchOpeningType t)
        {
            return new ArchOpeningTypeInfo
            {
                Index = t.Index, Name = t.Name ?? string.Empty, Width = t.Width, Height = t.Height,
                SillHeight = t.SillHeight, Depth = t.Depth
            };
        }

        /// <summary>
        /// Packs the positional values of a hosted door, window or opening into one exchange
        /// object, field for field.
        /// </summary>
        private static ArchHostedOpeningInfo ToHosted(int index, int type, int wall, double along,
            double sill, int swingSide, int swingOut, int visible)
        {
            return new ArchHostedOpeningInfo
            {
                Index = index, TypeIndex = type, WallIndex = wall, OffsetAlong = along,
                SillHeight = sill, SwingSide = swingSide, SwingOut = swingOut, Visible = visible
            };
        }

        #endregion

        #region Shear-wall rebar

        public int ShearWallPierCount
        {
            // Count of shear-wall piers as ShearWallRebarStoreAccess reports it.
            get { return Invoke<int>(() => ShearWallRebarStoreAccess.Count); }
        }

        public ShearWallPierRebarData GetShearWallPierRebar(int index)
        {
            return Invoke<ShearWallPierRebarData>(() =>
            {
                StructuralShearWallPier p;
                // A missing or null pier gives null; ExportShearWallPierRebarJson turns that null
                // into an exception.
                return ShearWallRebarStoreAccess.TryGet(index, out p) && p != null ? AmsExchangeMapping.FromShearWallPier(p) : null;
            });
        }

        public IReadOnlyList<ShearWallPierRebarData> GetShearWallPierRebars()
        {
            return Invoke<IReadOnlyList<ShearWallPierRebarData>>(() =>
            {
                var list = new List<ShearWallPierRebarData>();
                // Null pier slots are skipped, so list positions need not match pier indexes.
                foreach (var p in StructuralModelStore.Instance.Model.ShearWallPiers)
                {
                    if (p != null) list.Add(AmsExchangeMapping.FromShearWallPier(p));
                }
                return list;
            });
        }

        public int SetShearWallPierRebar(ShearWallPierRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // A positive data.Index overwrites that pier; any other value becomes 0, which
            // WriteShearWallPier treats as append.
            return Invoke<int>(() => WriteShearWallPier(data, data.Index > 0 ? data.Index : 0));
        }

        public int AddShearWallPierRebar(ShearWallPierRebarData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // Always appends, ignoring data.Index.
            return Invoke<int>(() => WriteShearWallPier(data, 0));
        }

        public void DeleteShearWallPierRebar(int index)
        {
            Invoke(() =>
            {
                // Indexes are 1-based; values outside 1..Count throw before removal.
                if (index <= 0 || index > ShearWallRebarStoreAccess.Count)
                    throw new IndexOutOfRangeException("Shear-wall pier index " + index + " does not exist.");
                ShearWallRebarStoreAccess.RemoveAt(index);
            });
        }

        public ShearWallDesignSettingsInfo GetShearWallDesignSettings()
        {
            return Invoke<ShearWallDesignSettingsInfo>(() =>
                AmsExchangeMapping.FromShearWallSettings(ShearWallRebarStoreAccess.Settings));
        }

        public void SetShearWallDesignSettings(ShearWallDesignSettingsInfo settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            Invoke(() =>
            {
                // The settings are applied to the live settings object before the push below, so
                // the push sees the new values.
                AmsExchangeMapping.ApplyShearWallSettings(settings, ShearWallRebarStoreAccess.Settings);
                // A failing push to designer edits is swallowed, so the settings still count as
                // saved and the store is still marked dirty.
                try
                {
                    ShearWallRebarStoreAccess.PushProvidedToDesignerEdits();
                }
                catch
                {
                }

                ShearWallRebarStoreAccess.MarkDirty();
            });
        }

        public void SyncShearWallRebarFromDesigner()
        {
            // Pulls rebar from the designer session into the store.
            Invoke(() => ShearWallRebarStoreAccess.SyncFromDesignerSession());
        }

        public void PushShearWallRebarToDesignerEdits()
        {
            // Unlike SetShearWallDesignSettings, exceptions from the push reach the caller here.
            Invoke(() => ShearWallRebarStoreAccess.PushProvidedToDesignerEdits());
        }

        public string ExportShearWallPierRebarJson(int index)
        {
            // The license is checked before any lookup, so an unlicensed call fails even for a
            // valid index.
            if (!License.CanSaveOrExport())
                throw new InvalidOperationException("Export requires a license.");
            // Goes through the public getter, which runs its own Invoke.
            var d = GetShearWallPierRebar(index);
            if (d == null)
                throw new IndexOutOfRangeException("Shear-wall pier index " + index + " does not exist.");
            return AmsExchangeMapping.ToJson(d);
        }

        public int ImportShearWallPierRebarJson(string json, int index = 0)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON is empty.", "json");
            // Null from deserialization is treated as wrong JSON rather than as an empty pier.
            var d = AmsExchangeMapping.FromJson<ShearWallPierRebarData>(json);
            if (d == null) throw new ArgumentException("JSON is not a ShearWallPierRebarData object.", "json");
            // A positive index argument overrides the Index in the JSON; with 0 the JSON's own
            // Index decides between overwrite (positive) and append.
            if (index > 0) d.Index = index;
            return SetShearWallPierRebar(d);
        }

        private int WriteShearWallPier(ShearWallPierRebarData data, int index)
        {
            // A non-positive index appends; with 4 piers the new one becomes 5.
            if (index <= 0) index = ShearWallRebarStoreAccess.Count + 1;
            var pier = ShearWallRebarStoreAccess.Ensure(index);
            AmsExchangeMapping.ApplyToShearWallPier(data, pier);
            // Stamped after mapping so the pier's Index matches the returned value even if the
            // data carried another.
            pier.Index = index;
            ShearWallRebarStoreAccess.MarkDirty();
            return index;
        }

        #endregion

        #region Nested helpers

        /// <summary>
        /// Disposable returned for a batched update; disposing it calls EndUpdate on the owning
        /// API.
        /// </summary>
        private sealed class UpdateScope : IDisposable
        {
            private AMSAPI api;

            public UpdateScope(AMSAPI api)
            {
                this.api = api;
            }

            public void Dispose()
            {
                // Exchange nulls the field atomically, so a second or concurrent Dispose finds
                // null and EndUpdate runs at most once.
                var owner = Interlocked.Exchange(ref api, null);
                if (owner != null) owner.EndUpdate();
            }
        }

        /// <summary>
        /// Groups edits into one update: a file snapshot is taken first for Rollback, Commit
        /// records an undo snapshot, and Release ends the update scope and deletes the snapshot
        /// file.
        /// </summary>
        private sealed class Transaction : IAMSTransaction2, IAMSTransaction, IDisposable
        {
            private readonly AMSAPI api;
            private IDisposable scope;
            private string rollbackFile;

            public string Name { get; private set; }
            public bool IsCommitted { get; private set; }
            public bool IsRolledBack { get; private set; }
            public bool UndoSnapshotCreated { get; private set; }

            public Transaction(AMSAPI api, string name)
            {
                this.api = api;
                Name = name;
                try
                {
                    // A random GUID in the name keeps concurrent transactions from sharing a
                    // snapshot file.
                    string path = Path.Combine(Path.GetTempPath(),
                        "AMS_api_rollback_" + Guid.NewGuid().ToString("N") + ".tmp");
                    api.Invoke(() => api.mainForm.ApiWriteRollbackSnapshot(path));
                    rollbackFile = path;
                }
                catch (Exception ex)
                {
                    // A snapshot failure does not stop the transaction; it is logged and only
                    // Rollback later fails.
                    rollbackFile = null;
                    api.Log("Transaction '" + Name + "': rollback snapshot could not be created: " + ex.Message,
                        LogLevel.Warning);
                }
                // The update scope starts after the snapshot, so the snapshot captures the model
                // before any edit.
                scope = api.BeginUpdate();
            }

            public void Commit()
            {
                // Repeated Commit is a no-op; Commit after Rollback throws.
                if (IsCommitted) return;
                if (IsRolledBack) throw new InvalidOperationException("The transaction was rolled back.");
                IsCommitted = true;
                // IsCommitted is set before the undo snapshot, so a failing snapshot still leaves
                // the transaction committed and blocks Rollback.
                UndoSnapshotCreated = api.CreateUndoSnapshot();
                Release();
            }

            public void Rollback()
            {
                // Repeated Rollback is a no-op; Rollback after Commit throws.
                if (IsRolledBack) return;
                if (IsCommitted)
                    throw new InvalidOperationException("The transaction is already committed; use Undo instead.");
                // Requires the temp file from the constructor, which is absent if the snapshot
                // failed or the file was removed.
                if (rollbackFile == null || !File.Exists(rollbackFile))
                    throw new InvalidOperationException("No rollback snapshot is available for this transaction.");
                // Analysis is invalidated before the restore replaces the model.
                api.InvalidateAnalysisForEdit();
                string path = rollbackFile;
                // A local copy of the path is used because Release swaps the field to null.
                api.Invoke(() => api.mainForm.ApiRestoreRollbackSnapshot(path));
                // IsRolledBack is set only after a successful restore; if the restore throws,
                // Release is skipped and the snapshot file stays for another try.
                IsRolledBack = true;
                Release();
            }

            public void Dispose()
            {
                // Disposing without Commit or Rollback keeps the edits but records no undo
                // snapshot, so only a warning is logged.
                if (!IsCommitted && !IsRolledBack)
                    api.Log("Transaction '" + Name +
                            "' disposed without Commit: model changes are kept, no undo snapshot recorded.",
                        LogLevel.Warning);
                Release();
            }

            private void Release()
            {
                // Both fields are taken with Exchange, so calling Release from Commit and again
                // from Dispose ends the scope and deletes the file only once.
                var s = Interlocked.Exchange(ref scope, null);
                if (s != null) s.Dispose();
                string file = Interlocked.Exchange(ref rollbackFile, null);
                if (file != null)
                {
                    try
                    {
                        // A failed delete is ignored so Commit, Rollback and Dispose do not throw
                        // over a leftover temp file.
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Progress reporting for long work; cancellation comes from Cancel or, when allowCancel is
        /// true, from Escape being held while a form of the process is active.
        /// </summary>
        private sealed class ProgressScope : IProgressScope, IDisposable
        {
            private const int VkEscape = 27;
            private readonly AMSAPI api;
            private readonly bool allowCancel;
            private bool disposed;
            private readonly CancellationTokenSource cts = new CancellationTokenSource();

            public ProgressScope(AMSAPI api, string status, bool allowCancel)
            {
                this.api = api;
                this.allowCancel = allowCancel;
                // An empty or null status shows "Working..." instead.
                api.BeginProgress(string.IsNullOrEmpty(status) ? "Working..." : status);
            }

            public CancellationToken Token
            {
                get { return cts.Token; }
            }

            public bool IsCancellationRequested
            {
                get
                {
                    // After Dispose this reports false and never touches the disposed token
                    // source.
                    if (disposed) return false;
                    // Escape is polled only while cancellation is allowed and not yet requested;
                    // once cancelled, the state does not reset.
                    if (!cts.IsCancellationRequested && allowCancel && EscapePressed()) cts.Cancel();
                    return cts.IsCancellationRequested;
                }
            }

            public void Report(int percent, string status)
            {
                // Reports after Dispose are ignored.
                if (disposed) return;
                api.UpdateProgress(percent, status);
                // Reading the property polls the Escape key.
                bool cancelled = IsCancellationRequested;
            }

            public void Cancel()
            {
                // Explicit Cancel works even when allowCancel is false; only the Escape poll
                // depends on it.
                if (!disposed) cts.Cancel();
            }

            public void ThrowIfCancellationRequested()
            {
                // The exception carries the scope's token, so callers can match it to this scope.
                if (IsCancellationRequested) throw new OperationCanceledException(cts.Token);
            }

            public void Dispose()
            {
                // Guarded so EndProgress runs and the token source is disposed only once.
                if (disposed) return;
                disposed = true;
                api.EndProgress();
                cts.Dispose();
            }

            private static bool EscapePressed()
            {
                try
                {
                    // ActiveForm is null when no form of this process has focus, so Escape pressed
                    // in another application is ignored; bit 0x8000 of GetAsyncKeyState marks the
                    // key as down.
                    return Form.ActiveForm != null && (AddInNativeMethods.GetAsyncKeyState(VkEscape) & 0x8000) != 0;
                }
                catch
                {
                    // Any failure of the native call counts as not pressed.
                    return false;
                }
            }
        }

        /// <summary>
        /// Plain holder for a designation string and eight numeric dimensions, with no checks of
        /// its own.
        /// </summary>
        private sealed class SectionShapeInput
        {
            public string Designation;
            public double D;
            public double B;
            public double BF;
            public double TF;
            public double BFB;
            public double TFB;
            public double TW;
            public double TWB;
        }

        private sealed class CultureScope : IDisposable
        {
            /// <summary>
            /// The field initializer captures the culture before the constructor body switches it.
            /// </summary>
            private readonly CultureInfo prev = Thread.CurrentThread.CurrentCulture;

            /// <summary>
            /// Switches the current thread to the invariant culture for the life of the scope, so
            /// number formatting and parsing use '.' as the decimal separator.
            /// </summary>
            public CultureScope()
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            }

            public void Dispose()
            {
                // Restores the culture on whichever thread calls Dispose, so the scope must be
                // disposed on the thread that created it.
                Thread.CurrentThread.CurrentCulture = prev;
            }
        }

        /// <summary>
        /// Holds an error code and three message strings for one frame-release failure.
        /// </summary>
        private sealed class FrameReleaseError
        {
            public FrameReleaseErrorCode Code;
            public string En;
            public string Ar;
            public string Ru;

            public FrameReleaseException ToException(int frameId)
            {
                // Builds the exception for a frame id, passing null for the third argument and
                // Myglobals.TheLanguage as the last.
                return new FrameReleaseException(Code, frameId, null, En, Ar, Ru, Myglobals.TheLanguage);
            }
        }

        /// <summary>
        /// Names the slots the Evaluator reads for one case or pattern; IsRs makes each read value
        /// count as plus or minus its magnitude.
        /// </summary>
        private sealed class CaseSlots
        {
            public string Name;
            public int CaseIndex;
            public bool IsRs;
            public int[] Slots;
        }

        /// <summary>
        /// Computes per-component lower and upper bounds (N components) for a case, pattern or load
        /// combination by name, with Read filling the values of one slot.
        /// </summary>
        private sealed class Evaluator
        {
            public Dictionary<string, CaseSlots> Cases;
            public Dictionary<string, CaseSlots> Patterns;
            public SlotReader Read;
            public int N;

            /// <summary>
            /// Fills lo and hi with bounds and returns false on any failure; depth above
            /// MaxComboDepth stops runaway nesting.
            /// </summary>
            public bool Eval(string name, int depth, double[] lo, double[] hi)
            {
                if (depth > MaxComboDepth || string.IsNullOrWhiteSpace(name)) return false;
                name = name.Trim();

                int mode = 0;
                string baseName = name;
                // A "~m" suffix with m ≥ 1 selects one slot: "DEAD~2" reads only Slots[1] of DEAD.
                // "DEAD~0" and "DEAD~x" keep the whole name with mode 0, and a leading "~" is
                // never parsed.
                int tilde = name.LastIndexOf('~');
                if (tilde > 0 && int.TryParse(name.Substring(tilde + 1), out mode) && mode >= 1)
                    baseName = name.Substring(0, tilde);
                else
                    mode = 0;

                // A combination is looked up only when the base name is not a case and no mode
                // suffix was given; cases win over combinations, and combinations win over
                // patterns.
                StructuralLoadCombination combo = !Cases.ContainsKey(baseName) && mode <= 0 ? FindCombo(baseName) : null;

                CaseSlots slots;
                if (Cases.TryGetValue(baseName, out slots) ||
                    (combo == null && Patterns != null && Patterns.TryGetValue(baseName, out slots)))
                {
                    // A mode past the slot count fails: "X~3" on a two-slot case returns false.
                    if (mode > slots.Slots.Length) return false;
                    var values = new double[N];
                    bool first = true;
                    for (int s = 0; s < slots.Slots.Length; s++)
                    {
                        if (mode > 0 && s != mode - 1) continue;
                        if (!Read(slots.Slots[s], values)) return false;
                        for (int k = 0; k < N; k++)
                        {
                            // Response-spectrum slots give symmetric bounds: a value of -5 becomes
                            // [-5, 5].
                            double low = slots.IsRs ? -Math.Abs(values[k]) : values[k];
                            double high = slots.IsRs ? Math.Abs(values[k]) : values[k];
                            if (first)
                            {
                                lo[k] = low;
                                hi[k] = high;
                            }
                            else
                            {
                                // Plain slots are enveloped: values 3 and -5 from two slots give
                                // lo -5 and hi 3.
                                lo[k] = Math.Min(lo[k], low);
                                hi[k] = Math.Max(hi[k], high);
                            }
                        }
                        first = false;
                    }
                    // An empty slot array leaves first true, so the call fails instead of
                    // returning unset bounds.
                    return !first;
                }

                // A mode suffix on a combination, or a name found nowhere, fails.
                if (mode > 0 || combo == null) return false;

                ComboKind kind = ParseComboKind(combo.Type);
                int rows = combo.NumberRow;
                // When NumberRow is not positive, the row count falls back to the number of factor
                // rows, or 0.
                if (rows <= 0) rows = combo.LoadFactorRows != null ? combo.LoadFactorRows.Count : 0;

                // The bounds are reset because the additive kinds below accumulate into them.
                for (int k = 0; k < N; k++)
                {
                    lo[k] = 0d;
                    hi[k] = 0d;
                }

                bool any = false;
                var subLo = new double[N];
                var subHi = new double[N];
                // Rows are read 1-based from LoadName and ScaleFactor.
                for (int row = 1; row <= rows; row++)
                {
                    string loadName = combo.LoadName[row];
                    double factor = combo.ScaleFactor[row];
                    if (string.IsNullOrWhiteSpace(loadName)) continue;
                    // A combination that names itself fails at once; longer cycles end at the
                    // depth limit.
                    if (string.Equals(loadName.Trim(), baseName, StringComparison.OrdinalIgnoreCase)) return false;
                    // One failing member fails the whole combination rather than being skipped.
                    if (!Eval(loadName, depth + 1, subLo, subHi)) return false;

                    for (int k = 0; k < N; k++)
                    {
                        // A negative factor flips the bounds: factor -1.5 on [-2, 4] gives a = 3
                        // and b = -6, so low -6 and high 3.
                        double a = factor * subLo[k];
                        double b = factor * subHi[k];
                        double low = Math.Min(a, b);
                        double high = Math.Max(a, b);
                        // Magnitude is the larger absolute bound; for [-6, 3] it is 6.
                        double magnitude = Math.Max(Math.Abs(low), Math.Abs(high));
                        switch (kind)
                        {
                            case ComboKind.Envelope:
                                if (!any)
                                {
                                    lo[k] = low;
                                    hi[k] = high;
                                }
                                else
                                {
                                    lo[k] = Math.Min(lo[k], low);
                                    hi[k] = Math.Max(hi[k], high);
                                }
                                break;
                            case ComboKind.Absolute:
                                // Absolute sums magnitudes into hi only; lo is mirrored from hi
                                // after the loop.
                                hi[k] += magnitude;
                                break;
                            case ComboKind.Srss:
                                // SRSS sums squared magnitudes here and takes the root after the
                                // loop.
                                hi[k] += magnitude * magnitude;
                                break;
                            case ComboKind.Range:
                                // Range adds only positive parts to hi and negative parts to lo:
                                // members [-2, 3] and [1, 4] give hi 7 and lo -2.
                                hi[k] += Math.Max(high, 0d);
                                lo[k] += Math.Min(low, 0d);
                                break;
                            default:
                                // Any other kind adds bounds linearly: [-2, 3] plus [1, 4] gives
                                // [-1, 7].
                                hi[k] += high;
                                lo[k] += low;
                                break;
                        }
                    }
                    any = true;
                }

                // A combination with no usable rows fails rather than returning zeros.
                if (!any) return false;

                for (int k = 0; k < N; k++)
                {
                    if (kind == ComboKind.Srss)
                    {
                        // SRSS bounds are symmetric: magnitudes 3 and 4 give sqrt(9 + 16) = 5, so
                        // [-5, 5].
                        hi[k] = Math.Sqrt(hi[k]);
                        lo[k] = -hi[k];
                    }
                    else if (kind == ComboKind.Absolute)
                    {
                        // Absolute bounds are symmetric about zero: magnitudes 2 and 3 give [-5,
                        // 5].
                        lo[k] = -hi[k];
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Holds one modal case's name, offset and mode count with its result arrays; only Stat and
        /// Dyn start allocated, as three-element arrays, and the others start null.
        /// </summary>
        private sealed class ModalCaseData
        {
            public string Name;
            public int Offset;
            public int Modes;
            public double[] T;
            public double[] F;
            public double[] W;
            public double[,] RM;
            public double[,] Sum;
            public double[] Stat = new double[3];
            public double[] Dyn = new double[3];
        }

        private sealed partial class ModalFileData
        {
            public int ModesAll;
            public double[,,] Shape;
            public int Joints;
        }

        #endregion
    }
}
