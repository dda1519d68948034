using System;
using System.Collections.Generic;

/// <summary>
/// Device-side player record (login, settings, local histories), written by PlayerSaveIO to its own
/// JSON file beside the save. Public fields only, so JsonUtility keeps every one of them.
/// </summary>
[Serializable]
public class PlayerMetaInfo
{
    public enum LoginMethod
    {
        playfab, deviceId, nativeSocial
    }

    // Login
    public LoginMethod loginMethod;
    public bool useSocialAccount;
    public bool useDeviceId;
    public string savedID;
    public string savedDeviceId;
    public string savedUsername;
    public string savedPassword;
    public string savedEmail;
    public string savedDisplayName;
    public string savedSignature;
    public string savedTitle;
    public string savedAppVersion;
    public uint localUserTitleDataVersion;

    // Settings
    public Language language;
    public bool autoAssignedLanguage;
    public GlobalGameController.GraphicQuality graphicQuality = GlobalGameController.GraphicQuality.high;
    public GlobalGameController.ShadowQuality shadowQuality;
    public bool autoAssignedGraphicQuality;
    public bool showDetailedBattleInfo;
    public bool showHeroStoneDot;

    // Time records, in seconds
    public int timeInvestment;
    public double realTimeCreation;
    /// <summary>
    /// Server day of the last daily reset seen.
    /// </summary>
    public int dailyTimestamp;

    // Analytics
    public List<string> analyticToggleList = new List<string>();
    public List<int> analyticTimeList = new List<int>();

    // Seen histories
    public List<string> newsHistoryList = new List<string>();
    public List<string> playerEventActivityHistoryList = new List<string>();
    public List<string> bundlePromoHistoryList = new List<string>();

    // Promotions
    public float[] promotionConditionList;
    public int promotion_playerLoseAmount;
    public bool promotion_FirstPaymentPoint;
    public bool promotion_SecondPaymentPoint;
    public bool promotion_ThirdPaymentPoint;
    public int expiredBorrowedHero;
}
