/*
 * Teaches how to deal with shielded zombies on level LevelID. At battle start, Init destroys the
 * component if the save's element flag is set, and otherwise sets zShield right away. The first
 * phase entry of this level starts TutorialCoroutine. It waits for a cinematic, slows time for a
 * mentor intro, then subscribes to the shield-block, shield-not-block and ballista-knockdown
 * events. A block without a knockdown returns the ball for another try. Completion needs both a
 * not-block and a knockdown, in either order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZombieShieldTutorial : TutorialComponent {
	
	bool hitBack;
	
	bool hitInAir;

	bool knockedDown;

	#region UNITY_INNER
	
	protected override void OnEnable ()
	{
		base.OnEnable ();
		
		BattleController.OnBattleBegan += Init;
		LevelLogic.OnEnterPhase += HandleOnEnterPhase;
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		BattleController.OnBattleBegan -= Init;
		LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
	}
	
	void OnDestroy ()
	{
		// These handlers are added by TutorialCoroutine, not OnEnable, so OnDisable does not
		// remove them.
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot-=HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock-=HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock-=HandleOnShieldNotBlock;
	}
	
	#endregion
	
	public override void Init ()
	{
		base.Init ();
		// Skipping depends on the element flag, not on the zShield flag set just below.
		if(CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
			enabled = false;
            Destroy(this);
			return;
		}
			
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.zShield = true;
	}
	
	void HandleOnEnterPhase (LevelLogic levelLogic, int phase) 	
	{
		if(levelLogic.LevelID==LevelID) {
			// Unsubscribing on the first matching entry starts the tutorial once, whatever phase
			// number arrives first.
			LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
			EnterTutorial();
		}
	}
	
	public override void EnterTutorial ()	
	{
		base.EnterTutorial ();
		StartCoroutine(TutorialCoroutine());
	}
	
	protected override IEnumerator TutorialCoroutine ()
	{
		// The intro waits until a cinematic begins.
		yield return new WaitUntil(()=>{return inCinematic;});
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f,1e13f);
		Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(2);
		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData{
				speaker = CharacterAvatar.Mentor,
				content = Singleton<TextDatabase>.Instance.dialogData.tutorial_zombie_shield_intro},
			autoDismiss: true,
			forceSkippable: true);
		
		// inGameSay auto-dismisses, so this wait ends once the mentor stops showing, and then
		// normal speed returns.
		yield return new WaitWhile(()=>{return Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing;});
		
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot+=HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock+=HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock+=HandleOnShieldNotBlock;
	}

	void HandleOnShieldNotBlock (GameObject zombie)
	{
		// Both shield handlers are removed, so the not-block message plays only once and later
		// blocks no longer trigger a retry.
		ShieldBallHitModifer.OnShieldBlock-=HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock-=HandleOnShieldNotBlock;
		
		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData{
				speaker = CharacterAvatar.Mentor,
				content = Singleton<TextDatabase>.Instance.dialogData.tutorial_zombie_shield_back},
			autoDismiss: true,
			forceSkippable: true);
		
		// Example: a knockdown first sets hitInAir; this later not-block sets hitBack and
		// completes.
		hitBack = true;
		if(hitBack&&hitInAir) {
			CompleteTutorial();
		}
	}
	
	void HandleOnShieldBlock (GameObject zombie)
	{
		ShieldBallHitModifer.OnShieldBlock-=HandleOnShieldBlock;

		// The check is deferred a frame, so a knockdown reported in that frame cancels the retry.
		StartCoroutine(HandleOnShieldBlockCoroutine());
	}

	IEnumerator HandleOnShieldBlockCoroutine(){

		yield return null;


		if(knockedDown) {
			yield break;
		}

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData{
				speaker = CharacterAvatar.Mentor,
				content = Singleton<TextDatabase>.Instance.dialogData.tutorial_tryagain},
			autoDismiss: true,
			forceSkippable: true);

		// HandleOnShieldBlock already unsubscribed itself, so only the first block without a
		// knockdown returns the ball.
		SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall,
		                                                       activeCannon: true,
		                                                       enterStrategy: true);
	}
	
	void HandleKnockDownZombie (PinballPhysicalLogic physicalLogic, GameObject zombie, ref bool keepDefaultLogic)
	{
		knockedDown = true;

		// A knockdown also stops any later block from triggering the retry.
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot-=HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;
		
		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			Singleton<TextDatabase>.Instance.dialogData.zombieshield_good[0],
			autoDismiss: true,
			forceSkippable: true);
		
		hitInAir = true;
		if(hitBack&&hitInAir) {
			CompleteTutorial();
		}
	}
	
	public override void CompleteTutorial ()
	{
		base.CompleteTutorial();
		// Removing handlers that are already gone does nothing, so this is harmless whichever
		// events have fired.
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot-=HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock-=HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock -= HandleOnShieldNotBlock;
	}

	public override bool CheckPlayerProgress (Player player)
	{
		return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.element;
	}
}
