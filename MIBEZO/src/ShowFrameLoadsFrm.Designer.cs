namespace MIBEZO
{
    partial class ShowFrameLoadsFrm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.GroupBox groupBoxLoadType;
        private System.Windows.Forms.RadioButton radioSpanForces;
        private System.Windows.Forms.RadioButton radioSpanMoments;
        private System.Windows.Forms.RadioButton radioTributaryForces;
        private System.Windows.Forms.RadioButton radioTributaryMoments;
        private System.Windows.Forms.RadioButton radioTemperature;
        private System.Windows.Forms.RadioButton radioOpenWind;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.button3 = new System.Windows.Forms.Button();
            this.groupBoxLoadType = new System.Windows.Forms.GroupBox();
            this.radioSpanForces = new System.Windows.Forms.RadioButton();
            this.radioSpanMoments = new System.Windows.Forms.RadioButton();
            this.radioTributaryForces = new System.Windows.Forms.RadioButton();
            this.radioTributaryMoments = new System.Windows.Forms.RadioButton();
            this.radioTemperature = new System.Windows.Forms.RadioButton();
            this.radioOpenWind = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBoxLoadType.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(178, 368);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(259, 368);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(24, 318);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(118, 17);
            this.checkBox1.TabIndex = 2;
            this.checkBox1.Text = "Include Joint Loads";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(24, 341);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(129, 17);
            this.checkBox2.TabIndex = 3;
            this.checkBox2.Text = "Show Loading Values";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.comboBox1);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(480, 56);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Load Pattern";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(180, 21);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(280, 21);
            this.comboBox1.TabIndex = 8;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(340, 368);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 15;
            this.button3.Text = "Apply";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // groupBoxLoadType
            // 
            this.groupBoxLoadType.Controls.Add(this.radioSpanForces);
            this.groupBoxLoadType.Controls.Add(this.radioSpanMoments);
            this.groupBoxLoadType.Controls.Add(this.radioTributaryForces);
            this.groupBoxLoadType.Controls.Add(this.radioTributaryMoments);
            this.groupBoxLoadType.Controls.Add(this.radioTemperature);
            this.groupBoxLoadType.Controls.Add(this.radioOpenWind);
            this.groupBoxLoadType.Location = new System.Drawing.Point(12, 74);
            this.groupBoxLoadType.Name = "groupBoxLoadType";
            this.groupBoxLoadType.Size = new System.Drawing.Size(480, 228);
            this.groupBoxLoadType.TabIndex = 16;
            this.groupBoxLoadType.TabStop = false;
            this.groupBoxLoadType.Text = "Load Type";
            // 
            // radioSpanForces
            // 
            this.radioSpanForces.AutoSize = true;
            this.radioSpanForces.Checked = true;
            this.radioSpanForces.Location = new System.Drawing.Point(16, 24);
            this.radioSpanForces.Name = "radioSpanForces";
            this.radioSpanForces.Size = new System.Drawing.Size(340, 17);
            this.radioSpanForces.TabIndex = 0;
            this.radioSpanForces.TabStop = true;
            this.radioSpanForces.Text = "Span Loading Applied Directly to the Frame Object (Forces)";
            this.radioSpanForces.UseVisualStyleBackColor = true;
            this.radioSpanForces.CheckedChanged += new System.EventHandler(this.LoadTypeChanged);
            // 
            // radioSpanMoments
            // 
            this.radioSpanMoments.AutoSize = true;
            this.radioSpanMoments.Location = new System.Drawing.Point(16, 52);
            this.radioSpanMoments.Name = "radioSpanMoments";
            this.radioSpanMoments.Size = new System.Drawing.Size(352, 17);
            this.radioSpanMoments.TabIndex = 1;
            this.radioSpanMoments.Text = "Span Loading Applied Directly to the Frame Object (Moments)";
            this.radioSpanMoments.UseVisualStyleBackColor = true;
            this.radioSpanMoments.CheckedChanged += new System.EventHandler(this.LoadTypeChanged);
            // 
            // radioTributaryForces
            // 
            this.radioTributaryForces.AutoSize = true;
            this.radioTributaryForces.Enabled = false;
            this.radioTributaryForces.Location = new System.Drawing.Point(16, 80);
            this.radioTributaryForces.Name = "radioTributaryForces";
            this.radioTributaryForces.Size = new System.Drawing.Size(318, 17);
            this.radioTributaryForces.TabIndex = 2;
            this.radioTributaryForces.Text = "All Loading that is Tributary to the Frame Object (Forces)";
            this.radioTributaryForces.UseVisualStyleBackColor = true;
            // 
            // radioTributaryMoments
            // 
            this.radioTributaryMoments.AutoSize = true;
            this.radioTributaryMoments.Enabled = false;
            this.radioTributaryMoments.Location = new System.Drawing.Point(16, 108);
            this.radioTributaryMoments.Name = "radioTributaryMoments";
            this.radioTributaryMoments.Size = new System.Drawing.Size(330, 17);
            this.radioTributaryMoments.TabIndex = 3;
            this.radioTributaryMoments.Text = "All Loading that is Tributary to the Frame Object (Moments)";
            this.radioTributaryMoments.UseVisualStyleBackColor = true;
            // 
            // radioTemperature
            // 
            this.radioTemperature.AutoSize = true;
            this.radioTemperature.Location = new System.Drawing.Point(16, 136);
            this.radioTemperature.Name = "radioTemperature";
            this.radioTemperature.Size = new System.Drawing.Size(120, 17);
            this.radioTemperature.TabIndex = 4;
            this.radioTemperature.Text = "Temperature Values";
            this.radioTemperature.UseVisualStyleBackColor = true;
            this.radioTemperature.CheckedChanged += new System.EventHandler(this.LoadTypeChanged);
            // 
            // radioOpenWind
            // 
            this.radioOpenWind.AutoSize = true;
            this.radioOpenWind.Enabled = false;
            this.radioOpenWind.Location = new System.Drawing.Point(16, 164);
            this.radioOpenWind.Name = "radioOpenWind";
            this.radioOpenWind.Size = new System.Drawing.Size(157, 17);
            this.radioOpenWind.TabIndex = 5;
            this.radioOpenWind.Text = "Open Structure Wind Loads";
            this.radioOpenWind.UseVisualStyleBackColor = true;
            // 
            // ShowFrameLoadsFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 403);
            this.Controls.Add(this.groupBoxLoadType);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "ShowFrameLoadsFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Show Frame Loads";
            this.Load += new System.EventHandler(this.ShowFrameLoadsFrm_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBoxLoadType.ResumeLayout(false);
            this.groupBoxLoadType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
