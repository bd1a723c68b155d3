namespace MelriLor.Localisation
{
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Localisation
    {
        /// <summary>
        /// One language the game offers: the name its tables are stored under, the device language
        /// that picks it, and its cultures in order of preference (for example "pt-BR", "pt").
        /// </summary>
        [System.Serializable]
        public class Language
        {
            public string ResourceName;
            public SystemLanguage SystemLanguage;
            public List<string> Locale;
        }
    }
}
