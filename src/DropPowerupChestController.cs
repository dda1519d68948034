/*
 * Chest variant that decides at battle start whether it applies. If the difficulty is normal
 * without supportNormal, or elite or solo without supportElite, it clears supportDifficulty and
 * stops. Otherwise, when spawnOnlyOnce is set, a saved powerup entry of the same genre marks the
 * chest as already spawned.
 */
using UnityEngine;

[RequireComponent(typeof(FocusPropCinematic))]
public class DropPowerupChestController : GenericDropChestController
{
    [Header("Powerup")]
    public PowerUp.Genre powerupGenre;

    protected override void BattleController_OnBattleBegan ()
	{
		if(!supportNormal && BattleController.Instance.CurrentDifficulty == LevelDifficulty.normal)
		{
			supportDifficulty = false;
			return;
		}
        else if (!supportElite && (BattleController.Instance.CurrentDifficulty == LevelDifficulty.elite ||
            BattleController.Instance.CurrentDifficulty == LevelDifficulty.solo))
		{
			supportDifficulty = false;
			return;
		}

        LevelLogic level = GetComponentInParent<LevelLogic>();

		if(spawnOnlyOnce)
		{
            int index = GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.FindIndex((pmd) => (pmd.genre == powerupGenre));
            if (index >= 0)
            {
                hasSpawnedOnce = true;
            }
		}
    }
}
