/*
 * Poisons a target and damages it over time. Start sets poisonDegree from initDegree, spawns a
 * particle and tints the target. It works out per-tick damage, either a fixed value or a
 * DamageCalculator result, and halves life regeneration for enemy-layer characters. Update lowers
 * the degree at 1/Duration per second and applies damage every poisonDamageInterval seconds,
 * calling Die once the degree goes below zero. AddStack sets the degree back to 1 and scales tick
 * damage by stack level, up to 10 stacks. Die restores the defaults and removes the particle, tint
 * and modifier.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class BattleEffectPoison : BattleEffect {
    #region Constants
    /// <summary>
    /// Added to the element multiplier for each sender tier: at tier 2, 0.5 + 2 * 0.5 = 1.5.
    /// </summary>
    const float extraDamageMulPerTier = 0.5f;
    const float lifeRegenModifierValue = 0.5f;
    #endregion
    #region Prefabs
    private static string poinsonParticlePath = GlobalGameAssetManager.GetResourcePath("ParticleZombiePoisoned", PrefabsGenre.Particles);
    static GameObject poisonParticlePrefab;
    GameObject poisonParticleInstance;
    #endregion
    #region Attributes
    public float poisonDegree = 1f;
    /// <summary>
    /// Start replaces this with 1 / Duration; with a Duration of 5 that is 0.2 per second, so a
    /// degree of 1 lasts about 5 seconds.
    /// </summary>
    private float poisonSizeDecreaseSpeed = 0.2f;
    private float poisonDamageInterval = 1f;
    private float poisonDamageMultiplier = 0.5f;
    private float poisonExtraDamageMultplier_perStack = 0.5f;
    private float poisonDamageIntervalTimer = 0f;
    /// <summary>
    /// When positive, it replaces the calculated tick damage; Die resets it to 0.
    /// </summary>
    public int fixedDamage;
    Character targetCharacter;
    AttributeModifier speedMod;
    CalculatedDamageData dotDamage;
    DamageCalculator.Param dotDamageParam;
    EffectableObjectColorMod colorMod;
    private Color TintMaxColor = new Color(0f, 210f / 255f, 33f / 255f);
    AttributeModifier lifeRegenModifier;
    private int defaultDotDamage = 1;
    /// <summary>
    /// Unstacked tick damage; AddStack always scales from this value, not from the already scaled
    /// damage.
    /// </summary>
    private int baseDotDamage = 1;
    #endregion
    public BattleEffectPoison(Character _sender)
    {
        attribute.name = BattleEffectName.poisoned;
        attribute.element = ElementType.Nature;
        sender = _sender;
        genes = BattleEffectGenre.dot;
        colorMod = new EffectableObjectColorMod("BattleEffectPoison", true, TintMaxColor, false, Color.black);
        dotDamageParam = DamageCalculator.Param.Elemental;
        dotDamageParam.considerElementRelation = true;
        dotDamageParam.element = ElementType.Nature;
        dotDamageParam.individualElementType = true;
        isStackable = true;
        maxStackLevel = 10;

        if (poisonParticlePrefab == null)
        {
            poisonParticlePrefab = Resources.Load<GameObject>(poinsonParticlePath);
        }

        lifeRegenModifier = new AttributeModifier(lifeRegenModifierValue, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public GameObject Target { get { return target; } }
    public float PoisonDegree { get { return poisonDegree; } }
    public override void ClearReference()
    {
        poisonParticlePrefab = null;
    }
    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Only enemy-layer targets get a cached Character; otherwise the calculator receives null
        // and the regeneration modifier is skipped.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            IAttributeContainerReference<Character> container = target.GetComponent<IAttributeContainerReference<Character>>();
            if (container != null)
            {
                targetCharacter = container.GetClassInstance();
            }
        }
        // Non-positive degrees default to 1.
        if (param.initDegree <= 0f) param.initDegree = 1f;
        poisonDegree = param.initDegree;

        poisonParticleInstance = BattleController.Instance.gameObjectPool.Spawn(poisonParticlePrefab, target.transform.position + Vector3.up * 0.2f);

        poisonDamageIntervalTimer = poisonDamageInterval;
        poisonSizeDecreaseSpeed = 1f / Duration;

        stackLevel = 1;

        if (target_Effectable != null)
            target_ChangeColorMod.PushColorChange(colorMod);

        // The damage source defaults to the sender's game object only when none was set before.
        if (sender != null)
        {
            if(OverrideDamageSource == null)
            {
                OverrideDamageSource = sender.MyGameObject;
            }
        }

        if (fixedDamage > 0)
        {
            baseDotDamage = this.fixedDamage;
            dotDamage.damage = baseDotDamage;
        }
        else
        {
            // Example: a sender at tier 2 gives an element multiplier of 0.5 + 2 * 0.5 = 1.5.
            dotDamageParam.elementMultiplier = poisonDamageMultiplier + (sender == null ? 0f : sender.Tier*extraDamageMulPerTier);
            if (sender != null)
                dotDamage = DamageCalculator.Calculate(sender, targetCharacter, 1f, OverrideDamageSource, dotDamageParam);
            else dotDamage = CalculatedDamageData.One;

            // Tick damage is never below defaultDotDamage, so each tick deals at least 1.
            dotDamage.damage = Mathf.Max(dotDamage.damage, defaultDotDamage);
            dotDamage.elementDamage = dotDamage.damage;
            baseDotDamage = dotDamage.damage;
        }
        if (targetCharacter != null)
        {
            // Any exception from adding the modifier is caught and ignored, so Start still
            // finishes.
            try
            {
                targetCharacter.GetAttribute(CharacterAttributeName.LifeRegeneration).AddModifier(lifeRegenModifier);
            }
            catch
            {

            }
        }
    }
    public override void Update()
    {
        if (!isActive)
            return;

        base.Update();

        if (poisonDegree > 0)
        {
            poisonDegree -= poisonSizeDecreaseSpeed * Time.deltaTime;
            if (poisonParticleInstance != null)
            {
                poisonParticleInstance.transform.position = target.transform.position;
            }
        }
        else if (poisonDegree < 0)
        {
            poisonDegree = 0f;
            Die();
        }

        // The first tick lands about one interval after Start; each tick applies dotDamage and
        // then resets the interval timer.
        if (poisonDamageIntervalTimer < 0)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(dotDamage, true));
            poisonDamageIntervalTimer = poisonDamageInterval;
        }
        else if (poisonDamageIntervalTimer > 0)
        {
            poisonDamageIntervalTimer -= Time.deltaTime;
        }
    }
    public override void Die()
    {
        // Returns at once when the effect is already inactive.
        if (!isActive)
            return;
        fixedDamage = 0;
        baseDotDamage = defaultDotDamage;
        if(target_Effectable != null)
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        if (poisonParticleInstance != null)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(poisonParticleInstance);
            poisonParticleInstance = null;
        }
        poisonDegree = 0f;
        poisonDamageIntervalTimer = 0f;
        if (targetCharacter != null)
        {
            try
            {
                targetCharacter.GetAttribute(CharacterAttributeName.LifeRegeneration).RemoveModifier(lifeRegenModifier);
            }
            catch
            {

            }
        }
        base.Die();
    }
    public override void AddStack(int level = 1)
    {
        // A stack needs an active, stackable effect, and every call sets the degree back to 1,
        // refreshing the full duration.
        if (!isStackable || !isActive) return;

        poisonDegree = 1f;

        int trueLevel = Mathf.Min(level, maxStackLevel - stackLevel);
        if(trueLevel > 0)
        {
            stackLevel += trueLevel;
            // With baseDotDamage 10 and stackLevel 3: (int)(10 * (1 + 0.5 * 2)) = 20; at 10 stacks
            // it is 55.
            dotDamage.damage = (int)(baseDotDamage * (1f + poisonExtraDamageMultplier_perStack * (stackLevel - 1)));
            dotDamage.elementDamage = dotDamage.damage;
        }
    }
}
