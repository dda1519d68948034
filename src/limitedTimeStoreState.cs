/*
 * Captures and restores the limited store state held in PlayFabManager's timer and the current
 * player's save. createCurrentState must run before a refresh changes anything. restoreStateTo
 * then writes every captured value back, including the two item lists.
 */
using System.Collections.Generic;

/// <summary>
/// A snapshot of what a limited store refresh changes (timer, slot items, purchases and the refresh
/// flags of the save), so a refresh the server refuses can be rolled back.
/// </summary>
public class limitedTimeStoreState
{
    private float limitedStoreTimer;
    private int lastRefreshLimitedShopTimeSeconds;
    private int refreshLimitedStoreTimesLeft;
    private bool firstTimeInLimitedShop;
    private bool fakeLimitedItemSequenceAfterRescueClown;
    private List<LimitedStoreItemMeta> limitedSlotItems;
    private List<string> hasPurchasedItems;

    public static limitedTimeStoreState createCurrentState()
    {
        PlayerSave save = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;
        // The lists are copied, so edits the refresh makes to the save's lists do not reach the
        // snapshot. A null list stays null and is restored as null.
        return new limitedTimeStoreState
        {
            limitedStoreTimer = Singleton<PlayFabManager>.Instance.limitedStoreTimer,
            lastRefreshLimitedShopTimeSeconds = save.basicData.lastRefreshLimitedShopTimeSeconds,
            refreshLimitedStoreTimesLeft = save.basicData.refreshLimitedStoreTimesLeft,
            firstTimeInLimitedShop = save.basicData.firstTimeInLimitedShop,
            fakeLimitedItemSequenceAfterRescueClown = save.basicData.fakeLimitedItemSequenceAfterRescueClown,
            limitedSlotItems = save.itemsData.limitedSlotItems == null ? null : new List<LimitedStoreItemMeta>(save.itemsData.limitedSlotItems),
            hasPurchasedItems = save.itemsData.hasPurchasedItems == null ? null : new List<string>(save.itemsData.hasPurchasedItems),
        };
    }

    public static void restoreStateTo(limitedTimeStoreState state)
    {
        // The current player is looked up at restore time, so the values go to whichever save is
        // current then.
        PlayerSave save = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;
        Singleton<PlayFabManager>.Instance.limitedStoreTimer = state.limitedStoreTimer;
        save.basicData.lastRefreshLimitedShopTimeSeconds = state.lastRefreshLimitedShopTimeSeconds;
        save.basicData.refreshLimitedStoreTimesLeft = state.refreshLimitedStoreTimesLeft;
        save.basicData.firstTimeInLimitedShop = state.firstTimeInLimitedShop;
        save.basicData.fakeLimitedItemSequenceAfterRescueClown = state.fakeLimitedItemSequenceAfterRescueClown;
        // From here the save and the snapshot hold the same list objects, so later edits through
        // the save also show in the snapshot.
        save.itemsData.limitedSlotItems = state.limitedSlotItems;
        save.itemsData.hasPurchasedItems = state.hasPurchasedItems;
    }
}
