using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        /// <summary>
        /// Asks whether to keep the changed stair data when the designer is closed or left. Yes
        /// writes it to the stair, No drops it; false (Cancel, or a failed write) tells the caller
        /// to stay.
        /// </summary>
        public bool PromptAndFlushDirtyChanges()
        {
            if (TheFileIsChanged != 1)
                return true;

            string msg = "The values have changed, do you want to save?";
            if (Myglobals.TheLanguage == 1) msg = "تم تعديل القيم، هل تريد الحفظ؟";
            if (Myglobals.TheLanguage == 2) msg = "Значения изменены. Сохранить?";
            DialogResult r = MessageBox.Show(msg, "AMS", MessageBoxButtons.YesNoCancel);
            if (r == DialogResult.Cancel)
                return false;
            if (r == DialogResult.Yes)
            {
                if (!PersistStairDesign())
                    return false;
            }
            else
                TheFileIsChanged = 0;
            return true;
        }

        /// <summary>Writes the changed stair data without asking; the changed flag is cleared either way.</summary>
        public void FlushDirtyChangesSilent()
        {
            if (TheFileIsChanged != 1)
                return;
            try
            {
                if (SelectedJaez != 0) PersistStairDesign();
            }
            catch
            {
            }
            TheFileIsChanged = 0;
        }

        /// <summary>
        /// Writes the reinforcement of the form back to the stair it was loaded from (the reverse
        /// of loadData): distribution and step bar inputs, step bars, longitudinal bars and the
        /// designed span and support bars. Returns false when no stair is open or a value does
        /// not fit the stair's storage.
        /// </summary>
        private bool PersistStairDesign()
        {
            if (SelectedJaez == 0) return false;
            try
            {
                SyncDistributionBarInputsFromUi();
                var el = ((MainForm)F).StairElement[SelectedJaez];
                el.BarNumUP = BarNumUP;
                el.BarNumDN = BarNumDN;
                el.DiameterUP = DiameterUP;
                el.DiameterDN = DiameterDN;
                el.StepsBarsD = StepsBarsD;
                el.StepsBarsDSh = StepsBarsDSh;
                el.StepsBarsPerMeter = StepsBarsPerMeter;

                int nSteps;
                if (!int.TryParse(textBox2.Text, out nSteps) || nSteps < 0) nSteps = el.StepsNumber;
                el.StepsNumber = nSteps;
                for (int i = 1; i <= nSteps && i < StepsBarPoints.Length; i++)
                {
                    el.StepBarDSh[i] = StepBarDSh[i];
                    el.StepsBarPointXSh[i] = StepsBarPointXSh[i];
                    el.StepsBarPointYSh[i] = StepsBarPointYSh[i];
                    el.StepBarD[i] = StepBarD[i];
                    el.StepsBarPoints[i] = StepsBarPoints[i];
                    for (int j = 1; j <= StepsBarPoints[i] && j < StepsBarPointX.GetLength(1); j++)
                    {
                        el.StepsBarPointX[i, j] = StepsBarPointX[i, j];
                        el.StepsBarPointY[i, j] = StepsBarPointY[i, j];
                    }
                }

                el.LongitudinalBarsNumber = LongitudinalBarsNumber;
                for (int k = 1; k <= LongitudinalBarsNumber && k < LongitudinalBarPoints.Length; k++)
                {
                    el.LongitudinalBarType[k] = LongitudinalBarType[k];
                    el.LongitudinalBarD[k] = LongitudinalBarD[k];
                    el.LongitudinalBarN[k] = LongitudinalBarN[k];
                    el.LongitudinalBarPoints[k] = LongitudinalBarPoints[k];
                    for (int j = 1; j <= LongitudinalBarPoints[k] && j < LongitudinalBarX.GetLength(1); j++)
                    {
                        el.LongitudinalBarX[k, j] = LongitudinalBarX[k, j];
                        el.LongitudinalBarY[k, j] = LongitudinalBarY[k, j];
                    }
                }

                int pts = el.PointNumbers;
                for (int i = 1; i <= pts; i++)
                {
                    if (SpanBarsNUP != null && i < SpanBarsNUP.Length)
                    {
                        el.SpanBarsNUP[i] = SpanBarsNUP[i];
                        el.SpanBarsDUP[i] = SpanBarsDUP[i];
                        el.SpanBarsNDN[i] = SpanBarsNDN[i];
                        el.SpanBarsDDN[i] = SpanBarsDDN[i];
                    }
                    if (SupportBarsNUP != null && i < SupportBarsNUP.Length)
                    {
                        el.SupportBarsNUP[i] = SupportBarsNUP[i];
                        el.SupportBarsDUP[i] = SupportBarsDUP[i];
                        el.SupportBarsNDN[i] = SupportBarsNDN[i];
                        el.SupportBarsDDN[i] = SupportBarsDDN[i];
                    }
                }
            }
            catch
            {
                return false;
            }
            TheFileIsChanged = 0;
            Myglobals.TheFileIsChanged = 1;
            return true;
        }
    }
}
