/*
 * Forwards the sword-charge and sword-throw animation events to the HeroHunterSpellCaster on the
 * direct parent, found in Start; calls are skipped if none is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroHunterAnimCallback : HeroAnimCallback {
    HeroHunterSpellCaster hunter;

    private void Start() {
        hunter = transform.parent.GetComponent<HeroHunterSpellCaster>();
    }

    public void ChargeSword() {
        if (hunter != null) {
            hunter.OnChargingSword();
        }
    }

    public void OnThrowSword() {
        if (hunter != null) {
            hunter.OnThrowSword();
        }
    }
}
