// Stand-in for the engine's Material and Shader: a material keeps the shader and the property values set on it; shaders and global values are only remembered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, float> s_GlobalValues = new Dictionary<int, float>();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        // No shader is built in, so any name is found: one stand-in shader per name.
        public static Shader Find(string name)
        {
            lock (s_Found)
            {
                // Unity gives null for a shader name it does not know; here every name gives a
                // shader, the same one on each call, and a new one once the kept one has been
                // destroyed.
                if (!s_Found.TryGetValue(name, out var s) || s == null) s_Found[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) { lock (s_GlobalValues) s_GlobalValues[nameID] = value; }
        public static void SetGlobalInt(int nameID, int value) { SetGlobalFloat(nameID, value); }
        public static void EnableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Remove(keyword); }
    }

    public class Material : Object
    {
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        // One set property; a list of plain fields so that Instantiate copies it like the rest of the material.
        [Serializable]
        class Property
        {
            public int id;
            public Color color;
            public float value;
            public Texture texture;
            public Vector2 offset;
            public Vector2 scale = Vector2.one;
        }

        Shader m_Shader;
        List<Property> m_Properties = new List<Property>();

        Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            m_Name = source.name;
            m_Shader = source.m_Shader;
            foreach (var p in source.m_Properties)
                m_Properties.Add(new Property { id = p.id, color = p.color, value = p.value, texture = p.texture, offset = p.offset, scale = p.scale });
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTex); } set { SetTextureOffset(s_MainTex, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTex); } set { SetTextureScale(s_MainTex, value); } }

        Property Find(int id)
        {
            foreach (var p in m_Properties) if (p.id == id) return p;
            return null;
        }

        Property Set(int id)
        {
            var p = Find(id);
            if (p == null) m_Properties.Add(p = new Property { id = id });
            return p;
        }

        // With no shader source, a material has the properties that were set on it.
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Unity instead answers from the properties the shader declares, whether or not they were
        /// set.
        /// </summary>
        public bool HasProperty(int nameID) { return Find(nameID) != null; }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID).color = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset colour reads as default(Color), all zeros; Unity gives the shader's default
        /// value for the property.
        /// </summary>
        public Color GetColor(int nameID) { var p = Find(nameID); return p != null ? p.color : default(Color); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID).value = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset float reads as 0; Unity gives the shader's default value for the property.
        /// </summary>
        public float GetFloat(int nameID) { var p = Find(nameID); return p != null ? p.value : 0f; }

        // The engine keeps ints as floats.
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }

        public void SetTexture(int nameID, Texture value) { Set(nameID).texture = value; }
        public Texture GetTexture(int nameID) { var p = Find(nameID); return p != null ? p.texture : null; }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { Set(nameID).offset = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { var p = Find(nameID); return p != null ? p.offset : Vector2.zero; }
        public void SetTextureScale(int nameID, Vector2 value) { Set(nameID).scale = value; }
        public Vector2 GetTextureScale(int nameID) { var p = Find(nameID); return p != null ? p.scale : Vector2.one; }
    }
}
