// Stand-in for the engine's Animator, AnimatorStateInfo and AnimatorUpdateMode: keeps its parameters and the state last played on each layer; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        // No clip is loaded, so a state lasts no time.
        public float length { get { return 0f; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_ShortName; }
    }

    public class Animator : Behaviour
    {
        static readonly uint[] s_Crc = MakeCrcTable();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        float m_Speed = 1f;
        AnimatorUpdateMode m_UpdateMode;
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        // The CRC-32 of the name, as the engine hashes state and parameter names; the name is remembered so a state played by hash is known by name too.
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            int h = (int)(c ^ 0xFFFFFFFFu);
            lock (s_Names) s_Names[h] = name;
            return h;
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
        public bool isInitialized { get { return isActiveAndEnabled; } }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A trigger is stored as a bool that stays set until ResetTrigger, whereas in Unity a
        /// transition that uses a trigger clears it.
        /// </summary>
        public void SetTrigger(int id) { m_Bools[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Bools[id] = false; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Floats.TryGetValue(id, out var v) ? v : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        // The state becomes the layer's current one at once: a full path "Layer.State" or a state of the base layer.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Here a negative layer means layer 0 and normalizedTime is ignored, while Unity's -1
            // plays the first state with that name on any layer and can start it part way through.
            if (layer < 0) layer = 0;
            string name;
            lock (s_Names) s_Names.TryGetValue(stateNameHash, out name);
            var info = new AnimatorStateInfo { m_FullPath = stateNameHash, m_ShortName = stateNameHash };
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                if (dot >= 0) info.m_ShortName = StringToHash(name.Substring(dot + 1));
                else if (layer == 0) info.m_FullPath = StringToHash("Base Layer." + name);
            }
            m_States[layer] = info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // A layer on which nothing was played gives an all-zero info here, whereas Unity
            // reports the layer's default state.
            return m_States.TryGetValue(layerIndex, out var info) ? info : default(AnimatorStateInfo);
        }
    }
}
