/*
 * After the base evolve-finished handling, the fire hero starts the fancy dance animation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroFireAnimLogic : HeroAnimLogic
{
    public override void OnAnimEvovleFinished()
    {
        base.OnAnimEvovleFinished();
        OnAnimDance(DanceType.fancy);
    }
}
