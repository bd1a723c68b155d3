/*
 * Component that localises a SpriteRenderer from one key, setting both its material and its
 * sprite. The material is looked up by the sub-asset name that LocalisationImage derives from the
 * key, and the sprite by the full key. After each pass, a FakeRimSprite on this object or a parent
 * is told which material was used. Localisation runs in Start, on re-enable after Start, and on
 * each language change while enabled.
 */
namespace MelriLor.Localisation
{
    using UnityEngine;
    using MelriLor.Core;

    [DisallowMultipleComponent]
    public class LocaliseSpriteRenderer : MonoBehaviour
    {
        #region Serialised Fields

        [SerializeField]
        private string m_key;

        #endregion

        #region Private Members

        private SpriteRenderer m_cachedRenderer;		
        /// <summary>
        /// Looked up once in CacheComponents; it is null when neither this object nor any parent
        /// has a FakeRimSprite.
        /// </summary>
        private FakeRimSprite m_fakeRimSprite;
        private bool m_started;
        private bool m_hasCached;

        #endregion

        #region Public Properties

        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        #endregion

        #region Caching

        private void CacheComponents()
        {            
            m_hasCached = true;
            m_cachedRenderer = GetComponent<SpriteRenderer>();
            m_fakeRimSprite = GetComponentInParent<FakeRimSprite>();
        }

        #endregion

        #region Localisation

        private void Start()
        {            
            CacheComponents();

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

        public void OnLocalise()
        {
            if (!string.IsNullOrEmpty(m_key))
            {
                string subName;
                LocalisationImage.GetSubAssetName(m_key, out subName);
                // Material and sprite are handled separately, so either one can update while the
                // other keeps its current value.
                Material temp = LocalisationMaterial.Instance.Translate(subName);
                if (temp != null)
                {
                    SetMaterial( temp );
                }

                Sprite temp2 = LocalisationImage.Instance.Translate(m_key);
                if (temp2 != null)
                {
                    SetSprite(temp2);
                }

                if(m_fakeRimSprite  != null)
                {
                    // Called even when no material was found, in which case it receives null.
                    m_fakeRimSprite.UpdateSpriteRimMapAfterLocalisation( temp );
                }
                
            }
        }

        /// <summary>
        /// Only index 0 is supported; other positive indices log an error and negative ones are
        /// ignored. Neither this nor ClearKeys re-localises, so the current sprite and material
        /// stay until the next OnLocalise.
        /// </summary>
        public void SetKey(int materialIndex, string key)
        {
            if (materialIndex == 0)
            {
                m_key = key;
            }
            else if (materialIndex > 0)
            {
                Debug.LogError("Unsupported material index " + materialIndex);                
            }
            
        }

        public void ClearKeys()
        {
            m_key = null;            
        }

        #endregion

        #region Simple Setters

        private void SetMaterial(Material value)
        {
            if (value != null)
            {
                if (!m_hasCached)
                {
                    CacheComponents();
                }
                if (m_cachedRenderer != null)
                {
                    m_cachedRenderer.material = value;
                }
            }           
        }

        private void SetSprite(Sprite value)
        {
            if (value != null)
            {
                if (!m_hasCached)
                {
                    CacheComponents();
                }
                if (m_cachedRenderer != null)
                {
                    m_cachedRenderer.sprite = value;
                }
            }           
        }

        #endregion
    }
}
