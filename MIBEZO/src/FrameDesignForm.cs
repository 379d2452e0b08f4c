using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Windows.Forms;

namespace MIBEZO
{

    /// <summary>
    /// Small tool window that launches the frame design. In practice its only visible control is
    /// button1, which both starts and cancels a run.
    /// </summary>
    public class FrameDesignForm : Form
    {
        /// <summary>
        /// Per-frame mode copied from the section in the column branch. 2 sizes reinforcement with
        /// the chosen method and 1 checks the section's default reinforcement. Any other value
        /// leaves both end results at 0, which never exceeds the stored amount, so nothing is
        /// recorded.
        /// </summary>
        private int ReinforcementtobeChecked;
        private Button button1;
        private GroupBox groupBox5;
        private Label label28;
        private Label label29;
        private TextBox MaxDisTxt;
        private Label label26;
        private Label label27;
        private TextBox BarDtxt;
        private GroupBox groupBox9;
        private RadioButton radioButton8;
        private RadioButton radioButton7;
        private RadioButton radioButton6;
        private RadioButton radioButton5;
        private RadioButton radioButton9;
        /// <summary>
        /// Main window, fetched once when this form is built. StartDesign casts it to MainForm to
        /// drive the status-strip progress bar and labels, the axis labels and the design-info menu
        /// items.
        /// </summary>
        private Form F = MainForm.TryGetMainForm();
        /// <summary>
        /// Run state shared across re-entrant calls: 0 when idle, 1 while a design is running. The
        /// frame loop pumps messages with Application.DoEvents, so a click during a run calls
        /// StartDesign again. That call flips this back to 0, and the running loop returns at its
        /// next combination check.
        /// </summary>
        private int toCancel = 0;
        /// <summary>
        /// Designer container released in Dispose. It stays null here because InitializeComponent
        /// never assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls only. The design itself starts from the button or from the Shown
        /// handler.
        /// </summary>
        public FrameDesignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every click enters StartDesign, and the toggle on toCancel there decides whether the
        /// click acts as start or cancel.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            StartDesign();
        }

        /// <summary>
        /// The whole design pass runs in one method: readiness checks, combination expansion,
        /// material ranking, results reset, per-frame design, then UI restore and redraw. It runs
        /// on the UI thread and stays responsive only through the Application.DoEvents call in the
        /// frame loop.
        /// </summary>
        private void StartDesign()
        {
            // Brings the analysis bridge up to date before anything reads FrameResults.
            // TcStaleBlock can then stop the run, in which case nothing below happens, not even
            // the button toggle.
            StructuralModelAnalysisBridge.EnsureAnalysisReady();
            int Swap = 0;

            if (AnalysisModel.TcStaleBlock())
                return;
            // The interaction-curve buffers in Globals are reallocated on every run, sized
            // InteractionCurveNO by InteractionPointNO, so each run starts from zeroed arrays of
            // the current size.
            Globals.angle = new double[Globals.InteractionCurveNO];
            Globals.Mom = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.PaL = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom2 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom3 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
          
            // When idle, the button is relabelled as cancel in the current language and the run is
            // marked active. When running, the button is relabelled back to start and the flag
            // cleared, which stops the outer run at its next combination check. That second call
            // still goes through all setup and stops at its own first combination check.
            if (toCancel == 0)
            {
                if (Myglobals.TheLanguage == 0)
                    button1.Text = "Cancel Design";
                if (Myglobals.TheLanguage == 1)
                    button1.Text = "إلغاء التصميم";
                if (Myglobals.TheLanguage == 2)
                    button1.Text = "Отменить дизайн";

                toCancel = 1;
            }
            else
            {
                if (Myglobals.TheLanguage == 0)
                    button1.Text = "Start";
                if (Myglobals.TheLanguage == 1)
                    button1.Text = "إبدأ";
                if (Myglobals.TheLanguage == 2)
                    button1.Text = "Начните";
                toCancel = 0;
                
            }

            // When no combinations are chosen for design, all of them are used, listed
            // 1..LoadsCombination.Number and 1-based like every array here. Example: 3
            // combinations give DesignLoadsCombination[1..3] = 1, 2, 3.
            if (FrameConcreteDesignModel.DesignLoadsCombinationNumber == 0)
            {
                FrameConcreteDesignModel.DesignLoadsCombinationNumber = LoadsCombination.Number;
                for (int i = 1; i <= LoadsCombination.Number; i++)
                {
                    FrameConcreteDesignModel.DesignLoadsCombination[i] = i;
                }
            }

            // These arrays hold at least 40 entries per dimension and grow to fit the chosen
            // combinations and their case entries. Index 0 is unused in every dimension.
            int maxEntries = 0;
            // The worst-case entry count per combination is rows times cases, because every row is
            // compared with every case and each name match adds an entry. Example: 4 rows and 6
            // cases give 24, so entrySize stays 40; 10 rows and 8 cases give 80, so entrySize is
            // 81.
            for (int j = 1; j <= FrameConcreteDesignModel.DesignLoadsCombinationNumber; j++)
                maxEntries = Math.Max(maxEntries, LoadsStoreAccess.EnsureLoadCombination(FrameConcreteDesignModel.DesignLoadsCombination[j]).NumberRow * LoadsCase.Number);
            int combSize = Math.Max(40, FrameConcreteDesignModel.DesignLoadsCombinationNumber + 1);
            int entrySize = Math.Max(40, maxEntries + 1);
            // In[j] holds the entry count for combination j. Loadn[j,k] and Facn[j,k] hold the
            // k-th entry's case position and scale factor.
            int[] In = new int[combSize];
            int[,] Loadn = new int[combSize, entrySize];
            double[,] Facn = new double[combSize, entrySize];

            // Expands each design combination into flat (case position, factor) entries. Entries
            // are ordered by row, then by case order within a row.
            for (int j = 1; j <= FrameConcreteDesignModel.DesignLoadsCombinationNumber; j++)
            {
                int Lc = FrameConcreteDesignModel.DesignLoadsCombination[j];
                // cm counts entries across all rows of this combination and ends up in In[j].
                int cm = 0;
                int rp = LoadsStoreAccess.EnsureLoadCombination(Lc).NumberRow;
                for (int jj = 1; jj <= rp; jj++)
                {

                    // cmm counts the Type 1 cases met so far in the scan, case k included, so k -
                    // cmm is the case's position among cases of other types. Example: cases 1..4
                    // with only case 2 of Type 1; a row naming case 4 gives Loadn = 4 - 1 = 3, and
                    // later Ln = 2 as a zero-based result index.
                    int cmm = 0;
                    for (int k = 1; k <= LoadsCase.Number; k++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(k).Type == 1)
                            cmm += 1;
                        // Matching is by exact case name. A row whose name matches no case adds no
                        // entry, and several cases sharing the name add one entry each.
                        if (LoadsStoreAccess.EnsureLoadCase(k).Name == LoadsStoreAccess.EnsureLoadCombination(Lc).LoadName[jj])
                        {
                            cm += 1;
                            Loadn[j, cm] = k - cmm;
                            Facn[j, cm] = LoadsStoreAccess.EnsureLoadCombination(Lc).ScaleFactor[jj];
                            if (LoadsStoreAccess.EnsureLoadCase(k).Type == 2)
                                if (Swap == 1)
                                    Facn[j, cm] = Facn[j, cm] * -1;
                        }
                    }

                }
                In[j] = cm;

                // The analysis model receives each combination as soon as it is built, together
                // with the arrays filled so far and the total combination count.
                AnalysisModel.TcDesignRedirect2(j, FrameConcreteDesignModel.DesignLoadsCombinationNumber, Lc, In, Loadn, Facn);
            }


            // Maps a 1-based rank among materials with MType 0 to that material's index in the
            // store; slot 0 stays 0. Example: materials 1..3 with MType 1, 0, 0 give
            // MaterialArrayR[1] = 2 and MaterialArrayR[2] = 3. The sections' RebarMaterial1 and
            // RebarMaterial2 are looked up here as such ranks.
            int[] MaterialArrayR;
            MaterialArrayR = new int[Material.Number + 1];
            int Nr = 0;
            for (int i = 1; i <= Material.Number; i++)
            {
                if (MaterialStoreAccess.EnsureMaterial(i).MType == 0)
                {
                    Nr += 1;
                    MaterialArrayR[Nr] = i;
                }
            }

            // SF becomes 1 if any frame is selected. Co counts the frames to design, falls back to
            // all frames when none are selected, and becomes the progress bar maximum.
            int SF = 0, Co = 0;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                {
                    SF = 1;
                    Co += 1;
                }
            }
            if (Co == 0)
                Co = StructuralModelAnalysisBridge.GetFrameCount();

            // The result arrays are rebuilt on every run, 1-based by frame, and start at 0. That
            // zero matters: the column path treats -1 as a failed frame and skips it, and every
            // path only raises a stored amount, so a design result must exceed 0 to be recorded.
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementCombo1 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementDistance1 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementRatio1 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam11 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam12 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam21 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam22 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam31 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam32 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS1 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS2 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3 = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS3 = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];



            // The maximum bar spacing from Globals is truncated to a whole number (300.9 becomes
            // 300) and stored once for all design calls.
            FrameConcreteDesignModel.BarMaxDis = (int)Globals.MaximumSpacingOfReinforcing;

            ((MainForm)F).toolStripProgressBar1.Maximum = Co;
            ((MainForm)F).toolStripProgressBar1.Visible = true;
            ((MainForm)F).anallyselbl1.Visible = true;
            ((MainForm)F).LBLX.Visible = false;
            ((MainForm)F).LBLY.Visible = false;
            ((MainForm)F).LBLZ.Visible = false;
            ((MainForm)F).toolStripProgressBar1.Value = 0;
            ((MainForm)F).anallyselbl1.Text = "Start Design";
            ((MainForm)F).anallyselbl2.Text = "";
            // Set once before the frame loop, so every design call in this run sees WithtPhi = 1.
            FrameConcreteDesignModel.WithtPhi = 1;

            // Ccc is the running count of frames reached, shown as progress, for example "Frame 12
            // ( 3 / 8 )".
            int Ccc = 0;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Designs only the selected frames, or every frame when SF shows that none are
                // selected.
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1 || SF == 0)
                {
                    Ccc += 1;
                    ((MainForm)F).toolStripProgressBar1.Value = Ccc;
                    ((MainForm)F).anallyselbl1.Text = "Frame " + i.ToString()
                        + " ( " + Ccc.ToString() + " / " + Co.ToString() + " )";
                    // Pumps pending window messages so the progress bar and label repaint and a
                    // click on button1 can reach StartDesign to cancel.
                    Application.DoEvents();

                    // Section index for this frame; every section property below is read through
                    // it.
                    int xm = StructuralModelAnalysisBridge.GetFrameSection(i);
                    for (int j = 1; j <= FrameConcreteDesignModel.DesignLoadsCombinationNumber; j++)
                    {
                        // Cancellation is checked before every combination, so a run stops within
                        // one combination's work. Results already written stay in FrameResults,
                        // and the form stays open without the final redraw.
                        if (toCancel == 0)
                        {
                            ((MainForm)F).toolStripProgressBar1.Visible = false;
                            ((MainForm)F).anallyselbl1.Visible = false;
                            return;
                        }
                        int Lc = FrameConcreteDesignModel.DesignLoadsCombination[j];
                        // Column design (DesignType 1). A frame already marked -1 by an earlier
                        // combination is skipped for all later ones, so its failing combination
                        // stays recorded.
                        if (StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[i] != -1 &&
                            SectionStoreAccess.EnsureSection(xm).DesignType == 1)
                        {
                            // P, M2 and M3 sums at station 0 (first end) and at the frame's last
                            // station (second end). Each is the factored sum over this
                            // combination's entries.
                            double PP = 0, M2 = 0, M3 = 0, PP2 = 0, M22 = 0, M32 = 0, Pmax = 0;
                            double PL = 0, PL2 = 0;
                            for (int k = 1; k <= In[j]; k++)
                            {
                                // Loadn is 1-based among non-Type-1 cases, but the result arrays
                                // are 0-based in that dimension, hence the -1.
                                int Ln = Loadn[j, k] - 1;
                                // Factored sum over ResultValue1, 3 and 5. Example: factors 1.2
                                // and 1.6 on case values 100 and 50 give 1.2*100 + 1.6*50 = 200.
                                PP += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, Ln, 0];
                                M2 += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, Ln, 0];
                                M3 += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, Ln, 0];
                                PP2 += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, Ln, StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i)];
                                M22 += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, Ln, StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i)];
                                M32 += Facn[j, k] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, Ln, StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i)];
                            }


                            // Each section property is read with its own TryGetSection call and
                            // defaults to 0 when the section isn't found, so a missing section is
                            // designed with zero dimensions and materials.
                            int TIED = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS) && xS != null)
                                TIED = xS.ConfinementBarSize;

                            double CC = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS2) && xS2 != null)
                                CC = xS2.ClearCover;

                            int BARD = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS3) && xS3 != null)
                                BARD = xS3.LongitudinalBarSize;

                            int BARDC = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS4) && xS4 != null)
                                BARDC = xS4.CornerBarSize;

                            // Section B and D are multiplied by 1000 before use; 0.3 and 0.5
                            // become 300 and 500. These scaled values feed the corner coordinates
                            // and the reinforcement ratio.
                            double B = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS5) && xS5 != null)
                                B = xS5.B * 1000;

                            double H = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS6) && xS6 != null)
                                H = xS6.D * 1000;

                            ReinforcementtobeChecked = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS7) && xS7 != null)
                                ReinforcementtobeChecked = xS7.ReinforcementToBeChecked;

                            int MaterialD = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS8) && xS8 != null)
                                MaterialD = xS8.Material;

                            int RM1 = 0;
                            // RebarMaterial1 and RebarMaterial2 are ranks, turned into material
                            // indices through MaterialArrayR.
                            if (SectionStoreAccess.TryGetSection(xm, out var xS9) && xS9 != null)
                                RM1 = MaterialArrayR[xS9.RebarMaterial1];
                            int RM2 = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS10) && xS10 != null)
                                RM2 = MaterialArrayR[xS10.RebarMaterial2];
                            // All inputs for the column routines travel through
                            // FrameConcreteDesignModel's static fields, so they must be set before
                            // any of the sizing or checking calls below.
                            FrameConcreteDesignModel.TIEDR = TIED;
                            FrameConcreteDesignModel.BarDR = BARD;
                            FrameConcreteDesignModel.BarDRCorner = BARDC;
                            FrameConcreteDesignModel.WidthRec = B;
                            FrameConcreteDesignModel.HeightRec = H;
                            // Four rectangle corners centred on the origin, in the order (-B/2,
                            // H/2), (B/2, H/2), (B/2, -H/2), (-B/2, -H/2). Example: B=300 and
                            // H=500 give (-150,250), (150,250), (150,-250), (-150,-250). Every
                            // edge gets the same clear cover.
                            FrameConcreteDesignModel.EDX1R[1] = -B / 2;
                            FrameConcreteDesignModel.EDY1R[1] = H / 2;
                            FrameConcreteDesignModel.EDX1R[2] = B / 2;
                            FrameConcreteDesignModel.EDY1R[2] = H / 2;
                            FrameConcreteDesignModel.EDX1R[3] = B / 2;
                            FrameConcreteDesignModel.EDY1R[3] = -H / 2;
                            FrameConcreteDesignModel.EDX1R[4] = -B / 2;
                            FrameConcreteDesignModel.EDY1R[4] = -H / 2;
                            for (int IJK1 = 1; IJK1 <= 4; IJK1++)
                                FrameConcreteDesignModel.EDCoverR[IJK1] = CC;
                            FrameConcreteDesignModel.SteelMaterialID = RM1;
                            FrameConcreteDesignModel.SteelMaterial2ID = RM2;
                            FrameConcreteDesignModel.ConcreteMaterial = MaterialD;

                            // Slots 1 and 2 hold the reinforcement amount and spacing for the two
                            // ends; slot 0 is unused.
                            double[] R12 = new double[3];
                            double[] S12 = new double[3];

                            // Pass 1 designs the first end from the station 0 sums and pass 2 the
                            // second end from the last-station sums. Each value is divided by 1000
                            // before being set. The M3 sum is assigned to M20 and the M2 sum to
                            // M30.
                            for (int IJK1 = 1; IJK1 <= 2; IJK1++)
                            {
                                if (IJK1 == 1)
                                {
                                    Pmax = PP / 1000;
                                    PL = M3 / 1000;
                                    PL2 = M2 / 1000;
                                }
                                else
                                {
                                    Pmax = PP2 / 1000;
                                    PL = M32 / 1000;
                                    PL2 = M22 / 1000;
                                }

                                FrameConcreteDesignModel.P = Pmax;
                                FrameConcreteDesignModel.M20 = PL;
                                FrameConcreteDesignModel.M30 = PL2;


                                // Sizing mode: the checked radio button picks the routine. The
                                // group holding these buttons is created hidden and disabled with
                                // radioButton5 checked, so as built FindReinforcement24 is the one
                                // called.
                                if (ReinforcementtobeChecked == 2)
                                {
                                    if (radioButton5.Checked)
                                        FrameConcreteDesignModel.FindReinforcement24();
                                    if (radioButton6.Checked)
                                        FrameConcreteDesignModel.FindReinforcement2();
                                    if (radioButton7.Checked)
                                        FrameConcreteDesignModel.FindReinforcement3();
                                    if (radioButton9.Checked)
                                        FrameConcreteDesignModel.FindReinforcement4();
                                    if (radioButton8.Checked)
                                        FrameConcreteDesignModel.CalculateReinforcement();


                                    // The spacing and amount are read back from the model's fields
                                    // once the routine returns.
                                    double DDDD = FrameConcreteDesignModel.BarsDistance;
                                    double RRRR = FrameConcreteDesignModel.ReinforcementAmount;
                                    R12[IJK1] = RRRR; S12[IJK1] = DDDD;
                                }
                                // Check mode loads the section's own default reinforcement for xm,
                                // then checks it under the same P, M20 and M30.
                                if (ReinforcementtobeChecked == 1)
                                {
                                    FrameConcreteDesignModel.SetDefaultReinforcement(xm);
                                    FrameConcreteDesignModel.ChechPoint24();
                                    double DDDD = FrameConcreteDesignModel.BarsDistance;
                                    double RRRR = FrameConcreteDesignModel.ReinforcementAmount;
                                    R12[IJK1] = RRRR;
                                    S12[IJK1] = DDDD;

                                }
                            }
                            // The end needing more reinforcement governs, and its spacing goes
                            // with it. Example: end amounts of 1200 and 1500 give R1 = 1500 with
                            // the second end's spacing.
                            double R1 = R12[1];
                            double R2 = S12[1];
                            if (R12[2] > R1)
                            {
                                R1 = R12[2];
                                R2 = S12[2];
                            }

                            // -1 from either end marks the frame as failed under this combination.
                            // Amount and ratio become -1 and distance 0, and the check above then
                            // skips the frame for every later combination.
                            if (R12[1] == -1 || R12[2] == -1)
                            {
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[i] = -1;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementCombo1[i] = Lc;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementDistance1[i] = 0;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementRatio1[i] = -1;
                                R1 = -1;
                            }
                            // Only a larger amount replaces the stored one, so after all
                            // combinations each frame holds the envelope and its governing
                            // combination. The ratio is amount over gross area, for example 1500 /
                            // (300 * 500) = 0.01.
                            if (R1 != -1)
                                if (R1 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[i])
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[i] = R1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementCombo1[i] = Lc;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementDistance1[i] = R2;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementRatio1[i] = R1 / (B * H);
                                }


                        }



                        // Beam design (DesignType 2). Unlike the column path, it does not skip
                        // earlier failures. Instead, each result slot keeps -1 once set, through
                        // the guard on every update.
                        if (SectionStoreAccess.EnsureSection(xm).DesignType == 2)
                        {
                            // Extremes are reset for each combination and start at 0. A positive
                            // extreme is therefore never below 0, a negative one never above 0,
                            // and the largest shear magnitude never below 0.
                            double M3_POS = 0, V2_POS = 0;
                            double M3_POSL = 0, M3_NEGL = 0, V2_NEGL = 0;
                            double M3_POSR = 0, M3_NEGR = 0, V2_NEGR = 0;
                            double M3_POSM = 0, M3_NEGM = 0, V2_NEGM = 0;
                            double M3U = 0;
                            int NU234 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                            // Stations 0..NU234 are split into three ranges that share their
                            // boundary stations. Example: NU234 = 10 gives MAXN1 = 3 and MAXN3 =
                            // 4, so the ranges are 0..3, 3..7 and 7..10. With NU234 below 3, MAXN1
                            // is 0 and the first range is station 0 alone.
                            int MAXN1 = NU234 / 3;
                            int MAXN2 = MAXN1;
                            int MAXN3 = NU234 - MAXN1 - MAXN2;

                            // The first range, starting at station 0, feeds the R extremes: the
                            // most negative and most positive factored ResultValue3, and the
                            // largest absolute factored ResultValue2.
                            for (int k = 0; k <= MAXN1; k++)
                            {
                                M3_POS = 0;
                                V2_POS = 0;
                                for (int k1 = 1; k1 <= In[j]; k1++)
                                {
                                    int Ln = Loadn[j, k1] - 1;
                                    M3_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, Ln, k];
                                    V2_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, Ln, k];
                                }
                                if (M3_POS < M3_NEGR)
                                    M3_NEGR = M3_POS;
                                if (M3_POS > M3_POSR)
                                    M3_POSR = M3_POS;
                                if (Math.Abs(V2_POS) > V2_NEGR)
                                    V2_NEGR = Math.Abs(V2_POS);

                            }
                            // The middle range feeds the M extremes the same way.
                            for (int k = MAXN1; k <= MAXN1 + MAXN3; k++)
                            {
                                M3_POS = 0;
                                V2_POS = 0;
                                for (int k1 = 1; k1 <= In[j]; k1++)
                                {
                                    int Ln = Loadn[j, k1] - 1;
                                    M3_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, Ln, k];
                                    V2_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, Ln, k];
                                }
                                if (M3_POS < M3_NEGM)
                                    M3_NEGM = M3_POS;
                                if (M3_POS > M3_POSM)
                                    M3_POSM = M3_POS;
                                if (Math.Abs(V2_POS) > V2_NEGM)
                                    V2_NEGM = Math.Abs(V2_POS);
                            }
                            // The last range, ending at the last station, feeds the L extremes.
                            for (int k = MAXN1 + MAXN3; k <= NU234; k++)
                            {
                                M3_POS = 0;
                                V2_POS = 0;
                                for (int k1 = 1; k1 <= In[j]; k1++)
                                {
                                    int Ln = Loadn[j, k1] - 1;
                                    M3_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, Ln, k];
                                    V2_POS += Facn[j, k1] * StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, Ln, k];
                                }
                                if (M3_POS < M3_NEGL)
                                    M3_NEGL = M3_POS;
                                if (M3_POS > M3_POSL)
                                    M3_POSL = M3_POS;
                                if (Math.Abs(V2_POS) > V2_NEGL)
                                    V2_NEGL = Math.Abs(V2_POS);
                            }

                            // Beam section dimensions are scaled by 1000 as in the column path.
                            // Covers are passed unscaled, and Designation is an empty string when
                            // the section isn't found.
                            double B = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSb) && xSb != null)
                                B = xSb.B * 1000;

                            double H = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSh) && xSh != null)
                                H = xSh.D * 1000;

                            double BF = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSbF) && xSbF != null)
                                BF = xSbF.BF * 1000;

                            double TF = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSTF) && xSTF != null)
                                TF = xSTF.TF * 1000;

                            double BFB = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSBFB) && xSBFB != null)
                                BFB = xSBFB.BFB * 1000;

                            double TFB = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSTFB) && xSTFB != null)
                                TFB = xSTFB.TFB * 1000;

                            double TW = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSWW) && xSWW != null)
                                TW = xSWW.TW * 1000;

                            double TWB = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSTWB) && xSTWB != null)
                                TWB = xSTWB.TWB * 1000;
                            string Designation = "";
                            if (SectionStoreAccess.TryGetSection(xm, out var xS) && xS != null)
                                Designation = xS.Designation;
                            int MaterialD = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS8) && xS8 != null)
                                MaterialD = xS8.Material;

                            int RM1 = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS9) && xS9 != null)
                                RM1 = MaterialArrayR[xS9.RebarMaterial1];
                            int RM2 = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xS10) && xS10 != null)
                                RM2 = MaterialArrayR[xS10.RebarMaterial2];

                            double CB = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSCB) && xSCB != null)
                                CB = xSCB.CoverBottom;

                            double CT = 0;
                            if (SectionStoreAccess.TryGetSection(xm, out var xSCT) && xSCT != null)
                                CT = xSCT.CoverTop;

                            // Beam inputs travel through the same static fields as the column
                            // path. The designation is set as SEC and also passed to
                            // FindReinforcementBeams.
                            FrameConcreteDesignModel.SEC = Designation;
                            FrameConcreteDesignModel.WidthRec = B;
                            FrameConcreteDesignModel.HeightRec = H;
                            FrameConcreteDesignModel.BF = BF;
                            FrameConcreteDesignModel.TF = TF;
                            FrameConcreteDesignModel.BFB = BFB;
                            FrameConcreteDesignModel.TFB = TFB;
                            FrameConcreteDesignModel.TW = TW;
                            FrameConcreteDesignModel.TWB = TWB;
                            FrameConcreteDesignModel.CoverBottom = CB;
                            FrameConcreteDesignModel.CoverTop = CT;
                            FrameConcreteDesignModel.SteelMaterialID = RM1;
                            FrameConcreteDesignModel.SteelMaterial2ID = RM2;
                            FrameConcreteDesignModel.ConcreteMaterial = MaterialD;

                            // Pass 1 designs each range for its positive extreme and pass 2 for
                            // its negative extreme, passed as a value at or below 0. Each call's
                            // ReinforcementAmount1 and ReinforcementAmount2 feed that range's two
                            // result slots: the first range goes to Beam11/12, the last to
                            // Beam21/22 and the middle to Beam31/32.
                            for (int IJK1 = 1; IJK1 <= 2; IJK1++)
                            {
                                if (IJK1 == 1)
                                    M3U = M3_POSR / 1000;
                                if (IJK1 == 2)
                                    M3U = M3_NEGR / 1000;

                                FrameConcreteDesignModel.M30 = M3U;
                                FrameConcreteDesignModel.FindReinforcementBeams(1, Designation);
                                // -1 from the routine stores -1 with this combination. Otherwise a
                                // larger amount is stored only while the slot isn't already -1. A
                                // single failing pass or combination therefore fixes the slot at
                                // -1, and its combo records the latest failing combination.
                                if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam11[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount1 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[i] = FrameConcreteDesignModel.ReinforcementAmount1;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam11[i] = Lc;
                                    }
                                }
                                // The same envelope rule applies to the call's second amount.
                                if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam12[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount2 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[i] = FrameConcreteDesignModel.ReinforcementAmount2;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam12[i] = Lc;
                                    }
                                }


                                // The same steps for the last range (L extremes), into Beam21 and
                                // Beam22.
                                if (IJK1 == 1)
                                    M3U = M3_POSL / 1000;
                                if (IJK1 == 2)
                                    M3U = M3_NEGL / 1000;
                                FrameConcreteDesignModel.M30 = M3U;
                                FrameConcreteDesignModel.FindReinforcementBeams(1, Designation);
                                if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam21[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount1 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[i] = FrameConcreteDesignModel.ReinforcementAmount1;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam21[i] = Lc;
                                    }
                                }
                                if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam22[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount2 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[i] = FrameConcreteDesignModel.ReinforcementAmount2;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam22[i] = Lc;
                                    }
                                }


                                // The same steps for the middle range (M extremes), into Beam31
                                // and Beam32.
                                if (IJK1 == 1)
                                    M3U = M3_POSM / 1000;
                                if (IJK1 == 2)
                                    M3U = M3_NEGM / 1000;
                                FrameConcreteDesignModel.M30 = M3U;
                                FrameConcreteDesignModel.FindReinforcementBeams(1, Designation);
                                if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam31[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount1 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[i] = FrameConcreteDesignModel.ReinforcementAmount1;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam31[i] = Lc;
                                    }
                                }
                                if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[i] = -1;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam32[i] = Lc;
                                }
                                else
                                {
                                    if (FrameConcreteDesignModel.ReinforcementAmount2 > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[i] &&
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[i] != -1)
                                    {
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[i] = FrameConcreteDesignModel.ReinforcementAmount2;
                                        StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeam32[i] = Lc;
                                    }
                                }

                            }


                            // Shear for each range: P is reused to carry the largest absolute
                            // shear divided by 1000, and FindReinforcementBeamsShear(100) returns
                            // its result in ReinforcementAmount. The first range goes to S1, with
                            // the same -1 and envelope rules as flexure.
                            double V2U = V2_NEGR / 1000;

                            FrameConcreteDesignModel.P = V2U;
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(100);
                            if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                            {
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1[i] = -1;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS1[i] = Lc;
                            }
                            else
                            {
                                if (FrameConcreteDesignModel.ReinforcementAmount > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1[i] &&
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1[i] != -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1[i] = FrameConcreteDesignModel.ReinforcementAmount;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS1[i] = Lc;
                                }
                            }


                            // The last range's shear goes into S2.
                            V2U = V2_NEGL / 1000;
                            FrameConcreteDesignModel.P = V2U;
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(100);
                            if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                            {
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2[i] = -1;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS2[i] = Lc;
                            }
                            else
                            {
                                if (FrameConcreteDesignModel.ReinforcementAmount > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2[i] &&
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2[i] != -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2[i] = FrameConcreteDesignModel.ReinforcementAmount;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS2[i] = Lc;
                                }
                            }

                            // The middle range's shear goes into S3.
                            V2U = V2_NEGM / 1000;
                            FrameConcreteDesignModel.P = V2U;
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(100);
                            if (FrameConcreteDesignModel.ReinforcementAmount == -1)
                            {
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3[i] = -1;
                                StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS3[i] = Lc;
                            }
                            else
                            {
                                if (FrameConcreteDesignModel.ReinforcementAmount > StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3[i] &&
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3[i] != -1)
                                {
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3[i] = FrameConcreteDesignModel.ReinforcementAmount;
                                    StructuralModelAnalysisBridge.FrameResults.ReinforcementComboBeamS3[i] = Lc;
                                }
                            }
                        }

                    }
                }

            }

            ((MainForm)F).toolStripProgressBar1.Visible = false;
            ((MainForm)F).anallyselbl1.Visible = false;
            ((MainForm)F).LBLX.Visible = true;
            ((MainForm)F).LBLY.Visible = true;
            ((MainForm)F).LBLZ.Visible = true;
            // Reached only when the loop finishes without cancellation. It flags that design
            // results exist and enables both design-info menu items.
            Myglobals.IfDesign = 1;
            ((MainForm)F).displayDesignInfoToolStripMenuItem.Enabled = true;
            ((MainForm)F).displayDesignInfoToolStripMenuItem1.Enabled = true;
            // DrawDiagram is cleared before the views are renamed and re-rendered in 2D, elevation
            // and 3D.
            Myglobals.DrawDiagram = 0;
            DROWcls DD = new DROWcls();
            DD.RenameElevation();
            DD.Rename3D();
            DD.Render2d();
            DD.Renderelev();
            DD.Render3d();
            // Closes after a completed run; a cancelled run returns earlier and leaves the form
            // open.
            Close();
            return;

        }


        /// <summary>
        /// Localizes the texts for languages 1 and 2. Language 0 keeps the English texts set in
        /// InitializeComponent.
        /// </summary>
        private void FrameDesignForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "تصميم الإطار";
                button1.Text = "ابدأ";
                groupBox9.Text = "منهجية التصميم";
                radioButton5.Text = "البحث عن الزاوية";
                radioButton6.Text = "تقريب القطع الناقص W/H ";
                radioButton7.Text = "معادلة الكونتور القطعية";
                radioButton8.Text = "معادلة توازن القوى";
            }
            if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Каркас дизайн";
                button1.Text = "Начните";
                groupBox9.Text = "Дизайн метод";
                radioButton5.Text = "Поиск угла";
                radioButton6.Text = "Эллиптическая аппроксимация + W / H";
                radioButton7.Text = "Эллиптические нагрузки контура Уравнение";
                radioButton8.Text = "Взаимное уравнение нагрузки";
            }
        }

        /// <summary>
        /// Runs after the form is first displayed, so when DoDesignPlease is 1 the design starts
        /// without a click and its progress shows in the main window.
        /// </summary>
        private void FrameDesignForm_Shown(object sender, EventArgs e)
        {
            if (Myglobals.DoDesignPlease == 1)
                StartDesign();
        }

        /// <summary>
        /// Releases the designer container when present, then the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. button1 is the only control the user sees. groupBox9, holding the
        /// method radio buttons and the nested groupBox5 data fields, is created hidden and
        /// disabled, with radioButton5 checked. Click, Load and Shown are wired to the handlers
        /// above.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label28 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.MaxDisTxt = new System.Windows.Forms.TextBox();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.BarDtxt = new System.Windows.Forms.TextBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.radioButton9 = new System.Windows.Forms.RadioButton();
            this.radioButton8 = new System.Windows.Forms.RadioButton();
            this.radioButton7 = new System.Windows.Forms.RadioButton();
            this.radioButton6 = new System.Windows.Forms.RadioButton();
            this.radioButton5 = new System.Windows.Forms.RadioButton();
            this.groupBox5.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(146, 43);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(260, 32);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label28);
            this.groupBox5.Controls.Add(this.label29);
            this.groupBox5.Controls.Add(this.MaxDisTxt);
            this.groupBox5.Controls.Add(this.label26);
            this.groupBox5.Controls.Add(this.label27);
            this.groupBox5.Controls.Add(this.BarDtxt);
            this.groupBox5.Location = new System.Drawing.Point(325, 19);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(218, 63);
            this.groupBox5.TabIndex = 80;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Data";
            this.groupBox5.Visible = false;
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(160, 52);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(23, 13);
            this.label28.TabIndex = 77;
            this.label28.Text = "mm";
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(8, 51);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(67, 13);
            this.label29.TabIndex = 76;
            this.label29.Text = "Max Spacing";
            // 
            // MaxDisTxt
            // 
            this.MaxDisTxt.Location = new System.Drawing.Point(90, 49);
            this.MaxDisTxt.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaxDisTxt.Name = "MaxDisTxt";
            this.MaxDisTxt.Size = new System.Drawing.Size(70, 20);
            this.MaxDisTxt.TabIndex = 75;
            this.MaxDisTxt.Text = "300";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(162, 25);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(23, 13);
            this.label26.TabIndex = 74;
            this.label26.Text = "mm";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(6, 25);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(69, 13);
            this.label27.TabIndex = 73;
            this.label27.Text = "Bar Diameter";
            // 
            // BarDtxt
            // 
            this.BarDtxt.Location = new System.Drawing.Point(91, 22);
            this.BarDtxt.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.BarDtxt.Name = "BarDtxt";
            this.BarDtxt.Size = new System.Drawing.Size(70, 20);
            this.BarDtxt.TabIndex = 72;
            this.BarDtxt.Text = "18";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.radioButton9);
            this.groupBox9.Controls.Add(this.radioButton8);
            this.groupBox9.Controls.Add(this.groupBox5);
            this.groupBox9.Controls.Add(this.radioButton7);
            this.groupBox9.Controls.Add(this.radioButton6);
            this.groupBox9.Controls.Add(this.radioButton5);
            this.groupBox9.Enabled = false;
            this.groupBox9.Location = new System.Drawing.Point(6, 7);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(550, 44);
            this.groupBox9.TabIndex = 85;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Design Method";
            this.groupBox9.Visible = false;
            // 
            // radioButton9
            // 
            this.radioButton9.AutoSize = true;
            this.radioButton9.Location = new System.Drawing.Point(6, 88);
            this.radioButton9.Name = "radioButton9";
            this.radioButton9.Size = new System.Drawing.Size(83, 17);
            this.radioButton9.TabIndex = 81;
            this.radioButton9.Text = "Direct Angle";
            this.radioButton9.UseVisualStyleBackColor = true;
            this.radioButton9.Visible = false;
            // 
            // radioButton8
            // 
            this.radioButton8.AutoSize = true;
            this.radioButton8.Location = new System.Drawing.Point(5, 114);
            this.radioButton8.Name = "radioButton8";
            this.radioButton8.Size = new System.Drawing.Size(166, 17);
            this.radioButton8.TabIndex = 68;
            this.radioButton8.Text = "The Reciprocal Load Equation";
            this.radioButton8.UseVisualStyleBackColor = true;
            this.radioButton8.Visible = false;
            // 
            // radioButton7
            // 
            this.radioButton7.AutoSize = true;
            this.radioButton7.Location = new System.Drawing.Point(5, 44);
            this.radioButton7.Name = "radioButton7";
            this.radioButton7.Size = new System.Drawing.Size(174, 17);
            this.radioButton7.TabIndex = 67;
            this.radioButton7.Text = "An equivalent uniaxial moment ";
            this.radioButton7.UseVisualStyleBackColor = true;
            this.radioButton7.Visible = false;
            // 
            // radioButton6
            // 
            this.radioButton6.AutoSize = true;
            this.radioButton6.Location = new System.Drawing.Point(5, 65);
            this.radioButton6.Name = "radioButton6";
            this.radioButton6.Size = new System.Drawing.Size(188, 17);
            this.radioButton6.TabIndex = 66;
            this.radioButton6.Text = "The Elliptic Load Contour Equation";
            this.radioButton6.UseVisualStyleBackColor = true;
            // 
            // radioButton5
            // 
            this.radioButton5.AutoSize = true;
            this.radioButton5.Checked = true;
            this.radioButton5.Location = new System.Drawing.Point(6, 21);
            this.radioButton5.Name = "radioButton5";
            this.radioButton5.Size = new System.Drawing.Size(107, 17);
            this.radioButton5.TabIndex = 65;
            this.radioButton5.TabStop = true;
            this.radioButton5.Text = "Search For Angle";
            this.radioButton5.UseVisualStyleBackColor = true;
            this.radioButton5.Visible = false;
            // 
            // FrameDesignForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(561, 102);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox9);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "FrameDesignForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Frame Design";
            this.Load += new System.EventHandler(this.FrameDesignForm_Load);
            this.Shown += new System.EventHandler(this.FrameDesignForm_Shown);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
