/*
 * Enlarges the hitter's box collider while it is pressed and forwards enemy or destructible
 * trigger entries to the parent FlipperGameLogic. Update releases the hitter once more than two
 * frames pass without OnPressed, so a press must be renewed every frame to stay active.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(BoxCollider))]
public class FlipperHitterLogic : MonoBehaviour {
	public BoxCollider m_Collider;





	private const int maxHitZombieFrame = 2;

	private FlipperGameLogic flipperGameLogic;

	private float lastCanHitEnemyFrame = 0;

	private Vector3 colliderCenter_untriggered;

	private Vector3 colliderSize_untriggered;

	private Vector3 colliderCenter_triggered;

	private Vector3 colliderSize_triggered;

	public ShipItemSlot slot;

	// Use this for initialization
	void Start() {
		flipperGameLogic = transform.parent.GetComponent<FlipperGameLogic>();
		if (m_Collider == null) {
			m_Collider = GetComponent<BoxCollider>();
		}

		colliderCenter_untriggered = m_Collider.center;
		colliderSize_untriggered = m_Collider.size;

		colliderCenter_triggered = colliderCenter_untriggered;
		// For example, with a center z of 0 and a size z of 1, the box spans -0.5 to 0.5 and grows
		// to span -1.5 to 0.5.
		colliderCenter_triggered.z -= 0.5f;
		colliderSize_triggered = colliderSize_untriggered;
		colliderSize_triggered.z *= 2;
	}

	private bool canHitEnemy = true;
	// Update is called once per frame
	void Update() {
		if (canHitEnemy) {
			// A press at frame 100 is released at frame 103. Because the frame count starts at 0,
			// the first Update releases the initial true state.
			if (Time.frameCount - lastCanHitEnemyFrame > maxHitZombieFrame) {
				OnRelease();
			}
		}

	}

	public void OnPressed() {
		canHitEnemy = true;
		m_Collider.center = colliderCenter_triggered;
		m_Collider.size = colliderSize_triggered;
		lastCanHitEnemyFrame = Time.frameCount;
	}

	public void OnRelease() {
		canHitEnemy = false;
		m_Collider.center = colliderCenter_untriggered;
		m_Collider.size = colliderSize_untriggered;
		lastCanHitEnemyFrame = 0;
	}

	void OnTriggerEnter(Collider other) {
		if (!canHitEnemy) {
			return;
		}
		if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) || CustomMethods.HasLayer(other.gameObject, GlobalSettings.destructable)) {
			flipperGameLogic.OnHitterTriggerEnter(other.gameObject);
		}
	}
}
