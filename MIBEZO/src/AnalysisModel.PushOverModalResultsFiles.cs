/*
 * Reads and writes the plain-text analysis result files, one value per line, and fills the shared
 * static result buffers on StructuralModelAnalysisBridge.FrameResults, Globals and Modals. The
 * pushover loader reads its file twice. A first pass walks only the frame blocks to learn the step
 * count and the widest section count. It then sizes every buffer from those numbers, and a second
 * pass reads frames, joints, the force–displacement curve and optional tagged trailing blocks. The
 * modal saver and modal loader must keep exactly the same field order, because the file has no
 * labels beyond counts. GetPreferredPushOverDisplayStep picks a step from the pushover curve data
 * loaded by the first method.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Loads pushover results into the shared buffers and returns true only when both passes
        /// over the file succeed. A missing file, a peek failure or a read failure shows a message
        /// and returns false. By then the element node arrays have already been rebuilt, and after
        /// a read failure the buffers are partly filled.
        /// </summary>
        public static bool LoadResaultsPushOver()
        {
            Form frm = MainForm.TryGetMainForm();
            int FrameCountPush = StructuralModelAnalysisBridge.GetFrameCount();
            int IEO = StructuralModelAnalysisBridge.GetJointCount();

            // Element end-joint arrays are zero-based here, while the bridge numbers frames from
            // 1, hence the i + 1 in the loop below.
            ElementInode = new int[FrameCountPush];
            ElementJnode = new int[FrameCountPush];

            for (int i = 0; i < FrameCountPush; i++)
            {
                ElementInode[i] = StructuralModelAnalysisBridge.GetFrameFirstJoint(i + 1);
                ElementJnode[i] = StructuralModelAnalysisBridge.GetFrameSecondJoint(i + 1);
            }

            string ResFilePath = GetPushOverResultsPath();
            // This check runs before any result buffer is replaced, so a missing file leaves
            // previously loaded results in place apart from the element node arrays.
            if (string.IsNullOrEmpty(ResFilePath) || !File.Exists(ResFilePath))
            {
                try
                {
                    // The message box is wrapped in a try so that a failure to show it never
                    // changes the outcome; the method still returns false. The first text is
                    // chosen when TheLanguage is 1.
                    MessageBox.Show(frm, Myglobals.TheLanguage == 1
                        ? "ملف نتائج PushOver غير موجود. أعد تشغيل التحليل مع تفعيل Do PushOver."
                        : "PushOver results file not found. Re-run analysis with Do PushOver enabled.", "PushOver",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch { /* ignore */ }
                return false;
            }

            // The by-step hinge arrays are cleared up front so that a file without an ASHSTEP
            // block cannot leave arrays from an earlier load behind.
            Globals.PushHingeLevelIByStep = null;
            Globals.PushHingeLevelJByStep = null;

            int pushStepsEff;
            int maxSecP;

            {
                // Defaults used if the peek finds no frames: one step, and a section count of at
                // least 1 that is never below the current AnalisesSecNumbers.
                pushStepsEff = 1;
                maxSecP = Math.Max(1, Frame.AnalisesSecNumbers);
                try
                {
                    // The peek pass consumes the frame blocks only, so buffers can be sized before
                    // any value is stored. For example, a frame with section count 4 and 3 steps
                    // spans 1 + 5 + 1 + 3 × 5 × 12 = 187 lines.
                    using (StreamReader peek = new StreamReader(ResFilePath))
                    {
                        for (int frPk = 1; frPk <= FrameCountPush; frPk++)
                        {
                            // The largest section count seen across all frames is kept, so the
                            // station dimension fits the widest frame.
                            int secStrPk = Convert.ToInt32(peek.ReadLine());
                            if (secStrPk > maxSecP) maxSecP = secStrPk;
                            // Stations run from 0 to the section count inclusive, so a count of 4
                            // means 5 position lines.
                            for (int sk = 0; sk <= secStrPk; sk++)
                                peek.ReadLine();
                            // This is overwritten for each frame, so the step count taken is the
                            // one written by the last frame.
                            pushStepsEff = Convert.ToInt32(peek.ReadLine());
                            for (int stp = 0; stp < pushStepsEff; stp++)
                            {
                                for (int sj = 0; sj <= secStrPk; sj++)
                                {
                                    for (int qi = 0; qi < 12; qi++)
                                        peek.ReadLine();
                                }
                            }
                        }
                    }
                }
                catch (Exception exPk)
                {
                    try
                    {
                        MessageBox.Show(frm, "PushOver results peek failed:\n" + exPk.Message, "PushOver");
                    }
                    catch { /* ignore */ }
                    // A peek failure returns before PushOver.Steps, AnalisesSecNumbers or any
                    // buffer is changed.
                    return false;
                }
                // Clamped so every step dimension has at least one usable slot; a stored count of
                // 0 becomes 1.
                if (pushStepsEff < 1) pushStepsEff = 1;
            }

            // GetPreferredPushOverDisplayStep reads this value to bound its search.
            PushOver.Steps = pushStepsEff;
            // AnalisesSecNumbers only ever grows here, so the arrays below are wide enough for
            // every frame in the file.
            if (maxSecP > Frame.AnalisesSecNumbers)
                Frame.AnalisesSecNumbers = maxSecP;

            // The sizes are count + 1 because frames are indexed 1..FrameCountPush and stations
            // 0..AnalisesSecNumbers. The step dimension likewise has one more slot than the steps
            // read, which run from 0 to pushStepsEff - 1.
            StructuralModelAnalysisBridge.FrameResults.ResultL =
                new double[FrameCountPush + 1, Frame.AnalisesSecNumbers + 1];
            // The second dimension of these twelve arrays holds pushover steps here;
            // LoadResaultsModal uses the same arrays with mode indices in that position.
            StructuralModelAnalysisBridge.FrameResults.ResultValue1 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue2 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue3 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue4 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue5 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue6 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue7 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9 = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue7L = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8L = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9L = new double[FrameCountPush + 1, pushStepsEff + 1, Frame.AnalisesSecNumbers + 1];

            // Joint arrays are indexed [component 0..5, step, zero-based joint].
            Globals.PNodeReactions = new double[6, pushStepsEff + 1, IEO];
            Globals.UDispAllPattern = new double[6, pushStepsEff + 1, IEO];
            // The shell displacement buffer is sized from JointMesh.Number, with a minimum of 1;
            // this method allocates it but reads nothing into it.
            Globals.UDispAllPattern_Shell =
                new double[6, pushStepsEff + 1, Math.Max(1, JointMesh.Number)];
            // These four curve arrays are reallocated to zeros. LoadFactorPush keeps its zeros
            // unless an LFPUSH block is present.
            Globals.ForcePush = new double[pushStepsEff + 1];
            Globals.BaseShearPush = new double[pushStepsEff + 1];
            Globals.LoadFactorPush = new double[pushStepsEff + 1];
            Globals.DispalcementPush = new double[pushStepsEff + 1];

            try
            {
                // The second pass reads the same layout that the peek walked, this time storing
                // values.
                using (StreamReader sr = new StreamReader(ResFilePath))
                {
                    for (int fr = 1; fr <= FrameCountPush; fr++)
                    {
                        int Secstr = Convert.ToInt32(sr.ReadLine());
                        // Each frame's own section count is recorded, because later consumers need
                        // the per-frame count rather than the global maximum.
                        StructuralModelAnalysisBridge.SetFrameAnalisesSecNumbers(fr, Secstr);
                        for (int k = 0; k <= Secstr; k++)
                            StructuralModelAnalysisBridge.FrameResults.ResultL[fr, k] = Convert.ToDouble(sr.ReadLine());

                        int nst = Convert.ToInt32(sr.ReadLine());
                        // The per-frame step count is forced to the count from the peek so that
                        // the loop never runs past the allocated step dimension.
                        if (nst != pushStepsEff)
                            nst = pushStepsEff;

                        for (int j = 0; j < nst; j++)
                        {
                            // Each station carries 12 consecutive lines, stored in the fixed order
                            // of the twelve result arrays.
                            for (int i = 0; i <= Secstr; i++)
                            {
                                StructuralModelAnalysisBridge.FrameResults.ResultValue1[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue2[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue3[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue4[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue5[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue6[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue7[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue8[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue9[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue7L[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue8L[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                                StructuralModelAnalysisBridge.FrameResults.ResultValue9L[fr, j, i] = Convert.ToDouble(sr.ReadLine());
                            }
                        }
                    }

                    // The joint block lists each joint and each step, with six components written
                    // as displacement then reaction. That is 12 lines per joint per step; for
                    // example, 2 joints and 3 steps take 72 lines.
                    for (int fr = 0; fr < IEO; fr++)
                    {
                        for (int st = 0; st < pushStepsEff; st++)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                Globals.UDispAllPattern[k, st, fr] = Convert.ToDouble(sr.ReadLine());
                                Globals.PNodeReactions[k, st, fr] = Convert.ToDouble(sr.ReadLine());
                            }
                        }
                    }

                    // PushForce
                    for (int st = 0; st < pushStepsEff; st++)
                    {
                        // Each step has two lines, force then displacement. The base shear array
                        // receives a copy of the force value.
                        Globals.ForcePush[st] = Convert.ToDouble(sr.ReadLine());
                        Globals.DispalcementPush[st] = Convert.ToDouble(sr.ReadLine());
                        if (Globals.BaseShearPush != null)
                            Globals.BaseShearPush[st] = Globals.ForcePush[st];
                    }

                    // Everything after the curve is optional and introduced by tag lines. End of
                    // file here leaves all the optional globals as they were, apart from the
                    // by-step arrays nulled earlier.
                    if (!sr.EndOfStream)
                    {
                        string tagOrEof = sr.ReadLine();
                        // LFPUSH holds one load factor per step. The next tag is read only if more
                        // lines remain; at end of file tagOrEof stays "LFPUSH", so the ASPERF
                        // branch is skipped.
                        if (tagOrEof == "LFPUSH")
                        {
                            for (int st = 0; st < pushStepsEff; st++)
                                Globals.LoadFactorPush[st] = Convert.ToDouble(sr.ReadLine());
                            if (!sr.EndOfStream)
                                tagOrEof = sr.ReadLine();
                        }

                        // ASPERF holds four hinge counts, a hinge total, that many I/J level
                        // pairs, a performance flag, four numbers and one summary text line.
                        if (tagOrEof == "ASPERF")
                        {
                            Globals.PushHingeCountIO = Convert.ToInt32(sr.ReadLine());
                            Globals.PushHingeCountLS = Convert.ToInt32(sr.ReadLine());
                            Globals.PushHingeCountCP = Convert.ToInt32(sr.ReadLine());
                            Globals.PushHingeCountCollapse = Convert.ToInt32(sr.ReadLine());
                            int phn = Convert.ToInt32(sr.ReadLine());
                            // A negative hinge total makes this allocation throw, and the outer
                            // catch then reports the load as failed.
                            Globals.PushHingeLevelI = new int[phn];
                            Globals.PushHingeLevelJ = new int[phn];
                            for (int ph = 0; ph < phn; ph++)
                            {
                                Globals.PushHingeLevelI[ph] = Convert.ToInt32(sr.ReadLine());
                                Globals.PushHingeLevelJ[ph] = Convert.ToInt32(sr.ReadLine());
                            }

                            // Only a stored 1 gives true; any other integer gives false.
                            Globals.PushPerfOk = Convert.ToInt32(sr.ReadLine()) == 1;
                            Globals.PushPerfDispMm = Convert.ToDouble(sr.ReadLine());
                            Globals.PushPerfForce = Convert.ToDouble(sr.ReadLine());
                            Globals.PushTargetDispMm = Convert.ToDouble(sr.ReadLine());
                            Globals.PushFundamentalTe = Convert.ToDouble(sr.ReadLine());
                            // A missing final line gives an empty summary rather than null.
                            Globals.PushPerfSummary = sr.ReadLine() ?? "";

                            if (!sr.EndOfStream)
                            {
                                string tag2 = sr.ReadLine();
                                // ASHSTEP stores nSt, then nH, then nH groups of nSt I/J pairs,
                                // written into [ph, stp]. For example, nSt = 2 and nH = 3 takes 12
                                // data lines. Negative counts are clamped to 0.
                                if (tag2 == "ASHSTEP")
                                {
                                    int nSt = Convert.ToInt32(sr.ReadLine());
                                    int nH = Convert.ToInt32(sr.ReadLine());
                                    if (nSt < 0) nSt = 0;
                                    if (nH < 0) nH = 0;

                                    // When either count is zero, no data lines are read and both
                                    // by-step arrays end up null.
                                    if (nSt > 0 && nH > 0)
                                    {
                                        Globals.PushHingeLevelIByStep = new int[nSt, nH];
                                        Globals.PushHingeLevelJByStep = new int[nSt, nH];
                                        for (int stp = 0; stp < nH; stp++)
                                        {
                                            for (int ph = 0; ph < nSt; ph++)
                                            {
                                                Globals.PushHingeLevelIByStep[ph, stp] = Convert.ToInt32(sr.ReadLine());
                                                Globals.PushHingeLevelJByStep[ph, stp] = Convert.ToInt32(sr.ReadLine());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Globals.PushHingeLevelIByStep = null;
                                        Globals.PushHingeLevelJByStep = null;
                                    }

                                    // After ASHSTEP the next tag is read so that an ASHDU block
                                    // can follow; at end of file the tag becomes null and ASHDU is
                                    // skipped.
                                    if (!sr.EndOfStream)
                                        tag2 = sr.ReadLine();
                                    else
                                        tag2 = null;
                                }
                                else
                                {
                                    // Any other tag clears the by-step arrays but is still tested
                                    // below, so ASHDU may directly follow ASPERF.
                                    Globals.PushHingeLevelIByStep = null;
                                    Globals.PushHingeLevelJByStep = null;
                                }

                                // ASHDU stores the station count nSt and the step count nH. Next
                                // come nSt pairs of frame number and relative position, then, for
                                // each step and each station, six displacement values followed by
                                // a level.
                                if (tag2 == "ASHDU")
                                {
                                    int nSt = Convert.ToInt32(sr.ReadLine());
                                    int nH = Convert.ToInt32(sr.ReadLine());
                                    if (nSt < 0) nSt = 0;
                                    if (nH < 0) nH = 0;
                                    // The joint, level and displacement arrays for the stations
                                    // are allocated empty here and not read from the file.
                                    Globals.PushHingeStationCount = nSt;
                                    Globals.PushHingeStationStoreFrame = new int[nSt];
                                    Globals.PushHingeStationRelS = new double[nSt];
                                    Globals.PushHingeStationJoint = new int[nSt];
                                    Globals.PushHingeStationLevel = new int[nSt];
                                    Globals.PushHingeStationU = new double[nSt, 6];
                                    // The by-step station arrays exist only when both counts are
                                    // positive. When either count is 0, the loops below perform no
                                    // reads, so the null arrays are never touched.
                                    Globals.PushHingeStationLevelByStep = (nSt > 0 && nH > 0) ? new int[nSt, nH] : null;
                                    Globals.PushHingeStationUByStep = (nSt > 0 && nH > 0) ? new double[nSt, nH, 6] : null;
                                    for (int st = 0; st < nSt; st++)
                                    {
                                        Globals.PushHingeStationStoreFrame[st] = Convert.ToInt32(sr.ReadLine());
                                        Globals.PushHingeStationRelS[st] = Convert.ToDouble(sr.ReadLine());
                                    }

                                    // The outer loop runs over steps and the inner loop over
                                    // stations, matching the order used when the block was
                                    // written.
                                    for (int stp = 0; stp < nH; stp++)
                                    {
                                        for (int ph = 0; ph < nSt; ph++)
                                        {
                                            for (int k = 0; k < 6; k++)
                                                Globals.PushHingeStationUByStep[ph, stp, k] = Convert.ToDouble(sr.ReadLine());
                                            Globals.PushHingeStationLevelByStep[ph, stp] = Convert.ToInt32(sr.ReadLine());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // A parse or read error anywhere in the second pass ends up here. The buffers
                    // are left partly filled, and ResultsBuffersKind is not updated.
                    MessageBox.Show(frm, "PushOver results load failed:\n" + ex.Message, "PushOver");
                }
                catch { /* ignore */ }
                return false;
            }

            // Set only after a complete read, marking the shared buffers as holding pushover
            // rather than modal data.
            ResultsBuffersKind = 1;
            return true;
        }

        /// <summary>Index (0..Steps-1) for displacement / PMap / pier peak; avoids always using step 0.</summary>
        public static int GetPreferredPushOverDisplayStep()
        {
            // Searches backwards from the last step for the latest step whose displacement
            // magnitude exceeds 1e-6. For example, with Steps = 5 and displacements 0, 2, 3, 0, 0,
            // it returns 2. If no step qualifies it returns Steps - 1, and it returns 0 when Steps
            // is below 1.
            int n = PushOver.Steps;
            if (n < 1) return 0;
            if (Globals.DispalcementPush != null)
            {
                for (int nn = n - 1; nn >= 0; nn--)
                {
                    // Steps beyond the displacement array's length are skipped instead of indexed.
                    if (nn < Globals.DispalcementPush.Length && Math.Abs(Globals.DispalcementPush[nn]) > 1e-6)
                        return nn;
                }
            }
            return Math.Max(0, n - 1);
        }

        /// <summary>
        /// Writes the modal results file in the exact order LoadResaultsModal reads it. The values
        /// use default ToString formatting, so the loader's Convert calls must run under a
        /// compatible culture.
        /// </summary>
        private void SaveResaultsModal()
        {
            string ResFileName = Myglobals.TheFileName;
            // The path is built by taking the text from the last '.' to the end and replacing it
            // with "ResultsModal"; for example, "model.xyz" becomes "modelResultsModal". A name
            // with no dot makes Substring throw. Replace substitutes every occurrence of that
            // suffix text in the name.
            int Dotindex = ResFileName.LastIndexOf(".");
            string Suffix = ResFileName.Substring(Dotindex, ResFileName.Length - Dotindex);
            string ReplaceWith = "ResultsModal";
            string Results = ResFileName.Replace(Suffix, ReplaceWith);
            // The writer is created over the target path, replacing any existing file.
            StreamWriter SW = new StreamWriter(Results);

            //  Modals
            SW.WriteLine(Modals.NumberAll);
            // The header holds the number of modal cases and then the total mode count. The frame,
            // joint and story sections below loop over that total rather than over each case's own
            // mode count.
            SW.WriteLine(Modals.ModesNumberAll);
            // For each case: its mode count; for each mode, three period and frequency values, six
            // directions × three values and four direction factors; then six ratios, the response
            // count and six values per response per mode.
            for (int CM = 0; CM < Modals.NumberAll; CM++)
            {
                SW.WriteLine(Modals.ModesN[CM]);
                for (int Mo = 0; Mo < Modals.ModesN[CM]; Mo++)
                {
                    SW.WriteLine(Modals.Tsec[CM, Mo]);
                    SW.WriteLine(Modals.FHertz[CM, Mo]);
                    SW.WriteLine(Modals.Womega[CM, Mo]);

                    for (int D = 0; D <= 5; D++)
                    {
                        SW.WriteLine(Modals.ModalL[CM, Mo, D]);
                        SW.WriteLine(Modals.ModalRMass[CM, Mo, D]);
                        SW.WriteLine(Modals.SumModalRatio[CM, Mo, D]);
                    }

                    for (int D = 0; D <= 3; D++)
                    {
                        SW.WriteLine(Modals.DirectionFactor[CM, Mo, D]);
                    }
                }

                SW.WriteLine(Modals.staticPratioX[CM]);
                SW.WriteLine(Modals.staticPratioY[CM]);
                SW.WriteLine(Modals.staticPratioZ[CM]);
                SW.WriteLine(Modals.dynamicPratioX[CM]);
                SW.WriteLine(Modals.dynamicPratioY[CM]);
                SW.WriteLine(Modals.dynamicPratioZ[CM]);

                SW.WriteLine(Modals.responcesInModalN[CM]);

                for (int Rm = 0; Rm < Modals.responcesInModalN[CM]; Rm++)
                {
                    for (int Mo = 0; Mo < Modals.ModesN[CM]; Mo++)
                    {
                        SW.WriteLine(Modals.SaX[CM, Rm, Mo]);
                        SW.WriteLine(Modals.AmpX[CM, Rm, Mo]);
                        SW.WriteLine(Modals.SaY[CM, Rm, Mo]);
                        SW.WriteLine(Modals.AmpY[CM, Rm, Mo]);
                        SW.WriteLine(Modals.SaZ[CM, Rm, Mo]);
                        SW.WriteLine(Modals.AmpZ[CM, Rm, Mo]);
                    }
                }
            }

            //  Frames
            for (int FO = 1; FO <= StructuralModelAnalysisBridge.GetFrameCount(); FO++)
            {
                // Each frame begins with its section count and station positions for stations
                // 0..count. Then, for every mode, 12 values per station follow, taken from
                // zero-based FD arrays.
                SW.WriteLine(StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(FO));
                for (int k = 0; k <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(FO); k++)
                {
                    SW.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultL[FO, k]);
                }

                for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                {
                    for (int i = 0; i <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(FO); i++)
                    {
                        SW.WriteLine(FD1O[FO - 1, mo, i]);
                        SW.WriteLine(FD2O[FO - 1, mo, i]);
                        SW.WriteLine(FD3O[FO - 1, mo, i]);
                        SW.WriteLine(FD4O[FO - 1, mo, i]);
                        SW.WriteLine(FD5O[FO - 1, mo, i]);
                        SW.WriteLine(FD6O[FO - 1, mo, i]);
                        SW.WriteLine(FD7O[FO - 1, mo, i]);
                        SW.WriteLine(FD8O[FO - 1, mo, i]);
                        SW.WriteLine(FD9O[FO - 1, mo, i]);
                        SW.WriteLine(FD7LO[FO - 1, mo, i]);
                        SW.WriteLine(FD8LO[FO - 1, mo, i]);
                        SW.WriteLine(FD9LO[FO - 1, mo, i]);
                    }
                }
            }

            //  Joints
            for (int IE = 0; IE < StructuralModelAnalysisBridge.GetJointCount(); IE++)
            {
                // Each joint gives its order value, then for every mode two values from JDDO and
                // six pairs of displacement and reaction.
                SW.WriteLine(StructuralModelAnalysisBridge.GetOrder(IE + 1));

                for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                {
                    SW.WriteLine(JDDO[IE, mo, 0]);
                    SW.WriteLine(JDDO[IE, mo, 1]);

                    for (int k = 0; k < 6; k++)
                    {
                        SW.WriteLine(JDO[IE, mo, k]);
                        SW.WriteLine(JRO[IE, mo, k]);
                    }
                }
            }

            // Static Forces At Stories
            for (int y = 1; y <= StructuralModelAnalysisBridge.GetStoryNumbers(); y++)
            {
                // Story forces cover stories 1..count; each mode writes six top values, then six
                // bottom values.
                for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                {
                    SW.WriteLine(PStoryForcesTO[mo, y]);
                    SW.WriteLine(VxStoryForcesTO[mo, y]);
                    SW.WriteLine(VyStoryForcesTO[mo, y]);
                    SW.WriteLine(TStoryForcesTO[mo, y]);
                    SW.WriteLine(MxStoryForcesTO[mo, y]);
                    SW.WriteLine(MyStoryForcesTO[mo, y]);

                    SW.WriteLine(PStoryForcesBO[mo, y]);
                    SW.WriteLine(VxStoryForcesBO[mo, y]);
                    SW.WriteLine(VyStoryForcesBO[mo, y]);
                    SW.WriteLine(TStoryForcesBO[mo, y]);
                    SW.WriteLine(MxStoryForcesBO[mo, y]);
                    SW.WriteLine(MyStoryForcesBO[mo, y]);
                }
            }

            // Drift and displacement records start at story 0, so this loop writes one more story
            // than the force loop above.
            for (int s = 0; s <= StructuralModelAnalysisBridge.GetStoryNumbers(); s++)
            {
                for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                {
                    SW.WriteLine(StoryDriftNO[mo, s, 0]);
                    SW.WriteLine(StoryDriftO[mo, s, 0]);
                    SW.WriteLine(StoryDriftNO[mo, s, 1]);
                    SW.WriteLine(StoryDriftO[mo, s, 1]);
                    SW.WriteLine(StoryAvgDriftO[mo, s, 0]);
                    SW.WriteLine(StoryAvgDriftO[mo, s, 1]);
                    for (int k = 0; k < 6; k++)
                    {
                        SW.WriteLine(StoryMaxDisNO[mo, s, k]);
                        SW.WriteLine(StoryMaxDisO[mo, s, k]);
                        SW.WriteLine(StoryAvgDisO[mo, s, k]);
                    }
                }
            }

            // Closing flushes the buffered writer; the file is complete only once this line runs.
            SW.Close();
        }

        /// <summary>
        /// Reads the file written by SaveResaultsModal into buffers that must already be allocated
        /// large enough, since nothing is allocated here. Parse and read errors are not caught, so
        /// they propagate to the caller. When the file is absent, the analysis and design flags are
        /// reset instead.
        /// </summary>
        public static void LoadResaultsModal()
        {
            Form frm = MainForm.TryGetMainForm();
            // The path is derived with the same suffix replacement as SaveResaultsModal, so both
            // methods address the same file.
            string ResFileName = Myglobals.TheFileName;
            int Dotindex = ResFileName.LastIndexOf(".");
            string Suffix = ResFileName.Substring(Dotindex, ResFileName.Length - Dotindex);
            string ReplaceWith = "ResultsModal";
            string Results = ResFileName.Replace(Suffix, ReplaceWith);
            if (File.Exists(Results))
            {
                StreamReader SR;
                SR = new StreamReader(Results);

                //  Modals
                Modals.NumberAll = Convert.ToInt32(SR.ReadLine());
                // These two counts drive every loop below; a mismatch with what was saved shifts
                // all later reads.
                Modals.ModesNumberAll = Convert.ToInt32(SR.ReadLine());
                for (int CM = 0; CM < Modals.NumberAll; CM++)
                {
                    Modals.ModesN[CM] = Convert.ToInt32(SR.ReadLine());
                    for (int Mo = 0; Mo < Modals.ModesN[CM]; Mo++)
                    {
                        Modals.Tsec[CM, Mo] = Convert.ToDouble(SR.ReadLine());
                        Modals.FHertz[CM, Mo] = Convert.ToDouble(SR.ReadLine());
                        Modals.Womega[CM, Mo] = Convert.ToDouble(SR.ReadLine());

                        for (int D = 0; D <= 5; D++)
                        {
                            Modals.ModalL[CM, Mo, D] = Convert.ToDouble(SR.ReadLine());
                            Modals.ModalRMass[CM, Mo, D] = Convert.ToDouble(SR.ReadLine());
                            Modals.SumModalRatio[CM, Mo, D] = Convert.ToDouble(SR.ReadLine());
                        }

                        for (int D = 0; D <= 3; D++)
                        {
                            Modals.DirectionFactor[CM, Mo, D] = Convert.ToDouble(SR.ReadLine());
                        }
                    }

                    Modals.staticPratioX[CM] = Convert.ToDouble(SR.ReadLine());
                    Modals.staticPratioY[CM] = Convert.ToDouble(SR.ReadLine());
                    Modals.staticPratioZ[CM] = Convert.ToDouble(SR.ReadLine());
                    Modals.dynamicPratioX[CM] = Convert.ToDouble(SR.ReadLine());
                    Modals.dynamicPratioY[CM] = Convert.ToDouble(SR.ReadLine());
                    Modals.dynamicPratioZ[CM] = Convert.ToDouble(SR.ReadLine());

                    Modals.responcesInModalN[CM] = Convert.ToInt32(SR.ReadLine());

                    for (int RM = 0; RM < Modals.responcesInModalN[CM]; RM++)
                    {
                        for (int Mo = 0; Mo < Modals.ModesN[CM]; Mo++)
                        {
                            Modals.SaX[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                            Modals.AmpX[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                            Modals.SaY[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                            Modals.AmpY[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                            Modals.SaZ[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                            Modals.AmpZ[CM, RM, Mo] = Convert.ToDouble(SR.ReadLine());
                        }
                    }
                }

                //  Frames
                for (int FO = 1; FO <= StructuralModelAnalysisBridge.GetFrameCount(); FO++)
                {
                    // The saved section count is restored onto the frame before its station values
                    // are read.
                    int Secstr = Convert.ToInt32(SR.ReadLine());
                    StructuralModelAnalysisBridge.SetFrameAnalisesSecNumbers(FO, Secstr);
                    for (int k = 0; k <= Secstr; k++)
                    {
                        StructuralModelAnalysisBridge.FrameResults.ResultL[FO, k] = Convert.ToDouble(SR.ReadLine());
                    }

                    // Mode results go into the same ResultValue arrays that the pushover loader
                    // resizes by step count, so whichever loader ran last determines their
                    // contents and shape.
                    for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                    {
                        for (int i = 0;
                             i <= Secstr;
                             i++)
                        {
                            StructuralModelAnalysisBridge.FrameResults.ResultValue1[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue2[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue3[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue4[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue5[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue6[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue7[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue8[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue9[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue7L[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue8L[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                            StructuralModelAnalysisBridge.FrameResults.ResultValue9L[FO, mo, i] = Convert.ToDouble(SR.ReadLine());
                        }
                    }
                }

                //  Joints
                for (int IE = 0; IE < StructuralModelAnalysisBridge.GetJointCount(); IE++)
                {
                    // The joint order saved through GetOrder is restored through SetJointOrder.
                    StructuralModelAnalysisBridge.SetJointOrder(IE + 1, Convert.ToInt32(SR.ReadLine()));

                    for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                    {
                        for (int k = 0; k < 2; k++)
                        {
                            // The two values saved from JDDO go into UDriftAllPattern, and the six
                            // pairs go into UDispAllPattern and PNodeReactions, indexed by mode
                            // instead of pushover step.
                            Globals.UDriftAllPattern[k, mo, IE] = Convert.ToDouble(SR.ReadLine());
                        }

                        for (int k = 0; k < 6; k++)
                        {
                            Globals.UDispAllPattern[k, mo, IE] = Convert.ToDouble(SR.ReadLine());
                            Globals.PNodeReactions[k, mo, IE] = Convert.ToDouble(SR.ReadLine());
                        }
                    }
                }

                // Static Forces At Stories
                for (int y = 1; y <= StructuralModelAnalysisBridge.GetStoryNumbers(); y++)
                {
                    for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                    {
                        // Top story forces are read first, then bottom forces, matching the save
                        // order.
                        Globals.PStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.VxStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.VyStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.TStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.MxStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.MyStoryForcesT[mo, y] = Convert.ToDouble(SR.ReadLine());

                        Globals.PStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.VxStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.VyStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.TStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.MxStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                        Globals.MyStoryForcesB[mo, y] = Convert.ToDouble(SR.ReadLine());
                    }
                }

                // Storey displacements and drifts
                for (int y = 0; y <= StructuralModelAnalysisBridge.GetStoryNumbers(); y++)
                {
                    for (int mo = 0; mo < Modals.ModesNumberAll; mo++)
                    {
                        // The count-type fields are parsed as Int32, so their lines must hold
                        // integer text; a decimal value throws a FormatException.
                        Globals.StoryDriftN[mo, y, 0] = Convert.ToInt32(SR.ReadLine());
                        Globals.StoryDrift[mo, y, 0] = Convert.ToDouble(SR.ReadLine());
                        Globals.StoryDriftN[mo, y, 1] = Convert.ToInt32(SR.ReadLine());
                        Globals.StoryDrift[mo, y, 1] = Convert.ToDouble(SR.ReadLine());

                        Globals.StoryAvgDrift[mo, y, 0] = Convert.ToDouble(SR.ReadLine());
                        Globals.StoryAvgDrift[mo, y, 1] = Convert.ToDouble(SR.ReadLine());

                        for (int k = 0; k < 6; k++)
                        {
                            Globals.StoryMaxDisN[mo, y, k] = Convert.ToInt32(SR.ReadLine());
                            Globals.StoryMaxDis[mo, y, k] = Convert.ToDouble(SR.ReadLine());
                            Globals.StoryAvgDis[mo, y, k] = Convert.ToDouble(SR.ReadLine());
                        }
                    }
                }

                // The reader is closed only on this path, after every section has been read.
                SR.Close();
            }
            else
            {
                // With no results file, both flags are cleared so the rest of the program treats
                // the model as not analysed and not designed.
                Myglobals.IfAnalysis = 0;
                Myglobals.IfDesign = 0;
            }
        }
    }
}
