/*
 * When a ball-layer collider enters this trigger, the parent object's IDeath handlers receive
 * OnDeath(0).
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SuicideBombSubtrigger : MonoBehaviour {

	private void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.HasLayer(GlobalSettings.ballLayer))
		{
            ExecuteEvents.Execute<IDeath>(transform.parent.gameObject, null, (x, y) => {
                x.OnDeath(0);
            });
		}
	}
}
