/*
 * Adds ice-element damage to every ball hit on an enemy and, from level 3, drops projectiles onto
 * the point of each direct hit. From level 6 it raises the Water damage that zombies take.
 * OnEnable hooks the ball-hit event and adds BeforeZombieDamaged to a static callback list on
 * DamagableZombieLogic, which passes damage data to it by reference; OnDisable undoes both. From
 * level 10, non-Water elemental damage is turned into Water before the bonus is applied, so the
 * bonus covers it as well.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_ReserveMana_Ice : PassiveSkill_ReserveMana
{
    [Header("Elemental Damage")]
    public float baseElemDamageMultiplier = 0.4f;
    public float elemDamageIncrement = 0.05f;

    public int baseProjectileAmount = 1;
    public int projectileAmountIncrement = 1;
    public float projectile_flyTime = 30f;
    public float projectile_shootInterval = 0.1f;

    [Header("Lvl 3+")]
    public bool sendProjectileOnDirectShoot;

    public GameObject projectile_Prefab;

    public GameObject fx_hit;
    public DamageCalculator.Param hitDamageParam;

    float ElementDamageMultiplier
    {
        get
        {
            // Level is capped at 5, so with defaults the multiplier rises from 0.4 to 0.6 and then
            // stays there.
            return baseElemDamageMultiplier + (Mathf.Min(5, level) - 1) * elemDamageIncrement;
        }
    }

    int ProjectileAmount
    {
        get
        {
            // With defaults this gives 1 projectile at level 3, 2 at level 4 and 3 from level 5
            // on; lower levels give zero or less, but projectiles are only sent once
            // sendProjectileOnDirectShoot is set.
            return baseProjectileAmount + (Mathf.Min(5, level) - 3) * projectileAmountIncrement;
        }
    }

    bool activeWaterDamageIncrease
    {
        get
        {
            return level >= 6;
        }
    }

    bool activeWaterize
    {
        get
        {
            return level >= 10;
        }
    }

    float waterDamageMultiplier
    {
        get
        {
            // The bonus steps up by 0.3 per level from 6 to 9, and levels 9 and above share 1.2.
            // Levels below 6 give no bonus.
            switch(level)
            {
                case 6: return 0.3f;
                case 7: return 0.6f;
                case 8: return 0.9f;
                case 9: return 1.2f;
                case 10: return 1.2f;
                default:
                    return level > 10 ? 1.2f : 0f;
            }
        }
    }

    CalculatedDamageData elemDamageData;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;

            // The setter only ever turns the flag on, so setting a lower level later leaves
            // projectiles enabled.
            if (level >= 3)
            {
                sendProjectileOnDirectShoot = true;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        DamagableZombieLogic.beforeDecorateTakenDamageCallbackList.Add(BeforeZombieDamaged);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        DamagableZombieLogic.beforeDecorateTakenDamageCallbackList.Remove(BeforeZombieDamaged);
    }

    void BeforeZombieDamaged(DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
    {
        if(activeWaterize)
        {
            // Runs before the bonus below so that converted damage also gets the Water increase.
            if (damageData.elementDamage > 0 && damageData.elementType != ElementType.None && damageData.elementType != ElementType.Water)
            {
                damageData.elementType = ElementType.Water;
            }
        }

        if (activeWaterDamageIncrease)
        {
            if (damageData.elementDamage > 0 && damageData.elementType == ElementType.Water)
            {
                // At level 8 with 50 element damage, 50 * 0.9 = 45 is added to both the total
                // damage and the element damage.
                float extraDamage = damageData.elementDamage * waterDamageMultiplier;
                damageData.damage += Mathf.RoundToInt(extraDamage);
                damageData.elementDamage += Mathf.RoundToInt(extraDamage);
            }    
        }
    }

    void PinballGameLogic_OnBallHitObject(PinballGameLogic pinballGameLogic, GameObject target, Vector3 hitPosition, bool directHit)
    {
        //check for enemy
        if (target.HasLayer(GlobalSettings.enemyLayer))
        {
            Character defender = null;
            {
                var defenderRef = target.GetComponent<IAttributeContainerReference<Character>>();
                if (defenderRef != null)
                {
                    defender = defenderRef.GetClassInstance();
                }
            }

            hitDamageParam.elementMultiplier = ElementDamageMultiplier;
            elemDamageData = DamageCalculator.Calculate(owner, defender, 1f, gameObject, hitDamageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(elemDamageData));

            if (sendProjectileOnDirectShoot)
            {
                if (directHit)
                {
                    // Projectiles start 15 units above the hit point and are sent down toward it.
                    StartCoroutine(SpawnProjectiles(hitPosition + Vector3.up * 15f, hitPosition, ProjectileAmount));
                }
            }

            BattleController.Instance.gameObjectPool.Spawn(fx_hit , hitPosition);
        }
    }

    IEnumerator SpawnProjectiles(Vector3 startPos, Vector3 endPos, int amount)
    {
        for(int i = 0; i < amount; ++i)
        {
            var projectile = BattleController.Instance.gameObjectPool.Spawn(projectile_Prefab, startPos, projectile_Prefab.transform.rotation);

            // Aims at ground height under the hit point.
            endPos.y = 0f;

            if (projectile != null)
            {
                var castedProjectile = projectile.GetComponent<IAmmo>();
                castedProjectile.SetOwner(owner);

                // Speed for a one-second flight.
                castedProjectile.MoveTo(endPos, Vector3.Distance(startPos, endPos));

                ExecuteEvents.Execute<IActive>(projectile, null, (x, y) => x.SetActive(true));
            }

            // The wait also runs when a spawn returns nothing, so each shot still waits one
            // projectile_shootInterval.
            yield return new WaitForSeconds(projectile_shootInterval);
        }
    }
}
