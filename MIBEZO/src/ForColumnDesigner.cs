/*
 * Designs the reinforcement of one stack of column frames story by story, then builds the hoop and
 * bar drawing data for it. CalculateLoads turns analysis results for the chosen load pattern or
 * combination into end forces for each story. CaptureDesignEnvelope can widen these to every
 * selected design combination, and LoadReinforcement allocates the result arrays. kokiUptoDown and
 * kokiDowntoUp try each allowed bar size per story through CalculateReinforcement,
 * ResolveStorySteel and FindReinforcement, which drive the static FrameConcreteDesignModel, and
 * grow the section when no layout fits. CalculateAsawerandBars and CalculateBarsTarakob turn the
 * stored layouts into hoop and bar geometry on the main form's column element or on the designer
 * form, while OverWriteSections and arrangeOverlay write sizes and end offsets back. Most arrays
 * count stories from the top, but SpanBeams, SpanLength and SpanSec count from the bottom, so
 * number - i + 1 converts between the two.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO

{
    /// <summary>
    /// All work passes through mutable fields rather than return values. Callers set the selection
    /// fields (selectedAamood, PatternOrCompination, SelectedLoadPattern or
    /// SelectedLoadCompination, and the sweep settings) before calling, and later methods read
    /// arrays that earlier ones filled.
    /// </summary>
    class ForColumnDesigner
    {
        /// <summary>
        /// Leaves the bound designer null, so every read of Designer falls back to whatever
        /// ColumnDesignerSession.Active returns at that moment.
        /// </summary>
        public ForColumnDesigner()
            : this(null)
        {
        }

        /// <summary>
        /// Set only by the constructor. When it is null, Designer looks up the session on each
        /// access, so a different active designer can be picked up between calls.
        /// </summary>
        readonly ColumnDesignerForm _boundDesigner;

        public ForColumnDesigner(ColumnDesignerForm designer)
        {
            _boundDesigner = designer;
        }

        /// <summary>Designer bound to this instance, or the active designer session.</summary>
        private ColumnDesignerForm Designer
        {
            get
            {
                return _boundDesigner ?? ColumnDesignerSession.Active;
            }
        }

        /// <summary>Designer fields used below; reads/writes go to <see cref="Designer"/>.</summary>
        private System.Windows.Forms.Form FC
        {
            // Re-evaluates Designer on every access; callers cast the result back to
            // ColumnDesignerForm to reach its arrays.
            get { return Designer; }
        }

        /// <summary>
        /// Resolved once when the instance is built; every model lookup casts it to MainForm and
        /// reads AamoodElement from it.
        /// </summary>
        System.Windows.Forms.Form F = MainForm.TryGetMainForm();
        /// <summary>
        /// Number of decimals kept when stirrup point coordinates are rounded in
        /// CalculateAsawerandBars.
        /// </summary>
        int rounding = 15;
        /// <summary>
        /// Bar layout per story, indexed [story from top, bar from 1]. When a designer is
        /// available, EnsureSectionBarCapacity replaces these references with the designer's own
        /// arrays, so writes here land on the form.
        /// </summary>
        public double[,] BarXR;
        public double[,] BarYR;
        public int[,] BarDiR;
        public int[,] BarMaterial;
        public int[,] BarED;
        /// <summary>
        /// End forces for each story, filled by CalculateLoads and indexed from the top story at 1.
        /// In frame-result mode, UP values come from the station at the frame's higher end and DN
        /// values from the lower end. Forces and moments are divided by 1000; the U displacement
        /// arrays are not.
        /// </summary>
        public double[] AxialForce;
        public double[] AxialForceUP;
        public double[] AxialForceDN;
        public double[] SpanLength;
        public double[] WidthSec;
        public double[] HeightSec;
        public int[] SpanSec;
        public double[] M3UP;
        public double[] M3DN;
        public double[] M2UP;
        public double[] M2DN;
        public double[] V2UP;
        public double[] V2DN;
        public double[] V3UP;
        public double[] V3DN;
        public double[] U2UP;
        public double[] U2DN;
        public double[] U3UP;
        public double[] U3DN;
        /// <summary>
        /// Design results per story, written by CalculateReinforcement. LoadReinforcement allocates
        /// them with number + 2 slots, and an amount of -1 marks a story whose design failed.
        /// </summary>
        public double[] ReinforcementAmount;
        public double[] ReinforcementDistance;
        public double[] ReinforcementRatio;
        public int[] ReinforcementNumber;
        public int[] ReinforcementDiameter;
        /// <summary>
        /// Working layout from the latest FindReinforcement call or a restored snapshot. After
        /// FindReinforcement these fields refer to the design model's own arrays, which is why
        /// BarLayoutSnap.Take clones them.
        /// </summary>
        double[] BarXRget = new double[1];
        double[] BarYRget = new double[1];
        int[] BarDiRget = new int[1];
        int[] BarMaterialget = new int[1];
        int[] BarEDget = new int[1];
        /// <summary>
        /// Outputs of the latest design attempt. ConsiderEnd and RestoreLayout set BarsAmount to -1
        /// to signal failure to the sweeps.
        /// </summary>
        double BarsAmount;
        double BarsDistance;
        double BarsRatio;
        int BarsNumber;
        /// <summary>
        /// Index of the column element in MainForm.AamoodElement that every load and sweep method
        /// works on.
        /// </summary>
        public int selectedAamood;
        public int Fromsection;
        /// <summary>
        /// Zero-based selections; load cases and combinations are looked up with the value + 1.
        /// </summary>
        public int SelectedLoadPattern;
        public int SelectedLoadCompination;
        /// <summary>
        /// A value of 1 selects pattern mode in CalculateLoads; other values take the combination
        /// path. CaptureDesignEnvelope runs only when this equals 2.
        /// </summary>
        public int PatternOrCompination;
        /// <summary>
        /// CalculateLoads sets this to 0 on entry. A value of 1 negates the scale factor of Type 2
        /// cases in a combination, and the value is passed to the AnalysisModel design lookups.
        /// </summary>
        public int maxmin;
        /// <summary>
        /// Set by CaptureDesignEnvelope once the _env arrays hold one row per selected combination;
        /// ResolveStorySteel then designs each story for all of them instead of for the current
        /// arrays.
        /// </summary>
        public bool DesignAllCombinations;
        /// <summary>
        /// The _env arrays are indexed [combination, story from top] and sized from
        /// AxialForceUP.Length, so story index i is used directly.
        /// </summary>
        int _envCount;
        double[,] _envPUp;
        double[,] _envPDn;
        double[,] _envM2Up;
        double[,] _envM2Dn;
        double[,] _envM3Up;
        double[,] _envM3Dn;

        /// <summary>Snapshot of the best (most steel) layout across all combinations - used when designing a column for every load combination.</summary>
        private sealed class BarLayoutSnap
        {
            public double Amount;
            public double Distance;
            public double Ratio;
            public int Number;
            public double[] X;
            public double[] Y;
            public int[] Di;
            public int[] Material;
            public int[] Ed;

            /// <summary>
            /// Copies the arrays so that the kept layout stays as it was when later
            /// FindReinforcement calls rebind BarXRget and its peers; null arrays stay null.
            /// </summary>
            public static BarLayoutSnap Take(double amount, double distance, double ratio, int number, double[] x, double[] y, int[] di, int[] material, int[] ed)
            {
                return new BarLayoutSnap
                {
                    Amount = amount, Distance = distance, Ratio = ratio, Number = number,
                    X = x == null ? null : (double[])x.Clone(),
                    Y = y == null ? null : (double[])y.Clone(),
                    Di = di == null ? null : (int[])di.Clone(),
                    Material = material == null ? null : (int[])material.Clone(),
                    Ed = ed == null ? null : (int[])ed.Clone()
                };
            }
        }
        /// <summary>
        /// Sweep rules: a value of 1 ties a story's bar diameter (Achievediameter) or bar count
        /// (Achievenumber) to its neighbour, as applied in kokiUptoDown and kokiDowntoUp.
        /// </summary>
        public int Achievediameter;
        public int Achievenumber;
        /// <summary>
        /// Step in millimetres added to width or height each time a sweep grows a section.
        /// </summary>
        public double increasevalue;
        /// <summary>
        /// Allowed bar diameter range in millimetres. startD0 replaces startD as the lower limit
        /// for the bottom story, and the sweeps reorder the three values so that startD &lt;=
        /// startD0 &lt;= endD.
        /// </summary>
        public int startD;
        public int startD0;
        public int endD;
        /// <summary>
        /// Starting section size in metres; the sweeps multiply it by 1000 to work in millimetres.
        /// </summary>
        public double WidthRecStart;
        public double HeightRecStart;
        /// <summary>
        /// Growth mode of the sweeps: 3 grows the width, 4 grows the height, 5 tries both and keeps
        /// the cheaper, and 6 locks each story to its own section and writes no sizes back.
        /// </summary>
        public int radioButtonChec;
        /// <summary>
        /// Upper steel ratio in percent. FindReinforcement clamps it into the global minimum and
        /// maximum ratios and rejects layouts above it; a value of 0 turns the check off.
        /// </summary>
        public double PracticalRatioLimit;
        /// <summary>
        /// One flag per story, counted from the top, set to 1 by MarkSectionUnsatisfied when a
        /// locked section had no feasible layout.
        /// </summary>
        public int[] SectionUnsatisfied;

        /// <summary>
        /// Filled by BarsArias. DR[1..12] holds the twelve bar sizes in ascending order, and DGroup
        /// maps a size back to its zero-based position, so DGroup needs 33 slots to accept index
        /// 32.
        /// </summary>
        int[] DGroup = new int[33];
        int[] DR = new int[13];

        /// <summary>
        /// Fills the per-story end forces for the selected pattern or combination. Results are
        /// indexed from the top story (1) to the bottom (SpanNumber), while SpanBeams, SpanLength
        /// and SpanSec are indexed from the bottom. Index 0 stays zero and acts as the base value for
        /// the running sums.
        /// </summary>
        public void CalculateLoads()
        {
            // Direction index used for Type 0 cases. Because it is 1, the first direction of the
            // matched pattern is read.
            int caseNo = 1;
            maxmin = 0;
            int number;
            int spanFrame;
            int firstJoint;
            int secondJoint;
            double hei1;
            double area0;
            double unw0;
            int section0;
            double wei0;
            int counter;

            // Story count of the column stack. Every array below is sized number + 2 so that index
            // 0 and index number + 1 exist for running-sum bases and for the value below the
            // bottom story.
            number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;

            // Stores, in slot number + 1, the level of story number plus that story's height.
            Myglobals.StoryLevel[(number + 1)] = StructuralModelAnalysisBridge.GetStoryLevel(number) + StructuralModelAnalysisBridge.GetStoryHeight(number);

            AxialForce = new double[(number + 2)];
            AxialForceUP = new double[(number + 2)];
            AxialForceDN = new double[(number + 2)];
            M3UP = new double[(number + 2)];
            M3DN = new double[(number + 2)];
            M2UP = new double[(number + 2)];
            M2DN = new double[(number + 2)];
            V2UP = new double[(number + 2)];
            V2DN = new double[(number + 2)];
            V3UP = new double[(number + 2)];
            V3DN = new double[(number + 2)];
            U2UP = new double[(number + 2)];
            U2DN = new double[(number + 2)];
            U3UP = new double[(number + 2)];
            U3DN = new double[(number + 2)];
            // ForAx holds half the self weight of each story (top-based). ForAxD holds the same
            // half weight scaled by each load pattern's self-weight multiplier, one column per
            // pattern starting at 1.
            double[] ForAx = new double[(number + 2)];
            double[,] ForAxD = new double[(number + 2), (Loads.Number + 1)];

            SpanLength = new double[(number + 2)];
            SpanSec = new int[(number + 2)];
            WidthSec = new double[(number + 2)];
            HeightSec = new double[(number + 2)];

            AxialForce[0] = 0;
            int i;
            spanFrame = 0; firstJoint = 0; secondJoint = 0;

            area0 = 0;
            unw0 = 0;
            counter = 0;
            // Walks SpanBeams from its bottom-based index number down to 1 while counter climbs
            // from 1. SpanLength and SpanSec therefore stay bottom-based, while WidthSec,
            // HeightSec and ForAx come out top-based.
            for (i = number; i >= 1; i--)
            {
                spanFrame = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[i, 1];

                firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(spanFrame);

                secondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(spanFrame);

                // Abs makes the story height independent of which joint the frame lists first.
                hei1 = Math.Abs(StructuralModelAnalysisBridge.GetZ(secondJoint) - StructuralModelAnalysisBridge.GetZ(firstJoint));
                section0 = StructuralModelAnalysisBridge.GetFrameSection(spanFrame);

                SpanLength[i] = hei1;
                SpanSec[i] = section0;

                // Each lookup falls back to 0 when the section is missing, so width, height, area
                // and material default to 0 and that story adds no self weight.
                WidthSec[(number - i + 1)] = SectionStoreAccess.TryGetSection(section0, out var _sw) && _sw != null ? _sw.B : 0;
                HeightSec[(number - i + 1)] = SectionStoreAccess.TryGetSection(section0, out var _sh) && _sh != null ? _sh.D : 0;

                area0 = (SectionStoreAccess.TryGetSection(section0, out var _sa) && _sa != null ? _sa.A : 0) * StructuralModelAnalysisBridge.GetFrameModifiersArea(spanFrame);

                int material0 = SectionStoreAccess.TryGetSection(section0, out var _ss) && _ss != null ? _ss.Material : 0;
                unw0 = (MaterialStoreAccess.TryGetMaterial(material0, out var _mr) && _mr != null ? _mr.WperV : 0) * StructuralModelAnalysisBridge.GetFrameModifiersWeight(spanFrame);

                // Example: area 0.16 with area modifier 1, unit weight 24 with weight modifier 1,
                // and height 3 give wei0 = 11.52; ForAx gets 5.76, the half carried to each end.
                wei0 = area0 * unw0 * hei1;
                counter = counter + 1;
                ForAx[counter] = wei0 / 2;
            }

            // A pattern whose SelfWeight multiplier is 0 gets no self weight in its column.
            for (i = 1; i <= number; i++)
            {
                for (int ccase = 1; ccase <= Loads.Number; ccase++)
                {
                    double sw = LoadsStoreAccess.EnsureLoadPattern(ccase).SelfWeight;
                    ForAxD[i, ccase] = ForAx[i] * sw;
                }
            }

            // ForAx is cleared here and reused to accumulate self weight for the selected pattern
            // or combination.
            ForAx = new double[(number + 2)];

            // Forces are filled only when an analysis exists. Otherwise every force array keeps
            // the zeros from allocation, while the geometry arrays above are already set.
            if (Myglobals.IfAnalysis == 1)
            {
                int patternIndex = 0;
                // Each of the three returns below leaves every force array at zero: modal results,
                // a stale block reported by AnalysisModel.TcStaleBlock, or a Type 1 case selected
                // in pattern mode.
                if (Myglobals.ItIsModalResaults == 1)
                {
                    return;
                }
                if (AnalysisModel.TcStaleBlock())
                {
                    return;
                }
                if (LoadsStoreAccess.EnsureLoadCase((SelectedLoadPattern + 1)).Type == 1 & (this.PatternOrCompination) == 1)
                {
                    return;
                }

                // Maps the selected load case to a column of the result arrays (resultColumn). Type 2 cases
                // are stored after all patterns, offset by IsAnyResponse. Type 0 cases use one
                // column per direction of each earlier pattern.
                int resultColumn = SelectedLoadPattern;
                // Example: with PatternsNumberAll = 10 and IsAnyResponse = 2, a Type 2 case reads
                // column 12.
                if (LoadsStoreAccess.EnsureLoadCase((SelectedLoadPattern + 1)).Type == 2)
                {
                    int IsAnyResponse = LoadsStoreAccess.EnsureLoadCase((SelectedLoadPattern + 1)).IsAnyResponse;
                    resultColumn = Globals.PatternsNumberAll + IsAnyResponse;
                }

                // Finds the pattern whose name equals the case's AnyLoadPattern. The first match
                // wins, and patternIndex stays 0 when none matches.
                if (LoadsStoreAccess.EnsureLoadCase((SelectedLoadPattern + 1)).Type == 0)
                {
                    for (int pi = 1; pi <= Loads.Number; pi++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase((SelectedLoadPattern + 1)).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(pi).Name)
                        {
                            patternIndex = pi;
                            break;
                        }
                    }

                    int dirIndexForPattern = caseNo;

                    int direction = LoadsStoreAccess.EnsureLoadPattern(patternIndex).Asce.DirNum;
                    if (dirIndexForPattern > direction)
                        dirIndexForPattern = direction;

                    // Example: patterns 1 and 2 with DirNum 2 and 1 give numberC = 3 for pattern
                    // 3, so the first direction of pattern 3 lands in zero-based column 3.
                    int numberC = 0;
                    for (int ci = 1; ci < patternIndex; ci++)
                        numberC = numberC + LoadsStoreAccess.EnsureLoadPattern(ci).Asce.DirNum;
                    resultColumn = numberC + dirIndexForPattern - 1;
                }

                // Joint-reaction mode rebuilds the axial forces from summed nodal reactions. Only
                // the AxialForce arrays are written, so every moment and shear array stays zero.
                if (Myglobals.AutoreleasecolumnsZ == 1)
                {
                    // JR0 holds six reaction components per joint, with joint n stored at index n
                    // - 1.
                    double[,] JR0 = new double[6, StructuralModelAnalysisBridge.GetJointCount()];

                    if (PatternOrCompination == 1)
                    {
                        for (int ju = 0; ju < StructuralModelAnalysisBridge.GetJointCount(); ju++)
                        {
                            // For a reducible live pattern, a joint is matched to the story band
                            // where level(si) <= rounded Z < level(si + 1) and scaled by
                            // Factor[number - si]. With AxialOnly only row 2 is scaled. A joint
                            // that falls in no band keeps zero reactions.
                            if (patternIndex > 0 && LoadsStoreAccess.EnsureLoadPattern(patternIndex).Type == "Reducible Live" & ReducableLoadFactors.Reducable == 1)
                            {
                                for (int si = number; si >= 0; si--)
                                {
                                    if (Math.Round(StructuralModelAnalysisBridge.GetZ(ju + 1), Myglobals.RoundingL) >= StructuralModelAnalysisBridge.GetStoryLevel(si) & Math.Round(StructuralModelAnalysisBridge.GetZ(ju + 1), Myglobals.RoundingL) < StructuralModelAnalysisBridge.GetStoryLevel((si + 1)))
                                    {
                                        if (ReducableLoadFactors.AxialOnly == 1)
                                        {
                                            JR0[0, ju] = Globals.PNodeReactions[0, resultColumn, ju];
                                            JR0[1, ju] = Globals.PNodeReactions[1, resultColumn, ju];
                                            JR0[2, ju] = Globals.PNodeReactions[2, resultColumn, ju] * LoadsStoreAccess.ReducibleLoadFactors.Factor[number - si];
                                            JR0[3, ju] = Globals.PNodeReactions[3, resultColumn, ju];
                                            JR0[4, ju] = Globals.PNodeReactions[4, resultColumn, ju];
                                            JR0[5, ju] = Globals.PNodeReactions[5, resultColumn, ju];
                                        }
                                        else
                                        {
                                            for (int jur = 0; jur < 6; jur++)
                                            {
                                                JR0[jur, ju] = Globals.PNodeReactions[jur, resultColumn, ju] * LoadsStoreAccess.ReducibleLoadFactors.Factor[(number - si)];
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Patterns that are not reducible copy all six components
                                // unchanged.
                                for (int jur = 0; jur < 6; jur++)
                                {
                                    JR0[jur, ju] = Globals.PNodeReactions[jur, resultColumn, ju];
                                }
                            }
                        }

                        for (i = 1; i <= number; i++)
                        {
                            // The resultColumn + 1 column is used because ForAxD columns are numbered from 1
                            // while resultColumn is zero-based.
                            ForAx[i] = ForAxD[i, resultColumn + 1];
                        }
                    }
                    else
                    {
                        // Collects the combination's terms: lcase counts them, lcase1 holds each
                        // case's position after skipping Type 1 cases, and lcasefac holds its
                        // scale factor. The arrays have 40 entries, and filling starts at index 1.
                        int lcase = 0;
                        int[] lcase1 = new int[40];
                        double[] lcasefac = new double[40];

                        int rowCount = LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).NumberRow;
                        for (int row = 1; row <= rowCount; row++)
                        {
                            int type0 = 0;
                            // Every case whose name equals the row's load name adds a term.
                            // Example: with cases 1 (Type 0), 2 (Type 1) and 3 (Type 0), a row
                            // naming case 3 stores 3 - 1 = 2, its position among the cases that
                            // are not Type 1.
                            for (int ccase = 1; ccase <= LoadsCase.Number; ccase++)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(ccase).Type == 1)
                                    type0 = type0 + 1;

                                if (LoadsStoreAccess.EnsureLoadCase(ccase).Name == LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).LoadName[row])
                                {
                                    lcase = lcase + 1;
                                    lcase1[lcase] = ccase - type0;
                                    lcasefac[lcase] = LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).ScaleFactor[row];
                                    if (LoadsStoreAccess.EnsureLoadCase(ccase).Type == 2 & maxmin == 1) lcasefac[lcase] = lcasefac[lcase] * (-1);
                                }
                            }
                        }

                        // Adds each factored term into JR0 joint by joint; j4k is the zero-based
                        // result column of the term.
                        for (int ju = 0; ju < StructuralModelAnalysisBridge.GetJointCount(); ju++)
                        {
                            for (int cj = 1; cj <= lcase; cj++)
                            {
                                int j4k = lcase1[cj] - 1;

                                int patternIndexcomb = 0;
                                for (int pi = 1; pi <= Loads.Number; pi++)
                                {
                                    if (LoadsStoreAccess.EnsureLoadCase(j4k + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(pi).Name)
                                    {
                                        patternIndexcomb = pi;
                                        break;
                                    }
                                }

                                if (patternIndexcomb > 0 && LoadsStoreAccess.EnsureLoadPattern(patternIndexcomb).Type == "Reducible Live" & ReducableLoadFactors.Reducable == 1)
                                {
                                    for (int si = number; si >= 0; si--)
                                    {
                                        if (Math.Round(StructuralModelAnalysisBridge.GetZ(ju + 1), Myglobals.RoundingL) >= StructuralModelAnalysisBridge.GetStoryLevel(si) & Math.Round(StructuralModelAnalysisBridge.GetZ(ju + 1), Myglobals.RoundingL) < StructuralModelAnalysisBridge.GetStoryLevel((si + 1)))
                                        {
                                            if (ReducableLoadFactors.AxialOnly == 1)
                                            {
                                                JR0[0, ju] = JR0[0, ju] + lcasefac[cj] * Globals.PNodeReactions[0, j4k, ju];
                                                JR0[1, ju] = JR0[1, ju] + lcasefac[cj] * Globals.PNodeReactions[1, j4k, ju];
                                                JR0[2, ju] = JR0[2, ju] + lcasefac[cj] * Globals.PNodeReactions[2, j4k, ju] * LoadsStoreAccess.ReducibleLoadFactors.Factor[number - si];
                                                JR0[3, ju] = JR0[3, ju] + lcasefac[cj] * Globals.PNodeReactions[3, j4k, ju];
                                                JR0[4, ju] = JR0[4, ju] + lcasefac[cj] * Globals.PNodeReactions[4, j4k, ju];
                                                JR0[5, ju] = JR0[5, ju] + lcasefac[cj] * Globals.PNodeReactions[5, j4k, ju];
                                            }
                                            else
                                            {
                                                for (int jur = 0; jur < 6; jur++)
                                                {
                                                    JR0[jur, ju] = JR0[jur, ju] + lcasefac[cj] * Globals.PNodeReactions[jur, j4k, ju] * LoadsStoreAccess.ReducibleLoadFactors.Factor[(number - si)];
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (int jur = 0; jur < 6; jur++)
                                    {
                                        JR0[jur, ju] = JR0[jur, ju] + lcasefac[cj] * Globals.PNodeReactions[jur, j4k, ju];
                                    }
                                }
                            }
                        }

                        // JR0 is passed to AnalysisModel.TcDesignReactions, together with the
                        // combination number and maxmin, before it is read below.
                        AnalysisModel.TcDesignReactions(SelectedLoadCompination + 1, maxmin, JR0);
                        // Combination self weight: each term adds its factor times the matching
                        // ForAxD column.
                        for (i = 1; i <= number; i++)
                        {
                            for (int cj = 1; cj <= lcase; cj++)
                            {
                                int caseIndex = lcase1[cj];

                                // lcase1 is 1-based here and indexes ForAxD directly, matching the
                                // resultColumn + 1 offset used in pattern mode.
                                ForAx[i] = ForAx[i] + lcasefac[cj] * ForAxD[i, caseIndex];
                            }
                        }
                    }

                    // Builds a top-based running sum of row 2 of JR0 divided by 1000. The top
                    // story adds its upper joint first, then each story adds its lower joint.
                    // Example with two stories: AxialForce[1] is the top joint, [2] adds the
                    // bottom of story 2, and [3] adds the bottom of story 1.
                    counter = 0;
                    for (int story = number; story >= 1; story--)
                    {
                        spanFrame = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[story, 1];

                        if (story == number)
                        {
                            firstJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(spanFrame) - 1;
                            area0 = JR0[2, firstJoint] / 1000;
                            counter = counter + 1;
                            AxialForce[counter] = AxialForce[(counter - 1)] + area0;
                        }

                        firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(spanFrame) - 1;
                        area0 = JR0[2, firstJoint] / 1000;
                        counter = counter + 1;
                        AxialForce[counter] = AxialForce[(counter - 1)] + area0;
                    }

                    // DN adds the story's full factored self weight (twice the half stored in
                    // ForAx) to the reaction sum at the story top. Example: AxialForce 200 and
                    // ForAx 5.76 give UP = 200 and DN = 211.52.
                    for (i = 1; i <= number; i++)
                    {
                        AxialForceUP[i] = AxialForce[i];
                        AxialForceDN[i] = AxialForce[i] + 2 * ForAx[i];
                    }
                }
                else
                {
                    // Pattern mode from frame results. Each UP or DN entry adds the scaled change
                    // from the story above, so with a factor of 1 the sum equals the current
                    // story's own value.
                    if (PatternOrCompination == 1)
                    {
                        double p30 = 0, p31 = 0, m20 = 0, m21 = 0, m30 = 0, m31 = 0;
                        double v20 = 0, v21 = 0, v30 = 0, v31 = 0, u20 = 0, u21 = 0, u30 = 0, u31 = 0;
                        FrameAnalysisResultsCache frVP1 = StructuralModelAnalysisBridge.FrameResults;
                        // A null results array leaves the matching shear or displacement arrays at
                        // zero.
                        bool hasV2 = frVP1 != null && frVP1.ResultValue2 != null;
                        bool hasV3 = frVP1 != null && frVP1.ResultValue4 != null;
                        bool hasU2 = frVP1 != null && frVP1.ResultValue8 != null;
                        bool hasU3 = frVP1 != null && frVP1.ResultValue9 != null;
                        // Pattern mode: the story loop runs top (i = 1) to bottom. The frame at
                        // the matching bottom-based index is read, and its results at the end
                        // stations are divided by 1000.
                        for (i = 1; i <= number; i++)
                        {
                            spanFrame = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[(number - i + 1), 1];
                            // Number of analysis stations on the frame; the station map picks the
                            // ones at the higher and lower ends.
                            int analysesSec = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(spanFrame);

                            double axFactor = 1;
                            double moFactor = 1;
                            // For a reducible live pattern, Factor[i - 1] scales the axial change
                            // per story, and also scales the moment and shear changes when
                            // AxialOnly is 0.
                            if (patternIndex > 0 && LoadsStoreAccess.EnsureLoadPattern(patternIndex).Type == "Reducible Live" & ReducableLoadFactors.Reducable == 1)
                            {
                                axFactor = LoadsStoreAccess.ReducibleLoadFactors.Factor[i - 1];
                                if (ReducableLoadFactors.AxialOnly == 0) moFactor = axFactor;
                            }

                            int stationHigher = FrameDesignAnalysisStationMap.StationAtHigherEnd(spanFrame, analysesSec);
                            int stationLower = FrameDesignAnalysisStationMap.StationAtLowerEnd(spanFrame, analysesSec);
                            double p1 = StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, resultColumn, stationHigher] / 1000;
                            double p0 = StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, resultColumn, stationLower] / 1000;

                            // Example: raw axial values of 100 and 250 at the tops of stories 1
                            // and 2, with factors 1.0 and 0.8, give 100 and then 100 + 150 × 0.8 =
                            // 220. p30 and p31 keep the raw values of the story above for the next
                            // difference.
                            AxialForceUP[i] = (p1 - p30) * axFactor + AxialForceUP[(i - 1)];
                            AxialForceDN[i] = (p0 - p31) * axFactor + AxialForceDN[(i - 1)];
                            p30 = p1;
                            p31 = p0;

                            double pp1 = StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, resultColumn, stationHigher] / 1000;
                            double pp0 = StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, resultColumn, stationLower] / 1000;

                            M3UP[i] = (pp1 - m30) * moFactor + M3UP[(i - 1)];
                            M3DN[i] = (pp0 - m31) * moFactor + M3DN[(i - 1)];
                            m30 = pp1;
                            m31 = pp0;

                            double ppp1 = StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, resultColumn, stationHigher] / 1000;
                            double ppp0 = StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, resultColumn, stationLower] / 1000;

                            M2UP[i] = (ppp1 - m20) * moFactor + M2UP[(i - 1)];
                            M2DN[i] = (ppp0 - m21) * moFactor + M2DN[(i - 1)];
                            m20 = ppp1;
                            m21 = ppp0;

                            if (hasV2)
                            {
                                double s1 = frVP1.ResultValue2[spanFrame, resultColumn, stationHigher] / 1000;
                                double s0 = frVP1.ResultValue2[spanFrame, resultColumn, stationLower] / 1000;
                                V2UP[i] = (s1 - v20) * moFactor + V2UP[(i - 1)];
                                V2DN[i] = (s0 - v21) * moFactor + V2DN[(i - 1)];
                                v20 = s1;
                                v21 = s0;
                            }
                            if (hasV3)
                            {
                                double s1 = frVP1.ResultValue4[spanFrame, resultColumn, stationHigher] / 1000;
                                double s0 = frVP1.ResultValue4[spanFrame, resultColumn, stationLower] / 1000;
                                V3UP[i] = (s1 - v30) * moFactor + V3UP[(i - 1)];
                                V3DN[i] = (s0 - v31) * moFactor + V3DN[(i - 1)];
                                v30 = s1;
                                v31 = s0;
                            }
                            if (hasU2)
                            {
                                // Displacement results are used without the division by 1000.
                                double s1 = frVP1.ResultValue8[spanFrame, resultColumn, stationHigher];
                                double s0 = frVP1.ResultValue8[spanFrame, resultColumn, stationLower];
                                U2UP[i] = (s1 - u20) * moFactor + U2UP[(i - 1)];
                                U2DN[i] = (s0 - u21) * moFactor + U2DN[(i - 1)];
                                u20 = s1;
                                u21 = s0;
                            }
                            if (hasU3)
                            {
                                double s1 = frVP1.ResultValue9[spanFrame, resultColumn, stationHigher];
                                double s0 = frVP1.ResultValue9[spanFrame, resultColumn, stationLower];
                                U3UP[i] = (s1 - u30) * moFactor + U3UP[(i - 1)];
                                U3DN[i] = (s0 - u31) * moFactor + U3DN[(i - 1)];
                                u30 = s1;
                                u31 = s0;
                            }

                            // The story axial force is the mean of its two ends.
                            AxialForce[i] = (AxialForceUP[i] + AxialForceDN[i]) / 2;

                        }

                        // The extra slot number + 1 repeats the force at the lower end of the
                        // bottom story.
                        AxialForce[number + 1] = AxialForceDN[number];
                    }
                    else
                    {
                        // Same term collection as the joint-reaction branch: the case position
                        // after skipping Type 1 cases, and the scale factor for each matching row.
                        int lcase = 0;
                        int[] lcase1 = new int[40];
                        double[] lcasefac = new double[40];

                        int rowCount = LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).NumberRow;
                        for (int row = 1; row <= rowCount; row++)
                        {
                            int type0 = 0;
                            for (int ccase = 1; ccase <= LoadsCase.Number; ccase++)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(ccase).Type == 1)
                                    type0 = type0 + 1;

                                if (LoadsStoreAccess.EnsureLoadCase(ccase).Name == LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).LoadName[row])
                                {
                                    lcase = lcase + 1;
                                    lcase1[lcase] = ccase - type0;
                                    lcasefac[lcase] = LoadsStoreAccess.EnsureLoadCombination((SelectedLoadCompination + 1)).ScaleFactor[row];
                                    if (LoadsStoreAccess.EnsureLoadCase(ccase).Type == 2 & maxmin == 1) lcasefac[lcase] = lcasefac[lcase] * (-1);
                                }
                            }

                        }
                        FrameAnalysisResultsCache frVP = StructuralModelAnalysisBridge.FrameResults;
                        bool hasV2 = frVP != null && frVP.ResultValue2 != null;
                        bool hasV3 = frVP != null && frVP.ResultValue4 != null;
                        bool hasU2 = frVP != null && frVP.ResultValue8 != null;
                        bool hasU3 = frVP != null && frVP.ResultValue9 != null;
                        // Each term adds into the shared arrays, which start at zero because
                        // CalculateLoads allocates them fresh. The running-sum state and the
                        // per-term arrays are reset for every term.
                        for (int j = 1; j <= lcase; j++)
                        {
                            int j4k = lcase1[j] - 1;
                            double p30 = 0, p31 = 0, m20 = 0, m21 = 0, m30 = 0, m31 = 0;
                            double v20 = 0, v21 = 0, v30 = 0, v31 = 0, u20 = 0, u21 = 0, u30 = 0, u31 = 0;
                            double[] PForceUP = new double[(number + 1)];
                            double[] PForceDN = new double[(number + 1)];
                            double[] M3ForceUP = new double[(number + 1)];
                            double[] M3ForceDN = new double[(number + 1)];
                            double[] M2ForceUP = new double[(number + 1)];
                            double[] M2ForceDN = new double[(number + 1)];
                            double[] V2ForceUP = new double[(number + 1)];
                            double[] V2ForceDN = new double[(number + 1)];
                            double[] V3ForceUP = new double[(number + 1)];
                            double[] V3ForceDN = new double[(number + 1)];
                            double[] U2ForceUP = new double[(number + 1)];
                            double[] U2ForceDN = new double[(number + 1)];
                            double[] U3ForceUP = new double[(number + 1)];
                            double[] U3ForceDN = new double[(number + 1)];

                            for (i = 1; i <= number; i++)
                            {
                                spanFrame = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[(number - i + 1), 1];
                                int analysesSec = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(spanFrame);
                                int stationHigher = FrameDesignAnalysisStationMap.StationAtHigherEnd(spanFrame, analysesSec);
                                int stationLower = FrameDesignAnalysisStationMap.StationAtLowerEnd(spanFrame, analysesSec);

                                // The term's pattern is looked up again for every story, although
                                // the result depends only on the term.
                                int patternIndexc = 0;
                                for (int pi = 1; pi <= Loads.Number; pi++)
                                {
                                    if (LoadsStoreAccess.EnsureLoadCase(j4k + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(pi).Name)
                                    {
                                        patternIndexc = pi;
                                        break;
                                    }
                                }

                                // Reducible terms keep their own running sums (PForceUP and its
                                // peers), so the story factors apply to each term's change between
                                // stories before that sum is added into the totals. Other terms
                                // add their factored end values directly.
                                if (patternIndexc > 0 && LoadsStoreAccess.EnsureLoadPattern(patternIndexc).Type == "Reducible Live" & ReducableLoadFactors.Reducable == 1)
                                {
                                    double axFactor = 1;
                                    double moFactor = 1;
                                    axFactor = LoadsStoreAccess.ReducibleLoadFactors.Factor[i - 1];
                                    if (ReducableLoadFactors.AxialOnly == 0) moFactor = axFactor;
                                    double p1 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, j4k, stationHigher] / 1000);
                                    double p0 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, j4k, stationLower] / 1000);
                                    PForceUP[i] = (p1 - p30) * axFactor + PForceUP[(i - 1)];
                                    PForceDN[i] = (p0 - p31) * axFactor + PForceDN[(i - 1)];
                                    p30 = p1;
                                    p31 = p0;
                                    AxialForceUP[i] = AxialForceUP[i] + PForceUP[i];
                                    AxialForceDN[i] = AxialForceDN[i] + PForceDN[i];

                                    double pp1 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, j4k, stationHigher] / 1000);
                                    double pp0 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, j4k, stationLower] / 1000);
                                    M3ForceUP[i] = (pp1 - m30) * moFactor + M3ForceUP[(i - 1)];
                                    M3ForceDN[i] = (pp0 - m31) * moFactor + M3ForceDN[(i - 1)];
                                    m30 = pp1;
                                    m31 = pp0;
                                    M3UP[i] = M3UP[i] + M3ForceUP[i];
                                    M3DN[i] = M3DN[i] + M3ForceDN[i];

                                    double ppp1 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, j4k, stationHigher] / 1000);
                                    double ppp0 = (lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, j4k, stationLower] / 1000);
                                    M2ForceUP[i] = (ppp1 - m20) * moFactor + M2ForceUP[(i - 1)];
                                    M2ForceDN[i] = (ppp0 - m21) * moFactor + M2ForceDN[(i - 1)];
                                    m20 = ppp1;
                                    m21 = ppp0;
                                    M2UP[i] = M2UP[i] + M2ForceUP[i];
                                    M2DN[i] = M2DN[i] + M2ForceDN[i];

                                    if (hasV2)
                                    {
                                        double s1 = (lcasefac[j] * frVP.ResultValue2[spanFrame, j4k, stationHigher] / 1000);
                                        double s0 = (lcasefac[j] * frVP.ResultValue2[spanFrame, j4k, stationLower] / 1000);
                                        V2ForceUP[i] = (s1 - v20) * moFactor + V2ForceUP[(i - 1)];
                                        V2ForceDN[i] = (s0 - v21) * moFactor + V2ForceDN[(i - 1)];
                                        v20 = s1;
                                        v21 = s0;
                                        V2UP[i] = V2UP[i] + V2ForceUP[i];
                                        V2DN[i] = V2DN[i] + V2ForceDN[i];
                                    }
                                    if (hasV3)
                                    {
                                        double s1 = (lcasefac[j] * frVP.ResultValue4[spanFrame, j4k, stationHigher] / 1000);
                                        double s0 = (lcasefac[j] * frVP.ResultValue4[spanFrame, j4k, stationLower] / 1000);
                                        V3ForceUP[i] = (s1 - v30) * moFactor + V3ForceUP[(i - 1)];
                                        V3ForceDN[i] = (s0 - v31) * moFactor + V3ForceDN[(i - 1)];
                                        v30 = s1;
                                        v31 = s0;
                                        V3UP[i] = V3UP[i] + V3ForceUP[i];
                                        V3DN[i] = V3DN[i] + V3ForceDN[i];
                                    }
                                    if (hasU2)
                                    {
                                        double s1 = (lcasefac[j] * frVP.ResultValue8[spanFrame, j4k, stationHigher]);
                                        double s0 = (lcasefac[j] * frVP.ResultValue8[spanFrame, j4k, stationLower]);
                                        U2ForceUP[i] = (s1 - u20) * moFactor + U2ForceUP[(i - 1)];
                                        U2ForceDN[i] = (s0 - u21) * moFactor + U2ForceDN[(i - 1)];
                                        u20 = s1;
                                        u21 = s0;
                                        U2UP[i] = U2UP[i] + U2ForceUP[i];
                                        U2DN[i] = U2DN[i] + U2ForceDN[i];
                                    }
                                    if (hasU3)
                                    {
                                        double s1 = (lcasefac[j] * frVP.ResultValue9[spanFrame, j4k, stationHigher]);
                                        double s0 = (lcasefac[j] * frVP.ResultValue9[spanFrame, j4k, stationLower]);
                                        U3ForceUP[i] = (s1 - u30) * moFactor + U3ForceUP[(i - 1)];
                                        U3ForceDN[i] = (s0 - u31) * moFactor + U3ForceDN[(i - 1)];
                                        u30 = s1;
                                        u31 = s0;
                                        U3UP[i] = U3UP[i] + U3ForceUP[i];
                                        U3DN[i] = U3DN[i] + U3ForceDN[i];
                                    }
                                }
                                else
                                {
                                    AxialForceUP[i] = AxialForceUP[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, j4k, stationHigher] / 1000;
                                    AxialForceDN[i] = AxialForceDN[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[spanFrame, j4k, stationLower] / 1000;
                                    M3UP[i] = M3UP[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, j4k, stationHigher] / 1000;
                                    M3DN[i] = M3DN[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[spanFrame, j4k, stationLower] / 1000;
                                    M2UP[i] = M2UP[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, j4k, stationHigher] / 1000;
                                    M2DN[i] = M2DN[i] + lcasefac[j] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[spanFrame, j4k, stationLower] / 1000;

                                    if (hasV2)
                                    {
                                        V2UP[i] = V2UP[i] + lcasefac[j] * frVP.ResultValue2[spanFrame, j4k, stationHigher] / 1000;
                                        V2DN[i] = V2DN[i] + lcasefac[j] * frVP.ResultValue2[spanFrame, j4k, stationLower] / 1000;
                                    }
                                    if (hasV3)
                                    {
                                        V3UP[i] = V3UP[i] + lcasefac[j] * frVP.ResultValue4[spanFrame, j4k, stationHigher] / 1000;
                                        V3DN[i] = V3DN[i] + lcasefac[j] * frVP.ResultValue4[spanFrame, j4k, stationLower] / 1000;
                                    }
                                    if (hasU2)
                                    {
                                        U2UP[i] = U2UP[i] + lcasefac[j] * frVP.ResultValue8[spanFrame, j4k, stationHigher];
                                        U2DN[i] = U2DN[i] + lcasefac[j] * frVP.ResultValue8[spanFrame, j4k, stationLower];
                                    }
                                    if (hasU3)
                                    {
                                        U3UP[i] = U3UP[i] + lcasefac[j] * frVP.ResultValue9[spanFrame, j4k, stationHigher];
                                        U3DN[i] = U3DN[i] + lcasefac[j] * frVP.ResultValue9[spanFrame, j4k, stationLower];
                                    }

                                }

                                // Recomputed after each term, so after the last term it is the
                                // mean of the combined end forces.
                                AxialForce[i] = (AxialForceUP[i] + AxialForceDN[i]) / 2;

                            }

                        }

                        // When AnalysisModel reports this combination as solved, values from
                        // TcDesignValue (looked up with maxmin and the result name) replace the
                        // summed ones for every story.
                        if (AnalysisModel.TcDesignSolved(SelectedLoadCompination + 1))
                        {
                            int combDispI = SelectedLoadCompination + 1;
                            for (int zi = 1; zi <= number; zi++)
                            {
                                spanFrame = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[(number - zi + 1), 1];
                                int analysesSec = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(spanFrame);
                                int stationHigher = FrameDesignAnalysisStationMap.StationAtHigherEnd(spanFrame, analysesSec);
                                int stationLower = FrameDesignAnalysisStationMap.StationAtLowerEnd(spanFrame, analysesSec);
                                AxialForceUP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue1", spanFrame, stationHigher) / 1000;
                                AxialForceDN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue1", spanFrame, stationLower) / 1000;
                                M3UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue3", spanFrame, stationHigher) / 1000;
                                M3DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue3", spanFrame, stationLower) / 1000;
                                M2UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue5", spanFrame, stationHigher) / 1000;
                                M2DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue5", spanFrame, stationLower) / 1000;
                                if (hasV2)
                                {
                                    V2UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue2", spanFrame, stationHigher) / 1000;
                                    V2DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue2", spanFrame, stationLower) / 1000;
                                }
                                if (hasV3)
                                {
                                    V3UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue4", spanFrame, stationHigher) / 1000;
                                    V3DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue4", spanFrame, stationLower) / 1000;
                                }
                                if (hasU2)
                                {
                                    U2UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue8", spanFrame, stationHigher);
                                    U2DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue8", spanFrame, stationLower);
                                }
                                if (hasU3)
                                {
                                    U3UP[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue9", spanFrame, stationHigher);
                                    U3DN[zi] = AnalysisModel.TcDesignValue(combDispI, maxmin, "F:ResultValue9", spanFrame, stationLower);
                                }
                                AxialForce[zi] = (AxialForceUP[zi] + AxialForceDN[zi]) / 2;
                            }
                        }

                        // Slot number + 1 again takes the lower-end force of the bottom story,
                        // whichever source filled it.
                        AxialForce[number + 1] = AxialForceDN[number];
                    }
                }
            }
        }

        /// <summary>
        /// Designs story i (counted from the top) with the given bar sizes and section sizes in
        /// mm. It stores the chosen amount, spacing, count, diameter, ratio and bar layout. A
        /// failed design leaves BarsAmount at -1 in ReinforcementAmount[i].
        /// </summary>
        public void CalculateReinforcement(int i, int BarDR, int BarDRCorner, double WidthRec, double HeightRec)
        {
            // Story i counts from the top and SpanSec from the bottom, hence spanIndex = number -
            // i + 1.
            int number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;
            int spanIndex = number - i + 1;
            int theSection = SpanSec[spanIndex];

            // Makes sure the per-story bar arrays have a row for every story before the design
            // runs, since with a designer present they are rebound to its arrays.
            EnsureSectionBarCapacity(number, 4);
            ResolveStorySteel(i, theSection, BarDR, BarDRCorner, WidthRec, HeightRec);

            // A failed design can leave BarsNumber at 0 or below. It is stored as 0, so no bars
            // are copied, while the amount keeps -1. Both bar array sets are grown to the final
            // count before copying.
            int bars = BarsNumber > 0 ? BarsNumber : 0;
            EnsureSectionBarCapacity(number, bars);
            EnsureBarGetCapacity(bars);

            ReinforcementAmount[i] = BarsAmount;
            ReinforcementDistance[i] = BarsDistance;
            ReinforcementNumber[i] = bars;
            ReinforcementDiameter[i] = BarDR;
            ReinforcementRatio[i] = BarsRatio;

            // Copies bars 1..bars from the working layout into row i; slot 0 is unused on both
            // sides.
            for (int k = 1; k <= bars; k++)
            {
                BarXR[i, k] = BarXRget[k];
                BarYR[i, k] = BarYRget[k];
                BarDiR[i, k] = BarDiRget[k];
                BarMaterial[i, k] = BarMaterialget[k];
                BarED[i, k] = BarEDget[k];
            }
        }

        /// <summary>
        /// Collects the end forces of every selected design combination so that each story is designed
        /// for the governing one; shears are replaced by their envelope over all combinations.
        /// </summary>
        public void CaptureDesignEnvelope()
        {
            // Cleared first, so that any early return leaves ResolveStorySteel on the
            // single-combination path.
            DesignAllCombinations = false;
            _envCount = 0;
            // An envelope is built only in combination mode with at least one combination defined.
            if (PatternOrCompination != 2 || LoadsCombination.Number < 1) return;

            int[] combinations = FrameConcreteDesignModel.SelectedDesignCombinationIndices();
            int combinationCount = combinations.Length;
            if (combinationCount < 1) return;

            int savedCombination = SelectedLoadCompination;
            int savedMode = PatternOrCompination;

            // A first run with the current selection fixes the array size used for every envelope
            // row.
            CalculateLoads();
            int size = AxialForceUP == null ? 0 : AxialForceUP.Length;
            // Fewer than two slots means there is no story to store.
            if (size < 2) return;

            _envPUp = new double[combinationCount, size];
            _envPDn = new double[combinationCount, size];
            _envM2Up = new double[combinationCount, size];
            _envM2Dn = new double[combinationCount, size];
            _envM3Up = new double[combinationCount, size];
            _envM3Dn = new double[combinationCount, size];
            double[] shear2 = new double[size];
            double[] shear3 = new double[size];

            // Each selected combination is loaded in turn. Its axial forces and moments at both
            // ends are kept per story, and its largest absolute shear feeds the envelope.
            for (int c = 0; c < combinationCount; c++)
            {
                SelectedLoadCompination = combinations[c];
                PatternOrCompination = 2;
                CalculateLoads();

                for (int s = 0; s < size; s++)
                {
                    if (AxialForceUP != null && s < AxialForceUP.Length) _envPUp[c, s] = AxialForceUP[s];
                    if (AxialForceDN != null && s < AxialForceDN.Length) _envPDn[c, s] = AxialForceDN[s];
                    if (M2UP != null && s < M2UP.Length) _envM2Up[c, s] = M2UP[s];
                    if (M2DN != null && s < M2DN.Length) _envM2Dn[c, s] = M2DN[s];
                    if (M3UP != null && s < M3UP.Length) _envM3Up[c, s] = M3UP[s];
                    if (M3DN != null && s < M3DN.Length) _envM3Dn[c, s] = M3DN[s];

                    // Example: V2 values of -40 and 35 in one combination and 20 and 55 in another
                    // give 55 for that story.
                    double v2 = 0;
                    double v3 = 0;
                    if (V2UP != null && s < V2UP.Length) v2 = Math.Max(v2, Math.Abs(V2UP[s]));
                    if (V2DN != null && s < V2DN.Length) v2 = Math.Max(v2, Math.Abs(V2DN[s]));
                    if (V3UP != null && s < V3UP.Length) v3 = Math.Max(v3, Math.Abs(V3UP[s]));
                    if (V3DN != null && s < V3DN.Length) v3 = Math.Max(v3, Math.Abs(V3DN[s]));
                    if (v2 > shear2[s]) shear2[s] = v2;
                    if (v3 > shear3[s]) shear3[s] = v3;
                }
            }

            // Restores the caller's selection and reloads it, so the public arrays describe that
            // combination again.
            SelectedLoadCompination = savedCombination;
            PatternOrCompination = savedMode;
            CalculateLoads();

            // Both ends of each story then carry the envelope shear, which GoverningShearKn later
            // reads for tie spacing.
            if (V2UP == null || V2UP.Length < size) V2UP = new double[size];
            if (V2DN == null || V2DN.Length < size) V2DN = new double[size];
            if (V3UP == null || V3UP.Length < size) V3UP = new double[size];
            if (V3DN == null || V3DN.Length < size) V3DN = new double[size];
            for (int s = 0; s < size; s++)
            {
                V2UP[s] = shear2[s];
                V2DN[s] = shear2[s];
                V3UP[s] = shear3[s];
                V3DN[s] = shear3[s];
            }

            // Set only after every row is filled; each early return above leaves it false.
            _envCount = combinationCount;
            DesignAllCombinations = true;
        }

        private void ResolveStorySteel(int i, int theSection, int barDr, int barCorner, double widthRec, double heightRec)
        {
            // best keeps the layout with the most steel among all ends checked. The first end that
            // fails stops the search and leaves BarsAmount at -1 without restoring anything.
            BarLayoutSnap best = null;

            // Envelope path, taken only when the story index fits inside the stored rows.
            if (DesignAllCombinations && _envCount > 0 && _envPUp != null && i < _envPUp.GetLength(1))
            {
                for (int c = 0; c < _envCount; c++)
                {
                    // In joint-reaction mode only the lower-end axial force is designed, with zero
                    // moments.
                    if (Myglobals.AutoreleasecolumnsZ == 1)
                    {
                        if (!ConsiderEnd(i, theSection, _envPDn[c, i], 0, 0, barDr, barCorner, widthRec, heightRec, ref best)) return;
                    }
                    else
                    {
                        if (!ConsiderEnd(i, theSection, _envPUp[c, i], _envM2Up[c, i], _envM3Up[c, i], barDr, barCorner, widthRec, heightRec, ref best)) return;
                        if (!ConsiderEnd(i, theSection, _envPDn[c, i], _envM2Dn[c, i], _envM3Dn[c, i], barDr, barCorner, widthRec, heightRec, ref best)) return;
                    }
                }
                RestoreLayout(best);
            }
            else if (Myglobals.AutoreleasecolumnsZ == 1)
            {
                // Missing arrays or out-of-range indexes give 0 instead of throwing.
                double pDn = AxialForceDN != null && i < AxialForceDN.Length ? AxialForceDN[i] : 0;
                if (!ConsiderEnd(i, theSection, pDn, 0, 0, barDr, barCorner, widthRec, heightRec, ref best)) return;
                RestoreLayout(best);
            }
            else
            {
                // Both ends are designed, and the heavier of the two layouts is kept.
                double pUp = AxialForceUP != null && i < AxialForceUP.Length ? AxialForceUP[i] : 0;
                double pDn = AxialForceDN != null && i < AxialForceDN.Length ? AxialForceDN[i] : 0;
                double m2Up = M2UP != null && i < M2UP.Length ? M2UP[i] : 0;
                double m2Dn = M2DN != null && i < M2DN.Length ? M2DN[i] : 0;
                double m3Up = M3UP != null && i < M3UP.Length ? M3UP[i] : 0;
                double m3Dn = M3DN != null && i < M3DN.Length ? M3DN[i] : 0;
                if (!ConsiderEnd(i, theSection, pUp, m2Up, m3Up, barDr, barCorner, widthRec, heightRec, ref best)) return;
                if (!ConsiderEnd(i, theSection, pDn, m2Dn, m3Dn, barDr, barCorner, widthRec, heightRec, ref best)) return;
                RestoreLayout(best);
            }
        }

        /// <summary>
        /// Runs one design for the given end and records its layout in best when it needs more than
        /// 1e-6 more steel than the current best, so among equal amounts the first one stays.
        /// </summary>
        private bool ConsiderEnd(int i, int theSection, double p, double m2, double m3, int barDr, int barCorner, double widthRec, double heightRec, ref BarLayoutSnap best)
        {
            FindReinforcement(i, theSection, p, m2, m3, barDr, barCorner, widthRec, heightRec);
            // Zero or negative steel counts as failure, and BarsAmount is normalised to -1 for the
            // callers.
            if (BarsAmount <= 0)
            {
                BarsAmount = -1;
                return false;
            }

            if (best == null || BarsAmount > best.Amount + 1e-6)
                best = BarLayoutSnap.Take(BarsAmount, BarsDistance, BarsRatio, BarsNumber, BarXRget, BarYRget, BarDiRget, BarMaterialget, BarEDget);
            return true;
        }

        /// <summary>
        /// Puts a kept snapshot back into the working fields; BarXRget and its peers then refer to
        /// the snapshot's copies.
        /// </summary>
        private void RestoreLayout(BarLayoutSnap best)
        {
            if (best == null)
            {
                BarsAmount = -1;
                return;
            }

            BarsAmount = best.Amount;
            BarsDistance = best.Distance;
            BarsRatio = best.Ratio;
            BarsNumber = best.Number;
            BarXRget = best.X;
            BarYRget = best.Y;
            BarDiRget = best.Di;
            BarMaterialget = best.Material;
            BarEDget = best.Ed;
        }

        /// <summary>Applies minimum eccentricity moments and, for slender stories, the moment magnifier.</summary>
        private void ApplyColumnSlenderness(int story, ref double p, ref double m2, ref double m3, double widthMm, double heightMm, double ke)
        {
            // Each moment is raised to at least |P| × (15.2 + 0.03 × side in mm) / 1000, with M2
            // using the height and M3 the width. Example: P = 1000 and a height of 400 give 27.2.
            double axial = Math.Abs(p);
            m2 = RaiseToMinimum(m2, axial * (15.2 + 0.03 * heightMm) / 1000);
            m3 = RaiseToMinimum(m3, axial * (15.2 + 0.03 * widthMm) / 1000);

            // A non-positive effective length factor is treated as 1.
            double k = ke > 0 ? ke : 1;
            int number;
            // If the column element cannot be read, the method stops with only the minimum moments
            // applied.
            try
            {
                number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;
            }
            catch
            {
                return;
            }

            // story counts from the top while SpanLength counts from the bottom and holds metres.
            int spanIndex = number - story + 1;
            double length = SpanLength != null && spanIndex >= 0 && spanIndex < SpanLength.Length ? SpanLength[spanIndex] : 0;
            double minSide = Math.Min(widthMm, heightMm);
            if (length <= 0 || minSide <= 0) return;

            // Magnification applies only when k × L / r exceeds 22, with r taken as a quarter of
            // the smaller side. Example: a 400 mm side, a 3 m story and k = 1 give 3000 / 100 =
            // 30, so it applies.
            double radius = 0.25 * minSide;
            double lengthMm = length * 1000;
            if (k * lengthMm / radius <= 22) return;

            double fc = SectionFcMPa(spanIndex);
            double maxSide = Math.Max(widthMm, heightMm);
            // Stiffness uses the larger side times the cube of the smaller side over 12 (mm^4),
            // with 0.25 × Ec and Ec = 4700 √fc in MPa.
            double inertia = maxSide * minSide * minSide * minSide / 12;
            double ec = 4700 * Math.Sqrt(fc);
            double ei = 0.25 * ec * inertia;
            // Pc = π² EI / (kL)² in N, divided by 1000 to give kN. Example: fc 25, a 400 × 400
            // section and kL = 3000 mm give EI ≈ 1.25e13 and Pc ≈ 13,740 kN.
            double pc = Math.PI * Math.PI * ei / (k * lengthMm * k * lengthMm) / 1000;
            if (pc <= 0) return;

            // Magnifier = 1 / (1 - |P| / (0.75 Pc)), capped at 3 (also when the denominator is
            // 0.15 or less) and floored at 1. Example: P = 1000 with Pc = 13,740 gives about 1.11.
            double denominator = 1 - axial / (0.75 * pc);
            double magnifier = denominator <= 0.15 ? 3 : 1 / denominator;
            if (magnifier < 1) magnifier = 1;
            if (magnifier > 3) magnifier = 3;
            m2 = m2 * magnifier;
            m3 = m3 * magnifier;
        }

        /// <summary>
        /// Keeps the moment's sign and only raises its size; a non-positive minimum leaves the
        /// moment unchanged.
        /// </summary>
        private static double RaiseToMinimum(double moment, double minimum)
        {
            if (minimum <= 0 || Math.Abs(moment) >= minimum) return moment;
            return moment < 0 ? -minimum : minimum;
        }

        /// <summary>
        /// Falls back to 25 MPa when the section or material is missing, has no positive fc, or the
        /// lookup throws.
        /// </summary>
        private double SectionFcMPa(int spanIndex)
        {
            double fc = 25;
            try
            {
                int sectionNo = SpanSec != null && spanIndex >= 0 && spanIndex < SpanSec.Length ? SpanSec[spanIndex] : 0;
                int materialNo = 0;
                if (SectionStoreAccess.TryGetSection(sectionNo, out var section) && section != null) materialNo = section.Material;
                if (MaterialStoreAccess.TryGetMaterial(materialNo, out var material) && material != null && material.fc > 0) fc = material.fc;
            }
            catch
            {
            }
            if (fc <= 0) fc = 25;
            return fc;
        }

        /// <summary>
        /// Largest absolute shear over both directions and both ends of the top-based story; after
        /// CaptureDesignEnvelope these are envelope values.
        /// </summary>
        private double GoverningShearKn(int story)
        {
            double shear = 0;
            if (V2UP != null && story < V2UP.Length) shear = Math.Max(shear, Math.Abs(V2UP[story]));
            if (V2DN != null && story < V2DN.Length) shear = Math.Max(shear, Math.Abs(V2DN[story]));
            if (V3UP != null && story < V3UP.Length) shear = Math.Max(shear, Math.Abs(V3UP[story]));
            if (V3DN != null && story < V3DN.Length) shear = Math.Max(shear, Math.Abs(V3DN[story]));
            return shear;
        }

        /// <summary>
        /// Returns 0, meaning no shear limit on tie spacing, when there is no shear, no tie size or
        /// no section size.
        /// </summary>
        private double TieSpacingForShearM(int story, double widthM, double heightM, double tieMm, int spanIndex)
        {
            double shear = GoverningShearKn(story);
            if (shear <= 0 || tieMm <= 0) return 0;

            double minSide = Math.Min(widthM, heightM) * 1000;
            double maxSide = Math.Max(widthM, heightM) * 1000;
            if (minSide <= 0 || maxSide <= 0) return 0;

            // Effective depth is the larger side less 40 mm and the tie, but not below 0.8 of that
            // side. Example: a 500 mm side with a 10 mm tie gives 450, which is above 400.
            double depth = maxSide - 40 - tieMm;
            if (depth < 0.8 * maxSide) depth = 0.8 * maxSide;
            double fc = SectionFcMPa(spanIndex);
            // fy stays 420 unless the material numbered by the section's RebarMaterial2 has a
            // yield above 1.
            double fy = 420;
            try
            {
                int sectionNo = SpanSec != null && spanIndex >= 0 && spanIndex < SpanSec.Length ? SpanSec[spanIndex] : 0;
                int materialNo = 0;
                if (SectionStoreAccess.TryGetSection(sectionNo, out var section) && section != null) materialNo = section.RebarMaterial2;
                if (MaterialStoreAccess.TryGetMaterial(materialNo, out var material) && material != null && material.MinYeildFy > 1) fy = material.MinYeildFy;
            }
            catch
            {
            }
            // Passes the shear, the smaller side and effective depth in mm, and the strengths to
            // ColumnInteractionLawSource.TieSpacingM; the spacing it returns is in metres.
            return ColumnInteractionLawSource.TieSpacingM(shear, minSide, depth, fc, fy, tieMm, 2);
        }

        /// <summary>
        /// Feeds one section, force set and bar size into the static FrameConcreteDesignModel or
        /// ColumnCircularDesign, then reads back area, spacing, count and layout. Inputs are static
        /// fields set here just before the design call, and outputs are read back from the same
        /// class.
        /// </summary>
        public void FindReinforcement(int i, int theSection, double P, double M20, double M30, int BarDR, int BarDRCorner, double WidthRec, double HeightRec)
        {
            int NMaterials;
            int ConcretMaterial;
            int BarMaterial;

            // The spacing limit is truncated to an int, and WithtPhi is set to 1 on every call.
            FrameConcreteDesignModel.BarMaxDis = (int)Globals.MaximumSpacingOfReinforcing;
            FrameConcreteDesignModel.WithtPhi = 1;

            NMaterials = Material.Number;
            int[] steelMaterialNumbers = new int[NMaterials + 1];

            int j = 0;

            double Cv;

            int TIEDR;

            // steelMaterialNumbers[n] is the material number of the n-th material with MType 0. The section's rebar
            // indices count within that list, and an index of 0 gives steelMaterialNumbers[0] = 0.
            for (int k = 1; k <= NMaterials; k++)
            {
                if (MaterialStoreAccess.EnsureMaterial(k).MType == 0)
                {
                    j = j + 1;
                    steelMaterialNumbers[j] = k;
                }
            }

            // The tie size is the larger of the section's confinement bar and the tie AmsDraw
            // pairs with the main bar.
            TIEDR = SectionStoreAccess.TryGetSection(theSection, out var _s2) && _s2 != null ? _s2.ConfinementBarSize : 0;

            if ((int)AmsDraw.GetTieDiameter(BarDR) > TIEDR) TIEDR = (int)AmsDraw.GetTieDiameter(BarDR);

            // A missing section gives zero cover, concrete material 0 and rebar index 0.
            Cv = SectionStoreAccess.TryGetSection(theSection, out var _s3) && _s3 != null ? _s3.ClearCover : 0;

            ConcretMaterial = SectionStoreAccess.TryGetSection(theSection, out var _s4) && _s4 != null ? _s4.Material : 0;

            // RebarMaterial1 and RebarMaterial2 are both mapped through the steel list built
            // above.
            BarMaterial = steelMaterialNumbers[SectionStoreAccess.TryGetSection(theSection, out var _s5) && _s5 != null ? _s5.RebarMaterial1 : 0];
            int BarMaterial2 = steelMaterialNumbers[SectionStoreAccess.TryGetSection(theSection, out var _s6) && _s6 != null ? _s6.RebarMaterial2 : 0];

            FrameConcreteDesignModel.TIEDR = TIEDR;

            FrameConcreteDesignModel.BarDR = BarDR;
            FrameConcreteDesignModel.BarDRCorner = BarDRCorner;
            FrameConcreteDesignModel.WidthRec = WidthRec;
            FrameConcreteDesignModel.HeightRec = HeightRec;

            // Corners of the rectangle around its centre, clockwise from top-left: (-W/2, H/2),
            // (W/2, H/2), (W/2, -H/2), (-W/2, -H/2). Each corner gets the clear cover.
            FrameConcreteDesignModel.EDX1R[1] = -WidthRec / 2;
            FrameConcreteDesignModel.EDY1R[1] = HeightRec / 2;
            FrameConcreteDesignModel.EDX1R[2] = WidthRec / 2;
            FrameConcreteDesignModel.EDY1R[2] = HeightRec / 2;
            FrameConcreteDesignModel.EDX1R[3] = WidthRec / 2;
            FrameConcreteDesignModel.EDY1R[3] = -HeightRec / 2;
            FrameConcreteDesignModel.EDX1R[4] = -WidthRec / 2;
            FrameConcreteDesignModel.EDY1R[4] = -HeightRec / 2;

            for (j = 1; j <= 4; j++) FrameConcreteDesignModel.EDCoverR[j] = Cv;
            FrameConcreteDesignModel.SteelMaterialID = BarMaterial;
            FrameConcreteDesignModel.SteelMaterial2ID = BarMaterial2;
            FrameConcreteDesignModel.ConcreteMaterial = ConcretMaterial;

            // The element's Locationd is passed to the model and is also the second index into
            // Globals.Ke.
            int Location = ((MainForm)F).AamoodElement[selectedAamood].Locationd;
            FrameConcreteDesignModel.Location = Location;

            int gridNo;
            int NumberOfGrids;
            gridNo = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;

            // Example with 5 stories: story 1 gives 5 (row 0), story 2 gives 4 (row 1), and every
            // other story uses row 2.
            NumberOfGrids = gridNo - i + 1;

            // Effective length factor Ke[story position, location]: 0 = top story, 1 = story below it, 2 = others.
            int keIboundary = 2;
            if (NumberOfGrids == gridNo - 1) keIboundary = 1;
            if (NumberOfGrids == gridNo) keIboundary = 0;
            // Any out-of-range index or exception keeps Ke at 1.0.
            double keIValue = 1.0;
            try
            {
                if (keIboundary >= 0 && Location >= 0
                    && keIboundary < Globals.Ke.GetLength(0)
                    && Location < Globals.Ke.GetLength(1))
                {
                    keIValue = Globals.Ke[keIboundary, Location];
                }
            }
            catch
            {
                keIValue = 1.0;
            }
            FrameConcreteDesignModel.Ke = keIValue;

            // ApplyColumnSlenderness changes only the moments; the axial force passes through as
            // given.
            double SRow0 = P;
            double M2Row0 = M20;
            double M3Row0 = M30;
            ApplyColumnSlenderness(i, ref SRow0, ref M2Row0, ref M3Row0, WidthRec, HeightRec, keIValue);
            FrameConcreteDesignModel.P = SRow0;
            FrameConcreteDesignModel.M20 = M2Row0;
            FrameConcreteDesignModel.M30 = M3Row0;

            // Circular sections use the larger of width and height as the diameter, and their
            // steel ratio is taken over π d² / 4; a negative amount gives a ratio of 0.
            if (ColumnCircularDesign.IsCircularSection(theSection))
            {
                double diameter = WidthRec;
                if (HeightRec > diameter) diameter = HeightRec;
                ColumnCircularDesign.FindReinforcement(
                    diameter, Cv, BarDR, TIEDR, ConcretMaterial, BarMaterial,
                    SRow0, M2Row0, M3Row0, keIValue);
                BarsDistance = FrameConcreteDesignModel.BarsDistance;
                BarsAmount = FrameConcreteDesignModel.ReinforcementAmount;
                BarsNumber = FrameConcreteDesignModel.BarsNumberGet;
                double gross = Math.PI * diameter * diameter / 4.0;
                BarsRatio = BarsAmount < 0 ? 0 : BarsAmount / gross * 100;
            }
            else
            {
                // The rectangular ratio is area over width × height in percent. Example: 2400 mm²
                // in 400 × 400 gives 1.5.
                FrameConcreteDesignModel.FindReinforcement24();
                BarsDistance = FrameConcreteDesignModel.BarsDistance;
                BarsAmount = FrameConcreteDesignModel.ReinforcementAmount;
                BarsNumber = FrameConcreteDesignModel.BarsNumberGet;
                BarsRatio = BarsAmount / (WidthRec * HeightRec) * 100;
            }

            // Copy the bar layout chosen by the design model.
            BarXRget = FrameConcreteDesignModel.BarXRget;
            BarYRget = FrameConcreteDesignModel.BarYRget;
            BarDiRget = FrameConcreteDesignModel.BarDiRget;
            BarMaterialget = FrameConcreteDesignModel.BarMaterialget;
            BarEDget = FrameConcreteDesignModel.BarEDget;

            // Practical steel ratio limit (0 skips the check): a layout above it is rejected.
            if (PracticalRatioLimit > 0 && BarsAmount > 0)
            {
                // The limit is clamped into the [minimum, maximum] ratio when those are positive.
                // Example: a limit of 5 with a maximum ratio of 0.04 becomes 4, and a layout at
                // 4.2 percent is then rejected with -1.
                double limit = PracticalRatioLimit;
                double lower = Globals.MinimumRatioOfReinforcing * 100.0;
                double upper = Globals.MaximumRatioOfReinforcing * 100.0;
                if (lower > 0 && limit < lower) limit = lower;
                if (upper > 0 && limit > upper) limit = upper;
                if (BarsRatio > limit + 1e-9) BarsAmount = -1;
            }
        }

        /// <summary>
        /// Must run before the sweeps or CalculateReinforcement, which write into these arrays; it
        /// discards earlier results.
        /// </summary>
        public void LoadReinforcement()
        {
            int number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;

            ReinforcementAmount = new double[number + 2];
            ReinforcementDistance = new double[number + 2];
            ReinforcementNumber = new int[number + 2];
            ReinforcementDiameter = new int[number + 2];
            ReinforcementRatio = new double[number + 2];

            EnsureSectionBarCapacity(number, 4);
        }

        /// <summary>
        /// Grows the bar arrays to at least N + 2 rows and maxBars + 1 columns (maxBars at least
        /// 4), keeping their content and never shrinking them.
        /// </summary>
        public void EnsureSectionBarCapacity(int N, int maxBars)
        {
            if (N < 0) N = 0;
            if (maxBars < 4) maxBars = 4;

            // With a designer present, the designer grows its own arrays and this object's fields
            // are rebound to them.
            ColumnDesignerForm designer = Designer;
            if (designer != null)
            {
                designer.EnsureSectionBarCapacity(N, maxBars);
                BarXR = designer.BarXR;
                BarYR = designer.BarYR;
                BarDiR = designer.BarDiR;
                BarMaterial = designer.BarMaterial;
                BarED = designer.BarED;
                return;
            }

            // Only BarXR is measured, and all five arrays are grown to the same size. Example: a 5
            // × 9 array asked for N = 4 and 10 bars becomes 6 × 11.
            int rows = N + 2;
            int cols = maxBars + 1;
            if (BarXR != null && BarXR.GetLength(0) >= rows && BarXR.GetLength(1) >= cols) return;

            int newRows = BarXR == null ? rows : Math.Max(rows, BarXR.GetLength(0));
            int newCols = BarXR == null ? cols : Math.Max(cols, BarXR.GetLength(1));
            Grow2D(ref BarXR, newRows, newCols);
            Grow2D(ref BarYR, newRows, newCols);
            Grow2D(ref BarDiR, newRows, newCols);
            Grow2D(ref BarMaterial, newRows, newCols);
            Grow2D(ref BarED, newRows, newCols);
        }

        /// <summary>
        /// Keeps room for bars 1..bars in the working layout; Array.Resize keeps existing values.
        /// Only BarXRget is measured.
        /// </summary>
        private void EnsureBarGetCapacity(int bars)
        {
            int size = Math.Max(bars + 1, 1);
            if (BarXRget != null && BarXRget.Length >= size) return;

            Array.Resize(ref BarXRget, size);
            Array.Resize(ref BarYRget, size);
            Array.Resize(ref BarDiRget, size);
            Array.Resize(ref BarMaterialget, size);
            Array.Resize(ref BarEDget, size);
        }

        /// <summary>
        /// Copies old values into the top-left of a larger array; an array that is already large
        /// enough is left as it is.
        /// </summary>
        private static void Grow2D(ref double[,] arr, int rows, int cols)
        {
            if (arr == null)
            {
                arr = new double[rows, cols];
                return;
            }

            int oldRows = arr.GetLength(0);
            int oldCols = arr.GetLength(1);
            if (oldRows >= rows && oldCols >= cols) return;

            double[,] grown = new double[Math.Max(rows, oldRows), Math.Max(cols, oldCols)];
            for (int r = 0; r < oldRows; r++)
            {
                for (int c = 0; c < oldCols; c++) grown[r, c] = arr[r, c];
            }
            arr = grown;
        }

        private static void Grow2D(ref int[,] arr, int rows, int cols)
        {
            if (arr == null)
            {
                arr = new int[rows, cols];
                return;
            }

            int oldRows = arr.GetLength(0);
            int oldCols = arr.GetLength(1);
            if (oldRows >= rows && oldCols >= cols) return;

            int[,] grown = new int[Math.Max(rows, oldRows), Math.Max(cols, oldCols)];
            for (int r = 0; r < oldRows; r++)
            {
                for (int c = 0; c < oldCols; c++) grown[r, c] = arr[r, c];
            }
            arr = grown;
        }

        /// <summary>
        /// Converts section sizes from metres to millimetres; a zero size leaves the given value.
        /// </summary>
        private static void LockStoryToSection(int theSection, ref double widthRecMm, ref double heightRecMm)
        {
            if (!SectionStoreAccess.TryGetSection(theSection, out var section) || section == null) return;
            if (section.B > 0) widthRecMm = section.B * 1000;
            if (section.D > 0) heightRecMm = section.D * 1000;
        }

        /// <summary>
        /// Grows the flag array to at least story + 2 when needed, flags the story, and sets its
        /// amount to -1 so it shows as failed.
        /// </summary>
        private void MarkSectionUnsatisfied(int story)
        {
            if (story < 1) return;
            if (SectionUnsatisfied == null || story >= SectionUnsatisfied.Length)
            {
                int size = SectionUnsatisfied == null ? story + 2 : Math.Max(SectionUnsatisfied.Length, story + 2);
                int[] grown = new int[size];
                if (SectionUnsatisfied != null) Array.Copy(SectionUnsatisfied, grown, SectionUnsatisfied.Length);
                SectionUnsatisfied = grown;
            }
            SectionUnsatisfied[story] = 1;
            if (ReinforcementAmount != null && story < ReinforcementAmount.Length) ReinforcementAmount[story] = -1;
        }

        /// <summary>
        /// Lists flagged stories, counted from the top, as text such as "2, 5"; returns an empty
        /// string when none are flagged or the flags were never set.
        /// </summary>
        public string FormatUnsatisfiedStories()
        {
            if (SectionUnsatisfied == null) return "";

            List<string> stories = new List<string>();
            for (int s = 1; s < SectionUnsatisfied.Length; s++)
            {
                if (SectionUnsatisfied[s] == 1) stories.Add(s.ToString());
            }
            return string.Join(", ", stories.ToArray());
        }

        /// <summary>
        /// Top-to-bottom sweep. Each story tries every allowed bar diameter and takes the one with
        /// the least steel, subject to the "achieve" rules. When nothing fits, the section grows
        /// according to radioButtonChec (3 width, 4 height, 5 whichever is cheaper, 6 locked).
        /// </summary>
        public void kokiUptoDown()
        {
            // Needs CalculateLoads (for SpanSec, WidthSec and HeightSec) and LoadReinforcement
            // (for the result arrays) to have run for the same column. WidthSec and HeightSec are
            // overwritten here with the designed sizes in metres, except in mode 6.
            int z, y, number;

            BarsArias();
            double BarA;
            int BarN = 0;
            int BarDRCornerTemp;

            // Keeps startD <= startD0 <= endD. startD0 is the lower bar limit for the bottom story
            // only.
            if (startD0 < startD) startD0 = startD;
            if (endD < startD) endD = startD;
            if (endD < startD0) endD = startD0;

            number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;

            // numberUP and diameterUP hold the bar count and diameter of each designed story, read
            // at i - 1 by the story below; SectionUnsatisfied is reset for this sweep.
            double[] numberUP = new double[number + 2];
            double[] diameterUP = new double[number + 2];
            SectionUnsatisfied = new int[number + 2];

            // Story 0 has a negative sentinel, so the top story can never take the "reuse the
            // story above" branch.
            ReinforcementAmount[0] = -1000;

            numberUP[0] = 0;
            diameterUP[0] = 0;

            // Slot 0 holds the start size, so the top story starts from WidthRecStart and
            // HeightRecStart.
            WidthSec[0] = WidthRecStart;
            HeightSec[0] = HeightRecStart;

            // With Fromsection the top story starts from its own section size, because the base
            // width and height are 0.
            if (Fromsection == 1)
            {
                WidthSec[0] = 0;
                HeightSec[0] = 0;
            }

            // Sentinels below the bottom story. This sweep does not read them.
            numberUP[number + 1] = 1000;
            diameterUP[number + 1] = 1000;
            WidthSec[number + 1] = 1000;
            HeightSec[number + 1] = 1000;

            // i counts stories from the top; i5k is the bottom-based index used for SpanSec.
            for (int i = 1; i <= number; i++)
            {
                int i5k = number - i + 1;
                int k4 = SpanSec[i5k];
                // Each story starts from the size of the story above.
                double width0 = WidthSec[i - 1] * 1000;
                double height0 = HeightSec[i - 1] * 1000;

                if (Fromsection == 1)
                {
                    // Fromsection raises a size to the story's own section size when that is
                    // larger than the story above.
                    if (WidthSec[i - 1] < (SectionStoreAccess.TryGetSection(k4, out var _s4) && _s4 != null ? _s4.B : 0))
                    {
                        width0 = (SectionStoreAccess.TryGetSection(k4, out var _s5) && _s5 != null ? _s5.B : 0) * 1000;
                    }

                    if (HeightSec[i - 1] < (SectionStoreAccess.TryGetSection(k4, out var _s6) && _s6 != null ? _s6.D : 0))
                    {
                        height0 = (SectionStoreAccess.TryGetSection(k4, out var _s7) && _s7 != null ? _s7.D : 0) * 1000;
                    }
                }

                // Mode 6 replaces the start size with the story's own section size.
                if (radioButtonChec == 6) LockStoryToSection(k4, ref width0, ref height0);

                double canW = 0;
                double canH = 0;
                int di3 = 0;
                int comp2 = 0;
                int comp3 = 0;
                double comp4 = 0;
                double comp6 = 0;
                // IQ counts passes of the loop below; growth keeps retrying only while it is 100
                // or less.
                int IQ = 0;

                int zz;
                int zz1;
                double min;

                while (true)
                {
                    IQ = IQ + 1;

                    double[] feasible = new double[13];
                    int[] dsel = new int[13];
                    int[] dsel1 = new int[13];

                    // Each of the twelve sizes inside the allowed range is designed at the current
                    // size. feasible keeps its steel area (-1 on failure), dsel the bar count and
                    // dsel1 the size. Untried slots stay 0, and every later test requires feasible
                    // > 0.
                    for (z = 1; z <= 12; z++)
                    {
                        y = DR[z];
                        int dmin = startD;
                        // The bottom story (i == number) uses startD0 as its minimum diameter.
                        if (i == number) dmin = startD0;
                        if (y >= dmin & y <= endD)
                        {
                            BarDRCornerTemp = y;

                            ResolveStorySteel(i, k4, y, BarDRCornerTemp, width0, height0);

                            BarA = BarsAmount;
                            BarN = BarsNumber;

                            feasible[z] = BarA;
                            dsel[z] = BarN;
                            dsel1[z] = y;
                        }
                    }

                    // First pass: zz becomes the cheapest feasible size with no rules applied; it
                    // stays 0 when no size works.
                    zz = 0;
                    zz1 = 0;
                    min = 1e7;

                    for (z = 1; z <= 12; z++)
                    {
                        if (feasible[z] < min & feasible[z] > 0)
                        {
                            min = feasible[z];
                            zz = z;
                        }
                    }

                    // If the cheapest feasible layout here needs less steel than the story above,
                    // the story above's layout is reused: same diameter if Achievediameter is set,
                    // and no larger diameter if Achievenumber is set. zz1 = -1 marks the reuse.
                    if (min < ReinforcementAmount[i - 1])
                    {
                        // Example: the story above has 16 mm bars and 1800 mm², and the cheapest
                        // size here is 20 mm at 1600. Since 1600 < 1800, reuse is tried.
                        // Achievediameter or Achievenumber move zz to 16 mm, and reuse then needs
                        // 16 mm to be feasible here. With zz = 0, feasible[0] is read, which is
                        // never set and stays 0.
                        if (Achievediameter == 1)
                        {
                            for (z = 1; z <= 12; z++)
                            {
                                if (DR[z] == ReinforcementDiameter[i - 1])
                                {
                                    zz = z;
                                    break;
                                }
                            }
                        }

                        if (feasible[zz] > 0)
                        {
                            if (Achievenumber == 1)
                            {
                                if (DR[zz] > ReinforcementDiameter[i - 1])
                                {
                                    for (z = 1; z <= 12; z++)
                                    {
                                        if (DR[z] == ReinforcementDiameter[i - 1])
                                        {
                                            zz = z;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (feasible[zz] > 0)
                            {
                                // Keep the story above's layout; it already covers this story.
                                zz1 = -1;
                                break;
                            }
                        }
                    }

                    // Second pass: the cheapest size that also keeps the diameter and count rules
                    // against the story above.
                    min = 1e7;
                    zz1 = 0;

                    for (z = 1; z <= 12; z++)
                    {
                        int comp1a = 0;

                        // Achievediameter drops diameters smaller than the story above.
                        // Achievenumber drops counts smaller than the story above.
                        if (Achievediameter == 1 & dsel1[z] < diameterUP[i - 1] & dsel1[z] != diameterUP[i - 1]) comp1a = 1;

                        int comp2a = 0;

                        if (Achievenumber == 1 & dsel[z] < numberUP[i - 1]) comp2a = 1;

                        if (feasible[z] < min & feasible[z] > 0 & comp1a == 0 & comp2a == 0)
                        {
                            min = feasible[z];
                            zz1 = z;
                        }
                    }

                    // Growth runs when no size passed the rules, or while mode 5 is part-way
                    // through its comparison.
                    if (zz1 == 0 || di3 != 0)
                    {
                        // Modes 3 and 4 add increasevalue and retry. After 100 passes they fall
                        // through, and the loop ends with zz1 = 0.
                        if (radioButtonChec == 3)
                        {
                            width0 = width0 + increasevalue;

                            if (IQ <= 100) continue;
                        }

                        if (radioButtonChec == 4)
                        {
                            height0 = height0 + increasevalue;

                            if (IQ <= 100) continue;
                        }

                        // Mode 5 compares two trial sizes in phases counted by di3. Phase 1 saves
                        // the base size (canH holds the width, canW the height) and tries the
                        // wider size, phase 2 records that result and tries the taller size, and
                        // phase 3 records that result and chooses.
                        if (radioButtonChec == 5)
                        {
                            di3 = di3 + 1;

                            if (di3 == 1)
                            {
                                canH = width0;
                                canW = height0;

                                // The wider trial is made only when it is not narrower than the
                                // story above; otherwise that phase is skipped.
                                if (width0 + increasevalue >= WidthSec[i - 1] * 1000)
                                {
                                    width0 = canH + increasevalue;
                                    height0 = canW;

                                    if (IQ <= 100) continue;
                                }
                                else
                                    di3 = di3 + 1;
                            }

                            if (di3 == 2)
                            {
                                comp2 = zz1;
                                comp4 = min;

                                if (height0 + increasevalue >= HeightSec[i - 1] * 1000)
                                {
                                    width0 = canH;
                                    height0 = canW + increasevalue;

                                    if (IQ <= 100) continue;
                                }
                                else
                                    di3 = di3 + 1;
                            }

                            // Neither trial worked: each side grows where allowed, the phases
                            // reset, and the search restarts from the larger base.
                            if (di3 == 3)
                            {
                                comp3 = zz1;
                                comp6 = min;

                                if (comp2 == 0 & comp3 == 0)
                                {
                                    width0 = canH;
                                    height0 = canW;

                                    if (width0 + increasevalue >= WidthSec[i - 1] * 1000)
                                    {
                                        width0 = width0 + increasevalue;
                                    }

                                    if (height0 + increasevalue >= HeightSec[i - 1] * 1000)
                                    {
                                        height0 = height0 + increasevalue;
                                    }
                                    di3 = 0;
                                    comp2 = 0;
                                    comp3 = 0;
                                    canH = 0;
                                    canW = 0;
                                    comp4 = 0.1E+7;
                                    comp6 = 0.1E+7;

                                    if (IQ <= 100) continue;
                                }

                                // Only one trial worked, so that trial's size and diameter are
                                // taken.
                                if (comp2 != 0 & comp3 == 0)
                                {
                                    width0 = canH + increasevalue;
                                    height0 = canW;
                                    zz1 = comp2;
                                    break;
                                }

                                if (comp2 == 0 & comp3 != 0)
                                {
                                    width0 = canH;
                                    height0 = canW + increasevalue;
                                    zz1 = comp3;
                                    break;
                                }

                                // Both trials worked: the lower steel area wins, and a tie goes to
                                // the taller trial. Example: 450 × 400 at 1800 mm² against 400 ×
                                // 450 at 1700 mm² picks 400 × 450.
                                if (comp2 != 0 & comp3 != 0)
                                {
                                    if (comp4 < comp6)
                                    {
                                        width0 = canH + increasevalue;
                                        height0 = canW;
                                        zz1 = comp2;
                                    }
                                    else
                                    {
                                        width0 = canH;
                                        height0 = canW + increasevalue;
                                        zz1 = comp3;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // A result of -1 (reuse) is handled further down. Otherwise the chosen size is
                // designed again, so the stored layout matches the final width and height.
                if (zz1 != -1)
                {
                    if (zz1 != 0)
                    {
                        // Main and corner bars get the same size.
                        CalculateReinforcement(i, DR[zz1], DR[zz1], width0, height0);
                    }
                    else if (radioButtonChec == 6)
                    {
                        // Locked section with no feasible layout: design with the largest allowed bar and flag the story.
                        int endPR = endD >= 6 ? endD : 32;
                        CalculateReinforcement(i, endPR, endPR, width0, height0);
                        MarkSectionUnsatisfied(i);
                    }
                    else
                    {
                        // In any mode other than 6, a story with no feasible size is still
                        // designed with 32 mm bars at its final size, and its stored amount may
                        // then be -1.
                        CalculateReinforcement(i, 32, 32, width0, height0);
                    }
                }

                // Designed sizes are stored in metres for the next story to start from; mode 6
                // keeps the section sizes read by CalculateLoads.
                if (radioButtonChec != 6)
                {
                    WidthSec[i] = width0 / 1000;
                    HeightSec[i] = height0 / 1000;
                }

                // The next story compares against this story's stored count and diameter.
                if (zz1 != -1)
                {
                    numberUP[i] = ReinforcementNumber[i];
                    diameterUP[i] = ReinforcementDiameter[i];
                }
                else
                {
                    numberUP[i] = numberUP[i - 1];
                    diameterUP[i] = diameterUP[i - 1];
                    // zz still indexes the cheapest feasible diameter found, not necessarily the
                    // story above's. The count and diameter limits carry over from the story
                    // above.
                    CalculateReinforcement(i, DR[zz], DR[zz], width0, height0);
                }
            }
        }


        /// <summary>
        /// Bottom-to-top sweep. A story may not exceed the size, diameter or count of the story
        /// below. Sentinels of 1000 below the bottom story leave it unconstrained (1000 m and
        /// 1000 mm bars).
        /// </summary>
        public void kokiDowntoUp()
        {
            // Same inputs and preparation as kokiUptoDown, but each story is checked against the
            // one below it (index i + 1).
            int z, y, number;

            BarsArias();
            double BarA;
            int BarN = 0;
            int BarDRCornerTemp;

            if (startD0 < startD) startD0 = startD;
            if (endD < startD) endD = startD;
            if (endD < startD0) endD = startD0;

            number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;

            double[] numberUP = new double[number + 2];
            double[] diameterUP = new double[number + 2];
            SectionUnsatisfied = new int[number + 2];

            numberUP[number + 1] = 1000;
            diameterUP[number + 1] = 1000;

            WidthSec[number + 1] = 1000;
            HeightSec[number + 1] = 1000;

            // Runs from the bottom story up, so the story below is always designed first.
            for (int i = number; i >= 1; i--)
            {
                int i5k = number - i + 1;
                int k4 = SpanSec[i5k];

                // Each story starts from the start size. Fromsection instead takes the smaller of
                // the section size and the story below.
                double width0 = WidthRecStart * 1000;
                double height0 = HeightRecStart * 1000;

                // Example: a section 0.5 m wide with a 0.45 m wide story below gives width0 = 450
                // mm.
                if (Fromsection == 1)
                {
                    if (WidthSec[i + 1] > (SectionStoreAccess.TryGetSection(k4, out var _s8) && _s8 != null ? _s8.B : 0))
                    {
                        width0 = (SectionStoreAccess.TryGetSection(k4, out var _s9) && _s9 != null ? _s9.B : 0) * 1000;
                    }
                    else
                    {
                        width0 = WidthSec[i + 1] * 1000;
                    }

                    if (HeightSec[i + 1] > (SectionStoreAccess.TryGetSection(k4, out var _s10) && _s10 != null ? _s10.D : 0))
                    {
                        height0 = (SectionStoreAccess.TryGetSection(k4, out var _s11) && _s11 != null ? _s11.D : 0) * 1000;
                    }
                    else
                    {
                        height0 = HeightSec[i + 1] * 1000;
                    }
                }

                if (radioButtonChec == 6) LockStoryToSection(k4, ref width0, ref height0);

                double canW = 0;
                double canH = 0;
                int di3 = 0;
                int comp2 = 0;
                int comp3 = 0;
                double comp4 = 0;
                double comp6 = 0;
                int IQ = 0;

                int zz;
                double min;

                while (true)
                {
                    IQ = IQ + 1;

                    double[] feasible = new double[13];
                    int[] dsel = new int[13];
                    int[] dsel1 = new int[13];

                    for (z = 1; z <= 12; z++)
                    {
                        y = DR[z];
                        int dmin = startD;
                        if (i == number) dmin = startD0;
                        if (y >= dmin & y <= endD)
                        {
                            BarDRCornerTemp = y;

                            ResolveStorySteel(i, k4, y, BarDRCornerTemp, width0, height0);

                            BarA = BarsAmount;
                            BarN = BarsNumber;

                            feasible[z] = BarA;
                            dsel[z] = BarN;
                            dsel1[z] = y;
                        }
                    }

                    // min starts at 1e6 as the ceiling for the steel area.
                    min = 0.01E+8;
                    zz = 0;
                    for (z = 1; z <= 12; z++)
                    {
                        int comp1a = 0;
                        // Candidates larger than the story below in diameter, count or size are
                        // rejected.
                        if (Achievediameter == 1 & dsel1[z] > diameterUP[i + 1]) comp1a = 1;

                        int comp2a = 0;
                        if (Achievenumber == 1 & dsel[z] > numberUP[i + 1]) comp2a = 1;

                        // A candidate must also keep the current size within the story below. If
                        // the size already exceeds that story, no candidate passes, whatever its
                        // steel.
                        if (feasible[z] < min & feasible[z] > 0 & comp1a == 0 & comp2a == 0 & width0 <= WidthSec[i + 1] * 1000 & height0 <= HeightSec[i + 1] * 1000)
                        {
                            min = feasible[z];
                            zz = z;
                        }
                    }

                    if (zz == 0 || di3 != 0)
                    {
                        if (radioButtonChec == 3)
                        {
                            width0 = width0 + increasevalue;

                            if (IQ <= 100) continue;
                        }

                        if (radioButtonChec == 4)
                        {
                            height0 = height0 + increasevalue;

                            if (IQ <= 100) continue;
                        }

                        if (radioButtonChec == 5)
                        {
                            di3 = di3 + 1;

                            // Works as in kokiUptoDown, except that a trial size is made only
                            // while it stays within the story below.
                            if (di3 == 1)
                            {
                                canH = width0;
                                canW = height0;

                                // Growth is allowed only while the new size stays within the story
                                // below. Once no growth fits, the story falls to the no-layout
                                // branch below.
                                if (width0 + increasevalue <= WidthSec[i + 1] * 1000)
                                {
                                    width0 = canH + increasevalue;
                                    height0 = canW;

                                    if (IQ <= 100) continue;
                                }
                                else
                                    di3 = di3 + 1;
                            }

                            if (di3 == 2)
                            {
                                comp2 = zz;
                                comp4 = min;

                                if (height0 + increasevalue <= HeightSec[i + 1] * 1000)
                                {
                                    width0 = canH;
                                    height0 = canW + increasevalue;

                                    if (IQ <= 100) continue;
                                }
                                else
                                    di3 = di3 + 1;
                            }

                            if (di3 == 3)
                            {
                                comp3 = zz;
                                comp6 = min;

                                // Neither trial worked: each side grows only where it stays within
                                // the story below, and then the phases restart.
                                if (comp2 == 0 & comp3 == 0)
                                {
                                    width0 = canH;
                                    height0 = canW;

                                    if (width0 + increasevalue <= WidthSec[i + 1] * 1000)
                                    {
                                        width0 = width0 + increasevalue;
                                    }

                                    if (height0 + increasevalue <= HeightSec[i + 1] * 1000)
                                    {
                                        height0 = height0 + increasevalue;
                                    }
                                    di3 = 0;
                                    comp2 = 0;
                                    comp3 = 0;
                                    canH = 0;
                                    canW = 0;
                                    comp4 = 0.1E+7;
                                    comp6 = 0.1E+7;

                                    if (IQ <= 100) continue;
                                }

                                if (comp2 != 0 & comp3 == 0)
                                {
                                    width0 = canH + increasevalue;
                                    height0 = canW;
                                    zz = comp2;
                                    break;
                                }

                                if (comp2 == 0 & comp3 != 0)
                                {
                                    width0 = canH;
                                    height0 = canW + increasevalue;
                                    zz = comp3;
                                    break;
                                }

                                if (comp2 != 0 & comp3 != 0)
                                {
                                    if (comp4 < comp6)
                                    {
                                        width0 = canH + increasevalue;
                                        height0 = canW;
                                        zz = comp2;
                                    }
                                    else
                                    {
                                        width0 = canH;
                                        height0 = canW + increasevalue;
                                        zz = comp3;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // Same fallbacks as kokiUptoDown: mode 6 designs with the largest allowed size
                // (endD, or 32 if endD is below 6) and flags the story, while other modes use 32
                // mm.
                if (zz != 0)
                {
                    CalculateReinforcement(i, DR[zz], DR[zz], width0, height0);
                }
                else if (radioButtonChec == 6)
                {
                    int endPR = endD >= 6 ? endD : 32;
                    CalculateReinforcement(i, endPR, endPR, width0, height0);
                    MarkSectionUnsatisfied(i);
                }
                else
                {
                    CalculateReinforcement(i, 32, 32, width0, height0);
                }

                if (radioButtonChec != 6)
                {
                    WidthSec[i] = width0 / 1000;
                    HeightSec[i] = height0 / 1000;
                }

                // Stored for the next story up to compare against.
                numberUP[i] = ReinforcementNumber[i];
                diameterUP[i] = ReinforcementDiameter[i];
            }

        }

        /// <summary>
        /// Writes each story's designed width and height back to its frame as a new section.
        /// </summary>
        public void OverWriteSections()
        {
            // Mode 6 changed no size, so there is nothing to write.
            if (radioButtonChec == 6) return;

            // Element index 0 is skipped, as are missing size arrays.
            if (!(selectedAamood != 0 && WidthSec != null) || HeightSec == null)
            {
                return;
            }

            int number = ((MainForm)F).AamoodElement[selectedAamood].SpanNumber;
            if (number < 1) return;
            for (int iStory = 1; iStory <= number; iStory++)
            {
                // WidthSec is top-based and SpanBeams is bottom-based, hence the mirrored index.
                int secIdx = number - iStory + 1;

                if (!(secIdx >= 0 && secIdx < WidthSec.Length) ||
                    !(secIdx < HeightSec.Length))
                {
                    continue;
                }

                // Adds a section with the designed width and height in metres for this story's
                // frame.
                int span = ((MainForm)F).AamoodElement[selectedAamood].SpanBeams[iStory, 1];
                AmsDraw.AddNewSectionWH(span,
                    WidthSec[secIdx],
                    HeightSec[secIdx]);
            }
        }

        /// <summary>
        /// i is the index into AamoodElement, not a story. hala 0 and 3 read and write the main
        /// form's column element, and 1 and 2 the designer form; 0 and 1 compute tie zones and
        /// spacings, while 2 and 3 reuse the stored ones. For hala 0 or 1, WidthSec and HeightSec
        /// must hold the story sizes.
        /// </summary>
        public void CalculateAsawerandBars(int i, int hala)
        {
            int AsawDrawingStateNumber;
            double[,] x0;
            double[,] y0;
            // s1 and barNo run across all stories and end up as the element's stirrup and bar
            // totals.
            int numberC = ((MainForm)F).AamoodElement[i].SpanNumber;
            int s1 = 0;
            int barNo = 0;

            ColumnDesignerForm columnDrawingDesigner = null;
            // Grows the designer arrays first: bar columns to the largest story bar count (at
            // least 4), and the stirrup and draft bar arrays to 0 here and then to each new index
            // as it is written.
            if (hala == 1 || hala == 2)
            {
                columnDrawingDesigner = FC as ColumnDesignerForm;
                if (columnDrawingDesigner != null)
                {
                    int maxBars = 4;
                    if (columnDrawingDesigner.ReinforcementNumber != null)
                    {
                        for (int mi = 1; mi <= numberC && mi < columnDrawingDesigner.ReinforcementNumber.Length; mi++)
                        {
                            if (columnDrawingDesigner.ReinforcementNumber[mi] > maxBars)
                                maxBars = columnDrawingDesigner.ReinforcementNumber[mi];
                        }
                    }

                    columnDrawingDesigner.EnsureSpanReinforcementCapacity(numberC);
                    columnDrawingDesigner.EnsureSectionBarCapacity(numberC, maxBars);
                    columnDrawingDesigner.EnsureStirrupCapacity(0);
                    columnDrawingDesigner.EnsureDraftBarCapacity(0);
                }
            }

            // i3 counts stories from the top; k0 is the frame at the mirrored bottom-based index.
            for (int i3 = 1; i3 <= numberC; i3++)
            {
                int k0 = ((MainForm)F).AamoodElement[i].SpanBeams[numberC - i3 + 1, 1];

                // Plan rotation for local section coordinates: π/2 minus the frame's rotate angle,
                // in radians.
                double Angle0 = -StructuralModelAnalysisBridge.GetFrameRotateAngle(k0) * Math.PI / 180 + Math.PI / 2;

                int i4 = StructuralModelAnalysisBridge.GetFrameFirstJoint(k0);

                int j4 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k0);

                // Bars run from the first joint's Z to the second joint's Z. zLevel starts at the
                // second joint and walks down as hoop layers are placed.
                double zBottom = StructuralModelAnalysisBridge.GetZ(i4);
                double zTop = StructuralModelAnalysisBridge.GetZ(j4);
                double zLevel = StructuralModelAnalysisBridge.GetZ(j4);
                int sectionNo = StructuralModelAnalysisBridge.GetFrameSection(k0);

                double barDiameter = 0;
                double cornerDiameter = 0;
                int barCount = 0;

                // Designer mode uses ReinforcementDiameter for both main and corner bars.
                if (hala == 0 || hala == 3)
                {
                    barDiameter = ((MainForm)F).AamoodElement[i].BarsDiameter[i3];
                    cornerDiameter = ((MainForm)F).AamoodElement[i].BarsDiameterC[i3];
                    barCount = ((MainForm)F).AamoodElement[i].BarsNumber[i3];
                }
                else
                {
                    barDiameter = ((ColumnDesignerForm)FC).ReinforcementDiameter[i3];
                    cornerDiameter = ((ColumnDesignerForm)FC).ReinforcementDiameter[i3];
                    barCount = ((ColumnDesignerForm)FC).ReinforcementNumber[i3];
                }

                // The tie size is the larger of the section's confinement bar and the tie paired
                // with the main bar.
                double topDR = SectionStoreAccess.TryGetSection(sectionNo, out var _s13) && _s13 != null ? _s13.ConfinementBarSize : 0;

                if (AmsDraw.GetTieDiameter(barDiameter) > topDR) topDR = AmsDraw.GetTieDiameter(barDiameter);

                double disTop = 0;
                double disMiddle = 0;
                double disBottom = 0;
                double sTop = 0;
                double sMiddle = 0;
                double sBottom = 0;

                if (hala == 0 || hala == 1)
                {
                    // Clear height is the story length (bottom-based) less the support width
                    // stored at index numberC - i3 + 2, one above this story's bottom-based index.
                    double clearHeight = ((MainForm)F).AamoodElement[i].SpanLength[numberC - i3 + 1] - ((MainForm)F).AamoodElement[i].SupportWeidth[numberC - i3 + 2];
                    double maxSide = WidthSec[i3];
                    double minSide = WidthSec[i3];
                    if (maxSide < HeightSec[i3]) maxSide = HeightSec[i3];
                    if (minSide > HeightSec[i3]) minSide = HeightSec[i3];

                    // End zone = max(0.45 m, larger side, clear height / 6), rounded to mm. If two
                    // end zones exceed the clear height, each becomes half of it. Example: 2.7 m
                    // clear height and a 0.4 m side give 0.45 and a middle zone of 1.8.
                    disTop = 0.45;
                    if (disTop < maxSide) disTop = maxSide;
                    if (disTop < clearHeight / 6) disTop = clearHeight / 6;
                    disTop = Math.Round(disTop, 3);
                    disMiddle = Math.Round(clearHeight - 2 * disTop, 3);
                    if (disMiddle < 0) disMiddle = 0;
                    if (2 * disTop > clearHeight) disTop = Math.Round(clearHeight / 2, 3);

                    // End and middle spacings start at min(0.25 m, 10 bar diameters, 25 tie
                    // diameters, two thirds of the smaller side). Example: 16 mm bars, 10 mm ties
                    // and a 0.4 m side give 0.16 m.
                    sTop = 0.25;
                    if (sTop > 10 * barDiameter / 1000) sTop = 10 * barDiameter / 1000;
                    if (sTop > 25 * topDR / 1000) sTop = 25 * topDR / 1000;
                    if (sTop > 2 * minSide / 3) sTop = 2 * minSide / 3;

                    sMiddle = 0.25;
                    if (sMiddle > 10 * barDiameter / 1000) sMiddle = 10 * barDiameter / 1000;
                    if (sMiddle > 25 * topDR / 1000) sMiddle = 25 * topDR / 1000;
                    if (sMiddle > 2 * minSide / 3) sMiddle = 2 * minSide / 3;

                    disBottom = disTop;
                    sBottom = sTop;

                    // For the hx estimate, the core is the smaller side less (40 mm + the tie +
                    // half the largest bar) on each face; if that leaves less than half the side,
                    // 0.7 of the side is used. AmsLiveColumnServiceability then limits the
                    // spacings, with the end zones flagged true.
                    double minSideMm = minSide * 1000;
                    double maxBar = Math.Max(barDiameter, cornerDiameter);
                    int codeNo = Globals.codeNo;
                    double edge = 40 + topDR + maxBar / 2;
                    double core = minSideMm - 2 * edge;
                    if (core < minSideMm * 0.5) core = minSideMm * 0.7;
                    double hx = AmsLiveColumnServiceability.EstimateHxMm(core, barCount);
                    sTop = AmsLiveColumnServiceability.ClampSpacingM(sTop, minSideMm, maxBar, topDR, true, codeNo, hx);
                    sBottom = AmsLiveColumnServiceability.ClampSpacingM(sBottom, minSideMm, maxBar, topDR, true, codeNo, hx);
                    sMiddle = AmsLiveColumnServiceability.ClampSpacingM(sMiddle, minSideMm, maxBar, topDR, false, codeNo, hx);

                    int spanIndex = numberC - i3 + 1;
                    // A positive shear spacing caps all three spacings.
                    double shearSpacing = TieSpacingForShearM(i3, minSide, maxSide, topDR, spanIndex);
                    if (shearSpacing > 0)
                    {
                        if (sTop > shearSpacing) sTop = shearSpacing;
                        if (sMiddle > shearSpacing) sMiddle = shearSpacing;
                        if (sBottom > shearSpacing) sBottom = shearSpacing;
                    }
                }

                // Stored zones and spacings are reused as they stand.
                if (hala == 2)
                {
                    disTop = ((ColumnDesignerForm)FC).AsawerDisTop[i3];
                    disMiddle = ((ColumnDesignerForm)FC).AsawerDisMiddle[i3];
                    disBottom = ((ColumnDesignerForm)FC).AsawerDisBottom[i3];
                    sTop = ((ColumnDesignerForm)FC).AsawerSTop[i3];
                    sMiddle = ((ColumnDesignerForm)FC).AsawerSMiddle[i3];
                    sBottom = ((ColumnDesignerForm)FC).AsawerSBottom[i3];
                }

                if (hala == 3)
                {
                    disTop = ((MainForm)F).AamoodElement[i].AsawerDisTop[i3];
                    disMiddle = ((MainForm)F).AamoodElement[i].AsawerDisMiddle[i3];
                    disBottom = ((MainForm)F).AamoodElement[i].AsawerDisBottom[i3];
                    sTop = ((MainForm)F).AamoodElement[i].AsawerSTop[i3];
                    sMiddle = ((MainForm)F).AamoodElement[i].AsawerSMiddle[i3];
                    sBottom = ((MainForm)F).AamoodElement[i].AsawerSBottom[i3];
                }

                // The working arrays are rebuilt for each story, sized for its bar count.
                BarXRget = new double[barCount + 1];
                BarYRget = new double[barCount + 1];
                BarDiRget = new int[barCount + 1];
                BarMaterialget = new int[barCount + 1];
                BarEDget = new int[barCount + 1];

                // temp1 and temp2 hold the x and y of bars whose ED exceeds 4, at slot ED - 4, for
                // use as the four outer hoop corners.
                double[] temp1 = new double[5];
                double[] temp2 = new double[5];

                // Zone lengths and spacings, rounded to mm, are written back before drawing.
                if (hala == 0 || hala == 3)
                {
                    ((MainForm)F).AamoodElement[i].AsawerDisTop[i3] = disTop;
                    ((MainForm)F).AamoodElement[i].AsawerDisMiddle[i3] = disMiddle;
                    ((MainForm)F).AamoodElement[i].AsawerDisBottom[i3] = disBottom;
                    ((MainForm)F).AamoodElement[i].AsawerSTop[i3] = Math.Round(sTop, 3);
                    ((MainForm)F).AamoodElement[i].AsawerSMiddle[i3] = Math.Round(sMiddle, 3);
                    ((MainForm)F).AamoodElement[i].AsawerSBottom[i3] = Math.Round(sBottom, 3);

                    for (int k = 1; k <= barCount; k++)
                    {
                        BarEDget[k] = ((MainForm)F).AamoodElement[i].BarED[i3, k];
                        BarXRget[k] = ((MainForm)F).AamoodElement[i].BarXR[i3, k];
                        BarYRget[k] = ((MainForm)F).AamoodElement[i].BarYR[i3, k];
                        if (BarEDget[k] > 4)
                        {
                            temp1[BarEDget[k] - 4] = BarXRget[k];
                            temp2[BarEDget[k] - 4] = BarYRget[k];
                        }
                    }
                }
                else
                {
                    ColumnDesignerForm fcAsawer = (ColumnDesignerForm)FC;
                    fcAsawer.AsawerDisTop[i3] = disTop;
                    fcAsawer.AsawerDisMiddle[i3] = disMiddle;
                    fcAsawer.AsawerDisBottom[i3] = disBottom;
                    fcAsawer.AsawerSTop[i3] = Math.Round(sTop, 3);
                    fcAsawer.AsawerSMiddle[i3] = Math.Round(sMiddle, 3);
                    fcAsawer.AsawerSBottom[i3] = Math.Round(sBottom, 3);

                    for (int k = 1; k <= barCount; k++)
                    {
                        BarEDget[k] = fcAsawer.BarED[i3, k];
                        BarXRget[k] = fcAsawer.BarXR[i3, k];
                        BarYRget[k] = fcAsawer.BarYR[i3, k];
                        if (BarEDget[k] > 4)
                        {
                            temp1[BarEDget[k] - 4] = BarXRget[k];
                            temp2[BarEDget[k] - 4] = BarYRget[k];
                        }
                    }
                }

                // If slots 1 and 2 share an x and slots 1 and 4 share a y (for example, all zero
                // when no bar had ED above 4), the corners are replaced by the bounding box of all
                // bars: 1 top-left, 2 top-right, 3 bottom-right, 4 bottom-left.
                double same0;
                same0 = Math.Abs(temp1[1] - temp1[2]);

                double same1;
                same1 = Math.Abs(temp2[1] - temp2[4]);
                if (same0 < 1 && same1 < 1 && barCount >= 4)
                {
                    double minX = Double.MaxValue, maxX = Double.MinValue;
                    double minY = Double.MaxValue, maxY = Double.MinValue;
                    for (int k = 1; k <= barCount; k++)
                    {
                        if (BarXRget[k] < minX) minX = BarXRget[k];
                        if (BarXRget[k] > maxX) maxX = BarXRget[k];
                        if (BarYRget[k] < minY) minY = BarYRget[k];
                        if (BarYRget[k] > maxY) maxY = BarYRget[k];
                    }
                    if (maxX > minX && maxY > minY)
                    {
                        temp1[1] = minX; temp2[1] = maxY;
                        temp1[2] = maxX; temp2[2] = maxY;
                        temp1[3] = maxX; temp2[3] = minY;
                        temp1[4] = minX; temp2[4] = minY;
                    }
                }

                // Groups face bars by ED: ED 1 into zx1/zy1, ED 2 into zx3/zy3, ED 3 into zx2 with
                // x negated, and ED 4 into zx4 with y negated. The lists start at index 1 and hold
                // up to 99 bars.
                int zx11 = 0, zx21 = 0, zx31 = 0, zx41 = 0;

                double[] zx1 = new double[100];
                double[] zy1 = new double[100];
                double[] zx2 = new double[100];
                double[] zy2 = new double[100];
                double[] zx4 = new double[100];
                double[] zy4 = new double[100];
                double[] zx3 = new double[100];
                double[] zy3 = new double[100];

                for (int k = 1; k <= barCount; k++)
                {
                    if (BarEDget[k] == 1)
                    {
                        zx11 = zx11 + 1;
                        zx1[zx11] = BarXRget[k];
                        zy1[zx11] = BarYRget[k];
                    }
                    if (BarEDget[k] == 2)
                    {
                        zx21 = zx21 + 1;
                        zx3[zx21] = BarXRget[k];
                        zy3[zx21] = BarYRget[k];
                    }
                    if (BarEDget[k] == 3)
                    {
                        zx31 = zx31 + 1;
                        zx2[zx31] = -BarXRget[k];
                        zy2[zx31] = BarYRget[k];
                    }
                    if (BarEDget[k] == 4)
                    {
                        zx41 = zx41 + 1;
                        zx4[zx41] = BarXRget[k];
                        zy4[zx41] = -BarYRget[k];
                    }
                }

                // Hoops are numbered from 0; x0 and y0 hold four corners each in columns 1..4,
                // with room for 50 hoops.
                AsawDrawingStateNumber = 0;
                x0 = new double[50, 5];
                y0 = new double[50, 5];

                // Offset from bar centre to hoop centreline is half a bar plus half a tie.
                // Example: a 16 mm bar and a 10 mm tie give 13 mm.
                double n0 = barDiameter / 2 + topDR / 2;

                // Outer hoop around the corner bars.
                x0[AsawDrawingStateNumber, 1] = temp1[1] - n0; y0[AsawDrawingStateNumber, 1] = temp2[1] + n0;
                x0[AsawDrawingStateNumber, 2] = temp1[2] + n0; y0[AsawDrawingStateNumber, 2] = temp2[2] + n0;
                x0[AsawDrawingStateNumber, 3] = temp1[3] + n0; y0[AsawDrawingStateNumber, 3] = temp2[3] - n0;
                x0[AsawDrawingStateNumber, 4] = temp1[4] - n0; y0[AsawDrawingStateNumber, 4] = temp2[4] - n0;

                // Inner hoops across the top/bottom faces where bars are more than 150 mm apart.
                zx1[0] = temp1[1];
                // Walks ED 1 bars while x <= 0, starting the gap check from the corner's x. A bar
                // more than 150 mm from the previous one, or one that follows an unjoined bar,
                // gets an inner hoop to its mirrored partner (entry zx11 - v + 1) across and down
                // to the matching ED 3 bars.
                int joined = 1;
                for (int v = 1; v <= zx11; v++)
                {
                    if (zx1[v] <= 0)
                    {
                        if (Math.Abs(zx1[v] - zx1[v - 1]) > 150 || joined == 0)
                        {
                            AsawDrawingStateNumber++;
                            x0[AsawDrawingStateNumber, 1] = zx1[v] - n0; y0[AsawDrawingStateNumber, 1] = zy1[v] + n0;
                            x0[AsawDrawingStateNumber, 2] = zx1[zx11 - v + 1] + n0; y0[AsawDrawingStateNumber, 2] = zy1[zx11 - v + 1] + n0;
                            x0[AsawDrawingStateNumber, 3] = zx2[zx11 - v + 1] + n0; y0[AsawDrawingStateNumber, 3] = zy2[zx11 - v + 1] - n0;
                            x0[AsawDrawingStateNumber, 4] = zx2[v] - n0; y0[AsawDrawingStateNumber, 4] = zy2[v] - n0;
                            joined = 1;
                        }
                        else
                        {
                            joined = 0;
                        }

                        // An unjoined bar whose next bar lies at x > 0 still gets a hoop, so the
                        // last bar before the centre is tied.
                        if (zx1[v] != 0 & zx1[v + 1] > 0 & zx1[v + 1] != 0 & joined == 0)
                        {
                            AsawDrawingStateNumber++;
                            x0[AsawDrawingStateNumber, 1] = zx1[v] - n0; y0[AsawDrawingStateNumber, 1] = zy1[v] + n0;
                            x0[AsawDrawingStateNumber, 2] = zx1[zx11 - v + 1] + n0; y0[AsawDrawingStateNumber, 2] = zy1[zx11 - v + 1] + n0;
                            x0[AsawDrawingStateNumber, 3] = zx2[zx11 - v + 1] + n0; y0[AsawDrawingStateNumber, 3] = zy2[zx11 - v + 1] - n0;
                            x0[AsawDrawingStateNumber, 4] = zx2[v] - n0; y0[AsawDrawingStateNumber, 4] = zy2[v] - n0;
                            joined = 1;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // Inner hoops across the side faces.
                zy4[0] = temp2[1];
                // Same walk for ED 4 bars while their negated y is >= 0, starting the gap check
                // from the corner's y and pairing each bar with ED 2 bars and the mirrored
                // entries.
                joined = 1;
                for (int v = 1; v <= zx41; v++)
                {
                    if (zy4[v] >= 0)
                    {
                        if (Math.Abs(zy4[v] - zy4[v - 1]) > 150 || joined == 0)
                        {
                            AsawDrawingStateNumber++;
                            x0[AsawDrawingStateNumber, 1] = zx4[v] - n0; y0[AsawDrawingStateNumber, 1] = zy4[v] + n0;
                            x0[AsawDrawingStateNumber, 2] = zx3[v] + n0; y0[AsawDrawingStateNumber, 2] = zy3[v] + n0;
                            x0[AsawDrawingStateNumber, 3] = zx3[zx41 - v + 1] + n0; y0[AsawDrawingStateNumber, 3] = zy3[zx41 - v + 1] - n0;
                            x0[AsawDrawingStateNumber, 4] = zx4[zx41 - v + 1] - n0; y0[AsawDrawingStateNumber, 4] = zy4[zx41 - v + 1] - n0;
                            joined = 1;
                        }
                        else
                        {
                            joined = 0;
                        }

                        if (zy4[v] != 0 & zy4[v + 1] < 0 & zy4[v + 1] != 0 & joined == 0)
                        {
                            AsawDrawingStateNumber++;
                            x0[AsawDrawingStateNumber, 1] = zx4[v] - n0; y0[AsawDrawingStateNumber, 1] = zy4[v] + n0;
                            x0[AsawDrawingStateNumber, 2] = zx3[v] + n0; y0[AsawDrawingStateNumber, 2] = zy3[v] + n0;
                            x0[AsawDrawingStateNumber, 3] = zx3[zx41 - v + 1] + n0; y0[AsawDrawingStateNumber, 3] = zy3[zx41 - v + 1] - n0;
                            x0[AsawDrawingStateNumber, 4] = zx4[zx41 - v + 1] - n0; y0[AsawDrawingStateNumber, 4] = zy4[zx41 - v + 1] - n0;
                            joined = 1;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // AsawerNumber stores the last hoop index, so AsawerNumber + 1 hoops are written,
                // each with four corners.
                if (hala == 0 || hala == 3)
                {
                    ((MainForm)F).AamoodElement[i].AsawerNumber[i3] = AsawDrawingStateNumber;
                    ((MainForm)F).AamoodElement[i].AsawerDiameter[i3] = (int)topDR;
                    for (int v1 = 0; v1 <= AsawDrawingStateNumber; v1++)
                    {
                        for (int v2 = 1; v2 <= 4; v2++)
                        {
                            ((MainForm)F).AamoodElement[i].AsawerX[i3, v1, v2] = x0[v1, v2];
                            ((MainForm)F).AamoodElement[i].AsawerY[i3, v1, v2] = y0[v1, v2];
                        }
                    }
                }
                else
                {
                    ((ColumnDesignerForm)FC).AsawerNumber[i3] = AsawDrawingStateNumber;
                    ((ColumnDesignerForm)FC).AsawerDiameter[i3] = (int)topDR;
                    for (int v1 = 0; v1 <= AsawDrawingStateNumber; v1++)
                    {
                        for (int v2 = 1; v2 <= 4; v2++)
                        {
                            ((ColumnDesignerForm)FC).AsawerX[i3, v1, v2] = x0[v1, v2];
                            ((ColumnDesignerForm)FC).AsawerY[i3, v1, v2] = y0[v1, v2];
                        }
                    }
                }

                // A zero spacing is replaced by 0.15 m, so the counts below never divide by zero.
                if (sTop < .000001) sTop = .15;
                if (sMiddle < .000001) sMiddle = .15;
                if (sBottom < .000001) sBottom = .15;

                // Layers in the top zone = ceil((zone - half the spacing) / spacing), at least 1,
                // after which the spacing is evened out. Example: a 0.45 m zone at 0.16 m gives
                // ceil(2.31) = 3 layers at 0.1233 m.
                double halfTop = sTop / 2;
                int topCount = (int)Math.Ceiling((disTop - halfTop) / sTop);
                if (topCount < 1) topCount = 1;
                sTop = (disTop - halfTop) / topCount;

                // Example for the middle zone: ceil(1.8 / 0.16) = 12 layers at 0.15 m; a zone of
                // about zero gets none.
                int middleCount = 0;
                if (disMiddle > 0.000000001)
                {
                    middleCount = (int)Math.Ceiling(disMiddle / sMiddle);
                    if (middleCount < 1) middleCount = 1;
                    sMiddle = disMiddle / middleCount;
                }

                // The bottom zone also subtracts half of the original top spacing.
                int bottomCount = (int)Math.Ceiling((disBottom - halfTop) / sBottom);
                if (bottomCount < 1) bottomCount = 1;
                sBottom = (disBottom - halfTop) / bottomCount;

                // A positive support width adds one layer of every hoop inside the support, at its
                // mid-depth.
                if (((MainForm)F).AamoodElement[i].SupportWeidth[numberC - i3 + 2] > 0)
                {
                    for (int v1 = 0; v1 <= AsawDrawingStateNumber; v1++)
                    {
                        s1++;

                        double stagger = ComputeAsawerZStaggerM(x0, y0, v1, topDR);
                        double s3 = zLevel - ((MainForm)F).AamoodElement[i].SupportWeidth[numberC - i3 + 2] / 2 + stagger;

                        if (hala == 0 || hala == 3)
                        {
                            ((MainForm)F).AamoodElement[i].stirrupDiameter[s1] = (int)topDR;
                            ((MainForm)F).AamoodElement[i].stirrupInSpan[s1] = i3;
                            ((MainForm)F).AamoodElement[i].stirrupPointNumbers[s1] = 4;

                            for (int u1 = 1; u1 <= 4; u1++)
                            {
                                double s3f1 = x0[v1, u1], s3f2 = y0[v1, u1];
                                // Rotates local mm coordinates by Angle0 and converts them to
                                // metres: x' = x cos + y sin, y' = -x sin + y cos. With Angle0 =
                                // π/2, x' = y and y' = -x.
                                double z3f1a = (s3f1 * Math.Cos(Angle0) + s3f2 * Math.Sin(Angle0)) / 1000;
                                double z3f2b = (-s3f1 * Math.Sin(Angle0) + s3f2 * Math.Cos(Angle0)) / 1000;

                                ((MainForm)F).AamoodElement[i].stirrupPointXR[s1, u1] = Math.Round(z3f1a, rounding);
                                ((MainForm)F).AamoodElement[i].stirrupPointYR[s1, u1] = Math.Round(z3f2b, rounding);
                                ((MainForm)F).AamoodElement[i].stirrupPointZR[s1, u1] = Math.Round(s3, rounding);
                            }
                        }
                        else
                        {
                            if (columnDrawingDesigner != null) columnDrawingDesigner.EnsureStirrupCapacity(s1);
                            ((ColumnDesignerForm)FC).stirrupDiameter[s1] = (int)topDR;
                            ((ColumnDesignerForm)FC).stirrupInSpan[s1] = i3;
                            ((ColumnDesignerForm)FC).stirrupPointNumbers[s1] = 4;

                            for (int u1 = 1; u1 <= 4; u1++)
                            {
                                double s3f1 = x0[v1, u1], s3f2 = y0[v1, u1];
                                double z3f1 = (s3f1 * Math.Cos(Angle0) + s3f2 * Math.Sin(Angle0)) / 1000;
                                double z3f2 = (-s3f1 * Math.Sin(Angle0) + s3f2 * Math.Cos(Angle0)) / 1000;

                                ((ColumnDesignerForm)FC).stirrupPointXR[s1, u1] = Math.Round(z3f1, rounding);
                                ((ColumnDesignerForm)FC).stirrupPointYR[s1, u1] = Math.Round(z3f2, rounding);
                                ((ColumnDesignerForm)FC).stirrupPointZR[s1, u1] = Math.Round(s3, rounding);
                            }
                        }
                    }
                }

                // The first layer below the support sits a further half of the original top
                // spacing lower.
                zLevel = zLevel - ((MainForm)F).AamoodElement[i].SupportWeidth[numberC - i3 + 2] - halfTop;

                int z = 0;
                // Three zones from the top down; the bottom zone gets one extra layer so that a
                // layer lands at its lower end. Each layer places every hoop, offset by its
                // stagger.
                for (int u4 = 1; u4 <= 3; u4++)
                {
                    if (u4 == 1) z = topCount;
                    if (u4 == 2) z = middleCount;
                    if (u4 == 3) z = bottomCount + 1;

                    for (int s2 = 1; s2 <= z; s2++)
                    {
                        for (int v1 = 0; v1 <= AsawDrawingStateNumber; v1++)
                        {
                            s1++;

                            double stagger = ComputeAsawerZStaggerM(x0, y0, v1, topDR);
                            double zStirrup = zLevel + stagger;

                            if (hala == 0 || hala == 3)
                            {
                                ((MainForm)F).AamoodElement[i].stirrupDiameter[s1] = (int)topDR;
                                ((MainForm)F).AamoodElement[i].stirrupInSpan[s1] = i3;
                                ((MainForm)F).AamoodElement[i].stirrupPointNumbers[s1] = 4;

                                for (int u1 = 1; u1 <= 4; u1++)
                                {
                                    double s3f1 = x0[v1, u1], s3f2 = y0[v1, u1];
                                    double z3f1a = (s3f1 * Math.Cos(Angle0) + s3f2 * Math.Sin(Angle0)) / 1000;
                                    double z3f2b = (-s3f1 * Math.Sin(Angle0) + s3f2 * Math.Cos(Angle0)) / 1000;

                                    ((MainForm)F).AamoodElement[i].stirrupPointXR[s1, u1] = Math.Round(z3f1a, rounding);
                                    ((MainForm)F).AamoodElement[i].stirrupPointYR[s1, u1] = Math.Round(z3f2b, rounding);
                                    ((MainForm)F).AamoodElement[i].stirrupPointZR[s1, u1] = Math.Round(zStirrup, rounding);
                                }
                            }
                            else
                            {
                                if (columnDrawingDesigner != null) columnDrawingDesigner.EnsureStirrupCapacity(s1);
                                ((ColumnDesignerForm)FC).stirrupDiameter[s1] = (int)topDR;
                                ((ColumnDesignerForm)FC).stirrupInSpan[s1] = i3;
                                ((ColumnDesignerForm)FC).stirrupPointNumbers[s1] = 4;

                                for (int u1 = 1; u1 <= 4; u1++)
                                {
                                    double s3f1 = x0[v1, u1], s3f2 = y0[v1, u1];
                                    double z3f1 = (s3f1 * Math.Cos(Angle0) + s3f2 * Math.Sin(Angle0)) / 1000;
                                    double z3f2 = (-s3f1 * Math.Sin(Angle0) + s3f2 * Math.Cos(Angle0)) / 1000;

                                    ((ColumnDesignerForm)FC).stirrupPointXR[s1, u1] = Math.Round(z3f1, rounding);
                                    ((ColumnDesignerForm)FC).stirrupPointYR[s1, u1] = Math.Round(z3f2, rounding);
                                    ((ColumnDesignerForm)FC).stirrupPointZR[s1, u1] = Math.Round(zStirrup, rounding);
                                }
                            }
                        }

                        if (u4 == 1) zLevel = zLevel - sTop;
                        if (u4 == 2) zLevel = zLevel - sMiddle;
                        if (u4 == 3) zLevel = zLevel - sBottom;
                    }
                }

                // Each bar becomes a straight two-point line at its rotated plan position (rounded
                // to mm), running from zBottom to zTop; barNo keeps counting across stories.
                for (int b1 = 1; b1 <= barCount; b1++)
                {
                    barNo++;
                    double s1f1 = BarXRget[b1], s1f2 = BarYRget[b1];
                    double z4f1 = (s1f1 * Math.Cos(Angle0) + s1f2 * Math.Sin(Angle0)) / 1000;
                    double z4f2 = (-s1f1 * Math.Sin(Angle0) + s1f2 * Math.Cos(Angle0)) / 1000;
                    z4f1 = Math.Round(z4f1, 3);
                    z4f2 = Math.Round(z4f2, 3);

                    if (hala == 0 || hala == 3)
                    {
                        ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[barNo] = (int)barDiameter;
                        ((MainForm)F).AamoodElement[i].ReinforcementKindD[barNo] = BarEDget[b1];
                        ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[barNo] = i3;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointNumbersD[barNo] = 2;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[barNo, 1] = z4f1;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[barNo, 1] = z4f2;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[barNo, 1] = zBottom;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[barNo, 2] = z4f1;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[barNo, 2] = z4f2;
                        ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[barNo, 2] = zTop;
                    }
                    else
                    {
                        if (columnDrawingDesigner != null) columnDrawingDesigner.EnsureDraftBarCapacity(barNo);
                        ((ColumnDesignerForm)FC).ReinforcementDiameterD[barNo] = (int)barDiameter;
                        ((ColumnDesignerForm)FC).ReinforcementKindD[barNo] = BarEDget[b1];
                        ((ColumnDesignerForm)FC).ReinforcementInGroupD[barNo] = i3;
                        ((ColumnDesignerForm)FC).ReinforcementPointNumbersD[barNo] = 2;
                        if (((ColumnDesignerForm)FC).ReinforcementHiddenD != null && barNo < ((ColumnDesignerForm)FC).ReinforcementHiddenD.Length)
                            ((ColumnDesignerForm)FC).ReinforcementHiddenD[barNo] = 0;
                        ((ColumnDesignerForm)FC).ReinforcementPointXRD[barNo, 1] = z4f1;
                        ((ColumnDesignerForm)FC).ReinforcementPointYRD[barNo, 1] = z4f2;
                        ((ColumnDesignerForm)FC).ReinforcementPointZRD[barNo, 1] = zBottom;
                        ((ColumnDesignerForm)FC).ReinforcementPointXRD[barNo, 2] = z4f1;
                        ((ColumnDesignerForm)FC).ReinforcementPointYRD[barNo, 2] = z4f2;
                        ((ColumnDesignerForm)FC).ReinforcementPointZRD[barNo, 2] = zTop;
                    }
                }
            }

            // Totals over all stories.
            if (hala == 0 || hala == 3)
            {
                ((MainForm)F).AamoodElement[i].stirrupsNumber = s1;
                ((MainForm)F).AamoodElement[i].ReinforcementBarNumberD = barNo;
            }
            else
            {
                ((ColumnDesignerForm)FC).stirrupsNumber = s1;
                ((ColumnDesignerForm)FC).ReinforcementBarNumberD = barNo;
            }
            // Adds laps between stories from the stored bars.
            CalculateBarsTarakob(i, hala);

            // If kinking fails, the hidden flags are cleared; a failure there is ignored.
            if (columnDrawingDesigner != null)
            {
                try { ColumnStoryKinkBuilder.ApplyKinks(columnDrawingDesigner); }
                catch { try { ColumnStoryKinkBuilder.ClearHidden(columnDrawingDesigner); } catch { } }
            }
        }

        /// <summary>
        /// For each pair of adjacent stories (groups gp and gp + 1, counted from the top), finds
        /// bars at the same plan position and extends the lower bar's top end by 50 bar diameters.
        /// A bar with no partner gets a separate lap bar around its joint. hala chooses the main
        /// form or the designer, as in CalculateAsawerandBars.
        /// </summary>
        public void CalculateBarsTarakob(int i, int hala)
        {
            double hala0;

            int s1;

            if (hala == 0 || hala == 3)
            {
                int number = ((MainForm)F).AamoodElement[i].SpanNumber;
                int j4 = ((MainForm)F).AamoodElement[i].ReinforcementBarNumberD;
                int s2 = 0;

                // Lap bars added below get kind + 8. s2 counts the bars with kind below 9, and
                // only entries 1..s2 are checked.
                for (s1 = 1; s1 <= j4; s1++)
                {
                    if (((MainForm)F).AamoodElement[i].ReinforcementKindD[s1] < 9) s2++;
                }

                int temp5 = s2;

                // j runs over every group except the lowest, which has no story below it.
                for (int j = 1; j < number; j++)
                {
                    for (int k = 1; k <= s2; k++)
                    {
                        int gp = ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[k];
                        if (gp == j)
                        {
                            int t1 = 0;

                            int k0 = ((MainForm)F).AamoodElement[i].SpanBeams[number - gp + 1, 1];

                            int i3 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k0);

                            // Plan position = the frame's second joint + its end offset + the
                            // bar's local point 1.
                            double Angle5 = StructuralModelAnalysisBridge.GetX(i3) + StructuralModelAnalysisBridge.GetFrameDeltaX2(k0);
                            double Angle6 = StructuralModelAnalysisBridge.GetY(i3) + StructuralModelAnalysisBridge.GetFrameDeltaY2(k0);

                            double s3x1 = Angle5 + ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[k, 1];
                            double s3y1 = Angle6 + ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[k, 1];

                            for (int k5 = 1; k5 <= s2; k5++)
                            {
                                int gp2 = ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[k5];
                                if (gp2 == gp + 1)
                                {
                                    int k1 = ((MainForm)F).AamoodElement[i].SpanBeams[number - gp2 + 1, 1];

                                    i3 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k1);

                                    Angle5 = StructuralModelAnalysisBridge.GetX(i3) + StructuralModelAnalysisBridge.GetFrameDeltaX2(k1);
                                    Angle6 = StructuralModelAnalysisBridge.GetY(i3) + StructuralModelAnalysisBridge.GetFrameDeltaY2(k1);

                                    double s3x2 = Angle5 + ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[k5, 1];
                                    double s3y2 = Angle6 + ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[k5, 1];

                                    // Positions must match within 0.02 m in x and y. Example: a 16
                                    // mm bar gets 50 × 16 / 1000 = 0.8 m added to its top end.
                                    if (Math.Abs(s3x1 - s3x2) <= 0.02 & Math.Abs(s3y1 - s3y2) <= 0.02)
                                    {
                                        t1 = 1;

                                        hala0 = ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[k5];

                                        hala0 = 50 * hala0 / 1000;

                                        ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[k5, 2] = ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[k5, 2] + hala0;
                                    }
                                }
                            }
                            if (t1 == 0)
                            {
                                // No matching bar above: add a separate lap bar around the story joint.
                                hala0 = ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[k];
                                hala0 = 50 * hala0 / 1000;
                                // The lap bar is 2 × 50 d long, centred on bar k's lower Z, and is
                                // stored with kind + 8 and the same group and plan points.
                                double zJoint = ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[k, 1];
                                double zLow = zJoint - hala0;
                                double zHigh = zJoint + hala0;

                                temp5++;
                                ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[temp5] = ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[k];
                                ((MainForm)F).AamoodElement[i].ReinforcementKindD[temp5] = ((MainForm)F).AamoodElement[i].ReinforcementKindD[k] + 8;
                                ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[temp5] = ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[k];
                                ((MainForm)F).AamoodElement[i].ReinforcementPointNumbersD[temp5] = 2;
                                ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[temp5, 1] = ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[k, 1];
                                ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[temp5, 1] = ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[k, 1];
                                ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[temp5, 1] = zLow;
                                ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[temp5, 2] = ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[k, 2];
                                ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[temp5, 2] = ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[k, 2];
                                ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[temp5, 2] = zHigh;
                            }
                        }
                    }
                }

                ((MainForm)F).AamoodElement[i].ReinforcementBarNumberD = temp5;
            }
            else
            {
                // The designer variant reads frame end offsets from the designer's FrameDeltaX2
                // and FrameDeltaY2 at the bottom-based index, and grows its draft arrays before
                // each added bar.
                int number = ((MainForm)F).AamoodElement[i].SpanNumber;
                int j4 = ((ColumnDesignerForm)FC).ReinforcementBarNumberD;
                int s2 = 0;

                for (s1 = 1; s1 <= j4; s1++)
                {
                    if (((ColumnDesignerForm)FC).ReinforcementKindD[s1] < 9) s2++;
                }

                int temp5 = s2;

                for (int j = 1; j < number; j++)
                {
                    for (int k = 1; k <= s2; k++)
                    {
                        int gp = ((ColumnDesignerForm)FC).ReinforcementInGroupD[k];
                        if (gp == j)
                        {
                            int t1 = 0;

                            int k0 = ((MainForm)F).AamoodElement[i].SpanBeams[number - gp + 1, 1];

                            int i3 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k0);

                            double Angle5 = StructuralModelAnalysisBridge.GetX(i3) + ((ColumnDesignerForm)FC).FrameDeltaX2[number - gp + 1];
                            double Angle6 = StructuralModelAnalysisBridge.GetY(i3) + ((ColumnDesignerForm)FC).FrameDeltaY2[number - gp + 1];

                            double s3x1 = Angle5 + ((ColumnDesignerForm)FC).ReinforcementPointXRD[k, 1];
                            double s3y1 = Angle6 + ((ColumnDesignerForm)FC).ReinforcementPointYRD[k, 1];

                            for (int k5 = 1; k5 <= s2; k5++)
                            {
                                int gp2 = ((ColumnDesignerForm)FC).ReinforcementInGroupD[k5];
                                if (gp2 == gp + 1)
                                {
                                    int k1 = ((MainForm)F).AamoodElement[i].SpanBeams[number - gp2 + 1, 1];

                                    i3 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k1);

                                    Angle5 = StructuralModelAnalysisBridge.GetX(i3) + ((ColumnDesignerForm)FC).FrameDeltaX2[number - gp2 + 1];
                                    Angle6 = StructuralModelAnalysisBridge.GetY(i3) + ((ColumnDesignerForm)FC).FrameDeltaY2[number - gp2 + 1];

                                    double s3x2 = Angle5 + ((ColumnDesignerForm)FC).ReinforcementPointXRD[k5, 1];
                                    double s3y2 = Angle6 + ((ColumnDesignerForm)FC).ReinforcementPointYRD[k5, 1];

                                    if (Math.Abs(s3x1 - s3x2) <= 0.02 & Math.Abs(s3y1 - s3y2) <= 0.02)
                                    {
                                        t1 = 1;

                                        hala0 = ((ColumnDesignerForm)FC).ReinforcementDiameterD[k5];

                                        hala0 = 50 * hala0 / 1000;

                                        ((ColumnDesignerForm)FC).ReinforcementPointZRD[k5, 2] = ((ColumnDesignerForm)FC).ReinforcementPointZRD[k5, 2] + hala0;
                                    }
                                }
                            }
                            if (t1 == 0)
                            {
                                hala0 = ((ColumnDesignerForm)FC).ReinforcementDiameterD[k];
                                hala0 = 50 * hala0 / 1000;
                                double zJoint = ((ColumnDesignerForm)FC).ReinforcementPointZRD[k, 1];
                                double zLow = zJoint - hala0;
                                double zHigh = zJoint + hala0;

                                temp5++;
                                ColumnDesignerForm fctdf = (ColumnDesignerForm)FC;
                                fctdf.EnsureDraftBarCapacity(temp5);
                                fctdf.ReinforcementDiameterD[temp5] = fctdf.ReinforcementDiameterD[k];
                                fctdf.ReinforcementKindD[temp5] = fctdf.ReinforcementKindD[k] + 8;
                                fctdf.ReinforcementInGroupD[temp5] = fctdf.ReinforcementInGroupD[k];
                                fctdf.ReinforcementPointNumbersD[temp5] = 2;
                                if (fctdf.ReinforcementHiddenD != null && temp5 < fctdf.ReinforcementHiddenD.Length) fctdf.ReinforcementHiddenD[temp5] = 0;
                                fctdf.ReinforcementPointXRD[temp5, 1] = fctdf.ReinforcementPointXRD[k, 1];
                                fctdf.ReinforcementPointYRD[temp5, 1] = fctdf.ReinforcementPointYRD[k, 1];
                                fctdf.ReinforcementPointZRD[temp5, 1] = zLow;
                                fctdf.ReinforcementPointXRD[temp5, 2] = fctdf.ReinforcementPointXRD[k, 2];
                                fctdf.ReinforcementPointYRD[temp5, 2] = fctdf.ReinforcementPointYRD[k, 2];
                                fctdf.ReinforcementPointZRD[temp5, 2] = zHigh;
                            }
                        }
                    }
                }

                ((ColumnDesignerForm)FC).ReinforcementBarNumberD = temp5;
            }
        }


        /// <summary>
        /// Fixes the twelve bar sizes tried by the sweeps in ascending order; DGroup gets each
        /// size's zero-based position.
        /// </summary>
        private void BarsArias()
        {

            DR[1] = 6;
            DR[2] = 8;
            DR[3] = 10;
            DR[4] = 12;
            DR[5] = 14;
            DR[6] = 16;
            DR[7] = 18;
            DR[8] = 20;
            DR[9] = 22;
            DR[10] = 25;
            DR[11] = 28;
            DR[12] = 32;

            DGroup[6] = 0;
            DGroup[8] = 1;
            DGroup[10] = 2;
            DGroup[12] = 3;
            DGroup[14] = 4;
            DGroup[16] = 5;
            DGroup[18] = 6;
            DGroup[20] = 7;
            DGroup[22] = 8;
            DGroup[25] = 9;
            DGroup[28] = 10;
            DGroup[32] = 11;

        }

        /// <summary>
        /// Shifts the end offsets of every story above the lowest frame so that each lines up with
        /// the lowest section according to the element's Styled value. thecase 0 reads and writes
        /// the model frames and commits each one; other values use the designer's arrays and sizes.
        /// </summary>
        public void arrangeOverlay(int i, int thecase)
        {
            double j = 0, k = 0, Delta1 = 0, delta2 = 0, delta3 = 0, delta4 = 0, delta1 = 0, delta5 = 0;

            int number = ((MainForm)F).AamoodElement[i].SpanNumber;

            // SpanBeams[1, 1] is the lowest frame; its offsets and size are the base for every
            // story above.
            int i7 = ((MainForm)F).AamoodElement[i].SpanBeams[1, 1];

            if (thecase == 0)
            {
                Delta1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i7);
                delta2 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i7);
                delta3 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i7);
                delta4 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i7);

                int i5k = StructuralModelAnalysisBridge.GetFrameSection(i7);
                j = SectionStoreAccess.TryGetSection(i5k, out var _s14) && _s14 != null ? _s14.B : 0;
                k = SectionStoreAccess.TryGetSection(i5k, out var _s15) && _s15 != null ? _s15.D : 0;

            }
            else
            {
                // Designer sizes are top-based, so WidthSec[number] is the lowest story.
                Delta1 = ((ColumnDesignerForm)FC).FrameDeltaX1[1];
                delta2 = ((ColumnDesignerForm)FC).FrameDeltaY1[1];
                delta3 = ((ColumnDesignerForm)FC).FrameDeltaX2[1];
                delta4 = ((ColumnDesignerForm)FC).FrameDeltaY2[1];
                j = ((ColumnDesignerForm)FC).WidthSec[number];
                k = ((ColumnDesignerForm)FC).HeightSec[number];
            }

            // i6 counts frames from the bottom, starting at the second.
            for (int i6 = 2; i6 <= number; i6++)
            {
                i7 = ((MainForm)F).AamoodElement[i].SpanBeams[i6, 1];

                int i8 = ((MainForm)F).AamoodElement[i].Styled;

                if (thecase == 0)
                {
                    int i5k = StructuralModelAnalysisBridge.GetFrameSection(i7);
                    delta5 = SectionStoreAccess.TryGetSection(i5k, out var _s16) && _s16 != null ? _s16.B : 0;

                    delta1 = SectionStoreAccess.TryGetSection(i5k, out var _s17) && _s17 != null ? _s17.D : 0;
                }
                else
                {
                    delta5 = ((ColumnDesignerForm)FC).WidthSec[number - i6 + 1];
                    delta1 = ((ColumnDesignerForm)FC).HeightSec[number - i6 + 1];
                }

                double a0 = 0;
                double b0 = 0;
                double c0 = 0;
                double d0 = 0;
                // Half the size difference from the lowest section. Example: a 0.6 × 0.6 base and
                // a 0.4 × 0.4 story give 0.1 and 0.1.
                double a10 = j / 2 - delta5 / 2;
                double b10 = k / 2 - delta1 / 2;

                // Styled values 1 to 9 form a 3 × 3 grid: the x shift is -b10, 0 or +b10 across
                // each row, and the y shift is +a10 for 1-3, 0 for 4-6 and -a10 for 7-9. Both ends
                // get the same shift, and other values leave no shift. Example: style 1 with the
                // sizes above gives (-0.1, 0.1).
                if (i8 == 1)
                {
                    a0 = -b10;
                    b0 = a10;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 2)
                {
                    a0 = 0;
                    b0 = a10;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 3)
                {
                    a0 = b10;
                    b0 = a10;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 4)
                {
                    a0 = -b10;
                    b0 = 0;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 5)
                {
                    a0 = 0;
                    b0 = 0;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 6)
                {
                    a0 = b10;
                    b0 = 0;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 7)
                {
                    a0 = -b10;
                    b0 = -a10;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 8)
                {
                    a0 = 0;
                    b0 = -a10;
                    c0 = a0;
                    d0 = b0;
                }
                if (i8 == 9)
                {
                    a0 = b10;
                    b0 = -a10;
                    c0 = a0;
                    d0 = b0;
                }
                // Offsets are rounded to 3 decimals, and each frame is committed after its change.
                if (thecase == 0)
                {
                    StructuralModelAnalysisBridge.SetFrameDeltaX1(i7, Math.Round(Delta1 + a0, 3));
                    StructuralModelAnalysisBridge.SetFrameDeltaY1(i7, Math.Round(delta2 + b0, 3));
                    StructuralModelAnalysisBridge.SetFrameDeltaX2(i7, Math.Round(delta3 + c0, 3));
                    StructuralModelAnalysisBridge.SetFrameDeltaY2(i7, Math.Round(delta4 + d0, 3));
                    StructuralModelMutationService.CommitFrame(i7);
                }
                else
                {
                    ((ColumnDesignerForm)FC).FrameDeltaX1[i6] = Math.Round(Delta1 + a0, 3);
                    ((ColumnDesignerForm)FC).FrameDeltaY1[i6] = Math.Round(delta2 + b0, 3);
                    ((ColumnDesignerForm)FC).FrameDeltaX2[i6] = Math.Round(delta3 + c0, 3);
                    ((ColumnDesignerForm)FC).FrameDeltaY2[i6] = Math.Round(delta4 + d0, 3);
                }

            }

        }

        /// <summary>
        /// Vertical offset (m) for hoop layer <paramref name="l"/>: one tie diameter for the outer hoop and
        /// for every earlier inner hoop it overlaps in plan, so overlapping hoops do not share one level.
        /// </summary>
        private static double ComputeAsawerZStaggerM(double[,] asawerX, double[,] asawerY, int l, double tiedrMm)
        {
            // The outer hoop 0, and any hoop clear of it in plan, stay at offset 0.
            if (!(l > 0 && asawerX != null) || asawerY == null) return 0;
            if (!AsawerPlanOverlaps(asawerX, asawerY, 0, l)) return 0;

            // A zero tie size falls back to 0.008 m.
            double t = tiedrMm / 1000.0;
            if (t < 1e-6) t = 0.008;
            double z = t;
            // Adds one more tie diameter for each earlier inner hoop this hoop overlaps. Example:
            // with 10 mm ties, a hoop overlapping the outer hoop and hoop 1 is offset by 0.02 m.
            for (int f = 1; f < l; f++)
            {
                if (AsawerPlanOverlaps(asawerX, asawerY, f, l)) z += t;
            }

            return z;
        }

        /// <summary>
        /// Axis-aligned boxes that only touch still count as overlapping.
        /// </summary>
        private static bool AsawerPlanOverlaps(double[,] asawerX, double[,] asawerY, int a, int b)
        {
            AsawerPlanAabb(asawerX, asawerY, a, out double aMinX, out double aMaxX, out double aMinY, out double aMaxY);
            AsawerPlanAabb(asawerX, asawerY, b, out double bMinX, out double bMaxX, out double bMinY, out double bMaxY);
            return aMaxX >= bMinX && bMaxX >= aMinX && aMaxY >= bMinY && bMaxY >= aMinY;
        }

        /// <summary>
        /// Bounding box of the four corners of hoop idx.
        /// </summary>
        private static void AsawerPlanAabb(double[,] asawerX, double[,] asawerY, int idx, out double minX, out double maxX, out double minY, out double maxY)
        {
            double cx = asawerX[idx, 1];
            double cy = asawerY[idx, 1];
            maxX = minX = cx;
            maxY = minY = cy;
            for (int c = 2; c <= 4; c++)
            {
                cx = asawerX[idx, c];
                cy = asawerY[idx, c];
                if (cx < minX) minX = cx;
                if (cx > maxX) maxX = cx;
                if (cy < minY) minY = cy;
                if (cy > maxY) maxY = cy;
            }
        }
    }
}
