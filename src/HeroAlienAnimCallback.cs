/*
 * Forwards aiming and shooting callbacks to a HeroAlienSpellCaster found on a parent, starting its
 * skill and its shooting coroutine.
 */
using UnityEngine;

public class HeroAlienAnimCallback : HeroAnimCallback
{
    HeroAlienSpellCaster alienSpellCaster;

    void Awake()
    {
        alienSpellCaster = GetComponentInParent<HeroAlienSpellCaster>();
        // Turns itself off outside BattleScene or when no caster exists; the null checks still
        // guard direct calls.
        if((!GlobalGameController.currentScene.Equals("BattleScene") || alienSpellCaster == null))
        {
            enabled = false;
            return;
        }
    }

    public void OnStartAiming()
    {
        if (alienSpellCaster == null)
            return;
        alienSpellCaster.ExecuteSkill();
    }

    public void OnShootingProjectile()
    {
        if (alienSpellCaster == null)
            return;
        alienSpellCaster.StartCoroutine(alienSpellCaster.ShootCoroutine());
    }
}
