using System.Collections.Generic;

/// <summary>
/// The quests of one classification, so QuestPool advances only the quests a kind of event concerns.
/// </summary>
public class QuestBucket
{
    public QuestClassification bucketClass;
    public List<Quest> quests = new List<Quest>();

    public QuestBucket(QuestClassification _bucketClass, Quest firstQuest)
    {
        bucketClass = _bucketClass;
        quests.Add(firstQuest);
    }
}
