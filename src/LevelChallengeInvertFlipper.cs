/*
 * When tracking starts, sets both the left and right flippers of the battle controller's ship to
 * inverted.
 */
using UnityEngine;

public class LevelChallengeInvertFlipper : LevelChallengeSpecialMode
{
    public LevelChallengeInvertFlipper ()
    {
        type = Type.invertFlipper;
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.Ship.leftFlipper.inverted = true;
        SingleInstance<BattleController>.Instance.Ship.rightFlipper.inverted = true;
    }
}
