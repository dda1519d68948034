/*
 * Extends the hero dummy with a scripted dancer rescue. After the intro bubble a mentor line
 * follows, and battle chatter switches to a frightened line set. On phase 4 of its own stage it
 * stops the chatter, enters cinematic mode and refocuses the camera; once focused, it waits and
 * then triggers the spell animation. CastSkill then starts a dance skill, switches to night and
 * leaves cinematic mode. The skill-finished event adds one more line, and the rescue replaces the
 * base thanks line with a chain of bubbles and mentor lines before the recruit button appears,
 * after which the skill is ended.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroDummyDancer : HeroDummy 
{
    #region setup inspector

    /// <summary>
    /// Seconds of scaled time between entering cinematic mode and refocusing the camera.
    /// </summary>
    public float delay_cameraFocus_emergency = 3f;
    /// <summary>
    /// The position and rotation below are applied as the camera focus offset and rotation at the
    /// emergency.
    /// </summary>
    public Vector3 cameraPos_onEmergency;
    public Vector3 cameraRot_onEmergency;
    /// <summary>
    /// Base delay before the spell animation; DelayCastSpellCoroutine scales it by timeScale.
    /// </summary>
    public float delay_castSpell = 5f;
    #endregion

    #region params
    /// <summary>
    /// Kept so that OnDisable and the rescue sequence can end the dance skill.
    /// </summary>
    private UltimateSkill skill;
    #endregion

    #region behaviour methods
    protected override void OnEnable()
    {
        base.OnEnable();
        // LevelLogic.OnEnterPhase is static, so every dancer receives each phase change and
        // filters by LevelID.
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        if (skill != null) //清掉dummy角色上还在继续计算时间的技能
        {
            skill.CastSkillOver();
        }
    }
    #endregion

    #region override methods
    public override void OnCameraFocusedAtIntro()
    {
        StartCoroutine(OnCameraFocusAtIntroCoroutine());

        // Battle chatter starts only after defocus, and dialog_battle is swapped just below, so
        // the loop draws from the frightened set.
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        //播放警报
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAlert());
        //修改战斗中的随机对话
        dialog_battle = Singleton<TextDatabase>.Instance.dialogData.hero_clown_rescued_afraid;
    }

    private IEnumerator OnCameraFocusAtIntroCoroutine()
    {
        UIDialogBubble bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_intro, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 2f, 3f, 0.7f);
        // The mentor line waits until the intro bubble is gone.
        yield return new WaitWhile(() => bubble != null);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(5);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.IceBear, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat1});

    }

    private IEnumerator CameraFocusAtEmergency()
    {
        // Cinematic mode is entered and slow motion left before the delay, so the wait runs at the
        // restored time scale.
        SingleInstance<BattleController>.Instance.EnterCinematic();
        SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
        yield return new WaitForSeconds(delay_cameraFocus_emergency);
        cameraFocus.enabled = true;
        cameraFocus.offset = cameraPos_onEmergency;
        cameraFocus.rotation = cameraRot_onEmergency;
        cameraFocus.FocusOnThisObject();
        // The focused handler schedules the dance; the defocused handler only clears its own
        // event.
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtEmergency);
        cameraFocus.OnCameraDefocused.AddListener(OnCameraDefocusedAtEmergency);
        UIDialogBubble bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_emer1, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 2f, 3f, 0.7f);
        // The second emergency line is shown only after the first bubble is gone.
        yield return new WaitUntil(() => bubble == null);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_emer2, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 2f, 3f, 0.7f);
    }

    private void OnCameraFocusedAtEmergency()
    {
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        //开始跳舞
        StartCoroutine(DelayCastSpellCoroutine());
    }
    private IEnumerator DelayCastSpellCoroutine()
    {
        // The real wait stays near delay_castSpell while timeScale is 0.1 or more. At 0.5, 5
        // becomes 2.5 scaled seconds, which is 5 real seconds; at 0.05 the floor gives 0.5 scaled
        // seconds, which is 10 real seconds.
        yield return new WaitForSeconds(delay_castSpell * Mathf.Max(Time.timeScale, 0.1f));
        // CastSkill is reached through HeroDummyAnimCallback.OnSpellAnimHit rather than being
        // called here.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(0, 1, true));
    }

    private void OnCameraDefocusedAtEmergency()
    {
        cameraFocus.OnCameraDefocused.RemoveAllListeners();
    }

    public override void CastSkill()
    {
        //播放跳舞动画&粒子
        UltimateSkill.OnSkillFinished += Skill_OnSkillFinished;
        // The skill-finished handler subscribed above is static and removes itself once a dance
        // skill finishes.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDance(DanceType.fancy));

        // The skill instance is looked up in the pool by the dance skill's full type name.
        skill = (UltimateSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(UltimateSkill_Dance).ToString(), transform, 1);
        if (skill != null)
        {
            // Adds a modifier of 9999 with linear multiplication to the duration; the skill is
            // ended by CastSkillOver in GetRescuedCoroutine or OnDisable.
            skill.DurationAttribute.AddModifier(new AttributeModifier(9999, AttributeModifierAlgorithmType.LinearMultiplication));
            skill.CastSkillBegan(null, Vector3.zero);

            //游戏视向和时间流速恢复正常
            SingleInstance<BattleController>.Instance.ExitCinematic();
            // Switching to night here means the later pinball light checks find a night moment.
            Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, true);


            Singleton<GlobalDayTimeController>.Instance.AddSkillCount(1);
        }
    }

    protected override IEnumerator GetRescuedCoroutine()
    {
        //游戏时间流速恢复正常
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Each step below waits for the one before it: the dummy's bubbles wait until the bubble
        // is gone, and mentor lines wait while isShowing is true.
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(5);
        UIDialogBubble bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat2, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);
        yield return new WaitUntil(() => bubble == null);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat3});
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat4, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);
        yield return new WaitUntil(() => bubble == null);

        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.IceBear, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat5}, false);
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat6, DialogManager.DialogBubbleStyle.lowerRight_small, 0.7f);
        yield return new WaitUntil(() => bubble == null);

        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.FireKnight, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat7}, false);
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat8});
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData { speaker = CharacterAvatar.IceBear, content = Singleton<TextDatabase>.Instance.dialogData.rescue_clown_chat9}, false);
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        // One extra frame passes after the last mentor line before the recruit button appears.
        yield return null;
        //开启ui按钮
        SingleInstance<BattleUILogic>.Instance.ShowRecruitButton(hero);
        //关闭技能气泡
        if (skill != null)
        {
            skill.CastSkillOver();
        }
    }


    #endregion

    #region cast skill callback
    private void Skill_OnSkillFinished(UltimateSkill _skill)
    {
        // The static event fires for any UltimateSkill, so only a finished dance skill
        // unsubscribes and shows the closing line.
        if(_skill is UltimateSkill_Dance)
        {
            UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;
            //舞蹈技能结束后,会再有一段对话
            UIDialogBubble bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_clown_emer3, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 3f, 999f, 1f);
        }
    }
    #endregion

    #region event listeners
    private void LevelLogic_OnEnterPhase(LevelLogic stage, int phase)
    {
        // Reacts only to phase 4 of this dummy's own stage.
        if(stage.LevelID == LevelID && phase == 4)
        {
            // The flag lets the chatter loop finish its wait and close its open bubble before the
            // emergency lines start.
            stopActionInBattle = true;
            StartCoroutine(CameraFocusAtEmergency());
        }
    }
    #endregion
}
