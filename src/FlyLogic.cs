/*
 * Moves a pooled object to a target over flyTime seconds, along either a Bezier arc or a straight
 * line. SetTarget must be called before each flight to reset the timer. Both paths follow the
 * target's current position each frame. When time runs out it calls the OnReachTarget hook,
 * returns the object to the pool and clears its trail.
 */
using UnityEngine;

public class FlyLogic : MonoBehaviour {

    protected TrailRenderer myTrailRenderer;
    public bool useBezierCurve = true;
    [Range(0f, 1f)] public float midPoint = 0.5f;
    public float flyTime = 1f;
    public float height = 2f;

    protected Transform targetTransform;

    private Vector3 startPosition;

    private float curFlytime;

    public void Awake() {
        myTrailRenderer = gameObject.GetComponent<TrailRenderer>();
    }

    public virtual void SetTarget(Vector3 startPos, Transform target) {
        startPosition = startPos;
        curFlytime = 0f;
        targetTransform = target;
    }

    public virtual void Update() {
        curFlytime += Time.deltaTime;

        // The timeout is checked before the null-target guard, so the object is still pooled if
        // its target has disappeared.
        if (curFlytime > flyTime) {
            OnReachTarget();
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);

            if (myTrailRenderer != null) {
                myTrailRenderer.Clear();
            }
            return;
        }

        if (targetTransform == null) {
            return;
        }

        if (useBezierCurve) {
            // The control point weights the start by midPoint, so 0.8 puts it near the start and
            // 0.5 halfway, then raises it by height.
            transform.position = BezierCurve.GetPoint(startPosition, (startPosition * midPoint) + (targetTransform.position * (1f - midPoint)) + (Vector3.up * height), targetTransform.position, curFlytime / flyTime);
        }
        else {
            transform.position = Vector3.Lerp(startPosition, targetTransform.position, curFlytime / (flyTime));
        }
    }

    public virtual void OnReachTarget() {
    }
}
