/*
 * Keeps the model's time-history functions in a committed list and a working draft, builds point
 * series for the sine, cosine, ramp, sawtooth and triangular kinds, reads point files, and
 * synthesizes records matched to a response spectrum. A dialog session calls BeginEdit to copy the
 * committed list into the draft, edits it through the Draft methods, and then calls Commit to copy
 * the draft back. WriteBlock and ReadBlock save and load only the committed list. The generators
 * and ReadFile write straight into a function's Time and Value lists and return null or a message.
 * MatchFrequency chains CopySeries, Resample, PseudoSpectralAcceleration and a forward FFT,
 * per-bin scaling and inverse FFT to replace a function's points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace MIBEZO
{
    // Time-function library (ETABS Properties > Functions > Time History).
    internal static class TimeHistory
    {
        /// <summary>
        /// Caps the draft list: AddDraft ignores additions beyond it, and ReadBlock throws on a
        /// saved block that declares more.
        /// </summary>
        public const int MaxFunctions = 30;
        /// <summary>
        /// The generators refuse parameters that would exceed this count. CopySeries,
        /// ExpandPeriodic and ReadFile stop once they reach it, and WriteOne and ReadOne write or
        /// keep at most this many pairs.
        /// </summary>
        public const int MaxPoints = 5000;       // points kept per function
        /// <summary>
        /// UnitScale multiplies by this for g to m/s2 and divides by it for the reverse.
        /// </summary>
        public const double Gravity = 9.80665;   // g -> m/s2, the converter
        /// <summary>
        /// CreateDefault stores this text as the ReferenceName of every new Matched function.
        /// </summary>
        public const string ProgramDefault = "Program Default";

        // Function kinds. Numbering is permanent: it is saved with the model.
        public const int FromFile = 0;
        public const int User = 1;
        public const int Sine = 2;
        public const int Cosine = 3;
        public const int Ramp = 4;
        public const int Sawtooth = 5;
        public const int Triangular = 6;
        /// <summary>
        /// CopySeries repeats the stored points of this kind Cycles times instead of returning them
        /// once.
        /// </summary>
        public const int UserPeriodic = 7;
        /// <summary>
        /// Generate builds no points for this kind; they come from MatchFrequency.
        /// </summary>
        public const int Matched = 8;

        // Committed functions, indexed by function number.
        private static readonly List<ThFunction> _live = new List<ThFunction>();
        // Dialog-session working copy.
        private static readonly List<ThFunction> _draft = new List<ThFunction>();

        public static readonly Color[] DampingColors = new Color[]
        {
            Color.Red, Color.Blue, Color.Green, Color.Magenta, Color.Orange,
            Color.Cyan, Color.Brown, Color.DarkViolet, Color.Black, Color.Gray,
            Color.DarkCyan, Color.Olive
        };

        /// <summary>
        /// Count reports the committed list and DraftCount the dialog copy; the two can differ
        /// between BeginEdit and Commit.
        /// </summary>
        public static int Count { get { return _live.Count; } }
        public static int DraftCount { get { return _draft.Count; } }

        /// <summary>
        /// Empties both the committed list and the draft, leaving no functions at all.
        /// </summary>
        public static void Clear()
        {
            _live.Clear();
            _draft.Clear();
        }

        // ====================================================================
        //  Session
        // ====================================================================

        public static void BeginEdit()
        {
            // Discards any earlier draft and refills it with a Clone of every committed function
            // in the same order, so draft indexes equal function numbers when a session starts.
            _draft.Clear();
            for (int i = 0; i < _live.Count; i++) _draft.Add(_live[i].Clone());
        }

        public static void Commit()
        {
            // Replaces the whole committed list with clones of the draft. Additions and deletions
            // made in the draft take effect only here, and the draft stays in place afterwards.
            _live.Clear();
            for (int i = 0; i < _draft.Count; i++) _live.Add(_draft[i].Clone());
        }

        public static string DraftName(int index)
        {
            // An out-of-range index and a null name both give an empty string rather than
            // throwing.
            if (index < 0 || index >= _draft.Count) return "";
            return _draft[index].Name ?? "";
        }

        public static ThFunction GetDraft(int index)
        {
            // Returns a Clone rather than the stored entry, and makes no range check, so a bad
            // index throws from the list.
            return _draft[index].Clone();
        }

        public static void SetDraft(int index, ThFunction function)
        {
            // The index must already exist in the draft; a null argument throws when Clone is
            // called on it.
            _draft[index] = function.Clone();
        }

        public static void AddDraft(ThFunction function)
        {
            // Once the draft holds MaxFunctions (30) entries the addition is dropped with no
            // signal, so callers that need feedback must check DraftCount first.
            if (_draft.Count >= MaxFunctions) return;
            _draft.Add(function.Clone());
        }

        public static void DeleteDraft(int index)
        {
            // Out-of-range deletes are ignored. Later entries shift down by one, so every function
            // number after the deleted one changes.
            if (index < 0 || index >= _draft.Count) return;
            _draft.RemoveAt(index);
        }

        // ====================================================================
        //  Definition helpers
        // ====================================================================

        // Displayed type name for each kind.
        public static string TypeName(int type)
        {
            // Kind numbers outside 0..8 fall to the default branch and display as User.
            switch (type)
            {
                case FromFile: return ThText.S("From File", "من ملف", "Из файла");
                case User: return ThText.S("User", "مستخدم", "Пользователь");
                case Sine: return ThText.S("Sine", "جيب", "Синус");
                case Cosine: return ThText.S("Cosine", "جيب تمام", "Косинус");
                case Ramp: return ThText.S("Ramp", "منحدر", "Линейный рост");
                case Sawtooth: return ThText.S("Sawtooth", "سن المنشار", "Пила");
                case Triangular: return ThText.S("Triangular", "مثلثية", "Треугольная");
                case UserPeriodic: return ThText.S("User Periodic", "دورية من المستخدم", "Периодическая");
                case Matched: return ThText.S("Matched to Response Spectrum", "مطابقة لطيف الاستجابة",
                    "Согласованная со спектром");
                default: return ThText.S("User", "مستخدم", "Пользователь");
            }
        }

        // A new function of a kind, named uniquely within the draft list.
        public static ThFunction CreateDefault(int type)
        {
            // The name is unique only against the current draft. The generating kinds get their
            // points at once, and the message Generate could return is discarded, because every
            // default set below passes its checks.
            ThFunction f = new ThFunction();
            f.Type = type;
            f.Name = NextName();

            // Example: a 1 s period, 20 steps and 5 cycles give 101 points, 0.05 s apart, ending
            // at 5 s.
            if (type == Sine || type == Cosine)
            {
                f.Period = 1.0;
                f.Steps = 20;
                f.Cycles = 5;
                f.Amplitude = 1.0;
                Generate(f);
            }
            else if (type == Ramp)
            {
                // Generate gives three points here: (0, 0), (1, 1) and (10, 1).
                f.RampTime = 1.0;
                f.Amplitude = 1.0;
                f.MaxTime = 10.0;
                Generate(f);
            }
            else if (type == Sawtooth)
            {
                // A RampTime of 0.1 sits below a quarter of the 1 s period, as GenerateSaw
                // requires; 5 cycles give 31 points.
                f.Period = 1.0;
                f.RampTime = 0.1;
                f.Cycles = 5;
                f.Amplitude = 1.0;
                Generate(f);
            }
            else if (type == Triangular)
            {
                // Five cycles of four points plus the start point give 21 points that end at 5 s.
                f.Period = 1.0;
                f.Cycles = 5;
                f.Amplitude = 1.0;
                Generate(f);
            }
            else if (type == UserPeriodic)
            {
                // No points are generated for this kind; with Cycles at 1, CopySeries returns the
                // entered segment once.
                f.Cycles = 1;
            }
            else if (type == Matched)
            {
                // The defaults 0.01 and 100 Hz equal the fallbacks that MatchFrequency and
                // HistorySpectrum apply to an invalid range. Unit code 0 is g in UnitScale, so
                // both units at 0 give a spectrum scale of 1.
                f.FreqMin = 0.01;
                f.FreqMax = 100.0;
                f.ReferenceName = ProgramDefault;
                f.SpecUnit = 0;    // A/g
                f.HistUnit = 0;    // g
                // Suggest Spectrum 1 as the target if one exists.
                if (Spectrum.Number >= 1 && Spectrum.Name != null &&
                    Spectrum.Name.Length > 1 && !string.IsNullOrEmpty(Spectrum.Name[1]))
                    f.TargetSpectrum = Spectrum.Name[1];
            }
            else if (type == FromFile)
            {
                // FromFile defaults: one value per line, 0.02 s spacing when the file holds values
                // only, and 10-character fixed-width columns.
                f.PointsPerLine = 1;
                f.EqualDt = 0.02;
                f.CharsPerItem = 10;
            }
            return f;
        }

        /// <summary>
        /// Tries Func1, Func2, ... and returns the first name not already in the draft, ignoring
        /// case. The draft never holds more than 30 entries, so a free name turns up within the
        /// first 31 candidates.
        /// </summary>
        private static string NextName()
        {
            for (int i = 1; i < 10000; i++)
            {
                string name = "Func" + i.ToString(CultureInfo.InvariantCulture);
                bool taken = false;
                for (int j = 0; j < _draft.Count; j++)
                {
                    if (string.Equals(_draft[j].Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        taken = true;
                        break;
                    }
                }
                if (!taken) return name;
            }
            return "Func";
        }

        // Numeric parsing of entry text: invariant culture first, then the
        // current culture.
        public static bool TryParse(string text, out double value)
        {
            // Null or blank text gives false with value 0. In a comma-decimal culture, "1,5" fails
            // the invariant pass because Float allows no group separators, and it then parses as
            // 1.5 in the current culture.
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            if (double.TryParse(text, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out value)) return true;
            return double.TryParse(text, NumberStyles.Float,
                    CultureInfo.CurrentCulture, out value);
        }

        /// <summary>
        /// Uses the same two-pass order as TryParse, but for integers. Surrounding whitespace is
        /// trimmed, and null or blank text gives false with value 0.
        /// </summary>
        public static bool TryParseInt(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            if (int.TryParse(text, NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out value)) return true;
            return int.TryParse(text, NumberStyles.Integer,
                    CultureInfo.CurrentCulture, out value);
        }

        // Display text for a number.
        public static string Format(double value)
        {
            // NaN and infinities show as 0. Other values use the invariant culture with at most
            // six decimals and no trailing zeros, so 0.05 shows as 0.05 and 1/3 as 0.333333.
            if (double.IsNaN(value) || double.IsInfinity(value)) return "0";
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        // ====================================================================
        //  Generators
        // ====================================================================

        public static string Generate(ThFunction f)
        {
            // Returns null on success or a message when parameters are rejected. A rejected call
            // leaves Time and Value untouched, because each generator validates before it assigns.
            // FromFile, User, UserPeriodic and Matched return null without touching the points.
            if (f == null) return "No function.";
            if (f.Type == Sine || f.Type == Cosine) return GenerateHarmonic(f);
            if (f.Type == Ramp) return GenerateRamp(f);
            if (f.Type == Sawtooth) return GenerateSaw(f);
            if (f.Type == Triangular) return GenerateTri(f);
            return null;   // synthesized later / file-based
        }

        // Steps points per period over Cycles periods, plus the end point.
        // Sine starts at 0 (value 0); Cosine starts at Amplitude (value A).
        private static string GenerateHarmonic(ThFunction f)
        {
            // Writing !(x > 0) also rejects NaN, which a plain x <= 0 test would let through.
            if (!(f.Period > 0)) return ThText.S("Period must be greater than zero.",
                "الدور يجب أن يكون أكبر من صفر.", "Период должен быть больше нуля.");
            if (f.Steps < 2) return ThText.S("Steps per cycle must be at least 2.",
                "عدد الخطوات في الدورة يجب أن يكون 2 على الأقل.",
                "Число шагов на цикл не меньше 2.");
            if (f.Cycles < 1) return ThText.S("Number of cycles must be at least 1.",
                "عدد الدورات يجب أن يكون 1 على الأقل.", "Число циклов не меньше 1.");
            // The product is taken in long so that Steps times Cycles cannot overflow int before
            // the MaxPoints check. Example: 200 steps over 25 cycles gives 5001 and is refused.
            long total = (long)f.Steps * f.Cycles + 1;
            if (total > MaxPoints)
                return ThText.S("Too many points.", "عدد النقاط أكبر من الحد المسموح.",
                    "Слишком много точек.");
            if (double.IsNaN(f.Amplitude) || double.IsInfinity(f.Amplitude))
                return ThText.S("Amplitude is not a number.", "المطال ليس عدداً.",
                    "Амплитуда не число.");

            bool cos = (f.Type == Cosine);
            // The step divides the period evenly, so point i sits at phase 2*pi*i/Steps. With
            // Steps 4 the sine values run about 0, A, 0, -A, 0.
            double dt = f.Period / f.Steps;
            int n = f.Steps * f.Cycles;
            List<double> t = new List<double>(n + 1);
            List<double> v = new List<double>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                double time = i * dt;
                double phase = 2.0 * Math.PI * time / f.Period;
                t.Add(time);
                v.Add(f.Amplitude * (cos ? Math.Cos(phase) : Math.Sin(phase)));
            }
            // New lists replace the old ones rather than being filled in place.
            f.Time = t;
            f.Value = v;
            return null;
        }

        // 0 at t = 0, amplitude at RampTime, held until MaxTime.
        private static string GenerateRamp(ThFunction f)
        {
            // Requires 0 < RampTime < MaxTime; a NaN in either value fails these tests.
            if (!(f.RampTime > 0)) return ThText.S("Ramp time must be greater than zero.",
                "زمن الصعود يجب أن يكون أكبر من صفر.",
                "Время нарастания должно быть больше нуля.");
            if (!(f.MaxTime > f.RampTime)) return ThText.S(
                "Maximum time must be after the ramp time.",
                "الزمن الأعظمي يجب أن يكون بعد زمن الصعود.",
                "Максимальное время должно быть позже времени нарастания.");
            if (double.IsNaN(f.Amplitude) || double.IsInfinity(f.Amplitude))
                return ThText.S("Amplitude is not a number.", "المطال ليس عدداً.",
                    "Амплитуда не число.");

            List<double> t = new List<double>();
            List<double> v = new List<double>();
            // Exactly three points are stored; values between them depend on the consumer's
            // interpolation, which is linear in Resample.
            t.Add(0.0); v.Add(0.0);
            t.Add(f.RampTime); v.Add(f.Amplitude);
            t.Add(f.MaxTime); v.Add(f.Amplitude);
            f.Time = t;
            f.Value = v;
            return null;
        }

        // Six points per cycle: up to A, hold, back to 0 at half the period,
        // down to -A, hold, back to 0 at the end of the period.
        private static string GenerateSaw(ThFunction f)
        {
            if (!(f.Period > 0)) return ThText.S("Period must be greater than zero.",
                "الدور يجب أن يكون أكبر من صفر.", "Период должен быть больше нуля.");
            // Keeping the rise under a quarter period holds the six points of a cycle in
            // increasing time, because the first hold ends at half the period minus the rise,
            // after the rise itself ends.
            if (!(f.RampTime > 0) || !(f.RampTime < f.Period / 4.0))
                return ThText.S(
                    "Sawtooth ramp time must be greater than zero and less than one "
                    + "quarter of the period.",
                    "زمن صعود سن المنشار يجب أن يكون أكبر من صفر وأصغر من ربع الدور.",
                    "Время нарастания пилы должно быть больше нуля и меньше "
                    + "четверти периода.");
            if (f.Cycles < 1) return ThText.S("Number of cycles must be at least 1.",
                "عدد الدورات يجب أن يكون 1 على الأقل.", "Число циклов не меньше 1.");
            // Six points per cycle plus the start point: 833 cycles give 4999 and pass, while 834
            // give 5005 and are refused.
            long total = 6L * f.Cycles + 1L;
            if (total > MaxPoints)
                return ThText.S("Too many points.", "عدد النقاط أكبر من الحد المسموح.",
                    "Слишком много точек.");
            if (double.IsNaN(f.Amplitude) || double.IsInfinity(f.Amplitude))
                return ThText.S("Amplitude is not a number.", "المطال ليس عدداً.",
                    "Амплитуда не число.");

            double period = f.Period;
            double rise = f.RampTime;
            double amp = f.Amplitude;
            List<double> t = new List<double>();
            List<double> v = new List<double>();
            t.Add(0.0); v.Add(0.0);
            for (int c = 0; c < f.Cycles; c++)
            {
                // Example, first cycle with period 1, rise 0.1 and amplitude 2: (0.1, 2), (0.4,
                // 2), (0.5, 0), (0.6, -2), (0.9, -2), (1.0, 0).
                double b = c * period;
                t.Add(b + rise); v.Add(amp);
                t.Add(b + 0.5 * period - rise); v.Add(amp);
                t.Add(b + 0.5 * period); v.Add(0.0);
                t.Add(b + 0.5 * period + rise); v.Add(-amp);
                t.Add(b + period - rise); v.Add(-amp);
                t.Add(b + period); v.Add(0.0);
            }
            f.Time = t;
            f.Value = v;
            return null;
        }

        // Four points per cycle: 0 -> A -> 0 -> -A -> 0.
        private static string GenerateTri(ThFunction f)
        {
            if (!(f.Period > 0)) return ThText.S("Period must be greater than zero.",
                "الدور يجب أن يكون أكبر من صفر.", "Период должен быть больше нуля.");
            if (f.Cycles < 1) return ThText.S("Number of cycles must be at least 1.",
                "عدد الدورات يجب أن يكون 1 على الأقل.", "Число циклов не меньше 1.");
            // Four points per cycle plus the start point, so up to 1249 cycles fit (4997 points)
            // and 1250 are refused.
            long total = 4L * f.Cycles + 1L;
            if (total > MaxPoints)
                return ThText.S("Too many points.", "عدد النقاط أكبر من الحد المسموح.",
                    "Слишком много точек.");
            if (double.IsNaN(f.Amplitude) || double.IsInfinity(f.Amplitude))
                return ThText.S("Amplitude is not a number.", "المطال ليس عدداً.",
                    "Амплитуда не число.");

            double period = f.Period;
            double amp = f.Amplitude;
            List<double> t = new List<double>();
            List<double> v = new List<double>();
            t.Add(0.0); v.Add(0.0);
            for (int c = 0; c < f.Cycles; c++)
            {
                // Cycle c occupies [c*Period, (c+1)*Period]; with a period of 2, the first cycle's
                // points sit at 0.5, 1, 1.5 and 2.
                double b = c * period;
                t.Add(b + 0.25 * period); v.Add(amp);
                t.Add(b + 0.50 * period); v.Add(0.0);
                t.Add(b + 0.75 * period); v.Add(-amp);
                t.Add(b + 1.00 * period); v.Add(0.0);
            }
            f.Time = t;
            f.Value = v;
            return null;
        }

        // Sort the points by time.
        public static void SortPoints(ThFunction f)
        {
            // Sorts an index array by time and rebuilds both lists from it, so each value stays
            // with its time. When the lists differ in length, the longer one's unpaired tail is
            // dropped. Array.Sort is not stable, so points with equal times may change order.
            if (f == null) return;
            int n = f.Time.Count;
            if (f.Value.Count < n) n = f.Value.Count;
            // With zero or one paired points the lists are left exactly as they are, including any
            // unpaired tail.
            if (n <= 1) return;
            int[] order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            Array.Sort(order, delegate(int a, int b) { return f.Time[a].CompareTo(f.Time[b]); });
            List<double> t = new List<double>(n);
            List<double> v = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                t.Add(f.Time[order[i]]);
                v.Add(f.Value[order[i]]);
            }
            f.Time = t;
            f.Value = v;
        }

        // Index of another point at the given time, or -1.
        public static int FindTime(ThFunction f, double time, int except)
        {
            // Linear scan with an absolute tolerance of 1e-9. The except index lets a caller test
            // a point being edited without matching that point itself; passing -1 tests every
            // point.
            if (f == null) return -1;
            int n = f.Time.Count;
            for (int i = 0; i < n; i++)
            {
                if (i == except) continue;
                double d = f.Time[i] - time;
                if (d < 0) d = -d;
                if (d <= 1e-9) return i;
            }
            return -1;
        }

        // ====================================================================
        //  Reading
        // ====================================================================

        // The (time, value) pair behind any entry, expanding periodic
        // functions through their Cycles. Empty when the entry has no points.
        public static void CopySeries(ThFunction f, List<double> time, List<double> value)
        {
            // The output lists are cleared first, so they must not be f's own Time or Value lists.
            time.Clear();
            value.Clear();
            if (f == null) return;
            // The periodic path goes through ExpandPeriodic, which neither drops non-finite points
            // nor sorts.
            if (f.Type == UserPeriodic)
            {
                ExpandPeriodic(f, time, value);
                return;
            }
            int n = f.Time.Count;
            if (f.Value.Count < n) n = f.Value.Count;
            // Non-finite pairs are skipped, only the shorter list's length is paired, and copying
            // stops once MaxPoints points have been kept.
            for (int i = 0; i < n && time.Count < MaxPoints; i++)
            {
                double t = f.Time[i];
                double v = f.Value[i];
                if (double.IsNaN(t) || double.IsInfinity(t) ||
                    double.IsNaN(v) || double.IsInfinity(v)) continue;
                time.Add(t);
                value.Add(v);
            }
            // Keep the points ascending in time.
            EnsureSorted(time, value);
        }

        // Repeat the stored (periodic) segment Cycles times along time.
        public static void ExpandPeriodic(ThFunction f, List<double> time, List<double> value)
        {
            time.Clear();
            value.Clear();
            int n = f.Time.Count;
            if (f.Value.Count < n) n = f.Value.Count;
            if (n <= 0) return;
            double t0 = f.Time[0];
            // The span is the segment's duration from first to last point; each repetition is
            // shifted to start at 0 plus a whole number of spans.
            double span = (n >= 2) ? (f.Time[n - 1] - t0) : 0.0;
            // Cycles below 1 count as a single repetition.
            int cycles = f.Cycles < 1 ? 1 : f.Cycles;
            // A single point, or a segment without a positive duration, is copied once without
            // shifting, since repetitions would land on the same times.
            if (!(span > 0))
            {
                for (int i = 0; i < n && time.Count < MaxPoints; i++)
                {
                    time.Add(f.Time[i]);
                    value.Add(f.Value[i]);
                }
                return;
            }
            // Example: points at t = 2, 3, 4 with Cycles 2 give times 0, 1, 2, 3, 4. The joint at
            // 2 carries the segment's last value, because later cycles skip their first point.
            for (int c = 0; c < cycles; c++)
            {
                for (int i = 0; i < n; i++)
                {
                    // Drop the duplicated joint between repetitions.
                    if (c > 0 && i == 0) continue;
                    time.Add((f.Time[i] - t0) + c * span);
                    value.Add(f.Value[i]);
                    // Expansion stops mid-cycle as soon as MaxPoints points exist.
                    if (time.Count >= MaxPoints) return;
                }
            }
        }

        /// <summary>
        /// Makes one scan for a descending step and sorts only if it finds one, so already
        /// ascending data costs a single pass.
        /// </summary>
        private static void EnsureSorted(List<double> t, List<double> v)
        {
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i] < t[i - 1])
                {
                    SortLists(t, v);
                    return;
                }
            }
        }

        /// <summary>
        /// Sorts in place: the rebuilt lists are copied back into the caller's list objects,
        /// whereas SortPoints assigns new lists. v must hold at least t.Count items.
        /// </summary>
        private static void SortLists(List<double> t, List<double> v)
        {
            int n = t.Count;
            int[] order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            Array.Sort(order, delegate(int a, int b) { return t[a].CompareTo(t[b]); });
            List<double> t2 = new List<double>(n);
            List<double> v2 = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                t2.Add(t[order[i]]);
                v2.Add(v[order[i]]);
            }
            t.Clear(); v.Clear();
            t.AddRange(t2); v.AddRange(v2);
        }

        // Read a point file into the entry. Returns null on success or a
        // one-line problem description.
        public static string ReadFile(ThFunction f)
        {
            // On any failure f's points stay as they were, because Time and Value are assigned
            // only at the end.
            if (f == null) return ThText.S("No function.", "لا توجد وظيفة.", "Нет функции.");
            if (string.IsNullOrWhiteSpace(f.FilePath) || !File.Exists(f.FilePath))
                return ThText.S("File not found.", "الملف غير موجود.", "Файл не найден.");

            List<double> t = new List<double>();
            List<double> v = new List<double>();
            // Negative header and prefix counts act as zero, PointsPerLine below 1 as one, a width
            // below 1 as one character, and a non-positive or NaN spacing as 0.02 s.
            int headerLines = f.HeaderLines < 0 ? 0 : f.HeaderLines;
            int prefix = f.PrefixChars < 0 ? 0 : f.PrefixChars;
            int perLine = f.PointsPerLine < 1 ? 1 : f.PointsPerLine;
            // ValuesMode 0 reads time/value pairs, and any other mode reads values only, timed as
            // counter*dt from zero. FormatMode 1 means fixed width, and any other mode means free
            // format.
            bool timeAndValue = (f.ValuesMode == 0);
            bool fixedWidth = (f.FormatMode == 1);
            int width = f.CharsPerItem < 1 ? 1 : f.CharsPerItem;
            double dt = f.EqualDt;
            if (!(dt > 0)) dt = 0.02;
            // The counter runs across lines in values-only mode, so each line continues the timing
            // where the previous one stopped.
            int counter = 0;
            // This flag lets a blank line or the MaxPoints limit leave the outer read loop from
            // inside the inner loops.
            bool stopped = false;

            try
            {
                using (StreamReader reader = new StreamReader(f.FilePath))
                {
                    int lineNo = 0;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lineNo++;
                        // Header lines count raw file lines, including blank ones, so a blank
                        // header line does not end the series.
                        if (lineNo <= headerLines) continue;
                        // A blank line ends the series, a line starting
                        // with $ is a comment.
                        if (line.Trim().Length == 0) { stopped = true; break; }
                        // TrimStart with an empty array trims white space, so an indented $ still
                        // marks a comment.
                        string trimmed = line.TrimStart(new char[0]);
                        if (trimmed.StartsWith("$")) continue;

                        // The prefix is cut from the untrimmed line, so leading spaces count
                        // toward it; lines no longer than the prefix are skipped.
                        string body = line;
                        if (prefix > 0)
                        {
                            if (body.Length <= prefix) continue;
                            body = body.Substring(prefix);
                        }

                        List<double> items = fixedWidth
                            ? ReadFixed(body, width)
                            : ReadFree(body);

                        // Items beyond PointsPerLine, or twice that in pair mode, are dropped.
                        // Example: with 3 per line in pair mode, a line of 7 numbers keeps 6 and
                        // yields 3 points.
                        int wanted = timeAndValue ? perLine * 2 : perLine;
                        if (items.Count > wanted) items.RemoveRange(wanted, items.Count - wanted);

                        if (timeAndValue)
                        {
                            // An odd trailing item without a partner is ignored.
                            int pairs = items.Count / 2;
                            for (int i = 0; i < pairs; i++)
                            {
                                t.Add(items[2 * i]);
                                v.Add(items[2 * i + 1]);
                                if (t.Count >= MaxPoints) { stopped = true; break; }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                t.Add(counter * dt);
                                v.Add(items[i]);
                                counter++;
                                if (t.Count >= MaxPoints) { stopped = true; break; }
                            }
                        }
                        if (stopped) break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A read error is reported through its exception message and leaves f unchanged.
                return ex.Message;
            }

            // Fewer than two points is rejected. This includes a file whose first data line is
            // blank, or whose lines give fewer than one usable pair.
            if (t.Count < 2)
                return ThText.S("At least two values are required.",
                    "يلزم قيمتان على الأقل.", "Нужны хотя бы два значения.");

            // Only paired data can arrive out of order; values-only times are generated ascending.
            if (timeAndValue) EnsureSorted(t, v);
            f.Time = t;
            f.Value = v;
            return null;
        }

        // Whitespace / comma free-format tokens.
        private static List<double> ReadFree(string body)
        {
            // Splits on space, tab, comma, semicolon and no-break space, then keeps numbers up to
            // the first token that fails to parse. Because the comma is a separator, "1,5" gives
            // two items, 1 and 5.
            List<double> items = new List<double>();
            string[] tok = body.Split(new char[] { ' ', '\t', ',', ';', '\u00A0' },
                StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tok.Length; i++)
            {
                double d;
                if (!TryParse(tok[i], out d)) break;
                items.Add(d);
            }
            return items;
        }

        // Fixed-width columns; blank cells are skipped.
        private static List<double> ReadFixed(string body, int width)
        {
            // Cuts the body into cells of the given width, the last possibly shorter; blank cells
            // are skipped, but an unparseable cell ends the line. Example, width 10: six spaces
            // plus 0.01, then six spaces plus 0.25, gives 0.01 and 0.25.
            List<double> items = new List<double>();
            int pos = 0;
            while (pos < body.Length)
            {
                int len = width;
                if (pos + len > body.Length) len = body.Length - pos;
                string cell = body.Substring(pos, len).Trim();
                if (cell.Length != 0)
                {
                    double d;
                    if (!TryParse(cell, out d)) break;
                    items.Add(d);
                }
                pos += width;
            }
            return items;
        }

        // ====================================================================
        //  Units (g <-> m/s2) and the shipped default record
        // ====================================================================

        // Factor converting a value in fromUnit into toUnit (g and m/s2 only).
        public static double UnitScale(int fromUnit, int toUnit)
        {
            // Unit code 0 is g and 1 is m/s2. Equal codes, or any other code, return 1 and leave
            // values unscaled.
            if (fromUnit == toUnit) return 1.0;
            if (fromUnit == 0 && toUnit == 1) return Gravity;        // g -> m/s2
            if (fromUnit == 1 && toUnit == 0) return 1.0 / Gravity;  // m/s2 -> g
            return 1.0;
        }

        // The program's own built-in accelerogram: 24 sine components with
        // frequencies geometrically spaced 0.4..15 Hz, random phase (fixed
        // seed 19401940), amplitude 1/f, linear 2 s build-up, 10 s plateau
        // and 18 s decay, scaled so the peak reads 0.35.
        public static void FillProgramDefault(List<double> time, List<double> value)
        {
            // Both lists are cleared and refilled with 1501 points, from 0 to 30 s inclusive.
            time.Clear();
            value.Clear();
            const int comps = 24;
            const double f1 = 0.4, f2 = 15.0;
            double[] f = new double[comps];
            double[] amp = new double[comps];
            double[] phase = new double[comps];
            // A fixed seed makes the phases, and so the whole record, identical on every call.
            Random rnd = new Random(19401940);
            for (int c = 0; c < comps; c++)
            {
                // e runs from 0 to 1, so f[c] = 0.4*37.5^e: component 0 is 0.4 Hz, component 23 is
                // 15 Hz, and each one is about 17% above the previous.
                double e = (comps == 1) ? 0.0 : (double)c / (comps - 1);
                f[c] = f1 * Math.Pow(f2 / f1, e);
                // The 1/f amplitude weights low frequencies: before normalizing, the 0.4 Hz
                // component is 37.5 times the 15 Hz one.
                amp[c] = 1.0 / f[c];
                phase[c] = rnd.NextDouble() * 2.0 * Math.PI;
            }
            const double dt = 0.02;     // 1500 steps over 30 s
            const int n = 1500;
            double peak = 0.0;
            double[] record = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double t = i * dt;
                double env;
                // Envelope examples: t = 1 gives 0.5, t = 21 gives (30 - 21)/18 = 0.5, and t = 30
                // gives 0.
                if (t < 2.0) env = t / 2.0;
                else if (t < 12.0) env = 1.0;
                else env = (30.0 - t) / 18.0;
                if (env < 0.0) env = 0.0;
                double sum = 0.0;
                for (int c = 0; c < comps; c++)
                    sum += amp[c] * Math.Sin(2.0 * Math.PI * f[c] * t + phase[c]);
                record[i] = sum * env;
                double a = Math.Abs(record[i]);
                if (a > peak) peak = a;
            }
            // Dividing by the absolute peak makes the largest magnitude exactly 0.35. An all-zero
            // sum would give zeros instead of dividing by zero.
            for (int i = 0; i <= n; i++)
            {
                time.Add(i * dt);
                value.Add(peak > 0 ? record[i] / peak * 0.35 : 0.0);
            }
        }

        // ====================================================================
        //  Response spectra
        // ====================================================================

        // Response spectrum by name, scaled into the given unit. period/sa
        // are ascending; zeta is the spectrum's damping ratio (fraction).
        public static bool TryScaledSpectrum(string name, int specUnit, int histUnit,
            out double[] period, out double[] sa, out double zeta)
        {
            // On failure period and sa stay null and zeta stays 0.05. The ordinates are multiplied
            // by UnitScale(specUnit, histUnit), so a spectrum in g read for a history in m/s2
            // gains a factor of 9.80665.
            period = null; sa = null; zeta = 0.05;
            int index;
            if (!FindSpectrum(name, out index)) return false;
            if (!CopySpectrum(index, out period, out sa, out zeta)) return false;
            double scale = UnitScale(specUnit, histUnit);
            if (scale != 1.0)
                for (int i = 0; i < sa.Length; i++) sa[i] *= scale;
            return true;
        }

        // 32 geometrically spaced periods covering [1/fmax, 1/fmin], each with
        // its pseudo-spectral acceleration from the record (default range
        // 0.01..100 Hz, capped by the record span).
        public static bool HistorySpectrum(IList<double> time, IList<double> acc,
            double zeta, double fmin, double fmax, out double[] period, out double[] sa)
        {
            // The outputs are empty arrays, not null, whenever the method returns false.
            period = new double[0]; sa = new double[0];
            if (time == null || acc == null) return false;
            int n = time.Count;
            if (acc.Count < n) n = acc.Count;
            // Fewer than four paired points give false.
            if (n < 4) return false;
            double[] t = new double[n];
            double[] a = new double[n];
            for (int i = 0; i < n; i++) { t[i] = time[i]; a[i] = acc[i]; }
            // Invalid bounds fall back to 0.01..100 Hz, that is, periods from 0.01 to 100 s before
            // the caps below.
            if (!(fmin > 0)) fmin = 0.01;
            if (!(fmax > fmin)) fmax = 100.0;
            double tmin = 1.0 / fmax;
            double tmax = 1.0 / fmin;
            double span = t[n - 1] - t[0];
            // The shortest period is never below 0.02 s and the longest never beyond the record
            // span. A range left narrower than 1% is widened to eight times tmin. Example: a 20 s
            // record with default bounds covers 0.02 to 20 s.
            if (tmin < 0.02) tmin = 0.02;
            if (span > 0 && tmax > span) tmax = span;
            if (!(tmax > tmin * 1.01)) tmax = tmin * 8.0;
            period = new double[32];
            sa = new double[32];
            double logLo = Math.Log(tmin), logHi = Math.Log(tmax);
            for (int i = 0; i < 32; i++)
            {
                // Period i is tmin*(tmax/tmin)^(i/31), so the first period is tmin and the 32nd is
                // tmax. For 0.02..20 s, neighbouring periods differ by a ratio of about 1.25.
                double T = Math.Exp(logLo + (logHi - logLo) * i / 31.0);
                period[i] = T;
                sa[i] = PseudoSpectralAcceleration(t, a, T, zeta);
            }
            return true;
        }

        // ====================================================================
        //  Frequency content (radix-2 FFT; doubles updated in place)
        // ====================================================================

        public static void FourierAmplitude(IList<double> time, IList<double> value,
            out double[] freq, out double[] amp)
        {
            freq = new double[0]; amp = new double[0];
            if (time == null || value == null) return;
            int n = time.Count;
            if (value.Count < n) n = value.Count;
            // Fewer than four paired points leave both outputs as empty arrays.
            if (n < 4) return;
            List<double> srcT = new List<double>(n);
            List<double> srcV = new List<double>(n);
            for (int i = 0; i < n; i++) { srcT.Add(time[i]); srcV.Add(value[i]); }

            // Power-of-two length from 64 up to 4096 covering the point count.
            int m = 64;
            while (m < n || m < 64) m *= 2;
            // When n exceeds 4096 the first loop passes 4096, so m is rebuilt and stops there.
            // Example: n = 1501 gives 2048, while n = 10000 gives 4096 and the record is resampled
            // onto fewer points.
            if (m > 4096) { m = 64; while (m < n && m < 4096) m *= 2; }

            double[] rt, ra;
            double dt;
            // Resampling spreads m points over the whole record, so dt = duration/(m - 1); a 30 s
            // record with m = 2048 gives dt of about 0.014656 s.
            Resample(srcT, srcV, m, out rt, out ra, out dt);
            // A record whose last time does not exceed its first gives no positive dt and so no
            // output.
            if (!(dt > 0)) return;
            double[] re = new double[m];
            double[] im = new double[m];
            for (int i = 0; i < m; i++) re[i] = ra[i];
            Fft(re, im, false);
            // Only bins 1 to half - 1 are reported; bin 0 (the mean) and the Nyquist bin are left
            // out.
            int half = m / 2;
            if (half <= 1) return;
            freq = new double[half - 1];
            amp = new double[half - 1];
            for (int k = 1; k < half; k++)
            {
                // Bin k lies at k/(m*dt). Scaling the magnitude by 2/m gives the one-sided sine
                // amplitude, so a pure sine of amplitude A that falls exactly on a bin reads A.
                freq[k - 1] = k / (m * dt);
                amp[k - 1] = Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * 2.0 / m;
            }
        }

        // ====================================================================
        //  Frequency-domain matching to a response spectrum
        // ====================================================================

        // Scale the reference record's amplitudes per frequency so that its
        // pseudo-spectral acceleration follows the target spectrum. The
        // result replaces the entry's points. Returns null on success.
        public static string MatchFrequency(ThFunction target, ThFunction reference)
        {
            if (target == null || reference == null)
                return ThText.S("Choose a target spectrum and a reference history.",
                    "اختر طيف الهدف والسجل المرجعي.",
                    "Выберите целевой спектр и исходную историю.");
            int index;
            if (!FindSpectrum(target.TargetSpectrum, out index))
                return ThText.S("The target response spectrum was not found.",
                    "طيف الاستجابة الهدف غير موجود.", "Целевой спектр реакции не найден.");

            List<double> srcT = new List<double>();
            List<double> srcV = new List<double>();
            // CopySeries expands UserPeriodic references and drops non-finite points before any
            // matching.
            CopySeries(reference, srcT, srcV);
            if (srcT.Count < 4)
                return ThText.S("The reference history needs at least four points.",
                    "السجل المرجعي يحتاج أربع نقاط على الأقل.",
                    "Исходной истории нужны хотя бы четыре точки.");
            // A last time not above the first means zero duration, which would leave Resample with
            // no positive step.
            if (!(srcT[srcT.Count - 1] > srcT[0]))
                return ThText.S("The reference history has no duration.",
                    "السجل المرجعي بلا مدة.", "У исходной истории нет длительности.");

            double[] sp, sa;
            double zeta;
            if (!CopySpectrum(index, out sp, out sa, out zeta))
                return ThText.S("The target spectrum has fewer than two points.",
                    "طيف الهدف يحتوي أقل من نقطتين.", "У целевого спектра меньше двух точек.");
            // Target ordinates are converted into the history's unit first, so they are compared
            // with the reference's PSa in the same unit.
            double scale = UnitScale(target.SpecUnit, target.HistUnit);
            if (scale != 1.0)
                for (int i = 0; i < sa.Length; i++) sa[i] *= scale;

            // Power-of-two FFT length from 64 up to 4096 covering the point count.
            int m = 64;
            while (m < srcT.Count || m < 64) m *= 2;
            // Uses the same length rule as FourierAmplitude: the smallest power of two at least
            // the point count, from 64 up to 4096.
            if (m > 4096) { m = 64; while (m < srcT.Count && m < 4096) m *= 2; }
            double[] rt, ra;
            double dt;
            Resample(srcT, srcV, m, out rt, out ra, out dt);
            if (!(dt > 0)) return ThText.S("The reference history has no duration.",
                "السجل المرجعي بلا مدة.", "У исходной истории нет длительности.");

            // Frequency range: the entry's range, capped by Nyquist and the
            // frequency resolution of the record.
            double fminT = target.FreqMin;
            double fmaxT = target.FreqMax;
            if (!(fminT > 0)) fminT = 0.01;
            if (!(fmaxT > fminT)) fmaxT = 100.0;
            // The top frequency stays below 98% of Nyquist, and the bottom stays at or above the
            // bin spacing 1/(m*dt). Example: dt 0.01 s and m 2048 give Nyquist 50 Hz, a 49 Hz cap
            // and a floor of about 0.0488 Hz.
            double nyq = 0.5 / dt;
            if (fmaxT > nyq * 0.98) fmaxT = nyq * 0.98;
            double fres = 1.0 / (m * dt);
            if (fminT < fres) fminT = fres;
            if (!(fmaxT > fminT))
                return ThText.S(
                    "The frequency range does not overlap the reference record.",
                    "مجال التردد لا يتقاطع مع السجل المرجعي.",
                    "Диапазон частот не пересекается с исходной записью.");

            // Each factor costs a full PSa pass over the record, so factors are computed at 80
            // log-spaced control frequencies and interpolated for the bins in between.
            const int lines = 80;
            double[] rfreq = new double[lines];
            double[] factor = new double[lines];
            {
                double lo = Math.Log(fminT), hi = Math.Log(fmaxT);
                for (int i = 0; i < lines; i++)
                {
                    double fq = Math.Exp(lo + (hi - lo) * i / (lines - 1));
                    rfreq[i] = fq;
                    double T = 1.0 / fq;
                    // reqSa holds the resampled reference's PSa at this period and curSa the
                    // target ordinate, so the factor is target over reference. Example: a target
                    // of 0.6 against a reference reading 0.3 doubles the bins near that frequency.
                    double reqSa = PseudoSpectralAcceleration(rt, ra, T, zeta);
                    double curSa = SaAt(sp, sa, T);
                    double f = 1.0;
                    // A reference PSa at or below 1e-8, or a negative target, leaves the factor at
                    // 1; every factor is then clamped to the range 0 to 25.
                    if (reqSa > 1e-8 && curSa >= 0) f = curSa / reqSa;
                    if (f < 0) f = 0;
                    if (f > 25) f = 25;     // bound the amplification
                    factor[i] = f;
                }
            }

            // Forward transform, scale every bin by the interpolated factor
            // (conjugate-symmetric, so the inverse stays real), inverse.
            double[] re = new double[m];
            double[] im = new double[m];
            for (int i = 0; i < m; i++) re[i] = ra[i];
            Fft(re, im, false);
            int half = m / 2;
            // Bin k and its mirror m - k get the same real factor, which keeps the conjugate
            // symmetry, so the inverse is real apart from rounding. Bin 0 and bins outside the
            // range are left unchanged.
            for (int k = 1; k < half; k++)
            {
                double fq = k / (m * dt);
                if (fq < fminT || fq > fmaxT) continue;
                double f = LogInterp(rfreq, factor, fq);
                re[k] *= f; im[k] *= f;
                int nk = m - k;
                re[nk] *= f; im[nk] *= f;
            }
            // The Nyquist bin has no mirror, so it is scaled once and only its real part is
            // multiplied.
            if (half > 0)
            {
                double fq = half / (m * dt);
                if (fq >= fminT && fq <= fmaxT) re[half] *= LogInterp(rfreq, factor, fq);
            }
            // After the inverse only the real parts are kept; the imaginary parts are rounding
            // residue.
            Fft(re, im, true);

            List<double> outT = new List<double>(m);
            List<double> outV = new List<double>(m);
            for (int i = 0; i < m; i++)
            {
                // Output times restart at zero with the resample step, so the matched history has
                // m points covering the reference's duration.
                outT.Add(i * dt);
                double v = re[i];
                if (double.IsNaN(v) || double.IsInfinity(v))
                    return ThText.S("Matching did not produce a finite history.",
                        "المطابقة لم تنتج سجلاً منتهياً.", "Согласование не дало конечную историю.");
                outV.Add(v);
            }
            // A single scaling pass is made: PSa does not respond linearly to individual bins, so
            // the result's spectrum approaches the target without being forced onto it. The capped
            // frequency range is written back to FreqMin and FreqMax.
            target.Time = outT;
            target.Value = outV;
            target.FreqMin = fminT;
            target.FreqMax = fmaxT;
            return null;
        }

        // Linear resample of (srcT, srcV) onto n equally spaced points.
        private static void Resample(List<double> srcT, List<double> srcV, int n,
            out double[] time, out double[] acc, out double dt)
        {
            // Requires at least two source points in ascending time. The n outputs run from t0 to
            // t1 inclusive with times shifted to start at zero, and k only moves forward, so the
            // walk through the source is linear.
            double t0 = srcT[0];
            double t1 = srcT[srcT.Count - 1];
            dt = (t1 - t0) / (n - 1);
            time = new double[n];
            acc = new double[n];
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                double t = t0 + i * dt;
                time[i] = i * dt;
                while (k < srcT.Count - 2 && srcT[k + 1] < t) k++;
                // Clamping f to 0..1 makes a duplicated time, with zero span, take the left value,
                // and nothing is extrapolated. Example: source points (0, 0) and (1, 2) at t =
                // 0.25 give 0.5.
                double span = srcT[k + 1] - srcT[k];
                double f = (span <= 0) ? 0.0 : (t - srcT[k]) / span;
                if (f < 0) f = 0;
                if (f > 1) f = 1;
                acc[i] = srcV[k] + f * (srcV[k + 1] - srcV[k]);
            }
        }

        // Spectrum index by case-insensitive name in the live Spectrum table.
        private static bool FindSpectrum(string name, out int index)
        {
            // Spectrum numbers start at 1. The search stops at Spectrum.Number or at the end of
            // the Name array, whichever comes first; the sought name is trimmed, but the stored
            // names are not.
            index = -1;
            if (string.IsNullOrWhiteSpace(name) || Spectrum.Name == null) return false;
            int count = Spectrum.Number;
            for (int i = 1; i <= count; i++)
            {
                if (i >= Spectrum.Name.Length) break;
                if (string.Equals(Spectrum.Name[i], name.Trim(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        // Validated ascending copy of one spectrum row (at most 500 points).
        // zeta is fractional.
        private static bool CopySpectrum(int index, out double[] period, out double[] sa,
            out double zeta)
        {
            period = null; sa = null; zeta = 0.05;
            // Reads at most the first 500 coordinates of the row, skips points whose period or
            // ordinate is NaN, and sorts the rest by period.
            int count = Spectrum.CoorNo[index];
            if (count < 2) return false;
            if (count > 500) count = 500;
            List<double> tp = new List<double>();
            List<double> sp = new List<double>();
            for (int j = 0; j < count; j++)
            {
                double T = Spectrum.Coor1[index, j];
                double S = Spectrum.Coor2[index, j];
                if (double.IsNaN(T) || double.IsNaN(S)) continue;
                tp.Add(T);
                sp.Add(S);
            }
            if (tp.Count < 2) return false;
            int[] order = new int[tp.Count];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, delegate(int a, int b) { return tp[a].CompareTo(tp[b]); });
            List<double> ta = new List<double>();
            List<double> sa2 = new List<double>();
            for (int i = 0; i < order.Length; i++)
            {
                double T = tp[order[i]];
                double S = sp[order[i]];
                // A period within 1e-9 of the previous kept one merges into it. Example: (0.5,
                // 0.8) followed by (0.5, 1.0) becomes one point with ordinate 1.0.
                if (ta.Count > 0 && Math.Abs(T - ta[ta.Count - 1]) <= 1e-9)
                {
                    // Duplicate period: keep the larger ordinate (safe bound).
                    if (S > sa2[sa2.Count - 1]) sa2[sa2.Count - 1] = S;
                    continue;
                }
                ta.Add(T);
                sa2.Add(S);
            }
            if (ta.Count < 2) return false;
            period = ta.ToArray();
            sa = sa2.ToArray();
            zeta = Spectrum.DampingRatio[index];
            if (double.IsNaN(zeta) || double.IsInfinity(zeta)) zeta = 0.05;
            // A damping value above 1 is read as a percentage, so 5 becomes 0.05; the result is
            // then clamped to 0..0.999.
            if (zeta > 1) zeta = zeta / 100.0;           // tolerate percentage
            if (zeta < 0) zeta = 0;
            if (zeta > 0.999) zeta = 0.999;
            return true;
        }

        // Linear interpolation on ascending period (flat ends).
        private static double SaAt(double[] period, double[] sa, double t)
        {
            // The binary search keeps period[lo] <= t < period[hi], and values beyond either end
            // are held flat. Example: periods 0.1 and 0.5 with ordinates 1.0 and 0.6 give 0.8 at t
            // = 0.3.
            int n = period.Length;
            if (n == 0) return 0;
            if (t <= period[0]) return sa[0];
            if (t >= period[n - 1]) return sa[n - 1];
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (period[mid] <= t) lo = mid; else hi = mid;
            }
            double span = period[hi] - period[lo];
            if (span <= 0) return sa[lo];
            double f = (t - period[lo]) / span;
            return sa[lo] + f * (sa[hi] - sa[lo]);
        }

        // Interpolation linear in log(x) over ascending xs (flat ends).
        private static double LogInterp(double[] xs, double[] ys, double x)
        {
            // Empty arrays give a neutral factor of 1. Example of log-x interpolation: between 1
            // Hz (factor 2) and 10 Hz (factor 4), about 3.16 Hz gives 3.
            int n = xs.Length;
            if (n == 0) return 1.0;
            if (x <= xs[0]) return ys[0];
            if (x >= xs[n - 1]) return ys[n - 1];
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (xs[mid] <= x) lo = mid; else hi = mid;
            }
            double l = Math.Log(xs[lo]);
            double h = Math.Log(xs[hi]);
            double span = h - l;
            if (span == 0) return ys[lo];
            double f = (Math.Log(x) - l) / span;
            return ys[lo] + f * (ys[hi] - ys[lo]);
        }

        // ====================================================================
        //  Pseudo-spectral acceleration (piecewise-exact integral)
        // ====================================================================

        // PSa = w^2 * max|u(t)|. The record (time, acc) may be irregular: on
        // each segment the excitation is linear and the unit-mass SDOF
        // response has the exact closed form, sampled at eight points per
        // segment. Very strongly damped systems use the implicit
        // average-acceleration Newmark march.
        public static double PseudoSpectralAcceleration(double[] time, double[] acc,
            double period, double zeta)
        {
            if (acc == null || time == null) return 0.0;
            int n = acc.Length;
            if (time.Length < n) n = time.Length;
            if (n <= 0) return 0.0;
            // pga is the largest finite absolute acceleration. It is the answer for a one-point
            // record or a near-zero period, where the system follows the ground, and the fallback
            // when the result is not finite.
            double pga = 0.0;
            for (int i = 0; i < n; i++)
            {
                double v = acc[i];
                if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                double a = v < 0 ? -v : v;
                if (a > pga) pga = a;
            }
            if (n == 1 || period <= 1e-8) return pga;
            if (zeta < 0) zeta = 0;
            if (zeta > 0.999) zeta = 0.999;
            // Above 0.95 damping, or when the damped frequency all but vanishes, the Newmark march
            // replaces the closed form.
            if (zeta > 0.95) return PseudoSpectralNewmark(time, acc, n, period, zeta, pga);

            double w = 2.0 * Math.PI / period;
            double w2 = w * w;
            double wd = w * Math.Sqrt(1.0 - zeta * zeta);
            if (wd < 1e-8) return PseudoSpectralNewmark(time, acc, n, period, zeta, pga);
            double u = 0.0, du = 0.0, peak = 0.0;
            // Segments with tiny, non-positive or huge steps are skipped without advancing the
            // state, so the next segment starts from the previous end state.
            for (int i = 0; i < n - 1; i++)
            {
                double dt = time[i + 1] - time[i];
                if (dt <= 1e-12 || dt > 1e6) continue;
                double v0 = acc[i], v1 = acc[i + 1];
                if (double.IsNaN(v0) || double.IsInfinity(v0)) v0 = 0;
                if (double.IsNaN(v1) || double.IsInfinity(v1)) v1 = 0;
                // The ground acceleration on a segment is v0 + p*t. The particular solution of u''
                // + 2*zeta*w*u' + w^2*u = -(v0 + p*t) is B + A*t, with A = -p/w^2 and B chosen to
                // balance the damping term.
                double p = (v1 - v0) / dt;
                double A = -p / w2;
                double B = (-v0 - 2.0 * zeta * w * A) / w2;
                // C0 and D0 are the homogeneous displacement and velocity at the segment start. Dc
                // is the sine coefficient of e^(-zeta*w*t)(C0 cos + Dc sin) whose derivative at
                // zero equals D0.
                double C0 = u - B;
                double D0 = du - A;
                double Dc = (D0 + zeta * w * C0) / wd;
                // The peak is sampled at eight points per segment, the last at the segment end,
                // which also carries u and du into the next segment; peaks between sample points
                // are caught only approximately.
                const int sub = 8;
                for (int k = 1; k <= sub; k++)
                {
                    double t = dt * k / sub;
                    double e = Math.Exp(-zeta * w * t);
                    double sn = Math.Sin(wd * t);
                    double cs = Math.Cos(wd * t);
                    double ut = e * (C0 * cs + Dc * sn);
                    double dot = e * ((-zeta * w * C0 + wd * Dc) * cs
                        + (-zeta * w * Dc - wd * C0) * sn);
                    // The total response is the homogeneous part plus the particular part B + A*t,
                    // and its magnitude is the candidate peak.
                    double abs = ut + B + A * t;
                    double absv = Math.Abs(abs);
                    if (absv > peak) peak = absv;
                    if (k == sub)
                    {
                        u = abs;
                        du = dot + A;
                    }
                }
            }
            // Example: a 1 s period gives w^2 of about 39.48, so a peak displacement of 0.01 gives
            // a PSa of about 0.395.
            double psa = w2 * peak;
            if (double.IsNaN(psa) || double.IsInfinity(psa)) return pga;
            return psa;
        }

        // Constant-acceleration Newmark (gamma = 1/2, beta = 1/4) march for
        // the very strongly damped case.
        private static double PseudoSpectralNewmark(double[] time, double[] acc, int n,
            double period, double zeta, double pga)
        {
            double w = 2.0 * Math.PI / period;
            double k = w * w;
            double u = 0.0, v = 0.0, a = 0.0;
            // The starting acceleration satisfies the equation of motion at rest: a = -acc[0], or
            // 0 when that value is not finite.
            double v0 = acc[0];
            if (!double.IsNaN(v0) && !double.IsInfinity(v0)) a = -v0;
            double peak = 0.0;
            for (int i = 0; i < n - 1; i++)
            {
                double dt = time[i + 1] - time[i];
                if (dt <= 1e-12 || dt > 1e6) continue;
                int sub = 1;
                // Steps longer than period/30 are split into equal substeps, at most 40, with the
                // ground acceleration interpolated linearly. Example: a 0.6 s period with dt 0.05
                // gives a 0.02 cap and 3 substeps.
                double cap = period / 30.0;
                if (dt > cap && cap > 0)
                {
                    sub = (int)Math.Ceiling(dt / cap);
                    if (sub < 1) sub = 1;
                    if (sub > 40) sub = 40;
                }
                double h = dt / sub;
                // For the average-acceleration scheme with unit mass, kh = 4/h^2, ch = 2/h and mh
                // = 4/h, and peff is the effective stiffness k + 2*zeta*w*ch + kh.
                double kh = 1.0 / (0.25 * h * h);
                double ch = 0.5 / (0.25 * h);
                double mh = 1.0 / (0.25 * h);
                double zk = 2.0 * zeta * w;
                double peff = k + ch * zk + kh;
                double a0 = acc[i];
                double a1 = acc[i + 1];
                if (double.IsNaN(a0) || double.IsInfinity(a0)) a0 = 0;
                if (double.IsNaN(a1) || double.IsInfinity(a1)) a1 = 0;
                for (int j = 0; j < sub; j++)
                {
                    double ai = a0 + (a1 - a0) * (j + 1) / sub;
                    // The effective load combines the ground acceleration at the substep end with
                    // the inertia and damping terms of the current state; velocity and
                    // acceleration then follow from the displacement change.
                    double peffF = -ai + kh * u + mh * v + a + zk * (ch * u + v);
                    double un = peffF / peff;
                    double vn = ch * (un - u) - v;
                    double an = kh * (un - u) - mh * v - a;
                    u = un; v = vn; a = an;
                    double abs = u < 0 ? -u : u;
                    if (abs > peak) peak = abs;
                }
            }
            double psa = k * peak;
            if (double.IsNaN(psa) || double.IsInfinity(psa)) return pga;
            return psa;
        }

        // Iterative Cooley-Tukey transform; inverse divides by n.
        private static void Fft(double[] re, double[] im, bool inverse)
        {
            // n must be a power of two, and callers pass 64 to 4096. The first loop applies the
            // bit-reversal permutation and the second performs butterflies of size 2, 4, ..., n.
            // The forward pass uses a negative angle, and the inverse divides by n, so forward
            // then inverse gives the input back.
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                // j runs as a bit-reversed counter: for n = 8, i = 1 pairs with j = 4 and i = 3
                // with j = 6, and each pair is swapped once because of the i < j test.
                while ((j & bit) != 0) { j ^= bit; bit >>= 1; }
                j ^= bit;
                if (i < j)
                {
                    double tr = re[i]; re[i] = re[j]; re[j] = tr;
                    double ti = im[i]; im[i] = im[j]; im[j] = ti;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                // The twiddle factor advances by multiplying by (wr, wi) at each k2 instead of
                // recomputing sine and cosine, so rounding accumulates slightly across each
                // butterfly group.
                double ang = 2.0 * Math.PI / len * (inverse ? 1 : -1);
                double wr = Math.Cos(ang);
                double wi = Math.Sin(ang);
                for (int start = 0; start < n; start += len)
                {
                    double cr = 1, ci = 0;
                    int half = len >> 1;
                    for (int k2 = 0; k2 < half; k2++)
                    {
                        int a = start + k2, b = start + k2 + half;
                        double tr = re[b] * cr - im[b] * ci;
                        double ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] = re[a] + tr; im[a] = im[a] + ti;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }
            if (inverse)
                for (int i = 0; i < n; i++) { re[i] /= n; im[i] /= n; }
        }

        // ====================================================================
        //  File I/O (locale-stable, doubles G17)
        // ====================================================================

        public static void WriteBlock(StreamWriter w)
        {
            // Only the committed list is written, so draft edits reach the file only after Commit.
            w.WriteLine(_live.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < _live.Count; i++) WriteOne(w, _live[i]);
        }

        public static void ReadBlock(StreamReader r)
        {
            // The one-argument form reads the version 1 layout, which has no unit fields.
            ReadBlock(r, 1);
        }

        public static void ReadBlock(StreamReader r, int version)
        {
            // The committed list is emptied before reading, so an exception partway leaves only
            // the functions read so far; the draft is not touched.
            _live.Clear();
            int count = ReadI(r);
            if (count < 0) count = 0;
            // More than 30 functions throws InvalidDataException, and a negative count reads as
            // none.
            if (count > MaxFunctions)
                throw new InvalidDataException("Too many time-history functions.");
            for (int i = 0; i < count; i++) _live.Add(ReadOne(r, version));
        }

        private static void WriteOne(StreamWriter w, ThFunction f)
        {
            // The field order here must match ReadOne line for line. Every value takes its own
            // line, and doubles use G17 so they read back exactly.
            WriteS(w, f.Name);
            w.WriteLine(f.Type.ToString(CultureInfo.InvariantCulture));
            int n = f.Time.Count;
            if (f.Value.Count < n) n = f.Value.Count;
            // At most MaxPoints pairs are written, paired up to the shorter list.
            if (n > MaxPoints) n = MaxPoints;
            w.WriteLine(n.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < n; i++)
            {
                WriteD(w, f.Time[i]);
                WriteD(w, f.Value[i]);
            }
            WriteD(w, f.Period);
            WriteD(w, f.Amplitude);
            WriteD(w, f.RampTime);
            WriteD(w, f.MaxTime);
            w.WriteLine(f.Steps.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.Cycles.ToString(CultureInfo.InvariantCulture));
            WriteD(w, f.FreqMin);
            WriteD(w, f.FreqMax);
            WriteS(w, f.TargetSpectrum);
            WriteS(w, f.ReferenceName);
            WriteS(w, f.FilePath);
            w.WriteLine(f.HeaderLines.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.PrefixChars.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.PointsPerLine.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.ValuesMode.ToString(CultureInfo.InvariantCulture));
            WriteD(w, f.EqualDt);
            w.WriteLine(f.FormatMode.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.CharsPerItem.ToString(CultureInfo.InvariantCulture));
            // Schema v2 appended fields.
            w.WriteLine(f.SpecUnit.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(f.HistUnit.ToString(CultureInfo.InvariantCulture));
        }

        private static ThFunction ReadOne(StreamReader r, int version)
        {
            ThFunction f = new ThFunction();
            f.Name = Need(r).Trim();
            f.Type = ReadI(r);
            int n = ReadI(r);
            if (n < 0) n = 0;
            // A saved count above MaxPoints is still read through in full, so the fields after the
            // points stay aligned; only the first MaxPoints pairs are kept.
            int keep = (n > MaxPoints) ? MaxPoints : n;
            for (int i = 0; i < n; i++)
            {
                double t = ReadD(r);
                double v = ReadD(r);
                if (i < keep) { f.Time.Add(t); f.Value.Add(v); }
            }
            f.Period = ReadD(r);
            f.Amplitude = ReadD(r);
            f.RampTime = ReadD(r);
            f.MaxTime = ReadD(r);
            f.Steps = ReadI(r);
            f.Cycles = ReadI(r);
            f.FreqMin = ReadD(r);
            f.FreqMax = ReadD(r);
            f.TargetSpectrum = Need(r).Trim();
            f.ReferenceName = Need(r).Trim();
            f.FilePath = Need(r).Trim();
            f.HeaderLines = ReadI(r);
            f.PrefixChars = ReadI(r);
            f.PointsPerLine = ReadI(r);
            f.ValuesMode = ReadI(r);
            f.EqualDt = ReadD(r);
            f.FormatMode = ReadI(r);
            f.CharsPerItem = ReadI(r);
            // Invalid file-reading settings are reset to the same values CreateDefault gives a
            // FromFile function.
            if (f.PointsPerLine < 1) f.PointsPerLine = 1;
            if (!(f.EqualDt > 0)) f.EqualDt = 0.02;
            if (f.CharsPerItem < 1) f.CharsPerItem = 10;
            // Version 1 blocks end before the unit fields, which are then not set here. In version
            // 2, any unit value other than 1 becomes 0 (g).
            if (version >= 2)
            {
                f.SpecUnit = ReadI(r);
                f.HistUnit = ReadI(r);
                if (f.SpecUnit != 1) f.SpecUnit = 0;
                if (f.HistUnit != 1) f.HistUnit = 0;
            }
            return f;
        }

        // One-line string: newline characters would break the block layout.
        private static void WriteS(StreamWriter w, string s)
        {
            // Null writes an empty line, and CR and LF become spaces so that one string takes one
            // line. ReadOne trims on reading, so leading and trailing spaces are not preserved.
            if (s == null) s = "";
            s = s.Replace('\r', ' ').Replace('\n', ' ');
            w.WriteLine(s);
        }

        private static void WriteD(StreamWriter w, double v)
        {
            // Non-finite numbers are saved as 0.
            if (double.IsNaN(v) || double.IsInfinity(v)) v = 0;
            w.WriteLine(v.ToString("G17", CultureInfo.InvariantCulture));
        }

        private static string Need(StreamReader r)
        {
            // A missing line throws EndOfStreamException, so a truncated block aborts the whole
            // read.
            string line = r.ReadLine();
            if (line == null) throw new EndOfStreamException("Time history block is incomplete.");
            return line;
        }

        private static int ReadI(StreamReader r)
        {
            // Text that parses in neither culture reads as 0 rather than throwing; only the end of
            // the stream makes a read fail.
            string t = Need(r).Trim();
            int v;
            if (int.TryParse(t, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out v)) return v;
            if (int.TryParse(t, NumberStyles.Integer,
                CultureInfo.CurrentCulture, out v)) return v;
            return 0;
        }

        private static double ReadD(StreamReader r)
        {
            // The invariant pass matches the G17 text that WriteD produces; the current-culture
            // pass is the fallback, and unparseable text gives 0.
            string t = Need(r).Trim();
            double v;
            if (double.TryParse(t, NumberStyles.Float,
                CultureInfo.InvariantCulture, out v)) return v;
            if (double.TryParse(t, NumberStyles.Float,
                CultureInfo.CurrentCulture, out v)) return v;
            return 0;
        }
    }
}
