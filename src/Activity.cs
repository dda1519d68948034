using System;
using System.Collections.Generic;

/// <summary>
/// One rule of an event (EventActivity.activities). The static methods report what the player did
/// to every rule of the running events that counts it.
/// </summary>
[Serializable]
public abstract class Activity
{
    /// <summary>
    /// Identifies the rule within its event; the saved progress is matched by it.
    /// </summary>
    public string ruleID;

    /// <summary>
    /// The rules of type T in the events running now; none before the activity pool is ready.
    /// </summary>
    internal static IEnumerable<T> ActiveRules<T>() where T : Activity
    {
        ActivityPool pool = Singleton<ActivityPool>.Instance;
        if (pool == null || !pool.initialized)
            yield break;
        foreach (EventActivity eventActivity in pool.activities)
        {
            if (!eventActivity.isEventActive)
                continue;
            foreach (Activity activity in eventActivity.activities)
                if (activity is T rule)
                    yield return rule;
        }
    }

    public static void login_Add(int value)
    {
        foreach (Activity_Login rule in ActiveRules<Activity_Login>())
            rule.add(value);
    }

    public static void KillZombie_Add(string zombieName, int tier)
    {
        foreach (Activity_KillZombies rule in ActiveRules<Activity_KillZombies>())
            rule.add(zombieName, tier, 1);
    }

    public static void collectItem_Add(ItemType item, int amount)
    {
        foreach (Activity_Collection rule in ActiveRules<Activity_Collection>())
            rule.add(item, amount);
    }

    public static void consumeItem_Add(ItemType item, string param0, int amount)
    {
        foreach (Activity_Consume rule in ActiveRules<Activity_Consume>())
            rule.add(item, param0, amount);
    }

    /// <summary>
    /// Counts the potions drunk.
    /// </summary>
    public static void drinkXP_Add(List<ItemMetaData> usedXpPotions)
    {
        int amount = 0;
        foreach (ItemMetaData potion in usedXpPotions)
            amount += potion.amount;
        foreach (Activity_DrinkXP rule in ActiveRules<Activity_DrinkXP>())
            rule.add(amount);
    }

    public static void completeLevel_Add(int value, BattleController.Result result, HeroSequence heroSequence, int level, LevelMode levelMode, LevelDifficulty difficulty, int deaths, int skillUses, int damageReceived, int time)
    {
        foreach (Activity_CompleteLevel rule in ActiveRules<Activity_CompleteLevel>())
            rule.add(value, result, heroSequence, level, levelMode, difficulty, deaths, skillUses, damageReceived, time);
    }
}
