/*
 * Decides whether a ball hitting a shielded object is blocked. It compares the object's forward
 * axis with the flat direction from the object to the ball's last recorded position. A hit within
 * ignoredBallHitAngle of forward sends IBallHit to the shield, raises OnShieldBlock and returns
 * false; any other hit raises OnShieldNotBlock and returns true.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
public class ShieldBallHitModifer : BallHitModifier
{
	public static event Action<GameObject> OnShieldBlock;
	public static event Action<GameObject> OnShieldNotBlock;
	public GameObject owner;
	public GameObject shield;
	public float ignoredBallHitAngle = 90f;
	public override bool ModifyBallHitEffect(GameObject hitObject, GameObject ball, Vector3 ballHitPosition)
	{
		// During fever the angle test is skipped and neither event is raised.
		if (BattleController.Instance.feverManager.InFever)
		{
			return true;
		}
		Vector3 ballVelocity = ball.GetComponent<PinballPhysicalLogic>().LastestPastFrame - hitObject.transform.position;
		// Zeroing y keeps the angle in the horizontal plane, so height differences do not change
		// the result.
		ballVelocity.y = 0;
		Vector3.Normalize(ballVelocity);
		float angle = Vector3.Angle(hitObject.transform.forward, ballVelocity);
		Vector3 colPos = hitObject.transform.position;
		if(angle < ignoredBallHitAngle)
		{
			if (shield != null)
			{
				ExecuteEvents.Execute <IBallHit>(shield.gameObject, null, (x, y) => x.OnBallHit(ball.GetComponent<Collider>(), ballHitPosition));
			}
			if (OnShieldBlock != null)
			{
				OnShieldBlock(owner);
			}
			return false;
		}
		else
        {
			if (OnShieldNotBlock != null)
			{
				OnShieldNotBlock(owner);
			}
			return true;
        }
	}
}
