/*
 * Applies a debuff that lowers a target character's defense by a flat amount for a set time, with
 * a particle above the target while it lasts. Start computes the reduction and attaches one
 * modifier to the Defense attribute. Update counts the timer down and keeps the particle in place.
 * Die returns the particle to the pool and removes the modifier, and AddStack lengthens the
 * remaining time and deepens the same modifier.
 */
using UnityEngine;

public class BattleEffectReduceDefense : BattleEffect
{
    /// <summary>
    /// This is both the minimum reduction and the amount added per extra stack.
    /// </summary>
    const int BASE_DEFENSE_REDUCTION = 2;
    const string PREFAB_PATH = "Prefabs/Particles/Particle_ReduceDefense_01";

    Character targetCharacter;
    AttributeModifier defenseMod;
    GameObject fxInstance;
    float taretHeight;

    static GameObject fxPrefab;

    public BattleEffectReduceDefense(Character _sender)
    {
        attribute.name = BattleEffectName.reduceDefense;
        attribute.element = ElementType.None;
        sender = _sender;
        genes = BattleEffectGenre.debuff;

        // Start overwrites this value before the modifier is attached.
        defenseMod = new AttributeModifier(-BASE_DEFENSE_REDUCTION, AttributeModifierAlgorithmType.Addition);

        durationFade = true;
        isStackable = true;
        dieOnTargetDeath = true;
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

        // A non-positive duration logs an error and returns before any modifier or particle is
        // applied.
        if (param.duration <= 0f)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY))
                Debug.LogError("fTime <= 0");
            return;
        }

        timer = Duration;

        // The reduction is at least 2. For example, initDegree 5 or -5 gives -5, while initDegree
        // 1 gives -2.
        defenseMod.value = Mathf.Min(-Mathf.Abs(param.initDegree), -BASE_DEFENSE_REDUCTION);
        taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;

        // If no Character instance is returned, the target gets only the particle.
        targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defenseMod);
        }

        fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab,
            FxPosition(Vector3.zero, target.transform.position), fxPrefab.transform.rotation,
            SingleInstance<BattleController>.Instance.CurrentStage.transform);
    }

    Vector3 FxPosition(Vector3 pos, Vector3 targetPos)
    {
        // The particle is placed at the target's physical height plus one unit above its pivot.
        // The incoming pos is overwritten entirely.
        pos.Set(targetPos.x, targetPos.y + taretHeight + 1, targetPos.z);
        return pos;
    }

    public override void Update()
    {
        if (!isActive)
            return;

        // The effect dies once the timer reaches 0 or goes below it.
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
        // maxStackLevel is reset to 1 after stacks are cleared.
        maxStackLevel = 1;
        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        base.AddStack(level);

        // Each stack adds a full Duration to whatever time remains: 3 s left with Duration 5
        // becomes 8 s.
        timer += Duration;

        // Below the max level, the modifier is lowered by 2 more and passed to AddModifier again.
        if (level < maxStackLevel)
        {
            defenseMod.value -= BASE_DEFENSE_REDUCTION;
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defenseMod);
            }
        }
    }
}
