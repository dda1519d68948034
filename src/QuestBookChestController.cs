/*
 * Drops the chest only while the save's unlockQuest flag is unset; otherwise it calls Finish
 * directly.
 */
using UnityEngine;

public class QuestBookChestController : GenericDropChestController {
    private bool CanDropChest() {
        return !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest;
    }

    public override void DropChest() {
        if (!CanDropChest()) {
            Finish();
        }
        else {
            base.DropChest();
        }
    }
}
