/*
 * Writes every selected drawing object on the main form to one text file, apparently as a block
 * that can be placed again later. It makes three kinds of pass over the object tables. First it
 * counts the selected items of each of the eight kinds. Then it collects their 1-based indices
 * into sized arrays. When hala is 0, it also takes the lowest X, Y and Z of the selection as the
 * block's base point. The file holds that base point, then each kind's count and that many records
 * of fields, one value per line, so a reader must follow exactly this order.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ElementsBlocks
    {
        /// <summary>
        /// Returns without writing anything when nothing is selected. When hala is 0, the passed
        /// startX, startY and startZ are ignored and recomputed from the selection. Any other hala
        /// value writes the given base point unchanged.
        /// </summary>
        public static void SaveArchBlock(int hala, double startX, double startY, double startZ)
        {
            // All object tables and their Selected flags are read from this form instance, while
            // the item counts come from Myglobals. Both must describe the same drawing.
            MainForm theMainFormReport = MainForm.TryGetMainForm();

            // The object tables are walked from index 1 up to the global count inclusive, so slot
            // 0 of each table is never read. A Selected value of exactly 1 counts as selected; any
            // other value does not.
            int LineCount = 0;
            for (int I = 1; I <= Myglobals.LineObjectNumber; I++)
            {
                if (theMainFormReport.LineObject[I].Selected == 1)
                    LineCount += 1;
            }

            int CircleCount = 0;
            for (int I = 1; I <= Myglobals.CircleObjectNumber; I++)
            {
                if (theMainFormReport.CircleObject[I].Selected == 1)
                    CircleCount += 1;
            }

            int ArchCount = 0;
            for (int I = 1; I <= Myglobals.ArchObjectNumber; I++)
            {
                if (theMainFormReport.ArchObject[I].Selected == 1)
                    ArchCount += 1;
            }

            int EllipseCount = 0;
            for (int I = 1; I <= Myglobals.EllipseObjectNumber; I++)
            {
                if (theMainFormReport.EllipseObject[I].Selected == 1)
                    EllipseCount += 1;
            }

            int ArchEllipseCount = 0;
            for (int I = 1; I <= Myglobals.ArchEllipseObjectNumber; I++)
            {
                if (theMainFormReport.ArchEllipseObject[I].Selected == 1)
                    ArchEllipseCount += 1;
            }

            int TextCount = 0;
            for (int I = 1; I <= Myglobals.TextObjectNumber; I++)
            {
                if (theMainFormReport.TextObject[I].Selected == 1)
                    TextCount += 1;
            }

            int DimensionCount = 0;
            for (int I = 1; I <= Myglobals.DimensionObjectNumber; I++)
            {
                if (theMainFormReport.DimensionObject[I].Selected == 1)
                    DimensionCount += 1;
            }

            int RegionCount = 0;
            for (int I = 1; I <= Myglobals.RegionObjectNumber; I++)
            {
                if (theMainFormReport.RegionObject[I].Selected == 1)
                    RegionCount += 1;
            }

            // The non-short-circuit & still evaluates all eight comparisons, which is harmless
            // here. Returning at this point leaves any file written by an earlier call untouched.
            if (LineCount == 0 & CircleCount == 0 & ArchCount == 0 & EllipseCount == 0 &
                    ArchEllipseCount == 0 & TextCount == 0 & DimensionCount == 0 & RegionCount == 0)
            { return; }

            // Each array gets one extra slot so it can be filled from index 1, matching the
            // 1-based object tables. Slot 0 stays 0 and is never written out. With two selected
            // lines, LineNumber has length 3 and holds indices in slots 1 and 2.
            int[] LineNumber = new int[LineCount + 1];
            int[] CircleNumber = new int[CircleCount + 1];
            int[] ArchNumber = new int[ArchCount + 1];
            int[] EllipseNumber = new int[EllipseCount + 1];
            int[] ArchEllipseNumber = new int[ArchEllipseCount + 1];
            int[] TextNumber = new int[TextCount + 1];
            int[] DimensionNumber = new int[DimensionCount + 1];
            int[] RegionNumber = new int[RegionCount + 1];

            // This second pass re-reads the Selected flags, so it assumes the selection has not
            // changed since counting. K then ends equal to LineCount, and indices are stored in
            // ascending table order. The same pattern repeats for the seven other kinds below,
            // with K reset to 0 before each one.
            int K = 0;
            for (int I = 1; I <= Myglobals.LineObjectNumber; I++)
            {
                if (theMainFormReport.LineObject[I].Selected == 1)
                {
                    K += 1;
                    LineNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.CircleObjectNumber; I++)
            {
                if (theMainFormReport.CircleObject[I].Selected == 1)
                {
                    K += 1;
                    CircleNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.ArchObjectNumber; I++)
            {
                if (theMainFormReport.ArchObject[I].Selected == 1)
                {
                    K += 1;
                    ArchNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.EllipseObjectNumber; I++)
            {
                if (theMainFormReport.EllipseObject[I].Selected == 1)
                {
                    K += 1;
                    EllipseNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.ArchEllipseObjectNumber; I++)
            {
                if (theMainFormReport.ArchEllipseObject[I].Selected == 1)
                {
                    K += 1;
                    ArchEllipseNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.TextObjectNumber; I++)
            {
                if (theMainFormReport.TextObject[I].Selected == 1)
                {
                    K += 1;
                    TextNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.DimensionObjectNumber; I++)
            {
                if (theMainFormReport.DimensionObject[I].Selected == 1)
                {
                    K += 1;
                    DimensionNumber[K] = I;
                }
            }

            K = 0;
            for (int I = 1; I <= Myglobals.RegionObjectNumber; I++)
            {
                if (theMainFormReport.RegionObject[I].Selected == 1)
                {
                    K += 1;
                    RegionNumber[K] = I;
                }
            }

            // The base point is the minimum over every coordinate the code inspects, taken
            // separately per axis, so it may not be a point of any one object. Example: a line
            // from (5,2,0) to (3,7,0) and a circle centred at (4,1,0) give startX 3, startY 1 and
            // startZ 0.
            if (hala == 0)
            {
                // 1000000 acts as the starting upper bound for the minimum search. If every
                // inspected coordinate on an axis is larger than this, that axis of the base point
                // stays at 1000000.
                startX = 1000000;
                startY = 1000000;
                startZ = 1000000;
                // Lines add both endpoints to the minimum search. The checks on X1 and X2 are
                // independent, so the smaller of the two wins whatever their order.
                for (int I = 1; I <= Myglobals.LineObjectNumber; I++)
                {
                    if (theMainFormReport.LineObject[I].Selected == 1)
                    {
                        if (theMainFormReport.LineObject[I].X1Real < startX)
                        { startX = theMainFormReport.LineObject[I].X1Real; }
                        if (theMainFormReport.LineObject[I].X2Real < startX)
                        { startX = theMainFormReport.LineObject[I].X2Real; }
                        if (theMainFormReport.LineObject[I].Y1Real < startY)
                        { startY = theMainFormReport.LineObject[I].Y1Real; }
                        if (theMainFormReport.LineObject[I].Y2Real < startY)
                        { startY = theMainFormReport.LineObject[I].Y2Real; }
                        if (theMainFormReport.LineObject[I].Z1Real < startZ)
                        { startZ = theMainFormReport.LineObject[I].Z1Real; }
                        if (theMainFormReport.LineObject[I].Z2Real < startZ)
                        { startZ = theMainFormReport.LineObject[I].Z2Real; }
                    }
                }

                // Circles, arcs, ellipses, elliptic arcs and texts contribute only their XReal,
                // YReal and ZReal point, not their radius or extent. For example, a circle centred
                // at (10,10) with diameter 4 lowers startX to 10, not to 8.
                for (int I = 1; I <= Myglobals.CircleObjectNumber; I++)
                {
                    if (theMainFormReport.CircleObject[I].Selected == 1)
                    {
                        if (theMainFormReport.CircleObject[I].XReal < startX)
                        { startX = theMainFormReport.CircleObject[I].XReal; }
                        if (theMainFormReport.CircleObject[I].YReal < startY)
                        { startY = theMainFormReport.CircleObject[I].YReal; }
                        if (theMainFormReport.CircleObject[I].ZReal < startZ)
                        { startZ = theMainFormReport.CircleObject[I].ZReal; }
                    }
                }

                for (int I = 1; I <= Myglobals.ArchObjectNumber; I++)
                {
                    if (theMainFormReport.ArchObject[I].Selected == 1)
                    {
                        if (theMainFormReport.ArchObject[I].XReal < startX)
                        { startX = theMainFormReport.ArchObject[I].XReal; }
                        if (theMainFormReport.ArchObject[I].YReal < startY)
                        { startY = theMainFormReport.ArchObject[I].YReal; }
                        if (theMainFormReport.ArchObject[I].ZReal < startZ)
                        { startZ = theMainFormReport.ArchObject[I].ZReal; }
                    }
                }

                for (int I = 1; I <= Myglobals.EllipseObjectNumber; I++)
                {
                    if (theMainFormReport.EllipseObject[I].Selected == 1)
                    {
                        if (theMainFormReport.EllipseObject[I].XReal < startX)
                        { startX = theMainFormReport.EllipseObject[I].XReal; }
                        if (theMainFormReport.EllipseObject[I].YReal < startY)
                        { startY = theMainFormReport.EllipseObject[I].YReal; }
                        if (theMainFormReport.EllipseObject[I].ZReal < startZ)
                        { startZ = theMainFormReport.EllipseObject[I].ZReal; }
                    }
                }

                for (int I = 1; I <= Myglobals.ArchEllipseObjectNumber; I++)
                {
                    if (theMainFormReport.ArchEllipseObject[I].Selected == 1)
                    {
                        if (theMainFormReport.ArchEllipseObject[I].XReal < startX)
                        { startX = theMainFormReport.ArchEllipseObject[I].XReal; }
                        if (theMainFormReport.ArchEllipseObject[I].YReal < startY)
                        { startY = theMainFormReport.ArchEllipseObject[I].YReal; }
                        if (theMainFormReport.ArchEllipseObject[I].ZReal < startZ)
                        { startZ = theMainFormReport.ArchEllipseObject[I].ZReal; }
                    }
                }

                for (int I = 1; I <= Myglobals.TextObjectNumber; I++)
                {
                    if (theMainFormReport.TextObject[I].Selected == 1)
                    {
                        if (theMainFormReport.TextObject[I].XReal < startX)
                        { startX = theMainFormReport.TextObject[I].XReal; }
                        if (theMainFormReport.TextObject[I].YReal < startY)
                        { startY = theMainFormReport.TextObject[I].YReal; }
                        if (theMainFormReport.TextObject[I].ZReal < startZ)
                        { startZ = theMainFormReport.TextObject[I].ZReal; }
                    }
                }

                // Each selected dimension contributes both endpoints of each of its LineNumber
                // segments, counted from 1. A dimension with LineNumber 0 adds nothing.
                for (int I = 1; I <= Myglobals.DimensionObjectNumber; I++)
                {
                    if (theMainFormReport.DimensionObject[I].Selected == 1)
                    {
                        for (int J = 1; J <= theMainFormReport.DimensionObject[I].LineNumber; J++)
                        {
                            if (theMainFormReport.DimensionObject[I].X1Real[J] < startX)
                            { startX = theMainFormReport.DimensionObject[I].X1Real[J]; }
                            if (theMainFormReport.DimensionObject[I].X2Real[J] < startX)
                            { startX = theMainFormReport.DimensionObject[I].X2Real[J]; }
                            if (theMainFormReport.DimensionObject[I].Y1Real[J] < startY)
                            { startY = theMainFormReport.DimensionObject[I].Y1Real[J]; }
                            if (theMainFormReport.DimensionObject[I].Y2Real[J] < startY)
                            { startY = theMainFormReport.DimensionObject[I].Y2Real[J]; }
                            if (theMainFormReport.DimensionObject[I].Z1Real[J] < startZ)
                            { startZ = theMainFormReport.DimensionObject[I].Z1Real[J]; }
                            if (theMainFormReport.DimensionObject[I].Z2Real[J] < startZ)
                            { startZ = theMainFormReport.DimensionObject[I].Z2Real[J]; }
                        }
                    }
                }

                // Regions contribute every one of their PointNumbers vertices, indexed from 1, on
                // all three axes.
                for (int I = 1; I <= Myglobals.RegionObjectNumber; I++)
                {
                    if (theMainFormReport.RegionObject[I].Selected == 1)
                    {
                        for (int J = 1; J <= theMainFormReport.RegionObject[I].PointNumbers; J++)
                        {
                            if (theMainFormReport.RegionObject[I].XReal[J] < startX)
                            { startX = theMainFormReport.RegionObject[I].XReal[J]; }
                            if (theMainFormReport.RegionObject[I].YReal[J] < startY)
                            { startY = theMainFormReport.RegionObject[I].YReal[J]; }
                            if (theMainFormReport.RegionObject[I].ZReal[J] < startZ)
                            { startZ = theMainFormReport.RegionObject[I].ZReal[J]; }
                        }
                    }
                }
            }

            // Because the path ends in a separator, Directory.GetParent yields the FileToCopyArch
            // path itself rather than the Blocks folder. The block is therefore written to an
            // entry named FileToCopyArch inside Blocks.
            string FileToOpen = Convert.ToString((Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopyArch/")));

            // The StreamWriter(string) constructor creates the file or overwrites it, so each call
            // replaces the previous block completely.
            StreamWriter s = new StreamWriter(FileToOpen);

            // The base point comes first in the file. The object coordinates that follow are
            // written as stored, not relative to this point, so a reader can shift them by the
            // difference to a new insertion point.
            s.WriteLine(startX);
            s.WriteLine(startY);
            s.WriteLine(startZ);

            //WRITING LINES
            s.WriteLine(LineCount);

            // Each line record is 14 values: both endpoints, then the InReinforcementLine,
            // InPolyLine, InClosedPolyLine, InBlock and InLayer fields, then Color, Width and
            // Style. J maps the record number back to the table slot. Example: one selected line
            // and one selected circle produce 3 base lines, 1 plus 14 for lines, 1 plus 9 for
            // circles, and six further 0 counts, 34 lines in total.
            for (int I = 1; I <= LineCount; I++)
            {
                int J = LineNumber[I];
                s.WriteLine(theMainFormReport.LineObject[J].X1Real);
                s.WriteLine(theMainFormReport.LineObject[J].Y1Real);
                s.WriteLine(theMainFormReport.LineObject[J].Z1Real);
                s.WriteLine(theMainFormReport.LineObject[J].X2Real);
                s.WriteLine(theMainFormReport.LineObject[J].Y2Real);
                s.WriteLine(theMainFormReport.LineObject[J].Z2Real);
                s.WriteLine(theMainFormReport.LineObject[J].InReinforcementLine);
                s.WriteLine(theMainFormReport.LineObject[J].InPolyLine);
                s.WriteLine(theMainFormReport.LineObject[J].InClosedPolyLine);
                s.WriteLine(theMainFormReport.LineObject[J].InBlock);
                s.WriteLine(theMainFormReport.LineObject[J].InLayer);
                s.WriteLine(theMainFormReport.LineObject[J].Color);
                s.WriteLine(theMainFormReport.LineObject[J].Width);
                s.WriteLine(theMainFormReport.LineObject[J].Style);
            }

            //WRITING CIRCLES
            s.WriteLine(CircleCount);

            // Each circle record is 9 values: the XReal, YReal and ZReal point, then Diameter,
            // InBlock, InLayer, Color, Width and Style.
            for (int I = 1; I <= CircleCount; I++)
            {
                int J = CircleNumber[I];
                s.WriteLine(theMainFormReport.CircleObject[J].XReal);
                s.WriteLine(theMainFormReport.CircleObject[J].YReal);
                s.WriteLine(theMainFormReport.CircleObject[J].ZReal);
                s.WriteLine(theMainFormReport.CircleObject[J].Diameter);
                s.WriteLine(theMainFormReport.CircleObject[J].InBlock);
                s.WriteLine(theMainFormReport.CircleObject[J].InLayer);
                s.WriteLine(theMainFormReport.CircleObject[J].Color);
                s.WriteLine(theMainFormReport.CircleObject[J].Width);
                s.WriteLine(theMainFormReport.CircleObject[J].Style);
            }

            //WRITING ARCHS
            s.WriteLine(ArchCount);

            // Each arc record is 13 values. It follows the circle fields and adds Angle1, Angle2
            // and InPolyLine. InReinforcementLine comes last rather than next to InPolyLine,
            // unlike the line record, so a reader must keep this exact order.
            for (int I = 1; I <= ArchCount; I++)
            {
                int J = ArchNumber[I];
                s.WriteLine(theMainFormReport.ArchObject[J].XReal);
                s.WriteLine(theMainFormReport.ArchObject[J].YReal);
                s.WriteLine(theMainFormReport.ArchObject[J].ZReal);
                s.WriteLine(theMainFormReport.ArchObject[J].Diameter);
                s.WriteLine(theMainFormReport.ArchObject[J].Angle1);
                s.WriteLine(theMainFormReport.ArchObject[J].Angle2);
                s.WriteLine(theMainFormReport.ArchObject[J].InBlock);
                s.WriteLine(theMainFormReport.ArchObject[J].InPolyLine);
                s.WriteLine(theMainFormReport.ArchObject[J].InLayer);
                s.WriteLine(theMainFormReport.ArchObject[J].Color);
                s.WriteLine(theMainFormReport.ArchObject[J].Width);
                s.WriteLine(theMainFormReport.ArchObject[J].Style);
                s.WriteLine(theMainFormReport.ArchObject[J].InReinforcementLine);
            }

            //WRITING ELLIPSES
            s.WriteLine(EllipseCount);

            // Each ellipse record is 11 values: the XReal, YReal and ZReal point, Diameter1,
            // Diameter2 and RotatedAngle, then InBlock, InLayer, Color, Width and Style.
            for (int I = 1; I <= EllipseCount; I++)
            {
                int J = EllipseNumber[I];
                s.WriteLine(theMainFormReport.EllipseObject[J].XReal);
                s.WriteLine(theMainFormReport.EllipseObject[J].YReal);
                s.WriteLine(theMainFormReport.EllipseObject[J].ZReal);
                s.WriteLine(theMainFormReport.EllipseObject[J].Diameter1);
                s.WriteLine(theMainFormReport.EllipseObject[J].Diameter2);
                s.WriteLine(theMainFormReport.EllipseObject[J].RotatedAngle);
                s.WriteLine(theMainFormReport.EllipseObject[J].InBlock);
                s.WriteLine(theMainFormReport.EllipseObject[J].InLayer);
                s.WriteLine(theMainFormReport.EllipseObject[J].Color);
                s.WriteLine(theMainFormReport.EllipseObject[J].Width);
                s.WriteLine(theMainFormReport.EllipseObject[J].Style);
            }

            //WRITING ARCHELLIPSES
            s.WriteLine(ArchEllipseCount);

            // Each elliptic-arc record is 17 values. Its Point1 and Point2 fields are written with
            // X and Y only, no Z, between the XReal, YReal and ZReal point and the two diameters.
            for (int I = 1; I <= ArchEllipseCount; I++)
            {
                int J = ArchEllipseNumber[I];
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].XReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].YReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].ZReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Point1XReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Point1YReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Point2XReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Point2YReal);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Diameter1);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Diameter2);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].RotatedAngle);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Angle1);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Angle2);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].InBlock);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].InLayer);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Color);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Width);
                s.WriteLine(theMainFormReport.ArchEllipseObject[J].Style);
            }

            //WRITING TEXTS
            s.WriteLine(TextCount);

            // Each text record is 13 values. Val is written on its own line, so a reader that
            // takes one value per line needs the text to contain no line break. FontName is
            // written the same way.
            for (int I = 1; I <= TextCount; I++)
            {
                int J = TextNumber[I];
                s.WriteLine(theMainFormReport.TextObject[J].XReal);
                s.WriteLine(theMainFormReport.TextObject[J].YReal);
                s.WriteLine(theMainFormReport.TextObject[J].ZReal);
                s.WriteLine(theMainFormReport.TextObject[J].Val);
                s.WriteLine(theMainFormReport.TextObject[J].Size);
                s.WriteLine(theMainFormReport.TextObject[J].Width);
                s.WriteLine(theMainFormReport.TextObject[J].Height);
                s.WriteLine(theMainFormReport.TextObject[J].InBlock);
                s.WriteLine(theMainFormReport.TextObject[J].InLayer);
                s.WriteLine(theMainFormReport.TextObject[J].Color);
                s.WriteLine(theMainFormReport.TextObject[J].Style);
                s.WriteLine(theMainFormReport.TextObject[J].FontName);
                s.WriteLine(theMainFormReport.TextObject[J].RotatedAngle);
            }

            //WRITING DIMENSIONS
            s.WriteLine(DimensionCount);

            // Dimension records vary in length: LineNumber comes first, then six coordinates per
            // segment, then 10 trailing fields. A dimension with two segments therefore takes 1 +
            // 12 + 10 = 23 lines.
            for (int I = 1; I <= DimensionCount; I++)
            {
                int J = DimensionNumber[I];
                // This LineNumber is the dimension's own segment count, not the local LineNumber
                // index array of the same name declared above.
                s.WriteLine(theMainFormReport.DimensionObject[J].LineNumber);
                for (int P = 1; P <= theMainFormReport.DimensionObject[J].LineNumber; P++)
                {
                    s.WriteLine(theMainFormReport.DimensionObject[J].X1Real[P]);
                    s.WriteLine(theMainFormReport.DimensionObject[J].Y1Real[P]);
                    s.WriteLine(theMainFormReport.DimensionObject[J].Z1Real[P]);
                    s.WriteLine(theMainFormReport.DimensionObject[J].X2Real[P]);
                    s.WriteLine(theMainFormReport.DimensionObject[J].Y2Real[P]);
                    s.WriteLine(theMainFormReport.DimensionObject[J].Z2Real[P]);
                }
                // The text anchor and the remaining fields come after all segments, so a reader
                // must consume exactly LineNumber segment groups before reading TextXReal.
                s.WriteLine(theMainFormReport.DimensionObject[J].TextXReal);
                s.WriteLine(theMainFormReport.DimensionObject[J].TextYReal);
                s.WriteLine(theMainFormReport.DimensionObject[J].TextZReal);
                s.WriteLine(theMainFormReport.DimensionObject[J].Val);
                s.WriteLine(theMainFormReport.DimensionObject[J].Position);
                s.WriteLine(theMainFormReport.DimensionObject[J].InBlock);
                s.WriteLine(theMainFormReport.DimensionObject[J].InLayer);
                s.WriteLine(theMainFormReport.DimensionObject[J].TextSize);
                s.WriteLine(theMainFormReport.DimensionObject[J].Color);
                s.WriteLine(theMainFormReport.DimensionObject[J].Type);
            }

            //WRITING REGIONS
            s.WriteLine(RegionCount);

            // Region records also vary in length: PointNumbers, then three coordinates per vertex,
            // then 8 trailing fields. A triangle region takes 1 + 9 + 8 = 18 lines.
            for (int I = 1; I <= RegionCount; I++)
            {
                int J = RegionNumber[I];
                // The point count is written before the points so that a reader knows how many
                // XReal, YReal and ZReal triples follow before the InLayer field.
                s.WriteLine(theMainFormReport.RegionObject[J].PointNumbers);
                for (int P = 1; P <= theMainFormReport.RegionObject[J].PointNumbers; P++)
                {
                    s.WriteLine(theMainFormReport.RegionObject[J].XReal[P]);
                    s.WriteLine(theMainFormReport.RegionObject[J].YReal[P]);
                    s.WriteLine(theMainFormReport.RegionObject[J].ZReal[P]);
                }
                // In region records InLayer is written before InBlock. In the other kinds, where
                // both appear, InBlock comes first, so the two orders must not be mixed up when
                // reading.
                s.WriteLine(theMainFormReport.RegionObject[J].InLayer);
                s.WriteLine(theMainFormReport.RegionObject[J].InBlock);
                s.WriteLine(theMainFormReport.RegionObject[J].ForeColor);
                s.WriteLine(theMainFormReport.RegionObject[J].BackColor);
                s.WriteLine(theMainFormReport.RegionObject[J].Transparency);
                s.WriteLine(theMainFormReport.RegionObject[J].HatchType);
                s.WriteLine(theMainFormReport.RegionObject[J].HatchName);
                s.WriteLine(theMainFormReport.RegionObject[J].Type);
            }

            // Closing the writer flushes the buffered lines to disk. Until it runs, the file may
            // be incomplete.
            s.Close();
        }
    }
}
