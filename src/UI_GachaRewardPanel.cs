using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using ZombieRollerz;

/// <summary>
/// Plays the reveal of one draw result: the prize ball, the other loot flying to slots, then the
/// primary skill or hero. Ten-draw results are shown one at a time through this panel and handed
/// back to UI_GachaReward10Panel on close.
/// </summary>
public class UI_GachaRewardPanel : SingleInstance<UI_GachaRewardPanel>
{
    /// <summary>
    /// Item id looked up in ItemPool to show a returned tier-up ticket in the extra slot after the
    /// other loot.
    /// </summary>
    public const string ticketTierUpID = "gacha_Ticket_TierUp";

    [Header("Duplicate Loot")]
    public GameObject duplicateLootDustExplosion;
    public GameObject duplicateLootGoldExplosion;
    public GameObject duplciateLootGemExplosion;
    public Transform normalLootPrimaryPosition;
    public UI_LootTemplate duplicateLoot;
    public float duplicateWaitTime;

    [Header("Primary Loot")]
    public float delayAfterOtherLootIsShown;
    public GameObject flyingPrimaryLootFXPrefab;
    
    public Color normalColor;
    public Color epicColor;
    public Color legendaryColor;

    public float primaryFlyTime;
    public AnimationCurve primaryFlyingAnimationCurve;
    public float primaryNormalAppearTime;
    public GameObject primaryNormalFX;
    public float primaryEpicAppearTime;
    public GameObject primaryEpicFX;
    public float primaryLegendaryAppearTime;
    public GameObject primaryLegendaryFX;
    public Image statusTag;
    public Sprite statusNew;
    public Sprite statusUpgrade;
    public Sprite statusOwned;
    public Transform skillPanel;
    public TMPro.TextMeshProUGUI oldskillhint;
    public UI_SkillButton_Inventory skillItem;
    public Animator skillItemAnimator;
    public Transform heroPanel;
    public Image heroImage;
    public Image heroBGImage;
    public Transform heroStarPanel;
    public TMPro.TextMeshProUGUI heroName;

    [Header("Tier Up")]
    public GameObject FrameShineObject;
    public GameObject TierUpTicketObject;
    public Image FrameShineImage;
    public ParticleSystem frameShinePS;
    public GameObject LevelDiamondShineObject;
    public Image levelDiamondShineImage;
    public ParticleSystem levelDiamondPS;
    
    [Header("Rarity Up")]
    public GameObject RarityTicketObject;

    [Header("Other Loot")]
    public GameObject flyingLootFXPrefab;
    public Transform contentPanel;
    public Transform gachaBall;
    public Transform fxPanel;
    public float openDelay;
    public float animationDelay;
    public float flyTime;
    public float delayBetweenLoot;
    public AnimationCurve flyingAnimationCurve;
    public float normalAppearTime;
    public GameObject normalFX;
    public float epicAppearTime;
    public GameObject epicFX;
    public float legendaryAppearTime;
    public GameObject legendaryFX;

    [Header("Animation")]
    public UI_OpenGachaAnimation gachaAnimation;

    [Header("Other")]
    public GameObject skipHint;
    public GameObject skipAllButton;
    public GameObject background;
    public GameObject foreground;
    public float closePanelDelay;

    public AudioClip audio_shake;
    public AudioClip audio_pop;
    public AudioClip audio_lootReveal;
    public AudioClip audio_primaryLootReveal;
    public AudioClip audio_duplicateCurrencyExplosion;

    /// <summary>
    /// Internal - Whether the panel is being animated
    /// </summary>
    private bool isAnimating;
    /// <summary>
    /// Internal - Whether the panel is fast forwarding through the animation
    /// </summary>
    private bool isSkipping;
    /// <summary>
    /// Internal - whether to fast forward through the animation
    /// </summary>
    private bool fastForward;
    /// <summary>
    /// Internal - Whether the primary loot was a skill
    /// </summary>
    private bool primaryLootWasSkill;
    /// <summary>
    /// Internal - Whether or not the player has been shown the replace skill panel
    /// </summary>
    private bool showedReplacePanel;
    /// <summary>
    /// Internal - Whether or not the primary loot was a duplicate of an already owned skill
    /// </summary>
    private bool isDuplicate;
    /// <summary>
    /// Internal - Whether we should display the hint that the old skill was replaced
    /// </summary>
    private bool showOldSkillHint;
    /// <summary>
    /// Internal - Whether or not the primary loot was displayed already
    /// (this is specifically for duplicates, as duplicates always have a free item when its animate, regardless +
    ///  if it was primary or not)
    /// </summary>
    private bool shownPrimary;
    /// <summary>
    /// Internal - preventing any shaking while we're activating another gatcha
    /// </summary>
    private bool canSpawnObject;
    /// <summary>
    /// Internal - whether its 10 gatcha is being opened
    /// </summary>
    private bool is10Pull;

    /// <summary>
    /// Used to determine which items in the gatcha has already been revealed
    /// </summary>
    private bool[] shownIndices = new bool[4];
    private SkillMetaData primaryLootSMD;
    /// <summary>
    /// Stores a stored gatcha result in case the skip button is pressed
    /// </summary>
    private GatchaResult storedGResult;

    /// <summary>
    /// For a few seconds after the user presses skip, skipping won't close the window in case they are
    /// mashing the screen
    /// </summary>
    private float lastTimePressedSkip;

    private ZombieRollerz.Item heroItem;
    private float smashDelay = 0.35f;

    /// <summary>
    /// Either 0 or 1. It is 1 only for a single draw where a tier-up ticket was used and the skill
    /// did not upgrade, so the ticket is shown as returned.
    /// </summary>
    private int tierupTicketsReturned;

    // 10 pull

    public void initGachaLoot(GatchaResult gResult, bool _is10Pull)
    {
        is10Pull = _is10Pull;
        if (is10Pull)
        {
            skipAllButton.SetActive(true);
            skipHint.SetActive(false);
        }
        else
        {
            // A ticket counts as returned only if one was both used and still available. An
            // upgraded result consumed it, so nothing is returned.
            if (SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.DidUseTierUpTicket &&
                SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.tierUpTicketsAvailable > 0)
            {
                if (gResult.skillInfo.upgraded)
                {
                    tierupTicketsReturned = 0;
                }
                else
                {
                    tierupTicketsReturned = 1;
                }
            }
            else
            {
                tierupTicketsReturned = 0;
            }
            skipAllButton.SetActive(false);
            skipHint.SetActive(true);
        }
        
        // Ticket and shine overlays may still be active from the previous result, so they are
        // hidden before the new reveal starts.
        RarityTicketObject.SetActive(false);
        FrameShineObject.SetActive(false);
        TierUpTicketObject.SetActive(false);
        LevelDiamondShineObject.SetActive(false);
        // Kept so skipAnimation can rebuild the final state after all running coroutines have been
        // stopped.
        storedGResult = gResult;
        showPanel();
        StartCoroutine(beginLootAnimation(gResult));
    }

    public void skipAllPulls()
    {
        // Stops the reveal wherever it is. hidePanel then unsubscribes from the animation events
        // and clears the per-result state.
        StopAllCoroutines();
        hidePanel();
    }

    /// <summary>
    /// Internal - Configures the duplicate loot, it is shown when the skill was already owned by the player
    /// </summary>
    /// <param name="gResult">The Gatcha Result</param>
    private void setDuplicateLoot(GatchaResult gResult)
    {
        // Resets the duplicate slot to hidden and not tappable, whether or not this result is a
        // duplicate.
        duplicateLoot.bgImage.enabled = false;
        duplicateLoot.gameObject.SetActive(false);

        skillItem.skillButton.interactable = true;
        duplicateLoot.lootImage.raycastTarget = false;
        duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = false;
        // With no dust and no superdust there is nothing to convert to, so isDuplicate keeps its
        // current value.
        if (gResult.skillInfo.dust <= 0 && gResult.skillInfo.superdustAmount <= 0)
        {
            return;
        }
        // A ten-draw result never converts the skill into currency here.
        if (is10Pull) { return; }

        isDuplicate = true;

        // This placeholder is always replaced, because one of the two branches below must match
        // after the early return.
        Reward reward = new Reward(ItemType.gold, 1);
        if (gResult.skillInfo.dust > 0)
        {
            reward = new Reward(ItemType.skillDust, gResult.skillInfo.dust);
        }
        else if (gResult.skillInfo.superdustAmount > 0)
        {
            // Superdust comes from its own item id. The amount from the result overrides whatever
            // amount the pool's reward carries.
            reward = Singleton<ItemPool>.Instance.ItemIdToReward(gResult.skillInfo.superdustID);
            reward.amount = gResult.skillInfo.superdustAmount;
        }
        duplicateLoot.setItem(reward);
        duplicateLoot.lootAmount.text = "x" + reward.amount;
    }

    /// <summary>
    /// Internal - Starts the loot animation from start to end, with all elements in between
    /// </summary>
    /// <param name="gResult">The Gatcha Result</param>
    public IEnumerator beginLootAnimation(GatchaResult gResult)
    {
        isAnimating = true;

        skillPanel.gameObject.SetActive(false);
        heroPanel.gameObject.SetActive(false);

        setDuplicateLoot(gResult);

        //Move skill to appear, we move it out of its panel to animate it
        skillPanel.transform.position = normalLootPrimaryPosition.position;

        // Entries with zero or negative amounts are dropped before the slots are counted.
        // Otherwise they would take an empty slot.
        gResult.itemsInfo.RemoveAll((GatchaResult.ItemInfo grii) => {
            return grii.amount <= 0; // just in case
        });

        // A hero is shown in the hero panel as the primary loot, so it is removed from the list
        // and does not take a content slot.
        this.heroItem = findHeroItem(gResult.itemsInfo);
        if (heroItem != null)
        {
            // Only the first entry with the hero's id is removed.
            gResult.itemsInfo.Remove(gResult.itemsInfo.Find(grii => grii.id == heroItem.ItemId));
        }
        // Reserves one more slot after the items for the returned ticket. For example, 3 items
        // plus a returned ticket activates children 0 to 3.
        int additionalTicketSlot = 0;
        if (tierupTicketsReturned > 0) { additionalTicketSlot = 1; }
        foreach (Transform child in contentPanel)
        {
            if (child.GetSiblingIndex() < gResult.itemsInfo.Count + additionalTicketSlot)
            {
                child.gameObject.SetActive(true);
                UI_LootTemplate lootSlot = child.GetComponent<UI_LootTemplate>();
                lootSlot.bgImage.enabled = false;
                lootSlot.lootImage.raycastTarget = false;
                // Slots are activated but left blank so the layout already has its final size and
                // does not shift as each item appears.
                lootSlot.lootImage.enabled = false;
                lootSlot.lootAmount.text = string.Empty;
                lootSlot.lootImage.raycastTarget = false;
                lootSlot.GetComponent<UI_TooltipHandler>().canTriggerByPress = false;
                // changes when reveealed (but this is needed to avoid layout switching when the loot is shown)
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(openDelay);

        // Rarity tickets are for duplicate cards 
        if (SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.DidUseRareLegTicket &&
            SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.rarityUpTicketsAvailable > 0)
        {
            // The rarity-up ticket plays once, before any loot leaves the ball.
            yield return RarityUpTicketSlam();
        }
        
        int index = 0;
        foreach (var grii in gResult.itemsInfo)
        {
            // Each item waits for the ball's half-open event, delivered through halfOpened, before
            // it spawns. The flag is cleared again so the next item waits for its own event.
            gachaAnimation.playHalf();
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shake);
            while (!canSpawnObject)
            {
                yield return null;
            }
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_pop);
            canSpawnObject = false;
            // The item's flight runs on its own coroutine, so the next shake can start after
            // delayBetweenLoot without waiting for this item to land.
            StartCoroutine(beginOtherLootAnimation(grii, index));
            index++;
            yield return new WaitForSeconds(delayBetweenLoot);
        }

        // Primary loot
        if (heroItem != null) // Hero Loot
        {
            HeroItem hItem = heroItem as HeroItem;
            heroImage.sprite = hItem.GetIconSprite();
            heroName.text = hItem.GetDisplayName();
            Hero h = Singleton<HeroPool>.Instance.GetHero(hItem.heroID);
            heroBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(h.Element);
            foreach (Transform child in heroStarPanel)
            {
                // Shows the first h.Star stars. For example, Star = 3 with 5 children activates
                // children 0 to 2 and hides 3 and 4.
                if (child.GetSiblingIndex() < h.Star)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
            primaryLootWasSkill = false;
            yield return StartCoroutine(beginPrimaryLoot(false));
        }
        else // Skill Loot
        {
            primaryLootSMD = Singleton<SkillPool>.Instance.GetSkill(gResult.skillInfo.id);
            // For an upgraded result the skill first appears at its old level. The tier-up
            // sequence in revealPrimaryLoot then lights the new level diamond.
            if (gResult.skillInfo.upgraded)
            {
                // The metadata returned by SkillPool is changed directly here. The reveal, the
                // skip path and hidePanel later set the same object back to the full level.
                primaryLootSMD.Level = storedGResult.skillInfo.level - 1;
            }
            else
            {
                primaryLootSMD.Level = storedGResult.skillInfo.level;
            }
                
            skillItem.setSkillIconFrameOnly(primaryLootSMD);
            if (isDuplicate)
            {
                // A duplicate skill cannot be pressed, because it is replaced by the currency
                // slot.
                skillItem.skillButton.interactable = false;
            }
            else
            {
                skillItem.skillButton.interactable = true;
            }
            primaryLootWasSkill = true;
            // The tag stays hidden during the flight and is set up when the skill is revealed.
            setSkillTag(primaryLootSMD, false);

            yield return new WaitForSeconds(delayAfterOtherLootIsShown);
            yield return StartCoroutine(beginPrimaryLoot(true));
        }
        // Cleared only after beginPrimaryLoot has returned, but the reveal it starts keeps running
        // on its own coroutine. A skip during that reveal is therefore treated as a close request.
        isAnimating = false;
    }

    /// <summary>
    /// Internal - Sets the tier up ticket for display in the slot after the other rewards
    /// </summary>
    /// <param name="baseItemCount">Where we take the index from, after set number of gacha items </param>
    public void setTierUpTicket(int baseItemCount)
    {
        GameObject normalFXInstance = null;

        // The ticket uses the content child right after the last item, which is the slot reserved
        // by additionalTicketSlot.
        UI_LootTemplate lootSlot = contentPanel.GetChild(baseItemCount).GetComponent<UI_LootTemplate>();
        ZombieRollerz.Item theItem = Singleton<ItemPool>.Instance.items.Find(it =>
        {
            return it.ItemId == ticketTierUpID;
        });
        if (theItem != null)
        {
            lootSlot.bgImage.enabled = false;
            lootSlot.lootImage.sprite = theItem.GetIconSprite();
            lootSlot.lootImage.enabled = true;
            lootSlot.lootAmount.text = "x1"; // always is 1
            lootSlot.lootImage.raycastTarget = true;
            lootSlot.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.gacha_Ticket_TierUp_Return);
            lootSlot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;

            if (baseItemCount >= shownIndices.Length || !shownIndices[baseItemCount]) // the ticket slot may lie past the tracked item slots
            {
                normalFXInstance = Instantiate(normalFX, lootSlot.transform.position, Quaternion.identity);
                normalFXInstance.transform.SetParent(fxPanel);
            }
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("GachaPanel: Item with ID:" + ticketTierUpID + " was not found.");
            }
        }
    }

    /// <summary>
    /// Internal - Show the slamming of hte ticket before the main 3 gacha items are unleashed
    /// </summary>
    public IEnumerator RarityUpTicketSlam()
    {
        // One rarity-up ticket is used up as soon as its animation starts.
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.rarityUpTicketsAvailable--;
        gachaAnimation.playRarityUp();
        yield return new WaitForSeconds(1.5f); // arbitrary, should be enough time for the animation to play
    }

    /// <summary>
    /// Internal - Begins the animation for the primary loot
    /// </summary>
    /// <param name="isSkill">Whether the primary loot is a skill</param>
    public IEnumerator beginPrimaryLoot(bool isSkill)
    {
        // The primary loot waits for the full-open event, delivered through fullOpened, instead of
        // the half-open event.
        gachaAnimation.playFull();
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shake);
        while (!canSpawnObject)
        {
            yield return null;
        }
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_pop);
        canSpawnObject = false;
        
        GameObject fxInstance = Instantiate(flyingPrimaryLootFXPrefab, gachaBall.position, Quaternion.identity);
        fxInstance.transform.SetParent(fxPanel);
        float timer = 0;
        Vector3 destinationPosition = Vector3.zero;
        if (isSkill)
        {
            destinationPosition = skillPanel.position;
            // The trail colour follows the skill's rarity. A hero keeps the prefab's colour.
            var m = fxInstance.GetComponent<ParticleSystem>().main;
            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.normal)
            {
                m.startColor = normalColor;
            }
            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.epic)
            {
                m.startColor = epicColor;
            }
            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.legendary)
            {
                m.startColor = legendaryColor;
            }
        }
        else
        {
            destinationPosition = heroPanel.position;
        }
        
        while (timer < primaryFlyTime)
        {
            // Unscaled time keeps the flight moving even when Time.timeScale is changed.
            timer += Time.unscaledDeltaTime;
            float evaluation = primaryFlyingAnimationCurve.Evaluate(timer / primaryFlyTime);
            fxInstance.transform.position = Vector3.Lerp(gachaBall.position, destinationPosition, evaluation);
            yield return null;
        }
        // Snaps the effect to the exact target, because the last step can stop short of a curve
        // value of 1.
        fxInstance.transform.position = destinationPosition;
        timer = 0;
        float appearTime = 0;
        GameObject fxRevealInstance = null;
        GameObject fxRevealToCreate = null;
        if (rarityOfLoot() == SkillMetaData.Rarity.legendary)
        {
            appearTime = primaryLegendaryAppearTime;
            fxRevealToCreate = primaryLegendaryFX;
        }
        else if (rarityOfLoot() == SkillMetaData.Rarity.epic)
        {
            appearTime = primaryEpicAppearTime;
            fxRevealToCreate = primaryEpicFX;
        }
        else
        {
            appearTime = primaryNormalAppearTime;
            fxRevealToCreate = primaryNormalFX;
        }
        // With a zero appear time or no effect prefab, the flying effect object is left in place.
        // It is cleared with the other fx children on skip or hide.
        if (appearTime > 0 && fxRevealToCreate != null)
        {
            while (timer < appearTime)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
            if (isSkill)
            {
                fxRevealInstance = Instantiate(fxRevealToCreate, skillPanel.position, Quaternion.identity);
            }
            else
            {
                fxRevealInstance = Instantiate(fxRevealToCreate, heroPanel.position, Quaternion.identity);
            }
            fxRevealInstance.transform.SetParent(fxPanel);
            // Marks the primary reveal as shown so the skip path does not play the duplicate
            // conversion a second time.
            shownPrimary = true;
            Destroy(fxInstance);
        }
        // Started without being awaited, so beginPrimaryLoot ends while the reveal is still
        // playing.
        StartCoroutine(revealPrimaryLoot(isSkill));
    }

    /// <summary>
    /// Internal - Adjust the alpha of a colour, as well as returning the new value
    /// </summary>
    /// <param name="c"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public Color adjustAlpha(Color c, float value)
    {
        return new Color(c.r, c.g, c.b, value);
    }

    /// <summary>
    /// Internal - Reveals the primary loot that was not revealed in its animation
    /// </summary>
    /// <param name="isSkill">Whether the primary loot is a skill</param>
    public IEnumerator revealPrimaryLoot(bool isSkill)
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_primaryLootReveal);
        if (isSkill)
        {
            skillPanel.gameObject.SetActive(true);

            FrameShineObject.SetActive(true);
            FrameShineImage.color = adjustAlpha(FrameShineImage.color, 1f);

            var psmm = frameShinePS.GetComponent<ParticleSystem>().main;

            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.normal)
            {
                psmm.startColor = normalColor;
            }
            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.epic)
            {
                psmm.startColor = epicColor;
            }
            if (primaryLootSMD.SkillRarity == SkillMetaData.Rarity.legendary)
            {
                psmm.startColor = legendaryColor;
            }

            frameShinePS.transform.localScale = Vector3.one * 2.5f;
            frameShinePS.Play();
            float shineTime = 1f;
            float shineHoldTime = 0.75f;
            float deshineTime = 0.5f;
            float timer = 0;
            // Holds the full shine, then fades alpha and particle scale together from full to zero
            // over deshineTime. These loops use scaled time, unlike the flights.
            yield return new WaitForSeconds(shineHoldTime);
            timer = deshineTime;
            frameShinePS.Stop();
            while (timer > 0)
            {
                FrameShineImage.color = adjustAlpha(FrameShineImage.color, Mathf.Lerp(0f, 1f, timer / deshineTime));
                frameShinePS.transform.localScale = Vector3.one * 2.5f * (timer / deshineTime);
                timer -= Time.deltaTime;
                yield return null;
            }
            FrameShineObject.SetActive(false);
            // The skill face is filled in only after the shine hides the frame.
            skillItem.setSkill(primaryLootSMD);
            primaryLootSMD.Level = storedGResult.skillInfo.level;
            setSkillTag(primaryLootSMD);
            if (storedGResult.skillInfo.upgraded)
            {
                // A tier-up ticket is used up only when the result actually upgraded.
                SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.tierUpTicketsAvailable--;
                yield return new WaitForSeconds(0.5f);
                FrameShineObject.SetActive(true);
                Animator tierUpTicketAnimator = TierUpTicketObject.GetComponent<Animator>();
                TierUpTicketObject.SetActive(true);
                tierUpTicketAnimator.Play("UI_Smash");
                timer = smashDelay;
                while (timer > 0)
                {
                    timer -= Time.deltaTime;
                    yield return null;
                }
                skillItemAnimator.Play("UIA_PressedPop");
                timer = deshineTime;
                while (timer > 0)
                {
                    FrameShineImage.color = adjustAlpha(FrameShineImage.color, Mathf.Lerp(0f, 1f, timer / deshineTime));
                    timer -= Time.deltaTime;
                    yield return null;
                }
                FrameShineObject.SetActive(false);
                // The new level minus one is the index of the new diamond. For example, an upgrade
                // to level 3 shows level 2, and child 2 is the third diamond.
                LevelDiamondShineObject.transform.position = skillItem.levelDiamondGroup.GetChild(storedGResult.skillInfo.level - 1).transform.position;
                LevelDiamondShineObject.SetActive(true);
                levelDiamondPS.Play();
                shineTime = 0.5f;
                shineHoldTime = 0.5f;
                deshineTime = 0.5f;
                timer = 0;
                while (timer < shineTime)
                {
                    levelDiamondShineImage.color = adjustAlpha(levelDiamondShineImage.color, Mathf.Lerp(0f, 1f, timer / shineTime));
                    timer += Time.deltaTime;
                    yield return null;
                }
                yield return new WaitForSeconds(shineHoldTime);
                // The new diamond is turned on at full colour while the shine is held over it,
                // then the shine fades out.
                skillItem.levelDiamondGroup.GetChild(storedGResult.skillInfo.level - 1).gameObject.SetActive(true);
                skillItem.levelDiamondGroup.GetChild(storedGResult.skillInfo.level - 1).GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                timer = deshineTime;
                levelDiamondPS.Stop();
                while (timer > 0)
                {
                    levelDiamondShineImage.color = adjustAlpha(levelDiamondShineImage.color, Mathf.Lerp(0f, 1f, timer / deshineTime));
                    timer -= Time.deltaTime;
                    yield return null;
                }
                LevelDiamondShineObject.SetActive(false);
            }
            // Ten-draw results never show the returned ticket here.
            if (tierupTicketsReturned > 0 && !is10Pull)
            {
                setTierUpTicket(storedGResult.itemsInfo.Count);
            }
            if (showOldSkillHint)
            {
                oldskillhint.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                oldskillhint.gameObject.SetActive(true);
            }
            // A duplicate skill is swapped for its currency after duplicateWaitTime.
            if (isDuplicate)
            {
                yield return new WaitForSeconds(duplicateWaitTime);
                GameObject fxRevealInstance = null;
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_duplicateCurrencyExplosion);
                if (storedGResult.skillInfo.dust > 0)
                {
                    // Only dust has an explosion here. For superdust the null check below skips
                    // the parenting.
                    fxRevealInstance = Instantiate(duplicateLootDustExplosion, duplicateLoot.transform.position, Quaternion.identity);
                }
                if (fxRevealInstance != null)
                {
                    fxRevealInstance.transform.SetParent(fxPanel);
                    fxRevealInstance.transform.localScale = Vector3.one;
                }
                skillItem.gameObject.SetActive(false);
                duplicateLoot.gameObject.SetActive(true);
                duplicateLoot.lootImage.raycastTarget = true;
                duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
                fxRevealInstance = Instantiate(primaryNormalFX, duplicateLoot.transform.position, Quaternion.identity);
                fxRevealInstance.transform.SetParent(fxPanel);
            }
        }
        else
        {
            heroPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Internal - Find the corresponding Item for a list of items with their respective ids attached
    /// </summary>
    /// <param name="griiList"></param>
    /// <returns></returns>
    public ZombieRollerz.Item findHeroItem(List<GatchaResult.ItemInfo> griiList)
    {
        ZombieRollerz.Item theItem;
        foreach (GatchaResult.ItemInfo grii in griiList)
        {
            theItem = Singleton<ItemPool>.Instance.items.Find(it =>
            {
                return it.ItemId == grii.id;
            });
            if (theItem != null)
            {
                if (theItem is HeroItem)
                {
                    return theItem;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Internal - Begins the animation for the non-primary loot
    /// </summary>
    /// <param name="grii">The item info of the loot</param>
    /// <param name="index">The index of the loot in the content panel</param>
    public IEnumerator beginOtherLootAnimation(GatchaResult.ItemInfo grii, int index)
    {
        // Waits one frame before spawning, so the flight starts on the frame after the loop that
        // started it.
        yield return null;
        GameObject fxInstance = Instantiate(flyingLootFXPrefab, gachaBall.position, Quaternion.identity);
        fxInstance.transform.SetParent(fxPanel);
        float timer = 0;
        // The target slot is read once. If the layout moves during the flight, the effect still
        // lands at the old position.
        Vector3 destinationPosition = contentPanel.GetChild(index).transform.position;
        while (timer < flyTime)
        {
            timer += Time.unscaledDeltaTime;
            float evaluation = flyingAnimationCurve.Evaluate(timer / flyTime);
            fxInstance.transform.position = Vector3.Lerp(gachaBall.position, destinationPosition, evaluation);
            yield return null;
        }
        fxInstance.transform.position = destinationPosition;
        timer = 0;
        float appearTime = 0;
        GameObject fxRevealInstance = null;
        GameObject fxRevealToCreate = null;
        if (rarityOfLoot() == SkillMetaData.Rarity.legendary)
        {
            appearTime = legendaryAppearTime;
            fxRevealToCreate = legendaryFX;
        }
        else if (rarityOfLoot() == SkillMetaData.Rarity.epic)
        {
            appearTime = epicAppearTime;
            fxRevealToCreate = epicFX;
        }
        else
        {
            appearTime = normalAppearTime;
            fxRevealToCreate = normalFX;
        }
        if (appearTime > 0 && fxRevealToCreate != null)
        {
            while (timer < appearTime)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }
            // Marked only after the appear wait has passed. A skip before that point replays the
            // reveal effect for this slot.
            shownIndices[index] = true;
            fxRevealInstance = Instantiate(fxRevealToCreate, destinationPosition, Quaternion.identity);
            fxRevealInstance.transform.SetParent(fxPanel);
        }
        Destroy(fxInstance);
        
        revealOtherLoot(grii, index, destinationPosition);
    }

    /// <summary>
    /// Internal - Reveals the loot that was not revealed in its animation
    /// </summary>
    /// <param name="grii">The item info for the non-primary loot revealed</param>
    /// <param name="index">The index of the reward, used to locate it in the content panel</param>
    /// <param name="position">The position the loot will appear</param>
    public void revealOtherLoot(GatchaResult.ItemInfo grii, int index, Vector3 position)
    {
        UI_LootTemplate lootSlot = contentPanel.GetChild(index).GetComponent<UI_LootTemplate>();
        // An id missing from ItemPool leaves the slot blank and only logs an error.
        ZombieRollerz.Item theItem = Singleton<ItemPool>.Instance.items.Find(it =>
        {
            return it.ItemId == grii.id;
        });
        if (theItem != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_lootReveal);
            lootSlot.bgImage.enabled = false;
            lootSlot.lootImage.sprite = theItem.GetIconSprite();
            lootSlot.lootImage.enabled = true;
            lootSlot.lootAmount.text = "x" + grii.amount.ToString();
            lootSlot.setToolTipText(theItem.GetDescription);
            lootSlot.lootImage.raycastTarget = true;
            lootSlot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("GachaPanel: Item with ID:" + grii.id + " was not found.");
            }
        }
    }

    /// <summary>
    /// Internal - Returns the rarity of the primary loot
    /// </summary>
    public SkillMetaData.Rarity rarityOfLoot()
    {
        return SkillMetaData.Rarity.normal;
    }

    /// <summary>
    /// Attempts to skip the animation that is being played, if it is already done, attempts to close the element
    /// </summary>
    public void skipAnimation()
    {
        // A second press while the skip is running only shortens the duplicate wait and never
        // closes the panel.
        if (isSkipping)
        {
            fastForward = true;
            return;
        }
        if (isAnimating)
        {            
            // Records when the skip was pressed. A close request within closePanelDelay of it is
            // ignored, so repeated taps during the skip do not close the panel at once.
            lastTimePressedSkip = Time.time;
            // Stops the main reveal and every per-item flight it started. The skip coroutine then
            // rebuilds the whole final state from storedGResult.
            StopAllCoroutines();
            StartCoroutine(skipAnimationCoroutine());
            isAnimating = false;
            isSkipping = true;
        }
        else
        {
            if (Time.time - lastTimePressedSkip > closePanelDelay)
            {
                hidePanel();
            }
        }
    }

    /// <summary>
    /// Internal - Used to reveal content until skipping fully
    /// </summary>
    public IEnumerator skipAnimationCoroutine()
    {
        #region clean up
        FrameShineObject.SetActive(false);
        TierUpTicketObject.SetActive(false);
        LevelDiamondShineObject.SetActive(false);
        skillPanel.gameObject.SetActive(false);
        heroPanel.gameObject.SetActive(false);

        // destroy all fx
        foreach (Transform child in fxPanel)
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // over fxPanel here is allowed.
            Destroy(child.gameObject);
        }
        #endregion

        #region cleaning up loot slot
        storedGResult.itemsInfo.RemoveAll((GatchaResult.ItemInfo grii) => {
            return grii.amount <= 0; // just in case
        });

        // cleaning of loot slot
        int additionalTicketSlot = 0;
        if (tierupTicketsReturned > 0) { additionalTicketSlot = 1; }
        foreach (Transform child in contentPanel)
        {
            if (child.GetSiblingIndex() < storedGResult.itemsInfo.Count + additionalTicketSlot)
            {
                child.gameObject.SetActive(true);
                UI_LootTemplate lootSlot = child.GetComponent<UI_LootTemplate>();
                lootSlot.bgImage.enabled = false;
                lootSlot.lootImage.enabled = false;
                lootSlot.lootAmount.text = string.Empty;
                lootSlot.lootImage.raycastTarget = false;
                // changes when reveealed (but this is needed to avoid layout switching when the loot is shown)
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
        #endregion

        // The ball is put into its opened state at once, so no open event is awaited on this path.
        gachaAnimation.setToOpenedFrame();
        yield return null;

        GameObject fxRevealInstance = null;

        // This is where the actual skipping of animation happens
        int index = 0;
        foreach (var grii in storedGResult.itemsInfo) // reveal all loot
        {
            UI_LootTemplate lootSlot = contentPanel.GetChild(index).GetComponent<UI_LootTemplate>();
            ZombieRollerz.Item theItem = Singleton<ItemPool>.Instance.items.Find(it =>
            {
                return it.ItemId == grii.id;
            });
            if (theItem != null)
            {
                lootSlot.bgImage.enabled = false;
                lootSlot.lootImage.sprite = theItem.GetIconSprite();
                lootSlot.lootImage.enabled = true;
                lootSlot.lootAmount.text = "x" + grii.amount.ToString();
                lootSlot.lootImage.raycastTarget = true;
                lootSlot.setToolTipText(theItem.GetDescription);
                lootSlot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;

                // Only slots whose reveal never played get the reveal effect.
                if (!shownIndices[index])
                {
                    fxRevealInstance = Instantiate(normalFX, lootSlot.transform.position, Quaternion.identity);
                    fxRevealInstance.transform.SetParent(fxPanel);
                }
            }
            else
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogError("GachaPanel: Item with ID:" + grii.id + " was not found.");
                }
            }
            index++;
            // One slot is filled per frame.
            yield return null;
        }
        if (tierupTicketsReturned > 0 && !is10Pull)
        {
            setTierUpTicket(storedGResult.itemsInfo.Count);
        }
        if (heroItem != null)
        {
            HeroItem hItem = heroItem as HeroItem;
            heroImage.sprite = hItem.GetIconSprite();
            heroName.text = hItem.GetDisplayName();
            Hero h = Singleton<HeroPool>.Instance.GetHero(hItem.heroID);
            heroBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(h.Element);
            foreach (Transform child in heroStarPanel)
            {
                if (child.GetSiblingIndex() < h.Star)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
            primaryLootWasSkill = false;
            heroPanel.gameObject.SetActive(true);
        }
        else
        {
            primaryLootSMD = Singleton<SkillPool>.Instance.GetSkill(storedGResult.skillInfo.id);
            // The full level is set here because the tier-up animation is not replayed on this
            // path.
            primaryLootSMD.Level = storedGResult.skillInfo.level;
            skillItem.setSkill(primaryLootSMD);
            if (isDuplicate)
            {
                skillItem.skillButton.interactable = false;
            }
            else
            {
                skillItem.skillButton.interactable = true;
            }
            primaryLootWasSkill = true;
            setSkillTag(primaryLootSMD);
            skillPanel.gameObject.SetActive(true);
        }
        
        if (primaryLootWasSkill)
        {
            skillPanel.gameObject.SetActive(true);

            if (showOldSkillHint)
            {
                oldskillhint.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                oldskillhint.gameObject.SetActive(true);
            }

            // shows the duplicateLoot
            if (isDuplicate && !shownPrimary) // if the duplicate loot is already shown, we skip the item completely
            {
                float timer = 0;

                // Waits up to duplicateWaitTime for the currency swap. Another skip press sets
                // fastForward and ends the wait early.
                while (!fastForward && timer < duplicateWaitTime)
                {
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }

                fastForward = false;

                duplicateLoot.gameObject.SetActive(true);

                if (storedGResult.skillInfo.dust > 0)
                {
                    fxRevealInstance = Instantiate(duplicateLootDustExplosion, duplicateLoot.transform.position, Quaternion.identity);
                }
                if (fxRevealInstance != null)
                {
                    fxRevealInstance.transform.SetParent(fxPanel);
                    fxRevealInstance.transform.localScale = Vector3.one;
                }
                duplicateLoot.gameObject.SetActive(true);
                skillItem.gameObject.SetActive(false);
                duplicateLoot.lootImage.raycastTarget = true;
                duplicateLoot.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
                fxRevealInstance = Instantiate(primaryNormalFX, duplicateLoot.transform.position, Quaternion.identity);
                fxRevealInstance.transform.SetParent(fxPanel);
            }
        }
        else
        {
            heroPanel.gameObject.SetActive(true);
        }
        
        // The final reveal effect is always placed at the skill panel position, even for a hero.
        fxRevealInstance = Instantiate(primaryNormalFX, skillPanel.transform.position, Quaternion.identity);
        fxRevealInstance.transform.SetParent(fxPanel);
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_primaryLootReveal);

        // Cleared last. Until then, skip presses are taken as fast-forward requests.
        isSkipping = false;
    }

    /// <summary>
    /// Message Callback - when the ball opening frame is opened, its the cue for the object to spawn
    /// </summary>
    public void halfOpened()
    {
        canSpawnObject = true;
    }
    /// <summary>
    /// Message Callback - when the ball close frame is opened, its a cue for the object to spawn as well
    /// </summary>
    public void fullOpened()
    {
        canSpawnObject = true;
    }

    /// <summary>
    /// Shows the panel
    /// </summary>
    public void showPanel()
    {
        // A bundle promotion open in front of the shop is hidden first, so it does not overlap
        // this panel.
        if (SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.foreground.activeSelf)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
        }
        background.SetActive(true);
        foreground.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.gachaRewardPanel));
        gachaAnimation.Initialize();
        // These subscriptions are paired with the unsubscriptions in hidePanel. Showing the panel
        // twice without hiding it would subscribe the handlers twice.
        UI_OpenGachaAnimation.onFullOpened += fullOpened;
        UI_OpenGachaAnimation.onHalfOpened += halfOpened;
    }

    /// <summary>
    /// Hides the panel
    /// </summary>
    public void hidePanel()
    {
        // The handlers are removed first, so a late animation event cannot set canSpawnObject
        // after the panel is closed.
        UI_OpenGachaAnimation.onFullOpened -= fullOpened;
        UI_OpenGachaAnimation.onHalfOpened -= halfOpened;

        if (SingleInstance<MapCanvas>.Instance.GatchaShop != null)
        {
            SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
        }

        /// destroy all fx
        foreach (Transform child in fxPanel)
        {
            Destroy(child.gameObject);
        }
        // reset local values
        // A close before the reveal set the skill back to its full level does it here.
        if (primaryLootSMD != null && primaryLootSMD.ID == storedGResult.skillInfo.id)
        {
            primaryLootSMD.Level = storedGResult.skillInfo.level;
        }
        isDuplicate = false;
        resetShownIndices();
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountShopDots();
        heroItem = null;
        showedReplacePanel = false;
        oldskillhint.gameObject.SetActive(false);
        // Assumes GatchaShop exists, although the code above checks it for null.
        SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha = false;
        // end
        StopAllCoroutines();
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.gachaRewardPanel);
        // In a ten-draw the background stays up and the ten-draw panel moves on to its next
        // result.
        if (is10Pull)
        {
            SingleInstance<UI_GachaReward10Panel>.Instance.onNormalFinished();
        }
        else
        {
            background.SetActive(false);
            foreground.SetActive(false);
        }

        // Cleared last, because the branch above still needs the ten-draw flag.
        is10Pull = false;
    }

    /// <summary>
    /// Internal - Matches the skill to the status tag it is supposed to display
    /// </summary>
    /// <param name="smd">The skill the tag should show information for</param>
    public void setSkillTag(SkillMetaData smd, bool show = true)
    {
        // With show false, the tag is hidden and duplicate and hint state are left unchanged.
        if (show)
        {
            statusTag.gameObject.SetActive(true);
        }
        else
        {
            statusTag.gameObject.SetActive(false);
            return;
        }
        oldskillhint.gameObject.SetActive(false);
        showOldSkillHint = false;

        int skillLevel = -1;
        if (is10Pull)
        {
            // Ten-draw results read the previous level for the result currently shown by the
            // ten-draw panel.
            skillLevel = SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[SingleInstance<UI_GachaReward10Panel>.Instance.CurrentIndex];
        } 
        else
        {
            skillLevel = SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel;
        }

        // A previous level of 0 or less means the skill was not owned, so it is tagged new.
        if (skillLevel > 0)
        {
            // A previous level at or above the new one means nothing improved, so the skill is
            // tagged as owned.
            if (skillLevel >= smd.Level)
            {
                // This is triggered if player already has this skill
                statusTag.sprite = statusOwned;
                if (!is10Pull)
                {
                    isDuplicate = true;
                }
                // this is triggered when the player gatchas for a ticket, if he has it already, its still shown as new
                if (SingleInstance<MapCanvas>.Instance.GatchaShop.openedFakeGacha)
                {
                    // A fake gacha always shows the skill as new and never converts it into
                    // currency.
                    statusTag.sprite = statusNew;
                    isDuplicate = false;
                }
            }
            else
            {
                // A higher level than before is an upgrade. The hint about the replaced skill is
                // shown only for single draws.
                statusTag.sprite = statusUpgrade;
                isDuplicate = false;
                oldskillhint.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.skilloldreplaced, storedGResult.skillInfo.dust);
                if (!is10Pull)
                {
                    showOldSkillHint = true;
                }
            }
        }
        else
        {
            statusTag.sprite = statusNew;
            isDuplicate = false;
        }
    }

    /// <summary>
    /// Clears the reveal flags so the next result replays every slot effect and the duplicate swap.
    /// </summary>
    private void resetShownIndices()
    {
        shownPrimary = false;
        for (int i = 0; i < shownIndices.Length; i++)
        {
            shownIndices[i] = false;
        }
    }
}
