/*
 * Repeatedly invokes a UnityEvent. The first call comes right after the optional delay, and later
 * calls are spaced by random intervals between minTimer and maxTimer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class StageTimerEventTrigger : MonoBehaviour
{
	public UnityEvent OnTimerReached;

	public float minTimer = 10f;
	public float maxTimer = 10f;
    // 触发器发射前的延迟。delay <= 0 则不延迟
    public float delay = -1;

	void OnEnable()
	{
		StartCoroutine(timerCoroutine());
	}

	IEnumerator timerCoroutine()
	{
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay * Time.timeScale);
        }
		// The loop runs for as long as the event reference is not null.
		while(OnTimerReached != null)
		{
			OnTimerReached.Invoke();
			yield return new WaitForSeconds(Random.Range(minTimer,maxTimer));
		}
	}
}
