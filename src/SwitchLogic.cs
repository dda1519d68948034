/*
 * Lets a ball hit toggle every IControlableBySwitch target and fire OnHit, subject to a cooldown
 * and an optional activation limit. The switch can destroy itself, leaving an effect, when that
 * limit is reached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SwitchLogic : MonoBehaviour, IBallHit {
	private int currentActivations;
	public float switchableDelay;
	/// <summary>
	/// A negative value allows unlimited activations; 0 allows none.
	/// </summary>
	public int numberOfActivationsAllowed = -1;
	public bool destroyOnMaxActivationsReached;
	public GameObject destructionFX;

	private float timer;
	public GameObject[] targets;

	public UnityEvent OnHit;
	private PropChangeColorLogic my_pccl;

	private void Awake() {
		my_pccl = GetComponent<PropChangeColorLogic>();
	}

	private void Start() {
		currentActivations = 0;
	}

	private void startTimer() {
		StartCoroutine(timerCoroutine());
	}

	private IEnumerator timerCoroutine() {
		timer = switchableDelay;
		// The timer is at or below zero only after the cooldown, so hits are ignored meanwhile;
		// the color returns to the active state at the end.
		while (timer >= 0) {
			timer -= Time.deltaTime;
			yield return null;
		}
		if (my_pccl != null) my_pccl.ShowActivateState();
	}

	public void DestroySwitch() {
		BattleController.Instance.gameObjectPool.Spawn(destructionFX, transform.position);
		Destroy(gameObject);
	}

	public void OnBallHit(Collider ball, Vector3 position) {
		// The timer starts at zero, so the first hit is always accepted.
		if (timer <= 0) {
			if (currentActivations < numberOfActivationsAllowed || numberOfActivationsAllowed < 0) {
				currentActivations += 1;
				startTimer();
				OnHit.Invoke();
				if (my_pccl != null) my_pccl.ShowNormalState();
				for (int i = 0; i < targets.Length; i++) {
					ExecuteEvents.Execute<IControlableBySwitch>(targets[i], null, (x, y) => x.Toggle());
				}
				// Example: with a limit of 2 and destroy enabled, the second hit toggles the
				// targets and then destroys the switch.
				if (currentActivations >= numberOfActivationsAllowed && numberOfActivationsAllowed > 0 && destroyOnMaxActivationsReached) {
					BattleController.Instance.gameObjectPool.Spawn(destructionFX, transform.position);
					Destroy(gameObject);
				}
			}
		}
	}
}
