/*
 * Teaches hitting an oil barrel, for players who have a Fire hero or when testAllTutorials is on.
 * Input is blocked on enable. When phase 1 of the matching level starts, the coroutine waits for
 * the cannon to activate, then slows time and spotlights the barrel. It plays a chat, then
 * restores time and the UI and completes. HandleOilSpawned records the barrel's item activation in
 * isOilSpawned. OnDisable restores input.
 */
using System.Collections;
using UnityEngine;

public class SurfaceOilTutorial1 : TutorialComponent
{
    public GameObject oilBarrel;
    Vector3 oilPos;
    bool interruptDialog;

    bool isOilSpawned;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Input stays blocked until TutorialCoroutine releases it or the component is disabled.
        SingleInstance<InputController>.Instance.canInput = false;

        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;

        // oilBarrel and its SpawnItemLogic are dereferenced with no null check here, unlike in
        // OnDisable.
        oilBarrel.GetComponent<SpawnItemLogic>().OnItemActivated += HandleOilSpawned;

        

    }
    protected override void OnDisable()
    {
        base.OnDisable();
        SingleInstance<InputController>.Instance.canInput = true;

        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;

        if(oilBarrel != null)
            oilBarrel.GetComponent<SpawnItemLogic>().OnItemActivated -= HandleOilSpawned;
    }

    public override void Init()
    {
        base.Init();

        // Destroys itself when the flag is already saved or no hero qualifies.
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer) || !HasCorrectHero())
        {
            enabled = false;
            Destroy(this);
            return;
        }
        
        // The flag is saved at battle start, before the tutorial has actually played.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.surfaceOil1 = true;
        // Barrel position plus the spawner's offset.
        oilPos = oilBarrel.transform.position + oilBarrel.GetComponent<SpawnItemLogic>().spawnOffset;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.surfaceOil1;
    }

    bool HasCorrectHero()
    {
        if (Singleton<GlobalGameController>.Instance.testAllTutorials)
        {
            return true;
        }
        foreach(var h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if(h.Element == ElementType.Fire)
            {
                return true;
            }
        }
        return false;
    }

    void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        // Compares against the current stage's LevelID, not a value passed in with the event.
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID)
        {
            if (phase == 1)
            {
                EnterTutorial();
            }
        } 
    }


    void HandleOilSpawned(SpawnItemLogic sp, GameObject oil)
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
        SingleInstance<InputController>.Instance.canInput = false;

        // Waits for cannon activation, then 0.6 scaled seconds before slowing time.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.Cannon.IsActivated);
        yield return new WaitForSeconds(.6f);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 10000000000000f);
        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The spotlight is centred on the barrel's screen point, raised 0.5 world units, with size
        // 500.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, SingleInstance<BattleController>.Instance.CameraLogic.GetComponent<Camera>().WorldToScreenPoint(oilBarrel.transform.position + Vector3.up * 0.5f), 500);

        // Input is re-enabled before the chat starts.
        SingleInstance<InputController>.Instance.canInput = true;

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c0_d27", position: 5);

        // After the chat ends, this undoes the slow motion, mask and spotlight before completing.
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
        CompleteTutorial();
    }
}
