/*
 * Pushes a projectile along +z every physics step. When it touches a collider tagged player, it
 * deals damage computed from its owner, spawns an explosion effect and destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeavyZSlugLogic : MonoBehaviour
{
    public GameObject explodeFxPrefab;

    private Zombie owner;

    private void FixedUpdate()
    {
        // The force is added again each step, so the slug keeps gaining speed along +z unless
        // something else slows it.
        GetComponent<Rigidbody>().AddForce(Vector3.forward * 30f);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(GlobalSettings.tag_player))
        {
            // Damage is computed for the owner with factor 1, using this slug as the source
            // object.
            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, null, 1f, base.gameObject, DamageCalculator.Param.None);
            ExecuteEvents.Execute(other.gameObject, null, delegate (IOnAppyDamage x, BaseEventData y)
            {
                x.OnApplyDamage(damageData, true);
            });
            UnityEngine.Object.Instantiate(explodeFxPrefab, transform.position, Quaternion.identity);
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    public void SetOwner(Zombie _owner)
    {
        owner = _owner;
    }
}
