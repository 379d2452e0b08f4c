/*
 * Lets the user pick the storey shown in the plan view and applies that choice to the main window.
 * On load it fills a list with the level names from DROWcls, top storey first, and preselects the
 * current storey. OK and Apply both call setthevalue, and OK then closes the dialog. setthevalue
 * reads and writes shared static state in Myglobals. Unless document views are enabled, it resizes
 * and rearranges the main form's panes, then redraws storey-dependent content only when the storey
 * has changed.
 */
using MIBEZO.Classes.ViewHosting;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public class SelectPlanForm : Form
    {
        private Button button3;

        private Button button2;

        private ListBox listBox1;

        private Button button1;

        /// <summary>
        /// Set once by this field initializer, before InitializeComponent runs, and cast to
        /// MainForm each time setthevalue uses it.
        /// </summary>
        private Form mainForm = MainForm.TryGetMainForm();

        /// <summary>
        /// Dispose releases this container only when it is non-null.
        /// </summary>
        private IContainer components = null;

        public SelectPlanForm()
        {
            // Builds the controls and wires the Load and click handlers. The list stays empty
            // until Load fills it.
            this.InitializeComponent();
        }

        /// <summary>
        /// OK applies the choice and closes the dialog, while Apply keeps the dialog open.
        /// </summary>
        private void button2_Click(object sender, System.EventArgs e)
        {
            this.setthevalue();
            this.Close();
        }

        /// <summary>
        /// Shared by OK and Apply. It turns the selected row into a storey number. It then either
        /// hands that storey to the document view service or resizes and rearranges the classic
        /// panes and redraws. Both exit paths end with CloseButtons.
        /// </summary>
        private void setthevalue()
        {
            Form mainWindow = mainForm;
            // The previous storey is captured here, before SelectedStory is overwritten below, so
            // OnForm1Plan receives the old storey rather than the new one.
            int selectedStory = Myglobals.SelectedStory;
            // The list shows the top floor first, so the row index counts down from AllLevels.
            // With AllLevels = 5, row 0 is storey 5 and row 4 is storey 1.
            int chosenStory = DROWcls.AllLevels - this.listBox1.SelectedIndex;
            // When document views are on, that service owns the layout and redraw, so all pane
            // sizing below is skipped.
            if (DocumentViewService.DocumentViewsEnabled)
            {
                ((MainForm)mainWindow).ActivateOrShowPlanStory(chosenStory);
                ((MainForm)mainWindow).CloseButtons();
                // On this path Myglobals.SelectedStory is not written here. The chosen storey
                // reaches only ActivateOrShowPlanStory.
                return;
            }
            // Each pane gets half the main form's width after an 80-pixel margin. A 1280-wide form
            // gives 600-pixel panes.
            int paneWidth = (((MainForm)mainWindow).Width - 80) / 2;
            ((MainForm)mainWindow).tabControlELEV.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox5.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox6.Width = paneWidth;
            ((MainForm)mainWindow).panelELEV.Width = paneWidth;
            ((MainForm)mainWindow).tabControlPlan.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox1.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox3.Width = paneWidth;
            ((MainForm)mainWindow).panelPlan.Width = paneWidth;
            ((MainForm)mainWindow).tabControl3D.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox2.Width = paneWidth;
            ((MainForm)mainWindow).pictureBox4.Width = paneWidth;
            ((MainForm)mainWindow).panel3D.Width = paneWidth;
            // The off-screen bitmaps are 50 pixels larger than their panes, so 650 for a 600-pixel
            // pane.
            Myglobals.BitampWidth3d = paneWidth + 50;
            Myglobals.BitampWidth2d = paneWidth + 50;
            Myglobals.BitampWidthelev = paneWidth + 50;
            // A 900-high form gives 730-pixel panes and 780-pixel bitmaps.
            int paneHeight = ((MainForm)mainWindow).Height - 170;
            ((MainForm)mainWindow).tabControlELEV.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox5.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox6.Height = paneHeight;
            ((MainForm)mainWindow).panelELEV.Height = paneHeight;
            ((MainForm)mainWindow).tabControlPlan.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox1.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox3.Height = paneHeight;
            ((MainForm)mainWindow).panelPlan.Height = paneHeight;
            ((MainForm)mainWindow).tabControl3D.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox2.Height = paneHeight;
            ((MainForm)mainWindow).pictureBox4.Height = paneHeight;
            ((MainForm)mainWindow).panel3D.Height = paneHeight;
            Myglobals.BitampHight2d = paneHeight + 50;
            Myglobals.BitampHight3d = paneHeight + 50;
            Myglobals.BitampHightelev = paneHeight + 50;

            // Only the values 0 and 1 change the layout. Any other value keeps the current
            // arrangement, with only the new sizes applied.
            if (Myglobals.All3DorPlan == 0)
            {
                // The plan tab takes over the slot of whichever single pane (3D or elevation) is
                // showing. Nothing moves if the plan is already shown.
                if (Myglobals.ShowPlaneWindow != 1)
                {
                    // SelectedPlan is compared as an exact string. If it holds "Plan" or any other
                    // value, nothing is rearranged, even when ShowPlaneWindow is not 1.
                    if (Myglobals.SelectedPlan == "3D")
                    {
                        Myglobals.ShowPlaneWindow = 1;
                        Myglobals.Show3DWindow = 0;
                        ((MainForm)mainWindow).tabControlPlan.Location = new Point(((MainForm)mainWindow).tabControl3D.Left, ((MainForm)mainWindow).tabControl3D.Top);
                        ((MainForm)mainWindow).tabControl3D.Visible = false;
                        ((MainForm)mainWindow).tabControlPlan.Visible = true;
                        Myglobals.SelectedPlan = "Plan";
                        ((MainForm)mainWindow).tabPagePlan.BorderStyle = BorderStyle.FixedSingle;
                        ((MainForm)mainWindow).tabPage3D.BorderStyle = BorderStyle.None;
                        ((MainForm)mainWindow).tabPageELEV.BorderStyle = BorderStyle.None;
                        // All three layout branches set SelectedPlan to "Plan", put the border on
                        // the plan tab page and set ElivationOrPlane to 1, so later code sees the
                        // same plan-focused state whichever branch ran.
                        Myglobals.ElivationOrPlane = 1;
                        ((MainForm)mainWindow).MakeViewAtCenter(0);
                    }
                    else if (Myglobals.SelectedPlan == "ELEV")
                    {
                        Myglobals.ShowPlaneWindow = 1;
                        Myglobals.ShowEleveWindow = 0;
                        ((MainForm)mainWindow).tabControlPlan.Location = new Point(((MainForm)mainWindow).tabControlELEV.Left, ((MainForm)mainWindow).tabControlELEV.Top);
                        ((MainForm)mainWindow).tabControlELEV.Visible = false;
                        ((MainForm)mainWindow).tabControlPlan.Visible = true;
                        Myglobals.SelectedPlan = "Plan";
                        ((MainForm)mainWindow).tabPagePlan.BorderStyle = BorderStyle.FixedSingle;
                        ((MainForm)mainWindow).tabPage3D.BorderStyle = BorderStyle.None;
                        ((MainForm)mainWindow).tabPageELEV.BorderStyle = BorderStyle.None;
                        Myglobals.ElivationOrPlane = 1;
                        ((MainForm)mainWindow).MakeViewAtCenter(0);
                    }
                }
            }
            else if (Myglobals.All3DorPlan == 1)
            {
                // This leaves the all-views mode and shows plan and 3D side by side, with
                // elevation hidden.
                Myglobals.All3DorPlan = 0;
                // Three visibility flags are set together so that they match the Visible changes
                // made just below.
                Myglobals.ShowPlaneWindow = 1;
                Myglobals.Show3DWindow = 1;
                Myglobals.ShowEleveWindow = 0;
                // With language 1 the plan starts at the left edge; otherwise it starts at 60.
                if (Myglobals.TheLanguage != 1)
                {
                    ((MainForm)mainWindow).tabControlPlan.Left = 60;
                }
                else
                {
                    ((MainForm)mainWindow).tabControlPlan.Left = 0;
                }
                ((MainForm)mainWindow).tabControl3D.Left = ((MainForm)mainWindow).tabControlPlan.Left + ((MainForm)mainWindow).tabControlPlan.Width;
                ((MainForm)mainWindow).tabControlPlan.Visible = true;
                ((MainForm)mainWindow).tabControl3D.Visible = true;
                ((MainForm)mainWindow).tabControlELEV.Visible = false;
                // Plan and 3D stay visible side by side, but only the plan tab page is bordered,
                // which marks it as the selected view.
                Myglobals.SelectedPlan = "Plan";
                ((MainForm)mainWindow).tabPagePlan.BorderStyle = BorderStyle.FixedSingle;
                ((MainForm)mainWindow).tabPage3D.BorderStyle = BorderStyle.None;
                ((MainForm)mainWindow).tabPageELEV.BorderStyle = BorderStyle.None;
                Myglobals.ElivationOrPlane = 1;
                ((MainForm)mainWindow).MakeViewAtCenter(11);
                ((MainForm)mainWindow).MakeViewAtCenter(22);
            }

            // The storey-dependent redraw runs only when the storey actually changes, so pressing
            // Apply again on the same row redraws nothing.
            if (chosenStory != Myglobals.SelectedStory)
            {
                // Updated before any of the calls below, so each of them runs with
                // Myglobals.SelectedStory already holding the new storey.
                Myglobals.SelectedStory = chosenStory;
                ((MainForm)mainWindow).MakeViewAtCenter(2);
                // Each extra step runs only under its own flag value; any other value skips it.
                if (Myglobals.DrawDiagram == 11)
                {
                    FrameConcreteDesignModel.InsertElements();
                }
                if (Myglobals.DrawJointPlan == 1)
                {
                    AmsDraw.BeamsWithPlan();
                }
                // A new ForSchemes is created on each call and is given the storey captured before
                // the update.
                ForSchemes forSchemes = new ForSchemes();
                forSchemes.OnForm1Plan(selectedStory);
                // The same DROWcls instance renames the plan and does the rendering below.
                DROWcls dROWcls = new DROWcls();
                dROWcls.RenamePlan();
                if (DocumentViewService.DocumentViewsEnabled)
                {
                    DocumentViewService.ApplyPlanStoryChangeAndRefresh();
                }
                else
                {
                    // Without document views, both the 2D and the 3D renders are redone, the 2D
                    // one first.
                    dROWcls.Render2d();
                    dROWcls.Render3d();
                }
            }
            ((MainForm)mainWindow).CloseButtons();

        }

        /// <summary>
        /// Captions change only for languages 1 and 2. Any other value keeps the English text set
        /// in InitializeComponent.
        /// </summary>
        private void SelectPlanForm_Load(object sender, System.EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                base.Text = "تحديد مستوي العرض Plan";
                this.button2.Text = "موافق";
                this.button3.Text = "إغلاق";
                this.button1.Text = "تطبيق";
            }
            if (Myglobals.TheLanguage == 2)
            {
                base.Text = "Plan Дисплей";
                this.button2.Text = "Войти";
                this.button3.Text = "Закрыть";
                this.button1.Text = "Применять";
            }
            // The loop runs downward so the top storey is listed first. levelName is read from
            // index 1 up to AllLevels.
            for (int i = DROWcls.AllLevels; i >= 1; i--)
            {
                // List row r holds levelName[AllLevels - r]. With AllLevels = 3, the rows hold
                // levelName[3], [2], [1].
                this.listBox1.Items.Add(DROWcls.levelName[i]);
            }
            // This is the inverse of the mapping in setthevalue, so the current storey is
            // preselected. With AllLevels = 5 and SelectedStory = 1, row 4 (the bottom row) is
            // selected.
            this.listBox1.SelectedIndex = DROWcls.AllLevels - Myglobals.SelectedStory;
        }

        /// <summary>
        /// Closes without applying. Anything already applied with Apply stays in effect.
        /// </summary>
        private void button3_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Applies the selection but leaves the dialog open, so other storeys can be tried in turn.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            this.setthevalue();
        }

        /// <summary>
        /// components is disposed only on an explicit dispose, before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three buttons sit in a row at y 340: OK, Close, Apply, left to right. No handler is
        /// attached to the list, so changing the selection does nothing until a button is pressed.
        /// </summary>
        private void InitializeComponent()
        {
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            base.SuspendLayout();
            this.button3.Location = new System.Drawing.Point(93, 340);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 35;
            this.button3.Text = "Close";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            this.button2.Location = new System.Drawing.Point(12, 340);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 34;
            this.button2.Text = "Ok";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(237, 303);
            this.listBox1.TabIndex = 33;
            this.button1.Location = new System.Drawing.Point(174, 340);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 36;
            this.button1.Text = "Apply";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(261, 392);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.button3);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.listBox1);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.Name = "SelectPlanForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Plan View";
            base.Load += new System.EventHandler(this.SelectPlanForm_Load);
            base.ResumeLayout(false);
        }
    }
 }
