/*
 * Drone whose trigger hits deal water damage scaled by tier and owner Attack, then apply hit
 * recovery and the base drone effect through ApplyEffect. SetTier must run before any hit. It
 * resets damageData, reads the damage scaling and tunes the normal effect's duration and intensity
 * from powerup parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class DroneTailAttack : Drone {
	public LayerMask attackableLayer;
    private CalculatedDamageData damageData;
    public float CalculatedDamage
    {
        get
        {
            return (10f * currentTier) + ((baseDamageScaling / 100f) * GetCharacterOwner().GetAttribute(CharacterAttributeName.Attack).CurrentValue);
        }
    }
	private float baseDamageScaling;
	void OnTriggerEnter(Collider other) {
		if (CustomMethods.HasLayer (1 << other.gameObject.layer, attackableLayer.value)) {
            IDamagable damagable = other.GetComponent<IDamagable>();
            if (damagable != null && !damagable.IsDamagableToPlayer)
                return;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (hitEffect, other.transform.position);
			AudioManager.PlayAudio (m_Audio, sfx_hit, false);
            setDamage((int)CalculatedDamage);
			ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData,true));
			ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.5f,HitDegree.mid, HitAnimWay.normal));
			ApplyEffect (other);
		}
	}

	public void setDamage(int damage)
    {
        damageData.damage = damage;
        damageData.elementDamage = damage;
        damageData.elementType = ElementType.Water;
    }
	public override void SetTier(int _tier)
	{
		base.SetTier (_tier);

		int parsedScaling = 1;
		damageData = CalculatedDamageData.One;
		// On a failed parse baseDamageScaling keeps its previous value.
		if(int.TryParse(powerup.getParamAttributeBetween(0, false), out parsedScaling))
			baseDamageScaling = parsedScaling;

		float duration = 1;
		float intensity = 0.5f;
		// Both parameters must parse, and the && skips the second if the first fails; otherwise
		// normalEffect is left as it was, so the 1 and 0.5 starting values are never applied.
		if (float.TryParse (powerup.getParamAttributeBetween(1,true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out duration) && float.TryParse (powerup.getParamAttributeBetween(2,true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out intensity)) {
		// The options are copied, edited and written back, which keeps the change whether or not
		// BasicParam is a value type.
		BattleEffect.BasicParam param = normalEffect.attributeOptions;
		param.duration = duration;
		param.initDegree = intensity;
		normalEffect.attributeOptions = param;
		}
	}
}
