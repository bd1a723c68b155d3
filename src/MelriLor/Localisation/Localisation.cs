namespace MelriLor.Localisation
{
    using System;
    using System.Collections.Generic;
    using MelriLor.Core;
    using MelriLor.Localisation.Definitions;
    using UnityEngine;

    /// <summary>
    /// The string tables of the current language. The language is the one the player chose last,
    /// or else the one matching the device, or else the first configured (English); English fills
    /// any key the current table lacks.
    /// </summary>
    public partial class Localisation : Singleton<Localisation>
    {
        private const string SavedLanguageKey = "Localisation.Language";
        private const string FallbackLanguage = "english";

        /// <summary>
        /// Raised after the tables of a newly chosen language are loaded, and once at start so that
        /// everything present follows the loaded language.
        /// </summary>
        public static event Action OnLanguageChangedEvent;

        [SerializeField]
        private List<Language> m_languages = new List<Language>();

        private string m_currentLanguage;
        private Dictionary<string, string> m_table;
        private Dictionary<string, string> m_fallbackTable;

        public string CurrentLanguage
        {
            get { return m_currentLanguage; }
        }

        public List<Language> Languages
        {
            get { return m_languages; }
        }

        private void Awake()
        {
            s_instance = this;
            string saved = PlayerPrefs.GetString(SavedLanguageKey, null);
            Language language = FindLanguage(saved) ?? DeviceLanguage();
            LoadLanguage(language != null ? language.ResourceName : FallbackLanguage);
        }

        private void Start()
        {
            OnLanguageChangedEvent?.Invoke();
        }

        /// <summary>
        /// Switches to a configured language by its resource name, keeps the choice for the next
        /// start and tells every listener. An unknown name changes nothing.
        /// </summary>
        public void SetLanguage(string languageName)
        {
            Language language = FindLanguage(languageName);
            if (language == null)
            {
                Log.Warning($"Localisation: unknown language {languageName}");
                return;
            }

            PlayerPrefs.SetString(SavedLanguageKey, language.ResourceName);
            PlayerPrefs.Save();
            LoadLanguage(language.ResourceName);
            OnLanguageChangedEvent?.Invoke();
        }

        /// <summary>
        /// The key's text in the current language, else in English, else the key itself.
        /// </summary>
        public string Translate(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            string value;
            if ((m_table != null && m_table.TryGetValue(key, out value)) ||
                (m_fallbackTable != null && m_fallbackTable.TryGetValue(key, out value)))
            {
                return value;
            }

            Log.Warning($"Localisation: missing key {key} in {m_currentLanguage}");
            return key;
        }

        /// <summary>
        /// The key's text with {0}, {1}, ... filled from the parameters, numbers written in the
        /// current language's culture.
        /// </summary>
        public string TranslateWithParameter(string key, params object[] parameters)
        {
            string text = Translate(key);
            if (parameters == null || parameters.Length == 0)
            {
                return text;
            }
            return string.Format(LocalisationCultureInfo.CultureInfo, text, parameters);
        }

        private Language FindLanguage(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                return null;
            }
            return m_languages.Find(l => l.ResourceName.Equals(languageName, StringComparison.InvariantCultureIgnoreCase));
        }

        private Language DeviceLanguage()
        {
            Language language = m_languages.Find(l => l.SystemLanguage == UnityEngine.Application.systemLanguage);
            return language ?? (m_languages.Count > 0 ? m_languages[0] : null);
        }

        private void LoadLanguage(string languageName)
        {
            m_currentLanguage = languageName;
            m_table = LoadTable(languageName);
            m_fallbackTable = languageName == FallbackLanguage ? m_table : LoadTable(FallbackLanguage);
        }

        private static Dictionary<string, string> LoadTable(string languageName)
        {
            var data = Resources.Load<StringTableData>("Localisation/Strings/strings_" + languageName);
            if (data == null)
            {
                Log.Error($"Localisation: no string table for {languageName}");
                return null;
            }

            var table = new Dictionary<string, string>(data.Strings.Count);
            foreach (StringTableEntry entry in data.Strings)
            {
                table[entry.Key] = entry.Value;
            }
            Resources.UnloadAsset(data);
            return table;
        }
    }
}
