/*
 * Makes independent copies of frame, shell and joint records and copies frame data into a target
 * that keeps its loads in 1-based slot arrays. The clone methods build new nested objects, lists
 * and dictionaries for each part they copy, and drop null list or dictionary entries along the
 * way. The public shell and joint entry points look up the stored element by index and fall back
 * to an empty element that carries only the requested index. The frame load readers look in the
 * domain store first and fall back to the frame lookup, returning 0 when neither has the frame or
 * the 1-based load number is out of range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Returns a new frame whose nested blocks (modifiers, releases, end offsets, local axes,
        /// mesh, output stations, load lists, hinges) are rebuilt as new instances rather than
        /// shared with the source. A null source block leaves the clone's block at whatever the
        /// constructor gives it. Null name-like strings become empty strings, so the clone never
        /// carries a null Name, MaterialName, InJaez or InAamood.
        /// </summary>
        private static StructuralFrameElement CloneStructuralFrameElement(StructuralFrameElement source)
        {
            var clone = new StructuralFrameElement
            {
                Index = source.Index,
                Name = source.Name ?? string.Empty,
                StartJointIndex = source.StartJointIndex,
                EndJointIndex = source.EndJointIndex,
                SectionIndex = source.SectionIndex,
                MaterialIndex = source.MaterialIndex,
                MaterialName = source.MaterialName ?? string.Empty,
                Length = source.Length,
                RotationAngle = source.RotationAngle,
                Type = source.Type,
                LegacyType = source.LegacyType,
                Visible = source.Visible,
                Selected = source.Selected,
                SelectedPrevious = source.SelectedPrevious,
                GroupIndex = source.GroupIndex,
                GroupMembershipCount = source.GroupMembershipCount,
                Secondary = source.Secondary,
                SpringIndex = source.SpringIndex,
                SelfWeightOption = source.SelfWeightOption,
                InJaez = source.InJaez ?? string.Empty,
                InAamood = source.InAamood ?? string.Empty
            };
            // Group membership is copied element by element into the clone's own container through
            // CopyFrom, rather than by sharing the source container.
            if (source.GroupMembership != null)
                clone.GroupMembership.CopyFrom(source.GroupMembership.ToArray());
            if (source.Modifiers != null)
            {
                clone.Modifiers = new StructuralFrameModifiers
                {
                    Area = source.Modifiers.Area,
                    Shear2 = source.Modifiers.Shear2,
                    Shear3 = source.Modifiers.Shear3,
                    Torsional = source.Modifiers.Torsional,
                    I2 = source.Modifiers.I2,
                    I3 = source.Modifiers.I3,
                    Mass = source.Modifiers.Mass,
                    Weight = source.Modifiers.Weight
                };
            }
            // Releases hold six flags for each end, I (start) and J (end), and each is copied one
            // to one.
            if (source.Releases != null)
            {
                clone.Releases = new StructuralFrameEndReleases
                {
                    AxialI = source.Releases.AxialI,
                    Shear2I = source.Releases.Shear2I,
                    Shear3I = source.Releases.Shear3I,
                    TorsionI = source.Releases.TorsionI,
                    Moment22I = source.Releases.Moment22I,
                    Moment33I = source.Releases.Moment33I,
                    AxialJ = source.Releases.AxialJ,
                    Shear2J = source.Releases.Shear2J,
                    Shear3J = source.Releases.Shear3J,
                    TorsionJ = source.Releases.TorsionJ,
                    Moment22J = source.Releases.Moment22J,
                    Moment33J = source.Releases.Moment33J
                };
            }
            if (source.EndOffsets != null)
            {
                clone.EndOffsets = new StructuralFrameEndOffsets
                {
                    Mode = source.EndOffsets.Mode,
                    OffsetI = source.EndOffsets.OffsetI,
                    OffsetJ = source.EndOffsets.OffsetJ,
                    RigidZoneFactor = source.EndOffsets.RigidZoneFactor,
                    DeltaX1 = source.EndOffsets.DeltaX1,
                    DeltaY1 = source.EndOffsets.DeltaY1,
                    DeltaZ1 = source.EndOffsets.DeltaZ1,
                    DeltaX2 = source.EndOffsets.DeltaX2,
                    DeltaY2 = source.EndOffsets.DeltaY2,
                    DeltaZ2 = source.EndOffsets.DeltaZ2
                };
            }
            // Each axis is copied into the array that the new local-axes object already holds,
            // through whichever CopyAxisArray overload matches the axis type. An axis that is null
            // on either side is left untouched.
            if (source.LocalAxes != null)
            {
                clone.LocalAxes = new StructuralFrameLocalAxes();
                CopyAxisArray(source.LocalAxes.AxisX1, clone.LocalAxes.AxisX1);
                CopyAxisArray(source.LocalAxes.AxisY1, clone.LocalAxes.AxisY1);
                CopyAxisArray(source.LocalAxes.AxisZ1, clone.LocalAxes.AxisZ1);
                CopyAxisArray(source.LocalAxes.AxisX2, clone.LocalAxes.AxisX2);
                CopyAxisArray(source.LocalAxes.AxisY2, clone.LocalAxes.AxisY2);
                CopyAxisArray(source.LocalAxes.AxisZ2, clone.LocalAxes.AxisZ2);
            }
            if (source.Mesh != null)
            {
                clone.Mesh = new StructuralFrameMeshOptions
                {
                    FrameSlabMesh = source.Mesh.FrameSlabMesh,
                    AutoMesh = source.Mesh.AutoMesh,
                    MeshAtJoints = source.Mesh.MeshAtJoints,
                    MeshAtFrames = source.Mesh.MeshAtFrames,
                    MeshMinN = source.Mesh.MeshMinN,
                    MeshMinNValue = source.Mesh.MeshMinNValue,
                    MeshMaxL = source.Mesh.MeshMaxL,
                    MeshMaxLValue = source.Mesh.MeshMaxLValue
                };
            }
            if (source.OutputStations != null)
            {
                clone.OutputStations = new StructuralFrameOutputStations
                {
                    StationsType = source.OutputStations.StationsType,
                    MaxStationSpacing = source.OutputStations.MaxStationSpacing,
                    MinNumberStations = source.OutputStations.MinNumberStations,
                    AnalysisSectionCount = source.OutputStations.AnalysisSectionCount
                };
            }
            // Null entries are skipped, so the clone's list can be shorter than the source's and
            // later loads move down a position. For example, [A, null, B] becomes [A, B], and B
            // moves from position 3 to position 2.
            if (source.DistributedLoads != null)
            {
                clone.DistributedLoads = new List<StructuralDistributedLoad>(source.DistributedLoads.Count);
                foreach (var load in source.DistributedLoads)
                {
                    if (load == null)
                        continue;
                    clone.DistributedLoads.Add(new StructuralDistributedLoad
                    {
                        PatternIndex = load.PatternIndex,
                        LoadType = load.LoadType,
                        Direction = load.Direction,
                        Style = load.Style,
                        Uniform = load.Uniform,
                        Value1 = load.Value1,
                        Value2 = load.Value2,
                        Value3 = load.Value3,
                        Value4 = load.Value4,
                        Distance1 = load.Distance1,
                        Distance2 = load.Distance2,
                        Distance3 = load.Distance3,
                        Distance4 = load.Distance4
                    });
                }
            }
            // Temperature loads keep only the pattern, the uniform change and the
            // joint-temperature flag. Null entries are dropped the same way as for distributed
            // loads.
            if (source.TemperatureLoads != null)
            {
                clone.TemperatureLoads = new List<StructuralFrameTemperatureLoad>(source.TemperatureLoads.Count);
                foreach (var load in source.TemperatureLoads)
                {
                    if (load == null)
                        continue;
                    clone.TemperatureLoads.Add(new StructuralFrameTemperatureLoad
                    {
                        PatternIndex = load.PatternIndex,
                        UniformTemperatureChange = load.UniformTemperatureChange,
                        IncludeJointTemperatures = load.IncludeJointTemperatures
                    });
                }
            }
            if (source.PointLoads != null)
            {
                clone.PointLoads = new List<StructuralPointLoad>(source.PointLoads.Count);
                foreach (var load in source.PointLoads)
                {
                    if (load == null)
                        continue;
                    clone.PointLoads.Add(new StructuralPointLoad
                    {
                        PatternIndex = load.PatternIndex,
                        LoadType = load.LoadType,
                        Direction = load.Direction,
                        Style = load.Style,
                        Value = load.Value,
                        Distance = load.Distance
                    });
                }
            }
            // Hinges are copied through CloneHinge, with null entries skipped, so the clone's
            // hinge positions can shift just as the load lists do.
            if (source.Hinges != null)
            {
                clone.Hinges = new List<StructuralFrameHingeAssignment>(source.Hinges.Count);
                for (int i = 0; i < source.Hinges.Count; i++)
                {
                    if (source.Hinges[i] != null)
                        clone.Hinges.Add(CloneHinge(source.Hinges[i]));
                }
            }
            return clone;
        }

        /// <summary>
        /// Copies only as many values as the shorter array holds. A 4-value source into a 3-value
        /// target copies 3 values, and a 2-value source leaves target[2] and beyond unchanged. A
        /// null array on either side makes the call do nothing.
        /// </summary>
        private static void CopyAxisArray(double[] source, double[] target)
        {
            if (source == null || target == null)
                return;
            Array.Copy(source, target, Math.Min(source.Length, target.Length));
        }

        /// <summary>
        /// Overload for facade-wrapped axes: the source is turned into an array and the target
        /// fills itself from it through CopyFrom. A null on either side makes the call do nothing.
        /// </summary>
        private static void CopyAxisArray(StructuralLegacyDouble1DFacade source, StructuralLegacyDouble1DFacade target)
        {
            if (source == null || target == null)
                return;
            target.CopyFrom(source.ToArray());
        }

        /// <summary>
        /// Copies a stored frame's data into a target frame's flat fields and 1-based slot arrays.
        /// The target is written in place and nothing is returned. Each block whose source is null
        /// is skipped, so the target keeps whatever it held before for those fields.
        /// </summary>
        private static void FillAnalysisFrameCopyFromStore(StructuralFrameElement frame, StructuralFrameElement target)
        {
            target.Spring = frame.SpringIndex;
            target.Secondary = frame.Secondary;
            // The legacy type is not copied from frame.LegacyType. It is computed from the frame
            // by GetLegacyFrameTypeValue.
            target.LegacyType = GetLegacyFrameTypeValue(frame);
            target.Length = frame.Length;
            target.InJaez = frame.InJaez;
            target.InAamood = frame.InAamood;
            target.FirstJoint = frame.StartJointIndex;
            target.SecondJoint = frame.EndJointIndex;
            target.Selected = frame.Selected;
            target.SelectedPriv = frame.SelectedPrevious;
            target.Section = frame.SectionIndex;
            target.RotateAngel = frame.RotationAngle;
            target.Visible = frame.Visible;
            target.Group = frame.GroupIndex;
            target.GroupNUM = frame.GroupMembershipCount;
            if (frame.GroupMembership != null)
                target.GroupIN.CopyFrom(frame.GroupMembership.ToArray());

            if (frame.Mesh != null)
            {
                target.FrameSlabMesh = frame.Mesh.FrameSlabMesh;
                target.AutoMesh = frame.Mesh.AutoMesh;
                target.MeshAtJoints = frame.Mesh.MeshAtJoints;
                target.MeshAtFrames = frame.Mesh.MeshAtFrames;
                target.MeshMinN = frame.Mesh.MeshMinN;
                target.MeshMinNValue = frame.Mesh.MeshMinNValue;
                target.MeshMaxL = frame.Mesh.MeshMaxL;
                target.MeshMaxLValue = frame.Mesh.MeshMaxLValue;
            }
            if (frame.OutputStations != null)
            {
                target.AnalisesSecNumbers = frame.OutputStations.AnalysisSectionCount;
                target.StationsType = frame.OutputStations.StationsType;
                target.MaxStationSpacingV = frame.OutputStations.MaxStationSpacing;
                target.MinNumberStationsV = frame.OutputStations.MinNumberStations;
            }
            if (frame.EndOffsets != null)
            {
                target.DeltaX1 = frame.EndOffsets.DeltaX1;
                target.DeltaY1 = frame.EndOffsets.DeltaY1;
                target.DeltaZ1 = frame.EndOffsets.DeltaZ1;
                target.DeltaX2 = frame.EndOffsets.DeltaX2;
                target.DeltaY2 = frame.EndOffsets.DeltaY2;
                target.DeltaZ2 = frame.EndOffsets.DeltaZ2;
                target.EndOffsetAlongLength = frame.EndOffsets.Mode;
                target.EndOffsetI = frame.EndOffsets.OffsetI;
                target.EndOffsetJ = frame.EndOffsets.OffsetJ;
                target.Rigidzonefactor = frame.EndOffsets.RigidZoneFactor;
            }
            // Only slots 1 to 3 are copied and slot 0 is never written, which matches the 1-based
            // layout the target arrays use elsewhere. A slot is copied only when the source array
            // is long enough; a 3-element source yields slots 1 and 2 only.
            if (frame.LocalAxes != null)
            {
                for (int i = 1; i <= 3; i++)
                {
                    if (frame.LocalAxes.AxisX1 != null && i < frame.LocalAxes.AxisX1.Length) target.AxisX1[i] = frame.LocalAxes.AxisX1[i];
                    if (frame.LocalAxes.AxisY1 != null && i < frame.LocalAxes.AxisY1.Length) target.AxisY1[i] = frame.LocalAxes.AxisY1[i];
                    if (frame.LocalAxes.AxisZ1 != null && i < frame.LocalAxes.AxisZ1.Length) target.AxisZ1[i] = frame.LocalAxes.AxisZ1[i];
                    if (frame.LocalAxes.AxisX2 != null && i < frame.LocalAxes.AxisX2.Length) target.AxisX2[i] = frame.LocalAxes.AxisX2[i];
                    if (frame.LocalAxes.AxisY2 != null && i < frame.LocalAxes.AxisY2.Length) target.AxisY2[i] = frame.LocalAxes.AxisY2[i];
                    if (frame.LocalAxes.AxisZ2 != null && i < frame.LocalAxes.AxisZ2.Length) target.AxisZ2[i] = frame.LocalAxes.AxisZ2[i];
                }
            }

            // The target arrays are 1-based, so the usable capacity is Length - 1. If there are
            // more loads than that, the count is clamped and the extra loads are dropped. For
            // example, 5 loads and LoadDValue1.Length 4 give LoadDNumber 3: slots 1 to 3 receive
            // list items 0 to 2, and items 3 and 4 are lost. Only LoadDValue1's length is checked,
            // so the other LoadD arrays must be at least as long.
            if (frame.DistributedLoads != null)
            {
                int maxLoads = frame.DistributedLoads.Count;
                if (maxLoads >= target.LoadDValue1.Length)
                    maxLoads = target.LoadDValue1.Length - 1;
                target.LoadDNumber = maxLoads;
                for (int i = 1; i <= maxLoads; i++)
                {
                    var load = frame.DistributedLoads[i - 1];
                    // A null load still counts in LoadDNumber, but its slot is not written, so
                    // that slot keeps whatever value it had before.
                    if (load == null)
                        continue;
                    target.LoadDValue1[i] = load.Value1;
                    target.LoadDValue2[i] = load.Value2;
                    target.LoadDValue3[i] = load.Value3;
                    target.LoadDValue4[i] = load.Value4;
                    target.LoadDDistance1[i] = load.Distance1;
                    target.LoadDDistance2[i] = load.Distance2;
                    target.LoadDDistance3[i] = load.Distance3;
                    target.LoadDDistance4[i] = load.Distance4;
                    target.LoadDType[i] = load.LoadType;
                    target.LoadDUniform[i] = load.Uniform;
                    target.LoadDDirection[i] = load.Direction;
                    target.LoadDPattern[i] = load.PatternIndex;
                    target.LoadDStyle[i] = load.Style;
                }
            }

            // Point loads follow the same 1-based clamp, with LoadPValue.Length setting the
            // capacity. Three loads into a length-3 array give LoadPNumber 2, and the third load
            // is dropped. A null entry keeps its count and leaves its slot unchanged.
            if (frame.PointLoads != null)
            {
                int maxLoads = frame.PointLoads.Count;
                if (maxLoads >= target.LoadPValue.Length)
                    maxLoads = target.LoadPValue.Length - 1;
                target.LoadPNumber = maxLoads;
                for (int i = 1; i <= maxLoads; i++)
                {
                    var load = frame.PointLoads[i - 1];
                    if (load == null)
                        continue;
                    target.LoadPValue[i] = load.Value;
                    target.LoadPDistance[i] = load.Distance;
                    target.LoadPType[i] = load.LoadType;
                    target.LoadPDirection[i] = load.Direction;
                    target.LoadPPattern[i] = load.PatternIndex;
                    target.LoadPStyle[i] = load.Style;
                }
            }

            if (frame.Modifiers != null)
            {
                target.ModifiersArea = frame.Modifiers.Area;
                target.ModifiersShear2 = frame.Modifiers.Shear2;
                target.ModifiersShear3 = frame.Modifiers.Shear3;
                target.ModifiersTorsional = frame.Modifiers.Torsional;
                target.ModifiersI2 = frame.Modifiers.I2;
                target.ModifiersI3 = frame.Modifiers.I3;
                target.ModifiersMass = frame.Modifiers.Mass;
                target.ModifiersWeight = frame.Modifiers.Weight;
            }
            // Runs after the frame's own modifiers have been copied onto the target and before the
            // releases. It is passed frame.Section, which is a different property from
            // SectionIndex, the one written to target.Section.
            ApplyMinSectionAndAssignmentModifiers(target, frame.Section);
            if (frame.Releases != null)
            {
                target.ReleaseAxialI = frame.Releases.AxialI;
                target.ReleaseShear2I = frame.Releases.Shear2I;
                target.ReleaseShear3I = frame.Releases.Shear3I;
                target.ReleaseTorsionI = frame.Releases.TorsionI;
                target.ReleaseMoment22I = frame.Releases.Moment22I;
                target.ReleaseMoment33I = frame.Releases.Moment33I;
                target.ReleaseAxialJ = frame.Releases.AxialJ;
                target.ReleaseShear2J = frame.Releases.Shear2J;
                target.ReleaseShear3J = frame.Releases.Shear3J;
                target.ReleaseTorsionJ = frame.Releases.TorsionJ;
                target.ReleaseMoment22J = frame.Releases.Moment22J;
                target.ReleaseMoment33J = frame.Releases.Moment33J;
            }
            // The self-weight option is copied without any null block guard, so it is written for
            // every frame.
            target.FrameSelfWeightOption = frame.SelfWeightOption;
        }

        /// <summary>
        /// Returns an analysis copy of the shell at the given index, filling in a legacy type when
        /// the copy has 0. For a missing shell the copy is a blank element, so GetLegacyShellType
        /// is run on that blank element.
        /// </summary>
        public static StructuralShellElement CreateAnalysisShellCopy(int shellIndex)
        {
            var clone = CloneStructuralShellForAnalysis(shellIndex);
            if (clone.LegacyType == 0)
                clone.LegacyType = GetLegacyShellType(clone);
            return clone;
        }

        /// <summary>
        /// Indices below 1, an index not found by TryGetShell, or a null stored shell all produce a
        /// new shell with only Index set, never null. A found shell is deep-copied through
        /// CloneStructuralShellElement.
        /// </summary>
        public static StructuralShellElement CloneStructuralShellForAnalysis(int shellIndex)
        {
            if (shellIndex >= 1 && TryGetShell(shellIndex, out var shell) && shell != null)
                return CloneStructuralShellElement(shell);

            return new StructuralShellElement
            {
                Index = shellIndex
            };
        }
        /// <summary>
        /// Same lookup-or-blank rule as for shells: a failed or non-positive lookup yields a joint
        /// with only Index set. Otherwise the stored joint is cloned.
        /// </summary>
        public static StructuralJoint CloneStructuralJointForAnalysis(int jointIndex)
        {
            if (jointIndex >= 1 && TryGetJoint(jointIndex, out var joint) && joint != null)
                return CloneStructuralJointElement(joint);

            return new StructuralJoint { Index = jointIndex };
        }
        /// <summary>
        /// Builds a joint that shares no lists or dictionaries with the source. The connected-index
        /// lists are always new, and empty when the source list is null. The three per-pattern
        /// dictionaries are always created, even when the source has none.
        /// </summary>
        private static StructuralJoint CloneStructuralJointElement(StructuralJoint source)
        {
            var clone = new StructuralJoint
            {
                Index = source.Index,
                X = source.X,
                Y = source.Y,
                Z = source.Z,
                SpringIndex = source.SpringIndex,
                DiaphragmIndex = source.DiaphragmIndex,
                MassSourceIndex = source.MassSourceIndex,
                Visible = source.Visible,
                Order = source.Order,
                Selected = source.Selected,
                SelectedPrevious = source.SelectedPrevious,
                ConnectedFrameIndices = source.ConnectedFrameIndices == null
                    ? new List<int>()
                    : new List<int>(source.ConnectedFrameIndices),
                ConnectedShellIndices = source.ConnectedShellIndices == null
                    ? new List<int>()
                    : new List<int>(source.ConnectedShellIndices)
            };
            if (source.Restraints != null)
            {
                clone.Restraints = new StructuralRestraints
                {
                    FixX = source.Restraints.FixX,
                    FixY = source.Restraints.FixY,
                    FixZ = source.Restraints.FixZ,
                    FixRX = source.Restraints.FixRX,
                    FixRY = source.Restraints.FixRY,
                    FixRZ = source.Restraints.FixRZ
                };
            }
            clone.LocalAxesMode = source.LocalAxesMode;
            clone.LocalAngleX = source.LocalAngleX;
            clone.LocalAngleY = source.LocalAngleY;
            clone.LocalAngleZ = source.LocalAngleZ;
            // The scalar masses are copied first, then the per-DOF arrays are filled into the
            // containers the new mass object already holds. Each array is copied only when the
            // source has it.
            if (source.Mass != null)
            {
                clone.Mass = new StructuralJointMass
                {
                    MassXY = source.Mass.MassXY,
                    MassZ = source.Mass.MassZ,
                    MassRX = source.Mass.MassRX,
                    MassRY = source.Mass.MassRY,
                    MassRZ = source.Mass.MassRZ
                };
                if (source.Mass.DofValues != null)
                    clone.Mass.DofValues.CopyFrom(source.Mass.DofValues);
                if (source.Mass.DofValuesReduced != null)
                    clone.Mass.DofValuesReduced.CopyFrom(source.Mass.DofValuesReduced);
            }
            if (source.Display != null)
            {
                clone.Display = new StructuralJointDisplay
                {
                    X2d = source.Display.X2d,
                    Y2d = source.Display.Y2d,
                    X3d = source.Display.X3d,
                    Y3d = source.Display.Y3d,
                    Xelev = source.Display.Xelev,
                    Yelev = source.Display.Yelev,
                    Name2d = source.Display.Name2d ?? string.Empty,
                    Name3d = source.Display.Name3d ?? string.Empty,
                    NameElev = source.Display.NameElev ?? string.Empty
                };
            }
            // A new dictionary is created first, so a source with no loads still gives an empty,
            // non-null map. Patterns whose value is null are left out, not copied as nulls.
            clone.LoadsByPattern = new Dictionary<int, StructuralJointLoadValues>();
            if (source.LoadsByPattern != null)
            {
                foreach (var pair in source.LoadsByPattern)
                {
                    if (pair.Value == null)
                        continue;
                    clone.LoadsByPattern[pair.Key] = new StructuralJointLoadValues
                    {
                        ForceX = pair.Value.ForceX,
                        ForceY = pair.Value.ForceY,
                        ForceZ = pair.Value.ForceZ,
                        MomentXX = pair.Value.MomentXX,
                        MomentYY = pair.Value.MomentYY,
                        MomentZZ = pair.Value.MomentZZ,
                        ForceZs = pair.Value.ForceZs,
                        CoordinateSystem = pair.Value.CoordinateSystem
                    };
                }
            }
            clone.TemperatureByPattern = new Dictionary<int, double>();
            if (source.TemperatureByPattern != null)
            {
                // Entries with a magnitude of 1e-30 or less are treated as zero and left out of
                // the copy. A value of 0.0 for pattern 2 is omitted, while -5.0 for pattern 3 is
                // kept.
                foreach (var pair in source.TemperatureByPattern)
                {
                    if (Math.Abs(pair.Value) > 1e-30)
                        clone.TemperatureByPattern[pair.Key] = pair.Value;
                }
            }
            // Displacements are rebuilt per pattern like joint loads, with null entries skipped
            // and a non-null, possibly empty, dictionary always left on the clone.
            clone.DisplacementsByPattern = new Dictionary<int, StructuralJointDisplacement>();
            if (source.DisplacementsByPattern != null)
            {
                foreach (var pair in source.DisplacementsByPattern)
                {
                    if (pair.Value == null)
                        continue;
                    clone.DisplacementsByPattern[pair.Key] = new StructuralJointDisplacement
                    {
                        TranslationX = pair.Value.TranslationX,
                        TranslationY = pair.Value.TranslationY,
                        TranslationZ = pair.Value.TranslationZ,
                        RotationX = pair.Value.RotationX,
                        RotationY = pair.Value.RotationY,
                        RotationZ = pair.Value.RotationZ
                    };
                }
            }
            return clone;
        }

        /// <summary>
        /// Deep-copies a shell. Index lists are always new lists, empty when the source list is
        /// null. Edge releases are copied by ShellEdgeReleaseStore.CloneList. Null strings become
        /// empty strings, and every present nested block is rebuilt as a new object.
        /// </summary>
        private static StructuralShellElement CloneStructuralShellElement(StructuralShellElement source)
        {
            var clone = new StructuralShellElement
            {
                Index = source.Index,
                Name = source.Name ?? string.Empty,
                Type = source.Type,
                LegacyType = source.LegacyType,
                SectionIndex = source.SectionIndex,
                MaterialIndex = source.MaterialIndex,
                MaterialName = source.MaterialName ?? string.Empty,
                Thickness = source.Thickness,
                RotationAngle = source.RotationAngle,
                Visible = source.Visible,
                Selected = source.Selected,
                GroupIndex = source.GroupIndex,
                DX = source.DX,
                DY = source.DY,
                DZ = source.DZ,
                RibsD1 = source.RibsD1,
                RibsD2 = source.RibsD2,
                PierLabel = source.PierLabel ?? string.Empty,
                EdgeReleases = ShellEdgeReleaseStore.CloneList(source.EdgeReleases),
                JointIndices = source.JointIndices == null
                    ? new List<int>()
                    : new List<int>(source.JointIndices),
                GroupInIndices = source.GroupInIndices == null
                    ? new List<int>()
                    : new List<int>(source.GroupInIndices)
            };
            if (source.Mesh != null)
            {
                clone.Mesh = new StructuralShellMeshOptions
                {
                    MeshType = source.Mesh.MeshType,
                    MeshAtBeams = source.Mesh.MeshAtBeams,
                    MeshAtWallEdges = source.Mesh.MeshAtWallEdges,
                    MeshAtGrids = source.Mesh.MeshAtGrids,
                    FurtherMesh = source.Mesh.FurtherMesh,
                    FurtherMeshValue = source.Mesh.FurtherMeshValue,
                    MeshDistance = source.Mesh.MeshDistance,
                    MeshEdgeRestraint = source.Mesh.MeshEdgeRestraint,
                    AutoEdgeConstraints = source.Mesh.AutoEdgeConstraints,
                    NumberOfMeshLinesX = source.Mesh.NumberOfMeshLinesX,
                    NumberOfMeshLinesY = source.Mesh.NumberOfMeshLinesY
                };
            }
            if (source.LocalAxes != null)
            {
                clone.LocalAxes = new StructuralShellLocalAxes();
                CopyAxisArray(source.LocalAxes.AxisX1, clone.LocalAxes.AxisX1);
                CopyAxisArray(source.LocalAxes.AxisY1, clone.LocalAxes.AxisY1);
                CopyAxisArray(source.LocalAxes.AxisZ1, clone.LocalAxes.AxisZ1);
                CopyAxisArray(source.LocalAxes.AxisX2, clone.LocalAxes.AxisX2);
                CopyAxisArray(source.LocalAxes.AxisY2, clone.LocalAxes.AxisY2);
                CopyAxisArray(source.LocalAxes.AxisZ2, clone.LocalAxes.AxisZ2);
            }
            if (source.Modifiers != null)
            {
                clone.Modifiers = new StructuralShellModifiers
                {
                    F11 = source.Modifiers.F11,
                    F22 = source.Modifiers.F22,
                    F12 = source.Modifiers.F12,
                    M11 = source.Modifiers.M11,
                    M22 = source.Modifiers.M22,
                    M12 = source.Modifiers.M12,
                    V13 = source.Modifiers.V13,
                    V23 = source.Modifiers.V23,
                    Mass = source.Modifiers.Mass,
                    Weight = source.Modifiers.Weight
                };
            }
            if (source.Geometry != null)
            {
                clone.Geometry = new StructuralShellGeometry
                {
                    CenterX = source.Geometry.CenterX,
                    CenterY = source.Geometry.CenterY,
                    CenterZ = source.Geometry.CenterZ,
                    Area = source.Geometry.Area,
                    Perimeter = source.Geometry.Perimeter
                };
            }
            // The X and Y line dictionaries are copied segment by segment under the same keys,
            // with null segments skipped. The clone's dictionaries start as those of a new
            // StructuralShellMeshLines.
            if (source.MeshLines != null)
            {
                clone.MeshLines = new StructuralShellMeshLines();
                foreach (var pair in source.MeshLines.LinesX)
                {
                    if (pair.Value == null)
                        continue;
                    clone.MeshLines.LinesX[pair.Key] = new StructuralShellMeshLineSegment
                    {
                        X1 = pair.Value.X1,
                        Y1 = pair.Value.Y1,
                        Z1 = pair.Value.Z1,
                        X2 = pair.Value.X2,
                        Y2 = pair.Value.Y2,
                        Z2 = pair.Value.Z2
                    };
                }
                foreach (var pair in source.MeshLines.LinesY)
                {
                    if (pair.Value == null)
                        continue;
                    clone.MeshLines.LinesY[pair.Key] = new StructuralShellMeshLineSegment
                    {
                        X1 = pair.Value.X1,
                        Y1 = pair.Value.Y1,
                        Z1 = pair.Value.Z1,
                        X2 = pair.Value.X2,
                        Y2 = pair.Value.Y2,
                        Z2 = pair.Value.Z2
                    };
                }
            }
            // Plan, Elevation and Axis3D objects are always created in the cached copy. A missing
            // source plan or elevation gives a point count of 0 and leaves the arrays as the
            // constructors made them.
            if (source.RenderCache != null)
            {
                clone.RenderCache = new StructuralShellRenderCache
                {
                    ShapeAtElevation = source.RenderCache.ShapeAtElevation,
                    AllPointAtElevation = source.RenderCache.AllPointAtElevation,
                    Plan = new StructuralShellPlanShapePoints { PointCount = source.RenderCache.Plan?.PointCount ?? 0 },
                    Elevation = new StructuralShellElevationShapePoints { PointCount = source.RenderCache.Elevation?.PointCount ?? 0 },
                    Axis3D = new StructuralShellAxis3D()
                };
                // XR and YR are passed straight to CopyFrom, while X2D and Y2D go through ToArray
                // first. Each pair matches the overload its source type needs.
                if (source.RenderCache.Plan != null)
                {
                    clone.RenderCache.Plan.XR.CopyFrom(source.RenderCache.Plan.XR);
                    clone.RenderCache.Plan.YR.CopyFrom(source.RenderCache.Plan.YR);
                    clone.RenderCache.Plan.X2D.CopyFrom(source.RenderCache.Plan.X2D.ToArray());
                    clone.RenderCache.Plan.Y2D.CopyFrom(source.RenderCache.Plan.Y2D.ToArray());
                }
                if (source.RenderCache.Elevation != null)
                {
                    clone.RenderCache.Elevation.XRE.CopyFrom(source.RenderCache.Elevation.XRE);
                    clone.RenderCache.Elevation.YRE.CopyFrom(source.RenderCache.Elevation.YRE);
                    clone.RenderCache.Elevation.ZRE.CopyFrom(source.RenderCache.Elevation.ZRE);
                    clone.RenderCache.Elevation.X2DE.CopyFrom(source.RenderCache.Elevation.X2DE.ToArray());
                    clone.RenderCache.Elevation.Y2DE.CopyFrom(source.RenderCache.Elevation.Y2DE.ToArray());
                }
                if (source.RenderCache.Axis3D != null)
                {
                    clone.RenderCache.Axis3D.AxisX1.CopyFrom(source.RenderCache.Axis3D.AxisX1.ToArray());
                    clone.RenderCache.Axis3D.AxisX2.CopyFrom(source.RenderCache.Axis3D.AxisX2.ToArray());
                    clone.RenderCache.Axis3D.AxisY1.CopyFrom(source.RenderCache.Axis3D.AxisY1.ToArray());
                    clone.RenderCache.Axis3D.AxisY2.CopyFrom(source.RenderCache.Axis3D.AxisY2.ToArray());
                }
            }
            // The envelope's X, Y and Z sets are copied into a new envelope's own containers.
            if (source.Envelope != null)
            {
                clone.Envelope = new StructuralShellEnvelope();
                clone.Envelope.X.CopyFrom(source.Envelope.X);
                clone.Envelope.Y.CopyFrom(source.Envelope.Y);
                clone.Envelope.Z.CopyFrom(source.Envelope.Z);
            }
            // Shell loads are rebuilt one by one. Null entries are dropped, so positions after a
            // null shift down by one.
            if (source.Loads != null)
            {
                clone.Loads = new List<StructuralShellLoad>(source.Loads.Count);
                foreach (var load in source.Loads)
                {
                    if (load == null)
                        continue;
                    clone.Loads.Add(new StructuralShellLoad
                    {
                        PatternIndex = load.PatternIndex,
                        LoadType = load.LoadType,
                        Direction = load.Direction,
                        Uniform = load.Uniform,
                        A = load.A,
                        B = load.B,
                        C = load.C,
                        D = load.D,
                        Restriction = load.Restriction
                    });
                }
            }
            return clone;
        }
      /// <summary>
      /// Returns the point load count from the domain store when the frame is there, otherwise from
      /// the frame lookup, and 0 when neither finds it.
      /// </summary>
      public  static int GetFrameLoadPNumber(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame))
                return storedFrame.PointLoads.Count;
            return TryGetFrame(frameIndex, out var frame) ? frame.PointLoads.Count : 0;
        }

        /// <summary>
        /// loadIndex is 1-based: load 1 reads list item 0. An out-of-range index on the domain
        /// frame does not return 0 straight away but falls through to the frame lookup, and 0 comes
        /// back only when that also fails.
        /// </summary>
        public static int GetFrameLoadPPattern(int frameIndex, int loadIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame) &&
                loadIndex >= 1 &&
                loadIndex <= storedFrame.PointLoads.Count)
                return storedFrame.PointLoads[loadIndex - 1].PatternIndex;

            return TryGetFrame(frameIndex, out var frame) &&
                   loadIndex >= 1 &&
                   loadIndex <= frame.PointLoads.Count
                ? frame.PointLoads[loadIndex - 1].PatternIndex
                : 0;
        }

        /// <summary>
        /// Same two-step, 1-based lookup as the pattern reader. For example, loadIndex 2 on a frame
        /// with 3 point loads returns item 1's Value, and loadIndex 0 or 4 returns 0.0.
        /// </summary>
        public static double GetFrameLoadPValue(int frameIndex, int loadIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame) &&
                loadIndex >= 1 &&
                loadIndex <= storedFrame.PointLoads.Count)
                return storedFrame.PointLoads[loadIndex - 1].Value;

            return TryGetFrame(frameIndex, out var frame) &&
                   loadIndex >= 1 &&
                   loadIndex <= frame.PointLoads.Count
                ? frame.PointLoads[loadIndex - 1].Value
                : 0.0;
        }

        /// <summary>
        /// Distributed load count, with the domain store tried first and the frame lookup second,
        /// giving 0 when the frame is found in neither.
        /// </summary>
        public static int GetFrameLoadDNumber(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame))
                return storedFrame.DistributedLoads.Count;
            return TryGetFrame(frameIndex, out var frame) ? frame.DistributedLoads.Count : 0;
        }

        /// <summary>
        /// The save-time count only looks at TryGetFrame and never checks the domain store, so it
        /// can differ from GetFrameLoadDNumber when the two sources disagree.
        /// </summary>
        public static int GetFrameLoadDNumberForSave(int frameIndex)
        {
            int legacyCount = 0;
            if (TryGetFrame(frameIndex, out var targetFrame))
                legacyCount = targetFrame.DistributedLoads.Count;

            return legacyCount;
        }

        /// <summary>
        /// Like the distributed count for saving, this reads only through TryGetFrame and returns 0
        /// when the frame is not found.
        /// </summary>
        public static int GetFrameLoadPNumberForSave(int frameIndex)
        {
            int legacyCount = 0;
            if (TryGetFrame(frameIndex, out var targetFrame))
                legacyCount = targetFrame.PointLoads.Count;
            return legacyCount;
        }

        /// <summary>
        /// Returns the pattern of the 1-based distributed load. An index outside 1..Count on the
        /// domain frame falls back to the frame lookup, and 0 is returned when both fail.
        /// </summary>
        public static int GetFrameLoadDPattern(int frameIndex, int loadIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame) &&
                loadIndex >= 1 &&
                loadIndex <= storedFrame.DistributedLoads.Count)
                return storedFrame.DistributedLoads[loadIndex - 1].PatternIndex;

            return TryGetFrame(frameIndex, out var frame) &&
                   loadIndex >= 1 &&
                   loadIndex <= frame.DistributedLoads.Count
                ? frame.DistributedLoads[loadIndex - 1].PatternIndex
                : 0;
        }

        /// <summary>
        /// Returns Value1 of the 1-based distributed load with the same fallback order. For
        /// example, loadIndex 1 reads DistributedLoads[0].Value1, and a missing frame gives 0.0.
        /// </summary>
        public static double GetFrameLoadDValue1(int frameIndex, int loadIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var storedFrame) &&
                loadIndex >= 1 &&
                loadIndex <= storedFrame.DistributedLoads.Count)
                return storedFrame.DistributedLoads[loadIndex - 1].Value1;

            return TryGetFrame(frameIndex, out var frame) &&
                   loadIndex >= 1 &&
                   loadIndex <= frame.DistributedLoads.Count
                ? frame.DistributedLoads[loadIndex - 1].Value1
                : 0.0;
        }
    }
}
