/*
 * Plays the kick-ball animation on request unless the character is dead.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeavyzAnimLogic : ZombieAnimLogic
{
	public void OnAnimKickball(bool righthand = true)
	{
		if (!health.IsDead)
		{
			anim.Play("KickBall");
		}
	}
}
