/*
 * Sets the chest to drop its specified item on death only when the highest unlocked tier for the
 * configured genre is zero or below.
 */
using UnityEngine;

public class SpawnPowerupGift : MonoBehaviour {

    public DropItemLogic chestDropItemLogic;
    public PowerUp.Genre genre;

    public void CheckPlayersPowerup()
    {
        PowerUp.Attributes pu = Singleton<PowerupPool>.Instance.getPowerup(genre);
        int maxTier = HeroPowerUpManager.GetMaxTierOfUnlockedPowerup(genre);
        bool isSpecified = (maxTier <= 0);
        chestDropItemLogic.specifiedDropOnDeath = isSpecified;
	}
}
