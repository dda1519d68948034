/*
 * Turns a shot's death into a blast. OnDeath explodes only while the shot is still active, then
 * always hands over to the base death handling. The blast goes through every collider on the
 * damagable layers in a sphere around the shot and sends each one the faint, effect,
 * ground-surface and damage events. It then spawns the submunitions from the battle's pool and
 * flies them to points inside the same radius.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A shot that explodes where it lands or hits: everything damagable within the blast radius takes
/// the owner's damage and the additional effect, ground surfaces are told of the blast, and with
/// spawnSubmunitionsOnDeath it scatters submunitionCount smaller shots around the blast.
/// </summary>
public class ExplosiveAmmo : GenericAmmo
{
    public ExplosionParameter explosionData;
    public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;

    [Header("Submunitions")]
    public bool spawnSubmunitionsOnDeath;
    public int submunitionCount;
    public GameObject submunitionPrefab;
    public float submunitionFlySpeed = 10f;
    public float submunitionFlyHeight = 3f;

    /// <summary>
    /// Any hit sets the shot off; the blast deals the damage.
    /// </summary>
    public override void OnHitTarget(GameObject target)
    {
        OnDeath();
    }

    public override void OnDeath(int deadWay = 0, bool random = true)
    {
        // Only an active shot explodes; base.OnDeath still runs when it is not active.
        if (isActive)
        {
            Explode();
        }
        base.OnDeath(deadWay, random);
    }

    private void Explode()
    {
        SpawnHitFx(transform.position);
        // The blast radius is scaled by the battle-wide multiplier, e.g. a radius of 2 with a
        // multiplier of 1.5 gives 3. The submunitions scatter within this same scaled radius.
        float radius = explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier;
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, damagableLayer);
        for (int i = 0; i < colliders.Length; i++)
        {
            GameObject target = colliders[i].gameObject;
            if (explosionData.disableTarget)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.FallDown(explosionData.disableTime));
            }
            if (additionalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                // Each target gets its own effect from the pool; when the pool returns null, that
                // target gets no effect.
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, owner);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect));
                }
            }
            if (ExecuteEvents.CanHandleEvent<IGroundSurface>(target))
            {
                ExecuteEvents.Execute<IGroundSurface>(target, null, (x, y) => x.OnAffectedByExplosion(gameObject, cleanOozeLevel));
            }

            CalculatedDamageData damageData;
            IAttributeContainerReference<Character> reference = target.GetComponent<IAttributeContainerReference<Character>>();
            // When the target has no character reference or the shot has no owner, the damage is
            // calculated with no target character but is still applied.
            if (reference != null && owner != null)
            {
                damageData = DamageCalculator.Calculate(owner, reference.GetClassInstance(), damageMultiplier, gameObject, damageParam);
            }
            else
            {
                damageData = DamageCalculator.Calculate(owner, null, damageMultiplier, gameObject, damageParam);
            }
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData));
        }

        if (spawnSubmunitionsOnDeath && submunitionPrefab != null)
        {
            for (int i = 0; i < submunitionCount; i++)
            {
                GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(submunitionPrefab, transform.position);
                ExplosiveAmmo submunition = go != null ? go.GetComponent<ExplosiveAmmo>() : null;
                if (submunition != null)
                {
                    submunition.SetOwner(owner);
                    submunition.damageParam = damageParam;
                    // Submunitions never spawn their own submunitions, so a blast splits only one
                    // level deep.
                    submunition.spawnSubmunitionsOnDeath = false;
                    // A random point in a disc the size of the blast radius, laid flat on the
                    // ground: the disc's y becomes the world z offset.
                    Vector2 offset = Random.insideUnitCircle * radius;
                    submunition.MoveTo(transform.position + new Vector3(offset.x, 0f, offset.y), submunitionFlySpeed, submunitionFlyHeight);
                }
            }
        }
    }
}
