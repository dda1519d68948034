/*
 * Shows a floating finger hint beside the battle skill button. Update polls each frame and shows
 * the hint while isSkillAvailable is set and the game is not in a tutorial, paused or in a
 * cinematic. It hides the hint in every other case, and the isShowingHint guard in ShowHint and
 * HideHint makes repeated calls do nothing. A skill-button click clears isSkillAvailable, so the
 * hint goes away on the next frame. Disabling unsubscribes both events and destroys any live
 * finger.
 */
using UnityEngine;

public class UltimateHint : HintComponent {

	public GameObject fingerPrefab;
	/// <summary>
	/// 手指的垂直偏移量
	/// </summary>
	public float fingerPositionOffsetY = 100f;
	
	public int fingerAnimID = 3;

	HintAnimLogic fingerAnimator;
	BattleButtonSkill battleButton;

	Vector3 fingerPostion;
	bool isSkillAvailable;

	void Start () {
		battleButton = FindObjectOfType<BattleButtonSkill>();
		fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
		fingerPostion.y += fingerPositionOffsetY;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		BattleButtonSkill.OnSkillButtonClicked += Handle_BattleButtonSkill_OnSkillButtonClicked;
		Player.OnPLayerHasEnergyForSkill += Handle_Player_OnPLayerHasEnergyForSkill;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BattleButtonSkill.OnSkillButtonClicked -= Handle_BattleButtonSkill_OnSkillButtonClicked;
		Player.OnPLayerHasEnergyForSkill -= Handle_Player_OnPLayerHasEnergyForSkill;

		if(hintInstance!=null) {
			Destroy(hintInstance);
		}
	}

	void Update() {
		// While IsActivated is false the hint keeps whatever state it had.
		if(!IsActivated) {
			return;
		}

		if(inTutorial || isGamePaused || inCinematic) {
			if(isShowingHint) {
				HideHint();
			}
		} else {
			if(isSkillAvailable) {
				if(!isShowingHint) {
					ShowHint();
				}
			} else {
				if(isShowingHint) {
					HideHint();
				}
			}
		}
	}

	void Handle_Player_OnPLayerHasEnergyForSkill (Player p, int e)
	{
		if (!battleButton.InCooldown && !isShowingHint) {
		}
	}
	
	void Handle_BattleButtonSkill_OnSkillButtonClicked ()
	{
		//已经使用过技能
		isSkillAvailable = false;
	}

	public override void ShowHint ()
	{
		if(isShowingHint)
			return;
		isShowingHint = true;

		// A finger is built only when none exists. It is parented next to the skill button rather
		// than under it, and placed at its anchor raised by fingerPositionOffsetY (100 by
		// default).
		if(hintInstance==null) {
			hintInstance = Instantiate(fingerPrefab) as GameObject;
			RectTransform hintRectTransform = hintInstance.GetComponent<RectTransform>();

			hintRectTransform.SetParent(battleButton.transform.parent);
			hintRectTransform.localScale = Vector3.one;

			hintRectTransform.anchoredPosition = Vector2.zero;
			hintRectTransform.anchoredPosition += Vector2.up * fingerPositionOffsetY;

			fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
			fingerAnimator.SetTrigAnim(fingerAnimID);

			// This is reached only through a direct ShowHint call during a cinematic; the finger
			// then exists but stays inactive.
			if(inCinematic)
				hintInstance.SetActive(false);
		}
	}

	public override void HideHint ()
	{
		if(!isShowingHint)
			return;
		isShowingHint = false;

		// Hiding destroys the finger instead of deactivating it, so the next ShowHint builds a
		// fresh one and restarts its animation.
		if(hintInstance!=null) {
            Destroy(hintInstance);
		}
	}
}
