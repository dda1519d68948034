/// <summary>
/// Turns off the pinball direction indicator on the BattleController when tracking starts;
/// everything else behaves as the base mod.
/// </summary>
public class LevelChallengeNoFlipperAimLine : LevelChallengeMod
{
    public LevelChallengeNoFlipperAimLine()
    {
        type = Type.noFlipperAimLine;
    }

    public override void StartTracking()
    {
        base.StartTracking();
        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = false;
    }
}
