/*
 * Pastes a saved architectural block into the open drawing. It reads a plain text file holding one
 * value per line, moves every stored position so that the block's saved base point lands on the
 * given end point, and appends the shapes after the existing ones in the main form's object
 * arrays. The shape kinds are read in a fixed order (lines, circles, arcs, ellipses, elliptical
 * arcs, texts, dimensions, regions), and each section starts with its count, so every section must
 * consume exactly its own fields for the reader to stay aligned. The Myglobals counters and
 * PolyLineObject.Number are raised as items are added, and polyline ids stored in the file are
 * renumbered to fresh values above the current PolyLineObject.Number. After reading, the drawing
 * is flagged as changed, MakeTempFilesArch and SetIDValues run, and the 2D, elevation and 3D views
 * are rendered in that order.
 */
using MIBEZO.Properties;

using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using ETABSv1;

using LibTessDotNet;

using NetTopologySuite.Geometries;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
#pragma warning disable CA1416 // Validate platform compatibility
    public partial class ElementsBlocks
    {
        /// <summary>
        /// endX, endY and endZ give where the block's saved base point is placed. Every stored
        /// position is moved by the same offset, while diameters, angles, sizes and other
        /// non-position values are copied unchanged.
        /// </summary>
        public static void PasteArchBlock(int hala, double endX, double endY, double endZ)
        {
            // Used only at the end, to re-render the three views after the pasted objects are in
            // place.
            DROWcls preform3D = new DROWcls();
            // The returned Form is cast to MainForm at every access, because the object arrays
            // being filled live on MainForm.
            System.Windows.Forms.Form preform = MainForm.TryGetMainForm();
            // read blockfile to insert
            string ffile = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + @"/Blocks/FileToCopyArch/"));
            // Directory.GetParent drops the trailing separator of the folder-style path, so ffile
            // names the entry FileToCopyArch inside Blocks, and that entry is opened as a text
            // file.
            StreamReader oku = new StreamReader(ffile);

            // The first three lines are the block's saved base point. ReadLine returns null past
            // the end of the file and Convert turns null into 0, so a short file yields zeros
            // rather than an error. A non-numeric line throws FormatException, and parsing uses
            // the current culture's decimal separator.
            double prevLineX = Convert.ToDouble(oku.ReadLine());
            double prevLineY = Convert.ToDouble(oku.ReadLine());
            double prevLineZ = Convert.ToDouble(oku.ReadLine());

            // Offset added to every stored position. Example: a base point of (10, 5, 0) pasted at
            // (110, 25, 0) gives an offset of (100, 20, 0), so a stored endpoint (12, 7, 0)
            // becomes (112, 27, 0).
            double differenceX = endX - prevLineX;
            double differenceY = endY - prevLineY;
            double differenceZ = endZ - prevLineZ;


            //Lines
            int TempLineObjectNumber = Myglobals.LineObjectNumber;
            // Line count, followed by 14 lines per line record: two endpoints, reinforcement flag,
            // polyline id, closed flag, block, layer, color, width and style.
            int TempLineNumber = Convert.ToInt32(oku.ReadLine());
            // The counter is raised before the loop, so the loop fills the new slots old+1 through
            // new in the 1-based array. Example: with 20 existing lines and 5 in the file, slots
            // 21 to 25 are written.
            Myglobals.LineObjectNumber = Myglobals.LineObjectNumber + TempLineNumber;

            int tempPolylineObjectNum = 0;
            int allPolylineObjReal = 0;
            // Parallel 1-based tables used for renumbering. tempPolylineObject[j] holds a polyline
            // id as stored in the file, and PolylineObjectRealNumber[j] holds the new id given to
            // it. Index 0 is never used, so the tables hold at most 999 distinct ids.
            int[] PolylineObjectRealNumber = new int[1000];
            int[] tempPolylineObject = new int[1000];

            // Snapshot of the polyline count taken before pasting. New ids are firstPolylineNum +
            // 1, + 2 and so on, in the order each distinct file id is first met.
            int firstPolylineNum = PolyLineObject.Number;

            for (int i = TempLineObjectNumber + 1; i <= Myglobals.LineObjectNumber; i++)
            {
                LineObjects LineObj1 = new LineObjects();
                ((MainForm)preform).LineObject[i] = LineObj1;
                ((MainForm)preform).LineObject[i].Selected = 0;
                ((MainForm)preform).LineObject[i].X1Real = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).LineObject[i].Y1Real = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).LineObject[i].Z1Real = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).LineObject[i].X2Real = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).LineObject[i].Y2Real = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).LineObject[i].Z2Real = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).LineObject[i].InReinforcementLine = Convert.ToInt32(oku.ReadLine());
                // The stored id is looked up by a linear search over the ids already met, so every
                // line that shared a polyline in the file shares the same new id. Here an id of 0
                // is remapped like any other value.
                tempPolylineObjectNum = Convert.ToInt32(oku.ReadLine());
                bool polylineFound = false;
                for (int j = 1; j <= allPolylineObjReal; j++)
                {
                    if (tempPolylineObjectNum ==
                        tempPolylineObject[j])
                    {
                        ((MainForm)preform).LineObject[i].InPolyLine =
                            PolylineObjectRealNumber[
                                j];
                        polylineFound = true;
                        break;
                    }
                }

                // First time this file id appears, so it gets the next fresh number. Example: with
                // firstPolylineNum 40, file ids 7, 7, 3 become 41, 41, 42.
                if (!polylineFound)
                {
                    allPolylineObjReal++;
                    tempPolylineObject[allPolylineObjReal] = tempPolylineObjectNum;
                    PolylineObjectRealNumber[allPolylineObjReal] = firstPolylineNum + allPolylineObjReal;
                    ((MainForm)preform).LineObject[i].InPolyLine =
                        PolylineObjectRealNumber[allPolylineObjReal];
                }

                ((MainForm)preform).LineObject[i].InClosedPolyLine = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).LineObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).LineObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).LineObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).LineObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).LineObject[i].Style = Convert.ToInt32(oku.ReadLine());
            }

            // This runs after every line has been read. The arc loop below raises it again for
            // any polyline id that only arcs carry.
            PolyLineObject.Number = firstPolylineNum + allPolylineObjReal;

            //Circles
            int tempCircleObjectNumber = Myglobals.CircleObjectNumber;
            // Circle count, followed by 11 lines per circle. Only the centre is moved by the
            // offset.
            int tempCircleNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.CircleObjectNumber = Myglobals.CircleObjectNumber + tempCircleNumber;
            for (int i = tempCircleObjectNumber + 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                // Diameter is read without the offset because it is a size, not a position.
                CircleObjects CircleObj1 = new CircleObjects();
                ((MainForm)preform).CircleObject[i] = CircleObj1;
                ((MainForm)preform).CircleObject[i].Selected = 0;
                ((MainForm)preform).CircleObject[i].XReal = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).CircleObject[i].YReal = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).CircleObject[i].ZReal = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).CircleObject[i].Diameter = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).CircleObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).CircleObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).CircleObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).CircleObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).CircleObject[i].Style = Convert.ToInt32(oku.ReadLine());
            }

            //Arcs
            int tempArchObjectNumber = Myglobals.ArchObjectNumber;
            // Arcs map their InPolyLine value through the same remapping used for lines. An arc
            // in no polyline (0) stays at 0.
            int tempArchNumber = Convert.ToInt32(oku.ReadLine());
            // Arc count, followed by 14 lines per arc. The stored polyline id sits between InBlock
            // and InLayer, and the fields after it must be read in this order.
            Myglobals.ArchObjectNumber = Myglobals.ArchObjectNumber + tempArchNumber;
            for (int i = tempArchObjectNumber + 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                ArchObjects ArchObj1 = new ArchObjects();
                ((MainForm)preform).ArchObject[i] = ArchObj1;
                ((MainForm)preform).ArchObject[i].Selected = 0;
                ((MainForm)preform).ArchObject[i].XReal = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).ArchObject[i].YReal = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).ArchObject[i].ZReal = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).ArchObject[i].Diameter = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].Angle1 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].Angle2 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                // The stored id is looked up in the table built by the line loop and by earlier
                // arcs, so an arc joins the same new polyline as the lines that shared its id in
                // the file.
                int archPolylineNum = Convert.ToInt32(oku.ReadLine());
                int archPolylineReal = 0;
                // The archPolylineNum != 0 condition skips the search altogether for an arc in no
                // polyline.
                for (int j = 1; j <= allPolylineObjReal && archPolylineNum != 0; j++)
                {
                    if (tempPolylineObject[j] == archPolylineNum)
                    {
                        archPolylineReal = PolylineObjectRealNumber[j];
                        break;
                    }
                }

                // A nonzero id not found in the table is added as a new entry.
                // PolyLineObject.Number is raised here right away, because the update after the
                // line loop has already run and would not count this id.
                if (archPolylineReal == 0 && archPolylineNum != 0)
                {
                    allPolylineObjReal++;
                    tempPolylineObject[allPolylineObjReal] = archPolylineNum;
                    PolylineObjectRealNumber[allPolylineObjReal] = firstPolylineNum + allPolylineObjReal;
                    archPolylineReal = PolylineObjectRealNumber[allPolylineObjReal];
                    PolyLineObject.Number = firstPolylineNum + allPolylineObjReal;
                }

                ((MainForm)preform).ArchObject[i].InPolyLine = archPolylineReal;
                ((MainForm)preform).ArchObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].Style = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchObject[i].InReinforcementLine =
                    Convert.ToInt32(oku.ReadLine());
            }

            //Ellipses
            int tempEllipseObjectNumber = Myglobals.EllipseObjectNumber;
            // Ellipse count, followed by 12 lines per ellipse: centre, two diameters, rotation,
            // block, layer, color, width and style.
            int tempEllipseNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.EllipseObjectNumber = Myglobals.EllipseObjectNumber + tempEllipseNumber;
            for (int i = tempEllipseObjectNumber + 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                EllipseObjects EllipseObj1 = new EllipseObjects();
                ((MainForm)preform).EllipseObject[i] = EllipseObj1;
                ((MainForm)preform).EllipseObject[i].Selected = 0;
                ((MainForm)preform).EllipseObject[i].XReal = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).EllipseObject[i].YReal = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).EllipseObject[i].ZReal = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).EllipseObject[i].Diameter1 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].Diameter2 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].RotatedAngle = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).EllipseObject[i].Style = Convert.ToInt32(oku.ReadLine());
            }

            //Archs-ellipses
            int tempArchEllipseObjectNumber = Myglobals.ArchEllipseObjectNumber;
            // Elliptical-arc count, followed by 19 lines each. The centre gets the full offset,
            // while the two extra points have only X and Y, so they get only the X and Y offsets.
            int tempArchEllipseNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.ArchEllipseObjectNumber = Myglobals.ArchEllipseObjectNumber + tempArchEllipseNumber;
            for (int i = tempArchEllipseObjectNumber + 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                ArchEllipseObjects ArchEllipseObj1 = new ArchEllipseObjects();
                ((MainForm)preform).ArchEllipseObject[i] = ArchEllipseObj1;
                ((MainForm)preform).ArchEllipseObject[i].Selected = 0;
                ((MainForm)preform).ArchEllipseObject[i].XReal = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).ArchEllipseObject[i].YReal = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).ArchEllipseObject[i].ZReal = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).ArchEllipseObject[i].Point1XReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).ArchEllipseObject[i].Point1YReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).ArchEllipseObject[i].Point2XReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).ArchEllipseObject[i].Point2YReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).ArchEllipseObject[i].Diameter1 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Diameter2 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].RotatedAngle = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Angle1 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Angle2 = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).ArchEllipseObject[i].Style = Convert.ToInt32(oku.ReadLine());
            }

            //Text
            int tempTextObjectNumber = Myglobals.TextObjectNumber;
            // Text count, followed by 13 lines per text. Val, Color and FontName are kept as raw
            // strings, and only the anchor position is moved.
            int tempTextNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.TextObjectNumber = Myglobals.TextObjectNumber + tempTextNumber;
            for (int i = tempTextObjectNumber + 1; i <= Myglobals.TextObjectNumber; i++)
            {
                TextObjects TextObj1 = new TextObjects();
                ((MainForm)preform).TextObject[i] = TextObj1;
                ((MainForm)preform).TextObject[i].Selected = 0;
                ((MainForm)preform).TextObject[i].XReal = Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).TextObject[i].YReal = Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).TextObject[i].ZReal = Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).TextObject[i].Val = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).TextObject[i].Size = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).TextObject[i].Width = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).TextObject[i].Height = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).TextObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).TextObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).TextObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).TextObject[i].Style = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).TextObject[i].FontName = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).TextObject[i].RotatedAngle = Convert.ToDouble(oku.ReadLine());
            }

            //Dimensions
            int tempDimensionObjectNumber = Myglobals.DimensionObjectNumber;
            // Dimension count. Each record has a variable length, made of the stored number of
            // lines followed by fields that depend on that number.
            int tempDimensionNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.DimensionObjectNumber = Myglobals.DimensionObjectNumber + tempDimensionNumber;
            for (int i = tempDimensionObjectNumber + 1; i <= Myglobals.DimensionObjectNumber; i++)
            {
                DimensionObjects DimensionObj1 = new DimensionObjects();
                ((MainForm)preform).DimensionObject[i] = DimensionObj1;
                ((MainForm)preform).DimensionObject[i].Selected = 0;
                ((MainForm)preform).DimensionObject[i].LineNumber = Convert.ToInt32(oku.ReadLine());
                // Reads LineNumber groups of six coordinates into the 1-based coordinate arrays of
                // the dimension. Then come the text position (moved by the offset) and seven plain
                // fields. Example: LineNumber 2 gives 12 coordinate lines and a record of 1 + 12 +
                // 3 + 7 = 23 lines.
                for (int j = 1; j <= ((MainForm)preform).DimensionObject[i].LineNumber; j++)
                {
                    ((MainForm)preform).DimensionObject[i].X1Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceX;
                    ((MainForm)preform).DimensionObject[i].Y1Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceY;
                    ((MainForm)preform).DimensionObject[i].Z1Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceZ;
                    ((MainForm)preform).DimensionObject[i].X2Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceX;
                    ((MainForm)preform).DimensionObject[i].Y2Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceY;
                    ((MainForm)preform).DimensionObject[i].Z2Real[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceZ;
                }

                ((MainForm)preform).DimensionObject[i].TextXReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceX;
                ((MainForm)preform).DimensionObject[i].TextYReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceY;
                ((MainForm)preform).DimensionObject[i].TextZReal =
                    Convert.ToDouble(oku.ReadLine()) + differenceZ;
                ((MainForm)preform).DimensionObject[i].Val = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].Position = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].TextSize = Convert.ToDouble(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].Color = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).DimensionObject[i].Type = Convert.ToInt32(oku.ReadLine());
            }

            //Regions-objects
            int tempRegionObjectNumber = Myglobals.RegionObjectNumber;
            // Region count. Like dimensions, each region is variable length, starting with its
            // point count.
            int tempRegionNumber = Convert.ToInt32(oku.ReadLine());
            Myglobals.RegionObjectNumber = Myglobals.RegionObjectNumber + tempRegionNumber;
            for (int i = tempRegionObjectNumber + 1; i <= Myglobals.RegionObjectNumber; i++)
            {
                RegionObjects RegionObj1 = new RegionObjects();
                ((MainForm)preform).RegionObject[i] = RegionObj1;
                ((MainForm)preform).RegionObject[i].Selected = 0;
                ((MainForm)preform).RegionObject[i].PointNumbers = Convert.ToInt32(oku.ReadLine());
                // Each boundary point takes three lines and is moved by the offset. The eight fill
                // and ownership fields follow it. Example: a 4-point region uses 1 + 12 + 8 = 21
                // lines.
                for (int j = 1; j <= ((MainForm)preform).RegionObject[i].PointNumbers; j++)
                {
                    ((MainForm)preform).RegionObject[i].XReal[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceX;
                    ((MainForm)preform).RegionObject[i].YReal[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceY;
                    ((MainForm)preform).RegionObject[i].ZReal[j] =
                        Convert.ToDouble(oku.ReadLine()) + differenceZ;
                }

                ((MainForm)preform).RegionObject[i].InLayer = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].InBlock = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].ForeColor = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].BackColor = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].Transparency = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].HatchType = Convert.ToInt32(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].HatchName = Convert.ToString(oku.ReadLine());
                ((MainForm)preform).RegionObject[i].Type = Convert.ToInt32(oku.ReadLine());
            }

            // Closed only on this normal path, since the reader is not wrapped in a using block.
            oku.Close();
            // Flags the drawing as modified once every section has been read.
            Myglobals.TheFileIsChanged = 1;

            ((MainForm)preform).MakeTempFilesArch(true);
            ((MainForm)preform).SetIDValues();
            
            // The views are rendered only after MakeTempFilesArch and SetIDValues have run on the
            // enlarged arrays.
            preform3D.Render2d();
            preform3D.Renderelev();
            preform3D.Render3d();
        }
    }
#pragma warning restore CA1416 // Validate platform compatibility
}
