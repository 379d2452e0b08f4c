/*
 * Opened modally from the list dialog, this form reads the global mode EditOrNew and the 1-based
 * AreaSpring.Selected on Load, picks a working slot and shows its name and three constants. OK
 * validates the text, writes it into the list form's arrays, raises Number for new and copy, and
 * updates that form's list box so rows stay aligned with slots 1..Number. Nothing here reaches
 * StructuralModelStore, so the changes only become permanent through the list form's own OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Edits one entry of the open AreaSpringPropertiesForm through its arrays. That form must be
    /// open, or F is null and Load throws NullReferenceException.
    /// </summary>
    public class AreaSpringsDataForm : Form
    {
        /// <summary>
        /// Looked up once at construction, by form Name.
        /// </summary>
        private Form F = Application.OpenForms["AreaSpringPropertiesForm"];
        private IContainer components;
        private GroupBox groupBox1;
        private Label label9;
        private Label label7;
        private Label label8;
        private Label label3;
        private Label label2;
        private Label label1;
        /// <summary>
        /// textBox1 to textBox3 hold the Local 1 to 3 constants and textBox7 holds the name. label7
        /// to label9 only show units.
        /// </summary>
        private TextBox textBox3;
        private TextBox textBox2;
        private TextBox textBox1;
        private Button button1;
        private TextBox textBox7;
        private Button button2;
        private Label label13;

        public AreaSpringsDataForm()
        {
            InitializeComponent();
        }

        private void AreaSpringsDataForm_Load(object sender, EventArgs e)
        {
            // Only the captions change here. The English texts from InitializeComponent stay for
            // any other language value.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "بيانات النوابض المساحية";
                label13.Text = "اسم الخاصية";
                groupBox1.Text = "ثوابت النابض/وحدة المساحة";
                label1.Text = "الاتجاه المحلي 1";
                label2.Text = "الاتجاه المحلي 2";
                label3.Text = "الاتجاه المحلي 3";
                button1.Text = "إدخال";
                button2.Text = "إلغاء";
            }

            // i is the next free slot and is used only for the default name.
            int i = ((AreaSpringPropertiesForm)F).Number + 1;
            // In edit mode this selected slot is the one shown. Copy mode replaces it below with
            // the target slot.
            int j = AreaSpring.Selected;

            // In new mode Selected is 0, so the defaults go into slot 0. With Number 4 the default
            // name is "ASpr5". Local 3 defaults to 1.0E+07 and the others to 0.
            if (Myglobals.EditOrNew == 1)
            {
                ((AreaSpringPropertiesForm)F).theName[j] = "ASpr" + i.ToString();
                ((AreaSpringPropertiesForm)F).Translation1[j] = 0.0;
                ((AreaSpringPropertiesForm)F).Translation2[j] = 0.0;
                ((AreaSpringPropertiesForm)F).Translation3[j] = 1.0E+07;
            }

            // The copy is prefilled into slot Number+1 with "_1" appended ("ASpr2" gives
            // "ASpr2_1"). Number is not raised here, so Cancel leaves that slot beyond Number.
            if (Myglobals.EditOrNew == 3)
            {
                // k keeps the source slot, because j is about to be redirected to the empty slot
                // after Number.
                int k = AreaSpring.Selected;
                textBox7.Text = ((AreaSpringPropertiesForm)F).theName[k] + "_1";
                // On OK this same slot is reused, because Number++ there makes Number+1 the new
                // entry's index.
                j = ((AreaSpringPropertiesForm)F).Number + 1;
                ((AreaSpringPropertiesForm)F).theName[j] = textBox7.Text;
                ((AreaSpringPropertiesForm)F).Translation1[j] = ((AreaSpringPropertiesForm)F).Translation1[k];
                ((AreaSpringPropertiesForm)F).Translation2[j] = ((AreaSpringPropertiesForm)F).Translation2[k];
                ((AreaSpringPropertiesForm)F).Translation3[j] = ((AreaSpringPropertiesForm)F).Translation3[k];
            }

            // Controls always show slot j, whatever mode set it.
            textBox7.Text = Convert.ToString(((AreaSpringPropertiesForm)F).theName[j]);
            // Convert.ToString and the later double.TryParse both use the current culture, so a
            // shown value parses back the same way.
            textBox1.Text = Convert.ToString(((AreaSpringPropertiesForm)F).Translation1[j]);
            textBox2.Text = Convert.ToString(((AreaSpringPropertiesForm)F).Translation2[j]);
            textBox3.Text = Convert.ToString(((AreaSpringPropertiesForm)F).Translation3[j]);

            // Cancel stays enabled, so during analysis the dialog can only be viewed and closed.
            if (Myglobals.IfAnalysis == 1) button1.Enabled = false;
        }

        /// <summary>
        /// The checks run in this order: duplicate, blank, then numeric. The first failure shows a
        /// message and returns with the dialog still open and the arrays unchanged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The name is stored exactly as typed, without trimming. " ASpr1" therefore counts as
            // different from "ASpr1".
            string a = textBox7.Text;
            // Exact, case-sensitive name match. New and copy modes check every slot, while edit
            // mode skips its own slot.
            for (int i = 1; i <= ((AreaSpringPropertiesForm)F).Number; i++)
            {
                // The mode is tested on every pass, and only edit mode (2) reaches the else
                // branch.
                if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
                {
                    if (((AreaSpringPropertiesForm)F).theName[i] == a)
                    {
                        MessageBox.Show(Myglobals.TheLanguage == 1 ? "اسم النابض مكرر " + a : "Duplicate spring name " + a);
                        return;
                    }
                }
                else if (AreaSpring.Selected != i)
                {
                    if (((AreaSpringPropertiesForm)F).theName[i] == a)
                    {
                        MessageBox.Show(Myglobals.TheLanguage == 1 ? "اسم النابض مكرر " + a : "Duplicate spring name " + a);
                        return;
                    }
                }
            }

            // The blank-name check runs after the duplicate check.
            if (string.IsNullOrWhiteSpace(textBox7.Text))
            {
                MessageBox.Show(Myglobals.TheLanguage == 1 ? "يجب إدخال اسم النابض!" : "A spring name must be entered!");
                return;
            }

            double v1 = 0.0, v2 = 0.0, v3 = 0.0;
            // An empty box keeps its constant at 0, so a blank Local 2 stores 0.0. Because of
            // short-circuiting, a bad value in an earlier box stops the later boxes from being
            // parsed.
            if ((textBox1.Text != "" && !double.TryParse(textBox1.Text, out v1)) ||
                (textBox2.Text != "" && !double.TryParse(textBox2.Text, out v2)) ||
                (textBox3.Text != "" && !double.TryParse(textBox3.Text, out v3)))
            {
                MessageBox.Show(Myglobals.TheLanguage == 1 ? "يجب إدخال قيمة رقمية لثوابت النابض!" : "Spring constants must be numeric values!");
                return;
            }

            // In edit mode k stays the selected slot, and the values overwrite that entry in
            // place.
            int k = AreaSpring.Selected;
            // New and copy modes append at Number+1 and make it the selected slot.
            if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
            {
                ((AreaSpringPropertiesForm)F).Number++;
                // With Number 4, adding gives Number 5 and Selected 5. The list form then sees the
                // new row as selected, and SetSelected below uses index 4.
                AreaSpring.Selected = ((AreaSpringPropertiesForm)F).Number;
                k = AreaSpring.Selected;
            }

            ((AreaSpringPropertiesForm)F).theName[k] = a;
            ((AreaSpringPropertiesForm)F).Translation1[k] = v1;
            ((AreaSpringPropertiesForm)F).Translation2[k] = v2;
            ((AreaSpringPropertiesForm)F).Translation3[k] = v3;

            // The edited name replaces the selected row, and the row is then reselected from the
            // 1-based Selected.
            if (Myglobals.EditOrNew == 2)
            {
                ((AreaSpringPropertiesForm)F).listBox1.Items.Insert(((AreaSpringPropertiesForm)F).listBox1.SelectedIndex, ((AreaSpringPropertiesForm)F).theName[k]);
                ((AreaSpringPropertiesForm)F).listBox1.Items.Remove(((AreaSpringPropertiesForm)F).listBox1.SelectedItem);
                ((AreaSpringPropertiesForm)F).listBox1.SetSelected(AreaSpring.Selected - 1, true);
            }

            // The new row goes at the end, matching slot Number.
            if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
            {
                ((AreaSpringPropertiesForm)F).listBox1.Items.Add(((AreaSpringPropertiesForm)F).theName[k]);
                ((AreaSpringPropertiesForm)F).listBox1.SetSelected(AreaSpring.Selected - 1, true);
            }

            // Control returns to the list dialog, and the edit stays only in its arrays until that
            // dialog's OK.
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Only the text boxes are discarded. Anything Load already wrote into the arrays stays
            // there, such as the new-mode defaults in slot 0.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires OK, Cancel and Load. Load runs after this, so its Arabic
        /// captions override the English texts set here.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            label9 = new Label();
            label7 = new Label();
            label8 = new Label();
            label3 = new Label();
            label2 = new Label();
            label1 = new Label();
            textBox3 = new TextBox();
            textBox2 = new TextBox();
            textBox1 = new TextBox();
            button1 = new Button();
            textBox7 = new TextBox();
            button2 = new Button();
            label13 = new Label();
            groupBox1.SuspendLayout();
            SuspendLayout();

            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(label8);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(textBox3);
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Location = new Point(6, 44);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(343, 110);
            groupBox1.TabIndex = 30;
            groupBox1.TabStop = false;
            groupBox1.Text = "Spring Constants / Unit Area";

            label9.AutoSize = true;
            label9.Location = new Point(291, 79);
            label9.Name = "label9";
            label9.Text = "N/m/m²";

            label7.AutoSize = true;
            label7.Location = new Point(291, 53);
            label7.Name = "label7";
            label7.Text = "N/m/m²";

            label8.AutoSize = true;
            label8.Location = new Point(291, 26);
            label8.Name = "label8";
            label8.Text = "N/m/m²";

            label3.AutoSize = true;
            label3.Location = new Point(7, 79);
            label3.Name = "label3";
            label3.Text = "Local 3 Direction";

            label2.AutoSize = true;
            label2.Location = new Point(7, 53);
            label2.Name = "label2";
            label2.Text = "Local 2 Direction";

            label1.AutoSize = true;
            label1.Location = new Point(7, 26);
            label1.Name = "label1";
            label1.Text = "Local 1 Direction";

            textBox3.Location = new Point(185, 75);
            textBox3.Name = "textBox3";
            textBox3.Size = new Size(100, 20);

            textBox2.Location = new Point(185, 49);
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(100, 20);

            textBox1.Location = new Point(185, 23);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(100, 20);

            button1.Location = new Point(95, 170);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.Text = "Ok";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);

            textBox7.Location = new Point(95, 12);
            textBox7.Name = "textBox7";
            textBox7.Size = new Size(180, 20);

            button2.Location = new Point(185, 170);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.Text = "Cancel";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);

            label13.AutoSize = true;
            label13.Location = new Point(12, 15);
            label13.Name = "label13";
            label13.Text = "Property Name";

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(360, 210);
            Controls.Add(groupBox1);
            Controls.Add(button1);
            Controls.Add(textBox7);
            Controls.Add(button2);
            Controls.Add(label13);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AreaSpringsDataForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Area Spring Property Data";
            Load += new EventHandler(AreaSpringsDataForm_Load);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
