// Stand-in for the engine's Mesh and MeshFilter: a mesh keeps its vertices, uvs and triangles; a filter keeps its mesh.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];

        internal Mesh(Mesh source)
        {
            m_Name = source.name;
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m_UV = (Vector2[])source.m_UV.Clone();
            m_Triangles = (int[])source.m_Triangles.Clone();
        }

        public Mesh() { }

        // Like the engine, these hand out and take copies.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; } }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(m_Vertices[0], Vector3.zero);
                foreach (var v in m_Vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        readonly HashSet<Mesh> m_Own = new HashSet<Mesh>();

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // As in the engine, reading mesh gives this filter its own copy of the shared mesh (or a new empty one).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Own.Add(m_Mesh = new Mesh());
                else if (!m_Own.Contains(m_Mesh)) m_Own.Add(m_Mesh = new Mesh(m_Mesh) { name = m_Mesh.name + " Instance" });
                return m_Mesh;
            }
            set { m_Mesh = value; if (value != null) m_Own.Add(value); }
        }
    }
}
