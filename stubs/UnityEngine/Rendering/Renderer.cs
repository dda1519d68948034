// Stand-in for the engine's Renderer and its kinds (mesh, skinned mesh, line, trail): keep their materials and settings, draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        // Materials this renderer made for itself (or was given through material/materials); those are not copied again.
        readonly HashSet<Material> m_Own = new HashSet<Material>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // Reading material/materials gives this renderer its own copies of the shared ones, as the engine does.
        public Material material
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; if (value != null) m_Own.Add(value); }
        }

        public Material[] materials
        {
            get
            {
                if (m_Materials == null) return new Material[0];
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (var m in m_Materials) if (m != null) m_Own.Add(m);
            }
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || m_Own.Contains(m)) return m;
            var copy = new Material(m);
            copy.name = m.name + " (Instance)";
            m_Own.Add(copy);
            return m_Materials[i] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        // As in the engine, an index past the line's points changes nothing.
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i]; }
    }

    public class TrailRenderer : Renderer
    {
        float m_Time = 5f;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public void Clear() { }
    }
}
