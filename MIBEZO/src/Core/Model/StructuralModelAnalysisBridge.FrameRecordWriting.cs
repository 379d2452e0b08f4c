/*
 * Reads and writes joint and frame records as plain text with one value per line and no labels, so
 * each reader must consume lines in exactly the order its writer produced them. A joint reader
 * handles the temporary file. Two frame writers build the .amsf save record and a reordered
 * temporary record, and a single .amsf frame reader matches the first writer line for line.
 * Repeated parts (distributed loads, point loads, group members) are written as a count line
 * followed by that many fixed-size blocks, and the reader uses the count to know how many blocks
 * to take. Frame reading fills an entry obtained through EnsureFrameInStore and ends with
 * StructuralModelMutationService.CommitFrame, after the temperature and hinge trailers.
 */
using System;
using System.IO;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Lecture texte ordonnée du joint à l’indice <paramref name="oneBasedIndex"/> depuis le fichier temporaire.
        /// </summary>
        public static void ReadJointRecordFromTempFile(StreamReader reader, int oneBasedIndex)
        {
            // The order of these calls is the file layout: position, six restraint flags, three
            // index values, six mass values, then the per-pattern blocks. Convert parses with the
            // current culture. A null line at end of stream becomes 0 rather than an error, while
            // non-numeric text raises FormatException.
            SetX(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetY(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetZ(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            // Restraint flags are parsed as integers, so a line holding decimal text such as 1.0
            // raises FormatException.
            SetFixX(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixY(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixZ(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRx(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRy(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRz(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            // These three index values are stored exactly as read; nothing here checks their
            // range.
            SetSpringIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetDiaphragmIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetNodeMassIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));

            int v;
            // Mass takes six consecutive values, slots 0 through 5 inclusive, which are the 13th
            // to 18th values of the joint record.
            for (v = 0; v <= 5; v++)
                SetMassNode(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));

            // TempSaveLoadPatternLastIndex is an inclusive bound, so there is one 12-value block
            // for each pattern from 0 up to it. With a last index of 2 that makes 3 blocks and 36
            // lines, and the whole joint record is 12 + 6 + 36 = 54 lines. A different last index
            // at read time would shift every later value in the stream.
            for (v = 0; v <= TempSaveLoadPatternLastIndex; v++)
            {
                SetPowerX(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetPowerY(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetPowerZ(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetMomentXx(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetMomentYy(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetMomentZz(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetTranslationX(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetTranslationY(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetTranslationZ(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetRotationX(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetRotationY(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
                SetRotationZ(oneBasedIndex, v, Convert.ToDouble(reader.ReadLine()));
            }
        }

        /// <summary>Enregistrement texte d’un élément frame pour le fichier .amsf (lignes dans l’ordre de lecture).</summary>
        public static void WriteFrameRecordForSave(StreamWriter writer, int oneBasedIndex)
        {
            // Indices are one-based. An index below 1, or one with no frame in the store, returns
            // before anything is written, so no placeholder lines appear for it.
            if (oneBasedIndex < 1)
                return;
            if (!TryGetFrame(oneBasedIndex, out _))
                return;

            // These lines form the .amsf frame layout and match ReadFrameRecordFromAmsfFile value
            // for value, so any line added, removed or swapped here needs the same change there.
            // The fixed head, from the two end joints through the eight modifiers, is 33 lines.
            writer.WriteLine(GetFrameFirstJoint(oneBasedIndex));
            writer.WriteLine(GetFrameSecondJoint(oneBasedIndex));
            writer.WriteLine(GetFrameLength(oneBasedIndex));
            writer.WriteLine(GetFrameType(oneBasedIndex));
            writer.WriteLine(GetFrameSecondary(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaX1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaY1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaZ1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaX2(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaY2(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaZ2(oneBasedIndex));
            writer.WriteLine(GetFrameSection(oneBasedIndex));
            writer.WriteLine(GetFrameRotateAngle(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseAxialI(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear2I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear3I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseTorsionI(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment22I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment33I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseAxialJ(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear2J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear3J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseTorsionJ(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment22J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment33J(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersArea(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersShear2(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersShear3(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersTorsional(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersI2(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersI3(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersMass(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersWeight(oneBasedIndex));

            // Distributed loads are written as a count line followed by 13 lines for each load,
            // indexed from 1. A count of 0 writes only the count line.
            int cnt = GetFrameLoadDNumberForSave(oneBasedIndex);
            writer.WriteLine(cnt);
            for (int j = 1; j <= cnt; j++)
            {
                // Each load is written as four values, four distances, then type, uniform,
                // direction, pattern and style; the reader maps them back by position.
                writer.WriteLine(GetFrameLoadDValue1(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue2(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue3(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue4(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance1(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance2(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance3(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance4(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDType(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDUniform(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDirection(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDPattern(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDStyle(oneBasedIndex, j));
            }
            // Point loads use the same count-then-blocks scheme with 6 lines per load. For
            // example, 2 distributed loads and 1 point load add 1 + 26 + 1 + 6 = 34 lines after
            // the fixed head.
            int cnt2 = GetFrameLoadPNumberForSave(oneBasedIndex);
            writer.WriteLine(cnt2);
            for (int j = 1; j <= cnt2; j++)
            {
                writer.WriteLine(GetFrameLoadPValue(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPDistance(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPType(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPDirection(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPPattern(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPStyle(oneBasedIndex, j));
            }

            // Next come 18 single-value lines: spring, eight meshing settings, three station
            // settings, three end-offset values, the rigid-zone factor, the self-weight option and
            // the group.
            writer.WriteLine(GetFrameSpring(oneBasedIndex));
            writer.WriteLine(GetFrameAutoMesh(oneBasedIndex));
            writer.WriteLine(GetFrameMeshAtJoints(oneBasedIndex));
            writer.WriteLine(GetFrameMeshAtFrames(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMinN(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMinNValue(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMaxL(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMaxLValue(oneBasedIndex));
            writer.WriteLine(GetFrameSlabMesh(oneBasedIndex));
            writer.WriteLine(GetFrameStationsType(oneBasedIndex));
            writer.WriteLine(GetFrameMaxStationSpacingV(oneBasedIndex));
            writer.WriteLine(GetFrameMinNumberStationsV(oneBasedIndex));
            writer.WriteLine(GetFrameEndOffsetAlongLength(oneBasedIndex));
            writer.WriteLine(GetFrameEndOffsetI(oneBasedIndex));
            writer.WriteLine(GetFrameEndOffsetJ(oneBasedIndex));
            writer.WriteLine(GetFrameRigidzonefactor(oneBasedIndex));
            writer.WriteLine(GetFrameSelfWeightOption(oneBasedIndex));
            writer.WriteLine(GetFrameGroup(oneBasedIndex));

            // Group membership is a count followed by one line per member, so 3 members add 4
            // lines. With the loads from the example above, the record holds 33 + 34 + 18 + 4 = 89
            // lines before the trailers.
            int nGrp = GetFrameGroupNUM(oneBasedIndex);
            writer.WriteLine(nGrp);
            for (int j = 1; j <= nGrp; j++)
                writer.WriteLine(GetFrameGroupIN(oneBasedIndex, j));

            // The temperature trailer comes before the hinge trailer, the same order in which
            // ReadFrameRecordFromAmsfFile reads them.
            WriteFrameTemperatureTrailer(writer, oneBasedIndex);
            WriteFrameHingeTrailer(writer, oneBasedIndex);
        }

        /// <summary>Variante fichier temporaire : ordre des lignes différent, sans le groupe principal.</summary>
        public static void WriteFrameRecordForTempSave(StreamWriter writer, int oneBasedIndex)
        {
            // The guards are the same as in the .amsf writer: nothing is written for an index
            // below 1 or for a frame missing from the store.
            if (oneBasedIndex < 1)
                return;
            if (!TryGetFrame(oneBasedIndex, out _))
                return;

            // The head matches the .amsf layout through the modifiers, but spring follows directly
            // as the 34th value. ReadFrameRecordFromAmsfFile expects the distributed-load count in
            // that position, so it cannot read this record.
            writer.WriteLine(GetFrameFirstJoint(oneBasedIndex));
            writer.WriteLine(GetFrameSecondJoint(oneBasedIndex));
            writer.WriteLine(GetFrameLength(oneBasedIndex));
            writer.WriteLine(GetFrameType(oneBasedIndex));
            writer.WriteLine(GetFrameSecondary(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaX1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaY1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaZ1(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaX2(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaY2(oneBasedIndex));
            writer.WriteLine(GetFrameDeltaZ2(oneBasedIndex));
            writer.WriteLine(GetFrameSection(oneBasedIndex));
            writer.WriteLine(GetFrameRotateAngle(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseAxialI(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear2I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear3I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseTorsionI(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment22I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment33I(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseAxialJ(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear2J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseShear3J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseTorsionJ(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment22J(oneBasedIndex));
            writer.WriteLine(GetFrameReleaseMoment33J(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersArea(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersShear2(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersShear3(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersTorsional(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersI2(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersI3(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersMass(oneBasedIndex));
            writer.WriteLine(GetFrameModifiersWeight(oneBasedIndex));
            writer.WriteLine(GetFrameSpring(oneBasedIndex));

            // The load blocks keep the same count-then-entries structure and the same per-entry
            // order as in WriteFrameRecordForSave.
            int cnt = GetFrameLoadDNumberForSave(oneBasedIndex);
            writer.WriteLine(cnt);
            for (int j = 1; j <= cnt; j++)
            {
                writer.WriteLine(GetFrameLoadDValue1(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue2(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue3(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDValue4(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance1(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance2(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance3(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDistance4(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDType(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDUniform(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDDirection(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDPattern(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadDStyle(oneBasedIndex, j));
            }
            int cnt2 = GetFrameLoadPNumberForSave(oneBasedIndex);
            writer.WriteLine(cnt2);
            for (int j = 1; j <= cnt2; j++)
            {
                writer.WriteLine(GetFrameLoadPValue(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPDistance(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPType(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPDirection(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPPattern(oneBasedIndex, j));
                writer.WriteLine(GetFrameLoadPStyle(oneBasedIndex, j));
            }
            // End offsets, the rigid-zone factor and the self-weight option come before the
            // meshing and station settings here, which is the reverse of the .amsf layout.
            writer.WriteLine(GetFrameEndOffsetAlongLength(oneBasedIndex));
            writer.WriteLine(GetFrameEndOffsetI(oneBasedIndex));
            writer.WriteLine(GetFrameEndOffsetJ(oneBasedIndex));
            writer.WriteLine(GetFrameRigidzonefactor(oneBasedIndex));
            writer.WriteLine(GetFrameSelfWeightOption(oneBasedIndex));
            writer.WriteLine(GetFrameAutoMesh(oneBasedIndex));
            writer.WriteLine(GetFrameMeshAtJoints(oneBasedIndex));
            writer.WriteLine(GetFrameMeshAtFrames(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMinN(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMinNValue(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMaxL(oneBasedIndex));
            writer.WriteLine(GetFrameMeshMaxLValue(oneBasedIndex));
            writer.WriteLine(GetFrameSlabMesh(oneBasedIndex));
            writer.WriteLine(GetFrameStationsType(oneBasedIndex));
            writer.WriteLine(GetFrameMaxStationSpacingV(oneBasedIndex));
            writer.WriteLine(GetFrameMinNumberStationsV(oneBasedIndex));
            // No GetFrameGroup line is written before the member count, so this record is one line
            // shorter than the .amsf record for the same frame. In the example above it has 88
            // lines before the trailers instead of 89.
            int nGrp2 = GetFrameGroupNUM(oneBasedIndex);
            writer.WriteLine(nGrp2);
            for (int j = 1; j <= nGrp2; j++)
                writer.WriteLine(GetFrameGroupIN(oneBasedIndex, j));
            // The trailer calls are the same as in the .amsf writer, so both layouts end with the
            // same lines.
            WriteFrameTemperatureTrailer(writer, oneBasedIndex);
            WriteFrameHingeTrailer(writer, oneBasedIndex);
        }

        /// <summary>Lecture ordonnée d’un élément frame depuis un fichier .amsf ; l’entrée est créée si besoin puis validée.</summary>
        public static void ReadFrameRecordFromAmsfFile(StreamReader reader, int oneBasedIndex)
        {
            // The entry is obtained first so that every setter below writes into it. CommitFrame
            // is reached only after the last trailer, so a FormatException from a malformed line
            // leaves the method before the commit.
            EnsureFrameInStore(oneBasedIndex);

            // Only the first value is read through ReadFrameRecordFirstLine; every later value
            // comes from a plain ReadLine. In the head, the joint numbers, type, secondary and
            // section are integers, and the rest are doubles.
            SetFrameFirstJoint(oneBasedIndex, Convert.ToInt32(ReadFrameRecordFirstLine(reader)));
            SetFrameSecondJoint(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameLength(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameType(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameSecondary(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameDeltaX1(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY1(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ1(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaX2(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaY2(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameDeltaZ2(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameSection(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameRotateAngle(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            // All twelve releases are parsed as doubles, so both integer text such as 1 and
            // decimal text such as 0.5 are accepted.
            SetFrameReleaseAxialI(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2I(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3I(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionI(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22I(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33I(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseAxialJ(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear2J(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseShear3J(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseTorsionJ(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment22J(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameReleaseMoment33J(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersArea(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear2(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersShear3(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersTorsional(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI2(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersI3(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersMass(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameModifiersWeight(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));

            // The count is read and stored before its entries. A count of 0 or less skips the
            // loop; otherwise the loop consumes exactly that many 13-line blocks.
            int cnt = Convert.ToInt32(reader.ReadLine());
            SetFrameLoadDNumber(oneBasedIndex, cnt);
            for (int j = 1; j <= cnt; j++)
            {
                // The values are gathered into locals in file order: values, distances, type,
                // uniform, direction, pattern, style. The call below passes them in a different
                // order (pattern, type, direction, style, uniform, then the values and distances),
                // so the two mappings must be kept in step separately.
                double d1 = Convert.ToDouble(reader.ReadLine());
                double d2 = Convert.ToDouble(reader.ReadLine());
                double d3 = Convert.ToDouble(reader.ReadLine());
                double d4 = Convert.ToDouble(reader.ReadLine());
                double dd1 = Convert.ToDouble(reader.ReadLine());
                double dd2 = Convert.ToDouble(reader.ReadLine());
                double dd3 = Convert.ToDouble(reader.ReadLine());
                double dd4 = Convert.ToDouble(reader.ReadLine());
                int lt = Convert.ToInt32(reader.ReadLine());
                double uni = Convert.ToDouble(reader.ReadLine());
                int dir = Convert.ToInt32(reader.ReadLine());
                int pat = Convert.ToInt32(reader.ReadLine());
                int sty = Convert.ToInt32(reader.ReadLine());

                SetFrameDistributedLoad(oneBasedIndex, j, pat, lt, dir, sty, uni, d1, d2, d3, d4, dd1, dd2, dd3, dd4);
            }

            int cnt2 = Convert.ToInt32(reader.ReadLine());
            SetFrameLoadPNumber(oneBasedIndex, cnt2);
            for (int j = 1; j <= cnt2; j++)
            {
                // The file order here is value, distance, type, direction, pattern, style, while
                // the call passes pattern, type, direction, style, value, distance.
                double pv = Convert.ToDouble(reader.ReadLine());
                double pd = Convert.ToDouble(reader.ReadLine());
                int lt = Convert.ToInt32(reader.ReadLine());
                int dir = Convert.ToInt32(reader.ReadLine());
                int pat = Convert.ToInt32(reader.ReadLine());
                int sty = Convert.ToInt32(reader.ReadLine());

                SetFramePointLoad(oneBasedIndex, j, pat, lt, dir, sty, pv, pd);
            }

            // The trailing settings mix two parsers. MeshMaxLValue, MaxStationSpacingV,
            // EndOffsetI, EndOffsetJ and Rigidzonefactor are read as doubles and the rest as
            // integers, so decimal text in an integer field raises FormatException.
            SetFrameSpring(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameAutoMesh(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtJoints(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshAtFrames(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinN(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMinNValue(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxL(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMeshMaxLValue(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameSlabMesh(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameStationsType(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameMaxStationSpacingV(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameMinNumberStationsV(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameEndOffsetAlongLength(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameEndOffsetI(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameEndOffsetJ(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameRigidzonefactor(oneBasedIndex, Convert.ToDouble(reader.ReadLine()));
            SetFrameSelfWeightOption(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFrameGroup(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));

            // The group member count is stored first, then that many member lines are stored at
            // positions counting up from 1.
            int nGrp = Convert.ToInt32(reader.ReadLine());
            SetFrameGroupNUM(oneBasedIndex, nGrp);
            for (int j = 1; j <= nGrp; j++)
                SetFrameGroupIN(oneBasedIndex, j, Convert.ToInt32(reader.ReadLine()));

            // The trailers are read in the writers' order, temperature and then hinge, before the
            // frame is committed.
            ReadFrameTemperatureTrailer(reader, oneBasedIndex);
            ReadFrameHingeTrailer(reader, oneBasedIndex);
            StructuralModelMutationService.CommitFrame(oneBasedIndex);
        }
    }
}
