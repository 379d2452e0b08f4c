/*
 * Rotates the selected drawing items of one elevation view about a given point, either moving each
 * item or adding copies turned in even steps. Each item type (lines, circles, arcs, ellipses,
 * texts, dimensions, elliptic arcs and hatched regions) gets its own pass over its MainForm array,
 * gated by AtElevation and Selected. Each pass turns the 2D elevation coordinates in polar form
 * about the projected centre. It then maps them back through getRealFromElevationPoint and the
 * shared Xdouble, Ydouble and Zdouble, and writes the Real fields of the item or of a newly
 * counted slot. If anything was turned, identifiers are reset, working data is saved and the view
 * is redrawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Rotates every selected item at elevation Myglobals.SelectedelevN about the centre, in
        /// the 2D elevation plane. With deleteOriginal == 1, the original is moved by one step of
        /// Angle and copies k = 2..Number are added, so Number items result in all. Otherwise the
        /// original stays and copies k = 1..Number are added. Copy k is turned by k times the step,
        /// e.g. Number = 3 and Angle = 30 gives copies at 30, 60 and 90. If Number is below 1, no
        /// copies are made, but in move mode the original is still moved.
        /// </summary>
        public static void RotateElementE(int Number, double CenterX, double CenterY, double CenterZ, double Angle, int deleteOriginal)
        {
            // The sign is flipped once here, and every later step uses the flipped value. Point
            // positions add k * Angle to their polar angle. Arc start angles and ellipse rotations
            // subtract it instead, so those turn by the caller's sign.
            Angle = -Angle;
            // Every later access casts this to MainForm. The item arrays, and the ID and save
            // calls at the end, are all reached through this one object taken here at the start.
            Form fromForm = MainForm.TryGetMainForm();
            // WasFound starts at 0 and is set to 1 by the first selected item of any type at this
            // elevation, whatever Number is. It alone decides whether identifiers are reset and
            // data is saved at the end. Both flags are ints compared against 1.
            int WasFound = 0, TextMissingWarning = 0;
            // This is the degrees-to-radians factor. Polar angles below are kept in degrees and
            // multiplied by it only inside Cos and Sin.
            double pai180 = 0.017453292519943295769236907684886;
            // getElevationPoint and getRealFromElevationPoint return their results through the
            // shared Xdouble, Ydouble and Zdouble. Each result must be read straight after its
            // call, before the next call overwrites it.
            getElevationPoint(CenterX, CenterY, CenterZ);
            // From here on CenterX and CenterY hold the centre in the elevation's 2D plane, the
            // same space as the items' X2d, Y2d and X12d fields, because the parameters themselves
            // are overwritten. CenterZ takes part only in this projection and is not read again,
            // so any new Z comes from the back-mapping alone.
            CenterX = Xdouble;
            CenterY = Ydouble;
            // The bound is read on every pass, and copies are appended at the end of the same
            // array. So new copies fall inside the range and are handled again only if their
            // Selected value is 1 or 2.
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                // Items on any other elevation are skipped even when their Selected value is set.
                // A selection spread over several elevations therefore turns only the part on
                // Myglobals.SelectedelevN.
                if (((MainForm)fromForm).LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    // Selected values 1 and 2 both count as selected. A value of 0, or any other
                    // value, leaves the item untouched. This method does not change the original's
                    // Selected value and gives new copies none.
                    if (((MainForm)fromForm).LineObjectE[i].Selected == 1 || ((MainForm)fromForm).LineObjectE[i].Selected == 2)
                    {
                        // WasFound is set inside the Selected test, before any step count is
                        // checked. So the final save runs even when Number is below 1 and
                        // deleteOriginal is not 1, a case where no geometry changes.
                        WasFound = 1;
                        // The rotation is computed from the 2D fields X12d, Y12d, X22d and Y22d.
                        // The results go only into X1Real, Y1Real, Z1Real and the matching
                        // second-end fields, so the 2D fields of the original still hold the old
                        // position when this method returns.
                        double TempX1d = ((MainForm)fromForm).LineObjectE[i].X12d;
                        double TempY1d = ((MainForm)fromForm).LineObjectE[i].Y12d;
                        double TempZ1d = ((MainForm)fromForm).LineObjectE[i].Z1Real;
                        double TempX2d = ((MainForm)fromForm).LineObjectE[i].X22d;
                        double TempY2d = ((MainForm)fromForm).LineObjectE[i].Y22d;
                        double TempZ2d = ((MainForm)fromForm).LineObjectE[i].Z2Real;
                        // Style and membership values are copied into locals so each new copy can
                        // be filled from them. InPolyLine and InClosedPolyLine are read too, but
                        // every copy receives 0 for both, so a copy of a polyline segment stands
                        // on its own. InLayer, InBlock and AtElevation pass over unchanged.
                        string TempColor = ((MainForm)fromForm).LineObjectE[i].Color;
                        int TempWidth = ((MainForm)fromForm).LineObjectE[i].Width;
                        int TempStyle = ((MainForm)fromForm).LineObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).LineObjectE[i].InLayer;
                        int TempInPolyLine = ((MainForm)fromForm).LineObjectE[i].InPolyLine;
                        int TempInBlock = ((MainForm)fromForm).LineObjectE[i].InBlock;
                        int TempInClosedPolyLine = ((MainForm)fromForm).LineObjectE[i].InClosedPolyLine;
                        // Because of the elevation test above, this equals
                        // Myglobals.SelectedelevN. Every copy therefore lands on the elevation
                        // being edited.
                        int TempAtElevation = ((MainForm)fromForm).LineObjectE[i].AtElevation;
                        // The distance stays fixed for every rotated copy, so each end point keeps
                        // its radius from the centre.
                        double distance1 = Math.Sqrt(Math.Pow(TempX1d - CenterX, 2) + Math.Pow(TempY1d - CenterY, 2));
                        // Each end keeps its own radius, so both ends turn by the same angle about
                        // the same point and the segment moves rigidly. For example, a centre at
                        // (0,0) with ends (3,4) and (6,8) gives radii 5 and 10.
                        double distance2 = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        // Both angles start at 0, but one of the branches below always replaces
                        // them.
                        double Angle1 = 0, Angle2 = 0;
                        // This is a polar angle in degrees about the centre. atan of |dy|/|dx|
                        // gives the reference angle, and the sign pattern puts it in its quadrant.
                        // For example, dx = -3 and dy = 4 gives atan(4/3) = 53.13, which becomes
                        // 180 - 53.13 = 126.87. A vertical offset is handled apart to avoid
                        // dividing by zero. Straight below gives -90 rather than 270, which Cos
                        // and Sin treat the same. A point exactly on the centre also gets -90, but
                        // its distance is 0, so it stays put.
                        if (TempX1d == CenterX)
                        {
                            if (TempY1d > CenterY) Angle1 = 90; else Angle1 = -90;
                        }
                        else
                        {
                            // Atan of two non-negative values, divided by the radians factor,
                            // gives 0..90 degrees, and the Abs in each branch keeps it that way. A
                            // fourth-quadrant case: dx = 3 and dy = -4 gives atan(4/3) = 53.13,
                            // and only the last branch matches, giving 360 - 53.13 = 306.87.
                            Angle1 = Math.Atan(Math.Abs(TempY1d - CenterY) / Math.Abs(TempX1d - CenterX)) / pai180;
                            // The tests use >= and <=, so a point level with the centre takes the
                            // first branch that matches. With dx = 5 and dy = 0 the result is 0.
                            // With dx = -5 and dy = 0 the first test fails and the second gives
                            // 180 - 0 = 180.
                            if (TempX1d >= CenterX & TempY1d >= CenterY) { Angle1 = Math.Abs(Angle1); }
                            else if (TempX1d <= CenterX & TempY1d >= CenterY) { Angle1 = 180 - Math.Abs(Angle1); }
                            else if (TempX1d <= CenterX & TempY1d <= CenterY) { Angle1 = 180 + Math.Abs(Angle1); }
                            else if (TempX1d >= CenterX & TempY1d <= CenterY) { Angle1 = 360 - Math.Abs(Angle1); }
                        }
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) Angle2 = 90; else Angle2 = -90;
                        }
                        else
                        {
                            // The second end uses the same quadrant logic on its own. The two ends
                            // may lie in different quadrants, for example one at 350 and the other
                            // at 10 degrees, and each still turns by exactly the step.
                            Angle2 = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { Angle2 = Math.Abs(Angle2); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { Angle2 = 180 - Math.Abs(Angle2); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { Angle2 = 180 + Math.Abs(Angle2); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { Angle2 = 360 - Math.Abs(Angle2); }
                        }
                        // ThisValue is the first step multiple that becomes a new copy. It stays 1
                        // in copy mode, so the copies take steps 1..Number and the original keeps
                        // step 0.
                        int ThisValue = 1;
                        // In move mode the item itself takes the first step (1 * Angle), and the
                        // copy loop then starts at 2. This way the moved original and the copies
                        // are spaced evenly.
                        if (deleteOriginal == 1)
                        {
                            // Any deleteOriginal value other than 1, including 0 or 2, runs in
                            // copy mode and skips this branch.
                            ThisValue = 2;
                            // The 1 * Angle has the same form as the copy loop, with k fixed at 1.
                            // For example, distance1 = 10, Angle1 = 90 and a caller angle of 30
                            // (now -30) put the end at 60 degrees, so X = CenterX + 5 and Y =
                            // CenterY + 8.66.
                            double TempX1d1 = CenterX + distance1 * Math.Cos(pai180 * (Angle1 + 1 * Angle));
                            double TempY1d1 = CenterY + distance1 * Math.Sin(pai180 * (Angle1 + 1 * Angle));
                            double TempX2d1 = CenterX + distance2 * Math.Cos(pai180 * (Angle2 + 1 * Angle));
                            double TempY2d1 = CenterY + distance2 * Math.Sin(pai180 * (Angle2 + 1 * Angle));
                            // The rotated 2D point is mapped back to model coordinates. The new Z
                            // comes from that mapping, not from the stored Z1Real or Z2Real.
                            getRealFromElevationPoint(TempX1d1, TempY1d1);
                            // The first end's three results are saved here, before the second call
                            // replaces them.
                            TempX1d1 = Xdouble;
                            TempY1d1 = Ydouble;
                            double Zreal1 = Zdouble;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            ((MainForm)fromForm).LineObjectE[i].X1Real = TempX1d1;
                            ((MainForm)fromForm).LineObjectE[i].Y1Real = TempY1d1;
                            ((MainForm)fromForm).LineObjectE[i].Z1Real = Zreal1;
                            ((MainForm)fromForm).LineObjectE[i].X2Real = TempX2d1;
                            ((MainForm)fromForm).LineObjectE[i].Y2Real = TempY2d1;
                            ((MainForm)fromForm).LineObjectE[i].Z2Real = Zreal2;
                        }
                        // Each pass computes its position from the unchanged base angle plus k *
                        // Angle. So rounding does not add up over the copies.
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            // Copy k's ends are placed from the base angles, not from the previous
                            // copy. With Angle1 = 0, distance1 = 10 and a caller angle of 30 (now
                            // -30), copy 2 sits at -60 degrees: X = CenterX + 5 and Y = CenterY -
                            // 8.66.
                            double TempX1d1 = CenterX + distance1 * Math.Cos(pai180 * (Angle1 + k * Angle));
                            double TempY1d1 = CenterY + distance1 * Math.Sin(pai180 * (Angle1 + k * Angle));
                            double TempX2d1 = CenterX + distance2 * Math.Cos(pai180 * (Angle2 + k * Angle));
                            double TempY2d1 = CenterY + distance2 * Math.Sin(pai180 * (Angle2 + k * Angle));
                            getRealFromElevationPoint(TempX1d1, TempY1d1);
                            TempX1d1 = Xdouble;
                            TempY1d1 = Ydouble;
                            double Zreal1 = Zdouble;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // The count is raised before its slot is filled, so the copy goes into
                            // the next 1-based index. The LineObjectE array must have room for it.
                            Myglobals.LineObjectNumberE++;
                            // A fresh LineObjectsE goes into the slot before any field is set, so
                            // no values remain from an object stored there before. Fields not set
                            // below, such as Selected and the 2D coordinates, keep whatever the
                            // constructor gives them.
                            LineObjectsE LineObjectsETemp = new LineObjectsE();
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE]= LineObjectsETemp;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].X1Real = TempX1d1;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Y1Real = TempY1d1;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Z1Real = Zreal1;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].X2Real = TempX2d1;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Y2Real = TempY2d1;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Z2Real = Zreal2;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].InPolyLine = 0;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].InClosedPolyLine = 0;
                            ((MainForm)fromForm).LineObjectE[Myglobals.LineObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // Each item type has its own array and its own Myglobals counter. So line copies
            // appended above never enter this loop, and circle copies appended here are handled by
            // the same Selected rule as for lines.
            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (((MainForm)fromForm).CircleObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).CircleObjectE[i].Selected == 1 || ((MainForm)fromForm).CircleObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        // The circle's 2D centre is read here. It is written back only as XReal,
                        // YReal and ZReal, so after a move the 2D fields of the original keep the
                        // old centre.
                        double TempX2d = ((MainForm)fromForm).CircleObjectE[i].X2d;
                        double TempY2d = ((MainForm)fromForm).CircleObjectE[i].Y2d;
                        double TempZ2d = ((MainForm)fromForm).CircleObjectE[i].ZReal;
                        double TempDiameter = ((MainForm)fromForm).CircleObjectE[i].Diameter;
                        string TempColor = ((MainForm)fromForm).CircleObjectE[i].Color;
                        int TempWidth = ((MainForm)fromForm).CircleObjectE[i].Width;
                        int TempStyle = ((MainForm)fromForm).CircleObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).CircleObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).CircleObjectE[i].InBlock;
                        int TempAtElevation = ((MainForm)fromForm).CircleObjectE[i].AtElevation;
                        // A circle's shape does not change under rotation, so only its centre is
                        // rotated and the diameter is copied over.
                        double distance = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        double PointAngle = 0;
                        // This is the same quadrant calculation as for line ends, applied once to
                        // the centre. A centre straight above the rotation point, with dx = 0 and
                        // dy = 7, gets 90 without calling Atan.
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) PointAngle = 90; else PointAngle = -90;
                        }
                        else
                        {
                            PointAngle = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                        }
                        int ThisValue = 1;
                        // In move mode only the three Real coordinates change. Diameter, colour,
                        // width, style, layer and block stay as they were on the original.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + 1 * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + 1 * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            ((MainForm)fromForm).CircleObjectE[i].XReal = TempX2d1;
                            ((MainForm)fromForm).CircleObjectE[i].YReal = TempY2d1;
                            ((MainForm)fromForm).CircleObjectE[i].ZReal = Zreal2;
                        }
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            // A circle centred on the rotation point has distance 0, so every copy
                            // lands on the same centre as the original.
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + k * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + k * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // The counter is the new slot's 1-based index. In copy mode, m
                            // selected circles raise it by m * Number in total.
                            Myglobals.CircleObjectNumberE++;
                            CircleObjectsE CircleObjectsETemp = new CircleObjectsE();
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE]= CircleObjectsETemp;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].XReal = TempX2d1;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].YReal = TempY2d1;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].ZReal = Zreal2;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].Diameter = TempDiameter;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).CircleObjectE[Myglobals.CircleObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // For arcs, the centre is rotated and the start angle Angle1 is shifted by the step.
            // Angle2 is copied unchanged.
            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                // Arcs use the same elevation and Selected tests, and each matching arc sets
                // WasFound.
                if (((MainForm)fromForm).ArchObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).ArchObjectE[i].Selected == 1 || ((MainForm)fromForm).ArchObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        // X2d and Y2d are the arc's 2D centre. Only this point is turned, and the
                        // distance below is measured from it.
                        double TempX2d = ((MainForm)fromForm).ArchObjectE[i].X2d;
                        double TempY2d = ((MainForm)fromForm).ArchObjectE[i].Y2d;
                        double TempZ2d = ((MainForm)fromForm).ArchObjectE[i].ZReal;
                        // Diameter and Angle2 go to every copy unchanged. Only the centre and
                        // Angle1 differ from one copy to the next.
                        double TempDiameter = ((MainForm)fromForm).ArchObjectE[i].Diameter;
                        double TempAngle1 = ((MainForm)fromForm).ArchObjectE[i].Angle1;
                        double TempAngle2 = ((MainForm)fromForm).ArchObjectE[i].Angle2;
                        string TempColor = ((MainForm)fromForm).ArchObjectE[i].Color;
                        int TempWidth = ((MainForm)fromForm).ArchObjectE[i].Width;
                        int TempStyle = ((MainForm)fromForm).ArchObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).ArchObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).ArchObjectE[i].InBlock;
                        int TempAtElevation = ((MainForm)fromForm).ArchObjectE[i].AtElevation;

                        double distance = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        double PointAngle = 0;
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) PointAngle = 90; else PointAngle = -90;
                        }
                        else
                        {
                            PointAngle = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                        }
                        int ThisValue = 1;
                        // In move mode the original's Angle1 is shifted once here. TempAngle1
                        // keeps that shifted value for the copy loop that follows.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            // For example, PointAngle = 0, distance = 4 and a caller angle of 90
                            // (now -90) place the centre at -90 degrees, so X = CenterX and Y =
                            // CenterY - 4. Meanwhile Angle1 = 10 becomes 10 - (-90) = 100.
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + 1 * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + 1 * Angle));
                            // The step is subtracted and the result wrapped into 0..360 by a
                            // single add or subtract. For example, 350 - (-30) = 380 becomes 20.
                            // One wrap is enough only while the step magnitude is below 360.
                            TempAngle1 = TempAngle1 - Angle;
                            if (TempAngle1 >= 360) TempAngle1 = TempAngle1 - 360; if (TempAngle1 < 0) TempAngle1 = TempAngle1 + 360;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            ((MainForm)fromForm).ArchObjectE[i].XReal = TempX2d1;
                            ((MainForm)fromForm).ArchObjectE[i].YReal = TempY2d1;
                            ((MainForm)fromForm).ArchObjectE[i].ZReal = Zreal2;
                            ((MainForm)fromForm).ArchObjectE[i].Angle1 = TempAngle1;
                        }
                        // In copy mode with Angle1 = 10 and a caller angle of 30 (now -30), copy 1
                        // gets 40 and copy 2 gets 70. These match centres placed at PointAngle -
                        // 30 and PointAngle - 60.
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + k * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + k * Angle));
                            // TempAngle1 carries over from earlier passes and from the move
                            // branch. After pass k it has been shifted k times, which keeps it in
                            // step with the k * Angle used for the centre.
                            TempAngle1 = TempAngle1 - Angle;
                            // With a caller angle of -30, the shift gives 10 - 30 = -20, and the
                            // second test turns that into 340. Because the first test uses >= 360,
                            // an exact 360 becomes 0.
                            if (TempAngle1 >= 360) TempAngle1 = TempAngle1 - 360; if (TempAngle1 < 0) TempAngle1 = TempAngle1 + 360;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // The new arc takes the next 1-based slot. Its Angle1 is the running
                            // value at this pass, and Angle2 is the original's.
                            Myglobals.ArchObjectNumberE++;
                            ArchObjectsE ArchObjectsETemp = new ArchObjectsE();
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE]= ArchObjectsETemp;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].XReal = TempX2d1;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].YReal = TempY2d1;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].ZReal = Zreal2;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Diameter = TempDiameter;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Angle1 = TempAngle1;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Angle2 = TempAngle2;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).ArchObjectE[Myglobals.ArchObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // For ellipses, the centre is rotated and RotatedAngle takes the same running shift as
            // an arc's start angle. The two diameters are copied unchanged.
            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                // Ellipses use the same elevation and Selected tests, and each matching ellipse
                // sets WasFound.
                if (((MainForm)fromForm).EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).EllipseObjectE[i].Selected == 1 || ((MainForm)fromForm).EllipseObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        // X2d and Y2d are the ellipse's 2D centre, the only point turned.
                        double TempX2d = ((MainForm)fromForm).EllipseObjectE[i].X2d;
                        double TempY2d = ((MainForm)fromForm).EllipseObjectE[i].Y2d;
                        double TempZ2d = ((MainForm)fromForm).EllipseObjectE[i].ZReal;
                        // Both diameters go to every copy unchanged. RotatedAngle is the only
                        // shape value that changes, so the ellipse keeps its proportions while its
                        // axis turns.
                        double TempDiameter1 = ((MainForm)fromForm).EllipseObjectE[i].Diameter1;
                        double TempDiameter2 = ((MainForm)fromForm).EllipseObjectE[i].Diameter2;
                        double TempRotatedAngle = ((MainForm)fromForm).EllipseObjectE[i].RotatedAngle;
                        string TempColor = ((MainForm)fromForm).EllipseObjectE[i].Color;
                        int TempWidth = ((MainForm)fromForm).EllipseObjectE[i].Width;
                        int TempStyle = ((MainForm)fromForm).EllipseObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).EllipseObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).EllipseObjectE[i].InBlock;
                        int TempAtElevation = ((MainForm)fromForm).EllipseObjectE[i].AtElevation;

                        double distance = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        double PointAngle = 0;
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) PointAngle = 90; else PointAngle = -90;
                        }
                        else
                        {
                            PointAngle = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                        }
                        int ThisValue = 1;
                        // In move mode, the centre and RotatedAngle of the original are both
                        // updated. The shifted RotatedAngle then becomes the starting point for
                        // the copy loop.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + 1 * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + 1 * Angle));
                            // For example, RotatedAngle = 0 and a caller angle of 45 (now -45)
                            // give 45 for the moved original. A copy that follows in move mode
                            // would then get 90.
                            TempRotatedAngle = TempRotatedAngle - Angle;
                            if (TempRotatedAngle >= 360) TempRotatedAngle = TempRotatedAngle - 360; if (TempRotatedAngle < 0) TempRotatedAngle = TempRotatedAngle + 360;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            ((MainForm)fromForm).EllipseObjectE[i].XReal = TempX2d1;
                            ((MainForm)fromForm).EllipseObjectE[i].YReal = TempY2d1;
                            ((MainForm)fromForm).EllipseObjectE[i].ZReal = Zreal2;
                            ((MainForm)fromForm).EllipseObjectE[i].RotatedAngle = TempRotatedAngle;
                        }
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + k * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + k * Angle));
                            // This is the same running shift as for arcs. In move mode it starts
                            // from the already shifted value, so copy k ends up shifted k steps.
                            TempRotatedAngle = TempRotatedAngle - Angle;
                            if (TempRotatedAngle >= 360) TempRotatedAngle = TempRotatedAngle - 360; if (TempRotatedAngle < 0) TempRotatedAngle = TempRotatedAngle + 360;
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // The counter is raised before the new object is stored, so the copy
                            // goes into the next 1-based slot of EllipseObjectE.
                            Myglobals.EllipseObjectNumberE++;
                            EllipseObjectsE EllipseObjectsETemp = new EllipseObjectsE();
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE]= EllipseObjectsETemp;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].XReal = TempX2d1;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].YReal = TempY2d1;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].ZReal = Zreal2;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter1 = TempDiameter1;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter2 = TempDiameter2;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].RotatedAngle = TempRotatedAngle;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).EllipseObjectE[Myglobals.EllipseObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // For texts, only the insertion point is rotated. RotatedAngle is copied as read, so
            // the copies keep the original orientation.
            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                // Texts use the same elevation and Selected tests, and each matching text sets
                // WasFound.
                if (((MainForm)fromForm).TextObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).TextObjectE[i].Selected == 1 || ((MainForm)fromForm).TextObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        // X2d and Y2d are the text's 2D insertion point, the only point turned.
                        double TempX2d = ((MainForm)fromForm).TextObjectE[i].X2d;
                        double TempY2d = ((MainForm)fromForm).TextObjectE[i].Y2d;
                        double TempZ2d = ((MainForm)fromForm).TextObjectE[i].ZReal;
                        // Val, FontName, Size, Width and Height are copied to each copy as they
                        // are. A copy therefore shows the same string at the same size, and only
                        // its insertion point moves.
                        string TempVal = ((MainForm)fromForm).TextObjectE[i].Val;
                        double TempSize = ((MainForm)fromForm).TextObjectE[i].Size;
                        int TempWidth = ((MainForm)fromForm).TextObjectE[i].Width;
                        int TempHeight = ((MainForm)fromForm).TextObjectE[i].Height;
                        string TempColor = ((MainForm)fromForm).TextObjectE[i].Color;
                        double TempRotatedAngle = ((MainForm)fromForm).TextObjectE[i].RotatedAngle;
                        string TempFontName = ((MainForm)fromForm).TextObjectE[i].FontName;
                        int TempStyle = ((MainForm)fromForm).TextObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).TextObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).TextObjectE[i].InBlock;
                        int TempAtElevation = ((MainForm)fromForm).TextObjectE[i].AtElevation;
                        double distance = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        double PointAngle = 0;
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) PointAngle = 90; else PointAngle = -90;
                        }
                        else
                        {
                            PointAngle = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                        }
                        int ThisValue = 1;
                        // A moved text keeps its RotatedAngle and changes only XReal, YReal and
                        // ZReal.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + 1 * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + 1 * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            ((MainForm)fromForm).TextObjectE[i].XReal = TempX2d1;
                            ((MainForm)fromForm).TextObjectE[i].YReal = TempY2d1;
                            ((MainForm)fromForm).TextObjectE[i].ZReal = Zreal2;
                        }
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            // For example, with distance 6, PointAngle 180 and a caller angle of
                            // 90 (now -90), copy 1 sits at 90 degrees: X = CenterX and Y = CenterY
                            // + 6.
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + k * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + k * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // The counter is raised first, so the new text fills the next 1-based
                            // slot of TextObjectE.
                            Myglobals.TextObjectNumberE++;
                            TextObjectsE TextObjectsETemp = new TextObjectsE();
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE]= TextObjectsETemp;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].XReal = TempX2d1;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].YReal = TempY2d1;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].ZReal = Zreal2;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Val = TempVal;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Size = TempSize;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Height = TempHeight;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].FontName = TempFontName;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].RotatedAngle = TempRotatedAngle;
                            ((MainForm)fromForm).TextObjectE[Myglobals.TextObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // Only dimensions with Type 0 are rotated. Any other type is left alone and does not
            // set WasFound.
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                // Dimensions use the same elevation and Selected tests as the other item types.
                if (((MainForm)fromForm).DimensionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).DimensionObjectE[i].Selected == 1 || ((MainForm)fromForm).DimensionObjectE[i].Selected == 2)
                    {
                        if (((MainForm)fromForm).DimensionObjectE[i].Type == 0)
                        {
                            WasFound = 1;
                            // The per-line arrays are 1-based and sized LineNumber + 1. Index 0 is
                            // unused.
                            int LN = ((MainForm)fromForm).DimensionObjectE[i].LineNumber;
                            double[] TempX1d = new double[LN + 1];
                            double[] TempY1d = new double[LN + 1];
                            double[] TempZ1d = new double[LN + 1];
                            double[] TempX2d = new double[LN + 1];
                            double[] TempY2d = new double[LN + 1];
                            double[] TempZ2d = new double[LN + 1];
                            double[] distance1 = new double[LN + 1];
                            double[] distance2 = new double[LN + 1];
                            double[] Angle1 = new double[LN + 1];
                            double[] Angle2 = new double[LN + 1];
                            // Position, Val, TextSize, layer, block and colour go to every copy
                            // unchanged. The dimension's value is not recomputed from the turned
                            // points.
                            double TempPosition = ((MainForm)fromForm).DimensionObjectE[i].Position;
                            double TempDimension = ((MainForm)fromForm).DimensionObjectE[i].Val;
                            // TempDimensionR is used only for the text measurement below. For
                            // example, 12.34567 becomes 12.346 and 5 stays 5, so the string has no
                            // trailing zeros.
                            double TempDimensionR = Math.Round(((MainForm)fromForm).DimensionObjectE[i].Val, 3);
                            double TempTextSize = ((MainForm)fromForm).DimensionObjectE[i].TextSize;
                            int TempInLayer = ((MainForm)fromForm).DimensionObjectE[i].InLayer;
                            int TempInBlock = ((MainForm)fromForm).DimensionObjectE[i].InBlock;
                            int TempAtElevation = ((MainForm)fromForm).DimensionObjectE[i].AtElevation;
                            string TempColor = ((MainForm)fromForm).DimensionObjectE[i].Color;
                            for (int k = 1; k <= LN; k++)
                            {
                                TempX1d[k] = ((MainForm)fromForm).DimensionObjectE[i].X12d[k];
                                TempY1d[k] = ((MainForm)fromForm).DimensionObjectE[i].Y12d[k];
                                TempZ1d[k] = ((MainForm)fromForm).DimensionObjectE[i].Z1Real[k];
                                TempX2d[k] = ((MainForm)fromForm).DimensionObjectE[i].X22d[k];
                                TempY2d[k] = ((MainForm)fromForm).DimensionObjectE[i].Y22d[k];
                                TempZ2d[k] = ((MainForm)fromForm).DimensionObjectE[i].Z2Real[k];
                            }
                            // Both the move branch and each copy pass replace these starting
                            // values before use, so the stored text position never enters the
                            // result.
                            double TempTextX2d = ((MainForm)fromForm).DimensionObjectE[i].TextX2d;
                            double TempTextY2d = ((MainForm)fromForm).DimensionObjectE[i].TextY2d;
                            double TempTextZReal = ((MainForm)fromForm).DimensionObjectE[i].TextZReal;
                            // X2d and Y2d are scratch values that both ends share inside the loop
                            // below.
                            double X2d = 0;
                            double Y2d = 0;
                            // The j == 1 pass reads the first end of line k and the j == 2 pass
                            // reads the second end. Each end gets its own distance and polar
                            // angle.
                            for (int k = 1; k <= LN; k++)
                            {
                                for (int j = 1; j <= 2; j++)
                                {
                                    if (j == 1) { X2d = TempX1d[k]; Y2d = TempY1d[k]; distance1[k] = Math.Sqrt(Math.Pow(X2d - CenterX, 2) + Math.Pow(Y2d - CenterY, 2)); }
                                    if (j == 2) { X2d = TempX2d[k]; Y2d = TempY2d[k]; distance2[k] = Math.Sqrt(Math.Pow(X2d - CenterX, 2) + Math.Pow(Y2d - CenterY, 2)); }
                                    double PointAngle = 0;
                                    if (X2d == CenterX)
                                    {
                                        if (Y2d > CenterY) PointAngle = 90; else PointAngle = -90;
                                    }
                                    else
                                    {
                                        PointAngle = Math.Atan(Math.Abs(Y2d - CenterY) / Math.Abs(X2d - CenterX)) / pai180;
                                        if (X2d >= CenterX & Y2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                                        else if (X2d <= CenterX & Y2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                                        else if (X2d <= CenterX & Y2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                                        else if (X2d >= CenterX & Y2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                                    }
                                    // Angle1[k] and Angle2[k] are filled once here. The move
                                    // branch and every copy pass then reuse them unchanged.
                                    if (j == 1) Angle1[k] = PointAngle;
                                    if (j == 2) Angle2[k] = PointAngle;
                                }
                            }
                            int ThisValue = 1;
                            if (deleteOriginal == 1)
                            {
                                ThisValue = 2;
                                // The text anchor is rebuilt from the rotated geometry, not
                                // rotated itself. It is the sum of line 1's first end and line 2's
                                // second end.
                                TempTextX2d = 0;
                                TempTextY2d = 0;
                                for (int k = 1; k <= LN; k++)
                                {
                                    TempX1d[k] = CenterX + distance1[k] * Math.Cos(pai180 * (Angle1[k] + 1 * Angle));
                                    TempY1d[k] = CenterY + distance1[k] * Math.Sin(pai180 * (Angle1[k] + 1 * Angle));
                                    TempX2d[k] = CenterX + distance2[k] * Math.Cos(pai180 * (Angle2[k] + 1 * Angle));
                                    TempY2d[k] = CenterY + distance2[k] * Math.Sin(pai180 * (Angle2[k] + 1 * Angle));
                                    // Only lines 1 and 2 feed the text sum. With LineNumber of 1,
                                    // the sum holds one point, and halving it puts the text at
                                    // half that point's coordinates.
                                    if (k == 1) { TempTextX2d = TempTextX2d + TempX1d[k]; TempTextY2d = TempTextY2d + TempY1d[k]; }
                                    if (k == 2) { TempTextX2d = TempTextX2d + TempX2d[k]; TempTextY2d = TempTextY2d + TempY2d[k]; }
                                }
                                // This conversion pass runs after the text sum has been taken from
                                // the 2D values. Converting earlier would mix model and screen
                                // coordinates in that sum.
                                for (int k = 1; k <= LN; k++)
                                {
                                    getRealFromElevationPoint(TempX1d[k], TempY1d[k]);
                                    TempX1d[k] = Xdouble;
                                    TempY1d[k] = Ydouble;
                                    TempZ1d[k] = Zdouble;
                                    // Each end's Z comes from its own mapping, so the Z1Real and
                                    // Z2Real arrays of the original are replaced as well.
                                    getRealFromElevationPoint(TempX2d[k], TempY2d[k]);
                                    TempX2d[k] = Xdouble;
                                    TempY2d[k] = Ydouble;
                                    TempZ2d[k] = Zdouble;
                                }
                                // d is the dimension's stored TextSize, the same value that every
                                // copy is given.
                                double d = TempTextSize;
                                // The text is measured at the current zoom, so its box is in the
                                // same 2D units as the points. The value measured is the Val
                                // rounded to 3 decimals, matching the drawn label.
                                float fontsi = (float)(d * Myglobals.Zoomelev);
                                // The font size in pixels is TextSize times the elevation zoom.
                                // For example, TextSize 2.5 at Zoomelev 4 gives a 10 px font. A
                                // new Font is created on each pass.
                                Font f = new Font("Tahoma", fontsi, FontStyle.Regular, GraphicsUnit.Pixel);
                                // ToString uses the current culture, so the measured string, and
                                // so its width, can change with locale, for example through the
                                // decimal separator.
                                System.Drawing.Size size = TextRenderer.MeasureText(TempDimensionR.ToString(), f);
                                // size.Width and size.Height are ints, so / 2 drops any remainder
                                // before the result reaches the double.
                                double Width = size.Width / 2;
                                double Height = size.Height / 2;
                                // This is the midpoint of the two anchor ends, moved back by half
                                // the text box so the label is centred on it. For example, ends
                                // (100,50) and (200,50) with a 40 x 16 box give (150,50) - (20,8)
                                // = (130,42).
                                TempTextX2d = TempTextX2d / 2 - Width;
                                TempTextY2d = TempTextY2d / 2 - Height;
                                // The anchor is stored in model coordinates, so it is converted
                                // like the line ends.
                                getRealFromElevationPoint(TempTextX2d, TempTextY2d);
                                TempTextX2d = Xdouble;
                                TempTextY2d = Ydouble;
                                TempTextZReal = Zdouble;
                                // The new end points are written back only after the text anchor
                                // is done. They overwrite the original's Real arrays index by
                                // index, and its 2D arrays are left alone.
                                for (int k = 1; k <= LN; k++)
                                {
                                    ((MainForm)fromForm).DimensionObjectE[i].X1Real[k] = TempX1d[k];
                                    ((MainForm)fromForm).DimensionObjectE[i].Y1Real[k] = TempY1d[k];
                                    ((MainForm)fromForm).DimensionObjectE[i].Z1Real[k] = TempZ1d[k];
                                    ((MainForm)fromForm).DimensionObjectE[i].X2Real[k] = TempX2d[k];
                                    ((MainForm)fromForm).DimensionObjectE[i].Y2Real[k] = TempY2d[k];
                                    ((MainForm)fromForm).DimensionObjectE[i].Z2Real[k] = TempZ2d[k];
                                }
                                ((MainForm)fromForm).DimensionObjectE[i].TextXReal = TempTextX2d;
                                ((MainForm)fromForm).DimensionObjectE[i].TextYReal = TempTextY2d;
                                ((MainForm)fromForm).DimensionObjectE[i].TextZReal = TempTextZReal;
                                ((MainForm)fromForm).DimensionObjectE[i].Type = 0;
                            }
                            // The arrays are overwritten on each pass from the fixed distance and
                            // angle arrays, so earlier passes do not affect later ones.
                            for (int k = ThisValue; k <= Number; k++)
                            {
                                // The sum must be reset for each copy. Otherwise it would keep the
                                // previous copy's anchor.
                                TempTextX2d = 0;
                                TempTextY2d = 0; 
                                for (int j = 1; j <= LN; j++)
                                {
                                    // Each copy rebuilds every line from the fixed distance and
                                    // angle arrays. The values the move branch left in TempX1d and
                                    // the other arrays are overwritten here, so they never reach
                                    // the copies.
                                    TempX1d[j] = CenterX + distance1[j] * Math.Cos(pai180 * (Angle1[j] + k * Angle));
                                    TempY1d[j] = CenterY + distance1[j] * Math.Sin(pai180 * (Angle1[j] + k * Angle));
                                    TempX2d[j] = CenterX + distance2[j] * Math.Cos(pai180 * (Angle2[j] + k * Angle));
                                    TempY2d[j] = CenterY + distance2[j] * Math.Sin(pai180 * (Angle2[j] + k * Angle));
                                    if (j == 1) { TempTextX2d = TempTextX2d + TempX1d[j]; TempTextY2d = TempTextY2d + TempY1d[j]; }
                                    if (j == 2) { TempTextX2d = TempTextX2d + TempX2d[j]; TempTextY2d = TempTextY2d + TempY2d[j]; }
                                }
                                for (int j = 1; j <= LN; j++)
                                {
                                    getRealFromElevationPoint(TempX1d[j], TempY1d[j]);
                                    TempX1d[j] = Xdouble;
                                    TempY1d[j] = Ydouble;
                                    TempZ1d[j] = Zdouble;
                                    getRealFromElevationPoint(TempX2d[j], TempY2d[j]);
                                    TempX2d[j] = Xdouble;
                                    TempY2d[j] = Ydouble;
                                    TempZ2d[j] = Zdouble;
                                }
                                // The same TextSize, zoom and rounded value are measured for each
                                // copy, so every copy gets the same half-width and half-height
                                // offset.
                                double d = TempTextSize;
                                float fontsi = (float)(d * Myglobals.Zoomelev);
                                Font f = new Font("Tahoma", fontsi, FontStyle.Regular, GraphicsUnit.Pixel);
                                System.Drawing.Size size = TextRenderer.MeasureText(TempDimensionR.ToString(), f);
                                double Width = size.Width / 2;
                                double Height = size.Height / 2;
                                // For example, a sum of (200,80) halves to (100,40). A 41 x 17 px
                                // box gives offsets of 20 and 8, so the anchor becomes (80,32)
                                // before it is mapped to model coordinates.
                                TempTextX2d = TempTextX2d / 2 - Width;
                                TempTextY2d = TempTextY2d / 2 - Height;
                                getRealFromElevationPoint(TempTextX2d, TempTextY2d);
                                TempTextX2d = Xdouble;
                                TempTextY2d = Ydouble;
                                TempTextZReal = Zdouble;
                                // The new dimension takes the next 1-based slot of
                                // DimensionObjectE.
                                Myglobals.DimensionObjectNumberE++;
                                // The new dimension needs its own X1Real and similar arrays with
                                // at least LineNumber + 1 slots before the loop below fills them.
                                DimensionObjectsE DimensionObjectsETemp = new DimensionObjectsE();
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE]= DimensionObjectsETemp;
                                // This loop is bounded by LN from the source dimension. The new
                                // object's own LineNumber is set only after these writes.
                                for (int j = 1; j <= LN; j++)
                                {
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].X1Real[j] = TempX1d[j];
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y1Real[j] = TempY1d[j];
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z1Real[j] = TempZ1d[j];
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].X2Real[j] = TempX2d[j];
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y2Real[j] = TempY2d[j];
                                    ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z2Real[j] = TempZ2d[j];
                                }
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].LineNumber = LN;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextXReal = TempTextX2d;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextYReal = TempTextY2d;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextZReal = TempTextZReal;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Position = TempPosition;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Val = TempDimension;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextSize = TempTextSize;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].InLayer = TempInLayer;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].InBlock = TempInBlock;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Color = TempColor;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].Type = 0;
                                ((MainForm)fromForm).DimensionObjectE[Myglobals.DimensionObjectNumberE].AtElevation = TempAtElevation;
                            }
                        }
                    }
                }
            }
            // For elliptic arcs, the centre is rotated and RotatedAngle takes the running shift.
            // Angle1 and Angle2 are copied unchanged.
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                // Elliptic arcs use the same elevation and Selected tests, and each matching one
                // sets WasFound.
                if (((MainForm)fromForm).ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).ArchEllipseObjectE[i].Selected == 1 || ((MainForm)fromForm).ArchEllipseObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        double TempX2d = ((MainForm)fromForm).ArchEllipseObjectE[i].X2d;
                        double TempY2d = ((MainForm)fromForm).ArchEllipseObjectE[i].Y2d;
                        double TempZ2d = ((MainForm)fromForm).ArchEllipseObjectE[i].ZReal;
                        double TempDiameter1 = ((MainForm)fromForm).ArchEllipseObjectE[i].Diameter1;
                        double TempDiameter2 = ((MainForm)fromForm).ArchEllipseObjectE[i].Diameter2;
                        // Angle1 and Angle2 go unchanged to every copy and to
                        // CalculateArchEllipseTwoPointsE. RotatedAngle alone carries the turn.
                        double TempAngle1 = ((MainForm)fromForm).ArchEllipseObjectE[i].Angle1;
                        double TempAngle2 = ((MainForm)fromForm).ArchEllipseObjectE[i].Angle2;
                        double TempRotatedAngle = ((MainForm)fromForm).ArchEllipseObjectE[i].RotatedAngle;
                        string TempColor = ((MainForm)fromForm).ArchEllipseObjectE[i].Color;
                        int TempWidth = ((MainForm)fromForm).ArchEllipseObjectE[i].Width;
                        int TempStyle = ((MainForm)fromForm).ArchEllipseObjectE[i].Style;
                        int TempInLayer = ((MainForm)fromForm).ArchEllipseObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).ArchEllipseObjectE[i].InBlock;
                        int TempAtElevation = ((MainForm)fromForm).ArchEllipseObjectE[i].AtElevation;

                        double distance = Math.Sqrt(Math.Pow(TempX2d - CenterX, 2) + Math.Pow(TempY2d - CenterY, 2));
                        double PointAngle = 0;
                        if (TempX2d == CenterX)
                        {
                            if (TempY2d > CenterY) PointAngle = 90; else PointAngle = -90;
                        }
                        else
                        {
                            PointAngle = Math.Atan(Math.Abs(TempY2d - CenterY) / Math.Abs(TempX2d - CenterX)) / pai180;
                            if (TempX2d >= CenterX & TempY2d >= CenterY) { PointAngle = Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d >= CenterY) { PointAngle = 180 - Math.Abs(PointAngle); }
                            else if (TempX2d <= CenterX & TempY2d <= CenterY) { PointAngle = 180 + Math.Abs(PointAngle); }
                            else if (TempX2d >= CenterX & TempY2d <= CenterY) { PointAngle = 360 - Math.Abs(PointAngle); }
                        }
                        int ThisValue = 1;
                        // Unlike the other move branches, this one also recomputes the end points
                        // by calling CalculateArchEllipseTwoPointsE with index i.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            // For example, PointAngle 45, distance 10 and a caller angle of 45
                            // (now -45) move the centre to 0 degrees, so X = CenterX + 10 and Y =
                            // CenterY.
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + 1 * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + 1 * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            // This shift is applied after the conversion here, unlike arcs and
                            // ellipses, but it uses the same step and wrap.
                            TempRotatedAngle = TempRotatedAngle - Angle;
                            if (TempRotatedAngle >= 360) TempRotatedAngle = TempRotatedAngle - 360; if (TempRotatedAngle < 0) TempRotatedAngle = TempRotatedAngle + 360;
                            ((MainForm)fromForm).ArchEllipseObjectE[i].XReal = TempX2d1;
                            ((MainForm)fromForm).ArchEllipseObjectE[i].YReal = TempY2d1;
                            ((MainForm)fromForm).ArchEllipseObjectE[i].ZReal = Zreal2;
                            ((MainForm)fromForm).ArchEllipseObjectE[i].RotatedAngle = TempRotatedAngle;
                            // This is called after the centre and rotation have been stored. It
                            // gets half-diameters as radii, along with the updated rotation, to
                            // recompute the arc's end points.
                            CalculateArchEllipseTwoPointsE(i, TempX2d1, TempY2d1, Zreal2, (double)(TempDiameter1 / 2), (double)(TempDiameter2 / 2), TempAngle1, TempAngle2, TempRotatedAngle);
                        }
                        // The bound Number + 1 with < gives the same range as <= Number in the
                        // other loops.
                        for (int k = ThisValue; k < Number + 1; k++)
                        {
                            double TempX2d1 = CenterX + distance * Math.Cos(pai180 * (PointAngle + k * Angle));
                            double TempY2d1 = CenterY + distance * Math.Sin(pai180 * (PointAngle + k * Angle));
                            getRealFromElevationPoint(TempX2d1, TempY2d1);
                            TempX2d1 = Xdouble;
                            TempY2d1 = Ydouble;
                            double Zreal2 = Zdouble;
                            TempRotatedAngle = TempRotatedAngle - Angle;
                            if (TempRotatedAngle >= 360) TempRotatedAngle = TempRotatedAngle - 360; if (TempRotatedAngle < 0) TempRotatedAngle = TempRotatedAngle + 360;
                            // The counter is raised first. The same value then serves as the index
                            // both for storing the copy and for the end-point call below.
                            Myglobals.ArchEllipseObjectNumberE++;
                            ArchEllipseObjectsE ArchEllipseObjectsETemp = new ArchEllipseObjectsE();
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE]= ArchEllipseObjectsETemp;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].XReal = TempX2d1;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].YReal = TempY2d1;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].ZReal = Zreal2;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter1 = TempDiameter1;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter2 = TempDiameter2;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle1 = TempAngle1;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle2 = TempAngle2;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].RotatedAngle = TempRotatedAngle;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Color = TempColor;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Width = TempWidth;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Style = TempStyle;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].AtElevation = TempAtElevation;
                            // Each copy's end points are computed from the same values just
                            // written to it, at its own index.
                            CalculateArchEllipseTwoPointsE(Myglobals.ArchEllipseObjectNumberE, TempX2d1, TempY2d1, Zreal2, (double)(TempDiameter1 / 2), (double)(TempDiameter2 / 2), TempAngle1, TempAngle2, TempRotatedAngle);
                        }
                    }
                }
            }
            // For hatched regions, every boundary point is rotated by its own distance and polar
            // angle. Point arrays are 1-based, with PointNumbers entries.
            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                // Hatched regions use the same elevation and Selected tests, and each matching
                // region sets WasFound.
                if (((MainForm)fromForm).RegionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)fromForm).RegionObjectE[i].Selected == 1 || ((MainForm)fromForm).RegionObjectE[i].Selected == 2)
                    {
                        WasFound = 1;
                        // The arrays are sized PointNumbers + 1 so that j runs from 1 to
                        // PointNumbers. With PointNumbers 0 the point loops do nothing, and the
                        // copies carry only the properties.
                        int TempPointNumbers = ((MainForm)fromForm).RegionObjectE[i].PointNumbers;
                        double[] TempX2d = new double[TempPointNumbers + 1];
                        double[] TempY2d = new double[TempPointNumbers + 1];
                        double[] TempZ2d = new double[TempPointNumbers + 1];
                        double[] distance = new double[TempPointNumbers + 1];
                        double[] PointAngle = new double[TempPointNumbers + 1];
                        // The 2D boundary points are copied into locals here, and the move branch
                        // overwrites these locals in place.
                        for (int j = 1; j <= TempPointNumbers; j++)
                        {
                            TempX2d[j] = ((MainForm)fromForm).RegionObjectE[i].X2d[j];
                            TempY2d[j] = ((MainForm)fromForm).RegionObjectE[i].Y2d[j];
                            TempZ2d[j] = ((MainForm)fromForm).RegionObjectE[i].ZReal[j];
                        }
                        // Transparency, hatch, colour and Type values are copied as read. None of
                        // them changes here.
                        int TempInLayer = ((MainForm)fromForm).RegionObjectE[i].InLayer;
                        int TempInBlock = ((MainForm)fromForm).RegionObjectE[i].InBlock;
                        int TempTransparency = ((MainForm)fromForm).RegionObjectE[i].Transparency;
                        int TempHatchType = ((MainForm)fromForm).RegionObjectE[i].HatchType;
                        string TempHatchName = ((MainForm)fromForm).RegionObjectE[i].HatchName;
                        string TempForeColor = ((MainForm)fromForm).RegionObjectE[i].ForeColor;
                        string TempBackColor = ((MainForm)fromForm).RegionObjectE[i].BackColor;
                        int TempType = ((MainForm)fromForm).RegionObjectE[i].Type;
                        int TempAtElevation = ((MainForm)fromForm).RegionObjectE[i].AtElevation;
                        double X2d = 0;
                        double Y2d = 0;
                        // Each boundary point gets its own distance and polar angle. These are
                        // computed once and reused for the move and for every copy.
                        for (int j = 1; j <= TempPointNumbers; j++)
                        {
                            X2d = TempX2d[j]; Y2d = TempY2d[j]; distance[j] = Math.Sqrt(Math.Pow(X2d - CenterX, 2) + Math.Pow(Y2d - CenterY, 2));
                            double Angle1 = 0;
                            if (X2d == CenterX)
                            {
                                if (Y2d > CenterY) Angle1 = 90; else Angle1 = -90;
                            }
                            else
                            {
                                Angle1 = Math.Atan(Math.Abs(Y2d - CenterY) / Math.Abs(X2d - CenterX)) / pai180;
                                if (X2d >= CenterX & Y2d >= CenterY) { Angle1 = Math.Abs(Angle1); }
                                else if (X2d <= CenterX & Y2d >= CenterY) { Angle1 = 180 - Math.Abs(Angle1); }
                                else if (X2d <= CenterX & Y2d <= CenterY) { Angle1 = 180 + Math.Abs(Angle1); }
                                else if (X2d >= CenterX & Y2d <= CenterY) { Angle1 = 360 - Math.Abs(Angle1); }
                            }
                            PointAngle[j] = Angle1;
                        }
                        int ThisValue = 1;
                        // In move mode every boundary point of the original turns by one step, and
                        // its XReal, YReal and ZReal are replaced.
                        if (deleteOriginal == 1)
                        {
                            ThisValue = 2;
                            // All points are rotated in 2D first and only then converted, so the
                            // Xdouble and Ydouble results never mix with points still in 2D.
                            for (int j = 1; j <= TempPointNumbers; j++)
                            {
                                TempX2d[j] = CenterX + distance[j] * Math.Cos(pai180 * (PointAngle[j] + 1 * Angle));
                                TempY2d[j] = CenterY + distance[j] * Math.Sin(pai180 * (PointAngle[j] + 1 * Angle));
                            }
                            for (int j = 1; j <= TempPointNumbers; j++)
                            {
                                // Each point is mapped and written into the original at once, one
                                // call per point.
                                getRealFromElevationPoint(TempX2d[j], TempY2d[j]);
                                TempX2d[j] = Xdouble;
                                TempY2d[j] = Ydouble;
                                TempZ2d[j] = Zdouble;
                                ((MainForm)fromForm).RegionObjectE[i].XReal[j] = TempX2d[j];
                                ((MainForm)fromForm).RegionObjectE[i].YReal[j] = TempY2d[j];
                                ((MainForm)fromForm).RegionObjectE[i].ZReal[j] = TempZ2d[j];
                            }
                        }
                        for (int k = ThisValue; k <= Number; k++)
                        {
                            // All points of copy k are turned in 2D before the new region is
                            // created. TempX2d and TempY2d are overwritten from the fixed distance
                            // and angle arrays on each pass.
                            for (int j = 1; j <= TempPointNumbers; j++)
                            {
                                TempX2d[j] = CenterX + distance[j] * Math.Cos(pai180 * (PointAngle[j] + k * Angle));
                                TempY2d[j] = CenterY + distance[j] * Math.Sin(pai180 * (PointAngle[j] + k * Angle));
                            }
                            // The new region takes the next 1-based slot of RegionObjectE.
                            Myglobals.RegionObjectNumberE++;
                            // The new region needs its own XReal, YReal and ZReal arrays, with
                            // room for PointNumbers + 1 entries, before they are filled below.
                            RegionObjectsE RegionObjectsETemp = new RegionObjectsE();
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE]= RegionObjectsETemp;
                            // The conversion writes straight into the new region, one point at a
                            // time, reading Xdouble, Ydouble and Zdouble right after each call.
                            for (int j = 1; j <= TempPointNumbers; j++)
                            {
                                getRealFromElevationPoint(TempX2d[j], TempY2d[j]);
                                TempX2d[j] = Xdouble;
                                TempY2d[j] = Ydouble;
                                TempZ2d[j] = Zdouble;
                                ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].XReal[j] = TempX2d[j];
                                ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].YReal[j] = TempY2d[j];
                                ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].ZReal[j] = TempZ2d[j];
                            }
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].PointNumbers = TempPointNumbers;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].InLayer = TempInLayer;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].InBlock = TempInBlock;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].Transparency = TempTransparency;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].HatchType = TempHatchType;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].HatchName = TempHatchName;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].ForeColor = TempForeColor;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].BackColor = TempBackColor;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].Type = TempType;
                            ((MainForm)fromForm).RegionObjectE[Myglobals.RegionObjectNumberE].AtElevation = TempAtElevation;
                        }
                    }
                }
            }
            // Identifiers are refreshed and working data is saved only when something was rotated.
            // SetIDValuesE runs first, so the saved data holds the new identifiers.
            if (WasFound == 1)
            {
                ((MainForm)fromForm).SetIDValuesE();
                ((MainForm)fromForm).MakeTempFilesArchE(true);
            }
            // The view is redrawn only after the data has been updated and saved.
            if (WasFound == 1 | TextMissingWarning == 1)
            {
                // A new DROWcls is created just for this redraw.
                DROWcls DROWclsE = new DROWcls();
                // Renderelev is called once, after every item type has been handled and, when
                // WasFound is 1, after identifiers and working data have been updated.
                DROWclsE.Renderelev();
            }
        }
    }
}
