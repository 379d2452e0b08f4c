/*
 * Turns analysis results for a selected group of beams, or a strip's parts, into required
 * reinforcement, first for each beam and then for each support and span. The first pass visits
 * each beam and splits its analysis stations into left, middle and right zones. It reduces each
 * zone to moment values and peak shear and torsion, loads the section geometry and materials into
 * the shared design model, and reads back flexural and shear areas. The second pass walks the
 * spans in order. At each support it pairs one beam's right end with the next beam's left end, and
 * it takes span values from the middle third of each span. Results land in field arrays indexed by
 * support or span number, and those arrays are reallocated on every call.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace MIBEZO
{
    partial class ForBeamDesigner
    {
        /// <summary>
        /// SelectedJaez picks the beam group or strip whose results are read. When hala is 1, the
        /// method also fills per-station top and bottom areas in ReinBeamT and ReinBeamB. Nothing
        /// past the reallocations runs unless an analysis flag is set, so in that case the output
        /// arrays stay zero.
        /// </summary>
        public void CalculateReinforcement(int SelectedJaez , int hala)
        {
            // Per-beam working arrays, indexed by beam position j from 1 to mBeams. Slot 0 and the
            // slots past mBeams are never written by the beam loop and stay 0, and the support
            // pass reads slot 0 as the beam before the first. L, M and R are the left, middle and
            // right zones of a beam, and Up and Dn are top and bottom steel. A value of -1 marks a
            // zone where design failed.
            double[] AreaUpL = new double[mBeams + 3];
            double[] AreaDnL = new double[mBeams + 3];
            double[] AreaUpR = new double[mBeams + 3];
            double[] AreaDnR = new double[mBeams + 3];
            double[] AreaUpM = new double[mBeams + 3];
            double[] AreaDnM = new double[mBeams + 3];
            double[] ShearAreaL = new double[mBeams + 3];
            double[] ShearAreaR = new double[mBeams + 3];
            double[] ShearAreaM = new double[mBeams + 3];
            double[] ShearValL = new double[mBeams + 3];
            double[] ShearValR = new double[mBeams + 3];
            double[] ShearValM = new double[mBeams + 3];
            double[] TorsionValL = new double[mBeams + 3];
            double[] TorsionValR = new double[mBeams + 3];
            double[] TorsionValM = new double[mBeams + 3];
            double[] AlL = new double[mBeams + 3];
            double[] AlR = new double[mBeams + 3];
            double[] AlM = new double[mBeams + 3];
            double[] MomentPosL = new double[mBeams + 3];
            double[] MomentNegL = new double[mBeams + 3];
            double[] MomentPosM = new double[mBeams + 3];
            double[] MomentNegM = new double[mBeams + 3];
            double[] MomentPosR = new double[mBeams + 3];
            double[] MomentNegR = new double[mBeams + 3];

            // Section data for the current beam, overwritten for every beam. In frame mode, a
            // section that cannot be found leaves 0s and an empty name.
            double Width = 0;
            double Height = 0;
            int ConcMAt = 0;
            int SteelMatT = 0;
            int SteelMatB = 0;
            double CoverT = 0;
            double CoverB = 0;
            double FlangeW = 0;
            double FlangeT = 0;
            double FlangeWB = 0;
            double FlangeTB = 0;
            double WebT = 0;
            double WebTB = 0;
            string SECTIONNAME = "";


            // Output arrays are replaced with fresh 100-slot arrays on each call, so results from
            // a previous group never carry over. Support and span indices j must therefore stay
            // below 100.
            MomentUpSu = new double[100];
            MomentDnSu = new double[100];
            ShearSuL  = new double[100];
            ShearSuR =new double[100];
            ShearSp =new double[100];
            ShearSuLVal = new double[100];
            ShearSuRVal = new double[100];
            ShearSpVal = new double[100]; 
            MomentUpSp = new double[100];
            MomentDnSp = new double[100];
            ShearSp = new double[100];


            MomentUpSp = new double[100];
            MomentDnSp = new double[100];
            DesignMPosSp = new double[100];
            DesignMNegSp = new double[100];
            DesignMPosSu = new double[100];
            DesignMNegSu = new double[100];

            // Torsion outputs hold the peak torsion per support side and per span. They also hold
            // the longitudinal torsion steel Al, which is later merged into the top and bottom
            // areas.
            TorsionSpVal = new double[100];
            TorsionSuLVal = new double[100];
            TorsionSuRVal = new double[100];
            TorsionAlSp = new double[100];
            TorsionAlSuL = new double[100];
            TorsionAlSuR = new double[100];


            // Per-station arrays are rebuilt only when hala is 1. Each row has 100 slots, so a
            // beam's AnalysisStation count must stay under 100.
            if (hala ==1){
                ReinBeamT = new double[mBeams + 1, 100];
                 ReinBeamB = new double[mBeams + 1, 100];
            }

            if (Myglobals.IfAnalysis != 0 || Myglobals.IfAnalysisBeam != 0)
            {
                // Maps a 1-based steel ordinal to its material number: the m2-th steel material
                // found in the scan lands at MaterialType1[m2]. If materials 2 and 5 are steel,
                // MaterialType1[1] is 2 and MaterialType1[2] is 5. Slot 0 stays 0, so a rebar
                // choice of 0 yields material 0.
                int[] MaterialType1 = new int[Material.Number + 1];
                int m2 = 0;
                for (int n = 1; n <= Material.Number; n++)
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(n).MType == eMatType.STEEL)
                    {
                        m2++;
                        MaterialType1[m2] = n;
                    }

                // First pass: one iteration per selected beam. ker also serves as the row j in the
                // ResultValue arrays and in the per-beam arrays.
                for (int ker = 1; ker <= mBeams; ker++)
                {
                    int TheBeam = selectedBeams2[ker];
                    int AnalysisStation = 0;
                    int SectionNumber = 0;
                    // Frame mode takes the station count and the section from the structural model
                    // for the real frame number. Strip mode replaces TheBeam with the part index
                    // and uses that index as its section number, so the section data come from the
                    // Strip arrays below.
                    if (Myglobals.ItIsStripDesigner == 0)
                    {
                        AnalysisStation = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(TheBeam);
                        SectionNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(TheBeam);
                    }

                    if (Myglobals.ItIsStripDesigner == 1)
                    {
                        TheBeam = ker;
                        AnalysisStation = Strip.PartSecNumbers[SelectedJaez, TheBeam];
                        SectionNumber = ker;
                    }

                    int j = ker;
                    double V2 = 0;
                    double M30 = 0;
                    double PosL = 0, NegL = 0, PosM = 0, NegM = 0, PosR = 0, NegR = 0;
                    double ShearMaxL = 0, ShearMaxR = 0, ShearMaxM = 0;
                    double TorsionMaxL = 0, TorsionMaxR = 0, TorsionMaxM = 0;
                    // Stations 0..AnalysisStation are cut into thirds. With AnalysisStation = 10,
                    // DezLen = 3 and LeftLen = 10 - 3 - 3 = 4. That gives a left zone of 0..3, a
                    // middle zone of 3..7 and a right zone of 7..10, so stations 3 and 7 are read
                    // by both neighbouring zones. Len only feeds the LeftLen calculation.
                    int DezLen = AnalysisStation / 3, Len = DezLen, LeftLen = AnalysisStation - DezLen - Len;
                    for (int i = 0; i <= DezLen; i++)
                    {
                        // ReadZoneMoment updates PosL and NegL through ref from station i, so
                        // after the loop they hold this zone's moment values. Shear and torsion
                        // keep the largest absolute value seen, starting from 0.
                        ReadZoneMoment(j, i, ref PosL, ref NegL);
                        V2 = ResultValue2D[j, i];
                        if (Math.Abs(V2) > ShearMaxL) ShearMaxL = Math.Abs(V2);
                        if (Math.Abs(ResultValue6D[j, i]) > TorsionMaxL) TorsionMaxL = Math.Abs(ResultValue6D[j, i]);
                    }

                    for (int i = DezLen ; i <= DezLen + LeftLen; i++)
                    {
                        ReadZoneMoment(j, i, ref PosM, ref NegM);
                        V2 = ResultValue2D[j, i];
                        if (Math.Abs(V2) > ShearMaxM) ShearMaxM = Math.Abs(V2);
                        if (Math.Abs(ResultValue6D[j, i]) > TorsionMaxM) TorsionMaxM = Math.Abs(ResultValue6D[j, i]);
                    }

                    for (int i = DezLen + LeftLen ; i <= AnalysisStation; i++)
                    {
                        ReadZoneMoment(j, i, ref PosR, ref NegR);
                        V2 = ResultValue2D[j, i];
                        if (Math.Abs(V2) > ShearMaxR) ShearMaxR = Math.Abs(V2);
                        if (Math.Abs(ResultValue6D[j, i]) > TorsionMaxR) TorsionMaxR = Math.Abs(ResultValue6D[j, i]);
                    }
                    // Zone moments are divided by 1000 before storage, the same scaling the
                    // flexure loop applies to M30.
                    MomentPosL[j] = PosL / 1000;
                    MomentNegL[j] = NegL / 1000;
                    MomentPosM[j] = PosM / 1000;
                    MomentNegM[j] = NegM / 1000;
                    MomentPosR[j] = PosR / 1000;
                    MomentNegR[j] = NegR / 1000;
                    if (Myglobals.ItIsStripDesigner == 0)
                    {
                        MIBEZO.Classes.StructuralSection eA3;
                        // Each property repeats the section lookup. When the section is missing or
                        // null the value is 0, or an empty name, and each dimension is multiplied
                        // by 1000 before it is handed to the design model.
                        Width = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA3) || eA3 == null) ? eA3.B : 0) * 1000;
                        MIBEZO.Classes.StructuralSection eA4;
                        Height = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA4) || eA4 == null) ? eA4.D : 0) * 1000;
                        MIBEZO.Classes.StructuralSection eA5;
                        FlangeW = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA5) || eA5 == null) ? eA5.BF : 0) * 1000; //===Bf
                        MIBEZO.Classes.StructuralSection eA6;
                        FlangeT = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA6) || eA6 == null) ? eA6.TF : 0) * 1000;//===Tf
                        MIBEZO.Classes.StructuralSection eD2;
                        FlangeWB = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eD2) || eD2 == null) ? eD2.BFB : 0) * 1000;//bottom flange width
                        MIBEZO.Classes.StructuralSection eD3;
                        FlangeTB = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eD3) || eD3 == null) ? eD3.TFB : 0) * 1000;//bottom flange Thik
                        MIBEZO.Classes.StructuralSection eA7;
                        WebT = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA7) || eA7 == null) ? eA7.TW : 0) * 1000; //===Tw
                        MIBEZO.Classes.StructuralSection eD4;
                        WebTB = (!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eD4) || eD4 == null) ? eD4.TWB : 0) * 1000;// == Tw Bottom

                        MIBEZO.Classes.StructuralSection eA8;
                        SECTIONNAME = !(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA8) || eA8 == null) ? eA8.Designation : string.Empty;
                        MIBEZO.Classes.StructuralSection eA9;
                        ConcMAt = !(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA9) || eA9 == null) ? eA9.Material : 0;
                        MIBEZO.Classes.StructuralSection eB4;
                        // RebarMaterial1 and RebarMaterial2 are used as steel ordinals into
                        // MaterialType1, not as material numbers. A missing section reads slot 0
                        // and gives material 0.
                        SteelMatT = MaterialType1[!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eB4) || eB4 == null) ? eB4.RebarMaterial1 : 0];
                        MIBEZO.Classes.StructuralSection eB5;
                        SteelMatB = MaterialType1[!(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eB5) || eB5 == null) ? eB5.RebarMaterial2 : 0];

                        MIBEZO.Classes.StructuralSection eA1;
                        // CoverT takes the section's bottom cover and CoverB its top cover. They
                        // are assigned to CoverBottom and CoverTop on the design model below, so
                        // bottom stays bottom and top stays top.
                        CoverT = !(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA1) || eA1 == null) ? eA1.CoverBottom : 0;
                        MIBEZO.Classes.StructuralSection eA2;
                        CoverB = !(!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionNumber, out eA2) || eA2 == null) ? eA2.CoverTop : 0;
                    }

                    if (Myglobals.ItIsStripDesigner == 1)
                    {
                        Width = Strip.PartW[SelectedJaez, SectionNumber] * 1000;
                        Height = Strip.PartH[SelectedJaez, SectionNumber] * 1000;
                        FlangeW = Strip.PartBF[SelectedJaez, SectionNumber] * 1000;
                        FlangeT = Strip.PartTF[SelectedJaez, SectionNumber] * 1000;
                        WebT = Strip.PartTW[SelectedJaez, SectionNumber] * 1000;
                        WebTB = Strip.PartTWB[SelectedJaez, SectionNumber] * 1000;
                        SECTIONNAME = Strip.PartSEC[SelectedJaez, SectionNumber];

                        // Concrete material comes from the slab section of the shell the part lies
                        // on. If that slab cannot be found, ConcMAt keeps the previous beam's
                        // value, or 0 on the first beam, which the default below turns into 1.
                        int Mid = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(Strip.PartSL[SelectedJaez, SectionNumber]);
                        MIBEZO.Classes.StructuralSlab eA0;
                        if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(Mid, out eA0) && eA0 != null) ConcMAt = eA0.MaterialIndex;

                        // Top and bottom steel both use the strip's single rebar choice, again
                        // through the steel ordinal map.
                        SteelMatT = MaterialType1[Strip.Rebar[SelectedJaez]];
                        SteelMatB = MaterialType1[Strip.Rebar[SelectedJaez]];

                        CoverT = Strip.CoverBottom[SelectedJaez];
                        CoverB = Strip.CoverTop[SelectedJaez];

                        // Zero values get fixed defaults: material 1 for concrete and steel, and a
                        // cover of 25. Frame mode has no such fallback.
                        if (ConcMAt == 0) ConcMAt = 1;
                        if (SteelMatT == 0) SteelMatT = 1;
                        if (SteelMatB == 0) SteelMatB = 1;
                        if (CoverT == 0) CoverT = 25;
                        if (CoverB == 0) CoverB = 25;
                    }


                    // The design model is one shared object, so every property set here stays in
                    // force for all of this beam's flexure and shear calls. These assignments must
                    // therefore come before those calls.
                    FrameConcreteDesignModel.SEC = SECTIONNAME;
                    FrameConcreteDesignModel.WidthRec = Width;
                    FrameConcreteDesignModel.HeightRec = Height;
                    FrameConcreteDesignModel.BF = FlangeW;
                    FrameConcreteDesignModel.TF = FlangeT;
                    FrameConcreteDesignModel.BFB = FlangeWB;
                    FrameConcreteDesignModel.TFB = FlangeTB;
                    FrameConcreteDesignModel.TW = WebT;
                    FrameConcreteDesignModel.TWB = WebTB;
                    FrameConcreteDesignModel.CoverBottom = CoverT;
                    FrameConcreteDesignModel.CoverTop = CoverB;
                    // Side cover reuses the bottom cover value; no separate side cover is read.
                    FrameConcreteDesignModel.CoverSide = CoverT;
                    FrameConcreteDesignModel.SteelMaterialID = SteelMatT;
                    FrameConcreteDesignModel.SteelMaterial2ID = SteelMatB;
                    FrameConcreteDesignModel.ConcreteMaterial = ConcMAt;


        
                    // Pass i = 1 designs for the positive zone moment and pass i = 2 for the
                    // negative one, at the left, right and middle zones in turn. Each zone keeps
                    // the larger required area over both passes.
                    for (int i = 1; i <= 2; i++) //====================TOP-BOT FLEXURE
                    {
                        if (i == 1) M30 = PosL / 1000;
                        if (i == 2) M30 = NegL / 1000;

                        FrameConcreteDesignModel.M30 = M30;
                        // The mode argument is 2 in strip mode and 1 otherwise. The call leaves
                        // its results in ReinforcementAmount1 and ReinforcementAmount2, which are
                        // stored as the Up and Dn areas.
                        FrameConcreteDesignModel.FindReinforcementBeams(Myglobals.ItIsStripDesigner == 1 ? 2 : 1, SECTIONNAME);


                        // -1 from the design model marks a failed design, and it sticks. The
                        // update below requires the stored value not to be -1, so a later
                        // successful pass cannot overwrite a failure. For example, 420 on pass 1
                        // and -1 on pass 2 leaves -1, and -1 then 420 also leaves -1.
                        if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                        {
                            AreaUpL[j] = -1;
                        }
                        else
                        {
                            // Keeps the larger of the stored and new areas. For example, 300 from
                            // the positive pass and 450 from the negative pass leaves 450.
                            if (FrameConcreteDesignModel.ReinforcementAmount1 > AreaUpL[j] & AreaUpL[j] != -1)
                            {
                                AreaUpL[j] = FrameConcreteDesignModel.ReinforcementAmount1;
                            }
                        }


                        if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                        {
                            AreaDnL[j] = -1;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount2 > AreaDnL[j] & AreaDnL[j] != -1)
                            {
                                AreaDnL[j] = FrameConcreteDesignModel.ReinforcementAmount2;
                            }
                        }


                        // Right zone, same procedure. It reuses the model state set above and
                        // changes only M30.
                        if (i == 1) M30 = PosR / 1000;
                        if (i == 2) M30 = NegR / 1000;
                        FrameConcreteDesignModel.M30 = M30;
                        FrameConcreteDesignModel.FindReinforcementBeams(Myglobals.ItIsStripDesigner == 1 ? 2 : 1, SECTIONNAME);


                        if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                        {
                            AreaUpR[j] = -1;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount1 > AreaUpR[j] & AreaUpR[j] != -1)
                            {
                                AreaUpR[j] = FrameConcreteDesignModel.ReinforcementAmount1;
                            }
                        }


                        if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                        {
                            AreaDnR[j] = -1;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount2 > AreaDnR[j] & AreaDnR[j] != -1)
                            {
                                AreaDnR[j] = FrameConcreteDesignModel.ReinforcementAmount2;
                            }
                        }


                        // Middle zone, same rules as the two ends.
                        if (i == 1) M30 = PosM / 1000;
                        if (i == 2) M30 = NegM / 1000;
                        FrameConcreteDesignModel.M30 = M30;
                        FrameConcreteDesignModel.FindReinforcementBeams(Myglobals.ItIsStripDesigner == 1 ? 2 : 1, SECTIONNAME);
                        if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                        {
                            AreaUpM[j] = -1;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount1 > AreaUpM[j] & AreaUpM[j] != -1)
                            {
                                AreaUpM[j] = FrameConcreteDesignModel.ReinforcementAmount1;
                            }
                        }


                        if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                        {
                            AreaDnM[j] = -1;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount2 > AreaDnM[j] & AreaDnM[j] != -1)
                            {
                                AreaDnM[j] = FrameConcreteDesignModel.ReinforcementAmount2;
                            }
                        }
                    } //======================================================================                   

                    // Per-station design: each station's moment from ResultValue3D goes through
                    // KeepStationFlexure, which fills that station's top and bottom area through
                    // ref.
                    if (hala == 1)
                    {
                        for (int st = 0; st <= AnalysisStation; st++)
                        {
                            double ReinBeamT_ = 0, ReinBeamB_ = 0;
                            KeepStationFlexure(ResultValue3D[j, st] / 1000, SECTIONNAME, ref ReinBeamT_, ref ReinBeamB_, true);
                            // When DesignFromExtremes is set, the minimum design envelope at the
                            // same station is also run, with the last argument false. It updates
                            // the same two values, so the station's result reflects both moment
                            // samples.
                            if (DesignFromExtremes) KeepStationFlexure(MomentSample(ResultValue3MinDesign, j, st) / 1000, SECTIONNAME, ref ReinBeamT_, ref ReinBeamB_, false);
                            ReinBeamT[j, st] = ReinBeamT_;
                            ReinBeamB[j, st] = ReinBeamB_;

                        }

                    }

                    // Shear and torsion design runs for every frame beam. In strip mode it runs
                    // only for parts whose PartProType is 3 or more, and skipped parts keep 0
                    // shear area, shear, torsion and Al.
                    if (!(Myglobals.ItIsStripDesigner == 1 && Strip.PartProType[SelectedJaez, TheBeam] < 3))
                    {
                        // The zone's positive and negative moments are passed before the shear
                        // call. P then carries the zone's peak shear and T30 its peak torsion,
                        // both divided by 1000.
                        FrameConcreteDesignModel.SetShearTensionCover(PosL, NegL);
                        FrameConcreteDesignModel.P = ShearMaxL / 1000;
                        FrameConcreteDesignModel.T30 = TorsionMaxL / 1000;
                        // Bent-up bar shear is estimated for the left end with true and for the
                        // right end with false. The middle zone gets 0.
                        FrameConcreteDesignModel.BentUpShearKN = EstimateBentUpVbKN(ker, true);
                        // The shear call leaves the stirrup area in ReinforcementAmount and the
                        // longitudinal torsion steel in ReinforcementAmountAl.
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(100);


                        // A failed shear design stores -1 and zeroes the shear, torsion and Al
                        // values, so they add nothing to later maxima.
                        if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                        {
                            ShearAreaL[j] = -1;
                            ShearValL[j] = 0;
                            TorsionValL[j] = 0;
                            AlL[j] = 0;
                        }
                        else
                        {
                            // The stored area starts at 0 and each zone is designed once, so this
                            // branch runs for any positive result. A result of exactly 0 leaves
                            // shear, torsion and Al at 0 as well.
                            if (FrameConcreteDesignModel.ReinforcementAmount > ShearAreaL[j] & ShearAreaL[j] != -1)
                            {
                                ShearAreaL[j] = FrameConcreteDesignModel.ReinforcementAmount;
                                ShearValL[j] = Math.Abs(ShearMaxL);
                                TorsionValL[j] = Math.Abs(TorsionMaxL);
                                AlL[j] = FrameConcreteDesignModel.ReinforcementAmountAl;
                            }
                        }//======================================================================

                        FrameConcreteDesignModel.SetShearTensionCover(PosR, NegR);
                        FrameConcreteDesignModel.P = ShearMaxR / 1000;
                        FrameConcreteDesignModel.T30 = TorsionMaxR / 1000;
                        FrameConcreteDesignModel.BentUpShearKN = EstimateBentUpVbKN(ker, false);
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(100);

                        if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                        {
                            ShearAreaR[j] = -1;
                            ShearValR[j] = 0;
                            TorsionValR[j] = 0;
                            AlR[j] = 0;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount > ShearAreaR[j] & ShearAreaR[j] != -1)
                            {
                                ShearAreaR[j] = FrameConcreteDesignModel.ReinforcementAmount;
                                ShearValR[j] = Math.Abs(ShearMaxR);
                                TorsionValR[j] = Math.Abs(TorsionMaxR);
                                AlR[j] = FrameConcreteDesignModel.ReinforcementAmountAl;
                            }
                        }//======================================================================


                        FrameConcreteDesignModel.SetShearTensionCover(PosM, NegM);
                        FrameConcreteDesignModel.P = ShearMaxM / 1000;
                        FrameConcreteDesignModel.T30 = TorsionMaxM / 1000;
                        FrameConcreteDesignModel.BentUpShearKN = 0;
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(100);


                        if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                        {
                            ShearAreaM[j] = -1;
                            ShearValM[j] = 0;
                            TorsionValM[j] = 0;
                            AlM[j] = 0;
                        }
                        else
                        {
                            if (FrameConcreteDesignModel.ReinforcementAmount > ShearAreaM[j] & ShearAreaM[j] != -1)
                            {
                                ShearAreaM[j] = FrameConcreteDesignModel.ReinforcementAmount;
                                ShearValM[j] = Math.Abs(ShearMaxM);
                                TorsionValM[j] = Math.Abs(TorsionMaxM);
                                AlM[j] = FrameConcreteDesignModel.ReinforcementAmountAl;
                            }
                        }//======================================================================
                    }
                    // Left and right are swapped in beam-analysis mode, and for a frame when the
                    // station map reports reversed stations. After the swap, the support pass,
                    // which pairs R of one beam with L of the next, reads the intended ends.
                    // Middle-zone values are not swapped.
                    bool reverseStations = Myglobals.IfAnalysisBeam == 1
                                           || (Myglobals.ItIsStripDesigner == 0 &&
                                               FrameDesignAnalysisStationMap.NeedReverseStations(selectedBeams2[ker], anystart[ker]));
                    if (reverseStations)
                    {
                        double temp = AreaUpL[j];
                        AreaUpL[j] = AreaUpR[j];
                        AreaUpR[j] = temp;
                        temp = AreaDnL[j];
                        AreaDnL[j] = AreaDnR[j];
                        AreaDnR[j] = temp;
                        temp = ShearAreaL[j];
                        ShearAreaL[j] = ShearAreaR[j];
                        ShearAreaR[j] = temp;
                        temp = ShearValL[j];
                        ShearValL[j] = ShearValR[j];
                        ShearValR[j] = temp;
                        temp = TorsionValL[j];
                        TorsionValL[j] = TorsionValR[j];
                        TorsionValR[j] = temp;
                        temp = AlL[j];
                        AlL[j] = AlR[j];
                        AlR[j] = temp;
                        temp = MomentPosL[j];
                        MomentPosL[j] = MomentPosR[j];
                        MomentPosR[j] = temp;
                        temp = MomentNegL[j];
                        MomentNegL[j] = MomentNegR[j];
                        MomentNegR[j] = temp;
                    }
                }





                // Second pass: m is the span count, taken from the group element in frame mode and
                // equal to mBeams in strip mode, one span per part. The loop runs to m + 1 because
                // there is one more support than spans.
                int m = 0;
                if (Myglobals.ItIsStripDesigner == 0) m = ((MainForm)Fm).JaezElement[SelectedJaez].SpanNumber;
                if (Myglobals.ItIsStripDesigner == 1) m = mBeams;
                // mCount is the position of the first beam of span j and mCount1 the last. Support
                // j lies between beam mCount - 1 and beam mCount.
                int mCount = 1;
                int mCount1 = 0;
                for (int j = 1; j <= m + 1; j++)
                {
                    int s = 0;
                    if (Myglobals.ItIsStripDesigner == 0) s = ((MainForm)Fm).JaezElement[SelectedJaez].SpanBeamsNumber[j];
                    if (Myglobals.ItIsStripDesigner == 1) s = 1;
                    // For spans of 2 and 3 beams, j = 1 gives mCount 1 and mCount1 2, and j = 2
                    // gives mCount 3 and mCount1 5.
                    mCount1 = mCount + s - 1;

                    double Mu_ = 0;


                    // Support steel takes the larger area of the two beam ends that meet there;
                    // 450 against 380 gives 450. At j = 1, mCount - 1 is slot 0, which the beam
                    // loop never fills, so it reads 0 and the first beam's left end decides.
                    double Max1 = AreaUpL[mCount];
                    double Max2 = AreaUpR[mCount - 1];


                    if (Max1 > Max2)
                    {
                        Mu_ = AreaUpL[mCount];
                    }
                    else
                    {
                        Mu_ = AreaUpR[mCount - 1];
                    }

                    // A failure at either end overrides the maximum: -1 against 500 gives -1.
                    if (Max1 == -1 || Max2 == -1) Mu_ = -1;
                    MomentUpSu[j] = Math.Round(Mu_, 0);

                    Max1 = AreaDnL[mCount];
                    Max2 = AreaDnR[mCount - 1];

                    if (Max1 > Max2)
                    {
                        Mu_ = AreaDnL[mCount];
                    }
                    else
                    {
                        Mu_ = AreaDnR[mCount - 1];
                    }
                    if (Max1 == -1 || Max2 == -1) Mu_ = -1;
                    MomentDnSu[j] = Math.Round(Mu_, 0);

                    // Design moments at the support take the larger positive moment and the
                    // smaller, most negative, negative moment of the two ends. The bounds checks
                    // give 0 for an index outside the arrays.
                    double MomentPositiveCase1 = mCount < MomentPosL.Length ? MomentPosL[mCount] : 0;
                    double MomentPositiveCase2 = !(mCount - 1 < 0 || mCount - 1 >= MomentPosR.Length) ? MomentPosR[mCount - 1] : 0;
                    DesignMPosSu[j] = MomentPositiveCase1 > MomentPositiveCase2 ? MomentPositiveCase1 : MomentPositiveCase2;
                    double MomentNegativeCase1 = mCount < MomentNegL.Length ? MomentNegL[mCount] : 0;
                    double MomentNegativeCase2 = !(mCount - 1 < 0 || mCount - 1 >= MomentNegR.Length) ? MomentNegR[mCount - 1] : 0;
                    DesignMNegSu[j] = MomentNegativeCase1 < MomentNegativeCase2 ? MomentNegativeCase1 : MomentNegativeCase2;

                    // The left side of support j is the right end of the previous beam, and the
                    // right side is the left end of the next beam. Shear, torsion and Al follow
                    // the same pairing.
                    ShearSuL[j] = Math.Round(ShearAreaR[mCount - 1], 0);
                    ShearSuR[j] = Math.Round(ShearAreaL[mCount], 0);
                    ShearSuLVal[j] = ShearValR[mCount - 1];
                    ShearSuRVal[j] = ShearValL[mCount];
                    TorsionSuLVal[j] = TorsionValR[mCount - 1];
                    TorsionSuRVal[j] = TorsionValL[mCount];
                    TorsionAlSuL[j] = AlR[mCount - 1];
                    TorsionAlSuR[j] = AlL[mCount];

                    double MergedUpSu, MergedDnSu;
                    // The larger Al of the two sides is folded into the top and bottom support
                    // areas by MergeTorsionLongitudinal. The merged, rounded values replace the
                    // flexural ones.
                    double AlSu = TorsionAlSuL[j] > TorsionAlSuR[j] ? TorsionAlSuL[j] : TorsionAlSuR[j];
                    AmsLiveBeamRc.MergeTorsionLongitudinal(MomentUpSu[j], MomentDnSu[j], AlSu, out MergedUpSu, out MergedDnSu);
                    MomentUpSu[j] = Math.Round(MergedUpSu, 0);
                    MomentDnSu[j] = Math.Round(MergedDnSu, 0);

                    // A span built from several beams takes its values from the middle third of
                    // the span. A single-beam span uses that beam's middle zone directly, which is
                    // always the case in strip mode, where s is 1.
                    if (s != 1)
                    {
                        double A = 0;
                        if (Myglobals.ItIsStripDesigner == 0) A = ((MainForm)Fm).JaezElement[SelectedJaez].SpanLength[j];
                        if (Myglobals.ItIsStripDesigner == 1) A = Strip.PartL[SelectedJaez, j];
                        // Middle-third bounds, measured from the span start. A 9-long span of
                        // three 3-long beams gives bounds of 3 and 6. Beam 1 then contributes its
                        // right end (at 3), beam 2 its left end, midpoint and right end (3, 4.5,
                        // 6), and beam 3 its left end (at 6).
                        double Xsect1 = A / 3;
                        double Xsect2 = 2 * A / 3;

                        double M1g = 0, M2g = 0, M3g = 0;
                        double V1p = 0, T1p = 0, Alp = 0;
                        double MUp4el1g = 0, MUp4el3g = 0;
                        double LastLen = 0;

                        for (int q = 1; q <= s; q++)
                        {
                            int SelectedBeam = ((MainForm)Fm).JaezElement[SelectedJaez].SpanBeams[j, q];
                            double L = 0;
                            if (Myglobals.ItIsStripDesigner == 0) L = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(SelectedBeam);
                            if (Myglobals.ItIsStripDesigner == 1) L = Strip.PartL[SelectedJaez, q];

                            // LastLen accumulates beam lengths in SpanBeams order, so BeamS,
                            // BeamMid and BeamE are positions along the span.
                            double BeamS = LastLen;
                            double BeamMid = LastLen + L / 2;
                            double BeamE = LastLen + L;
                            LastLen = LastLen + L;
                            // iBeam maps the q-th beam of the span back to its row in the per-beam
                            // arrays.
                            int iBeam = mCount + q - 1;
                            // Each end or midpoint that lies in the middle third folds that zone's
                            // results into the span maxima. Areas keep -1 sticky as in flexure:
                            // once M1g, M2g or M3g is -1, no later value replaces it. The positive
                            // moment keeps the largest value and the negative moment the smallest,
                            // both starting from 0.
                            if (BeamS >= Xsect1 && BeamS <= Xsect2)
                            {
                                if (M1g < AreaUpL[iBeam] && M1g != -1) M1g = AreaUpL[iBeam];
                                if (AreaUpL[iBeam] == -1) M1g = -1;
                                if (M2g < AreaDnL[iBeam] && M2g != -1) M2g = AreaDnL[iBeam];
                                if (AreaDnL[iBeam] == -1) M2g = -1;
                                if (M3g < ShearAreaL[iBeam] && M3g != -1) M3g = ShearAreaL[iBeam];
                                if (ShearAreaL[iBeam] == -1) M3g = -1;
                                if (V1p < ShearValL[iBeam]) V1p = ShearValL[iBeam];
                                if (T1p < TorsionValL[iBeam]) T1p = TorsionValL[iBeam];
                                if (Alp < AlL[iBeam]) Alp = AlL[iBeam];
                                if (MomentPosL[iBeam] > MUp4el1g) MUp4el1g = MomentPosL[iBeam];
                                if (MomentNegL[iBeam] < MUp4el3g) MUp4el3g = MomentNegL[iBeam];
                            }


                            // A beam end inside the middle third contributes the right-zone
                            // results.
                            if (BeamE >= Xsect1 && BeamE <= Xsect2)
                            {
                                if (M1g < AreaUpR[iBeam] && M1g != -1) M1g = AreaUpR[iBeam];
                                if (AreaUpR[iBeam] == -1) M1g = -1;
                                if (M2g < AreaDnR[iBeam] && M2g != -1) M2g = AreaDnR[iBeam];
                                if (AreaDnR[iBeam] == -1) M2g = -1;
                                if (M3g < ShearAreaR[iBeam] && M3g != -1) M3g = ShearAreaR[iBeam];
                                if (ShearAreaR[iBeam] == -1) M3g = -1;
                                if (V1p < ShearValR[iBeam]) V1p = ShearValR[iBeam];
                                if (T1p < TorsionValR[iBeam]) T1p = TorsionValR[iBeam];
                                if (Alp < AlR[iBeam]) Alp = AlR[iBeam];
                                if (MomentPosR[iBeam] > MUp4el1g) MUp4el1g = MomentPosR[iBeam];
                                if (MomentNegR[iBeam] < MUp4el3g) MUp4el3g = MomentNegR[iBeam];
                            }
                            // A beam midpoint inside the middle third contributes the middle-zone
                            // results.
                            if (BeamMid >= Xsect1 && BeamMid <= Xsect2)
                            {
                                if (M1g < AreaUpM[iBeam] && M1g != -1) M1g = AreaUpM[iBeam];
                                if (AreaUpM[iBeam] == -1) M1g = -1;
                                if (M2g < AreaDnM[iBeam] && M2g != -1) M2g = AreaDnM[iBeam];
                                if (AreaDnM[iBeam] == -1) M2g = -1;
                                if (M3g < ShearAreaM[iBeam] && M3g != -1) M3g = ShearAreaM[iBeam];
                                if (ShearAreaM[iBeam] == -1) M3g = -1;
                                if (V1p < ShearValM[iBeam]) V1p = ShearValM[iBeam];
                                if (T1p < TorsionValM[iBeam]) T1p = TorsionValM[iBeam];
                                if (Alp < AlM[iBeam]) Alp = AlM[iBeam];
                                if (MomentPosM[iBeam] > MUp4el1g) MUp4el1g = MomentPosM[iBeam];
                                if (MomentNegM[iBeam] < MUp4el3g) MUp4el3g = MomentNegM[iBeam];
                            }
                        }

                        // Span areas are rounded, then Al is merged into the top and bottom areas
                        // the same way as at supports. If no position fell inside the middle
                        // third, every span value stays 0.
                        MomentUpSp[j] = Math.Round(M1g, 0);
                        MomentDnSp[j] = Math.Round(M2g, 0);
                        ShearSp[j] = Math.Round(M3g, 0);
                        ShearSpVal[j] = V1p;
                        TorsionSpVal[j] = T1p;
                        TorsionAlSp[j] = Alp;

                        double MergedUpSp, MergedDnSp;
                        AmsLiveBeamRc.MergeTorsionLongitudinal(MomentUpSp[j], MomentDnSp[j], TorsionAlSp[j], out MergedUpSp, out MergedDnSp);
                        MomentUpSp[j] = Math.Round(MergedUpSp, 0);
                        MomentDnSp[j] = Math.Round(MergedDnSp, 0);

                        DesignMPosSp[j] = MUp4el1g;
                        DesignMNegSp[j] = MUp4el3g;
                    }
                    else
                    {
                        // Single-beam span: the middle zone of beam mCount gives the span values
                        // directly, and its Al is merged as in the multi-beam case.
                        MomentUpSp[j] = Math.Round(AreaUpM[mCount], 0);
                        MomentDnSp[j] = Math.Round(AreaDnM[mCount], 0);
                        ShearSp[j] = Math.Round(ShearAreaM[mCount], 0);
                        ShearSpVal[j] = ShearValM[mCount];
                        TorsionSpVal[j] = TorsionValM[mCount];
                        TorsionAlSp[j] = AlM[mCount];

                        double MergedUpSp, MergedDnSp;
                        AmsLiveBeamRc.MergeTorsionLongitudinal(MomentUpSp[j], MomentDnSp[j], TorsionAlSp[j], out MergedUpSp, out MergedDnSp);
                        MomentUpSp[j] = Math.Round(MergedUpSp, 0);
                        MomentDnSp[j] = Math.Round(MergedDnSp, 0);

                        DesignMPosSp[j] = MomentPosM[mCount];
                        DesignMNegSp[j] = MomentNegM[mCount];
                    }
                    // Advances to the first beam of the next span, so the next support pairs beam
                    // mCount1 with beam mCount1 + 1.
                    mCount = mCount1 + 1;
                }
            }
        }
    }
}
