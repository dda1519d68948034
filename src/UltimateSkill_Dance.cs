/*
 * Runs an ultimate in which the owner plays a dance animation and every activated zombie gets a
 * dance battle effect, plus, from reduceElemResistanceLevel on, a reduced elemental resistance
 * effect. While the skill runs, event handlers give the same effects to zombies that activate and
 * moles that surface. Casting again while active only extends the countdown. CastSkillOver removes
 * the handlers, kills every dance effect in the stage and ends the animation. From
 * afterDance_level, it also gives the current hero invulnerability that shrinks by one second per
 * trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_Dance : UltimateSkill
{
    [Header("Dance")]
    public int durationIncrement = 2;

    public int maxDuration = 12;

    public float suckForce = 1000000f;

    public float suckInterval = 0.5f;

    private BattleEffect.BasicParam battleEffectParam;

    [Header("Lvl 3-5 Reduce Defense")]
    public SkillGrowableValue_Int defenseReduction;

    public SkillGrowableValue_Int defenseReduction_v2;

    [Header("Lvl 5 Suck Zombie")]
    public bool canSuckZombie;

    [Header("Reduce elemental resistance")]
    public int reduceElemResistanceLevel = 6;

    private BattleEffect.BasicParam reduceElemResistance_param;

    public SkillGrowableValue_Int reduceElemResistance_value;

    [Header("After dance")]
    public int afterDance_level = 10;

    public int afterDance_duration = 5;

    /// <summary>
    /// Count of after-dance triggers so far; each one shortens the next invulnerability by one
    /// second.
    /// </summary>
    private int afterDance_triggerAmount;

    /// <summary>
    /// Highest level whose duration growth has already been added to duration.
    /// </summary>
    private int durationGrowthLevel = 1;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Adds only the growth for levels not yet applied, so setting Level twice does not
            // stack the bonus; the cap at maxDuration limits the total. E.g. with a base of 4,
            // level 3 gives 4 + 2 * 2 = 8.
            duration += (level - durationGrowthLevel) * durationIncrement;
            durationGrowthLevel = level;
            duration = Mathf.Min(maxDuration, duration);
            // This only ever sets the flag, so a true value from the inspector is kept at lower
            // levels.
            if (level >= 5)
            {
                canSuckZombie = true;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);
            battleEffectParam.duration = duration;
            // The defense reduction is the sum of both growable values at the current level.
            battleEffectParam.initDegree = defenseReduction.finalValue(level) + defenseReduction_v2.finalValue(level);
            reduceElemResistance_param.duration = duration;
            reduceElemResistance_param.initDegree = reduceElemResistance_value.finalValue(level);
            if (owner != null)
            {
                ExecuteEvents.Execute(owner.MyGameObject, null, (CharacterAnim x, BaseEventData y) => x.OnAnimDance(DanceType.fancy));
            }
            // Zombies that are already active get their effects now; later ones get them through
            // the two events subscribed below.
            List<GameObject> alivedZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
            for (int i = 0; i < alivedZombies.Count; i++)
            {
                GameObject zombie = alivedZombies[i];
                if (zombie != null && zombie.activeSelf)
                {
                    ZombieLogic zombieLogic = zombie.GetComponent<ZombieLogic>();
                    if (zombieLogic != null && zombieLogic.IsActivated)
                    {
                        AddDanceEffect(zombieLogic);
                    }
                }
            }
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
            ZombieMoleLogic.OnMoleExitUnderground += ZombieMoleLogic_OnMoleExitUnderground;
        }
        else
        {
            // A recast during the skill adds a full Duration to the remaining time. E.g. 3 s left
            // and Duration 8 gives 11 s.
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        timer = Duration;
        // The predicate runs once per frame and takes Time.deltaTime off timer, so time added by a
        // recast lengthens the wait. The time is scaled, so slow motion stretches it.
        yield return new WaitUntil(delegate
        {
            if (timer < 0f)
            {
                return true;
            }
            timer -= Time.deltaTime;
            return false;
        });
        CastSkillOver();
    }

    private void ZombieMoleLogic_OnMoleExitUnderground(ZombieMoleLogic zombieMole)
    {
        AddDanceEffect(zombieMole);
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        AddDanceEffect(zombie);
    }

    private void AddDanceEffect(ZombieLogic zombie)
    {
        IEffectable component = zombie.GetComponent<IEffectable>();
        if (component != null)
        {
            // Each zombie gets a dance effect lasting the full Duration, even if it joins late.
            // CastSkillOver still kills all dance effects when the skill ends.
            battleEffectParam.duration = Duration;
            BattleEffectDance battleEffectDance = (BattleEffectDance)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.dance, battleEffectParam, owner);
            if (battleEffectDance != null)
            {
                // From level 5, the dance also pulls the zombie toward the center with suckForce
                // every suckInterval.
                if (canSuckZombie)
                {
                    battleEffectDance.canBeSuckedToCenter = true;
                    battleEffectDance.suckForce = suckForce;
                    battleEffectDance.suckInterval = suckInterval;
                }
                component.Add(battleEffectDance);
            }
            if (level >= reduceElemResistanceLevel)
            {
                BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceElementalResistance, reduceElemResistance_param, owner);
                if (battleEffect != null)
                {
                    component.Add(battleEffect);
                }
            }
        }
    }

    public override void CastSkillOver()
    {
        // The handlers are removed first, so no zombie gets a new dance while the stage's effects
        // are being cleared.
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
        ZombieMoleLogic.OnMoleExitUnderground -= ZombieMoleLogic_OnMoleExitUnderground;
        base.CastSkillOver();
        if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentStage != null)
        {
            // Only dance effects are killed here; reduced elemental resistance effects are left to
            // run out on their own.
            IEffectable[] componentsInChildren = SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<IEffectable>();
            foreach (IEffectable effectable in componentsInChildren)
            {
                IBattleEffect effect = effectable.GetEffect(BattleEffectName.dance);
                if (effect != null)
                {
                    effect.Die();
                }
            }
        }
        if (owner != null && owner.MyGameObject != null)
        {
            ExecuteEvents.Execute(owner.MyGameObject, null, (CharacterAnim x, BaseEventData y) => x.OnAnimDanceOver());
        }
        if (level < afterDance_level)
        {
            return;
        }
        try
        {
            // Invulnerability starts at afterDance_duration seconds and drops by one per trigger,
            // with a floor of 1. E.g. with 5, the triggers give 5, 4, 3, 2, 1, 1 seconds.
            int invulnerableSeconds = Mathf.Max(1, afterDance_duration - afterDance_triggerAmount);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<IInvulnerable>().EnterInvulnerable(invulnerableSeconds);
            afterDance_triggerAmount++;
        }
        catch
        {
        }
    }
}
