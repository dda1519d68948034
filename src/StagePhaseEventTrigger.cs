/*
 * Invokes a UnityEvent when a level with a matching LevelID enters the configured phase. The event
 * fires at once, or through a coroutine when delay is positive. The component subscribes to the
 * static phase event only while enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class StagePhaseEventTrigger : MonoBehaviour, ILevelID
{
	public UnityEvent OnEnterPhaseEvent;

	public int LevelID{ get; set;}

	public int triggerPhase = 1;
    // 触发器发射前的延迟。delay <= 0 则不延迟
    public float delay = -1;

	void OnEnable()
	{
		LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
	}

	void OnDisable()
	{
		LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
	}

	void LevelLogic_OnEnterPhase(LevelLogic level, int curPhase)
	{
		// Events from every level arrive here, so LevelID, which is assigned through ILevelID,
		// keeps only this level's events.
		if(level.LevelID == LevelID)
		{
			if (triggerPhase == curPhase)
			{
                if (delay <= 0)
                {
                    OnEnterPhaseEvent.Invoke();
                }
                else
                {
                    StartCoroutine(DelayedEvent(delay));
                }
			}
		}
	}

    private IEnumerator DelayedEvent(float _delay)
    {
        yield return new WaitForSeconds(_delay * Time.timeScale);
        OnEnterPhaseEvent.Invoke();
    }
}
