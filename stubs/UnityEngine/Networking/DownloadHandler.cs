// Stand-in for Unity's download handlers: what a UnityWebRequest received, as bytes and text, or as
// an AssetBundle.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }

        internal virtual void Receive(byte[] bytes)
        {
            data = bytes;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        /// <summary>
        /// The url and crc are ignored here; Unity checks a nonzero crc against the downloaded
        /// bundle.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc)
        {
        }

        public AssetBundle assetBundle { get; private set; }

        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            assetBundle = AssetBundle.FromBytes(bytes);
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerAssetBundle;
            return handler == null ? null : handler.assetBundle;
        }
    }
}
