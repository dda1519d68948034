/*
 * Turns ball hits into a dance status effect that deals damage over time, with stats that grow
 * with Level. HitTarget is the entry point: a direct shot spreads the dance over every hit-layer
 * collider in a sphere through makeZoneDance, and any other hit dances only the struck target
 * through makeTargetDance. From Level 3 a target that was already dancing also takes electricity
 * damage, and from Level 5 a zone hit gives the owner timed crit bonuses scaled by how many
 * colliders it caught. A particle attachment on the ball turns on when a flipper touches this ball
 * and turns off after each hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_MusicalConductor : BallModifier
{
    #region Parameter
    
    [Header("Level 1-5")]
    public BattleEffectName additionalEffect;
    public float baseDOTdamage;
    public float dotDamagePerLevel;
    public float baseDanceDuration;
    public float danceDurationPerLevel;
    public float baseRadius;
    public float radiusPerLevel;
    public GameObject impactFXPrefab;
    public GameObject zombieAttachmentPrefab;
    public GameObject ballAttachmentPrefab;
    public AudioClip[] impactAudio;
    public AudioClip[] impactAudio2;
    
    [Header("Level 3-5")]
    public float baseDamageScalingToDancingZombie;
    public float damageScalingToDancingZombiePerLevel;
    
    [Header("Level 5")]
    public CharacterAttributeModifier critChanceModifierData;
    protected AttributeModifier attributeCritChanceModifierData;
    
    public CharacterAttributeModifier critDamageModifierData;
    protected AttributeModifier attributeCritDamageModifierData;

    public float critChanceMultiplier = 0.2f;
    public float critDamageMultiplier = 1f;
    
    public float critChanceBonusPerZombie;
    public float critDamageBonusPerZombie;
    public float bonusDuration;
    
    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    
    [Header("Level 10")]
    public float L10_RadiusMultiplier = 1.5f;
    public int L10_BonusStacks = 2;
    public float L10_MaxHpDamageToCCImmuneMultiplier = 0.05f;
    public float L10_PushForce = 1000f;

    /// <summary>
    /// Per-tick damage given to each new dance effect, read when the effect is created: the
    /// level-scaled base, times the owner's current ElementAttack, times the Level 6+ multiplier.
    /// Example: base 10, 2 per level, Level 6, ElementAttack 1.5 and default L6 fields give (10 +
    /// 2*5) * 1.5 * 2 = 60.
    /// </summary>
    protected float calculatedDotDamage
    {get{return (baseDOTdamage + dotDamagePerLevel * (Level-1))
                * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier;}}
    
    /// <summary>
    /// Both are recomputed only by the Level setter, so they stay at their default zero until Level
    /// is assigned.
    /// </summary>
    protected float calculatedDanceDuration;
    protected float calculatedRadius;
    protected int calculatedAdditionalZombieCount;
    
    /// <summary>
    /// Bonus electricity damage for hitting a target that is already dancing; zero below Level 3,
    /// and only the base value times ElementAttack at Level 3. Example: base 20, 5 per level, Level
    /// 5, ElementAttack 2 gives (20 + 10) * 2 = 60, which HitTarget truncates to int.
    /// </summary>
    protected float calculatedDamageScaling 
    {
        get 
        {
            if (Level >= 3)
            {
                return (baseDamageScalingToDancingZombie 
                        + damageScalingToDancingZombiePerLevel * (Level - 3))
                        * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
            }
            else
            {
                return 0f;
            }
        }
    }
    
    /// <summary>
    /// From Level 6, L6_BaseDamageMultiplier is added on top of 1, plus L6_damageMultiplierPerlevel
    /// for each level after 6; with the defaults Level 6 gives 2 and Level 8 gives 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            else
            {
                return 1f;
            }
        }
    }
    
    /// <summary>
    /// Builds a fresh modifier that uses the algorithm from the serialized crit-chance data and a
    /// value linear in the number of colliders caught; for example 0.02 per zombie and 5 hits give
    /// 0.1. getCritDamage below does the same for crit damage.
    /// </summary>
    protected AttributeModifier getCritChance(int hitAmount)
    {
        AttributeModifier playerCritChanceModifier = default(AttributeModifier);
        
        playerCritChanceModifier.algorithmType = critChanceModifierData.algorithm;
        playerCritChanceModifier.SetValue(critChanceBonusPerZombie * hitAmount);

        return playerCritChanceModifier;
    }
    
    protected AttributeModifier getCritDamage(int hitAmount)
    {
        AttributeModifier playerCritDamageModifier = default(AttributeModifier);
        
        playerCritDamageModifier.algorithmType = critDamageModifierData.algorithm;
        playerCritDamageModifier.SetValue(critDamageBonusPerZombie * hitAmount);

        return playerCritDamageModifier;
    }
    
    #endregion

    #region UnityEvent

    protected override void Awake()
    {
        base.Awake();
        
        // Fixed buffer for the non-allocating overlap in makeZoneDance; it caps one zone at 25
        // colliders, and any beyond that are left out.
        colliders = new Collider[25];
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // The flipper event is static, so it is subscribed here and removed in OnDisable, which
        // stops a disabled modifier from reacting to it.
        FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    #endregion

    #region Methods
    protected Collider[] colliders;

    public override int Level 
    {
        get => base.Level; 
        set 
        {
            base.Level = value;
            
            // Duration and radius grow linearly from their Level 1 bases, and from Level 10 the
            // radius is scaled again. Example: base radius 3, 0.5 per level, Level 10 gives (3 +
            // 4.5) * 1.5 = 11.25 with the default multiplier.
            calculatedDanceDuration = baseDanceDuration + danceDurationPerLevel * (value - 1);
            calculatedRadius = baseRadius + radiusPerLevel * (value - 1);

            if (value >= 10)
            {
                calculatedRadius *= L10_RadiusMultiplier;
            }
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        
        // Only hit-layer targets are affected; any other hit still reaches disableBallAttachment
        // at the end.
        if (target.HasLayer(this.hitLayer.value))
        {
            if (Level >= 3) //已經舞蹈的殭屍會再受到額外傷害
            {
                // Checked before this hit applies or stacks the dance, so a target that only
                // starts dancing on this hit gets no bonus from it.
                if (target.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.dance))
                {
                    // Damage and elementDamage carry the same truncated value, typed as
                    // electricity and sourced from the owner.
                    CalculatedDamageData damageData = new CalculatedDamageData();
                    damageData.damage = (int)calculatedDamageScaling;
                    damageData.elementDamage = damageData.damage;
                    damageData.elementType = ElementType.Electricity;
                    damageData.source = owner.MyGameObject;
                    
                    ExecuteEvents.Execute<IOnAppyDamage>(
                        target, 
                        null, 
                        (x, y) => x.OnApplyDamage(damageData, true)
                    );
                }
            }

            // On a direct shot the impact effect spawns at ground height, scaled to the dance
            // radius, and the struck target is caught by the same sphere overlap rather than
            // handled on its own.
            if (pinballGameLogic.IsDirectShoot)
            {
                var hitFX = BattleController.Instance.gameObjectPool.Spawn(
                        impactFXPrefab, new Vector3(target.transform.position.x, 0, target.transform.position.z)
                        , Quaternion.identity);
                hitFX.transform.localScale = Vector3.one * calculatedRadius;
                
                playAudio(impactAudio);
                playAudio(impactAudio2);

                makeZoneDance(target.transform.position);
            }
            else
            {
                makeTargetDance(target, true);
            }
        }
        
        // Runs after every hit, matching or not, so the ball's attachment stops emitting after any
        // contact until a flipper touches the ball again.
        disableBallAttachment();
    }

    /// <summary>
    /// Started on BattleController rather than on this component, so disabling the modifier does
    /// not cut it short. It adds both crit modifiers, counts down bonusDuration plus the dance
    /// duration in scaled frame time, then removes the modifiers it added.
    /// </summary>
    protected IEnumerator applyBonusAttributes(int hitAmount)
    {
        AttributeModifier critCAm = getCritChance(hitAmount);
        AttributeModifier critDAm = getCritDamage(hitAmount);
            
        owner.GetAttribute(CharacterAttributeName.CritChance).AddModifier(critCAm);
        owner.GetAttribute(CharacterAttributeName.CritDamage).AddModifier(critDAm);
        
        float timer = bonusDuration + calculatedDanceDuration;

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        
        owner.GetAttribute(CharacterAttributeName.CritChance).RemoveModifier(critCAm);
        owner.GetAttribute(CharacterAttributeName.CritDamage).RemoveModifier(critDAm);
    }

    public void makeZoneDance(Vector3 position)
    {
        // results is how many colliders were written into the buffer, so only that many entries
        // are read; older entries past that index from earlier calls are ignored.
        int results = Physics.OverlapSphereNonAlloc(
            position, 
            calculatedRadius, 
            colliders, 
            this.hitLayer
        );

        for (int i = 0; i < results; i++)
        {
            makeTargetDance(colliders[i].gameObject, true);
        }
        
        // The crit bonus needs Level 5 and at least one collider in range, and it grows with the
        // count caught; 4 zombies give four times the per-zombie bonus.
        if (Level >= 5 && results > 0)
        {
            BattleController.Instance.StartCoroutine(applyBonusAttributes(results));
        }
    }

    public void makeTargetDance(GameObject target, bool spawnFX)
    {
        // Nothing happens when no effect is configured or the target cannot receive effects.
        if (additionalEffect != BattleEffectName.none)
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                BattleEffect effect;

                IEffectable ieffectable = target.GetComponent<IEffectable>();
                
                // A target that is already dancing keeps its existing effect, whose parameters are
                // not rewritten here; it only gains stacks below.
                if (ieffectable.ContainsEffect(BattleEffectName.dance))
                {
                    effect = ieffectable.GetEffect(BattleEffectName.dance);
                }
                else
                {
                    // From Level 10 a target immune to the dance genre takes a share of its max HP
                    // as damage, for example 0.05 of 2000 is 100, set to zero for boss zombies;
                    // the code then still fetches and adds the dance effect.
                    if (Level >= 10)
                    {
                        IEffectImmune effectImmune = target.GetComponent<IEffectImmune>();
                        if (effectImmune.IsImmuneToEffect(BattleEffectGenre.dance))
                        {
                            //Apply damage
                            CalculatedDamageData maxHPDamage = new CalculatedDamageData(
                                (int) (L10_MaxHpDamageToCCImmuneMultiplier * target.GetComponent<IHealth>().MaxHP), 
                                Relation.none, false);
                            var zombie = target.GetComponent<ZombieLogic>();
                            if (zombie != null && zombie.isBoss)
                            {
                                maxHPDamage.damage = 0;
                            }
                            ExecuteEvents.Execute<IOnAppyDamage>(
                                target, 
                                null, 
                                (x, y) => x.OnApplyDamage(maxHPDamage, true)
                            );	
                        }
                    }
                    
                    // Taken from the shared pool; a null result means the target gets no effect,
                    // no stacks and no attachment.
                    effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);
                    
                    if (effect != null)
                    {
                        // A new effect is cast to BattleEffectDance and given the current
                        // duration, DOT damage and crit multipliers, and from Level 10 the
                        // push-back flag as well.
                        effect.param.initDegree = 1f;
                        effect.param.duration = calculatedDanceDuration;
                        
                        (effect as BattleEffectDance).canDealDOTDamage = true;
                        (effect as BattleEffectDance).baseDamage = calculatedDotDamage;
                        (effect as BattleEffectDance).critChanceMultiplier = critChanceMultiplier;
                        (effect as BattleEffectDance).critDamageMultiplier = critDamageMultiplier;
                        
                        if (Level >= 10)
                        {
                            (effect as BattleEffectDance).canPushBackZombie = true;
                        }
                        
                        ExecuteEvents.Execute<IEffectable>(
                            target,
                            null,
                            (x, y) => x.Add(effect)
                        );
                    }
                }
                
                // Runs for both reused and new effects: it can parent a particle effect to the
                // target with a lifetime equal to the dance duration, then adds L10_BonusStacks
                // (default 2) stacks at Level 10 or 1 stack below that.
                if (effect != null)
                {
                    if (spawnFX)
                    {
                        var FX = BattleController.Instance.gameObjectPool.Spawn(
                            zombieAttachmentPrefab, target.transform.position + Vector3.up, Quaternion.identity);
                        FX.transform.SetParent(target.transform);
                        FX.transform.localPosition = Vector3.up;
                        FX.transform.localScale = Vector3.one;
                        FX.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(calculatedDanceDuration);
                    }

                    if (Level >= 10)
                    {
                        (effect as BattleEffectDance).AddStack(L10_BonusStacks);
                    }
                    else
                    {
                        (effect as BattleEffectDance).AddStack(1);
                    }
                }
            }
        }
    }
    #endregion
    
    #region Ball attachment
    /// <summary>
    /// Stores a ground-level point and, through attract, repeatedly pushes dancing targets near it.
    /// </summary>
    protected class dancingZombieObject
    {
        public Vector3 position;

        public dancingZombieObject(Vector3 zonePosition)
        {
            position = new Vector3(zonePosition.x, 0f, zonePosition.z);
        }

        Collider[] colliders = new Collider[20];

        /// <summary>
        /// timerTick starts at duration, so the first sweep runs on the second frame, once timer
        /// has dropped below it, and then about once per second as timerTick falls by 1. Each sweep
        /// skips ZombieTroy and TombLogic colliders and gives every dancing target that has a
        /// Rigidbody an impulse pointing from position toward the target, away from the point.
        /// </summary>
        public IEnumerator attract(float duration, float radius, LayerMask damagableLayer, float forceStrength)
        {
            float timer = duration;
            float timerTick = duration;
            
            while (timer > 0f)
            {
                if (timer < timerTick)
                {
                    var hitNum = Physics.OverlapSphereNonAlloc(position, radius, colliders, damagableLayer);

                    for (int i = 0; i < hitNum; i++)
                    {
                        var hit = colliders[i];
                        
                        if (hit.GetComponent<ZombieTroy>() != null || hit.GetComponent<TombLogic>() != null)
                        {
                            continue;
                        }
                        
                        if (hit.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.dance))
                        {
                            Vector3 direction = hit.transform.position - position;
                            direction.Normalize();

                            Rigidbody rigidbody = hit.GetComponent<Rigidbody>();
                            if (rigidbody != null)
                            {
                                rigidbody.AddForce(direction * forceStrength, ForceMode.Impulse);
                            }
                        }
                    }

                    timerTick -= 1f;
                }
                
                timer -= Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Created on first use and reused; em is the particle system's emission module, and setting
    /// its rates changes the live system.
    /// </summary>
    private GameObject ballAttachmentInstance = null;
    private ParticleSystem.EmissionModule em;
    

    //performed in flipper physicalLogic
    public void createBallAttachment()
    {
        // Instantiates only once, but every call parents the attachment to the ball at its origin
        // with unit scale.
        if (ballAttachmentInstance == null)
        {
            ballAttachmentInstance = GameObject.Instantiate(ballAttachmentPrefab);
            em = ballAttachmentInstance.GetComponent<ParticleSystem>().emission;
        }
        
        ballAttachmentInstance.transform.SetParent(this.pinballGameLogic.transform);
        ballAttachmentInstance.transform.localPosition = Vector3.zero;
        ballAttachmentInstance.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Both toggles create the attachment first if needed, so em is bound before its rates are set;
    /// enabling emits over time and distance, and disabling sets both rates to zero.
    /// </summary>
    public void enableBallAttachment()
    {
        if (ballAttachmentInstance == null)
        {
            createBallAttachment();
        }
        
        em.rateOverTime = 2f;
        em.rateOverDistance = 0.5f;
    }
    
    public void disableBallAttachment()
    {
        if (ballAttachmentInstance == null)
        {
            createBallAttachment();
        }
        
        em.rateOverTime = 0f;
        em.rateOverDistance = 0f;
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(
        FlipperPhysicalLogic sender,
        PinballPhysicalLogic ball,
        ShipItemSlot slot
    )
    {
        // The event fires for any ball, so only a touch on the ball this modifier belongs to turns
        // the attachment on.
        if (ball != null)
        {
            if (ball.gameObject == this.pinballGameLogic.gameObject)
            {
                enableBallAttachment();
            }
        }
    }

    #endregion
}
