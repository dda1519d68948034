/*
 * Makes a bomb unit hop toward its attack target. A coroutine raycasts down from this object while
 * the bomb is not rising. On hitting a jumpable surface, it applies an impulse aimed at the target
 * with a fixed upward strength, then waits jumpInterval before checking again. FixedUpdate clamps
 * the bomb rigidbody's velocity on each axis and zeroes it while zombie behaviour is paused. Every
 * reference comes from attachBomb in Awake, so attachBomb must be assigned.
 */
using UnityEngine;
using System.Collections;

public class SuicideBomberBottomTriggerLogic : MonoBehaviour
{
    public float maxVerticalVelocity = 6;
    public float maxHorizontalVelocity = 5;
    public float bouncingForceZ;
    public float bouncingForceY;
    public float jumpInterval = 0.2f;
    public float bottomRayLength = 0.1f;
    
    public GameObject attachBomb;
    public IAttackable attackable;
    public Rigidbody bombRigidbody;
    public LayerMask jumpableLayer;

    Vector3 curBouncingForce = new Vector3();

    Vector3 curVelocity;
    IMovable movable;

	private void Awake()
	{        
        attackable = attachBomb.GetComponent<IAttackable>();
        bombRigidbody = attachBomb.GetComponent<Rigidbody>();
        movable = attachBomb.GetComponent<IMovable>();
	}
    

    private void OnEnable() {
        // The loop exits once this component is disabled, and each enable starts a new one.
        StartCoroutine(CheckBottomPlane());
    }

    private void FixedUpdate()
    {
        if (bombRigidbody == null) return;
        // Zeroing happens before the clamp, so a paused bomb stays still on every physics step.
        if (SingleInstance<BattleController>.Instance.PauseZombieBehavior) bombRigidbody.velocity = Vector3.zero;


        curVelocity = bombRigidbody.velocity;
        if (Mathf.Abs(curVelocity.x) > maxHorizontalVelocity)
        {
            // Each axis is clamped separately; with the defaults, a velocity of (8, -9, 2) becomes
            // (5, -6, 2).
            curVelocity.x = Mathf.Sign(curVelocity.x) * maxHorizontalVelocity;
        }
        if (Mathf.Abs(curVelocity.z) > maxHorizontalVelocity)
        {
            curVelocity.z = Mathf.Sign(curVelocity.z) * maxHorizontalVelocity;
        }
        if (Mathf.Abs(curVelocity.y) > maxVerticalVelocity)
        {
            curVelocity.y = Mathf.Sign(curVelocity.y) * maxVerticalVelocity;
        }

        bombRigidbody.velocity = curVelocity;
    }

    private IEnumerator CheckBottomPlane()
    {
        var waitForRaycast = new WaitForSeconds(jumpInterval);
        while (this.enabled)
        {
            // Only a falling or resting bomb probes the ground; a rising bomb is rechecked every
            // frame, so it cannot jump again mid-rise.
            if (bombRigidbody.velocity.y <= 0)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, Vector3.down, out hit, bottomRayLength, jumpableLayer))
                {
                    Jump(hit.collider.gameObject);
                }

                yield return waitForRaycast;
            }
            else
            {
                yield return null;
            }
        }
    }

    private void Jump(GameObject other) 
    {
        if(!movable.IsMovable || SingleInstance<BattleController>.Instance.PauseZombieBehavior) {
            return;
        }
       
        // IceWall surfaces never launch a jump, even on a jumpable layer.
        if(!other.HasLayer(jumpableLayer.value) || other.GetComponent<IceWall>() != null)
        {
            return;
        }

        if (attackable != null && attackable.AttackTarget != null)
        {            
            // The direction is normalised including height before y is replaced by bouncingForceY.
            // A target above or below the bomb therefore gets a horizontal push weaker than
            // bouncingForceZ, and x and z are then jittered by ±5%.
            curBouncingForce = (attackable.AttackTarget.transform.position - transform.position).normalized * bouncingForceZ;
            curBouncingForce.y = bouncingForceY;

            curBouncingForce.x *= UnityEngine.Random.Range(0.95f, 1.05f);
            curBouncingForce.z *= UnityEngine.Random.Range(0.95f, 1.05f);
        }

        // With no target, the previous force is applied again; it starts at zero.
        bombRigidbody.AddForce(curBouncingForce, ForceMode.Impulse);
    }
}
