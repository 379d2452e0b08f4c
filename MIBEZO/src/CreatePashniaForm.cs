/*
 * A Windows Forms editor that collects a tower description in three tabs and either passes it to
 * TowerGenerator or saves and reloads it as a JSON file. Main levels, additional levels and
 * triangle heights exist only as DataGridView rows. Text boxes and NumericUpDown controls hold the
 * per-section lists and four general section numbers, and nothing is parsed until a button is
 * pressed. BtnGenerate_Click reads every grid into TowerGenerator types, checks the level and
 * section counts, then calls GenerateTower and AmsDraw.MakeAllSurfaceFrames. BtnSave_Click and
 * BtnLoad_Click go through CollectAllData and LoadDataToGrids. These read and write the same grid
 * columns by name and by position, so a column change must be made in all of these places.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Core.Model;
using Newtonsoft.Json;

namespace MIBEZO
{
    public class CreatePashniaForm : Form
    {
        /// <summary>
        /// One row per main level, seeded with heights 0 to 30 in steps of 6. Each Sec* cell is an
        /// int section number that is passed to TowerGenerator as an override.
        /// </summary>
        private DataGridView dgvMainLevels;
        /// <summary>
        /// Each row ties an extra level to a main level through its LevelIndex column.
        /// BtnGenerate_Click groups the rows by that index into one list per main level.
        /// </summary>
        private DataGridView dgvAdditionalLevels;
        /// <summary>
        /// Each row pairs a main-level index with a comma-separated string of heights. The string
        /// is stored unparsed and is converted to doubles only in BtnGenerate_Click.
        /// </summary>
        private DataGridView dgvTriangleHeights;
        /// <summary>
        /// Comma-separated integers, one per section between consecutive main levels. Saved files
        /// keep this as raw text.
        /// </summary>
        private TextBox txtSubDivisions;
        /// <summary>
        /// Comma-separated bracing codes, one per section. They are upper-cased when read but not
        /// checked against any set of letters here.
        /// </summary>
        private TextBox txtBracingTypes;
        /// <summary>
        /// The four section spinners accept 1 to 100. LoadDataToGrids assigns saved values to them
        /// directly, so a saved value outside that range throws on load.
        /// </summary>
        private NumericUpDown nudSectionMainChord;
        private NumericUpDown nudSectionBracing;
        private NumericUpDown nudSectionHorizontal;
        private NumericUpDown nudSectionAdditional;
        private Button btnGenerate;
        private Button btnSave;
        private Button btnLoad;
        private Button btnAddLevel;
        private Button btnDeleteLevel;
        private Button btnAddAdditional;
        private Button btnDeleteAdditional;
        private Button btnAddHeight;
        private Button btnDeleteHeight;
        private TabControl tabControl;
        private Label lblStatus;
        /// <summary>
        /// Both dialogs are created once and reused, so a file name chosen in one save or load is
        /// still set the next time the dialog opens.
        /// </summary>
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;

        private List<TowerGenerator.MainLevel> mainLevels = new List<TowerGenerator.MainLevel>();
        private List<List<TowerGenerator.AdditionalLevel>> additionalLevels = new List<List<TowerGenerator.AdditionalLevel>>();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first. InitializeCustomComponents overwrites the Text it
        /// sets and adds every visible control on top of that base setup.
        /// </summary>
        public CreatePashniaForm()
        {
            InitializeComponent();
            InitializeCustomComponents();
        }

        /// <summary>
        /// Builds the whole visible UI: three tab pages, each filled by one Create*Panel method,
        /// plus a bottom bar with the generate, save and load buttons and the status label. The
        /// Create*Panel calls also assign the grid, text box and spinner fields, so those fields
        /// stay null until this method has run.
        /// </summary>
        private void InitializeCustomComponents()
        {
            Text = "Генератор пространственной башни - AMS";
            Size = new Size(1400, 950);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.WhiteSmoke;

            // JSON is the first filter entry, so it is the type selected when the dialog opens.
            saveFileDialog = new SaveFileDialog
            {
                Filter = "JSON файлы (*.json)|*.json|Все файлы (*.*)|*.*",
                DefaultExt = "json",
                FileName = "tower_data.json",
                Title = "Сохранить данные башни"
            };

            openFileDialog = new OpenFileDialog
            {
                Filter = "JSON файлы (*.json)|*.json|Все файлы (*.*)|*.*",
                DefaultExt = "json",
                Title = "Открыть данные башни"
            };

            tabControl = new TabControl
            {
                Dock = DockStyle.Fill,
                Font = new Font("Arial", 10)
            };

            // Вкладка 1: Основные уровни
            TabPage tabMain = new TabPage("Основные уровни");
            tabMain.Controls.Add(CreateMainLevelsPanel());
            tabControl.TabPages.Add(tabMain);

            // Вкладка 2: Дополнительные уровни
            TabPage tabAdditional = new TabPage("Дополнительные уровни");
            tabAdditional.Controls.Add(CreateAdditionalLevelsPanel());
            tabControl.TabPages.Add(tabAdditional);

            // Вкладка 3: Общие параметры
            TabPage tabGeneral = new TabPage("Общие параметры");
            tabGeneral.Controls.Add(CreateGeneralParamsPanel());
            tabControl.TabPages.Add(tabGeneral);

            // Нижняя панель
            Panel bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 70,
                BackColor = Color.LightSteelBlue
            };

            btnGenerate = new Button
            {
                Text = "🚀 Создать башню",
                Size = new Size(160, 45),
                Location = new Point(20, 12),
                BackColor = Color.ForestGreen,
                ForeColor = Color.White,
                Font = new Font("Arial", 12, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat
            };
            btnGenerate.FlatAppearance.BorderSize = 0;
            // Generation runs synchronously on the UI thread inside this handler.
            btnGenerate.Click += BtnGenerate_Click;

            btnSave = new Button
            {
                Text = "💾 Сохранить",
                Size = new Size(120, 40),
                Location = new Point(190, 15),
                BackColor = Color.DodgerBlue,
                ForeColor = Color.White,
                Font = new Font("Arial", 10, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat
            };
            btnSave.FlatAppearance.BorderSize = 0;
            btnSave.Click += BtnSave_Click;

            btnLoad = new Button
            {
                Text = "📂 Открыть",
                Size = new Size(120, 40),
                Location = new Point(320, 15),
                BackColor = Color.Orange,
                ForeColor = Color.White,
                Font = new Font("Arial", 10, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat
            };
            btnLoad.FlatAppearance.BorderSize = 0;
            btnLoad.Click += BtnLoad_Click;

            lblStatus = new Label
            {
                Text = "Готов к созданию",
                Location = new Point(460, 25),
                AutoSize = true,
                Font = new Font("Arial", 11),
                ForeColor = Color.DarkBlue
            };

            bottomPanel.Controls.Add(btnGenerate);
            bottomPanel.Controls.Add(btnSave);
            bottomPanel.Controls.Add(btnLoad);
            bottomPanel.Controls.Add(lblStatus);

            // Order matters for docking. WinForms lays out docked controls starting from the last
            // one added, so the bottom panel claims its 70 pixels first and the Fill-docked tab
            // control takes what remains. Swapping these two lines would let the tabs extend under
            // the bottom bar.
            Controls.Add(tabControl);
            Controls.Add(bottomPanel);
        }

        /// <summary>
        /// Builds the main-levels grid with fifteen typed columns and six starting rows.
        /// BtnGenerate_Click and CollectAllData read cells by column name. The seed rows, the
        /// add-level handler and LoadDataToGrids pass values by position, so every Rows.Add call
        /// must follow the column order below.
        /// </summary>
        private Panel CreateMainLevelsPanel()
        {
            Panel panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };

            // AllowUserToAddRows keeps a blank new row at the end of the grid. Every loop that
            // reads this grid stops at Rows.Count - 1 to skip that row.
            dgvMainLevels = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Font = new Font("Arial", 10),
                RowHeadersWidth = 30
            };

            dgvMainLevels.Columns.Add("Height", "Высота (м)");
            dgvMainLevels.Columns.Add("Width", "Ширина (м)");
            dgvMainLevels.Columns.Add("RingBeam", "Кольцо");
            dgvMainLevels.Columns.Add("CrossBracing", "X-связи");
            dgvMainLevels.Columns.Add("DiamondBracing", "Ромб");
            dgvMainLevels.Columns.Add("PlusBracing", "Плюс");
            dgvMainLevels.Columns.Add("TriangleStiff", "Треугольники");
            dgvMainLevels.Columns.Add("ConnHeight", "Высота связи");
            dgvMainLevels.Columns.Add("SecChord", "Сеч. пояса");
            dgvMainLevels.Columns.Add("SecBracing", "Сеч. связей");
            dgvMainLevels.Columns.Add("SecRing", "Сеч. кольцо");
            dgvMainLevels.Columns.Add("SecCross", "Сеч. X-связи");
            dgvMainLevels.Columns.Add("SecDiamond", "Сеч. ромб");
            dgvMainLevels.Columns.Add("SecPlus", "Сеч. плюс");
            dgvMainLevels.Columns.Add("SecTriangle", "Сеч. треуг.");

            dgvMainLevels.Columns["Height"].ValueType = typeof(double);
            dgvMainLevels.Columns["Width"].ValueType = typeof(double);
            dgvMainLevels.Columns["RingBeam"].ValueType = typeof(bool);
            dgvMainLevels.Columns["CrossBracing"].ValueType = typeof(bool);
            dgvMainLevels.Columns["DiamondBracing"].ValueType = typeof(bool);
            dgvMainLevels.Columns["PlusBracing"].ValueType = typeof(bool);
            dgvMainLevels.Columns["TriangleStiff"].ValueType = typeof(bool);
            dgvMainLevels.Columns["ConnHeight"].ValueType = typeof(double);
            dgvMainLevels.Columns["SecChord"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecBracing"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecRing"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecCross"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecDiamond"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecPlus"].ValueType = typeof(int);
            dgvMainLevels.Columns["SecTriangle"].ValueType = typeof(int);

            // Default tower: six levels from 0 to 30 with widths narrowing from 4.0 to 1.2, each
            // with a ring. That gives five sections, matching the five entries in the default
            // subdivision and bracing-type text. Only the first row has a non-zero connection
            // height (0.1), and every section cell is 0.
            dgvMainLevels.Rows.Add(0, 4.0, true, true, false, false, false, 0.1, 0, 0, 0, 0, 0, 0, 0);
            dgvMainLevels.Rows.Add(6, 3.2, true, false, true, false, false, 0, 0, 0, 0, 0, 0, 0, 0);
            dgvMainLevels.Rows.Add(12, 2.5, true, true, false, true, false, 0, 0, 0, 0, 0, 0, 0, 0);
            dgvMainLevels.Rows.Add(18, 1.8, true, false, true, false, false, 0, 0, 0, 0, 0, 0, 0, 0);
            dgvMainLevels.Rows.Add(24, 1.5, true, false, false, false, false, 0, 0, 0, 0, 0, 0, 0, 0);
            dgvMainLevels.Rows.Add(30, 1.2, true, false, false, false, false, 0, 0, 0, 0, 0, 0, 0, 0);

            Panel buttonPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                BackColor = Color.Transparent
            };

            btnAddLevel = new Button
            {
                Text = "➕ Добавить уровень",
                Location = new Point(10, 10),
                Size = new Size(130, 30),
                BackColor = Color.SteelBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnAddLevel.FlatAppearance.BorderSize = 0;
            // New levels are added above the blank new row with height 0 and width 2.0, so the
            // height must be edited afterwards. Nothing in this form sorts rows by height.
            btnAddLevel.Click += (s, e) => {
                dgvMainLevels.Rows.Add(0, 2.0, false, false, false, false, false, 0, 0, 0, 0, 0, 0, 0, 0);
            };

            btnDeleteLevel = new Button
            {
                Text = "🗑️ Удалить уровень",
                Location = new Point(150, 10),
                Size = new Size(130, 30),
                BackColor = Color.Crimson,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnDeleteLevel.FlatAppearance.BorderSize = 0;
            // SelectedRows is filled only when a whole row is selected, which under the grid's
            // default selection mode means clicking its row header. If only a single cell is
            // selected, the warning appears instead.
            btnDeleteLevel.Click += (s, e) => {
                if (dgvMainLevels.SelectedRows.Count > 0 && dgvMainLevels.Rows.Count > 2)
                    dgvMainLevels.Rows.RemoveAt(dgvMainLevels.SelectedRows[0].Index);
                else
                    MessageBox.Show("Должно быть как минимум два уровня!", "Предупреждение",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };

            buttonPanel.Controls.Add(btnAddLevel);
            buttonPanel.Controls.Add(btnDeleteLevel);

            // The Fill grid is added before the bottom-docked button panel, for the same
            // docking-order reason as in InitializeCustomComponents.
            panel.Controls.Add(dgvMainLevels);
            panel.Controls.Add(buttonPanel);
            return panel;
        }

        /// <summary>
        /// Builds the additional-levels grid and a strip holding a level-number spinner and add and
        /// delete buttons. The spinner is a local captured by the add handler, so no other method
        /// can reach it and it is not saved. Only each row's LevelIndex cell links it to a main
        /// level.
        /// </summary>
        private Panel CreateAdditionalLevelsPanel()
        {
            Panel panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };

            Label lblInfo = new Label
            {
                Text = "🔹 Укажите номер основного уровня и добавьте дополнительные уровни",
                Dock = DockStyle.Top,
                Height = 30,
                Font = new Font("Arial", 11, FontStyle.Bold),
                ForeColor = Color.DarkBlue
            };

            Panel addPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 80
            };

            // The 0 to 20 range limits only what the add button inserts. The LevelIndex cell can
            // still be edited afterwards, and rows whose index is at or above the main-level count
            // are dropped at generation time.
            NumericUpDown nudLevelIndex = new NumericUpDown
            {
                Location = new Point(10, 35),
                Width = 60,
                Minimum = 0,
                Maximum = 20,
                Value = 0
            };

            btnAddAdditional = new Button
            {
                Text = "➕ Добавить уровень",
                Location = new Point(80, 32),
                Size = new Size(150, 30),
                BackColor = Color.SteelBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnAddAdditional.FlatAppearance.BorderSize = 0;

            btnDeleteAdditional = new Button
            {
                Text = "🗑️ Удалить",
                Location = new Point(240, 32),
                Size = new Size(80, 30),
                BackColor = Color.Crimson,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnDeleteAdditional.FlatAppearance.BorderSize = 0;

            // lblInfo is docked to the top of addPanel, so the 30-pixel label sits above the
            // spinner and buttons placed at y 32 to 35.
            addPanel.Controls.Add(lblInfo);
            addPanel.Controls.Add(nudLevelIndex);
            addPanel.Controls.Add(btnAddAdditional);
            addPanel.Controls.Add(btnDeleteAdditional);

            dgvAdditionalLevels = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Font = new Font("Arial", 10),
                RowHeadersWidth = 30
            };

            dgvAdditionalLevels.Columns.Add("LevelIndex", "Осн. уровень");
            dgvAdditionalLevels.Columns.Add("RelativeHeight", "Отн. высота");
            dgvAdditionalLevels.Columns.Add("RingBeam", "Кольцо");
            dgvAdditionalLevels.Columns.Add("CrossBracing", "X-связи");
            dgvAdditionalLevels.Columns.Add("DiamondBracing", "Ромб");
            dgvAdditionalLevels.Columns.Add("PlusBracing", "Плюс");
            dgvAdditionalLevels.Columns.Add("SecRing", "Сеч. кольцо");
            dgvAdditionalLevels.Columns.Add("SecCross", "Сеч. X-связи");
            dgvAdditionalLevels.Columns.Add("SecDiamond", "Сеч. ромб");
            dgvAdditionalLevels.Columns.Add("SecPlus", "Сеч. плюс");

            dgvAdditionalLevels.Columns["LevelIndex"].ValueType = typeof(int);
            dgvAdditionalLevels.Columns["RelativeHeight"].ValueType = typeof(double);
            dgvAdditionalLevels.Columns["RingBeam"].ValueType = typeof(bool);
            dgvAdditionalLevels.Columns["CrossBracing"].ValueType = typeof(bool);
            dgvAdditionalLevels.Columns["DiamondBracing"].ValueType = typeof(bool);
            dgvAdditionalLevels.Columns["PlusBracing"].ValueType = typeof(bool);
            dgvAdditionalLevels.Columns["SecRing"].ValueType = typeof(int);
            dgvAdditionalLevels.Columns["SecCross"].ValueType = typeof(int);
            dgvAdditionalLevels.Columns["SecDiamond"].ValueType = typeof(int);
            dgvAdditionalLevels.Columns["SecPlus"].ValueType = typeof(int);

            // One starting row attaches an extra level to main level 0 at relative height 0.5,
            // with ring, cross and plus bracing enabled.
            dgvAdditionalLevels.Rows.Add(0, 0.5, true, true, false, true, 0, 0, 0, 0);

            // The added row takes the spinner's current value as its level. It defaults to
            // relative height 0.5 with every ring and bracing flag off and all section cells 0.
            btnAddAdditional.Click += (s, e) => {
                int level = (int)nudLevelIndex.Value;
                dgvAdditionalLevels.Rows.Add(level, 0.5, false, false, false, false, 0, 0, 0, 0);
            };

            // As with main levels, a row must be selected by its header. There is no minimum row
            // count here.
            btnDeleteAdditional.Click += (s, e) => {
                if (dgvAdditionalLevels.SelectedRows.Count > 0)
                    dgvAdditionalLevels.Rows.RemoveAt(dgvAdditionalLevels.SelectedRows[0].Index);
            };

            panel.Controls.Add(dgvAdditionalLevels);
            panel.Controls.Add(addPanel);
            return panel;
        }

        /// <summary>
        /// Lays out the general-parameters tab at absolute positions, advancing yPos by lineHeight
        /// (40) per row. The triangle-heights grid is 150 pixels tall and its button strip sits 160
        /// below the grid's top. That is why yPos jumps by 210 before the section-number block.
        /// </summary>
        private Panel CreateGeneralParamsPanel()
        {
            Panel panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20), AutoScroll = true };

            int yPos = 10;
            int lineHeight = 40;
            int labelWidth = 200;

            Label lblSubDivisions = new Label
            {
                Text = "Подразделения для каждого участка (через запятую):",
                Location = new Point(10, yPos),
                Size = new Size(labelWidth + 50, 25),
                Font = new Font("Arial", 10)
            };
            // The default "1,3,3,3,3" gives one subdivision count per section of the six default
            // levels. BtnGenerate_Click checks only how many entries there are, not their values.
            txtSubDivisions = new TextBox
            {
                Location = new Point(labelWidth + 70, yPos),
                Width = 300,
                Text = "1,3,3,3,3",
                Font = new Font("Arial", 10),
                Name = "txtSubDivisions"
            };
            yPos += lineHeight;

            Label lblBracingTypes = new Label
            {
                Text = "Типы связей для каждого участка (X,K,V):",
                Location = new Point(10, yPos),
                Size = new Size(labelWidth + 50, 25),
                Font = new Font("Arial", 10)
            };
            txtBracingTypes = new TextBox
            {
                Location = new Point(labelWidth + 70, yPos),
                Width = 300,
                Text = "X,V,V,V,V",
                Font = new Font("Arial", 10),
                Name = "txtBracingTypes"
            };
            yPos += lineHeight;

            Label lblHeights = new Label
            {
                Text = "Высоты треугольников (для каждого уровня):",
                Location = new Point(10, yPos),
                Size = new Size(labelWidth + 50, 25),
                Font = new Font("Arial", 10)
            };

            // Unlike the other two grids, this one is placed at a fixed position inside an
            // auto-scrolling panel instead of being docked.
            dgvTriangleHeights = new DataGridView
            {
                Location = new Point(labelWidth + 70, yPos),
                Size = new Size(400, 150),
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Font = new Font("Arial", 10),
                RowHeadersWidth = 30
            };
            dgvTriangleHeights.Columns.Add("LevelIndex", "Уровень");
            dgvTriangleHeights.Columns.Add("Heights", "Высоты (через запятую)");
            // Only LevelIndex is typed. Heights stays free text so a whole list fits in one cell.
            dgvTriangleHeights.Columns["LevelIndex"].ValueType = typeof(int);
            dgvTriangleHeights.Rows.Add(0, "0.2,0.5,0.8");

            Panel heightButtonsPanel = new Panel
            {
                Location = new Point(labelWidth + 70, yPos + 160),
                Size = new Size(400, 40)
            };

            btnAddHeight = new Button
            {
                Text = "➕ Добавить строку",
                Location = new Point(0, 5),
                Size = new Size(120, 30),
                BackColor = Color.SteelBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnAddHeight.FlatAppearance.BorderSize = 0;
            btnAddHeight.Click += (s, e) => {
                // The new row's level is seeded from Rows.Count, which includes the blank new row.
                // With only the default row present, Count is 2 and the added row gets level 2.
                // The value can be edited in the cell.
                dgvTriangleHeights.Rows.Add(dgvTriangleHeights.Rows.Count, "0.2,0.5");
            };

            btnDeleteHeight = new Button
            {
                Text = "🗑️ Удалить",
                Location = new Point(130, 5),
                Size = new Size(80, 30),
                BackColor = Color.Crimson,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnDeleteHeight.FlatAppearance.BorderSize = 0;
            btnDeleteHeight.Click += (s, e) => {
                if (dgvTriangleHeights.SelectedRows.Count > 0)
                    dgvTriangleHeights.Rows.RemoveAt(dgvTriangleHeights.SelectedRows[0].Index);
            };

            heightButtonsPanel.Controls.Add(btnAddHeight);
            heightButtonsPanel.Controls.Add(btnDeleteHeight);

            yPos += 210;

            Label lblSections = new Label
            {
                Text = "Общие номера сечений (используются если в таблице стоит 0):",
                Location = new Point(10, yPos),
                Size = new Size(450, 25),
                Font = new Font("Arial", 10, FontStyle.Bold)
            };
            yPos += 30;

            Label lblChord = new Label { Text = "Основные пояса:", Location = new Point(20, yPos), Size = new Size(150, 25), Font = new Font("Arial", 10) };
            // Default section numbers 1 to 4 for chords, bracing, horizontal rings and additional
            // members. They become SectionMainChord, SectionBracing, SectionHorizontal and
            // SectionAdditional in TowerParameters.
            nudSectionMainChord = new NumericUpDown { Location = new Point(180, yPos), Width = 80, Minimum = 1, Maximum = 100, Value = 1, Font = new Font("Arial", 10) };
            yPos += lineHeight;

            Label lblBracing = new Label { Text = "Связи (раскосы):", Location = new Point(20, yPos), Size = new Size(150, 25), Font = new Font("Arial", 10) };
            nudSectionBracing = new NumericUpDown { Location = new Point(180, yPos), Width = 80, Minimum = 1, Maximum = 100, Value = 2, Font = new Font("Arial", 10) };
            yPos += lineHeight;

            Label lblHorizontal = new Label { Text = "Кольцо (горизонтальные):", Location = new Point(20, yPos), Size = new Size(150, 25), Font = new Font("Arial", 10) };
            nudSectionHorizontal = new NumericUpDown { Location = new Point(180, yPos), Width = 80, Minimum = 1, Maximum = 100, Value = 3, Font = new Font("Arial", 10) };
            yPos += lineHeight;

            Label lblAdditional = new Label { Text = "Дополнительные элементы (X, ромб, плюс, треуг.):", Location = new Point(20, yPos), Size = new Size(200, 25), Font = new Font("Arial", 10) };
            nudSectionAdditional = new NumericUpDown { Location = new Point(230, yPos), Width = 80, Minimum = 1, Maximum = 100, Value = 4, Font = new Font("Arial", 10) };
            yPos += lineHeight;

            panel.Controls.Add(lblSubDivisions);
            panel.Controls.Add(txtSubDivisions);
            panel.Controls.Add(lblBracingTypes);
            panel.Controls.Add(txtBracingTypes);
            panel.Controls.Add(lblHeights);
            panel.Controls.Add(dgvTriangleHeights);
            panel.Controls.Add(heightButtonsPanel);
            panel.Controls.Add(lblSections);
            panel.Controls.Add(lblChord); panel.Controls.Add(nudSectionMainChord);
            panel.Controls.Add(lblBracing); panel.Controls.Add(nudSectionBracing);
            panel.Controls.Add(lblHorizontal); panel.Controls.Add(nudSectionHorizontal);
            panel.Controls.Add(lblAdditional); panel.Controls.Add(nudSectionAdditional);

            return panel;
        }

        /// <summary>
        /// Reads all three grids and the general-parameter controls into TowerGenerator types,
        /// checks the counts, then generates and draws. All parsing happens before any check, so a
        /// conversion error in any row reaches the catch below first. The finally block re-enables
        /// the button on every path, including the early returns after a validation message.
        /// </summary>
        private void BtnGenerate_Click(object sender, EventArgs e)
        {
            try
            {
                lblStatus.Text = "⏳ Создание башни...";
                lblStatus.ForeColor = Color.Orange;
                btnGenerate.Enabled = false;
                // The work below runs on the UI thread, so DoEvents lets the form repaint the
                // status text and the disabled button before generation starts.
                Application.DoEvents();

                List<TowerGenerator.MainLevel> mainLevels = new List<TowerGenerator.MainLevel>();

                // Stops at Rows.Count - 1 to skip the blank new row. Convert turns a null cell
                // into 0 or false, so a partly filled row still produces a level. A value Convert
                // cannot handle throws into the catch.
                for (int i = 0; i < dgvMainLevels.Rows.Count - 1; i++)
                {
                    var r = dgvMainLevels.Rows[i];

                    double height = Convert.ToDouble(r.Cells["Height"].Value);
                    double width = Convert.ToDouble(r.Cells["Width"].Value);
                    bool ring = Convert.ToBoolean(r.Cells["RingBeam"].Value);
                    bool cross = Convert.ToBoolean(r.Cells["CrossBracing"].Value);
                    bool diamond = Convert.ToBoolean(r.Cells["DiamondBracing"].Value);
                    bool plus = Convert.ToBoolean(r.Cells["PlusBracing"].Value);
                    bool triangle = Convert.ToBoolean(r.Cells["TriangleStiff"].Value);
                    double connHeight = Convert.ToDouble(r.Cells["ConnHeight"].Value);

                    int secChord = Convert.ToInt32(r.Cells["SecChord"].Value);
                    int secBracing = Convert.ToInt32(r.Cells["SecBracing"].Value);
                    int secRing = Convert.ToInt32(r.Cells["SecRing"].Value);
                    int secCross = Convert.ToInt32(r.Cells["SecCross"].Value);
                    int secDiamond = Convert.ToInt32(r.Cells["SecDiamond"].Value);
                    int secPlus = Convert.ToInt32(r.Cells["SecPlus"].Value);
                    int secTriangle = Convert.ToInt32(r.Cells["SecTriangle"].Value);

                    // TriangleStiffeningHeights starts as an empty list for every level, so a
                    // level with no row in the heights grid carries an empty list rather than
                    // null. Section values are passed as they are, including 0.
                    mainLevels.Add(new TowerGenerator.MainLevel
                    {
                        Height = height,
                        Width = width,
                        AddRingBeam = ring,
                        AddCrossBracing = cross,
                        AddDiamondBracing = diamond,
                        AddPlusBracing = plus,
                        AddTriangleStiffening = triangle,
                        ConnectionHeight = connHeight,
                        TriangleStiffeningHeights = new List<double>(),
                        SectionMainChordOverride = secChord,
                        SectionBracingOverride = secBracing,
                        SectionRingBeamOverride = secRing,
                        SectionCrossBracingOverride = secCross,
                        SectionDiamondBracingOverride = secDiamond,
                        SectionPlusBracingOverride = secPlus,
                        SectionTriangleStiffeningOverride = secTriangle
                    });
                }

                // Attaches heights to main levels by index. A row whose index is not below
                // mainLevels.Count is ignored. When two rows name the same level, the later row's
                // list replaces the earlier one.
                for (int i = 0; i < dgvTriangleHeights.Rows.Count - 1; i++)
                {
                    var r = dgvTriangleHeights.Rows[i];

                    int levelIndex = Convert.ToInt32(r.Cells["LevelIndex"].Value);
                    string heightsStr = r.Cells["Heights"].Value?.ToString() ?? "";

                    if (levelIndex < mainLevels.Count)
                    {
                        List<double> heights = new List<double>();
                        // Splits on commas and parses each piece with the current culture,
                        // dropping pieces that fail without a message. For example, "0.2, x ,0.8"
                        // gives [0.2, 0.8] when the culture's decimal separator is a period.
                        foreach (string h in heightsStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (double.TryParse(h.Trim(), out double height))
                                heights.Add(height);
                        }
                        var level = mainLevels[levelIndex];
                        level.TriangleStiffeningHeights = heights;
                        // Writing the element back stores the change even if MainLevel is a value
                        // type, where the indexer would return a copy.
                        mainLevels[levelIndex] = level;
                    }
                }

                // Uses the same split-and-TryParse scheme: "1, 3,,3" gives [1, 3, 3], because
                // empty entries are removed and spaces trimmed. An empty text box leaves the list
                // empty, which then fails the count check below.
                List<int> subDivisions = new List<int>();
                if (txtSubDivisions != null && !string.IsNullOrEmpty(txtSubDivisions.Text))
                {
                    foreach (string s in txtSubDivisions.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (int.TryParse(s.Trim(), out int val))
                            subDivisions.Add(val);
                    }
                }

                // Entries are trimmed and upper-cased but not checked, so "x, v" becomes ["X",
                // "V"]. Any other text is passed on upper-cased.
                List<string> bracingTypes = new List<string>();
                if (txtBracingTypes != null && !string.IsNullOrEmpty(txtBracingTypes.Text))
                {
                    foreach (string s in txtBracingTypes.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        bracingTypes.Add(s.Trim().ToUpper());
                }

                // Creates one inner list per main level up front, so additionalLevels[i] exists
                // for every i below mainLevels.Count, even for levels with no extra rows.
                List<List<TowerGenerator.AdditionalLevel>> additionalLevels = new List<List<TowerGenerator.AdditionalLevel>>();
                for (int i = 0; i < mainLevels.Count; i++)
                    additionalLevels.Add(new List<TowerGenerator.AdditionalLevel>());

                for (int i = 0; i < dgvAdditionalLevels.Rows.Count - 1; i++)
                {
                    var r = dgvAdditionalLevels.Rows[i];

                    int levelIndex = Convert.ToInt32(r.Cells["LevelIndex"].Value);
                    double relHeight = Convert.ToDouble(r.Cells["RelativeHeight"].Value);
                    bool ring = Convert.ToBoolean(r.Cells["RingBeam"].Value);
                    bool cross = Convert.ToBoolean(r.Cells["CrossBracing"].Value);
                    bool diamond = Convert.ToBoolean(r.Cells["DiamondBracing"].Value);
                    bool plus = Convert.ToBoolean(r.Cells["PlusBracing"].Value);
                    int secRing = Convert.ToInt32(r.Cells["SecRing"].Value);
                    int secCross = Convert.ToInt32(r.Cells["SecCross"].Value);
                    int secDiamond = Convert.ToInt32(r.Cells["SecDiamond"].Value);
                    int secPlus = Convert.ToInt32(r.Cells["SecPlus"].Value);

                    // Rows whose LevelIndex is at or above the main-level count are skipped
                    // without a message. Rows for the same level are kept in grid order.
                    if (levelIndex < additionalLevels.Count)
                    {
                        additionalLevels[levelIndex].Add(new TowerGenerator.AdditionalLevel
                        {
                            RelativeHeight = relHeight,
                            AddRingBeam = ring,
                            AddCrossBracing = cross,
                            AddDiamondBracing = diamond,
                            AddPlusBracing = plus,
                            SectionRingBeamOverride = secRing,
                            SectionCrossBracingOverride = secCross,
                            SectionDiamondBracingOverride = secDiamond,
                            SectionPlusBracingOverride = secPlus
                        });
                    }
                }

                // With fewer than two main levels there is no section between levels to build.
                if (mainLevels.Count < 2)
                {
                    MessageBox.Show("Должно быть как минимум два основных уровня!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // N main levels bound N - 1 sections, and both per-section lists must have exactly
                // that many entries. The default six levels need five subdivisions and five
                // bracing types.
                int requiredSubDiv = mainLevels.Count - 1;
                if (subDivisions.Count != requiredSubDiv)
                {
                    MessageBox.Show($"Количество подразделений ({subDivisions.Count}) должно быть равно {requiredSubDiv} (количество участков)!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (bracingTypes.Count != requiredSubDiv)
                {
                    MessageBox.Show($"Количество типов связей ({bracingTypes.Count}) должно быть равно {requiredSubDiv} (количество участков)!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The four spinner values go into TowerParameters as general section numbers,
                // alongside the per-row overrides read above.
                var parameters = new TowerGenerator.TowerParameters
                {
                    MainLevels = mainLevels,
                    SubDivisionsPerSection = subDivisions,
                    BracingTypesPerSection = bracingTypes,
                    AdditionalLevels = additionalLevels,
                    SectionMainChord = (int)nudSectionMainChord.Value,
                    SectionBracing = (int)nudSectionBracing.Value,
                    SectionHorizontal = (int)nudSectionHorizontal.Value,
                    SectionAdditional = (int)nudSectionAdditional.Value
                };

                // A new generator is created on each click. Its Elements list supplies the element
                // count shown below, while the joint count comes from the static
                // StructuralModelAnalysisBridge.GetJointCount.
                TowerGenerator generator = new TowerGenerator();
                generator.GenerateTower(parameters);
                // Called after GenerateTower with no arguments, so nothing from this form is
                // passed to it directly.
                AmsDraw.MakeAllSurfaceFrames();

                string message = $"✅ Башня успешно создана!\n" +
                                 $"Количество узлов: {MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount()}\n" +
                                 $"Количество элементов: {generator.Elements.Count}\n" +
                                 $"Количество основных уровней: {mainLevels.Count}";
                MessageBox.Show(message, "Успех", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lblStatus.Text = "✅ Создание завершено!";
                lblStatus.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                // Any exception from conversion, generation or drawing ends up here, and only
                // ex.Message is shown.
                MessageBox.Show($"❌ Ошибка: {ex.Message}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "❌ Ошибка создания";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            {
                btnGenerate.Enabled = true;
            }
        }

        /// <summary>
        /// Asks for a path first and reads the grids only after OK, so a cancelled dialog changes
        /// nothing. File.WriteAllText replaces an existing file of the same name. Counts are not
        /// checked, so data that would fail generation can still be saved.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    TowerData data = CollectAllData();
                    // Indented output, one property per line.
                    string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                    File.WriteAllText(saveFileDialog.FileName, json);
                    MessageBox.Show("✅ Данные успешно сохранены!", "Успех", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    lblStatus.Text = "✅ Данные сохранены";
                    lblStatus.ForeColor = Color.Green;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"❌ Ошибка сохранения: {ex.Message}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "❌ Ошибка сохранения";
                lblStatus.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Reads the chosen file, deserializes it as TowerData and replaces the current grid and
        /// control contents. An error while reading or parsing is reported before anything on the
        /// form changes. An error inside LoadDataToGrids can leave the form partly replaced.
        /// </summary>
        private void BtnLoad_Click(object sender, EventArgs e)
        {
            try
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string json = File.ReadAllText(openFileDialog.FileName);
                    TowerData data = JsonConvert.DeserializeObject<TowerData>(json);
                    LoadDataToGrids(data);
                    MessageBox.Show("✅ Данные успешно загружены!", "Успех", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    lblStatus.Text = "✅ Данные загружены";
                    lblStatus.ForeColor = Color.Green;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"❌ Ошибка загрузки: {ex.Message}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "❌ Ошибка загрузки";
                lblStatus.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Takes a snapshot of the editor in the TowerData shape used by the JSON file. It reads
        /// the same cells as BtnGenerate_Click but keeps subdivisions, bracing types and triangle
        /// heights as the raw text typed. Additional levels go into one flat list with their
        /// LevelIndex rather than being grouped.
        /// </summary>
        private TowerData CollectAllData()
        {
            TowerData data = new TowerData();
            data.MainLevels = new List<MainLevelData>();
            // Rows.Count - 1 again skips the blank new row, so the saved list holds only real
            // rows.
            for (int i = 0; i < dgvMainLevels.Rows.Count - 1; i++)
            {
                var r = dgvMainLevels.Rows[i];
                data.MainLevels.Add(new MainLevelData
                {
                    Height = Convert.ToDouble(r.Cells["Height"].Value),
                    Width = Convert.ToDouble(r.Cells["Width"].Value),
                    AddRingBeam = Convert.ToBoolean(r.Cells["RingBeam"].Value),
                    AddCrossBracing = Convert.ToBoolean(r.Cells["CrossBracing"].Value),
                    AddDiamondBracing = Convert.ToBoolean(r.Cells["DiamondBracing"].Value),
                    AddPlusBracing = Convert.ToBoolean(r.Cells["PlusBracing"].Value),
                    AddTriangleStiffening = Convert.ToBoolean(r.Cells["TriangleStiff"].Value),
                    ConnectionHeight = Convert.ToDouble(r.Cells["ConnHeight"].Value),
                    SectionMainChordOverride = Convert.ToInt32(r.Cells["SecChord"].Value),
                    SectionBracingOverride = Convert.ToInt32(r.Cells["SecBracing"].Value),
                    SectionRingBeamOverride = Convert.ToInt32(r.Cells["SecRing"].Value),
                    SectionCrossBracingOverride = Convert.ToInt32(r.Cells["SecCross"].Value),
                    SectionDiamondBracingOverride = Convert.ToInt32(r.Cells["SecDiamond"].Value),
                    SectionPlusBracingOverride = Convert.ToInt32(r.Cells["SecPlus"].Value),
                    SectionTriangleStiffeningOverride = Convert.ToInt32(r.Cells["SecTriangle"].Value)
                });
            }

            data.AdditionalLevels = new List<AdditionalLevelData>();
            for (int i = 0; i < dgvAdditionalLevels.Rows.Count - 1; i++)
            {
                var r = dgvAdditionalLevels.Rows[i];
                data.AdditionalLevels.Add(new AdditionalLevelData
                {
                    LevelIndex = Convert.ToInt32(r.Cells["LevelIndex"].Value),
                    RelativeHeight = Convert.ToDouble(r.Cells["RelativeHeight"].Value),
                    AddRingBeam = Convert.ToBoolean(r.Cells["RingBeam"].Value),
                    AddCrossBracing = Convert.ToBoolean(r.Cells["CrossBracing"].Value),
                    AddDiamondBracing = Convert.ToBoolean(r.Cells["DiamondBracing"].Value),
                    AddPlusBracing = Convert.ToBoolean(r.Cells["PlusBracing"].Value),
                    SectionRingBeamOverride = Convert.ToInt32(r.Cells["SecRing"].Value),
                    SectionCrossBracingOverride = Convert.ToInt32(r.Cells["SecCross"].Value),
                    SectionDiamondBracingOverride = Convert.ToInt32(r.Cells["SecDiamond"].Value),
                    SectionPlusBracingOverride = Convert.ToInt32(r.Cells["SecPlus"].Value)
                });
            }

            data.TriangleHeights = new List<TriangleHeightData>();
            for (int i = 0; i < dgvTriangleHeights.Rows.Count - 1; i++)
            {
                var r = dgvTriangleHeights.Rows[i];
                data.TriangleHeights.Add(new TriangleHeightData
                {
                    LevelIndex = Convert.ToInt32(r.Cells["LevelIndex"].Value),
                    Heights = r.Cells["Heights"].Value?.ToString() ?? ""
                });
            }

            // Text boxes are saved verbatim, so a value like "1,3,x" round-trips unchanged and is
            // rejected only when generating.
            data.SubDivisions = txtSubDivisions.Text;
            data.BracingTypes = txtBracingTypes.Text;
            data.SectionMainChord = (int)nudSectionMainChord.Value;
            data.SectionBracing = (int)nudSectionBracing.Value;
            data.SectionHorizontal = (int)nudSectionHorizontal.Value;
            data.SectionAdditional = (int)nudSectionAdditional.Value;

            return data;
        }

        /// <summary>
        /// Reverses CollectAllData. Each grid is cleared and refilled with positional Rows.Add
        /// calls, so argument order must match the column order built in the Create*Panel methods.
        /// Grids are filled before the text boxes and spinners, so a spinner value outside 1 to 100
        /// throws ArgumentOutOfRangeException after the grids have already been replaced.
        /// </summary>
        private void LoadDataToGrids(TowerData data)
        {
            // Rows.Clear removes the data rows, and the blank new row returns because
            // AllowUserToAddRows stays true. The Rows.Count - 1 loops elsewhere therefore still
            // skip exactly one row.
            dgvMainLevels.Rows.Clear();
            foreach (var level in data.MainLevels)
            {
                dgvMainLevels.Rows.Add(
                    level.Height,
                    level.Width,
                    level.AddRingBeam,
                    level.AddCrossBracing,
                    level.AddDiamondBracing,
                    level.AddPlusBracing,
                    level.AddTriangleStiffening,
                    level.ConnectionHeight,
                    level.SectionMainChordOverride,
                    level.SectionBracingOverride,
                    level.SectionRingBeamOverride,
                    level.SectionCrossBracingOverride,
                    level.SectionDiamondBracingOverride,
                    level.SectionPlusBracingOverride,
                    level.SectionTriangleStiffeningOverride
                );
            }

            dgvAdditionalLevels.Rows.Clear();
            foreach (var add in data.AdditionalLevels)
            {
                dgvAdditionalLevels.Rows.Add(
                    add.LevelIndex,
                    add.RelativeHeight,
                    add.AddRingBeam,
                    add.AddCrossBracing,
                    add.AddDiamondBracing,
                    add.AddPlusBracing,
                    add.SectionRingBeamOverride,
                    add.SectionCrossBracingOverride,
                    add.SectionDiamondBracingOverride,
                    add.SectionPlusBracingOverride
                );
            }

            dgvTriangleHeights.Rows.Clear();
            foreach (var th in data.TriangleHeights)
            {
                dgvTriangleHeights.Rows.Add(th.LevelIndex, th.Heights);
            }

            txtSubDivisions.Text = data.SubDivisions;
            txtBracingTypes.Text = data.BracingTypes;
            nudSectionMainChord.Value = data.SectionMainChord;
            nudSectionBracing.Value = data.SectionBracing;
            nudSectionHorizontal.Value = data.SectionHorizontal;
            nudSectionAdditional.Value = data.SectionAdditional;
        }

        /// <summary>
        /// Standard form disposal. base.Dispose also disposes the child controls added in
        /// InitializeCustomComponents.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Base form setup, run before InitializeCustomComponents, which replaces the Text set
        /// here. The form opens maximized because of the WindowState set here.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Name = "CreatePashniaForm";
            Text = "CreatePashniaForm";
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);
        }
    }
}
