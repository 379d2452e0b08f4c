/*
 * Loads modal analysis results from a line-per-value file stored beside the model file, and sizes
 * the shared result arrays in Globals and FrameResults from the number of load-pattern directions,
 * case types and modes. It also marks which load patterns carry loads, multiplies and inverts
 * dense matrices, and draws force-diagram labels and fills. All of these methods work through
 * static shared state (Globals, Modals, Myglobals, StructuralModelAnalysisBridge.FrameResults)
 * rather than return values. DefineResaultsVariables sets CasesNumberAll and allocates the arrays,
 * and EnsureGlobalsResultSlot later regrows them when a larger case index is needed.
 * CheckIfLoadexists fills each pattern's Exists flag and Loads.NumberAnalysis in two passes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Reads every Modals array from the results file, replacing the earlier arrays. If the
        /// file is absent, Modals is left as it was. Values are read one per line in a fixed order,
        /// so the reader and the file writer must agree exactly on that order.
        /// </summary>
        public static void LoadModals()
        {
            var F = MainForm.TryGetMainForm();
            string Applicationpath;
            string LoadscaseResultsfile;

            int k1;
            int k2;

            string backfile;
            // Builds the results path by replacing everything from the last dot of the model file
            // name with "ResultsModal". For example, "model.abc" becomes "modelResultsModal".
            backfile = Myglobals.TheFileName;
            k1 = (backfile.LastIndexOf("."));
            k2 = backfile.Length - k1;
            Applicationpath = backfile.Replace(backfile.Substring(k1, k2), "ResultsModal");

            LoadscaseResultsfile = Applicationpath;

            int d;
            if (File.Exists(LoadscaseResultsfile) == true)
            {
                StreamReader S4 = new StreamReader(LoadscaseResultsfile);

                // The file starts with two header lines: the number of modal cases (the first
                // index of every array below) and ModesNumberAll.
                Modals.NumberAll = Convert.ToInt32(S4.ReadLine());
                Modals.ModesNumberAll = Convert.ToInt32(S4.ReadLine());
                Modals.ModesN = new int[LoadsCase.Number + 1];

                // The mode dimension is fixed at 200 and the response dimension of the Sa/Amp
                // arrays at 10, so a file with more modes or responses per case throws
                // IndexOutOfRangeException.
                Modals.Tsec = new double[Modals.NumberAll, 200];
                Modals.FHertz = new double[Modals.NumberAll, 200];
                Modals.Womega = new double[Modals.NumberAll, 200];
                Modals.ModalL = new double[Modals.NumberAll, 200, 6];
                Modals.ModalRMass = new double[Modals.NumberAll, 200, 6];
                Modals.SumModalRatio = new double[Modals.NumberAll, 200, 6];
                Modals.DirectionFactor = new double[Modals.NumberAll, 200, 6];
                Modals.staticPratioX = new double[Modals.NumberAll];
                Modals.staticPratioY = new double[Modals.NumberAll];
                Modals.staticPratioZ = new double[Modals.NumberAll];
                Modals.dynamicPratioX = new double[Modals.NumberAll];
                Modals.dynamicPratioY = new double[Modals.NumberAll];
                Modals.dynamicPratioZ = new double[Modals.NumberAll];
                Modals.responcesInModalN = new int[Modals.NumberAll];
                Modals.SaX = new double[Modals.NumberAll, 10, 200];
                Modals.SaY = new double[Modals.NumberAll, 10, 200];
                Modals.SaZ = new double[Modals.NumberAll, 10, 200];
                Modals.AmpX = new double[Modals.NumberAll, 10, 200];
                Modals.AmpY = new double[Modals.NumberAll, 10, 200];
                Modals.AmpZ = new double[Modals.NumberAll, 10, 200];
                // For each case, the file holds the mode count, then per-mode blocks, then six
                // ratios, then the response count, then the response table. Convert parses with
                // the current culture, so the decimal separator in the file must match it.
                for (d = 0; d < Modals.NumberAll; d++)
                {
                    Modals.ModesN[d] = Convert.ToInt32(S4.ReadLine());
                    for (int m = 0; m < Modals.ModesN[d]; m++)
                    {
                        // Each mode takes 25 lines: period, frequency and Womega, then six
                        // triplets of ModalL/ModalRMass/SumModalRatio (one per component 0..5),
                        // then four DirectionFactor values.
                        Modals.Tsec[d, m] = Convert.ToDouble(S4.ReadLine());
                        Modals.FHertz[d, m] = Convert.ToDouble(S4.ReadLine());
                        Modals.Womega[d, m] = Convert.ToDouble(S4.ReadLine());

                        for (k1 = 0; k1 <= 5; k1++)
                        {
                            Modals.ModalL[d, m, k1] = Convert.ToDouble(S4.ReadLine());
                            Modals.ModalRMass[d, m, k1] = Convert.ToDouble(S4.ReadLine());
                            Modals.SumModalRatio[d, m, k1] = Convert.ToDouble(S4.ReadLine());

                        }
                        for (k2 = 0; k2 <= 3; k2++)
                        {
                            Modals.DirectionFactor[d, m, k2] = Convert.ToDouble(S4.ReadLine());
                        }


                    }

                    Modals.staticPratioX[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.staticPratioY[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.staticPratioZ[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.dynamicPratioX[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.dynamicPratioY[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.dynamicPratioZ[d] = Convert.ToDouble(S4.ReadLine());
                    Modals.responcesInModalN[d] = Convert.ToInt32(S4.ReadLine());
                    // The response table is ordered by response, then by mode, with six lines per
                    // entry (SaX, AmpX, SaY, AmpY, SaZ, AmpZ). For example, a case with 2 modes
                    // and 1 response uses 1 + 2×25 + 6 + 1 + 12 = 70 lines in total.
                    for (int req = 0; req < Modals.responcesInModalN[d]; req++)
                    {
                        for (int min = 0; min < Modals.ModesN[d]; min++)
                        {
                            Modals.SaX[d, req, min] = Convert.ToDouble(S4.ReadLine());
                            Modals.AmpX[d, req, min] = Convert.ToDouble(S4.ReadLine());
                            Modals.SaY[d, req, min] = Convert.ToDouble(S4.ReadLine());
                            Modals.AmpY[d, req, min] = Convert.ToDouble(S4.ReadLine());
                            Modals.SaZ[d, req, min] = Convert.ToDouble(S4.ReadLine());
                            Modals.AmpZ[d, req, min] = Convert.ToDouble(S4.ReadLine());
                        }
                    }
                }
                S4.Close();
            }
        }

        /// <summary>
        /// Counts the result slots needed for all analyses and allocates the shared arrays to that
        /// size. Each load pattern contributes its direction count and each load case of Type 2
        /// adds one slot.
        /// </summary>
        public static void DefineResaultsVariables()
        {
            int d;


            Globals.CasesNumberAll = 0;
            for (d = 1; d <= Loads.Number; d++)
            {
                var _paLp = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(d);
                var _a = _paLp.Asce;
                // A DirNum below 1 is raised to 1 and written back into the pattern, so every
                // pattern takes at least one slot. For example, patterns with DirNum 0, 2 and 1
                // plus two Type-2 cases give 1 + 2 + 1 + 2 = 6.
                if (_a.DirNum < 1) _a.DirNum = 1;
                Globals.CasesNumberAll = Globals.CasesNumberAll + _a.DirNum;
            }
            for (d = 1; d <= LoadsCase.Number; d++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(d).Type == 2)
                {
                    Globals.CasesNumberAll = Globals.CasesNumberAll + 1;
                }
            }

            AllocateGlobalsResultArrays(Globals.CasesNumberAll);

        }

        /// <summary>
        /// Εξασφαλίζει ότι οι συλλογές αποτελεσμάτων στο <see cref="Globals"/> έχουν θέση για τον δείκτη slot·
        /// αλλιώς τις κατανέμει ξανά με μεγαλύτερο άνω όριο.
        /// </summary>
        public static void EnsureGlobalsResultSlot(int slot)
        {
            // A negative slot is ignored. The method returns early only when both UDispAllPattern
            // and ResultValue1 already have a case dimension longer than slot, so checking one
            // array alone would not be enough.
            if (slot < 0) return;
            int needCases = slot + 1;
            int cur = Globals.UDispAllPattern != null ? Globals.UDispAllPattern.GetLength(1) : 0;
            if (cur > slot && MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1 != null
                && MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1.GetLength(1) > slot)
                return;
            // The new upper bound is the largest of slot+1, CasesNumberAll, ModesNumberAll and 1.
            // For example, slot 7 with CasesNumberAll 5 and ModesNumberAll 12 gives 12, so the
            // case dimension becomes 13. Reallocation creates fresh arrays, so results stored
            // earlier in these arrays are not carried over.
            int nBounds = Math.Max(needCases, Globals.CasesNumberAll);
            if (nBounds < Modals.ModesNumberAll) nBounds = Modals.ModesNumberAll;
            if (nBounds < 1) nBounds = 1;
            AllocateGlobalsResultArrays(nBounds);
        }

        /// <summary>
        /// Κατανέμει κοινές συλλογές αποτελεσμάτων με άνω όριο δείκτη casesDim (αντιστοιχεί στο ResultValue1.GetLength(1) - 1).
        /// </summary>
        public static void AllocateGlobalsResultArrays(int casesNumberAll)
        {
            // The case bound is raised to at least ModesNumberAll and at least 1. Every array then
            // gets cases+1 entries so that indexes 0..cases are valid.
            int cases = casesNumberAll;
            if (cases < Modals.ModesNumberAll) cases = Modals.ModesNumberAll;
            if (cases < 1) cases = 1;

            // Negative counts from the bridge are clamped to 0. Each count gets one extra entry so
            // that 1-based frame, joint, story and mesh indexes fit.
            int storiesNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
            if (storiesNumber < 0) storiesNumber = 0;
            int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            if (frameCount < 0) frameCount = 0;
            int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            if (jointCount < 0) jointCount = 0;

            int meshNum = JointMesh.Number;
            if (meshNum < 0) meshNum = 0;

            // ResultL has no case dimension. It holds one entry per frame and analysis station,
            // and PlanStationT reads it as a distance along the member.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9 = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7L = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8L = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9L = new double[frameCount + 1, cases + 1, Frame.AnalisesSecNumbers + 1];

            // The leading dimension is 6 for reactions and displacements and 2 for drifts, and
            // these arrays are indexed by component, then case, then joint.
            Globals.PNodeReactions = new double[6, cases + 1, jointCount + 1];
            Globals.UDispAllPattern = new double[6, cases + 1, jointCount + 1];
            Globals.UDriftAllPattern = new double[2, cases + 1, jointCount + 1];

            Globals.PStoryForcesT = new double[cases + 1, storiesNumber + 1];
            Globals.VxStoryForcesT = new double[cases + 1, storiesNumber + 1];
            Globals.VyStoryForcesT = new double[cases + 1, storiesNumber + 1];
            Globals.TStoryForcesT = new double[cases + 1, storiesNumber + 1];
            Globals.MxStoryForcesT = new double[cases + 1, storiesNumber + 1];
            Globals.MyStoryForcesT = new double[cases + 1, storiesNumber + 1];

            Globals.PStoryForcesB = new double[cases + 1, storiesNumber + 1];
            Globals.VxStoryForcesB = new double[cases + 1, storiesNumber + 1];
            Globals.VyStoryForcesB = new double[cases + 1, storiesNumber + 1];
            Globals.TStoryForcesB = new double[cases + 1, storiesNumber + 1];
            Globals.MxStoryForcesB = new double[cases + 1, storiesNumber + 1];
            Globals.MyStoryForcesB = new double[cases + 1, storiesNumber + 1];

            // The story arrays are indexed by case, then story, then component. The N arrays are
            // int and sit beside the double maximum and average arrays.
            Globals.StoryMaxDisN = new int[cases + 1, storiesNumber + 1, 6];
            Globals.StoryMaxDis = new double[cases + 1, storiesNumber + 1, 6];
            Globals.StoryAvgDis = new double[cases + 1, storiesNumber + 1, 6];
            Globals.StoryDriftN = new int[cases + 1, storiesNumber + 1, 2];
            Globals.StoryDrift = new double[cases + 1, storiesNumber + 1, 2];
            Globals.StoryAvgDrift = new double[cases + 1, storiesNumber + 1, 2];

            Globals.UDispAllPattern_Shell = new double[6, cases + 1, meshNum + 1];
            JointMeshStoreAccess.ClearInGlobal();
        }

        /// <summary>
        /// Sets each load pattern's Exists flag to 1 (loads found), 2 (no loads found but nonzero
        /// SelfWeight) or 0, and stores in Loads.NumberAnalysis the count of patterns flagged 1 or
        /// 2. Seismic patterns stay at 0 and are never counted.
        /// </summary>
        public void CheckIfLoadexists()
        {
            int JJJ;



            JJJ = 0;
            int DDS;
            for (DDS = 1; DDS <= Loads.Number; DDS++)
            {
                var _pDDS = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(DDS);
                // Exists is reset for every pattern, settlement ones included, before the type
                // check. This lets the second pass start from 0 for settlement patterns.
                _pDDS.Exists = 0;
                if ((_pDDS.Type == "Settlement") == true)
                {
                }
                else if ((_pDDS.Type == "Seismic") == true)
                {
                }
                else
                {
                    // Shell — αναζήτηση φορτίου του pattern DDS μέσα στις φορτίσεις κάθε shell
                    int shellL;
                    for (shellL = 1; shellL <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shellL++)
                    {
                        StructuralShellElement shellPat;
                        if (!MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(shellL, out shellPat) || shellPat == null)
                            continue;
                        int shellPatL = shellPat.Loads?.Count ?? 0;
                        for (int t = 1; t <= shellPatL; t++)
                        {
                            // Element loads store a zero-based PatternIndex, while DDS runs from
                            // 1, which is why the comparison uses DDS - 1 here and in all the
                            // searches below. The first match jumps to found, so the remaining
                            // shells, frames and joints are not scanned.
                            if (shellPat.Loads[t - 1].PatternIndex == DDS - 1)
                            {
                                _pDDS.Exists = 1;
                                goto found;
                            }
                        }
                        // Shell temperature loads
                        int shellTLn = shellPat.TemperatureLoads?.Count ?? 0;
                        for (int tt = 1; tt <= shellTLn; tt++)
                        {
                            var stl = shellPat.TemperatureLoads[tt - 1];
                            // A shell temperature load counts only when its uniform change is
                            // nonzero (beyond 1e-30) or joint temperatures are included. This
                            // matches the rule applied to frame temperature loads below.
                            if (stl != null && stl.PatternIndex == DDS - 1 && (Math.Abs(stl.UniformTemperatureChange) > 1e-30 || stl.IncludeJointTemperatures != 0))
                            {
                                _pDDS.Exists = 1;
                                goto found;
                            }
                        }
                    }

                    int l;
                    for (l = 1; l <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); l++)
                    {
                        int i;
                        int j;
                        int k;
                        // For each frame, the D, P and T load lists are searched in that order,
                        // each through its own count and pattern getters on the bridge.
                        int dNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(l);
                        for (i = 1; i <= dNum; i++)
                        {
                            if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(l, i) == DDS - 1) == true)
                            {
                                _pDDS.Exists = 1;
                                goto found;
                            }
                        }

                        int pNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(l);
                        for (j = 1; j <= pNum; j++)
                        {
                            if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(l, j) == DDS - 1) == true)
                            {
                                _pDDS.Exists = 1;
                                goto found;
                            }
                        }

                        int tNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTNumber(l);
                        for (k = 1; k <= tNum; k++)
                        {
                            if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTPattern(l, k) == DDS - 1) == true)
                            {
                                // ΔΧ=0 με Include Frame / Cable joint temperatures = OFF: δε δημιουργεί ΔΧ — ΜΗΝ το σαρώνουμε
                                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTUniform(l, k)) > 1e-30
                                    || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTIncludeJointTemperatures(l, k) != 0)
                                {
                                    _pDDS.Exists = 1;
                                    goto found;
                                }
                            }
                        }
                    }

                    // Joint loads are checked last. A hit sets Exists and uses break, which
                    // reaches the same found label as the goto jumps.
                    for (l = 1; l <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); l++)
                    {
                        int c = l;
                        int dd2 = DDS - 1;
                        // Φορτία κόμβων του pattern
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.HasAnyJointPatternLoad(c, dd2))
                        {
                            _pDDS.Exists = 1;
                            break;
                        }
                    }
                found:;

                    // SelfWeight only matters when no element or joint load was found, which gives
                    // the value 2. Both 1 and 2 count toward NumberAnalysis.
                    if ((_pDDS.SelfWeight != 0.0) & _pDDS.Exists == 0) _pDDS.Exists = 2;
                    if (_pDDS.Exists == 1 | _pDDS.Exists == 2)  JJJ = JJJ + 1;
                }
            }

            // The second pass has to run after the first, because a settlement pattern is flagged
            // from the Exists values of the patterns named in its rows. A row naming another
            // settlement pattern sees that pattern's result only if it was resolved earlier in
            // this loop; otherwise it reads the 0 from the first pass.
            for (DDS = 1; DDS <= Loads.Number; DDS++)
            {
                var _pDDS2 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(DDS);
                if ((_pDDS2.Type == "Settlement") == true)
                {
                    for (int j = 1; j <= _pDDS2.NumberRow; j++)
                    {
                        string n = _pDDS2.LoadName[j];
                        for (int l = 1; l <= Loads.Number; l++)
                        {
                            var _pl = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(l);
                            // Only the first pattern with a matching name is consulted. If it has
                            // no loads, the break moves on to the next row instead of searching
                            // further patterns with the same name.
                            if (_pl.Name == n)
                            {
                                int nP = _pl.Exists;
                                if (nP == 1 | nP == 2) { _pDDS2.Exists = 1; goto foundInner; }
                                break;
                            }
                        }
                    }
                foundInner: ;


                    if ((_pDDS2.SelfWeight != 0.0) & _pDDS2.Exists == 0) _pDDS2.Exists = 2;
                    if ((_pDDS2.Exists == 1) | _pDDS2.Exists == 2) JJJ = JJJ + 1;
                }

            }
            Loads.NumberAnalysis = JJJ;

        }

        /// <summary>
        /// Computes a (row1×col1) times b (col1×col2) into a new MultiplyMatrix field, replacing
        /// any earlier product. The result is read from that field rather than returned. row2 is
        /// not read.
        /// </summary>
        private void MatrixMultiplication(int row1, int col1, int row2, int col2, double[,] a, double[,] b)
        {
            // Initializing elements of matrix mult to 0.
            MultiplyMatrix = new double[row1, col2];

            // Multiplying matrix a and b and storing in array mult.
            for (int i = 0; i < row1; ++i)
            {
                for (int j = 0; j < col2; ++j)
                {
                    for (int k = 0; k < col1; ++k)
                    {
                        MultiplyMatrix[i, j] += a[i, k] * b[k, j];
                    }
                }
            }
        }

        /// <summary>
        /// Inverts a square matrix by Gauss-Jordan elimination on the augmented matrix [A | I],
        /// sized from dimension 0 only. The input is copied, so it is not modified, and the method
        /// returns null when no pivot above 1e-21 can be found.
        /// </summary>
        private double[,] InvertMatrix(double[,] matrix)
        {
            int n = matrix.GetUpperBound(0) + 1;
            double[,] id = new double[n, 2 * n];

            // Create the augmented matrix
            for (int i = 0; i < n; i++)
            {
                // Add the matrix to the left of the augmented matrix
                for (int j = 0; j < n; j++) id[i, j] = matrix[i, j];

                // Add the identity matrix to the right of the augmented matrix
                id[i, i + n] = 1;
            }

            // Move matrix elements into reduced row echelon form
            var cols = n * 2;
            for (int i = 0; i < n; i++)
            {
                // A near-zero diagonal entry is replaced by swapping in the first row below it
                // whose entry in this column exceeds 1e-21. Whole rows, including the identity
                // half, are swapped so that [A | I] stays consistent.
                if (Math.Abs(id[i, i]) < 1E-21)
                {
                    for (int k = i + 1; k < n; k++)
                    {
                        if (Math.Abs(id[k, i]) > 1E-21)
                        {
                            // Swap the row
                            for (int l = 0; l < cols; l++)
                            {
                                double temp = id[i, l];
                                id[i, l] = id[k, l];
                                id[k, l] = temp;
                            }
                            break;
                        }
                    }
                }
                // If no usable pivot was found the matrix is singular and null is returned.
                if (Math.Abs(id[i, i]) <= 1E-21) return null;
                if (Math.Abs(id[i, i]) > 1E-21)
                {
                    // Divide all entries by the diagonal entry to set leading one
                    for (int j = 0; j < cols; j++)
                        if (j != i)
                        {
                            // The pivot itself is skipped while dividing and then set to 1
                            // afterwards. Dividing it first would change the divisor for the rest
                            // of the row.
                            id[i, j] /= id[i, i];
                        }
                    id[i, i] = 1;

                    // Subtract a multiple of the i-th row from the other rows to create zeros in the i-th column
                    for (int j = 0; j < n; j++)
                    {
                        if (j != i)
                        {
                            // The pivot is 1 at this point, so m is the column entry itself.
                            // Subtracting m times the pivot row clears column i in every other
                            // row. For example, [[2,0],[0,4]] ends with the right half equal to
                            // [[0.5,0],[0,0.25]].
                            double m = id[j, i] / id[i, i];
                            // Subtract the appropriate multiple of the i-th row from the j-th row
                            for (int l = 0; l < cols; l++)
                            {
                                id[j, l] -= m * id[i, l];
                            }
                        }
                    }
                }
            }

            if (id[n - 1, n - 1] == 0) return null;
            else
            {
                // After elimination the left half is the identity, so the inverse is read from
                // columns n..2n-1.
                double[,] inverted = new double[n, n];
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        inverted[i, j] = id[i, j + n];

                return inverted;
            }
        }

        /// <summary>
        /// A frame counts as lying on the story plan only when both end joints are within zTol of
        /// the story elevation. One end at the level is not enough.
        /// </summary>
        private static bool FrameLiesOnPlanStory(int frameIndex, double zStory, double zTol)
        {
            int m1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int m2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(m1);
            double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(m2);
            return Math.Abs(z1 - zStory) <= zTol && Math.Abs(z2 - zStory) <= zTol;
        }

        /// <summary>
        /// t ∈ [0,1] κατά μήκος του member: πιο κοντά στο i → 0, στο j → 1 (όπως ResultL).
        /// </summary>
        private static double PlanStationT(int frameIndex, int j, int nSec)
        {
            // The end stations are pinned to exactly 0 and 1, whatever ResultL holds.
            if (j >= nSec) return 1.0;
            if (j <= 0) return 0.0;
            double fl = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
            var resL = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL;
            if (resL != null && fl >= 1e-9 && frameIndex < resL.GetLength(0) && j < resL.GetLength(1))
            {
                // An inner station uses its stored ResultL distance divided by the frame length,
                // clamped to [0,1]. For example, length 5 and distance 1.5 give 0.3. Without
                // usable ResultL data, or for a frame shorter than 1e-9, stations are spaced
                // evenly, so j=2 with nSec=4 gives 0.5.
                double t = resL[frameIndex, j] / fl;
                if (t < 0) t = 0;
                if (t > 1) t = 1;
                return t;
            }

            return j / (double)nSec;
        }

        /// <summary>Τιμή διαγράμματος στη θέση sectionIndex, ανάλογα με το επιλεγμένο διάγραμμα.</summary>
        private static double GetPlanForceDiagramValue(int frameIndex, int sectionIndex)
        {
            // The AnyDiagram codes do not map in order: 3 reads ResultValue4D, 4 reads
            // ResultValue5D and 5 reads ResultValue3D. Any code outside 1..6 yields 0.
            if (Myglobals.AnyDiagram == 1)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frameIndex, sectionIndex];
            if (Myglobals.AnyDiagram == 2)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frameIndex, sectionIndex];
            if (Myglobals.AnyDiagram == 3)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frameIndex, sectionIndex];
            if (Myglobals.AnyDiagram == 4)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frameIndex, sectionIndex];
            if (Myglobals.AnyDiagram == 5)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frameIndex, sectionIndex];
            if (Myglobals.AnyDiagram == 6)
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frameIndex, sectionIndex];
            return 0;
        }

        /// <summary>
        /// Αριθμητικές τιμές στα άκρα, στο μέγιστο / ελάχιστο και στις τοπικές κορυφές του διαγράμματος.
        /// </summary>
        internal static void DrawForceDiagramValueLabels(Graphics g, Font drawFont, Brush drawBrush,
            Point[] tipPts, double[] vals, int nSec)
        {
            // Drawing needs DiagramValue == 1 and both arrays to hold at least nSec+1 entries,
            // because stations are indexed 0..nSec.
            if (Myglobals.DiagramValue != 1 || g == null || tipPts == null || vals == null) return;
            if (nSec < 1) return;
            if (tipPts.Length < nSec + 1 || vals.Length < nSec + 1) return;

            // Both end stations are always offered a label, but DrawForceDiagramValueAt skips any
            // value that rounds to zero.
            DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, 0, vals[0]);
            DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, nSec, vals[nSec]);

            if (nSec < 2) return;

            // The global maximum and minimum are searched over the inner stations 1..nSec-1 only.
            // The maximum is labelled only if positive and the minimum only if negative and at a
            // different station.
            int iMax = 1, iMin = 1;
            double tMax = vals[1];
            double tMin = vals[1];
            for (int jj = 2; jj < nSec; jj++)
            {
                if (vals[jj] > tMax) { tMax = vals[jj]; iMax = jj; }
                if (vals[jj] < tMin) { tMin = vals[jj]; iMin = jj; }
            }

            if (tMax > 0) DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, iMax, tMax);
            if (tMin < 0 && iMin != iMax) DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, iMin, tMin);

            // Άνω κορυφή (τοπικό μέγιστο >0) / κάτω κορυφή (τοπικό ελάχιστο <0)
            for (int jj = 1; jj < nSec; jj++)
            {
                if (jj == iMax || jj == iMin) continue;

                double v = vals[jj];
                // The strict test on the left and the loose test on the right mean a flat top or
                // bottom is labelled once, at its first station. For example, values [0,4,2,6,1,0]
                // with nSec 5 give labels at station 3 (the maximum of 6) and station 1 (a local
                // peak of 4). The minimum of 1 at station 4 is positive, so it is not labelled,
                // and both zero ends round to zero and are skipped.
                bool peakHigh = (v > vals[jj - 1] && v >= vals[jj + 1]);
                bool peakLow = (v < vals[jj - 1] && v <= vals[jj + 1]);

                if (peakHigh && v > 0)
                    DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, jj, v);
                else if (peakLow && v < 0)
                    DrawForceDiagramValueAt(g, drawFont, drawBrush, tipPts, jj, v);
            }
        }

        private static void DrawForceDiagramValueAt(Graphics g, Font drawFont, Brush drawBrush, Point[] tipPts, int j, double raw)
        {
            // ÷1000 για την εμφάνιση της τιμής.
            double label = Math.Round(raw / TcProbeRatio, Myglobals.RoundingP);
            // Labels that round to zero at RoundingP digits are not drawn.
            if (label == 0) return;
            int tx = tipPts[j].X - 10;
            // Positive values are placed 5 px below the tip and negative ones 20 px above it, with
            // a 10 px shift left to roughly center the text.
            int ty = (label > 0) ? tipPts[j].Y + 5 : tipPts[j].Y - 20;
            g.DrawString(label.ToString(), drawFont, drawBrush, tx, ty);
        }

        /// <summary>
        /// Γεμάτο τετράπλευρο (axis–tip) ανά station — Yellow θετικό, Red αρνητικό.
        /// Τμήματα με αντίθετα πρόσημα στα άκρα χωρίζονται στο σημείο μηδενισμού σε δύο τρίγωνα.
        /// </summary>
        internal static void FillForceDiagramQuads(Graphics g, Point[] axis, Point[] tip, double[] values)
        {
            // The fill is drawn only when DiagramFill == 1. n is the shortest of the three arrays,
            // so extra points in a longer array are ignored.
            if (Myglobals.DiagramFill != 1 || g == null || axis == null || tip == null || values == null) return;
            int n = Math.Min(axis.Length, Math.Min(tip.Length, values.Length));
            if (n < 2) return;

            using (SolidBrush posF = new SolidBrush(Color.FromArgb(150, Color.Yellow)))
            using (SolidBrush negF = new SolidBrush(Color.FromArgb(150, Color.Red)))
            {
                for (int j = 0; j < n - 1; j++)
                {
                    double v0 = values[j];
                    double v1 = values[j + 1];
                    // A segment whose two ends are both within CbPdTol of zero is left unfilled.
                    if (Math.Abs(v0) < CbPdTol && Math.Abs(v1) < CbPdTol) continue;

                    // A product of zero counts as the same sign, so a segment with one end at zero
                    // is filled as a single quad. Its color comes from the nonzero end.
                    bool sameSign = (v0 * v1 >= 0);

                    if (sameSign)
                    {
                        double rep = (Math.Abs(v0) >= CbPdTol) ? v0 : v1;
                        if (Math.Abs(rep) < CbPdTol) continue;
                        Point[] quad = new[] { axis[j], tip[j], tip[j + 1], axis[j + 1] };
                        g.FillPolygon(rep > 0 ? posF : negF, quad);
                        continue;
                    }

                    // Zero crossing: split at v=0
                    double t = v0 / (v0 - v1);
                    if (t < 0) t = 0;
                    if (t > 1) t = 1;
                    Point mid = new Point(
                        (int)Math.Round(axis[j].X + t * (axis[j + 1].X - axis[j].X)),
                        (int)Math.Round(axis[j].Y + t * (axis[j + 1].Y - axis[j].Y)));

                    if (Math.Abs(v0) >= CbPdTol)
                    {
                        Point[] q1 = new[] { axis[j], tip[j], mid };
                        g.FillPolygon(v0 > 0 ? posF : negF, q1);
                    }
                    if (Math.Abs(v1) >= CbPdTol)
                    {
                        Point[] q2 = new[] { mid, tip[j + 1], axis[j + 1] };
                        g.FillPolygon(v1 > 0 ? posF : negF, q2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the direction from point 1 to point 2 in degrees, in the range [0,360). The
        /// constant converts radians to degrees.
        /// </summary>
        private static double Angulo(double x1, double y1, double x2, double y2)
        {
            //this is the angle between two points

            double atanValue;

            if (x2 - x1 == 0)
            {
                // A vertical line gives 90 when pointing up and 270 otherwise, which includes two
                // identical points.
                if (y2 > y1) atanValue = 90; else atanValue = 270;
            }
            else
            {

                double tngValue = (double)(y2 - y1) / (double)(x2 - x1);
                double atanValue1 = Math.Atan(tngValue);
                atanValue = atanValue1 * 57.29577951308232;
                // Atan only covers -90..90, so the quadrant is corrected. Any negative dx or dy
                // adds 180, and for positive dx with negative dy that is undone by the next line.
                // For example, (0,0)→(1,-1) gives -45, then 135, then -45, and finally 315 after
                // the wrap below, while (0,0)→(-1,-1) gives 45 + 180 = 225.
                if ((x2 - x1 < 0) || (y2 - y1 < 0)) atanValue += 180;
                if ((x2 - x1 > 0) && (y2 - y1 < 0)) atanValue -= 180;

                if (atanValue < 0) atanValue += 360;

            }

            return atanValue;

        }

        /// <summary>
        /// Μετά την επίλυση: επαναφέρει την προβολή γραμμικών αποτελεσμάτων, επιλέγει το πρώτο pattern φόρτισης
        /// και σχεδιάζει την παραμορφωμένη μορφή.
        /// </summary>
        private void DrawMeAfterAnalysis()
        {
            // Switches back to the linear results display before the selection globals below are
            // set.
            EnterLinearResultsDisplay();

            // These globals select load pattern 1 as the one shown, with PatternOrCompinationD set
            // to 1, for the deformed-shape view.
            Myglobals.AfterAnalyzeD = 1;
            Myglobals.SelectedLoadPatternD = 0;
            Myglobals.SelectedLoadCompinationD = 0;
            Myglobals.PatternOrCompinationD = 1;
            Myglobals.SelectedLoadPatternD1 = 1;

            // The shape is calculated, then the deformation scale is computed, then the shape is
            // drawn, in that order.
            CalculateDeformedShape(1, 0);
            GETDeformationScale();
            DrawDeformedShape();

            // button21 and button22 on the main form are shown only once analysis results are on
            // screen.
            F.button21.Visible = true;
            F.button22.Visible = true;
        }
    }
}
