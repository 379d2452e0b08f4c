/*
 * Reads and writes, by index, the stored values of shell elements and joints, and turns joint
 * records into plain text with one value per line. Shell accessors look up the element with
 * TryGetShell; getters return 0.0 and setters do nothing when it is missing, while setters create
 * missing envelope or mesh-line storage first. The joint methods copy assignments between joints,
 * fill per-pattern analysis arrays, and write or read several record layouts, and each reader must
 * consume lines in exactly the order its writer emits them. The .Amsf readers share a static
 * one-line pushback slot, so an optional trailing line that is not part of one joint record is
 * handed to the next read. That slot is cleared when joint 1 is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Stores a group value for a shell at a 1-based group position, growing the list as
        /// needed; a missing shell or a groupIndex below 1 is ignored.
        /// </summary>
        public static void SetShellGroupIN(int shellIndex, int groupIndex, int value)
        {
            StructuralShellElement shell;
            if (!TryGetShell(shellIndex, out shell) || groupIndex < 1)
                return;
            // The list is created on first write, so callers need not set it up.
            if (shell.GroupInIndices == null)
                shell.GroupInIndices = new List<int>();
            // Pads with zeros so that position groupIndex - 1 exists. For example, with a count of
            // 1 and groupIndex 3, two zeros are added (count 3) and slot 2 is then overwritten.
            while (shell.GroupInIndices.Count < groupIndex)
                shell.GroupInIndices.Add(0);
            shell.GroupInIndices[groupIndex - 1] = value;
        }

        /// <summary>
        /// The six Envelpo wrappers pass axis 0, 1 or 2 to the shared helpers below, which pick the
        /// X, Y or Z array.
        /// </summary>
        public static double GetShellEnvelpoX(int shellIndex, int cornerIndex)
        {
            return GetShellEnvelpoValue(0, shellIndex, cornerIndex);
        }

        public static void SetShellEnvelpoX(int shellIndex, int cornerIndex, double value)
        {
            SetShellEnvelpoValue(0, shellIndex, cornerIndex, value);
        }

        public static double GetShellEnvelpoY(int shellIndex, int cornerIndex)
        {
            return GetShellEnvelpoValue(1, shellIndex, cornerIndex);
        }

        public static void SetShellEnvelpoY(int shellIndex, int cornerIndex, double value)
        {
            SetShellEnvelpoValue(1, shellIndex, cornerIndex, value);
        }

        public static double GetShellEnvelpoZ(int shellIndex, int cornerIndex)
        {
            return GetShellEnvelpoValue(2, shellIndex, cornerIndex);
        }

        public static void SetShellEnvelpoZ(int shellIndex, int cornerIndex, double value)
        {
            SetShellEnvelpoValue(2, shellIndex, cornerIndex, value);
        }

        /// <summary>
        /// Valid corners are 1 to X.Length - 1, so slot 0 is never read. The bound is checked only
        /// against X's length for all three axes. Any failed lookup, a null envelope or an
        /// out-of-range corner yields 0.0, and any axis other than 0 or 1 reads Z.
        /// </summary>
        private static double GetShellEnvelpoValue(int axis, int shellIndex, int cornerIndex)
        {
            StructuralShellElement shell;
            if (!TryGetShell(shellIndex, out shell) || shell.Envelope == null || cornerIndex < 1 || cornerIndex >= shell.Envelope.X.Length)
                return 0.0;
            if (axis == 0) return shell.Envelope.X[cornerIndex];
            if (axis == 1) return shell.Envelope.Y[cornerIndex];
            return shell.Envelope.Z[cornerIndex];
        }

        private static void SetShellEnvelpoValue(int axis, int shellIndex, int cornerIndex, double value)
        {
            StructuralShellElement shell;
            // A corner below 1 is dropped before any storage is created.
            if (!TryGetShell(shellIndex, out shell) || cornerIndex < 1)
                return;
            // The length check below reads Envelope.X straight after this call, so it relies on
            // EnsureShellEnvelope leaving an envelope in place.
            EnsureShellEnvelope(shell);
            // Out-of-range corners are silently dropped, using the same range as the getter.
            if (cornerIndex >= shell.Envelope.X.Length)
                return;
            if (axis == 0) { shell.Envelope.X[cornerIndex] = value; return; }
            if (axis == 1) { shell.Envelope.Y[cornerIndex] = value; return; }
            shell.Envelope.Z[cornerIndex] = value;
        }

        /// <summary>
        /// X-named getters read LinesX and Y-named getters read LinesY. The 1 or 2 suffix picks the
        /// segment's first or second endpoint, and the middle letter picks the coordinate.
        /// </summary>
        public static double GetShellMeshLineXx1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'x', false);

        public static double GetShellMeshLineXy1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'y', false);

        public static double GetShellMeshLineXz1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'z', false);

        public static double GetShellMeshLineXx2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'x', true);

        public static double GetShellMeshLineXy2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'y', true);

        public static double GetShellMeshLineXz2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: false, 'z', true);

        public static double GetShellMeshLineYx1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'x', false);

        public static double GetShellMeshLineYy1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'y', false);

        public static double GetShellMeshLineYz1(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'z', false);

        public static double GetShellMeshLineYx2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'x', true);

        public static double GetShellMeshLineYy2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'y', true);

        public static double GetShellMeshLineYz2(int shellIndex, int lineIndex) => GetShellMeshLineCoordinate(shellIndex, lineIndex, isYDirection: true, 'z', true);

        /// <summary>
        /// For the setters the flag is named linesX, so the X-named setters pass true. The getters
        /// pass false for the same lines because their flag is isYDirection.
        /// </summary>
        public static void SetShellMeshLineXx1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'x', false, value);

        public static void SetShellMeshLineXy1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'y', false, value);

        public static void SetShellMeshLineXz1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'z', false, value);

        public static void SetShellMeshLineXx2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'x', true, value);

        public static void SetShellMeshLineXy2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'y', true, value);

        public static void SetShellMeshLineXz2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: true, 'z', true, value);

        public static void SetShellMeshLineYx1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'x', false, value);

        public static void SetShellMeshLineYy1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'y', false, value);

        public static void SetShellMeshLineYz1(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'z', false, value);

        public static void SetShellMeshLineYx2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'x', true, value);

        public static void SetShellMeshLineYy2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'y', true, value);

        public static void SetShellMeshLineYz2(int shellIndex, int lineIndex, double value) => SetShellMeshLineCoordinate(shellIndex, lineIndex, linesX: false, 'z', true, value);

        /// <summary>
        /// lineIndex is a dictionary key, not a position, so sparse or negative keys are fine. A
        /// missing shell, null MeshLines, null dictionary, absent key or null segment all give 0.0.
        /// </summary>
        private static double GetShellMeshLineCoordinate(int shellIndex, int lineIndex, bool isYDirection, char axis, bool secondPoint)
        {
            StructuralShellElement shell;
            if (!TryGetShell(shellIndex, out shell) || shell.MeshLines == null)
                return 0.0;
            // isYDirection true selects LinesY; otherwise LinesX is used.
            Dictionary<int, StructuralShellMeshLineSegment> lines = isYDirection ? shell.MeshLines.LinesY : shell.MeshLines.LinesX;
            StructuralShellMeshLineSegment segment;
            if (lines == null || !lines.TryGetValue(lineIndex, out segment) || segment == null)
                return 0.0;
            // Any axis character other than 'x' or 'y' reads the Z coordinate.
            if (!secondPoint)
            {
                if (axis == 'x') return segment.X1;
                if (axis == 'y') return segment.Y1;
                return segment.Z1;
            }
            if (axis == 'x') return segment.X2;
            if (axis == 'y') return segment.Y2;
            return segment.Z2;
        }

        /// <summary>
        /// Unlike the getter, this creates the mesh-line container and segment on demand through
        /// EnsureShellMeshLine.
        /// </summary>
        private static void SetShellMeshLineCoordinate(int shellIndex, int lineIndex, bool linesX, char axis, bool secondPoint, double value)
        {
            StructuralShellElement shell;
            if (!TryGetShell(shellIndex, out shell))
                return;
            // The result is used without a null check, so this relies on EnsureShellMeshLine
            // always returning a segment for the given direction and key.
            StructuralShellMeshLineSegment segment = EnsureShellMeshLine(shell, linesX, lineIndex);
            if (!secondPoint)
            {
                // As in the getter, any axis character other than 'x' or 'y' writes Z.
                switch (axis)
                {
                    case 'x':
                        segment.X1 = value;
                        break;
                    case 'y':
                        segment.Y1 = value;
                        break;
                    default:
                        segment.Z1 = value;
                        break;
                }

                return;
            }

            switch (axis)
            {
                case 'x':
                    segment.X2 = value;
                    break;
                case 'y':
                    segment.Y2 = value;
                    break;
                default:
                    segment.Z2 = value;
                    break;
            }
        }

        /// <summary>
        /// Fills cell [oneBasedIndex, patternIndex] of each of the twelve workspace arrays for one
        /// joint and one load pattern. Every array must therefore be at least (oneBasedIndex + 1)
        /// by (patternIndex + 1), or the writes throw.
        /// </summary>
        public static void CopyJointPatternToWorkspace(
            int oneBasedIndex,
            int patternIndex,
            double[,] powerX,
            double[,] powerY,
            double[,] powerZ,
            double[,] momentXx,
            double[,] momentYy,
            double[,] momentZz,
            double[,] translationX,
            double[,] translationY,
            double[,] translationZ,
            double[,] rotationX,
            double[,] rotationY,
            double[,] rotationZ)
        {
            double fx;
            double fy;
            double fz;
            double mx;
            double my;
            double mz;
            // Forces and moments come from GetJointLoadForcesMomentsForAnalysis rather than the
            // raw Power and Moment getters.
            GetJointLoadForcesMomentsForAnalysis(oneBasedIndex, patternIndex, out fx, out fy, out fz, out mx, out my, out mz);
            powerX[oneBasedIndex, patternIndex] = fx;
            powerY[oneBasedIndex, patternIndex] = fy;
            powerZ[oneBasedIndex, patternIndex] = fz;
            // The moments about X and Y are stored crosswise: my goes into momentXx and mx into
            // momentYy. Keep this pairing when editing.
            momentXx[oneBasedIndex, patternIndex] = my;
            momentYy[oneBasedIndex, patternIndex] = mx;
            momentZz[oneBasedIndex, patternIndex] = mz;
            // Translations are divided by 1000 on the way in, so a stored 25 becomes 0.025.
            // Rotations below are copied without scaling.
            translationX[oneBasedIndex, patternIndex] = GetTranslationX(oneBasedIndex, patternIndex) / 1000.0;
            translationY[oneBasedIndex, patternIndex] = GetTranslationY(oneBasedIndex, patternIndex) / 1000.0;
            translationZ[oneBasedIndex, patternIndex] = GetTranslationZ(oneBasedIndex, patternIndex) / 1000.0;
            rotationX[oneBasedIndex, patternIndex] = GetRotationX(oneBasedIndex, patternIndex);
            rotationY[oneBasedIndex, patternIndex] = GetRotationY(oneBasedIndex, patternIndex);
            rotationZ[oneBasedIndex, patternIndex] = GetRotationZ(oneBasedIndex, patternIndex);
        }

        /// <summary>
        /// Returns 0 when the joint does not exist, which is the same value a joint with no mass
        /// source would report.
        /// </summary>
        public static int GetNodeMassIndex(int oneBasedIndex)
        {
            StructuralJoint joint;
            if (TryGetJoint(oneBasedIndex, out joint))
                return joint.MassSourceIndex;
            return 0;
        }

        public static void SetNodeMassIndex(int oneBasedIndex, int value)
        {
            // The joint is created first, so the write below can land on an index that had no
            // joint yet.
            EnsureJointInStore(oneBasedIndex);
            StructuralJoint joint;
            if (TryGetJoint(oneBasedIndex, out joint))
                joint.MassSourceIndex = value;
        }

        /// <summary>
        /// Copies every per-joint assignment from source to target through the public get/set
        /// pairs. This covers restraints, local axes, six mass components, all load-pattern values
        /// and the mass, spring and diaphragm indices.
        /// </summary>
        public static void CopyJointAssignments(int sourceIndex, int targetIndex)
        {
            SetFixX(targetIndex, GetFixX(sourceIndex));
            SetFixY(targetIndex, GetFixY(sourceIndex));
            SetFixZ(targetIndex, GetFixZ(sourceIndex));
            SetFixRx(targetIndex, GetFixRx(sourceIndex));
            SetFixRy(targetIndex, GetFixRy(sourceIndex));
            SetFixRz(targetIndex, GetFixRz(sourceIndex));
            SetLocalAxesMode(targetIndex, GetLocalAxesMode(sourceIndex));
            SetLocalAngleX(targetIndex, GetLocalAngleX(sourceIndex));
            SetLocalAngleY(targetIndex, GetLocalAngleY(sourceIndex));
            SetLocalAngleZ(targetIndex, GetLocalAngleZ(sourceIndex));
            int mi;
            // Mass components run from 0 to 5, six values per joint, in this method and in every
            // record format below.
            for (mi = 0; mi <= 5; mi++)
                SetMassNode(targetIndex, mi, GetMassNode(sourceIndex, mi));
            // Load patterns are 0-based, so this copy and the one below walk 0 to Loads.Number - 1.
            for (int li = 0; li < Loads.Number; li++)
            {
                SetPowerX(targetIndex, li, GetPowerX(sourceIndex, li));
                SetPowerY(targetIndex, li, GetPowerY(sourceIndex, li));
                SetPowerZ(targetIndex, li, GetPowerZ(sourceIndex, li));
                SetMomentXx(targetIndex, li, GetMomentXx(sourceIndex, li));
                SetMomentYy(targetIndex, li, GetMomentYy(sourceIndex, li));
                SetMomentZz(targetIndex, li, GetMomentZz(sourceIndex, li));
                SetTranslationX(targetIndex, li, GetTranslationX(sourceIndex, li));
                SetTranslationY(targetIndex, li, GetTranslationY(sourceIndex, li));
                SetTranslationZ(targetIndex, li, GetTranslationZ(sourceIndex, li));
                SetRotationX(targetIndex, li, GetRotationX(sourceIndex, li));
                SetRotationY(targetIndex, li, GetRotationY(sourceIndex, li));
                SetRotationZ(targetIndex, li, GetRotationZ(sourceIndex, li));
                SetPowerZs(targetIndex, li, GetPowerZs(sourceIndex, li));
                SetLoadCoordinateSystem(targetIndex, li, GetLoadCoordinateSystem(sourceIndex, li));
            }
            // The three index assignments are copied after the per-pattern loop. Each goes through
            // its own setter, so the target joint is ensured where that setter does so.
            SetNodeMassIndex(targetIndex, GetNodeMassIndex(sourceIndex));
            SetSpringIndex(targetIndex, GetSpringIndex(sourceIndex));
            SetDiaphragmIndex(targetIndex, GetDiaphragmIndex(sourceIndex));
        }

        /// <summary>
        /// Copies a smaller set than CopyJointAssignments. It covers forces, moments and the load
        /// coordinate system per pattern, plus restraints and local axes. Translations, rotations,
        /// PowerZs, mass and the three indices on the target are left unchanged.
        /// </summary>
        public static void CopyJointRestraintsAndForces(int sourceIndex, int targetIndex)
        {
            for (int li = 0; li < Loads.Number; li++)
            {
                SetPowerX(targetIndex, li, GetPowerX(sourceIndex, li));
                SetPowerY(targetIndex, li, GetPowerY(sourceIndex, li));
                SetPowerZ(targetIndex, li, GetPowerZ(sourceIndex, li));
                SetMomentXx(targetIndex, li, GetMomentXx(sourceIndex, li));
                SetMomentYy(targetIndex, li, GetMomentYy(sourceIndex, li));
                SetMomentZz(targetIndex, li, GetMomentZz(sourceIndex, li));
                SetLoadCoordinateSystem(targetIndex, li, GetLoadCoordinateSystem(sourceIndex, li));
            }

            SetFixX(targetIndex, GetFixX(sourceIndex));
            SetFixY(targetIndex, GetFixY(sourceIndex));
            SetFixZ(targetIndex, GetFixZ(sourceIndex));
            SetFixRx(targetIndex, GetFixRx(sourceIndex));
            SetFixRy(targetIndex, GetFixRy(sourceIndex));
            SetFixRz(targetIndex, GetFixRz(sourceIndex));
            SetLocalAxesMode(targetIndex, GetLocalAxesMode(sourceIndex));
            SetLocalAngleX(targetIndex, GetLocalAngleX(sourceIndex));
            SetLocalAngleY(targetIndex, GetLocalAngleY(sourceIndex));
            SetLocalAngleZ(targetIndex, GetLocalAngleZ(sourceIndex));
        }

        /// <summary>
        /// Writes one value per line: six restraint flags, six mass components, 13 values for each
        /// load slot, then the diaphragm, mass-source and spring indices. That is 15 + 13 ×
        /// loadSlotCount lines; for example, 2 slots give 41 lines. Coordinates, local axes and the
        /// load coordinate system are not part of this layout.
        /// </summary>
        public static void WriteJointBlockAssignmentRecord(StreamWriter writer, int oneBasedIndex, int loadSlotCount)
        {
            writer.WriteLine(GetFixX(oneBasedIndex));
            writer.WriteLine(GetFixY(oneBasedIndex));
            writer.WriteLine(GetFixZ(oneBasedIndex));
            writer.WriteLine(GetFixRx(oneBasedIndex));
            writer.WriteLine(GetFixRy(oneBasedIndex));
            writer.WriteLine(GetFixRz(oneBasedIndex));
            for (int mi = 0; mi <= 5; mi++)
                writer.WriteLine(GetMassNode(oneBasedIndex, mi));
            // loadSlotCount comes from the caller rather than Loads.Number, and the reader and
            // skipper must be given the same count.
            for (int li = 0; li < loadSlotCount; li++)
            {
                writer.WriteLine(GetPowerX(oneBasedIndex, li));
                writer.WriteLine(GetPowerY(oneBasedIndex, li));
                writer.WriteLine(GetPowerZ(oneBasedIndex, li));
                writer.WriteLine(GetMomentXx(oneBasedIndex, li));
                writer.WriteLine(GetMomentYy(oneBasedIndex, li));
                writer.WriteLine(GetMomentZz(oneBasedIndex, li));
                writer.WriteLine(GetTranslationX(oneBasedIndex, li));
                writer.WriteLine(GetTranslationY(oneBasedIndex, li));
                writer.WriteLine(GetTranslationZ(oneBasedIndex, li));
                writer.WriteLine(GetRotationX(oneBasedIndex, li));
                writer.WriteLine(GetRotationY(oneBasedIndex, li));
                writer.WriteLine(GetRotationZ(oneBasedIndex, li));
                writer.WriteLine(GetPowerZs(oneBasedIndex, li));
            }

            writer.WriteLine(GetDiaphragmIndex(oneBasedIndex));
            writer.WriteLine(GetNodeMassIndex(oneBasedIndex));
            writer.WriteLine(GetSpringIndex(oneBasedIndex));
        }

        public static void ReadJointBlockAssignmentRecord(StreamReader reader, int oneBasedIndex, int loadSlotCount)
        {
            SetFixX(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixY(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixZ(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRx(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRy(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetFixRz(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            for (int mi = 0; mi <= 5; mi++)
                SetMassNode(oneBasedIndex, mi, Convert.ToDouble(reader.ReadLine()));
            for (int li = 0; li < loadSlotCount; li++)
            {
                SetPowerX(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetPowerY(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetPowerZ(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetMomentXx(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetMomentYy(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetMomentZz(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetTranslationX(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetTranslationY(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetTranslationZ(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetRotationX(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetRotationY(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetRotationZ(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
                SetPowerZs(oneBasedIndex, li, Convert.ToDouble(reader.ReadLine()));
            }
            // The trailing three indices are read in the writer's order: diaphragm, then mass
            // source, then spring.
            SetDiaphragmIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetNodeMassIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
            SetSpringIndex(oneBasedIndex, Convert.ToInt32(reader.ReadLine()));
        }

        /// <summary>Skip a block-format joint assignment row without storing.</summary>
        public static void SkipJointBlockAssignmentRecord(StreamReader reader, int loadSlotCount)
        {
            // A null reader returns without consuming anything.
            if (reader == null)
                return;
            // Consumes the same 15 + 13 × loadSlotCount lines that the block writer emits, so the
            // next record starts on the right line. Change all three block methods together.
            for (int i = 0; i < 6; i++)
                reader.ReadLine();
            for (int mi = 0; mi <= 5; mi++)
                reader.ReadLine();
            for (int li = 0; li < loadSlotCount; li++)
            {
                // Thirteen lines per slot, matching the 13 per-pattern values written by
                // WriteJointBlockAssignmentRecord.
                for (int k = 0; k < 13; k++)
                    reader.ReadLine();
            }
            // These are the diaphragm, mass-source and spring index lines.
            reader.ReadLine();
            reader.ReadLine();
            reader.ReadLine();
        }

        /// <summary>
        /// Returns a pushed-back line once before reading from the stream again. Every .Amsf joint
        /// read goes through here, so a line returned by one record's reader is seen first by the
        /// next.
        /// </summary>
        private static string ReadJointAmsfLine(StreamReader reader)
        {
            if (_jointAmsfPushbackLine != null)
            {
                string l = _jointAmsfPushbackLine;
                _jointAmsfPushbackLine = null;
                return l;
            }

            return reader.ReadLine();
        }

        private static void PushbackJointAmsfLine(string line)
        {
            // The slot holds only one line, so a second push before the first is consumed throws
            // instead of losing a line.
            if (_jointAmsfPushbackLine != null)
                throw new InvalidOperationException("Joint .Amsf pushback already set.");
            _jointAmsfPushbackLine = line;
        }

        /// <summary>
        /// Discards any pending line so that a line left from an earlier read is not taken as the
        /// start of new data.
        /// </summary>
        public static void ClearJointAmsfPushback()
        {
            _jointAmsfPushbackLine = null;
        }

        /// <summary>
        /// Writes the full .Amsf joint record that ReadJointRecordFromAmsfFile parses. It holds
        /// coordinates, restraints, mass, 13 values per load pattern for Loads.Number patterns and
        /// the three indices. Then come a tagged local-axes section, a tagged
        /// load-coordinate-system section and the temperature trailer.
        /// </summary>
        public static void WriteJointRecordForSave(StreamWriter writer, int oneBasedIndex)
        {
            writer.WriteLine(GetX(oneBasedIndex));
            writer.WriteLine(GetY(oneBasedIndex));
            writer.WriteLine(GetZ(oneBasedIndex));
            writer.WriteLine(GetFixX(oneBasedIndex));
            writer.WriteLine(GetFixY(oneBasedIndex));
            writer.WriteLine(GetFixZ(oneBasedIndex));
            writer.WriteLine(GetFixRx(oneBasedIndex));
            writer.WriteLine(GetFixRy(oneBasedIndex));
            writer.WriteLine(GetFixRz(oneBasedIndex));
            for (int mi = 0; mi <= 5; mi++)
                writer.WriteLine(GetMassNode(oneBasedIndex, mi));
            for (int li = 0; li < Loads.Number; li++)
            {
                writer.WriteLine(GetPowerX(oneBasedIndex, li));
                writer.WriteLine(GetPowerY(oneBasedIndex, li));
                writer.WriteLine(GetPowerZ(oneBasedIndex, li));
                writer.WriteLine(GetMomentXx(oneBasedIndex, li));
                writer.WriteLine(GetMomentYy(oneBasedIndex, li));
                writer.WriteLine(GetMomentZz(oneBasedIndex, li));
                writer.WriteLine(GetTranslationX(oneBasedIndex, li));
                writer.WriteLine(GetTranslationY(oneBasedIndex, li));
                writer.WriteLine(GetTranslationZ(oneBasedIndex, li));
                writer.WriteLine(GetRotationX(oneBasedIndex, li));
                writer.WriteLine(GetRotationY(oneBasedIndex, li));
                writer.WriteLine(GetRotationZ(oneBasedIndex, li));
                writer.WriteLine(GetPowerZs(oneBasedIndex, li));
            }

            writer.WriteLine(GetDiaphragmIndex(oneBasedIndex));
            writer.WriteLine(GetNodeMassIndex(oneBasedIndex));
            writer.WriteLine(GetSpringIndex(oneBasedIndex));
            // The tag line lets the reader recognize this optional section, so records written
            // without it still load with defaults.
            writer.WriteLine(JointLocalAxesAmsfTag);
            writer.WriteLine(GetLocalAxesMode(oneBasedIndex));
            writer.WriteLine(GetLocalAngleX(oneBasedIndex));
            writer.WriteLine(GetLocalAngleY(oneBasedIndex));
            writer.WriteLine(GetLocalAngleZ(oneBasedIndex));
            // One load-coordinate-system value per pattern follows, so this count must equal the
            // loadPatternCount passed when reading.
            writer.WriteLine(JointLoadCoordinateSystemAmsfTag);
            for (int li2 = 0; li2 < Loads.Number; li2++)
                writer.WriteLine(GetLoadCoordinateSystem(oneBasedIndex, li2));
            WriteJointTemperatureTrailer(writer, oneBasedIndex);
        }

        /// <summary>
        /// Writes the frame count and then that many frame indices, followed by the shell count and
        /// that many shell indices. The connection position is 1-based.
        /// </summary>
        public static void WriteJointConnectionRecord(StreamWriter writer, int oneBasedIndex)
        {
            int b1 = GetBeamConnectionCount(oneBasedIndex);
            writer.WriteLine(b1);
            for (int i = 1; i <= b1; i++)
                writer.WriteLine(GetConnectedFrameIndex(oneBasedIndex, i));
            int b2 = GetShellConnectionCount(oneBasedIndex);
            writer.WriteLine(b2);
            for (int i = 1; i <= b2; i++)
                writer.WriteLine(GetConnectedShellIndex(oneBasedIndex, i));
        }

        /// <summary>
        /// Reads the layout of WriteJointConnectionRecord through the pushback-aware reader. A line
        /// pushed back after the last joint record is therefore seen here first.
        /// </summary>
        public static void ReadJointConnectionRecord(StreamReader reader, int oneBasedIndex)
        {
            EnsureJointInStore(oneBasedIndex);
            StructuralJoint joint;
            // If no joint can be obtained even after ensuring it, the counts and indices are still
            // consumed so the stream stays aligned for the next record.
            if (!TryGetJoint(oneBasedIndex, out joint) || joint == null)
            {
                int b1 = Convert.ToInt32(ReadJointAmsfLine(reader));
                for (int i = 1; i <= b1; i++)
                    ReadJointAmsfLine(reader);
                int b2 = Convert.ToInt32(ReadJointAmsfLine(reader));
                for (int i = 1; i <= b2; i++)
                    ReadJointAmsfLine(reader);
                return;
            }

            joint.ConnectedFrameIndices.Clear();
            int p1 = Convert.ToInt32(ReadJointAmsfLine(reader));
            for (int i = 1; i <= p1; i++)
            {
                int frameIndex = Convert.ToInt32(ReadJointAmsfLine(reader));
                if (frameIndex > 0 && !joint.ConnectedFrameIndices.Contains(frameIndex))
                    joint.ConnectedFrameIndices.Add(frameIndex);
            }

            joint.ConnectedShellIndices.Clear();
            int p2 = Convert.ToInt32(ReadJointAmsfLine(reader));
            for (int i = 1; i <= p2; i++)
            {
                int shellIndex = Convert.ToInt32(ReadJointAmsfLine(reader));
                if (shellIndex > 0 && !joint.ConnectedShellIndices.Contains(shellIndex))
                    joint.ConnectedShellIndices.Add(shellIndex);
            }
        }

        /// <summary>
        /// Uses a layout that differs from the .Amsf record: the spring, diaphragm and mass-source
        /// indices come before the mass components. Each pattern has 12 values with no PowerZs, and
        /// the pattern loop runs 0 to TempSaveLoadPatternLastIndex inclusive instead of to
        /// Loads.Number. ReadJointRecordFromAmsfFile cannot read this output.
        /// </summary>
        public static void WriteJointRecordForTempSave(StreamWriter writer, int oneBasedIndex)
        {
            writer.WriteLine(GetX(oneBasedIndex));
            writer.WriteLine(GetY(oneBasedIndex));
            writer.WriteLine(GetZ(oneBasedIndex));
            writer.WriteLine(GetFixX(oneBasedIndex));
            writer.WriteLine(GetFixY(oneBasedIndex));
            writer.WriteLine(GetFixZ(oneBasedIndex));
            writer.WriteLine(GetFixRx(oneBasedIndex));
            writer.WriteLine(GetFixRy(oneBasedIndex));
            writer.WriteLine(GetFixRz(oneBasedIndex));
            writer.WriteLine(GetSpringIndex(oneBasedIndex));
            writer.WriteLine(GetDiaphragmIndex(oneBasedIndex));
            writer.WriteLine(GetNodeMassIndex(oneBasedIndex));
            for (int mi = 0; mi < 6; mi++)
                writer.WriteLine(GetMassNode(oneBasedIndex, mi));
            for (int li = 0; li <= TempSaveLoadPatternLastIndex; li++)
            {
                writer.WriteLine(GetPowerX(oneBasedIndex, li));
                writer.WriteLine(GetPowerY(oneBasedIndex, li));
                writer.WriteLine(GetPowerZ(oneBasedIndex, li));
                writer.WriteLine(GetMomentXx(oneBasedIndex, li));
                writer.WriteLine(GetMomentYy(oneBasedIndex, li));
                writer.WriteLine(GetMomentZz(oneBasedIndex, li));
                writer.WriteLine(GetTranslationX(oneBasedIndex, li));
                writer.WriteLine(GetTranslationY(oneBasedIndex, li));
                writer.WriteLine(GetTranslationZ(oneBasedIndex, li));
                writer.WriteLine(GetRotationX(oneBasedIndex, li));
                writer.WriteLine(GetRotationY(oneBasedIndex, li));
                writer.WriteLine(GetRotationZ(oneBasedIndex, li));
            }
        }

        /// <summary>
        /// Reads one record written by WriteJointRecordForSave, including the optional tagged
        /// sections. loadPatternCount must equal the Loads.Number used when the file was written,
        /// or every later line is misread.
        /// </summary>
        public static void ReadJointRecordFromAmsfFile(StreamReader reader, int oneBasedIndex, int loadPatternCount)
        {
            // Starting a new file at joint 1 drops any line left pushed back from an earlier read,
            // so it is not parsed as this joint's X coordinate.
            if (oneBasedIndex == 1)
                ClearJointAmsfPushback();

            SetX(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
            SetY(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
            SetZ(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
            SetFixX(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetFixY(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetFixZ(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetFixRx(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetFixRy(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetFixRz(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            for (int mi = 0; mi < 6; mi++)
                SetMassNode(oneBasedIndex, mi, Convert.ToDouble(ReadJointAmsfLine(reader)));
            for (int li = 0; li < loadPatternCount; li++)
            {
                SetPowerX(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetPowerY(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetPowerZ(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetMomentXx(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetMomentYy(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetMomentZz(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetTranslationX(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetTranslationY(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetTranslationZ(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetRotationX(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetRotationY(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetRotationZ(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetPowerZs(oneBasedIndex, li, Convert.ToDouble(ReadJointAmsfLine(reader)));
            }
            SetDiaphragmIndex(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetNodeMassIndex(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            SetSpringIndex(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
            // Local axes and load coordinate systems are reset to 0 before the optional sections,
            // so a record without those tags does not keep values from an earlier state.
            SetLocalAxesMode(oneBasedIndex, 0);
            SetLocalAngleX(oneBasedIndex, 0.0);
            SetLocalAngleY(oneBasedIndex, 0.0);
            SetLocalAngleZ(oneBasedIndex, 0.0);
            for (int li = 0; li < loadPatternCount; li++)
                SetLoadCoordinateSystem(oneBasedIndex, li, 0);
            // This line may be a section tag, the temperature trailer's first line, the next
            // record's first line, or null at end of stream.
            string nextTag = ReadJointAmsfLine(reader);
            // Each section is optional, but local axes must come before load coordinate systems
            // because each test consumes the tag and reads the line after it.
            if (nextTag == JointLocalAxesAmsfTag)
            {
                SetLocalAxesMode(oneBasedIndex, Convert.ToInt32(ReadJointAmsfLine(reader)));
                SetLocalAngleX(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetLocalAngleY(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
                SetLocalAngleZ(oneBasedIndex, Convert.ToDouble(ReadJointAmsfLine(reader)));
                nextTag = ReadJointAmsfLine(reader);
            }
            if (nextTag == JointLoadCoordinateSystemAmsfTag)
            {
                for (int li = 0; li < loadPatternCount; li++)
                    SetLoadCoordinateSystem(oneBasedIndex, li, Convert.ToInt32(ReadJointAmsfLine(reader)));
                nextTag = ReadJointAmsfLine(reader);
            }

            // If the temperature trailer does not claim the current line, that line belongs to
            // whatever follows and is pushed back for the next read. This next read is typically
            // the next joint's X coordinate or a connection count.
            if (!TryReadJointTemperatureTrailer(reader, oneBasedIndex, nextTag))
            {
                // A null line at end of stream is never pushed back, so the pushback slot stays
                // empty.
                if (nextTag != null)
                    PushbackJointAmsfLine(nextTag);
            }
        }
    }
}
