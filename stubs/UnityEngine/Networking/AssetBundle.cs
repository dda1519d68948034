// Stand-in for the engine's asset bundles, WWW and the bundle cache: a bundle read from a file holds no assets the stand-in can load.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal AssetBundle(string url) { name = url; }

        public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest(null, new Object[0]); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return new AssetBundleRequest(null, new Object[0]); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleManifest : Object { }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset, Object[] allAssets) { this.asset = asset; this.allAssets = allAssets; Complete(); }
        public Object asset { get; private set; }
        public Object[] allAssets { get; private set; }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    // Ends at once, as a finished download: the file's contents, or the error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] m_Data;
        readonly string m_Url;
        AssetBundle m_Bundle;

        public WWW(string url) { m_Url = url; string err; m_Data = WebFetch.Read(url, out err); error = err; }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public string text { get { return m_Data == null ? "" : System.Text.Encoding.UTF8.GetString(m_Data); } }
        public AssetBundle assetBundle { get { if (m_Bundle == null && m_Data != null) m_Bundle = new AssetBundle(m_Url); return m_Bundle; } }

        public void Dispose() { }
    }
}
