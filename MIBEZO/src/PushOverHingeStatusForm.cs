/*
 * Lists each hinge end whose level is above zero, reading the shared arrays
 * Globals.PushHingeLevelI and Globals.PushHingeLevelJ into a read-only grid. On Load the form sets
 * fonts and asks AnalysisModel to make pushover results available, closing itself if that fails.
 * It then picks its texts by Myglobals.TheLanguage and calls FillGrid, which adds the rows and
 * writes a summary line. TintRow colours each row by its level code. The Copy button puts the
 * selected cells on the clipboard once the license check passes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Tabular view of the concentrated plastic hinges that reached an elevated
    /// performance level in the most recent PushOverAsce41 run. Grid lists each
    /// hinge element/end paired with its level name and level code, tinted by
    /// severity so engineers can scan the results at a glance.
    /// </summary>
    public class PushOverHingeStatusForm : Form
    {
        private DataGridView gridHinges;
        private DataGridViewTextBoxColumn colElement;
        private DataGridViewTextBoxColumn colEnd;
        private DataGridViewTextBoxColumn colLevel;
        private DataGridViewTextBoxColumn colLevelCode;
        private Label labelSummary;
        private Button buttonClose;
        private Button buttonCopy;
        private System.ComponentModel.IContainer components = null;

        public PushOverHingeStatusForm()
        {
            InitializeComponent();
        }

        private void PushOverHingeStatusForm_Load(object sender, EventArgs e)
        {
            // Apply the global font size, make sure pushover results are
            // available, then translate the visible texts according to
            // Myglobals.TheLanguage and populate the grid.
            Font theFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            // theFont is built with GraphicsUnit.Pixel, so TheFontSize is a pixel height. The same
            // object is shared by the label, every column's cells and the column headers.
            labelSummary.Font = theFont;
            foreach (DataGridViewColumn c in gridHinges.Columns)
            {
                c.DefaultCellStyle.Font = theFont;
            }
            gridHinges.ColumnHeadersDefaultCellStyle.Font = theFont;

            // Closing inside Load ends the form before any grid rows are built, and the return
            // keeps the rest of the handler from running on a closing form.
            if (!AnalysisModel.EnsurePushOverResultsLoaded())
            {
                Close();
                return;
            }

            // Any language value other than 1 or 2 falls through to the English texts.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "حالة مفاصل الدفع التدريجي";
                buttonClose.Text = "إغلاق";
                buttonCopy.Text = "نسخ";
                colElement.HeaderText = "عنصر";
                colEnd.HeaderText = "طرف";
                colLevel.HeaderText = "مستوى";
                colLevelCode.HeaderText = "رمز";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Статус шарниров PushOver";
                buttonClose.Text = "Закрыть";
                buttonCopy.Text = "Копировать";
                colElement.HeaderText = "Элемент";
                colEnd.HeaderText = "Конец";
                colLevel.HeaderText = "Уровень";
                colLevelCode.HeaderText = "Код";
            }
            else
            {
                this.Text = "PushOver Hinge Status";
                buttonClose.Text = "Close";
                buttonCopy.Text = "Copy";
                colElement.HeaderText = "Element";
                colEnd.HeaderText = "End";
                colLevel.HeaderText = "Level";
                colLevelCode.HeaderText = "Code";
            }

            FillGrid();
        }

        private void FillGrid()
        {
            // Clearing first means a second call rebuilds the grid instead of appending to it.
            gridHinges.Rows.Clear();
            int lk = Myglobals.TheLanguage;
            string iEnd = lk == 1 ? "I" : (lk == 2 ? "I" : "I");
            string jEnd = lk == 1 ? "J" : (lk == 2 ? "J" : "J");
            int[] lvlI = Globals.PushHingeLevelI;
            int[] lvlJ = Globals.PushHingeLevelJ;
            int count = lvlI != null ? lvlI.Length : 0;
            if (lvlJ != null && lvlJ.Length < count) count = lvlJ.Length;
            // Index 0 is never read, and the element column shows the array index h itself.
            for (int h = 1; h < count; h++)
            {
                int iLv = lvlI[h];
                int jLv = lvlJ != null && h < lvlJ.Length ? lvlJ[h] : 0;
                if (iLv > 0)
                {
                    // Values go in column order: element, end, the name from
                    // PushOverAsce41.LevelName, then the raw code. The returned row index is
                    // handed to TintRow.
                    int r = gridHinges.Rows.Add(h, iEnd, PushOverAsce41.LevelName(iLv, lk), iLv);
                    TintRow(r, iLv);
                }
                if (jLv > 0)
                {
                    int r = gridHinges.Rows.Add(h, jEnd, PushOverAsce41.LevelName(jLv, lk), jLv);
                    TintRow(r, jLv);
                }
            }
            // The IO, LS, CP and collapse figures come from the Globals totals rather than from
            // the grid, while the last figure is the number of rows actually added.
            // AllowUserToAddRows is false, so no blank new-row line is counted.
            labelSummary.Text = lk == 1
                ? string.Format("IO={0}  LS={1}  CP={2}  انهيار={3}  |  صفوف={4}",
                    Globals.PushHingeCountIO, Globals.PushHingeCountLS,
                    Globals.PushHingeCountCP, Globals.PushHingeCountCollapse,
                    gridHinges.Rows.Count)
                : (lk == 2
                    ? string.Format("IO={0}  LS={1}  CP={2}  Collapse={3}  |  строк={4}",
                        Globals.PushHingeCountIO, Globals.PushHingeCountLS,
                        Globals.PushHingeCountCP, Globals.PushHingeCountCollapse,
                        gridHinges.Rows.Count)
                    : string.Format("IO={0}  LS={1}  CP={2}  Collapse={3}  |  rows={4}",
                        Globals.PushHingeCountIO, Globals.PushHingeCountLS,
                        Globals.PushHingeCountCP, Globals.PushHingeCountCollapse,
                        gridHinges.Rows.Count));
        }

        private void TintRow(int rowIndex, int level)
        {
            // An out-of-range index is ignored instead of throwing.
            if (rowIndex < 0 || rowIndex >= gridHinges.Rows.Count) return;
            Color bg;
            // Any code other than 1, 2 or 3 gets the collapse colour, so all codes above 3 look
            // the same.
            switch (level)
            {
                case 1:  bg = Color.FromArgb(220, 255, 220); break; // IO  - light green
                case 2:  bg = Color.FromArgb(255, 255, 200); break; // LS  - light yellow
                case 3:  bg = Color.FromArgb(255, 220, 180); break; // CP  - light orange
                default: bg = Color.FromArgb(255, 200, 200); break; // Collapse - light red
            }
            gridHinges.Rows[rowIndex].DefaultCellStyle.BackColor = bg;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            // When License blocks export, a message is shown and nothing is copied.
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            // GetClipboardContent gives null when no cells are selected, which leaves the
            // clipboard untouched. Passing true keeps the data on the clipboard after the
            // application exits.
            var data = gridHinges.GetClipboardContent();
            if (data != null)
            {
                Clipboard.SetDataObject(data, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch is skipped and
            // the child controls are disposed through the form's Controls collection by
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInit and SuspendLayout hold off layout until every property is set. The English
        /// header and button texts set here are the defaults that Load replaces for languages 1 and
        /// 2.
        /// </summary>
        private void InitializeComponent()
        {
            gridHinges = new DataGridView();
            colElement = new DataGridViewTextBoxColumn();
            colEnd = new DataGridViewTextBoxColumn();
            colLevel = new DataGridViewTextBoxColumn();
            colLevelCode = new DataGridViewTextBoxColumn();
            labelSummary = new Label();
            buttonClose = new Button();
            buttonCopy = new Button();
            ((System.ComponentModel.ISupportInitialize)gridHinges).BeginInit();
            SuspendLayout();

            gridHinges.AllowUserToAddRows = false;
            gridHinges.AllowUserToDeleteRows = false;
            gridHinges.AllowUserToResizeRows = false;
            gridHinges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridHinges.BackgroundColor = Color.White;
            gridHinges.ColumnHeadersHeightSizeMode =
                DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            gridHinges.Columns.AddRange(new DataGridViewColumn[] {
                colElement, colEnd, colLevel, colLevelCode });
            gridHinges.Location = new Point(12, 12);
            gridHinges.Name = "gridHinges";
            gridHinges.ReadOnly = true;
            gridHinges.RowHeadersVisible = false;
            gridHinges.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gridHinges.Size = new Size(460, 320);
            gridHinges.TabIndex = 0;

            colElement.HeaderText = "Element";
            colElement.Name = "colElement";
            colElement.ReadOnly = true;
            colElement.Width = 80;

            colEnd.HeaderText = "End";
            colEnd.Name = "colEnd";
            colEnd.ReadOnly = true;
            colEnd.Width = 60;

            colLevel.HeaderText = "Level";
            colLevel.Name = "colLevel";
            colLevel.ReadOnly = true;
            colLevel.Width = 120;

            colLevelCode.HeaderText = "Code";
            colLevelCode.Name = "colLevelCode";
            colLevelCode.ReadOnly = true;
            colLevelCode.Width = 60;

            labelSummary.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelSummary.Location = new Point(12, 340);
            labelSummary.Name = "labelSummary";
            labelSummary.Size = new Size(340, 23);
            labelSummary.TabIndex = 1;
            labelSummary.Text = "IO=0  LS=0  CP=0  Collapse=0";
            labelSummary.TextAlign = ContentAlignment.MiddleLeft;

            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.Location = new Point(397, 340);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(buttonClose_Click);

            buttonCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCopy.Location = new Point(316, 340);
            buttonCopy.Name = "buttonCopy";
            buttonCopy.Size = new Size(75, 23);
            buttonCopy.TabIndex = 3;
            buttonCopy.Text = "Copy";
            buttonCopy.UseVisualStyleBackColor = true;
            buttonCopy.Click += new EventHandler(buttonCopy_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 375);
            this.Controls.Add(buttonCopy);
            this.Controls.Add(buttonClose);
            this.Controls.Add(labelSummary);
            this.Controls.Add(gridHinges);
            this.MinimizeBox = false;
            this.Name = "PushOverHingeStatusForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PushOver Hinge Status";
            this.Load += new EventHandler(PushOverHingeStatusForm_Load);
            ((System.ComponentModel.ISupportInitialize)gridHinges).EndInit();
            ResumeLayout(false);
        }
    }
}
