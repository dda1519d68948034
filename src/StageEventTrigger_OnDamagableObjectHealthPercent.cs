/*
 * Fires the stage trigger each time a listed object's health falls below one of the shared
 * threshold fractions. Each object gets a pair that subscribes to its damage delegate and
 * remembers which thresholds it has already fired.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageEventTrigger_OnDamagableObjectHealthPercent : StageEventTrigger
{
	[Header("Trigger Conditions")]
	public DamagableLogic[] objectsThatCanTrigger;
	public float[] triggerPercentages;

	public List<DamagablePercentagePair> triggerableList;

	void OnEnable()
	{
		// A fresh list of pairs is built on every enable, so the record of fired thresholds starts
		// over each time.
		triggerableList = new List<DamagablePercentagePair>();
		for(int i=0;i<objectsThatCanTrigger.Length;i++)
		{
			triggerableList.Add( new DamagablePercentagePair(objectsThatCanTrigger[i],triggerPercentages, this) );
		}
	}

	void OnDisable()
	{
		for(int i=0;i<triggerableList.Count;i++)
		{
			triggerableList[i].removeListener();
		}
	}

	public class DamagablePercentagePair
	{
		public DamagableLogic myDamagableLogic;
		public float[] triggerPercentages;
		public List<float> triggeredPercentages = new List<float>();

		StageEventTrigger_OnDamagableObjectHealthPercent myStageEventTrigger;

		public DamagablePercentagePair(DamagableLogic dl, float[] triggerList, StageEventTrigger_OnDamagableObjectHealthPercent eventTrigger)
		{
			myDamagableLogic = dl;
			triggerPercentages = triggerList;
			myDamagableLogic.delegateOnDamaged += OnDLDamaged;
			myStageEventTrigger = eventTrigger;
		}

		void OnDLDamaged (DamagableLogic dl, CalculatedDamageData data)
		{
			for(int i=0;i<triggerPercentages.Length;i++)
			{
				// The comparison is strict and uses a fraction, so thresholds are between 0 and 1.
				// Example: thresholds {0.75, 0.5}, MaxHP 100, one hit from 80 to 40 gives 0.4,
				// which fires OnTrigger twice in that call. Health of exactly 50 does not fire
				// 0.5.
				if(healthPercent() < triggerPercentages[i] && !triggeredPercentages.Contains(triggerPercentages[i]))
				{
					triggeredPercentages.Add(triggerPercentages[i]);
					myStageEventTrigger.OnTrigger();
				}
			}
		}

		public float healthPercent()
		{
			return (float)myDamagableLogic.CurrentHP/(float)myDamagableLogic.MaxHP;
		}

		public void removeListener()
		{
			myDamagableLogic.delegateOnDamaged -= OnDLDamaged;
		}
	}
}
