/*
 * Lets touch damage through only for targets less than angle degrees from this object's forward
 * direction, measured to their position; applyToTarget skips that check.
 */
using UnityEngine;

public class DamagableOnTouch_Angle : DamagableOnTouch_Ext
{
	[Header("Angle")]
	public float angle;

	protected Vector3 targetVector;
	protected float calculatedAngle;

	protected override void TouchTarget(GameObject target)
	{
		targetVector = target.transform.position - transform.position;
		calculatedAngle = Vector3.Angle(targetVector, transform.forward);

		if (calculatedAngle < angle)
		{
			base.TouchTarget(target);
		}
	}

	public void applyToTarget(GameObject target)
	{
		base.TouchTarget(target);
	}
}
