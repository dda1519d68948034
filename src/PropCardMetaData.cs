using System.Collections.Generic;
using UnityEngine;

// A storage structure that keeps track of prop cards
[System.Serializable]
public class PropCardMetaData {
    /// <summary>
    /// An increase moves the level up by at most one per call, even when the amount passes several
    /// thresholds.
    /// </summary>
    public int currentAmount;
    public int cardLevel;
    public bool isNew;

    public PropCardMetaData() {
        currentAmount = 0;
        cardLevel = 0;
    }

    // Increases the amount and upgrade the card level when condition is met
    public void increaseAmount(int amount, List<int> upgradeList) {
        if (upgradeList == null)
            return;
        currentAmount += amount;
        // The level never goes past the list length; at the cap only the amount grows.
        if (cardLevel < upgradeList.Count && currentAmount >= upgradeList[cardLevel])
        {
            cardLevel++;
            isNew = true;
        }
    }
}
