/*
 * Computes beam reinforcement for the beams selected on the form. It builds a ForBeamDesigner,
 * loads forces into it, designs reinforcement and hands the designer back through
 * ApplyDesignCalculationResults. A selector value of 4 loads an advanced force envelope. A value
 * of 3 designs each entry of the static FrameConcreteDesignModel combination list on its own, then
 * merges every result station by station into the first. Any other value designs the single
 * selected pattern or combination. The merge helpers change the destination arrays in place and
 * leave the source unchanged.
 */
using System;
using MIBEZO;
using ShadowEngine;

namespace MIBEZO
{
    public static class BeamDesignEngine
    {
        public static void CalculateRequiredReinforcement(BeamDesignerForm designer)
        {
            if (designer == null) return;
            // Returns before any design when both analysis flags are zero, so the form keeps
            // whatever results it already shows.
            if (Myglobals.IfAnalysis == 0 && Myglobals.IfAnalysisBeam == 0) return;

            int patternOrCombination = designer.GetDesignPatternOrCombination();
            int selectedLoadPattern = designer.GetSelectedLoadPatternIndex();
            int selectedLoadCombination = designer.GetSelectedLoadCombinationIndex();

            // Only 4 and 3 pick envelope paths; every other value, together with both selected
            // indices, is passed unchanged to the designer.
            if (patternOrCombination == 4)
            {
                CalculateAdvancedEnvelopeReinforcement(designer);
            }
            else if (patternOrCombination == 3)
            {
                CalculateEnvelopeReinforcement(designer);
            }
            else
            {
                ForBeamDesigner beamDesign = new ForBeamDesigner();
                beamDesign.OrderBeams(designer.SelectedJaezForDesign);
                beamDesign.PatternOrCompination = patternOrCombination;
                beamDesign.SelectedLoadPattern = selectedLoadPattern;
                beamDesign.SelectedLoadCompination = selectedLoadCombination;
                beamDesign.CalculateValues();
                beamDesign.CalculateReinforcement(designer.SelectedJaezForDesign, 1);
                designer.ApplyDesignCalculationResults(beamDesign);
            }
        }

        private static void CalculateAdvancedEnvelopeReinforcement(BeamDesignerForm designer)
        {
            ForBeamDesigner beamDesign = new ForBeamDesigner();
            beamDesign.OrderBeams(designer.SelectedJaezForDesign);
            beamDesign.PatternOrCompination = 4;
            beamDesign.SelectedLoadPattern = designer.GetSelectedLoadPatternIndex();
            beamDesign.SelectedLoadCompination = designer.GetSelectedLoadCombinationIndex();
            // This path gets its forces from LoadAdvancedForceEnvelope instead of CalculateValues,
            // and then designs reinforcement the same way as the other paths.
            beamDesign.LoadAdvancedForceEnvelope();
            beamDesign.CalculateReinforcement(designer.SelectedJaezForDesign, 1);
            designer.ApplyDesignCalculationResults(beamDesign);
        }

        /// <summary>
        /// Beam design is intended to be "all load combinations envelope" by default
        /// unless the user explicitly selected specific combinations from the list.
        /// </summary>
        private static void CalculateEnvelopeReinforcement(BeamDesignerForm designer)
        {
            // Must run before the count is read, because it fills an empty list with every
            // combination in the model.
            EnsureDesignCombinationList();

            int designLoadsCombinationNumber = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
            // The count stays below 1 only when the list was empty and LoadsCombination.Number is
            // zero or less.
            if (designLoadsCombinationNumber < 1)
            {
                // No combinations exist in the model; fall back to currently selected one.
                ForBeamDesigner beamDesign = new ForBeamDesigner();
                beamDesign.OrderBeams(designer.SelectedJaezForDesign);
                beamDesign.PatternOrCompination = 2;
                beamDesign.SelectedLoadPattern = 0;
                beamDesign.SelectedLoadCompination = designer.GetSelectedLoadCombinationIndex();
                beamDesign.CalculateValues();
                beamDesign.CalculateReinforcement(designer.SelectedJaezForDesign, 1);
                designer.ApplyDesignCalculationResults(beamDesign);
                return;
            }

            ForBeamDesigner envelope = null;

            for (int i = 1; i <= designLoadsCombinationNumber; i++)
            {
                // The list is 1-based and holds 1-based combination numbers; entries below 1 are
                // skipped. For example, an entry of 3 designs LoadCompination index 2.
                int combinationIndex = FrameConcreteDesignModel.DesignLoadsCombination[i];
                if (combinationIndex < 1) continue;

                ForBeamDesigner current = new ForBeamDesigner();
                current.OrderBeams(designer.SelectedJaezForDesign);
                current.PatternOrCompination = 2;
                current.SelectedLoadPattern = 0;
                current.SelectedLoadCompination = combinationIndex - 1; // LoadCompination index is 0-based

                // A combination that cannot be designed (e.g. not analyzed yet) fails the envelope
                // as it fails a design of that combination alone; left out, the envelope would
                // pass without its forces or keep the last design.
                current.CalculateValues();
                current.CalculateReinforcement(designer.SelectedJaezForDesign, 1);

                // The first designed combination becomes the accumulator, and later ones are
                // merged into its arrays. If every entry is skipped, envelope stays null and
                // nothing is applied.
                if (envelope == null)
                    envelope = current;
                else
                    MergeDesignEnvelope(envelope, current);
            }

            if (envelope != null)
                designer.ApplyDesignCalculationResults(envelope);
        }

        public static void EnsureDesignCombinationList()
        {
            if (LoadsCombination.Number <= 0) return;
            // A list that already has entries is kept as it is, even if the number of model
            // combinations has changed since. Only an empty list is filled, with the identity
            // mapping 1..N.
            if (FrameConcreteDesignModel.DesignLoadsCombinationNumber > 0) return;

            FrameConcreteDesignModel.DesignLoadsCombinationNumber = LoadsCombination.Number;
            for (int i = 1; i <= LoadsCombination.Number; i++)
                FrameConcreteDesignModel.DesignLoadsCombination[i] = i;
        }

        /// <summary>
        /// Area arrays use a sticky -1 maximum, shear and torsion values keep the entry with the
        /// larger magnitude, positive design moments keep the maximum and negative design moments
        /// keep the minimum.
        /// </summary>
        internal static void MergeDesignEnvelope(ForBeamDesigner dest, ForBeamDesigner src)
        {
            if (dest == null || src == null) return;

            // Moments (keep max per station)
            MergeAsMax(dest.MomentUpSu, src.MomentUpSu);
            MergeAsMax(dest.MomentDnSu, src.MomentDnSu);
            MergeAsMax(dest.MomentUpSp, src.MomentUpSp);
            MergeAsMax(dest.MomentDnSp, src.MomentDnSp);

            // Shears (keep max per station)
            MergeAsMax(dest.ShearSuL, src.ShearSuL);
            MergeAsMax(dest.ShearSuR, src.ShearSuR);
            MergeAsMax(dest.ShearSp, src.ShearSp);
            // Force values are compared by magnitude, so unlike the area arrays, a negative entry
            // here is a real signed value and not a marker.
            MergeAbsMax(dest.ShearSuLVal, src.ShearSuLVal);
            MergeAbsMax(dest.ShearSuRVal, src.ShearSuRVal);
            MergeAbsMax(dest.ShearSpVal, src.ShearSpVal);

            // Torsion values (keep max abs)
            MergeAbsMax(dest.TorsionSuLVal, src.TorsionSuLVal);
            MergeAbsMax(dest.TorsionSuRVal, src.TorsionSuRVal);
            MergeAbsMax(dest.TorsionSpVal, src.TorsionSpVal);

            // Torsion area (keep max per station)
            MergeAsMax(dest.TorsionAlSuL, src.TorsionAlSuL);
            MergeAsMax(dest.TorsionAlSuR, src.TorsionAlSuR);
            MergeAsMax(dest.TorsionAlSp, src.TorsionAlSp);

            // Design moments (keep max positive and min negative per station)
            MergeMax(dest.DesignMPosSp, src.DesignMPosSp);
            MergeMin(dest.DesignMNegSp, src.DesignMNegSp);
            MergeMax(dest.DesignMPosSu, src.DesignMPosSu);
            MergeMin(dest.DesignMNegSu, src.DesignMNegSu);
        }

        private static void MergeAsMax(double[] dest, double[] src)
        {
            if (dest == null || src == null) return;
            // Only the shorter length is compared: extra dest entries stay as they are and extra
            // src entries are dropped.
            int n = Math.Min(dest.Length, src.Length);
            // A -1 in either array makes the station -1 for good. For example, dest 2.5 and src -1
            // give -1, and a later 3.0 leaves it at -1.
            for (int i = 0; i < n; i++)
            {
                // If either is negative ("not available"), keep -1.
                if (src[i] < 0 || dest[i] < 0)
                    dest[i] = -1;
                else if (src[i] > dest[i])
                    dest[i] = src[i];
            }
        }

        private static void MergeAbsMax(double[] dest, double[] src)
        {
            if (dest == null || src == null) return;
            int n = Math.Min(dest.Length, src.Length);
            for (int i = 0; i < n; i++)
            {
                // Keeps the signed value with the larger magnitude, and on a tie dest stays. For
                // example, dest 4 and src -6 give -6.
                if (Math.Abs(src[i]) > Math.Abs(dest[i]))
                    dest[i] = src[i];
            }
        }

        private static void MergeMax(double[] dest, double[] src)
        {
            if (dest == null || src == null) return;
            int n = Math.Min(dest.Length, src.Length);
            for (int i = 0; i < n; i++)
            {
                if (src[i] > dest[i])
                    dest[i] = src[i];
            }
        }

        private static void MergeMin(double[] dest, double[] src)
        {
            if (dest == null || src == null) return;
            int n = Math.Min(dest.Length, src.Length);
            for (int i = 0; i < n; i++)
            {
                // For negative design moments the more negative value wins. For example, dest -10
                // and src -12 give -12.
                if (src[i] < dest[i])
                    dest[i] = src[i];
            }
        }
    }
}
