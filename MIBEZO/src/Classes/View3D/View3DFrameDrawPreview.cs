/*
 * TryBuildCorners works out the eight corners of a box around the member that runs from point 1 to
 * point 2. The box's cross-section is the depth and effective flange width of the section selected
 * for drawing, and it is turned by the requested rotation angle. TryDraw passes these corners
 * through AmsDraw.Get3DCoordinate to get screen points. It then ranks the six box faces by their
 * mean distance from the eye and fills and outlines them from farthest to nearest, so nearer faces
 * paint over farther ones. Index 0 of every corner array is left unused.
 */
using System;
using System.Drawing;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes.View3D
{
    /// <summary>
    /// Ortho 3D draw preview — member outline along the line axis (not XY corner cross).
    /// </summary>
    public static class View3DFrameDrawPreview
    {
        /// <summary>
        /// Builds 9-point polygon corners (index 1..8).
        /// Returns false when section dims are unavailable.
        /// </summary>
        public static bool TryBuildCorners(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double rotateAngleDeg,
            out double[] xOut,
            out double[] yOut,
            out double[] zOut)
        {
            // The outputs stay null on every path that returns false.
            xOut = yOut = zOut = null;
            double lenWorld = Math.Sqrt(
                (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) + (z2 - z1) * (z2 - z1));
            // Members shorter than 0.02 world units are rejected before any section lookup.
            if (lenWorld < 0.02)
                return false;

            // A null section leaves every dimension at zero, so the size check below returns
            // false.
            var section = SectionStoreAccess.EnsureSection(Section.SelectedToDraw);
            double D = section != null ? section.D : 0;
            // A zero D falls back to HT as the depth.
            if (D == 0 && section != null)
                D = section.HT;
            double Bf = section != null ? section.BF : 0;
            double B = section != null ? section.B : 0;
            if (Bf == 0)
                Bf = B;
            double BFB = section != null ? section.BFB : 0;
            string des = section != null
                ? (section.Designation ?? string.Empty)
                : string.Empty;
            // The effective width is chosen by designation. For example, "2L" with B = 100 and BFB
            // = 10 gives 2·100 + 10 = 210, and "2C" with BF = 80 and BFB = 10 gives 170. "R" and
            // "L" take B when it is positive.
            if (Bf == 0) Bf = D;
            if (des == "R") Bf = B > 0 ? B : Bf;
            if (des == "2L") Bf = 2 * B + BFB;
            if (des == "L" || des == "R") Bf = B > 0 ? B : Bf;
            if (des == "2C") Bf = 2 * Bf + BFB;

            if (D < 1e-6 || Bf < 1e-6)
                return false;

            double angle = rotateAngleDeg * Math.PI / 180.0;
            double x_1 = x1, y_1 = y1, z_1 = z1;
            double x_2 = x2, y_2 = y2, z_2 = z2;
            // The direction runs from point 2 to point 1. XYSlope is its plan bearing and ZSlope
            // its elevation above the horizontal, so a vertical member has ZSlope = ±π/2.
            double dx = x_1 - x_2, dy = y_1 - y_2, dz = z_1 - z_2;
            double allDx = Math.Sqrt(dx * dx + dy * dy);
            double XYSlope = Math.Atan2(dy, dx);
            double ZSlope = Math.Atan2(dz, allDx);

            // For a vertical member, an upward direction (z1 < z2) turns the angle into a + π. A
            // downward one gives -(a + π/2) - π/2 = -a - π.
            if (Math.Abs(x_1 - x_2) < 1e-9 && Math.Abs(y_1 - y_2) < 1e-9)
            {
                angle += Math.PI / 2.0;
                if (z_1 < z_2)
                    angle += Math.PI / 2.0;
                else
                    angle = -angle - Math.PI / 2.0;
            }
            else if (Math.Abs(z_1 - z_2) < 1e-9)
            {
                if (Math.Abs(x_1 - x_2) > 1e-9)
                    angle = x_1 < x_2 ? angle : -angle;
                else if (y_1 > y_2)
                    angle = -angle;
            }
            else
            {
                angle = z_1 < z_2 ? angle : -angle;
            }

            // h is the half-diagonal of the D × Bf rectangle, and c1 is the chord 2h·sin(angle/2)
            // that a corner moves through when turned by the angle. c11..c14 split that chord into
            // width and depth parts. At angle 0 they are all zero, leaving the corners at ±Bf/2
            // and ±D/2. For D = 300 and Bf = 150, h ≈ 167.7.
            double h = Math.Sqrt(D / 2.0 * (D / 2.0) + Bf / 2.0 * (Bf / 2.0));
            double alpha2 = (Math.PI - angle) / 2.0 - Math.Atan2(D / 2.0, Bf / 2.0);
            double alpha3 = Math.PI / 2.0 - angle - alpha2;
            double c1 = 2 * h * Math.Sin(angle / 2.0);
            double c11 = c1 * Math.Sin(alpha2);
            double c12 = c1 * Math.Cos(alpha2);
            double c13 = c1 * Math.Cos(alpha3);
            double c14 = c1 * Math.Sin(alpha3);

            xOut = new double[9];
            yOut = new double[9];
            zOut = new double[9];
            int rFlag = 0;
            double M_0 = 0;

            // A horizontal, unrotated member is lowered by D/2 at both ends. Its corners then span
            // z - D to z, so the top face lies on the member line.
            if (Math.Abs(z_1 - z_2) < 1e-9 && Math.Abs(angle) < 1e-9)
            {
                M_0 = D / 2.0;
                z_1 -= M_0;
                rFlag = 1;
            }

            // Corners 1–4 sit at end 1 and corners 5–8 at end 2, in the same order. The face table
            // in TryDraw depends on this numbering.
            for (int i = 1; i <= 8; i++)
            {
                double x = x_1, y = y_1, z = z_1;
                if (i > 4)
                {
                    x = x_2;
                    y = y_2;
                    z = z_2;
                    if (rFlag == 1)
                        z -= M_0;
                }

                double posx, posy, posz;
                if (i == 1 || i == 5)
                {
                    // Width offsets are perpendicular to the plan bearing. Depth offsets are
                    // tilted by ZSlope, so for a horizontal member they are purely vertical.
                    posx = x - (Bf / 2.0 + c14) * Math.Sin(XYSlope) - (D / 2.0 - c13) * Math.Sin(ZSlope) * Math.Cos(XYSlope);
                    posy = y + (Bf / 2.0 + c14) * Math.Cos(XYSlope) - (D / 2.0 - c13) * Math.Sin(ZSlope) * Math.Sin(XYSlope);
                    posz = z + (D / 2.0 - c13) * Math.Cos(ZSlope);
                }
                else if (i == 2 || i == 6)
                {
                    posx = x + (Bf / 2.0 - c12) * Math.Sin(XYSlope) - (D / 2.0 + c11) * Math.Sin(ZSlope) * Math.Cos(XYSlope);
                    posy = y - (Bf / 2.0 - c12) * Math.Cos(XYSlope) - (D / 2.0 + c11) * Math.Sin(ZSlope) * Math.Sin(XYSlope);
                    posz = z + (D / 2.0 + c11) * Math.Cos(ZSlope);
                }
                else if (i == 3 || i == 7)
                {
                    posx = x + (Bf / 2.0 + c14) * Math.Sin(XYSlope) + (D / 2.0 - c13) * Math.Sin(ZSlope) * Math.Cos(XYSlope);
                    posy = y - (Bf / 2.0 + c14) * Math.Cos(XYSlope) + (D / 2.0 - c13) * Math.Sin(ZSlope) * Math.Sin(XYSlope);
                    posz = z - (D / 2.0 - c13) * Math.Cos(ZSlope);
                }
                else
                {
                    posx = x - (Bf / 2.0 - c12) * Math.Sin(XYSlope) + (D / 2.0 + c11) * Math.Sin(ZSlope) * Math.Cos(XYSlope);
                    posy = y + (Bf / 2.0 - c12) * Math.Cos(XYSlope) + (D / 2.0 + c11) * Math.Sin(ZSlope) * Math.Sin(XYSlope);
                    posz = z - (D / 2.0 + c11) * Math.Cos(ZSlope);
                }

                xOut[i] = posx;
                yOut[i] = posy;
                zOut[i] = posz;
            }

            return true;
        }

        public static bool TryDraw(
            Graphics g,
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double rotateAngleDeg)
        {
            // Without a Graphics object nothing is built or drawn.
            if (g == null)
                return false;
            double[] posx, posy, posz;
            if (!TryBuildCorners(x1, y1, z1, x2, y2, z2, rotateAngleDeg,
                    out posx, out posy, out posz))
                return false;

            var p = new Point[9];
            var distSq = new double[9];
            double eyeX = Myglobals.EyeX, eyeY = Myglobals.EyeY, eyeZ = Myglobals.EyeZ;
            for (int i = 1; i <= 8; i++)
            {
                // Get3DCoordinate leaves its result in AmsDraw.Xint/Yint. Each projection must
                // therefore be read before the next call.
                AmsDraw.Get3DCoordinate(posx[i], posy[i], posz[i]);
                p[i] = new Point(AmsDraw.Xint, AmsDraw.Yint);
                double ex = posx[i] - eyeX, ey = posy[i] - eyeY, ez = posz[i] - eyeZ;
                // The squared distance is negated so that the ascending sort below puts the
                // farthest faces first.
                distSq[i] = -(ex * ex + ey * ey + ez * ez);
            }

            // The first two rows are the end caps and the other four are the long sides. Each row
            // lists four corner indices in order around the face.
            var axialFaces = new[,]
            {
                { 1, 2, 3, 4 }, { 5, 6, 7, 8 },
                { 1, 5, 8, 4 }, { 1, 5, 6, 2 },
                { 2, 6, 7, 3 }, { 4, 8, 7, 3 },
            };
            var order = new int[6];
            var avgDist = new double[6];
            for (int f = 0; f < 6; f++)
            {
                order[f] = f;
                avgDist[f] = (distSq[axialFaces[f, 0]] + distSq[axialFaces[f, 1]]
                    + distSq[axialFaces[f, 2]] + distSq[axialFaces[f, 3]]) * 0.25;
            }

            // Sorting with order as the item array keeps each face index with its distance key.
            Array.Sort(avgDist, order);
            // The fill is semi-transparent (alpha 55), so faces drawn earlier still show through
            // the nearer ones.
            using (var fill = new SolidBrush(Color.FromArgb(55, 60, 180, 90)))
            using (var outline = new Pen(Color.FromArgb(200, 40, 140, 70), 1.25f))
            {
                for (int k = 0; k < 6; k++)
                {
                    int f = order[k];
                    // The first corner is repeated to close the outline.
                    var poly = new[]
                    {
                        p[axialFaces[f, 0]], p[axialFaces[f, 1]],
                        p[axialFaces[f, 2]], p[axialFaces[f, 3]],
                        p[axialFaces[f, 0]],
                    };
                    g.FillPolygon(fill, poly);
                    g.DrawPolygon(outline, poly);
                }
            }

            return true;
        }
    }
}
