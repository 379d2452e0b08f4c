/*
 * Returns one of three translated strings chosen by the global language number, and wraps
 * MessageBox so message bodies and captions follow that choice. The named properties give shared
 * wording for buttons, captions and common errors. The Msg, Ask and Show helpers build dialogs
 * from those strings or from caller-supplied triples. Every lookup reads the language value at
 * call time.
 */
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// UI string helper (prefer this over ad-hoc ternaries in new/edited code).
    /// T order is English, Arabic, Russian — matches Myglobals TheLanguage (0 EN, 1 AR, 2 RU).
    /// </summary>
    public static class UiLang
    {
        /// <summary>
        /// Any value other than 1 or 2 falls back to English; for example, 0, 3 or -1 all return
        /// en.
        /// </summary>
        public static string T(string en, string ar, string ru)
        {
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }

        /// <summary>
        /// These are expression-bodied properties, so each read calls T again. Caching them in
        /// static fields would freeze the language at the first access.
        /// </summary>
        public static string Ok => T("OK", "موافق", "ОК");
        public static string Cancel => T("Cancel", "إلغاء", "Отмена");
        public static string Close => T("Close", "إغلاق", "Закрыть");
        public static string Apply => T("Apply", "تطبيق", "Применить");

        public static string Error => T("Error", "خطأ", "Ошибка");
        public static string Warning => T("Warning", "تحذير", "Предупреждение");
        public static string Information => T("Information", "معلومة", "Информация");
        public static string Yes => T("Yes", "نعم", "Да");
        public static string No => T("No", "لا", "Нет");

        /// <summary>
        /// Messages reused by the helpers below: SaveChanges by AskSaveChanges, GenericError by
        /// ShowError and FileNotExists by ShowFileNotExists.
        /// </summary>
        public static string FileNotExists => T("File not exists!", "الملف غير موجود!", "Файл не существует!");
        public static string SaveChanges => T("Do you want to save changes?", "هل تريد حفظ التغييرات؟", "Вы хотите сохранить изменения?");
        public static string SaveFailed => T("Failed to save changes!", "فشل في حفظ التغييرات!", "Не удалось сохранить изменения!");
        public static string GenericError => T("ERROR!", "خطأ!", "ОШИБКА!");
        public static string DuplicateNames => T("Duplicate names", "أسماء مكررة", "Повторяющиеся имена");
        public static string DuplicateValues => T("Duplicate values", "قيم مكررة", "Повторяющиеся значения");
        public static string EmptyValues => T("Empty Values", "قيم فارغة", "Пустые значения");
        public static string ErrorInFile => T("Error in File!", "خطأ في الملف!", "Ошибка в файле!");
        public static string ActivatedOnly => T("This feature is only available in the activated version!", "هذه الميزة متاحة فقط في النسخة المفعّلة!", "Эта функция доступна только в активированной версии!");
        public static string LanguageRestart => T("The language will be changed when the program is restarted!", "سيتم تغيير اللغة عند إعادة تشغيل البرنامج!", "Язык будет изменен при перезапуске программы!");
        public static string UnlockDeletesResults => T("Unlocking model will delete analysis results!", "فتح النموذج سيؤدي إلى حذف نتائج التحليل!", "Разблокировка модели удалит результаты анализа!");
        public static string NoDataToSave => T("No data to save! Please create a model first.", "لا توجد بيانات للحفظ! الرجاء إنشاء نموذج أولاً.", "Нет данных для сохранения! Сначала создайте модель.");

        /// <summary>
        /// Uses the fixed caption "AMS" and returns the button result so callers can branch on it.
        /// </summary>
        public static DialogResult Msg(string en, string ar, string ru, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return MessageBox.Show(T(en, ar, ru), "AMS", buttons, icon);
        }

        /// <summary>
        /// Translates the caption with the same language choice as the body.
        /// </summary>
        public static DialogResult Msg(string en, string ar, string ru, string titleEn, string titleAr, string titleRu, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return MessageBox.Show(T(en, ar, ru), T(titleEn, titleAr, titleRu), buttons, icon);
        }

        /// <summary>
        /// The caption comes from the translated Error property. MessageBoxIcon.Hand is the same
        /// value as MessageBoxIcon.Error.
        /// </summary>
        public static DialogResult MsgError(string en, string ar, string ru)
        {
            return MessageBox.Show(T(en, ar, ru), Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Same pattern as MsgError, with the translated Warning caption and icon.
        /// </summary>
        public static DialogResult MsgWarn(string en, string ar, string ru)
        {
            return MessageBox.Show(T(en, ar, ru), Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Same pattern, with the Information caption and icon.
        /// </summary>
        public static DialogResult MsgInfo(string en, string ar, string ru)
        {
            return MessageBox.Show(T(en, ar, ru), Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Returns DialogResult.Yes or DialogResult.No.
        /// </summary>
        public static DialogResult AskYesNo(string en, string ar, string ru)
        {
            return MessageBox.Show(T(en, ar, ru), "AMS", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Adds DialogResult.Cancel as a third possible result.
        /// </summary>
        public static DialogResult AskYesNoCancel(string en, string ar, string ru)
        {
            return MessageBox.Show(T(en, ar, ru), "AMS", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Callers must handle Yes, No and Cancel separately.
        /// </summary>
        public static DialogResult AskSaveChanges()
        {
            return MessageBox.Show(SaveChanges, "AMS", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        /// <summary>
        /// This single-argument overload leaves the caption empty and shows no icon, unlike the
        /// "AMS" caption used by the other helpers.
        /// </summary>
        public static void ShowError()
        {
            MessageBox.Show(GenericError);
        }

        /// <summary>
        /// Same bare message box as ShowError: an empty caption and only an OK button.
        /// </summary>
        public static void ShowFileNotExists()
        {
            MessageBox.Show(FileNotExists);
        }
    }
}
