/*
 * Rotates the selected drawing items and reinforcement on the active storey about a given point,
 * either moving each item or appending rotated copies to the form's 1-based object arrays. One
 * method walks each item kind in a fixed order: lines, circles, arcs, ellipses, texts, dimensions,
 * elliptical arcs and regions, then single bars, line bar groups, free rectangle bar groups, and
 * rectangle, flanged wall and tee shapes. Each new item goes to the next index after its Myglobals
 * counter is raised. Shape sections hand their tie groups and bars to AddTieToRecRotation and
 * AddBarsToTieRotation. One refresh of IDs, temporary files and the 2D view runs at the end.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Static helper class for drafting edits; RotateElement is its only member here and works
    /// directly on the arrays held by the main form and the counters in Myglobals.
    /// </summary>
    public partial class AmsDraw
    {

        /// <summary>
        /// Rotates every selected item on the current storey about (CenterX, CenterY) by Angle
        /// degrees, counterclockwise for positive Angle. With deleteOriginal == 1 the item itself
        /// is moved to copy 1 and new items are added for copies 2..Number; otherwise the item
        /// stays and copies 1..Number are appended. Copy b sits at b * Angle, so Number = 3 and
        /// Angle = 90 gives items at 90, 180 and 270 degrees. With Number below 1, or below 2 while
        /// moving, only the move happens or nothing is added.
        /// </summary>
        public static void RotateElement(int Number, double CenterX, double CenterY, double Angle,int deleteOriginal)
        {
            // Every value this call changes lives in the form F or in Myglobals. The method
            // returns nothing, so callers see its result only through those arrays, their counters
            // and the final redraw.
            MainForm F;
            // Every object array read or written below belongs to this form instance, so it must
            // be the same form the drawing is rendered from.
            F = MainForm.TryGetMainForm();


            // Flags that decide which refresh runs at the end. IsLine marks plain drawing items
            // and triggers the ID and temp-file update; IsBar marks any reinforcement item and
            // only asks for a redraw.
            int IsLine = 0, IsBar = 0;

            // Degrees-to-radians factor. All stored angles are in degrees, so each Math.Cos and
            // Math.Sin call multiplies by tpi, and Atan results are divided by it to get back to
            // degrees.
            double tpi = Math.PI / 180;

            // i walks the source items of each kind and b walks the copy numbers. Both are shared
            // by all sections, and every loop sets them afresh before reading them, so no section
            // depends on the value another one left behind.
            int i, b;
            // co, wi, st, l, ai and p are reloaded from each source item before its copies are
            // written, so within a section no value leaks from one item to the next.
            string co;
            int wi, st, l, ai, p, CorNational;
            // teta1 and teta2 hold the polar angle in degrees of an item's first and second point
            // about (CenterX, CenterY), and h1 and h2 hold the matching distances. The distances
            // stay fixed for every copy, because rotation keeps the distance to the centre; only
            // the angle grows by a multiple of Angle.
            double teta1, h1, teta2, h2;
            // n is the first copy number that creates a new item. Every section sets it to 1 or 2
            // from deleteOriginal just before its copy loop.
            int n;
            // h10/teta10 and h20/teta20 are the working radius and angle for the item being built.
            // They are recomputed from the stored originals on every pass, never from the previous
            // copy.
            double h10, teta10, h20, teta20;
            // LO receives a fresh LineObjects for each copy, so no copy shares its object with the
            // source or with another copy, and later edits to one never show up in another.
            LineObjects LO;
            // ============================ for line objects
            for (i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                // Only items whose start elevation equals the selected storey level exactly are
                // rotated; this is an exact double comparison, so a level stored with a tiny
                // rounding difference is skipped.
                if (F.LineObject[i].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Selected values 1 and 2 both count as selected; any other value leaves the
                    // item alone.
                    if ((F.LineObject[i].Selected == 1 || F.LineObject[i].Selected == 2))
                    { 
                        // The flag is set as soon as a line qualifies, before any copy is made.
                        // Even with Number = 0 and no move, the ID and temp-file refresh at the
                        // end still runs.
                        IsLine = 1;
                        double x1, y1, z1, x2, y2, z2;

                        // Every field is copied into locals first. When the source is moved, its X
                        // and Y are overwritten, and the copy loop below must still rebuild from
                        // the unrotated values held here.
                        x1 = F.LineObject[i].X1Real;
                        y1 = F.LineObject[i].Y1Real;
                        z1 = F.LineObject[i].Z1Real;
                        x2 = F.LineObject[i].X2Real;
                        y2 = F.LineObject[i].Y2Real;
                        z2 = F.LineObject[i].Z2Real;
                        co = F.LineObject[i].Color;
                        wi = F.LineObject[i].Width;
                        st = F.LineObject[i].Style;
                        l = F.LineObject[i].InLayer;
                        ai = F.LineObject[i].InPolyLine;
                        p = F.LineObject[i].InBlock;
                        // The closed-polyline flag is read into CorNational but never written back
                        // to the copies, which get 0 below.
                        CorNational = F.LineObject[i].InClosedPolyLine;
           
                        // Endpoints are turned into polar form (radius h, angle teta in degrees)
                        // about the rotation centre, then rebuilt at teta + b * Angle with the
                        // same radius.
                        h1 = Math.Sqrt(Math.Pow(x1 - CenterX, 2) + Math.Pow(y1 - CenterY, 2));
                        // Example: with the centre at (0, 0) and an end point at (3, 4), h2 = 5.
                        // The angle code below then yields about 53.13 degrees, and each copy
                        // keeps radius 5 at that angle plus its own multiple of Angle.
                        h2 = Math.Sqrt(Math.Pow(x2 - CenterX, 2) + Math.Pow(y2 - CenterY, 2));
                        // Both angles are reset for every item, so a value from the previous line
                        // never survives into this one. Every branch below then sets a final
                        // value.
                        teta1 = 0;
                        teta2 = 0;
                        // A point straight above or below the centre would make the Atan argument
                        // divide by zero, so the angle is set directly to 90 or -90. A point
                        // exactly on the centre gets -90 with radius 0 and so stays put.
                        if (x1 == CenterX)
                        {
                            if (y1 > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                // A point below the centre gets -90 rather than 270. Cosine and
                                // sine give the same point for either value, so moved items and
                                // copies land in the same place.
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            // Atan of the absolute ratio gives 0..90 degrees; the quadrant tests
                            // below turn it into 0..360. Example: a point at (-1, 1) from the
                            // centre gives 45, then 180 - 45 = 135.
                            teta1 = Math.Atan(Math.Abs(y1 - CenterY) / Math.Abs(x1 - CenterX)) / tpi;
                            // The tests use >= and <=, so points on an axis match the first branch
                            // that fits; on the positive x axis that gives 0 and on the negative x
                            // axis 180, both correct.
                            if ((x1 >= CenterX) & (y1 >= CenterY))
                            {
                                // Example: a point at (2, 2) from the centre gives Atan(1) = 45
                                // degrees, which this first branch keeps as is.
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x1 <= CenterX) & (y1 >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x1 <= CenterX) & (y1 <= CenterY))
                            {
                                // Example: a point at (-1, -1) from the centre gives 45 from Atan,
                                // so this branch stores 180 + 45 = 225.
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x1 >= CenterX) & (y1 <= CenterY))
                            {
                                // Example: a point at (1, -2) from the centre gives about 63.43
                                // from Atan, stored here as about 296.57.
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        // The second point is placed on its own, so its quadrant can differ from
                        // the first. A line that passes through the centre simply has its two ends
                        // on opposite sides, and both ends turn by the same Angle.
                        if (x2 == CenterX)
                        {
                            if (y2 > CenterY)
                            {
                                teta2 = 90;
                            }
                            else
                            {
                                teta2 = -90;
                            }
                        }
                        else
                        {
                            teta2 = Math.Atan(Math.Abs(y2 - CenterY) / Math.Abs(x2 - CenterX)) / tpi;
                            if ((x2 >= CenterX) & (y2 >= CenterY))
                            {
                                teta2 = Math.Abs(teta2);
                            }
                            else if ((x2 <= CenterX) & (y2 >= CenterY))
                            {
                                teta2 = 180 - Math.Abs(teta2);
                            }
                            else if ((x2 <= CenterX) & (y2 <= CenterY))
                            {
                                teta2 = 180 + Math.Abs(teta2);
                            }
                            else if ((x2 >= CenterX) & (y2 <= CenterY))
                            {
                                teta2 = 360 - Math.Abs(teta2);
                            }
                        }
                        // n is the first copy index that creates a new item. It is 1 normally and
                        // 2 when the original is moved, since the moved original then stands in
                        // for copy 1.
                        n = 1;
                        // Example with Number = 2 and Angle = 45: moving turns the source to 45
                        // degrees and the loop adds one line at 90. Keeping leaves the source in
                        // place and adds two lines at 45 and 90.
                        if (deleteOriginal == 1)
                        {
                            n = 2;

                            // Moving the original uses exactly one step of Angle, the same
                            // position copy 1 would take.
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;
                            teta20 = teta2 + 1 * Angle;
                            h20 = h2;

                            // Example: a start point (1, 0) about centre (0, 0) with Angle 90 has
                            // h = 1 and teta = 0, so it becomes (cos 90°, sin 90°). Math.Cos of
                            // that angle in radians gives a tiny value near 0 rather than exactly
                            // 0, so rotated points carry small floating error that later exact
                            // comparisons will see.
                            F.LineObject[i].X1Real = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.LineObject[i].Y1Real = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.LineObject[i].X2Real = CenterX + h20 * Math.Cos(tpi * (teta20));
                            // Only the four plan coordinates are written, so the moved line keeps
                            // its elevations, colour, width, style, layer and polyline links.
                            F.LineObject[i].Y2Real = CenterY + h20 * Math.Sin(tpi * (teta20));
                        }
                        // Each pass adds one item at the end of the array and bumps the global
                        // count. The outer loop bound is read again every pass, so new copies at
                        // the end also get looked at; they keep their Selected value from a fresh
                        // object, which decides whether they are rotated again.
                        for (b = n; b <= Number; b++)
                        {
                            // Copy b takes its angle straight from the stored teta1 and teta2.
                            // Rounding therefore does not build up from copy to copy, and all
                            // copies stay evenly spaced.
                            teta10 = teta1 + b * Angle;
                            h10 = h1;
                            teta20 = teta2 + b * Angle;
                            h20 = h2;

                            // The counter is increased before the slot is filled, so element 0 is
                            // never used and the last used index always equals the counter.
                            Myglobals.LineObjectNumber = Myglobals.LineObjectNumber + 1;
                            // The new object fills the slot at the raised counter. The array
                            // itself is never grown here, so it must already have room for every
                            // copy this call adds.
                            LO = new LineObjects();
                            F.LineObject[Myglobals.LineObjectNumber] = LO;
                            F.LineObject[Myglobals.LineObjectNumber].X1Real = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.LineObject[Myglobals.LineObjectNumber].Y1Real = CenterY + h10 * Math.Sin(tpi * (teta10));
                            // Elevations are copied as read, so the turn is purely in plan and
                            // each copy stays on the storey that passed the filter.
                            F.LineObject[Myglobals.LineObjectNumber].Z1Real = z1;
                            F.LineObject[Myglobals.LineObjectNumber].X2Real = CenterX + h20 * Math.Cos(tpi * (teta20));
                            F.LineObject[Myglobals.LineObjectNumber].Y2Real = CenterY + h20 * Math.Sin(tpi * (teta20));
                            F.LineObject[Myglobals.LineObjectNumber].Z2Real = z2;
                            F.LineObject[Myglobals.LineObjectNumber].Color = co;
                            F.LineObject[Myglobals.LineObjectNumber].Width = wi;
                            F.LineObject[Myglobals.LineObjectNumber].Style = st;
                            F.LineObject[Myglobals.LineObjectNumber].InLayer = l;
                            // Copies are detached from any polyline and closed polyline, so
                            // editing the source polyline never pulls the rotated copies along;
                            // block and layer membership are kept.
                            F.LineObject[Myglobals.LineObjectNumber].InPolyLine = 0;
                            F.LineObject[Myglobals.LineObjectNumber].InBlock = p;
                            F.LineObject[Myglobals.LineObjectNumber].InClosedPolyLine = 0;
                        }
                    }
                }
            }

            // for circle objects
            for (i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                // Circles use the same storey and selection tests as lines, applied to the single
                // elevation ZReal of the centre.
                if (F.CircleObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.CircleObject[i].Selected == 1 || F.CircleObject[i].Selected == 2))
                    {
                        IsLine = 1;

                        double x;
                        double y;
                        double z;
                        double d;
                        CircleObjects C;
                        // The centre, diameter and style values are saved first, because a move
                        // overwrites XReal and YReal before the copy loop places the copies from
                        // h1 and teta1.
                        x = F.CircleObject[i].XReal;
                        y = F.CircleObject[i].YReal;
                        z = F.CircleObject[i].ZReal;
                        d = F.CircleObject[i].Diameter;
                        co = F.CircleObject[i].Color;
                        wi = F.CircleObject[i].Width;
                        st = F.CircleObject[i].Style;
                        l = F.CircleObject[i].InLayer;
                        p = F.CircleObject[i].InBlock;
                        // Only the circle centre moves; a circle looks the same after turning
                        // about its own centre, so the diameter is copied as is.
                        h1 = Math.Sqrt(Math.Pow(x - CenterX, 2) + Math.Pow(y - CenterY, 2));
                        teta1 = 0;
                        if (x == CenterX)
                        {
                            if (y > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            // Example: with the rotation centre at (0, 0) and a circle centre at
                            // (-3, 0), Atan gives 0. The second branch matches because y equals
                            // CenterY, and it stores 180.
                            teta1 = Math.Atan(Math.Abs(y - CenterY) / Math.Abs(x - CenterX)) / tpi;
                            if ((x >= CenterX) & (y >= CenterY))
                            {
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y <= CenterY))
                            {
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x >= CenterX) & (y <= CenterY))
                            {
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        // A moved circle gets a new XReal and YReal only. Every other field,
                        // Diameter included, stays as it was.
                        n = 1;
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;
                            F.CircleObject[i].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.CircleObject[i].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                        }
                        // Example: Number = 4 with moving adds three circles, at 2, 3 and 4 times
                        // Angle about the centre. Without moving it adds four, at 1 to 4 times
                        // Angle.
                        for (b = n; b <= Number; b++)
                        {
                            teta10 = teta1 + b * Angle;
                            h10 = h1;

                            Myglobals.CircleObjectNumber = Myglobals.CircleObjectNumber + 1;
                            C = new CircleObjects();
                            F.CircleObject[Myglobals.CircleObjectNumber] = C;
                            F.CircleObject[Myglobals.CircleObjectNumber].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.CircleObject[Myglobals.CircleObjectNumber].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.CircleObject[Myglobals.CircleObjectNumber].ZReal = z;
                            F.CircleObject[Myglobals.CircleObjectNumber].Diameter = d;
                            F.CircleObject[Myglobals.CircleObjectNumber].Color = co;
                            F.CircleObject[Myglobals.CircleObjectNumber].Width = wi;
                            F.CircleObject[Myglobals.CircleObjectNumber].Style = st;
                            F.CircleObject[Myglobals.CircleObjectNumber].InLayer = l;
                            F.CircleObject[Myglobals.CircleObjectNumber].InBlock = p;
                        }
                    }
                }
            }

            // for arc objects
            for (i = 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                // Arcs follow the circle steps for the centre, and in addition turn their start
                // angle Angle1.
                if (F.ArchObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.ArchObject[i].Selected == 1 || F.ArchObject[i].Selected == 2))
                    {
                        IsLine = 1;

                        double x;
                        double y;
                        double z;
                        double d;
                        double a1, a2;
                        ArchObjects A;
                        x = F.ArchObject[i].XReal;
                        y = F.ArchObject[i].YReal;
                        z = F.ArchObject[i].ZReal;
                        d = F.ArchObject[i].Diameter;
                        // a1 starts from the arc's current start angle. It is advanced by Angle
                        // once for the move and once per copy, so it always holds the start angle
                        // of the last arc written.
                        a1 = F.ArchObject[i].Angle1;
                        a2 = F.ArchObject[i].Angle2;
                        co = F.ArchObject[i].Color;
                        wi = F.ArchObject[i].Width;
                        st = F.ArchObject[i].Style;
                        l = F.ArchObject[i].InLayer;
                        p = F.ArchObject[i].InBlock;

                        h1 = Math.Sqrt(Math.Pow(x - CenterX, 2) + Math.Pow(y - CenterY, 2));
                        teta1 = 0;
                        if (x == CenterX)
                        {
                            if (y > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            teta1 = Math.Atan(Math.Abs(y - CenterY) / Math.Abs(x - CenterX)) / tpi;
                            if ((x >= CenterX) & (y >= CenterY))
                            {
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y <= CenterY))
                            {
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x >= CenterX) & (y <= CenterY))
                            {
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        n = 1;
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;
                            // The arc start angle is turned with the arc. Angle2 is copied
                            // unchanged, so the drawing code must treat it as relative to Angle1
                            // (for example a sweep) for the arc to keep its shape.
                            a1 = a1 + Angle;
                            // Only one 360 is taken off and only upward, so the angle stays in
                            // 0..360 only while Angle is in 0..360. A negative Angle can leave a
                            // negative value.
                            if (a1 >= 360) a1 = a1 - 360;

                            // The moved arc gets a new centre and start angle, while Diameter and
                            // Angle2 stay as they were.
                            F.ArchObject[i].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.ArchObject[i].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.ArchObject[i].Angle1 = a1;
                        }
                        // Trace with Angle1 = 30, Angle = 120, Number = 3 and no move: the copies
                        // get Angle1 150, 270 and then 390 - 360 = 30, with centres at teta1 plus
                        // 120, 240 and 360 degrees.
                        for (b = n; b <= Number; b++)
                        {
                            teta10 = teta1 + b * Angle;
                            h10 = h1;
                            // a1 is advanced by Angle on every pass and keeps that running total,
                            // so copy b ends up at the start angle plus b * Angle, counting the
                            // move step when the original was moved.
                            a1 = a1 + Angle;
                            // The wrap runs after each step, so a running total that passes 360 is
                            // brought back before it is stored in the copy.
                            if (a1 >= 360) a1 = a1 - 360;

                            Myglobals.ArchObjectNumber = Myglobals.ArchObjectNumber + 1;
                            A = new ArchObjects();
                            F.ArchObject[Myglobals.ArchObjectNumber] = A;
                            F.ArchObject[Myglobals.ArchObjectNumber].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.ArchObject[Myglobals.ArchObjectNumber].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.ArchObject[Myglobals.ArchObjectNumber].ZReal = z;
                            F.ArchObject[Myglobals.ArchObjectNumber].Diameter = d;
                            F.ArchObject[Myglobals.ArchObjectNumber].Angle1 = a1;
                            F.ArchObject[Myglobals.ArchObjectNumber].Angle2 = a2;
                            F.ArchObject[Myglobals.ArchObjectNumber].Color = co;
                            F.ArchObject[Myglobals.ArchObjectNumber].Width = wi;
                            F.ArchObject[Myglobals.ArchObjectNumber].Style = st;
                            F.ArchObject[Myglobals.ArchObjectNumber].InLayer = l;
                            F.ArchObject[Myglobals.ArchObjectNumber].InBlock = p;
                        }
                    }
                }
            }

            // for ellipse
            for (i = 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                // Ellipses follow the circle steps for the centre, keep both diameters, and turn
                // their axis angle RotatedAngle.
                if (F.EllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.EllipseObject[i].Selected == 1 || F.EllipseObject[i].Selected == 2))
                    {
                        IsLine = 1;


                        double x;
                        double y;
                        double z;
                        double d1, d2,ang;
                        EllipseObjects EL;
                        x = F.EllipseObject[i].XReal;
                        y = F.EllipseObject[i].YReal;
                        z = F.EllipseObject[i].ZReal;
                        d1 = F.EllipseObject[i].Diameter1;
                        d2 = F.EllipseObject[i].Diameter2;
                        // The ellipse axis angle is turned as well as the centre, so each copy
                        // keeps its axis at the same angle to the line from the rotation centre.
                        ang = F.EllipseObject[i].RotatedAngle;
                        co = F.EllipseObject[i].Color;
                        wi = F.EllipseObject[i].Width;
                        st = F.EllipseObject[i].Style;
                        l = F.EllipseObject[i].InLayer;
                        p = F.EllipseObject[i].InBlock;

                        h1 = Math.Sqrt(Math.Pow(x - CenterX, 2) + Math.Pow(y - CenterY, 2));
                        teta1 = 0;
                        if (x == CenterX)
                        {
                            if (y > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            teta1 = Math.Atan(Math.Abs(y - CenterY) / Math.Abs(x - CenterX)) / tpi;
                            if ((x >= CenterX) & (y >= CenterY))
                            {
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y <= CenterY))
                            {
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x >= CenterX) & (y <= CenterY))
                            {
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        n = 1;
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;
                            // Example: RotatedAngle 350 with Angle 20 gives 370, which the wrap
                            // stores as 10.
                            ang = ang + Angle;
                            if (ang >= 360) ang = ang - 360;

                            // The moved ellipse gets a new centre and RotatedAngle, while
                            // Diameter1 and Diameter2 stay unchanged.
                            F.EllipseObject[i].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.EllipseObject[i].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.EllipseObject[i].RotatedAngle = ang;
                        }
                        // With moving, ang already holds the moved value. The first copy (b = 2)
                        // therefore gets the original angle plus 2 * Angle, in step with its
                        // centre.
                        for (b = n; b <= Number; b++)
                        {
                            teta10 = teta1 + b * Angle;
                            h10 = h1;
                            // Running total as for arcs: each pass adds one more Angle to the last
                            // written axis angle.
                            ang = ang + Angle;
                            if (ang >= 360) ang = ang - 360;

                            Myglobals.EllipseObjectNumber = Myglobals.EllipseObjectNumber + 1;
                            EL = new EllipseObjects();
                            F.EllipseObject[Myglobals.EllipseObjectNumber] = EL;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.EllipseObject[Myglobals.EllipseObjectNumber].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.EllipseObject[Myglobals.EllipseObjectNumber].ZReal = z;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].Diameter1 = d1;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].Diameter2 = d2;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].RotatedAngle = ang;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].Color = co;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].Width = wi;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].Style = st;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].InLayer = l;
                            F.EllipseObject[Myglobals.EllipseObjectNumber].InBlock = p;
                        }
                    }
                }
            }

            // for texts 
            for (i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                // Texts use the same storey and selection tests as the other drawing items,
                // applied to the anchor elevation ZReal.
                if (F.TextObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.TextObject[i].Selected == 1 || F.TextObject[i].Selected == 2))
                    {
                        IsLine = 1;

                        double x, y, z, s, ang;
                        int ww, hh;
                        string f, co1;
                        TextObjects TEXT;
                        x = F.TextObject[i].XReal;
                        y = F.TextObject[i].YReal;
                        z = F.TextObject[i].ZReal;
                        // Val, Size, Width, Height, Color, FontName and Style are copied as read
                        // to each copy. Only the anchor point is recomputed.
                        f = F.TextObject[i].Val;
                        s = F.TextObject[i].Size;
                        ww = F.TextObject[i].Width;
                        hh = F.TextObject[i].Height;
                        co1 = F.TextObject[i].Color;
                        ang = F.TextObject[i].RotatedAngle;
                        string fn;
                        int st1;
                        fn = F.TextObject[i].FontName;
                        st1 = F.TextObject[i].Style;
                        l = F.TextObject[i].InLayer;
                        p = F.TextObject[i].InBlock;
                        // Only the text anchor point moves; RotatedAngle is copied as is, so
                        // rotated text copies keep their original reading direction.
                        h1 = Math.Sqrt(Math.Pow(x - CenterX, 2) + Math.Pow(y - CenterY, 2));
                        teta1 = 0;
                        if (x == CenterX)
                        {
                            if (y > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            teta1 = Math.Atan(Math.Abs(y - CenterY) / Math.Abs(x - CenterX)) / tpi;
                            if ((x >= CenterX) & (y >= CenterY))
                            {
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y <= CenterY))
                            {
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x >= CenterX) & (y <= CenterY))
                            {
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        n = 1;
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;

                            // A moved text gets only a new anchor. Its RotatedAngle field is not
                            // written, so its reading direction stays as it was.
                            F.TextObject[i].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.TextObject[i].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                        }
                        // Copies 1..Number, or 2..Number when moving, are placed at b * Angle
                        // about the centre. Each is a new TextObjects stored at the raised
                        // counter.
                        for (b = n; b <= Number; b++)
                        {
                            teta10 = teta1 + b * Angle;
                            h10 = h1;

                            Myglobals.TextObjectNumber = Myglobals.TextObjectNumber + 1;
                            TEXT = new TextObjects();
                            F.TextObject[Myglobals.TextObjectNumber] = TEXT;
                            F.TextObject[Myglobals.TextObjectNumber].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.TextObject[Myglobals.TextObjectNumber].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            F.TextObject[Myglobals.TextObjectNumber].ZReal = z;
                            F.TextObject[Myglobals.TextObjectNumber].Color = co1;
                            F.TextObject[Myglobals.TextObjectNumber].Val = f;
                            F.TextObject[Myglobals.TextObjectNumber].Size = s;
                            F.TextObject[Myglobals.TextObjectNumber].Width = ww;
                            F.TextObject[Myglobals.TextObjectNumber].Height = hh;
                            F.TextObject[Myglobals.TextObjectNumber].Style = st1;
                            F.TextObject[Myglobals.TextObjectNumber].InLayer = l;
                            F.TextObject[Myglobals.TextObjectNumber].InBlock = p;
                            F.TextObject[Myglobals.TextObjectNumber].FontName = fn;
                            F.TextObject[Myglobals.TextObjectNumber].RotatedAngle = ang;
                        }
                    }
                }
            }

            // for dimensions
            for (i = 1; i <= Myglobals.DimensionObjectNumber; i++)
            {
                // Dimensions are matched on the text elevation rather than on any line elevation.
                if (F.DimensionObject[i].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Selection values 1 and 2 count as selected, as for the other items. The type
                    // test below then narrows the set further.
                    if ((F.DimensionObject[i].Selected == 1 || F.DimensionObject[i].Selected == 2))
                    {
                        // Only type-0 dimensions are rotated; all other dimension types are
                        // skipped even when selected.
                        if (F.DimensionObject[i].Type == 0)
                        {
                            // IsLine is set only for type-0 dimensions. A selected dimension of
                            // another type therefore does not by itself trigger the refresh.
                            IsLine = 1;


                            // The ln lines are copied into local arrays indexed 1..ln, matching
                            // the 1-based storage in the dimension object. Index 0 is left at 0.
                            int ln = F.DimensionObject[i].LineNumber;
                            double[] x1 = new double[ln + 1];
                            double[] y1 = new double[ln + 1];
                            double[] x2 = new double[ln + 1];
                            double[] y2 = new double[ln + 1];
                            double[] TextHRadius1 = new double[ln + 1];
                            double[] TextHRadius2 = new double[ln + 1];
                            double[] TextTeta1 = new double[ln + 1];
                            double[] TextTeta2 = new double[ln + 1];

                            double newTextXReal, newTextYReal, newTextZReal, h11, t11;

                            double p1, v1, val;
                            double s1;
                            int l1, p2;
                            string co2;

                            // Position and Val are carried unchanged to every copy. Rotation keeps
                            // lengths, so the stored measured value still fits the rotated lines.
                            p1 = F.DimensionObject[i].Position;
                            v1 = F.DimensionObject[i].Val;
                            // The value is rounded to three decimals only to measure the label
                            // width; the stored Val stays at full precision.
                            val = Math.Round(F.DimensionObject[i].Val, 3);
                            s1 = F.DimensionObject[i].TextSize;
                            l1 = F.DimensionObject[i].InLayer;
                            p2 = F.DimensionObject[i].InBlock;
                            co2 = F.DimensionObject[i].Color;


                            // The line points are copied out first. The polar form below is built
                            // from these local values, so a move can later overwrite the source
                            // dimension's points.
                            for (int j = 1; j <= ln; j++)
                            {
                                x1[j] = F.DimensionObject[i].X1Real[j];
                                y1[j] = F.DimensionObject[i].Y1Real[j];
                                x2[j] = F.DimensionObject[i].X2Real[j];
                                y2[j] = F.DimensionObject[i].Y2Real[j];
                            }


                            // newTextZReal, the label elevation, is reused for both line
                            // elevations and for the label elevation of every copy.
                            newTextXReal = F.DimensionObject[i].TextXReal;
                            newTextYReal = F.DimensionObject[i].TextYReal;
                            newTextZReal = F.DimensionObject[i].TextZReal;
                            h11 = 0;
                            t11 = 0;
                            // Stores the radius and polar angle of both ends of each dimension
                            // line so every copy can be built from the unrotated geometry.
                            for (int j = 1; j <= ln; j++)
                            {
                                // k = 1 handles the first point of line j and k = 2 the second.
                                // h11 and t11 carry that point's x and y into the shared angle
                                // code, and the radius goes to TextHRadius1 or TextHRadius2.
                                for (int k = 1; k <= 2; k++)
                                {
                                    if (k == 1)
                                    {
                                        h11 = x1[j];
                                        t11 = y1[j];
                                        TextHRadius1[j] = Math.Sqrt(Math.Pow(h11 - CenterX, 2) + Math.Pow(t11 - CenterY, 2));
                                    }
                                    if (k == 2)
                                    {
                                        h11 = x2[j];
                                        t11 = y2[j];
                                        TextHRadius2[j] = Math.Sqrt(Math.Pow(h11 - CenterX, 2) + Math.Pow(t11 - CenterY, 2));
                                    }
                                    // The same quadrant rules as for the other items are applied
                                    // here to the point held in h11 and t11.
                                    teta1 = 0;
                                    if (h11 == CenterX)
                                    {
                                        if (t11 > CenterY)
                                        {
                                            teta1 = 90;
                                        }
                                        else
                                        {
                                            teta1 = -90;
                                        }
                                    }
                                    else
                                    {
                                        teta1 = Math.Atan(Math.Abs(t11 - CenterY) / Math.Abs(h11 - CenterX)) / tpi;
                                        if ((h11 >= CenterX) & (t11 >= CenterY))
                                        {
                                            teta1 = Math.Abs(teta1);
                                        }
                                        else if ((h11 <= CenterX) & (t11 >= CenterY))
                                        {
                                            teta1 = 180 - Math.Abs(teta1);
                                        }
                                        else if ((h11 <= CenterX) & (t11 <= CenterY))
                                        {
                                            teta1 = 180 + Math.Abs(teta1);
                                        }
                                        else if ((h11 >= CenterX) & (t11 <= CenterY))
                                        {
                                            teta1 = 360 - Math.Abs(teta1);
                                        }
                                    }
                                    // The angle is filed by point, so that both the move and every
                                    // copy rebuild each line from the unrotated geometry.
                                    if (k == 1) TextTeta1[j] = teta1;
                                    if (k == 2) TextTeta2[j] = teta1;
                                }
                            }//end bigest for j
                            // Like the other items, copy 1 replaces the original when
                            // deleteOriginal is 1 and new dimensions start from copy 2.
                            n = 1;

                            if (deleteOriginal == 1)
                            {
                                // From here on n = 2, so the copy loop below adds Number - 1
                                // dimensions instead of Number.
                                n = 2;
                                //Fist make all positions
                               
                                for (int j = 1; j <= ln; j++)
                                {
                                    // The move uses one step of Angle on the stored polar form,
                                    // which is the position copy 1 would take.
                                    teta10 = TextTeta1[j] + 1 * Angle;
                                    h10 = TextHRadius1[j];

                                    teta20 = TextTeta2[j] + 1 * Angle;
                                    h20 = TextHRadius2[j];

                                    // The local arrays now hold the moved lines. The copy loop
                                    // rebuilds them from TextTeta1, TextTeta2 and the radii, so
                                    // this overwrite does not shift the copies.
                                    x1[j] = CenterX + h10 * Math.Cos(tpi * (teta10));
                                    y1[j] = CenterY + h10 * Math.Sin(tpi * (teta10));
                                    x2[j] = CenterX + h20 * Math.Cos(tpi * (teta20));
                                    y2[j] = CenterY + h20 * Math.Sin(tpi * (teta20));
                                }

                                float FontSize6;
                                // The label is measured in screen pixels at the current 2D zoom,
                                // then turned back into drawing units by dividing by Zoom2d. The
                                // text position therefore depends on the zoom active when the
                                // rotation runs.
                                FontSize6 = (float)(s1 * Myglobals.Zoom2d);
                                // The font exists only to measure the label. The string measured
                                // is val, the value rounded to three decimals, written in the
                                // current culture's default number format.
                                Font MyFont6 = new Font("Tahoma", FontSize6, FontStyle.Regular, GraphicsUnit.Pixel);
                                Size textSize2;
                                textSize2 = TextRenderer.MeasureText(val.ToString(), MyFont6);
                                // Example: TextSize 0.2 and Zoom2d 50 give a 10-pixel font. A
                                // measured label of 40 by 16 pixels gives newwidth = 40 / 50 / 2 =
                                // 0.4 and newheight = 16 / 50 / 2 = 0.16 drawing units.
                                double newwidth = textSize2.Width / Myglobals.Zoom2d / 2;
                                double newheight = textSize2.Height / Myglobals.Zoom2d / 2;
                                // The label is centred on the mid point between the start of line
                                // 1 and the end of line 2, moved left by half the text width and
                                // up by half its height. This needs at least two dimension lines;
                                // with LineNumber 1 the index 2 is past the end of the local
                                // arrays.
                                double newx = (x1[1] + x2[2]) / 2 - newwidth;
                                double newy = (y1[1] + y2[2]) / 2 + newheight;

                                // The new line points are written back only after the label
                                // position has been found from the same local arrays.
                                for (int j = 1; j <= ln; j++)
                                {
                                    F.DimensionObject[i].X1Real[j] = x1[j];
                                    F.DimensionObject[i].Y1Real[j] = y1[j];
                                    F.DimensionObject[i].X2Real[j] = x2[j];
                                    F.DimensionObject[i].Y2Real[j] = y2[j];
                                }

                                // The label position is replaced by the freshly measured one, not
                                // by turning the old TextXReal and TextYReal.
                                F.DimensionObject[i].TextXReal = newx;
                                F.DimensionObject[i].TextYReal = newy;
                                // The type is set back to 0, so a rotated dimension stays in the
                                // only type this routine handles.
                                F.DimensionObject[i].Type = 0;
                                
                            }
                            // w plays the role b has elsewhere. Copy w is built from the stored
                            // original angles at w * Angle, not from the moved lines.
                            for (int w = n; w <= Number; w++)
                            {
                                for (int j = 1; j <= ln; j++)
                                {
                                    teta10 = TextTeta1[j] + w * Angle;
                                    h10 = TextHRadius1[j];

                                    teta20 = TextTeta2[j] + w * Angle;
                                    h20 = TextHRadius2[j];

                                    x1[j] = CenterX + h10 * Math.Cos(tpi * (teta10));
                                    y1[j] = CenterY + h10 * Math.Sin(tpi * (teta10));
                                    x2[j] = CenterX + h20 * Math.Cos(tpi * (teta20));
                                    y2[j] = CenterY + h20 * Math.Sin(tpi * (teta20));
                                }

                                // A Font is created for each copy just to measure the text.
                                float FontSize6;
                                // Each copy's label is measured again with the same font size and
                                // text, so all copies get the same offset from their line mid
                                // point.
                                FontSize6 = (float)(s1 * Myglobals.Zoom2d);
                                Font MyFont6 = new Font("Tahoma", FontSize6, FontStyle.Regular, GraphicsUnit.Pixel);
                                Size textSize2;
                                textSize2 = TextRenderer.MeasureText(val.ToString(), MyFont6);
                                double newwidth = textSize2.Width / Myglobals.Zoom2d / 2;
                                double newheight = textSize2.Height / Myglobals.Zoom2d / 2;
                                double newx = (x1[1] + x2[2]) / 2 - newwidth;
                                double newy = (y1[1] + y2[2]) / 2 + newheight;

                                // The counter is raised before the slot is filled, as in the other
                                // sections. The writes that follow assume the new DimensionObjects
                                // already holds line arrays with at least ln + 1 entries.
                                Myglobals.DimensionObjectNumber = Myglobals.DimensionObjectNumber + 1;

                                DimensionObjects D1 = new DimensionObjects() ;


                                F.DimensionObject[Myglobals.DimensionObjectNumber] = D1;


                                for (int j = 1; j <= ln; j++)
                                {
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].X1Real[j] = x1[j];
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].Y1Real[j] = y1[j];
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].X2Real[j] = x2[j];
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].Y2Real[j] = y2[j];
                                    // The copies get both line elevations from the text elevation,
                                    // so all their lines lie on the storey the dimension was
                                    // matched on.
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].Z1Real[j] = newTextZReal;
                                    F.DimensionObject[Myglobals.DimensionObjectNumber].Z2Real[j] = newTextZReal;
                                }
                                // Label size, layer, block and colour are copied as read. Only the
                                // line points, line elevations and label position are computed for
                                // the copy.
                                F.DimensionObject[Myglobals.DimensionObjectNumber].LineNumber = ln;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].TextXReal = newx;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].TextYReal = newy;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].TextZReal = newTextZReal;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].Position = p1;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].Val = v1;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].TextSize = s1;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].InLayer = l1;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].InBlock = p2;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].Color = co2;
                                F.DimensionObject[Myglobals.DimensionObjectNumber].Type = 0;
                            }
                        }
                    }
                }
            }


            // Elliptical arcs turn their centre and their axis angle RotatedAngle. The start and
            // end angles Angle1 and Angle2 are copied as read to every copy.
            for (i = 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                if (F.ArchEllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.ArchEllipseObject[i].Selected == 1 || F.ArchEllipseObject[i].Selected == 2))
                    {
                        IsLine = 1;

                        double x;
                        double y;
                        double z;
                        double d1, d2,teta, a1, a2;
                        ArchEllipseObjects EA;
                        x = F.ArchEllipseObject[i].XReal;
                        y = F.ArchEllipseObject[i].YReal;
                        z = F.ArchEllipseObject[i].ZReal;
                        d1 = F.ArchEllipseObject[i].Diameter1;
                        d2 = F.ArchEllipseObject[i].Diameter2;
                        // a1 and a2 are never changed in this section. They are passed to
                        // CalculateArchEllipseTwoPoints together with the turned axis angle.
                        a1 = F.ArchEllipseObject[i].Angle1;
                        a2 = F.ArchEllipseObject[i].Angle2;
                        teta = F.ArchEllipseObject[i].RotatedAngle;
                        co = F.ArchEllipseObject[i].Color;
                        wi = F.ArchEllipseObject[i].Width;
                        st = F.ArchEllipseObject[i].Style;
                        l = F.ArchEllipseObject[i].InLayer;
                        p = F.ArchEllipseObject[i].InBlock;

                        h1 = Math.Sqrt(Math.Pow(x - CenterX, 2) + Math.Pow(y - CenterY, 2));
                        teta1 = 0;
                        if (x == CenterX)
                        {
                            if (y > CenterY)
                            {
                                teta1 = 90;
                            }
                            else
                            {
                                teta1 = -90;
                            }
                        }
                        else
                        {
                            teta1 = Math.Atan(Math.Abs(y - CenterY) / Math.Abs(x - CenterX)) / tpi;
                            if ((x >= CenterX) & (y >= CenterY))
                            {
                                teta1 = Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y >= CenterY))
                            {
                                teta1 = 180 - Math.Abs(teta1);
                            }
                            else if ((x <= CenterX) & (y <= CenterY))
                            {
                                teta1 = 180 + Math.Abs(teta1);
                            }
                            else if ((x >= CenterX) & (y <= CenterY))
                            {
                                teta1 = 360 - Math.Abs(teta1);
                            }
                        }
                        n = 1;
                        
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            // The moved centre is computed twice, once for the stored fields and
                            // again as helper arguments. Both use the same teta10 and h10, so the
                            // values match.
                            teta10 = teta1 + 1 * Angle;
                            h10 = h1;
                            teta = teta + Angle;
                            if (teta >= 360) teta = teta - 360;

                            F.ArchEllipseObject[i].XReal = CenterX + h10 * Math.Cos(tpi * (teta10));
                            F.ArchEllipseObject[i].YReal = CenterY + h10 * Math.Sin(tpi * (teta10));
                            // RotatedAngle is written to the source before the helper call, so the
                            // stored fields and the helper arguments agree.
                            F.ArchEllipseObject[i].RotatedAngle = teta;

                            // After the centre and axis angle change, the helper is called to
                            // rebuild the arc end points from the new centre, half-diameters
                            // (radii), start and end angles and axis angle, so stored points match
                            // the moved shape.
                            CalculateArchEllipseTwoPoints(i, CenterX + h10 * Math.Cos(tpi * (teta10)), CenterY + h10 * Math.Sin(tpi * (teta10)),
                              d1/2,d2/2,a1,a2, teta
                              );
                        }
                        // Trace with RotatedAngle 0, Angle 60, Number 2 and no move: copy 1 gets
                        // RotatedAngle 60 and copy 2 gets 120, with centres at teta1 + 60 and
                        // teta1 + 120 degrees about the rotation centre.
                        for (b = n; b <= Number; b++)
                        {
                            // Copy centres come from the original polar form at b * Angle, while
                            // teta below keeps a running total from the last written value.
                            double m1 = CenterX + h1 * Math.Cos(tpi * (teta1 + b * Angle));
                            double n1 = CenterY + h1 * Math.Sin(tpi * (teta1 + b * Angle));
                            teta = teta + Angle;
                            if (teta >= 360) teta = teta - 360;

                            // Each copy is stored at the raised counter and then passed to the
                            // helper by that index, so the index passed is always the copy just
                            // filled.
                            Myglobals.ArchEllipseObjectNumber = Myglobals.ArchEllipseObjectNumber + 1;
                            EA = new ArchEllipseObjects();
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber] = EA;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].XReal = m1;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].YReal = n1;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].ZReal = z;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter1 = d1;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter2 = d2;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle1 = a1;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle2 = a2;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].RotatedAngle = teta;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Color = co;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Width = wi;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Style = st;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InLayer = l;
                            F.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InBlock = p;

                            // The end-point helper runs after all fields of the new item are set,
                            // since it works from the item index.
                            CalculateArchEllipseTwoPoints(
                                Myglobals.ArchEllipseObjectNumber,
                               
                                m1, 
                                n1,
                              d1/ 2, d2/2,a1,a2, teta
                              );
                        }
                    }
                }
            }


            // Regions are handled vertex by vertex. Every vertex is turned into polar form once,
            // then the move and each copy rebuild all vertices from that stored form.
            for (i = 1; i <= Myglobals.RegionObjectNumber; i++)
            {
                // Regions are matched on the elevation of their first vertex only; every vertex of
                // a copy is then given that elevation.
                if (F.RegionObject[i].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.RegionObject[i].Selected == 1 || F.RegionObject[i].Selected == 2))
                    {
                        IsLine = 1;
                       
                        int pointnum;
                        double z;

                        // pointnum sizes the local arrays, with vertices at 1..pointnum and index
                        // 0 unused. The same count is written to every copy.
                        pointnum = F.RegionObject[i].PointNumbers;
                        z = F.RegionObject[i].ZReal[1];

                        double[] x = new double[pointnum + 1];
                        double[] y = new double[pointnum + 1];
                        double[] h = new double[pointnum + 1];
                        double[] teta = new double[pointnum + 1];

                        int inlayer, blockin, SelectOption;
                        int TransparencyOrder;
                        string hatchname, forecolor, backcolor;
                        int type;

                        
                        for (int j = 1; j <= pointnum; j++)
                        {
                            x[j] = F.RegionObject[i].XReal[j];
                            y[j] = F.RegionObject[i].YReal[j];
                        }

                        // Layer, block, transparency, hatch, colours and type do not depend on
                        // position, so each copy gets them as read.
                        inlayer = F.RegionObject[i].InLayer;
                        blockin = F.RegionObject[i].InBlock;
                        TransparencyOrder = F.RegionObject[i].Transparency;
                        SelectOption = F.RegionObject[i].HatchType;
                        hatchname = F.RegionObject[i].HatchName;
                        forecolor = F.RegionObject[i].ForeColor;
                        backcolor = F.RegionObject[i].BackColor;
                        type = F.RegionObject[i].Type;
                        // h1 and teta1 first serve as a vertex's x and y, then are reset so that
                        // teta1 can hold that vertex's angle.
                        h1 = 0;
                        teta1 = 0;

                        // The outer loop variable l, which holds layer numbers for other items, is
                        // reused here as the vertex index.
                        for (l = 1; l <= pointnum; l++)
                        {
                            h1 = x[l];
                            teta1 = y[l];
                            h[l] = Math.Sqrt(Math.Pow(h1 - CenterX, 2) + Math.Pow(teta1 - CenterY, 2));
                            teta1 = 0;
                            // Vertical-axis test as elsewhere: a vertex straight above or below
                            // the centre gets 90 or -90 so Atan never divides by zero.
                            if (h1 == CenterX)
                            {
                                if (y[l] > CenterY)
                                {
                                    teta1 = 90;
                                }
                                else
                                {
                                    teta1 = -90;
                                }
                            }
                            else
                            {
                                teta1 = Math.Atan(Math.Abs(y[l] - CenterY) / Math.Abs(x[l] - CenterX)) / tpi;
                                if ((x[l] >= CenterX) & (y[l] >= CenterY))
                                {
                                    teta1 = Math.Abs(teta1);
                                }
                                else if ((x[l] <= CenterX) & (y[l] >= CenterY))
                                {
                                    teta1 = 180 - Math.Abs(teta1);
                                }
                                else if ((x[l] <= CenterX) & (y[l] <= CenterY))
                                {
                                    teta1 = 180 + Math.Abs(teta1);
                                }
                                else if ((x[l] >= CenterX) & (y[l] <= CenterY))
                                {
                                    teta1 = 360 - Math.Abs(teta1);
                                }
                            }
                            // teta[l] and h[l] now describe vertex l. The source region's stored
                            // vertices are not touched until the move writes them back.
                            teta[l] = teta1;
                        }
                        n = 1;
                       
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            // All vertices are turned into the local arrays first; only afterwards
                            // are they written to the source region.
                            for (int j = 1; j <= pointnum; j++)
                            {
                                teta10 = teta[j] + 1 * Angle;
                                h10 = h[j];

                                x[j] = CenterX + h10 * Math.Cos(tpi * (teta10));
                                y[j] = CenterY + h10 * Math.Sin(tpi * (teta10));
                            }//end j

                            // The region vertices are written back only after all of them are
                            // rotated, so the loop above always works from the unrotated x and y.
                            for (int j = 1; j <= pointnum; j++)
                            {
                                F.RegionObject[i].XReal[j] = x[j];
                                F.RegionObject[i].YReal[j] = y[j];
                            }//end j
                        }
                        // Each pass overwrites x and y with the vertices of copy b taken from h
                        // and teta, so the previous copy never feeds into the next one.
                        for (b = n; b <= Number; b++)
                        {
                            for (int j = 1; j <= pointnum; j++)
                            {
                                teta10 = teta[j] + b * Angle;
                                h10 = h[j];

                                x[j] = CenterX + h10 * Math.Cos(tpi * (teta10));
                                y[j] = CenterY + h10 * Math.Sin(tpi * (teta10));
                            }//end j

                            Myglobals.RegionObjectNumber = Myglobals.RegionObjectNumber + 1;

                            RegionObjects B = new RegionObjects();

                            F.RegionObject[Myglobals.RegionObjectNumber] = B;

                            // Every vertex of a copy gets the first vertex's elevation z.
                            for (int j = 1; j <= pointnum; j++)
                            {
                                F.RegionObject[Myglobals.RegionObjectNumber].XReal[j] = x[j];
                                F.RegionObject[Myglobals.RegionObjectNumber].YReal[j] = y[j];
                                F.RegionObject[Myglobals.RegionObjectNumber].ZReal[j] = z;
                            }//end j
                            F.RegionObject[Myglobals.RegionObjectNumber].PointNumbers = pointnum;
                            F.RegionObject[Myglobals.RegionObjectNumber].InLayer = inlayer;
                            F.RegionObject[Myglobals.RegionObjectNumber].InBlock = blockin;
                            F.RegionObject[Myglobals.RegionObjectNumber].Transparency = TransparencyOrder;
                            F.RegionObject[Myglobals.RegionObjectNumber].HatchType = SelectOption;
                            F.RegionObject[Myglobals.RegionObjectNumber].HatchName = hatchname;
                            F.RegionObject[Myglobals.RegionObjectNumber].ForeColor = forecolor;
                            F.RegionObject[Myglobals.RegionObjectNumber].BackColor = backcolor;
                            // Selected is not written for region copies; they keep whatever a new
                            // RegionObjects starts with.
                            F.RegionObject[Myglobals.RegionObjectNumber].Type = type;
                        }
                    }
                }
            }

            // For Bars
            int[] BarIndex;
            // MultiLineIndex lists bar groups by index for the shape sections below. It is filled
            // before any section adds a group.
            int[] MultiLineIndex;

            // Lookup table of indexes 1..BarsNumber, built before any bars are added. Group
            // searches below filter this table, so bars added during this call are never picked up
            // as members of an older group.
            BarIndex = new int[Myglobals.BarsNumber + 1];
            for (int j = 1; j <= Myglobals.BarsNumber; j++) BarIndex[j] = j;
            // Same idea for bar groups: only groups that existed before this call can be found as
            // members of a shape.
            MultiLineIndex = new int[Myglobals.RecBarsNumber + 1];
            for (int j = 1; j <= Myglobals.RecBarsNumber; j++) MultiLineIndex[j] = j;
            // Single bars: only the bar point is turned. The bar's diameter, scale and group links
            // are copied unchanged.
            for (i = 1; i <= Myglobals.BarsNumber; i++)
            {
                if (F.BarG[i].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Only type-1 single bars are rotated here; bars belonging to line groups,
                    // rectangle groups and shapes are moved by their owner through
                    // AddBarsToTieRotation.
                    if (F.BarG[i].Type == 1)
                    {
                        if ((F.BarG[i].Selected == 2 || F.BarG[i].Selected == 1))
                        {
                            // IsBar only asks for the redraw at the end; it does not trigger the
                            // ID and temp-file refresh that IsLine does.
                            IsBar = 1;

                            double x;
                            double y;
                            double z;
                            double d;
                            float scl;
                            int inline, type, insegment, inlred;
                            int corn,incircle;

                            // Bars are rotated with a matrix on offsets from the centre instead of
                            // through polar angles. Using -Angle in this form matches a
                            // counterclockwise turn by Angle: x' = x cos A - y sin A, y' = x sin A
                            // + y cos A.
                            x = F.BarG[i].XR - CenterX;
                            y = F.BarG[i].YR - CenterY;
                            z = F.BarG[i].ZR;
                            d = F.BarG[i].DR;
                            scl = F.BarG[i].Scale;

                            // The group links InLine, InED, InREC, Corner and InCircle are carried
                            // to each copy as read. Type is always 1 here, because only type-1
                            // bars reach this branch.
                            inline = F.BarG[i].InLine;
                            type = F.BarG[i].Type;
                            insegment = F.BarG[i].InED;
                            inlred = F.BarG[i].InREC;
                            corn = F.BarG[i].Corner;
                            incircle = F.BarG[i].InCircle;
                            n = 1;
                            if (deleteOriginal == 1)
                            {
                                n = 2;
                                // Example: an offset of (1, 0) with Angle 90 gives nx = cos(-90°),
                                // about 0, and ny = -sin(-90°) = 1. The bar moves to one unit
                                // above the centre, a counterclockwise quarter turn.
                                double nx = x * Math.Cos(tpi * (-Angle)) + y * Math.Sin(tpi * (-Angle));
                                double ny = -x * Math.Sin(tpi * (-Angle)) + y * Math.Cos(tpi * (-Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;
                                F.BarG[i].XR = nx;
                                F.BarG[i].YR = ny;
                                // ZR is written back unchanged, so the bar stays at its elevation
                                // and still matches the storey.
                                F.BarG[i].ZR = z;
                            }
                            for (b = n; b <= Number; b++)
                            {
                                // Copy b turns the stored original offset by b * Angle, so copies
                                // stay evenly spaced and rounding does not build up.
                                double nx = x * Math.Cos(tpi * (-b * Angle)) + y * Math.Sin(tpi * (-b * Angle));
                                double ny = -x * Math.Sin(tpi * (-b * Angle)) + y * Math.Cos(tpi * (-b * Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;



                                Myglobals.BarsNumber = Myglobals.BarsNumber + 1;
                                // Each copy is a new bar object with the source's values; Selected
                                // is not set, so the copy starts with the default selection state.
                                BarsG B = new BarsG();
                                F.BarG[Myglobals.BarsNumber] = B;
                                F.BarG[Myglobals.BarsNumber].XR = nx;
                                F.BarG[Myglobals.BarsNumber].YR = ny;
                                F.BarG[Myglobals.BarsNumber].ZR = z;
                                F.BarG[Myglobals.BarsNumber].DR = d;
                                F.BarG[Myglobals.BarsNumber].Scale = scl;
                                F.BarG[Myglobals.BarsNumber].InLine = inline;
                                F.BarG[Myglobals.BarsNumber].Type = type;
                                F.BarG[Myglobals.BarsNumber].InED = insegment;
                                F.BarG[Myglobals.BarsNumber].InREC = inlred;
                                F.BarG[Myglobals.BarsNumber].Corner = corn;
                                F.BarG[Myglobals.BarsNumber].InCircle = incircle;
                            }
                        }
                    }
                }
            }

            // For Bars in line
            for (i = 1; i <= Myglobals.LineBarsNumber; i++)
            {
                // Line bar groups match on the elevation of their first end, Z1R, and on selection
                // values 1 or 2.
                if (F.LineBarG[i].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.LineBarG[i].Selected == 2 || F.LineBarG[i].Selected == 1))
                    {

                        // ToArray runs the filter at once, so the lambda reads i while it still
                        // holds this group's index rather than a later loop value.
                        int[] barlineindex;
                       
                        // Bars whose InLine points at this line group, chosen from the table built
                        // before any copies exist.
                        barlineindex = BarIndex
               .Where(x => F.BarG[x].InLine == i).ToArray();


                        IsBar = 1;

                        double line_x1;
                        double line_y1;
                        double line_z1;
                        double line_x2;
                        double line_y2;
                        double line_z2;
                        double barloc_z;
                        double bardistance;

                        int barsnumber;
                       
                        double distance;
                        int hasend;

                        // Both ends are stored as offsets from the rotation centre, so the same
                        // matrix as for single bars turns them.
                        line_x1 = F.LineBarG[i].X1R - CenterX;
                        line_y1 = F.LineBarG[i].Y1R - CenterY;
                        line_z1 = F.LineBarG[i].Z1R;
                        line_x2 = F.LineBarG[i].X2R - CenterX;
                        line_y2 = F.LineBarG[i].Y2R - CenterY;
                        line_z2 = F.LineBarG[i].Z2R;

                        // ZR, DR, BarsNumbers, Distance and HasEndBars describe the bars along the
                        // line and are copied unchanged to each new group.
                        barloc_z = F.LineBarG[i].ZR;
                        bardistance = F.LineBarG[i].DR;

                        barsnumber = F.LineBarG[i].BarsNumbers;

                        distance = F.LineBarG[i].Distance;
                        hasend = F.LineBarG[i].HasEndBars;

                        n = 1;
                        double nx1, ny1, nx2, ny2;
                        if (deleteOriginal == 1)
                        {
                            n = 2;
                            nx1 = line_x1 * Math.Cos(tpi * (-1 * Angle)) + line_y1 * Math.Sin(tpi * (-1 * Angle));
                            ny1 = -line_x1 * Math.Sin(tpi * (-1 * Angle)) + line_y1 * Math.Cos(tpi * (-1 * Angle));
                            nx1 = nx1 + CenterX;
                            ny1 = ny1 + CenterY;
                            nx2 = line_x2 * Math.Cos(tpi * (-1 * Angle)) + line_y2 * Math.Sin(tpi * (-1 * Angle));
                            ny2 = -line_x2 * Math.Sin(tpi * (-1 * Angle)) + line_y2 * Math.Cos(tpi * (-1 * Angle));
                            nx2 = nx2 + CenterX;
                            ny2 = ny2 + CenterY;

                            // The moved ends are written back while Z1R and Z2R keep their values,
                            // so the group stays on its storey.
                            F.LineBarG[i].X1R = nx1;
                            F.LineBarG[i].Y1R = ny1;
                            F.LineBarG[i].Z1R = line_z1;
                            F.LineBarG[i].X2R = nx2;
                            F.LineBarG[i].Y2R = ny2;
                            F.LineBarG[i].Z2R = line_z2;
                            for(int ij=0;ij<barlineindex.Length;ij++)
                            {
                                int rn = barlineindex[ij];
                                // The bars on the moved line turn by the same single Angle; the
                                // last argument 1 marks a move of the bar itself rather than a new
                                // bar.
                                AddBarsToTieRotation(rn, CenterX, CenterY, Angle, i, 0,0,1);

                            }
                        }
                        // Counts copies made in this loop, 1 for the first new group. It is passed
                        // as the step count, so the bars of the first new group turn by one Angle
                        // even when moving; the line itself uses b, which is 2 at that point.
                        int bineli = 0;
                        // Copy b turns both ends by b * Angle from the stored offsets and writes
                        // them into a new LineBarsG at the raised counter.
                        for (b = n; b <= Number; b++)
                        {
                            // bineli goes up before it is used, so the first pass hands 1 * Angle
                            // to the bar helper.
                            bineli += 1;
                            nx1 = line_x1 * Math.Cos(tpi * (-b * Angle)) + line_y1 * Math.Sin(tpi * (-b * Angle));
                            ny1 = -line_x1 * Math.Sin(tpi * (-b * Angle)) + line_y1 * Math.Cos(tpi * (-b * Angle));
                            nx1 = nx1 + CenterX;
                            ny1 = ny1 + CenterY;
                            nx2 = line_x2 * Math.Cos(tpi * (-b * Angle)) + line_y2 * Math.Sin(tpi * (-b * Angle));
                            ny2 = -line_x2 * Math.Sin(tpi * (-b * Angle)) + line_y2 * Math.Cos(tpi * (-b * Angle));
                            nx2 = nx2 + CenterX;
                            ny2 = ny2 + CenterY;



                            // The new group is filled before its bars are handled, so the index
                            // passed to the helper below already refers to a complete group.
                            Myglobals.LineBarsNumber = Myglobals.LineBarsNumber + 1;
                            LineBarsG LB = new LineBarsG();
                            F.LineBarG[Myglobals.LineBarsNumber] = LB;
                            F.LineBarG[Myglobals.LineBarsNumber].X1R = nx1;
                            F.LineBarG[Myglobals.LineBarsNumber].Y1R = ny1;
                            F.LineBarG[Myglobals.LineBarsNumber].Z1R = line_z1;
                            F.LineBarG[Myglobals.LineBarsNumber].X2R = nx2;
                            F.LineBarG[Myglobals.LineBarsNumber].Y2R = ny2;
                            F.LineBarG[Myglobals.LineBarsNumber].Z2R = line_z2;
                            F.LineBarG[Myglobals.LineBarsNumber].ZR = barloc_z;
                            F.LineBarG[Myglobals.LineBarsNumber].DR = bardistance;
                            F.LineBarG[Myglobals.LineBarsNumber].BarsNumbers = barsnumber;
                            F.LineBarG[Myglobals.LineBarsNumber].Distance = distance;
                            F.LineBarG[Myglobals.LineBarsNumber].HasEndBars = hasend;

                          
                         
                            for (int ij = 0; ij < barlineindex.Length; ij++)
                            {
                                int rn = barlineindex[ij];
                                // The bars for this copy are tied to the new group at index
                                // LineBarsNumber; 0 as the last argument asks for new bars, not a
                                // move.
                                AddBarsToTieRotation(rn, CenterX, CenterY, bineli*Angle, Myglobals.LineBarsNumber, 0, 0,0);
                            }
                        }

                    }
                }
            }


            // For Bars in Rec
            int[] RecbarIndex;

          
            for (i = 1; i <= Myglobals.RecBarsNumber; i++)
            {
                // Rectangle bar groups match on the first edge's start elevation EDZ1R[1].
                if (F.MultiLineBarsG[i].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    // Only free rectangle bar groups are handled here; groups inside a rectangle,
                    // flanged wall or tee shape are moved by their shape below.
                    if ((F.MultiLineBarsG[i].InRecShape == 0 & F.MultiLineBarsG[i].InFlangedWallShape == 0 & F.MultiLineBarsG[i].InTeeShape == 0))
                    {
                        // Selection of the group is taken from its first edge.
                        if ((F.MultiLineBarsG[i].EDSelected[1] == 2 || F.MultiLineBarsG[i].EDSelected[1] == 1))
                        {
                            // These are the bars tied to this group through InREC, chosen from the
                            // table built before any bars were added.
                            RecbarIndex = BarIndex
                .Where(bar => F.BarG[bar].InREC == i).ToArray();


                            IsBar = 1;

                            int pointnumber;
                            double rotation, Baseh;
                            pointnumber = F.MultiLineBarsG[i].PointNumbers;
                            // Arrays run to pointnumber + 1 so the 1..pointnumber+1 loops can
                            // include the extra closing point the group keeps after its last
                            // corner.
                            double[] x1 = new double[pointnumber + 2]; double[] y1 = new double[pointnumber + 2];
                            double[] x2 = new double[pointnumber + 2]; double[] y2 = new double[pointnumber + 2];
                            double[] x = new double[pointnumber + 2]; double[] y = new double[pointnumber + 2];
                            double[] cx = new double[pointnumber + 2]; double[] cy = new double[pointnumber + 2];
                            // rotation holds the group's stored angle from before this call. The
                            // moved original and each copy are set from it plus a multiple of
                            // Angle.
                            rotation = F.MultiLineBarsG[i].RotationAngle;


                            // Baseh, the first edge's start elevation, is written to every edge,
                            // point and corner elevation of the moved group and its copies, so all
                            // of them lie flat on that level.
                            Baseh = F.MultiLineBarsG[i].EDZ1R[1];


                            // Edge ends, points and corners are stored as offsets from the
                            // rotation centre. The loop runs to pointnumber + 1, and the arrays
                            // were sized pointnumber + 2 to hold that index.
                            for (int j = 1; j <= pointnumber + 1; j++)
                            {
                                x1[j] = F.MultiLineBarsG[i].EDX1R[j] - CenterX; y1[j] = F.MultiLineBarsG[i].EDY1R[j] - CenterY;
                                x2[j] = F.MultiLineBarsG[i].EDX2R[j] - CenterX; y2[j] = F.MultiLineBarsG[i].EDY2R[j] - CenterY;
                                x[j] = F.MultiLineBarsG[i].PointXR[j] - CenterX; y[j] = F.MultiLineBarsG[i].PointYR[j] - CenterY;
                                cx[j] = F.MultiLineBarsG[i].CornerXR[j] - CenterX; cy[j] = F.MultiLineBarsG[i].CornerYR[j] - CenterY;

                            }
                            double nx = 0; double ny = 0;

                            n = 1;
                            double cenx, ceny;
                            cenx = 0; ceny = 0;
                            if (deleteOriginal == 1)
                            {
                                n = 2;

                              

                                // Each pass turns the edge start, edge end, point and corner at
                                // index j by one Angle and writes them straight back to the source
                                // group.
                                for (int j = 1; j <= pointnumber+1; j++)
                                {
                                    nx = x1[j] * Math.Cos(tpi * (-1 * Angle)) + y1[j] * Math.Sin(tpi * (-1 * Angle));
                                    ny = -x1[j] * Math.Sin(tpi * (-1 * Angle)) + y1[j] * Math.Cos(tpi * (-1 * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[i].EDX1R[j] = nx; F.MultiLineBarsG[i].EDY1R[j] = ny; F.MultiLineBarsG[i].EDZ1R[j] = Baseh;
                                    nx = x2[j] * Math.Cos(tpi * (-1 * Angle)) + y2[j] * Math.Sin(tpi * (-1 * Angle));
                                    ny = -x2[j] * Math.Sin(tpi * (-1 * Angle)) + y2[j] * Math.Cos(tpi * (-1 * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[i].EDX2R[j] = nx; F.MultiLineBarsG[i].EDY2R[j] = ny; F.MultiLineBarsG[i].EDZ2R[j] = Baseh;
                                    nx = x[j] * Math.Cos(tpi * (-1 * Angle)) + y[j] * Math.Sin(tpi * (-1 * Angle));
                                    ny = -x[j] * Math.Sin(tpi * (-1 * Angle)) + y[j] * Math.Cos(tpi * (-1 * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;

                                    F.MultiLineBarsG[i].PointXR[j] = nx; F.MultiLineBarsG[i].PointYR[j] = ny; F.MultiLineBarsG[i].PointZR[j] = Baseh;
                                    // The group centre is the average of points 1..pointnumber-1.
                                    // Point pointnumber is left out, likely because it repeats
                                    // point 1, which is why the sum is divided by pointnumber - 1.
                                    // A group with a single point makes this a division by zero.
                                    if (j < pointnumber)
                                    {
                                        cenx = cenx + nx; ceny = ceny + ny;
                                    }
                                    nx = cx[j] * Math.Cos(tpi * (-1 * Angle)) + cy[j] * Math.Sin(tpi * (-1 * Angle));
                                    ny = -cx[j] * Math.Sin(tpi * (-1 * Angle)) + cy[j] * Math.Cos(tpi * (-1 * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;

                                    F.MultiLineBarsG[i].CornerXR[j] = nx; F.MultiLineBarsG[i].CornerYR[j] = ny; F.MultiLineBarsG[i].CornerZR[j] = Baseh;
                                    double ang = 0;
                                    // Corner hook angles turn with the group; CornerAngle2 is not
                                    // changed.
                                    ang = F.MultiLineBarsG[i].CornerAngle1[j] + Angle;

                                    if (ang >= 360) ang = ang - 360;
                                  
                                    F.MultiLineBarsG[i].CornerAngle1[j] = (float)ang;
                                }
                                // Example: pointnumber 5 with moved points (0, 0), (2, 0), (2, 1)
                                // and (0, 1) at 1..4 gives cenx = 4 / 4 = 1 and ceny = 2 / 4 =
                                // 0.5.
                                cenx = cenx / (pointnumber - 1);
                                ceny = ceny / (pointnumber - 1);

                                F.MultiLineBarsG[i].CenterX = cenx;
                                F.MultiLineBarsG[i].CenterY = ceny;
                                // CenterZ takes Baseh like every other elevation of the moved
                                // group.
                                F.MultiLineBarsG[i].CenterZ = Baseh;

                                // The stored group rotation gains one Angle so later edits that
                                // rebuild from RotationAngle agree with the moved points.
                                F.MultiLineBarsG[i].RotationAngle =(float)(Angle + +rotation);

                                // The bars of this group are turned by the same single Angle. The
                                // group index i goes in the sixth argument and 1 as the last.
                                for (int ij = 0; ij < RecbarIndex.Length; ij++)
                                {
                                    int rn = RecbarIndex[ij];
                                    AddBarsToTieRotation(rn, CenterX, CenterY, Angle, 0, i, 0, 1);

                                }

                            }
                            // bineli counts the copies made in this loop, starting at 1 for the
                            // first new group whatever n is.
                            int bineli;
                            bineli = 0;
                            for (b = n; b <= Number; b++)
                            {
                                bineli += 1;
                                cenx = 0; ceny = 0;
                                // The new group is stored at the raised counter, so its index is
                                // RecBarsNumber for the rest of this pass.
                                Myglobals.RecBarsNumber = Myglobals.RecBarsNumber + 1;
                                MultiLineBarsG ML = new MultiLineBarsG();
                                F.MultiLineBarsG[Myglobals.RecBarsNumber] = ML;
                                // Copies get the absolute rotation rotation + b * Angle, matching
                                // the b * Angle used for their points.
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = (float)(b * Angle + rotation);
                                // Sizes, bar diameters and edge settings are copied from group i.
                                // The move steps above write only coordinates, elevations,
                                // CornerAngle1, the centre and RotationAngle, so these fields read
                                // the same with or without a move.
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = F.MultiLineBarsG[i].PointNumbers;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = F.MultiLineBarsG[i].InRecShape;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = F.MultiLineBarsG[i].IsMain;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].Scale = F.MultiLineBarsG[i].Scale;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].Width = F.MultiLineBarsG[i].Width;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].Height = F.MultiLineBarsG[i].Height;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = F.MultiLineBarsG[i].TIEDR;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].Type = F.MultiLineBarsG[i].Type;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = F.MultiLineBarsG[i].EDDistance;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = F.MultiLineBarsG[i].AnyPoint;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].StartL = F.MultiLineBarsG[i].StartL;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EndL = F.MultiLineBarsG[i].EndL;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = F.MultiLineBarsG[i].StartAngle;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = F.MultiLineBarsG[i].EndAngle;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = F.MultiLineBarsG[i].StartDIR;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = F.MultiLineBarsG[i].EndDIR;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = F.MultiLineBarsG[i].CORDR;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = F.MultiLineBarsG[i].EDDR;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = F.MultiLineBarsG[i].EDDistance;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = F.MultiLineBarsG[i].EDBarsNumbers;

                                // Points come from the stored offsets turned by b * Angle. The
                                // centre sum again takes only points 1..pointnumber - 1.
                                for (int j = 1; j <= pointnumber + 1; j++)
                                {
                                    nx = x1[j] * Math.Cos(tpi * (-b * Angle)) + y1[j] * Math.Sin(tpi * (-b * Angle));
                                    ny = -x1[j] * Math.Sin(tpi * (-b * Angle)) + y1[j] * Math.Cos(tpi * (-b * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[j] = nx; F.MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[j] = ny; F.MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[j] = Baseh;
                                    nx = x2[j] * Math.Cos(tpi * (-b * Angle)) + y2[j] * Math.Sin(tpi * (-b * Angle));
                                    ny = -x2[j] * Math.Sin(tpi * (-b * Angle)) + y2[j] * Math.Cos(tpi * (-b * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[j] = nx; F.MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[j] = ny; F.MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[j] = Baseh;
                                    nx = x[j] * Math.Cos(tpi * (-b * Angle)) + y[j] * Math.Sin(tpi * (-b * Angle));
                                    ny = -x[j] * Math.Sin(tpi * (-b * Angle)) + y[j] * Math.Cos(tpi * (-b * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[j] = nx; F.MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[j] = ny; F.MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[j] = Baseh;
                                    if (j < pointnumber)
                                    {
                                        cenx = cenx + nx; ceny = ceny + ny;
                                    }
                                    nx = cx[j] * Math.Cos(tpi * (-b * Angle)) + cy[j] * Math.Sin(tpi * (-b * Angle));
                                    ny = -cx[j] * Math.Sin(tpi * (-b * Angle)) + cy[j] * Math.Cos(tpi * (-b * Angle));
                                    nx = nx + CenterX;
                                    ny = ny + CenterY;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[j] = nx; F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[j] = ny; F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[j] = Baseh;

                                }

                                // This is the same averaging as for the moved group: the sum of
                                // points 1..pointnumber - 1 divided by pointnumber - 1.
                                cenx = cenx / (pointnumber - 1);
                                ceny = ceny / (pointnumber - 1);

                                // CornerAngle1 is read from group i after any move. When moving,
                                // that value already holds one Angle, so bineli = 1 yields the
                                // original plus 2 * Angle, the same turn as the points of copy b =
                                // 2. Without a move, bineli equals b.
                                for (int j = 1; j <= pointnumber + 1; j++)
                                {
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[j] = F.MultiLineBarsG[i].PointSide[j];
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[j] = F.MultiLineBarsG[i].PointOffset[j];
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[j] = F.MultiLineBarsG[i].CornerDR[j];
                                    // Corner angles use bineli (1 for the first new copy), while
                                    // the points use b. When moving, b starts at 2, so corner
                                    // angles of copies fall one step behind their points.
                                    double ang = F.MultiLineBarsG[i].CornerAngle1[j] + bineli * Angle;
                                    if (ang >= 360) ang = ang - 360;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[j] = (float)ang;
                                    F.MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[j] = F.MultiLineBarsG[i].CornerAngle2[j];
                                }

                                F.MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = cenx;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = ceny;
                                F.MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = Baseh;

                                // The bars of the source group are passed to the helper with
                                // bineli * Angle, the new group's index in the sixth argument, and
                                // 0 as the last.
                                for (int ij = 0; ij < RecbarIndex.Length; ij++)
                                {
                                    int rn = RecbarIndex[ij];
                                    AddBarsToTieRotation(rn, CenterX, CenterY, bineli * Angle, 0, Myglobals.RecBarsNumber, 0,0);

                                }

                            }

                        }
                    }
                }
            }

            // Rectangle section shapes: the four outline edges and centre are rotated, and then
            // every tie group inside and the bars of each tie.
            for (i = 1; i <= Myglobals.RecShapeNumber; i++)
            {
                // Rectangle shapes match on their centre elevation CenterZ and on the first edge's
                // selection value.
                if (F.RecShapeG[i].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if ((F.RecShapeG[i].EDSelected[1] == 2 || F.RecShapeG[i].EDSelected[1] == 1))
                    {
                        
                        int[] RecIndex;
                        // Tie groups whose InRecShape points at this shape, found only among
                        // groups that existed before this call.
                        RecIndex = MultiLineIndex
                .Where(x => F.MultiLineBarsG[x].InRecShape == i).ToArray();

                        IsBar = 1;

                        int pointnumber;
                        double rotation;
                        // A rectangle shape always has four edges.
                        pointnumber = 4;
                        double[] x1 = new double[pointnumber + 2]; double[] y1 = new double[pointnumber + 2];
                        double[] x2 = new double[pointnumber + 2]; double[] y2 = new double[pointnumber + 2];
                        double cenx, ceny,cenz1;
                        // rotation keeps the stored angle from before this call, so each copy's
                        // RotationAngle is rotation + b * Angle even after the source is moved.
                        rotation = F.RecShapeG[i].RotationAngle;



                        for (int j = 1; j <= pointnumber; j++)
                        {
                            x1[j] = F.RecShapeG[i].EDX1R[j] - CenterX; y1[j] = F.RecShapeG[i].EDY1R[j] - CenterY;
                            x2[j] = F.RecShapeG[i].EDX2R[j] - CenterX; y2[j] = F.RecShapeG[i].EDY2R[j] - CenterY;
                        }
                        // The centre is stored as an offset from the rotation centre and turned
                        // with the same matrix as the edges.
                        cenx = F.RecShapeG[i].CenterX - CenterX;
                        ceny = F.RecShapeG[i].CenterY - CenterY;
                        cenz1 = F.RecShapeG[i].CenterZ;
                        double nx = 0; double ny = 0;


                        n = 1;
                        if (deleteOriginal == 1)
                        {
                            n = 2;

                            // The moved shape's RotationAngle gains one Angle, matching the single
                            // step applied to its edges and centre.
                            F.RecShapeG[i].RotationAngle = (float)(rotation + Angle);

                            // Each edge end is turned by one Angle and written back with the
                            // centre elevation cenz1 as its elevation.
                            for (int j = 1; j <= pointnumber; j++)
                            {
                                nx = x1[j] * Math.Cos(tpi * (-1 * Angle)) + y1[j] * Math.Sin(tpi * (-1 * Angle));
                                ny = -x1[j] * Math.Sin(tpi * (-1 * Angle)) + y1[j] * Math.Cos(tpi * (-1 * Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;
                                F.RecShapeG[i].EDX1R[j] = nx; F.RecShapeG[i].EDY1R[j] = ny; F.RecShapeG[i].EDZ1R[j] = cenz1;
                                nx = x2[j] * Math.Cos(tpi * (-1 * Angle)) + y2[j] * Math.Sin(tpi * (-1 * Angle));
                                ny = -x2[j] * Math.Sin(tpi * (-1 * Angle)) + y2[j] * Math.Cos(tpi * (-1 * Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;
                                F.RecShapeG[i].EDX2R[j] = nx; F.RecShapeG[i].EDY2R[j] = ny; F.RecShapeG[i].EDZ2R[j] = cenz1;

                            }
                            nx = cenx * Math.Cos(tpi * (-1 * Angle)) + ceny * Math.Sin(tpi * (-1 * Angle));
                            ny = -cenx * Math.Sin(tpi * (-1 * Angle)) + ceny * Math.Cos(tpi * (-1 * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;

                            F.RecShapeG[i].CenterX = nx; F.RecShapeG[i].CenterY = ny; F.RecShapeG[i].CenterZ = cenz1;
                            // For the moved shape, each tie group is turned by one Angle, and then
                            // every bar tied to that group through InREC.
                            for (int ij = 0; ij < RecIndex.Length; ij++)
                            {
                                // The shape index i goes in the fifth argument, with 1 as the last
                                // argument.
                                int rn = RecIndex[ij];
                                AddTieToRecRotation(rn, CenterX, CenterY, Angle, i, 0,0,1);
                                int[] RebIndex = BarIndex
                .Where(x => F.BarG[x].InREC == rn).ToArray();
                                for (int ik = 0; ik < RebIndex.Length; ik++)
                                {
                                    int Br = RebIndex[ik];
                                    // The sixth argument here is the bar index Br, not the tie
                                    // group index rn.
                                    AddBarsToTieRotation(Br, CenterX, CenterY, Angle, 0, Br, 0, 1);
                                }
                            }
                        }
                        // RShape counts copies from 1 and is passed as the step count to the tie
                        // and bar helpers, while the outline and centre use b.
                        int RShape;
                        RShape = 0;
                        for (b = n; b <= Number; b++)
                        {
                            RShape += 1;
                            // The copy is stored at the raised counter before its fields are set.
                            // RShape and b both advance by one on each pass.
                            Myglobals.RecShapeNumber = Myglobals.RecShapeNumber + 1;
                            RecShapesG R = new RecShapesG();
                            F.RecShapeG[Myglobals.RecShapeNumber] = R;
                            F.RecShapeG[Myglobals.RecShapeNumber].Scale = F.RecShapeG[i].Scale;
                            F.RecShapeG[Myglobals.RecShapeNumber].RotationAngle = (float)(rotation + b * Angle);
                            F.RecShapeG[Myglobals.RecShapeNumber].Width = F.RecShapeG[i].Width;
                            F.RecShapeG[Myglobals.RecShapeNumber].Height = F.RecShapeG[i].Height;
                            F.RecShapeG[Myglobals.RecShapeNumber].HasReinforcment = F.RecShapeG[i].HasReinforcment;
                            // Only reinforced copies get ApplyedToRecBars set here; an
                            // unreinforced copy keeps the value a new RecShapesG starts with.
                            if(F.RecShapeG[Myglobals.RecShapeNumber].HasReinforcment != 0)
                            {
                                // A reinforced copy is linked to the next group index. This
                                // assumes AddTieToRecRotation, called just below, adds exactly one
                                // new group per tie group, so the first tie group created lands at
                                // RecBarsNumber + 1.
                                F.RecShapeG[Myglobals.RecShapeNumber].ApplyedToRecBars = Myglobals.RecBarsNumber+ 1;

                            }
                            // EDCoverR is copied whole. Together with Scale, Width, Height and
                            // HasReinforcment above, the copy's own values are limited to the
                            // outline, centre, RotationAngle and ApplyedToRecBars.
                            F.RecShapeG[Myglobals.RecShapeNumber].EDCoverR = F.RecShapeG[i].EDCoverR;

                            for (int j = 1; j <= pointnumber; j++)
                            {
                                // The edges of copy b are turned from the stored offsets by b *
                                // Angle and given the centre elevation cenz1.
                                nx = x1[j] * Math.Cos(tpi * (-b * Angle)) + y1[j] * Math.Sin(tpi * (-b * Angle));
                                ny = -x1[j] * Math.Sin(tpi * (-b * Angle)) + y1[j] * Math.Cos(tpi * (-b * Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;
                                F.RecShapeG[Myglobals.RecShapeNumber].EDX1R[j] = nx; F.RecShapeG[Myglobals.RecShapeNumber].EDY1R[j] = ny; F.RecShapeG[Myglobals.RecShapeNumber].EDZ1R[j] = cenz1;
                                nx = x2[j] * Math.Cos(tpi * (-b * Angle)) + y2[j] * Math.Sin(tpi * (-b * Angle));
                                ny = -x2[j] * Math.Sin(tpi * (-b * Angle)) + y2[j] * Math.Cos(tpi * (-b * Angle));
                                nx = nx + CenterX;
                                ny = ny + CenterY;
                                F.RecShapeG[Myglobals.RecShapeNumber].EDX2R[j] = nx; F.RecShapeG[Myglobals.RecShapeNumber].EDY2R[j] = ny; F.RecShapeG[Myglobals.RecShapeNumber].EDZ2R[j] = cenz1;

                            }

                            nx = cenx * Math.Cos(tpi * (-b * Angle)) + ceny * Math.Sin(tpi * (-b * Angle));
                            ny = -cenx * Math.Sin(tpi * (-b * Angle)) + ceny * Math.Cos(tpi * (-b * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;
                            F.RecShapeG[Myglobals.RecShapeNumber].CenterX = nx; F.RecShapeG[Myglobals.RecShapeNumber].CenterY = ny; F.RecShapeG[Myglobals.RecShapeNumber].CenterZ = cenz1;


                            // For each tie group of the source shape, the tie copy is made first
                            // and then its bars, so RecBarsNumber already points at that tie copy
                            // when the bars are handled.
                            for (int ij = 0; ij < RecIndex.Length; ij++)
                            {
                                int rn = RecIndex[ij];
                                // RShape counts copies from 1, so the first new shape's ties turn
                                // by one Angle no matter whether the original was moved.
                                AddTieToRecRotation(rn, CenterX, CenterY, RShape * Angle, Myglobals.RecShapeNumber, 0, 0,0);
                                int[] RebIndex = BarIndex
                .Where(x => F.BarG[x].InREC == rn).ToArray();
                                for (int ik = 0; ik < RebIndex.Length; ik++)
                                {
                                    int Br = RebIndex[ik];
                                    // Bars are given the newest group index, RecBarsNumber, read
                                    // after AddTieToRecRotation has added the tie group copy.
                                    AddBarsToTieRotation(Br, CenterX, CenterY, RShape * Angle, 0, Myglobals.RecBarsNumber, 0, 0);
                                }
                            }

                        }



                    }
                }
            }



            // Flanged walls: the twelve outline points and the centre are turned, then each tie
            // group inside the wall and the bars tied to it.
            for (i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
            {
                // Flanged walls are not filtered by storey; any selected flanged wall is rotated,
                // whatever level it is on.
                if (F.FlangedWallShapeG[i].Selected == 2 || F.FlangedWallShapeG[i].Selected == 1)
                   {
                    
                    int[] RecIndex;
                    // These are the tie groups whose InFlangedWallShape points at this wall, taken
                    // from the group table built before any copies.
                    RecIndex = MultiLineIndex
             .Where(x => F.MultiLineBarsG[x].InFlangedWallShape == i).ToArray();

                    IsBar = 1;

                    int pointnumber;
                    double rotation;

                    // A flanged wall outline always has twelve points.
                    pointnumber = 12;
                    double[] x1 = new double[pointnumber + 2]; double[] y1 = new double[pointnumber + 2];

                    rotation = F.FlangedWallShapeG[i].RotationAngle;

                    // Only x and y are read and written for the outline and centre; no elevation
                    // is touched for flanged walls.
                    for (int j = 1; j <= pointnumber; j++)
                    {
                        x1[j] = F.FlangedWallShapeG[i].PointXReal[j] - CenterX; y1[j] = F.FlangedWallShapeG[i].PointYReal[j] - CenterY;
                    }
                    int BeamNumber;
                    double cenx = F.FlangedWallShapeG[i].CenterX - CenterX;
                    double ceny = F.FlangedWallShapeG[i].CenterY - CenterY;

                    double nx = 0; double ny = 0;


                    n = 1;
                    if (deleteOriginal == 1)
                    {
                        n = 2;
                        // The move writes each outline point back right away, while the offsets in
                        // x1 and y1 keep the unmoved outline for the copies.
                        for (int j = 1; j <= pointnumber; j++)
                        {
                            nx = x1[j] * Math.Cos(tpi * (-1 * Angle)) + y1[j] * Math.Sin(tpi * (-1 * Angle));
                            ny = -x1[j] * Math.Sin(tpi * (-1 * Angle)) + y1[j] * Math.Cos(tpi * (-1 * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;
                            F.FlangedWallShapeG[i].PointXReal[j] = nx; F.FlangedWallShapeG[i].PointYReal[j] = ny;
                        }
                        nx = cenx * Math.Cos(tpi * (-1 * Angle)) + ceny * Math.Sin(tpi * (-1 * Angle));
                        ny = -cenx * Math.Sin(tpi * (-1 * Angle)) + ceny * Math.Cos(tpi * (-1 * Angle));
                        nx = nx + CenterX;
                        ny = ny + CenterY;

                        F.FlangedWallShapeG[i].CenterX = nx; F.FlangedWallShapeG[i].CenterY = ny;

                        // The stored rotation moves with the outline so shape rebuilds from
                        // RotationAngle stay in line.
                        F.FlangedWallShapeG[i].RotationAngle = (float)(rotation + Angle);

                        // Each tie group of the moved wall is turned by one Angle, with the wall
                        // index in the sixth argument, and then every bar tied to that group
                        // through InREC.
                        for (int ij = 0; ij < RecIndex.Length; ij++)
                        {
                            int rn = RecIndex[ij];
                            AddTieToRecRotation(rn, CenterX, CenterY, Angle, 0, i, 0,1);
                            int[] RebIndex = BarIndex
                            .Where(x => F.BarG[x].InREC == rn).ToArray();
                            for (int ik = 0; ik < RebIndex.Length; ik++)
                            {
                                int Br = RebIndex[ik];
                                AddBarsToTieRotation(Br, CenterX, CenterY, Angle, 0, Br, 0, 1);
                            }
                        }

                    }

                    // BeamNumber counts copies from 1 and is the step count given to the tie and
                    // bar helpers. The outline, centre and RotationAngle use b.
                    BeamNumber = 0;
                    for (b = n; b <= Number; b++)
                    {
                        BeamNumber += 1;
                        // The new wall is placed at the raised counter. The outer loop reads this
                        // counter again on each pass, so copies also reach the selection test.
                        Myglobals.FlangedWallShapeNumber = Myglobals.FlangedWallShapeNumber + 1;



                        FlangedWallsG FW = new FlangedWallsG();
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber] = FW;

                        // Scale, surround flags, lengths, widths, eccentricities and all cover
                        // values are copied as read from the source wall.
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Scale = F.FlangedWallShapeG[i].Scale;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RotationAngle = (float)(rotation + b * Angle);
                        
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemSurrounded = F.FlangedWallShapeG[i].StemSurrounded;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangSurrounded = F.FlangedWallShapeG[i].LeftFlangSurrounded;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangSurrounded = F.FlangedWallShapeG[i].RightFlangSurrounded;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].Length = F.FlangedWallShapeG[i].Length;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].StemWidth = F.FlangedWallShapeG[i].StemWidth;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangWidth = F.FlangedWallShapeG[i].LeftFlangWidth;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangLength = F.FlangedWallShapeG[i].LeftFlangLength;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangWidth = F.FlangedWallShapeG[i].RightFlangWidth;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangLength = F.FlangedWallShapeG[i].RightFlangLength;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].LeftFlangEccen = F.FlangedWallShapeG[i].LeftFlangEccen;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].RightFlangEccen = F.FlangedWallShapeG[i].RightFlangEccen;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1CoverR = F.FlangedWallShapeG[i].ED1CoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2CoverR = F.FlangedWallShapeG[i].ED2CoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3CoverR = F.FlangedWallShapeG[i].ED3CoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4CoverR = F.FlangedWallShapeG[i].ED4CoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1LCoverR = F.FlangedWallShapeG[i].ED1LCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2LCoverR = F.FlangedWallShapeG[i].ED2LCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3LCoverR = F.FlangedWallShapeG[i].ED3LCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4LCoverR = F.FlangedWallShapeG[i].ED4LCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED1RCoverR = F.FlangedWallShapeG[i].ED1RCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED2RCoverR = F.FlangedWallShapeG[i].ED2RCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED3RCoverR = F.FlangedWallShapeG[i].ED3RCoverR;
                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ED4RCoverR = F.FlangedWallShapeG[i].ED4RCoverR;

                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment = F.FlangedWallShapeG[i].HasReinforcment;
                        if (F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].HasReinforcment != 0)
                        {
                            // Three group slots are reserved by index for a reinforced copy, on
                            // the assumption that the tie groups created below land at the next
                            // three indexes in order.
                            F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                            F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;
                            F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].ApplyedToRecBars[3] = Myglobals.RecBarsNumber + 3;
                        }   


                        // The outline of copy b is turned from the stored offsets by b * Angle.
                        for (int j = 1; j <= pointnumber; j++)
                        {
                            nx = x1[j] * Math.Cos(tpi * (-b * Angle)) + y1[j] * Math.Sin(tpi * (-b * Angle));
                            ny = -x1[j] * Math.Sin(tpi * (-b * Angle)) + y1[j] * Math.Cos(tpi * (-b * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;
                            F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointXReal[j] = nx; F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].PointYReal[j] = ny;
                        }
                        nx = cenx * Math.Cos(tpi * (-b * Angle)) + ceny * Math.Sin(tpi * (-b * Angle));
                        ny = -cenx * Math.Sin(tpi * (-b * Angle)) + ceny * Math.Cos(tpi * (-b * Angle));
                        nx = nx + CenterX;
                        ny = ny + CenterY;

                        F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterX = nx; F.FlangedWallShapeG[Myglobals.FlangedWallShapeNumber].CenterY = ny;

                        for (int ij = 0; ij < RecIndex.Length; ij++)
                        {
                            int rn = RecIndex[ij];
                            // Passing 0 for the rectangle argument and the new wall index as the
                            // flanged-wall argument tells the helper which kind of owner the new
                            // tie belongs to.
                            AddTieToRecRotation(rn, CenterX, CenterY, BeamNumber * Angle, 0, Myglobals.FlangedWallShapeNumber, 0,0);
                            // The bars tied to the source tie group rn are then passed with
                            // RecBarsNumber, which now indexes the tie copy just made.
                            int[] RebIndex = BarIndex
                            .Where(x => F.BarG[x].InREC == rn).ToArray();
                            for (int ik = 0; ik < RebIndex.Length; ik++)
                            {
                                int Br = RebIndex[ik];
                                AddBarsToTieRotation(Br, CenterX, CenterY, BeamNumber * Angle, 0, Myglobals.RecBarsNumber, 0, 0);
                            }
                        }


                    }

                }

            }


            // Tee shapes follow the flanged wall steps, with an eight-point outline and the tee
            // index passed in the seventh helper argument.
            for (i = 1; i <= Myglobals.TeeShapeNumber; i++)
            {
                // Tee shapes, like flanged walls, are taken by selection alone with no storey
                // check.
                if (F.TeeShapeG[i].Selected == 2 || F.TeeShapeG[i].Selected == 1)
                {
                    
                    int[] RecIndex;
                    RecIndex = MultiLineIndex
             .Where(x => F.MultiLineBarsG[x].InTeeShape == i).ToArray();

                    double trotation;

                    // trotation keeps the stored angle from before this call, so copies get
                    // trotation + b * Angle even after the source is moved.
                    trotation = F.TeeShapeG[i].RotationAngle;

                    IsBar = 1;

                    int pointnumber;
                    
                    // A tee outline always has eight points.
                    pointnumber = 8;

                    double[] x1 = new double[pointnumber + 2]; double[] y1 = new double[pointnumber + 2];

                    // Outline points are stored as offsets from the rotation centre; only x and y
                    // are read.
                    for (int j = 1; j <= pointnumber; j++)
                    {
                        x1[j] = F.TeeShapeG[i].PointXReal[j] - CenterX; y1[j] = F.TeeShapeG[i].PointYReal[j] - CenterY;
                    }
                    int BeamNumber;
                    double cenx = F.TeeShapeG[i].CenterX - CenterX;
                    double ceny = F.TeeShapeG[i].CenterY - CenterY;

                    double nx = 0; double ny = 0;


                    n = 1;
                    if (deleteOriginal == 1)
                    {
                        n = 2;

                        for (int j = 1; j <= pointnumber; j++)
                        {
                            nx = x1[j] * Math.Cos(tpi * (-1 * Angle)) + y1[j] * Math.Sin(tpi * (-1 * Angle));
                            ny = -x1[j] * Math.Sin(tpi * (-1 * Angle)) + y1[j] * Math.Cos(tpi * (-1 * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;
                            F.TeeShapeG[i].PointXReal[j] = nx; F.TeeShapeG[i].PointYReal[j] = ny;
                        }
                        nx = cenx * Math.Cos(tpi * (-1 * Angle)) + ceny * Math.Sin(tpi * (-1 * Angle));
                        ny = -cenx * Math.Sin(tpi * (-1 * Angle)) + ceny * Math.Cos(tpi * (-1 * Angle));
                        nx = nx + CenterX;
                        ny = ny + CenterY;

                        F.TeeShapeG[i].CenterX = nx; F.TeeShapeG[i].CenterY = ny;

                        // The moved tee's RotationAngle gains one Angle, in step with its outline
                        // and centre.
                        F.TeeShapeG[i].RotationAngle = (float)(trotation + Angle);

                        for (int ij = 0; ij < RecIndex.Length; ij++)
                        {
                            int rn = RecIndex[ij];
                            // The tee index goes in the seventh argument, the slot for tee owners.
                            AddTieToRecRotation(rn, CenterX, CenterY, Angle, 0, 0, i ,1);
                            int[] RebIndex = BarIndex
                            .Where(x => F.BarG[x].InREC == rn).ToArray();
                            for (int ik = 0; ik < RebIndex.Length; ik++)
                            {
                                int Br = RebIndex[ik];
                                AddBarsToTieRotation(Br, CenterX, CenterY, Angle, 0, Br, 0, 1);
                            }
                        }


                    }
                    // BeamNumber counts copies from 1 and is the step count for the tie and bar
                    // helpers, while the outline and RotationAngle use b.
                    BeamNumber = 0;
                    for (b = n; b <= Number; b++)
                    {
                        BeamNumber += 1;
                        Myglobals.TeeShapeNumber = Myglobals.TeeShapeNumber + 1;



                        TeeShapesG T = new TeeShapesG();
                        F.TeeShapeG[Myglobals.TeeShapeNumber] = T;

                        // Scale, covers, height, web and flange sizes are copied as read from the
                        // source tee.
                        F.TeeShapeG[Myglobals.TeeShapeNumber].Scale = F.TeeShapeG[i].Scale;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].RotationAngle = (float)(trotation + b * Angle);

                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED1CoverR = F.TeeShapeG[i].ED1CoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED2CoverR = F.TeeShapeG[i].ED2CoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED3CoverR = F.TeeShapeG[i].ED3CoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED4CoverR = F.TeeShapeG[i].ED4CoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED1cCoverR = F.TeeShapeG[i].ED1cCoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED2cCoverR = F.TeeShapeG[i].ED2cCoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED3cCoverR = F.TeeShapeG[i].ED3cCoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].ED4cCoverR = F.TeeShapeG[i].ED4cCoverR;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].Height = F.TeeShapeG[i].Height;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].WebThickness = F.TeeShapeG[i].WebThickness;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].FlangWidth = F.TeeShapeG[i].FlangWidth;
                        F.TeeShapeG[Myglobals.TeeShapeNumber].FlangThickness = F.TeeShapeG[i].FlangThickness;

                        F.TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment = F.TeeShapeG[i].HasReinforcment;
                        if (F.TeeShapeG[Myglobals.TeeShapeNumber].HasReinforcment != 0)
                        {
                            // Two group slots are reserved for a reinforced tee copy, following
                            // the same next-index assumption as the other shapes.
                            F.TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[1] = Myglobals.RecBarsNumber + 1;
                            F.TeeShapeG[Myglobals.TeeShapeNumber].ApplyedToRecBars[2] = Myglobals.RecBarsNumber + 2;

                        }

                        // The outline and centre of copy b are turned from the stored offsets by b
                        // * Angle.
                        for (int j = 1; j <= pointnumber; j++)
                        {
                            nx = x1[j] * Math.Cos(tpi * (-b * Angle)) + y1[j] * Math.Sin(tpi * (-b * Angle));
                            ny = -x1[j] * Math.Sin(tpi * (-b * Angle)) + y1[j] * Math.Cos(tpi * (-b * Angle));
                            nx = nx + CenterX;
                            ny = ny + CenterY;
                            F.TeeShapeG[Myglobals.TeeShapeNumber].PointXReal[j] = nx; F.TeeShapeG[Myglobals.TeeShapeNumber].PointYReal[j] = ny;
                        }
                        nx = cenx * Math.Cos(tpi * (-b * Angle)) + ceny * Math.Sin(tpi * (-b * Angle));
                        ny = -cenx * Math.Sin(tpi * (-b * Angle)) + ceny * Math.Cos(tpi * (-b * Angle));
                        nx = nx + CenterX;
                        ny = ny + CenterY;

                        F.TeeShapeG[Myglobals.TeeShapeNumber].CenterX = nx; F.TeeShapeG[Myglobals.TeeShapeNumber].CenterY = ny;


                        // Each tie group of the source tee gets a copy tied to the new tee index.
                        // Its bars are then passed with RecBarsNumber, which indexes that tie
                        // copy.
                        for (int ij = 0; ij < RecIndex.Length; ij++)
                        {
                            int rn = RecIndex[ij];
                            AddTieToRecRotation(rn, CenterX, CenterY, BeamNumber * Angle, 0, 0, Myglobals.TeeShapeNumber,0);
                            int[] RebIndex = BarIndex
                            .Where(x => F.BarG[x].InREC == rn).ToArray();
                            for (int ik = 0; ik < RebIndex.Length; ik++)
                            {
                                int Br = RebIndex[ik];
                                AddBarsToTieRotation(Br, CenterX, CenterY, BeamNumber * Angle, 0, Myglobals.RecBarsNumber, 0, 0);
                            }
                        }

                    }


                }

            }


            // After plain drawing items change, IDs are renumbered and the temporary files rebuilt
            // before the redraw, so the redraw sees the new items.
            if (IsLine == 1)
            {
                // SetIDValues and MakeTempFilesArch run only when IsLine is set. A call that
                // changed only bars and shapes skips them and goes straight to the redraw.
                F.SetIDValues();
                F.MakeTempFilesArch(true);
                
            }
            if (IsLine == 1 || IsBar == 1)
            {
                // A single redraw happens after all item kinds are processed, and only if
                // something was rotated.
                DROWcls D1 = new DROWcls();
                D1.Render2d();
            }
        }

    }
}
