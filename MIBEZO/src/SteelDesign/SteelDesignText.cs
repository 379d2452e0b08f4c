/*
 * Supplies the labels, messages and note texts of the steel design dialog and report. Each
 * property or method passes its English, Arabic and Russian forms to the private helper T, which
 * forwards them to UiLang.T. Properties are getters, so nothing is cached: every read calls T
 * again and returns whatever UiLang.T gives at that moment. Methods that take a code (role, column
 * key, status, origin, note key) compare it with == in an exact, case-sensitive way. When a code
 * is not recognised they return the code itself or a default phrase. Note texts come from a
 * dictionary that Notes rebuilds on every lookup.
 */
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    // English / Arabic / Russian for the steel-design dialog and the design
    // report. Terms that must stay careful — section shapes, Fy/Fu/Fe, AISC
    // clause numbers, property symbols — are never translated. Notes are
    // looked up by key.
    public static class SteelDesignText
    {
        /// <summary>
        /// MenuRoot and MenuStart are the two menu texts. The ellipsis at the end of MenuStart is a
        /// single character inside each of the three literals, not three dots added later.
        /// </summary>
        public static string MenuRoot  { get { return T("Steel Frame Design", "تصميم الإطارات الفولاذية",       "Расчёт стальных рам"); } }
        public static string MenuStart { get { return T("Start Steel Design…", "بدء تصميم الفولاذ…",           "Запуск расчёта стали…"); } }

        /// <summary>
        /// The code name and edition are written into the literal of every language form, so Title
        /// is the same text whichever value the Code option holds.
        /// </summary>
        public static string Title        { get { return T("Steel design — AISC 360-16", "تصميم الفولاذ — AISC 360-16", "Расчёт стали — AISC 360-16"); } }
        public static string Run          { get { return T("Run design",             "تشغيل التصميم",          "Выполнить расчёт"); } }
        /// <summary>
        /// Preview and ApplyOpt are separate steps. NotCurrent requires a current design before
        /// optimizing, and Applied tells the user that ratios shown after applying still come from
        /// the old forces.
        /// </summary>
        public static string Preview      { get { return T("Preview optimization",   "معاينة التحسين",         "Просмотр оптимизации"); } }
        public static string ApplyOpt     { get { return T("Apply sections",         "تطبيق المقاطع",          "Применить сечения"); } }
        public static string Export       { get { return T("Export CSV",             "تصدير CSV",              "Экспорт CSV"); } }
        public static string Report       { get { return T("Design report",         "تقرير التصميم",          "Отчёт"); } }
        public static string Close        { get { return T("Close",                  "إغلاق",                  "Закрыть"); } }
        public static string Preferences  { get { return T("Preferences",           "التفضيلات",              "Настройки"); } }
        public static string MemberBox    { get { return T("Selected member",       "العنصر المحدد",          "Выбранный элемент"); } }
        public static string OptimizeBox  { get { return T("Section optimization",  "تحسين المقاطع",          "Подбор сечений"); } }
        public static string UseOverride  { get { return T("Use these values",      "استخدام هذه القيم",      "Использовать эти значения"); } }
        public static string ClearOverride{ get { return T("Clear override",        "إلغاء التجاوز",          "Сбросить переопределение"); } }
        public static string FullLb       { get { return T("Lb = full length",      "Lb = الطول الكامل",      "Lb = полная длина"); } }
        public static string CalcCb       { get { return T("Calculate Cb",          "حساب Cb",                "Вычислять Cb"); } }
        public static string CheckDefl    { get { return T("Check deflection",      "تحقق السهم",             "Проверять прогиб"); } }
        /// <summary>
        /// Option labels for the optimizer. The ≤ sign in WebChord is a literal character shared by
        /// all three forms.
        /// </summary>
        public static string SameGroup    { get { return T("Same section per group and role", "مقطع واحد لكل مجموعة ووظيفة", "Одно сечение на группу и роль"); } }
        public static string WebChord     { get { return T("Web depth ≤ chord",     "ارتفاع الشبكة ≤ الوتر",  "Высота решётки ≤ пояса"); } }
        public static string Code         { get { return T("Code",                  "الكود",                  "Норма"); } }
        /// <summary>
        /// The NO_PASS note refers to this same target when no candidate section meets it.
        /// </summary>
        public static string Target       { get { return T("Target ratio",          "نسبة الهدف",             "Целевой коэффициент"); } }
        public static string Families     { get { return T("Families",              "العائلات",               "Семейства"); } }
        /// <summary>
        /// The depth and thickness labels state metres in their text. SpacingLabel, ConnDiaLabel
        /// and ConnLenLabel use the same unit.
        /// </summary>
        public static string MinDepth     { get { return T("Min depth (m)",         "أدنى ارتفاع (م)",        "Мин. высота (м)"); } }
        public static string MaxDepth     { get { return T("Max depth (m)",         "أقصى ارتفاع (م)",        "Макс. высота (м)"); } }
        public static string MinThk       { get { return T("Min thickness (m)",     "أدنى سماكة (م)",         "Мин. толщина (м)"); } }
        public static string Custom       { get { return T("Custom list",           "قائمة مخصصة",            "Свой список"); } }
        public static string Role         { get { return T("Role",                  "الوظيفة",                "Роль"); } }
        public static string Group        { get { return T("Group",                 "المجموعة",               "Группа"); } }
        public static string Details      { get { return T("Details",               "التفاصيل",               "Подробности"); } }
        /// <summary>
        /// Tension and Compression are lower-case words meant to sit inside a sentence or a cell.
        /// AxialHeader states the sign rule, tension positive, which ReadyBanner repeats.
        /// </summary>
        public static string Tension      { get { return T("tension",               "شد",                     "растяжение"); } }
        public static string Compression  { get { return T("compression",           "ضغط",                    "сжатие"); } }
        public static string AxialHeader  { get { return T("P (kN, tension +)",     "P (كيلو نيوتن، الشد +)",  "P (кН, растяжение +)"); } }
        /// <summary>
        /// K22, K33 and Cb pass identical text for all three languages through T, so callers fetch
        /// them the same way as the translated labels.
        /// </summary>
        public static string K22          { get { return T("K22",                   "K22",                    "K22"); } }
        public static string K33          { get { return T("K33",                   "K33",                    "K33"); } }
        public static string LbMeters     { get { return T("Lb (m)",                "Lb (م)",                 "Lb (м)"); } }
        public static string Cb           { get { return T("Cb",                    "Cb",                     "Cb"); } }
        /// <summary>
        /// The label ends in "L/" with no number. The limit value itself is not part of this text.
        /// </summary>
        public static string DeflLimit    { get { return T("Deflection limit L/",   "حد السهم L/",            "Предел прогиба L/"); } }
        public static string FrameNo      { get { return T("Frame",                 "الإطار",                 "Стержень"); } }
        public static string UseSelection { get { return T("Use selection",         "استخدام التحديد",        "Взять выбранное"); } }
        /// <summary>
        /// The Override labels set role or group for one member. The Rule labels name the role or
        /// group of a constraint, a different use of the same two words.
        /// </summary>
        public static string OverrideRole { get { return T("Override role",         "تجاوز الوظيفة",          "Переопределить роль"); } }
        public static string OverrideGroup{ get { return T("Override group",        "تجاوز المجموعة",         "Переопределить группу"); } }
        public static string RuleRole     { get { return T("Rule role",             "وظيفة القيد",            "Роль ограничения"); } }
        public static string RuleGroup    { get { return T("Rule group",            "مجموعة القيد",           "Группа ограничения"); } }
        public static string Limits       { get { return T("Limit states",          "حالات الحد",             "Предельные состояния"); } }
        /// <summary>
        /// Heading placed above the texts that Note returns.
        /// </summary>
        public static string NoteHeading  { get { return T("Notes",                 "ملاحظات",                "Примечания"); } }

        /// <summary>
        /// Lower-case word for use inside a sentence. DeflectionLine below builds the full line.
        /// </summary>
        public static string DeflectionWord { get { return T("deflection", "السهم", "прогиб"); } }

        /// <summary>
        /// Builds the deflection result line from a span-to-deflection ratio and a flag supplied by
        /// the caller. Only the flag picks the wording: the method does not compare the ratio with
        /// any limit. The ratio is formatted with "0", which rounds it to a whole number, so 362.7
        /// with exceeded false gives "L/Δ = 363 — within the limit".
        /// </summary>
        public static string DeflectionLine(double loverDelta, bool exceeded)
        {
            // Only the verdict phrase is translated. The "L/Δ = " prefix and the dash separator
            // are the same in every language.
            string state = exceeded ? T("exceeds the limit", "يتجاوز الحد", "превышает предел")
                                    : T("within the limit",  "ضمن الحد",    "в пределах");
            return "L/Δ = " + loverDelta.ToString("0") + " — " + state;
        }

        /// <summary>
        /// Maps an internal role code to its display name by exact, case-sensitive comparison, so
        /// "Beam" or "beam " matches nothing and falls through.
        /// </summary>
        public static string RoleName(string role)
        {
            if (role == "beam")   return T("Beam", "جائز", "Балка");
            if (role == "column") return T("Column", "عمود", "Колонна");
            if (role == "brace")  return T("Brace", "شداد", "Связь");
            if (role == "chord")  return T("Chord", "وتر", "Пояс");
            if (role == "web")    return T("Web", "شبكة", "Решётка");
            // An unknown role is shown as given, and null becomes an empty string rather than
            // reaching the caller as null.
            return role ?? "";
        }

        // Result-grid column title. Keys are the internal column names.
        public static string Col(string key)
        {
            // Keys must match exactly. "from" is displayed as Inputs, so a column title need not
            // look like its key.
            if (key == "frame")   return T("Frame", "إطار", "Стержень");
            if (key == "name")    return T("Name", "الاسم", "Имя");
            if (key == "section") return T("Section", "المقطع", "Сечение");
            if (key == "role")    return T("Role", "الوظيفة", "Роль");
            if (key == "group")   return T("Group", "المجموعة", "Группа");
            if (key == "source")  return T("Source", "المصدر", "Источник");
            if (key == "status")  return T("Status", "الحالة", "Статус");
            if (key == "ratio")   return T("Ratio", "النسبة", "Коэффициент");
            if (key == "clause")  return T("Clause", "البند", "Пункт");
            if (key == "combo")   return T("Combo", "التركيب", "Сочетание");
            if (key == "from")    return T("Inputs", "المدخلات", "Исходные");
            // Unrecognised keys pass through unchanged. Unlike RoleName, a null key comes back as
            // null here.
            return key;
        }

        /// <summary>
        /// Each listed enum member has its own text. The order of the tests does not matter because
        /// each value matches at most one branch.
        /// </summary>
        public static string Status(SteelCheckStatus status)
        {
            if (status == SteelCheckStatus.Ok)               return T("OK", "مقبول", "Норма");
            if (status == SteelCheckStatus.Overstressed)     return T("Overstressed", "إجهاد زائد", "Перенапряжён");
            if (status == SteelCheckStatus.Torsion)          return T("Torsion", "التواء", "Кручение");
            if (status == SteelCheckStatus.Unsupported)      return T("Unsupported", "غير مدعوم", "Не поддерживается");
            if (status == SteelCheckStatus.InsufficientData) return T("Insufficient data", "بيانات ناقصة", "Недостаточно данных");
            if (status == SteelCheckStatus.NoDemands)        return T("No demands", "لا توجد قوى", "Нет усилий");
            // Any other value, including an integer cast to the enum, falls back to ToString,
            // which gives the member name if one is defined and otherwise the number.
            return status.ToString();
        }

        /// <summary>
        /// Only "ui" and "tag" are recognised. Any other code, null included, reads as default
        /// instead of being shown raw as RoleName and Col do.
        /// </summary>
        public static string Origin(string code)
        {
            if (code == "ui")  return T("UI override", "تجاوز من الواجهة", "Переопределение в окне");
            if (code == "tag") return T("tag", "وسم", "метка");
            return T("default", "افتراضي", "по умолчанию");
        }

        /// <summary>
        /// Turns a note key into display text using the map that Notes builds.
        /// </summary>
        public static string Note(string key)
        {
            // Null or empty keys return an empty string before the lookup. This avoids building
            // the map for nothing and keeps a null key away from TryGetValue, which throws on
            // null.
            if (string.IsNullOrEmpty(key)) return "";
            string text;
            // An unknown key comes back as the key itself, so a code such as "XYZ" shows verbatim
            // instead of as a blank note. Matching uses the default ordinal, case-sensitive string
            // comparer.
            return Notes().TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// Together with NotCurrent and NoReport, these messages spell out the order the dialog
        /// expects: analysis, then design, then optimization or report.
        /// </summary>
        public static string NoAnalysis  { get { return T("Analysis results are not current. Run the analysis, then design.", "نتائج التحليل ليست حديثة. شغّل التحليل ثم التصميم.", "Результаты расчёта устарели. Сначала выполните расчёт."); } }
        public static string NotCurrent  { get { return T("Design is not current. Run design again before optimizing.", "التصميم ليس حديثًا. أعد تشغيل التصميم قبل التحسين.", "Расчёт стали устарел. Повторите его перед подбором."); } }
        /// <summary>
        /// Text explaining why a registered code is missing from the code list. CodeLaterMessage
        /// covers a code that is listed but not implemented.
        /// </summary>
        public static string CodesHidden { get { return T("EN 1993-1-1 stays registered for later. It is not in this list and no check is run for it.", "يبقى EN 1993-1-1 مسجلًا لوقت لاحق. لا يظهر في هذه القائمة ولا يُجرى له أي تحقق.", "EN 1993-1-1 зарегистрирован на будущее. Его нет в этом списке, и проверки по нему не выполняются."); } }

        // ---- E5/E6 knobs and the two-leg angle ------------------------------
        public static string AngleConnectionLabel
        { get { return T("Angle connection", "وصل الزاوية", "Присоединение уголка"); } }
        /// <summary>
        /// LongerLeg and ShorterLeg below are the choices for this label.
        /// </summary>
        public static string ConnectedLegLabel
        { get { return T("Connected leg", "الساق الموصولة", "Присоединённая полка"); } }
        /// <summary>
        /// A spacing of 0 stands for the member length. This is the same fallback the
        /// SPACING_ASSUMED note reports when no spacing is given.
        /// </summary>
        public static string SpacingLabel
        { get { return T("Connector spacing (m, 0 = member length)", "تباعد الوصلات (م، 0 = طول العنصر)", "Шаг связей (м, 0 = длина стержня)"); } }
        public static string SnugLabel
        { get { return T("Snug-tight connectors", "وصلات بإحكام يدوي", "Связи без предварительного натяжения"); } }
        /// <summary>
        /// The limits 200 and 300 are literals inside the text and are not read from any setting.
        /// </summary>
        public static string SlendernessPref
        { get { return T("Slenderness limits: compression KL/r ≤ 200, tension L/r ≤ 300", "حدود النحافة: ضغط KL/r ≤ 200، شد L/r ≤ 300", "Пределы гибкости: сжатие KL/r ≤ 200, растяжение L/r ≤ 300"); } }

        // ---- Rupture (D2 / D3) knobs ----------------------------------------
        public static string ConnTypeLabel
        { get { return T("Connection for rupture", "الوصلة للانقطاع", "Соединение для разрыва"); } }
        /// <summary>
        /// The "not set" choice for ConnTypeLabel. Its text states that rupture is skipped in that
        /// state, matching the RUPTURE note.
        /// </summary>
        public static string ConnUnset
        { get { return T("(not set — rupture not checked)", "(غير محدد — الانقطاع غير مفحوص)", "(не задано — разрыв не проверен)"); } }
        /// <summary>
        /// ConnBolted and ConnWelded are the set choices. The SP16_NET_WELDED note explains that a
        /// welded choice has no hole deduction.
        /// </summary>
        public static string ConnBolted
        { get { return T("Bolted", "مبرشم", "На болтах"); } }
        public static string ConnWelded
        { get { return T("Welded", "ملحوم", "Сварное"); } }
        /// <summary>
        /// The hole count, hole diameter in metres and connection length in metres make up the
        /// connection data. The RUPTURE_INCOMPLETE note reports when this data is incomplete.
        /// </summary>
        public static string ConnHolesLabel
        { get { return T("Holes on the net section", "ثقوب المقطع الصافي", "Отверстия в нетто"); } }
        public static string ConnDiaLabel
        { get { return T("Hole diameter (m)", "قطر الثقب (م)", "Диаметр отверстия (м)"); } }
        public static string ConnLenLabel
        { get { return T("Connection length (m)", "طول الوصلة (م)", "Длина соединения (м)"); } }
        public static string LongerLeg
        { get { return T("Longer leg", "الساق الأطول", "Длинная полка"); } }
        public static string ShorterLeg
        { get { return T("Shorter leg", "الساق الأقصر", "Короткая полка"); } }

        // Load-transfer mode values.
        public static string ConnPrincipal
        { get { return T("Principal axis (concentric)", "المحور الرئيسي (مركزي)", "Главная ось (центрально)"); } }
        /// <summary>
        /// The E5(a) and E5(b) clause tags are part of the literal in every language, in line with
        /// the class rule that clause numbers are not translated.
        /// </summary>
        public static string ConnPlanar
        { get { return T("One leg, planar truss E5(a)", "ساق واحدة، جائز مستو E5(a)", "Одна полка, плоская ферма E5(a)"); } }
        public static string ConnSpace
        { get { return T("One leg, space truss E5(b)", "ساق واحدة، جائز فراغي E5(b)", "Одна полка, пространственная ферма E5(b)"); } }
        /// <summary>
        /// Labels for the per-member override of angle connection and connector spacing.
        /// </summary>
        public static string OverrideAngle
        { get { return T("Override angle connection", "تجاوز وصل الزاوية", "Переопределить присоединение уголка"); } }
        public static string OverrideSpacing
        { get { return T("Override connector spacing", "تجاوز تباعد الوصلات", "Переопределить шаг связей"); } }

        // Where an angle's weak-axis radius came from (table cell value).
        public static string RzLibraryWord
        { get { return T("library", "من المكتبة", "из библиотеки"); } }
        /// <summary>
        /// RzCalcWord and RzLibraryWord are short cell values. The RZ_CALC and RZ_LIBRARY notes
        /// hold the matching longer explanations.
        /// </summary>
        public static string RzCalcWord
        { get { return T("calculated from Ix, Iy and the legs", "محسوب من Ix و Iy والساقين", "вычислен по Ix, Iy и полкам"); } }

        // ---- Apply the design ------------------------------------------------
        public static string ReportSaved  { get { return T("Design report saved.", "حُفظ تقرير التصميم.", "Отчёт сохранён."); } }
        /// <summary>
        /// Shown when a report is requested with no design run. ReportSaved is the success message.
        /// </summary>
        public static string NoReport     { get { return T("Run design before writing a report.", "شغّل التصميم قبل كتابة التقرير.", "Сначала выполните расчёт стали."); } }

        /// <summary>
        /// A tag source is split by isFactor into K-factor or unbraced-length wording. For any
        /// other source isFactor is ignored and Origin decides, so ("ui", true) gives UI override
        /// and (null, true) gives default.
        /// </summary>
        public static string LcrSource(string from, bool isFactor)
        {
            // The combined test must come first. With the two tag lines swapped, the K-factor
            // branch could never be reached.
            if (from == "tag" && isFactor) return T("tag, K factor", "وسم، معامل K", "метка, коэффициент K");
            if (from == "tag")             return T("tag, unbraced length", "وسم، طول غير مسنود", "метка, свободная длина");
            return Origin(from);
        }

        /// <summary>
        /// Dialog message for a listed but unimplemented code. The CODE_LATER note is the short
        /// form used as a note.
        /// </summary>
        public static string CodeLaterMessage
        { get { return T("This code is registered but not implemented yet. AISC 360-16 is the code that runs.", "هذا الكود مسجّل ولم يُنفَّذ بعد. الكود الذي يعمل هو AISC 360-16.", "Эта норма зарегистрирована, но ещё не реализована. Сейчас считается AISC 360-16."); } }

        /// <summary>
        /// count is inserted with ToString in every language form, and there is no singular or
        /// plural choice, hence "(s)". ConfirmApply(3) gives "Apply 3 section change(s) in one Undo
        /// step?". Zero or negative counts are printed as given.
        /// </summary>
        public static string ConfirmApply(int count)
        { return T("Apply " + count.ToString() + " section change(s) in one Undo step?", "تطبيق " + count.ToString() + " تغيير مقطع في خطوة تراجع واحدة؟", "Применить изменения сечений (" + count.ToString() + ") одним шагом отмены?"); }

        /// <summary>
        /// undo selects between the two outcomes of an apply. True reports a recorded Undo snapshot
        /// and warns that the displayed ratios predate the change. False reports that sections
        /// changed without a snapshot.
        /// </summary>
        public static string Applied(int count, bool undo)
        {
            // The count is joined into each sentence before T is called, so T receives three
            // finished sentences.
            if (undo) return T("Updated " + count.ToString() + " section(s). One Undo restores them. Run the analysis again; the ratios above use the forces from before the change.",
                               "تم تحديث " + count.ToString() + " مقطع. تراجع واحد يعيدها. أعد التحليل؛ النسب أعلاه من القوى قبل التغيير.",
                               "Изменено сечений: " + count.ToString() + ". Один Undo вернёт их. Повторите расчёт; коэффициенты выше от усилий до замены.");
            // This message has no advice to rerun the analysis. It reports only the missing Undo
            // snapshot.
            return T("Updated " + count.ToString() + " section(s), but the Undo snapshot was not recorded.",
                     "تم تحديث " + count.ToString() + " مقطع، ولم يُحفظ لقطة التراجع.",
                     "Сечения обновлены (" + count.ToString() + "), но снимок отмены не записан.");
        }

        /// <summary>
        /// Dialog form of the NO_LIGHTER note, shown when optimization finds nothing to change.
        /// </summary>
        public static string NoChanges { get { return T("No lighter section satisfies the constraints.", "لا يوجد مقطع أخف يحقق القيود.", "Нет более лёгкого сечения, удовлетворяющего ограничениям."); } }
        /// <summary>
        /// StaleBanner and ReadyBanner are opposite states. ReadyBanner lists what must match the
        /// design: analysis, sections, tags and preferences.
        /// </summary>
        public static string StaleBanner { get { return T("Design is not current for this model.", "التصميم ليس حديثًا لهذا النموذج.", "Расчёт стали не соответствует текущей модели."); } }
        public static string ReadyBanner { get { return T("Design matches the current analysis, sections, tags, and preferences. Axial force is tension-positive.", "التصميم يطابق التحليل والمقاطع والوسوم والتفضيلات الحالية. القوة المحورية: الشد موجب.", "Расчёт соответствует текущим результатам, сечениям, меткам и настройкам. Осевая сила: растяжение положительно."); } }

        // ---- internals -------------------------------------------------------

        static string T(string en, string ar, string ru) { return UiLang.T(en, ar, ru); }

        /// <summary>
        /// Builds a new dictionary on every call and calls T for each entry. Every Note lookup
        /// therefore pays for the whole map, but it gets texts from the current UiLang.T result.
        /// Entries are set through the indexer, so a repeated key would keep its last text instead
        /// of throwing as Add would.
        /// </summary>
        static Dictionary<string, string> Notes()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map["NO_B1B2"]   = T("No extra B1/B2 magnification.", "بلا تضخيم إضافي B1/B2.", "Без дополнительного увеличения B1/B2.");
            map["KZ_1"]      = T("K for torsion is 1.", "معامل الطول للالتواء = 1.", "Коэффициент длины для кручения равен 1.");
            // RUPTURE, RUPTURE_CHECKED, RUPTURE_NO_FU and RUPTURE_INCOMPLETE are separate keys, so
            // each rupture outcome gets its own text.
            map["RUPTURE"]   = T("Tension rupture (D2 net section) is not checked.", "لم يُتحقق من انقطاع الشد على المقطع الصافي.", "Разрыв при растяжении (нетто) не проверяется.");
            map["TENSION_GROSS"] = T("Tension capacity is gross yielding, φ = 0.90.", "مقاومة الشد هي الخضوع على المقطع الإجمالي، φ = 0.90.", "Несущая способность при растяжении — текучесть брутто, φ = 0.90.");
            // The _EST keys mark section properties that were estimated rather than taken as
            // given.
            map["Z_EST"]     = T("Plastic modulus was estimated.", "عزم المقطع اللدن تقديري.", "Пластический момент сопротивления оценён.");
            map["CW_EST"]    = T("Warping constant was estimated.", "ثابت الالتواء التقييدي تقديري.", "Секториальный момент инерции оценён.");
            map["J_EST"]     = T("Torsion constant was estimated.", "ثابت الفتل تقديري.", "Момент инерции при кручении оценён.");
            map["S_EST"]     = T("Elastic modulus was estimated.", "معامل المقطع المرن تقديري.", "Упругий момент сопротивления оценён.");
            // Explains the Cb = 1 case when the unbraced length exceeds the member length.
            map["CB_LB"]     = T("Cb = 1 because Lb is longer than the member.", "Cb = 1 لأن Lb أطول من العنصر.", "Cb = 1, потому что Lb длиннее стержня.");
            map["H3"]        = T("Torsion is reported and is not combined in H1.", "الالتواء مُبلَّغ وغير مُدخل في H1.", "Кручение показано и не входит в H1.");
            map["ROUND_DT"]  = T("Round section is outside the implemented slenderness range.", "المقطع الدائري خارج مدى النحافة المنفّذ.", "Круглое сечение вне реализованного диапазона гибкости.");
            // FY, E, SIZE, NO_ANALYSIS and NOT_STEEL are short reasons for missing or unusable
            // data. They pair with the Insufficient data and similar statuses.
            map["FY"]        = T("Fy is missing.", "Fy غير موجود.", "Нет Fy.");
            map["E"]         = T("E is missing.", "E غير موجود.", "Нет E.");
            map["SIZE"]      = T("Section size is incomplete.", "أبعاد المقطع ناقصة.", "Размеры сечения неполные.");
            map["NO_ANALYSIS"] = T("No analysis results.", "لا توجد نتائج تحليل.", "Нет результатов расчёта.");
            map["NOT_STEEL"] = T("Material is not steel.", "المادة ليست فولاذًا.", "Материал не сталь.");
            // STALE describes forces that are out of date. It is the note-level counterpart of
            // StaleBanner.
            map["STALE"]     = T("Forces are not current.", "القوى ليست حديثة.", "Усилия устарели.");
            map["NO_LIGHTER"] = T("No lighter passing section.", "لا يوجد مقطع أخف مقبول.", "Нет более лёгкого проходящего сечения.");
            map["AUTO"]      = T("Section was selected automatically.", "اختير المقطع تلقائيًا.", "Сечение подобрано автоматически.");
            map["CODE_LATER"] = T("Code is not implemented yet.", "الكود غير منفّذ بعد.", "Норма ещё не реализована.");
            map["SINGLY"]    = T("Singly symmetric I-shapes are not implemented.", "مقاطع I غير المتناظرة غير منفّذة.", "Несимметричные двутавры не реализованы.");
            map["ENVELOPE"]  = T("Combination envelope corners were checked separately.", "فُحصت زوايا غلاف التركيب كلٌّ على حدة.", "Углы огибающей сочетания проверены по отдельности.");
            // RZ_LIBRARY and RZ_CALC are mutually exclusive texts for where r_z came from.
            map["RZ_LIBRARY"] = T("r_z is the library value and was not recalculated.", "r_z قيمة المكتبة ولم يُعد حسابه.", "r_z взят из библиотеки и не пересчитывался.");
            map["RZ_CALC"]   = T("r_z was calculated from Ix, Iy and the leg geometry. The library has no r_z.", "حُسب r_z من Ix و Iy وهندسة الساقين. المكتبة لا تحوي r_z.", "r_z вычислен по Ix, Iy и геометрии полок. В библиотеке r_z нет.");
            // E5_ASSUMED lists the conditions taken for granted when E5 is used. E5_NA describes
            // the alternative check.
            map["E5_ASSUMED"] = T("E5 assumes the same leg, a weld or at least two bolts, and no transverse load between the ends.", "E5 يفترض الساق نفسها، ولحامًا أو برغيين على الأقل، وبلا حمل عرضي بين الطرفين.", "E5 предполагает ту же полку, сварку или не менее двух болтов и отсутствие поперечной нагрузки между концами.");
            map["E5_NA"]     = T("E5 was not used. The angle is checked with principal-axis buckling plus the eccentricity moment.", "لم يُستخدم E5. فُحصت الزاوية بالانبعاج حول المحور الرئيسي مع عزم اللامركزية.", "E5 не применялся. Уголок проверен по главной оси с моментом от эксцентриситета.");
            map["E6_SPACING"]     = T("Connector spacing exceeds 3/4 of the governing slenderness (E6).", "تباعد الوصلات يتجاوز 3/4 النحافة الحاكمة (E6).", "Шаг связей больше 3/4 определяющей гибкости (E6).");
            // Matches the 0 = member length convention stated in SpacingLabel.
            map["SPACING_ASSUMED"] = T("No connector spacing was given, so the spacing is the member length.", "لم يُعطَ تباعد الوصلات، لذا التباعد هو طول العنصر.", "Шаг связей не задан, поэтому он равен длине стержня.");
            map["ANGLE_SHEAR"]    = T("Angle shear uses 0.60 Fy times the leg area (G1), not an I-beam web.", "قص الزاوية هو 0.60 Fy في مساحة الساق (G1)، وليس جان مقطع I.", "Сдвиг уголка — 0.60 Fy по площади полки (G1), не стенка двутавра.");
            map["RUPTURE_CHECKED"]    = T("Tension rupture D2(b) was checked from the connection data.", "فُحص انقطاع الشد D2(b) من بيانات الوصلة.", "Разрыв при растяжении D2(b) проверен по данным соединения.");
            map["RUPTURE_NO_FU"]      = T("Tension rupture was not checked because Fu is missing.", "لم يُفحص انقطاع الشد لأن Fu غير موجود.", "Разрыв при растяжении не проверен: нет Fu.");
            map["RUPTURE_INCOMPLETE"] = T("Tension rupture was not checked because the connection data is incomplete.", "لم يُفحص انقطاع الشد لأن بيانات الوصلة ناقصة.", "Разрыв при растяжении не проверен: данные соединения неполные.");
            map["SLENDERNESS_NO_R"]   = T("The slenderness limit was not checked because r is missing.", "لم يُفحص حد النحافة لأن r غير موجود.", "Предел гибкости не проверен: нет r.");
            // The SP16_ keys hold texts for a second code path. Their clause and table numbers are
            // kept as literals in every language.
            map["SP16_SHAPE"]        = T("SP 16 v1 checks only L, 2L, pipe and box sections.", "يتحقق SP 16 (الإصدار 1) من مقاطع L و2L والأنابيب والصناديق فقط.", "SP 16 v1 проверяет только сечения L, 2L, труба и короб.");
            map["SP16_GC_TAG"]       = T("gamma_c taken from the AMS.GammaC tag (replaces Table 1).", "أُخذ gamma_c من الوسم AMS.GammaC (بدل الجدول 1).", "gamma_c принят по метке AMS.GammaC (вместо табл. 1).");
            map["SP16_GC_ITEM4"]     = T("gamma_c = 0.80 (Table 1 item 4): compressed 2L web of a welded truss, lambda >= 60. Spacers <= 40 i1.", "gamma_c = 0.80 (الجدول 1 البند 4): عنصر جذع مضغوط 2L لجملون ملحوم، lambda >= 60. الفواصل <= 40 i1.", "gamma_c = 0,80 (табл. 1 п. 4): сжатый элемент решётки 2L сварной фермы, lambda >= 60. Прокладки <= 40 i1.");
            map["SP16_GC_ITEM8"]     = T("gamma_c = 0.75 (Table 1 items 7-8): compressed single angle attached by one leg.", "gamma_c = 0.75 (الجدول 1 البندان 7-8): زاوية مفردة مضغوطة موصولة من جناح واحد.", "gamma_c = 0,75 (табл. 1 пп. 7-8): сжатый одиночный уголок, прикреплённый одной полкой.");
            map["SP16_CURVE_A"]      = T("Buckling curve a (hot-rolled pipe or box, AMS.Manufacture=HotRolled).", "منحنى التحنيب a (أنبوب أو صندوق مدرفل على الساخن، AMS.Manufacture=HotRolled).", "Тип кривой устойчивости a (горячекатаная труба или короб, AMS.Manufacture=HotRolled).");
            map["SP16_CURVE_B"]      = T("Buckling curve b (pipe or box not flagged hot-rolled).", "منحنى التحنيب b (أنبوب أو صندوق غير موسوم كمدرفل على الساخن).", "Тип кривой устойчивости b (труба или короб без признака горячекатаного).");
            map["SP16_CURVE_C"]      = T("Buckling curve c (L and 2L).", "منحنى التحنيب c (L و2L).", "Тип кривой устойчивости c (L и 2L).");
            map["SP16_NET_CHECKED"]  = T("Net section at bolt holes checked (7.1.1, gamma_c 1.10 item 6).", "تم التحقق من المقطع الصافي عند ثقوب البراغي (7.1.1، gamma_c 1.10 البند 6).", "Проверено сечение нетто по отверстиям болтов (7.1.1, gamma_c 1,10 п. 6).");
            map["SP16_NET_MISSING"]  = T("Net section not checked: connection holes are not given.", "لم يُتحقق من المقطع الصافي: ثقوب الوصلة غير معطاة.", "Сечение нетто не проверено: отверстия соединения не заданы.");
            map["SP16_NET_WELDED"]   = T("Welded connection: no hole deduction, gross section governs.", "وصلة ملحومة: لا خصم للثقوب، والمقطع الإجمالي هو الحاكم.", "Сварное соединение: ослабления нет, расчёт по сечению брутто.");
            map["SP16_NET_F6"]       = T("Ry > 440 MPa: net section by formula (6), Ru/gamma_u; Table 6 gamma_c1 not verified (1.0 used).", "Ry > 440 MPa: المقطع الصافي بالمعادلة (6)، Ru/gamma_u؛ قيمة gamma_c1 من الجدول 6 غير محققة (استُخدم 1.0).", "Ry > 440 МПа: сечение нетто по формуле (6), Ru/gamma_u; gamma_c1 по табл. 6 не проверен (принято 1,0).");
            // The English texts of this key and SP16_SPACING_UNDEFINED say the status is not OK
            // until checked. The text only reports this and sets no status.
            map["SP16_PHI_E_PENDING"] = T("Not checked, tables pending: N+M stability (9.2.2/9.2.4, phi_e Tables D.2/D.3). Status is not OK until checked.", "لم يُتحقق، الجداول معلقة: استقرار N+M (9.2.2/9.2.4، phi_e الجدولان D.2/D.3). الحالة ليست مقبولة حتى يتم التحقق.", "Не проверено, таблицы ожидаются: устойчивость при N+M (9.2.2/9.2.4, phi_e табл. Д.2/Д.3). Статус не OK до проверки.");
            map["SMALL_M_IGNORED"]   = T("Tiny moment neglected (|M| < 1e-6 N h, numerical noise).", "تم إهمال عزم صغير جداً (|M| < 1e-6 N h).", "Пренебрежимо малый момент (|M| < 1e-6 N h).");
            map["SP16_SPACING_UNDEFINED"] = T("Spacer spacing not defined (AMS.Conn spacing tag): spacer check not run, status is not OK until defined.", "مسافة الفواصل غير محددة (AMS.Conn).", "Шаг прокладок не задан (AMS.Conn).");
            map["SP16_ELASTIC"]      = T("Strength by elastic formulas (8.2.1, 9.1.1); plastic reserve not used.", "المقاومة بالمعادلات المرنة (8.2.1، 9.1.1)؛ لم يُستخدم الاحتياطي اللدن.", "Прочность по упругим формулам (8.2.1, 9.1.1); пластические резервы не учтены.");
            map["SP16_L_GEOMETRIC"]  = T("Angle bending is checked about the geometric axes.", "يُتحقق من انحناء الزاوية حول المحاور الهندسية.", "Изгиб уголка проверен относительно геометрических осей.");
            map["SP16_2L_NO_FT"]     = T("2L: flexural-torsional buckling is not checked.", "2L: لم يُتحقق من التحنيب الالتوائي الانحنائي.", "2L: изгибно-крутильная форма потери устойчивости не проверена.");
            map["SP16_LOCAL_NC"]     = T("Local buckling of walls (7.3) is not checked.", "لم يُتحقق من التحنيب الموضعي للجدران (7.3).", "Местная устойчивость стенок и полок (7.3) не проверена.");
            map["SP16_NO_DEFLECTION"] = T("Deflection is not checked under SP 16 (SP 20 limits).", "لا يُتحقق من الترخيم ضمن SP 16 (حدود SP 20).", "Прогибы по SP 16 не проверяются (пределы SP 20).");
            map["SP16_SHEAR_AVG"]    = T("Shear uses average stress on half the area, Rs = 0.58 Ry.", "يستخدم القص الإجهاد المتوسط على نصف المساحة، Rs = 0.58 Ry.", "Сдвиг по средним напряжениям на половине площади, Rs = 0,58 Ry.");
            // NO_PASS covers a case where no candidate meets the target at all, while NO_LIGHTER
            // covers a case where no lighter candidate passes.
            map["NO_PASS"]   = T("No candidate passes the target ratio.", "لا يجتاز أي مرشح النسبة المطلوبة.", "Ни один кандидат не проходит заданный коэффициент.");
            // The caller gets a new instance each time, so changing it has no effect on later
            // lookups.
            return map;
        }
    }
}
