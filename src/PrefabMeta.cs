using System;
using UnityEngine;

/// <summary>
/// Names a prefab: its name and genre, from which its resource path is built.
/// </summary>
public class PrefabMeta : MonoBehaviour
{
    [Serializable]
    public class Data
    {
        public string name;
        public PrefabsGenre genre;
    }

    public Data m_Data = new Data();
}
