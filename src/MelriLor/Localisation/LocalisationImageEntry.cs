/*
 * Serializable record that links a localisation key and category to an image source, either a
 * Resources object or an asset-bundle asset.
 */
namespace MelriLor.Localisation
{
    using MelriLor.Core;
    using UnityEngine;
    using MelriLor.Localisation.Definitions;

    [System.Serializable]
    public class LocalisationImageEntry
    {
        public string Key;
        public ResourcesObject Value;
        public AssetBundleAsset Asset;
        public string Category;

        /// <summary>
        /// Leaves Asset unset; the copy constructor below carries Asset across.
        /// </summary>
        public LocalisationImageEntry(string k, ResourcesObject v, string c)
        {
            Key = k;
            Value = v;
            Category = c;
        }

        public LocalisationImageEntry(LocalisationImageEntry entry)
        {
            Key = entry.Key;
            Value = entry.Value;
            Asset = entry.Asset;
            Category = entry.Category;
        }

        /// <summary>
        /// Prefers the asset-bundle asset over the Resources object when both are valid, and
        /// returns null when neither is.
        /// </summary>
        public IResource GetValidResource()
        {
            IResource resource = null;
            if(Asset.IsValid())
            {                 
                resource = Asset;
            }
            else if(Value.IsValid())
            {
                resource = Value;            
            }
            return resource;
        }
    }
}
