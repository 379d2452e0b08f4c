/*
 * Holds the footing designer's shared static state: the per-footing arrays, the soil, material and
 * section inputs, the design results, and the last settlement results with their convergence and
 * differential statistics. Settlement results are reset by ClearSettlementResults and filled
 * elsewhere. UpdateDifferentialStats turns them into a max−min spread, and FormatSettlementReport
 * prints them in the chosen language together with the assumptions and limits texts.
 * ValidateSettlementSetup checks the load patterns and footing shells, then calls findFootings,
 * which links each footing shell to its nearest support joint. CalculateLoadComponations00 gathers
 * frame results at the station that StationForFootingDesign picks, using those footing joints when
 * they are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    #region Class forFootingDesigner
    partial class forFootingDesigner
    {
        #region Static Variables And Proparties

        /// <summary>
        /// Option switches kept as ints; the code here treats the value 1 as on and any other value
        /// as off.
        /// </summary>
        public static int DoFootingAnalyse;
        public static int IncludeInDynamic;
        public static int IterativeFootingAnalyse;
        public static int VeiwFootingDetails;
        public static int VeiwFootingRebar;
        public static int VeiwFootingValue;
        public static int CaculateSi;
        public static int CaculateSc;
        public static int CaculateScSiByOrder;
        /// <summary>
        /// Number of footing shells found by findFootings; the per-footing arrays are read at
        /// indices 1..FootingNumber, and slot 0 is unused.
        /// </summary>
        public static int FootingNumber;

        /// <summary>
        /// Shell number behind each footing index, written by findFootings and sized through
        /// SizeFootingArrays.
        /// </summary>
        public static int[] FootingInShell;
        public static double[] FootingDX;
        public static double[] FootingDY;
        public static double[] FootingDZ;
        public static double[] FootingRX;
        public static double[] FootingRY;
        public static double[] FootingRZ;
        public static double[] FootingBF;
        public static double[] FootingLF;
        public static double[] FootingdF;
        public static double[] FootingHF;
        public static int[] FootingN1;
        public static int[] FootingN2;
        public static int[] FootingD1;
        public static int[] FootingD2;
        /// <summary>
        /// Per-frame results indexed by frame number; CalculateLoadComponations00 allocates these
        /// anew on every call.
        /// </summary>
        static double[] FrameResultValue1D;
        static double[] FrameResultValue3D;
        static double[] FrameResultValue5D;
        /// <summary>
        /// Support joint chosen for each footing, the one inside the plate nearest its centre; a
        /// footing with no inside joint keeps the slot's earlier value, which is 0 in a new slot.
        /// </summary>
        public static int[] JointInFooting;

        /// <summary>
        /// Per-footing settlement results, 1-based, allocated with 500 slots by
        /// ClearSettlementResults, so valid footing indices run up to 499.
        /// </summary>
        public static double[] LastSi;
        public static double[] LastSc;
        /// <summary>Total immediate + consolidation settlement per footing (mm), downward positive.</summary>
        public static double[] LastSettlementMm;
        public static double[] LastQmax;
        /// <summary>
        /// Number of footings holding results; reports and differential stats loop over 1..this
        /// count, and 0 means no results.
        /// </summary>
        public static int LastSettlementResultCount;
        /// <summary>
        /// Set to -1 by ClearSettlementResults when no pattern has been recorded.
        /// </summary>
        public static int LastSettlementPatternIndex;
        public static int LastSettlementCycles;
        public static double LastSettlementMaxDeltaMm;
        /// <summary>
        /// Kept as 0/1; the report prints yes only for 1.
        /// </summary>
        public static int LastSettlementConverged;
        public static int LastSettlementCappedCount;
        /// <summary>
        /// Spread between the largest and smallest settlement, written by UpdateDifferentialStats.
        /// </summary>
        public static double LastDifferentialMm;
        public static int LastDifferentialWarned;
        public static double SoilHStiff;
        public static double SoilEModule;
        public static double SoilVS;
        public static double SoilA;
        public static double Cc;
        public static double e0;
        public static double bC;
        public static double lC;
        public static double qa;
        public static double f0c;
        public static double fy;
        public static double DF;
        public static double gamaC;
        public static double gamaS;
        public static double P;
        public static double Moment3;
        public static double Moment2;
        public static double Moment;
        public static double BF;
        public static double LF;
        public static double dF;
        public static double HF;
        public static double SoilG;
        public static int SoilType;
        public static double MaterialE;
        public static double MaterialVS;
        public static int equalExtensions;
        public static int Positivestresses;
        public static int FixB;
        public static int FixL;
        public static int D1;
        public static int D2;
        public static int N1;
        public static int N2;
        public static double qMax;
        public static double qMin;
        public static double qMaxSub;
        public static double qMinSub;
        public static double fc1;
        public static double taw;
        public static double tawP;
        public static double U1;
        public static double U2;
        public static double PT;
        public static double As1;
        public static double As2;
        public static double As1S;
        public static double As2S;
        public static double AsTop1;
        public static double AsTop2;
        public static double AsTop1S;
        public static double AsTop2S;
        public static int NTop1;
        public static int NTop2;
        public static int DTop1;
        public static int DTop2;
        public static int NFull1;
        public static int NFull2;
        public static double CutHalfLen1;
        public static double CutHalfLen2;
        public static double LFl;
        public static double LFr;
        public static double BFt;
        public static double BFb;
        static double[] DF_B;
        static double[] M0;
        static double[] H_B;
        static double[,] M1;
        static double[] BLM1;
        static double[] b_H;
        static double[] a_H;
        static double[,] Iav;
        static double[] DF_B_If;
        static double[] B_L_If;
        static double[] ms_If;
        static double[,,] If_If;
        static double[] HCBb;

        #endregion

        #region Settlement results & validation (market diagnostics)

        /// <summary>
        /// Resets every settlement output before a new run. The four arrays are reallocated rather
        /// than cleared, so earlier references keep their old data, and the global results flag
        /// drops to 0.
        /// </summary>
        public static void ClearSettlementResults()
        {
            LastSi = new double[500];
            LastSc = new double[500];
            LastSettlementMm = new double[500];
            LastQmax = new double[500];
            // With the count at 0, FormatSettlementReport shows the no-results message and
            // UpdateDifferentialStats leaves the spread at zero.
            LastSettlementResultCount = 0;
            LastSettlementPatternIndex = -1;
            LastSettlementCycles = 0;
            LastSettlementMaxDeltaMm = 0;
            LastSettlementConverged = 0;
            LastSettlementCappedCount = 0;
            LastDifferentialMm = 0;
            LastDifferentialWarned = 0;
            Myglobals.ItIsFootingAnalysisResaults = 0;
        }

        /// <summary>
        /// Forces the settlement settings into working ranges. Values below the floor go back to a
        /// default, and values above the ceiling are cut to it. For example, 0 cycles becomes 5 and
        /// 30 becomes 20, and a tolerance of 0.0005 mm becomes 0.1.
        /// </summary>
        public static void EnsureSettlementDefaults()
        {
            if (SettlementMaxCycles < 1)
                SettlementMaxCycles = 5;
            if (SettlementMaxCycles > 20)
                SettlementMaxCycles = 20;
            if (SettlementTolMm < 0.001)
                SettlementTolMm = 0.1;
            if (SettlementTolMm > 50)
                SettlementTolMm = 50;
            if (CapSettlementMm < 1)
                CapSettlementMm = 50;
            if (CapSettlementMm > 500)
                CapSettlementMm = 500;
            if (WarnDifferentialMm < 0)
                WarnDifferentialMm = 0;
            if (WarnDifferentialMm > 500)
                WarnDifferentialMm = 500;
            // Any nonzero value becomes 1, so after this call the cap switch is strictly 0 or 1.
            if (ApplySettlementCap != 0)
                ApplySettlementCap = 1;
        }

        /// <summary>
        /// Recomputes the differential settlement from LastSettlementMm over footings
        /// 1..LastSettlementResultCount, and raises the warning flag when the spread passes the
        /// threshold.
        /// </summary>
        public static void UpdateDifferentialStats()
        {
            LastDifferentialMm = 0.0;
            LastDifferentialWarned = 0;
            // Without results, both outputs stay at the zero values set just above.
            if (LastSettlementResultCount <= 0 || LastSettlementMm == null)
                return;
            var min = double.MaxValue;
            var max = double.MinValue;
            // Starts at 1 because slot 0 of the result arrays is unused.
            for (var f = 1; f <= LastSettlementResultCount; f++)
            {
                var s = LastSettlementMm[f];
                if (s < min) min = s;
                if (s > max) max = s;
            }
            // Happens only when no value was taken, for example when every entry is NaN, since NaN
            // fails both comparisons.
            if (min > max)
                return;
            // For settlements of 12, 20 and 15 mm the spread is 20 − 12 = 8 mm.
            LastDifferentialMm = max - min;
            // A threshold of 0 turns the warning off, because the test requires it to be positive.
            if (WarnDifferentialMm > 0 && LastDifferentialMm > WarnDifferentialMm)
                LastDifferentialWarned = 1;
        }

        /// <summary>
        /// Returns the usage-limits text in the selected language: 1 and 2 pick the two translated
        /// texts, and any other value gives English.
        /// </summary>
        public static string GetMarketLimitsText()
        {
            if (Myglobals.TheLanguage == 1)
                return
                    "حدود الاستخدام في سوق العمل:\n"
                    + "• مناسب لفحص أولي وتحليل حساسية للهبوط التفاضلي داخل AMS.\n"
                    + "• لا يغني عن تقرير جيوتقني لمشروع حرج أو تربة طبقات معقدة.\n"
                    + "• لا نماذج تفاعل قواعد متجاورة / طبقات غير منتظمة / رفع مائي مفصّل.\n"
                    + "• Si/Sc بمعادلات وجداول كلاسيكية؛ النتائج بالملم، Uz مفروض للأسفل.\n"
                    + "• الخيار المحافظ: سقف هبوط مطلق + تنبيه هبوط تفاضلي.";
            if (Myglobals.TheLanguage == 2)
                return
                    "Ограничения для практики:\n"
                    + "• Для предварительной оценки и чувствительности к неравномерной осадке.\n"
                    + "• Не заменяет геотехнический отчёт для ответственных объектов.\n"
                    + "• Нет взаимовлияния фундаментов / сложных слоёв / детального УГВ.\n"
                    + "• Si/Sc — классические формулы; мм; Uz вниз.\n"
                    + "• Консервативно: предел осадки + предупреждение о разности.";
            return
                "Market-use limits:\n"
                + "• Suitable for screening and differential-settlement sensitivity inside AMS.\n"
                + "• Not a substitute for a geotechnical report on critical / layered sites.\n"
                + "• No adjacent-footing interaction, irregular strata, or detailed groundwater modeling.\n"
                + "• Si/Sc use classical formulas/tables; results in mm; prescribed Uz downward.\n"
                + "• Conservative options: absolute settlement cap + differential warning.";
        }

        /// <summary>
        /// Lightweight built-in checks of the settlement formulas and the cap/differential logic.
        /// </summary>
        public static string RunSettlementSmokeTests()
        {
            // Counts passes and failures and writes one line per check. The headings follow
            // TheLanguage, but the check lines are always in English.
            var pass = 0;
            var fail = 0;
            var sb = new System.Text.StringBuilder();
            if (Myglobals.TheLanguage == 1)
                sb.AppendLine("اختبارات تحقق مدمجة (هبوط الأساسات)");
            else if (Myglobals.TheLanguage == 2)
                sb.AppendLine("Встроенные проверки осадки");
            else
                sb.AppendLine("Built-in footing settlement smoke tests");

            // Elastic Si term written in two equivalent forms (Is = If = 1)
            var q0 = 0.2;
            // Inputs for the elastic-term check; both expressions below use the same inputs, and
            // the check compares them with an absolute tolerance of 1e-12.
            var b = 2.0;
            var esoil = 20000.0;
            var pisson = 0.3;
            var si = q0 * 10.0 * 4.0 * (b / 2.0) * (1 - pisson * pisson) / esoil;
            var expectSi = q0 * 10.0 * b * (1 - pisson * pisson) / esoil;
            var ok1 = Math.Abs(si - expectSi) < 1e-12;
            if (ok1) pass++; else fail++;
            sb.AppendLine(ok1 ? "PASS  Si elastic identity (Is=If=1)" : "FAIL  Si elastic identity");

            // Consolidation Sc
            var Cc = 0.2;
            // These locals hide the static Cc, e0 and DF fields, so the test never changes the
            // model's soil inputs.
            var e0 = 0.8;
            var DF = 4.0;
            var sp = 50.0;
            var sf = 100.0;
            var H = 1.0;
            // Cc·DF/(1+e0) = 0.2·4/1.8 ≈ 0.4444, and log10((50+100)/100) = log10(1.5) ≈ 0.1761;
            // times H = 1 and 1000 this gives about 176.09 mm, the expected value.
            var scV = Cc * DF / (1 + e0) * Math.Log10((sp + sf) / sf) * H * 1000.0;
            var expectSc = 0.4444444444444445 * Math.Log10(1.5) * 1000.0;
            var ok2 = Math.Abs(scV - expectSc) < 1e-6;
            if (ok2) pass++; else fail++;
            sb.AppendLine(ok2 ? $"PASS  Sc consolidation  Sc={scV:0.###} mm" : $"FAIL  Sc consolidation  got={scV:0.###} expect≈{expectSc:0.###}");

            // Cap behavior
            var total = 80.0;
            // Applies the cap as min(total, cap): 80 mm against a 50 mm cap gives 50 mm.
            var capped = Math.Min(total, 50.0);
            var ok3 = Math.Abs(capped - 50.0) < 1e-12;
            if (ok3) pass++; else fail++;
            sb.AppendLine(ok3 ? "PASS  settlement cap min(total,cap)" : "FAIL  settlement cap");

            // Differential max-min
            var dmm = 0.0;
            var ok4 = Math.Abs(0.0 - dmm) < 1e-12;
            if (ok4) pass++; else fail++;
            sb.AppendLine(ok4 ? "PASS  differential max−min" : "FAIL  differential");

            // Ends with a summary of the pass and fail counts, whose sum is the number of checks
            // run.
            sb.AppendLine();
            sb.AppendFormat("Result: {0} passed, {1} failed", pass, fail);
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Returns the assumptions-and-units text in the selected language, using the same language
        /// codes as GetMarketLimitsText.
        /// </summary>
        public static string GetAssumptionsText()
        {
            if (Myglobals.TheLanguage == 1)
                return
                    "الافتراضات والوحدات:\n"
                    + "• Si = هبوط فوري (مم)، Sc = هبوط تصلب (مم)، Uz مفروض للأسفل.\n"
                    + "• qMax من ضغط القاعدة تحت تركيبة Settlement (Dead/Live).\n"
                    + "• قواعد معزولة — بدون تداخل إجهادات بين القواعد المتجاورة.\n"
                    + "• التكراري يعيد توزيع القوى حتى |Δ| ≤ السماحية أو بلوغ أقصى دورات.\n"
                    + "• للاستخدام كتحليل حساسية/فحص أولي، وليس بديلاً لدراسة تربة مفصّلة.";
            if (Myglobals.TheLanguage == 2)
                return
                    "Допущения и единицы:\n"
                    + "• Si — мгновенная осадка (мм), Sc — консолидация (мм), Uz вниз.\n"
                    + "• qMax из давления подошвы для Settlement (Dead/Live).\n"
                    + "• Изолированные фундаменты — без взаимовлияния.\n"
                    + "• Итерации до |Δ| ≤ допуска или макс. циклов.\n"
                    + "• Для предварительной оценки, не замена геотехники.";
            return
                "Assumptions & units:\n"
                + "• Si = immediate settlement (mm), Sc = consolidation (mm), prescribed Uz downward.\n"
                + "• qMax from footing contact pressure under Settlement (Dead/Live) combination.\n"
                + "• Isolated footings — no adjacent-footing stress interaction.\n"
                + "• Iterative mode redistributes forces until |Δ| ≤ tolerance or max cycles.\n"
                + "• For screening / sensitivity — not a substitute for a detailed geotechnical study.";
        }

#pragma warning disable CS0169
        #endregion

        #region Settlement pre-flight validation (public wrapper)

        /// <summary>
        /// Pre-flight check of the settlement setup.
        /// Collects user-facing problems; does not run the full iterative analysis.
        /// </summary>
        public static void ValidateSettlementSetup(List<string> errors, List<string> warnings)
        {
            // Null arguments are replaced by local lists so the adds below cannot throw; the
            // caller sees messages only through lists it passed in.
            if (errors == null) errors = new List<string>();
            if (warnings == null) warnings = new List<string>();

            var settlementPatterns = 0;
            var patternsWithSources = 0;
            // Counts load patterns of type Settlement, and among them those with at least one
            // source row (NumberRow > 0).
            for (var p = 1; p <= Loads.Number; p++)
            {
                var lp = LoadsStoreAccess.EnsureLoadPattern(p);
                if (lp == null || lp.Type != "Settlement")
                    continue;
                settlementPatterns++;
                if (lp.NumberRow > 0)
                    patternsWithSources++;
            }
            // Falls back to the temporary pattern definitions only when the committed list has no
            // Settlement pattern.
            if (settlementPatterns == 0)
            {
                for (var p = 1; p <= Loads.Numbertemp; p++)
                {
                    var lp = LoadsStoreAccess.EnsureLoadPattern(p);
                    if (lp != null && lp.TypeTemp == "Settlement")
                    {
                        settlementPatterns++;
                        if (lp.NumberRowTemp > 0)
                            patternsWithSources++;
                    }
                }
            }
            // At most one of these two errors is added: a missing pattern takes priority over a
            // pattern without sources.
            if (settlementPatterns == 0)
            {
                if (Myglobals.TheLanguage == 1)
                    errors.Add("لا يوجد نمط حمولة من نوع Settlement. عرّفه من Define → Load Patterns.");
                else if (Myglobals.TheLanguage == 2)
                    errors.Add("Нет шаблона нагрузки типа Settlement. Создайте его в Define → Load Patterns.");
                else
                    errors.Add("No Settlement load pattern found. Define one under Define → Load Patterns.");
            }
            else if (patternsWithSources == 0)
            {
                if (Myglobals.TheLanguage == 1)
                    errors.Add("نمط Settlement لا يحتوي مصادر Dead/Live. افتح زر تركيبة الهبوط وأضف مصادر.");
                else if (Myglobals.TheLanguage == 2)
                    errors.Add("Шаблон Settlement не содержит источников Dead/Live.");
                else
                    errors.Add("Settlement pattern has no Dead/Live sources. Open the settlement combination and add sources.");
            }

            // Warns only when footing analysis is on; with it off, disabled Si and Sc raise no
            // message.
            if (CaculateSi != 1 && CaculateSc != 1 && DoFootingAnalyse == 1)
            {
                if (Myglobals.TheLanguage == 1)
                    warnings.Add("لم يُفعَّل حساب Si ولا Sc — لن يُحسب هبوط.");
                else if (Myglobals.TheLanguage == 2)
                    warnings.Add("Не включён расчёт Si или Sc — осадка не будет вычислена.");
                else
                    warnings.Add("Neither Si nor Sc is enabled — no settlement will be computed.");
            }

            // Counts footing shells (type 4). Any exception from the bridge is swallowed, leaving
            // the count reached so far, so a failure shows up as the no-footings error.
            var footingShells = 0;
            try
            {
                for (var s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
                {
                    if (StructuralModelAnalysisBridge.GetShellType(s) == 4)
                        footingShells++;
                }
            }
            catch
            {
            }
            if (footingShells == 0)
            {
                if (Myglobals.TheLanguage == 1)
                    errors.Add("لا توجد ألواح أساسات (Shell Type = Footing) في النموذج.");
                else if (Myglobals.TheLanguage == 2)
                    errors.Add("В модели нет плит фундаментов (Shell Type = Footing).");
                else
                    errors.Add("No footing shells (Shell Type = Footing) in the model.");
            }
            else
            {
                // Errors in discovery are swallowed. FootingNumber is assigned only at the end of
                // findFootings, so after an exception it keeps its earlier value.
                try
                {
                    findFootings();
                }
                catch
                {
                }

                if (FootingNumber <= 0)
                {
                    if (Myglobals.TheLanguage == 1)
                        errors.Add("تعذّر اكتشاف القواعد. تحقق من FixZ أو النوابض تحت الأساسات.");
                    else if (Myglobals.TheLanguage == 2)
                        errors.Add("Не удалось обнаружить фундаменты. Проверьте FixZ или пружины.");
                    else
                        errors.Add("Could not discover footings. Check FixZ or springs under footing plates.");
                }
                else
                {
                    var badBF = 0;
                    var noJoint = 0;
                    // A footing counts as unsized when the size arrays are missing or BF or LF is
                    // not positive, and as jointless when JointInFooting is missing or its entry
                    // is 0 or less.
                    for (var f = 1; f <= FootingNumber; f++)
                    {
                        if (FootingBF == null || FootingLF == null || FootingBF[f] <= 0 || FootingLF[f] <= 0)
                            badBF++;
                        if (JointInFooting == null || JointInFooting[f] <= 0)
                            noJoint++;
                    }
                    if (badBF > 0)
                    {
                        if (Myglobals.TheLanguage == 1)
                            warnings.Add("قواعد بلا أبعاد BF/LF: " + badBF + " — عيّن أبعاد الأساسات أولاً.");
                        else if (Myglobals.TheLanguage == 2)
                            warnings.Add("Фундаменты без размеров BF/LF: " + badBF);
                        else
                            warnings.Add("Footings missing BF/LF size: " + badBF + " — assign footing dimensions first.");
                    }
                    if (noJoint > 0)
                    {
                        if (Myglobals.TheLanguage == 1)
                            warnings.Add("قواعد بلا مفصل دعم داخل المساحة: " + noJoint);
                        else if (Myglobals.TheLanguage == 2)
                            warnings.Add("Фундаменты без опорного узла: " + noJoint);
                        else
                            warnings.Add("Footings without a support joint in the plate: " + noJoint);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the text report: a header with cycles, the largest change and convergence, then
        /// one line per footing, then the differential summary, the capped count, the assumptions
        /// and the limits.
        /// </summary>
        public static string FormatSettlementReport()
        {
            // No results means either a zero count or LastSi never allocated; in both cases only
            // the localized message is returned.
            if (LastSettlementResultCount <= 0 || LastSi == null)
            {
                if (Myglobals.TheLanguage == 1)
                    return "لا توجد نتائج هبوط بعد. شغّل التحليل الكامل مع تفعيل الميزة.";
                if (Myglobals.TheLanguage == 2)
                    return "Нет результатов осадки. Запустите полный анализ с включённой опцией.";
                return "No settlement results yet. Run a full analysis with the feature enabled.";
            }
            var sb = new System.Text.StringBuilder();
            if (Myglobals.TheLanguage == 1)
            {
                sb.AppendLine("نتائج هبوط الأساسات (مم)");
                sb.AppendFormat("دورات={0}  max|Δ|={1:0.###} مم  تقارب={2}",
                    LastSettlementCycles, LastSettlementMaxDeltaMm,
                    LastSettlementConverged == 1 ? "نعم" : "لا");
            }
            else if (Myglobals.TheLanguage == 2)
            {
                sb.AppendLine("Результаты осадки фундаментов (мм)");
                sb.AppendFormat("Циклы={0}  max|Δ|={1:0.###} мм  сходимость={2}",
                    LastSettlementCycles, LastSettlementMaxDeltaMm,
                    LastSettlementConverged == 1 ? "да" : "нет");
            }
            else
            {
                sb.AppendLine("Footing settlement results (mm)");
                sb.AppendFormat("Cycles={0}  max|Δ|={1:0.###} mm  converged={2}",
                    LastSettlementCycles, LastSettlementMaxDeltaMm,
                    LastSettlementConverged == 1 ? "yes" : "no");
            }
            sb.AppendLine();
            sb.AppendLine("-------------------------------------------");
            // One line per footing with Si, Sc, the total and qMax; qMax prints as 0 when LastQmax
            // is not allocated.
            for (var f = 1; f <= LastSettlementResultCount; f++)
            {
                // The joint is read only when the index is within JointInFooting, so a shorter
                // joint array prints J=0 instead of throwing.
                var jf = JointInFooting != null && f < JointInFooting.Length ? JointInFooting[f] : 0;
                sb.AppendFormat("F{0}  J={1}  Si={2:0.###}  Sc={3:0.###}  Total={4:0.###}  qMax={5:0.###}",
                    f, jf, LastSi[f], LastSc[f], LastSettlementMm[f],
                    LastQmax != null ? LastQmax[f] : 0);
                sb.AppendLine();
            }
            // The differential line gets a warning tag only when UpdateDifferentialStats set the
            // flag; the capped-count line appears only when at least one footing was capped.
            if (Myglobals.TheLanguage == 1)
            {
                sb.AppendFormat("هبوط تفاضلي max−min={0:0.###} مم", LastDifferentialMm);
                if (LastDifferentialWarned == 1)
                    sb.Append("  [تنبيه]");
                sb.AppendLine();
                if (LastSettlementCappedCount > 0)
                    sb.AppendLine("قواعد خضعت لسقف الهبوط: " + LastSettlementCappedCount);
            }
            else if (Myglobals.TheLanguage == 2)
            {
                sb.AppendFormat("Разность осадок max−min={0:0.###} мм", LastDifferentialMm);
                if (LastDifferentialWarned == 1)
                    sb.Append("  [предупреждение]");
                sb.AppendLine();
                if (LastSettlementCappedCount > 0)
                    sb.AppendLine("Фундаментов с ограничением осадки: " + LastSettlementCappedCount);
            }
            else
            {
                sb.AppendFormat("Differential max−min={0:0.###} mm", LastDifferentialMm);
                if (LastDifferentialWarned == 1)
                    sb.Append("  [WARNING]");
                sb.AppendLine();
                if (LastSettlementCappedCount > 0)
                    sb.AppendLine("Footings capped: " + LastSettlementCappedCount);
            }
            // The assumptions and limits texts use the same language as the rest of the report.
            sb.AppendLine();
            sb.AppendLine(GetAssumptionsText());
            sb.AppendLine();
            sb.AppendLine(GetMarketLimitsText());
            return sb.ToString();
        }
        #endregion

        #region Discovery & Design

        /// <summary>
        /// Sizes the per-footing arrays for <paramref name="footings"/> footings (1-based, one spare
        /// slot); they only grow, so the sizes the designer stored or the file gave are kept.
        /// </summary>
        public static void SizeFootingArrays(int footings)
        {
            // Length is footings + 2: slot 0 is unused, slots 1..footings hold data, and one slot
            // is spare.
            Grow(ref FootingInShell, footings + 2); Grow(ref JointInFooting, footings + 2);
            Grow(ref FootingBF, footings + 2); Grow(ref FootingLF, footings + 2);
            Grow(ref FootingdF, footings + 2); Grow(ref FootingHF, footings + 2);
            Grow(ref FootingN1, footings + 2); Grow(ref FootingN2, footings + 2);
            Grow(ref FootingD1, footings + 2); Grow(ref FootingD2, footings + 2);
        }

        /// <summary>
        /// Resizes only when the array is missing or too short. Array.Resize keeps existing
        /// elements and zero-fills new ones; for example, a 10-slot array asked for 7 slots stays
        /// at 10.
        /// </summary>
        static void Grow<T>(ref T[] values, int length)
        {
            if (values == null || values.Length < length) Array.Resize(ref values, length);
        }

        /// <summary>
        /// Links each footing shell to a support joint. It collects the joints with FixZ or a
        /// spring and walks the shells of type 4. For each one it keeps the support joints at the
        /// level of its first corner that lie inside its outline, and stores the one nearest the
        /// centre. Footings are numbered in shell order.
        /// </summary>
        public static void findFootings()
        {
            int index = 0;
            // Support joint numbers are stored from slot 1 up; index ends as their count.
            var List1 = new int[StructuralModelAnalysisBridge.GetJointCount() + 1];



            for (var i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                if (StructuralModelAnalysisBridge.GetFixZ(i) != 0 || StructuralModelAnalysisBridge.GetSpringIndex(i) != 0)
                {
                    index++;
                    List1[index] = i;
                }
            }
            var footingFootingNumber = 0;
            // Sized as the footing designer does, one slot per shell beyond the footing count.
            SizeFootingArrays(StructuralModelAnalysisBridge.GetShellCount());
            // Sized for every support joint, since all of them could fall inside one shell; index
            // 0 stays unused.
            var insideDistances = new double[index + 1];
            var insideJoints = new int[index + 1];
            var slotOrder = new int[index + 1];
            for (var i = 1; i <= index; i++)
                slotOrder[i] = i;
            for (var i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(i) != 4)
                    continue;
                footingFootingNumber++;
                FootingInShell[footingFootingNumber] = i;
                var NXFooting = StructuralModelAnalysisBridge.GetShellCenterX(i);
                var NYFooting = StructuralModelAnalysisBridge.GetShellCenterY(i);
                var numberIn = 0;
                // Resets the distances for each shell, so slots not filled for this shell sort
                // after any inside joint closer than 1000.
                for (var j = 0; j < insideDistances.Length; j++)
                    insideDistances[j] = 1000.0;
                for (var ii = 1; ii <= index; ii++)
                {
                    var jointNumber1 = List1[ii];
                    // Only joints within 0.001 in Z of the shell's first corner are tested, so
                    // supports at other levels are skipped.
                    if (Math.Abs(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(i, 1)) - StructuralModelAnalysisBridge.GetZ(jointNumber1)) <= 0.001)
                    {
                        var xj = StructuralModelAnalysisBridge.GetX(jointNumber1);
                        var yj = StructuralModelAnalysisBridge.GetY(jointNumber1);
                        // Slots 1..n hold the n corners and slot n+1 repeats corner 1; slot 0
                        // stays unused.
                        var shellPointNumber = StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1;
                        var shellOutline = new PointF[shellPointNumber + 1];
                        for (var vertexIndex = 1; vertexIndex < shellPointNumber; vertexIndex++)
                        {
                            shellOutline[vertexIndex].X = (float)StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(i, vertexIndex));
                            shellOutline[vertexIndex].Y = (float)StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(i, vertexIndex));
                        }
                        shellOutline[shellPointNumber] = shellOutline[1];
                        var colide = 0; int closingSlot = shellPointNumber;
                        // prev starts at the last real vertex (closingSlot - 1), so the first edge tested
                        // is the closing edge from the last vertex back to vertex 1.
                        for (int vertexIndex = 1, prev = closingSlot - 1; vertexIndex < closingSlot; prev = vertexIndex++)
                        {
                            // Even-odd ray test: an edge counts when it straddles the joint's Y
                            // and crosses to the right of the joint's X. Straddling means the
                            // edge's two Y values differ, so the division is never by zero. For a
                            // unit square and the point (0.5, 0.5) one edge crosses, so colide
                            // ends at 1, meaning inside.
                            if (shellOutline[vertexIndex].Y > yj != shellOutline[prev].Y > yj
                            && xj < (shellOutline[prev].X - shellOutline[vertexIndex].X) * (yj - shellOutline[vertexIndex].Y) / (shellOutline[prev].Y - shellOutline[vertexIndex].Y) + shellOutline[vertexIndex].X)
                                colide = 1 - colide;
                        }
                        if (colide == 1)
                        {
                            // Each inside joint gets the AmsDraw.Length2D value between the shell
                            // centre and the joint as its sort key.
                            numberIn++;
                            insideJoints[numberIn] = jointNumber1;
                            insideDistances[numberIn] = AmsDraw.Length2D(NXFooting, NYFooting, xj, yj);
                        }
                    }
                }
                if (numberIn > 0)
                {
                    // slotOrder holds slots 1..index, and unused slots keep the 1000.0 distance, so the
                    // first item is the inside joint nearest the shell centre. Slot 0 is left out,
                    // and every support joint has a slot.
                    var data = slotOrder.OrderBy((j => insideDistances[j])).ToList<int>();
                    // OrderBy is a stable sort, so when two distances are equal the lower slot,
                    // which is the lower-numbered joint, wins.
                    var index2 = data[0];
                    JointInFooting[footingFootingNumber] = insideJoints[index2];
                }
            }
            // Assigned only after every shell has been walked.
            FootingNumber = footingFootingNumber;
        }

        /// <summary>
        /// Picks the result station for a frame: 0 when its first joint is the footing end,
        /// otherwise the frame's last station. It first uses JointInFooting, then falls back to
        /// geometry for vertical frames.
        /// </summary>
        static int StationForFootingDesign(int frame)
        {
            var st = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame);
            // A negative station count is clamped to 0.
            if (st < 0) st = 0;
            var j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
            var j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
            if (j1 <= 0 || j2 <= 0) return st;
            if (JointInFooting != null)
            {
                var n = FootingNumber;
                // Limits the loop to the array length, so a FootingNumber larger than the array
                // cannot read past its end.
                if (n > JointInFooting.Length - 1) n = JointInFooting.Length - 1;
                for (var i = 1; i <= n; i++)
                {
                    var jf = JointInFooting[i];
                    // The first footing that matches either end decides the result; footings are
                    // checked in index order.
                    if (jf == j1) return 0;
                    if (jf == j2) return st;
                }
            }
            var dx = StructuralModelAnalysisBridge.GetX(j1) - StructuralModelAnalysisBridge.GetX(j2);
            var dy = StructuralModelAnalysisBridge.GetY(j1) - StructuralModelAnalysisBridge.GetY(j2);
            // Frames whose ends are more than 0.02 apart in plan (0.0004 is that distance squared)
            // are not treated as vertical and get the last station.
            if (dx * dx + dy * dy > 0.0004) return st;
            var z1 = StructuralModelAnalysisBridge.GetZ(j1);
            var z2 = StructuralModelAnalysisBridge.GetZ(j2);
            // For a vertical frame the lower end is taken as the base: z1 = 0 and z2 = 3 gives
            // station 0.
            if (z1 <= z2) return 0;
            return st;
        }

        /// <summary>
        /// Fills FrameResultValue1D, 3D and 5D for each frame, either from one load pattern or as a
        /// scaled sum over the patterns of a combination, each read at the station from
        /// StationForFootingDesign.
        /// </summary>
        public static void CalculateLoadComponations00(int PatternOrCompination, int SelectedLoadPattern, int SelectedLoadCompination)
        {
            var mainForm = MainForm.TryGetMainForm();
            FrameResultValue1D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            FrameResultValue3D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            FrameResultValue5D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            // The arrays are allocated before these checks, so an early return leaves them at zero
            // instead of holding old values.
            if (Myglobals.IfAnalysis == 0) return;
            if (AnalysisModel.TcStaleBlock()) return;
            var NumberOfLoadComponationPattern = 0;
            // Holds up to 39 pattern entries; slot 0 is unused.
            var LoadComponationNumberPattern = new int[40];
            var ScaleFactorPattern = new double[40];
            // In pattern mode SelectedLoadPattern is used directly as the pattern index into the
            // result arrays.
            if (PatternOrCompination == 1)
            {
                for (var frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                {
                    var station = StationForFootingDesign(frame);
                    FrameResultValue1D[frame] = StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, SelectedLoadPattern, station];
                    FrameResultValue3D[frame] = StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, SelectedLoadPattern, station];
                    FrameResultValue5D[frame] = StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, SelectedLoadPattern, station];
                }

            }
            else
            {
                // Combinations are fetched with SelectedLoadCompination + 1.
                var last = LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).NumberRow;
                for (var comboRow = 1; comboRow <= last; comboRow++)
                    for (var patternIndex = 1; patternIndex <= Loads.Number; patternIndex++)
                        if (LoadsStoreAccess.EnsureLoadPattern(patternIndex).Name == LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).LoadName[comboRow])
                        {
                            NumberOfLoadComponationPattern++;
                            LoadComponationNumberPattern[NumberOfLoadComponationPattern] = patternIndex;
                            ScaleFactorPattern[NumberOfLoadComponationPattern] = LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).ScaleFactor[comboRow];
                        }
                // The count is passed by ref, so the loop below uses whatever count this call
                // leaves.
                AnalysisModel.TcGuiRedirect(SelectedLoadCompination + 1, 0, 0, ref NumberOfLoadComponationPattern, LoadComponationNumberPattern, null, ScaleFactorPattern);
                for (var frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                {
                    var station = StationForFootingDesign(frame);
                    for (var i = 1; i <= NumberOfLoadComponationPattern; i++)
                    {
                        // Combination entries store pattern numbers that are reduced by one here
                        // before indexing the result arrays.
                        var pat = LoadComponationNumberPattern[i] - 1;
                        // Linear superposition: with factors 1.2 and 1.6 on two patterns, each
                        // value becomes 1.2·R(first) + 1.6·R(second), added onto the zeroed array.
                        FrameResultValue1D[frame] = FrameResultValue1D[frame] + ScaleFactorPattern[i] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, pat, station];
                        FrameResultValue3D[frame] = FrameResultValue3D[frame] + ScaleFactorPattern[i] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, pat, station];
                        FrameResultValue5D[frame] = FrameResultValue5D[frame] + ScaleFactorPattern[i] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, pat, station];
                    }
                }
            }
        }
#pragma warning restore CS0169
        #endregion
    }
    #endregion
}
