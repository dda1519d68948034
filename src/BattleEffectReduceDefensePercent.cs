/*
 * Applies a debuff that lowers a target character's defense by a fraction of its base defense for
 * a set time, with a particle above the target. Start reads the base defense once, computes the
 * reduction and attaches one modifier. Update counts down and moves the particle, and Die returns
 * the particle to the pool and removes the modifier. AddStack adds time and rescales the modifier
 * by the stack level.
 */
using UnityEngine;

public class BattleEffectReduceDefensePercent : BattleEffect
{
    /// <summary>
    /// The minimum reduction, as a fraction of base defense.
    /// </summary>
    const float BASE_DEFENSE_MULTIPLIER = 0.2f;
    const string PREFAB_PATH = "Prefabs/Particles/Particle_ReduceDefense_01";

    Character targetCharacter;
    AttributeModifier defenseMod;
    GameObject fxInstance;
    float taretHeight;
    /// <summary>
    /// Read once in Start. AddStack scales from this stored value, so it stays 0 when the target
    /// has no Character.
    /// </summary>
    float targetBaseDefenseValue;

    static GameObject fxPrefab;

    public BattleEffectReduceDefensePercent(Character _sender)
    {
        attribute.name = BattleEffectName.reduceDefensePercent;
        attribute.element = ElementType.None;
        sender = _sender;
        genes = BattleEffectGenre.debuff;

        // Start overwrites this value when the target has a Character.
        defenseMod = new AttributeModifier(BASE_DEFENSE_MULTIPLIER, AttributeModifierAlgorithmType.Addition);

        durationFade = true;
        isStackable = true;
        dieOnTargetDeath = true;
        // Die later resets this to 1.
        maxStackLevel = 9999;
    }

    public GameObject Target { get { return target; } }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        if (!isActive)
            return;

        if (fxPrefab == null)
        {
            fxPrefab = Resources.Load<GameObject>(PREFAB_PATH);
        }

        if (param.duration <= 0f)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY))
                Debug.LogError("fTime <= 0");
            // Returns before any modifier or particle is applied.
            return;
        }

        timer = Duration;

        targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
        if (targetCharacter != null)
        {
            targetBaseDefenseValue = targetCharacter.GetAttribute(CharacterAttributeName.Defense).BaseValue;
            // For example, base defense 50 with initDegree 0.3 gives min(-15, -10) = -15.
            // initDegree 0.1 gives the floor of -10.
            defenseMod.value = Mathf.Min(-param.initDegree * targetBaseDefenseValue, -BASE_DEFENSE_MULTIPLIER * targetBaseDefenseValue);
            // This is set only inside this branch, so for a target without a Character the
            // particle sits one unit above the pivot.
            taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;
            targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defenseMod);
        }

        fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab,
            FxPosition(Vector3.zero, target.transform.position), fxPrefab.transform.rotation,
            SingleInstance<BattleController>.Instance.CurrentStage.transform);
    }

    Vector3 FxPosition(Vector3 pos, Vector3 targetPos)
    {
        pos.Set(targetPos.x, targetPos.y + taretHeight + 1, targetPos.z);
        return pos;
    }

    public override void Update()
    {
        if (!isActive)
            return;

        // Die runs once the timer reaches zero or goes below it.
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            if (fxInstance != null)
            {
                fxInstance.transform.position = FxPosition(fxInstance.transform.position, target.transform.position);
            }
        }
        else if (timer <= 0f)
        {
            timer = 0f;
            Die();
        }
    }

    public override void Die()
    {
        if (fxInstance != null && SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.gameObjectPool != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fxInstance);
        }
        fxInstance = null;

        ClearStack();

        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(CharacterAttributeName.Defense).RemoveModifier(defenseMod);
        }
        maxStackLevel = 1;
        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        base.AddStack(level);

        // Each stack adds a full Duration to the time remaining.
        timer += Duration;

        if (level < maxStackLevel)
        {
            // The value is replaced rather than accumulated. With the -15 example, level 2 gives
            // -30.
            defenseMod.value = level * Mathf.Min(-param.initDegree * targetBaseDefenseValue, -BASE_DEFENSE_MULTIPLIER * targetBaseDefenseValue);
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defenseMod);
            }
        }
    }
}
