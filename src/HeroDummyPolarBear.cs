/*
 * Runs a rescuable bear hero dummy through a scripted sequence. When its own level enters phase 5,
 * it halts its battle action, starts a cinematic and focuses the camera on itself, speaking two
 * lines on focus and playing a spell animation on defocus. CastSkill builds an ice-wall skill from
 * the pool, feeds it the positions of spawnPositionsGroup's children and subscribes to the static
 * skill-finished event. Finishing an ice-wall skill triggers a ball retrieval and a tutorial
 * dialog. The two rescue paths either kill every remaining wall or play a chained conversation
 * ending in the recruit button. The skill field links casting, rescue and the cleanup on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;

public class HeroDummyPolarBear : HeroDummy
{
	/// <summary>
	/// Each child's world position, in sibling order, becomes one wall spawn point; if this is
	/// null, CastSkill spawns nothing.
	/// </summary>
	public Transform spawnPositionsGroup;			// IceWall出现位置的父物体

	/// <summary>
	/// Stays null until CastSkill runs, so OnDisable and GetRescued skip wall handling before a
	/// cast.
	/// </summary>
	UltimateSkill_IceWall skill;

	/// <summary>
	/// Seconds waited after entering the cinematic before the camera starts moving, 3 by default.
	/// </summary>
	public float delay_cameraFocus_emergency = 3f;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The event is static, so it is added on enable and removed on disable to stop a disabled
		// dummy from reacting to phase changes.
		LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
		if (skill != null)
		{
			skill.CastSkillOver();
		}
	}

	public override void OnCameraFocusedAtIntro()
	{
		// Clearing the listeners first makes this intro handler fire once per subscription.
		cameraFocus.OnCameraFocused.RemoveAllListeners();

		// 弹出对话
		Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
			Singleton<TextDatabase>.Instance.dialogData.rescue_bear_intro, DialogManager.DialogBubbleStyle.lowerRight_small,
			UIDialogBubble.Style.typing, 3f, 3.5f, 0.7f);

		// 播放颤抖动画
		ExecuteEvents.Execute<CharacterAnim>(this.gameObject, null, delegate (CharacterAnim handler, BaseEventData eventData) {
			handler.OnAnimAlert();
		});

		// Later battle dialog uses the frightened line instead of whatever was set before the
		// intro.
		dialog_battle = Singleton<TextDatabase>.Instance.dialogData.hero_bear_rescued_afraid;
	}

	/// <summary>
	/// 正常状态下被解救，返回主线程
	/// </summary>
	public override void GetRescued()
	{
		if (skill != null)
		{
			if (skill.IcewallList != null)
			{
				// Walking backward keeps the remaining indexes valid if a wall's death handling
				// removes it from IcewallList.
				for (int i = skill.IcewallList.Count - 1; i > -1; i--)
				{
					GameObject wall = skill.IcewallList[i];
					if (wall != null)
						// 发现Bear不见了，将ice wall销毁
						ExecuteEvents.Execute<IDeath>(wall, null, delegate (IDeath handler, BaseEventData eventData) {
							handler.OnDeath(0, true);
						});
				}
			}
		}

		base.GetRescued();
	}


	/// <summary>
	/// 倒地状态下被解救
	/// </summary>
	/// <returns></returns>
	protected override IEnumerator GetRescuedCoroutine()
	{
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(5);

		var bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat1, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);

		// Unity's overloaded equality reports a destroyed bubble as null, so each step waits until
		// the previous bubble has closed.
		yield return new WaitUntil(() => bubble == null);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { speaker = CharacterAvatar.FireKnight, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat2 },
			false);

		// Mentor lines are chained by waiting until the mentor panel stops showing.
		yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

		bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat3, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);

		yield return new WaitUntil(() => bubble == null);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat4 },
			true);

		yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat9 },
			true);

		yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { speaker = CharacterAvatar.FireKnight, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat5 },
			false);

		yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

		bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat6, DialogManager.DialogBubbleStyle.lowerRight_small,
				0.7f);

		yield return new WaitUntil(() => bubble == null);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat7 },
			true);

		yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);

		bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat8, DialogManager.DialogBubbleStyle.lowerRight_small,
				0.7f);

		yield return new WaitUntil(() => bubble == null);

		// One extra frame passes after the last bubble closes before the recruit button appears.
		yield return null;

		SingleInstance<BattleUILogic>.Instance.ShowRecruitButton(hero);
	}

	/// <summary>
	///  镜头拉近伊格鲁后伊格鲁状态变为Emergency；最终短动画
	/// </summary>
	IEnumerator CameraFocusAtEmergency()
	{
		SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
		SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();

		// With the default of 3, the camera waits three seconds inside the cinematic before
		// focusing.
		yield return new WaitForSeconds(delay_cameraFocus_emergency);

		cameraFocus.enabled = true;
		cameraFocus.FocusOnThisObject();
		// The focus listener starts the speech, and the defocus listener ends the cinematic and
		// casts the spell animation; both clear themselves after firing.
		cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtEmergency);
		cameraFocus.OnCameraDefocused.AddListener(OnCameraDefocusedAtEmergency);
	}

	void OnCameraFocusedAtEmergency()
	{
		cameraFocus.OnCameraFocused.RemoveAllListeners();
		StartCoroutine(SpeakOnEmergency());
	}

	IEnumerator SpeakOnEmergency()
	{
		// The second line waits for the first bubble to close, but the coroutine does not wait for
		// the second one.
		var bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_emergency1, DialogManager.DialogBubbleStyle.lowerRight_small,
				UIDialogBubble.Style.typing, 1.5f, 1.7f, 0.7f);

		yield return new WaitUntil(() => bubble == null);

		bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_emergency2, DialogManager.DialogBubbleStyle.lowerRight_small,
				UIDialogBubble.Style.typing, 1.5f, 1.7f, 0.7f);
	}

	void OnCameraDefocusedAtEmergency()
	{
		SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
		// Removing the listeners keeps a later defocus of this camera target from replaying the
		// spell animation.
		cameraFocus.OnCameraDefocused.RemoveAllListeners();

		ExecuteEvents.Execute<CharacterAnim>(this.gameObject, null, delegate (CharacterAnim handler, BaseEventData eventData) {
			handler.OnAnimSpell(0, 1, true);
		});
	}

	/// <summary>
	/// 召唤终极技能
	/// </summary>
	public override void CastSkill()
	{
		// The cast yields null when the pool returns null, and the check below then skips the
		// whole cast.
		skill = (UltimateSkill_IceWall)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(UltimateSkill_IceWall).ToString(), transform, 1);		// 召唤技能
		if (skill != null)
		{
			if (spawnPositionsGroup != null)
			{
				// Capacity is preset to the child count, since exactly one position is added per
				// child.
				List<Vector3> spawnPositions = new List<Vector3>(spawnPositionsGroup.childCount);
				for (int i = 0; i < spawnPositionsGroup.childCount; ++i)
				{
					spawnPositions.Add(spawnPositionsGroup.GetChild(i).position);
				}

				skill.SetActive(true);
				skill.SetSpawnPositions(spawnPositions);		// 设置出生位置

				// The ultimate button stays hidden until SkillOverCoroutine clears this flag.
				SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;	// 关闭大招按钮

				StartCoroutine(skill.SpawnWall());		// 生产冰墙

				// The subscription is removed in SkillOverCoroutine after the first ice-wall skill
				// finishes.
				UltimateSkill.OnSkillFinished += HandleOnCastSkillOver;		// 监听技能终结
				SingleInstance<BattleController>.Instance.ExitCinematic();
			}
		}
	}

	void HandleOnCastSkillOver(UltimateSkill skill)
	{
		// OnSkillFinished is static and fires for any UltimateSkill, so only ice-wall skills are
		// handled here.
		if (skill is UltimateSkill_IceWall)
		{
			StartCoroutine(SkillOverCoroutine());
		}
	}

	IEnumerator SkillOverCoroutine()
	{
		// Unsubscribing first keeps later skill finishes from restarting this sequence.
		UltimateSkill.OnSkillFinished -= HandleOnCastSkillOver;

		// One frame passes before the main ball is retrieved.
		yield return null;

		SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
		Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(6);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData { content = Singleton<TextDatabase>.Instance.dialogData.tutorial_changeBall_shootBallIntoIcewall,
				speaker = CharacterAvatar.IceBear, leftRight = LeftRight.right },
			true);		// 教玩家射出球来融化墙壁

		// The burn line waits until the player leaves strategy mode, which normally follows the
		// tutorial prompt.
		yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InStrategyMode);

		UIDialogBubble bubble = Singleton<DialogManager>.Instance.FirstHeroFastDialog(
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_burn, 0.1f, 2f);
		yield return new WaitUntil(() => bubble == null);

		Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset,
				Singleton<TextDatabase>.Instance.dialogData.rescue_bear_good, DialogManager.DialogBubbleStyle.lowerRight_small,
				UIDialogBubble.Style.typing, 2f, 3f, 1f);

		// This re-shows the ultimate button that CastSkill hid.
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
	}


	/// <summary>
	/// 进入第5阶段时，镜头特写该英雄一次
	/// </summary>
	void LevelLogic_OnEnterPhase(LevelLogic stage, int phase)
	{
		// Only phase 5 of the level matching this dummy's LevelID triggers the emergency sequence.
		if (stage.LevelID == LevelID && phase == 5)
		{
			stopActionInBattle = true;		// ** 必须在动作前面！
			// StartCoroutine runs the body up to its first yield right away, so the flag set above
			// is already in place when the cinematic begins.
			StartCoroutine(CameraFocusAtEmergency());
		}
	}
}
