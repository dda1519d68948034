using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the survival mode's special (bonus) phases. StartGenerateStage enters the bonus level of
/// specialMode, raises OnSurvivalModeSpecialModeStarted and runs GenerateStage, which builds and
/// plays the phase; Finish leaves the bonus level and raises OnSurvivalModeSpecialModeFinished, on
/// which the stage moves to its next phase.
/// </summary>
public class SurvivalModeSpecialModeController : MonoBehaviour
{
    public static event Action<SurvivalModeSpecialModeController> OnSurvivalModeSpecialModeStarted;
    public static event Action<SurvivalModeSpecialModeController> OnSurvivalModeSpecialModeFinished;

    public SurvivalModeSpecialMode specialMode;
    [Tooltip("The first phase this mode may be played in")]
    public int minPhase;
    [Tooltip("Seconds the phase lasts")]
    public float duration = 20f;
    [HideInInspector]
    public GameBoardSize gameBoardSize = GameBoardSize.Small;

    protected bool isRunning;

    public void StartGenerateStage()
    {
        SingleInstance<BattleController>.Instance.EnterBonusLevel(specialMode);
        if (OnSurvivalModeSpecialModeStarted != null)
        {
            OnSurvivalModeSpecialModeStarted(this);
        }
        StartCoroutine(GenerateStage());
    }

    public virtual IEnumerator GenerateStage()
    {
        yield return new WaitForSeconds(duration);
        Finish();
    }

    /// <summary>
    /// Called when the phase's time starts running.
    /// </summary>
    public virtual void StartCountTime()
    {
    }

    /// <summary>
    /// Called when the phase's time stops.
    /// </summary>
    public virtual void StopCountTime()
    {
    }

    protected void Finish()
    {
        isRunning = false;
        SingleInstance<BattleController>.Instance.ExitBonusLevel();
        if (OnSurvivalModeSpecialModeFinished != null)
        {
            OnSurvivalModeSpecialModeFinished(this);
        }
    }

    /// <summary>
    /// Takes the damagable props of the current stage off the board to make room for the phase.
    /// </summary>
    protected void ClearDamagableProps()
    {
        foreach (DamagablePropLogic prop in SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<DamagablePropLogic>())
        {
            prop.gameObject.SetActive(false);
        }
    }
}
