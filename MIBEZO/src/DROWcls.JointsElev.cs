/*
 * Draws joint markings onto the elevation image for the current elevation plane. It first marks
 * the JointSEC entries, then, for each model joint that passes the visibility and plane tests,
 * draws its label, a selection or plain cross, load component arrows, the spring name, mass
 * arrows, and spring or restraint glyphs. A point is kept only when |VarA*x + VarB*y + VarC*z +
 * VarD| is within Myglobals.ElevationTollerance, computed from model coordinates; drawing then
 * uses the stored elevation screen positions. Global display flags decide which layers appear.
 * Diagram mode 3 turns off selection highlighting, loads, springs, masses and supports. Mode 2
 * skips spring and restraint glyphs and labels joints that have a support glyph in blue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        public void DrawJointelev()
        {
            // The four plane coefficients are copied into locals once. Both loops below test every
            // point against these same values, so a change to VarA..VarD during drawing does not
            // affect this pass.
            var varA = VarA;
            var varB = VarB;
            var varC = VarC;
            var varD = VarD;
            // These are shared scratch coordinates for every line, arc and label below. Each glyph
            // assigns the coordinates it uses from the joint's display position before drawing, so
            // nothing depends on values left over from an earlier joint.
            float Startxx = 0f;
            var Startyy = 0f;
            var Endxx = 0f;
            var Endyy = 0f;
            // Rdius is the step length, in pixels, of the screen-aligned spring zigzags in the
            // fallback branch. Each zigzag takes five steps plus an end tick, so it reaches 25
            // pixels from the joint for the value 5.
            float Rdius = 5f;
            // g draws directly into the image of the elevation render target chosen by
            // ViewRenderTargets.ElevBaseOr(F). It is disposed as the very last step, so all
            // drawing in this method must happen before that call.
            var g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            // This 2-pixel red pen is used only for the JointSEC crosses in the first loop; the
            // variable is later reassigned to other pens.
            var eraser = new Pen(Color.Red, 2f);
            // pen is the 1-pixel black pen shared by plain joint crosses, mass arrows, fallback
            // springs and fallback restraint glyphs. pen2 is the 2-pixel green pen for selected
            // joints.
            var pen = new Pen(Color.Black, 1f);
            var pen2 = new Pen(Color.Green, 2f);
            // The font size is given in GraphicsUnit.Pixel, so labels are drawn at
            // Myglobals.TheFontSize pixels on the image rather than in points.
            var font = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            // Despite its name, point is the black brush used to fill label text.
            var point = new SolidBrush(Color.Black);
            // Anti-aliased text rendering applies to every DrawString call that follows on g.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // The JointSEC markers are drawn only when Show is exactly 1; any other value skips
            // this first loop entirely.
            if (JointSEC.Show == 1)
            {
                // JointSEC arrays are read from index 1 up to Number inclusive, so index 0 is
                // never touched and each array needs at least Number+1 entries.
                for (int jj = 1; jj <= JointSEC.Number; jj++)
                {
                    // old_point is reset for every entry and becomes 1 only when the entry passes
                    // the plane test.
                    int old_point = 0;
                    // Each coordinate is weighted by its plane coefficient, and the three products
                    // are summed before D is added in the test below.
                    double xhh = varA * JointSEC.XReal[jj];
                    var yhh = varB * JointSEC.YReal[jj];
                    var zhh = varC * JointSEC.ZReal[jj];
                    var zb = xhh + yhh + zhh;
                    // Worked example: with A=0, B=1, C=0, D=-3 and a tolerance of 0.01, a point
                    // with y=3.005 gives |3.005-3| = 0.005 and is drawn, while y=3.02 gives 0.02
                    // and is skipped.
                    if (System.Math.Abs(zb + varD) <= Myglobals.ElevationTollerance)
                        old_point = 1;

                    if (old_point == 1)
                    {
                        // The red marker is an X with arms reaching 4 pixels from the stored
                        // elevation position. The first diagonal runs from top-left to
                        // bottom-right.
                        Startxx = JointSEC.Xelev[jj] - 4f;
                        Startyy = JointSEC.Yelev[jj] - 4f;
                        Endxx = JointSEC.Xelev[jj] + 4f;
                        Endyy = JointSEC.Yelev[jj] + 4f;
                        g.DrawLine(eraser, Startxx, Startyy, Endxx, Endyy);
                        // The second diagonal runs from top-right to bottom-left, completing the
                        // cross.
                        Startxx = JointSEC.Xelev[jj] + 4f;
                        Startyy = JointSEC.Yelev[jj] - 4f;
                        Endxx = JointSEC.Xelev[jj] - 4f;
                        Endyy = JointSEC.Yelev[jj] + 4f;
                        g.DrawLine(eraser, Startxx, Startyy, Endxx, Endyy);
                    }
                }
            }

            // eraser is reassigned before the joint loop. Inside the loop it is replaced again by
            // a dark cyan pen before being passed to the load drawing calls.
            eraser = new Pen(Color.Blue, 1f);
            // Joints are numbered from 1 to GetJointCount() inclusive, and the count is re-read on
            // every pass through the loop condition.
            for (int ii = 1; ii <= StructuralModelAnalysisBridge.GetJointCount(); ii++)
            {
                // Only joints whose GetVisible value is 0 are processed; any other value skips
                // every layer for that joint.
                if (StructuralModelAnalysisBridge.GetVisible(ii) == 0)
                {
                    // This is the same plane test as for the JointSEC entries, but on model
                    // coordinates from StructuralModelAnalysisBridge. Everything drawn below uses
                    // GetDisplayElevX/Y instead.
                    int old_point = 0;
                    var xh = varA * StructuralModelAnalysisBridge.GetX(ii);
                    var yh = varB * StructuralModelAnalysisBridge.GetY(ii);
                    var zh = varC * StructuralModelAnalysisBridge.GetZ(ii);
                    var z = xh + yh + zh;
                    if (System.Math.Abs(z + varD) <= Myglobals.ElevationTollerance)
                        old_point = 1;

                    if (old_point == 1)
                    {
                        // The label choice is exclusive. In diagram mode 2, a joint for which
                        // JointHasSupportGlyph is true is numbered in blue. Every other joint gets
                        // a black number only when Joint.UniqueNamesJshow is 1. The text is the
                        // joint index, placed 15 pixels up and left of the joint.
                        if (Myglobals.DrawDiagram == 2 && GlRestraints.JointHasSupportGlyph(ii))
                        {
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                            // The blue label uses the static Brushes.Blue instead of the black
                            // point brush.
                            g.DrawString(ii.ToString(), font, Brushes.Blue, Startxx - 15f, Startyy - 15f);
                        }
                        else if (Joint.UniqueNamesJshow == 1)
                        {
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                            g.DrawString(ii.ToString(), font, point, Startxx - 15f, Startyy - 15f);
                        }
                        // A joint with GetSelected equal to 1 gets a green 2-pixel X with 5-pixel
                        // arms, one pixel longer than the plain cross, unless DrawDiagram is 3.
                        if (StructuralModelAnalysisBridge.GetSelected(ii) == 1 && Myglobals.DrawDiagram != 3)
                        {
                            // pen_point refers to the existing green pen2; no new pen is created
                            // here.
                            var pen_point = pen2;
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 5f;
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 5f;
                            Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 5f;
                            Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 5f;
                            g.DrawLine(pen_point, Startxx, Startyy, Endxx, Endyy);
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 5f;
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 5f;
                            Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 5f;
                            Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 5f;
                            g.DrawLine(pen_point, Startxx, Startyy, Endxx, Endyy);
                        }

                        // This condition is the exact complement of the selection test above,
                        // combined with ShowJoints == 1. A joint therefore gets either the green
                        // selection X or, when joints are shown, the black 4-pixel X, never both.
                        // The non-short-circuit & evaluates both operands.
                        if ((StructuralModelAnalysisBridge.GetSelected(ii) != 1 || Myglobals.DrawDiagram == 3) & Myglobals.ShowJoints == 1)
                        {
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 4f;
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 4f;
                            Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 4f;
                            Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 4f;
                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 4f;
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 4f;
                            Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 4f;
                            Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 4f;
                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                        }
                        // A GetSelected value of 5 also fails the == 1 test, so the black X above
                        // may already be present. The red square with a black border is then
                        // painted over its centre.
                        if (StructuralModelAnalysisBridge.GetSelected(ii) == 5 && Myglobals.DrawDiagram != 3)
                        {
                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                            Color GColore3;
                            GColore3 = Color.FromName("Red");
                            // A new brush and pen are created for every joint that reaches this
                            // branch.
                            Brush Brushe3 = new SolidBrush(GColore3);
                            var Pince3 = new Pen(Color.Black, 1f);
                            var h1 = 6;
                            // h1 / 2 is integer division giving 3, so the 6-pixel square spans
                            // from 3 pixels left of and above the joint to 3 pixels right of and
                            // below it. The border is drawn after the fill so it stays visible.
                            g.FillRectangle(Brushe3, Startxx - h1 / 2, Startyy - h1 / 2, h1, h1);
                            g.DrawRectangle(Pince3, Startxx - h1 / 2, Startyy - h1 / 2, h1, h1);
                        }
                        // Load arrows require Joint.ShowPower to be 1, TahreekMaskatelev to be
                        // exactly 0 and a diagram mode other than 3. Because & is used, all three
                        // operands are evaluated.
                        if (Joint.ShowPower == 1 & Myglobals.TahreekMaskatelev == 0d & Myglobals.DrawDiagram != 3)
                        {
                            eraser = new Pen(Color.DarkCyan, 1f);
                            // The load pattern is captured once per joint, so all six components
                            // below are read for the same pattern.
                            var pPat = Myglobals.SelectedLoadPatterntoShow;
                            var px = StructuralModelAnalysisBridge.GetX(ii);
                            var py = StructuralModelAnalysisBridge.GetY(ii);
                            var pz = StructuralModelAnalysisBridge.GetZ(ii);
                            // getElevationPoint returns its result through the shared fields
                            // AmsDraw.Xdouble and AmsDraw.Ydouble. Those fields must be read
                            // immediately, before any other projection overwrites them.
                            AmsDraw.getElevationPoint(px, py, pz);
                            // The projected point is cast to float for GDI+ and becomes the anchor
                            // passed to every component call. The model coordinates px, py, pz are
                            // passed alongside it.
                            float xE = (float)AmsDraw.Xdouble, yE = (float)AmsDraw.Ydouble;
                            double ax1, ay1, az1, ax2, ay2, az2, ax3, ay3, az3;
                            // ResolveJointLoadDrawAxes fills three direction vectors for this
                            // joint and pattern. The calls below pair axis 1 with the X force and
                            // XX moment, axis 2 with Y and YY, and axis 3 with Z and ZZ.
                            ResolveJointLoadDrawAxes(ii, pPat, out ax1, out ay1, out az1, out ax2, out ay2, out az2, out ax3, out ay3, out az3);
                            // A load coordinate system value of 1 selects the local label texts
                            // ("P LX", "M LXX" and so on); any other value selects the global G
                            // texts. Only the label text depends on this flag.
                            bool local = StructuralModelAnalysisBridge.GetLoadCoordinateSystem(ii, pPat) == 1;
                            // The six calls differ only in axis vector, component value and label
                            // text. Forces use the P prefix and moments the M prefix, and every
                            // call passes the same PowerScaleElev value.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax1,
                                ay1,
                                az1,
                                StructuralModelAnalysisBridge.GetPowerX(ii, pPat),
                                PowerScaleElev,
                                local ? "P LX" : "P GX");
                            // The Y force uses the second axis vector.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax2,
                                ay2,
                                az2,
                                StructuralModelAnalysisBridge.GetPowerY(ii, pPat),
                                PowerScaleElev,
                                local ? "P LY" : "P GY");
                            // The Z force uses the third axis vector.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax3,
                                ay3,
                                az3,
                                StructuralModelAnalysisBridge.GetPowerZ(ii, pPat),
                                PowerScaleElev,
                                local ? "P LZ" : "P GZ");
                            // Moments reuse the same three axis vectors as the forces; only the
                            // value and the label text change.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax1,
                                ay1,
                                az1,
                                StructuralModelAnalysisBridge.GetMomentXx(ii, pPat),
                                PowerScaleElev,
                                local ? "M LXX" : "M GXX");
                            // The YY moment is paired with axis 2, matching the Y force.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax2,
                                ay2,
                                az2,
                                StructuralModelAnalysisBridge.GetMomentYy(ii, pPat),
                                PowerScaleElev,
                                local ? "M LYY" : "M GYY");
                            // The ZZ moment is paired with axis 3, matching the Z force.
                            DrawGdiJointLoadComponentElev(
                                g,
                                eraser,
                                font,
                                point,
                                xE,
                                yE,
                                px,
                                py,
                                pz,
                                ax3,
                                ay3,
                                az3,
                                StructuralModelAnalysisBridge.GetMomentZz(ii, pPat),
                                PowerScaleElev,
                                local ? "M LZZ" : "M GZZ");
                        }

                        // Spring names, mass arrows and support glyphs share this gate:
                        // TahreekMaskatelev must be exactly 0 and the diagram mode must not be 3.
                        if (Myglobals.TahreekMaskatelev == 0d & Myglobals.DrawDiagram != 3)
                        {
                            // With ShowSpring set to 1, a joint whose spring index is non-zero is
                            // labelled with the name of its spring row.
                            if (Joint.ShowSpring == 1)
                            {
                                if (StructuralModelAnalysisBridge.GetSpringIndex(ii) != 0)
                                {
                                    var springR = StructuralModelAnalysisBridge.GetSpringIndex(ii);
                                    // EnsurePointSpring is given the joint's spring index and
                                    // returns the row whose Name is printed here.
                                    var springRow = SpringStoreAccess.EnsurePointSpring(springR);
                                    double sx = springRow.TranslationX, sy = springRow.TranslationY, sz = springRow.TranslationZ;
                                    double srx = springRow.RotationX, sry = springRow.RotationY, srz = springRow.RotationZ;
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    // The spring name starts at the joint's x position, 15 pixels
                                    // above it.
                                    g.DrawString(springRow.Name, font, point, Startxx, Startyy - 15f);
                                }
                            }
                            // Mass arrows: GetMassNode(ii, k) is read for k = 1 to 5, and each
                            // non-zero value draws its own 24-pixel arrow with the value printed
                            // near the tip. Component 1 points right, 3 and 4 point left, 2 points
                            // up and 5 points down.
                            if (Joint.ShowMass == 1)
                            {
                                // A value of exactly 0 means no arrow; any other value, including
                                // a negative one, draws an arrow.
                                if (StructuralModelAnalysisBridge.GetMassNode(ii, 1) != 0d)
                                {
                                    // For a joint at (100, 50), component 1 runs its shaft to the
                                    // tip at (124, 50). The two head lines go from the tip to
                                    // (116, 46) and (116, 54), and the label starts at (124, 35).
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    Endxx = Startxx + 24f;
                                    Endyy = Startyy;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Startxx = Endxx;
                                    Startyy = Endyy;
                                    Endxx = Startxx - 8f;
                                    Endyy = Startyy - 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx - 8f;
                                    Endyy = Startyy + 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    g.DrawString(StructuralModelAnalysisBridge.GetMassNode(ii, 1).ToString(), font, point, Startxx, Startyy - 15f);
                                }
                                // zoz records whether component 3 drew a label at the left tip.
                                // When it did, component 4 raises its label to 30 pixels above the
                                // tip instead of 15, so the two values do not overlap.
                                var zoz = 1;
                                if (StructuralModelAnalysisBridge.GetMassNode(ii, 3) != 0d)
                                {
                                    zoz = 2;
                                    // The left arrow for component 3 has a four-line head fanning
                                    // from the tip to points 8 pixels back and 4 or 2 pixels up or
                                    // down. This distinguishes it from the two-line head of
                                    // component 1.
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    Endxx = Startxx - 24f;
                                    Endyy = Startyy;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Startxx = Endxx;
                                    Startyy = Endyy;
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy - 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy - 2f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy + 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy + 2f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    g.DrawString(StructuralModelAnalysisBridge.GetMassNode(ii, 3).ToString(), font, point,
                                        Startxx, Startyy - 15f);
                                }

                                // Component 4 draws the same left arrow with four head lines as
                                // component 3. Only its label height differs: 15 * zoz gives 15
                                // pixels when component 3 was zero and 30 when it was drawn.
                                if (StructuralModelAnalysisBridge.GetMassNode(ii, 4) != 0d)
                                {
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    Endxx = Startxx - 24f;
                                    Endyy = Startyy;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Startxx = Endxx;
                                    Startyy = Endyy;
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy - 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy - 2f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy + 4f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 8f;
                                    Endyy = Startyy + 2f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);

                                    g.DrawString(StructuralModelAnalysisBridge.GetMassNode(ii, 4).ToString(), font, point,
                                        Startxx, Startyy - 15 * zoz);
                                }

                                // Component 2 points up. Screen y grows downward, so the tip is 24
                                // pixels above the joint, and the head lines reach 4 pixels to
                                // each side and 8 pixels back down.
                                if (StructuralModelAnalysisBridge.GetMassNode(ii, 2) != 0d)
                                {
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    Endxx = Startxx;
                                    Endyy = Startyy - 24f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Startxx = Endxx;
                                    Startyy = Endyy;
                                    Endxx = Startxx - 4f;
                                    Endyy = Startyy + 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 4f;
                                    Endyy = Startyy + 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    // The label goes 15 pixels above the tip, which is 39 pixels
                                    // above the joint.
                                    g.DrawString(StructuralModelAnalysisBridge.GetMassNode(ii, 2).ToString(), font, point,
                                        Startxx, Startyy - 15f);
                                }

                                // Component 5 points down to a tip 24 pixels below the joint, with
                                // a four-line head spreading 4 and 2 pixels to each side and 8
                                // pixels back up. Its label sits 15 pixels above the tip, 9 pixels
                                // below the joint.
                                if (StructuralModelAnalysisBridge.GetMassNode(ii, 5) != 0d)
                                {
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    Endxx = Startxx;
                                    Endyy = Startyy + 24f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Startxx = Endxx;
                                    Startyy = Endyy;
                                    Endxx = Startxx - 4f;
                                    Endyy = Startyy - 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx - 2f;
                                    Endyy = Startyy - 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 4f;
                                    Endyy = Startyy - 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    Endxx = Startxx + 2f;
                                    Endyy = Startyy - 8f;
                                    g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    g.DrawString(StructuralModelAnalysisBridge.GetMassNode(ii, 5).ToString(), font, point,
                                        Startxx, Startyy - 15f);
                                }
                            }
                            // Spring and restraint glyphs are skipped in diagram mode 2, where
                            // joints with a support glyph get a blue label instead. The spring is
                            // tried first, and restraint glyphs are drawn only when no spring was
                            // handled in local orientation.
                            if (Joint.DrawRestrainsandSprings == 1 && Myglobals.DrawDiagram != 2)
                            {
                                // springDrawnLocal stays false when the joint has no spring or
                                // when its local orientation cannot be resolved. That is what lets
                                // the restraint glyphs below be drawn in those cases.
                                bool springDrawnLocal = false;
                                if (StructuralModelAnalysisBridge.GetSpringIndex(ii) != 0)
                                {
                                    var springR = StructuralModelAnalysisBridge.GetSpringIndex(ii);
                                    var springRow = SpringStoreAccess.EnsurePointSpring(springR);
                                    // The six spring components are only tested for being
                                    // non-zero. Their magnitudes do not affect the size of any
                                    // glyph.
                                    double sx = springRow.TranslationX, sy = springRow.TranslationY, sz = springRow.TranslationZ;
                                    double srx = springRow.RotationX, sry = springRow.RotationY, srz = springRow.RotationZ;
                                    Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                    Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                    // TryResolveElevSupportLocalOrient provides three axis vectors
                                    // (la, lb, lc) and a further triple cux, cuy, cuz for the
                                    // joint. On success the springs are drawn with
                                    // DrawElevSpringZigZagLocal; on failure the screen-aligned
                                    // zigzags in the else branch are used.
                                    bool supLocalValid = TryResolveElevSupportLocalOrient(
                                        ii,
                                        out double lax,
                                        out double lay,
                                        out double laz,
                                        out double lbx,
                                        out double lby,
                                        out double lbz,
                                        out double lcx,
                                        out double lcy,
                                        out double lcz,
                                        out double cux,
                                        out double cuy,
                                        out double cuz);
                                    // Once the orientation resolves, restraint glyphs are skipped
                                    // for this joint, even if every spring component is zero and
                                    // nothing is drawn here.
                                    if (supLocalValid)
                                    {
                                        springDrawnLocal = true;
                                        // The last three arguments choose a direction in local
                                        // axis terms. Each translational component uses the
                                        // negative direction of its axis and the matching
                                        // rotational component the positive one, so the two point
                                        // opposite ways. The order of calls is X, RX, Y, RY, Z,
                                        // RZ.
                                        if (sx != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                -1.0,
                                                0.0,
                                                0.0);

                                        // The RX spring uses +1 on the first local axis, opposite
                                        // to the X translation spring.
                                        if (srx != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                1.0,
                                                0.0,
                                                0.0);

                                        // The Y translation spring uses -1 on the second local
                                        // axis.
                                        if (sy != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                0.0,
                                                -1.0,
                                                0.0);

                                        // The RY spring uses +1 on the second local axis.
                                        if (sry != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                0.0,
                                                1.0,
                                                0.0);

                                        // The Z translation spring uses -1 on the third local
                                        // axis.
                                        if (sz != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                0.0,
                                                0.0,
                                                -1.0);

                                        // The RZ spring uses +1 on the third local axis.
                                        if (srz != 0.0)
                                            DrawElevSpringZigZagLocal(
                                                g,
                                                pen,
                                                lax,
                                                lay,
                                                laz,
                                                lbx,
                                                lby,
                                                lbz,
                                                lcx,
                                                lcy,
                                                lcz,
                                                cux,
                                                cuy,
                                                cuz,
                                                0.0,
                                                0.0,
                                                1.0);
                                    }
                                    else
                                    {
                                        // In the fallback without local orientation, zigzags are
                                        // aligned to the screen. The X and Y translations share
                                        // one glyph drawn to the left of the joint, so either
                                        // being non-zero draws it once.
                                        if (sx != 0d || sy != 0d)
                                        {
                                            // With Rdius = 5 and a joint at (x, y), the path goes
                                            // through (x-5, y), (x-10, y-5), (x-15, y+5), (x-20,
                                            // y) and (x-25, y). It ends with a vertical tick at
                                            // x-25 from y-5 to y+5.
                                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy + 2 * Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            // Both ends of the tick are derived from the previous
                                            // end point (x-25, y), so the tick is centred on the
                                            // zigzag's axis.
                                            Startyy = Endyy - Rdius;
                                            Endxx = Startxx;
                                            Endyy = Endyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        }

                                        // Rotational stiffness about X or Y shares one glyph that
                                        // mirrors the translational zigzag to the right. It ends
                                        // at (x+25, y) with the same vertical tick from y-5 to
                                        // y+5.
                                        if (srx != 0d || sry != 0d)
                                        {
                                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                            Endxx = Startxx + Rdius;
                                            Endyy = Startyy;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx + Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx + Rdius;
                                            Endyy = Startyy + 2 * Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx + Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            {
                                                // The inner block only computes the next end point,
                                                // Rdius to the right on the same row; w and hh exist
                                                // only inside it.
                                                float w = Startxx + Rdius;
                                                float hh = Startyy;
                                                Endxx = w;
                                                Endyy = hh;
                                            }
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy - Rdius;
                                            Endxx = Startxx;
                                            Endyy = Endyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        }

                                        // A Z translation spring is drawn downward through (x,
                                        // y+5), (x-5, y+10), (x+5, y+15), (x, y+20) and (x, y+25).
                                        // It ends with a horizontal bar from x-5 to x+5 at y+25.
                                        if (sz != 0d)
                                        {
                                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                            Endxx = Startxx;
                                            Endyy = Startyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx + 2 * Rdius;
                                            Endyy = Startyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx;
                                            Endyy = Startyy + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            // The bar's endpoints come from the previous end point
                                            // widened by Rdius on each side, so the bar is centred
                                            // under the zigzag.
                                            Startxx = Endxx - Rdius;
                                            Startyy = Endyy;
                                            Endxx = Endxx + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        }

                                        // A Z rotation spring mirrors the Z translation upward,
                                        // since screen y decreases upward. It ends in a horizontal
                                        // bar 25 pixels above the joint.
                                        if (srz != 0d)
                                        {
                                            Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                            Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                            Endxx = Startxx;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx + 2 * Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx - Rdius;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx;
                                            Startyy = Endyy;
                                            Endxx = Startxx;
                                            Endyy = Startyy - Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                            Startxx = Endxx - Rdius;
                                            Startyy = Endyy;
                                            Endxx = Endxx + Rdius;
                                            g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        }
                                    }
                                }

                                if (!springDrawnLocal)
                                {
                                    // The six flags are read once here for the local-glyph test.
                                    // Later branches compare each flag with 1 or 0 by calling the
                                    // getters again.
                                    int jrx = StructuralModelAnalysisBridge.GetFixX(ii),
                                        jry = StructuralModelAnalysisBridge.GetFixY(ii),
                                        jrz = StructuralModelAnalysisBridge.GetFixZ(ii),
                                        jrxrx = StructuralModelAnalysisBridge.GetFixRx(ii),
                                        jrxry = StructuralModelAnalysisBridge.GetFixRy(ii),
                                        jrxrz = StructuralModelAnalysisBridge.GetFixRz(ii);
                                    // hasSupport is true when any flag equals 1. When it is false,
                                    // none of the branches below can match, because each one
                                    // requires at least one flag equal to 1, so nothing is drawn.
                                    bool hasSupport = jrx == 1 || jry == 1 || jrz == 1 || jrxrx == 1 || jrxry == 1 ||
                                                      jrxrz == 1;
                                    // The local glyph takes priority. Because && short-circuits,
                                    // the orientation is resolved only for joints with a support,
                                    // and the screen-aligned patterns below are used when that
                                    // resolution fails.
                                    if (hasSupport
                                        && TryResolveElevSupportLocalOrient(
                                            ii,
                                            out double lax,
                                            out double lay,
                                            out double laz,
                                            out double lbx,
                                            out double lby,
                                            out double lbz,
                                            out double lcx,
                                            out double lcy,
                                            out double lcz,
                                            out double cux,
                                            out double cuy,
                                            out double cuz))
                                    {
                                        // DrawElevSupportGlyphLocal receives the joint index, all
                                        // six flag values and the resolved vectors.
                                        DrawElevSupportGlyphLocal(
                                            g,
                                            pen,
                                            ii,
                                            jrx,
                                            jry,
                                            jrz,
                                            jrxrx,
                                            jrxry,
                                            jrxrz,
                                            lax,
                                            lay,
                                            laz,
                                            lbx,
                                            lby,
                                            lbz,
                                            lcx,
                                            lcy,
                                            lcz,
                                            cux,
                                            cuy,
                                            cuz);
                                    }
                                    else if (StructuralModelAnalysisBridge.GetFixX(ii) == 1 & StructuralModelAnalysisBridge.GetFixY(ii) == 1 &
                                        StructuralModelAnalysisBridge.GetFixZ(ii) == 1 & StructuralModelAnalysisBridge.GetFixRx(ii) == 1 &
                                             StructuralModelAnalysisBridge.GetFixRy(ii) == 1 & StructuralModelAnalysisBridge.GetFixRz(ii) == 1)
                                    {
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 6f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 6f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 6f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 6f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 6f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 6f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 6f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 6f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    }
                                    else if (StructuralModelAnalysisBridge.GetFixX(ii) == 0 & StructuralModelAnalysisBridge.GetFixY(ii) == 0 &
                                             StructuralModelAnalysisBridge.GetFixZ(ii) == 0 &
                                             (StructuralModelAnalysisBridge.GetFixRx(ii) == 1 ||
                                              StructuralModelAnalysisBridge.GetFixRy(ii) == 1))
                                    {
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 4f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 4f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 8f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 8f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 6f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    }
                                    else if (StructuralModelAnalysisBridge.GetFixX(ii) == 1 & StructuralModelAnalysisBridge.GetFixY(ii) == 1 &
                                             StructuralModelAnalysisBridge.GetFixZ(ii) == 1 & StructuralModelAnalysisBridge.GetFixRx(ii) == 0 &
                                             StructuralModelAnalysisBridge.GetFixRy(ii) == 0)
                                    {
                                        // X, Y and Z equal 1 while RX and RY equal 0, with RZ not
                                        // checked: a triangle with its apex 2 pixels below the
                                        // joint and corners at (x-8, y+8) and (x+8, y+8), joined
                                        // by a base, plus a stem from the joint to the base.
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 8f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 8f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 2f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 8f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 8f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 8f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 8f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 8f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 8f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 8f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    }
                                    else if (StructuralModelAnalysisBridge.GetFixX(ii) == 0 & StructuralModelAnalysisBridge.GetFixY(ii) == 0 &
                                             StructuralModelAnalysisBridge.GetFixZ(ii) == 1 & StructuralModelAnalysisBridge.GetFixRx(ii) == 0 &
                                             StructuralModelAnalysisBridge.GetFixRy(ii) == 0 && StructuralModelAnalysisBridge.GetFixRz(ii) == 0)
                                    {
                                        // Only Z equals 1 and the other five flags equal 0: a
                                        // circle of diameter 12 whose top touches the joint.
                                        // DrawArc starts at 50 degrees and sweeps -280, leaving an
                                        // 80-degree gap centred on 90 degrees. GDI+ measures
                                        // angles clockwise, so that gap is at the bottom. A
                                        // 16-pixel base line is drawn at y+11.
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii);
                                        var Rad2 = 12f;
                                        float Beta2 = -50f;
                                        float Gamma2 = 280f;
                                        g.DrawArc(pen, Endxx - Rad2 / 2f, Endyy, Rad2, Rad2, -Beta2, -Gamma2);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 8f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 11f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 8f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 11f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    }
                                    else if (StructuralModelAnalysisBridge.GetFixX(ii) == 1 || StructuralModelAnalysisBridge.GetFixY(ii) == 1 ||
                                             StructuralModelAnalysisBridge.GetFixZ(ii) == 1 || StructuralModelAnalysisBridge.GetFixRx(ii) == 1 ||
                                             StructuralModelAnalysisBridge.GetFixRy(ii) == 1 || StructuralModelAnalysisBridge.GetFixRz(ii) == 1)
                                    {
                                        // Any other combination with at least one flag equal to 1
                                        // falls through to here. It draws an X with 4-pixel arms
                                        // plus a vertical bar through the joint, giving a
                                        // six-armed mark.
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 4f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 4f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 4f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 4f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) + 4f;
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 4f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii) - 4f;
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 4f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                        Startxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Startyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) - 4f;
                                        Endxx = StructuralModelAnalysisBridge.GetDisplayElevX(ii);
                                        Endyy = StructuralModelAnalysisBridge.GetDisplayElevY(ii) + 4f;
                                        g.DrawLine(pen, Startxx, Startyy, Endxx, Endyy);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Disposing g ends drawing into the elevation image; nothing in this method uses g
            // after this line.
            g.Dispose();
        }

    }
}
