// Stand-in for the engine's Rigidbody2D: keeps mass and drag; forces simulate nothing.
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        float m_Mass = 1f;
        float m_LinearDrag;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_LinearDrag; } set { m_LinearDrag = value; } }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { }
    }
}
