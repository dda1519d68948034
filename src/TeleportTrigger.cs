/*
 * Passes a pinball that enters this trigger to the TeleportPortal on the parent object, if the
 * collider is on the ball layer and tagged as the player. Disabled portals ignore it, and portals
 * with onlySuckInMainBall ignore balls marked as clones.
 */
using UnityEngine;

public class TeleportTrigger : MonoBehaviour
{
    TeleportPortal portal;

	void Start()
	{
        portal = transform.parent.GetComponent<TeleportPortal>();
	}

	void OnTriggerEnter(Collider other)
	{
        if (portal == null)
        {
            // Looked up again in case Start hasn't run yet or the parent had no portal then.
            portal = transform.parent.GetComponent<TeleportPortal>();
        }
		if (other.gameObject.HasLayer(GlobalSettings.ballLayer) && other.gameObject.CompareTag(GlobalSettings.tag_player))
		{
			PinballPhysicalLogic pinball = other.GetComponent<PinballPhysicalLogic>();
            PinballGameLogic pinballGame = other.GetComponent<PinballGameLogic>();
            if (pinball != null && portal != null && portal.enabled)
            {
                if (portal.onlySuckInMainBall)
                {
                    if (!pinballGame.IsClone)
                    {
                        portal.OnBallEnter(pinball);
                    }
                }
                else
                {
                    portal.OnBallEnter(pinball);
                }
            }
		}
	}
}
