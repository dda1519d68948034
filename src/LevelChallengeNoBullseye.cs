/// <summary>
/// When tracking starts, sets the battle controller's enableBullseye flag to false.
/// </summary>
public class LevelChallengeNoBullseye : LevelChallengeMod
{
    public LevelChallengeNoBullseye ()
    {
        type = Type.noBullsEye;
    }

    public override void StartTracking ()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.enableBullseye = false;
    }
}
