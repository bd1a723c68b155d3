namespace MelriLor.Localisation
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Drives a UI Text from the string table by key, filling {0}, {1}, ... from Parameters, and
    /// redraws it on every language change while enabled.
    /// </summary>
    [DisallowMultipleComponent]
    public class LocaliseText : MonoBehaviour
    {
        [SerializeField]
        private string m_key;

        private Text m_cachedText;
        private bool m_started;

        /// <summary>
        /// Set before SetKey or OnLocalise; null shows the plain translation.
        /// </summary>
        public object[] Parameters { get; set; }

        private void Start()
        {
            m_started = true;
            OnLocalise();
        }

        public void OnEnable()
        {
            if (m_started)
                OnLocalise();

            Localisation.OnLanguageChangedEvent += OnLocalise;
        }

        public void OnDisable()
        {
            Localisation.OnLanguageChangedEvent -= OnLocalise;
        }

        public void SetKey(string key)
        {
            m_key = key;
            OnLocalise();
        }

        public void OnLocalise()
        {
            if (string.IsNullOrEmpty(m_key))
                return;

            if (m_cachedText == null)
                m_cachedText = GetComponent<Text>();

            if (m_cachedText != null)
                m_cachedText.text = Localisation.Instance.TranslateWithParameter(m_key, Parameters);
        }
    }
}
