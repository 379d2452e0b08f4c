using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AutocadExportForm : Form
    {
        private void GetElevationVariants(int Selectedelev)
        {
            double num1 = Myglobals.elevPointX[Selectedelev, 1];
            double num2 = Myglobals.elevPointY[Selectedelev, 1];
            double num3 = Myglobals.elevPointZ[Selectedelev, 1];
            double num4 = Myglobals.elevPointX[Selectedelev, 2];
            double num5 = Myglobals.elevPointY[Selectedelev, 2];
            double num6 = Myglobals.elevPointZ[Selectedelev, 2];
            double num7 = 0.0;
            double num8 = 0.0;
            double num9 = 0.0;
            double num10;
            double num11;
            double num12;
            double num13;
            double num14;
            double num15;
            // This looks for a third point on the section. Its XY must differ from point 1, none
            // of its coordinates may be exactly zero, and it must lie at least 1.0 from point 2 in
            // plan. If no point qualifies, the last point whose XY differed from point 1 is used,
            // or zeros if there was none.
            for (int index = 3; index <= Myglobals.elevPointNumbers[Selectedelev]; ++index)
            {
                if (Myglobals.elevPointX[Selectedelev, index] != num1 || Myglobals.elevPointY[Selectedelev, index] != num2)
                {
                    num7 = Myglobals.elevPointX[Selectedelev, index];
                    num8 = Myglobals.elevPointY[Selectedelev, index];
                    num9 = Myglobals.elevPointZ[Selectedelev, index];
                    if (num7 != 0.0 & num8 != 0.0 & num9 != 0.0 && Math.Sqrt(Math.Pow(num7 - num4, 2.0) + Math.Pow(num8 - num5, 2.0)) >= 1.0)
                        break;
                }
            }
            num10 = num4 - num1;
            num11 = num7 - num1;
            num12 = num5 - num2;
            num13 = num8 - num2;
            num14 = num6 - num3;
            num15 = num9 - num3;
            // The normal (A,B,C) of the section plane is the cross product of P2-P1 and P3-P1. D
            // puts P1 on the plane A·x+B·y+C·z+D=0. Example: P1 at the origin, P2-P1=(10,0,0) and
            // P3-P1=(0,0,3) give A=0, B=-30, C=0, D=0, which is the plane y=0.
            VarA = num12 * num15 - num14 * num13;
            VarB = num14 * num11 - num10 * num15;
            VarC = num10 * num13 - num12 * num11;
            VarD = -VarA * num1 - VarB * num2 - VarC * num3;
            for (int index = 1; index <= StructuralModelAnalysisBridge.GetJointCount(); ++index)
            {
                double X = StructuralModelAnalysisBridge.GetX(index);
                double Y = StructuralModelAnalysisBridge.GetY(index);
                double Z = StructuralModelAnalysisBridge.GetZ(index);
                // Results come back through AmsDraw.Xdouble and Ydouble, so each must be read
                // before the next call. Joints are numbered from 1, so JointXelev and JointYelev
                // must hold index GetJointCount().
                AmsDraw.getElevationPoint(X, Y, Z, Selectedelev, 1.0);
                JointXelev[index] = (float)AmsDraw.Xdouble;
                JointYelev[index] = (float)AmsDraw.Ydouble;
            }
        }

        public void CalculateFrameShapeRealHECAD(int i, int Selectedelev)
        {
            double FrameRotateAngle = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            double num1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection1) && structuralSection1 != null ? structuralSection1.D : 0.0;
            if (num1 == 0.0)
                num1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection2) && structuralSection2 != null ? structuralSection2.HT : 0.0;
            // Width falls back from BF to B, and then below to the depth, so a section with no
            // width is drawn square. A section missing from the store gives zero for every
            // dimension.
            double num2 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection3) && structuralSection3 != null ? structuralSection3.BF : 0.0;
            double A = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection4) && structuralSection4 != null ? structuralSection4.B : 0.0;
            if (num2 == 0.0)
                num2 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection5) && structuralSection5 != null ? structuralSection5.B : 0.0;
            double BFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection6) && structuralSection6 != null ? structuralSection6.BFB : 0.0;
            double TF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection7) && structuralSection7 != null ? structuralSection7.TF : 0.0;
            double TFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection8) && structuralSection8 != null ? structuralSection8.TFB : 0.0;
            double TW = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection9) && structuralSection9 != null ? structuralSection9.TW : 0.0;
            double X1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection10) && structuralSection10 != null ? structuralSection10.X : 0.0;
            double Y1 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection11) && structuralSection11 != null ? structuralSection11.Y : 0.0;
            string Designation = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection structuralSection12) && structuralSection12 != null ? structuralSection12.Designation : string.Empty;
            if (num2 == 0.0)
                num2 = num1;
            // Compound sections work as follows. 2L spans two leg widths B plus the gap BFB, so
            // B=100 and BFB=10 give 210. L and R use B alone. 2C doubles the flange width and adds
            // BFB.
            if (Designation == "2L")
                num2 = 2.0 * A + BFB;
            if (Designation == "L" | Designation == "R")
                num2 = A;
            if (Designation == "2C")
                num2 = 2.0 * num2 + BFB;
            int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            double num3 = JointXelev[joint1];
            double num4 = JointYelev[joint1];
            double num5 = JointXelev[joint2];
            double num6 = JointYelev[joint2];
            double angle1 = Math.Atan2(num4 - num6, num5 - num3);
            double num7 = 0.0;
            double num8 = Myglobals.elevPointX[Selectedelev, 1];
            double num9 = Myglobals.elevPointY[Selectedelev, 1];
            double num10 = Myglobals.elevPointZ[Selectedelev, 1];
            double num11 = Myglobals.elevPointX[Selectedelev, 1 + DROWcls.AllLevels];
            double num12 = Myglobals.elevPointY[Selectedelev, 1 + DROWcls.AllLevels];
            // This is the section direction in plan, from point 1 to point 1+AllLevels, in degrees
            // within [0, 360).
            double num13 = Math.Atan2(num12 - num9, num11 - num8) * 180.0 / Math.PI;
            if (num13 < 0.0)
                num13 += 360.0;
            // The sum is wrapped only once, so it stays within [0, 360] only for frame rotations
            // between 0 and 360.
            double num14 = num13 + FrameRotateAngle;
            if (num14 > 360.0)
                num14 -= 360.0;
            // This is cleared first; either branch then fills corners 1 to 4 in drawing order.
            ShapePointNumberE = 0;
            double num15 = 1.0;
            // Projected end heights within 0.01 of each other mean a level member in this view. It
            // is drawn hanging below its joint line, while any other member is drawn centred on
            // its axis.
            if (Math.Abs(num4 - num6) < 0.01)
            {
                double val1 = 0.0;
                double val2 = 0.0;
                double FrameDeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double FrameDeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // For a level member the drawn thickness depends only on the frame's own rotation.
                // The end offsets below depend on that rotation added to the section direction.
                if (FrameRotateAngle > 45.0 & FrameRotateAngle < 135.0 || FrameRotateAngle > 225.0 & FrameRotateAngle < 315.0)
                    num7 = num2;
                else
                    num7 = num1;
                // In the 45–135° and 225–315° bands the Y end offsets apply; elsewhere the X
                // offsets apply.
                if (num14 > 45.0 & num14 < 135.0 || num14 > 225.0 & num14 < 315.0)
                {
                    val1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
                    val2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    val1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
                    val2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }
                double num16 = num3 + val1 * num15;
                double num17 = num5 + val2 * num15;
                // Z offsets are subtracted, which lowers each end. num15 is a scale of 1.0 applied
                // to every offset.
                double num18 = num4 - FrameDeltaZ1 * num15;
                double num19 = num6 - FrameDeltaZ2 * num15;
                double angle2 = Math.Atan2(num18 - num19, num17 - num16);
                double num20 = num7 * Math.Sin(angle2);
                double num21 = num7 * Math.Cos(angle2);
                double num22 = Math.Abs(num20 * num15);
                double num23 = Math.Abs(num21 * num15);
                ShapePointNumberE = 4;
                ShapePointX2DE[1] = (float)num16;
                ShapePointY2DE[1] = (float)num18;
                ShapePointX2DE[2] = (float)num17;
                ShapePointY2DE[2] = (float)num19;
                ShapePointX2DE[3] = (float)num17;
                // Points 1 and 2 are the top edge at the offset ends, and points 3 and 4 lie num23
                // lower. For a level member cos(angle2)=1, so num23 is the full depth: a depth of
                // 0.5 below a line at 3.0 puts the bottom at 2.5.
                ShapePointY2DE[3] = (float)(num19 - num23);
                ShapePointX2DE[4] = (float)num16;
                ShapePointY2DE[4] = (float)(num18 - num23);
            }
            else
            {
                double val1 = 0.0;
                double val2 = 0.0;
                double FrameDeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double FrameDeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                if (num14 > 45.0 & num14 < 135.0 || num14 > 225.0 & num14 < 315.0)
                {
                    num7 = num2;
                    val1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
                    val2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    num7 = num1;
                    val1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
                    val2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }
                double num16 = num3 + val1 * num15;
                double num17 = num5 + val2 * num15;
                double num18 = num4 - FrameDeltaZ1 * num15;
                double num19 = num6 - FrameDeltaZ2 * num15;
                double angle2 = Math.Atan2(num18 - num19, num17 - num16);
                // These are half-width offsets (sin, cos)·num7/2 applied either side of each end.
                // For a vertical member angle2 is ±90°, so a width of 0.4 puts the corners 0.2 to
                // each side with no vertical shift.
                double num20 = num7 * Math.Sin(angle2) / 2.0;
                double num21 = num7 * Math.Cos(angle2) / 2.0;
                double num22 = num20 * num15;
                double num23 = num21 * num15;
                ShapePointNumberE = 4;
                ShapePointX2DE[1] = (float)(num16 - num22);
                ShapePointY2DE[1] = (float)(num18 - num23);
                ShapePointX2DE[2] = (float)(num16 + num22);
                ShapePointY2DE[2] = (float)(num18 + num23);
                ShapePointX2DE[3] = (float)(num17 + num22);
                ShapePointY2DE[3] = (float)(num19 + num23);
                ShapePointX2DE[4] = (float)(num17 - num22);
                ShapePointY2DE[4] = (float)(num19 - num23);
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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

        private void AutocadExportForm_Load(object sender, EventArgs e)
        {
            // TheLanguage values 1 and 2 replace the designer's English texts; any other value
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

            for (int index = DROWcls.AllLevels; index >= 1; index += -1)
            {
                listBox1.Items.Add(DROWcls.levelName[index]);
            }

            // Levels were added top down, so level s sits at position AllLevels - s; with 5
            // levels, level 2 is at index 3. SelectedStory must lie between 1 and AllLevels.
            listBox1.SelectedIndex = DROWcls.AllLevels - Myglobals.SelectedStory;


            // A grid line missing from the store still gets an empty entry, which keeps each
            // item's position equal to its elevation number minus one.
            for (int index = 1; index <= Myglobals.elevNumbers; ++index)
                listBox2.Items.Add(GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[index], out StructuralGridLine gridLine) && gridLine != null ? gridLine.Name : string.Empty);

            // Selectedelev is 1-based. Zero, or a number past the end of the list, falls back to
            // the first elevation.
            if (Myglobals.Selectedelev == 0)
                Myglobals.Selectedelev = 1;
            if (Myglobals.Selectedelev > listBox2.Items.Count)
                Myglobals.Selectedelev = 1;
            // A model without elevations leaves the list empty and nothing selected.
            if (listBox2.Items.Count > 0) listBox2.SelectedIndex = Myglobals.Selectedelev - 1;
        }
    }
}
