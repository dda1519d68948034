/*
 * Reports the warrior as moving whenever the base movement does, and also while its spell caster
 * is casting.
 */
using UnityEngine;

[RequireComponent(typeof(ZombieWarriorSpellCaster))]
public class ZombieWarriorMove : BasicCharacterMove {
    ZombieWarriorSpellCaster warriorSpellCaster;
    protected override void Awake()
    {
        base.Awake();
        this.warriorSpellCaster = GetComponent<ZombieWarriorSpellCaster>();
    }

    public override bool IsMoving
    {
        get
        {
            return base.IsMoving || warriorSpellCaster.isCastingSpell;
        }
    }
}
