using System;
using System.Collections.Generic;

/// <summary>
/// A rule that counts something the player does (currentAmount) and pays tiered rewards as the
/// count reaches each tier's needed amount; claimed tiers are kept by index.
/// </summary>
[Serializable]
public abstract class Activity_PlayerAction : Activity
{
    public List<tieredActivityReward> myRewards = new List<tieredActivityReward>();
    public int currentAmount;
    public List<int> ClaimedRewards = new List<int>();

    /// <summary>
    /// Ends the rule's id, telling the kinds of rules apart.
    /// </summary>
    public abstract string getIDSuffix { get; }

    /// <summary>
    /// The conditions, with "{0}" where the tier's needed amount goes.
    /// </summary>
    public abstract string formatTiers();

    public abstract string formatTitle();

    /// <summary>
    /// Tiers reached and not claimed yet.
    /// </summary>
    public int numberClaimableTiers()
    {
        int amount = 0;
        for (int i = 0; i < myRewards.Count; i++)
            if (myRewards[i].neededAmount <= currentAmount && !ClaimedRewards.Contains(i))
                amount++;
        return amount;
    }

    public bool isComplete()
    {
        return ClaimedRewards.Count >= myRewards.Count;
    }
}
