using System;
using UnityEngine;

// Storage structure to hold research card data that is stored in GlobalGameController
[System.Serializable]
public class researchMetaData {
    public researchType rType;
    public int cardLevel;
    public int rAmount;
    public bool canUpgrade;
    public bool isNew = true;

    // Returns how much is needed to upgrade the card
    public int neededAmount(ConditionUpgrade[] upgradeList) {
        // At max level no further amount is needed, so this returns 0.
        if (this.cardLevel < upgradeList.Length)
            return upgradeList[this.cardLevel].needed;
        return 0;
    }

    // Returns how much is needed to upgrade the card previously
    public int prevNeededAmount(ConditionUpgrade[] upgradeList) {
        // Level 0 returns 0; the list must hold at least cardLevel entries.
        if (this.cardLevel > 0)
            return upgradeList[this.cardLevel - 1].needed;
        return 0;
    }

    // Cheat add to upgrade amount
    public void upgradeAmount(int amount, ConditionUpgrade[] upgradeList)
    {
        if (upgradeList == null || !Singleton<ResearchPool>.Instance.researchDictionary[rType].isAvailable)
            return;
        rAmount += amount;
        
        // Rises at most one level, then sets canUpgrade if the amount already meets the next
        // threshold.
        if (cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed)
        {
            cardLevel++;
            if (cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed)
            {
                canUpgrade = true;
            }
            else
            {
                canUpgrade = false;
            }
        }
    }

    // Increases the amount and upgrade the card level when condition is met
    public void increaseAmount(int amount, ConditionUpgrade[] upgradeList) {
        // Needs the research available and the gallery key; unlike upgradeAmount it only flags
        // canUpgrade and never changes the level.
        if (upgradeList == null || !Singleton<ResearchPool>.Instance.researchDictionary[rType].isAvailable ||
            !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey)
            return;

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.RESEARCH, DebugLogUtility.Degree.LOW))
            Debug.LogFormat("Increase Research:{0}, by {1}", this.rType, amount);
        rAmount += amount;
        if (this.cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed) {
            canUpgrade = true;
        }
    }
}
