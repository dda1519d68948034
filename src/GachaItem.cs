/*
 * Gacha item whose id is "gacha_" plus a gacha type. The constructor starts the type at "normal",
 * and Init, after the base setup, replaces it with the "GachaType" custom data value.
 */
using System;
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class GachaItem : Item
{
    public string gachaType;
    public GachaItem()
    {
        this.gachaType = "normal";
        this.Type = ItemType.gacha;
        this.ItemId = string.Format("{0}{1}", "gacha_", this.gachaType);
    }

    public override void Init()
    {
        base.Init();
        string customGachaType;
        // A missing key falls back to "normal", giving "gacha_normal"; a value of "event" would
        // give "gacha_event".
        if (!this.customDataDictionary.TryGetValue("GachaType", out customGachaType))
        {
            this.gachaType = "normal";
            customGachaType = this.gachaType;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH)) { 
                Debug.LogError("UNABLE TO FIND GachaType in Custom Data");
            }
        }
        this.gachaType = customGachaType;
        this.ItemId = string.Format("{0}{1}", "gacha_", customGachaType);
    }
}
