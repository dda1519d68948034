/*
 * A panel for turning a stack of unknown dust into a chosen known dust for gold. Init clears old
 * option buttons, builds one per possible result, labels the action, selects the first option and
 * resets the amount field to 1. RefreshAmounts checks the typed amount against owned dust and
 * banked gold to enable or grey out the action button. PressOption records the target dust,
 * PressAction sends the conversion to the server, and on success the callback mirrors it in the
 * local bank and inventory. Closing the panel re-runs Init on the laboratory dust buttons so their
 * owned state is current.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_UnknowndustPanel : UI_Panel
{
    public TextMeshProUGUI title;
    public Image unknowndustIcon;
    public TextMeshProUGUI amount;
    public Text description;

    public Transform optionPanel;
    public GameObject optionPrefab;

    public Image enterAmountDustIcon;
    public InputField inputfield;

    public Text goldAmount;
    public Button actionButton;
    public List<UIToggleImageGreyScale> greyScale;

    public Vector3 horizontalOffset;
    private SuperDust currentDust;
    private SuperDust currentTargetDust;
    /// <summary>
    /// Option buttons created by the last Init; destroyed and rebuilt on each Init.
    /// </summary>
    private List<GameObject> optionList;
    public void Init(SuperDust _currentDust)
    {
        currentDust = _currentDust;

        // Null only before the first Init.
        if (optionList != null)
        {
            foreach (GameObject option in optionList)
            {
                Destroy(option);
            }
        }
        optionList = new List<GameObject>();
        //info
        unknowndustIcon.sprite = currentDust.GetIconSprite();
        description.text = currentDust.GetDescription;
        title.text = currentDust.GetDisplayName();

        List<ZombieRollerz.Item> possibleKnownDusts = currentDust.GetUnknowndustOptions();
        foreach (ZombieRollerz.Item pdust in possibleKnownDusts)
        {
            GameObject myGO = Instantiate(optionPrefab, optionPanel);
            myGO.GetComponent<UI_KnowndustButton>().Init(pdust as SuperDust);

            optionList.Add(myGO);
        }
        // If neither attribute is unknown the label keeps its previous text.
        if (currentDust.Rarity == SkillMetaData.Rarity.Unknown && currentDust.Element == ElementType.Unknown)
        {
            actionButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TextDatabase>.Instance.uielementData.polish + " + " + Singleton<TextDatabase>.Instance.uielementData.enchant;
        }
        else if (currentDust.Rarity == SkillMetaData.Rarity.Unknown)
        {
            actionButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TextDatabase>.Instance.uielementData.polish;
        }
        else if (currentDust.Element == ElementType.Unknown)
        {
            actionButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TextDatabase>.Instance.uielementData.enchant;
        }
        // The first option gets OnPress and the rest OnPressOthers, so the panel opens with option
        // 0 as the selection.
        for (int i = 0; i < optionList.Count; i++)
        {
            if (i == 0)
            {
                optionList[i].GetComponent<UI_KnowndustButton>().OnPress();
            }
            else
            {
                optionList[i].GetComponent<UI_KnowndustButton>().OnPressOthers();
            }
        }
        inputfield.text = "1";
        inputfield.caretPosition = 0;
        RefreshAmounts();
    }

    /// <summary>
    /// Reading this rewrites the input field: more than four characters gives 9999, non-numeric
    /// text or a value below 1 gives 1. So "12345" becomes 9999, "0" and "abc" become 1, and "250"
    /// stays 250.
    /// </summary>
    private int targetConvertAmount
    {
        get
        {
            int length = inputfield.text.Length;
            if (length > 4)
            {
                inputfield.text = "9999";
                return 9999;
            }
            int answer;
            if (int.TryParse(inputfield.text, out answer))
            {
                if (answer < 1)
                {
                    inputfield.text = "1";
                    return 1;
                }
                else
                {
                    return answer;
                }
            }
            inputfield.text = "1";
            return 1;
        }
    }

    private int goldNeeded
    {
        get
        {
            // For example a price of 50 and an amount of 3 gives 150.
            return enchantPrice * targetConvertAmount;
        }
    }

    private int enchantPrice
    {
        get
        {
            // Until the shared superdust data is initialized the price is 0, so any amount costs
            // no gold.
            SuperdustLogic.SuperdustData data = SuperdustLogic.Data;
            if (data.isInitilized)
            {
                // A dust with both element and rarity unknown uses the higher-tier price,
                // otherwise the single-unknown price.
                if (isAllUnknownDust)
                {
                    return data.allUnknownEnchantPrice;
                }
                return data.singleUnknownEnchantPrice;
            }
            return 0;
        }
    }

    private bool isAllUnknownDust
    {
        get
        {
            return currentDust.Element == ElementType.Unknown && currentDust.Rarity == SkillMetaData.Rarity.Unknown;
        }
    }

    private int currentDustAmount
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(currentDust.ItemId);
        }
    }

    public void OnEndEdit(string input)
    {
        RefreshAmounts();
    }

    private void RefreshAmounts()
    {
        int ownedAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(currentDust.ItemId);
        if (ownedAmount > 0)
        {
            amount.text = "x" + ownedAmount;
        }
        else
        {
            amount.text = "x0";
        }
        bool canConvert = true;
        // Reading targetConvertAmount here also clamps the field, so the checks below use the
        // clamped value.
        if (targetConvertAmount > currentDustAmount)
        {
            inputfield.textComponent.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
            canConvert = false;
        }
        else
        {
            inputfield.textComponent.color = Color.white;
        }

        // Either check can block conversion; the amount colour reflects only the dust check, while
        // the gold figure gets its own colour from the price helper.
        if (goldNeeded > Singleton<GlobalGameController>.Instance.CurrentPlayer.getFromBank(ItemType.gold))
        {
            canConvert = false;
        }
        goldAmount.text = goldNeeded.ToString();

        goldAmount.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GC", goldNeeded);

        // An allowed conversion clears the greyscale; a blocked one sets it to full.
        if (canConvert)
        {
            actionButton.interactable = true;
            foreach (UIToggleImageGreyScale item in greyScale)
            {
                item.SetGreyScale(0f);
            }
            return;
        }
        actionButton.interactable = false;
        foreach (UIToggleImageGreyScale item in greyScale)
        {
            item.SetGreyScale(1f);
        }
    }

    public void PressOption(GameObject option, SuperDust myDust)
    {
        // The selection state of other buttons is only reset when the pressed option belongs to
        // this panel's list; the target is recorded either way.
        int optionIndex = optionList.FindIndex((GameObject x) => x == option);
        if (optionIndex >= 0)
        {
            enterAmountDustIcon.sprite = myDust.GetIconSprite();
            for (int i = 0; i < optionList.Count; i++)
            {
                if (i != optionIndex)
                {
                    optionList[i].GetComponent<UI_KnowndustButton>().OnPressOthers();
                }
            }
        }
        // PressAction converts into this dust, so a selection must exist before the action button
        // is used.
        currentTargetDust = myDust;
    }

    public void PressAction()
    {
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
        // The amount is read again here from the field, clamped to 1 to 9999.
        Singleton<PlayFabManager>.Instance.ConvertUnknownDust(targetConvertAmount, currentDust.ItemId, currentTargetDust.ItemId, ConvertResultCallback, ConvertErrorCallback);
    }

    /// <summary>
    /// Slides the option row by the inspector offset over half a second; the right arrow moves it
    /// by the negated offset.
    /// </summary>
    public void OnLeftArrowClicked()
    {
        iTween.MoveAdd(optionPanel.gameObject, horizontalOffset, 0.5f);
    }

    public void OnRightArrowClicked()
    {
        iTween.MoveAdd(optionPanel.gameObject, -1f * horizontalOffset, 0.5f);
    }

    private void ConvertResultCallback(ExecuteCloudScriptResult result)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        // The cloud script result is parsed as JSON; code 0 means the conversion succeeded.
        GenericResponse genericResponse = JsonUtility.FromJson<GenericResponse>(result.FunctionResult.ToString());
        if (genericResponse.code == 0)
        {
            Player cp = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            // The server has already applied the change; these lines repeat it locally, with
            // goldNeeded and targetConvertAmount recomputed from the current input field rather
            // than captured when the request was sent.
            cp.subFromBank(ItemType.gold, goldNeeded);
            // A negative amount removes the spent unknown dust; the next line adds the same count
            // of the target dust.
            cp.AddLocalItem(new ItemMetaData(currentDust.ItemId, string.Empty, -targetConvertAmount));
            cp.AddLocalItem(new ItemMetaData(currentTargetDust.ItemId, string.Empty, targetConvertAmount));
            RefreshAmounts();

            SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.SuperDust, targetConvertAmount, currentTargetDust.Element.ToString(), ((int)currentTargetDust.Rarity).ToString()));

            SingleInstance<UI_RewardPanel>.Instance.showPanel();
            foreach (var item in optionList)
            {
                // Option tooltips are reset, presumably so they show the new owned counts.
                item.GetComponent<UI_KnowndustButton>().ResetTooltip();
            }
        }
        else
        {
            // The failure code is appended to the localized error text.
            Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_UnknowndustPanel>(Singleton<TextDatabase>.Instance.uielementData.error_convertDust + genericResponse.code, this);
        }
    }

    private void ConvertErrorCallback(PlayFab.PlayFabError error)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_UnknowndustPanel>(string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_convertDust, error.Error), this);
    }

    public override void hidePanel()
    {
        // Re-running Init refreshes each laboratory dust button's owned arrow after any
        // conversions.
        foreach (var item in SingleInstance<MapCanvas>.Instance.LaboratoryPanel.unknownDustButtonList)
        {
            item.Init();
        }
        base.hidePanel();
    }
}
