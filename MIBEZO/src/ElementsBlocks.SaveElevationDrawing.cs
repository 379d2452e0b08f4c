/*
 * Copies the selected objects of eight collections held by the main form (LineObjectE,
 * CircleObjectE, ArchObjectE, EllipseObjectE, ArchEllipseObjectE, TextObjectE, DimensionObjectE,
 * RegionObjectE) into a text file under the application data folder, one value per line.
 * SaveArchBlockE first counts the selected entries in each 1-based collection and then records
 * their indices. It can then compute a reference point from the smallest X, Y and Z among the
 * selected geometry. Finally it writes a header and one counted section per collection. The layout
 * is purely positional, so a reader must take the sections and fields in exactly the order written
 * here. Nothing is written when no object of any kind is selected.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MIBEZO
{
    public partial class ElementsBlocks
    {
        /// <summary>
        /// Writes the current selection to the block file, and hala picks the origin. When hala is
        /// 0, the passed startX, startY and startZ are ignored and replaced by per-axis minimums of
        /// the selected geometry. Any other value writes the caller's point unchanged. The method
        /// reports nothing back. Its only effect is the file, which is replaced on each call that
        /// gets past the empty-selection check.
        /// </summary>
        public static void SaveArchBlockE(int hala, double startX, double startY, double startZ)
        {
            // The form is looked up once and cast to MainForm at each use. Every collection and
            // its Selected flag are read from this one instance, while the element counts that
            // bound the loops come from Myglobals.
            Form mform = MainForm.TryGetMainForm();

            // First pass, repeated for all eight collections: count the entries whose Selected
            // flag equals exactly 1, walking indices 1 through the matching Myglobals count, so
            // slot 0 of a collection is never read. Any other flag value counts as unselected.
            int BSelectedNumber = 0;
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                if (((MainForm)mform).LineObjectE[i].Selected == 1) BSelectedNumber++;
            }

            int CSelectedNumber = 0;
            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (((MainForm)mform).CircleObjectE[i].Selected == 1) CSelectedNumber++;
            }

            int ASelectedNumber = 0;
            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (((MainForm)mform).ArchObjectE[i].Selected == 1) ASelectedNumber++;
            }

            int EASelectedNumber = 0;
            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (((MainForm)mform).EllipseObjectE[i].Selected == 1) EASelectedNumber++;
            }

            int EArchASelectedNumber = 0;
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (((MainForm)mform).ArchEllipseObjectE[i].Selected == 1) EArchASelectedNumber++;
            }

            int TselectedNumber = 0;
            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (((MainForm)mform).TextObjectE[i].Selected == 1) TselectedNumber++;
            }

            int DselectedNumber = 0;
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                if (((MainForm)mform).DimensionObjectE[i].Selected == 1) DselectedNumber++;
            }

            int RselectedNumber = 0;
            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (((MainForm)mform).RegionObjectE[i].Selected == 1) RselectedNumber++;
            }

            // Returns early when all eight counts are zero, so no file is created or truncated and
            // an earlier copy on disk stays as it was. A selection in just one collection is
            // enough to continue, and every other collection then writes a count of 0.
            if (BSelectedNumber == 0 & CSelectedNumber == 0 & ASelectedNumber == 0 & EASelectedNumber == 0 &
                EArchASelectedNumber == 0 & TselectedNumber == 0 & DselectedNumber == 0 & RselectedNumber == 0) return;

            // Index arrays are sized count + 1 because they are filled from slot 1, matching the
            // 1-based collections. Slot 0 stays 0 and is never read, and a collection with nothing
            // selected gets a one-slot array.
            int[] BselectedLine = new int[BSelectedNumber + 1];
            int[] CselectedLine = new int[CSelectedNumber + 1];
            int[] AselectedLine = new int[ASelectedNumber + 1];
            int[] EAselectedLine = new int[EASelectedNumber + 1];
            int[] EArchAselectedLine = new int[EArchASelectedNumber + 1];
            int[] TselectedLine = new int[TselectedNumber + 1];
            int[] DselectedLine = new int[DselectedNumber + 1];
            int[] RselectedLine = new int[RselectedNumber + 1];

            // Second pass stores the collection index of each selected entry in ascending order.
            // Example: with five lines where entries 2, 4 and 5 are selected, BSelectedNumber is 3
            // and BselectedLine becomes {0, 2, 4, 5}. This pass relies on the Selected flags being
            // unchanged since counting; a flag turned on in between would push selectedNumber past
            // the end of the array.
            int selectedNumber = 0;
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                if (((MainForm)mform).LineObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    BselectedLine[selectedNumber] = i;
                }
            }

            // selectedNumber is reset before each collection so every index array is filled again
            // from slot 1.
            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (((MainForm)mform).CircleObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    CselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (((MainForm)mform).ArchObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    AselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (((MainForm)mform).EllipseObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    EAselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (((MainForm)mform).ArchEllipseObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    EArchAselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (((MainForm)mform).TextObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    TselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                if (((MainForm)mform).DimensionObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    DselectedLine[selectedNumber] = i;
                }
            }

            selectedNumber = 0;
            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (((MainForm)mform).RegionObjectE[i].Selected == 1)
                {
                    selectedNumber = selectedNumber + 1;
                    RselectedLine[selectedNumber] = i;
                }
            }

            // The reference point is computed here only when hala is 0. The running minimums start
            // at 1000000 on each axis, and every smaller coordinate found among selected entries
            // lowers them.
            if (hala == 0)
            {
                startX = 1000000;
                startY = 1000000;
                startZ = 1000000;

                // Lines contribute both endpoints. Example: a selected line from (2, 5, 0) to (7,
                // 1, 3) leaves startX at 2, startY at 1 and startZ at 0.
                for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
                {
                    if (((MainForm)mform).LineObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).LineObjectE[i].X1Real < startX) startX = ((MainForm)mform).LineObjectE[i].X1Real;
                        if (((MainForm)mform).LineObjectE[i].X2Real < startX) startX = ((MainForm)mform).LineObjectE[i].X2Real;
                        if (((MainForm)mform).LineObjectE[i].Y1Real < startY) startY = ((MainForm)mform).LineObjectE[i].Y1Real;
                        if (((MainForm)mform).LineObjectE[i].Y2Real < startY) startY = ((MainForm)mform).LineObjectE[i].Y2Real;
                        if (((MainForm)mform).LineObjectE[i].Z1Real < startZ) startZ = ((MainForm)mform).LineObjectE[i].Z1Real;
                        if (((MainForm)mform).LineObjectE[i].Z2Real < startZ) startZ = ((MainForm)mform).LineObjectE[i].Z2Real;
                    }
                }

                // Circles and the next four collections (ArchObjectE, EllipseObjectE,
                // ArchEllipseObjectE, TextObjectE) contribute only their single XReal, YReal,
                // ZReal point. Diameter, angle and size fields do not lower the minimums.
                // Continuing the example, a selected circle at (4, -2, 1) lowers startY to -2,
                // while X and Z stay at 2 and 0.
                for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
                {
                    if (((MainForm)mform).CircleObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).CircleObjectE[i].XReal < startX) startX = ((MainForm)mform).CircleObjectE[i].XReal;
                        if (((MainForm)mform).CircleObjectE[i].YReal < startY) startY = ((MainForm)mform).CircleObjectE[i].YReal;
                        if (((MainForm)mform).CircleObjectE[i].ZReal < startZ) startZ = ((MainForm)mform).CircleObjectE[i].ZReal;
                    }
                }

                for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
                {
                    if (((MainForm)mform).ArchObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).ArchObjectE[i].XReal < startX) startX = ((MainForm)mform).ArchObjectE[i].XReal;
                        if (((MainForm)mform).ArchObjectE[i].YReal < startY) startY = ((MainForm)mform).ArchObjectE[i].YReal;
                        if (((MainForm)mform).ArchObjectE[i].ZReal < startZ) startZ = ((MainForm)mform).ArchObjectE[i].ZReal;
                    }
                }

                for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
                {
                    if (((MainForm)mform).EllipseObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).EllipseObjectE[i].XReal < startX) startX = ((MainForm)mform).EllipseObjectE[i].XReal;
                        if (((MainForm)mform).EllipseObjectE[i].YReal < startY) startY = ((MainForm)mform).EllipseObjectE[i].YReal;
                        if (((MainForm)mform).EllipseObjectE[i].ZReal < startZ) startZ = ((MainForm)mform).EllipseObjectE[i].ZReal;
                    }
                }

                for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
                {
                    if (((MainForm)mform).ArchEllipseObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).ArchEllipseObjectE[i].XReal < startX) startX = ((MainForm)mform).ArchEllipseObjectE[i].XReal;
                        if (((MainForm)mform).ArchEllipseObjectE[i].YReal < startY) startY = ((MainForm)mform).ArchEllipseObjectE[i].YReal;
                        if (((MainForm)mform).ArchEllipseObjectE[i].ZReal < startZ) startZ = ((MainForm)mform).ArchEllipseObjectE[i].ZReal;
                    }
                }

                for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
                {
                    if (((MainForm)mform).TextObjectE[i].Selected == 1)
                    {
                        if (((MainForm)mform).TextObjectE[i].XReal < startX) startX = ((MainForm)mform).TextObjectE[i].XReal;
                        if (((MainForm)mform).TextObjectE[i].YReal < startY) startY = ((MainForm)mform).TextObjectE[i].YReal;
                        if (((MainForm)mform).TextObjectE[i].ZReal < startZ) startZ = ((MainForm)mform).TextObjectE[i].ZReal;
                    }
                }

                // Dimensions contribute both endpoints of each of their LineNumber segments, read
                // from per-object arrays indexed from 1. A dimension with LineNumber 0 adds
                // nothing, and TextXReal, TextYReal and TextZReal are not considered.
                for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
                {
                    if (((MainForm)mform).DimensionObjectE[i].Selected == 1)
                    {
                        for (int j = 1; j <= ((MainForm)mform).DimensionObjectE[i].LineNumber; j++)
                        {
                            if (((MainForm)mform).DimensionObjectE[i].X1Real[j] < startX) startX = ((MainForm)mform).DimensionObjectE[i].X1Real[j];
                            if (((MainForm)mform).DimensionObjectE[i].X2Real[j] < startX) startX = ((MainForm)mform).DimensionObjectE[i].X2Real[j];
                            if (((MainForm)mform).DimensionObjectE[i].Y1Real[j] < startY) startY = ((MainForm)mform).DimensionObjectE[i].Y1Real[j];
                            if (((MainForm)mform).DimensionObjectE[i].Y2Real[j] < startY) startY = ((MainForm)mform).DimensionObjectE[i].Y2Real[j];
                            if (((MainForm)mform).DimensionObjectE[i].Z1Real[j] < startZ) startZ = ((MainForm)mform).DimensionObjectE[i].Z1Real[j];
                            if (((MainForm)mform).DimensionObjectE[i].Z2Real[j] < startZ) startZ = ((MainForm)mform).DimensionObjectE[i].Z2Real[j];
                        }
                    }
                }

                // Regions contribute every one of their PointNumbers vertices, again indexed from
                // 1.
                for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
                {
                    if (((MainForm)mform).RegionObjectE[i].Selected == 1)
                    {
                        for (int j = 1; j <= ((MainForm)mform).RegionObjectE[i].PointNumbers; j++)
                        {
                            if (((MainForm)mform).RegionObjectE[i].XReal[j] < startX) startX = ((MainForm)mform).RegionObjectE[i].XReal[j];
                            if (((MainForm)mform).RegionObjectE[i].YReal[j] < startY) startY = ((MainForm)mform).RegionObjectE[i].YReal[j];
                            if (((MainForm)mform).RegionObjectE[i].ZReal[j] < startZ) startZ = ((MainForm)mform).RegionObjectE[i].ZReal[j];
                        }
                    }
                }
            }

            string strPath;
            // Directory.GetParent on a path that ends in a separator returns that same path
            // without the separator. strPath therefore names FileToCopyArchE inside the Blocks
            // folder of the application data directory, and it is opened as a file rather than as
            // a folder.
            strPath = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopyArchE/"));
            // The StreamWriter constructor that takes only a path creates the file or replaces its
            // contents, so after each call the file holds only this selection. The Blocks folder
            // must already exist for the open to succeed.
            StreamWriter objSW = new StreamWriter(strPath);
            // The header is four lines: Myglobals.Selectedelev, then the reference X, Y and Z.
            // Numbers go through plain ToString, which uses the current culture's number format,
            // so the file has to be parsed under the same culture.
            objSW.WriteLine(Myglobals.Selectedelev);
            objSW.WriteLine(startX.ToString());
            objSW.WriteLine(startY.ToString());
            objSW.WriteLine(startZ.ToString());

            // Each section starts with its count, written even when it is 0, followed by that many
            // records. A line record is 15 lines: AtElevation, both endpoints as X, Y, Z, then
            // InReinforcementLine, InPolyLine, InClosedPolyLine, InBlock, InLayer, Color, Width
            // and Style. Example: a file holding one selected line and nothing else has 4 header
            // lines + 1 count + 15 record lines + 7 zero counts = 27 lines.
            objSW.WriteLine(BSelectedNumber.ToString());
            for (int i = 1; i <= BSelectedNumber; i++)
            {
                int selectedNumber2 = BselectedLine[i];
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].X1Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Y1Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Z1Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].X2Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Y2Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Z2Real.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].InReinforcementLine.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].InPolyLine.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].InClosedPolyLine.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).LineObjectE[selectedNumber2].Style.ToString());
            }

            // Circle records are 10 lines, with Diameter after the point and no InPolyLine or
            // InReinforcementLine field.
            objSW.WriteLine(CSelectedNumber.ToString());
            for (int i = 1; i <= CSelectedNumber; i++)
            {
                int selectedNumber2 = CselectedLine[i];
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].XReal.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].YReal.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].ZReal.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].Diameter.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).CircleObjectE[selectedNumber2].Style.ToString());
            }

            // ArchObjectE records are 14 lines, with Angle1 and Angle2 after Diameter.
            // InReinforcementLine comes last here, whereas line records place it right after the
            // coordinates, so the two sections cannot share one field order when read back.
            objSW.WriteLine(ASelectedNumber.ToString());
            for (int i = 1; i <= ASelectedNumber; i++)
            {
                int selectedNumber2 = AselectedLine[i];
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].XReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].YReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].ZReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Diameter.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Angle1.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Angle2.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].InPolyLine.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].Style.ToString());
                objSW.WriteLine(((MainForm)mform).ArchObjectE[selectedNumber2].InReinforcementLine.ToString());
            }

            // EllipseObjectE records are 12 lines, carrying Diameter1, Diameter2 and RotatedAngle
            // where circles have a single Diameter.
            objSW.WriteLine(EASelectedNumber.ToString());
            for (int i = 1; i <= EASelectedNumber; i++)
            {
                int selectedNumber2 = EAselectedLine[i];
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].XReal.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].YReal.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].ZReal.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].Diameter1.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].Diameter2.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].RotatedAngle.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).EllipseObjectE[selectedNumber2].Style.ToString());
            }

            // ArchEllipseObjectE records are the longest fixed-size ones at 18 lines. They hold
            // the point, then two more points given as X and Y only with no Z, both diameters,
            // RotatedAngle, and Angle1 and Angle2 ahead of the shared trailing fields.
            objSW.WriteLine(EArchASelectedNumber.ToString());
            for (int i = 1; i <= EArchASelectedNumber; i++)
            {
                int selectedNumber2 = EArchAselectedLine[i];
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].XReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].YReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].ZReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Point1XReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Point1YReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Point2XReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Point2YReal.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Diameter1.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Diameter2.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].RotatedAngle.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Angle1.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Angle2.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).ArchEllipseObjectE[selectedNumber2].Style.ToString());
            }

            // Text records are 14 lines and mix numbers with the strings Val and FontName, which
            // are written as stored rather than through ToString. Width and Height sit between
            // Size and InBlock, and RotatedAngle is the last field.
            objSW.WriteLine(TselectedNumber.ToString());
            for (int i = 1; i <= TselectedNumber; i++)
            {
                int selectedNumber2 = TselectedLine[i];
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].XReal.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].YReal.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].ZReal.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Val);
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Size.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Width.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Height.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].Style.ToString());
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].FontName);
                objSW.WriteLine(((MainForm)mform).TextObjectE[selectedNumber2].RotatedAngle.ToString());
            }

            // Dimension records vary in length: AtElevation and LineNumber, then six coordinates
            // per segment, then ten trailing lines, for 12 + 6 × LineNumber lines in all. A
            // dimension with 2 segments takes 24 lines.
            objSW.WriteLine(DselectedNumber.ToString());
            for (int i = 1; i <= DselectedNumber; i++)
            {
                int selectedNumber2 = DselectedLine[i];
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].LineNumber.ToString());
                // Each segment is written as start X, Y, Z then end X, Y, Z. The LineNumber
                // written just above tells the reader how many of these six-line groups follow.
                for (int j = 1; j <= ((MainForm)mform).DimensionObjectE[selectedNumber2].LineNumber; j++)
                {
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].X1Real[j].ToString());
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Y1Real[j].ToString());
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Z1Real[j].ToString());
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].X2Real[j].ToString());
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Y2Real[j].ToString());
                    objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Z2Real[j].ToString());
                }
                // The text position, the Val string, Position, InBlock, InLayer, TextSize, Color
                // and Type close the record. Dimensions have no Width or Style field, unlike the
                // geometric sections.
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].TextXReal.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].TextYReal.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].TextZReal.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Val);
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Position.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].TextSize.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Color.ToString());
                objSW.WriteLine(((MainForm)mform).DimensionObjectE[selectedNumber2].Type.ToString());
            }

            // Region records are 10 + 3 × PointNumbers lines: AtElevation, the point count, one X,
            // Y, Z triple per point, then eight trailing fields. A region with 3 points takes 19
            // lines.
            objSW.WriteLine(RselectedNumber.ToString());
            for (int i = 1; i <= RselectedNumber; i++)
            {
                int selectedNumber2 = RselectedLine[i];
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].AtElevation.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].PointNumbers.ToString());
                for (int j = 1; j <= ((MainForm)mform).RegionObjectE[selectedNumber2].PointNumbers; j++)
                {
                    objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].XReal[j].ToString());
                    objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].YReal[j].ToString());
                    objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].ZReal[j].ToString());
                }
                // In region records InLayer comes before InBlock, the reverse of every other
                // section. Colour is split into ForeColor and BackColor, followed by Transparency,
                // HatchType, the HatchName string and Type.
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].InLayer.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].InBlock.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].ForeColor.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].BackColor.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].Transparency.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].HatchType.ToString());
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].HatchName);
                objSW.WriteLine(((MainForm)mform).RegionObjectE[selectedNumber2].Type.ToString());
            }
            // Close flushes the buffered lines and releases the file. Until it runs, the file on
            // disk may hold only part of the output.
            objSW.Close();
        }


    }
}
