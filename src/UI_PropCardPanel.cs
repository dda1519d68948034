/*
 * Shows the detail view for one research card, lets the player page through its sibling cards and
 * spin the prop model, and lets them pay gold to upgrade it. initPanel binds a ResearchData, finds
 * or creates its save record, and fills the level, progress bar, bonus lists and research cost.
 * updatePanel repeats those steps after an upgrade. The left and right buttons move currentIndex
 * around the cached sibling list and run animateShift, which slides the image out, rebinds the
 * panel and slides it back in. research pays through PlayFabManager, and subCallback applies the
 * upgrade and uploads the save's upgrade data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropCardPanel : UI_Panel
{
    public TextMeshProUGUI propName;
    public TextMeshProUGUI cardLevelText;

    public GameObject progressBarObject;

    public GameObject progressGroup;
    public Image progressBar;
    public Text conditionText;
    public Text descriptionText;

    public TextMeshProUGUI progressText;

    private int myTier;

    [Header("Bonus")]
    public GameObject propBonusPrefab;
    public Transform currentBonusPanel;
    public Transform nextBonusPanel;

    public Color activeColor;
    public Color nextColor;
    public Color deactiveColor;

    //Simple version
    public Text currentBonusText;
    public Text nextBonusText;

    [Header("Research")]
    public GameObject researchButtonEnabled;
    public GameObject researchButtonDisabled;

    public GameObject researchCostObject;
    public TextMeshProUGUI researchCostText;

    public TextMeshProUGUI researchButtonTextEnabled;
    public TextMeshProUGUI researchButtonTextDisabled;

    /// <summary>
    /// This is the cost last shown by initResearchCost. research compares it with the player's
    /// gold, so initPanel or updatePanel must have run first.
    /// </summary>
    private int currentCost;

    [Header("UI Controls")]
    public float maxDragMagnitude;
    public float dragMultiplier;
    /// <summary>
    /// Screen position where the current mouse press or first touch began; dragDiff is measured
    /// from this point, not from the previous frame.
    /// </summary>
    Vector3 startPosition;
    bool isDragging;
    Vector3 dragDiff;

    //Special
    private ResearchData myRD;
    private researchMetaData myRMD;
    /// <summary>
    /// Research level from the save, clamped to the range 0 to the number of upgrades;
    /// initBonusPanel uses it to pick which locked upgrade is highlighted as next.
    /// </summary>
    int researchLevel;

    [Header("Special")]
    public bool useAdvVersion;
 
    public GameObject simplePanel;
    public GameObject advPanel;

    [Header("Animation")]
    public Transform costumeImage;
    public Transform leftPosition;
    public Transform rightPosition;
    public Transform centerPosition;

    public float enterExitTime;

    /// <summary>
    /// True while animateShift runs; the left and right buttons return at once, so two slides
    /// cannot overlap.
    /// </summary>
    private bool isAnimating;
    private int currentIndex;
    /// <summary>
    /// Parent whose card buttons form the paging list; the list is rebuilt only when a different
    /// parent is passed.
    /// </summary>
    private Transform PropCardButtonParent;
    private List<UI_PropCardButton> validPropCardButtonsForThisPanel;

    public void onPressLeftButton()
    {
        if(isAnimating)
        {
            return;
        }
        // The index wraps around from the first card to the last; for example, with 4 cards, index
        // 0 becomes 3.
        if (currentIndex == 0)
        {
            currentIndex = validPropCardButtonsForThisPanel.Count - 1;
        }
        else
        {
            currentIndex--;
        }

        // The target card is marked seen and its badges are refreshed before the slide starts.
        validPropCardButtonsForThisPanel[currentIndex].myRMD.isNew = false;
        validPropCardButtonsForThisPanel[currentIndex].updateLevelText();
        // Paging left slides the current image out to the right and brings the new one in from the
        // left; the right button mirrors this.
        StartCoroutine(animateShift(validPropCardButtonsForThisPanel[currentIndex].myResearchData, rightPosition, leftPosition));
    }
    public void onPressRightButton()
    {
        if (isAnimating)
        {
            return;
        }
        if (currentIndex == validPropCardButtonsForThisPanel.Count - 1)
        {
            currentIndex = 0;
        }
        else
        {
            currentIndex++;
        }

        validPropCardButtonsForThisPanel[currentIndex].myRMD.isNew = false;
        validPropCardButtonsForThisPanel[currentIndex].updateLevelText();
        StartCoroutine(animateShift(validPropCardButtonsForThisPanel[currentIndex].myResearchData, leftPosition, rightPosition));
    }

    public IEnumerator animateShift(ResearchData newData, Transform exitTransform, Transform enterTransform)
    {
        isAnimating = true;
        float timer = 0.0f;
        // This local hides the drag-start field of the same name, so sliding leaves drag tracking
        // untouched.
        Vector3 startPosition = costumeImage.transform.localPosition;

        while (timer < enterExitTime)
        {
            // Unscaled time keeps the slide moving when the time scale is zero. Lerp clamps its
            // factor at 1, so the last step lands exactly on the exit position.
            timer += Time.unscaledDeltaTime;
            costumeImage.transform.localPosition = Vector3.Lerp(startPosition, exitTransform.localPosition, timer / enterExitTime);
            yield return null;
        }

        // The panel is rebound while the image is off to the side, after the model rotation is
        // reset, so the new prop appears unrotated.
        SingleInstance<MapManager>.Instance.modelHandler.resetModelRotation();
        initPanel(newData, PropCardButtonParent);

        timer = 0.0f;
        startPosition = enterTransform.localPosition;

        while (timer < enterExitTime)
        {
            timer += Time.unscaledDeltaTime;
            costumeImage.transform.localPosition = Vector3.Lerp(startPosition, centerPosition.localPosition, timer / enterExitTime);
            yield return null;
        }

        isAnimating = false;
    }

    IEnumerator updateCoroutine()
    {
        // The loop runs once per frame for as long as the panel's foreground object stays active.
        while(foreground.activeSelf)
        {
            if (Application.isEditor)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    startPosition = Input.mousePosition;
                    isDragging = true;
                }

                if (isDragging)
                {
                    // The release frame still counts, so the last drag offset is applied once more
                    // before isDragging turns off.
                    if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
                    {
                        dragDiff = Input.mousePosition - startPosition;
                    }
                    else
                        isDragging = false;
                }
            }
            else
            {
                // With touch, dragging stops only when no finger is down.
                if(Input.touchCount == 0)
                {
                    isDragging = false;
                }
                else
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        startPosition = new Vector3(touch.position.x, touch.position.y, 0);
                        isDragging = true;
                    }

                    if (isDragging)
                    {
                        dragDiff = new Vector3(touch.position.x, touch.position.y, 0) - startPosition;
                    }
                }
            }

            if(isDragging)
            {
                // Each frame adds a yaw of minus the clamped horizontal offset times
                // dragMultiplier, so holding away from the start keeps the model spinning. For
                // example, an offset of 30 with maxDragMagnitude 20 and multiplier 0.5 turns the
                // stand by -10 degrees per frame.
                SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation = Quaternion.Euler(SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation.eulerAngles + new Vector3(0, -Mathf.Clamp(dragDiff.x, -maxDragMagnitude, maxDragMagnitude), 0) * dragMultiplier);
            }

            yield return null;
        }
    }

    public void initPanel(ResearchData rData, Transform newParent)
    {
        // The sibling list is cached per parent, so paging within one grid reuses it.
        if(PropCardButtonParent == null || PropCardButtonParent != newParent)
        {
            PropCardButtonParent = newParent;
            validPropCardButtonsForThisPanel = new List<UI_PropCardButton>(PropCardButtonParent.GetComponentsInChildren<UI_PropCardButton>());
        }

        // Data not found in the list falls back to index 0.
        currentIndex = validPropCardButtonsForThisPanel.FindIndex(upcb => upcb.myResearchData == rData);
        if(currentIndex == -1)
        {
            currentIndex = 0;
        }

        propName.text = rData.getName();
        descriptionText.text = rData.getDescription();
         // A card with no condition shows no condition text, and it hides the progress group when
         // one is assigned.
         if (!string.IsNullOrEmpty(rData.getCondition()))
        {
            conditionText.text = rData.getCondition() + Singleton<TextDatabase>.Instance.uielementData.upgradesuffix;
            if (progressGroup != null)
            {
                progressGroup.SetActive(true);
            }
        }
        else
        {
            conditionText.text = string.Empty;
            if (progressGroup != null)
            {
                progressGroup.SetActive(false);
            }
        }
        myRD = rData;
        researchLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rData.rType);
        // The clamp keeps the displayed level between 0 and the upgrade count, even if the save
        // holds a larger value.
        researchLevel = Mathf.Clamp(researchLevel, 0, rData.upgradeList.Length);
        myRMD = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(delegate (researchMetaData r) { return r.rType == rData.rType; });
        // Opening a card with no save record creates a record at level 0, marks it new and adds it
        // to the save; an existing record is marked seen instead.
        if (myRMD == null)
        {
            researchMetaData newRMD = new researchMetaData();

            newRMD.cardLevel = 0;
            newRMD.isNew = true;
            newRMD.rAmount = 0;
            newRMD.rType = rData.rType;
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Add(newRMD);
            myRMD = newRMD;
        }
        else
            myRMD.isNew = false;

        // Progress is shown within the current tier. For example, with a previous threshold of 10,
        // a next threshold of 30 and 18 collected, the bar reads 8 of 20.
        initProgressBar(myRMD.rAmount - myRMD.prevNeededAmount(rData.upgradeList), myRMD.neededAmount(rData.upgradeList) - myRMD.prevNeededAmount(rData.upgradeList));
        
        cardLevelText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.specificlevel,researchLevel);
        initBonusPanel();
        // The gold cost is the price per unit times what is still missing for the next tier; with
        // 5 per unit and 12 missing, the cost is 60.
        initResearchCost(rData.goldCostPerUpgrade * (myRMD.neededAmount(rData.upgradeList) - myRMD.rAmount));

        Vector3 offset;
        // The model offset needs at least three entries; shorter lists fall back to no offset.
        if (myRD.modelOffsetXYZ.Count > 2)
        {
            offset = new Vector3(myRD.modelOffsetXYZ[0], myRD.modelOffsetXYZ[1], myRD.modelOffsetXYZ[2]);
        }
        else
        {
            offset = Vector3.zero;
        }

        if (!string.IsNullOrEmpty(myRD.prefabPath))
        {
            SingleInstance<MapManager>.Instance.modelHandler.setPropModel(myRD.prefabPath, offset, myRD.scale);
            SingleInstance<MapManager>.Instance.modelHandler.activate();
        }
    }
    /// <summary>
    /// This requires an earlier initPanel, since it reuses the bound data and record instead of
    /// looking them up.
    /// </summary>
    public void updatePanel()
    {
        researchLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(myRD.rType);
        researchLevel = Mathf.Clamp(researchLevel, 0, myRD.upgradeList.Length);
        cardLevelText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.specificlevel, researchLevel);

        initResearchCost(myRD.goldCostPerUpgrade * (myRMD.neededAmount(myRD.upgradeList) - myRMD.rAmount));
        initProgressBar(myRMD.rAmount - myRMD.prevNeededAmount(myRD.upgradeList), myRMD.neededAmount(myRD.upgradeList) - myRMD.prevNeededAmount(myRD.upgradeList));
        initBonusPanel();
    }
    public void initBonusPanel()
    {
        int currentLevel = 0;
        if (useAdvVersion)
        {
            advPanel.SetActive(true);
            simplePanel.SetActive(false);
        
            // In the advanced view, each upgrade whose threshold is reached goes to the current
            // panel in activeColor. The upgrade at index researchLevel uses nextColor and the rest
            // use deactiveColor. For example, with thresholds 10, 30 and 60, 35 collected and
            // level 2, the first two are active and the third is next.
            clearPanel(currentBonusPanel);
            clearPanel(nextBonusPanel);
        
            foreach (ConditionUpgrade condUpgrade in myRD.upgradeList)
            {
                if (myRMD != null && myRMD.rAmount >= condUpgrade.needed)
                {
                    addPropBonus(condUpgrade, currentBonusPanel, activeColor);
                }
                else
                {
                    if (currentLevel == researchLevel)
                    {
                        addPropBonus(condUpgrade, nextBonusPanel, nextColor);
                    }
                    else
                    {
                        addPropBonus(condUpgrade, nextBonusPanel, deactiveColor);
                    }
                }
                currentLevel++;
            }
        }
        else
        {
            advPanel.SetActive(false);
            simplePanel.SetActive(true);

            currentBonusText.text = string.Empty;
            nextBonusText.text = string.Empty;

            // The simple view filters the list: an unlocked upgrade replaces any earlier entry
            // with the same paramEnum, while locked ones are always kept. For example, if A and C
            // are both unlocked and share a paramEnum, only C stays.
            List<ConditionUpgrade> filteredConditionUpgrades = new List<ConditionUpgrade>();

            foreach(ConditionUpgrade cu in myRD.upgradeList)
            {
                // The index is that of the first upgrade with the same needed amount, so upgrades
                // that share a threshold also share an index.
                int cuIndex = CustomMethods.FindIndexInArray(myRD.upgradeList, cui => cui.needed == cu.needed);

                if (myRMD != null && myRMD.cardLevel > cuIndex)
                {
                    if(filteredConditionUpgrades.Find(c => c.paramEnum == cu.paramEnum) != null)
                    {
                        filteredConditionUpgrades.Remove(filteredConditionUpgrades.Find(c => c.paramEnum == cu.paramEnum));
                    }
                }
                filteredConditionUpgrades.Add(cu);
            }

            foreach (ConditionUpgrade condUpgrade in filteredConditionUpgrades)
            {
                int cuIndex = CustomMethods.FindIndexInArray(myRD.upgradeList, cui => cui.needed == condUpgrade.needed);

                // Unlocked bonuses are listed one per line; of the locked ones, only the first is
                // shown as the next bonus.
                if (myRMD != null && myRMD.cardLevel > cuIndex)
                {
                    currentBonusText.text += propDescriptionColorReplacer(condUpgrade.getDescription()) + "\n";
                }
                else
                {
                    if (string.IsNullOrEmpty(nextBonusText.text))
                    {
                        nextBonusText.text += propDescriptionColorReplacer(condUpgrade.getDescription());
                    }
                }
                currentLevel++;
            }

            if (string.IsNullOrEmpty(currentBonusText.text))
            {
                currentBonusText.text = Singleton<TextDatabase>.Instance.uielementData.nobonus;
            }
        }
    }
    public string propDescriptionColorReplacer(string theText)
    {
        // Wraps each bracketed part in a green rich-text color tag and then drops the brackets.
        // For example, a[b]c becomes a, the open tag, b, the close tag and c.
        for (int a = 0; a < theText.Length; a++)
        {
            if (theText[a] == '[')
            {
                string insertion = "<color=#00ff00ff>";
                theText = theText.Insert(a, insertion);
                // Skipping past the inserted tag leaves a on the shifted open bracket, so the next
                // step moves past it instead of matching it again.
                a += insertion.Length;
            }
            if (theText[a] == ']')
            {
                // The close tag goes after the bracket, which is removed later, so it ends up
                // right after the wrapped text.
                theText = theText.Insert(a + 1, "</color>");
            }
        }
        theText = theText.Replace("[", string.Empty);
        theText = theText.Replace("]", string.Empty);

        return theText;
    }
    public void initProgressBar(int currentAmount, int maximumAmount)
    {
        // The fill ratio uses the raw amounts before the clamp below; with 12 of 20, the fill is
        // 0.6 and the text gets 8.
        progressBar.fillAmount = (float)currentAmount / (float)maximumAmount;

        if (currentAmount > maximumAmount)
        {
            currentAmount = maximumAmount; //this is for visual purposes only
        }
        
        // The format receives how many are still needed, which reads 0 once the tier is full.
        progressText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.zombietonextlv,maximumAmount - currentAmount);
    }
    public void clearPanel(Transform panel)
    {
        foreach (Transform child in panel)
        {
            Destroy(child.gameObject);
        }
    }
    public void addPropBonus(ConditionUpgrade cu, Transform panel, Color col)
    {
        GameObject pb = Instantiate(propBonusPrefab, Vector3.zero, Quaternion.identity);
        pb.transform.SetParent(panel);
        pb.transform.localScale = Vector3.one;
        pb.GetComponent<UI_PropBonus>().setText(cu.name, cu.getDescription());
        pb.GetComponent<UI_PropBonus>().setColor(col);
    }
    public void initResearchCost(int cost)
    {
        // A negative cost, which comes from having more than the next tier needs, shows as 0.
        if (cost < 0)
            cost = 0;

        // A card level at or past the upgrade count counts as maxed: the cost and progress bar are
        // hidden, and only the disabled button with the maxed text remains.
        if (myRMD.cardLevel >= myRD.upgradeList.Length)
        {
            researchCostObject.SetActive(false);
            researchCostText.text = string.Empty;
            researchButtonTextDisabled.text = Singleton<TextDatabase>.Instance.uielementData.maxed;
            researchButtonDisabled.SetActive(true);
            researchButtonEnabled.SetActive(false);
            progressBarObject.SetActive(false);

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                Debug.Log("set progress bar to unactive");
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                Debug.Log("set progress bar to active");
            progressBarObject.SetActive(true);

            // currentCost is stored only when the card can still be upgraded.
            currentCost = cost;
            researchCostText.text = cost.ToString();

            researchCostObject.SetActive(true);
            // A cost above the player's gold leaves the button disabled.
            if (cost > Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
            {
                researchButtonDisabled.SetActive(true);
                researchButtonEnabled.SetActive(false);

                researchButtonTextDisabled.text = Singleton<TextDatabase>.Instance.uielementData.upgradenow;

                researchCostText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
            }
            else
            {
                researchButtonDisabled.SetActive(false);
                researchButtonEnabled.SetActive(true);

                researchButtonTextEnabled.text = Singleton<TextDatabase>.Instance.uielementData.upgradenow;

                researchCostText.color = Color.white;
            }
        }
    }

    public void research()
    {
        if (currentCost <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
        {
            if (myRMD != null)
            {
                if (currentCost > 0)
                {
                    // The handler subscribes to a static event before the request and removes
                    // itself in subCallback. A zero cost skips the currency call and applies the
                    // upgrade at once.
                    PlayFabManager.onSubtractCurrencyCallback += subCallback;
                    Singleton<PlayFabManager>.Instance.subtractCurrency("GC", currentCost, true);
                }
                else
                {
                    subCallback(string.Empty, 0, true);
                }
            }
            else
            {
                if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH))
                    Debug.LogError("Could not find the prop card to research");
            }
        }
    }

    public void onPressInfoButton()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PropInfoPanel.Show();
        SingleInstance<UI_CanvasOverlay>.Instance.PropInfoPanel.initProp(myRD);
    }
    public void subCallback(string _code, int _amount, bool successful)
    {
        if (successful)
        {
            // The upgrade adds what is missing for the next tier, with a floor of 0.
            int cost = myRMD.neededAmount(myRD.upgradeList) - myRMD.rAmount;
            if (cost < 0)
                cost = 0;
            myRMD.upgradeAmount(cost, myRD.upgradeList);

            updatePanel();
            SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updatePropPanel();
            SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updateShipPanel();

            // After the panels refresh, the save's whole upgrade data is serialized to JSON and
            // uploaded under the upgrades key.
            string ResearchData = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData, false);

            Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(new Dictionary<string, string> { { "upgrades", ResearchData } }); //upgrades
        }

        // Unsubscribing runs on both success and failure. On the zero-cost path the handler was
        // never added, and removing it then has no effect.
        PlayFabManager.onSubtractCurrencyCallback -= subCallback;
    }

    public override void showPanel()
    {
        base.showPanel();
        // Each show starts the drag loop, which ends on its own once the foreground is inactive.
        StartCoroutine(updateCoroutine());
    }
    public override void hidePanel()
    {
        base.hidePanel();
        SingleInstance<MapManager>.Instance.modelHandler.deactivate();
    }
}
