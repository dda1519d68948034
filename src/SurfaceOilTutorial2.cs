/*
 * Pauses a battle once an oil barrel spawns its item, and points the player at it with a dialog.
 * OnEnable subscribes to battle start, level phase entry and the barrel's spawn event. Init runs
 * at battle start: it drops the component if the player already saw it, and otherwise marks it
 * seen and caches the spawn point. Entering the pre-battle phase of the matching level starts the
 * coroutine. The coroutine waits for the spawn flag, freezes time, masks the screen around the
 * cached point, runs the chat, then restores the screen and completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SurfaceOilTutorial2 : TutorialComponent {

    public GameObject oilBarrel;

    private Vector3 oilPos;

    private bool interruptDialog = false;

    private bool isOilSpawned = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
        oilBarrel.GetComponent<SpawnItemLogic>().OnItemActivated += HandleOilSpawned;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
        // Unity's overloaded null check skips the unsubscription when the barrel object was
        // destroyed before this component, as can happen while a scene unloads.
        if (oilBarrel != null)
        {
            oilBarrel.GetComponent<SpawnItemLogic>().OnItemActivated -= HandleOilSpawned;
        }
    }

    public override void Init()
    {
        base.Init();
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            // Destroy takes effect at the end of the frame, so the lines below still run in this
            // call.
            Destroy(this);
        }
        // The flag is saved as true at battle start, before the dialog plays, so the tutorial
        // shows at most once per save even if the battle is left midway.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.surfaceOil2 = true;
        // World-space spawn point: the barrel position plus the spawner's offset. It is projected
        // to screen space later for the focus mask.
        oilPos = oilBarrel.transform.position + oilBarrel.GetComponent<SpawnItemLogic>().spawnOffset;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.surfaceOil2;
    }

    private void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID && phase == (int)LogicPhase.PRE_BATTLE)
        {
            EnterTutorial();
        }
    }

    private void HandleOilSpawned(SpawnItemLogic sp, GameObject oil)
    {
        isOilSpawned = true;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // HandleOilSpawned sets this flag when the barrel activates its item; WaitUntil checks it
        // every frame.
        yield return new WaitUntil(()=> isOilSpawned);
        // Slow motion stays on until StopSlowMotion runs after the chat.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The battle camera converts the cached world point to screen pixels, so the mask's
        // opening lands over the spawned oil.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, SingleInstance<BattleController>.Instance.CameraLogic.GetComponent<Camera>().WorldToScreenPoint(oilPos), 1000);
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c3_d12", false, false, 5);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
        CompleteTutorial();
    }

}
