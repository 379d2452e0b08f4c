/*
 * Drives the column designer form from startup to saving: it localizes the interface, resets
 * drawing state, fills the load-case, load-combination and column pickers, then loads one column's
 * reinforcement into form-level working arrays. Picking a column, a load case or a combination
 * runs the same chain: CalculateLoads, then FillInTable, then DrawDiagram. Choosing a column also
 * runs LoadReinforcement and the fitted 2D detailing render. LoadReinforcement copies
 * reinforcement from F.AamoodElement[selectedAamood] into the form's arrays, and SetReinforcement
 * copies it back. Edits therefore reach the shared column element only when SetReinforcement runs.
 * The selectedAamood index is 1-based, and 0 means no column is selected; most handlers check it
 * before touching the element table.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ETABSv1;
using Microsoft.Web.WebView2.Core;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        /// <summary>
        /// Runs once when the form loads, and the order matters: the text is localized first, then
        /// state and arrays are reset, then the UI pieces are built, then the pickers are filled.
        /// Setting comboBox3.SelectedIndex is what loads the first column, so every array and
        /// control it uses must already exist at that point. A TheLanguage value other than 1 or 2
        /// keeps the designer-time text. The try blocks with empty catches keep a failure in an
        /// optional UI part from stopping the load.
        /// </summary>
        private void ColumnDesignerForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1) // Arabic localization
            {
                Text = "مصمم الأعمدة";
                toolStripButton3.ToolTipText = "حفظ";
                SyncDetailsSaveTooltip();
                toolStripButton10.ToolTipText = "مراجع";
                toolStripButton21.ToolTipText = "تسليح سريع";
                toolStripButton2.ToolTipText = "رسم سريع في أوتوكاد";
                groupBox2.Text = "حالة التحميل/تركيب الحمولات";
                radioButton7.Text = "الحالة";
                radioButton8.Text = "التركيب";
                groupBox1.Text = "حساب التسليح";
                radioButton2.Text = "قطر التسليح من المقطع";
                radioButton1.Text = "استخدام هذا القطر";
                button2.Text = "حساب";
                groupBox8.Text = "كميات";
                label7.Text = "بيتون";
                label6.Text = "حديد";
                groupBox4.Text = "التسليح";
                groupBox3.Text = "الحمولات";
                tabPage1.Text = "البيانات";
                tabPage2.Text = "تفاصيل التسليح";
                if (tabPage3 != null)
                    tabPage3.Text = "عرض ثلاثي الأبعاد";
                try { LocalizeGlChrome(); } catch { }
                label1.Text = "الموقع";
                groupBox5.Text = "نمط التراكب";
                groupBox6.Text = "شكل التراكب في المستوي X, Y";
                radioButton3.Text = "جانب_1";
                radioButton4.Text = "جانب_2";
                radioButton5.Text = "جانب_3";
                radioButton6.Text = "جانب_4";
                checkBox1.Text = "المحافظة على تركيز الأساور";
                toolStripButton24.Text = "تراجع";
                toolStripButton25.Text = "إعادة";
                toolStripButton34.Text = "تكبير";
                toolStripButton33.Text = "تصغير";
                LocalizeDetailingFitButton();
                toolStripButton1.ToolTipText = "حذف";
                toolStripButton19.ToolTipText = "شكل التراكب في المستوي X, Y";
                toolStripButton65.ToolTipText = "إظهار الشبكة";
                if (DetailingOnlyMode)
                {
                    ApplyDetailingOnlyWindowTitle();
                    try { LocalizeDetailingDesignModeChrome(); } catch { }
                    try { LocalizeDetailingWorkspaceToolbarButtons(); } catch { }
                }
                // Grid headers are set from index 1 onward. Column 0 of each grid keeps its
                // designer header in every language.
                SpansData1.Columns[1].HeaderText = "الطابق";
                SpansData1.Columns[2].HeaderText = "المقطع";
                SpansData1.Columns[3].HeaderText = "العرض";
                SpansData1.Columns[4].HeaderText = "الارتفاع";
                SpansData1.Columns[5].HeaderText = "العدد";
                SpansData1.Columns[6].HeaderText = "القطر";
                SpansData1.Columns[7].HeaderText = "الكمية";
                SpansData1.Columns[8].HeaderText = "النسبة";
                SpansData2.Columns[1].HeaderText = "الطابق";
                SpansData2.Columns[2].HeaderText = "عدد الأساور";
                SpansData2.Columns[3].HeaderText = "قطر الأساور";
                SpansData2.Columns[4].HeaderText = "تباعد الأعلى";
                SpansData2.Columns[5].HeaderText = "تباعد الوسط";
                SpansData2.Columns[6].HeaderText = "تباعد الأسفل";
                SpansData2.Columns[7].HeaderText = "خطوة الأعلى";
                SpansData2.Columns[8].HeaderText = "خطوة الوسط";
                SpansData2.Columns[9].HeaderText = "خطوة الأسفل";
                SpansData.Columns[1].HeaderText = "الطابق";
                SpansData.Columns[2].HeaderText = "الطول";
                SpansData.Columns[3].HeaderText = "p الأعلى";
                SpansData.Columns[4].HeaderText = "p الأسفل";
                SpansData.Columns[5].HeaderText = "M3 الأعلى";
                SpansData.Columns[6].HeaderText = "M3 الأسفل";
                SpansData.Columns[7].HeaderText = "M2 الأعلى";
                SpansData.Columns[8].HeaderText = "M2 الأسفل";
            }

            if (Myglobals.TheLanguage == 2) // Russian localization
            {
                Text = "Конструктор колонн";
                toolStripButton3.ToolTipText = "Сохранить";
                SyncDetailsSaveTooltip();
                toolStripButton10.ToolTipText = "Справка";
                toolStripButton21.ToolTipText = "Быстрое армирование";
                toolStripButton2.ToolTipText = "Быстрый чертёж в AutoCAD";
                groupBox2.Text = "Вариант нагружения / Комбинация нагрузок";
                radioButton7.Text = "Вариант";
                radioButton8.Text = "Комбинация";
                groupBox1.Text = "Расчёт армирования";
                radioButton2.Text = "Диаметр арматуры из сечения";
                radioButton1.Text = "Использовать этот диаметр";
                button2.Text = "Расчёт";
                groupBox8.Text = "Количества";
                label7.Text = "Бетон";
                label6.Text = "Сталь";
                groupBox4.Text = "Армирование";
                groupBox3.Text = "Нагрузки";
                tabPage1.Text = "Данные";
                tabPage2.Text = "Детали армирования";
                if (tabPage3 != null)
                    tabPage3.Text = "3D вид";
                try { LocalizeGlChrome(); } catch { }
                label1.Text = "Расположение";
                groupBox5.Text = "Стиль наложения";
                groupBox6.Text = "Форма наложения в плоскости X, Y";
                radioButton3.Text = "Сторона_1";
                radioButton4.Text = "Сторона_2";
                radioButton5.Text = "Сторона_3";
                radioButton6.Text = "Сторона_4";
                checkBox1.Text = "Сохранять концентрацию хомутов";
                toolStripButton24.Text = "Отменить";
                toolStripButton25.Text = "Повторить";
                toolStripButton34.Text = "Увеличить";
                toolStripButton33.Text = "Уменьшить";
                LocalizeDetailingFitButton();
                toolStripButton1.ToolTipText = "Удалить";
                toolStripButton19.ToolTipText = "Форма наложения в плоскости X, Y";
                toolStripButton65.ToolTipText = "Показать сетку";
                if (DetailingOnlyMode)
                {
                    ApplyDetailingOnlyWindowTitle();
                    try { LocalizeDetailingDesignModeChrome(); } catch { }
                    try { LocalizeDetailingWorkspaceToolbarButtons(); } catch { }
                }
                SpansData1.Columns[1].HeaderText = "Этаж";
                SpansData1.Columns[2].HeaderText = "Сечение";
                SpansData1.Columns[3].HeaderText = "Ширина";
                SpansData1.Columns[4].HeaderText = "Высота";
                SpansData1.Columns[5].HeaderText = "Число";
                SpansData1.Columns[6].HeaderText = "Диаметр";
                SpansData1.Columns[7].HeaderText = "Количество";
                SpansData1.Columns[8].HeaderText = "Отношение";
                SpansData2.Columns[1].HeaderText = "Этаж";
                SpansData2.Columns[2].HeaderText = "Число хомутов";
                SpansData2.Columns[3].HeaderText = "Диаметр хомутов";
                SpansData2.Columns[4].HeaderText = "Расстояние сверху";
                SpansData2.Columns[5].HeaderText = "Расстояние в середине";
                SpansData2.Columns[6].HeaderText = "Расстояние снизу";
                SpansData2.Columns[7].HeaderText = "Шаг сверху";
                SpansData2.Columns[8].HeaderText = "Шаг в середине";
                SpansData2.Columns[9].HeaderText = "Шаг снизу";
                SpansData.Columns[1].HeaderText = "Этаж";
                SpansData.Columns[2].HeaderText = "Длина";
                SpansData.Columns[3].HeaderText = "p верх";
                SpansData.Columns[4].HeaderText = "p низ";
                SpansData.Columns[5].HeaderText = "M3 верх";
                SpansData.Columns[6].HeaderText = "M3 низ";
                SpansData.Columns[7].HeaderText = "M2 верх";
                SpansData.Columns[8].HeaderText = "M2 низ";
            }

            // Counters are reset each time the form loads, so a reopened designer does not keep
            // the bar counts from an earlier column.
            renloades = 0;
            theBarsNumber = 0;
            RecBarsNumber = 0;

            // The interaction-curve arrays on Globals are allocated again here, sized
            // InteractionCurveNO by InteractionPointNO. Any curves computed for an earlier column
            // are thrown away.
            Globals.angle = new double[Globals.InteractionCurveNO];
            Globals.Mom = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.PaL = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom2 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom3 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            // These display flags start at 1 each time, so reinforcement, shear reinforcement and
            // the grid all begin switched on.
            anySide = 1;
            veiwRenforcement = 1;
            veiwRenforcementShear = 1;
            DrowGrid = 1;
            EnsureDesignStatusStrip();
            UpdateUndoRedoButtons();
            EnsureInteractionTabUi();
            EnsureSummaryTabUi();
            try
            {
                EnsureDataDiagramToggles();
                LocalizeDataDiagramToggles();
            }
            catch { }
            try
            {
                EnsureGlTabUi();
                LocalizeGlChrome();
            }
            catch { }
            ApplyDetailingOnlyModeUi();
            EnsureDetailsSaveButton();
            EnsureDetailingFitButton();
            // The 2D drawing area follows the form size when it loads. For example, a 1200 by 800
            // form gives a 1145 by 600 bitmap. Later resizes do not change these fields here.
            BmpWidth2d = Width - 55;
            BmpHeight2d = Height - 200;
            pictureBox3.Width = BmpWidth2d;
            pictureBox3.Height = BmpHeight2d;
            pictureBox4.Width = pictureBox3.Width;
            pictureBox4.Height = pictureBox3.Height;
            // pictureBox4 becomes a child of pictureBox3 at the origin, with a transparent
            // background. WinForms draws a transparent child over its parent, so pictureBox4 acts
            // as an overlay on the 2D drawing.
            pictureBox3.Controls.Add(pictureBox4);
            pictureBox4.Location = new Point(0, 0);
            pictureBox4.BackColor = Color.Transparent;
            comboBox5.Text = "14";
            // The diameter lookup tables must be filled before a column is selected below, because
            // that selection loads and draws reinforcement.
            BarsArias();

            // The saved choice restores either case mode or combination mode. Only the matching
            // picker is shown; the other keeps its designer visibility.
            if (Myglobals.PatternOrCompinationR == 1)
            {
                radioButton7.Checked = true;
                comboBox1.Visible = true;
            }
            else
            {
                radioButton8.Checked = true;
                comboBox2.Visible = true;
            }

            // Load cases are numbered from 1 in the store, so picker item 0 is case 1.
            for (int LoadCaseR = 1; LoadCaseR <= LoadsCase.Number; LoadCaseR++)
            {
                comboBox1.Items.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(LoadCaseR).Name);
            }
            // Item i holds load case i+1; a stored index past the list takes the first case.
            if (comboBox1.Items.Count > 0) comboBox1.SelectedIndex = Myglobals.SelectedLoadPatternR < comboBox1.Items.Count ? Myglobals.SelectedLoadPatternR : 0;

            // With no load combinations, comboBox2 stays empty with no selection. CalculateLoads
            // then reads its SelectedIndex as -1.
            if (LoadsCombination.Number > 0)
            {
                for (int LoadCompinationR = 1; LoadCompinationR <= LoadsCombination.Number; LoadCompinationR++)
                {
                    comboBox2.Items.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(LoadCompinationR).Name);
                }
                // The stored combination index is used only if it falls inside the list. Otherwise
                // the first combination is selected, as with load cases.
                comboBox2.SelectedIndex = Myglobals.SelectedLoadCompinationR < comboBox2.Items.Count ? Myglobals.SelectedLoadCompinationR : 0;
            }

            // When ColumnsGroupDesigner is 0, every column is listed and the user picks one.
            // Otherwise the form opens fixed on the column that holds the frame in
            // Frame.SelectedforProp.
            if (Myglobals.ColumnsGroupDesigner == 0)
            {
                comboBox3.Items.Clear();
                for (int AamoodR = 1; AamoodR <= Aamood.Number; AamoodR++)
                {
                    comboBox3.Items.Add(F.AamoodElement[AamoodR].Name);
                }
                // Setting the index fires comboBox3_SelectedIndexChanged, which loads the first
                // column. With no columns nothing is selected.
                if (comboBox3.Items.Count > 0) comboBox3.SelectedIndex = 0;
                try { LayoutColumnLocationChrome(); } catch { }
            }
            else
            {
                // This search finds the first column whose name equals the group name of the
                // selected frame. If none matches, selectedAamood stays 0 and nothing is loaded.
                selectedAamood = 0;
                for (int AamoodR = 1; AamoodR <= Aamood.Number; AamoodR++)
                {
                    // The name lookup is called again on every loop pass. Its result does not
                    // change inside the loop.
                    if (F.AamoodElement[AamoodR].Name == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(Frame.SelectedforProp))
                    {
                        selectedAamood = AamoodR;
                        break;
                    }
                }

                // This repeats the comboBox3 selection pipeline by hand, because the picker is
                // hidden and never fires. Unlike that handler, it does not clear the undo history
                // or check for unsaved changes.
                if (selectedAamood != 0)
                {
                    // Setting comboBox4.SelectedIndex fires comboBox4_SelectedIndexChanged. That
                    // handler writes the same value back to Locationd, because Locationd was just
                    // copied from Location.
                    F.AamoodElement[selectedAamood].Locationd = F.AamoodElement[selectedAamood].Location;
                    comboBox4.SelectedIndex = F.AamoodElement[selectedAamood].Locationd;
                    comboBox3.Visible = false;
                    SetSelectedColumnName(F.AamoodElement[selectedAamood].Name);
                    CalculateLoads();
                    LoadReinforcement();
                    overlystyle();
                    FillInTable();
                    try { LayoutDataTab(); } catch { }
                    try { DrawDiagram(); } catch { }
                    _detailingViewUserAdjusted = false;
                    // Clearing _detailingViewUserAdjusted first lets the fitted render replace any
                    // earlier pan or zoom with a fresh fit.
                    RenderDetailing2dFitted(true);
                    if (DetailingOnlyMode)
                    {
                        EnsureDetailingInteractionTabPresent();
                        PrepareInteractionAfterColumnLoad();
                    }
                }
            }

            // Embedded detailing-only hosts need their layout and auto-fit applied after
            // everything above has loaded. This runs even when no column was found.
            if (DetailingOnlyMode)
            {
                EnsureDetailingFitButton();
                ApplyEmbeddedHostLayout();
                ScheduleDetailingAutoFit(true);
            }
        }

        /// <summary>
        /// Only the column's working Location copy changes here. The stored Location changes when
        /// SetReinforcement commits Locationd.
        /// </summary>
        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectedAamood != 0)
                F.AamoodElement[selectedAamood].Locationd = comboBox4.SelectedIndex;
        }

        /// <summary>
        /// Switching columns throws away the current working state. If unsaved changes exist and
        /// PromptAndFlushDirtyChanges returns false, the switch is cancelled and the picker goes
        /// back to the current column.
        /// </summary>
        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            renloades = 0;
            // renloades is reset before the dirty check, so it is also 0 when the switch is
            // cancelled.
            if (TheFileIsChanged == 1)
            {
                if (!PromptAndFlushDirtyChanges())
                {
                    // The handler is detached while the selection is reverted. Without that,
                    // setting SelectedIndex would re-enter this method and prompt again. The
                    // finally block always reattaches it. When selectedAamood is 0 there is
                    // nothing to go back to, and the new selection stays in the picker.
                    comboBox3.SelectedIndexChanged -= new EventHandler(comboBox3_SelectedIndexChanged);
                    try
                    {
                        if (selectedAamood > 0)
                            comboBox3.SelectedIndex = selectedAamood - 1;
                    }
                    finally
                    {
                        comboBox3.SelectedIndexChanged += new EventHandler(comboBox3_SelectedIndexChanged);
                    }

                    return;
                }
            }

            // Undo steps belong to one column, so they are cleared before the next column loads
            // over the working arrays.
            _undoHistory.Clear();

            // The picker index is 0-based and the column table is 1-based. For example, index 2
            // selects F.AamoodElement[3], and a cleared selection (-1) gives 0.
            selectedAamood = comboBox3.SelectedIndex + 1;
            if (selectedAamood != 0)
            {
                F.AamoodElement[selectedAamood].Locationd = F.AamoodElement[selectedAamood].Location;
                comboBox4.SelectedIndex = F.AamoodElement[selectedAamood].Locationd;
                SetSelectedColumnName(F.AamoodElement[selectedAamood].Name);
            }

            // Loads are calculated before the reinforcement is loaded, and the table and diagram
            // are drawn after both. FillInTable and DrawDiagram use the loads and the bars
            // together.
            CalculateLoads();
            LoadReinforcement();
            if (selectedAamood != 0)
                overlystyle();
            FillInTable();
            DrawDiagram();
            _detailingViewUserAdjusted = false;
            RenderDetailing2dFitted(true);
            if (DetailingOnlyMode)
                ScheduleDetailingAutoFit(true);
        }

        /// <summary>
        /// Maps the working Styled value to the overlap-style radio buttons: 1 checks
        /// radioButton11, and so on up to 9, which checks radioButton19. Any other value leaves the
        /// current choice as it is.
        /// </summary>
        private void overlystyle()
        {
            if (F.AamoodElement[selectedAamood].Styled == 1)
                radioButton11.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 2)
                radioButton12.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 3)
                radioButton13.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 4)
                radioButton14.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 5)
                radioButton15.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 6)
                radioButton16.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 7)
                radioButton17.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 8)
                radioButton18.Checked = true;
            if (F.AamoodElement[selectedAamood].Styled == 9)
                radioButton19.Checked = true;
        }

        /// <summary>
        /// Picking another load case recomputes loads, the table and the diagram for the current
        /// column. Nothing happens when no column is selected.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While _applyingDesignSnapshotUi is set, changes to the picker do not trigger a
            // recompute.
            if (_applyingDesignSnapshotUi)
                return;
            if (selectedAamood != 0)
            {
                CalculateLoads();
                FillInTable();
                DrawDiagram();
            }
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_applyingDesignSnapshotUi)
                return;
            if (selectedAamood != 0)
            {
                CalculateLoads();
                FillInTable();
                DrawDiagram();
            }
        }

        /// <summary>
        /// Handles switching between load case and combination, which radioButton7's checked state
        /// tells apart. PatternOrCompination is 1 for case, 2 for combination and 3 for envelope.
        /// </summary>
        private void radioButton7_CheckedChanged(object sender, EventArgs e)
        {
            if (_applyingDesignSnapshotUi)
                return;
            // Envelope mode hides both pickers and returns without recalculating. Loads in that
            // mode do not come from a single case or combination.
            if (_radioEnvelope != null && _radioEnvelope.Checked)
            {
                if (comboBox1 != null)
                    comboBox1.Visible = false;
                if (comboBox2 != null)
                    comboBox2.Visible = false;
                PatternOrCompination = 3;
                return;
            }
            if (radioButton7.Checked)
            {
                comboBox1.Visible = true;
                comboBox2.Visible = false;
                PatternOrCompination = 1;
            }
            else
            {
                comboBox1.Visible = false;
                comboBox2.Visible = true;
                PatternOrCompination = 2;
            }

            // Each step has its own try block, so a failure in one step still lets the others run.
            // CalculateLoads reads the mode again from the radio buttons.
            try { CalculateLoads(); } catch { }
            try { FillInTable(); } catch { }
            try { DrawDiagram(); } catch { }
        }

        /// <summary>
        /// Runs whichever design mode is currently selected for the loaded column.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            RunSelectedDesignMode();
        }

        /// <summary>
        /// Saves only when a column is loaded. The surface frames are rebuilt only after
        /// PersistColumnReinforcement reports success.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            if (selectedAamood == 0) return;
            // If persisting fails, the method returns before AmsDraw runs, so the drawn frames
            // stay in step with the saved data.
            if (!PersistColumnReinforcement())
                return;
            try { AmsDraw.MakeAllSurfaceFrames(); } catch { }
        }

        /// <summary>
        /// Opens the preferences dialog modally. It blocks this form until it is closed.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            var form = new FramPreferencesFrame();
            form.ShowDialog();
        }

        /// <summary>
        /// Keeps a single quick-reinforcement window, found by its Form.Name. An existing one is
        /// brought to the front; otherwise a new one is created with theType 0 and this form as its
        /// Owner.
        /// </summary>
        private void toolStripButton21_Click(object sender, EventArgs e)
        {
            if (selectedAamood != 0)
            {
                bool anyForm = false;
                try
                {
                    // The check goes by the Name property, so the Name must be assigned before
                    // Show for a later click to find the window. Every open form with that name is
                    // brought to the front.
                    for (int i = 0; i < Application.OpenForms.Count; i++)
                    {
                        Form form = Application.OpenForms[i];
                        if (form.Name == "AamoodAutoReinforcement")
                        {
                            form.BringToFront();
                            anyForm = true;
                        }
                    }

                    // Any exception while searching or creating the window is caught and ignored,
                    // so the click then does nothing.
                    if (!anyForm)
                    {
                        var form = new AamoodAutoReinforcement();
                        form.theType = 0;
                        form.Name = "AamoodAutoReinforcement";
                        form.Owner = this;
                        form.Show();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Fills two lookup tables between bar diameters and group indices. DGroup maps a diameter
        /// to a 0-based index, and DR maps a 1-based index back to a diameter.
        /// </summary>
        private void BarsArias()
        {
            // For example, DGroup[25] is 9 and DR[10] is 25, so DR[DGroup[d] + 1] returns d for
            // each listed diameter. Entries not listed keep their default values.
            DGroup[6] = 0;
            DGroup[8] = 1;
            DGroup[10] = 2;
            DGroup[12] = 3;
            DGroup[14] = 4;
            DGroup[16] = 5;
            DGroup[18] = 6;
            DGroup[20] = 7;
            DGroup[22] = 8;
            DGroup[25] = 9;
            DGroup[28] = 10;
            DGroup[32] = 11;

            // DR runs from 1 to 12 in rising diameter order, one step ahead of DGroup.
            DR[1] = 6;
            DR[2] = 8;
            DR[3] = 10;
            DR[4] = 12;
            DR[5] = 14;
            DR[6] = 16;
            DR[7] = 18;
            DR[8] = 20;
            DR[9] = 22;
            DR[10] = 25;
            DR[11] = 28;
            DR[12] = 32;
        }

        /// <summary>
        /// Copies the selected column's stored data into the form's working arrays. Locationd and
        /// Styled are reset from Location and Style, so unsaved choices from an earlier load are
        /// dropped.
        /// </summary>
        public void LoadReinforcement()
        {
            F.AamoodElement[selectedAamood].Locationd = F.AamoodElement[selectedAamood].Location;
            F.AamoodElement[selectedAamood].Styled = F.AamoodElement[selectedAamood].Style;
            int SpanNumberR = F.AamoodElement[selectedAamood].SpanNumber;
            // Per-span arrays are sized SpanNumber + 2, so 1-based spans 1..N can be indexed
            // together with slots 0 and N+1.
            storyOrder = new int[SpanNumberR + 2];
            FrameDeltaX1 = new double[SpanNumberR + 2];
            FrameDeltaY1 = new double[SpanNumberR + 2];
            FrameDeltaX2 = new double[SpanNumberR + 2];
            FrameDeltaY2 = new double[SpanNumberR + 2];
            // Each span uses frame SpanBeams[span, 1] for its end offsets. That frame's second
            // joint gives the height used to find the story.
            for (int SpanR = 1; SpanR <= SpanNumberR; SpanR++)
            {
                int FrameIndexR = F.AamoodElement[selectedAamood].SpanBeams[SpanR, 1];
                FrameDeltaX1[SpanR] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(FrameIndexR);
                FrameDeltaY1[SpanR] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(FrameIndexR);
                FrameDeltaX2[SpanR] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(FrameIndexR);
                FrameDeltaY2[SpanR] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(FrameIndexR);

                // The story is the first one where GetStoryLevel(story-1) < Z <=
                // GetStoryLevel(story). A joint lying exactly on a level counts as the story below
                // it. If no story matches, the value stays 0.
                int JointNumberR = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(FrameIndexR);
                double ZR = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(JointNumberR);
                for (int StoryR = 1; StoryR <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); StoryR++)
                {
                    if (ZR > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(StoryR - 1) & ZR <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(StoryR))
                    {
                        storyOrder[SpanR] = StoryR;
                        break;
                    }
                }
            }
            // This pass, from the top down, replaces every span below N. Each one gets the story
            // one below the span above, and values below 0 become 0. For example, with N = 3 and
            // storyOrder[3] = 5, the result is [2] = 4, [1] = 3 and [0] = 2. Only the top span
            // keeps the story found by elevation.
            for (int SpanR = SpanNumberR - 1; SpanR >= 0; SpanR--)
            {
                storyOrder[SpanR] = storyOrder[SpanR + 1] - 1;
                if (storyOrder[SpanR] < 0) storyOrder[SpanR] = 0;
            }

            var element = F.AamoodElement[selectedAamood];
            // The bar capacity per section is the largest bar count of any span, and never less
            // than 4.
            int maxBarsR = 4;
            for (int SpanR = 1; SpanR <= SpanNumberR; SpanR++)
            {
                int nb = element.BarsNumber[SpanR];
                if (nb > maxBarsR)
                    maxBarsR = nb;
            }

            // Capacity must be ensured before copying, because the loops below write up to these
            // counts.
            EnsureSpanReinforcementCapacity(SpanNumberR);
            EnsureSectionBarCapacity(SpanNumberR, maxBarsR);
            stirrupsNumber = element.stirrupsNumber;
            ReinforcementBarNumberD = element.ReinforcementBarNumberD;
            EnsureStirrupCapacity(stirrupsNumber);
            EnsureDraftBarCapacity(ReinforcementBarNumberD);

            // Bar positions, diameters, material and the BarED value are copied for each bar from
            // 1 to BarsNumber of the span. Slots above that count keep whatever they held before.
            for (int SpanR = 1; SpanR <= SpanNumberR; SpanR++)
            {
                ReinforcementNumber[SpanR] = element.BarsNumber[SpanR];
                ReinforcementDiameter[SpanR] = element.BarsDiameter[SpanR];
                ReinforcementAmount[SpanR] = element.BarsAmount[SpanR];
                ReinforcementDistance[SpanR] = element.BarsDistance[SpanR];
                ReinforcementRatio[SpanR] = element.BarsRatio[SpanR];
                int nbInner = ReinforcementNumber[SpanR];
                for (int BarInSectionR = 1; BarInSectionR <= nbInner; BarInSectionR++)
                {
                    BarXR[SpanR, BarInSectionR] = element.BarXR[SpanR, BarInSectionR];
                    BarYR[SpanR, BarInSectionR] = element.BarYR[SpanR, BarInSectionR];
                    BarDiR[SpanR, BarInSectionR] = element.BarDiR[SpanR, BarInSectionR];
                    BarMaterial[SpanR, BarInSectionR] = element.BarMaterial[SpanR, BarInSectionR];
                    BarED[SpanR, BarInSectionR] = element.BarED[SpanR, BarInSectionR];
                }
                AsawerNumber[SpanR] = element.AsawerNumber[SpanR];
                AsawerDiameter[SpanR] = element.AsawerDiameter[SpanR];

                // Hoop shapes are copied from index 0 through AsawerNumber inclusive, four points
                // each. Slot 0 is therefore copied too, even when the count is 0.
                for (int AsawerR = 0; AsawerR <= AsawerNumber[SpanR]; AsawerR++)
                {
                    for (int PointR = 1; PointR <= 4; PointR++)
                    {
                        AsawerX[SpanR, AsawerR, PointR] = element.AsawerX[SpanR, AsawerR, PointR];
                        AsawerY[SpanR, AsawerR, PointR] = element.AsawerY[SpanR, AsawerR, PointR];
                    }
                }
                AsawerSTop[SpanR] = element.AsawerSTop[SpanR];
                AsawerSMiddle[SpanR] = element.AsawerSMiddle[SpanR];
                AsawerSBottom[SpanR] = element.AsawerSBottom[SpanR];
                AsawerDisTop[SpanR] = element.AsawerDisTop[SpanR];
                AsawerDisMiddle[SpanR] = element.AsawerDisMiddle[SpanR];
                AsawerDisBottom[SpanR] = element.AsawerDisBottom[SpanR];
            }

            // Stirrups and drafting bars are numbered across the whole column, not per span. Each
            // one copies only its own number of points.
            for (int i = 1; i <= stirrupsNumber; i++)
            {
                stirrupDiameter[i] = element.stirrupDiameter[i];
                stirrupInSpan[i] = element.stirrupInSpan[i];
                stirrupPointNumbers[i] = element.stirrupPointNumbers[i];
                for (int j = 1; j <= stirrupPointNumbers[i]; j++)
                {
                    stirrupPointXR[i, j] = element.stirrupPointXR[i, j];
                    stirrupPointYR[i, j] = element.stirrupPointYR[i, j];
                    stirrupPointZR[i, j] = element.stirrupPointZR[i, j];
                }
            }

            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                ReinforcementDiameterD[i] = element.ReinforcementDiameterD[i];
                ReinforcementKindD[i] = element.ReinforcementKindD[i];
                ReinforcementInGroupD[i] = element.ReinforcementInGroupD[i];
                ReinforcementPointNumbersD[i] = element.ReinforcementPointNumbersD[i];
                // The hidden and selected flags for drafting bars are cleared on every load, so a
                // newly loaded column starts fully visible with nothing selected.
                ReinforcementHiddenD[i] = 0;
                if (ReinforcementSelectedD != null && i < ReinforcementSelectedD.Length)
                    ReinforcementSelectedD[i] = 0;
                int pointNumbers = ReinforcementPointNumbersD[i];
                for (int j = 1; j <= pointNumbers; j++)
                {
                    ReinforcementPointXRD[i, j] = element.ReinforcementPointXRD[i, j];
                    ReinforcementPointYRD[i, j] = element.ReinforcementPointYRD[i, j];
                    ReinforcementPointZRD[i, j] = element.ReinforcementPointZRD[i, j];
                }
            }

            // Totals are computed after all arrays are filled. Any saved design snapshot is pushed
            // to the UI last, so it can overwrite values shown earlier.
            GetAllAmountsAll();
            RestoreLastDesignSnapshotFromAamood();
            if (HasLastDesignSnapshot)
                ApplyLastDesignSnapshotToUi();
        }

        /// <summary>
        /// Commits the form's working arrays back to the selected column element and to the model's
        /// frames. It is the opposite of LoadReinforcement. Nothing is written when no column is
        /// selected or the column has no spans.
        /// </summary>
        public void SetReinforcement()
        {
            if (selectedAamood == 0) return;
            AamoodElements element = F.AamoodElement[selectedAamood];
            int spanCount = element.SpanNumber;
            if (spanCount < 1) return;

            // The offsets are written only if the delta arrays cover index spanCount. Each frame
            // is committed right after its four offsets are set.
            if (FrameDeltaX1 != null && FrameDeltaY1 != null && FrameDeltaX2 != null && FrameDeltaY2 != null
                && FrameDeltaX1.Length > spanCount)
            {
                for (int span = 1; span <= spanCount; span++)
                {
                    int frameIndex = element.SpanBeams[span, 1];
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX1(frameIndex, FrameDeltaX1[span]);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY1(frameIndex, FrameDeltaY1[span]);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX2(frameIndex, FrameDeltaX2[span]);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY2(frameIndex, FrameDeltaY2[span]);
                    MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frameIndex);
                }
            }

            // The bar data is skipped entirely if any per-span summary array is missing. Capacity
            // is ensured with the same minimum of 4 bars that LoadReinforcement uses.
            if (ReinforcementNumber != null && ReinforcementDiameter != null && ReinforcementAmount != null
                && ReinforcementDistance != null && ReinforcementRatio != null)
            {
                int maxBars = 4;
                for (int s = 1; s <= spanCount && s < ReinforcementNumber.Length; s++)
                    if (ReinforcementNumber[s] > maxBars) maxBars = ReinforcementNumber[s];
                EnsureSectionBarCapacity(spanCount, maxBars);

                for (int SpanR = 1; SpanR <= spanCount && SpanR < ReinforcementNumber.Length; SpanR++)
                {
                    element.BarsNumber[SpanR] = ReinforcementNumber[SpanR];
                    element.BarsDiameter[SpanR] = ReinforcementDiameter[SpanR];
                    // BarsDiameterC gets the same diameter as BarsDiameter. After a commit the two
                    // always match.
                    element.BarsDiameterC[SpanR] = ReinforcementDiameter[SpanR];
                    element.BarsAmount[SpanR] = ReinforcementAmount[SpanR];
                    element.BarsDistance[SpanR] = ReinforcementDistance[SpanR];
                    element.BarsRatio[SpanR] = ReinforcementRatio[SpanR];
                    int nb = ReinforcementNumber[SpanR];
                    // Without bar coordinates, the summary values for the span are still
                    // committed, but the per-bar arrays on the element keep their old contents.
                    if (BarXR == null)
                        continue;

                    for (int BarInSectionR = 1; BarInSectionR <= nb; BarInSectionR++)
                    {
                        element.BarXR[SpanR, BarInSectionR] = BarXR[SpanR, BarInSectionR];
                        element.BarYR[SpanR, BarInSectionR] = BarYR[SpanR, BarInSectionR];
                        element.BarDiR[SpanR, BarInSectionR] = BarDiR[SpanR, BarInSectionR];
                        element.BarMaterial[SpanR, BarInSectionR] = BarMaterial[SpanR, BarInSectionR];
                        element.BarED[SpanR, BarInSectionR] = BarED[SpanR, BarInSectionR];
                    }
                }
            }

            // Spans outside the AsawerNumber array are skipped, and a null AsawerX or AsawerY
            // leaves the stored hoop shapes as they were.
            EnsureSpanReinforcementCapacity(spanCount);
            for (int SpanR = 1; SpanR <= spanCount; SpanR++)
            {
                if (AsawerNumber == null || SpanR >= AsawerNumber.Length)
                    continue;

                element.AsawerNumber[SpanR] = AsawerNumber[SpanR];
                element.AsawerDiameter[SpanR] = AsawerDiameter[SpanR];
                int cnt = AsawerNumber[SpanR];
                if (AsawerX != null && AsawerY != null)
                {
                    for (int AsawerR = 0; AsawerR <= cnt; AsawerR++)
                    {
                        for (int PointR = 1; PointR <= 4; PointR++)
                        {
                            element.AsawerX[SpanR, AsawerR, PointR] = AsawerX[SpanR, AsawerR, PointR];
                            element.AsawerY[SpanR, AsawerR, PointR] = AsawerY[SpanR, AsawerR, PointR];
                        }
                    }
                }
                element.AsawerSTop[SpanR] = AsawerSTop[SpanR];
                element.AsawerSMiddle[SpanR] = AsawerSMiddle[SpanR];
                element.AsawerSBottom[SpanR] = AsawerSBottom[SpanR];
                element.AsawerDisTop[SpanR] = AsawerDisTop[SpanR];
                element.AsawerDisMiddle[SpanR] = AsawerDisMiddle[SpanR];
                element.AsawerDisBottom[SpanR] = AsawerDisBottom[SpanR];
            }

            // The working location and overlap style become the stored values only here.
            element.Location = element.Locationd;
            element.Style = element.Styled;

            // The count is written even when the copy is skipped. A stirrupsNumber of 0 therefore
            // clears the stored stirrups, while their old points stay in the arrays.
            if (stirrupsNumber > 0 && stirrupDiameter != null && stirrupPointZR != null)
            {
                EnsureStirrupCapacity(stirrupsNumber);
                for (int i = 1; i <= stirrupsNumber; i++)
                {
                    element.stirrupDiameter[i] = stirrupDiameter[i];
                    element.stirrupInSpan[i] = stirrupInSpan[i];
                    element.stirrupPointNumbers[i] = stirrupPointNumbers[i];
                    int pointCount = stirrupPointNumbers[i];
                    for (int j = 1; j <= pointCount; j++)
                    {
                        element.stirrupPointXR[i, j] = stirrupPointXR[i, j];
                        element.stirrupPointYR[i, j] = stirrupPointYR[i, j];
                        element.stirrupPointZR[i, j] = stirrupPointZR[i, j];
                    }
                }
            }
            // This count tells LoadReinforcement how many stirrups to read back.
            element.stirrupsNumber = stirrupsNumber;

            // The drafting bars follow the same rule: when the count is 0, only the count is
            // written.
            if (ReinforcementBarNumberD > 0 && ReinforcementDiameterD != null && ReinforcementPointZRD != null)
            {
                EnsureDraftBarCapacity(ReinforcementBarNumberD);
                for (int i = 1; i <= ReinforcementBarNumberD; i++)
                {
                    element.ReinforcementDiameterD[i] = ReinforcementDiameterD[i];
                    element.ReinforcementKindD[i] = ReinforcementKindD[i];
                    element.ReinforcementInGroupD[i] = ReinforcementInGroupD[i];
                    element.ReinforcementPointNumbersD[i] = ReinforcementPointNumbersD[i];
                    int pointCount = ReinforcementPointNumbersD[i];
                    for (int j = 1; j <= pointCount; j++)
                    {
                        element.ReinforcementPointXRD[i, j] = ReinforcementPointXRD[i, j];
                        element.ReinforcementPointYRD[i, j] = ReinforcementPointYRD[i, j];
                        element.ReinforcementPointZRD[i, j] = ReinforcementPointZRD[i, j];
                    }
                }
            }
            // This stored count limits how many drafting bars LoadReinforcement copies back.
            element.ReinforcementBarNumberD = ReinforcementBarNumberD;
        }

        /// <summary>
        /// Works out the active load source and asks ColumnDesignEngine to fill in the loads. The
        /// picker indexes are read even when hidden, and can be -1 if a picker is empty.
        /// </summary>
        private void CalculateLoads()
        {
            // These are 0-based picker indexes. They match load case and combination numbers minus
            // one, as the pickers are filled in ColumnDesignerForm_Load.
            SelectedLoadPattern = comboBox1.SelectedIndex;
            SelectedLoadCompination = comboBox2.SelectedIndex;
            if (IsEnvelopeModeSelected)
                PatternOrCompination = 3;
            else
                PatternOrCompination = radioButton7.Checked ? 1 : 2;
            // The note is applied with true in combination and envelope modes, and with false in
            // case mode. It runs before the envelope early return, so it is applied in every mode.
            AnalysisModel.TcColumnNoteApply(this, PatternOrCompination != 1);

            // In envelope mode the engine is not called, and the previous load fields stay as they
            // were.
            if (PatternOrCompination == 3)
                return; // غلاف TC-Column: الحمولات من جدول الغلاف فقط
            ColumnDesignEngine.CalculateLoads(this);
        }

        /// <summary>
        /// Takes a ForColumnDesigner result and assigns its forces, moments, shears and section
        /// data to the form's fields. A null result returns at once and leaves all earlier values
        /// in place.
        /// </summary>
        internal void ApplyLoadCalculationResults(ForColumnDesigner callit)
        {
            if (callit == null)
                return;
            // The fields come in UP/DN pairs for the two ends of the member, together with axial
            // force, span length and section size. FillInTable and DrawDiagram show these values.
            AxialForce = callit.AxialForce;
            AxialForceUP = callit.AxialForceUP;
            AxialForceDN = callit.AxialForceDN;
            M3UP = callit.M3UP;
            M3DN = callit.M3DN;
            M2UP = callit.M2UP;
            M2DN = callit.M2DN;
            V2UP = callit.V2UP;
            V2DN = callit.V2DN;
            V3UP = callit.V3UP;
            V3DN = callit.V3DN;
            U2UP = callit.U2UP;
            U2DN = callit.U2DN;
            U3UP = callit.U3UP;
            U3DN = callit.U3DN;
            SpanLength = callit.SpanLength;
            SpanSec = callit.SpanSec;
            WidthSec = callit.WidthSec;
            HeightSec = callit.HeightSec;
        }
    }

}
