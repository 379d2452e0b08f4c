/*
 * Reads and edits footings, links, cables, load patterns, load combinations, shell and frame
 * loads, and frame rotation on the shared structural model. Every public member runs its store
 * work inside an Invoke callback. Most editing members first call InvalidateAnalysisForEdit and
 * check their arguments, then change the stores inside Invoke and either set
 * Myglobals.TheFileIsChanged or commit the touched element through StructuralModelMutationService.
 * Load patterns are 1-based at this surface, but shell, frame and joint load records store them
 * 0-based, so writes pass loadPattern - 1 and reads add 1 back. Range checks made before Invoke
 * are repeated inside it against the current counts.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO {
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi {
        /// <summary>
        /// Walks section ids 1 through Footings.Count and keeps only those that
        /// BuildFootingSectionOrNull resolves, so the list can be shorter than the count. Each
        /// row's SectionIndex, not its list position, identifies the section. An empty model
        /// returns an empty list.
        /// </summary>
        public IReadOnlyList<FootingSectionData> GetFootingSections() {
            return Invoke(() => {
                List<FootingSectionData> rows = new List<FootingSectionData>();
                // The count is read inside the callback, together with the lookups that use it.
                int endIndex = StructuralModelStore.Instance.Model.Footings.Count;
                for (int sec = 1; sec <= endIndex; sec++) {
                    FootingSectionData footingSectionData = BuildFootingSectionOrNull(sec);
                    if (footingSectionData != null) {
                        rows.Add(footingSectionData);
                    }
                }
                return rows;
            });
        }

        /// <summary>
        /// One footing section row (name, thickness, modeling type, material index, soil index, base level and
        /// auto-base-level flag) for the documented section id; <see cref="FoundationQueryErrorCode.InvalidSection"/> when the section does not exist.
        /// </summary>
        public FootingSectionData GetFootingSection(int sectionIndex) {
            // Uses the same builder as GetFootingSections, so both methods return identical rows.
            // A null result, from an out-of-range index or a failed store lookup, becomes an
            // InvalidSection error raised from inside the callback.
            return Invoke(() => {
                FootingSectionData footingSectionData = BuildFootingSectionOrNull(sectionIndex);
                if (footingSectionData == null) {
                    throw FoundErr(FoundationQueryErrorCode.InvalidSection, $"Footing section {sectionIndex} does not exist.");
                }
                return footingSectionData;
            });
        }

        /// <summary>
        /// Checks run cheapest first: the index range against GetShellCount, then that the shell
        /// can be fetched, then that its type code equals 4. The range check comes first so the
        /// bridge is never asked for an index outside 1..count.
        /// </summary>
        static bool IsFootingShell(int index) {
            if (index < 1 || index > StructuralModelAnalysisBridge.GetShellCount()) return false;
            if (!StructuralModelAnalysisBridge.TryGetShell(index, out _)) return false;
            return StructuralModelAnalysisBridge.GetShellType(index) == 4;
        }

        /// <summary>
        /// Returns null instead of throwing when the index is outside 1..Footings.Count or the
        /// store lookup fails or yields null; callers depend on that null. A null Name becomes an
        /// empty string, Material2Index is exposed as RebarMaterialIndex, and BaseLevelAuto is true
        /// only for BaseLevelType 1, with every other value reading as false.
        /// </summary>
        static FootingSectionData BuildFootingSectionOrNull(int sectionIndex) {
            if (sectionIndex < 1 || sectionIndex > StructuralModelStore.Instance.Model.Footings.Count) return null;
            if (!FootingStoreAccess.TryGetFooting(sectionIndex, out Classes.StructuralFooting footing) || footing == null) return null;
            return new FootingSectionData {
                SectionIndex = sectionIndex,
                Name = footing.Name ?? string.Empty,
                Thickness = footing.Thickness,
                ModelingType = footing.MType,
                MaterialIndex = footing.MaterialIndex,
                RebarMaterialIndex = footing.Material2Index,
                SoilIndex = footing.SoilIndex,
                BaseLevel = footing.BaseLevel,
                BaseLevelAuto = footing.BaseLevelType == 1,
                Length = footing.Length,
                Width = footing.Width
            };
        }

        /// <summary>
        /// Builds one footing shell's geometry from its joints, shell offset and effective
        /// thickness. The TryGetShell result is discarded; on failure element stays null and Name
        /// becomes empty. When the shell's section number does not resolve, Section is null while
        /// SectionIndex still holds the raw number.
        /// </summary>
        static FootingData BuildFootingData(int index) {
            StructuralShellElement element = null;
            _ = StructuralModelAnalysisBridge.TryGetShell(index, out element);
            int section = StructuralModelAnalysisBridge.GetShellSection(index);
            FootingSectionData sectionData = BuildFootingSectionOrNull(section);

            // This thickness, not the section's own Thickness, sets how far the bottom outline
            // sits below the top face.
            double thickness = StructuralModelAnalysisBridge.EffectiveFootingThickness(index);
            double dx = StructuralModelAnalysisBridge.GetShellDX(index);
            double dy = StructuralModelAnalysisBridge.GetShellDY(index);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(index);

            // Point slots whose joint number is zero or negative are skipped, so Joints, JointXYZ
            // and TopXYZ stay index-aligned with each other but can hold fewer entries than
            // pointCount. Each top point is the joint position shifted by the shell offset (dx,
            // dy, dz).
            List<int> joints = new List<int>();
            List<double[]> jointXYZ = new List<double[]>();
            List<double[]> topXYZ = new List<double[]>();
            int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(index);
            for (int p = 1; p <= pointCount; p++) {
                int jointNo = StructuralModelAnalysisBridge.GetShellJointNo(index, p);
                if (jointNo <= 0) continue;
                double x = StructuralModelAnalysisBridge.GetX(jointNo);
                double y = StructuralModelAnalysisBridge.GetY(jointNo);
                double z = StructuralModelAnalysisBridge.GetZ(jointNo);
                joints.Add(jointNo);
                jointXYZ.Add(new double[] { x, y, z });
                topXYZ.Add(new double[] { x + dx, y + dy, z + dz });
            }

            // Newell's method: area, ay and az accumulate the x, y and z parts of the polygon
            // normal, and its magnitude equals twice the enclosed area. For top points (0,0,0),
            // (1,0,0), (1,1,0), (0,1,0), only az is nonzero: the edge from (1,1) to (0,1) adds
            // (1-0)*(1+1) = 2, and every other edge adds 0. The result is a length of 2 and a unit
            // normal of (0,0,1).
            double area = 0, ay = 0, az = 0;
            for (int i = 0; i < topXYZ.Count; i++) {
                double[] a = topXYZ[i];
                // The modulo joins the last vertex back to the first, which closes the polygon.
                double[] b = topXYZ[(i + 1) % topXYZ.Count];
                area += (a[1] - b[1]) * (a[2] + b[2]);
                ay += (a[2] - b[2]) * (a[0] + b[0]);
                az += (a[0] - b[0]) * (a[1] + b[1]);
            }
            double length = Math.Sqrt(area * area + ay * ay + az * az);
            double[] normal = null;
            List<double[]> bottomXYZ = null;
            // With fewer than three points, or a collinear or zero-area outline, both normal and
            // bottomXYZ stay null, and BottomElevation is later reported as NaN.
            if (topXYZ.Count >= 3 && length > 1e-12) {
                area /= length; ay /= length; az /= length;
                // Flipping makes the normal point toward +Z whatever the vertex winding, so the
                // bottom lies below the top. A vertical face with az exactly 0 keeps its computed
                // sign. Example: thickness 0.5 with normal (0,0,1) moves a top point at z 10 to a
                // bottom point at z 9.5.
                if (az < 0) { area = -area; ay = -ay; az = -az; }
                normal = new[] { area, ay, az };
                bottomXYZ = new List<double[]>(topXYZ.Count);
                foreach (double[] xyz in topXYZ) bottomXYZ.Add(new[] { xyz[0] - thickness * area, xyz[1] - thickness * ay, xyz[2] - thickness * az });
            }

            // topElev ends as the highest top z and minZ as the lowest. With no top points both
            // stay infinite, which is why TopElevation is reported as NaN in that case.
            double topElev = double.NegativeInfinity;
            double minZ = double.PositiveInfinity;
            foreach (double[] xyz in topXYZ) {
                if (xyz[2] > topElev) topElev = xyz[2];
                if (xyz[2] < minZ) minZ = xyz[2];
            }
            // When a bottom outline exists, the bottom elevation is its lowest z.
            double bottomElev = double.NaN;
            if (bottomXYZ != null) {
                bottomElev = double.PositiveInfinity;
                foreach (double[] xyz in bottomXYZ) if (xyz[2] < bottomElev) bottomElev = xyz[2];
            }

            // Group slots run 1 through GetShellGroupNUM; group indices of zero or less are
            // dropped.
            List<int> groupIds = new List<int>();
            int groupCount = StructuralModelAnalysisBridge.GetShellGroupNUM(index);
            for (int g = 1; g <= groupCount; g++) {
                int groupIndex = StructuralModelAnalysisBridge.GetShellGroupIN(index, g);
                if (groupIndex > 0) groupIds.Add(groupIndex);
            }

            // IsHorizontal requires at least one top point and a top z spread of at most 1e-6.
            // IsSelected is true only when the bridge flag equals 1.
            return new FootingData {
                ShellIndex = index,
                Name = element?.Name ?? string.Empty,
                SectionIndex = section,
                Section = sectionData,
                Joints = joints,
                JointXYZ = jointXYZ,
                Offset = new[] { dx, dy, dz },
                TopXYZ = topXYZ,
                BottomXYZ = bottomXYZ,
                Normal = normal,
                Thickness = thickness,
                TopElevation = topXYZ.Count > 0 ? topElev : double.NaN,
                BottomElevation = bottomElev,
                IsHorizontal = topXYZ.Count > 0 && topElev - minZ <= 1e-6,
                GroupIds = groupIds,
                IsSelected = StructuralModelAnalysisBridge.GetShellSelected(index) == 1
            };
        }

        /// <summary>Number of analytical link elements in the model.</summary>
        public int LinkCount => Invoke(() => LinkElementStoreAccess.Count);

        /// <summary>
        /// Deletes every cable in the model (tendon sections and per-cable loads). Returns the number
        /// removed; 0 when there were none.
        /// </summary>
        public int ClearCables() {
            // This first count check runs in its own Invoke, so an empty cable store returns 0
            // without invalidating analysis. The second callback reads the count again, deletes
            // from the last index down to 1, and runs the orphan-joint cleanup only once, after
            // all deletions. Cable results are then cleared and the file is flagged as changed.
            if (Invoke(() => CableStore.Count) == 0)
                return 0;
            InvalidateAnalysisForEdit();
            return Invoke(() => {
                int removed = CableStore.Count;
                for (int i = removed; i >= 1; i--) CableStore.Delete(i);
                if (removed > 0) CableUi.RemoveOrphanJointsAfterCableEdit();
                CableResults.Clear();
                Myglobals.TheFileIsChanged = 1;
                return removed;
            });
        }

        /// <summary>
        /// Deletes every analytical link element in the model. Returns the number removed; 0 when there were none.
        /// </summary>
        public int ClearLinks() {
            // Same two-step pattern as ClearCables. The inner recheck returns 0 if the store
            // emptied between the two Invoke calls. A successful clear also marks the model store
            // dirty, besides setting the file-changed flag.
            if (Invoke(() => LinkElementStoreAccess.Count) == 0)
                return 0;
            InvalidateAnalysisForEdit();
            return Invoke(() => {
                int removed = LinkElementStoreAccess.Count;
                if (removed == 0) return 0;
                LinkElementStoreAccess.Clear();
                StructuralModelStore.Instance.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return removed;
            });
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IAMSModelClearApi
        /// reference. An index outside 1..count returns false before InvalidateAnalysisForEdit, so
        /// a bad call leaves analysis state as it was; the callback checks again against the live
        /// count.
        /// </summary>
        bool IAMSModelClearApi.DeleteCable(int cable) {
            if (cable < 1 || cable > Invoke(() => CableStore.Count))
                return false;
            InvalidateAnalysisForEdit();
            return Invoke(() => {
                if (cable < 1 || cable > CableStore.Count) return false;
                CableStore.Delete(cable);
                CableUi.RemoveOrphanJointsAfterCableEdit();
                CableResults.Clear();
                Myglobals.TheFileIsChanged = 1;
                return true;
            });
        }

        /// <summary>
        /// Deletes the analytical link element <paramref name="link"/>; returns false when out of range.
        /// </summary>
        public bool DeleteLink(int link) {
            // Validated like DeleteCable, and the 1-based link number is passed to RemoveAt
            // unchanged. Unlike ClearLinks, no model-store dirty mark is made here.
            if (link < 1 || link > Invoke(() => LinkElementStoreAccess.Count))
                return false;
            InvalidateAnalysisForEdit();
            return Invoke(() => {
                if (link < 1 || link > LinkElementStoreAccess.Count) return false;
                LinkElementStoreAccess.RemoveAt(link);
                Myglobals.TheFileIsChanged = 1;
                return true;
            });
        }

        /// <summary>Number of load patterns.</summary>
        public int LoadPatternCount => Invoke(() => Loads.Number);

        /// <summary>Number of load combinations.</summary>
        public int LoadCombinationCount => Invoke(() => StructuralModelStore.Instance.Model.LoadCombinations.Count);

        /// <summary>
        /// Ensures a load pattern with <paramref name="name"/> exists (creating it with the given
        /// <paramref name="type"/> and self-weight multiplier when absent) and returns its 1-based index.
        /// </summary>
        public int EnsureLoadPattern(string name, string type, double selfWeight = 0d) {
            // Analysis is invalidated before the name check, so even a call that throws
            // ArgumentException has already invalidated it. The name is trimmed, and a blank type
            // becomes "Other".
            InvalidateAnalysisForEdit();
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A load pattern needs a name.", nameof(name));
            string wanted = name.Trim();
            string typ = string.IsNullOrWhiteSpace(type) ? "Other" : type.Trim();
            return Invoke(() => {
                Classes.StructuralModel model = StructuralModelStore.Instance.Model;
                // Names match case-insensitively. A match overwrites Type, SelfWeight and Exists
                // but keeps the stored Name. Example: an existing "Dead" at index 1 with a call ("
                // dead ", "Live") returns 1, and the pattern keeps the name "Dead" with type
                // "Live".
                for (int i = 1; i <= Loads.Number; i++) {
                    if (!LoadsStoreAccess.TryGetLoadPattern(i, out StructuralLoadPattern existing) || existing == null) continue;
                    if (!string.Equals(existing.Name, wanted, StringComparison.OrdinalIgnoreCase)) continue;
                    existing.Type = typ;
                    existing.SelfWeight = selfWeight;
                    existing.Exists = 1;
                    // The companion linear case is looked up, or created, under the trimmed
                    // requested name rather than the stored name.
                    EnsureLinearCaseForPattern(wanted);
                    LoadsStoreAccess.MarkDirty();
                    return i;
                }
                // A new pattern is appended: Loads.Number is raised first, then the slot at the
                // new index is obtained. With Number 3, the new pattern gets index 4 and Number
                // becomes 4.
                int index = Loads.Number + 1;
                Loads.Number = index;
                StructuralLoadPattern created = LoadsStoreAccess.EnsureLoadPattern(index);
                created.Index = index;
                created.Name = wanted;
                created.Type = typ;
                created.SelfWeight = selfWeight;
                created.Exists = 1;
                EnsureLinearCaseForPattern(wanted);
                LoadsStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Any existing case whose AnyLoadPattern or Name matches the pattern name
        /// case-insensitively prevents creation, whatever that case's analysis type. Otherwise a
        /// case is appended at LoadsCase.Number + 1 with Type 0 and CaseAType "Linear". This helper
        /// does not mark anything dirty; both callers call LoadsStoreAccess.MarkDirty after it.
        /// </summary>
        static void EnsureLinearCaseForPattern(string patternName) {
            Classes.StructuralModel model = StructuralModelStore.Instance.Model;
            for (int c = 1; c <= LoadsCase.Number; c++) {
                if (!LoadsStoreAccess.TryGetLoadCase(c, out StructuralLoadCase existing) || existing == null) continue;
                if (string.Equals(existing.AnyLoadPattern, patternName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(existing.Name, patternName, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            int index = LoadsCase.Number + 1;
            LoadsCase.Number = index;
            StructuralLoadCase created = LoadsStoreAccess.EnsureLoadCase(index);
            created.Index = index;
            created.Name = patternName;
            created.Type = 0;
            created.AnyLoadPattern = patternName;
            created.CaseAType = "Linear";
            created.Exists = 1;
        }

        /// <summary>All load combinations with their factors.</summary>
        public IReadOnlyList<LoadCombinationInfo> GetLoadCombinations() {
            // Null combinations are skipped. The row count comes from NumberRow, or from
            // LoadFactorRows.Count when NumberRow is zero or negative. LoadName and ScaleFactor
            // are read at 1-based positions. Rows with an empty name and a zero factor are
            // dropped, and a null name becomes an empty string.
            return Invoke(() => {
                List<LoadCombinationInfo> rows = new List<LoadCombinationInfo>();
                foreach (StructuralLoadCombination comb in StructuralModelStore.Instance.Model.LoadCombinations) {
                    if (comb == null) continue;
                    LoadCombinationInfo row = new LoadCombinationInfo { Index = comb.Index, Name = comb.Name ?? string.Empty, Type = comb.Type ?? string.Empty };
                    int rowCount = comb.NumberRow;
                    if (rowCount <= 0) rowCount = comb.LoadFactorRows != null ? comb.LoadFactorRows.Count : 0;
                    for (int r = 1; r <= rowCount; r++) {
                        string lname = comb.LoadName[r];
                        double factor = comb.ScaleFactor[r];
                        if (string.IsNullOrEmpty(lname) && factor == 0d) continue;
                        row.Factors.Add(new LoadFactorInfo { Name = lname ?? string.Empty, Scale = factor });
                    }
                    rows.Add(row);
                }
                return rows;
            });
        }

        /// <summary>
        /// Ensures a load combination named <paramref name="name"/> exists with the given factors
        /// (replacing its factor list when it does) and returns its 1-based index. <paramref name="type"/>
        /// is the combination type such as "Linear".
        /// </summary>
        public int EnsureLoadCombination(string name, string type, IReadOnlyList<LoadFactorInfo> factors) {
            // The name is trimmed, and a blank type becomes "Linear". Unlike EnsureLoadPattern, a
            // match overwrites the stored Name with the trimmed request, so its casing follows the
            // caller.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A load combination needs a name.", nameof(name));
            string wanted = name.Trim();
            string typ = string.IsNullOrWhiteSpace(type) ? "Linear" : type.Trim();
            return Invoke(() => {
                Classes.StructuralModel model = StructuralModelStore.Instance.Model;
                int index = 0;
                for (int i = 1; i <= model.LoadCombinations.Count; i++) {
                    if (!LoadsStoreAccess.TryGetLoadCombination(i, out StructuralLoadCombination existing) || existing == null) continue;
                    if (!string.Equals(existing.Name, wanted, StringComparison.OrdinalIgnoreCase)) continue;
                    index = i;
                    break;
                }
                // When no name matches, the combination goes at Count + 1, and
                // LoadsCombination.Number is set to that index before the slot is obtained.
                if (index == 0) {
                    index = model.LoadCombinations.Count + 1;
                    LoadsCombination.Number = index;
                }
                StructuralLoadCombination comb = LoadsStoreAccess.EnsureLoadCombination(index);
                comb.Index = index;
                comb.Name = wanted;
                comb.Type = typ;
                // The factor list is rebuilt from scratch: null entries and blank names are
                // skipped, kept names are trimmed, and rows are numbered from 1 without gaps.
                // Factors ("DL", 1.2), null, ("  LL ", 1.6) give row 1 as DL 1.2, row 2 as LL 1.6,
                // and NumberRow 2. A null factors list leaves NumberRow at 0.
                comb.LoadFactorRows.Clear();
                int row = 0;
                if (factors != null) {
                    foreach (LoadFactorInfo factor in factors) {
                        if (factor == null || string.IsNullOrWhiteSpace(factor.Name)) continue;
                        row++;
                        comb.LoadName[row] = factor.Name.Trim();
                        comb.ScaleFactor[row] = factor.Scale;
                    }
                }
                comb.NumberRow = row;
                LoadsStoreAccess.MarkDirty();
                return index;
            });
        }

        /// <summary>
        /// Applies a uniform pressure of <paramref name="value"/> (force per area, with the AMS length unit)
        /// to a shell under the given load pattern. <paramref name="direction"/> selects whether the load is
        /// local (along the shell normal), surface-parallel or global-axis aligned; a value of zero adds
        /// nothing.
        /// </summary>
        public void AddShellUniformLoad(int shellIndex, int loadPattern, double value, ShellLoadDirectionKind direction) {
            // Invalidation happens before any argument check, so a call that throws has still
            // invalidated analysis. The direction enum must convert to an integer from 0 to 5. The
            // shell and load-pattern checks run inside the callback against the current counts.
            InvalidateAnalysisForEdit();
            RequireFinite(value, nameof(value));
            int dir = (int)direction;
            if (dir < 0 || dir > 5) throw new ArgumentOutOfRangeException(nameof(direction));
            Invoke(() => {
                if (shellIndex < 1 || shellIndex > StructuralModelAnalysisBridge.GetShellCount())
                    throw new IndexOutOfRangeException($"Shell {shellIndex} does not exist.");
                if (loadPattern < 1 || loadPattern > Loads.Number)
                    throw new ArgumentOutOfRangeException(nameof(loadPattern), $"Load pattern {loadPattern} does not exist.");
                // A zero value returns only after the range checks, so bad indices still throw
                // even when nothing would be added.
                if (value == 0d) return;
                // The load is appended after the shell's existing records with type code 0, and
                // its pattern is stored 0-based. Example: a shell holding 2 loads, given pattern
                // 3, gets record 3 with a stored pattern of 2.
                int lnum = StructuralModelAnalysisBridge.GetShellLoadNumber(shellIndex) + 1;
                StructuralModelAnalysisBridge.SetShellLoadNumber(shellIndex, lnum);
                StructuralModelAnalysisBridge.SetShellLoadType(shellIndex, lnum, 0);
                StructuralModelAnalysisBridge.SetShellLoadUniform(shellIndex, lnum, value);
                StructuralModelAnalysisBridge.SetShellLoadDirection(shellIndex, lnum, dir);
                StructuralModelAnalysisBridge.SetShellLoadPattern(shellIndex, lnum, loadPattern - 1);
                StructuralModelMutationService.CommitShell(shellIndex);
            });
        }

        /// <summary>
        /// Removes every shell load assigned to <paramref name="loadPattern"/> (shell body loads only).
        /// Returns the number of load records removed.
        /// </summary>
        public int ClearShellLoadsForPattern(int loadPattern) {
            // Compacts each shell's load list in place. Records whose stored pattern equals
            // loadPattern - 1 are counted and skipped, and kept records are copied down to the
            // next free slot. Only the lower bound of loadPattern is checked; a pattern that no
            // record carries removes nothing.
            InvalidateAnalysisForEdit();
            if (loadPattern < 1) throw new ArgumentOutOfRangeException(nameof(loadPattern));
            return Invoke(() => {
                int outputPattern = loadPattern - 1;
                int cleared = 0;
                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                for (int iShellIndex = 1; iShellIndex <= shellCount; iShellIndex++) {
                    int oldLoadNumber = StructuralModelAnalysisBridge.GetShellLoadNumber(iShellIndex);
                    if (oldLoadNumber <= 0) continue;
                    int newLoadNumber = 0;
                    for (int jLoadIndex = 1; jLoadIndex <= oldLoadNumber; jLoadIndex++) {
                        int loadPatternRead = StructuralModelAnalysisBridge.GetShellLoadPattern(iShellIndex, jLoadIndex);
                        if (loadPatternRead == outputPattern) {
                            cleared++;
                            continue;
                        }

                        newLoadNumber++;
                        // Until the first record is removed, each kept record is already in its
                        // slot, so the copy is skipped.
                        if (newLoadNumber == jLoadIndex) continue;

                        // Every stored field of the record is copied, so the moved load keeps its
                        // type, direction, magnitudes, A to D values and restriction. Example:
                        // stored patterns [0,2,0,1] with pattern 0 removed leave records [2,1], a
                        // count of 2 and cleared = 2.
                        StructuralModelAnalysisBridge.SetShellLoadPattern(iShellIndex, newLoadNumber, loadPatternRead);
                        StructuralModelAnalysisBridge.SetShellLoadType(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadType(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadDirection(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadDirection(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadUniform(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadUniform(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadA(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadA(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadB(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadB(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadC(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadC(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadD(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadD(iShellIndex, jLoadIndex));
                        StructuralModelAnalysisBridge.SetShellLoadRestriction(iShellIndex, newLoadNumber, StructuralModelAnalysisBridge.GetShellLoadRestriction(iShellIndex, jLoadIndex));
                    }

                    // The count is rewritten, and the shell committed, only when at least one
                    // record was removed.
                    if (newLoadNumber != oldLoadNumber) {
                        StructuralModelAnalysisBridge.SetShellLoadNumber(iShellIndex, newLoadNumber);
                        StructuralModelMutationService.CommitShell(iShellIndex);
                    }
                }
                return cleared;
            });
        }

        /// <summary>
        /// Applies a uniform distributed load to a frame over its whole length. The value is
        /// force per length (with AMS units). <paramref name="direction"/> selects the load's
        /// reference axis.
        /// </summary>
        public void AddFrameUniformLoad(int frameIndex, int loadPattern, double valueForcePerLength, ShellLoadDirectionKind direction) {
            // Validation order matches AddShellUniformLoad, including invalidation first and a
            // silent return for a zero value after the range checks. The load is appended at
            // GetFrameLoadDNumber + 1 with a 0-based pattern and load type 1, which GetFrameLoads
            // reads back as not a moment. The same value is used for the whole length.
            InvalidateAnalysisForEdit();
            RequireFinite(valueForcePerLength, nameof(valueForcePerLength));
            int dir = (int)direction;
            if (dir < 0 || dir > 5) throw new ArgumentOutOfRangeException(nameof(direction));
            Invoke(() => {
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    throw new IndexOutOfRangeException($"Frame {frameIndex} does not exist.");
                if (loadPattern < 1 || loadPattern > Loads.Number)
                    throw new ArgumentOutOfRangeException(nameof(loadPattern), $"Load pattern {loadPattern} does not exist.");
                if (valueForcePerLength == 0d) return;
                int loadNumber = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex) + 1;
                StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                    frameIndex, loadNumber, loadPattern - 1, 1, dir, 0, valueForcePerLength, 0, 0, 0, 0, 0, 0, 0, 0);
                StructuralModelMutationService.CommitFrame(frameIndex);
            });
        }

        /// <summary>
        /// Removes the frame distributed and temperature loads, shell temperature loads and joint
        /// temperatures assigned to <paramref name="loadPattern"/>. Returns the number of load records removed.
        /// </summary>
        public int ClearFrameLoadsForPattern(int loadPattern) {
            // Covers four kinds of record for one pattern: frame distributed loads, frame
            // temperature loads, shell temperature loads and joint temperatures. Frame point loads
            // and shell body loads are not touched here. For frames and shells, the bridge does
            // the removal, and the count drop measured before and after is added to cleared.
            InvalidateAnalysisForEdit();
            if (loadPattern < 1) throw new ArgumentOutOfRangeException(nameof(loadPattern));
            return Invoke(() => {
                int outputPattern = loadPattern - 1;
                int cleared = 0;
                int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
                for (int iFrameIndex = 1; iFrameIndex <= frameCount; iFrameIndex++) {
                    int oldDLoadNumber = StructuralModelAnalysisBridge.GetFrameLoadDNumber(iFrameIndex);
                    int oldTempLoadNumber = StructuralModelAnalysisBridge.GetFrameLoadTNumber(iFrameIndex);
                    bool modified = false;

                    if (oldDLoadNumber > 0) {
                        StructuralModelAnalysisBridge.RemoveFrameDistributedLoadsByPattern(iFrameIndex, outputPattern);
                        int newDLoadNumber = StructuralModelAnalysisBridge.GetFrameLoadDNumber(iFrameIndex);
                        if (newDLoadNumber != oldDLoadNumber) {
                            cleared += oldDLoadNumber - newDLoadNumber;
                            modified = true;
                        }
                    }

                    if (oldTempLoadNumber > 0) {
                        StructuralModelAnalysisBridge.RemoveFrameTemperatureLoadsByPattern(iFrameIndex, outputPattern);
                        int newTempLoadNumber = StructuralModelAnalysisBridge.GetFrameLoadTNumber(iFrameIndex);
                        if (newTempLoadNumber != oldTempLoadNumber) {
                            cleared += oldTempLoadNumber - newTempLoadNumber;
                            modified = true;
                        }
                    }

                    // Each frame is committed at most once, even when both its distributed and
                    // temperature lists shrank. Example: 3 distributed loads with 2 in the pattern
                    // plus 1 temperature load in the pattern add 3 to cleared with one commit.
                    if (modified) StructuralModelMutationService.CommitFrame(iFrameIndex);
                }

                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                for (int iShellIndex = 1; iShellIndex <= shellCount; iShellIndex++) {
                    int oldTLoadNumber = StructuralModelAnalysisBridge.GetShellLoadTNumber(iShellIndex);
                    if (oldTLoadNumber <= 0) continue;

                    StructuralModelAnalysisBridge.RemoveShellTemperatureLoadsByPattern(iShellIndex, outputPattern);
                    int newTLoadNumber = StructuralModelAnalysisBridge.GetShellLoadTNumber(iShellIndex);
                    if (newTLoadNumber == oldTLoadNumber) continue;

                    cleared += oldTLoadNumber - newTLoadNumber;
                    StructuralModelMutationService.CommitShell(iShellIndex);
                }

                int jointCount = StructuralModelAnalysisBridge.GetJointCount();
                for (int iJointIndex = 1; iJointIndex <= jointCount; iJointIndex++) {
                    // Each joint adds at most 1 to the total and is committed only when it held a
                    // temperature for the pattern.
                    if (!StructuralModelAnalysisBridge.HasJointTemperature(iJointIndex, outputPattern)) continue;
                    StructuralModelAnalysisBridge.ClearJointTemperature(iJointIndex, outputPattern);
                    StructuralModelMutationService.CommitJoint(iJointIndex);
                    cleared++;
                }

                return cleared;
            });
        }

        /// <summary>
        /// Reads the joint (point) load of <paramref name="loadPattern"/> at a joint, in AMS units.
        /// Returns false when there is no joint load for that joint and pattern.
        /// </summary>
        public bool TryGetJointLoad(int jointIndex, int loadPattern, out JointLoadInfo load) {
            // C# does not let a lambda capture an out parameter, so the callback fills a captured
            // local, which is copied to load after Invoke returns. An invalid joint or a pattern
            // below 1 returns false with load null. The pattern's upper bound is not checked here.
            JointLoadInfo local = null;
            bool result = Invoke(() => {
                local = null;
                if (jointIndex < 1 || jointIndex > StructuralModelAnalysisBridge.GetJointCount()) return false;
                if (loadPattern < 1) return false;
                StructuralModelAnalysisBridge.GetJointLoadForcesMomentsForAnalysis(
                    jointIndex, loadPattern - 1, out double fx, out double fy, out double fz, out double mx, out double my, out double mz);
                // A load whose six components are all exactly zero is reported the same way as no
                // load at all.
                if (fx == 0d && fy == 0d && fz == 0d && mx == 0d && my == 0d && mz == 0d) return false;
                local = new JointLoadInfo {
                    JointIndex = jointIndex, LoadPattern = loadPattern,
                    Fx = fx, Fy = fy, Fz = fz, Mx = mx, My = my, Mz = mz
                };
                return true;
            });
            load = local;
            return result;
        }

        /// <summary>
        /// All frame loads (distributed and point) on a frame; when <paramref name="loadPattern"/> is greater
        /// than zero only that load pattern's loads are returned.
        /// </summary>
        public IReadOnlyList<FrameLoadInfo> GetFrameLoads(int frameIndex, int loadPattern) {
            // An invalid frame gives an empty list rather than an exception. Distributed loads
            // come before point loads, and a loadPattern of zero or less returns every pattern.
            // Stored 0-based patterns are reported 1-based, type code 2 sets IsMoment, and the
            // stored direction integer is cast directly to ShellLoadDirectionKind.
            return Invoke(() => {
                List<FrameLoadInfo> loads = new List<FrameLoadInfo>();
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount()) return loads;
                int dCount = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex);
                for (int i = 1; i <= dCount; i++) {
                    int pattern = StructuralModelAnalysisBridge.GetFrameLoadDPattern(frameIndex, i) + 1;
                    if (loadPattern > 0 && pattern != loadPattern) continue;
                    loads.Add(new FrameLoadInfo {
                        FrameIndex = frameIndex, LoadPattern = pattern, Kind = FrameLoadKind.Distributed,
                        IsMoment = StructuralModelAnalysisBridge.GetFrameLoadDType(frameIndex, i) == 2,
                        Direction = (ShellLoadDirectionKind)StructuralModelAnalysisBridge.GetFrameLoadDDirection(frameIndex, i),
                        Uniform = StructuralModelAnalysisBridge.GetFrameLoadDUniform(frameIndex, i),
                        Value1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(frameIndex, i),
                        Value2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(frameIndex, i),
                        Distance1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(frameIndex, i),
                        Distance2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(frameIndex, i)
                    });
                }
                // A point load has a single position, so it fills both Distance1 and Distance2.
                // Uniform and Value2 keep their defaults.
                int pCount = StructuralModelAnalysisBridge.GetFrameLoadPNumber(frameIndex);
                for (int i = 1; i <= pCount; i++) {
                    int pattern = StructuralModelAnalysisBridge.GetFrameLoadPPattern(frameIndex, i) + 1;
                    if (loadPattern > 0 && pattern != loadPattern) continue;
                    double dist = StructuralModelAnalysisBridge.GetFrameLoadPDistance(frameIndex, i);
                    loads.Add(new FrameLoadInfo {
                        FrameIndex = frameIndex, LoadPattern = pattern, Kind = FrameLoadKind.Point,
                        IsMoment = StructuralModelAnalysisBridge.GetFrameLoadPType(frameIndex, i) == 2,
                        Direction = (ShellLoadDirectionKind)StructuralModelAnalysisBridge.GetFrameLoadPDirection(frameIndex, i),
                        Value1 = StructuralModelAnalysisBridge.GetFrameLoadPValue(frameIndex, i),
                        Distance1 = dist, Distance2 = dist
                    });
                }
                return loads;
            });
        }

        /// <summary>
        /// Rotation angle of a frame's local axes about its own axis, degrees.
        /// </summary>
        public double GetFrameRotateAngle(int frameIndex) {
            // An out-of-range frame throws IndexOutOfRangeException from inside the callback
            // instead of returning a sentinel.
            return Invoke(() => {
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    throw new IndexOutOfRangeException($"Frame {frameIndex} does not exist.");
                return StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex);
            });
        }

        /// <summary>
        /// Sets the frame local-axes rotation about the frame axis, degrees, and refreshes the view.
        /// </summary>
        public void SetFrameRotateAngle(int frameIndex, double angleDeg) {
            // Inside the callback, the steps run in order: store the angle, recompute this frame's
            // local axes, commit the frame, flag the file as changed, and rebuild all surface
            // frames, so the rebuild sees the new axes. RefreshView runs after Invoke returns and
            // only if no exception was thrown.
            InvalidateAnalysisForEdit();
            RequireFinite(angleDeg, nameof(angleDeg));
            Invoke(() => {
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    throw new IndexOutOfRangeException($"Frame {frameIndex} does not exist.");
                StructuralModelAnalysisBridge.SetFrameRotateAngle(frameIndex, angleDeg);
                AmsDraw.CalculateFrameLocalAxis(frameIndex, 0);
                StructuralModelMutationService.CommitFrame(frameIndex);
                Myglobals.TheFileIsChanged = 1;
                AmsDraw.MakeAllSurfaceFrames();
            });
            RefreshView();
        }

    }
}
