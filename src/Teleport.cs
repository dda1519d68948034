/*
 * Links two child TeleportPortal components and moves pinballs between them. A ball entering one
 * portal is paused and hidden for teleportTime, then reappears at the other portal and travels
 * along that portal's forward direction at its old speed. Balls in transit are kept in balls, so
 * the same ball can't be teleported twice and the portals stay active until the last one has left.
 * Start has to run before any entry arrives, because it fills the portal array and the list;
 * switching hero cancels every transfer in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Teleport : MonoBehaviour
{
	[NonSerialized]
	public TeleportPortal[] portal;
	WaitForSeconds waitForTeleport;
	WaitForSeconds waitForBallExitPortal;

	float teleportTime = 2f;
	float ballExitPortalTime = 0.5f;

	List<GameObject> balls;

	void OnEnable()
	{
        HeroSequence.OnSwitchedHero += HandleOnSwitchHero;
	}

	void OnDisable()
	{
        HeroSequence.OnSwitchedHero -= HandleOnSwitchHero;
	}

	void Start()
	{
		// Children 0 and 1 must each hold a TeleportPortal, and each portal's ID matches its array
		// index.
		portal = new TeleportPortal[2];
		portal[0] = transform.GetChild(0).GetComponentInChildren<TeleportPortal>();
		portal[0].ID = 0;
		portal[1] = transform.GetChild(1).GetComponentInChildren<TeleportPortal>();
		portal[1].ID = 1;
		waitForTeleport = new WaitForSeconds(teleportTime);
		waitForBallExitPortal = new WaitForSeconds(ballExitPortalTime);
		balls = new List<GameObject>();
	}

	public void OnBallEnterPortal(int portalID, GameObject ball)
	{
		if (portalID > 1 || portalID < 0)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
			{
				Debug.LogError(string.Format("Failed to handle ball enter portal. Invalid portal ID {0}",portalID));
			}
		}

        // A ball already in transit is ignored until it is removed from balls after leaving the
        // exit.
        if (balls.Contains(ball))
        {
            return;
        }

		try
		{
			portal[0].Activate();
			portal[1].Activate();
            

            if (!balls.Contains(ball))
            {
                balls.Add(ball);
            }

			// 1 - portalID maps entry 0 to exit 1 and entry 1 to exit 0.
			TeleportPortal exit = portal[1 - portalID];

			PinballPhysicalLogic pinball = ball.GetComponent<PinballPhysicalLogic>();
			// Only the speed is kept; the exit portal's normal sets the new direction.
			float lastVelocity = pinball.MyRigidBody.velocity.magnitude;
			StartCoroutine(ProcessTeleport(pinball, exit, lastVelocity));
		}
		catch (Exception e)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
			{
				Debug.LogError("Failed to process teleport. Error Unknown. " + e.ToString());
			}
		}
	}

	IEnumerator ProcessTeleport(PinballPhysicalLogic pinballPhysic, TeleportPortal exit, float lastVelocity)
	{
		pinballPhysic.PausePhysic();
		pinballPhysic.gameObject.SetActive(false);
		yield return waitForTeleport;
		pinballPhysic.gameObject.SetActive(true);
		pinballPhysic.transform.position = exit.SpawnBallPosition;
		pinballPhysic.UnpausePhysic();
		// For example, a speed of 10 leaving a portal that faces +Z gives a velocity of (0, 0,
		// 10).
		pinballPhysic.MyRigidBody.velocity = lastVelocity * exit.PortalNormal;
		// Waiting here keeps the ball in balls for a moment, so it can't re-enter right after it
		// exits.
		yield return waitForBallExitPortal;
        balls.Remove(pinballPhysic.gameObject);
		// The portals switch off only when no ball is left in transit.
		if (balls.Count == 0)
		{
			portal[0].Deactivate();
			portal[1].Deactivate();
		}
	}

    private void HandleOnSwitchHero(Hero hero)
    {
        // Stops every pending transfer, then unpauses each tracked ball (including hidden ones)
        // and removes it through OnDisappear.
        StopAllCoroutines();
        for (int i = 0; i < balls.Count; i++)
        {
            balls[i].GetComponent<PinballPhysicalLogic>().UnpausePhysic();
            balls[i].GetComponent<PinballGameLogic>().OnDisappear();
        }
        balls.Clear();
        portal[0].Deactivate();
        portal[1].Deactivate();
    }
}
