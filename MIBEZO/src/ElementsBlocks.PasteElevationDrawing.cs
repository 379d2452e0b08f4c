/*
 * Reads a text file that holds a copied group of elevation drawing objects and appends those
 * objects to the main form's object arrays, shifting every stored position by the gap between the
 * file's base point and the chosen paste point. The file is read strictly line by line in one
 * fixed section order (lines, circles, ArchObjectsE, ellipses, ArchEllipseObjectsE, texts,
 * dimensions, regions), and each section is a count followed by that many records, so reader and
 * writer must agree field for field. Each section raises a Myglobals counter before its array
 * slots are filled. After the last section the form writes its files and sets IDs, and all three
 * views are redrawn. Two helpers sit alongside: one discards a frame block record with counted
 * sub-lists from a reader, and the other shifts a shell's X and Y mesh lines through
 * StructuralModelAnalysisBridge.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Core.Model;
namespace MIBEZO
{
    public partial class ElementsBlocks
    {
        /// <summary>
        /// Pastes the stored block only when the file was saved from the elevation that is now
        /// selected. The paste point endX, endY, endZ becomes where the file's base point lands,
        /// and every coordinate moves by that same offset, while sizes, angles and attributes are
        /// copied unchanged.
        /// </summary>
        public static void PasteArchBlockE(int hala, double endX, double endY, double endZ)
        {
            // The renderer is used only at the end, to redraw once the pasted objects are in
            // place.
            DROWcls DROW = new DROWcls();
            // Every object array lives on this form and is reached by casting it to MainForm at
            // each use.
            System.Windows.Forms.Form theApp = MainForm.TryGetMainForm();
            // The path ends in a separator, so its parent is the same path without that separator,
            // and the reader therefore opens FileToCopyArchE itself as a file under Blocks.
            string DirName = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopyArchE/"));
            StreamReader SW = new StreamReader(DirName);
            // The first line records the elevation the objects were copied from. A mismatch with
            // Myglobals.Selectedelev closes the file and returns with no state changed.
            int StoryNumberInFile = Convert.ToInt32(SW.ReadLine()); ;
            if (StoryNumberInFile != Myglobals.Selectedelev)
            {
                SW.Close();
            }
            else
            {
                // The next three lines are the base point that was picked when the block was
                // copied.
                double BaseX = Convert.ToDouble(SW.ReadLine());
                double BaseY = Convert.ToDouble(SW.ReadLine());
                double BaseZ = Convert.ToDouble(SW.ReadLine());
                // This translation is applied to every position read below. For example, a base of
                // (10, 0, 5) pasted at (25, 3, 5) gives offsets (15, 3, 0), so a stored endpoint
                // at X 12 lands at X 27.
                double DiffX = endX - BaseX;
                double DiffY = endY - BaseY;
                double DiffZ = endZ - BaseZ;
                // Each section starts with a record count. The global counter is raised first, and
                // the loop then fills the new 1-based slots after the old last index, so with 40
                // existing lines and a count of 3 the pasted lines occupy indices 41 to 43.
                int FirstNumber = Myglobals.LineObjectNumberE;
                int NewNumber = Convert.ToInt32(SW.ReadLine());
                Myglobals.LineObjectNumberE += NewNumber;
                // The loop bound is the already raised counter, so the loop runs NewNumber times;
                // a count of 0 adds nothing and leaves the counter as it was.
                for (int i = FirstNumber + 1; i <= Myglobals.LineObjectNumberE; i++)
                {
                    // Fields are read in exactly the order the file lists them. Selected is
                    // cleared so pasted objects start unselected, and only the two endpoints
                    // receive the offset.
                    LineObjectsE CurrentLineObjectE = new LineObjectsE();
                    ((MainForm)(theApp)).LineObjectE[i] = CurrentLineObjectE;
                    ((MainForm)(theApp)).LineObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).LineObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].X1Real = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).LineObjectE[i].Y1Real = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).LineObjectE[i].Z1Real = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).LineObjectE[i].X2Real = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).LineObjectE[i].Y2Real = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).LineObjectE[i].Z2Real = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).LineObjectE[i].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].InPolyLine = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].InClosedPolyLine = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).LineObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                }
                // Circles follow the same count-then-records pattern. Only the centre is shifted,
                // while Diameter stays as stored.
                int FirstNumber2 = Myglobals.CircleObjectNumberE;
                int NewNumber2 = Convert.ToInt32(SW.ReadLine());
                Myglobals.CircleObjectNumberE += NewNumber2;
                for (int i = FirstNumber2 + 1; i <= Myglobals.CircleObjectNumberE; i++)
                {
                    CircleObjectsE CurrentCircleObjectE = new CircleObjectsE();
                    ((MainForm)(theApp)).CircleObjectE[i] = CurrentCircleObjectE;
                    ((MainForm)(theApp)).CircleObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).CircleObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).CircleObjectE[i].YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).CircleObjectE[i].ZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).CircleObjectE[i].Diameter = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).CircleObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                }
                // ArchObjectsE records add two angles and a reinforcement-line value to the circle
                // fields. The angles and Diameter are not offset because a pure translation leaves
                // them unchanged.
                int FirstNumber3 = Myglobals.ArchObjectNumberE;
                int NewNumber3 = Convert.ToInt32(SW.ReadLine());
                Myglobals.ArchObjectNumberE += NewNumber3;
                for (int i = FirstNumber3 + 1; i <= Myglobals.ArchObjectNumberE; i++)
                {
                    ArchObjectsE CurrentCircleObjectE = new ArchObjectsE();
                    ((MainForm)(theApp)).ArchObjectE[i] = CurrentCircleObjectE;
                    ((MainForm)(theApp)).ArchObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).ArchObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).ArchObjectE[i].YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).ArchObjectE[i].ZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).ArchObjectE[i].Diameter = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].Angle1 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].Angle2 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].InPolyLine = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchObjectE[i].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
                }
                // Ellipse records carry two diameters and a rotation angle, all copied as they
                // are; only the centre moves.
                int FirstNumber4 = Myglobals.EllipseObjectNumberE;
                int NewNumber4 = Convert.ToInt32(SW.ReadLine());
                Myglobals.EllipseObjectNumberE += NewNumber4;
                for (int i = FirstNumber4 + 1; i <= Myglobals.EllipseObjectNumberE; i++)
                {
                    EllipseObjectsE CurrentEllipseObjectE = new EllipseObjectsE();
                    ((MainForm)(theApp)).EllipseObjectE[i] = CurrentEllipseObjectE;
                    ((MainForm)(theApp)).EllipseObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).EllipseObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).EllipseObjectE[i].YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).EllipseObjectE[i].ZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).EllipseObjectE[i].Diameter1 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].Diameter2 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).EllipseObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                }
                // ArchEllipseObjectsE records carry a centre plus two extra points. The centre
                // gets all three offsets, but the two points store only X and Y, so they receive
                // DiffX and DiffY and no Z shift.
                int FirstNumber5 = Myglobals.ArchEllipseObjectNumberE;
                int NewNumber5 = Convert.ToInt32(SW.ReadLine());
                Myglobals.ArchEllipseObjectNumberE += NewNumber5;
                for (int i = FirstNumber5 + 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
                {
                    ArchEllipseObjectsE CurrentEllipseObjectE = new ArchEllipseObjectsE();
                    ((MainForm)(theApp)).ArchEllipseObjectE[i] = CurrentEllipseObjectE;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].ZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Point1XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Point1YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Point2XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Point2YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Diameter1 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Diameter2 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Angle1 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Angle2 = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).ArchEllipseObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                }
                // Text records keep their string, size, font and rotation, and only the insertion
                // point moves. Width and Height are read here as integers, not doubles.
                int FirstNumber6 = Myglobals.TextObjectNumberE;
                int NewNumber6 = Convert.ToInt32(SW.ReadLine());
                Myglobals.TextObjectNumberE += NewNumber6;
                for (int i = FirstNumber6 + 1; i <= Myglobals.TextObjectNumberE; i++)
                {
                    TextObjectsE CurrentTextObjectE = new TextObjectsE();
                    ((MainForm)(theApp)).TextObjectE[i] = CurrentTextObjectE;
                    ((MainForm)(theApp)).TextObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).TextObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].XReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).TextObjectE[i].YReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).TextObjectE[i].ZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).TextObjectE[i].Val = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].Size = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].Width = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].Height = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].Style = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].FontName = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).TextObjectE[i].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                }
                // Dimension records vary in length: after AtElevation comes LineNumber, then six
                // coordinates per sub-line, so the number of lines consumed depends on that stored
                // count.
                int FirstNumber7 = Myglobals.DimensionObjectNumberE;
                int NewNumber7 = Convert.ToInt32(SW.ReadLine());
                Myglobals.DimensionObjectNumberE += NewNumber7;
                for (int i = FirstNumber7 + 1; i <= Myglobals.DimensionObjectNumberE; i++)
                {
                    DimensionObjectsE CurrentDimensionObjectE = new DimensionObjectsE();
                    ((MainForm)(theApp)).DimensionObjectE[i] = CurrentDimensionObjectE;
                    ((MainForm)(theApp)).DimensionObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).DimensionObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].LineNumber = Convert.ToInt32(SW.ReadLine());
                    // Sub-lines are stored in 1-based slots of the per-object arrays, and each
                    // endpoint is shifted like a plain line. A LineNumber of 0 skips straight to
                    // the text position.
                    for (int j = 1; j <= ((MainForm)(theApp)).DimensionObjectE[i].LineNumber; j++)
                    {
                        ((MainForm)(theApp)).DimensionObjectE[i].X1Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffX;
                        ((MainForm)(theApp)).DimensionObjectE[i].Y1Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffY;
                        ((MainForm)(theApp)).DimensionObjectE[i].Z1Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                        ((MainForm)(theApp)).DimensionObjectE[i].X2Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffX;
                        ((MainForm)(theApp)).DimensionObjectE[i].Y2Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffY;
                        ((MainForm)(theApp)).DimensionObjectE[i].Z2Real[j] = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    }
                    ((MainForm)(theApp)).DimensionObjectE[i].TextXReal = Convert.ToDouble(SW.ReadLine()) + DiffX;
                    ((MainForm)(theApp)).DimensionObjectE[i].TextYReal = Convert.ToDouble(SW.ReadLine()) + DiffY;
                    ((MainForm)(theApp)).DimensionObjectE[i].TextZReal = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    ((MainForm)(theApp)).DimensionObjectE[i].Val = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].Position = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].TextSize = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].Color = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).DimensionObjectE[i].Type = Convert.ToInt32(SW.ReadLine());
                }
                // Region records also vary in length: a vertex count, three coordinates per
                // vertex, then the fill attributes.
                int FirstNumber8 = Myglobals.RegionObjectNumberE;
                int NewNumber8 = Convert.ToInt32(SW.ReadLine());
                Myglobals.RegionObjectNumberE += NewNumber8;
                for (int i = FirstNumber8 + 1; i <= Myglobals.RegionObjectNumberE; i++)
                {
                    RegionObjectsE CurrentRegionObjectE = new RegionObjectsE();
                    ((MainForm)(theApp)).RegionObjectE[i] = CurrentRegionObjectE;
                    ((MainForm)(theApp)).RegionObjectE[i].Selected = 0;
                    ((MainForm)(theApp)).RegionObjectE[i].AtElevation = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].PointNumbers = Convert.ToInt32(SW.ReadLine());
                    // Vertices go into 1-based slots. After them the file lists InLayer before
                    // InBlock, the reverse of the other sections, and the reads keep that order.
                    for (int j = 1; j <= ((MainForm)(theApp)).RegionObjectE[i].PointNumbers; j++)
                    {
                        ((MainForm)(theApp)).RegionObjectE[i].XReal[j] = Convert.ToDouble(SW.ReadLine()) + DiffX;
                        ((MainForm)(theApp)).RegionObjectE[i].YReal[j] = Convert.ToDouble(SW.ReadLine()) + DiffY;
                        ((MainForm)(theApp)).RegionObjectE[i].ZReal[j] = Convert.ToDouble(SW.ReadLine()) + DiffZ;
                    }
                    ((MainForm)(theApp)).RegionObjectE[i].InLayer = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].InBlock = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].ForeColor = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].BackColor = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].Transparency = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].HatchType = Convert.ToInt32(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].HatchName = Convert.ToString(SW.ReadLine());
                    ((MainForm)(theApp)).RegionObjectE[i].Type = Convert.ToInt32(SW.ReadLine());
                }
                // The file is closed only after the last section, so all eight counts and their
                // records must be present in this order.
                SW.Close();
                // Once the whole block is in the arrays, this marks the drawing as changed, then
                // has the form write its temporary files and set ID values, in that order.
                Myglobals.TheFileIsChanged = 1;
                ((MainForm)(theApp)).MakeTempFilesArchE(true);
                ((MainForm)(theApp)).SetIDValuesE();
                // Redraws the 2D, elevation and 3D views so the pasted objects appear in each.
                DROW.Render2d();
                DROW.Renderelev();
                DROW.Render3d();
            }
        }

        /// <summary>
        /// Advances a reader past one frame block record without keeping any value. The caller must
        /// place the reader at the start of the record body, and afterwards it stands on the line
        /// that follows the record. The layout is 30 fixed lines, a count n with 12 lines per
        /// entry, a count n2 with 6 lines per entry, and 14 closing lines.
        /// </summary>
        private static void SkipFrameBlockRecordBody(StreamReader SW)
        {
            // The first eleven fixed lines are read one by one, then 12 and 7 more by loops, for
            // 30 in total before the first count.
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            SW.ReadLine();
            for (int i = 0; i < 12; i++) SW.ReadLine();
            for (int i = 0; i < 7; i++) SW.ReadLine();
            // Each count must parse as an integer, and an end-of-stream null reads as 0, so its
            // loop is skipped. For example, n = 2 and n2 = 3 consume 30 + 1 + 24 + 1 + 18 + 14 =
            // 88 lines.
            int n = Convert.ToInt32(SW.ReadLine());
            for (int i = 1; i <= n; i++)
            {
                for (int k = 0; k < 12; k++) SW.ReadLine();
            }
            // This is the second counted list, with six lines per entry.
            int n2 = Convert.ToInt32(SW.ReadLine());
            for (int i = 1; i <= n2; i++)
            {
                for (int k = 0; k < 6; k++) SW.ReadLine();
            }
            // Fourteen trailing lines complete the record, leaving the reader on the next record's
            // first line.
            for (int k = 0; k < 14; k++) SW.ReadLine();
        }

        /// <summary>
        /// Moves every X and Y mesh line of one shell by the given offsets in place. It reads each
        /// endpoint coordinate from StructuralModelAnalysisBridge and writes back the sum.
        /// </summary>
        private static void OffsetShellMeshLinesInPlace(int shellIndex, double dX, double dY, double dZ)
        {
            // Offsets that are all within 1e-12 of zero leave the mesh untouched and skip the
            // bridge calls entirely.
            if (Math.Abs(dX) <= 1e-12 && Math.Abs(dY) <= 1e-12 && Math.Abs(dZ) <= 1e-12)
                return;

            // X mesh lines are indexed from 1 up to the shell's count, and both endpoints get the
            // full offset. For dX = 2, an x1 of 5 becomes 7, and the line keeps its length and
            // direction.
            int nX = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex);
            for (int k = 1; k <= nX; k++)
            {
                StructuralModelAnalysisBridge.SetShellMeshLineXx1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXx1(shellIndex, k) + dX);
                StructuralModelAnalysisBridge.SetShellMeshLineXy1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXy1(shellIndex, k) + dY);
                StructuralModelAnalysisBridge.SetShellMeshLineXz1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXz1(shellIndex, k) + dZ);
                StructuralModelAnalysisBridge.SetShellMeshLineXx2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXx2(shellIndex, k) + dX);
                StructuralModelAnalysisBridge.SetShellMeshLineXy2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXy2(shellIndex, k) + dY);
                StructuralModelAnalysisBridge.SetShellMeshLineXz2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineXz2(shellIndex, k) + dZ);
            }
            // Y mesh lines are shifted the same way. A count of 0 for either direction simply
            // skips that loop.
            int nY = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex);
            for (int k = 1; k <= nY; k++)
            {
                StructuralModelAnalysisBridge.SetShellMeshLineYx1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYx1(shellIndex, k) + dX);
                StructuralModelAnalysisBridge.SetShellMeshLineYy1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYy1(shellIndex, k) + dY);
                StructuralModelAnalysisBridge.SetShellMeshLineYz1(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYz1(shellIndex, k) + dZ);
                StructuralModelAnalysisBridge.SetShellMeshLineYx2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYx2(shellIndex, k) + dX);
                StructuralModelAnalysisBridge.SetShellMeshLineYy2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYy2(shellIndex, k) + dY);
                StructuralModelAnalysisBridge.SetShellMeshLineYz2(shellIndex, k, StructuralModelAnalysisBridge.GetShellMeshLineYz2(shellIndex, k) + dZ);
            }
        }
    }
}
