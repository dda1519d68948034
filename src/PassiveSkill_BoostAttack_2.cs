/*
 * Builds up stacks that raise every hero's element attack while the heroes go unhurt by zombies. A
 * stack is gained for each Interval seconds without zombie damage. A zombie hit costs one stack
 * from level 3, or all stacks below that level. From extraBuff_level, each stack also adds to the
 * reload cooldown and bullseye damage modifiers. From arcaneExplosion_level, each lost stack, or
 * any clear that has stacks, sets off an explosion. The per-frame coroutine and the damage handler
 * share the timer field, and the aura effect's emission and spin follow the stack count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interval will counted only when player not dmaaged
/// After level10, player will explode when he lost a stack or wear out
/// </summary>
public class PassiveSkill_BoostAttack_2 : PassiveSkill
{
    public bool IsStackable { get; set; }
    public int StackLevel { get; set; }
    /// <summary>
    /// Level 1 gives 5 stacks and each level adds one; from level 6 on it stays at topMaxStack, 10.
    /// The setter writes the base value, not the result.
    /// </summary>
    public int MaxStackLevel 
    { 
        get { 
            int result = baseMaxStack + (level - 1);
            result = Mathf.Min(result, topMaxStack);
            return result; 
        }
        set { baseMaxStack = value; }
    }

    public int baseInterval = 20;
    public int intervalReduction = -1;
    public int minInterval = 10;

    [Header("Lvl3+ Lose 1 stack if damaged")]
    public bool loseOneStackIfDamaged;
    private int Interval {
        get {
            // Level 1 waits 20 seconds per stack; from level 11 on it stays at 10.
            return Mathf.Max(minInterval, baseInterval + intervalReduction * (level - 1));
        }
    }

    public SkillGrowableValue_Int magicModValue_v2;
    public int baseMagicModValue = 3;
    public int magicModValueIncrement = 1;
    /// <summary>
    /// Turns the integer sum into a fraction: level 1 with no growth value gives 3 / 100 = 0.03 per
    /// stack.
    /// </summary>
    private float MagicModValuePerStack { get { return (baseMagicModValue + (level - 1) * magicModValueIncrement + magicModValue_v2.finalValue(level)) / 100f; } }

    public int baseMaxStack = 5;
    public int topMaxStack = 10;

    public GameObject fx_aura_prefab;
    ParticleSystem fx_aura_instance;

    AttributeModifier magicMod;

    /// <summary>
    /// Seconds since the last zombie hit or stack gain; zero means a hit was just taken.
    /// </summary>
    float timer;



    [Header("Extra Buff")]
    public int extraBuff_level = 6;
    public SkillGrowableValue_Float extraBuff_reloadingReduction;
    public SkillGrowableValue_Float extraBuff_bullseyeDamage;

    AttributeModifier extraBuff_reloadModifier;
    AttributeModifier extraBuff_bullseyeModifier;

    [Header("Arcane Explosion")]
    public int arcaneExplosion_level = 10;
    public GameObject arcaneExplosion_prefab;
    public override int Level {
        get => base.Level;
        set {
            base.Level = value;
            if (level >= 3) {
                loseOneStackIfDamaged = true;
            }
        }
    }

    void OnEnable() {
        StartCoroutine(CheckHeroDamagedCoroutine());
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    void OnDisable() {
        ClearStack();
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }

    void Awake() {
        this.magicMod = new AttributeModifier(1 + this.MagicModValuePerStack, AttributeModifierAlgorithmType.LinearMultiplication);
        this.extraBuff_reloadModifier = new AttributeModifier(1f, AttributeModifierAlgorithmType.Addition);
        this.extraBuff_bullseyeModifier = new AttributeModifier(0f, AttributeModifierAlgorithmType.Addition);
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData) {
        if (DamageCalculator.IsDamageFromZombie(damageData)) {
            // A hit costs stacks only if the timer has run since the last reset, so further hits
            // before it counts again cost nothing more.
            if (timer > 0) {
                if (loseOneStackIfDamaged) {
                    RemoveStack();
                } else {
                    ClearStack();
                }
            }
            timer = 0;
        }
    }

    IEnumerator CheckHeroDamagedCoroutine() {
        // The predicate runs once a frame and never returns true, so the wait acts as a per-frame
        // loop for as long as the coroutine lives.
        yield return new WaitUntil(() => {
            if (timer < Interval) {
                timer += Time.deltaTime;
            }else {
                this.AddStack();
                // Restarts just above zero, so a hit right after a new stack still counts against
                // the stacks.
                timer = 0.01f;
            }
            return false;
        });
    }

    void SpawnExplosion() {
        try {
            BattleController battleController = SingleInstance<BattleController>.Instance;
            Vector3 pos = Vector3.zero;
            // Targets a random alive zombie, or the main ball when none are left; the height is
            // then flattened to zero.
            if (battleController.CurrentStage.alivedZombies.Count > 0) {
                pos = CustomMethods.GetRandomItemFromList(battleController.CurrentStage.alivedZombies).transform.position;
            }
            else {
                pos = battleController.MainBall.transform.position;
            }
            pos.y = 0;
            GameObject arcaneExplosionInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(arcaneExplosion_prefab, pos);
            arcaneExplosionInstance.GetComponent<IHasOwner<Character>>().SetOwner(this.owner);
            arcaneExplosionInstance.GetComponent<IBomb>().Explode();
        }
        catch {

        }
    }

    /// <summary>
    /// level up stack to the max
    /// </summary>
    public void AddStack(int levelToAdd = 1) {


        // Adds one stack per call whatever levelToAdd holds, and does nothing at the maximum.
        if (this.StackLevel < this.MaxStackLevel)
        {
            this.StackLevel += 1;

            // The aura is created on the first stack, parented to the hero stand point, and kept
            // for later stacks.
            if (this.StackLevel == 1) {
                if (this.fx_aura_instance == null && this.fx_aura_prefab != null) {
                    GameObject auraInstance = Instantiate(this.fx_aura_prefab);
                    auraInstance.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroStandPoint);
                    auraInstance.transform.localPosition = Vector3.zero;
                    this.fx_aura_instance = auraInstance.GetComponent<ParticleSystem>();
                }

                if (this.fx_aura_instance != null) {
                    fx_aura_instance.Play();
                }
            }

            if (this.fx_aura_instance != null)
            {
                var emission = fx_aura_instance.emission;
                var rate = emission.rateOverTime;
                // Emission and spin follow the stack count: 3 stacks give a rate of 15 per second
                // and a spin of 270 degrees per second.
                rate.constantMax = this.StackLevel * 5;
                emission.rateOverTime = rate;

                var autoRotateComponent = fx_aura_instance.GetComponent<AutoRotate>();
                if (autoRotateComponent != null)
                {
                    autoRotateComponent.rotateSpeed = this.StackLevel * 90;
                }
            }

            //modify attribute
            HeroSequence heroSeq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            foreach (Hero Hero in heroSeq.heros)
            {

                HeroLogic heroLogic = Hero.MyGameObject.GetComponent<HeroLogic>();

                // A single modifier carries the total for all stacks: 3 stacks at 0.03 give 1.09.
                magicMod.value = 1 + this.MagicModValuePerStack * StackLevel;
                Hero.GetAttribute((int)CharacterAttributeName.ElementAttack).AddModifier(this.magicMod);
            }

            if (level >= extraBuff_level) {
                // Both extra values scale with the stack count, and each gain also cuts the reload
                // cooldown directly through AddRetrieveBallCooldown.
                extraBuff_reloadModifier.value = this.extraBuff_reloadingReduction.finalValue(level) * StackLevel;
                extraBuff_bullseyeModifier.value = this.extraBuff_bullseyeDamage.finalValue(level) * StackLevel;
                SingleInstance<BattleController>.Instance.reloadingCooldownAttribute.AddModifier(extraBuff_reloadModifier);
                SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(this.extraBuff_reloadingReduction.finalValue(level));
                SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.AddModifier(this.extraBuff_bullseyeModifier);
            }
        }
    }

    public void RemoveStack(int levelToRemove = 1)
    {
        if (StackLevel > 0)
        {
            // Removes one stack per call whatever levelToRemove holds.
            StackLevel -= 1;

            if (StackLevel == 0 && fx_aura_instance != null) {
                fx_aura_instance.Stop();
            }

            if (this.fx_aura_instance != null) {
                var emission = fx_aura_instance.emission;
                var rate = emission.rateOverTime;
                rate.constantMax = this.StackLevel * 5;
                emission.rateOverTime = rate;

                var autoRotateComponent = fx_aura_instance.GetComponent<AutoRotate>();
                if (autoRotateComponent != null) {
                    autoRotateComponent.rotateSpeed = this.StackLevel * 90;
                }
            }

            //modify attribute
            HeroSequence heroSeq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            foreach (Hero Hero in heroSeq.heros)
            {
                HeroLogic heroLogic = Hero.MyGameObject.GetComponent<HeroLogic>();
                this.magicMod.value = 1 + this.MagicModValuePerStack * StackLevel;
                // While stacks remain, the modifier stays with the lower total; at zero it is
                // taken off each hero.
                if (StackLevel > 0) {
                    Hero.GetAttribute((int)CharacterAttributeName.ElementAttack).AddModifier(this.magicMod);
                }else {
                    Hero.GetAttribute((int)CharacterAttributeName.ElementAttack).RemoveModifier(this.magicMod);
                }
            }

            BattleController bc = SingleInstance<BattleController>.Instance;

            if (level >= this.extraBuff_level) {
                extraBuff_reloadModifier.value = this.extraBuff_reloadingReduction.finalValue(level) * StackLevel;
                extraBuff_bullseyeModifier.value = this.extraBuff_bullseyeDamage.finalValue(level) * StackLevel;
                bc.reloadingCooldownAttribute.AddModifier(extraBuff_reloadModifier);
                bc.BullsEyeDamageMultiplier.AddModifier(this.extraBuff_bullseyeModifier);
            }

            // At this level, each single stack lost sets off an explosion.
            if (level >= this.arcaneExplosion_level) {
                SpawnExplosion();
            }
        }
    }

    public void ClearStack()
    {
        // One explosion for the whole clear, and only if there were stacks.
        if (this.StackLevel > 0 && this.level >= this.arcaneExplosion_level) {
            this.SpawnExplosion();
        }
        // The extra-buff modifiers drop to zero and the magic modifier is removed.
        if (this.StackLevel > 0 && this.level >= this.extraBuff_level) {
            BattleController bc = SingleInstance<BattleController>.Instance;
            extraBuff_reloadModifier.value = 0f;
            extraBuff_bullseyeModifier.value = 0f;
            bc.reloadingCooldownAttribute.AddModifier(extraBuff_reloadModifier);
            bc.BullsEyeDamageMultiplier.AddModifier(this.extraBuff_bullseyeModifier);
        }
        this.StackLevel = 0;
        HeroSequence heroSeq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        foreach (Hero Hero in heroSeq.heros)
        {
            HeroLogic heroLogic = Hero.MyGameObject.GetComponent<HeroLogic>();

            if (Hero != null) {
                Hero.GetAttribute((int)CharacterAttributeName.ElementAttack).RemoveModifier(this.magicMod);
            }

            if (fx_aura_instance != null) {
                fx_aura_instance.Stop();
            }
        }
    }
}
