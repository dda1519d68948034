/*
 * Turns ball hits into a paired magnetic attack. addTarget marks up to two zombies, the first as
 * positive and the second as negative, giving each a trigger object and an indicator hat, and
 * links the hats with a chain once both are active. Filling the second slot starts
 * magneticCoroutine, which pulls the pair toward each other and detonates through spawnExplosion
 * when they touch or when the timer runs out. explodeTarget and clearTargets release the marks,
 * and the disappear event releases the mark of a zombie that vanishes. While marks are held at
 * Level 6 or more, damage to the ship is cut by a share per mark.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallModifier_ChainReaction : BallModifier
{
    #region Variables

    [Header("Level 1-5")]
    public float baseExplosionDamage;
    public float explosionDamagePerLevel;
    public float explosionTimer = 5.0f;
    public float minExplosionRadius = 0.5f;
    public float flatExplosionRadiusReduction = 1.5f;
    public GameObject TargetIndicatorPrefab;
    public GameObject chainPrefab;
    public Vector3 multiplierRange;
    public Vector3 damageRange;

    [Header("Level 5")]
    public bool needsDirectHitAtLevel5;

    [Header("Level 3-5")]
    public float implosionBaseValue = 2.5f;
    public float implosionValuePerLevel = 2.0f;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    public float L6_baseDamageReductionPerMark = 0.1f;
    public float L6_damageReductionPerLevelPerMark = 0.05f;
    /// <summary>
    /// From Level 6 this is 1 + L6_BaseDamageMultiplier, plus L6_damageMultiplierPerlevel for each
    /// level above 6, so the defaults give 2 at Level 6 and 4 at Level 8. Below Level 6 it stays at
    /// the neutral 1.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            return Level >= 6 ? 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6) : 1f;
        }
    }
    /// <summary>
    /// Share of ship damage removed per held mark. With the defaults it is 0.1 at Level 6, 0.2 at
    /// Level 8 and 0.3 at Level 10, and 0 below Level 6.
    /// </summary>
    protected float calculatedL6DamageReductionPerMark
    {
        get
        {
            return Level >= 6 ? L6_baseDamageReductionPerMark + L6_damageReductionPerLevelPerMark * (Level - 6) : 0f;
        }
    }

    [Header("Level 10")]
    public float L10_MagneticMultiplier = 2.0f;
    public int L10_randomCheckCount = 3;

    [Header("Magnetic Variables")]
    public GameObject TargetPositiveTrigger;
    public GameObject TargetNegativeTrigger;
    public float pullStrength = 10.0f;
    public float factor = 1.3f;
    public LayerMask detonateLayer;

    [Header("Explosion")]
    public GameObject explosionPrefab;
    public Vector3 explosionOffset;
    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    public DamageCalculator.Param damageParam;

    private GameObject TargetPositive;
    private GameObject TargetNegative;

    /// <summary>
    /// Base element multiplier for explosions, growing linearly from Level 1. spawnExplosion later
    /// scales it by the Level 6 multiplier and by the distance curve.
    /// </summary>
    public float CalculatedElementScaling
    {
        get
        {
            return baseExplosionDamage + (Level - 1) * (float)explosionDamagePerLevel;
        }
    }

    /// <summary>
    /// Level 3 gives implosionBaseValue, and each level up to 5 adds implosionValuePerLevel, so the
    /// defaults give 2.5, 4.5 and then 6.5 from Level 5 on. The value is passed through
    /// distanceToMultiplier as if it were a distance and is not used as a radius.
    /// </summary>
    public float CalculatedImplosionRange
    {
        get
        {
            if (this.Level >= 3)
            {
                return this.implosionBaseValue + (Mathf.Clamp(this.Level, 0, 5) - 3) * this.implosionValuePerLevel;
            }
            else
                return 0f;
        }
    }

    /// <summary>
    /// The indicator and chain objects are instantiated once, then reused by reparenting them and
    /// toggling their active state.
    /// </summary>
    private GameObject PositiveIndicatorInstance;
    private GameObject NegativeIndicatorInstance;
    private GameObject chainInstance;

    private IHealth HealthPositive;
    private IHealth HealthNegative;
    private Rigidbody RigidbodyPositive;
    private Rigidbody RigidbodyNegative;

    #endregion Variables

    protected override void OnEnable()
    {
        base.OnEnable();

        // These static-event subscriptions are removed in OnDisable, so a disabled modifier stops
        // receiving the callbacks.
        DamagableLogic.OnDamagableObjectDisappear += DamagableLogic_OnDamagableObjectDisappear;
        DamagableShip.beforeSufferDamage += beforeShipSufferDamage;

        // Each enable starts with both slots empty and the indicators hidden.
        clearTargets();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        clearTargets();

        DamagableLogic.OnDamagableObjectDisappear -= DamagableLogic_OnDamagableObjectDisappear;
        DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        if (CustomMethods.HasLayer(target, hitLayer.value))
        {
            // Goes on for a direct shot, or at Level 5 and above when needsDirectHitAtLevel5 is
            // false. Any other hit is ignored.
            if (!(Level >= 5 && !needsDirectHitAtLevel5 || pinballGameLogic.IsDirectShoot))
                return;

            ZombieLogic zombieLogic = null;
            zombieLogic = GetComponent<ZombieLogic>();
            if (zombieLogic == null)
            {
                zombieLogic = target.GetComponentInParent<ZombieLogic>();
            }
            if (zombieLogic != null)
            {
                addTarget(zombieLogic.gameObject);
            }

            //random target
            if (Level >= 10 && zombieLogic != null && pinballGameLogic.IsDirectShoot && SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 0)
            {
                int mostDistantIndex = 0;
                int tempRandomIndex = 0;
                // Starts below any real distance, so the first sample always wins.
                float mostDistance = -1;
                float tempDist = 0;

                for (int i = 0; i < L10_randomCheckCount; i++)
                {
                    tempRandomIndex = Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count);
                    tempDist = (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[tempRandomIndex].transform.position - transform.position).magnitude;
                    if (tempDist > mostDistance)
                    {
                        mostDistantIndex = tempRandomIndex;
                        mostDistance = tempDist;
                    }
                }

                // If the pick is the zombie just marked, addTarget treats it as a repeat and
                // detonates it at once.
                addTarget(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[mostDistantIndex]);
            }
        }
    }

    private IEnumerator magneticCoroutine()
    {
        // Runs once per frame, pulling the two targets together until a rigidbody is released or
        // the timer runs out.
        float timer = explosionTimer;

        Vector3 TargetPositiveStartPosition = TargetPositive.transform.position;
        Vector3 TargetNegativeStartPosition = TargetNegative.transform.position;
        float distancePositive = 2.0f;
        float distanceNegative = 2.0f;

        // Contact threshold is half the summed y scales plus 0.5, so two targets of scale 1
        // collide once they are less than 1.5 units apart.
        float expectedDistance = (TargetPositive.transform.localScale.y + TargetNegative.transform.localScale.y) / 2.0f + 0.5f;

        // Separation at the start of the run, used to scale the damage and radius of every
        // explosion in this run, so pairs pulled from farther apart hit harder.
        float startDistance = (TargetPositive.transform.position - TargetNegative.transform.position).magnitude;

        // The pull grows geometrically each frame until it exceeds its cap. With pullStrength 10
        // and factor 1.3, it goes from 10 to 13 on the first frame and stays there. At Level 10
        // the cap is 20 and the step is 2.6, giving 26.
        float tempPullStrengh = 10f;

        while (RigidbodyPositive != null && RigidbodyNegative != null && timer > 0f)
        {
            // The triggers follow their targets every frame.
            TargetPositiveTrigger.transform.position = TargetPositive.transform.position;
            TargetNegativeTrigger.transform.position = TargetNegative.transform.position;

            //pull
            Vector3 pullDirection = RigidbodyPositive.transform.position - RigidbodyNegative.transform.position;
            pullDirection.Normalize();

            if (Level >= 10)
            {
                if (tempPullStrengh <= pullStrength * L10_MagneticMultiplier)
                {
                    tempPullStrengh *= factor * L10_MagneticMultiplier;
                }
            }
            else
            {
                if (tempPullStrengh <= pullStrength)
                {
                    tempPullStrengh *= factor;
                }
            }

            // Positive is pushed toward negative and negative toward positive. Acceleration mode
            // ignores mass, so heavy and light zombies converge at the same rate.
            RigidbodyPositive.AddForce((-pullDirection) * tempPullStrengh, ForceMode.Acceleration);
            RigidbodyNegative.AddForce(pullDirection * tempPullStrengh, ForceMode.Acceleration);

            //timer
            timer -= Time.deltaTime;

            //Level 3~5: spawn explosion evevytime it reaches 2 metres
            if (Level >= 3)
            {
                if ((TargetPositiveStartPosition - TargetPositive.transform.position).magnitude > distancePositive)
                {
                    spawnExplosion(TargetPositive.transform.position, startDistance, true, distanceToMultiplier(CalculatedImplosionRange));
                    distancePositive += 2;
                }

                if ((TargetNegativeStartPosition - TargetNegative.transform.position).magnitude > distanceNegative)
                {
                    spawnExplosion(TargetNegative.transform.position, startDistance, true, distanceToMultiplier(CalculatedImplosionRange));
                    distanceNegative += 2;
                }
            }

            //explode if collide
            if ((TargetPositive.transform.position - TargetNegative.transform.position).magnitude < expectedDistance)
            {
                spawnExplosion((TargetPositive.transform.position + TargetNegative.transform.position) / 2f, startDistance);
                clearTargets();

                // The reset keeps the timeout branch below from firing on the same frame with
                // already released targets.
                timer = explosionTimer;
            }

            //explode when timer reaches 0
            if (timer <= 0f)
            {
                explodeTarget(TargetPositive);
                explodeTarget(TargetNegative);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Single-target explosions pass -1 as the start distance. The radius then comes from Level
    /// alone, and the distance curve uses its lowest band whenever damageRange.x is at least -1.
    /// </summary>
    private void spawnExplosion(GameObject target)
    {
        spawnExplosion(target.transform.position, -1f);
    }

    /// <summary>
    /// Spawns a pooled bomb, copies this modifier's explosion settings onto it, scales its damage
    /// and radius, and detonates it immediately.
    /// </summary>
    private void spawnExplosion(Vector3 position, float startDistance, bool implosion = false, float damageMultiplier = 1f)
    {
        GameObject instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, position + explosionOffset, Quaternion.identity);

        GenericBomb logic = instance.GetComponent<GenericBomb>();
        logic.effectableLayer = effectableLayer;
        logic.explosionData = explosionData;
        logic.explosionPhysicData = explosionPhysicData;
        // Implosions keep their target enabled and invert the physics force so that it pulls
        // inward.
        if (implosion)
        {
            logic.explosionData.disableTarget = false;
            logic.explosionPhysicData.explosionForce = (-logic.explosionPhysicData.explosionForce);
        }
        logic.elementalEffect = elementalEffect;
        logic.elementalEffectParam = elementalEffectParam;
        logic.SetOwner(owner);
        logic.damageParam = damageParam;

        // Assigned rather than scaled, so each explosion recomputes from CalculatedElementScaling
        // and the write-back below does not compound.
        logic.damageParam.elementMultiplier = CalculatedElementScaling * calculatedL6DamageMultiplier * damageMultiplier;
        logic.damageParam.elementMultiplier *= distanceToMultiplier(startDistance);

        // The radius is sqrt((d² + Level²) / 10) minus flatExplosionRadiusReduction, clamped to
        // [minExplosionRadius, 10]. With d = 8 and Level 4, sqrt(8) ≈ 2.83, and subtracting 1.5
        // gives about 1.33.
        logic.explosionData.radius = Mathf.Clamp(Mathf.Sqrt((startDistance * startDistance + Level * Level) / 10) - flatExplosionRadiusReduction, minExplosionRadius, 10f);

        damageParam = logic.damageParam;

        logic.Explode();
    }

    /// <summary>
    /// Releases only the given slot and hides the chain, leaving the other mark in place.
    /// </summary>
    private void explodeTarget(GameObject target)
    {
        spawnExplosion(target);

        if (chainInstance != null)
        {
            chainInstance.SetActive(false);
        }

        if (target == TargetPositive)
        {
            TargetPositive = null;
            TargetPositiveTrigger.SetActive(false);
            RigidbodyPositive = null;
            HealthPositive = null;
            setIndicator(true, false);
        }
        if (target == TargetNegative)
        {
            TargetNegative = null;
            TargetNegativeTrigger.SetActive(false);
            RigidbodyNegative = null;
            HealthNegative = null;
            setIndicator(false, false);
        }
    }

    /// <summary>
    /// Ignores new targets while both slots are full. Otherwise a repeat target explodes and clears
    /// everything, and a new target fills the positive slot first, then the negative one.
    /// </summary>
    private void addTarget(GameObject target)
    {
        if (TargetPositive != null && TargetNegative != null)
            return;

        //if attacked zombie that's already in list, explode
        if (TargetPositive == target || TargetNegative == target)
        {
            spawnExplosion(target);
            clearTargets();
            return;
        }

        //add targets
        if (TargetPositive == null)
        {
            TargetPositive = target;
            HealthPositive = target.GetComponent<IHealth>();
            RigidbodyPositive = target.GetComponent<Rigidbody>();

            TargetPositiveTrigger.SetActive(true);
            TargetPositiveTrigger.transform.position = target.transform.position;
            // The trigger is sized 10% larger than the zombie's world scale.
            TargetPositiveTrigger.transform.localScale = target.transform.lossyScale * 1.1f;

            createIndicator(true, target);
        }
        else if (TargetNegative == null)
        {
            TargetNegative = target;
            HealthNegative = target.GetComponent<IHealth>();
            RigidbodyNegative = target.GetComponent<Rigidbody>();

            TargetNegativeTrigger.SetActive(true);
            TargetNegativeTrigger.transform.position = target.transform.position;
            TargetNegativeTrigger.transform.localScale = target.transform.lossyScale * 1.1f;

            createIndicator(false, target);
        }

        if (TargetPositive != null && TargetNegative != null)
        {
            // The pull starts only when the second slot fills.
            StartCoroutine(magneticCoroutine());
        }
    }

    /// <summary>
    /// Places the hat above the zombie at twice its x scale, as a child so it follows the zombie.
    /// The chain is linked once the opposite hat is also active.
    /// </summary>
    private void createIndicator(bool positive, GameObject zombie)
    {
        if (positive)
        {
            if (PositiveIndicatorInstance == null)
            {
                PositiveIndicatorInstance = Object.Instantiate(TargetIndicatorPrefab, zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2, Quaternion.identity, zombie.transform) as GameObject;
            }
            else
            {
                // Passing false discards the old local placement, and the world position is then
                // set explicitly.
                PositiveIndicatorInstance.transform.SetParent(zombie.transform, false);
                PositiveIndicatorInstance.transform.position = zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2;
                PositiveIndicatorInstance.SetActive(true);
            }
            PositiveIndicatorInstance.GetComponent<ChainReactionHat>().SetHat(true);
            if (NegativeIndicatorInstance != null && NegativeIndicatorInstance.activeInHierarchy)
            {
                CreateChain();
            }
        }
        if (!positive)
        {
            if (NegativeIndicatorInstance == null)
            {
                NegativeIndicatorInstance = Object.Instantiate(TargetIndicatorPrefab, zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2, Quaternion.identity, zombie.transform) as GameObject;
            }
            else
            {
                NegativeIndicatorInstance.transform.SetParent(zombie.transform, false);
                NegativeIndicatorInstance.transform.position = zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2;
                NegativeIndicatorInstance.SetActive(true);
            }
            NegativeIndicatorInstance.GetComponent<ChainReactionHat>().SetHat(false);
            if (PositiveIndicatorInstance != null && PositiveIndicatorInstance.activeInHierarchy)
            {
                CreateChain();
            }
        }
    }

    /// <summary>
    /// A vanished zombie that is still held as a mark explodes where it was and frees its slot.
    /// </summary>
    private void DamagableLogic_OnDamagableObjectDisappear(DamagableLogic sender)
    {
        if (sender.gameObject == TargetPositive)
        {
            explodeTarget(TargetPositive);
        }
        if (sender.gameObject == TargetNegative)
        {
            explodeTarget(TargetNegative);
        }
    }

    private void setIndicator(bool positive, bool value)
    {
        if (positive && PositiveIndicatorInstance != null)
        {
            PositiveIndicatorInstance.SetActive(value);
        }
        if (!positive && NegativeIndicatorInstance != null)
        {
            NegativeIndicatorInstance.SetActive(value);
        }
    }

    private void clearTargets()
    {
        TargetPositiveTrigger.SetActive(false);
        TargetNegativeTrigger.SetActive(false);
        TargetPositive = null;
        TargetNegative = null;
        HealthPositive = null;
        HealthNegative = null;
        RigidbodyPositive = null;
        RigidbodyNegative = null;

        setIndicator(true, false);
        setIndicator(false, false);
    }

    /// <summary>
    /// Piecewise-linear curve: at or below damageRange.x it returns multiplierRange.x, then
    /// interpolates toward y and z across the two bands, and holds z beyond them. With damageRange
    /// (2,5,10) and multiplierRange (1,1.5,2), a distance of 8 gives lerp(1.5, 2, 0.6) = 1.8.
    /// </summary>
    private float distanceToMultiplier(float distance)
    {
        if (distance <= damageRange.x)
        {
            return multiplierRange.x;
        }
        else if (distance > damageRange.x && distance <= damageRange.y)
        {
            float limit = damageRange.y - damageRange.x;
            return Mathf.Lerp(multiplierRange.x, multiplierRange.y, (distance - damageRange.x) / limit);
        }
        else if (distance > damageRange.y && distance <= damageRange.z)
        {
            float limit = damageRange.z - damageRange.y;
            return Mathf.Lerp(multiplierRange.y, multiplierRange.z, (distance - damageRange.y) / limit);
        }
        else
        {
            return multiplierRange.z;
        }
    }

    /// <summary>
    /// The chain object is created once and re-initialized with the current two hats each time.
    /// </summary>
    private void CreateChain()
    {
        if (chainInstance == null)
        {
            chainInstance = Object.Instantiate(chainPrefab);
        }
        chainInstance.SetActive(true);
        ChainReactionChain logic = chainInstance.GetComponent<ChainReactionChain>();
        logic.Initialize(PositiveIndicatorInstance, NegativeIndicatorInstance);
    }

    /// <summary>
    /// Runs before the ship takes damage. At Level 6 or more, each held mark removes
    /// calculatedL6DamageReductionPerMark of any positive damage; for example, two marks at Level 8
    /// turn 100 into 60, truncated to an int.
    /// </summary>
    void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        if (Level >= 6 && damageData.damage > 0)
        {
            int totalTargets = 0;
            if (TargetPositive != null)
                totalTargets++;

            if (TargetNegative != null)
                totalTargets++;

            damageData.damage = (int)(damageData.damage * (1 - totalTargets * calculatedL6DamageReductionPerMark));
        }
    }
}
