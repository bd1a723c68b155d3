/*
 * Singleton that maps localisation keys to materials for the current language. A language change
 * rebuilds the key table from the Resources asset materials_<language>, falling back to english
 * when that asset is missing. It also swaps in the matching StreamingAssets asset bundle, again
 * falling back to english. Entries with a bundle asset are initialised against that bundle, so
 * Translate can load each material from either the bundle or Resources. Loaded reports whether any
 * table exists.
 */
namespace MelriLor.Localisation
{
    using UnityEngine;
    using System.Collections.Generic;
    using MelriLor.Core;
    using System.IO;
    using MelriLor.Localisation.Definitions;

    public class LocalisationMaterial : Singleton<LocalisationMaterial>  
    {    
        private Dictionary<string, LocalisationImageEntry> m_localTable;
        private AssetBundle m_assetBundle;

        public bool Loaded()
        {
            return m_localTable != null;        
        }

        public void OnEnable()
        {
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
                LoadLanguage(Localisation.Instance.CurrentLanguage, ref m_localTable);
            }
            if (m_localTable == null)
            {
                LoadLanguage("english", ref m_localTable);            
            }
        }

        /// <summary>
        /// Returns false and nulls the table when the language asset is missing. Otherwise it
        /// rebuilds the table in place, clearing an existing dictionary instead of allocating a new
        /// one.
        /// </summary>
        public bool LoadLanguage(string language, ref Dictionary<string, LocalisationImageEntry> lookupTable)
        {
            LocalisationImageTableData loader = null;
            if(loader == null)
            {
                string path = "Localisation/Materials/materials_" + language;
                loader = Resources.Load(path) as LocalisationImageTableData;
                if(loader == null)
                {
                    lookupTable = null;
                    return false;
                }
            }

            if(lookupTable == null)
            {
                lookupTable = new Dictionary<string, LocalisationImageEntry>(loader.Images.Count);
            }
            else
            {
                lookupTable.Clear();
            }
            
            // The bundle loads after the table is cleared. So when the table passed in is
            // m_localTable, the re-initialisation inside LoadAssetBundle has nothing to visit, and
            // the loop below initialises each new entry.
            LoadAssetBundle(language);
            if(m_assetBundle == null)
            {
                LoadAssetBundle("english");
            }

            for (int i = 0; i < loader.Images.Count; i++)
            {
                // Each entry is copied first, so the table holds its own entry objects rather than
                // the ones inside the loaded asset.
                var entry = new LocalisationImageEntry(loader.Images[i]);                
                // Duplicate keys are logged and skipped, so the first entry with a given key wins.
                if(lookupTable.ContainsKey(entry.Key))
                {
                    Debug.LogError(string.Format("Localisation: Key already exists in table {0}", entry.Key));
                }
                else
                {
                    
                    if(entry.Asset != null)
                    {
                        entry.Asset.Init(m_assetBundle);
                    }
                    lookupTable.Add(entry.Key, entry);
                }
            }
            // The table data is unloaded once all its entries have been copied.
            Resources.UnloadAsset( loader );

            return true;
        }
        
        private void LoadAssetBundle(string language)
        {
            if(m_assetBundle != null)
            {
                // Unload(true) also unloads the objects already loaded from the old bundle.
                m_assetBundle.Unload(true);
            }

            // For language "French" this gives localisationassets_materials_french.unity3d, while
            // the Resources path above keeps the original case.
            string bundlefilename = "localisationassets_materials_" + language.ToLower() + ".unity3d";

            bundlefilename = Path.Combine(UnityEngine.Application.streamingAssetsPath, bundlefilename);

            m_assetBundle = AssetBundle.LoadFromFile(bundlefilename);
            
            // Entries already in the table are pointed at the new bundle.
            if(m_localTable != null)
            {
                foreach(var entry in m_localTable.Values)
                {
                    if(entry.Asset != null && entry.Asset.IsValid())
                    {
                        entry.Asset.Init(m_assetBundle);
                    }
                }
            }
        }

        public Material Translate(string id)
        {
            if(string.IsNullOrEmpty(id))
                return null;

            IResource resource = null;
            // An unknown key and an entry with no valid source both end in the warning and a null
            // result.
            if(m_localTable != null && m_localTable.ContainsKey(id))
            {
                resource = m_localTable[id].GetValidResource();
            }        
            if(resource == null)
            {
                Log.Warning(string.Format("IMGLOCA: Failed to load material for {0}", id));
                return null;
            }

            Material mat = resource.LoadAsset<Material>();
            
            return mat;
        }                  
    }
}
