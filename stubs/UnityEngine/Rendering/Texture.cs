// Stand-in for the engine's Texture, Texture2D, Sprite and Font: assets that keep their size and parts, with no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Vector2 m_Pivot;

        public Vector2 pivot { get { return m_Pivot; } }

        // A sprite always lies on a texture; a placeholder sprite gets a blank one.
        public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D { name = name }); } }
    }

    public class Font : Object { }
}
