using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Keeps the server in step with a battle: the requests sent before it (paying its costs and saving
/// the data), the level finish sent after it (with the rewards, doubled once a bonus video is
/// watched), and the hero data uploads the map waits for.
/// </summary>
public class CommunicationController : Singleton<CommunicationController>
{
    /// <summary>
    /// False once a request sent before the battle has failed, until it is sent again successfully.
    /// </summary>
    public bool preRequestsAllSuccess = true;
    public bool heroDataTransferring;
    /// <summary>
    /// Pending icons shown while hero data is uploading; removed when the upload ends.
    /// </summary>
    public List<GameObject> heroDataPendingIconList = new List<GameObject>();

    private readonly List<KeyValuePair<string, int>> failedSubtractions = new List<KeyValuePair<string, int>>();
    private bool saveFailed;
    private Action onHeroDataTransferred;
    private BattleController.Result battleResult;
    private bool lootDoubled;

    protected CommunicationController() {}

    #region Before battle
    public void InitPre()
    {
        preRequestsAllSuccess = true;
        failedSubtractions.Clear();
        saveFailed = false;
    }

    /// <summary>
    /// Takes a battle cost from the player's currency on the server (code "GC", "GM", "VT", ...).
    /// </summary>
    public void SubtractVCPrebattle(string code, int amount)
    {
        if (amount <= 0 || Singleton<GlobalGameController>.Instance.offlineMode)
            return;
        Singleton<PlayFabManager>.Instance.subtractCurrencyOnly(code, amount, (c, a, success) =>
        {
            if (!success)
            {
                failedSubtractions.Add(new KeyValuePair<string, int>(c, a));
                preRequestsAllSuccess = false;
            }
        });
    }

    /// <summary>
    /// Uploads the save as it stands when the battle starts.
    /// </summary>
    public void SaveDataPrebattle()
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
            return;
        if (!Singleton<PlayFabManager>.Instance.updateCurrentUserTitleData())
        {
            saveFailed = true;
            preRequestsAllSuccess = false;
        }
    }

    /// <summary>
    /// Asks the player to send the failed requests again and does so when confirmed.
    /// </summary>
    public void PopPreManualRetryWindow()
    {
        Singleton<UIGlobalCanvas>.Instance.ShowLog<CommunicationController>(Singleton<TextDatabase>.Instance.uielementData.info_internet_noAccess, this, false, false, false, true, true, RetryPreRequests, "confirm", null);
    }

    private void RetryPreRequests()
    {
        List<KeyValuePair<string, int>> retry = new List<KeyValuePair<string, int>>(failedSubtractions);
        bool retrySave = saveFailed;
        InitPre();
        foreach (KeyValuePair<string, int> subtraction in retry)
            SubtractVCPrebattle(subtraction.Key, subtraction.Value);
        if (retrySave)
            SaveDataPrebattle();
    }
    #endregion

    #region After battle
    public void InitPos(BattleController.Result result)
    {
        battleResult = result;
        lootDoubled = false;
    }

    /// <summary>
    /// The bonus video was watched (or the player is VIP): the battle's gold, gems and XP potions
    /// count twice, once.
    /// </summary>
    public void VideoFinished()
    {
        if (lootDoubled)
            return;
        lootDoubled = true;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        player.collectedCoins *= 2;
        player.collectedDiamonds *= 2;
        foreach (string itemId in new List<string>(player.tempRewardInBattle.Keys))
            if (Singleton<ItemPool>.Instance.ItemIdToItem(itemId) is XpPotion)
                player.tempRewardInBattle[itemId] *= 2;
    }

    /// <summary>
    /// Sends the finished level with the save and rewards; a failed send is offered to the player
    /// again.
    /// </summary>
    public void LevelFinishComm()
    {
        LevelFinishComm(false);
    }

    private void LevelFinishComm(bool isRetry)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
            return;
        BattleController battle = SingleInstance<BattleController>.Instance;
        int vtMultiplier = Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData != null ? Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.VitalityMultiplier : 1;
        string survivalTierPhase = battle != null && battle.CurrentLevelMode == LevelMode.survival
            ? string.Format("{0},{1}", Singleton<GlobalGameController>.Instance.currentSurvivalModeTier, battle.CurrentStageId)
            : string.Empty;
        Singleton<PlayFabManager>.Instance.LevelFinishCommunicate(battleResult, result =>
        {
            Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
            Singleton<PlayFabManager>.Instance.getCurrentUserInventory();
        }, error =>
        {
            Debug.LogError(error.ErrorMessage);
            Singleton<UIGlobalCanvas>.Instance.ShowLog<CommunicationController>(Singleton<TextDatabase>.Instance.uielementData.info_internet_noAccess, this, false, false, false, true, true, () => LevelFinishComm(true), "confirm", null);
        }, DateTime.Now, vtMultiplier, survivalTierPhase, isRetry);
    }
    #endregion

    #region Hero data
    public void StartHeroDataTransfer(Action onFinished = null)
    {
        heroDataTransferring = true;
        onHeroDataTransferred = onFinished;
    }

    public void FinishHeroDataTransfer()
    {
        heroDataTransferring = false;
        foreach (GameObject icon in heroDataPendingIconList)
            if (icon != null)
                Destroy(icon);
        heroDataPendingIconList.Clear();
        Action callback = onHeroDataTransferred;
        onHeroDataTransferred = null;
        callback?.Invoke();
    }
    #endregion
}
