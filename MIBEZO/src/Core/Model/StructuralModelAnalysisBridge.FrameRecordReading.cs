/*
 * Reads frame and shell records from line-oriented text streams into the model's per-element
 * stores. Each value sits on its own line and is parsed with Convert, then handed to a setter
 * keyed by the element index. The temp-file frame reader prepares the index, reads the full record
 * plus temperature and hinge trailers, and commits the frame. The block-file frame reader takes
 * both joints from its caller and reads a different field order without preparing or committing
 * anything. Import helpers fill section modifiers, releases, mesh, offset and station defaults,
 * and infer a frame type from joint coordinates. Because every field is positional, reads must
 * match the writer's order exactly; one missing or extra line shifts every later value.
 */
namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        public static void ReadFrameRecordFromTempFile(System.IO.StreamReader reader, int oneBasedIndex)
        {
            // Runs ahead of every setter for this index. The block-file reader makes no such call
            // and leaves that to its caller.
            EnsureFrameInStore(oneBasedIndex);
            // Only the first line goes through ReadFrameRecordFirstLine; every later line is taken
            // straight from the reader, so that helper decides where this record begins in the
            // stream.
            SetFrameFirstJoint(oneBasedIndex, System.Convert.ToInt32(ReadFrameRecordFirstLine(reader)));
            SetFrameSecondJoint(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameLength(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameType(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameSecondary(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            // Six offsets, X, Y, Z for suffix 1 and then X, Y, Z for suffix 2. This is the same
            // order the block-file reader uses.
            SetFrameDeltaX1(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY1(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ1(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaX2(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY2(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ2(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameSection(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameRotateAngle(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseAxialI(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2I(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3I(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionI(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22I(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33I(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseAxialJ(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2J(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3J(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionJ(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22J(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33J(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            // Eight modifiers in the order area, shear2, shear3, torsional, I2, I3, mass, weight.
            // This matches the order ApplyImportedFrameSectionAndDefaults copies them from a
            // section.
            SetFrameModifiersArea(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear2(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear3(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersTorsional(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI2(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI3(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersMass(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersWeight(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            // In this format the spring flag comes before the loads. The block-file format places
            // it after the point loads.
            SetFrameSpring(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            // The count is stored before the loop, and the loop numbers loads from 1. A count of 0
            // or less reads no load lines. Each load takes 13 lines, so a count of 2 consumes 26
            // lines before the point-load count.
            int frameLoadD = System.Convert.ToInt32(reader.ReadLine());
            SetFrameLoadDNumber(oneBasedIndex, frameLoadD);
            for (int load = 1; load <= frameLoadD; load++)
            {
                double x1 = System.Convert.ToDouble(reader.ReadLine());
                double x2 = System.Convert.ToDouble(reader.ReadLine());
                double y1 = System.Convert.ToDouble(reader.ReadLine());
                double y2 = System.Convert.ToDouble(reader.ReadLine());
                double z1 = System.Convert.ToDouble(reader.ReadLine());
                double z2 = System.Convert.ToDouble(reader.ReadLine());
                double mx1 = System.Convert.ToDouble(reader.ReadLine());
                double mx2 = System.Convert.ToDouble(reader.ReadLine());
                int direction = System.Convert.ToInt32(reader.ReadLine());
                double distance = System.Convert.ToDouble(reader.ReadLine());
                int isRelative = System.Convert.ToInt32(reader.ReadLine());
                int caseIndex = System.Convert.ToInt32(reader.ReadLine());
                int loadType = System.Convert.ToInt32(reader.ReadLine());
                // The file order (x1 to mx2, direction, distance, isRelative, caseIndex, loadType)
                // differs from the argument order here. Changing either side needs the other kept
                // in step.
                SetFrameDistributedLoad(oneBasedIndex, load, caseIndex, direction, isRelative, loadType, distance, x1, x2, y1, y2, z1, z2, mx1, mx2);
            }
            // Point loads follow the same pattern: a count, then 6 lines per load. For example, 3
            // loads consume 18 lines.
            int framePNumber = System.Convert.ToInt32(reader.ReadLine());
            SetFrameLoadPNumber(oneBasedIndex, framePNumber);
            for (int load = 1; load <= framePNumber; load++)
            {
                double px = System.Convert.ToDouble(reader.ReadLine());
                double py = System.Convert.ToDouble(reader.ReadLine());
                int direction = System.Convert.ToInt32(reader.ReadLine());
                int isRelative = System.Convert.ToInt32(reader.ReadLine());
                int caseIndex = System.Convert.ToInt32(reader.ReadLine());
                int loadType = System.Convert.ToInt32(reader.ReadLine());
                SetFramePointLoad(oneBasedIndex, load, caseIndex, direction, isRelative, loadType, px, py);
            }
            // In this format the offset and self-weight fields come before the meshing flags. Slab
            // mesh is read after the mesh max-length value, and the station fields close the
            // block.
            SetFrameEndOffsetAlongLength(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameEndOffsetI(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameEndOffsetJ(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameRigidzonefactor(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameSelfWeightOption(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameAutoMesh(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtJoints(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtFrames(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinN(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinNValue(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxL(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxLValue(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameSlabMesh(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameStationsType(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMaxStationSpacingV(oneBasedIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameMinNumberStationsV(oneBasedIndex, System.Convert.ToInt32(reader.ReadLine()));
            // Group membership is a count followed by one id line per group. A count of 3 reads
            // three ids, stored at positions 1 to 3.
            int groupNUM = System.Convert.ToInt32(reader.ReadLine());
            SetFrameGroupNUM(oneBasedIndex, groupNUM);
            for (int g = 1; g <= groupNUM; g++) SetFrameGroupIN(oneBasedIndex, g, System.Convert.ToInt32(reader.ReadLine()));
            // The temperature trailer is read before the hinge trailer, and both come after the
            // group list. Swapping them would misread both.
            ReadFrameTemperatureTrailer(reader, oneBasedIndex);
            ReadFrameHingeTrailer(reader, oneBasedIndex);
            // Commit runs only after every field and trailer has been set, so it sees the finished
            // record.
            StructuralModelMutationService.CommitFrame(oneBasedIndex);
        }

        /// <summary>
        /// Fills a frame from a block file whose joint numbers were already read and resolved by
        /// the caller. Nothing here prepares or commits the index, and no group list or trailers
        /// are read. The record ends at the station fields.
        /// </summary>
        public static void ApplyFrameRecordBodyFromBlockFile(
            System.IO.StreamReader reader,
            int frameIndex,
            int firstJoint,
            int secondJoint)
        {
            // The joints come from the parameters, so the first line this method reads is the
            // length.
            SetFrameFirstJoint(frameIndex, firstJoint);
            SetFrameSecondJoint(frameIndex, secondJoint);
            SetFrameLength(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameType(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameSecondary(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameDeltaX1(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY1(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ1(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaX2(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY2(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ2(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameSection(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameRotateAngle(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseAxialI(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2I(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3I(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionI(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22I(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33I(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseAxialJ(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2J(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3J(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionJ(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22J(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33J(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersArea(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear2(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear3(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersTorsional(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI2(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI3(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersMass(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersWeight(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            // Distributed and point loads use the same 13-line and 6-line layouts as the temp-file
            // reader. Here they follow the modifiers directly, with no spring line between them.
            int frameLoadD = System.Convert.ToInt32(reader.ReadLine());
            SetFrameLoadDNumber(frameIndex, frameLoadD);
            for (int load = 1; load <= frameLoadD; load++)
            {
                double x1 = System.Convert.ToDouble(reader.ReadLine());
                double x2 = System.Convert.ToDouble(reader.ReadLine());
                double y1 = System.Convert.ToDouble(reader.ReadLine());
                double y2 = System.Convert.ToDouble(reader.ReadLine());
                double z1 = System.Convert.ToDouble(reader.ReadLine());
                double z2 = System.Convert.ToDouble(reader.ReadLine());
                double mx1 = System.Convert.ToDouble(reader.ReadLine());
                double mx2 = System.Convert.ToDouble(reader.ReadLine());
                int direction = System.Convert.ToInt32(reader.ReadLine());
                double distance = System.Convert.ToDouble(reader.ReadLine());
                int isRelative = System.Convert.ToInt32(reader.ReadLine());
                int caseIndex = System.Convert.ToInt32(reader.ReadLine());
                int loadType = System.Convert.ToInt32(reader.ReadLine());
                SetFrameDistributedLoad(frameIndex, load, caseIndex, direction, isRelative, loadType, distance, x1, x2, y1, y2, z1, z2, mx1, mx2);
            }
            int framePNumber = System.Convert.ToInt32(reader.ReadLine());
            SetFrameLoadPNumber(frameIndex, framePNumber);
            for (int load = 1; load <= framePNumber; load++)
            {
                double px = System.Convert.ToDouble(reader.ReadLine());
                double py = System.Convert.ToDouble(reader.ReadLine());
                int direction = System.Convert.ToInt32(reader.ReadLine());
                int isRelative = System.Convert.ToInt32(reader.ReadLine());
                int caseIndex = System.Convert.ToInt32(reader.ReadLine());
                int loadType = System.Convert.ToInt32(reader.ReadLine());
                SetFramePointLoad(frameIndex, load, caseIndex, direction, isRelative, loadType, px, py);
            }
            // From here the order differs from the temp-file format: spring, slab mesh, auto-mesh
            // and mesh flags, then end offsets, rigid-zone factor and self-weight, then stations.
            SetFrameSpring(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameSlabMesh(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameAutoMesh(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtJoints(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtFrames(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinN(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinNValue(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxL(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxLValue(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameEndOffsetAlongLength(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameEndOffsetI(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameEndOffsetJ(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameRigidzonefactor(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameSelfWeightOption(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameStationsType(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetFrameMaxStationSpacingV(frameIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetFrameMinNumberStationsV(frameIndex, System.Convert.ToInt32(reader.ReadLine()));
        }

        /// <summary>
        /// Prepares an imported frame with a given section and angle. It clears loads, deselects
        /// the frame, copies the section's eight modifiers, and applies release and mesh/offset
        /// defaults. Joints, type, spring, groups and station fields are left untouched; station
        /// defaults come from ApplyFrameStationsDefaultsForType.
        /// </summary>
        public static void ApplyImportedFrameSectionAndDefaults(int frameIndex, int section, double rotateAngle)
        {
            // A section below 1 is raised to 1, so -3 or 0 both become section 1.
            if (section < 1) section = 1;
            ClearFrameLoads(frameIndex);
            SetFrameSelected(frameIndex, 0);
            SetFrameSection(frameIndex, section);
            SetFrameRotateAngle(frameIndex, rotateAngle);

            // Each modifier does its own TryGetSection lookup on the same section number. If the
            // lookup fails or yields null, the value written is 0.0; for example, a section
            // missing from the store leaves all eight modifiers at 0.0.
            SetFrameModifiersArea(frameIndex, SectionStoreAccess.TryGetSection(section, out var sArea) && sArea != null ? sArea.Modifiers.Area : 0.0);
            SetFrameModifiersShear2(frameIndex, SectionStoreAccess.TryGetSection(section, out var sS2) && sS2 != null ? sS2.Modifiers.Shear2 : 0.0);
            SetFrameModifiersShear3(frameIndex, SectionStoreAccess.TryGetSection(section, out var sS3) && sS3 != null ? sS3.Modifiers.Shear3 : 0.0);
            SetFrameModifiersTorsional(frameIndex, SectionStoreAccess.TryGetSection(section, out var sT) && sT != null ? sT.Modifiers.Torsional : 0.0);
            SetFrameModifiersI2(frameIndex, SectionStoreAccess.TryGetSection(section, out var sI2) && sI2 != null ? sI2.Modifiers.I2 : 0.0);
            SetFrameModifiersI3(frameIndex, SectionStoreAccess.TryGetSection(section, out var sI3) && sI3 != null ? sI3.Modifiers.I3 : 0.0);
            SetFrameModifiersMass(frameIndex, SectionStoreAccess.TryGetSection(section, out var sM) && sM != null ? sM.Modifiers.Mass : 0.0);
            SetFrameModifiersWeight(frameIndex, SectionStoreAccess.TryGetSection(section, out var sW) && sW != null ? sW.Modifiers.Weight : 0.0);

            // Releases are reset before the mesh and offset defaults. Neither step reads what the
            // other writes, so the order only groups the writes.
            ResetFrameReleasesToFree(frameIndex);
            ApplyFrameMeshAndOffsetDefaults(frameIndex);
        }

        public static void ResetFrameReleasesToFree(int frameIndex)
        {
            SetFrameReleaseAxialI(frameIndex, -1.0);
            SetFrameReleaseShear2I(frameIndex, -1.0);
            SetFrameReleaseShear3I(frameIndex, -1.0);
            SetFrameReleaseTorsionI(frameIndex, -1.0);
            SetFrameReleaseMoment22I(frameIndex, -1.0);
            SetFrameReleaseMoment33I(frameIndex, -1.0);

            SetFrameReleaseAxialJ(frameIndex, -1.0);
            SetFrameReleaseShear2J(frameIndex, -1.0);
            SetFrameReleaseShear3J(frameIndex, -1.0);
            SetFrameReleaseTorsionJ(frameIndex, -1.0);
            SetFrameReleaseMoment22J(frameIndex, -1.0);
            SetFrameReleaseMoment33J(frameIndex, -1.0);
        }

        /// <summary>
        /// Sets the end-offset-along-length flag to 1 and both offsets and the rigid-zone factor to
        /// 0. It turns auto mesh on at joints and frames (1), leaves min-N and max-L off with zero
        /// values, sets slab mesh, self weight and secondary to 0, and zeroes all six deltas.
        /// </summary>
        public static void ApplyFrameMeshAndOffsetDefaults(int frameIndex)
        {
            SetFrameEndOffsetAlongLength(frameIndex, 1);
            SetFrameEndOffsetI(frameIndex, 0.0);
            SetFrameEndOffsetJ(frameIndex, 0.0);
            SetFrameRigidzonefactor(frameIndex, 0.0);
            SetFrameSelfWeightOption(frameIndex, 0);
            SetFrameSlabMesh(frameIndex, 0);
            SetFrameAutoMesh(frameIndex, 1);
            SetFrameMeshAtJoints(frameIndex, 1);
            SetFrameMeshAtFrames(frameIndex, 1);
            SetFrameMeshMinN(frameIndex, 0);
            SetFrameMeshMinNValue(frameIndex, 0);
            SetFrameMeshMaxL(frameIndex, 0);
            SetFrameMeshMaxLValue(frameIndex, 0.0);
            SetFrameSecondary(frameIndex, 0);
            SetFrameDeltaX1(frameIndex, 0.0);
            SetFrameDeltaY1(frameIndex, 0.0);
            SetFrameDeltaZ1(frameIndex, 0.0);
            SetFrameDeltaX2(frameIndex, 0.0);
            SetFrameDeltaY2(frameIndex, 0.0);
            SetFrameDeltaZ2(frameIndex, 0.0);
        }

        /// <summary>
        /// Only the stations type depends on the frame type: type 2 gets 1 and every other value
        /// gets 0. Both branches set spacing 500 and a minimum of 3 stations.
        /// </summary>
        public static void ApplyFrameStationsDefaultsForType(int frameIndex, int frameType)
        {
            if (frameType == 2)
            {
                SetFrameStationsType(frameIndex, 1);
                SetFrameMaxStationSpacingV(frameIndex, 500);
                SetFrameMinNumberStationsV(frameIndex, 3);
            }
            else
            {
                SetFrameStationsType(frameIndex, 0);
                SetFrameMaxStationSpacingV(frameIndex, 500);
                SetFrameMinNumberStationsV(frameIndex, 3);
            }
        }

        /// <summary>
        /// Classifies a frame by its two joints' coordinates from GetX, GetY and GetZ. It returns 1
        /// when the Z values match within tolerance. Otherwise it returns 2 when both X and Y
        /// match, and 3 for anything else. The comparisons are inclusive (&lt;=). A negative
        /// tolerance can never match, so the result is then always 3.
        /// </summary>
        public static int InferFrameTypeFromJoints(int frameIndex, double tolerance)
        {
            int i = GetFrameFirstJoint(frameIndex);
            int j = GetFrameSecondJoint(frameIndex);
            double xi = GetX(i);
            double yi = GetY(i);
            double zi = GetZ(i);
            double xj = GetX(j);
            double yj = GetY(j);
            double zj = GetZ(j);

            // This check runs first, so it wins. Joints (0,0,0) and (0,0,0) give 1, not 2. Joints
            // (0,0,0) and (500,0,0.005) with tolerance 0.01 also give 1.
            if (System.Math.Abs(zi - zj) <= tolerance) return 1; // horizontal
            // Reached only when the Z values differ. For example, (0,0,0) to (0,0,300) gives 2,
            // while (0,0,0) to (400,0,300) falls through to 3.
            if (System.Math.Abs(xi - xj) <= tolerance && System.Math.Abs(yi - yj) <= tolerance) return 2; // vertical
            return 3; // other
        }

        /// <summary>
        /// Reads one shell record: point count, type, section, angle, joints, loads, ten modifiers,
        /// mesh settings and mesh lines, DX/DY/DZ, ribs, mesh flags, group fields and a temperature
        /// trailer. Visible and selected are set to 0 rather than read. Nothing is committed here.
        /// </summary>
        public static void ReadShellRecordFromAmsfFile(System.IO.StreamReader reader, int shellIndex)
        {
            // As with frames, only the first line goes through a helper, ReadShellRecordFirstLine;
            // all later lines are read directly.
            SetShellPointNumbers(shellIndex, System.Convert.ToInt32(ReadShellRecordFirstLine(reader)));
            SetShellType(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellSection(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellRotateAngle(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellVisible(shellIndex, 0);
            SetShellSelected(shellIndex, 0);
            // The loop bound is read back through GetShellPointNumbers on each pass, so it relies
            // on the getter returning the count just set. Each joint number is stored exactly as
            // read, and each line flag is cleared.
            for (int point = 1; point <= GetShellPointNumbers(shellIndex); point++)
            {
                SetShellJointNo(shellIndex, point, System.Convert.ToInt32(reader.ReadLine()));
                SetShellSelectedLine(shellIndex, point, 0);
            }
            int loadNumber = System.Convert.ToInt32(reader.ReadLine());
            SetShellLoadNumber(shellIndex, loadNumber);
            // Each shell load is parsed by ReadShellLoadRecord, which must consume exactly its own
            // lines for the modifiers that follow to line up.
            for (int load = 1; load <= loadNumber; load++)
            {
                ReadShellLoadRecord(reader, shellIndex, load);
            }
            SetShellModifiersF11(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF22(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF12(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM11(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM22(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM12(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV13(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV23(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersMass(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersWeight(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellMeshType(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshEdgeRestraint(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshDistance(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            // Both mesh-line counts are read before either loop, so the file holds both counts,
            // then all X lines, then all Y lines. Each line takes 6 values; X=2 and Y=1 consume 18
            // lines.
            int numberOfMeshLinesX = System.Convert.ToInt32(reader.ReadLine());
            int numberOfMeshLinesY = System.Convert.ToInt32(reader.ReadLine());
            SetShellNumberOfMeshLinesX(shellIndex, numberOfMeshLinesX);
            SetShellNumberOfMeshLinesY(shellIndex, numberOfMeshLinesY);
            for (int line = 1; line <= numberOfMeshLinesX; line++)
            {
                SetShellMeshLineXx1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXx2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
            }
            for (int line = 1; line <= numberOfMeshLinesY; line++)
            {
                SetShellMeshLineYx1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYx2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
            }
            // These five values (DX, DY, DZ and the two rib values) appear only in this format;
            // the block-file shell reader has none of them.
            SetShellDX(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellDY(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellDZ(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellRibsD1(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellRibsD2(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellMeshAtBeams(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtWallEdges(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtGrids(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMesh(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMeshVal(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellAutoEdgeConstraints(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            // A single group value comes first, followed by a counted list of group ids read one
            // per line, like the frame group list.
            SetShellGroup(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            int groupNUM = System.Convert.ToInt32(reader.ReadLine());
            SetShellGroupNUM(shellIndex, groupNUM);
            for (int g = 1; g <= groupNUM; g++) SetShellGroupIN(shellIndex, g, System.Convert.ToInt32(reader.ReadLine()));
            // The temperature trailer is the last section of this shell record.
            ReadShellTemperatureTrailer(reader, shellIndex);
        }

        /// <summary>
        /// Reads a shell from a block file. The first line is read directly, with no helper. Joint
        /// lines hold positions into idNodes rather than joint numbers. The record stops after auto
        /// edge constraints, with no DX/DY/DZ, ribs, group fields or temperature trailer.
        /// </summary>
        public static void ReadShellRecordFromBlockFile(System.IO.StreamReader reader, int shellIndex, int[] idNodes)
        {
            SetShellPointNumbers(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellType(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellSection(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellRotateAngle(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellVisible(shellIndex, 0);
            SetShellSelected(shellIndex, 0);
            for (int point = 1; point <= GetShellPointNumbers(shellIndex); point++)
            {
                int nodeIndex = System.Convert.ToInt32(reader.ReadLine());
                // Each joint line is used as an index into idNodes. With idNodes {0, 17, 42}, a
                // line of 2 stores joint 42. A position outside the array throws
                // IndexOutOfRangeException.
                SetShellJointNo(shellIndex, point, idNodes[nodeIndex]);
                SetShellSelectedLine(shellIndex, point, 0);
            }
            int loadNumber = System.Convert.ToInt32(reader.ReadLine());
            SetShellLoadNumber(shellIndex, loadNumber);
            for (int load = 1; load <= loadNumber; load++)
            {
                ReadShellLoadRecord(reader, shellIndex, load);
            }
            // From here to the Y mesh lines the layout is the same as the AMSF shell reader. Only
            // the trailing fields differ.
            SetShellModifiersF11(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF22(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF12(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM11(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM22(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM12(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV13(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV23(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersMass(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersWeight(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            SetShellMeshType(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshEdgeRestraint(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshDistance(shellIndex, System.Convert.ToDouble(reader.ReadLine()));
            int numberOfMeshLinesX = System.Convert.ToInt32(reader.ReadLine());
            int numberOfMeshLinesY = System.Convert.ToInt32(reader.ReadLine());
            SetShellNumberOfMeshLinesX(shellIndex, numberOfMeshLinesX);
            SetShellNumberOfMeshLinesY(shellIndex, numberOfMeshLinesY);
            for (int line = 1; line <= numberOfMeshLinesX; line++)
            {
                SetShellMeshLineXx1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXx2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
            }
            for (int line = 1; line <= numberOfMeshLinesY; line++)
            {
                SetShellMeshLineYx1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz1(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYx2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz2(shellIndex, line, System.Convert.ToDouble(reader.ReadLine()));
            }
            SetShellMeshAtBeams(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtWallEdges(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtGrids(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMesh(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMeshVal(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
            SetShellAutoEdgeConstraints(shellIndex, System.Convert.ToInt32(reader.ReadLine()));
        }
    }
}
