/*
 * Collects shared enums and two serializable structs covering controller stages, time of day,
 * easing, extents, equipment, errors, priorities, friend messages, board sizes, ratings and hit
 * strength. Enums without explicit values number their members from zero in declaration order, so
 * inserting or reordering members shifts every later value, including values Unity has already
 * serialized into scenes or assets. Enums with explicit values keep their numbers when reordered.
 */
using UnityEngine;

public enum ControllerStage
{
    none, prebattle, postbattle, login
}

public enum DayMoment
{
    morning, noon, dusk, night, rainy, template02, template03, template04, template05, template06, template07, template08, template09, template010
}

public enum EaseType
{
    none, easeInQuad, easeOutQuad, easeInOutQuad, easeInOutExpo
}

[System.Serializable]
public enum Extent
{
    /// <summary>
    /// none is 0 and the five levels run from 1 to 5, so numeric comparison orders them from Least
    /// to Greatest.
    /// </summary>
    none = 0,
    Least = 1,
    Less = 2,
    Medium = 3,
    Great = 4,
    Greatest = 5,
}

public enum CleanOozeLevel
{
    none, normal, strong, super
}

public enum EnemyType
{
    none, Zombie_Male, Zombie_Male_Boy, Zombie_Male_Farmer01, Zombie_Male_Key, Zombie_Male_Warrior01, Zombie_Male_Warrior02
}

public enum EquipableSlot
{
    none, leftHand, rightHand, twoHand
}

public enum EquipmentState
{
    Init, Equipped, Unequipped, Broken
}

public enum Errors
{
    failedAccessToInternet, failedAccessToServer, severRequestTimeout
}

public enum FaintPriority
{
    /// <summary>
    /// Implicit values 0 to 4 order priority from Least to Most.
    /// </summary>
    Least, Less, Medium, More, Most
}

public enum FlipperTypes
{
    normal, kicker, clone
}

public enum Formation
{
    none, snake
}

[System.Serializable]
public enum FriendMessageType
{
    /// <summary>
    /// Delete is -1 and SystemGift is 101, outside the 0 to 24 range of the other message types.
    /// </summary>
    Delete = -1,
    PureText = 0,
    FriendRequest = 1,
    VitalityRequest = 2,
    SurvivalTicketRequest = 3,
    WeeklyTicketRequest = 4,
    Chat = 5,
    VitalityOffer = 6,
    STicketOffer = 7,
    WTicketOffer = 8,
    GiftRequest = 9,
    GiftOffer = 10,
    gold68 = 11,
    gold168 = 12,
    gold268 = 13,
    gold668 = 14,
    gold1888 = 15,
    xp5small = 16,
    xp5medium = 17,
    xp5large = 18,
    gem1 = 19,
    gem2 = 20,
    gem3 = 21,
    gem5 = 22,
    vt2 = 23,
    vt4 = 24,
    SystemGift = 101,
}

public enum GameBoardSize
{
    Small, Medium, Large
}

public enum GlobalGameStatus
{
    initializing, map, battle
}

public enum HealingLevel
{
    None, Low, Medium, High
}

public enum HeroAttributeRating
{
    /// <summary>
    /// S has the value 0 and D has 4, so a smaller value means a higher rating.
    /// </summary>
    S, A, B, C, D
}

[System.Serializable]
public struct HeroAvtPair
{
    public int id;
    public Sprite avt;
}

[System.Serializable]
public struct HeroXpTier
{
    public int xp;
    public int tier;
}

public enum HitDegree
{
    light = 0,
    mid = 1,
    heavy = 2,
    /// <summary>
    /// super is 99, which leaves a gap after heavy at 2.
    /// </summary>
    super = 99,
}
