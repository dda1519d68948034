// Stand-in for the engine's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): keeps the colour and skin settings, draws nothing.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        GUIStyle m_Box = new GUIStyle();

        public GUIStyle box { get { return m_Box; } set { m_Box = value; } }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float m_Height;
        internal GUILayoutOption(float height) { m_Height = height; }
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// With none set, a new blank skin is made on first read and kept from then on; Unity
        /// instead gives its built-in skin.
        /// </summary>
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); } set { s_Skin = value; } }

        public static void Label(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Space(float pixels) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
    }
}
