// Stand-in for the engine's Resources and TextAsset: data files the program ships (AppContext.BaseDirectory/Resources/<path>.<ext>) load
// as TextAssets; any other asset is a blank placeholder of the asked type (a prefab: a GameObject asset named after the path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd(); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached) && cached != null) return cached;
            string name = Path.GetFileName(path);
            string file = FindFile(path);
            Object asset;
            if (file != null && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
            else if (type == typeof(TextAsset)) return null;
            else if (type == typeof(Object) || type == typeof(GameObject)) asset = new GameObject(name, true);
            else if (typeof(Component).IsAssignableFrom(type)) asset = World.AddComponent(new GameObject(name, true), type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
            else asset = type.IsAbstract ? null : (Object)Activator.CreateInstance(type, true);
            if (asset == null) return null;
            asset.name = name;
            s_Cache[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            // The request is already done when it is returned; in Unity a ResourceRequest finishes
            // on a later frame.
            r.Complete();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var kv in new List<KeyValuePair<string, Object>>(s_Cache))
                if (ReferenceEquals(kv.Value, assetToUnload)) s_Cache.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded in this stub; Unity frees the assets that nothing references.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void ClearCache() { s_Cache.Clear(); }

        // The shipped file whose name without extension is the path's last part.
        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")) return f;
            return null;
        }
    }
}
