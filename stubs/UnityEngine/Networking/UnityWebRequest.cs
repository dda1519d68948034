// Stand-in for the engine's web requests (UnityEngine.Networking): there is no network, so a request to a host ends with its error set; a file path (file:// or plain) reads the file.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isError { get { return error != null; } }

        public void SetRequestHeader(string name, string value) { }

        // Ends at once: the file's bytes go to the download handler, or the error is set.
        public AsyncOperation Send()
        {
            string err;
            var data = WebFetch.Read(url, out err);
            error = err;
            if (data != null && downloadHandler != null) downloadHandler.Receive(data, url);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public void Dispose() { }
    }

    public abstract class DownloadHandler
    {
        byte[] m_Data;
        public string text { get { return m_Data == null ? null : System.Text.Encoding.UTF8.GetString(m_Data); } }
        internal virtual void Receive(byte[] bytes, string url) { m_Data = bytes; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }
        public AssetBundle assetBundle { get; private set; }
        internal override void Receive(byte[] bytes, string url) { base.Receive(bytes, url); assetBundle = new AssetBundle(url); }
    }

    // Reads what a URL names: a file for file:// or a plain path; any other scheme needs the network, which there is none of.
    internal static class WebFetch
    {
        internal static byte[] Read(string url, out string error)
        {
            error = null;
            string path = url ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = Uri.UnescapeDataString(path.Substring(7));
            else if (path.Contains("://")) { error = "Cannot connect to destination host"; return null; }
            try { return File.ReadAllBytes(path); }
            catch (Exception e) { error = "Cannot read " + url + ": " + e.Message; return null; }
        }
    }
}
