using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the active dust particles and moves them all from one coroutine, which createParticle
/// starts when none is running and which ends when the list empties. skip credits every particle at
/// once. Disabling destroys the particles without crediting their values.
/// </summary>
public class UI_GachaRewardDustAttractor : MonoBehaviour
{
	public bool IsRunning
	{
		get
		{
			return this.isRunning;
		}
	}

	public void skip()
	{
		// Iterates backwards because OnDestinationReached removes each particle from this list.
		for (int i = this.particleList.Count - 1; i >= 0; i--)
		{
			UI_GachaDustParticle particle = this.particleList[i];
			particle.OnDestinationReached();
			particle.Destroy();
		}
	}

	public void OnDisable()
	{
		// Resetting the flag lets the next createParticle start a new update loop.
		this.isRunning = false;
		for (int i = 0; i < this.particleList.Count; i++)
		{
			this.particleList[i].Destroy();
		}
		this.particleList.Clear();
	}

	public void createParticle(GameObject particlePrefab, Transform parent, Vector3 startPosition, Vector3 endPosition, float flightDuration, int value)
	{
		GameObject particle = UnityEngine.Object.Instantiate<GameObject>(particlePrefab, parent, false);
		particle.transform.position = startPosition;
		particle.transform.localScale = Vector3.one;
		UI_GachaDustParticle item = new UI_GachaDustParticle(particle, this, startPosition, endPosition, flightDuration, value);
		this.particleList.Add(item);
		if (!this.isRunning)
		{
			base.StartCoroutine(this.particleCoroutine());
		}
	}

	private IEnumerator particleCoroutine()
	{
		this.isRunning = true;
		while (this.particleList.Count > 0)
		{
			// Particles remove themselves from this list when they arrive.
			for (int i = 0; i < this.particleList.Count; i++)
			{
				this.particleList[i].updatePosition();
			}
			yield return null;
		}
		this.isRunning = false;
		yield break;
	}

	public void removeParticle(UI_GachaDustParticle particle)
	{
		this.particleList.Remove(particle);
	}

	private bool isRunning;

	private List<UI_GachaDustParticle> particleList = new List<UI_GachaDustParticle>();
}
