// Stand-in for the engine's Projector: keeps its settings, projects nothing.
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        float m_FarClipPlane = 100f;

        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
    }
}
