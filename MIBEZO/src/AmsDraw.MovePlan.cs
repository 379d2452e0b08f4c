/*
 * Moves or step-copies the selected objects by a fixed (dx, dy) offset, covering drawing
 * primitives, dimensions, regions and the reinforcement objects (BarG, LineBarG, MultiLineBarsG,
 * RecShapeG, FlangedWallShapeG and TeeShapeG). MoveElement visits each of the main form's object
 * arrays in turn. For every selected entry it reads the fields into locals, may shift the entry
 * itself by one step, and then appends copies, each one step further along. The arrays are
 * 1-based, and each Myglobals count is both the last used index and the point after which copies
 * are appended. Bars owned by a line bar, rec bar or shape are not written directly; they are
 * handed to AddBarsToTie and AddTieToRec with the matching offset and owner index. If a drawing
 * primitive was matched, the form's IDs and temporary files are refreshed at the end.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Number is the total count of steps. With deleteOriginal 1 the selected object itself
        /// takes step 1 and copies fill steps 2..Number. With any other value the original stays
        /// put and copies fill steps 1..Number. Example with dx 10, Number 3 and the original at x
        /// 0: deleteOriginal 1 puts the original at 10 and adds copies at 20 and 30, while
        /// deleteOriginal 0 leaves 0 and adds 10, 20 and 30. Number 0 adds no copies, but
        /// deleteOriginal 1 still shifts the original once, because the copy loop from 2 to 0 never
        /// runs.
        /// </summary>
        public static void MoveElement(int Number, double dx, double dy, int deleteOriginal)
        {
            // These scratch locals are shared by all the per-kind blocks below. Each block assigns
            // the locals it uses from the current entry before reading them, so no value carries
            // from one object kind into the next.
            double X1;
            double Y1;
            double Z1;
            double X2;
            double Y2;
            double Z2;
            int Width;
            int Style;
            int InLayer;
            int InPolyLine;
            int InBlock;
            int InClosedPolyLine;
            string Color = "";
            double X;
            double Y;
            double Z;
            double DiaRound;
            double Dia1;
            double Dia2;
            double Ang;
            double Ang1;
            double Ang2;
            string Val;
            double DimVal;
            double Size;
            int Height;
            string FontN;
            int KD;
            double[] tX1;
            double[] tY1;
            int Tran;
            int HatchType;
            string HatchN;
            string ForeCol;
            string BackCol;
            int Type;
            int barNo;
            float scale;
            int[] barList;
            int[] emList;
            int type;
            int inED;
            int inREC;
            int corner;
            int incircle;
            double distance;
            int[] temArray;
            double grx1;
            double gry1;
            double gry2;
            double grx2;
            int myTemp;
            double ccx;//collates center x
            double ccy;//copllate center y
            int brNo;//barstownumber
            int brRB;//barstorecbars
            double gx;
            double gy;
            double gz;
            double gz2;
            double gzR;
            int selected;

            // F is the main form that holds every object array. Each access casts it back to
            // MainForm, so all reads and writes below act directly on the form's own arrays.
            Form F = MainForm.TryGetMainForm();
            // FoundLine is raised by any matched drawing primitive, from lines through regions,
            // and gates the refresh at the end of the method.
            int FoundLine = 0;
            int FoundBar = 0;
            int temp2;
            // b is the shared index for the primitive loops; the reinforcement loops further down
            // declare their own i.
            int b;
            // The upper bound Myglobals.LineObjectNumber is read again on every pass, and copies
            // are appended by raising it. Copies made here therefore fall inside the range of this
            // same loop and get the same level and selection tests as any other entry. The same
            // holds for every loop below.
            for (b = 1; b <= Myglobals.LineObjectNumber; b++)
            {

                // Only entries whose Z1Real equals the level value of Myglobals.SelectedStory are
                // handled. This is an exact double comparison, so a Z that differs from the stored
                // level by rounding is skipped.
                if (((MainForm)F).LineObject[b].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Selected values 1 and 2 both count as selected; any other value leaves the
                    // entry untouched.
                    if ((((MainForm)F).LineObject[b].Selected == 2) | (((MainForm)F).LineObject[b].Selected == 1))
                    {
                        {
                            // Setting FoundLine here, and in each primitive block below, arms the
                            // SetIDValues/MakeTempFilesArch refresh at the end of the method.
                            FoundLine = 1;
                            // Every field is captured into locals before any write. The copy loop
                            // builds from these locals, and the original entry is written only in
                            // the move branch.
                            X1 = ((MainForm)F).LineObject[b].X1Real;
                            Y1 = ((MainForm)F).LineObject[b].Y1Real;
                            Z1 = ((MainForm)F).LineObject[b].Z1Real;
                            X2 = ((MainForm)F).LineObject[b].X2Real;
                            Y2 = ((MainForm)F).LineObject[b].Y2Real;
                            Z2 = ((MainForm)F).LineObject[b].Z2Real;
                            Color = ((MainForm)F).LineObject[b].Color;
                            Width = ((MainForm)F).LineObject[b].Width;
                            Style = ((MainForm)F).LineObject[b].Style;
                            InLayer = ((MainForm)F).LineObject[b].InLayer;
                            InPolyLine = ((MainForm)F).LineObject[b].InPolyLine;
                            InBlock = ((MainForm)F).LineObject[b].InBlock;
                            InClosedPolyLine = ((MainForm)F).LineObject[b].InClosedPolyLine;
                            // start picks the first copy step. It is 1 when the original stays in
                            // place and 2 when the original has itself taken step 1.
                            int start = 1;
                            // In the move branch the original is shifted in place by one step, and
                            // the locals keep the shifted coordinates so the copy loop carries on
                            // from there. Z1Real and Z2Real are written back unchanged.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X1 = X1 + dx;
                                Y1 = Y1 + dy;
                                X2 = X2 + dx;
                                Y2 = Y2 + dy;
                                ((MainForm)F).LineObject[b].X1Real = X1;
                                ((MainForm)F).LineObject[b].Y1Real = Y1;
                                ((MainForm)F).LineObject[b].Z1Real = Z1;
                                ((MainForm)F).LineObject[b].X2Real = X2;
                                ((MainForm)F).LineObject[b].Y2Real = Y2;
                                ((MainForm)F).LineObject[b].Z2Real = Z2;
                            }
                            // Each pass adds one more (dx, dy) to the running coordinates, so copy
                            // n sits n steps from the values the locals held on entering the loop.
                            // Example: X1 0, dx 5, start 1 and Number 2 give copies with X1 at 5
                            // and 10.
                            for (int i = start; i < Number + 1; i++)
                            {
                                X1 = X1 + dx;
                                Y1 = Y1 + dy;
                                X2 = X2 + dx;
                                Y2 = Y2 + dy;
                                // A copy is appended by raising the count first and then storing a
                                // new object at that index, so the count always equals the last
                                // used slot. Indexing past the form array's length throws
                                // IndexOutOfRangeException.
                                Myglobals.LineObjectNumber = Myglobals.LineObjectNumber + 1;
                                // The copy takes color, width, style, layer and block from the
                                // original. Its InPolyLine and InClosedPolyLine are set to 0, so a
                                // copied line is not linked to the original's polyline. Selected
                                // is not assigned; it keeps whatever the new object starts with.
                                LineObjects myLine = new LineObjects();
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber] = myLine;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].X1Real = X1;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Y1Real = Y1;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Z1Real = Z1;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].X2Real = X2;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Y2Real = Y2;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Z2Real = Z2;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Color = Color;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Width = Width;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].Style = Style;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InLayer = InLayer;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InPolyLine = 0;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InBlock = InBlock;
                                ((MainForm)F).LineObject[Myglobals.LineObjectNumber].InClosedPolyLine = 0;
                            }
                        }
                    }
                }
            }

            // Circles follow the same pattern as lines but have a single center. Only XReal and
            // YReal change, while ZReal and Diameter are carried over as they are.
            for (b = 1; b <= Myglobals.CircleObjectNumber; b++)
            {

                if (((MainForm)F).CircleObject[b].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).CircleObject[b].Selected == 2) | (((MainForm)F).CircleObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            // The center, diameter and drawing attributes are read before any
                            // write, so the copies are built from the entry's state at the moment
                            // it was matched.
                            X = ((MainForm)F).CircleObject[b].XReal;
                            Y = ((MainForm)F).CircleObject[b].YReal;
                            Z = ((MainForm)F).CircleObject[b].ZReal;
                            Dia1 = ((MainForm)F).CircleObject[b].Diameter;
                            Color = ((MainForm)F).CircleObject[b].Color;
                            Width = ((MainForm)F).CircleObject[b].Width;
                            Style = ((MainForm)F).CircleObject[b].Style;
                            InLayer = ((MainForm)F).CircleObject[b].InLayer;
                            InBlock = ((MainForm)F).CircleObject[b].InBlock;
                            int start = 1;
                            // In the move branch only XReal and YReal of the original are
                            // rewritten; ZReal and every other field stay as they were.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).CircleObject[b].XReal = X;
                                ((MainForm)F).CircleObject[b].YReal = Y;
                            }
                            // Copy n of a circle is placed n steps beyond the center held in X and
                            // Y on entering this loop. That center is already one step out when
                            // the move branch has run.
                            for (int i = start; i < Number + 1; i++)
                            {
                                X = X + dx;
                                Y = Y + dy;
                                Myglobals.CircleObjectNumber = Myglobals.CircleObjectNumber + 1;
                                CircleObjects MyCir = new CircleObjects();
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber] = MyCir;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].XReal = X;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].YReal = Y;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].ZReal = Z;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Diameter = Dia1;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Color = Color;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Width = Width;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].Style = Style;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].InLayer = InLayer;
                                ((MainForm)F).CircleObject[Myglobals.CircleObjectNumber].InBlock = InBlock;
                            }
                        }
                    }
                }
            }
            // Arcs keep their Diameter, Angle1 and Angle2 unchanged, so a translated copy spans
            // the same angles around its new center.
            for (b = 1; b <= Myglobals.ArchObjectNumber; b++)
            {

                if (((MainForm)F).ArchObject[b].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).ArchObject[b].Selected == 2) | (((MainForm)F).ArchObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            // DiaRound holds the arc's Diameter, which keeps it apart from the
                            // Dia1 that circles and ellipses use; both are plain copies, though.
                            X = ((MainForm)F).ArchObject[b].XReal;
                            Y = ((MainForm)F).ArchObject[b].YReal;
                            Z = ((MainForm)F).ArchObject[b].ZReal;
                            DiaRound = ((MainForm)F).ArchObject[b].Diameter;
                            Ang1 = ((MainForm)F).ArchObject[b].Angle1;
                            Ang2 = ((MainForm)F).ArchObject[b].Angle2;
                            Color = ((MainForm)F).ArchObject[b].Color;
                            Width = ((MainForm)F).ArchObject[b].Width;
                            Style = ((MainForm)F).ArchObject[b].Style;
                            InLayer = ((MainForm)F).ArchObject[b].InLayer;
                            InBlock = ((MainForm)F).ArchObject[b].InBlock;
                            int start = 1;
                            // Moving an arc rewrites only its center, because its size and angles
                            // do not depend on position.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).ArchObject[b].XReal = X;
                                ((MainForm)F).ArchObject[b].YReal = Y;
                            }
                            for (int i = start; i < Number + 1; i++)
                            {
                                X = X + dx;
                                Y = Y + dy;
                                Myglobals.ArchObjectNumber = Myglobals.ArchObjectNumber + 1;
                                ArchObjects MyArc = new ArchObjects();
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber] = MyArc;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].XReal = X;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].YReal = Y;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].ZReal = Z;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Diameter = DiaRound;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Angle1 = Ang1;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Angle2 = Ang2;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Color = Color;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Width = Width;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].Style = Style;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].InLayer = InLayer;
                                ((MainForm)F).ArchObject[Myglobals.ArchObjectNumber].InBlock = InBlock;
                            }
                        }
                    }
                }
            }

            // Ellipses carry two diameters and a RotatedAngle, all copied unchanged; translating
            // one moves only its center.
            for (b = 1; b <= Myglobals.EllipseObjectNumber; b++)
            {

                if (((MainForm)F).EllipseObject[b].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).EllipseObject[b].Selected == 2) | (((MainForm)F).EllipseObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            X = ((MainForm)F).EllipseObject[b].XReal;
                            Y = ((MainForm)F).EllipseObject[b].YReal;
                            Z = ((MainForm)F).EllipseObject[b].ZReal;
                            Dia1 = ((MainForm)F).EllipseObject[b].Diameter1;
                            Dia2 = ((MainForm)F).EllipseObject[b].Diameter2;
                            Ang = ((MainForm)F).EllipseObject[b].RotatedAngle;
                            Color = ((MainForm)F).EllipseObject[b].Color;
                            Width = ((MainForm)F).EllipseObject[b].Width;
                            Style = ((MainForm)F).EllipseObject[b].Style;
                            InLayer = ((MainForm)F).EllipseObject[b].InLayer;
                            InBlock = ((MainForm)F).EllipseObject[b].InBlock;
                            int start = 1;
                            // The move branch again rewrites only XReal and YReal, so the rotation
                            // and both diameters of the original stay as they were.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).EllipseObject[b].XReal = X;
                                ((MainForm)F).EllipseObject[b].YReal = Y;
                            }
                            for (int i = start; i < Number + 1; i++)
                            {
                                X = X + dx;
                                Y = Y + dy;
                                Myglobals.EllipseObjectNumber = Myglobals.EllipseObjectNumber + 1;
                                EllipseObjects MyEll = new EllipseObjects();
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber] = MyEll;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].XReal = X;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].YReal = Y;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].ZReal = Z;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Diameter1 = Dia1;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Diameter2 = Dia2;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].RotatedAngle = Ang;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Color = Color;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Width = Width;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].Style = Style;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].InLayer = InLayer;
                                ((MainForm)F).EllipseObject[Myglobals.EllipseObjectNumber].InBlock = InBlock;
                            }
                        }
                    }
                }
            }

            // Text objects copy the string, size, width, height, font, style and rotation. Only
            // the anchor in XReal/YReal moves.
            for (b = 1; b <= Myglobals.TextObjectNumber; b++)
            {

                if (((MainForm)F).TextObject[b].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).TextObject[b].Selected == 2) | (((MainForm)F).TextObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            X = ((MainForm)F).TextObject[b].XReal;
                            Y = ((MainForm)F).TextObject[b].YReal;
                            Z = ((MainForm)F).TextObject[b].ZReal;
                            Val = ((MainForm)F).TextObject[b].Val;
                            Size = ((MainForm)F).TextObject[b].Size;
                            Width = ((MainForm)F).TextObject[b].Width;
                            Height = ((MainForm)F).TextObject[b].Height;
                            Color = ((MainForm)F).TextObject[b].Color;
                            FontN = ((MainForm)F).TextObject[b].FontName;
                            Ang = ((MainForm)F).TextObject[b].RotatedAngle;
                            Style = ((MainForm)F).TextObject[b].Style;
                            InLayer = ((MainForm)F).TextObject[b].InLayer;
                            InBlock = ((MainForm)F).TextObject[b].InBlock;
                            int start = 1;
                            // Moving text shifts only its anchor point; rotation, size and font
                            // keep their values.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).TextObject[b].XReal = X;
                                ((MainForm)F).TextObject[b].YReal = Y;
                            }
                            // Each text copy gets the same Val string and the same FontName as the
                            // source, with its anchor advanced one step per pass.
                            for (int i = start; i < Number + 1; i++)
                            {
                                X = X + dx;
                                Y = Y + dy;
                                Myglobals.TextObjectNumber = Myglobals.TextObjectNumber + 1;
                                TextObjects MyTxt = new TextObjects();
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber] = MyTxt;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].XReal = X;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].YReal = Y;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].ZReal = Z;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Color = Color;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Val = Val;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Size = Size;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Width = Width;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Height = Height;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].Style = Style;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].InLayer = InLayer;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].InBlock = InBlock;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].FontName = FontN;
                                ((MainForm)F).TextObject[Myglobals.TextObjectNumber].RotatedAngle = Ang;
                            }
                        }
                    }
                }
            }
            // Dimensions are matched on the Z of their text, not on the Z of their segment ends.
            // LineNumber gives how many segments the object holds in its 1-based
            // X1Real/Y1Real/X2Real/Y2Real arrays.
            for (b = 1; b <= Myglobals.DimensionObjectNumber; b++)
            {

                if (((MainForm)F).DimensionObject[b].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).DimensionObject[b].Selected == 2) | (((MainForm)F).DimensionObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            KD = ((MainForm)F).DimensionObject[b].LineNumber;
                            // The temp arrays have KD + 1 slots so that indices 1..KD line up with
                            // the object's 1-based arrays, and slot 0 is not used. With KD 0 the
                            // arrays have length 1, no segment is touched, and only the text
                            // anchor moves.
                            tX1 = new double[KD + 1];
                            tY1 = new double[KD + 1];
                            double[] tX2 = new double[KD + 1];
                            double[] tY2 = new double[KD + 1];
                            // The segment ends are copied out before any write, so the move branch
                            // and the copy loop both start from the same values.
                            for (int tb = 1; tb <= KD; tb++)
                            {
                                tX1[tb] = ((MainForm)F).DimensionObject[b].X1Real[tb];
                                tY1[tb] = ((MainForm)F).DimensionObject[b].Y1Real[tb];
                                tX2[tb] = ((MainForm)F).DimensionObject[b].X2Real[tb];
                                tY2[tb] = ((MainForm)F).DimensionObject[b].Y2Real[tb];
                            }
                            X = ((MainForm)F).DimensionObject[b].TextXReal;
                            Y = ((MainForm)F).DimensionObject[b].TextYReal;
                            Z = ((MainForm)F).DimensionObject[b].TextZReal;
                            // Position, Val and TextSize are carried over unchanged. Val is the
                            // stored dimension value, so it is not recomputed after a translation.
                            Ang = ((MainForm)F).DimensionObject[b].Position;
                            DimVal = ((MainForm)F).DimensionObject[b].Val;
                            Size = ((MainForm)F).DimensionObject[b].TextSize;
                            InLayer = ((MainForm)F).DimensionObject[b].InLayer;
                            InBlock = ((MainForm)F).DimensionObject[b].InBlock;
                            Color = ((MainForm)F).DimensionObject[b].Color;
                            int start = 1;
                            // In the move branch every segment end and the text anchor of the
                            // original shift by one step, and TextZReal is written back unchanged.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                    tX2[tc] = tX2[tc] + dx;
                                    tY2[tc] = tY2[tc] + dy;
                                }
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    ((MainForm)F).DimensionObject[b].X1Real[tc] = tX1[tc];
                                    ((MainForm)F).DimensionObject[b].Y1Real[tc] = tY1[tc];
                                    ((MainForm)F).DimensionObject[b].X2Real[tc] = tX2[tc];
                                    ((MainForm)F).DimensionObject[b].Y2Real[tc] = tY2[tc];
                                }
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).DimensionObject[b].TextXReal = X;
                                ((MainForm)F).DimensionObject[b].TextYReal = Y;
                                ((MainForm)F).DimensionObject[b].TextZReal = Z;
                            }
                            // Each copy shifts the same temp arrays one more step before writing
                            // them out, so copy n sits n steps beyond their values on entering
                            // this loop. The temp arrays are reused across copies rather than
                            // reallocated.
                            for (int i = start; i < Number + 1; i++)
                            {
                                Myglobals.DimensionObjectNumber = Myglobals.DimensionObjectNumber + 1;
                                DimensionObjects MyDim = new DimensionObjects();
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber] = MyDim;
                                // The copy's X1Real..Z2Real arrays are written by index, so the
                                // new DimensionObjects needs at least KD + 1 slots in each of
                                // them.
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                    tX2[tc] = tX2[tc] + dx;
                                    tY2[tc] = tY2[tc] + dy;
                                }
                                // Unlike the moved original, each copy has Z1Real and Z2Real of
                                // every segment set to the text Z.
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].X1Real[tc] = tX1[tc];
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Y1Real[tc] = tY1[tc];
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].X2Real[tc] = tX2[tc];
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Y2Real[tc] = tY2[tc];
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Z1Real[tc] = Z;
                                    ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Z2Real[tc] = Z;
                                }
                                // The text anchor advances after the segments but within the same
                                // pass, so text and segments of a copy are always the same number
                                // of steps from where they started.
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].LineNumber = KD;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextXReal = X;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextYReal = Y;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextZReal = Z;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Position = Ang;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Val = DimVal;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].TextSize = Size;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].InLayer = InLayer;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].InBlock = InBlock;
                                ((MainForm)F).DimensionObject[Myglobals.DimensionObjectNumber].Color = Color;
                            }
                        }
                    }
                }
            }
            // Elliptical arcs combine the ellipse fields (two diameters and RotatedAngle) with the
            // Angle1/Angle2 bounds of an arc.
            for (b = 1; b <= Myglobals.ArchEllipseObjectNumber; b++)
            {

                if (((MainForm)F).ArchEllipseObject[b].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).ArchEllipseObject[b].Selected == 2) | (((MainForm)F).ArchEllipseObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            X = ((MainForm)F).ArchEllipseObject[b].XReal;
                            Y = ((MainForm)F).ArchEllipseObject[b].YReal;
                            Z = ((MainForm)F).ArchEllipseObject[b].ZReal;
                            Dia1 = ((MainForm)F).ArchEllipseObject[b].Diameter1;
                            Dia2 = ((MainForm)F).ArchEllipseObject[b].Diameter2;
                            Ang = ((MainForm)F).ArchEllipseObject[b].RotatedAngle;
                            Ang1 = ((MainForm)F).ArchEllipseObject[b].Angle1;
                            Ang2 = ((MainForm)F).ArchEllipseObject[b].Angle2;
                            Color = ((MainForm)F).ArchEllipseObject[b].Color;
                            Width = ((MainForm)F).ArchEllipseObject[b].Width;
                            Style = ((MainForm)F).ArchEllipseObject[b].Style;
                            InLayer = ((MainForm)F).ArchEllipseObject[b].InLayer;
                            InBlock = ((MainForm)F).ArchEllipseObject[b].InBlock;
                            int start = 1;
                            // The move branch shifts the center and then calls
                            // CalculateArchEllipseTwoPoints. All other stored fields of the
                            // original stay as they were.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                X = X + dx;
                                Y = Y + dy;
                                ((MainForm)F).ArchEllipseObject[b].XReal = X;
                                ((MainForm)F).ArchEllipseObject[b].YReal = Y;
                                // CalculateArchEllipseTwoPoints is called after XReal/YReal are
                                // written and receives the moved center. It also gets half of each
                                // stored diameter, together with Angle1, Angle2 and RotatedAngle.
                                CalculateArchEllipseTwoPoints(b, X, Y, Dia1 / 2, Dia2 / 2, Ang1, Ang2, Ang);
                            }
                            // Copy n is placed n steps beyond the center held in X and Y on
                            // entering this loop, so with deleteOriginal 1 the first copy lands
                            // two steps from the original's starting point.
                            for (int i = start; i < Number + 1; i++)
                            {
                                X = X + dx;
                                Y = Y + dy;
                                Myglobals.ArchEllipseObjectNumber = Myglobals.ArchEllipseObjectNumber + 1;
                                ArchEllipseObjects MyArc = new ArchEllipseObjects();
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber] = MyArc;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].XReal = X;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].YReal = Y;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].ZReal = Z;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter1 = Dia1;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter2 = Dia2;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle1 = Ang1;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle2 = Ang2;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].RotatedAngle = Ang;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Color = Color;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Width = Width;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Style = Style;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InLayer = InLayer;
                                ((MainForm)F).ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InBlock = InBlock;
                                // For a copy, the call comes only after every field of the new
                                // entry is set. It is passed the new index
                                // Myglobals.ArchEllipseObjectNumber, so it targets the copy rather
                                // than entry b.
                                CalculateArchEllipseTwoPoints(Myglobals.ArchEllipseObjectNumber, X, Y, Dia1 / 2, Dia2 / 2, Ang1, Ang2, Ang);

                            }
                        }
                    }
                }
            }

            // Regions are matched on the Z of their first point only. PointNumbers gives how many
            // 1-based points the region holds.
            for (b = 1; b <= Myglobals.RegionObjectNumber; b++)
            {

                if (((MainForm)F).RegionObject[b].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).RegionObject[b].Selected == 2) | (((MainForm)F).RegionObject[b].Selected == 1))
                    {
                        {
                            FoundLine = 1;
                            KD = ((MainForm)F).RegionObject[b].PointNumbers;
                            Z = ((MainForm)F).RegionObject[b].ZReal[1];
                            // The point arrays have KD + 1 slots for indices 1..KD, and Z is taken
                            // from point 1 alone.
                            tX1 = new double[KD + 1];
                            tY1 = new double[KD + 1];
                            for (int tb = 1; tb <= KD; tb++)
                            {
                                tX1[tb] = ((MainForm)F).RegionObject[b].XReal[tb];
                                tY1[tb] = ((MainForm)F).RegionObject[b].YReal[tb];
                            }
                            InLayer = ((MainForm)F).RegionObject[b].InLayer;
                            InBlock = ((MainForm)F).RegionObject[b].InBlock;
                            // Fill settings (Transparency, HatchType, HatchName, ForeColor,
                            // BackColor and Type) are copied as they are; only point coordinates
                            // move.
                            Tran = ((MainForm)F).RegionObject[b].Transparency;
                            HatchType = ((MainForm)F).RegionObject[b].HatchType;
                            HatchN = ((MainForm)F).RegionObject[b].HatchName;
                            ForeCol = ((MainForm)F).RegionObject[b].ForeColor;
                            BackCol = ((MainForm)F).RegionObject[b].BackColor;
                            Type = ((MainForm)F).RegionObject[b].Type;
                            int start = 1;
                            // In the move branch every point of the original shifts one step. Its
                            // ZReal values are not rewritten.
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                }
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    ((MainForm)F).RegionObject[b].XReal[tc] = tX1[tc];
                                    ((MainForm)F).RegionObject[b].YReal[tc] = tY1[tc];
                                }
                            }
                            // Each copy shifts the shared temp arrays one more step, and every one
                            // of its KD points gets ZReal set to point 1's Z. The moved original
                            // keeps its own per-point ZReal.
                            for (int i = start; i < Number + 1; i++)
                            {
                                Myglobals.RegionObjectNumber = Myglobals.RegionObjectNumber + 1;
                                RegionObjects Myreg = new RegionObjects();
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber] = Myreg;
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                }
                                for (int tc = 1; tc <= KD; tc++)
                                {
                                    ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].XReal[tc] = tX1[tc];
                                    ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].YReal[tc] = tY1[tc];
                                    ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].ZReal[tc] = Z;
                                }
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].PointNumbers = KD;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].InLayer = InLayer;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].InBlock = InBlock;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].Transparency = Tran;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].HatchType = HatchType;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].HatchName = HatchN;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].ForeColor = ForeCol;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].BackColor = BackCol;
                                ((MainForm)F).RegionObject[Myglobals.RegionObjectNumber].Type = Type;
                            }
                        }
                    }
                }
            }

            // BarArray lists the indices 1..BarsNumber as they stand before any bar is copied. The
            // InLine/InREC look-ups below therefore see only bars that already existed, never the
            // copies this method appends.
            int[] BarArray = new int[Myglobals.BarsNumber + 1];
            for (int tc = 1; tc <= Myglobals.BarsNumber; tc++)
                BarArray[tc] = tc;
            // RecArray does the same for MultiLineBarsG indices. Because it is built before the
            // rec-bar loop, the shape look-ups below do not include rec bars copied in that loop.
            int[] RecArray = new int[Myglobals.RecBarsNumber + 1];
            for (int tc = 1; tc <= Myglobals.RecBarsNumber; tc++)
                RecArray[tc] = tc;
            // Only bars whose Type is 1 are moved or copied by this loop. Other bars are not
            // written here; they are passed to AddBarsToTie from the owner loops below when their
            // owner is selected.
            for (b = 1; b <= Myglobals.BarsNumber; b++)
            {

                if (((MainForm)F).BarG[b].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)F).BarG[b].Type == 1)
                    {
                        if ((((MainForm)F).BarG[b].Selected == 2) | (((MainForm)F).BarG[b].Selected == 1))
                        {
                            {
                                FoundBar = 1;
                                gx = ((MainForm)F).BarG[b].XR;
                                gy = ((MainForm)F).BarG[b].YR;
                                gz = ((MainForm)F).BarG[b].ZR;
                                Dia1 = ((MainForm)F).BarG[b].DR;
                                scale = ((MainForm)F).BarG[b].Scale;
                                // InLayer is reused to hold the bar's InLine and is written back
                                // to InLine on each copy, so a copied bar points at the same line
                                // bar as its source.
                                InLayer = ((MainForm)F).BarG[b].InLine;
                                type = ((MainForm)F).BarG[b].Type;
                                inED = ((MainForm)F).BarG[b].InED;
                                inREC = ((MainForm)F).BarG[b].InREC;
                                corner = ((MainForm)F).BarG[b].Corner;
                                incircle = ((MainForm)F).BarG[b].InCircle;
                                int start = 1;
                                // In the move branch the bar's XR and YR shift one step and ZR is
                                // written back unchanged.
                                if (deleteOriginal == 1)
                                {
                                    start = 2;
                                    gx = gx + dx;
                                    gy = gy + dy;
                                    ((MainForm)F).BarG[b].XR = gx;
                                    ((MainForm)F).BarG[b].YR = gy;
                                    ((MainForm)F).BarG[b].ZR = gz;
                                }
                                // Each copy advances gx/gy one more step and carries over DR,
                                // Scale, Type, InED, InREC, Corner and InCircle unchanged.
                                for (int i = start; i < Number + 1; i++)
                                {
                                    gx = gx + dx;
                                    gy = gy + dy;
                                    Myglobals.BarsNumber = Myglobals.BarsNumber + 1;
                                    BarsG MyBar = new BarsG();
                                    ((MainForm)F).BarG[Myglobals.BarsNumber] = MyBar;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].XR = gx;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].YR = gy;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].ZR = gz;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].DR = Dia1;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].Scale = scale;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].InLine = InLayer;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].Type = type;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].InED = inED;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].InREC = inREC;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].Corner = corner;
                                    ((MainForm)F).BarG[Myglobals.BarsNumber].InCircle = incircle;
                                }
                            }
                        }
                    }
                }
            }
            // Line bars are matched on Z1R and on Selected. The bars belonging to line bar i are
            // collected before the line bar or any of its bars is changed.
            for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
            {
                if (((MainForm)F).LineBarG[i].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).LineBarG[i].Selected == 2) | (((MainForm)F).LineBarG[i].Selected == 1))
                    {
                        // ToArray runs the query at once, so the lambda reads the captured loop
                        // variable i at its current value. A deferred query would instead see
                        // whatever value i had when it was finally enumerated.
                        barList = BarArray.Where(x => ((MainForm)F).BarG[x].InLine == i).ToArray();
                        FoundBar = 1;
                        grx1 = ((MainForm)F).LineBarG[i].X1R;
                        gry1 = ((MainForm)F).LineBarG[i].Y1R;
                        gz = ((MainForm)F).LineBarG[i].Z1R;
                        grx2 = ((MainForm)F).LineBarG[i].X2R;
                        gry2 = ((MainForm)F).LineBarG[i].Y2R;
                        gz2 = ((MainForm)F).LineBarG[i].Z2R;
                        // ZR, DR, BarsNumbers, Distance and HasEndBars (held in temp2) are copied
                        // unchanged; only the two ends move.
                        gzR = ((MainForm)F).LineBarG[i].ZR;
                        Dia1 = ((MainForm)F).LineBarG[i].DR;
                        barNo = ((MainForm)F).LineBarG[i].BarsNumbers;
                        distance = ((MainForm)F).LineBarG[i].Distance;
                        temp2 = ((MainForm)F).LineBarG[i].HasEndBars;
                        int start = 1;
                        // In the move branch both ends shift one step. Each member bar then goes
                        // to AddBarsToTie with a one-step offset, line bar i in the fourth slot
                        // and 1 in the last slot. The copy calls pass 0 in that last slot.
                        if (deleteOriginal == 1)
                        {
                            start = 2;
                            grx1 = grx1 + dx;
                            gry1 = gry1 + dy;
                            grx2 = grx2 + dx;
                            gry2 = gry2 + dy;
                            ((MainForm)F).LineBarG[i].X1R = grx1;
                            ((MainForm)F).LineBarG[i].Y1R = gry1;
                            ((MainForm)F).LineBarG[i].Z1R = gz;
                            ((MainForm)F).LineBarG[i].X2R = grx2;
                            ((MainForm)F).LineBarG[i].Y2R = gry2;
                            ((MainForm)F).LineBarG[i].Z2R = gz2;

                            for (int ba = 0; ba < barList.Length; ba++)
                            {
                                brNo = barList[ba];
                                AddBarsToTie(brNo, dx, dy, i, 0, 0, 1);
                            }
                        }
                        // myTemp counts copies from 1 whatever start is. The member bars get
                        // myTemp steps, while the copy's ends sit start - 1 + myTemp steps from
                        // the line bar's position on entry. Example with deleteOriginal 1 and dx
                        // 10: the first copy's ends are 20 out, while its bars get an offset of 10
                        // from bars already handed one step in the move branch.
                        myTemp = 0;
                        for (int i1 = start; i1 < Number + 1; i1++)
                        {
                            myTemp = myTemp + 1;
                            grx1 = grx1 + dx;
                            gry1 = gry1 + dy;
                            grx2 = grx2 + dx;
                            gry2 = gry2 + dy;
                            // The new line bar's index is what AddBarsToTie receives below, which
                            // ties the bar copies to this copy rather than to i.
                            Myglobals.LineBarsNumber = Myglobals.LineBarsNumber + 1;
                            LineBarsG myLinebar = new LineBarsG();
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber] = myLinebar;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].X1R = grx1;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Y1R = gry1;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Z1R = gz;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].X2R = grx2;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Y2R = gry2;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Z2R = gz2;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].ZR = gzR;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].DR = Dia1;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].BarsNumbers = barNo;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].Distance = distance;
                            ((MainForm)F).LineBarG[Myglobals.LineBarsNumber].HasEndBars = temp2;

                            // Every bar collected in barList is passed once per copy, so each copy
                            // line bar gets its own set of bars offset by myTemp steps.
                            for (int ba = 0; ba < barList.Length; ba++)
                            {
                                brNo = barList[ba];
                                AddBarsToTie(brNo, myTemp * dx, myTemp * dy, Myglobals.LineBarsNumber, 0, 0, 0);
                            }
                        }
                    }
                }
            }

            // This loop covers the MultiLineBarsG entries. The level test reads EDZ1R[1] and the
            // selection test reads EDSelected[1], so the first edge alone decides both.
            for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
            {
                if (((MainForm)F).MultiLineBarsG[i].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 2) | (((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 1))
                    {
                        // Entries with a non-zero InRecShape, InFlangedWallShape or InTeeShape are
                        // skipped here; they are reached through AddTieToRec from the shape loops
                        // below. The & operator on bools evaluates all three tests and gives the
                        // same result as &&.
                        if (((MainForm)F).MultiLineBarsG[i].InRecShape == 0 & ((MainForm)F).MultiLineBarsG[i].InFlangedWallShape == 0 & ((MainForm)F).MultiLineBarsG[i].InTeeShape == 0)
                        {

                            // emList holds the bars whose InREC equals i, taken from BarArray, so
                            // bar copies appended by the BarG loop above are not included.
                            emList = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == i).ToArray();
                            FoundBar = 1;
                            // selected is PointNumbers. The temp arrays are sized selected + 2 and
                            // filled for indices 1..selected + 1, one slot beyond PointNumbers, so
                            // the source arrays need at least selected + 2 entries.
                            selected = ((MainForm)F).MultiLineBarsG[i].PointNumbers;
                            gz = ((MainForm)F).MultiLineBarsG[i].EDZ1R[1];
                            tX1 = new double[selected + 2];
                            tY1 = new double[selected + 2];
                            double[] tX2 = new double[selected + 2];
                            double[] tY2 = new double[selected + 2];
                            double[] tcx = new double[selected + 2];
                            double[] tcy = new double[selected + 2];
                            double[] ctcx = new double[selected + 2];
                            double[] ctcy = new double[selected + 2];
                            // Edge ends, points and corner points are all copied out first, so the
                            // move branch and every copy pass shift the same running values.
                            for (int tc = 1; tc <= selected + 1; tc++)
                            {
                                tX1[tc] = ((MainForm)F).MultiLineBarsG[i].EDX1R[tc];
                                tY1[tc] = ((MainForm)F).MultiLineBarsG[i].EDY1R[tc];
                                tX2[tc] = ((MainForm)F).MultiLineBarsG[i].EDX2R[tc];
                                tY2[tc] = ((MainForm)F).MultiLineBarsG[i].EDY2R[tc];
                                tcx[tc] = ((MainForm)F).MultiLineBarsG[i].PointXR[tc];
                                tcy[tc] = ((MainForm)F).MultiLineBarsG[i].PointYR[tc];
                                ctcx[tc] = ((MainForm)F).MultiLineBarsG[i].CornerXR[tc];
                                ctcy[tc] = ((MainForm)F).MultiLineBarsG[i].CornerYR[tc];
                            }
                            int start = 1;
                            // ccx and ccy start at 0 because they are sums. The copy loop resets
                            // them on each pass, so every center is averaged afresh.
                            ccx = 0;
                            ccy = 0;
                            if (deleteOriginal == 1)
                            {
                                start = 2;
                                for (int tc = 1; tc <= selected + 1; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                    tX2[tc] = tX2[tc] + dx;
                                    tY2[tc] = tY2[tc] + dy;
                                    tcx[tc] = tcx[tc] + dx;
                                    tcy[tc] = tcy[tc] + dy;
                                    ctcx[tc] = ctcx[tc] + dx;
                                    ctcy[tc] = ctcy[tc] + dy;
                                    // Only points 1..selected - 1 enter the center sum, and the
                                    // sum is divided by selected - 1, giving their mean. Example:
                                    // selected 5 with shifted PointXR 0, 10, 10, 0 in slots 1..4
                                    // gives ccx = 20 / 4 = 5, and slots 5 and 6 move but are not
                                    // averaged. With selected 1 the sum is empty and 0/0 gives NaN
                                    // in double arithmetic.
                                    if (tc < selected)
                                    {
                                        ccx = ccx + tcx[tc];
                                        ccy = ccy + tcy[tc];
                                    }
                                }
                                ccx = ccx / (selected - 1);
                                ccy = ccy / (selected - 1);
                                ((MainForm)F).MultiLineBarsG[i].CenterX = ccx;
                                ((MainForm)F).MultiLineBarsG[i].CenterY = ccy;
                                ((MainForm)F).MultiLineBarsG[i].CenterZ = gz;
                                // Every Z array of the entry (edge ends, points and corners) is
                                // set to gz, the first edge's Z, placing them all on the level
                                // that matched.
                                for (int tc = 1; tc <= selected + 1; tc++)
                                {
                                    ((MainForm)F).MultiLineBarsG[i].EDX1R[tc] = tX1[tc];
                                    ((MainForm)F).MultiLineBarsG[i].EDY1R[tc] = tY1[tc];
                                    ((MainForm)F).MultiLineBarsG[i].EDZ1R[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[i].EDX2R[tc] = tX2[tc];
                                    ((MainForm)F).MultiLineBarsG[i].EDY2R[tc] = tY2[tc];
                                    ((MainForm)F).MultiLineBarsG[i].EDZ2R[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[i].PointXR[tc] = tcx[tc];
                                    ((MainForm)F).MultiLineBarsG[i].PointYR[tc] = tcy[tc];
                                    ((MainForm)F).MultiLineBarsG[i].PointZR[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[i].CornerXR[tc] = ctcx[tc];
                                    ((MainForm)F).MultiLineBarsG[i].CornerYR[tc] = ctcy[tc];
                                    ((MainForm)F).MultiLineBarsG[i].CornerZR[tc] = gz;
                                }
                                // Member bars go to AddBarsToTie with one step, rec-bar index i in
                                // the fifth slot and flag 1.
                                for (int ba = 0; ba < emList.Length; ba++)
                                {
                                    brNo = emList[ba];
                                    AddBarsToTie(brNo, dx, dy, 0, i, 0, 1);
                                }
                            }
                            // k counts copies from 1. Copy k sits k steps beyond the temp arrays'
                            // values on entering this loop, and its bars are passed k steps.
                            int k = 0;
                            for (int i1 = start; i1 < Number + 1; i1++)
                            {
                                k = k + 1;
                                ccx = 0;
                                ccy = 0;
                                Myglobals.RecBarsNumber = Myglobals.RecBarsNumber + 1;
                                // The copy takes its shape settings from entry i: rotation, scale,
                                // sizes, the tie, corner and ED diameters, and the start/end
                                // lengths, angles and directions. It is also marked as belonging
                                // to no shape, so it stays a standalone entry.
                                MultiLineBarsG Myrec = new MultiLineBarsG();
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber] = Myrec;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = ((MainForm)F).MultiLineBarsG[i].RotationAngle;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = ((MainForm)F).MultiLineBarsG[i].PointNumbers;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = 0;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].InFlangedWallShape = 0;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].InTeeShape = 0;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = ((MainForm)F).MultiLineBarsG[i].IsMain;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Scale = ((MainForm)F).MultiLineBarsG[i].Scale;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Width = ((MainForm)F).MultiLineBarsG[i].Width;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Height = ((MainForm)F).MultiLineBarsG[i].Height;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = ((MainForm)F).MultiLineBarsG[i].TIEDR;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].Type = ((MainForm)F).MultiLineBarsG[i].Type;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)F).MultiLineBarsG[i].EDDistance;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = ((MainForm)F).MultiLineBarsG[i].AnyPoint;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartL = ((MainForm)F).MultiLineBarsG[i].StartL;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndL = ((MainForm)F).MultiLineBarsG[i].EndL;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = ((MainForm)F).MultiLineBarsG[i].StartAngle;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = ((MainForm)F).MultiLineBarsG[i].EndAngle;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = ((MainForm)F).MultiLineBarsG[i].StartDIR;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = ((MainForm)F).MultiLineBarsG[i].EndDIR;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = ((MainForm)F).MultiLineBarsG[i].CORDR;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = ((MainForm)F).MultiLineBarsG[i].EDDR;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)F).MultiLineBarsG[i].EDDistance;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = ((MainForm)F).MultiLineBarsG[i].EDBarsNumbers;
                                // Corner points ctcx/ctcy shift along with the rest but never
                                // enter the center, which comes from the point coordinates alone.
                                for (int tc = 1; tc <= selected + 1; tc++)
                                {
                                    tX1[tc] = tX1[tc] + dx;
                                    tY1[tc] = tY1[tc] + dy;
                                    tX2[tc] = tX2[tc] + dx;
                                    tY2[tc] = tY2[tc] + dy;
                                    tcx[tc] = tcx[tc] + dx;
                                    tcy[tc] = tcy[tc] + dy;
                                    if (tc < selected)
                                    {
                                        ccx = ccx + tcx[tc];
                                        ccy = ccy + tcy[tc];
                                    }

                                    ctcx[tc] = ctcx[tc] + dx;
                                    ctcy[tc] = ctcy[tc] + dy;
                                }
                                // The copy's center is the mean of its own shifted points
                                // 1..selected - 1, using the same division as the move branch.
                                ccx = ccx / (selected - 1);
                                ccy = ccy / (selected - 1);
                                // PointSide, PointOffset, CornerDR, CornerAngle1 and CornerAngle2
                                // are read from entry i at the same index, so each copy keeps the
                                // source's per-point layout. The new entry's arrays need selected
                                // + 2 slots.
                                for (int tc = 1; tc <= selected + 1; tc++)
                                {
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[tc] = tX1[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[tc] = tY1[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[tc] = tX2[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[tc] = tY2[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[tc] = tcx[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[tc] = tcy[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[tc] = ctcx[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[tc] = ctcy[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[tc] = gz;
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[tc] = ((MainForm)F).MultiLineBarsG[i].PointSide[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[tc] = ((MainForm)F).MultiLineBarsG[i].PointOffset[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[tc] = ((MainForm)F).MultiLineBarsG[i].CornerDR[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[tc] = ((MainForm)F).MultiLineBarsG[i].CornerAngle1[tc];
                                    ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[tc] = ((MainForm)F).MultiLineBarsG[i].CornerAngle2[tc];
                                }
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = ccx;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = ccy;
                                ((MainForm)F).MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = gz;
                                // Bars go to AddBarsToTie with k steps and the new entry's index
                                // Myglobals.RecBarsNumber in the fifth slot, which ties them to
                                // this copy.
                                for (int ba = 0; ba < emList.Length; ba++)
                                {
                                    brNo = emList[ba];
                                    AddBarsToTie(brNo, k * dx, k * dy, 0, Myglobals.RecBarsNumber, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // RecShapeG entries are matched on CenterZ and EDSelected[1]. emList here lists the
            // MultiLineBarsG entries whose InRecShape equals i, taken from RecArray, which was
            // built before any rec bar was copied.
            for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
            {
                if (((MainForm)F).RecShapeG[i].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((((MainForm)F).RecShapeG[i].EDSelected[1] == 2) | (((MainForm)F).RecShapeG[i].EDSelected[1] == 1))
                    {
                        emList = RecArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InRecShape == i).ToArray();
                        FoundBar = 1;
                        // A RecShapeG is handled as 4 edges, held in slots 1..4 of arrays sized 6.
                        selected = 4;
                        tX1 = new double[selected + 2];
                        tY1 = new double[selected + 2];
                        double[] tX2 = new double[selected + 2];
                        double[] tY2 = new double[selected + 2];
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            tX1[tc] = ((MainForm)F).RecShapeG[i].EDX1R[tc];
                            tY1[tc] = ((MainForm)F).RecShapeG[i].EDY1R[tc];
                            tX2[tc] = ((MainForm)F).RecShapeG[i].EDX2R[tc];
                            tY2[tc] = ((MainForm)F).RecShapeG[i].EDY2R[tc];
                        }
                        int start = 1;
                        // The center is read once. Copies place theirs at ccx + i1 * dx from this
                        // entry value instead of accumulating it the way the edges do.
                        ccx = ((MainForm)F).RecShapeG[i].CenterX;
                        ccy = ((MainForm)F).RecShapeG[i].CenterY;
                        gz = ((MainForm)F).RecShapeG[i].CenterZ;
                        double dccx = 0;
                        double dccy = 0;
                        // In the move branch the edges and center shift one step and every edge Z
                        // is set to CenterZ. Each rec bar in the shape then goes to AddTieToRec
                        // with the shape index in the fourth slot.
                        if (deleteOriginal == 1)
                        {
                            start = 2;
                            for (int tc = 1; tc <= selected; tc++)
                            {
                                tX1[tc] = tX1[tc] + dx;
                                tY1[tc] = tY1[tc] + dy;
                                tX2[tc] = tX2[tc] + dx;
                                tY2[tc] = tY2[tc] + dy;
                            }
                            dccx = ccx + dx;
                            dccy = ccy + dy;
                            ((MainForm)F).RecShapeG[i].CenterX = dccx;
                            ((MainForm)F).RecShapeG[i].CenterY = dccy;
                            ((MainForm)F).RecShapeG[i].CenterZ = gz;
                            for (int tc = 1; tc <= selected; tc++)
                            {
                                ((MainForm)F).RecShapeG[i].EDX1R[tc] = tX1[tc];
                                ((MainForm)F).RecShapeG[i].EDY1R[tc] = tY1[tc];
                                ((MainForm)F).RecShapeG[i].EDZ1R[tc] = gz;
                                ((MainForm)F).RecShapeG[i].EDX2R[tc] = tX2[tc];
                                ((MainForm)F).RecShapeG[i].EDY2R[tc] = tY2[tc];
                                ((MainForm)F).RecShapeG[i].EDZ2R[tc] = gz;
                            }
                            // After each rec bar is handed over, the bars whose InREC equals that
                            // rec bar's number go to AddBarsToTie with the same single step and
                            // flag 1.
                            for (int ba = 0; ba < emList.Length; ba++)
                            {
                                brNo = emList[ba];
                                AddTieToRec(brNo, dx, dy, i, 0, 0, 1);
                                // The query captures brNo and runs at once through ToArray, so it
                                // reads the rec bar number of the current pass.
                                temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                                for (int bb = 0; bb < temArray.Length; bb++)
                                {
                                    brRB = temArray[bb];
                                    AddBarsToTie(brRB, dx, dy, 0, brRB, 0, 1);
                                }
                            }
                        }
                        // i1 is the total number of steps from the position on entry, so with
                        // start 2 the first copy is two steps out. Example: CenterX 100, dx 10,
                        // deleteOriginal 1 and Number 3 move the original to 110 and put copies at
                        // 120 and 130. The edges agree, because they were shifted once in the move
                        // branch and once more on each pass.
                        int k = 0;
                        for (int i1 = start; i1 < Number + 1; i1++)
                        {
                            k = k + 1;
                            Myglobals.RecShapeNumber = Myglobals.RecShapeNumber + 1;
                            RecShapesG Myrec1 = new RecShapesG();
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber] = Myrec1;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Scale = ((MainForm)F).RecShapeG[i].Scale;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].RotationAngle = ((MainForm)F).RecShapeG[i].RotationAngle;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Width = ((MainForm)F).RecShapeG[i].Width;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].Height = ((MainForm)F).RecShapeG[i].Height;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].HasReinforcment = ((MainForm)F).RecShapeG[i].HasReinforcment;
                            // When the source has reinforcement, the copy's ApplyedToRecBars is
                            // set to Myglobals.RecBarsNumber + 1. Rec bars are appended at the
                            // count plus one, so this is the slot the next appended rec bar will
                            // take.
                            if (((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].HasReinforcment != 0)
                            {
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].ApplyedToRecBars = Myglobals.RecBarsNumber + 1;
                            }
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDCoverR = ((MainForm)F).RecShapeG[i].EDCoverR;
                            // The edge temp arrays keep accumulating across passes, one more step
                            // each time, while the center is computed directly from i1.
                            for (int tc = 1; tc <= selected; tc++)
                            {
                                tX1[tc] = tX1[tc] + dx;
                                tY1[tc] = tY1[tc] + dy;
                                tX2[tc] = tX2[tc] + dx;
                                tY2[tc] = tY2[tc] + dy;
                            }
                            dccx = ccx + i1 * dx;
                            dccy = ccy + i1 * dy;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterX = dccx;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterY = dccy;
                            ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].CenterZ = gz;
                            for (int tc = 1; tc <= selected; tc++)
                            {
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDX1R[tc] = tX1[tc];
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDY1R[tc] = tY1[tc];
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDZ1R[tc] = gz;
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDX2R[tc] = tX2[tc];
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDY2R[tc] = tY2[tc];
                                ((MainForm)F).RecShapeG[Myglobals.RecShapeNumber].EDZ2R[tc] = gz;
                            }
                            // Each rec bar of the source shape goes to AddTieToRec with k steps
                            // and the new shape's index. Its bars then go to AddBarsToTie with k
                            // steps and Myglobals.RecBarsNumber, which is read after that call.
                            for (int ba = 0; ba < emList.Length; ba++)
                            {
                                brNo = emList[ba];
                                AddTieToRec(brNo, k * dx, k * dy, Myglobals.RecShapeNumber, 0, 0, 0);
                                temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                                for (int bb = 0; bb < temArray.Length; bb++)
                                {
                                    brRB = temArray[bb];
                                    AddBarsToTie(brRB, k * dx, k * dy, 0, Myglobals.RecBarsNumber, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // Flanged walls are matched on Selected alone, with no story-level test. Each one is
            // handled as 12 outline points in PointXReal/PointYReal plus a center.
            for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
            {
                if (((MainForm)F).FlangedWallShapeG[i].Selected == 2 || ((MainForm)F).FlangedWallShapeG[i].Selected == 1)
                {
                    emList = RecArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InFlangedWallShape == i).ToArray();
                    FoundBar = 1;
                    selected = 12;
                    tX1 = new double[selected + 2];
                    tY1 = new double[selected + 2];
                    // The points are copied into temp arrays of 14 slots, with 1..12 used, before
                    // any write.
                    for (int tc = 1; tc <= selected; tc++)
                    {
                        tX1[tc] = ((MainForm)F).FlangedWallShapeG[i].PointXReal[tc];
                        tY1[tc] = ((MainForm)F).FlangedWallShapeG[i].PointYReal[tc];
                    }
                    int start = 1;
                    ccx = ((MainForm)F).FlangedWallShapeG[i].CenterX;
                    ccy = ((MainForm)F).FlangedWallShapeG[i].CenterY;
                    double dccx = 0;
                    double dccy = 0;
                    // In the move branch the points and center shift one step. Each rec bar in the
                    // wall goes to AddTieToRec with the wall index in the fifth slot, and that rec
                    // bar's own bars go to AddBarsToTie.
                    if (deleteOriginal == 1)
                    {
                        start = 2;
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            tX1[tc] = tX1[tc] + dx;
                            tY1[tc] = tY1[tc] + dy;
                        }
                        dccx = ccx + dx;
                        dccy = ccy + dy;
                        ((MainForm)F).FlangedWallShapeG[i].CenterX = dccx;
                        ((MainForm)F).FlangedWallShapeG[i].CenterY = dccy;

                        for (int tc = 1; tc <= selected; tc++)
                        {
                            ((MainForm)F).FlangedWallShapeG[i].PointXReal[tc] = tX1[tc];
                            ((MainForm)F).FlangedWallShapeG[i].PointYReal[tc] = tY1[tc];
                        }
                        for (int ba = 0; ba < emList.Length; ba++)
                        {
                            brNo = emList[ba];
                            AddTieToRec(brNo, dx, dy, 0, i, 0, 1);
                            temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                            for (int bb = 0; bb < temArray.Length; bb++)
                            {
                                brRB = temArray[bb];
                                AddBarsToTie(brRB, dx, dy, 0, brRB, 0, 1);
                            }
                        }
                    }
                    int k = 0;
                    for (int i1 = start; i1 < Number + 1; i1++)
                    {
                        k = k + 1;
                        Myglobals.FlangedWallShapeNumber = Myglobals.FlangedWallShapeNumber + 1;
                        // The copy takes every length, width, flange, eccentricity and cover value
                        // from entry i unchanged; only the points and center are offset.
                        FlangedWallsG Myflg = new FlangedWallsG();
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber] = Myflg;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Scale = ((MainForm)F).FlangedWallShapeG[i].Scale;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RotationAngle = ((MainForm)F).FlangedWallShapeG[i].RotationAngle;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemSurrounded = ((MainForm)F).FlangedWallShapeG[i].StemSurrounded;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangSurrounded = ((MainForm)F).FlangedWallShapeG[i].LeftFlangSurrounded;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangSurrounded = ((MainForm)F).FlangedWallShapeG[i].RightFlangSurrounded;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Length = ((MainForm)F).FlangedWallShapeG[i].Length;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemWidth = ((MainForm)F).FlangedWallShapeG[i].StemWidth;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangWidth = ((MainForm)F).FlangedWallShapeG[i].LeftFlangWidth;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangLength = ((MainForm)F).FlangedWallShapeG[i].LeftFlangLength;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangWidth = ((MainForm)F).FlangedWallShapeG[i].RightFlangWidth;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangLength = ((MainForm)F).FlangedWallShapeG[i].RightFlangLength;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangEccen = ((MainForm)F).FlangedWallShapeG[i].LeftFlangEccen;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangEccen = ((MainForm)F).FlangedWallShapeG[i].RightFlangEccen;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1CoverR = ((MainForm)F).FlangedWallShapeG[i].ED1CoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2CoverR = ((MainForm)F).FlangedWallShapeG[i].ED2CoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3CoverR = ((MainForm)F).FlangedWallShapeG[i].ED3CoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4CoverR = ((MainForm)F).FlangedWallShapeG[i].ED4CoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED1LCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED2LCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED3LCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4LCoverR = ((MainForm)F).FlangedWallShapeG[i].ED4LCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED1RCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED2RCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED3RCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4RCoverR = ((MainForm)F).FlangedWallShapeG[i].ED4RCoverR;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment = ((MainForm)F).FlangedWallShapeG[i].HasReinforcment;
                        // With reinforcement, ApplyedToRecBars[1..3] get the next three rec-bar
                        // slots, RecBarsNumber + 1 to + 3, read before any rec bar for this copy
                        // is appended. Example: RecBarsNumber 7 gives 8, 9 and 10.
                        if (((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment != 0)
                        {
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[3] = Myglobals.RecBarsNumber + 3;
                        }
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            tX1[tc] = tX1[tc] + dx;
                            tY1[tc] = tY1[tc] + dy;
                        }
                        // The center again uses i1, the total step count from the entry value.
                        // This matches the points, which accumulate one step per pass.
                        dccx = ccx + i1 * dx;
                        dccy = ccy + i1 * dy;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterX = dccx;
                        ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterY = dccy;
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointXReal[tc] = tX1[tc];
                            ((MainForm)F).FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointYReal[tc] = tY1[tc];
                        }
                        // AddTieToRec receives the new wall's index in the fifth slot and a k-step
                        // offset, and the bars of each rec bar follow through AddBarsToTie.
                        for (int ba = 0; ba < emList.Length; ba++)
                        {
                            brNo = emList[ba];
                            AddTieToRec(brNo, k * dx, k * dy, 0, Myglobals.FlangedWallShapeNumber, 0, 0);
                            temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                            for (int bb = 0; bb < temArray.Length; bb++)
                            {
                                brRB = temArray[bb];
                                AddBarsToTie(brRB, k * dx, k * dy, 0, Myglobals.RecBarsNumber, 0, 0);
                            }
                        }
                    }
                }
            }
            // Tee shapes follow the flanged-wall pattern: selection alone decides, they have 8
            // outline points, and the shape index goes in the sixth argument slot of AddTieToRec.
            for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
            {
                if (((MainForm)F).TeeShapeG[i].Selected == 2 || ((MainForm)F).TeeShapeG[i].Selected == 1)
                {
                    emList = RecArray.Where(x => ((MainForm)F).MultiLineBarsG[x].InTeeShape == i).ToArray();
                    FoundBar = 1;
                    selected = 8;
                    tX1 = new double[selected + 2];
                    tY1 = new double[selected + 2];
                    for (int tc = 1; tc <= selected; tc++)
                    {
                        tX1[tc] = ((MainForm)F).TeeShapeG[i].PointXReal[tc];
                        tY1[tc] = ((MainForm)F).TeeShapeG[i].PointYReal[tc];
                    }
                    int start = 1;
                    ccx = ((MainForm)F).TeeShapeG[i].CenterX;
                    ccy = ((MainForm)F).TeeShapeG[i].CenterY;
                    double dccx = 0;
                    double dccy = 0;
                    // In the move branch the 8 points and the center of the original shift one
                    // step, and then its rec bars and their bars are handed over with that same
                    // step.
                    if (deleteOriginal == 1)
                    {
                        start = 2;
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            tX1[tc] = tX1[tc] + dx;
                            tY1[tc] = tY1[tc] + dy;
                        }
                        dccx = ccx + dx;
                        dccy = ccy + dy;
                        ((MainForm)F).TeeShapeG[i].CenterX = dccx;
                        ((MainForm)F).TeeShapeG[i].CenterY = dccy;

                        for (int tc = 1; tc <= selected; tc++)
                        {
                            ((MainForm)F).TeeShapeG[i].PointXReal[tc] = tX1[tc];
                            ((MainForm)F).TeeShapeG[i].PointYReal[tc] = tY1[tc];
                        }
                        for (int ba = 0; ba < emList.Length; ba++)
                        {
                            brNo = emList[ba];
                            AddTieToRec(brNo, dx, dy, 0, 0, i, 1);
                            temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                            for (int bb = 0; bb < temArray.Length; bb++)
                            {
                                brRB = temArray[bb];
                                AddBarsToTie(brRB, dx, dy, 0, brRB, 0, 1);
                            }
                        }
                    }
                    int k = 0;
                    for (int i1 = start; i1 < Number + 1; i1++)
                    {

                        k = k + 1;
                        Myglobals.TeeShapeNumber = Myglobals.TeeShapeNumber + 1;
                        // The copy takes the scale, rotation, all cover values, height, web
                        // thickness and flange sizes from entry i unchanged.
                        TeeShapesG Myflg = new TeeShapesG();
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber] = Myflg;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].Scale = ((MainForm)F).TeeShapeG[i].Scale;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].RotationAngle = ((MainForm)F).TeeShapeG[i].RotationAngle;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED1CoverR = ((MainForm)F).TeeShapeG[i].ED1CoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED2CoverR = ((MainForm)F).TeeShapeG[i].ED2CoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED3CoverR = ((MainForm)F).TeeShapeG[i].ED3CoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED4CoverR = ((MainForm)F).TeeShapeG[i].ED4CoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED1cCoverR = ((MainForm)F).TeeShapeG[i].ED1cCoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED2cCoverR = ((MainForm)F).TeeShapeG[i].ED2cCoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED3cCoverR = ((MainForm)F).TeeShapeG[i].ED3cCoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ED4cCoverR = ((MainForm)F).TeeShapeG[i].ED4cCoverR;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].Height = ((MainForm)F).TeeShapeG[i].Height;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].WebThickness = ((MainForm)F).TeeShapeG[i].WebThickness;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].FlangWidth = ((MainForm)F).TeeShapeG[i].FlangWidth;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].FlangThickness = ((MainForm)F).TeeShapeG[i].FlangThickness;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment = ((MainForm)F).TeeShapeG[i].HasReinforcment;
                        // With reinforcement, ApplyedToRecBars[1] and [2] get the next two rec-bar
                        // slots. Example: RecBarsNumber 7 gives 8 and 9.
                        if (((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment != 0)
                        {
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;
                        }
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            tX1[tc] = tX1[tc] + dx;
                            tY1[tc] = tY1[tc] + dy;
                        }
                        // As for the other shapes, the center is i1 steps from the entry value,
                        // while the points accumulate one step per pass.
                        dccx = ccx + i1 * dx;
                        dccy = ccy + i1 * dy;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].CenterX = dccx;
                        ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].CenterY = dccy;
                        for (int tc = 1; tc <= selected; tc++)
                        {
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].PointXReal[tc] = tX1[tc];
                            ((MainForm)F).TeeShapeG[Myglobals.TeeShapeNumber].PointYReal[tc] = tY1[tc];
                        }
                        for (int ba = 0; ba < emList.Length; ba++)
                        {
                            brNo = emList[ba];
                            // AddTieToRec receives the new tee's index in the sixth slot, and each
                            // rec bar's bars then go to AddBarsToTie with k steps.
                            AddTieToRec(brNo, k * dx, k * dy, 0, 0, Myglobals.TeeShapeNumber, 0);
                            temArray = BarArray.Where(x => ((MainForm)F).BarG[x].InREC == brNo).ToArray();
                            for (int bb = 0; bb < temArray.Length; bb++)
                            {
                                brRB = temArray[bb];
                                AddBarsToTie(brRB, k * dx, k * dy, 0, Myglobals.RecBarsNumber, 0, 0);
                            }
                        }
                    }
                }
            }
            // The refresh runs only when a drawing primitive was matched: SetIDValues first, then
            // MakeTempFilesArch(true). A selection made only of bars and shapes leaves FoundLine
            // at 0 and skips both calls.
            if (FoundLine == 1)
            {
                ((MainForm)F).SetIDValues();
                ((MainForm)F).MakeTempFilesArch(true);
            }
        }

    }
}
