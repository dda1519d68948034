using System;
using UnityEngine;

/// <summary>
/// The root of a costume prefab: the skin that replaces the hero's model, the materials for the
/// hero's renderer groups and the props for its anchors (matched by id), and the buff the costume
/// gives in battle.
/// </summary>
public class CostumeLogic : MonoBehaviour
{
    [Serializable]
    public struct MaterialData
    {
        public string id;
        public Material material;
    }

    [Serializable]
    public struct PropData
    {
        public string id;
        public GameObject prop;
    }

    public bool overrideSkin;
    public GameObject overrideSkinPrefab;
    public MaterialData[] materialDataArray = new MaterialData[0];
    public PropData[] propDataArray = new PropData[0];
    public Buff buff;

    public Buff CurrentBuff => buff;
}
