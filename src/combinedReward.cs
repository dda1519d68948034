/// <summary>
/// A reward as claimed from quests or event tiers, and whether it was rolled from a random reward.
/// </summary>
public class combinedReward
{
    public Reward myReward;
    public bool random;

    public combinedReward(Reward reward, bool _random)
    {
        myReward = reward;
        random = _random;
    }
}
