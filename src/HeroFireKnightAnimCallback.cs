/*
 * Forwards punch and jump-start animation events to the HeroFireKnightSpellCaster on this object
 * or a parent, found once in Awake; the calls do nothing if none is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class HeroFireKnightAnimCallback : HeroAnimCallback {
    HeroFireKnightSpellCaster fire;
    private void Awake() {
        fire = GetComponentInParent<HeroFireKnightSpellCaster>();

    }
    public void OnPunch() {
        if (fire != null) {
            fire.OnPunchStart();
        }
    }
    public void OnPunchFinished() {
    }
    public void OnJumpStart() {
        if (fire != null) {
            fire.OnJumpStart();
        }
    }

}
