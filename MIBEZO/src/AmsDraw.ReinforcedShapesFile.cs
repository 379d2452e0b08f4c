/*
 * Saves and restores a reinforcement model as a plain text file with one value per line. The model
 * has four parts: rectangular shapes, multi-line bar groups, straight bar lines and single bars.
 * SaveReinforcedShapes takes each part's count from Myglobals and its records from arrays on the
 * main form, and writes four sections in a fixed order, each a count line followed by that many
 * records. OpenReinforcedShapes reads the sections back in the same order, puts a new object in
 * each array slot and resets the counts. The format has no field names or markers, so a field
 * added, dropped or moved in one method must change identically in the other, or every later value
 * lands in the wrong field.
 */
namespace MIBEZO
{
    public partial class AmsDraw
    {
        #region "matirals page"
        /// <summary>
        /// Writes the whole model in one pass with no header or version line. Every array is used
        /// from index 1 up to its count, so slot 0 is never written. With a count of 0, a section
        /// is just the line "0".
        /// </summary>
        public static void SaveReinforcedShapes()
        {
            // Every access below casts frm to MainForm, because the shape and bar arrays live on
            // that form instance. If the returned form is not a MainForm, the first cast throws
            // InvalidCastException.
            System.Windows.Forms.Form frm = MainForm.TryGetMainForm();

            string TheFileName = Myglobals.TheFileName;
            // The data file's path is the project file name with its extension replaced by the
            // fixed text below. For example, "C:\proj\beam.mbz" gives pos at the last dot, ext
            // ".mbz" and the path "C:\proj\beamReinforced Shapes", with no dot or extension. If
            // the name has no dot, pos is -1 and Substring throws ArgumentOutOfRangeException.
            int pos = TheFileName.LastIndexOf(".");
            string ext = TheFileName.Substring(pos, TheFileName.Length - pos);
            string s3 = "Reinforced Shapes";
            string str = TheFileName.Replace(ext, s3);

            System.IO.StreamWriter objWriter;
            // StreamWriter creates the file, or overwrites an existing one, and writes UTF-8 by
            // default. Numbers are written with their current-culture ToString, and the reader
            // parses them with the current culture. A file therefore reads back correctly only
            // under the same decimal-separator settings.
            objWriter = new System.IO.StreamWriter(str);


            // The count goes first so the reader knows how many shape records to build before
            // anything else.
            objWriter.WriteLine(Myglobals.RecShapeNumber);
            // Each shape record is 9 scalar lines followed by 4 entries of 7 lines, 37 lines in
            // all. Two shapes give 1 + 2 × 37 = 75 lines for this section.
            for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
            {
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].Height);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].Width);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].RotationAngle);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].CenterX);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].CenterY);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].CenterZ);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].HasReinforcment);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].Scale);
                objWriter.WriteLine(((MainForm)frm).RecShapeG[i].ApplyedToRecBars);
                // The edge arrays are always written at the four fixed indices 1 to 4, whatever
                // the shape's values.
                for (int j = 1; j <= 4; j++)
                {
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDCoverR[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDX1R[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDY1R[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDZ1R[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDX2R[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDY2R[j]);
                    objWriter.WriteLine(((MainForm)frm).RecShapeG[i].EDZ2R[j]);
                }
            }



            // The count for this section comes from Myglobals.RecBarsNumber, but the records come
            // from the MultiLineBarsG array. The two must agree, or the writer reads slots that
            // were never filled.
            objWriter.WriteLine(Myglobals.RecBarsNumber);

            for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
            {
                // The point count is written before the points so the reader can size its inner
                // loop before reading them.
                int numOfPoints = ((MainForm)frm).MultiLineBarsG[i].PointNumbers;

                objWriter.WriteLine(numOfPoints);

                // The loop runs numOfPoints + 1 times, one entry more than PointNumbers, with 17
                // lines per entry. For PointNumbers = 3, entries 1 to 4 give 68 lines. The reader
                // uses the same bound, and both sides must keep it.
                for (int j = 1; j <= (numOfPoints + 1); j++)
                {
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].PointXR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].PointYR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].PointZR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].PointSide[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].PointOffset[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerDR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerXR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerYR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerZR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerAngle1[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CornerAngle2[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDX1R[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDY1R[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDZ1R[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDX2R[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDY2R[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDZ2R[j]);
                }


                // After the point block come 23 scalar lines, then 4 entries of 4 lines. A record
                // with PointNumbers = 3 therefore takes 1 + 68 + 23 + 16 = 108 lines.
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].Scale);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].RotationAngle);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].IsMain);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].Type);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].InRecShape);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].InFlangedWallShape);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].AnyOneInFlanged);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].InTeeShape);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].AnyOneInTee);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].Width);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].Height);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CenterX);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CenterY);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CenterZ);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].ZR);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].AnyPoint);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].StartL);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].StartAngle);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].StartDIR);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EndL);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EndAngle);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EndDIR);
                objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].TIEDR);


                // The four fixed entries are written in the order counts, EDDR, distance, CORDR,
                // and the reader must read them in that order.
                for (int j = 1; j <= 4; j++)
                {
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDBarsNumbers[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDDR[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].EDDistance[j]);
                    objWriter.WriteLine(((MainForm)frm).MultiLineBarsG[i].CORDR[j]);
                }
            }

            // Straight bar lines are 12 lines per record. HasEndBars comes first here and is read
            // back with ToInt32.
            objWriter.WriteLine(Myglobals.LineBarsNumber);

            for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
            {
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].HasEndBars);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].X1R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Y1R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Z1R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].X2R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Y2R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Z2R);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].ZR);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].DR);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Distance);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].BarsNumbers);
                objWriter.WriteLine(((MainForm)frm).LineBarG[i].Scale);
            }




            // Single bars are 11 lines each. This is the last section, so nothing follows the
            // final Scale line.
            objWriter.WriteLine(Myglobals.BarsNumber);

            for (int i = 1; i <= Myglobals.BarsNumber; i++)
            {
                objWriter.WriteLine(((MainForm)frm).BarG[i].XR);
                objWriter.WriteLine(((MainForm)frm).BarG[i].YR);
                objWriter.WriteLine(((MainForm)frm).BarG[i].ZR);
                objWriter.WriteLine(((MainForm)frm).BarG[i].DR);
                objWriter.WriteLine(((MainForm)frm).BarG[i].InLine);
                objWriter.WriteLine(((MainForm)frm).BarG[i].InED);
                objWriter.WriteLine(((MainForm)frm).BarG[i].InREC);
                objWriter.WriteLine(((MainForm)frm).BarG[i].InCircle);
                objWriter.WriteLine(((MainForm)frm).BarG[i].Type);
                objWriter.WriteLine(((MainForm)frm).BarG[i].Corner);
                objWriter.WriteLine(((MainForm)frm).BarG[i].Scale);


            }

            // Close flushes the writer's buffer and releases the file. Without it the end of the
            // file may never reach the disk, and the reader would then find missing trailing
            // values.
            objWriter.Close();
        }



        /// <summary>
        /// Rebuilds the model from the file that SaveReinforcedShapes writes, using the same path
        /// rule and reading in the same order. It overwrites the Myglobals counts and the form's
        /// arrays section by section.
        /// </summary>
        public static void OpenReinforcedShapes()
        {
            System.Windows.Forms.Form frm = MainForm.TryGetMainForm();

            string TheFileName = Myglobals.TheFileName;
            int pos = TheFileName.LastIndexOf(".");
            string ext = TheFileName.Substring(pos, TheFileName.Length - pos);
            string s3 = "Reinforced Shapes";
            // The path must come out exactly as on save, so any change to the suffix or the
            // extension logic must change in both methods.
            string str = TheFileName.Replace(ext, s3);

            // If the file is missing, the method returns without touching the counts or the
            // arrays, so the model already in memory stays as it was.
            if (System.IO.File.Exists(str) == true)
            {
                System.IO.StreamReader objReader;
                objReader = new System.IO.StreamReader(str);


                Myglobals.RecShapeNumber = System.Convert.ToInt32(objReader.ReadLine());

                for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
                {
                    // Each slot gets a fresh object before its fields are set, so no values carry
                    // over from the model that was loaded before. Slots above the new count are
                    // not cleared here. An index past the array's length throws
                    // IndexOutOfRangeException.
                    RecShapesG sss = new RecShapesG();
                    ((MainForm)frm).RecShapeG[i] = sss;


                    ((MainForm)frm).RecShapeG[i].Height = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].Width = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].RotationAngle = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                    ((MainForm)frm).RecShapeG[i].CenterX = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].CenterY = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].CenterZ = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].HasReinforcment = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).RecShapeG[i].Scale = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                    ((MainForm)frm).RecShapeG[i].ApplyedToRecBars = System.Convert.ToInt32(objReader.ReadLine());
                    // This reads the same 4 × 7 block in the same field order as the writer.
                    // RotationAngle and Scale above are parsed as double and narrowed back to
                    // float.
                    for (int j = 1; j <= 4; j++)
                    {
                        ((MainForm)frm).RecShapeG[i].EDCoverR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDX1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDY1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDZ1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDX2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDY2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).RecShapeG[i].EDZ2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                    }
                }



                // The multi-line bar count is read only after all 37-line shape records, so a
                // wrong shape count shifts this value too.
                Myglobals.RecBarsNumber = System.Convert.ToInt32(objReader.ReadLine());
                for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
                {
                    // The point loop below writes into the new object's own arrays, so they must
                    // already hold index numOfPoints + 1 when the object is created.
                    MultiLineBarsG ccc = new MultiLineBarsG();
                    ((MainForm)frm).MultiLineBarsG[i] = ccc;

                    // PointNumbers is stored as read, and the loop bound at the next step comes
                    // from this same value.
                    int numOfPoints = System.Convert.ToInt32(objReader.ReadLine());

                    ((MainForm)frm).MultiLineBarsG[i].PointNumbers = numOfPoints;

                    // The bound numOfPoints + 1 matches the writer. For PointNumbers = 3 it reads
                    // entries 1 to 4, which is 68 lines, before the scalar fields begin.
                    for (int j = 1; j <= (numOfPoints + 1); j++)
                    {
                        ((MainForm)frm).MultiLineBarsG[i].PointXR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].PointYR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].PointZR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].PointSide[j] = System.Convert.ToInt32(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].PointOffset[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CornerDR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CornerXR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CornerYR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CornerZR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CornerAngle1[j] = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                        ((MainForm)frm).MultiLineBarsG[i].CornerAngle2[j] = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                        ((MainForm)frm).MultiLineBarsG[i].EDX1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDY1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDZ1R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDX2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDY2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDZ2R[j] = System.Convert.ToDouble(objReader.ReadLine());
                    }

                    ((MainForm)frm).MultiLineBarsG[i].Scale = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                    ((MainForm)frm).MultiLineBarsG[i].RotationAngle = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                    ((MainForm)frm).MultiLineBarsG[i].IsMain = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].Type = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].InRecShape = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].InFlangedWallShape = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].AnyOneInFlanged = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].InTeeShape = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].AnyOneInTee = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].Width = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].Height = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].CenterX = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].CenterY = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].CenterZ = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].ZR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].AnyPoint = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].StartL = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].StartAngle = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].StartDIR = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].EndL = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].EndAngle = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].EndDIR = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).MultiLineBarsG[i].TIEDR = System.Convert.ToDouble(objReader.ReadLine());

                    // The record ends with the four fixed entries. EDBarsNumbers is parsed as an
                    // integer, so a fractional value in its line throws FormatException.
                    for (int j = 1; j <= 4; j++)
                    {
                        ((MainForm)frm).MultiLineBarsG[i].EDBarsNumbers[j] = System.Convert.ToInt32(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDDR[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].EDDistance[j] = System.Convert.ToDouble(objReader.ReadLine());
                        ((MainForm)frm).MultiLineBarsG[i].CORDR[j] = System.Convert.ToDouble(objReader.ReadLine());
                    }
                }


                // The loop variable is iLine here, but the record layout is still 12 lines in the
                // writer's order.
                Myglobals.LineBarsNumber = System.Convert.ToInt32(objReader.ReadLine());
                for (int iLine = 1; iLine <= Myglobals.LineBarsNumber; iLine++)
                {
                    LineBarsG kkk = new LineBarsG();
                    ((MainForm)frm).LineBarG[iLine] = kkk;

                    ((MainForm)frm).LineBarG[iLine].HasEndBars = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].X1R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Y1R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Z1R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].X2R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Y2R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Z2R = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].ZR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].DR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Distance = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].BarsNumbers = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).LineBarG[iLine].Scale = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                }



                // This is the last section and the last count in the file. Its 11-line records
                // must match the writer field for field.
                Myglobals.BarsNumber = System.Convert.ToInt32(objReader.ReadLine());

                for (int i = 1; i <= Myglobals.BarsNumber; i++)
                {
                    // A fresh object per slot again, so earlier flags such as InLine or Corner
                    // never leak into a newly loaded bar.
                    BarsG ooo = new BarsG();
                    ((MainForm)frm).BarG[i] = ooo;

                    ((MainForm)frm).BarG[i].XR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].YR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].ZR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].DR = System.Convert.ToDouble(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].InLine = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].InED = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].InREC = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].InCircle = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].Type = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].Corner = System.Convert.ToInt32(objReader.ReadLine());
                    ((MainForm)frm).BarG[i].Scale = (float)(System.Convert.ToDouble(objReader.ReadLine()));
                }

                // Closing releases the file handle. Lines left after the last bar are not read and
                // are ignored.
                objReader.Close();
            }
        }
        #endregion

    }
}
