using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A reward: an item type and amount, with two type dependent parameters (a soul stone's hero id in
/// param_1; a power-up stone's genre and tier, a super dust's element and rarity in param_1 and
/// param_2). A struct, so copies taken from lists are written back by index.
/// </summary>
[Serializable]
public struct Reward
{
    /// <summary>
    /// No reward: type none, amount 0.
    /// </summary>
    public static readonly Reward None = new Reward();

    public ItemType myRewardType;
    public int amount;
    public string param_1;
    public string param_2;

    public Reward(ItemType type, int _amount)
    {
        myRewardType = type;
        amount = _amount;
        param_1 = string.Empty;
        param_2 = string.Empty;
    }

    public Reward(ItemType type, int _amount, string _param_1) : this(type, _amount)
    {
        param_1 = _param_1;
    }

    public Reward(ItemType type, int _amount, string _param_1, string _param_2) : this(type, _amount)
    {
        param_1 = _param_1;
        param_2 = _param_2;
    }

    /// <summary>
    /// Types the player holds as virtual currency (PlayFabManager.CurrencyToCCode has a code for
    /// each); everything else is an item.
    /// </summary>
    public bool isCurrency
    {
        get
        {
            switch (myRewardType)
            {
                case ItemType.gold:
                case ItemType.gems:
                case ItemType.vitality:
                case ItemType.realMoney:
                case ItemType.survivalTicket:
                case ItemType.weeklyTicket:
                case ItemType.dailyScore:
                case ItemType.skillDust:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Item clusters (anything but currencies) always drop, scaled by the vitality multiplier;
    /// currency values are not scaled.
    /// </summary>
    public bool IsRewardMustDrop()
    {
        return !isCurrency;
    }

    /// <summary>
    /// Same type and parameters, so the two can be added into one.
    /// </summary>
    public static bool isSameReward(Reward a, Reward b)
    {
        return a.myRewardType == b.myRewardType && a.param_1 == b.param_1 && a.param_2 == b.param_2;
    }

    /// <summary>
    /// a's reward with both amounts added.
    /// </summary>
    public static Reward operator +(Reward a, Reward b)
    {
        a.amount += b.amount;
        return a;
    }

    /// <summary>
    /// Rolls each random reward into a concrete one (random hero stones into a soul stone of a hero,
    /// random power-up stones into a stone of a random genre and a tier within the type's bounds);
    /// other rewards are passed on as they are.
    /// </summary>
    public static List<combinedReward> generateRandomRewards(List<Reward> rewards)
    {
        List<combinedReward> result = new List<combinedReward>(rewards.Count);
        foreach (Reward reward in rewards)
        {
            Reward rolled;
            bool random = TryRoll(reward, out rolled);
            result.Add(new combinedReward(random ? rolled : reward, random));
        }
        return result;
    }

    private static bool TryRoll(Reward reward, out Reward rolled)
    {
        rolled = reward;
        string typeName = reward.myRewardType.ToString();
        if (reward.myRewardType == ItemType.randomHeroStone || reward.myRewardType == ItemType.randomHeroStone_Owned
            || reward.myRewardType == ItemType.randomHeroStone_Upgradeable)
        {
            List<Hero> heros = reward.myRewardType == ItemType.randomHeroStone
                ? Singleton<HeroPool>.Instance.GetAllHeros(h => h.IsAvailable)
                : Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.FindAll(h => !h.IsBorrowed);
            if (heros == null || heros.Count == 0)
                return false;
            Hero hero = heros[UnityEngine.Random.Range(0, heros.Count)];
            rolled = new Reward(ItemType.soulStone, reward.amount, hero.ID.ToString());
            return true;
        }
        if (typeName.StartsWith("random") && typeName.Contains("PUStone_"))
        {
            string[] bounds = typeName.Split('_');
            int lower, upper;
            if (bounds.Length != 3 || !int.TryParse(bounds[1], out lower) || !int.TryParse(bounds[2], out upper))
                return false;
            List<PowerUp.Attributes> powerups = Singleton<PowerupPool>.Instance.powerups.FindAll(p => p.isAvailableToPlayer);
            if (powerups.Count == 0)
                return false;
            PowerUp.Genre genre = powerups[UnityEngine.Random.Range(0, powerups.Count)].genre;
            int tier = UnityEngine.Random.Range(lower, upper + 1);
            rolled = new Reward(ItemType.powerupStone, reward.amount, genre.ToString(), tier.ToString());
            return true;
        }
        return false;
    }
}
