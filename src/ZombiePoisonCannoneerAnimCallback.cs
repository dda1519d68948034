/*
 * Animation callback that finds the cannoneer spell caster on a parent during Awake; its
 * cast-begin handler does nothing.
 */
using UnityEngine;

public class ZombiePoisonCannoneerAnimCallback : ZombieAnimCallback
{
    ZombiePoisonCannoneerSpellcaster cannoneer_speller;

    protected override void Awake()
    {
        base.Awake();
        cannoneer_speller = transform.GetComponentInParent<ZombiePoisonCannoneerSpellcaster>();
    }

    public void Zombie_IceMage_Cast_Begin() { }
}
