/*
 * Teaches the water barrel in a battle: it blocks input, waits for the cannon, then freezes time
 * and masks the screen around the barrel while a chat plays. Events wire it up the same way as the
 * other surface tutorials: Init at battle start marks the save flag or drops the component, and
 * the pre-battle phase of the matching level enters the tutorial. Input is turned off from enable
 * until just before the chat, and is restored in OnDisable, which also runs when completion
 * disables the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SurfaceWaterTutorial : TutorialComponent {

    public GameObject fingerPrefab;

    public GameObject waterBarrel;

    private Vector3 waterPos;

    private bool interruptDialog = false;

    private bool isWaterSpawned = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Input is blocked as soon as the component is enabled. It comes back in the coroutine
        // before the chat, or in OnDisable.
        SingleInstance<InputController>.Instance.canInput = false;
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
        waterBarrel.GetComponent<SpawnItemLogic>().OnItemActivated += HandleWaterSpawned;
    }

    protected override void OnDisable()
    {
        base.OnDisable();        
        // Base CompleteTutorial sets enabled to false, which lands here, so input is restored on
        // every completion path as well as on teardown.
        SingleInstance<InputController>.Instance.canInput = true;
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
        if (waterBarrel != null)
        {
            waterBarrel.GetComponent<SpawnItemLogic>().OnItemActivated -= HandleWaterSpawned;
        }
    }

    public override void Init()
    {
        base.Init();
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }
        // Marked seen at battle start, so a battle left midway still counts as shown.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.surfaceWater = true;
        waterPos = waterBarrel.transform.position + waterBarrel.GetComponent<SpawnItemLogic>().spawnOffset;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.surfaceWater;
    }

    private void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID && phase == (int)LogicPhase.PRE_BATTLE)
        {
            EnterTutorial();
        }
    }

    private void HandleWaterSpawned(SpawnItemLogic sp, GameObject water)
    {
        isWaterSpawned = true;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // Input is set off again in case another component turned it back on between enable and
        // the tutorial starting.
        SingleInstance<InputController>.Instance.canInput = false;
        yield return new WaitUntil(()=> SingleInstance<BattleController>.Instance.Cannon.IsActivated);
        // WaitForSeconds uses scaled time, and time is not frozen yet, so this is 0.6 real seconds
        // after the cannon activates.
        yield return new WaitForSeconds(0.6f);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The focus is centred half a unit above the barrel's own transform, not on the cached
        // spawn point.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, SingleInstance<BattleController>.Instance.CameraLogic.GetComponent<Camera>().WorldToScreenPoint(waterBarrel.transform.position + Vector3.up * 0.5f), 500);
        // Input returns before the chat starts, while time is still frozen by the slow motion
        // call.
        SingleInstance<InputController>.Instance.canInput = true;
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c0_d29", false, false, 5);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
        CompleteTutorial();
    }

}
