/*
 * Draws and drives the column designer's 2D section and detailing views: it maps model points to
 * bitmap pixels, draws axis glyphs, the section cut line with its height label, and a plan overlay
 * of every span's section, and it handles zoom, pan and cut-line picking on pictureBox4. All of
 * this shares one view transform, pixel x = startX2d + X·Zoom2d and pixel y = startY2d − Y·Zoom2d,
 * which MouseMove inverts to record the model point under the cursor (lastzoomX2dR/lastzoomY2dR).
 * The wheel and the zoom buttons read that point afterwards to keep it under the cursor. Resize
 * refits the bitmaps. Closing flushes or prompts for changes. Overlay style, side view, grid,
 * export and numeric-cell handlers update the same state and then re-render.
 */
using MIBEZO.Core.Model;
using MIBEZO.Classes.ViewHosting;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;


namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        // Maps a section point in model coordinates (m) to 2D bitmap coordinates
        // secFlip: -1 mirrors the point about the section centre
        private void MapSectionPointTo2D(
            double modelX, double modelY,
            double centerXR, double centerYR,
            float centerX2d, float centerY2d,
            int secFlip, float theScale,
            out float x2d, out float y2d)
        {
            // The offsets from the section centre are multiplied by secFlip. A value of 1 keeps
            // the point and −1 reflects it through the centre. For example, with centre X 0.20 and
            // point X 0.25, a flip gives 0.20 − 0.05 = 0.15.
            double dx = modelX - centerXR;
            double dy = modelY - centerYR;
            // This is the shared view transform. Y is subtracted because bitmap y grows downward.
            // For example, with startX2d 50 and Zoom2d 100, model X 0.15 gives px 65.
            float px = (float)(startX2d + (centerXR + secFlip * dx) * Zoom2d);
            float py = (float)(startY2d - (centerYR + secFlip * dy) * Zoom2d);
            // The pixel is then scaled about the 2D centre, so theScale 1 leaves it at px. For
            // example, px 65 with centerX2d 60 and theScale 2 gives 60 + 5·2 = 70.
            x2d = centerX2d + (px - centerX2d) * theScale;
            y2d = centerY2d + (py - centerY2d) * theScale;
        }

        // Elevation axes (horizontal X or Y, and Z) in the lower-left corner (shara ∈ {+1, -1})
        private void DrawElevationAxes(System.Drawing.Graphics g, int shara)
        {
            if (g == null) return;
            const float pad = 28f;
            const float len = 36f;
            float originX = pad;
            // The origin sits pad pixels above the bottom edge of pictureBox3, or at y 80 when
            // that box is null.
            float originY = pictureBox3 != null
                ? pictureBox3.Height - pad
                : 80;
            using (Font font = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush redBr = new SolidBrush(Color.Red))
            using (SolidBrush greenBr = new SolidBrush(Color.Green))
            using (SolidBrush blueBr = new SolidBrush(Color.Blue))
            using (Pen penR = new Pen(Color.Red, 1.5f))
            using (Pen penG = new Pen(Color.Green, 1.5f))
            using (Pen penB = new Pen(Color.Blue, 1.5f))
            {
                // anySide 2 and 4 draw the horizontal arrow as a red X. Any other value draws it
                // as a green Y, and the remaining axis is written below the origin as the
                // out-of-plane label.
                bool showX = (anySide == 2 || anySide == 4);
                // shara sets the arrow direction: +1 points right of the origin and −1 points
                // left. The two head strokes step 5 px back toward the origin and 3 px above and
                // below the tip.
                float xEnd = originX + shara * len;
                float yEnd = originY;
                Pen primaryPen = showX ? penR : penG;
                SolidBrush primaryBr = showX ? redBr : greenBr;
                string primaryLabel = showX ? "X" : "Y";
                g.DrawLine(primaryPen, originX, originY, xEnd, yEnd);
                g.DrawLine(primaryPen, xEnd, yEnd, xEnd - shara * 5, yEnd - 3);
                g.DrawLine(primaryPen, xEnd, yEnd, xEnd - shara * 5, yEnd + 3);
                // The label sits 3 px past a right-pointing tip, or 12 px before a left-pointing
                // one, so the text stays clear of the shaft.
                g.DrawString(primaryLabel, font, primaryBr, xEnd + (shara > 0 ? 3 : -12), yEnd - 8);
                // The Z arrow always points straight up by len pixels, whatever the value of
                // shara.
                float zEnd = originX;
                float zOriginY = originY - len;
                g.DrawLine(penB, originX, originY, zEnd, zOriginY);
                g.DrawLine(penB, zEnd, zOriginY, zEnd - 3, zOriginY + 5);
                g.DrawLine(penB, zEnd, zOriginY, zEnd + 3, zOriginY + 5);
                g.DrawString("Z", font, blueBr, zEnd - 4, zOriginY - 14);
                string depthLabel = showX ? "Y" : "X";
                g.DrawString("·" + depthLabel, font, showX ? greenBr : redBr, originX + 8, originY + 4);
            }
        }

        // Plan axes of the section strip, turned by the rotation angle of the column's first frame
        private void DrawSectionStripAxes(System.Drawing.Graphics g, int secFlip, float theScale)
        {
            // selectedAamood 0 means no column is selected. Without a column, or with fewer than
            // one span, there is no frame to take the rotation from.
            if (g == null || selectedAamood == 0) return;
            int sn = F.AamoodElement[selectedAamood].SpanNumber;
            if (sn < 1) return;
            // The first span's first frame supplies the angle. The Z values of its two joints are
            // averaged to place the glyph at the middle height of that frame.
            int fr = F.AamoodElement[selectedAamood].SpanBeams[1, 1];
            int kj = StructuralModelAnalysisBridge.GetFrameSecondJoint(fr);
            int ij = StructuralModelAnalysisBridge.GetFrameFirstJoint(fr);
            // The glyph origin is 3 model units left of the model origin, so it stays beside the
            // drawing.
            float ox = (float)(startX2d - 3d * Zoom2d);
            float oy = (float)(startY2d - (StructuralModelAnalysisBridge.GetZ(ij) + StructuralModelAnalysisBridge.GetZ(kj)) / 2d * Zoom2d);
            double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(fr);
            // The angle is negated and converted to radians. X runs along (cos, −sin) and Y along
            // (sin, cos), both scaled by len and secFlip. For example, rot 0 draws X to the right
            // and Y upward, while rot 90 turns X upward and Y to the left.
            double ang = -rot * Math.PI / 180d;
            // For example, Zoom2d 100 and theScale 1 give arrows 35 px long.
            float len = (float)(0.35 * Zoom2d * theScale);
            double xdx = Math.Cos(ang) * secFlip * len;
            double xdy = -Math.Sin(ang) * secFlip * len;
            double ydx = Math.Sin(ang) * secFlip * len;
            double ydy = Math.Cos(ang) * secFlip * len;
            using (Font f2 = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush redBr = new SolidBrush(Color.Red))
            using (SolidBrush greenBr = new SolidBrush(Color.Green))
            using (Pen penR = new Pen(Color.Red, 1.5f))
            using (Pen penG = new Pen(Color.Green, 1.5f))
            {
                float x1 = ox + (float)xdx;
                // The y components are subtracted because screen y grows downward.
                float y1 = oy - (float)xdy;
                g.DrawLine(penR, ox, oy, x1, y1);
                g.DrawString("X", f2, redBr, x1 + 2, y1 - 8);
                x1 = ox + (float)ydx;
                y1 = oy - (float)ydy;
                g.DrawLine(penG, ox, oy, x1, y1);
                g.DrawString("Y", f2, greenBr, x1 + 2, y1 - 8);
            }
        }

        // Whether the section bar lies within 1.2 cm of a selected, visible detailing bar at the cut line level
        private bool IsSectionBarLinkedSelected(int barGIndex)
        {
            // Bar indices are 1-based and run up to theBarsNumber. Any index outside that range,
            // or a missing bar, counts as not linked.
            if (barGIndex < 1 || BarG == null || barGIndex > theBarsNumber || BarG[barGIndex] == null)
                return false;
            double gx = BarG[barGIndex].XR;
            double gy = BarG[barGIndex].YR;
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                // Only bars with a selection flag of 1 are tested. A flag array that is null or
                // too short counts as not selected, and a short hidden array counts as visible.
                if (ReinforcementSelectedD == null || i >= ReinforcementSelectedD.Length || ReinforcementSelectedD[i] != 1)
                    continue;
                if (ReinforcementHiddenD != null && i < ReinforcementHiddenD.Length && ReinforcementHiddenD[i] == 1)
                    continue;
                int n = ReinforcementPointNumbersD[i];
                for (int j = 1; j <= n; j++)
                {
                    // Only points whose Z lies within 0.35 of the cut height RedLineYR are
                    // compared in plan.
                    if (Math.Abs(ReinforcementPointZRD[i, j] - RedLineYR) > 0.35)
                        continue;
                    double dx = ReinforcementPointXRD[i, j] - gx;
                    double dy = ReinforcementPointYRD[i, j] - gy;
                    // 0.000144 is 0.012 squared, so this compares plan distance against 1.2 cm
                    // without a square root. For example, dx 0.010 and dy 0.005 give 0.000125,
                    // which counts as linked.
                    if (dx * dx + dy * dy < 0.000144)
                        return true;
                }
            }
            return false;
        }

        //---------------------------------------------
        private void DrowRedline()// تحديد خط قطع القطاع الجانبي
        {
            // Every call starts pictureBox4 from a blank bitmap, so the previous cut line and
            // label vanish. The old image is disposed before the replacement to free its memory.
            Bitmap bmp;
            bmp = new Bitmap(BmpWidth2d, BmpHeight2d);
            if (pictureBox4.Image != null)//اذا كان للصورة صورة
            {
                pictureBox4.Image.Dispose();//الغاء الصورة
                pictureBox4.Image = null;
            }
            pictureBox4.Image = bmp;
            Graphics myGraphics;
            myGraphics = Graphics.FromImage(pictureBox4.Image);
            Font drawFont = new Font("Tahoma", 10, FontStyle.Bold, GraphicsUnit.Pixel);
            SolidBrush drawBrush = new SolidBrush(Color.Black);
            myGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            //Line		
            Pen Black = new Pen(Color.Red, 1);
            int PWidth = pictureBox4.Width;
            int PHeight = pictureBox4.Height;
            float l1x1 = 0;
            // The cut line is horizontal at height RedLineYR and spans the whole box width.
            float l1y1 = (float)(startY2d - RedLineYR * Zoom2d);
            float l1x2 = PWidth;
            float l1y2 = (float)(l1y1);
            myGraphics.DrawLine(Black, l1x1, l1y1, l1x2, l1y2);

            Black = new Pen(Color.Black, 1);
            // The dimension line is vertical, TheMaxWidth + 2 model units left of the origin, and
            // runs from Minval up to the cut line.
            l1x1 = startX2d - (float)((TheMaxWidth + 2) * Zoom2d);
            l1y1 = startY2d - (float)(Minval * Zoom2d);
            l1x2 = l1x1;
            l1y2 = startY2d - (float)(RedLineYR * Zoom2d);
            myGraphics.DrawLine(Black, l1x1, l1y1, l1x2, l1y2);

            // The label gives the cut height above Minval to 3 decimals. For example, Minval 0 and
            // RedLineYR 1.23456 give "1.235 m".
            string mytext = Math.Round(RedLineYR - Minval, 3).ToString() + " m";

            float PicWidths = (float)myGraphics.MeasureString(mytext, this.Font).Width / 2;
            // The text is 10 px right of the dimension line and starts half its measured width
            // above the line's midpoint.
            float TempX11 = l1x1 + 10;
            float TempY11 = (l1y1 + l1y2) / 2 - PicWidths;

            myGraphics.DrawString(mytext, drawFont, drawBrush, TempX11, TempY11);
        }

        //-------------------------------------------------
        private void DrowOverlyingSection()//اظهار القطعة العلوية
        {
            // Draws onto pictureBox2 a plan view of every span's section outline, each turned by
            // its frame's rotation and offset by its stored position.
            int ImageWidth = pictureBox2.Width;
            int ImageHeight = pictureBox2.Height;
            Bitmap bmp;
            bmp = new Bitmap(ImageWidth, ImageHeight);

            if (pictureBox2.Image != null)//اذا كان للصورة صورة
            {
                pictureBox2.Image.Dispose();//الغاء الصورة
                pictureBox2.Image = null;
            }
            pictureBox2.Image = bmp;
            Graphics myGraphics;
            myGraphics = Graphics.FromImage(pictureBox2.Image);
            Font drawFont = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            SolidBrush drawBrush = new SolidBrush(Color.Black);
            Pen Black = new Pen(Color.Black, 1);
            Pen Red = new Pen(Color.Red, 1);
            Pen Green = new Pen(Color.Green, 1);
            myGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            //--------------------------------------------------------------

            int PWidth = pictureBox4.Width;
            int PHeight = pictureBox4.Height;
            float l1x1 = 0;
            float l1y1 = 0;
            float l1x2 = 0;
            float l1y2 = 0;
            float l2x1 = 0;
            float l2y1 = 0;
            float l2x2 = 0;
            float l2y2 = 0;

            //--------------------------------------
            string mytext = "";
            int SpNum = F.AamoodElement[selectedAamood].SpanNumber;
            int MinX = 25;
            float MidiumX = pictureBox2.Width / 2;
            float MidiumY = pictureBox2.Height / 2;
            // The usable width leaves a 25 px margin on each side.
            double Wtop = pictureBox2.Width - 2 * MinX;
            double Maxim = 0;
            for (int Isp = 1; Isp <= SpNum; Isp++)
            {
                if (WidthSec[Isp] > Maxim) Maxim = WidthSec[Isp];
                if (HeightSec[Isp] > Maxim) Maxim = HeightSec[Isp];
            }
            // Scale2 fits the largest width or height over all spans into that width. For example,
            // a 300 px box gives 250 px, and a largest size of 0.6 gives about 416.7 px per unit.
            double Scale2 = Wtop / Maxim;
            for (int Isp = 1; Isp <= SpNum; Isp++)
            {
                // The loop walks the frames from the last span back to the first. Offsets are
                // taken relative to FrameDeltaX2[1]/FrameDeltaY2[1], so span 1's centre lands at
                // the picture centre.
                int FR = F.AamoodElement[selectedAamood].SpanBeams[SpNum - Isp + 1, 1];
                float midX = (float)(MidiumX + (FrameDeltaX2[SpNum - Isp + 1] - FrameDeltaX2[1]) * Scale2);
                float midY = (float)(MidiumY - (FrameDeltaY2[SpNum - Isp + 1] - FrameDeltaY2[1]) * Scale2);
                // Frame rotation angle (degrees) converted to radians and turned by 90°
                double TempAngle = -StructuralModelAnalysisBridge.GetFrameRotateAngle(FR) * Math.PI / 180 + Math.PI / 2;

                // The corner list repeats its first corner at the end. Drawing the four segments
                // between consecutive entries therefore closes the rectangle.
                double HSec = WidthSec[Isp] / 2;
                double Wsec = HeightSec[Isp] / 2;
                double[,] SectionPoint = { { HSec, Wsec }, { -HSec, Wsec }, { -HSec, -Wsec }, { HSec, -Wsec }, { HSec, Wsec } };
                PointF[] ArrSection = new PointF[5];
                for (int i2 = 0; i2 < 5; i2++)
                {
                    // This is a plane rotation by TempAngle, after which y is flipped for the
                    // screen. For example, a frame rotation of 0 gives TempAngle π/2, and the
                    // corner (HSec, Wsec) maps to (Wsec, −HSec).
                    double PointXNew = SectionPoint[i2, 0] * Math.Cos(TempAngle) + SectionPoint[i2, 1] * Math.Sin(TempAngle);
                    double PointYNew = -SectionPoint[i2, 0] * Math.Sin(TempAngle) + SectionPoint[i2, 1] * Math.Cos(TempAngle);
                    ArrSection[i2].X = (float)(midX + PointXNew * Scale2);
                    ArrSection[i2].Y = (float)(midY - PointYNew * Scale2);
                }
                for (int i2 = 0; i2 < 4; i2++)
                    myGraphics.DrawLine(Black, ArrSection[i2], ArrSection[i2 + 1]);
            }

            // axes in the lower-left corner ---
            float axisPad = 18f;
            // The fixed glyph sits 18 px in from the lower-left corner, with 28 px arrows: red X
            // to the right and green Y upward.
            float RedY = pictureBox2.Height - axisPad;
            float axisLen = 28f;
            myGraphics.DrawLine(Red, axisPad, RedY, axisPad + axisLen, RedY);  //Red X-axis
            myGraphics.DrawLine(Red, axisPad + axisLen, RedY, axisPad + axisLen - 5, RedY - 3);
            myGraphics.DrawLine(Red, axisPad + axisLen, RedY, axisPad + axisLen - 5, RedY + 3);
            myGraphics.DrawString("X", drawFont, new SolidBrush(Color.Red), axisPad + axisLen + 3, RedY - 8);
            myGraphics.DrawLine(Green, axisPad, RedY, axisPad, RedY - axisLen); //Green direction Y
            myGraphics.DrawLine(Green, axisPad, RedY - axisLen, axisPad - 3, RedY - axisLen + 5);
            myGraphics.DrawLine(Green, axisPad, RedY - axisLen, axisPad + 3, RedY - axisLen + 5);
            myGraphics.DrawString("Y", drawFont, new SolidBrush(Color.Green), axisPad - 4, RedY - axisLen - 14);
        }
        //-----------------------
        private void pictureBox4_MouseWheel(object sender, MouseEventArgs e)
        {
            // While the 3D GL tab is active, the wheel is forwarded to that view and the 2D view
            // is left untouched.
            if (IsGl3dTabActive)
            {
                ApplyGlExternalWheel(e.Delta);
                return;
            }
            if (!IsReinforcementDetailsTabActive) return;

            ViewportControl.ActivateFromEmbeddedTool(this);
            if (selectedAamood != 0)
            {
                // Each notch scales Zoom2d by 1.2, rounded to 2 decimals. Zooming in stops once
                // the rounded zoom reaches 500. Zooming out stops once the next step would not
                // exceed 10: 12 → 10 is refused, 12.5 → 10.42 is allowed.
                if (e.Delta > 0)
                {
                    if (Math.Round(Zoom2d) < 500)
                    {
                        MarkDetailingViewUserAdjusted();
                        Zoom2d = Math.Round(Zoom2d * 1.2, 2);
                        // The origin is recomputed so the model point recorded by MouseMove stays
                        // under the cursor pixel. For example, cursor 400, model X 2.0 and new
                        // zoom 120 give startX2d = 400 − 240 = 160, and 160 + 2.0·120 = 400.
                        startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                        startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                        TempX = lastzoomX2d;
                        TempY = lastzoomY2d;
                        Render2d();
                    }
                }
                else
                {
                    if (Math.Round(Zoom2d / 1.2, 2) > 10)
                    {
                        MarkDetailingViewUserAdjusted();
                        Zoom2d = Math.Round(Zoom2d / 1.2, 2);
                        startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                        startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                        TempX = lastzoomX2d;
                        TempY = lastzoomY2d;
                        Render2d();
                    }
                }
            }
        }

        private void pictureBox4_MouseMove(object sender, MouseEventArgs e)
        {
            if (selectedAamood != 0)
            {
                // This cursor pixel is the anchor the wheel and zoom buttons use.
                lastzoomX2d = e.X;
                lastzoomY2d = e.Y;

                // Middle button: pan the view
                if (e.Button == MouseButtons.Middle)
                {
                    // Panning adds the screen-cursor movement since the last event to the origin.
                    // xmove/ymove are set on MouseDown and refreshed here. Only every third move
                    // re-renders, to limit redraw cost.
                    timetodo = timetodo + 1;
                    MarkDetailingViewUserAdjusted();
                    startX2d = startX2d + System.Windows.Forms.Cursor.Position.X - xmove;
                    startY2d = startY2d + System.Windows.Forms.Cursor.Position.Y - ymove;
                    xmove = System.Windows.Forms.Cursor.Position.X;
                    ymove = System.Windows.Forms.Cursor.Position.Y;
                    if (timetodo > 2)
                    {
                        Render2d();
                        timetodo = 0;
                    }
                }
                else
                {
                    TempX = e.X;
                    TempY = e.Y;
                    // This inverts the view transform. For example, startX2d 160, Zoom2d 120 and
                    // cursor x 400 give X 2.0. The result is shown in the labels and saved as the
                    // zoom anchor.
                    TempX12Real = Math.Round((TempX - startX2d) / Zoom2d, 3);
                    TempY12Real = Math.Round((startY2d - TempY) / Zoom2d, 3);
                    lastzoomX2dR = TempX12Real;
                    lastzoomY2dR = TempY12Real;
                    LBLX.Visible = true;
                    LBLY.Visible = true;
                    LBLX.Text = "X= " + Convert.ToString(Math.Round(TempX12Real, 3));
                    LBLY.Text = "Y= " + Convert.ToString(Math.Round(TempY12Real, 3));

                    //---
                    if (e.Button != MouseButtons.Middle)
                    {
                        // MouseButtonsLeft records an ongoing left drag for MouseUp and
                        // pictureBox4Draw.
                        MouseButtonsLeft = 0;
                        if (e.Button == MouseButtons.Left)
                            MouseButtonsLeft = 1;
                        else MouseButtonsLeft = 0;
                        timetodo = timetodo + 1;
                        if (timetodo > 2)
                        {
                            if (e.Button == MouseButtons.Left)
                            {
                                // A left drag moves the cut line to the cursor height, clamped to
                                // [Minval, Maxval]. It uses the same every-third-event throttle as
                                // panning.
                                RedLineYR = (startY2d - TempY) / Zoom2d;
                                if (RedLineYR < Minval) RedLineYR = Minval;
                                if (RedLineYR > Maxval) RedLineYR = Maxval;
                                DrowRedline();
                            }
                            timetodo = 0;
                        }
                    } // end if e.Button != MouseButtons.Middle
                } // end else am Middle Button
            }
        }

        private void pictureBox4_MouseDown(object sender, MouseEventArgs e)
        {
            ViewportControl.ActivateFromEmbeddedTool(this);
            // With no column selected, only the detailing-only context menu responds.
            if (selectedAamood == 0)
            {
                if (DetailingOnlyMode && e.Button == MouseButtons.Right)
                    ShowViewContextMenu(pictureBox4, e.Location);
                return;
            }
            if (DetailingOnlyMode && e.Button == MouseButtons.Right)
            {
                ShowViewContextMenu(pictureBox4, e.Location);
                return;
            }

            if (selectedAamood != 0)
            {
                // The screen position seeds panning deltas. The control-relative point is the drag
                // start corner that pictureBox4Draw and MouseUp use.
                xmove = System.Windows.Forms.Cursor.Position.X;
                ymove = System.Windows.Forms.Cursor.Position.Y;
                xmove1 = e.X;
                ymove1 = e.Y;
                int Xup = 0;
                int Yup = 0;

                if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                {
                    // The cut height comes from TempY, the position stored by the latest
                    // non-middle MouseMove, clamped like a drag.
                    RedLineYR = (startY2d - TempY) / Zoom2d;
                    if (RedLineYR < Minval) RedLineYR = Minval;
                    if (RedLineYR > Maxval) RedLineYR = Maxval;
                    DrowRedline();
                }
            }
        }//--

        void pictureBox4_MouseUp(object sender, MouseEventArgs e)
        {
            if (selectedAamood != 0)
            {
                // Only a left drag is acted on. The flag is cleared and the cut-line overlay is
                // redrawn, which replaces the bitmap.
                if (MouseButtonsLeft == 1)
                {
                    MouseButtonsLeft = 0;

                    int CheckYorN = 0;
                    if (!(e.X < xmove1))
                        CheckYorN = 1;
                    if (e.X < xmove1)
                        CheckYorN = 2;

                    int Rect1, Rect2, Rect3, Rect4;
                    Rect1 = 0;
                    Rect2 = 0;
                    Rect3 = 0;
                    Rect4 = 0;
                    Rect1 = xmove1;
                    Rect3 = xmove1;
                    if (e.X > Rect1)
                        Rect1 = e.X;
                    if (e.X < Rect3)
                        Rect3 = e.X;
                    Rect2 = ymove1;
                    Rect4 = ymove1;
                    if (e.Y > Rect2)
                        Rect2 = e.Y;
                    if (e.Y < Rect4)
                        Rect4 = e.Y;

                    DrowRedline();
                }
            }
        }

        private void pictureBox4Draw()
        {
            // The overlay is always cleared. Content is drawn only while MouseButtonsLeft is 1.
            Bitmap bmp;
            bmp = new Bitmap(BmpWidth2d, BmpHeight2d);
            if (pictureBox4.Image != null)//اذا كان للصورة صورة
            {
                pictureBox4.Image.Dispose();//الغاء الصورة
                pictureBox4.Image = null;
            }
            pictureBox4.Image = bmp;

            if (MouseButtonsLeft == 1)
            {
                Graphics myGraphics;
                myGraphics = Graphics.FromImage(pictureBox4.Image);
                Pen Red = new Pen(Color.Black, 1);
                Font drawFont = new Font("Tahoma", 10, FontStyle.Bold, GraphicsUnit.Pixel);
                SolidBrush drawBrush = new SolidBrush(Color.Black);
                myGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // The dashed rectangle runs from the drag start to the last cursor position. Its
                // fifth point repeats the first, so the fill with alpha 30 covers a closed shape.
                float[] dashValues = { 5, 3, 5, 3 };
                Red.DashPattern = dashValues;
                Point[] myline = new Point[5];
                myline[(0)].X = xmove1;
                myline[(0)].Y = ymove1;
                myline[(1)].X = TempX;
                myline[(1)].Y = ymove1;
                myline[(2)].X = TempX;
                myline[(2)].Y = TempY;
                myline[(3)].X = xmove1;
                myline[(3)].Y = TempY;
                myline[(4)] = myline[(0)];
                myGraphics.DrawLine(Red, myline[(0)], myline[(1)]);
                myGraphics.DrawLine(Red, myline[(1)], myline[(2)]);
                myGraphics.DrawLine(Red, myline[(2)], myline[(3)]);
                myGraphics.DrawLine(Red, myline[(3)], myline[(4)]);
                //--------------
                using (Brush b = new SolidBrush(Color.FromArgb(30, Color.Orange)))
                {
                    myGraphics.FillPolygon(b, myline);
                }
                //--------------
                Pen Red2 = new Pen(Color.Red, 1);
                int PWidth = pictureBox4.Width;
                int PHeight = pictureBox4.Height;
                // Here RedLineYR is placed along x, giving a vertical red line across the whole
                // box height.
                int l1x1 = System.Convert.ToInt32(startX2d + RedLineYR * Zoom2d);
                int l1y1 = 0;
                int l1x2 = l1x1;
                int l1y2 = PHeight;
                myGraphics.DrawLine(Red2, l1x1, l1y1, l1x2, l1y2);
                //--------
                Red = new Pen(System.Drawing.Color.Black, 1);
                // The dimension line runs from Minval to RedLineYR, one model unit below the
                // origin. Its label is centred over it and lifted by DraftPointSlots pixels.
                l1x1 = System.Convert.ToInt32(startX2d + Minval * Zoom2d);
                l1y1 = (int)(startY2d + (-1) * Zoom2d);
                l1x2 = System.Convert.ToInt32(startX2d + RedLineYR * Zoom2d);
                l1y2 = l1y1;
                myGraphics.DrawLine(Red, l1x1, l1y1, l1x2, l1y2);

                string mytext = Math.Round(RedLineYR - Minval, 3).ToString() + " m";
                int PicWidths = System.Convert.ToInt32(myGraphics.MeasureString(mytext, this.Font).Width / 2);
                int TempX11 = (l1x1 + l1x2) / 2 - PicWidths;
                int TempY11 = l1y2 - DraftPointSlots;
                myGraphics.DrawString(mytext, drawFont, drawBrush, TempX11, TempY11);
            }
        }

        private void ColumnDesignerForm_Resize(object sender, EventArgs e)
        {
            // Detailing-only mode uses the embedded host layout and skips the normal tab refits.
            if (DetailingOnlyMode)
            {
                ApplyEmbeddedHostLayout();
                try { if (IsGl3dTabActive) LayoutGlTab(); } catch { }
                return;
            }

            // Each refit step is wrapped on its own, so an exception in one does not stop the
            // later steps.
            try { LayoutDataTab(); } catch { }

            try
            {
                // The diagram is redrawn only while tabPage1 is showing and a column is selected.
                if (tabControl1 != null && tabPage1 != null && ReferenceEquals(tabControl1.SelectedTab, tabPage1) && selectedAamood > 0)
                    DrawDiagram();
            }
            catch { }

            // Refit the detailing bitmaps to the tab size and redraw
            try
            {
                if (IsReinforcementDetailsTabActive && selectedAamood > 0 && pictureBox3 != null && tabPage2 != null)
                {
                    // The new bitmap size is the tab's client area minus toolStrip2's height, with
                    // at least AsawerTieSlots per side. Both picture boxes get the same size, so
                    // the overlay lines up with the drawing.
                    int w = Math.Max(AsawerTieSlots, tabPage2.ClientSize.Width);
                    int h = Math.Max(AsawerTieSlots, tabPage2.ClientSize.Height);
                    if (toolStrip2 != null) h = Math.Max(AsawerTieSlots, h - toolStrip2.Height);
                    BmpWidth2d = w;
                    BmpHeight2d = h;
                    pictureBox3.Width = BmpWidth2d;
                    pictureBox3.Height = BmpHeight2d;
                    if (pictureBox4 != null)
                    {
                        pictureBox4.Width = BmpWidth2d;
                        pictureBox4.Height = BmpHeight2d;
                    }
                    RenderDetailing2dFitted(false);
                }
            }
            catch { }

            try { if (IsGl3dTabActive) LayoutGlTab(); } catch { }
        }

        //--------------------------------------------
        private void ColumnDesignerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disposal of the GL view runs first on every close attempt.
            try { DisposeGlView(); } catch { }
            // When side effects are suppressed, the dirty flag is cleared and nothing is saved or
            // redrawn.
            if (SuppressCloseSideEffects)
            {
                TheFileIsChanged = 0;
                return;
            }

            // Closes driven by the application, the owner form, shutdown or Task Manager flush
            // changes without a prompt.
            if (e.CloseReason == CloseReason.ApplicationExitCall ||
                e.CloseReason == CloseReason.FormOwnerClosing ||
                e.CloseReason == CloseReason.WindowsShutDown ||
                e.CloseReason == CloseReason.TaskManagerClosing)
            {
                FlushDirtyChangesSilent();
                return;
            }

            // A false result from the prompt cancels the close.
            if (!PromptAndFlushDirtyChanges())
            {
                e.Cancel = true;
                return;
            }

            // Only a top-level form rebuilds the surface frames and redraws the main 2D, elevation
            // and 3D views. If loading analysis results fails, IfAnalysis is reset to 0.
            if (!TopLevel) return;

            try { AmsDraw.MakeAllSurfaceFrames(); } catch { }
            DROWcls drowcls = new DROWcls();
            drowcls.Render2d();
            drowcls.Renderelev();
            drowcls.Render3d();

            if (Myglobals.IfAnalysis == 1)
            {
                try { AnalysisModel.LoadResaults(); }
                catch { Myglobals.IfAnalysis = 0; }
            }

        }



        //------ Overwrite --------  

        private void saveto()
        {
            // The current column and its section size arrays are handed to ForColumnDesigner,
            // which writes them back. The file is then marked as changed.
            ForColumnDesigner forColumnDesigner = new ForColumnDesigner(this);
            forColumnDesigner.selectedAamood = selectedAamood;
            forColumnDesigner.WidthSec = WidthSec;
            forColumnDesigner.HeightSec = HeightSec;
            forColumnDesigner.OverWriteSections();

            Myglobals.TheFileIsChanged = 1;


        }



        private void arrangeOverlay()
        {
            // arrangeOverlay is called with mode 1. Then bars are computed with option 2 when
            // checkBox1 is checked, otherwise 1.
            ForColumnDesigner ab = new ForColumnDesigner(this);
            ab.WidthSec = WidthSec;
            ab.HeightSec = HeightSec;
            ab.arrangeOverlay(selectedAamood, 1);

            int checky = 1;
            if (checkBox1.Checked == true) checky = 2;
            ab.CalculateAsawerandBars(selectedAamood, checky);
            FillInTable();
            // Clearing the user-adjusted flag lets the fitted render reframe the detailing view
            // after the rearrangement.
            _detailingViewUserAdjusted = false;
            RenderDetailing2dFitted(true);
            TheFileIsChanged = 1;



        }
        //------------------------------
        private void SetOverlayStyle(int style)
        {
            if (selectedAamood == 0) return;
            // The undo snapshot is taken before Styled changes, so the new style and the
            // arrangement that follows can be undone together.
            PushUndoSnapshot();
            F.AamoodElement[selectedAamood].Styled = style;
            arrangeOverlay();
        }
        //--------------------------------
        void radioButton12_Click(object sender, EventArgs e)
        {
            // The radio buttons from 11 to 19 map to style numbers 1 to 9.
            SetOverlayStyle(2);
        }

        //------------------
        void radioButton11_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(1);
        }
        //--------------------------------
        void radioButton14_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(4);
        }
        //--------------------------------
        void radioButton13_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(3);
        }
        //-------------------
        void radioButton16_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(6);
        }
        //---------------------------
        void radioButton15_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(5);
        }
        //---------------------------
        void radioButton18_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(8);
        }
        //---------------------------
        void radioButton17_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(7);
        }
        //---------------------------
        void radioButton19_Click(object sender, EventArgs e)
        {
            SetOverlayStyle(9);
        }
        //---------------------------
        private void radioButton3_Click(object sender, EventArgs e)
        {
            // radioButton3 to radioButton6 set anySide to 1 to 4. DrawElevationAxes treats 2 and 4
            // as X-facing views.
            anySide = 1;
            OnSideViewChanged();
        }
        //------
        void radioButton4_Click(object sender, EventArgs e)
        {
            anySide = 2;
            OnSideViewChanged();
        }
        //------
        void radioButton5_Click(object sender, EventArgs e)
        {
            anySide = 3;
            OnSideViewChanged();
        }
        //------
        void radioButton6_Click(object sender, EventArgs e)
        {
            anySide = 4;
            OnSideViewChanged();
        }

        // Redraws the detailing and updates the 3D camera after the side view changes
        private void OnSideViewChanged()
        {
            if (selectedAamood == 0) return;
            RenderDetailing2dFitted(false);
            // A failure while moving the 3D camera is ignored, so the 2D redraw still stands.
            try { if (_glView != null) _glView.ApplySideViewCamera(); }
            catch { }
        }



        private void toolStripButton65_Click(object sender, EventArgs e)
        {
            // Toggles the button check and DrowGrid between 0 and 1, then re-renders.
            if (toolStripButton65.Checked == true)
            {
                toolStripButton65.Checked = false;
                DrowGrid = 0;
            }
            else
            {
                toolStripButton65.Checked = true;
                DrowGrid = 1;
            }
            Render2d();

        }
        private void toolStripButton19_Click(object sender, EventArgs e)
        {
            // Toggles the button check together with groupBox6's visibility.
            if (toolStripButton19.Checked == true)
            {
                toolStripButton19.Checked = false;
                groupBox6.Visible = false;
            }
            else
            {
                toolStripButton19.Checked = true;
                groupBox6.Visible = true;
            }


        }
        //------
        // Zoom in by 20%
        private void toolStripButton34_Click(object sender, EventArgs e)
        {
            // Zooms in around the last position MouseMove recorded, using the same limits and
            // anchoring as the wheel.
            if (Math.Round(Zoom2d) < 500)
            {
                {
                    MarkDetailingViewUserAdjusted();
                    Zoom2d = Math.Round(Zoom2d * 1.2, 2);
                    startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                    startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                    TempX = lastzoomX2d;
                    TempY = lastzoomY2d;
                    Render2d();
                }
            }
        }
        //------
        private void toolStripButton33_Click(object sender, EventArgs e)
        {
            // Zooms out by a factor of 1.2 while the rounded result stays above 10, anchored at
            // the last recorded cursor position.
            if (Math.Round(Zoom2d / 1.2, 2) > 10)
            {
                MarkDetailingViewUserAdjusted();
                Zoom2d = Math.Round(Zoom2d / 1.2, 2);
                startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                TempX = lastzoomX2d;
                TempY = lastzoomY2d;
                Render2d();
            }
        }





        /// <summary>
        /// The grid reuses its editing control, so the filter is removed before it is added. This
        /// prevents duplicate handlers and leaves the columns not listed unfiltered.
        /// </summary>
        private void SpansData1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {// From: https://stackoverflow.com/questions/5299777/allow-only-numbers-in-datagridview-column.
            // Allows only digits and a dot

            e.Control.KeyPress -= new KeyPressEventHandler(ColumnKeyPress);
            if (SpansData1.CurrentCell.ColumnIndex == 3 ||
                SpansData1.CurrentCell.ColumnIndex == 4)
            {
                TextBox tb = e.Control as TextBox;
                if (tb != null)
                {
                    tb.KeyPress += new KeyPressEventHandler(ColumnKeyPress);
                }
            }
        }
        private void SpansData2_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {// From: https://stackoverflow.com/questions/5299777/allow-only-numbers-in-datagridview-column.
            // Allows only digits and a dot

            e.Control.KeyPress -= new KeyPressEventHandler(ColumnKeyPress);
            // In this grid, only columns 4, 6, 7, 8 and 9 get the numeric filter.
            if (SpansData2.CurrentCell.ColumnIndex == 4 ||
                SpansData2.CurrentCell.ColumnIndex == 6 ||
                SpansData2.CurrentCell.ColumnIndex == 7 ||
                SpansData2.CurrentCell.ColumnIndex == 8 ||
                SpansData2.CurrentCell.ColumnIndex == 9)
            {
                TextBox tb = e.Control as TextBox;
                if (tb != null)
                {
                    tb.KeyPress += new KeyPressEventHandler(ColumnKeyPress);
                }
            }

        }
        private void ColumnKeyPress(object sender, KeyPressEventArgs e)
        {
            // From: https://stackoverflow.com/questions/5299777/allow-only-numbers-in-datagridview-column.
            // Allows only digits and a dot
            if (!char.IsControl(e.KeyChar)
                & !char.IsDigit(e.KeyChar)
                & (e.KeyChar != '.'))
            {
                // Control keys such as Backspace pass through. Any other key that is not a digit
                // or a dot is swallowed.
                e.Handled = true;
            }

            // Only one dot is allowed
            if (e.KeyChar == '.' & (sender as TextBox).Text.IndexOf('.') > -1)
            {
                // The dot check looks at the whole current text of the box.
                e.Handled = true;
            }

        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            // Export is refused unless the license is the full version.
            if (License.IsFullVersion == false)
            {
                MessageBox.Show("This feature is only available in the activated version!");
                return;
            }
            string sMsg;
            string sTitle = "AMS";
            // TheLanguage 1 and 2 select the Arabic and Russian prompts; any other value selects
            // English.
            if (Myglobals.TheLanguage == 1)
                sMsg = "تصدير التسليح:\nYes = DXF أصلي (مستحسن)\nNo = AutoCAD\nCancel = إلغاء";
            else if (Myglobals.TheLanguage == 2)
                sMsg = "Экспорт армирования:\nYes = DXF (рекомендуется)\nNo = AutoCAD\nCancel = Отмена";
            else
                sMsg = "Export reinforcement:\nYes = Native DXF (recommended)\nNo = AutoCAD\nCancel = Cancel";

            // Yes exports native DXF and, only when that export succeeds, offers to place the
            // column on a sheet. No opens the AutoCAD route, and Cancel does nothing.
            var r = MessageBox.Show(sMsg, sTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (r == DialogResult.Yes)
            {
                if (ColumnDxfExporter.TryExportWithDialog(this))
                    TryOfferPlaceColumnOnSheet();
            }
            else if (r == DialogResult.No)
            {
                openAutocad();
            }
        }

    }
}
