/*
 * Looks up user-facing text by key in a fixed three-language table, picks the entry by
 * LanguageCode, and falls back to the key itself when it can't.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Language localization settings (English, Arabic, Russian)
    /// </summary>
    public class LanguageSettings
    {
        /// <summary>
        /// Every array must keep the same slot order, because GetString indexes it directly with
        /// LanguageCode; a shorter array makes the missing languages fall back to the key.
        /// </summary>
        private readonly Dictionary<string, string[]> _strings = new Dictionary<string, string[]>
        {
            // Index 0 = English, 1 = Arabic, 2 = Russian
            { "FileNotExists", new[] { "File not exists!", "الملف غير موجود!", "Файл не существует!" } },
            { "FileNotSpecified", new[] { "File path not specified!", "مسار الملف غير محدد!", "Путь к файлу не указан!" } },
            { "InvalidFileFormat", new[] { "Invalid file format! Please select IFC file.", "صيغة ملف غير صالحة! الرجاء اختيار ملف IFC.", "Неверный формат файла! Пожалуйста, выберите файл IFC." } },
            { "DirectoryNotExists", new[] { "Output folder does not exist!", "مجلد الحفظ غير موجود!", "Папка сохранения не существует!" } },
            { "ExportFailed", new[] { "Failed to export IFC file.", "فشل في تصدير ملف IFC.", "Не удалось экспортировать файл IFC." } },
            { "SaveChangesQuestion", new[] { "Do you want to save changes?", "هل تريد حفظ التغييرات؟", "Вы хотите сохранить изменения?" } },
            { "SaveFailed", new[] { "Failed to save changes!", "فشل في حفظ التغييرات!", "Не удалось сохранить изменения!" } },
            { "ErrorTitle", new[] { "Error", "خطأ", "Ошибка" } },
            { "ApplicationTitle", new[] { "AMS", "AMS", "AMS" } }
        };

        /// <summary>
        /// Current language code: 0 = English, 1 = Arabic, 2 = Russian
        /// </summary>
        public int LanguageCode { get; set; }

        /// <summary>
        /// Gets localized string based on current language
        /// </summary>
        public string GetString(string key)
        {
            // A missing key or a code outside the array, such as -1 or 3, returns the key
            // unchanged; e.g. GetString("ErrorTitle") with code 3 yields ErrorTitle. The default
            // code 0 picks the first entry.
            if (_strings.TryGetValue(key, out var translations) &&
                LanguageCode >= 0 && LanguageCode < translations.Length)
            {
                return translations[LanguageCode];
            }
            return key;
        }
    }
}
