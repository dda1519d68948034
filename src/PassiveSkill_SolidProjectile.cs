/*
 * Turns a cannon shot into an area strike. A cannon activation arms the skill and starts a
 * coroutine that keeps a visual instance on the main ball each frame. The first ballista hit on a
 * zombie or ground landing after that uses up the arming. The impact spawns a ground effect sized
 * to calculatedRadius. It then chills or freezes each enemy in range and deals Water damage,
 * scaled by element attack, to enemies that are already chilled, frozen or, from level 5, burning.
 * Duration and radius are only calculated in the Level setter.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;


public class PassiveSkill_SolidProjectile : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseChillFreezeDuration;
    public float chillFreezePerLevel;
    public float baseRadius;
    public float radiusPerLevel;
    public BattleEffectName effectName;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public LayerMask hitLayer;

    [Header("Level 3-5")]
    public float baseDamageToChillFrozen;
    public float damageToChillFrozenPerLevel;

    [Header("Level 5")]
    public float bonusDamageToBurning;
    public bool removesBurningBattleEffect;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;

    [Header("Level 10")]
    public float L10_AdditionalBonusToFrozenMultiplier = 1f;

    [Header("FX and Damage")]
    public GameObject solidProjectileFXPrefab;
    public GameObject onImpactFxPrefab;

    /// <summary>
    /// Zero below level 3; level 4 gives (base + one per-level step) times element attack times the
    /// L6 multiplier.
    /// </summary>
    protected float calculatedDamageToChillFrozen { get { return Level < 3 ? 0 : (baseDamageToChillFrozen + damageToChillFrozenPerLevel * (Level - 3)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier; } }
    /// <summary>
    /// With defaults, level 6 gives 1 + 1 + 0 = 2 and level 8 gives 1 + 1 + 2 = 4; below level 6 it
    /// is 1.
    /// </summary>
    protected float calculatedL6DamageMultiplier { get { return Level < 6 ? 1f : 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6); } }

    protected GameObject solidProjectileInstance;
    protected float calculatedChillFreezeDuration;
    protected float calculatedRadius;

    bool ballistaImpact;
    bool coroutineRunning;

    bool canCreateImpact;

    Collider[] colliderInRange;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;

            // Duration grows at every level, but the radius stops at level 5, so level 8 gives
            // baseRadius + 4 * radiusPerLevel.
            calculatedChillFreezeDuration = baseChillFreezeDuration + chillFreezePerLevel * (value - 1);
            calculatedRadius = baseRadius + radiusPerLevel * (Mathf.Clamp(value, 0, 5) - 1);
        }
    }

    private void OnEnable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
        PinballPhysicalLogic.OnLandOnground += onLandOnGround;
        CannonLogic.OnCannonActivated += onCannonActivated;
        // Sphere results past 50 colliders are not kept.
        colliderInRange = new Collider[50];

        // The instance starts hidden; attachFXToBall shows it while a main ball exists.
        createSolidProjectileInstance();
    }

    private void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
        CannonLogic.OnCannonActivated -= onCannonActivated;
        PinballPhysicalLogic.OnLandOnground -= onLandOnGround;
    }

    private void onCannonActivated(CannonLogic cl)
    {
        // Arms a single impact, which the next ballista hit or ground landing uses up.
        canCreateImpact = true;
        if (!coroutineRunning)
        {
            StartCoroutine(attachFXToBall());
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                Debug.Log("The coroutine for PassiveSkill_SolidProjectile is already running");
        }
    }

    private void createSolidProjectileInstance()
    {
        solidProjectileInstance = Instantiate(solidProjectileFXPrefab) as GameObject;
        solidProjectileInstance.SetActive(false);
    }

    private void createImpactFX(Vector3 position)
    {
        GameObject impactFX = BattleController.Instance.gameObjectPool.Spawn(onImpactFxPrefab, new Vector3(position.x, 0.01f, position.z), Quaternion.Euler(new Vector3(-90f, 0f, 0f)));
        ParticleSystem psConfig = impactFX.GetComponent<ParticleSystem>();
        ParticleSystem.ShapeModule shapeMod = psConfig.shape;
        shapeMod.radius = calculatedRadius;
    }

    private IEnumerator attachFXToBall()
    {
        coroutineRunning = true;

        // Follows the ball each frame until an impact sets ballistaImpact, then clears both flags
        // so the next cannon shot can start it again.
        while (!ballistaImpact)
        {
            if (solidProjectileInstance != null)
            {
                if (BattleController.Instance.MainBall != null)
                {
                    solidProjectileInstance.transform.position = BattleController.Instance.MainBall.transform.position;
                    solidProjectileInstance.SetActive(true);
                }
                else
                {
                    solidProjectileInstance.SetActive(false);
                }
            }
            else
            {
                // Made again if the instance has been destroyed.
                createSolidProjectileInstance();
            }
            yield return null;
        }
        ballistaImpact = false;
        coroutineRunning = false;
    }

    private void onLandOnGround(PinballPhysicalLogic pinball)
    {
        bool keepDefaultLogic = false;
        // A landing takes the impact path with no impacted object, and the flag passed by
        // reference is left unchanged.
        onBallistaImpact(pinball, null, ref keepDefaultLogic);
    }

    private void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic)
    {
        // Hits and landings without a cannon activation before them do nothing here, and only the
        // first one after each activation counts.
        if (!canCreateImpact)
            return;
        canCreateImpact = false;
        ballistaImpact = true;
        solidProjectileInstance.SetActive(false);
        createImpactFX(ppl.transform.position);

        //detect all enemies within the impact radius
        int count = Physics.OverlapSphereNonAlloc(ppl.transform.position, calculatedRadius, colliderInRange, hitLayer);
        // Colliders are taken from hitLayer and then filtered again to the enemy layer.
        for (int i = 0; i < count; ++i)
        {
            Collider col = colliderInRange[i];

            if (col.gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                //check if zombie is chilled or frozen
                //zombie take damage more
                CalculatedDamageData damageData = new CalculatedDamageData();

                EffectableObject effectableObject = col.GetComponent<EffectableObject>();

                // Status is read before this impact adds its own effect, so a chill applied by
                // this impact does not earn the bonus on the same impact.
                if (Level >= 3 && effectableObject != null)
                {
                    if (effectableObject.ContainsEffect(BattleEffectName.chill) || effectableObject.ContainsEffect(BattleEffectName.frozen))
                    {
                        damageData.source = owner.MyGameObject;
                        damageData.damage += (int)calculatedDamageToChillFrozen;

                        if (Level >= 10)
                        {
                            // With the default multiplier of 1, level 10 doubles the chill/frozen
                            // bonus.
                            damageData.damage += (int)(calculatedDamageToChillFrozen * L10_AdditionalBonusToFrozenMultiplier);
                        }

                    }

                    if (Level >= 5 && removesBurningBattleEffect && effectableObject.ContainsEffect(BattleEffectName.burn))
                    {
                        // The burn bonus uses element attack and the L6 multiplier, and the burn
                        // is removed in the same step.
                        damageData.damage += (int)(bonusDamageToBurning * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier);
                        effectableObject.Remove(BattleEffectName.burn);
                    }
                }

                //apply battle effect
                if (col.gameObject.CanHandleEvent<IEffectable>() && effectName != BattleEffectName.none)
                {
                    BattleEffect effect = null;

                    // Level 10 always freezes. Below it, the configured effect becomes frozen when
                    // freezeIfChilled is set and the target is already chilled.
                    if (Level >= 10)
                    {
                        effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                    }
                    else
                    {
                        effect = Singleton<BattleEffectPool>.Instance.Get(effectName, owner);

                        if (freezeIfChilled && effectName == BattleEffectName.chill && effectableObject.ContainsEffect(BattleEffectName.chill))
                        {
                            effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                        }
                    }

                    if (effect != null)
                    {
                        effect.param = effectParam;
                        // The duration from the Level setter replaces the one in effectParam.
                        effect.param.duration = calculatedChillFreezeDuration;
                        effect.Sender = owner;
                        ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => x.Add(effect));
                    }
                }

                // All bonus damage is reported as Water element damage.
                damageData.elementDamage = damageData.damage;
                damageData.elementType = ElementType.Water;

                // At levels 1 and 2 no damage is added, so the impact only applies the effect.
                if (damageData.damage > 0)
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
                }
            }
        }
    }
}
