/*
 * Tracks whether the hint's own stage is running and copies the battle's pause and cinematic state
 * into fields that subclasses can check before showing a hint. Handlers are attached in OnEnable
 * and detached in OnDisable, and finishing the matching stage clears activation and calls
 * HideHint. ShowHint and HideHint do nothing here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base for in-battle hints: active while its own stage runs, and tracks the tutorial, pause and
/// cinematic states that keep a hint hidden.
/// </summary>
public class HintComponent : MonoBehaviour, ILevelID, IEventSystemHandler
{
    /// <summary>
    /// Compared with the stage number that the stage events pass, so the hint reacts only to the
    /// stage equal to it.
    /// </summary>
    public int LevelID { get; set; }

    protected GameObject hintInstance;
    protected bool isShowingHint;
    protected bool isGamePaused;
    protected bool inCinematic;

    protected bool IsActivated { get; private set; }

    /// <summary>
    /// Reads the BattleController instance on every access, so it needs a battle to exist.
    /// </summary>
    protected bool inTutorial
    {
        get
        {
            return SingleInstance<BattleController>.Instance.inTutorial;
        }
    }

    protected virtual void OnEnable()
    {
        BattleController.OnStageStart += Handle_BattleController_OnStageStart;
        BattleController.OnStageFinished += Handle_BattleController_OnStageFinished;
        BattleController.OnBattlePaused += Handle_BattleController_OnBattlePaused;
        BattleController.OnEnterCinematic += Handle_BattleController_OnEnterCinematic;
        BattleController.OnExitCinematic += Handle_BattleController_OnExitCinematic;
    }

    /// <summary>
    /// The events are static, so without detaching them a disabled hint would go on getting battle
    /// events.
    /// </summary>
    protected virtual void OnDisable()
    {
        BattleController.OnStageStart -= Handle_BattleController_OnStageStart;
        BattleController.OnStageFinished -= Handle_BattleController_OnStageFinished;
        BattleController.OnBattlePaused -= Handle_BattleController_OnBattlePaused;
        BattleController.OnEnterCinematic -= Handle_BattleController_OnEnterCinematic;
        BattleController.OnExitCinematic -= Handle_BattleController_OnExitCinematic;
    }

    public virtual void ShowHint()
    {
    }

    public virtual void HideHint()
    {
    }

    private void Handle_BattleController_OnStageStart(int stage)
    {
        if (stage == LevelID)
        {
            IsActivated = true;
        }
    }

    private void Handle_BattleController_OnStageFinished(int stage)
    {
        if (stage == LevelID)
        {
            IsActivated = false;
            HideHint();
        }
    }

    private void Handle_BattleController_OnBattlePaused(bool paused)
    {
        isGamePaused = paused;
    }

    /// <summary>
    /// The stage argument is ignored: any cinematic counts, and so does any exit.
    /// </summary>
    private void Handle_BattleController_OnEnterCinematic(int stage)
    {
        inCinematic = true;
    }

    private void Handle_BattleController_OnExitCinematic(int stage)
    {
        inCinematic = false;
    }
}
