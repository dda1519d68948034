using UnityEngine;

/// <summary>
/// Offers to buy the currency missing for a purchase: keeps the currency code and the amount the
/// purchase needs, and asks for the quick-buy store, whose shop below this panel picks the offers.
/// </summary>
public class UI_QuickbuyPanel : UI_Panel
{
    public string currentCode;
    public int currentAmount;

    public void showPanel(string code, int amount)
    {
        currentCode = code;
        currentAmount = amount;
        base.showPanel();
        Singleton<PlayFabManager>.Instance.getQuickBuyStore();
    }
}
