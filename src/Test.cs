/*
 * Gathers debug cheats and convenience actions as public methods on one component, grouped into
 * Cheats, Conveniences and OnGUI regions. IncomeAutoTest finds this component and calls
 * UnlockAllTutorial on it. The methods with logic in their bodies work on the current player's
 * hero inventory, granting or clearing solo-level progress for every hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class Test : MonoBehaviour {
	public bool inDebugMode = false;
	public bool inOptimizationDebug = false;

	bool showingFPS = false;
	bool invulnerable = false, lastInvulnerable = false;
	bool enableZombieAI = true;
	bool showZombieRenderer = true;
	bool equipDefaultCostume = true;

	#region Cheats

	public void UnlockAll() {
	}

	public void UnlockAllTutorial() {
	}

	public void UnlockMapTutorial() {
	}

	public void UnlockSections() {
	}

	public void CancelFakeWeekly() {
	}

	public void ResetFriendSave() {
	}

	public void EmptyAllLevelStars() {
	}

	public void MaxAllLevelStars() {
	}

	public void PartialLevelStars() {
	}

	public void RandomizeAllLevelStars() {
	}

	public void SetHeroLevelAndTier(int lvl) {
	}

	void SetHeroLevelAndTier(int heroID, int lvl, bool canEvolve = true) {
	}

	public void EnableAllHerosAvailablity() {
	}

	public void UnlockAllHeros() {
	}

	public void UnlockAllSkills(int level = 1) {
	}

	public void AllHerosUnequipSkills() {
	}

	public void AllHerosAutoEquipSkills() {
	}

	public void UnlockBasicHeros() {
	}

	public void UnlockAllLevels() {
	}

	public void UnlockSomeLevels(int num) {
	}

	public void completeAllEliteLevels() {
	}

	public void completeAllSoloLevels() {
	}

	public void UnlockAllPowerups() {
	}

	public void UnlockAtPoint_FinishFirstThreeLevels() {
	}

	public void UnlockAtPoint_BeforeRescueBear() {
	}

	public void UnlockAtPoint_BeforeRescueClown() {
	}

	public void StartIncomeTest() {
	}

	public void debugSetAllCardLevelsTo(int level) {
	}

	#region Conveniences

	public void Die() {
	}

	public void Restart() {
	}

	public void SetOfflineMode(bool offline) {
	}

	public void ResetData() {
	}

	public void SignOut() {
	}

	public void ResetHeroInventory() {
	}

	public void SetDailyLogin(int num) {
	}

	public void AddStartDateTime() {
	}

	public void ResetStoreTimer() {
	}

	public void GoToProgressRookie() {
	}

	public void GoToProgressBeforeRescueBear() {
	}

	public void GoToProgressBeforeRescueClown() {
	}

	public void ResetAllLevelProgress() {
	}

	public void ResetMoney() {
	}

	public void ResetInventory() {
	}

	public void SwitchLanguage(int language) {
	}

	public void ToggleFPS() {
	}

	public void AddXPPotions() {
	}

	public void AddPowerupStone() {
	}

	public void AddSoulStone() {
	}

	public void AddSuperdust() {
	}

	public void AddAllItems() {
	}

	public void AddVitalityAndTicket() {
	}

	public void AddCurrency() {
	}

	public void ResetSavedStars() {
	}

	public void ToggleDebugMode() {
	}

	public void ToggleOptimizationDebugMode() {
	}

	/// <summary>
	/// Adds all battle badges for each hero.
	/// </summary>
	public void AddAllSoloBadges() {
		// A hero gets a level only if that level's progress entry has e of at least 1 and status
		// hasFinished. The HasFinishedSoloLevel check skips levels the hero already holds, so a
		// repeated call adds nothing. Example: 3 heroes and 4 qualifying entries give at most 12
		// FinishSololevel calls.
		Player player = GlobalGameController.Instance.CurrentPlayer;
		List<LevelPointProgressData> mldp = player.currentSave.mapData.mapLevelProgressList;
		foreach(var h in player.heroInventory.Heros) {
			foreach(var ldp in mldp) {
				if(ldp.e >= 1 && ldp.st == LevelStatus.hasFinished && !h.HasFinishedSoloLevel(ldp.id))
					h.FinishSololevel(ldp.id);
			}
		}
	}

	/// <summary>
	/// Clears all battle badges obtained by all heroes.
	/// </summary>
	public void ClearSoloBadges() {
		// Acts on each hero through ClearSoloProgress; the save's map progress entries are not
		// touched here.
		Player player = GlobalGameController.Instance.CurrentPlayer;
		foreach(var h in player.heroInventory.Heros) {
			h.ClearSoloProgress();
		}
	}

	#endregion

	#region OnGUI

	void OnGUI() {
	}

	#endregion

	#endregion

	void KillAll() {
	}
}
