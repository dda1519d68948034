/*
 * Extends the bell ultimate so each placed bell carries a pooled cannon guard whose range and
 * projectile multipliers grow with level. The Level setter turns on poison bullets from level 3
 * and stimulator removal from level 5. DecorateBell configures the guard, swaps it in for the bell
 * model, reparents it and then shrinks the bell.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_CannonGuard : Ultimate_Bell
{
	[Header("Cannon Guard")]
    public GameObject guard_prefab;
    public SkillGrowableValue_Float attackMulToProjectileDamage;
    public SkillGrowableValue_Float attackMulToProjectileDamage_tier2;
    public SkillGrowableValue_Float elemMulToProjectileDamage;
    public SkillGrowableValue_Float elemMulToProjectileDamage_tier2;
	public Vector3 guard_offset = new Vector3(0, 0.3f, 0);

	public float bell_scaleMultiplier = 0.7f;
	public int base_attackRange = 8;
	public int attackRangeIncrement = 2;
	public int attackRange_max = 20;

	[Header("Lvl 3-5 Poison Bullet")]
	public bool canAddPoisonEffect = false;
	
	[Header("Lvl 5+ Disable Stimulate")]
	public bool disableStimulator = false;
	
	[Header("Extra Projectiles")]
	public int extraProjectile_level = 10;

	public int AttackRange
	{
		get
		{
			// Level 1 gives 8, level 5 gives 8 + 4 × 2 = 16, and level 8 would give 22 but is
			// capped at 20.
			int attackRange = base_attackRange + (level-1) * attackRangeIncrement;
			attackRange = Mathf.Min(attackRange_max, attackRange);
			return attackRange;
		}
	}

	protected override float Bell_PlaceHolder_Radius
	{
		get
		{
			// The placement preview radius matches the guard's attack range.
			return AttackRange;
		}
	}

	public float AttackMulToProjectileDamage
	{
		get
		{
			// Sums the base and tier-2 growable values at the current level.
			return attackMulToProjectileDamage.finalValue(level) + attackMulToProjectileDamage_tier2.finalValue(level);
		}
	}

	public float ElementalMulToProjectileDamage
	{
		get
		{
			return elemMulToProjectileDamage.finalValue(level) + elemMulToProjectileDamage_tier2.finalValue(level);
		}
	}

	public override int Level
	{
		set
		{
			base.Level = value;
			if (level >= 3)
			{
				canAddPoisonEffect = true;
			}

			if (level >= 5)
			{
				disableStimulator = true;
			}
		}
        get
        {
            return base.Level;
        }
    }

    protected override void DecorateBell(GameObject bell)
	{
		base.DecorateBell(bell);
        var guardInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(guard_prefab, bell.transform.position, guard_prefab.transform.rotation);
        var cannonGuard = guardInstance.GetComponent<CannonGuard>();
        cannonGuard.canAddSpecialEffect = canAddPoisonEffect;
        cannonGuard.attackRange = AttackRange;
        cannonGuard.overrideAttackMulToDamage = AttackMulToProjectileDamage;
        cannonGuard.overrideElementMulToDamage = ElementalMulToProjectileDamage;

        // Extra projectiles unlock at extraProjectile_level, which is 10 by default.
        if (level >= extraProjectile_level)
        {
			cannonGuard.ActivateExtraProjectiles();
        }

        var ringLogic = bell.GetComponent<RingLogic>();
        ringLogic.ReplaceBell(guardInstance, guard_offset);

        var damagableBase = ringLogic.GetComponent<DamagableLogic>();
        damagableBase.headTransform.Translate(Vector3.up * 1.0f, Space.World); //to make zombie look at the bullet shoot from guy's body, instead of leg

        guardInstance.transform.SetParent(guardInstance.transform.parent.parent); //reparent to remove the effect of the scale on bell

        // Applied after the reparent, so only the bell shrinks and the guard keeps its size.
        bell.transform.localScale *= bell_scaleMultiplier;

        if (disableStimulator)
        {
            // From level 5 the bell loses its StimulatorLogic component; a bell without one is
            // left as it is.
            var stimulator = bell.GetComponent<StimulatorLogic>();
            if (stimulator != null)
            {
                Destroy(stimulator);
            }
        }
	}
}
