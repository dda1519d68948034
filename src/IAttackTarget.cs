/*
 * Sets an attack target, returning a bool result, and reads it back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IAttackTarget
{
	bool SetAttackTarget(GameObject target);
	
	GameObject AttackTarget {get;}
}
