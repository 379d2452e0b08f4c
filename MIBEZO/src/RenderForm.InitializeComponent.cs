/*
 * Builds the render window: a picture box used as the drawing surface, with mouse handlers, and a
 * left settings panel with navigation, projection, speed and display options, a reinforcement
 * level, a beam scope list, a base level and camera readouts. A 25 ms timer drives painting. The
 * pier helpers turn a cursor position into a pier name, then update the pier selection, call
 * callUpdate and post a selection-changed notification. Static helpers apply a lock or an action
 * to each form once per pass, tracked through a shared seen set. A NativeWindow subclass takes
 * over erase and paint messages for the GL host.
 */
namespace MIBEZO
{
    using Microsoft.Web.WebView2.Core;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Tao.OpenGl;

    public partial class RenderForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static, so one value is shared by every RenderForm instance; it starts at (0,0).
        /// </summary>
        public static Point MousePos = new Point();

        /// <summary>
        /// tmrPaint starts enabled. Its 25 ms interval gives about 40 ticks per second.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tmrPaint = new System.Windows.Forms.Timer(components);
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            textBox1 = new System.Windows.Forms.TextBox();
            textBox2 = new System.Windows.Forms.TextBox();
            textBox3 = new System.Windows.Forms.TextBox();
            textBox4 = new System.Windows.Forms.TextBox();
            textBox5 = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            checkBox3 = new System.Windows.Forms.CheckBox();
            checkBoxShadow = new System.Windows.Forms.CheckBox();
            label5 = new System.Windows.Forms.Label();
            textBox7 = new System.Windows.Forms.TextBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            radioButton3 = new System.Windows.Forms.RadioButton();
            radioButton2 = new System.Windows.Forms.RadioButton();
            radioButton1 = new System.Windows.Forms.RadioButton();
            groupBoxScope = new System.Windows.Forms.GroupBox();
            radioScopeAll = new System.Windows.Forms.RadioButton();
            radioScopeBeams = new System.Windows.Forms.RadioButton();
            checkedListBeams = new System.Windows.Forms.CheckedListBox();
            btnScopeFromSel = new System.Windows.Forms.Button();
            btnScopeNone = new System.Windows.Forms.Button();
            checkBox2 = new System.Windows.Forms.CheckBox();
            checkBox1 = new System.Windows.Forms.CheckBox();
            label4 = new System.Windows.Forms.Label();
            textBox6 = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            groupBoxNav = new System.Windows.Forms.GroupBox();
            radioManipulate = new System.Windows.Forms.RadioButton();
            radioCamera = new System.Windows.Forms.RadioButton();
            groupBoxProjectionGl = new System.Windows.Forms.GroupBox();
            radioGlPerspective = new System.Windows.Forms.RadioButton();
            radioGlOrthographic = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBoxScope.SuspendLayout();
            groupBoxNav.SuspendLayout();
            groupBoxProjectionGl.SuspendLayout();
            SuspendLayout();
            // 
            // tmrPaint
            // 
            tmrPaint.Enabled = true;
            tmrPaint.Interval = 25;
            tmrPaint.Tick += new System.EventHandler(this.tmrPaint_Tick);
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new System.Drawing.Point(187, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(1008, 750);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            pictureBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDoubleClick);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label1.ForeColor = System.Drawing.Color.Red;
            label1.Location = new System.Drawing.Point(12, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(45, 19);
            label1.TabIndex = 2;
            label1.Text = "AMS";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(55, 18);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(56, 13);
            label2.TabIndex = 3;
            label2.Text = "Rendering";
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(12, 678);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(92, 24);
            button1.TabIndex = 0;
            button1.Text = "Ok";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(34, 25);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(66, 20);
            textBox1.TabIndex = 1;
            textBox1.Text = "0";
            textBox1.Visible = false;
            // 
            // textBox2
            // 
            textBox2.Location = new System.Drawing.Point(35, 51);
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(66, 20);
            textBox2.TabIndex = 2;
            textBox2.Text = "500";
            textBox2.Visible = false;
            // 
            // textBox3
            // 
            textBox3.Location = new System.Drawing.Point(35, 77);
            textBox3.Name = "textBox3";
            textBox3.Size = new System.Drawing.Size(66, 20);
            textBox3.TabIndex = 3;
            textBox3.Text = "0";
            textBox3.Visible = false;
            // 
            // textBox4
            // 
            textBox4.Location = new System.Drawing.Point(34, 103);
            textBox4.Name = "textBox4";
            textBox4.Size = new System.Drawing.Size(66, 20);
            textBox4.TabIndex = 4;
            textBox4.Text = "10";
            textBox4.Visible = false;
            // 
            // textBox5
            // 
            textBox5.Location = new System.Drawing.Point(92, 175);
            textBox5.Name = "textBox5";
            textBox5.Size = new System.Drawing.Size(66, 20);
            textBox5.TabIndex = 5;
            textBox5.Text = "0.2";
            textBox5.TextAlign = HorizontalAlignment.Center;
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.Color.White;
            groupBox1.Controls.Add(label11);
            groupBox1.Controls.Add(label10);
            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(label8);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(checkBox3);
            groupBox1.Controls.Add(checkBoxShadow);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(textBox7);
            groupBox1.Controls.Add(groupBox2);
            groupBox1.Controls.Add(groupBoxScope);
            groupBox1.Controls.Add(checkBox2);
            groupBox1.Controls.Add(checkBox1);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(textBox6);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(textBox5);
            groupBox1.Controls.Add(textBox4);
            groupBox1.Controls.Add(textBox3);
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Controls.Add(button1);
            groupBox1.Controls.Add(groupBoxProjectionGl);
            groupBox1.Controls.Add(groupBoxNav);
            groupBox1.Location = new System.Drawing.Point(7, 34);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(174, 820);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            // 
            // groupBoxNav
            // 
            groupBoxNav.Controls.Add(radioManipulate);
            groupBoxNav.Controls.Add(radioCamera);
            groupBoxNav.Location = new System.Drawing.Point(12, 18);
            groupBoxNav.Name = "groupBoxNav";
            groupBoxNav.Size = new System.Drawing.Size(146, 72);
            groupBoxNav.TabIndex = 22;
            groupBoxNav.TabStop = false;
            groupBoxNav.Text = "Navigation";
            // 
            // radioManipulate
            // 
            radioManipulate.AutoSize = true;
            radioManipulate.Checked = true;
            radioManipulate.Location = new System.Drawing.Point(11, 45);
            radioManipulate.Name = "radioManipulate";
            radioManipulate.Size = new System.Drawing.Size(76, 17);
            radioManipulate.TabIndex = 1;
            radioManipulate.TabStop = true;
            radioManipulate.Text = "Manipulate";
            radioManipulate.UseVisualStyleBackColor = true;
            radioManipulate.CheckedChanged += new System.EventHandler(this.radioManipulate_CheckedChanged);
            // 
            // radioCamera
            // 
            radioCamera.AutoSize = true;
            radioCamera.Checked = false;
            radioCamera.Location = new System.Drawing.Point(11, 22);
            radioCamera.Name = "radioCamera";
            radioCamera.Size = new System.Drawing.Size(62, 17);
            radioCamera.TabIndex = 0;
            radioCamera.Text = "Camera";
            radioCamera.UseVisualStyleBackColor = true;
            radioCamera.CheckedChanged += new System.EventHandler(this.radioCamera_CheckedChanged);
            // 
            // groupBoxProjectionGl
            // 
            groupBoxProjectionGl.Controls.Add(radioGlOrthographic);
            groupBoxProjectionGl.Controls.Add(radioGlPerspective);
            groupBoxProjectionGl.Location = new System.Drawing.Point(12, 96);
            groupBoxProjectionGl.Name = "groupBoxProjectionGl";
            groupBoxProjectionGl.Size = new System.Drawing.Size(146, 72);
            groupBoxProjectionGl.TabIndex = 23;
            groupBoxProjectionGl.TabStop = false;
            groupBoxProjectionGl.Text = "Projection";
            // 
            // radioGlPerspective
            // 
            radioGlPerspective.AutoSize = true;
            radioGlPerspective.Checked = true;
            radioGlPerspective.Location = new System.Drawing.Point(11, 22);
            radioGlPerspective.Name = "radioGlPerspective";
            radioGlPerspective.Size = new System.Drawing.Size(82, 17);
            radioGlPerspective.TabIndex = 0;
            radioGlPerspective.TabStop = true;
            radioGlPerspective.Text = "Perspective";
            radioGlPerspective.UseVisualStyleBackColor = true;
            radioGlPerspective.CheckedChanged += new System.EventHandler(this.radioGlProjection_CheckedChanged);
            // 
            // radioGlOrthographic
            // 
            radioGlOrthographic.AutoSize = true;
            radioGlOrthographic.Location = new System.Drawing.Point(11, 45);
            radioGlOrthographic.Name = "radioGlOrthographic";
            radioGlOrthographic.Size = new System.Drawing.Size(90, 17);
            radioGlOrthographic.TabIndex = 1;
            radioGlOrthographic.Text = "Orthographic";
            radioGlOrthographic.UseVisualStyleBackColor = true;
            radioGlOrthographic.CheckedChanged += new System.EventHandler(this.radioGlProjection_CheckedChanged);
            // 
            // checkBox3
            // 
            checkBox3.AutoSize = true;
            checkBox3.Checked = true;
            checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
            checkBox3.Location = new System.Drawing.Point(23, 227);
            checkBox3.Name = "checkBox3";
            checkBox3.Size = new System.Drawing.Size(68, 17);
            checkBox3.TabIndex = 15;
            checkBox3.Text = "OutLines";
            checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBoxShadow
            // 
            checkBoxShadow.AutoSize = true;
            checkBoxShadow.Location = new System.Drawing.Point(23, 296);
            checkBoxShadow.Name = "checkBoxShadow";
            checkBoxShadow.Size = new System.Drawing.Size(65, 17);
            checkBoxShadow.TabIndex = 24;
            checkBoxShadow.Text = "Shadow";
            checkBoxShadow.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(9, 652);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(60, 13);
            label5.TabIndex = 14;
            label5.Text = "Base Level";
            // 
            // textBox7
            // 
            textBox7.Location = new System.Drawing.Point(92, 649);
            textBox7.Name = "textBox7";
            textBox7.Size = new System.Drawing.Size(66, 20);
            textBox7.TabIndex = 13;
            textBox7.Text = "0";
            textBox7.TextAlign = HorizontalAlignment.Center;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(radioButton3);
            groupBox2.Controls.Add(radioButton2);
            groupBox2.Controls.Add(radioButton1);
            groupBox2.Location = new System.Drawing.Point(12, 342);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(146, 114);
            groupBox2.TabIndex = 12;
            groupBox2.TabStop = false;
            groupBox2.Text = "Reinforcement";
            // 
            // radioButton3
            // 
            radioButton3.AutoSize = true;
            radioButton3.Location = new System.Drawing.Point(11, 75);
            radioButton3.Name = "radioButton3";
            radioButton3.Size = new System.Drawing.Size(74, 17);
            radioButton3.TabIndex = 15;
            radioButton3.Text = "Advanced";
            radioButton3.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Location = new System.Drawing.Point(11, 52);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new System.Drawing.Size(58, 17);
            radioButton2.TabIndex = 14;
            radioButton2.Text = "Normal";
            radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Checked = true;
            radioButton1.Location = new System.Drawing.Point(11, 29);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new System.Drawing.Size(51, 17);
            radioButton1.TabIndex = 13;
            radioButton1.TabStop = true;
            radioButton1.Text = "None";
            radioButton1.UseVisualStyleBackColor = true;
            // 
            // groupBoxScope
            // 
            groupBoxScope.Controls.Add(btnScopeNone);
            groupBoxScope.Controls.Add(btnScopeFromSel);
            groupBoxScope.Controls.Add(checkedListBeams);
            groupBoxScope.Controls.Add(radioScopeBeams);
            groupBoxScope.Controls.Add(radioScopeAll);
            groupBoxScope.Location = new System.Drawing.Point(12, 462);
            groupBoxScope.Name = "groupBoxScope";
            groupBoxScope.Size = new System.Drawing.Size(146, 180);
            groupBoxScope.TabIndex = 25;
            groupBoxScope.TabStop = false;
            groupBoxScope.Text = "Scope";
            // 
            // radioScopeAll
            // 
            radioScopeAll.AutoSize = true;
            radioScopeAll.Checked = true;
            radioScopeAll.Location = new System.Drawing.Point(8, 18);
            radioScopeAll.Name = "radioScopeAll";
            radioScopeAll.Size = new System.Drawing.Size(92, 17);
            radioScopeAll.TabIndex = 0;
            radioScopeAll.TabStop = true;
            radioScopeAll.Text = "Full structure";
            radioScopeAll.UseVisualStyleBackColor = true;
            radioScopeAll.CheckedChanged += new System.EventHandler(this.radioScope_CheckedChanged);
            // 
            // radioScopeBeams
            // 
            radioScopeBeams.AutoSize = true;
            radioScopeBeams.Location = new System.Drawing.Point(8, 38);
            radioScopeBeams.Name = "radioScopeBeams";
            radioScopeBeams.Size = new System.Drawing.Size(100, 17);
            radioScopeBeams.TabIndex = 1;
            radioScopeBeams.Text = "Selected beams";
            radioScopeBeams.UseVisualStyleBackColor = true;
            radioScopeBeams.CheckedChanged += new System.EventHandler(this.radioScope_CheckedChanged);
            // 
            // checkedListBeams
            // 
            checkedListBeams.CheckOnClick = true;
            checkedListBeams.Enabled = false;
            checkedListBeams.FormattingEnabled = true;
            checkedListBeams.Location = new System.Drawing.Point(8, 58);
            checkedListBeams.Name = "checkedListBeams";
            checkedListBeams.Size = new System.Drawing.Size(130, 79);
            checkedListBeams.TabIndex = 2;
            // 
            // btnScopeFromSel
            // 
            btnScopeFromSel.Enabled = false;
            btnScopeFromSel.Location = new System.Drawing.Point(8, 142);
            btnScopeFromSel.Name = "btnScopeFromSel";
            btnScopeFromSel.Size = new System.Drawing.Size(78, 28);
            btnScopeFromSel.TabIndex = 3;
            btnScopeFromSel.Text = "From model";
            btnScopeFromSel.UseVisualStyleBackColor = true;
            btnScopeFromSel.Click += new System.EventHandler(this.btnScopeFromSel_Click);
            // 
            // btnScopeNone
            // 
            btnScopeNone.Enabled = false;
            btnScopeNone.Location = new System.Drawing.Point(90, 142);
            btnScopeNone.Name = "btnScopeNone";
            btnScopeNone.Size = new System.Drawing.Size(48, 28);
            btnScopeNone.TabIndex = 4;
            btnScopeNone.Text = "Clear";
            btnScopeNone.UseVisualStyleBackColor = true;
            btnScopeNone.Click += new System.EventHandler(this.btnScopeNone_Click);
            // 
            // checkBox2
            // 
            checkBox2.AutoSize = true;
            checkBox2.Checked = false;
            checkBox2.CheckState = System.Windows.Forms.CheckState.Unchecked;
            checkBox2.Location = new System.Drawing.Point(23, 273);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new System.Drawing.Size(44, 17);
            checkBox2.TabIndex = 10;
            checkBox2.Text = "Sky";
            checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(23, 250);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(91, 17);
            checkBox1.TabIndex = 9;
            checkBox1.Text = "Transparency";
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 204);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(81, 13);
            label4.TabIndex = 8;
            label4.Text = "Rotation Speed";
            // 
            // textBox6
            // 
            textBox6.Location = new System.Drawing.Point(92, 201);
            textBox6.Name = "textBox6";
            textBox6.Size = new System.Drawing.Size(66, 20);
            textBox6.TabIndex = 7;
            textBox6.Text = "0.2";
            textBox6.TextAlign = HorizontalAlignment.Center;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 178);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(79, 13);
            label3.TabIndex = 6;
            label3.Text = "Forward Speed";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(15, 710);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(53, 13);
            label6.TabIndex = 16;
            label6.Text = "Camera X";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(15, 733);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(53, 13);
            label7.TabIndex = 17;
            label7.Text = "Camera Y";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(15, 755);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(53, 13);
            label8.TabIndex = 18;
            label8.Text = "Camera Z";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(79, 710);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(19, 13);
            label9.TabIndex = 19;
            label9.Text = "....";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(79, 733);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(19, 13);
            label10.TabIndex = 20;
            label10.Text = "....";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(79, 755);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(19, 13);
            label11.TabIndex = 21;
            label11.Text = "....";
            // 
            // RenderForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(((byte)(224)), ((byte)(224)), ((byte)(224)));
            ClientSize = new System.Drawing.Size(1008, 750);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(groupBox1);
            Controls.Add(pictureBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RenderForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RenderForm_FormClosing);
            Load += new System.EventHandler(this.RenderForm_Load);
            KeyDown += new System.Windows.Forms.KeyEventHandler(this.RenderForm_KeyDown);
            KeyUp += new System.Windows.Forms.KeyEventHandler(this.RenderForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBoxScope.ResumeLayout(false);
            groupBoxScope.PerformLayout();
            groupBoxNav.ResumeLayout(false);
            groupBoxNav.PerformLayout();
            groupBoxProjectionGl.ResumeLayout(false);
            groupBoxProjectionGl.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Selects the pier whose label lies under the cursor. Returns true when the click was consumed
        /// by the label, so the caller skips its other click handling.
        /// </summary>
        private bool TryPickPierLabel(int mx, int my, bool additive)
        {
            // Only the label hit test is used here; unlike TryOpenPierDesignerAt there is no shell
            // fallback, so a click on a pier's shell is left to the caller.
            string pier = ShearWallDesigner.PierViewOptions.LabelAt(mx, my);
            if (string.IsNullOrEmpty(pier)) return false;
            // A plain click replaces the whole selection, so work-plan and GL selections are
            // cleared first. An additive click keeps them.
            if (!additive) { GlWorkPlan.ClearSelection(); GlSelection.ClearAll(); }
            // The same additive flag reaches SelectPier, matching the clearing step above.
            ShearWallDesigner.PierViewOptions.SelectPier(pier, additive);
            // The redraw request is made at once, while the posted notification runs only after
            // this handler returns.
            callUpdate();
            // The notification is posted so it runs after this click finishes. If posting throws,
            // it runs synchronously instead, so it is never skipped.
            try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
            return true;
        }

        /// <summary>
        /// Opens the pier tab for the pier under the cursor — via its label or, as a fallback when piers
        /// are selectable, via one of its member shells. Returns false when the double-click isn't over
        /// a pier, so the caller can run its normal handling.
        /// </summary>
        private bool TryOpenPierDesignerAt(int mx, int my, int vw, int vh)
        {
            // vw and vh are only used by the shell fallback, where the pick matrices and hit test
            // need the view size.
            string pier = ShearWallDesigner.PierViewOptions.LabelAt(mx, my);
            // The shell fallback runs only when no label was hit, piers are selectable and walls
            // are in view.
            if (string.IsNullOrEmpty(pier)
                && ShearWallDesigner.PierViewOptions.SelectByPiers == 1 && Myglobals.NotInVeiwWall == 0)
            {
                // The pick matrices must match the current view before the hit test, or hits land
                // on the wrong shell.
                PreparePickMatrices(vw, vh);
                if (GlPick.TryHit(mx, my, vw, vh, out GlPick.Hit sHit)
                    && sHit.Kind == GlPick.Kind.Shell && GlVisibility.IsShellPickable(sHit.Index))
                    pier = ShearWallDesigner.PierViewOptions.PierOfShell(sHit.Index);
            }
            // Reached with no pier when the label test missed and the shell fallback either did
            // not run, for example with SelectByPiers not 1, or did not hit a pickable shell.
            if (string.IsNullOrEmpty(pier)) return false;
            var mf = MainForm.TryGetMainForm();
            // This returns before touching the selection, so a missing or disposed main form
            // leaves the selection unchanged.
            if (mf == null || mf.IsDisposed) return false;

            // Unlike TryPickPierLabel, opening a tab always replaces the selection: everything is
            // cleared and then only this pier is set to 1.
            GlWorkPlan.ClearSelection();
            GlSelection.ClearAll();
            ShearWallDesigner.PierViewOptions.SetPierSelected(pier, 1);
            callUpdate();
            // The tab is opened after the selection and redraw request, so it opens with this pier
            // already selected.
            mf.OpenShearWallPierTab(pier);
            // Posted the same way as in TryPickPierLabel, with a synchronous call if posting
            // throws.
            try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
            return true;
        }

        /// <summary>
        /// visit is a struct passed by ref, but its seen set is a reference, so every call given
        /// the same visit value checks and fills one shared set.
        /// </summary>
        private static void ApplyInteractionLockOnce(RenderForm gl, ref InteractionLockVisit visit)
        {
            // The seen set makes each form take the lock only once per pass, even when it is
            // reached through more than one route; Add returns false for a repeat.
            if (gl == null || gl.IsDisposed || !visit.seen.Add(gl)) return;
            gl.SetLocalMutationInteractionLock(visit.locked);
        }

        private static void InvokeActionOnce(RenderForm gl, ref RenderFormActionVisit visit)
        {
            // Same once-per-form rule as ApplyInteractionLockOnce, applied to an arbitrary action.
            if (gl == null || gl.IsDisposed || !visit.seen.Add(gl)) return;
            visit.action(gl);
        }

        /// <summary>
        /// Null and disposed forms are ignored, so callers can pass a form without checking it
        /// first.
        /// </summary>
        internal static void RequestOpenGlSoftRedraw(RenderForm gl)
        {
            if (gl == null || gl.IsDisposed) return;
            gl.SoftRedrawAfterModelChange();
        }

        /// <summary>
        /// Subclasses the host control's window handle so erase and paint messages reach this
        /// WndProc before the control's own handling.
        /// </summary>
        private sealed class GlSurfaceGuard : NativeWindow
        {
            /// <summary>
            /// Standard Win32 message identifiers for paint and background erase.
            /// </summary>
            private const int WM_PAINT = 0x000F;
            private const int WM_ERASEBKGND = 0x0014;
            private readonly Control _host;
            private readonly Action _redraw;

            public GlSurfaceGuard(Control host, Action redraw)
            {
                _host = host;
                _redraw = redraw;
                // The host may already have a handle, or may get a new one later when it is
                // recreated, so the guard attaches in both cases.
                if (host.IsHandleCreated) AssignHandle(host.Handle);
                // The sender's handle is read at event time, so a recreated handle is the one
                // attached.
                host.HandleCreated += (s, e) => AssignHandle(((Control)s).Handle);
                // Detaching when the handle is destroyed leaves the guard ready to reattach.
                host.HandleDestroyed += (s, e) => { try { ReleaseHandle(); } catch { } };
            }

            /// <summary>
            /// Returning 1 for WM_ERASEBKGND reports the background as erased, so Windows never
            /// paints over the OpenGL surface between frames. For WM_PAINT, BeginPaint/EndPaint
            /// validate the update region; without that pair Windows keeps posting WM_PAINT.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = (IntPtr)1;
                    return;
                }
                if (m.Msg == WM_PAINT)
                {
                    PAINTSTRUCTLayout ps = default(PAINTSTRUCTLayout);
                    BeginPaint(Handle, ref ps);
                    EndPaint(Handle, ref ps);
                    // Redraw errors are swallowed so a failed frame cannot escape the window
                    // procedure.
                    try { _redraw?.Invoke(); } catch { }
                    m.Result = IntPtr.Zero;
                    return;
                }
                // Every other message goes to the default handling unchanged.
                base.WndProc(ref m);
            }

            [DllImport("user32.dll")]
            private static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCTLayout lpPaint);

            [DllImport("user32.dll")]
            private static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCTLayout lpPaint);

            /// <summary>
            /// Sequential layout keeps the Win32 PAINTSTRUCT field order; each bool marshals as a
            /// 4-byte BOOL and rgbReserved as a 32-byte inline array.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct PAINTSTRUCTLayout
            {
                public IntPtr hdc;
                public bool fErase;
                public RECTLayout rcPaint;
                public bool fRestore;
                public bool fIncUpdate;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                public byte[] rgbReserved;
            }

            /// <summary>
            /// Matches the Win32 RECT: four 32-bit edges in left, top, right, bottom order.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct RECTLayout { public int Left, Top, Right, Bottom; }
        }

        /// <summary>
        /// Pairs a beam index with its display name for checkedListBeams; Index identifies the beam
        /// while Name is only shown.
        /// </summary>
        private sealed class BeamScopeItem
        {
            public readonly int Index;
            public readonly string Name;
            public BeamScopeItem(int index, string name)
            {
                Index = index;
                // A null name falls back to "B" plus the index, for example index 7 gives "B7".
                Name = name ?? "B" + index;
            }
            /// <summary>
            /// The checked list box shows this text for each item.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Auto layout is allowed because these per-pass structs stay managed and are never passed
        /// to native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct InteractionLockVisit
        {
            public HashSet<RenderForm> seen;
            public bool locked;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct RenderFormActionVisit
        {
            public HashSet<RenderForm> seen;
            public Action<RenderForm> action;
        }

        /// <summary>
        /// The explicit values 0 and 1 fix the number stored for each mode.
        /// </summary>
        private enum ViewNavMode
        {
            Camera = 0,
            Manipulate = 1,
        }
    }
}
