/*
 * Drives a panel with one base talent and two alternative talents, left and right, for one talent
 * tier. The player picks a side through OnPressed, which prices a catalog item, opens the purchase
 * dialog and listens for the purchase result. A successful result calls pressLeftButton or
 * pressRightButton. Those methods select a duplicate of the chosen talent for CurrentHero,
 * deselect the other talent, animate the connecting line and notify the hero information panel.
 * setNoTalent, setLeftTalent and setRightTalent only set the look without changing talents. The
 * text of panelTitle also acts as state: setHeroTierNotHighEnough compares it with the localized
 * titles to find the unlock tier.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_HeroTalentPanel : MonoBehaviour
{
	public bool isMine = true;
	[Header("Tiers")]
	public int ballModifierTier = 1;
	public int skillModifierTier = 2;
	public int passiveModifierTier = 3;

	public GameObject background;
	public GameObject foreground;
	public Animator myAnimator;
	
	public TextMeshProUGUI panelTitle;
	/// <summary>
	/// This returns the localized text, or English if the key is missing, and the empty setter
	/// drops assigned values. panelTitle.text must be set from these getters for the tier
	/// comparison in setHeroTierNotHighEnough to match.
	/// </summary>
	public string panelTitleBallModifier{
		get{
			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
				"ballmodifier",
				out string value)){
				return value;
			}else{
				return "Ball Modifier";	
			}
		}
		set { }
	}
	public string panelTitleSkillModifier{
		get{
			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
				"skill",
				out string value)){
				return value;
			}else{
				return "Skill";	
			}
		}
		set { }
	}
	public string panelTitlePassiveModifier{
		get{
			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
				"passive",
				out string value)){
				return value;
			}else{
				return "Passive";	
			}
		}
		set { }
	}

	public Image leftLine;
	public Image rightLine;
	[Header("Line Group")]
	public float timePerLine = 1;

	[Header("Base Talent")]
	public Transform baseTalentGroup;
	public Image baseTalentImage;
	public TextMeshProUGUI baseTalentNameText;
	public Text baseTalentDescription;

	[Header("Left Talent")]
	public Transform leftTalentGroup;
	public GameObject leftTalentActiveGroup;
	public GameObject leftTalentInactiveGroup;
	public Image leftTalentImage;
	public TextMeshProUGUI leftTalentNameText;
	public Text leftTalentDescription;
	public Button leftChooseButton;
	public TextMeshProUGUI leftChooseButtonText;
	/// <summary>
	/// leftTalent is compared by reference with purchasedTalent in the purchase callback to decide
	/// which side to apply.
	/// </summary>
	private Talent leftTalent;

	[Header("Right Talent")]
	public Transform rightTalentGroup;
	public GameObject rightTalentActiveGroup;
	public GameObject rightTalentInactiveGroup;
	public Image rightTalentImage;
	public TextMeshProUGUI rightTalentNameText;
	public Text rightTalentDescription;
	public Button rightChooseButton;
	public TextMeshProUGUI rightChooseButtonText;
	private Talent rightTalent;

	/// <summary>
	/// CurrentHero is the hero that pressLeftButton and pressRightButton select and deselect
	/// talents on, so it must be set before either runs.
	/// </summary>
	private Hero CurrentHero;

	private UI_TooltipHandler leftTalentTooltip;
	private UI_TooltipHandler rightTalentTooltip;

	/// <summary>
	/// The tooltip handlers are cached once here, so both talent images must carry
	/// UI_TooltipHandler, or the later .enabled writes throw.
	/// </summary>
	void Awake(){
		leftTalentTooltip = leftTalentImage.GetComponent<UI_TooltipHandler>();
		rightTalentTooltip = rightTalentImage.GetComponent<UI_TooltipHandler>();
	}

	public void showBallModifier(Hero h, bool isMine){
	}
	public void showSkill(Hero h, bool isMine){
	}
	public void showPassive(Hero h, bool isMine){
	}

	public void initTalents(Hero h, List<Talent> talents){
	}

	public void initTalent(
		Image uiTalentImage,
		TextMeshProUGUI uiTalentName,
		Text uiTalentDescription,
		Talent incomingTalent){
		uiTalentImage.sprite = incomingTalent.GetIcon();
		// The localized name is looked up under the key that
		// CustomMethods.KeepAlphabeticalAndTransToLower builds from the talent name, and the raw
		// name is used when that key is missing.
		if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
			CustomMethods.KeepAlphabeticalAndTransToLower(
				incomingTalent.data.name),
				out string name)){
			uiTalentName.text = name;
		}else{
			uiTalentName.text = incomingTalent.data.name;
		}
		uiTalentDescription.text = incomingTalent.GetDescription();
	}

	/// <summary>
	/// setNoTalent runs first to clear the lines and reset the button labels. The lines below then
	/// hide both choices, grey out both images and hide both buttons.
	/// </summary>
	public void setHeroTierNotHighEnough(){

		
		//left talent
		setNoTalent();
		leftTalentActiveGroup.gameObject.SetActive(false);
		leftTalentInactiveGroup.gameObject.SetActive(true);
		//right talent
		rightTalentActiveGroup.gameObject.SetActive(false);
		rightTalentInactiveGroup.gameObject.SetActive(true);
		leftChooseButton.gameObject.SetActive(false);
		rightChooseButton.gameObject.SetActive(false);
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		// The unlock tier is 2 unless the title matches one of the localized titles. The checks
		// run in order, so a later match overrides an earlier one. For example, a title equal to
		// panelTitlePassiveModifier with passiveModifierTier 3 puts 30 in the tooltip.
		int unlockTier = 2;
		if(panelTitle.text == panelTitleBallModifier){
			unlockTier = ballModifierTier;
		}
		if(panelTitle.text == panelTitleSkillModifier){
			unlockTier = skillModifierTier;
		}
		if(panelTitle.text == panelTitlePassiveModifier){
			unlockTier = passiveModifierTier;
		}
		leftTalentTooltip.enabled = true;
		rightTalentTooltip.enabled = true;
		// This uses the indexer rather than TryGetValue, so a missing "unlockitem" key throws
		// KeyNotFoundException.
		leftTalentTooltip.tooltipText = string.Format(
			Singleton<TextDatabase>.Instance.uielementDict["unlockitem"],
			unlockTier * 10
		);
		rightTalentTooltip.tooltipText = string.Format(
			Singleton<TextDatabase>.Instance.uielementDict["unlockitem"],
			unlockTier * 10
		);
	}

	public void pressLeftButton(){
		// The hero selects a copy from TalentPool.DuplicateTalent, and that copy goes to the
		// information panel. The other side's talent object itself is deselected.
		Talent dupTalent = TalentPool.DuplicateTalent(leftTalent);
		dupTalent.Select(CurrentHero);
		rightTalent.Deselect(CurrentHero);

		// The coroutine runs over the next frames, so the toggles below take effect at once while
		// the line is still filling. StartCoroutine needs this GameObject to be active.
		beginLeftLineAnimation();
		
		//left talent
		leftTalentActiveGroup.gameObject.SetActive(true);
		leftTalentInactiveGroup.gameObject.SetActive(false);
		//right talent
		rightTalentActiveGroup.gameObject.SetActive(false);
		rightTalentInactiveGroup.gameObject.SetActive(true);
		leftChooseButton.gameObject.SetActive(false);
		// The unchosen side keeps a button, relabelled "change", so the player can switch sides
		// later.
		rightChooseButton.gameObject.SetActive(true);
		rightChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.change;
		// The chosen image is set to greyscale 0 (full colour) and the other to 1. Both tooltips
		// are turned off because the tier is unlocked.
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnTalentChanged(dupTalent);
		leftTalentTooltip.enabled = false;
		rightTalentTooltip.enabled = false;
	}

	/// <summary>
	/// This mirrors pressLeftButton with the sides swapped.
	/// </summary>
	public void pressRightButton(){
		Talent dupTalent = TalentPool.DuplicateTalent(rightTalent);
		dupTalent.Select(CurrentHero);
		leftTalent.Deselect(CurrentHero);

		beginRightLineAnimation();

		//left talent
		leftTalentActiveGroup.gameObject.SetActive(false);
		leftTalentInactiveGroup.gameObject.SetActive(true);
		//right talent
		rightTalentActiveGroup.gameObject.SetActive(true);
		rightTalentInactiveGroup.gameObject.SetActive(false);
		rightChooseButton.gameObject.SetActive(false);
		leftChooseButton.gameObject.SetActive(true);
		leftChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.change;
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
		SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnTalentChanged(dupTalent);
		leftTalentTooltip.enabled = false;
		rightTalentTooltip.enabled = false;
	}

	/// <summary>
	/// This sets the "nothing chosen" look: both sides active, both lines empty, both buttons
	/// labelled "choose" and both images grey. It does not touch talents or tooltips.
	/// </summary>
	public void setNoTalent(){
		leftTalentActiveGroup.gameObject.SetActive(true);
		leftTalentInactiveGroup.gameObject.SetActive(false);
		rightTalentActiveGroup.gameObject.SetActive(true);
		rightTalentInactiveGroup.gameObject.SetActive(false);
		leftLine.fillAmount = 0;
		rightLine.fillAmount = 0;
		leftChooseButton.gameObject.SetActive(true);
		rightChooseButton.gameObject.SetActive(true);
		leftChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.choose;
		rightChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.choose;
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
	}
	
	/// <summary>
	/// This gives the same end look as pressLeftButton, but the line is filled at once, and there
	/// is no animation, sound, talent change or notification.
	/// </summary>
	public void setLeftTalent(){
		leftTalentActiveGroup.gameObject.SetActive(true);
		leftTalentInactiveGroup.gameObject.SetActive(false);
		rightTalentActiveGroup.gameObject.SetActive(false);
		rightTalentInactiveGroup.gameObject.SetActive(true);
		leftLine.fillAmount = 1;
		rightLine.fillAmount = 0;
		leftChooseButton.gameObject.SetActive(false);
		rightChooseButton.gameObject.SetActive(true);
		rightChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.change;
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
	}

	public void setRightTalent(){
		leftTalentActiveGroup.gameObject.SetActive(false);
		leftTalentInactiveGroup.gameObject.SetActive(true);
		rightTalentActiveGroup.gameObject.SetActive(true);
		rightTalentInactiveGroup.gameObject.SetActive(false);
		leftLine.fillAmount = 0;
		rightLine.fillAmount = 1;
		rightChooseButton.gameObject.SetActive(false);
		leftChooseButton.gameObject.SetActive(true);
		leftChooseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.change;
		leftTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		rightTalentImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
	}

	/// <summary>
	/// This only hides the buttons. The set methods turn buttons back on, so call it after them.
	/// </summary>
	public void setBorrowedHero(){
		leftChooseButton.gameObject.SetActive(false);
		rightChooseButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Both lines are cleared so the line from the previous side disappears before the new one
	/// fills.
	/// </summary>
	public void beginLeftLineAnimation(){
		leftLine.fillAmount = 0;
		rightLine.fillAmount = 0;
		StartCoroutine(animateLeftLine());
	}
	public void beginRightLineAnimation(){
		leftLine.fillAmount = 0;
		rightLine.fillAmount = 0;
		StartCoroutine(animateRightLine());
	}

	//left--base---right
	public IEnumerator animateRightLine(){
		baseTalentGroup.GetComponent<UISpritePop>().Pop();
		StartCoroutine(animateLine(rightLine));
		yield return new WaitForSeconds(timePerLine);
		AudioManager.PlayAudio(
		Singleton<AudioManager>.Instance.audioSource_UI,
		SingleInstance<AudioDictionary>.Instance.getAudioClip(
			AudioDictionary.audioKey.ui_talentChange_02), false);
		rightTalentGroup.GetComponent<UISpritePop>().Pop();
	}
	//left--base---right
	public IEnumerator animateLeftLine(){
		baseTalentGroup.GetComponent<UISpritePop>().Pop();
		StartCoroutine(animateLine(leftLine));
		yield return new WaitForSeconds(timePerLine);
		AudioManager.PlayAudio(
		Singleton<AudioManager>.Instance.audioSource_UI,
		SingleInstance<AudioDictionary>.Instance.getAudioClip(
			AudioDictionary.audioKey.ui_talentChange_02), false);
		leftTalentGroup.GetComponent<UISpritePop>().Pop();
		
	}
	/// <summary>
	/// The timer adds scaled Time.deltaTime, so it stalls while Time.timeScale is 0. With
	/// timePerLine 1 and 0.4 s frames, the fill goes 0.4, 0.8, 1.2. Image clamps fillAmount to the
	/// 0 to 1 range.
	/// </summary>
	public IEnumerator animateLine(Image line){
		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI,
		SingleInstance<AudioDictionary>.Instance.getAudioClip(
			AudioDictionary.audioKey.ui_talentChange_01), false);
		float timer = 0;
		while(timer < timePerLine){
			timer += Time.deltaTime;
			line.fillAmount = timer/timePerLine;
			yield return null;
		}
		line.fillAmount = timer/timePerLine;
	}

	/// <summary>
	/// The purchase state is kept from OnPressed until the purchase callback. Calling OnPressed
	/// again before the result arrives overwrites it.
	/// </summary>
	private string code;
	private int price;
	private Talent purchasedTalent;
	public void OnLeftPressed(){
	}
	public void OnRightPressed(){
	}
	public void OnPressed(Talent talent, bool isFree){
		CatalogItem item;
		if(isFree){
			// isFree only chooses which catalog item is priced: "talent_change_free" or
			// "talent_change_default".
			item = Singleton<PlayFabManager>.Instance.getCatalogItem("talent_change_free");
		}else{
			item = Singleton<PlayFabManager>.Instance.getCatalogItem("talent_change_default");
		}
		code = Singleton<PlayFabManager>.Instance.getCode(item);
		// The cast to int drops any fractional part of the price.
		price = (int) Singleton<PlayFabManager>.Instance.getCodePrice(item, code);
		purchasedTalent = talent;
		SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.showPanel();
		SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setSpecialFlags(false, false);
		SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setCanPurchase();
		string talentName = talent.data.name;
		// If TryGetValue fails, it sets talentName to null, so the raw name has to be assigned
		// again.
		if(! Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
			CustomMethods.KeepAlphabeticalAndTransToLower(talent.data.name),
			out talentName)){
			talentName = talent.data.name;
		}
		SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setItem(
			item.ItemId,
			code,
			price,
			Singleton<PlayFabManager>.Instance.CatalogName,
			Singleton<PlayFabManager>.Instance.MiscellaneousStoreName,
			talent.GetIcon(),
			Singleton<TextDatabase>.Instance.uielementDict["TalentChange_n"],
			string.Format(Singleton<TextDatabase>.Instance.uielementDict["TalentChange_d"],
			talentName,
			talent.GetDescription()),
			1,
			SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(code),
			price,
			false);
		// The handler removes itself on the first result, whether it succeeded or failed, so each
		// purchase attempt has to go through OnPressed again.
		PlayFabManager.onPurchaseItem += PlayFabManager_onPurchaseItem;
	}

	private void PlayFabManager_onPurchaseItem(
		PlayFabManager.PurchaseItemResult result){
		PlayFabManager.onPurchaseItem -= PlayFabManager_onPurchaseItem;
		if (!result.success)
		{
			return;
		}
		// Either catalog item in the result applies the choice. Any purchasedTalent that is not
		// leftTalent by reference applies the right side.
		if(result.itemList.Find(item=>item.ItemId=="talent_change_free")!=null){
			if(purchasedTalent == leftTalent){
				pressLeftButton();
			}else{
				pressRightButton();
			}
		}
		if(result.itemList.Find(item=>item.ItemId=="talent_change_default")!=null){
			if(purchasedTalent == leftTalent){
				pressLeftButton();
			}else{
				pressRightButton();
			}
		}
	}

	/// <summary>
	/// Play restarts "Panel_Focus" at normalized time 0. Tooltips are turned off here, so call
	/// setHeroTierNotHighEnough after showPanel, or its tooltips end up disabled.
	/// </summary>
	public void showPanel(){
		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI,
		SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
		background.SetActive(true);
		foreground.SetActive(true);
		myAnimator.Play("Panel_Focus", -1, 0);
		leftTalentTooltip.enabled = false;
		rightTalentTooltip.enabled = false;
	}
	public void hidePanel(){
		background.SetActive(false);
		foreground.SetActive(false);
	}
}
