/*
 * On the matching stage, entering phase 1 starts a tutorial that waits one second, switches the
 * current hero to each entry with ID 10003 that is not already current, and shows a hero-icon
 * dialog for four real-time seconds. Init, called when the battle begins, destroys the component
 * if the save's clownIntro flag is set. Otherwise it sets that flag at once and turns input off,
 * and CompleteTutorial turns input back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClownIntroTutorial : TutorialComponent
{
    private int clownOrder;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
    }

    public override void Init()
    {
        base.Init();
        if (CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }

        // Saved before the tutorial runs, so it counts as done even if it is never finished.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.clownIntro = true;

        //Disable Hero Change.
        SingleInstance<InputController>.Instance.canInput = false;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.clownIntro;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }

    private void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID && phase == 1)
        {
            EnterTutorial();
        }
    }

    protected override IEnumerator TutorialCoroutine()
    {
        inTutorial = true;
        yield return new WaitForSeconds(1);
        StartCoroutine(ChangeHero());
    }

    private IEnumerator ChangeHero()
    {
        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        // clownOrder starts at the current order. With no other entry of that ID, no switch or
        // dialog happens and the tutorial completes at once.
        clownOrder = heroSequence.CurrentOrder;

        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            if (heroSequence.heros[i].ID == 10003 && heroSequence.CurrentOrder != i)
            {
                heroSequence.ChooseHero(i);
                clownOrder = i;

                dialog = DialogManager.Instance.HeroIconFastDialog(clownOrder, TextDatabase.Instance.dialogData.tutorial_clown, 0.2f, 999);
                SingleInstance<InputController>.Instance.canInput = true;
                // Input is turned back on before the wait. WaitForSecondsRealtime counts real
                // time, so time scale does not change the four seconds.
                yield return new WaitForSecondsRealtime(4);
                dialog.FinishDialog();
            }
        }

        CompleteTutorial();
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        // Turns input back on after Init turned it off, including when no switch happened.
        SingleInstance<InputController>.Instance.canInput = true;
    }
}
