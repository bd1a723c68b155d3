using System.Collections;

namespace MelriLor.Store
{
	/// <summary>
	/// Fetches a catalogue definition and hands it to ProductCatalogue.Load; run as a coroutine.
	/// </summary>
	public interface IProductCatalogueDownloader
	{
		IEnumerator Download();
	}
}
