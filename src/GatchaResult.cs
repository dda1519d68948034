/*
 * Serializable shapes for a gacha pull reply: a status code and message, the GC, GM and dust
 * counts, the granted items and a skill result. GatchaResult10 holds one items-and-skill entry per
 * pull for the multi-pull reply, and TutorialGachaBall carries a type and preset skills for a
 * tutorial ball. findHeroItem maps the granted item ids back to ItemPool entries.
 */
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class GatchaResult
{
    public int code;
    public string msg;
    public int GC;
    public int GM;
    public int dust;

    [System.Serializable]
    public struct ItemInfo
    {
        public string id;
        public string instanceId;
        public int amount;

        public ItemInfo(string _id, string _instanceId, int _amount)
        {
            this.id = _id;
            this.amount = _amount;
            this.instanceId = _instanceId;
        }
    }

    [System.Serializable]
    public struct SkillInfo
    {
        public string id;
        public int level;
        public int dust;
        public string superdustID;
        public int superdustAmount;
        public bool upgraded;

        public SkillInfo(string _id, int _level, int _dust, string _superdustID, int _superdustAmount, bool _upgraded)
        {
            this.id = _id;
            this.level = _level;
            this.dust = _dust;
            this.superdustID = _superdustID;
            this.superdustAmount = _superdustAmount;
            this.upgraded = _upgraded;
        }
    }

    public List<ItemInfo> itemsInfo;
    public SkillInfo skillInfo;

    /// <summary>
    /// Walks itemsInfo in order and resolves each id against the singleton ItemPool's items with
    /// List.Find, which gives null when no entry matches. The first match that is a HeroItem is
    /// returned, or null when none is.
    /// </summary>
    public Item findHeroItem()
    {
        foreach (GatchaResult.ItemInfo itemInfo in this.itemsInfo)
        {
            Item item = Singleton<ItemPool>.Instance.items.Find((Item it) => it.ItemId == itemInfo.id);
            if (item != null && item is HeroItem)
            {
                return item;
            }
        }

        return null;
    }
}

[System.Serializable]
public class GatchaResult10
{
    public int code;
    public string msg;
    public int GC;
    public int GM;
    public int dust;

    [System.Serializable]
    public struct ItemsInfo
    {
        /// <summary>
        /// Item ids are kept apart from their amounts here, unlike the ItemInfo entries of a single
        /// pull.
        /// </summary>
        public List<string> items;
        public List<int> amounts;
    }

    [System.Serializable]
    public struct SingleGachaInfo
    {
        public ItemsInfo itemsInfo;
        public GatchaResult.SkillInfo skillInfo;
    }

    public List<SingleGachaInfo> gachas;
}

[System.Serializable]
public class TutorialGachaBall
{
    public bool isFree = true;
    public string gachaType;
    public List<GatchaResult.SkillInfo> fakeSkill;
}
