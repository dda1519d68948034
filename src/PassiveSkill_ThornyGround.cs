/*
 * Raises a field of thorns near the ship that damages and slows enemies on touch. From level 3 the
 * thorns also poison, from level 5 they deal tick damage, and from level 6 damage and tick rate
 * grow further. From level 10, direct ball shots spawn short-lived small thorns under their
 * targets. The Level setter caches slow and poison values, and setThornDamage copies all settings
 * onto a DamagableOnTouch_Ext. The coroutine runs on enable once the battle is past initializing,
 * and again at every stage start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
public class PassiveSkill_ThornyGround : PassiveSkill
{
    [Header("Level 1-5")]
    public LayerMask hitLayer;
    public GameObject thornPrefab;
    public Vector3 thornCreationOffset;
    public Vector3 thornUndergroundLocation;
    public float thornAppearDuration;
    public float baseDamageScalingOnTriggered;
    public float damageScalingOnTriggeredPerLevel;
    public float baseZombieSpeedReduction;
    public float zombieSpeedReductionPerLevel;
    [Header("Level 3-5")]
    public float basePoisonDuration;
    public float poisonDurationPerLevel;
    [Header("Level 5")]
    public float triggerOverTimeInterval;
    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    public float L6_BaseActivationRateMultiplier = 1.4f;
    public float L6_ActivationRateMultiplierPerLevel = 0.4f;
    [Header("Level 10")]
    public GameObject L10_SmallThorn;
    public float L10_ThornDuration;

    /// <summary>
    /// Cached by the Level setter, so these stay current only when the level is assigned through
    /// the property.
    /// </summary>
    protected float calculatedPoisonDuration = 0;
    protected float calculatedZombieSpeedReduction = 0;
    /// <summary>
    /// The single large thorn; it is reused across stages and destroyed in OnDisable.
    /// </summary>
    protected GameObject thornInstance;
    protected DamagableOnTouch_Ext thornInstance_dote;

    /// <summary>
    /// Scales with the owner's current Attack, for example base 1, 0.5 per level, level 3 and
    /// Attack 10 give (1 + 1) × 10 = 20.
    /// </summary>
    protected float calculatedDamageScale => (baseDamageScalingOnTriggered + damageScalingOnTriggeredPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue;
    protected float calculatedActivationRateMultiplier
    {
        get
        {
            // For example level 8 gives 1.4 + 0.4 × 2 = 2.2 times the tick rate; below level 6 the
            // rate is unchanged.
            if (Level >= 6)
                return L6_BaseActivationRateMultiplier + L6_ActivationRateMultiplierPerLevel * (Level - 6);
            else
                return 1; 

        }
    }
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            // The leading 1 makes level 6 double damage with the defaults, and level 8 gives 1 + 1
            // + 2 = 4.
            if (Level >= 6)
                return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            else
                return 1;
        }
    }
    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            // The level is clamped to 5 here, so slow stops growing after level 5; for example
            // level 7 uses base + perLevel × 4.
            calculatedZombieSpeedReduction = baseZombieSpeedReduction + zombieSpeedReductionPerLevel * (Mathf.Clamp(value, 0, 5) - 1);
            // Poison duration grows from level 3, for example level 5 gives basePoisonDuration + 2
            // × poisonDurationPerLevel; below 3 it is 0, which disables poison.
            if (Level >= 3)
                calculatedPoisonDuration = basePoisonDuration + poisonDurationPerLevel * (value - 3);
            else
                calculatedPoisonDuration = 0;
        }
    }

    void OnEnable()
    {
        BattleController.OnStageStart += BattleController_OnStageStart;
        BattleController.Instance.MainBall.delegateOnBallHitObject += OnBallHitObject;
        // While the battle is still initializing, the thorns wait for OnStageStart instead.
        if (BattleController.Instance.CurrentBattleState != BattleController.State.initializing)
        {
            StartCoroutine(createThorns());
        }

    }
    void OnDisable()
    {
        BattleController.OnStageStart -= BattleController_OnStageStart;
        BattleController.Instance.MainBall.delegateOnBallHitObject -= OnBallHitObject;
        // Only the large thorn is destroyed; small thorns come from the pool and expire on their
        // own timers.
        if (thornInstance != null)
            Destroy(thornInstance);
    }

    public void createSmallThorn(Vector3 pos)
    {
        GameObject thorn = BattleController.Instance.gameObjectPool.Spawn(L10_SmallThorn, pos);
        if (thorn != null)
        {
            DamagableOnTouch_Ext thornInstanceDote = thorn.GetComponent<DamagableOnTouch_Ext>();
            ParticleSystemAutoDestroy psad = thorn.GetComponent<ParticleSystemAutoDestroy>();
            // The small thorn's lifetime is set to L10_ThornDuration before it receives the same
            // damage settings as the large thorn.
            psad.SetDestroyTime(L10_ThornDuration);
            setThornDamage(thornInstanceDote);
        }
    }
    public IEnumerator createThorns()
    {

        // Damage depends on owner's Attack, so the coroutine waits until an owner is assigned.
        yield return new WaitWhile(() => owner == null);

        // The thorn is created underground only once and reused on later stage starts, which
        // replay the rise.
        if(thornInstance == null)
        {
            thornInstance = Instantiate(thornPrefab, BattleController.Instance.Ship.transform.position + thornCreationOffset + thornUndergroundLocation, Quaternion.identity);
            thornInstance_dote = thornInstance.GetComponent<DamagableOnTouch_Ext>();
           
            setThornDamage(thornInstance_dote);
        }

        float appearTimer = 0;
        while (appearTimer < thornAppearDuration)
        {
            // Unscaled time keeps the rise moving at the same speed while the game's time scale is
            // slowed or paused; a duration of 0 or less skips the animation.
            appearTimer += Time.unscaledDeltaTime;
            // Moves from the underground point toward the surface point, for example halfway at
            // 0.5 s of a 1 s duration, following the ship if it moves.
            thornInstance.transform.position = Vector3.Slerp(BattleController.Instance.Ship.transform.position + thornCreationOffset + thornUndergroundLocation, BattleController.Instance.Ship.transform.position + thornCreationOffset, appearTimer / thornAppearDuration);
            yield return null;
        }
        // Damage is applied again after the rise so level or attack changes made during it take
        // effect, and the position snaps to the exact end point.
        setThornDamage(thornInstance_dote);
        thornInstance.transform.position = BattleController.Instance.Ship.transform.position + thornCreationOffset;
    }

    public void setThornDamage(DamagableOnTouch_Ext dote)
    {
        if (dote == null)
            return;
        dote.damagableLayerWhenTouching = hitLayer;
        // Minimum and maximum damage are both the truncated product, for example 12.7 × 2 = 25.4
        // becomes 25.
        dote.SetDamage((int)(calculatedDamageScale * calculatedL6DamageMultiplier), (int)(calculatedDamageScale * calculatedL6DamageMultiplier), 0);
        dote.damageMode = DamagableOnTouch.DamageMode.fix;
        dote.additionalEffect = BattleEffectName.none;
        dote.ignoreSuicideBombs = true;

        dote.appliesModifier = true;
        dote.attributeModifierData.algorithm = AttributeModifierAlgorithmType.LinearMultiplication;
        // The speed multiplier is 1 minus the reduction, for example a reduction of 0.3 leaves
        // enemies at 0.7 of their speed.
        dote.attributeModifierData.attributeModValue = 1f - calculatedZombieSpeedReduction;
        dote.attributeModifierData.attributeName = CharacterAttributeName.MovementSpeed;
        // The slow lasts one tick interval.
        dote.attributeModifierData.modDuration = triggerOverTimeInterval;
        // At level 3 and above, poison replaces the empty additional effect set above.
        if (Level >= 3)
        {
            dote.additionalEffect = BattleEffectName.poisoned;
            dote.effectParam.duration = calculatedPoisonDuration;
            dote.effectParam.initDegree = 1; 
        }
        if (Level >= 5)
        {
            dote.dealsDamageOnTick = true;
            // An interval of 0 is replaced by a very large value so the division yields a
            // near-zero rate instead of infinity; the field itself is changed, which also affects
            // modDuration on later calls.
            if (triggerOverTimeInterval == 0)
                triggerOverTimeInterval = 9.999999E+06f;
            // For example an interval of 2 at level 8 gives 0.5 × 2.2 = 1.1 ticks per second.
            dote.ticksPerSecond = 1 / triggerOverTimeInterval * calculatedActivationRateMultiplier;
        }


    }

    void BattleController_OnStageStart(int stageId)
    {
        StartCoroutine(createThorns());
    }

    /// <summary>
    /// Small thorns are placed at the target's x and z, at height 0.
    /// </summary>
    void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        if(isDirectShoot && Level >= 10)
            createSmallThorn(new Vector3 (target.transform.position.x, 0, target.transform.position.z));
    }
}
