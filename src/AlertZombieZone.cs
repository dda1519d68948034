/*
 * Trigger zone that stays inert until DelayedActivate re-enables its collider after the given
 * number of seconds. From then on, any enemy-layer collider entering it has its path cleared and
 * is alerted toward target, which falls back to the battle's ShipStim when unset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlertZombieZone : MonoBehaviour
{
    public GameObject target;

    void Awake()
    {
        GetComponent<Collider>().enabled = false;
    }

    public void DelayedActivate(int delay)
    {
        StartCoroutine(DelayedActivateCoroutine(delay));
    }

    IEnumerator DelayedActivateCoroutine(int delay)
    {
        yield return new WaitForSeconds(delay);
        GetComponent<Collider>().enabled = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            if (target == null)
            {
                target = BattleController.Instance.ShipStim;
            }
            other.GetComponent<IPathMovable>().SetPath(null);
            other.GetComponent<ZombieLogic>().Alert(target, true);
        }
    }
}
