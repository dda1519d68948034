/*
 * Listens to the static chest-opened event and fires the stage trigger when a listed chest opens.
 * The listed chests are tracked by GameObject instance ID. The trigger style decides whether it
 * fires once all chests are open, once for the first chest, or every time a chest opens.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageEventTrigger_OnChestOpened : StageEventTrigger
{
	[Header("Trigger Conditions")]
	public triggerStyle TriggerStyle;

	public enum triggerStyle
	{
		trigger_allChestsOpened,
		trigger_anyChestOpened_Once,
		trigger_anyChestOpened_Multi,
	}

	public TreasureLogic[] objectsThatCanTrigger;

	Dictionary<int,TreasureLogic> objectList = new Dictionary<int, TreasureLogic>();

	void OnEnable()
	{
		TreasureLogic.OnTreasureOpened += TreasureLogic_OnTreasureOpened;
		for(int i=0;i<objectsThatCanTrigger.Length;i++)
		{
			// Duplicate entries are skipped. The dictionary is never cleared, so enabling the
			// component again adds nothing new.
			if(!objectList.ContainsKey(objectsThatCanTrigger[i].gameObject.GetInstanceID()))
				objectList.Add (objectsThatCanTrigger[i].gameObject.GetInstanceID(),objectsThatCanTrigger[i]);
		}
	}

	void OnDisable()
	{
		TreasureLogic.OnTreasureOpened -= TreasureLogic_OnTreasureOpened;
	}

	void TreasureLogic_OnTreasureOpened (GameObject gameObject,GameObject droppedItem)
	{
		if(isInList(gameObject))
		{
			if(TriggerStyle == triggerStyle.trigger_allChestsOpened)
			{
				for(int i=0;i<objectsThatCanTrigger.Length;i++)
				{
					// A chest reference that is null, including a destroyed Unity object, counts
					// as opened, so removed chests cannot block the all-opened trigger.
					if(!isOpened(objectsThatCanTrigger[i]))
						return;
				}
				OnTrigger();
			}
			else if(TriggerStyle == triggerStyle.trigger_anyChestOpened_Once)
			{
				// hasTriggered is also set by any earlier OnTrigger call, so this style fires at
				// most once for the lifetime of the component.
				if(hasTriggered)
					return;
				OnTrigger();
			}
			else if(TriggerStyle == triggerStyle.trigger_anyChestOpened_Multi)
			{
				OnTrigger();
			}
		}
	}

	bool isInList(GameObject sender)
	{
		return objectList.ContainsKey(sender.GetInstanceID());
	}

	bool isOpened(TreasureLogic tl)
	{
		if(tl == null)
		{
			return true;
		}
		return tl.IsOpened;
	}
}
