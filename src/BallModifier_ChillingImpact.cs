/*
 * When a qualifying hit lands, a pooled cone-shaped chill impact is spawned at the ball. From
 * level 5 a ground radius impact is added as well, and from level 10 that radius impact becomes a
 * longer-lived one that also ticks damage. The Level setter caches the angle, range and chill
 * duration, while damage is computed on demand from the owner's ElementAttack. A particle
 * attachment on the ball is switched on when a flipper touches this ball and switched off at the
 * end of every HitTarget call. A tint color mod sits on the ball while the modifier is enabled,
 * and Update caches the velocity used for aiming in ballDirection mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_ChillingImpact : BallModifier
{
#pragma warning disable 649
    [Header("Level 1-5")]
    public chillingImpactRotationType rotationType;
    public GameObject ballAttachmentFX;

    public GameObject chillingImpactPrefab;
    public float baseAngle;
    public float anglePerLevel;
    public float baseRange;
    public float rangePerLevel;
    public float baseChillFreezeDur;
    public float chillFreezeDurPerLevel;
    public float chillParam = 0.7f;
    public bool freezeIfChilled;

    public AudioClip[] audio_impact;

    [Header("Level 3-5")]
    public float baseDamageScale;
    public float damageScalePerLevel;

    [Header("Level 5")]
    public GameObject chillingImpactRadiusPrefab;
    public float impactRadius;

    /// <summary>
    /// Counts hits on hitLayer targets since the last impact, and is reset to 0 whenever an impact
    /// spawns.
    /// </summary>
    private int L6_CurrentHits;
    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    public int L6_TriggerOverrideCount = 5;

    [Header("Level 10")]
    public GameObject L10_chillingImpactRadiusPersistentPrefab;
    public float L10_persistentDuration = 5f;
    public float L10_persistentTicksPerSecond = 5f;
    public float L10_persistentDamageMultiplier = 0.05f;
#pragma warning restore 649

    private GameObject ballAttachmentInstance;
    private ParticleSystem.EmissionModule em;

    private EffectableObjectColorMod colorMod;
    private Color iceBallTintColor = new Color(40f / 255f, 186f / 255f, 219f / 255f);

    private Vector3 fx_frozen_initScale;
    private Vector3 rigidbodyVelocity;

    private DamagableOnTouch_Angle dot_aInstance;

    protected float calculatedDamage
    {
        get
        {
            // Below level 3 this is 0. For example, at level 4 with baseDamageScale 1,
            // damageScalePerLevel 0.5 and ElementAttack 100, the result is (1 + 0.5) * 100 * 1 =
            // 150.
            return (Level < 3) ? 0f : (baseDamageScale + damageScalePerLevel * (Level - 3)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier;
        }
    }

    protected float calculatedL6DamageMultiplier
    {
        get
        {
            // Below level 6 this is 1. At level 6 it is 1 + L6_BaseDamageMultiplier, which is 2
            // with the defaults, and with the defaults level 7 gives 1 + 1 + 1 = 3.
            return (Level < 6) ? 1f : 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
        }
    }

    protected float calculatedAngle;
    protected float calculatedRange;
    protected float calculatedChillFreezeDur;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;

            // Angle and range grow only from level 2 to level 5, because the clamp is 0..4. For
            // example, baseAngle 30 and anglePerLevel 10 give 70 at level 5 and also at level 8.
            // Chill duration is not clamped, so it keeps growing with every level.
            calculatedAngle = baseAngle + anglePerLevel * Mathf.Clamp(value - 1, 0, 4);
            calculatedRange = baseRange + rangePerLevel * Mathf.Clamp(value - 1, 0, 4);
            calculatedChillFreezeDur = baseChillFreezeDur + chillFreezeDurPerLevel * (value - 1);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Built once in Awake so that OnEnable pushes this same instance, and OnDisable removes it
        // by its name.
        colorMod = new EffectableObjectColorMod("BallModFreeze", false, Color.white, true, iceBallTintColor);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The event is static and fires for any flipper and any ball, so it must be unsubscribed
        // in OnDisable. There, a new delegate for the same target and method compares equal and
        // removes this subscription.
        FlipperPhysicalLogic.OnFlipperTouchBall += new FlipperPhysicalLogic.FlipperPhysicEventWithBall(this.FlipperPhysicalLogic_OnFlipperTouchBall);

        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) =>
        {
            x.PushColorChange(colorMod);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        FlipperPhysicalLogic.OnFlipperTouchBall -= new FlipperPhysicalLogic.FlipperPhysicEventWithBall(this.FlipperPhysicalLogic_OnFlipperTouchBall);

        if (pinballGameLogic != null)
        {
            ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) =>
            {
                x.RemoveColorChange(colorMod.name);
            });
        }
    }

    protected override void Update()
    {
        base.Update();
        if (rotationType == chillingImpactRotationType.ballDirection)
        {
            // Velocity is sampled only in ballDirection mode. SpawnChillingImpact aims with the
            // value cached on the latest Update.
            rigidbodyVelocity = MyBallPhysic.MyRigidBody.velocity;
        }
    }

    public void createBallAttachment()
    {
        // create fx_ballAttachment
        if (ballAttachmentInstance == null)
        {
            // Created once and then reused. em is Unity's handle to the emission module, so
            // setting its rate changes the live particle system.
            ballAttachmentInstance = Instantiate(ballAttachmentFX);
            em = ballAttachmentInstance.GetComponent<ParticleSystem>().emission;
        }

        // Re-parented under the ball with zero local position and unit scale on each call, so the
        // effect follows the ball.
        ballAttachmentInstance.transform.SetParent(pinballGameLogic.transform);
        ballAttachmentInstance.transform.localPosition = Vector3.zero;
        ballAttachmentInstance.transform.localScale = Vector3.one;
    }

    public void enableBallAttachment()
    {
        if (ballAttachmentInstance == null)
        {
            createBallAttachment();
        }

        // Setting the rate to 0 in disableBallAttachment stops new particles without removing
        // existing ones.
        em.rateOverTime = 11f;
    }

    public void disableBallAttachment()
    {
        if (ballAttachmentInstance == null)
        {
            createBallAttachment();
        }

        em.rateOverTime = 0f;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        if (target.HasLayer(hitLayer.value))
        {
            // Only hitLayer targets count, but the count also rises on direct shots, which then
            // reset it.
            L6_CurrentHits++;

            // A direct shot always triggers an impact. Otherwise the impact fires when the count
            // exceeds the threshold; with the default of 5, that is the sixth counted hit.
            if (pinballGameLogic.IsDirectShoot || (L6_CurrentHits > L6_TriggerOverrideCount))
            {
                L6_CurrentHits = 0;

                SpawnChillingImpact(target.transform.position);
                playAudio(audio_impact);

                // dot_aInstance was just assigned by setChillingImpactValues during
                // SpawnChillingImpact, so it is the cone spawned for this hit, and it is applied
                // directly to the hit target.
                if (dot_aInstance != null)
                {
                    dot_aInstance.applyToTarget(target);
                }
            }
        }

        disableBallAttachment();
    }

    private void setChillingImpactValues(GameObject impact)
    {
        SphereCollider col = impact.GetComponent<SphereCollider>();
        col.radius = calculatedRange;

        DamagableOnTouch_Angle dot = impact.GetComponent<DamagableOnTouch_Angle>();
        dot_aInstance = dot;

        ParticleSystem.ShapeModule shape = impact.GetComponent<ParticleSystem>().shape;
        // The particle shape angle is set to half the cone, while the damage component's angle is
        // calculatedAngle + 30.
        shape.angle = calculatedAngle / 2f;
        shape.length = calculatedRange - 1f;

        dot.damagableLayerWhenTouching = hitLayer;
        dot.angle = calculatedAngle + 30f;
        dot.spawnHitFX = true;
        dot.additionalEffect = BattleEffectName.chill;
        dot.effectParam.duration = calculatedChillFreezeDur;
        dot.effectParam.initDegree = chillParam;
        dot.freezeIfChilled = freezeIfChilled;
        // Damage is truncated to an int and passed as both values, so each touch deals a fixed
        // amount.
        dot.SetDamage((int)calculatedDamage, (int)calculatedDamage, 0);
        dot.SetOwner(owner);
    }

    private void setImpactRadiusValues(GameObject impact)
    {
        SphereCollider col = impact.GetComponent<SphereCollider>();
        col.radius = impactRadius;

        DamagableOnTouch_Ext dot = impact.GetComponent<DamagableOnTouch_Ext>();

        dot.spawnHitFX = true;
        dot.damagableLayerWhenTouching = hitLayer;
        dot.additionalEffect = BattleEffectName.chill;
        dot.effectParam.duration = calculatedChillFreezeDur;
        dot.effectParam.initDegree = chillParam;
        dot.freezeIfChilled = freezeIfChilled;
        dot.SetDamage((int)calculatedDamage, (int)calculatedDamage, 0);
        dot.SetOwner(owner);
    }

    private void setImpactPersistentValues(GameObject impact)
    {
        setImpactRadiusValues(impact);
        // The first DamagableOnTouch_Ext is set up as a normal radius impact, and the object is
        // then destroyed after L10_persistentDuration.
        impact.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(L10_persistentDuration);

        DamagableOnTouch_Ext[] dots = impact.GetComponents<DamagableOnTouch_Ext>();

        if (dots.Length >= 2)
        {
            DamagableOnTouch_Ext dot = dots[1];
            dot.spawnHitFX = true;
            dot.damagableLayerWhenTouching = hitLayer;
            dot.additionalEffect = BattleEffectName.chill;
            dot.effectParam.duration = calculatedChillFreezeDur;
            // The chill degree and the tick damage are both scaled by
            // L10_persistentDamageMultiplier. For example, calculatedDamage 300 * 0.05 = 15 per
            // tick, at 5 ticks per second with the defaults.
            dot.effectParam.initDegree = chillParam * L10_persistentDamageMultiplier;
            dot.freezeIfChilled = false;

            dot.dealsDamageOnTick = true;
            dot.ticksPerSecond = L10_persistentTicksPerSecond;

            dot.SetDamage((int)(calculatedDamage * L10_persistentDamageMultiplier), (int)(calculatedDamage * L10_persistentDamageMultiplier), 0);
            dot.SetOwner(owner);
        }
    }

    private void SpawnChillingImpact(Vector3 targetPosition)
    {
        // need to rotate chilling impact towards target
        Vector3 direction = new Vector3(targetPosition.x, 0, targetPosition.z) - new Vector3(transform.position.x, 0, transform.position.z);
        Quaternion rotation;

        if (rotationType == chillingImpactRotationType.ballToZombie)
        {
            rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
        else
        {
            // The cached velocity is not flattened, so its vertical part also tilts the cone.
            rotation = Quaternion.LookRotation(rigidbodyVelocity, Vector3.up);
        }

        GameObject impact = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(chillingImpactPrefab, transform.position, rotation);
        setChillingImpactValues(impact);

        // The cone is spawned at every level. Levels 5 to 9 add the radius prefab, and level 10
        // and above add the persistent prefab instead, placed just above ground at the ball's x
        // and z.
        if (Level >= 5)
        {
            if (Level >= 10)
            {
                impact = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(L10_chillingImpactRadiusPersistentPrefab, new Vector3(transform.position.x, 0.01f, transform.position.z));
                setImpactPersistentValues(impact);
            }
            else
            {
                impact = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(chillingImpactRadiusPrefab, new Vector3(transform.position.x, 0.01f, transform.position.z));
                setImpactRadiusValues(impact);
            }
        }
    }

    public enum chillingImpactRotationType
    {
        /// <summary>
        /// ballDirection aims along the cached ball velocity, and ballToZombie aims from the ball
        /// toward the hit target.
        /// </summary>
        ballDirection = 0,
        ballToZombie,
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        // The static event fires for every ball, so only touches on this modifier's own ball
        // enable the attachment.
        if (ball != null && ball.gameObject == pinballGameLogic.gameObject)
        {
            enableBallAttachment();
        }
    }
}
