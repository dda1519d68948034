// Stand-in for the engine's Light and LightShadows: a light keeps its settings and lights nothing.
namespace UnityEngine
{
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        Color m_Color = Color.white;
        float m_Intensity = 1f;
        float m_BounceIntensity = 1f;
        float m_Range = 10f;
        LightShadows m_Shadows;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float bounceIntensity { get { return m_BounceIntensity; } set { m_BounceIntensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }
}
