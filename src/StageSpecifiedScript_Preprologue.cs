/*
 * Scripts the pre-prologue stage. When a battle begins, it switches audio to the dialog snapshot,
 * blocks hero switching and speed lines, hides the mentor's right avatar and covers the screen
 * with the opaque interlude. When stage 0 starts, a coroutine runs a chat and passes the stage. It
 * then holds slow motion until the chat and mentor panel close, restores audio and fades the
 * interlude out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageSpecifiedScript_Preprologue : MonoBehaviour {

    /// <summary>
    /// Handlers are attached only while enabled and detached in OnDisable, so a disabled script
    /// stops reacting to the static battle events.
    /// </summary>
    void OnEnable()
    {
        BattleController.OnBattleBegan += this.BattleController_OnBattleBegan;
        BattleController.OnStageStart += this.BattleController_OnStageStart;
    }

    private void BattleController_OnStageStart(int stageId)
    {
        if (stageId == 0)
        {
            StartCoroutine(this.StageCoroutine());
        }
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= this.BattleController_OnBattleBegan;
        BattleController.OnStageStart -= this.BattleController_OnStageStart;
    }

    private void BattleController_OnBattleBegan()
    {
        Singleton<AudioManager>.Instance.TransiteToSnapShots("DialogOnly", new float[]{ 1.0f }, 0.0f);
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        SingleInstance<BattleController>.Instance.Ship.createSpeedLine = false;
        Singleton<UIGlobalCanvas>.Instance.uiMentor.rightAvatar.color = new Color(0f, 0f, 0f, 0f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(true);
        // A duration of zero makes the fader fully opaque at once.
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(1f, 0f, true);
    }

    IEnumerator StageCoroutine()
    {
        Singleton<DialogEventManager>.Instance.StartChat("c1_d1", false, false, 2);
        SingleInstance<BattleController>.Instance.PassStageDirectly();
        yield return new WaitForSeconds(1.5f);
        // Applied 1.5 seconds in, after the chat and the stage pass have started.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);

        yield return new WaitWhile(() => { return Singleton<DialogEventManager>.Instance.inChat; });
        yield return new WaitWhile(() => { return Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing; });

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1.0f }, 0.0f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(0.0f, 1f, true);
        // Waits for the one-second fade to finish before deactivating the interlude, so it does
        // not vanish mid-fade.
        yield return new WaitForSeconds(1f);
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(false);
    }
}
