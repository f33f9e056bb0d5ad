using System;
using System.Globalization;

namespace GetText
{
    /// <summary>
    /// Translation entry points. No catalogue ships, so the English text is the msgid and is what
    /// every lookup returns; arguments are formatted into it.
    /// </summary>
    public static class L
    {
        private static string _currentLanguage = "en";

        /// <summary>
        /// Raised by SetLanguage, the one call that changes the current language.
        /// </summary>
        public static event EventHandler LocaleChanged;

        public static void SetLanguage(string ietfLanguageTag)
        {
            if (string.Equals(_currentLanguage, ietfLanguageTag, StringComparison.OrdinalIgnoreCase))
                return;

            _currentLanguage = ietfLanguageTag;
            LocaleChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Translates and formats now.
        /// </summary>
        public static string _(string text, params object[] args)
        {
            return Format(Translate(text), args);
        }

        /// <summary>
        /// Marks a text for extraction only; the text is returned as it is.
        /// </summary>
        public static string _m(string text)
        {
            return text;
        }

        /// <summary>
        /// Lazy translation: the text and its arguments are read again on every Translation.
        /// </summary>
        public static ITranslatable _i(string text, Func<LArgsInfo> args = null)
        {
            return new Translatable(() => text, args);
        }

        /// <summary>
        /// Lazy plural translation: the count picks the singular (n == 1) or the plural form.
        /// </summary>
        public static ITranslatable _ip(string singular, string plural, Func<long> count, Func<LArgsInfo> args = null)
        {
            return new Translatable(() => count() == 1 ? singular : plural, args);
        }

        public static LArgsInfo args(params object[] args)
        {
            return new LArgsInfo(args);
        }

        internal static string Translate(string msgid)
        {
            return msgid;
        }

        internal static string Format(string text, object[] args)
        {
            if (text == null || args == null || args.Length == 0)
                return text;

            return string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
