/*
 * Runs the ten-draw gacha reward sequence. initPanel stores the result, shows the panel and starts
 * beginShowing10Pull, which hands each draw to the shared UI_GachaRewardPanel one at a time and
 * waits until onNormalFinished or skipAll clears waitingForSingleToFinish. showAllLoot then lays
 * the skills into three rows (four, four, rest) and the merged item rewards into two more. The
 * coroutine waits for a click before turning duplicate skills into dust slot by slot. Clicks reach
 * the flags through skipAnimation, which first ends the waits and then closes the panel through
 * hidePanel; hidePanel also stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using ZombieRollerz;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_GachaReward10Panel : SingleInstance<UI_GachaReward10Panel>
{
	/// <summary>
	/// Item ID of the tier-up ticket; the same literal is matched in showNonSkillLoot and
	/// createNormalLoot.
	/// </summary>
	public const string ticketTierUpID = "gacha_Ticket_TierUp";

	[Header("Reward Panel")]
	public Transform rewardPanel;

	public Transform rewardPanel2;

	public Transform rewardPanel3;

	public Transform rewardPanel4;

	public Transform rewardPanel5;

	public Transform totalPanel;

	public GameObject totalDustObject;

	public GameObject normalLootPrefab;

	public GameObject skillLootPrefab;

	[Header("Fx and Animation")]
	public Transform fxPanel;

	public GameObject fxChangeToDust;

	public float dustChangeInterval;

	public UI_GenericNumberCounter genericNumberCounter;

	public UISpriteShine uiSpriteShine;

	public UISpritePop uiSpritePop;

	public TextMeshProUGUI oldskillhint;

	public GameObject particlePrefab;

	public UI_GachaRewardDustAttractor dustAttractor;

	public int dustPerParticle;

	private int dustPerObject;

	public bool waitForClickToChangeIntoDust = true;

	/// <summary>
	/// Shared between the coroutine and the click handlers: a click clears it to end a wait or
	/// hurry the dust conversion, and the coroutine re-arms it afterwards.
	/// </summary>
	private bool waitingForClick = true;

	public int dustAcceleration = 25;

	public float intervalBetweenObjects;

	public float flightDuration;

	[Header("Other")]
	public GameObject background;

	public GameObject foreground;

	private GatchaResult10 pullResult;

	private bool isAnimatingDust;

	private bool skipallpulls;

	private bool waitingForSingleToFinish = true;

	private int currentIndex;

	private int upgradeDust;

	/// <summary>
	/// Time.time when the dust conversion finished; skipAnimation ignores closing clicks within one
	/// second of it.
	/// </summary>
	private float antiSkipTimer;

	/// <summary>
	/// Count of tier-up tickets listed as returned; only a positive value adds a ticket entry in
	/// showNonSkillLoot.
	/// </summary>
	private int tierupTicketsReturned;

	public int CurrentIndex => currentIndex;

	public void initPanel(GatchaResult10 _pullResult)
	{
		pullResult = _pullResult;
		bool ticketsCounted = false;
		// Only when a tier-up ticket was used and some remain does the counter keep its previous
		// value, lowered by the number of draws flagged upgraded; in every other case it is reset
		// to zero.
		if (SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.DidUseTierUpTicket && SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.tierUpTicketsAvailable > 0 && pullResult != null && pullResult.gachas != null)
		{
			List<GatchaResult10.SingleGachaInfo> upgradedDraws = pullResult.gachas.FindAll((GatchaResult10.SingleGachaInfo sgi) => sgi.skillInfo.upgraded);
			if (upgradedDraws != null)
			{
				int count = upgradedDraws.Count;
				ticketsCounted = true;
				tierupTicketsReturned -= count;
			}
		}
		if (!ticketsCounted)
		{
			tierupTicketsReturned = 0;
		}
		showPanel();
		// Flags are reset before the coroutine starts so that skip or click state from a previous
		// run does not carry over.
		waitingForClick = true;
		skipallpulls = false;
		totalDustObject.SetActive(value: false);
		oldskillhint.text = string.Empty;
		StartCoroutine(beginShowing10Pull());
	}

	public void skipAll()
	{
		// Clearing both waits and setting skipallpulls ends the current draw's wait and makes each
		// remaining draw bypass the single reveal.
		SingleInstance<UI_GachaRewardPanel>.Instance.skipAllPulls();
		skipallpulls = true;
		waitingForClick = false;
		waitingForSingleToFinish = false;
	}

	public void setWaitingForClick(bool value)
	{
		waitingForClick = value;
	}

	public void skipAnimation()
	{
		if (isAnimatingDust)
		{
			dustAttractor.OnDisable();
			isAnimatingDust = false;
		}
		else if (waitingForClick)
		{
			setWaitingForClick(value: false);
		}
		else
		{
			// A closing click within one second of the dust conversion ending is ignored, so a
			// click meant for the animation does not also close the panel.
			if (Time.time - antiSkipTimer < 1f)
			{
				return;
			}
			hidePanel();
		}
	}

	public void onNormalFinished()
	{
		waitingForSingleToFinish = false;
	}

	private IEnumerator beginShowing10Pull()
	{
		clearAllPanels();
		currentIndex = 0;
		// One draw per pass: the next draw starts only after the current reveal reports it is
		// done, with an extra frame between draws.
		while (currentIndex < pullResult.gachas.Count)
		{
			waitingForSingleToFinish = true;
			if (!skipallpulls)
			{
				SingleInstance<UI_GachaRewardPanel>.Instance.initGachaLoot(createGatchaResult(pullResult.gachas[currentIndex]), _is10Pull: true);
			}
			else
			{
				// Skipped draws re-arm the click wait and count as finished at once, so the
				// summary then waits for a fresh click before converting dust.
				setWaitingForClick(value: true);
				waitingForSingleToFinish = false;
			}
			while (waitingForSingleToFinish)
			{
				yield return null;
			}
			currentIndex++;
			yield return null;
		}
		SingleInstance<UI_GachaRewardPanel>.Instance.background.SetActive(value: false);
		SingleInstance<UI_GachaRewardPanel>.Instance.foreground.SetActive(value: false);
		showAllLoot();
		while (waitingForClick)
		{
			yield return null;
		}
		setWaitingForClick(value: true);
		int dustFromDuplicates = 0;
		int totalDust = 0;
		List<UI_LootTemplate_Skill> upgradeList = new List<UI_LootTemplate_Skill>();
		List<UI_LootTemplate_Skill> ownedList = new List<UI_LootTemplate_Skill>();
		genericNumberCounter.reset();
		for (int i = 0; i < pullResult.gachas.Count; i++)
		{
			Transform slot;
			// Slots map to rows by draw index: 0-3 to rewardPanel at i, 4-7 to rewardPanel2 at i -
			// 4, and 8 upward to rewardPanel3 at i - 8, so draw 9 is child 1 of rewardPanel3.
			// These are the same rows showAllLoot fills.
			if (i >= 0 && i <= 3)
			{
				slot = rewardPanel.GetChild(i);
			}
			else
			{
				slot = ((i < 4 || i > 7) ? rewardPanel3.GetChild(i - 8) : rewardPanel2.GetChild(i - 4));
			}
			UI_LootTemplate_Skill templateSkill = slot.GetComponent<UI_LootTemplate_Skill>();
			// The running total counts dust from every draw, including new and upgraded skills,
			// while only the other slots are converted below.
			totalDust += pullResult.gachas[i].skillInfo.dust;
			if (totalDust > 0)
			{
				totalDustObject.SetActive(value: true);
				totalDustObject.GetComponentInChildren<UI_TooltipHandler>(includeInactive: true).tooltipText = Singleton<TextDatabase>.Instance.uielementData.skill10total;
				oldskillhint.text = Singleton<TextDatabase>.Instance.uielementData.skill10total;
			}
			if (pullResult.gachas[i].skillInfo.dust > 0)
			{
				// The counter is bumped per draw for the animation; setNumber after the loop pins
				// it to the exact total.
				genericNumberCounter.addAmount(pullResult.gachas[i].skillInfo.dust);
				uiSpritePop.Pop("PopupBig");
				uiSpriteShine.Shine();
			}
			if (templateSkill.isUpgrade() || templateSkill.isNew())
			{
				continue;
			}
			// A click during conversion clears waitingForClick, so the remaining slots skip the
			// effect and the interval wait, and the sounds play once after the loop instead.
			if (waitingForClick)
			{
				GameObject fxChangeToDustInstance = UnityEngine.Object.Instantiate(fxChangeToDust, slot.position, Quaternion.identity);
				fxChangeToDustInstance.transform.SetParent(fxPanel);
				fxChangeToDustInstance.transform.localScale = Vector3.one;
				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<UI_GachaRewardPanel>.Instance.audio_duplicateCurrencyExplosion);
				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<UI_GachaRewardPanel>.Instance.audio_lootReveal);
			}
			templateSkill.showDust();
			dustFromDuplicates += templateSkill.DustAmount;
			float intervalTimer = dustChangeInterval;
			// Waits dustChangeInterval seconds between conversions unless a click ends the wait
			// early.
			while (waitingForClick && intervalTimer > 0f)
			{
				intervalTimer -= Time.deltaTime;
				yield return null;
			}
		}
		if (!waitingForClick)
		{
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<UI_GachaRewardPanel>.Instance.audio_duplicateCurrencyExplosion);
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<UI_GachaRewardPanel>.Instance.audio_lootReveal);
		}
		antiSkipTimer = Time.time;
		genericNumberCounter.setNumber(totalDust);
	}

	public GatchaResult createGatchaResult(GatchaResult10.SingleGachaInfo sgi)
	{
		GatchaResult gatchaResult = new GatchaResult();
		gatchaResult.code = 0;
		List<GatchaResult.ItemInfo> itemInfos = new List<GatchaResult.ItemInfo>();
		// Items and amounts are read in parallel by index, so each draw's amounts list needs at
		// least as many entries as its items list.
		for (int i = 0; i < sgi.itemsInfo.items.Count; i++)
		{
			itemInfos.Add(new GatchaResult.ItemInfo(sgi.itemsInfo.items[i], sgi.itemsInfo.items[i], sgi.itemsInfo.amounts[i]));
		}
		gatchaResult.skillInfo = new GatchaResult.SkillInfo(sgi.skillInfo.id, sgi.skillInfo.level, sgi.skillInfo.dust, sgi.skillInfo.superdustID, sgi.skillInfo.superdustAmount, sgi.skillInfo.upgraded);
		gatchaResult.itemsInfo = itemInfos;
		return gatchaResult;
	}

	public void showNonSkillLoot()
	{
		combineNonSkillLoot(out var itemIDList, out var amountList);
		if (tierupTicketsReturned > 0)
		{
			itemIDList.Add("gacha_Ticket_TierUp");
			amountList.Add(tierupTicketsReturned);
		}
		for (int i = 0; i < itemIDList.Count; i++)
		{
			// The first four merged entries go to rewardPanel4 and the rest to rewardPanel5.
			if (i >= 0 && i <= 3)
			{
				createNormalLoot(itemIDList[i], amountList[i], rewardPanel4);
			}
			else
			{
				createNormalLoot(itemIDList[i], amountList[i], rewardPanel5);
			}
		}
	}

	public void createNormalLoot(string itemID, int amount, Transform parentTransform, int index)
	{
		// If no pooled item has this ID, nothing is created.
		if (Singleton<ItemPool>.Instance.items.Find((Item it) => it.ItemId == itemID) is Item item)
		{
			GameObject lootObject = UnityEngine.Object.Instantiate(normalLootPrefab);
			lootObject.transform.SetParent(parentTransform);
			lootObject.transform.localScale = Vector3.one;
			lootObject.transform.SetSiblingIndex(index);
			UI_LootTemplate lootTemplate = lootObject.GetComponent<UI_LootTemplate>();
			lootTemplate.bgImage.enabled = false;
			lootTemplate.lootImage.sprite = item.GetIconSprite();
			lootTemplate.lootImage.enabled = true;
			lootTemplate.lootAmount.text = "x" + amount;
			lootTemplate.setToolTipText(item.GetDescription);
			// For the tier-up ticket, the returned-ticket text replaces the item description set
			// just above.
			if (itemID == "gacha_Ticket_TierUp")
			{
				lootTemplate.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.gacha_Ticket_TierUp_Return);
			}
			lootTemplate.lootImage.raycastTarget = true;
			lootObject.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
		}
	}

	public void createNormalLoot(string itemID, int amount, Transform parentTransform)
	{
		// Appends at the end by using the current child count as the sibling index.
		createNormalLoot(itemID, amount, parentTransform, parentTransform.childCount);
	}

	public void createUpgradeDust(Transform parentTransform)
	{
		GameObject lootObject = UnityEngine.Object.Instantiate(normalLootPrefab);
		lootObject.transform.SetParent(parentTransform);
		lootObject.transform.localScale = Vector3.one;
		UI_LootTemplate lootTemplate = lootObject.GetComponent<UI_LootTemplate>();
		lootTemplate.setItem(ItemType.skillDust);
		lootTemplate.bgImage.enabled = false;
		lootTemplate.lootImage.enabled = true;
		lootTemplate.lootAmount.text = "x" + upgradeDust;
		lootTemplate.setToolTipText(string.Format(Singleton<TextDatabase>.Instance.uielementData.skilloldreplaced, upgradeDust));
		lootTemplate.lootImage.raycastTarget = true;
		lootObject.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
	}

	public void combineNonSkillLoot(out List<string> itemIDList, out List<int> amountList)
	{
		itemIDList = new List<string>();
		amountList = new List<int>();
		foreach (GatchaResult10.SingleGachaInfo gacha in pullResult.gachas)
		{
			for (int i = 0; i < gacha.itemsInfo.items.Count; i++)
			{
				// Entries are merged by ID in first-seen order: draws giving coin 5, gem 1 and
				// coin 3 yield IDs [coin, gem] with amounts [8, 1].
				int existingIndex = itemIDList.FindIndex((string s) => s.CompareTo(gacha.itemsInfo.items[i]) == 0);
				if (existingIndex >= 0)
				{
					amountList[existingIndex] += gacha.itemsInfo.amounts[i];
				}
				else
				{
					itemIDList.Add(gacha.itemsInfo.items[i]);
					amountList.Add(gacha.itemsInfo.amounts[i]);
				}
			}
		}
	}

	public void showAllLoot()
	{
		clearAllPanels();
		int drawIndex = 0;
		upgradeDust = 0;
		foreach (GatchaResult10.SingleGachaInfo gacha in pullResult.gachas)
		{
			SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill(gacha.skillInfo.id);
			// Draws whose skill is not found create no slot, but drawIndex still moves on, so the index
			// stays tied to the draw position.
			if (skill != null)
			{
				skill.Level = gacha.skillInfo.level;
				GameObject skillLoot = UnityEngine.Object.Instantiate(skillLootPrefab);
				if (drawIndex >= 0 && drawIndex <= 3)
				{
					skillLoot.transform.SetParent(rewardPanel);
				}
				else if (drawIndex >= 4 && drawIndex <= 7)
				{
					skillLoot.transform.SetParent(rewardPanel2);
				}
				else
				{
					skillLoot.transform.SetParent(rewardPanel3);
				}
				skillLoot.transform.localScale = Vector3.one;
				skillLoot.GetComponent<UI_LootTemplate_Skill>().index = drawIndex;
				skillLoot.GetComponent<UI_LootTemplate_Skill>().setSkill(skill, gacha.skillInfo.dust, gacha.skillInfo.superdustID, gacha.skillInfo.superdustAmount);
				// oldSkillLevel10 is read at the same draw index; a draw whose new level is higher
				// adds its dust to upgradeDust, which createUpgradeDust displays.
				if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[drawIndex] < skill.Level)
				{
					upgradeDust += gacha.skillInfo.dust;
				}
			}
			drawIndex++;
		}
		showNonSkillLoot();
	}

	public void clearAllPanels()
	{
		clearPanel(rewardPanel);
		clearPanel(rewardPanel2);
		clearPanel(rewardPanel3);
		clearPanel(rewardPanel4);
		clearPanel(rewardPanel5);
	}

	public void clearPanel(Transform _panel)
	{
		// Destroy takes effect after the current frame, so children can be destroyed while
		// iterating over the transform; they still count as children until then.
		foreach (Transform item in _panel)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
	}

	public void showPanel()
	{
		background.SetActive(value: true);
		foreground.SetActive(value: true);
		SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.gachaRewardPanel));
	}

	public void hidePanel()
	{
		foreach (Transform item in fxPanel)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		if (SingleInstance<MapCanvas>.Instance.GatchaShop != null)
		{
			SingleInstance<MapCanvas>.Instance.GatchaShop.updateGachaButtons();
		}
		SingleInstance<MapCanvas>.Instance.UIArkPanel.recountShopDots();
		background.SetActive(value: false);
		foreground.SetActive(value: false);
		SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.gachaRewardPanel);
		// Ends beginShowing10Pull as well if the panel closes mid-sequence.
		StopAllCoroutines();
	}
}
