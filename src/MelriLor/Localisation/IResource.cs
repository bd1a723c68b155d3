namespace MelriLor.Localisation
{
    /// <summary>
    /// Somewhere an asset can be loaded from: the Resources folder or an asset bundle. A name
    /// picks a sub-asset, such as one sprite of a sheet.
    /// </summary>
    public interface IResource
    {
        T LoadAsset<T>() where T : UnityEngine.Object;
        T LoadAsset<T>(string name) where T : UnityEngine.Object;
    }
}
