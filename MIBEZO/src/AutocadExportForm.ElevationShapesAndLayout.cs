/*
 * Projects the model's joints onto a chosen elevation plane, builds four-corner outlines of frame
 * members in that projected 2D space, and prepares the export dialog. GetElevationVariants derives
 * plane coefficients from the elevation's defining points and fills JointXelev and JointYelev for
 * every joint. CalculateFrameShapeRealHECAD reads those projected coordinates, so it depends on
 * GetElevationVariants having run for the same elevation first. Its result is left in
 * ShapePointNumberE and the 1-based ShapePointX2DE and ShapePointY2DE arrays. The Load handler
 * localizes the captions, fills the plan and elevation lists and keeps Myglobals.Selectedelev
 * within the list.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AutocadExportForm : Form
    {
        /// <summary>
        /// Fits a plane through elevation points 1, 2 and a third point found by search, storing it
        /// as VarA·x + VarB·y + VarC·z + VarD = 0. It then projects every joint into elevation
        /// coordinates.
        /// </summary>
        private void GetElevationVariants(int Selectedelev)
        {
            double firstX = Myglobals.elevPointX[Selectedelev, 1];
            double firstY = Myglobals.elevPointY[Selectedelev, 1];
            double firstZ = Myglobals.elevPointZ[Selectedelev, 1];
            double secondX = Myglobals.elevPointX[Selectedelev, 2];
            double secondY = Myglobals.elevPointY[Selectedelev, 2];
            double secondZ = Myglobals.elevPointZ[Selectedelev, 2];
            double thirdX = 0.0;
            double thirdY = 0.0;
            double thirdZ = 0.0;
            double firstEdgeX;
            double secondEdgeX;
            double firstEdgeY;
            double secondEdgeY;
            double firstEdgeZ;
            double secondEdgeZ;
            // Takes the first point from index 3 on that differs from point 1 in plan, has all
            // three coordinates nonzero and lies at least 1.0 from point 2 in plan. If none
            // qualifies, the third point stays at the last one that differed from point 1, or at
            // zeros if no point differed.
            for (int index = 3; index <= Myglobals.elevPointNumbers[Selectedelev]; ++index)
            {
                if (Myglobals.elevPointX[Selectedelev, index] != firstX || Myglobals.elevPointY[Selectedelev, index] != firstY)
                {
                    thirdX = Myglobals.elevPointX[Selectedelev, index];
                    thirdY = Myglobals.elevPointY[Selectedelev, index];
                    thirdZ = Myglobals.elevPointZ[Selectedelev, index];
                    // For example, with point 2 at (0, 0), a candidate at (0.6, 0.8) lies exactly
                    // 1.0 away and is accepted.
                    if (thirdX != 0.0 & thirdY != 0.0 & thirdZ != 0.0 && Math.Sqrt(Math.Pow(thirdX - secondX, 2.0) + Math.Pow(thirdY - secondY, 2.0)) >= 1.0)
                        break;
                }
            }
            // The edge vectors run from point 1 to points 2 and 3. Their cross product is the
            // plane normal.
            firstEdgeX = secondX - firstX;
            secondEdgeX = thirdX - firstX;
            firstEdgeY = secondY - firstY;
            secondEdgeY = thirdY - firstY;
            firstEdgeZ = secondZ - firstZ;
            secondEdgeZ = thirdZ - firstZ;
            // Worked case: points (0,0,0), (1,0,0) and (0,0,1) give edges (1,0,0) and (0,0,1), so
            // A=0, B=-1, C=0 and D=0, which is the plane y = 0.
            VarA = firstEdgeY * secondEdgeZ - firstEdgeZ * secondEdgeY;
            VarB = firstEdgeZ * secondEdgeX - firstEdgeX * secondEdgeZ;
            VarC = firstEdgeX * secondEdgeY - firstEdgeY * secondEdgeX;
            // VarD makes the plane pass through point 1.
            VarD = -VarA * firstX - VarB * firstY - VarC * firstZ;
            // Joints are numbered from 1 to GetJointCount, so JointXelev and JointYelev need at
            // least count+1 slots.
            for (int index = 1; index <= StructuralModelAnalysisBridge.GetJointCount(); ++index)
            {
                double X = StructuralModelAnalysisBridge.GetX(index);
                double Y = StructuralModelAnalysisBridge.GetY(index);
                double Z = StructuralModelAnalysisBridge.GetZ(index);
                // The projected result comes back through AmsDraw.Xdouble and AmsDraw.Ydouble.
                // Those are read straight after the call, before any other call can overwrite
                // them.
                AmsDraw.getElevationPoint(X, Y, Z, Selectedelev, 1.0);
                JointXelev[index] = (float)AmsDraw.Xdouble;
                JointYelev[index] = (float)AmsDraw.Ydouble;
            }
        }

        /// <summary>
        /// Builds a four-point outline of frame i as seen in elevation Selectedelev, using the
        /// projected end joints, the section sizes, the end offsets and the frame rotation.
        /// </summary>
        public void CalculateFrameShapeRealHECAD(int i, int Selectedelev)
        {
            double FrameRotateAngle = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            // Each section property is looked up on its own. A missing section gives 0, or an
            // empty designation. Depth falls back from D to HT when D is 0.
            double sectionDepth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection1) && structuralSection1 != null ? structuralSection1.D : 0.0;
            if (sectionDepth == 0.0)
                sectionDepth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection2) && structuralSection2 != null ? structuralSection2.HT : 0.0;
            double sectionWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection3) && structuralSection3 != null ? structuralSection3.BF : 0.0;
            double A = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection4) && structuralSection4 != null ? structuralSection4.B : 0.0;
            // Width falls back from BF to B, and after that to the depth.
            if (sectionWidth == 0.0)
                sectionWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection5) && structuralSection5 != null ? structuralSection5.B : 0.0;
            double BFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection6) && structuralSection6 != null ? structuralSection6.BFB : 0.0;
            double TF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection7) && structuralSection7 != null ? structuralSection7.TF : 0.0;
            double TFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection8) && structuralSection8 != null ? structuralSection8.TFB : 0.0;
            double TW = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection9) && structuralSection9 != null ? structuralSection9.TW : 0.0;
            double X1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection10) && structuralSection10 != null ? structuralSection10.X : 0.0;
            double Y1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection11) && structuralSection11 != null ? structuralSection11.Y : 0.0;
            string Designation = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection12) && structuralSection12 != null ? structuralSection12.Designation : string.Empty;
            if (sectionWidth == 0.0)
                sectionWidth = sectionDepth;
            // Compound shapes replace the width. For "2L" with B = 0.1 and BFB = 0.01 the width is
            // 2·0.1 + 0.01 = 0.21. "L" and "R" use B alone. "2C" doubles the width found so far
            // and adds BFB.
            if (Designation == "2L")
                sectionWidth = 2.0 * A + BFB;
            if (Designation == "L" | Designation == "R")
                sectionWidth = A;
            if (Designation == "2C")
                sectionWidth = 2.0 * sectionWidth + BFB;
            int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            double firstEndX = JointXelev[joint1];
            double firstEndY = JointYelev[joint1];
            double secondEndX = JointXelev[joint2];
            double secondEndY = JointYelev[joint2];
            double angle1 = Math.Atan2(firstEndY - secondEndY, secondEndX - firstEndX);
            double drawnThickness = 0.0;
            double sectionStartX = Myglobals.elevPointX[Selectedelev, 1];
            double sectionStartY = Myglobals.elevPointY[Selectedelev, 1];
            double sectionStartZ = Myglobals.elevPointZ[Selectedelev, 1];
            // The elevation's end point is taken at index 1 + AllLevels. sectionAngle is the plan
            // direction of the elevation, in degrees, brought into [0, 360). Start (0,0) and end
            // (0,-5) give -90, which becomes 270.
            double sectionEndX = Myglobals.elevPointX[Selectedelev, 1 + DROWcls.AllLevels];
            double sectionEndY = Myglobals.elevPointY[Selectedelev, 1 + DROWcls.AllLevels];
            double sectionAngle = Math.Atan2(sectionEndY - sectionStartY, sectionEndX - sectionStartX) * 180.0 / Math.PI;
            if (sectionAngle < 0.0)
                sectionAngle += 360.0;
            // A single subtraction wraps the sum. For example, 270 + 120 = 390 becomes 30, which
            // lies outside both the 45–135 and the 225–315 bands, so the X offsets are used.
            double rotatedAngle = sectionAngle + FrameRotateAngle;
            if (rotatedAngle > 360.0)
                rotatedAngle -= 360.0;
            ShapePointNumberE = 0;
            double offsetScale = 1.0;
            // Ends whose projected heights differ by less than 0.01 are drawn as a level member
            // hanging below its line. Every other member is drawn as a band centred on its axis.
            if (Math.Abs(firstEndY - secondEndY) < 0.01)
            {
                double firstOffset = 0.0;
                double secondOffset = 0.0;
                double FrameDeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double FrameDeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // In this branch the thickness depends only on the frame's own rotation, while the
                // offsets depend on rotatedAngle. A rotation of 90 draws the width, and a rotation
                // of 0 draws the depth.
                if (FrameRotateAngle > 45.0 & FrameRotateAngle < 135.0 || FrameRotateAngle > 225.0 & FrameRotateAngle < 315.0)
                    drawnThickness = sectionWidth;
                else
                    drawnThickness = sectionDepth;
                // Y-direction end offsets apply when the rotated angle lies in the 45–135 or
                // 225–315 band. Otherwise the X-direction offsets apply.
                if (rotatedAngle > 45.0 & rotatedAngle < 135.0 || rotatedAngle > 225.0 & rotatedAngle < 315.0)
                {
                    firstOffset = StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
                    secondOffset = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    firstOffset = StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
                    secondOffset = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }
                double shapeStartX = firstEndX + firstOffset * offsetScale;
                double shapeEndX = secondEndX + secondOffset * offsetScale;
                // Z offsets are subtracted, which lowers each end. offsetScale is a scale of 1.0 applied
                // to every offset.
                double shapeStartY = firstEndY - FrameDeltaZ1 * offsetScale;
                double shapeEndY = secondEndY - FrameDeltaZ2 * offsetScale;
                double angle2 = Math.Atan2(shapeStartY - shapeEndY, shapeEndX - shapeStartX);
                double sinPart = drawnThickness * Math.Sin(angle2);
                double cosPart = drawnThickness * Math.Cos(angle2);
                // The absolute values make the outline always extend downward from the member
                // line, whichever way the member runs.
                double shiftX = Math.Abs(sinPart * offsetScale);
                double shiftY = Math.Abs(cosPart * offsetScale);
                ShapePointNumberE = 4;
                ShapePointX2DE[1] = (float)shapeStartX;
                ShapePointY2DE[1] = (float)shapeStartY;
                ShapePointX2DE[2] = (float)shapeEndX;
                ShapePointY2DE[2] = (float)shapeEndY;
                ShapePointX2DE[3] = (float)shapeEndX;
                // Points 1 and 2 are the top edge at the offset ends, and points 3 and 4 lie shiftY
                // lower. For a level member cos(angle2)=1, so shiftY is the full depth: a depth of
                // 0.5 below a line at 3.0 puts the bottom at 2.5.
                ShapePointY2DE[3] = (float)(shapeEndY - shiftY);
                ShapePointX2DE[4] = (float)shapeStartX;
                ShapePointY2DE[4] = (float)(shapeStartY - shiftY);
            }
            else
            {
                double firstOffset = 0.0;
                double secondOffset = 0.0;
                double FrameDeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double FrameDeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // In the sloped or vertical branch, both the thickness and the offset direction
                // are chosen from rotatedAngle.
                if (rotatedAngle > 45.0 & rotatedAngle < 135.0 || rotatedAngle > 225.0 & rotatedAngle < 315.0)
                {
                    drawnThickness = sectionWidth;
                    firstOffset = StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
                    secondOffset = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    drawnThickness = sectionDepth;
                    firstOffset = StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
                    secondOffset = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }
                double shapeStartX = firstEndX + firstOffset * offsetScale;
                double shapeEndX = secondEndX + secondOffset * offsetScale;
                double shapeStartY = firstEndY - FrameDeltaZ1 * offsetScale;
                double shapeEndY = secondEndY - FrameDeltaZ2 * offsetScale;
                double angle2 = Math.Atan2(shapeStartY - shapeEndY, shapeEndX - shapeStartX);
                // These are half-width offsets (sin, cos)·drawnThickness/2 applied either side of each end.
                // For a vertical member angle2 is ±90°, so a width of 0.4 puts the corners 0.2 to
                // each side with no vertical shift.
                double sinPart = drawnThickness * Math.Sin(angle2) / 2.0;
                double cosPart = drawnThickness * Math.Cos(angle2) / 2.0;
                double shiftX = sinPart * offsetScale;
                double shiftY = cosPart * offsetScale;
                ShapePointNumberE = 4;
                // The corners go start-minus, start-plus, end-plus, end-minus, so the four points
                // trace the outline in order without crossing.
                ShapePointX2DE[1] = (float)(shapeStartX - shiftX);
                ShapePointY2DE[1] = (float)(shapeStartY - shiftY);
                ShapePointX2DE[2] = (float)(shapeStartX + shiftX);
                ShapePointY2DE[2] = (float)(shapeStartY + shiftY);
                ShapePointX2DE[3] = (float)(shapeEndX + shiftX);
                ShapePointY2DE[3] = (float)(shapeEndY + shiftY);
                ShapePointX2DE[4] = (float)(shapeEndX - shiftX);
                ShapePointY2DE[4] = (float)(shapeEndY - shiftY);
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is released only on an explicit dispose, not on
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new System.Windows.Forms.Button();
            button2 = new System.Windows.Forms.Button();
            listBox1 = new System.Windows.Forms.ListBox();
            listBox2 = new System.Windows.Forms.ListBox();
            radioButton1 = new System.Windows.Forms.RadioButton();
            radioButton2 = new System.Windows.Forms.RadioButton();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(71, 338);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 0;
            button1.Text = "Export";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(170, 338);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 1;
            button2.Text = "Cancel";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(button2_Click);
            // 
            // listBox1
            // 
            listBox1.FormattingEnabled = true;
            listBox1.Location = new System.Drawing.Point(12, 25);
            listBox1.Name = "listBox1";
            listBox1.Size = new System.Drawing.Size(149, 225);
            listBox1.TabIndex = 34;
            // 
            // listBox2
            // 
            listBox2.FormattingEnabled = true;
            listBox2.Location = new System.Drawing.Point(167, 25);
            listBox2.Name = "listBox2";
            listBox2.Size = new System.Drawing.Size(149, 225);
            listBox2.TabIndex = 35;
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Checked = true;
            radioButton1.Location = new System.Drawing.Point(12, 277);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new System.Drawing.Size(45, 17);
            radioButton1.TabIndex = 36;
            radioButton1.TabStop = true;
            radioButton1.Text = "Plan";
            radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Location = new System.Drawing.Point(12, 300);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new System.Drawing.Size(69, 17);
            radioButton2.TabIndex = 37;
            radioButton2.Text = "Elevation";
            radioButton2.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(59, 13);
            label1.TabIndex = 38;
            label1.Text = "Select Plan";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(164, 9);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(83, 13);
            label2.TabIndex = 39;
            label2.Text = "Select Elevation";
            // 
            // AutocadExportForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(332, 374);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(radioButton2);
            Controls.Add(radioButton1);
            Controls.Add(listBox2);
            Controls.Add(listBox1);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "AutocadExportForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Export to AutoCAD";
            Load += new System.EventHandler(AutocadExportForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Localizes the captions, fills the plan and elevation lists, and restores the earlier
        /// selections.
        /// </summary>
        private void AutocadExportForm_Load(object sender, EventArgs e)
        {
            // Language codes 1 and 2 replace the designer's English captions. Any other value
            // keeps them.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "تصدير إلى AUTOCAD";
                button1.Text = "تصدير";
                button2.Text = "إلغاء";
                label1.Text = "اختر المنسوب";
                label2.Text = "اختر المقطع الشاقولي";
                radioButton1.Text = "منسوب";
                radioButton2.Text = "مقطع شاقولي";
            }

            if (Myglobals.TheLanguage == 2)
            {
                Text = "Экспорт в AUTOCAD";
                button1.Text = "Экспорт";
                button2.Text = "Отмена";
                label1.Text = "Выберите отметку";
                label2.Text = "Выберите вертикальный разрез";
                radioButton1.Text = "Отметка";
                radioButton2.Text = "Вертикальный разрез";
            }

            // Levels are listed from the top down, so list position p holds level AllLevels − p.
            for (int index = DROWcls.AllLevels; index >= 1; index += -1)
            {
                listBox1.Items.Add(DROWcls.levelName[index]);
            }

            // With AllLevels = 5 and SelectedStory = 2, the index is 3, and the fourth entry is
            // levelName[2].
            listBox1.SelectedIndex = DROWcls.AllLevels - Myglobals.SelectedStory;


            // A grid line that cannot be found still adds an empty entry. This keeps list position
            // index−1 matched to elevation number index.
            for (int index = 1; index <= Myglobals.elevNumbers; ++index)
                listBox2.Items.Add(GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[index], out StructuralGridLine gridLine) && gridLine != null ? gridLine.Name : string.Empty);

            // A zero or out-of-range stored elevation resets to 1, because the list selection is
            // Selectedelev − 1.
            if (Myglobals.Selectedelev == 0)
                Myglobals.Selectedelev = 1;
            if (Myglobals.Selectedelev > listBox2.Items.Count)
                Myglobals.Selectedelev = 1;
            // A model without elevations leaves the list empty and nothing selected.
            if (listBox2.Items.Count > 0) listBox2.SelectedIndex = Myglobals.Selectedelev - 1;
        }
    }
}
