// Stand-in for the engine's Joint, HingeJoint, JointMotor and JointSpring: keep their settings, drive nothing.
namespace UnityEngine
{
    public struct JointMotor
    {
        public float targetVelocity;
        public float force;
    }

    public struct JointSpring
    {
        public float targetPosition;
    }

    public class Joint : Component
    {
        Vector3 m_Anchor;

        public Vector3 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
    }

    public class HingeJoint : Joint
    {
        JointMotor m_Motor;
        bool m_UseMotor;

        public JointMotor motor { get { return m_Motor; } set { m_Motor = value; } }
        public bool useMotor { get { return m_UseMotor; } set { m_UseMotor = value; } }
    }
}
