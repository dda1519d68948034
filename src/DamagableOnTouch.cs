/*
 * Applies damage to objects on damagableLayerWhenTouching that touch this object, by sending
 * IOnAppyDamage with a stored CalculatedDamageData. That data comes from the damage field in
 * Awake, from SetDamage, or in multiplier mode from the owner's attack attribute in SetOwner.
 * Collisions count only after the first 0.1 seconds of being enabled, while trigger contacts count
 * at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTouch : MonoBehaviour, IHasOwner<Character>
{
	public float damage = 1;
	public DamageMode damageMode;
	public LayerMask damagableLayerWhenTouching;

	protected int defaultDamage;
	protected CalculatedDamageData calculatedDamageData;
	protected float enableTime;
	/// <summary>
	/// Enabled at time 5.0, this becomes true just after 5.1.
	/// </summary>
	protected bool isActivated
	{
		get { return Time.time - enableTime > 0.1f; }
	}

	protected Character owner;

	protected virtual void TouchTarget(GameObject target)
	{
		ExecuteEvents.Execute<IOnAppyDamage>(
			target,
			null,
			(x, y) =>
			{
				x.OnApplyDamage(calculatedDamageData, true);
			});
	}

	/// <summary>
	/// Sets the total, physical and elemental parts of the damage together.
	/// </summary>
	public void SetDamage(int _damage, int _elementalDamage = 0, int _physicalDamage = 0)
	{
		defaultDamage = _damage;
		damage = _damage;
		calculatedDamageData.damage = _damage;
		calculatedDamageData.physicalDamage = _physicalDamage;
		calculatedDamageData.elementDamage = _elementalDamage;
	}

	void OnEnable()
	{
		enableTime = Time.time;
	}

	private void Awake()
	{
		// Builds the starting data from the damage value with no relation.
		calculatedDamageData = new CalculatedDamageData(damage, Relation.none, false, gameObject);
		defaultDamage = calculatedDamageData.damage;
	}

	private void OnCollisionEnter(Collision other)
	{
		if (!isActivated)
			return;
		// Collisions reuse the trigger path, so both go through the same layer check.
		OnTriggerEnter(other.collider);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (CustomMethods.HasLayer(other.gameObject, damagableLayerWhenTouching.value))
		{
			TouchTarget(other.gameObject);
		}
	}

	public void SetOwner(Character _owner)
	{
		owner = _owner;
		if (owner != null)
		{
			calculatedDamageData.elementType = owner.GetElementType();
		}

		// In multiplier mode the damage is rebuilt from the owner's attack damage, which replaces
		// any value from SetDamage; the owner's element type is set on it again.
		if (damageMode == DamageMode.multiplier && owner != null)
		{
			calculatedDamageData = new CalculatedDamageData(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue, Relation.none, false, gameObject);
			calculatedDamageData.elementType = owner.GetElementType();
			defaultDamage = calculatedDamageData.damage;
		}
	}

	public Character GetOwner()
	{
		return owner;
	}

	public enum DamageMode
	{
		fix,
		multiplier
	}
}
