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
    /// A copy with its own reward list, for a quest cloned from a template.
    /// </summary>
    public QuestReward(QuestReward other)
    {
        rewardList = new List<Reward>(other.rewardList);
    }
}
