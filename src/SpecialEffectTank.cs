/*
 * Turns a character into a boosted tank for a time. Activate raises its max HP, attack and
 * movement speed through attribute modifiers, scales it up, tints it and turns off physical
 * effects. While active and in stage, Update applies silent self-damage about once a second, sized
 * so that the boosted max HP drains over m_duration seconds. Disabling resets the scale and the
 * active flag, and the death event disables and destroys the component. CanAddTankEffectToTarget
 * is the static eligibility check for zombies.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SpecialEffectTank : MonoBehaviour, IDeath, IEventSystemHandler
{
    private static ExecuteEvents.EventFunction<IDeath> dmi;

    private const int MIN_HP_MODIFIER = 30000;

    private float sizeMultiplier = 1.3f;

    private CalculatedDamageData selfDamageData;

    private IHealth targetHealth;

    private int selfDamage_interval = 1;

    private AttributeModifier hpModifier;

    private AttributeModifier atkModifier;

    private AttributeModifier moveSpeedModifier;

    private float selfDamage_lastTime;

    private float m_duration = 20f;

    private EffectableObjectColorMod colorMod;

    private BattleController battleController;

    private bool isActive;

    private void Awake()
    {
        // The HP modifier value is replaced in Activate; attack is multiplied by 4 and movement
        // speed is set to 8.
        hpModifier = new AttributeModifier(30000f, AttributeModifierAlgorithmType.Equal);
        atkModifier = new AttributeModifier(4f, AttributeModifierAlgorithmType.LinearMultiplication);
        moveSpeedModifier = new AttributeModifier(8f, AttributeModifierAlgorithmType.Equal);

        // Sets up the tint pushed in Activate: a reddish main colour, a red rim and priority 1000.
        colorMod.name = "be_tank_colorMod";
        colorMod.changeMain = true;
        colorMod.main = new Color(1f, 0.5f, 0.5f);
        colorMod.priority = 1000;
        colorMod.rim = new RimProperty()
        {
            changeRim = true,
            rimPower = 1f,
            rimColor = new Color(1f, 0f, 0.3f)
        };
    }

    private void OnDisable()
    {
        isActive = false;
        SetSize(1f);
    }

    public static bool CanAddTankEffectToTarget(ZombieLogic zombieLogic)
    {
        if (zombieLogic == null)
        {
            return false;
        }
        try
        {
            // Any exception while reading the battle controller or its stage is swallowed, and the
            // check goes on.
            BattleController battleController = SingleInstance<BattleController>.Instance;
            LevelLogic currentStage = SingleInstance<BattleController>.Instance.CurrentStage;
            if (currentStage is SurvivalModeStageController && ((SurvivalModeStageController)currentStage).IsMiniBossPhase)
            {
                return false;
            }
        }
        catch { }
        // Bosses and the listed zombie names never receive the effect.
        if (zombieLogic.isBoss || zombieLogic.zombieName == "SuicideBomb" || zombieLogic.zombieName == "Ooze_Slow" || zombieLogic.zombieName == "Ooze_Poison" || zombieLogic.zombieName == "Goblin")
        {
            return false;
        }
        IHealth health = zombieLogic.GetComponent<IHealth>();
        if (health == null)
        {
            return false;
        }
        return true;
    }

    private void SetSize(float _sizeMultiplier)
    {
        if (base.gameObject == null || !base.enabled)
        {
            return;
        }
        Vector3 baseScale = Vector3.one;
        ZombieLogic zombie = base.gameObject.GetComponent<ZombieLogic>();
        if (zombie != null)
        {
            baseScale = zombie.getInitScale();
        }
        Vector3 newScale = baseScale * _sizeMultiplier;
        // Only x is tested, and when it is over 1.6 all axes are set to 1.6, so an initial scale
        // of 1.4 times 1.3 gives 1.82, clamped to 1.6.
        if (newScale.x > 1.6f)
        {
            newScale.x = newScale.y = newScale.z = 1.6f;
        }
        base.gameObject.transform.localScale = newScale;
    }

    public void Activate(float hpMul, float duration, float sizeMul)
    {
        // Calls made while the effect is active are ignored.
        if (this.isActive)
        {
            return;
        }
        // Both hpMul and duration are raised to at least 1.
        hpMul = Mathf.Max(1f, hpMul);
        duration = Mathf.Max(1f, duration);
        this.SetSize(sizeMul);
        this.selfDamage_lastTime = UnityEngine.Time.time;
        this.m_duration = duration;
        try
        {
            this.targetHealth = base.gameObject.GetComponent<IHealth>();
            IAttributeContainerReference<Character> attributeOwner = base.gameObject.GetComponent<IAttributeContainerReference<Character>>();
            Character classInstance = attributeOwner.GetClassInstance();
            CustomAttribute attribute = classInstance.GetAttribute((int)CharacterAttributeName.Health);
            int boostedMaxHP = Mathf.CeilToInt(this.targetHealth.MaxHP * hpMul);
            // The boosted HP is at least 30000, so MaxHP 500 with hpMul 2 gives 1000, which is
            // raised to 30000.
            boostedMaxHP = Mathf.Max(boostedMaxHP, MIN_HP_MODIFIER);
            this.hpModifier.value = boostedMaxHP;
            attribute.AddModifier(hpModifier);
            classInstance.GetAttribute((int)CharacterAttributeName.Attack).AddModifier(atkModifier);
            classInstance.GetAttribute((int)CharacterAttributeName.MovementSpeed).AddModifier(moveSpeedModifier);
            // MaxHP is taken from the attribute's value after its modifiers have been applied.
            this.targetHealth.MaxHP = attribute.CurrentIntValue;
            this.targetHealth.CurrentHP = this.targetHealth.MaxHP;

            this.selfDamageData.silent = true;
            // The damage per tick is MaxHP over duration, so 30000 over 20 s is 1500 per tick.
            this.selfDamageData.damage = UnityEngine.Mathf.RoundToInt((float)this.targetHealth.MaxHP / this.m_duration);

        }
        catch (Exception ex)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to modify the hp of target {0} in battle effect tank. Exception: {1}", new object[]
				{
					base.name,
					ex
				});
            }
            // On failure the object is sent OnDeath, which reaches this component's own handler as
            // well; the rest of Activate still runs.
            ExecuteEvents.Execute<IDeath>(base.gameObject, null, (IDeath x, BaseEventData y) => { x.OnDeath(0, true); });
        }
        ZombieLogic zombie = base.gameObject.GetComponent<ZombieLogic>();
        if (zombie != null)
        {
            zombie.canAffectPhysicalEffect = false;
        }
        IChangeColorMod colorChanger = base.gameObject.GetComponent<IChangeColorMod>();
        if (colorChanger != null)
        {
            colorChanger.PushColorChange(this.colorMod);
        }
        this.battleController = SingleInstance<BattleController>.Instance;
        this.isActive = true;
    }

    private void Update()
    {
        if (!this.isActive)
        {
            return;
        }
        // Damage waits for more than selfDamage_interval seconds since the last tick, for HP above
        // 1000 and for the inStage state; ticks stop once HP is at or below 1000.
        if (UnityEngine.Time.time - this.selfDamage_lastTime > this.selfDamage_interval && this.targetHealth.CurrentHP > 1000 && this.battleController != null && this.battleController.CurrentBattleState == BattleController.State.inStage)
        {
            this.selfDamage_lastTime = Time.time;
            if (this.targetHealth != null)
            {
                // The damage is recomputed from the current MaxHP on each tick.
                this.selfDamageData.damage = UnityEngine.Mathf.RoundToInt((float)this.targetHealth.MaxHP / this.m_duration);
            }
            // The damage is delivered through the object's own IOnAppyDamage handlers.
            ExecuteEvents.Execute<IOnAppyDamage>(base.gameObject, null, (IOnAppyDamage x, BaseEventData y) =>
            {
                x.OnApplyDamage(this.selfDamageData, true);
            });
        }
    }

    void IDeath.OnDeath(int deadWay, bool random)
    {
        // The component is disabled first, so Update does nothing before Destroy takes effect.
        base.enabled = false;
        UnityEngine.Object.Destroy(this);
    }

    void IDeath.OnDisappear()
    {
    }
}
