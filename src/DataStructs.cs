/*
 * Plain data containers: dialog scripts grouped by level name or level id, a level-finish
 * response, store, maintenance and login info, tutorial pointer setup, reward and drop lists tied
 * to a phase, star-rating grades, and spawn and zombie override settings. All but
 * SpawnPinballParam carry [Serializable], so Unity can serialize their public fields. Because
 * these are structs, assigning one copies its fields, but List and array fields still point at the
 * same collection, so editing Dialogs or rewardList through one copy is seen through every copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct InGameDialogData
{
    /// <summary>
    /// Keyed by level name, while InMapDialogData below is keyed by the integer LevelID.
    /// </summary>
    public string LevelName;
    public List<SingleTimeDialogData> Dialogs;
}

[Serializable]
public struct InMapDialogData
{
    public int LevelID;
    public List<SingleTimeDialogData> Dialogs;
}

/// <summary>
/// Declared internal, so only code in the same assembly can use this response shape.
/// </summary>
[Serializable]
internal struct LevelFinishResponse
{
    public int code;
    public string msg;
    public List<ItemMetaData> inventory;
    public int GC;
    public int GM;
}

[Serializable]
public struct LimitedStoreItemMeta
{
    public string itemId;
    public string currencyType;
}

[Serializable]
public struct MTInfo
{
    public bool isMaintenance;
    public string msgCN;
    public string msgEN;
    public string[] us;
    public string[] versions;
}

[Serializable]
public struct MessageDataItem
{
    public int mid;
    public MessageDataValue value;
}

[Serializable]
public struct PlayerDeviceLoginInfo
{
    public string deviceId;
    public int totalDays;
}

[Serializable]
public struct PointTypeTutorialData
{
    public TutorialType type;
    public List<GameObject> objectsInOrder;
    public List<Vector3> fingerOffsets;
}

[Serializable]
public struct RewardListData
{
    public List<Reward> rewardList;
}

[Serializable]
public struct SingleTimeDialogData
{
    public string Topic;
    public List<SingleDialogData> Dialogs;
}

/// <summary>
/// Not marked [Serializable], so Unity does not serialize it; it carries runtime references such as
/// the parent Transform and the owning Character.
/// </summary>
public struct SpawnPinballParam
{
    public string name;
    public GameObject prefab;
    public Vector3 position;
    public Vector3 rotation;
    public Transform parent;
    public Character owner;
    public bool isClone;
    public bool isBallifyClone;
    public bool symbiosisWithMainball;
    public bool dontDestroyOnDisappear;
    public bool onGround;
}

[Serializable]
public struct SpawnedItem
{
    public float ratio;
    public GameObject prefab;
    public int amount;
}

[Serializable]
public struct SpecifiedDaymomentAtPhase
{
    public int phase;
    public DayMoment moment;
}

[Serializable]
public struct SpecifiedRewardAtPhase
{
    public int phase;
    public List<DropItemInfo> dropItemInfoList;
}

[Serializable]
public struct StarRatingCollectiveData
{
    public Rating rating_deadTimes;
    public Rating rating_duration;
    public Rating rating_damageTaken;
    public Rating rating_combo;
    public Rating rating_ballDrop;
    public Rating rating_directHit;

    /// <summary>
    /// Nested enum, so outside code writes StarRatingCollectiveData.Rating; A has underlying value
    /// 0 and E has 4.
    /// </summary>
    public enum Rating
    {
        A,
        B,
        C,
        D,
        E
    }
}

[Serializable]
public struct SystemGiftData
{
    public string reasonEN;
    public string reasonZH;
    public List<GenericKeyIntPair> gifts;
}

[Serializable]
public struct ZombieOverrideConfigurationData
{
    public bool doOverrideTier;
    /// <summary>
    /// Range(1, 3) limits the inspector field to tiers 1 through 3, but values assigned from code
    /// are not clamped by it.
    /// </summary>
    [Range(1, 3)]
    public int overrideTier;
    public bool doOverrideElement;
    public ElementType overrideElement;
}
