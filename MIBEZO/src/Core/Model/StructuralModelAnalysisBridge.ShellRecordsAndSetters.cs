/*
 * Moves shell element records between the shell store and line-oriented text streams, one value
 * per line, and gives legacy code index-based getters and setters on that store. Each reader sets
 * fields through the setters in file order, and each writer emits them through the matching
 * getters. The setters look the shell up with TryGetShell, silently do nothing for an unknown
 * index, and create the Mesh, Geometry or RenderCache sub-object on demand before writing into it.
 * The getters return zero when the shell, its sub-object or the requested slot is missing. The
 * temp-file reader and writer use the same field order, so a change to one must be mirrored in the
 * other.
 */
using MIBEZO.Classes;
using System;
using System.IO;

namespace MIBEZO.Core.Model
{
    /// <summary>Transitional helpers for legacy WPF code: .s3dmodel block I/O, frame solver globals, and deep store access.</summary>
    public static partial class StructuralModelAnalysisBridge
    {
        #region Block .s3dmodel I/O (WPF BlockCollapse)

        /// <summary>
        /// Reads one shell record from a block file, one value per line, in this order: point
        /// count, type, section, rotate angle, DX, DY, DZ, RibsD1, RibsD2, joint ids, loads, ten
        /// modifiers, mesh settings with X and Y mesh lines, then six mesh flags. The reader must
        /// be positioned on the record's first line. Joint ids in the file are block-local and are
        /// translated through idNodes. No group list or temperature trailer is read.
        /// </summary>
        public static void ReadShellRecordFromBlockFileExtended(StreamReader reader, int shellIndex, int[] idNodes)
        {
            SetShellPointNumbers(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellType(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellSection(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellRotateAngle(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDX(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDY(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDZ(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellRibsD1(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellRibsD2(shellIndex, Convert.ToDouble(reader.ReadLine()));
            // A freshly loaded shell starts hidden and unselected; neither flag is stored in the
            // block format.
            SetShellVisible(shellIndex, 0);
            SetShellSelected(shellIndex, 0);
            for (int ww = 1; ww <= GetShellPointNumbers(shellIndex); ww++)
            {
                int nodeId = Convert.ToInt32(reader.ReadLine());
                // The file holds a block-local node id, which is mapped to a store node index
                // through idNodes. For example, with idNodes[3] = 57, a line "3" makes joint ww
                // refer to node 57. An id outside the array bounds throws
                // IndexOutOfRangeException.
                SetShellJointNo(shellIndex, ww, idNodes[nodeId]);
                SetShellSelectedLine(shellIndex, ww, 0);
            }
            // The load count comes before the load records so the store can be resized first. A
            // negative count gives an empty loop and is stored as 0 by SetShellLoadNumber.
            int loadCount = Convert.ToInt32(reader.ReadLine());
            SetShellLoadNumber(shellIndex, loadCount);
            for (int ii = 1; ii <= loadCount; ii++)
            {
                ReadShellLoadRecord(reader, shellIndex, ii);
            }

            // Exactly ten modifier lines follow the loads, in the order F11, F22, F12, M11, M22,
            // M12, V13, V23, Mass, Weight. This order must match the writers.
            SetShellModifiersF11(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF22(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF12(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM11(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM22(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM12(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV13(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV23(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersMass(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersWeight(shellIndex, Convert.ToDouble(reader.ReadLine()));

            SetShellMeshType(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellMeshEdgeRestraint(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellMeshDistance(shellIndex, Convert.ToDouble(reader.ReadLine()));
            // Both mesh-line counts are read before any line coordinates, because the X lines are
            // followed directly by the Y lines and the reader needs both counts to split them.
            int lx = Convert.ToInt32(reader.ReadLine());
            int ly = Convert.ToInt32(reader.ReadLine());
            SetShellNumberOfMeshLinesX(shellIndex, lx);
            SetShellNumberOfMeshLinesY(shellIndex, ly);
            // Each mesh line takes six lines: the x, y and z of its first end, then of its second
            // end. With lx = 2 and ly = 1, this section consumes 18 lines.
            for (int ww = 1; ww <= lx; ww++)
            {
                SetShellMeshLineXx1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXx2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXy2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineXz2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
            }
            for (int ww = 1; ww <= ly; ww++)
            {
                SetShellMeshLineYx1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz1(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYx2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYy2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
                SetShellMeshLineYz2(shellIndex, ww, Convert.ToDouble(reader.ReadLine()));
            }
            // The record ends with the three mesh-at flags, the further-mesh flag and value, and
            // the auto edge constraint flag.
            SetShellMeshAtBeams(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtWallEdges(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellMeshAtGrids(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMesh(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellFurtherMeshVal(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellAutoEdgeConstraints(shellIndex, Convert.ToInt32(reader.ReadLine()));
        }

        /// <summary>
        /// Writes a shell record for a block file. Joint ids come from shellNodeMap instead of the
        /// store, so the file holds block-local ids. Unlike ReadShellRecordFromBlockFileExtended,
        /// it writes nothing for DX, DY, DZ or the ribs, and the rotate angle is followed directly
        /// by the joints. Doubles are formatted with the writer's format provider, which is the
        /// current culture by default.
        /// </summary>
        public static void WriteShellRecordForBlockSave(StreamWriter writer, int shellIndex, int blockOrderIndex, int[,] shellNodeMap)
        {
            writer.WriteLine(GetShellPointNumbers(shellIndex));
            writer.WriteLine(GetShellType(shellIndex));
            writer.WriteLine(GetShellSection(shellIndex));
            writer.WriteLine(GetShellRotateAngle(shellIndex));
            // Row blockOrderIndex of shellNodeMap holds this shell's renumbered joints, with
            // columns starting at 1. The number of columns read is taken from the store's point
            // count, so the map must have at least that many columns.
            for (int ww = 1; ww <= GetShellPointNumbers(shellIndex); ww++)
                writer.WriteLine(shellNodeMap[blockOrderIndex, ww]);
            // The count is written before the records so a reader can size the load list before
            // reading it.
            int loadCount = GetShellLoadNumber(shellIndex);
            writer.WriteLine(loadCount);
            for (int ii = 1; ii <= loadCount; ii++)
            {
                WriteShellLoadRecord(writer, shellIndex, ii);
            }

            writer.WriteLine(GetShellModifiersF11(shellIndex));
            writer.WriteLine(GetShellModifiersF22(shellIndex));
            writer.WriteLine(GetShellModifiersF12(shellIndex));
            writer.WriteLine(GetShellModifiersM11(shellIndex));
            writer.WriteLine(GetShellModifiersM22(shellIndex));
            writer.WriteLine(GetShellModifiersM12(shellIndex));
            writer.WriteLine(GetShellModifiersV13(shellIndex));
            writer.WriteLine(GetShellModifiersV23(shellIndex));
            writer.WriteLine(GetShellModifiersMass(shellIndex));
            writer.WriteLine(GetShellModifiersWeight(shellIndex));

            writer.WriteLine(GetShellMeshType(shellIndex));
            writer.WriteLine(GetShellMeshEdgeRestraint(shellIndex));
            writer.WriteLine(GetShellMeshDistance(shellIndex));
            // Both counts are written before any coordinates, matching the layout the block reader
            // expects.
            int lx = GetShellNumberOfMeshLinesX(shellIndex);
            int ly = GetShellNumberOfMeshLinesY(shellIndex);
            writer.WriteLine(lx);
            writer.WriteLine(ly);
            for (int ww = 1; ww <= lx; ww++)
            {
                writer.WriteLine(GetShellMeshLineXx1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXy1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXz1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXx2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXy2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXz2(shellIndex, ww));
            }
            for (int ww = 1; ww <= ly; ww++)
            {
                writer.WriteLine(GetShellMeshLineYx1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYy1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYz1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYx2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYy2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYz2(shellIndex, ww));
            }
            writer.WriteLine(GetShellMeshAtBeams(shellIndex));
            writer.WriteLine(GetShellMeshAtWallEdges(shellIndex));
            writer.WriteLine(GetShellMeshAtGrids(shellIndex));
            writer.WriteLine(GetShellFurtherMesh(shellIndex));
            writer.WriteLine(GetShellFurtherMeshVal(shellIndex));
            writer.WriteLine(GetShellAutoEdgeConstraints(shellIndex));
        }

        /// <summary>
        /// Writes the full shell record for a model save using store joint numbers. Its layout
        /// differs from both the block and temp layouts: after the mesh lines come DX, DY, DZ, the
        /// ribs, the mesh flags, the group index, the group-membership list and the temperature
        /// trailer.
        /// </summary>
        public static void WriteShellRecordForSave(StreamWriter writer, int shellIndex)
        {
            writer.WriteLine(GetShellPointNumbers(shellIndex));
            writer.WriteLine(GetShellType(shellIndex));
            writer.WriteLine(GetShellSection(shellIndex));
            writer.WriteLine(GetShellRotateAngle(shellIndex));
            for (int ww = 1; ww <= GetShellPointNumbers(shellIndex); ww++)
                writer.WriteLine(GetShellJointNo(shellIndex, ww));
            int loadCount = GetShellLoadNumber(shellIndex);
            writer.WriteLine(loadCount);
            for (int ii = 1; ii <= loadCount; ii++)
            {
                WriteShellLoadRecord(writer, shellIndex, ii);
            }

            writer.WriteLine(GetShellModifiersF11(shellIndex));
            writer.WriteLine(GetShellModifiersF22(shellIndex));
            writer.WriteLine(GetShellModifiersF12(shellIndex));
            writer.WriteLine(GetShellModifiersM11(shellIndex));
            writer.WriteLine(GetShellModifiersM22(shellIndex));
            writer.WriteLine(GetShellModifiersM12(shellIndex));
            writer.WriteLine(GetShellModifiersV13(shellIndex));
            writer.WriteLine(GetShellModifiersV23(shellIndex));
            writer.WriteLine(GetShellModifiersMass(shellIndex));
            writer.WriteLine(GetShellModifiersWeight(shellIndex));

            writer.WriteLine(GetShellMeshType(shellIndex));
            writer.WriteLine(GetShellMeshEdgeRestraint(shellIndex));
            writer.WriteLine(GetShellMeshDistance(shellIndex));
            int lx = GetShellNumberOfMeshLinesX(shellIndex);
            int ly = GetShellNumberOfMeshLinesY(shellIndex);
            writer.WriteLine(lx);
            writer.WriteLine(ly);
            for (int ww = 1; ww <= lx; ww++)
            {
                writer.WriteLine(GetShellMeshLineXx1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXy1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXz1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXx2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXy2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineXz2(shellIndex, ww));
            }
            for (int ww = 1; ww <= ly; ww++)
            {
                writer.WriteLine(GetShellMeshLineYx1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYy1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYz1(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYx2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYy2(shellIndex, ww));
                writer.WriteLine(GetShellMeshLineYz2(shellIndex, ww));
            }
            // In this layout DX, DY, DZ and the ribs come after the mesh lines, not after the
            // rotate angle.
            writer.WriteLine(GetShellDX(shellIndex));
            writer.WriteLine(GetShellDY(shellIndex));
            writer.WriteLine(GetShellDZ(shellIndex));
            writer.WriteLine(GetShellRibsD1(shellIndex));
            writer.WriteLine(GetShellRibsD2(shellIndex));
            writer.WriteLine(GetShellMeshAtBeams(shellIndex));
            writer.WriteLine(GetShellMeshAtWallEdges(shellIndex));
            writer.WriteLine(GetShellMeshAtGrids(shellIndex));
            writer.WriteLine(GetShellFurtherMesh(shellIndex));
            writer.WriteLine(GetShellFurtherMeshVal(shellIndex));
            writer.WriteLine(GetShellAutoEdgeConstraints(shellIndex));
            // The single group index is written first, then the membership count, then one line
            // per entry read through GetShellGroupIN, which is 1-based.
            writer.WriteLine(GetShellGroup(shellIndex));
            int groupCount = GetShellGroupNUM(shellIndex);
            writer.WriteLine(groupCount);
            for (int ii = 1; ii <= groupCount; ii++)
                writer.WriteLine(GetShellGroupIN(shellIndex, ii));
            // The temperature data is written last and must stay in step with
            // ReadShellTemperatureTrailer.
            WriteShellTemperatureTrailer(writer, shellIndex);
        }

        #endregion

        #region Full model temp save (.tmp2)

        /// <summary>
        /// Reads one shell record written by WriteShellRecordForTempSave. It sets the same fields
        /// in the same order: point count, type, section, angle, DX, DY, DZ, joints, loads, ten
        /// modifiers, ribs, group list, temperature trailer. There are no mesh fields in this
        /// layout. Joint numbers are stored as-is, without remapping.
        /// </summary>
        public static void ReadShellRecordFromTempFile(StreamReader reader, int shellIndex)
        {
            SetShellVisible(shellIndex, 0);
            // Clearing visibility before anything else means a record that fails partway through
            // still leaves the shell hidden.
            SetShellPointNumbers(shellIndex, Convert.ToInt32(ReadShellRecordFirstLine(reader)));
            SetShellType(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellSection(shellIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellRotateAngle(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDX(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDY(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellDZ(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellSelected(shellIndex, 0);
            // The selection flag of each edge line is reset together with reading its joint, so
            // every loaded point has a cleared selection.
            for (int ww = 1; ww <= GetShellPointNumbers(shellIndex); ww++)
            {
                SetShellSelectedLine(shellIndex, ww, 0);
                SetShellJointNo(shellIndex, ww, Convert.ToInt32(reader.ReadLine()));
            }
            int loadCount = Convert.ToInt32(reader.ReadLine());
            SetShellLoadNumber(shellIndex, loadCount);
            for (int ii = 1; ii <= loadCount; ii++)
            {
                ReadShellLoadRecord(reader, shellIndex, ii);
            }

            SetShellModifiersF11(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF22(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersF12(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM11(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM22(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersM12(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV13(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersV23(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersMass(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellModifiersWeight(shellIndex, Convert.ToDouble(reader.ReadLine()));
            // In the temp layout the ribs follow the modifiers, unlike the block layout, where
            // they follow DZ.
            SetShellRibsD1(shellIndex, Convert.ToDouble(reader.ReadLine()));
            SetShellRibsD2(shellIndex, Convert.ToDouble(reader.ReadLine()));
            // The count is stored first so the store can size the membership list. Entries are
            // then set with 1-based indices.
            int groupCount = Convert.ToInt32(reader.ReadLine());
            SetShellGroupNUM(shellIndex, groupCount);
            for (int ii = 1; ii <= groupCount; ii++)
                SetShellGroupIN(shellIndex, ii, Convert.ToInt32(reader.ReadLine()));
            ReadShellTemperatureTrailer(reader, shellIndex);
        }

        /// <summary>
        /// Writes the temp-file layout that ReadShellRecordFromTempFile reads. Any field added here
        /// needs a matching read at the same position.
        /// </summary>
        public static void WriteShellRecordForTempSave(StreamWriter writer, int shellIndex)
        {
            writer.WriteLine(GetShellPointNumbers(shellIndex));
            writer.WriteLine(GetShellType(shellIndex));
            writer.WriteLine(GetShellSection(shellIndex));
            writer.WriteLine(GetShellRotateAngle(shellIndex));
            writer.WriteLine(GetShellDX(shellIndex));
            writer.WriteLine(GetShellDY(shellIndex));
            writer.WriteLine(GetShellDZ(shellIndex));
            int ww;
            // The test "< point count + 1" gives the same range as "<= point count": indices 1
            // through the count.
            for (ww = 1; ww < GetShellPointNumbers(shellIndex) + 1; ww++)
                writer.WriteLine(GetShellJointNo(shellIndex, ww));
            // The loop variable ww is reused to hold the load count and, later, the group count.
            // Its value from the joint loop is no longer used.
            ww = GetShellLoadNumber(shellIndex);
            writer.WriteLine(ww);
            for (int ii = 1; ii < ww + 1; ii++)
            {
                WriteShellLoadRecord(writer, shellIndex, ii);
            }

            writer.WriteLine(GetShellModifiersF11(shellIndex));
            writer.WriteLine(GetShellModifiersF22(shellIndex));
            writer.WriteLine(GetShellModifiersF12(shellIndex));
            writer.WriteLine(GetShellModifiersM11(shellIndex));
            writer.WriteLine(GetShellModifiersM22(shellIndex));
            writer.WriteLine(GetShellModifiersM12(shellIndex));
            writer.WriteLine(GetShellModifiersV13(shellIndex));
            writer.WriteLine(GetShellModifiersV23(shellIndex));
            writer.WriteLine(GetShellModifiersMass(shellIndex));
            writer.WriteLine(GetShellModifiersWeight(shellIndex));
            writer.WriteLine(GetShellRibsD1(shellIndex));
            writer.WriteLine(GetShellRibsD2(shellIndex));
            ww = GetShellGroupNUM(shellIndex);
            writer.WriteLine(ww);
            for (int ii = 1; ii <= ww; ii++)
                writer.WriteLine(GetShellGroupIN(shellIndex, ii));
            WriteShellTemperatureTrailer(writer, shellIndex);
        }

        #endregion

        #region Read-only accessors (WPF legacy getters)

        /// <summary>
        /// Three endpoint-coordinate getters that delegate to GetShellAxisFromStore with an axis
        /// letter. Here false goes with the "1" name and true with the "2" names. An unknown shell
        /// gives 0.
        /// </summary>
        public static double GetShellAxisY1(int shellIndex, int axisIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                ? GetShellAxisFromStore(s, axisIndex, false, 'Y')
                : 0d;
        }

        public static double GetShellAxisX2(int shellIndex, int axisIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                ? GetShellAxisFromStore(s, axisIndex, true, 'X')
                : 0d;
        }

        public static double GetShellAxisZ2(int shellIndex, int axisIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                ? GetShellAxisFromStore(s, axisIndex, true, 'Z')
                : 0d;
        }

        /// <summary>
        /// EnsureShellGeometry runs before the read so Geometry is never null at that point. Only
        /// an unknown shell index returns 0.
        /// </summary>
        public static double GetShellCenterX(int shellIndex)
        {
            if (!TryGetShellDomain(shellIndex, out StructuralShellElement s))
                return 0d;
            EnsureShellGeometry(s);
            return s.Geometry.CenterX;
        }

        public static double GetShellCenterZ(int shellIndex)
        {
            if (!TryGetShellDomain(shellIndex, out StructuralShellElement s))
                return 0d;
            EnsureShellGeometry(s);
            return s.Geometry.CenterZ;
        }

        /// <summary>
        /// Group indices are 1-based for callers and 0-based in GroupInIndices. groupIndex 1 reads
        /// element 0. An index of 0 or below, a null list, or an index above Count returns 0
        /// instead of throwing.
        /// </summary>
        public static int GetShellGroupIN(int shellIndex, int groupIndex)
        {
            if (!TryGetShellDomain(shellIndex, out StructuralShellElement s) || groupIndex < 1)
                return 0;
            if (s.GroupInIndices == null || groupIndex > s.GroupInIndices.Count)
                return 0;
            return s.GroupInIndices[groupIndex - 1];
        }

        /// <summary>
        /// The shape-point arrays are used as 1-based: slot 0 is never returned, and an index must
        /// be below Length. An array of length 5 serves points 1 to 4. A missing render cache or
        /// plan returns 0.
        /// </summary>
        public static double GetShellShapePointXR(int shellIndex, int pointIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                && pointIndex >= 1
                && s.RenderCache?.Plan != null
                && pointIndex < s.RenderCache.Plan.XR.Length
                    ? s.RenderCache.Plan.XR[pointIndex]
                    : 0d;
        }

        public static float GetShellShapePointY2D(int shellIndex, int pointIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                && pointIndex >= 1
                && s.RenderCache?.Plan != null
                && pointIndex < s.RenderCache.Plan.Y2D.Length
                    ? s.RenderCache.Plan.Y2D[pointIndex]
                    : 0f;
        }

        /// <summary>
        /// These use the same 1-based bounds as the plan getters, but read the elevation arrays of
        /// the render cache.
        /// </summary>
        public static float GetShellShapePointX2DE(int shellIndex, int pointIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                && pointIndex >= 1
                && s.RenderCache?.Elevation != null
                && pointIndex < s.RenderCache.Elevation.X2DE.Length
                    ? s.RenderCache.Elevation.X2DE[pointIndex]
                    : 0f;
        }

        public static double GetShellShapePointXRE(int shellIndex, int pointIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                && pointIndex >= 1
                && s.RenderCache?.Elevation != null
                && pointIndex < s.RenderCache.Elevation.XRE.Length
                    ? s.RenderCache.Elevation.XRE[pointIndex]
                    : 0d;
        }

        public static double GetShellShapePointZRE(int shellIndex, int pointIndex)
        {
            return TryGetShellDomain(shellIndex, out StructuralShellElement s)
                && pointIndex >= 1
                && s.RenderCache?.Elevation != null
                && pointIndex < s.RenderCache.Elevation.ZRE.Length
                    ? s.RenderCache.Elevation.ZRE[pointIndex]
                    : 0d;
        }

        #endregion

        #region Store setters (WPF field parity)

        /// <summary>
        /// Mesh setters: an unknown shell is ignored, and EnsureShellMesh makes sure Mesh exists
        /// before the field is written. A reader can therefore set mesh fields on a shell that had
        /// no mesh yet.
        /// </summary>
        public static void SetShellMeshType(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshType = value;
        }

        public static void SetShellMeshEdgeRestraint(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshEdgeRestraint = value;
        }

        public static void SetShellMeshDistance(int shellIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshDistance = value;
        }

        public static void SetShellNumberOfMeshLinesX(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.NumberOfMeshLinesX = value;
        }

        public static void SetShellNumberOfMeshLinesY(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.NumberOfMeshLinesY = value;
        }

        public static void SetShellMeshAtBeams(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshAtBeams = value;
        }

        public static void SetShellMeshAtWallEdges(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshAtWallEdges = value;
        }

        public static void SetShellMeshAtGrids(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.MeshAtGrids = value;
        }

        public static void SetShellFurtherMesh(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.FurtherMesh = value;
        }

        public static void SetShellFurtherMeshVal(int shellIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.FurtherMeshValue = value;
        }

        public static void SetShellAutoEdgeConstraints(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellMesh(s);
            s.Mesh.AutoEdgeConstraints = value;
        }

        /// <summary>
        /// These scalar setters write directly on the shell and need no sub-object. An unknown
        /// index is ignored.
        /// </summary>
        public static void SetShellDX(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.DX = value;
        }

        public static void SetShellDY(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.DY = value;
        }

        public static void SetShellDZ(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.DZ = value;
        }

        public static void SetShellRibsD1(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.RibsD1 = value;
        }

        public static void SetShellRibsD2(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.RibsD2 = value;
        }

        public static void SetShellRotateAngle(int shellIndex, double value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.RotationAngle = value;
        }

        /// <summary>
        /// The perimeter lives on Geometry, which is created first if absent.
        /// </summary>
        public static void SetShellPerimeter(int shellIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellGeometry(s);
            s.Geometry.Perimeter = value;
        }

        public static void SetShellGroup(int shellIndex, int value)
        {
            if (TryGetShell(shellIndex, out StructuralShellElement s))
                s.GroupIndex = value;
        }

        /// <summary>
        /// The render-cache setters create the cache on demand and write a single field into it.
        /// </summary>
        public static void SetShellShapeAtElevation(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellRenderCache(s);
            s.RenderCache.ShapeAtElevation = value;
        }

        public static void SetShellAllPointAtElevation(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellRenderCache(s);
            s.RenderCache.AllPointAtElevation = value;
        }

        /// <summary>
        /// This sets only the PointCount value on the plan. No array is resized here.
        /// </summary>
        public static void SetShellShapePointNumber(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            EnsureShellRenderCache(s);
            s.RenderCache.Plan.PointCount = value;
        }

        /// <summary>
        /// Axis slots are 1-based. An axisIndex of 0 or below, or one at or past the array length,
        /// is ignored and the array is not grown.
        /// </summary>
        public static void SetShellAxisX13d(int shellIndex, int axisIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || axisIndex < 1) return;
            EnsureShellRenderCache(s);
            if (axisIndex < s.RenderCache.Axis3D.AxisX1.Length)
                s.RenderCache.Axis3D.AxisX1[axisIndex] = value;
        }

        public static void SetShellAxisY13d(int shellIndex, int axisIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || axisIndex < 1) return;
            EnsureShellRenderCache(s);
            if (axisIndex < s.RenderCache.Axis3D.AxisY1.Length)
                s.RenderCache.Axis3D.AxisY1[axisIndex] = value;
        }

        public static void SetShellAxisX23d(int shellIndex, int axisIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || axisIndex < 1) return;
            EnsureShellRenderCache(s);
            if (axisIndex < s.RenderCache.Axis3D.AxisX2.Length)
                s.RenderCache.Axis3D.AxisX2[axisIndex] = value;
        }

        public static void SetShellAxisY23d(int shellIndex, int axisIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || axisIndex < 1) return;
            EnsureShellRenderCache(s);
            if (axisIndex < s.RenderCache.Axis3D.AxisY2.Length)
                s.RenderCache.Axis3D.AxisY2[axisIndex] = value;
        }

        /// <summary>
        /// The load list is resized in ShellStoreAccess to exactly the given count. Readers call
        /// this before setting individual loads.
        /// </summary>
        public static void SetShellLoadNumber(int shellIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s)) return;
            // A negative count is clamped so a bad file value gives an empty load list. For
            // example, -2 becomes 0.
            if (value < 0) value = 0;
            ShellStoreAccess.ResizeLoads(s, value);
        }

        /// <summary>
        /// The load-field setters reject an unknown shell or a loadIndex below 1 here. The 1-based
        /// index is passed on unchanged to ShellStoreAccess.
        /// </summary>
        public static void SetShellLoadType(int shellIndex, int loadIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadType(s, loadIndex, value);
        }

        public static void SetShellLoadUniform(int shellIndex, int loadIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadUniform(s, loadIndex, value);
        }

        public static void SetShellLoadDirection(int shellIndex, int loadIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadDirection(s, loadIndex, value);
        }

        public static void SetShellLoadPattern(int shellIndex, int loadIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadPattern(s, loadIndex, value);
        }

        public static void SetShellLoadA(int shellIndex, int loadIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadA(s, loadIndex, value);
        }

        public static void SetShellLoadB(int shellIndex, int loadIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadB(s, loadIndex, value);
        }

        public static void SetShellLoadC(int shellIndex, int loadIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadC(s, loadIndex, value);
        }

        public static void SetShellLoadD(int shellIndex, int loadIndex, double value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadD(s, loadIndex, value);
        }

        public static void SetShellLoadRestriction(int shellIndex, int loadIndex, int value)
        {
            if (!TryGetShell(shellIndex, out StructuralShellElement s) || loadIndex < 1) return;
            ShellStoreAccess.SetShellLoadRestriction(s, loadIndex, value);
        }

        #endregion

        /// <summary>
        /// Resets the static frame pushback line to null.
        /// </summary>
        public static void ClearFrameAmsfPushback()
        {
            _frameAmsfPushbackLine = null;
        }
    }
}
