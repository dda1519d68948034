using System;
using System.Collections.Generic;

/// <summary>
/// What a quest gives when claimed. Part of the quest database (serialized with the quests).
/// </summary>
[Serializable]
public class QuestReward
{
    public List<Reward> rewardList = new List<Reward>();

    public QuestReward()
    {
    }

    /// <summary>
    /// A list of count empty rewards to fill in, such as one per login day.
    /// </summary>
    public QuestReward(int count)
    {
        for (int i = 0; i < count; i++)
            rewardList.Add(Reward.None);
    }

    /// <summary>
    /// A copy with its own reward list, for a quest cloned from a template.
    /// </summary>
    public QuestReward(QuestReward other)
    {
        rewardList = new List<Reward>(other.rewardList);
    }
}
