/*
 * Forwards each public call to the boss logic, spell caster or damage handler that Awake finds on
 * the parent objects. Paired _R and _L methods differ only in the side flag, which is true for the
 * right hand. Most handlers call into the boss components without checking them for null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BossIronMaskAnimCallback : ZombieAnimCallback
{
	private HeavyZLogic boss;
	private HeavyZSpellCaster bossSpellCaster;
	private HeavyZDamagableLogic bossDamagable;

	protected override void Awake()
	{
		boss             = this.GetComponentInParent<HeavyZLogic>();
		bossSpellCaster  = this.GetComponentInParent<HeavyZSpellCaster>();
		bossDamagable    = this.GetComponentInParent<HeavyZDamagableLogic>();
	}

	public void OnBreakTielianAnimCompelted()
	{
		if (boss != null)
		{
			boss.BreakTielian();
		}
	}

	public void BreakTielianCompleted()
	{
		// Looks up the damage handler on the boss's own object instead of using the cached parent
		// lookup.
		boss.GetComponent<HeavyZDamagableLogic>().BreakTielianComplete();
	}

	public void OnHeavyGrunt()
	{
		boss.HeavyGruntSoundEffect();
	}

	public void OnLightGrunt()
	{
		boss.LightGruntSoundEffect();
	}

	public void OnChainBreak()
	{
		boss.BreakChainSoundEffect();
	}

	public void OnJumpInAirToBreakChain()
	{
		boss.JumpSoundEffect();
	}

	public void OnLand()
	{
		boss.LandSoundEffect();
	}

	/// <summary>
	/// Starts the boss smash for the right side (false) only while none is running; the sound and
	/// RightSmash with the order run in every case. The left handler does the same with true.
	/// </summary>
	public void OnRightHandSmashedGround(int order)
	{
		if (boss != null && !bossSpellCaster.isSmashingGround)
		{
			boss.SmashGround(false);
		}
		boss.SmashGroundSoundEffect();

		bossSpellCaster.RightSmash(order);
	}

	public void OnLeftHandSmashedGround(int order)
	{
		if (boss != null && !bossSpellCaster.isSmashingGround)
		{
			boss.SmashGround(true);
		}
		boss.SmashGroundSoundEffect();

		bossSpellCaster.LeftSmash(order);
	}

	public void SmashGroundFinish()
	{
		bossSpellCaster.SmashGroundFinish();
	}

	public void OnStruggle()
	{
		if (boss != null)
		{
			boss.HeavyGruntSoundEffect();
		}
	}

	public void OnWalkAnimCompleted()
	{
		if (boss != null)
		{
			boss.StepOnGround();
		}
	}

	public void ThrowBallStart()
	{
		bossSpellCaster.ThrowBallStart();
	}

	public void ThrowBallComplete()
	{
		bossSpellCaster.ThrowBallComplete();
	}

	/// <summary>
	/// The int is cast directly to PrepareThrowZombieState, so it must match one of that enum's
	/// values.
	/// </summary>
	public void PrepareThrowZombie_R(int state)
	{
		bossSpellCaster.PrepareThrowZombie((HeavyZSpellCaster.PrepareThrowZombieState)state, true);
	}

	public void PrepareThrowZombie_L(int state)
	{
		bossSpellCaster.PrepareThrowZombie((HeavyZSpellCaster.PrepareThrowZombieState)state, false);
	}

	public void PrepareThrowZombieFinished_R()
	{
		bossSpellCaster.PrepareThrowZombieFinished(true);
	}

	public void PrepareThrowZombieFinished_L()
	{
		bossSpellCaster.PrepareThrowZombieFinished(false);
	}

	public void ThrowZombie_R()
	{
		bossSpellCaster.ThrowZombie(true);
	}

	public void ThrowZombie_L()
	{
		bossSpellCaster.ThrowZombie(false);
	}

	public void FallDown(int heavy)
	{
		bossDamagable.FallDownOnDeath(heavy);
	}

	public void OnKickBallFinished()
	{
		bossSpellCaster.KickBall();
	}
}
