/*
 * Runs the column calculator for the group selected on the designer form. CalculateLoads copies
 * the form's pattern or combination selection into a new ForColumnDesigner, computes loads and
 * hands the results back to the form. CalculateReinforcementAll copies the form's forces and
 * section arrays into another calculator, sizes the steel storey by storey, applies the results to
 * the form and then calls CalculateAsawerandBars. Both methods return without doing anything when
 * the form is null or the selected group index is below 1.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// RC column load + reinforcement calculation (<see cref="ForColumnDesigner"/>).
    /// Call from <see cref="ColumnDesignerForm"/> after updating group properties from UI.
    /// </summary>
    public static class ColumnDesignEngine
    {
        public static void CalculateLoads(ColumnDesignerForm designer)
        {
            if (designer == null || designer.SelectedAamoodForDesign < 1)
                return;

            ForColumnDesigner calc = CreateCalculator(designer);
            calc.selectedAamood = designer.SelectedAamoodForDesign;
            calc.SelectedLoadPattern = designer.SelectedLoadPattern;
            calc.SelectedLoadCompination = designer.SelectedLoadCompination;
            calc.PatternOrCompination = designer.PatternOrCompination;
            calc.CalculateLoads();
            designer.ApplyLoadCalculationResults(calc);
        }

        public static void CalculateReinforcementAll(ColumnDesignerForm designer, int barDiameterFromUi, bool useSectionBarDiameter)
        {
            if (designer == null || designer.SelectedAamoodForDesign < 1)
                return;

            ForColumnDesigner calc = CreateCalculator(designer);
            calc.selectedAamood = designer.SelectedAamoodForDesign;
            calc.AxialForce = designer.AxialForce;
            calc.AxialForceUP = designer.AxialForceUP;
            calc.AxialForceDN = designer.AxialForceDN;
            calc.M3UP = designer.M3UP;
            calc.M3DN = designer.M3DN;
            calc.M2UP = designer.M2UP;
            calc.M2DN = designer.M2DN;
            calc.SpanLength = designer.SpanLength;
            calc.SpanSec = designer.SpanSec;
            calc.WidthSec = designer.WidthSec;
            calc.HeightSec = designer.HeightSec;

            // LoadReinforcement runs before the storey loop, and the loop needs the main form;
            // without a main form the method returns here and the form receives no reinforcement
            // results.
            calc.LoadReinforcement();

            MainForm mainForm = MainForm.TryGetMainForm();
            if (mainForm == null)
                return;

            int spanNumber = mainForm.AamoodElement[designer.SelectedAamoodForDesign].SpanNumber;
            for (int i = 1; i <= spanNumber; i++)
            {
                // Storey and section indices are mirrored: with 4 storeys, i = 1 reads SpanSec[4],
                // while WidthSec and HeightSec are read at index 1.
                int orgSpan = spanNumber - i + 1;
                int theSection = designer.SpanSec[orgSpan];

                // Dimensions are multiplied by 1000 before CalculateReinforcement, so 0.40 becomes
                // 400.
                double a = designer.WidthSec[i] * 1000;
                double b = designer.HeightSec[i] * 1000;
                int barDr;
                int barDrCorner;
                if (useSectionBarDiameter)
                {
                    StructuralSection section;
                    // If the section cannot be found, both the main and the corner bar sizes
                    // become 0.
                    barDr = SectionStoreAccess.TryGetSection(theSection, out section) && section != null
                        ? section.LongitudinalBarSize
                        : 0;
                    barDrCorner = SectionStoreAccess.TryGetSection(theSection, out section) && section != null
                        ? section.CornerBarSize
                        : 0;
                }
                else
                {
                    barDr = barDiameterFromUi;
                    barDrCorner = barDr;
                }

                calc.CalculateReinforcement(i, barDr, barDrCorner, a, b);
            }

            // The results are applied to the form before CalculateAsawerandBars runs on the
            // calculator.
            designer.ApplyReinforcementCalculationResults(calc);
            calc.CalculateAsawerandBars(designer.SelectedAamoodForDesign, 1);
        }

        private static ForColumnDesigner CreateCalculator(ColumnDesignerForm designer)
        {
            return new ForColumnDesigner(designer);
        }
    }
}
