/*
 * Deals damage, effects, forces and optional repeated tick damage to each object the zone touches.
 * TouchTarget handles one hit. Zombie-tagged targets get element-adjusted damage from
 * DamageCalculator.PropCalculate. All other targets get calculatedDamageData as it is. The hit
 * then runs FX, hit stun, a pooled battle effect, the attribute modifier, physics force and
 * knockdown, each behind its own flag. In tick mode, touched targets go into objectsInTrigger, and
 * the tickTargets coroutine calls TouchTarget on them every interval until the list is empty.
 * OnTriggerExit and OnDisable drop targets through TargetLeaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTouch_Ext : DamagableOnTouch
{
    [Header("Effect")]
    public ElementType elementType; //원소 타입.
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public bool ignoreSuicideBombs;
    public AudioClip[] audio_hitAudio;

    [Header("Hit Stun")]
    public bool appliesHitStun;
    public float hitStunDuration;
    public float hpRequirement;
    public bool hitStunHasHPRequirement;

    [Header("Tick Damage")]
    public bool dealsDamageOnTick = false;
    public float ticksPerSecond;

    [Header("Modifier")]
    public bool appliesModifier;
    public CharacterAttributeModifier attributeModifierData;
    protected AttributeModifier attributeModifier;

    [Header("FX")]
    public bool spawnHitFX;
    public GameObject hitFX;
    public Vector3 spawnOffset;
    public Vector3 spawnRotation;

    [Header("Force")]
    public bool appliesForce;
    public bool appliesExplosionForce;
    public bool knocksZombieDown;
    public float forceStrength = 5000f;
    public float knockdownDuration;
    public float upwardsExplosionForceMultiplier = 2;
    public float explosionRadius = 1;

    /// <summary>
    /// Targets under tick damage. It is filled only when dealsDamageOnTick is set and is emptied by
    /// TargetLeaves, removeDeadTargets, clearTargets and OnDisable.
    /// </summary>
    protected List<GameObject> objectsInTrigger = new List<GameObject>();
    private float internalTickTimer;
    /// <summary>
    /// Set while tickTargets runs, so that a second touch does not start a parallel coroutine.
    /// tickTargets clears it once the list empties.
    /// </summary>
    private bool internalTimerActive;

    public void clearTargets()
    {
        objectsInTrigger.Clear();
    }

    /// <summary>
    /// Disabling makes every tracked target leave and marks the tick coroutine as stopped, since Unity
    /// halts coroutines on disable; otherwise the flag would stay set and a re-enabled zone would
    /// never tick again.
    /// </summary>
    void OnDisable()
    {
        foreach (GameObject target in objectsInTrigger.ToArray())
            if (target != null)
                TargetLeaves(target);
        objectsInTrigger.Clear();
        internalTimerActive = false;
    }

    protected override void TouchTarget(GameObject target)
    {
        if (target == null)
            return;

        if (ignoreSuicideBombs && target.GetComponent<SuicideBomberMove>() != null)
            return; //자폭병한테는 대미지 안들어가게.

        if (audio_hitAudio != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hitAudio, false);
        }

        if (target.CompareTag(GlobalSettings.tag_zombie))
        {
            // 원소타입을 곱하는 계산을 거침.
            Character defender = null;
            var entity = target.GetComponent<IAttributeContainerReference<Character>>();
            if (entity != null)
            {
                defender = entity.GetClassInstance();
            }

            // The zombie path starts from defaultDamage and the defender's attributes rather than
            // the precomputed amount. If the target has no attribute container, defender stays
            // null.
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(DamageCalculator.PropCalculate(elementType, defaultDamage, defender, calculatedDamageData.source), true));
        }
        else //원본대로 대미지 처리.
        {
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(calculatedDamageData, true));
        }

        var targetHealth = target.GetComponent<IHealth>();

        if (spawnHitFX)
        {
            // FX is skipped for targets without IHealth or already dead. In those cases the same
            // log line as for a missing prefab is printed when logging allows.
            if (hitFX != null && targetHealth != null && !targetHealth.IsDead)
                spawnFX(target);
            else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("{0} [Damagable On Touch] tried to spawn a null Prefab object for its hitFX, make sure you set it. or set spawnHitFX to false.", gameObject.name);
        }

        if (appliesHitStun && targetHealth != null)
        {
            if (hitStunHasHPRequirement)
            {
                // The values are cast to float so the ratio is not integer division. For example,
                // 20 of 100 HP gives 0.2, which stuns when hpRequirement is 0.3.
                if ((float)targetHealth.CurrentHP / (float)targetHealth.MaxHP <= hpRequirement)
                    ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(hitStunDuration, HitDegree.mid, HitAnimWay.normal));
            }
            else
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(hitStunDuration, HitDegree.mid, HitAnimWay.normal));
            }
        }

        if (additionalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            var effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);

            if (freezeIfChilled && effect != null)
            {
                ((BattleEffectChill)effect).currentFrozenEffectDurationMultiplier = 1f;
                ((BattleEffectChill)effect).canUpgradeToFreeze = true;
            }

            if (effect != null)
            {
                effect.param = effectParam;
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect, false));
            }
        }

        if (dealsDamageOnTick)
        {
            // This Contains check also keeps the list unchanged when tickTargets calls TouchTarget
            // from inside its foreach over this list. An Add there would break the enumeration.
            if (!objectsInTrigger.Contains(target))
                objectsInTrigger.Add(target);

            if (!internalTimerActive)
                StartCoroutine(tickTargets());
        }

        // Each touch and each tick adds the modifier again; AddModifier skips it while it is on,
        // so TargetLeaves removes it with one exit.
        if (appliesModifier)
        {
            ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
            if (zombieLogic != null)
                applyModifier(zombieLogic.ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
        }

        if (appliesForce)
        {
            Rigidbody body = target.GetComponent<Rigidbody>();

            if (body != null)
            {
                // Props never take the explosion path, even with appliesExplosionForce set. They
                // get the directional push below.
                if (appliesExplosionForce == true && target.GetComponent<ZombiePropLogic>() == null)
                {
                    float upMultiplier = upwardsExplosionForceMultiplier;

                    // A body already moving upward gets no extra upward lift from the explosion.
                    if (body.velocity.y > 0f)
                        upMultiplier = 0;

                    // If the hit can finish the target (CurrentHP at or below damage), it is blown
                    // into the air without the landing callback. Otherwise OnFallOnGround is
                    // passed.
                    if (targetHealth != null && targetHealth.CurrentHP <= damage)
                    {
                        ExecuteEvents.Execute<IFaintable>(target.gameObject, null, (x, y) => x.BlowIntoAir(knockdownDuration, true));
                        body.AddExplosionForce(forceStrength, this.transform.position, explosionRadius, upMultiplier, ForceMode.Impulse);
                    }
                    else
                    {
                        ExecuteEvents.Execute<IFaintable>(target.gameObject, null, (x, y) => x.BlowIntoAir(knockdownDuration, true, OnFallOnGround));
                        body.AddExplosionForce(forceStrength, this.transform.position, explosionRadius, upMultiplier, ForceMode.Impulse);
                    }
                }
                else
                {
                    //방향 계산.
                    Vector3 forceDir;
                    forceDir = target.transform.position - transform.position;
                    // The push points from the zone's centre toward the target. If both positions
                    // coincide, Unity's Normalize yields a zero vector and no force is applied.
                    forceDir.Normalize();
                    body.AddForce(forceDir * forceStrength, ForceMode.Impulse);

                }


            }

        }

        if (knocksZombieDown)
        {
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random));
        }
    }

    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {

    }

    protected virtual void spawnFX(GameObject target)
    {
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, target.transform.position + spawnOffset, Quaternion.Euler(spawnRotation));
    }

    /// <summary>
    /// Does nothing unless tick mode is on. In that case it removes the modifier and stops tracking
    /// the target.
    /// </summary>
    protected virtual void TargetLeaves(GameObject target)
    {
        if (dealsDamageOnTick)
        {
            if (appliesModifier)
            {
                ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
                if (zombieLogic != null)
                    removeModifier(zombieLogic.ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
            }

            objectsInTrigger.Remove(target);
        }
    }

    IEnumerator tickTargets()
    {
        internalTimerActive = true;

        float tickMax;
        // For example, 4 ticks per second gives an interval of 0.25 s. With zero, the huge
        // interval means no tick effectively fires while targets remain.
        if (ticksPerSecond != 0)
            tickMax = 1 / ticksPerSecond;
        else
            tickMax = 9999999999;

        // The countdown starts full, so the first repeat comes one interval after the touch that
        // started it.
        float tickTimer = tickMax;

        while (objectsInTrigger.Count > 0)
        {
            if (tickTimer < 0)
            {
                tickTimer = tickMax;

                foreach (GameObject target in objectsInTrigger)
                {
                    TouchTarget(target);
                }
                // Dead or destroyed targets are pruned only after the loop, because removing
                // during the foreach would break it.
                removeDeadTargets();
            }

            tickTimer -= Time.deltaTime;

            yield return null;
        }

        // Clearing the flag lets the next touch start a fresh coroutine.
        internalTimerActive = false;
    }

    void applyModifier(CustomAttribute cAttribute)
    {
        // Refreshes attributeModifier from the data asset before adding it to the attribute chosen
        // by attributeName.
        attributeModifier = attributeModifierData.Mod;
        cAttribute.AddModifier(attributeModifier);
    }

    void removeModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.RemoveModifier(attributeModifier);
    }

    void removeDeadTargets()
    {
        // The == null test also catches destroyed Unity objects still held in the list.
        objectsInTrigger.RemoveAll(target => target == null || (target.GetComponent<IHealth>() != null && target.GetComponent<IHealth>().IsDead == true));
    }

    private void OnTriggerExit(Collider other)
    {

        // Colliders outside damagableLayerWhenTouching are ignored on exit as well.
        if (other.gameObject.HasLayer(damagableLayerWhenTouching.value))
        {
            TargetLeaves(other.gameObject);
        }
    }


}
