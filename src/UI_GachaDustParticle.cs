using System;
using UnityEngine;

/// <summary>
/// One dust particle that flies in a straight line to its target in world space. The attractor
/// calls updatePosition each frame. Once flightDuration has passed, the particle adds its value to
/// the gacha reward counter, removes itself from the attractor and destroys its object.
/// </summary>
public class UI_GachaDustParticle
{
	public UI_GachaDustParticle(GameObject _obj, UI_GachaRewardDustAttractor _attractor, Vector3 startPos, Vector3 endPos, float _flightDuration, int _value)
	{
		this.myObject = _obj;
		this.attractor = _attractor;
		this.startPosition = startPos;
		this.endPosition = endPos;
		this.creationTime = Time.time;
		this.flightDuration = _flightDuration;
		this.value = _value;
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(this.myObject);
	}

	public void updatePosition()
	{
		// After its object has been destroyed, the particle does nothing.
		if (this.myObject != null)
		{
			// Lerp clamps progress to 1, so the last frame lands exactly on endPosition.
			this.myObject.transform.position = Vector3.Lerp(this.startPosition, this.endPosition, (Time.time - this.creationTime) / this.flightDuration);
			if (Time.time - this.creationTime > this.flightDuration)
			{
				this.OnDestinationReached();
			}
		}
	}

	public void OnDestinationReached()
	{
		SingleInstance<UI_GachaReward10Panel>.Instance.genericNumberCounter.addAmount(this.value);
		this.attractor.removeParticle(this);
		UnityEngine.Object.Destroy(this.myObject);
	}

	public GameObject myObject;

	public UI_GachaRewardDustAttractor attractor;

	public Vector3 startPosition;

	public Vector3 endPosition;

	public float creationTime;

	public float flightDuration;

	public int value;
}
