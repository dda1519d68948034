using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An obstacle the pinball bounces off. While canBounce is set, a hit pushes the ball away from the
/// obstacle with bounceBackStrength (scaled by the battle's bounce multiplier). canHitByBall says
/// whether a contact counts as a hit at all.
/// </summary>
public class NormalBounceLogic : MonoBehaviour, IBallHit, IEventSystemHandler
{
    public enum BounceSurfaceType
    {
        /// <summary>A round bumper: the surface faces away from its centre.</summary>
        Bumper,
    }

    public BounceStrength bounceBackStrength = BounceStrength.Mid;
    public bool canBounce = true;
    public bool canHitByBall = true;

    protected virtual void Awake()
    {
    }

    public void SetBounce(bool bounce)
    {
        canBounce = bounce;
    }

    /// <summary>
    /// Whether the ball's contact at position counts as a hit on this obstacle.
    /// </summary>
    public bool CheckBallHitModifier(Collider ball, Vector3 position)
    {
        return canHitByBall && isActiveAndEnabled;
    }

    public virtual void OnBallHit(Collider ball, Vector3 position)
    {
        if (!canBounce || bounceBackStrength == BounceStrength.None || ball == null)
        {
            return;
        }
        Rigidbody body = ball.attachedRigidbody;
        if (body == null)
        {
            return;
        }
        Vector3 direction = ball.transform.position - transform.position;
        direction.y = 0f;
        if (direction == Vector3.zero)
        {
            return;
        }
        float strength = (float)bounceBackStrength;
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null)
        {
            strength *= battle.normalBounceStengthMultiplier;
        }
        body.AddForce(direction.normalized * strength);
    }

    /// <summary>
    /// The direction a ball travelling from startPoint leaves the surface in after hitting it at
    /// hitPoint.
    /// </summary>
    public static Vector3 CalculateReflectionDirection(Vector3 startPoint, Vector3 hitPoint, Transform surface, BounceSurfaceType surfaceType)
    {
        Vector3 incoming = hitPoint - startPoint;
        incoming.y = 0f;
        Vector3 normal = hitPoint - surface.position;
        normal.y = 0f;
        if (normal == Vector3.zero)
        {
            return -incoming.normalized;
        }
        return Vector3.Reflect(incoming, normal.normalized).normalized;
    }
}
