/*
 * Lets the user review, add, modify and delete load cases on a working copy before committing it.
 * The Load handler copies every stored load case into the form's 1-based parallel arrays. It fills
 * two list boxes side by side, names in listBox6 and type labels in listBox5, kept aligned row for
 * row. Delete changes only these arrays and lists. Ok writes the arrays back to the store,
 * renumbers modal and response-spectrum ordinals and marks the file as changed, while Cancel
 * closes without writing anything back. When Myglobals.IfAnalysis is 1, the add, copy, delete and
 * Ok buttons are disabled, so nothing is committed.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class DefineLoadCasesPropertiesForm : Form
    {
        /// <summary>
        /// Working copies of each load case's properties, one slot per case at indices 1 to Number.
        /// Index 0 is never used by the loops here, so the 100-slot arrays hold at most 99 cases.
        /// </summary>
        public string[] Loadd = new string[100];
        public int[] Typed = new int[100];
        public string[] AnyLoadPattern = new string[100];
        public string[] CaseAType = new string[100];
        public string[] EqCombination = new string[100];
        public int[] EqCombinationD = new int[100];
        /// <summary>
        /// Per-direction response-spectrum data, indexed from 0 in the second dimension (entry j-1
        /// for j = 1..DofNo), so DofNo cannot exceed 6.
        /// </summary>
        public string[,] DOF = new string[100, 6];
        public string[,] Spectrum = new string[100, 6];
        public double[,] Scale = new double[100, 6];
        public double[,] AngleDeg = new double[100, 6];
        public double[] RsEccentricityRatio = new double[100];
        public int[] RsIncludeRigid = new int[100];
        public double[] RsRigidF1 = new double[100];
        public double[] RsRigidF2 = new double[100];
        public int[] RsPeriodicRigid = new int[100];
        public double[] RsDurationTd = new double[100];
        public int[] DofNo = new int[100];
        public int[] ModalCase = new int[100];
        public int[] ModMax = new int[100];
        public int[] ModMin = new int[100];
        public int[] ModMethod = new int[100];
        public double[] FrequencyShiftHz = new double[100];
        public double[] CutoffFrequencyHz = new double[100];
        public double[] ModalConvergenceTol = new double[100];
        public int[] AllowAutoFrequencyShift = new int[100];
        public int[] LoadsAppliedN = new int[100];
        /// <summary>
        /// Per-applied-load data, indexed from 1 in the second dimension up to LoadsAppliedN, so a
        /// case can carry at most 20 applied loads.
        /// </summary>
        public int[,] LoadType = new int[100, 21];
        public int[,] LoadName = new int[100, 21];
        public int[,] StaticCorrection = new int[100, 21];
        public double[,] TargetMassParRatio = new double[100, 21];
        public int[,] MaximumCycles = new int[100, 21];
        public int[] UsePDelta = new int[100];
        /// <summary>
        /// Snapshot of each combination's load names, with rows 1..LoadsCombination.Number and
        /// columns 1..NumberRow (at most 100). It is built only when IfAnalysis is 0, so it stays
        /// null in analysis mode, where the Ok and Delete buttons that read it are disabled.
        /// </summary>
        public string[,] LoadsCombinationLoadName;
        /// <summary>
        /// Number is the working case count; Delete lowers it, and only Ok writes it to
        /// LoadsCase.Number.
        /// </summary>
        public int Number, NumberAnalysis;
        public DefineLoadCasesPropertiesForm()
        {
            this.InitializeComponent();
        }
        private void DefineLoadCasesPropertiesForm_Load(object sender, EventArgs e)
        {
            // Replaces the designer's English captions with Arabic when TheLanguage is 1 or
            // Russian when it is 2; any other value keeps English.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "تعريف خصائص حالات التحميل";
                this.groupBox3.Text = "الحمولات";
                this.label6.Text = "اسم الحمولة";
                this.label5.Text = "نوع الحمولة";
                this.groupBox4.Text = "انقر من أجل";
                this.button7.Text = "إضافة حالة تحميل جديدة";
                this.button8.Text = "تعديل حالة التحميل";
                this.button10.Text = "حذف حالة التحميل";
                this.button9.Text = "إضافة نسخة من حالة التحميل";
                this.button12.Text = "موافق";
                this.button11.Text = "إلغاء";
            }
            if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Определение свойств вариантов нагружения";
                this.groupBox3.Text = "Нагрузки";
                this.label6.Text = "Имя нагрузки";
                this.label5.Text = "Тип нагрузки";
                this.groupBox4.Text = "Нажмите для";
                this.button7.Text = "Добавить новый вариант нагружения";
                this.button8.Text = "Изменить вариант нагружения";
                this.button10.Text = "Удалить вариант нагружения";
                this.button9.Text = "Добавить копию варианта нагружения";
                this.button12.Text = "ОК";
                this.button11.Text = "Отмена";
            }
            // The combination names are snapshotted so CheckIfAssigned can test a deletion against
            // them and Ok can write them back.
            if (Myglobals.IfAnalysis == 0)
            {
                LoadsCombinationLoadName = new string[LoadsCombination.Number + 1, 101];
                for (int i = 1; i <= LoadsCombination.Number; i++)
                {
                    for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCombination(i).NumberRow; j++)
                    {
                        LoadsCombinationLoadName[i, j] = LoadsStoreAccess.EnsureLoadCombination(i).LoadName[j];
                    }
                }
            }
            // Load and Modify treat LoadsCase.Selected as a 1-based case index.
            LoadsCase.Selected = 1;
            Number = LoadsCase.Number;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                Loadd[i] = LoadsStoreAccess.EnsureLoadCase(i).Name;
                Typed[i] = LoadsStoreAccess.EnsureLoadCase(i).Type;
                AnyLoadPattern[i] = LoadsStoreAccess.EnsureLoadCase(i).AnyLoadPattern;
                CaseAType[i] = LoadsStoreAccess.EnsureLoadCase(i).CaseAType;
                EqCombination[i] = LoadsStoreAccess.EnsureLoadCase(i).EqCombination;
                EqCombinationD[i] = LoadsStoreAccess.EnsureLoadCase(i).EqCombinationD;
                ModalCase[i] = LoadsStoreAccess.EnsureLoadCase(i).ModalCase;
                DofNo[i] = LoadsStoreAccess.EnsureLoadCase(i).DofNo;
                for (int j = 1; j <= DofNo[i]; j++)
                {
                    DOF[i, j - 1] = LoadsStoreAccess.EnsureLoadCase(i).DOF[j - 1];
                    this.Spectrum[i, j - 1] = LoadsStoreAccess.EnsureLoadCase(i).Spectrum[j - 1];
                    Scale[i, j - 1] = LoadsStoreAccess.EnsureLoadCase(i).Scale[j - 1];
                    AngleDeg[i, j - 1] = LoadsStoreAccess.EnsureLoadCase(i).AngleDeg[j - 1];
                }
                RsEccentricityRatio[i] = LoadsStoreAccess.EnsureLoadCase(i).RsEccentricityRatio;
                RsIncludeRigid[i] = LoadsStoreAccess.EnsureLoadCase(i).RsIncludeRigid;
                RsRigidF1[i] = LoadsStoreAccess.EnsureLoadCase(i).RsRigidF1;
                RsRigidF2[i] = LoadsStoreAccess.EnsureLoadCase(i).RsRigidF2;
                RsPeriodicRigid[i] = LoadsStoreAccess.EnsureLoadCase(i).RsPeriodicRigid;
                RsDurationTd[i] = LoadsStoreAccess.EnsureLoadCase(i).RsDurationTd;
                ModMax[i] = LoadsStoreAccess.EnsureLoadCase(i).ModMax;
                ModMin[i] = LoadsStoreAccess.EnsureLoadCase(i).ModMin;
                ModMethod[i] = LoadsStoreAccess.EnsureLoadCase(i).ModMethod;
                FrequencyShiftHz[i] = LoadsStoreAccess.EnsureLoadCase(i).FrequencyShiftHz;
                CutoffFrequencyHz[i] = LoadsStoreAccess.EnsureLoadCase(i).CutoffFrequencyHz;
                // A non-positive stored tolerance is replaced by 1e-9. UsePDelta below is
                // collapsed to 0 or 1, so any nonzero value counts as on.
                ModalConvergenceTol[i] = LoadsStoreAccess.EnsureLoadCase(i).ModalConvergenceTol > 0
                    ? LoadsStoreAccess.EnsureLoadCase(i).ModalConvergenceTol : 1e-9;
                AllowAutoFrequencyShift[i] = LoadsStoreAccess.EnsureLoadCase(i).AllowAutoFrequencyShift;
                UsePDelta[i] = LoadsStoreAccess.EnsureLoadCase(i).UsePDelta == 0 ? 0 : 1;
                LoadsAppliedN[i] = LoadsStoreAccess.EnsureLoadCase(i).LoadsAppliedN;
                for (int j = 1; j <= LoadsAppliedN[i]; j++)
                {
                    LoadType[i, j] = LoadsStoreAccess.EnsureLoadCase(i).LoadType[j];
                    LoadName[i, j] = LoadsStoreAccess.EnsureLoadCase(i).LoadName[j];
                    StaticCorrection[i, j] = LoadsStoreAccess.EnsureLoadCase(i).StaticCorrection[j];
                    TargetMassParRatio[i, j] = LoadsStoreAccess.EnsureLoadCase(i).TargetMassParRatio[j];
                    MaximumCycles[i, j] = LoadsStoreAccess.EnsureLoadCase(i).MaximumCycles[j];
                }
                // Both lists get one row per case in store order, so row k in either list is case
                // k+1 in the arrays.
                this.listBox6.Items.Add(LoadsStoreAccess.EnsureLoadCase(i).Name);
                this.listBox5.Items.Add(CaseListLabel(i));
            }
            // Preselect the first row only when cases exist; SetSelected on an empty list would
            // throw.
            if (Number > 0) this.listBox6.SetSelected(0, true);
            if (Number > 0) this.listBox5.SetSelected(0, true);
            // In analysis mode only Modify and Cancel stay usable.
            if (Myglobals.IfAnalysis == 1)
            {
                this.button7.Enabled = false;
                this.button10.Enabled = false;
                this.button9.Enabled = false;
                this.button12.Enabled = false;
            }
        }
        /// <summary>
        /// Commits the working copy: the count first, then every field of cases 1..Number, using
        /// the same index layout the Load handler read them with.
        /// </summary>
        private void button12_Click(object sender, EventArgs e)
        {
            LoadsCase.Number = Number;
            for (int j = 1; j <= Number; j++)
            {
                LoadsStoreAccess.EnsureLoadCase(j).Name = Loadd[j];
                LoadsStoreAccess.EnsureLoadCase(j).Type = Typed[j];
                LoadsStoreAccess.EnsureLoadCase(j).AnyLoadPattern = AnyLoadPattern[j];
                LoadsStoreAccess.EnsureLoadCase(j).CaseAType = CaseAType[j];
                LoadsStoreAccess.EnsureLoadCase(j).ModMax = ModMax[j];
                LoadsStoreAccess.EnsureLoadCase(j).ModMin = ModMin[j];
                LoadsStoreAccess.EnsureLoadCase(j).ModMethod = ModMethod[j];
                LoadsStoreAccess.EnsureLoadCase(j).FrequencyShiftHz = FrequencyShiftHz[j];
                LoadsStoreAccess.EnsureLoadCase(j).CutoffFrequencyHz = CutoffFrequencyHz[j];
                // The 1e-9 floor and the 0/1 normalization are applied again, covering values
                // changed while the form was open.
                LoadsStoreAccess.EnsureLoadCase(j).ModalConvergenceTol = ModalConvergenceTol[j] > 0 ? ModalConvergenceTol[j] : 1e-9;
                LoadsStoreAccess.EnsureLoadCase(j).AllowAutoFrequencyShift = AllowAutoFrequencyShift[j];
                LoadsStoreAccess.EnsureLoadCase(j).UsePDelta = UsePDelta[j] == 0 ? 0 : 1;
                LoadsStoreAccess.EnsureLoadCase(j).LoadsAppliedN = LoadsAppliedN[j];
                for (int i = 1; i <= LoadsAppliedN[j]; i++)
                {
                    LoadsStoreAccess.EnsureLoadCase(j).LoadType[i] = LoadType[j, i];
                    LoadsStoreAccess.EnsureLoadCase(j).LoadName[i] = LoadName[j, i];
                    LoadsStoreAccess.EnsureLoadCase(j).StaticCorrection[i] = StaticCorrection[j, i];
                    LoadsStoreAccess.EnsureLoadCase(j).TargetMassParRatio[i] = TargetMassParRatio[j, i];
                    LoadsStoreAccess.EnsureLoadCase(j).MaximumCycles[i] = MaximumCycles[j, i];
                }
                LoadsStoreAccess.EnsureLoadCase(j).EqCombination = EqCombination[j];
                LoadsStoreAccess.EnsureLoadCase(j).EqCombinationD = EqCombinationD[j];
                LoadsStoreAccess.EnsureLoadCase(j).DofNo = DofNo[j];
                LoadsStoreAccess.EnsureLoadCase(j).ModalCase = ModalCase[j];
                for (int i = 1; i <= DofNo[j]; i++)
                {
                    LoadsStoreAccess.EnsureLoadCase(j).DOF[i - 1] = DOF[j, i - 1];
                    LoadsStoreAccess.EnsureLoadCase(j).Spectrum[i - 1] = this.Spectrum[j, i - 1];
                    LoadsStoreAccess.EnsureLoadCase(j).Scale[i - 1] = Scale[j, i - 1];
                    LoadsStoreAccess.EnsureLoadCase(j).AngleDeg[i - 1] = AngleDeg[j, i - 1];
                }
                LoadsStoreAccess.EnsureLoadCase(j).RsEccentricityRatio = RsEccentricityRatio[j];
                LoadsStoreAccess.EnsureLoadCase(j).RsIncludeRigid = RsIncludeRigid[j];
                LoadsStoreAccess.EnsureLoadCase(j).RsRigidF1 = RsRigidF1[j];
                LoadsStoreAccess.EnsureLoadCase(j).RsRigidF2 = RsRigidF2[j];
                LoadsStoreAccess.EnsureLoadCase(j).RsPeriodicRigid = RsPeriodicRigid[j];
                LoadsStoreAccess.EnsureLoadCase(j).RsDurationTd = RsDurationTd[j];
            }
            // Arranging and ordinal numbering run only after every case is written, so they see
            // the final list; IsAnyModalOrResponse reads the store, not these arrays.
            AnalysisModel.ArrangeCases();
            IsAnyModalOrResponse();
            // Writes the snapshotted combination load names back into the store.
            for (int j = 1; j <= LoadsCombination.Number; j++)
            {
                for (int i = 1; i <= LoadsStoreAccess.EnsureLoadCombination(j).NumberRow; i++)
                {
                    LoadsStoreAccess.EnsureLoadCombination(j).LoadName[i] = LoadsCombinationLoadName[j, i];
                }
            }
            Myglobals.TheFileIsChanged = 1;
            this.Close();
        }
        /// <summary>
        /// Opens the case editor on the selected row in edit mode (EditOrNew 2), with Selected set
        /// 1-based from the row. ShowDialog blocks until the editor closes.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            Myglobals.EditOrNew = 2;
            LoadsCase.Selected = this.listBox6.SelectedIndex + 1;
            LoadCaseDataForm LoadCaseDataForm = new LoadCaseDataForm();
            LoadCaseDataForm.ShowDialog();
        }
        /// <summary>
        /// Opens the same editor in new-case mode (EditOrNew 1) without touching
        /// LoadsCase.Selected.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            Myglobals.EditOrNew = 1;
            LoadCaseDataForm LoadCaseDataForm1 = new LoadCaseDataForm();
            LoadCaseDataForm1.ShowDialog();
        }
        private void button11_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The two click handlers copy each other's row index, so a name and its type label always
        /// show as one selected case.
        /// </summary>
        private void listBox6_Click(object sender, EventArgs e)
        {
            this.listBox5.SelectedIndex = listBox6.SelectedIndex;
        }
        private void listBox5_Click(object sender, EventArgs e)
        {
            this.listBox6.SelectedIndex = listBox5.SelectedIndex;
        }
        /// <summary>
        /// Removes the selected case from the working arrays and lists only; the store is not
        /// changed until Ok.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {
            // theselected is 1-based for the arrays, while CheckIfAssigned takes the 0-based list
            // row.
            int theselected = this.listBox6.SelectedIndex + 1;
            // Deletion is refused when only one case remains, when the case's name appears in a
            // combination, or when it is a modal case that a response-spectrum case refers to.
            if (Number > 1 & CheckIfAssigned(theselected - 1) == 0)
            {
                // Removing a modal case shifts later modal ordinals down by one. removedModal
                // counts the modal cases before it, which is its own 0-based ordinal, and
                // response-spectrum references above it are decremented. Example: modal cases at
                // rows 1, 3 and 5 have ordinals 0, 1 and 2. Deleting row 3 gives removedModal 1,
                // so a reference to 2 becomes 1 and a reference to 0 stays. A reference to 1 would
                // have blocked the delete.
                if (Typed[theselected] == 1)
                {
                    int removedModal = 0;
                    for (int i = 1; i < theselected; i++)
                    {
                        if (Typed[i] == 1) removedModal++;
                    }
                    for (int i = 1; i <= Number; i++)
                    {
                        if (Typed[i] == 2 & ModalCase[i] > removedModal) ModalCase[i]--;
                    }
                }
                // Each case after the removed one moves up one slot. The inner loops copy only as
                // many sub-entries as the moved case uses, so higher slots keep old values that
                // its counts place out of reach.
                Number = Number - 1;
                for (int i = theselected; i <= Number; i++)
                {
                    Loadd[i] = Loadd[i + 1];
                    Typed[i] = Typed[i + 1];
                    AnyLoadPattern[i] = AnyLoadPattern[i + 1];
                    CaseAType[i] = CaseAType[i + 1];
                    ModMax[i] = ModMax[i + 1];
                    ModMin[i] = ModMin[i + 1];
                    ModMethod[i] = ModMethod[i + 1];
                    FrequencyShiftHz[i] = FrequencyShiftHz[i + 1];
                    CutoffFrequencyHz[i] = CutoffFrequencyHz[i + 1];
                    ModalConvergenceTol[i] = ModalConvergenceTol[i + 1];
                    AllowAutoFrequencyShift[i] = AllowAutoFrequencyShift[i + 1];
                    UsePDelta[i] = UsePDelta[i + 1];
                    LoadsAppliedN[i] = LoadsAppliedN[i + 1];
                    for (int j = 1; j <= LoadsAppliedN[i]; j++)
                    {
                        LoadType[i, j] = LoadType[i + 1, j];
                        LoadName[i, j] = LoadName[i + 1, j];
                        StaticCorrection[i, j] = StaticCorrection[i + 1, j];
                        TargetMassParRatio[i, j] = TargetMassParRatio[i + 1, j];
                        MaximumCycles[i, j] = MaximumCycles[i + 1, j];
                    }
                    EqCombination[i] = EqCombination[i + 1];
                    EqCombinationD[i] = EqCombinationD[i + 1];
                    ModalCase[i] = ModalCase[i + 1];
                    DofNo[i] = DofNo[i + 1];
                    for (int j = 1; j <= DofNo[i]; j++)
                    {
                        DOF[i, j - 1] = DOF[i + 1, j - 1];
                        this.Spectrum[i, j - 1] = this.Spectrum[i + 1, j - 1];
                        Scale[i, j - 1] = Scale[i + 1, j - 1];
                        AngleDeg[i, j - 1] = AngleDeg[i + 1, j - 1];
                    }
                    RsEccentricityRatio[i] = RsEccentricityRatio[i + 1];
                    RsIncludeRigid[i] = RsIncludeRigid[i + 1];
                    RsRigidF1[i] = RsRigidF1[i + 1];
                    RsRigidF2[i] = RsRigidF2[i + 1];
                    RsPeriodicRigid[i] = RsPeriodicRigid[i + 1];
                    RsDurationTd[i] = RsDurationTd[i + 1];
                }
                // Here LoadsCase.Selected holds the 0-based list row, unlike the 1-based value set
                // by Load and Modify. After removal the same row is reselected, or the row above
                // when the last one was removed. At least two cases existed, so at least one row
                // remains.
                LoadsCase.Selected = this.listBox6.SelectedIndex;
                this.listBox6.Items.RemoveAt(LoadsCase.Selected);
                this.listBox5.Items.RemoveAt(LoadsCase.Selected);
                if (LoadsCase.Selected < listBox6.Items.Count)
                {
                    this.listBox6.SetSelected(LoadsCase.Selected, true);
                    this.listBox5.SetSelected(LoadsCase.Selected, true);
                }
                if (LoadsCase.Selected == listBox6.Items.Count)
                {
                    this.listBox6.SetSelected(LoadsCase.Selected - 1, true);
                    this.listBox5.SetSelected(LoadsCase.Selected - 1, true);
                }
            }
        }
        /// <summary>
        /// Builds the listBox5 label: "Modal" for type 1, "Response Spectrum" for type 2, and
        /// CaseAType followed by " Static" for anything else. Only types 0 and 1 get the localized
        /// no-P-Delta suffix. Example: type 0 with CaseAType "Linear" and UsePDelta 0 gives "Linear
        /// Static  no P-Δ" in English.
        /// </summary>
        public string CaseListLabel(int i)
        {
            string caseType;
            if (Typed[i] == 1) caseType = "Modal";
            else if (Typed[i] == 2) caseType = "Response Spectrum";
            else caseType = Convert.ToString(CaseAType[i]) + " Static";
            // Only the no-P-Delta state is shown inline.
            if ((Typed[i] == 0 || Typed[i] == 1) && UsePDelta[i] == 0)
                caseType += Myglobals.TheLanguage == 1 ? "  بدون P-Δ"
                    : Myglobals.TheLanguage == 2 ? "  без P-Δ" : "  no P-Δ";
            return caseType;
        }
        /// <summary>
        /// Numbers modal and response-spectrum cases in store order, each counter starting at 0. A
        /// modal case's IsAnyModal is its ordinal among modal cases, and IsAnyResponse is the same
        /// for type 2; every other value is reset to 0. So 0 alone cannot tell the first modal case
        /// from a non-modal one, and Type must be checked too. Example: types 1, 0, 1, 2 give
        /// IsAnyModal 0, 0, 1, 0 and IsAnyResponse 0, 0, 0, 0.
        /// </summary>
        private void IsAnyModalOrResponse()
        {
            int q = 0;
            int r = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                LoadsStoreAccess.EnsureLoadCase(i).IsAnyModal = 0;
                LoadsStoreAccess.EnsureLoadCase(i).IsAnyResponse = 0;
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1)
                {
                    LoadsStoreAccess.EnsureLoadCase(i).IsAnyModal = q;
                    q++;
                }
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2)
                {
                    LoadsStoreAccess.EnsureLoadCase(i).IsAnyResponse = r;
                    r++;
                }
            }
        }
        /// <summary>
        /// Returns 1 when the case at 0-based list row theselected must not be deleted, otherwise
        /// 0. It first compares the row's displayed name with every snapshotted combination entry.
        /// For a modal case it then counts modal cases up to the first one with the same name to
        /// get its ordinal, and blocks the delete if any response-spectrum case has that ModalCase.
        /// Example: types 1, 0, 1 with row 2 selected give ordinal 1.
        /// </summary>
        private int CheckIfAssigned(int theselected)
        {
            int k = 0;
            for (int i = 1; i <= LoadsCombination.Number; i++)
            {
                for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCombination(i).NumberRow; j++)
                {
                    if (this.listBox6.Items[theselected].ToString() == LoadsCombinationLoadName[i, j])
                    {
                        return 1;
                    }
                }
            }
            if (Typed[theselected + 1] == 1)
            {
                int modalcase = -1;
                for (int i = 1; i <= Number; i++)
                {
                    if (Typed[i] == 1)
                    {
                        modalcase++;
                        if (Loadd[i] == Loadd[theselected + 1])
                        {
                            break;
                        }
                    }
                }
                for (int i = 1; i <= Number; i++)
                {
                    if (Typed[i] == 2 & ModalCase[i] == modalcase)
                    {
                        k = 1;
                        break;
                    }
                }
            }
            return k;
        }
    }
}
