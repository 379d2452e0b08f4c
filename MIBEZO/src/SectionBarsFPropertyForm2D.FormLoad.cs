/*
 * Fills the flanged-wall property dialog from shared model data when it loads. It first checks
 * that F and the selected shape record exist, and stops early otherwise. It then copies the
 * shape's geometry, concrete covers, scale, rotation and surround flags into controls. If the
 * reinforcement combo ends up on a nonzero index, it also loads three rebar line sets from
 * MultiLineBarsG, chosen by SelectedRecBar1, SelectedRecBar2 and SelectedRecBar3, and shows a
 * computed bar spacing for each of their four edges. Last, it sets the loaded flag and replaces
 * captions when Myglobals.TheLanguage is 1 or 2.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class SectionBarsFPropertyForm2D : Form
    {
        /// <summary>
        /// Runs once, in a fixed order: validate, set defaults, copy shape fields, optionally copy
        /// rebar sets, set loaded, then localize. Every value is copied one way, into control text
        /// or indexes, with no parsing back. Every later read of the shape goes through the form's
        /// own SelectedFlangedWallShape, which is copied only after the guard passes. The guard
        /// covers only F and its FlangedWallShapeG entry. The rebar indexes and the MultiLineBarsG
        /// entries are read as they are.
        /// </summary>
        private void SectionBarsFPropertyForm2D_Load(object sender, EventArgs e)
        {
            // F is read once into a local for the guard. The code after the guard reads F directly
            // again.
            var mainForm = F;
            // Conditions are tested left to right and stop at the first true one, so the array is
            // never indexed while null or out of range. For example, with three shapes, index 3 or
            // -1 is rejected before FlangedWallShapeG[index] is touched.
            if (mainForm == null || mainForm.FlangedWallShapeG == null ||
                mainForm.SelectedFlangedWallShape < 0 ||
                mainForm.SelectedFlangedWallShape >= mainForm.FlangedWallShapeG.Length ||
                mainForm.FlangedWallShapeG[mainForm.SelectedFlangedWallShape] == null)
            {
                // After NrefixAbort the method returns at once. No control is filled,
                // SelectedFlangedWallShape is not copied, and this method does not set loaded to
                // 1.
                NrefixAbort();
                return;
            }
            // Sets a default first item for the three hook-point combos. When reinforcement is on,
            // these are overwritten from AnyPoint further down. Setting SelectedIndex to 0 throws
            // ArgumentOutOfRangeException if a combo has no items.
            comboBox2.SelectedIndex = 0;
            comboBox3.SelectedIndex = 0;
            comboBox4.SelectedIndex = 0;
            // Fills indexes 1 to 4 of kx and ky with the sign pairs (+1,-1), (-1,-1), (-1,+1) and
            // (+1,+1). Index 0 is not written here.
            kx[1] = 1; ky[1] = -1;
            kx[2] = -1; ky[2] = -1;
            kx[3] = -1; ky[3] = 1;
            kx[4] = 1; ky[4] = 1;

            // Copies the validated index into this form's field. Every shape read below indexes
            // FlangedWallShapeG with this copy, not with F's live value.
            SelectedFlangedWallShape = F.SelectedFlangedWallShape;

            // Values are shown with ToString in the current culture, so a value of 2.5 appears as
            // "2,5" under a comma-decimal culture.
            textBox1.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].CenterX.ToString();
            textBox2.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].CenterY.ToString();
            textBox3.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].Length.ToString();
            textBox4.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].StemWidth.ToString();
            textBox5.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].LeftFlangWidth.ToString();
            textBox6.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].LeftFlangLength.ToString();
            textBox7.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].LeftFlangEccen.ToString();
            textBox8.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].RightFlangWidth.ToString();
            textBox9.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].RightFlangLength.ToString();
            textBox10.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].RightFlangEccen.ToString();
            // The four ED covers without L or R go to textBox47 to textBox50, in ED1 to ED4 order.
            textBox47.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED1CoverR.ToString(); 
            textBox48.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED2CoverR.ToString(); 
            textBox49.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED3CoverR.ToString();
            textBox50.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED4CoverR.ToString();

            // The L-suffixed covers go to textBox63, 57, 51 and 21, a descending and irregular
            // order. The field-to-box pairing is fixed only by these lines, so each line must
            // change together with its box.
            textBox63.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED1LCoverR.ToString();
            textBox57.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED2LCoverR.ToString();
            textBox51.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED3LCoverR.ToString(); 
            textBox21.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED4LCoverR.ToString();

            // The R-suffixed covers go to textBox92, 86, 80 and 74, in steps of six, listed from
            // ED1 to ED4.
            textBox92.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED1RCoverR.ToString();
            textBox86.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED2RCoverR.ToString();
            textBox80.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED3RCoverR.ToString(); 
            textBox74.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].ED4RCoverR.ToString();

            // Scale and rotation are shown as stored, without rounding or unit conversion.
            ScaleTxt.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].Scale.ToString();
            RotationTxt.Text = F.FlangedWallShapeG[SelectedFlangedWallShape].RotationAngle.ToString();

            // HasReinforcment is used directly as the combo index, so it must lie within
            // comboBox1's items. A value of 0 selects the first item and skips the whole rebar
            // block below.
            comboBox1.SelectedIndex = F.FlangedWallShapeG[SelectedFlangedWallShape].HasReinforcment;
            // Each flag checks its box only when it equals exactly 1. Any other value leaves the
            // box in its designer state instead of unchecking it.
            if(F.FlangedWallShapeG[SelectedFlangedWallShape].StemSurrounded == 1) checkBox1.Checked = true;
            if (F.FlangedWallShapeG[SelectedFlangedWallShape].LeftFlangSurrounded == 1) checkBox2.Checked = true;
            if (F.FlangedWallShapeG[SelectedFlangedWallShape].RightFlangSurrounded == 1) checkBox3.Checked = true;
            // The gate reads the combo index just set from HasReinforcment, so it equals testing
            // that field against 0.
            if (comboBox1.SelectedIndex != 0)
            {
                // The tab control is only ever made visible here. When reinforcement is off, this
                // method leaves its visibility as the designer set it.
                tabControl1.Visible = true;
                // G and H are scratch values reused for all twelve spacing results: H is the edge
                // length and G the rounded spacing. loop holds the bar count on the current edge.
                double G = 0, H = 0;
                int loop;
                // temp is the MultiLineBarsG index of the current rebar set. It is reassigned at
                // the start of the second and third sets, and each block reads only through it.
                int temp = F.SelectedRecBar1;
                // tr1 is the TIEDR of set 1. It is subtracted twice from each edge length of this
                // set when computing spacing.
                double tr1 = F.MultiLineBarsG[temp].TIEDR;
                textBox19.Text = F.MultiLineBarsG[temp].TIEDR.ToString();
                // CORDR is read at indexes 1 to 4 and never at 0. The same holds for EDDR,
                // EDDistance and EDBarsNumbers, so each needs a length of at least 5.
                textBox11.Text = F.MultiLineBarsG[temp].CORDR[1].ToString();
                textBox12.Text = F.MultiLineBarsG[temp].CORDR[2].ToString();
                textBox13.Text = F.MultiLineBarsG[temp].CORDR[3].ToString();
                textBox14.Text = F.MultiLineBarsG[temp].CORDR[4].ToString();
                // Edge 1 shows its EDDR, EDDistance and EDBarsNumbers beside the set's Width.
                // Edges 1 and 3 use Width and edges 2 and 4 use Height, in the same pattern in all
                // three sets.
                textBox31.Text = F.MultiLineBarsG[temp].EDDR[1].ToString();
                textBox30.Text = F.MultiLineBarsG[temp].EDDistance[1].ToString();
                textBox29.Text = F.MultiLineBarsG[temp].EDBarsNumbers[1].ToString(); 
                textBox28.Text = F.MultiLineBarsG[temp].Width.ToString(); 
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[1];
                // Spacing is (length minus two TIEDR) divided by (bars + 1), rounded to 3
                // decimals. For example, Width 300, TIEDR 10 and 4 bars give 280 / 5 = 56. With 0
                // bars the result is the whole clear length, 280. Math.Round uses its default
                // to-even rule at midpoints.
                G = Math.Round((H - 2 * tr1) / (loop + 1), 3); textBox27.Text = G.ToString();
                // Edge 2 repeats the edge-1 steps with Height in place of Width.
                textBox36.Text = F.MultiLineBarsG[temp].EDDR[2].ToString();
                textBox35.Text = F.MultiLineBarsG[temp].EDDistance[2].ToString();
                textBox34.Text = F.MultiLineBarsG[temp].EDBarsNumbers[2].ToString(); 
                textBox33.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[2];
                // For example, Height 500, TIEDR 10 and 6 bars give 480 / 7 = 68.571428…, which is
                // shown as 68.571.
                G = Math.Round((H - 2 * tr1) / (loop + 1), 3); textBox32.Text = G.ToString();
                // Edge 3 uses Width again, with its own EDDR, EDDistance and bar count at index 3.
                textBox41.Text = F.MultiLineBarsG[temp].EDDR[3].ToString();
                textBox40.Text = F.MultiLineBarsG[temp].EDDistance[3].ToString();
                textBox39.Text = F.MultiLineBarsG[temp].EDBarsNumbers[3].ToString(); 
                textBox38.Text = F.MultiLineBarsG[temp].Width.ToString();
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[3];
                G = Math.Round((H - 2 * tr1) / (loop + 1), 3); textBox37.Text = G.ToString();
                // Edge 4 uses Height, with its own EDDR, EDDistance and bar count at index 4.
                textBox46.Text = F.MultiLineBarsG[temp].EDDR[4].ToString(); 
                textBox45.Text = F.MultiLineBarsG[temp].EDDistance[4].ToString(); 
                textBox44.Text = F.MultiLineBarsG[temp].EDBarsNumbers[4].ToString(); 
                textBox43.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[4];
                G = Math.Round((H - 2 * tr1) / (loop + 1), 3); textBox42.Text = G.ToString();
                // AnyPoint is 1-based and the combo index is 0-based, so AnyPoint 1 selects item
                // 0. An AnyPoint of 0, or one beyond the item count, makes the assignment throw.
                // Set 1 drives comboBox4.
                comboBox4.SelectedIndex = F.MultiLineBarsG[temp].AnyPoint - 1;
                // The two angles and two lengths of set 1 are shown as stored, one per text box.
                textBox100.Text = F.MultiLineBarsG[temp].StartAngle.ToString();
                textBox101.Text = F.MultiLineBarsG[temp].EndAngle.ToString();
                textBox102.Text = F.MultiLineBarsG[temp].StartL.ToString();
                textBox103.Text = F.MultiLineBarsG[temp].EndL.ToString();

                // The second set uses the same steps and field order as set 1, with different text
                // boxes. It differs only in its index source, tr2 and comboBox2.
                temp = F.SelectedRecBar2;
                // tr2 takes the place of tr1 in every spacing result of set 2, so each set
                // subtracts its own TIEDR.
                double tr2 = F.MultiLineBarsG[temp].TIEDR;
                textBox15.Text = F.MultiLineBarsG[temp].TIEDR.ToString();
                textBox20.Text = F.MultiLineBarsG[temp].CORDR[1].ToString();
                textBox18.Text = F.MultiLineBarsG[temp].CORDR[2].ToString();
                textBox16.Text = F.MultiLineBarsG[temp].CORDR[3].ToString();
                textBox17.Text = F.MultiLineBarsG[temp].CORDR[4].ToString();
                textBox68.Text = F.MultiLineBarsG[temp].EDDR[1].ToString();
                textBox67.Text = F.MultiLineBarsG[temp].EDDistance[1].ToString();
                textBox66.Text = F.MultiLineBarsG[temp].EDBarsNumbers[1].ToString(); 
                textBox65.Text = F.MultiLineBarsG[temp].Width.ToString();
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[1];
                // Same spacing formula as set 1, but with set 2's Width, edge-1 bar count and tr2.
                G = Math.Round((H - 2 * tr2) / (loop + 1), 3); textBox64.Text = G.ToString();
                textBox62.Text = F.MultiLineBarsG[temp].EDDR[2].ToString();
                textBox61.Text = F.MultiLineBarsG[temp].EDDistance[2].ToString();
                textBox60.Text = F.MultiLineBarsG[temp].EDBarsNumbers[2].ToString(); 
                textBox59.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[2];
                G = Math.Round((H - 2 * tr2) / (loop + 1), 3); textBox58.Text = G.ToString();
                textBox56.Text = F.MultiLineBarsG[temp].EDDR[3].ToString();
                textBox55.Text = F.MultiLineBarsG[temp].EDDistance[3].ToString();
                textBox54.Text = F.MultiLineBarsG[temp].EDBarsNumbers[3].ToString(); 
                textBox53.Text = F.MultiLineBarsG[temp].Width.ToString();
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[3];
                G = Math.Round((H - 2 * tr2) / (loop + 1), 3); textBox52.Text = G.ToString();
                textBox26.Text = F.MultiLineBarsG[temp].EDDR[4].ToString();
                textBox25.Text = F.MultiLineBarsG[temp].EDDistance[4].ToString();
                textBox24.Text = F.MultiLineBarsG[temp].EDBarsNumbers[4].ToString(); 
                textBox23.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[4];
                G = Math.Round((H - 2 * tr2) / (loop + 1), 3); textBox22.Text = G.ToString();
                // Set 2 drives comboBox2, also converting AnyPoint from 1-based to 0-based.
                comboBox2.SelectedIndex = F.MultiLineBarsG[temp].AnyPoint - 1;
                textBox105.Text = F.MultiLineBarsG[temp].StartAngle.ToString();
                textBox104.Text = F.MultiLineBarsG[temp].EndAngle.ToString();
                textBox99.Text = F.MultiLineBarsG[temp].StartL.ToString();
                textBox98.Text = F.MultiLineBarsG[temp].EndL.ToString();

                // The third set repeats the same layout with tr3 and its own text boxes, and ends
                // on comboBox3.
                temp = F.SelectedRecBar3;
                double tr3 = F.MultiLineBarsG[temp].TIEDR;
                textBox69.Text = F.MultiLineBarsG[temp].TIEDR.ToString();
                textBox73.Text = F.MultiLineBarsG[temp].CORDR[1].ToString();
                textBox72.Text = F.MultiLineBarsG[temp].CORDR[2].ToString();
                textBox70.Text = F.MultiLineBarsG[temp].CORDR[3].ToString();
                textBox71.Text = F.MultiLineBarsG[temp].CORDR[4].ToString();
                textBox97.Text = F.MultiLineBarsG[temp].EDDR[1].ToString();
                textBox96.Text = F.MultiLineBarsG[temp].EDDistance[1].ToString();
                textBox95.Text = F.MultiLineBarsG[temp].EDBarsNumbers[1].ToString(); 
                textBox94.Text = F.MultiLineBarsG[temp].Width.ToString();
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[1];
                // Same spacing rule with tr3. For example, Width 200, TIEDR 8 and 3 bars give 184
                // / 4 = 46.
                G = Math.Round((H - 2 * tr3) / (loop + 1), 3); textBox93.Text = G.ToString();
                textBox91.Text = F.MultiLineBarsG[temp].EDDR[2].ToString();
                textBox90.Text = F.MultiLineBarsG[temp].EDDistance[2].ToString();
                textBox89.Text = F.MultiLineBarsG[temp].EDBarsNumbers[2].ToString(); 
                textBox88.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[2];
                G = Math.Round((H - 2 * tr3) / (loop + 1), 3); textBox87.Text = G.ToString();
                textBox85.Text = F.MultiLineBarsG[temp].EDDR[3].ToString();
                textBox84.Text = F.MultiLineBarsG[temp].EDDistance[3].ToString();
                textBox83.Text = F.MultiLineBarsG[temp].EDBarsNumbers[3].ToString(); 
                textBox82.Text = F.MultiLineBarsG[temp].Width.ToString();
                H = F.MultiLineBarsG[temp].Width;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[3];
                G = Math.Round((H - 2 * tr3) / (loop + 1), 3); textBox81.Text = G.ToString();
                textBox79.Text = F.MultiLineBarsG[temp].EDDR[4].ToString();
                textBox78.Text = F.MultiLineBarsG[temp].EDDistance[4].ToString();
                textBox77.Text = F.MultiLineBarsG[temp].EDBarsNumbers[4].ToString(); 
                textBox76.Text = F.MultiLineBarsG[temp].Height.ToString();
                H = F.MultiLineBarsG[temp].Height;
                loop = F.MultiLineBarsG[temp].EDBarsNumbers[4];
                G = Math.Round((H - 2 * tr3) / (loop + 1), 3); textBox75.Text = G.ToString();
                // Set 3 drives comboBox3, with the same 1-based to 0-based conversion.
                comboBox3.SelectedIndex = F.MultiLineBarsG[temp].AnyPoint - 1;
                textBox109.Text = F.MultiLineBarsG[temp].StartAngle.ToString();
                textBox108.Text = F.MultiLineBarsG[temp].EndAngle.ToString();
                textBox107.Text = F.MultiLineBarsG[temp].StartL.ToString();
                textBox106.Text = F.MultiLineBarsG[temp].EndL.ToString();
            }
            // loaded becomes 1 only after every control above has been filled, whether or not
            // reinforcement was on. Any code that reads loaded can therefore tell that initial
            // population is complete.
            loaded = 1;

            // Language 1 replaces designer captions with Arabic text. Any value other than 1 or 2
            // leaves every caption as designed.
            if (Myglobals.TheLanguage == 1)
            {
                // The window title and OK and Cancel buttons come first, then the geometry labels,
                // then the reinforcement tab pages and group boxes.
                this.Text = "تصميم جدار ذو أجنحة";
                button1.Text = "موافق"; button2.Text = "إلغاء";
                label50.Text = "التسليح";
                label47.Text = "X المركز (mm)"; label48.Text = "Y المركز (mm)";
                label4.Text = "لامركزية الجناح الأيمن"; label5.Text = "طول الجناح الأيمن"; label6.Text = "عرض الجناح الأيمن";
                label3.Text = "لامركزية الجناح الأيسر";
                label2.Text = "طول الجناح الأيسر";
                label1.Text = "عرض الجناح الأيسر";
                label45.Text = "عرض الجذع"; label46.Text = "الطول";
                label611.Text = "دوران";label114.Text = "مقياس";
                // The three tab pages are captioned as stem, left-flange and right-flange
                // reinforcement, in tabPage1 to tabPage3 order.
                tabPage1.Text = "تسليح الجذع"; tabPage2.Text = "تسليح الجناح الأيسر"; tabPage3.Text = "تسليح الجناح الأيمن"; 
                checkBox1.Text = "محاط"; checkBox2.Text = "محاط"; checkBox3.Text = "محاط";
                groupBox18.Text = "قضيب الأسوارة"; groupBox3.Text = "قضيب الأسوارة"; groupBox26.Text = "قضيب الأسوارة";
                // Each row captions one tab's four corner-bar groups, numbered 1 to 4. The group
                // box numbers in each row are not sequential, so the order of names in a row sets
                // which caption each box gets.
                groupBox12.Text = "قضيب زاوية 1"; groupBox13.Text = "قضيب زاوية 2"; groupBox14.Text = "قضيب زاوية 3"; groupBox15.Text = "قضيب زاوية 4";
                groupBox20.Text = "قضيب زاوية 1"; groupBox7.Text = "قضيب زاوية 2"; groupBox5.Text = "قضيب زاوية 3"; groupBox6.Text = "قضيب زاوية 4";
                groupBox30.Text = "قضيب زاوية 1"; groupBox29.Text = "قضيب زاوية 2"; groupBox27.Text = "قضيب زاوية 3"; groupBox28.Text = "قضيب زاوية 4";
                // The edge-bar group captions follow the same three-row pattern, one row per tab.
                groupBox8.Text = "قضبان حافة 1"; groupBox9.Text = "قضبان حافة 2"; groupBox10.Text = "قضبان حافة 3"; groupBox11.Text = "قضبان حافة 4";
                groupBox24.Text = "قضبان حافة 1"; groupBox23.Text = "قضبان حافة 2"; groupBox22.Text = "قضبان حافة 3"; groupBox21.Text = "قضبان حافة 4";
                groupBox34.Text = "قضبان حافة 1"; groupBox33.Text = "قضبان حافة 2"; groupBox32.Text = "قضبان حافة 3"; groupBox31.Text = "قضبان حافة 4";
                groupBox35.Text = "العكفات"; groupBox36.Text = "العكفات"; groupBox37.Text = "العكفات";
                label109.Text = "في النقطة"; label103.Text = "في النقطة"; label104.Text = "في النقطة";
                label113.Text = "زاوية1"; label102.Text = "زاوية1"; label108.Text = "زاوية1";
                label112.Text = "زاوية2"; label101.Text = "زاوية2"; label107.Text = "زاوية2";
                label111.Text = "طول1"; label71.Text = "طول1"; label106.Text = "طول1";
                label110.Text = "طول2"; label70.Text = "طول2"; label105.Text = "طول2";
                // One caption is repeated over many labels spread across all three tabs. A label
                // added to the form must be added here and in the language 2 block to be
                // translated.
                label67.Text = "قطر القضيب"; label61.Text = "قطر القضيب"; label72.Text = "قطر القضيب"; label73.Text = "قطر القضيب"; label74.Text = "قطر القضيب";
                label75.Text = "قطر القضيب"; label76.Text = "قطر القضيب"; label80.Text = "قطر القضيب"; label86.Text = "قطر القضيب";
                label92.Text = "قطر القضيب"; label98.Text = "قطر القضيب"; label15.Text = "قطر القضيب"; label11.Text = "قطر القضيب"; label55.Text = "قطر القضيب";
                label44.Text = "قطر القضيب"; label43.Text = "قطر القضيب"; label42.Text = "قطر القضيب"; label49.Text = "قطر القضيب"; label41.Text = "قطر القضيب";
                label38.Text = "قطر القضيب"; label33.Text = "قطر القضيب";label28.Text = "قطر القضيب";label23.Text = "قطر القضيب";
                label7.Text = "قطر القضيب"; label8.Text = "قطر القضيب"; label9.Text = "قطر القضيب"; label10.Text = "قطر القضيب";
                label60.Text = "الطول"; label66.Text = "الطول"; label79.Text = "الطول"; label85.Text = "الطول";
                label91.Text = "الطول"; label97.Text = "الطول"; label20.Text = "الطول"; label14.Text = "الطول"; label37.Text = "الطول";
                label32.Text = "الطول"; label27.Text = "الطول"; label22.Text = "الطول";
                label59.Text = "التباعد الفعلي"; label65.Text = "التباعد الفعلي"; label78.Text = "التباعد الفعلي"; label84.Text = "التباعد الفعلي"; label90.Text = "التباعد الفعلي";
                label96.Text = "التباعد الفعلي"; label19.Text = "التباعد الفعلي"; label13.Text = "التباعد الفعلي"; label36.Text = "التباعد الفعلي"; label31.Text = "التباعد الفعلي";
                label26.Text = "التباعد الفعلي"; label21.Text = "التباعد الفعلي";
                label58.Text = "سماكة التغطية"; label77.Text = "سماكة التغطية"; label83.Text = "سماكة التغطية"; label89.Text = "سماكة التغطية";
                label95.Text = "سماكة التغطية"; label64.Text = "سماكة التغطية"; label12.Text = "سماكة التغطية"; label18.Text = "سماكة التغطية"; label54.Text = "سماكة التغطية"; label53.Text = "سماكة التغطية";
                label52.Text = "سماكة التغطية"; label51.Text = "سماكة التغطية";
                label62.Text = "التباعد الأعظمي (mm)"; label68.Text = "التباعد الأعظمي (mm)"; label81.Text = "التباعد الأعظمي (mm)"; label87.Text = "التباعد الأعظمي (mm)"; label93.Text = "التباعد الأعظمي (mm)"; label99.Text = "التباعد الأعظمي (mm)";
                label16.Text = "التباعد الأعظمي (mm)"; label56.Text = "التباعد الأعظمي (mm)"; label39.Text = "التباعد الأعظمي (mm)"; label34.Text = "التباعد الأعظمي (mm)"; label29.Text = "التباعد الأعظمي (mm)";
                label24.Text = "التباعد الأعظمي (mm)";
                label63.Text = "عدد القضبان"; label69.Text = "عدد القضبان"; label82.Text = "عدد القضبان"; label88.Text = "عدد القضبان"; label94.Text = "عدد القضبان"; label100.Text = "عدد القضبان";
                label17.Text = "عدد القضبان"; label57.Text = "عدد القضبان"; label40.Text = "عدد القضبان"; label35.Text = "عدد القضبان"; label30.Text = "عدد القضبان";
                label25.Text = "عدد القضبان";
            }
            // The Russian block is a separate if, not an else. It is written for the same controls
            // in the same grouping, so the two lists must be edited together.
            if (Myglobals.TheLanguage == 2)
            {
                // The title, buttons and geometry labels mirror the language 1 assignments line
                // for line.
                this.Text = "Расчет стены с полками";
                button1.Text = "ОК"; button2.Text = "Отмена";
                label50.Text = "Армирование";
                label47.Text = "X Центр (mm)"; label48.Text = "Y Центр (mm)";
                label4.Text = "Эксцентриситет правой полки"; label5.Text = "Длина правой полки"; label6.Text = "Ширина правой полки";
                label3.Text = "Эксцентриситет левой полки"; label2.Text = "Длина левой полки"; label1.Text = "Ширина левой полки";
                label45.Text = "Толщина стенки"; label46.Text = "Длина";
                label611.Text = "Вращение"; label114.Text = "Масштаб";
                // The tab page captions use the same stem, left-flange and right-flange order as
                // language 1.
                tabPage1.Text = "Арматура стенки"; tabPage2.Text = "Арматура левой полки"; tabPage3.Text = "Арматура правой полки";
                checkBox1.Text = "Замкнутый"; checkBox2.Text = "Замкнутый"; checkBox3.Text = "Замкнутый";
                groupBox18.Text = "Хомут"; groupBox3.Text = "Хомут"; groupBox26.Text = "Хомут";
                // The corner-bar group rows use the same box-to-tab rows as language 1, so both
                // blocks caption the same boxes.
                groupBox12.Text = "Угловой стержень 1"; groupBox13.Text = "Угловой стержень 2"; groupBox14.Text = "Угловой стержень 3"; groupBox15.Text = "Угловой стержень 4";
                groupBox20.Text = "Угловой стержень 1"; groupBox7.Text = "Угловой стержень 2"; groupBox5.Text = "Угловой стержень 3"; groupBox6.Text = "Угловой стержень 4";
                groupBox30.Text = "Угловой стержень 1"; groupBox29.Text = "Угловой стержень 2"; groupBox27.Text = "Угловой стержень 3"; groupBox28.Text = "Угловой стержень 4";
                groupBox8.Text = "Краевой стержень 1"; groupBox9.Text = "Краевой стержень 2"; groupBox10.Text = "Краевой стержень 3"; groupBox11.Text = "Краевой стержень 4";
                groupBox24.Text = "Краевой стержень 1"; groupBox23.Text = "Краевой стержень 2"; groupBox22.Text = "Краевой стержень 3"; groupBox21.Text = "Краевой стержень 4";
                groupBox34.Text = "Краевой стержень 1"; groupBox33.Text = "Краевой стержень 2"; groupBox32.Text = "Краевой стержень 3"; groupBox31.Text = "Краевой стержень 4";
                groupBox35.Text = "Крюки"; groupBox36.Text = "Крюки"; groupBox37.Text = "Крюки";
                label109.Text = "В точке"; label103.Text = "В точке"; label104.Text = "В точке";
                label113.Text = "Угол1"; label102.Text = "Угол1"; label108.Text = "Угол1";
                label112.Text = "Угол2"; label101.Text = "Угол2"; label107.Text = "Угол2";
                label111.Text = "Длина1"; label71.Text = "Длина1"; label106.Text = "Длина1";
                label110.Text = "Длина2"; label70.Text = "Длина2"; label105.Text = "Длина2";
                label67.Text = "Размер стержня"; label61.Text = "Размер стержня"; label72.Text = "Размер стержня"; label73.Text = "Размер стержня"; label74.Text = "Размер стержня";
                label75.Text = "Размер стержня"; label76.Text = "Размер стержня"; label80.Text = "Размер стержня"; label86.Text = "Размер стержня";
                label92.Text = "Размер стержня"; label98.Text = "Размер стержня"; label15.Text = "Размер стержня"; label11.Text = "Размер стержня"; label55.Text = "Размер стержня";
                label44.Text = "Размер стержня"; label43.Text = "Размер стержня"; label42.Text = "Размер стержня"; label49.Text = "Размер стержня"; label41.Text = "Размер стержня";
                label38.Text = "Размер стержня"; label33.Text = "Размер стержня"; label28.Text = "Размер стержня"; label23.Text = "Размер стержня";
                label7.Text = "Размер стержня"; label8.Text = "Размер стержня"; label9.Text = "Размер стержня"; label10.Text = "Размер стержня";
                label60.Text = "Длина"; label66.Text = "Длина"; label79.Text = "Длина"; label85.Text = "Длина";
                label91.Text = "Длина"; label97.Text = "Длина"; label20.Text = "Длина"; label14.Text = "Длина"; label37.Text = "Длина";
                label32.Text = "Длина"; label27.Text = "Длина"; label22.Text = "Длина";
                label59.Text = "Фактическое расстояние"; label65.Text = "Фактическое расстояние"; label78.Text = "Фактическое расстояние"; 
                label84.Text = "Фактическое расстояние"; label90.Text = "Фактическое расстояние";
                label96.Text = "Фактическое расстояние"; label19.Text = "Фактическое расстояние"; label13.Text = "Фактическое расстояние"; 
                label36.Text = "Фактическое расстояние"; label31.Text = "Фактическое расстояние";
                label26.Text = "Фактическое расстояние"; label21.Text = "Фактическое расстояние";
                // The cover caption covers the same twelve labels as the language 1 cover block.
                label58.Text = "Защитный слой до хомута"; label77.Text = "Защитный слой до хомута"; label83.Text = "Защитный слой до хомута"; label89.Text = "Защитный слой до хомута";
                label95.Text = "Защитный слой до хомута"; label64.Text = "Защитный слой до хомута"; label12.Text = "Защитный слой до хомута"; 
                label18.Text = "Защитный слой до хомута"; label54.Text = "Защитный слой до хомута"; label53.Text = "Защитный слой до хомута";
                label52.Text = "Защитный слой до хомута"; label51.Text = "Защитный слой до хомута";

                // The maximum-spacing caption keeps its "(mm)" unit suffix in both languages.
                label62.Text = "Макс. расстояние (mm)"; label68.Text = "Макс. расстояние (mm)"; label81.Text = "Макс. расстояние (mm)"; 
                label87.Text = "Макс. расстояние (mm)"; label93.Text = "Макс. расстояние (mm)"; label99.Text = "Макс. расстояние (mm)";
                label16.Text = "Макс. расстояние (mm)"; label56.Text = "Макс. расстояние (mm)"; label39.Text = "Макс. расстояние (mm)"; 
                label34.Text = "Макс. расстояние (mm)"; label29.Text = "Макс. расстояние (mm)";
                label24.Text = "Макс. расстояние (mm)";
                // The bar-count captions finish the localization. Nothing follows this block, so
                // captions are the last state this method changes.
                label63.Text = "Количество стержней"; label69.Text = "Количество стержней"; label82.Text = "Количество стержней"; label88.Text = "Количество стержней"; label94.Text = "Количество стержней"; label100.Text = "Количество стержней";
                label17.Text = "Количество стержней"; label57.Text = "Количество стержней"; label40.Text = "Количество стержней"; label35.Text = "Количество стержней"; label30.Text = "Количество стержней";
                label25.Text = "Количество стержней";
            }
        }
    }
}
