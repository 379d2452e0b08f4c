/*
 * Holds every interface caption and message in one of three languages and builds result messages
 * from numbers the caller passes in. For picks an instance by host language and fills it with
 * captions. The message methods choose between an Arabic and an English sentence through the
 * Arabic flag alone. An instance built for Russian therefore has Russian captions but English
 * count, point, result and impact messages. Decimal values are printed with the invariant culture
 * and two decimals, so the separator is a dot in every language.
 */
using System.Globalization;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim {
    // Interface strings switch with the host language: English, Russian, Arabic.
    internal sealed class UiText {
        /// <summary>
        /// Each of the three factories sets every string field here, so a new field must be added
        /// to all three or it stays null for that language.
        /// </summary>
        public string Title, Read, Play, Stop, Fit, Arch, Roof, Seed, Hint, Ready, Empty;
        public string Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height;
        public string ModeFall, ModeStay, Check, Radius, Live, Drop, Ratio, Sphere;
        public string ClickBuilding, Checking, SaveFirst, ZoneEmpty, NoGravity;
        public string RestoreFailed, CheckFailed, SnapFailed, SolverZone;
        /// <summary>
        /// True only for the instance ArabicText builds; it decides which sentence each message
        /// method returns.
        /// </summary>
        public bool Arabic;

        /// <summary>
        /// Ten captions in a fixed order, from columns to pile height. A new array is built on each
        /// call, so changing it does not alter the fields.
        /// </summary>
        public string[] Captions() {
            return new[] { Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height };
        }

        /// <summary>
        /// Joins the seven member counts from read and the piece count into one line, in the same
        /// order in both languages.
        /// </summary>
        public string Counts(ReadResult read, int chunks) {
            if (Arabic) return "عناصر: أعمدة " + read.Columns + "  جوائز " + read.Beams + "  بلاطات " + read.Slabs + "  جدران " + read.Walls + "  عمارة " + read.ArchWalls + "  أدراج " + read.Stairs + "  أسقف " + read.Roofs + "  قطع " + chunks;
            return "Members: columns " + read.Columns + "  beams " + read.Beams + "  slabs " + read.Slabs + "  walls " + read.Walls + "  arch " + read.ArchWalls + "  stairs " + read.Stairs + "  roofs " + read.Roofs + "  pieces " + chunks;
        }

        public string PointAt(double x, double y, double z) {
            // Each coordinate gets two decimals and the three are separated by two spaces, e.g.
            // 12.3456, 4 and -1.5 give "12.35  4.00  -1.50".
            string xyz = x.ToString("0.00", CultureInfo.InvariantCulture) + "  " + y.ToString("0.00", CultureInfo.InvariantCulture) + "  " + z.ToString("0.00", CultureInfo.InvariantCulture);
            // Both versions end on a second line asking the user to press Check.
            if (Arabic) return "موضع الضرر: " + xyz + "\nاضغط فحص.";
            return "Damage point: " + xyz + "\nPress Check.";
        }

        /// <summary>
        /// Reports removed frame and shell counts, the bearing text, the drop against its limit in
        /// metres, then ratio and load exactly as given, with the load on its own line.
        /// </summary>
        public string Stands(int frames, int shells, double drop, double limit, string ratio, string load, int rounds, int loaded) {
            if (Arabic) return "يقف. العناصر الساقطة بقيت فوق ما يحملها، والباقي يسند وزنها. حُذف " + frames + " إطار و" + shells + " قشرية. " + BearingText(rounds, loaded) + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Stands. Fallen pieces stay on what carries them, and the rest supports their weight. Removed " + frames + " frames and " + shells + " shells. " + BearingText(rounds, loaded) + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Takes the same values as Stands plus the counts of frames and shells that passed the
        /// limit.
        /// </summary>
        public string Local(int frames, int shells, int failed, int failedShells, double drop, double limit, string ratio, string load, int rounds, int loaded) {
            if (Arabic) return "ينهار موضعياً. وزن السقوط أسقط عناصر أخرى، والركام بقي فوق ما يحمله. حُذف " + frames + " إطار و" + shells + " قشرية، وتجاوز " + failed + " إطاراً و" + failedShells + " قشرية الحد. " + BearingText(rounds, loaded) + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Local collapse. The fallen weight brought more members down, and the rubble stays on what carries it. Removed " + frames + " frames and " + shells + " shells; " + failed + " frames and " + failedShells + " shells passed the limit. " + BearingText(rounds, loaded) + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Takes the same arguments as Stands; only the opening sentence differs.
        /// </summary>
        public string Global(int frames, int shells, double drop, double limit, string ratio, string load, int rounds, int loaded) {
            if (Arabic) return "ينهار. ما فوق الضرر يسقط ويبقى فوق ما يحمله. حُذف " + frames + " إطار و" + shells + " قشرية. " + BearingText(rounds, loaded) + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Collapses. What is above the damage falls and stays on what carries it. Removed " + frames + " frames and " + shells + " shells. " + BearingText(rounds, loaded) + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// The factor is printed with two decimals, e.g. 1.5 gives "1.50".
        /// </summary>
        public string Impact(double factor) {
            string f = factor.ToString("0.00", CultureInfo.InvariantCulture);
            if (Arabic) return "معامل صدم الحطام " + f + "، من طاقة السقوط على هبوط المسند.";
            return "Debris impact factor " + f + ", from the fall energy and the support deflection.";
        }

        /// <summary>
        /// Ends with a space so the next sentence can follow directly. For example 3 rounds and 5
        /// loaded give "3 rounds; the weight is on 5 members. ".
        /// </summary>
        string BearingText(int rounds, int loaded) {
            // Any loaded of zero or below, negatives included, gives the wording for weight
            // reaching the ground.
            if (Arabic) return rounds + " جولات، " + (loaded <= 0 ? "والوزن وصل إلى الأرض. " : "والوزن على " + loaded + " عنصر. ");
            return rounds + " rounds; " + (loaded <= 0 ? "the weight reaches the ground. " : "the weight is on " + loaded + " members. ");
        }

        /// <summary>
        /// Two decimals in the invariant culture, e.g. 0.1 gives "0.10".
        /// </summary>
        static string M(double v) {
            return v.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Russian and English are matched explicitly; every other value gets the Arabic set.
        /// </summary>
        public static UiText For(AmsLanguage language) {
            if (language == AmsLanguage.Russian) return Russian();
            if (language == AmsLanguage.English) return English();
            return ArabicText();
        }

        /// <summary>
        /// The only factory that sets Arabic to true, so only its instance gets the Arabic message
        /// sentences.
        /// </summary>
        static UiText ArabicText() {
            // Hint holds three lines separated by newline characters, and the same holds in the
            // other two sets.
            return new UiText {
                Arabic = true,
                Title = "محاكاة انهيار المبنى", Read = "قراءة الموديل", Play = "تشغيل", Stop = "إيقاف",
                ModeFall = "انهيار كامل", ModeStay = "فحص البقاء", Check = "فحص", Radius = "نصف القطر (م)",
                Live = "معامل الحي", Drop = "حد الهبوط L/", Ratio = "حد القوة", Sphere = "عرض كرة التأثير",
                ClickBuilding = "انقر على المبنى لتحديد موضع الضرر، ثم اضغط فحص.",
                Checking = "مسار بديل على نسخة من الموديل: وزن السقوط يُضرب بمعامل الصدم، ثم تستقر القطع بالتلامس.",
                SaveFirst = "احفظ المشروع أولاً. الفحص يحتاج ملفاً محفوظاً ولا يغيّره.",
                ZoneEmpty = "لا توجد عناصر إنشائية داخل نصف القطر.",
                NoGravity = "لا توجد حالة حمل ميت أو حي لقراءة النتيجة.",
                RestoreFailed = "تعذر إرجاع الموديل. لا تحفظ الملف، وأعد فتح المشروع.",
                CheckFailed = "تعذر إكمال الفحص.",
                SnapFailed = "تعذر أخذ نسخة للرجوع. الموديل لم يُحذف.",
                SolverZone = "التحليل لم يُنتج شكلاً مستقراً. تسقط منطقة الضرر فقط، وباقي المبنى يبقى.",
                Fit = "ملاءمة الكاميرا", Arch = "جدران العمارة", Roof = "الأسقف", Seed = "تنويع الشكل",
                Ready = "المبنى كامل. اضغط تشغيل لبدء الانهيار.", Empty = "لا توجد عناصر في الموديل. ارسم جوائز أو أعمدة أو بلاطات ثم أعد القراءة.",
                Col = "أعمدة", Beam = "جوائز", Slab = "بلاطات", Wall = "جدران إنشائية", ArchVol = "جدران عمارة",
                Stair = "أدراج", RoofVol = "أسقف", Solid = "حجم المادة", Pile = "حجم الكومة", Height = "ارتفاع الكومة",
                Hint = "الزر الأوسط: تحريك. الأوسط مع Shift: تدوير. العجلة: تقريب.\nحجم الكومة هو حجم التلة تحت سطح الركام وفيه الفراغات.\nإذا رُسم الجدار مرتين (إنشائي وعمارة) ألغِ جدران العمارة.",
            };
        }

        /// <summary>
        /// Leaves Arabic false, so the message methods return their English sentences.
        /// </summary>
        static UiText English() {
            // Sets the same fields as the Arabic set, in English.
            return new UiText {
                Title = "Building collapse", Read = "Read model", Play = "Play", Stop = "Stop",
                ModeFall = "Full collapse", ModeStay = "Stability check", Check = "Check", Radius = "Radius (m)",
                Live = "Live factor", Drop = "Drop limit L/", Ratio = "Force limit", Sphere = "Show influence sphere",
                ClickBuilding = "Click the building to place the damage, then press Check.",
                Checking = "Alternate path on a copy: debris weight is scaled by the impact factor, then the pieces settle by contact.",
                SaveFirst = "Save the project first. The check needs a saved file and does not change it.",
                ZoneEmpty = "No structural members lie inside the radius.",
                NoGravity = "No dead or live case is available to read.",
                RestoreFailed = "The model could not be restored. Do not save. Reopen the project.",
                CheckFailed = "The check could not finish.",
                SnapFailed = "A rollback copy could not be taken. The model was not changed.",
                SolverZone = "The analysis produced no stable shape. Only the damaged zone falls; the rest of the building stays.",
                Fit = "Fit camera", Arch = "Architectural walls", Roof = "Roofs", Seed = "Variation",
                Ready = "The building is intact. Press Play to start the collapse.", Empty = "The model has no members. Draw beams, columns or slabs, then read again.",
                Col = "Columns", Beam = "Beams", Slab = "Slabs", Wall = "Structural walls", ArchVol = "Arch. walls",
                Stair = "Stairs", RoofVol = "Roofs", Solid = "Solid volume", Pile = "Pile volume", Height = "Pile height",
                Hint = "Middle drag: pan. Middle+Shift: orbit. Wheel: zoom.\nPile volume is the mound under the rubble surface, voids included.\nTurn architectural walls off when the same wall is also a structural wall.",
            };
        }

        /// <summary>
        /// Leaves Arabic false, so only the fields set here are Russian and the message methods
        /// still return English.
        /// </summary>
        static UiText Russian() {
            // Sets the same fields as the other two sets, in Russian.
            return new UiText {
                Title = "Обрушение здания", Read = "Прочитать модель", Play = "Пуск", Stop = "Стоп",
                ModeFall = "Полное обрушение", ModeStay = "Проверка устойчивости", Check = "Проверка", Radius = "Радиус (м)",
                Live = "Доля полезной", Drop = "Предел L/", Ratio = "Предел усилий", Sphere = "Показать сферу воздействия",
                ClickBuilding = "Щёлкните по зданию, затем нажмите Проверка.",
                Checking = "Вес упавшего переносится на то, что снизу, затем считается копия модели.",
                SaveFirst = "Сначала сохраните проект. Проверка не изменяет файл.",
                ZoneEmpty = "В радиусе нет конструктивных элементов.",
                NoGravity = "Нет загружения постоянной или полезной нагрузки.",
                RestoreFailed = "Модель не восстановлена. Не сохраняйте файл, откройте проект снова.",
                CheckFailed = "Проверка не завершилась.",
                SnapFailed = "Не удалось снять копию для отката. Модель не изменялась.",
                SolverZone = "Анализ не дал устойчивой формы. Падает только зона удара, остальное здание остаётся.",
                Fit = "Камера", Arch = "Архитектурные стены", Roof = "Кровли", Seed = "Вариант",
                Ready = "Здание целое. Нажмите Пуск, чтобы начать обрушение.", Empty = "В модели нет элементов. Нарисуйте балки, колонны или плиты и прочитайте снова.",
                Col = "Колонны", Beam = "Балки", Slab = "Плиты", Wall = "Стены", ArchVol = "Арх. стены",
                Stair = "Лестницы", RoofVol = "Кровли", Solid = "Объём материала", Pile = "Объём завала", Height = "Высота завала",
                Hint = "Средняя кнопка: сдвиг. Средняя+Shift: обзор. Колёсико: масштаб.\nОбъём завала включает пустоты под поверхностью.\nОтключите архитектурные стены, если стена уже задана как конструктивная.",
            };
        }
    }
}
