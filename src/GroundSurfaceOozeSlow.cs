/*
 * Caps the speed of a ball on an ooze patch each physics step, with a cap that depends on the
 * ball's heading. When an explosion at least as strong as the patch's clean level hits it, an
 * active patch credits research progress and is switched off. Awake reads research upgrades as
 * percentages and may raise both caps, and FixedUpdate then clamps the ball held in ballInTouch
 * through GetMinVelocity.
 */
using UnityEngine;

public class GroundSurfaceOozeSlow : GroundSurfaceObject
{
	public float ballVelocityMinDown = 12f;

	public float ballVelocityMinUp = 20f;

	protected float bonusEffect, bonusVelocityMinDown, bonusVelocityMinUp;

	protected override void Awake()
	{
		base.Awake();
		surfaceID = "oozeSlow";
		bonusDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_ooze_slow, upgradeType.ooze_slow_duration) / 100f;
		bonusEffect = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_ooze_slow, upgradeType.ooze_slow_effect) / 100f;
		if (bonusEffect > 0)
		{
			// Moves the base value toward 65 by the effect fraction: with 12 and an effect of 0.5,
			// (1 - (1 - 12/65) * 0.5) * 65 = 38.5. With no effect these fields stay 0, so the base
			// values win in GetMinVelocity.
			bonusVelocityMinDown = (1f - (1f - ballVelocityMinDown / 65f) * (1f - bonusEffect)) * 65f;
			bonusVelocityMinUp = (1f - (1f - ballVelocityMinUp / 65f) * (1f - bonusEffect)) * 65f;
		}
	}

	void FixedUpdate()
	{
		if (ballInTouch != null)
		{
			// A ball deactivated while touching is released by running the exit handler here and
			// clearing ballInTouch.
			if (ballInTouch.gameObject != null && ballInTouch.gameObject.activeSelf == false)
			{
				Collider col = ballInTouch.GetComponent<Collider>();
				if (col != null)
                    OnTriggerExit(col);
                ballInTouch = null;
				return;
			}

			Rigidbody ball = ballInTouch.MyRigidBody;

			// Only speeds at or above the heading's value are changed: the ball keeps its
			// direction and takes exactly that speed, so slower balls pass unchanged.
			if (IsBallVelocityLowerThanMinThreshold(ball) == false)
			{
				float minVelocity = GetMinVelocity(ball.velocity);

				ball.velocity = ball.velocity.normalized * minVelocity;
			}
		}
	}

	private float GetMinVelocity(Vector3 ballVel)
	{
		// Moving straight along -z gives an angle of 0 and the up value, and moving along +z gives
		// 180 and the down value. Moving sideways gives 90 and the halfway value, which is 16 with
		// the defaults.
		float angle = Vector3.Angle(Vector3.back, ballVel);

		float t = angle / 180f;

		return Mathf.Lerp(Mathf.Max(ballVelocityMinUp, bonusVelocityMinUp), Mathf.Max(ballVelocityMinDown, bonusVelocityMinDown), t);
	}

	private bool IsBallVelocityLowerThanMinThreshold(Rigidbody ball)
	{
		float minVelocity = GetMinVelocity(ball.velocity);

		return ball.velocity.sqrMagnitude < minVelocity * minVelocity;
	}

    public override void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
    {
        // Cleaning weaker than cleanOozeLevel is ignored entirely. Otherwise an active patch
        // credits one unit of research before being switched off.
        if(cleanLevel < cleanOozeLevel)
        {
            return;
        }

		if (isActive)
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_slow).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_slow));
		
		SetActive(false);

        base.OnAffectedByExplosion(explosion, cleanLevel);
    }

    public override void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
    {
        if(cleanLevel < cleanOozeLevel)
        {
            return;
        }

		if (isActive)
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_slow).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_slow));
		
        SetActive(false);

        base.OnAffectedByExplosion(elementType, cleanLevel);
    }
}
