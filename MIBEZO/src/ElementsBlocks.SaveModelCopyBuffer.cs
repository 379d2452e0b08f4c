/*
 * Writes the model to a copy buffer file as plain text, one value per line, in a fixed order of
 * blocks: joints, frames, shells with their area loads, sections, section designer data,
 * materials, slabs, walls, arch wall sections, footings, soils, stair sections, stairs, arch
 * walls, shell mesh settings, mesh joints, mesh shells and strips. No line names a field or marks
 * a block. A reader recovers the data only by consuming lines in exactly this order, using each
 * count line to know how many records follow. Values are fetched by 1-based index from
 * StructuralModelAnalysisBridge, the store access helpers, static element tables and the main
 * form's stair array. Adding, removing or moving a single line shifts every later value, so writer
 * and reader must change together.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ElementsBlocks
    {
        /// <summary>
        /// Saves the model elements to the copy buffer file
        /// </summary>
        public static void SaveBlock0(int hala)
        {
            // The main form is needed only by the stair block, which reads StairElement from it
            // rather than from a store.
            MainForm mainForm = MainForm.TryGetMainForm();
            // The model is prepared for persistence before anything is read. This way the counts
            // and values written below come from the prepared state rather than whatever the
            // editor holds mid-edit.
            Form1Modules.PrepareModelForPersistence();
            string path;
            StreamWriter streamWriter;

            // Get save path
            path = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/TempFiles/FileToCopy/"));
            // Directory.GetParent on a path that ends in a separator returns that last folder
            // itself. The writer therefore opens a file named FileToCopy inside TempFiles,
            // replacing any earlier buffer. The default StreamWriter encoding is used, so the
            // reader must decode with a matching encoding.
            streamWriter = new StreamWriter(path);

            // Joints
            int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            // Joint count comes first because both joint passes below depend on it.
            streamWriter.WriteLine(jointCount);
            // Joints are written in two full passes, all joint records first and then all
            // connection records. With three joints the order is record 1, 2, 3, then connection
            // 1, 2, 3, and the reader must follow the same two passes.
            for (int J2 = 1; J2 <= jointCount; J2++)
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.WriteJointRecordForSave(streamWriter, J2);
            // Connection records use the same 1-based joint index as the joint records, so record
            // k in each pass describes the same joint.
            for (int J1 = 1; J1 <= jointCount; J1++)
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.WriteJointConnectionRecord(streamWriter, J1);

            // Frames
            int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            // The frame count is written once, then each frame is written as one contiguous
            // record. That record holds geometry, section, releases, modifiers, loads, mesh
            // options, end offsets and stations, in that order.
            streamWriter.WriteLine(frameCount);
            // A frame record is 52 fixed lines, plus thirteen per distributed load and six per
            // point load. A frame with two distributed loads and one point load writes 52 + 26 + 6
            // = 84 lines; a frame without loads writes 52.
            for (int kn = 1; kn <= frameCount; kn++)
            {
                // End joints are written as indices into the joint list above. The joint block
                // must therefore be read before any frame on paste.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(kn));
                // Length is taken from the bridge like every other field here; nothing in this
                // method derives it from the end joints' coordinates.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(kn));
                // Type and the secondary value follow length, ahead of the six end deltas.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(kn));
                // End deltas are written as first-end X, Y, Z, then second-end X, Y, Z. A reader
                // that swapped the groups would put each offset on the wrong end.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(kn));
                // Numbers are written with WriteLine's default formatting, which follows the
                // writer's culture. A value such as 0.5 may come out as "0,5" under a
                // comma-decimal culture, so the reader must parse with a matching culture.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(kn));
                // The rotation angle follows the section value and comes before the twelve release
                // lines.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(kn));
                // Releases are six lines for end I, in the order axial, shear 2, shear 3, torsion,
                // moment 22, moment 33, followed by the same six for end J.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(kn));
                // The eight frame modifiers run area, shear 2, shear 3, torsional, I2, I3, mass,
                // weight. The section and stair section blocks later in the file use the same
                // order.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersArea(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear2(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear3(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersTorsional(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI2(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI3(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersMass(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersWeight(kn));
                // Both load counts are read before either is written. The distributed-load count
                // goes before its records and the point-load count goes after them.
                int load_d_n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(kn);
                int load_p_n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(kn);
                streamWriter.WriteLine(load_d_n);
                // Each distributed load is a fixed run of thirteen lines. A frame with two
                // distributed loads adds 1 + 26 lines here.
                for (int jm = 1; jm <= load_d_n; jm++)
                {
                    // Each distributed load writes its four values first and then its four
                    // distances, not as value-distance pairs. Type, uniform, direction, pattern
                    // and style follow.
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(kn, jm));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(kn, jm));
                }
                // The point-load count sits between the distributed loads and the point loads. The
                // reader learns how many six-line point records follow only after it has consumed
                // all distributed records.
                streamWriter.WriteLine(load_p_n);
                for (int jl = 1; jl <= load_p_n; jl++)
                {
                    // A point load record is value, distance, type, direction, pattern and style:
                    // the distributed load's tail without the uniform line.
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(kn, jl));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(kn, jl));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(kn, jl));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(kn, jl));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(kn, jl));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(kn, jl));
                }
                // Spring, mesh, offset and station settings follow the loads. Their position
                // depends on the two variable-length load lists above.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSpring(kn));
                // The mesh settings come as flags followed by two option/value pairs, MinN with
                // MinNValue and MaxL with MaxLValue. Both value lines are written whatever the
                // options hold, which keeps the record length fixed.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSlabMesh(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAutoMesh(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtJoints(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtFrames(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinN(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinNValue(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxL(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(kn));
                // The self-weight option and three station lines close the frame record. The next
                // line is either the next frame's first joint or the shell count.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelfWeightOption(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameStationsType(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(kn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(kn));
            }

            // Shells
            streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount());
            // The shell count is asked for again on every pass rather than cached. It must stay
            // equal to the count written above, or the reader will see a different number of shell
            // records.
            for (int mn = 1; mn <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); mn++)
            {
                // The point count is written before type, section and angle, but the joint indices
                // follow those three lines. A four-point shell therefore writes 4, type, section,
                // angle, then four joint numbers.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(mn));
                // Type, section and rotation angle sit between the point count and the joint
                // numbers. A four-point shell with one area load writes 1 + 3 + 4 + 1 + 4 + 10 =
                // 23 lines in all.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(mn));
                // The point count is asked for again as the loop bound. It must match the value
                // written above, or the reader takes the wrong number of joint lines.
                for (int jq = 1; jq <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(mn); jq++)
                {
                    // Joint numbers are written in point order from 1 to the point count, so the
                    // corner order survives the copy.
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(mn, jq));
                }

                // Area loads
                if (MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(mn, out var __shell) && __shell != null)
                {

                    // A null load list counts as zero loads, so only the count line is written.
                    int nLoads = __shell.Loads?.Count ?? 0;

                    // This count tells the reader how many four-line load records follow; a shell
                    // with two area loads writes 2 and then eight lines.
                    streamWriter.WriteLine(nLoads);
                    // With a count of zero, including a null load list, the loop body never runs
                    // and the modifiers follow the count line directly.
                    for (int jl = 1; jl <= nLoads; jl++)
                    {
                        // The loop counter runs from 1, but the loads list is zero-based, hence
                        // the minus one.
                        var __ld = (__shell.Loads)[jl - 1];
                        // Each area load is four lines: pattern index, load type, direction and
                        // uniform value.
                        streamWriter.WriteLine(__ld.PatternIndex);
                        streamWriter.WriteLine(__ld.LoadType);
                        streamWriter.WriteLine(__ld.Direction);
                        streamWriter.WriteLine(__ld.Uniform);
                    }
                }
                else
                {
                    // If a shell is missing from the store, a zero load count stands in for its
                    // load block so later lines stay aligned.
                    streamWriter.WriteLine(0);
                }

                // Shell stiffness modifiers close each shell record. There are ten lines, always
                // present.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF11(mn));
                // The ten modifiers run F11, F22, F12, M11, M22, M12, V13, V23, mass, weight, the
                // same order the wall block uses later in the file.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF22(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF12(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM11(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM22(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM12(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV13(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV23(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersMass(mn));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersWeight(mn));
            }

            // Sections are counted by Section.Number. The designer block further down reuses this
            // count without writing it again.
            streamWriter.WriteLine(Section.Number);
            // Each section writes exactly 66 lines, so three sections add 198 lines after the
            // count. Every TryGetSection call in the record uses the same index and must see the
            // same section for the record to hold consistent values.
            for (int jd = 1; jd <= Section.Number; jd++)
            {
                // Each field looks the section up again. A missing section still writes every
                // line, with an empty string for text and zero for numbers. Each section record
                // therefore has a fixed length whether or not the lookup succeeds.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s1) && __s1 != null ? __s1.Description : String.Empty);
                // The first six lines are text: description, length units, model, label, EdiStd
                // and designation. An empty string still takes a line, so the record length does
                // not change.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s2) && __s2 != null ? __s2.LengthUnits : String.Empty);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s3) && __s3 != null ? __s3.Model : String.Empty);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s4) && __s4 != null ? __s4.Label : String.Empty);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s5) && __s5 != null ? __s5.EdiStd : String.Empty);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s6) && __s6 != null ? __s6.Designation : String.Empty);
                // The numeric fields start with D. A missing section's 0.0 goes through the double
                // overload and prints as 0, the same text a stored zero gives.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s7) && __s7 != null ? __s7.D : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s8) && __s8 != null ? __s8.B : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s9) && __s9 != null ? __s9.BF : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s10) && __s10 != null ? __s10.TF : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s11) && __s11 != null ? __s11.BFB : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s12) && __s12 != null ? __s12.TFB : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s13) && __s13 != null ? __s13.TW : 0.0);
                // Area is followed by two matching triples, I33, Z33, AS3 and then I22, Z22, AS2,
                // before J, X and Y.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s14) && __s14 != null ? __s14.A : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s15) && __s15 != null ? __s15.I33 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s16) && __s16 != null ? __s16.Z33 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s17) && __s17 != null ? __s17.AS3 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s18) && __s18 != null ? __s18.I22 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s19) && __s19 != null ? __s19.Z22 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s20) && __s20 != null ? __s20.AS2 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s21) && __s21 != null ? __s21.J : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s22) && __s22 != null ? __s22.X : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s23) && __s23 != null ? __s23.Y : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s24) && __s24 != null ? __s24.S33POS : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s25) && __s25 != null ? __s25.S33NEG : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s26) && __s26 != null ? __s26.S22POS : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s27) && __s27 != null ? __s27.S22NEG : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s28) && __s28 != null ? __s28.R33 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s29) && __s29 != null ? __s29.R22 : 0.0);
                // HT, OD and TDES close the list of dimensions just before the material line.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s30) && __s30 != null ? __s30.HT : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s31) && __s31 != null ? __s31.OD : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s32) && __s32 != null ? __s32.TDES : 0.0);
                // Material is written as an index into the material list that is written later in
                // this file. A pasted section can only resolve it after materials are read.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s33) && __s33 != null ? __s33.Material : 0);
                // Modifiers are reached through the section. A missing section gives 0.0, not 1.0,
                // for every modifier.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s34) && __s34 != null ? __s34.Modifiers.Area : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s35) && __s35 != null ? __s35.Modifiers.Shear2 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s36) && __s36 != null ? __s36.Modifiers.Shear3 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s37) && __s37 != null ? __s37.Modifiers.Torsional : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s38) && __s38 != null ? __s38.Modifiers.I2 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s39) && __s39 != null ? __s39.Modifiers.I3 : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s40) && __s40 != null ? __s40.Modifiers.Mass : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s41) && __s41 != null ? __s41.Modifiers.Weight : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s42) && __s42 != null ? __s42.DesignType : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s43) && __s43 != null ? __s43.RebarMaterial1 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s44) && __s44 != null ? __s44.RebarMaterial2 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s45) && __s45 != null ? __s45.CoverTop : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s46) && __s46 != null ? __s46.CoverBottom : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s47) && __s47 != null ? __s47.ReinTopI : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s48) && __s48 != null ? __s48.ReinTopJ : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s49) && __s49 != null ? __s49.ReinBottomI : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s50) && __s50 != null ? __s50.ReinBottomJ : 0.0);
                // The check flag, configuration and ties setting come before the clear cover and
                // the bar counts.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s51) && __s51 != null ? __s51.ReinforcementToBeChecked : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s52) && __s52 != null ? __s52.ReinforcementConfiguration : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s53) && __s53 != null ? __s53.TiesReinforcement : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s54) && __s54 != null ? __s54.ClearCover : 0.0);
                // Longitudinal bar counts for both directions, the two bar sizes, then confinement
                // bar size, spacing and counts follow in that order.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s55) && __s55 != null ? __s55.NumberOfLongitudinalBars2 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s56) && __s56 != null ? __s56.NumberOfLongitudinalBars3 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s57) && __s57 != null ? __s57.LongitudinalBarSize : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s58) && __s58 != null ? __s58.CornerBarSize : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s59) && __s59 != null ? __s59.ConfinementBarSize : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s60) && __s60 != null ? __s60.ConfinementBarSpacing : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s61) && __s61 != null ? __s61.NumberConfinementBars2 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s62) && __s62 != null ? __s62.NumberConfinementBars3 : 0);
                // IsLoaded, TWB and the two rotation flags are the last four lines of every
                // section record.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s63) && __s63 != null ? __s63.IsLoaded : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s64) && __s64 != null ? __s64.TWB : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s65) && __s65 != null ? __s65.Rotated33 : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __s66) && __s66 != null ? __s66.Rotated22 : 0);
            }

            // Section Designer data
            for (int jd = 1; jd <= Section.Number; jd++)
            {
                // A flag line of 1 or 0 is written first. It is 1 only when the section exists and
                // is marked as a designer section. Designer data follows whether the flag is 0 or
                // 1.
                streamWriter.WriteLine(
                    MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(jd, out var __sdFlag) && __sdFlag != null && __sdFlag.IsSectionDesigner ? 1 : 0
                );
                // EnsureSection is used here instead of TryGetSection, so the designer values are
                // always read from a section object and never replaced by defaults.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapeNumber);
                // Designer arrays are indexed from 1 up to their counts, matching the counts
                // written just before each loop.
                for (int shapeIndex = 1; shapeIndex <= MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapeNumber; shapeIndex++)
                {
                    // Each shape writes nine scalar lines: the RecShapesApplyedToRecBars and
                    // RecShapesHasReinforcment values, width, height, centre X and Y, and then the
                    // concrete, steel and second steel material values.
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesApplyedToRecBars[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesHasReinforcment[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesWidth[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesHeight[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesCenterX[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesCenterY[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesConcreteMaterial[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesSteelMaterial[shapeIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesSteelMaterial2[shapeIndex]);
                    // Every rectangular shape carries exactly four edge rows of five values each,
                    // so one shape writes 9 + 20 lines.
                    for (int jm = 1; jm <= 4; jm++)
                    {
                        // Edge jm of the shape is read from column jm of the two-dimensional
                        // arrays. Each edge gives its end points as X1, Y1, X2, Y2 and then its
                        // cover.
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesEDX1R[shapeIndex, jm]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesEDY1R[shapeIndex, jm]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesEDX2R[shapeIndex, jm]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesEDY2R[shapeIndex, jm]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecShapesEDCoverR[shapeIndex, jm]);
                    }
                }
                // The bar-group count follows the last shape. A section with no designer content
                // writes six lines in this block, the flag and five zero counts, while one shape
                // and nothing else writes 6 + 29 = 35.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecBarsNumber);
                for (int recBarIndex = 1; recBarIndex <= MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecBarsNumber; recBarIndex++)
                {
                    // Three membership values, for rec shape, flanged wall shape and tee shape,
                    // come first. Width, height, centre X and Y, the two TIE values and the
                    // material follow.
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsInRecShape[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsInFlangedWallShape[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsInTeeShape[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsWidth[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsHeight[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsCenterX[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsCenterY[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsTIEDR[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsTIESh[recBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsMaterial[recBarIndex]);
                    // Every rectangular line-bar group carries exactly four edge rows of eight
                    // values. One group writes 10 + 32 lines.
                    for (int jl = 1; jl <= 4; jl++)
                    {
                        // Each of the four edges writes its end points, then EDBarsNumbers, EDDR,
                        // EDDistance and CORDR, all taken at column jl.
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDX1R[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDY1R[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDX2R[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDY2R[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDBarsNumbers[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDDR[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsEDDistance[recBarIndex, jl]);
                        streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.RecLineBarsCORDR[recBarIndex, jl]);
                    }
                }
                // Single bars, line bars and clips each get their own count line followed by
                // fixed-size records. Bars take ten lines, line bars eight and clips eight.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsNumber);
                // EnsureSection is called again for every value, including each loop bound. The
                // count written above and the number of records below therefore agree only while
                // the same section is returned every time.
                for (int jm = 1; jm <= MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsNumber; jm++)
                {
                    // A bar record is X, Y, DR, the four placement values BarsInLine, BarsInED,
                    // BarsInREC and BarsInCircle, and then type, corner and material.
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsXR[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsYR[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsDR[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsInLine[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsInED[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsInREC[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsInCircle[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsType[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsCorner[jm]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.BarsMaterial[jm]);
                }
                // Line bars follow the single bars, with their own count line.
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsNumber);
                for (int lineBarIndex = 1; lineBarIndex <= MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsNumber; lineBarIndex++)
                {
                    // A line bar is its two end points, DR, distance, bar count and material.
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsX1R[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsY1R[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsX2R[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsY2R[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsDR[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsDistance[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsBarsNumbers[lineBarIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.LineBarsMaterial[lineBarIndex]);
                }
                streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsNumber);
                for (int clipIndex = 1; clipIndex <= MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsNumber; clipIndex++)
                {
                    // A clip is its two end points, its three DR values and its type.
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsX1R[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsY1R[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsX2R[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsY2R[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsDR[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsDR1[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsDR2[clipIndex]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(jd).Designer.ClipsType[clipIndex]);
                }
            }

            // Materials
            streamWriter.WriteLine(Material.Number);
            // Material loop bound: materialIndex < Number + 1 covers the same range as <= Number.
            for (int materialIndex = 1; materialIndex < Material.Number + 1; materialIndex++)
            {
                // As with sections, a missing material still writes all 28 lines with empty or
                // zero defaults.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m0) && __m0 != null ? __m0.Name : String.Empty);
                // MType and Summetry come right after the name, as the second and third of the 28
                // lines.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m1) && __m1 != null ? __m1.MType : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m2) && __m2 != null ? __m2.Summetry : 0);
                // Weight and mass per volume, elasticity, Poisson ratio, thermal expansion and
                // shear modulus follow as numbers.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m3) && __m3 != null ? __m3.WperV : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m4) && __m4 != null ? __m4.MassPerVolume : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m5) && __m5 != null ? __m5.Elastisity : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m6) && __m6 != null ? __m6.PoissonRatio : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m7) && __m7 != null ? __m7.ThermalExpansion : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m8) && __m8 != null ? __m8.ShearModulus : 0.0);
                // fc and the LweightCon value come next, followed by the strength values starting
                // with MinYeildFy.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m9) && __m9 != null ? __m9.fc : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m10) && __m10 != null ? __m10.LweightCon : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m11) && __m11 != null ? __m11.MinYeildFy : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m12) && __m12 != null ? __m12.UltimateStress : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m13) && __m13 != null ? __m13.EffectiveYieldStress : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m14) && __m14 != null ? __m14.EffectiveUltimateStress : 0.0);
                // Three strain values and the final slope come before StrainAtFC, StrainUltimateC
                // and FinalSlopeC.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m15) && __m15 != null ? __m15.StrainAtHardining : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m16) && __m16 != null ? __m16.StrainAtMaximumStress : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m17) && __m17 != null ? __m17.StrainAtRapture : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m18) && __m18 != null ? __m18.FinalSlope : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m19) && __m19 != null ? __m19.StrainAtFC : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m20) && __m20 != null ? __m20.StrainUltimateC : 0.0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m21) && __m21 != null ? __m21.FinalSlopeC : 0.0);
                // The stress-strain option, colour R, G and B, transparency and texture close the
                // record, so three materials add 84 lines after the count.
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m22) && __m22 != null ? __m22.StressStrainOption : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m23) && __m23 != null ? __m23.ColorR : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m24) && __m24 != null ? __m24.ColorG : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m25) && __m25 != null ? __m25.ColorB : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m26) && __m26 != null ? __m26.Transparency : 0);
                streamWriter.WriteLine(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out var __m27) && __m27 != null ? __m27.Texture : 0);
            }

            // Slabs
            streamWriter.WriteLine(Slab.Number);
            // A slab record is fourteen lines, starting with the name.
            for (int slabIndex = 1; slabIndex <= Slab.Number; slabIndex++)
            {
                // A slab writes lines only when TryGetSlab returns it, but the count above
                // includes every index. Every index from 1 to Slab.Number must resolve for the
                // reader to find as many records as the count says. The wall, arch wall section,
                // footing, soil and stair section blocks follow the same rule.
                if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(slabIndex, out var __slab) && __slab != null)
                {
                    streamWriter.WriteLine(__slab.Name);
                    streamWriter.WriteLine(__slab.MaterialIndex);
                    // MType, OneWay and ProType are written before any size.
                    streamWriter.WriteLine(__slab.MType);
                    streamWriter.WriteLine(__slab.OneWay);
                    streamWriter.WriteLine(__slab.ProType);
                    // Thickness and all rib lines are written for every slab whatever its type, so
                    // the fourteen-line length never depends on ProType.
                    streamWriter.WriteLine(__slab.Thickness);
                    streamWriter.WriteLine(__slab.OverallDepth);
                    streamWriter.WriteLine(__slab.SlabThickness);
                    streamWriter.WriteLine(__slab.StemWidthatTop);
                    streamWriter.WriteLine(__slab.StemWidthatBottom);
                    streamWriter.WriteLine(__slab.RibSpacing);
                    streamWriter.WriteLine(__slab.RibDirection);
                    streamWriter.WriteLine(__slab.RibSpacing1);
                    streamWriter.WriteLine(__slab.RibSpacing2);
                }
            }

            // Walls
            streamWriter.WriteLine(Wall.Number);
            // A wall record is five lines of properties followed by ten modifiers.
            for (int wallIndex = 1; wallIndex <= Wall.Number; wallIndex++)
            {
                if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(wallIndex, out var __wall) && __wall != null)
                {
                    // Name, MaterialIndex, MType, ProType and Thickness are written as stored.
                    // Unlike the modifiers below, they get no replacement for zero values.
                    streamWriter.WriteLine(__wall.Name);
                    streamWriter.WriteLine(__wall.MaterialIndex);
                    streamWriter.WriteLine(__wall.MType);
                    streamWriter.WriteLine(__wall.ProType);
                    streamWriter.WriteLine(__wall.Thickness);
                    // A wall modifier is written as stored only when it is above 1e-12. Zero,
                    // negative or missing modifiers are written as 1.0, so a stored 0 becomes 1.0
                    // while 0.5 stays 0.5. This default differs from the 0.0 used for a missing
                    // section's modifiers.
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.F11 > 1e-12 ? __wall.Modifiers.F11 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.F22 > 1e-12 ? __wall.Modifiers.F22 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.F12 > 1e-12 ? __wall.Modifiers.F12 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.M11 > 1e-12 ? __wall.Modifiers.M11 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.M22 > 1e-12 ? __wall.Modifiers.M22 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.M12 > 1e-12 ? __wall.Modifiers.M12 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.V13 > 1e-12 ? __wall.Modifiers.V13 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.V23 > 1e-12 ? __wall.Modifiers.V23 : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.Mass > 1e-12 ? __wall.Modifiers.Mass : 1.0);
                    streamWriter.WriteLine(__wall.Modifiers != null && __wall.Modifiers.Weight > 1e-12 ? __wall.Modifiers.Weight : 1.0);
                }
            }

            // ArchWall Sections
            streamWriter.WriteLine(ArchWallS.Number);
            for (int archWallIndex = 1; archWallIndex <= ArchWallS.Number; archWallIndex++)
            {
                if (MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(archWallIndex, out var __awSec) && __awSec != null)
                {
                    // Five fixed lines come first: name, weight, height, AllThickness and
                    // TotalThickness. With the layer count this makes six, so a three-layer
                    // section writes 6 + 12 = 18 lines.
                    streamWriter.WriteLine(__awSec.Name);
                    streamWriter.WriteLine(__awSec.Weight);
                    streamWriter.WriteLine(__awSec.Height);
                    streamWriter.WriteLine(__awSec.AllThickness);
                    streamWriter.WriteLine(__awSec.TotalThickness);
                    // The layer count comes before the layers. Each layer is four lines: function,
                    // material, thickness and the structural flag.
                    streamWriter.WriteLine(__awSec.LayersNumber);
                    // Layers are numbered from 1, and a section with zero layers leaves only its
                    // count line.
                    for (int j6 = 1; j6 <= __awSec.LayersNumber; j6++)
                    {
                        // Layers are read through the store helpers with false as the last
                        // argument, the same for all four layer fields.
                        streamWriter.WriteLine(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerFunction(__awSec, j6, false));
                        streamWriter.WriteLine(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerMaterial(__awSec, j6, false));
                        streamWriter.WriteLine(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerThickness(__awSec, j6, false));
                        streamWriter.WriteLine(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerStructural(__awSec, j6, false));
                    }
                }
            }

            // Footings
            streamWriter.WriteLine(Footing.Number);
            for (int footingIndex = 1; footingIndex <= Footing.Number; footingIndex++)
            {
                if (MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(footingIndex, out var __f) && __f != null)
                {
                    // A footing record is eleven lines, opening with the name.
                    streamWriter.WriteLine(__f.Name);
                    streamWriter.WriteLine(__f.MaterialIndex);
                    // Two material values come before MType and ProType.
                    streamWriter.WriteLine(__f.Material2Index);
                    streamWriter.WriteLine(__f.MType);
                    streamWriter.WriteLine(__f.ProType);
                    streamWriter.WriteLine(__f.Thickness);
                    // SoilIndex points into the soil block that is written right after the
                    // footings.
                    streamWriter.WriteLine(__f.SoilIndex);
                    // Base level and its type follow the soil index; length and width close the
                    // record.
                    streamWriter.WriteLine(__f.BaseLevel);
                    streamWriter.WriteLine(__f.BaseLevelType);
                    streamWriter.WriteLine(__f.Length);
                    streamWriter.WriteLine(__f.Width);
                }
            }

            // Soils
            streamWriter.WriteLine(Soil.Number);
            for (int soilIndex = 1; soilIndex <= Soil.Number; soilIndex++)
            {
                // A soil record is thirteen lines, all written as stored.
                if (MIBEZO.Core.Model.SoilStoreAccess.TryGetSoil(soilIndex, out var __sl) && __sl != null)
                {
                    // Name and Type open the record, followed by eleven numeric soil values ending
                    // with A.
                    streamWriter.WriteLine(__sl.Name);
                    streamWriter.WriteLine(__sl.Type);
                    streamWriter.WriteLine(__sl.WeightPerVolume);
                    streamWriter.WriteLine(__sl.MassPerVolume);
                    streamWriter.WriteLine(__sl.Capacity);
                    streamWriter.WriteLine(__sl.EModule);
                    streamWriter.WriteLine(__sl.HStiff);
                    streamWriter.WriteLine(__sl.e0);
                    streamWriter.WriteLine(__sl.Cc);
                    streamWriter.WriteLine(__sl.Cr);
                    streamWriter.WriteLine(__sl.GModule);
                    streamWriter.WriteLine(__sl.VS);
                    streamWriter.WriteLine(__sl.A);
                }
            }

            // Stair sections
            streamWriter.WriteLine(StairSection.Number);
            for (int kq = 1; kq <= StairSection.Number; kq++)
            {
                // A stair section record is 32 lines, from the label through the two covers.
                if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(kq, out var __ss) && __ss != null)
                {
                    // The label is followed by the same numeric properties as a section record,
                    // except BF, TF, BFB, TFB, TW, HT, OD and TDES. This layout therefore differs
                    // from the section record and needs its own reading order.
                    streamWriter.WriteLine(__ss.LABEL);
                    streamWriter.WriteLine(__ss.D);
                    streamWriter.WriteLine(__ss.B);
                    streamWriter.WriteLine(__ss.A);
                    streamWriter.WriteLine(__ss.I33);
                    streamWriter.WriteLine(__ss.Z33);
                    streamWriter.WriteLine(__ss.AS3);
                    streamWriter.WriteLine(__ss.I22);
                    streamWriter.WriteLine(__ss.Z22);
                    streamWriter.WriteLine(__ss.AS2);
                    streamWriter.WriteLine(__ss.J);
                    streamWriter.WriteLine(__ss.X);
                    streamWriter.WriteLine(__ss.Y);
                    streamWriter.WriteLine(__ss.S33POS);
                    streamWriter.WriteLine(__ss.S33NEG);
                    streamWriter.WriteLine(__ss.S22POS);
                    streamWriter.WriteLine(__ss.S22NEG);
                    streamWriter.WriteLine(__ss.R33);
                    streamWriter.WriteLine(__ss.R22);
                    // Material comes next, then eight flat modifier fields in the frame modifier
                    // order, then two rebar materials and two covers.
                    streamWriter.WriteLine(__ss.Material);
                    streamWriter.WriteLine(__ss.ModifiersArea);
                    streamWriter.WriteLine(__ss.ModifiersShear2);
                    streamWriter.WriteLine(__ss.ModifiersShear3);
                    streamWriter.WriteLine(__ss.ModifiersTorsional);
                    streamWriter.WriteLine(__ss.ModifiersI2);
                    streamWriter.WriteLine(__ss.ModifiersI3);
                    streamWriter.WriteLine(__ss.ModifiersMass);
                    streamWriter.WriteLine(__ss.ModifiersWeight);
                    streamWriter.WriteLine(__ss.RebarMaterial1);
                    streamWriter.WriteLine(__ss.RebarMaterial2);
                    streamWriter.WriteLine(__ss.CoverTop);
                    streamWriter.WriteLine(__ss.CoverBottom);
                }
            }

            // Stairs
            streamWriter.WriteLine(Stair.Number);
            // A stair record is 10 + 3n + 13d + 6p lines for n points, d distributed loads and p
            // point loads, so a four-point stair with no loads writes 22.
            for (int stairIndex = 1; stairIndex <= Stair.Number; stairIndex++)
            {
                // Stairs are read from the main form's StairElement array rather than a store.
                // That array must hold an entry for every index from 1 to Stair.Number, or this
                // line throws.
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].Name);
                // The point count precedes the point list, with three coordinates per point. A
                // three-point stair writes 3 then nine values.
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].PointNumbers);
                // Points are 1-based, and each point writes X, Y and Z together rather than all X
                // values first.
                for (int j1 = 1; j1 <= mainForm.StairElement[stairIndex].PointNumbers; j1++)
                {
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].PointXR[j1]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].PointYR[j1]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].PointZR[j1]);
                }
                // Section, width, height, step count, step height and step width sit between the
                // points and the loads.
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].Section);
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].Width);
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].Height);
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].StepsNumber);
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].StepHeight);
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].StepWidth);
                // Stair loads use the same layout as frame loads. There are thirteen lines per
                // distributed load and six per point load, each list preceded by its count.
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDNumber);
                // Distributed stair loads use the frame order: four values, four distances, then
                // type, uniform, direction, pattern and style.
                for (int j9 = 1; j9 <= mainForm.StairElement[stairIndex].LoadDNumber; j9++)
                {
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDValue1[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDValue2[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDValue3[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDValue4[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDDistance1[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDDistance2[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDDistance3[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDDistance4[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDType[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDUniform[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDDirection[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDPattern[j9]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadDStyle[j9]);
                }
                streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPNumber);
                // With no point loads only the count line is written, and the next line is the
                // next stair's name or the arch wall count.
                for (int j4 = 1; j4 <= mainForm.StairElement[stairIndex].LoadPNumber; j4++)
                {
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPValue[j4]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPDistance[j4]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPType[j4]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPDirection[j4]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPPattern[j4]);
                    streamWriter.WriteLine(mainForm.StairElement[stairIndex].LoadPStyle[j4]);
                }
            }

            // ArchWall (ShellArch)
            streamWriter.WriteLine(ShellArch.Number);
            // ShellArch.Number sets how many arch wall records follow. The same count drives the
            // loop in DrawSurfacesELEV.
            for (int shellArchIndex = 1; shellArchIndex <= ShellArch.Number; shellArchIndex++)
            {
                // EnsureShellArch is used, so every index up to ShellArch.Number writes a full
                // record with no skipping.
                streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).SectionIndex);
                // Inversed and the point count come before the points, so each record is 3 + 3n
                // lines.
                streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).Inversed);
                streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).PointNumbers);
                for (int j1 = 1; j1 <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).PointNumbers; j1++)
                {
                    // Only the real coordinates are saved; the elevation points that
                    // DrawSurfacesELEV draws are not part of the buffer.
                    streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).PointXReal[j1]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).PointYReal[j1]);
                    streamWriter.WriteLine(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(shellArchIndex).PointZReal[j1]);
                }
            }

            // Mesh settings for shells
            for (int shellIndex = 1; shellIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shellIndex++)
            {
                // This block has no count line of its own. It writes one record per shell and
                // relies on the shell count written in the shell block, so the shell count must
                // not change between the two blocks.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshType(shellIndex));
                // Mesh type, edge restraint and distance are the three fixed lines at the head of
                // each mesh record.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshDistance(shellIndex));
                // Both mesh line counts are written before either list of lines. The X lines come
                // first and then the Y lines, six coordinates each.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex));
                // A mesh record is 11 + 6 × (X lines + Y lines) lines, so two X lines and three Y
                // lines give 11 + 30 = 41.
                for (int j2 = 1; j2 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex); j2++)
                {
                    // Each mesh line writes its first point and then its second, each as x, y, z.
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(shellIndex, j2));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(shellIndex, j2));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(shellIndex, j2));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(shellIndex, j2));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(shellIndex, j2));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(shellIndex, j2));
                }
                for (int j3 = 1; j3 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex); j3++)
                {
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(shellIndex, j3));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(shellIndex, j3));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(shellIndex, j3));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(shellIndex, j3));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(shellIndex, j3));
                    streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(shellIndex, j3));
                }
                // Six mesh option lines close each shell's mesh record.
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtBeams(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtWallEdges(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtGrids(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMesh(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMeshVal(shellIndex));
                streamWriter.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(shellIndex));
            }

            // Mesh joints
            streamWriter.WriteLine(JointMesh.Number);
            // Each mesh joint writes four lines: InShell first, then its real X, Y and Z.
            for (int meshJointIndex = 1; meshJointIndex <= JointMesh.Number; meshJointIndex++)
            {
                streamWriter.WriteLine(JointMesh.InShell[meshJointIndex]);
                streamWriter.WriteLine(JointMesh.XReal[meshJointIndex]);
                streamWriter.WriteLine(JointMesh.YReal[meshJointIndex]);
                streamWriter.WriteLine(JointMesh.ZReal[meshJointIndex]);
            }

            // Mesh shells
            streamWriter.WriteLine(ShellMesh.Number);
            // A mesh shell record is two lines plus one per corner, so a quadrilateral cell writes
            // six.
            for (int meshShellIndex = 1; meshShellIndex <= ShellMesh.Number; meshShellIndex++)
            {
                // InShell comes before the corner count.
                streamWriter.WriteLine(ShellMesh.InShell[meshShellIndex]);
                // The corner count precedes the joint indices of each mesh shell. A quadrilateral
                // mesh cell writes 4 followed by four joint numbers.
                streamWriter.WriteLine(ShellMesh.PointNumbers[meshShellIndex]);
                for (int j7 = 1; j7 <= ShellMesh.PointNumbers[meshShellIndex]; j7++)
                {
                    // Corner j7 of the mesh shell is read from column j7 of JointNo.
                    streamWriter.WriteLine(ShellMesh.JointNo[meshShellIndex, j7]);
                }
            }

            // Strips
            streamWriter.WriteLine(Strip.Number);
            for (int stripIndex = 1; stripIndex <= Strip.Number; stripIndex++)
            {
                // Name, duplicated, Type and the segment count open each strip record.
                streamWriter.WriteLine(Strip.Name[stripIndex]);
                streamWriter.WriteLine(Strip.duplicated[stripIndex]);
                streamWriter.WriteLine(Strip.Type[stripIndex]);
                // A strip with N segments writes 15 + 9N lines, so three segments give 42.
                streamWriter.WriteLine(Strip.SegmentNumber[stripIndex]);
                // A strip with N segments has N + 1 points but N width rows. Three segments write
                // four points (twelve lines) and then three width rows (eighteen lines).
                for (int j8 = 1; j8 <= Strip.SegmentNumber[stripIndex] + 1; j8++)
                {
                    // Points run from 1 to N + 1, and each writes X, Y and Z together.
                    streamWriter.WriteLine(Strip.PointX[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.PointY[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.PointZ[stripIndex, j8]);
                }
                for (int j8 = 1; j8 <= Strip.SegmentNumber[stripIndex]; j8++)
                {
                    // Each segment writes AutoW, stWL, stWR, enWL, enWR and SegmentL, all from
                    // column j8 of the strip arrays.
                    streamWriter.WriteLine(Strip.AutoW[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.stWL[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.stWR[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.enWL[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.enWR[stripIndex, j8]);
                    streamWriter.WriteLine(Strip.SegmentL[stripIndex, j8]);
                }
                // Seven design lines follow the segments: designMe, designType, Rebar, CoverType,
                // CoverTop, CoverBottom and RedusedLive.
                streamWriter.WriteLine(Strip.designMe[stripIndex]);
                streamWriter.WriteLine(Strip.designType[stripIndex]);
                streamWriter.WriteLine(Strip.Rebar[stripIndex]);
                streamWriter.WriteLine(Strip.CoverType[stripIndex]);
                streamWriter.WriteLine(Strip.CoverTop[stripIndex]);
                streamWriter.WriteLine(Strip.CoverBottom[stripIndex]);
                streamWriter.WriteLine(Strip.RedusedLive[stripIndex]);
                // The strip record ends with the Type value again, also written near the start. A
                // reader must take this final line as part of the strip record.
                streamWriter.WriteLine(Strip.Type[stripIndex]);
            }

            // Close flushes the buffered text to disk. The paste side sees the full file only
            // after this line runs.
            streamWriter.Close();
        }
    }
}
