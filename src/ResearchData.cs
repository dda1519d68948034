using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Serialized for the inspector and XML; the Header and HideInInspector tags only change the
/// inspector.
/// </summary>
[System.Serializable]
public class ResearchData {

    [Header("Classification")]
    public string id;
    public researchType rType;
    public researchGroupType rgType;

    [Header("Flags")]
    public bool isAvailable = false;
    [HideInInspector]
    public int goldCostPerUpgrade;
    public bool hasGeneralCondition = true;

    [Header("Icon, Prefab stuff")]
    public string iconPath;
    public string prefabPath;
    [XmlArray(elementName:"ModelOffset"), XmlArrayItem("value")]
    public List<float> modelOffsetXYZ = new List<float>(3);
    public float scale = 1;

    [Header("Research Conditions")]
    //Raw data
    public ConditionUpgrade[] upgradeList;

    // Get string for name of research
    public string getName() {
        // Text lookups index the dictionary directly and throw when the key is missing.
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchName_" + this.id];
    }

    // Get string for description of the research
    public string getDescription() {
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchDescription_" + this.id];
    }

    // Get special conditional description
    public string getSpecialDescription()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchSpecialDesc_" + this.id];
    }

    // Get the text that details what needs to be done to upgrade the card
    public string getCondition()
    {
        // Returns empty instead of looking up a key when there is no general condition.
        if (hasGeneralCondition)
            return Singleton<TextDatabase>.Instance.uielementDict["ResearchCondition_" + this.id];
        return string.Empty;
    }

}

// Structure that stores a single condition for upgrade
[System.Serializable]
public class ConditionUpgrade
{
    public int needed;
    public upgradeType paramEnum;
    public string paramValue;
    public string name;

    // Get string that describes the upgrade conditions
    public string getDescription()
    {
        string descriptionFormat = string.Empty;
        // A missing key leaves descriptionFormat null, so the method returns empty.
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(name, out descriptionFormat);
        if (!string.IsNullOrEmpty(descriptionFormat))
            return string.Format(descriptionFormat,paramValue.ToString());
        return string.Empty;
    }
}
