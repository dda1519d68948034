/*
 * Hero character item. Init reads the hero number from the "id" custom data, and the description
 * looks up localized text keyed on that number.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class HeroItem : Item
{
    public int heroID;
    public HeroItem()
    {
        this.type = ItemType.HeroCharacter;
    }

    public override void Init()
    {
        base.Init();
        string soj = string.Empty;
        if (this.customDataDictionary.TryGetValue("id", out soj))
        {
            // A non-numeric value leaves heroID at 0, since TryParse writes 0 on failure.
            int.TryParse(soj,out this.heroID);
        }
    }

    public override string GetDescription
    {
        get
        {
            string strKey = string.Empty;
            // Hero 12 looks up "12_d". A text that is not a valid format string is returned as it
            // stands.
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(string.Format("{0}_d", this.heroID), out strKey))
            {
                
                try
                {
                    return string.Format(strKey, this.heroID);
                } catch(System.FormatException)
                {
                    return strKey;
                }
            }
            return base.Description;
        }
    }
}
