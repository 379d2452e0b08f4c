/*
 * Mirrors the selected objects of the shown elevation across a line through two 3D points.
 * Depending on deleteOriginal, the objects are either rewritten in place or left alone while
 * mirrored copies are appended. The two input points go through getElevationPoint so the line
 * lives in the same space as the objects' X2d/Y2d fields, and the line's angle in degrees is
 * worked out once. Eight collections (lines, circles, arcs, ellipses, texts, dimensions,
 * elliptical arcs, regions) are then walked in turn; reflected points go back to real space
 * through getRealFromElevationPoint. DistanceCalc and the conversions report through the shared
 * Thedistance, Xdouble, Ydouble and Zdouble fields, so each is read right after the call that sets
 * it; object arrays live on the main form and their counts in Myglobals.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Security.Cryptography;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// X1..Z2 are the two real-space points that define the mirror line; their Z values matter
        /// only through getElevationPoint. A deleteOriginal of 1 rewrites the selected objects
        /// where they are; any other value keeps them and appends mirrored copies at the end of
        /// each collection.
        /// </summary>
        public static void MirrorElementE(double X1, double Y1, double Z1, double X2, double Y2, double Z2, int deleteOriginal)
        {
            System.Windows.Forms.Form mainform;
            // Every object array below is reached through this form, cast to MainForm at each use.
            mainform = MainForm.TryGetMainForm();
            int n;
            double X12;
            double Y12;
            double Z12;
            double X22;
            double Y22;
            double Z22;
            double Radiusd;
            double Angle1d;
            double Angle2d;
            double Diar1d;
            double Diar2d;
            string txt;
            int width;
            int style;
            int layer;
            int inpoly;
            int inblock;
            int incp;
            int ele;
            int points;
            string hatchn;
            string col;
            string bcol;
            int transp;
            int type;

            int gr;
            double gx;
            double gy;
            double gz;
            int gu;
            int gh;

            // Set to 1 as soon as any object is mirrored or copied; it gates the refresh at the
            // end, so a call with nothing selected changes nothing and redraws nothing.
            int d = 0;
            // getElevationPoint returns its result in Xdouble and Ydouble, so they are copied out
            // before the second call overwrites them; the mirror line then sits in the same space
            // as the objects' X2d/Y2d values it will be compared with.
            getElevationPoint(X1, Y1, Z1);
            X1 = Xdouble;
            Y1 = Ydouble;

            getElevationPoint(X2, Y2, Z2);
            X2 = Xdouble;
            Y2 = Ydouble;

            // This is π/180, the degrees-to-radians factor: dividing by it turns radians into
            // degrees, multiplying by it turns degrees into radians.
            double pi = 0.017453292519943295;
            double angle = 0;
            double angle2 = 0;
            // A vertical line (equal X) is given 90 degrees directly instead of going through the
            // ratio below, whose X difference would be zero.
            if ((X2) == (X1))
            {
                angle = 90;
                angle2 = 90;
            }
            else
            {
                // Atan of |dy|/|dx| gives the acute angle of the line, between 0 and 90 degrees,
                // with no direction yet. Example: from (0,0) to (10,10) the ratio is 1, so the
                // result is 45.
                angle = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / pi;
                angle2 = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / pi;
                // The chain turns the acute angle into a direction from point 1 to point 2, and a
                // horizontal line (equal Y) becomes 180. From (0,0) to (10,10) the angle stays 45;
                // from (10,10) to (0,0) it becomes 225; from (0,10) to (10,0) it becomes −45; from
                // (10,0) to (0,10) it becomes 135.
                if ((Y2) == (Y1))
                    angle = 180;
                else if ((X1) > (X2) && (Y1) > (Y2))
                    angle = 180 + Math.Abs(angle);
                else if ((X2) > (X1) && (Y2) > (Y1))
                    angle = Math.Abs(angle);

                else if ((X1) < (X2) && (Y1) > (Y2))
                    angle = -Math.Abs(angle);
                else if ((X2) < (X1) && (Y2) > (Y1))
                    angle = 180 - Math.Abs(angle);
                else { }
            }

            // Lines. Indexes run from 1 to the count inclusive. The bound rereads
            // LineObjectNumberE on every pass, so copies appended below are also reached by this
            // loop; a copy is mirrored again only if its Selected value is 1 or 2.
            for (n = 1; n <= (Myglobals.LineObjectNumberE); n++) //LINE
            {
                // Only objects on the elevation currently chosen in SelectedelevN whose Selected
                // value is 1 or 2 take part; all other objects in this collection are left as they
                // are.
                if (((MainForm)(mainform)).LineObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).LineObjectE[n].Selected == 1) || (((MainForm)(mainform)).LineObjectE[n].Selected == 2))
                    {
                        d = 1;
                        // The endpoints are taken in screen space, where the mirror line was
                        // built. Z12 and Z22 start at 0 and are later set from the conversion back
                        // to real space, not from the original line.
                        X12 = ((MainForm)(mainform)).LineObjectE[n].X12d;
                        Y12 = ((MainForm)(mainform)).LineObjectE[n].Y12d;
                        Z12 = 0;

                        X22 = ((MainForm)(mainform)).LineObjectE[n].X22d;
                        Y22 = ((MainForm)(mainform)).LineObjectE[n].Y22d;
                        Z22 = 0;

                        // Colour, width, style, layer, polyline, block and elevation values are
                        // held so that a copy can carry them over; in-place mode leaves them
                        // untouched on the object.
                        col = ((MainForm)(mainform)).LineObjectE[n].Color;
                        width = ((MainForm)(mainform)).LineObjectE[n].Width;
                        style = ((MainForm)(mainform)).LineObjectE[n].Style;
                        layer = ((MainForm)(mainform)).LineObjectE[n].InLayer;
                        inpoly = ((MainForm)(mainform)).LineObjectE[n].InPolyLine;
                        inblock = ((MainForm)(mainform)).LineObjectE[n].InBlock;
                        incp = ((MainForm)(mainform)).LineObjectE[n].InClosedPolyLine;
                        ele = ((MainForm)(mainform)).LineObjectE[n].AtElevation;

                        // DistanceCalc measures this point against the mirror line and leaves its
                        // result in Thedistance, which must be used before the next DistanceCalc
                        // call. Since cos(90−a) = sin a and sin(90−a) = cos a, the point moves by
                        // 2·Thedistance along (−sin a, cos a), a unit vector perpendicular to a
                        // line at angle a. Example: a vertical line has a = 90, so with
                        // Thedistance 5 a point at X 100 moves to X 90 and keeps its Y.
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));
                        // The second endpoint is reflected the same way, with its own distance to
                        // the line.
                        DistanceCalc(X22, Y22, X1, Y1, X2, Y2);
                        X22 = X22 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y22 = Y22 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // In-place mode: only the Real coordinate fields of the existing line are
                        // replaced; colour, width, style and the polyline and block links stay as
                        // they were.
                        if ((deleteOriginal) == 1)
                        {
                            // Each point is turned back into real space right after its
                            // reflection. Zdouble is read too, so the real Z of the result comes
                            // from this conversion rather than from the original line.
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            getRealFromElevationPoint(X22, Y22);
                            X22 = Xdouble;
                            Y22 = Ydouble;
                            Z22 = Zdouble;
                            ((MainForm)(mainform)).LineObjectE[n].X1Real = X12;
                            ((MainForm)(mainform)).LineObjectE[n].Y1Real = Y12;
                            ((MainForm)(mainform)).LineObjectE[n].Z1Real = Z12;
                            ((MainForm)(mainform)).LineObjectE[n].X2Real = X22;
                            ((MainForm)(mainform)).LineObjectE[n].Y2Real = Y22;
                            ((MainForm)(mainform)).LineObjectE[n].Z2Real = Z22;
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            getRealFromElevationPoint(X22, Y22);
                            X22 = Xdouble;
                            Y22 = Ydouble;
                            Z22 = Zdouble;
                            // The count grows first and the new object goes into the slot equal to
                            // the new count, so the collection stays 1-based and filled without
                            // gaps.
                            Myglobals.LineObjectNumberE = Myglobals.LineObjectNumberE + 1;
                            // The copy keeps layer, block and elevation, but its InPolyLine and
                            // InClosedPolyLine links are set to 0 below, so it stands alone even
                            // when the original belongs to a polyline.
                            LineObjectsE LineObject1 = new LineObjectsE();
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE] = LineObject1;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].X1Real = X12;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Y1Real = Y12;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Z1Real = Z12;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].X2Real = X22;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Y2Real = Y22;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Z2Real = Z22;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Color = col;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Width = width;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].Style = style;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].InPolyLine = 0;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].InClosedPolyLine = 0;
                            ((MainForm)(mainform)).LineObjectE[Myglobals.LineObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Circles. Only the centre is reflected; a circle keeps its size under reflection, so
            // Diameter is carried over as it is.
            for (n = 1; n <= (Myglobals.CircleObjectNumberE); n++) // CIRCLE
            {
                if (((MainForm)(mainform)).CircleObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).CircleObjectE[n].Selected == 1) || (((MainForm)(mainform)).CircleObjectE[n].Selected == 2))
                    {
                        d = 1;
                        X12 = ((MainForm)(mainform)).CircleObjectE[n].X2d;
                        Y12 = ((MainForm)(mainform)).CircleObjectE[n].Y2d;
                        Z12 = 0;

                        // The stored Diameter is read unscaled here because it is only copied into
                        // a real-space object and is not used for any screen geometry.
                        Radiusd = ((MainForm)(mainform)).CircleObjectE[n].Diameter;

                        col = ((MainForm)(mainform)).CircleObjectE[n].Color;
                        width = ((MainForm)(mainform)).CircleObjectE[n].Width;
                        style = ((MainForm)(mainform)).CircleObjectE[n].Style;
                        layer = ((MainForm)(mainform)).CircleObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).CircleObjectE[n].InBlock;
                        ele = ((MainForm)(mainform)).CircleObjectE[n].AtElevation;

                        // Same reflection as for line endpoints, applied to the screen-space
                        // centre.
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // In place, only XReal, YReal and ZReal change; size, colour and style
                        // stay.
                        if ((deleteOriginal) == 1)
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            ((MainForm)(mainform)).CircleObjectE[n].XReal = X12;
                            ((MainForm)(mainform)).CircleObjectE[n].YReal = Y12;
                            ((MainForm)(mainform)).CircleObjectE[n].ZReal = Z12;
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            // The copy goes into the slot equal to the new count; because the loop
                            // bound is reread, this loop reaches it later.
                            Myglobals.CircleObjectNumberE = Myglobals.CircleObjectNumberE + 1;
                            CircleObjectsE CircleObject1 = new CircleObjectsE();
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE] = CircleObject1;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].XReal = X12;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].YReal = Y12;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].ZReal = Z12;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].Diameter = Radiusd;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].Color = col;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].Width = width;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].Style = style;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).CircleObjectE[Myglobals.CircleObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Arcs. Reflection reverses the direction in which an arc is traced, so the new arc is
            // made to start where the old one ended, with the same centre distance and the same
            // sweep.
            for (n = 1; n <= (Myglobals.ArchObjectNumberE); n++) // ARCH
            {
                if (((MainForm)(mainform)).ArchObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).ArchObjectE[n].Selected == 1) || (((MainForm)(mainform)).ArchObjectE[n].Selected == 2))
                    {
                        d = 1;
                        X12 = ((MainForm)(mainform)).ArchObjectE[n].X2d;
                        Y12 = ((MainForm)(mainform)).ArchObjectE[n].Y2d;
                        Z12 = 0;

                        // The screen-space size needs the zoom factor because X2d/Y2d are zoomed
                        // screen positions while Diameter is a real size; half of it is the radius
                        // used for the end point.
                        Radiusd = ((MainForm)(mainform)).ArchObjectE[n].Diameter * Myglobals.Zoomelev;
                        // The unscaled diameter is what a copy stores.
                        double diameterReal = ((MainForm)(mainform)).ArchObjectE[n].Diameter;

                        Angle1d = ((MainForm)(mainform)).ArchObjectE[n].Angle1;
                        Angle2d = ((MainForm)(mainform)).ArchObjectE[n].Angle2;
                        col = ((MainForm)(mainform)).ArchObjectE[n].Color;
                        width = ((MainForm)(mainform)).ArchObjectE[n].Width;
                        style = ((MainForm)(mainform)).ArchObjectE[n].Style;
                        layer = ((MainForm)(mainform)).ArchObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).ArchObjectE[n].InBlock;
                        ele = ((MainForm)(mainform)).ArchObjectE[n].AtElevation;

                        // End angle of the arc (Angle2 is the sweep)
                        double endAngle = Angle1d + Angle2d;
                        // One wrap keeps the end angle under 360 when the start and sweep are each
                        // under 360: 300 + 90 gives 390, stored as 30.
                        if (endAngle >= 360) endAngle -= 360;

                        // End point of the arc; Y is negated because screen Y increases downward
                        double endX = X12 + Radiusd / 2 * Math.Cos(endAngle * pi);
                        double endY = Y12 - Radiusd / 2 * Math.Sin(endAngle * pi);

                        // The end point is reflected with its own distance to the mirror line.
                        DistanceCalc(endX, endY, X1, Y1, X2, Y2);
                        double mirrorEndX = endX - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        double mirrorEndY = endY + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // The centre is reflected only after the end point, because the end point
                        // had to be computed from the unmirrored centre still held in X12/Y12.
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // The mirrored end point becomes the new start of the arc
                        double newAngle = Math.Atan2(Y12 - mirrorEndY, mirrorEndX - X12);
                        // Atan2 above takes (centre Y − end Y) because screen Y grows downward;
                        // the result is then made 0..360. Example: start 30 and sweep 60 give an
                        // end at 90; mirrored in a vertical line, that end stays straight above
                        // the centre, so the new start is 90 and the arc covers 90 to 150, which
                        // is where the old 30..90 arc lands.
                        double newAngleDeg = newAngle * 180.0 / Math.PI;
                        if (newAngleDeg < 0) newAngleDeg = 360 + newAngleDeg;
                        Angle1d = newAngleDeg;

                        // In place: centre and start angle are rewritten; Diameter and the sweep
                        // Angle2 stay unchanged because reflection keeps both.
                        if ((deleteOriginal) == 1)
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            ((MainForm)(mainform)).ArchObjectE[n].XReal = X12;
                            ((MainForm)(mainform)).ArchObjectE[n].YReal = Y12;
                            ((MainForm)(mainform)).ArchObjectE[n].ZReal = Z12;
                            ((MainForm)(mainform)).ArchObjectE[n].Angle1 = Angle1d;
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            // The copy gets the unscaled diameter, the new start angle and the
                            // original sweep.
                            Myglobals.ArchObjectNumberE = Myglobals.ArchObjectNumberE + 1;
                            ArchObjectsE ArchObject1 = new ArchObjectsE();
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE] = ArchObject1;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].XReal = X12;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].YReal = Y12;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].ZReal = Z12;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Diameter = diameterReal;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Angle1 = Angle1d;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Angle2 = Angle2d;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Color = col;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Width = width;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].Style = style;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).ArchObjectE[Myglobals.ArchObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Ellipses. The centre and the end of the first axis are both reflected, and the new
            // rotation is read from the line between them. The second axis stays perpendicular to
            // the first, so Diameter2 needs no point of its own.
            for (n = 1; n <= (Myglobals.EllipseObjectNumberE); n++) // ELLIPSE
            {
                if (((MainForm)(mainform)).EllipseObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).EllipseObjectE[n].Selected == 1) || (((MainForm)(mainform)).EllipseObjectE[n].Selected == 2))
                    {
                        d = 1;
                        X12 = ((MainForm)(mainform)).EllipseObjectE[n].X2d;
                        Y12 = ((MainForm)(mainform)).EllipseObjectE[n].Y2d;
                        Z12 = 0;


                        // Zoomed screen sizes are needed to place the axis end in screen space;
                        // half of Diar1d is the distance from the centre to that end.
                        Diar1d = ((MainForm)(mainform)).EllipseObjectE[n].Diameter1 * Myglobals.Zoomelev;
                        Diar2d = ((MainForm)(mainform)).EllipseObjectE[n].Diameter2 * Myglobals.Zoomelev;
                        Angle1d = ((MainForm)(mainform)).EllipseObjectE[n].RotatedAngle;


                        // Unscaled diameters are what a copy stores.
                        double Diar1r = ((MainForm)(mainform)).EllipseObjectE[n].Diameter1;
                        double Diar2r = ((MainForm)(mainform)).EllipseObjectE[n].Diameter2;


                        col = ((MainForm)(mainform)).EllipseObjectE[n].Color;
                        width = ((MainForm)(mainform)).EllipseObjectE[n].Width;
                        style = ((MainForm)(mainform)).EllipseObjectE[n].Style;
                        layer = ((MainForm)(mainform)).EllipseObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).EllipseObjectE[n].InBlock;
                        ele = ((MainForm)(mainform)).EllipseObjectE[n].AtElevation;

                        // Calculate end point of Diameter1 along the rotation
                        double dia1EndX = X12 + (Diar1d / 2) * Math.Cos(Angle1d * pi);
                        double dia1EndY = Y12 - (Diar1d / 2) * Math.Sin(Angle1d * pi);  // Negate Y because screen Y increases downward

                        // Mirror this endpoint using the same mirror line as other elements
                        DistanceCalc(dia1EndX, dia1EndY, X1, Y1, X2, Y2);
                        dia1EndX = dia1EndX - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        dia1EndY = dia1EndY + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // Now mirror the center point as well
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        // The centre is reflected after the axis end, for the same reason as with
                        // arcs: the axis end was computed from the unmirrored centre.
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // Calculate a new angle from the mirrored center to the mirrored endpoint
                        double newAngle = Math.Atan2(Y12 - dia1EndY, dia1EndX - X12);
                        // Converted to degrees and made 0..360. Example: a rotation of 30 mirrored
                        // in a vertical line becomes 150, and mirrored in a horizontal line
                        // becomes 330.
                        double newAngleDeg = newAngle * 180.0 / Math.PI;
                        if (newAngleDeg < 0) newAngleDeg = 360 + newAngleDeg;
                        Angle1d = newAngleDeg;

                        // In place: centre and RotatedAngle change; both diameters stay as they
                        // are.
                        if ((deleteOriginal) == 1)
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            ((MainForm)(mainform)).EllipseObjectE[n].XReal = X12;
                            ((MainForm)(mainform)).EllipseObjectE[n].YReal = Y12;
                            ((MainForm)(mainform)).EllipseObjectE[n].ZReal = Z12;
                            ((MainForm)(mainform)).EllipseObjectE[n].RotatedAngle = Angle1d;
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            // The copy goes into the new last slot and takes the unscaled
                            // diameters with the new rotation.
                            Myglobals.EllipseObjectNumberE = Myglobals.EllipseObjectNumberE + 1;
                            EllipseObjectsE EllipseObject1 = new EllipseObjectsE();
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE] = EllipseObject1;

                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].XReal = X12;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].YReal = Y12;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].ZReal = Z12;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter1 = Diar1r;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter2 = Diar2r;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].RotatedAngle = Angle1d;


                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].Color = col;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].Width = width;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].Style = style;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).EllipseObjectE[Myglobals.EllipseObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Texts. Only the anchor point is reflected; the string, font, size, style and
            // RotatedAngle are carried over unchanged, so rotation is not touched by this branch.
            for (n = 1; n <= (Myglobals.TextObjectNumberE); n++) // TEXT
            {
                if (((MainForm)(mainform)).TextObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).TextObjectE[n].Selected == 1) || (((MainForm)(mainform)).TextObjectE[n].Selected == 2))
                    {
                        d = 1;
                        X12 = ((MainForm)(mainform)).TextObjectE[n].X2d;
                        Y12 = ((MainForm)(mainform)).TextObjectE[n].Y2d;
                        Z12 = 0;

                        // These values are read for the copy; the in-place branch uses none of
                        // them.
                        txt = ((MainForm)(mainform)).TextObjectE[n].Val;
                        double sz = ((MainForm)(mainform)).TextObjectE[n].Size;
                        int wid = ((MainForm)(mainform)).TextObjectE[n].Width;
                        int hd = ((MainForm)(mainform)).TextObjectE[n].Height;
                        col = ((MainForm)(mainform)).TextObjectE[n].Color;
                        string fname = ((MainForm)(mainform)).TextObjectE[n].FontName;
                        double an = ((MainForm)(mainform)).TextObjectE[n].RotatedAngle;
                        int stl = ((MainForm)(mainform)).TextObjectE[n].Style;
                        layer = ((MainForm)(mainform)).TextObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).TextObjectE[n].InBlock;
                        ele = ((MainForm)(mainform)).TextObjectE[n].AtElevation;

                        // The screen-space anchor is reflected like any other point.
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // In place, only XReal, YReal and ZReal change.
                        if ((deleteOriginal) == 1)
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            ((MainForm)(mainform)).TextObjectE[n].XReal = X12;
                            ((MainForm)(mainform)).TextObjectE[n].YReal = Y12;
                            ((MainForm)(mainform)).TextObjectE[n].ZReal = Z12;
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            // The copy goes into the new last slot with the original text
                            // properties and rotation.
                            Myglobals.TextObjectNumberE = Myglobals.TextObjectNumberE + 1;
                            TextObjectsE TextObject1 = new TextObjectsE();
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE] = TextObject1;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].XReal = X12;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].YReal = Y12;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].ZReal = Z12;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Color = col;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Val = txt;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Size = sz;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Width = wid;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Height = hd;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].Style = stl;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].FontName = fname;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].RotatedAngle = an;
                            ((MainForm)(mainform)).TextObjectE[Myglobals.TextObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Dimensions. A dimension holds gr line segments in screen space plus a text position;
            // the segments are reflected point by point and the text is then placed again between
            // them.
            for (n = 1; n <= (Myglobals.DimensionObjectNumberE); n++) // DIMENSION
            {
                if (((MainForm)(mainform)).DimensionObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).DimensionObjectE[n].Selected == 1) || (((MainForm)(mainform)).DimensionObjectE[n].Selected == 2))
                    {
                        d = 1;
                        // Number of segments; the arrays below are 1-based and take indexes 1..gr,
                        // with slot 0 left unused.
                        gr = ((MainForm)(mainform)).DimensionObjectE[n].LineNumber;
                        gx = 0;
                        gy = 0;
                        gz = 0;

                        double[] gX12d = new double[gr + 1];
                        double[] gY12d = new double[gr + 1];
                        double[] gX22d = new double[gr + 1];
                        double[] gY22d = new double[gr + 1];
                        double[] gX1Real = new double[gr + 1];
                        double[] gY1Real = new double[gr + 1];
                        double[] gX2Real = new double[gr + 1];
                        double[] gY2Real = new double[gr + 1];

                        // Position, value and text size are not changed by mirroring; only the
                        // copy stores them.
                        double gPos = ((MainForm)(mainform)).DimensionObjectE[n].Position;
                        double gVal = ((MainForm)(mainform)).DimensionObjectE[n].Val;
                        // The measured label uses the value rounded to 3 places, so 12.34567 is
                        // measured as 12.346.
                        double gVal2 = Math.Round(((MainForm)(mainform)).DimensionObjectE[n].Val, 3);
                        double gTextS = ((MainForm)(mainform)).DimensionObjectE[n].TextSize;

                        gu = ((MainForm)(mainform)).DimensionObjectE[n].InLayer;
                        gh = ((MainForm)(mainform)).DimensionObjectE[n].InBlock;
                        col = ((MainForm)(mainform)).DimensionObjectE[n].Color;
                        ele = ((MainForm)(mainform)).DimensionObjectE[n].AtElevation;

                        double gTextX12d;
                        double gTextY12d;
                        double gTextZ12d;

                        // The screen endpoints are copied into locals so the reflection does not
                        // write into the object's own screen arrays.
                        for (int i = 1; i <= gr; i++)
                        {
                            gX12d[i] = ((MainForm)(mainform)).DimensionObjectE[n].X12d[i];
                            gY12d[i] = ((MainForm)(mainform)).DimensionObjectE[n].Y12d[i];
                            gX22d[i] = ((MainForm)(mainform)).DimensionObjectE[n].X22d[i];
                            gY22d[i] = ((MainForm)(mainform)).DimensionObjectE[n].Y22d[i];
                        }

                        gTextX12d = ((MainForm)(mainform)).DimensionObjectE[n].TextX2d;
                        gTextY12d = ((MainForm)(mainform)).DimensionObjectE[n].TextY2d;
                        gTextZ12d = ((MainForm)(mainform)).DimensionObjectE[n].TextZReal;

                        // In place: segments and text position are rewritten into the existing
                        // dimension's Real arrays.
                        if ((deleteOriginal) == 1)
                        {
                            // Both ends of every segment are reflected, each with its own
                            // distance.
                            for (int i = 1; i <= gr; i++)
                            {
                                DistanceCalc(gX12d[i], gY12d[i], X1, Y1, X2, Y2);
                                gX12d[i] = gX12d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                gY12d[i] = gY12d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                                DistanceCalc(gX22d[i], gY22d[i], X1, Y1, X2, Y2);
                                gX22d[i] = gX22d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                gY22d[i] = gY22d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));
                            }

                            double gTextSize = gTextS;
                            float gTextsize = (float)(gTextSize * Myglobals.Zoomelev);
                            // The label's pixel size at the current zoom: TextSize is scaled by
                            // Zoomelev and the rounded value is measured in Tahoma with pixel
                            // units.
                            Font gFont1 = new Font("Tahoma", gTextsize, FontStyle.Regular, GraphicsUnit.Pixel);
                            Size gTextSize1 = TextRenderer.MeasureText(gVal2.ToString(), gFont1);
                            // Width and Height are integers, so halving truncates before the
                            // conversion to double: a 45-pixel width gives 22.
                            double gTxtWx2 = gTextSize1.Width / 2;
                            double gTxtHx2 = gTextSize1.Height / 2;


                            // The label centres on the midpoint between the start of segment 1 and
                            // the end of segment 2, so a dimension needs at least two segments
                            // here. Subtracting half the measured size moves the top-left corner
                            // so the text's centre sits on that midpoint.
                            gTextX12d = ((gX12d[1] + gX22d[2]) / 2) - gTxtWx2;
                            gTextY12d = ((gY12d[1] + gY22d[2]) / 2) - gTxtHx2;

                            // Each reflected endpoint is converted to real space and written
                            // straight into the object's Real arrays at the same index.
                            for (int i = 1; i <= gr; i++)
                            {
                                X12 = gX12d[i];
                                Y12 = gY12d[i];
                                getRealFromElevationPoint(X12, Y12);
                                gx = Xdouble;
                                gy = Ydouble;
                                gz = Zdouble;
                                ((MainForm)(mainform)).DimensionObjectE[n].X1Real[i] = gx;
                                ((MainForm)(mainform)).DimensionObjectE[n].Y1Real[i] = gy;
                                ((MainForm)(mainform)).DimensionObjectE[n].Z1Real[i] = gz;

                                X12 = gX22d[i];
                                Y12 = gY22d[i];
                                getRealFromElevationPoint(X12, Y12);
                                gx = Xdouble;
                                gy = Ydouble;
                                gz = Zdouble;
                                ((MainForm)(mainform)).DimensionObjectE[n].X2Real[i] = gx;
                                ((MainForm)(mainform)).DimensionObjectE[n].Y2Real[i] = gy;
                                ((MainForm)(mainform)).DimensionObjectE[n].Z2Real[i] = gz;
                            }
                            // The text's top-left point is converted and stored like the segment
                            // ends.
                            X12 = gTextX12d;
                            Y12 = gTextY12d;
                            getRealFromElevationPoint(X12, Y12);
                            gx = Xdouble;
                            gy = Ydouble;
                            gz = Zdouble;
                            ((MainForm)(mainform)).DimensionObjectE[n].TextXReal = gx;
                            ((MainForm)(mainform)).DimensionObjectE[n].TextYReal = gy;
                            ((MainForm)(mainform)).DimensionObjectE[n].TextZReal = gz;
                        }
                        else
                        {
                            // The segments are reflected exactly as in the in-place branch.
                            for (int i = 1; i <= gr; i++)
                            {
                                DistanceCalc(gX12d[i], gY12d[i], X1, Y1, X2, Y2);
                                gX12d[i] = gX12d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                gY12d[i] = gY12d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                                DistanceCalc(gX22d[i], gY22d[i], X1, Y1, X2, Y2);
                                gX22d[i] = gX22d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                gY22d[i] = gY22d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));
                            }

                            double gTextSize = gTextS;
                            float gTextsize = (float)(gTextSize * Myglobals.Zoomelev);
                            Font gFont1 = new Font("Tahoma", gTextsize, FontStyle.Regular, GraphicsUnit.Pixel);
                            Size gTextSize1 = TextRenderer.MeasureText(gVal2.ToString(), gFont1);
                            double gTxtWx2 = gTextSize1.Width / 2;
                            double gTxtHx2 = gTextSize1.Height / 2;

                            // The copy is created and placed in the new last slot before its
                            // per-segment Real values are written into it.
                            Myglobals.DimensionObjectNumberE = Myglobals.DimensionObjectNumberE + 1;
                            DimensionObjectsE DimensionObject1 = new DimensionObjectsE();
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE] = DimensionObject1;

                            // Each reflected endpoint is converted and written into the copy at
                            // the same index as the source segment.
                            for (int i = 1; i <= gr; i++)
                            {
                                X12 = gX12d[i];
                                Y12 = gY12d[i];
                                getRealFromElevationPoint(X12, Y12);
                                gx = Xdouble;
                                gy = Ydouble;
                                gz = Zdouble;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].X1Real[i] = gx;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y1Real[i] = gy;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z1Real[i] = gz;

                                X12 = gX22d[i];
                                Y12 = gY22d[i];
                                getRealFromElevationPoint(X12, Y12);
                                gx = Xdouble;
                                gy = Ydouble;
                                gz = Zdouble;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].X2Real[i] = gx;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Y2Real[i] = gy;
                                ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Z2Real[i] = gz;
                            }

                            // The copy's text position is worked out as in the in-place branch,
                            // after the segments are done.
                            gTextX12d = ((gX12d[1] + gX22d[2]) / 2) - gTxtWx2;
                            gTextY12d = ((gY12d[1] + gY22d[2]) / 2) - gTxtHx2;

                            X12 = gTextX12d;
                            Y12 = gTextY12d;
                            getRealFromElevationPoint(X12, Y12);
                            gx = Xdouble;
                            gy = Ydouble;
                            gz = Zdouble;

                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].LineNumber = gr;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextXReal = gx;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextYReal = gy;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextZReal = gz;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Position = gPos;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Val = gVal;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].TextSize = gTextS;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].InLayer = gu;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].InBlock = gh;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].Color = col;
                            ((MainForm)(mainform)).DimensionObjectE[Myglobals.DimensionObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Elliptical arcs. Three points are reflected: the centre, the end of the first axis,
            // which gives the new rotation, and the arc's second end point, which gives the new
            // start, since reflection reverses the direction in which the arc is traced.
            for (n = 1; n <= (Myglobals.ArchEllipseObjectNumberE); n++) // ARCHE
            {
                if (((MainForm)(mainform)).ArchEllipseObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).ArchEllipseObjectE[n].Selected == 1) || (((MainForm)(mainform)).ArchEllipseObjectE[n].Selected == 2))
                    {
                        d = 1;
                        X12 = ((MainForm)(mainform)).ArchEllipseObjectE[n].X2d;
                        Y12 = ((MainForm)(mainform)).ArchEllipseObjectE[n].Y2d;
                        Z12 = 0;

                        // Zoomed screen sizes are needed to place the axis end in screen space.
                        Diar1d = ((MainForm)(mainform)).ArchEllipseObjectE[n].Diameter1 * Myglobals.Zoomelev;
                        Diar2d = ((MainForm)(mainform)).ArchEllipseObjectE[n].Diameter2 * Myglobals.Zoomelev;

                        double Diar1r = ((MainForm)(mainform)).ArchEllipseObjectE[n].Diameter1;
                        double Diar2r = ((MainForm)(mainform)).ArchEllipseObjectE[n].Diameter2;
                        // Angle1r and Angle3r are replaced below; Angle2r is carried over
                        // unchanged.
                        double Angle1r = ((MainForm)(mainform)).ArchEllipseObjectE[n].Angle1;
                        double Angle2r = ((MainForm)(mainform)).ArchEllipseObjectE[n].Angle2;
                        double Angle3r = ((MainForm)(mainform)).ArchEllipseObjectE[n].RotatedAngle;
                        col = ((MainForm)(mainform)).ArchEllipseObjectE[n].Color;
                        width = ((MainForm)(mainform)).ArchEllipseObjectE[n].Width;
                        style = ((MainForm)(mainform)).ArchEllipseObjectE[n].Style;
                        layer = ((MainForm)(mainform)).ArchEllipseObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).ArchEllipseObjectE[n].InBlock;
                        ele = ((MainForm)(mainform)).ArchEllipseObjectE[n].AtElevation;

                        // End point of Diameter1 along the rotation; Y is negated because screen Y increases downward
                        double dia1EndX = X12 + (Diar1d / 2) * Math.Cos(Angle3r * pi);
                        double dia1EndY = Y12 - (Diar1d / 2) * Math.Sin(Angle3r * pi);

                        // The axis end is reflected with its own distance to the mirror line.
                        DistanceCalc(dia1EndX, dia1EndY, X1, Y1, X2, Y2);
                        dia1EndX = dia1EndX - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        dia1EndY = dia1EndY + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // Apply distance calc to center
                        DistanceCalc(X12, Y12, X1, Y1, X2, Y2);
                        // The centre is reflected after the axis end, which was computed from the
                        // unmirrored centre.
                        X12 = X12 - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        Y12 = Y12 + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // New rotation: angle from the mirrored center to the mirrored end of Diameter1
                        double newAngle = Math.Atan2(Y12 - dia1EndY, dia1EndX - X12);
                        // The new rotation in degrees, made 0..360 the same way as for ellipses.
                        double newAngleDeg = newAngle * 180.0 / Math.PI;
                        if (newAngleDeg < 0) newAngleDeg = 360 + newAngleDeg;
                        Angle3r = newAngleDeg;

                        // The mirrored second end point becomes the new start of the arc
                        double point2X = ((MainForm)(mainform)).ArchEllipseObjectE[n].Point2X2d;
                        // The second end point is read in screen space from Point2X2d/Point2Y2d.
                        double point2Y = ((MainForm)(mainform)).ArchEllipseObjectE[n].Point2Y2d;

                        DistanceCalc(point2X, point2Y, X1, Y1, X2, Y2);
                        point2X = point2X - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                        point2Y = point2Y + (2 * Thedistance * Math.Sin((90 - angle) * pi));

                        // newAngle is reused here for the absolute screen angle of the mirrored
                        // second point seen from the mirrored centre, made 0..360.
                        newAngle = Math.Atan2(Y12 - point2Y, point2X - X12);
                        newAngleDeg = newAngle * 180.0 / Math.PI;
                        if (newAngleDeg < 0) newAngleDeg = 360 + newAngleDeg;

                        // Start angle relative to the rotation
                        Angle1r = newAngleDeg - Angle3r;
                        // The start angle is stored relative to the rotation and kept 0..360.
                        // Example: rotation 150 and point angle 200 give 50; point angle 100 gives
                        // −50, stored as 310.
                        if (Angle1r < 0) Angle1r += 360;

                        // In place: centre, rotation and start angle are written; diameters and
                        // sweep stay.
                        if ((deleteOriginal) == 1)
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            ((MainForm)(mainform)).ArchEllipseObjectE[n].XReal = X12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[n].YReal = Y12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[n].ZReal = Z12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[n].RotatedAngle = Angle3r;
                            ((MainForm)(mainform)).ArchEllipseObjectE[n].Angle1 = Angle1r;
                            // Called only after centre, rotation and start angle are written, with
                            // the object index n, the real centre, half of each unscaled diameter
                            // and the three angles.
                            CalculateArchEllipseTwoPointsE(n, X12, Y12, Z12, Diar1r / 2, Diar2r / 2, Angle1r, Angle2r, Angle3r);
                        }
                        else
                        {
                            getRealFromElevationPoint(X12, Y12);
                            X12 = Xdouble;
                            Y12 = Ydouble;
                            Z12 = Zdouble;
                            // The copy goes into the slot equal to the new count.
                            Myglobals.ArchEllipseObjectNumberE = Myglobals.ArchEllipseObjectNumberE + 1;
                            ArchEllipseObjectsE ArchEllipseObject1 = new ArchEllipseObjectsE();
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE] = ArchEllipseObject1;

                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].XReal = X12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].YReal = Y12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].ZReal = Z12;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter1 = Diar1r;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter2 = Diar2r;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle1 = Angle1r;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle2 = Angle2r;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].RotatedAngle = Angle3r;

                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Color = col;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Width = width;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Style = style;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].AtElevation = ele;
                            // The same call for the copy, made once all its fields are set.
                            CalculateArchEllipseTwoPointsE(Myglobals.ArchEllipseObjectNumberE, X12, Y12, Z12, Diar1r / 2, Diar2r / 2, Angle1r, Angle2r, Angle3r);
                        }
                    }
                }
            }

            // Regions. Every vertex of the outline is reflected in screen space and then converted
            // back to real space.
            for (n = 1; n <= (Myglobals.RegionObjectNumberE); n++) // REGION
            {
                if (((MainForm)(mainform)).RegionObjectE[n].AtElevation == Myglobals.SelectedelevN)
                {
                    if ((((MainForm)(mainform)).RegionObjectE[n].Selected == 1) || (((MainForm)(mainform)).RegionObjectE[n].Selected == 2))
                    {
                        d = 1;
                        // Vertex count; the arrays below are 1-based, with slot 0 unused.
                        points = ((MainForm)(mainform)).RegionObjectE[n].PointNumbers;

                        double[] aX12d = new double[points + 1];
                        double[] aY12d = new double[points + 1];
                        double[] aZ12d = new double[points + 1];
                        double[] aX1Real = new double[points + 1];
                        double[] aY1Real = new double[points + 1];
                        double[] aZ1Real = new double[points + 1];

                        for (int i = 1; i <= points; i++)
                        {
                            aX12d[i] = ((MainForm)(mainform)).RegionObjectE[n].X2d[i];
                            aY12d[i] = ((MainForm)(mainform)).RegionObjectE[n].Y2d[i];
                        }

                        // incp is reused here to hold the region's Type value for the copy.
                        layer = ((MainForm)(mainform)).RegionObjectE[n].InLayer;
                        inblock = ((MainForm)(mainform)).RegionObjectE[n].InBlock;
                        transp = ((MainForm)(mainform)).RegionObjectE[n].Transparency;
                        type = ((MainForm)(mainform)).RegionObjectE[n].HatchType;
                        hatchn = ((MainForm)(mainform)).RegionObjectE[n].HatchName;
                        col = ((MainForm)(mainform)).RegionObjectE[n].ForeColor;
                        bcol = ((MainForm)(mainform)).RegionObjectE[n].BackColor;
                        incp = ((MainForm)(mainform)).RegionObjectE[n].Type;
                        ele = ((MainForm)(mainform)).RegionObjectE[n].AtElevation;

                        // In place: two passes, first reflecting all vertices in screen space,
                        // then converting and writing them.
                        if ((deleteOriginal) == 1)
                        {
                            for (int i = 1; i <= points; i++)
                            {
                                DistanceCalc(aX12d[i], aY12d[i], X1, Y1, X2, Y2);
                                aX12d[i] = aX12d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                aY12d[i] = aY12d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));
                            }
                            // aX12d and aY12d are overwritten with real values during this pass;
                            // they are not read as screen values afterwards.
                            for (int i = 1; i <= points; i++)
                            {
                                X12 = aX12d[i];
                                Y12 = aY12d[i];
                                getRealFromElevationPoint(X12, Y12);
                                aX12d[i] = Xdouble;
                                aY12d[i] = Ydouble;
                                aZ12d[i] = Zdouble;
                                ((MainForm)(mainform)).RegionObjectE[n].XReal[i] = aX12d[i];
                                ((MainForm)(mainform)).RegionObjectE[n].YReal[i] = aY12d[i];
                                ((MainForm)(mainform)).RegionObjectE[n].ZReal[i] = aZ12d[i];
                            }
                        }
                        else
                        {
                            for (int i = 1; i <= points; i++)
                            {
                                DistanceCalc(aX12d[i], aY12d[i], X1, Y1, X2, Y2);
                                aX12d[i] = aX12d[i] - (2 * Thedistance * Math.Cos((90 - angle) * pi));
                                aY12d[i] = aY12d[i] + (2 * Thedistance * Math.Sin((90 - angle) * pi));
                            }

                            // The copy goes into the new last slot before its vertices are
                            // written.
                            Myglobals.RegionObjectNumberE = Myglobals.RegionObjectNumberE + 1;
                            RegionObjectsE RegionObject1 = new RegionObjectsE();
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE] = RegionObject1;
                            // Each reflected vertex is converted and written into the copy at the
                            // same index.
                            for (int i = 1; i <= points; i++)
                            {
                                X12 = aX12d[i];
                                Y12 = aY12d[i];
                                getRealFromElevationPoint(X12, Y12);
                                aX12d[i] = Xdouble;
                                aY12d[i] = Ydouble;
                                aZ12d[i] = Zdouble;
                                ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].XReal[i] = aX12d[i];
                                ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].YReal[i] = aY12d[i];
                                ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].ZReal[i] = aZ12d[i];
                            }
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].PointNumbers = points;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].InLayer = layer;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].InBlock = inblock;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].Transparency = transp;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].HatchType = type;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].HatchName = hatchn;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].ForeColor = col;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].BackColor = bcol;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].Type = incp;
                            ((MainForm)(mainform)).RegionObjectE[Myglobals.RegionObjectNumberE].AtElevation = ele;
                        }
                    }
                }
            }

            // Runs only if at least one object matched the elevation and selection filter.
            if ((d) == 1)
            {
                // Objects changed, we need to refresh : 
                DROWcls DROW = new DROWcls();
                // The view is redrawn first, then SetIDValuesE and MakeTempFilesArchE run, in that
                // order.
                DROW.Renderelev();
                ((MainForm)(mainform)).SetIDValuesE();
                ((MainForm)(mainform)).MakeTempFilesArchE(true);
            }
        }
    }
}
