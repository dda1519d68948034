using System;
using UnityEngine;

/// <summary>
/// A hero's animations: the character ones plus celebrate and evolve, with props that some heroes
/// show during them. onHeroAnimFinished is raised with the state name when a hero animation ends.
/// </summary>
public class HeroAnimLogic : CharacterAnimLogic
{
    public Action<HeroAnimLogic, string> onHeroAnimFinished;

    public virtual void OnAnimCelebrate()
    {
        ResetAllTrigger();
        anim.Play("Celebrate", -1, 0f);
    }

    public virtual void OnAnimEvolve()
    {
        ResetAllTrigger();
        anim.Play("Evolve", -1, 0f);
    }

    public virtual void OnAnimEvovleFinished()
    {
    }

    /// <summary>
    /// Hides the props shown by the hero's special animations.
    /// </summary>
    public virtual void ClearAnimationProps()
    {
    }

    /// <summary>
    /// Animation event at the end of a hero animation.
    /// </summary>
    public void OnHeroAnimFinished(string animStateName)
    {
        if (animStateName == "Evolve")
        {
            OnAnimEvovleFinished();
        }
        if (onHeroAnimFinished != null)
        {
            onHeroAnimFinished(this, animStateName);
        }
    }
}
