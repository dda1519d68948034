using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shared currency icons, price colors and element colors of the UI.
/// </summary>
public class UI_Global_PriceColorImage : SingleInstance<UI_Global_PriceColorImage>
{
    [Header("Currency images")]
    public Sprite coinImage;
    public Sprite gemImage;
    public Sprite vitImage;
    public Sprite realImage;
    public Sprite sTicketImage;
    public Sprite wTicketImage;
    public Sprite dsImage;
    public Sprite qsImage;

    [Header("Price colors")]
    public Color priceTextColor = Color.white;
    public Color gemTextColor = Color.white;
    public Color tooPoorColor = Color.red;

    [Header("Element colors")]
    public Color noneColor = Color.white;
    public Color fireColor = Color.white;
    public Color waterColor = Color.white;
    public Color electricityColor = Color.white;
    public Color natureColor = Color.white;

    public List<puGenreImage> puGenreImageList = new List<puGenreImage>();

    /// <summary>
    /// The price's color: tooPoorColor when the player has less of the code's currency than the
    /// price. Real money is no balance the player holds, so its price is never too poor.
    /// </summary>
    public Color getColorFromCodePrice(string code, int price)
    {
        ItemType currency = Singleton<PlayFabManager>.Instance.cCodeToCurrency(code);
        int owned;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank.TryGetValue(currency, out owned);
        if (code != PlayFabManager.realMoneyCode && owned < price)
        {
            return tooPoorColor;
        }
        return code == PlayFabManager.gemCode ? gemTextColor : priceTextColor;
    }

    /// <summary>
    /// The icon of a currency code; unknown codes show the coin.
    /// </summary>
    public Sprite getImageFromCode(string code)
    {
        switch (code)
        {
            case PlayFabManager.gemCode:
                return gemImage;
            case PlayFabManager.vitalityCode:
                return vitImage;
            case PlayFabManager.realMoneyCode:
                return realImage;
            case PlayFabManager.survivalTicketsCode:
                return sTicketImage;
            case PlayFabManager.weeklyTicketsCode:
                return wTicketImage;
            case PlayFabManager.dailyScoreCode:
                return dsImage;
            default:
                return coinImage;
        }
    }

    public Color elementColor(ElementType element)
    {
        switch (element)
        {
            case ElementType.Fire:
                return fireColor;
            case ElementType.Water:
                return waterColor;
            case ElementType.Electricity:
                return electricityColor;
            case ElementType.Nature:
                return natureColor;
            default:
                return noneColor;
        }
    }
}
