/*
 * Walks the player through switching heroes during the pre-battle phase of its level. Entry
 * happens only when no other tutorial or cinematic is active. After a delay the coroutine stops
 * energy gain, hides the reload button, freezes time and brings the screen mask to the front with
 * clicks passing through it. It then points a flipped finger at the first-listed icon that is not
 * the current hero, and waits until HeroSequence reports a switch. Both the single-hero exit and
 * the normal exit put back the mask order, input and button visibility, and completion sets the
 * energy multiplier back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class SwitchHeroTutorial : TutorialComponent {
    public GameObject fingerPrefab;
    public int fingerAnimID = 3;

    /// <summary>
    /// Delay in scaled seconds between entering the tutorial and freezing the game.
    /// </summary>
    public float waitTimeAfterStartStage = 1.5f;

    /// <summary>
    /// isWaiting makes the switch handler ignore hero switches that happen before the finger is
    /// shown. isSwitched is what the coroutine waits on.
    /// </summary>
    private bool isWaiting = false;
    private bool isSwitched = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
    }

    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }
        // Marked seen at battle start, before the tutorial runs, so it shows at most once per
        // save.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.switchHero = true;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.switchHero;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }
    
    protected override IEnumerator TutorialCoroutine()
    {
        yield return new WaitForSeconds(waitTimeAfterStartStage);
        // stop fill battery energy
        SingleInstance<BattleController>.Instance.energyDropMultiplier = 0;
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        // slow motion
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);
        // show UITutorialScreenMask
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The mask's original place among its siblings is saved, so both exits can restore the
        // same draw order after moving it to the top.
        int tSiblingIndex = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
        // The last sibling is drawn last, so the mask covers the other UI under the same parent.
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
        // With raycastTarget off, the mask image no longer catches clicks, so the hero icons under
        // it stay clickable. It is turned back on at the normal exit only.
        SingleInstance<UITutorialScreenMask>.Instance.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
        SingleInstance<InputController>.Instance.canInput = false;
        Singleton<DialogEventManager>.Instance.StartChat("c1_d28a", false, false, 2);

        // get the another hero anim
        Vector3 anotherHeroAvatar = new Vector3();
        List<HeroIconPair> heroList = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList();
        // With fewer than two heroes there is nothing to switch to, so the tutorial puts play
        // back as it was and completes at once.
        if (heroList.Count < 2)
        {
            // there is only one hero
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Only 1 hero");
            }
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<InputController>.Instance.canInput = true;
            SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(tSiblingIndex);
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            CompleteTutorial();
            yield break;
        }
        int index = 0;
        // Picks the icon that is not the current hero from the first two entries. In a list [A,
        // B], current hero A gives 1 and current hero B gives 0. If neither matches, index stays
        // 0.
        if (heroList[0].hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
        {
            index = 1;
        }
        else if (heroList[1].hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
        {
            index = 0;
        }
        // The focus point is the icon position moved right by 15% of the rect width and down by
        // 15% of its height. For a 200 by 100 rect that is 30 right and 15 down.
        anotherHeroAvatar = heroList[index].icon.transform.position + Vector3.right * heroList[index].icon.GetComponent<RectTransform>().rect.width * 0.15f
            + Vector3.down * heroList[index].icon.GetComponent<RectTransform>().rect.height * 0.15f;
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, anotherHeroAvatar, 400);
        
        // finger
        GameObject fingerInstance = Instantiate<GameObject>(fingerPrefab);
        RectTransform rect = fingerInstance.GetComponent<RectTransform>();
        rect.SetParent(SingleInstance<UITutorialScreenMask>.Instance.transform, false);
        Vector3 localScale = rect.localScale;
        // Flipping Y and then scaling by 0.7 turns a scale of (1, 1, 1) into (0.7, -0.7, 0.7).
        localScale.y = -localScale.y;
        rect.localScale = localScale * 0.7f;
        // The finger goes to the dialog anchor with the same index as the chosen icon, moved 50
        // left and 20 down.
        rect.position = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors[index].position + new Vector3(-50, -20);
        fingerInstance.GetComponentInChildren<UnityEngine.Animator>().SetInteger("trigAnim", fingerAnimID);
        
        isWaiting = true;
        // HeroSequence_OnSwitchedHero sets isSwitched only while inTutorial and isWaiting are both
        // true.
        yield return new WaitUntil(()=> isSwitched);
        
        Destroy(fingerInstance);
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
        // The mentor's current line is skipped before the follow-up chat starts.
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();
        Singleton<DialogEventManager>.Instance.StartChat("c1_d28c", false, false, 2);
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(tSiblingIndex);
        SingleInstance<UITutorialScreenMask>.Instance.GetComponent<UnityEngine.UI.Image>().raycastTarget = true;
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        CompleteTutorial();
    }

    /// <summary>
    /// The base call only acts while inTutorial is true, but the energy multiplier is reset to 1 on
    /// every call.
    /// </summary>
    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        SingleInstance<BattleController>.Instance.energyDropMultiplier = 1;
    }
    
    private void HeroSequence_OnSwitchedHero(Hero hero)
    {
        if (inTutorial && isWaiting)
        {
            isSwitched = true;
        }
    }

    private void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        // Starts only for this component's level in the pre-battle phase. CanEnterTutorial also
        // blocks it during another tutorial, a running tutorial or a cinematic.
        if (level.LevelID == LevelID && phase == (int)LogicPhase.PRE_BATTLE)
        {
            if (!CanEnterTutorial())
            {
                return;
            }
            EnterTutorial();
        }
    }
}
