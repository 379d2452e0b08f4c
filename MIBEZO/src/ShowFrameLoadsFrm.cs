/*
 * Lets the user pick a load pattern and a load type, then writes that choice into the static Frame
 * and Joint display flags and redraws the views. On load the form fills the pattern list from
 * Loads and restores the last pattern, checkboxes and load type from global state. It then calls
 * UpdateApplyEnabled, which chains into LoadTypeChanged and SetOkApplyEnabled so every enable
 * state is recomputed from the current selection. OK and Apply stay enabled only while the
 * selected pattern has a nonzero load of the chosen kind, found by scanning the model through
 * StructuralModelAnalysisBridge. OK applies and closes; Apply applies and keeps the form open.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ShowFrameLoadsFrm : Form
    {
        public ShowFrameLoadsFrm()
        {
            InitializeComponent();
            // Wired here rather than in the designer, so the designer's initial Checked = true on
            // checkBox1 does not trigger it.
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
        }

        /// <summary>
        /// True only while LoadTypeChanged clears checkBox1 itself, so checkBox1_CheckedChanged
        /// skips its recompute; LoadTypeChanged calls SetOkApplyEnabled once afterwards anyway.
        /// </summary>
        private bool _syncing;

        private void ShowFrameLoadsFrm_Load(object sender, EventArgs e)
        {
            // Language 1 and language 2 replace the designer's English captions; any other value
            // keeps them.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "إظهار حمولات الإطار";
                button1.Text = "إدخال";
                button2.Text = "إغلاق";
                button3.Text = "تطبيق";
                label1.Text = "نمط الحمولة";
                groupBoxLoadType.Text = "نوع الحمولة";
                radioSpanForces.Text = "حمولة مجاز مطبقة مباشرة على الإطار (قوى)";
                radioSpanMoments.Text = "حمولة مجاز مطبقة مباشرة على الإطار (عزوم)";
                radioTributaryForces.Text = "كل الحمولات الرافدة للإطار (قوى)";
                radioTributaryMoments.Text = "كل الحمولات الرافدة للإطار (عزوم)";
                radioTemperature.Text = "قيم الحرارة";
                radioOpenWind.Text = "حمولات الرياح على المنشآت المفتوحة";
                checkBox1.Text = "تضمين حمولات العقد";
                checkBox2.Text = "إظهار قيم الحمولات";
            }
            if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Показать нагрузки на стержни";
                button1.Text = "ОК";
                button2.Text = "Закрыть";
                button3.Text = "Применить";
                label1.Text = "Шаблон нагрузки";
                groupBoxLoadType.Text = "Тип нагрузки";
                radioSpanForces.Text = "Нагрузка пролёта, приложенная к стержню (Силы)";
                radioSpanMoments.Text = "Нагрузка пролёта, приложенная к стержню (Моменты)";
                radioTributaryForces.Text = "Вся нагрузка, собираемая стержнем (Силы)";
                radioTributaryMoments.Text = "Вся нагрузка, собираемая стержнем (Моменты)";
                radioTemperature.Text = "Температурные значения";
                radioOpenWind.Text = "Ветровые нагрузки на открытые конструкции";
                checkBox1.Text = "Включить нагрузки узлов";
                checkBox2.Text = "Показать значения нагрузок";
            }

            // One item per pattern, added in pattern order from 1 to Loads.Number.
            for (int i = 1; i <= Loads.Number; i++)
                comboBox1.Items.Add(LoadsStoreAccess.EnsureLoadPattern(i).Name);

            // With no patterns nothing is selected, so UpdateApplyEnabled disables both
            // checkboxes, OK and Apply, and the saved display settings are not restored.
            if (comboBox1.Items.Count == 0)
            {
                UpdateApplyEnabled();
                return;
            }

            // A stored index outside the list, e.g. 5 when only 3 patterns exist, falls back to
            // the first pattern.
            int idx = Myglobals.SelectedLoadPatterntoShow;
            if (idx < 0 || idx >= comboBox1.Items.Count) idx = 0;
            // This raises comboBox1_SelectedIndexChanged before the checkboxes and radio buttons
            // are restored below, so the final UpdateApplyEnabled call is still needed to
            // recompute with the restored state.
            comboBox1.SelectedIndex = idx;

            // When frame loads are currently shown, the joint box mirrors Joint.ShowPower;
            // otherwise it defaults to checked. Example: Frame.ShowPower 1 with Joint.ShowPower 0
            // gives unchecked; Frame.ShowPower 0 gives checked.
            checkBox1.Checked = Frame.ShowPower == 1 ? Joint.ShowPower != 0 : true;
            // Values are shown if frame values were on, or if joint loads were shown with their
            // values on.
            checkBox2.Checked = (Frame.ShowPowerValue == 1 || (Joint.ShowPower != 0 && Joint.ShowPowerValue == 1));

            // Mode 1 selects moments and 4 temperature, matching SelectedLoadDisplayMode; any
            // other stored mode falls back to span forces.
            switch (Frame.LoadDisplayMode)
            {
                case 1: radioSpanMoments.Checked = true; break;
                case 4: radioTemperature.Checked = true; break;
                default: radioSpanForces.Checked = true; break;
            }

            UpdateApplyEnabled();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ApplyLoadDisplay();
            Close();
        }

        private void button2_Click(object sender, EventArgs e) => Close();

        private void button3_Click(object sender, EventArgs e) => ApplyLoadDisplay();

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateApplyEnabled();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (_syncing)
                return;
            SetOkApplyEnabled();
        }

        private void LoadTypeChanged(object sender, EventArgs e)
        {
            // Joint loads only combine with the span force and moment views; for temperature the
            // joint box is disabled and cleared. Each radio switch fires this twice, once for the
            // button losing its check and once for the one gaining it, which is harmless because
            // only the current state is read.
            bool needsJointLoads = radioSpanForces.Checked || radioSpanMoments.Checked;
            bool hasPattern = comboBox1.SelectedIndex >= 0 && comboBox1.Items.Count > 0;
            checkBox1.Enabled = needsJointLoads && hasPattern;
            if (!needsJointLoads && checkBox1.Checked)
            {
                _syncing = true;
                checkBox1.Checked = false;
                _syncing = false;
            }
            SetOkApplyEnabled();
        }

        private void UpdateApplyEnabled()
        {
            // Also called with null arguments from UpdateApplyEnabled, so it must not use sender.
            bool ok = comboBox1.SelectedIndex >= 0 && comboBox1.Items.Count > 0;
            checkBox2.Enabled = ok;
            LoadTypeChanged(null, null);
        }

        private void SetOkApplyEnabled()
        {
            // Both buttons follow the same test, so Apply can never run where OK could not.
            bool hasLoads = comboBox1.SelectedIndex >= 0
                && comboBox1.Items.Count > 0
                && SelectedPatternHasDisplayableLoad();
            button1.Enabled = hasLoads;
            button3.Enabled = hasLoads;
        }

        private bool SelectedPatternHasDisplayableLoad()
        {
            int p = comboBox1.SelectedIndex;
            if (p < 0)
                return false;
            // Joint loads count only when the box is checked: a pattern with only joint forces
            // enables OK for span forces with the box on, but not with it off.
            if (radioSpanForces.Checked)
                return HasSpanLoad(p, false) || (checkBox1.Checked && HasJointComponent(p, false));
            if (radioSpanMoments.Checked)
                return HasSpanLoad(p, true) || (checkBox1.Checked && HasJointComponent(p, true));
            if (radioTemperature.Checked)
                return HasTemperatureLoad(p);
            return false;
        }

        /// <summary>
        /// Walks each frame's point (P) and distributed (D) load records, both 1-based, returning
        /// on the first record of the pattern whose kind matches and whose value is nonzero. Type 2
        /// counts as a moment and every other type as a force. A distributed record qualifies if
        /// its uniform value or any of its four values is nonzero.
        /// </summary>
        private static bool HasSpanLoad(int pattern, bool wantMoment)
        {
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                int nP = StructuralModelAnalysisBridge.GetFrameLoadPNumber(i);
                for (int r = 1; r <= nP; r++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, r) != pattern)
                        continue;
                    bool isMoment = StructuralModelAnalysisBridge.GetFrameLoadPType(i, r) == 2;
                    if (isMoment != wantMoment)
                        continue;
                    if (StructuralModelAnalysisBridge.GetFrameLoadPValue(i, r) != 0)
                        return true;
                }
                int nD = StructuralModelAnalysisBridge.GetFrameLoadDNumber(i);
                for (int r = 1; r <= nD; r++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, r) != pattern)
                        continue;
                    bool isMoment = StructuralModelAnalysisBridge.GetFrameLoadDType(i, r) == 2;
                    if (isMoment != wantMoment)
                        continue;
                    if (StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, r) != 0
                        || StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, r) != 0
                        || StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, r) != 0
                        || StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, r) != 0
                        || StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, r) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joint loads have no record list; the three force or three moment components are read
        /// directly per joint and pattern, and any nonzero component is enough.
        /// </summary>
        private static bool HasJointComponent(int pattern, bool wantMoment)
        {
            int jointCount = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= jointCount; i++)
            {
                if (!wantMoment)
                {
                    if (StructuralModelAnalysisBridge.GetPowerX(i, pattern) != 0
                        || StructuralModelAnalysisBridge.GetPowerY(i, pattern) != 0
                        || StructuralModelAnalysisBridge.GetPowerZ(i, pattern) != 0)
                        return true;
                }
                else
                {
                    if (StructuralModelAnalysisBridge.GetMomentXx(i, pattern) != 0
                        || StructuralModelAnalysisBridge.GetMomentYy(i, pattern) != 0
                        || StructuralModelAnalysisBridge.GetMomentZz(i, pattern) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the uniform temperature value of each record is tested.
        /// </summary>
        private static bool HasTemperatureLoad(int pattern)
        {
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                int nT = StructuralModelAnalysisBridge.GetFrameLoadTNumber(i);
                for (int r = 1; r <= nT; r++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadTPattern(i, r) != pattern)
                        continue;
                    if (StructuralModelAnalysisBridge.GetFrameLoadTUniform(i, r) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Repeats the enable checks because it is the shared body of OK and Apply. The selected
        /// pattern is stored before the analysis is prepared, and shell load display is switched
        /// off so only frame (and optionally joint) loads are drawn.
        /// </summary>
        private void ApplyLoadDisplay()
        {
            if (comboBox1.SelectedIndex < 0)
                return;
            if (!SelectedPatternHasDisplayableLoad())
                return;

            Myglobals.SelectedLoadPatterntoShow = comboBox1.SelectedIndex;
            StructuralModelAnalysisBridge.EnsureAnalysisReady();

            StructuralModelAnalysisBridge.SetShellShowPower(0);

            Frame.ShowPower = 1;
            Frame.ShowPowerValue = checkBox2.Checked ? 1 : 0;
            Frame.LoadDisplayMode = SelectedLoadDisplayMode();

            // Joint values follow the frame values flag so both draw numbers together; otherwise
            // joint loads are hidden.
            if (checkBox1.Checked && Frame.WantsSpanMechanicalLoads)
            {
                Joint.ShowPower = 1;
                Joint.ShowPowerValue = Frame.ShowPowerValue;
            }
            else
                Joint.ShowPower = 0;

            DocumentViewService.CommitLoadDisplayStateToFocusedSession();
            DocumentViewService.RedrawActiveViewsForLoadDisplay();

            // Without document views, the plan, elevation and 3D views are refreshed through
            // DROWcls instead; any exception there is ignored and the apply still counts as done.
            if (!DocumentViewService.DocumentViewsEnabled)
            {
                try
                {
                    DROWcls t = new DROWcls();
                    t.RenamePlan();
                    t.RenameElevation();
                    t.Rename3D();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The inverse of the switch in ShowFrameLoadsFrm_Load: moments give 1, temperature 4, and
        /// span forces 0.
        /// </summary>
        private int SelectedLoadDisplayMode()
        {
            if (radioSpanMoments.Checked)
                return 1;
            if (radioTemperature.Checked)
                return 4;
            return 0;
        }
    }
}
