/*
 * Does nothing for about one second after Start and then ends, removing itself from its target.
 */
using UnityEngine;

public class BattleEffectNone : BattleEffect
{
	public BattleEffectNone(Character _sender)
	{
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		this.timer = 1f;
	}

	public override void Update()
	{
		base.Update();
		if (this.timer > 0f)
		{
			this.timer -= Time.deltaTime;
			return;
		}
		if (this.timer < 0f)
		{
			this.timer = 0f;
			this.Die();
		}
	}
}
