/*
 * Tracks what sits inside the cart's trigger volume and writes it into the lists on
 * CircusCartLogic. Zombies that enter a closed cart are added to circusCartContents and made
 * immune, and leaving or dying undoes this. Zombies that enter an open cart are moved out instead.
 * CircusCartPinballObject components are added to pinballObjects for the eject step.
 */
using System.Collections.Generic;
using UnityEngine;

/** Control the Assets that should be held on top of the cart */
public class CircusCartContentLogic : MonoBehaviour {
    public CircusCartLogic circusCartLogic;

    public void OnEnable() {
        // Subscribed only while enabled, so OnDisable balances the static death event.
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    public void OnDisable() {
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }

    /** If something with physics and rigidbody enters the box, put it into the list to allow launch
     * @param other: When entered, all we need is the rigidbody
     */
    public void OnTriggerEnter(Collider other) {
        if (other.attachedRigidbody != null) {
            if (other.GetComponent<ZombieLogic>() != null) {
                // A zombie entering an open cart is moved to the spawn point at ground height (y
                // 0) and is not tracked.
                if (circusCartLogic.IsOpen) {
                    other.transform.position = new Vector3(circusCartLogic.pushDirectionAndSpawnLocation.transform.position.x, 
                        0, circusCartLogic.pushDirectionAndSpawnLocation.transform.position.z);
                    return;
                }
                circusCartLogic.circusCartContents.Add(other.attachedRigidbody);
                applyConstraintsToZombie(other.gameObject);
                var z = other.GetComponent<ZombieLogic>();
                // Reapplies the constraints and immunities each time this zombie lands;
                // restoreObject removes this handler.
                z.delegateOnFallOnGround += dropOnGround;
            } 
            if (other.GetComponent<CircusCartPinballObject>() != null) {
                circusCartLogic.pinballObjects.Add(other.GetComponent<CircusCartPinballObject>());
            }
        }
    }


    public void OnTriggerExit(Collider other) {
        if (other.attachedRigidbody != null)
            if(other.GetComponent<ZombieLogic>() != null) {
                circusCartLogic.circusCartContents.Remove(other.attachedRigidbody);
                restoreObject(other.gameObject);
            }
    }

    /** Once in the cart, it will have default physics, and gets damage counter-active */
    private void applyConstraintsToZombie(GameObject other) {
        // Only Y rotation stays free. Damage is switched off, and physics and dot effects are
        // ignored while the zombie is inside.
        other.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        other.GetComponent<DamagableZombieLogic>().isDamagable = false;
        other.GetComponent<EffectableObject>().AddImmunedEffectGenere(BattleEffectGenre.physics);
        other.GetComponent<EffectableObject>().AddImmunedEffectGenere(BattleEffectGenre.dot);
    }

    private void restoreObject(GameObject other) {
        // If OnTriggerExit already removed the item, List.Remove just returns false.
        circusCartLogic.circusCartContents.Remove(other.GetComponent<Rigidbody>());
        if (other.GetComponent<ZombieLogic>() != null) {
            other.GetComponent<DamagableZombieLogic>().isDamagable = true;
            other.GetComponent<EffectableObject>().RemoveImmunedEffectGenere(BattleEffectGenre.physics);
            other.GetComponent<EffectableObject>().RemoveImmunedEffectGenere(BattleEffectGenre.dot);
            var z = other.GetComponent<ZombieLogic>();
            z.delegateOnFallOnGround -= dropOnGround;
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender) {
        // Find returns the matching Rigidbody or null, and the Unity object bool conversion turns
        // that into the test, so only tracked objects are restored.
        if (circusCartLogic.circusCartContents.Find(r => r.gameObject == sender.gameObject)) {
            restoreObject(sender.gameObject);
        }
    }

    private void dropOnGround(GameObject zombie, CharacterPhysics physics) { 
        applyConstraintsToZombie(zombie);
    }
}
