/*
 * Runs the in-battle skill-button tutorial on level LevelID. At battle start, Init handles players
 * who have done it by shortening the level's phases and disabling itself. For everyone else it
 * forces the hero with ID 10001 to use the meteor skill and binds that hero to the skill button.
 * After phase 1 begins and the ball lands, the first energy gain that covers the current hero's
 * skill cost enters the tutorial. TutorialCoroutine then freezes the action, points at the button
 * and waits for a click. The first skill finish plays a closing chat and saves the skill flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UltimateTutorial : TutorialComponent {
	
	public GameObject fingerPrefab;
	GameObject fingerInstance;
	
	public int trigAnimID = 3;

	public Vector2 fingerPostion;
	BattleButtonSkill button;
	bool skillPressed;

	bool playerShouldBeReady;

	bool inTargetPhase;

	bool afterPhase2ZombieComeOut;

	#region implemented abstract members of TutorialComponent
	protected override void OnEnable ()
	{
		base.OnEnable ();
		
		BattleController.OnBattleBegan += Init;
		Player.OnPlayerAddEnergy += HandleOnPlayerAddEnergy;
		BattleButtonSkill.OnSkillButtonClicked += HandleOnButtonClicked;
		UltimateSkill.OnSkillFinished += Skill_OnSkillFinished;
		PinballPhysicalLogic.OnLandOnground += PlayerStartToPlay;

		LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
	}

	void LevelLogic_OnEnterPhase (LevelLogic ll, int phase)
	{
		// Only phase 1 of this component's own level sets the flag, and nothing here clears it
		// again.
		if(ll.LevelID==LevelID && phase==1) {
			inTargetPhase = true;
		}
	}

	void Skill_OnSkillFinished (UltimateSkill skill)
	{
		// Unsubscribing on the first finished skill, even outside the tutorial, means only that
		// first finish per enable can trigger the closing chat.
		UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;
		
		if(inTutorial) {
			StartCoroutine(SkillFinishCoroutine());
		}
	}
	
	IEnumerator SkillFinishCoroutine () 	
	{
		// The closing chat and the saved completion flag come one frame after the skill-finished
		// event.
		yield return null;
		Singleton<DialogEventManager>.Instance.StartChat("c1_d14c", true, true);
		CompleteTutorial();
		yield break;
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		BattleController.OnBattleBegan -= Init;
		Player.OnPlayerAddEnergy -= HandleOnPlayerAddEnergy;
		BattleButtonSkill.OnSkillButtonClicked -= HandleOnButtonClicked;
		UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;
		PinballPhysicalLogic.OnLandOnground -= PlayerStartToPlay;

		LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
	}
	
	void PlayerStartToPlay (PinballPhysicalLogic ppl)
	{
		if(inTargetPhase) {
			playerShouldBeReady = true;
		}
	}
	#endregion

	protected override bool CanEnterTutorial ()
	{
		if(base.CanEnterTutorial() && !inTutorial)return true;
		else return false;
	}
	
	public override void Init ()
	{
		if(CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
			// Players who already have the skill flag get phaseDuration {1, 12}. Disabling the
			// component also removes all its event handlers through OnDisable.
			GetComponent<LevelLogic>().data.phaseDuration = new int[]{1, 12};
            enabled = false;
			return;
		}
		
		// Find returns null if no hero has ID 10001; the skill override is then skipped, but the
		// button is still cached.
		Hero meteor = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find(x=>x.ID==10001);
		if(meteor!=null) {
			meteor.MyGameObject.GetComponent<HeroSpellCaster>().ForceSetSkill("UltimateSkill_Meteor", 1);
			SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill(meteor);
		}
		
		button = SingleInstance<BattleUILogic>.Instance.battleButtonSkill;
	}
	
	public override bool CheckPlayerProgress (Player player)
	{
		return player.currentSave.tutorialData.skill;
	}
	
	public override void EnterTutorial ()
	{
		base.EnterTutorial ();
		
		StartCoroutine(TutorialCoroutine());
	}
	
	protected override IEnumerator TutorialCoroutine ()
	{
		SingleInstance<BattleController>.Instance.CurrentStage.EnterPhase(3);
		// During the 3-second wait the button is hidden, and clicks are ignored by
		// HandleOnButtonClicked until afterPhase2ZombieComeOut is set.
		button.forceHidden = true;
		yield return new WaitForSeconds(3);
		afterPhase2ZombieComeOut = true;
		
		button.forceHidden = false;
		button.passedTutorial = true;
		button.gameObject.SetActive(true);
		button.Show();
		
		// This slow motion lasts until HandleOnButtonClicked calls StopSlowMotion.
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f,1e13f);
		
		//按钮会被挡住， 因此需要将层级调到top
		int bottomPanelSibling = SingleInstance<BattleUILogic>.Instance.botPanel.GetSiblingIndex();
		SingleInstance<BattleUILogic>.Instance.botPanel.SetAsFirstSibling();
		
		yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d14a", false, true);
		
		fingerInstance = Instantiate(fingerPrefab) as GameObject;
		RectTransform rect = fingerInstance.GetComponent<RectTransform>();
		rect.SetParent(button.transform,false);
		rect.localScale = Vector3.one * 0.7f;

		#region 需要根据canvas分辨率相应修改偏移
		rect.anchoredPosition = Vector2.zero;
		rect.anchoredPosition += fingerPostion;
		#endregion
			
		fingerInstance.GetComponentInChildren<Animator>().SetInteger("trigAnim", trigAnimID);
		
		yield return null;
		
		SingleInstance<UITutorialScreenMask>.Instance.Show();
		
		RectTransform buttonrect = button.GetComponent<RectTransform>();

		SingleInstance<BattleUILogic>.Instance.botPanel.SetSiblingIndex(bottomPanelSibling);
		// The focus centre is the button's world position minus its anchored offset plus half its
		// width, scaled by lossyScale.x. Example: position (900,100), anchoredPosition (-60,40),
		// width 120 and scale 1 give (900,100) - (0,40) = (900,60).
		SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, (Vector2)buttonrect.position - (buttonrect.anchoredPosition + 
		                                                                                   Vector2.right * buttonrect.sizeDelta.x*0.5f) * buttonrect.lossyScale.x,
		                                                       600f);
		
		yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d14b", false, false);
		
		// skillPressed is set only by HandleOnButtonClicked, and only after
		// afterPhase2ZombieComeOut is true.
		yield return new WaitUntil(()=>{return skillPressed;});
		
		List<Hero> heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
		
		UltimateSkill meteor = null;
		// After the press, the meteor skill's input is blocked for one second of real time, which
		// ignores the time scale, and then it is restored.
		for(int i=0;i<heros.Count;i++){
			if(heros[i].ID==10001){
				meteor = heros[i].MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
				meteor.CanInput = false;
			}
		}
		yield return new WaitForSecondsRealtime(1);
		
		if(meteor!=null) meteor.CanInput = true;
	}
	
	public override void CompleteTutorial ()
	{
		base.CompleteTutorial ();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.skill = true;
	}
	
	void HandleOnButtonClicked ()
	{
		// Accepted clicks undo what the coroutine set up: the slow motion, the masks and the
		// finger. They also skip the current mentor line.
		if(inTutorial && afterPhase2ZombieComeOut) {
			skillPressed = true;
			Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();
			SingleInstance<UITutorialScreenMask>.Instance.Hide();
			SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, default(Vector2), 512f);
			if(fingerInstance!=null) Destroy(fingerInstance);
		}
	}

	void HandleOnPlayerAddEnergy (Player p, int energy)
	{
		// Entry needs all of these: not already in the tutorial, the ball landed during the target
		// phase, this level running, the skill flag unset and the energy tutorial done.
		if(!CanEnterTutorial()||!playerShouldBeReady)return;
		if(SingleInstance<BattleController>.Instance.CurrentStage.LevelID==LevelID) {
			if(CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
				return;
			}

			if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy) {
				return;
			}

			UltimateSkill skill = p.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
			// Example: with an energy cost of 50, gains reaching 30 and then 50 enter the tutorial
			// on the second event.
			if(p.CurrentEnergy>=skill.EnergyCost) {
				EnterTutorial();
			}
		}
	}
}
