/*
 * A component that loads heroes from JSON and quests from XML into lists, and writes the quest
 * list back to the same XML path. The lists are assigned by reference, so edits to questList
 * change questDatabase.pool directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestMaker : MonoBehaviour 
{
    public QuestDatabase questDatabase;
    public HeroDatabase heroDatabase;

    public Quest selectedQuest;
    public List<Quest> questList = new List<Quest>();
    public List<HeroData> heroList = new List<HeroData>();

    public void LoadHeroDatabase()
    {
        heroDatabase = JsonIO.LoadAndDeserialization<HeroDatabase>(HeroDatabase.path);

        heroList = heroDatabase.pool;
    }

    public void LoadQuestDatabase() {
        questDatabase = XMLIO.Load<QuestDatabase>(QuestDatabase.path);
        
        questList = questDatabase.pool;
    }

    public void SaveQuestDatabase() {
        // Does nothing until LoadQuestDatabase has set questDatabase, so saving before loading
        // writes no file.
        if (questDatabase != null) {
            questDatabase.pool = questList;
            XMLIO.Export<QuestDatabase>(questDatabase, QuestDatabase.path);
        }
    }
}
