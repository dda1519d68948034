/*
 * Forwards the spell-hit animation event to the parent HeroDummy's CastSkill, and does nothing
 * when no HeroDummy is found above it.
 */
using UnityEngine;

public class HeroDummyAnimCallback : ZombieAnimCallback
{
    private HeroDummy heroDummy;

    protected override void Awake()
    {
        heroDummy = GetComponentInParent<HeroDummy>();
    }

    public override void OnSpellAnimHit(int spellAnimId = 0)
    {
        if (heroDummy != null)
        {
            heroDummy.CastSkill();
        }
    }
}
