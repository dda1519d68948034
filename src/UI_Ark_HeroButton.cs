/*
 * Drives one hero slot button. It fills the hero icon, element-coloured background, level text,
 * borrowed-use pips, star row, powerup badge and notice dot from the player's inventory, and falls
 * back to the master hero pool for heroes not yet collected. While the button is enabled, static
 * events from the hero information panel and the costume handler update the level text, icon and
 * notice dot in place. A press does one of three things: it opens the hero information panel,
 * swaps in a new hero during battle-deck replacement, or routes to the pre-battle selection
 * panels. During a swap, loadHeroReplacer plays a zoom overlay, and an animation callback later
 * calls loadHero to redraw the button underneath it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UnityEngine.EventSystems;

public class UI_Ark_HeroButton : MonoBehaviour
{
    public Image ButtonImage;
    public Image HeroImage;
    public GameObject levelShieldObject;
    public GameObject friendShieldObject;
    public GameObject powerupImageGameObject;
    public UI_NoticeDot notificationDot;
    public GameObject usesLeft1;
    public GameObject usesLeft2;
    public GameObject usesLeft3;
    public UnityEngine.UI.Button powerUpButton;
    public Image powerUpButtonImage;
    public Image checkMarkImage;
    public TextMeshProUGUI HeroLevelTMP;
    public TextMeshProUGUI PowerupLevelTMP;
    public TextMeshProUGUI EmptyPowerupTMP;
    
    /// <summary>
    /// Passed to the information panel on press and reused by the parameterless loadHero; only
    /// loadHero and loadHeroReplacer set it.
    /// </summary>
    UI_HeroInformationPanel.infoType myType;
    public Hero myHero;
    /// <summary>
    /// Matched against the hero id in level-up and level-reset events; in pre-battle slots 0 means
    /// an empty slot.
    /// </summary>
    public int myID;
    public bool displayStars;
    public Transform starPanel;
    public GameObject starPrefab;
    public int preferredWidth;
    public int preferredHeight;

    [Header("Replacer")]
    public Animator replacerAnimator;
    public GameObject replacerObject;
    public Image replacerBGImage;
    public Image replacerHeroImage;
    
    /// <summary>
    /// Records whether the powerup button was visible when beginQuiver hid it, so endQuiver can
    /// restore it.
    /// </summary>
    bool buttonStateBeforeQuiver;
    /// <summary>
    /// Spinner created while hero data is transferring; keeping the reference means repeated
    /// presses on this button create only one.
    /// </summary>
    GameObject pendingIcon;
    /// <summary>
    /// Subscriptions are paired with OnDisable so a hidden button stops reacting to the static
    /// events; the dot is recomputed on enable because hero state may have changed while it was
    /// hidden.
    /// </summary>
    private void OnEnable()
    {
        UI_HeroInformationPanel.OnHeroLeveledUp += OnHeroLeveledUp;
        UI_HeroInformationPanel.OnHeroLevelReset += UI_HeroInformationPanel_OnHeroLevelReset;
        UI_HeroInformationPanel.OnHeroEvolved += OnHeroEvolved;
        CostumeHandler.onEquippedCostume += CostumeHandler_onEquippedCostume;
        setNotification();
    }
    private void OnDisable()
    {
        UI_HeroInformationPanel.OnHeroLeveledUp -= OnHeroLeveledUp;
        UI_HeroInformationPanel.OnHeroLevelReset -= UI_HeroInformationPanel_OnHeroLevelReset;
        UI_HeroInformationPanel.OnHeroEvolved -= OnHeroEvolved;
        CostumeHandler.onEquippedCostume -= CostumeHandler_onEquippedCostume;
    }
    /// <summary>
    /// Hides every optional part for an empty slot, null-checking each field so the method also
    /// works when some parts are not assigned; images and text contents are left as they were.
    /// </summary>
    public void setEmpty()
    {
        if(levelShieldObject != null) { levelShieldObject.SetActive(false); }
        if(friendShieldObject != null) { friendShieldObject.SetActive(false); }
        if(usesLeft1 != null) { usesLeft1.SetActive(false); }
        if(usesLeft2 != null) { usesLeft2.SetActive(false); }
        if(usesLeft3 != null) { usesLeft3.SetActive(false); }
        if(starPanel != null) { starPanel.gameObject.SetActive(false); }
        if (notificationDot != null) { notificationDot.setDot(false, 0); }
        if(powerUpButton != null) { powerUpButton.gameObject.SetActive(false); }
        if(HeroLevelTMP != null) { HeroLevelTMP.gameObject.SetActive(false); }
        if(checkMarkImage != null) { checkMarkImage.gameObject.SetActive(false); }
    }
    /// <summary>
    /// Restores the default look of a filled, owned slot; loadHero later overrides the shields and
    /// pips for borrowed heroes.
    /// </summary>
    public void setReady()
    {
        if(levelShieldObject != null) { levelShieldObject.SetActive(true); }
        if(friendShieldObject != null) { friendShieldObject.SetActive(false); }
        if(usesLeft1 != null) { usesLeft1.SetActive(false); }
        if(usesLeft2 != null) { usesLeft2.SetActive(false); }
        if(usesLeft3 != null) { usesLeft3.SetActive(false); }
        if(starPanel != null) { starPanel.gameObject.SetActive(true); }
        if (powerUpButton != null) { powerUpButton.gameObject.SetActive(true); }
    }

    /// <summary>
    /// Fills the overlay images rather than the main ones, then plays the zoom. The main icon,
    /// level and stars stay as they were until the animation callback runs loadHero with the myID
    /// and myType stored here. Without an overlay it simply calls loadHero.
    /// </summary>
    public void loadHeroReplacer(int id, UI_HeroInformationPanel.infoType type)
    {
        if (replacerObject == null) {
            loadHero(id, type);
            return;
        }

        replacerObject.SetActive(true);
        setReady();
        myType = type;
        myHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(id);
        // if hero not collected, we retrieve from the master list
        if (myHero == null) { myHero = Singleton<HeroPool>.Instance.GetHero(id); }

        replacerHeroImage.sprite = myHero.Icon;
        if(replacerHeroImage.sprite == null)
        {
            replacerHeroImage.enabled = false;
        }else
        {
            replacerHeroImage.enabled = true;
        }

        myID = id;

        replacerBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(myHero.Element);
        // A missing icon hides the image and greys the background, so the slot still reads as
        // filled.
        if (replacerHeroImage.sprite == null) { replacerBGImage.color = Color.gray; }

        setPowerup();

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_buttonSmash), false);
        // Layer -1 with normalized time 0 restarts the clip from its start even if it is already
        // playing.
        replacerAnimator.Play("ZoomOut_Fast", -1, 0);
    }

    public void loadHero()
    {
        loadHero(this.myID, this.myType);
    }
    public void loadHero(int id, UI_HeroInformationPanel.infoType type)
    {
        setReady();
        myType = type;
        myHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(id);
        // if hero not collected, we retrieve from the master list
        if(myHero == null) { myHero = Singleton<HeroPool>.Instance.GetHero(id); }
            
        HeroImage.sprite = myHero.Icon;
        if(HeroImage.sprite == null)
        {
            HeroImage.enabled = false;
        }else
        {
            HeroImage.enabled = true;
        }
        
        myID = id;
        ButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(myHero.Element);
        if (HeroImage.sprite == null) { ButtonImage.color = Color.gray; }

        // Borrowed heroes show the friend shield and one pip per remaining use, read from save
        // data. For example, 2 uses lights usesLeft1 and usesLeft2, and any value outside 1..3
        // lights none.
        if (myHero.IsBorrowed)
        {
            levelShieldObject.SetActive(false);
            friendShieldObject.SetActive(true);

            int usesLeft = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse;

            switch (usesLeft)
            {
                case 1:
                    if (usesLeft1 != null) {
                        usesLeft1.SetActive(true);
                    }
                    break;
                case 2:
                    if (usesLeft1 != null)
                    {
                        usesLeft1.SetActive(true);                                                                          
                    }
                    if (usesLeft2 != null)
                    {
                        usesLeft2.SetActive(true);                                                                               
                    }
                    break;
                case 3:
                    if (usesLeft1 != null)
                    {
                        usesLeft1.SetActive(true);
                    }
                    if (usesLeft2 != null)
                    {
                        usesLeft2.SetActive(true);
                    }
                    if (usesLeft3 != null)
                    {
                        usesLeft3.SetActive(true);
                    }
                    break;
                default:
                    if (usesLeft1 != null) { usesLeft1.SetActive(false); }
                    if (usesLeft2 != null) { usesLeft2.SetActive(false); }
                    if (usesLeft3 != null) { usesLeft3.SetActive(false); }
                    break;
            }
        }
        else
        {
            levelShieldObject.SetActive(true);
            friendShieldObject.SetActive(false);

            if (usesLeft1 != null) { usesLeft1.SetActive(false); }
            if (usesLeft2 != null) { usesLeft2.SetActive(false); }
            if (usesLeft3 != null) { usesLeft3.SetActive(false); }
        }

        if(HeroLevelTMP != null)
        {
            HeroLevelTMP.gameObject.SetActive(true);
            HeroLevelTMP.text = myHero.Level.ToString();

            // The comparison is strictly greater, so a count equal to HERO_BADGESPERSKILLPOINT
            // still shows white and only exceeding it turns the level cyan.
            if (myHero.FinishedSoloLevelAmount > Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT)
            {
                HeroLevelTMP.color = Color.cyan;
            }
            else
            {
                HeroLevelTMP.color = Color.white;
            }
        }

        if (displayStars)
        {
            starPanel.gameObject.SetActive(true);

            //clear star panel first
            foreach (Transform oldStar in starPanel) {
                Destroy(oldStar.gameObject);
            }
            for (int i = 0; i < myHero.Star; i++)
            {
                GameObject star = Instantiate(starPrefab, transform.position, transform.rotation);
                // SetParent keeps world scale by default, so the local scale is reset to one
                // afterwards.
                star.transform.SetParent(starPanel);
                star.transform.localScale = Vector3.one;
            }
        }else
        {
            if (starPanel != null) { starPanel.gameObject.SetActive(false); }
        }

        setPowerup();
        setNotification();
    }

    /// <summary>
    /// Stores the given powerup on the hero and draws it: the tier text and the genre's mini-image
    /// from the global list (if several entries match, the last one wins). Genre none instead shows
    /// a "+" with no image, and only when powerupImageGameObject is assigned. It also flags the
    /// battle deck as changed. The button is hidden whenever the player owns no powerup cards.
    /// </summary>
    public void setPowerup(PowerupMetaData pmd)
    {
        if (myHero != null)
        {
            myHero.powerupData = pmd;
            PowerupLevelTMP.text = pmd.tier.ToString();
            EmptyPowerupTMP.text = string.Empty;
            if(powerupImageGameObject != null) { powerupImageGameObject.SetActive(true); }
            foreach (puGenreImage pgi in SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreImageList)
            {
                if (pgi.genre == pmd.genre)
                {
                    powerUpButtonImage.sprite = pgi.miniImage;
                }
            }
            if (pmd.genre == PowerUp.Genre.none && powerupImageGameObject != null)
            {
                powerupImageGameObject.SetActive(false);
                PowerupLevelTMP.text = string.Empty;
                EmptyPowerupTMP.text = "+";
            }

            if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
            {
                SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.battledeckWasChanged = true;
            }
        }

        if (powerUpButton != null)
        {
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Count == 0)
            {
                powerUpButton.gameObject.SetActive(false);
            }
            else
            {
                powerUpButton.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Gives the hero a none powerup when it has none, so later reads of powerupData are not null.
    /// It redraws only when the button exists and the player owns at least one powerup card;
    /// otherwise it just hides the button.
    /// </summary>
    public void setPowerup()
    {
        if (myHero != null && myHero.powerupData == null)
        {
            myHero.powerupData = new PowerupMetaData(PowerUp.Genre.none);
        }

        if (powerUpButton != null)
        {
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Count == 0)
            {
                powerUpButton.gameObject.SetActive(false);
            }
            else
            {
                powerUpButton.gameObject.SetActive(true);
                setPowerup(myHero.powerupData);
            }
        } 
    }
    /// <summary>
    /// Checks run in order: a hidden hero ignores the press, ID 10000 starts a dialog, replacement
    /// mode swaps heroes, an ongoing transfer shows a spinner, and otherwise the information panel
    /// opens.
    /// </summary>
    public void OnPressed()
    {
        if (isHiddenHero) { return; }

        if(myHero.ID == 10000)
        {
            Singleton<DialogEventManager>.Instance.StartChat("c0_d49", false, true, 2);
            return;
        }


        if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isReplacingBattleDeck)
        {
            if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.replacementID != myHero.ID)
            {
                AnalyticsManager.addToDeckTutorial(myHero.ID);
                // Captured before loadHeroReplacer overwrites myHero, so the incoming hero
                // inherits this slot's powerup before the save is updated.
                PowerupMetaData outgoingPowerup = myHero.powerupData;
                loadHeroReplacer(SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.replacementID, UI_HeroInformationPanel.infoType.battleDeck);
                
                setPowerup(outgoingPowerup);
                SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.updatePlayerSave();
            }
            // Runs whether or not a swap happened, so pressing the hero that is already being
            // placed just leaves replacement mode.
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.endReplacingBattleDeck();

        }
        else
        {
            if (Singleton<CommunicationController>.Instance.heroDataTransferring)
            {
                if (pendingIcon == null)
                {
                    // The spinner is also registered with the communication controller's list.
                    GameObject PendingPrefab = Resources.Load<GameObject>("Prefabs/UI/UIPendingIcon");
                    pendingIcon = Instantiate(PendingPrefab, gameObject.transform);
                    Singleton<CommunicationController>.Instance.heroDataPendingIconList.Add(pendingIcon);
                    
                }
            }
            else
            {
                SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.showPanel();
                SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.setHero(myHero);
                SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.setPanel(myType);

                // Clearing the badge flag before setNotification removes that count from the dot.
                myHero.setSkillPointFromBadge(false);
                setNotification();
            }
        }
    }
    public void OnPressedPreBattle()
    {
        // 0 = empty hero slot
        if (myID != 0)
        {
            // Records the chosen slot so the inventory panel opened next knows which slot it
            // fills.
            SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.selectedHeroID = myID;
            SingleInstance<UI_CanvasOverlay>.Instance.Prebattle_HeroInventoryFiller.displayPanel(myHero);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.selectedHeroID = 0;
            SingleInstance<UI_CanvasOverlay>.Instance.Prebattle_HeroInventoryFiller.displayPanel();
        }
    }

    /// <summary>
    /// Replaces the currently selected pre-battle slot with this button's hero and closes the
    /// inventory.
    /// </summary>
    public void OnPressedPreBattleInventory()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.replaceSelectedWith(myHero);
        SingleInstance<UI_CanvasOverlay>.Instance.Prebattle_HeroInventoryFiller.hidePanel();
    }

    public void OnPowerupButtonPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupSelectionPanel.showPanel(this);
    }

    /// <summary>
    /// Buttons other than the one holding the incoming hero hide their powerup button and shake;
    /// that target button is enlarged to 1.2 and shakes too. The coroutine is started by name so
    /// endQuiver can stop it by name.
    /// </summary>
    public void beginQuiver()
    {
        if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.replacementID != myHero.ID)
        {
            if (powerUpButton != null)
            {
                buttonStateBeforeQuiver = powerUpButton.IsActive();
                powerUpButton.gameObject.SetActive(false);
            }
        }else
        {
            transform.localScale = Vector3.one * 1.2f;
        }
        StartCoroutine("quiverWithExcitement");
    }
    /// <summary>
    /// Undoes beginQuiver: restores the powerup button's saved visibility, the scale and a zero
    /// rotation; the rotation is reset after stopping because the coroutine leaves it tilted.
    /// </summary>
    public void endQuiver()
    {
        if (powerUpButton != null)
        {
            powerUpButton.gameObject.SetActive(buttonStateBeforeQuiver);
        }
        transform.localScale = Vector3.one;
        StopCoroutine("quiverWithExcitement");
        this.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }
    /// <summary>
    /// Each frame eases the z rotation toward a random small angle with factor 20×deltaTime. At 60
    /// fps that is about 0.33, so it covers a third of the gap per frame and gives a jitter. It
    /// loops until stopped.
    /// </summary>
    IEnumerator quiverWithExcitement()
    {
        while (true)
        {

            this.transform.localRotation =
                Quaternion.Lerp(this.transform.localRotation,
                    Quaternion.Euler(Vector3.forward * UnityEngine.Random.Range(-3, 3)),
                    20f * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Only the button showing that hero updates, using the level carried by the event.
    /// </summary>
    public void OnHeroLeveledUp(int id, int level)
    {
        if(id == myID)
        {
            HeroLevelTMP.text = level.ToString();
            setNotification();
        }
    }

    void UI_HeroInformationPanel_OnHeroLevelReset(int heroID, int level)
    {
        if(heroID == myID)
        {
            HeroLevelTMP.text = level.ToString();
        }
    }

    /// <summary>
    /// The id is ignored, so every enabled button recomputes its dot.
    /// </summary>
    public void OnHeroEvolved(int id, int level)
    {
        setNotification();
    }

    /// <summary>
    /// Re-reads myHero.Icon when a costume is equipped for this hero and assigns it only if it
    /// differs; the overlay image is not touched.
    /// </summary>
    void CostumeHandler_onEquippedCostume(CostumeHandler costumeHandler, Costume costume)
    {
        if(costumeHandler != null && myHero != null && costumeHandler.heroId == myHero.ID)
        {
            var herosprite = myHero.Icon;
            if (HeroImage.sprite != herosprite)
            {
                HeroImage.sprite = herosprite;
            }
        }
    }

    /// <summary>
    /// Adds one when the hero is at max level, below max tier, not borrowed and owns enough soul
    /// stones for the next tier; one more for a badge skill point; then the costume dot count. For
    /// example, a hero ready to evolve, with the badge flag set and 2 costume dots, gives 4. The
    /// dot is set with true even when the count is 0.
    /// </summary>
    public void setNotification()
    {
        if (notificationDot == null) { return; }
        if (myHero == null) { return; }
        int noticeCount = 0;
        //Check soulstone requirement
        if (myHero.Level  == myHero.MaxLevel)
        {
            if(myHero.Tier < myHero.MaxTier && !myHero.IsBorrowed)
            {
                // The requirement is for the tier being reached (Tier + 1) and is compared with
                // the owned stack, which counts as 0 when the player has no entry.
                int requiredSoulStone = Hero.NextTierSoulStone(myHero.Tier + 1);
                SoulStone currentHeroSoulStone = (SoulStone)Singleton<ItemPool>.Instance.items.Find(item => item is SoulStone && ((SoulStone)item).heroID == myHero.ID);
                ItemMetaData ownedSoulStone = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(item => item.id == currentHeroSoulStone.ItemId);
                int owningSoulstonecount = 0;
                if(ownedSoulStone != null)
                {
                    owningSoulstonecount = ownedSoulStone.amount;
                }
                if (requiredSoulStone <= owningSoulstonecount)
                {
                    noticeCount++;
                }
            }
        }
        //Check SkillpointGain from badges
        if (myHero.didReceiveSkillPointFromBadge)
        {
            noticeCount++;
        }

        noticeCount += myHero.CostumeNoticeDots;

        notificationDot.setDot(true, noticeCount);
    }

    /// <summary>
    /// When set, OnPressed ignores presses.
    /// </summary>
    private bool isHiddenHero;
    public void setHiddenHero(bool toggle)
    {
        isHiddenHero = toggle;
    }
}
