/*
 * Sells survival tickets for gems at a price that rises with each ticket bought, then starts a
 * battle. The price is base + base × purchased, so a base of 20 with 2 tickets bought gives 60.
 * FixedUpdate recomputes and shows it, and on its first pass loads the base from the PlayFab "GM"
 * price. purchaseTicket checks gems, counts the ticket and subtracts the gems. The callback grants
 * one "ST" and starts the battle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PurchaseSurvivalTicket : MonoBehaviour {
    public Text textbox;
    public Image priceImage;
    /// <summary>
    /// Both costs default to 20 until FixedUpdate loads the catalog price.
    /// </summary>
    private int ticketCost = 20;
    private int baseTicketCost = 20;
    private bool hasLoaded = false;
    // Use this for initialization
    void Start() {
        textbox.color = SingleInstance<UI_Global_PriceColorImage>.Instance.gemTextColor;
        priceImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;
    }

    void FixedUpdate() {
        ticketCost = baseTicketCost + baseTicketCost * Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased;
        textbox.text = ticketCost.ToString();
        if (!hasLoaded) {
            uint notUsed;
            // If the "GM" key is missing, TryGetValue yields 0, making the base 0.
            Singleton<PlayFabManager>.Instance.miscItemData.survivalTicketItem.VirtualCurrencyPrices.TryGetValue("GM", out notUsed);
            baseTicketCost = (int)notUsed;
            hasLoaded = true;
        }
    }
    public void purchaseTicket() {
        textbox.text = ticketCost.ToString();
        if (Singleton<PlayFabManager>.Instance != null) {
            // Too few gems opens quick-buy for the current price instead.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] >= ticketCost) {
                // The count rises before the subtraction result arrives.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased++;
                Singleton<PlayFabManager>.Instance.subtractCurrency("GM", ticketCost, true);
                PlayFabManager.onSubtractCurrencyCallback += subtractVCCallback;
            }
            else {
                SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel("GM", ticketCost);
            }
        }
    }
    /// <summary>
    /// Detaches itself after every result, successful or not.
    /// </summary>
    void subtractVCCallback(string code, int amount, bool successful) {
        if (successful) {
            Singleton<PlayFabManager>.Instance.addCurrency("ST", 1);
            ticketCost = baseTicketCost + baseTicketCost * Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased;
            textbox.text = ticketCost.ToString();
            SingleInstance<MapCanvas>.Instance.StartBattle();
        }
        PlayFabManager.onSubtractCurrencyCallback -= subtractVCCallback;
    }
}
