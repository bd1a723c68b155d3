/*
 * Component that replaces a UI Image's sprite with the localised sprite for its key. It hides the
 * image by making it transparent until a sprite arrives. Start waits until the image localisation
 * singleton exists and has loaded, and the sprite is applied again on each language change while
 * the component is enabled. OnEnable and Start share the m_started flag, so Start does not repeat
 * a first localisation that OnEnable has already done.
 */
namespace MelriLor.Localisation
{
    using System.Collections;
    using MelriLor.Core;
    using UnityEngine;
    using UnityEngine.UI;

    [DisallowMultipleComponent]
    public class LocaliseImage : MonoBehaviour
    {
        #region Serialised Fields

        [SerializeField]
        private string m_key;

        #endregion

        #region Private Members

        private Image m_cachedImageComponent;
        private bool m_started;
        private bool m_hasCached;
        private Color m_originalColour;

        #endregion

        #region Public Properties

        public string Key
        {
            get { return m_key; }
            // Setting the key does not re-localise; call OnLocalise to apply the new key.
            set { m_key = value; }            
        }

        #endregion

        #region Caching

        /// <summary>
        /// Only the first call saves the original colour and hides the image with transparent
        /// white. Later calls just fetch the Image again, so the transparent colour never
        /// overwrites the saved one.
        /// </summary>
        private void CacheComponents()
        {
            bool wasCached = m_hasCached;
            m_hasCached = true;

            m_cachedImageComponent = GetComponent<Image>();
            if (m_cachedImageComponent != null)
            {
                if (!wasCached)
                {
                    m_originalColour = m_cachedImageComponent.color;
                    m_cachedImageComponent.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                }
            }
        }

        #endregion

        #region Localisation

        private IEnumerator Start()
        {
            if (!string.IsNullOrEmpty(m_key))
            {
                CacheComponents();
            }

            // Polls once a frame and ends only when the image singleton exists and reports Loaded.
            while (!LocalisationImage.Exists || !LocalisationImage.Instance.Loaded())
            {
                yield return 0;
            }

            if (!m_started)
            {
                m_started = true;
                OnLocalise();
            }
        }

        public void OnEnable()
        {
            if (!string.IsNullOrEmpty(m_key))
            {
                CacheComponents();
            }
            // OnEnable runs before Start, so when the loader is already ready the sprite is
            // applied here and Start skips its own call.
            if (LocalisationImage.Exists && LocalisationImage.Instance.Loaded())
                m_started = true;

            if (m_started)
                OnLocalise();

            Localisation.OnLanguageChangedEvent += OnLocalise;
        }

        public void OnDisable()
        {
            Localisation.OnLanguageChangedEvent -= OnLocalise;
        }

        public void OnLocalise()
        {
            if(!string.IsNullOrEmpty(m_key))
            {
                SetSprite(LocalisationImage.Instance.Translate(m_key));
            }
        }

        #endregion

        #region Simple Setters

        /// <summary>
        /// A null sprite changes nothing, which leaves a keyed image transparent; a real sprite
        /// restores the saved colour.
        /// </summary>
        private void SetSprite(Sprite value)
        {
            if (value != null)
            {
                if (!m_hasCached)
                {
                    CacheComponents();
                }
                if (m_cachedImageComponent != null)
                {
                    m_cachedImageComponent.color = m_originalColour;
                    m_cachedImageComponent.sprite = value;
                }
            }           
        }

        #endregion
    }
}
