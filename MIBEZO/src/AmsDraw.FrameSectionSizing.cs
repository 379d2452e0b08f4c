/*
 * Picks or creates a rectangular frame section from a width and height, and provides two sizing
 * helpers. AddNewSectionWH starts from the frame's current section. It keeps that section when the
 * size already matches. Otherwise it reuses a stored section of that size whose other attributes
 * equal the current one, or appends a new section. A new section gets its geometry from
 * CalcSection, its other attributes are copied from the current section, and then the frame is
 * reassigned and committed. Sections are addressed by index from 1 to Section.Number, and the
 * static selectedsection carries the chosen index. GetColumnDZ_Top returns the deepest beam depth
 * or slab thickness at a frame's second joint, and GetTieDiameter maps a bar diameter to a tie
 * size of 6, 8, 10 or 12, or larger for big bars.
 */
using System;
using System.Management.Instrumentation;
using System.Windows.Forms;
using ETABSv1;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Gives a frame a rectangular section of the given width and height. If the frame's
        /// current section already has D equal to Height and B equal to Width, only selectedsection
        /// is set and the frame is left untouched. Otherwise the code looks for a stored section
        /// with those dimensions whose other attributes all equal the current section's, and builds
        /// a new one if none exists. The frame is then pointed at the chosen index and committed.
        /// Dimensions are compared with exact floating-point equality.
        /// </summary>
        public static void AddNewSectionWH(int frame, double Width, double Height)
        {
            // selectedsection is shared static state. Resetting it to 0 lets the code after the
            // search tell "nothing found" apart from a real index, because section indices start
            // at 1.
            selectedsection = 0;
            var mainForm = MainForm.TryGetMainForm();
            // ExistingSec is the template: each non-geometric attribute of the result is either
            // compared against this section or copied from it.
            int ExistingSec = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frame);
            // An exact match on both dimensions skips the whole else branch, including
            // SetFrameSection and CommitFrame, so nothing is written to the store or the frame.
            if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(ExistingSec).D == Height && MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(ExistingSec).B == Width)
            {
                // In this case selectedsection simply holds the frame's own current index.
                selectedsection = ExistingSec;
            }
            else
            {
                // Scans every stored section from 1 to Section.Number inclusive. The first full
                // match wins and ends the scan, so among duplicates the lowest index is reused.
                // ExistingSec itself cannot match here, because its dimensions already failed the
                // test above.
                for (int isec = 1; isec <= Section.Number; isec++)
                {
                    // il is a mismatch flag, reset for each candidate; any differing attribute
                    // below sets it to 1 and rejects the candidate.
                    int il = 0;
                    // Only candidates with the requested depth and width reach the attribute
                    // checks. Label is never compared, so a reused section may carry any name.
                    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(isec).D == Height && MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(isec).B == Width)
                    {
                        // Each line reads one attribute from the candidate and the same attribute
                        // from ExistingSec. When TryGetSection yields nothing or null, an empty
                        // string or zero stands in, so two unavailable sections compare equal. The
                        // checks cover model, description, units, designation, material, the
                        // property modifiers, design type, rebar materials, covers, reinforcement
                        // amounts and bar layout.
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssIsec) && ssIsec != null ? ssIsec.Model : string.Empty) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssEx) && ssEx != null ? ssEx.Model : string.Empty)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssIsecD) && ssIsecD != null ? ssIsecD.Description : string.Empty) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssExD) && ssExD != null ? ssExD.Description : string.Empty)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssIsecU) && ssIsecU != null ? ssIsecU.LengthUnits : string.Empty) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssExU) && ssExU != null ? ssExU.LengthUnits : string.Empty)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssIsecRD) && ssIsecRD != null ? ssIsecRD.Designation : string.Empty) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssExRD) && ssExRD != null ? ssExRD.Designation : string.Empty)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssIsecM) && ssIsecM != null ? ssIsecM.Material : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssExM) && ssExM != null ? ssExM.Material : 0)) il = 1;
                        // Modifiers are doubles compared with !=, so any difference rejects the
                        // candidate; for example, 0.35 against 0.3500001 is a mismatch.
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssM2A) && ssM2A != null ? ssM2A.Modifiers.Area : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssM2AB) && ssM2AB != null ? ssM2AB.Modifiers.Area : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ss2S) && ss2S != null ? ss2S.Modifiers.Shear2 : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ss2Sb) && ss2Sb != null ? ss2Sb.Modifiers.Shear2 : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ss3S) && ss3S != null ? ss3S.Modifiers.Shear3 : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ss3Sb) && ss3Sb != null ? ss3Sb.Modifiers.Shear3 : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssTor) && ssTor != null ? ssTor.Modifiers.Torsional : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssTorB) && ssTorB != null ? ssTorB.Modifiers.Torsional : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssI2) && ssI2 != null ? ssI2.Modifiers.I2 : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssI2b) && ssI2b != null ? ssI2b.Modifiers.I2 : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssI3) && ssI3 != null ? ssI3.Modifiers.I3 : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssI3b) && ssI3b != null ? ssI3b.Modifiers.I3 : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssMs) && ssMs != null ? ssMs.Modifiers.Mass : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssMsb) && ssMsb != null ? ssMsb.Modifiers.Mass : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssWt) && ssWt != null ? ssWt.Modifiers.Weight : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssWtb) && ssWtb != null ? ssWtb.Modifiers.Weight : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssDe) && ssDe != null ? ssDe.DesignType : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssDeb) && ssDeb != null ? ssDeb.DesignType : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssR1) && ssR1 != null ? ssR1.RebarMaterial1 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssR1b) && ssR1b != null ? ssR1b.RebarMaterial1 : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssR2) && ssR2 != null ? ssR2.RebarMaterial2 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssR2b) && ssR2b != null ? ssR2b.RebarMaterial2 : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssCt) && ssCt != null ? ssCt.CoverTop : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssCtb) && ssCtb != null ? ssCtb.CoverTop : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssCb) && ssCb != null ? ssCb.CoverBottom : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssCbb) && ssCbb != null ? ssCbb.CoverBottom : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRti) && ssRti != null ? ssRti.ReinTopI : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRtib) && ssRtib != null ? ssRtib.ReinTopI : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRtj) && ssRtj != null ? ssRtj.ReinTopJ : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRtjb) && ssRtjb != null ? ssRtjb.ReinTopJ : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRbi) && ssRbi != null ? ssRbi.ReinBottomI : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRbib) && ssRbib != null ? ssRbib.ReinBottomI : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRbj) && ssRbj != null ? ssRbj.ReinBottomJ : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRbjb) && ssRbjb != null ? ssRbjb.ReinBottomJ : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRtc) && ssRtc != null ? ssRtc.ReinforcementToBeChecked : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRtcb) && ssRtcb != null ? ssRtcb.ReinforcementToBeChecked : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssRcf) && ssRcf != null ? ssRcf.ReinforcementConfiguration : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssRcfb) && ssRcfb != null ? ssRcfb.ReinforcementConfiguration : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssTb) && ssTb != null ? ssTb.TiesReinforcement : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssTbb) && ssTbb != null ? ssTbb.TiesReinforcement : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssCln) && ssCln != null ? ssCln.ClearCover : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssClnb) && ssClnb != null ? ssClnb.ClearCover : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssNl2) && ssNl2 != null ? ssNl2.NumberOfLongitudinalBars2 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssNl2b) && ssNl2b != null ? ssNl2b.NumberOfLongitudinalBars2 : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssNl3) && ssNl3 != null ? ssNl3.NumberOfLongitudinalBars3 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssNl3b) && ssNl3b != null ? ssNl3b.NumberOfLongitudinalBars3 : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssLs) && ssLs != null ? ssLs.LongitudinalBarSize : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssLsb) && ssLsb != null ? ssLsb.LongitudinalBarSize : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssCbs) && ssCbs != null ? ssCbs.CornerBarSize : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssCbsb) && ssCbsb != null ? ssCbsb.CornerBarSize : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssConS) && ssConS != null ? ssConS.ConfinementBarSize : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssConSb) && ssConSb != null ? ssConSb.ConfinementBarSize : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssConSp) && ssConSp != null ? ssConSp.ConfinementBarSpacing : 0d) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssConSpb) && ssConSpb != null ? ssConSpb.ConfinementBarSpacing : 0d)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssNC2) && ssNC2 != null ? ssNC2.NumberConfinementBars2 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssNC2b) && ssNC2b != null ? ssNC2b.NumberConfinementBars2 : 0)) il = 1;
                        if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(isec, out var ssNC3) && ssNC3 != null ? ssNC3.NumberConfinementBars3 : 0) != (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var ssNC3b) && ssNC3b != null ? ssNC3b.NumberConfinementBars3 : 0)) il = 1;
                        // Every check passed, so this index is reused and the scan stops.
                        if (il == 0)
                        {
                            selectedsection = isec;
                            break;
                        }
                    }
                }
                // No stored section fits, so a new one goes at the next index, one past the
                // current count.
                if (selectedsection == 0)
                {
                    selectedsection = Section.Number + 1;
                    // Geometry is written into the new slot before Section.Number is raised, so at
                    // this point the slot lies outside the counted range.
                    CalcSection(selectedsection, Width, Height);
                    // The two doubles are joined using their default ToString, which follows the
                    // current culture; Width 30 and Height 50 give "Rec 30x50".
                    string ss = "Rec " + Width.ToString() + "x" + Height.ToString();
                    bool renamed;
                    // Keeps the label unique. Whenever the candidate equals an existing label,
                    // "_1" is appended and the scan restarts from index 1. If "Rec 30x50" and "Rec
                    // 30x50_1" both exist, the result is "Rec 30x50_1_1". The loop ends only after
                    // a full pass with no clash.
                    do
                    {
                        renamed = false;
                        // The scan stops at Section.Number, which does not yet include the new
                        // slot, so the new slot's own label is never tested.
                        for (int ii = 1; ii <= Section.Number; ii++)
                        {
                            // An unavailable section falls back to the empty string, which can
                            // never equal a candidate that starts with "Rec ".
                            if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ii, out var ssNm) && ssNm != null ? ssNm.Label : string.Empty) == ss)
                            {
                                ss = ss + "_1";
                                renamed = true;
                                break;
                            }
                        }
                    } while (renamed);
                    // After this increment Section.Number equals selectedsection, so the writes
                    // below through Section.Number and through selectedsection reach the same
                    // section.
                    Section.Number += 1;
                    // The new slot receives the unique label and its dimensions, with Width stored
                    // in both BF and B.
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(Section.Number).Label = ss;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(Section.Number).D = Height;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(Section.Number).BF = Width;
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(Section.Number).B = Width;
                    // The remaining attributes are copied from ExistingSec, so the new section
                    // differs from the frame's previous one only in size, label and computed
                    // properties. If ExistingSec cannot be read, every copied value becomes an
                    // empty string or zero. TF, BFB, TFB and TW are copied here, although the
                    // search loop does not compare them.
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Model = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csM) && csM != null ? csM.Model : string.Empty);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Description = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csD) && csD != null ? csD.Description : string.Empty);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).LengthUnits = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csL) && csL != null ? csL.LengthUnits : string.Empty);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Designation = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csG) && csG != null ? csG.Designation : string.Empty);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).TF = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csTf) && csTf != null ? csTf.TF : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).BFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csBfb) && csBfb != null ? csBfb.BFB : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).TFB = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csTfb) && csTfb != null ? csTfb.TFB : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).TW = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csTw) && csTw != null ? csTw.TW : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Material = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMt) && csMt != null ? csMt.Material : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Area = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMa) && csMa != null ? csMa.Modifiers.Area : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Shear2 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csM2) && csM2 != null ? csM2.Modifiers.Shear2 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Shear3 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csM3) && csM3 != null ? csM3.Modifiers.Shear3 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Torsional = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMtors) && csMtors != null ? csMtors.Modifiers.Torsional : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.I2 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMi2) && csMi2 != null ? csMi2.Modifiers.I2 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.I3 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMi3) && csMi3 != null ? csMi3.Modifiers.I3 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Mass = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMms) && csMms != null ? csMms.Modifiers.Mass : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).Modifiers.Weight = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csMw) && csMw != null ? csMw.Modifiers.Weight : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).DesignType = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csDt) && csDt != null ? csDt.DesignType : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).RebarMaterial1 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csR1) && csR1 != null ? csR1.RebarMaterial1 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).RebarMaterial2 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csR2) && csR2 != null ? csR2.RebarMaterial2 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).CoverTop = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCt) && csCt != null ? csCt.CoverTop : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).CoverBottom = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCb) && csCb != null ? csCb.CoverBottom : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinTopI = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRti) && csRti != null ? csRti.ReinTopI : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinTopJ = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRtj) && csRtj != null ? csRtj.ReinTopJ : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinBottomI = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRbi) && csRbi != null ? csRbi.ReinBottomI : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinBottomJ = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRbj) && csRbj != null ? csRbj.ReinBottomJ : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinforcementToBeChecked = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRtc) && csRtc != null ? csRtc.ReinforcementToBeChecked : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ReinforcementConfiguration = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csRcf) && csRcf != null ? csRcf.ReinforcementConfiguration : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).TiesReinforcement = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csTb) && csTb != null ? csTb.TiesReinforcement : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ClearCover = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCln) && csCln != null ? csCln.ClearCover : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).NumberOfLongitudinalBars2 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csNl2) && csNl2 != null ? csNl2.NumberOfLongitudinalBars2 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).NumberOfLongitudinalBars3 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csNl3) && csNl3 != null ? csNl3.NumberOfLongitudinalBars3 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).LongitudinalBarSize = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csLs) && csLs != null ? csLs.LongitudinalBarSize : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).CornerBarSize = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCbs) && csCbs != null ? csCbs.CornerBarSize : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ConfinementBarSize = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCs) && csCs != null ? csCs.ConfinementBarSize : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).ConfinementBarSpacing = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csCsp) && csCsp != null ? csCsp.ConfinementBarSpacing : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).NumberConfinementBars2 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csNc2) && csNc2 != null ? csNc2.NumberConfinementBars2 : 0);
                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(selectedsection).NumberConfinementBars3 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(ExistingSec, out var csNc3) && csNc3 != null ? csNc3.NumberConfinementBars3 : 0);
                }
                // Reached for both a reused and a new section. The frame's section index is set
                // before CommitFrame is called for that frame.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSection(frame, selectedsection);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frame);
            }
        }

        //Calc Section Property
        static void CalcSection(int i, double B, double D)
        {
            // Computes the properties of a solid rectangle of width B and depth D and stores them
            // in section slot i. Worked example with B = 0.3 and D = 0.5: area 0.15, I33 =
            // 0.5³·0.3/12 = 0.003125, I22 = 0.3³·0.5/12 = 0.001125. AddNewSectionWH passes Width
            // as B and Height as D, matching how it stores those fields.
            double a = D * B;
            double I33 = ((Math.Pow(D, 3) * B) / 12.0);
            double I22 = ((Math.Pow(B, 3) * D) / 12.0);
            // X and Y are half the width and half the depth: 0.15 and 0.25 in the example.
            double X = B / 2;
            double Y = D / 2;
            // Both shear areas take 5/6 of the gross area, 0.125 in the example.
            double AS3 = a * 5 / 6, AS2 = a * 5 / 6;
            // Elastic section moduli are D²B/6 and B²D/6. The positive and negative values are
            // equal because the rectangle is symmetric. The example gives S33 = 0.0125 and S22 =
            // 0.0075.
            double S33POS = Math.Pow(D, 2) * B / 6.0;
            double S33NEG = Math.Pow(D, 2) * B / 6.0;
            double S22POS = Math.Pow(B, 2) * D / 6.0;
            double S22NEG = Math.Pow(B, 2) * D / 6.0;
            // Each radius of gyration equals the matching side divided by √12, the same as √(I/A):
            // 0.5/3.464 ≈ 0.1443 for R33 and 0.3/3.464 ≈ 0.0866 for R22.
            double R33 = Math.Sqrt(Math.Pow(D / 2, 2) / 3);
            double R22 = Math.Sqrt(Math.Pow(B / 2, 2) / 3);
            // Plastic moduli are D²B/4 and B²D/4, 1.5 times the elastic ones: 0.01875 and 0.01125
            // in the example.
            double Z33 = Math.Pow(D, 2) * B / 4;
            double Z22 = Math.Pow(B, 2) * D / 4;
            double D4 = Math.Pow(D, 4);
            double B4 = Math.Pow(B, 4);
            double D3 = Math.Pow(D, 3);
            double B3 = Math.Pow(B, 3);
            // K11 and K22 are fourth-power side ratios divided by 12. Only the one belonging to
            // the branch taken below is used.
            double K11 = B4 / (12 * D4);
            double K22 = D4 / (12 * B4);
            double S1 = 1.0 / 3.0;
            double J = 0;
            // Torsion constant from the common approximation for a solid rectangle: the longer
            // side is the linear factor and the shorter side is cubed, and a square takes the
            // first branch. Example: K11 = 0.0081/0.75 = 0.0108, the bracket is 1/3 −
            // 0.21·0.6·0.9892 ≈ 0.2087, and J = 0.5·0.027·0.2087 ≈ 0.00282. One zero side gives J
            // = 0, but with both sides zero K11 is 0/0 and J becomes NaN.
            if (D >= B) { J = D * B3 * (S1 - 0.21 * (B / D) * (1 - K11)); }
            else { J = B * D3 * (S1 - 0.21 * (D / B) * (1 - K22)); }
            // HT, OD and TDES are always stored as zero for this shape.
            double HT = 0;
            double OD = 0;
            double TDES = 0;
            // Each property is written with its own EnsureSection(i) call.
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).A = a;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS3 = AS3;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).AS2 = AS2;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I33 = I33;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).I22 = I22;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33POS = S33POS;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S33NEG = S33NEG;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22POS = S22POS;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).S22NEG = S22NEG;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).R33 = R33;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).R22 = R22;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Z33 = Z33;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Z22 = Z22;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).J = J;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).X = X;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Y = Y;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).HT = HT;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).OD = OD;
            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).TDES = TDES;
        }

        //Column Top Depth along Local Z (D)
        public static double GetColumnDZ_Top(int i)
        {
            // Finds the frame's second joint, as returned by GetFrameSecondJoint. Returns the
            // larger of the greatest D among qualifying frames there and the greatest slab
            // thickness among qualifying shells there. For example, frames with D 0.5 and 0.6 plus
            // a slab 0.2 thick give 0.6.
            var mainForm = MainForm.TryGetMainForm();
            // a is the running maximum. Because it starts at 0, the method returns 0 when nothing
            // qualifies and can never return a negative value.
            double a = 0;//Depth
            int ispoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            // The connection counts serve as 1-based upper bounds for the index lookups in the two
            // loops.
            int Section1 = 0; int cbeams = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(ispoint);//Beams Connected
            int cpiers = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(ispoint);//Shell Connected
            int cisframe = 0;
            for (int i1 = 1; i1 <= cbeams; i1++)
            {
                cisframe = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedFrameIndex(ispoint, i1);
                // Frames whose GetFrameType returns 2 are skipped; every other connected frame is
                // considered.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(cisframe) != 2)
                {
                    Section1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(cisframe);
                    // A section that TryGetSection cannot supply counts as depth 0, so it never
                    // raises the maximum.
                    if ((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(Section1, out var ssD) && ssD != null ? ssD.D : 0) > a) { a = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(Section1, out var ssDim) && ssDim != null ? ssDim.D : 0); }
                }
            }
            for (int i1 = 1; i1 <= cpiers; i1++)
            {
                // cisframe is reused here to hold shell indices.
                cisframe = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedShellIndex(ispoint, i1);
                // Only shells whose GetShellType returns 1 count, and their section index is
                // looked up in the slab store rather than the frame-section store.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(cisframe) == 1)
                {
                    Section1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(cisframe);
                    // A missing slab, or a thickness not above the current maximum, leaves a
                    // unchanged.
                    if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(Section1, out var csSlab) && csSlab != null && csSlab.Thickness > a) a = csSlab.Thickness;
                }
            }
            return a;
        }

        //Closest available tie sizes from Data	
        public static double GetTieDiameter(double BarDR)
        {
            // Takes one third of the bar diameter, rounds it up, and then raises it to the next
            // size in 6, 8, 10, 12. BarDR 20 gives ceil(6.67) = 7, mapped to 8; 25 gives 9, mapped
            // to 10; 32 gives 11, mapped to 12; 16 gives 6, kept as 6.
            double a = 0;
            double b = Math.Ceiling(BarDR / 3);
            // The ifs run in sequence but never cascade. Each mapped value is even and was already
            // tested by an earlier line; for example, 9 becomes 10, which then fails the 8 and 7
            // checks.
            if (b == 12) { b = 12; }
            if (b == 11) { b = 12; }
            if (b == 10) { b = 10; }
            if (b == 9) { b = 10; }
            if (b == 8) { b = 8; }
            if (b == 7) { b = 8; }
            // Any value below 7, including results from zero or negative input, becomes 6. Values
            // above 12 pass through unrounded, so BarDR 40 gives ceil(13.33) = 14.
            if (b < 7) { b = 6; }
            // After the mapping b is at least 6 for any numeric input, so this always copies b. A
            // NaN input leaves b as NaN, this comparison is false, and 0 is returned.
            if (a < b) { a = b; }
            return a;
        }
    }
}
