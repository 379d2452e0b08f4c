/*
 * Builds the user-facing texts for license type, expiry, clock rollback and free mode, each given
 * in English, Arabic and Russian in that order. Dialogs show the save and export refusals in
 * message boxes. TypeLine reads type, days and expiry from a LicenseEval, and both it and
 * ExpiringSoon clamp a negative day count to zero. D formats dates as yyyy-MM-dd and shows a dash
 * when there is none.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO.Licensing
{
    public static class LicenseMessages
    {
        public static string SaveBlocked() { return UiLang.T("Saving is available in the licensed version.", "الحفظ متاح في النسخة المرخّصة.", "Сохранение доступно в лицензионной версии."); }
        public static string ExportBlocked() { return UiLang.T("Export, print and copy of results are available in the licensed version.", "التصدير والطباعة ونسخ النتائج متاحة في النسخة المرخّصة.", "Экспорт, печать и копирование результатов доступны в лицензионной версии."); }
        public static string FreeModeNotice() { return UiLang.T("Free mode: full analysis and design." + Environment.NewLine + "Saving and export are available only in the licensed version.", "النسخة المجانية: تحليل وتصميم كاملان." + Environment.NewLine + "الحفظ والتصدير متاحان فقط في النسخة المرخّصة.", "Бесплатный режим: полный анализ и проектирование." + Environment.NewLine + "Сохранение и экспорт доступны только в лицензионной версии."); }
        public static string SessionFileRefused() { return UiLang.T("This file is a temporary analysis session file and cannot be opened.", "هذا الملف ملف جلسة تحليل مؤقت ولا يمكن فتحه.", "Этот файл — временный файл сеанса анализа и не может быть открыт."); }
        private static string D(DateTime? d)
        {
            // The invariant culture keeps the date digits and separators the same in all three
            // languages.
            return d.HasValue ? d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : "-";
        }
        public static string TypeLine(LicenseEval ev)
        {
            // No evaluation, or one without parsed license data, gives an empty line rather than a
            // type text.
            if (ev == null || ev.Data == null) return "";
            if (!ev.IsTerm)
                return UiLang.T("License type: Perpetual", "نوع الترخيص: دائم",
                    "Тип лицензии: бессрочная");
            // A term license already past its date shows 0 days rather than a negative count; a
            // DaysRemaining of -3 becomes 0.
            int left = ev.DaysRemaining < 0 ? 0 : ev.DaysRemaining;
            string line = UiLang.T(
                "License type: Term - " + left + " day(s) remaining (expires " + D(ev.ExpiresAt) + ")",
                "نوع الترخيص: محدد المدة - متبقٍ " + left + " يوم (ينتهي في " + D(ev.ExpiresAt) + ")",
                "Тип лицензии: срочная - осталось " + left + " дн. (до " + D(ev.ExpiresAt) + ")");
            // The renew hint is added from five days down to zero, so an expired term license gets
            // it too.
            if (left <= 5)
                line += UiLang.T(" - renew soon", " - يرجى التجديد قريبًا", " - продлите в ближайшее время");
            return line;
        }
        public static string ExpiringSoon(int days, DateTime? expires)
        {
            // Clamped as in TypeLine, so a days value of -2 reads as 0 days.
            int left = days < 0 ? 0 : days;
            return UiLang.T(
                "Your AMS license expires in " + left + " day(s) (on " + D(expires) + "). Renew it to keep saving and exporting.",
                "ينتهي ترخيص AMS خلال " + left + " يوم (في " + D(expires) + "). جدّد الترخيص للاستمرار في الحفظ والتصدير.",
                "Лицензия AMS истекает через " + left + " дн. (" + D(expires) + "). Продлите её, чтобы продолжать сохранять и экспортировать.");
        }
        public static string ExpiredTitle()
        {
            return UiLang.T("License expired - free mode", "انتهى الترخيص - الوضع المجاني", "Лицензия истекла - бесплатный режим");
        }
        public static string Expired(DateTime? expires)
        {
            return UiLang.T(
                "Your AMS license expired on " + D(expires) + ". AMS now runs in free mode: full analysis and design, saving and export are disabled.",
                "انتهت صلاحية ترخيص AMS في " + D(expires) + ". يعمل البرنامج الآن في الوضع المجاني: تحليل وتصميم كاملان، والحفظ والتصدير معطّلان.",
                "Срок лицензии AMS истёк " + D(expires) + ". Программа работает в бесплатном режиме: полный анализ и проектирование, сохранение и экспорт отключены.");
        }
        public static string ClockRollback()
        {
            return UiLang.T(
                "The system clock appears to have been set back (CLOCK_ROLLBACK). The time-limited license is treated as expired until the date and time are correct.",
                "يبدو أن ساعة النظام أُعيدت إلى الوراء (CLOCK_ROLLBACK). يُعامل الترخيص المحدد المدة كمنتهٍ حتى يتم تصحيح التاريخ والوقت.",
                "Похоже, системные часы переведены назад (CLOCK_ROLLBACK). Срочная лицензия считается истёкшей, пока дата и время не будут исправлены.");
        }
        public static string FreeModeShort()
        {
            return UiLang.T("Free mode - full analysis and design, no saving or export", "الوضع المجاني - تحليل وتصميم كاملان، بدون حفظ أو تصدير", "Бесплатный режим - полный анализ и проектирование, без сохранения и экспорта");
        }

        /// <summary>
        /// With a null owner the box is shown without a specific owner window.
        /// </summary>
        public static void ShowSaveBlocked(IWin32Window owner = null)
        {
            MessageBox.Show(owner, SaveBlocked(), "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static void ShowExportBlocked(IWin32Window owner = null)
        {
            MessageBox.Show(owner, ExportBlocked(), "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
