/*
 * Monthly pass tile. After the base setup it sets fixed localized texts, removes the daily share
 * from the gem tile, adds a free-ad tile and a daily gem preview, and shows a deal figure in the
 * sale tag. Ownership means the pass ID is among the player's items. An owned pass hides the
 * purchase button and crossout, and its owned button shows the days left while Update ticks down
 * the refresh timer. The setCanPurchase override sends owned passes back to setCannotPurchase, so
 * SetPrices cannot reenable them.
 */
using System;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundleItem_Pass : UI_BundleItem
{
    public Image bundleImage;
    public Text getInstantlyText, getDailyText, getItemsText;
    public GameObject ownedButton;
    public TextMeshProUGUI timerText, daysText;

    public UI_LootTemplate monthlyGemLootTemplate;

    private string passID;

    /// <summary>
    /// Formats PlayFabManager.refreshTimer seconds as hh:mm:ss while the owned button is visible;
    /// 3725 becomes 01:02:05.
    /// </summary>
    private void Update()
    {
        if (ownedButton.activeSelf)
        {
            timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                           (int) Mathf.Floor(PlayFabManager.Instance.refreshTimer / 3600f),
                                           (int) Mathf.Floor((PlayFabManager.Instance.refreshTimer % 3600f) / 60f),
                                           (int) Mathf.Floor((PlayFabManager.Instance.refreshTimer % 3600f) % 60f));
        }
    }

    /// <summary>
    /// Unlike the base version there is no null check, so purchaseButton, ownedButton,
    /// crossoutGroup and daysText must all be assigned. The owned button is hidden first and shown
    /// again only if ownsPass finds the pass.
    /// </summary>
    public override void setCannotPurchase()
    {
        purchaseButton.interactable = false;
        foreach (var it in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
        {
            it.SetGreyScale(1f);
        }

        ownedButton.SetActive(false);
        int daysRemaining;
        if (ownsPass(passID, out daysRemaining))
        {
            crossoutGroup.SetActive(false);
            purchaseButton.gameObject.SetActive(false);
            ownedButton.SetActive(true);
            daysText.text = string.Format(TextDatabase.Instance.uielementData.bundle_daysRemaining, daysRemaining);
        }
    }

    public override void setCanPurchase()
    {
        if (ownsPass(passID))
        {
            setCannotPurchase();
            return;
        }

        ownedButton.SetActive(false);
        purchaseButton.interactable = true;
        foreach (var it in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
        {
            it.SetGreyScale(0f);
        }
    }

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        base.init(sItem, bundlePanel);
        bundleNameText.text = TextDatabase.Instance.uielementData.bundle_monthlyPass;
        getInstantlyText.text = TextDatabase.Instance.uielementData.bundle_getInstantly;
        getDailyText.text = TextDatabase.Instance.uielementData.bundle_getDailyFor30Days;
        // passID is set only after base.init, so any setCannotPurchase call made inside base.init
        // checks ownership without an ID; that is why ownership is checked again at the end of
        // init.
        passID = sItem.ItemId;

        var mainIcon = GlobalGameController.Instance.GetIcon(bundleMainImageString());
        if (mainIcon != null)
        {
            bundleImage.sprite = mainIcon;
            bundleImage.rectTransform.sizeDelta = new Vector2(mainIcon.pivot.x * 2f, mainIcon.pivot.y * 2f);
        }

        // The base panel holds a gem tile: its amount is lowered by MONTHLYGEM, and the tile's
        // amount is then read back into originalGemValue.
        int originalGemValue = 0;
        foreach (Transform child in bundleItemPanel)
        {
            var loot = child.GetComponent<UI_LootTemplate>();
            if (loot != null)
            {
                var currencyData = loot.MyReward;
                if (currencyData.myRewardType == ItemType.gems)
                {
                    loot.setItemAmount(loot.MyReward.amount - GlobalGameController.Instance.CurrentGlobalSetting.MONTHLYGEM, false);
                    originalGemValue = loot.MyReward.amount;
                }
            }
        }

        saleTag.gameObject.SetActive(true);
        // The deal figure is originalGemValue plus 29 more daily grants; with 300 and a MONTHLYGEM
        // of 50 it is 300 + 1450 = 1750.
        saleTagText.text = string.Format(TextDatabase.Instance.uielementData.bundle_dealCalculation, originalGemValue + GlobalGameController.Instance.CurrentGlobalSetting.MONTHLYGEM * 29);

        // With the same numbers this shows 250 now and 50 daily.
        getItemsText.text = string.Format(TextDatabase.Instance.uielementData.bundle_getInstantlyAndDaily,
                                          originalGemValue - GlobalGameController.Instance.CurrentGlobalSetting.MONTHLYGEM,
                                          GlobalGameController.Instance.CurrentGlobalSetting.MONTHLYGEM);

        // Added after the gem loop, so that loop never sees the ad tile.
        GameObject adObject = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
        adObject.transform.SetParent(bundleItemPanel);
        adObject.transform.localScale = Vector3.one;
        var ad = adObject.GetComponent<UI_LootTemplate>();
        ad.setIconAndTooltipOnly(GlobalGameController.Instance.GetIcon(getValue("freeAdIcon")),
                                 TextDatabase.Instance.uielementData.bundle_freeAd, 0);

        monthlyGemLootTemplate.setItem(new Reward(ItemType.gems, GlobalGameController.Instance.CurrentGlobalSetting.MONTHLYGEM));

        if (ownsPass(passID))
        {
            setCannotPurchase();
            return;
        }
    }

    private bool ownsPass(string itemID)
    {
        int index = GlobalGameController.Instance.CurrentPlayer.items.FindIndex(imd => imd.id == itemID);
        if (index >= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An owned item with no expiration gets one 30 days from now. daysRemaining counts whole days
    /// from today's midnight to the expiration, so 10 days and 6 hours ahead gives 10; it is -1
    /// when the pass is not owned.
    /// </summary>
    private bool ownsPass(string itemID, out int daysRemaining)
    {
        int index = GlobalGameController.Instance.CurrentPlayer.items.FindIndex(imd => imd.id == itemID);
        if (index >= 0)
        {
            ItemMetaData temp = GlobalGameController.Instance.CurrentPlayer.items[index];
            if (temp.expiration == null)
            {
                temp.expiration = DateTime.Now + new TimeSpan(30, 0, 0, 0);
            }
            daysRemaining = (temp.expiration.Value - DateTime.Today).Days;
            return true;
        }
        daysRemaining = -1;
        return false;
    }
}
