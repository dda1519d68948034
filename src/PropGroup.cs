/*
 * Sends OnDeath(0, true) through ExecuteEvents to each direct child that handles IDeath.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic; //List
using UnityEngine.EventSystems;

public class PropGroup : MonoBehaviour {

	public void KillAllDamagable()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			GameObject go = transform.GetChild(i).gameObject;
			ExecuteEvents.Execute<IDeath>(go, null, (x,y) => x.OnDeath(0, true));
		}
	}

}
