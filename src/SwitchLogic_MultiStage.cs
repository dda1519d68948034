/*
 * Steps through an ordered list of activations, one per accepted ball hit. Each step fires its own
 * event and toggles its own targets, with a cooldown between hits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SwitchLogic_MultiStage : MonoBehaviour, IBallHit {
	[System.Serializable]
	public class multiStageActivation {
		public GameObject[] targets;
		public UnityEvent OnHit;

		public void Activate() {
			OnHit.Invoke();
			for (int i = 0; i < targets.Length; i++) {
				ExecuteEvents.Execute<IControlableBySwitch>(targets[i], null, (x, y) => x.Toggle());
			}
		}
	}

	public float switchableDelay;
	public multiStageActivation[] activationSequence;
	/// <summary>
	/// Position of the next activation; wraps to 0 after the last one.
	/// </summary>
	private int index;
	private float timer;
	private PropChangeColorLogic my_pccl;

	private void Awake() {
		my_pccl = GetComponent<PropChangeColorLogic>();
	}

	private void startTimer() {
		StartCoroutine(timerCoroutine());
	}

	private IEnumerator timerCoroutine() {
		timer = switchableDelay;
		while (timer >= 0) {
			timer -= Time.deltaTime;
			yield return null;
		}
		if (my_pccl != null) my_pccl.ShowActivateState();
	}

	public void OnBallHit(Collider ball, Vector3 position) {
		if (timer <= 0) {
			startTimer();
			// Example with three stages: successive hits run stages 0, 1, 2, then 0 again. An
			// empty array activates nothing, but the cooldown still starts.
			if (index < activationSequence.Length) {
				activationSequence[index].Activate();
				index += 1;
			}
			if (index >= activationSequence.Length) {
				index = 0;
			}
			if (my_pccl != null) my_pccl.ShowNormalState();
		}
	}
}
