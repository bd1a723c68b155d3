using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// Takes the catalogue definition (JSON text) from the backend's remote config resource
	/// "ProductCatalogue", or the copy shipped in Resources when the backend holds none, and loads
	/// it into the catalogue. One download runs at a time: one asked for meanwhile ends at once, and
	/// the running one's Load updates the catalogue for both.
	/// </summary>
	public class RemoteConfigCatalogueDownloader : IProductCatalogueDownloader
	{
		public const string ResourceName = "ProductCatalogue";

		private readonly ProductCatalogue m_catalogue;
		private readonly RemoteConfigManager m_remoteConfigManager;
		private bool m_downloading;

		public RemoteConfigCatalogueDownloader(ProductCatalogue catalogue, RemoteConfigManager remoteConfigManager)
		{
			m_catalogue = catalogue;
			m_remoteConfigManager = remoteConfigManager;
		}

		public IEnumerator Download()
		{
			if (m_downloading)
			{
				yield break;
			}
			m_downloading = true;
			yield return m_remoteConfigManager.UpdateRemoteConfig(false);

			TextAsset definition = null;
			AssetBundle bundle = m_remoteConfigManager.GetRemoteAssetAndUnloadResource(ResourceName);
			if (bundle != null)
			{
				definition = bundle.LoadAsset<TextAsset>(ResourceName);
				bundle.Unload(false);
			}
			if (definition == null)
			{
				definition = Resources.Load<TextAsset>("Data/" + ResourceName);
			}
			m_downloading = false;
			m_catalogue.Load(definition == null ? null : JSON.Deserialise(definition.text) as IDictionary<string, object>);
		}
	}
}
