/*
 * Melee drone whose trigger hits deal fire damage scaled by tier and the owner's Attack attribute.
 * SetTier must run before any hit. It resets damageData, reads the scaling percentage, picks which
 * of two colliders is active and sets the pingpong flag that beginPingPong and stopPingPong check.
 * On each qualifying hit, OnTriggerEnter computes CalculatedDamage and writes it into damageData
 * through setDamage. It then sends damage, hit recovery and an optional extra battle effect to the
 * struck object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

public class DroneAttack : Drone {
	public LayerMask attackableLayer;
	public Collider collider_satellite;
	public Collider collider_lightSaber;
    private CalculatedDamageData damageData;
	private bool pingpong;
	public BattleEffectName additionalEffect;
	public BattleEffect.BasicParam effectParam;
	private float baseDamageScaling;

    public float CalculatedDamage
    {
        get
        {
            // Flat 10 per tier plus baseDamageScaling percent of the owner's current Attack. For
            // example, tier 2, scaling 50 and Attack 40 give 20 + 20 = 40, which callers truncate
            // to int.
            return (10f * currentTier) + ((baseDamageScaling / 100f) * GetCharacterOwner().GetAttribute(CharacterAttributeName.Attack).CurrentValue);
        }
    }

	void OnTriggerEnter(Collider other) {
		if (CustomMethods.HasLayer (1 << other.gameObject.layer, attackableLayer.value)) {
            IDamagable damagable = other.GetComponent<IDamagable>();
            // Objects exposing IDamagable that refuse player damage are skipped with no effect or
            // sound, while objects without IDamagable are still hit.
            if (damagable != null && !damagable.IsDamagableToPlayer)
                return;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (hitEffect, other.transform.position);
			AudioManager.PlayAudio (m_Audio, sfx_hit, false);
            setDamage((int)CalculatedDamage);
			ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
			ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.5f, HitDegree.mid, HitAnimWay.normal));
		    // The extra effect is fetched only when the target handles IEffectable and
		    // additionalEffect is not none; a null from the pool is ignored.
		    if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject) && additionalEffect != BattleEffectName.none)
		    {
		        var effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
		        if (effect != null)
		            ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(effect));
		    }
			ApplyEffect (other);
		}
	}

    public void stopPingPong()
    {
        if (pingpong)
            StopAllCoroutines();
    }

    public void beginPingPong()
    {
        if (pingpong)
        {
            // Stopping first keeps a second PingPong loop from running alongside an earlier one.
            StopAllCoroutines();
            StartCoroutine(PingPong());
        }
    }

    public IEnumerator PingPong()
    {
        // The direction is taken once from the starting local position; a zero position normalizes
        // to zero, and the drone then stays at its parent's origin.
        Vector3 normalVector = transform.localPosition;
        normalVector.Normalize();
        while (true)
        {
            // Distance from the parent swings between 1 and 2.5 units and repeats every pi/5
            // (about 0.63) seconds, since the absolute sine has period pi.
            transform.localPosition = normalVector * (1f + 1.5f * Mathf.Abs(Mathf.Sin(5f * Time.time)));
            yield return null;
        }
    }

	public void setDamage(int damage)
    {
        damageData.damage = damage;
        damageData.elementDamage = damage;
        damageData.elementType = ElementType.Fire;
    }

	public override void SetTier(int _tier)
	{
		base.SetTier (_tier);

		int parsedScaling = 1;
		// Resetting to One before setDamage means the fields setDamage leaves alone keep their One
		// values.
		damageData = CalculatedDamageData.One;
		// On a failed parse baseDamageScaling keeps whatever value it already had.
		if(int.TryParse(powerup.getParamAttributeBetween(0, false), out parsedScaling))
			baseDamageScaling = parsedScaling;

	    pingpong = powerup.GetCurrentTierAttribute.param4 == "True";
	    // A param2 of exactly Large enables the light saber collider and disables the satellite
	    // one; any other value does the reverse, and missing colliders are skipped.
	    if (powerup.GetCurrentTierAttribute.param2.Equals("Large"))
	    {
	        if (collider_satellite != null)
	            collider_satellite.enabled = false;
	        if (collider_lightSaber != null)
	            collider_lightSaber.enabled = true;
	    }
	    else
	    {
	        if (collider_satellite != null)
	            collider_satellite.enabled = true;
	        if (collider_lightSaber != null)
	            collider_lightSaber.enabled = false;
	    }
	}
}
