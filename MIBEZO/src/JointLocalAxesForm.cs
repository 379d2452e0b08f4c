/*
 * A Windows Forms dialog that sets the local-axis mode and three angles for the selected joints
 * and shows a live preview of the resulting axes. On load it attaches change handlers, fills the
 * controls through JointLocalAxesAssign.LoadFromSelection, translates the captions and, while
 * Myglobals.IfAnalysis is 1, disables the editing buttons. Every edit of the combo or angle boxes
 * is reported to a FromFrameApplyState object and updates the preview. Apply writes either a
 * per-joint map captured by "From Frame", when that state still returns one, or else the typed
 * mode and angles. After a reported change the main form rebuilds its temp files and lists;
 * closing the dialog discards the captured state and hides the preview.
 */
using Autodesk.AutoCAD.Interop.Common;
using ETABSv1;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MIBEZO
{
    public class JointLocalAxesForm : Form
    {
        /// <summary>
        /// Makes WirePreviewEvents run only once; without this flag a second call would subscribe
        /// twice and run Preview_Changed twice per edit.
        /// </summary>
        private bool _previewWired;
        /// <summary>
        /// Looked up once when the form is built and may be null, in which case applying skips the
        /// temp-file and list refresh. It is cast to MainForm wherever it is used.
        /// </summary>
        private Form mainForm = MainForm.TryGetMainForm();
        /// <summary>
        /// Holds the map captured by From Frame along with the UI values at that moment;
        /// setthevalue uses the map instead of the typed angles whenever GetIfUnchanged returns it
        /// non-null.
        /// </summary>
        private readonly FromFrameApplyState _fromFrame = new FromFrameApplyState();

        private GroupBox groupBoxLocalAxes;
        private ComboBox comboLocalAxesMode;
        private Label labelLocalAxesMode;
        private Label labelAngX;
        private Label labelAngY;
        private Label labelAngZ;
        private TextBox textLocalAngleX;
        private TextBox textLocalAngleY;
        private TextBox textLocalAngleZ;
        private Button button1;
        private Button button2;
        private Button button3;
        private Button buttonFromFrame;

        private IContainer components = null;

        public JointLocalAxesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A SelectedIndex of -1 (nothing chosen) is treated as mode 0, "Global".
        /// </summary>
        private int CurrentModeIndex()
        {
            return comboLocalAxesMode.SelectedIndex < 0 ? 0 : comboLocalAxesMode.SelectedIndex;
        }

        /// <summary>
        /// Ok applies, then closes; Close raises FormClosed, which discards the captured map and
        /// hides the preview.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            setthevalue();
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Apply writes the values but keeps the dialog open for further edits.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            setthevalue();
        }

        /// <summary>
        /// Text that does not parse becomes 0, so "abc" in the X box is applied as angle 0 rather
        /// than failing.
        /// </summary>
        private void setthevalue()
        {
            int modeIx = comboLocalAxesMode.SelectedIndex < 0 ? 0 : comboLocalAxesMode.SelectedIndex;
            double angX;
            if (!double.TryParse(textLocalAngleX.Text, out angX)) angX = 0;
            double angY;
            if (!double.TryParse(textLocalAngleY.Text, out angY)) angY = 0;
            double angZ;
            if (!double.TryParse(textLocalAngleZ.Text, out angZ)) angZ = 0;

            bool changed;
            // The captured From Frame map takes priority; the typed angles are only used when it
            // comes back null.
            Dictionary<int, double[]> fromFrame = _fromFrame.GetIfUnchanged(
                modeIx, textLocalAngleX.Text, textLocalAngleY.Text, textLocalAngleZ.Text, this);
            if (fromFrame != null)
                changed = JointLocalAxesAssign.ApplyFromFrameMapToSelected(fromFrame);
            else
                changed = JointLocalAxesAssign.ApplyToSelected(modeIx, angX, angY, angZ);

            // Only a reported change marks the file dirty and rebuilds the main form's temp files,
            // structure view and selection list.
            if (changed)
            {
                Myglobals.TheFileIsChanged = 1;
                if (mainForm != null)
                {
                    MainForm frm = (MainForm)mainForm;
                    frm.MakeTempFiles(true);
                    frm.SellectStructur(0);
                    frm.FillSellectedList();
                }
                JointLocalAxesAssign.RefreshGdiViews();
            }

            // Runs even when nothing changed, so the viewport always matches the fields after an
            // apply.
            BeginOrUpdatePreview();
        }

        private void JointLocalAxesForm_Load(object sender, EventArgs e)
        {
            // Wiring comes first, so the control values set by LoadFromSelection already reach
            // Preview_Changed and _fromFrame.
            WirePreviewEvents();
            LoadFromSelection();

            // Language 1 and 2 replace the English designer captions; any other value keeps them.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "المحاور المحلية للعقد";
                groupBoxLocalAxes.Text = "المحاور المحلية للعقد";
                labelLocalAxesMode.Text = "الوضع:";
                labelAngX.Text = "زاوية X";
                labelAngY.Text = "زاوية Y";
                labelAngZ.Text = "زاوية Z";
                button1.Text = "إدخال";
                button2.Text = "إغلاق";
                button3.Text = "تطبيق";
                buttonFromFrame.Text = "من إطار";
            }
            if (Myglobals.TheLanguage == 2)
            {
                Text = "Локальные оси узлов";
                groupBoxLocalAxes.Text = "Локальные оси узлов";
                labelLocalAxesMode.Text = "Режим:";
                labelAngX.Text = "Угол X";
                labelAngY.Text = "Угол Y";
                labelAngZ.Text = "Угол Z";
                button1.Text = "Войти";
                button2.Text = "Закрыть";
                button3.Text = "Применять";
                buttonFromFrame.Text = "Из каркаса";
            }

            // Close stays enabled during analysis; buttonFromFrame_Click also checks this flag
            // itself.
            if (Myglobals.IfAnalysis == 1)
            {
                button1.Enabled = false;
                button3.Enabled = false;
                buttonFromFrame.Enabled = false;
            }

            // Draws the axes for the loaded values as soon as the dialog opens.
            BeginOrUpdatePreview();
        }

        private void WirePreviewEvents()
        {
            if (_previewWired)
                return;
            _previewWired = true;

            comboLocalAxesMode.SelectedIndexChanged += Preview_Changed;
            textLocalAngleX.TextChanged += Preview_Changed;
            textLocalAngleY.TextChanged += Preview_Changed;
            textLocalAngleZ.TextChanged += Preview_Changed;
            FormClosed += JointLocalAxesForm_FormClosed;
        }

        /// <summary>First selected joint's current local-axis mode and, if User angles, the stored angles.</summary>
        private void LoadFromSelection()
        {
            int modeIx;
            double angX, angY, angZ;
            JointLocalAxesAssign.LoadFromSelection(out modeIx, out angX, out angY, out angZ);

            // An out-of-range mode falls back to 0; with the two designer items, a mode of 5 shows
            // "Global". With an empty combo the selection is left unchanged.
            if (comboLocalAxesMode.Items.Count > 0)
            {
                if (modeIx < 0) modeIx = 0;
                if (modeIx >= comboLocalAxesMode.Items.Count) modeIx = 0;
                comboLocalAxesMode.SelectedIndex = modeIx;
            }
            // double.ToString and double.TryParse both use the current culture, so these values
            // parse back to the same numbers.
            textLocalAngleX.Text = angX.ToString();
            textLocalAngleY.Text = angY.ToString();
            textLocalAngleZ.Text = angZ.ToString();
        }

        /// <summary>
        /// Uses the same rules as setthevalue: mode -1 becomes 0 and unparsable text becomes 0.
        /// </summary>
        private void ReadPreviewAnglesFromUi(out int mode, out double ax, out double ay, out double az)
        {
            mode = comboLocalAxesMode.SelectedIndex < 0 ? 0 : comboLocalAxesMode.SelectedIndex;
            if (!double.TryParse(textLocalAngleX.Text, out ax)) ax = 0;
            if (!double.TryParse(textLocalAngleY.Text, out ay)) ay = 0;
            if (!double.TryParse(textLocalAngleZ.Text, out az)) az = 0;
        }

        /// <summary>Updates local-axis triads in the viewport without changing model data.</summary>
        private void BeginOrUpdatePreview()
        {
            int mode;
            double ax, ay, az;
            ReadPreviewAnglesFromUi(out mode, out ax, out ay, out az);
            JointLocalAxesAssign.UpdatePreview(mode, ax, ay, az);
            JointLocalAxesAssign.RefreshGdiViews();
        }

        /// <summary>Recomputes preview from the mode combo and angle fields (skips updating if the form is hidden).</summary>
        internal void RefreshJointLocalAxesPreviewFromUi()
        {
            if (!Visible)
                return;
            int mode;
            double ax, ay, az;
            ReadPreviewAnglesFromUi(out mode, out ax, out ay, out az);
            JointLocalAxesAssign.UpdatePreview(mode, ax, ay, az);
        }

        private void Preview_Changed(object sender, EventArgs e)
        {
            // The state object is told about every edit, hidden or not, before the visibility
            // check below.
            _fromFrame.OnUiChanged(CurrentModeIndex(),
                textLocalAngleX.Text, textLocalAngleY.Text, textLocalAngleZ.Text, this);
            // The preview is skipped only when the form is hidden and the properties display is
            // inactive.
            if (!JointLocalAxesPropsDisplay.Active && !Visible)
                return;
            int mode;
            double ax, ay, az;
            ReadPreviewAnglesFromUi(out mode, out ax, out ay, out az);
            JointLocalAxesAssign.UpdatePreview(mode, ax, ay, az);
        }

        /// <summary>
        /// Takes the local axes from a frame, switches the mode combo to "User angles"
        /// and loads those angles; the joint/frame selection is restored afterwards.
        /// </summary>
        private void buttonFromFrame_Click(object sender, EventArgs e)
        {
            if (Myglobals.IfAnalysis == 1)
                return;

            // The joint and frame selection is saved before picking a frame and restored in
            // finally, even after an early return or an exception; the views are only redrawn when
            // the restore reports success.
            int[][] savedSelection = JointLocalAxesAssign.CaptureJointFrameSelection();
            try
            {
                FromFrameCore();
            }
            finally
            {
                if (JointLocalAxesAssign.RestoreJointFrameSelection(savedSelection))
                {
                    if (mainForm != null)
                        ((MainForm)mainForm).FillSellectedList();
                    JointLocalAxesAssign.RefreshGdiViews();
                    JointLocalAxesPropsDisplay.RefreshOpenGl();
                }
            }
        }

        private void FromFrameCore()
        {
            // An index of 0 or less means no frame was resolved, so nothing is changed.
            int frameIx = JointLocalAxesAssign.ResolveFrameForFromFrame(this);
            if (frameIx <= 0)
                return;

            int modeByte;
            double ax, ay, az;
            string errMsg;
            Dictionary<int, double[]> fromFrameMap;
            bool ok = JointLocalAxesAssign.TryApplyFromFrame(frameIx, out modeByte, out ax, out ay, out az,
                out errMsg, out fromFrameMap);
            if (!ok)
                return;

            // Discarding before the fields are set, then capturing after, means the text changes
            // below fire Preview_Changed against empty state, and the snapshot matches what the
            // fields finally show.
            _fromFrame.Discard(this);

            // Index 1 is "User angles" in the designer item list.
            if (comboLocalAxesMode.Items.Count > 1)
                comboLocalAxesMode.SelectedIndex = 1; // User angles
            textLocalAngleX.Text = ax.ToString();
            textLocalAngleY.Text = ay.ToString();
            textLocalAngleZ.Text = az.ToString();
            _fromFrame.Capture(fromFrameMap, CurrentModeIndex(),
                textLocalAngleX.Text, textLocalAngleY.Text, textLocalAngleZ.Text, this);

            // The dirty flag and temp files are updated at once, without waiting for Ok or Apply.
            Myglobals.TheFileIsChanged = 1;
            if (mainForm != null)
            {
                MainForm frm = (MainForm)mainForm;
                frm.MakeTempFiles(true);
                frm.FillSellectedList();
            }

            BeginOrUpdatePreview();
        }

        /// <summary>
        /// Runs on every close, whether from Ok, Close or the window frame.
        /// </summary>
        private void JointLocalAxesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _fromFrame.Discard(this);
            JointLocalAxesAssign.HidePreviewUnlessOtherFormOpen(this);
            JointLocalAxesAssign.RefreshGdiViews();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the combo holds two items, "Global" and "User angles", and each angle
        /// box starts at "0".
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxLocalAxes = new GroupBox();
            this.comboLocalAxesMode = new ComboBox();
            this.labelLocalAxesMode = new Label();
            this.labelAngX = new Label();
            this.labelAngY = new Label();
            this.labelAngZ = new Label();
            this.textLocalAngleX = new TextBox();
            this.textLocalAngleY = new TextBox();
            this.textLocalAngleZ = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.buttonFromFrame = new Button();
            this.groupBoxLocalAxes.SuspendLayout();
            this.SuspendLayout();

            // groupBoxLocalAxes
            this.groupBoxLocalAxes.Controls.Add(this.textLocalAngleZ);
            this.groupBoxLocalAxes.Controls.Add(this.textLocalAngleY);
            this.groupBoxLocalAxes.Controls.Add(this.textLocalAngleX);
            this.groupBoxLocalAxes.Controls.Add(this.labelAngZ);
            this.groupBoxLocalAxes.Controls.Add(this.labelAngY);
            this.groupBoxLocalAxes.Controls.Add(this.labelAngX);
            this.groupBoxLocalAxes.Controls.Add(this.buttonFromFrame);
            this.groupBoxLocalAxes.Controls.Add(this.comboLocalAxesMode);
            this.groupBoxLocalAxes.Controls.Add(this.labelLocalAxesMode);
            this.groupBoxLocalAxes.Location = new System.Drawing.Point(12, 12);
            this.groupBoxLocalAxes.Name = "groupBoxLocalAxes";
            this.groupBoxLocalAxes.Size = new System.Drawing.Size(325, 128);
            this.groupBoxLocalAxes.TabIndex = 0;
            this.groupBoxLocalAxes.TabStop = false;
            this.groupBoxLocalAxes.Text = "Joint Local Axes";

            // labelLocalAxesMode
            this.labelLocalAxesMode.AutoSize = true;
            this.labelLocalAxesMode.Location = new System.Drawing.Point(16, 22);
            this.labelLocalAxesMode.Name = "labelLocalAxesMode";
            this.labelLocalAxesMode.Size = new System.Drawing.Size(37, 13);
            this.labelLocalAxesMode.TabIndex = 0;
            this.labelLocalAxesMode.Text = "Mode:";

            // comboLocalAxesMode
            this.comboLocalAxesMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboLocalAxesMode.FormattingEnabled = true;
            this.comboLocalAxesMode.Items.AddRange(new object[] { "Global", "User angles" });
            this.comboLocalAxesMode.Location = new System.Drawing.Point(70, 19);
            this.comboLocalAxesMode.Name = "comboLocalAxesMode";
            this.comboLocalAxesMode.Size = new System.Drawing.Size(140, 21);
            this.comboLocalAxesMode.TabIndex = 1;

            // labelAngX
            this.labelAngX.AutoSize = true;
            this.labelAngX.Location = new System.Drawing.Point(16, 52);
            this.labelAngX.Name = "labelAngX";
            this.labelAngX.Size = new System.Drawing.Size(45, 13);
            this.labelAngX.TabIndex = 2;
            this.labelAngX.Text = "Angle X";

            // textLocalAngleX
            this.textLocalAngleX.Location = new System.Drawing.Point(70, 49);
            this.textLocalAngleX.Name = "textLocalAngleX";
            this.textLocalAngleX.Size = new System.Drawing.Size(50, 20);
            this.textLocalAngleX.TabIndex = 3;
            this.textLocalAngleX.Text = "0";

            // labelAngY
            this.labelAngY.AutoSize = true;
            this.labelAngY.Location = new System.Drawing.Point(130, 52);
            this.labelAngY.Name = "labelAngY";
            this.labelAngY.Size = new System.Drawing.Size(45, 13);
            this.labelAngY.TabIndex = 4;
            this.labelAngY.Text = "Angle Y";

            // textLocalAngleY
            this.textLocalAngleY.Location = new System.Drawing.Point(181, 49);
            this.textLocalAngleY.Name = "textLocalAngleY";
            this.textLocalAngleY.Size = new System.Drawing.Size(50, 20);
            this.textLocalAngleY.TabIndex = 5;
            this.textLocalAngleY.Text = "0";

            // labelAngZ
            this.labelAngZ.AutoSize = true;
            this.labelAngZ.Location = new System.Drawing.Point(16, 75);
            this.labelAngZ.Name = "labelAngZ";
            this.labelAngZ.Size = new System.Drawing.Size(45, 13);
            this.labelAngZ.TabIndex = 6;
            this.labelAngZ.Text = "Angle Z";

            // textLocalAngleZ
            this.textLocalAngleZ.Location = new System.Drawing.Point(70, 72);
            this.textLocalAngleZ.Name = "textLocalAngleZ";
            this.textLocalAngleZ.Size = new System.Drawing.Size(50, 20);
            this.textLocalAngleZ.TabIndex = 7;
            this.textLocalAngleZ.Text = "0";

            // buttonFromFrame
            this.buttonFromFrame.Location = new System.Drawing.Point(216, 17);
            this.buttonFromFrame.Name = "buttonFromFrame";
            this.buttonFromFrame.Size = new System.Drawing.Size(95, 23);
            this.buttonFromFrame.TabIndex = 8;
            this.buttonFromFrame.Text = "From Frame";
            this.buttonFromFrame.UseVisualStyleBackColor = true;
            this.buttonFromFrame.Click += new System.EventHandler(this.buttonFromFrame_Click);

            // button1
            this.button1.Location = new System.Drawing.Point(56, 156);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);

            // button2
            this.button2.Location = new System.Drawing.Point(139, 156);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);

            // button3
            this.button3.Location = new System.Drawing.Point(222, 156);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "Apply";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);

            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(352, 198);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBoxLocalAxes);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "JointLocalAxesForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Joint Local Axes";
            this.Load += new System.EventHandler(this.JointLocalAxesForm_Load);
            this.groupBoxLocalAxes.ResumeLayout(false);
            this.groupBoxLocalAxes.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
