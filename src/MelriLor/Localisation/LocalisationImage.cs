/*
 * Builds a key-to-asset lookup for localised images and serves sprites or other assets from it.
 * Start waits until the Localisation singleton exists, then loads the table for the current
 * language, and the table is rebuilt whenever the language-changed event fires. Loading reads a
 * table asset from Resources and loads a matching asset bundle from streaming assets. Entries with
 * a valid asset are bound to that bundle, and keys absent from the chosen language are filled from
 * the English table and bundle. Translate accepts an optional "container:subasset" id and loads
 * through the entry's resource.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MelriLor.Core;
using IAP;
using MelriLor.Localisation.Definitions;

namespace MelriLor.Localisation
{
    public class LocalisationImage : Singleton<LocalisationImage>
    {
        /// <summary>
        /// Null until a load succeeds; Loaded reports this. A failed LoadLanguage also sets it back
        /// to null.
        /// </summary>
        private Dictionary<string, LocalisationImageEntry> m_localTable;
        /// <summary>
        /// Records whose bundle m_assetBundle holds, so the fallback pass can reuse it when it is
        /// already English.
        /// </summary>
        private string m_primaryAssetBundleLanguage;
        private AssetBundle m_assetBundle;
        private AssetBundle m_fallbackAssetBundle;

        public bool Loaded()
        {
            return (m_localTable != null);
        }

        public IEnumerator Start()
        {
            while (Localisation.Exists == false)
            {
                // Yields one frame per check, because ChangeLookupTable reads the current language
                // from Localisation.
                yield return 0;
            }

            ChangeLookupTable();
        }

        public void OnEnable()
        {
            if (Instance != this)
            {
                Log.Error("More than one localisation object spawned.");
            }
     
            Localisation.OnLanguageChangedEvent += ChangeLookupTable;
        }

        public void OnDisable()
        {
            Localisation.OnLanguageChangedEvent -= ChangeLookupTable;
        }

        public void ChangeLookupTable()
        {
            if (Localisation.Exists)
            {
                // A failed load leaves the table null, which triggers the English retry below.
                LoadLanguage(Localisation.Instance.CurrentLanguage, ref m_localTable);
            }

            // Did we fail loading the lookup table?
            if (m_localTable == null)
            {
                // Fall back to english
                if (LoadLanguage("english", ref m_localTable) == false)
                {
                    Log.Error("Failed to load default english image table.");
                }
            }
        }

        /// <summary>
        /// Returns false only when the table asset is missing. A missing bundle still returns true,
        /// with entries bound to whatever bundle could be loaded.
        /// </summary>
        public bool LoadLanguage(string language, ref Dictionary<string, LocalisationImageEntry> lookupTable)
        {
            Log.Debug("IMGLOCA: Load " + language);

            LocalisationImageTableData table = null;
            if (table == null)
            {
                // Load table
                string resourceName = "Localisation/Images/images_" + language;
                table = Resources.Load(resourceName) as LocalisationImageTableData;
                
                if (table == null)
                {
                    lookupTable = null;
                    return false;
                }
            }

            if (lookupTable == null)
            {
                lookupTable = new Dictionary<string, LocalisationImageEntry>(table.Images.Count);
            }
            else
            {
                lookupTable.Clear();
            }
            
            // Unload(true) also destroys objects already loaded from these bundles, so sprites
            // handed out for the previous language stop working.
            UnloadAssetBundles();

            m_primaryAssetBundleLanguage = language;
            LoadAssetBundle(ref m_assetBundle, language);
            // LoadFromFile yields null when the language's bundle file is missing. The language's
            // keys are then bound to the English bundle.
            if (m_assetBundle == null)
            {
                m_primaryAssetBundleLanguage = "english";
                LoadAssetBundle(ref m_assetBundle, "english");
            }

            // Build dictionary
            for (int i = 0; i < table.Images.Count; ++i)
            {
                // Within one table the first occurrence of a key wins, and later duplicates are
                // logged and skipped.
                if (lookupTable.ContainsKey(table.Images[i].Key))
                {
                    Log.Error(string.Format("Localisation: Key already exists in table {0}", table.Images[i].Key));
                    continue;
                }

                LocalisationImageEntry entry = new LocalisationImageEntry(table.Images[i]);
                if (entry.Asset != null && entry.Asset.IsValid())
                {
                    entry.Asset.Init(m_assetBundle);
                }
                lookupTable.Add(entry.Key, entry);
            }

            // The table asset is released once entries have been built from it.
            Resources.UnloadAsset(table);

            LocalisationImageTableData fallbackTable = null;
            if (fallbackTable == null)
            {
                // Load table
                string resourceName = "Localisation/Images/images_english";
                fallbackTable = Resources.Load(resourceName) as LocalisationImageTableData;
            }

            if (fallbackTable != null)
            {
                // The English bundle is only loaded a second time when the primary one is not
                // English. Even then it is loaded lazily, on the first key that needs filling.
                AssetBundle fallbackAssetBundle = (m_primaryAssetBundleLanguage == "english")?m_assetBundle:m_fallbackAssetBundle;

                for (int i = 0; i < fallbackTable.Images.Count; ++i)
                {
                    // Keys the primary table already supplied are skipped, so English only fills
                    // gaps. When the language is English, every key is skipped here.
                    if (lookupTable.ContainsKey(fallbackTable.Images[i].Key)) continue;

                    if (fallbackAssetBundle == null)
                    {
                        LoadAssetBundle(ref m_fallbackAssetBundle, "english");
                        fallbackAssetBundle = m_fallbackAssetBundle;
                    }

                    LocalisationImageEntry entry = new LocalisationImageEntry(fallbackTable.Images[i]);
                    if (entry.Asset != null && entry.Asset.IsValid())
                    {
                        entry.Asset.Init(fallbackAssetBundle);
                    }
                    lookupTable.Add(entry.Key, entry);
                }

                Resources.UnloadAsset(fallbackTable);
            }

            Log.Debug("IMGLOCA: finished updating image localisaiton table");
            return true;
        }

        private void UnloadAssetBundles()
        {
            if (m_assetBundle != null)
            {
                m_assetBundle.Unload(true);
            }
            if (m_fallbackAssetBundle != null)
            {
                m_fallbackAssetBundle.Unload(true);
            }
        }

        /// <summary>
        /// The language is lower-cased for the file name. For example, "English" gives
        /// localisationassets_images_english.unity3d under the streaming assets path.
        /// </summary>
        private static void LoadAssetBundle(ref AssetBundle assetBundle, string language)
        {
            if (assetBundle != null)
            {
                assetBundle.Unload(true);
            }
            string bundleName = "localisationassets_images_" + language.ToLower() + ".unity3d";
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, bundleName));
        }

        public Sprite Translate(string id)
        {
            return Translate<Sprite>(id);
        }

        public T Translate<T>(string id) where T : UnityEngine.Object
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // For example, "icons:coin" gives assetName "coin" and id "icons", while a plain
            // "icons" leaves assetName null.
            string assetName = GetSubAssetName(id, out id);

            IResource resource = null;

            // Found key?
            if (m_localTable != null && m_localTable.ContainsKey(id))
            {
                var entry = m_localTable[id];
                resource = entry.GetValidResource();
            }

            // Covers both an unknown key and an entry with no valid resource, so callers must
            // handle a null return.
            if (resource == null)
            {
                Log.Warning(string.Format("IMGLOCA: Failed to load resource for {0}:{1}", id, assetName));
                return null;
            }

            T output = null;

            if (assetName != null)
            {
                output = resource.LoadAsset<T>(assetName);
            }
            else
            {
                output = resource.LoadAsset<T>();
            }

            return output;
        }

        /// <summary>
        /// Checks if an id includes the asset name of a specific sub asset. Sets actualId to the id of the container of the asset and the return value to the name of the asset. Otherwise it sets actualId to Id and returns null.
        /// </summary>
        public static string GetSubAssetName(string id, out string actualId)
        {
            // Only the first two parts are used, so "a:b:c" gives actualId "a" and name "b".
            var strings = id.Split(':');
            actualId = strings[0];
            string name = null;
            if (strings.Length > 1)
            {
                name = strings[1];
            }

            return name;
        }
    }
}
