/*
 * Decides whether the pre-battle energy purchase tutorial runs, and clears the shared
 * purchase-tutorial flag when it ends.
 */
using UnityEngine;

public class UIEnergyPurchaseTutorial : UIPrebattleItemTutorial<PrebattleItemEnergy> {
    protected override bool RunTutorial(Player player)
    {
        int lastCompletedStageID = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId;
        // Test mode only needs the farthest reached level point to be 4, and it does not save the
        // flag, so the tutorial repeats there.
        if (Singleton<GlobalGameController>.Instance.testAllTutorials && lastCompletedStageID == 4)
        {
            return true;
        }

        if (player.currentSave.tutorialData.unlockPbEnergy
            && !player.currentSave.tutorialData.buyPbEnergy
            && lastCompletedStageID == 4)
        {
            // Runs when energy is unlocked, has not been bought and the farthest point is 4. It is
            // saved as done at once, so it runs once per save.
            player.currentSave.tutorialData.buyPbEnergy = true;
            return true;
        }
        return false;
    }

    protected override void CompleteTutorial()
    {
        UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
    }

}
