// Stand-in for the engine's Collider and its kinds (box, sphere, capsule, mesh): keeps their settings and gives world bounds from the shape and its transform.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>(true) : null; } }

        // The shape's own box in local space; the kinds override it.
        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                // The box is computed even for a disabled collider, where Unity gives an empty
                // box; it is the world box around the eight transformed corners of the local box.
                Bounds local = LocalBounds;
                Vector3 c = local.center, e = local.extents;
                Bounds world = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalBounds { get { return new Bounds(m_Center, m_Size); } }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        /// <summary>
        /// The sphere is made a box before it is transformed, so a rotated sphere gets a larger
        /// world box than Unity's, which stays tight around the sphere.
        /// </summary>
        internal override Bounds LocalBounds { get { return new Bounds(m_Center, Vector3.one * (2f * m_Radius)); } }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }
        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * (2f * m_Radius);
                size[m_Direction] = Mathf.Max(m_Height, 2f * m_Radius);
                return new Bounds(m_Center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        internal override Bounds LocalBounds { get { return m_Mesh != null ? m_Mesh.bounds : base.LocalBounds; } }
    }
}
