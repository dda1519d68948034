using UnityEngine;

/// <summary>
/// The twins hero: one twin rides the pinball as a doll. canDollEnterShip says whether the doll may
/// come back into the ship; the prologue holds it out until the ball has been retrieved.
/// </summary>
public class HeroTwinsLogic : HeroLogic
{
    public bool canDollEnterShip = true;
}
