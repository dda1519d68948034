/*
 * Extends the bell ultimate by upgrading each placed bell by level: aoe ringing from level 3, an
 * oil barrel in place of the bell model from level 5, damage absorption and reflection from
 * reflect_level, and timed invulnerability. The Level setter turns on the oil flag, and
 * DecorateBell reads the level-based properties when it decorates a bell.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_BlackSmith : Ultimate_Bell
{
	[Header("Invulnerable Time")]
	public SkillGrowableValue_Float invulnerableTime;
	public int invulnerableTime_max = 10;
	public SkillGrowableValue_Float aoe_damage_tier2;

	[Header("Lvl 3-5 aoe damage")]
	public float aoe_baseDamageMultiplier = 0.5f;
	public float aoe_damageIncrement = 0.5f;

	[Header("Lvl 5 oil barrel")]
	public bool replaceBellWithOil = false;
	public GameObject barrel_oil_prefab = null;
	public SkillGrowableValue_Float reflect_absorbedDamageMul;
	public SkillGrowableValue_Float reflect_reflectDamageMul;

	[Header("Reflect Damage")]
	public int reflect_level = 10;

	public float InvulnerableTime
	{
		get
		{
			// Capped at invulnerableTime_max; a grown value of 12 returns 10 with the default cap.
			return Mathf.Min(invulnerableTime.finalValue(level), invulnerableTime_max);
		}
	}

	public float Aoe_damageMultiplier
	{
		get
		{
			if(level < 3)
			{
				return 0.0f;
			}
			else
			{
				// With the defaults, level 4 gives 0.5 + 1 × 0.5 = 1.0, plus the tier-2 value for
				// level 4.
				return aoe_baseDamageMultiplier + (level - 3) * aoe_damageIncrement + aoe_damage_tier2.finalValue(level);
			}
		}
	}

	public override int Level
	{
		set
		{
			base.Level = value;
			if (level >= 5)
			{
				replaceBellWithOil = true;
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
		var ringLogic = bell.GetComponent<RingLogic>();

        if (replaceBellWithOil)
		{
			GameObject barrel_oil_instance = Instantiate(barrel_oil_prefab, bell.transform.position, barrel_oil_prefab.transform.rotation);
			ringLogic.ReplaceBell(barrel_oil_instance, Vector3.down * 1.2f, true);
			var oilCol = barrel_oil_instance.GetComponent<CapsuleCollider>();
			if(oilCol != null)
			{
				oilCol.radius = 1;
			}
			var damagable = bell.GetComponent<DamagablePropLogic>();

			if (level >= reflect_level)
			{
			damagable.beforePropDamagedDelegate += BeforePropDamaged;
			}

            // When the bell's prop dies, the barrel also receives OnDeath, unless it has already
            // been destroyed.
            damagable.delegateOnDeath += (obj) =>
            {
                if (barrel_oil_instance != null)
                {
                    ExecuteEvents.Execute<IDeath>(barrel_oil_instance, null, (x, y) => x.OnDeath());
                }
            };
		}


        ringLogic.stimulateDamageMultiplier = Aoe_damageMultiplier;
        // The |= keeps aoe on if the base bell already enabled it, so a zero multiplier below
        // level 3 does not turn it off.
        ringLogic.doAoeDamage |= Aoe_damageMultiplier > 0;
		
		/// <summary>
		/// Invulnerable Time
		/// </summary>
		if(InvulnerableTime > 0)
		{
			ExecuteEvents.Execute<IInvulnerable>(bell, null, (x, y) => x.EnterInvulnerable(InvulnerableTime));
		}
	}

    void BeforePropDamaged(DamagablePropLogic damagableProp, ref CalculatedDamageData damageData)
    {
		// For example, 100 damage with an absorb multiplier of 0.3 removes 30 and leaves 70; a
		// reflect multiplier of 2 then sends 60 back.
		int absorbedDamage = Mathf.RoundToInt(damageData.damage * reflect_absorbedDamageMul.finalValue(level));
		
		damageData.damage -= absorbedDamage;
		
        // Only zombie damage from an enemy-layer source is reflected; the reduction above applies
        // to all damage.
        if (DamageCalculator.IsDamageFromZombie(damageData) && damageData.source.HasLayer(GlobalSettings.enemyLayer))
        {
			int reflectDamage = Mathf.RoundToInt(absorbedDamage * reflect_reflectDamageMul.finalValue(level));
			
			CalculatedDamageData reflectDamageData = new CalculatedDamageData(reflectDamage, Relation.none, false, gameObject);
			
			
			// The reflected damage is all physical.
			reflectDamageData.physicalDamage = reflectDamageData.damage;
			
			ExecuteEvents.Execute<IOnAppyDamage>(damageData.source, null, (x, y) => x.OnApplyDamage(reflectDamageData, true));
        }
    }
}
