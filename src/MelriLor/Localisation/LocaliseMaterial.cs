/*
 * Component that replaces a Renderer's material slots with localised materials: m_key fills slot 0
 * and m_keys[i] fills slot i. It localises in Start, again on re-enable after Start, and on each
 * language change while enabled. An optional environment tint applies only to translated materials
 * whose shader RoomMaterials accepts. The tint goes onto a fresh copy each pass, so the translated
 * material itself stays untouched.
 */
namespace MelriLor.Localisation
{
    using System;
    using UnityEngine;
    using MelriLor.Core;

    [DisallowMultipleComponent]
    public class LocaliseMaterial : MonoBehaviour
    {
        public Color EnvironmentTint { get; private set; }
        #region Serialised Fields

        [SerializeField]
        private string m_key;

        [SerializeField]
        private string[] m_keys;        

        #endregion

        #region Private Members

        private Renderer m_cachedRenderer;
        private bool m_started;
        private bool m_hasCached;
        private bool m_hasTint;

        #endregion

        #region Public Properties

        public string Key
        {
            get { return m_key; }
            // Setting the single key drops every per-slot key.
            set { m_key = value; m_keys = new string[0]; }
        }

        public string[] Keys
        {
            get { return m_keys; }            
        }

        #endregion

        #region Caching

        private void CacheComponents()
        {            
            m_hasCached = true;
            m_cachedRenderer = GetComponent<Renderer>();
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
            // Before Start has run nothing is applied here, because Start localises on its own.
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
            if (!m_hasCached)
            {
                CacheComponents();               
            }
            
            if (m_cachedRenderer == null)
                return;

            // The array is edited and then assigned back at the end, because changing the elements
            // of the returned array alone does not update the renderer.
            Material[] materials = m_cachedRenderer.materials;

            if(!string.IsNullOrEmpty(m_key))
            {
                Material temp = LocalisationMaterial.Instance.Translate(m_key);
                if(temp != null)
                {
                    if (m_hasTint && RoomMaterials.IsIncludedShader(temp.shader))
                    {
                        // The copy receives the tint, so the material returned by Translate is not
                        // changed.
                        temp = new Material(temp);
                        temp.SetColor("_Tint", EnvironmentTint);   
                    }
                    materials[0] = temp;
                }         
            }

            // This loop runs after m_key, so a non-empty m_keys[0] overrides slot 0. Slots whose
            // key is empty or has no translation keep their current material.
            if(m_keys != null)
            {
                for (int i = 0; i < m_keys.Length; i++)
                {
                    var k = m_keys[i];
                    if (!string.IsNullOrEmpty(k))
                    {
                        Material temp = LocalisationMaterial.Instance.Translate(k);
                        if (temp != null)
                        {
                            if (m_hasTint && RoomMaterials.IsIncludedShader(temp.shader))
                            {
                                temp = new Material(temp);
                                temp.SetColor("_Tint", EnvironmentTint);
                            }
                            materials[i] = temp;
                        }
                    }
                }
            }

            m_cachedRenderer.materials = materials;
        }

        public void SetColor(Color tint)
        {
            // Calling SetColor twice with the same colour re-localises only once, but the first
            // call after ClearColor always re-localises.
            if (!m_hasTint || EnvironmentTint != tint)
            {
                m_hasTint = true;
                EnvironmentTint = tint;
                OnLocalise();
            }
        }
        
        /// <summary>
        /// Re-localising here rebuilds the keyed slots without the tint.
        /// </summary>
        public void ClearColor()
        {
            this.m_hasTint = false;
            this.OnLocalise();
        }

        /// <summary>
        /// Index 0 maps to m_key and index n to m_keys[n], growing the array as needed; negative
        /// indices change nothing but still re-localise. Throws if m_keys is null.
        /// </summary>
        public void SetKey(int materialIndex, string key)
        {
            if(materialIndex == 0)
            {
                m_key = key;
            }
            else if(materialIndex > 0)
            {
                // For an m_keys of length 2, SetKey(4, "x") makes a length-5 array, copies slots 0
                // and 1, leaves slots 2 and 3 null and stores "x" at slot 4.
                if(materialIndex >= m_keys.Length)
                {
                    string[] temp = m_keys;
                    m_keys = new string[materialIndex + 1];
                    Array.Copy(temp, m_keys, temp.Length);
                }
                m_keys[materialIndex] = key;
            }

            OnLocalise();
        }

        public void ClearKeys()
        {
            m_key = null;
            m_keys = new string[0];
            // The renderer keeps its current materials, because no slot is left with a key to
            // translate.
            OnLocalise();
        }

        #endregion
    }
}
