/*
 * Extends GenericAmmo so that after a hit the projectile turns toward the nearest other living
 * zombie within bounce_radius, up to bounce_maxAmount times. OnEnable clears the bounce count and
 * the last target, so each enable starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class BouncyAmmo : GenericAmmo
{
    [Header("Bounce")]
    public int bounce_maxAmount = 3;
    public float bounce_radius = 4;
    public int bounce_distanceExtension = 20;

    int bounce_count;
    GameObject bounce_lastBouncedTarget;

    void OnEnable()
    {
        bounce_count = 0;
        bounce_lastBouncedTarget = null;
    }

    /// <summary>
    /// Base hit handling runs first. A repeat hit on the target the ammo last bounced from does not
    /// trigger another bounce.
    /// </summary>
    public override void OnHitTarget(GameObject target)
    {
        base.OnHitTarget(target);

        if (target != bounce_lastBouncedTarget)
        {
            bounce_lastBouncedTarget = target;
            BounceToAnotherTarget(target);
        }
    }

    /// <summary>
    /// Distances are compared squared, so a radius of 4 accepts zombies within 16 squared units.
    /// The new flight point lies bounce_distanceExtension units from the current position along the
    /// flattened direction to the chosen zombie, 20 units with the default. If no zombie is in
    /// range, the count stays unchanged.
    /// </summary>
    void BounceToAnotherTarget(GameObject excludedTarget)
    {
        if (bounce_count < bounce_maxAmount)
        {
            float closetDistance = 9999999f;
            GameObject closetEnemy = null;
            List<GameObject> allZombies = BattleController.Instance.CurrentStage.alivedZombies;
            int count = allZombies.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject target = allZombies[i];

                if (target == null || target == excludedTarget)
                    continue;

                float distance = CustomMethods.GetSquaredHorizontalDistance(transform.position, target.transform.position);
                if (distance < bounce_radius * bounce_radius)
                {
                    if (distance < closetDistance)
                    {
                        closetDistance = distance;
                        closetEnemy = target;
                    }
                }
            }

            if (closetEnemy != null)
            {
                bounce_count++;

                Vector3 destination = closetEnemy.transform.position;
                Vector3 direction = destination - transform.position;
                direction.y = 0;
                direction.Normalize();

                destination = transform.position + direction * bounce_distanceExtension;

                MoveTo(destination, curFlySpeed, 10);
            }
        }
    }
}
