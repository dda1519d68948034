/*
 * Receives animation events for the ice mage, caching the parent's ranged attack and the caster
 * found up the hierarchy, and forwards cast-begin to play its sound.
 */
using UnityEngine;

public class ZombieIceMageAnimCallback : ZombieAnimCallback
{
    ZombieIceMageSpellCaster icemage_speller;

    protected override void Awake()
    {
        rangedAttack = transform.parent.GetComponent<BasicCharacterRangeAttack>();
        icemage_speller = transform.GetComponentInParent<ZombieIceMageSpellCaster>();
    }

    // called by anim event
    public void Zombie_IceMage_Cast_Begin()
    {
        icemage_speller.animationCastShieldBegin();
    }
}
