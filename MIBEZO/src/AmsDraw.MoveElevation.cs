/*
 * Applies one translation, repeated Number times, to every selected drawing object on the floor
 * being edited, either moving each object and adding copies after it or leaving it in place and
 * adding copies. MoveElementE walks eight object tables on the main form in a fixed order: lines,
 * circles, arcs, ellipses, texts, dimensions, elliptical arcs and hatched regions. Each table has
 * a matching count in Myglobals. For every entry that qualifies, the method reads its fields into
 * locals, writes the shifted values back in move mode, and then appends copies by raising the
 * count and filling a fresh object at that slot. The tables and counts are shared state, so
 * growing them during a walk changes what later passes of the same loop see. After all tables are
 * done, one redraw, an ID refresh and a temporary archive step run, and only if something
 * qualified.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Moves or copies every selected object on the current floor by (dx, dy, dz). Number is
        /// how many offset positions to fill. With deleteOriginal == 1 the original takes the first
        /// position and Number - 1 copies follow. With any other value the original stays and
        /// Number copies follow. Example with X = 0, dx = 10, Number = 3: move mode leaves the
        /// original at 10 and adds copies at 20 and 30; copy mode leaves the original at 0 and adds
        /// copies at 10, 20 and 30. If Number is 0 or less, no copies are made. In move mode the
        /// original still shifts once.
        /// </summary>
        public static void MoveElementE(int Number,double dx,double dy,double dz, int deleteOriginal)
        {
            // Every table access below casts this form to MainForm. If the call yields null, the
            // first table access throws NullReferenceException. If it yields a Form that is not a
            // MainForm, the cast throws InvalidCastException. Either throw happens before any
            // table has changed. If every count is 0, no table is touched and nothing throws.
            Form MForm = MainForm.TryGetMainForm();
            // Set to 1 as soon as any object qualifies. When nothing on the floor is selected, the
            // view is not redrawn and no temporary undo copy is written.
            int IFlag = 0;

            #region Line
            // The object tables are 1-based, so slot 0 is never read. The bound is read again on
            // every pass, so copies appended below are also visited. They are only copied again if
            // their Selected is 1 or 2, and this method never sets Selected on a new object.
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                // Only objects on the floor being edited take part. Selected objects on other
                // floors are left untouched.
                if (((MainForm)MForm).LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    // Both selection states, 1 and 2, count as selected here.
                    if (((MainForm)MForm).LineObjectE[i].Selected == 2 || ((MainForm)MForm).LineObjectE[i].Selected == 1)
                    {
                        // IFlag is set even when Number is 0 or less in copy mode and nothing
                        // changes. In that case the redraw and temporary file steps at the end
                        // still run.
                        IFlag = 1;
                        // All fields are read into locals before anything is written. The copy
                        // loop therefore works from this snapshot and never reads back from the
                        // table while new slots are being filled.
                        double X1Real = ((MainForm)MForm).LineObjectE[i].X1Real;
                        double Y1Real = ((MainForm)MForm).LineObjectE[i].Y1Real;
                        double Z1Real = ((MainForm)MForm).LineObjectE[i].Z1Real;
                        double X2Real = ((MainForm)MForm).LineObjectE[i].X2Real;
                        double Y2Real = ((MainForm)MForm).LineObjectE[i].Y2Real;
                        double Z2Real = ((MainForm)MForm).LineObjectE[i].Z2Real;
                        // Color is a string and is assigned as is to every copy. Strings are
                        // immutable, so a later change to one object's Color replaces that
                        // object's reference and does not affect the others.
                        string Color = ((MainForm)MForm).LineObjectE[i].Color;
                        int Width = ((MainForm)MForm).LineObjectE[i].Width;
                        int Style = ((MainForm)MForm).LineObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).LineObjectE[i].InLayer;
                        int InPolyLine = ((MainForm)MForm).LineObjectE[i].InPolyLine;
                        int InBlock = ((MainForm)MForm).LineObjectE[i].InBlock;
                        // Copies are written with InPolyLine and InClosedPolyLine set to 0, so
                        // each copy is a standalone line even when its source belongs to a
                        // polyline. The moved original keeps both values. InLayer and InBlock, by
                        // contrast, are passed on to copies.
                        int InClosedPolyLine = ((MainForm)MForm).LineObjectE[i].InClosedPolyLine;
                        // By the check above, AtElevation equals SelectedelevN here, so every copy
                        // lands on the floor being edited.
                        int AtElevation = ((MainForm)MForm).LineObjectE[i].AtElevation;
                        // StartNum 1 means every offset position becomes a new copy. StartNum 2
                        // means the moved original already fills the first position.
                        int StartNum = 1;
                        // The locals are shifted before they are written back. The copy loop then
                        // continues from the moved position instead of the old one.
                        if (deleteOriginal == 1)
                        {
                            // With StartNum 2 the loop below makes Number - 1 copies. With Number
                            // 1 it makes none, so the call is a plain move.
                            StartNum = 2;
                            // dz is added to both Z ends too, so a line can be raised or lowered.
                            // Its AtElevation is never changed, so it stays filed under the same
                            // floor.
                            X1Real += dx;
                            Y1Real += dy;
                            Z1Real += dz;
                            X2Real += dx;
                            Y2Real += dy;
                            // At this point the table already holds the moved line. If Number is 0
                            // or less, the copy loop below does nothing and the move stands alone.
                            Z2Real += dz;
                            ((MainForm)MForm).LineObjectE[i].X1Real = X1Real;
                            ((MainForm)MForm).LineObjectE[i].Y1Real = Y1Real;
                            ((MainForm)MForm).LineObjectE[i].Z1Real = Z1Real;
                            ((MainForm)MForm).LineObjectE[i].X2Real = X2Real;
                            ((MainForm)MForm).LineObjectE[i].Y2Real = Y2Real;
                            ((MainForm)MForm).LineObjectE[i].Z2Real = Z2Real;
                        }
                        
                        // The coordinates accumulate, so copy j lands j offsets from the starting
                        // point, not one offset from the previous original.
                        for (int j = StartNum; j <= Number; j++)
                        {
                            // Worked example in copy mode with X1Real = 0, X2Real = 4, dx = 5 and
                            // Number = 2: the first pass stores 5 and 9, the second stores 10 and
                            // 14, and the original keeps 0 and 4.
                            X1Real += dx;
                            Y1Real += dy;
                            Z1Real += dz;
                            X2Real += dx;
                            Y2Real += dy;
                            Z2Real += dz;
                            // The counter is raised before the slot is filled, so the new object
                            // sits at the new count. The table must have room for one entry past
                            // the old count.
                            Myglobals.LineObjectNumberE += 1;
                            // A fresh object is created for each copy. This keeps copies from
                            // sharing state with each other or with the source.
                            LineObjectsE LineObject0 = new LineObjectsE();
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE] = LineObject0;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].X1Real = X1Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Y1Real = Y1Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Z1Real = Z1Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].X2Real = X2Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Y2Real = Y2Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Z2Real = Z2Real;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].AtElevation = AtElevation;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Color = Color;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Width = Width;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].Style = Style;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].InPolyLine = 0;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).LineObjectE[Myglobals.LineObjectNumberE].InClosedPolyLine = 0;
                        }
                    }
                }
            }
            #endregion
            #region Circle          
            // Circles follow the same move-then-copy pattern as lines. Only the centre shifts;
            // Diameter is copied unchanged.
            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                // As with lines, a circle on another floor is skipped even when it is selected.
                if (((MainForm)MForm).CircleObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    // Any Selected value other than 1 or 2, such as 0, leaves the circle neither
                    // moved nor copied.
                    if (((MainForm)MForm).CircleObjectE[i].Selected == 2 || ((MainForm)MForm).CircleObjectE[i].Selected == 1)
                    {
                        // IFlag is only ever set to 1 and never cleared, so a single qualifying
                        // object of any kind is enough to trigger the final redraw.
                        IFlag = 1;
                        double XReal = ((MainForm)MForm).CircleObjectE[i].XReal;
                        double YReal = ((MainForm)MForm).CircleObjectE[i].YReal;
                        double ZReal = ((MainForm)MForm).CircleObjectE[i].ZReal;
                        double Diameter = ((MainForm)MForm).CircleObjectE[i].Diameter;
                        string Color = ((MainForm)MForm).CircleObjectE[i].Color;
                        int Width = ((MainForm)MForm).CircleObjectE[i].Width;
                        int Style = ((MainForm)MForm).CircleObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).CircleObjectE[i].InLayer;
                        int InBlock = ((MainForm)MForm).CircleObjectE[i].InBlock;
                        int AtElevation = ((MainForm)MForm).CircleObjectE[i].AtElevation;
                        
                        int StartNum = 1;
                        if (deleteOriginal == 1)
                        {
                            StartNum = 2;
                            // In move mode, only the three centre fields of the original are
                            // written. Its Color, Width, Style and layer fields stay as they are.
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            ((MainForm)MForm).CircleObjectE[i].XReal = XReal;
                            ((MainForm)MForm).CircleObjectE[i].YReal = YReal;
                            ((MainForm)MForm).CircleObjectE[i].ZReal = ZReal;
                        }
                        // Here j < Number + 1 gives the same range as j <= Number in the line
                        // loop.
                        for (int j = StartNum; j < Number + 1; j++)
                        {
                            // Example in move mode with XReal = 2, dx = -1 and Number = 3: the
                            // original is stored at 1, and the copies at 0 and -1.
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            // The raised count is the index for the new object and for each field
                            // write that follows. Nothing else may change CircleObjectNumberE
                            // during this pass.
                            Myglobals.CircleObjectNumberE += 1;
                            CircleObjectsE CircleObject0 = new CircleObjectsE();
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE] = CircleObject0;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].XReal = XReal;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].YReal = YReal;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].ZReal = ZReal;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].Diameter = Diameter;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].Color = Color;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].Width = Width;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].Style = Style;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).CircleObjectE[Myglobals.CircleObjectNumberE].AtElevation= AtElevation;
                        }
                    }
                }
            }
            #endregion
            #region Arch
            // Arcs shift only their centre. Diameter, Angle1 and Angle2 are carried over
            // unchanged, because a pure translation keeps the arc's shape and sweep.
            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (((MainForm)MForm).ArchObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    // Selection values 1 and 2 are treated alike. Any other value skips the arc
                    // entirely.
                    if (((MainForm)MForm).ArchObjectE[i].Selected == 2 || ((MainForm)MForm).ArchObjectE[i].Selected == 1)
                    {
                        IFlag = 1;
                        double XReal = ((MainForm)MForm).ArchObjectE[i].XReal;
                        double YReal = ((MainForm)MForm).ArchObjectE[i].YReal;
                        double ZReal = ((MainForm)MForm).ArchObjectE[i].ZReal;
                        double Diameter = ((MainForm)MForm).ArchObjectE[i].Diameter;
                        double Angle1 = ((MainForm)MForm).ArchObjectE[i].Angle1;
                        double Angle2 = ((MainForm)MForm).ArchObjectE[i].Angle2;
                        string Color = ((MainForm)MForm).ArchObjectE[i].Color;
                        int Width = ((MainForm)MForm).ArchObjectE[i].Width;
                        int Style = ((MainForm)MForm).ArchObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).ArchObjectE[i].InLayer;
                        int InBlock = ((MainForm)MForm).ArchObjectE[i].InBlock;
                        int AtElevation = ((MainForm)MForm).ArchObjectE[i].AtElevation;
                        int StartNum = 1;
                        if (deleteOriginal == 1)
                        {
                            // Unlike the elliptical arcs below, no recalculation call follows this
                            // centre change. Only XReal, YReal and ZReal are written back.
                            StartNum = 2;
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            ((MainForm)MForm).ArchObjectE[i].XReal = XReal;
                            ((MainForm)MForm).ArchObjectE[i].YReal = YReal;
                            ((MainForm)MForm).ArchObjectE[i].ZReal = ZReal;
                        }
                        // Example in copy mode with XReal = 0, dx = 2 and Number = 2: copies are
                        // placed at 2 and 4, and the source stays at 0.
                        for (int j = StartNum; j <= Number; j++)
                        {
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            // The count only grows, so copies from this table are placed after
                            // every arc that existed when the loop began.
                            Myglobals.ArchObjectNumberE += 1;
                            ArchObjectsE ArchObject0 = new ArchObjectsE();
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE] = ArchObject0;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].XReal = XReal;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].YReal = YReal;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].ZReal = ZReal;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Diameter = Diameter;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Angle1 = Angle1;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Angle2 = Angle2;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Color = Color;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Width = Width;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].Style = Style;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).ArchObjectE[Myglobals.ArchObjectNumberE].AtElevation = AtElevation;
                        }
                    }
                }
            }
            #endregion
            #region Ellipse
            // Ellipses shift only their centre. Both diameters and RotatedAngle are copied as they
            // are.
            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (((MainForm)MForm).EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)MForm).EllipseObjectE[i].Selected == 2 || ((MainForm)MForm).EllipseObjectE[i].Selected == 1)
                    {
                        IFlag = 1;
                        double XReal = ((MainForm)MForm).EllipseObjectE[i].XReal;
                        double YReal = ((MainForm)MForm).EllipseObjectE[i].YReal;
                        double ZReal = ((MainForm)MForm).EllipseObjectE[i].ZReal;
                        double Diameter1 = ((MainForm)MForm).EllipseObjectE[i].Diameter1;
                        double Diameter2 = ((MainForm)MForm).EllipseObjectE[i].Diameter2;
                        double RotatedAngle = ((MainForm)MForm).EllipseObjectE[i].RotatedAngle;
                        string Color = ((MainForm)MForm).EllipseObjectE[i].Color;
                        int Width = ((MainForm)MForm).EllipseObjectE[i].Width;
                        int Style = ((MainForm)MForm).EllipseObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).EllipseObjectE[i].InLayer;
                        int InBlock = ((MainForm)MForm).EllipseObjectE[i].InBlock;
                        int AtElevation = ((MainForm)MForm).EllipseObjectE[i].AtElevation;
                        int StartNum = 1;
                        if (deleteOriginal == 1)
                        {
                            StartNum = 2;
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            ((MainForm)MForm).EllipseObjectE[i].XReal = XReal;
                            ((MainForm)MForm).EllipseObjectE[i].YReal = YReal;
                            ((MainForm)MForm).EllipseObjectE[i].ZReal = ZReal;
                        }
                        // Example in move mode with YReal = 10, dy = 10 and Number = 1: the
                        // original goes to 20, and this loop does not run because StartNum 2 is
                        // greater than Number 1.
                        for (int j = StartNum; j <= Number; j++)
                        {
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            Myglobals.EllipseObjectNumberE += 1;
                            EllipseObjectsE EllipseObject0 = new EllipseObjectsE();
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE] = EllipseObject0;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].XReal = XReal;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].YReal = YReal;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].ZReal = ZReal;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter1 = Diameter1;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter2 = Diameter2;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].RotatedAngle = RotatedAngle;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Color = Color;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Width = Width;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Style = Style;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].AtElevation = AtElevation;
                        }
                    }
                }
            }
            #endregion
            #region Text
            // Texts shift only their anchor point. The string, size, font and rotation are copied
            // unchanged.
            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (((MainForm)MForm).TextObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)MForm).TextObjectE[i].Selected == 2 || ((MainForm)MForm).TextObjectE[i].Selected == 1)
                    {
                        // Texts on other floors are skipped, just like the other kinds. IFlag
                        // records that at least one text qualified.
                        IFlag = 1;
                        double XReal = ((MainForm)MForm).TextObjectE[i].XReal;
                        double YReal = ((MainForm)MForm).TextObjectE[i].YReal;
                        double ZReal = ((MainForm)MForm).TextObjectE[i].ZReal;
                        // Str holds the text itself and is handed to each copy through Val, so
                        // every copy shows the same text as its source.
                        string Str = ((MainForm)MForm).TextObjectE[i].Val;
                        double Size = ((MainForm)MForm).TextObjectE[i].Size;
                        int Width = ((MainForm)MForm).TextObjectE[i].Width;
                        int Height = ((MainForm)MForm).TextObjectE[i].Height;
                        string Color = ((MainForm)MForm).TextObjectE[i].Color;
                        string FontName = ((MainForm)MForm).TextObjectE[i].FontName;
                        // RotatedAngle is carried over as is. The slant of the text does not
                        // depend on where its anchor sits.
                        double RotatedAngle = ((MainForm)MForm).TextObjectE[i].RotatedAngle;
                        int Style = ((MainForm)MForm).TextObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).TextObjectE[i].InLayer;
                        int InBlock = ((MainForm)MForm).TextObjectE[i].InBlock;
                        int AtElevation = ((MainForm)MForm).TextObjectE[i].AtElevation;
                        int StartNum = 1;
                        if (deleteOriginal == 1)
                        {
                            StartNum = 2;
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            ((MainForm)MForm).TextObjectE[i].XReal = XReal;
                            ((MainForm)MForm).TextObjectE[i].YReal = YReal;
                            ((MainForm)MForm).TextObjectE[i].ZReal = ZReal;
                        }
                        // Example in copy mode with XReal = 3, dx = 3 and Number = 2: copies are
                        // placed at 6 and 9, and the source stays at 3.
                        for (int j = StartNum; j < Number + 1; j++)
                        {
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            Myglobals.TextObjectNumberE += 1;
                            // Each copy takes Val, Size, Width, Height, FontName and RotatedAngle
                            // from the locals read at the start. In move mode only the source's
                            // coordinates are changed, so the copies keep those values exactly.
                            TextObjectsE TextObject0 = new TextObjectsE();
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE] = TextObject0;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].XReal = XReal;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].YReal = YReal;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].ZReal = ZReal;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Color = Color;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Val = Str;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Size = Size;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Width = Width;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Height = Height;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].Style = Style;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].FontName = FontName;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].RotatedAngle = RotatedAngle;
                            ((MainForm)MForm).TextObjectE[Myglobals.TextObjectNumberE].AtElevation = AtElevation;
                        }
                    }
                }
            }
            #endregion
            #region Dimension
            // A dimension has LineNumber line segments plus a text anchor, and all of them must
            // shift by the same offset to stay together.
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                if (((MainForm)MForm).DimensionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)MForm).DimensionObjectE[i].Selected == 2 || ((MainForm)MForm).DimensionObjectE[i].Selected == 1)
                    {
                        IFlag = 1;
                        // LineNumber sizes the local arrays and bounds every segment loop below.
                        // With 0, each array has one unused slot and only the text anchor moves. A
                        // value below -1 makes the array size negative, and the allocation throws
                        // OverflowException.
                        int LineNumber = ((MainForm)MForm).DimensionObjectE[i].LineNumber;
                        // The arrays are sized LineNumber + 1 to match the 1-based indexing; index
                        // 0 is unused.
                        double[] X1Real = new double[LineNumber + 1];
                        double[] Y1Real = new double[LineNumber + 1];
                        double[] Z1Real = new double[LineNumber + 1];
                        double[] X2Real = new double[LineNumber + 1];
                        double[] Y2Real = new double[LineNumber + 1];
                        double[] Z2Real = new double[LineNumber + 1];
                        double TextXReal;
                        double TextYReal;
                        double TextZReal;
                        double Position;
                        double Val;
                        double TextSize;
                        int InLayer;
                        int InBlock;
                        int AtElevation;
                        string Color;
                        // StartNum has the same meaning here as in the line loop.
                        int StartNum = 1;
                        // Reads every segment end into the locals, for indices 1 to LineNumber.
                        // The source's arrays must hold at least LineNumber + 1 entries, otherwise
                        // an IndexOutOfRangeException is thrown here.
                        for (int j = 1; j <= LineNumber; j++)
                        {
                            X1Real[j] = ((MainForm)MForm).DimensionObjectE[i].X1Real[j];
                            Y1Real[j] = ((MainForm)MForm).DimensionObjectE[i].Y1Real[j];
                            Z1Real[j] = ((MainForm)MForm).DimensionObjectE[i].Z1Real[j];
                            X2Real[j] = ((MainForm)MForm).DimensionObjectE[i].X2Real[j];
                            Y2Real[j] = ((MainForm)MForm).DimensionObjectE[i].Y2Real[j];
                            Z2Real[j] = ((MainForm)MForm).DimensionObjectE[i].Z2Real[j];
                        }
                        // The text anchor is stored apart from the segments, so it needs its own
                        // three additions in each step below.
                        TextXReal = ((MainForm)MForm).DimensionObjectE[i].TextXReal;
                        TextYReal = ((MainForm)MForm).DimensionObjectE[i].TextYReal;
                        TextZReal = ((MainForm)MForm).DimensionObjectE[i].TextZReal;
                        Position = ((MainForm)MForm).DimensionObjectE[i].Position;
                        // Val is copied, not recomputed. Translating every segment by the same
                        // amount leaves the measured length the same.
                        Val = ((MainForm)MForm).DimensionObjectE[i].Val;
                        // TextSize, InLayer, InBlock, AtElevation and Color are read once and
                        // given to every copy unchanged.
                        TextSize = ((MainForm)MForm).DimensionObjectE[i].TextSize;
                        InLayer = ((MainForm)MForm).DimensionObjectE[i].InLayer;
                        InBlock = ((MainForm)MForm).DimensionObjectE[i].InBlock;
                        AtElevation = ((MainForm)MForm).DimensionObjectE[i].AtElevation;
                        Color = ((MainForm)MForm).DimensionObjectE[i].Color;
                        if (deleteOriginal == 1)
                        {
                            // All segment ends and the text anchor move together, so the dimension
                            // keeps its shape.
                            StartNum = 2;
                            for (int j = 1; j <= LineNumber; j++)
                            {
                                // Both ends of each segment take the full offset. Moving only one
                                // end would change the segment's length.
                                X1Real[j] = X1Real[j] + dx;
                                Y1Real[j] = Y1Real[j] + dy;
                                Z1Real[j] = Z1Real[j] + dz;
                                X2Real[j] = X2Real[j] + dx;
                                Y2Real[j] = Y2Real[j] + dy;
                                Z2Real[j] = Z2Real[j] + dz;
                            }

                            // This writes into the source object's own arrays, which the read loop
                            // above has already shown hold LineNumber + 1 entries. After it, the
                            // locals match the moved original that the copies step from.
                            for (int j = 1; j <= LineNumber; j++)
                            {
                                ((MainForm)MForm).DimensionObjectE[i].X1Real[j] = X1Real[j];
                                ((MainForm)MForm).DimensionObjectE[i].Y1Real[j] = Y1Real[j];
                                ((MainForm)MForm).DimensionObjectE[i].Z1Real[j] = Z1Real[j];
                                ((MainForm)MForm).DimensionObjectE[i].X2Real[j] = X2Real[j];
                                ((MainForm)MForm).DimensionObjectE[i].Y2Real[j] = Y2Real[j];
                                ((MainForm)MForm).DimensionObjectE[i].Z2Real[j] = Z2Real[j];
                            }
                            // The text anchor shifts by the same dx, dy and dz as the segments, so
                            // the label keeps its place relative to them.
                            TextXReal += dx;
                            TextYReal += dy;
                            TextZReal += dz;
                            ((MainForm)MForm).DimensionObjectE[i].TextXReal = TextXReal;
                            ((MainForm)MForm).DimensionObjectE[i].TextYReal = TextYReal;
                            ((MainForm)MForm).DimensionObjectE[i].TextZReal = TextZReal;
                        }
                        // Each pass adds one more offset to the local coordinates, so copies step
                        // outward one offset at a time.
                        for (int j = StartNum; j < Number + 1; j++)
                        {
                            // Unlike the simpler shapes, the count is raised and the new object
                            // stored before the coordinates shift. The order does not change the
                            // result, because the shift only touches locals.
                            Myglobals.DimensionObjectNumberE += 1;
                            // The segment arrays of the new object are written by index right
                            // after this. That relies on the new object already holding arrays
                            // with at least LineNumber + 1 entries.
                            DimensionObjectsE DimensionObject0 = new DimensionObjectsE();
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE] = DimensionObject0;
                            // The segments are shifted before the counter-indexed object is
                            // filled. Every copy therefore stores the position for its own step.
                            for (int k = 1; k <= LineNumber; k++)
                            {
                                // Example with one segment from (0,0) to (10,0), dy = 5 and Number
                                // = 2 in copy mode: the first copy's segment runs from (0,5) to
                                // (10,5) and the second from (0,10) to (10,10). Both keep the
                                // source's Val.
                                X1Real[k] = X1Real[k] + dx;
                                Y1Real[k] = Y1Real[k] + dy;
                                Z1Real[k] = Z1Real[k] + dz;
                                X2Real[k] = X2Real[k] + dx;
                                Y2Real[k] = Y2Real[k] + dy;
                                Z2Real[k] = Z2Real[k] + dz;
                            }

                            // The copy's arrays receive the values after this pass's shift. The
                            // copy made at pass j therefore lies j offsets from where the source
                            // began, in move mode and in copy mode.
                            for (int k = 1; k <= LineNumber; k++)
                            {
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].X1Real[k] = X1Real[k];
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y1Real[k] = Y1Real[k];
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z1Real[k] = Z1Real[k];
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].X2Real[k] = X2Real[k];
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y2Real[k] = Y2Real[k];
                                ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z2Real[k] = Z2Real[k];
                            }
                            // The text anchor takes the same step as the segments in the same
                            // pass, so each copy's label lines up with its own segments.
                            // LineNumber is set on the copy only after its arrays are filled, so
                            // the fill loops take their bound from the local value.
                            TextXReal += dx;
                            TextYReal += dy;
                            TextZReal += dz;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].LineNumber = LineNumber;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextXReal = TextXReal;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextYReal = TextYReal;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextZReal = TextZReal;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Position = Position;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Val = Val;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextSize = TextSize;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Color = Color;
                            ((MainForm)MForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].AtElevation=AtElevation;
                        }
                    }
                }
            }
            #endregion
            #region ArchEllipse
            // Elliptical arcs shift their centre like ellipses. After that, the end points that
            // depend on the centre are computed again.
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (((MainForm)MForm).ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)MForm).ArchEllipseObjectE[i].Selected == 2 || ((MainForm)MForm).ArchEllipseObjectE[i].Selected == 1)
                    {
                        IFlag = 1;
                        // The centre is the only position read. End points are never copied from
                        // the source. For each copy they are computed by the call at the end of
                        // the loop.
                        double XReal = ((MainForm)MForm).ArchEllipseObjectE[i].XReal;
                        double YReal = ((MainForm)MForm).ArchEllipseObjectE[i].YReal;
                        double ZReal = ((MainForm)MForm).ArchEllipseObjectE[i].ZReal;
                        double Diameter1 = ((MainForm)MForm).ArchEllipseObjectE[i].Diameter1;
                        double Diameter2 = ((MainForm)MForm).ArchEllipseObjectE[i].Diameter2;
                        double RotatedAngle = ((MainForm)MForm).ArchEllipseObjectE[i].RotatedAngle;
                        double Angle1 = ((MainForm)MForm).ArchEllipseObjectE[i].Angle1;
                        double Angle2 = ((MainForm)MForm).ArchEllipseObjectE[i].Angle2;
                        string Color = ((MainForm)MForm).ArchEllipseObjectE[i].Color;
                        int Width = ((MainForm)MForm).ArchEllipseObjectE[i].Width;
                        int Style = ((MainForm)MForm).ArchEllipseObjectE[i].Style;
                        int InLayer = ((MainForm)MForm).ArchEllipseObjectE[i].InLayer;
                        int InBlock = ((MainForm)MForm).ArchEllipseObjectE[i].InBlock;
                        int AtElevation = ((MainForm)MForm).ArchEllipseObjectE[i].AtElevation;
                        int StartNum = 1;
                        if (deleteOriginal == 1)
                        {
                            StartNum = 2;
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            ((MainForm)MForm).ArchEllipseObjectE[i].XReal = XReal;
                            ((MainForm)MForm).ArchEllipseObjectE[i].YReal = YReal;
                            ((MainForm)MForm).ArchEllipseObjectE[i].ZReal = ZReal;
                            // This runs only after the moved centre is stored. The end points are
                            // rebuilt from the new centre, with half of each diameter passed as a
                            // radius.
                            CalculateArchEllipseTwoPointsE(i, XReal, YReal, ZReal, Diameter1 / 2, Diameter2 / 2, Angle1, Angle2, RotatedAngle);
                        }
                        // Example in move mode with XReal = 0, dx = 4 and Number = 3: the original
                        // moves to 4 and its end points are recomputed there. Copies go to 8 and
                        // 12, each recomputed at its own slot.
                        for (int j = StartNum; j < Number + 1; j++)
                        {
                            // The centre steps by one offset per pass, as for ellipses. Diameter1,
                            // Diameter2, Angle1, Angle2 and RotatedAngle stay fixed for every
                            // copy.
                            XReal += dx;
                            YReal += dy;
                            ZReal += dz;
                            // The new count is both the slot of the copy and the index passed to
                            // the end-point calculation. That call must therefore run before the
                            // count changes again.
                            Myglobals.ArchEllipseObjectNumberE += 1;
                            ArchEllipseObjectsE ArchEllipseObject0 = new ArchEllipseObjectsE();
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE] = ArchEllipseObject0;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].XReal = XReal;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].YReal = YReal;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].ZReal = ZReal;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter1 = Diameter1;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter2 = Diameter2;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle1 = Angle1;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle2 = Angle2;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].RotatedAngle = RotatedAngle;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Color = Color;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Width = Width;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Style = Style;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].AtElevation = AtElevation;
                            // This is called after every field of the new arc is set, so the end
                            // points come from the copy's own centre and angles.
                            CalculateArchEllipseTwoPointsE(Myglobals.ArchEllipseObjectNumberE, XReal, YReal, ZReal, Diameter1 / 2, Diameter2 / 2, Angle1, Angle2, RotatedAngle);
                        }
                    }
                }
            }
            #endregion
            #region Region
            // Hatched regions are polygons with PointNumbers vertices in 1-based arrays. Every
            // vertex shifts by the same offset.
            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (((MainForm)MForm).RegionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)MForm).RegionObjectE[i].Selected == 2 || ((MainForm)MForm).RegionObjectE[i].Selected == 1)
                    {
                        IFlag = 1;
                        // PointNumbers is the vertex count. It sizes the local arrays and bounds
                        // every vertex loop, so the source's arrays must hold at least
                        // PointNumbers + 1 entries.
                        int PointNumbers = ((MainForm)MForm).RegionObjectE[i].PointNumbers;
                        double ZReal= ((MainForm)MForm).RegionObjectE[i].ZReal[1];
                        double[] XReal = new double[PointNumbers + 1];
                        double[] YReal = new double[PointNumbers + 1];
                        // ZReals keeps one Z per vertex. A region whose vertices differ in height
                        // keeps those differences after the shift.
                        double[] ZReals = new double[PointNumbers + 1];
                        int InLayer;
                        int InBlock;
                        int Transparency;
                        int HatchType;
                        string HatchName;
                        string ForeColor;
                        string BackColor;
                        int Type;
                        int AtElevation;
                        // StartNum has the same meaning here as in the line loop.
                        int StartNum = 1;
                        for (int j = 1; j <= PointNumbers; j++)
                        {
                            XReal[j] = ((MainForm)MForm).RegionObjectE[i].XReal[j];
                            YReal[j] = ((MainForm)MForm).RegionObjectE[i].YReal[j];
                            ZReals[j] = ((MainForm)MForm).RegionObjectE[i].ZReal[j];
                        }
                        InLayer = ((MainForm)MForm).RegionObjectE[i].InLayer;
                        InBlock = ((MainForm)MForm).RegionObjectE[i].InBlock;
                        Transparency = ((MainForm)MForm).RegionObjectE[i].Transparency;
                        HatchType = ((MainForm)MForm).RegionObjectE[i].HatchType;
                        HatchName = ((MainForm)MForm).RegionObjectE[i].HatchName;
                        ForeColor = ((MainForm)MForm).RegionObjectE[i].ForeColor;
                        BackColor = ((MainForm)MForm).RegionObjectE[i].BackColor;
                        // Hatch settings, colours, transparency and Type are carried over as they
                        // are. Only the vertex coordinates change.
                        Type = ((MainForm)MForm).RegionObjectE[i].Type;
                        // AtElevation is read to be given to the copies. The moved original keeps
                        // its own value, which already equals SelectedelevN.
                        AtElevation = ((MainForm)MForm).RegionObjectE[i].AtElevation;
                        if (deleteOriginal == 1)
                        {
                            // The vertices are shifted in the locals and then written back. The
                            // copies continue from the moved outline.
                            StartNum = 2;
                            for (int j = 1; j <= PointNumbers; j++)
                            {
                                // Every vertex, Z included, takes the same offset. The outline's
                                // shape and size stay the same, and only its place changes.
                                XReal[j] = XReal[j] + dx;
                                YReal[j] = YReal[j] + dy;
                                ZReals[j] = ZReals[j] + dz;
                            }
                            for (int j = 1; j <= PointNumbers; j++)
                            {
                                ((MainForm)MForm).RegionObjectE[i].XReal[j] = XReal[j];
                                ((MainForm)MForm).RegionObjectE[i].YReal[j] = YReal[j];
                                ((MainForm)MForm).RegionObjectE[i].ZReal[j] = ZReals[j];
                            }
                        }
                        // Example with a square whose vertices have X values 0, 1, 1, 0, dx = 2
                        // and Number = 2 in copy mode: the first copy has X 2, 3, 3, 2 and the
                        // second has 4, 5, 5, 4. Y and Z follow dy and dz in the same way.
                        for (int j = StartNum; j < Number + 1; j++)
                        {
                            // The counter is raised first and the copy is stored at the new count.
                            // The vertex arrays of the new object are then written by index up to
                            // PointNumbers.
                            Myglobals.RegionObjectNumberE += 1;
                            RegionObjectsE RegionObject0 = new RegionObjectsE();
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE] = RegionObject0;
                            // The offset accumulates across passes, so each copy is one step
                            // further than the one before.
                            for (int k = 1; k <= PointNumbers; k++)
                            {
                                XReal[k] = XReal[k] + dx;
                                YReal[k] = YReal[k] + dy;
                                ZReals[k] = ZReals[k] + dz;
                            }
                            // PointNumbers is stored on the copy only after its vertices, so this
                            // loop's bound comes from the local value and not from the new object.
                            for (int k = 1; k <= PointNumbers; k++)
                            {
                                ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].XReal[k] = XReal[k];
                                ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].YReal[k] = YReal[k];
                                ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].ZReal[k] = ZReals[k];
                            }
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].PointNumbers = PointNumbers;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].InLayer = InLayer;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].InBlock = InBlock;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].Transparency = Transparency;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].HatchType = HatchType;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].HatchName = HatchName;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].ForeColor = ForeColor;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].BackColor = BackColor;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].Type = Type;
                            ((MainForm)MForm).RegionObjectE[Myglobals.RegionObjectNumberE].AtElevation = AtElevation;
                        }
                    }
                }
            }
            #endregion

            // Redrawing and saving happen once, after every kind of object has been processed, not
            // after each object.
            if (IFlag == 1)
            {
                // The floor is rendered first so the moved objects and new copies appear on
                // screen. The IDs and the temporary undo copy are updated after that.
                DROWcls DROWcls0 = new DROWcls();
                // A new DROWcls is created just for this call. Renderelev runs on it once for the
                // whole batch, so the screen shows every moved original and every appended copy
                // together.
                DROWcls0.Renderelev();
                ((MainForm)MForm).SetIDValuesE();
                ((MainForm)MForm).MakeTempFilesArchE(true);
            }
        }

    }
}
