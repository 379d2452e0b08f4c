using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    partial class FrameHingeAssignmentForm
    {
        private System.ComponentModel.IContainer components = null;

        private GroupBox groupBoxAssignment;
        private DataGridView gridHinges;
        private DataGridViewTextBoxColumn colProperty;
        private DataGridViewTextBoxColumn colDistance;
        private Button buttonAdd;
        private Button buttonModify;
        private Button buttonDelete;
        private Button buttonAssignEnds;
        private GroupBox groupBoxAuto;
        private Label labelAutoType;
        private Label labelAutoTable;
        private Label labelAutoDof;
        private Label labelAutoDrop;
        private Button buttonAutoData;
        private Button buttonOk;
        private Button buttonCancel;
        private Button buttonApply;
        private Label labelHint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            groupBoxAssignment = new GroupBox();
            gridHinges = new DataGridView();
            colProperty = new DataGridViewTextBoxColumn();
            colDistance = new DataGridViewTextBoxColumn();
            buttonAdd = new Button();
            buttonModify = new Button();
            buttonDelete = new Button();
            buttonAssignEnds = new Button();
            groupBoxAuto = new GroupBox();
            labelAutoType = new Label();
            labelAutoTable = new Label();
            labelAutoDof = new Label();
            labelAutoDrop = new Label();
            buttonAutoData = new Button();
            buttonOk = new Button();
            buttonCancel = new Button();
            buttonApply = new Button();
            labelHint = new Label();
            groupBoxAssignment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridHinges).BeginInit();
            groupBoxAuto.SuspendLayout();
            SuspendLayout();
            //
            // groupBoxAssignment
            //
            groupBoxAssignment.Controls.Add(buttonAssignEnds);
            groupBoxAssignment.Controls.Add(buttonDelete);
            groupBoxAssignment.Controls.Add(buttonModify);
            groupBoxAssignment.Controls.Add(buttonAdd);
            groupBoxAssignment.Controls.Add(gridHinges);
            groupBoxAssignment.Location = new Point(12, 12);
            groupBoxAssignment.Name = "groupBoxAssignment";
            groupBoxAssignment.Size = new Size(460, 180);
            groupBoxAssignment.TabIndex = 0;
            groupBoxAssignment.TabStop = false;
            groupBoxAssignment.Text = "Frame Hinge Assignment Data";
            //
            // gridHinges
            //
            gridHinges.AllowUserToAddRows = false;
            gridHinges.AllowUserToDeleteRows = false;
            gridHinges.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridHinges.Columns.AddRange(new DataGridViewColumn[] { colProperty, colDistance });
            gridHinges.Location = new Point(10, 20);
            gridHinges.MultiSelect = false;
            gridHinges.Name = "gridHinges";
            gridHinges.ReadOnly = false;
            gridHinges.RowHeadersVisible = false;
            gridHinges.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gridHinges.Size = new Size(320, 120);
            gridHinges.TabIndex = 0;
            gridHinges.SelectionChanged += gridHinges_SelectionChanged;
            //
            // colProperty
            //
            colProperty.HeaderText = "Hinge Property";
            colProperty.Name = "colProperty";
            colProperty.ReadOnly = true;
            colProperty.Width = 160;
            //
            // colDistance
            //
            colDistance.HeaderText = "Relative Distance";
            colDistance.Name = "colDistance";
            colDistance.ReadOnly = false;
            colDistance.Width = 140;
            //
            // buttonAdd
            //
            buttonAdd.Location = new Point(340, 20);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new Size(105, 23);
            buttonAdd.TabIndex = 1;
            buttonAdd.Text = "Add";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += buttonAdd_Click;
            //
            // buttonModify
            //
            buttonModify.Location = new Point(340, 49);
            buttonModify.Name = "buttonModify";
            buttonModify.Size = new Size(105, 23);
            buttonModify.TabIndex = 2;
            buttonModify.Text = "Modify";
            buttonModify.UseVisualStyleBackColor = true;
            buttonModify.Click += buttonModify_Click;
            //
            // buttonDelete
            //
            buttonDelete.Location = new Point(340, 78);
            buttonDelete.Name = "buttonDelete";
            buttonDelete.Size = new Size(105, 23);
            buttonDelete.TabIndex = 3;
            buttonDelete.Text = "Delete";
            buttonDelete.UseVisualStyleBackColor = true;
            buttonDelete.Click += buttonDelete_Click;
            //
            // buttonAssignEnds
            //
            buttonAssignEnds.Location = new Point(10, 146);
            buttonAssignEnds.Name = "buttonAssignEnds";
            buttonAssignEnds.Size = new Size(200, 23);
            buttonAssignEnds.TabIndex = 4;
            buttonAssignEnds.Text = "Assign Auto M3 at Ends";
            buttonAssignEnds.UseVisualStyleBackColor = true;
            buttonAssignEnds.Click += buttonAssignEnds_Click;
            //
            // groupBoxAuto
            //
            groupBoxAuto.Controls.Add(buttonAutoData);
            groupBoxAuto.Controls.Add(labelAutoDrop);
            groupBoxAuto.Controls.Add(labelAutoDof);
            groupBoxAuto.Controls.Add(labelAutoTable);
            groupBoxAuto.Controls.Add(labelAutoType);
            groupBoxAuto.Location = new Point(12, 198);
            groupBoxAuto.Name = "groupBoxAuto";
            groupBoxAuto.Size = new Size(460, 120);
            groupBoxAuto.TabIndex = 1;
            groupBoxAuto.TabStop = false;
            groupBoxAuto.Text = "Auto Hinge Assignment Data";
            //
            // labelAutoType
            //
            labelAutoType.AutoSize = true;
            labelAutoType.Location = new Point(10, 22);
            labelAutoType.Name = "labelAutoType";
            labelAutoType.Size = new Size(180, 13);
            labelAutoType.TabIndex = 0;
            labelAutoType.Text = "Type: From Tables in ASCE 41-17";
            //
            // labelAutoTable
            //
            labelAutoTable.AutoSize = true;
            labelAutoTable.Location = new Point(10, 42);
            labelAutoTable.Name = "labelAutoTable";
            labelAutoTable.Size = new Size(200, 13);
            labelAutoTable.TabIndex = 1;
            labelAutoTable.Text = "Table: Tables 10-8/10-9 (Columns)";
            //
            // labelAutoDof
            //
            labelAutoDof.AutoSize = true;
            labelAutoDof.Location = new Point(10, 62);
            labelAutoDof.Name = "labelAutoDof";
            labelAutoDof.Size = new Size(48, 13);
            labelAutoDof.TabIndex = 2;
            labelAutoDof.Text = "DOF: M3";
            //
            // labelAutoDrop
            //
            labelAutoDrop.AutoSize = true;
            labelAutoDrop.Location = new Point(10, 82);
            labelAutoDrop.Name = "labelAutoDrop";
            labelAutoDrop.Size = new Size(180, 13);
            labelAutoDrop.TabIndex = 3;
            labelAutoDrop.Text = "Capacity: Drops Load After Point E";
            //
            // buttonAutoData
            //
            buttonAutoData.Location = new Point(220, 88);
            buttonAutoData.Name = "buttonAutoData";
            buttonAutoData.Size = new Size(225, 23);
            buttonAutoData.TabIndex = 4;
            buttonAutoData.Text = "Modify/Show Auto Hinge Assignment Data...";
            buttonAutoData.UseVisualStyleBackColor = true;
            buttonAutoData.Click += buttonAutoData_Click;
            //
            // labelHint
            //
            labelHint.Location = new Point(12, 325);
            labelHint.Name = "labelHint";
            labelHint.Size = new Size(460, 32);
            labelHint.TabIndex = 2;
            labelHint.Text = "Phase 1: Auto M3 at ends (0 and 1). Turn off Auto soft hinges in PushOver Options to use assignments only.";
            //
            // buttonOk
            //
            buttonOk.Location = new Point(151, 365);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.TabIndex = 3;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += buttonOk_Click;
            //
            // buttonCancel
            //
            buttonCancel.Location = new Point(232, 365);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            //
            // buttonApply
            //
            buttonApply.Location = new Point(313, 365);
            buttonApply.Name = "buttonApply";
            buttonApply.Size = new Size(75, 23);
            buttonApply.TabIndex = 5;
            buttonApply.Text = "Apply";
            buttonApply.UseVisualStyleBackColor = true;
            buttonApply.Click += buttonApply_Click;
            //
            // FrameHingeAssignmentForm
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 400);
            Controls.Add(buttonApply);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(labelHint);
            Controls.Add(groupBoxAuto);
            Controls.Add(groupBoxAssignment);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "FrameHingeAssignmentForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Frame Assignment - Hinges";
            Load += FrameHingeAssignmentForm_Load;
            groupBoxAssignment.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridHinges).EndInit();
            groupBoxAuto.ResumeLayout(false);
            groupBoxAuto.PerformLayout();
            ResumeLayout(false);
        }
    }
}
