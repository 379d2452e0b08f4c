/*
 * Holds one language's add-in labels and messages as public string fields, filled by one private
 * factory per language and picked through For. The message builders splice counts and measurements
 * into fixed sentences, taking the Arabic wording when the Arabic flag is set and the English
 * wording otherwise. Coordinates and distances go through invariant-culture formatting with two
 * decimals, so a machine whose culture writes a decimal comma still prints a point. Captions hands
 * back the ten summary labels in one fixed order.
 */
using System.Globalization;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>Arabic (default), English, Russian. Numbers always western digits.</summary>
    internal sealed class UiText
    {
        /// <summary>
        /// Button, toggle and field labels; they get values only from the object initializers in
        /// the three factories.
        /// </summary>
        public string Title, Read, Play, Stop, Fit, Arch, Roof, Seed, Hint;
        public string Ready, Empty;
        /// <summary>
        /// Summary labels, returned by Captions in the same order as declared here.
        /// </summary>
        public string Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height;
        public string ModeFall, ModeStay, Check, Radius, Live, Drop, Ratio, Sphere;
        /// <summary>
        /// Status and error texts for the stability check; each of the three factories sets all
        /// nine.
        /// </summary>
        public string ClickBuilding, Checking, SaveFirst, ZoneEmpty, NoGravity, RestoreFailed, CheckFailed, SnapFailed, SolverZone;
        /// <summary>
        /// Only ArabicText sets this; English and Russian leave it false, so the builders below
        /// give English sentences for both.
        /// </summary>
        public bool Arabic;

        public string[] Captions()
        {
            // Builds a new array on each call, so callers cannot change the fields through it;
            // index 0 holds the column label and index 9 the pile height label.
            return new string[] { Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height };
        }

        public string Counts(ReadResult read, int chunks)
        {
            // Member counts come from the ReadResult totals, with Frames left out, while chunks is
            // the separately supplied piece count; two spaces separate each group.
            if (Arabic)
                return "عناصر: أعمدة " + read.Columns + "  جوائز " + read.Beams + "  بلاطات " + read.Slabs
                    + "  جدران " + read.Walls + "  عمارة " + read.ArchWalls + "  أدراج " + read.Stairs + "  أسقف " + read.Roofs + "  قطع " + chunks;
            return "Members: columns " + read.Columns + "  beams " + read.Beams + "  slabs " + read.Slabs
                + "  walls " + read.Walls + "  arch " + read.ArchWalls + "  stairs " + read.Stairs + "  roofs " + read.Roofs + "  pieces " + chunks;
        }

        public string PointAt(double x, double y, double z)
        {
            // Two decimals in invariant culture: x = 1.234 prints as 1.23 on any machine; the
            // three values are joined by two spaces.
            string p = x.ToString("0.00", CultureInfo.InvariantCulture) + "  "
                     + y.ToString("0.00", CultureInfo.InvariantCulture) + "  "
                     + z.ToString("0.00", CultureInfo.InvariantCulture);
            // The newline puts the request to press Check on a line of its own.
            if (Arabic) return "موضع الضرر: " + p + "\nاضغط فحص.";
            return "Damage point: " + p + "\nPress Check.";
        }

        public string Stands(int frames, int shells, double drop, double limit, string ratio, string load)
        {
            // ratio and load arrive as finished strings and go in unchanged; only drop and limit
            // pass through M, and the load text follows on a new line.
            if (Arabic)
                return "يقف. حُذف " + frames + " إطار و" + shells + " قشرية، والباقي يحمل الحمل. الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Stands. Removed " + frames + " frames and " + shells + " shells; the rest carries the load. Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        public string Local(int frames, int shells, int failed, double drop, double limit, string ratio, string load)
        {
            // Same layout as Stands, with the count of frames that passed the limit added after
            // the removed members.
            if (Arabic)
                return "ينهار موضعياً. حُذف " + frames + " إطار و" + shells + " قشرية، وتجاوز " + failed + " إطاراً الحد. الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Local collapse. Removed " + frames + " frames and " + shells + " shells; " + failed + " frames passed the limit. Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        public string Global(int frames, int shells, double drop, double limit, string ratio, string load)
        {
            // Carries no failed count; its wording says everything above the damage falls.
            if (Arabic)
                return "ينهار. ما فوق الضرر يسقط. حُذف " + frames + " إطار و" + shells + " قشرية. الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio + ".\nالحمولة: " + load;
            return "Collapses. Everything above the damage falls. Removed " + frames + " frames and " + shells + " shells. Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Shared two-decimal invariant formatter used by the result messages: 12.5 becomes 12.50
        /// and 0.004 becomes 0.00.
        /// </summary>
        private static string M(double v) { return v.ToString("0.00", CultureInfo.InvariantCulture); }

        public static UiText For(MIBEZO.AmsLanguage language)
        {
            // Russian and English are matched by name; every other language value falls through to
            // Arabic.
            if (language == MIBEZO.AmsLanguage.Russian) return Russian();
            if (language == MIBEZO.AmsLanguage.English) return English();
            return ArabicText();
        }

        private static UiText ArabicText()
        {
            // The only factory that sets Arabic, which switches every message builder to its
            // Arabic sentence.
            return new UiText
            {
                Arabic = true,
                Title = "محاكاة انهيار المبنى",
                Read = "قراءة الموديل", Play = "تشغيل", Stop = "إيقاف", Fit = "ملاءمة الكاميرا",
                Arch = "جدران العمارة", Roof = "الأسقف", Seed = "تنويع الشكل",
                Ready = "المبنى كامل. اضغط تشغيل لبدء الانهيار.",
                Empty = "لا توجد عناصر في الموديل. ارسم جوائز أو أعمدة أو بلاطات ثم أعد القراءة.",
                Col = "أعمدة", Beam = "جوائز", Slab = "بلاطات", Wall = "جدران إنشائية",
                ArchVol = "جدران عمارة", Stair = "أدراج", RoofVol = "أسقف", Solid = "حجم المادة",
                Pile = "حجم الكومة", Height = "ارتفاع الكومة",
                ModeFall = "انهيار كامل", ModeStay = "فحص البقاء",
                Check = "فحص", Radius = "نصف القطر (م)", Live = "معامل الحي",
                Drop = "حد الهبوط L/", Ratio = "حد القوة", Sphere = "عرض كرة التأثير",
                ClickBuilding = "انقر على المبنى لتحديد موضع الضرر، ثم اضغط فحص.",
                Checking = "يجري التحليل على نسخة من الموديل. الملف المفتوح لا يُستبدل.",
                SaveFirst = "احفظ المشروع أولاً. الفحص يحتاج ملفاً محفوظاً ولا يغيّره.",
                ZoneEmpty = "لا توجد عناصر إنشائية داخل نصف القطر.",
                NoGravity = "لا توجد حالة حمل ميت أو حي لقراءة النتيجة.",
                RestoreFailed = "تعذر إرجاع الموديل. لا تحفظ الملف، وأعد فتح المشروع.",
                CheckFailed = "تعذر إكمال الفحص.",
                SnapFailed = "تعذر أخذ نسخة للرجوع. الموديل لم يُحذف.",
                SolverZone = "التحليل لم يُنتج شكلاً مستقراً. تسقط منطقة الضرر فقط، وباقي المبنى يبقى.",
                Hint = "الزر الأوسط: تحريك. الأوسط مع Shift: تدوير. العجلة: تقريب.\n"
                     + "حجم الكومة هو حجم التلة تحت سطح الركام وفيه الفراغات.\n"
                     + "إذا رُسم الجدار مرتين (إنشائي وعمارة) ألغِ جدران العمارة."
            };
        }

        /// <summary>
        /// Hint holds three lines joined by newlines: the mouse controls, what pile volume
        /// includes, and when to turn architectural walls off.
        /// </summary>
        private static UiText English()
        {
            // Arabic stays false, so the message builders take their English branch.
            return new UiText
            {
                Title = "Building collapse",
                Read = "Read model", Play = "Play", Stop = "Stop", Fit = "Fit camera",
                Arch = "Architectural walls", Roof = "Roofs", Seed = "Variation",
                Ready = "The building is intact. Press Play to start the collapse.",
                Empty = "The model has no members. Draw beams, columns or slabs, then read again.",
                Col = "Columns", Beam = "Beams", Slab = "Slabs", Wall = "Structural walls",
                ArchVol = "Arch. walls", Stair = "Stairs", RoofVol = "Roofs", Solid = "Solid volume",
                Pile = "Pile volume", Height = "Pile height",
                ModeFall = "Full collapse", ModeStay = "Stability check",
                Check = "Check", Radius = "Radius (m)", Live = "Live factor",
                Drop = "Drop limit L/", Ratio = "Force limit", Sphere = "Show influence sphere",
                ClickBuilding = "Click the building to place the damage, then press Check.",
                Checking = "Analysing a copy of the model. The open file is not replaced.",
                SaveFirst = "Save the project first. The check needs a saved file and does not change it.",
                ZoneEmpty = "No structural members lie inside the radius.",
                NoGravity = "No dead or live case is available to read.",
                RestoreFailed = "The model could not be restored. Do not save. Reopen the project.",
                CheckFailed = "The check could not finish.",
                SnapFailed = "A rollback copy could not be taken. The model was not changed.",
                SolverZone = "The analysis produced no stable shape. Only the damaged zone falls; the rest of the building stays.",
                Hint = "Middle drag: pan. Middle+Shift: orbit. Wheel: zoom.\n"
                     + "Pile volume is the mound under the rubble surface, voids included.\n"
                     + "Turn architectural walls off when the same wall is also a structural wall."
            };
        }

        private static UiText Russian()
        {
            // Labels and fixed texts are Russian, but with Arabic left false the message builders
            // still return their English sentences.
            return new UiText
            {
                Title = "Обрушение здания",
                Read = "Прочитать модель", Play = "Пуск", Stop = "Стоп", Fit = "Камера",
                Arch = "Архитектурные стены", Roof = "Кровли", Seed = "Вариант",
                Ready = "Здание целое. Нажмите Пуск, чтобы начать обрушение.",
                Empty = "В модели нет элементов. Нарисуйте балки, колонны или плиты и прочитайте снова.",
                Col = "Колонны", Beam = "Балки", Slab = "Плиты", Wall = "Стены",
                ArchVol = "Арх. стены", Stair = "Лестницы", RoofVol = "Кровли", Solid = "Объём материала",
                Pile = "Объём завала", Height = "Высота завала",
                ModeFall = "Полное обрушение", ModeStay = "Проверка устойчивости",
                Check = "Проверка", Radius = "Радиус (м)", Live = "Доля полезной",
                Drop = "Предел L/", Ratio = "Предел усилий", Sphere = "Показать сферу воздействия",
                ClickBuilding = "Щёлкните по зданию, затем нажмите Проверка.",
                Checking = "Считается копия модели. Открытый файл не заменяется.",
                SaveFirst = "Сначала сохраните проект. Проверка не изменяет файл.",
                ZoneEmpty = "В радиусе нет конструктивных элементов.",
                NoGravity = "Нет загружения постоянной или полезной нагрузки.",
                RestoreFailed = "Модель не восстановлена. Не сохраняйте файл, откройте проект снова.",
                CheckFailed = "Проверка не завершилась.",
                SnapFailed = "Не удалось снять копию для отката. Модель не изменялась.",
                SolverZone = "Анализ не дал устойчивой формы. Падает только зона удара, остальное здание остаётся.",
                Hint = "Средняя кнопка: сдвиг. Средняя+Shift: обзор. Колёсико: масштаб.\n"
                     + "Объём завала включает пустоты под поверхностью.\n"
                     + "Отключите архитектурные стены, если стена уже задана как конструктивная."
            };
        }
    }
}
