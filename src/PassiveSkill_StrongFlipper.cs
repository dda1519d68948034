/*
 * Boosts flipper hits on zombies through two static FlipperGameLogic hooks that are subscribed
 * only while enabled. Before the hit, it scales the kick force and adds damage based on element
 * attack, and at level 10 it ends a warrior zombie's spell cast. After the hit, from
 * extraKnockDown_level on, it waits for an airborne zombie to land and then makes it faint. Every
 * value is read from level through the switch tables below.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
public class PassiveSkill_StrongFlipper : PassiveSkill
{

    /// <summary>
    /// 额外伤害百分比（skill point）
    /// </summary>
    private float extraDamageMultiplier
    {
        get
        {
            // Factor applied to the owner's ElementAttack; levels outside 1–10 add nothing.
            switch (level)
            {
                case 1:
                    return 1f;
                case 2:
                    return 2.5f;
                case 3:
                    return 4f;
                case 4:
                    return 5.5f;
                case 5:
                    return 7f;
                case 6:
                    return 14f;
                case 7:
                    return 21f;
                case 8:
                    return 28f;
                case 9:
                    return 35f;
                case 10:
                    return 42f;
                default:
                    return 0f;
            }
        }
    }
    /// <summary>
    /// 额外伤害
    /// </summary>
    protected int ExtraDamage
    {
        // Rounded to an int, for example ElementAttack 20 at level 3 gives 20 × 4 = 80 extra
        // damage.
        get => Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * extraDamageMultiplier);
    }
    /// <summary>
    /// 额外击飞力度倍率
    /// </summary>
    protected float ExtraForceMultiplier
    {
        get
        {
            // Multiplies the kick force, for example 1.25 at level 2. Levels outside 1–10 return
            // 0, which would zero the kick force in BeforeFlipperHitZombie.
            switch (level)
            {
                case 1:
                    return 1.15f;
                case 2:
                    return 1.25f;
                case 3:
                    return 1.35f;
                case 4:
                    return 1.45f;
                case 5:
                    return 1.55f;
                case 6:
                    return 1.6f;
                case 7:
                    return 1.65f;
                case 8:
                    return 1.7f;
                case 9:
                    return 1.75f;
                case 10:
                    return 1.8f;
                default:
                    return 0f;
            }
        }
    }

    /// <summary>
    /// The level at which landing faint starts, and its length in seconds; a duration of 0 or less
    /// disables it.
    /// </summary>
    [Header("Extra knockdown duration")]
    public int extraKnockDown_level = 5;
    public int extraKnockDown_Duration = 4;

    //LEVEL 10 Interrupt Shield
    private bool activeInterruptShield => level >= 10;

    /// <summary>
    /// The handlers are virtual so subclasses can extend them; subscription mirrors OnDisable so
    /// the static events never call a disabled skill.
    /// </summary>
    protected virtual void OnEnable()
    {
        FlipperGameLogic.beforeFlipperHitZombie += BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }

    protected virtual void OnDisable()
    {
        FlipperGameLogic.beforeFlipperHitZombie -= BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }

    /// <summary>
    /// damageData, kick direction and kick force are ref parameters, so changes made here feed the
    /// hit that FlipperGameLogic performs next.
    /// </summary>
    protected virtual void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        kickZombieForce *= ExtraForceMultiplier;
        damageData.damage += ExtraDamage;
        if (activeInterruptShield)
        {
            // At level 10 the cast is ended before damage, but only on zombies that have a
            // ZombieWarriorSpellCaster.
            var warriorCaster = zombie.GetComponent<ZombieWarriorSpellCaster>();
            if (warriorCaster != null)
                warriorCaster.FinishCastSpell();
        }
    }

    protected virtual void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
    {
        // Runs after the hit is applied, so isInTheAir reflects whether the kick launched the
        // zombie.
        if (level >= extraKnockDown_level)
        {
            if (extraKnockDown_Duration > 0)
            {
                ZombieLogic zombieLogic = zombie.GetComponent<ZombieLogic>();
                if (zombieLogic != null && zombieLogic.isInTheAir)
                {
                    // The faint is deferred to landing; each hit that finds the zombie airborne
                    // adds this handler once.
                    zombieLogic.delegateOnFallOnGround += OnFallOnGround;
                }
            }
        }
    }
    /// <summary>
    /// The zombie may be destroyed before landing, hence the null check.
    /// </summary>
    void OnFallOnGround(GameObject zombie, CharacterPhysics characterPhysics)
    {
        if (zombie == null) return;
        ZombieLogic zombieLogic = zombie.GetComponent<ZombieLogic>();
        if (zombieLogic != null)
        {
            // Unsubscribing first keeps later landings from fainting the zombie again.
            zombieLogic.delegateOnFallOnGround -= OnFallOnGround;
            zombieLogic.EnterFaint(extraKnockDown_Duration);
        }
    }
}
