/*
 * Paints joint overlays for the 3D view with GDI+ straight onto the base view's bitmap, and does
 * nothing unless TahreekMaskat3d is 0. Section-cut crosses go down first. Then each joint whose
 * GetVisible is 0 is visited from farthest to nearest the eye and may get a label, load or
 * displacement arrows, a selection or joint mark, mass arrows, a spring name, and spring zigzags
 * and a restraint glyph where the shared depth buffer passes it. Screen positions of diaphragm
 * members are summed during that loop, so a later pass can place each diaphragm centre and draw
 * dashed links to it; selected shell arch points get brown crosses last. Projections come back
 * through shared statics, Myglobals.TheX3d and TheY3d or AmsDraw.Xint and Yint, so each result
 * must be read before the next projection call.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using static MIBEZO.MainForm;
using Tao.OpenGl;
using MIBEZO.Core.Model;

namespace MIBEZO
{ internal partial class DROWcls
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Every result is a stroke or a string added to
        /// the 3D base view image, and all model data is read through StructuralModelAnalysisBridge
        /// by 1-based joint number.
        /// </summary>
        public void DrawJoint3d()
        {

            // Every drawing step below sits inside this test, so with any non-zero TahreekMaskat3d
            // the call leaves the image untouched and creates no GDI+ objects.
            if (Myglobals.TahreekMaskat3d == 0)
            {
                // Everything is painted straight onto the image of the 3D base view, over what is
                // already there. Later strokes cover earlier ones, so the order of the sections
                // below is also their stacking order.
                Graphics g = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image);
                // RedPen starts as 2 px red for the section-cut crosses. It is later replaced with
                // a dark-cyan arrow pen and then a grey dashed link pen, so anything drawn with
                // RedPen takes whichever pen was assigned last.
                Pen RedPen = new Pen(Color.Red, 2);
                // BlackPen, at 1 px, draws the joint crosses, mass arrows, spring zigzags and
                // restraint glyphs.
                Pen BlackPen = new Pen(Color.Black, 1);
                // GreenPen draws the 10 px cross over a joint whose GetSelected is 1.
                Pen GreenPen = new Pen(Color.Green, 2);
                // PenB2, 2 px brown, is used only for the crosses on selected shell arch points at
                // the end.
                Pen PenB2 = new Pen(Color.Brown, 2);
                //---------------------




                int x1;
                int y1;
                int x2;
                int y2;
                // Lx, Ly and Lz hold a model-space point for Math3DP.PointG, always written with Y
                // and Z negated in this method.
                double Lx;
                double Ly;
                double Lz;
                // The font size is in pixels, so label size follows TheFontSize directly and does
                // not depend on the display DPI.
                Font MyF = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                // Mybrush is black and is used for every label except the blue joint numbers drawn
                // at support joints when DrawDiagram is 2.
                SolidBrush Mybrush = new SolidBrush(System.Drawing.Color.Black);

                // Anti-aliased text is set once here and applies to every label drawn through g.
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                //---------------------
                float[] DXX = new float[Diaphragms.Number + 1];
                // DYY parallels DXX for the screen Y sums.
                float[] DYY = new float[Diaphragms.Number + 1];
                // DXXL counts the visible member joints of each diaphragm, and a count of 0 later
                // means the diaphragm is not drawn.
                int[] DXXL = new int[Diaphragms.Number + 1];
                // TOaks is read once, so the accumulation in the joint loop and the final
                // diaphragm pass agree even if ShowDiapram changes meanwhile.
                int TOaks = Myglobals.ShowDiapram;

                // GL depth-buffer cull: draw far-to-near so near points overwrite
                int nJ = StructuralModelAnalysisBridge.GetJointCount();
                // The list holds only joints whose GetVisible is 0, with 1-based indices. The
                // capacity is never below 16, even for an empty model. With no joints the loop
                // below draws nothing, but the diaphragm and arch passes still run.
                System.Collections.Generic.List<int> jointDrawOrder = new System.Collections.Generic.List<int>(System.Math.Max(16, nJ));
                // Joint numbers run from 1 to nJ, matching the bridge's 1-based getters.
                for (int j = 1; j <= nJ; j++)
                {
                    // The visibility filter is applied here, once, before sorting. Joints hidden
                    // at this point never reach the per-joint drawing.
                    if (StructuralModelAnalysisBridge.GetVisible(j) == 0) jointDrawOrder.Add(j);
                }
                // The eye position is read once, so every comparison in the sort and every depth
                // value below uses the same viewpoint.
                double celx = Myglobals.EyeX, cely = Myglobals.EyeY, celz = Myglobals.EyeZ;
                // The list is sorted by squared distance from the eye, farthest first. Squaring
                // keeps the order of the true distances without a square root. For example, a
                // joint at distance 3 (9) and one at distance 5 (25) compare as 25.CompareTo(9) =
                // 1, so the distance-5 joint comes first. List.Sort is not stable, so joints at
                // equal distance may come in any order.
                jointDrawOrder.Sort((a, b) =>
                {
                    // The comparer reads the model coordinates of both joints on every comparison,
                    // so a sort of n joints makes on the order of n log n calls per getter.
                    double dax = StructuralModelAnalysisBridge.GetX(a) - celx, day = StructuralModelAnalysisBridge.GetY(a) - cely, daz = StructuralModelAnalysisBridge.GetZ(a) - celz;
                    double dbx = StructuralModelAnalysisBridge.GetX(b) - celx, dby = StructuralModelAnalysisBridge.GetY(b) - cely, dbz = StructuralModelAnalysisBridge.GetZ(b) - celz;
                    double d1 = dax * dax + day * day + daz * daz;
                    double d2 = dbx * dbx + dby * dby + dbz * dbz;
                    // Comparing b's distance to a's, rather than a's to b's, is what reverses the
                    // usual ascending order into farthest first.
                    return d2.CompareTo(d1);
                });


                //------------------------
                //------------------------

                MIBEZO.Classes.View3D.View3DDepthBuffer glDepthForJointDraw = MIBEZO.Classes.View3D.View3DDepthBuffer.Shared;

                //------------------------
                //------------------------
                if (JointSEC.Show == 1)
                {
                    // JointSEC arrays are 1-based, running from 1 to JointSEC.Number, and hold
                    // screen coordinates already projected.
                    for (int jj = 1; jj <= JointSEC.Number; jj++)
                    {

                        // Section-cut points use precomputed screen coordinates and are drawn
                        // before any joint, so joint marks cover them. Each one is an 8 px red
                        // cross.
                        x1 = JointSEC.X3d[jj] - 4;
                        // The first stroke runs from 4 px up-left of the point to 4 px down-right.
                        y1 = JointSEC.Y3d[jj] - 4;
                        x2 = JointSEC.X3d[jj] + 4;
                        y2 = JointSEC.Y3d[jj] + 4;
                        g.DrawLine(RedPen, x1, y1, x2, y2);

                        // The second stroke is the other diagonal, from up-right to down-left,
                        // completing the X.
                        x1 = JointSEC.X3d[jj] + 4;
                        y1 = JointSEC.Y3d[jj] - 4;
                        x2 = JointSEC.X3d[jj] - 4;
                        y2 = JointSEC.Y3d[jj] + 4;
                        g.DrawLine(RedPen, x1, y1, x2, y2);
                    }
                }
                //--------------------
                //--------------------
                for (int oi = 0; oi < jointDrawOrder.Count; oi++)
                {
                    // J is a joint number taken from the far-to-near list, so later joints in this
                    // loop paint over earlier, farther ones.
                    int J = jointDrawOrder[oi];
                    // The list already holds only joints whose GetVisible was 0, and this test
                    // reads the flag again for the same joint.
                    if (StructuralModelAnalysisBridge.GetVisible(J) == 0)
                    {
                        //----------
                        if (StructuralModelAnalysisBridge.GetDiaphragmIndex(J) > 0 & TOaks == 1)
                        {
                            // NN picks the diaphragm slot. Only sums and a count are gathered
                            // here; they become centre positions in the TOaks pass after the loop.
                            int NN = (StructuralModelAnalysisBridge.GetDiaphragmIndex(J));
                            // GetDisplay3dX and GetDisplay3dY are the joint's stored screen
                            // position, the same values used as the start of every arrow and mark
                            // below.
                            DXX[NN] = DXX[NN] + StructuralModelAnalysisBridge.GetDisplay3dX(J);
                            DYY[NN] = DYY[NN] + StructuralModelAnalysisBridge.GetDisplay3dY(J);
                            DXXL[NN] = DXXL[NN] + 1;
                        }
                        //------------------------
                        //------------------------
                        if (Myglobals.DrawDiagram == 2 && GlRestraints.JointHasSupportGlyph(J))
                        {
                            // With DrawDiagram 2, a joint that has a support glyph gets its number
                            // in blue whatever UniqueNamesJshow is. Other joints, in any mode, get
                            // a black number only when UniqueNamesJshow is 1. Both labels sit 10
                            // px left of and 15 px above the joint.
                            x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                            y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                            g.DrawString(J.ToString(), MyF, Brushes.Blue,
                                x1 - 10, y1 - 15);
                        }
                        else
                        {
                            // This branch is taken by every joint that is not a support-glyph
                            // joint in DrawDiagram 2 mode.
                            if (Joint.UniqueNamesJshow == 1)
                            {
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                g.DrawString(J.ToString(), MyF, Mybrush, x1 - 10, y1 - 15);
                            }
                        }
                        //------------------------
                        //------------------------
                        if (Joint.ShowPower != 0 & Myglobals.TahreekMaskat3d == 0 & Myglobals.DrawDiagram != 3)
                        {
                            // From here on RedPen is a 2 px dark-cyan pen, and all load and
                            // displacement arrows use it.
                            RedPen = new Pen(Color.DarkCyan, 2);
                            // Pass 1 draws the translational part and pass 2 the rotational part,
                            // each with the same three-axis arrow code.
                            for (int pD = 1; pD <= 2; pD++)
                            {
                                // All six components in both passes read the same selected load
                                // pattern.
                                int PON = Myglobals.SelectedLoadPatterntoShow;
                                // Arrows need ShowPower non-zero and DrawDiagram not 3. Each pass
                                // starts the three components at zero, so a component that stays
                                // zero draws nothing in the displacement code below, and a
                                // ShowPower value other than 1 or 2 draws no arrows at all.
                                double Lpow = 0;
                                double Mpow = 0;
                                double Npow = 0;
                                // ShowPower 1 shows loads, drawn through the helper along the axes
                                // resolved for this joint and pattern. ShowPower 2 shows
                                // displacements, drawn by the code below. Any other non-zero value
                                // leaves all three components at zero, so nothing is drawn.
                                if (Joint.ShowPower == 1)
                                {
                                    // In the load view, pD 1 reads the three forces and pD 2 the
                                    // three moments for pattern PON.
                                    if (pD == 1)
                                    {
                                        // Force components for joint J in the selected pattern.
                                        Lpow = StructuralModelAnalysisBridge.GetPowerX(J, PON);
                                        Mpow = StructuralModelAnalysisBridge.GetPowerY(J, PON);
                                        Npow = StructuralModelAnalysisBridge.GetPowerZ(J, PON);
                                    }
                                    else
                                    {
                                        // Moment components for the same joint and pattern.
                                        Lpow = StructuralModelAnalysisBridge.GetMomentXx(J, PON);
                                        Mpow = StructuralModelAnalysisBridge.GetMomentYy(J, PON);
                                        Npow = StructuralModelAnalysisBridge.GetMomentZz(J, PON);
                                    }

                                    // The helper fills three direction vectors, l, m and n, each
                                    // as three components. Each of the three magnitudes is then
                                    // drawn along its own vector with the same pen, font, brush
                                    // and PowerScale3D.
                                    double lx, ly, lz, mx, my, mz, nx, ny, nz;
                                    ResolveJointLoadDrawAxes(J, PON, out lx, out ly, out lz, out mx, out my, out mz, out nx, out ny,
                                        out nz);
                                    // jointPowNum carries the ShowPowerValue flag into the helper,
                                    // so load labels follow the same switch as the displacement
                                    // labels below.
                                    bool jointPowNum = Joint.ShowPowerValue == 1;
                                    // The l direction carries Lpow, the first component of the
                                    // force or moment.
                                    DrawGdiJointLoadComponent3d(g, RedPen, MyF, Mybrush, J, lx, ly, lz, Lpow, PowerScale3D,
                                        jointPowNum);
                                    // The m direction carries Mpow, the second component.
                                    DrawGdiJointLoadComponent3d(g, RedPen, MyF, Mybrush, J, mx, my, mz, Mpow, PowerScale3D,
                                        jointPowNum);
                                    // The n direction carries Npow, the third component.
                                    DrawGdiJointLoadComponent3d(g, RedPen, MyF, Mybrush, J, nx, ny, nz, Npow, PowerScale3D,
                                        jointPowNum);
                                    // This continue moves on to the next pD, so loads never reach
                                    // the arrow code below. That code runs only for displacements.
                                    continue;
                                }

                                // In the displacement view, pD 1 reads translations and pD 2
                                // rotations, and both are drawn by the same X, Y and Z arrow code.
                                if (Joint.ShowPower == 2)
                                {
                                    if (pD == 1)
                                    {
                                        // Displacements are multiplied by 1000 before drawing, and
                                        // the labels divide by 1000 again. The text therefore
                                        // shows the raw value rounded to 3 places, while the arrow
                                        // length is PowerScale3D times the scaled value. For
                                        // example, 0.0042 becomes Lpow 4.2, the label reads 0.004,
                                        // and the arrow is 4.2 × PowerScale3D long in model units.
                                        Lpow = StructuralModelAnalysisBridge.GetTranslationX(J, PON) * 1000;
                                        // Y and Z translations get the same ×1000 factor as X, so
                                        // all three labels and arrow lengths are on one scale.
                                        Mpow = StructuralModelAnalysisBridge.GetTranslationY(J, PON) * 1000;
                                        Npow = StructuralModelAnalysisBridge.GetTranslationZ(J, PON) * 1000;
                                    }
                                    else
                                    {
                                        // Rotations are scaled by 1000 as well, and their labels
                                        // are divided back, so a rotation of 0.0015 is labelled
                                        // 0.002 after rounding to 3 places.
                                        Lpow = StructuralModelAnalysisBridge.GetRotationX(J, PON) * 1000;
                                        Mpow = StructuralModelAnalysisBridge.GetRotationY(J, PON) * 1000;
                                        Npow = StructuralModelAnalysisBridge.GetRotationZ(J, PON) * 1000;
                                    }
                                }
                                // Lpow is the X component. Its arrow runs along model X and its
                                // label sits at the tail tip.
                                if (Lpow != 0)
                                {
                                    // x1 and y1 stay at the joint for the shaft and both barbs of
                                    // this arrow, so every stroke in the block starts there.
                                    x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                    y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                    // The sign chooses which side of the joint the tail lies on.
                                    // Either way the head barbs sit at the joint and point along
                                    // the displacement. A positive value puts the tail at X -
                                    // PowerScale3D·Lpow with barbs toward -X, and a negative value
                                    // mirrors both to +X.
                                    if (Lpow > 0)
                                    {
                                        // Every PointG in this method takes Y and Z negated. New
                                        // points need the same form to project in the same frame
                                        // as the rest.
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - PowerScale3D * Lpow;
                                        // For a worked case, with Lpow 4.2 and PowerScale3D 0.1
                                        // the tail sits at X - 0.42 in model units, at the joint's
                                        // own Y and Z.
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        // PointG takes the model point, and the three Rotate
                                        // properties must be set before DrawPoint so the point is
                                        // turned by the current view rotation.
                                        Math3DP.PointG P7a = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            // The rotation angles come from the globals tXValue,
                                            // tYValue and tZValue, so every arrow point follows
                                            // the same view rotation as the rest of the model.
                                            P7a.RotateX = Myglobals.tXValue;
                                            P7a.RotateY = Myglobals.tYValue;
                                            P7a.RotateZ = Myglobals.tZValue;
                                            // DrawPoint leaves its result in Myglobals.TheX3d and
                                            // TheY3d. They must be read before the next projection
                                            // overwrites them.
                                            P7a.DrawPoint();
                                        }
                                        ;
                                        // The projected tail is read at once, before any later
                                        // DrawPoint or Get3DCoordinate call replaces TheX3d and
                                        // TheY3d.
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        // The shaft runs from the joint on screen to the projected
                                        // tail.
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        // The label sits 10 px left of and 20 px above the tail's
                                        // screen position.
                                        if (Joint.ShowPowerValue == 1)
                                        {
                                            // The X value is labelled at the tail tip, while the Y
                                            // and Z values are labelled at fixed pixel offsets
                                            // from the joint. This keeps the three labels apart.
                                            g.DrawString(
                                                (System.Math.Round(Lpow / 1000, 3)).ToString(),
                                                MyF, Mybrush, x2 - 10, y2 - 20);
                                        }

                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // The first barb ends at model X - 0.2, Y - 0.2. The
                                        // offset is inside the parentheses before the negation, so
                                        // the barb sits at model Y - 0.2 and stays in the same
                                        // frame as the tail. Barb size is fixed in model units and
                                        // does not follow PowerScale3D or the value.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) - 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        // Same projection steps as for the tail: set the three
                                        // rotations, then DrawPoint.
                                        Math3DP.PointG P7b = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P7b.RotateX = Myglobals.tXValue;
                                            P7b.RotateY = Myglobals.tYValue;
                                            P7b.RotateZ = Myglobals.tZValue;
                                            P7b.DrawPoint();
                                        }
                                        ;
                                        // Reads the projection of the first barb end.
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        // The barb is drawn from the joint, so the two barbs meet
                                        // the shaft at the joint end.
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // The second barb ends at X - 0.2, Y + 0.2, mirroring the
                                        // first across the shaft.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) + 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P7c = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P7c.RotateX = Myglobals.tXValue;
                                            P7c.RotateY = Myglobals.tYValue;
                                            P7c.RotateZ = Myglobals.tZValue;
                                            P7c.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                    else
                                    {
                                        // Lpow is negative here, so subtracting PowerScale3D ·
                                        // Lpow moves the tail to +X. For example, Lpow -4.2 with
                                        // PowerScale3D 0.1 puts the tail at X + 0.42.
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - PowerScale3D * Lpow;
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P7d = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P7d.RotateX = Myglobals.tXValue;
                                            P7d.RotateY = Myglobals.tYValue;
                                            P7d.RotateZ = Myglobals.tZValue;
                                            P7d.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        // The negative value keeps its sign in the label, for
                                        // example -0.004 for Lpow -4.2.
                                        if (Joint.ShowPowerValue == 1)
                                        {
                                            g.DrawString(
                                                (System.Math.Round(Lpow / 1000, 3)).ToString(), MyF,
                                                Mybrush, x2 - 10, y2 - 20);
                                        }

                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // For a negative X arrow the barbs end at X + 0.2, on the
                                        // tail's side, with Y - 0.2 for the first.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) - 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P7e = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P7e.RotateX = Myglobals.tXValue;
                                            P7e.RotateY = Myglobals.tYValue;
                                            P7e.RotateZ = Myglobals.tZValue;
                                            P7e.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // The second barb ends at X + 0.2, Y + 0.2.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) + 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P7f = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P7f.RotateX = Myglobals.tXValue;
                                            P7f.RotateY = Myglobals.tYValue;
                                            P7f.RotateZ = Myglobals.tZValue;
                                            P7f.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                }

                                //---------------------
                                if (Mpow != 0)
                                {
                                    // Mpow is the Y component. Its label is placed relative to the
                                    // joint, not the tail, so it stays in place whatever the arrow
                                    // length.
                                    x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                    y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                    // The Y label sits 20 px right of the joint and the Z label 20
                                    // px left, so both can show at once without overlapping.
                                    if (Joint.ShowPowerValue == 1)
                                    {
                                        g.DrawString(
                                            (System.Math.Round(Mpow / 1000, 3)).ToString(), MyF,
                                            Mybrush, x1 + 20, y1 - 10);
                                    }

                                    //------------------------

                                    if (Mpow > 0)
                                    {
                                        // For positive Mpow the tail lies at model Y -
                                        // PowerScale3D · Mpow, with X and Z at the joint.
                                        Lx = StructuralModelAnalysisBridge.GetX(J);
                                        // The offset is taken inside the parentheses, then the
                                        // whole model Y is negated for PointG.
                                        Ly = -1 * (StructuralModelAnalysisBridge
                                            .GetY(J) - (PowerScale3D * Mpow));
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8a = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8a.RotateX = Myglobals.tXValue;
                                            P8a.RotateY = Myglobals.tYValue;
                                            P8a.RotateZ = Myglobals.tZValue;
                                            P8a.DrawPoint();
                                        }
                                        ;
                                        // Reads the projected tail of the Y arrow before the next
                                        // projection.
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // For Y the barbs spread along X. As with X, they stay on
                                        // the same side as the tail, so the head points at the
                                        // joint.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) - 0.2);
                                        // Z is unchanged for the Y-arrow barbs; only X and Y are
                                        // offset.
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8b = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8b.RotateX = Myglobals.tXValue;
                                            P8b.RotateY = Myglobals.tYValue;
                                            P8b.RotateZ = Myglobals.tZValue;
                                            P8b.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // The second barb ends at X + 0.2, Y - 0.2, mirroring the
                                        // first across the shaft.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) - 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8c = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8c.RotateX = Myglobals.tXValue;
                                            P8c.RotateY = Myglobals.tYValue;
                                            P8c.RotateZ = Myglobals.tZValue;
                                            P8c.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                    else
                                    {
                                        // A negative Mpow puts the tail at model Y + PowerScale3D
                                        // · |Mpow|.
                                        Lx = StructuralModelAnalysisBridge.GetX(J);
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) - PowerScale3D * Mpow);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8d = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8d.RotateX = Myglobals.tXValue;
                                            P8d.RotateY = Myglobals.tYValue;
                                            P8d.RotateZ = Myglobals.tZValue;
                                            P8d.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // For negative Y the barbs end at Y + 0.2, on the tail's
                                        // side, with X - 0.2 for the first.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) + 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8e = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8e.RotateX = Myglobals.tXValue;
                                            P8e.RotateY = Myglobals.tYValue;
                                            P8e.RotateZ = Myglobals.tZValue;
                                            P8e.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // The second barb ends at X + 0.2, Y + 0.2.
                                        Ly = -1 * (StructuralModelAnalysisBridge.GetY(J) + 0.2);
                                        Lz = -1 * StructuralModelAnalysisBridge.GetZ(J);
                                        Math3DP.PointG P8f = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P8f.RotateX = Myglobals.tXValue;
                                            P8f.RotateY = Myglobals.tYValue;
                                            P8f.RotateZ = Myglobals.tZValue;
                                            P8f.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                }

                                //---------------------------
                                if (Npow != 0)
                                {
                                    // Npow is the Z component, drawn last of the three, so its
                                    // shaft paints over the X and Y shafts at the joint.
                                    x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                    y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                    if (Joint.ShowPowerValue == 1)
                                    {
                                        // The Z label sits 20 px left of and 10 px below the
                                        // joint, away from the X label at the tail and the Y label
                                        // to the right.
                                        g.DrawString(
                                            (System.Math.Round(Npow / 1000, 3)).ToString(), MyF,
                                            Mybrush, x1 - 20, y1 + 10);
                                    }

                                    //------------------------
                                    if (Npow > 0)
                                    {
                                        // For positive Npow the tail lies at model Z -
                                        // PowerScale3D · Npow, with X and Y at the joint.
                                        Lx = StructuralModelAnalysisBridge.GetX(J);
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) - (PowerScale3D * Npow));
                                        Math3DP.PointG P9a = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9a.RotateX = Myglobals.tXValue;
                                            P9a.RotateY = Myglobals.tYValue;
                                            P9a.RotateZ = Myglobals.tZValue;
                                            P9a.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // Z-arrow barbs spread along X and end at Z - 0.2, with Y
                                        // left at the joint.
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) - 0.2);
                                        Math3DP.PointG P9b = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9b.RotateX = Myglobals.tXValue;
                                            P9b.RotateY = Myglobals.tYValue;
                                            P9b.RotateZ = Myglobals.tZValue;
                                            P9b.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // The second barb ends at X + 0.2, Z - 0.2.
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) - 0.2);
                                        Math3DP.PointG P9c = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9c.RotateX = Myglobals.tXValue;
                                            P9c.RotateY = Myglobals.tYValue;
                                            P9c.RotateZ = Myglobals.tZValue;
                                            P9c.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                    else
                                    {
                                        // A negative Npow puts the tail at model Z + PowerScale3D
                                        // · |Npow|.
                                        Lx = StructuralModelAnalysisBridge.GetX(J);
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) - (PowerScale3D * Npow));
                                        Math3DP.PointG P9d = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9d.RotateX = Myglobals.tXValue;
                                            P9d.RotateY = Myglobals.tYValue;
                                            P9d.RotateZ = Myglobals.tZValue;
                                            P9d.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) - 0.2;
                                        // For negative Z the barbs end at Z + 0.2, on the tail's
                                        // side.
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) + 0.2);
                                        Math3DP.PointG P9e = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9e.RotateX = Myglobals.tXValue;
                                            P9e.RotateY = Myglobals.tYValue;
                                            P9e.RotateZ = Myglobals.tZValue;
                                            P9e.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                        //-----
                                        Lx = StructuralModelAnalysisBridge.GetX(J) + 0.2;
                                        // The second barb ends at X + 0.2, Z + 0.2.
                                        Ly = -1 * StructuralModelAnalysisBridge.GetY(J);
                                        Lz = -1 * (StructuralModelAnalysisBridge
                                            .GetZ(J) + 0.2);
                                        Math3DP.PointG P9f = new Math3DP.PointG(Lx, Ly, Lz);
                                        {
                                            P9f.RotateX = Myglobals.tXValue;
                                            P9f.RotateY = Myglobals.tYValue;
                                            P9f.RotateZ = Myglobals.tZValue;
                                            P9f.DrawPoint();
                                        }
                                        ;
                                        x2 = Myglobals.TheX3d;
                                        y2 = Myglobals.TheY3d;
                                        g.DrawLine(RedPen, x1, y1, x2, y2);
                                    }
                                }
                            }
                        }
                        //---------------------
                        //---------------------
                        if (StructuralModelAnalysisBridge.GetSelected(J) == 1 && Myglobals.DrawDiagram != 3)
                        {
                            {
                                // withBlock is just another name for GreenPen. A joint whose
                                // GetSelected is 1 gets a green X spanning 5 px each way, unless
                                // DrawDiagram is 3.
                                var withBlock = GreenPen;
                                // The first diagonal runs from up-left to down-right of the joint.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 5;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 5;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 5;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 5;
                                g.DrawLine(withBlock, x1, y1, x2, y2);
                                // The second diagonal runs from up-right to down-left.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 5;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 5;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 5;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 5;
                                g.DrawLine(withBlock, x1, y1, x2, y2);
                            }
                            ;
                        }
                        //-----
                        if ((StructuralModelAnalysisBridge.GetSelected(J) != 1 || Myglobals.DrawDiagram == 3))
                        {
                            // This plain 8 px black X is drawn for every joint that does not get
                            // the green mark, and only when ShowJoints is 1.
                            if (Myglobals.ShowJoints == 1)
                            {
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 4;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 4;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 4;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 4;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 4;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 4;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 4;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 4;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                        }

                        //-----
                        if (StructuralModelAnalysisBridge.GetSelected(J) == 5 && Myglobals.DrawDiagram != 3)
                        {
                            // GetSelected 5 is not 1, so such a joint has already had the black X
                            // when ShowJoints is 1. The red square is drawn after it and covers
                            // its centre.
                            int joinx = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                            int joiny = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                            Color c1 = Color.FromName("Red");
                            // A new brush and pen are made for each joint that takes this branch.
                            Brush newbrush = new SolidBrush(c1);
                            Pen apen = new Pen(Color.Black, 1);
                            // With integer division Jointsize / 2 is 3, so the 6 px square spans
                            // from 3 px left and up of the joint.
                            int Jointsize = 6;
                            g.FillRectangle(newbrush, joinx - Jointsize / 2, joiny - Jointsize / 2, Jointsize,
                                            Jointsize);
                            g.DrawRectangle(apen, joinx - Jointsize / 2, joiny - Jointsize / 2, Jointsize,
                                            Jointsize);
                        }
                        //----------------
                        //----------------

                        //Draw Mass
                        if (Joint.ShowMass == 1 & Myglobals.TahreekMaskat3d == 0)
                        {
                            // GetMassNode slot 1 drives two arrows, +X and then +Y, both labelled
                            // with the same slot-1 value. Slots 3, 4, 2 and 5 drive the -X, -Y, +Z
                            // and -Z arrows.
                            if (StructuralModelAnalysisBridge.GetMassNode(J, 1) != 0)
                            {
                                // Get3DCoordinate returns its result through AmsDraw.Xint and
                                // AmsDraw.Yint. Each call replaces the previous one.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.5,
                                    StructuralModelAnalysisBridge.GetY(J), (StructuralModelAnalysisBridge.GetZ(J)));
                                // Unlike the PointG calls above, Get3DCoordinate is passed the
                                // model Y and Z as they are, without negation. Each mass shaft is
                                // 0.5 model units long and starts at the joint's stored screen
                                // position.
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                // The shaft runs from the joint to the projected point 0.5 along
                                // +X.
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //------
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) + 0.05, (StructuralModelAnalysisBridge.GetZ(J)));
                                // The barbs start from the shaft end, so x1 and y1 must take the
                                // shaft tip before the next projection.
                                x1 = x2;
                                y1 = y2;
                                // The first barb runs from the shaft tip to X +
                                // DistributedLoadArrowSpacingM, Y + 0.05.
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The second barb ends at Y - 0.05. x1 and y1 still hold the shaft
                                // tip, so both barbs start from the same point.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) - 0.05, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //------
                                g.DrawString(
                                    (StructuralModelAnalysisBridge.GetMassNode(J, 1))
                                    .ToString(),
                                    MyF, Mybrush, x1, y1 - 15);

                                //----------------- Y+
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J),
                                    StructuralModelAnalysisBridge.GetY(J) + 0.5, (StructuralModelAnalysisBridge.GetZ(J)));
                                // The +Y arrow starts again from the joint, so x1 and y1 are reset
                                // from the stored screen position.
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //------
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.05,
                                    StructuralModelAnalysisBridge.GetY(J) + DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                // The shaft tip becomes the start of both +Y barbs, which spread
                                // along X by ±0.05.
                                x1 = x2;
                                y1 = y2;
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The second +Y barb ends at X - 0.05.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.05,
                                    StructuralModelAnalysisBridge.GetY(J) + DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //------
                                g.DrawString(
                                    (StructuralModelAnalysisBridge.GetMassNode(J, 1))
                                    .ToString(),
                                    MyF, Mybrush, x1, y1 - 15);
                            }

                            //----------------- X-
                            if (StructuralModelAnalysisBridge.GetMassNode(J, 3) != 0)
                            {
                                // The negative-direction arrows draw four barbs, at ±0.05 and
                                // ±0.03 across the shaft. All of them start from the shaft end
                                // held in x1 and y1.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.5,
                                    StructuralModelAnalysisBridge.GetY(J), (StructuralModelAnalysisBridge.GetZ(J)));
                                // The -X shaft runs from the joint to X - 0.5.
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // Here the shaft tip is copied into x1 and y1 before the first
                                // barb projection, not after it; either order works because the
                                // copy takes x2 and y2, not AmsDraw.Xint.
                                x1 = x2;
                                y1 = y2;
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) + 0.05, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) + 0.03, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) - 0.05, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistributedLoadArrowSpacingM,
                                    StructuralModelAnalysisBridge.GetY(J) - 0.03, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //'----------------
                                g.DrawString(
                                    (StructuralModelAnalysisBridge.GetMassNode(J, 3))
                                    .ToString(),
                                    MyF, Mybrush, x1, y1 - 15);
                            }

                            //----------------------Y-
                            if (StructuralModelAnalysisBridge.GetMassNode(J, 4) != 0)
                            {
                                // The -Y shaft runs to Y - 0.5, and its four barbs spread along X.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J),
                                    StructuralModelAnalysisBridge.GetY(J) - 0.5, (StructuralModelAnalysisBridge.GetZ(J)));
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                x1 = x2;
                                y1 = y2;
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.05,
                                    StructuralModelAnalysisBridge.GetY(J) - DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.03,
                                    StructuralModelAnalysisBridge.GetY(J) - DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.05,
                                    StructuralModelAnalysisBridge.GetY(J) - DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.03,
                                    StructuralModelAnalysisBridge.GetY(J) - DistributedLoadArrowSpacingM, (StructuralModelAnalysisBridge.GetZ(J)));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //'----------------
                                {
                                    // withBlock is an alias for g, used only to draw this label.
                                    var withBlock = g;
                                    withBlock.DrawString(
                                        (StructuralModelAnalysisBridge.GetMassNode(J, 4))
                                        .ToString(), MyF, Mybrush, x1,
                                        y1 - 15);
                                }
                                ;
                            }

                            //-------------Z+
                            if (StructuralModelAnalysisBridge.GetMassNode(J, 2) != 0)
                            {
                                // The +Z shaft runs to Z + 0.5, and its two barbs spread along X
                                // by ±0.05.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J),
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.5);
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //-----
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.05,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + DistributedLoadArrowSpacingM);
                                x1 = x2;
                                y1 = y2;
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.05,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + DistributedLoadArrowSpacingM);
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //'---------------------
                                g.DrawString(
                                    (StructuralModelAnalysisBridge.GetMassNode(J, 2))
                                    .ToString(),
                                    MyF, Mybrush, x1, y1 - 15);
                            }

                            //----------------------Z-
                            if (StructuralModelAnalysisBridge.GetMassNode(J, 5) != 0)
                            {
                                // The -Z shaft runs to Z - 0.5, and its four barbs spread along X
                                // by ±0.05 and ±0.03.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J),
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.5);
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //-----
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.05,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistributedLoadArrowSpacingM);
                                x1 = x2;
                                y1 = y2;
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.03,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistributedLoadArrowSpacingM);
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.05,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistributedLoadArrowSpacingM);
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.03,
                                    StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistributedLoadArrowSpacingM);
                                x2 = (AmsDraw.Xint);
                                y2 = (AmsDraw.Yint);
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                //'--------------------
                                g.DrawString(
                                    (StructuralModelAnalysisBridge.GetMassNode(J, 5))
                                    .ToString(),
                                    MyF, Mybrush, x1, y1 - 15);
                            }
                        }

                        //-----
                        //----------------
                        //----------------
                        //--------------

                        //'Draw springs
                        if (Joint.ShowSpring == 1 & Myglobals.TahreekMaskat3d == 0)
                        {
                            // A spring index of 0 means the joint has no point spring. Otherwise
                            // only the spring's name is drawn in this block, at the same offset as
                            // the joint number label.
                            if ((StructuralModelAnalysisBridge.GetSpringIndex(J)) != 0)
                            {
                                int PSn = (StructuralModelAnalysisBridge.GetSpringIndex(J));
                                // The spring is fetched from the store by its index PSn.
                                var spxx = Core.Model.SpringStoreAccess.EnsurePointSpring(PSn);
                                double PSu1 = spxx.TranslationX;
                                double PSu2 = spxx.TranslationY;
                                double PSu3 = spxx.TranslationZ;
                                double PSk1 = spxx.RotationX;
                                double PSk2 = spxx.RotationY;
                                double PSk3 = spxx.RotationZ;
                                x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                g.DrawString(spxx.Name, MyF, Mybrush, x1 - 10,
                                             y1 - 15);
                            }
                        }

                        //'-------------
                        //'-------------
                        //'draw restraints
                        if (Joint.DrawRestrainsandSprings == 1 && Myglobals.DrawDiagram != 2)
                        {
                            // The offsets use the eye snapshot taken before the sort, so the depth
                            // here is consistent with the draw order.
                            double dcx = StructuralModelAnalysisBridge.GetX(J) - celx;
                            double dcy = StructuralModelAnalysisBridge.GetY(J) - cely;
                            double dcz = StructuralModelAnalysisBridge.GetZ(J) - celz;
                            // This depth is the negated straight-line distance to the eye, not the
                            // squared value the sort uses. For example, a joint at (3, 4, 0) with
                            // the eye at the origin gives -5.
                            float gdepth =
                                (float)-Math.Sqrt(dcx * dcx + dcy * dcy + dcz * dcz);

                            // gpx and gpy are the joint's screen position, the origin of the five
                            // depth samples.
                            int gpx = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                            int gpy = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                            // The glyph is drawn only if all five sample pixels pass the depth
                            // test: the joint itself, 4 and 8 px below it, and 6 px to each side
                            // at 8 px below. If any sample is covered, the whole restraint and
                            // spring symbol for this joint is left out, not clipped.
                            if (glDepthForJointDraw.WouldPass(gpx, gpy, gdepth)
                                && glDepthForJointDraw.WouldPass(gpx, gpy + 4, gdepth)
                                && glDepthForJointDraw.WouldPass(gpx, gpy + 8, gdepth)
                                && glDepthForJointDraw.WouldPass(gpx - 6, gpy + 8, gdepth)
                                && glDepthForJointDraw.WouldPass(gpx + 6, gpy + 8, gdepth))
                            {

                            //---------------------


                            //---------------------
                            //------Spring
                            if (Myglobals.TahreekMaskat3d == 0)
                            {
                                // Each non-zero spring component gets a zigzag along its axis.
                                // Translational components go on the negative side and rotational
                                // ones on the positive side, so both can show on one axis. The
                                // path runs joint, ±half-width, 0.2, 0.3, back on axis at the
                                // spacing constant, then 0.5. It ends with a crossbar 2 ×
                                // DistLoadArrowHeadHalfW wide at 0.5.
                                if ((StructuralModelAnalysisBridge.GetSpringIndex(J)) != 0)
                                {
                                    // The spring is fetched again here, because this block runs
                                    // under the restraint switch and the depth test, separately
                                    // from the name-only block above.
                                    int PSn = (StructuralModelAnalysisBridge.GetSpringIndex(J));
                                    var spxx = Core.Model.SpringStoreAccess.EnsurePointSpring(PSn);
                                    double PSu1 = spxx.TranslationX;
                                    double PSu2 = spxx.TranslationY;
                                    double PSu3 = spxx.TranslationZ;
                                    double PSk1 = spxx.RotationX;
                                    double PSk2 = spxx.RotationY;
                                    double PSk3 = spxx.RotationZ;
                                    // x1 and y1 are set here and then reset at the start of each
                                    // component below.
                                    x1 = (StructuralModelAnalysisBridge.GetDisplay3dX(J));
                                    y1 = (StructuralModelAnalysisBridge.GetDisplay3dY(J));
                                    // PSu1, the X translation spring, goes on the -X side.
                                    if (PSu1 != 0)
                                    {
                                        // The first segment runs on the axis from the joint to X -
                                        // DistLoadArrowHeadHalfW. With a half-width of 0.1 and a
                                        // spacing of 0.4, the path for a joint at the origin would
                                        // be (0,0,0), (-0.1,0,0), (-0.2,0.1,0), (-0.3,-0.1,0),
                                        // (-0.4,0,0), (-0.5,0,0).
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The second vertex is at X - 0.2, one half-width to +Y.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.2, StructuralModelAnalysisBridge.GetY(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        // Each zigzag segment starts where the previous one ended,
                                        // so the assignments of x1 and y1 must stay before each
                                        // new projection is read.
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The third vertex is at X - 0.3, one half-width to -Y,
                                        // forming the zigzag.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.3, StructuralModelAnalysisBridge.GetY(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The path returns to the axis at X -
                                        // DistributedLoadArrowSpacingM.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistributedLoadArrowSpacingM, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The last axial segment ends at X - 0.5.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.5, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.5, StructuralModelAnalysisBridge.GetY(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        // The crossbar ends are projected one at a time, so x1 and
                                        // y1 come from the first projection, not from the path.
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - 0.5, StructuralModelAnalysisBridge.GetY(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }

                                    // PSk1, the X rotational spring, uses the same path mirrored
                                    // to the +X side.
                                    if (PSk1 != 0)
                                    {
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.2, StructuralModelAnalysisBridge.GetY(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.3, StructuralModelAnalysisBridge.GetY(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistributedLoadArrowSpacingM, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.5, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.5, StructuralModelAnalysisBridge.GetY(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + 0.5, StructuralModelAnalysisBridge.GetY(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }

                                    // PSu2 draws along -Y, with the zigzag spreading along X.
                                    if (PSu2 != 0)
                                    {
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) - 0.2, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The third vertex is at Y - 0.3, one half-width to -X.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) - 0.3, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) - DistributedLoadArrowSpacingM, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) - 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) - 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) - 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }

                                    // PSk2 draws the same zigzag along +Y.
                                    if (PSk2 != 0)
                                    {
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) + 0.2, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) + 0.3, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) + DistributedLoadArrowSpacingM, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J) + 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) + 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J) + 0.5, StructuralModelAnalysisBridge.GetZ(J));
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }

                                    // PSu3 draws along -Z, with the zigzag again spreading along
                                    // X.
                                    if (PSu3 != 0)
                                    {
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistLoadArrowHeadHalfW);
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.2);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.3);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        // The path returns to the axis at Z -
                                        // DistributedLoadArrowSpacingM.
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - DistributedLoadArrowSpacingM);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.5);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.5);
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) - 0.5);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }

                                    // PSk3 draws the same zigzag along +Z.
                                    if (PSk3 != 0)
                                    {
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + DistLoadArrowHeadHalfW);
                                        x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                        y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.2);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.3);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + DistributedLoadArrowSpacingM);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J), StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.5);
                                        x1 = x2;
                                        y1 = y2;
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                        //----
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) - DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.5);
                                        x1 = AmsDraw.Xint;
                                        y1 = AmsDraw.Yint;
                                        AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetX(J) + DistLoadArrowHeadHalfW, StructuralModelAnalysisBridge.GetY(J), StructuralModelAnalysisBridge.GetZ(J) + 0.5);
                                        x2 = (AmsDraw.Xint);
                                        y2 = (AmsDraw.Yint);
                                        g.DrawLine(BlackPen, x1, y1, x2, y2);
                                    }
                                }
                            }

                            // Branch order decides the glyph, because the first match wins. All
                            // six fixed draws a fixed base. No translation fixed but Rx or Ry
                            // fixed draws the two-bar hinge. X, Y and Z fixed with Rx and Ry free
                            // draws the triangle pin, whatever Rz is. Only Z fixed draws the
                            // roller. Any other fixed component draws the small cross with a
                            // vertical bar, and no fixed component draws nothing. For example, X,
                            // Y, Z and Rz fixed gives the pin, and X and Y fixed alone falls
                            // through to the cross. The non-short-circuit `&` and `|` mean every
                            // getter is called in every test.
                            if (StructuralModelAnalysisBridge.GetFixX(J) == 1 & StructuralModelAnalysisBridge.GetFixY(J) == 1 & StructuralModelAnalysisBridge.GetFixZ(J) == 1 & StructuralModelAnalysisBridge.GetFixRx(J) == 1 & StructuralModelAnalysisBridge.GetFixRy(J) == 1 & StructuralModelAnalysisBridge.GetFixRz(J) == 1)
                            {
                                //full
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 6;
                                // The fixed base is a 12 px wide box from 2 to 6 px below the
                                // joint, with a stem from the joint down to its bottom.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                // The top edge of the box runs 6 px each side of the joint at 2 px
                                // below.
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 6;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 6;
                                // The bottom edge is 6 px below the joint.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 6;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The left side joins the two edges at 6 px left.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 6;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 6;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The right side joins them at 6 px right.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 6;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 6;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The stem runs from the joint down to the bottom edge.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                            else if (StructuralModelAnalysisBridge.GetFixX(J) == 0 & StructuralModelAnalysisBridge.GetFixY(J) == 0 & StructuralModelAnalysisBridge.GetFixZ(J) == 0 &
                                     (StructuralModelAnalysisBridge.GetFixRx(J) == 1 | StructuralModelAnalysisBridge.GetFixRy(J) == 1))
                            {
                                //hinge
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 4;
                                // The hinge is an 8 px bar 2 px below the joint over a 16 px bar 6
                                // px below it.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                // The upper bar spans 4 px each side of the joint. For example, X,
                                // Y and Z free with Rx fixed reaches this branch.
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 4;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The lower bar spans 8 px each side, 6 px below the joint.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 8;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 8;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 6;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                            else if (StructuralModelAnalysisBridge.GetFixX(J) == 1 & StructuralModelAnalysisBridge.GetFixY(J) == 1 & StructuralModelAnalysisBridge.GetFixZ(J) == 1 &
                                     StructuralModelAnalysisBridge.GetFixRx(J) == 0 & StructuralModelAnalysisBridge.GetFixRy(J) == 0)
                            {
                                //pinned
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                // The pin is a triangle from 2 px below the joint to a 16 px base
                                // 8 px below, with a stem from the joint down to the base.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                // The right side of the triangle runs from the apex 2 px below the
                                // joint to 8 px right and 8 px down.
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 8;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 8;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 2;
                                // The left side mirrors it to 8 px left.
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 8;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 8;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);

                                // The base joins the two lower corners 8 px below the joint.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 8;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 8;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 8;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 8;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The stem runs from the joint to the base.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 8;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                            else if (StructuralModelAnalysisBridge.GetFixX(J) == 0 & StructuralModelAnalysisBridge.GetFixY(J) == 0 &
                                     StructuralModelAnalysisBridge.GetFixZ(J) == 1 &
                                     StructuralModelAnalysisBridge.GetFixRx(J) == 0 & StructuralModelAnalysisBridge.GetFixRy(J) == 0 & StructuralModelAnalysisBridge.GetFixRz(J) == 0)
                            {
                                //Roller_Z
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                // The arc's box is anchored at the joint's screen point through x1
                                // and y1.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                                // GDI+ angles run clockwise because screen Y points down. Negated,
                                // this starts at 50° and sweeps 280° anticlockwise to 130°. The
                                // result is a 12 px circle hanging from the joint with an 80° gap
                                // at the bottom, around straight down. The ground line at +11 px
                                // lies inside that gap.
                                float apW = 12, startAngle = -50, sweepAngle = 280;
                                // The arc box is 12 × 12 with its top edge at the joint, so the
                                // circle spans the joint's Y to 12 px below it.
                                g.DrawArc(BlackPen, x1 - apW / 2, y1, apW, apW, -startAngle, -sweepAngle);

                                // The ground line spans 8 px each side of the joint, 11 px below
                                // it, close under the bottom of the 12 px circle.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 8;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 11;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 8;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 11;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                            else if (StructuralModelAnalysisBridge.GetFixX(J) == 1 | StructuralModelAnalysisBridge.GetFixY(J) == 1 |
                                     StructuralModelAnalysisBridge.GetFixZ(J) == 1 |
                                     StructuralModelAnalysisBridge.GetFixRx(J) == 1 | StructuralModelAnalysisBridge.GetFixRy(J) == 1 | StructuralModelAnalysisBridge.GetFixRz(J) == 1)
                            {
                                //x
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 4;
                                // This cross is centred on the joint, unlike the other glyphs,
                                // which hang below it.
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 4;
                                // The cross is 8 px across and reached by any fixed set not caught
                                // above, for example Z and Rz fixed together.
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 4;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 4;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The second diagonal of the cross.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J) + 4;
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 4;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J) - 4;
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 4;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                                // The vertical bar through the centre spans 4 px above and below
                                // the joint, turning the X into a six-armed mark.
                                x1 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y1 = StructuralModelAnalysisBridge.GetDisplay3dY(J) - 4;
                                x2 = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                                y2 = StructuralModelAnalysisBridge.GetDisplay3dY(J) + 4;
                                g.DrawLine(BlackPen, x1, y1, x2, y2);
                            }
                            else
                            {
                            }
                            } // gl depth front-most only

                        }

                        //---------------
                        //---------------
                        //---------------
                        //--------Diaphragm
                        ;
                    }
                }

                // A centre is the projected Diaphragms point when IfAnalysis is 1, and otherwise
                // the mean screen position of its visible member joints. For example, joints at
                // (100, 50) and (140, 70) give DXX 240 / 2 = 120 and DYY 120 / 2 = 60. A diaphragm
                // with no visible member keeps DXXL 0 and is skipped in both passes.
                if (TOaks == 1)
                {
                    // Dash lengths in GDI+ are multiples of the pen width, so with a 1 px pen this
                    // gives 5 px dashes and 3 px gaps.
                    float[] Pattern3 = { 5, 3, 5, 3 };
                    // RedPen now becomes a 1 px grey pen dashed 5 on and 3 off, used only for the
                    // diaphragm links.
                    RedPen = new Pen(Color.Gray, 1);
                    RedPen.DashPattern = Pattern3;
                    // MJ is the red brush for the diaphragm centre discs.
                    SolidBrush MJ = new SolidBrush(Color.Red);
                    // Diaphragms are 1-based like the arrays sized for them.
                    for (int j = 1; j <= Diaphragms.Number; j++)
                    {
                        // Averaging happens only when IfAnalysis is not 1. Otherwise the running
                        // sums are replaced by the projected centre, and DXXL serves only as the
                        // "has members" flag.
                        if (DXXL[j] > 0)
                        {
                            // With IfAnalysis 1 the centre comes from the diaphragm's own model
                            // coordinates instead of its members.
                            if (Myglobals.IfAnalysis == 1)
                            {
                                // The projection is read back from AmsDraw.Xint and Yint just
                                // below.
                                AmsDraw.Get3DCoordinate(Diaphragms.X[j], Diaphragms.Y[j], Diaphragms.Z[j]);
                                DXX[j] = (AmsDraw.Xint);
                                DYY[j] = (AmsDraw.Yint);
                            }
                            else
                            {
                                // Float divided by int count, so the mean keeps its fraction, for
                                // example 241 / 2 = 120.5.
                                DXX[j] = DXX[j] / DXXL[j];
                                DYY[j] = DYY[j] / DXXL[j];
                            }
                        }
                    }

                    //------------
                    for (int J = 1; J <= StructuralModelAnalysisBridge.GetJointCount(); J++)
                    {
                        // This pass walks joints in number order, not far-to-near, and reads
                        // visibility again. A joint with a diaphragm index was counted in the main
                        // loop, so its diaphragm has a centre by now.
                        if (StructuralModelAnalysisBridge.GetVisible(J) == 0)
                        {
                            if ((StructuralModelAnalysisBridge.GetDiaphragmIndex(J)) > 0)
                            {
                                // NN selects the centre this joint links to.
                                int NN = (StructuralModelAnalysisBridge.GetDiaphragmIndex(J));
                                // Each link runs from the joint's screen position to its diaphragm
                                // centre with the grey dashed pen, after all joint overlays, so
                                // links lie on top of them.
                                g.DrawLine(RedPen, (StructuralModelAnalysisBridge.GetDisplay3dX(J)),
                                           (StructuralModelAnalysisBridge.GetDisplay3dY(J)), DXX[NN], DYY[NN]);
                            }
                        }
                    }

                    //-------------
                    for (int j = 1; j <= Diaphragms.Number; j++)
                    {
                        // Only diaphragms with at least one visible member joint get a name and a
                        // disc.
                        if (DXXL[j] > 0)
                        {
                            // The centre is a 12 px red disc, with the name 5 px right of it and
                            // 10 px up.
                            g.DrawString(Diaphragms.Name[j], MyF, Mybrush, DXX[j] + 5, DYY[j] - 10);
                            // The disc is 12 px across, centred on the centre point, and is drawn
                            // after the links, so it covers their ends.
                            g.FillEllipse(MJ, DXX[j] - 6, DYY[j] - 6, 12, 12);
                        }
                    }
                }

                // This repeats the outer TahreekMaskat3d test before the shell arch pass.
                if (Myglobals.TahreekMaskat3d == 0)
                {
                    //-------
                    //-------shell arch nodes
                    if (F.toolStripButton59.Checked)
                    {
                        // Arch points are drawn only when toolStripButton59 on F is checked and
                        // NotInVeiwAW is 0.
                        if (Myglobals.NotInVeiwAW == 0)
                        {
                            // Each arch is fetched by index on every access. PointNumbers bounds
                            // the 1-based point loop.
                            for (int qs = 1; qs <= ShellArch.Number; qs++)
                            {
                                // Only arches whose Visible is 0 are drawn.
                                if (Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).Visible == 0)
                                {
                                    // Points are 1-based, from 1 to PointNumbers.
                                    for (int kk = 1;
                                         kk <= Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointNumbers; kk++)
                                    {
                                        // Only points whose PointSelected is 1 get the cross.
                                        if ((Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointSelected[kk]) == 1)
                                        {
                                            // The cross spans 5 px each way from the stored screen
                                            // position, using the 2 px brown pen.
                                            x1 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointX3d[kk] - 5;
                                            y1 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointY3d[kk] - 5;
                                            x2 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointX3d[kk] + 5;
                                            y2 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointY3d[kk] + 5;
                                            g.DrawLine(PenB2, x1, y1, x2, y2);
                                            // The second diagonal completes the X.
                                            x1 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointX3d[kk] + 5;
                                            y1 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointY3d[kk] - 5;
                                            x2 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointX3d[kk] - 5;
                                            y2 = Core.Model.ShellArchStoreAccess.EnsureShellArch(qs).PointY3d[kk] + 5;
                                            g.DrawLine(PenB2, x1, y1, x2, y2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //-----------
                }

                //----------------
                MyF.Dispose();
                // The font and label brush are disposed at the very end, so no label may be drawn
                // after this point.
                Mybrush.Dispose();
                }
        }
    }
}
