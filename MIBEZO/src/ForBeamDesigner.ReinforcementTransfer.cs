/*
 * Moves beam reinforcement between this object's working arrays and two destinations: the
 * BeamDesignerForm reached through F, and the JAEZ records on the MainForm reached through Fm. The
 * RefreshShear and RefreshLongitudinal flags, compared with 1, choose which grouped bar families
 * are copied or cleared. Both clear methods treat "neither flag set" as "clear both". Span-indexed
 * arrays run from 1 to Spans and support-indexed ones from 1 to Spans + 1, so Spans must hold the
 * right count before any copy; LoadDataJaez sets it from the selected JAEZ. Detailed bars,
 * stirrups and shear zones are copied separately, and the JAEZ variant spreads each bar object
 * into parallel arrays.
 */
using System;

namespace MIBEZO
{
    using MIBEZO.Classes;
    using MIBEZO.Core.Model;
    using System.Windows.Forms;

    internal partial class ForBeamDesigner
    {
        /// <summary>
        /// Copies the grouped bar tables into the form (F cast to BeamDesignerForm): shear groups
        /// when RefreshShear is 1, longitudinal groups when RefreshLongitudinal is 1. Only the
        /// first GR rows of each span or support are written. Any rows above the new count keep
        /// whatever the form held before. If both flags are 0, nothing is copied.
        /// </summary>
        public void SetReinforcementBars0()
        {
            // Shear groups come in three families: one per span (Sp), and a left (SuL) and a right
            // (SuR) family at each support.
            if (RefreshShear == 1)
            {
                // Each span's group count is written first, and the inner loop then reads it back
                // from the form. The result matches a bound taken from ShearBarsSpGR[t] directly.
                for (int t = 1; t <= Spans; t++)
                {
                    ((BeamDesignerForm)F).ShearBarsSpGR[t] = ShearBarsSpGR[t];
                    for (int i = 1; i <= ((BeamDesignerForm)F).ShearBarsSpGR[t]; i++)
                    {
                        ((BeamDesignerForm)F).ShearBarsSpNo[t, i] = ShearBarsSpNo[t, i];
                        ((BeamDesignerForm)F).ShearBarsSpD[t, i] = ShearBarsSpD[t, i];
                        ((BeamDesignerForm)F).ShearBarsSpDis[t, i] = ShearBarsSpDis[t, i];
                        ((BeamDesignerForm)F).ShearBarsSpKi[t, i] = ShearBarsSpKi[t, i];
                    }
                }

                // Supports number one more than spans: with Spans = 3, a runs over 1..4, covering
                // both beam ends and the two interior supports.
                for (int a = 1; a <= Spans + 1; a++)
                {
                    ((BeamDesignerForm)F).ShearBarsSuLGR[a] = ShearBarsSuLGR[a];
                    for (int d = 1; d <= ((BeamDesignerForm)F).ShearBarsSuLGR[a]; d++)
                    {
                        ((BeamDesignerForm)F).ShearBarsSuLNo[a, d] = ShearBarsSuLNo[a, d];
                        ((BeamDesignerForm)F).ShearBarsSuLD[a, d] = ShearBarsSuLD[a, d];
                        ((BeamDesignerForm)F).ShearBarsSuLDis[a, d] = ShearBarsSuLDis[a, d];
                        ((BeamDesignerForm)F).ShearBarsSuLKi[a, d] = ShearBarsSuLKi[a, d];
                    }

                    ((BeamDesignerForm)F).ShearBarsSuRGR[a] = ShearBarsSuRGR[a];
                    for (int e = 1; e <= ((BeamDesignerForm)F).ShearBarsSuRGR[a]; e++)
                    {
                        ((BeamDesignerForm)F).ShearBarsSuRNo[a, e] = ShearBarsSuRNo[a, e];
                        ((BeamDesignerForm)F).ShearBarsSuRD[a, e] = ShearBarsSuRD[a, e];
                        ((BeamDesignerForm)F).ShearBarsSuRDis[a, e] = ShearBarsSuRDis[a, e];
                        ((BeamDesignerForm)F).ShearBarsSuRKi[a, e] = ShearBarsSuRKi[a, e];
                    }
                }
            }

            // Longitudinal groups are split into top (Up) and bottom (Dn) layers, each held per
            // support (Su) and per span (Sp); rows carry count (No), diameter (D) and Ki.
            if (RefreshLongitudinal == 1)
            {
                // Support top bars use Spans + 1 slots, the same as the shear support families
                // above.
                for (int c = 1; c <= Spans + 1; c++)
                {
                    ((BeamDesignerForm)F).BarsSuUpGR[c] = BarsSuUpGR[c];
                    for (int l = 1; l <= ((BeamDesignerForm)F).BarsSuUpGR[c]; l++)
                    {
                        ((BeamDesignerForm)F).BarsSuUpNo[c, l] = BarsSuUpNo[c, l];
                        ((BeamDesignerForm)F).BarsSuUpD[c, l] = BarsSuUpD[c, l];
                        ((BeamDesignerForm)F).BarsSuUpKi[c, l] = BarsSuUpKi[c, l];
                    }
                }

                for (int j = 1; j <= Spans; j++)
                {
                    ((BeamDesignerForm)F).BarsSpUpGR[j] = BarsSpUpGR[j];
                    // The bound "n < GR + 1" visits the same rows as "n <= GR" used by the sibling
                    // loops; with GR = 2 it copies rows 1 and 2.
                    for (int n = 1; n < ((BeamDesignerForm)F).BarsSpUpGR[j] + 1; n++)
                    {
                        ((BeamDesignerForm)F).BarsSpUpNo[j, n] = BarsSpUpNo[j, n];
                        ((BeamDesignerForm)F).BarsSpUpD[j, n] = BarsSpUpD[j, n];
                        ((BeamDesignerForm)F).BarsSpUpKi[j, n] = BarsSpUpKi[j, n];
                    }
                }

                for (int k = 1; k <= Spans; k++)
                {
                    ((BeamDesignerForm)F).BarsSpDnGR[k] = BarsSpDnGR[k];
                    for (int p = 1; p <= ((BeamDesignerForm)F).BarsSpDnGR[k]; p++)
                    {
                        ((BeamDesignerForm)F).BarsSpDnNo[k, p] = BarsSpDnNo[k, p];
                        ((BeamDesignerForm)F).BarsSpDnD[k, p] = BarsSpDnD[k, p];
                        ((BeamDesignerForm)F).BarsSpDnKi[k, p] = BarsSpDnKi[k, p];
                    }
                }

                for (int b = 1; b <= Spans + 1; b++)
                {
                    ((BeamDesignerForm)F).BarsSuDnGR[b] = BarsSuDnGR[b];
                    for (int o = 1; o <= ((BeamDesignerForm)F).BarsSuDnGR[b]; o++)
                    {
                        ((BeamDesignerForm)F).BarsSuDnNo[b, o] = BarsSuDnNo[b, o];
                        ((BeamDesignerForm)F).BarsSuDnD[b, o] = BarsSuDnD[b, o];
                        ((BeamDesignerForm)F).BarsSuDnKi[b, o] = BarsSuDnKi[b, o];
                    }
                }
            }
        }

        /// <summary>Clears longitudinal and/or shear (stirrup) reinforcement in the designer form; both when neither is flagged for refresh.</summary>
        public void ClearReinforcement0()
        {
            // A failed cast yields null rather than throwing, so a missing or different form makes
            // the whole method a no-op.
            BeamDesignerForm F0 = F as BeamDesignerForm;
            if (F0 == null)
                return;
            // LoadData0 runs before the flags and Spans are read below, so the loop bounds use
            // whatever state that call leaves behind.
            LoadData0();
            bool cLong = (RefreshLongitudinal == 1);
            bool cShear = (RefreshShear == 1);
            // With both flags at 0 the call still clears everything, unlike SetReinforcementBars0,
            // which copies nothing in that case.
            if (!cLong && !cShear)
            {
                cLong = true;
                cShear = true;
            }
            if (cLong)
            {
                for (int t = 1; t <= Spans; t++)
                {
                    F0.BarsSpUpGR[t] = 0;
                    F0.BarsSpDnGR[t] = 0;
                    int i = 1;
                    // Row slots 1 through 49 are zeroed for every span, whatever the current group
                    // count, so stale rows beyond the count are wiped as well.
                    while (i < 50)
                    {
                        F0.BarsSpUpNo[t, i] = 0;
                        F0.BarsSpUpD[t, i] = 0;
                        F0.BarsSpUpKi[t, i] = 0;
                        F0.BarsSpDnNo[t, i] = 0;
                        F0.BarsSpDnD[t, i] = 0;
                        F0.BarsSpDnKi[t, i] = 0;
                        i = checked(i + 1);
                    }
                }
                // Supports are cleared over Spans + 1 slots, matching the support indexing used by
                // the copy methods.
                for (int t = 1; t <= Spans + 1; t++)
                {
                    F0.BarsSuUpGR[t] = 0;
                    F0.BarsSuDnGR[t] = 0;
                    int i = 1;
                    while (i < 50)
                    {
                        F0.BarsSuUpNo[t, i] = 0;
                        F0.BarsSuUpD[t, i] = 0;
                        F0.BarsSuUpKi[t, i] = 0;
                        F0.BarsSuDnNo[t, i] = 0;
                        F0.BarsSuDnD[t, i] = 0;
                        F0.BarsSuDnKi[t, i] = 0;
                        i = checked(i + 1);
                    }
                }
            }
            // Besides the stirrup groups, shear clearing also resets each span's three shear zones
            // (distance, Z1, Z2, selected flag) and its two X positions.
            if (cShear)
            {
                int t = 1;
                while (t <= Spans)
                {
                    F0.ShearBarsSpGR[t] = 0;
                    int i = 1;
                    while (i < 50)
                    {
                        F0.ShearBarsSpNo[t, i] = 0;
                        F0.ShearBarsSpD[t, i] = 0;
                        F0.ShearBarsSpDis[t, i] = 0;
                        F0.ShearBarsSpKi[t, i] = 0;
                        i = checked(i + 1);
                    }
                    int n = 1;
                    // Zone index n runs over 1..3, the same three entries
                    // SetDetailedReinforcement0 copies for each span.
                    while (n <= 3)
                    {
                        F0.SpanShearDis[t, n] = 0.0;
                        F0.SpanShearZ1[t, n] = 0.0;
                        F0.SpanShearZ2[t, n] = 0.0;
                        F0.SpanShearDisSelected[t, n] = 0;
                        n = checked(n + 1);
                    }
                    // Only X slots 1 and 2 exist per span here, matching the two X values copied
                    // elsewhere.
                    F0.SpanShearX[t, 1] = 0.0;
                    F0.SpanShearX[t, 2] = 0.0;
                    t = checked(t + 1);
                }
                // The span counter t is reused from the while loop above and reset to 1 here for
                // the supports.
                for (t = 1; t <= Spans + 1; t++)
                {
                    F0.ShearBarsSuLGR[t] = 0;
                    F0.ShearBarsSuRGR[t] = 0;
                    int i = 1;
                    while (i < 50)
                    {
                        F0.ShearBarsSuLNo[t, i] = 0;
                        F0.ShearBarsSuLD[t, i] = 0;
                        F0.ShearBarsSuLDis[t, i] = 0;
                        F0.ShearBarsSuLKi[t, i] = 0;
                        F0.ShearBarsSuRNo[t, i] = 0;
                        F0.ShearBarsSuRD[t, i] = 0;
                        F0.ShearBarsSuRDis[t, i] = 0;
                        F0.ShearBarsSuRKi[t, i] = 0;
                        i = checked(i + 1);
                    }
                }
                // The stirrup count is reset here and again just below under the same cShear test;
                // the second assignment does not change the outcome.
                F0.stirrupsNumber = 0;
            }
            // Detailed bar counts are zeroed whenever the method gets this far, regardless of
            // flags. A shear-only clear therefore also empties the detailed longitudinal bar
            // lists, although the longitudinal group arrays stay as they were.
            F0.ReinforcementBarNumber = 0;
            F0.ReinforcementBarNumberD = 0;
            if (cShear)
                F0.stirrupsNumber = 0;
            // The table, diagram, 2D view and status bar are refreshed only after every array is
            // cleared, so they show the emptied state.
            F0.FillInTable();
            F0.DrawDiagram();
            F0.Render2d();
            F0.UpdateDesignStatusBar();
            // The change is marked both globally and on the form, so either check sees the model
            // as modified.
            Myglobals.TheFileIsChanged = 1;
            F0.TheFileIsChanged = 1;
            // Any exception from MakeTempFiles is swallowed, so a temp-file failure neither undoes
            // the clear nor reaches the caller.
            try
            {
                F0.MakeTempFiles();
            }
            catch
            {
            }
        }

        /// <summary>Clears beam reinforcement metadata on JAEZ members; when any beam is preselected, only those JAEZs are updated.</summary>
        public void ClearReinforcementJaez()
        {
            // Operates on the model's JAEZ records through Fm rather than the designer form, so it
            // can clear many beams at once.
            if (Fm == null)
                return;
            bool cLong = (RefreshLongitudinal == 1);
            bool cShear = (RefreshShear == 1);
            // Same default as ClearReinforcement0: no flag set means clear both families.
            if (!cLong && !cShear)
            {
                cLong = true;
                cShear = true;
            }

            // First pass: a JAEZ counts as selected when the frame of its first span beam,
            // SpanBeams[1, 1], is selected. The first hit stops the scan.
            int anySel = 0;
            for (int jx = 1; jx <= Jaez.Number; jx++)
            {
                // checked() on a plain read has no arithmetic to check; the value is used as the
                // frame id unchanged.
                int fj = checked(((MainForm)Fm).JaezElement[jx].SpanBeams[1, 1]);
                if (StructuralModelAnalysisBridge.GetFrameSelected(fj) == 1)
                {
                    anySel = 1;
                    break;
                }
            }

            for (int j = 1; j <= Jaez.Number; j++)
            {
                int frameId = checked(((MainForm)Fm).JaezElement[j].SpanBeams[1, 1]);
                // With 3 JAEZs and only JAEZ 2's first frame selected, anySel is 1, so JAEZ 1 and
                // 3 are skipped. With nothing selected, anySel stays 0 and all three are cleared.
                if (StructuralModelAnalysisBridge.GetFrameSelected(frameId) != 1 && anySel != 0)
                    continue;

                JaezElements je = ((MainForm)Fm).JaezElement[j];
                int n = je.SpanNumber;
                if (cLong)
                {
                    // Only group counts are zeroed on the JAEZ; the row data stays in place but
                    // falls outside the new count of 0.
                    for (int t = 1; t <= n; t++)
                    {
                        je.BarsSpUpGR[t] = 0;
                        je.BarsSpDnGR[t] = 0;
                    }
                    for (int t = 1; t <= checked(n + 1); t++)
                    {
                        je.BarsSuUpGR[t] = 0;
                        je.BarsSuDnGR[t] = 0;
                    }
                }
                if (cShear)
                {
                    for (int t = 1; t <= n; t++)
                        je.ShearBarsSpGR[t] = 0;
                    for (int t = 1; t <= checked(n + 1); t++)
                    {
                        je.ShearBarsSuLGR[t] = 0;
                        je.ShearBarsSuRGR[t] = 0;
                    }
                    je.stirrupsNumber = 0;
                }
                // Detailed bar counts are zeroed for each processed JAEZ whatever the flags, as in
                // ClearReinforcement0.
                je.ReinforcementBarNumber = 0;
                je.ReinforcementBarNumberD = 0;
            }
            // Frame surfaces are rebuilt once after the loop, not once per JAEZ.
            Myglobals.TheFileIsChanged = 1;
            AmsDraw.MakeAllSurfaceFrames();
        }

        /// <summary>Copies every detailed bar row, all stirrups and the span shear zones to the designer form.</summary>
        public void SetDetailedReinforcement0()
        {
            ((BeamDesignerForm)F).ReinforcementBarNumber = ReinforcementBarNumber;
            // Bars are copied by index into slots 1..ReinforcementBarNumber after the count is
            // set. EnsureAllBarsInSpan runs right after the main bars and before the D bars are
            // copied.
            for (int t = 1; t <= ReinforcementBarNumber; t = checked(t + 1))
            {
                ((BeamDesignerForm)F).ReinforcementBar[t] = ReinforcementBar[t];
            }
            ((BeamDesignerForm)F).EnsureAllBarsInSpan();

            ((BeamDesignerForm)F).ReinforcementBarNumberD = ReinforcementBarNumberD;
            // The D bar list has its own count and index range, independent of the main bar list.
            for (int t = 1; t <= ReinforcementBarNumberD; t = checked(t + 1))
            {
                ((BeamDesignerForm)F).ReinforcementBarD[t] = ReinforcementBarD[t];
            }

            ((BeamDesignerForm)F).stirrupsNumber = stirrupsNumber;
            // The stirrup copy is the same as the one in SetstirrupsNumber0.
            for (int t = 1; t <= stirrupsNumber; t = checked(t + 1))
            {
                ((BeamDesignerForm)F).Stirrup[t] = Stirrup[t];
            }

            // Each span carries three shear zones (distance, Z1, Z2) plus two X positions; the
            // selected-zone flag that ClearReinforcement0 resets is not copied here.
            for (int span = 1; span <= Spans; span = checked(span + 1))
            {
                for (int csIdx = 1; csIdx <= 3; csIdx = checked(csIdx + 1))
                {
                    ((BeamDesignerForm)F).SpanShearDis[span, csIdx] = SpanShearDis[span, csIdx];
                    ((BeamDesignerForm)F).SpanShearZ1[span, csIdx] = SpanShearZ1[span, csIdx];
                    ((BeamDesignerForm)F).SpanShearZ2[span, csIdx] = SpanShearZ2[span, csIdx];
                }
                ((BeamDesignerForm)F).SpanShearX[span, 1] = SpanShearX[span, 1];
                ((BeamDesignerForm)F).SpanShearX[span, 2] = SpanShearX[span, 2];
            }
        }

        /// <summary>
        /// Copies only the stirrups and span shear zones to the form, leaving main and D bars
        /// untouched; it repeats the tail of SetDetailedReinforcement0.
        /// </summary>
        public void SetstirrupsNumber0()
        {
            ((BeamDesignerForm)F).stirrupsNumber = stirrupsNumber;
            for (int t = 1; t <= stirrupsNumber; t = checked(t + 1))
            {
                ((BeamDesignerForm)F).Stirrup[t] = Stirrup[t];
            }
            for (int span = 1; span <= Spans; span = checked(span + 1))
            {
                for (int csIdx = 1; csIdx <= 3; csIdx = checked(csIdx + 1))
                {
                    ((BeamDesignerForm)F).SpanShearDis[span, csIdx] = SpanShearDis[span, csIdx];
                    ((BeamDesignerForm)F).SpanShearZ1[span, csIdx] = SpanShearZ1[span, csIdx];
                    ((BeamDesignerForm)F).SpanShearZ2[span, csIdx] = SpanShearZ2[span, csIdx];
                }
                ((BeamDesignerForm)F).SpanShearX[span, 1] = SpanShearX[span, 1];
                ((BeamDesignerForm)F).SpanShearX[span, 2] = SpanShearX[span, 2];
            }
        }

        /// <summary>
        /// Loads one JAEZ's span geometry into the working arrays and writes the resolved support
        /// widths back to that JAEZ. It must run before the JAEZ copy methods, because they take
        /// their span count from the Spans it sets.
        /// </summary>
        private void LoadDataJaez(int SelectedJaez)
        {
            // Spans is overwritten here and sets the bound of every span and support loop in this
            // file.
            Spans = ((MainForm)Fm).JaezElement[SelectedJaez].SpanNumber;
            int loopTo = Spans;
            for (int t = 1; t <= loopTo; t = checked(t + 1))
            {
                // Lengths are rounded to 3 decimals with Math.Round's default to-even rule:
                // 4.12345 becomes 4.123.
                BeamLength[t] = System.Math.Round(((MainForm)Fm).JaezElement[SelectedJaez].SpanLength[t], 3);
                SpanSection[t] = ((MainForm)Fm).JaezElement[SelectedJaez].SpanSection[t];
                SpanCoverTop[t] = ((MainForm)Fm).JaezElement[SelectedJaez].SpanCoverTop[t];
                SpanCoverBottom[t] = ((MainForm)Fm).JaezElement[SelectedJaez].SpanCoverBottom[t];
                SpanCoverLeft[t] = ((MainForm)Fm).JaezElement[SelectedJaez].SpanCoverLeft[t];
                SpanCoverRight[t] = ((MainForm)Fm).JaezElement[SelectedJaez].SpanCoverRight[t];
                // Support t lies at the start of span t; the end support, Spans + 1, is resolved
                // after the loop.
                SupportWeidth[t] = FrameConnectivityEndOffsets.ResolveJaezSupportWidthMeters(((MainForm)Fm).JaezElement[SelectedJaez], t);

                {
                    StructuralSection ss;
                    // Each property looks the section up again. If the lookup fails or returns
                    // null, the value falls back to 0, or to an empty string for the designation,
                    // instead of throwing.
                    SpanWidth[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.B : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanHeight[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.D : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanBF[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.BF : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanTF[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.TF : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanTW[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.TW : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanTWB[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.TWB : 0.0;
                }

                {
                    StructuralSection ss;
                    SpanRotated33[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.Rotated33 : 0;
                }

                {
                    StructuralSection ss;
                    SpanRotated22[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.Rotated22 : 0;
                }

                {
                    StructuralSection ss;
                    SpanSEC[t] = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null ? ss.Designation : string.Empty;
                }
                // Width0 and Height0 keep the section size as loaded, before any later change to
                // SpanWidth or SpanHeight.
                SpanWidth0[t] = SpanWidth[t];
                SpanHeight0[t] = SpanHeight[t];
            }

            // Fills the last support slot, so SupportWeidth holds Spans + 1 entries; with Spans =
            // 2 that is slots 1, 2 and 3.
            SupportWeidth[checked(Spans + 1)] = FrameConnectivityEndOffsets.ResolveJaezSupportWidthMeters(((MainForm)Fm).JaezElement[SelectedJaez], Spans + 1);
            int loopTo2 = checked(Spans + 1);
            // The resolved widths are written back onto the JAEZ, so the JAEZ keeps the same
            // values the designer uses.
            for (int t = 1; t <= loopTo2; t = checked(t + 1))
            {
                ((MainForm)Fm).JaezElement[SelectedJaez].SupportWeidth[t] = SupportWeidth[t];
            }
        }

        /// <summary>Snapshot of design load context for BeamDesigner table (per JAEZ).</summary>
        private void PersistDesignLoadSnapshotToJaez(int selectedJaez)
        {
            // Stores on the JAEZ which load case, combination or envelope the design used, as both
            // indexes and readable labels.
            if (Fm == null || selectedJaez < 1)
                return;
            JaezElements je = ((MainForm)Fm).JaezElement[selectedJaez];
            if (je == null)
                return;
            // A mode below 1 is stored as 2, the plain-combination branch; any value other than 1,
            // 3 or 4 also lands in that branch.
            int m = PatternOrCompination;
            if (m < 1)
                m = 2;
            je.DesignLoadMode = m;
            // Both zero-based selections are stored whatever the mode, so switching modes later
            // keeps the other index.
            je.DesignLoadCaseIndex0 = SelectedLoadPattern;
            je.DesignLoadComboIndex0 = SelectedLoadCompination;
            try
            {
                if (m == 1)
                {
                    je.DesignModeLabel = "Load case / pattern";
                    // The zero-based selection is turned into a one-based id: SelectedLoadPattern
                    // = 0 gives id1 = 1.
                    int id1 = checked(SelectedLoadPattern + 1);
                    string n1 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(id1).Name;
                    // The name falls back first to AnyLoadPattern and then to "LC" plus the id;
                    // with id1 = 1 and both empty, the name becomes "LC1".
                    if (string.IsNullOrEmpty(n1))
                        n1 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(id1).AnyLoadPattern;
                    je.DesignLoadName = string.IsNullOrEmpty(n1) ? ("LC" + id1.ToString()) : n1;
                    // For a single load case the formula is just the case name.
                    je.DesignLoadFormula = je.DesignLoadName;
                }
                else if (m == 4)
                {
                    je.DesignModeLabel = "Advanced envelope (positive and negative)";
                    // The envelope counts the design combination set; if that is empty (below 1),
                    // the total number of combinations is used instead.
                    int nc4 = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                    if (nc4 < 1)
                        nc4 = checked(LoadsCombination.Number);
                    // Example: a count of 5 gives "Advanced envelope · 5 combination(s)".
                    je.DesignLoadName = "Advanced envelope · " + nc4.ToString() + " combination(s)";
                    je.DesignLoadFormula = "max positive and max negative at each station";
                }
                else if (m == 3)
                {
                    je.DesignModeLabel = "Envelope (design combination set)";
                    int nc = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                    // Same fallback as the advanced envelope: the total combination count stands
                    // in when the design set is empty.
                    if (nc < 1)
                        nc = checked(LoadsCombination.Number);
                    je.DesignLoadName = "Envelope · " + nc.ToString() + " combination(s)";
                    je.DesignLoadFormula = "max/min over DesignLoadsCombination";
                }
                else
                {
                    je.DesignModeLabel = "Load combination";
                    // Same zero-to-one-based shift as for load cases: SelectedLoadCompination = 2
                    // gives id2 = 3.
                    int id2 = checked(SelectedLoadCompination + 1);
                    // The "C" plus id fallback applies only to a null name; an empty name is
                    // stored as it is.
                    je.DesignLoadName = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(id2).Name ?? ("C" + id2.ToString());
                    je.DesignLoadFormula = BeamGoverningLoadScan.FormatComboFormula(id2);
                }
            }
            catch
            {
                // On any failure, fields set before the throw stay as written. The name only
                // becomes "—" if it ended up empty.
                if (string.IsNullOrEmpty(je.DesignLoadName))
                    je.DesignLoadName = "—";
            }
        }

        /// <summary>
        /// Mirror of SetReinforcementBars0 that writes to the selected JAEZ instead of the form,
        /// after first saving the load snapshot.
        /// </summary>
        private void SetReinforcementBarsJaez(int SelectedJaez)
        {
            // A failure while saving the snapshot is swallowed, so the reinforcement copy below
            // still runs.
            try
            {
                PersistDesignLoadSnapshotToJaez(SelectedJaez);
            }
            catch
            {
            }

            // Shear groups are copied first and longitudinal groups second, with the same span and
            // support ranges as the form copy; rows above each new count are left as they were.
            if (RefreshShear == 1)
            {
                for (int t = 1; t <= Spans; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpGR[t] = ShearBarsSpGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpNo[t, i] = ShearBarsSpNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpD[t, i] = ShearBarsSpD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpDis[t, i] = ShearBarsSpDis[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSpKi[t, i] = ShearBarsSpKi[t, i];
                    }
                }

                for (int t = 1; t <= Spans + 1; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLGR[t] = ShearBarsSuLGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLNo[t, i] = ShearBarsSuLNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLD[t, i] = ShearBarsSuLD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLDis[t, i] = ShearBarsSuLDis[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuLKi[t, i] = ShearBarsSuLKi[t, i];
                    }

                    ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRGR[t] = ShearBarsSuRGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRNo[t, i] = ShearBarsSuRNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRD[t, i] = ShearBarsSuRD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRDis[t, i] = ShearBarsSuRDis[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].ShearBarsSuRKi[t, i] = ShearBarsSuRKi[t, i];
                    }
                }
            }
            if (RefreshLongitudinal == 1)
            {
                // Support-indexed longitudinal arrays need Spans + 1 slots on the JAEZ, as set up
                // by LoadDataJaez.
                for (int t = 1; t <= Spans + 1; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuUpGR[t] = BarsSuUpGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuUpGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuUpNo[t, i] = BarsSuUpNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuUpD[t, i] = BarsSuUpD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuUpKi[t, i] = BarsSuUpKi[t, i];
                    }
                }

                for (int t = 1; t <= Spans; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpUpGR[t] = BarsSpUpGR[t];
                    // "i < GR + 1" visits rows 1..GR, the same as the "<=" bounds in the
                    // neighbouring loops.
                    for (int i = 1; i < ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpUpGR[t] + 1; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpUpNo[t, i] = BarsSpUpNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpUpD[t, i] = BarsSpUpD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpUpKi[t, i] = BarsSpUpKi[t, i];
                    }
                }

                for (int t = 1; t <= Spans; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpDnGR[t] = BarsSpDnGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpDnGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpDnNo[t, i] = BarsSpDnNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpDnD[t, i] = BarsSpDnD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSpDnKi[t, i] = BarsSpDnKi[t, i];
                    }
                }

                for (int t = 1; t <= Spans + 1; t++)
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuDnGR[t] = BarsSuDnGR[t];
                    for (int i = 1; i <= ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuDnGR[t]; i++)
                    {
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuDnNo[t, i] = BarsSuDnNo[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuDnD[t, i] = BarsSuDnD[t, i];
                        ((MainForm)Fm).JaezElement[SelectedJaez].BarsSuDnKi[t, i] = BarsSuDnKi[t, i];
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the detailed bar, D bar and stirrup objects into the JAEZ's parallel arrays, one
        /// slot per item and one [item, point] cell per point, then copies the span shear zones.
        /// </summary>
        public void SetDetailedReinforcementJaez(int SelectedJaez)
        {
            ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementBarNumber = ReinforcementBarNumber;
            // For each main bar, its scalar fields go into one-dimensional arrays and its points
            // into two-dimensional ones. A bar with PointNumbers = 4 fills point columns 1..4 of
            // row i.
            for (int i = 1; i <= ReinforcementBarNumber; i = checked(i + 1))
            {
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementDiameter[i] = ReinforcementBar[i].Diameter;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementNumber[i] = ReinforcementBar[i].Number;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementKind[i] = ReinforcementBar[i].Kind;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementLevel[i] = ReinforcementBar[i].Level;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementInSpan[i] = ReinforcementBar[i].InSpan;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointNumbers[i] = ReinforcementBar[i].PointNumbers;
                // PartLength is stored per point only for main bars; D bars and stirrups keep just
                // their coordinates.
                for (int j = 1; j <= ReinforcementBar[i].PointNumbers; j = checked(j + 1))
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointXR[i, j] = ReinforcementBar[i].PointXR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointYR[i, j] = ReinforcementBar[i].PointYR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointZR[i, j] = ReinforcementBar[i].PointZR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPartLength[i, j] = ReinforcementBar[i].PartLength[j];
                }
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementAngel[i, 1] = ReinforcementBar[i].Angel[1];
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementAngel[i, 2] = ReinforcementBar[i].Angel[2];
            }

            ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementBarNumberD = ReinforcementBarNumberD;
            // D bars carry InGroup instead of Number, Level and InSpan, and store no angles or
            // part lengths.
            for (int i = 1; i <= ReinforcementBarNumberD; i = checked(i + 1))
            {
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementDiameterD[i] = ReinforcementBarD[i].Diameter;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementKindD[i] = ReinforcementBarD[i].Kind;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementInGroupD[i] = ReinforcementBarD[i].InGroup;
                ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointNumbersD[i] = ReinforcementBarD[i].PointNumbers;
                for (int j = 1; j <= ReinforcementBarD[i].PointNumbers; j = checked(j + 1))
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointXRD[i, j] = ReinforcementBarD[i].PointXR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointYRD[i, j] = ReinforcementBarD[i].PointYR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].ReinforcementPointZRD[i, j] = ReinforcementBarD[i].PointZR[j];
                }
            }

            ((MainForm)Fm).JaezElement[SelectedJaez].stirrupsNumber = stirrupsNumber;
            // Each stirrup stores its span, group, sub-group and position within the group
            // (InNum), plus its points.
            for (int i = 1; i <= stirrupsNumber; i = checked(i + 1))
            {
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupInSpan[i] = Stirrup[i].InSpan;
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupInGroup[i] = Stirrup[i].InGroup;
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupInGroupSub[i] = Stirrup[i].InGroupSub;
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupInNum[i] = Stirrup[i].InNum;
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupDiameter[i] = Stirrup[i].Diameter;
                ((MainForm)Fm).JaezElement[SelectedJaez].stirrupPointNumbers[i] = Stirrup[i].PointNumbers;
                for (int j = 1; j <= Stirrup[i].PointNumbers; j = checked(j + 1))
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].stirrupPointXR[i, j] = Stirrup[i].PointXR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].stirrupPointYR[i, j] = Stirrup[i].PointYR[j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].stirrupPointZR[i, j] = Stirrup[i].PointZR[j];
                }
            }

            // Same three shear zones and two X positions per span as in SetDetailedReinforcement0,
            // written here to the JAEZ.
            for (int i = 1; i <= Spans; i = checked(i + 1))
            {
                for (int j = 1; j <= 3; j = checked(j + 1))
                {
                    ((MainForm)Fm).JaezElement[SelectedJaez].SpanShearDis[i, j] = SpanShearDis[i, j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].SpanShearZ1[i, j] = SpanShearZ1[i, j];
                    ((MainForm)Fm).JaezElement[SelectedJaez].SpanShearZ2[i, j] = SpanShearZ2[i, j];
                }
                ((MainForm)Fm).JaezElement[SelectedJaez].SpanShearX[i, 1] = SpanShearX[i, 1];
                ((MainForm)Fm).JaezElement[SelectedJaez].SpanShearX[i, 2] = SpanShearX[i, 2];
            }
        }
    }
}
