/*
 * Holds the screen text of the collapse tool, one object per language, and builds the status
 * sentences that put counts and measures into that text. For picks a builder from the language
 * value. Each builder fills every string field through an object initializer, and only the Arabic
 * builder sets the Arabic flag. The sentence methods branch on that flag alone, so the Russian and
 * English objects both get the English sentences from Counts, PointAt, Stands, Local and Global.
 * Measures inside sentences use invariant-culture formatting with two decimals, so the decimal
 * separator never depends on the machine's culture.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// Plain public fields with no constructor logic. An object is only usable once one of the
    /// three builders below has filled it; a bare new UiText() leaves every string null and Arabic
    /// false.
    /// </summary>
    internal sealed class UiText
    {
        public string Title;
        public string Read;
        public string Play;
        public string Stop;
        public string Fit;
        public string Arch;
        public string Roof;
        public string Seed;
        public string Hint;

        /// <summary>
        /// Ready and Empty are whole status messages, not short captions.
        /// </summary>
        public string Ready;
        public string Empty;
        /// <summary>
        /// The ten result captions, which are also handed out as a group through Captions.
        /// </summary>
        public string Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height;

        /// <summary>
        /// Texts of the damage-check mode: control captions first, then the prompts, then the
        /// messages shown when a step of the check cannot complete.
        /// </summary>
        public string ModeFall;
        public string ModeStay;
        public string Check;
        public string Radius;
        public string Live;
        public string Drop;
        public string Ratio;
        public string Sphere;
        public string ClickBuilding;
        public string Checking;
        public string SaveFirst;
        public string ZoneEmpty;
        public string NoGravity;
        public string RestoreFailed;
        public string CheckFailed;
        public string SnapFailed;
        public string SolverZone;

        /// <summary>
        /// Set true only by ArabicText. It is the single switch between the Arabic and English
        /// sentence templates in the methods below.
        /// </summary>
        public bool Arabic;

        /// <summary>
        /// Builds a new array on each call, always in the order Col, Beam, Slab, Wall, ArchVol,
        /// Stair, RoofVol, Solid, Pile, Height. Adding a caption anywhere but the end shifts the
        /// index of every caption after it.
        /// </summary>
        public string[] Captions()
        {
            return new [] { Col, Beam, Slab, Wall, ArchVol, Stair, RoofVol, Solid, Pile, Height };
        }

        /// <summary>
        /// Joins the seven member-group counts of a read and the piece count into one line. read
        /// must not be null, because every count is taken from its fields. The counts are ints, so
        /// plain concatenation gives them no decimal part.
        /// </summary>
        public string Counts(ReadResult read, int chunks)
        {
            // The Arabic line gives the counts in the same order as the English one, with two
            // spaces between groups.
            if (Arabic)
                return "\u0639\u0646\u0627\u0635\u0631: \u0623\u0639\u0645\u062f\u0629 " + read.Columns
                    + "  \u062c\u0648\u0627\u0626\u0632 " + read.Beams
                    + "  \u0628\u0644\u0627\u0637\u0627\u062a " + read.Slabs
                    + "  \u062c\u062f\u0631\u0627\u0646 " + read.Walls
                    + "  \u0639\u0645\u0627\u0631\u0629 " + read.ArchWalls
                    + "  \u0623\u062f\u0631\u0627\u062c " + read.Stairs
                    + "  \u0623\u0633\u0642\u0641 " + read.Roofs + "  قطع " + chunks;
            // Example: columns 4, beams 6, every other group 0 and 12 chunks give "Members:
            // columns 4  beams 6  slabs 0  walls 0  arch 0  stairs 0  roofs 0  pieces 12".
            return "Members: columns " + read.Columns
                + "  beams " + read.Beams
                + "  slabs " + read.Slabs
                + "  walls " + read.Walls
                + "  arch " + read.ArchWalls
                + "  stairs " + read.Stairs
                + "  roofs " + read.Roofs + "  pieces " + chunks;
        }

        /// <summary>
        /// Formats a picked point for the prompt and puts a newline before the instruction to press
        /// Check.
        /// </summary>
        public string PointAt(double x, double y, double z)
        {
            // Invariant culture with two decimals: x = 3, y = -1.5, z = 12.25 give "3.00  -1.50
            // 12.25". A culture that uses a comma for decimals cannot change this output.
            string xyz = x.ToString("0.00", CultureInfo.InvariantCulture) + "  " +
                         y.ToString("0.00", CultureInfo.InvariantCulture) + "  " +
                         z.ToString("0.00", CultureInfo.InvariantCulture);
            if (Arabic)
                return "موضع الضرر: " + xyz + "\nاضغط فحص.";
            return "Damage point: " + xyz + "\nPress Check.";
        }

        /// <summary>
        /// Result text for a structure that stands. ratio and load arrive already formatted and are
        /// inserted unchanged; only drop and limit are formatted here, through M.
        /// </summary>
        public string Stands(int frames, int shells, double drop, double limit,
                             string ratio, string load, int rounds, int loaded)
        {
            if (Arabic)
                return "يقف. العناصر الساقطة بقيت فوق ما يحملها، والباقي يسند وزنها. حُذف "
                    + frames + " إطار و" + shells + " قشرية. " + BearingText(rounds, loaded)
                    + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio
                    + ".\nالحمولة: " + load;
            // Each fragment ends in a space or a newline, so the pieces run straight on. The
            // bearing sentence sits between the removal counts and the drop figures.
            return "Stands. Fallen pieces stay on what carries them, and the rest supports their weight. Removed "
                + frames + " frames and " + shells + " shells. "
                + BearingText(rounds, loaded)
                + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Result text for a local collapse. It is the only template that also reports how many
        /// frames and shells passed the limit, through failed and failedShells.
        /// </summary>
        public string Local(int frames, int shells, int failed, int failedShells,
                            double drop, double limit, string ratio, string load,
                            int rounds, int loaded)
        {
            if (Arabic)
                return "ينهار موضعياً. وزن السقوط أسقط عناصر أخرى، والركام بقي فوق ما يحمله. حُذف "
                    + frames + " إطار و" + shells + " قشرية، وتجاوز " + failed + " إطاراً و"
                    + failedShells + " قشرية الحد. " + BearingText(rounds, loaded)
                    + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio
                    + ".\nالحمولة: " + load;
            // Example: frames 3, shells 1, failed 2, failedShells 0, rounds 4, loaded 5, drop
            // 0.0123 and limit 0.04 give "Removed 3 frames and 1 shells; 2 frames and 0 shells
            // passed the limit. 4 rounds; the weight is on 5 members. Drop 0.01 m, limit 0.04 m."
            // followed by the ratio and the load.
            return "Local collapse. The fallen weight brought more members down, and the rubble stays on what carries it. Removed "
                + frames + " frames and " + shells + " shells; "
                + failed + " frames and " + failedShells + " shells passed the limit. "
                + BearingText(rounds, loaded)
                + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Result text for a global collapse. It takes the same arguments and uses the same layout
        /// as Stands, with a different opening sentence.
        /// </summary>
        public string Global(int frames, int shells, double drop, double limit,
                             string ratio, string load, int rounds, int loaded)
        {
            if (Arabic)
                return "ينهار. ما فوق الضرر يسقط ويبقى فوق ما يحمله. حُذف "
                    + frames + " إطار و" + shells + " قشرية. "
                    + BearingText(rounds, loaded)
                    + "الهبوط " + M(drop) + " م والحد " + M(limit) + " م. نسبة القوة " + ratio
                    + ".\nالحمولة: " + load;
            return "Collapses. What is above the damage falls and stays on what carries it. Removed "
                + frames + " frames and " + shells + " shells. "
                + BearingText(rounds, loaded)
                + "Drop " + M(drop) + " m, limit " + M(limit) + " m. Force ratio " + ratio + ".\nLoad: " + load;
        }

        /// <summary>
        /// Ends with a space so the drop sentence can follow directly. A loaded value of zero or
        /// less reports that the weight reaches the ground: rounds 2 and loaded 0 give "2 rounds;
        /// the weight reaches the ground. ".
        /// </summary>
        private string BearingText(int rounds, int loaded)
        {
            if (Arabic)
                return rounds + " جولات، والوزن " + (loaded > 0
                    ? "على " + loaded + " عنصر. "
                    : "وصل إلى الأرض. ");
            return rounds + " rounds; the weight " + (loaded > 0
                ? "is on " + loaded + " members. "
                : "reaches the ground. ");
        }

        /// <summary>
        /// Two decimals in invariant culture, rounded by the standard format rules, so 0.456 gives
        /// "0.46".
        /// </summary>
        private static string M(double v)
        {
            return v.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only Russian and English are matched; every other language value falls through to the
        /// Arabic texts. Each call builds a new object, so changing a field of one result has no
        /// effect on later calls.
        /// </summary>
        public static UiText For(AmsLanguage language)
        {
            if (language == AmsLanguage.Russian) return Russian();
            if (language == AmsLanguage.English) return English();
            return ArabicText();
        }

        private static UiText ArabicText()
        {
            // Every field is assigned here, including Arabic = true. The Hint text is split into
            // three lines with \n.
            return new UiText
            {
                Arabic = true,
                Title = "محاكاة انهيار المبنى",
                Read = "قراءة الموديل",
                Play = "تشغيل",
                Stop = "إيقاف",
                ModeFall = "انهيار كامل",
                ModeStay = "فحص البقاء",
                Check = "فحص",
                Radius = "نصف القطر (م)",
                Live = "معامل الحي",
                Drop = "حد الهبوط L/",
                Ratio = "حد القوة",
                Sphere = "عرض كرة التأثير",
                ClickBuilding = "انقر على المبنى لتحديد موضع الضرر، ثم اضغط فحص.",
                Checking = "يُنقل وزن كل عنصر ساقط إلى ما تحته، ثم يُعاد التحليل على نسخة من الموديل.",
                SaveFirst = "احفظ المشروع أولاً. الفحص يحتاج ملفاً محفوظاً ولا يغيّره.",
                ZoneEmpty = "لا توجد عناصر إنشائية داخل نصف القطر.",
                NoGravity = "لا توجد حالة حمل ميت أو حي لقراءة النتيجة.",
                RestoreFailed = "تعذر إرجاع الموديل. لا تحفظ الملف، وأعد فتح المشروع.",
                CheckFailed = "تعذر إكمال الفحص.",
                SnapFailed = "تعذر أخذ نسخة للرجوع. الموديل لم يُحذف.",
                SolverZone = "التحليل لم يُنتج شكلاً مستقراً. تسقط منطقة الضرر فقط، وباقي المبنى يبقى.",
                Fit = "ملاءمة الكاميرا",
                Arch = "جدران العمارة",
                Roof = "الأسقف",
                Seed = "تنويع الشكل",
                Ready = "المبنى كامل. اضغط تشغيل لبدء الانهيار.",
                Empty = "لا توجد عناصر في الموديل. ارسم جوائز أو أعمدة أو بلاطات ثم أعد القراءة.",
                Col = "أعمدة",
                Beam = "جوائز",
                Slab = "بلاطات",
                Wall = "جدران إنشائية",
                ArchVol = "جدران عمارة",
                Stair = "أدراج",
                RoofVol = "أسقف",
                Solid = "حجم المادة",
                Pile = "حجم الكومة",
                Height = "ارتفاع الكومة",
                Hint = "الزر الأوسط: تحريك. الأوسط مع Shift: تدوير. العجلة: تقريب.\n"
                     + "حجم الكومة هو حجم التلة تحت سطح الركام وفيه الفراغات.\n"
                     + "إذا رُسم الجدار مرتين (إنشائي وعمارة) ألغِ جدران العمارة."
            };
        }

        private static UiText English()
        {
            // Arabic keeps its default of false, which selects the English sentence templates.
            return new UiText
            {
                Title = "Building collapse",
                Read = "Read model",
                Play = "Play",
                Stop = "Stop",
                ModeFall = "Full collapse",
                ModeStay = "Stability check",
                Check = "Check",
                Radius = "Radius (m)",
                Live = "Live factor",
                Drop = "Drop limit L/",
                Ratio = "Force limit",
                Sphere = "Show influence sphere",
                ClickBuilding = "Click the building to place the damage, then press Check.",
                Checking = "Fallen weight is placed on the members below, then a copy of the model is analysed again.",
                SaveFirst = "Save the project first. The check needs a saved file and does not change it.",
                ZoneEmpty = "No structural members lie inside the radius.",
                NoGravity = "No dead or live case is available to read.",
                RestoreFailed = "The model could not be restored. Do not save. Reopen the project.",
                CheckFailed = "The check could not finish.",
                SnapFailed = "A rollback copy could not be taken. The model was not changed.",
                SolverZone = "The analysis produced no stable shape. Only the damaged zone falls; the rest of the building stays.",
                Fit = "Fit camera",
                Arch = "Architectural walls",
                Roof = "Roofs",
                Seed = "Variation",
                Ready = "The building is intact. Press Play to start the collapse.",
                Empty = "The model has no members. Draw beams, columns or slabs, then read again.",
                Col = "Columns",
                Beam = "Beams",
                Slab = "Slabs",
                Wall = "Structural walls",
                ArchVol = "Arch. walls",
                Stair = "Stairs",
                RoofVol = "Roofs",
                Solid = "Solid volume",
                Pile = "Pile volume",
                Height = "Pile height",
                Hint = "Middle drag: pan. Middle+Shift: orbit. Wheel: zoom.\n"
                     + "Pile volume is the mound under the rubble surface, voids included.\n"
                     + "Turn architectural walls off when the same wall is also a structural wall."
            };
        }

        private static UiText Russian()
        {
            // Arabic stays false here as well. The sentence methods therefore return English text
            // for this object, and only the fixed captions and messages come from this builder.
            return new UiText
            {
                Title = "Обрушение здания",
                Read = "Прочитать модель",
                Play = "Пуск",
                Stop = "Стоп",
                ModeFall = "Полное обрушение",
                ModeStay = "Проверка устойчивости",
                Check = "Проверка",
                Radius = "Радиус (м)",
                Live = "Доля полезной",
                Drop = "Предел L/",
                Ratio = "Предел усилий",
                Sphere = "Показать сферу воздействия",
                ClickBuilding = "Щёлкните по зданию, затем нажмите Проверка.",
                Checking = "Вес упавшего переносится на то, что снизу, затем считается копия модели.",
                SaveFirst = "Сначала сохраните проект. Проверка не изменяет файл.",
                ZoneEmpty = "В радиусе нет конструктивных элементов.",
                NoGravity = "Нет загружения постоянной или полезной нагрузки.",
                RestoreFailed = "Модель не восстановлена. Не сохраняйте файл, откройте проект снова.",
                CheckFailed = "Проверка не завершилась.",
                SnapFailed = "Не удалось снять копию для отката. Модель не изменялась.",
                SolverZone = "Анализ не дал устойчивой формы. Падает только зона удара, остальное здание остаётся.",
                Fit = "Камера",
                Arch = "Архитектурные стены",
                Roof = "Кровли",
                Seed = "Вариант",
                Ready = "Здание целое. Нажмите Пуск, чтобы начать обрушение.",
                Empty = "В модели нет элементов. Нарисуйте балки, колонны или плиты и прочитайте снова.",
                Col = "Колонны",
                Beam = "Балки",
                Slab = "Плиты",
                Wall = "Стены",
                ArchVol = "Арх. стены",
                Stair = "Лестницы",
                RoofVol = "Кровли",
                Solid = "Объём материала",
                Pile = "Объём завала",
                Height = "Высота завала",
                Hint = "Средняя кнопка: сдвиг. Средняя+Shift: обзор. Колёсико: масштаб.\n"
                     + "Объём завала включает пустоты под поверхностью.\n"
                     + "Отключите архитектурные стены, если стена уже задана как конструктивная."
            };
        }
    }
}
