// Stand-in for the engine's Transform: the hierarchy (parent, children, siblings, Find); position/rotation/scale are in Transform.Space.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_Children.Count; } }
        /// <summary>
        /// This only stores the value it is given and has no effect on the hierarchy, unlike Unity,
        /// where it sets how much memory the transform hierarchy reserves.
        /// </summary>
        public int hierarchyCapacity { get; set; }

        public Transform GetChild(int index) { return m_Children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent || m_Destroyed) return;
            for (var a = p; a != null; a = a.m_Parent) if (a == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            var go = m_GameObject;
            bool wasActive = go.activeInHierarchy;
            var scene = go.Root.m_Scene;
            Attach(p, worldPositionStays);
            go.m_Scene = p != null ? null : scene;
            World.ActiveChanged(go, wasActive);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                if (part == "..") found = t.m_Parent;
                else foreach (var c in t.m_Children) if (c.m_GameObject.m_Name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        // Puts this transform in old's place (the engine's swap of Transform for a subclass such as RectTransform).
        internal void TakeOver(Transform old)
        {
            var go = old.m_GameObject;
            m_GameObject = go;
            CopySpace(old, false);
            m_Parent = old.m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            foreach (var c in old.m_Children) { c.m_Parent = this; m_Children.Add(c); }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = this;
            go.m_Transform = this;
            old.m_Destroyed = true;
        }

        List<Transform> Siblings { get { return m_Parent != null ? m_Parent.m_Children : World.RootsOf(m_GameObject.Root.m_Scene); } }

        public int GetSiblingIndex() { return Siblings.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub; Unity also reorders root objects
            // within their scene.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
    }
}
