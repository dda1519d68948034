/*
 * Receives the smith hero's animation events and forwards them to its spell caster on a parent
 * object.
 */
using UnityEngine;

public class HeroSmithAnimCallback : HeroAnimCallback
{
    private HeroSmithSpellCaster smith;
    private HeroSmithAnimLogic animLogic;

    private void Awake()
    {
        smith = GetComponentInParent<HeroSmithSpellCaster>();
        animLogic = GetComponentInParent<HeroSmithAnimLogic>();
    }

    public void Hero_Smith_LandOnDestination()
    {
        smith.LandOnDestination();
    }

    public void Hero_Smith_Start_Build()
    {             
        // Runs the build coroutine on the spell caster, so the coroutine belongs to that component
        // rather than this one.
        smith.StartCoroutine(smith.Start_Build());
    }

    public void Hero_Smith_BuildFinished(int progress)
    {
        smith.BuildFinished(progress);
    }

    public void Hero_Smith_Prepare_JumpBack()
    {
        smith.Prepare_JumpBack();
    }
}
