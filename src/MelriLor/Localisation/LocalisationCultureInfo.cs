using System;
using System.Globalization;
using UnityEngine;

namespace MelriLor.Localisation
{
    // Need to initialise culture info so that strings output correctly on all platforms.
    public class LocalisationCultureInfo : MonoBehaviour
    {
        public static CultureInfo CultureInfo { get { return s_cultureInfo; } }
        public static CultureInfo EnglishCultureInfo { get { return s_englishCultureInfo; } }

        /// <summary>
        /// Both start as the device's current culture and are replaced only when Start or
        /// UpdateCultureInfo runs, so reads before then get the device culture.
        /// </summary>
        private static CultureInfo s_cultureInfo = CultureInfo.CurrentCulture;
        private static CultureInfo s_englishCultureInfo = CultureInfo.CurrentCulture;

        void Start()
        {
            s_englishCultureInfo = CreateEnglishCultureInfo();
        }

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy so the static culture follows every
            // language change while this object lives.
            Localisation.OnLanguageChangedEvent += UpdateCultureInfo;
        }

        private void OnDestroy()
        {
            Localisation.OnLanguageChangedEvent -= UpdateCultureInfo;
        }

        public void SetCultureInfoFromSystemLanguage()
        {
            string systemLanguage = MelriLor.Core.Parameters.Language;
            string systemLocale = MelriLor.Core.Parameters.Locale;

            // We need to find the alternative locale format which code expects: zh-CN
            string combinedCode = $"{systemLanguage}-{systemLocale}";

            // A code the runtime rejects comes back as null, so an unknown language and locale
            // pair drops to English below.
            CultureInfo systemCultureInfo = CreateCultureInfoFromLanguageCode(combinedCode);

            if (systemCultureInfo == null)
            {
                // Default to english
                systemCultureInfo = CreateEnglishCultureInfo();
            }

            if (systemCultureInfo != null)
            {
                s_cultureInfo = systemCultureInfo;
            }
        }

        public void UpdateCultureInfo()
        {
            CultureInfo cultureInfo = null;

            // Culture info should represent a culture in a language so as to define things like punctuation and number formatting for example. Therefore grab first index as that is the main culture info.
            string languageName = MelriLor.Core.Singleton<Localisation>.Instance.CurrentLanguage;
            var language = GetLanguageFromName(languageName);
            if (language != null && language.Locale != null)
            {
                // Locales are tried in list order and the first that builds wins. For example,
                // ["pt-BR", "pt"] gives pt-BR when both are valid.
                for (int i = 0; i < language.Locale.Count; i++)
                {
                    string languageCode = language.Locale[i];
                    cultureInfo = CreateCultureInfoFromLanguageCode(languageCode);
                    if (cultureInfo != null)
                    {
                        break;
                    }
                }
            }

            if (cultureInfo == null)
            {
                // Default to english
                cultureInfo = CreateEnglishCultureInfo();
            }

            if (cultureInfo != null)
            {
                s_cultureInfo = cultureInfo;
            }
        }

        private CultureInfo CreateCultureInfoFromLanguageCode(string languageCode)
        {
            CultureInfo cultureInfo = null;

            try
            {
                // Got to use this bollocks or else we have thin spaces instead of commas for 
                // German and Portuguese, for example 100.000 would format as 100 000
                cultureInfo = CultureInfo.CreateSpecificCulture(languageCode);
            }
            catch (Exception)
            {
                // Failures are logged and returned as null so each caller picks its own fallback.
                MelriLor.Core.Log.Warning($"Couldn't create CultureInfo with code: {languageCode}");
            }

            return cultureInfo;
        }

        private Localisation.Language GetLanguageFromName(string languageName)
        {
            var languages = MelriLor.Core.Singleton<Localisation>.Instance.Languages;
            for (int i = 0; i < languages.Count; i++)
            {
                var language = languages[i];
                // Matches on ResourceName ignoring case and the first match wins. No match returns
                // null, which ends in the English culture.
                if (language.ResourceName.Equals(languageName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return language;
                }
            }
            return null;
        }
        private CultureInfo CreateEnglishCultureInfo()
        {
            // Assumes the first configured language is English and has at least one locale. An
            // empty language list or locale list throws here.
            var language = Localisation.Instance.Languages[0];
            string englishLocale = language.Locale[0];
            CultureInfo englishCultureInfo = CultureInfo.CreateSpecificCulture(englishLocale);
            if (englishCultureInfo == null)
            {
                englishCultureInfo = CultureInfo.CurrentCulture;
                MelriLor.Core.Log.Error($"Couldn't create English CultureInfo with code: {englishLocale}. Fall back to system {englishCultureInfo.EnglishName}");
            }
            return englishCultureInfo;
        }
    }
}
