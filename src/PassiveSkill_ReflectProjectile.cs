/*
 * Sets up a ReflectProjectileController from the skill level and adjusts the damage the ship
 * takes. The Level setter pushes block count, reflect options and interval into the controller.
 * From level 5, damage from ammo is cut before it is applied to a hero, and at level 10
 * accumulated hero damage recharges the controller.
 */
using UnityEngine;

public class PassiveSkill_ReflectProjectile : PassiveSkill
{
    // This script should be put under ship

    public ReflectProjectileController controller;
    public int baseInterval = 20;
    public int intervalReduction = -3;

    // L5: Damage taken from projectiles is reduced by x%
    bool activeDamageReduction { get { return level >= 5; } }
	float damageReductionMultiplier
	{
		get
		{
			switch (level)
			{
				case 5:return 0.1f;
				case 6: return 0.15f;
				case 7: return 0.2f;
				case 8: return 0.25f;
				case 9: return 0.3f;
				case 10: return 0.35f;
				default: return 0;
			}
		}
	}

	// L10: Taking enough damage recharges the controller.
	bool activeInstantCharge { get { return level >= 10; } }
    public float instantChargeThreshold;

	int reflectDamageMultiplier
	{
		get
		{
			switch (level)
			{
				case 3: return 10;
				case 4: return 20;
				case 5: return 30;
				case 6: return 40;
				case 7: return 50;
				case 8: return 60;
				case 9: return 70;
				case 10: return 80;
				default: return 0;
			}
		}
	}
	float currentDamageSuffered;
	/// <summary>
	/// With the defaults, level 1 gives 20, level 3 gives 14, and level 5 and above give 8.
	/// </summary>
	float Interval { get { return baseInterval + (Mathf.Min(5, level) - 1) * intervalReduction; } }

	public override int Level
	{
		get
		{
			return base.Level;
		}

		set
		{
			base.Level = value;

			// Levels below 3 write nothing here, so these controller fields keep whatever values
			// they already held.
			if (level >= 3)
			{
                controller.maxBlockAmount = 2;
                controller.reflectToAttacker = true;
                controller.reflectDamageMultiplier = reflectDamageMultiplier;
			}

			if (level >= 5)
			{
				controller.maxBlockAmount = 3;
			}

            controller.interval = Interval;
        }
	}

	void OnEnable()
	{
        if (controller != null) { controller.gameObject.SetActive(true); }

        DamagableShip.beforeApplyDamageToHero += DamagableShip_beforeApplyDamageToHero;

		DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
	}

	private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData cdd)
	{
		if (activeInstantCharge)
		{
			currentDamageSuffered += cdd.damage;
			// At most one recharge happens per hit. With a threshold of 100, 90 stored plus a hit
			// of 50 gives 140, which means one recharge and 40 carried over.
			if (currentDamageSuffered > instantChargeThreshold)
			{
				currentDamageSuffered -= instantChargeThreshold;
				controller.Recharge();
			}			
		}
	}

	
	private void DamagableShip_beforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo)
	{
		if (activeDamageReduction)
		{
			GenericAmmo ammo = damageData.source.GetComponent<GenericAmmo>();
			if (ammo != null)
			{
				// At level 7 the multiplier is 0.2, so a 100 damage projectile hit becomes 80.
				float dmg = damageData.damage * (1 - damageReductionMultiplier);
				damageData.damage = Mathf.RoundToInt(dmg);
			}
		}
	}

	void OnDisable()
	{
		if (controller!=null) { controller.gameObject.SetActive(false); }

		DamagableShip.beforeApplyDamageToHero -= DamagableShip_beforeApplyDamageToHero;
		DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
	}
}
