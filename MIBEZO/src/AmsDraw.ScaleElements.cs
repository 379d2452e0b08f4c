/*
 * Scales the selected drawing objects about a base point by one factor, in two ways. ScaleElementE
 * changes the stored elevation objects that sit at the selected elevation, then redraws the
 * elevation view and rebuilds its IDs and temp files. ScaleElementDraw applies the same math only
 * to a copy of each selected plan object on the current story and draws that preview onto the plan
 * overlay image. Both methods read the object arrays on the main form through 1-based indices,
 * with counts taken from Myglobals. Every point is mapped with P' = base + (P − base) ×
 * ScaleFactor.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using System.Drawing;
using System.Linq;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Scales every selected elevation object on the selected elevation about (X, Y, Z) and
        /// writes the results back into the main form's arrays. Each object type has its own loop,
        /// and within an object all points are computed before any are stored. A negative
        /// ScaleFactor mirrors positions through the base point, and diameters keep their magnitude
        /// through Math.Abs. The redraw and temp-file rebuild at the end run only if at least one
        /// object matched.
        /// </summary>
        public static void ScaleElementE(double X, double Y, double Z, double ScaleFactor)
        {
            int i, j, ii;
            int change = 0;
            double X1, Y1, Z1;
            double X2, Y2, Z2;
            double angle1, angle2, angle3;
            double d1;
            Form f = MainForm.TryGetMainForm();
            
            
            int itt = 4;
            // The object arrays are 1-based, so indices run from 1 up to the count inclusive and
            // slot 0 is never read. A count of zero skips the loop.
            for (i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                // Only objects whose AtElevation equals the selected elevation number are touched.
                // Objects on other elevations keep their coordinates even when they are selected.
                if (((MainForm)f).LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    // Selected values 1 and 2 both count as selected. The non-short-circuit |
                    // evaluates both comparisons, which has no side effect here.
                    if (((MainForm)f).LineObjectE[i].Selected == 1 | ((MainForm)f).LineObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).LineObjectE[i].X1Real;
                        Y1 = ((MainForm)f).LineObjectE[i].Y1Real;
                        Z1 = ((MainForm)f).LineObjectE[i].Z1Real;
                        X2 = ((MainForm)f).LineObjectE[i].X2Real;
                        Y2 = ((MainForm)f).LineObjectE[i].Y2Real;
                        Z2 = ((MainForm)f).LineObjectE[i].Z2Real;
                        // Scaling about the base point works like this: with X = 10, X1 = 14 and
                        // ScaleFactor 2, X1 becomes 10 + 4 × 2 = 18. With factor −1 it becomes 6,
                        // which mirrors the point through the base.
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        X2 = X + (X2 - X) * ScaleFactor;
                        Y2 = Y + (Y2 - Y) * ScaleFactor;
                        Z2 = Z + (Z2 - Z) * ScaleFactor;
                        
                        ((MainForm)f).LineObjectE[i].X1Real = X1;
                        ((MainForm)f).LineObjectE[i].Y1Real = Y1;
                        ((MainForm)f).LineObjectE[i].Z1Real = Z1;
                        ((MainForm)f).LineObjectE[i].X2Real = X2;
                        ((MainForm)f).LineObjectE[i].Y2Real = Y2;
                        ((MainForm)f).LineObjectE[i].Z2Real = Z2;
                    }
                }
            }
            // Circles scale their centre like a point, and their diameter by the factor alone,
            // because a diameter is a length and not a position.
            for (i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (((MainForm)f).CircleObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).CircleObjectE[i].Selected == 1 | ((MainForm)f).CircleObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).CircleObjectE[i].XReal;
                        Y1 = ((MainForm)f).CircleObjectE[i].YReal;
                        Z1 = ((MainForm)f).CircleObjectE[i].ZReal;
                        d1 = ((MainForm)f).CircleObjectE[i].Diameter;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        // Math.Abs keeps the diameter positive under a mirroring factor. For
                        // example, d1 = 3 with factor −2 gives 6, not −6.
                        d1 = Math.Abs(d1 * ScaleFactor);
                        
                        ((MainForm)f).CircleObjectE[i].XReal = X1;
                        ((MainForm)f).CircleObjectE[i].YReal = Y1;
                        ((MainForm)f).CircleObjectE[i].ZReal = Z1;
                        ((MainForm)f).CircleObjectE[i].Diameter = d1;
                    }
                }
            }
            // Arcs get the same centre and diameter update as circles. Their angles are left as
            // stored, since uniform scaling does not change angles.
            for (i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (((MainForm)f).ArchObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).ArchObjectE[i].Selected == 1 | ((MainForm)f).ArchObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).ArchObjectE[i].XReal;
                        Y1 = ((MainForm)f).ArchObjectE[i].YReal;
                        Z1 = ((MainForm)f).ArchObjectE[i].ZReal;
                        d1 = ((MainForm)f).ArchObjectE[i].Diameter;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        d1 = Math.Abs(d1 * ScaleFactor);
                        
                        ((MainForm)f).ArchObjectE[i].XReal = X1;
                        ((MainForm)f).ArchObjectE[i].YReal = Y1;
                        ((MainForm)f).ArchObjectE[i].ZReal = Z1;
                        ((MainForm)f).ArchObjectE[i].Diameter = d1;
                    }
                }
            }
            // Both ellipse diameters are scaled by the same factor, so the ratio between the axes
            // is kept.
            for (i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (((MainForm)f).EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).EllipseObjectE[i].Selected == 1 | ((MainForm)f).EllipseObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).EllipseObjectE[i].XReal;
                        Y1 = ((MainForm)f).EllipseObjectE[i].YReal;
                        Z1 = ((MainForm)f).EllipseObjectE[i].ZReal;
                        double diameter1 = ((MainForm)f).EllipseObjectE[i].Diameter1;
                        double diameter2 = ((MainForm)f).EllipseObjectE[i].Diameter2;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        diameter1 = Math.Abs(diameter1 * ScaleFactor);
                        diameter2 = Math.Abs(diameter2 * ScaleFactor);
                        
                        
                        ((MainForm)f).EllipseObjectE[i].XReal = X1;
                        ((MainForm)f).EllipseObjectE[i].YReal = Y1;
                        ((MainForm)f).EllipseObjectE[i].ZReal = Z1;
                        ((MainForm)f).EllipseObjectE[i].Diameter1 = diameter1;
                        ((MainForm)f).EllipseObjectE[i].Diameter2 = diameter2;
                    }
                }
            }
            // Arc ellipses are scaled like ellipses, and their angles are then passed on so the
            // arc's derived points can be recomputed.
            for (i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (((MainForm)f).ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).ArchEllipseObjectE[i].Selected == 1 | ((MainForm)f).ArchEllipseObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).ArchEllipseObjectE[i].XReal;
                        Y1 = ((MainForm)f).ArchEllipseObjectE[i].YReal;
                        Z1 = ((MainForm)f).ArchEllipseObjectE[i].ZReal;
                        double diameter1 = ((MainForm)f).ArchEllipseObjectE[i].Diameter1;
                        double diameter2 = ((MainForm)f).ArchEllipseObjectE[i].Diameter2;
                        // The three angles are read only to pass them to
                        // CalculateArchEllipseTwoPointsE. They are not changed, because uniform
                        // scaling preserves them.
                        angle1 = ((MainForm)f).ArchEllipseObjectE[i].RotatedAngle;
                        angle2 = ((MainForm)f).ArchEllipseObjectE[i].Angle1;
                        angle3 = ((MainForm)f).ArchEllipseObjectE[i].Angle2;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        diameter1 = Math.Abs(diameter1 * ScaleFactor);
                        diameter2 = Math.Abs(diameter2 * ScaleFactor);
                        
                        
                        ((MainForm)f).ArchEllipseObjectE[i].XReal = X1;
                        ((MainForm)f).ArchEllipseObjectE[i].YReal = Y1;
                        ((MainForm)f).ArchEllipseObjectE[i].ZReal = Z1;
                        ((MainForm)f).ArchEllipseObjectE[i].Diameter1 = diameter1;
                        ((MainForm)f).ArchEllipseObjectE[i].Diameter2 = diameter2;
                        // This call needs the stored values already updated. It takes radii, so
                        // each diameter is halved: a diameter of 8 passes 4. The arguments go in
                        // the order Angle1, Angle2, then RotatedAngle.
                        CalculateArchEllipseTwoPointsE(i, X1, Y1, Z1, diameter1 / 2, diameter2 / 2, angle2, angle3, angle1);
                    }
                }
            }
            // Regions are polygons whose vertices live in 1-based arrays sized by PointNumbers.
            // Each vertex is scaled on its own.
            for (i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (((MainForm)f).RegionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).RegionObjectE[i].Selected == 1 | ((MainForm)f).RegionObjectE[i].Selected == 2)
                    {
                        change = 1;
                        // The temporary arrays get ii + 1 slots so that 1-based indexing up to ii
                        // fits. With PointNumbers 0 no vertex is read or written.
                        ii = ((MainForm)f).RegionObjectE[i].PointNumbers;
                        double[] X11 = new double[ii + 1];
                        double[] Y11 = new double[ii + 1];
                        double[] Z11 = new double[ii + 1];
                        for (j = 1; j <= ii; j++)
                        {
                            X11[j] = ((MainForm)f).RegionObjectE[i].XReal[j];
                            Y11[j] = ((MainForm)f).RegionObjectE[i].YReal[j];
                            Z11[j] = ((MainForm)f).RegionObjectE[i].ZReal[j];
                            X11[j] = X + (X11[j] - X) * ScaleFactor;
                            Y11[j] = Y + (Y11[j] - Y) * ScaleFactor;
                            Z11[j] = Z + (Z11[j] - Z) * ScaleFactor;
                            
                        }

                        // The scaled vertices are written back in a second pass, once all of them
                        // have been computed from the original values.
                        for (j = 1; j <= ii; j++)
                        {
                            ((MainForm)f).RegionObjectE[i].XReal[j] = X11[j];
                            ((MainForm)f).RegionObjectE[i].YReal[j] = Y11[j];
                            ((MainForm)f).RegionObjectE[i].ZReal[j] = Z11[j];
                        }
                    }
                }
            }
            // Text moves its anchor point like any other point, and its Size is multiplied by the
            // factor.
            for (i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (((MainForm)f).TextObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f).TextObjectE[i].Selected == 1 | ((MainForm)f).TextObjectE[i].Selected == 2)
                    {
                        change = 1;
                        X1 = ((MainForm)f).TextObjectE[i].XReal;
                        Y1 = ((MainForm)f).TextObjectE[i].YReal;
                        Z1 = ((MainForm)f).TextObjectE[i].ZReal;

                        d1 = ((MainForm)f).TextObjectE[i].Size;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        Z1 = Z + (Z1 - Z) * ScaleFactor;
                        d1 = d1 * ScaleFactor;
                        
                        ((MainForm)f).TextObjectE[i].XReal = X1;
                        ((MainForm)f).TextObjectE[i].YReal = Y1;
                        ((MainForm)f).TextObjectE[i].ZReal = Z1;
                        ((MainForm)f).TextObjectE[i].Size = d1;
                    }
                }
            }
            // The change flag keeps a no-op scale, where nothing is selected on this elevation,
            // from triggering a full redraw and file rebuild.
            if (change == 1)
            {
                // The order is fixed: the elevation view is re-rendered first, then IDs are
                // reassigned with SetIDValuesE, then the temp files are rebuilt with
                // MakeTempFilesArchE(true).
                DROWcls drw = new DROWcls();
                drw.Renderelev();
                ((MainForm)f).SetIDValuesE();
                ((MainForm)f).MakeTempFilesArchE(true);
            }
        }

        /// <summary>
        /// Draws a preview of the selected plan objects on the current story as they would look
        /// after scaling about (X, Y). Every object is computed in local variables only, so stored
        /// geometry is not changed. The one black 1-pixel pen draws all outlines.
        /// </summary>
        public static void ScaleElementDraw(double X, double Y, double ScaleFactor)
        {
            int i, j;
            double X1, Y1;
            double X2, Y2;
            double angle1, angle2, angle3;
            double d1;
            Form f = MainForm.TryGetMainForm();
            Graphics g;
            Pen p;
            p = new Pen(Color.Black, 1);
            // All preview strokes go onto the Image of the target that PlanOverlayOr returns for
            // the main form, not onto the control's screen surface.
            g = Graphics.FromImage(ViewRenderTargets.PlanOverlayOr((MainForm)f).Image);
            for (i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                // Plan objects are picked by their stored Z being exactly equal, as a double
                // comparison, to the level value of the selected story. Objects on other stories
                // are not drawn.
                if (((MainForm)f).LineObject[i].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).LineObject[i].Selected == 1 | ((MainForm)f).LineObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).LineObject[i].X1Real;
                        Y1 = ((MainForm)f).LineObject[i].Y1Real;
                        X2 = ((MainForm)f).LineObject[i].X2Real;
                        Y2 = ((MainForm)f).LineObject[i].Y2Real;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        X2 = X + (X2 - X) * ScaleFactor;
                        Y2 = Y + (Y2 - Y) * ScaleFactor;
                        // World coordinates map to pixels as startX + X × Zoom2d and startY − Y ×
                        // Zoom2d. Y is subtracted because screen Y grows downward. For example,
                        // with startX2d 100, Zoom2d 5 and X1 18, the pixel X is 190. The int cast
                        // drops the fraction.
                        int x1Come = (int)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        int y1Come = (int)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        int x2Come = (int)(Myglobals.startX2d + X2 * Myglobals.Zoom2d);
                        int y2Come = (int)(Myglobals.startY2d - Y2 * Myglobals.Zoom2d);
                        g.DrawLine(p, x1Come, y1Come, x2Come, y2Come);
                    }
                }
            }
            // Circles are drawn from their scaled centre and diameter. The diameter is not passed
            // through Math.Abs here.
            for (i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                if (((MainForm)f).CircleObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).CircleObject[i].Selected == 1 | ((MainForm)f).CircleObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).CircleObject[i].XReal;
                        Y1 = ((MainForm)f).CircleObject[i].YReal;
                        d1 = ((MainForm)f).CircleObject[i].Diameter;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        d1 = d1 * ScaleFactor;
                        // DrawEllipse takes a bounding box, so the box's top-left corner is the
                        // centre minus half the pixel diameter. With dCome 20 and centre x 190,
                        // the left edge is at 180.
                        int dCome = (int)(d1 * Myglobals.Zoom2d);
                        int x1Come = (int)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        int y1Come = (int)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        g.DrawEllipse(p, x1Come - dCome / 2, y1Come - dCome / 2, dCome, dCome);
                    }
                }
            }
            // Arcs use float pixel values so that DrawArc keeps fractional positions.
            for (i = 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                if (((MainForm)f).ArchObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).ArchObject[i].Selected == 1 | ((MainForm)f).ArchObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).ArchObject[i].XReal;
                        Y1 = ((MainForm)f).ArchObject[i].YReal;
                        d1 = ((MainForm)f).ArchObject[i].Diameter;
                        angle1 = ((MainForm)f).ArchObject[i].Angle1;
                        angle2 = ((MainForm)f).ArchObject[i].Angle2;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        d1 = d1 * ScaleFactor;
                        float dCome = (float)(d1 * Myglobals.Zoom2d);
                        float xx1Come = (float)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        float yy1Come = (float)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        // The angles are negated because GDI+ measures them clockwise on a Y-down
                        // screen, while the stored world angles assume Y up. Angle1 is the start
                        // angle and Angle2 is the sweep.
                        g.DrawArc(p, xx1Come - dCome / 2, yy1Come - dCome / 2, dCome, dCome, (float)(-angle1),
                            (float)(-angle2));
                    }
                }
            }
            // Ellipses are drawn with a transform, so the rotation is applied about the ellipse's
            // own centre.
            for (i = 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                if (((MainForm)f).EllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).EllipseObject[i].Selected == 1 | ((MainForm)f).EllipseObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).EllipseObject[i].XReal;
                        Y1 = ((MainForm)f).EllipseObject[i].YReal;
                        double diameter1 = ((MainForm)f).EllipseObject[i].Diameter1;
                        double diameter2 = ((MainForm)f).EllipseObject[i].Diameter2;
                        angle1 = ((MainForm)f).EllipseObject[i].RotatedAngle;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        diameter1 = diameter1 * ScaleFactor;
                        diameter2 = diameter2 * ScaleFactor;
                        // Both axes are converted to pixels separately. Diameter1 is the width and
                        // Diameter2 the height before rotation.
                        int dCome = (int)(diameter1 * Myglobals.Zoom2d);
                        int d2Come = (int)(diameter2 * Myglobals.Zoom2d);
                        int xx1Come = (int)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        int yy1Come = (int)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        // Each rotated item starts from the identity transform, so its rotation
                        // and translation do not stack on the previous object's.
                        g.ResetTransform();
                        g.RotateTransform((float)(-angle1));
                        // Because of MatrixOrder.Append, the rotation about the origin happens
                        // first and the translation to the centre second. In the reverse order the
                        // ellipse would swing about the image's top-left corner.
                        g.TranslateTransform(xx1Come, yy1Come, System.Drawing.Drawing2D.MatrixOrder.Append);
                        // The box is centred on the local origin, which the transform then places
                        // at the ellipse's screen centre.
                        g.DrawEllipse(p, -dCome / 2, -d2Come / 2, dCome, d2Come);
                    }
                }
            }

            // Arc ellipses combine the ellipse transform with DrawArc. RotatedAngle turns the
            // whole shape, and Angle1 and Angle2 give the start and sweep within it.
            for (i = 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                if (((MainForm)f).ArchEllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).ArchEllipseObject[i].Selected == 1 | ((MainForm)f).ArchEllipseObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).ArchEllipseObject[i].XReal;
                        Y1 = ((MainForm)f).ArchEllipseObject[i].YReal;
                        double diameter1 = ((MainForm)f).ArchEllipseObject[i].Diameter1;
                        double diameter2 = ((MainForm)f).ArchEllipseObject[i].Diameter2;
                        angle1 = ((MainForm)f).ArchEllipseObject[i].RotatedAngle;
                        angle2 = ((MainForm)f).ArchEllipseObject[i].Angle1;
                        angle3 = ((MainForm)f).ArchEllipseObject[i].Angle2;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        diameter1 = diameter1 * ScaleFactor;
                        diameter2 = diameter2 * ScaleFactor;
                        float xx1Come = (float)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        float yy1Come = (float)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        float dCome = (float)(diameter1 * Myglobals.Zoom2d);
                        float d2Come = (float)(diameter2 * Myglobals.Zoom2d);
                        // The transform left over from an earlier object is cleared here. Lines,
                        // circles and arcs drawn after a rotated item in the next call
                        // would still use the stale transform until something resets it.
                        g.ResetTransform();
                        g.RotateTransform(-(float)angle1);
                        g.TranslateTransform(xx1Come, yy1Come, System.Drawing.Drawing2D.MatrixOrder.Append);
                        // The arc's angles are negated for the same Y-flip reason as plain arcs,
                        // and they are measured in the rotated local frame.
                        g.DrawArc(p, -dCome / 2, -d2Come / 2, (float)(dCome), (float)(d2Come), (float)(-angle2),
                            (float)(-angle3));
                    }
                }
            }
            // Regions are drawn as a translucent filled polygon with a black outline.
            for (i = 1; i <= Myglobals.RegionObjectNumber; i++)
            {
                // A region's story is judged by its first vertex's Z only.
                if (((MainForm)f).RegionObject[i].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).RegionObject[i].Selected == 1 | ((MainForm)f).RegionObject[i].Selected == 2)
                    {
                        // The transform is cleared so the polygon's vertices are taken as plain
                        // screen pixels.
                        g.ResetTransform();
                        int ii = ((MainForm)f).RegionObject[i].PointNumbers;
                        double[] X11 = new double[ii + 1];
                        double[] Y11 = new double[ii + 1];
                        // The array has ii + 2 slots. Slot 0 stays at (0, 0) and is skipped
                        // when filling. Slot ii
                        // + 1 repeats the first vertex.
                        Point[] POINT = new Point[ii+2];
                        for (j = 1; j <= ii; j++)
                        {
                            X11[j] = ((MainForm)f).RegionObject[i].XReal[j];
                            Y11[j] = ((MainForm)f).RegionObject[i].YReal[j];
                            X11[j] = X + (X11[j] - X) * ScaleFactor;
                            Y11[j] = Y + (Y11[j] - Y) * ScaleFactor;
                        }
                        for (j = 1; j <= ii; j++)
                        {
                            POINT[j].X = (int)(Myglobals.startX2d + X11[j] * Myglobals.Zoom2d);
                            POINT[j].Y = (int)(Myglobals.startY2d - Y11[j] * Myglobals.Zoom2d);
                        }
                        POINT[ii+1].X = POINT[1].X;
                        POINT[ii+1].Y = POINT[1].Y;
            
                        
                        // An alpha of 100 out of 255 lets lines already on the overlay show
                        // through the light-grey fill.
                        int transparancy = 100;
                        System.Drawing.Brush brush = new System.Drawing.SolidBrush
                            (System.Drawing.Color.FromArgb(transparancy, Color.FromName("LightGray")));
                        // Skip(1) drops the unused slot 0. Without it the fill would include a
                        // spike to the image corner at (0, 0). The remaining points include the
                        // repeated first vertex, which closes the shape.
                        g.FillPolygon(brush,POINT.Skip(1).ToArray());
                        // The outline is drawn edge by edge from vertex k to k + 1. The last edge
                        // wraps back to vertex 1, so it does not depend on slot ii + 1.
                        for (int k = 1; k <= ii; k++)
                        {
                            if (k == ii)
                            {
                                g.DrawLine(p, POINT[k].X,POINT[k].Y,POINT[1].X,POINT[1].Y);
                            }
                            else
                            {
                                g.DrawLine(p, POINT[k].X,POINT[k].Y,POINT[k+1].X,POINT[k+1].Y);
                            }
                        }
                    }
                }
            }
            // Text is previewed at its scaled anchor, with the font sized in pixels from the
            // zoomed and scaled text size.
            for (i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                if (((MainForm)f).TextObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f).TextObject[i].Selected == 1 | ((MainForm)f).TextObject[i].Selected == 2)
                    {
                        X1 = ((MainForm)f).TextObject[i].XReal;
                        Y1 = ((MainForm)f).TextObject[i].YReal;
                        string text = ((MainForm)f).TextObject[i].Val;
                        double angle =((MainForm)f).TextObject[i].RotatedAngle;
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;




                        // The brush colour is looked up by name from the text object's Color
                        // string.
                        System.Drawing.SolidBrush brush = new SolidBrush(Color.FromName(((MainForm)f).TextObject[i].Color));
                        // The pixel font size is Size × Zoom2d × ScaleFactor. For example, size 2
                        // at zoom 5 with factor 1.5 gives 15 pixels.
                        float fontSize = (float)(((MainForm)f).TextObject[i].Size * Myglobals.Zoom2d);
                        fontSize = (float)(fontSize * ScaleFactor);
                        Font drawFont = new Font(((MainForm)f).TextObject[i].FontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                        
                        float x1Come = (float)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
                        float y1Come = (float)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
                        // Clearing, then rotating, then appending the translation turns the text
                        // about its own anchor rather than about the image origin.
                        g.ResetTransform();
                        g.RotateTransform((float)(-angle));
                        g.TranslateTransform(x1Come,y1Come, System.Drawing.Drawing2D.MatrixOrder.Append);
                        // Drawing at (0, 0) in the transformed frame puts the text's layout
                        // origin, its top-left, on the scaled anchor point.
                        g.DrawString(text, drawFont, brush,0, 0);
                    }
                }
            }
        }
    }
}
