/*
 * A serializable chance counter kept within 0 to maxValue; with the default modifiers, success
 * lowers it by one and failure raises it by one.
 */
using System;
using UnityEngine;

[Serializable]
public class Weight
{
	public int currentValue;
	public int maxValue = 100;
	public int valueMod_succss = -1;
	public int valueMod_fail = 1;

	public bool CompareValue (int randomValue)
	{
		// A roll passes when it is at or below the counter, so with currentValue 30 the rolls 0 to
		// 30 succeed.
		return randomValue <= currentValue;
	}

	public void OnSuccess ()
	{
		currentValue += valueMod_succss;
		currentValue = Mathf.Clamp(currentValue, 0, maxValue);
	}

	public void OnFail ()
	{
		currentValue += valueMod_fail;
		currentValue = Mathf.Clamp(currentValue, 0, maxValue);
	}
}
