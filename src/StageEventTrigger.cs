/*
 * Base for stage triggers. Subclasses decide when to call OnTrigger, which runs the UnityEvent and
 * then each selected special action through the BattleController singleton.
 */
using UnityEngine;
using UnityEngine.Events;

public class StageEventTrigger : MonoBehaviour
{
    [Header("Generic Triggers")]
    public UnityEvent eventsToTrigger;
    protected bool hasTriggered = false;

    [Header("Special Triggers")]
    public bool enterNextPhase;
    public bool passStage;
    public bool winLevel;

    /// <summary>
    /// Sets hasTriggered before doing anything else. Subclasses read this flag for their fire-once
    /// styles.
    /// </summary>
    protected void OnTrigger()
    {
        hasTriggered = true;
        eventsToTrigger.Invoke();
        if (enterNextPhase)
        {
            SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
        }
        if (passStage)
        {
            SingleInstance<BattleController>.Instance.PassStage(1);
        }
        if (winLevel)
        {
            SingleInstance<BattleController>.Instance.CurrentStage.BroadcastOnObjectiveAchievedEvent();
        }
    }
}
