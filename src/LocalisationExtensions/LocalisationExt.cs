/*
 * Converts between Unity's SystemLanguage, two-letter ISO codes, lower-case friendly names and the
 * four SupportedLanguage values. Localisation uses ValidateOrDefault and ParseFromIsoCode to pick
 * a language, then IsoCode to build the resource file name.
 */
using UnityEngine;

namespace LocalisationExtensions {
    public static class LocalisationExt
    {
        /// <summary>
        /// Any system language other than these four, for example Italian, falls back to English.
        /// </summary>
        public static SupportedLanguage ValidateOrDefault(SystemLanguage lang)
        {
            switch (lang)
            {
                case SystemLanguage.English:
                    return SupportedLanguage.English;
                case SystemLanguage.French:
                    return SupportedLanguage.French;
                case SystemLanguage.German:
                    return SupportedLanguage.German;
                case SystemLanguage.Spanish:
                    return SupportedLanguage.Spanish;
                default:
                    return SupportedLanguage.English;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "FR" returns false; a null code also reaches
        /// the default case and returns false.
        /// </summary>
        public static bool ParseFromIsoCode(string twoletterisocode, out SupportedLanguage lang)
        {
            // An out parameter must be assigned on every path, so English is set before the switch
            // even when false is returned.
            lang = SupportedLanguage.English;
            switch (twoletterisocode)
            {
                case "en":
                    lang = SupportedLanguage.English;
                    return true;
                case "fr":
                    lang = SupportedLanguage.French;
                    return true;
                case "de":
                    lang = SupportedLanguage.German;
                    return true;
                case "es":
                    lang = SupportedLanguage.Spanish;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// As an extension method this can be called as lang.FriendlyName(); values outside the
        /// four cases give "english".
        /// </summary>
        public static string FriendlyName(this SupportedLanguage lang)
        {
            switch (lang)
            {
                case SupportedLanguage.English:
                    return "english";
                case SupportedLanguage.French:
                    return "french";
                case SupportedLanguage.German:
                    return "german";
                case SupportedLanguage.Spanish:
                    return "spanish";
                default:
                    return "english";
            }
        }

        /// <summary>
        /// These codes must match the allcopy_ resource file suffixes and the codes
        /// ParseFromIsoCode accepts, so a saved code maps back to the same language.
        /// </summary>
        public static string IsoCode(this SupportedLanguage lang)
        {
            switch (lang)
            {
                case SupportedLanguage.English:
                    return "en";
                case SupportedLanguage.French:
                    return "fr";
                case SupportedLanguage.German:
                    return "de";
                case SupportedLanguage.Spanish:
                    return "es";
                default:
                    return "en";
            }
        }
    }
}
