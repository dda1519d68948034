using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A fire totem placed by the fire totem ultimate. It holds totemCount charges; each time
/// something on triggerExplodeLayer touches it, at most once every minTriggerInterval seconds, one
/// charge explodes: everything on effectableLayer within the explosion radius takes the owner's
/// damage (damageParam), gets the elemental effect and is pushed. With dealBonusDamage the last
/// chargeIndexWithMoreDamage charges deal bonusDamageMultiplier times more. When the charges are
/// spent the totem and its linked damage ring go back to the pool.
/// </summary>
public class TotemLogic : MonoBehaviour
{
    public Character owner;
    public Transform collisionRingVFX;

    public DamageCalculator.Param damageParam;
    public LayerMask effectableLayer;
    public LayerMask triggerExplodeLayer;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;

    public float minTriggerInterval;
    public int totemCount;

    public bool dealBonusDamage;
    public float bonusDamageMultiplier = 1f;
    public int chargeIndexWithMoreDamage;

    public GameObject linkedDoTInstance;

    int remainingCharges;
    float lastTriggerTime = -99f;

    void OnDisable()
    {
        dealBonusDamage = false;
        remainingCharges = 0;
    }

    /// <summary>
    /// Loads the totem with the given number of charges.
    /// </summary>
    public void createTotems(int chargeAmount)
    {
        remainingCharges = chargeAmount;
        lastTriggerTime = -99f;
    }

    void OnTriggerEnter(Collider other)
    {
        TryExplode(other);
    }

    void OnTriggerStay(Collider other)
    {
        TryExplode(other);
    }

    void TryExplode(Collider other)
    {
        if (remainingCharges <= 0 || Time.time - lastTriggerTime < minTriggerInterval)
        {
            return;
        }
        if (!CustomMethods.HasLayer(other.gameObject, triggerExplodeLayer.value))
        {
            return;
        }
        lastTriggerTime = Time.time;
        Explode();
    }

    void Explode()
    {
        float multiplier = 1f;
        if (dealBonusDamage && remainingCharges <= chargeIndexWithMoreDamage)
        {
            multiplier = bonusDamageMultiplier;
        }
        remainingCharges--;

        foreach (Collider col in Physics.OverlapSphere(transform.position, explosionData.radius, effectableLayer.value))
        {
            GameObject target = col.gameObject;
            IAttributeContainerReference<Character> reference = target.GetComponent<IAttributeContainerReference<Character>>();
            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, reference != null ? reference.GetClassInstance() : null, multiplier, gameObject, damageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData, true));

            if (elementalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(elementalEffect, elementalEffectParam, owner);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect));
                }
            }

            Rigidbody body = col.attachedRigidbody;
            if (body != null)
            {
                if (explosionPhysicData.applyPhsics)
                {
                    body.AddExplosionForce(explosionPhysicData.explosionForce, transform.position, explosionData.radius * explosionPhysicData.explosionImpactRadiusMulitplier, explosionPhysicData.explosionUpModifier);
                }
                else
                {
                    Vector3 push = target.transform.position - transform.position;
                    push.y = 0f;
                    body.AddForce(push.normalized * explosionPhysicData.explosionPushForce);
                }
            }
        }

        if (remainingCharges <= 0)
        {
            GameObjectPool pool = SingleInstance<BattleController>.Instance.gameObjectPool;
            if (linkedDoTInstance != null)
            {
                pool.AddObjectToPool(linkedDoTInstance);
                linkedDoTInstance = null;
            }
            pool.AddObjectToPool(gameObject);
        }
    }
}
