/*
 * A collectible key that finishes its animation step at once on pickup, plays its drop animation
 * when anim is set, and destroys itself on reaching its destination.
 */
using UnityEngine;

public class KeyLogic : CollectiveItem 
{
	public override void Awake()
	{
		base.Awake();
	}

	public override void OnPickup()
	{
		base.OnPickup();
		OnAnimationCompleted();
	}

	public override void OnDrop(int _amount)
	{
		base.OnDrop(_amount);

		if(anim!=null)
			anim.Play("OnDrop");
	}

	public override void OnDestinationReached(GameObject go)
	{
		base.OnDestinationReached(go);
		Destroy(gameObject);
	}
}
