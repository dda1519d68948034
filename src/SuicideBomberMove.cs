/*
 * Moves a sphere-bodied character by hops. A coroutine started in OnEnable probes below the body,
 * and on touching a jumpable surface while not rising it calls Jump, which pushes the body up and
 * toward the attack target of the IAttackable on the same object. FixedUpdate clamps each velocity
 * axis every physics step, or freezes the body while zombie behaviour is paused. Awake caches the
 * collider and its starting radius and center, which OnEnable uses and OnDisable restores.
 */
using UnityEngine;
using System.Collections;

/*
 * This class manage special physics for zombie with searching behaviors using a direct force.
 * Uses AddForce to bounce a Suicide Bomber toward Attack Target, and limit the velocity if the velocity is too great
 */
public class SuicideBomberMove : BasicCharacterMove
{
    #region Fields

    public float bouncingForceZ = 500f;
    public float bouncingForceY = 2500f;
    public float maxVerticalVelocity = 6f;
    public float maxHorizontalVelocity = 5f;
    public float jumpInterval = 0.2f;

    public float bottomRayLength = 0.3f;
    public LayerMask jumpableLayer;
    public Transform checkBottomPlaneAnchor;
    #endregion

    #region Private properties

    public IAttackable attackable;
    Vector3 curBouncingForce;
    Vector3 curVelocity;
    Vector3 initCenter;
    float initRadius;
    SphereCollider m_Collider;
    #endregion

    #region Overide methods

	protected override void OnEnable()
	{
        base.OnEnable();

        m_Collider.enabled = true;
        StartCoroutine(CheckBottomPlane());
	}
    protected override void OnDisable()
    {
        base.OnDisable();

        // Puts back the flags and collider shape captured in Awake, so a re-enabled body starts
        // from its initial state.
        IsMovable = true;
        m_Collider.isTrigger = false;
        m_Collider.radius = initRadius;
        m_Collider.center = initCenter;

        m_Rigidbody.isKinematic = false;
    }
    protected override void Awake()
    {
        base.Awake();

        attackable = GetComponent<IAttackable>();
        m_Collider = GetComponent<SphereCollider>();

        initRadius = m_Collider.radius;
        initCenter = m_Collider.center;
    }
    #endregion

    #region Unity's methods
    void Update()
    {
    }
    void FixedUpdate()
    {
        if (!isActivated) return;
        if (m_Rigidbody == null) return;

        if (!SingleInstance<BattleController>.Instance.PauseZombieBehavior)
        {
            curVelocity = m_Rigidbody.velocity;
            // Each axis is clamped on its own and keeps its sign: x = -8 with
            // maxHorizontalVelocity 5 becomes -5. Since x and z are limited separately, diagonal
            // speed can reach about 7.07.
            if (Mathf.Abs(curVelocity.x) > maxHorizontalVelocity)
            {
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

            m_Rigidbody.velocity = curVelocity;
        }
        else
        {
            m_Rigidbody.velocity = Vector3.zero;
            m_Rigidbody.angularVelocity = Vector3.zero;
        }
    }
    #endregion

    #region Check if object in front
    IEnumerator CheckBottomPlane()
    {
        WaitForSeconds waitForRaycast = new WaitForSeconds(jumpInterval);
        while (enabled)
        {
            // Probes only while falling or level. While rising it rechecks every frame, and after
            // a probe it waits jumpInterval before probing again.
            if (m_Rigidbody.velocity.y <= 0)
            {
                RaycastHit hit;
                if (Physics.Raycast(checkBottomPlaneAnchor.position,Vector3.down,out hit, bottomRayLength, jumpableLayer))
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
    void Jump(GameObject other)
    {
        if (!IsMovable || SingleInstance<BattleController>.Instance.PauseZombieBehavior) return;

        // Surfaces carrying an IceWall component never launch a jump, even on the jumpable layer.
        if ((!other.HasLayer(jumpableLayer.value)) || (other.GetComponent<IceWall>() != null)) return;

        if (attackable != null && attackable.AttackTarget != null)
        {
            // Example: a target straight ahead on z gives (0, 0, 500), then (0, 2500, about 475 to
            // 525) after the y overwrite and the 5% jitter. With no target, the previous jump's
            // force is reused, which is zero before any target was seen.
            curBouncingForce = (attackable.AttackTarget.transform.position - transform.position).normalized * bouncingForceZ;
            curBouncingForce.y = bouncingForceY;
            curBouncingForce.x *= Random.Range(0.95f, 1.05f);
            curBouncingForce.z *= Random.Range(0.95f, 1.05f);
        }

        // Acceleration mode ignores the body's mass, so these values hop every body the same way.
        m_Rigidbody.AddForce(curBouncingForce,ForceMode.Acceleration);
    }
    #endregion
}
