/*
 * Enrages a target for a 600-second duration. If the target has a void armor effect that can't
 * stack with fury, Start ends the effect at once. Otherwise it applies modifiers by character
 * kind: a Hero gets attack and element attack multipliers scaled by degree. A Zombie gets speed,
 * attack interval, defense and long-range changes, loses purgeable effects from non-zombie
 * senders, becomes immune, leaves faint, takes super hit degree, unequips and ignores flipper
 * hits. A pooled particle follows the target and a battle message is queued. Die removes the speed
 * and attack changes, and AddStack raises the Hero multipliers per stack up to maxStackLevel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectFury : BattleEffect
{
    #region Prefabs
    private static string fx_fury_prefab_path = "Prefabs/Particles/Particle_ZombieFury";
    private static GameObject fx_fury_prefab;
    private GameObject fx_fury_instance;
    #endregion
    #region Attributes
    public float furyAttackMultiplier = 1.25f;
    public float furyMagicMultiplier = 1.25f;
    public float furyAttackIncrementPerStack = 0.05f;
    public float furyMagicIncrementPerStack = 0.05f;
    /// <summary>
    /// Added to both the attack and the magic bonus in Start; Die resets it to 0, so it must be set
    /// before each Start.
    /// </summary>
    public float furyExtraAttackMultiplier { get; set; }
    private float furySpeedMultiplier = 3f;
    private float furyAttackSpeedMultiplier = 2f;
    /// <summary>
    /// Applied to attack range only when the current range is above 5.
    /// </summary>
    private float furyAttackRangeMultiplier = 0.7f;
    private float furyDefenseModValue = -10f;
    private AttributeModifier atkMod;
    private AttributeModifier magicMod;
    private AttributeModifier speedMod;
    private AttributeModifier attackSpeedMod;
    private AttributeModifier attackRangeMod;
    private AttributeModifier defenseMod;
    Character targetCharacter;
    EffectableObjectColorMod furyColorMod;
    #endregion
    #region battleInfo
    BattleInfo battleInfo;
    #endregion
    /// <summary>
    /// The modifiers are created once with default values; Start rewrites their values on each use.
    /// </summary>
    public BattleEffectFury(Character _sender)
    {
        attribute.name = BattleEffectName.fury;
        sender = _sender;

        atkMod = new AttributeModifier(furyAttackMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        magicMod = new AttributeModifier(furyMagicMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        speedMod = new AttributeModifier(furySpeedMultiplier, AttributeModifierAlgorithmType.Equal);
        attackSpeedMod = new AttributeModifier(furyAttackSpeedMultiplier, AttributeModifierAlgorithmType.Addition);
        attackRangeMod = new AttributeModifier(furyAttackRangeMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        defenseMod = new AttributeModifier(furyDefenseModValue, AttributeModifierAlgorithmType.Addition);

        furyColorMod.changeMain = true;
        furyColorMod.main = Color.red;

        param.duration = 600f;

        if (fx_fury_prefab == null)
        {
            fx_fury_prefab = Resources.Load<GameObject>(fx_fury_prefab_path);
        }

        // Built once in the constructor and queued on the target's InfoQueue at each Start.
        battleInfo = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.zombieFury, Color.red, 66f);

    }
    public GameObject Target { get { return target; } }
    public override void ClearReference()
    {
        fx_fury_prefab = null;
    }
    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Holds the target's IEffectable, which is used to find any active void armor effect.
        var voidArmor = target.GetComponent<IEffectable>();
        if (voidArmor != null)
        {
            var effect = voidArmor.GetEffect(BattleEffectName.voidArmor);
            // Casts whatever is stored under the voidArmor name to BattleEffectVoidArmor;
            // returning after Die leaves no modifiers or particle applied.
            if (effect != null && !((BattleEffectVoidArmor)effect).canStackWithFury)
            {
                Die();
                return;
            }
        }

        timer = Duration;

        // Degrees below 1 count as 1, so an initDegree of 0.5 gives the same bonus as 1.
        float degree = param.initDegree > 1 ? param.initDegree : 1;
        var container = target.GetComponent<IAttributeContainerReference<Character>>();
        if (container != null)
        {
            targetCharacter = container.GetClassInstance();
        }
        // With multiplier 1.25, extra 0.1 and degree 2 this gives 1 + (0.25 + 0.1) * 2 = 1.7;
        // magic uses the same extra.
        atkMod.value = 1 + (furyAttackMultiplier - 1 + furyExtraAttackMultiplier) * degree;
        magicMod.value = 1 + (furyMagicMultiplier - 1 + furyExtraAttackMultiplier) * degree;
        speedMod.value = furySpeedMultiplier;
        attackSpeedMod.value = furyAttackSpeedMultiplier;
        attackRangeMod.value = furyAttackRangeMultiplier;
        if (targetCharacter != null)
        {
            if (targetCharacter is Hero)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
                targetCharacter.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(magicMod);
            }
            else if (targetCharacter is Zombie)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
                targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).AddModifier(attackSpeedMod);
                targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defenseMod);

                var range = targetCharacter.GetAttribute(CharacterAttributeName.AttackRange);

                if (range.CurrentValue > 5f)
                    range.AddModifier(attackRangeMod);

                // Purges effects sent by non-zombies that can be purged, but never this one;
                // immunity is switched on afterwards so nothing new gets through.
                target_Effectable.KillAll((effect) => !effect.Sender.IsZombie && effect != this && effect.canBePurged);
                ExecuteEvents.Execute<IEffectImmune>(target, null, (x, y) => x.ImmuneToAllEffects = true);
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.ExitFaint());
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.MyHitDegree = HitDegree.super);
                ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
                ExecuteEvents.Execute<IFlipperHittable>(target, null, (x, y) => x.ToggleIgnoreFlipperHit(true));
            }
        }


        if (fx_fury_prefab != null)
        {
            fx_fury_instance = BattleController.Instance.gameObjectPool.Spawn(fx_fury_prefab, target.transform.position);
        }

        InfoQueue infoQueue = target.GetComponent<InfoQueue>();
        if (infoQueue != null)
        {
            infoQueue.Enqueue(battleInfo);
        }
    }
    /// <summary>
    /// Counts down, and Die runs only once the timer drops below zero.
    /// </summary>
    public override void Update()
    {
        if (!isActive)
            return;
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0f;
            Die();
        }
        if (fx_fury_instance != null)
        {
            fx_fury_instance.transform.position = target.transform.position;
        }
    }
    public override void Die()
    {
        // Removal needs both the cached Character and the target object.
        if (targetCharacter != null && target != null)
        {
            if (targetCharacter is Hero)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Attack).RemoveModifier(atkMod);
                targetCharacter.GetAttribute(CharacterAttributeName.ElementAttack).RemoveModifier(magicMod);
            }
            else if (targetCharacter is Zombie)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(speedMod);
                targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).RemoveModifier(attackSpeedMod);

                ExecuteEvents.Execute<IEffectImmune>(target, null, (x, y) => x.ImmuneToAllEffects = false);
                ExecuteEvents.Execute<IFlipperHittable>(target, null, (x, y) => x.ToggleIgnoreFlipperHit(false));
            }
        }
        if (fx_fury_instance != null)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(fx_fury_instance);
            fx_fury_instance = null;
        }
        // After base.Die, the extra multiplier goes back to 0, stacking is turned off and
        // stackLevel returns to 1.
        base.Die();
        furyExtraAttackMultiplier = 0f;
        isStackable = false;
        stackLevel = 1;
    }
    public override void AddStack(int level = 1)
    {
        base.AddStack(level);
        // Stacks are capped: with maxStackLevel 5, stackLevel 4 and level 3, trueLevel is min(1,
        // 3) = 1.
        int trueLevel = Mathf.Min(maxStackLevel - stackLevel, level);
        if (trueLevel > 0)
        {
            stackLevel += trueLevel;
            float degree = param.initDegree > 1 ? param.initDegree : 1;
            // Each added stack raises the multiplier by 0.05 times the degree, e.g. 1.7 becomes
            // 1.8 for one stack at degree 2.
            atkMod.value += furyAttackIncrementPerStack * trueLevel * degree;
            magicMod.value += furyMagicIncrementPerStack * trueLevel * degree;
            if (targetCharacter != null && targetCharacter is Hero)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
                targetCharacter.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(magicMod);
            }
        }
    }
}
