/*
 * Decides whether the revive purchase tutorial runs for the current level. Each level-specific
 * guard rejects it until the prerequisite flags or dialog topics for that level are done.
 * Otherwise it runs once it has been unlocked and not yet shown, the player has died at least
 * once, and the level is not finished. It marks itself shown as it returns true.
 */
using UnityEngine;

public class UIPrebattleItemReviveTutorial : UIPrebattleItemTutorial<PrebattleItemRevive> {

	#region implemented abstract members of UIPrebattleItemTutorial

	protected override bool RunTutorial (Player player)
	{
		if(Singleton<GlobalGameController>.Instance.currentLevelPointData.id==4) return false;

		if(Singleton<GlobalGameController>.Instance.currentLevelPointData.id==7
			 && !player.currentSave.tutorialData.finishedDialogTopics.Contains("c1_d31")) return false;

		if(Singleton<GlobalGameController>.Instance.currentLevelPointData.id==8
			 && !player.currentSave.tutorialData.buyPbMencenary) return false;

		if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 10 
			&& !player.currentSave.tutorialData.finishedDialogTopics.Contains ("c1_d66"))
			return false;

		if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 902 
			&& !player.currentSave.tutorialData.survival)
			return false;

		if (SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id == 905) 
		{
			if (!player.currentSave.tutorialData.weekly1 || !player.currentSave.tutorialData.weekly2)
				return false;
		}

		// The buyPbRevive flag is set before true is returned, so every later check fails this
		// condition and the tutorial cannot show twice.
		if(player.currentSave.tutorialData.unlockPbRevive && !player.currentSave.tutorialData.buyPbRevive && player.currentSave.basicData.deathCount>=1 && Singleton<GlobalGameController>.Instance.currentLevelPointData.st!=LevelStatus.hasFinished) {

			//同时将教程完成flag设置为已完成
			player.currentSave.tutorialData.buyPbRevive = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears the static flag shared by all purchase buttons, which the base coroutine set when the
	/// tutorial started.
	/// </summary>
	protected override void CompleteTutorial ()
	{
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
	}
	#endregion
}
