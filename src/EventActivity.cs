using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An event: its texts, icon, when it runs (between startDate and endDate, and on the marked
/// weekdays when any is marked) and its rules. The static methods sum the passive bonuses of the
/// events running now.
/// </summary>
[Serializable]
public class EventActivity
{
    [Serializable]
    public class LocalizedText
    {
        public Language language;
        public string text;
    }

    public string eventID;
    public string iconPath;
    public List<LocalizedText> names = new List<LocalizedText>();
    public List<LocalizedText> descs = new List<LocalizedText>();

    public customDate startDate = new customDate();
    public customDate endDate = new customDate(2099, 12, 31, 23, 59, 59);
    public bool displayTimeRemaining = true;
    /// <summary>
    /// 1 marks a weekday the event runs on; with none marked it runs every day.
    /// </summary>
    public int Mo, Tu, We, Th, Fr, Sa, Su;

    public List<Activity> activities = new List<Activity>();

    /// <summary>
    /// The server's time once it is known, else the device's (UTC).
    /// </summary>
    public static DateTime Now
    {
        get
        {
            ActivityPool pool = Singleton<ActivityPool>.Instance;
            if (pool != null && pool.canUpdateActivities)
                return GlobalGameController.startDateTime + Singleton<PlayFabManager>.Instance.currentServerTime;
            return DateTime.UtcNow;
        }
    }

    private bool IsWeekly => Mo == 1 || Tu == 1 || We == 1 || Th == 1 || Fr == 1 || Sa == 1 || Su == 1;

    private bool RunsOn(DayOfWeek day)
    {
        switch (day)
        {
            case DayOfWeek.Monday: return Mo == 1;
            case DayOfWeek.Tuesday: return Tu == 1;
            case DayOfWeek.Wednesday: return We == 1;
            case DayOfWeek.Thursday: return Th == 1;
            case DayOfWeek.Friday: return Fr == 1;
            case DayOfWeek.Saturday: return Sa == 1;
            default: return Su == 1;
        }
    }

    public bool isEventActive
    {
        get
        {
            DateTime now = Now;
            if (now < startDate.ToDateTime() || now >= endDate.ToDateTime())
                return false;
            return !IsWeekly || RunsOn(now.DayOfWeek);
        }
    }

    /// <summary>
    /// Seconds until the event stops: the end of today for a weekday event, else its end date.
    /// </summary>
    public float timeRemaining()
    {
        DateTime now = Now;
        DateTime end = endDate.ToDateTime();
        if (IsWeekly && now.Date.AddDays(1) < end)
            end = now.Date.AddDays(1);
        return Mathf.Max(0f, (float)(end - now).TotalSeconds);
    }

    /// <summary>
    /// Every reward of every rule has been claimed (an event of passive bonuses alone never is).
    /// </summary>
    public bool isComplete()
    {
        bool hasRewards = false;
        foreach (Activity activity in activities)
        {
            Activity_PlayerAction rule = activity as Activity_PlayerAction;
            if (rule == null || rule.myRewards.Count == 0)
                continue;
            hasRewards = true;
            if (!rule.isComplete())
                return false;
        }
        return hasRewards;
    }

    /// <summary>
    /// Tiers of the event's rules that are reached and not yet claimed.
    /// </summary>
    public int numberClaimableSubEvents()
    {
        int amount = 0;
        foreach (Activity activity in activities)
            if (activity is Activity_PlayerAction rule)
                amount += rule.numberClaimableTiers();
        return amount;
    }

    public string getName(Language language)
    {
        return GetText(names, language);
    }

    public string getDesc(Language language)
    {
        return GetText(descs, language);
    }

    /// <summary>
    /// The text in that language, else in English, else the first one.
    /// </summary>
    private static string GetText(List<LocalizedText> texts, Language language)
    {
        LocalizedText text = texts.Find(t => t.language == language) ?? texts.Find(t => t.language == Language.enUS);
        if (text == null && texts.Count > 0)
            text = texts[0];
        return text != null ? text.text : string.Empty;
    }

    /// <summary>
    /// The summed bonus share of the multiplier over the running events (0 when none).
    /// </summary>
    public static float totalGlobalMultiplierBonus(globalMultiplier multiplier)
    {
        float total = 0f;
        foreach (Activity_PassiveBonus bonus in Activity.ActiveRules<Activity_PassiveBonus>())
            foreach (Activity_PassiveBonus.GlobalMultiplierBonus multiplierBonus in bonus.globalBonuses)
                if (multiplierBonus.multiplier == multiplier)
                    total += multiplierBonus.bonus;
        return total;
    }

    private static readonly Dictionary<Hero, List<KeyValuePair<CustomAttribute, AttributeModifier>>> appliedBonuses = new Dictionary<Hero, List<KeyValuePair<CustomAttribute, AttributeModifier>>>();

    /// <summary>
    /// Puts the running events' attribute bonuses on the hero, replacing those put on it before.
    /// </summary>
    public static void applyCharacterAttributeBonuses(Hero hero)
    {
        List<KeyValuePair<CustomAttribute, AttributeModifier>> applied;
        if (appliedBonuses.TryGetValue(hero, out applied))
            foreach (var pair in applied)
                pair.Key.RemoveModifier(pair.Value);
        applied = new List<KeyValuePair<CustomAttribute, AttributeModifier>>();
        appliedBonuses[hero] = applied;

        foreach (Activity_PassiveBonus bonus in Activity.ActiveRules<Activity_PassiveBonus>())
        {
            foreach (Activity_PassiveBonus.AttributeBonus attributeBonus in bonus.attributeBonuses)
            {
                CustomAttribute attribute = hero.GetAttribute((int)attributeBonus.attribute);
                if (attribute == null)
                    continue;
                AttributeModifier modifier = new AttributeModifier(1f + attributeBonus.bonus, AttributeModifierAlgorithmType.LinearMultiplication);
                attribute.AddModifier(modifier);
                applied.Add(new KeyValuePair<CustomAttribute, AttributeModifier>(attribute, modifier));
            }
        }
    }
}
