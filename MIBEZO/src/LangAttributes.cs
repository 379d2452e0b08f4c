using System;
using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>Program languages; the values are the codes of Myglobals.TheLanguage.</summary>
    public enum AmsLanguage
    {
        English = 0,
        Arabic = 1,
        Russian = 2
    }

    /// <summary>
    /// Language codes as plain integers, for comparisons with Myglobals.TheLanguage.
    /// </summary>
    public static class Language
    {
        public const int English = (int)AmsLanguage.English;
        public const int Arabic = (int)AmsLanguage.Arabic;
        public const int Russian = (int)AmsLanguage.Russian;
    }

    /// <summary>
    /// Property-grid display name in English, Arabic and Russian. The text is chosen through
    /// UiLang.T on every read, so it follows the current language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class LangDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string en;
        private readonly string ar;
        private readonly string ru;

        public LangDisplayNameAttribute(string en, string ar, string ru)
        {
            this.en = en;
            this.ar = ar;
            this.ru = ru;
        }

        public override string DisplayName => UiLang.T(en, ar, ru);
    }

    /// <summary>Property-grid category in English, Arabic and Russian, chosen through UiLang.T.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LangCategoryAttribute : CategoryAttribute
    {
        private readonly string en;
        private readonly string ar;
        private readonly string ru;

        public LangCategoryAttribute(string en, string ar, string ru)
            : base(en)
        {
            this.en = en;
            this.ar = ar;
            this.ru = ru;
        }

        // CategoryAttribute caches the first text it gets here; the grid is rebuilt for a new
        // language, as UiLang.LanguageRestart says. Under Mono the grid drops a category that
        // holds a row of the same name, so there the category ends in a zero-width space.
        protected override string GetLocalizedString(string value) => UiLang.T(en, ar, ru) + (Type.GetType("Mono.Runtime") != null ? "\u200B" : "");
    }

    /// <summary>Property-grid description in English, Arabic and Russian, chosen through UiLang.T.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LangDescriptionAttribute : DescriptionAttribute
    {
        private readonly string en;
        private readonly string ar;
        private readonly string ru;

        public LangDescriptionAttribute(string en, string ar, string ru)
        {
            this.en = en;
            this.ar = ar;
            this.ru = ru;
        }

        public override string Description => UiLang.T(en, ar, ru);
    }
}
