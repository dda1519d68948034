/// <summary>
/// Sets the battle controller's disableFlipperSlowEffect flag while the challenge is tracked,
/// raising it in StartTracking and clearing it again in StopTracking.
/// </summary>
public class LevelChallengeButterFinger : LevelChallengeMod
{

    public LevelChallengeButterFinger()
    {
        type = Type.butterFinger;
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.disableFlipperSlowEffect = true;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        SingleInstance<BattleController>.Instance.disableFlipperSlowEffect = false;
    }
}
