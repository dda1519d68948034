/*
 * The boss bar overrides SetTier with an empty body, so it neither stores the tier nor changes any
 * icon.
 */
using UnityEngine;

public class UIZombieBossHpBar : UIZombieHpBar {
    public override void SetTier(int _tier)
    {

    }
}
