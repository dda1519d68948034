/*
 * Saves one quest's progress as an XML-serializable record and later writes it back into a live
 * Quest object. Each subclass constructor fills the shared id, dataType and questState fields.
 * Counter quests also store an integer amount as a string in data. The levelComplete record adds
 * an int list, and the questComplete record adds a list of remaining quest strings. On load,
 * loadQuest applies the state first, then picks one restore branch by matching dataType against
 * the quest's runtime type.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// These XmlInclude attributes let XmlSerializer write and read each listed subclass wherever a
/// QuestMetaData is expected. A new metadata subclass needs its own entry here, or serializing it
/// through the base type fails.
/// </summary>
[Serializable]
[XmlInclude(typeof(collectQuestMetaData))]
[XmlInclude(typeof(killQuestMetaData))]
[XmlInclude(typeof(questCompleteQuestMetaData))]
[XmlInclude(typeof(levelCompleteQuestMetaData))]
[XmlInclude(typeof(feverQuestMetaData))]
[XmlInclude(typeof(comboQuestMetaData))]
[XmlInclude(typeof(heroDeathQuestMetaData))]
[XmlInclude(typeof(researchQuestMetaData))]
[XmlInclude(typeof(HeroSkillQuestMetaData))]
[XmlInclude(typeof(BattleEffectQuestMetaData))]
[XmlInclude(typeof(SimpleCounterQuestMetaData))]
[XmlInclude(typeof(SpecialUniqueQuestMetaData))]
public class QuestMetaData
{
    /// <summary>
    /// loadQuest never reads this; the caller chooses which quest object the record is restored
    /// into.
    /// </summary>
    public string id;
    /// <summary>
    /// Chooses the restore branch in loadQuest. It comes from a constructor argument and is not
    /// derived from the subclass, so for questComplete it must agree with the record's real type,
    /// because that branch casts to questCompleteQuestMetaData.
    /// </summary>
    public QuestClassification dataType;
    public Quest.QuestState questState;
    /// <summary>
    /// Holds the amount as a decimal string: Amount 12 is stored as "12", and loadQuest's
    /// Int32.Parse turns it back into 12. It stays null for questComplete and specialUnique
    /// records, whose branches do not parse it.
    /// </summary>
    public string data;
    /// <summary>
    /// Only levelCompleteQuestMetaData fills this; the levelComplete branch of loadQuest passes it
    /// to setQuests.
    /// </summary>
    public List<int> specialData;

    /// <summary>
    /// XmlSerializer needs a parameterless constructor to create the object before it sets the
    /// public fields; the empty constructor in every subclass serves the same purpose.
    /// </summary>
    public QuestMetaData()
    {
    }

    public QuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
    }

    /// <summary>
    /// Any exception thrown while restoring is caught and discarded, so the quest keeps whatever
    /// was applied before the failure.
    /// </summary>
    public static void loadQuest(QuestMetaData qmd, Quest quest)
    {
        try
        {
            //Set state
            quest.setQuestState(qmd.questState);

            // Every branch needs both the recorded dataType and the quest's runtime type to match;
            // on a mismatch only the state is restored. These are separate ifs, but dataType holds
            // a single value, so at most one branch runs.
            if (qmd.dataType == QuestClassification.levelComplete && quest is levelCompleteQuest)
            {
                levelCompleteQuest lq = quest as levelCompleteQuest;
                // The amount is set before the quest list, so an unparsable data string throws
                // here and setQuests is never reached.
                lq.setAmount(Int32.Parse(qmd.data));
                lq.setQuests(qmd.specialData);
            }
            if (qmd.dataType == QuestClassification.questComplete && quest is questCompleteQuest)
            {
                questCompleteQuest qq = quest as questCompleteQuest;
                // This direct cast throws if the record is a plain QuestMetaData whose dataType is
                // questComplete; the catch below then swallows that exception.
                qq.setQuestList(((questCompleteQuestMetaData)qmd).remainingQuests);
            }
            if (qmd.dataType == QuestClassification.collect && quest is collectQuest)
            {
				collectQuest cq = quest as collectQuest;
				cq.setAmount(Int32.Parse(qmd.data));
			}
			if (qmd.dataType == QuestClassification.kill && quest is KillQuest) 
			{
				KillQuest kq = quest as KillQuest;
				kq.setAmount(Int32.Parse(qmd.data));
			}
			if (qmd.dataType == QuestClassification.fever && quest is FeverQuest) 
			{
				FeverQuest fq = quest as FeverQuest;
				fq.setAmount(Int32.Parse(qmd.data));
			}
			if (qmd.dataType == QuestClassification.combo && quest is ComboQuest) 
			{
				ComboQuest cq = quest as ComboQuest;
				cq.setAmount(Int32.Parse(qmd.data));
			}
			if (qmd.dataType == QuestClassification.heroDeath && quest is heroDeathQuest) 
			{
				heroDeathQuest hdq = quest as heroDeathQuest;
				hdq.setAmount(Int32.Parse(qmd.data));
			}
            if (qmd.dataType == QuestClassification.research && quest is researchQuest)
            {
                researchQuest rq = quest as researchQuest;
                rq.setAmount(Int32.Parse(qmd.data));
            }
            if (qmd.dataType == QuestClassification.heroSkill && quest is HeroSkillQuest)
            {
                HeroSkillQuest hsq = quest as HeroSkillQuest;
                hsq.setAmount(Int32.Parse(qmd.data));
            }
            if (qmd.dataType == QuestClassification.battleEffect && quest is BattleEffectQuest)
            {
                BattleEffectQuest beq = quest as BattleEffectQuest;
                beq.setAmount(Int32.Parse(qmd.data));
            }
            if (qmd.dataType == QuestClassification.simpleCounter && quest is SimpleCounterQuest)
            {
                SimpleCounterQuest scq = quest as SimpleCounterQuest;
                scq.setAmount(Int32.Parse(qmd.data));
            }
            if (qmd.dataType == QuestClassification.specialUnique && quest is SpecialUniqueQuest)
            {
                SpecialUniqueQuest suq = quest as SpecialUniqueQuest;
            }
        }
        catch (Exception)
        {
        }
    }
}

[System.Serializable]
public class QuestProgress
{
    public string[] q;

    public QuestProgress()
    {

    }
}

[Serializable]
public class levelCompleteQuestMetaData: QuestMetaData
{
    public levelCompleteQuestMetaData()
    {
    }

    /// <summary>
    /// The list is assigned and not copied, so later changes to the caller's list also show up in
    /// this record until it is serialized.
    /// </summary>
    public levelCompleteQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount, List<int> completedQs)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
        specialData = completedQs;
    }
}

[Serializable]
public class questCompleteQuestMetaData : QuestMetaData
{
    public List<string> remainingQuests;

    public questCompleteQuestMetaData()
    {
    }

    /// <summary>
    /// data is left null; all progress for this kind is carried in remainingQuests.
    /// </summary>
    public questCompleteQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, List<string> RemainingQuests)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        remainingQuests = RemainingQuests;
    }
}

[Serializable]
public class collectQuestMetaData : QuestMetaData
{
    public collectQuestMetaData()
    {
    }

    /// <summary>
    /// Follows the same pattern as the other counter records: the amount is stored in data as its
    /// decimal string, so 3 becomes "3".
    /// </summary>
    public collectQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class killQuestMetaData : QuestMetaData
{
    public killQuestMetaData()
    {
    }

    public killQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class feverQuestMetaData : QuestMetaData
{
    public feverQuestMetaData()
    {
    }

    public feverQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class comboQuestMetaData : QuestMetaData
{
    public comboQuestMetaData()
    {
    }

    public comboQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class heroDeathQuestMetaData : QuestMetaData
{
    public heroDeathQuestMetaData()
    {
    }

    /// <summary>
    /// This record is read back only when the target quest is a heroDeathQuest and dataType is
    /// heroDeath.
    /// </summary>
    public heroDeathQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class researchQuestMetaData : QuestMetaData
{
    public researchQuestMetaData()
    {
    }

    public researchQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class HeroSkillQuestMetaData : QuestMetaData
{
    public HeroSkillQuestMetaData()
    {
    }

    public HeroSkillQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class BattleEffectQuestMetaData : QuestMetaData
{
    public BattleEffectQuestMetaData()
    {
    }

    /// <summary>
    /// The amount is restored through setAmount only when the target quest is a BattleEffectQuest
    /// and dataType is battleEffect.
    /// </summary>
    public BattleEffectQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class SimpleCounterQuestMetaData : QuestMetaData
{
    public SimpleCounterQuestMetaData()
    {
    }

    /// <summary>
    /// Like the other counter records, a data value that cannot be parsed makes loadQuest stop
    /// after restoring the state.
    /// </summary>
    public SimpleCounterQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState, int Amount)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
        data = Amount.ToString();
    }
}

[Serializable]
public class SpecialUniqueQuestMetaData : QuestMetaData
{
    public SpecialUniqueQuestMetaData()
    {
    }

    /// <summary>
    /// Only id, dataType and questState are kept; data and specialData stay null.
    /// </summary>
    public SpecialUniqueQuestMetaData(string ID, QuestClassification DataType, Quest.QuestState QuestState)
    {
        id = ID;
        dataType = DataType;
        questState = QuestState;
    }
}
