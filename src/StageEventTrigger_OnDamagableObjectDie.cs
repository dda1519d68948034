/*
 * Listens to the static damagable-death event and fires the stage trigger when a listed object
 * dies. The trigger style decides whether it fires once every object has died, once for the first
 * death, or on each death.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageEventTrigger_OnDamagableObjectDie : StageEventTrigger
{
	[Header("Trigger Conditions")]
	public triggerStyle TriggerStyle;

	public enum triggerStyle
	{
		trigger_allObjectsDestroyed,
		trigger_anyObjectDestroyed_Once,
		trigger_anyObjectDestroyed_Multi,
	}

	public DamagableLogic[] objectsThatCanTrigger;

	Dictionary<int,DamagableLogic> objectList = new Dictionary<int, DamagableLogic>();

	void OnEnable()
	{
		DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
		for(int i=0;i<objectsThatCanTrigger.Length;i++)
		{
			// Keys on the DamagableLogic component's instance ID, not its GameObject's. This
			// matches the sender that the death event passes. Duplicates are skipped.
			if(!objectList.ContainsKey(objectsThatCanTrigger[i].GetInstanceID()))
				objectList.Add (objectsThatCanTrigger[i].GetInstanceID(),objectsThatCanTrigger[i]);
		}
	}

	void OnDisable()
	{
		DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
	}

	void DamagableLogic_OnDamagableObjectDie (DamagableLogic sender)
	{
		if(isInList(sender))
		{
			if(TriggerStyle == triggerStyle.trigger_allObjectsDestroyed)
			{
				for(int i=0;i<objectsThatCanTrigger.Length;i++)
				{
					// A null or destroyed reference counts as dead and does not block the trigger.
					if(!isDestroyed(objectsThatCanTrigger[i]))
						return;
				}
				OnTrigger();
			}
			else if(TriggerStyle == triggerStyle.trigger_anyObjectDestroyed_Once)
			{
				// Once OnTrigger has run for any reason, later deaths are ignored.
				if(hasTriggered)
					return;
				OnTrigger();
			}
			else if(TriggerStyle == triggerStyle.trigger_anyObjectDestroyed_Multi)
			{
				OnTrigger();
			}
		}
	}

	bool isInList(DamagableLogic sender)
	{
		return objectList.ContainsKey(sender.GetInstanceID());
	}

	bool isDestroyed(DamagableLogic dl)
	{
		if(dl == null)
		{
			return true;
		}
		return dl.IsDead;
	}
}
