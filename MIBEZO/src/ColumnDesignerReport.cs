/*
 * Builds a multi-topic printed report for the designed column selected in a designer form, and
 * shows it in a print preview. ShowPreview asks for options in a modal dialog, remembers them in
 * static fields, and takes a snapshot of the summary data into a ReportState. It then wires up a
 * PrintDocument: BeginPrint rewinds the cursors, and PrintPage dispatches on the current topic.
 * Each topic printer draws rows until the page is full, keeps its row cursor in the shared state
 * and sets HasMorePages. Advance then hands over to the next selected topic in the fixed order
 * memo, forces, interaction, detailing, quantities. Elevation, section and interaction drawings
 * are requested from the designer form while pages print, but the calculation memo is built
 * beforehand as a flat list of typed items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Column designer report system (checker-style memo).
    /// Topics: calculation memo (project → materials/φ → methodology → verdict → story table), story forces,
    /// interaction pages (2D P–M + 3D φPn–M2–M3, up to two stories per page), detailing and quantities.
    /// </summary>
    public static class ColumnDesignerReport
    {
        // Options chosen for the current preview session; each later "run" opens with these defaults.
        static int _lastReportLanguage = -1; // -1 = follow Myglobals.TheLanguage
        /// <summary>
        /// These statics live for the whole process and are shared by every call to ShowPreview.
        /// They are written only after the options dialog returns OK with at least one topic, so a
        /// cancelled dialog leaves the previous choices in place for the next run.
        /// </summary>
        static string _lastPaperKind = "A4";
        static bool _lastLandscape = true;
        /// <summary>
        /// Margins are kept in millimetres as decimals because they feed NumericUpDown.Value
        /// directly. MakeMarginNud clamps them to 0..50, and MmToHundredths converts them only when
        /// the PrintDocument is configured.
        /// </summary>
        static decimal _lastMarginLeftMm = 12m, _lastMarginRightMm = 12m, _lastMarginTopMm = 12m, _lastMarginBottomMm = 12m;
        /// <summary>
        /// The topic flags seed the dialog's checkboxes. The explanation flag stores the combined
        /// value from the dialog, which is false whenever the memo was off. Reopening the dialog
        /// after a run without the memo therefore shows the explanation box unchecked.
        /// </summary>
        static bool _lastIncludeMemo = true;
        static bool _lastIncludeForces = true;
        static bool _lastIncludeDetailing = true;
        static bool _lastIncludeQuantities = true;
        static bool _lastIncludeExplanation = true;
        static bool _lastIncludeInteraction = true;

        /// <summary>
        /// This is the shared palette for banners, section bars, note boxes and pass/fail rows. The
        /// colours are readonly statics, and the drawing code wraps them in brushes or pens created
        /// on the spot.
        /// </summary>
        static readonly Color BannerBg = Color.FromArgb(28, 55, 90);
        static readonly Color SectionBg = Color.FromArgb(236, 242, 248);
        static readonly Color NoteBg = Color.FromArgb(255, 249, 230);
        static readonly Color NoteBorder = Color.FromArgb(210, 180, 90);
        /// <summary>
        /// OkBg and NgBg colour the verdict bar, failing table rows and the detailing story
        /// headers. AltRow shades alternate rows in the forces and quantities tables.
        /// </summary>
        static readonly Color OkBg = Color.FromArgb(220, 242, 228);
        static readonly Color NgBg = Color.FromArgb(252, 228, 228);
        static readonly Color GridLine = Color.FromArgb(200, 210, 220);
        static readonly Color AltRow = Color.FromArgb(248, 250, 252);

        sealed class MemoItem
        {
            public MemoItemKind Kind;
            public string A;
            public string B;
            public string C;
            public string D;
            public string E;
            public string F;
            public string G;
            public string H;
            public string I;
            /// <summary>
            /// Fail drives the red shading in DrawSummaryTableRow, and Pass picks the green or red
            /// fill of a StatusRow. BuildMemoItems always sets the two as opposites.
            /// </summary>
            public bool Fail;  // status row / table row highlight
            public bool Pass;
            /// <summary>
            /// This is read only for Spacer items, where heights below 4 are raised to 4 in both
            /// the estimate and the drawing.
            /// </summary>
            public float ExtraH;  // spacer height
        }

        /// <summary>
        /// The kind decides both the height EstimateMemoHeight predicts and the way DrawMemoItem
        /// paints the item. KvRow, TableHeader and TableRow fall through to the 16 px default in
        /// the estimate.
        /// </summary>
        enum MemoItemKind
        {
            Banner,
            SectionTitle,
            NoteBox,
            Bullet,
            KvRow,
            TableHeader,
            TableRow,
            StatusRow,
            Spacer,
            Footer
        }

        /// <summary>
        /// These are the report topics in their print order. FirstIncludedPage and
        /// TryNextIncludedPage walk them in this same sequence.
        /// </summary>
        enum PageKind
        {
            CalcMemo,
            StoryForces,
            Interaction,
            Detailing,
            Quantities
        }

        /// <summary>
        /// One story to draw on an interaction page. StoryIndex starts at 1, as
        /// BuildInteractionPageSpecs produces it. Caption is the label used when neither a story
        /// row nor the designer's drawing call supplies a name.
        /// </summary>
        sealed class InteractionPageSpec
        {
            public int StoryIndex;
            public string Caption;
        }

        /// <summary>
        /// Holds all data and print progress for one preview session. Capture fills the data fields
        /// once. The index fields are cursors that the topic printers move forward and that
        /// ResetPrintState or Advance rewind, so the event-driven print loop can resume where the
        /// previous page stopped.
        /// </summary>
        sealed class ReportState
        {
            public ColumnDesignerForm Designer;
            public string Title;
            public ColumnStorySummaryRow[] Stories;

            // calc memo
            public List<MemoItem> MemoItems;
            /// <summary>
            /// This is the position of the next memo item to draw. PrintMemoPages treats zero as
            /// the start of the topic and lets that first item through even if it overflows.
            /// </summary>
            public int MemoItemIndex;

            // stories table
            public int StoryRowIndex;

            // detailing
            public int DetailRowIndex;
            public int DetailElevPhase; // 0=elevation pending, 1 done

            // quantities
            public int QtyRowIndex;

            // current topic being printed
            public PageKind Page;

            // summary fields captured at preview time
            public string CodeName;
            /// <summary>
            /// Both totals are read from the designer once, at capture time. They are printed in
            /// the memo's verdict section and on the quantities page, so they reflect the design as
            /// it was when the preview opened.
            /// </summary>
            public double ConcreteM3;
            public double SteelKg;
            /// <summary>
            /// This is the number of selected design combinations. It is zero when the index array
            /// is null or reading it throws, and the memo prints it only for envelope runs.
            /// </summary>
            public int CombinationCount;
            /// <summary>
            /// FailedStories counts the non-null rows whose Passed is false. MaxUtilization is the
            /// largest Utilization among the non-null rows, starting from 0, so zero or negative
            /// values all show as 0.000.
            /// </summary>
            public int FailedStories;
            public double MaxUtilization;
            /// <summary>
            /// This is true when the last design ran as an envelope or envelope mode is currently
            /// selected. It switches the memo's design-mode text and turns on the combinations
            /// line.
            /// </summary>
            public bool WasEnvelope;
            /// <summary>
            /// The codes are 0 for English, 1 for Arabic and 2 for Russian, as T and the dialog's
            /// radio buttons map them. The value is fixed for the session and passed down to the
            /// drawing helpers.
            /// </summary>
            public int ReportLanguage;
            /// <summary>
            /// This is null when the quantities topic was not selected. PrintQuantitiesPages then
            /// treats it as an empty list.
            /// </summary>
            public List<QtyRow> QtyRows;
            /// <summary>
            /// This is null unless the interaction topic was selected, and IsPageIncluded also
            /// skips the topic when the list is empty.
            /// </summary>
            public List<InteractionPageSpec> InteractionPages;
            public int InteractionIndex;

            /// <summary>
            /// These are copied from the options, but Capture can switch IncludeCalcMemo back on
            /// when every topic is off. They can therefore differ from what the user ticked.
            /// </summary>
            public bool IncludeCalcMemo = true;
            public bool IncludeStoryForces = true;
            public bool IncludeDetailing = true;
            public bool IncludeQuantities = true;
            public bool IncludeExplanation = true;
            public bool IncludeInteraction = true;
        }

        /// <summary>
        /// One line of the reinforcement quantities table. LengthM is the length of one piece (a
        /// bar or a tie), Count is the number of pieces, and WeightKg is the total for all the
        /// pieces together.
        /// </summary>
        sealed class QtyRow
        {
            public string Story;
            public string Item;
            public string Spec;
            public double LengthM;
            public int Count;
            public double WeightKg;
        }

        /// <summary>
        /// These are the choices returned by the options dialog. Language uses the same 0/1/2 codes
        /// as ReportState.ReportLanguage, and the margins are in millimetres.
        /// </summary>
        sealed class ReportPrintOptions
        {
            public int Language;
            public string PaperKind;
            public bool Landscape;
            public decimal MarginLeftMm;
            public decimal MarginRightMm;
            public decimal MarginTopMm;
            public decimal MarginBottomMm;
            public bool IncludeCalcMemo = true;
            public bool IncludeStoryForces = true;
            public bool IncludeDetailing = true;
            public bool IncludeQuantities = true;
            public bool IncludeExplanation = true;
            public bool IncludeInteraction = true;
        }

        /// <summary>Build memo model and show it inside a PrintPreviewDialog.</summary>
        public static void ShowPreview(ColumnDesignerForm designer, ColumnStorySummaryRow[] stories)
        {
            // A missing or disposed designer returns silently. A member number below 1 means no
            // column is selected, and that message uses the global UI language rather than the
            // report language, which has not been chosen yet.
            if (designer == null || designer.IsDisposed) return;
            if (designer.SelectedAamoodForDesign < 1)
            {
                MessageBox.Show(designer,
                    Myglobals.TheLanguage == 1 ? "لا يوجد عمود محدد." :
                    Myglobals.TheLanguage == 2 ? "Колонна не выбрана." :
                    "No column is selected.",
                    "AMS",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            ReportPrintOptions opts;
            // A cancel, or an OK with no topics ticked, returns false here and leaves the
            // remembered options untouched.
            if (!TryAskReportOptions(designer, out opts)) return;
            // The options are remembered before the preview opens, so the next dialog starts from
            // them even if printing fails.
            _lastReportLanguage = opts.Language;
            _lastPaperKind = opts.PaperKind;
            _lastLandscape = opts.Landscape;
            _lastMarginLeftMm = opts.MarginLeftMm;
            _lastMarginRightMm = opts.MarginRightMm;
            _lastMarginTopMm = opts.MarginTopMm;
            _lastMarginBottomMm = opts.MarginBottomMm;
            _lastIncludeMemo = opts.IncludeCalcMemo;
            _lastIncludeForces = opts.IncludeStoryForces;
            _lastIncludeDetailing = opts.IncludeDetailing;
            _lastIncludeQuantities = opts.IncludeQuantities;
            _lastIncludeExplanation = opts.IncludeExplanation;
            _lastIncludeInteraction = opts.IncludeInteraction;

            // The report works on a snapshot taken here. Later changes in the designer do not
            // alter the data, except for drawings that are fetched while the pages are printed.
            ReportState state = Capture(designer, stories, opts);
            if (state == null) return;
            // Exceptions thrown while the document is built or the preview dialog is shown end up
            // in one warning box with the exception message, instead of reaching the designer
            // form.
            try
            {
                PrintDocument doc = new PrintDocument();
                // Sanitize turns characters that are invalid in file names into underscores, and
                // uses "Column" when the title is empty.
                doc.DocumentName = "ColumnReport_" + Sanitize(state.Title);
                ApplyPrintOptions(doc, opts);
                // BeginPrint fires for every preview render and for a real print run, so the
                // cursors must be reset each time. Otherwise a second render would resume where
                // the last one stopped and come out empty.
                doc.BeginPrint += delegate { ResetPrintState(state); };
                // PrintPage gets the captured state through the closure. All pagination progress
                // lives in that object, because the event args are new for every page.
                doc.PrintPage += delegate(object s, PrintPageEventArgs pe) { PrintPage(state, pe); };

                // The dialog is disposed when it closes. Width and height set its initial size in
                // pixels.
                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = doc;
                    preview.Width = 1100;
                    preview.Height = 780;
                    preview.Text = opts.Language == 1 ? "معاينة تقرير العمود / PDF"
                        : opts.Language == 2 ? "Просмотр отчёта колонны / PDF"
                        : "Column report preview / PDF";
                    preview.ShowDialog(designer);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(designer, ex.Message, "Column Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Copies everything the report needs from the designer into a new state object, works out
        /// the pass/fail counts, and then prebuilds the topics that need prepared data. A null
        /// stories array becomes an empty one, so later loops only need to check individual rows
        /// for null.
        /// </summary>
        static ReportState Capture(ColumnDesignerForm designer, ColumnStorySummaryRow[] stories, ReportPrintOptions opts)
        {
            ReportState state = new ReportState();
            state.Designer = designer;
            state.Title = designer.SelectedColumnDisplayName;
            // For example, member 7 with no display name gets the title "Column 7".
            if (string.IsNullOrEmpty(state.Title)) state.Title = "Column " + designer.SelectedAamoodForDesign;
            state.Stories = stories ?? new ColumnStorySummaryRow[0];

            // The code name is resolved in the report language chosen in the dialog, not in the UI
            // language.
            state.CodeName = ColumnDesignCodePack.FromGlobals().DisplayName(opts.Language);

            double concreteM3;
            double steelKg;
            // The totals are read now, so later edits in the designer do not change the quantities
            // printed in this preview.
            designer.TryGetQuantityTotals(out concreteM3, out steelKg);
            state.ConcreteM3 = concreteM3;
            state.SteelKg = steelKg;
            // Either flag is enough for the memo to describe an envelope run and list the
            // combination count.
            state.WasEnvelope = designer.LastDesignWasEnvelope || designer.IsEnvelopeModeSelected;
            state.ReportLanguage = opts.Language;
            state.IncludeCalcMemo = opts.IncludeCalcMemo;
            state.IncludeStoryForces = opts.IncludeStoryForces;
            state.IncludeDetailing = opts.IncludeDetailing;
            state.IncludeQuantities = opts.IncludeQuantities;
            state.IncludeExplanation = opts.IncludeExplanation;
            state.IncludeInteraction = opts.IncludeInteraction;

            int failed = 0;
            double maxU = 0d;
            // Null rows are skipped, so failures and the peak D/C only count stories that were
            // captured. With no rows, max D/C stays 0 and the verdict is a pass.
            for (int i = 0; i < state.Stories.Length; i++)
            {
                ColumnStorySummaryRow row = state.Stories[i];
                if (row == null) continue;
                if (!row.Passed) failed++;
                if (row.Utilization > maxU) maxU = row.Utilization;
            }
            state.FailedStories = failed;
            state.MaxUtilization = maxU;

            try
            {
                // When the combination list cannot be read, the count falls back to 0 instead of
                // stopping the report.
                int[] ix = FrameConcreteDesignModel.SelectedDesignCombinationIndices();
                state.CombinationCount = ix != null ? ix.Length : 0;
            }
            catch
            {
                state.CombinationCount = 0;
            }

            // This build step must come after the counts above, because BuildMemoItems prints
            // FailedStories, MaxUtilization and CombinationCount. Only the memo, quantities and
            // interaction topics are prepared here. The story forces and detailing topics read the
            // story rows directly while printing.
            if (state.IncludeCalcMemo)
                state.MemoItems = BuildMemoItems(state);
            if (state.IncludeQuantities)
                state.QtyRows = BuildQuantityRows(designer, state.Stories, opts.Language);
            if (state.IncludeInteraction)
                state.InteractionPages = BuildInteractionPageSpecs(designer, state.Stories);

            // At least one topic must render something — fall back to the calc memo.
            if (!state.IncludeCalcMemo && !state.IncludeStoryForces && !state.IncludeInteraction
                && !state.IncludeDetailing && !state.IncludeQuantities)
            {
                state.IncludeCalcMemo = true;
                state.MemoItems = BuildMemoItems(state);
            }

            return state;
        }

        /// <summary>
        /// Produces the list of stories that get an interaction slot, numbered from 1. When there
        /// are story rows, their count is used. Otherwise the count comes from the main form's
        /// member data, and a null main form or a member number below 1 leaves it at 0, which the
        /// clamp below raises to a single story.
        /// </summary>
        static List<InteractionPageSpec> BuildInteractionPageSpecs(ColumnDesignerForm designer, ColumnStorySummaryRow[] stories)
        {
            List<InteractionPageSpec> list = new List<InteractionPageSpec>();
            // A null designer gives an empty list, and IsPageIncluded then skips the interaction
            // topic altogether.
            if (designer == null) return list;

            int stc = 0;
            if (stories != null) stc = stories.Length;
            if (stc < 1)
            {
                try
                {
                    MainForm mf = MainForm.TryGetMainForm();
                    int aamood = designer.SelectedAamoodForDesign;
                    if (mf != null && aamood > 0) stc = mf.AamoodElement[aamood].SpanNumber;
                }
                catch { stc = 1; }
            }
            // A report shows at most 12 interaction stories, and always at least one. With no
            // stories, the span count of the selected member is used; if reading it throws, one
            // story is assumed.
            int maxStories = Math.Min(Math.Max(stc, 1), 12);
            // For example, 15 stories produce specs 1 to 12 only, and stories 13 to 15 get no
            // interaction slot. maxStories is also passed as the second argument of the name
            // lookup.
            for (int story = 1; story <= maxStories; story++)
            {
                string caption;
                // The caption falls back to "#n" when the lookup throws or returns null.
                try { designer.TryGetStoryDisplayName(story, maxStories, out caption); }
                catch { caption = "#" + story; }
                list.Add(new InteractionPageSpec { StoryIndex = story, Caption = caption ?? ("#" + story) });
            }
            return list;
        }

        /// <summary>
        /// Builds the calculation memo as a flat list of items in section order: banner, project
        /// data, materials, an optional methodology section, the verdict with totals, the story
        /// table and a footer. Pagination happens later in PrintMemoPages, so nothing here depends
        /// on paper size or margins. Every text goes through T with the report language.
        /// </summary>
        static List<MemoItem> BuildMemoItems(ReportState state)
        {
            int lang = state.ReportLanguage;
            List<MemoItem> items = new List<MemoItem>();

            items.Add(new MemoItem { Kind = MemoItemKind.Banner, A = T(lang, "COLUMN DESIGN REPORT", "تقرير تصميم العمود", "ОТЧЁТ ПРОЕКТИРОВАНИЯ КОЛОННЫ"), B = state.Title });
            items.Add(new MemoItem { Kind = MemoItemKind.Spacer, ExtraH = 6f });

            items.Add(Sec(lang, "1. Project / member", "1. المشروع / العنصر", "1. Проект / элемент"));
            items.Add(Kv(T(lang, "Column group", "مجموعة الأعمدة", "Группа колонн"), state.Title));
            items.Add(Kv(T(lang, "Design code", "كود التصميم", "Нормы"), state.CodeName));
            items.Add(Kv(T(lang, "Design mode", "وضع التصميم", "Режим"),
                state.WasEnvelope
                    ? T(lang, "Envelope (selected design combinations)",
                        "المغلف (تراكيب التصميم المحددة)",
                        "Огибающая (выбранные комбинации)")
                    : T(lang, "Single case / combination", "حالة / تركيبة واحدة", "Один случай / комбинация")));
            // The combination count appears only for envelope runs, because a single case or
            // combination has nothing to count.
            if (state.WasEnvelope)
                items.Add(Kv(T(lang, "Combinations considered", "عدد التراكيب", "Число комбинаций"),
                    state.CombinationCount.ToString(CultureInfo.InvariantCulture)));
            // This counts every array entry, null rows included, while the story table below lists
            // only the non-null ones.
            items.Add(Kv(T(lang, "Stories", "عدد الطوابق", "Этажей"),
                state.Stories.Length.ToString(CultureInfo.InvariantCulture)));
            // The date is taken when the memo is built, which is when the preview opens, in a
            // fixed yyyy-MM-dd HH:mm form that does not depend on culture.
            items.Add(Kv(T(lang, "Date", "التاريخ", "Дата"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)));

            items.Add(Sec(lang, "2. Materials & limits", "2. المواد والحدود", "2. Материалы и пределы"));
            // The pack is read from the globals again here, apart from the one Capture used for
            // the code name.
            ColumnDesignCodePack pack = ColumnDesignCodePack.FromGlobals();
            // Values of 1 or less are treated as unset, and typical defaults of 25 MPa concrete
            // and 420 MPa steel are shown instead.
            double fc = Globals.Sectionfc > 1d ? Globals.Sectionfc : 25d;
            double fy = Globals.fybar1 > 1d ? Globals.fybar1 : 420d;
            // Invariant formatting keeps a dot as the decimal mark whatever the machine locale.
            // For example, fc = 30 prints "30 MPa" and 27.5 prints "27.5 MPa".
            items.Add(Kv("fc′ / fck", fc.ToString("0.##", CultureInfo.InvariantCulture) + " MPa"));
            items.Add(Kv("fy (long.)", fy.ToString("0.##", CultureInfo.InvariantCulture) + " MPa"));
            // The ρ limits are stored as fractions and shown as percentages, so a pack value of
            // 0.01 prints as 1.00%.
            items.Add(Kv("ρmin / ρmax",
                string.Format(CultureInfo.InvariantCulture, "{0:0.00}% / {1:0.00}%", pack.RhoMin * 100d, pack.RhoMax * 100d)));
            items.Add(Kv("φ (compression ties)", pack.PhiCompressionTies.ToString("0.00", CultureInfo.InvariantCulture)));
            items.Add(Kv("φ (tension)", pack.PhiTension.ToString("0.00", CultureInfo.InvariantCulture)));

            // The dialog turns this flag on only together with the memo, so the methodology
            // section never appears without the memo around it.
            if (state.IncludeExplanation)
            {
                items.Add(Sec(lang, "3. Solution methodology (explained)", "3. منهجية الحساب (شرح)", "3. Методика расчёта (подробно)"));
                items.Add(Note(T(lang,
                    "The keys below explain the column design solution. Later tables and interaction pages refer to the same path (loads → φPn–M surface → D/C → bars → ties).",
                    "المفاتيح التالية تشرح حل تصميم العمود. الجداول وصفحات مخطط الترابط تعتمد نفس المسار (أحمال → سطح φPn–M → D/C → قضبان → أساور).",
                    "Ниже объясняется путь расчёта колонны. Таблицы и диаграммы используют тот же путь (нагрузки → поверхность φPn–M → D/C → стержни → хомуты).")));
                items.Add(Bullet(T(lang,
                    "[C1] Loads — For each story, P, M2 and M3 are taken at the top and bottom stations from analysis for the selected load case, combination, or every combination (envelope). Governing UP/DN extremes are stored for the forces page.",
                    "[C1] الأحمال — لكل طابق تُؤخذ P و M2 و M3 عند محطتي الأعلى والأسفل من نتائج التحليل للحالة أو التركيبة أو كل التراكيب (المغلف). تُحفظ القيم الحاكمة أعلى/أسفل لصفحة القوى.",
                    "[C1] Нагрузки — для этажа берутся P, M2, M3 сверху/снизу из анализа для случая, комбинации или всех комбинаций (огибающая).")));
                items.Add(Bullet(T(lang,
                    "[C2] Materials & φ — Concrete fc′/fck and steel fy come from project globals. Strength-reduction factors φ (compression with ties, tension) and ρmin/ρmax are taken from the active column code pack.",
                    "[C2] المواد و φ — مقاومة البيتون والفولاذ من إعدادات المشروع. φ وρmin/ρmax وانفعال السحق من حزمة الكود المختار، ولا يُعاد الاختيار إلى ACI أثناء رسم المخطط.",
                    "[C2] Материалы и φ — fc′/fy из проекта; φ и ρmin/ρmax из активного пакетa норм колонн.")));
                items.Add(Bullet(T(lang,
                    "[C3] Interaction surface — The φPn–M2–M3 failure surface is built from the concrete section plus longitudinal bars (strain compatibility / Whitney stress block as applicable to the code).",
                    "[C3] سطح الترابط — ACI والكود السوري: كتلة ويتني وانفعال 0.003. SP 63: إجهاد Rb على كامل ارتفاع منطقة الضغط وانفعال 0.0035 ومعامل 1. الكود السوري على النموذج المعتمد، وبنوده غير مقفلة سطراً بسطر.",
                    "[C3] Поверхность взаимодействия — φPn–M2–M3 строится из бетонного сечения и продольной арматуры (совместимость деформаций / блок Уитни по нормам).")));
                items.Add(Bullet(T(lang,
                    "[C4] Demand / capacity — For demand (P, M2, M3) the governing angle θ is selected; resultant M = √(M2²+M3²) is compared to capacity Mc on that P–M curve. Utilization D/C = Mdemand/Mcapacity (NG if the point lies outside the surface).",
                    "[C4] الطلب/المقاومة — لطلب (P, M2, M3) تُختار الزاوية الحاكمة θ؛ يُقارن M الناتج = √(M2²+M3²) مع السعة Mc على منحنى P–M. النسبة D/C = Mطلب/Mسعة (NG إن وقع الطلب خارج السطح).",
                    "[C4] Спрос/несущая способность — выбирается угол θ; M=√(M2²+M3²) сравнивается с Mc; D/C = Mспрос/Mнес.")));
                items.Add(Bullet(T(lang,
                    "[C5] Longitudinal bars — Required As is iterated so that ρmin ≤ ρ ≤ ρmax and the interaction check passes. Bar count, diameter and cover become the story schedule used for detailing sketches and quantities.",
                    "[C5] التسليح الطولي — يُكرَّر حساب As حتى تتحقق ρmin ≤ ρ ≤ ρmax وفحص الترابط. العدد والقطر والغطاء تدخل جدول الطابق لمخطط المقطع والكميات.",
                    "[C5] Продольная арматура — подбор As при ρmin…ρmax и проверке взаимодействия; число/диаметр — в ведомость этажа.")));
                items.Add(Bullet(T(lang,
                    "[C6] Ties / stirrups — Tie diameter, number of legs and spacing in top, middle and bottom zones follow code detailing rules. When seismic design is active, hinge-zone maximum spacing is checked (OK/NG).",
                    "[C6] الأساور — قص ACI والكود السوري: Vc=0.17√fc وφ=0.75 بمقاومة فولاذ الأسورة. قص SP 63: شدة الأساور RequiredQsw. التباعد الإنشائي والزلزالي يبقى فوق ذلك.",
                    "[C6] Хомуты — диаметр, ветви и шаг (верх/середина/низ) по нормам; при сейсмике проверяется макс. шаг в пластической зоне.")));
                items.Add(Bullet(T(lang,
                    "[C7] Envelope mode — Each combination checked in Select Design Combinations is designed; per story the governing (worst) As, D/C and tie spacings are retained for detailing, quantities and this report.",
                    "[C7] وضع المغلف — يُصمَّم كل تركيب محدد في نافذة تراكيب التصميم؛ لكل طابق يُحتفظ بأسوأ As و D/C وتباعدات الأساور للتفاصيل والكميات وهذا التقرير.",
                    "[C7] Режим огибающей — считается каждая комбинация из окна выбора; для этажа сохраняются наихудшие As, D/C и шаги хомутов.")));
                items.Add(Bullet(T(lang,
                    "[C8] Report graphics — Interaction pages show the story name plus 2D P–M (governing θ) and 3D φPn–M2–M3. Detailing pages export the multi-story longitudinal detailing elevation (stirrup zones, lap splices, story labels) then a cross-section per story.",
                    "[C8] رسوم التقرير — صفحات مخطط الترابط تعرض اسم الطابق مع منحنى P–M الثنائي (θ الحاكمة) وسطح φPn–M2–M3. صفحات التفاصيل تصدّر المقطع العرضي والمقطع الطولي للقضبان لكل طابق.",
                    "[C8] Чертежи — имя этажа, 2D P–M (угол θ) и 3D φPn–M2–M3; деталировка — поперечное и продольное сечение стержней.")));
            }

            items.Add(Sec(lang, "4. Envelope verdict", "4. خلاصة المغلف", "4. Итог огибающей"));
            // The verdict comes from FailedStories, which counts every non-null row where Passed
            // is false.
            bool allPass = state.FailedStories == 0;
            // The status row carries both text and colour. A gives the verdict or the failure
            // count, and B gives the peak D/C to three decimals, for example "max D/C = 0.874".
            items.Add(new MemoItem
            {
                Kind = MemoItemKind.StatusRow,
                A = allPass ? T(lang, "ALL STORIES PASS", "كل الطوابق مقبولة", "ВСЕ ЭТАЖИ ПРОШЛИ") : T(lang, "FAILED STORIES: " + state.FailedStories, "طوابق فاشلة: " + state.FailedStories, "ОШИБОК: " + state.FailedStories),
                B = string.Format(CultureInfo.InvariantCulture, "max D/C = {0:0.000}", state.MaxUtilization),
                Pass = allPass,
                Fail = !allPass
            });
            // The units m³ and mm² are added as literal text after invariant formatting of the
            // stored totals.
            items.Add(Kv(T(lang, "Concrete volume", "حجم الخرسانة", "Объём бетона"), state.ConcreteM3.ToString("0.000", CultureInfo.InvariantCulture) + " m³"));
            // This is labelled as As in mm², but it prints state.SteelKg, the second total
            // returned by TryGetQuantityTotals.
            items.Add(Kv(T(lang, "Σ As (UI)", "مجموع As (واجهة)", "Σ As (UI)"), state.SteelKg.ToString("0", CultureInfo.InvariantCulture) + " mm²"));

            items.Add(Sec(lang, "5. Story summary", "5. ملخص الطوابق", "5. Сводка этажей"));
            // The nine header cells line up with the nine fixed widths in DrawSummaryTableRow, so
            // adding a column means changing the header, the rows and that width array together.
            items.Add(new MemoItem
            {
                Kind = MemoItemKind.TableHeader,
                A = T(lang, "Story", "طابق", "Этаж"), B = T(lang, "Combo", "تركيبة", "Комб."), C = "P", D = "M2", E = "M3", F = "As", G = "ρ%", H = "D/C", I = T(lang, "Status", "حالة", "Статус")
            });
            // Null rows are skipped here as well, so this table can have fewer rows than the
            // "Stories" count printed above.
            for (int i = 0; i < state.Stories.Length; i++)
            {
                ColumnStorySummaryRow row = state.Stories[i];
                if (row == null) continue;
                // Governing load names are cut to 18 characters for the 100 px Combo column, and a
                // failed design shows FAIL in the As column instead of a number. A null StoryName
                // falls back to the story index.
                items.Add(new MemoItem
                {
                    Kind = MemoItemKind.TableRow,
                    A = row.StoryName ?? row.StoryIndex.ToString(CultureInfo.InvariantCulture),
                    B = Trunc(row.GoverningLoadName, 18),
                    C = row.P_kN.ToString("0.0", CultureInfo.InvariantCulture),
                    D = row.M2_kNm.ToString("0.0", CultureInfo.InvariantCulture),
                    E = row.M3_kNm.ToString("0.0", CultureInfo.InvariantCulture),
                    F = row.DesignFailed ? "FAIL" : row.As_mm2.ToString("0", CultureInfo.InvariantCulture),
                    G = row.RhoPercent.ToString("0.00", CultureInfo.InvariantCulture),
                    H = row.Utilization.ToString("0.000", CultureInfo.InvariantCulture),
                    I = row.Passed ? "OK" : "NG",
                    Pass = row.Passed,
                    Fail = !row.Passed
                });
            }

            // The footer is the last item, so it prints right where the story table ends rather
            // than at the bottom of the page.
            items.Add(new MemoItem { Kind = MemoItemKind.Footer, A = "AMS Column Designer" });
            return items;
        }

        /// <summary>
        /// Estimates the reinforcement pieces and steel mass for each story from its bar and tie
        /// schedule. Each usable story gives one longitudinal row, and then a tie row when the tie
        /// data is positive, in the order of the story rows. A null designer or stories array gives
        /// an empty list.
        /// </summary>
        static List<QtyRow> BuildQuantityRows(ColumnDesignerForm designer, ColumnStorySummaryRow[] stories, int lang)
        {
            List<QtyRow> list = new List<QtyRow>();
            if (designer == null || stories == null) return list;

            for (int i = 0; i < stories.Length; i++)
            {
                ColumnStorySummaryRow row = stories[i];
                // Failed designs get no quantity rows, since their bar schedule is not a final
                // result.
                if (row == null || row.DesignFailed) continue;
                // Unnamed stories are labelled "S" plus the index here, while the detailing and
                // interaction pages use "#" plus the index.
                string story = row.StoryName ?? ("S" + row.StoryIndex);
                // A length of 0 or less falls back to 3 m, and a cover of 0 or less falls back to
                // 40 mm.
                double L = row.Length_m > 0d ? row.Length_m : 3d;
                double cover = row.Cover_mm > 0d ? row.Cover_mm / 1000d : 0.04;
                // The bar runs the story length less cover at both ends, and is at least 0.10 m.
                // For example, L = 3 m with 40 mm cover gives 2.92 m.
                double lb = Math.Max(0.10d, L - 2d * cover);
                // The bar diameter is in millimetres and is converted to metres before the area is
                // taken. A diameter of 0 gives zero weight, but the row is still listed.
                double dB = row.BarDiameterMm / 1000d;
                double Ab = Math.PI * dB * dB / 4d;
                // The mass uses steel density 7850 kg/m³. For Ø16, the area is π·0.016²/4 ≈
                // 2.01e-4 m², so a 2.92 m bar weighs about 4.6 kg.
                double wPerBar = Ab * lb * 7850d;
                // Count and weight treat a negative bar count as 0, while the Spec text shows the
                // count as stored, for example "8Ø16".
                list.Add(new QtyRow
                {
                    Story = story,
                    Item = T(lang, "Longitudinal", "طولي", "Продольная"),
                    Spec = string.Format(CultureInfo.InvariantCulture, "{0}Ø{1}", row.BarCount, row.BarDiameterMm),
                    LengthM = lb,
                    Count = Math.Max(0, row.BarCount),
                    WeightKg = wPerBar * Math.Max(0, row.BarCount)
                });

                // The average tie spacing uses only positive zones. Ties are listed only when that
                // spacing and the tie diameter are both positive.
                double s = AveragePositive(row.STop_m, row.SMiddle_m, row.SBottom_m);
                if (s > 1e-6 && row.TieDiameterMm > 0)
                {
                    // The tie count is the story length over the average spacing, rounded up. For
                    // example, 3 m at 0.15 m gives 20 ties.
                    int ties = Math.Max(1, (int)Math.Ceiling(L / s));
                    // The tie length is the perimeter inside the cover, with each side at least
                    // 0.05 m, times the leg count. For example, a 0.4×0.4 m section with 40 mm
                    // cover gives 2·(0.32+0.32) = 1.28 m.
                    double perim = 2d * (Math.Max(0.05, row.Width_m - 2d * cover) + Math.Max(0.05, row.Height_m - 2d * cover));
                    // A leg count of 0 or less becomes 1. The inner perimeter is multiplied by the
                    // leg count, so each leg adds one full perimeter to the tie length.
                    int legs = Math.Max(1, row.TieLegs > 0 ? row.TieLegs : 1);
                    double tieLen = perim * legs;
                    double dT = row.TieDiameterMm / 1000d;
                    double Ab2 = Math.PI * dT * dT / 4d;
                    // For the 1.28 m perimeter above with Ø10 and two legs, the area is about
                    // 7.85e-5 m² and one tie is 2.56 m long. One tie then weighs about 1.58 kg,
                    // and 20 ties come to about 31.6 kg.
                    double weight = Ab2 * tieLen * 7850d * ties;
                    // Spec shows the average spacing in whole millimetres, so 0.15 m prints as
                    // "Ø10 @ 150 mm". LengthM is the length of one tie including all its legs.
                    list.Add(new QtyRow
                    {
                        Story = story,
                        Item = T(lang, "Ties / stirrups", "أساور", "Хомуты"),
                        Spec = string.Format(CultureInfo.InvariantCulture, "Ø{0} @ {1:0} mm", row.TieDiameterMm, s * 1000d),
                        LengthM = tieLen,
                        Count = ties,
                        WeightKg = weight
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// This is the mean of the values above 1e-9. It returns 0 when there are none or when the
        /// array is null.
        /// </summary>
        static double AveragePositive(params double[] vals)
        {
            double sum = 0d;
            int n = 0;
            if (vals == null) return 0d;
            // For zone spacings of 0.10, 0.20 and 0 m, the zero is ignored and the result is 0.15
            // m.
            for (int i = 0; i < vals.Length; i++)
            {
                if (vals[i] > 1e-9) { sum += vals[i]; n++; }
            }
            return n > 0 ? sum / n : 0d;
        }

        /// <summary>
        /// Shows a modal options dialog built in code and fills opts only when the user confirms
        /// with at least one topic. Labels and messages follow the UI language through UiLang, and
        /// only the radio buttons decide the report language. Initial values come from the
        /// remembered static fields.
        /// </summary>
        static bool TryAskReportOptions(IWin32Window owner, out ReportPrintOptions opts)
        {
            opts = null;
            // The saved language is used if one was saved; otherwise the global UI language.
            // Anything outside 0..2 becomes English.
            int lang = _lastReportLanguage >= 0 ? _lastReportLanguage : Myglobals.TheLanguage;
            // For example, a UI language code of 5 opens the dialog with English checked.
            if (lang < 0 || lang > 2) lang = 0;

            // The form and its child controls are disposed when this using block ends, after their
            // values have been read into opts.
            using (Form form = new Form())
            {
                form.Text = UiLang.T("Report options", "خيارات التقرير", "Параметры отчёта");
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(440, 600);
                form.Font = new Font("Segoe UI", 9.5f);

                GroupBox gbLang = new GroupBox { Text = UiLang.T("Language", "اللغة", "Язык"), Left = 12, Top = 10, Width = 400, Height = 100 };
                // Exactly one radio button starts checked because lang was clamped to 0..2 above.
                // All three sit in one group box, so WinForms keeps them mutually exclusive.
                RadioButton rbAr = new RadioButton { Left = 16, Top = 24, Width = 360, Text = "العربية", Checked = lang == 1 };
                RadioButton rbEn = new RadioButton { Left = 16, Top = 48, Width = 360, Text = "English", Checked = lang == 0 };
                RadioButton rbRu = new RadioButton { Left = 16, Top = 72, Width = 360, Text = "Русский", Checked = lang == 2 };
                gbLang.Controls.Add(rbAr);
                gbLang.Controls.Add(rbEn);
                gbLang.Controls.Add(rbRu);

                GroupBox gbTopics = new GroupBox { Text = UiLang.T("Report topics", "مواضيع التقرير", "Разделы отчёта"), Left = 12, Top = 118, Width = 400, Height = 178 };
                CheckBox chkMemo = new CheckBox { Left = 16, Top = 22, Width = 360, Text = UiLang.T("Calculation memo", "المذكرة الحسابية", "Расчётная записка"), Checked = _lastIncludeMemo };
                CheckBox chkExplanation = new CheckBox { Left = 36, Top = 44, Width = 340, Text = UiLang.T("  · Explanation / keys", "  · الشرح والمفاتيح", "  · Пояснения / ключи"), Checked = _lastIncludeExplanation };
                CheckBox chkForces = new CheckBox { Left = 16, Top = 68, Width = 360, Text = UiLang.T("Story forces (UP/DN) + envelope", "قوى الطوابق (أعلى/أسفل) + المغلف", "Усилия этажей + огибающая"), Checked = _lastIncludeForces };
                CheckBox chkInteraction = new CheckBox { Left = 16, Top = 92, Width = 360, Text = UiLang.T("Interaction P–M + 3D surface", "مخطط الترابط P–M + سطح ثلاثي", "Диаграмма P–M + 3D"), Checked = _lastIncludeInteraction };
                CheckBox chkDetail = new CheckBox { Left = 16, Top = 116, Width = 180, Text = UiLang.T("Detailing", "تفاصيل التسليح", "Деталировка"), Checked = _lastIncludeDetailing };
                CheckBox chkQty = new CheckBox { Left = 200, Top = 116, Width = 180, Text = UiLang.T("Quantities", "الكميات", "Ведомость"), Checked = _lastIncludeQuantities };
                // The explanation box is enabled only while the memo box is checked. The handler
                // covers later clicks, and the next line sets the state when the dialog opens.
                chkMemo.CheckedChanged += delegate { chkExplanation.Enabled = chkMemo.Checked; };
                chkExplanation.Enabled = chkMemo.Checked;
                gbTopics.Controls.Add(chkMemo);
                gbTopics.Controls.Add(chkExplanation);
                gbTopics.Controls.Add(chkForces);
                gbTopics.Controls.Add(chkInteraction);
                gbTopics.Controls.Add(chkDetail);
                gbTopics.Controls.Add(chkQty);

                GroupBox gbPage = new GroupBox { Text = UiLang.T("Paper", "الورق", "Бумага"), Left = 12, Top = 306, Width = 400, Height = 88 };
                ComboBox cboPaper = new ComboBox { Left = 110, Top = 24, Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
                // Only these four names are offered. ResolvePaperSize later looks them up in the
                // printer's own size list.
                cboPaper.Items.AddRange(new object[] { "A4", "A3", "Letter", "Legal" });
                string wantPaper = string.IsNullOrEmpty(_lastPaperKind) ? "A4" : _lastPaperKind;
                int pIx = cboPaper.Items.IndexOf(wantPaper);
                // An unknown saved paper name falls back to the first entry, A4.
                cboPaper.SelectedIndex = pIx >= 0 ? pIx : 0;
                CheckBox chkLand = new CheckBox { Left = 110, Top = 54, Width = 260, Text = UiLang.T("Landscape", "عرضي (أفقي)", "Альбомная"), Checked = _lastLandscape };
                gbPage.Controls.Add(new Label { Left = 16, Top = 28, Width = 90, Text = UiLang.T("Size", "الحجم", "Размер") });
                gbPage.Controls.Add(cboPaper);
                gbPage.Controls.Add(chkLand);

                GroupBox gbMargins = new GroupBox { Text = UiLang.T("Margins (mm)", "الهوامش (مم)", "Поля (мм)"), Left = 12, Top = 402, Width = 400, Height = 100 };
                NumericUpDown nudL = MakeMarginNud(110, 28, _lastMarginLeftMm);
                NumericUpDown nudR = MakeMarginNud(290, 28, _lastMarginRightMm);
                NumericUpDown nudT = MakeMarginNud(110, 62, _lastMarginTopMm);
                NumericUpDown nudB = MakeMarginNud(290, 62, _lastMarginBottomMm);
                gbMargins.Controls.Add(new Label { Left = 16, Top = 30, Width = 88, Text = UiLang.T("Left", "يسار", "Слева") });
                gbMargins.Controls.Add(nudL);
                gbMargins.Controls.Add(new Label { Left = 200, Top = 30, Width = 84, Text = UiLang.T("Right", "يمين", "Справа") });
                gbMargins.Controls.Add(nudR);
                gbMargins.Controls.Add(new Label { Left = 16, Top = 64, Width = 88, Text = UiLang.T("Top", "أعلى", "Сверху") });
                gbMargins.Controls.Add(nudT);
                gbMargins.Controls.Add(new Label { Left = 200, Top = 64, Width = 84, Text = UiLang.T("Bottom", "أسفل", "Снизу") });
                gbMargins.Controls.Add(nudB);

                // The buttons close the dialog through their DialogResult values, so no click
                // handlers are needed. AcceptButton and CancelButton map them to Enter and Escape.
                Button ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK, Left = 236, Top = 520, Width = 88, Height = 30 };
                Button cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel, Left = 332, Top = 520, Width = 88, Height = 30 };
                form.Controls.Add(gbLang);
                form.Controls.Add(gbTopics);
                form.Controls.Add(gbPage);
                form.Controls.Add(gbMargins);
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // Any result other than OK, including closing the window, returns false and leaves
                // opts null.
                if (form.ShowDialog(owner) != DialogResult.OK) return false;

                opts = new ReportPrintOptions();
                // Arabic maps to 1 and Russian to 2, and English or any other state maps to 0.
                if (rbAr.Checked) opts.Language = 1;
                else if (rbRu.Checked) opts.Language = 2;
                else opts.Language = 0;
                // A4 is used when nothing is selected.
                opts.PaperKind = cboPaper.SelectedItem != null ? cboPaper.SelectedItem.ToString() : "A4";
                opts.Landscape = chkLand.Checked;
                opts.MarginLeftMm = nudL.Value;
                opts.MarginRightMm = nudR.Value;
                opts.MarginTopMm = nudT.Value;
                opts.MarginBottomMm = nudB.Value;
                opts.IncludeCalcMemo = chkMemo.Checked;
                // The explanation is on only while the memo is on, whatever the disabled checkbox
                // still shows.
                opts.IncludeExplanation = chkMemo.Checked && chkExplanation.Checked;
                opts.IncludeStoryForces = chkForces.Checked;
                opts.IncludeInteraction = chkInteraction.Checked;
                opts.IncludeDetailing = chkDetail.Checked;
                opts.IncludeQuantities = chkQty.Checked;
                // Closing with an empty selection counts as a cancel: the caller gets false and no
                // preview opens.
                if (!opts.IncludeCalcMemo && !opts.IncludeStoryForces && !opts.IncludeInteraction
                    && !opts.IncludeDetailing && !opts.IncludeQuantities)
                {
                    UiLang.MsgInfo(
                        "Select at least one report topic.",
                        "اختر موضوعاً واحداً على الأقل للتقرير.",
                        "Выберите хотя бы один раздел отчёта.");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Saved margins are clamped to 0..50 mm, because a NumericUpDown throws when Value is
        /// outside Minimum..Maximum.
        /// </summary>
        static NumericUpDown MakeMarginNud(int left, int top, decimal value)
        {
            // The spinner shows one decimal place and steps by 1 mm. Its clamped starting value
            // keeps a bad remembered margin from throwing.
            return new NumericUpDown
            {
                Left = left,
                Top = top,
                Width = 70,
                Minimum = 0m,
                Maximum = 50m,
                DecimalPlaces = 1,
                Increment = 1m,
                Value = Math.Max(0m, Math.Min(50m, value))
            };
        }

        /// <summary>
        /// Sets orientation, paper size and margins on the document's default page settings, which
        /// apply to every page of a preview or print run. A paper name that cannot be resolved
        /// leaves the default size unchanged.
        /// </summary>
        static void ApplyPrintOptions(PrintDocument doc, ReportPrintOptions opts)
        {
            if (doc == null || opts == null) return;
            // These are the settings the preview reads when it renders, so they must be in place
            // before the dialog first calls BeginPrint.
            PageSettings ps = doc.DefaultPageSettings;
            ps.Landscape = opts.Landscape;
            PaperSize paper = ResolvePaperSize(doc, opts.PaperKind);
            if (paper != null) ps.PaperSize = paper;
            // Margins are stored in hundredths of an inch (PrintDocument convention).
            ps.Margins = new Margins(
                MmToHundredths(opts.MarginLeftMm),
                MmToHundredths(opts.MarginRightMm),
                MmToHundredths(opts.MarginTopMm),
                MmToHundredths(opts.MarginBottomMm));
        }

        /// <summary>
        /// The result is rounded to the nearest hundredth of an inch. 0 mm gives 0, and the 50 mm
        /// maximum gives about 197.
        /// </summary>
        static int MmToHundredths(decimal mm)
        {
            // Millimetres become hundredths of an inch. For example, 12 mm → 12·100/25.4 ≈ 47.
            return (int)Math.Round((double)mm * 100d / 25.4d);
        }

        /// <summary>
        /// Looks up a paper size by name, first in the current printer's list and then among
        /// built-in A4 and A3 sizes. If reading the printer list throws, for example when no
        /// printer is installed, the built-in sizes are used instead.
        /// </summary>
        static PaperSize ResolvePaperSize(PrintDocument doc, string kind)
        {
            if (doc == null || string.IsNullOrEmpty(kind)) return null;
            try
            {
                // For example, "A3" would match an entry named "A3 Extra" if that entry comes
                // first in the printer's list.
                foreach (PaperSize ps in doc.PrinterSettings.PaperSizes)
                {
                    // An exact name match or a substring match is accepted, and the first printer
                    // size that matches wins. "A4" can therefore pick a size whose name only
                    // contains "A4".
                    if (string.Equals(ps.PaperName, kind, StringComparison.OrdinalIgnoreCase)
                        || (ps.PaperName != null && ps.PaperName.IndexOf(kind, StringComparison.OrdinalIgnoreCase) >= 0))
                        return ps;
                }
            }
            catch { /* fall through to a generic size */ }

            // The fallback sizes are in hundredths of an inch: A4 is 8.27×11.69 in and A3 is
            // 11.69×16.54 in.
            if (string.Equals(kind, "A4", StringComparison.OrdinalIgnoreCase)) return new PaperSize("A4", 827, 1169);
            // A built-in size is created only when the printer list had no match or could not be
            // read.
            if (string.Equals(kind, "A3", StringComparison.OrdinalIgnoreCase)) return new PaperSize("A3", 1169, 1654);
            // Returning null keeps the printer's default paper size.
            return null; // Letter/Legal will come from the printer's own list when available.
        }

        /// <summary>
        /// This is called from BeginPrint. It rewinds the cursors of every topic, not only the
        /// first, because each render starts again from the top of the report.
        /// </summary>
        static void ResetPrintState(ReportState state)
        {
            if (state == null) return;
            // Cursors reset to the first selected topic; CalcMemo is the fallback when nothing is
            // selected.
            state.Page = FirstIncludedPage(state);
            state.MemoItemIndex = 0;
            state.StoryRowIndex = 0;
            state.DetailRowIndex = 0;
            state.DetailElevPhase = 0;
            state.QtyRowIndex = 0;
            state.InteractionIndex = 0;
        }

        /// <summary>
        /// The checks follow the order array in TryNextIncludedPage. The last return is reached
        /// only when no topic is selected, and Capture prevents that by switching the memo on.
        /// </summary>
        static PageKind FirstIncludedPage(ReportState state)
        {
            if (state == null) return PageKind.CalcMemo;
            if (state.IncludeCalcMemo) return PageKind.CalcMemo;
            if (state.IncludeStoryForces) return PageKind.StoryForces;
            if (state.IncludeInteraction) return PageKind.Interaction;
            if (state.IncludeDetailing) return PageKind.Detailing;
            if (state.IncludeQuantities) return PageKind.Quantities;
            return PageKind.CalcMemo;
        }

        /// <summary>Next selected topic strictly after <paramref name="current"/>.</summary>
        static bool TryNextIncludedPage(ReportState state, PageKind current, out PageKind next)
        {
            // A current value missing from the array leaves ix at -1, so the search starts from
            // the first topic. False is returned after Quantities, or when no later topic is
            // included.
            next = current;
            // This order must match FirstIncludedPage so that topics print in one fixed sequence.
            PageKind[] order = new PageKind[] { PageKind.CalcMemo, PageKind.StoryForces, PageKind.Interaction, PageKind.Detailing, PageKind.Quantities };
            int ix = -1;
            for (int i = 0; i < order.Length; i++) if (order[i] == current) { ix = i; break; }
            for (int j = ix + 1; j < order.Length; j++)
            {
                if (IsPageIncluded(state, order[j])) { next = order[j]; return true; }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a topic prints at all, and a null state includes nothing.
        /// </summary>
        static bool IsPageIncluded(ReportState state, PageKind page)
        {
            if (state == null) return false;
            switch (page)
            {
                case PageKind.CalcMemo: return state.IncludeCalcMemo;
                case PageKind.StoryForces: return state.IncludeStoryForces;
                // Interaction also needs a non-empty spec list, so an empty topic is skipped
                // entirely.
                case PageKind.Interaction: return state.IncludeInteraction && state.InteractionPages != null && state.InteractionPages.Count > 0;
                case PageKind.Detailing: return state.IncludeDetailing;
                case PageKind.Quantities: return state.IncludeQuantities;
                default: return false;
            }
        }

        /// <summary>
        /// Handles one PrintPage event. It starts y at the top margin, creates the fonts for this
        /// page and hands control to the current topic's printer. That printer sets HasMorePages,
        /// either to continue itself on a new page or, through Advance, to start the next topic on
        /// a new page. The fonts are created and disposed within each event, so none is kept
        /// between pages.
        /// </summary>
        static void PrintPage(ReportState state, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            // MarginBounds is in hundredths of an inch, the unit the printer Graphics uses by
            // default. All fixed sizes in the drawing code are therefore measured in that unit.
            Rectangle m = e.MarginBounds;
            float y = m.Top;

            int lang = state.ReportLanguage;
            // The same font family is used for all three sizes, and for Arabic a different face is
            // chosen.
            string arFont = lang == 1 ? "Segoe UI" : "Tahoma";
            using (Font titleFont = new Font(arFont, 12f, FontStyle.Bold))
            using (Font sectionFont = new Font(arFont, 10f, FontStyle.Bold))
            using (Font font = new Font(arFont, 8.5f))
            using (Brush brush = new SolidBrush(Color.Black))
            {
                // One topic is drawn per page event. When a topic finishes, the rest of the page
                // stays empty, because Advance asks for a fresh page.
                switch (state.Page)
                {
                    case PageKind.CalcMemo:
                        PrintMemoPages(state, e, g, m, ref y, titleFont, sectionFont, font, brush);
                        break;
                    case PageKind.StoryForces:
                        PrintStoryForcesPages(state, e, g, m, ref y, titleFont, sectionFont, font, brush);
                        break;
                    case PageKind.Interaction:
                        PrintInteractionPages(state, e, g, m, ref y, titleFont, sectionFont, font, brush);
                        break;
                    case PageKind.Detailing:
                        PrintDetailingPages(state, e, g, m, ref y, titleFont, sectionFont, font, brush);
                        break;
                    case PageKind.Quantities:
                        PrintQuantitiesPages(state, e, g, m, ref y, titleFont, sectionFont, font, brush);
                        break;
                }
            }
        }

        /// <summary>StringFormat for report tables/text: whole lines only, right-to-left for Arabic.</summary>
        static StringFormat MemoSf(int lang, StringAlignment align)
        {
            // GenericTypographic drops the extra padding GDI+ normally adds around text, so
            // measured and drawn sizes stay close to each other.
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            sf.Alignment = align;
            sf.LineAlignment = StringAlignment.Near;
            // LineLimit shows only whole lines, so text taller than its box is cut at a line edge
            // instead of a partial line.
            sf.FormatFlags |= StringFormatFlags.LineLimit;
            if (lang == 1) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            return sf;
        }

        /// <summary>
        /// Draws memo items in order from the saved index until one would pass 8 above the bottom
        /// margin, then asks for another page and resumes there on the next call. When the list is
        /// used up it advances to the next topic. A null item list hands over straight away.
        /// </summary>
        static void PrintMemoPages(ReportState state, PrintPageEventArgs e, Graphics g, Rectangle m, ref float y,
            Font titleFont, Font sectionFont, Font font, Brush brush)
        {
            if (state.MemoItems == null)
            {
                Advance(state, e, PageKind.CalcMemo);
                return;
            }
            int lang = state.ReportLanguage;
            while (state.MemoItemIndex < state.MemoItems.Count)
            {
                MemoItem it = state.MemoItems[state.MemoItemIndex];
                // The estimate must match the height DrawMemoItem actually adds; if it is too low,
                // the last item on a page runs past the bottom margin.
                float need = EstimateMemoHeight(g, it, m.Width, font, lang);
                // An item moves to the next page only when it overflows. The check is skipped for
                // the first item, so a first item taller than a page still prints, and that stops
                // an endless run of empty pages.
                if (y + need > m.Bottom - 8 && state.MemoItemIndex > 0)
                {
                    e.HasMorePages = true;
                    return;
                }
                DrawMemoItem(g, m, ref y, it, titleFont, sectionFont, font, brush, lang);
                state.MemoItemIndex++;
            }
            Advance(state, e, PageKind.CalcMemo);
        }

        /// <summary>
        /// Predicts how far DrawMemoItem will move y for an item. Fixed kinds return constants at
        /// or a little above the drawn advance, for example 24 for a section title that advances
        /// 22. Wrapped kinds measure their text with the same kind of format the drawing uses.
        /// </summary>
        static float EstimateMemoHeight(Graphics g, MemoItem it, float width, Font font, int lang)
        {
            if (it == null) return 14f;
            // The measuring format is built like the drawing format, so right-to-left Arabic text
            // wraps the same way in both.
            using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
            {
            switch (it.Kind)
            {
                case MemoItemKind.Banner:
                    return 42f;
                case MemoItemKind.SectionTitle:
                    return 24f;
                case MemoItemKind.NoteBox:
                    // This is measured 2 px taller than DrawMemoItem draws it (14 vs 12 padding),
                    // which leaves a little slack near the page bottom.
                    SizeF noteSz = g.MeasureString(it.A ?? "", font, (int)(width - 16f), sf);
                    return Math.Max(40f, noteSz.Height + 14f);
                case MemoItemKind.Bullet:
                    SizeF bulletSz = g.MeasureString("• " + it.A, font, (int)(width - 12f), sf);
                    return Math.Max(font.GetHeight(g) + 4f, bulletSz.Height + 4f);
                case MemoItemKind.StatusRow:
                    return 28f;
                case MemoItemKind.Spacer:
                    return Math.Max(4f, it.ExtraH);
                case MemoItemKind.Footer:
                    return 18f;
                default:
                    return 16f;
            }
            }
        }

        /// <summary>
        /// Paints one memo item at y and moves y below it. In Arabic reports the text formats run
        /// right to left and the section accent sits on the right. sfSwap is a left-to-right format
        /// used where numbers and units must keep their usual order.
        /// </summary>
        static void DrawMemoItem(Graphics g, Rectangle m, ref float y, MemoItem it,
            Font titleFont, Font sectionFont, Font font, Brush brush, int lang)
        {
            if (it == null) return;
            bool rtl = lang == 1;
            using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
            using (StringFormat sfSwap = MemoSf(0, StringAlignment.Near))
            {
            switch (it.Kind)
            {
                case MemoItemKind.Banner:
                    using (SolidBrush b = new SolidBrush(BannerBg))
                    {
                        g.FillRectangle(b, m.Left, y, m.Width, 36f);
                        g.DrawString(it.A ?? "", titleFont, Brushes.White, new RectangleF(m.Left + 8, y + 4f, m.Width - 16, 18f), sf);
                        g.DrawString(it.B ?? "", font, Brushes.White, new RectangleF(m.Left + 8, y + 20f, m.Width - 16, 14f), sf);
                    }
                    y += 42f;
                    break;

                case MemoItemKind.SectionTitle:
                    using (SolidBrush b = new SolidBrush(SectionBg))
                        g.FillRectangle(b, m.Left, y, m.Width, 18f);
                    using (Pen p = new Pen(BannerBg, 2f))
                    {
                        // The accent bar is 2 wide and runs the full 18 height of the section
                        // band, on the right edge for Arabic and on the left otherwise.
                        if (rtl)
                            g.DrawLine(p, m.Right - 1, y, m.Right - 1, y + 18f);
                        else
                            g.DrawLine(p, m.Left, y, m.Left, y + 18f);
                    }
                    g.DrawString(it.A ?? "", sectionFont, new SolidBrush(BannerBg), new RectangleF(m.Left + 6, y + 1f, m.Width - 12, 16f), sf);
                    y += 22f;
                    break;

                case MemoItemKind.NoteBox:
                    SizeF noteSz = g.MeasureString(it.A ?? "", font, m.Width - 16, sf);
                    // The note box is at least 40 tall, and y then moves past it plus a gap of 4.
                    float nh = Math.Max(40f, noteSz.Height + 12f);
                    using (SolidBrush b = new SolidBrush(NoteBg))
                    using (Pen p = new Pen(NoteBorder))
                    {
                        RectangleF r = new RectangleF(m.Left, y, m.Width, nh);
                        g.FillRectangle(b, r);
                        g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                        g.DrawString(it.A ?? "", font, brush, new RectangleF(m.Left + 6, y + 4f, m.Width - 12, nh - 8f), sf);
                    }
                    y += nh + 4f;
                    break;

                case MemoItemKind.Bullet:
                    string bt = "•  " + it.A;
                    SizeF bSz = g.MeasureString(bt, font, m.Width - 10, sf);
                    g.DrawString(bt, font, brush, new RectangleF(m.Left + 4, y, m.Width - 8, bSz.Height + 2f), sf);
                    y += Math.Max(font.GetHeight(g) + 4f, bSz.Height + 4f);
                    break;

                case MemoItemKind.KvRow:
                    // Keys take 28% of the width, so a 700-wide area gives a 196 key column and a
                    // 496 value column. In left-to-right reports the strings are drawn at a point
                    // with no box, so a long value is not wrapped.
                    float keyW = m.Width * 0.28f;
                    float valW = m.Width - keyW - 8f;
                    if (rtl)
                    {
                        g.DrawString(it.A + ":", font, Brushes.DimGray, new RectangleF(m.Left + valW + 4f, y, keyW, 40f), sf);
                        // For Arabic the key sits on the right. The value uses a left-to-right
                        // format (sfSwap), which keeps numbers and units in their usual order.
                        g.DrawString(it.B ?? "", font, brush, new RectangleF(m.Left + 4, y, valW, 40f), sfSwap);
                    }
                    else
                    {
                        g.DrawString(it.A + ":", font, brush, m.Left + 4, y);
                        g.DrawString(it.B ?? "", font, brush, m.Left + keyW, y);
                    }
                    y += 16f;
                    break;

                case MemoItemKind.TableHeader:
                case MemoItemKind.TableRow:
                    DrawSummaryTableRow(g, m, ref y, it, font, brush, it.Kind == MemoItemKind.TableHeader, lang);
                    break;

                case MemoItemKind.StatusRow:
                    using (SolidBrush b = new SolidBrush(it.Pass ? OkBg : NgBg))
                        g.FillRectangle(b, m.Left, y, m.Width, 22f);
                    // The verdict and the D/C value share one line in the bold section font,
                    // separated by three spaces.
                    g.DrawString(it.A + "   " + it.B, sectionFont, brush, new RectangleF(m.Left + 6, y + 2f, m.Width - 12, 18f), sf);
                    y += 26f;
                    break;

                case MemoItemKind.Spacer:
                    y += Math.Max(4f, it.ExtraH);
                    break;

                case MemoItemKind.Footer:
                    g.DrawLine(Pens.Gray, m.Left, y + 2f, m.Right, y + 2f);
                    g.DrawString(it.A ?? "", font, Brushes.Gray, new RectangleF(m.Left, y + 4f, m.Width, 14f), sf);
                    y += 18f;
                    break;
            }
            }
        }

        /// <summary>
        /// Draws one row of the nine-column story summary table from MemoItem slots A to I. A
        /// header gets a section-coloured fill and moves y down 17. A failing data row gets a red
        /// fill and moves y down 15, and a passing row has no fill.
        /// </summary>
        static void DrawSummaryTableRow(Graphics g, Rectangle m, ref float y, MemoItem it, Font font, Brush brush, bool header, int lang = 0)
        {
            // These nine fixed widths add up to 520 px and do not scale with the margin width.
            float[] w = new float[] { 70f, 100f, 55f, 50f, 50f, 55f, 45f, 50f, 45f };
            float x = m.Left;
            if (header)
            {
                using (SolidBrush b = new SolidBrush(SectionBg))
                    g.FillRectangle(b, m.Left, y, m.Width, 16f);
            }
            else if (it.Fail)
            {
                using (SolidBrush b = new SolidBrush(NgBg))
                    g.FillRectangle(b, m.Left, y, m.Width, 15f);
            }
            using (StringFormat sfL = MemoSf(lang, StringAlignment.Near))
            using (StringFormat sfR = MemoSf(0, StringAlignment.Near))
            {
                string[] cells = new string[] { it.A, it.B, it.C, it.D, it.E, it.F, it.G, it.H, it.I };
                for (int i = 0; i < cells.Length && i < w.Length; i++)
                {
                    // Name columns follow the report direction; number columns always run left to
                    // right.
                    StringFormat sf = i <= 1 ? sfL : sfR;
                    g.DrawString(cells[i] ?? "", font, brush, new RectangleF(x, y, w[i], 16f), sf);
                    x += w[i];
                }
            }
            // The header advances one more than its 16 fill, while data rows advance exactly their
            // 15 fill.
            y += header ? 17 : 15;
        }

        /// <summary>
        /// Prints the story forces table. On the topic's first page it draws a banner and the
        /// column header, then one line per story row until y comes within 18 of the bottom margin.
        /// The header is not repeated on continuation pages.
        /// </summary>
        static void PrintStoryForcesPages(ReportState state, PrintPageEventArgs e, Graphics g, Rectangle m, ref float y,
            Font titleFont, Font sectionFont, Font font, Brush brush)
        {
            int lang = state.ReportLanguage;
            // StoryRowIndex 0 marks the topic's first page. The loop below increments it as soon
            // as it takes a row, so later pages skip the banner and header.
            if (state.StoryRowIndex == 0)
            {
                DrawPageBanner(g, m, ref y, titleFont, font, T(lang, "STORY FORCES & ENVELOPE", "قوى الطوابق والمغلف", "УСИЛИЯ ЭТАЖЕЙ И ОГИБАЮЩАЯ"), state.Title, lang);
                // The Arabic, Russian and English header arrays each have twelve entries, to match
                // the twelve widths used for the values.
                string[] cols = lang == 1
                    ? new string[] { "طابق", "تركيبة", "P↑", "P↓", "M2↑", "M2↓", "M3↑", "M3↓", "حاكم P", "حاكم M2", "حاكم M3", "D/C" }
                    : (lang == 2
                        ? new string[] { "Этаж", "Комб.", "P↑", "P↓", "M2↑", "M2↓", "M3↑", "M3↓", "P", "M2", "M3", "D/C" }
                        : new string[] { "Story", "Combo", "P↑", "P↓", "M2↑", "M2↓", "M3↑", "M3↓", "Gov P", "Gov M2", "Gov M3", "D/C" });
                DrawForceHeader(g, m, ref y, cols, font, brush, lang);
            }
            // The widths must match DrawForceHeader's array so that headers line up with the
            // values.
            float[] w = new float[] { 55f, 80f, 48f, 48f, 48f, 48f, 48f, 48f, 52f, 52f, 52f, 45f };
            using (StringFormat sfL = MemoSf(lang, StringAlignment.Near))
            using (StringFormat sfR = MemoSf(0, StringAlignment.Near))
            while (state.StoryRowIndex < state.Stories.Length)
            {
                // The check runs before each row, so a row starts only while its top is above
                // bottom − 18 and its 14-high fill fits.
                if (y > m.Bottom - 18)
                {
                    e.HasMorePages = true;
                    return;
                }
                ColumnStorySummaryRow row = state.Stories[state.StoryRowIndex];
                // The index is advanced before the null check, so null rows are skipped without
                // looping again, and the alternating shading depends on this position.
                state.StoryRowIndex++;
                if (row == null) continue;
                // Failing rows are always red. Passing rows are shaded by the cursor after it has
                // moved on, so the first story (cursor 1) is plain and the second (cursor 2) is
                // shaded.
                if (!row.Passed)
                {
                    using (SolidBrush b = new SolidBrush(NgBg))
                        g.FillRectangle(b, m.Left, y, m.Width, 14f);
                }
                else if (state.StoryRowIndex % 2 == 0)
                {
                    using (SolidBrush b = new SolidBrush(AltRow))
                        g.FillRectangle(b, m.Left, y, m.Width, 14f);
                }
                // Story names are cut to 8 characters and load names to 12, to fit the 55 and 80
                // wide columns. All force values use one decimal.
                string[] vals = new string[]
                {
                    Trunc(row.StoryName ?? row.StoryIndex.ToString(CultureInfo.InvariantCulture), 8),
                    Trunc(row.GoverningLoadName, 12),
                    F1(row.P_Up_kN), F1(row.P_Dn_kN), F1(row.M2_Up_kNm), F1(row.M2_Dn_kNm), F1(row.M3_Up_kNm), F1(row.M3_Dn_kNm),
                    F1(row.P_kN), F1(row.M2_kNm), F1(row.M3_kNm), row.Utilization.ToString("0.000", CultureInfo.InvariantCulture)
                };
                float x = m.Left;
                for (int i = 0; i < vals.Length && i < w.Length; i++)
                {
                    StringFormat sf = i <= 1 ? sfL : sfR;
                    g.DrawString(vals[i], font, brush, new RectangleF(x, y, w[i], 14f), sf);
                    x += w[i];
                }
                // Each row moves y down 15 for a 14-high fill, leaving a gap of 1.
                y += 15f;
            }
            Advance(state, e, PageKind.StoryForces);
        }

        /// <summary>
        /// Draws the force table header with the same twelve widths as the rows, then a grid line,
        /// moving y down 20 in all.
        /// </summary>
        static void DrawForceHeader(Graphics g, Rectangle m, ref float y, string[] cols, Font font, Brush brush, int lang = 0)
        {
            float[] w = new float[] { 55f, 80f, 48f, 48f, 48f, 48f, 48f, 48f, 52f, 52f, 52f, 45f };
            using (SolidBrush b = new SolidBrush(SectionBg))
                g.FillRectangle(b, m.Left, y, m.Width, 16f);
            using (StringFormat sfL = MemoSf(lang, StringAlignment.Near))
            using (StringFormat sfR = MemoSf(0, StringAlignment.Near))
            {
                float x = m.Left;
                for (int i = 0; i < cols.Length && i < w.Length; i++)
                {
                    StringFormat sf = i <= 1 ? sfL : sfR;
                    g.DrawString(cols[i], font, brush, new RectangleF(x, y, w[i], 16f), sf);
                    x += w[i];
                }
            }
            y += 18f;
            g.DrawLine(new Pen(GridLine), m.Left, y, m.Right, y);
            y += 2f;
        }

        /// <summary>
        /// Prints the detailing topic in two phases: the multi-story elevation once at the top,
        /// then one block per story with a cross-section and five lines of schedule text.
        /// DetailElevPhase and DetailRowIndex carry over between pages, so each page break resumes
        /// at the right step. The banner is drawn only while both are still at their start.
        /// </summary>
        static void PrintDetailingPages(ReportState state, PrintPageEventArgs e, Graphics g, Rectangle m, ref float y,
            Font titleFont, Font sectionFont, Font font, Brush brush)
        {
            int lang = state.ReportLanguage;
            if (state.DetailRowIndex == 0 && state.DetailElevPhase == 0)
            {
                DrawPageBanner(g, m, ref y, titleFont, font, T(lang, "REINFORCEMENT DETAILING", "تفاصيل التسليح", "ДЕТАЛИРОВКА АРМАТУРЫ"), state.Title, lang);
            }

            // longitudinal detailing elevation once per report (top of detailing section)
            if (state.DetailElevPhase == 0)
            {
                // For example, with 500 free below the banner, h is 496 and the elevation box is
                // 476 tall after the caption and gap are taken off.
                float avail = m.Bottom - y - 8f;
                // The elevation is drawn whole and never split. With under 160 px left it waits
                // for a fresh page, and phase stays 0 so the next call retries.
                if (avail < 160f) { e.HasMorePages = true; return; }
                // The elevation takes the rest of the page. The 220 px floor is then clamped back
                // to avail, so h always stays between 160 px and the free height.
                float h = Math.Max(220f, avail - 4f);
                if (h > avail) h = avail;
                using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                g.DrawString(T(lang, "Longitudinal detailing elevation", "مقطع تفريد التسليح الطولي", "Продольная деталировка"), sectionFont, brush, new RectangleF(m.Left + 4, y, m.Width - 8, 16f), sf);
                y += 18f;
                // 16 px for the caption and 4 px of gap are taken off the slot height, so the
                // elevation box ends inside the space measured above.
                RectangleF er = new RectangleF(m.Left + 2, y, m.Width - 4, h - 16f - 4f);
                using (Pen p = new Pen(GridLine))
                    g.DrawRectangle(p, er.X, er.Y, er.Width, er.Height);
                // If the designer's drawing throws, the exception is caught and the framed box
                // stays empty, so the report continues.
                try
                {
                    if (state.Designer != null)
                        state.Designer.DrawColumnDetailingElevationTo(g, er, lang);
                }
                catch { }
                // y moves 10 below the elevation box before the fit check for the first story
                // block.
                y = er.Bottom + 10f;
                state.DetailElevPhase = 1;
                // If the elevation used most of the page, the story blocks start on the next page.
                // DetailElevPhase is already 1, so the elevation is not drawn again.
                if (y > m.Bottom - 220) { e.HasMorePages = true; return; }
            }

            // Null rows are skipped after the cursor moves on, as in the forces table.
            while (state.DetailRowIndex < state.Stories.Length)
            {
                // Each story block needs about 24 + 16 + 200 px for the header, caption and
                // section box, plus text and separators, so a block starts only when roughly 314
                // px remain. Blocks are never split across pages.
                if (y > m.Bottom - 314f) { e.HasMorePages = true; return; }
                ColumnStorySummaryRow row = state.Stories[state.DetailRowIndex];
                state.DetailRowIndex++;
                if (row == null) continue;
                // The story header bar is green for passing rows and red for failing ones. It
                // carries the name, the governing load and OK/NG.
                using (SolidBrush b = new SolidBrush(row.Passed ? OkBg : NgBg))
                    g.FillRectangle(b, m.Left, y, m.Width, 20f);
                using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                    g.DrawString(string.Format(CultureInfo.InvariantCulture, "{0}  |  {1}  |  {2}",
                            row.StoryName ?? ("#" + row.StoryIndex), row.GoverningLoadName ?? "", row.Passed ? "OK" : "NG"),
                        sectionFont, brush, new RectangleF(m.Left + 4, y + 2f, m.Width - 8, 16f), sf);
                y += 24f;

                // two-column: section (left) + text (right)
                float secW = Math.Min(220f, m.Width * 0.38f);
                bool rtl = lang == 1;
                float secX = m.Left + 4;
                using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                    g.DrawString(T(lang, "Cross-section", "المقطع العرضي", "Поперечное"), font, brush, new RectangleF(secX, y, secW, 14f), sf);
                y += 16f;
                RectangleF secR = new RectangleF(secX, y, secW, 200f);
                using (Pen p = new Pen(GridLine))
                    g.DrawRectangle(p, secR.X, secR.Y, secR.Width, secR.Height);
                try
                {
                    if (state.Designer != null)
                        state.Designer.DrawStorySectionTo(g, secR, row.StoryIndex);
                }
                catch { }
                float textX = secR.Right + 10f;
                float textAvail = m.Right - textX;
                // Text sits beside the section only for left-to-right reports with more than 140
                // px free; otherwise it goes under the 200 px section box.
                bool sideBySide = !rtl && textAvail > 140f;
                float ty = sideBySide ? y : y + 200f + 4f;
                float tw = !sideBySide ? m.Width - 8 : textAvail;
                if (!sideBySide) textX = m.Left + 4;
                // Each call writes one line at ty in a 28-high box and moves ty down 15. The block
                // height below is taken from the final ty.
                Action<string> L = s =>
                {
                    using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                        g.DrawString(s ?? "", font, brush, new RectangleF(textX, ty, tw, 28f), sf);
                    ty += 15f;
                };
                L(string.Format(CultureInfo.InvariantCulture, T(lang, "Section: {0:0}×{1:0} mm   L = {2:0.00} m   Cover = {3:0} mm", "المقطع: {0:0}×{1:0} مم   L = {2:0.00} م   الغطاء = {3:0} مم", "Сечение: {0:0}×{1:0} мм   L = {2:0.00} м   Защитный слой = {3:0} мм"),
                    row.Width_m * 1000d, row.Height_m * 1000d, row.Length_m, row.Cover_mm));
                // A failed design shows As as -1. The other values are printed as stored.
                L(string.Format(CultureInfo.InvariantCulture, T(lang, "Longitudinal: {0}Ø{1}   As = {2:0} mm²   ρ = {3:0.00}%   spacing = {4:0} mm", "طولي: {0}Ø{1}   As = {2:0} مم²   ρ = {3:0.00}%   تباعد = {4:0} مم", "Продольная: {0}Ø{1}   As = {2:0} мм²   ρ = {3:0.00}%   шаг = {4:0} мм"),
                    row.BarCount, row.BarDiameterMm, row.DesignFailed ? -1d : row.As_mm2, row.RhoPercent, row.BarSpacing_m * 1000d));
                L(string.Format(CultureInfo.InvariantCulture, T(lang, "Ties: Ø{0}  legs={1}   s_top={2:0}  s_mid={3:0}  s_bot={4:0} mm", "أساور: Ø{0}  أرجل={1}   أعلى={2:0}  وسط={3:0}  أسفل={4:0} مم", "Хомуты: Ø{0}  ветвей={1}   верх={2:0}  сер={3:0}  низ={4:0} мм"),
                    row.TieDiameterMm, row.TieLegs, row.STop_m * 1000d, row.SMiddle_m * 1000d, row.SBottom_m * 1000d));
                // The seismic line gives the OK/NG result and the maximum spacing only when the
                // row reports them as computed. Otherwise it shows n/a.
                string seisTxt = row.SeismicComputed
                    ? string.Format(CultureInfo.InvariantCulture, T(lang, "Seismic ties: {0}  (s_max = {1:0} mm)", "أساور زلزالية: {0}  (s_max = {1:0} مم)", "Сейсмич. хомуты: {0}  (s_max = {1:0} мм)"),
                        row.SeismicOk ? "OK" : "NG", row.SeismicMaxSpacingMm)
                    : T(lang, "Seismic ties: n/a", "أساور زلزالية: غير محسوب", "Сейсмич. хомуты: н/д");
                L(seisTxt);
                // When CheckNotes is present it replaces the plain OK/NG word.
                L(string.Format(CultureInfo.InvariantCulture, T(lang, "Checks: {0}   D/C = {1:0.000}", "الفحوص: {0}   D/C = {1:0.000}", "Проверки: {0}   D/C = {1:0.000}"),
                    string.IsNullOrEmpty(row.CheckNotes) ? (row.Passed ? "OK" : "NG") : row.CheckNotes, row.Utilization));

                // The block ends below whichever is taller, the section box or the text.
                float consumed = sideBySide
                    ? Math.Max(y + 200f, ty)
                    : ty;
                // y moves 8 past the block, a grid line is drawn and another 8 is added, so blocks
                // are 16 apart plus the line.
                y = consumed + 8f;
                g.DrawLine(new Pen(GridLine), m.Left, y, m.Right, y);
                y += 8f;
            }
            Advance(state, e, PageKind.Detailing);
        }

        /// <summary>
        /// Prints the quantities table. The banner, the totals line and the column header appear
        /// only on the topic's first page, then QtyRows are drawn until near the bottom, and a
        /// total line closes the topic. Rows alternate shading by cursor parity, as in the forces
        /// table.
        /// </summary>
        static void PrintQuantitiesPages(ReportState state, PrintPageEventArgs e, Graphics g, Rectangle m, ref float y,
            Font titleFont, Font sectionFont, Font font, Brush brush)
        {
            int lang = state.ReportLanguage;
            if (state.QtyRowIndex == 0)
            {
                DrawPageBanner(g, m, ref y, titleFont, font, T(lang, "REINFORCEMENT QUANTITIES", "كميات التسليح", "ВЕДОМОСТЬ АРМАТУРЫ"), state.Title, lang);
                using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                    g.DrawString(string.Format(CultureInfo.InvariantCulture, T(lang, "Concrete ≈ {0:0.000} m³     Σ As (UI) ≈ {1:0} mm²", "خرسانة ≈ {0:0.000} م³     مجموع As ≈ {1:0} مم²", "Бетон ≈ {0:0.000} м³     Σ As (UI) ≈ {1:0} мм²"),
                        state.ConcreteM3, state.SteelKg), font, brush, new RectangleF(m.Left, y, m.Width, 18f), sf);
                y += 20f;
                string[] hdr = lang == 1
                    ? new string[] { "طابق", "عنصر", "المواصفة", "طول (م)", "عدد", "وزن (كغ)" }
                    : (lang == 2
                        ? new string[] { "Этаж", "Элемент", "Специф.", "Длина (м)", "Кол.", "Масса (кг)" }
                        : new string[] { "Story", "Item", "Spec", "Length (m)", "Count", "Weight (kg)" });
                // These header widths repeat cw below, and the two must stay equal so the values
                // sit under their headings.
                float[] w = new float[] { 80f, 120f, 140f, 80f, 60f, 80f };
                using (SolidBrush b = new SolidBrush(SectionBg))
                    g.FillRectangle(b, m.Left, y, m.Width, 16f);
                using (StringFormat sfL = MemoSf(lang, StringAlignment.Near))
                using (StringFormat sfR = MemoSf(0, StringAlignment.Near))
                {
                    float xh = m.Left;
                    for (int i = 0; i < hdr.Length; i++)
                    {
                        StringFormat sf = i <= 2 ? sfL : sfR;
                        g.DrawString(hdr[i], font, brush, new RectangleF(xh, y, w[i], 16f), sf);
                        xh += w[i];
                    }
                }
                y += 18f;
            }

            // A null list prints only the header and a total of 0.0 kg.
            List<QtyRow> rows = state.QtyRows ?? new List<QtyRow>();
            float[] cw = new float[] { 80f, 120f, 140f, 80f, 60f, 80f };
            double sumW = 0d;
            using (StringFormat sfL = MemoSf(lang, StringAlignment.Near))
            using (StringFormat sfR = MemoSf(0, StringAlignment.Near))
            while (state.QtyRowIndex < rows.Count)
            {
                // A row starts only while y is above bottom − 20. When rows remain, the method
                // returns before the total line, so the total appears only on the last page of the
                // table.
                if (y > m.Bottom - 20)
                {
                    e.HasMorePages = true;
                    return;
                }
                QtyRow r = rows[state.QtyRowIndex];
                state.QtyRowIndex++;
                if (r == null) continue;
                sumW += r.WeightKg;
                if (state.QtyRowIndex % 2 == 0)
                {
                    using (SolidBrush b = new SolidBrush(AltRow))
                        g.FillRectangle(b, m.Left, y, m.Width, 14f);
                }
                string[] vals = new string[]
                {
                    r.Story,
                    r.Item,
                    r.Spec,
                    r.LengthM.ToString("0.00", CultureInfo.InvariantCulture),
                    r.Count.ToString(CultureInfo.InvariantCulture),
                    r.WeightKg.ToString("0.0", CultureInfo.InvariantCulture)
                };
                float xx = m.Left;
                // The story, item and spec columns follow the report direction, and the numeric
                // columns run left to right.
                for (int i = 0; i < vals.Length && i < cw.Length; i++)
                {
                    StringFormat sf = i <= 2 ? sfL : sfR;
                    g.DrawString(vals[i] ?? "", font, brush, new RectangleF(xx, y, cw[i], 14f), sf);
                    xx += cw[i];
                }
                y += 15f;
            }

            // total line
            sumW = 0d;
            // The total adds up every non-null row, not just those on this page, so a table
            // spanning several pages ends with the grand total. For example, rows of 18.4 kg and
            // 31.6 kg give 50.0 kg.
            for (int i = 0; i < rows.Count; i++) if (rows[i] != null) sumW += rows[i].WeightKg;
            y += 8f;
            g.DrawLine(Pens.Gray, m.Left, y, m.Right, y);
            y += 6f;
            using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
                g.DrawString(string.Format(CultureInfo.InvariantCulture, T(lang, "Estimated steel from detailing ≈ {0:0.0} kg   |   Σ As (UI) = {1:0} mm²", "فولاذ تقديري من التفاصيل ≈ {0:0.0} كغ   |   مجموع As = {1:0} مم²", "Оценка стали по деталировке ≈ {0:0.0} кг   |   Σ As (UI) = {1:0} мм²"),
                    sumW, state.SteelKg), sectionFont, brush, new RectangleF(m.Left, y, m.Width, 20f), sf);

            // Quantities is the last topic in the fixed order, so the document always ends here
            // instead of calling Advance.
            e.HasMorePages = false;
        }

        /// <summary>Each image page shows up to two stories (2D P–M + 3D each). Continues on further pages while stories remain.</summary>
        static void PrintInteractionPages(ReportState state, PrintPageEventArgs e, Graphics g, Rectangle m, ref float y,
            Font titleFont, Font sectionFont, Font font, Brush brush)
        {
            // Each call takes up to two specs from the saved index, draws them in stacked slots
            // under a banner, and either asks for another interaction page or advances to the next
            // topic.
            int lang = state.ReportLanguage;
            List<InteractionPageSpec> pages = state.InteractionPages;
            if (pages == null || pages.Count == 0 || state.Designer == null)
            {
                // Interaction is reached only when IsPageIncluded saw a non-empty page list, so
                // this guard matters when the designer is gone; it moves straight on to the next
                // topic without printing a blank page.
                Advance(state, e, PageKind.Interaction);
                return;
            }

            List<InteractionPageSpec> twoStories = new List<InteractionPageSpec>(2);
            // Each page takes at most two stories from the spec list. The index moves forward even
            // past null specs, so a null spec never stalls pagination.
            while (state.InteractionIndex < pages.Count && twoStories.Count < 2)
            {
                InteractionPageSpec p = pages[state.InteractionIndex];
                state.InteractionIndex++;
                if (p != null) twoStories.Add(p);
            }
            // Every remaining spec was null, so the topic ends without drawing.
            if (twoStories.Count == 0)
            {
                Advance(state, e, PageKind.Interaction);
                return;
            }

            // Every interaction page repeats the banner, unlike the table topics, which show it
            // only on their first page.
            DrawPageBanner(g, m, ref y, titleFont, font,
                T(lang, "INTERACTION DIAGRAM", "مخطط الترابط", "ДИАГРАММА ВЗАИМОДЕЙСТВИЯ"),
                state.Title ?? "", lang);

            // The height left under the banner is shared equally between the story slots, with 10
            // px between them. For example, with 700 px free two slots get (700 − 10) / 2 = 345 px
            // each.
            float avail = Math.Max(120f, m.Bottom - y);
            // A single story takes the whole free height, which is at least 120.
            float slotH = avail;
            if (twoStories.Count > 1)
                slotH = Math.Max(100f, (avail - 10f) / 2f);

            for (int slot = 0; slot < twoStories.Count; slot++)
            {
                // Slot 0 starts at y, and slot 1 starts at y + slotH + 10.
                float slotTop = y + slot * (slotH + 10f);
                DrawInteractionStorySlot(state, g, m, slotTop, slotH, twoStories[slot], sectionFont, brush, lang);
            }

            // HasMorePages stays true while specs remain, and the same topic prints again on the
            // next PrintPage call.
            if (state.InteractionIndex < pages.Count)
                e.HasMorePages = true;
            else
                Advance(state, e, PageKind.Interaction);
        }

        /// <summary>
        /// Draws one story's slot: a header bar with the story name, two captions, two framed image
        /// boxes side by side, and then the designer's interaction drawings. After the drawings,
        /// the header bar is repainted and labelled with the caption returned by the designer, or
        /// with the resolved story name when that caption is empty.
        /// </summary>
        static void DrawInteractionStorySlot(ReportState state, Graphics g, Rectangle m, float slotTop, float slotH,
            InteractionPageSpec page, Font sectionFont, Brush brush, int lang)
        {
            // A missing spec, state or designer leaves the slot blank.
            if (page == null || state == null || state.Designer == null) return;
            string headerName = ResolveInteractionStoryName(state, page);
            string hdr = string.Format(CultureInfo.InvariantCulture, T(lang, "Story: {0}", "الطابق: {0}", "Этаж: {0}"), headerName);
            float yy = slotTop;
            float returnY = yy;

            using (SolidBrush bg = new SolidBrush(SectionBg))
                g.FillRectangle(bg, m.Left, yy, m.Width, 22f);
            using (StringFormat sfHdr = MemoSf(lang, StringAlignment.Near))
                g.DrawString(hdr, sectionFont, new SolidBrush(BannerBg),
                    new RectangleF(m.Left + 6, yy + 3f, m.Width - 12, 17f),
                    sfHdr);
            yy += 25f;

            // Each column gets half the width less 4, so a 700-wide area gives 346. The second
            // column starts 8 to the right of the first.
            float colW = Math.Max(70f, (m.Width - 8f) / 2f);
            // The image height is the slot height less the 25 px header, the 24 px caption row and
            // 4 px of padding, with a 70 px minimum so tiny slots still show something.
            float imgH = Math.Max(70f, slotTop + slotH - yy - 24f - 4f);
            bool rtlPage = lang == 1;
            // For Arabic the 2D and 3D columns swap sides so the reading order goes right to left.
            float left2D = rtlPage ? m.Left + colW + 8f : m.Left;
            float right3D = rtlPage ? m.Left : m.Left + colW + 8f;
            using (StringFormat sfCap = MemoSf(lang, StringAlignment.Near))
            {
                // LineLimit is cleared so a caption longer than its 24 px box is cut with an
                // ellipsis instead of being dropped.
                sfCap.FormatFlags &= ~StringFormatFlags.LineLimit;
                sfCap.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(T(lang, "2D P–M (governing angle θ)", "ثنائي الأبعاد P–M (الزاوية الحاكمة θ)", "2D P–M (угол θ)"),
                    sectionFont, brush, new RectangleF(left2D, yy, colW, 24f), sfCap);
                g.DrawString(T(lang, "3D failure surface P–M2–M3", "سطح الفشل الثلاثي P–M2–M3", "3D поверхность P–M2–M3"),
                    sectionFont, brush, new RectangleF(right3D, yy, colW, 24f), sfCap);
            }
            yy += 24f;

            RectangleF r2D = new RectangleF(left2D, yy, colW, imgH);
            RectangleF r3D = new RectangleF(right3D, yy, colW, imgH);
            using (Pen p = new Pen(GridLine))
            {
                g.DrawRectangle(p, r2D.X, r2D.Y, r2D.Width, r2D.Height);
                g.DrawRectangle(p, r3D.X, r3D.Y, r3D.Width, r3D.Height);
            }

            string caption;
            // When the drawing call returns false, the caption falls back to the returned text,
            // then to the spec caption, then to "n/a".
            if (!state.Designer.TryDrawInteractionTo(g, page.StoryIndex, true, r2D, r3D, out caption, lang))
                caption = caption ?? page.Caption ?? "n/a";

            // Story label after images so renderers that repaint backgrounds do not hide it.
            using (SolidBrush bg = new SolidBrush(SectionBg))
                g.FillRectangle(bg, m.Left, returnY, m.Width, 22f);
            // The repainted label uses the same 22-high band and text box as the first header, so
            // it exactly covers it.
            using (StringFormat sfStory = MemoSf(lang, StringAlignment.Near))
            {
                sfStory.FormatFlags &= ~StringFormatFlags.LineLimit;
                string storyCaption = string.IsNullOrEmpty(caption) ? hdr : caption;
                g.DrawString(storyCaption, sectionFont, new SolidBrush(BannerBg),
                    new RectangleF(m.Left + 6, returnY + 3f, m.Width - 12, 17f),
                    sfStory);
            }
        }

        /// <summary>
        /// Returns the StoryName of the first summary row whose StoryIndex matches the spec, else
        /// the spec caption, else "#n". The interaction header therefore follows the captured rows
        /// when they carry a name.
        /// </summary>
        static string ResolveInteractionStoryName(ReportState state, InteractionPageSpec page)
        {
            if (page == null) return "";
            string name = page.Caption;
            if (state != null && state.Stories != null)
            {
                for (int si = 0; si < state.Stories.Length; si++)
                {
                    ColumnStorySummaryRow row = state.Stories[si];
                    if (row != null && row.StoryIndex == page.StoryIndex && !string.IsNullOrEmpty(row.StoryName))
                    {
                        name = row.StoryName;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(name)) name = "#" + page.StoryIndex;
            return name;
        }

        /// <summary>
        /// This moves to the next selected topic in the fixed order and clears that topic's row
        /// cursor. It sets HasMorePages true, so every topic starts on a fresh page; when no topic
        /// is left, the document ends.
        /// </summary>
        static void Advance(ReportState state, PrintPageEventArgs e, PageKind current)
        {
            PageKind next;
            // Only the cursor of the topic being entered is reset. The cursors of finished topics
            // keep their end values until the next BeginPrint.
            if (TryNextIncludedPage(state, current, out next))
            {
                state.Page = next;
                // Topic cursors are reset on entry because the "first page" checks (index == 0)
                // decide whether a banner and header are drawn.
                if (next == PageKind.StoryForces) state.StoryRowIndex = 0;
                if (next == PageKind.Interaction) state.InteractionIndex = 0;
                if (next == PageKind.Detailing)
                {
                    state.DetailRowIndex = 0;
                    state.DetailElevPhase = 0;
                }
                if (next == PageKind.Quantities) state.QtyRowIndex = 0;
                e.HasMorePages = true;
            }
            else
            {
                // With no later topic, the page just drawn is the last one of the document.
                e.HasMorePages = false;
            }
        }

        /// <summary>
        /// Draws the title bar used at the top of the forces, detailing, quantities and interaction
        /// topics: a 34-high band with title and subtitle, after which y moves down 40.
        /// </summary>
        static void DrawPageBanner(Graphics g, Rectangle m, ref float y, Font titleFont, Font font, string title, string sub, int lang = 0)
        {
            using (SolidBrush b = new SolidBrush(BannerBg))
            using (StringFormat sf = MemoSf(lang, StringAlignment.Near))
            {
                g.FillRectangle(b, m.Left, y, m.Width, 34f);
                g.DrawString(title ?? "", titleFont, Brushes.White, new RectangleF(m.Left + 8, y + 3f, m.Width - 16, 16f), sf);
                g.DrawString(sub ?? "", font, Brushes.White, new RectangleF(m.Left + 8, y + 18f, m.Width - 16, 14f), sf);
            }
            y += 40f;
        }

        /// <summary>
        /// Sec translates its own three texts, while Kv, Note and Bullet take strings that are
        /// already in the report language.
        /// </summary>
        static MemoItem Sec(int lang, string en, string ar, string ru)
        {
            return new MemoItem { Kind = MemoItemKind.SectionTitle, A = T(lang, en, ar, ru) };
        }

        static MemoItem Kv(string a, string b)
        {
            return new MemoItem { Kind = MemoItemKind.KvRow, A = a, B = b };
        }

        static MemoItem Note(string text)
        {
            return new MemoItem { Kind = MemoItemKind.NoteBox, A = text };
        }

        static MemoItem Bullet(string text)
        {
            return new MemoItem { Kind = MemoItemKind.Bullet, A = text };
        }

        /// <summary>
        /// Picks the text for the report language, and any code other than 1 or 2 gives English.
        /// </summary>
        static string T(int lang, string en, string ar, string ru)
        {
            if (lang == 1) return ar;
            if (lang == 2) return ru;
            return en;
        }

        /// <summary>
        /// Formats with one decimal in the invariant culture, so 12.345 becomes "12.3".
        /// </summary>
        static string F1(double v)
        {
            return v.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Cuts to max characters with no ellipsis, and null or empty gives "". For example,
        /// "COMB12_ULT" cut to 8 becomes "COMB12_U".
        /// </summary>
        static string Trunc(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Length <= max ? s : s.Substring(0, max);
        }

        static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "Column";
            // Each character that is invalid in file names becomes an underscore, so "C1/C2"
            // becomes "C1_C2".
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }
    }
}
