using UnityEngine;

public class UIPrebattleItemMercenaryTutorial : UIPrebattleItemTutorial<PrebattleItemMercenary> {

	#region implemented abstract members of UIPrebattleItemTutorial

	protected override bool RunTutorial (Player player) {

		// Runs only on a finished level: the mercenary is unlocked when level 8 is first won, so
		// the tutorial shows when level 8 is played again.
		if(Singleton<GlobalGameController>.Instance.currentLevelPointData.st!=LevelStatus.hasFinished) return false;

		if(Singleton<GlobalGameController>.Instance.testAllTutorials){
			return Singleton<GlobalGameController>.Instance.currentLevelPointData.id==8;
		}

		// The completion flag is set here, before the tutorial is shown, so leaving the screen
		// early still counts as done.
		if(player.currentSave.tutorialData.unlockPbMercenary&&!player.currentSave.tutorialData.buyPbMencenary 
			&& Singleton<GlobalGameController>.Instance.currentLevelPointData.id==8) {

			//同时将教程完成flag设置为已完成
			player.currentSave.tutorialData.buyPbMencenary = true;

			return true;
		}

		return false;
	}

	protected override void CompleteTutorial ()
	{
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
	}
	#endregion
}
